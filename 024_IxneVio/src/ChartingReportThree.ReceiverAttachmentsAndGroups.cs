/*
 * Loads and draws one report and collects data for another, reading settings from a ServerSettings
 * XML file to get a connection to a store that may be MS Access, SQL Server or SQLite.
 * FillReceiverAttachmentChart reads the latest run of receiver-attachment rows. If that run is
 * newer than the retention setting, it shows the top ten in a grid and a bar chart. Otherwise it
 * asks EnumerateReceiverAttachments to collect again. EnumerateTopDistributionGroup queries
 * Exchange Online over remote PowerShell and inserts one row per distribution group under a new
 * session index. AddInsertParameters binds those insert values. Each database branch repeats the
 * same steps with its own provider types.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Data.SqlClient;
using System.Data.OleDb;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Pelvera.ReportServices;
using System.Resources;
using System.Globalization;
using Pelvera.Office.Application;
using SPOnlineReporter;
using ExchangeMailExtractor;
using MailSuite.Support;
using FontStyle = System.Drawing.FontStyle;
using System.Windows.Controls.DataVisualization.Charting;
using Encoding = System.Text.Encoding;
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree.xaml
    /// </summary>
    public partial class ChartingReportThree : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shows the newest stored receiver-attachment run, or starts a new collection when there
        /// is no usable run. When doStart is true the loading panel is hidden at the end, and also
        /// when an error occurs. The resultTable field is cleared and refilled here. The
        /// displayTable field is rebuilt from it on the UI thread.
        /// </summary>
        void FillReceiverAttachmentChart(bool doStart)
        {
            try
            {
                // The status text is queued to the UI thread and not awaited. doStart is checked
                // before cancelRequested, so a starting call always shows the "last run" message
                // even while a cancel is pending.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (doStart)
                    {
                        statusUpdate.OnProcessStatusUpdate("Checking report data from last run...");
                    }
                    else if (cancelRequested)
                    {
                        statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                    }
                    else
                    {
                        statusUpdate.OnProcessStatusUpdate("Loading report data...");
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillReceiverAttachmentChart - Loading Report ", ex.Message);
            }

            try
            {
                string tableName = "GetReceiverAttachment_tbl";
                Object indexid = "";
                
                DatabaseSettings objDatabaseSettings = new DatabaseSettings();
                // Invoke blocks until the grid has been unbound, so resultTable is no longer shown
                // by the grid when its rows are cleared and refilled below.
                this.Dispatcher.Invoke(new Action(() => ReceiverDataGrid.ItemsSource = null));
                resultTable.Rows.Clear();

                string strlogfolder = getLogFOlder();
                // The settings file path is built as the log folder, then the "Pelvera Office 365
                // Management Suite Settings" subfolder, then ServerSettings.XML.
                string inputfilepath = string.Format("{0}\\{1}\\{2}.XML", strlogfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string hostname = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short windowsAuth = 0;

                short db = 0;
                // The ref arguments receive the settings read from the XML, and db receives the
                // database kind. The returned object is a connection whose type matches db, so
                // each branch below casts it to its own provider type.
                Object o = objDatabaseSettings.GetSqlServerSettingsFromXML(inputfilepath, ref windowsAuth, ref hostname, ref username, ref password, ref db, Valuestore.TenantName);

                // DoesTableExistInDatabase takes one connection of each provider type. Each branch
                // therefore passes its real connection and new, unopened connections for the other
                // two providers.
                if (db == (short)DatabaseType.MSAccess)
                {
                    OleDbConnection cn = (OleDbConnection)o;

                    SqlConnection sqlcn = new SqlConnection();
                    SQLiteConnection sqlitecn = new SQLiteConnection();

                    // A table created here has no rows, so indexid stays an empty string and the
                    // code below goes straight to a new collection.
                    if (DoesTableExistInDatabase(tableName, sqlcn, cn, sqlitecn, db) == false)
                    {
                        string com = "CREATE TABLE " + tableName + " ([User Name] LONGTEXT,[Attachment Size(MB)] float, [MSession IndexID] integer,[Refreshed On] datetime )";
                        using (OleDbCommand cmd = new OleDbCommand(com, cn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                        // MAX of the session index identifies the latest run. On an empty table it
                        // returns DBNull, whose ToString is empty, so that case also leads to a
                        // new collection.
                        using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, cn))
                            indexid = cmd.ExecuteScalar();
                    }
                }
                else if (db == (short)DatabaseType.Sqlserver)
                {
                    SqlConnection cn = (SqlConnection)o;
                    OleDbConnection sqlcn = new OleDbConnection();
                    SQLiteConnection sqlitecn = new SQLiteConnection();

                    if (DoesTableExistInDatabase(tableName, cn, sqlcn, sqlitecn, db) == false)
                    {
                        string com = "CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL,[Attachment Size(MB)] [float] NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL)";
                        using (SqlCommand cmd = new SqlCommand(com, cn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                        using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, cn))
                            indexid = cmd.ExecuteScalar();
                    }
                }
                else if (db == (short)DatabaseType.SQLite)
                {
                    SqlConnection sqlcn = new SqlConnection();
                    OleDbConnection cn = new OleDbConnection();

                    SQLiteConnection slitecn = (SQLiteConnection)o;

                    if (DoesTableExistInDatabase(tableName, sqlcn, cn, slitecn, db) == false)
                    {
                        string com = "CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL,[Attachment Size(MB)] [float] NULL,[MSession IndexID] [int] NULL,[Refreshed On] [datetime] NULL)";
                        using (SQLiteCommand cmd = new SQLiteCommand(com, slitecn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(500);
                        using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, slitecn))
                            indexid = cmd.ExecuteScalar();
                    }
                }

                // An empty string here means either that the table was just created or that it has
                // no rows yet.
                if (!string.IsNullOrEmpty(indexid.ToString()))
                {
                    if (db == (short)DatabaseType.MSAccess)
                    {
                        OleDbConnection cn = new OleDbConnection();
                        // Unlike the other two branches, the Access branch opens its own
                        // connection from Valuestore.accessdblocation instead of reusing o. The
                        // using block below disposes of that connection once the fill completes.
                        cn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Valuestore.accessdblocation;
                        cn.Open();

                        System.Threading.Thread.Sleep(500);
                        using (cn)
                        using (OleDbCommand cmd = new OleDbCommand("select Top 10 * from " + tableName + " where  [MSession IndexID] = " + (int)indexid + " order by [Attachment Size(MB)] desc", cn))
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                            da.Fill(resultTable);
                    }
                    else if (db == (short)DatabaseType.Sqlserver)
                    {
                        SqlConnection cn = (SqlConnection)o;
                        System.Threading.Thread.Sleep(500);
                        // The SQL Server read uses the connection from the settings, which is not
                        // disposed here, because later calls still use it.
                        using (SqlCommand cmd = new SqlCommand("select Top 10 * from " + tableName + " where  [MSession IndexID] = " + (int)indexid + " order by [Attachment Size(MB)] desc", cn))
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            da.Fill(resultTable);
                    }
                    else if (db == (short)DatabaseType.SQLite)
                    {
                        SQLiteConnection slitecn = (SQLiteConnection)o;
                        System.Threading.Thread.Sleep(500);
                        // The SQLite branch parses the scalar's text instead of unboxing it, so it
                        // does not depend on which integer type the provider returns.
                        int i = int.Parse(indexid.ToString());
                        // SQLite has no TOP keyword, so LIMIT 10 after the ORDER BY selects the
                        // same ten largest rows.
                        using (SQLiteCommand cmd = new SQLiteCommand("select * from " + tableName + " where  [MSession IndexID] = " + i + " order by [Attachment Size(MB)] desc limit 10", slitecn))
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                            da.Fill(resultTable);
                    }

                    if (resultTable.Rows.Count != 0)
                    {
                        // The refresh time is taken from the last row, which is the smallest of
                        // the ten by size. It is kept as text in txtDateTime and parsed back just
                        // below.
                        txtDateTime = resultTable.Rows[resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                        System.Threading.Thread.Sleep(500);

                        // Only whole days count. For example, data refreshed 6 days and 20 hours
                        // ago gives 6; with a retention setting of 7, 6 < 7 shows the stored data,
                        // while a retention setting of 6 triggers a new collection.
                        int daysCount = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                        if (daysCount < Valuestore.DataRetentionSettings)
                        {
                            // If an error layout was shown earlier, RestoreLayout runs once and
                            // the flag is cleared so later loads skip it.
                            if (errorShown)
                            {
                                RestoreLayout();
                                errorShown = false;

                            }
                            // All chart and grid changes are queued to the UI thread. They read
                            // resultTable when they run, not when they are queued.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                reportChart.Series.Clear();
                                reportChart.Axes.Clear();
                                ReceiverDataGrid.Columns.Clear();
                                ReceiverDataGrid.ItemsSource = null;

                                filterPanel.Visibility = System.Windows.Visibility.Collapsed;
                                // The filter panel is both hidden and removed from detailGrid, so
                                // this report shows no period filter.
                                detailGrid.Children.Remove(filterPanel);

                                ReceiverDataGrid.Columns.Add(new DataGridTextColumn() { Header = "User", Width = 300, Binding = new Binding("User Name") });
                                ReceiverDataGrid.Columns.Add(new DataGridTextColumn() { Header = "Attachment Size(MB)", Width = 200, Binding = new Binding("Attachment Size(MB)") });

                                // The grid gets the table's DefaultView sorted by user name. The
                                // chart below builds its own list sorted by size, so the two
                                // orders differ.
                                System.Data.DataView attachmentSize = resultTable.DefaultView;
                                attachmentSize.Sort = "User Name asc";

                                ReceiverDataGrid.ItemsSource = attachmentSize;

                                DataView view = ReceiverDataGrid.ItemsSource as DataView;
                                // displayTable is a copy of the sorted view. The session index and
                                // refresh time columns are passed to RemoveColumns, leaving only
                                // the user and size columns that the grid shows.
                                displayTable = view.ToTable();
                                displayTable.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                                DataView dataView = new DataView(resultTable);

                                // Row 1 of the layout collapses to zero height and row 2 is fixed
                                // at 455, giving the chart the space that the removed combo box
                                // and period label used.
                                ChartLayoutGrid.RowDefinitions[1].Height = new GridLength(0);
                                ChartLayoutGrid.RowDefinitions[2].Height = new GridLength(455);

                                ChartLayoutGrid.Children.Remove(FilterComboBox);
                                ChartLayoutGrid.Children.Remove(PeriodLabel);

                                // ToTable with distinct set to true keeps one row per distinct
                                // user and size pair. Two identical rows for the same user become
                                // one bar, while one user with two different sizes still yields
                                // two entries.
                                DataTable removeduplicatedatatable = dataView.ToTable(true, "User Name", "Attachment Size(MB)");

                                reportChart.TitleStyle = (System.Windows.Style)ChartLayoutGrid.Resources["TitleStyle"];

                                reportChart.Series.Clear();

                                List<KeyValuePair<string, double>> topReceivers = new List<KeyValuePair<string, double>>();

                                foreach (DataRow topReceiver in removeduplicatedatatable.Rows)
                                {
                                    topReceivers.Add(new KeyValuePair<string, double>(topReceiver["User Name"].ToString(), Convert.ToDouble(topReceiver["Attachment Size(MB)"])));
                                }

                                // Bars bind Key as the category and Value as the length. The list
                                // is sorted ascending by size before it is bound.
                                BarSeries bs = new BarSeries()
                                {
                                    IndependentValueBinding = new Binding("Key"),
                                    DependentValueBinding = new Binding("Value"),
                                    ItemsSource = topReceivers.OrderBy(pair => pair.Value).ToList(),
                                    LegendItemStyle = (System.Windows.Style)ChartLayoutGrid.Resources["LegendItemStyle1"],
                                    DataPointStyle = (System.Windows.Style)ChartLayoutGrid.Resources["BarChartDataStylePoint"]
                                };

                                reportChart.Series.Add(bs);
                                reportChart.Title = "Top Receivers by Attachment Size";
                                // The chart's own legend entries are cleared. LegendListView shows
                                // a summary built from resultTable instead and ignores mouse
                                // input.
                                reportChart.Series.First().LegendItems.Clear();

                                LegendListView.IsHitTestVisible = false;
                                LegendListView.DataContext = BuildAttachmentSizeSummary(resultTable);
                                reportChart.Axes.Add(new LinearAxis() { Orientation = AxisOrientation.X, Location = AxisLocation.Bottom, Title = Environment.NewLine + "Attachment Size(MB)", TitleStyle = (System.Windows.Style)ChartLayoutGrid.Resources["LinearAxisXStyle"], ShowGridLines = true });
                                reportChart.Axes.Add(new CategoryAxis() { Orientation = AxisOrientation.Y, Location = AxisLocation.Left, Title = Environment.NewLine + "Users", TitleStyle = (System.Windows.Style)ChartLayoutGrid.Resources["LinearAxisXStyle"] });

                                RefreshedLabel.Text = resultTable.Rows[resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            }));
                        }
                        else
                        {
                            // Stored data older than the retention limit is collected again with
                            // the stored tenant credentials. Passing false means that call is not
                            // treated as a fresh start.
                            EnumerateReceiverAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                        }

                    }
                    else
                    {
                        // A session index exists but the query returned no rows for it, so the
                        // no-data panel is shown instead of a chart.
                        NodataPanel();               
                    }
                }
                else
                {
                    EnumerateReceiverAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false);
                }

                if (doStart)
                {
                    HideLoadingPanel();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillReceiverAttachmentChart - End", ex.Message);
                if (doStart)
                {
                    HideLoadingPanel();
                }
                // The message is copied to a local variable before the lambda is queued, so the
                // dialog shows it even after the catch block exits.
                string errorText = ex.Message;
                Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("Unable to load report data: " + errorText)));
            }
        }

        /// <summary>
        /// Collects every distribution group from Exchange Online and stores one row per group
        /// under a new session index. It then calls FillTopDistributionGroup when at least one row
        /// was inserted. isBreak controls whether this method shows the loading panel at the start
        /// and hides it at the end. insertedCount is a field that this method increments but does
        /// not reset.
        /// </summary>
        private void EnumerateTopDistributionGroup(string strTenantAdmin, string strTenantAdminPassword, bool isBreak)
        {      
            // LastIndex becomes the session number for every row inserted in this run: one more
            // than the stored maximum, or 1 when the table has no rows.
            int LastIndex;

            if (isBreak)
            {
                ShowLoadingPanel();
            }

            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    statusUpdate.OnProcessStatusUpdate("Collecting report data...");
                }));

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - Collecting Data ", ex.Message);
            }

            Object indexid = "";

            string tableName = "GetDistributionGroup_tbl";

            // indexid2 is the time of this run, formatted with the invariant culture as MM/dd/yyyy
            // HH:mm:ss. The same value is written into every row inserted by this call.
            Object indexid2 = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

            DatabaseSettings objDatabaseSettings = new DatabaseSettings();

            string strlogfolder = getLogFOlder();

            string inputfilepath = string.Format("{0}\\{1}\\{2}.XML", strlogfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string hostname = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            short windowsAuth = 0;

            short db = 0;
            Object o = objDatabaseSettings.GetSqlServerSettingsFromXML(inputfilepath, ref windowsAuth, ref hostname, ref username, ref password, ref db, Valuestore.TenantName);

            // Any failure while reading the current maximum ends the method after logging, so no
            // data is collected when the table cannot be queried.
            try
            {
            if (db == (short)DatabaseType.MSAccess)
            {
                OleDbConnection cn = (OleDbConnection)o;

                SqlConnection sqlcn = new SqlConnection();

                using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, cn))
                    indexid = cmd.ExecuteScalar();
                
            }
            else if (db == (short)DatabaseType.Sqlserver)
            {
                SqlConnection cn = (SqlConnection)o;
                OleDbConnection sqlcn = new OleDbConnection();

                using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, cn))
                    indexid = cmd.ExecuteScalar();

            }
            else if (db == (short)DatabaseType.SQLite)
            {
                SQLiteConnection slitecn = (SQLiteConnection)o;
                OleDbConnection sqlcn = new OleDbConnection();

                using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, slitecn))
                    indexid = cmd.ExecuteScalar();
            }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - SessionId", ex.Message);
                if (isBreak)
                {
                    HideLoadingPanel();
                }
                return;
            }

            if (!string.IsNullOrEmpty(indexid.ToString()))
            {
                // For example, a stored maximum of 4 gives LastIndex 5, so the new rows do not mix
                // with earlier runs.
                int intid = int.Parse(indexid.ToString());

                LastIndex = intid;

                LastIndex = LastIndex + 1;
            }
            else
            {
                LastIndex = 1;
            }

            try
            {               
                // Create Secure String password
                var localSecurePassword = new SecureString();
                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character.
                foreach (char c in strTenantAdminPassword)
                {
                    localSecurePassword.AppendChar(c);
                }

                // Create credential object
                var localCredentials = new PSCredential(strTenantAdmin, localSecurePassword);

                // Create connection info              
                WSManConnectionInfo localWsManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", localCredentials);
                // The remote session uses Basic authentication with the credential above, against
                // the Exchange Online PowerShell endpoint and configuration name.
                localWsManConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                // When a proxy is configured, WinRM is told to use the Internet Explorer proxy
                // settings.
                if (IsProxyConfigured())
                {
                    localWsManConnectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }

                // Up to four redirections are followed. Both timeouts are in milliseconds, so
                // 50000 gives 50 seconds each to open the session and to run an operation.
                localWsManConnectionInfo.MaximumConnectionRedirectionCount = 4;
                localWsManConnectionInfo.OpenTimeout = 50000;
                localWsManConnectionInfo.OperationTimeout = 50000;

                // The runspace is created outside the inner try so that the finally block can
                // close and dispose of it whatever happens during Open or Invoke.
                Runspace myRunSpace = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(localWsManConnectionInfo);
                PowerShell myPowershell = null;

                try
                {
                    myRunSpace.Open();
                    myPowershell = PowerShell.Create();
                    PSCommand myCommand = new PSCommand();
                    myCommand.AddCommand("Get-DistributionGroup");
                    myCommand.AddParameter("ResultSize", "Unlimited");
                    myPowershell.Commands = myCommand;
                    myPowershell.Runspace = myRunSpace;
                    // Invoke runs synchronously and returns every group, because ResultSize is
                    // Unlimited.
                    Collection<PSObject> results = myPowershell.Invoke();

                    if (results.Count > 0)
                    {
                        List<Object> valueForDatabase = new List<object>();

                        foreach (PSObject distributionGroup in results)
                        {
                            try
                            {
                                // A cancel request on the status object is passed on through
                                // CancelProcess. The cancelRequested field is then checked. Once
                                // it is set, the remaining groups are still iterated but nothing
                                // is inserted for them.
                                if (statusUpdate.IsCancelRequested)
                                {
                                    statusUpdate.CancelProcess();
                                }
                                if (!cancelRequested)
                                {
                                    // The list is reused for each group. Positions 0 to 5 hold the
                                    // converted string properties, and positions 6 and 7 hold the
                                    // raw creation and change times.
                                    valueForDatabase.Clear();

                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["Name"].Value), "System.String"));
                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["Identity"].Value), "System.String"));
                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["DisplayName"].Value), "System.String"));
                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["RecipientType"].Value), "System.String"));
                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["RecipientTypeDetails"].Value), "System.String"));
                                    valueForDatabase.Add(ConvertValueToDbType((distributionGroup.Properties["GroupType"].Value), "System.String"));
                                
                                    valueForDatabase.Add(distributionGroup.Properties["WhenCreated"].Value);
                                    valueForDatabase.Add(distributionGroup.Properties["WhenChanged"].Value);

                                    // Both timestamps are parsed with the invariant culture and
                                    // rendered as MM/dd/yyyy HH:mm:ss before conversion, matching
                                    // the format of indexid2.
                                    var DistributiongroupWhenCreated = ConvertValueToDbType(Convert.ToDateTime(valueForDatabase[6], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    var DistributiongroupWhenChanged = ConvertValueToDbType(Convert.ToDateTime(valueForDatabase[7], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                                    PSCommand myCommand1 = new PSCommand();
                                    myCommand1.AddCommand("Get-DistributionGroupMember");
                                    myCommand1.AddParameter("ResultSize", "Unlimited");
                                    myCommand1.AddParameter("Identity", distributionGroup.Properties["Identity"].Value);
                                    // The same PowerShell instance and runspace are reused for the
                                    // member query by replacing its Commands. Invoke then runs
                                    // only Get-DistributionGroupMember for this group's Identity.
                                    myPowershell.Commands = myCommand1;
                                    myPowershell.Runspace = myRunSpace;
                                    Collection<PSObject> results1 = myPowershell.Invoke();

                                    string query = string.Empty;
                                
                                    // The second column holds a literal flag: 'No' when the group
                                    // has members and 'Yes' when it has none. Both queries take
                                    // the same eleven parameters, so one value list serves either
                                    // case.
                                    if (results1.Count > 0)
                                    {
                                        query = "Insert into " + tableName + " Values(@p0,'No',@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10)";
                                    }
                                    else
                                    {
                                        query = "Insert into " + tableName + " Values(@p0,'Yes',@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10)";
                                    }

                                    // The order must follow the @p numbering: p0 name, p1 member
                                    // count as text, p2 identity, p3 display name, p4 recipient
                                    // type, p5 recipient type details, p6 group type, p7 created,
                                    // p8 changed, p9 session index, p10 run time.
                                    List<object> insertValues = new List<object>() { valueForDatabase[0], results1.Count.ToString(), valueForDatabase[1], valueForDatabase[2], valueForDatabase[3], valueForDatabase[4], valueForDatabase[5], DistributiongroupWhenCreated, DistributiongroupWhenChanged, LastIndex, indexid2 };

                                    if (db == (short)DatabaseType.MSAccess)
                                    {
                                        OleDbConnection cn = (OleDbConnection)o;
                                        using (OleDbCommand cmd = new OleDbCommand(query, cn))
                                        {
                                            // Parameters are added in list order with the names
                                            // @p0 to @p10, which matches the placeholders in the
                                            // query text.
                                            AddInsertParameters(cmd, insertValues);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    else if (db == (short)DatabaseType.Sqlserver)
                                    {
                                        SqlConnection cn = (SqlConnection)o;
                                        using (SqlCommand cmd = new SqlCommand(query, cn))
                                        {
                                            AddInsertParameters(cmd, insertValues);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    else if (db == (short)DatabaseType.SQLite)
                                    {
                                        SQLiteConnection slitecn = (SQLiteConnection)o;
                                        using (SQLiteCommand cmd = new SQLiteCommand(query, slitecn))
                                        {
                                            AddInsertParameters(cmd, insertValues);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    // Only successful inserts are counted. A group that throws is
                                    // logged by the catch below and the loop moves on to the next
                                    // group.
                                    insertedCount = insertedCount + 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - foreach", ex.Message);
                            }
                        }
                        // The chart is filled only when this or an earlier call has inserted rows.
                        // Passing false means FillTopDistributionGroup is not treated as a fresh
                        // start.
                        if (insertedCount != 0)
                        {
                            FillTopDistributionGroup(false);
                        }
                    }
                    else
                    {
                        // Get-DistributionGroup returned nothing, so the no-data panel is shown
                        // and nothing is stored.
                        NodataPanel();
                    }
                }
                catch (PSRemotingTransportException Ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - PSRemotingTransportException", Ex.Message);

                    ShowConnectionError();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - RunSpaceOpen", ex.Message);
                }
                finally
                {
                    // Cleanup is wrapped in its own try, so a failure while closing is logged and
                    // does not escape the method.
                    try
                    {
                        myRunSpace.Close();
                        myRunSpace.Dispose();
                        myRunSpace = null;
                        myPowershell.Dispose();
                        myPowershell = null;
                        localCredentials = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopDistributionGroup - PsCredentials", ex.Message);
            }

            // The loading panel is hidden only when this call showed it and insertedCount is not
            // zero.
            if (isBreak && insertedCount != 0)
            {
                HideLoadingPanel();                
            }
        }

        private static void AddInsertParameters(DbCommand cmd, List<object> values)
        {
            for (int i = 0; i < values.Count; i++)
            {
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
        }
    }
}
