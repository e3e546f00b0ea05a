/*
 * Loads the archived-mailbox report from a local database and collects mailbox audit rows from
 * Exchange Online into another table. A flag read from a settings XML picks the provider: OleDb,
 * SQL Server or SQLite. FillArchiveMailbox creates its table if it is missing and reads the rows
 * of the highest session index. It then shows those rows in the grid, or starts a fresh collection
 * when there are none or they are older than the retention setting in days. EnumerateMailboxAudit
 * runs Get-Mailbox over remote PowerShell and turns each mailbox into fourteen insert values,
 * tagged with the next session index and one shared timestamp, which AddInsertParameters binds. UI
 * work is queued through the Dispatcher, while database and remote calls run on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;
using MailSuite.Support;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>
        /// doStart marks the first call of a load: it picks the status text and decides whether the
        /// loading panel is stopped at the end. Data is read on the calling thread, and every
        /// change to the grid controls is queued to the Dispatcher.
        /// </summary>
        public void FillArchiveMailbox(bool doStart)
        {

            try
            {
                // BeginInvoke only queues the status update, so this try catches scheduling
                // failures, not exceptions thrown later inside the lambda when it runs on the UI
                // thread.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (doStart)
                    {
                        thread.OnProcessStatusUpdate("Checking report data from last run...");

                    }
                    else
                    {
                        // A call that is not the start shows the cancellation text while
                        // cancelRequested is set, and the loading text otherwise.
                        if (cancelRequested)
                        {
                            thread.OnProcessStatusUpdate("Cancellation in process...");

                        }
                        else
                        {
                            thread.OnProcessStatusUpdate("Loading report data...");

                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillArchiveMailbox - Loading Report ", ex.Message);
            }
            try
            {
                // Holds the grid-building delegate once it is created below; it stays null on
                // every path that does not show stored data.
                Action checkReportData = null;
                {
                    string tableName = "GetArchiveMailbox_tbl";
                    // Filled later with the column names offered in the column picker; it stays
                    // empty when nothing is shown.
                    string[] columnNames = new String[] { };
                    // Starts as an empty string so that a table created in this call counts as
                    // having no session and leads to a collection at the IsNullOrEmpty check.
                    Object indexValue = "";
                    // Cleared first so the Fill calls below replace the rows of an earlier load
                    // instead of appending to them.
                    reportData.Rows.Clear();
                    DatabaseSettings connectionSettings = new DatabaseSettings();
                    var logFolderPath = getLogFOlder();
                    // The settings file sits in a fixed subfolder of the log folder.
                    // GetSqlServerSettingsFromXML returns the tenant's connection object and sets
                    // dbFlag, which decides the cast in every branch below.
                    var logFilePath = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    var host = string.Empty;
                    var database = string.Empty;
                    var port = string.Empty;
                    short result = 0;
                    short dbFlag = 0;
                    Object strFromXml = connectionSettings.GetSqlServerSettingsFromXML(logFilePath, ref result, ref host, ref port, ref database, ref dbFlag, Valuestore.TenantName);
                    // dbFlag 0 casts the settings result to an OleDb connection, 1 to SQL Server
                    // and 2 to SQLite. The other two connection objects are new and unopened and
                    // are passed only because DoesTableExistInDatabase takes all three.
                    if (dbFlag == 0)
                    {
                        OleDbConnection access_conn = ((OleDbConnection)strFromXml);
                        SqlConnection sql_conn = new SqlConnection();
                        SQLiteConnection sqlite_conn = new SQLiteConnection();
                        if (!DoesTableExistInDatabase(tableName, sql_conn, access_conn, sqlite_conn, 0))
                        {
                            // Access schema: thirteen columns, text as LONGTEXT, four datetime
                            // columns and MSession IndexID as the integer whose maximum picks the
                            // rows to load. When the table already exists, that maximum is read
                            // instead.
                            string createTable = "CREATE TABLE [" + tableName + "] ([User Name] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                            using (OleDbCommand accessCommand = new OleDbCommand(createTable, access_conn))
                                accessCommand.ExecuteNonQuery();
                        }
                        else
                            using (OleDbCommand accessCmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, access_conn))
                                indexValue = accessCmd.ExecuteScalar();
                    }
                    else if (dbFlag == 1)
                    {
                        SqlConnection sql_conn = ((SqlConnection)strFromXml);
                        OleDbConnection access_conn = new OleDbConnection();
                        SQLiteConnection sqlite_conn = new SQLiteConnection();
                        if (!DoesTableExistInDatabase(tableName, sql_conn, access_conn, sqlite_conn, 1))
                        {
                            // SQL Server form of the same thirteen columns, with text as
                            // nvarchar(max) and every column nullable.
                            string createTable = "CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                            using (SqlCommand sqlCommand = new SqlCommand(createTable, sql_conn))
                                sqlCommand.ExecuteNonQuery();
                        }
                        else
                            using (SqlCommand sqlCmd = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sql_conn))
                                indexValue = sqlCmd.ExecuteScalar();
                    }
                    else if (dbFlag == 2)
                    {
                        SqlConnection sql_conn = new SqlConnection();
                        OleDbConnection access_conn = new OleDbConnection();
                        SQLiteConnection sqlite_conn = ((SQLiteConnection)strFromXml);
                        if (!DoesTableExistInDatabase(tableName, sql_conn, access_conn, sqlite_conn, dbFlag))
                        {
                            // SQLite form of the same thirteen columns, in the same order as the
                            // other two providers.
                            string createTable = "CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";

                            using (SQLiteCommand sqlCommand = new SQLiteCommand(createTable, sqlite_conn))
                                sqlCommand.ExecuteNonQuery();
                        }
                        else
                            using (SQLiteCommand sqlCmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqlite_conn))
                                indexValue = sqlCmd.ExecuteScalar();
                    }
                    // An empty ToString covers both a table created just now, where indexValue is
                    // still the empty string, and an existing table with no rows, where MAX
                    // returns DBNull whose ToString is empty. Both lead to a new collection.
                    if (!string.IsNullOrEmpty(indexValue.ToString()))
                    {
                        if (dbFlag == 0)
                        {
                            OleDbConnection access_conn = ((OleDbConnection)strFromXml);
                            Thread.Sleep(500);

                            // Only the rows of the highest session index are loaded. For example,
                            // with indexes 1 to 5 stored, only the rows tagged 5 are read. The
                            // (int) cast unboxes, so it needs the scalar to be a boxed Int32.
                            using (OleDbCommand accessCmd = new OleDbCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)indexValue, (access_conn)))
                            using (OleDbDataAdapter oda = new OleDbDataAdapter(accessCmd))
                                oda.Fill(reportData);
                        }
                        else if (dbFlag == 1)
                        {
                            SqlConnection sql_conn = ((SqlConnection)strFromXml);
                            Thread.Sleep(500);

                            using (SqlCommand sqlCmd = new SqlCommand("select * from " + tableName + " where [MSession IndexID] = " + (int)indexValue, sql_conn))
                            using (SqlDataAdapter sqlDA = new SqlDataAdapter(sqlCmd))
                                sqlDA.Fill(reportData);
                        }
                        else if (dbFlag == 2)
                        {
                            SQLiteConnection sqlite_conn = ((SQLiteConnection)strFromXml);

                            Thread.Sleep(500);

                            // The SQLite scalar is parsed from its text rather than unboxed, so a
                            // 64-bit integer result still converts to int.
                            int indexConvertedValue = int.Parse(indexValue.ToString());
                            using (SQLiteCommand sqlCmd = new SQLiteCommand("select * from " + tableName + " where [MSession IndexID] = " + indexConvertedValue, sqlite_conn))
                            using (SQLiteDataAdapter sqlDA = new SQLiteDataAdapter(sqlCmd))
                                sqlDA.Fill(reportData);
                        }
                        if (reportData.Rows.Count != 0)
                        {
                            // The Refreshed On value of the last loaded row is kept as text; it is
                            // used both for the age check and for the label.
                            txtDateTime = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                            // ControlRearrange runs only on the first successful load, because the
                            // flag is cleared right after it.
                            if (NeedsInitialization == true)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            // The picker offers every column except six, so with the schema
                            // created above seven remain: User Name, Alias, Location, Mail
                            // Address, Account Disabled, Created Date and Modified Date.
                            columnNames = (from x in reportData.Columns.Cast<DataColumn>().Where(x =>
                                                                                       x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On"
                                                                                       && x.ColumnName != "Display Name" && x.ColumnName != "Identity"
                                                                                       && x.ColumnName != "Mailbox When Created" && x.ColumnName != "IsShared"
                                                                                       ) select x.ColumnName).ToArray();

                            // Days truncates the age. Data refreshed 3 days 20 hours ago gives 3,
                            // so it is shown when DataRetentionSettings is 7 but recollected when
                            // the setting is 3. With a setting of 0, data dated up to now is never
                            // shown.
                            int differenceValue = (System.DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                            if (differenceValue < Valuestore.DataRetentionSettings)
                            {
                                // The grid rebuild is stored in checkReportData and queued on the
                                // Dispatcher below, so every control change runs on the UI thread
                                // while the data itself was read on this one.
                                if ((checkReportData = delegate ()
                                {
                                    reportGrid.Visibility = Visibility.Visible;

                                    // Columns and ItemsSource are reset before the rebuild so that
                                    // no column from an earlier load stays bound to the new view.
                                    reportGrid.Columns.Clear();
                                    reportGrid.ItemsSource = null;

                                    // With no remembered selection, the picker and the grid
                                    // columns are built from scratch, one checked box and one
                                    // column per name. Otherwise RebuildColumns builds the grid
                                    // from the current selection.
                                    if (selectedColumns.Count == 0)
                                    {
                                        columnSelector.Items.Clear();
                                        foreach (var customObj in columnNames)
                                        {
                                            ComboBoxItem cmbBoxItem = new ComboBoxItem();
                                            CheckBox chkBoxItem = new CheckBox();
                                            chkBoxItem.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                                            chkBoxItem.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);

                                            chkBoxItem.Content = customObj;
                                            // Setting IsChecked after the handlers are attached
                                            // fires ColumnCheckBox_Checked once for each column during
                                            // the build.
                                            chkBoxItem.IsChecked = true;
                                            cmbBoxItem.Content = chkBoxItem;

                                            columnSelector.Items.Add(cmbBoxItem);
                                            // Each grid column binds to the data column of the
                                            // same name and sizes to its cells within 150 to 300
                                            // units. Text wraps in both display and editing mode.
                                            DataGridTextColumn dynamicCol = new DataGridTextColumn();
                                            dynamicCol.Header = customObj;
                                            dynamicCol.Binding = new System.Windows.Data.Binding(customObj);
                                            dynamicCol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            dynamicCol.MaxWidth = 300;
                                            dynamicCol.MinWidth = 150;

                                            Style readOnlyColumnTextWrappingStyle = new Style(typeof(TextBlock));
                                            readOnlyColumnTextWrappingStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            dynamicCol.ElementStyle = readOnlyColumnTextWrappingStyle;

                                            Style editableColumnTextWrappingStyle = new Style(typeof(TextBox));
                                            editableColumnTextWrappingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            dynamicCol.EditingElementStyle = editableColumnTextWrappingStyle;
                                            reportGrid.Columns.Add(dynamicCol);
                                        }
                                    }
                                    else
                                        RebuildColumns();


                                    titleLabel.Content = "Users with Archived Mailbox";

                                    // Sorting the default view by User Name orders the grid.
                                    // ToTable copies the rows in view order, so displayTable holds
                                    // the grid's rows in the same order, and the six non-picker
                                    // columns are then removed from it by name.
                                    DataView view = reportData.DefaultView;
                                    view.Sort = "User Name asc";
                                    reportGrid.ItemsSource = view;

                                    DataView view_count = reportGrid.ItemsSource as DataView;
                                    displayTable = view_count.ToTable();
                                    displayTable.Columns.RemoveColumns("IsShared", "Identity", "Display Name", "Mailbox When Created", "Refreshed On", "MSession IndexID");

                                    // cachedTable is cleared each time the grid is rebuilt from
                                    // newly loaded data.
                                    cachedTable = null;

                                    reportGrid.HorizontalAlignment = HorizontalAlignment.Left;
                                    // The label shows the same last-row timestamp that the age
                                    // check used.
                                    lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                }) == null) ;
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, checkReportData);
                            }
                            else
                            {
                                // Stored data older than the retention period is replaced by a
                                // fresh collection that uses the stored user name and password.
                                CollectArchiveMailboxes(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                            }
                        }
                        else
                        {
                            // When the session query returns no rows, the no-data panel is shown
                            // and no collection is started.
                            NodataPanel();

                        }
                    }
                    else
                    {
                        // When no session is stored at all, because the table is new or empty, a
                        // collection is started.
                        CollectArchiveMailboxes(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                    }
                }
                // Only the starting call stops the loading panel; calls made after a collection do not.
                if (doStart)
                {
                    LoadingPanelStop(false);

                }
            }
            catch (Exception ex)
            {
                // Failures from the settings, table creation, queries or age check are logged
                // here. When one occurs, the LoadingPanelStop call above is not reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillArchiveMailbox - End", ex.Message);
            }
        }

        /// <summary>
        /// Appends one row per mailbox to the audit table as a new session. doReset wraps the run
        /// in the loading panel. isAuto makes the run report empty results and failures through
        /// MainUI.chkEmptyStatus5 instead of through panels.
        /// </summary>
        private void EnumerateMailboxAudit(string username, string password, bool doReset, bool isAuto)
        {
            int resetIndex;
            // Receives MAX of the session index; resetIndex is then derived from it.
            Object resetValue = "";
            string mailboxAuditTable = "GetMailboxAudit_tbl";
            if (doReset)
                LoadingPanelStart();

            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {

                    thread.OnProcessStatusUpdate("Collecting report data...");


                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - Collecting Data ", ex.Message);
            }

            // One timestamp, taken before collecting, goes into every row of this run. It is
            // formatted with the invariant culture as month/day/year with 24-hour time before
            // ConvertValueToDbType receives it.
            Object currentTime = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            DatabaseSettings connectionSettings = new DatabaseSettings();
            var logFolderPath = getLogFOlder();

            var logFilePath = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            var host = string.Empty;
            var database = string.Empty;
            var port = string.Empty;
            short result = 0;
            short dbFlag = 0;
            Object strFromXml = connectionSettings.GetSqlServerSettingsFromXML(logFilePath, ref result, ref host, ref port, ref database, ref dbFlag, Valuestore.TenantName);
            // The audit table must already exist, because this method reads from it and never
            // creates it. dbFlag picks the connection as in FillArchiveMailbox.
            if (dbFlag == 0)
            {
                OleDbConnection access_conn = ((OleDbConnection)strFromXml);
                SqlConnection sql_conn = new SqlConnection();
                SQLiteConnection sqlite_conn = new SQLiteConnection();

                using (OleDbCommand accessCmd = new OleDbCommand("select MAX([MSession IndexID]) from " + mailboxAuditTable, access_conn))
                    resetValue = accessCmd.ExecuteScalar();
            }
            else if (dbFlag == 1)
            {
                SqlConnection sql_conn = ((SqlConnection)strFromXml);
                OleDbConnection access_conn = new OleDbConnection();
                SQLiteConnection sqlite_conn = new SQLiteConnection();

                using (SqlCommand sqlCmd = new SqlCommand("select MAX([MSession IndexID]) from " + mailboxAuditTable, sql_conn))
                    resetValue = sqlCmd.ExecuteScalar();
            }
            else if (dbFlag == 2)
            {
                SqlConnection sql_conn = new SqlConnection();
                OleDbConnection access_conn = new OleDbConnection();
                SQLiteConnection sqlite_conn = ((SQLiteConnection)strFromXml);

                using (SQLiteCommand sqlCmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + mailboxAuditTable, sqlite_conn))
                    resetValue = sqlCmd.ExecuteScalar();
            }
            // Next session index: a MAX of 4 gives 5, and an empty table, where MAX is DBNull with
            // empty text, gives 1.
            if (!string.IsNullOrEmpty(resetValue.ToString()))
            {
                int tempVal = int.Parse(resetValue.ToString());
                resetIndex = tempVal;
                resetIndex = resetIndex + 1;
            }
            else
                resetIndex = 1;
            try
            {
                // The password is copied character by character into a SecureString, because
                // PSCredential takes one.
                SecureString secStr = new SecureString();
                foreach (char item in password)
                {
                    secStr.AppendChar(item);
                }

                PSCredential credential = new PSCredential(username.ToString(), secStr);

                // Connects to the Exchange Online remote PowerShell endpoint with the given
                // credential and basic authentication.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                // When getproxy() returns true, the connection uses the system's Internet Explorer
                // proxy settings.
                if (getproxy())
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;

                connectionInfo.SkipRevocationCheck = true;
                // At most 4 redirections are followed. The open and operation timeouts are in
                // milliseconds, so each one is 50 seconds.
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;

                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powerShellInstance = null;

                try
                {

                    runspace.Open();


                    // Get-Mailbox with ResultSize Unlimited returns every mailbox in one Invoke
                    // rather than stopping at the cmdlet's default limit.
                    powerShellInstance = PowerShell.Create();
                    PSCommand psCommand = new PSCommand();
                    psCommand.AddCommand("Get-Mailbox");
                    psCommand.AddParameter("ResultSize", "Unlimited");
                    powerShellInstance.Commands = psCommand;
                    powerShellInstance.Runspace = runspace;
                    Collection<PSObject> commandResults = powerShellInstance.Invoke();
                    if (commandResults.Count > 0)
                    {
                        List<object> mailboxAuditList = new List<object>();

                        foreach (PSObject item in commandResults)
                        {
                            try
                            {
                                // Cancellation is checked for each mailbox. Once cancelRequested
                                // is set, the remaining mailboxes are passed over without being
                                // stored, but the loop still runs to its end.
                                if (thread.IsCancelRequested)
                                    thread.CancelProcess();
                                if (!cancelRequested)
                                {

                                    // The list is reused for each mailbox, and its twelve
                                    // positions are fixed: 0 Name, 1 AuditEnabled, 2 DisplayName,
                                    // 3 Identity, 4 Alias, 5 UsageLocation, 6 PrimarySmtpAddress,
                                    // 7 AccountDisabled, 8 WhenMailboxCreated, 9 WhenCreated, 10
                                    // WhenChanged, 11 IsShared.
                                    mailboxAuditList.Clear();
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["Name"].Value, "System.String"));
                                    mailboxAuditList.Add(item.Properties["AuditEnabled"].Value);
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["DisplayName"].Value, "System.String"));
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["Identity"].Value, "System.String"));
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["Alias"].Value, "System.String"));
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["UsageLocation"].Value, "System.String"));
                                    mailboxAuditList.Add(ConvertValueToDbType(item.Properties["PrimarySmtpAddress"].Value, "System.String"));
                                    mailboxAuditList.Add(item.Properties["AccountDisabled"].Value);
                                    mailboxAuditList.Add(item.Properties["WhenMailboxCreated"].Value);
                                    mailboxAuditList.Add(item.Properties["WhenCreated"].Value);
                                    mailboxAuditList.Add(item.Properties["WhenChanged"].Value);
                                    mailboxAuditList.Add(item.Properties["IsShared"].Value);
                                    // Positions 8 to 10 are converted through an invariant
                                    // month/day/year string. A null date converts to
                                    // DateTime.MinValue, so it reaches ConvertValueToDbType as
                                    // 01/01/0001 00:00:00 rather than as an empty value.
                                    object mailboxCreatedOn = ConvertValueToDbType(Convert.ToDateTime(mailboxAuditList[8],CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    object createdDate = ConvertValueToDbType(Convert.ToDateTime(mailboxAuditList[9],CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    object modifiedDate = ConvertValueToDbType(Convert.ToDateTime(mailboxAuditList[10],CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Flags become Yes or No by their text, so only a value that
                                    // prints as True gives Yes. A missing flag becomes null, which
                                    // AddInsertParameters later writes as an empty string.
                                    if (item.Properties["AuditEnabled"].Value != null)
                                    {
                                        if (mailboxAuditList[1].ToString() == "True")
                                            mailboxAuditList[1] = "Yes";
                                        else
                                            mailboxAuditList[1] = "No";
                                    }
                                    else
                                        mailboxAuditList[1] = null;
                                    if (item.Properties["AccountDisabled"].Value != null)
                                    {
                                        if (mailboxAuditList[7].ToString() == "True")
                                            mailboxAuditList[7] = "Yes";
                                        else
                                            mailboxAuditList[7] = "No";
                                    }
                                    else
                                        mailboxAuditList[7] = null;

                                    if (item.Properties["IsShared"].Value != null)
                                    {
                                        if (mailboxAuditList[11].ToString() == "True")
                                            mailboxAuditList[11] = "Yes";
                                        else
                                            mailboxAuditList[11] = "No";
                                    }
                                    else
                                        mailboxAuditList[11] = null;

                                    // Values are positional, so the table's columns must follow
                                    // this fourteen-value order: the twelve mailbox fields with
                                    // the three dates in converted form, then the session index,
                                    // then the run timestamp.
                                    string insert = "Insert into " + mailboxAuditTable + " Values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13)";
                                    object[] insertValues = new object[] { mailboxAuditList[0], mailboxAuditList[1], mailboxAuditList[2], mailboxAuditList[3], mailboxAuditList[4], mailboxAuditList[5], mailboxAuditList[6], mailboxAuditList[7], mailboxCreatedOn, createdDate, modifiedDate, mailboxAuditList[11], resetIndex, currentTime };
                                    // The same insert text and values go to whichever provider
                                    // dbFlag selected.
                                    if (dbFlag == 0)
                                    {
                                        OleDbConnection access_conn = ((OleDbConnection)strFromXml);

                                        using (OleDbCommand accessCommand = new OleDbCommand(insert, access_conn))
                                        {
                                            AddInsertParameters(accessCommand, insertValues);
                                            accessCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (dbFlag == 1)
                                    {
                                        SqlConnection sql_conn = ((SqlConnection)strFromXml);

                                        using (SqlCommand sqlCommand = new SqlCommand(insert, sql_conn))
                                        {
                                            AddInsertParameters(sqlCommand, insertValues);
                                            sqlCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (dbFlag == 2)
                                    {
                                        SQLiteConnection sqlite_conn = ((SQLiteConnection)strFromXml);

                                        using (SQLiteCommand sqlCommand = new SQLiteCommand(insert, sqlite_conn))
                                        {
                                            AddInsertParameters(sqlCommand, insertValues);
                                            sqlCommand.ExecuteNonQuery();
                                        }
                                    }
                                    // processedCount counts stored rows. A mailbox whose
                                    // conversion or insert throws is logged by the catch below, is
                                    // not counted, and does not stop the loop.
                                    processedCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - foreach", ex.Message);
                            }

                        }

                        // Only a manual run refreshes the audit view, and only while
                        // processedCount is nonzero.
                        if (!isAuto && processedCount != 0)
                            FillMailboxAudit(false);
                    }
                    else
                    {
                        // When no mailboxes are returned, a manual run shows the no-data panel and
                        // an automatic run records the empty state in MainUI.chkEmptyStatus5.
                        if (!isAuto)
                            NodataPanel();
                        else
                            MainUI.chkEmptyStatus5 = true;
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException exception)
                {
                    // A remoting transport failure is logged. A manual run then shows the
                    // connection error, and an automatic run marks chkEmptyStatus5.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - PSRemotingTransportException ", exception.Message);
                    if (!isAuto)
                        ShowConnectionError();
                    else
                        MainUI.chkEmptyStatus5 = true;
                }
                catch (Exception ex)
                {
                    // Other failures are only logged for a manual run; an automatic run also sets
                    // chkEmptyStatus5.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - RunSpaceOpen", ex.Message);
                    if (isAuto == true)
                        MainUI.chkEmptyStatus5 = true;
                }
                finally
                {
                    try
                    {
                        // The runspace is closed and disposed on every path out of the inner try,
                        // and any error raised in this cleanup is logged rather than thrown.
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        powerShellInstance.Dispose();
                        powerShellInstance = null;
                        credential = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - RunSpaceClose", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors raised before the runspace try, such as while building the credential or
                // the connection info, are logged here. The run then continues to the panel stop
                // below.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailboxAudit - PsCredentials", ex.Message);
            }
            // The loading panel that a reset run started is stopped, whatever the run stored.
            if (doReset)
                LoadingPanelStop(false);
        }

        private static void AddInsertParameters(DbCommand command, object[] values)
        {
            for (int index = 0; index < values.Length; index++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + index;
                parameter.Value = (values[index] == null || values[index] is DBNull) ? string.Empty : values[index];
                command.Parameters.Add(parameter);
            }
        }
    }
}
