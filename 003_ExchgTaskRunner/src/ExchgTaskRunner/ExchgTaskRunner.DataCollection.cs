/*
 * Collects the data for one scheduled mail report and writes it into the report database, driven
 * from the runner form. It loads the report user's credentials into shared static stores that the
 * helper classes read, then opens a database connection and an Exchange Online PowerShell
 * runspace. When a recipient collection is available, it walks the recipients and, for each table
 * name the switch recognizes, calls the matching method on a single collector object. The
 * security-impact category instead builds user and group lookups and then runs once over all
 * mailboxes or all shared mailboxes. Without a recipient collection, tenant-wide tables such as
 * activity, usage and license reports are filled once each; throughout, status text and the
 * progress bar are updated and cancellation is checked between recipients or tables.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MailSuite.Support;
using NormeBex;
using Pelvera.Office.Application.Logging;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : System.Windows.Forms.Form
    {
        #region "Private Member"
        /// <summary>
        /// Runs the whole collection pass for one scheduled report: opens the report database and a
        /// PowerShell session, lists recipients when AllMailboxes is set, fills each report table,
        /// and keeps the status label and progress bar current. Every failure is written to the
        /// error log.
        /// </summary>
        private async Task DisplayProgressMessages()
        {
            // These locals are declared outside the recipient loop, so a value set for one
            // recipient stays until it is overwritten. For example, if a recipient's attribute
            // array is empty, container is not assigned and still holds the previous recipient's
            // container. key starts as the recipient's dictionary key but can be replaced by a
            // public-folder path further down.
            string key = string.Empty;
            string container = string.Empty;
            string strName = string.Empty;

            blnCancel = false;

            // One collector object serves the whole run. Every table fill below goes through it,
            // and the finally block drops the reference.
            Sample outputInfo = new Sample();
            // The method may be started or resumed off the form's thread, so each UI change is
            // marshalled with Invoke when InvokeRequired is true and applied directly otherwise.
            // The same pattern repeats for every status and progress update below. The marquee
            // style shows activity before the number of recipients is known.
            if (this.InvokeRequired == true)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    this.statusLabel.Text = "Processing...";
                    this.progressBar.Style = ProgressBarStyle.Marquee;
                }));
            }
            else
            {
                this.statusLabel.Text = "Processing...";
                this.progressBar.Style = ProgressBarStyle.Marquee;
            }

            // These three flags start equal to AllMailboxes. Once a General, Email or Quota style
            // table has been filled for the first recipient, the matching flag is cleared so later
            // recipients skip that call, because the all-mailbox call gathers every recipient at
            // once.
            bool MailboxGeneral = AllMailboxes;
            bool MailboxEmails = AllMailboxes;
            bool MailboxQuota = AllMailboxes;

            try
            {
                // The password is looked up from the stored profile for the report's user name. It
                // must be in place before the runspace is opened and before any collector call,
                // because all of them take UserName and Password.
                UserName = reportDetails.UserName;
                Password = new SPOnlineReporter.ProfileManager().GetNetworkCredential(UserName).Password;

                // The same account is copied into the shared Valuestore and the mailbox category
                // class, so code that reads these statics instead of taking parameters uses this
                // run's credentials. The values stay set after the method returns.
                MailSuite.Support.Valuestore.UserName = UserName;
                MailSuite.Support.Valuestore.Password = Password;

                // This is the fixed remote PowerShell endpoint. The same value goes to the mailbox
                // category class and to OpenRunspace, so both talk to the same service.
                Url = "https://outlook.office365.com/powershell-liveid/";
                NormeBex.MailboxCategory.UserName = UserName;
                NormeBex.MailboxCategory.Password = Password;
                NormeBex.MailboxCategory.Url = Url;

                // The database name is derived from the tenant name. OpenSQLConnection hands back
                // three connection objects through out parameters. When it returns false, the
                // method returns before any PowerShell work, and the finally block still runs.
                string currentDatabaseno = MailSuite.Support.Common.GetReportDataBaseName(TenantName, "");
                if (!Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, currentDatabaseno, out connection, out oledbconn, out sqliteConn, DBType, "", accessdblocation))
                    return;

                // Without MFA, a runspace is opened for this run from the user name, password and
                // endpoint, and the finally block disposes of it afterwards.
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    Common.OpenRunspace(UserName, Password, Url, out powerShellRunspace, connectionSettings, "");

                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        powerShellRunspace.Open();
                }
                else
                {
                    string strReport = string.Empty;

                    // With MFA, the runspace is kept in Valuestore.RegularRunspace between runs.
                    // The interactive sign-in through ConnectToMFA happens on the first run and
                    // again only when the kept runspace is found Closed. Each new runspace is
                    // stored back so the next run can reuse it.
                    if (MailSuite.Support.Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref strReport, out powerShellRunspace, "");
                        MailSuite.Support.Valuestore.RegularRunspace = powerShellRunspace;
                    }
                    else
                    {
                        powerShellRunspace = MailSuite.Support.Valuestore.RegularRunspace;

                        // A kept MFA runspace may have been closed since the last run; a closed
                        // one cannot be opened again, so it is replaced by a new connection.
                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref strReport, out powerShellRunspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = powerShellRunspace;
                        }
                    }
                }

                // Enumeration happens only for all-mailbox reports. When AllMailboxes is false,
                // RecipientCollection keeps whatever the form already holds. If that is null, the
                // tenant-wide branch at the end runs instead of the recipient loop.
                if (AllMailboxes)
                {
                    if (this.InvokeRequired == true)
                    {
                        this.Invoke(new MethodInvoker(delegate()
                        {
                            this.statusLabel.Text = "Enumerating all recipients...";
                        }));
                    }
                    else
                        this.statusLabel.Text = "Enumerating all recipients...";

                    // RecipientCollection is filled through the out parameter, using the report
                    // category and proxy settings. Its keys become the key argument, and its
                    // string arrays supply the name and container, for each per-recipient call
                    // below.
                    outputInfo.EnumerateRecipients(UserName, Password, powerShellRunspace, out RecipientCollection, ReportCategory, dicProxy);
                }

                // A non-null collection selects per-recipient or security-impact collection. A
                // null collection falls through to the tenant-wide tables.
                if (RecipientCollection != null)
                {
                    if (this.InvokeRequired == true)
                    {
                        this.Invoke(new MethodInvoker(delegate()
                        {
                            this.progressBar.Style = ProgressBarStyle.Blocks;
                            this.progressBar.Value = 0;
                            // Maximum equals the recipient count and the counter starts at 1, so
                            // the bar is full when the last recipient is reached. With 40
                            // recipients, the label runs from "1 in 40" to "40 in 40". An empty
                            // collection sets Maximum to 0, and the loop body never runs.
                            this.progressBar.Maximum = RecipientCollection.Count;
                            this.statusLabel.Text = "Collecting report data...";
                        }));
                    }
                    else
                    {
                        this.progressBar.Style = ProgressBarStyle.Blocks;
                        this.progressBar.Value = 0;
                        this.progressBar.Maximum = RecipientCollection.Count;
                        this.statusLabel.Text = "Collecting report data...";
                    }

                    // i is raised only after a recipient's tables finish without an exception
                    // reaching the per-recipient catch. If a recipient fails, its number is shown
                    // again for the next recipient.
                    int i = 1;
                    string currentObject = string.Empty;
                    // The category is lower-cased before comparing, so "Groups1" and "groups1"
                    // both give "group". The chosen word only feeds the status text, and any
                    // category not listed shows "object".
                    if (ReportCategory.ToLower() == "mailbox" || ReportCategory.ToLower() == "mailitem" || ReportCategory.ToLower() == "mailbox1" || ReportCategory.ToLower() == "mailitem1" || ReportCategory.ToLower() == "securityimpactreport")
                        currentObject = "mailbox";
                    else if (ReportCategory.ToLower() == "distributiongroup" || ReportCategory.ToLower() == "groups1")
                        currentObject = "group";
                    else if (ReportCategory.ToLower() == "publicfolder" || ReportCategory.ToLower() == "publicfolders1")
                        currentObject = "public folder";
                    else if (ReportCategory.ToLower() == "mailcontact" || ReportCategory.ToLower() == "contacts1")
                        currentObject = "mail contact";
                    else if (ReportCategory.ToLower() == "mailuser" || ReportCategory.ToLower() == "users1")
                        currentObject = "mail user";
                    else
                        currentObject = "object";
                    try
                    {
                        // This dictionary is rebuilt for each pass, so it holds just the
                        // recipients reached in this run, each with its name, container and two
                        // empty slots. Add would throw on a repeated key, but the keys come from
                        // RecipientCollection, which is itself a dictionary, so they are distinct.
                        RecipientCollectionCancel = new Dictionary<string, string[]>();

                        // The flag is set after the first table of the first recipient, so
                        // GetSessionIndex runs once for the recipient loop rather than once per
                        // table or recipient.
                        bool isSessionVariableExecuted = false;

                        // The security-impact category skips this per-recipient loop entirely and
                        // is handled by the block that follows it.
                        if (ReportCategory.ToLower() != "securityimpactreport")
                        {
                            foreach (KeyValuePair<string, string[]> row in RecipientCollection)
                            {
                                try
                                {
                                    // Cancellation is checked once per recipient, before any work
                                    // on it, so a recipient already in progress finishes all its
                                    // tables. The break leaves the loop, and the method then
                                    // reaches the security-impact check and the finally block.
                                    if (this.runnerForm.IsCanceled == true)
                                        break;

                                    string[] otherAttr = row.Value;
                                    key = row.Key;

                                    // Where the container sits in the attribute array depends on
                                    // the category held in Valuestore, compared as stored without
                                    // lower-casing. It is index 3 for "mailbox1", index 1 for
                                    // "mailitem1" and "publicfolders1", and index 4 otherwise. In
                                    // any other category, a five-entry array gives its last entry.
                                    // An array shorter than the index read throws, and the
                                    // per-recipient catch logs the error and moves on to the next
                                    // recipient.
                                    if (otherAttr.Length > 0)
                                    {
                                        if (MailSuite.Support.Valuestore.ReportCategory == "mailbox1")
                                        {
                                            if (otherAttr[3].Contains("DC=") && otherAttr[3].Contains("OU="))
                                                container = otherAttr[3];
                                            else
                                                container = otherAttr[3];
                                        }
                                        else if (MailSuite.Support.Valuestore.ReportCategory == "mailitem1" || MailSuite.Support.Valuestore.ReportCategory == "publicfolders1")
                                            container = otherAttr[1];
                                        else
                                            container = otherAttr[4];
                                    }

                                    // The first attribute is the display name used by the
                                    // mail-item, attachment and public-folder lookups. An empty
                                    // array skips the container step above and then throws here,
                                    // before anything is recorded for that recipient.
                                    strName = otherAttr[0];
                                    // Type_of_Group is keyed by the value at index 1. A repeated
                                    // key, for example on a second run against a shared store that
                                    // was not cleared, replaces the earlier entry.
                                    MailSuite.Support.Valuestore.Type_of_Group[row.Value[1]] = new string[] { row.Value[3], row.Value[2] };
                                    RecipientCollectionCancel.Add(key, new string[] { strName, container, "", "" });

                                    // The status and bar move to this recipient before any of its
                                    // tables are filled, so the label names the recipient
                                    // currently being collected.
                                    if (this.InvokeRequired == true)
                                    {
                                        this.Invoke(new MethodInvoker(delegate()
                                        {
                                            this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, i, RecipientCollection.Count);
                                            this.progressBar.Value = i;
                                        }));
                                    }
                                    else
                                    {
                                        this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, i, RecipientCollection.Count);
                                        this.progressBar.Value = i;
                                    }

                                    // GetTableNames is called inside the loop, once per recipient,
                                    // with the report id, category and name. None of these
                                    // arguments change between recipients.
                                    List<string> listTableNames = GetTableNames(ReportId, ReportCategory, ReportName);
                                    foreach (string tableName in listTableNames)
                                    {
                                        if (!isSessionVariableExecuted)
                                        {
                                            // GetSessionIndex receives only the first table name
                                            // of the pass, together with the connections.
                                            Sample.GetSessionIndex(tableName, connection, oledbconn, sqliteConn, DBType);
                                            isSessionVariableExecuted = true;
                                        }

                                        // Table names that are not listed in this switch are
                                        // passed over without a call, and the loop moves on to the
                                        // next name.
                                        switch (tableName)
                                        {
                                            // MailboxGeneral and MailUserGeneral share one case
                                            // and one flag. With AllMailboxes set, the collector
                                            // receives AllMailboxes as true, only the first
                                            // recipient's pass makes the call, and the flag is
                                            // then cleared. Without AllMailboxes, the call runs
                                            // for every recipient with that recipient's key and
                                            // container.
                                            case "MailboxGeneral": case "MailUserGeneral":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxGeneral)
                                                    {
                                                        outputInfo.GetMailboxGeneral(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxGeneral = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailboxGeneral(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // MailboxEmail shares the MailboxEmails flag with the
                                            // mail-user, distribution-group and mail-contact email
                                            // tables. In an all-mailbox pass, whichever of these
                                            // is reached first makes its call and clears the flag
                                            // for the others.
                                            case "MailboxEmail":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxEmails)
                                                    {
                                                        outputInfo.GetMailboxEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxEmails = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailboxEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // The quota flag is also read and cleared by
                                            // MailUserExSettings, so in an all-mailbox pass only
                                            // one of the two makes its call.
                                            case "MailboxQuota":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxQuota)
                                                    {
                                                        outputInfo.GetMailboxQuota(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxQuota = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailboxQuota(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Permissions are not gated by AllMailboxes, so this
                                            // call runs for every recipient in the collection.
                                            case "MailboxPermission":
                                                outputInfo.GetMailboxPermission(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            // Report MB19 fills this table with the
                                            // exceeding-limits variant, and every other report
                                            // uses the plain size call. Neither call checks
                                            // AllMailboxes, so whichever applies runs once per
                                            // recipient.
                                            case "MailboxSize":
                                                if (ReportId == "MB19")
                                                    outputInfo.GetMailboxSizeExceedingLimits(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                else
                                                    outputInfo.GetMailboxSize(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Last logon data is collected per recipient with that
                                            // recipient's key and container.
                                            case "MailboxLastLogon":
                                                outputInfo.GetMailboxLastLogon(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            // All seven item tables go through GetMailItems, and
                                            // the table name passed in tells them apart. These
                                            // calls are awaited and take the display name, report
                                            // id and item search filter, but no runspace.
                                            case "ReadMailItem": case "UnreadMailItem":
                                            case "DeletedMailItem": case "HighMailItem":
                                            case "LowMailItem": case "JunkMailItem": case "RecoverDeletedMailItem":
                                                await outputInfo.GetMailItems(UserName, Password, tableName, strName, container, key, ReportId, connection, dicProxy, ItemSearchFilterCollection, oledbconn, sqliteConn, DBType, Timestamp);
                                                break;
                                            // Item details and send-as items follow the same
                                            // awaited pattern and argument list as GetMailItems.
                                            case "MailItemDetails_2":
                                                await outputInfo.GetMailItemDetails(UserName, Password, tableName, strName, container, key, ReportId, connection, dicProxy, ItemSearchFilterCollection, oledbconn, sqliteConn, DBType, Timestamp);
                                                break;
                                            case "MailSendAs":
                                                await outputInfo.GetSendAsMailItems(UserName, Password, tableName, strName, container, key, ReportId, connection, dicProxy, ItemSearchFilterCollection, oledbconn, sqliteConn, DBType, Timestamp);
                                                break;
                                            // The external inbox and sent item calls take only the
                                            // credentials, the table name, the display name and
                                            // the container, with no key, database connection or
                                            // runspace.
                                            case "ExternalInboxItem1":
                                                await outputInfo.GetExternalInboxItems(UserName, Password, tableName, strName, container);
                                                break;
                                            case "ExternalSentItem1":
                                                await outputInfo.GetExternalSentItems(UserName, Password, tableName, strName, container);
                                                break;

                                            // Inactive mailboxes, folder security and folder
                                            // properties have no AllMailboxes gate, so each runs
                                            // once for every recipient.
                                            case "InactiveMailboxes":
                                                outputInfo.GetInactiveMailboxes(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "MailboxFolderSecurity":
                                                outputInfo.GetMailboxFolderSecurity(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "MailboxFolderProperties":
                                                outputInfo.GetMailboxFolderProperties(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "MailboxFolderAttachment":
                                                // The argument order here differs from the mail-item
                                                // calls: key comes before strName, and dicProxy
                                                // comes before the connections. The positions must
                                                // be kept as written.
                                                await outputInfo.GetMailboxFolderAttachments(UserName, Password, tableName, container, key,strName, dicProxy, connection, oledbconn, sqliteConn, DBType, Timestamp);
                                                break;
                                            // Mail-user email uses the same MailboxEmails flag as
                                            // the mailbox email table, so only one email call is
                                            // made in an all-mailbox pass.
                                            case "MailUserEmail":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxEmails)
                                                    {
                                                        outputInfo.GetMailUserEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxEmails = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailUserEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // MailUserExSettings is gated by the quota flag. Take
                                            // an all-mailbox mail-user report whose tables are
                                            // MailUserGeneral, MailUserEmail and
                                            // MailUserExSettings: the first recipient makes three
                                            // calls and clears all three flags, and every later
                                            // recipient makes none of them.
                                            case "MailUserExSettings":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxQuota)
                                                    {
                                                        outputInfo.GetMailUserExSettings(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxQuota = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailUserExSettings(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // A plain MailItem table uses the same GetMailItems
                                            // call as the specific item tables, told apart by the
                                            // table name.
                                            case "MailItem":
                                                await outputInfo.GetMailItems(UserName, Password, tableName, strName, container, key, ReportId, connection, dicProxy, ItemSearchFilterCollection, oledbconn, sqliteConn, DBType, Timestamp);
                                                break;
                                            case "MailItemSummary":
                                                // The summary call takes sqliteConn before dicProxy
                                                // and oledbconn after the filter collection, unlike
                                                // GetMailItems. The argument positions must stay as
                                                // written.
                                                await outputInfo.GetMailItemsCountSummary(UserName, Password, tableName, strName, container, key, ReportId, connection, sqliteConn, dicProxy, ItemSearchFilterCollection, oledbconn, DBType, Timestamp);
                                                break;
                                            case "DistributionGroupGeneral":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxGeneral)
                                                        outputInfo.GetDistributionGroupGeneral(UserName, Password, tableName, container, key, "", powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                }
                                                else
                                                    outputInfo.GetDistributionGroupGeneral(UserName, Password, tableName, container, key, "", powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Distribution-group email also clears MailboxEmails,
                                            // so it competes with the other email tables for the
                                            // single all-mailbox call.
                                            case "DistributionGroupEmail":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxEmails)
                                                    {
                                                        outputInfo.GetDistributionGroupEmail(UserName, Password, tableName, container, key, "", powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxEmails = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetDistributionGroupEmail(UserName, Password, tableName, container, key, "", powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Group membership has no AllMailboxes gate, so it
                                            // runs for every group in the collection.
                                            case "DistributionGroupMember":
                                                outputInfo.GetDistributionGroupMember(UserName, Password, tableName, container, key, "", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "MailContactGeneral":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxGeneral)
                                                        outputInfo.GetMailContactGeneral(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                }
                                                else
                                                    outputInfo.GetMailContactGeneral(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Mail-contact email clears the shared MailboxEmails
                                            // flag in the same way as the other email tables.
                                            case "MailContactEmail":
                                                if (AllMailboxes)
                                                {
                                                    if (MailboxEmails)
                                                    {
                                                        outputInfo.GetMailContactEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                        MailboxEmails = false;
                                                    }
                                                }
                                                else
                                                    outputInfo.GetMailContactEmail(UserName, Password, tableName, container, key, powerShellRunspace, AllMailboxes, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);

                                                break;
                                            // Public folder general and email data is collected
                                            // per folder entry in the collection, with that
                                            // entry's key.
                                            case "PublicFolderGeneral":
                                                outputInfo.GetPublicFolderGeneral(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "PublicFolderEmail":
                                                outputInfo.GetPublicFolderEmail(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "PublicFolderSize":
                                                try
                                                {
                                                    // PublicFoldersPath acts as a store of folder names
                                                    // and paths. When this query returns no rows,
                                                    // GetPublicFoldersPath fills the whole table once.
                                                    // Later recipients then find it populated and skip
                                                    // that call.
                                                    string sqlQuery1 = "select [Folder Name] from PublicFoldersPath ";

                                                    // DBType chooses the connection: 0 reads through the
                                                    // OLE DB connection, 1 through connection, and 2
                                                    // through the SQLite connection. The three branches
                                                    // are otherwise identical, and a value outside 0 to
                                                    // 2 collects nothing for this table.
                                                    if (DBType == 0)
                                                    {
                                                        if (Common.OpenoleDataTableWithQuery(sqlQuery1, oledbconn).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        // Single quotes in the folder name are doubled
                                                        // before it goes into the query, so a name such as
                                                        // Team's Files is sent as 'Team''s Files'. A null
                                                        // name becomes an empty string. One name can match
                                                        // several paths, and each matching path is processed
                                                        // separately.
                                                        DataTable dtPublicFolders = Common.OpenoleDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", oledbconn, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                // key is overwritten with the folder path and not
                                                                // restored. Any table later in the list for this
                                                                // recipient receives the last path found here rather
                                                                // than the recipient's own key.
                                                                key = strFolderPath;
                                                                // Report PF11 uses the empty-folder call, and every
                                                                // other report uses the size call. Both receive the
                                                                // folder path as key.
                                                                if (ReportId == "PF11")
                                                                    outputInfo.GetEmptyPublicFolder(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                                else
                                                                    outputInfo.GetPublicFolderSize(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                    else if (DBType == 1)
                                                    {
                                                        if (Common.OpenDataTableWithQuery(sqlQuery1, connection).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        DataTable dtPublicFolders = Common.OpenDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", connection, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                key = strFolderPath;
                                                                if (ReportId == "PF11")
                                                                    outputInfo.GetEmptyPublicFolder(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                                else
                                                                    outputInfo.GetPublicFolderSize(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                    else if (DBType == 2)
                                                    {
                                                        if (Common.OpenLiteDataTableWithQuery(sqlQuery1, sqliteConn).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        DataTable dtPublicFolders = Common.OpenLiteDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", sqliteConn, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                key = strFolderPath;
                                                                if (ReportId == "PF11")
                                                                    outputInfo.GetEmptyPublicFolder(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                                else
                                                                    outputInfo.GetPublicFolderSize(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure in the public folder size step is
                                                    // logged, and the switch moves on to the next table
                                                    // for the same recipient.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()-PFPermission", ex.Message);
                                                }
                                                break;
                                            case "PublicFolderQuota":
                                                outputInfo.GetPublicFolderQuota(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                break;
                                            case "PublicFolderPermission":
                                                // Permissions follow the same steps as the size
                                                // table: fill PublicFoldersPath if it is empty, look
                                                // up the paths for this folder name, and call the
                                                // collector once per path.
                                                try
                                                {
                                                    string sqlQuery = "select [Folder Name] from PublicFoldersPath ";

                                                    if (DBType == 0)
                                                    {
                                                        if (Common.OpenoleDataTableWithQuery(sqlQuery, oledbconn).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        DataTable dtPublicFolders = Common.OpenoleDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", oledbconn, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                // As in the size case, key keeps the last folder
                                                                // path after this loop.
                                                                key = strFolderPath;

                                                                outputInfo.GetPublicFolderPermission(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                    else if (DBType == 1)
                                                    {
                                                        if (Common.OpenDataTableWithQuery(sqlQuery, connection).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        DataTable dtPublicFolders = Common.OpenDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", connection, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                key = strFolderPath;

                                                                outputInfo.GetPublicFolderPermission(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }
                                                    else if (DBType == 2)
                                                    {
                                                        if (Common.OpenLiteDataTableWithQuery(sqlQuery, sqliteConn).Rows.Count == 0)
                                                            outputInfo.GetPublicFoldersPath(UserName, Password, "PublicFoldersPath", powerShellRunspace, connection, oledbconn, sqliteConn, DBType, dicProxy);

                                                        DataTable dtPublicFolders = Common.OpenLiteDataTableWithQuery("select [Folder Path] from  PublicFoldersPath Where [Folder Name] = '" + (strName ?? string.Empty).Replace("'", "''") + "'", sqliteConn, "GetAllRecipientsInfo()");
                                                        if (dtPublicFolders.Rows.Count > 0)
                                                        {
                                                            for (int Index = 0; Index < dtPublicFolders.Rows.Count; Index++)
                                                            {
                                                                string strFolderPath = dtPublicFolders.Rows[Index]["Folder Path"].ToString();
                                                                key = strFolderPath;

                                                                outputInfo.GetPublicFolderPermission(UserName, Password, tableName, container, key, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure in the permission step is logged, and
                                                    // processing continues with the next table for this
                                                    // recipient.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()-PFPermission", ex.Message);
                                                }
                                                break;
                                        }
                                    }

                                    // The counter advances only when every table for this
                                    // recipient has been handled without an exception escaping the
                                    // switch.
                                    i += 1;
                                }
                                catch (System.Exception ex)
                                {
                                    // The per-recipient handler logs the error and continues with
                                    // the next recipient, so one bad entry does not stop the pass.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()-PFPermission", ex.Message);
                                }
                            }
                        }


                        // This is a separate if rather than an else. For the security-impact
                        // category, the recipient loop above was skipped, and this block does all
                        // the work. It sits inside the RecipientCollection check, so it needs a
                        // non-null recipient collection even though it queries users, groups and
                        // mailboxes itself.
                        if (ReportCategory.ToLower() == "securityimpactreport")
                        {
                            List<string> listTableNames = GetTableNames(ReportId, ReportCategory, ReportName);

                            if (this.InvokeRequired == true)
                            {
                                // The marquee style is applied through Invoke only when the method
                                // is running off the form's thread.
                                this.Invoke(new MethodInvoker(ShowMarqueeStyle));
                            }

                            // Two lookup tables are handed to each access-report call. Users are
                            // keyed by user principal name and hold the display name, identity,
                            // created and changed values. Distribution groups are keyed by their
                            // email address and hold the display name.
                            Dictionary<string, string[]> dicMailboxInformation = new Dictionary<string, string[]>();
                            Dictionary<string, string[]> dicDistributionGroupInformation = new Dictionary<string, string[]>();
                            {
                                // Get-User with an unlimited result size returns every user in the
                                // tenant, in a single synchronous Invoke.
                                Command cmd = new Command("Get-User");
                                cmd.Parameters.Add("-ResultSize", "unlimited");
                                Pipeline pipeline = powerShellRunspace.CreatePipeline();
                                pipeline.Commands.Add(cmd);
                                try
                                {
                                    // A user missing one of the properties, or whose value is
                                    // null, throws on ToString and is logged and skipped. A
                                    // repeated principal name throws in Add, so the first entry is
                                    // kept. If the command itself fails, the error is logged and
                                    // the dictionary stays empty.
                                    foreach (PSObject psObject in pipeline.Invoke())
                                    {
                                        try
                                        {
                                            string userdisplayname = psObject.Properties["DisplayName"].Value.ToString();
                                            string UserPrincipalName = psObject.Properties["UserPrincipalName"].Value.ToString();
                                            string providername = psObject.Properties["Identity"].Value.ToString();
                                            string creatteddate = psObject.Properties["WhenCreated"].Value.ToString();
                                            string changeddate = psObject.Properties["WhenChanged"].Value.ToString();
                                            dicMailboxInformation.Add(UserPrincipalName, new string[] { userdisplayname, providername, creatteddate, changeddate });
                                        }
                                        catch(System.Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getallrecipientsinfo", ex.Message);
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getallrecipientsinfo", ex.Message);
                                }
                            }

                            {
                                // Get-DistributionGroup with an unlimited result size follows the
                                // same pattern. A group whose email address repeats, or whose
                                // properties are missing, is logged and left out of the lookup.
                                Command cmd = new Command("Get-DistributionGroup");
                                cmd.Parameters.Add("-ResultSize", "unlimited");
                                Pipeline pipeline = powerShellRunspace.CreatePipeline();
                                pipeline.Commands.Add(cmd);
                                try
                                {
                                    foreach (PSObject psObject in pipeline.Invoke())
                                    {
                                        try
                                        {
                                            string groupsdisplayname = psObject.Properties["DisplayName"].Value.ToString();
                                            string EmailAddress = psObject.Properties["WindowsEmailAddress"].Value.ToString();
                                            dicDistributionGroupInformation.Add(EmailAddress, new string[] { groupsdisplayname });
                                        }
                                        catch (System.Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getallrecipientsinfo", ex.Message);
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getallrecipientsinfo", ex.Message);
                                }
                            }

                            // Each table for the security-impact report is filled from the full
                            // mailbox or shared mailbox list, not from the recipient collection.
                            foreach (string tableName in listTableNames)
                            {
                                // In this branch the flag stays false, because the recipient loop
                                // did not run and the flag is not set here. As a result,
                                // GetSessionIndex runs before each table in this list.
                                if (!isSessionVariableExecuted)
                                {
                                    Sample.GetSessionIndex(tableName, connection, oledbconn, sqliteConn, DBType);
                                }

                                switch (tableName)
                                {
                                    case "NonOwnerMailboxAccessReport_1":
                                        if (RecipientCollection != null)
                                        {
                                            int mailcount = 1;
                                            // All mailboxes are fetched through ConnecttoServerPS
                                            // with the selector and empty filter arguments as
                                            // written. Each returned object is reported one by one
                                            // below.
                                            Collection<PSObject> allMailboxresults = outputInfo.ConnecttoServerPS(UserName, Password, 1, "", "", powerShellRunspace, dicProxy);
                                            if (this.InvokeRequired == true)
                                            {
                                                this.Invoke(new MethodInvoker(ResetRecipientProgress));
                                            }

                                            // The shared recipient store in Valuestore is replaced
                                            // with a new dictionary keyed by primary SMTP address
                                            // and refilled as results are read, so readers of that
                                            // store see only this pass's mailboxes. An entry that
                                            // cannot be added, because a property is missing or
                                            // the address repeats, is skipped silently, but the
                                            // mailbox is still reported.
                                            MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                                            foreach (PSObject sObject in allMailboxresults)
                                            {
                                                try
                                                {
                                                    MailSuite.Support.Valuestore.RecipientCollection.Add(sObject.Properties["primarysmtpaddress"].Value.ToString(), new string[] {sObject.Properties["DisplayName"].Value.ToString(),sObject.Properties["DistinguishedName"].Value.ToString(),sObject.Properties["Alias"].Value.ToString(),sObject.Properties["Identity"].Value.ToString()});
                                                }
                                                catch (Exception)
                                                {

                                                }

                                                if (this.InvokeRequired == true)
                                                {
                                                    this.Invoke(new MethodInvoker(delegate()
                                                    {
                                                        // The label counts against the form's
                                                        // RecipientCollection, which was filled earlier, not
                                                        // against the number of mailboxes returned here, so
                                                        // the two totals can differ.
                                                        this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailcount, RecipientCollection.Count);
                                                        this.progressBar.Value = mailcount;
                                                    }));
                                                }
                                                else
                                                {
                                                    this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailcount, RecipientCollection.Count);
                                                    this.progressBar.Value = mailcount;
                                                }

                                                // Each mailbox object is passed together with both
                                                // lookup dictionaries, so owner and group details
                                                // can be resolved without another query per mailbox.
                                                outputInfo.NonOwnerMailboxAccessReport(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy, sObject, dicMailboxInformation, dicDistributionGroupInformation);
                                                mailcount++;
                                            }
                                        }
                                        break;
                                    case "SharedMailboxAccessReport_1":
                                        {
                                            int sharedcount = 1;
                                            Collection<PSObject> AllSharedMailboxresults = null;
                                            // Shared mailboxes are requested by recipient type
                                            // with an unlimited result size. This Invoke has no
                                            // local handler, so a failure here is caught by the
                                            // handler around the whole collection step and ends
                                            // the pass.
                                            Command cmd = new Command("Get-Mailbox");

                                            cmd.Parameters.Add("RecipientTypeDetails", "SharedMailbox");

                                            cmd.Parameters.Add("ResultSize", "Unlimited");
                                            Pipeline pipeline = powerShellRunspace.CreatePipeline();
                                            pipeline.Commands.Add(cmd);
                                            AllSharedMailboxresults = pipeline.Invoke();

                                            // The bar is rescaled to the number of shared
                                            // mailboxes only when the update must go through
                                            // Invoke.
                                            if (this.InvokeRequired == true)
                                            {
                                                this.Invoke(new MethodInvoker(delegate()
                                                {
                                                    this.progressBar.Value = 0;
                                                    this.progressBar.Maximum = AllSharedMailboxresults.Count;
                                                }));
                                            }

                                            // The shared recipient store is rebuilt for shared
                                            // mailboxes in the same way as for the non-owner
                                            // report, keyed by primary SMTP address, with failed
                                            // adds skipped.
                                            MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                                            if (AllSharedMailboxresults != null || AllSharedMailboxresults.Count > 0)
                                            {
                                                foreach (PSObject sObject in AllSharedMailboxresults)
                                                {
                                                    try
                                                    {
                                                        MailSuite.Support.Valuestore.RecipientCollection.Add(sObject.Properties["primarysmtpaddress"].Value.ToString(), new string[] { sObject.Properties["DisplayName"].Value.ToString(), sObject.Properties["DistinguishedName"].Value.ToString(), sObject.Properties["Alias"].Value.ToString(), sObject.Properties["Identity"].Value.ToString() });
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                    string displayname = sObject.Properties["DisplayName"].Value.ToString();

                                                    if (this.InvokeRequired == true)
                                                    {
                                                        this.Invoke(new MethodInvoker(delegate()
                                                        {
                                                            // In this report the label total is the shared
                                                            // mailbox count, so the counter ends at exactly that
                                                            // number.
                                                            this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, sharedcount, AllSharedMailboxresults.Count);
                                                            this.progressBar.Value = sharedcount;
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        this.statusLabel.Text = string.Format("Processing {0}: {1} in {2}", currentObject, sharedcount, AllSharedMailboxresults.Count);
                                                        this.progressBar.Value = sharedcount;
                                                    }


                                                    // Each shared mailbox is reported with both lookup
                                                    // dictionaries, and the counter then advances for
                                                    // the next status update.
                                                    outputInfo.SharedMailboxAccessReport(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy, sObject, dicMailboxInformation, dicDistributionGroupInformation);
                                                    sharedcount++;
                                                }
                                            }
                                        }
                                        break;


                                    // Any other table name in the security-impact list produces no
                                    // data.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // This handler catches anything thrown outside the per-recipient handler,
                        // such as a failed shared mailbox query or a table-name lookup error. It
                        // logs the error and ends collection for this run, and the finally block
                        // still runs.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()", ex.Message);
                    }


                }
                else
                {
                    // Without a recipient collection, the bar returns to marquee style because
                    // there is no per-item count to show.
                    if (this.InvokeRequired == true)
                    {
                        this.Invoke(new MethodInvoker(delegate()
                        {
                            this.progressBar.Style = ProgressBarStyle.Marquee;
                            this.statusLabel.Text = "Collecting report data...";
                        }));
                    }
                    else
                    {
                        this.progressBar.Style = ProgressBarStyle.Marquee;
                        this.statusLabel.Text = "Collecting report data...";
                    }
                    //if there are many tables for reports
                    List<string> listTableNames = GetTableNames(ReportId, ReportCategory, ReportName);
                    // Each tenant-wide table is filled by one call with no recipient key.
                    // Cancellation is tested before each table, and a cancel skips the remaining
                    // tables without leaving the loop early.
                    foreach (string tableName in listTableNames)
                    {
                        if (!this.runnerForm.IsCanceled)
                        {
                            switch (tableName)
                            {
                                case "OtherMailboxActivity":
                                    // The statistics type from the report details is copied into
                                    // ReportTypeValue before the activity call, which receives it
                                    // along with the start and end dates.
                                    ReportTypeValue = reportDetails.StatisticsType;
                                    outputInfo.GetMailboxActivityReport(UserName, Password, tableName, "", "", ReportTypeValue, StartDate, EndDate, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "OtherGroupActivity":
                                    ReportTypeValue = reportDetails.StatisticsType;
                                    outputInfo.GetGroupActivityReport(UserName, Password, tableName, "", "", ReportTypeValue, StartDate, EndDate, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                // The usage reports take the date range but no statistics type.
                                case "OtherMailboxUsage":
                                    outputInfo.GetMailboxUsageReport(UserName, Password, tableName, "", "", StartDate, EndDate, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "OtherMailboxDetailUsage":
                                    outputInfo.GetMailboxUsageDetailReport(UserName, Password, tableName, "", "", StartDate, EndDate, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;

                                //O365consumptionreports
                                case "LicenseinfoOrganization_1":
                                    // The license tables need only the credentials, the runspace
                                    // and the database connections; no date range or recipient is
                                    // passed.
                                    outputInfo.GetLicenseInfoOrganization(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                // Both user-license tables use GetLicenseInfoUsers, and the table
                                // name passed in tells them apart.
                                case "LicenseinfoUsers_2":
                                    outputInfo.GetLicenseInfoUsers(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "LicenseinfoUsersByLicense_1":
                                    outputInfo.GetLicenseInfoUsers(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "LicenseCountbyGroups":
                                    outputInfo.GetLicenseCountbyGroups(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "LicenseCountbyLicenseType_1":
                                    outputInfo.GetLicensebyCount(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, dicProxy);
                                    break;
                                case "BulkUsers":
                                    // Bulk user and shared mailbox creation read the imported CSV
                                    // name and write results under the exported CSV name, using
                                    // the chosen license plan, location and plan lists.
                                    outputInfo.CreateBulkUsers(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, dicProxy);
                                    break;
                                case "SharedMailbox":
                                    outputInfo.CreateSharedMailboxes(UserName, Password, tableName, powerShellRunspace, connection, oledbconn, sqliteConn, DBType, Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, dicProxy);
                                    break;

                            }
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // This outermost handler covers credential lookup, database opening, runspace
                // setup and enumeration. Any failure there is logged, and the finally block still
                // runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo()", ex.Message);
            }
            finally
            {
                // The collector reference is dropped whether the run succeeded, failed or returned
                // early.
                try { outputInfo = null; }
                catch { }
                try
                {
                    // Only the password-based runspace is released here. The MFA runspace stays in
                    // Valuestore.RegularRunspace for the next run. Any error while releasing,
                    // including a runspace that was never opened because of an early return, is
                    // swallowed.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        powerShellRunspace.Dispose();
                        powerShellRunspace.Close();
                        powerShellRunspace = null;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        #endregion
    }
}
