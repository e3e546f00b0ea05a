/*
 * Loads the mailbox status report from the last stored collection run and shows it as a grid, a
 * column picker, a pie chart and a summary legend. LoadReport reads the database settings, which
 * pick one of three providers by a result code (0 OleDb, 1 SQL Server, 2 SQLite). It creates the
 * report table if it is missing, or else finds the newest session index in it. It then fills the
 * shared resultTable with that session's rows. UI work is marshalled through the Dispatcher, so
 * the method can run off the UI thread. When the table is empty or the newest data is older than
 * the retention setting, CollectMailStatus is called to gather fresh data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Globalization;
using Pelvera.Office.Application.UI.MessageDialog;
using Pelvera.Office.Application.UI;
using System.Data.SqlClient;
using System.Data.SQLite;
using MailSuite.Support;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application;
using System.Data.OleDb;
using WindowsDispatcher = System.Windows.Threading.Dispatcher;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree.xaml
    /// </summary>
    public partial class ChartingReportThree : UserControl
    {
        #region Methods
        /// <summary>
        /// Reloads the report. doStart marks the first load: it picks the initial status message
        /// and hides the loading panel when done, on both success and failure.
        /// </summary>
        private void LoadReport(bool doStart)
        {
            // The status message is posted asynchronously, and a failure here is only logged, so
            // the data load below still runs.
            try
            {
                Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        if (doStart)
                        {
                            statusUpdate.OnProcessStatusUpdate("Checking report data from last run...");
                        }
                        else
                        {
                            // For non-initial loads, a pending cancellation takes priority over
                            // the normal loading message.
                            if (cancelRequested)
                            {
                                statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                            }
                            else
                            {
                                statusUpdate.OnProcessStatusUpdate("Loading report data...");
                            }
                        }
                    }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillActiveInActive - Loading Report ", ex.Message);
            }

            // Everything from settings lookup to chart building shares one handler, so any failure
            // logs, hides the loading panel on a first load and shows a message box.
            try
            {
                // Stays empty unless rows are found; then it holds the visible column names.
                string[] columnNames = { };
                string tabName = "GetMailStatus_tbl";

                // Starts as an empty string so that the emptiness test further down sends the code
                // to data collection when no provider branch assigns it or the table was just
                // created.
                object MaxSessIndID = "";

                // Detaching the grid synchronously on the UI thread means it is no longer bound to
                // resultTable while the rows are cleared and refilled from this thread.
                Dispatcher.Invoke((Action)(() => ReceiverDataGrid.ItemsSource = null));
                resultTable.Rows.Clear();

                DatabaseSettings ds = new DatabaseSettings();

                string logFileFolder = getLogFOlder();
                // Builds the path as <log folder>\<settings folder>\ServerSettings.XML.
                string DBSetingPath = string.Format(@"{0}\{1}\{2}.XML", logFileFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string ServerName = string.Empty;
                string UserName = string.Empty;
                string Password = string.Empty;
                short intregauth = 0;
                short result = 0;

                // Returns an open provider-specific connection object and sets result to the
                // provider code that the branches below switch on. The ref credentials are filled
                // but not used further in this method.
                object dbObject = ds.GetSqlServerSettingsFromXML(DBSetingPath, ref intregauth, ref ServerName, ref UserName, ref Password, ref result, MailSuite.Support.Valuestore.TenantName);

                #region To Get Data

                // Provider 0 (OleDb). The SQL Server and SQLite connections are fresh, unused
                // placeholders because DoesTableExistInDatabase takes one connection of each kind
                // plus the provider code.
                if (result.Equals(0))
                {
                    OleDbConnection conn = (OleDbConnection)dbObject;
                    SqlConnection cSql = new SqlConnection();
                    SQLiteConnection csql = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tabName, cSql, conn, csql, 0))
                    {
                        // OleDb/Access-style types (LONGTEXT, integer, float) for the same eleven
                        // columns that the other two providers create.
                        string cmdStr = "CREATE TABLE [" + tabName + "] ([User Name] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime,[Last Login] datetime, [Last LogOff] datetime, [Deleted Item Count] integer, [Item Count] integer, [Mailbox Type] LONGTEXT,[Total Deleted Item Size(MB)] float, [Total Item Size(MB)] float, [Last LogOn User] LONGTEXT)";
                        using (OleDbCommand cmd = new OleDbCommand(cmdStr, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // On an empty table MAX returns DBNull, whose ToString is empty, so it is
                        // handled like a missing session.
                        using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tabName, conn))
                        {
                            MaxSessIndID = cmd.ExecuteScalar();
                        }
                    }
                }

                // Provider 1 (SQL Server): same logic with nvarchar(max) columns and SqlCommand.
                if (result.Equals(1))
                {
                    SqlConnection conn = (SqlConnection)dbObject;
                    OleDbConnection cSql = new OleDbConnection();
                    SQLiteConnection csql = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tabName, conn, cSql, csql, 1))
                    {
                        string cmdStr = "CREATE TABLE " + tabName + " ([User Name] [nvarchar](max) NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL,[Last Login] [datetime] NULL,[Last LogOff] [datetime] NULL, [Deleted Item Count] [int] NULL,[Item Count] [int] NULL,[Mailbox Type] [nvarchar](max) NULL,[Total Deleted Item Size(MB)] [float] NULL,[Total Item Size(MB)] [float] NULL,[Last LogOn User] [nvarchar](max) NULL)";
                        using (SqlCommand cmd = new SqlCommand(cmdStr, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tabName, conn))
                        {
                            MaxSessIndID = cmd.ExecuteScalar();
                        }
                    }
                }

                // Provider 2 (SQLite). The code passed to the existence check is result itself,
                // which is 2 here.
                if (result.Equals(2))
                {
                    SqlConnection cSql = new SqlConnection();
                    OleDbConnection cOle = new OleDbConnection();
                    SQLiteConnection conn = (SQLiteConnection)dbObject;
                    if (!DoesTableExistInDatabase(tabName, cSql, cOle, conn, result))
                    {
                        string cmdStr = "CREATE TABLE " + tabName + " ([User Name] [nvarchar] NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL,[Last Login] [datetime] NULL,[Last LogOff] [datetime] NULL, [Deleted Item Count] [int] NULL,[Item Count] [int] NULL,[Mailbox Type] [nvarchar] NULL,[Total Deleted Item Size(MB)] [float] NULL,[Total Item Size(MB)] [float] NULL,[Last LogOn User] [nvarchar] NULL)";
                        using (SQLiteCommand cmd = new SQLiteCommand(cmdStr, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tabName, conn))
                        {
                            MaxSessIndID = cmd.ExecuteScalar();
                        }
                    }
                }

                // Rows are read only when a session index was found. Otherwise, such as after a
                // fresh table creation, the else branch at the end collects new data.
                if (!string.IsNullOrEmpty(MaxSessIndID.ToString()))
                {
                    if (result.Equals(0))
                    {
                        OleDbConnection conn = (OleDbConnection)dbObject;
                        // Unboxes the scalar directly as int, so this path relies on the provider
                        // returning a boxed Int32 for MAX.
                        using (OleDbCommand cmd = new OleDbCommand("select * from " + tabName + " where [MSession IndexID] = " + (int)MaxSessIndID + " order by [Total Item Size(MB)] asc", conn))
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(resultTable);
                        }
                    }

                    if (result.Equals(1))
                    {
                        SqlConnection conn = (SqlConnection)dbObject;
                        // Rows are ordered by mailbox size ascending, so the last row is the
                        // largest mailbox, not necessarily the latest one.
                        using (SqlCommand cmd = new SqlCommand("select * from " + tabName + " where [MSession IndexID] = " + (int)MaxSessIndID + " order by [Total Item Size(MB)] asc", conn))
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(resultTable);
                        }
                    }

                    if (result.Equals(2))
                    {
                        SQLiteConnection conn = (SQLiteConnection)dbObject;
                        // Parses the scalar's text rather than unboxing it, so this works whatever
                        // numeric type SQLite returns for MAX.
                        int iBuildID = int.Parse(MaxSessIndID.ToString());

                        using (SQLiteCommand cmd = new SQLiteCommand("select * from " + tabName + " where [MSession IndexID] = " + iBuildID + " order by [Total Item Size(MB)] asc", conn))
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(resultTable);
                        }
                    }

                    // A session index with no rows shows the no-data panel instead of triggering
                    // collection.
                    if (resultTable.Rows.Count != 0)
                    {
                        // The refresh time is taken from the last row, which after the size
                        // ordering is the largest mailbox of the newest session.
                        txtDateTime = resultTable.Rows[resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                        // A successful load after an earlier error restores the normal layout
                        // once, then clears the flag.
                        if (errorShown)
                        {
                            RestoreLayout();

                            errorShown = false;
                        }

                        // Session index, refresh time and last logon user are internal columns, so
                        // they are kept out of the grid and the column picker.
                        columnNames = resultTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" && x.ColumnName != "Last LogOn User").Select(x => x.ColumnName).ToArray();

                        // Whole days since the last refresh. Example: with retention 7, data
                        // refreshed 3 days ago is displayed, while data 10 days old (10 < 7 is
                        // false) triggers a new collection.
                        int number_of_days_from_last_scan = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                        if (number_of_days_from_last_scan < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            Dispatcher.BeginInvoke(
                       (Action)(() =>
                       {
                           ReceiverDataGrid.Columns.Clear();
                           ReceiverDataGrid.ItemsSource = null;

                           // With no user-excluded columns, the picker and grid columns are
                           // rebuilt from scratch with every column checked. Otherwise
                           // RebuildGridColumns rebuilds them.
                           if (excludedColumns.Count == 0)
                           {
                               ColumnSelector.Items.Clear();

                               foreach (string item in columnNames)
                               {
                                   ComboBoxItem cmbitem = new ComboBoxItem();
                                   CheckBox MyCheckBox = new CheckBox();
                                   // Handlers are attached before IsChecked is set to true, so
                                   // ColumnCheckBox_Checked fires for each new box as it is
                                   // initialised.
                                   MyCheckBox.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                                   MyCheckBox.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);
                                   MyCheckBox.Content = item;
                                   MyCheckBox.IsChecked = true;
                                   cmbitem.Content = MyCheckBox;

                                   ColumnSelector.Items.Add(cmbitem);

                                   DataGridTextColumn MyDataGridColumn = new DataGridTextColumn();
                                   MyDataGridColumn.Header = item;
                                   MyDataGridColumn.Binding = new System.Windows.Data.Binding(item);

                                   // Columns size to their cells but are clamped between 150 and
                                   // 300 pixels, and text wraps instead of widening the column.
                                   MyDataGridColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                   MyDataGridColumn.MaxWidth = 300;
                                   MyDataGridColumn.MinWidth = 150;

                                   Style cellstyle = new Style(typeof(TextBlock));
                                   cellstyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                   MyDataGridColumn.ElementStyle = cellstyle;

                                   Style edittextstyle = new Style(typeof(TextBox));
                                   edittextstyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                   MyDataGridColumn.EditingElementStyle = edittextstyle;

                                   ReceiverDataGrid.Columns.Add(MyDataGridColumn);
                               }
                           }
                           else
                           {
                               RebuildGridColumns();
                           }

                           System.Data.DataView view = resultTable.DefaultView;
                           view.Sort = "User Name asc";
                           ReceiverDataGrid.ItemsSource = view;

                           // displayTable is a sorted snapshot of the grid's view with the three
                           // internal columns removed, separate from resultTable.
                           System.Data.DataView viewtodb = (ReceiverDataGrid.ItemsSource as System.Data.DataView);
                           displayTable = viewtodb.ToTable();
                           displayTable.Columns.RemoveColumns("Last LogOn User", "MSession IndexID", "Refreshed On");
                           ReceiverDataGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                           tabSentValue = tabName;

                           // Resetting ItemsSource would lose the selection, so the previous index
                           // is saved and restored. On the first load it defaults to index 1, "15
                           // days".
                           String[] daysValue ={ "7 days", "15 days", "30 days", "60 days", "90 days", "180 days" };
                           int cmbIndex = FilterComboBox.SelectedIndex;
                           FilterComboBox.ItemsSource = null;
                           FilterComboBox.ItemsSource = daysValue;
                           if (cmbIndex<0)
                           {
                               FilterComboBox.SelectedIndex = 1;
                           }
                           else
                           {
                               FilterComboBox.SelectedIndex = cmbIndex;
                           }
                           FilterComboBox.Visibility = Visibility.Visible;
                           PeriodLabel.Visibility = Visibility.Visible;

                           // Takes the number before the space, e.g. "30 days" gives 30.
                           txtComboSelectedValue = Int32.Parse(FilterComboBox.SelectedValue.ToString().Split(' ')[0]);

                           DateTime today = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                           DateTime yourDate = today.AddDays(-txtComboSelectedValue);
                           // The cutoff is N days before today at 00:00:01. With "15 days"
                           // selected it is fifteen days back at 00:00:01, passed to
                           // BuildActiveStatusTable as text.
                           string yourFinalDate = yourDate.ToString("yyyy-MM-dd 00:00:01");
                           yourFinalDate = string.Format("{0}", yourFinalDate);
                           DataTable dtTableColumns1 = BuildActiveStatusTable(tabName, yourFinalDate);

                           reportChart.TitleStyle = (Style)ChartLayoutGrid.Resources["TitleStyle1"];
                           reportChart.BorderThickness = new Thickness(0);
                           reportChart.Series.Clear();

                           List<KeyValuePair<string, int>> MyChartData = new List<KeyValuePair<string, int>>();
                           // Each row of the status table becomes one pie slice, keyed by its
                           // Status text and sized by its User Count.
                           foreach (DataRow row in dtTableColumns1.Rows)
                           {
                               var MyChartData2 = new KeyValuePair<string, int>(row["Status"].ToString(), Convert.ToInt32(row["User Count"]));

                               MyChartData.Add(MyChartData2);
                           }

                           PieSeries pieSeries = new PieSeries();
                           pieSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                           pieSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                           pieSeries.ItemsSource = MyChartData;
                           pieSeries.LegendItemStyle = (Style)ChartLayoutGrid.Resources["LegendItemStyle1"];
                           // LegendItems is cast to ObservableCollection<object> and cleared, so
                           // the chart's own legend stays empty and LegendListView shows the
                           // summary instead.
                           pieSeries.AnimationSequence = AnimationSequence.LastToFirst;

                           reportChart.Series.Add(pieSeries);

                           ((ObservableCollection<object>)reportChart.Series.First().LegendItems).Clear();

                           // Hit testing is turned off so the legend list only displays the
                           // summary table and ignores clicks.
                           LegendListView.IsHitTestVisible = false;
                           LegendListView.DataContext = GetSummaryTable(tabName);

                           // Shows the same last-row refresh time that txtDateTime holds.
                           RefreshedLabel.Text = resultTable.Rows[resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                       }));
                        }
                        else
                        {
                            // The stored data is past its retention period, so new data is
                            // collected with the stored credentials instead of being displayed.
                            CollectMailStatus(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                        }
                    }
                    else
                    {
                        NodataPanel();
                    }
                }
                else
                {
                    // No session index was available, which happens when the table was just
                    // created or is empty, so a collection run is started.
                    CollectMailStatus(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                }

                #endregion To Get Data

                if (doStart)
                {
                    HideLoadingPanel();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillActiveInActiveChart - End", ex.Message);
                if (doStart)
                {
                    HideLoadingPanel();
                }
                // The message is copied to a local before the asynchronous call, so the lambda
                // captures only the text.
                string errorText = ex.Message;
                Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("Unable to load report data: " + errorText)));
            }
        }
        #endregion
    }
}
