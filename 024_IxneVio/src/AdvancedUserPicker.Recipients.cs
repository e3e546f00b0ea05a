/*
 * Fetches one kind of Office 365 recipient, chosen by Reports, and writes the rows into a cache
 * table through whichever database Connection holds. It then lists the cached rows in the picker
 * grid. GenerateData goes to the service only when recordsTable is empty; otherwise it works on
 * rows already loaded, for example by EnumerateUsersfromDB. That method builds Connection from
 * saved server settings when it is null and reads tableName into recordsTable. After a write,
 * recordsTable is re-read from the database. GenerateData polls backGroundworker for cancellation
 * and pushes control updates through Dispatcher.Invoke, so it is built to run off the UI thread.
 */
using Microsoft.Graph;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;
using Newtonsoft.Json;
using System.Management.Automation;
using MailSuite.Support.Properties;
using CommonPath = MailSuite.Support.CommonPath;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using SPOnlineReporter;

namespace IxneVio
{
	/// <summary>
	/// Interaction logic for AdvancedUserPicker.xaml
	/// </summary>
	public partial class AdvancedUserPicker : Window
    {
        #region GenerateData()
        /// <summary>
        /// Works in two phases: when recordsTable is empty it fetches and stores recipients, and
        /// then it turns recordsTable into ListviewCol items for lvwSelectedUsers. The outer catch
        /// takes every exception, so the method logs errors and never throws to its caller.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // Only an empty recordsTable triggers a fetch. A table already filled from the
                // database skips straight to the grid phase, where RefreshAllUsers decides whether
                // to ask the user.
                if (recordsTable.Rows.Count == 0)
                {
                    // The progress bar shown here is hidden again only in the grid phase, and only
                    // when at least one row exists.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Userprogrssbar.Visibility = Visibility.Visible;
                        Userprogrssbar.IsIndeterminate = true;
                        lblLoadingText.Visibility = Visibility.Visible;
                        lblLoadingText.Content = string.Format("Loading users...");
                    }));

                    DataTable recordsDataTable = new DataTable();
                    PSCredential credentials = null;
                    Runspace runspace = null;
                    // currentTime is taken once, so every row of this fetch carries the same
                    // Current Date and dateCollectionTime matches it.
                    DateTime currentTime = DateTime.Now;

                    #region Get User Data
                    string objectType = string.Empty;
                    List<Microsoft.Graph.Group> grouplist = new List<Microsoft.Graph.Group>();
                    List<PropertyBag> collectionforOneDriveUsers = new List<PropertyBag>();
                    RootObject result = new RootObject();

                    // The password is copied char by char into a SecureString for the PSCredential
                    // on the non-MFA path; the MFA path does not use it.
                    SecureString securepassword = new SecureString();
                    foreach (char x in Password)
                    {
                        securepassword.AppendChar(x);
                    }

                    PowerShell powerShell;

                    // Without MFA, each call opens a fresh runspace against the Exchange Online
                    // remote PowerShell endpoint with the stored user name and password, and the
                    // finally block below closes it again.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        credentials = new PSCredential(UserName, securepassword);
                        WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                        string url = @"https://outlook.office365.com/powershell-liveid/";

                        // OpenRunspace hands the runspace back through the out parameter. It is
                        // opened here only while it is still in BeforeOpen, because opening a
                        // runspace that is already open throws.
                        Common.OpenRunspace(UserName, Password, url, out runspace, connInfo);

                        if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string environment = string.Empty;

                        // The first MFA call, or one that finds the stored runspace closed, connects
                        // and stores it. Later calls reuse it, so the user is not prompted again.
                        if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref environment, out runspace);
                            // The test above replaces only a null or Closed runspace, so a stored
                            // runspace in any other state, Broken included, is reused as it is.
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // A stored runspace that was created but never opened is opened here.
                            // Any failure is ignored, and a runspace left unusable makes the later
                            // Invoke throw, which the catch below only logs.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                            {
                                try
                                {
                                    runspace.Open();
                                }
                                catch { }
                            }
                        }
                    }

                    // Reports selects the source. Values 0, 1, 3 and 4 are Exchange cmdlets for
                    // mailboxes, mail users, mail contacts and mail-enabled public folders. Value
                    // 2 pages through Microsoft Graph groups, and 5 pages through the Graph beta
                    // users endpoint. For 2, 5 or any other value, powerShell stays null.
                    powerShell = null;
                    try
                    {
                        if (Reports == 0)
                        {
                            // ResultSize unlimited lifts the cmdlet's default cap on returned
                            // objects, so the whole tenant is listed rather than only the first
                            // batch.
                            powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        else if (Reports == 1)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailUser");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        else if (Reports == 2)
                        {
                            // Groups are read with an app-only Graph client for
                            // Valuestore.TenantId and ApplicationId. Each .Result blocks this
                            // thread until its page arrives.
                            var onedriveresults = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                            var onedriveusers = onedriveresults.Groups.Request().GetAsync().Result;

                            bool continueProcess;
                            // Each pass copies the current page into grouplist and follows
                            // NextPageRequest until it is null. For example, pages of 100, 100 and
                            // 50 groups leave 250 entries.
                            do
                            {
                                continueProcess = false;
                                foreach (var oneDriveUser in onedriveusers.CurrentPage.ToList())
                                {
                                    grouplist.Add(oneDriveUser);
                                }

                                if (onedriveusers.NextPageRequest != null)
                                {
                                    onedriveusers = onedriveusers.NextPageRequest.GetAsync().Result;
                                    continueProcess = true;
                                }
                            }
                            while (continueProcess);
                        }
                        else if (Reports == 3)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailContact");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        else if (Reports == 4)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = runspace;
                        }
                        else if (Reports == 5)
                        {
                            // The bearer token from Common.GetAuthResult is set as a default
                            // header, so it goes with every page request of the loop below.
                            string Result = Common.GetAuthResult();
                            HttpClient client = new HttpClient();
                            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Result);
                            string usersUrl = Valuestore.AzureResourceUrl + "/beta/users";

                            // The loop starts at /beta/users and afterwards follows
                            // result.nextPage. result begins as an empty RootObject, so the first
                            // pass keeps the base URL, and the loop ends when a page comes back
                            // without nextPage.
                            do
                            {
                                if (!string.IsNullOrEmpty(result.nextPage))
                                {
                                    usersUrl = result.nextPage;
                                }

                                HttpResponseMessage response = client.GetAsync(usersUrl, HttpCompletionOption.ResponseContentRead).Result;
                                string output = response.Content.ReadAsStringAsync().Result;

                                try
                                {
                                    // A failed status is only logged and does not stop the loop;
                                    // the body is still parsed below.
                                    if (!response.IsSuccessStatusCode)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", output);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                }

                                // The JSON is parsed into RootObject as it is.
                                result = JsonConvert.DeserializeObject<RootObject>(output);
                                // Every user from every page is kept in
                                // collectionforOneDriveUsers, and rows are built only after all
                                // pages have been read.
                                foreach (PropertyBag p in result.value)
                                {
                                    try
                                    {
                                        collectionforOneDriveUsers.Add(p);
                                    }
                                    catch (Exception ex1)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex1.Message);
                                    }
                                }
                            } while (!string.IsNullOrEmpty(result.nextPage));
                        }

                        // The grid phase reads columns 0 to 5 by position, and SqlBulkCopy with no
                        // column mappings also matches columns by position. The OleDb and SQLite
                        // inserts name each column, so the cache table must have columns with
                        // these names, in this order.
                        recordsDataTable.Columns.Add("Display Name");
                        recordsDataTable.Columns.Add("E-mail Address");
                        recordsDataTable.Columns.Add("Distinguished Name");
                        recordsDataTable.Columns.Add("Alias");
                        recordsDataTable.Columns.Add("Identity");
                        recordsDataTable.Columns.Add("ObjectType");
                        recordsDataTable.Columns.Add("Recipient Type");
                        recordsDataTable.Columns.Add("Session Index");
                        recordsDataTable.Columns.Add("Current Date");
                        recordsDataTable.Columns.Add("Context Login");

                        // For the four cmdlet sources, each returned object becomes one row with
                        // ObjectType user and an empty Recipient Type. The object whose
                        // DisplayName is Discovery Search Mailbox is left out.
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            foreach (PSObject poShPOb in powerShell.Invoke())
                            {
                                try
                                {
                                    // Reading a property through .Value.ToString() throws when the
                                    // property is missing or null. The catch then drops only that
                                    // object and logs it.
                                    string dispName = poShPOb.Properties["DisplayName"].Value.ToString();
                                    // Once cancellation is requested no more rows are added, but
                                    // the loop still walks the remaining results.
                                    if (!backGroundworker.CancellationPending && poShPOb.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                                    {
                                        DataRow rows = recordsDataTable.NewRow();
                                        rows["Display Name"] = poShPOb.Properties["DisplayName"].Value.ToString();
                                        rows["E-mail Address"] = poShPOb.Properties["primarysmtpaddress"].Value.ToString();
                                        rows["Distinguished Name"] = poShPOb.Properties["DistinguishedName"].Value.ToString();
                                        rows["Alias"] = poShPOb.Properties["Alias"].Value.ToString();
                                        rows["Identity"] = poShPOb.Properties["Identity"].Value.ToString();
                                        rows["ObjectType"] = "user";
                                        rows["Recipient Type"] = "";
                                        // Session Index stores sessionIndex + 1, for example 1
                                        // when sessionIndex is 0; sessionIndex itself is not
                                        // changed here.
                                        rows["Session Index"] = (sessionIndex + 1);
                                        // The timestamp is formatted as MM/dd/yyyy HH:mm:ss with
                                        // the invariant culture before ConvertValueToDbtype, so
                                        // the text does not depend on the machine's regional date
                                        // settings.
                                        rows["Current Date"] = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(DateTime).FullName);
                                        rows["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                        recordsDataTable.Rows.Add(rows);
                                        recordsDataTable.AcceptChanges();
                                    }
                                }
                                catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                            }
                        }
                        else if (Reports == 5)
                        {
                            // Graph beta users fill fewer columns: userPrincipalName goes to
                            // E-mail Address, givenName to Distinguished Name and id to Identity.
                            // Alias, ObjectType and Recipient Type stay DBNull.
                            foreach (PropertyBag record in collectionforOneDriveUsers)
                            {
                                try
                                {
                                    DataRow rows = recordsDataTable.NewRow();
                                    rows["Display Name"] = record.displayName;
                                    rows["E-mail Address"] = record.userPrincipalName;
                                    rows["Distinguished Name"] = record.givenName;
                                    rows["Identity"] = record.id;
                                    rows["Session Index"] = (sessionIndex + 1);
                                    rows["Current Date"] = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(DateTime).FullName);
                                    rows["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                    recordsDataTable.Rows.Add(rows);
                                    recordsDataTable.AcceptChanges();
                                }
                                catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                            }
                        }
                        else
                        {
                            // Reports 2, and any value outside 0 to 5, ends up here. For any value
                            // other than 2 grouplist is empty, so no rows are made.
                            foreach (Microsoft.Graph.Group group in grouplist)
                            {
                                // Groups with a null or empty Mail value are skipped.
                                if (!string.IsNullOrEmpty(group.Mail))
                                {
                                    string grpguid = group.Id;
                                    string DisplayName = group.DisplayName;
                                    string strMail = group.Mail;
                                    var recTypes = group.GroupTypes;
                                    var recMailEnabled = group.MailEnabled;
                                    var recSecurityEnabled = group.SecurityEnabled;
                                    objectType = string.Empty;
                                    // A GroupTypes list containing Unified gives office365groups.
                                    // Otherwise SecurityEnabled true gives securitygroup, and
                                    // false or null gives distributiongroups. Groups fill only
                                    // Display Name, E-mail Address, ObjectType, Session Index and
                                    // Current Date.
                                    if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified"))
                                    {
                                        objectType = "office365groups";
                                    }
                                    else
                                    {
                                        if (group.SecurityEnabled == true)
                                        {
                                            objectType = "securitygroup";
                                        }
                                        else
                                        {
                                            objectType = "distributiongroups";
                                        }
                                    }

                                    // A group with no created or renewed date gets the default
                                    // value here, so it is still added to the list.
                                    DateTime createdDate = group.CreatedDateTime.GetValueOrDefault().UtcDateTime;
                                    createdDate.ToLocalTime();
                                    DateTime renewedTime = group.RenewedDateTime.GetValueOrDefault().UtcDateTime;
                                    renewedTime.ToLocalTime();
                                    var recVisibility = group.Visibility;
                                    DataRow rows = recordsDataTable.NewRow();
                                    rows["Display Name"] = DisplayName;
                                    rows["E-mail Address"] = strMail;
                                    rows["ObjectType"] = objectType;
                                    rows["Session Index"] = (sessionIndex + 1);
                                    rows["Current Date"] = ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), typeof(DateTime).FullName);
                                    recordsDataTable.Rows.Add(rows);
                                    recordsDataTable.AcceptChanges();
                                }
                            }
                        }

                        // RefreshAllUsers is set after a fetch that reaches this line even when
                        // the fetch produced no rows, so the grid phase below does not ask about
                        // the local database.
                        RefreshAllUsers = true;

                        if (recordsDataTable.Rows.Count > 0)
                        {
                            // The database kind is picked from the text of Connection.ToString(),
                            // compared case-insensitively. Anything that contains neither
                            // sqlconnection nor oledbconnection is cast to SQLiteConnection.
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection c = (SqlConnection)Connection;
                                try
                                {
                                    // Opening a SqlConnection that is already open throws, and
                                    // this catch absorbs that, so a reused open connection still
                                    // works. A real open failure is also only logged; the bulk
                                    // copy then fails and ends in the outer catch.
                                    c.Open();
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message); }

                                using (var bulkCopy = new SqlBulkCopy(c))
                                {
                                    // Rows go to the server in batches of 100, and a
                                    // BulkCopyTimeout of 0 means no time limit.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    if (Reports != 5)
                                    {
                                        bulkCopy.DestinationTableName = tableName;
                                    }
                                    else
                                    {
                                        // Reports 5 sends the write to Cache_User_Mailbox by
                                        // overwriting the tableName field, so later calls on this
                                        // window also use that table.
                                        tableName = "Cache_User_Mailbox";
                                        bulkCopy.DestinationTableName = tableName;
                                    }
                                    bulkCopy.WriteToServer(recordsDataTable);
                                }
                                // recordsTable is reloaded from the database table rather than
                                // taken from recordsDataTable, so the grid phase works on whatever
                                // that table returns.
                                recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), c, "");
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection c = (OleDbConnection)Connection;
                                try
                                {
                                    // Open errors are ignored here, which also covers a connection
                                    // that is already open.
                                    c.Open();
                                }
                                catch { }

                                // Each row gets its own INSERT. A failing row is logged and
                                // skipped while the others still go in.
                                foreach (DataRow recordsDataRow in recordsDataTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder query = new StringBuilder();
                                        if (Reports == 5)
                                        {
                                            tableName = "Cache_User_Mailbox";
                                        }
                                        query.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        query.Append("(");
                                        foreach (DataColumn row in recordsDataTable.Columns)
                                        {
                                            try
                                            {
                                                query.Append(string.Format("[{0}], ", row.ColumnName));
                                            }
                                            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                                        }
                                        // Remove(Length - 2, 1) drops the comma of the last ", "
                                        // and keeps its space. For example, "([A], [B], " becomes
                                        // "([A], [B] " before ")" is appended.
                                        query.Remove(query.Length - 2, 1);
                                        query.Append(")");
                                        query.Append(" VALUES (");

                                        List<object> parameterValues = new List<object>();
                                        foreach (DataColumn row in recordsDataTable.Columns)
                                        {
                                            string value = recordsDataRow[row.ColumnName].ToString();
                                            // Empty text, including DBNull rendered by ToString,
                                            // is stored as DBNull, so blank fields become NULL
                                            // rather than empty strings.
                                            if (value == "")
                                            {
                                                value = null;
                                            }

                                            parameterValues.Add((object)value ?? DBNull.Value);
                                            // OleDb binds ? placeholders by position, so values
                                            // must be added in column order. The @p names given
                                            // below are not matched against the query text.
                                            query.Append("?, ");
                                        }

                                        query.Remove(query.Length - 2, 1);
                                        string queryString = query.Append(")").ToString();
                                        // Doubled brackets are collapsed, so a tableName that
                                        // already carries brackets still works: INSERT INTO
                                        // [[Cache]] becomes INSERT INTO [Cache].
                                        if (queryString.ToLower().Contains("[["))
                                        {
                                            queryString = queryString.Replace("[[", "[");
                                        }
                                        if (queryString.ToLower().Contains("]]"))
                                        {
                                            queryString = queryString.Replace("]]", "]");
                                        }
                                        OleDbCommand cmd = new OleDbCommand(queryString, c);
                                        for (int i = 0; i < parameterValues.Count; i++)
                                        {
                                            cmd.Parameters.AddWithValue("@p" + i, parameterValues[i]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                                }
                                // recordsTable is re-read through getRecordsFromMdb after all
                                // inserts, using tableName as it stands after any Reports 5
                                // change.
                                recordsTable = getRecordsFromMdb(tableName, c, "");
                            }
                            else
                            {
                                // Any other connection is treated as SQLite. The cast throws for
                                // any other type, and the outer catch logs it.
                                SQLiteConnection m = (SQLiteConnection)Connection;
                                try
                                {
                                    m.Open();
                                }
                                catch { }

                                foreach (DataRow recordsDataRow in recordsDataTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder query = new StringBuilder();
                                        if (Reports == 5)
                                        {
                                            tableName = "Cache_User_Mailbox";
                                        }
                                        query.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                        query.Append("(");
                                        foreach (DataColumn row in recordsDataTable.Columns)
                                        {
                                            try
                                            {
                                                query.Append(string.Format("[{0}], ", row.ColumnName));
                                            }
                                            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                                        }
                                        query.Remove(query.Length - 2, 1);
                                        query.Append(")");
                                        query.Append(" VALUES (");

                                        List<object> parameterValues = new List<object>();
                                        foreach (DataColumn row in recordsDataTable.Columns)
                                        {
                                            string value = recordsDataRow[row.ColumnName].ToString();
                                            if (value == "")
                                            {
                                                value = null;
                                            }

                                            // Placeholders are named @p0, @p1 and so on, numbered
                                            // from the list count before each Add. Placeholder i
                                            // therefore always matches the parameter added below
                                            // as "@p" + i.
                                            query.Append("@p" + parameterValues.Count + ", ");
                                            parameterValues.Add((object)value ?? DBNull.Value);
                                        }

                                        query.Remove(query.Length - 2, 1);
                                        string queryString = query.Append(")").ToString();
                                        if (queryString.ToLower().Contains("[["))
                                        {
                                            queryString = queryString.Replace("[[", "[");
                                        }
                                        if (queryString.ToLower().Contains("]]"))
                                        {
                                            queryString = queryString.Replace("]]", "]");
                                        }
                                        SQLiteCommand cmd = new SQLiteCommand(queryString, m);
                                        for (int i = 0; i < parameterValues.Count; i++)
                                        {
                                            cmd.Parameters.AddWithValue("@p" + i, parameterValues[i]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                                }
                                recordsTable = getRecordsFromSqlite(tableName, m, "");
                            }
                            // dateCollectionTime records when this fetch began, not when it ended,
                            // and it is shown in lblDataCollectionTime whether or not rows were
                            // found.
                            dateCollectionTime = currentTime;
                            Dispatcher.Invoke(new Action(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); }));
                        }
                        else
                        {
                            dateCollectionTime = currentTime;
                            Dispatcher.Invoke(new Action(() => { lblDataCollectionTime.Content = dateCollectionTime.ToString(); }));
                        }
                    }
                    catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                    finally
                    {
                        try
                        {
                            // The finally sets the timestamp again, so it is set even when the
                            // fetch failed.
                            dateCollectionTime = currentTime;
                            // Only the non-MFA runspace is closed and disposed. The MFA runspace
                            // stays in Valuestore.RegularRunspace for the next call.
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                runspace.Close(); runspace.Dispose();
                                runspace = null;
                            }

                            // powerShell is disposed only when it was created; for Reports 2 and 5
                            // it never is.
                            if (powerShell != null)
                            {
                                powerShell.Dispose();
                            }
                            powerShell = null;
                            credentials = null;
                        }
                        catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                    }
                }
                #endregion

                // Populate advanced picker grid.
                int numberOfRecords = 1;
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                List<string> listviewEmailAddrs = new List<string>();

                Dispatcher.Invoke(new Action(() => { lvwSelectedUsers.ItemsSource = null; }));

                // A false RefreshAllUsers means recordsTable came from the database without a
                // fetch in this call. Answering No clears the table and calls GenerateData again,
                // which then fetches because the table is empty; when that nested call returns,
                // this call goes on to build the grid from the refreshed recordsTable. Answering
                // Yes keeps the stored rows and sets the flag, so the question is not asked again.
                if (RefreshAllUsers == false)
                {
                    // We're enumerating users from database, so ask user if he wants to include local database records.
                    if (MessageBox.Show("Do you want to load users from local database?", "All Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        recordsTable.Clear();
                        GenerateData();
                    }
                    else
                    {
                        RefreshAllUsers = true;
                    }
                }
                // An empty table only shows lblNoobject; the progress bar and buttons stay as they
                // were.
                if (recordsTable.Rows.Count > 0)
                {
                    foreach (DataRow recordsDataRow in recordsTable.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            // Columns are read by position 0 to 5, so the table returned from the
                            // database must keep recordsDataTable's column order.
                            string lstName = recordsDataRow[0].ToString();
                            string lstEmailAddr = recordsDataRow[1].ToString();
                            string lstDistName = recordsDataRow[2].ToString();
                            string lstAlias = recordsDataRow[3].ToString();
                            string lstIdentity = recordsDataRow[4].ToString();
                            string lstAccountType = recordsDataRow[5].ToString();
                            string lstColor = "No";

                            // Rows are de-duplicated by e-mail address through a linear list
                            // lookup, and the first row wins. Two rows with the same address keep
                            // only the first, and all rows with an empty address collapse into one
                            // entry.
                            if (!listviewEmailAddrs.Contains(lstEmailAddr))
                            {
                                listviewEmailAddrs.Add(lstEmailAddr);

                                // Each ListviewCol is built and added on the UI thread through
                                // Dispatcher.Invoke. Every entry starts with MBItem false and
                                // MBColor No.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol collectionLst = new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor };
                                    Listviewcollection.Add(collectionLst);
                                }));

                                numberOfRecords++;
                            }
                        }
                        catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
                    }
                    // The grid gets the list sorted by MBName. OrderBy is lazy, so the sorting
                    // happens when the list view enumerates it.
                    Dispatcher.Invoke(new Action(() => { lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy(User => User.MBName); }));

                    Dispatcher.Invoke(new Action(() =>
                    {
                        btnOk.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblstatus.Visibility = Visibility.Visible;
                        lblProgress.Visibility = Visibility.Visible;
                        Userprogrssbar.Visibility = Visibility.Hidden;
                        // The selected count comes from UserCollection, which this code does not
                        // change. The found count is read from the list view after binding.
                        lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    // No objects were found.
                    Dispatcher.Invoke(new Action(() => { lblNoobject.Visibility = Visibility.Visible; }));
                }
            }
            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", err.Message); }
        }

        #region GetUserCreationDate(object Username, Runspace runspace)
        /// <summary>
        /// Runs Get-User for one identity on the caller's runspace and returns WhenCreated from the
        /// last object returned. With no result or an error, it returns the DateTime.Now taken at
        /// the start of the call. A null WhenCreated converts to DateTime.MinValue.
        /// </summary>
        private DateTime GetUserCreationDate(object userName, Runspace runspace)
        {
            DateTime userCreationDate = DateTime.Now;
            try
            {
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", userName);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject poShPOb in pipeline.Invoke())
                {
                    userCreationDate = Convert.ToDateTime(poShPOb.Properties["WhenCreated"].Value, System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", err.Message); }
            return userCreationDate;
        }
        #endregion

        #region GetUserLastLogonDate(object Username, Runspace runspace)
        /// <summary>
        /// Follows the same pattern with Get-MailboxStatistics and LastLogOnTime. It returns
        /// DateTime.Now when nothing comes back or the call fails, and DateTime.MinValue when the
        /// property is null.
        /// </summary>
        private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
        {
            DateTime lastLogonDate = DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", userName);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                foreach (PSObject poShPOb in pipeline.Invoke())
                {
                    lastLogonDate = Convert.ToDateTime(poShPOb.Properties["LastLogOnTime"].Value, System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", err.Message); }
            return lastLogonDate;
        }
        #endregion
        #endregion

        #region backgroundworkerAdmin_DoWork(object sender, DoWorkEventArgs e)
        /// <summary>
        /// Runs GenerateAdminRoleData on the BackgroundWorker's background thread.
        /// </summary>
        private void backgroundworkerAdmin_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateAdminRoleData();
        }
        #endregion

        #region backgroundworkerAdmin_ProcessChanged
        private void backgroundworkerAdmin_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        #endregion

        #region backgroundworkerAdmin_RunWorkerCompleted
        /// <summary>
        /// BackgroundWorker raises RunWorkerCompleted on the context it was started from, so
        /// HideProgressEx runs there after GenerateAdminRoleData has returned or thrown.
        /// </summary>
        private void backgroundworkerAdmin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }
        #endregion

        #region EnumerateUsersfromDB
        /// <summary>
        /// Loads the cached recipients for tableName into recordsTable, creating Connection first
        /// when it is null. The settings path is built from getLogFOlder, a fixed folder name and
        /// ServerSettings.XML. The local server, user, password, port and authentication variables
        /// only receive what GetSqlServerSettingsFromXML writes back and are not used further here.
        /// </summary>
        private void EnumerateUsersfromDB()
        {
            try
            {
                #region Build SQLConnection
                // Connection is kept once it is built, so later calls reuse the same object and
                // read the settings file only the first time.
                if (Connection == null)
                {
                    DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();

                    string logFolder = getLogFOlder();
                    string filePath = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;
                    Int16 port = 0;
                    Int16 authentication = 0;

                    Connection = databaseSettings.GetSqlServerSettingsFromXML(filePath, ref authentication, ref serverName, ref userName, ref password, ref port, Valuestore.TenantName);

                }
                #endregion

                TableCreate(tableName);

                // SQL Server reads use the [dbo].[name] form, and the other two kinds use [name].
                // The type test is the same ToString check as in GenerateData, with SQLite as the
                // fallback. Any failure, including a Connection that is still null after loading
                // settings, is only logged and leaves recordsTable unchanged.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection c = (SqlConnection)Connection;
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), c, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection c = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), c, "");
                }
                else
                {
                    SQLiteConnection m = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), m, "");
                }
            }
            catch (Exception err) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", err.Message); }
        }
        #endregion
    }
}
