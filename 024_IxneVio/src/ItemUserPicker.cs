/*
 * Collects user lists from an Exchange remote PowerShell runspace, caches them in a local database
 * table and shows them in the window's user list. WriteGroupUserstoDB and GetMobileDevicesUsers
 * each run a cmdlet and copy every returned object into a TempTable row. They then write those
 * rows to whatever database the shared Connection object turns out to be: bulk copy for SQL
 * Server, or one parameterized INSERT per row for OLE DB and SQLite. Each then replaces the shared
 * recordsTable with a fresh read of the cache table. GenerateUsersForMobileDevices, run by a
 * background worker, fetches only when recordsTable is empty, otherwise offers the cached rows,
 * and then fills lvwSelectedUsers. The fields recordsTable, tableName, sessionIndex and
 * dateCollectionTime are shared between these methods, and the control updates shown here go
 * through Dispatcher.Invoke because the methods can run on a background worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace IxneVio
{
    public partial class ItemUserPicker : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Lists the members of group grupName through the caller's runspace, which this method
        /// uses but does not open or close, and appends one row per member to the cache table named
        /// by the tableName field.
        /// </summary>
        private void WriteGroupUserstoDB(string grupName, string url, WSManConnectionInfo connInfo, Runspace runspace)
        {
            try
            {
                // sessionIndex is saved before CheckUsersinGroups and put back after it, so
                // whatever value that call leaves behind does not reach the rows below; each row
                // is stamped with the restored value plus one.
                int Sesssion_Index = sessionIndex;
                CheckUsersinGroups();
                sessionIndex = Sesssion_Index;

                // One timestamp serves the whole batch: every row gets the same Current Date, and
                // the same value later becomes dateCollectionTime.
                DateTime date_Generated = DateTime.Now;

                // Columns are added without a type, so each one is a string column. The order
                // matters because SqlBulkCopy with no column mappings matches destination columns
                // by position, and both INSERT paths list the columns in this same order, twelve
                // of them here.
                DataTable TempTable = new DataTable();
                TempTable.Columns.Add("Display Name");
                TempTable.Columns.Add("E-mail Address");
                TempTable.Columns.Add("Distinguished Name");
                TempTable.Columns.Add("Alias");
                TempTable.Columns.Add("Identity");
                TempTable.Columns.Add("ObjectType");
                TempTable.Columns.Add("Recipient Type");
                TempTable.Columns.Add("Created Date");
                TempTable.Columns.Add("Modified Date");
                TempTable.Columns.Add("Session Index");
                TempTable.Columns.Add("Current Date");
                TempTable.Columns.Add("Context Login");
                try
                {
                    // Members are requested with -ResultSize unlimited so the cmdlet's default
                    // result limit does not cut off large groups.
                    PowerShell ps1 = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    ps1.AddParameter("-Identity", grupName);
                    ps1.AddParameter("-ResultSize", "unlimited");
                    ps1.Runspace = runspace;
                    Collection<PSObject> results = ps1.Invoke();
                    // An empty result leaves TempTable without rows, and then nothing is written
                    // below.
                    if (results != null && results.Count > 0)
                    {
                        foreach (PSObject usr in results)
                        {
                            DataRow newRow = TempTable.NewRow();
                            newRow["Display Name"] = usr.Properties["DisplayName"].Value.ToString();
                            // A member whose primary SMTP address is empty falls back to its
                            // WindowsLiveId, so the E-mail Address column still gets a value for
                            // such recipients.
                            string usrEmail = usr.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(usrEmail))
                                newRow["E-mail Address"] = usrEmail;
                            else
                                newRow["E-mail Address"] = usr.Properties["WindowsLiveId"].Value.ToString();
                            newRow["Distinguished Name"] = usr.Properties["DistinguishedName"].Value.ToString();
                            newRow["Alias"] = usr.Properties["Alias"].Value.ToString();
                            newRow["Identity"] = usr.Properties["Identity"].Value.ToString();
                            // ObjectType holds the group name, so rows from different groups can
                            // be told apart once they share the cache table.
                            newRow["ObjectType"] = grupName;
                            // The OLE DB and SQLite paths below turn empty strings into DBNull, so
                            // this column is stored as NULL there.
                            newRow["Recipient Type"] = "";
                            // WhenCreated and WhenChanged are converted with the current culture,
                            // which only matters when the values arrive as text.
                            newRow["Created Date"] = Convert.ToDateTime(usr.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                            newRow["Modified Date"] = Convert.ToDateTime(usr.Properties["WhenChanged"].Value, CultureInfo.CurrentCulture);
                            newRow["Session Index"] = sessionIndex + 1;
                            // The timestamp is formatted as month/day/year with 24-hour time and
                            // the invariant culture, so the text does not depend on the machine's
                            // regional settings. It is then handed to ConvertValueToDbtype with
                            // the type name System.DateTime.
                            newRow["Current Date"] = ConvertValueToDbtype(date_Generated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            newRow["Context Login"] = (Environment.UserDomainName + "\\" + Environment.UserName);
                            TempTable.Rows.Add(newRow);
                            // AcceptChanges marks each new row as unchanged at once; TempTable
                            // only serves as the buffer for the writes below.
                            TempTable.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure part way through the member loop is logged and swallowed. Rows
                    // added before it stay in TempTable and are still written below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                }

                // When the group returned no rows, or the fetch failed before the first row,
                // nothing is written and dateCollectionTime keeps its earlier value.
                if (TempTable.Rows.Count > 0)
                {
                    // The provider is picked from the connection's ToString, which for these
                    // classes includes the full type name, so System.Data.SqlClient.SqlConnection
                    // lowercased contains sqlconnection. Anything matching neither of the first
                    // two checks is cast to SQLiteConnection, and a failed cast ends in the outer
                    // catch and is logged.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)Connection;
                        try
                        {
                            // Opening an already open connection throws, and that or any other
                            // open error is swallowed here. A connection that is still closed then
                            // fails at WriteToServer, and the outer handler logs it.
                            conn.Open();
                        }
                        catch
                        { }

                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                        {
                            // Rows go to the server in batches of 100, and a BulkCopyTimeout of 0
                            // lets the copy run with no time limit.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            // The destination is the tableName field as set before this call. The
                            // read-back below wraps it in the dbo schema and brackets, so a
                            // tableName of Cache_GroupUsers is read as [dbo].[Cache_GroupUsers].
                            bulkCopy.DestinationTableName = tableName;
                            bulkCopy.WriteToServer(TempTable);
                        }
                        // The shared recordsTable is refreshed from the database, not from
                        // TempTable, so what the window shows comes from the stored table.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), conn, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)Connection;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        { }
                        // OLE DB gets no bulk copy here. Each row becomes its own INSERT, and a
                        // row that fails is logged and skipped without stopping the rest.
                        foreach (DataRow dataRow in TempTable.Rows)
                        {
                            try
                            {
                                StringBuilder SQLQuery = new StringBuilder();
                                // The statement takes the form INSERT INTO [table] ([Display
                                // Name], [E-mail Address], ... ) VALUES (?, ?, ...). The brackets
                                // let column names that contain spaces and hyphens be used as
                                // identifiers.
                                SQLQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                SQLQuery.Append("(");
                                foreach (DataColumn column in TempTable.Columns)
                                {
                                    try
                                    {
                                        SQLQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                // Only the comma of the trailing ", " is removed, which leaves a
                                // space before the closing parenthesis: "[Context Login], " ends
                                // up as "[Context Login] )".
                                SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                SQLQuery.Append(")");
                                SQLQuery.Append(" VALUES (");
                                // OLE DB parameters are positional. Every placeholder is ? and
                                // values bind in the order they are added, so this loop must walk
                                // the columns in the same order as the column list above.
                                OleDbCommand insertCommand = new OleDbCommand();
                                foreach (DataColumn column in TempTable.Columns)
                                {
                                    string dataRecord = dataRow[column.ColumnName].ToString();

                                    // An empty cell becomes DBNull instead of an empty string.
                                    // Every other value is passed as the cell's text, which leaves
                                    // type conversion to the database.
                                    if (dataRecord == "")
                                        dataRecord = null;
                                    SQLQuery.Append("?, ");
                                    insertCommand.Parameters.AddWithValue("?", (object)dataRecord ?? DBNull.Value);
                                }
                                SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                SQLQuery.Append(")");
                                string Querystring = SQLQuery.ToString();
                                // Doubled brackets appear when tableName already carries brackets.
                                // A tableName of [Cache_X] first produces INSERT INTO [[Cache_X]],
                                // which these replacements reduce to [Cache_X].
                                if (Querystring.ToLower().Contains("[["))
                                    Querystring = Querystring.Replace("[[", "[");
                                if (Querystring.ToLower().Contains("]]"))
                                    Querystring = Querystring.Replace("]]", "]");
                                insertCommand.CommandText = Querystring;
                                insertCommand.Connection = conn;
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        recordsTable = getRecordsFromMdb(tableName, conn, "");
                    }
                    else
                    {
                        // Any connection that is neither SQL Server nor OLE DB is treated as
                        // SQLite; another type fails this cast and is logged by the outer catch.
                        SQLiteConnection conn = (SQLiteConnection)Connection;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        { }

                        // This is the same per-row INSERT as the OLE DB branch, but with named
                        // parameters in place of positional ones.
                        foreach (DataRow dataRow in TempTable.Rows)
                        {
                            try
                            {
                                StringBuilder SQLQuery = new StringBuilder();
                                SQLQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                SQLQuery.Append("(");
                                foreach (DataColumn column in TempTable.Columns)
                                {
                                    try
                                    {
                                        SQLQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                SQLQuery.Append(")");
                                SQLQuery.Append(" VALUES (");
                                SQLiteCommand insertCommand = new SQLiteCommand();
                                foreach (DataColumn column in TempTable.Columns)
                                {
                                    string dataRecord = dataRow[column.ColumnName].ToString();

                                    if (dataRecord == "")
                                        dataRecord = null;
                                    // Parameter names come from the running parameter count, so
                                    // the twelve columns get @p0 through @p11 in column order.
                                    // Each placeholder is bound by the value added right after it.
                                    string parameterName = string.Format("@p{0}", insertCommand.Parameters.Count);
                                    SQLQuery.Append(string.Format("{0}, ", parameterName));
                                    insertCommand.Parameters.AddWithValue(parameterName, (object)dataRecord ?? DBNull.Value);
                                }
                                SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                SQLQuery.Append(")");
                                string Querystring = SQLQuery.ToString();
                                if (Querystring.ToLower().Contains("[["))
                                    Querystring = Querystring.Replace("[[", "[");
                                if (Querystring.ToLower().Contains("]]"))
                                    Querystring = Querystring.Replace("]]", "]");
                                insertCommand.CommandText = Querystring;
                                insertCommand.Connection = conn;
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        // The SQLite read-back uses the bare tableName, as the OLE DB branch does.
                        recordsTable = getRecordsFromSqlite(tableName, conn, "");
                    }
                    // dateCollectionTime changes only when rows were written. The label update is
                    // marshalled to the window's thread because WPF controls can only be touched
                    // from the thread that owns them.
                    dateCollectionTime = date_Generated;

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }


        /// <summary>
        /// Get user details from cache_groupuser 
        /// </summary>
        private void GetUsersFromGroups(string queryText, ref DataTable recordsTable)
        {
            try
            {
                // The settings path has the form <log folder>\<settings
                // folder>\ServerSettings.XML, built from the folder getLogFOlder returns.
                string executionLocation = SPOnlineReporter.GetInventory.getLogFOlder();
                string settingsPath = string.Format(@"{0}\{1}\{2}.XML", executionLocation, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string connectionstr = string.Empty;
                SPOnlineReporter.DatabaseSettings connObject = new SPOnlineReporter.DatabaseSettings();
                string sqlhostname = string.Empty;
                string dbName = string.Empty;
                short authenTypeEncrypted = 0;
                short requireEncrypt = 0;
                // This local Connection hides the shared field. The read therefore uses the
                // connection built from the settings file and the tenant name, and leaves the
                // field untouched.
                object Connection = connObject.GetSqlServerSettingsFromXML(settingsPath, ref authenTypeEncrypted, ref connectionstr, ref sqlhostname, ref dbName, ref requireEncrypt, MailSuite.Support.Valuestore.TenantName);

                // This is the same type-name dispatch as in WriteGroupUserstoDB. The SQL Server
                // read names the table with the dbo schema, while the other two use the bracketed
                // name alone.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)Connection;
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", conn, queryText);
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection conn = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", conn, queryText);
                }
                else
                {
                    SQLiteConnection conn = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite("[Cache_GroupUsers]", conn, queryText);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the caller's table keeps what it held before, because
                // the assignment is the last step of each branch.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        #region Mobile Devices

        /// <summary>
        /// This runs on the worker thread, which is why every control change in
        /// GenerateUsersForMobileDevices goes through Dispatcher.Invoke.
        /// </summary>
        private void backgroundworkerMobile_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUsersForMobileDevices();
        }
        private void backgroundworkerMobile_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// RunWorkerCompleted is raised after DoWork returns, even when DoWork ended in an
        /// exception, so the progress display is hidden in every outcome.
        /// </summary>
        private void backgroundworkerMobile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

        /// <summary>
        /// Fills lvwSelectedUsers with the owners of mobile devices. When recordsTable is empty,
        /// the data is fetched and cached first. When it already holds rows, the user is asked
        /// whether to use them; answering No clears the table and calls this method again, and that
        /// nested call takes the fetch path because the table is now empty.
        /// </summary>
        private void GenerateUsersForMobileDevices()
        {
            try
            {
                // An empty recordsTable means no cached data is loaded yet, so the progress bar
                // switches to indeterminate mode while the remote fetch runs.
                if (recordsTable.Rows.Count == 0)
                {
                    // Progress Bar 
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblProgress.Visibility = Visibility.Collapsed;
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = "Loading mobile device access...";
                    }));

                    // The plain-text Password is copied into a SecureString one character at a
                    // time because PSCredential takes its password in that form.
                    SecureString securestring = new SecureString();
                    foreach (char c in Password.ToCharArray())
                    {
                        securestring.AppendChar(c);
                    }
                    PSCredential credentials = new PSCredential(UserName, securestring);
                    var host = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);

                    string url = "https://outlook.office365.com/powershell-liveid/";
                    // GetMobileDevicesUsers builds and opens its own runspace from UserName and
                    // Password. The flag is set afterwards, even when the fetch returned nothing,
                    // so freshly fetched data skips the cache prompt below.
                    GetMobileDevicesUsers(UserName, Password, url, host);
                    RefreshMobileDeviceUsers = true;
                }
                // A false flag here means recordsTable already held rows before this call, so the
                // user chooses between the cached rows and a new fetch.
                if (RefreshMobileDeviceUsers == false)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Clearing the rows sends the nested call down the fetch branch; after it
                        // returns, this call carries on with the refreshed recordsTable.
                        recordsTable.Clear();
                        GenerateUsersForMobileDevices();
                    }
                    else
                        RefreshMobileDeviceUsers = true;
                }

                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> adduser = new List<string>();
                    // An owner with several devices gets several rows, because the fetch adds one
                    // row per device's owner. The adduser list keeps only the first row per e-mail
                    // address, so each person is listed once.
                    foreach (DataRow record in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            // Fields are read by position: 0 and 1 match Display Name and E-mail
                            // Address in the order GetMobileDevicesUsers writes them. The other
                            // list fields stay blank.
                            string lstName = record[0].ToString();
                            string lstEmailAddr = record[1].ToString();
                            string lstDistName = "";
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            if (!adduser.Contains(lstEmailAddr))
                            {
                                adduser.Add(lstEmailAddr);
                                // Each ListviewCol is created on the window's thread. Invoke waits
                                // for it to finish, so Listviewcollection is complete once the
                                // loop ends.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol Lvc = new ListviewCol()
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
                                    Listviewcollection.Add(Lvc);
                                }));

                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // ItemsSource receives the list sorted by display name. OrderBy is
                        // deferred, so the sort runs when the list view enumerates it.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    }));

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // lblProgress counts the selections kept in UserCollection, while
                        // lblstatus counts the rows now shown in the list.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    // An empty table after the fetch attempt, whether there were no devices or the
                    // connection failed, shows the no-object label instead of the list.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }
        /// <summary>
        /// Runs Get-MobileDevice with -ResultSize unlimited and looks up each device's owner with
        /// Get-User. It writes one row per returned user to Cache_MobileDevices. It also sets the
        /// shared tableName field to that table, and the field keeps that value for any later code
        /// that reads it.
        /// </summary>
        private void GetMobileDevicesUsers(string UserName, string Password, string url, WSManConnectionInfo connInfo)
        {
            try
            {
                DateTime date_Generated = DateTime.Now;
                tableName = "Cache_MobileDevices";
                // These are nine string columns, in the order that SQL Server bulk copy matches by
                // position against Cache_MobileDevices.
                DataTable TempTable = new DataTable();
                TempTable.Columns.Add("Display Name");
                TempTable.Columns.Add("E-mail Address");
                TempTable.Columns.Add("Distinguished Name");
                TempTable.Columns.Add("Alias");
                TempTable.Columns.Add("Identity");
                TempTable.Columns.Add("ObjectType");
                TempTable.Columns.Add("Session Index");
                TempTable.Columns.Add("Current Date");
                TempTable.Columns.Add("Context Login");
                try
                {
                    SecureString securestring = new SecureString();
                    foreach (char c in Password.ToCharArray())
                    {
                        securestring.AppendChar(c);
                    }
                    PSCredential credentials = new PSCredential(UserName, securestring);
                    // The remote session uses Basic authentication and follows at most 4
                    // connection redirections. It allows 50000 ms, that is 50 seconds, both to
                    // open the connection and to run an operation.
                    WSManConnectionInfo Ex365onlineinfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                    Ex365onlineinfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // When getproxy returns true, the session uses the proxy settings configured
                    // for Internet Explorer.
                    if (getproxy())
                        Ex365onlineinfo.ProxyAccessType = ProxyAccessType.IEConfig;
                    Ex365onlineinfo.MaximumConnectionRedirectionCount = 4;
                    Ex365onlineinfo.OpenTimeout = 50000;
                    Ex365onlineinfo.OperationTimeout = 50000;
                    Runspace Ex365Runspace = RunspaceFactory.CreateRunspace(Ex365onlineinfo);
                    PowerShell ps = null;
                    try
                    {
                        // A failure to open the runspace, such as a transport error, is caught by
                        // the handlers below and logged, and the finally block still releases the
                        // runspace.
                        Ex365Runspace.Open();
                        ps = PowerShell.Create();
                        PSCommand command = new PSCommand();
                        command.AddCommand("Get-MobileDevice");
                        command.AddParameter("-ResultSize", "unlimited");
                        ps.Commands = command;
                        ps.Runspace = Ex365Runspace;
                        Collection<PSObject> results = ps.Invoke();
                        if (results.Count > 0)
                        {
                            foreach (PSObject item in results)
                            {
                                // Each device is matched to its owner by passing the device's
                                // UserDisplayName to Get-User as the identity, and every object
                                // Get-User returns becomes a row.
                                string displayName = item.Properties["UserDisplayName"].Value.ToString();
                                Command cmd = new Command("Get-User");
                                cmd.Parameters.Add("Identity", displayName);
                                // Get-User runs in a new pipeline on the same open runspace, so no
                                // extra connection is made per device.
                                Pipeline pipe = Ex365Runspace.CreatePipeline();
                                pipe.Commands.Add(cmd);
                                Collection<PSObject> user = pipe.Invoke();
                                if (user.Count > 0)
                                {
                                    foreach (PSObject mUser in user)
                                    {
                                        DataRow newRow = TempTable.NewRow();
                                        newRow["Display Name"] = mUser.Properties["DisplayName"].Value.ToString();
                                        // E-mail Address gets the UserPrincipalName here rather
                                        // than an SMTP address. This is the value
                                        // GenerateUsersForMobileDevices removes duplicates by.
                                        newRow["E-mail Address"] = mUser.Properties["UserPrincipalName"].Value.ToString();
                                        newRow["Distinguished Name"] = mUser.Properties["DistinguishedName"].Value.ToString();
                                        newRow["Alias"] = "";
                                        newRow["Identity"] = mUser.Properties["Identity"].Value.ToString();
                                        newRow["ObjectType"] = "";
                                        newRow["Session Index"] = sessionIndex + 1;
                                        newRow["Current Date"] = ConvertValueToDbtype(date_Generated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                                        newRow["Context Login"] = (Environment.UserDomainName + "\\" + Environment.UserName);
                                        TempTable.Rows.Add(newRow);
                                        TempTable.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                    catch (PSRemotingTransportException ptEx)
                    { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", ptEx.Message); }
                    catch (Exception ex)
                    {
                        // An exception part way through the device loop ends the whole fetch. Rows
                        // collected so far remain in TempTable and are still written below.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (Ex365Runspace != null)
                        {
                            Ex365Runspace.Close();
                            Ex365Runspace.Dispose();
                            Ex365Runspace = null;
                        }
                        if (ps != null)
                            ps.Dispose();
                        ps = null;
                    }

                    // Unlike WriteGroupUserstoDB, this method updates the collection time and its
                    // label even when no rows came back.
                    if (TempTable.Rows.Count > 0)
                    {
                        // This is the same three-way write as WriteGroupUserstoDB: bulk copy for
                        // SQL Server, and one INSERT per row for OLE DB and for SQLite.
                        if (Connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection conn = (SqlConnection)Connection;
                            try
                            {
                                conn.Open();
                            }
                            catch
                            { }
                            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                            {
                                bulkCopy.BatchSize = 100;
                                bulkCopy.BulkCopyTimeout = 0;
                                bulkCopy.DestinationTableName = tableName;
                                // No earlier rows in the cache table are removed here; new rows
                                // are added beside them, marked with Session Index sessionIndex +
                                // 1.
                                bulkCopy.WriteToServer(TempTable);
                            }
                            recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), conn, "");
                        }
                        else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection conn = (OleDbConnection)Connection;
                            try
                            {
                                conn.Open();
                            }
                            catch
                            { }
                            foreach (DataRow dataRow in TempTable.Rows)
                            {
                                try
                                {
                                    StringBuilder SQLQuery = new StringBuilder();
                                    SQLQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    SQLQuery.Append("(");
                                    foreach (DataColumn column in TempTable.Columns)
                                    {
                                        try
                                        {
                                            SQLQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    // Only the comma of the trailing ", " is removed, so the
                                    // column list closes as "[Context Login] )".
                                    SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                    SQLQuery.Append(")");
                                    SQLQuery.Append(" VALUES (");
                                    OleDbCommand insertCommand = new OleDbCommand();
                                    foreach (DataColumn column in TempTable.Columns)
                                    {
                                        string dataRecord = dataRow[column.ColumnName].ToString();

                                        if (dataRecord == "")
                                            dataRecord = null;
                                        SQLQuery.Append("?, ");
                                        // Values bind by position, so they are added in the same
                                        // column order used for the column list above.
                                        insertCommand.Parameters.AddWithValue("?", (object)dataRecord ?? DBNull.Value);
                                    }
                                    SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                    SQLQuery.Append(")");
                                    string Querystring = SQLQuery.ToString();
                                    if (Querystring.ToLower().Contains("[["))
                                        Querystring = Querystring.Replace("[[", "[");
                                    if (Querystring.ToLower().Contains("]]"))
                                        Querystring = Querystring.Replace("]]", "]");
                                    insertCommand.CommandText = Querystring;
                                    insertCommand.Connection = conn;
                                    insertCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            recordsTable = getRecordsFromMdb(tableName, conn, "");
                        }
                        else
                        {
                            SQLiteConnection conn = (SQLiteConnection)Connection;
                            try
                            {
                                conn.Open();
                            }
                            catch
                            { }

                            foreach (DataRow dataRow in TempTable.Rows)
                            {
                                try
                                {
                                    StringBuilder SQLQuery = new StringBuilder();
                                    SQLQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    SQLQuery.Append("(");
                                    foreach (DataColumn column in TempTable.Columns)
                                    {
                                        try
                                        {
                                            SQLQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                    SQLQuery.Append(")");
                                    SQLQuery.Append(" VALUES (");
                                    SQLiteCommand insertCommand = new SQLiteCommand();
                                    foreach (DataColumn column in TempTable.Columns)
                                    {
                                        string dataRecord = dataRow[column.ColumnName].ToString();

                                        if (dataRecord == "")
                                            dataRecord = null;
                                        // The nine columns get @p0 through @p8, and each is bound
                                        // right after its placeholder is written.
                                        string parameterName = string.Format("@p{0}", insertCommand.Parameters.Count);
                                        SQLQuery.Append(string.Format("{0}, ", parameterName));
                                        insertCommand.Parameters.AddWithValue(parameterName, (object)dataRecord ?? DBNull.Value);
                                    }
                                    SQLQuery.Remove(SQLQuery.Length - 2, 1);
                                    SQLQuery.Append(")");
                                    string Querystring = SQLQuery.ToString();
                                    if (Querystring.ToLower().Contains("[["))
                                        Querystring = Querystring.Replace("[[", "[");
                                    if (Querystring.ToLower().Contains("]]"))
                                        Querystring = Querystring.Replace("]]", "]");
                                    insertCommand.CommandText = Querystring;
                                    insertCommand.Connection = conn;
                                    insertCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            recordsTable = getRecordsFromSqlite(tableName, conn, "");
                        }
                        // The label shows the batch timestamp taken at the start of the call, not
                        // the time the writes finished.
                        dateCollectionTime = date_Generated;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        }));
                    }
                    else
                    {
                        dateCollectionTime = date_Generated;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblDataCollectionTime.Content = dateCollectionTime.ToString();
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // This catches failures while building the connection details and during the
                    // database writes, which lie outside the runspace's own try block.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
            }
        }

        #endregion

        #region Background worker Attributes
        /// <summary>
        /// GenerateUserAttributeData runs first. GetUsersForAttributes is called with the shared
        /// recordsTable only when that table holds rows afterwards, so the order of these two calls
        /// matters.
        /// </summary>
        private void backgroundworkerAttributes_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUserAttributeData();

            if (recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(recordsTable);
            }
        }
        private void backgroundworkerAttributes_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Hides the progress display once the attribute work has finished, whatever its outcome.
        /// </summary>
        private void backgroundworkerAttributes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }
        #endregion

    }
}
