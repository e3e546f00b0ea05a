/*
 * Stores and shows snapshots of Exchange Online mailbox data, kept in a per-session table in
 * whichever database the settings file selects: OLE DB, SQL Server or SQLite. FillMailboxAudit
 * makes sure the audit table exists and finds its highest session index. It loads that session
 * into reportData and, if the session is younger than the retention setting, queues the grid build
 * on the UI thread; otherwise it calls EnumerateMailboxAudit to collect again.
 * EnumerateMailboxRetention runs Get-Mailbox over remote PowerShell, writes one row per mailbox
 * under a new session index and then calls FillMailboxRetention to show the result. Both methods
 * share reportData, the grid controls and the cancellation flags, and they build SQL text inline,
 * with EscapeSqlValue quoting each value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.IO;
using NormeBex;
using SPOnlineReporter;
using System.Data.Common;
using System.Windows.Threading;
using System.IO.Compression;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Markup;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using MailSuite.Support;
using MailboxPermission;
using MailExport;
using Microsoft.Win32.SafeHandles;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFive.xaml
    /// </summary>
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>
        /// Loads the newest saved Mailbox Audit session into reportData and shows it, or collects
        /// fresh data when nothing is saved or the saved copy is too old. doStart picks the status
        /// text and makes the method call LoadingPanelStop(false) at the end.
        /// </summary>
        public void FillMailboxAudit(bool doStart)
        {

            // The status text is posted with BeginInvoke, so it is queued for the UI thread and
            // this method carries on at once; a failure to post it is only logged and the load
            // below still runs.
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (doStart)
                        thread.OnProcessStatusUpdate("Checking report data from last run...");
                    else
                    {
                        // When doStart is false the text depends on cancelRequested, so a refill
                        // that follows a cancelled collection reports the cancellation rather than
                        // a normal load.
                        if (cancelRequested)
                            thread.OnProcessStatusUpdate("Cancellation in process...");
                        else
                            thread.OnProcessStatusUpdate("Loading report data...");
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailboxAudit - Loading Report ", ex.Message);
            }

            try
            {
                Action threadUpdate = null;
                String tableName = "GetMailboxAudit_tbl", lastRefreshed = "";
                String[] columnsAN = { };
                // maxid starts as an empty string, so when no MAX query runs (a new table, or a
                // dbStatus other than 0, 1 or 2), the check further down sends the method to fresh
                // collection.
                Object maxid = "";
                // Data adapters append to whatever reportData already holds, so old rows are
                // cleared before the newest session is filled in.
                reportData.Rows.Clear();
                DatabaseSettings dbs = new DatabaseSettings();
                string _localAppPath = getLogFOlder();
                // The settings file is ServerSettings.XML in a fixed settings folder under the log
                // folder.
                String xmlPath = string.Format("{0}\\{1}\\{2}.XML", _localAppPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                String serverName = string.Empty, instanceName = string.Empty, databaseName = string.Empty;
                short authMode = 0, dbStatus = 0;
                Object conObj = new object();
                // The call returns the connection object and sets dbStatus, which picks the
                // provider used below: 0 for OLE DB, 1 for SQL Server and 2 for SQLite. The cast
                // in each branch relies on this pairing.
                conObj = dbs.GetSqlServerSettingsFromXML(xmlPath, ref authMode, ref serverName, ref instanceName, ref databaseName, ref dbStatus, Valuestore.TenantName);
                if (dbStatus == 0)
                {
                    OleDbConnection dbCon = (OleDbConnection)conObj;
                    SqlConnection sqlLocal = new SqlConnection();
                    SQLiteConnection sQli = new SQLiteConnection();
                    // DoesTableExistInDatabase takes one connection of each kind plus the status;
                    // only the one cast from conObj comes from the settings, and the other two are
                    // new, empty connections.
                    if (!DoesTableExistInDatabase(tableName, sqlLocal, dbCon, sQli, 0))
                    {
                        // On a first run this creates the fourteen-column table and leaves maxid
                        // empty, so the method goes straight to collecting data. The last two
                        // columns hold the session index and the time of the run.
                        String createQuery = "CREATE TABLE [" + tableName + "] ([User Name] LONGTEXT, [IsAudit Enabled] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                        using (OleDbCommand createCom = new OleDbCommand(createQuery, dbCon))
                        {
                            createCom.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // MAX over an empty table gives DBNull, whose ToString is an empty string,
                        // so an existing but empty table is treated the same as a new one.
                        using (OleDbCommand maxCom = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, dbCon))
                        {
                            maxid = maxCom.ExecuteScalar();
                        }
                    }
                }
                else if (dbStatus == 1)
                {
                    SqlConnection sqlCon = (SqlConnection)conObj;
                    OleDbConnection dbCon = new OleDbConnection();
                    SQLiteConnection sQli = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, sqlCon, dbCon, sQli, 1))
                    {
                        // These are the same fourteen columns in SQL Server types; only IsAudit
                        // Enabled has a fixed length, 50.
                        String createQuery = "CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL,[IsAudit Enabled] [nvarchar](50) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (SqlCommand createCom = new SqlCommand(createQuery, sqlCon))
                        {
                            createCom.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand maxCom = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlCon))
                        {
                            maxid = maxCom.ExecuteScalar();
                        }
                    }
                }
                else if (dbStatus == 2)
                {
                    SqlConnection sqlCon = new SqlConnection();
                    OleDbConnection dbCon = new OleDbConnection();
                    SQLiteConnection sQli = (SQLiteConnection)conObj;
                    if (!DoesTableExistInDatabase(tableName, sqlCon, dbCon, sQli, dbStatus))
                    {
                        // The SQLite table keeps the same column names and order, so the load and
                        // display steps below work the same for all three providers.
                        String createQuery = "CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL,[IsAudit Enabled] [nvarchar](50) NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        using (SQLiteCommand createCom = new SQLiteCommand(createQuery, sQli))
                        {
                            createCom.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand maxCom = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sQli))
                        {
                            maxid = maxCom.ExecuteScalar();
                        }
                    }
                }
                // Example: if the highest stored index is 12, only the rows of session 12 are
                // loaded; an empty table gives an empty string and leads to collection instead.
                if (!string.IsNullOrEmpty(maxid.ToString()))
                {
                    if (dbStatus == 0)
                    {
                        OleDbConnection dbCon = (OleDbConnection)conObj;
                        // The (int) unbox relies on the provider handing MAX of an integer column
                        // back as a boxed Int32.
                        using (OleDbCommand cmd = new OleDbCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)maxid, dbCon))
                        {
                            using (OleDbDataAdapter oda = new OleDbDataAdapter(cmd))
                            {
                                oda.Fill(reportData);

                            }
                        }
                    }
                    else if (dbStatus == 1)
                    {
                        SqlConnection sqlCon = (SqlConnection)conObj;
                        using (SqlCommand cmd = new SqlCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)maxid, sqlCon))
                        {
                            using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                            {
                                sda.Fill(reportData);

                            }
                        }
                    }
                    else if (dbStatus == 2)
                    {
                        SQLiteConnection mSQlite = (SQLiteConnection)conObj;
                        // SQLite returns integer results as Int64, which cannot be unboxed
                        // straight to int, so the value is parsed from its text instead.
                        int indexID = int.Parse(maxid.ToString());
                        using (SQLiteCommand cmd = new SQLiteCommand("select * from " + tableName + " where [MSession IndexID] = " + indexID, mSQlite))
                        {
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                sda.Fill(reportData);
                            }
                        }
                    }

                    if (reportData.Rows.Count != 0)
                    {
                        // The last row's Refreshed On stands for the whole session; it is kept as
                        // text in txtDateTime and parsed back below.
                        txtDateTime = (reportData.Rows[reportData.Rows.Count - 1]).Field<DateTime>("Refreshed On").ToString();
                        // ControlRearrange runs only on the first load that finds rows; clearing
                        // NeedsInitialization keeps later refreshes from repeating it.
                        if (NeedsInitialization)
                        {
                            ControlRearrange();

                            NeedsInitialization = false;
                        }
                        // columnsAN lists the columns offered to the user, in table order: every
                        // loaded column except six bookkeeping and detail columns.
                        columnsAN = reportData.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" && x.ColumnName != "Display Name" && x.ColumnName != "Identity" && x.ColumnName != "Mailbox When Created" && x.ColumnName != "IsShared").Select(x => x.ColumnName).ToArray();
                        // TimeSpan.Days counts whole days only. Example with DataRetentionSettings
                        // at 3: a snapshot 2 days 23 hours old gives 2 and is shown, while one 3
                        // days 1 hour old gives 3 and triggers a new collection.
                        Int32 days = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                        if (days < Valuestore.DataRetentionSettings)
                        {
                            // The grid work is queued to the UI thread, so it may run after this
                            // method has already reached LoadingPanelStop, and it reads reportData
                            // at that later time.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadUpdate = new Action(() =>
                            {
                                reportGrid.Visibility = Visibility.Visible;
                                // The old columns and ItemsSource are cleared first so the new
                                // columns and view are not mixed with the previous report's.
                                reportGrid.Columns.Clear();
                                reportGrid.ItemsSource = null;
                                // The column selector and grid columns are built from scratch only
                                // when the user has no column selection; otherwise the grid layout
                                // is left to RebuildColumns.
                                if (selectedColumns.Count == 0)
                                {
                                    columnSelector.Items.Clear();
                                    foreach (String columnName in columnsAN)
                                    {
                                        ComboBoxItem lstCheckBoxAN = new ComboBoxItem();
                                        CheckBox chkc = new CheckBox();
                                        // The handlers are attached before IsChecked is set, so
                                        // setting it to true raises Checked and
                                        // ColumnCheckBox_Checked runs for each new box.
                                        chkc.Checked += ColumnCheckBox_Checked;
                                        chkc.Unchecked += ColumnCheckBox_Unchecked;
                                        chkc.Content = columnName;
                                        chkc.IsChecked = true;
                                        lstCheckBoxAN.Content = chkc;
                                        columnSelector.Items.Add(lstCheckBoxAN);

                                        DataGridTextColumn canColumn_one = new DataGridTextColumn();
                                        canColumn_one.Header = columnName;
                                        // The binding path is the column name, which matches a
                                        // column of the DataView, so each cell shows that field.
                                        canColumn_one.Binding = new System.Windows.Data.Binding(columnName);
                                        // Columns size to their cells but stay between 150 and 300
                                        // units wide; the wrap styles let long values break onto
                                        // more lines instead of widening the column.
                                        canColumn_one.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        canColumn_one.MaxWidth = 300;
                                        canColumn_one.MinWidth = 150;
                                        var canelementStyle_one = new Style(typeof(TextBlock));
                                        canelementStyle_one.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        canColumn_one.ElementStyle = canelementStyle_one;
                                        var caneditingElementStyle = new Style(typeof(TextBox));
                                        caneditingElementStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        canColumn_one.EditingElementStyle = caneditingElementStyle;
                                        reportGrid.Columns.Add(canColumn_one);
                                    }

                                }
                                else
                                    RebuildColumns();
                                titleLabel.Content = "Mailbox Audit";
                                DataView dvan = reportData.DefaultView;
                                // Sorting the default view by User Name orders the grid, and
                                // displayTable is then copied from this sorted view, so it keeps
                                // the same order.
                                dvan.Sort = "User Name asc";
                                reportGrid.ItemsSource = dvan;
                                reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                // This repeats the last row's Refreshed On, shown as text in the
                                // current culture's format.
                                lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On") + "";
                                DataView dv = reportGrid.ItemsSource as DataView;
                                // displayTable is a copy of the shown rows without the six hidden
                                // columns; cachedTable is reset so nothing built from an earlier
                                // report is reused.
                                displayTable = dv.ToTable();
                                displayTable.Columns.RemoveColumns(new string[] { "IsShared", "Identity", "Display Name", "Mailbox When Created", "Refreshed On", "MSession IndexID" });
                                cachedTable = null;
                            }));
                        }
                        else
                        {
                            // The saved session is at or past the retention limit, so
                            // EnumerateMailboxAudit is asked to collect new data, with both flags
                            // false.
                            EnumerateMailboxAudit(Valuestore.UserName, Valuestore.Password, false, false);
                        }
                    }
                    else
                    {
                        // A session index existed but gave no rows, so the empty-data panel is
                        // shown instead of collecting.
                        NodataPanel();
                    }

                }
                else
                {
                    EnumerateMailboxAudit(Valuestore.UserName, Valuestore.Password, false, false);
                }

                // Only a call with doStart true stops the loading panel here; a call with false
                // leaves that to its caller.
                if (doStart)
                    LoadingPanelStop(false);
            }
            catch (Exception ex)
            {
                // Any failure in the database or display steps ends the method here with a log
                // entry, and this method then does not stop the loading panel.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailboxAudit - End", ex.Message);
            }
        }

        /// <summary>
        /// Collects the retention view of every mailbox through remote PowerShell and stores it as
        /// a new session in GetMailboxRetention_tbl. With missingColumns true the run is silent: it
        /// shows no panels or errors, sets MainUI.chkEmptyStatus5 when it stores nothing or fails,
        /// and does not refresh the display afterwards.
        /// </summary>
        private void EnumerateMailboxRetention(String userName, String password, Boolean doConti, Boolean missingColumns)
        {
            Int32 sessionIndexID;
            // doConti starts the loading panel first and stops it at the end, whatever the run
            // stored.
            if (doConti)
                LoadingPanelStart();
            // The status is queued on the UI thread; a failure to post it is logged and collection
            // still goes ahead.
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    thread.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxRetention - Collecting Data ", ex.Message);
            }

            Object maxid = "";
            String tableName = "GetMailboxRetention_tbl";
            // The run time is taken once, so every row stored by this call carries the same
            // refresh time.
            Object formattedDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            DatabaseSettings dbs = new DatabaseSettings();
            string _localAppPath = getLogFOlder();
            String xmlPath = string.Format("{0}\\{1}\\{2}.XML", _localAppPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            String serverName = string.Empty, instanceName = string.Empty, databaseName = string.Empty;
            short authMode = 0, dbStatus = 0;
            Object conObj = new object();
            // dbStatus picks the provider exactly as in FillMailboxAudit: 0 for OLE DB, 1 for SQL
            // Server and 2 for SQLite.
            conObj = dbs.GetSqlServerSettingsFromXML(xmlPath, ref authMode, ref serverName, ref instanceName, ref databaseName, ref dbStatus, Valuestore.TenantName);
            if (dbStatus == 0)
            {
                OleDbConnection dbCon = (OleDbConnection)conObj;
                SqlConnection sqlLocal = new SqlConnection();
                SQLiteConnection sQli = new SQLiteConnection();
                // This method does not create the table, so the table must already exist when this
                // query runs; the query sits outside the try blocks below.
                using (OleDbCommand maxCom = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, dbCon))
                {
                    maxid = maxCom.ExecuteScalar();
                }
            }
            else if (dbStatus == 1)
            {
                SqlConnection sqlCon = (SqlConnection)conObj;
                OleDbConnection dbCon = new OleDbConnection();
                SQLiteConnection sQli = new SQLiteConnection();
                using (SqlCommand maxCom = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlCon))
                {
                    maxid = maxCom.ExecuteScalar();
                }
            }
            else if (dbStatus == 2)
            {
                SqlConnection sqlCon = new SqlConnection();
                OleDbConnection dbCon = new OleDbConnection();
                SQLiteConnection sQli = (SQLiteConnection)conObj;
                using (SQLiteCommand maxCom = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sQli))
                {
                    maxid = maxCom.ExecuteScalar();
                }
            }
            // The next session index is the highest stored index plus one, or 1 when MAX gave
            // DBNull. Example: stored indexes 1 to 7 give 8, and an empty table gives 1.
            if (!string.IsNullOrEmpty(maxid.ToString()))
            {
                int currentSessionIndexID = int.Parse(maxid.ToString());
                sessionIndexID = currentSessionIndexID;
                sessionIndexID++;

            }
            else
            {
                sessionIndexID = 1;
            }

            try
            {
                // The plain-text password is copied one character at a time into a SecureString
                // because PSCredential takes one.
                SecureString passWord = new SecureString();
                foreach (char c in password)
                {
                    passWord.AppendChar(c);
                }
                PSCredential credential = new PSCredential(userName, passWord);
                // Connects to Exchange Online remote PowerShell with Basic authentication and uses
                // the Internet Explorer proxy settings only when getproxy() returns true. Opening
                // and each operation time out after 50000 ms (50 seconds), with at most 4
                // redirects.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;

                Runspace executionRunspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell PowerShellInstance = null;
                try
                {
                    executionRunspace.Open();
                    PowerShellInstance = PowerShell.Create();
                    PSCommand command = new PSCommand();
                    command.AddCommand("Get-Mailbox");
                    command.AddParameter("ResultSize", "Unlimited");
                    PowerShellInstance.Commands = command;
                    PowerShellInstance.Runspace = executionRunspace;
                    // Get-Mailbox with ResultSize Unlimited returns every mailbox in one call, so
                    // the whole list is in memory before any row is written.
                    System.Collections.ObjectModel.Collection<PSObject> PSOutput = PowerShellInstance.Invoke();
                    if (PSOutput.Count > 0)
                    {
                        List<object> mailboxData = new List<object>();

                        foreach (PSObject PSItem in PSOutput)
                        {
                            try
                            {
                                // A cancel request seen on the worker is passed to CancelProcess.
                                // Rows are written only while cancelRequested is false, so the
                                // loop keeps going over the remaining items without storing them.
                                if (thread.IsCancelRequested)
                                {
                                    thread.CancelProcess();
                                }
                                if (!cancelRequested)
                                {
                                    // The list is reused for each mailbox, and the indexes below
                                    // depend on its fixed order: 0 Name, 1 RetentionPolicy, 2
                                    // DisplayName, 3 Identity, 4 Alias, 5 UsageLocation, 6
                                    // PrimarySmtpAddress, 7 AccountDisabled, 8 WhenMailboxCreated,
                                    // 9 WhenCreated, 10 WhenChanged, 11 IsShared.
                                    mailboxData.Clear();
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["Name"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["RetentionPolicy"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["DisplayName"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["Identity"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["Alias"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["UsageLocation"].Value, "System.String"));
                                    mailboxData.Add(ConvertValueToDbType(PSItem.Properties["PrimarySmtpAddress"].Value, "System.String"));
                                    // The two flags and three dates are kept raw here and
                                    // converted below.
                                    mailboxData.Add(PSItem.Properties["AccountDisabled"].Value);
                                    mailboxData.Add(PSItem.Properties["WhenMailboxCreated"].Value);
                                    mailboxData.Add(PSItem.Properties["WhenCreated"].Value);
                                    mailboxData.Add(PSItem.Properties["WhenChanged"].Value);
                                    mailboxData.Add(PSItem.Properties["IsShared"].Value);
                                    // Each date is written as invariant text and turned back into
                                    // a DateTime through ConvertValueToDbType. Convert.ToDateTime
                                    // on a null value gives DateTime.MinValue, so a missing date
                                    // is stored as 01/01/0001 00:00:00.
                                    object formattedDate0 = ConvertValueToDbType(Convert.ToDateTime(mailboxData[8], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    object formattedDate1 = ConvertValueToDbType(Convert.ToDateTime(mailboxData[9], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    object formattedDate2 = ConvertValueToDbType(Convert.ToDateTime(mailboxData[10], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // The boolean flags are mapped by their text: True gives Yes
                                    // and any other value gives No. A missing value stays null,
                                    // which EscapeSqlValue then writes as an empty string.
                                    if (PSItem.Properties["AccountDisabled"].Value != null)
                                    {
                                        if (mailboxData[7].ToString() == "True")
                                        {
                                            mailboxData[7] = "Yes";
                                        }
                                        else
                                        {
                                            mailboxData[7] = "No";
                                        }
                                    }
                                    else
                                    {
                                        mailboxData[7] = null;
                                    }
                                    if (PSItem.Properties["IsShared"].Value != null)
                                    {
                                        if (mailboxData[11].ToString() == "True")
                                        {
                                            mailboxData[11] = "Yes";
                                        }
                                        else
                                        {
                                            mailboxData[11] = "No";
                                        }
                                    }
                                    else
                                    {
                                        mailboxData[11] = null;
                                    }
                                    // The insert names no columns, so its fourteen values must
                                    // follow the table's column order: the eight text values, the
                                    // three dates, IsShared, the unquoted session index and the
                                    // run time. Each quoted value goes through EscapeSqlValue.
                                    String insCom = "Insert into " + tableName + " Values('" + EscapeSqlValue(mailboxData[0]) + "','" + EscapeSqlValue(mailboxData[1]) + "','" + EscapeSqlValue(mailboxData[2]) + "','" + EscapeSqlValue(mailboxData[3]) + "','" + EscapeSqlValue(mailboxData[4]) + "','" + EscapeSqlValue(mailboxData[5]) + "','" + EscapeSqlValue(mailboxData[6]) + "','" + EscapeSqlValue(mailboxData[7]) + "','" + EscapeSqlValue(formattedDate0) + "','" + EscapeSqlValue(formattedDate1) + "','" + EscapeSqlValue(formattedDate2) + "','" + EscapeSqlValue(mailboxData[11]) + "'," + sessionIndexID + ",'" + EscapeSqlValue(formattedDate) + "')";
                                    // The same statement text is sent to whichever connection
                                    // dbStatus names, so it has to be valid for all three
                                    // providers.
                                    if (dbStatus == 0)
                                    {
                                        OleDbConnection dbCon = (OleDbConnection)conObj;
                                        using (OleDbCommand insertCommand = new OleDbCommand(insCom, dbCon))
                                        {
                                            insertCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (dbStatus == 1)
                                    {
                                        SqlConnection sqlCon = (SqlConnection)conObj;
                                        using (SqlCommand insertCommand = new SqlCommand(insCom, sqlCon))
                                        {
                                            insertCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (dbStatus == 2)
                                    {
                                        SQLiteConnection mSQlite = (SQLiteConnection)conObj;
                                        using (SQLiteCommand insertCommand = new SQLiteCommand(insCom, mSQlite))
                                        {
                                            insertCommand.ExecuteNonQuery();
                                        }
                                    }
                                    // processedCount grows only for rows whose insert finished
                                    // without throwing.
                                    processedCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one mailbox is logged and the loop moves on to the
                                // next.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - foreach", ex.Message);
                            }
                        }
                        // The stored session is shown through FillMailboxRetention only on a
                        // normal run that wrote at least one row.
                        if (!missingColumns && processedCount != 0)
                        {
                            FillMailboxRetention(false);
                        }
                    }
                    else
                    {
                        // An empty Get-Mailbox result writes no session; a normal run shows the
                        // empty-data panel, while a missingColumns run only sets
                        // MainUI.chkEmptyStatus5.
                        if (!missingColumns)
                        {
                            NodataPanel();
                        }
                        else
                        {
                            MainUI.chkEmptyStatus5 = true;
                        }
                    }
                }
                catch (PSRemotingTransportException psEx)
                {
                    // A remoting transport failure, raised while opening the runspace or running
                    // the command, shows the connection error on a normal run.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxRetention - PSRemotingTransportException ", psEx.Message);

                    if (!missingColumns)
                    {
                        ShowConnectionError();
                    }
                    else
                    {
                        MainUI.chkEmptyStatus5 = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any other error is only logged on a normal run; a missingColumns run also
                    // sets the empty flag.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxRetention - RunSpaceOpen", ex.Message);
                    if (missingColumns)
                    {
                        MainUI.chkEmptyStatus5 = true;
                    }
                }
                finally
                {
                    // Cleanup runs on every path out of the inner try. If Open failed,
                    // PowerShellInstance is still null, so its Dispose call throws and is logged
                    // here.
                    try
                    {
                        executionRunspace.Close();
                        executionRunspace.Dispose();
                        executionRunspace = null;
                        PowerShellInstance.Dispose();
                        PowerShellInstance = null;
                        credential = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxRetention - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while building the credential or the connection settings end up here and
                // are only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxRetention - PsCredentials", ex.Message);
            }
            // The loading panel is stopped whatever the run stored.
            if (doConti)
            {
                LoadingPanelStop(false);
            }

        }

        /// <summary>
        /// Prepares a value for use inside single quotes in SQL text: null gives an empty string
        /// and each quote is doubled, so it's becomes it''s. Convert.ToString uses the current
        /// culture, so dates come out in that culture's format.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value).Replace("'", "''");
        }
    }
}
