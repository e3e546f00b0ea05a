/*
 * Collects recipient data for the conversation page from Exchange Online PowerShell or Microsoft
 * Graph, stores it in a cache table in SQL Server, an OLE DB database or SQLite, and fills the
 * page's user list from the stored rows. GenerateData calls the service only while recordsTable is
 * empty. It picks the source from Reports and builds one in-memory table with ten fixed columns.
 * It writes that table through the provider matched from the Connection object's text, then
 * reloads recordsTable from the database. EnumerateUsersfromDB sets up Connection from saved
 * settings when it is null and loads recordsTable, so rows it finds let GenerateData skip the
 * service call. Screen changes go through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Graph;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// PgUserConversation.xaml
    /// </summary>
    public partial class PgUserConversation : Page
    {
        #region Thread Functions

        /// <summary>
        /// Function to generate Mailbox data from database using sql querry.
        /// </summary>
        public void GenerateData()
        {
           
            // One outer try covers the whole run, so any exception not caught further in is logged
            // and the rest of the method, including hiding the progress bar, is skipped.
            try
            {
                CheckUsersMailbox();
                int iInc;
                List<string> userlist;

                // Collection only runs when no cached rows are loaded. If recordsTable already
                // holds rows, the service is not queried and the list below is rebuilt from those
                // rows alone.
                if (recordsTable.Rows.Count == 0)
                {
                    
                    // Every touch of page controls goes through Dispatcher.Invoke so it runs on
                    // the page's UI thread. The indeterminate bar stays up until the final Invoke
                    // hides it.
                    Dispatcher.Invoke(() =>
                    {
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblProgress.Visibility = Visibility.Visible;
                        lblProgress.Content = "Loading users...";
                    });

                    // In-memory staging table. Its rows are built from whichever source Reports
                    // selects and are later written to the database in one pass per provider.
                    DataTable dtaSQLGeneratedTable = new DataTable();

                    // create a PowerShell runspace for Exchange Online

                    PSCredential psCredential = null;
                    Runspace runspace = null;

                    // Captured once, so every row of one collection run carries the same
                    // timestamp. The same value becomes dateCollectionTime on every exit path.
                    DateTime currentDate = DateTime.Now;
                    string lstObjectType = string.Empty;
                    string bindName = string.Empty;
                    List<PropertyBag> propertyBag = new List<PropertyBag>();
                    List<Group> Groupbag = new List<Group>();

                    

                    RootObject root = new RootObject();

                    // The stored password is copied character by character into a SecureString,
                    // because PSCredential takes its password in that form.
                    System.Security.SecureString securepasswd = new System.Security.SecureString();

                    foreach (char pass in MailSuite.Support.Valuestore.Password)
                    {
                        securepasswd.AppendChar(pass);
                    }

                    // Without MFA a new runspace is opened for this run and closed in the finally
                    // block. With MFA one runspace is cached in Valuestore.RegularRunspace and
                    // reused across runs.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        psCredential = new PSCredential(MailSuite.Support.Valuestore.UserName, securepasswd);
                        // Connection details for the remote Exchange PowerShell endpoint, built
                        // with the credential above and handed to OpenRunspace together with the
                        // plain user name, password and endpoint address.
                        WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCredential);
                        string url = "https://outlook.office365.com/powershell-liveid/";
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, url, out runspace, connectionInfo, "");
                        // A runspace handed back in the Closed state is opened here before any
                        // command is bound to it.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string error = string.Empty;

                        // A new MFA connection is made when nothing is cached yet or the cached
                        // runspace has been closed. Either way the result is stored back in
                        // Valuestore.RegularRunspace for the next run.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref error, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref error, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }

                    // powerShell stays null when Reports is 2 or 5. Those sources fill Groupbag or
                    // propertyBag instead, and the row-building step below only calls Invoke for
                    // Reports 0, 1, 3 and 4.
                    PowerShell powerShell = null;
                    Runspace _runspace = null;
                    try
                    {
                        #region Exchange Online

                      // user-mailbox x
                        if (Reports ==0)
                        {
                            // Reports 0 lists mailboxes. Like the other cmdlet branches it asks
                            // for an unlimited result size, so the cmdlet's default result cap
                            // does not trim large tenants.
                            powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        //mail-user
                        else if (Reports == 1)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailUser");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        // office group
                        else if (Reports == 2)
                        {

                            // Reports 2 reads groups from Microsoft Graph as an application for
                            // the stored tenant and application ids. .Result blocks this thread
                            // until each page arrives.
                            IGraphServiceGroupsCollectionPage emailResult = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                            bool isTrue = false;
                            // Paging loop. Each page's items are appended to Groupbag, and the
                            // loop repeats only while the page offers a NextPageRequest. For
                            // example, three pages of groups give three passes and one combined
                            // list.
                            do
                            {
                               
                                isTrue = false;
                                foreach (var call in emailResult.CurrentPage.ToList())
                                {
                                    Groupbag.Add(call);
                                }
                                if (emailResult.NextPageRequest != null)
                                {
                                    emailResult = emailResult.NextPageRequest.GetAsync().Result;
                                    isTrue = true;
                                }
                            } while (isTrue);


                        }
                        // mail -contact
                        else if (Reports == 3)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailContact");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        // mail public folder
                        else if (Reports==4)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        // Get License Information              
                        else if (Reports == 5)
                        {
                            // Reports 5 calls the Graph beta users endpoint directly over HTTP
                            // with a bearer token. It starts at AzureResourceUrl + "/beta/users"
                            // and then follows root.nextPage until it is empty.
                            string accessToken = Common.GetAuthResult();
                            HttpClient httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                            string uri = Valuestore.AzureResourceUrl + "/beta/users";
                            do
                            {
                                // The first pass uses the base address because root is new and has
                                // no nextPage. Later passes take the link returned by the previous
                                // page.
                                if (!string.IsNullOrEmpty(root.nextPage))
                                {
                                    uri = root.nextPage;
                                }
                                var response = httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;
                                string contents = response.Content.ReadAsStringAsync().Result;
                                try
                                {
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", contents);
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                }
                                // The payload is parsed as it is. A response that was not a
                                // success ends the paging before its body is parsed.
                                root = JsonConvert.DeserializeObject<RootObject>(contents);
                                // Each user object on the page is collected into propertyBag. Rows
                                // are only built once every page has been read.
                                foreach (PropertyBag pro in root.value)
                                {
                                    try
                                    {
                                        propertyBag.Add(pro);
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }
                                }
                            } while (!string.IsNullOrEmpty(root.nextPage));
                        }

                        // The ten columns are added in a fixed order. The list-building step below
                        // reads indexes 0 to 5 in the same order: name, address, distinguished
                        // name, alias, identity and object type.
                        dtaSQLGeneratedTable.Columns.Add("Display Name");
                        dtaSQLGeneratedTable.Columns.Add("E-mail Address");
                        dtaSQLGeneratedTable.Columns.Add("Distinguished Name");
                        dtaSQLGeneratedTable.Columns.Add("Alias");
                        dtaSQLGeneratedTable.Columns.Add("Identity");                       
                        dtaSQLGeneratedTable.Columns.Add("ObjectType");
                        dtaSQLGeneratedTable.Columns.Add("Recipient Type");
                        dtaSQLGeneratedTable.Columns.Add("Session Index");
                        dtaSQLGeneratedTable.Columns.Add("Current Date");
                        dtaSQLGeneratedTable.Columns.Add("Context Login");

                        
                        // The four cmdlet sources share one mapping. Every result becomes a row
                        // whose ObjectType is "user", so contacts and public folders also appear
                        // in the user list later.
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            // Invoke runs the cmdlet in the runspace chosen above and returns all
                            // results at once.
                            foreach (PSObject result in powerShell.Invoke())
                            {
                                string lstDisplayName = result.Properties["DisplayName"].Value.ToString();
                                // A pending cancellation stops rows from being added, but the loop
                                // still walks the remaining results. Mailboxes displayed as
                                // "Discovery Search Mailbox" are never added. A null DisplayName
                                // or other read property throws, and that exception ends the whole
                                // run through the outer catch.
                                if (!backGroundworker.CancellationPending && result.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                                {

                                    DataRow row = dtaSQLGeneratedTable.NewRow();
                                    row["Display Name"] = result.Properties["DisplayName"].Value.ToString();
                                    row["E-mail Address"] = result.Properties["primarysmtpaddress"].Value.ToString();
                                    row["Distinguished Name"] = result.Properties["DistinguishedName"].Value.ToString();
                                    row["Alias"] = result.Properties["Alias"].Value.ToString();
                                    row["Identity"] = result.Properties["Identity"].Value.ToString();
                                    row["ObjectType"] = "user";
                                    // Recipient Type is stored as an empty string here. The
                                    // database writers below turn empty strings into NULL for the
                                    // OLE DB and SQLite paths.
                                    row["Recipient Type"] = "";

                                    

                                    // Every row of this run is tagged with sessionIndex + 1.
                                    row["Session Index"] = sessionIndex + 1;
                                    // The timestamp is formatted with the invariant culture, so
                                    // the text has the same MM/dd/yyyy HH:mm:ss layout on every
                                    // machine before ConvertValueToDbtype receives it.
                                    row["Current Date"] = ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    row["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                    dtaSQLGeneratedTable.Rows.Add(row);
                                    // AcceptChanges marks each new row as Unchanged right after it
                                    // is added.
                                    dtaSQLGeneratedTable.AcceptChanges();
                                }
                            }
                            
                        }
                        else if (Reports == 5)
                        {
                            
                            // Graph users are mapped from propertyBag. Each row has its own try,
                            // so one bad entry is logged and skipped without stopping the others.
                            foreach (var userdetails in propertyBag)
                            {
                                try
                                {
                                    DataRow row = dtaSQLGeneratedTable.NewRow();
                                    row["Display Name"] = userdetails.displayName;
                                    row["E-mail Address"] = userdetails.userPrincipalName;                                  
                                    // The Distinguished Name column receives givenName from the
                                    // Graph record. Alias and Recipient Type are left unset, so
                                    // they stay DBNull.
                                    row["Distinguished Name"] = userdetails.givenName;
                                    row["Identity"] = userdetails.id;
                                    row["ObjectType"] = "user";
                                    row["Session Index"] = sessionIndex + 1;
                                    row["Current Date"] = ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    row["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                    dtaSQLGeneratedTable.Rows.Add(row);
                                    dtaSQLGeneratedTable.AcceptChanges();
                                }
                                catch(Exception EX)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", EX.Message);
                                }
                            }
                            
                        }
                        else
                        {
                            // Reached for Reports 2 and for any Reports value outside 0 to 5. For
                            // values other than 2, Groupbag is empty and no rows are produced.
                            foreach (var calls in Groupbag)
                            {
                                // Groups whose Mail is null or an empty string are skipped.
                                if (!string.IsNullOrEmpty(calls.Mail))
                                {
                                    string bindID = calls.Id;
                                    string bindDisplayName = calls.DisplayName;
                                    string bindprimaryEmailAddress = calls.Mail;
                                    lstObjectType = string.Empty;
                                    // Classification order matters: a group with "Unified" among
                                    // its GroupTypes is an office365groups row even if it is also
                                    // security-enabled. Otherwise SecurityEnabled true gives
                                    // securitygroup, and everything else, including a null
                                    // SecurityEnabled, gives distributiongroups.
                                    if (calls.GroupTypes.ToList().Count > 0 && calls.GroupTypes.Contains("Unified"))
                                    { lstObjectType = "office365groups"; }
                                    else if (calls.SecurityEnabled == true)
                                    { lstObjectType = "securitygroup"; }
                                    else
                                    { lstObjectType = "distributiongroups"; }
                                    bool? UnifiedGroupdMailEnabled = calls.MailEnabled;
                                    bool? UnifiedGroupSecurityEnabled = calls.SecurityEnabled;
                                    // CreatedDateTime and RenewedDateTime are read through .Value,
                                    // so a group missing either value throws. This loop has no
                                    // per-item try, so that exception reaches the outer catch and
                                    // nothing is written.
                                    DateTime WhenCreated = calls.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                                    DateTime WhenUpdated = calls.RenewedDateTime.Value.UtcDateTime.ToLocalTime();
                                    string PrivacyLevel = calls.Visibility;
                                    // Group rows fill only name, address, object type, session
                                    // index and date. The other columns stay DBNull.
                                    DataRow row = dtaSQLGeneratedTable.NewRow();
                                    row["Display Name"] = bindDisplayName;
                                    row["E-mail Address"] = bindprimaryEmailAddress;
                                    row["ObjectType"] = lstObjectType;
                                    row["Session Index"] = sessionIndex + 1;
                                    row["Current Date"] = ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dtaSQLGeneratedTable.Rows.Add(row);
                                    dtaSQLGeneratedTable.AcceptChanges();
                                }
                            }
                        }

                        #endregion

                        // Set once collection finishes without an exception, whether or not any
                        // rows were produced.
                        RefreshAllUsers = true;
                      
                        // Nothing is written when the staging table is empty. In that case
                        // recordsTable stays as it was, and only the collection time label is
                        // updated.
                        if (dtaSQLGeneratedTable.Rows.Count > 0)
                        {
                            #region Write Data To Database

                            // The provider is chosen by searching the lower-cased ToString() text
                            // of Connection for the class name. "sqlconnection" does not occur
                            // inside "sqliteconnection", so the SQLite case is not caught by this
                            // first test.
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection sqlConnection = (SqlConnection)Connection;
                                // Open is wrapped so that a connection that is already open, which
                                // makes Open throw, can be used as it is.
                                try { sqlConnection.Open(); } catch { }
                                using (SqlBulkCopy sqlBulk = new SqlBulkCopy(sqlConnection))
                                {
                                    // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                    // means the copy never times out.
                                    sqlBulk.BatchSize = 100;
                                    sqlBulk.BulkCopyTimeout = 0;

                                    


                                    if (Reports != 5)
                                    { sqlBulk.DestinationTableName = tableName; }
                                    else
                                    {
                                        // Reports 5 writes to Cache_User_Mailbox. This assigns the
                                        // tableName field itself, so later reads and writes on
                                        // this page use that table too.
                                        tableName = "Cache_User_Mailbox";
                                        sqlBulk.DestinationTableName = tableName;
                                    }

                                   
                                    sqlBulk.WriteToServer(dtaSQLGeneratedTable);
                                }

                                #region Fetch Generated Mailbox.

                                // After the write, recordsTable is reloaded from the whole table,
                                // not from the staging rows, so the list shows everything the
                                // table holds.
                                recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");

                                #endregion
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection oleDBConnection = (OleDbConnection)Connection;
                                try { oleDBConnection.Open(); } catch {}
                                // OLE DB path. One INSERT is built and run per row, and each row
                                // has its own try, so a failing row is logged and the rest are
                                // still inserted.
                                foreach (DataRow rowData in dtaSQLGeneratedTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder stringBuilderQuery = new StringBuilder();                                      
                                        if (Reports == 5)
                                        { tableName = "Cache_User_Mailbox"; }
                                        // Table and column names are wrapped in square brackets so
                                        // names with spaces, such as "Display Name", are accepted.
                                        stringBuilderQuery.Append(String.Format("INSERT INTO [{0}] ",tableName));
                                        stringBuilderQuery.Append("(");
                                        foreach (DataColumn column in dtaSQLGeneratedTable.Columns)
                                        {
                                            try { stringBuilderQuery.Append(String.Format("[{0}], ", column.ColumnName)); }
                                            catch (Exception E) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", E.Message); }
                                        }
                                        // Removes the comma of the final ", " and keeps its space.
                                        // For two columns "([A], [B], " becomes "([A], [B] " and
                                        // then "([A], [B] )".
                                        stringBuilderQuery.Remove(stringBuilderQuery.Length - 2, 1);
                                        stringBuilderQuery.Append(")");

                                        stringBuilderQuery.Append(" VALUES (");
                                        List<object> values = new List<object>();
                                        foreach (DataColumn column in dtaSQLGeneratedTable.Columns)
                                        {
                                            string value = rowData[column.ColumnName].ToString();
                                            // Empty text is stored as NULL. A DBNull cell also
                                            // reads as "" through ToString, so unset columns and
                                            // the empty Recipient Type both end up as
                                            // DBNull.Value.
                                            if (value == "") { value = null; }
                                            values.Add((object)value ?? DBNull.Value);
                                            // OLE DB uses positional "?" markers, so the
                                            // parameters added below must follow the column order.
                                            // Their "@p" names play no part in matching.
                                            stringBuilderQuery.Append("?, ");
                                        }
                                        stringBuilderQuery.Remove(stringBuilderQuery.Length - 2, 1);
                                        string query = stringBuilderQuery.Append(")").ToString();
                                        // Collapses doubled brackets, so a tableName that already
                                        // carries brackets still gives a single pair, for example
                                        // "[[X]]" becomes "[X]".
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[","[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        OleDbCommand oleCmd = new OleDbCommand(query, oleDBConnection);
                                        for (int i = 0; i < values.Count; i++)
                                        {
                                            oleCmd.Parameters.AddWithValue("@p" + i, values[i]);
                                        }
                                        oleCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception E) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", E.Message); }
                                }

                                #region Fetch Generated Mailbox.
                                // Reloads recordsTable from the OLE DB table after the inserts.
                                recordsTable = getRecordsFromMdb(tableName, oleDBConnection, "");

                                #endregion
                            }
                            else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                            {
                                SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
                                try { sqliteConnection.Open(); } catch { }
                                // SQLite path. All row inserts run inside one transaction,
                                // committed once after the loop, so the table receives the whole
                                // batch at once rather than row by row.
                                SQLiteTransaction sqlcmdTransaction = sqliteConnection.BeginTransaction();
                                // One command object is reused for every row. Its parameters are
                                // cleared before each row so the @p0, @p1 names start again from
                                // zero.
                                SQLiteCommand sqlcmd = sqliteConnection.CreateCommand();
                                foreach (DataRow rowData in dtaSQLGeneratedTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder stringBuilderQuery = new StringBuilder();
                                      
                                        if (Reports == 5)
                                        { tableName = "Cache_User_Mailbox"; }
                                        stringBuilderQuery.Append(String.Format("INSERT INTO [{0}] ",tableName));
                                        stringBuilderQuery.Append("(");
                                        foreach (DataColumn column in dtaSQLGeneratedTable.Columns)
                                        {
                                            try { stringBuilderQuery.Append(String.Format("[{0}], ", column.ColumnName)); }
                                            catch (Exception E) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", E.Message); }
                                        }
                                        stringBuilderQuery.Remove(stringBuilderQuery.Length - 2, 1);
                                        stringBuilderQuery.Append(")");

                                        stringBuilderQuery.Append(" VALUES (");
                                        sqlcmd.Parameters.Clear();
                                        int paramIndex = 0;
                                        foreach (DataColumn column in dtaSQLGeneratedTable.Columns)
                                        {
                                            string value = rowData[column.ColumnName].ToString();
                                            if (value == "") { value = null; }
                                            string paramName = "@p" + paramIndex;
                                            // SQLite binds named parameters, so the query text
                                            // lists the same @pN names in column order. Empty
                                            // values become DBNull.Value as on the OLE DB path.
                                            sqlcmd.Parameters.AddWithValue(paramName, (object)value ?? DBNull.Value);
                                            stringBuilderQuery.Append(String.Format("{0}, ", paramName));
                                            paramIndex++;
                                        }
                                        stringBuilderQuery.Remove(stringBuilderQuery.Length - 2, 1);
                                        string query = stringBuilderQuery.Append(")").ToString();
                                        if (query.ToLower().Contains("[["))
                                        {
                                            query = query.Replace("[[", "[");
                                        }
                                        if (query.ToLower().Contains("]]"))
                                        {
                                            query = query.Replace("]]", "]");
                                        }
                                        sqlcmd.CommandText = query;
                                        sqlcmd.ExecuteNonQuery();
                                    }
                                    catch (Exception E) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", E.Message); }
                                }
                                // Rows that threw were logged and left out. The commit still
                                // covers every row that succeeded.
                                sqlcmdTransaction.Commit();
                                sqlcmd.Dispose();
                                #region Fetch Generated Mailbox.

                                // Reloads recordsTable from the SQLite table after the commit.
                                recordsTable = getRecordsFromSQLite(tableName, sqliteConnection, "");
                                
                                #endregion
                            }
                            // The collection time shown on the page is the moment captured at the
                            // start of this run, not the time the write finished.
                            dateCollectionTime = currentDate;
                            Dispatcher.Invoke(() =>
                            {

                                lblDataCollectionTime.Content = dateCollectionTime.ToString();
                               
                            });
                            #endregion
                        }
                        else
                        {
                            dateCollectionTime = currentDate;
                            Dispatcher.Invoke(() =>
                            {

                                lblDataCollectionTime.Content = dateCollectionTime.ToString();
                                
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }

                    finally
                    {
                        try
                        {
                            // The finally block runs on success and on failure, so the timestamp
                            // is set even when collection threw.
                            dateCollectionTime = currentDate;
                            // Only the runspace opened for this run is closed. The MFA runspace is
                            // left open because it is cached for later runs.
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                                if (_runspace != null)
                                {
                                    _runspace.Dispose();
                                    _runspace.Close();
                                }
                                _runspace = null;
                            }
                         
                            // The PowerShell object is released whenever one was created. That
                            // happens only for Reports 0, 1, 3 and 4.
                            if (powerShell != null)
                            {
                                powerShell.Dispose();
                            }
                            powerShell = null;                           
                            psCredential = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);

                        }
                    }
                }

                
                // From here the list is built from recordsTable on every call, whether the rows
                // came from this run or were already loaded.
                iInc = 1;
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                userlist = new List<string>();

                // The list is cleared first, so an empty result leaves no stale items behind.
                Dispatcher.Invoke(() =>
                {
                    lvwSelectedConversation.ItemsSource = null;
                  
                });


                if (recordsTable.Rows.Count > 0)
                {
                    foreach (DataRow rowData in recordsTable.Rows)
                    {
                        try
                        {
                            // Only rows whose column 5 reads "USER" in any letter case are listed.
                            // Rows stored with a group type are left out of this list.
                            if (rowData[5].ToString().ToUpper() == "USER")
                            {
                                bool lstItem = false;
                                string lstName = rowData[0].ToString();
                                string lstEmailAddr = rowData[1].ToString();
                                string lstDistName = rowData[2].ToString();
                                string lstAlias = rowData[3].ToString();
                                string lstIdentity = rowData[4].ToString();
                                string lstAccountType = rowData[5].ToString();
                                string lstColor = "No";
                                // Entries are de-duplicated by display name. If two mailboxes are
                                // both named "Sales", only the first row read is listed.
                                if (!userlist.Contains(lstName))
                                {
                                    userlist.Add(lstName);
                                    // Each item is created on the UI thread through
                                    // Dispatcher.Invoke and added to a list that is handed to the
                                    // view after the loop.
                                    Dispatcher.Invoke(() =>
                                    {

                                        ListviewCol _lstCol = new ListviewCol    { Tag = lstName, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType,MBColor = lstColor };

                                        Listviewcollection.Add(_lstCol);
                                    });

                                    iInc += 1;

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);                         
                        }                      
                    }

                   
                    Dispatcher.Invoke(() =>
                    {
                              // The view receives the items sorted by display name. The select-all
                              // box and the user selection control are enabled only once there is
                              // data.
                              lvwSelectedConversation.ItemsSource = Listviewcollection.OrderBy(UserName => UserName.MBName);
                            ChkSelectAll.IsEnabled = true;
                            UserSelection.IsEnabled = true;

                    });

                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {

                        // With no stored rows, only the "no object" label is shown and the
                        // selection controls keep their previous state.
                        lblNoobject.Visibility = Visibility.Visible;

                    });
                }

                Dispatcher.Invoke(() =>
                {
                    lblProgress.Visibility = Visibility.Hidden;
                    Userprogrssbar.Visibility = Visibility.Hidden;
                    lblUserCount.Visibility = Visibility.Visible;
                    // The count is read from the view's items. When recordsTable is empty,
                    // ItemsSource was set to null above, so the label reads "0 user(s) found.".
                    lblUserCount.Content = string.Format("{0} user(s) found.", lvwSelectedConversation.Items.Count);

                });

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
           
        }

        #endregion

      
        /// <summary>
        /// Function to get user creation date from Exchange Online Powershell.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="runspace"></param>
        /// <returns></returns>
        private DateTime GetUserCreationDate(object userName, Runspace runspace)
        {
            // DateTime.Now is returned when the command yields nothing or throws, so callers can't
            // tell a real date from a failed lookup.
            DateTime Date = DateTime.Now;
            try
            {
                // Runs Get-User for one identity in the given runspace. If several results came
                // back, the last one's WhenCreated wins.
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", userName);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeLine = runspace.CreatePipeline();
                pipeLine.Commands.Add(command);
                foreach (PSObject result in pipeLine.Invoke())
                {
                    // The value is converted with the current culture, so any text form of the
                    // date is read in the machine's own date layout.
                    Date = Convert.ToDateTime(result.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return Date;
        }

        /// <summary>
        /// Function to get user last logon date from Exchange Online Powershell.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="runspace"></param>
        /// <returns></returns>
        private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
        {
            // Same fallback as the creation-date lookup: DateTime.Now is returned if there is no
            // result or an error occurs.
            DateTime Date = DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", userName);

                Pipeline pipeLine = runspace.CreatePipeline();
                pipeLine.Commands.Add(command);
                foreach (PSObject result in pipeLine.Invoke())
                {
                    // Convert.ToDateTime turns a null LastLogOnTime, such as for a mailbox never
                    // signed in to, into DateTime.MinValue rather than throwing.
                    Date = Convert.ToDateTime(result.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);

            }
            return Date;
        }
        #region BackGround Worker

        /// <summary>
        /// Event to run the admin role BackGroundworker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundworkerAdmin_DoWork(object sender, DoWorkEventArgs e)
        {
            // The admin-role worker's work is done entirely by GenerateAdminRoleData, on the
            // worker's thread.
            GenerateAdminRoleData();
        }
        /// <summary>
        /// Event to show progress of the background worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundworkerAdmin_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Event to complete the background worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundworkerAdmin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // When the admin-role worker finishes, HideProgressEx runs. It is called whether the
            // work ended normally or with an error.
            HideProgressEx();
        }


        #endregion
       
        /// <summary>
        /// Function to enumerate users from the databse.
        /// </summary>
        private void EnumerateUsersfromDB()
        {
            try
            {
                // A connection is built only when none exists. The settings come from
                // ServerSettings.XML inside a settings folder under the log folder, and are chosen
                // for the current tenant name.
                if(Connection==null)
                {
                    SPOnlineReporter.DatabaseSettings databaseSetting = new SPOnlineReporter.DatabaseSettings();
                    string folderName = getLogFOlder();
                    string fileName = string.Format(@"{0}\{1}\{2}.XML", folderName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;
                    short authenticationMode = 0;
                    short dbType = 0;
                    Connection = databaseSetting.GetSqlServerSettingsFromXML(fileName, ref dbType, ref serverName, ref userName, ref password, ref authenticationMode, Valuestore.TenantName);

                }
                // TableCreate is called with the current tableName before any read, so the read
                // below targets that table.
                TableCreate(tableName);

                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)Connection;
                    // SQL Server reads use a schema-qualified "[dbo].[name]" name, while the OLE
                    // DB and SQLite reads below pass "[name]".
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDBConnection = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), oleDBConnection, "");
                }
                else if (Connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSQLite(string.Format("[{0}]", tableName), sqliteConnection, "");

                }
            }
            catch (Exception ex)
            {
                // Errors while loading settings or reading the table are only logged. recordsTable
                // keeps whatever it held before, so GenerateData then decides from that value
                // whether to query the service.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }

    }
}
