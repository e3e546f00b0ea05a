/*
 * Runs one report job for the form. It reads the stored credential for the configured account,
 * opens the report database as SQL Server, Access via OLE DB or SQLite according to DBType, and
 * opens or reuses a remote Exchange PowerShell runspace. It then follows one of three paths. With
 * a recipient collection and an ordinary category, it loops over recipients and, for each one,
 * over the report's table names. With the security impact category, it loops over table names
 * once. Without a recipient collection, it runs usage, license and bulk-creation tables. Each
 * table name goes to a matching NormeBex.Sample method together with the open connections, the
 * runspace and the run timestamp, while a header label and progress bar on the form report
 * progress. Errors are logged rather than rethrown, and the finally block releases the helper and,
 * outside MFA mode, the runspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Web;
using System.Windows.Forms;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Management;
using System.Runtime;
using System.Text.RegularExpressions;
using Microsoft.Graph;
using System.Security.Cryptography.X509Certificates;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Threading.Tasks;
using Microsoft.Online.SharePoint.TenantAdministration;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using STask = System.Threading.Tasks.Task;
#pragma warning disable 168, 219, 414, 649, 1998
#pragma warning disable 1701, 1702
namespace ManagerTaskRunner
{
    public partial class ManagerTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// Entry point of a report run. Almost all of its inputs are static fields on
        /// ManagerTaskRunner and MailSuite.Support.Valuestore, so those must be filled in before
        /// the call. Any exception that escapes the nested handlers reaches the outer catch, which
        /// logs it and ends the run for all remaining recipients and tables; the caller is not told
        /// that anything failed.
        /// </summary>
        async STask ManagerReportsMainAsync()
        {
            // These locals carry the current recipient's key, its site or container value and its
            // folder value from the recipient loop into every table call. In the security impact
            // and usage paths the recipient loop never runs, so they are still empty strings when
            // they are passed on.
            string currentUser = string.Empty, currentSite = string.Empty, currentFolder = string.Empty;
            // These three flags gate the General, Email and Quota/ExSettings tables when all
            // mailboxes are processed. The Email and Quota flags are cleared after their first
            // use, so in AllMailboxes mode those tables run for just one recipient in the whole
            // run.
            bool isFinished = false, hasMailbox = false, hasArchive = false;
            string personalurl = string.Empty;
            // Resets the shared cancel flag that the OneDrive user loop checks. A cancel raised by
            // an earlier run therefore does not carry over into this one.
            blnCancel = false;
            // Declared before the try block so that the finally block can reach it and release it
            // even if construction or a later step fails.
            NormeBex.Sample hlpInst = null;
            try
            {
                hlpInst = new NormeBex.Sample();
                // WinForms controls must be changed on the thread that created them. When this
                // runs on a worker thread, Invoke marshals the update to the UI thread and blocks
                // until it has run. The same check-then-Invoke pattern is repeated for every label
                // and progress bar update below.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        lblHeader.Text = "Processing...";
                        // Marquee style shows activity with no known total. It stays until the
                        // recipient count is known and the bar switches to Blocks.
                        pbarExport.Style = ProgressBarStyle.Marquee;
                    }));
                }
                else
                {
                    lblHeader.Text = "Processing...";
                    pbarExport.Style = ProgressBarStyle.Marquee;
                }
                // All three flags copy AllMailboxes once. isFinished is not reassigned later in
                // this method, so inside the AllMailboxes branches its check passes and the
                // General tables run for every recipient.
                isFinished = AllMailboxes;
                hasMailbox = AllMailboxes;
                hasArchive = AllMailboxes;
                // The account name comes from the XML settings. It is stored in a static field so
                // that every helper call below, and the finally block's state, use the same
                // identity.
                ManagerTaskRunner.UserName = XML.UserName;
                // ProfileManager resolves the stored network credential for that account name.
                // Only its Password is used from here on, both as plain text for the helper calls
                // and as a SecureString for the PowerShell credential.
                System.Net.NetworkCredential myCredential = new SPOnlineReporter.ProfileManager().GetNetworkCredential(ManagerTaskRunner.UserName);
                ManagerTaskRunner.Password = myCredential.Password;
                // The same account name and password are copied into Valuestore, which the
                // MailSuite.Support helpers read, so both stores hold the same values for this
                // run.
                MailSuite.Support.Valuestore.UserName = ManagerTaskRunner.UserName;
                MailSuite.Support.Valuestore.Password = ManagerTaskRunner.Password;
                // Captured now because the OneDrive cases later build their root client context
                // from this URL. If it is empty, that context creation is the step that fails,
                // inside the OneDrive try block.
                personalurl = MailSuite.Support.Valuestore.PersonalURL;
                ManagerTaskRunner.Url = "https://outlook.office365.com/powershell-liveid/";
                // Derives the report database name from the tenant name. The same name is then
                // used to open whichever database type is configured.
                string databasename = MailSuite.Support.Common.GetReportDataBaseName(ManagerTaskRunner.TenantName, "");
                // PSCredential needs a SecureString, so the plain password is appended to it one
                // character at a time. An empty password gives an empty SecureString rather than
                // an error at this point.
                System.Security.SecureString secureString = new System.Security.SecureString();
                string plainText = myCredential.Password;
                foreach (char c in plainText)
                {
                    secureString.AppendChar(c);
                }
                PSCredential myPsCredential = new PSCredential(ManagerTaskRunner.UserName, secureString);
                // The connection targets the Exchange Online remote PowerShell endpoint with the
                // Exchange shell schema. It is used only by the non-MFA OpenRunspace call; the MFA
                // path builds its own runspace.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", myPsCredential);
                // OpenSQLConnection fills the SQL Server, OLE DB and SQLite connection fields
                // through out parameters and returns whether it succeeded. When it returns false,
                // the whole collection block is skipped and the method goes straight to finally
                // without any status change on the form.
                if (MailSuite.Support.Common.OpenSQLConnection(ManagerTaskRunner.SqlServerName, ManagerTaskRunner.SqlUserName, ManagerTaskRunner.SqlPassword, ManagerTaskRunner.SqlAuthentication, databasename, out connection, out oledbconn, out sqliteConn, ManagerTaskRunner.DBType, "", accessdblocation))
                {
                    // Two ways to get a runspace. Without MFA a new credential-based runspace is
                    // opened for this run and disposed in finally. With MFA a single runspace is
                    // kept in Valuestore.RegularRunspace and reused across runs.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        // OpenRunspace returns the runspace through its out parameter. The check
                        // below opens it explicitly only when it comes back in the Closed state.
                        MailSuite.Support.Common.OpenRunspace(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, ManagerTaskRunner.Url, out runspaceOffice365, connectionInfo, "");
                        if (runspaceOffice365.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspaceOffice365.Open();
                        }
                    }
                    else
                    {
                        string errorMsg = string.Empty;
                        // No cached MFA runspace exists yet, so ConnectToMFA creates one. It is
                        // stored in Valuestore so that the next run takes the reuse branch instead
                        // of connecting again.
                        if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(
                                ref errorMsg,
                                out runspaceOffice365,
                                "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspaceOffice365;
                        }
                        else
                        {
                            // A cached runspace is reused as long as it is not Closed. A closed
                            // one is replaced by a fresh ConnectToMFA connection, and the cache is
                            // updated so it points at the new runspace.
                            runspaceOffice365 = MailSuite.Support.Valuestore.RegularRunspace;
                            if (runspaceOffice365.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref errorMsg, out runspaceOffice365, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspaceOffice365;
                            }
                        }
                    }
                    // When all mailboxes are requested, the recipient collection is built here
                    // from the runspace. Otherwise RecipientCollection keeps whatever value it
                    // already had before this method ran.
                    if (AllMailboxes)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                this.lblHeader.Text = "Enumerating all recipients...";
                            }));
                        }
                        else
                        {
                            this.lblHeader.Text = "Enumerating all recipients...";
                        }

                        // EnumerateRecipients writes RecipientCollection through an out parameter,
                        // keyed by recipient with a string array per entry. The report category
                        // decides which recipients it gathers. Whether the result is null decides
                        // which of the two main paths below runs.
                        hlpInst.EnumerateRecipients(
                            ManagerTaskRunner.UserName,
                            ManagerTaskRunner.Password,
                            runspaceOffice365,
                            out ManagerTaskRunner.RecipientCollection,
                            ManagerTaskRunner.ReportCategory,
                            dicProxy);
                    }
                    // A non-null collection selects the recipient-based path, or the security
                    // impact path for that category. A null collection falls through to the usage,
                    // license and bulk tables at the end.
                    if (ManagerTaskRunner.RecipientCollection != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                this.pbarExport.Style = ProgressBarStyle.Blocks;
                                this.pbarExport.Value = 0;
                                // The bar is sized to the recipient count. ItemIndex starts at 1
                                // and reaches Count on the last recipient; for 40 recipients the
                                // bar goes 1, 2, up to 40 and never exceeds its Maximum.
                                this.pbarExport.Maximum = ManagerTaskRunner.RecipientCollection.Count;
                                this.lblHeader.Text = "Collecting report data...";
                            }));
                        }
                        else
                        {
                            this.pbarExport.Style = ProgressBarStyle.Blocks;
                            this.pbarExport.Value = 0;
                            this.pbarExport.Maximum = ManagerTaskRunner.RecipientCollection.Count;
                            this.lblHeader.Text = "Collecting report data...";
                        }

                        // One-based position of the recipient currently being processed. It drives
                        // both the label text and the bar value, and it is incremented after all
                        // of that recipient's tables have run.
                        int ItemIndex = 1;

                        string currentObject = string.Empty;
                        // Turns the category into the noun used in progress text. Matching is done
                        // on the lowercased category, so "Groups1" gives "group", "MailItem" gives
                        // "mailbox", and any unmatched category gives "object".
                        // securityimpactreport is mapped to "mailbox" here even though it takes
                        // the separate branch below.
                        if (ManagerTaskRunner.ReportCategory.ToLower() == "mailbox" || ManagerTaskRunner.ReportCategory.ToLower() == "mailitem"
                            || ManagerTaskRunner.ReportCategory.ToLower() == "mailbox1" || ManagerTaskRunner.ReportCategory.ToLower() == "mailitem1" || ManagerTaskRunner.ReportCategory.ToLower() == "securityimpactreport")
                        {
                            currentObject = "mailbox";
                        }
                        else if (ManagerTaskRunner.ReportCategory.ToLower() == "distributiongroup"
                                || ManagerTaskRunner.ReportCategory.ToLower() == "groups1")
                        {
                            currentObject = "group";
                        }
                        else if (ManagerTaskRunner.ReportCategory.ToLower() == "publicfolder"
                                || ManagerTaskRunner.ReportCategory.ToLower() == "publicfolders1")
                        {
                            currentObject = "public folder";
                        }
                        else if (ManagerTaskRunner.ReportCategory.ToLower() == "mailcontact"
                                || ManagerTaskRunner.ReportCategory.ToLower() == "contacts1")
                        {
                            currentObject = "mail contact";
                        }
                        else if (ManagerTaskRunner.ReportCategory.ToLower() == "mailuser"
                                || ManagerTaskRunner.ReportCategory.ToLower() == "users1")
                        {
                            currentObject = "mail user";
                        }
                        else
                        {
                            currentObject = "object";
                        }

                        // A fresh map is created each run and records every recipient reached in
                        // the loop. Each entry holds the folder value, the site value and two
                        // empty strings, and it is filled before the tables for that recipient
                        // run.
                        ManagerTaskRunner.RecipientCollectionCancel = new Dictionary<string, string[]>();

                        // Every category except securityimpactreport is handled recipient by
                        // recipient. The security impact reports instead work over tenant-wide
                        // tables once, in the else branch.
                        if (ManagerTaskRunner.ReportCategory.ToLower() != "securityimpactreport")
                        {

                            // insert data into database here...
                            foreach (KeyValuePair<string, string[]> kvp in ManagerTaskRunner.RecipientCollection)
                            {
                                // After cancellation the loop keeps iterating but skips the
                                // remaining recipients' bodies. ItemIndex and the progress bar
                                // therefore stop at the last recipient that was processed.
                                if (Task_Instance.IsCanceled)
                                {
                                    continue;
                                }
                                var v = kvp.Value;
                                // The key identifies the recipient and is what most helpers
                                // receive as currentUser. The public folder cases replace it with
                                // folder paths later in the same pass.
                                currentUser = kvp.Key;

                                // An empty value array leaves currentSite holding the previous
                                // recipient's value. A non-empty array must have at least four
                                // elements for mailbox1 or three otherwise; a shorter one throws,
                                // and the outer catch then ends the whole run.
                                if (v.Length != 0)
                                {
                                    // This check reads Valuestore.ReportCategory, not
                                    // ManagerTaskRunner.ReportCategory, and compares
                                    // case-sensitively. For mailbox1 the site value comes from
                                    // index 3; every other category takes index 2.
                                    if (MailSuite.Support.Valuestore.ReportCategory == "mailbox1")
                                    {
                                        if (v[3].Contains("DC=") && v[3].Contains("OU="))
                                        {
                                            currentSite = v[3];
                                        }
                                        else
                                        {
                                            currentSite = v[3];
                                        }
                                    }
                                    else
                                        currentSite = v[2];
                                }

                                // The first element of the value array is treated as the folder.
                                // With an empty array the folder becomes an empty string.
                                currentFolder = v.Length != 0 ? v[0] : string.Empty;

                                // Two trailing empty strings keep each entry at four elements,
                                // alongside the folder and site just computed.
                                ManagerTaskRunner.RecipientCollectionCancel.Add(currentUser, new string[] { currentFolder, currentSite, "", "" });

                                if (this.InvokeRequired)
                                {
                                    // Invoke is synchronous, so the lambda reads ItemIndex and the
                                    // recipient count before the loop moves on. The label shows,
                                    // for example, "Processing mailbox: 3 in 40".
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, ItemIndex, ManagerTaskRunner.RecipientCollection.Count);
                                        pbarExport.Value = ItemIndex;
                                    }));
                                }
                                else
                                {
                                    lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, ItemIndex, ManagerTaskRunner.RecipientCollection.Count);
                                    pbarExport.Value = ItemIndex;
                                }

                                // The table list for the report id, category and name is fetched
                                // again for every recipient. Each recipient therefore works
                                // through the same ordered sequence of table cases.
                                List<string> TableNames = GetTableNames(ManagerTaskRunner.ReportId, ManagerTaskRunner.ReportCategory, ManagerTaskRunner.ReportName);
                                foreach (string currentGroup in TableNames)
                                {
                                    // Inside this switch, continue applies to the table foreach,
                                    // not to the recipient loop. It skips just the current table
                                    // for this recipient and moves to the next table name.
                                    switch (currentGroup)
                                    {
                                        #region Mailbox Tables

                                        case "MailboxGeneral":
                                        case "MailUserGeneral":
                                            // In AllMailboxes mode isFinished is true, because it
                                            // was copied from AllMailboxes, so the General data is
                                            // fetched for each recipient. Both branches make the
                                            // same call; AllMailboxes is also passed in so the
                                            // helper knows which mode is active.
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!isFinished)
                                                    continue;
                                                hlpInst.GetMailboxGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            else
                                            {
                                                hlpInst.GetMailboxGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "MailboxEmail":
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                // hasMailbox is shared by the MailboxEmail,
                                                // MailUserEmail, DistributionGroupEmail and
                                                // MailContactEmail cases. In AllMailboxes mode,
                                                // whichever of these runs first clears it, so with
                                                // three recipients only the first recipient's Email
                                                // table is fetched and the rest are skipped.
                                                if (!hasMailbox)
                                                    continue;
                                                hlpInst.GetMailboxEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                hasMailbox = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetMailboxEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "MailboxQuota":
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                // hasArchive is shared with MailUserExSettings in
                                                // the same way. After the first Quota or ExSettings
                                                // call in AllMailboxes mode, later recipients skip
                                                // both tables.
                                                if (!hasArchive)
                                                    continue;
                                                hlpInst.GetMailboxQuota(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                hasArchive = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetMailboxQuota(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "MailboxPermission":
                                            // Permission data is fetched for every recipient
                                            // whatever the AllMailboxes setting, because no flag
                                            // gates this table.
                                            hlpInst.GetMailboxPermission(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        case "MailboxSize":
                                            // Report id MB19 sends the MailboxSize table to the
                                            // exceeding-limits variant; every other report id gets
                                            // the plain size data for the recipient.
                                            if (ManagerTaskRunner.ReportId == "MB19")
                                            {
                                                hlpInst.GetMailboxSizeExceedingLimits(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            else
                                            {
                                                hlpInst.GetMailboxSize(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        // These six item-table names share one awaited call. The
                                        // table name tells GetMailItems which item kind to
                                        // collect, and currentFolder and the
                                        // ItemSearchFilterCollection narrow what is searched.
                                        // Because of the await, the next table does not start
                                        // until this one completes.
                                        case "ReadMailItem":
                                        case "UnreadMailItem":
                                        case "DeletedMailItem":
                                        case "HighMailItem":
                                        case "LowMailItem":
                                        case "JunkMailItem":
                                            await hlpInst.GetMailItems(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentFolder, currentSite, currentUser, ManagerTaskRunner.ReportId, connection, dicProxy, ManagerTaskRunner.ItemSearchFilterCollection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp);
                                            break;
                                        case "InactiveMailboxes":
                                            // Inactive mailbox data is fetched per recipient with
                                            // the same runspace and connection set as the other
                                            // mailbox tables, and no AllMailboxes gating applies.
                                            hlpInst.GetInactiveMailboxes(
                                                ManagerTaskRunner.UserName,
                                                ManagerTaskRunner.Password,
                                                currentGroup,
                                                currentSite,
                                                currentUser,
                                                runspaceOffice365,
                                                connection,
                                                oledbconn,
                                                sqliteConn,
                                                ManagerTaskRunner.DBType,
                                                ManagerTaskRunner.Timestamp,
                                                dicProxy);
                                            break;

                                        #endregion Mailbox Tables

                                        #region Mailbox Folders Tables

                                        case "MailboxFolderSecurity":
                                            // Folder security and folder properties are gathered
                                            // per recipient through the runspace, with no gating
                                            // flags.
                                            hlpInst.GetMailboxFolderSecurity(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        case "MailboxFolderProperties":
                                            hlpInst.GetMailboxFolderProperties(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        case "MailboxFolderAttachment":
                                            // Awaited like the mail item calls, so attachment
                                            // collection for this recipient finishes before the
                                            // next table begins. Unlike the PowerShell-based
                                            // folder cases, it receives currentFolder and no
                                            // runspace.
                                            await hlpInst.GetMailboxFolderAttachments(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, currentFolder, dicProxy, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp);
                                            break;

                                        #endregion Mailbox Folders Tables

                                        #region Mail Users
                                        case "MailUserEmail":
                                            // Mail users follow the same gating as mailboxes. They
                                            // share hasMailbox with the mailbox, group and contact
                                            // Email tables and hasArchive with MailboxQuota.
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!hasMailbox)
                                                    continue;
                                                hlpInst.GetMailUserEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                hasMailbox = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetMailUserEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;
                                        case "MailUserExSettings":
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!hasArchive)
                                                    continue;
                                                hlpInst.GetMailUserExSettings(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    currentGroup,
                                                    currentSite,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    AllMailboxes,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                                hasArchive = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetMailUserExSettings(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    currentGroup,
                                                    currentSite,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    AllMailboxes,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                            }
                                            break;
                                        #endregion

                                        #region Mail Items

                                        case "MailItem":
                                            // Generic mail item table. It uses the same awaited
                                            // GetMailItems call as the specific item cases, and
                                            // the table name is passed on unchanged.
                                            await hlpInst.GetMailItems(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentFolder, currentSite, currentUser, ManagerTaskRunner.ReportId, connection, dicProxy, ManagerTaskRunner.ItemSearchFilterCollection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp);
                                            break;

                                        case "MailItemSummary":
                                            // Item count summary for the recipient's folder. The
                                            // argument order differs from GetMailItems: sqliteConn
                                            // comes before dicProxy here.
                                            await hlpInst.GetMailItemsCountSummary(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentFolder, currentSite, currentUser, ManagerTaskRunner.ReportId, connection, sqliteConn, dicProxy, ManagerTaskRunner.ItemSearchFilterCollection, oledbconn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp);
                                            break;

                                        #endregion Mail Items

                                        #region Distribution Groups

                                        case "DistributionGroupGeneral":
                                            // Distribution groups use the same General/Email
                                            // gating as mailboxes. The extra empty-string argument
                                            // is passed as-is to both group helpers.
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!isFinished)
                                                    continue;
                                                hlpInst.GetDistributionGroupGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, "", runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            else
                                            {
                                                hlpInst.GetDistributionGroupGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, "", runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "DistributionGroupEmail":
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!hasMailbox)
                                                    continue;
                                                hlpInst.GetDistributionGroupEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, "", runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                hasMailbox = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetDistributionGroupEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, "", runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "DistributionGroupMember":
                                            // Membership is fetched for each group with no gating
                                            // flag, so every group in the collection gets a member
                                            // table.
                                            hlpInst.GetDistributionGroupMember(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, "", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        #endregion Distribution Groups

                                        #region Mail Contact

                                        case "MailContactGeneral":
                                            // Mail contacts reuse the isFinished and hasMailbox
                                            // gates, so in AllMailboxes mode the contact Email
                                            // table also depends on hasMailbox not having been
                                            // cleared by an earlier Email table.
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!isFinished)
                                                    continue;
                                                hlpInst.GetMailContactGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            else
                                            {
                                                hlpInst.GetMailContactGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        case "MailContactEmail":
                                            if (ManagerTaskRunner.AllMailboxes)
                                            {
                                                if (!hasMailbox)
                                                    continue;
                                                hlpInst.GetMailContactEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                hasMailbox = false;
                                            }
                                            else
                                            {
                                                hlpInst.GetMailContactEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, AllMailboxes, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            }
                                            break;

                                        #endregion Mail Contact

                                        #region Public Folders

                                        case "PublicFolderGeneral":
                                            // General and email data for public folders are
                                            // fetched directly with the recipient key. The Size
                                            // and Permission cases below first resolve the key to
                                            // folder paths.
                                            hlpInst.GetPublicFolderGeneral(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        case "PublicFolderEmail":
                                            hlpInst.GetPublicFolderEmail(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        // The size helpers need folder paths rather than folder
                                        // names. This case makes sure the PublicFoldersPath table
                                        // exists in the report database, looks up every path
                                        // stored for the current folder name, and calls the size
                                        // helper once per path. Errors in any of the three
                                        // database branches are logged and the next table
                                        // continues.
                                        case "PublicFolderSize":
                                            try
                                            {
                                                // This probe only checks whether PublicFoldersPath
                                                // has any rows at all. If it is empty,
                                                // GetPublicFoldersPath runs against the runspace
                                                // first, so the lookup by name below has data to
                                                // query.
                                                string publicfolderstr = "select [Folder Name] from PublicFoldersPath ";
                                                // The same lookup is written three times, one per
                                                // database type: Access through OLE DB, SQL Server
                                                // through SqlClient, and any other DBType through
                                                // SQLite.
                                                if (ManagerTaskRunner.DBType == (int)ManagerTaskRunner.DatabaseTypes.MSAccess)
                                                {
                                                    if (MailSuite.Support.Common.OpenoleDataTableWithQuery(publicfolderstr, oledbconn, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }

                                                    // Single quotes in the folder name are doubled
                                                    // before it is placed in the SQL literal. A folder
                                                    // named O'Neil becomes O''Neil, and the query
                                                    // matches the stored name exactly.
                                                    DataTable folderPaths = MailSuite.Support.Common.OpenoleDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", oledbconn, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();

                                                            // currentUser is replaced with the path before the
                                                            // helper call, so the size helper receives the
                                                            // folder path. A name with two stored paths produces
                                                            // two helper calls.
                                                            currentUser = publicspath;
                                                            // Report id PF11 collects empty folders instead of
                                                            // folder sizes for each resolved path.
                                                            if (ManagerTaskRunner.ReportId == "PF11")
                                                            {
                                                                hlpInst.GetEmptyPublicFolder(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                            else
                                                            {
                                                                hlpInst.GetPublicFolderSize(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (ManagerTaskRunner.DBType == (int)ManagerTaskRunner.DatabaseTypes.MSSQLServer)
                                                {
                                                    // SQL Server variant of the same probe, populate and
                                                    // look-up sequence, run on the SqlClient connection.
                                                    if (MailSuite.Support.Common.OpenDataTableWithQuery(publicfolderstr, connection, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }

                                                    DataTable folderPaths = MailSuite.Support.Common.OpenDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", connection, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();

                                                            currentUser = publicspath;
                                                            if (ManagerTaskRunner.ReportId == "PF11")
                                                            {
                                                                hlpInst.GetEmptyPublicFolder(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                            else
                                                            {
                                                                hlpInst.GetPublicFolderSize(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Fallback branch for any other database type, which
                                                    // uses the SQLite connection for the same sequence.
                                                    if (MailSuite.Support.Common.OpenLiteDataTableWithQuery(publicfolderstr, sqliteConn, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }
                                                    DataTable folderPaths = MailSuite.Support.Common.OpenLiteDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", sqliteConn, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();

                                                            currentUser = publicspath;
                                                            if (ManagerTaskRunner.ReportId == "PF11")
                                                            {
                                                                hlpInst.GetEmptyPublicFolder(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                            else
                                                            {
                                                                hlpInst.GetPublicFolderSize(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception exp)
                                            {
                                                // The failure is logged and the switch breaks
                                                // normally, so one failing path lookup does not stop
                                                // the rest of this recipient's tables.
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo()-PFPermission", exp.Message);
                                            }

                                            break;

                                        case "PublicFolderQuota":
                                            // Quota data uses the recipient key directly, with no
                                            // path resolution.
                                            hlpInst.GetPublicFolderQuota(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                            break;

                                        case "PublicFolderPermission":
                                            // Permissions are resolved the same way as sizes:
                                            // populate PublicFoldersPath if it has no rows, look
                                            // up the paths for the folder name, then call the
                                            // permission helper once per path. There is no
                                            // report-id variant here.
                                            try
                                            {
                                                string publicfolderstr = "select [Folder Name] from PublicFoldersPath ";
                                                if (ManagerTaskRunner.DBType == (int)ManagerTaskRunner.DatabaseTypes.MSAccess)
                                                {
                                                    if (MailSuite.Support.Common.OpenoleDataTableWithQuery(publicfolderstr, oledbconn, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }

                                                    DataTable folderPaths = MailSuite.Support.Common.OpenoleDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", oledbconn, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();
                                                            currentUser = publicspath;
                                                            // currentUser again takes each path in turn, so the
                                                            // permission helper is called with the path, not the
                                                            // name.
                                                            hlpInst.GetPublicFolderPermission(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                        }
                                                    }
                                                }
                                                else if (ManagerTaskRunner.DBType == (int)ManagerTaskRunner.DatabaseTypes.MSSQLServer)
                                                {
                                                    if (MailSuite.Support.Common.OpenDataTableWithQuery(publicfolderstr, connection, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }

                                                    DataTable folderPaths = MailSuite.Support.Common.OpenDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", connection, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();

                                                            currentUser = publicspath;
                                                            hlpInst.GetPublicFolderPermission(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (MailSuite.Support.Common.OpenLiteDataTableWithQuery(publicfolderstr, sqliteConn, "").Rows.Count == 0)
                                                    {
                                                        hlpInst.GetPublicFoldersPath(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, "PublicFoldersPath", runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, dicProxy);
                                                    }
                                                    DataTable folderPaths = MailSuite.Support.Common.OpenLiteDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + currentUser.Replace("'", "''") + "'", sqliteConn, "GetAllRecipientsInfo()");

                                                    if (folderPaths.Rows.Count > 0)
                                                    {
                                                        for (int j = 0; j < folderPaths.Rows.Count; j++)
                                                        {
                                                            string publicspath = folderPaths.Rows[j]["Folder Path"].ToString();

                                                            currentUser = publicspath;
                                                            hlpInst.GetPublicFolderPermission(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, currentGroup, currentSite, currentUser, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                                        }
                                                    }
                                                }

                                            }
                                            catch (Exception exp)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo()-PFPermission", exp.Message);
                                            }

                                            break;
                                            #endregion Public Folders
                                    }
                                }
                                // Advanced only after all of the recipient's tables have run, so
                                // the label and bar report completed recipients plus one.
                                ItemIndex++;
                            }
                        }
                        else
                        {
                            // This inner check repeats the condition of the enclosing else branch,
                            // so the block always runs whenever this path is taken.
                            if (ManagerTaskRunner.ReportCategory.ToLower() == "securityimpactreport")
                            {

                                // The table list is fetched once for the whole security report.
                                // iCount follows the one-based position in that list for the
                                // progress bar.
                                List<string> TableNames = GetTableNames(ManagerTaskRunner.ReportId, ManagerTaskRunner.ReportCategory, ManagerTaskRunner.ReportName);
                                int iCount = 1;

                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(() =>
                                    {
                                        pbarExport.Style = ProgressBarStyle.Blocks;
                                    }));
                                }
                                // Lookups shared by the mailbox-access cases below. userDetails
                                // maps a user principal name to display name, identity, creation
                                // time and change time; distributionGroups maps a group email
                                // address to its display name. Reports that do not fill them pass
                                // them on empty.
                                Dictionary<string, string[]> userDetails = new Dictionary<string, string[]>();
                                Dictionary<string, string[]> distributionGroups = new Dictionary<string, string[]>();
                                //to get the recipientcollection for logging Securityimpactreport
                                if (ManagerTaskRunner.ReportName == "Security Impact Report for Users" || ManagerTaskRunner.ReportName == "Non-Owner Mailbox Access"
                                    || ManagerTaskRunner.ReportName == "Shared Mailbox Access")
                                {
                                    // Get-User with unlimited result size lists every user through
                                    // the runspace. It runs only for the three report names that
                                    // use user details.
                                    Command getUserCommand = new Command("Get-User");
                                    getUserCommand.Parameters.Add("-ResultSize", "unlimited");
                                    Pipeline userPipeline = runspaceOffice365.CreatePipeline();
                                    userPipeline.Commands.Add(getUserCommand);
                                    try
                                    {
                                        foreach (PSObject userObject in userPipeline.Invoke())
                                        {
                                            try
                                            {
                                                // A missing property makes Value null, so ToString
                                                // throws. Adding a principal name that is already
                                                // present throws as well. Either way the inner catch
                                                // logs it and skips just that user.
                                                string displayName = userObject.Properties["DisplayName"].Value.ToString();
                                                string userPrincipalName = userObject.Properties["UserPrincipalName"].Value.ToString();
                                                string identity = userObject.Properties["Identity"].Value.ToString();
                                                string whenCreated = userObject.Properties["WhenCreated"].Value.ToString();
                                                string whenChanged = userObject.Properties["WhenChanged"].Value.ToString();
                                                userDetails.Add(userPrincipalName, new string[] { displayName, identity, whenCreated, whenChanged });
                                            }
                                            catch (Exception exp1)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "getallrecipientsinfo", exp1.Message);
                                            }
                                        }
                                    }
                                    catch (Exception exp1)
                                    {
                                        // A failure of the pipeline itself is logged, and the
                                        // report continues with whatever users were added before
                                        // it failed.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "getallrecipientsinfo", exp1.Message);
                                    }
                                    //to get the distribution group list
                                    if (ManagerTaskRunner.ReportName == "Non-Owner Mailbox Access" || ManagerTaskRunner.ReportName == "Shared Mailbox Access")
                                    {
                                        // Group lookups are needed only by the non-owner and
                                        // shared mailbox access reports, so Get-DistributionGroup
                                        // runs only for those two report names.
                                        Command getGroupCommand = new Command("Get-DistributionGroup");
                                        getGroupCommand.Parameters.Add("-ResultSize", "unlimited");
                                        Pipeline groupPipeline = runspaceOffice365.CreatePipeline();
                                        groupPipeline.Commands.Add(getGroupCommand);
                                        try
                                        {
                                            foreach (PSObject groupObject in groupPipeline.Invoke())
                                            {
                                                try
                                                {
                                                    string displayName = groupObject.Properties["DisplayName"].Value.ToString();
                                                    string emailAddress = groupObject.Properties["WindowsEmailAddress"].Value.ToString();

                                                    // Groups are keyed by WindowsEmailAddress. Entries
                                                    // whose address is missing or already present are
                                                    // logged and skipped by the inner catch.
                                                    distributionGroups.Add(emailAddress, new string[] { displayName });
                                                }
                                                catch (Exception exp1)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "getallrecipientsinfo", exp1.Message);
                                                }
                                            }
                                        }
                                        catch (Exception exp1)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "getallrecipientsinfo", exp1.Message);
                                        }
                                    }
                                }
                                // These report names add CommonGridForSecurityReport as a final
                                // table and size the bar to the table count. For example, three
                                // tables plus the common grid give a Maximum of 4, and iCount runs
                                // from 1 to 4.
                                if (ManagerTaskRunner.ReportName == "Security Impact Report for Users" || ManagerTaskRunner.ReportName == "OneDrive User Permissions"
                                    || ManagerTaskRunner.ReportName == "OneDrive Non-Owner Permissions" || ManagerTaskRunner.ReportName == "Site Collection Administrator Access"
                                    || ManagerTaskRunner.ReportName == "OneDrive Permissions")
                                {
                                    TableNames.Add("CommonGridForSecurityReport");
                                    if (InvokeRequired)
                                    {
                                        Invoke(new MethodInvoker(() =>
                                        {
                                            pbarExport.Value = 0;
                                            pbarExport.Maximum = TableNames.Count;
                                        }));
                                    }
                                    else
                                    {
                                        pbarExport.Value = 0;
                                        pbarExport.Maximum = TableNames.Count;
                                    }
                                }

                                // GetSessionIndex is called with each table name before its case
                                // is dispatched. sessionIndexed is not changed inside this loop,
                                // so the check passes for every table.
                                bool sessionIndexed = false;
                                foreach (string tableName in TableNames)
                                {
                                    if (!sessionIndexed)
                                    {
                                        NormeBex.Sample.GetSessionIndex(tableName, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType);
                                    }
                                    switch (tableName)
                                    {
                                        #region Manager Groups Membership

                                        // Each security case first shows its step name and sets
                                        // the bar to iCount, then calls the matching helper.
                                        // currentSite and currentUser are still the empty strings
                                        // they were initialised with, because the recipient loop
                                        // did not run on this path.
                                        case "ManagerGroupSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Group Membership' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Group Membership' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                hlpInst.GetGroupMemberUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentSite,
                                                    currentUser,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                                break;
                                            }
                                        #endregion Manager Groups Membership

                                        #region Manager Distribution Groups Membership

                                        case "ManagerDistGroupSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Distribution Group Membership' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Distribution Group Membership' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                // Distribution group membership receives the
                                                // runspace; group and admin-role membership are
                                                // fetched without it.
                                                hlpInst.GetDistGroupMemberUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentSite,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                                break;
                                            }
                                        #endregion Manager Distribution Groups Membership

                                        #region Manager Admin Groups Membership

                                        case "ManagerAdminSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Administration Roles' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Administration Roles' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                hlpInst.GetAdminRoleUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentSite,
                                                    currentUser,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                                break;
                                            }
                                        #endregion Manager Admin Groups Membership

                                        #region Manager Other Mailbox Access

                                        // The other-mailbox and shared-mailbox access helpers
                                        // receive currentFolder and the userDetails lookup that
                                        // Get-User built above. For report names that did not run
                                        // Get-User, that lookup is empty.
                                        case "ManagerMBSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Other UserMailbox' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Other UserMailbox' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                hlpInst.GetOtherMailboxAccessUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentFolder,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy,
                                                    userDetails);
                                                break;
                                            }
                                        #endregion Manager Other Mailbox Access

                                        #region Manager Shares Mailbox Access

                                        case "ManagerSharesMBSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Shared Mailbox' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Shared Mailbox' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                hlpInst.GetSharedMailboxUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentFolder,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy,
                                                    userDetails);
                                                break;
                                            }
                                        #endregion Manager Shares Mailbox Access

                                        #region Manager PubFolder Security
                                        case "ManagerPubFoldSecurityReport":
                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'Public Folders' Information...";
                                                        pbarExport.Value = iCount;
                                                    }));
                                                }
                                                else
                                                {
                                                    lblHeader.Text = "Retrieving 'Public Folders' Information...";
                                                    pbarExport.Value = iCount;
                                                }
                                                hlpInst.GetPublicFolderMailboxUserReport(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    tableName,
                                                    currentFolder,
                                                    currentUser,
                                                    runspaceOffice365,
                                                    connection,
                                                    oledbconn,
                                                    sqliteConn,
                                                    ManagerTaskRunner.DBType,
                                                    ManagerTaskRunner.Timestamp,
                                                    dicProxy);
                                                break;
                                            }
                                        #endregion Manager PubFolder Security

                                        #region Manager License Security
                                        // The license table needs the full user list. GetAllUsers
                                        // returns Microsoft Graph users, and the helper is skipped
                                        // when the list is null or empty. Failures in the list
                                        // call and in the label update are each logged and do not
                                        // stop the next table.
                                        case "ManagerLicenseSecurityReport":
                                            {
                                                try
                                                {
                                                    if (InvokeRequired)
                                                    {
                                                        Invoke(new MethodInvoker(() =>
                                                        {
                                                            lblHeader.Text = "Retrieving 'License' Information...";
                                                            pbarExport.Value = iCount;
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        lblHeader.Text = "Retrieving 'License' Information...";
                                                        pbarExport.Value = iCount;
                                                    }

                                                    try
                                                    {
                                                        List<Microsoft.Graph.User> allRecipients = GetAllUsers();

                                                        if (allRecipients != null && allRecipients.Count > 0)
                                                        {
                                                            hlpInst.GetLicenseInfoManagerUsersReport(
                                                            ManagerTaskRunner.UserName,
                                                            ManagerTaskRunner.Password,
                                                            tableName,
                                                            connection,
                                                            oledbconn,
                                                            sqliteConn,
                                                            ManagerTaskRunner.DBType,
                                                            ManagerTaskRunner.Timestamp,
                                                            dicProxy,
                                                            allRecipients);
                                                        }
                                                    }
                                                    catch (Exception exp)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo", exp.Message);
                                                    }
                                                }
                                                catch (Exception exp)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo", exp.Message);
                                                }
                                                break;
                                            }
                                        #endregion Manager License Security
                                        #region Manager OneDrive Report

                                        // All three OneDrive and site-admin table names share this
                                        // block. The report name, not the table name, decides
                                        // which helper runs for each user.
                                        case "ManagerOneDriveSecurityReport":

                                        case "SiteCollectionAdminReport":

                                        case "SiteODPermissionsReport":

                                            {
                                                if (InvokeRequired)
                                                {
                                                    Invoke(new MethodInvoker(() =>
                                                    {
                                                        lblHeader.Text = "Retrieving 'OneDrive File' Information...";
                                                    }));
                                                }

                                                // Counts the users who pass the report filter,
                                                // starting at 1. It becomes the bar value and the
                                                // label count.
                                                int mailboxcount = 1;

                                                try
                                                {
                                                    new SPOnlineReporter.DatabaseSettings();
                                                    ClientContext parentContext = null;
                                                    if (InvokeRequired)
                                                    {
                                                        // The delegate is marked async but contains no
                                                        // await. Its body therefore runs to completion
                                                        // inside Invoke, and parentContext is set before
                                                        // Invoke returns. On the UI thread the context is
                                                        // created directly.
                                                        Invoke(new MethodInvoker(async () =>
                                                        {
                                                            parentContext = SharePointHelper.GetOnedriveClientContext(personalurl, ManagerTaskRunner.UserName);
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        parentContext = SharePointHelper.GetOnedriveClientContext(personalurl, ManagerTaskRunner.UserName);
                                                    }

                                                    // Loads every site user of the root personal site in
                                                    // one query. That user list is what the loop walks,
                                                    // so OneDrive coverage is limited to users known to
                                                    // this site.
                                                    UserCollection allSiteUsers = parentContext.Web.SiteUsers;
                                                    parentContext.Load(allSiteUsers);

                                                    MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, "ManagerTaskRunner-GetAllrecipientsinfo");

                                                    int TotalCount = 0;


                                                    // For OneDrive User Permissions the total is the
                                                    // site-user count. For the other reports it is the
                                                    // size of Valuestore.RecipientCollection, because
                                                    // only users whose email is a key there are
                                                    // processed.
                                                    if (ManagerTaskRunner.ReportName == "OneDrive User Permissions")
                                                    {
                                                        TotalCount = allSiteUsers.Count;
                                                    }
                                                    else
                                                        TotalCount = MailSuite.Support.Valuestore.RecipientCollection.Count;
                                                    if (InvokeRequired)
                                                    {
                                                        Invoke(new MethodInvoker(() =>
                                                        {
                                                            pbarExport.Value = 0;
                                                            pbarExport.Maximum = TotalCount;
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        pbarExport.Value = 0;
                                                        pbarExport.Maximum = TotalCount;
                                                    }

                                                    // Fixed settings passed to every
                                                    // ManagerOneDriveUserReport call: all locations, the
                                                    // Documents list's default view page, folders
                                                    // included, and no starting folder.
                                                    SPOnlineReporter.MainWindow.ReportScope scope = SPOnlineReporter.MainWindow.ReportScope.AllLocations;

                                                    string fileName = "Documents/Forms/All.aspx";
                                                    bool bFolders = true;
                                                    object folder = null;

                                                    if (allSiteUsers != null && allSiteUsers.Count > 0)
                                                    {
                                                        foreach (Microsoft.SharePoint.Client.User user in allSiteUsers)
                                                        {
                                                            try
                                                            {
                                                                // When the shared cancel flag is set, the remaining
                                                                // users are skipped and their progress is not
                                                                // counted.
                                                                if (blnCancel)
                                                                    continue;

                                                                string reportusername = user.Title;
                                                                string reportuseremail = user.Email;
                                                                string userloginname1 = string.Empty;
                                                                try
                                                                {
                                                                    // If the user has no login name, a claims-style
                                                                    // login is built from the email with the membership
                                                                    // prefix, so the profile lookup below still has an
                                                                    // account name. The built value is also logged.
                                                                    if (string.IsNullOrEmpty(user.LoginName))
                                                                    {
                                                                        userloginname1 = string.Format("i:0#.f|membership|{0}", reportuseremail);
                                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetPersonalSiteUrlForUsers - login framed", userloginname1);
                                                                    }
                                                                    else
                                                                    {
                                                                        userloginname1 = user.LoginName;
                                                                    }
                                                                }
                                                                catch (Exception exp)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetPersonalSiteUrlForUsers - login framed", exp.Message);
                                                                }

                                                                // OneDrive User Permissions processes every site
                                                                // user. The other three reports process only users
                                                                // whose email is a key of
                                                                // Valuestore.RecipientCollection. A
                                                                // SharedMailboxAccessReport_1 or
                                                                // NonOwnerMailboxAccessReport_1 table that runs
                                                                // earlier in the same table list replaces that
                                                                // collection, which changes who matches here.
                                                                if (ManagerTaskRunner.ReportName == "OneDrive User Permissions" || ((ManagerTaskRunner.ReportName == "OneDrive Non-Owner Permissions"
                                                                    || ManagerTaskRunner.ReportName == "Site Collection Administrator Access" || ManagerTaskRunner.ReportName == "OneDrive Permissions")
                                                                    && MailSuite.Support.Valuestore.RecipientCollection.Keys.Contains(reportuseremail)))
                                                                {
                                                                    if (this.InvokeRequired)
                                                                    {
                                                                        this.Invoke(new MethodInvoker(delegate
                                                                        {
                                                                            lblHeader.Text = string.Format("Processing {0}: {1} in {2}", "User", mailboxcount, TotalCount);
                                                                            pbarExport.Value = mailboxcount;
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        lblHeader.Text = string.Format("Processing {0}: {1} in {2}", "User", mailboxcount, TotalCount);
                                                                        pbarExport.Value = mailboxcount;
                                                                    }
                                                                    // Only principals whose type is User get a OneDrive
                                                                    // lookup. Groups that pass the filter still advance
                                                                    // mailboxcount without any report call.
                                                                    if (user.PrincipalType.ToString().ToLower() == "user")
                                                                    {
                                                                        // PeopleManager loads just the email, display name
                                                                        // and personal URL from the user's profile through
                                                                        // the root context, and the query runs with the
                                                                        // incremental retry helper.
                                                                        PersonProperties personProperties = new PeopleManager(parentContext).GetPropertiesFor(userloginname1);
                                                                        parentContext.Load(personProperties, p => p.Email, p => p.DisplayName, p => p.PersonalUrl);
                                                                        MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, "ManagerTaskRunner-GetAllrecipientsinfo");

                                                                        string usersiteurl = personProperties.PersonalUrl;

                                                                        // A missing personal URL, or one that points to a
                                                                        // person.aspx profile page instead of a personal
                                                                        // site, skips the user with no report rows.
                                                                        if (!string.IsNullOrEmpty(usersiteurl) && !usersiteurl.ToLower().Contains("person.aspx"))
                                                                        {

                                                                            ClientContext context = null;
                                                                            // bisadmin stays false if creating the context or
                                                                            // checking the admin flag fails. In that case the
                                                                            // account is granted admin below as if it had not
                                                                            // been admin.
                                                                            bool bisadmin = false;
                                                                            try
                                                                            {
                                                                                if (this.InvokeRequired)
                                                                                {
                                                                                    this.Invoke(new MethodInvoker(async delegate
                                                                                    {
                                                                                        context = SharePointHelper.GetOnedriveClientContext(usersiteurl, ManagerTaskRunner.UserName);
                                                                                    }));
                                                                                }
                                                                                else
                                                                                {
                                                                                    context = SharePointHelper.GetOnedriveClientContext(usersiteurl, ManagerTaskRunner.UserName);
                                                                                }
                                                                                // EnsureUser resolves the running account on the
                                                                                // user's personal site so that its IsSiteAdmin flag
                                                                                // can be read before anything else happens on that
                                                                                // site.
                                                                                Microsoft.SharePoint.Client.User targetUser = context.Web.EnsureUser(ManagerTaskRunner.UserName);
                                                                                context.Load(targetUser);
                                                                                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "ManagerTaskRunner-GetAllrecipientsinfo1");

                                                                                if (targetUser.IsSiteAdmin)
                                                                                {
                                                                                    bisadmin = true;
                                                                                }
                                                                                else
                                                                                {
                                                                                    bisadmin = false;
                                                                                }

                                                                            }
                                                                            catch (Exception exp)
                                                                            {
                                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo() - OneDrive", exp.Message);
                                                                            }
                                                                            // The running account is made site admin of the
                                                                            // personal site before it is read, because the
                                                                            // report helpers need admin rights there.
                                                                            if (!bisadmin)
                                                                            {
                                                                                SetPersonalSiteAdmin(usersiteurl, true, ManagerTaskRunner.UserName, parentContext);
                                                                            }

                                                                            // User-permission reports go through
                                                                            // ManagerOneDriveUserReport with the fixed scope
                                                                            // settings and the Onedrivefiles setting. The
                                                                            // admin-access reports go through
                                                                            // ManagerOneDriveAdminPermissionsReport, which also
                                                                            // receives bisadmin and the report name.
                                                                            if (ManagerTaskRunner.ReportName == "OneDrive User Permissions" || ManagerTaskRunner.ReportName == "OneDrive Non-Owner Permissions")
                                                                            {
                                                                                hlpInst.ManagerOneDriveUserReport(
                                                                                    context,
                                                                                    folder,
                                                                                    scope,
                                                                                    fileName,
                                                                                    bFolders,
                                                                                    tableName,
                                                                                    reportuseremail,
                                                                                    connection,
                                                                                    oledbconn,
                                                                                    sqliteConn,
                                                                                    ManagerTaskRunner.DBType,
                                                                                    MailSuite.Support.Valuestore.Onedrivefiles,
                                                                                    reportusername);
                                                                            }
                                                                            else if (ManagerTaskRunner.ReportName == "Site Collection Administrator Access" || ManagerTaskRunner.ReportName == "OneDrive Permissions")
                                                                            {
                                                                                hlpInst.ManagerOneDriveAdminPermissionsReport(
                                                                                    context,
                                                                                    tableName,
                                                                                    connection,
                                                                                    oledbconn,
                                                                                    sqliteConn,
                                                                                    ManagerTaskRunner.DBType,
                                                                                    reportusername,
                                                                                    reportuseremail,
                                                                                    usersiteurl,
                                                                                    bisadmin,
                                                                                    ManagerTaskRunner.UserName,
                                                                                    ManagerTaskRunner.ReportName);
                                                                            }
                                                                            // Admin rights granted above are removed again,
                                                                            // unless the account was already admin or the user's
                                                                            // login contains the account name. For example, if
                                                                            // the account was not admin on another person's
                                                                            // site, it is granted, the report runs, and the
                                                                            // grant is then revoked. On the account's own site
                                                                            // no revoke happens.
                                                                            if (!userloginname1.ToLower().Contains(ManagerTaskRunner.UserName.ToLower()) && !bisadmin)
                                                                            {
                                                                                SetPersonalSiteAdmin(usersiteurl, false, ManagerTaskRunner.UserName, parentContext);
                                                                            }

                                                                        }

                                                                    }
                                                                    // Counted for every user who passed the filter,
                                                                    // including non-User principals and users skipped
                                                                    // for lacking a personal URL, so the label tracks
                                                                    // filtered users rather than completed reports.
                                                                    mailboxcount++;
                                                                }
                                                            }

                                                            catch (Exception exp)
                                                            {
                                                                // A failure for one user is logged and the loop goes
                                                                // on to the next site user. A failure in the shared
                                                                // setup is caught by the outer handler and ends this
                                                                // case.
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo() - OneDrive", exp.Message);
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception exp)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo() - OneDrive", exp.Message);
                                                }
                                                break;
                                            }
                                        #endregion


                                        case "NonOwnerMailboxAccessReport_1":
                                            {
                                                if (ManagerTaskRunner.RecipientCollection == null)
                                                    break;
                                                int mailcount = 1;
                                                // ConnecttoServerPS returns the PowerShell objects
                                                // that this case walks. Each object is passed whole
                                                // to NonOwnerMailboxAccessReport along with the user
                                                // and group lookups.
                                                Collection<PSObject> results1 = hlpInst.ConnecttoServerPS(
                                                    ManagerTaskRunner.UserName,
                                                    ManagerTaskRunner.Password,
                                                    1,
                                                    "",
                                                    "",
                                                    runspaceOffice365,
                                                    dicProxy);

                                                if (this.InvokeRequired)
                                                {
                                                    this.Invoke(new MethodInvoker(delegate
                                                    {
                                                        pbarExport.Value = 0;
                                                    }));
                                                }
                                                // Valuestore.RecipientCollection is replaced by a
                                                // map built from these results, keyed by primary
                                                // SMTP address with display name, distinguished
                                                // name, alias and identity. Objects that fail to add
                                                // are skipped silently but are still reported.
                                                MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                                                foreach (PSObject resultObj2 in results1)
                                                {
                                                    try
                                                    {
                                                        MailSuite.Support.Valuestore.RecipientCollection.Add(((resultObj2.Properties["primarysmtpaddress"].Value).ToString()),
                                                                                                new string[] { ((resultObj2.Properties["DisplayName"].Value).ToString()),
                                                                                                ((resultObj2.Properties["DistinguishedName"].Value).ToString()),
                                                                                                ((resultObj2.Properties["Alias"].Value).ToString()), ((resultObj2.Properties["Identity"].Value).ToString()) });
                                                    }
                                                    catch (Exception exp)
                                                    {

                                                    }
                                                    if (this.InvokeRequired)
                                                    {
                                                        this.Invoke(new MethodInvoker(() =>
                                                        {
                                                            lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailcount, ManagerTaskRunner.RecipientCollection.Count);
                                                            // The bar's Maximum was set earlier from a different
                                                            // count. Math.Min keeps Value within range, because
                                                            // a ProgressBar throws when Value exceeds Maximum;
                                                            // with Maximum 4 and mailcount 10 the bar shows 4.
                                                            // The label divides by
                                                            // ManagerTaskRunner.RecipientCollection.Count, not
                                                            // by the number of results.
                                                            pbarExport.Value = Math.Min(mailcount, pbarExport.Maximum);
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailcount, ManagerTaskRunner.RecipientCollection.Count);
                                                        pbarExport.Value = Math.Min(mailcount, pbarExport.Maximum);
                                                    }
                                                    hlpInst.NonOwnerMailboxAccessReport(
                                                        ManagerTaskRunner.UserName,
                                                        ManagerTaskRunner.Password,
                                                        tableName,
                                                        runspaceOffice365,
                                                        connection,
                                                        oledbconn,
                                                        sqliteConn,
                                                        ManagerTaskRunner.DBType,
                                                        ManagerTaskRunner.Timestamp,
                                                        dicProxy,
                                                        resultObj2,
                                                        userDetails,
                                                        distributionGroups);
                                                    mailcount++;
                                                }
                                                break;
                                            }
                                        case "SharedMailboxAccessReport_1":
                                            {
                                                int sharedcount = 1;
                                                Collection<PSObject> AllSharedMailboxresults = null;
                                                // Get-Mailbox filtered to SharedMailbox with
                                                // unlimited results lists the shared mailboxes. The
                                                // bar Maximum is set to that count, so sharedcount
                                                // from 1 to Count stays in range.
                                                Command command1 = new Command("Get-Mailbox");
                                                command1.Parameters.Add("RecipientTypeDetails", "SharedMailbox");
                                                command1.Parameters.Add("ResultSize", "Unlimited");
                                                Pipeline pipeline = runspaceOffice365.CreatePipeline();
                                                pipeline.Commands.Add(command1);
                                                AllSharedMailboxresults = pipeline.Invoke();
                                                if (this.InvokeRequired)
                                                {
                                                    this.Invoke(new MethodInvoker(() =>
                                                    {
                                                        pbarExport.Value = 0;
                                                        pbarExport.Maximum = AllSharedMailboxresults.Count;
                                                    }));
                                                }
                                                // Valuestore.RecipientCollection is rebuilt from the
                                                // shared mailboxes in the same shape as in the
                                                // non-owner case. Any later OneDrive table in this
                                                // run matches users against it.
                                                MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                                                if (AllSharedMailboxresults != null && AllSharedMailboxresults.Count > 0)
                                                {
                                                    foreach (PSObject resultObj2 in AllSharedMailboxresults)
                                                    {

                                                        try
                                                        {
                                                            MailSuite.Support.Valuestore.RecipientCollection.Add(((resultObj2.Properties["primarysmtpaddress"].Value).ToString()),
                                                                                                    new string[] { ((resultObj2.Properties["DisplayName"].Value).ToString()),
                                                                                                ((resultObj2.Properties["DistinguishedName"].Value).ToString()),
                                                                                                ((resultObj2.Properties["Alias"].Value).ToString()), ((resultObj2.Properties["Identity"].Value).ToString()) });
                                                        }
                                                        catch (Exception exp)
                                                        {

                                                        }

                                                        string sharedDisplayName = ((resultObj2.Properties["DisplayName"].Value).ToString());

                                                        if (this.InvokeRequired)
                                                        {
                                                            this.Invoke(new MethodInvoker(() =>
                                                            {
                                                                lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, sharedcount, AllSharedMailboxresults.Count);
                                                                pbarExport.Value = sharedcount;
                                                            }));
                                                        }
                                                        else
                                                        {
                                                            lblHeader.Text = string.Format("Processing {0}: {1} in {2}", currentObject, sharedcount, AllSharedMailboxresults.Count);
                                                            pbarExport.Value = sharedcount;
                                                        }
                                                        // Each shared mailbox object goes to the helper with
                                                        // the user and distribution group lookups. Objects
                                                        // that failed to enter the recipient map are still
                                                        // reported.
                                                        hlpInst.SharedMailboxAccessReport(ManagerTaskRunner.UserName,
                                                            ManagerTaskRunner.Password,
                                                            tableName,
                                                            runspaceOffice365,
                                                            connection,
                                                            oledbconn,
                                                            sqliteConn,
                                                            ManagerTaskRunner.DBType,
                                                            ManagerTaskRunner.Timestamp,
                                                            dicProxy,
                                                            resultObj2,
                                                            userDetails,
                                                            distributionGroups);
                                                        sharedcount++;
                                                    }
                                                }
                                                break;
                                            }
                                    }
                                    // Advanced once per table, whether or not the table matched a
                                    // case, so the step shown in the label stays aligned with the
                                    // table's position in the list.
                                    iCount++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no recipient collection the work has no per-item count, so the bar
                        // goes back to Marquee for the usage, license and bulk tables.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate
                            {
                                this.pbarExport.Style = ProgressBarStyle.Marquee;
                                this.lblHeader.Text = "Collecting report data...";
                            }));
                        }
                        else
                        {
                            this.pbarExport.Style = ProgressBarStyle.Marquee;
                            this.lblHeader.Text = "Collecting report data...";
                        }

                        // Steps for Usage Reports
                        foreach (var tableName in GetTableNames(ManagerTaskRunner.ReportId, ManagerTaskRunner.ReportCategory, ManagerTaskRunner.ReportName))
                        {
                            // Cancellation skips the remaining tables without leaving the loop
                            // early.
                            if (Task_Instance.IsCanceled)
                            {
                                continue;
                            }
                            switch (tableName)
                            {
                                case "OtherMailboxActivity":
                                    // Both activity tables read the statistics type from the XML
                                    // settings into ReportTypeValue just before the call. The date
                                    // range comes from StartDate and EndDate.
                                    ManagerTaskRunner.ReportTypeValue = XML.StatisticsType;
                                    hlpInst.GetMailboxActivityReport(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, "", "", ManagerTaskRunner.ReportTypeValue, ManagerTaskRunner.StartDate, ManagerTaskRunner.EndDate, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "OtherGroupActivity":
                                    ManagerTaskRunner.ReportTypeValue = XML.StatisticsType;
                                    hlpInst.GetGroupActivityReport(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, "", "", ManagerTaskRunner.ReportTypeValue, ManagerTaskRunner.StartDate, ManagerTaskRunner.EndDate, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "OtherMailboxUsage":
                                    // The usage and usage-detail tables take the same date range
                                    // but no statistics type.
                                    hlpInst.GetMailboxUsageReport(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, "", "", ManagerTaskRunner.StartDate, ManagerTaskRunner.EndDate, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "OtherMailboxDetailUsage":
                                    hlpInst.GetMailboxUsageDetailReport(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, "", "", ManagerTaskRunner.StartDate, ManagerTaskRunner.EndDate, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "LicenseinfoOrganization_1":
                                    hlpInst.GetLicenseInfoOrganization(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "LicenseinfoUsers_2":
                                    // LicenseinfoUsers_2 and LicenseinfoUsersByLicense_1 both call
                                    // GetLicenseInfoUsers; only the table name passed in differs.
                                    hlpInst.GetLicenseInfoUsers(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "LicenseCountbyGroups":
                                    hlpInst.GetLicenseCountbyGroups(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "LicenseinfoUsersByLicense_1":
                                    hlpInst.GetLicenseInfoUsers(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                case "LicenseCountbyLicenseType_1":
                                    hlpInst.GetLicensebyCount(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, dicProxy);
                                    break;

                                #region Manager-Task-Runner

                                case "BulkUsers":
                                    // Bulk user creation and shared mailbox creation read from the
                                    // imported CSV file and receive the export file name, the
                                    // license plan name, the current location and the license plan
                                    // list and map.
                                    hlpInst.CreateBulkUsers(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, ManagerTaskRunner.ImportedCsvFileName, ManagerTaskRunner.ExportedCsvFileName, ManagerTaskRunner.LicensePlanName, ManagerTaskRunner.CurrentLocation, ManagerTaskRunner.lstLicensePlans, ManagerTaskRunner.dicLicenseplans, dicProxy);
                                    break;

                                case "SharedMailbox":
                                    hlpInst.CreateSharedMailboxes(ManagerTaskRunner.UserName, ManagerTaskRunner.Password, tableName, runspaceOffice365, connection, oledbconn, sqliteConn, ManagerTaskRunner.DBType, ManagerTaskRunner.Timestamp, ManagerTaskRunner.ImportedCsvFileName, ManagerTaskRunner.ExportedCsvFileName, ManagerTaskRunner.LicensePlanName, ManagerTaskRunner.CurrentLocation, ManagerTaskRunner.lstLicensePlans, ManagerTaskRunner.dicLicenseplans, dicProxy);
                                    break;

                                    #endregion Manager-Task-Runner
                            }
                        }
                    }
                }
            }

            catch (Exception exp)
            {
                // Catches anything not handled inside the branches, including connection and
                // runspace failures. It only logs, so the caller gets no error and the form keeps
                // its last label text.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(causeOfException, "GetAllRecipientsInfo()", exp.Message);
            }
            finally
            {
                try
                {
                    // Drops the helper reference so it can be collected once the run ends.
                    hlpInst = null;
                }
                catch (Exception exp)
                {
                }

                try
                {
                    // A non-MFA runspace belongs to this run, so it is disposed and the field is
                    // cleared. An MFA runspace is left open in Valuestore.RegularRunspace for the
                    // next run to reuse. If the runspace field is null, the error is swallowed by
                    // the empty catch.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        runspaceOffice365.Dispose();
                        runspaceOffice365.Close();
                        runspaceOffice365 = null;
                    }
                }
                catch (Exception exp)
                {
                }
            }
        }
    }
}
