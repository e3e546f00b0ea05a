/*
 * Runs a scheduled OneDrive report task, then reads finished report tables back out for export or
 * mail. RunTask signs in, opens the report database through the form fields connection, oledbconn
 * and sqliteCOnn, and obtains a PowerShell runspace. It then visits each SharePoint site user and
 * hands each qualifying personal site to Sample's report methods, which write into the chosen
 * table. ProcessTableData and FillListPermission read a summary table from whichever of three
 * database kinds GetDatabaseConnection reports and pass it to ExportReport or EmailReport.
 * WriteTableToDatabase writes DataTable rows to a connection picked by its type-name text.
 */
using App.Strings;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using MailSuite.Support;
using Microsoft.VisualBasic;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Newtonsoft.Json;
using NormeBex;

namespace SPTaskRunner
{
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs the whole collection pass for the current taskDetails on a worker or UI thread;
        /// every control update goes through Invoke when needed, and all failures end in a log
        /// entry, not an exception to the caller.
        /// </summary>
        private void RunTask()
        {
            string personalurl = string.Empty;
            // Clears any cancel request left from an earlier run; the per-user loop checks this
            // flag, so a cancel skips the work for each remaining site user while the loop still
            // walks the list.
            blnCancel = false;
            Sample objsample = null;
            try
            {
                objsample = new Sample();

                // WinForms controls may only be touched on the thread that created them. Invoke is
                // synchronous, so the sign-in notice and marquee bar are visible before the slower
                // sign-in below starts.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        StatusLabel.Text = StringTable.NoticeMessage_LogIn();
                        progressBar.Style = ProgressBarStyle.Marquee;
                    });
                }
                else
                {
                    StatusLabel.Text = StringTable.NoticeMessage_LogIn();
                    progressBar.Style = ProgressBarStyle.Marquee;
                }
                UserName = taskDetails.DestWndUserName;
                ProfileManager objpm = new ProfileManager();

                // The password for the task's destination user comes from the stored network
                // credential. It is copied into Valuestore together with the user name so other
                // code reading Valuestore sees the same sign-in.
                Password = objpm.GetNetworkCredential(UserName).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                personalurl = Valuestore.PersonalURL;
                Url = StringTable.LoadString323();
                // The report database name is derived from TenantName. If the connection cannot be
                // opened the method returns before any runspace is made, though the finally block
                // below still runs.
                string dbname = Common.GetReportDataBaseName(TenantName, String.Empty);

                if (!Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, dbname, out connection, out oledbconn, out sqliteCOnn, DBType, String.Empty, accessdblocation))
                    return;
                // Without MFA a new runspace is built from user name and password on every run and
                // is disposed in the finally block; with MFA the runspace is kept in Valuestore
                // and left open afterwards.
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(UserName, Password, Url, out powerShellRunspace, powerShellConnectionInfo, string.Empty);
                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        powerShellRunspace.Open();
                    }
                }
                else
                {
                    string apptokenstr = string.Empty;
                    // The MFA runspace is created once and cached in Valuestore so later runs
                    // reuse it without another interactive sign-in. A closed one cannot be opened
                    // again, so it is replaced by a new connection.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref apptokenstr, out powerShellRunspace, string.Empty);
                        Valuestore.RegularRunspace = powerShellRunspace;
                    }
                    else
                    {
                        powerShellRunspace = Valuestore.RegularRunspace;
                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref apptokenstr, out powerShellRunspace, string.Empty);
                            Valuestore.RegularRunspace = powerShellRunspace;
                        }
                    }
                }
                // Recipients are enumerated only for an all-mailboxes task. Otherwise
                // RecipientCollection keeps whatever value it already holds, and if that is null
                // the method does nothing after sign-in.
                if (AllMailboxes == true)
                {

                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            StatusLabel.Text = StringTable.EnumarateMessage_Exchange();
                        });
                    }
                    else
                    {
                        StatusLabel.Text = StringTable.EnumarateMessage_Exchange();
                    }
                    // Fills RecipientCollection through the out parameter using the open runspace;
                    // ReportCategory and dicProxy are passed through to Sample unchanged.
                    objsample.EnumerateRecipients(UserName, Password, powerShellRunspace, out RecipientCollection, ReportCategory, dicProxy);

                }

                if (RecipientCollection != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)delegate
                        {
                            progressBar.Style = ProgressBarStyle.Blocks;
                            progressBar.Value = 0;
                            // The bar's Maximum is the recipient count from this form's
                            // RecipientCollection; the per-user progress below is capped against
                            // it.
                            progressBar.Maximum = RecipientCollection.Count;

                            StatusLabel.Text = StringTable.LoadString016();
                        });
                    }
                    else
                    {
                        progressBar.Style = ProgressBarStyle.Blocks;
                        progressBar.Value = 0;
                        progressBar.Maximum = RecipientCollection.Count;

                        StatusLabel.Text = StringTable.LoadString016();
                    }
                    // A fresh dictionary per run, so entries from a previous run are not carried
                    // over.
                    RecipientCollectionCancel = new Dictionary<string, string[]>();
                    // Only the category matching this lowercased comparison enters the OneDrive
                    // path; any other category ends the run here with the progress bar prepared
                    // but no data collected.
                    if (ReportCategory.ToLower() == StringTable.LoadString133())
                    {
                        List<string> TableNames = new List<string>();
                        // Builds the list of tables to process: at most one report-specific table
                        // chosen by ReportName, followed by the table from LoadString015, which is
                        // added in every case. For an unmatched report name the list holds only
                        // that last table.
                        if (ReportName == StringTable.ReportName_OneDriveUsage() || ReportName == StringTable.ReportName_OneDriveinactive())
                        {
                            TableNames.Add(StringTable.LoadString337());
                        }
                        else if (ReportName == StringTable.ReportName_OneDriveAdminPermissions())
                        {
                            TableNames.Add(StringTable.LoadString338());
                        }

                        else if (ReportName == StringTable.ReportName_Onedriveaccessdelegateduserpermission())
                        {
                            TableNames.Add(StringTable.LoadString339());
                        }
                        TableNames.Add(StringTable.LoadString015());

                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)delegate
                            {
                            });
                        }

                        int count = 1;
                        bool blnTableAlreadyRecreated = false;
                        foreach (string item in TableNames)
                        {

                            // Called for each table name against whichever of the three
                            // connections DBType selects, including the trailing table that gets
                            // no OneDrive processing below.
                            if (!blnTableAlreadyRecreated)
                                Sample.GetSessionIndex(item, connection, oledbconn, sqliteCOnn, DBType);

                            // Only the three report-specific tables are collected here; the
                            // remaining entry gets the session-index call and nothing else.
                            if (item == StringTable.LoadString337() || item == StringTable.LoadString338() || item == StringTable.LoadString339())
                            {
                                if (this.InvokeRequired)
                                {
                                    this.Invoke((MethodInvoker)delegate
                                    {
                                        StatusLabel.Text = StringTable.NoticeMessage_LogIn();
                                        progressBar.Style = ProgressBarStyle.Marquee;
                                    });
                                }
                                // Counts the site users that pass the report filter below; it
                                // drives both the status text and the progress value.
                                int mailboxcount = 1;
                                SecureString securePassword = new SecureString();
                                string Passwordstr = Password;
                                foreach (char ch in Passwordstr)
                                {
                                    securePassword.AppendChar(ch);
                                }
                                try
                                {
                                    DatabaseSettings settings = new SPOnlineReporter.DatabaseSettings();
                                    ClientContext parentContext = null;

                                    if (this.InvokeRequired)
                                    {
                                        this.Invoke((MethodInvoker)delegate
                                        {
                                            // The site-collection context for the signing-in
                                            // user's personal URL is created on the UI thread
                                            // through Invoke; parentContext is then used on this
                                            // thread for the user list and profile lookups.
                                            parentContext = objsample.SiteCollectionContext(personalurl, UserName, Password);
                                        });
                                    }
                                    // SiteUsers is a lazy CSOM collection; it holds no data until
                                    // Load is queued and the query is executed by the shared
                                    // helper, which here receives 5 and 500 as its numeric
                                    // arguments.
                                    Microsoft.SharePoint.Client.UserCollection spusers = parentContext.Web.SiteUsers;
                                    parentContext.Load(spusers);
                                    Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, StringTable.LoadString340());
                                    int totalCount = 0;
                                    // The usage report processes every site user, so its total is
                                    // the site-user count. The other reports process only users
                                    // found in Valuestore.RecipientCollection, so that count is
                                    // shown as the total instead.
                                    if (ReportName == StringTable.ReportName_OneDriveUsage())
                                    {
                                        totalCount = spusers.Count;
                                    }
                                    else
                                    {
                                        totalCount = Valuestore.RecipientCollection.Count;
                                    }
                                    if (this.InvokeRequired)
                                    {
                                        this.Invoke((MethodInvoker)delegate
                                        {
                                            StatusLabel.Text = StringTable.NoticeMessage_InfoCollection();
                                            progressBar.Style = ProgressBarStyle.Marquee;
                                        });
                                    }
                                    // Fixed arguments for ManagerOneDriveUserReport: global scope,
                                    // the default URL text, all documents, and no filter
                                    // condition.
                                    SPOnlineReporter.MainWindow.ReportScope scope = MainWindow.ReportScope.Global;
                                    string url = StringTable.DefaultArg();
                                    bool allDocuments = true;
                                    object condition = null;
                                    // An empty user list skips the loop, leaving the chosen table
                                    // with only what GetSessionIndex did to it.
                                    if (spusers != null && spusers.Count > 0)
                                    {
                                        foreach (Microsoft.SharePoint.Client.User spuser in spusers)
                                        {
                                            // Each user has its own try block, so a failure on one
                                            // personal site is logged and the loop moves on to the
                                            // next user.
                                            try
                                            {
                                                if (blnCancel == false)
                                                {
                                                    string displayName = spuser.Title;
                                                    // The user's Email serves as the user principal name
                                                    // both for the RecipientCollection key lookup and
                                                    // for the rows the report methods write.
                                                    string userPrincipalName = spuser.Email;
                                                    string loginName = string.Empty;
                                                    try
                                                    {
                                                        // A blank LoginName is replaced by a formatted
                                                        // message built from the email and logged; that text
                                                        // is then what the profile lookup below receives.
                                                        if (string.IsNullOrEmpty(spuser.LoginName))
                                                        {
                                                            loginName = string.Format(StringTable.ErrorMessage_loginNamenull(), userPrincipalName);
                                                            ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString341(), loginName);
                                                        }
                                                        else
                                                        {
                                                            loginName = spuser.LoginName;
                                                        }

                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString341(), ex.Message);
                                                    }
                                                    // Because && binds tighter than ||, this reads as:
                                                    // usage report, or (one of the other three reports
                                                    // and the email is a RecipientCollection key).
                                                    // Example: for the inactive report, a user with
                                                    // email "a@x" is processed only if
                                                    // Valuestore.RecipientCollection contains the key
                                                    // "a@x"; for the usage report every user is
                                                    // processed.
                                                    if (ReportName == StringTable.ReportName_OneDriveUsage() || ((ReportName == StringTable.ReportName_OneDriveinactive() || ReportName == StringTable.ReportName_OneDriveAdminPermissions() || ReportName == StringTable.ReportName_Onedriveaccessdelegateduserpermission())) && Valuestore.RecipientCollection.Keys.Contains(userPrincipalName))
                                                    {
                                                        if (this.InvokeRequired)
                                                        {
                                                            this.Invoke((MethodInvoker)delegate
                                                            {
                                                                StatusLabel.Text = string.Format(StringTable.LoadString001(), StringTable.LoadString002(), mailboxcount, totalCount);
                                                                // progressBar.Value has to stay within the Maximum
                                                                // set earlier from RecipientCollection.Count, so
                                                                // the value is capped at that Maximum.
                                                                progressBar.Value = Math.Min(mailboxcount, progressBar.Maximum);
                                                            });
                                                        }
                                                        else
                                                        {
                                                            // Example: Maximum is 40 from the recipient count
                                                            // and the usage report reaches its 57th site user;
                                                            // the label shows 57 of the site-user total while
                                                            // the bar stays at 40.
                                                            StatusLabel.Text = string.Format(StringTable.LoadString001(), StringTable.LoadString002(), mailboxcount, totalCount);
                                                            progressBar.Value = Math.Min(mailboxcount, progressBar.Maximum);
                                                        }
                                                        // Only principals whose lowercased type matches this
                                                        // string get a profile lookup and a site visit;
                                                        // other principals that passed the filter are only
                                                        // counted.
                                                        if (spuser.PrincipalType.ToString().ToLower() == StringTable.LoadString342())
                                                        {
                                                            // PeopleManager returns the user's profile
                                                            // properties; only email, display name and personal
                                                            // URL are requested, and they are filled by the
                                                            // query that follows.
                                                            PersonProperties personProperties = new PeopleManager(parentContext).GetPropertiesFor(loginName);
                                                            parentContext.Load(personProperties, p => p.Email, p => p.DisplayName, p => p.PersonalUrl);
                                                            Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, StringTable.LoadString340());
                                                            string usersiteurl = personProperties.PersonalUrl;
                                                            // Users without a personal site URL, or whose URL
                                                            // contains the excluded fragment, are skipped; they
                                                            // still add to mailboxcount.
                                                            if (!string.IsNullOrEmpty(usersiteurl) && !((usersiteurl.ToLower()).Contains(StringTable.ExcludedSiteUrlFragment())))
                                                            {
                                                                ClientContext context = null;
                                                                bool isSiteAdmin = false;
                                                                try
                                                                {
                                                                    if (this.InvokeRequired)
                                                                    {
                                                                        this.Invoke((MethodInvoker)delegate
                                                                        {

                                                                            // The personal site's context is also created on the
                                                                            // UI thread; it is the context the report methods
                                                                            // read from.
                                                                            context = objsample.SiteCollectionContext(usersiteurl, UserName, Password);
                                                                        });
                                                                    }
                                                                    // EnsureUser resolves the running account inside the
                                                                    // personal site, so IsSiteAdmin reflects that
                                                                    // account's rights on this site. If any step throws,
                                                                    // isSiteAdmin stays false and admin assignment is
                                                                    // attempted below.
                                                                    Microsoft.SharePoint.Client.User user = context.Web.EnsureUser(UserName);
                                                                    context.Load(user);
                                                                    Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, StringTable.LoadString340());
                                                                    isSiteAdmin = user.IsSiteAdmin;
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    ActiveErrorLogWriter.WriteToLog(logSource, StringTable.ErrorMessage_ExtractOnedriveInformation(), ex.Message);
                                                                }
                                                                // When the running account lacks admin rights on the
                                                                // site, TryAssignSiteAdmin is called with true
                                                                // before reading, using parentContext.
                                                                if (!isSiteAdmin)
                                                                {
                                                                    TryAssignSiteAdmin(usersiteurl, true, UserName, parentContext);
                                                                }
                                                                // Usage and inactive reports go through the per-user
                                                                // file report into the current table; the
                                                                // admin-permissions and delegated reports go through
                                                                // the permissions report, which also receives
                                                                // isSiteAdmin and the report name.
                                                                if (ReportName == StringTable.ReportName_OneDriveUsage() || ReportName == StringTable.ReportName_OneDriveinactive())
                                                                {
                                                                    objsample.ManagerOneDriveUserReport(context, condition, scope, url, allDocuments, item, userPrincipalName, connection, oledbconn, sqliteCOnn, DBType, Valuestore.Onedrivefiles, displayName);
                                                                }
                                                                else if (ReportName == StringTable.ReportName_OneDriveAdminPermissions() || ReportName == StringTable.ReportName_Onedriveaccessdelegateduserpermission())
                                                                {
                                                                    objsample.ManagerOneDriveAdminPermissionsReport(context, item, connection, oledbconn, sqliteCOnn, DBType, displayName, userPrincipalName, usersiteurl, isSiteAdmin, MailboxCategory.UserName, ReportName);
                                                                }
                                                                // isSiteAdmin still holds the value read before
                                                                // TryAssignSiteAdmin ran. Example: the account was
                                                                // not admin and the site owner's login does not
                                                                // contain the account name, so TryAssignSiteAdmin is
                                                                // called again with false. If the owner is the
                                                                // account itself, that second call is skipped.
                                                                if (!(loginName.ToLower()).Contains(UserName.ToLower()) && isSiteAdmin == false)
                                                                {
                                                                    TryAssignSiteAdmin(usersiteurl, false, UserName, parentContext);
                                                                }
                                                            }
                                                        }
                                                        // Incremented for every user that passed the report
                                                        // filter, whether or not a site was visited.
                                                        mailboxcount = mailboxcount + 1;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(logSource, StringTable.ErrorMessage_ExtractOnedriveInformation(), ex.Message);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Catches failures for the whole table, such as loading the
                                    // site users, so processing moves on to the next table name.
                                    ActiveErrorLogWriter.WriteToLog(logSource, StringTable.ErrorMessage_ExtractOnedriveInformation(), ex.Message);
                                }
                            }
                            count++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure in sign-in, enumeration or setup is logged with its own source
                // and message keys; the method then falls through to cleanup.
                ActiveErrorLogWriter.WriteToLog(StringTable.LoadString343(), StringTable.LoadString344(), ex.Message);
            }
            finally
            {
                try
                {
                    objsample = null;
                }
                catch (Exception)
                {

                }
                try
                {
                    // Only the per-run password runspace is released; the MFA runspace stays
                    // cached in Valuestore for the next run.
                    if (!Valuestore.UseMFA)
                    {
                        powerShellRunspace.Dispose();
                        powerShellRunspace.Close();
                        powerShellRunspace = null;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Loads the summary table from the report database and, if it has rows, hands a copy to
        /// export and mail according to the task's check boxes. Empty results produce no export or
        /// mail.
        /// </summary>
        private void ProcessTableData(TaskXmlDetails details)
        {
            try
            {

                DataTable summaryTable = new DataTable();

                // The table name is inserted twice into the query, between the SelectAll text and
                // the two fragments from the string table.
                string tableName = StringTable.LoadString321();

                short DbType = 0;
                // GetDatabaseConnection sets DbType through the ref argument: 0 selects OleDb, 1
                // SQL Server and 2 SQLite. Any other value fills nothing, so nothing is exported
                // or mailed.
                object oConnection = GetDatabaseConnection(ref DbType);


                if (DbType == 0)
                {
                    OleDbConnection connection = (OleDbConnection)oConnection;
                    using (OleDbCommand command = new OleDbCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                        {
                            // The adapter runs the select and fills summaryTable; the connection
                            // object comes from GetDatabaseConnection and is not disposed here.
                            adapter.Fill(summaryTable);
                        }
                    }
                }
                else if (DbType == 1)
                {
                    SqlConnection connection = (System.Data.SqlClient.SqlConnection)oConnection;
                    using (SqlCommand command = new SqlCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(summaryTable);
                        }
                    }
                }
                else if (DbType == 2)
                {
                    SQLiteConnection connection = (System.Data.SQLite.SQLiteConnection)oConnection;
                    using (SQLiteCommand command = new SQLiteCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            adapter.Fill(summaryTable);
                        }
                    }
                }

                if (summaryTable.Rows.Count > 0)
                {
                    // The copy keeps summaryTable intact; the two columns named by the string
                    // table are dropped only from the copy that is exported or mailed.
                    DataTable dtConditions = summaryTable.Copy();
                    IxneVio.DataColumnCollectionExtensions.RemoveColumns(dtConditions.Columns, StringTable.LoadString217(), StringTable.UserPermission_TaskSettingLast());
                    // Export and mail are independent checks, so a task with both boxes set gets
                    // both from the same trimmed table.
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(dtConditions);

                    }
                    if (taskDetails.EmailChecked)
                    {
                        EmailReport(dtConditions);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any query or delivery failure is logged and swallowed, so the caller continues
                // as if the step had finished.
                ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString322(), ex.Message);
            }
        }

        /// <summary>
        /// Writes every row of the table into the database table named by its TableName. The
        /// provider is picked by matching the lowercased ToString text of the connection object
        /// against three string-table values, and the object is then cast to that connection type.
        /// </summary>
        private void WriteTableToDatabase(object dict, DataTable dtWithExactColumns)
        {
            try
            {
                if (dict.ToString().ToLower().Contains(StringTable.LoadString294()))
                {
                    SqlConnection connection = (SqlConnection)dict;

                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        // Rows are sent in batches of 100, and a timeout of 0 lets the bulk copy
                        // run with no time limit. With no column mappings, SqlBulkCopy maps source
                        // to destination columns by position, so the table must match the target's
                        // column order.
                        bulkCopy.BatchSize = 100;
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.DestinationTableName = dtWithExactColumns.TableName.Trim();
                        bulkCopy.WriteToServer(dtWithExactColumns);
                    }
                }

                else if (dict.ToString().ToLower().Contains(StringTable.LoadString295()))
                {
                    OleDbConnection connection = (OleDbConnection)dict;

                    // OleDb rows are inserted one at a time, each with its own try block, so a
                    // failing row is logged and the remaining rows are still written.
                    foreach (DataRow dr in dtWithExactColumns.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append(string.Format(StringTable.LoadString296(), dtWithExactColumns.TableName.Trim()));
                            stringBuilder.Append(StringTable.LoadString297());
                            foreach (DataColumn dColumn in dtWithExactColumns.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format(StringTable.LoadString298(), dColumn.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString299(), ex.Message);
                                }
                            }
                            // Removes one character two places from the end, the same trim applied
                            // after the placeholder list below.
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(StringTable.LoadString280());
                            stringBuilder.Append(StringTable.LoadString300());
                            List<object> values = new List<object>();
                            foreach (DataColumn dColumn in dtWithExactColumns.Columns)
                            {
                                // Each value is read as text. Empty text or the string-table
                                // marker becomes null and is stored as DBNull; otherwise
                                // ConvertValue turns it back into the column's type, with a null
                                // result also stored as DBNull.
                                string itemArray = dr[dColumn.ColumnName].ToString();
                                if (itemArray == "" || itemArray == StringTable.LoadString301())
                                {
                                    itemArray = null;
                                }
                                object value = ConvertValue(itemArray, dColumn.DataType.FullName);
                                if (itemArray != null)
                                {
                                    values.Add(value ?? DBNull.Value);
                                }
                                else
                                {
                                    values.Add(DBNull.Value);
                                }
                                // OleDb binds text-command parameters by position, not by name, so
                                // plain ? placeholders are used. The order of values must match
                                // the column order.
                                stringBuilder.Append("?, ");
                            }
                            // Drops the comma of the last ", " separator and leaves its space.
                            // Example: three columns give "?, ?, ?, ", which becomes "?, ?, ? "
                            // before the closing text is added.
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            string queryString = stringBuilder.Append(StringTable.LoadString280()).ToString();
                            // Substitutions on the whole statement text, including column and
                            // table names. The check lowercases the query, while Replace matches
                            // the search text exactly as the string table returns it.
                            if (queryString.ToLower().Contains(StringTable.LoadString305()))
                            {
                                queryString = queryString.Replace(StringTable.LoadString305(), StringTable.LoadString306());
                            }
                            if (queryString.ToLower().Contains(StringTable.LoadString307()))
                            {
                                queryString = queryString.Replace(StringTable.LoadString307(), StringTable.LoadString308());
                            }
                            OleDbCommand inscmd = new OleDbCommand(queryString, connection);
                            for (int i = 0; i < values.Count; i++)
                            {
                                // The @p names are given only for readability here; binding
                                // follows the order in which the parameters are added.
                                inscmd.Parameters.AddWithValue("@p" + i, values[i]);
                            }
                            inscmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString309(), ex.Message);
                        }
                    }
                }
                else if (dict.ToString().ToLower().Contains(StringTable.LoadString310()))
                {
                    SQLiteConnection connection = (SQLiteConnection)dict;

                    // SQLite rows are also inserted one at a time with a per-row catch, so a bad
                    // row does not stop the rest.
                    foreach (DataRow dr in dtWithExactColumns.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append(string.Format(StringTable.LoadString296(), dtWithExactColumns.TableName.Trim()));
                            stringBuilder.Append(StringTable.LoadString297());
                            foreach (DataColumn dColumn in dtWithExactColumns.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format(StringTable.LoadString298(), dColumn.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString299(), ex.Message);
                                }
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(StringTable.LoadString280());
                            stringBuilder.Append(StringTable.LoadString300());
                            List<object> values = new List<object>();
                            foreach (DataColumn dColumn in dtWithExactColumns.Columns)
                            {
                                string itemArray = dr[dColumn.ColumnName].ToString();
                                if (itemArray == "" || itemArray == StringTable.LoadString301())
                                {
                                    itemArray = null;
                                }
                                object value = ConvertValue(itemArray, dColumn.DataType.FullName);
                                if (itemArray != null)
                                {
                                    values.Add(value ?? DBNull.Value);
                                }
                                else
                                {
                                    values.Add(DBNull.Value);
                                }
                                // SQLite binds by name, so each placeholder is numbered from the
                                // value just added. Example: three columns produce "@p0, @p1, @p2,
                                // ", trimmed to "@p0, @p1, @p2 ", and the loop below adds @p0 to
                                // @p2 in the same order.
                                stringBuilder.Append("@p" + (values.Count - 1) + ", ");
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            {
                                string queryString = stringBuilder.Append(StringTable.LoadString280()).ToString();
                                if (queryString.ToLower().Contains(StringTable.LoadString305()))
                                {
                                    queryString = queryString.Replace(StringTable.LoadString305(), StringTable.LoadString306());
                                }
                                if (queryString.ToLower().Contains(StringTable.LoadString307()))
                                {
                                    queryString = queryString.Replace(StringTable.LoadString307(), StringTable.LoadString308());

                                }
                                SQLiteCommand inscmd = new SQLiteCommand(queryString, connection);
                                for (int i = 0; i < values.Count; i++)
                                {
                                    inscmd.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                inscmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString309(), ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-row blocks, such as a failed cast or a bulk
                // copy error; a bulk copy failure stops the whole SQL Server write.
                ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString311(), ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as ProcessTableData, reading a different table and logging under
        /// a different message key: load it from the active database kind, then export or mail a
        /// column-trimmed copy if it has rows.
        /// </summary>
        public void FillListPermission(TaskXmlDetails details)
        {
            try
            {

                DataTable summaryTable = new DataTable();

                string tableName = StringTable.LoadString292();

                short DbType = 0;
                // DbType starts at 0 and is set by GetDatabaseConnection. A value other than 0, 1
                // or 2 leaves summaryTable empty, so no report is produced.
                object oConnection = GetDatabaseConnection(ref DbType);

                if (DbType == 0)
                {
                    OleDbConnection connection = (OleDbConnection)oConnection;
                    using (OleDbCommand command = new OleDbCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                        {
                            adapter.Fill(summaryTable);
                        }
                    }
                }
                else if (DbType == 1)
                {
                    SqlConnection connection = (System.Data.SqlClient.SqlConnection)oConnection;
                    using (SqlCommand command = new SqlCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(summaryTable);
                        }
                    }
                }
                else if (DbType == 2)
                {
                    SQLiteConnection connection = (System.Data.SQLite.SQLiteConnection)oConnection;
                    using (SQLiteCommand command = new SQLiteCommand(StringTable.SelectAll() + tableName + StringTable.LoadString247() + tableName + StringTable.LoadString248(), connection))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            adapter.Fill(summaryTable);
                        }
                    }
                }

                if (summaryTable.Rows.Count > 0)
                {
                    // The export and mail copy loses the same two columns as in ProcessTableData;
                    // the loaded table itself is left unchanged.
                    DataTable dtConditions = summaryTable.Copy();
                    IxneVio.DataColumnCollectionExtensions.RemoveColumns(dtConditions.Columns, StringTable.LoadString217(), StringTable.UserPermission_TaskSettingLast());
                    if (taskDetails.ExportChecked)
                    {
                        ExportReport(dtConditions);

                    }
                    if (taskDetails.EmailChecked)

                    {
                        EmailReport(dtConditions);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the query, the column removal or delivery are logged under this
                // method's own message key and not rethrown.
                ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString293(), ex.Message);
            }
        }
    }
}
