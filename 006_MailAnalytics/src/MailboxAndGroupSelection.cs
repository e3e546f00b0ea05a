/*
 * Loads recipient lists for the chosen Reports kind from Exchange Online PowerShell or Microsoft
 * Graph, stores them in a cache table on a SQL Server, OLE DB or SQLite connection, and shows them
 * in lvwSelectedUsers, filtered by SelectedListBoxItem. EnumerateRecipients resolves
 * cacheConnection, makes sure the table exists and reads any cached rows into dtgetcache.
 * GenerateData, run by backgroundWorker_DoWork off the UI thread, queries the service only when
 * dtgetcache is empty, writes and re-reads the cache, then builds the list. GenerateData reads
 * dtgetcache at once, so it needs a table there, which EnumerateRecipients supplies. The shared
 * fields cacheConnection, cacheTableName, dtgetcache, sessionIndex and currentdate carry state
 * between these steps.
 */
using MailExport;
using MailSuite.Support;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Linq;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Net.Http;
using System.Net;
using System.Web;
using System.Globalization;
using System.Net.Http.Headers;
using SPOnlineReporter;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : System.Windows.Window
    {
        #region Generate data
        /// <summary>
        /// Fills the recipient list for the current Reports kind. When the cached table dtgetcache is
        /// empty, the method first loads from the service: PowerShell for kinds 0, 1, 3 and 4,
        /// Graph for 2 and 5. It then writes the rows to the connection in cacheConnection and re-reads them
        /// into dtgetcache. Either way it finishes by rebuilding the list view from dtgetcache. The method runs off
        /// the UI thread, so every control access goes through Dispatcher.Invoke.
        /// </summary>
        private void GenerateData()
        {
            // Any exception that escapes the inner handlers lands in the outermost catch, which
            // logs it under "GenerateData()" and returns. The background worker therefore always
            // completes normally, and the list-building step below is skipped for that run.
            try
            {

                // The service is queried only when nothing is cached. A non-empty dtgetcache skips
                // straight to the list-building step, so stale rows stay until dtgetcache is cleared
                // elsewhere.
                if (dtgetcache.Rows.Count == 0)
                {
                    // Dispatcher.Invoke is synchronous, so the progress bar and status label are
                    // shown before any slow connection work begins. Status text is set only for
                    // kinds 0, 2 and 4. For kinds 1, 3 and 5 the label becomes visible with
                    // whatever content it already had.
                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        progressBar.Visibility = System.Windows.Visibility.Visible;
                        // The bar is indeterminate because the number of recipients is not known
                        // in advance. It is hidden again only in the final step, and only when
                        // rows exist.
                        progressBar.IsIndeterminate = true;
                        status.Visibility = System.Windows.Visibility.Visible;

                        if (Reports == 0)
                        {
                            status.Content = "Loading mailboxes...";
                        }
                        else if (Reports == 2)
                        {
                            status.Content = "Loading groups...";
                        }
                        else if (Reports == 4)
                        {
                            status.Content = "Loading public folders...";

                        }
                    }));

                    // psObjects is assigned only in the PowerShell branch, for kinds 0, 1, 3 and
                    // 4.
                    System.Collections.ObjectModel.Collection<PSObject> psObjects;

                    // dtmbx is a staging table for this load only. Its rows go to the cache
                    // connection, and dtgetcache is then re-read from the cache rather than taken
                    // from dtmbx.
                    DataTable dtmbx = new DataTable();
                    PSCredential credential = null;
                    Runspace runSpace = null;
                    // The time is captured once, so every row written by this load carries the
                    // same Current Date value, and the same value ends up in currentdate.
                    DateTime CollectionTime = System.DateTime.Now;
                    string Mbxmail = string.Empty;
                    string objectType = string.Empty;

                    // jsonObjectPage holds the latest Graph users page, and its nextPage drives
                    // the kind 5 loop. objectColl gathers Graph groups for kind 2, and userColl
                    // gathers users for kind 5.
                    var jsonObjectPage = new MailSuite.Support.GraphProperties.RootObject();
                    var objectColl = new List<Microsoft.Graph.Group>();
                    var userColl = new List<MailSuite.Support.GraphProperties.PropertyBag>();

                    // PSCredential takes a SecureString, so the stored plain password is copied
                    // into one a character at a time. The copy is made on the MFA path as well.
                    var passwd = new SecureString();
                    UserName = MailSuite.Support.Valuestore.UserName;
                    Password = MailSuite.Support.Valuestore.Password;
                    var password = Password;


                    foreach (char c in password)
                    {
                        passwd.AppendChar(c);
                    }
                    // Without MFA, a basic credential and a WSMan connection to the Exchange
                    // Online remote PowerShell endpoint produce a runspace just for this call. The
                    // finally block closes and disposes it.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        credential = new System.Management.Automation.PSCredential(UserName, passwd);

                        WSManConnectionInfo wsManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, MailSuite.Support.Valuestore.Url, out runSpace, wsManConnectionInfo);

                        // A runspace that OpenRunspace hands back in the Closed state is opened
                        // here. An exception at this point is outside the inner try, so the
                        // outermost handler catches it and the list is not rebuilt.
                        if (RunspaceState.Closed == runSpace.RunspaceStateInfo.State)
                        {
                            runSpace.Open();

                        }
                    }
                    else
                    {
                        // Session is passed by ref to ConnectToMFA. Its value is not read again in
                        // this method.
                        var Session = string.Empty;
                        // The first MFA call creates the shared runspace. Later calls reuse it and
                        // replace it with a new connection if it has closed.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref Session, out runSpace);
                            MailSuite.Support.Valuestore.RegularRunspace = runSpace;

                        }
                        else
                        {
                            runSpace = MailSuite.Support.Valuestore.RegularRunspace;
                            if (RunspaceState.Closed == runSpace.RunspaceStateInfo.State)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref Session, out runSpace);
                                MailSuite.Support.Valuestore.RegularRunspace = runSpace;
                            }
                        }

                    }

                    // powerShellCommand is created only for kinds 0, 1, 3 and 4. For kinds 2 and 5
                    // the data comes from Graph and the variable stays null.
                    PowerShell powerShellCommand = null;         
                    try
                    {
                        // Reports selects the cmdlet: 0 is Get-Mailbox, 1 is Get-MailUser, 3 is
                        // Get-MailContact and 4 is Get-MailPublicFolder. ResultSize unlimited asks
                        // for every object rather than the cmdlet's default cap. The commands are
                        // only prepared here and are invoked after the staging columns exist.
                        if (Reports == 0)
                        {
                            powerShellCommand = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShellCommand.AddParameter("-ResultSize", "unlimited");
                            powerShellCommand.Runspace = runSpace;
                        }
                        else if (Reports == 1)
                        {
                            powerShellCommand = PowerShell.Create().AddCommand("Get-MailUser");
                            powerShellCommand.AddParameter("-ResultSize", "unlimited");
                            powerShellCommand.Runspace = runSpace;
                        }
                        else if (Reports == 2)                              //// for Distribution Groups-----------
                        {
                            // Kind 2 uses the Graph SDK client built from the tenant and
                            // application ids. Every call blocks the worker thread through
                            // .Result. The first page comes from the Groups request, and later
                            // pages come from NextPageRequest.
                            var groups = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(MailSuite.Support.Valuestore.TenantId, MailSuite.Support.Valuestore.ApplicationId).Groups.Request().GetAsync().Result;

                            bool nextPage = false;
                            do
                            {
                                // nextPage is reset on each pass, so the loop stops on the first
                                // page whose NextPageRequest is null. For example, with three
                                // pages the loop body runs three times, and only the first two
                                // passes set nextPage to true.
                                nextPage = false;
                                //// 1. Group Enumeration    
                                foreach (Microsoft.Graph.Group group in groups.CurrentPage.ToList())
                                {
                                    objectColl.Add(group);
                                }

                
                                if (groups.NextPageRequest != null)
                                {
                                    groups = groups.NextPageRequest.GetAsync().Result;
                                    nextPage = true;
                           
                                }

                            } while (nextPage);

                        }
                        else if (Reports == 3)
                        {
                            powerShellCommand = PowerShell.Create().AddCommand("Get-MailContact");
                            powerShellCommand.AddParameter("-ResultSize", "unlimited");
                            powerShellCommand.Runspace = runSpace;
                        }
                        else if (Reports == 4)
                        {
                            powerShellCommand = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powerShellCommand.AddParameter("-ResultSize", "unlimited");
                            powerShellCommand.Runspace = runSpace;
                        }
                        else if (Reports == 5)
                        {
                            
                           
                            // Kind 5 calls the Graph beta users endpoint directly over HTTP with a
                            // bearer token from GetAuthResult. The first request uses the base
                            // URI. Each later request uses the absolute nextPage link from the
                            // previous response, and the loop ends when a page carries no
                            // nextPage.
                            string result = MailSuite.Support.Common.GetAuthResult();
                            var httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + result);
                            var reqUri = Valuestore.AzureResourceUrl + "/beta/users";
                            
                            do
                            {
                                if (!string.IsNullOrEmpty(jsonObjectPage.nextPage))
                                {
                                    reqUri = jsonObjectPage.nextPage;
                               
                                }
                                // The response body is HTML-decoded before it is deserialized, and
                                // the request blocks on .Result like the group path.
                                var response = httpClient.GetAsync(reqUri, HttpCompletionOption.ResponseContentRead).Result;
                                var jsonString = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                                try
                                {
                                    // A failed status is only logged, with its reason phrase and
                                    // body. The body is still passed to the deserializer below. If
                                    // it lacks a value array, the foreach throws, and the catch at
                                    // the end of this try block ends the load without writing the
                                    // cache.
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", jsonString);
                                    }
                                }
                                catch(Exception ex) 
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                }

                                //// 1. User Enumeration
                                jsonObjectPage = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(jsonString);

                                // Each PropertyBag on the page is appended in order, so userColl
                                // ends up holding the users of every page in the sequence the
                                // service returned them.
                                foreach(var userValue in jsonObjectPage.value)
                                {
                               
                                    try
                                    {
                                        userColl.Add(userValue);

                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }

                                }
                               
                            } while (!string.IsNullOrEmpty(jsonObjectPage.nextPage)); //// Pagination
                        }

                        // These ten columns and their order must match the table created by
                        // MergeIfColumnDoesNotExists. The list view below reads them back by position 0 to
                        // 6: 0 is display name, 1 is email address, 2 is distinguished name, 3 is
                        // alias, 4 is identity, 5 is ObjectType and 6 is recipient type.
                        dtmbx.Columns.Add("Display Name");
                        dtmbx.Columns.Add("E-mail Address");
                        dtmbx.Columns.Add("Distinguished Name");
                        dtmbx.Columns.Add("Alias");
                        dtmbx.Columns.Add("Identity");
                        dtmbx.Columns.Add("ObjectType");
                        dtmbx.Columns.Add("Recipient Type");
                        // The last three columns record which load a row came from, when it was
                        // collected and under which Windows account. The list view does not read
                        // them back.
                        dtmbx.Columns.Add("Session Index");
                        dtmbx.Columns.Add("Current Date");
                        dtmbx.Columns.Add("Context Login");

                        int index = 1;
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            // Invoke runs the cmdlet synchronously in the runspace and buffers
                            // every result before the loop starts.
                            psObjects = powerShellCommand.Invoke();
                            foreach (PSObject protocollog in psObjects)
                            {
                                try
                                {
                                    // A missing property or a null Value makes ToString throw. The
                                    // per-object catch below logs it and drops only that object,
                                    // so one bad recipient does not stop the rest.
                                    var x = (protocollog.Properties["DisplayName"].Value).ToString(); ;
                                    // The discovery search mailbox is excluded here. A set
                                    // CancellationPending on backgroundWorker also makes each remaining row be
                                    // skipped, rather than ending the loop.
                                    if (!backgroundWorker.CancellationPending && (protocollog.Properties["DisplayName"].Value).ToString() != "Discovery Search Mailbox")
                                    {
                                        DataRow dr = dtmbx.NewRow();
                                        dr["Display Name"] = (protocollog.Properties["DisplayName"].Value).ToString();
                                        dr["E-mail Address"] = (protocollog.Properties["primarysmtpaddress"].Value).ToString();
                                        dr["Distinguished Name"] = (protocollog.Properties["DistinguishedName"].Value).ToString();
                                        dr["Alias"] = (protocollog.Properties["Alias"].Value).ToString();
                                        dr["Identity"] = (protocollog.Properties["Identity"].Value).ToString();
                                        if (Reports == 0)
                                        {
                                            // For mailboxes, ObjectType stores the text of
                                            // IsShared, such as "True" or "False". The list view
                                            // later uses this text to split "All Mailboxes" from
                                            // "Shared Mailboxes". Other kinds leave it empty, so
                                            // those two filters show none of their rows.
                                            dr["ObjectType"] = (protocollog.Properties["IsShared"].Value).ToString();
                                        }
                                        else
                                        {
                                            dr["ObjectType"] = "";
                                        }
                                        if (Reports == 2)
                                        {
                                            dr["Recipient Type"] = (protocollog.Properties["RecipientTypeDetails"].Value).ToString();
                                        }
                                        else
                                        {
                                            dr["Recipient Type"] = "";
                                        }

                                        // Every row of one load is stamped with the next session
                                        // index after sessionIndex.
                                        dr["Session Index"] = sessionIndex + 1;
                                        // The time is formatted in the invariant culture with a
                                        // 24-hour clock, so a collection at 14:05:09 is written as
                                        // 14:05:09 and not 2:05:09 PM. The text is then passed to
                                        // ConvertValueToDbtype with the DateTime type name.
                                        dr["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(CollectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(System.DateTime).FullName);
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        dtmbx.Rows.Add(dr);
                                        // AcceptChanges after each Add marks the row Unchanged.
                                        // The bulk copy and the insert loops below read every row
                                        // regardless of its state.
                                        dtmbx.AcceptChanges();
                                    }

                                    index = index + 1;
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                }
                            }

                        }
                        else if (Reports == 5)
                        {
                            //// 2. User Data
                            foreach (var Obj in userColl)
                            {
                                try
                                {
                                    DataRow drMailboxRow = dtmbx.NewRow();

                                    // Graph users fill only some columns: the user principal name
                                    // goes into the e-mail column, the given name into the
                                    // distinguished name column and the object id into Identity.
                                    // Alias, ObjectType and Recipient Type stay null.
                                    drMailboxRow["Display Name"] = Obj.displayName;
                                    drMailboxRow["E-mail Address"] = Obj.userPrincipalName;
                                    drMailboxRow["Distinguished Name"] = Obj.givenName;
                                    drMailboxRow["Identity"] = Obj.id;
                                    drMailboxRow["Session Index"] = sessionIndex + 1;
                                    drMailboxRow["Current Date"] = convertvaluetodbtype(CollectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(System.DateTime).FullName);
                                    drMailboxRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                    dtmbx.Rows.Add(drMailboxRow);
                                    dtmbx.AcceptChanges();
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                }
                            }
                        }
                        else //// for distribution group
                        {
                            // Groups without a Mail address are skipped. Each remaining group is
                            // classed as office365groups when GroupTypes contains "Unified",
                            // otherwise as securitygroup when SecurityEnabled is true, and
                            // otherwise as distributiongroups. Only the last class is written. For
                            // example, a mail-enabled security group produces no row.
                            foreach (var Group in objectColl)
                            {
                                //// 2. Group Data
                                if (!string.IsNullOrEmpty(Group.Mail))
                                {
                                    var id = Group.Id;
                                    var displayName = Group.DisplayName;
                                    var Primary_Email = Group.Mail;
                                    var visible = string.Empty;
                                    if (Group.GroupTypes.ToList().Count > 0 && Group.GroupTypes.Contains("Unified"))
                                    {
                                        objectType = "office365groups";
                                    }
                                    else if (Group.SecurityEnabled == true)
                                    {
                                        objectType = "securitygroup";
                                    }
                                    else
                                    {
                                        objectType = "distributiongroups";

                                    }
                                    var mailEnable = Group.MailEnabled;
                                    var securityEnable = Group.SecurityEnabled;
                                    var whenCreated = Group.RenewedDateTime.Value.UtcDateTime.ToLocalTime();


                                    visible = Group.Visibility;

                                    if (objectType == "distributiongroups")
                                    {
                                        DataRow drMailboxRow = dtmbx.NewRow();
                                        drMailboxRow["Display Name"] = displayName;
                                        drMailboxRow["E-mail Address"] = Primary_Email;
                                        drMailboxRow["ObjectType"] = objectType;
                                        drMailboxRow["Session Index"] = sessionIndex + 1;
                                        drMailboxRow["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(CollectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(System.DateTime).FullName);
                                        dtmbx.Rows.Add(drMailboxRow);
                                        dtmbx.AcceptChanges();
                                    }
                                }
                            }

                        }

                        // RefreshAllUsers is set once the service has been queried, whether or not
                        // any rows came back.
                        RefreshAllUsers = true;
                        if (dtmbx.Rows.Count > 0)
                        {
                            // The connection kind is picked from the lower-cased text of
                            // cacheConnection.ToString(), which names its type. "sqliteconnection"
                            // contains neither "sqlconnection" nor "oledbconnection", so SQLite
                            // connections reach the final else branch.
                            if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection cnn = (SqlConnection)cacheConnection;
                                try
                                {
                                    // Open throws when the connection is already open, and the
                                    // empty catch swallows that, so this step works either way. A
                                    // real open failure is swallowed too, and then surfaces as an
                                    // exception from WriteToServer.
                                    cnn.Open();
                                }
                                catch
                                {
                                }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(cnn))
                                {
                                    // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                    // means no time limit. With no column mappings, SqlBulkCopy
                                    // maps columns by position, so dtmbx's column order must line
                                    // up with the destination table.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = cacheTableName;
                                    bulkCopy.WriteToServer(dtmbx);
                                }
                                // dtgetcache is replaced by what GetRecordsFromSql returns for the
                                // dbo-qualified table with an empty third argument, so the list is
                                // built from the stored cache and not from dtmbx.
                                dtgetcache = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), cnn, "");
                            }
                            else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                // OLE DB gets one INSERT per row. Each row has its own try, so a
                                // failing row is logged and the remaining rows are still inserted.
                                OleDbConnection cnn = (OleDbConnection)cacheConnection;
                                try
                                {
                                    cnn.Open();
                                }
                                catch
                                {
                                }

                                foreach (DataRow row in dtmbx.Rows)
                                {
                                    try
                                    {
                                        OleDbCommand cmd = new OleDbCommand();
                                        StringBuilder sqlQuery = new StringBuilder();
                                        sqlQuery.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sqlQuery.Append("(");

                                        foreach (DataColumn col in dtmbx.Columns)
                                        {
                                            try
                                            {
                                                sqlQuery.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }
                                        }
                                        // This removes the comma from the trailing ", " and leaves
                                        // the space. For example, "([Display Name], ... [Context
                                        // Login], " becomes "([Display Name], ... [Context Login]
                                        // " before ")" is appended.
                                        sqlQuery.Remove(sqlQuery.Length - 2, 1);

                                        sqlQuery.Append(")");
                                        sqlQuery.Append(" VALUES (");
                                        foreach (DataColumn col in dtmbx.Columns)
                                        {
                                            var colval = row[col.ColumnName].ToString();
                                            // An empty cell and a DBNull cell both turn into ""
                                            // through ToString, so both are stored as NULL rather
                                            // than as empty text.
                                            if (colval == "")
                                                colval = null;

                                            // OLE DB binds "?" placeholders by position.
                                            // Parameters are therefore added in the same column
                                            // order as the placeholders appended beside them.
                                            cmd.Parameters.AddWithValue("?", (object)colval ?? DBNull.Value);
                                            sqlQuery.Append("?, ");
                                        }
                                        sqlQuery.Remove(sqlQuery.Length - 2, 1);
                                        string insertcommand = sqlQuery.Append(")").ToString();

                                        // Doubled brackets are collapsed in case the table name
                                        // already carries brackets. For example, a cacheTableName
                                        // of "[T]" would produce "[[T]]", which becomes "[T]".
                                        if (insertcommand.ToLower().Contains("[["))
                                        {
                                            insertcommand = insertcommand.Replace("[[", "[");
                                        }
                                        if (insertcommand.ToLower().Contains("]]"))
                                        {
                                            insertcommand = insertcommand.Replace("]]", "]");
                                        }
                                        cmd.CommandText = insertcommand;
                                        cmd.Connection = cnn;
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                dtgetcache = GetRecordsFromMdb(cacheTableName, cnn, "");
                            }
                            else
                            {
                                // SQLite writes every row inside one transaction with a single
                                // reused command. Only the parameters and the command text change
                                // per row.
                                SQLiteConnection cnn = (SQLiteConnection)cacheConnection;
                                try
                                {
                                    cnn.Open();
                                }
                                catch
                                {
                                }
                                SQLiteTransaction mytransaction = cnn.BeginTransaction();
                                SQLiteCommand mycommand = cnn.CreateCommand();
                                foreach (DataRow row in dtmbx.Rows)
                                {
                                    try
                                    {
                                        // Clearing the parameters restarts the count, so each
                                        // row's placeholders are named @p0 to @p9 for the ten
                                        // columns.
                                        mycommand.Parameters.Clear();
                                        StringBuilder sqlQuery = new StringBuilder();
                                        sqlQuery.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sqlQuery.Append("(");

                                        foreach (DataColumn col in dtmbx.Columns)
                                        {
                                            try
                                            {
                                                sqlQuery.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }

                                        }
                                        sqlQuery.Remove(sqlQuery.Length - 2, 1);

                                        sqlQuery.Append(")");
                                        sqlQuery.Append(" VALUES (");
                                        foreach (DataColumn col in dtmbx.Columns)
                                        {
                                            var colval = row[col.ColumnName].ToString();
                                            if (colval == "")
                                                colval = null;

                                            var paramName = "@p" + mycommand.Parameters.Count;
                                            mycommand.Parameters.AddWithValue(paramName, (object)colval ?? DBNull.Value);

                                            sqlQuery.Append(string.Format("{0}, ", paramName));
                                        }
                                        sqlQuery.Remove(sqlQuery.Length - 2, 1);

                                        var insertcommand = sqlQuery.Append(")").ToString();

                                        if (insertcommand.ToLower().Contains("[["))
                                        {
                                            insertcommand = insertcommand.Replace("[[", "[");
                                        }
                                        if (insertcommand.ToLower().Contains("]]"))
                                        {
                                            insertcommand = insertcommand.Replace("]]", "]");
                                        }
                                        mycommand.CommandText = insertcommand;
                                        mycommand.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }

                                // The commit happens once, after all rows. Rows whose insert threw
                                // were logged and left out, and the rest are committed together.
                                mytransaction.Commit();
                                mycommand.Dispose();
                                dtgetcache = GetRecordsFromSQLite(cacheTableName, cnn, "");
                            }

                            // The last collection time is shown in lblExchangeMailboxCache whether or not any rows
                            // were found.
                            currentdate = CollectionTime;

                            // The label is updated on the UI thread with the collection time of
                            // this load.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblExchangeMailboxCache.Content = currentdate.ToString();
                            }));
                        }
                        else
                        {
                            currentdate = CollectionTime;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblExchangeMailboxCache.Content = currentdate.ToString();
                            }));
                        }

                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                    finally
                    {
                        // The finally block runs whether the load succeeded or not. Only the
                        // per-call runspace of the non-MFA path is closed. The MFA runspace stays
                        // in Valuestore.RegularRunspace so the next call can reuse it.
                        try
                        {
                            currentdate = CollectionTime;
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runSpace.Close();
                                runSpace.Dispose();
                                runSpace = null;
                            }
                            powerShellCommand.Dispose();
                            powerShellCommand = null;
                            credential = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }
                    

                }
              
                // From here on the work runs whether or not the service was queried, so cached
                // rows alone are enough to fill the list.
                var incrc = 1;

                var Listviewcollection = new List<ListviewCol>();

                ADUserColl = new List<ADUserDetails>();

                // EmailAddressList removes duplicates by address. If the cache holds rows from two
                // loads for the same mailbox, only the first one read becomes a list item.
                List<string> EmailAddressList = new List<string>();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // WPF does not allow Items.Add while ItemsSource is set, so ItemsSource is
                    // cleared before items are added one by one.
                    lvwSelectedUsers.ItemsSource = null;
                }));

                if (dtgetcache.Rows.Count > 0)
                {
   
                    foreach (DataRow drRow in dtgetcache.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = "";
                            string lstEmailAddr = "";
                            string lstDistName = "";
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstisgroup = "";
                            string lstColor = "";


                            try
                            {
                                if (TrafficUserCollection.Count > 0)
                                {
                                    // A row whose column 1 address matches an EmailAddress in
                                    // TrafficUserCollection gets lstItem set to true, which
                                    // becomes MBItem on the item. If an element is not a
                                    // TrafficLogUserSelection, Cast throws, the catch logs it and
                                    // lstItem stays false.
                                    if (TrafficUserCollection.Cast<MailSuite.Support.Valuestore.TrafficLogUserSelection>().Where(o => o.EmailAddress == drRow[1].ToString()).ToList().Count > 0)
                                    {
                                        lstItem = true;
                                    }
                                }
                            }
                            catch(Exception ex) 
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "Generatedata", ex.Message);
                            }



                            lstName = drRow[0].ToString();
                            lstEmailAddr = drRow[1].ToString();
                            lstDistName = drRow[2].ToString();
                            lstAlias = drRow[3].ToString();
                            lstIdentity = drRow[4].ToString();
                            lstAccountType = drRow[5].ToString();
                            lstisgroup = drRow[6].ToString();
                            lstColor = "No";



                            // SelectedListBoxItem selects the filter. "All Mailboxes" keeps rows
                            // whose ObjectType reads false in any case, and "Shared Mailboxes"
                            // keeps those reading true. "Distribution Groups" keeps rows whose
                            // column 6 is not ROOMLIST, and any other value keeps every row. Each
                            // branch applies the same address check.
                            if (SelectedListBoxItem == "All Mailboxes")
                            {
                                if (lstAccountType.ToUpper() == "FALSE")
                                    {
                                    if (!EmailAddressList.Contains(lstEmailAddr))
                                    {
                                        EmailAddressList.Add(lstEmailAddr);
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            // The item is added through a synchronous Invoke, one
                                            // call per row, so the worker waits for the UI thread
                                            // each time. The lambda captures drRow safely because
                                            // Invoke returns only after the item has been added.
                                            lvwSelectedUsers.Items.Add(new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = drRow[0].ToString(), MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });

                                        });
                                        incrc++;
                                    }
                                }
                            }
                            else if (SelectedListBoxItem == "Shared Mailboxes")
                            {
                                if (lstAccountType.ToUpper() == "TRUE")
                                {
                                    // This excludes display names containing
                                    // "DiscoverySearchMailbox" without spaces, on top of the
                                    // "Discovery Search Mailbox" rows dropped at load time.
                                    if (!drRow[0].ToString().Contains("DiscoverySearchMailbox"))
                                    {
                                       if (!EmailAddressList.Contains(lstEmailAddr))
                                        {
                                            EmailAddressList.Add(lstEmailAddr);
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                lvwSelectedUsers.Items.Add(new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = drRow[0].ToString(), MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });

                                            });
                                            incrc++;
                                        }
                                    }
                                }
                            }
                            else if(SelectedListBoxItem == "Distribution Groups")
                            {
                                // Rows with an empty Recipient Type, such as the Graph group rows,
                                // pass this test and are listed.
                                if (lstisgroup.ToUpper()!="ROOMLIST")
                                {
                                    if (!EmailAddressList.Contains(lstEmailAddr))
                                    {
                                        EmailAddressList.Add(lstEmailAddr);
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            lvwSelectedUsers.Items.Add(new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = drRow[0].ToString(), MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });

                                        });
                                        incrc++;
                                    }
                                }
                            }
                            else
                            {
                                if (!EmailAddressList.Contains(lstEmailAddr))
                                {
                                    EmailAddressList.Add(lstEmailAddr);
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        lvwSelectedUsers.Items.Add(new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = drRow[0].ToString(), MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });

                                    });
                                    incrc++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }

                    }

                    // DataContext is set to the window so that bindings in the list view resolve
                    // against this window's properties.
                    this.Dispatcher.Invoke((Action)delegate ()
                    {
                        lvwSelectedUsers.DataContext = this;
                    });

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The selection controls are enabled and the progress bar hidden only on
                        // this path, when dtgetcache has rows.
                        btnNext.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
                        progressBar.Visibility = System.Windows.Visibility.Hidden;
                    }));

                }
                else
                {
                    // Nothing could be loaded or read back, so lblNoDataFound is shown in place of the list.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                    }));
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);

            }

        }
        #endregion

        #region Background Worker
        /// <summary>
        /// Backgroundworker Dowork Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            
            // DoWork runs on a pool thread, which is why GenerateData routes every control access
            // through Dispatcher.Invoke. Cancellation is checked only inside GenerateData's
            // PowerShell row loop.
            GenerateData();

        }

        /// <summary>
        /// Background RunWorkerCompleted Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Runs after GenerateData returns, including runs where GenerateData only logged an
            // exception.
            ShowRecipientsLoaded();
           
        }

        /// <summary>
        /// Makes sure a connection exists and the module table is present, then loads any rows
        /// already cached into dtgetcache. When cacheConnection is still null, the connection comes from the server
        /// settings XML file under the log folder, for the current tenant.
        /// </summary>
        private void EnumerateRecipients()
        {
            try
            {
                // The connection is resolved once and kept in cacheConnection, so later calls
                // reuse it without reading the settings file again.
                if (cacheConnection == null)
                {
                    SPOnlineReporter.DatabaseSettings DBSettings = new SPOnlineReporter.DatabaseSettings();

                    string _slogpath = MailSuite.Support.Common.getLogFOlder();
                    // The settings file is ServerSettings.XML, in a settings subfolder under the
                    // folder returned by getLogFOlder.
                    string _reportsettingsfilepath = string.Format("{0}\\{1}\\{2}.XML", _slogpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string _sDatabasename = string.Empty;
                    string _sUserName = string.Empty;
                    string _sPassword = string.Empty;
                    // These locals receive values by ref from GetSqlServerSettingsFromXML. Only
                    // the returned connection is kept, and it is chosen for Valuestore.TenantName.
                    short _isqlNetLM = 0;
                    short _iSQLAuthn = 0;
                    cacheConnection = DBSettings.GetSqlServerSettingsFromXML(_reportsettingsfilepath, ref _isqlNetLM, ref _sDatabasename, ref _sUserName, ref _sPassword, ref _iSQLAuthn, MailSuite.Support.Valuestore.TenantName);

                }

                //// To create ModuleName in Sql Server
                MergeIfColumnDoesNotExists(cacheTableName);

                // The connection type is matched in the same order as the write step in
                // GenerateData. Here the table name is bracketed, and for SQL Server it is also
                // qualified with dbo.
                if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection cnn = (SqlConnection)cacheConnection;
                    dtgetcache = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), cnn, "");
                }
                else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection cnn = (OleDbConnection)cacheConnection;
                    dtgetcache = GetRecordsFromMdb(string.Format("[{0}]", cacheTableName), cnn, "");
                }
                else
                {
                    SQLiteConnection cnn = (SQLiteConnection)cacheConnection;
                    dtgetcache = GetRecordsFromSQLite(string.Format("[{0}]", cacheTableName), cnn, "");

                }


            }
            catch (Exception ex)
            {
                // On failure the error is logged and dtgetcache keeps whatever value it held
                // before this call.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);

            }
        }

        #endregion
    }
}
