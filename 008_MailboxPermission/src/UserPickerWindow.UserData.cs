/*
 * Fills a user picker list from a local database cache, and refills that cache from Exchange
 * Online PowerShell, Microsoft Graph groups or Graph REST users when it is empty. GenerateData
 * first calls needDataBaseSettings, which sets connection and loads sourceRows from
 * cacheTableName. Only if sourceRows has no rows does it choose a source by Reports, fill a
 * ten-column DataTable, write it to SQL Server, OleDb or SQLite, and reload sourceRows.
 * GenerateData and GenerateDataLive then both turn sourceRows into ListviewCol items, keeping one
 * item per e-mail address, and hand every UI change to the Dispatcher. GenerateDataLive is started
 * by worker_DoWork and reads privileged roles over Graph for EnumerateUserID, while the two date
 * helpers run single cmdlets on a runspace the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.Logging;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using MailSuite.Support;
using SPOnlineReporter;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    public partial class UserPickerWindow : Window
    {
        /// <summary>
        /// Reads the shared fields sourceRows, connection, cacheTableName, Reports and SessionID,
        /// and writes sourceRows, cacheTableName, lastFetchTime and RefreshAllUsers. Reports picks
        /// the source: 0 runs Get-Mailbox, 1 Get-MailUser, 2 reads Graph groups, 3 Get-MailContact,
        /// 4 Get-MailPublicFolder and 5 reads Graph beta users. When the cache already has rows,
        /// this method only rebuilds the list from it.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // Must run before the Rows check below, because it creates the connection and
                // loads sourceRows from the current cacheTableName. If it fails it only logs, and
                // the next line then works with whatever sourceRows held before.
                needDataBaseSettings();
                
                // Exchange and Graph are only queried when the cached table is empty; otherwise
                // the list is built straight from sourceRows.
                if (sourceRows.Rows.Count == 0)
                {
                    // Holds the rows fetched in this pass, using the cache table's column names.
                    // Its columns are added only after the fetch, just before rows are built.
                    DataTable dtextract = new DataTable();
                    Runspace runspace = null;
                    // Dispatcher.Invoke is synchronous, so the indeterminate progress bar and the
                    // status text are on screen before the long remote calls start.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsIndeterminate = true;
                        lblLoadingStatus.Visibility = Visibility.Visible;
                        lblLoadingStatus.Content = string.Format("Loading users...");
                    }));
                    // datetokeep is taken once, so every row in this pass and lastFetchTime carry
                    // the same timestamp.
                    PSCredential creds = null;
                    DateTime datetokeep = DateTime.Now;
                    MailSuite.Support.GraphProperties.RootObject licenseInfo = new MailSuite.Support.GraphProperties.RootObject();
                    List<Microsoft.Graph.Group> userInfo = new List<Microsoft.Graph.Group>();
                    List<MailSuite.Support.GraphProperties.PropertyBag> userAdminGraph = new List<MailSuite.Support.GraphProperties.PropertyBag>();


                    // PSCredential needs a SecureString, so the plain Password is copied into one
                    // character by character. It is built on both paths but used only when MFA is
                    // off.
                    System.Security.SecureString ss = new System.Security.SecureString();
                    foreach (char c in Password)
                    {
                        ss.AppendChar(c);
                    }
                    // Without MFA, a new runspace is opened on each call and closed again in the
                    // finally block. With MFA, the runspace is kept in Valuestore.RegularRunspace
                    // and reused across calls.
                    if (!Valuestore.UseMFA)
                    {
                        creds = new PSCredential(UserName, ss);
                        // Points at the Exchange Online remote PowerShell endpoint with the
                        // Microsoft.Exchange shell URI. Both the connection info and the same URL
                        // go to Common.OpenRunspace, which returns the runspace through its out
                        // parameter.
                        WSManConnectionInfo connectionInfos = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);
                        string adminURL = "https://outlook.office365.com/powershell-liveid/";
                        Common.OpenRunspace(UserName, Password, adminURL, out runspace, connectionInfos, "");
                        // If Common.OpenRunspace returns a runspace that is still Closed, it is
                        // opened here, so the cmdlet later has a live runspace.
                        if ((runspace.RunspaceStateInfo.State == RunspaceState.Closed))
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string adminURL = string.Empty;
                        // The first MFA call connects and stores the runspace. Later calls
                        // reconnect only when the stored runspace is in the Closed state; a
                        // runspace in any other state is reused as it is.
                        if(Valuestore.RegularRunspace==null)
                        {
                            Common.ConnectToMFA(ref adminURL, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if ((runspace.RunspaceStateInfo.State == RunspaceState.Closed))
                            {
                                Common.ConnectToMFA(ref adminURL, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    // Stays null for Reports 2 and 5, which read from Graph instead. For the
                    // cmdlet reports it is only set up here and runs later, in the Invoke call
                    // after the columns are added.
                    PowerShell powershell = null;
                    try
                    {
                        
                        if (Reports == 0)
                        {
                            powershell = PowerShell.Create().AddCommand("Get-Mailbox");
                            // ResultSize unlimited makes the cmdlet return every matching
                            // recipient instead of stopping at its default limit.
                            powershell.AddParameter("-ResultSize", "unlimited");
                            powershell.Runspace = runspace;
                        }

                        else if (Reports == 1)
                        {
                            powershell = PowerShell.Create().AddCommand("Get-MailUser");
                            powershell.AddParameter("-ResultSize", "unlimited");
                            powershell.Runspace = runspace;
                        }
                        else if (Reports == 2)
                        {
                            // The Graph SDK client uses the application credentials for
                            // Valuestore.TenantId and Valuestore.ApplicationId. Each .Result
                            // blocks this thread until that page of groups arrives.
                            Microsoft.Graph.IGraphServiceGroupsCollectionPage groups = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                            // Trace: a first page of 100 groups with a NextPageRequest adds 100,
                            // fetches page two and sets isNextPage. A last page whose
                            // NextPageRequest is null adds its groups and ends the loop.
                            bool isNextPage = false;
                            do
                            {
                                isNextPage = false;
                                foreach (var group in groups.CurrentPage.ToList())
                                {
                                    userInfo.Add(group);
                                }
                                if (groups.NextPageRequest != null)
                                {
                                    groups = groups.NextPageRequest.GetAsync().Result;
                                    isNextPage = true;
                                }
                            } while (isNextPage);
                        }
                        else if (Reports == 3)
                        {
                            powershell = PowerShell.Create().AddCommand("Get-MailContact");
                            powershell.AddParameter("-ResultSize", "unlimited");
                            powershell.Runspace = runspace;
                        }
                        else if (Reports == 4)
                        {
                            powershell = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powershell.AddParameter("-ResultSize", "unlimited");
                            powershell.Runspace = runspace;
                        }
                        else if (Reports == 5)
                        {
                            // Get an authentication token.
                            String token = Common.GetAuthResult();
                            // Initialize the HTTP client.
                            HttpClient client = new HttpClient();

                            // The bearer header is set once on the client, so every page request
                            // below sends the same token.
                            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                            // Build the URL and optional request headers. 
                            string requestURL = Valuestore.AzureResourceUrl + "/beta/users";

                            // The first pass requests /beta/users. Each later pass uses the
                            // nextPage value taken from the previous deserialized page, and the
                            // loop stops on a page whose nextPage is empty.
                            do
                            {
                                if (!string.IsNullOrEmpty(licenseInfo.nextPage))
                                {
                                    requestURL = licenseInfo.nextPage;
                                }

                                // Blocks on the response; ResponseContentRead waits for the whole
                                // body before returning.
                                HttpResponseMessage response = client.GetAsync(requestURL, HttpCompletionOption.ResponseContentRead).Result;
                                // A failed status is only logged and the body is still parsed, so
                                // an error response yields no users, or throws if value is missing.
                                string result = response.Content.ReadAsStringAsync().Result;
                                try
                                {
                                    // Check to see if the response was a success, if not then...
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        // If the request failed, then trace the error
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                        // And trace the JSON object representing the error
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", result);

                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                }
                                // The body is deserialized as returned, so JSON escape sequences
                                // inside string values are kept.
                                licenseInfo = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(result);
                                // Every user on every page is collected in userAdminGraph, and
                                // rows are built from it only after paging is finished.
                                foreach (MailSuite.Support.GraphProperties.PropertyBag userInfoItem in licenseInfo.value)
                                {
                                    try
                                    {
                                        userAdminGraph.Add(userInfoItem);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }
                                }

                            } while (!string.IsNullOrEmpty(licenseInfo.nextPage));
                        }
                        // The columns are added in the cache table's order. SqlBulkCopy without
                        // column mappings matches columns by position, and the list below reads
                        // sourceRows by index 0 to 5, so this order has to match the table.
                        dtextract.Columns.Add("Display Name");
                        dtextract.Columns.Add("E-mail Address");
                        dtextract.Columns.Add("Distinguished Name");
                        dtextract.Columns.Add("Alias");
                        dtextract.Columns.Add("Identity");
                        dtextract.Columns.Add("ObjectType");
                        dtextract.Columns.Add("Recipient Type");
                        dtextract.Columns.Add("Session Index");
                        dtextract.Columns.Add("Current Date");
                        dtextract.Columns.Add("Context Login");

                        // Invoke runs the prepared cmdlet synchronously on the runspace and
                        // returns every result object at once.
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {

                            Collection<PSObject> Results = powershell.Invoke();
                            foreach (PSObject s in Results)
                            {
                                try
                                {
                                    // Reading DisplayName first means a result without that
                                    // property throws here and is logged by the catch before a row
                                    // is started.
                                    string getuserinfo = s.Properties["DisplayName"].Value.ToString();
                                    // Checked once per result object. After cancellation is
                                    // requested, the remaining objects are skipped, but the rows
                                    // already built are still written to the cache below.
                                    if (!userLoadWorker.CancellationPending)
                                    {
                                        // Leaves out the Discovery Search Mailbox system mailbox,
                                        // matched by its exact display name.
                                        if(s.Properties["DisplayName"].Value.ToString()!= "Discovery Search Mailbox")
                                        {
                                            DataRow newRowProductRow = dtextract.NewRow();
                                            newRowProductRow["Display Name"] = s.Properties["DisplayName"].Value.ToString();
                                            // PSObject property lookup ignores case, so the
                                            // lower-case name still finds PrimarySmtpAddress.
                                            newRowProductRow["E-mail Address"] = s.Properties["primarysmtpaddress"].Value.ToString();
                                            newRowProductRow["Distinguished Name"] = s.Properties["DistinguishedName"].Value.ToString();
                                            newRowProductRow["Alias"] = s.Properties["Alias"].Value.ToString();
                                            newRowProductRow["Identity"] = s.Properties["Identity"].Value.ToString();
                                            // Mailboxes, mail users, contacts and public folders
                                            // all get the ObjectType "user" and an empty Recipient
                                            // Type.
                                            newRowProductRow["ObjectType"] = "user";
                                            newRowProductRow["Recipient Type"] = "";
                                            // Every row from this load gets the same session
                                            // index, one higher than SessionID.
                                            newRowProductRow["Session Index"] = SessionID + 1;
                                            // The timestamp is formatted with the invariant
                                            // culture as month/day/year and 24-hour time, for
                                            // example 03/07/2024 14:05:09, and then goes to
                                            // convertvaluetodbtype with the target type name
                                            // System.DateTime.
                                            newRowProductRow["Current Date"] = convertvaluetodbtype(datetokeep.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                            newRowProductRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                            dtextract.Rows.Add(newRowProductRow);
                                            // AcceptChanges marks each new row as Unchanged.
                                            // WriteToServer(DataTable) copies rows in every state,
                                            // so the bulk copy below still sends them.
                                            dtextract.AcceptChanges();
                                        }
                                    }

                                }
                                catch (Exception f)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", f.Message);
                                }
                            }
                        }
                        else if (Reports == 5)
                        {
                            // Graph users are mapped differently: userPrincipalName goes into
                            // E-mail Address, givenName into Distinguished Name and id into
                            // Identity. Alias, ObjectType and Recipient Type stay DBNull.
                            foreach (MailSuite.Support.GraphProperties.PropertyBag userInfoItem in userAdminGraph)
                            {
                                try
                                {
                                    DataRow newRowProductRow = dtextract.NewRow();
                                    newRowProductRow["Display Name"] = userInfoItem.displayName;
                                    newRowProductRow["E-mail Address"] = userInfoItem.userPrincipalName;
                                    newRowProductRow["Distinguished Name"] = userInfoItem.givenName;
                                    newRowProductRow["Identity"] = userInfoItem.id;
                                    newRowProductRow["Session Index"] = SessionID + 1;
                                    newRowProductRow["Current Date"] = convertvaluetodbtype(datetokeep.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    newRowProductRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                    dtextract.Rows.Add(newRowProductRow);
                                    dtextract.AcceptChanges();
                                }
                                catch (Exception f)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", f.Message);
                                }
                            }
                        }
                        else
                        {
                            // This branch is reached for Reports 2, and also for any Reports value
                            // not handled above, in which case userInfo is empty and no rows are
                            // added.
                            foreach (Microsoft.Graph.Group userInfoItem in userInfo)
                            {

                                // Groups whose Mail is null or an empty string are skipped.
                                if (!string.IsNullOrEmpty(userInfoItem.Mail))
                                {
                                    string objectId = userInfoItem.Id;
                                    string userDisplayName = userInfoItem.DisplayName;
                                    string userEmail = userInfoItem.Mail;
                                    string recipienttype;
                                    recipienttype = string.Empty;
                                    // Classifies the group by type. Example: GroupTypes
                                    // ["Unified"] gives office365groups. An empty GroupTypes with
                                    // SecurityEnabled true gives securitygroup. SecurityEnabled
                                    // false or null gives distributiongroups.
                                    if (userInfoItem.GroupTypes.ToList().Count > 0 && userInfoItem.GroupTypes.Contains("Unified"))
                                    {
                                        recipienttype = "office365groups";
                                    }
                                    else
                                    {

                                        if (userInfoItem.SecurityEnabled == true)
                                        {
                                            recipienttype = "securitygroup";
                                        }
                                        else
                                        {
                                            recipienttype = "distributiongroups";
                                        }
                                    }
                                    bool? isMailEnabled = userInfoItem.MailEnabled;
                                    bool? isSecurityEnabled = userInfoItem.SecurityEnabled;
                                    // A group missing CreatedDateTime or RenewedDateTime gets a
                                    // null here and is still listed.
                                    DateTime? createdDateTime = userInfoItem.CreatedDateTime?.UtcDateTime.ToLocalTime();
                                    DateTime? renewedDate = userInfoItem.RenewedDateTime?.UtcDateTime.ToLocalTime();
                                    string isVisible = userInfoItem.Visibility;
                              
                                    // Group rows fill only display name, mail, type, session index
                                    // and date. Distinguished Name, Alias, Identity, Recipient
                                    // Type and Context Login stay DBNull.
                                    DataRow newRowProductRow = dtextract.NewRow();
                                    newRowProductRow["Display Name"] = userDisplayName;
                                    newRowProductRow["E-mail Address"] = userEmail;
                                    newRowProductRow["ObjectType"] = recipienttype;
                                    newRowProductRow["Session Index"] = SessionID + 1;
                                    newRowProductRow["Current Date"] = convertvaluetodbtype(datetokeep.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dtextract.Rows.Add(newRowProductRow);
                                    dtextract.AcceptChanges();
                                }
                            }
                        }
                        // Set whenever the fetch gets this far without throwing, even if no rows
                        // were built.
                        RefreshAllUsers = true;
                        // With zero fetched rows nothing is written, sourceRows stays empty, and
                        // only the sync time below is updated.
                        if (dtextract.Rows.Count > 0)
                        {
                            // The provider is chosen by the connection's type name. Example:
                            // System.Data.SqlClient.SqlConnection in lower case contains
                            // "sqlconnection", while System.Data.SQLite.SQLiteConnection does not,
                            // so SQLite falls through to the last branch.
                            if (connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sourceConnection = (SqlConnection)connection;

                                try
                                {
                                    // Open throws if the connection is already open. The empty
                                    // catch lets the write go on with the existing open connection
                                    // in that case.
                                    sourceConnection.Open();
                                }
                                catch
                                {

                                }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sourceConnection))
                                {
                                    // Rows are sent in batches of 100, so 250 rows go as three
                                    // batches. A timeout of 0 removes the time limit for the whole
                                    // copy.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    // Report 5 (all users) always writes to Cache_User_Mailbox and
                                    // also overwrites cacheTableName, so the reload below and any later
                                    // use of cacheTableName in this window read that table too.
                                    if (Reports != 5)
                                    {
                                        bulkCopy.DestinationTableName = cacheTableName;
                                    }
                                    else
                                    {
                                        cacheTableName = "Cache_User_Mailbox";
                                        bulkCopy.DestinationTableName = cacheTableName;
                                    }
                                    bulkCopy.WriteToServer(dtextract);
                                }
                                // The table was empty before this pass, so the reload leaves
                                // sourceRows holding exactly the rows just written, with the name
                                // qualified by the dbo schema.
                                sourceRows = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sourceConnection, "");
                            }
                            else if (connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection sourceConnection = (OleDbConnection)connection;
                                try
                                {
                                    sourceConnection.Open();
                                }
                                catch
                                {

                                }
                                // OleDb writes one parameterized INSERT per row, with no
                                // transaction. A row that fails is logged, and the remaining rows
                                // are still inserted.
                                foreach (DataRow newRowProductRow in dtextract.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        // Report 5 switches cacheTableName to Cache_User_Mailbox
                                        // here as well, before the INSERT text is built.
                                        if (Reports == 5)
                                        {
                                            cacheTableName = "Cache_User_Mailbox";
                                        }
                                        // The column list is built from dtextract's column names,
                                        // each wrapped in brackets so names with spaces such as
                                        // Display Name are valid.
                                        sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sb.Append("(");
                                        foreach (DataColumn colmn in dtextract.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", colmn.ColumnName));
                                            }
                                            catch (Exception g)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", g.Message);
                                            }
                                        }
                                        // Removes only the last comma and leaves its space.
                                        // Example: "([Display Name], [Alias], " becomes "([Display
                                        // Name], [Alias] " and then "([Display Name], [Alias] )".
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn colmn in dtextract.Columns)
                                        {
                                            string strValue = newRowProductRow[colmn.ColumnName].ToString();
                                            // DBNull.ToString() returns an empty string, so
                                            // columns never set on the row become null here and
                                            // then DBNull.Value, just like real empty strings.
                                            if (strValue == "")
                                            {
                                                strValue = null;
                                            }
                                            // OleDb binds ? placeholders by position. The values
                                            // list is filled in the same column order as the
                                            // placeholders, so the two stay aligned.
                                            sb.Append("?, ");
                                            values.Add(strValue);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string comand = sb.Append(")").ToString();
                                        // Collapses doubled brackets. Example: a cacheTableName
                                        // already given as [Cache] would produce [[Cache]] above,
                                        // and this turns it back into [Cache].
                                        if (comand.ToLower().Contains("[["))
                                        {
                                            comand = comand.Replace("[[", "[");
                                        }
                                        if (comand.ToLower().Contains("]]"))
                                        {
                                            comand = comand.Replace("]]", "]");
                                        }
                                        // The command runs on the same connection that was opened
                                        // above, and each row gets its own command.
                                        OleDbCommand cmd = new OleDbCommand(comand, sourceConnection);
                                        foreach (object value in values)
                                        {
                                            cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception y)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", y.Message);
                                    }

                                }
                                // Reloads sourceRows from the table that was just filled.
                                sourceRows = getRecordsFromMdb(cacheTableName, sourceConnection, "");
                            }
                            else
                            {
                                SQLiteConnection sourceConnection = (SQLiteConnection)connection;
                                try
                                {
                                    sourceConnection.Open();
                                }
                                catch
                                {

                                }
                                // All SQLite inserts share one transaction and one command object.
                                // A failing row is logged and skipped, and the rows that succeeded
                                // are committed together after the loop.
                                SQLiteTransaction sqlite_transactionTemp = sourceConnection.BeginTransaction();
                                SQLiteCommand command = sourceConnection.CreateCommand();
                                foreach (DataRow newRowProductRow in dtextract.Rows)
                                {
                                    try
                                    {
                                        // The command is reused, so the previous row's parameters
                                        // are cleared before this row's are added.
                                        command.Parameters.Clear();
                                        StringBuilder sb = new StringBuilder();
                                        if (Reports == 5)
                                        {
                                            cacheTableName = "Cache_User_Mailbox";
                                        }
                                        sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sb.Append("(");
                                        foreach (DataColumn colmn in dtextract.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", colmn.ColumnName));
                                            }
                                            catch (Exception n)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", n.Message);
                                            }
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        int paramIndex = 0;
                                        foreach (DataColumn colmn in dtextract.Columns)
                                        {
                                            string strValue = newRowProductRow[colmn.ColumnName].ToString();
                                            if (strValue == "")
                                            {
                                                strValue = null;
                                            }
                                            // Parameters are named @p0 to @p9 for the ten columns,
                                            // matching the placeholders in the order they are
                                            // appended.
                                            string paramName = "@p" + paramIndex++;
                                            sb.Append(string.Format("{0}, ", paramName));
                                            command.Parameters.AddWithValue(paramName, (object)strValue ?? DBNull.Value);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string comand = sb.Append(")").ToString();
                                        if (comand.ToLower().Contains("[["))
                                        {
                                            comand = comand.Replace("[[", "[");
                                        }
                                        if (comand.ToLower().Contains("]]"))
                                        {
                                            comand = comand.Replace("]]", "]");
                                        }
                                        command.CommandText = comand;
                                        command.ExecuteNonQuery();
                                    }
                                    catch (Exception m)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", m.Message);
                                    }

                                }
                                // Nothing inserted in this loop is committed until this call.
                                // After it, the command is disposed and the table is read back
                                // into sourceRows.
                                sqlite_transactionTemp.Commit();
                                command.Dispose();
                                sourceRows = getRecordsFromSqlite(cacheTableName, sourceConnection, "");
                            }
                            // Records the fetch time and shows it on the UI thread.
                            lastFetchTime = datetokeep;
                            this.Dispatcher.Invoke(new Action(() =>
                            {

                                lblLastSync.Content = lastFetchTime.ToString();
                            }));
                        }
                        else
                        {
                            // The empty-result path records the same sync time, so the label still
                            // shows when this fetch was run.
                            lastFetchTime = datetokeep;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblLastSync.Content = lastFetchTime.ToString();
                            }));
                        }
                    }
                    catch (Exception c)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", c.Message);
                    }
                    finally
                    {
                        // lastFetchTime is set here again so it is updated even when the fetch
                        // threw. Only the per-call non-MFA runspace is closed and disposed; the
                        // MFA runspace stays in Valuestore for the next call.
                        try
                        {
                            lastFetchTime = datetokeep;
                            if (!Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            powershell.Dispose();
                            powershell = null;
                            creds = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }
                }
                int iTimesLooped = 1;
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                // Clears the binding first, so the list view does not show stale items while the
                // new list is built.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lvUsers.ItemsSource = null;
                }));
                // The list is built by column position (0 display name, 1 e-mail, 2 distinguished
                // name, 3 alias, 4 identity, 5 object type), so the cache table's column order has
                // to match.
                if (sourceRows.Rows.Count > 0)
                {
                    List<string> userNameStore = new List<string>();
                    foreach (DataRow newRowProductRow in sourceRows.Rows)
                    {
                        try
                        {
                            ListviewCol Listviewcollec = new ListviewCol();
                            Listviewcollec.lstItem = false;
                            Listviewcollec.lstName = newRowProductRow[0].ToString();
                            Listviewcollec.lstEmailAddr = newRowProductRow[1].ToString();
                            Listviewcollec.lstDistName = newRowProductRow[2].ToString();
                            Listviewcollec.lstAlias = newRowProductRow[3].ToString();
                            Listviewcollec.lstIdentity = newRowProductRow[4].ToString();
                            Listviewcollec.lstAccountType = newRowProductRow[5].ToString();
                            Listviewcollec.lstColor = "No";
                            // Keeps only the first row for each e-mail address. Example: two rows
                            // with the same address show once, and rows with an empty address
                            // collapse into a single item.
                            if (!userNameStore.Contains(Listviewcollec.lstEmailAddr))
                            {
                                userNameStore.Add(Listviewcollec.lstEmailAddr);

                                    this.Dispatcher.Invoke(() =>
                                    {
                                        Listviewcollection.Add(Listviewcollec);
                                    });
                                    iTimesLooped++;


                            }
                           
                        }
                        catch (Exception d)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", d.Message);
                        }
                    }

                    // The finished list is bound in one step after every row has been processed.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvUsers.ItemsSource = Listviewcollection;

                    }));
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Enables the controls that act on the list. lblFoundCount takes the count
                        // from lvUsers.Items after the binding, which is the number of items left
                        // after removing duplicates, and the selected count comes from
                        // UserCollection.
                        btnExport.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        btnApply.IsEnabled = true;
                        lblFoundCount.Visibility = Visibility.Visible;
                        lblSelectedCount.Visibility = Visibility.Visible;
                        pbLoading.Visibility = Visibility.Hidden;
                        lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblFoundCount.Content = lvUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // An empty result only shows the txtNoUsersFound notice; the progress bar and the
                        // disabled controls are left as they are.
                        txtNoUsersFound.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any exception that no inner handler catches ends up here and is only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
        }

        /// <summary>
        /// Runs Get-User for one identity on the runspace the caller passes in and returns
        /// WhenCreated, parsed with the current culture. It returns DateTime.Now when there is no
        /// result or the call fails, and returns DateTime.MinValue when WhenCreated is null,
        /// because Convert.ToDateTime turns null into that value.
        /// </summary>
        private DateTime GetUserCreationDate(object Identity, Runspace runspace)
        {
            DateTime dt = DateTime.Now;
            try
            {
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", Identity);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline1 = runspace.CreatePipeline();
                pipeline1.Commands.Add(command);
                Collection<PSObject> Results = pipeline1.Invoke();
                pipeline1.Dispose();

                // If more than one object comes back, the last one's value is the one returned.
                foreach (PSObject s in Results)
                {
                    dt = Convert.ToDateTime(s.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception f)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", f.Message);
            }
            return dt;
        }

        /// <summary>
        /// Runs Get-MailboxStatistics for one identity and returns its LastLogOnTime. As with
        /// GetUserCreationDate, the result is DateTime.Now when the call returns nothing or fails,
        /// and DateTime.MinValue when the value is null, for example for a mailbox that has never
        /// been signed into.
        /// </summary>
        private DateTime GetMailboxCreationDate(object Identity, Runspace runspace)
        {
            DateTime maildata = DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", Identity);
                Pipeline pipeline1 = runspace.CreatePipeline();
                pipeline1.Commands.Add(command);
                Collection<PSObject> Results = pipeline1.Invoke();
                pipeline1.Dispose();
                foreach (PSObject s in Results)
                {
                    maildata = Convert.ToDateTime(s.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception f)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", f.Message);
            }
            return maildata;
        }



        /// <summary>
        /// Runs on the BackgroundWorker's thread, which is why GenerateDataLive sends every UI
        /// change through the Dispatcher.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GenerateDataLive();
        }
        // This event handler updates the progress.
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }
        // This event handler deals with the results of the background  operation.
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the context that started the worker, and hands off
            // to Finishworking after GenerateDataLive returns.
            Finishworking();


        }


        /// <summary>
        /// Creates the database connection once from the saved server settings, makes sure the
        /// cacheTableName table exists through UsersBD, and loads it into sourceRows.
        /// </summary>
        private void needDataBaseSettings()
        {
            try
            {
                // The connection is created once and kept in the field, so later calls reuse it
                // and only reload the cache table.
                if (connection == null)
                {
                    DatabaseSettings db = new DatabaseSettings();
                    string folderpath = getLogFOlder();
                    // The settings file path is the folder returned by getLogFOlder, a fixed
                    // settings subfolder and ServerSettings.XML, joined with backslashes.
                    string filePath = string.Format("{0}\\{1}\\{2}.XML", folderpath, "Examplesoft Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;
                    short authenticationMode = 0;
                    short dbType = 0;
                    // GetSqlServerSettingsFromXML fills the ref values from the file and returns
                    // the connection object; only that returned connection is kept here.
                    connection = db.GetSqlServerSettingsFromXML(filePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
                }
                enumarateReportTables(cacheTableName);

                // Chooses the provider by the connection's type name, in the same way as
                // GenerateData.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sourceConnection = (SqlConnection)connection;
                    // SQL Server reads use the dbo schema, while the OleDb and SQLite reads below
                    // pass only the bracketed table name.
                    sourceRows = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sourceConnection, "");
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection sourceConnection = (OleDbConnection)connection;
                    sourceRows = getRecordsFromMdb(string.Format("[{0}]", cacheTableName), sourceConnection, "");
                }
                else
                {
                    SQLiteConnection sourceConnection = (SQLiteConnection)connection;
                    sourceRows = getRecordsFromSqlite(string.Format("[{0}]", cacheTableName), sourceConnection, "");
                }
            }
            catch (Exception g)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", g.Message);
            }
        }

        /// <summary>
        /// Loads admin-role users. Only the non-MFA path queries Graph; with MFA nothing is fetched
        /// and only whatever is cached in sourceRows is shown.
        /// </summary>
        private void GenerateDataLive()
        {
            try
            {
                // Roles are fetched only when the cache is empty; otherwise the list is rebuilt
                // straight from sourceRows.
                if (sourceRows.Rows.Count == 0)
                {
                    // Used here only to carry the nextLink value from one page to the next.
                    MailSuite.Support.GraphProperties.RootObject licenseInfo = new MailSuite.Support.GraphProperties.RootObject();
                    JObject r = null;
                    JArray roles = new JArray();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblSelectedCount.Visibility = Visibility.Collapsed;
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsIndeterminate = true;
                        lblLoadingStatus.Visibility = Visibility.Visible;
                        lblLoadingStatus.Content = "Loading admin role users...";
                    }));
                    // Maps each role id to its role name. A repeated id makes Add throw; that item
                    // is then logged and the first name for that id is kept.
                    Dictionary<string, string> userValuePair = new Dictionary<string, string>();
                    if (!Valuestore.UseMFA)
                    {
                        // Get an authentication token.
                        string token = Common.GetAuthResult();
                        // Initialize the HTTP client.
                        HttpClient client = new HttpClient();

                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                        // Build the URL and optional request headers. 
                        string requestURL = Valuestore.AzureResourceUrl + "/beta/privilegedroles";

                        // licenseInfo.nextPage is taken from each page, so every page of roles is read.
                        do
                        {

                            if (!string.IsNullOrEmpty(licenseInfo.nextPage))
                            {
                                requestURL = licenseInfo.nextPage;
                            }

                            // Blocks until the whole response body is available.
                            HttpResponseMessage response = client.GetAsync(requestURL, HttpCompletionOption.ResponseContentRead).Result;
                            // HTML entities in the body are decoded before the JSON is parsed, so
                            // for example &amp; becomes &.
                            string result = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                            try
                            {
                                // Check to see if the response was a success, if not then...
                                if (!response.IsSuccessStatusCode)
                                {
                                    // If the request failed, then trace the error
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", response.ReasonPhrase);
                                    // And trace the JSON object representing the error
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateAdminRole", result);
                                }
                            }
                            catch
                            {
                            }
                            // The body is deserialized, turned back into a string and then parsed
                            // again so it can be read as a JObject; each page's roles are kept.
                            r = JObject.Parse(JsonConvert.DeserializeObject(result).ToString());
                            // Merge of one JArray into another adds the items by default, so roles
                            // gathers the value array of every page in order.
                            roles.Merge(r["value"]);
                            // When a page has no @odata.nextLink, the cast gives null and the loop
                            // ends after that page.
                            licenseInfo.nextPage = (string)r["@odata.nextLink"];

                        } while (!string.IsNullOrEmpty(licenseInfo.nextPage));

                        foreach (var item in roles)
                        {
                            try
                            {
                                // A role missing id or name throws here; it is logged and skipped,
                                // and the other roles are still added.
                                string id = item["id"].ToString();
                                string text = item["name"].ToString();
                                userValuePair.Add(id, text);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", ex.Message);
                            }

                        }


                        // The collected id-to-name map is passed on in a single call once every
                        // page has been read.
                        EnumerateUserID(userValuePair);

                    }
                    // Set whether or not MFA is on, including the MFA path where nothing was
                    // fetched.
                    RefreshAdminRoleUsers = true;

                }
                // sourceRows is checked right after the fetch is started, so rows only appear here if the
                // cache is already filled by that point.
                if (sourceRows.Rows.Count > 0)
                {
                    // Only display name, e-mail and distinguished name are read from the cache;
                    // alias, identity and account type are left blank.
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> userNameStore = new List<string>();
                    foreach (DataRow newRowProductRow in sourceRows.Rows)
                    {
                        try
                        {
                            ListviewCol Listviewcollec = new ListviewCol();
                            Listviewcollec.lstItem = false;
                            Listviewcollec.lstName = newRowProductRow[0].ToString();
                            Listviewcollec.lstEmailAddr = newRowProductRow[1].ToString();
                            Listviewcollec.lstDistName = newRowProductRow[2].ToString();
                            Listviewcollec.lstAlias = "";
                            Listviewcollec.lstIdentity = "";
                            Listviewcollec.lstAccountType = "";
                            Listviewcollec.lstColor = "No";
                            // As in GenerateData, only the first row for each e-mail address
                            // becomes a list item.
                            if (!userNameStore.Contains(Listviewcollec.lstEmailAddr))
                            {
                                userNameStore.Add(Listviewcollec.lstEmailAddr);

                               

                                this.Dispatcher.Invoke(() =>
                                {
                                    Listviewcollection.Add(Listviewcollec);
                                });
                                
                            }
                        }
                        catch (Exception f)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", f.Message);
                        }
                    }
                
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvUsers.ItemsSource = Listviewcollection;
                    }));
                    // Unlike GenerateData, this path enables export and select-all but leaves
                    // btnApply as it is.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnExport.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        lblFoundCount.Visibility = Visibility.Visible;
                        lblSelectedCount.Visibility = Visibility.Visible;
                        pbLoading.Visibility = Visibility.Hidden;
                        lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblFoundCount.Content = lvUsers.Items.Count + " user(s) found.";
                    }));

                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtNoUsersFound.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception asqd)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateAdminRoleData()", asqd.Message);
                // Unlike GenerateData, a failure here hides the progress bar and status text and
                // shows the no-users notice.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    pbLoading.Visibility = Visibility.Hidden;
                    lblLoadingStatus.Visibility = Visibility.Hidden;
                    txtNoUsersFound.Visibility = Visibility.Visible;
                }));
            }
        }
    }
}
