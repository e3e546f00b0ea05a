/*
 * Loads the top ten mailboxes by item count from a report table in one of three database kinds and
 * shows them in a data grid and a horizontal bar chart. The calling thread does the database work.
 * It reads the connection settings, may replace sessionIndex with the newest stored session,
 * creates the table when it is missing, and fills the shared grdTable. All UI changes are queued
 * to the control's dispatcher, and the queued chart action later reads grdTable, the connection
 * and queryResult again. When no session is known, or the stored data is older than the retention
 * setting, control passes to EnumerateMailCount instead of showing stored rows.
 */
using System.Linq;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportOne.xaml
    /// </summary>
    public partial class ChartingReportOne : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Fills the mail count chart.
        /// </summary>
        /// <param name="doStart">if set to <c>true</c> [do start].</param>
        /// <param name="sessionIndex">Index of the session.</param>
        /// <param name="currentDate">The current date.</param>
        public void FillMailCountChart(bool doStart, int sessionIndex, System.DateTime currentDate)
        {
            // Queues a status message on the UI thread. BeginInvoke returns at once, so this catch
            // only sees failures to queue the action, not exceptions thrown inside it.
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                            new System.Action(() =>
                {
                    // A start call reports that it is checking earlier data. Otherwise
                    // isProcessEnded chooses between the cancellation message and the loading
                    // message.
                    if (doStart)
                        this.objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    else
                    {
                        if (this.isProcessEnded)
                            this.objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                        else
                            this.objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                    }
                }));
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillMailSizeChart - Loading Report ", ex.Message);
            }
            try
            {
                // Every query and both create statements below address this one table name.
                string tabName = "GetMailStatus_tbl_1";
                // Invoke runs synchronously, so the grid is unbound from grdTable before the
                // table's rows are cleared on this thread. grdTable is a field shared with the
                // queued UI action below and is refilled on each call.
                this.Dispatcher.Invoke(new System.Action(() => this.grdReportOne.ItemsSource = null));
                this.grdTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                string logFolder = MailSuite.Support.Common.getLogFOlder();
                // The settings path is made from the log folder, a fixed settings subfolder and
                // ServerSettings.XML.
                string settingsFilePath = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                // These defaults are overwritten by GetSqlServerSettingsFromXML through its ref
                // parameters. The dbType values 0, 1 and 2 select the OleDb, SqlClient and SQLite
                // branches below, matching the casts applied to the returned connection.
                string serverName = System.String.Empty;
                string dbUserName = System.String.Empty;
                string dbPassword = System.String.Empty;
                short port = 0;
                short dbType = 0;
                // The returned object is cast to a provider connection in each branch and is used
                // by every query in this method, including those in the queued UI action.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(settingsFilePath, ref port, ref serverName, ref dbUserName, ref dbPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
                // Holds scalar query results. The queued action reuses it later for the last-run
                // date.
                object queryResult = "";
                try
                {
                    // On a start call the newest stored session replaces the sessionIndex
                    // argument; otherwise the caller's value is kept.
                    if (doStart == true)
                    {
                        // Each branch runs the same MAX query through the provider chosen by
                        // dbType. A dbType outside 0 to 2 leaves queryResult as the empty string.
                        if (dbType == 0)
                        {
                            System.Data.OleDb.OleDbConnection conn = (System.Data.OleDb.OleDbConnection)connection;
                            System.Data.SqlClient.SqlConnection myConnection1 = new System.Data.SqlClient.SqlConnection();
                            using (System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand("select MAX([Session Index]) from " + tabName + "", conn))
                            {
                                queryResult = myCommand.ExecuteScalar();
                            }
                        }
                        else if (dbType == 1)
                        {
                            System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)connection;
                            System.Data.OleDb.OleDbConnection myConnection1 = new System.Data.OleDb.OleDbConnection();
                            using (System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tabName + "", conn))
                            {
                                queryResult = myCommand.ExecuteScalar();
                            }
                        }
                        else if (dbType == 2)
                        {
                            System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)connection;
                            System.Data.OleDb.OleDbConnection myConnection1 = new System.Data.OleDb.OleDbConnection();
                            using (System.Data.SQLite.SQLiteCommand myCommand = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tabName + "", conn))
                            {
                                queryResult = myCommand.ExecuteScalar();
                            }
                        }

                        // MAX over an empty table returns DBNull, whose ToString is empty, so
                        // sessionIndex keeps its incoming value. A stored maximum of 7 makes
                        // sessionIndex 7.
                        if (!string.IsNullOrEmpty(queryResult.ToString()))
                        {
                            sessionIndex = int.Parse(queryResult.ToString());
                        }
                    }
                }
                catch (System.Exception exc)
                {

                    // A failed query is only logged and sessionIndex stays unchanged. This
                    // includes the case where the table does not exist yet, because creation
                    // happens only below.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailcountchart", exc.Message);
                }
                // For SQL Server and SQLite the table is created when absent. It gets text columns
                // for names and dates, an int item count, a float size in megabytes, the session
                // index and a datetime stamp. The OleDb path has no create step.
                if (dbType == 1)
                {
                    System.Data.SqlClient.SqlConnection conMssql = (System.Data.SqlClient.SqlConnection)connection;
                    // DoesTableExistInDatabase takes one connection per provider plus a type code.
                    // The live connection sits in the slot matching that code, and the other two
                    // are newly made objects.
                    System.Data.OleDb.OleDbConnection conn1 = new System.Data.OleDb.OleDbConnection();
                    System.Data.SQLite.SQLiteConnection conn2 = new System.Data.SQLite.SQLiteConnection();

                    if (!DoesTableExistInDatabase(tabName, conMssql, conn1, conn2, 1))
                    {
                        // nvarchar(max) is SQL Server syntax; the SQLite statement below uses
                        // plain nvarchar.
                        using (System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tabName), conMssql))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    System.Data.SqlClient.SqlConnection conn1 = new System.Data.SqlClient.SqlConnection();
                    System.Data.OleDb.OleDbConnection conn2 = new System.Data.OleDb.OleDbConnection();
                    System.Data.SQLite.SQLiteConnection conSQLite = (System.Data.SQLite.SQLiteConnection)connection;

                    if (!DoesTableExistInDatabase(tabName, conn1, conn2, conSQLite, dbType))
                    {
                        using (System.Data.SQLite.SQLiteCommand myCommand = new System.Data.SQLite.SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", tabName), conSQLite))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                    }
                }

                // A sessionIndex of -1 means no session is known, so stored data is skipped and
                // EnumerateMailCount is called instead.
                if (sessionIndex != -1)
                {
                    #region Binding Sql data to Grid

                    // Reads the ten rows with the highest item count for that session into
                    // grdTable. OleDb and SQL Server use TOP 10, while SQLite has no TOP and uses
                    // LIMIT 10.
                    if (dbType == 0)
                    {
                        System.Data.OleDb.OleDbConnection conn = (System.Data.OleDb.OleDbConnection)connection;
                        using (System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand("select Top 10 [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date],  [Storage Used(MB)] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Item Count] desc", conn))
                        {
                            using (System.Data.OleDb.OleDbDataAdapter myAdapter = new System.Data.OleDb.OleDbDataAdapter(myCommand))
                            {
                                // Fill adds to grdTable, which was emptied earlier, so the table
                                // ends up holding only this query's rows.
                                myAdapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {

                        System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)connection;
                        using (System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand("select Top 10 [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date],  [Storage Used(MB)] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Item Count] desc", conn))
                        {
                            using (System.Data.SqlClient.SqlDataAdapter myAdapter = new System.Data.SqlClient.SqlDataAdapter(myCommand))
                            {
                                myAdapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)connection;
                        using (System.Data.SQLite.SQLiteCommand myCommand = new System.Data.SQLite.SQLiteCommand("select [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date], [Storage Used(MB)] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Item Count] desc limit 10", conn))
                        {
                            using (System.Data.SQLite.SQLiteDataAdapter myAdapter = new System.Data.SQLite.SQLiteDataAdapter(myCommand))
                            {
                                myAdapter.Fill(grdTable);
                            }
                        }
                    }

                    #endregion

                    // When rows are present, export and email are enabled. An empty result goes to
                    // DataNotAvailable with the database type.
                    if (grdTable.Rows.Count > 0)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Action(() =>
                        {
                            this.btnExport.IsEnabled = true;
                            this.btnEmail.IsEnabled = true;
                        }));

                        // Stored data is shown only while it is younger than the retention setting
                        // in days. A currentDate 3 days ago with a setting of 7 gives 3 < 7 and
                        // shows the stored rows; 10 days ago goes to EnumerateMailCount.
                        if (((System.DateTime.Now - currentDate).TotalDays) < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            // The grid, chart and last-run label are built in one queued action.
                            // It may run after this method has moved on, so it reads grdTable,
                            // connection and queryResult as they stand at that later time.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                this.chartMailSender.Series.Clear();
                                this.chartMailSender.Axes.Clear();
                                this.grdReportOne.Columns.Clear();
                                this.grdReportOne.ItemsSource = null;
                                // Checked again because the action runs later than the outer
                                // check.
                                if (grdTable.Rows.Count > 0)
                                {
                                    // Each DataTable column becomes a wrapping text column bound
                                    // by its name and sized to its cells between 150 and 300
                                    // units. A failure on one column is logged and the loop
                                    // continues.
                                    foreach (System.Data.DataColumn item in grdTable.Columns)
                                    {
                                        try
                                        {
                                            System.Windows.Controls.DataGridTextColumn dataGridTextColumn1 = new System.Windows.Controls.DataGridTextColumn();
                                            dataGridTextColumn1.Header = item.ColumnName;
                                            dataGridTextColumn1.Binding = new System.Windows.Data.Binding(item.ColumnName);
                                            dataGridTextColumn1.Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.SizeToCells);
                                            dataGridTextColumn1.MaxWidth = 300;
                                            dataGridTextColumn1.MinWidth = 150;
                                            System.Windows.Style style = new System.Windows.Style(typeof(System.Windows.Controls.TextBlock));
                                            style.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            dataGridTextColumn1.ElementStyle = style;
                                            dataGridTextColumn1.EditingElementStyle = new System.Windows.Style(typeof(System.Windows.Controls.TextBox));
                                            dataGridTextColumn1.EditingElementStyle.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            this.grdReportOne.Columns.Add(dataGridTextColumn1);
                                        }
                                        catch (System.Exception ex)
                                        {

                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailCountChart", ex.Message);

                                        }
                                    }
                                }
                                // The grid binds to the table's default view, whose rows keep the
                                // descending item count order from the query.
                                System.Data.DataView view = grdTable.DefaultView;
                                this.grdReportOne.ItemsSource = view;
                                // Distinct (Display Name, Item Count) pairs feed the chart, so
                                // rows sharing the same pair become a single bar.
                                System.Data.DataTable distinctValues = view.ToTable(true, "Display Name", "Item Count");
                                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, double>> mylist = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, double>>();
                                foreach (System.Data.DataRow item in distinctValues.Rows)
                                {
                                    // Item Count is converted to Int64 and then widened to double
                                    // for the chart's dependent value.
                                    mylist.Add(new System.Collections.Generic.KeyValuePair<string, double>(item["Display Name"].ToString(), System.Convert.ToInt64(item["Item Count"])));
                                }
                                this.chartMailSender.Visibility = System.Windows.Visibility.Visible;
                                this.chartMailSender.Series.Clear();
                                // Bars bind Key to the category and Value to the length, and the
                                // list is sorted ascending by count. For example, pairs (A, 120)
                                // and (B, 80) become B then A.
                                System.Windows.Controls.DataVisualization.Charting.BarSeries barSeries1 = new System.Windows.Controls.DataVisualization.Charting.BarSeries()
                                {
                                    IndependentValueBinding = new System.Windows.Data.Binding("Key"),
                                    DependentValueBinding = new System.Windows.Data.Binding("Value"),
                                    ItemsSource = mylist.OrderBy(item => item.Value).ToList(),
                                    LegendItemStyle = (System.Windows.Style)this.grdMailActive.Resources["LegendItemStyle1"],
                                    DataPointStyle = (System.Windows.Style)this.grdMailActive.Resources["BarChartDataStylePoint"]
                                };
                                this.chartMailSender.Series.Add(barSeries1);
                                this.chartMailSender.Title = "Top Users by Mailbox Count";
                                (this.chartMailSender.Series.First().LegendItems as System.Collections.ObjectModel.ObservableCollection<object>).Clear();
                                // Item count runs along a linear X axis at the bottom. User names
                                // run along a category Y axis at the left, styled from resources
                                // in grdMailActive.
                                this.chartMailSender.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.LinearAxis()
                                {
                                    Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X,
                                    Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Bottom,
                                    Title = System.Environment.NewLine + "Item Count",
                                    ShowGridLines = true,
                                    AxisLabelStyle = (System.Windows.Style)this.grdMailActive.Resources["LinearAxisLabelStyle"],
                                    TitleStyle = (System.Windows.Style)this.grdMailActive.Resources["LinearAxisXStyle"]
                                });
                                this.chartMailSender.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.CategoryAxis()
                                {
                                    Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y,
                                    Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Left,
                                    Title = "Users \n",
                                    TitleStyle = (System.Windows.Style)this.grdMailActive.Resources["LinearAxisXStyle"]
                                });

                                #region Get last rundate

                                try
                                {
                                    // queryResult is shared with the enclosing method and is reset
                                    // here before the last-run lookup.
                                    queryResult = null;
                                    // Uses the same three-provider dispatch as the session query,
                                    // but takes the latest Current Date in the whole table, not
                                    // only in the shown session.
                                    if (dbType == 0)
                                    {
                                        System.Data.OleDb.OleDbConnection conn = (System.Data.OleDb.OleDbConnection)connection;
                                        System.Data.SqlClient.SqlConnection myConnection1 = new System.Data.SqlClient.SqlConnection();
                                        using (System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand("select MAX([Current Date]) from " + tabName + "", conn))
                                        {
                                            queryResult = myCommand.ExecuteScalar();
                                        }
                                    }
                                    else if (dbType == 1)
                                    {
                                        System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)connection;
                                        System.Data.OleDb.OleDbConnection myConnection1 = new System.Data.OleDb.OleDbConnection();
                                        using (System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand("select MAX([Current Date]) from " + tabName + "", conn))
                                        {
                                            queryResult = myCommand.ExecuteScalar();
                                        }
                                    }
                                    else if (dbType == 2)
                                    {
                                        System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)connection;
                                        System.Data.OleDb.OleDbConnection myConnection1 = new System.Data.OleDb.OleDbConnection();
                                        using (System.Data.SQLite.SQLiteCommand myCommand = new System.Data.SQLite.SQLiteCommand("select MAX([Current Date]) from " + tabName + "", conn))
                                        {
                                            queryResult = myCommand.ExecuteScalar();
                                        }
                                    }

                                    // A non-empty result is parsed into a DateTime so the label
                                    // shows DateTime's text form. DBNull leaves the label text
                                    // empty.
                                    if (!string.IsNullOrEmpty(queryResult.ToString()))
                                    {
                                        queryResult = System.DateTime.Parse(queryResult.ToString());
                                    }
                                    this.lblChartRefreshText.Text = queryResult.ToString();
                                }
                                catch (System.Exception exc)
                                {

                                    // A failed date lookup is logged, and the chart and grid built
                                    // above stay in place.
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailCountChart", exc.Message);
                                }

                                #endregion

                            }));
                        }
                        else
                        {
                            // Stored data is older than the retention setting, so
                            // EnumerateMailCount runs with the stored user name, the password and
                            // false.
                            EnumerateMailCount(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                        }
                    }
                    else
                    {

                        // No rows exist for the session, so DataNotAvailable receives the database
                        // type.
                        DataNotAvailable(dbType);
                    }
                }
                else
                {
                    EnumerateMailCount(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                }

                // Only a start call stops the loading panel. This can happen before the chart
                // action has run, because that action was queued with BeginInvoke.
                if (doStart == true)
                {
                    LoadingPanelStop();
                }
            }
            catch (System.Exception exc)
            {

                // Any other failure in the database work is logged, and the method returns without
                // rethrowing.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailCountChart - End", exc.Message);
            }
        }
    }
}
