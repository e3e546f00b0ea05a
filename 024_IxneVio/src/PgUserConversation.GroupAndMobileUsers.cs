/*
 * Collects distribution group members and mobile device owners from a remote Exchange PowerShell
 * session, caches them in a database table and reads the cache back into the shared recordsTable
 * field. The database is whichever connection the page's Connection field holds: SQL Server, OLE
 * DB or SQLite. WriteGroupUserstoDB writes group members into the table named by tableName, and
 * GetUsersFromGroups reads them back from Cache_GroupUsers with a filter. On a BackgroundWorker
 * thread, GenerateUsersForMobileDevices calls GetMobileDevicesUsers only when recordsTable is
 * empty, then turns the cached rows into de-duplicated list view items. The methods share the page
 * fields Connection, tableName, recordsTable, sessionIndex and dateCollectionTime, so tableName
 * must name the target before a write and recordsTable holds whatever the last reader produced.
 * The worker-thread code reaches UI controls through Dispatcher.Invoke.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Globalization;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Http;
using ZalvaVik;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks.Dataflow;
using MailSuite.Support.Uc_dbconnection;
using SPOnlineReporter;
using Pelvera.ReportServices;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using Microsoft.Graph;
using Pelvera.Office.Application.WindowsManagement;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for PgUserConversation.xaml
    /// </summary>
    public partial class PgUserConversation : System.Windows.Controls.Page
    {
        #region Methods

        #region WriteGroupUserstoDB

        /// <summary>
        /// Lists the members of group grupName through the already opened runspace and appends one
        /// row per member to the table named by the tableName field. The url and connInfo arguments
        /// are not read here. Any failure is logged, never thrown, so callers cannot tell a failed
        /// write from an empty group.
        /// </summary>
        private void WriteGroupUserstoDB(string grupName, string url, WSManConnectionInfo connInfo, Runspace runspace)
        {
            try
            {
                // Keeps sessionIndex as it is on entry and puts it back after CheckUsersinGroups,
                // so the rows below are stamped from the entry value whatever that call leaves in
                // the field.
                int sessionIndexvalue = sessionIndex;
                CheckUsersinGroups();
                sessionIndex = sessionIndexvalue;
                // One timestamp is taken for the whole batch, so every row gets the same Current
                // Date and dateCollectionTime matches it.
                DateTime dateCollected = DateTime.Now;
                // The column order matters to SqlBulkCopy. With no ColumnMappings it maps by
                // ordinal, so the destination table must list these twelve columns in this order.
                System.Data.DataTable groupUsersTable = new System.Data.DataTable();
                groupUsersTable.Columns.Add("Display Name");
                groupUsersTable.Columns.Add("E-mail Address");
                groupUsersTable.Columns.Add("Distinguished Name");
                groupUsersTable.Columns.Add("Alias");
                groupUsersTable.Columns.Add("Identity");
                groupUsersTable.Columns.Add("ObjectType");
                groupUsersTable.Columns.Add("Recipient Type");
                groupUsersTable.Columns.Add("Created Date");
                groupUsersTable.Columns.Add("Modified Date");
                groupUsersTable.Columns.Add("Session Index");
                groupUsersTable.Columns.Add("Current Date");
                groupUsersTable.Columns.Add("Context Login");

                // This inner try keeps PowerShell or property failures from skipping the database
                // write: rows added before the error are still saved below.
                try
                {
                    System.Management.Automation.PowerShell powerShellInstance = System.Management.Automation.PowerShell.Create();
                    powerShellInstance.AddCommand("Get-DistributionGroupMember");
                    powerShellInstance.AddParameter("-Identity", grupName);
                    powerShellInstance.Runspace = runspace;
                    // Invoke runs Get-DistributionGroupMember synchronously on the remote runspace
                    // and returns one PSObject per member.
                    System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> results = powerShellInstance.Invoke();
                    if ((results != null) && (results.Count > 0))
                    {
                        foreach (PSObject outputItem in results)
                        {
                            System.Data.DataRow emailRow = groupUsersTable.NewRow();
                            // If a member lacks one of these properties, the indexer yields null
                            // and the cast then fails. That throws, leaves the rest of the results
                            // unread, and lands in the catch below.
                            emailRow["Display Name"] = ((PSMemberInfo)outputItem.Properties["DisplayName"]).Value.ToString();
                            emailRow["E-mail Address"] = ((PSMemberInfo)outputItem.Properties["primarysmtpaddress"]).Value.ToString();
                            emailRow["Distinguished Name"] = ((PSMemberInfo)outputItem.Properties["DistinguishedName"]).Value.ToString();
                            emailRow["Alias"] = ((PSMemberInfo)outputItem.Properties["Alias"]).Value.ToString();
                            emailRow["Identity"] = ((PSMemberInfo)outputItem.Properties["Identity"]).Value.ToString();
                            // ObjectType carries the group name, so rows from several groups in
                            // one table can be told apart by group.
                            emailRow["ObjectType"] = grupName;
                            // Recipient Type is left blank. The row-by-row OLE DB and SQLite paths
                            // turn that blank into NULL, while the bulk copy path sends the empty
                            // string as it is.
                            emailRow["Recipient Type"] = "";
                            emailRow["Created Date"] = Convert.ToDateTime(((PSMemberInfo)outputItem.Properties["WhenCreated"]).Value, CultureInfo.CurrentCulture);
                            emailRow["Modified Date"] = Convert.ToDateTime(((PSMemberInfo)outputItem.Properties["WhenChanged"]).Value, CultureInfo.CurrentCulture);
                            // Rows are stamped with the next session number. For example,
                            // sessionIndex 4 gives Session Index 5 on every row of this batch.
                            emailRow["Session Index"] = sessionIndex + 1;
                            // The date is first formatted in a fixed month/day/year pattern with
                            // the invariant culture, so ConvertValueToDbtype receives the same
                            // text shape whatever the machine's regional settings are.
                            emailRow["Current Date"] = ConvertValueToDbtype(dateCollected.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            emailRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            groupUsersTable.Rows.Add(emailRow);
                            // AcceptChanges after each row marks it unchanged.
                            // SqlBulkCopy.WriteToServer(DataTable) still copies every row
                            // regardless of that state.
                            groupUsersTable.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                }

                // Nothing is written and dateCollectionTime is left untouched when the query
                // yielded no rows or failed before the first row.
                if (groupUsersTable.Rows.Count > 0)
                {
                    // The provider is picked by the lowercased type name of the connection. For
                    // example, "System.Data.SqlClient.SqlConnection" contains "sqlconnection",
                    // while "System.Data.SQLite.SQLiteConnection" does not, because "sqlite"
                    // breaks that substring. So SQLite falls through to its own branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection Conn = (SqlConnection)Connection;
                        // Open throws on a connection that is already open. Swallowing the error
                        // lets this run whether the shared connection was left open or closed.
                        try { Conn.Open(); }
                        catch { }
                        using (SqlBulkCopy copy = new SqlBulkCopy(Conn))
                        {

                            // A BatchSize of 100 sends rows to the server in groups of 100, so a
                            // 250-member group goes as three batches of 100, 100 and 50.
                            copy.BatchSize = 100; // instead of setting this because of having having over 1000 columns wew used 100 as the value.
                            // A BulkCopyTimeout of zero means SqlBulkCopy waits without limit for
                            // the copy to finish.
                            copy.BulkCopyTimeout = 0; // unlimited bcp time
                            copy.DestinationTableName = tableName;
                            copy.WriteToServer(groupUsersTable);
                        }

                        // Records count table
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), Conn, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection Conn = (OleDbConnection)Connection;
                        try { Conn.Open(); }
                        catch { }

                        // copy records 
                        foreach (DataRow drItem in groupUsersTable.Rows)
                        {
                            // Each row is inserted in its own try, so one failing insert is logged
                            // and the remaining rows still go in.
                            try
                            {
                                // insert query
                                StringBuilder insertQuery = new StringBuilder();
                                // Every identifier is wrapped in square brackets, which lets
                                // column names with spaces such as "Display Name" be used in the
                                // statement.
                                insertQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                insertQuery.Append("(");
                                foreach (DataColumn dc in groupUsersTable.Columns)
                                {
                                    try
                                    {
                                        insertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                // Removes only the comma of the trailing ", ", leaving a space.
                                // For example "([Alias], " becomes "([Alias] " and then "([Alias]
                                // )".
                                insertQuery.Remove(insertQuery.Length - 2, 1);
                                insertQuery.Append(")");

                                insertQuery.Append(" VALUES (");
                                OleDbCommand insertCmd = new OleDbCommand();
                                foreach (DataColumn dc in groupUsersTable.Columns)
                                {
                                    // Every value goes in as its string form, so the database has
                                    // to convert dates and the session number from text.
                                    string data = drItem[dc.ColumnName].ToString();
                                    if (data == "") data = null;    // fix to insert null if it is blank

                                    // OLE DB binds parameters by position, not by name: the "@pN"
                                    // names are labels only, and parameters must be added in the
                                    // same order as the column list.
                                    insertQuery.Append("?, ");
                                    insertCmd.Parameters.AddWithValue("@p" + insertCmd.Parameters.Count, (object)data ?? DBNull.Value);
                                }
                                insertQuery.Remove(insertQuery.Length - 2, 1);
                                insertQuery.Append(")");

                                string query = insertQuery.ToString();

                                // Collapses doubled brackets. If tableName already holds
                                // "[Cache_X]", the statement starts "INSERT INTO [[Cache_X]]" and
                                // this turns it into "[Cache_X]". The replacements also affect any
                                // column name with brackets of its own.
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }

                                insertCmd.CommandText = query;
                                insertCmd.Connection = Conn;
                                insertCmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }

                        // Records count table
                        recordsTable = getRecordsFromMdb(tableName, Conn, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                    {
                        SQLiteConnection Conn = (SQLiteConnection)Connection;
                        try { Conn.Open(); }
                        catch { }

                        // copy records 
                        foreach (DataRow drItem in groupUsersTable.Rows)
                        {
                            try
                            {
                                // insert query
                                StringBuilder insertQuery = new StringBuilder();
                                // The SQLite branch builds the same statement as the OLE DB
                                // branch, except for the value placeholders below.
                                insertQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                insertQuery.Append("(");
                                foreach (DataColumn dc in groupUsersTable.Columns)
                                {
                                    try
                                    {
                                        insertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                insertQuery.Remove(insertQuery.Length - 2, 1);
                                insertQuery.Append(")");

                                insertQuery.Append(" VALUES (");
                                SQLiteCommand insertCmd = new SQLiteCommand();
                                foreach (DataColumn dc in groupUsersTable.Columns)
                                {
                                    string data = drItem[dc.ColumnName].ToString();
                                    if (data == "") data = null;    // fix to insert null if it is blank

                                    // Unlike OLE DB, SQLite binds by name, so each placeholder and
                                    // its parameter share the name "@p" plus a running count: the
                                    // twelve columns give @p0 through @p11.
                                    string paramName = "@p" + insertCmd.Parameters.Count;
                                    insertQuery.Append(paramName + ", ");
                                    insertCmd.Parameters.AddWithValue(paramName, (object)data ?? DBNull.Value);
                                }
                                insertQuery.Remove(insertQuery.Length - 2, 1);
                                insertQuery.Append(")");

                                string query = insertQuery.ToString();

                                // Same bracket collapsing as in the OLE DB branch, for a tableName
                                // that already carries its own brackets.
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }

                                insertCmd.CommandText = query;
                                insertCmd.Connection = Conn;
                                insertCmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }

                        // The SQLite result also becomes the new recordsTable, holding every row
                        // in the table.
                        recordsTable = getRecordsFromSQLite(tableName, Conn, "");
                    }
                    // dateCollectionTime is updated only after rows were present to write; if no
                    // branch matched the connection type it is still set even though nothing was
                    // stored.
                    dateCollectionTime = dateCollected;//DB Save Time
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }

        #endregion WriteGroupUserstoDB

        #region GetUsersFromGroups

        /// <summary>
        /// Loads cached group members from Cache_GroupUsers into the caller's table, filtered by
        /// queryText. The parameter named recordsTable hides the field of that name here, so the
        /// result goes to whatever variable the caller passed by ref. If no branch matches, or on
        /// any error, that variable keeps its old value.
        /// </summary>
        private void GetUsersFromGroups(string queryText, ref DataTable recordsTable)
        {
            try
            {
                // get cache database
                string logPath = GetInventory.getLogFOlder();
                // The settings file is ServerSettings.XML inside a fixed subfolder of the folder
                // returned by getLogFOlder.
                string settingsXmlFilePath = string.Format("{0}\\{1}\\{2}.XML", logPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string dbFilePath = string.Empty;

                DatabaseSettings ObjGetData = new DatabaseSettings();
                string DBname = string.Empty;
                string uid = string.Empty;
                short dbtype = 0;
                short dbauth = 0;
                // GetSqlServerSettingsFromXML builds the connection from the settings file for the
                // current tenant and also fills the ref values. This local named Connection hides
                // the page field, so the cache is read through a connection of its own.
                var Connection = ObjGetData.GetSqlServerSettingsFromXML(settingsXmlFilePath, ref dbtype, ref dbFilePath, ref DBname, ref uid, ref dbauth, MailSuite.Support.Valuestore.TenantName);

                // The same type-name test as in the write paths picks the provider-specific
                // reader.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection Conn = (SqlConnection)Connection;
                    // SQL Server is given a schema-qualified, bracketed name, while OLE DB and
                    // SQLite get the bracketed name alone.
                    recordsTable = getRecordsFromSql("[dbo].[Cache_GroupUsers]", Conn, queryText);
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection Conn = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb("[Cache_GroupUsers]", Conn, queryText);
                }
                else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection Conn = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSQLite("[Cache_GroupUsers]", Conn, queryText);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }
        #endregion GetUsersFromGroups

        #region backgroundworkerMobile_DoWork
        /// <summary>
        /// BackgroundWorker raises DoWork on a thread-pool thread, which is why the work it starts
        /// goes through Dispatcher.Invoke for every control it changes.
        /// </summary>
        private void backgroundworkerMobile_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUsersForMobileDevices();
        }
        #endregion

        #region backgroundworkerMobile_ProcessChanged
        private void backgroundworkerMobile_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        #endregion

        #region backgroundworkerMobile_RunWorkerCompleted
        /// <summary>
        /// Clears the progress display once the mobile device work has ended, whether it finished
        /// normally or its errors were logged.
        /// </summary>
        private void backgroundworkerMobile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }
        #endregion

        /// <summary>
        /// Fills lvwSelectedConversation with the owners of mobile devices. It fetches and caches
        /// them first only when recordsTable has no rows; otherwise the rows already held are shown
        /// again without a remote call.
        /// </summary>
        private void GenerateUsersForMobileDevices()
        {
            try
            {
                // An empty recordsTable is the signal to go to the server. Any rows left by an
                // earlier reader, whatever table they came from, skip the fetch.
                if (recordsTable.Rows.Count == 0)
                {
                    // Dispatcher.Invoke runs the block on the UI thread and waits for it, so the
                    // progress bar is visible before the remote work starts.
                    this.Dispatcher.Invoke(() =>
                    {
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblProgress.Visibility = Visibility.Visible;
                        lblProgress.Content = "Loading mobile device access...";
                    });
                    // Password is copied into a SecureString one character at a time, because
                    // PSCredential takes the password in that form.
                    SecureString Sepwd = new SecureString();
                    string pass = Password;
                    foreach (char c in pass)
                    {
                        Sepwd.AppendChar(c);
                    }
                    PSCredential Credential = new PSCredential(UserName, Sepwd);
                    WSManConnectionInfo connInfo;

                    connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credential);
                    DateTime dateCollected = DateTime.Now;
                    var url = "https://outlook.office365.com/powershell-liveid/";
                    // GetMobileDevicesUsers builds its own connection info from UserName and
                    // Password and refreshes recordsTable itself, so it ignores the connInfo built
                    // here.
                    GetMobileDevicesUsers(UserName, Password, url, connInfo);
                    // Set after the fetch returns, even when the fetch logged an error and stored
                    // nothing.
                    RefreshMobileDeviceUsers = true;
                }

                // Checked again because the fetch may have filled recordsTable; if the fetch
                // failed or found nothing, the table stays empty and the "no objects" label is
                // shown instead.
                if (recordsTable.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                    List<string> Listcheck = new List<string>();
                    foreach (DataRow dr in recordsTable.Rows)
                    {
                        try
                        {
                            // Only the first two columns are read, by position, which in the cache
                            // tables are Display Name and E-mail Address. The other list fields
                            // are blank, the check box starts unticked and MBColor is "No".
                            bool lstItem = false;
                            string lstName = dr[0].ToString();
                            string lstEmailAddr = dr[1].ToString();
                            string lstDistName = "";
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            // Duplicates are removed by display name, and the first row for a name
                            // wins. For example, a user who owns three devices has three cached
                            // rows but appears once in the list.
                            if (!Listcheck.Contains(lstName))
                            {
                                Listcheck.Add(lstName);
                                // ListviewCol objects are created on the UI thread, one Invoke per
                                // new name, and collected in a list that is only read once the
                                // loop is over.
                                this.Dispatcher.Invoke(() =>
                                {
                                    ListviewCol col = new ListviewCol()
                                    {
                                        Tag = lstName,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor
                                    };
                                    Listviewcollection.Add(col);
                                });

                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged and the loop moves on to the next
                            // row.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        // The lambda parameter named UserName is each ListviewCol, not the page's
                        // UserName property. OrderBy yields a sequence sorted by display name that
                        // the list view reads.
                        lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);
                        ChkSelectAll.IsEnabled = true;
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    });
                }

                // This runs in both branches, hiding the progress display and reporting how many
                // items the list view now holds.
                this.Dispatcher.Invoke(() =>
                {
                    lblProgress.Visibility = Visibility.Collapsed;
                    Userprogrssbar.Visibility = Visibility.Collapsed;
                    lblUserCount.Visibility = Visibility.Visible;
                    lblUserCount.Content = string.Format("{0} user(s) found.", lvwSelectedConversation.Items.Count);
                });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }

        #region GetMobileDevicesUsers
        /// <summary>
        /// Opens its own remote session with basic authentication, lists every mobile device, and
        /// looks up each device's owner with Get-User. It writes one row per returned user into
        /// Cache_MobileDevices and then reloads recordsTable from that table. The connInfo argument
        /// is not used; the session is built from UserName and Password.
        /// </summary>
        private void GetMobileDevicesUsers(string UserName, string Password, string url, WSManConnectionInfo connInfo)
        {
            try
            {
                DateTime dateCollected = DateTime.Now;
                // tableName is a shared page field, so after this call any later write that relies
                // on tableName also targets Cache_MobileDevices until it is set again.
                tableName = "Cache_MobileDevices";

                // Nine columns, without the Recipient Type and date columns of the group table, so
                // the destination table must take these columns in this order for the ordinal bulk
                // copy.
                DataTable rcordTable = new DataTable();
                rcordTable.Columns.Add("Display Name");
                rcordTable.Columns.Add("E-mail Address");
                rcordTable.Columns.Add("Distinguished Name");
                rcordTable.Columns.Add("Alias");
                rcordTable.Columns.Add("Identity");
                rcordTable.Columns.Add("ObjectType");
                rcordTable.Columns.Add("Session Index");
                rcordTable.Columns.Add("Current Date");
                rcordTable.Columns.Add("Context Login");

                try
                {
                    SecureString Sepwd = new SecureString();
                    foreach (char c in Password)
                    {
                        Sepwd.AppendChar(c);
                    }
                    PSCredential Credential = new PSCredential(UserName, Sepwd);

                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credential);
                    // Basic authentication sends the credential to the endpoint as given. If
                    // getproxy() returns true, the session also goes through the system Internet
                    // Explorer proxy settings.
                    connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                    if (getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    // Allows up to four HTTP redirects. OpenTimeout and OperationTimeout are in
                    // milliseconds, so opening the session and each operation may take up to 50
                    // seconds.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;
                    Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);

                    PowerShell powerShell = null;
                    try
                    {
                        runspace.Open();
                        powerShell = PowerShell.Create();
                        PSCommand dCmdlet = new PSCommand();
                        dCmdlet.AddCommand("Get-MobileDevice");
                        powerShell.Commands = dCmdlet;
                        powerShell.Runspace = runspace;
                        // Get-MobileDevice runs once for the whole tenant, and each device it
                        // returns then costs one Get-User round trip below.
                        Collection<PSObject> results = powerShell.Invoke();
                        if (results.Count > 0)
                        {
                            foreach (PSObject outputItem in results)
                            {
                                // The device's UserDisplayName serves as the Identity for
                                // Get-User. If the name matches no user, no row is added for that
                                // device.
                                string MobileDeviceOwner = ((PSMemberInfo)outputItem.Properties["UserDisplayName"]).Value.ToString();

                                // EmailAddress
                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", MobileDeviceOwner);
                                // The lookup runs as a new pipeline on the same open runspace, so
                                // it reuses the session instead of reconnecting.
                                Pipeline pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);
                                Collection<PSObject> users = pipeline.Invoke();
                                if (users.Count > 0)
                                {
                                    foreach (PSObject outputUser in users)
                                    {
                                        DataRow emailRow = rcordTable.NewRow();
                                        emailRow["Display Name"] = ((PSMemberInfo)outputUser.Properties["DisplayName"]).Value.ToString();
                                        // For mobile device owners the address column holds the
                                        // UserPrincipalName, not a mailbox address.
                                        emailRow["E-mail Address"] = ((PSMemberInfo)outputUser.Properties["UserPrincipalName"]).Value.ToString();
                                        emailRow["Distinguished Name"] = ((PSMemberInfo)outputUser.Properties["DistinguishedName"]).Value.ToString();
                                        // Alias and ObjectType are left blank; the OLE DB and
                                        // SQLite inserts store them as NULL.
                                        emailRow["Alias"] = "";
                                        emailRow["Identity"] = ((PSMemberInfo)outputUser.Properties["Identity"]).Value.ToString();
                                        emailRow["ObjectType"] = "";
                                        emailRow["Session Index"] = sessionIndex + 1;
                                        emailRow["Current Date"] = ConvertValueToDbtype(dateCollected.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        emailRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        rcordTable.Rows.Add(emailRow);
                                        rcordTable.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                    {
                        // Transport failures, such as a refused connection or a timeout while
                        // opening, are logged under their own label. Any other failure, including
                        // a missing property on a result, is logged separately, and rows gathered
                        // before it are kept.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        if (powerShell != null)
                        {
                            powerShell.Dispose();
                        }
                        powerShell = null;
                    }

                    // The write happens after the session is closed, so rows from a run that
                    // stopped partway through are still saved.
                    if (rcordTable.Rows.Count > 0)
                    {
                        // The three branches below mirror the write in WriteGroupUserstoDB: bulk
                        // copy for SQL Server, row-by-row parameterised inserts for OLE DB and
                        // SQLite, and a full reload of recordsTable afterwards.
                        if (Connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection Conn = (SqlConnection)Connection;
                            // Swallowing the error from Open allows the shared connection to be
                            // either already open or closed.
                            try { Conn.Open(); }
                            catch { }
                            using (SqlBulkCopy copy = new SqlBulkCopy(Conn))
                            {
                                // Rows are sent in batches of 100, and a timeout of zero removes
                                // the time limit on the copy.
                                copy.BatchSize = 100; // instead of setting this because of having having over 1000 columns wew used 100 as the value.
                                copy.BulkCopyTimeout = 0; // unlimited bcp time
                                copy.DestinationTableName = tableName;
                                copy.WriteToServer(rcordTable);
                            }

                            // Records count table
                            recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), Conn, "");
                        }
                        else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection Conn = (OleDbConnection)Connection;
                            try { Conn.Open(); }
                            catch { }

                            // copy records 
                            foreach (DataRow drItem in rcordTable.Rows)
                            {
                                try
                                {
                                    // insert query
                                    StringBuilder insertQuery = new StringBuilder();
                                    insertQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    insertQuery.Append("(");
                                    foreach (DataColumn dc in rcordTable.Columns)
                                    {
                                        try
                                        {
                                            insertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    // Drops the comma of the last ", " so the column list closes
                                    // as "[Context Login] )".
                                    insertQuery.Remove(insertQuery.Length - 2, 1);
                                    insertQuery.Append(")");

                                    insertQuery.Append(" VALUES (");
                                    OleDbCommand insertCmd = new OleDbCommand();
                                    foreach (DataColumn dc in rcordTable.Columns)
                                    {
                                        string data = drItem[dc.ColumnName].ToString();
                                        if (data == "") data = null;    // fix to insert null if it is blank

                                        // Positional "?" placeholders for OLE DB. The nine
                                        // parameters must be added in column order because their
                                        // names are ignored.
                                        insertQuery.Append("?, ");
                                        insertCmd.Parameters.AddWithValue("@p" + insertCmd.Parameters.Count, (object)data ?? DBNull.Value);
                                    }
                                    insertQuery.Remove(insertQuery.Length - 2, 1);
                                    insertQuery.Append(")");

                                    string query = insertQuery.ToString();

                                    // Collapses doubled brackets for the case where tableName
                                    // already includes its own brackets.
                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }

                                    insertCmd.CommandText = query;
                                    insertCmd.Connection = Conn;
                                    insertCmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }

                            // Records count table
                            recordsTable = getRecordsFromMdb(tableName, Conn, "");
                        }
                        else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                        {
                            SQLiteConnection Conn = (SQLiteConnection)Connection;
                            try { Conn.Open(); }
                            catch { }

                            // copy records 
                            foreach (DataRow drItem in rcordTable.Rows)
                            {
                                try
                                {
                                    // insert query
                                    StringBuilder insertQuery = new StringBuilder();
                                    insertQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    insertQuery.Append("(");
                                    foreach (DataColumn dc in rcordTable.Columns)
                                    {
                                        try
                                        {
                                            insertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    insertQuery.Remove(insertQuery.Length - 2, 1);
                                    insertQuery.Append(")");

                                    insertQuery.Append(" VALUES (");
                                    SQLiteCommand insertCmd = new SQLiteCommand();
                                    foreach (DataColumn dc in rcordTable.Columns)
                                    {
                                        string data = drItem[dc.ColumnName].ToString();
                                        if (data == "") data = null;    // fix to insert null if it is blank

                                        // SQLite uses named placeholders "@p0" to "@p8", each
                                        // matching the parameter added in the same pass.
                                        string paramName = "@p" + insertCmd.Parameters.Count;
                                        insertQuery.Append(paramName + ", ");
                                        insertCmd.Parameters.AddWithValue(paramName, (object)data ?? DBNull.Value);
                                    }
                                    insertQuery.Remove(insertQuery.Length - 2, 1);
                                    insertQuery.Append(")");

                                    string query = insertQuery.ToString();

                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }

                                    insertCmd.CommandText = query;
                                    insertCmd.Connection = Conn;
                                    insertCmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }

                            recordsTable = getRecordsFromSQLite(tableName, Conn, "");
                        }
                        // The collection time shown on the page is updated through the dispatcher
                        // because this method runs on the worker thread.
                        dateCollectionTime = dateCollected;//DB Save Time
                        this.Dispatcher.Invoke(() =>
                             {
                                 lblDataCollectionTime.Content = dateCollectionTime.ToString();
                             });
                    }
                    else
                    {
                        // Even with no devices found, the collection time is recorded and shown,
                        // while recordsTable is left as it was.
                        dateCollectionTime = dateCollected;//DB Save Time
                        this.Dispatcher.Invoke(() =>
                            {
                                lblDataCollectionTime.Content = dateCollectionTime.ToString();
                            });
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
        #endregion GetMobileDevicesUsers

        #region backgroundworkerAttributes_DoWork

        /// <summary>
        /// Runs on the worker thread. The order matters: GenerateUserAttributeData is expected to
        /// leave rows in the shared recordsTable, and GetUsersForAttributes is called with that
        /// table only when it is not empty.
        /// </summary>
        private void backgroundworkerAttributes_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUserAttributeData();
            if (recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(recordsTable);
            }
        }
        #endregion backgroundworkerAttributes_DoWork

        #region backgroundworkerAttributes_ProcessChanged

        private void backgroundworkerAttributes_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        #endregion backgroundworkerAttributes_ProcessChanged

        #region backgroundworkerAttributes_RunWorkerCompleted

        /// <summary>
        /// Clears the progress display once the attribute work ends, as the mobile device worker
        /// does.
        /// </summary>
        private void backgroundworkerAttributes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

        #endregion backgroundworkerAttributes_RunWorkerCompleted

        #endregion Methods
    }
}
