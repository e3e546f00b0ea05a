/*
 * Loads the largest public folders recorded for one session from a report table and shows them in
 * a WPF data grid and a horizontal bar chart. The table can live in an OleDb, SQL Server or SQLite
 * store, chosen by the dbType code read from the settings XML. FillPublicFolderChart posts status
 * text, finds the session (the latest stored one on start), creates the table when missing, and
 * fills the shared grdTable. It then rebuilds the grid, chart and refresh label on the UI thread,
 * or calls EnumeratePublicFolder when there is no session or the data is past retention. The
 * helpers build min/max summary tables, turn key/value lists into DataTables, and pivot mail
 * counts by date and event type.
 */
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    public partial class ChartingReportOne : UserControl
    {
        /// <summary>
        /// When doStart is true, sessionIndex is replaced by the highest stored session index,
        /// unless that lookup yields nothing or fails. A value of -1 after that step means no
        /// stored session, and fresh enumeration is started. currentDate is compared against the
        /// retention setting to decide whether stored rows are still shown.
        /// </summary>
        private async System.Threading.Tasks.Task FillPublicFolderChart(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                // Awaiting the DispatcherOperation waits until the status text has been posted on
                // the UI thread, so the message appears before the database work below starts.
                await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    //Show Initial Message
                    if (doStart == true)
                        objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    else
                    {
                        // isProcessEnded is shared state set outside this method; when it is set,
                        // the status reports cancellation instead of loading.
                        if (isProcessEnded == true)
                            objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                        else
                            objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                    }

                }));
            }
            catch (Exception ex)
            {
                // A failure to post status is only logged; loading still continues in the next
                // block.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillPublicFolderChart - Loading Report ", ex.Message);
            }
            try
            {
                // The table name is concatenated into every query below, for all three providers.
                string TableName = "GetPublicFolderV4_tbl_1";

                // The grid is unbound synchronously on the UI thread before grdTable is cleared,
                // so the clear does not change rows the grid is still bound to.
                Dispatcher.Invoke(new Action(() => grdReportOne.ItemsSource = null));
                // grdTable is a field shared with the UI lambda further down. Fill appends rows,
                // so the previous run's rows must be removed here or they would mix with this
                // session's rows.
                grdTable.Rows.Clear();

                #region "SQL Connection"

                DatabaseSettings objDb = new DatabaseSettings();
                string currentPath = Common.getLogFOlder();
                // The settings file is read from a fixed subfolder of the log folder returned by
                // Common.getLogFOlder.
                string _DBSettingsPath = string.Format("{0}\\{1}\\{2}.XML", currentPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                String SQLHostName = "";
                String SQLDatabaseName = "";
                String password = "";
                short SQLorMsAccess = 0;
                string strTenantName = Valuestore.TenantName;

                short dbType = 0;
                // The returned connection's runtime type must match dbType as the casts below
                // expect: 0 for OleDbConnection, 1 for SqlConnection, 2 for SQLiteConnection.
                var connSQL = objDb.GetSqlServerSettingsFromXML(_DBSettingsPath, ref SQLorMsAccess, ref SQLHostName, ref SQLDatabaseName, ref password, ref dbType, strTenantName);

                #endregion

                #region SessionIndex Check

                // Starts as an empty string so the emptiness check below sees "" when no provider
                // branch ran, and sessionIndex is then left unchanged.
                object strQuery = "";
                try
                {
                    // Only the start path looks up the latest session; later calls keep the index
                    // the caller passed.
                    if (doStart == true)
                    {
                        if (dbType == 0)
                        {
                            OleDbConnection conn = (OleDbConnection)connSQL;
                            using (OleDbCommand cmd = new OleDbCommand("select MAX([Session Index]) from " + TableName, conn))
                            {
                                strQuery = cmd.ExecuteScalar();
                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection conn = (SqlConnection)connSQL;
                            using (SqlCommand cmd = new SqlCommand("select MAX([Session Index]) from " + TableName, conn))
                            {
                                strQuery = cmd.ExecuteScalar();
                            }
                        }
                        if (dbType == 2)
                        {
                            SQLiteConnection conn = (SQLiteConnection)connSQL;
                            using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Session Index]) from " + TableName, conn))
                            {
                                strQuery = cmd.ExecuteScalar();
                            }
                        }
                        // MAX over an empty table returns DBNull, whose ToString is empty, so
                        // sessionIndex keeps the caller's value. For example, a caller passing -1
                        // then leads to fresh enumeration.
                        if (!string.IsNullOrEmpty(strQuery.ToString()))
                        {
                            sessionIndex = int.Parse(strQuery.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here, such as the table not existing yet (creation happens only
                    // after this check), is logged, and sessionIndex keeps the value passed in.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailSize", ex.Message);
                }

                #endregion

                #region CreateTable

                // The table is created here only for SQL Server and SQLite.
                // DoesTableExistInDatabase takes one connection per provider and uses dbType to
                // choose one, so the other two are passed as new, unopened connections.
                if (dbType == 1) // If SQL
                {
                    SqlConnection cnnSQLDest = (SqlConnection)connSQL;
                    OleDbConnection cnAccess = new OleDbConnection();
                    SQLiteConnection cnSQLite = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, cnnSQLDest, cnAccess, cnSQLite, dbType))
                    {
                        // The column names must match those selected in the data load below, and
                        // "Folder Name" and "Folder Size(MB)" must match the names the chart code
                        // reads.
                        using (SqlCommand cmdOne = new SqlCommand(String.Format("create table [{0}] ([Folder Name] nvarchar(max), [Folder Path] nvarchar(max), [Item Count] int, [Folder Size(MB)] float, [Session Index] int, [Current Date] datetime)", TableName), cnnSQLDest))
                        {
                            cmdOne.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection cnnSQLDest = new SqlConnection();
                    OleDbConnection cnAccess = new OleDbConnection();
                    SQLiteConnection cnSQLite = (SQLiteConnection)connSQL;
                    if (!DoesTableExistInDatabase(TableName, cnnSQLDest, cnAccess, cnSQLite, dbType))
                    {
                        // This is the SQLite form of the same schema, with nvarchar given no
                        // length.
                        using (SQLiteCommand cmdOne = new SQLiteCommand(String.Format("create table [{0}] ([Folder Name] nvarchar, [Folder Path] nvarchar, [Item Count] int, [Folder Size(MB)] float, [Session Index] int, [Current Date] datetime)", TableName), cnSQLite))
                        {
                            cmdOne.ExecuteNonQuery();
                        }
                    }
                }

                #endregion
                #region "Data Load "

                // -1 means no known session, so nothing can be loaded and enumeration runs
                // instead.
                if (sessionIndex != -1)
                {
                    if (dbType == 0)
                    {
                        OleDbConnection cnnSQLDest = (OleDbConnection)connSQL;

                        // sessionIndex is an int, so concatenation puts a plain numeric literal in
                        // the query. TOP 10 with descending size keeps only the ten largest
                        // folders.
                        using (OleDbCommand cmd = new OleDbCommand("select Top 10 [Folder Name], [Folder Path], [Item Count], [Folder Size(MB)] from " + TableName + " where [Session Index] = " + sessionIndex + " order by [Folder Size(MB)] desc", cnnSQLDest))
                        using (OleDbDataAdapter sqlAdapter = new OleDbDataAdapter(cmd))
                        {
                            sqlAdapter.Fill(grdTable);
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection cnnSQLDest = (SqlConnection)connSQL;
                        
                        using (SqlCommand cmd = new SqlCommand("select Top 10 [Folder Name], [Folder Path], [Item Count], [Folder Size(MB)] from " + TableName + " where [Session Index] = " + sessionIndex + " order by [Folder Size(MB)] desc", cnnSQLDest))
                        using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd))
                        {
                            sqlAdapter.Fill(grdTable);
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection cnnSQLDest = (SQLiteConnection)connSQL;
                        
                        // SQLite has no TOP, so LIMIT 10 after the descending sort gives the same
                        // ten rows.
                        using (SQLiteCommand cmd = new SQLiteCommand("select [Folder Name], [Folder Path], [Item Count], [Folder Size(MB)] from " + TableName + " where [Session Index] = " + sessionIndex + " order by [Folder Size(MB)] desc limit 10", cnnSQLDest))
                        using (SQLiteDataAdapter sqlAdapter = new SQLiteDataAdapter(cmd))
                        {
                            sqlAdapter.Fill(grdTable);
                        }
                    }
                    // With no rows for the session, DataNotAvailable is called instead of drawing.
                    if (grdTable.Rows.Count != 0)
                    {
                        //Export
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Export and email are enabled only when at least one row was loaded.
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));


                        #region "ChartData Binding"

                        // Stored data is shown only while it is younger than the retention
                        // setting, measured in days. For example, with a setting of 30, a
                        // currentDate 10 days ago gives 10 < 30 and the stored rows are drawn; 45
                        // days ago leads to re-enumeration.
                        if ((DateTime.Now - currentDate).TotalDays < Valuestore.DataRetentionSettings)
                        {
                            // This BeginInvoke is not awaited. The method goes on to
                            // LoadingPanelStop and the finally block, which clears IsRunning,
                            // possibly before this lambda has run. The lambda reads grdTable and
                            // connSQL when it runs on the UI thread.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {

                                    // Clear all Columns
                                    chartMailSender.Series.Clear();
                                    // Axes and grid columns from the previous report are removed
                                    // so the ones added below are not duplicated.
                                    chartMailSender.Axes.Clear();
                                    grdReportOne.Columns.Clear();
                                    grdReportOne.ItemsSource = null;

                                    // Checked again because the lambda runs later than the check
                                    // that queued it.
                                    if (grdTable.Rows.Count != 0)
                                    {
                                        // Fill DataGrid
                                        foreach (DataColumn myDataColumn in grdTable.Columns)
                                        {
                                            try
                                            {
                                                // One text column is built for each DataTable
                                                // column, bound by column name, so the grid always
                                                // follows the selected columns.
                                                var dataGridTextColumn = new DataGridTextColumn();
                                                dataGridTextColumn.Header = myDataColumn.ColumnName;
                                                dataGridTextColumn.Binding = new Binding(myDataColumn.ColumnName);
                                                // Cells size to their content, clamped between 150
                                                // and 300 pixels, with text wrapping in both display
                                                // and edit mode.
                                                dataGridTextColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                dataGridTextColumn.MaxWidth = 300;
                                                dataGridTextColumn.MinWidth = 150;
                                                Style css = new Style(typeof(TextBlock));
                                                css.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                dataGridTextColumn.ElementStyle = css;
                                                Style cs1 = new Style(typeof(TextBox));
                                                cs1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                dataGridTextColumn.EditingElementStyle = cs1;
                                                grdReportOne.Columns.Add(dataGridTextColumn);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillPublicFolderChart", ex.Message);
                                            }
                                        }
                                    }

                                    var dvGrid = grdTable.DefaultView;
                                    // The grid shows rows in fill order, largest folder first.
                                    grdReportOne.ItemsSource = dvGrid;

                                    //Binding the Chart once the Grid has been filled with Data
                                    var dtChart = dvGrid.ToTable(true, new string[] { "Folder Name", "Folder Size(MB)" });
                                    var pairCount = new List<KeyValuePair<string, double>>();
                                    foreach (DataRow item in dtChart.Rows)
                                    {
                                        // Each row becomes a name/size pair bound by the series
                                        // through its "Key" and "Value" properties.
                                        pairCount.Add(new KeyValuePair<string, double>(item["Folder Name"].ToString(), Convert.ToDouble(item["Folder Size(MB)"])));
                                    }
                                    chartMailSender.Visibility = Visibility.Visible;
                                    chartMailSender.Series.Clear();
                                    BarSeries barSingleSeries = new BarSeries();
                                    barSingleSeries.IndependentValueBinding = new Binding("Key");
                                    barSingleSeries.DependentValueBinding = new Binding("Value"); 
                                    // Bars are sorted by ascending size, the opposite of the
                                    // grid's descending order.
                                    barSingleSeries.ItemsSource = pairCount.OrderBy(pair => pair.Value).ToList();
                                    // Styles are looked up by key in grdMailActive's resources.
                                    barSingleSeries.LegendItemStyle = (Style)grdMailActive.Resources["LegendItemStyle1"];
                                    barSingleSeries.DataPointStyle = (Style)grdMailActive.Resources["BarChartDataStylePoint"];
                                    chartMailSender.Series.Add(barSingleSeries);
                                    chartMailSender.Title = "Top Public Folders by Size";
                                    // The legend items of the single series are cleared.
                                    chartMailSender.Series.First().LegendItems.Clear();

                                    //Designing the axis for X nad Y
                                    chartMailSender.Axes.Add(new LinearAxis()
                                    {
                                        Orientation = AxisOrientation.X,
                                        Location = AxisLocation.Bottom,
                                        Title = Environment.NewLine + "Folder Size(MB)",
                                        AxisLabelStyle = (Style)grdMailActive.Resources["LinearAxisLabelStyle"],
                                        TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"],
                                        ShowGridLines = true
                                    });

                                    chartMailSender.Axes.Add(new CategoryAxis()
                                    {
                                        Orientation = AxisOrientation.Y,
                                        Location = AxisLocation.Left,
                                        Title = "Folder Name \n",
                                        TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"]
                                    });


                                    try
                                    {
                                        // This reads the latest Current Date across the whole
                                        // table, not only the displayed session, and shows it as
                                        // the refresh time.
                                        object strQuerytime = null;
                                        if (dbType == 0)
                                        {
                                            OleDbConnection conn = (OleDbConnection)connSQL;
                                            using (OleDbCommand cmd = new OleDbCommand("select MAX([Current Date]) from " + TableName, conn))
                                            {
                                                strQuerytime = cmd.ExecuteScalar();
                                            }
                                        }
                                        else if (dbType == 1)
                                        {
                                            SqlConnection conn = (SqlConnection)connSQL;
                                            using (SqlCommand cmd = new SqlCommand("select MAX([Current Date]) from " + TableName, conn))
                                            {
                                                strQuerytime = cmd.ExecuteScalar();
                                            }
                                        }
                                        else if (dbType == 2)
                                        {
                                            SQLiteConnection conn = (SQLiteConnection)connSQL;
                                            using (SQLiteCommand cmd = new SQLiteCommand("select MAX([Current Date]) from " + TableName, conn))
                                            {
                                                strQuerytime = cmd.ExecuteScalar();
                                            }
                                        }
                                        // DBNull becomes an empty string and is shown as is. A
                                        // real value is parsed and shown through DateTime.ToString
                                        // in the current culture. If no provider branch ran,
                                        // strQuerytime is null, and the exception is caught and
                                        // logged.
                                        if (!string.IsNullOrEmpty(strQuerytime.ToString()))
                                        {
                                            strQuerytime = DateTime.Parse(strQuerytime.ToString());
                                        }

                                        lblChartRefreshText.Text = strQuerytime.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailCountChart", ex.Message);
                                    }

                                }));
                        }
                        else
                        {
                            // Stored data is past retention, so public folders are enumerated
                            // again rather than shown.
                            await EnumeratePublicFolder(Valuestore.UserName, Valuestore.Password, false);
                        }
                    }
                                #endregion
                    else
                    {
                        // The session exists but returned no rows.
                        DataNotAvailable(dbType);
                    }

                }
                else
                {
                    // No usable session index, so enumeration runs to produce data.
                    await EnumeratePublicFolder(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                }

                #endregion

                if (doStart == true)
                {
                    // Only the start path stops the loading panel here.
                    LoadingPanelStop();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillPublicFolderChart - End", ex.Message);
            }
            finally
            {
                // IsRunning is cleared on every exit, including exceptions, though the queued UI
                // update may still be pending.
                IsRunning = false;
            }
        }

        /// <summary>
        /// Takes the smallest and largest "Total Item Size(MB)" values and the first row holding
        /// each, then reports their "User Name" values. For example, rows A=50 and B=200 give four
        /// rows: B, "200  MB", A, "50  MB". An empty input makes Min throw, and the exception is
        /// logged. Because columns are added only after Min and Max, the returned table then has no
        /// columns.
        /// </summary>
        private System.Data.DataTable SummaryTableMailSize(DataTable grdSumTable) 
        {
            System.Data.DataTable dtMailSummary = new DataTable();
            try
            {
                List<double> lstMailSize = grdSumTable.AsEnumerable().Select(al => al.Field<double>("Total Item Size(MB)")).Distinct().ToList();
                var minPair = lstMailSize.Min();
                var maxPair = lstMailSize.Max();
                var minExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<double>("Total Item Size(MB)") == minPair).FirstOrDefault();
                var maxExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<double>("Total Item Size(MB)") == maxPair).FirstOrDefault();
                string minUserName = (string)minExceptionItem["User Name"];
                string maxUserName = (string)maxExceptionItem["User Name"];
                dtMailSummary.Columns.Add(new DataColumn("LabelTextValue", typeof(string)));
                dtMailSummary.Columns.Add(new DataColumn("ColumnValue", typeof(string)));

                // When the same user holds both extremes, such as a single row or equal sizes,
                // only the largest pair of rows is written.
                if (minUserName != maxUserName)
                {
                    dtMailSummary.Rows.Add("User with largest Mailbox Size : ", maxUserName);
                    // The double is joined to the text with two spaces before MB.
                    dtMailSummary.Rows.Add("Mailbox Size : ", maxPair + "  MB");
                    dtMailSummary.Rows.Add("User with Smallest Mailbox Size : ", minUserName);
                    dtMailSummary.Rows.Add("Mailbox Size : ", minPair + "  MB");
                }
                else
                {
                    dtMailSummary.Rows.Add("User with largest Mailbox Size : ", maxUserName);
                    dtMailSummary.Rows.Add("Mailbox Size : ", maxPair + "  MB");
                }

                // AcceptChanges marks the added rows as unchanged, so the table is returned with
                // no pending changes.
                dtMailSummary.AcceptChanges();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SummaryTableMailSize()", ex.Message);
            }
            return dtMailSummary;
        }

        /// <summary>
        /// This is the same min/max summary over the int "Item Count" column. Field&lt;int&gt;
        /// throws if that column is not int or holds DBNull, and the exception is logged.
        /// </summary>
        private System.Data.DataTable SummaryTableMailCount(DataTable grdSumTable) 
        {
            System.Data.DataTable dtMailSummary = new DataTable();
            try
            {
                List<int> lstMailSize = grdSumTable.AsEnumerable().Select(al => al.Field<int>("Item Count")).Distinct().ToList();
                var minPair = lstMailSize.Min();
                var maxPair = lstMailSize.Max();
                var minExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<int>("Item Count") == minPair).FirstOrDefault();
                var maxExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<int>("Item Count") == maxPair).FirstOrDefault();
                string minUserName = (string)minExceptionItem["User Name"];
                string maxUserName = (string)maxExceptionItem["User Name"];
                dtMailSummary.Columns.Add(new DataColumn("LabelTextValue", typeof(string)));
                dtMailSummary.Columns.Add(new DataColumn("ColumnValue", typeof(string)));
                if (minUserName != maxUserName)
                {
                    dtMailSummary.Rows.Add("User with highest Mail Count : ", maxUserName);
                    // The int is stored in a string column, so the DataTable converts it to text.
                    dtMailSummary.Rows.Add("Mail Count : ", maxPair);
                    dtMailSummary.Rows.Add("User with lowest Mail Count : ", minUserName);
                    dtMailSummary.Rows.Add("Mail Count : ", minPair);
                }
                else
                {
                    dtMailSummary.Rows.Add("User with highest Mail Count : ", maxUserName);
                    dtMailSummary.Rows.Add("Mail Count : ", maxPair);
                }

                dtMailSummary.AcceptChanges();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SummaryTableMailCount()", ex.Message);
            }
            return dtMailSummary;
        }

        /// <summary>
        /// The same summary over "Mail Count", the column name that ConvertDictionaryDataTable
        /// gives to a list's Value property.
        /// </summary>
        private System.Data.DataTable SummaryTableSender(DataTable grdSumTable) 
        {
            DataTable dtMailSummary = new DataTable();
            try
            {
                // Distinct does not change Min and Max; only the extremes are used.
                List<int> lstMailSize = grdSumTable.AsEnumerable().Select(al => al.Field<int>("Mail Count")).Distinct().ToList();
                var minPair = lstMailSize.Min();
                var maxPair = lstMailSize.Max();
                var minExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<int>("Mail Count") == minPair).FirstOrDefault();
                var maxExceptionItem = grdSumTable.AsEnumerable().Where(m => m.Field<int>("Mail Count") == maxPair).FirstOrDefault();
                string minUserName = (string)minExceptionItem["User Name"];
                string maxUserName = (string)maxExceptionItem["User Name"];
                dtMailSummary.Columns.Add(new DataColumn("LabelTextValue", typeof(string)));
                dtMailSummary.Columns.Add(new DataColumn("ColumnValue", typeof(string)));

                if (minUserName != maxUserName)
                {
                    dtMailSummary.Rows.Add("User with Maximum Mail Count : ", maxUserName);
                    dtMailSummary.Rows.Add("Mail Count  : ", maxPair);
                    dtMailSummary.Rows.Add("User with Minimum Mail Count : ", minUserName);
                    dtMailSummary.Rows.Add("Mail Count  : ", minPair);
                }
                else
                {
                    dtMailSummary.Rows.Add("User with Maximum Mail Count : ", maxUserName);
                    dtMailSummary.Rows.Add("Mail Count  : ", maxPair);
                }

                dtMailSummary.AcceptChanges();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SummaryTableSender()", ex.Message);
            }
            return dtMailSummary;
        }

        /// <summary>
        /// Builds one column per public property of T through TypeDescriptor and one row per item,
        /// with nulls stored as DBNull. Key and Value are then renamed to "User Name" and "Mail
        /// Count", so T is expected to be a key/value type. For any other T, Columns["Key"] is
        /// null, and the exception is logged. The table is then returned with its original property
        /// names.
        /// </summary>
        public System.Data.DataTable ConvertDictionaryDataTable<T>(IList<T> data) 
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            try
            {
                foreach (PropertyDescriptor prop in properties)
                {
                    // Nullable property types are unwrapped because DataTable columns do not
                    // accept Nullable<T> types.
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
                foreach (T item in data)
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyDescriptor prop in properties)
                    {
                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
                table.Columns["Key"].ColumnName = "User Name";
                table.Columns["Value"].ColumnName = "Mail Count";
                table.AcceptChanges();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertDictionaryDataTable()", ex.Message);
            }
            return table;
        }

        /// <summary>
        /// Pivots rows of Event Type, Received Date and Mail Count into one row per distinct date
        /// and one int column per distinct event type. Each cell holds the summed count. For
        /// example, (Sent, d1, 3), (Sent, d1, 2) and (Received, d1, 4) give one row d1 with Sent=5
        /// and Received=4.
        /// </summary>
        private System.Data.DataTable TableRowstoColumn(DataTable dtChartFillUp) 
        {
            DataTable dtFinal = new DataTable();
            try
            { 
            // The Date column is first, which the fill loop relies on by starting at column 1 and
            // reading the date from column 0.
            dtFinal.Columns.Add("Date", typeof(DateTime));

            foreach (DataRow dr in dtChartFillUp.Rows)
            {
                if (!dtFinal.Columns.Contains(dr["Event Type"].ToString()))
                {
                    dtFinal.Columns.Add(dr["Event Type"].ToString(), typeof(int));
                }
                // A date row is added only when no existing row already has that Received Date.
                if (dtFinal.AsEnumerable().Where(x => x.Field<DateTime>("Date") == Convert.ToDateTime(dr["Received Date"])).Count() == 0)
                {
                    // The date is added as text into the DateTime column, which the DataTable
                    // converts. The event-type cells start empty and are filled below.
                    dtFinal.Rows.Add(dr["Received Date"].ToString());

                }

            }

            for (int col = 1; col < dtFinal.Columns.Count; col++)
            {
                for (int row = 0; row < dtFinal.Rows.Count; row++)
                {
                    DateTime questionName = Convert.ToDateTime(dtFinal.Rows[row][0]);
                    for (int rowO = 0; rowO < dtChartFillUp.Rows.Count; rowO++)
                    {
                        string userName = dtFinal.Columns[col].ColumnName;
                        // Each cell becomes the sum of Mail Count over all input rows with this
                        // column's event type and this row's date; a combination with no rows sums
                        // to 0.
                        dtFinal.Rows[row][col] = dtChartFillUp.AsEnumerable().Where(x => x.Field<string>("Event Type") == userName).Where(y => y.Field<DateTime>("Received Date") == questionName).Sum(r => (r.Field<int>("Mail Count")));

                    }
                }
            }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableRowstoColumn()", ex.Message);
            }
            return dtFinal;
        }

        /// <summary>
        /// The same reflection-based conversion as ConvertDictionaryDataTable, but Key and Value
        /// are renamed to "LabelTextValue" and "ColumnValue", the schema the summary tables use.
        /// There is no try block here, so a missing Key or Value column throws to the caller.
        /// </summary>
        public System.Data.DataTable ConvertToDataTable<T>(IList<T> data) 
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in properties)
            {
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                {
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            table.Columns["Key"].ColumnName = "LabelTextValue";
            table.Columns["Value"].ColumnName = "ColumnValue";
            table.AcceptChanges();
            return table;
        }
    }
}
