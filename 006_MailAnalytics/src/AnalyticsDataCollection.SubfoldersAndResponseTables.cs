/*
 * Gathers the inputs for mailbox response-time reporting. It walks an Exchange folder tree through
 * EWS and collects the users tied to a mailbox through Send As and send-on-behalf rights using
 * remote PowerShell. It also prepares an empty sent-mail table in SQL Server or SQLite, fills
 * received-mail rows from messages, and lays out the in-memory report tables. The methods read
 * shared settings from MailSuite.Support.Valuestore, such as database type, report name,
 * credentials and the custom-folder switch, so their output depends on that state. Each method
 * catches its own exceptions and writes them to the error log instead of throwing, so callers get
 * partial results rather than errors.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Walks the folder tree below objFolder depth first and appends each descendant to
        /// FolderListing. Folders already present, matched by UniqueId, are not added again.
        /// </summary>
        internal void GetSubFOlders(Folder objFolder, ref Collection<Folder> FolderListing)
        {
            try
            {
                // Lowercase names of standard mailbox folders. These are left out only when
                // custom-folder mode is on; "junk email" appears twice, which does not change the
                // Contains test.
                List<string> allFoldersList = new List<string>();
                allFoldersList.AddRange(new string[] {"inbox", "drafts", "sent items", "calendar", "contacts", "journal",
                    "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts",
                    "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });
                // Asks for up to int.MaxValue items, so one FindFolders call is meant to return
                // every direct child without paging.
                FolderView fv = new FolderView(int.MaxValue);
                // The filter is a case-insensitive substring match. Any folder whose name contains
                // "recoverable items" is skipped, and because it is never recursed into, its whole
                // subtree is skipped too.
                foreach (Folder childFolder in objFolder.FindFolders(fv).Folders.AsEnumerable().Where(x => !x.DisplayName.ToLower().Contains("recoverable items")).Select(obj => obj))
                {
                    try
                    {
                        // A linear scan over the collected folders keeps the list free of
                        // duplicates if the same folder is reached again.
                        if (FolderListing.Cast<Folder>().Where(f => f.Id.UniqueId == childFolder.Id.UniqueId).ToList().Count == 0)
                        {
                            // In custom-folder mode, only folders whose lowercased name is not in
                            // the standard list are added. For example, "Inbox" becomes "inbox",
                            // which is in the list, so it is skipped, while "Projects" is added.
                            // With the mode off, every child is added.
                            if (MailSuite.Support.Valuestore.IsCustomfoldersIncluded)
                            {
                                if (!allFoldersList.Contains(childFolder.DisplayName.ToLower()))
                                {
                                    FolderListing.Add(childFolder);

                                }
                            }
                            else
                            {
                                FolderListing.Add(childFolder);
                            }
                        }
                        // Recursion runs whether or not the child was added, so a custom folder
                        // under an excluded standard folder such as Inbox is still collected. The
                        // test costs one more FindFolders call to the server per child.
                        if (childFolder.FindFolders(fv).TotalCount > 0)
                        {
                            // The same collection is passed down, so every level of the recursion
                            // appends to one shared list.
                            this.GetSubFOlders(childFolder, ref FolderListing);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one child is logged and the loop moves on to its siblings.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders_foreach", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFOlders", ex.Message);
            }
        }

        /// <summary>
        /// Adds to allUsers the mailbox keyValue and every account that can send as it or on its
        /// behalf. Each account is keyed by its address and mapped to an identity string. Existing
        /// keys are never overwritten. The same dictionary instance is returned.
        /// </summary>
        private Dictionary<string, string> CheckPermissionsForUserMailbox(string keyValue, string keyname, ExchangeService service, Dictionary<string, string> allUsers, Runspace rs)
        {
            // The stored credentials are used only when a runspace has to be opened here.
            string loginacct = MailSuite.Support.Valuestore.UserName;
            string loginpassword = MailSuite.Support.Valuestore.Password;
            // Records whether this method created the runspace, so it disposes only a runspace it
            // owns and leaves the caller's one open.
            bool openedHere = false;
            try
            {
                List<string> Permissions = new List<string>();
                Permissions.Add("GetSendasUsers");
                Permissions.Add("GetSendonbehalf");

                Collection<PSObject> FolderResult = new Collection<PSObject>();
                System.Management.Automation.Runspaces.WSManConnectionInfo connShell = null;
                // A runspace is opened or reconnected only when MFA is off. With MFA on, rs is
                // used exactly as passed in.
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    if (rs == null)
                    {
                        MailSuite.Support.Common.OpenRunspace(loginacct, loginpassword, MailSuite.Support.Valuestore.Url, out rs, connShell, "");
                        openedHere = true;
                    }

                    // A caller-supplied runspace that has become disconnected is reopened before
                    // any command is run on it.
                    if (rs.RunspaceStateInfo.State == RunspaceState.Disconnected)
                    {
                        rs.Open();
                    }
                }
                try
                {
                    // The mailbox itself is added first, so it is in the result even if both
                    // permission queries fail.
                    if (!allUsers.Keys.Contains(keyValue))
                    {
                        allUsers.Add(keyValue, keyname);
                    }
                    // Send As is processed first, then send-on-behalf. Each permission gets its
                    // own command built on the same runspace.
                    foreach (string permission in Permissions)
                    {
                        PowerShell cmdSendAs = null;
                        if (permission == "GetSendasUsers")
                        {
                            // Get-RecipientPermission returns one object per trustee granted
                            // rights on the mailbox. ResultSize unlimited lifts the default result
                            // cap.
                            cmdSendAs = PowerShell.Create().AddCommand("Get-RecipientPermission");
                            cmdSendAs.AddParameter("Identity", keyValue);
                            cmdSendAs.AddParameter("ResultSize", "unlimited");
                        }
                        else if (permission.ToLower() == "getsendonbehalf")
                        {
                            // For send-on-behalf, the mailbox object is fetched so its
                            // GrantSendOnBehalfTo property can be read.
                            cmdSendAs = PowerShell.Create().AddCommand("Get-Mailbox");
                            cmdSendAs.AddParameter("Identity", keyValue);
                            cmdSendAs.AddParameter("ResultSize", "unlimited");
                        }
                        Collection<PSObject> ResultSendAs = new Collection<PSObject>();
                        cmdSendAs.Runspace = rs;
                        var sendAsResults = cmdSendAs.Invoke();
                        
                        foreach (PSObject obj in sendAsResults)
                        {
                            string trustee = string.Empty;
                            string identity = string.Empty;
                            if (permission.ToLower() == "getsendasusers")
                            {
                                trustee = obj.Properties["Trustee"].Value.ToString();
                                identity = obj.Properties["Identity"].Value.ToString();
                                // The built-in NT AUTHORITY\SELF entry is the mailbox granting
                                // rights to itself, so it is not added as a separate user.
                                if (trustee != "NT AUTHORITY\\SELF" && !allUsers.Keys.Contains(trustee))
                                {
                                    allUsers.Add(trustee, identity);
                                }
                            }
                            else
                            {
                                List<string> grantSentonbehalf = new List<string>();
                                // GrantSendOnBehalfTo arrives wrapped in a PSObject. Its
                                // BaseObject is enumerated when it is a collection, and each entry
                                // becomes a string identity to resolve.
                                PSObject MobileDeviceStatistics = obj.Properties["GrantSendOnBehalfTo"].Value as PSObject;
                                var baseObj = MobileDeviceStatistics.BaseObject;
                                if (baseObj is System.Collections.IEnumerable)
                                {
                                    var others = new List<object>();
                                    var e = ((System.Collections.IEnumerable)baseObj).GetEnumerator();
                                    while (e.MoveNext())
                                    {
                                        grantSentonbehalf.Add(e.Current.ToString());
                                    }
                                }
                                // Each on-behalf identity is resolved with its own Get-Mailbox
                                // call. The resulting UserPrincipalName becomes the dictionary
                                // key, so these users are keyed by address rather than by the raw
                                // grant value.
                                foreach (string onbehalfuser in grantSentonbehalf)
                                {
                                    try
                                    {
                                        cmdSendAs = null;

                                        cmdSendAs = PowerShell.Create().AddCommand("Get-Mailbox");
                                        cmdSendAs.AddParameter("Identity", onbehalfuser);
                                        cmdSendAs.AddParameter("ResultSize", "unlimited");
                                        Collection<PSObject> ResultSendAs2 = new Collection<PSObject>();
                                        cmdSendAs.Runspace = rs;
                                        foreach (PSObject obj1 in cmdSendAs.Invoke())
                                        {
                                            string primaryEmail = obj1.Properties["UserPrincipalName"].Value.ToString();
                                            string identity1 = obj1.Properties["Identity"].Value.ToString();
                                            if (!allUsers.Keys.Contains(primaryEmail))
                                            {
                                                allUsers.Add(primaryEmail, identity1);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure resolving one on-behalf user is logged and the
                                        // rest of the list is still processed.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckPermissionsForUserMailbox", ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere else in the permission loop is logged here and ends the
                    // remaining permission queries. Users already added stay in allUsers.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckPermissionsForUserMailbox", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckPermissionsForUserMailbox", ex.Message);
            }
            // Runs after all the catch blocks, so a runspace opened by this method is disposed
            // even when a query failed.
            if (openedHere && rs != null)
            {
                rs.Dispose();
            }
            // The caller's dictionary is modified in place. The return value is that same object,
            // not a copy.
            return allUsers;
        }

        /// <summary>
        /// Makes sure the sent-mail table named tablename exists and is empty, using the connection
        /// that matches the configured database type. For any other database type the method does
        /// nothing.
        /// </summary>
        private static void ResponseTimeMailboxUserSentMailsTableCreation(SQLiteConnection con, OleDbConnection con1, SqlConnection con2, string tablename)
        {
            try
            {
                string deleteQuery = string.Empty;
                // The SQL Server branch uses con2 and nvarchar(Max) columns. The SQLite branch
                // below uses con with plain nvarchar. Both create the same ten columns in the same
                // order.
                if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    if (con2.State == System.Data.ConnectionState.Closed)
                    {
                        con2.Open();
                    }
                    // The table is created only on its first use. Later calls keep the existing
                    // schema unchanged.
                    if (!MailSuite.Support.Common.DoesTableExistInDatabase(tablename, con2, con1, con, MailSuite.Support.Valuestore.DBType))
                    {
                        SqlCommand updatecmd = new SqlCommand(string.Format(@"Create Table {0}([Actual Sender Address] nvarchar(Max),[Mailbox Name] nvarchar(Max),[Mail Type] nvarchar(Max),[Folder Name] nvarchar(Max),[From Address] nvarchar(Max),[To Address] nvarchar(Max),[CC] nvarchar(Max),[Sent Time] Datetime,[Subject] nvarchar(Max),[In Reply To] nvarchar(Max))", tablename), con2);
                        updatecmd.ExecuteNonQuery();
                    }
                    // Every row is deleted, so each run fills the table from scratch and rows from
                    // earlier runs are not mixed in.
                    deleteQuery = string.Format("Delete From {0}", tablename);
                    SqlCommand sqlcmd = new SqlCommand() { CommandText = deleteQuery, Connection = con2 };
                    sqlcmd.ExecuteNonQuery();
                    // The connection is closed at the end even if it was already open when the
                    // method started.
                    con2.Close();
                }
                else if (MailSuite.Support.Valuestore.DBType == Database_Type.SQLite)
                {
                    if (con.State == System.Data.ConnectionState.Closed)
                    {
                        con.Open();
                    }
                    if (!MailSuite.Support.Common.DoesTableExistInDatabase(tablename, con2, con1, con, MailSuite.Support.Valuestore.DBType))
                    {
                        // SQLite stores Datetime and nvarchar by type affinity, so this schema
                        // mirrors the SQL Server one without length limits.
                        SQLiteCommand updatecmd = new SQLiteCommand(string.Format(@"Create Table {0}([Actual Sender Address] nvarchar,[Mailbox Name] nvarchar,[Mail Type] nvarchar,[Folder Name] nvarchar,[From Address] nvarchar,[To Address] nvarchar,[CC] nvarchar,[Sent Time] Datetime,[Subject] nvarchar,[In Reply To] nvarchar)", tablename), con);
                        updatecmd.ExecuteNonQuery();
                    }
                    deleteQuery = string.Format(@"Delete from {0}", tablename);
                    SQLiteCommand command1 = new SQLiteCommand(deleteQuery, con) { CommandText = deleteQuery, Connection = con };
                    command1.ExecuteNonQuery();
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResponseTimeMailboxUserSentMailsTableCreation", ex.Message);
            }
        }

        /// <summary>
        /// Copies the received-message fields of email into newRow. The row needs the Mailbox Name,
        /// From Address, To Address, Folder Name, Subject, CC, Received Mail Time, Has Responses,
        /// CurrentDate and SessionIndex columns. A missing column throws, is logged, and leaves the
        /// fields after it unset.
        /// </summary>
        private static void MailboxFullConversation(string mailboxId, EmailMessage email, DataRow newRow)
        {
            try
            {
                newRow["Mailbox Name"] = mailboxId;
                newRow["From Address"] = email.From.Address;
                EmailAddressCollection mailToAddress = email.ToRecipients;
                var addressStringBuilder = new StringBuilder();
                // An address that fails to read is skipped by the empty catch, so one bad
                // recipient does not drop the whole To list.
                foreach (EmailAddress adres1 in mailToAddress)
                {
                    try
                    {
                        addressStringBuilder.Append(adres1.Address).Append(",");
                    }
                    catch { }
                }
                newRow["To Address"] = addressStringBuilder.ToString().TrimEnd(',');
                // The folder name is always written as "Inbox", whatever folder the message
                // actually came from.
                newRow["Folder Name"] = "Inbox";
                newRow["Subject"] = email.Subject;

                EmailAddressCollection mailToAddress1 = email.CcRecipients;

                var cc = new StringBuilder();
                // Unlike the To loop, a failure on any CC address here ends the method through the
                // outer catch.
                foreach (EmailAddress adres1 in mailToAddress1)
                {
                    cc.Append(adres1.Address).Append(",");
                }
                newRow["CC"] = cc.ToString().TrimEnd(',');
                // The received time is formatted as MM/dd/yyyy HH:mm:ss with the invariant
                // culture, so the text ConvertValueToDbtype parses does not depend on the
                // machine's regional settings.
                newRow["Received Mail Time"] = AnalyticsDataCollection.ConvertValueToDbtype(email.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                newRow["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                newRow["SessionIndex"] = sessionIndex;
                // Every row built here is marked as having responses.
                newRow["Has Responses"] = "Yes";
                newRow["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                newRow["SessionIndex"] = sessionIndex;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailboxFullConversation()", ex.Message);
            }
        }

        /// <summary>
        /// Builds the column layouts for the report tables. userReport, MaximunreceivingMails and
        /// mailBoxReports are replaced with new tables through ref, and reportTable is a field.
        /// responseTime and NoResponseMails are Reset in place, which clears their rows and columns
        /// so repeated calls do not throw for duplicate column names. Columns added without a type
        /// default to string.
        /// </summary>
        private void CreateDataTableColumns(DataTable responseTime, DataTable NoResponseMails, ref DataTable mailBoxReports, ref DataTable MaximunreceivingMails, ref DataTable userReport)
        {
            try
            {
                // One row per mailbox user, holding received, response and response-time figures.
                userReport = new DataTable();
                userReport.Columns.Add("Mailbox Address");
                userReport.Columns.Add("Mailbox Name");
                userReport.Columns.Add("Number of Mails Received");
                userReport.Columns.Add("Number of Responses");
                userReport.Columns.Add("Responded From");
                userReport.Columns.Add("Number of Responses by user");
                userReport.Columns.Add("Average Response Time");
                userReport.Columns.Add("Longest Response Time");
                userReport.Columns.Add("Shortest Response Time");
                userReport.Columns.Add("CurrentDate");
                userReport.Columns.Add("SessionIndex");

                //This table store the mailbox users requried columns
                MaximunreceivingMails = new DataTable();
                // Holds each received mail next to the reply sent for it. The first eight columns
                // match the fields MailboxFullConversation fills.
                MaximunreceivingMails.Columns.Add("Mailbox Name");
                MaximunreceivingMails.Columns.Add("From Address");
                MaximunreceivingMails.Columns.Add("To Address");
                MaximunreceivingMails.Columns.Add("Folder Name");
                MaximunreceivingMails.Columns.Add("Subject");
                MaximunreceivingMails.Columns.Add("CC");
                MaximunreceivingMails.Columns.Add("Received Mail Time");
                MaximunreceivingMails.Columns.Add("Has Responses");
                // Actual Sender Address is omitted for the mailbox-summary and external-user
                // reports. Each of those is checked under two name spellings. The same test is
                // repeated for responseTime and NoResponseMails, so the three tables stay aligned.
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    MaximunreceivingMails.Columns.Add("Actual Sender Address");
                }
                MaximunreceivingMails.Columns.Add("Responded Mail From Address");
                MaximunreceivingMails.Columns.Add("Responded Mail To Address");
                MaximunreceivingMails.Columns.Add("Responded Mail Folder Name");
                MaximunreceivingMails.Columns.Add("Responded Mail Subject");
                MaximunreceivingMails.Columns.Add("Responded Mail CC");
                MaximunreceivingMails.Columns.Add("Responded Mail Sent Time");
                // CurrentDate is typed string and SessionIndex int, while the columns before them
                // default to string.
                MaximunreceivingMails.Columns.Add("CurrentDate", typeof(string));
                MaximunreceivingMails.Columns.Add("SessionIndex", typeof(int));

                // reportTable is assigned to the class field, not returned through a parameter
                // like the other tables.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name");
                reportTable.Columns.Add("Email Address");
                reportTable.Columns.Add("Number of Mails Received");
                reportTable.Columns.Add("Number of Mails with Responses");
                reportTable.Columns.Add("Total Number of Mails without Responses");
                // The automatic-reply columns are dropped only when ReportName is exactly
                // "ResponseTimeSummaryDistributionGroup". The longer spelling tested below for
                // mailBoxReports keeps them.
                if (MailSuite.Support.Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                {
                    reportTable.Columns.Add("Number of Automatic Replies");
                    reportTable.Columns.Add("Actual Mails without Responses");
                }
                reportTable.Columns.Add("Number of Mails within the Response Time limit");
                reportTable.Columns.Add("Number of Mails exceeding the Response Time limit");
                reportTable.Columns.Add("Average Response Time");
                reportTable.Columns.Add("Current Date");
                reportTable.Columns.Add("SessionIndex");

                mailBoxReports = new DataTable();
                mailBoxReports.Columns.Add("User Mailbox Name");
                mailBoxReports.Columns.Add("User Email Address");
                mailBoxReports.Columns.Add("Received Mailbox From Address");
                mailBoxReports.Columns.Add("Received Mail To Address");
                mailBoxReports.Columns.Add("Received Mail Time", typeof(string));
                mailBoxReports.Columns.Add("Received Mail CC");
                mailBoxReports.Columns.Add("Received Mail Subject");
                // Reply Type is omitted for the distribution-group report under either of its two
                // names.
                if (MailSuite.Support.Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Distribution Group")
                {
                    mailBoxReports.Columns.Add("Reply Type");
                }
                mailBoxReports.Columns.Add("Current Date", typeof(string));
                mailBoxReports.Columns.Add("SessionIndex", typeof(int));

                //This table store the mailbox users requried columns
                responseTime.Reset();
                // responseTime and NoResponseMails get identical schemas, so a mail can be
                // represented the same way whether or not a response was found.
                responseTime.Columns.Add("User Mailbox Name");
                responseTime.Columns.Add("User Email Address");
                responseTime.Columns.Add("Received Mail From Address");
                responseTime.Columns.Add("Received Mail To Address");
                responseTime.Columns.Add("Received Mail CC");
                responseTime.Columns.Add("Received Mail Subject");
                responseTime.Columns.Add("Received Mail ReceivedTime", typeof(string));
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    responseTime.Columns.Add("Actual Sender Address");
                }
                responseTime.Columns.Add("Sent Mail From Address");
                responseTime.Columns.Add("Sent Mail To Address");
                responseTime.Columns.Add("Sent Mail CC");
                responseTime.Columns.Add("Sent Mail Subject");
                responseTime.Columns.Add("Sent Mail Time", typeof(string));
                responseTime.Columns.Add("Total Response Mail Time Duration");
                responseTime.Columns.Add("Actual Response Mail Time Duration");
                responseTime.Columns.Add("Current Date", typeof(string));
                responseTime.Columns.Add("SessionIndex", typeof(int));

                //This table store the mailbox users requried columns
                NoResponseMails.Reset();
                // Same columns and order as responseTime. The sent-mail and duration columns exist
                // here even though these rows describe mails that got no reply.
                NoResponseMails.Columns.Add("User Mailbox Name");
                NoResponseMails.Columns.Add("User Email Address");
                NoResponseMails.Columns.Add("Received Mail From Address");
                NoResponseMails.Columns.Add("Received Mail To Address");
                NoResponseMails.Columns.Add("Received Mail CC");
                NoResponseMails.Columns.Add("Received Mail Subject");
                NoResponseMails.Columns.Add("Received Mail ReceivedTime", typeof(string));
                if (MailSuite.Support.Valuestore.ReportName != "Resp_Time_Summary" && MailSuite.Support.Valuestore.ReportName != "Response Time Summary for Mailbox" && MailSuite.Support.Valuestore.ReportName != "ResponseTimeformailsfromExternalusers" && MailSuite.Support.Valuestore.ReportName != "Response Time for mails from External users")
                {
                    NoResponseMails.Columns.Add("Actual Sender Address");
                }
                NoResponseMails.Columns.Add("Sent Mail From Address");
                NoResponseMails.Columns.Add("Sent Mail To Address");
                NoResponseMails.Columns.Add("Sent Mail CC");
                NoResponseMails.Columns.Add("Sent Mail Subject");
                NoResponseMails.Columns.Add("Sent Mail Time", typeof(string));
                NoResponseMails.Columns.Add("Total Response Mail Time Duration");
                NoResponseMails.Columns.Add("Actual Response Mail Time Duration");
                NoResponseMails.Columns.Add("Current Date", typeof(string));
                NoResponseMails.Columns.Add("SessionIndex", typeof(int));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateDataTableColumns", ex.Message);
            }
        }
    }
}
