/*
 * Loads and collects two tenant reports against whichever store the settings file selects: OLE DB,
 * SQL Server or SQLite, chosen by TypeSpecified 0, 1 or 2. FillInactiveDistributionGroup makes
 * sure its table exists and reads the rows carrying the highest MSession IndexID, meaning the
 * newest run. If that run is younger than the retention setting it shows the run; otherwise it
 * calls CollectDistributionGroupData. CollectArchiveMailboxes asks remote PowerShell for inactive
 * mailboxes and writes one row per mailbox, all under one new run ID one above the stored maximum,
 * then calls FillArchiveMailbox to display them. Changes to UI controls and status text are queued
 * through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using MailSuite.Support;

namespace IxneVio
{
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>
        /// Shows the stored inactive distribution group run or starts a fresh collection. doStart
        /// true marks the first call, which shows "Checking report data from last run..." and stops
        /// the loading panel at the end. With false, the status reflects cancellation or loading
        /// instead.
        /// </summary>
        public void FillInactiveDistributionGroup(bool doStart)
        {
            string TableName;
            try
            {
                // BeginInvoke only queues the status text on the UI thread and returns at once, so
                // the database work below does not wait for it. This catch only sees failures in
                // queuing, not in the action itself.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new System.Action(() =>
                   {
                       if (doStart == true)
                           thread.OnProcessStatusUpdate("Checking report data from last run...");
                       else
                       {
                           // cancelRequested is read when the dispatcher runs the action, not when
                           // it was queued, so a cancellation requested in between is already
                           // reflected.
                           if (cancelRequested == true)
                               thread.OnProcessStatusUpdate("Cancellation in process...");
                           else
                               thread.OnProcessStatusUpdate("Loading report data...");
                       }
                   }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillInactiveDistributionGroup - Loading Report ", ex.Message);
            }
            try
            {

                {
                    TableName = "GetInactiveDistributionGroup_tbl";
                    DataTable grdGroupTable = new DataTable();
                    // Starts as empty text, so if the table was just created or TypeSpecified is
                    // not 0, 1 or 2, the check below sees nothing stored and a collection runs
                    // instead of a read.
                    Object MaxID = "";
                    DatabaseSettings objDBSettings = new DatabaseSettings();
                    string logSettings = getLogFOlder();
                    // The shared reportData rows are cleared before anything is read, so a failed
                    // load does not leave the previous report's rows in place.
                    reportData.Rows.Clear();
                    // Builds the path <log folder>\<settings folder>\ServerSettings.XML; both
                    // methods in this file use the same settings file.
                    string filePath = string.Format(@"{0}\{1}\{2}.XML", logSettings, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string valueSpecified = string.Empty;
                    string ftpSpecified = string.Empty;
                    string pftpSpecified = string.Empty;
                    short TypeValSpecified = 0;
                    short TypeSpecified = 0;
                    // Returns the connection for the configured store as a plain object and
                    // reports the store kind through TypeSpecified; the other ref outputs are not
                    // used by this method.
                    object DatabaseObj = objDBSettings.GetSqlServerSettingsFromXML(filePath, ref TypeValSpecified, ref valueSpecified, ref ftpSpecified, ref pftpSpecified, ref TypeSpecified, Valuestore.TenantName);
                    if (TypeSpecified == 0)
                    {
                        // Only the cast connection is the configured one; the other two are new,
                        // unconfigured instances that just fill the remaining parameters of
                        // DoesTableExistInDatabase.
                        OleDbConnection accessConnection = (OleDbConnection)DatabaseObj;
                        SqlConnection sqlConnection = new SqlConnection();
                        SQLiteConnection sqliteConnection = new SQLiteConnection();
                        bool boolResult = DoesTableExistInDatabase(TableName, sqlConnection, accessConnection, sqliteConnection, 0);
                        if (boolResult == false)
                        {
                            // A missing table is created empty with the report's ten columns;
                            // MaxID then stays empty, so this call goes on to collect data rather
                            // than read.
                            string MyInserQuery = "CREATE TABLE [" + TableName + "] ([Group Name] LONGTEXT, [Identity] LONGTEXT, [Display Name] LONGTEXT, [Recipient Type] LONGTEXT, " +
                                                  " [Group Type] LONGTEXT, [Created Date] datetime, [Last Accessed Date] datetime, " +
                                                  "[Sender Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                            using (OleDbCommand InsertCommand = new OleDbCommand(MyInserQuery, accessConnection))
                            {
                                InsertCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // MAX over the run ID column finds the newest run. On an empty table
                            // it returns DBNull, whose text is empty, so the empty-table case
                            // takes the same collection path as a new table.
                            using (OleDbCommand maxCmd = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName + "", accessConnection))
                            {
                                MaxID = maxCmd.ExecuteScalar();
                            }
                        }
                    }
                    else if (TypeSpecified == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)DatabaseObj;
                        OleDbConnection accessConnection = new OleDbConnection();
                        SQLiteConnection sqliteConnection = new SQLiteConnection();
                        bool boolResult = DoesTableExistInDatabase(TableName, sqlConnection, accessConnection, sqliteConnection, 1);
                        if (boolResult == false)
                        {
                            // Same ten columns as the OLE DB branch, in SQL Server types.
                            string MyInserQuery = "CREATE TABLE " + TableName + " ([Group Name] [nvarchar](max) NULL, [Identity] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, " +
                                                  "[Recipient Type] [nvarchar](max) NULL, [Group Type] [nvarchar](max) NULL, " +
                                                  "[Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL, " +
                                                  " [Sender Address] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ";
                            using (SqlCommand InsertCommand = new SqlCommand(MyInserQuery, sqlConnection))
                            {
                                InsertCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SqlCommand maxCmd = new SqlCommand("select MAX([MSession IndexID]) from " + TableName + "", sqlConnection))
                            {
                                MaxID = maxCmd.ExecuteScalar();
                            }
                        }
                    }
                    else if (TypeSpecified == 2)
                    {
                        SqlConnection sqlConnection = new SqlConnection();
                        OleDbConnection accessConnection = new OleDbConnection();
                        SQLiteConnection sqliteConnection = (SQLiteConnection)DatabaseObj;
                        // TypeSpecified is passed here and is always 2 in this branch.
                        bool boolResult = DoesTableExistInDatabase(TableName, sqlConnection, accessConnection, sqliteConnection, TypeSpecified);
                        if (boolResult == false)
                        {
                            // Same ten columns again, in the types used for the SQLite store.
                            string MyInserQuery = "CREATE TABLE " + TableName + " ([Group Name] [nvarchar] NULL, [Identity] [nvarchar] NULL, [Display Name] [nvarchar] NULL, " +
                                                 "[Recipient Type] [nvarchar] NULL, [Group Type] [nvarchar] NULL, " +
                                                 "[Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL, " +
                                                 " [Sender Address] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ";
                            using (SQLiteCommand InsertCommand = new SQLiteCommand(MyInserQuery, sqliteConnection))
                            {
                                InsertCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SQLiteCommand maxCmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + TableName + "", sqliteConnection))
                            {
                                MaxID = maxCmd.ExecuteScalar();
                            }
                        }
                    }
                    // Non-empty text means at least one run is stored. For example, MaxID 7 loads
                    // only the rows whose MSession IndexID is 7, the latest run.
                    if (!string.IsNullOrEmpty(MaxID.ToString()))
                    {
                        if (TypeSpecified == 0)
                        {
                            OleDbConnection accessConnection = (OleDbConnection)DatabaseObj;
                            // (int)MaxID unboxes, so this path works only when the provider
                            // returns the maximum as a boxed int.
                            using (OleDbCommand fillCommand = new OleDbCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], " +
                                                                               "[Group Type], [Created Date], [Last Accessed Date], [Sender Address], " +
                                                                               "[Refreshed On], [MSession IndexID] from " + TableName + " where [MSession IndexID] = " + (int)MaxID + "", accessConnection))
                            {
                                using (var fillDA = new OleDbDataAdapter(fillCommand))
                                {
                                    fillDA.Fill(grdGroupTable);
                                }
                            }
                        }
                        else if (TypeSpecified == 1)
                        {
                            SqlConnection sqlConnection = (SqlConnection)DatabaseObj;
                            using (SqlCommand fillCommand = new SqlCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], " +
                                                                               "[Group Type], [Created Date], [Last Accessed Date], [Sender Address], " +
                                                                               "[Refreshed On], [MSession IndexID] from " + TableName + " where [MSession IndexID] = " + (int)MaxID + "", sqlConnection))
                            {
                                using (var fillDA = new SqlDataAdapter(fillCommand))
                                {
                                    fillDA.Fill(grdGroupTable);
                                }
                            }
                        }
                        else if (TypeSpecified == 2)
                        {
                            SQLiteConnection sqliteConnection = (SQLiteConnection)DatabaseObj;
                            // The SQLite path parses the text of MaxID instead of unboxing, so it
                            // works whatever integer type the provider returns.
                            int Max = int.Parse(MaxID.ToString());
                            using (SQLiteCommand fillCommand = new SQLiteCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], " +
                                                                               "[Group Type], [Created Date], [Last Accessed Date], [Sender Address], " +
                                                                               "[Refreshed On], [MSession IndexID] from " + TableName + " where [MSession IndexID] = " + Max + "", sqliteConnection))
                            {
                                using (var fillDA = new SQLiteDataAdapter(fillCommand))
                                {
                                    fillDA.Fill(grdGroupTable);
                                }
                            }
                        }
                        if (grdGroupTable.Rows.Count != 0)
                        {
                            // The refresh time comes from the last loaded row and is kept in the
                            // txtDateTime field as text. The next line converts it back to work
                            // out the run's age in whole days.
                            txtDateTime = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            // Days truncates the difference: a run refreshed 10 days and 5 hours
                            // ago gives 10.
                            int dateDifference = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                            // ControlRearrange runs only on the first load that finds data, and
                            // the flag is cleared afterwards.
                            if (NeedsInitialization == true)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            // With DataRetentionSettings 14, a 10-day-old run is shown as stored.
                            // A run 14 or more days old is collected again.
                            if (dateDifference < Valuestore.DataRetentionSettings)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                new System.Action(() =>
                                {
                                    titleLabel.Visibility = Visibility.Visible;
                                    DaysComboBox.Visibility = Visibility.Visible;
                                    string[] choices = { "7 days", "14 days", "30 days" };
                                    // The selection index is saved before the source is replaced,
                                    // because setting ItemsSource to null clears the selection. It
                                    // is then restored, or set to 1 ("14 days") when nothing was
                                    // selected.
                                    int selectedIndex = DaysComboBox.SelectedIndex;
                                    DaysComboBox.ItemsSource = null;
                                    DaysComboBox.ItemsSource = choices;
                                    // The Tag records which report the shared combo box is
                                    // serving.
                                    DaysComboBox.Tag = "Inactive Distribution";
                                    if (selectedIndex < 0)
                                    {
                                        DaysComboBox.SelectedIndex = 1;
                                    }
                                    else
                                    {
                                        DaysComboBox.SelectedIndex = selectedIndex;
                                    }
                                    DaysComboBox.Margin = new Thickness(6, 1, 324, 9);
                                    titleLabel.Content = "Inactive Distribution Groups - in the last ";
                                    // The closure reads grdGroupTable when the dispatcher runs it;
                                    // the same last-row refresh time is shown as the
                                    // last-refreshed text.
                                    lastRefreshedText.Text = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                                }));
                            }
                            else
                            {
                                // Stale data triggers a collection with the stored credentials.
                                // Both flags are false, so it is neither a forced refresh nor a
                                // report check.
                                CollectDistributionGroupData(Valuestore.UserName, Valuestore.Password, false, false);
                            }
                        }
                        else
                        {
                            // Only reached if the query for the highest ID returned no rows.
                            NodataPanel();
                        }

                    }
                    else
                    {
                        // Nothing is stored yet, either because the table is new or because it is
                        // empty, so data is collected.
                        CollectDistributionGroupData(Valuestore.UserName, Valuestore.Password, false, false);
                    }
                }
                // Only the starting call stops the loading panel; calls after a collection do not.
                if (doStart == true)
                    LoadingPanelStop(false);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillInactiveDistributionGroup - End", ex.Message);
            }
        }
        /// <summary>
        /// Queries remote PowerShell for inactive mailboxes and stores each one as a row of a new
        /// run in GetArchiveMailbox_tbl. isForceRefresh brackets the work with the loading panel.
        /// isreportcheck true suppresses every UI outcome: instead of showing panels or reloading
        /// the report, it sets MainUI.chkEmptyStatus5 when nothing is found or the collection
        /// fails.
        /// </summary>
        private void CollectArchiveMailboxes(string username, string password, bool isForceRefresh, bool isreportcheck)
        {
            // Only a forced refresh shows the loading panel; the matching stop is at the end of
            // the method.
            if (isForceRefresh == true)
                LoadingPanelStart();
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new System.Action(() =>
                   {
                       thread.OnProcessStatusUpdate("Collecting report data...");
                   }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMailbox - Collecting Data ", ex.Message);
            }
            int ID;
            Object MaxID = "";
            string TableName = "GetArchiveMailbox_tbl";
            // Taken once, before the loop, so every row of this run shares the same timestamp. It
            // is formatted as invariant month/day/year 24-hour text and passed through
            // ConvertValueToDbType.
            object RetentionLog = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            DatabaseSettings objDBSettings = new DatabaseSettings();
            string logSettings = getLogFOlder();
            string filePath = string.Format(@"{0}\{1}\{2}.XML", logSettings, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string valueSpecified = string.Empty;
            string ftpSpecified = string.Empty;
            string pftpSpecified = string.Empty;
            short TypeValSpecified = 0;
            short TypeSpecified = 0;
            object DatabaseObj = objDBSettings.GetSqlServerSettingsFromXML(filePath, ref TypeValSpecified, ref valueSpecified, ref ftpSpecified, ref pftpSpecified, ref TypeSpecified, Valuestore.TenantName);
            if (TypeSpecified == 0)
            {
                OleDbConnection accessConnection = (OleDbConnection)DatabaseObj;
                SqlConnection sqlConnection = new SqlConnection();
                SQLiteConnection sqliteConnection = new SQLiteConnection();
                // Unlike the fill method, no table is created here; this reads the newest run ID
                // from GetArchiveMailbox_tbl.
                using (OleDbCommand maxCmd = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName + "", accessConnection))
                {
                    MaxID = maxCmd.ExecuteScalar();
                }
            }
            else if (TypeSpecified == 1)
            {
                SqlConnection sqlConnection = (SqlConnection)DatabaseObj;
                OleDbConnection accessConnection = new OleDbConnection();
                SQLiteConnection sqliteConnection = new SQLiteConnection();
                using (SqlCommand maxCmd = new SqlCommand("select MAX([MSession IndexID]) from " + TableName + "", sqlConnection))
                {
                    MaxID = maxCmd.ExecuteScalar();
                }
            }
            else if (TypeSpecified == 2)
            {
                SqlConnection sqlConnection = new SqlConnection();
                OleDbConnection accessConnection = new OleDbConnection();
                SQLiteConnection sqliteConnection = (SQLiteConnection)DatabaseObj;
                using (SQLiteCommand maxCmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + TableName + "", sqliteConnection))
                {
                    MaxID = maxCmd.ExecuteScalar();
                }
            }
            // The next run ID is one above the stored maximum. For example, MAX 5 gives ID 6,
            // while an empty table (DBNull, empty text) or an unmatched store kind gives ID 1.
            if (!string.IsNullOrEmpty(MaxID.ToString()))
            {
                int Max = int.Parse(MaxID.ToString());
                ID = Max;
                ID++;
            }
            else
                ID = 1;
            try
            {
                ////// Connote Password To Secure String
                SecureString passWordSamveSecureString = new SecureString();
                // The password is copied character by character into a SecureString, which is what
                // the PSCredential constructor takes.
                foreach (char c in password)
                    passWordSamveSecureString.AppendChar(c);

                // Connect To RemotePowerShell
                PSCredential credentials = new PSCredential(username, passWordSamveSecureString);
                // Targets the remote PowerShell endpoint, using the Exchange configuration name as
                // the shell URI.
                var connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                // Basic authentication uses the username and password from the PSCredential.
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When getproxy() is true, the connection uses the system Internet Explorer proxy
                // settings.
                if (getproxy())
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so opening the connection and each operation
                // may take up to 50 seconds.
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                // The runspace is only created here; it is opened inside the inner try, so open
                // failures reach the catches below.
                var runspace = RunspaceFactory.CreateRunspace(connectionInfo);

                // Get Mailbox Details To List

                PowerShell ps = null;
                try
                {
                    runspace.Open();
                    ps = PowerShell.Create();
                    var cmd = new PSCommand();
                    // Get-Mailbox with the InactiveMailboxOnly switch and an unlimited result
                    // size. Invoke blocks until every result has arrived.
                    cmd.AddCommand("Get-Mailbox");
                    cmd.AddParameter("InactiveMailboxOnly");
                    cmd.AddParameter("ResultSize", "Unlimited");
                    ps.Commands = cmd;
                    ps.Runspace = runspace;

                    ICollection<PSObject> results = ps.Invoke();
                    if (results.Count > 0)
                    {
                        // One list is reused for every mailbox and cleared each time. Its
                        // positions are fixed: 0 Name, 1 DisplayName, 2 Identity, 3 Alias, 4
                        // UsageLocation, 5 PrimarySmtpAddress, 6 AccountDisabled, 7
                        // WhenMailboxCreated, 8 WhenCreated, 9 WhenChanged, 10 IsShared.
                        List<object> tmpRow = new List<object>();
                        foreach (var item in results)
                        {
                            try
                            {
                                // A cancel request from the worker is passed to CancelProcess;
                                // rows are then stored only while cancelRequested is not true.
                                if (thread.IsCancelRequested)
                                    thread.CancelProcess();
                                // After cancellation the loop keeps iterating the remaining
                                // results but stores none of them.
                                if (cancelRequested != true)
                                {
                                    tmpRow.Clear();
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["Name"].Value, "System.String"));
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["DisplayName"].Value, "System.String"));
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["Identity"].Value, "System.String"));
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["Alias"].Value, "System.String"));
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["UsageLocation"].Value, "System.String"));
                                    tmpRow.Add(ConvertValueToDbType(item.Properties["PrimarySmtpAddress"].Value, "System.String"));
                                    // The flags and dates are added as raw values; they are
                                    // converted below, before the insert.
                                    tmpRow.Add(item.Properties["AccountDisabled"].Value);
                                    tmpRow.Add(item.Properties["WhenMailboxCreated"].Value);
                                    tmpRow.Add(item.Properties["WhenCreated"].Value);
                                    tmpRow.Add(item.Properties["WhenChanged"].Value);
                                    tmpRow.Add(item.Properties["IsShared"].Value);
                                    // Each raw date is read with the invariant culture, rewritten
                                    // as month/day/year text and converted to the database type. A
                                    // null value becomes DateTime.MinValue through
                                    // Convert.ToDateTime.
                                    DateTime dtWhenMailboxCreated = Convert.ToDateTime(tmpRow[7], CultureInfo.InvariantCulture);
                                    object WhenMailboxCreated = ConvertValueToDbType(dtWhenMailboxCreated.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    DateTime dtWhenCreated = Convert.ToDateTime(tmpRow[8], CultureInfo.InvariantCulture);
                                    object WhenCreated = ConvertValueToDbType(dtWhenCreated.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    DateTime dtWhenChanged = Convert.ToDateTime(tmpRow[9], CultureInfo.InvariantCulture);
                                    object WhenChanged = ConvertValueToDbType(dtWhenChanged.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                                    // Maps the Boolean's text "True" to "Yes" and any other value
                                    // to "No". A missing value stays null and is stored as NULL.
                                    if (item.Properties["AccountDisabled"].Value != null)
                                    {
                                        if (tmpRow[6].ToString() == "True")
                                        {
                                            tmpRow[6] = "Yes";
                                        }
                                        else
                                        {
                                            tmpRow[6] = "No";
                                        }
                                    }
                                    else
                                    {
                                        tmpRow[6] = null;
                                    }
                                    if (item.Properties["IsShared"].Value != null)
                                    {
                                        if (tmpRow[10].ToString() == "True")
                                        {
                                            tmpRow[10] = "Yes";
                                        }
                                        else
                                        {
                                            tmpRow[10] = "No";
                                        }
                                    }
                                    else
                                    {
                                        tmpRow[10] = null;
                                    }

                                    // The insert has no column list, so the 13 values must follow
                                    // the table's column order. Position 11 is the run ID and
                                    // position 12 is the shared run timestamp.
                                    string InsertQuery = "Insert into " + TableName + " Values(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)";
                                    // Positions 7 to 9 use the converted dates rather than the raw
                                    // values in tmpRow.
                                    object[] insertValues = { tmpRow[0], tmpRow[1], tmpRow[2], tmpRow[3], tmpRow[4], tmpRow[5], tmpRow[6],
                                                              WhenMailboxCreated, WhenCreated, WhenChanged, tmpRow[10], ID, RetentionLog };


                                    if (TypeSpecified == 0)
                                    {
                                        OleDbConnection accessConnection = (OleDbConnection)DatabaseObj;
                                        using (OleDbCommand InsertCommand = new OleDbCommand(InsertQuery, accessConnection))
                                        {
                                            // Parameters are added in the same order as the
                                            // placeholders, and null values are sent as
                                            // DBNull.Value so the column stores NULL.
                                            for (int p = 0; p < insertValues.Length; p++)
                                                InsertCommand.Parameters.AddWithValue("@p" + p, insertValues[p] ?? DBNull.Value);
                                            InsertCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (TypeSpecified == 1)
                                    {
                                        SqlConnection sqlConnection = (SqlConnection)DatabaseObj;
                                        using (SqlCommand InsertCommand = new SqlCommand(InsertQuery, sqlConnection))
                                        {
                                            for (int p = 0; p < insertValues.Length; p++)
                                                InsertCommand.Parameters.AddWithValue("@p" + p, insertValues[p] ?? DBNull.Value);
                                            InsertCommand.ExecuteNonQuery();
                                        }
                                    }
                                    else if (TypeSpecified == 2)
                                    {
                                        SQLiteConnection sqliteConnection = (SQLiteConnection)DatabaseObj;
                                        using (SQLiteCommand InsertCommand = new SQLiteCommand(InsertQuery, sqliteConnection))
                                        {
                                            for (int p = 0; p < insertValues.Length; p++)
                                                InsertCommand.Parameters.AddWithValue("@p" + p, insertValues[p] ?? DBNull.Value);
                                            InsertCommand.ExecuteNonQuery();
                                        }
                                    }

                                    // processedCount is incremented once per stored row and
                                    // checked after the loop.
                                    processedCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one mailbox is logged and the loop moves on; that
                                // mailbox is not stored and not counted.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMailbox - foreach", ex.Message);
                            }
                        }
                        // Only a display run with at least one counted row reloads the report
                        // through FillArchiveMailbox(false); report checks only store the rows.
                        if (isreportcheck == false && processedCount != 0)
                        {
                            FillArchiveMailbox(false);
                        }

                    }
                    else
                    {
                        // No inactive mailboxes: a display run shows the no-data panel, and a
                        // report check sets the empty flag instead.
                        if (!isreportcheck)
                            NodataPanel();
                        else
                            MainUI.chkEmptyStatus5 = true;
                    }
                }
                catch (PSRemotingTransportException ex)
                {
                    // Transport failures, such as connection or authentication problems, show the
                    // connection error in a display run or set the empty flag in a report check.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMailbox - PSRemotingTransportException ", ex.Message);
                    if (isreportcheck != true)
                        ShowConnectionError();
                    else
                        MainUI.chkEmptyStatus5 = true;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged; only a report check records it, by setting the
                    // empty flag.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMailbox - RunSpaceOpen", ex.Message);
                    if (isreportcheck == true)
                        MainUI.chkEmptyStatus5 = true;
                }
                finally
                {
                    try
                    {
                        // Cleanup runs after success or failure, and any error it raises is logged
                        // rather than passed on.
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        ps.Dispose();
                        ps = null;

                        credentials = null;

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMailbox - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as building the SecureString,
                // credential or connection settings.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateArchiveMaibox - PsCredentials", ex.Message);
            }
            // After a forced refresh, whatever it stored, the loading panel is stopped.
            if (isForceRefresh == true)
            {
                // The loading panel is stopped here whether the collection succeeded, found
                // nothing or failed.
                LoadingPanelStop(false);
            }
        }
    }
}
