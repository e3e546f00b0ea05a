/*
 * Fills the recipient picker window. GenerateData collects recipients from the source chosen by
 * Reports: mailboxes, mail users, contacts or public folders through Exchange PowerShell, or
 * groups and users through Microsoft Graph. It writes them to a local cache table through SQL
 * Server, OLE DB or SQLite, reads that table back into recordsTable and shows deduplicated,
 * name-sorted entries in lvwSelectedUsers. EnumerateUsersfromDB makes sure Connection and the
 * table exist and loads recordsTable from it; because GenerateData collects only while
 * recordsTable is empty, loaded rows lead it to offer the cache instead. Two helpers read one
 * user's creation or last logon date through a runspace, and the admin worker handlers run
 * GenerateAdminRoleData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Security;
using MailSuite.Support;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Text;
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;
using MailSuite.Support.GraphProperties;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.Graph;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Controls;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : Window
    {
        /// <summary>
        /// Touches controls only through Dispatcher.Invoke, so it can run on a worker thread.
        /// Collection happens only when recordsTable is empty, and in both cases the method ends by
        /// rebuilding the list view from recordsTable. Every failure is caught and logged here
        /// rather than thrown to the caller.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // An empty recordsTable means nothing is loaded from the cache, so data is
                // collected and stored first; otherwise the code goes straight to building the
                // list.
                if (recordsTable.Rows.Count == 0)
                {
                    // The progress bar is indeterminate because the number of recipients is not
                    // known until collection ends.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = string.Format("Loading users...");
                    }));
                    // Rows are built in this table first and written to the cache only afterwards,
                    // so a failure while fetching leaves the stored table untouched.
                    DataTable userTable = new DataTable();
                    string session;
                    PSCredential credentials = null;
                    Runspace runspace = null;
                    // groups and newProperty gather every fetched page of Graph results before any
                    // row is built, and parserotj holds the latest users page together with its
                    // next-page link.
                    List<Microsoft.Graph.Group> groups = new List<Microsoft.Graph.Group>();
                    List<PropertyBag> newProperty = new List<PropertyBag>();
                    RootObject parserotj = new RootObject();
                    // Without MFA a fresh runspace is opened from the stored user name and
                    // password and closed again in the finally block; with MFA one runspace is
                    // kept in Valuestore.RegularRunspace and reused across calls.
                    if (!Valuestore.UseMFA)
                    {
                        // PSCredential accepts the password only as a SecureString, so the plain
                        // Password is copied into one character by character.
                        SecureString passWord = new SecureString();
                        foreach (char c in Password.ToCharArray())
                            passWord.AppendChar(c);
                        credentials = new PSCredential(UserName, passWord);
                        WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new
                        Uri("https://outlook.office365.com/powershell-liveid/"),
                        "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                        credentials);
                        string uri = "https://outlook.office365.com/powershell-liveid/";
                        // Both the connection info and the plain credentials go to
                        // Common.OpenRunspace, which hands the opened runspace back through its
                        // out parameter.
                        Common.OpenRunspace(UserName, Password, uri, out runspace, connectionInfo, string.Empty);
                    }
                    else
                    {
                        session = string.Empty;
                        // The first MFA call connects and stores the runspace so later calls do
                        // not have to sign in again.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref session, out runspace, string.Empty);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // A shared runspace that was closed cannot be reopened, so a new one
                            // is connected and shared in its place.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref session, out runspace, string.Empty);
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    // Stays null for Reports 2 and 5, which read from Graph instead of PowerShell.
                    PowerShell powerShellInstance = null;
                    // Taken once, so every row of this run and the collection time shown
                    // afterwards carry the same timestamp.
                    DateTime collectionDateTime = DateTime.Now;
                    try
                    {                       
                            // Reports picks the source: 0 mailboxes, 1 mail users, 3 mail contacts
                            // and 4 mail-enabled public folders through Exchange cmdlets, 2 groups
                            // through the Graph client, and 5 users through the Graph beta
                            // endpoint. Any other value fetches nothing and falls through to the
                            // group branch with an empty list, so no rows are written.
                            if (Reports == 0)
                            {
                                powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                                // An unlimited result size makes the cmdlet return every recipient
                                // instead of stopping at its default limit.
                                powerShellInstance.AddParameter("-ResultSize", "unlimited");
                                powerShellInstance.Runspace = runspace;
                            }
                            else if (Reports == 1)
                            {
                                powerShellInstance = PowerShell.Create().AddCommand("Get-MailUser");
                                powerShellInstance.AddParameter("-ResultSize", "unlimited");
                                powerShellInstance.Runspace = runspace;
                            }
                            else if (Reports == 2)
                            {
                                // The first page of groups is fetched synchronously by blocking on
                                // Result; later pages are followed in the loop below.
                                var page = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                                bool isPageRequest = false;
                                // Each pass adds the current page and then requests the next one
                                // if it exists; the loop ends after a page with no
                                // NextPageRequest, so a tenant with a single page runs it once.
                                do
                                {
                                    isPageRequest = false;
                                    foreach (Microsoft.Graph.Group groupR in page.CurrentPage.ToList())
                                    {
                                        groups.Add(groupR);
                                    }
                                    if (page.NextPageRequest != null)
                                    {
                                        page = page.NextPageRequest.GetAsync().Result;
                                        isPageRequest = true;
                                    }
                                } while (isPageRequest);
                            }
                            else if (Reports == 3)
                            {
                                powerShellInstance = PowerShell.Create().AddCommand("Get-MailContact");
                                powerShellInstance.AddParameter("-ResultSize", "unlimited");
                                powerShellInstance.Runspace = runspace;
                            }
                            else if (Reports == 4)
                            {
                                powerShellInstance = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                                powerShellInstance.AddParameter("-ResultSize", "unlimited");
                                powerShellInstance.Runspace = runspace;
                            }
                            else if (Reports == 5)
                            {
                                // The token from GetAuthResult is set as a bearer header on this
                                // client, so every page request carries it.
                                var authenticationProvider = Common.GetAuthResult();
                                HttpClient httpclient = new HttpClient();
                                httpclient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authenticationProvider);
                                string newMethod = Valuestore.AzureResourceUrl + "/beta/users";
                                // The first pass requests the base users URL because
                                // parserotj.nextPage starts empty; each later pass follows the
                                // nextPage of the previous response until one arrives without it.
                                do
                                {
                                    if (!string.IsNullOrEmpty(parserotj.nextPage))
                                    {
                                        newMethod = parserotj.nextPage;
                                    }

                                    // Each page request blocks on Result and waits for the full
                                    // content before parsing.
                                    HttpResponseMessage httpresponse = httpclient.GetAsync(newMethod, HttpCompletionOption.ResponseContentRead).Result;


                                    // The body is parsed with its backslashes kept, so a value
                                    // that really contains a backslash reaches the table with it.
                                    string rawdata = httpresponse.Content.ReadAsStringAsync().Result;

                                    try
                                    {
                                        // A failed status is only logged with its reason phrase
                                        // and body; the body is still deserialized below.
                                        if (!httpresponse.IsSuccessStatusCode)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", httpresponse.ReasonPhrase);
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", rawdata);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }

                                    // parserotj is replaced on every pass, so the loop condition
                                    // always tests the link of the latest page.
                                    parserotj = JsonConvert.DeserializeObject<RootObject>(rawdata);

                                    // Copies this page's users into newProperty, which holds all
                                    // pages before rows are built from it.
                                    foreach (PropertyBag properties in parserotj.value)
                                    {
                                        try
                                        {
                                            newProperty.Add(properties);
                                        }
                                        catch (Exception exp)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", exp.Message);
                                        }
                                    }
                                } while (!string.IsNullOrEmpty(parserotj.nextPage));
                            }
                            // All sources share these ten columns in this order. The SQL Server
                            // bulk copy below has no column mappings, so it matches them to the
                            // table by position, and the list view later reads the first six by
                            // index.
                            userTable.Columns.Add("Display Name");
                            userTable.Columns.Add("E-mail Address");
                            userTable.Columns.Add("Distinguished Name");
                            userTable.Columns.Add("Alias");
                            userTable.Columns.Add("Identity");
                            userTable.Columns.Add("ObjectType");
                            userTable.Columns.Add("Recipient Type");
                            userTable.Columns.Add("Session Index");
                            userTable.Columns.Add("Current Date");
                            userTable.Columns.Add("Context Login");
                            // Invoke runs the cmdlet prepared above synchronously; each result
                            // becomes one row with ObjectType fixed to user and an empty Recipient
                            // Type.
                            if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                            {
                                foreach (PSObject mailbox in powerShellInstance.Invoke())
                                {
                                    // The built-in discovery mailbox is left out by its display
                                    // name.
                                    if (((dynamic)mailbox.Properties["DisplayName"].Value).ToString() != "Discovery Search Mailbox")
                                    {
                                        DataRow dtRow = userTable.NewRow();
                                        dtRow["Display Name"] = ((dynamic)mailbox.Properties["DisplayName"].Value).ToString();
                                        dtRow["E-mail Address"] = ((dynamic)mailbox.Properties["primarysmtpaddress"].Value).ToString();
                                        dtRow["Distinguished Name"] = ((dynamic)mailbox.Properties["DistinguishedName"].Value).ToString();
                                        dtRow["Alias"] = ((dynamic)mailbox.Properties["Alias"].Value).ToString();
                                        dtRow["Identity"] = ((dynamic)mailbox.Properties["Identity"].Value).ToString();
                                        dtRow["ObjectType"] = "user";
                                        dtRow["Recipient Type"] = "";
                                        // Session Index is one more than the sessionIndex field,
                                        // so 0 is stored as 1.
                                        dtRow["Session Index"] = sessionIndex + 1;
                                        // The timestamp is formatted with the invariant culture,
                                        // month first and on a 24-hour clock, before
                                        // ConvertValueToDbtype converts it for the database, so
                                        // the text does not depend on the machine's regional
                                        // settings.
                                        dtRow["Current Date"] = ConvertValueToDbtype(collectionDateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        // Records the Windows account that ran the collection, as
                                        // domain and user name joined by a backslash.
                                        dtRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        userTable.Rows.Add(dtRow);
                                        userTable.AcceptChanges();
                                    }
                                }
                            }
                            else if (Reports == 5)
                            {
                                // Builds a row from every collected Graph user, leaving Alias,
                                // ObjectType and Recipient Type empty; a row that fails is logged
                                // and skipped so the rest still load.
                                foreach (PropertyBag pb in newProperty)
                                {
                                    try
                                    {
                                        DataRow dtRow = userTable.NewRow();
                                        dtRow["Display Name"] = pb.displayName;
                                        dtRow["E-mail Address"] = pb.userPrincipalName;
                                        dtRow["Distinguished Name"] = pb.givenName;
                                        dtRow["Identity"] = pb.id;
                                        dtRow["Session Index"] = sessionIndex + 1;
                                        dtRow["Current Date"] = ConvertValueToDbtype(collectionDateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        dtRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        userTable.Rows.Add(dtRow);
                                        userTable.AcceptChanges();
                                    }
                                    catch (Exception exr)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", exr.Message);
                                    }
                                }
                            }
                            else
                            {
                                foreach (Microsoft.Graph.Group gr in groups)
                                {
                                    // Groups whose Mail is null or an empty string are skipped.
                                    if (!string.IsNullOrEmpty(gr.Mail))
                                    {
                                        var identity = gr.Id;
                                        var dispName = gr.DisplayName;
                                        var email = gr.Mail;

                                        string groupTypeName = string.Empty;
                                        // The checks are ordered: a group whose GroupTypes
                                        // contains Unified is office365groups even if it is also
                                        // security-enabled, any other security-enabled group is
                                        // securitygroup, and every remaining group is
                                        // distributiongroups.
                                        if (gr.GroupTypes.ToList().Count > 0 && gr.GroupTypes.Contains("Unified"))
                                        {
                                            groupTypeName = "office365groups";
                                        }
                                        else if (gr.SecurityEnabled == true)
                                        {
                                            groupTypeName = "securitygroup";
                                        }
                                        else
                                        {
                                            groupTypeName = "distributiongroups";
                                        }
                                        var isEmailEnabled = gr.MailEnabled;
                                        var securityEnabled = gr.SecurityEnabled;
                                        // A group with no created or renewed date gets the
                                        // default value here, so it is still listed.
                                        var createdOn = gr.CreatedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        var modifiedOn = gr.RenewedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
                                        var visibility = gr.Visibility;

                                        // Group rows fill only name, address, type, session index
                                        // and date; Distinguished Name, Alias, Identity, Recipient
                                        // Type and Context Login stay empty.
                                        DataRow dtRow = userTable.NewRow();
                                        dtRow["Display Name"] = dispName;
                                        dtRow["E-mail Address"] = email;
                                        dtRow["ObjectType"] = groupTypeName;
                                        dtRow["Session Index"] = sessionIndex + 1;
                                        dtRow["Current Date"] = ConvertValueToDbtype(collectionDateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        userTable.Rows.Add(dtRow);
                                        userTable.AcceptChanges();
                                    }
                                }
                            }
                            // Set after any collection that gets this far, even one that found
                            // nothing, so the cache question further down is not asked about
                            // freshly collected data.
                            RefreshAllUsers = true;
                            // With no rows nothing is written and recordsTable stays empty; only
                            // the collection time is shown.
                            if (userTable.Rows.Count > 0)
                            {
                                // The provider is picked from the connection's ToString text,
                                // which for these classes is the type name. Anything that is
                                // neither SQL Server nor OLE DB is cast to SQLite, and a
                                // connection of another type fails that cast and ends in the catch
                                // below.
                                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                                {
                                    SqlConnection sqlConn = (SqlConnection)Connection;
                                    // An exception from Open, such as the one for a connection
                                    // that is already open, is ignored so an open connection is
                                    // reused; a real connection failure then surfaces at the bulk
                                    // copy instead.
                                    try
                                    {
                                        sqlConn.Open();
                                    }
                                    catch
                                    {
                                    }
                                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConn))
                                    {
                                        // Rows are sent in batches of 100, and a timeout of 0 lets
                                        // the copy run without a time limit.
                                        bulkCopy.BatchSize = 100;
                                        bulkCopy.BulkCopyTimeout = 0;
                                        if (Reports != 5)
                                        {
                                            bulkCopy.DestinationTableName = tableName;
                                        }
                                        else
                                        {
                                            // Report 5 always writes to Cache_User_Mailbox; since
                                            // tableName is a field, the reload below and later
                                            // calls on this window use that name as well.
                                            tableName = "Cache_User_Mailbox";
                                            bulkCopy.DestinationTableName = tableName;
                                        }
                                        bulkCopy.WriteToServer(userTable);
                                    }
                                    // Reads the stored table back, so the list shows everything
                                    // the cache now holds and not only this run's rows.
                                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConn, "");
                                }
                                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                                {
                                    System.Data.OleDb.OleDbConnection sqlConn = (System.Data.OleDb.OleDbConnection)Connection;
                                    try
                                    {
                                        sqlConn.Open();
                                    }
                                    catch
                                    {
                                    }
                                    // OLE DB rows are inserted one statement at a time; a failing
                                    // row is logged and the loop continues with the next, while
                                    // rows already inserted stay.
                                    foreach (DataRow dtRow in userTable.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder sbMBUserInsert = new StringBuilder();

                                            if (Reports == 5)
                                            {
                                                tableName = "Cache_User_Mailbox";
                                            }
                                            sbMBUserInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            sbMBUserInsert.Append("(");

                                            foreach (DataColumn colMBUser in userTable.Columns)
                                            {
                                                try
                                                {
                                                    sbMBUserInsert.Append(string.Format("[{0}], ", colMBUser.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                                }
                                            }
                                            // Removes the comma of the trailing comma and space,
                                            // so a list ending in "[Context Login], " ends in
                                            // "[Context Login] " before the closing parenthesis is
                                            // added.
                                            sbMBUserInsert.Remove(sbMBUserInsert.Length - 2, 1);
                                            sbMBUserInsert.Append(")");
                                            sbMBUserInsert.Append(" VALUES (");

                                            // OLE DB placeholders are positional, so values are
                                            // collected in the same column order as the names
                                            // above and added to the command in that order.
                                            List<object> parameterValues = new List<object>();
                                            foreach (DataColumn colMBUser in userTable.Columns)
                                            {
                                                string strValue = dtRow[colMBUser.ColumnName].ToString();
                                                // Empty text, which includes any column left unset
                                                // because DBNull prints as empty, is stored as NULL.
                                                if (strValue == "")
                                                {
                                                    strValue = null;
                                                }
                                                parameterValues.Add(strValue == null ? (object)DBNull.Value : strValue);
                                                sbMBUserInsert.Append("?, ");
                                            }
                                            sbMBUserInsert.Remove(sbMBUserInsert.Length - 2, 1);
                                            string commandText = sbMBUserInsert.Append(")").ToString();
                                            // Collapses doubled brackets, which appear when
                                            // tableName already carries its own brackets: a name
                                            // such as [Cache] becomes [[Cache]] in the format
                                            // above and is turned back into [Cache].
                                            if (commandText.ToLower().Contains("[["))
                                            {
                                                commandText = commandText.Replace("[[", "[");
                                            }
                                            if (commandText.ToLower().Contains("]]"))
                                            {
                                                commandText = commandText.Replace("]]", "]");
                                            }
                                            System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand(commandText, sqlConn);
                                            foreach (object parameterValue in parameterValues)
                                            {
                                                command.Parameters.AddWithValue("?", parameterValue);
                                            }
                                            command.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                        }
                                    }
                                    recordsTable = getRecordsFromMdb(tableName, sqlConn, "");
                                }
                                else
                                {
                                    System.Data.SQLite.SQLiteConnection sqlConn = (System.Data.SQLite.SQLiteConnection)Connection;
                                    try
                                    {
                                        sqlConn.Open();
                                    }
                                    catch
                                    {
                                    }
                                    // All SQLite inserts run inside one transaction committed
                                    // after the loop, so the rows are not committed one statement
                                    // at a time.
                                    System.Data.SQLite.SQLiteTransaction trans = sqlConn.BeginTransaction();
                                    // One command is reused for every row; its parameters are
                                    // cleared and rebuilt for each row before it runs.
                                    System.Data.SQLite.SQLiteCommand command = sqlConn.CreateCommand();

                                    foreach (DataRow dtRow in userTable.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder sbMBUserInsert = new StringBuilder();

                                            if(Reports == 5)
                                            {
                                                tableName = "Cache_User_Mailbox";
                                            }

                                            sbMBUserInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                            sbMBUserInsert.Append("(");

                                            foreach (DataColumn colMBUser in userTable.Columns)
                                            {
                                                try
                                                {
                                                    sbMBUserInsert.Append(string.Format("[{0}], ", colMBUser.ColumnName));
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                                }
                                            }
                                            sbMBUserInsert.Remove(sbMBUserInsert.Length - 2, 1);
                                            sbMBUserInsert.Append(")");
                                            sbMBUserInsert.Append(" VALUES (");

                                            command.Parameters.Clear();
                                            int parameterIndex = 0;
                                            foreach (DataColumn colMBUser in userTable.Columns)
                                            {
                                                string strValue = dtRow[colMBUser.ColumnName].ToString();
                                                if (strValue == "")
                                                {
                                                    strValue = null;
                                                }
                                                // Parameters are named @p0 to @p9 for the ten
                                                // columns, and the same names are written into the
                                                // VALUES list so each value lines up with its
                                                // column.
                                                string parameterName = "@p" + parameterIndex;
                                                parameterIndex++;
                                                command.Parameters.AddWithValue(parameterName, strValue == null ? (object)DBNull.Value : strValue);
                                                sbMBUserInsert.Append(string.Format("{0}, ", parameterName));
                                            }
                                            sbMBUserInsert.Remove(sbMBUserInsert.Length - 2, 1);
                                            {
                                                string commandText = sbMBUserInsert.Append(")").ToString();
                                                if (commandText.ToLower().Contains("[["))
                                                {
                                                    commandText = commandText.Replace("[[", "[");
                                                }
                                                if (commandText.ToLower().Contains("]]"))
                                                {
                                                    commandText = commandText.Replace("]]", "]");
                                                }
                                                command.CommandText = commandText;
                                                command.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            // A failing row is logged and skipped while the
                                            // transaction stays open for the remaining rows.
                                            continue;
                                        }
                                    }
                                    // The commit runs even if some rows failed, keeping every row
                                    // that was inserted.
                                    trans.Commit();
                                    command.Dispose();

                                    // The table is reloaded after the commit so the list reflects
                                    // what SQLite now holds.
                                    recordsTable = getRecordsFromSqlite(tableName, sqlConn, "");
                                }
                                // The collection time is stored and then shown on the UI thread
                                // once the data has been written.
                                dateCollectionTime = collectionDateTime;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                                }));
                            }
                            else
                            {
                                dateCollectionTime = collectionDateTime;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                                }));
                            }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                    finally
                    {
                        // Cleanup runs however the collection ended, and any error during it is
                        // only logged.
                        try
                        {
                            dateCollectionTime = collectionDateTime;
                            // Only the runspace opened with the password is closed; the MFA
                            // runspace stays open in Valuestore for later calls.
                            if (!Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            powerShellInstance.Dispose();
                            powerShellInstance = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }
                }
                // From here the list is built from recordsTable, whether its rows were just stored
                // or were already loaded from the cache.
                int intItem = 1;
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                List<string> checkeditems = new List<string>();
                // The old item source is cleared before the rebuild so earlier items are not shown
                // while the new list is prepared.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lvwSelectedUsers.ItemsSource = null;
                }));
                
                // A collection that reaches the table writing sets the flag, so this question
                // comes up when cached rows are being shown and the flag has not been set before.
                if (RefreshAllUsers == false)
                {
                    MessageBoxResult CacheLoadMessage = MessageBox.Show("Do you want to load users from local database?", "All Users", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (CacheLoadMessage == MessageBoxResult.No)
                    {
                        // Clearing recordsTable makes the recursive call take the collection
                        // branch, which replaces the cached rows with freshly collected ones.
                        recordsTable.Clear();
                        GenerateData();
                    }
                    else
                    {
                        // Accepting the cache sets the flag, so the question is not asked again
                        // while it stays true.
                        RefreshAllUsers = true;
                    }
                }
                if (recordsTable.Rows.Count > 0)
                {
                    // Rows are read by position: 0 name, 1 address, 2 distinguished name, 3 alias,
                    // 4 identity and 5 object type, matching the column order written during
                    // collection.
                    foreach (DataRow recordRow in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false ;
                            string lstName = recordRow[0].ToString();
                            string lstEmailAddr = recordRow[1].ToString();
                            string lstDistName = recordRow[2].ToString();
                            string lstAlias = recordRow[3].ToString();
                            string lstIdentity = recordRow[4].ToString();
                            string lstAccountType = recordRow[5].ToString(); 
                            string lstColor = "No";
                            // Duplicates are dropped by e-mail address: only the first row with a
                            // given address becomes an item, and all rows with an empty address
                            // collapse into one.
                            if (!checkeditems.Contains(lstEmailAddr))
                            {
                                checkeditems.Add(lstEmailAddr);
                                // Each entry is created on the UI thread and starts unchecked with
                                // MBColor set to No.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol listviewString = new ListviewCol
                                    {
                                        Tag = lstEmailAddr,
                                        MBItem = lstItem,
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr,
                                        MBDistingName = lstDistName,
                                        MBAlias = lstAlias,
                                        MBIdentity = lstIdentity,
                                        MBType = lstAccountType,
                                        MBColor = lstColor,
                                    };
                                    Listviewcollection.Add(listviewString);
                                }));
                                intItem = intItem + 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            continue;
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Items are shown sorted by display name; the sort runs when the list view
                        // enumerates the source.
                        lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName);
                    }));
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // The selected count comes from UserCollection, while the found count is
                        // the number of list items left after duplicates were removed.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // When recordsTable holds no rows only the no-objects label is shown, and
                        // the OK button and select-all box are left as they were.
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
        }

        /// <summary>
        /// Runs Get-User for one identity on the given runspace and returns its WhenCreated value
        /// converted with the current culture. If the cmdlet returns nothing or fails, the time of
        /// the call is returned instead, and with several results the last one wins.
        /// </summary>
        private DateTime GetUserCreationDate(object userName, Runspace runspace)
        {
            DateTime logonDate = DateTime.Now;
            try
            {
                Command getMailboxcmdlet = new Command("Get-User");
                getMailboxcmdlet.Parameters.Add("Identity", userName);
                getMailboxcmdlet.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(getMailboxcmdlet);
                foreach (PSObject mailbox in pipeline.Invoke())
                {
                    logonDate = Convert.ToDateTime(((dynamic)mailbox.Properties["WhenCreated"].Value), CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return logonDate;
        }

        /// <summary>
        /// Runs Get-MailboxStatistics for one identity and returns its LastLogOnTime converted with
        /// the current culture. The time of the call is returned when nothing comes back or the
        /// call fails, and the last result wins if there are several.
        /// </summary>
        private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
        {
            DateTime logonDate = DateTime.Now;
            try
            {
                Command getMailboxcmdlet = new Command("Get-MailboxStatistics");
                getMailboxcmdlet.Parameters.Add("Identity", userName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(getMailboxcmdlet);
                foreach (PSObject mailbox in pipeline.Invoke())
                {
                    logonDate = Convert.ToDateTime(((dynamic)mailbox.Properties["LastLogOnTime"].Value), CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return logonDate;
        }

        /// <summary>
        /// Runs on the worker's background thread, so GenerateAdminRoleData does its work off the
        /// UI thread.
        /// </summary>
        private void backgroundworkerAdmin_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateAdminRoleData();
        }

        private void backgroundworkerAdmin_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs after the worker finishes, whether or not its work threw, and hides the progress
        /// display.
        /// </summary>
        private void backgroundworkerAdmin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

        /// <summary>
        /// Loads recordsTable from the local cache without contacting any online service. Because
        /// GenerateData collects only while recordsTable is empty, rows loaded here make it offer
        /// the cached data instead of collecting again.
        /// </summary>
        private void EnumerateUsersfromDB()
        {
            try
            {
                // A missing connection is built from the server settings XML kept under the log
                // folder for the current tenant; the ref locals passed in are not read afterwards
                // in this method.
                if (Connection == null)
                {
                    SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                    string strReportPath = getLogFOlder();
                    string fileName = string.Format("{0}\\{1}\\{2}.XML", strReportPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string passWord = string.Empty;
                    short authenticationMode = 0;
                    short connMode = 0;
                    Connection = ds.GetSqlServerSettingsFromXML(fileName, ref connMode, ref serverName, ref userName, ref passWord, ref authenticationMode, Valuestore.TenantName);
                }
                TableCreate(tableName);
                // SQL Server tables are addressed as [dbo].[name], the other providers by the
                // bracketed name alone.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConn = (SqlConnection)Connection;
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConn, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    System.Data.OleDb.OleDbConnection sqlConn = (System.Data.OleDb.OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), sqlConn, "");
                }
                else
                {
                    System.Data.SQLite.SQLiteConnection sqlConn = (System.Data.SQLite.SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), sqlConn, "");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and recordsTable keeps its previous contents because the
                // assignment never happens.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }
    }

}
