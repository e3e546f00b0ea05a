/*
 * Collects mailbox users from a remote Exchange PowerShell session and stores them in a local
 * cache table, then reloads that table and shows it in the picker window. Group members come from
 * Get-DistributionGroupMember. Mobile-device users come from Get-MobileDevice, with one Get-User
 * lookup per device. Both collection paths fill an in-memory DataTable and write it to whichever
 * backend the shared Connection object is: SQL Server through bulk copy, or OleDb and SQLite
 * through one parameterized INSERT per row. They then replace the recordsTable field with the full
 * cache table and stamp dateCollectionTime. Background-worker handlers run the mobile and
 * attribute loads off the UI thread, so every control update goes through Dispatcher.Invoke, and
 * each worker hides the progress display when it completes.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.IO;
using System.ComponentModel;
using System.Management.Automation.Runspaces;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Logging.TaskLog;
using System.Net.Mail;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Globalization;
using System.Security;
using System.Management.Automation;
using SPOnlineReporter;
using System.IO.Compression;
using System.Text;
using System.Data.SqlClient;
using ExchangeMailExtractor;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using O365Planning.Common;
using O365Planning.Collection;
using System.Xaml;
using System.Windows.Markup;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Management;
using System.Collections.ObjectModel;
using Microsoft.Win32;




namespace IxneVio
{
    /// <summary>
    /// Interaction logic for AdvancedUserPicker.xaml
    /// </summary>
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Uses the class fields Connection, tableName and sessionIndex, and overwrites
        /// recordsTable and dateCollectionTime, but only when at least one member row was
        /// collected. The runspace is supplied by the caller. Nothing here opens, closes or
        /// disposes it.
        /// </summary>
        private void WriteGroupUserstoDB(String grupName, string url, WSManConnectionInfo connInfo, Runspace runspace)
        {
            try
            {
                // Keeps sessionIndex across the CheckUsersinGroups call, so any change that call
                // makes to it is undone. For example, if sessionIndex is 4 on entry, every row
                // written below is stamped 5, whatever CheckUsersinGroups did in between.
                int count = sessionIndex;
                CheckUsersinGroups();
                sessionIndex = count;
                DateTime CurrentTime = DateTime.Now;
                // Column order matters. SqlBulkCopy without column mappings matches source to
                // destination by position, so this order must match the destination table's column
                // order. The OleDb and SQLite inserts below take their column names straight from
                // this table, so the names must also exist in the destination table.
                DataTable GroupUserRecords = new DataTable();
                GroupUserRecords.Columns.Add("Display Name");
                GroupUserRecords.Columns.Add("E-mail Address");
                GroupUserRecords.Columns.Add("Distinguished Name");
                GroupUserRecords.Columns.Add("Alias");
                GroupUserRecords.Columns.Add("Identity");
                GroupUserRecords.Columns.Add("ObjectType");
                GroupUserRecords.Columns.Add("Recipient Type");
                GroupUserRecords.Columns.Add("Created Date");
                GroupUserRecords.Columns.Add("Modified Date");
                GroupUserRecords.Columns.Add("Session Index");
                GroupUserRecords.Columns.Add("Current Date");
                GroupUserRecords.Columns.Add("Context Login");
                try
                {
                    // ResultSize unlimited asks the cmdlet for every member of the group rather
                    // than its default page size.
                    PowerShell objPS2 = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    objPS2.AddParameter("-Identity", grupName);
                    objPS2.AddParameter("-ResultSize", "unlimited");
                    objPS2.Runspace = runspace;
                    // Any exception from here to the end of the loop is caught below and logged.
                    // Rows already added stay in GroupUserRecords and are still written.
                    Collection<PSObject> resultss = objPS2.Invoke();
                    if (resultss != null)
                    {
                        if (resultss.Count > 0)
                        {
                            foreach (PSObject psObject in resultss)
                            {
                                DataRow dr = GroupUserRecords.NewRow();
                                // If a member object lacks one of these properties, or its value
                                // is null, the indexer or ToString throws. That ends the loop at
                                // that member, and only the rows before it are kept.
                                dr["Display Name"] = psObject.Properties["DisplayName"].Value.ToString();
                                // The primary SMTP address is preferred. When its text is empty,
                                // the address falls back to the WindowsLiveId property.
                                String _ToAddAddress = psObject.Properties["primarysmtpaddress"].Value.ToString();
                                if (!string.IsNullOrEmpty(_ToAddAddress))
                                {
                                    dr["E-mail Address"] = _ToAddAddress;
                                }
                                else
                                {
                                    dr["E-mail Address"] = psObject.Properties["WindowsLiveId"].Value.ToString();
                                }
                                dr["Distinguished Name"] = psObject.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = psObject.Properties["Alias"].Value.ToString();
                                dr["Identity"] = psObject.Properties["Identity"].Value.ToString();
                                // Stores the queried group name rather than an object type, so
                                // each cached row records which group it was read from.
                                dr["ObjectType"] = grupName;
                                dr["Recipient Type"] = "";
                                // Convert.ToDateTime returns a DateTime value unchanged and parses
                                // a string with the current culture's date format.
                                dr["Created Date"] = Convert.ToDateTime(psObject.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                                dr["Modified Date"] = Convert.ToDateTime(psObject.Properties["WhenChanged"].Value, CultureInfo.CurrentCulture);
                                // The row gets one more than sessionIndex, but the field itself is
                                // not incremented here.
                                dr["Session Index"] = sessionIndex + 1;
                                // Every row in one call gets the same timestamp, CurrentTime,
                                // captured before the cmdlet ran. It is written in invariant
                                // MM/dd/yyyy HH:mm:ss form before ConvertValueToDbtype converts it
                                // for the DateTime type.
                                dr["Current Date"] = ConvertValueToDbtype(CurrentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).FullName);
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                GroupUserRecords.Rows.Add(dr);
                                GroupUserRecords.AcceptChanges();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(AdvancedUserPicker.ModuleName, "WriteGroupUserstoDB", ex.Message);
                }
                // When the group is empty, or the cmdlet failed before any row was added, nothing
                // is written and recordsTable, dateCollectionTime and the label are left as they
                // were.
                if (GroupUserRecords.Rows.Count > 0)
                {
                    // Picks the backend from the lowercased text of Connection.ToString(), which
                    // for an unsited connection object is its type name. "sqliteconnection" does
                    // not contain "sqlconnection", so SQLite falls through to the last branch. Any
                    // other connection type fails the SQLite cast there, and the outer catch logs
                    // it.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection con = (SqlConnection)Connection;
                        // An already-open connection makes Open throw, and the empty catch lets
                        // that connection be reused as is. Any other failure to open only shows up
                        // when the bulk copy runs.
                        try
                        {
                            con.Open();
                        }
                        catch { }

                        using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con))
                        {
                            // Sends rows in batches of 100. A BulkCopyTimeout of 0 removes the
                            // time limit on the copy.
                            bulkcopy.BatchSize = 100;
                            bulkcopy.BulkCopyTimeout = 0;
                            bulkcopy.DestinationTableName = tableName;
                            bulkcopy.WriteToServer(GroupUserRecords);
                        }
                        // Reloads the whole cache table with an empty filter, so recordsTable then
                        // holds every cached row, not just the members inserted by this call.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), con, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection con = (OleDbConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        // Each row is inserted in its own try, so a row that fails is logged and
                        // skipped while the rest are still inserted.
                        foreach (DataRow dr in GroupUserRecords.Rows)
                        {
                            try
                            {
                                StringBuilder str = new StringBuilder();

                                str.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                str.Append("(");
                                foreach (DataColumn dc in GroupUserRecords.Columns)
                                {
                                    try
                                    {
                                        str.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                // Drops the trailing comma but keeps the space. For example,
                                // "...[Context Login], " becomes "...[Context Login] " before the
                                // ")" is appended.
                                str.Remove(str.Length - 2, 1);
                                str.Append(")");
                                str.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn dc in GroupUserRecords.Columns)
                                {
                                    string strValue = dr[dc.ColumnName].ToString();
                                    // An empty field is stored as NULL instead of an empty string.
                                    // The values list follows the same column order as the names,
                                    // because OleDb binds ? placeholders by position.
                                    values.Add(strValue == "" ? (object)DBNull.Value : strValue);
                                    str.Append("?, ");
                                }
                                str.Remove(str.Length - 2, 1);
                                String query = str.Append(")").ToString();
                                // Collapses doubled brackets. For example, if tableName already
                                // holds "[Cache_GroupUsers]", the formatted "INSERT INTO
                                // [[Cache_GroupUsers]]" becomes "INSERT INTO [Cache_GroupUsers]".
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }
                                OleDbCommand command = new OleDbCommand(query, con);
                                foreach (object value in values)
                                {
                                    // Every value is sent as VarWChar text, including the session
                                    // index and the converted date.
                                    command.Parameters.Add(new OleDbParameter("?", OleDbType.VarWChar) { Value = value });
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        // The table name is passed here without brackets, while GetUsersFromGroups
                        // passes a bracketed name to the same helper.
                        recordsTable = getRecordsFromMdb(tableName, con, "");
                    }

                    else
                    {

                        // Builds the same statement as the OleDb branch. The unnamed
                        // SQLiteParameter objects are added in column order, so they fill the ?
                        // placeholders in turn.
                        SQLiteConnection con = (SQLiteConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        foreach (DataRow dr in GroupUserRecords.Rows)
                        {
                            try
                            {
                                StringBuilder str = new StringBuilder();

                                str.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                str.Append("(");
                                foreach (DataColumn dc in GroupUserRecords.Columns)
                                {
                                    try
                                    {
                                        str.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                str.Remove(str.Length - 2, 1);
                                str.Append(")");
                                str.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn dc in GroupUserRecords.Columns)
                                {
                                    string strValue = dr[dc.ColumnName].ToString();
                                    values.Add(strValue == "" ? (object)DBNull.Value : strValue);
                                    str.Append("?, ");
                                }
                                str.Remove(str.Length - 2, 1);
                                String query = str.Append(")").ToString();
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }
                                SQLiteCommand command = new SQLiteCommand(query, con);
                                foreach (object value in values)
                                {
                                    command.Parameters.Add(new SQLiteParameter { Value = value });
                                }
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        recordsTable = getRecordsFromSqlite(tableName, con, "");
                    }
                    // The collection time shown is when collection started, not when the writes
                    // finished.
                    dateCollectionTime = CurrentTime;

                    // Dispatcher.Invoke runs the label update on the window's UI thread and waits
                    // for it to finish, so this method can be called from a worker thread.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(AdvancedUserPicker.ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }

        /// <summary>
        /// Only reads the cache and never calls PowerShell. The result goes to the caller's
        /// variable through the ref parameter, which hides the recordsTable field. If anything
        /// throws, the exception is logged and the caller's table is left unchanged.
        /// </summary>
        private void GetUsersFromGroups(string queryText, ref DataTable recordsTable)
        {
            try
            {
                string logFolderPath = SPOnlineReporter.GetInventory.getLogFOlder();
                // Builds "<log folder>\<settings folder>\ServerSettings.XML" under the
                // application's log folder.
                string serverSoothPath = string.Format("{0}\\{1}\\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string section = string.Empty;
                SPOnlineReporter.DatabaseSettings dbSetting = new SPOnlineReporter.DatabaseSettings();
                string fldr = string.Empty;
                string db = string.Empty;
                short isLocal = 0;
                short isWindows = 0;
                // This local Connection hides the class field of the same name, so the lookup here
                // does not change the connection that the write methods use. The ref outputs are
                // filled by the call but not read afterwards.
                object Connection = dbSetting.GetSqlServerSettingsFromXML(serverSoothPath, ref isLocal, ref section, ref fldr, ref db, ref isWindows, MailSuite.Support.Valuestore.TenantName);
                // Uses the same type-name test as the write paths. Only SQL Server gets the
                // schema-qualified [dbo] name, while OleDb and SQLite get the bracketed table name
                // alone.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)Connection;
                    // queryText is handed to the helper as its third argument, whereas the write
                    // paths pass an empty string there to reload every row.
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", con, queryText);
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection con = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", con, queryText);
                }
                else
                {
                    SQLiteConnection con = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite("[Cache_GroupUsers]", con, queryText);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread, so GenerateUsersForMobileDevices must make every control change
        /// through the Dispatcher.
        /// </summary>
        private void backgroundworkerMobile_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GenerateUsersForMobileDevices();
        }

        private void backgroundworkerMobile_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void backgroundworkerMobile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the thread that started the worker, so the progress
            // display can be hidden directly here.
            HideProgressEx();
        }

        /// <summary>
        /// Works against the shared recordsTable field. An empty table triggers a fresh service
        /// query. A filled table is reused after the user is asked whether to keep it, unless
        /// RefreshMobileDeviceUsers is already true.
        /// </summary>
        private void GenerateUsersForMobileDevices()
        {
            try
            {
                // Only an empty table leads to a remote fetch, and the fetch replaces recordsTable
                // only when it returns rows.
                if (this.recordsTable.Rows.Count == 0)
                {
                    Dispatcher.Invoke((Action)(() =>
                    {
                        lblProgress.Visibility = System.Windows.Visibility.Collapsed;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = System.Windows.Visibility.Visible;
                        lblLoadingText.Content = "Loading mobile device access...";
                    }));

                    // The password is copied one character at a time into a SecureString to build
                    // a PSCredential. GetMobileDevicesUsers is also given the plain user name and
                    // password, and it builds its own connection from them.
                    SecureString securePwd = new SecureString();
                    foreach (char chr in Password)
                    {
                        securePwd.AppendChar(chr);
                    }
                    PSCredential credential = new PSCredential(UserName, securePwd);
                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                    DateTime CurrentTime = DateTime.Now;
                    string url = "https://outlook.office365.com/powershell-liveid/";
                    GetMobileDevicesUsers(UserName, Password, url, connInfo);
                    // Setting the flag right after a fetch means the prompt below is skipped for
                    // freshly fetched data.
                    RefreshMobileDeviceUsers = true;
                }
                if (!RefreshMobileDeviceUsers)
                {
                    // Answering No clears the cached rows and calls this method again. That call
                    // finds an empty table, fetches, sets the flag and fills the list. Afterwards
                    // this call carries on and fills the list a second time from the same reloaded
                    // table.
                    if (System.Windows.MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                    {
                        this.recordsTable.Clear();
                        GenerateUsersForMobileDevices();
                    }
                    else
                    {
                        // Answering Yes keeps the local rows and sets the flag, so later calls
                        // skip the prompt while the flag stays true.
                        RefreshMobileDeviceUsers = true;
                    }
                }
                if (this.recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<String> adddedEmails = new List<String>();
                    foreach (DataRow dr in this.recordsTable.Rows)
                    {
                        try
                        {
                            Boolean lstItem = false;
                            // Reads the first two columns by position. In the rows built by
                            // GetMobileDevicesUsers these are Display Name and E-mail Address.
                            String lstName = dr[0].ToString();
                            String lstEmailAddr = dr[1].ToString();
                            String lstDistName = "";
                            String lstAlias = "";
                            String lstIdentity = "";
                            String lstAccountType = "";
                            String lstColor = "No";
                            if (!adddedEmails.Contains(lstEmailAddr))
                            {
                                adddedEmails.Add(lstEmailAddr);
                                // Each ListviewCol is created inside its own synchronous
                                // Dispatcher call, so the list item is built on the UI thread.
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    ListviewCol listItem = new ListviewCol
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(listItem);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // ItemsSource receives a lazy OrderBy sequence over the collected items,
                        // sorted by display name.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    }));
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = System.Windows.Visibility.Visible;
                        lblProgress.Visibility = System.Windows.Visibility.Visible;
                        Userprogrssbar.Visibility = System.Windows.Visibility.Hidden;
                        // The selected count comes from UserCollection, while the found count
                        // comes from the items now bound to the list view.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        // Shown when recordsTable is still empty after any fetch, for example when
                        // the service returned no devices.
                        lblNoobject.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }

        /// <summary>
        /// Sets tableName to the mobile-device cache table, writes the collected users there, and
        /// replaces recordsTable with the full contents of that table. A failure anywhere is logged
        /// and does not propagate to the caller.
        /// </summary>
        private void GetMobileDevicesUsers(string UserName, string Password, string url, WSManConnectionInfo connInfo)
        {
            try
            {
                DateTime CurrentTime = DateTime.Now;
                // tableName is a shared field, so after this assignment any later write that uses
                // it, including WriteGroupUserstoDB, targets Cache_MobileDevices until something
                // else resets it.
                tableName = "Cache_MobileDevices";
                // Has fewer columns than the group table: there are no Recipient Type, Created
                // Date or Modified Date columns. The order must still match the destination table
                // for the bulk copy.
                DataTable MobileDeviceRecords = new DataTable();
                MobileDeviceRecords.Columns.Add("Display Name");
                MobileDeviceRecords.Columns.Add("E-mail Address");
                MobileDeviceRecords.Columns.Add("Distinguished Name");
                MobileDeviceRecords.Columns.Add("Alias");
                MobileDeviceRecords.Columns.Add("Identity");
                MobileDeviceRecords.Columns.Add("ObjectType");
                MobileDeviceRecords.Columns.Add("Session Index");
                MobileDeviceRecords.Columns.Add("Current Date");
                MobileDeviceRecords.Columns.Add("Context Login");
                try
                {
                    SecureString securePwd = new SecureString();
                    foreach (char chr in Password)
                    {
                        securePwd.AppendChar(chr);
                    }
                    PSCredential credential = new PSCredential(UserName, securePwd);
                    WSManConnectionInfo exchangeConnInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                    // Uses Basic authentication with the credential built above. The Internet
                    // Explorer proxy settings are used only when getproxy reports that a proxy
                    // applies.
                    exchangeConnInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                    if (getproxy() == true)
                    {
                        exchangeConnInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    exchangeConnInfo.SkipRevocationCheck = true;
                    exchangeConnInfo.SkipCACheck = false;
                    exchangeConnInfo.SkipCNCheck = false;
                    // Allows up to 4 connection redirects and gives both opening and each
                    // operation 50000 ms, that is 50 seconds, before timing out.
                    exchangeConnInfo.MaximumConnectionRedirectionCount = 4;
                    exchangeConnInfo.OpenTimeout = 50000;
                    exchangeConnInfo.OperationTimeout = 50000;
                    // The runspace belongs to this method alone.
                    Runspace myRunSpace = RunspaceFactory.CreateRunspace(exchangeConnInfo);
                    PowerShell PowerShellInstance = null;
                    try
                    {
                        myRunSpace.Open();

                        //Create the powershell instance and add the command and set command parameters 
                        PowerShellInstance = PowerShell.Create();
                        //Create the Powershell command to get the mobile devices 
                        PSCommand psCommand = new PSCommand();

                        psCommand.AddCommand("Get-MobileDevice");
                        psCommand.AddParameter("-ResultSize", "unlimited");
                        PowerShellInstance.Commands = psCommand;
                        PowerShellInstance.Runspace = myRunSpace;
                        // Issues one Get-User call for every device returned, so N devices cost
                        // N+1 remote calls. A user with several devices is looked up and added
                        // once per device, and the duplicate rows are only removed later when the
                        // list is built.
                        Collection<PSObject> strPSOutput = PowerShellInstance.Invoke();
                        if (strPSOutput.Count > 0)
                        {
                            foreach (PSObject psObject in strPSOutput) // Loop through Output 
                            {
                                // Get-User is looked up by the device's UserDisplayName, and every
                                // object it returns becomes a row.
                                string userName = psObject.Properties["UserDisplayName"].Value.ToString();
                                Command getUserCmd = new Command("Get-User");
                                getUserCmd.Parameters.Add("Identity", userName);
                                Pipeline pipeline = myRunSpace.CreatePipeline();
                                pipeline.Commands.Add(getUserCmd);
                                Collection<PSObject> resultss = pipeline.Invoke();
                                if (resultss.Count > 0)
                                {
                                    foreach (PSObject psObjectt in resultss)
                                    {
                                        DataRow dr = MobileDeviceRecords.NewRow();
                                        dr["Display Name"] = psObjectt.Properties["DisplayName"].Value.ToString();
                                        // The e-mail column is filled from UserPrincipalName here,
                                        // not from the primary SMTP address that the group path
                                        // uses.
                                        dr["E-mail Address"] = psObjectt.Properties["UserPrincipalName"].Value.ToString();
                                        dr["Distinguished Name"] = psObjectt.Properties["DistinguishedName"].Value.ToString();
                                        dr["Alias"] = "";
                                        dr["Identity"] = psObjectt.Properties["Identity"].Value.ToString();
                                        dr["ObjectType"] = "";
                                        // Uses sessionIndex as it currently is, plus one, without
                                        // the save and restore done in WriteGroupUserstoDB.
                                        dr["Session Index"] = sessionIndex + 1;
                                        dr["Current Date"] = ConvertValueToDbtype(CurrentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).FullName);
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        MobileDeviceRecords.Rows.Add(dr);
                                        MobileDeviceRecords.AcceptChanges();

                                    }
                                }
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                    {
                        // Transport failures, such as a failure while opening the remote session,
                        // are logged separately from other errors. In both cases any rows
                        // collected before the failure are still written below.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here. The PowerShell instance is disposed in both cases.
                        if (myRunSpace != null)
                        {
                            myRunSpace.Close();
                            myRunSpace.Dispose();
                            myRunSpace = null;
                        }
                        if (PowerShellInstance != null)
                        {
                            PowerShellInstance.Dispose();
                        }
                        PowerShellInstance = null;
                    }

                    // The write and reload steps follow the same pattern as WriteGroupUserstoDB,
                    // targeting Cache_MobileDevices.
                    if (MobileDeviceRecords.Rows.Count > 0)
                    {
                        if (Connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection con = (SqlConnection)Connection;
                            try
                            {
                                // An already-open shared connection makes Open throw, and the
                                // empty catch lets that connection be reused.
                                con.Open();
                            }
                            catch { }

                            using (SqlBulkCopy bulkcopy = new SqlBulkCopy(con))
                            {
                                bulkcopy.BatchSize = 100;
                                bulkcopy.BulkCopyTimeout = 0;
                                bulkcopy.DestinationTableName = tableName;
                                bulkcopy.WriteToServer(MobileDeviceRecords);
                            }
                            // recordsTable is replaced only in this branch and its OleDb and
                            // SQLite counterparts. When no rows were collected it keeps its
                            // previous contents.
                            recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), con, "");
                        }
                        else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection con = (OleDbConnection)Connection;
                            try
                            {
                                con.Open();
                            }
                            catch { }
                            // Each row is inserted with its own command inside its own try, so a
                            // failing row does not stop the others.
                            foreach (DataRow dr in MobileDeviceRecords.Rows)
                            {
                                try
                                {
                                    StringBuilder str = new StringBuilder();

                                    str.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    str.Append("(");
                                    foreach (DataColumn dc in MobileDeviceRecords.Columns)
                                    {
                                        try
                                        {
                                            str.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    // Removes the last comma and keeps the space, giving
                                    // "...[Context Login] )".
                                    str.Remove(str.Length - 2, 1);
                                    str.Append(")");
                                    str.Append(" VALUES (");
                                    List<object> values = new List<object>();
                                    foreach (DataColumn dc in MobileDeviceRecords.Columns)
                                    {
                                        string strValue = dr[dc.ColumnName].ToString();
                                        values.Add(strValue == "" ? (object)DBNull.Value : strValue);
                                        str.Append("?, ");
                                    }
                                    str.Remove(str.Length - 2, 1);
                                    String query = str.Append(")").ToString();
                                    // Collapses "[[" and "]]", which would otherwise come from a
                                    // tableName that already carries brackets.
                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }
                                    OleDbCommand command = new OleDbCommand(query, con);
                                    foreach (object value in values)
                                    {
                                        command.Parameters.Add(new OleDbParameter("?", OleDbType.VarWChar) { Value = value });
                                    }
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            recordsTable = getRecordsFromMdb(tableName, con, "");
                        }

                        else
                        {

                            // Any connection that is neither SQL Server nor OleDb is cast to
                            // SQLiteConnection, and a cast failure is caught by the enclosing
                            // handler.
                            SQLiteConnection con = (SQLiteConnection)Connection;
                            try
                            {
                                con.Open();
                            }
                            catch { }
                            foreach (DataRow dr in MobileDeviceRecords.Rows)
                            {
                                try
                                {
                                    StringBuilder str = new StringBuilder();

                                    str.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    str.Append("(");
                                    foreach (DataColumn dc in MobileDeviceRecords.Columns)
                                    {
                                        try
                                        {
                                            str.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    str.Remove(str.Length - 2, 1);
                                    str.Append(")");
                                    str.Append(" VALUES (");
                                    List<object> values = new List<object>();
                                    foreach (DataColumn dc in MobileDeviceRecords.Columns)
                                    {
                                        string strValue = dr[dc.ColumnName].ToString();
                                        values.Add(strValue == "" ? (object)DBNull.Value : strValue);
                                        str.Append("?, ");
                                    }
                                    str.Remove(str.Length - 2, 1);
                                    String query = str.Append(")").ToString();
                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }
                                    SQLiteCommand command = new SQLiteCommand(query, con);
                                    foreach (object value in values)
                                    {
                                        // The unnamed parameters bind to the ? placeholders in the
                                        // order they are added, which is column order.
                                        command.Parameters.Add(new SQLiteParameter { Value = value });
                                    }
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            recordsTable = getRecordsFromSqlite(tableName, con, "");
                        }
                        dateCollectionTime = CurrentTime;

                        Dispatcher.Invoke((Action)(() =>
                        {
                            lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        }));

                    }
                    else
                    {
                        // The collection time and label are updated even when nothing was found,
                        // so the label shows that a query ran.
                        dateCollectionTime = CurrentTime;

                        Dispatcher.Invoke((Action)(() =>
                        {
                            lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        }));
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread. GenerateUserAttributeData fills recordsTable, and only a
        /// non-empty result is then passed to GetUsersForAttributes.
        /// </summary>
        private void backgroundworkerAttributes_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GenerateUserAttributeData();
            if (this.recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(this.recordsTable);
            }
        }

        private void backgroundworkerAttributes_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void backgroundworkerAttributes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the progress display once the attribute work ends, whether or not any rows
            // were found.
            HideProgressEx();
        }
    }
}
