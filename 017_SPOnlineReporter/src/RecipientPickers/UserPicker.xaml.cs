/*
 * Fetches one kind of Exchange Online or Microsoft Graph recipient, stores it in a local database
 * table and fills the picker list from that table. GetAllRecipients chooses its source from
 * Reports. Values 0, 1, 3 and 4 run Exchange cmdlets over a remote PowerShell runspace, 2 pages
 * through Graph groups, and 5 pages through the Graph beta users endpoint. Every result is shaped
 * into the same ten-column DataTable and written through SqlBulkCopy, OLE DB or SQLite, depending
 * on the connection held in aur. The stored rows are read back into aus, deduplicated by e-mail
 * address into ListviewCol items and bound to FptNH on the UI thread. EnumerateAllUsers resolves
 * the connection and reads an existing table into aus, so when it runs first, GetAllRecipients can
 * skip the remote fetch and offer the local rows instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation;
using System.Globalization;
using System.Management.Automation.Runspaces;
using System.Data;
using System.Security;
using MailSuite.Support;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;
using System.Web.SessionState;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MailSuite.Support.GraphProperties;
using System.Data.Common;
using Group = Microsoft.Graph.Group;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using ListviewCol = IxneVio.ListviewCol;

namespace SPOnlineReporter.RecipientPickers
{
    /// <summary>
    /// Interaction logic for UserPicker.xaml
    /// </summary>
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// Fetches recipients only when aus is empty; otherwise it goes straight to building the
        /// list from the rows already in aus. It works off the UI thread, so every control change
        /// goes through Dispatcher.Invoke. Results are staged in dt, stored in the table named by
        /// owp0eZ (Cache_User_Mailbox for Reports 5) and read back into aus, so the list shows what
        /// the database returns rather than dt itself. Every failure is caught and logged, and the
        /// picker keeps whatever aus holds.
        /// </summary>
        void GetAllRecipients()
        {
            try
            {
                // An empty aus is the only trigger for a remote fetch, so a caller that wants
                // fresh data clears aus first, as the "No" answer further down does.
                if (aus.Rows.Count == 0)
                {
                    // Shows the indeterminate progress bar and the loading label before the slow
                    // remote calls start.
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            avo.Visibility = Visibility.Visible;
                            avo.IsIndeterminate = true;
                            avp.Visibility = Visibility.Visible;
                            avp.Content = string.Format("Loading users...");
                        }));

                    // Staging table for this fetch only; the list itself is built later from aus,
                    // not from dt.
                    DataTable dt = new DataTable();

                    // Runspace for RegularShell commands.
                    Runspace regularRunspace = null;

                    // PSCredential needs the password as a SecureString, so it is copied one
                    // character at a time from the Password string.
                    SecureString passWord = new SecureString();
                    foreach (char c in Password) { passWord.AppendChar(c); }
                    PSCredential psCredentials = new PSCredential(UserName, passWord);
                    // Targets the Exchange Online remote PowerShell endpoint with the Exchange
                    // shell schema; only the non-MFA branch passes it on, to Common.OpenRunspace.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCredentials);
                    // Taken once, so every row of this fetch carries the same timestamp, and the
                    // same value is shown in MYQIOZ afterwards.
                    DateTime dtStart = System.DateTime.Now;
                    string wUri = "https://outlook.office365.com/powershell-liveid/";

                    MailSuite.Support.GraphProperties.RootObject graphResultParent = new MailSuite.Support.GraphProperties.RootObject();
                    MailSuite.Support.GraphProperties.GroupRootObject graphResult2Parent = new MailSuite.Support.GraphProperties.GroupRootObject();
                    List<MailSuite.Support.GraphProperties.PropertyBag> graphResultCollection = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                    List<Microsoft.Graph.Group> graphGroupCollection = new List<Microsoft.Graph.Group>();

                    // Without MFA, a runspace is opened for this call and closed in the finally
                    // block. With MFA, the runspace is kept in Valuestore.RegularRunspace and
                    // reused across calls, with a new connection made only when it reports Closed.
                    if (Valuestore.UseMFA == false)
                    {
                        Common.OpenRunspace(UserName, Password, wUri, out regularRunspace, connectionInfo);
                        // The runspace returned by Common.OpenRunspace is opened here only when it
                        // comes back Closed.
                        if (regularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            regularRunspace.Open();
                    }
                    else
                    {
                        string accessToken = string.Empty;
                        // On the first MFA call, connects and caches the runspace for later calls.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref accessToken, out regularRunspace);
                            Valuestore.RegularRunspace = regularRunspace;
                        }
                        else
                        {
                            regularRunspace = Valuestore.RegularRunspace;
                            // A cached runspace that is Closed is replaced by a new MFA
                            // connection, and the cache is updated, rather than being reopened.
                            if (regularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref accessToken, out regularRunspace);
                                Valuestore.RegularRunspace = regularRunspace;
                            }
                        }
                    }

                    // Stays null for the Graph reports 2 and 5, which fill their own collections
                    // instead of running a cmdlet.
                    PowerShell powerShell = null;

                    try
                    {
                        // Reports selects the source: 0 mailboxes, 1 mail users, 3 mail contacts
                        // and 4 mail-enabled public folders, each an Exchange cmdlet with
                        // unlimited result size; 2 is Graph groups and 5 is Graph users. Any other
                        // value builds no query, and the group loop below finds nothing, so dt
                        // gets no rows.
                        if (Reports == 0)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = regularRunspace;
                        }
                        else if (Reports == 1)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailUser");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = regularRunspace;
                        }
                        else if (Reports == 2)
                        {
                            // Groups are read with the application identity built from
                            // Valuestore.TenantId and ApplicationId, and each page is waited on
                            // synchronously through .Result.
                            var groupPage = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;

                            var moreGroups = false;

                            // Walks the paging chain. With three pages, page 1 is copied and its
                            // NextPageRequest fetches page 2 and sets moreGroups. The same happens
                            // for page 3, and page 3's null NextPageRequest ends the loop with
                            // every group in graphGroupCollection.
                            do
                            {
                                // Reset on each pass, so only a page that has a next request keeps
                                // the loop going.
                                moreGroups = false;

                                foreach (var group in groupPage.CurrentPage.ToList())
                                {
                                    graphGroupCollection.Add(group);
                                }

                                if (groupPage.NextPageRequest != null)
                                {
                                    groupPage = groupPage.NextPageRequest.GetAsync().Result;
                                    moreGroups = true;
                                }

                            }
                            while (moreGroups);

                            // No cmdlet is needed here; rows are built from graphGroupCollection
                            // further down.
                            powerShell = null;
                        }
                        else if (Reports == 3)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailContact");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = regularRunspace;
                        }
                        else if (Reports == 4)
                        {
                            powerShell = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            powerShell.AddParameter("-ResultSize", "unlimited");
                            powerShell.Runspace = regularRunspace;
                        }
                        else if (Reports == 5)
                        {

                            string authResult = Common.GetAuthResult();

                            // Every request in the paging loop below reuses this client and its
                            // bearer token.
                            HttpClient client = new HttpClient();
                            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);

                            var nextQuery = Valuestore.AzureResourceUrl + "/beta/users";

                            // Each pass requests nextQuery, which is replaced by the previous
                            // response's nextPage link once there is one. The loop ends when a
                            // response carries no nextPage, so every page of users ends up in
                            // graphResultCollection.
                            do
                            {
                                if (!string.IsNullOrEmpty(graphResultParent.nextPage))
                                {
                                    nextQuery = graphResultParent.nextPage;
                                }

                                // Blocks until the whole response body has been read.
                                HttpResponseMessage responseMsg = client.GetAsync(nextQuery, HttpCompletionOption.ResponseContentRead).Result;

                                string result = responseMsg.Content.ReadAsStringAsync().Result;
                                // HTML entities in the body, such as &amp;, are turned back into
                                // plain characters before parsing.
                                result = HttpUtility.HtmlDecode(result);

                                try
                                {
                                    // A failed response is logged with its reason phrase and body,
                                    // but parsing still goes ahead on that body.
                                    if (responseMsg.IsSuccessStatusCode != true)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", responseMsg.ReasonPhrase);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", result);
                                    }
                                }
                                catch { }

                                // The body is parsed as returned, so a value that truly contains a
                                // backslash keeps it.
                                graphResultParent = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(result);

                                foreach (MailSuite.Support.GraphProperties.PropertyBag b1 in graphResultParent.value)
                                {
                                    // A user that cannot be added is logged under
                                    // "GetLicenseInfoUsers", and the rest of the page still
                                    // continues.
                                    try { graphResultCollection.Add(b1); } catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message); }
                                }
                            }
                            while (!string.IsNullOrEmpty(graphResultParent.nextPage));
                        }
                        //adding Columns and defining datatype for the columns in dtRecipient Datatable
                        dt.Columns.Add("Display Name");
                        // Columns added by name alone have type System.String, so the
                        // DataType.FullName passed to ConvertFromDBVal in the Access and SQLite
                        // inserts is always "System.String". The order of these ten columns
                        // matters: SqlBulkCopy with no mappings matches destination columns by
                        // position, and the list builder reads positions 0 to 5.
                        dt.Columns.Add("E-mail Address");
                        dt.Columns.Add("Distinguished Name");
                        dt.Columns.Add("Alias");
                        dt.Columns.Add("Identity");
                        dt.Columns.Add("ObjectType");
                        dt.Columns.Add("Recipient Type");
                        dt.Columns.Add("Session Index");
                        dt.Columns.Add("Current Date");
                        dt.Columns.Add("Context Login");

                        // The four Exchange cmdlet reports share one row layout, and every row is
                        // tagged ObjectType "user" whichever cmdlet produced it.
                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            //Fetching Recipients with all its properties.

                            foreach (PSObject instance in powerShell.Invoke())
                            {
                                try
                                {
                                    ((PSMemberInfo)instance.Properties["DisplayName"]).Value.ToString();
                                    // Skips the Discovery Search Mailbox. Once auu reports
                                    // CancellationPending, the remaining objects are still
                                    // enumerated but none is added. A missing or null property
                                    // throws inside the try, and only that object is lost.
                                    if ((!auu.CancellationPending) && (((PSMemberInfo)instance.Properties["DisplayName"]).Value.ToString() != "Discovery Search Mailbox"))
                                    {
                                        //Adding rows to datatable
                                        DataRow dr = dt.NewRow();

                                        dr["Display Name"] = ((PSMemberInfo)instance.Properties["DisplayName"]).Value.ToString();
                                        dr["E-mail Address"] = ((PSMemberInfo)instance.Properties["primarysmtpaddress"]).Value.ToString();
                                        dr["Distinguished Name"] = ((PSMemberInfo)instance.Properties["DistinguishedName"]).Value.ToString();
                                        dr["Alias"] = ((PSMemberInfo)instance.Properties["Alias"]).Value.ToString();
                                        dr["Identity"] = ((PSMemberInfo)instance.Properties["Identity"]).Value.ToString();
                                        dr["ObjectType"] = "user";
                                        dr["Recipient Type"] = "";
                                        // Every row of this fetch gets the same Session Index,
                                        // MHpLPZ + 1.
                                        dr["Session Index"] = MHpLPZ + 1;
                                        // The start time is formatted with a fixed MM/dd/yyyy
                                        // HH:mm:ss pattern under the invariant culture before it
                                        // goes through ConvertFromDBVal, so the text does not
                                        // depend on the machine's culture.
                                        dr["Current Date"] = ConvertFromDBVal(dtStart.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                        //Adding rows to datable.
                                        dt.Rows.Add(dr);
                                        // Each row is accepted in dt at once, so it sits in the
                                        // Unchanged state from then on.
                                        dt.AcceptChanges();
                                    }
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                            }
                        }
                        else if (Reports == 5) // Azure AD Users
                        {
                            foreach (MailSuite.Support.GraphProperties.PropertyBag b1 in graphResultCollection)
                            {
                                try
                                {
                                    DataRow dr = dt.NewRow();

                                    // Graph users fill only some columns: the user principal name
                                    // goes into E-mail Address and givenName into Distinguished
                                    // Name, while Alias, ObjectType and Recipient Type stay
                                    // DBNull.
                                    dr["Display Name"] = b1.displayName;
                                    dr["E-mail Address"] = b1.userPrincipalName;
                                    dr["Distinguished Name"] = b1.givenName;
                                    dr["Identity"] = b1.id;
                                    dr["Session Index"] = MHpLPZ + 1;
                                    dr["Current Date"] = ConvertFromDBVal(dtStart.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;

                                    //Adding rows to datable.
                                    dt.Rows.Add(dr);
                                    dt.AcceptChanges();
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                            }
                        }
                        else
                        {
                            // Groups.
                            foreach (var group in graphGroupCollection)
                            {
                                // Groups whose Mail is null or an empty string are skipped.
                                if (!string.IsNullOrEmpty(group.Mail))
                                {
                                    string _id = group.Id;
                                    string groupName = group.DisplayName;
                                    string smtpAddress = group.Mail;
                                    List<string> groupTypes = group.GroupTypes as List<string>;
                                    bool? isMailEnabled = group.MailEnabled;
                                    bool? isSecurityEnabled = group.SecurityEnabled;
                                    string recipienttype = string.Empty;

                                    // The classification is stored in ObjectType. A group whose
                                    // GroupTypes contains "Unified" becomes office365groups.
                                    // Otherwise SecurityEnabled true makes it securitygroup, and
                                    // false or null makes it distributiongroups. For example, a
                                    // mail-enabled security group with empty GroupTypes becomes
                                    // securitygroup.
                                    if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified"))
                                    {
                                        recipienttype = "office365groups";
                                    }
                                    else
                                    {
                                        if (isSecurityEnabled == true)
                                        {
                                            recipienttype = "securitygroup";
                                        }
                                        else
                                        {
                                            recipienttype = "distributiongroups";
                                        }
                                    }

                                    // Both timestamps are converted from UTC to the machine's
                                    // local time.
                                    DateTime createdDate = group.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                                    DateTime createdDate2 = group.RenewedDateTime.Value.UtcDateTime.ToLocalTime();
                                    string groupType = group.Visibility;

                                    // Group rows carry only name, address, ObjectType, session
                                    // index and date; Context Login and the other columns stay
                                    // DBNull.
                                    DataRow dr = dt.NewRow();

                                    dr["Display Name"] = groupName;
                                    dr["E-mail Address"] = smtpAddress;
                                    dr["ObjectType"] = recipienttype;
                                    dr["Session Index"] = MHpLPZ + 1;
                                    dr["Current Date"] = ConvertFromDBVal(dtStart.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                                    dt.Rows.Add(dr);
                                    dt.AcceptChanges();
                                }
                            }
                        }

                        // Marks that fresh data was fetched in this call, so the prompt about
                        // using the local database is skipped below.
                        RefreshAllUsers = true;

                        // With no rows, nothing is written and aus keeps its current contents;
                        // only the timestamp label is updated.
                        if (dt.Rows.Count > 0)
                        {
                            // MSSQL
                            if (aur.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection oSqlConnection = (SqlConnection)aur;

                                // Errors from Open are ignored, so a connection that is already
                                // open is used as it is.
                                try { oSqlConnection.Open(); }
                                catch { }

                                using (SqlBulkCopy oSqlBulkCopy = new SqlBulkCopy(oSqlConnection))
                                {
                                    // Rows are sent 100 at a time, and a BulkCopyTimeout of 0 lets
                                    // the copy run with no time limit.
                                    oSqlBulkCopy.BatchSize = 100;
                                    oSqlBulkCopy.BulkCopyTimeout = 0;

                                    // Reports 5 writes to Cache_User_Mailbox and stores that name
                                    // in owp0eZ, so later reads and writes in this window use that
                                    // table too.
                                    if (Reports == 5)
                                    {
                                        owp0eZ = "Cache_User_Mailbox";
                                        oSqlBulkCopy.DestinationTableName = owp0eZ;
                                    }
                                    else
                                    {
                                        oSqlBulkCopy.DestinationTableName = owp0eZ;
                                    }

                                    oSqlBulkCopy.WriteToServer(dt);
                                }

                                // aus is replaced by what SqlServerExecuteReader returns for the
                                // same dbo table.
                                aus = SqlServerExecuteReader(string.Format("[dbo].[{0}]", owp0eZ), oSqlConnection, "");
                            }

                            // MS Access
                            else if (aur.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection msAccessConnection = (OleDbConnection)aur;

                                try { msAccessConnection.Open(); }
                                catch { }

                                // Access gets one INSERT per row and no transaction; a row that
                                // fails is logged and skipped, and the rows already inserted stay.
                                foreach (DataRow drSource in dt.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sBuilder = new StringBuilder();
                                        List<object> parameterValues = new List<object>();

                                        if (Reports == 5) { owp0eZ = "Cache_User_Mailbox"; }

                                        sBuilder.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                        {
                                            sBuilder.Append("(");

                                            foreach (DataColumn dc in dt.Columns)
                                            {
                                                try { sBuilder.Append(string.Format("[{0}], ", dc.ColumnName)); }
                                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                            }

                                            // Drops the comma of the trailing ", " so the list
                                            // closes cleanly: "([Display Name], [Alias], " becomes
                                            // "([Display Name], [Alias] " and then gets ")".
                                            sBuilder.Remove(sBuilder.Length - 2, 1);
                                            sBuilder.Append(")");
                                        }

                                        // VALUES
                                        sBuilder.Append(" VALUES (");
                                        {
                                            foreach (DataColumn dc in dt.Columns)
                                            {
                                                string dataValue = drSource[dc.ColumnName].ToString();

                                                // Empty cells, DBNull ones included since their text
                                                // is "", are passed on as null. Whatever
                                                // ConvertFromDBVal returns as null is then sent as
                                                // DBNull.Value.
                                                if (dataValue == "") { dataValue = null; }

                                                object dataToInsert = ConvertFromDBVal(dataValue, dc.DataType.FullName);
                                                parameterValues.Add(dataToInsert ?? DBNull.Value);
                                                // OLE DB placeholders are positional, so values are
                                                // added in the same column order as the names above.
                                                sBuilder.Append("?, ");
                                            }

                                            sBuilder.Remove(sBuilder.Length - 2, 1);
                                            string strSqlCommand = sBuilder.Append(")").ToString();

                                            // Collapses doubled brackets when a name already
                                            // carries its own: an owp0eZ of "[Users]" is wrapped
                                            // as "[[Users]]" and becomes "[Users]" again.
                                            if (strSqlCommand.ToLower().Contains("[["))
                                            {
                                                strSqlCommand = strSqlCommand.Replace("[[", "[");
                                            }

                                            if (strSqlCommand.ToLower().Contains("]]"))
                                            {
                                                strSqlCommand = strSqlCommand.Replace("]]", "]");
                                            }

                                            OleDbCommand oleCommand = new OleDbCommand(strSqlCommand, msAccessConnection);
                                            foreach (object parameterValue in parameterValues)
                                            {
                                                // OLE DB ignores the parameter name; each value
                                                // binds to the next "?" in the order added.
                                                oleCommand.Parameters.AddWithValue("?", parameterValue);
                                            }
                                            oleCommand.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                }

                                // aus is refilled from the table through MSAccessExecuteReader.
                                aus = MSAccessExecuteReader(owp0eZ, msAccessConnection, "");
                            }

                            else
                            {
                                SQLiteConnection sqlliteConnection = (SQLiteConnection)aur;

                                try { sqlliteConnection.Open(); }
                                catch { }

                                // Creating transaction.
                                SQLiteTransaction objTrans = sqlliteConnection.BeginTransaction();

                                // One command serves every row; its parameters are cleared at the
                                // start of each row before being rebuilt.
                                SQLiteCommand objCmd = sqlliteConnection.CreateCommand();

                                foreach (DataRow drSource in dt.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sBuilder = new StringBuilder();
                                        objCmd.Parameters.Clear();
                                        int parameterIndex = 0;

                                        if (Reports == 5) { owp0eZ = "Cache_User_Mailbox"; }

                                        sBuilder.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                        {
                                            sBuilder.Append("(");

                                            foreach (DataColumn dc in dt.Columns)
                                            {
                                                try { sBuilder.Append(string.Format("[{0}], ", dc.ColumnName)); }
                                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                            }

                                            sBuilder.Remove(sBuilder.Length - 2, 1);
                                            sBuilder.Append(")");
                                        }

                                        // VALUES
                                        sBuilder.Append(" VALUES (");
                                        {
                                            foreach (DataColumn dc in dt.Columns)
                                            {
                                                string dataValue = drSource[dc.ColumnName].ToString();

                                                if (dataValue == "") { dataValue = null; }

                                                object dataToInsert = ConvertFromDBVal(dataValue, dc.DataType.FullName);
                                                // Parameters are named @p0, @p1 and so on within
                                                // each row, so with the ten columns the VALUES list
                                                // reads "@p0, @p1, ... @p9".
                                                string parameterName = "@p" + parameterIndex.ToString(CultureInfo.InvariantCulture);
                                                parameterIndex++;
                                                objCmd.Parameters.AddWithValue(parameterName, dataToInsert ?? DBNull.Value);
                                                sBuilder.Append(string.Format("{0}, ", parameterName));
                                            }

                                            sBuilder.Remove(sBuilder.Length - 2, 1);
                                            string strSqlCommand = sBuilder.Append(")").ToString();

                                            if (strSqlCommand.ToLower().Contains("[["))
                                            {
                                                strSqlCommand = strSqlCommand.Replace("[[", "[");
                                            }

                                            if (strSqlCommand.ToLower().Contains("]]"))
                                            {
                                                strSqlCommand = strSqlCommand.Replace("]]", "]");
                                            }

                                            objCmd.CommandText = strSqlCommand;
                                            objCmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                }

                                // Commits every row inserted without error, then releases the
                                // shared command.
                                objTrans.Commit();
                                objCmd.Dispose();

                                // aus is refilled from the table through SqliteExecuteReader.
                                aus = SqliteExecuteReader(owp0eZ, sqlliteConnection, "");
                            }

                            // The fetch time is kept in kqIef and shown in MYQIOZ on the UI
                            // thread.
                            this.kqIef = dtStart;
                            this.Dispatcher.Invoke((Action)(() =>
                                {
                                    MYQIOZ.Content = kqIef.ToString();
                                }));
                        }

                        else
                        {
                            this.kqIef = dtStart;
                            this.Dispatcher.Invoke((Action)(() =>
                                {
                                    MYQIOZ.Content = kqIef.ToString();
                                }));
                        }
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }

                    finally
                    {
                        try
                        {
                            // Runs even after a failure, so kqIef is still set to the fetch start.
                            this.kqIef = dtStart;

                            // Only the per-call runspace of the non-MFA path is closed and
                            // disposed; the cached MFA runspace stays open for later calls.
                            if (Valuestore.UseMFA == false)
                            {
                                regularRunspace.Close();
                                regularRunspace.Dispose();
                                regularRunspace = null;
                            }

                            powerShell.Dispose();

                            powerShell = null;
                            psCredentials = null;
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                    }
                }

                int index = 1;
                List<ListviewCol> listviewItems = new List<ListviewCol>();
                // Tracks e-mail addresses already listed, so each address appears once and the
                // first row with a given address wins.
                List<string> addedAddresses = new List<string>();

                this.Dispatcher.Invoke((Action)(() =>
                    {
                        // Unbinds the list before it is rebuilt.
                        FptNH.ItemsSource = null;
                    }));

                // A remote fetch in this call sets RefreshAllUsers, so the prompt appears only
                // when rows already in aus are used and the flag has not yet been set. "No"
                // empties aus and calls this method again, which then fetches remotely; "Yes" sets
                // the flag so later calls skip the prompt.
                if (!RefreshAllUsers)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "All Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Clearing aus is what sends the nested call down the remote-fetch path.
                        aus.Clear();
                        GetAllRecipients();
                    }
                    else
                    {
                        RefreshAllUsers = true;
                    }
                }

                if (aus.Rows.Count > 0)
                {
                    // Rows are read by position, so the table must keep Display Name, E-mail
                    // Address, Distinguished Name, Alias, Identity and ObjectType as its first six
                    // columns.
                    foreach (DataRow drRecipient in aus.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = drRecipient[0].ToString();
                            string lstEmailAddr = drRecipient[1].ToString();
                            string lstDistName = drRecipient[2].ToString();
                            string lstAlias = drRecipient[3].ToString();
                            string lstIdentity = drRecipient[4].ToString();
                            string lstAccountType = drRecipient[5].ToString();
                            string lstColor = "No";

                            if (!addedAddresses.Contains(lstEmailAddr))
                            {
                                addedAddresses.Add(lstEmailAddr);
                                // Each item is appended on the UI thread; the list is assigned to
                                // FptNH only after every row has been processed.
                                this.Dispatcher.Invoke((Action)(() =>
                                    {
                                        listviewItems.Add(new ListviewCol
                                        {
                                            lstItem = lstItem,
                                            lstName = lstName,
                                            lstEmailAddr = lstEmailAddr,
                                            lstDistName = lstDistName,
                                            lstAlias = lstAlias,
                                            lstIdentity = lstIdentity,
                                            lstAccountType = lstAccountType,
                                            lstColor = lstColor
                                        });
                                    }));
                                index++;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            FptNH.ItemsSource = listviewItems;
                        }));

                    // Enables ff2ZC and NmbxF, hides the progress bar, and shows how many users
                    // are selected in UserCollection and how many items FptNH now holds.
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            ff2ZC.IsEnabled = true;
                            NmbxF.IsEnabled = true;
                            k3hrq.Visibility = Visibility.Visible;
                            ZGlIo.Visibility = Visibility.Visible;
                            avo.Visibility = Visibility.Hidden;
                            ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                            k3hrq.Content = FptNH.Items.Count + " user(s) found.";
                        }));
                }
                else
                {
                    // With no rows in aus, avm is shown instead of a filled list.
                    this.Dispatcher.Invoke((Action)(() =>
                        {
                            avm.Visibility = Visibility.Visible;
                        }));
                }
            }
            catch (Exception Ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", Ex.Message); }
        }

        /// <summary>
        /// Returns the WhenCreated value from Get-User for UserID on the runspace the caller passes
        /// in. DateTime.Now is returned when the cmdlet fails or returns nothing. With several
        /// results the last one wins, and a null WhenCreated gives DateTime.MinValue through
        /// Convert.ToDateTime.
        /// </summary>
        DateTime GetUserCreationDate(object UserID, Runspace regularRunspace)
        {
            DateTime Creationdt = System.DateTime.Now;
            try
            {
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", UserID);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeline = regularRunspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> Results = pipeline.Invoke();

                foreach (PSObject instance in Results)
                {
                    // A string value is parsed with the current culture's date format; a DateTime
                    // value is returned unchanged.
                    Creationdt = Convert.ToDateTime(((PSMemberInfo)instance.Properties["WhenCreated"]).Value, CultureInfo.CurrentCulture);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return Creationdt;
        }

        /// <summary>
        /// Follows the same pattern with Get-MailboxStatistics and LastLogOnTime. It returns
        /// DateTime.Now on failure or when there is no result, DateTime.MinValue when LastLogOnTime
        /// is null, and the last value when several come back. Errors are logged under the
        /// GetUserCreationDate tag.
        /// </summary>
        DateTime GetLogonDate(object UserID, Runspace regularRunspace)
        {
            DateTime Creationdt = System.DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", UserID);
                Pipeline pipeline = regularRunspace.CreatePipeline();
                pipeline.Commands.Add(command);
                Collection<PSObject> Results = pipeline.Invoke();

                foreach (PSObject instance in Results)
                {
                    Creationdt = Convert.ToDateTime(((PSMemberInfo)instance.Properties["LastLogOnTime"]).Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return Creationdt;
        }

        /// <summary>
        /// Runs ClearRecipients on the worker thread; when it finishes, the completed handler
        /// reloads through LoadLocalData.
        /// </summary>
        private void backgroundWorkerClear_DoWork(object sender, DoWorkEventArgs e)
        {
            ClearRecipients();
        }

        private void backgroundWorkerClear_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void backgroundWorkerClear_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Run completed RunWorkerCompeted
            LoadLocalData();
        }

        /// <summary>
        /// Prepares the cache table and reads it into aus without contacting Exchange or Graph. On
        /// first use it builds the connection in aur from ServerSettings.XML under the log folder
        /// and the current tenant name. CreateTable(owp0eZ) then runs before the read, whichever
        /// backend is in use.
        /// </summary>
        void EnumerateAllUsers()
        {
            try
            {
                if (aur == null)
                {
                    DatabaseSettings dbSettings = new DatabaseSettings();
                    string logFolder = getLogFOlder();
                    string dbSettingsFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string authenticationType = string.Empty, instanceName = string.Empty, loginName = string.Empty;
                    short databaseType = 0;
                    short databasePort = 0;

                    aur = dbSettings.GetSqlServerSettingsFromXML(dbSettingsFile, ref databaseType, ref authenticationType, ref instanceName, ref loginName, ref databasePort, MailSuite.Support.Valuestore.TenantName);
                }

                CreateTable(owp0eZ);

                // Uses the same backend detection as GetAllRecipients. SQL Server reads use a
                // dbo-qualified bracketed name, while Access and SQLite get the name in brackets
                // only.
                if (aur.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection oSqlConnection = (SqlConnection)aur;
                    aus = SqlServerExecuteReader(string.Format("[dbo].[{0}]", owp0eZ), oSqlConnection, "");
                }

                else if (aur.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection msAccessConnection = (OleDbConnection)aur;
                    aus = MSAccessExecuteReader(string.Format("[{0}]", owp0eZ), msAccessConnection, "");
                }

                else
                {
                    SQLiteConnection sqlliteConnection = (SQLiteConnection)aur;
                    aus = SqliteExecuteReader(string.Format("[{0}]", owp0eZ), sqlliteConnection, "");
                }

            }
            catch (Exception Ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", Ex.Message); }
        }
    }
}
