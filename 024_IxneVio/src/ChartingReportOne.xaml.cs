/*
 * Loads and collects mailbox size report data for a WPF user control that shows the ten largest
 * mailboxes in a grid and a bar chart. FillMailSizeChart reads the connection for one of three
 * database providers from a settings XML file. It finds the latest session in GetMailStatus_tbl_1,
 * creates that table when it is missing, and binds the top rows to grdReportOne and
 * chartMailSender on the UI thread. When there is no session to show, or the stored data is older
 * than the retention setting, it calls EnumerateMailSize to collect again. EnumerateMailCount
 * pages Get-Mailbox and Get-MailboxStatistics through a PowerShell runspace, stamps every row with
 * a new session index and one shared timestamp, writes the rows to the same table and refreshes a
 * chart. Both methods share grdTable, the dispatcher and the status updater, and they log the
 * failures they catch instead of rethrowing them.
 */
using MailSuite.Support;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportOne.xaml
    /// </summary>
    public partial class ChartingReportOne : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Fills the mailbox size grid and chart from the stored session given by sessionIndex, or
        /// from the latest stored session when doStart is true. currentDate is the collection time
        /// of that data and is compared with the retention setting to choose between showing stored
        /// rows and collecting again. Database work runs on the calling thread, while control
        /// updates are queued to the dispatcher.
        /// </summary>
        public void FillMailSizeChart(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                // Queued with BeginInvoke so the status text changes without blocking this thread.
                // doStart true reports a check of stored data; otherwise isProcessEnded chooses
                // between a cancellation message and a loading message.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (doStart)
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    }
                    else
                    {
                        if (isProcessEnded)
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                        }
                        else
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailSizeChart - Loading Report ", ex.Message);
            }
            try
            {
                string tabName = "GetMailStatus_tbl_1";
                // Invoke is synchronous, so the grid is unbound before grdTable, the table it
                // displays, is cleared on this thread.
                Dispatcher.Invoke(new Action(() => grdReportOne.ItemsSource = null));
                grdTable.Rows.Clear();
                DatabaseSettings objclsFile = new DatabaseSettings();
                string DirName = Common.getLogFOlder();
                // The settings path is the log folder plus a fixed subfolder and
                // ServerSettings.XML; EnumerateMailCount builds the same path.
                string filenames = DirName + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\" + "ServerSettings" + ".XML";
                string sConn, sSourceName, sDatabaseName;
                sConn = sSourceName = sDatabaseName = string.Empty;
                short intserv = 0;
                short dbType = 0;
                // Returns the connection as object. dbType is filled through a ref parameter and
                // decides the cast used later: 0 becomes OleDbConnection, 1 SqlConnection and 2
                // SQLiteConnection.
                object connection = objclsFile.GetSqlServerSettingsFromXML(filenames, ref intserv, ref sConn, ref sSourceName, ref sDatabaseName, ref dbType, Valuestore.TenantName);
                // Starts as an empty string, so if the MAX query throws, for example because the
                // table does not exist yet, the empty check below leaves sessionIndex unchanged.
                object maxidc = "";
                try
                {
                    // Only a start request replaces the caller's sessionIndex with the latest
                    // stored one; otherwise the index passed in is used as is.
                    if (doStart == true)
                    {
                        if (dbType == 0)
                        {
                            OleDbConnection dbconn1 = (OleDbConnection)connection;
                            SqlConnection dbconnSqlServer = new SqlConnection();
                            using (OleDbCommand cmdCreate = new OleDbCommand("select MAX([Session Index]) from " + tabName, dbconn1))
                            {
                                maxidc = cmdCreate.ExecuteScalar();
                            }
                        }
                        else if (dbType == 1)
                        {
                            SqlConnection dbconnSqlServer = (SqlConnection)connection;
                            OleDbConnection dbconn1 = new OleDbConnection();
                            using (SqlCommand cmdCreate = new SqlCommand("select MAX([Session Index]) from " + tabName, dbconnSqlServer))
                            {
                                maxidc = cmdCreate.ExecuteScalar();
                            }
                        }
                        else if (dbType == 2)
                        {
                            SQLiteConnection dbconnSQLite = (SQLiteConnection)connection;
                            OleDbConnection dbconn1 = new OleDbConnection();
                            using (SQLiteCommand cmdCreate = new SQLiteCommand("select MAX([Session Index]) from " + tabName, dbconnSQLite))
                            {
                                maxidc = cmdCreate.ExecuteScalar();
                            }
                        }

                        // MAX over an empty table yields DBNull, whose ToString is empty, so
                        // sessionIndex keeps the caller's value. Example: stored session indexes
                        // 1, 2 and 3 give 3.
                        if (!String.IsNullOrEmpty(maxidc.ToString()))
                        {
                            sessionIndex = Int32.Parse(maxidc.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailSize", ex.Message);
                }
                // The table is only created for SQL Server and SQLite; for dbType 0 no existence
                // check or create runs here.
                if (dbType == 1)
                {
                    SqlConnection dbconnSqlServer = (SqlConnection)connection;
                    OleDbConnection dbconn1 = new OleDbConnection();
                    SQLiteConnection dbconnSQLite = new SQLiteConnection();
                    // The column set matches what the top-ten query reads, plus Session Index and
                    // Current Date, which tie each row to one collection run.
                    if (DoesTableExistInDatabase(tabName, dbconnSqlServer, dbconn1, dbconnSQLite, 1) == false)
                    {
                        //create the mail count table
                        using (SqlCommand cmdCreate = new SqlCommand("create table ["
                    + tabName + "] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", dbconnSqlServer))
                        {
                            cmdCreate.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection dbconnSqlServer = new SqlConnection();
                    OleDbConnection dbconn1 = new OleDbConnection();
                    SQLiteConnection dbconnSQLite = (SQLiteConnection)connection;
                    // Same schema as the SQL Server branch, with the text columns declared as
                    // nvarchar without a length.
                    if (DoesTableExistInDatabase(tabName, dbconnSqlServer, dbconn1, dbconnSQLite, dbType) == false)
                    {
                        //create the mail count table
                        using (SQLiteCommand cmdCreate = new SQLiteCommand("create table ["
                    + tabName + "] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", dbconnSQLite))
                        {
                            cmdCreate.ExecuteNonQuery();
                        }
                    }
                }
                
                // The top-ten query runs for every provider. When it returns no rows, grdTable
                // stays empty and execution falls through to DataNotAvailable.
                if (sessionIndex != -1)
                {
                    // Every provider selects the same six columns for one session, largest Storage
                    // Used(MB) first, and its adapter appends the rows to grdTable.
                    if (dbType == 0)
                    {
                        OleDbConnection dbconn1 = (OleDbConnection)connection;
                        using (OleDbCommand cmdCreate = new OleDbCommand("select Top 10 [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Storage Used(MB)] desc", dbconn1))
                        {
                            using (OleDbDataAdapter objAdapter = new OleDbDataAdapter(cmdCreate))
                            {
                                objAdapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection dbconnSqlServer = (SqlConnection)connection;
                        using (SqlCommand cmdCreate = new SqlCommand("select Top 10 [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Storage Used(MB)] desc", dbconnSqlServer))
                        {
                            using (SqlDataAdapter objAdapter = new SqlDataAdapter(cmdCreate))
                            {
                                objAdapter.Fill(grdTable);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbconnSQLite = (SQLiteConnection)connection;
                        // This SQLite branch limits the result with LIMIT 10 at the end of the
                        // query where the other providers use TOP 10.
                        using (SQLiteCommand cmdCreate = new SQLiteCommand("select [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + tabName + " where [Session Index] = " + sessionIndex + " order by [Storage Used(MB)] desc limit 10", dbconnSQLite))
                        {
                            using (SQLiteDataAdapter objAdapter = new SQLiteDataAdapter(cmdCreate))
                            {
                                objAdapter.Fill(grdTable);
                            }
                        }
                    }

                    if (grdTable.Rows.Count != 0)
                    {
                        // Export and email are enabled only when the session returned rows.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));
                        List<string> mailboxList = new List<string>();
                        // Stored data is shown only while it is younger than
                        // Valuestore.DataRetentionSettings days. Example: with a setting of 7,
                        // data collected 3 days ago is displayed, while data from 8 days ago
                        // starts a new collection instead.
                        if ((DateTime.Now - currentDate).TotalDays < Valuestore.DataRetentionSettings)
                        {
                            // This block runs later on the UI thread and reads grdTable at that
                            // point, so grdTable still has to hold the session rows when the
                            // queued work runs.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                chartMailSender.Series.Clear();
                                chartMailSender.Axes.Clear();
                                grdReportOne.Columns.Clear();
                                grdReportOne.ItemsSource = null;
                                // Columns are built one by one from grdTable so each column can
                                // carry width limits and wrapping styles.
                                if (grdTable.Rows.Count != 0)
                                {
                                    foreach (DataColumn dc in grdTable.Columns)
                                    {
                                        try
                                        {

                                            DataGridTextColumn column = new DataGridTextColumn();
                                            column.Header = dc.ColumnName;
                                            column.Binding = new Binding(dc.ColumnName);
                                            // Sizes to the cell content, but the width is kept
                                            // between 150 and 300 units, and text wraps inside
                                            // that width.
                                            column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            column.MaxWidth = 300;
                                            column.MinWidth = 150;
                                            Style ElementStyle = new Style(typeof(TextBlock));
                                            ElementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            column.ElementStyle = ElementStyle;
                                            // The editing style wraps text too, so an edited cell
                                            // keeps the same line breaking as the displayed one.
                                            Style EditingElementStyle = new Style(typeof(TextBox));
                                            EditingElementStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            column.EditingElementStyle = EditingElementStyle;
                                            grdReportOne.Columns.Add(column);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on one column is logged, and the remaining
                                            // columns are still added.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailSizeChart", ex.Message);
                                        }
                                    }
                                }

                                DataView view = grdTable.DefaultView;

                                grdReportOne.ItemsSource = view;

                                // ToTable with distinct true keeps unique name and size pairs. Two
                                // rows with the same name and size become one bar, while the same
                                // name with different sizes stays as two entries.
                                DataTable ChartGrdTable = view.ToTable(true, "Display Name", "Storage Used(MB)");
                                List<KeyValuePair<string, double>> listValues = new List<KeyValuePair<string, double>>(); //for values
                                foreach (DataRow dr in ChartGrdTable.Rows)
                                {
                                    // Each pair becomes one bar, keyed by display name, with the
                                    // stored size converted to double.
                                    listValues.Add(new KeyValuePair<string, double>(dr["Display Name"].ToString(), Convert.ToDouble(dr["Storage Used(MB)"])));
                                }
                                chartMailSender.Visibility = Visibility.Visible;
                                chartMailSender.Series.Clear();
                                // Bars bind to the Key and Value of each pair and are sorted by
                                // ascending size. The legend and data point styles are looked up
                                // by key in the grdMailActive resources.
                                BarSeries barSeries = new BarSeries()
                                {
                                    IndependentValueBinding = new Binding("Key"),
                                    DependentValueBinding = new Binding("Value"),
                                    ItemsSource = listValues.OrderBy(pair => pair.Value).ToList(),

                                    LegendItemStyle = (System.Windows.Style)grdMailActive.Resources["LegendItemStyle1"],
                                    DataPointStyle = (Style)grdMailActive.Resources["BarChartDataStylePoint"]
                                };
                                chartMailSender.Series.Add(barSeries);
                                chartMailSender.Title = "Top Users by Mailbox Size";
                                // Clearing the legend items of the only series removes its legend
                                // entry.
                                chartMailSender.Series.First().LegendItems.Clear();
                                // Numeric axis along the bottom for the size in MB; the category
                                // axis added next lists users on the left.
                                chartMailSender.Axes.Add(new LinearAxis()
                                {
                                    Orientation = AxisOrientation.X,
                                    Location = AxisLocation.Bottom,
                                    Title = Environment.NewLine + "Mailbox Size(MB)",
                                    AxisLabelStyle = (Style)grdMailActive.Resources["LinearAxisLabelStyle"],
                                    TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"],
                                    ShowGridLines = true
                                });
                                chartMailSender.Axes.Add(new CategoryAxis()
                                {
                                    Orientation = AxisOrientation.Y,
                                    Location = AxisLocation.Left,
                                    Title = "Users \n",
                                    TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"]
                                });
                                try
                                {
                                    // The refresh label shows the newest Current Date in the whole
                                    // table, not just in the displayed session.
                                    object maxDate = null;
                                    if (dbType == 0)
                                    {
                                        OleDbConnection dbconn1 = (OleDbConnection)connection;
                                        SqlConnection dbconnSqlServer = new SqlConnection();
                                        using (OleDbCommand cmdCreate = new OleDbCommand("select MAX([Current Date]) from " + tabName, dbconn1))
                                        {
                                            maxDate = cmdCreate.ExecuteScalar();
                                        }
                                    }
                                    else if (dbType == 1)
                                    {
                                        SqlConnection dbconnSqlServer = (SqlConnection)connection;
                                        OleDbConnection dbconn1 = new OleDbConnection();
                                        using (SqlCommand cmdCreate = new SqlCommand("select MAX([Current Date]) from " + tabName, dbconnSqlServer))
                                        {
                                            maxDate = cmdCreate.ExecuteScalar();
                                        }
                                    }
                                    else if (dbType == 2)
                                    {
                                        SQLiteConnection dbconnSQLite = (SQLiteConnection)connection;
                                        OleDbConnection dbconn1 = new OleDbConnection();
                                        using (SQLiteCommand cmdCreate = new SQLiteCommand("select MAX([Current Date]) from " + tabName, dbconnSQLite))
                                        {
                                            maxDate = cmdCreate.ExecuteScalar();
                                        }
                                    }

                                    // An empty table yields DBNull, so the label is set to an
                                    // empty string. Otherwise the value is parsed and shown as a
                                    // DateTime in the current culture's format.
                                    if (!String.IsNullOrEmpty(maxDate.ToString()))
                                    {
                                        maxDate = DateTime.Parse(maxDate.ToString());
                                    }
                                    lblChartRefreshText.Text = maxDate.ToString();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailSizeChart", ex.Message);
                                }
                            }));
                        }
                        else
                        {
                            // Stored data past the retention period starts a new collection with
                            // the credentials kept in Valuestore.
                            EnumerateMailSize(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                        }
                    }
                    else
                    {
                        DataNotAvailable(dbType);
                    }
                }
                else
                {
                    // A sessionIndex of -1 means there is no session to show, so collection starts
                    // instead of a query.
                    EnumerateMailSize(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false);
                }

                // The loading panel is stopped here only for start requests.
                if (doStart)
                {
                    LoadingPanelStop();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailSizeChart - End", ex.Message);
            }
        }

        //To do the necessary activities for getting mail count updates        
        private void EnumerateMailCount(string UserName, string Password, bool doCheck)
        {
            // Collects current usage for every mailbox, stores it as a new session and then
            // refreshes a chart. doCheck true shows the loading panel at the start; at the end the
            // panel is stopped only when iCount is also nonzero.
            try
            {
                if (doCheck)
                {
                    LoadingPanelStart();
                }
                int sessionIndex;
                try
                {
                    // Status text is queued to the UI thread, and a failure while queuing it is
                    // logged without stopping the collection.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                    }));
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailSize - Collecting Data ", ex.Message);
                }
                object maxidc = "";
                string tabName = "GetMailStatus_tbl_1";
                DatabaseSettings objclsFile = new DatabaseSettings();
                string DirName = Common.getLogFOlder();
                string filenames = DirName + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\" + "ServerSettings" + ".XML";
                string sConn, sSourceName, sDatabaseName;
                sConn = sSourceName = sDatabaseName = string.Empty;
                short intserv = 0;
                short dbType = 0;
                // Same settings lookup as FillMailSizeChart. dbType chooses which connection cast
                // and command type each later step uses.
                object connection = objclsFile.GetSqlServerSettingsFromXML(filenames, ref intserv, ref sConn, ref sSourceName, ref sDatabaseName, ref dbType, Valuestore.TenantName);
                // One timestamp serves the whole run: every row written by this call gets it as
                // Current Date, formatted with the invariant culture as month/day/year and 24-hour
                // time.
                DateTime currentDate = DateTime.Now;
                dynamic dateValue = Common.ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);
                try
                {
                    // Reads the highest stored session index. If the query fails, maxidc stays an
                    // empty string.
                    if (dbType == 0)
                    {
                        OleDbConnection dbconn1 = (OleDbConnection)connection;
                        SqlConnection dbconnSqlServer = new SqlConnection();
                        using (OleDbCommand cmdCreate = new OleDbCommand("select MAX([Session Index]) from " + tabName, dbconn1))
                        {
                            maxidc = cmdCreate.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection dbconnSqlServer = (SqlConnection)connection;
                        OleDbConnection dbconn1 = new OleDbConnection();
                        using (SqlCommand cmdCreate = new SqlCommand("select MAX([Session Index]) from " + tabName, dbconnSqlServer))
                        {
                            maxidc = cmdCreate.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection dbconnSQLite = (SQLiteConnection)connection;
                        OleDbConnection dbconn1 = new OleDbConnection();
                        using (SQLiteCommand cmdCreate = new SQLiteCommand("select MAX([Session Index]) from " + tabName, dbconnSQLite))
                        {
                            maxidc = cmdCreate.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message);
                }
                // The new session index is one past the highest stored one; an empty table or a
                // failed query starts at 1. Example: a stored maximum of 4 gives session 5.
                if (!String.IsNullOrEmpty(maxidc.ToString()))
                {
                    sessionIndex = int.Parse(maxidc.ToString());
                    sessionIndex++;
                }
                else
                {
                    sessionIndex = 1;
                }

                try
                {
                    List<MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag> lstMailboxInfo = new List<MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag>();
                    SecureString secureStr = new SecureString();
                    Runspace runspace = null;
                    // Without MFA, a new runspace is opened with the passed credentials and
                    // disposed at the end. With MFA, one runspace is kept in
                    // Valuestore.RegularRunspace and reused across calls, reconnecting only when
                    // it is Closed.
                    if (Valuestore.UseMFA == false)
                    {
                        string shellUri = "https://outlook.office365.com/powershell-liveid/";
                        WSManConnectionInfo connectionInfo = null;
                        Common.OpenRunspace(UserName, Password, shellUri, out runspace, connectionInfo, "WildCard");

                        // Opened here when the helper hands back a runspace in the Closed state.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string o365MFAPath = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref o365MFAPath, out runspace, "WildCard");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref o365MFAPath, out runspace, "WildCard");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    // Pages through mailboxes 100 at a time: skipIndex goes 0, 100, 200 and so on,
                    // and the loop ends at the first page that returns no objects. Example: 250
                    // mailboxes give pages of 100, 100 and 50, then an empty page at skip 300 ends
                    // the loop.
                    bool found = true;
                    int skipIndex = 0;
                    bool chk = false;
                    while (found == true)
                    {
                        string getMailbox = string.Empty;
                        if (chk == false)
                        {
                            chk = true;
                            skipIndex = 0;
                        }
                        else
                        {
                            skipIndex = skipIndex + 100;
                        }
                        // Each page runs Get-Mailbox with unlimited result size again and keeps
                        // only the 100 objects after the skip.
                        getMailbox = "Get-Mailbox -ResultSize unlimited" + " | Select-Object -Skip " + skipIndex + " -First 100";
                        var pipeline = PowerShell.Create().AddScript(getMailbox.ToString());
                        pipeline.Runspace = runspace;
                        Collection<PSObject> result = new Collection<PSObject>();
                        result = pipeline.Invoke();
                        if (result.Count > 0)
                        {

                            // A failure on one mailbox, such as a missing property, is logged, and
                            // the loop moves on to the next mailbox.
                            foreach (PSObject psmailboxs in result)
                            {
                                try
                                {
                                    string mailboxDisplayname = psmailboxs.Properties["DisplayName"].Value.ToString();
                                    string mailboxUPN = psmailboxs.Properties["UserPrincipalName"].Value.ToString();
                                    string createddate = psmailboxs.Properties["WhenCreated"].Value.ToString();
                                    #region Get Mailbox statics details

                                    Collection<PSObject> resultMailStatics=null;
                                    // Statistics are fetched for each mailbox by its UPN on a
                                    // separate pipeline in the same runspace.
                                    Command mailboxStatics = new Command("Get-MailboxStatistics");
                                    mailboxStatics.Parameters.Add("-Identity", mailboxUPN);
                                    Pipeline batch = runspace.CreatePipeline();
                                    batch.Commands.Add(mailboxStatics);
                                    try
                                    {
                                         // A RemoteException leaves resultMailStatics null, so
                                         // that mailbox adds no row.
                                         resultMailStatics = batch.Invoke();
                                    }
                                    catch(System.Management.Automation.RemoteException rx)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumeratemailcount-RemoteException", rx.Message);
                                    }

                                    if (resultMailStatics != null && resultMailStatics.Count > 0)
                                    {
                                        foreach (PSObject mboxStatic in resultMailStatics)
                                        {
                                            try
                                            {
                                                MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag mboxInfo = new MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag();
                                                // Each value passes through ConvertValueToDbtype
                                                // with a target type name and dbType before it is
                                                // stored in the bag.
                                                mboxInfo.CreatedDate = Common.ConvertValueToDbtype(createddate, "System.String", dbType);
                                                mboxInfo.DisplayName = Common.ConvertValueToDbtype(mailboxDisplayname, "System.String", dbType);
                                                mboxInfo.ItemCount = Common.ConvertValueToDbtype(mboxStatic.Properties["ItemCount"].Value.ToString(), "System.Int32", dbType);
                                                mboxInfo.LastActivityDate = Common.ConvertValueToDbtype(mboxStatic.Properties["LastInteractionTime"].Value.ToString(), "System.String", dbType);
                                                // Takes the byte count in parentheses from
                                                // TotalItemSize, drops the commas and divides by
                                                // 1024. Example: "2 MB (2,097,152 bytes)" splits to
                                                // "2,097,152 ", which becomes 2097152 and then 2048.
                                                int mailSize = Convert.ToInt32(Convert.ToInt64(mboxStatic.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / (1024));
                                                // SizeSuffix gets the kilobyte value and a second
                                                // argument of 4, and its result is stored as a
                                                // double.
                                                mboxInfo.StorageUsed = Common.ConvertValueToDbtype(SizeSuffix(mailSize, 4), "System.Double", dbType);
                                                mboxInfo.UserPrincipalName = Common.ConvertValueToDbtype(mailboxUPN, "System.String", dbType);
                                                // Every row of this run gets the same session index,
                                                // which is how FillMailSizeChart later selects one
                                                // run.
                                                mboxInfo.SessionIndex = Common.ConvertValueToDbtype(sessionIndex.ToString(), "System.Int32", dbType);
                                                mboxInfo.CurrentDate = Common.ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);
                                                lstMailboxInfo.Add(mboxInfo);
                                                }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount",ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount",ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                }
                            }
                        }
                        else
                        {
                            found = false;
                        }
                    }

                    // Nothing is written, and no chart refresh happens, when no mailbox produced a
                    // row.
                    if (lstMailboxInfo.Count > 0)
                    {
                        WritetoDatabaseFromCollection(connection, lstMailboxInfo, tabName);
                        // Passes doStart false together with this run's session index and
                        // timestamp.
                        FillMailCountChart(false, sessionIndex, currentDate);
                    }
                    // Only the non-MFA runspace is released here; the MFA runspace stays in
                    // Valuestore for later calls.
                    if (Valuestore.UseMFA == false)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message);
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                }

                // With doCheck true, the loading panel started at the top is stopped only when
                // iCount is nonzero.
                if (doCheck && iCount != 0)
                {
                    LoadingPanelStop();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailCount", ex.Message);
            }
        }
    }
}
