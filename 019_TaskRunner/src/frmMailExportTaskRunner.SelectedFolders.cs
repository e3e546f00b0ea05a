/*
 * Exports Exchange folder contents for a scheduled run, either by walking whole folder types in
 * each mailbox or by working through a list of chosen folder ids. RunExchangetoSP resets the
 * form's run counters and connects an ExchangeMail helper. It then gathers Folder objects into a
 * collection for each mailbox or for the public root, and hands each folder to ExportFolderItems.
 * Impersonation and the X-AnchorMailbox header on the shared ExchangeService are switched per
 * mailbox, so later requests act on that mailbox. Distribution groups are expanded through
 * Exchange Online remote PowerShell, progress labels are updated on the UI thread, and query
 * timings are serialized to QueryTime.xml at the end.
 */
using MailArchiver;
using MailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using ExchangeMailExtractor;

namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// Dispatches on xmlDetails.SelectedFolderOption. With "foldertypes", each
        /// selectedFoldersId entry is a folder type name or a recursion flag. With
        /// "availablefolders", each entry is a folder id, optionally written as "id|ownerSmtp". Any
        /// other value exports nothing but still writes QueryTime.xml. Each level catches and logs
        /// its own exceptions, so a failing folder, recipient or type entry does not stop the rest
        /// of the run.
        /// </summary>
        public void RunExchangetoSP(ExchangeService Service, XmlDetails xmlDetails, List<ExchangeFolderMapping> folderConditions, List<RecipientDetails> recipientDetails, List<string> selectedFoldersId, List<ExchangeItemMapping> itemConditions, string exportFolderRoot)
        {
            try
            {
                // The log folder must exist before any handler below points ErrorLogPath under it;
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(logFolder))
                {

                    Directory.CreateDirectory(logFolder);
                }
                // queryTimeList and these counters are form fields that persist between runs, so
                // they are reset here to make each run start from zero.
                queryTimeList = new WriteQueryTimeList();
                totalRecords = 0;
                FoldersProcessed = 0;

                SkippedRecords = 0;
                RecordstobeOverwritten = 0;
                RecordstobeModified = 0;
                ModifiedRecords = 0;
                RecordsTobeAdded = 0;
                AddedRecords = 0;
                OverWrittenRecords = 0;
                // Uses the invariant culture so the digits do not depend on the machine locale; hh
                // is the 12-hour clock, so 2:05:09 PM gives a time part of 020509.
                runTimestamp = DateTime.Now.ToString("yyyyMMdd-hhmmss", CultureInfo.InvariantCulture);
                // One ExchangeMail instance is created for the run and passed to every
                // ExportFolderItems call below.
                ExchangeMailExtractor.ExchangeMail exchangeMail = new ExchangeMailExtractor.ExchangeMail();
                string Error = string.Empty;
                try
                {
                    // GetInput runs before Connect. A failure in either is logged under
                    // RunExchangetoSP_!online, and the run still goes on to the folder walk using
                    // Service directly.
                    exchangeMail.GetInput();
                    exchangeMail.Connect(Service);
                    Error = exchangeMail.strError;

                }
                catch (Exception ex)
                {
                    // ErrorLogPath is set before every write so the entry lands under
                    // logFolder\Log, whatever path the shared writer held last.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_!online", ex.Message);

                }
                try
                {
                    // findResults is reused by every paging loop below; each loop replaces it
                    // before reading MoreAvailable.
                    FindFoldersResults findResults = null;

                    // The option string is compared exactly and with case, so only "foldertypes"
                    // and "availablefolders" select a branch.
                    if (xmlDetails.SelectedFolderOption == "foldertypes")
                    {


                        // folderids and selectedFoldersId end up as the same list, so the
                        // recursion flags checked below with Contains are read from the caller's
                        // list.
                        List<string> folderids = new List<string>();
                        folderids = selectedFoldersId;
                        List<string> stdFolders = new List<string>();
                        // Lower-cased display names of the standard mailbox folders. For the
                        // "custom" type, a folder is kept only if its lower-cased DisplayName is
                        // not in this list. A folder named "Inbox" is therefore dropped, while any
                        // other name is kept. Matching is exact, so a name with extra spaces
                        // counts as custom.
                        stdFolders.AddRange(new string[] { "inbox", "drafts", "sent items", "deleted items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });
                        // CurrentPubCount is declared outside the per-type loop, so the public
                        // folder limit is counted across the whole run. CurrentMailboxCount below,
                        // by contrast, starts again at zero for each selected type.
                        Int32 CurrentPubCount = 0;
                        // Each entry is a folder type name such as "custom" or "publicfolders", or
                        // one of the two recursion flags. The flags are skipped as types and only
                        // consulted through folderids.Contains.
                        foreach (string item in folderids)
                        {

                            try
                            {
                                // offset, moreFolders and filteredCollection are reset again
                                // before each mailbox below, because one type entry can walk many
                                // mailboxes.
                                Int32 offset = 0;
                                Int32 CurrentMailboxCount = 0;
                                Int32 pageSize = 100; // How many folders to return per request
                                Boolean moreFolders = true;

                                Collection<Folder> filteredCollection = new Collection<Folder>();

                                if (item != "publicfoldersrecursive" && item != "messagefoldersrecursive")
                                {
                                    // No impersonation is changed in this branch, so Service keeps
                                    // whatever ImpersonatedUserId an earlier type entry left on it
                                    // while the public folder root is walked.
                                    if (item.ToLower() == "publicfolders")
                                    {
                                        // Pages through the root's child folders 100 at a time.
                                        // With 250 children, the offsets are 0, 100 and 200, and
                                        // the third response has MoreAvailable false, which ends
                                        // the loop.
                                        while (moreFolders)
                                        {
                                            FolderView view = new FolderView(pageSize, offset);
                                            // The root folder itself is bound and added to the
                                            // collection ahead of its children on each page pass,
                                            // so the root's own items are exported too.
                                            Folder toprootFolder = Folder.Bind(Service, ParseWellKnownFolderName(item));
                                            filteredCollection.Add(toprootFolder);
                                            // With the default shallow traversal, FindFolders
                                            // returns only direct children; deeper public folders
                                            // come only from GetSubFolders below.
                                            findResults = Service.FindFolders(ParseWellKnownFolderName(item), view);
                                            foreach (Folder folder in findResults.Folders)
                                            {
                                                try
                                                {
                                                    // The limit counter only advances when
                                                    // ExportPublicFolderLimit is non-zero. A limit of 0
                                                    // leaves CurrentPubCount at 0, and 0 > 0 never skips
                                                    // anything. With a limit of 3, the fourth public
                                                    // folder makes the count 4, so it and every later
                                                    // one are skipped. The loop keeps counting them
                                                    // rather than breaking.
                                                    if (Valuestore.ExportPublicFolderLimit != 0)
                                                    {
                                                        CurrentPubCount++;

                                                    }
                                                    if (CurrentPubCount > Valuestore.ExportPublicFolderLimit)
                                                    {
                                                        continue;
                                                    }
                                                    filteredCollection.Add(folder);
                                                    // With the publicfoldersrecursive flag, each kept
                                                    // child that reports subfolders is passed to
                                                    // GetSubFolders together with the same collection.
                                                    // Those descendants are not counted against
                                                    // ExportPublicFolderLimit.
                                                    if (folderids.Contains("publicfoldersrecursive"))
                                                    {
                                                        // TotalCount is the number of the child's direct
                                                        // subfolders, independent of the page the view
                                                        // returns, so any value above zero means at least
                                                        // one exists.
                                                        if (folder.FindFolders(view).TotalCount > 0)
                                                        {
                                                            GetSubFolders(folder, filteredCollection);
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure on one child folder is logged and the
                                                    // loop moves to the next child; the page and its
                                                    // MoreAvailable flag are still used.
                                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                                }
                                            }

                                            // Paging stops when the server reports no further
                                            // folders; otherwise the offset steps forward by one
                                            // page.
                                            if (!findResults.MoreAvailable)
                                                moreFolders = false;

                                            if (moreFolders)
                                                offset += pageSize;
                                        }
                                        // InvokeRequired is true when the run is on a worker
                                        // thread. Invoke then marshals the label update to the UI
                                        // thread and waits for it to finish. The same pattern is
                                        // used for every label below.
                                        if (ToProcessValueLabel.InvokeRequired)
                                        {
                                            ToProcessValueLabel.Invoke(new MethodInvoker(delegate
                                            {
                                                ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                            }));
                                        }
                                        else
                                        {
                                            ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                        }
                                        // currentCOunt numbers the folders as they are exported.
                                        // Because Invoke is synchronous, the delegate reads the
                                        // value current at that moment, so the label shows 1, 2, 3
                                        // and so on.
                                        Int32 currentCOunt = 0;

                                        // Each collected folder is exported on its own, with a
                                        // fresh DataTable passed by ref. A failure is logged and
                                        // the next folder still runs.
                                        foreach (Folder filteredCol in filteredCollection)
                                        {
                                            try
                                            {
                                                DataTable logList = new DataTable();
                                                currentCOunt++;
                                                if (ProcessedValueLabel.InvokeRequired)
                                                {
                                                    ProcessedValueLabel.Invoke(new MethodInvoker(delegate
                                                    {
                                                        ProcessedValueLabel.Text = currentCOunt.ToString();
                                                    }));
                                                }
                                                else
                                                {
                                                    ProcessedValueLabel.Text = currentCOunt.ToString();
                                                }
                                                if (CurrentFolderValueLabel.InvokeRequired)
                                                {
                                                    CurrentFolderValueLabel.Invoke(new MethodInvoker(
                                                    delegate
                                                    {
                                                        CurrentFolderValueLabel.Text = filteredCol.DisplayName;
                                                    }));
                                                }
                                                else
                                                {
                                                    CurrentFolderValueLabel.Text = filteredCol.DisplayName;
                                                }
                                                Folder exchangeFolder = Folder.Bind(Service, filteredCol.Id);
                                                // Public folders are exported with an empty owner
                                                // address, the mailbox name "Public Folders" and an
                                                // empty folder id argument, unlike the
                                                // availablefolders path, which passes the chosen id.
                                                ExportFolderItems("", Service, filteredCol, xmlDetails, exchangeMail, itemConditions, exportFolderRoot, "Public Folders", ref logList, ParseWellKnownFolderName(item), "");
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For every other type, the type is walked in each
                                        // recipient's mailbox. recipient.smtpAddress holds an
                                        // address and a kind separated by "||", so
                                        // "<address>||user" splits into the address and "user".
                                        // Any kind other than user, compared after ToLower, is
                                        // treated as a distribution group. An entry without a "||"
                                        // part throws on data[1] and is logged by the
                                        // per-recipient handler.
                                        foreach (RecipientDetails recipient in recipientDetails)
                                        {
                                            try
                                            {
                                                String[] data = recipient.smtpAddress.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                                                if (data[1].ToLower() == "user")
                                                {
                                                    // CurrentMailboxCount follows the same rule as the
                                                    // public limit: a limit of 0 disables it. Users and
                                                    // group members share one count for this type entry.
                                                    // With a limit of 2, a user followed by a two-member
                                                    // group exports the user and only the group's first
                                                    // member.
                                                    if (Valuestore.ExportMailBoxLimit != 0)
                                                    {
                                                        CurrentMailboxCount++;

                                                    }
                                                    if (CurrentMailboxCount > Valuestore.ExportMailBoxLimit)
                                                    {
                                                        continue;
                                                    }
                                                    // Impersonation is only set when CheckImpersonation
                                                    // allows it. Otherwise it is cleared, so that an
                                                    // identity from a previous recipient is not carried
                                                    // over, and a user other than the signed-in account
                                                    // is skipped.
                                                    bool Iscurrent = CheckImpersonation(Service, recipient.smtpAddress);
                                                    if (Iscurrent)
                                                    {
                                                        // Impersonation makes the following EWS calls act on
                                                        // that mailbox. The X-AnchorMailbox header is
                                                        // removed before it is added because adding a key
                                                        // that is already present throws; together the two
                                                        // calls replace any earlier value. Failures while
                                                        // editing the header are ignored, and the mailbox is
                                                        // still processed.
                                                        Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, data[0]);
                                                        try
                                                        {
                                                            Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                            Service.HttpHeaders.Add("X-AnchorMailbox", data[0]);
                                                        }
                                                        catch
                                                        {
                                                            //error
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Service.ImpersonatedUserId = null;
                                                        // The comparison ignores case, so the signed-in
                                                        // account's own mailbox is still exported, just
                                                        // without impersonation.
                                                        if (!string.Equals(data[0], xmlDetails.OnlineUserName, StringComparison.OrdinalIgnoreCase))
                                                            continue;
                                                    }
                                                    // A fresh collection per mailbox keeps the previous
                                                    // recipient's folders from being exported again
                                                    // under this one.
                                                    filteredCollection = new Collection<Folder>();
                                                    offset = 0;
                                                    moreFolders = true;
                                                    while (moreFolders)
                                                    {
                                                        FolderView view = new FolderView(pageSize, offset);
                                                        // With the messagefoldersrecursive flag, the search
                                                        // uses deep traversal. FindFolders then returns
                                                        // every descendant of the type's root in the same
                                                        // paged results, instead of only direct children.
                                                        if (folderids.Contains("messagefoldersrecursive"))
                                                        {
                                                            view.Traversal = FolderTraversal.Deep;
                                                        }
                                                        // The root is bound in the current mailbox and added
                                                        // before its subfolders, so the type's own folder is
                                                        // exported even when it has no children.
                                                        Folder toprootFolder = Folder.Bind(Service, ParseWellKnownFolderName(item));
                                                        filteredCollection.Add(toprootFolder);
                                                        findResults = Service.FindFolders(ParseWellKnownFolderName(item), view);
                                                        foreach (Folder folder in findResults.Folders)
                                                        {
                                                            try
                                                            {
                                                                // For "custom", the filter applies to every returned
                                                                // folder. With deep traversal, this includes nested
                                                                // folders whose names match a standard one, and
                                                                // those are dropped as well.
                                                                if (item == "custom")
                                                                {
                                                                    if (!stdFolders.Contains(folder.DisplayName.ToLower()))
                                                                    {
                                                                        filteredCollection.Add(folder);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    filteredCollection.Add(folder);
                                                                }

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                                            }
                                                        }

                                                        if (!findResults.MoreAvailable)
                                                            moreFolders = false;

                                                        if (moreFolders)
                                                            offset += pageSize;
                                                    }
                                                    // The to-process label shows this mailbox's folder
                                                    // count, including the root, and is overwritten for
                                                    // each recipient.
                                                    if (ToProcessValueLabel.InvokeRequired)
                                                    {
                                                        ToProcessValueLabel.Invoke(new MethodInvoker(delegate
                                                        {
                                                            ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                                        }));
                                                    }
                                                    else
                                                    {
                                                        ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                                    }
                                                    Int32 currentCOunt = 0;

                                                    // The current-folder label combines the recipient's
                                                    // display name with the folder's, so progress shows
                                                    // whose mailbox is being exported.
                                                    foreach (Folder filteredCol in filteredCollection)
                                                    {
                                                        try
                                                        {
                                                            DataTable logList = new DataTable();
                                                            currentCOunt++;
                                                            if (ProcessedValueLabel.InvokeRequired)
                                                            {
                                                                ProcessedValueLabel.Invoke(new MethodInvoker(delegate
                                                                {
                                                                    ProcessedValueLabel.Text = currentCOunt.ToString();
                                                                }));
                                                            }
                                                            else
                                                            {
                                                                ProcessedValueLabel.Text = currentCOunt.ToString();
                                                            }
                                                            if (CurrentFolderValueLabel.InvokeRequired)
                                                            {
                                                                CurrentFolderValueLabel.Invoke(new MethodInvoker(
                                                                delegate
                                                                {
                                                                    CurrentFolderValueLabel.Text = recipient.displayName + " : " + filteredCol.DisplayName;
                                                                }));
                                                            }
                                                            else
                                                            {
                                                                CurrentFolderValueLabel.Text = recipient.displayName + " : " + filteredCol.DisplayName;
                                                            }
                                                            Folder exchangeFolder = Folder.Bind(Service, filteredCol.Id);
                                                            // The whole smtpAddress value, including its "||"
                                                            // kind suffix, is passed both as the owner and as
                                                            // the mailbox name.
                                                            ExportFolderItems(recipient.smtpAddress, Service, filteredCol, xmlDetails, exchangeMail, itemConditions, exportFolderRoot, recipient.smtpAddress, ref logList, ParseWellKnownFolderName(item), "");


                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Distribution group branch: the group's members are
                                                    // read through Exchange Online remote PowerShell,
                                                    // and each member's mailbox is then walked the same
                                                    // way a user's would be.
                                                    SecureString securePassword = new SecureString();
                                                    string connectionUri = "https://outlook.office365.com/powershell-liveid/";
                                                    Runspace runSpace = null;
                                                    ProfileManager profileManager = new ProfileManager();
                                                    // Credentials are looked up for
                                                    // exportDetails.OnlineUserName through
                                                    // ProfileManager. The plain password is copied
                                                    // character by character into a SecureString, which
                                                    // PSCredential requires.
                                                    NetworkCredential credentials = (NetworkCredential)profileManager.GetNetworkCredential(exportDetails.OnlineUserName);
                                                    string password = credentials.Password;
                                                    for (int i = 0; i < password.Length; i++)
                                                    {
                                                        char c = password[i];
                                                        securePassword.AppendChar(c);
                                                    }
                                                    PSCredential pSCredential = new PSCredential(exportDetails.OnlineUserName, securePassword);
                                                    // The WSMan connection targets the Exchange Online
                                                    // remote PowerShell endpoint with the
                                                    // Microsoft.Exchange configuration schema and this
                                                    // credential; Common.OpenRunspace receives it along
                                                    // with the same user and password.
                                                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", pSCredential);
                                                    // Without MFA a new runspace is opened for each
                                                    // group. With MFA a single runspace is cached in
                                                    // Valuestore.RegularRunspace and reused by later
                                                    // groups and runs, and it is replaced if it has
                                                    // closed.
                                                    if (!Valuestore.UseMFA)
                                                    {
                                                        Common.OpenRunspace(exportDetails.OnlineUserName, credentials.Password, connectionUri, out runSpace, connectionInfo, "");
                                                        // A runspace handed back in the Closed state is
                                                        // opened here before the command uses it.
                                                        if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                                                        {
                                                            runSpace.Open();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        string errorText = string.Empty;
                                                        if (Valuestore.RegularRunspace == null)
                                                        {
                                                            Common.ConnectToMFA(ref errorText, out runSpace, "");
                                                            Valuestore.RegularRunspace = runSpace;
                                                        }
                                                        else
                                                        {
                                                            runSpace = Valuestore.RegularRunspace;
                                                            if (runSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                                                            {
                                                                Common.ConnectToMFA(ref errorText, out runSpace, "");
                                                                Valuestore.RegularRunspace = runSpace;
                                                            }
                                                        }
                                                    }
                                                    PowerShell ps = null;
                                                    try
                                                    {
                                                        // Get-DistributionGroupMember with -ResultSize
                                                        // unlimited returns every member rather than
                                                        // stopping at the cmdlet's default result size;
                                                        // data[0] is the group's address.
                                                        ps = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                                                        ps.AddParameter("-Identity", data[0]);
                                                        ps.AddParameter("-ResultSize", "unlimited");
                                                        // The command runs in the runspace chosen above;
                                                        // with MFA, that runspace is the shared one kept in
                                                        // Valuestore.
                                                        ps.Runspace = runSpace;
                                                        Collection<PSObject> psObject = ps.Invoke();
                                                        // A group with no members returns an empty
                                                        // collection, which exports nothing and leaves the
                                                        // mailbox count unchanged.
                                                        if (psObject != null)
                                                        {
                                                            if (psObject.Count > 0)
                                                            {
                                                                foreach (PSObject obj in psObject)
                                                                {
                                                                    if (Valuestore.ExportMailBoxLimit != 0)
                                                                    {
                                                                        CurrentMailboxCount++;

                                                                    }
                                                                    if (CurrentMailboxCount > Valuestore.ExportMailBoxLimit)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    // Each member's PrimarySmtpAddress is a plain
                                                                    // address without the "||" kind suffix, and it is
                                                                    // used for impersonation, the anchor header and the
                                                                    // export call.
                                                                    string currentSmtp = obj.Properties["PrimarySmtpAddress"].Value.ToString();
                                                                    // Same impersonation rule as for a user recipient:
                                                                    // an allowed member is impersonated; otherwise only
                                                                    // the signed-in account's own mailbox is kept.
                                                                    bool Iscurrent = CheckImpersonation(Service, currentSmtp);
                                                                    if (Iscurrent)
                                                                    {
                                                                        Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, currentSmtp);
                                                                        try
                                                                        {
                                                                            Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                                            Service.HttpHeaders.Add("X-AnchorMailbox", currentSmtp);
                                                                        }
                                                                        catch
                                                                        {
                                                                            //error
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        Service.ImpersonatedUserId = null;
                                                                        if (!string.Equals(currentSmtp, xmlDetails.OnlineUserName, StringComparison.OrdinalIgnoreCase))
                                                                            continue;
                                                                    }

                                                                    // The member's folders are collected exactly as for
                                                                    // a user recipient, with the same recursion flag and
                                                                    // custom-name filter.
                                                                    filteredCollection = new Collection<Folder>();
                                                                    offset = 0;
                                                                    moreFolders = true;
                                                                    while (moreFolders)
                                                                    {
                                                                        FolderView view = new FolderView(pageSize, offset);
                                                                        if (folderids.Contains("messagefoldersrecursive"))
                                                                        {
                                                                            view.Traversal = FolderTraversal.Deep;
                                                                        }
                                                                        Folder toprootFolder = Folder.Bind(Service, ParseWellKnownFolderName(item));
                                                                        filteredCollection.Add(toprootFolder);
                                                                        findResults = Service.FindFolders(ParseWellKnownFolderName(item), view);
                                                                        foreach (Folder folder in findResults.Folders)
                                                                        {
                                                                            try
                                                                            {
                                                                                if (item == "custom")
                                                                                {
                                                                                    if (!stdFolders.Contains(folder.DisplayName.ToLower()))
                                                                                    {
                                                                                        filteredCollection.Add(folder);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    filteredCollection.Add(folder);
                                                                                }

                                                                            }
                                                                            catch (Exception ex)
                                                                            {
                                                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                                                            }
                                                                        }

                                                                        if (!findResults.MoreAvailable)
                                                                            moreFolders = false;

                                                                        if (moreFolders)
                                                                            offset += pageSize;
                                                                    }
                                                                    if (ToProcessValueLabel.InvokeRequired)
                                                                    {
                                                                        ToProcessValueLabel.Invoke(new MethodInvoker(delegate
                                                                        {
                                                                            ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                                                        }));
                                                                    }
                                                                    else
                                                                    {
                                                                        ToProcessValueLabel.Text = filteredCollection.Count.ToString();
                                                                    }
                                                                    Int32 currentCOunt = 0;

                                                                    foreach (Folder filteredCol in filteredCollection)
                                                                    {
                                                                        try
                                                                        {
                                                                            DataTable logList = new DataTable();
                                                                            currentCOunt++;
                                                                            if (ProcessedValueLabel.InvokeRequired)
                                                                            {
                                                                                ProcessedValueLabel.Invoke(new MethodInvoker(delegate
                                                                                {
                                                                                    ProcessedValueLabel.Text = currentCOunt.ToString();
                                                                                }));
                                                                            }
                                                                            else
                                                                            {
                                                                                ProcessedValueLabel.Text = currentCOunt.ToString();
                                                                            }
                                                                            if (CurrentFolderValueLabel.InvokeRequired)
                                                                            {
                                                                                CurrentFolderValueLabel.Invoke(new MethodInvoker(
                                                                                delegate
                                                                                {
                                                                                    // The label shows the group's display name, not the
                                                                                    // member's, followed by the folder name.
                                                                                    CurrentFolderValueLabel.Text = recipient.displayName + " : " + filteredCol.DisplayName;
                                                                                }));
                                                                            }
                                                                            else
                                                                            {
                                                                                CurrentFolderValueLabel.Text = recipient.displayName + " : " + filteredCol.DisplayName;
                                                                            }
                                                                            Folder exchangeFolder = Folder.Bind(Service, filteredCol.Id);
                                                                            // currentSmtp is passed as both the owner and the
                                                                            // mailbox name for the member's folders.
                                                                            ExportFolderItems(currentSmtp, Service, filteredCol, xmlDetails, exchangeMail, itemConditions, exportFolderRoot, currentSmtp, ref logList, ParseWellKnownFolderName(item), "");


                                                                        }
                                                                        catch (Exception ex)
                                                                        {
                                                                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);

                                                                        }
                                                                    }


                                                                }

                                                            }

                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // This handler covers the whole group expansion. It
                                                        // does not set ErrorLogPath, so it writes to
                                                        // whatever path the shared writer held last, and it
                                                        // uses different source tags from the rest of the
                                                        // method.
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Catches a failure for one recipient, including a
                                                // malformed smtpAddress, so the next recipient is
                                                // still processed.
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_!online", ex.Message);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches a failure for one type entry, such as a failed
                                // Folder.Bind on the type's root, so the remaining entries still
                                // run.
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foreachrecipdetails", ex.Message);
                            }
                        }

                    }
                    else if (xmlDetails.SelectedFolderOption == "availablefolders")
                    {
                        try
                        {
                            // Each entry names one folder by id. A bare id is exported as a public
                            // folder. An entry written as "<id>|<ownerSmtp>" names a mailbox
                            // folder and switches impersonation to that owner first.
                            List<string> folderids = new List<string>();
                            folderids = selectedFoldersId;
                            string ownerSmtp = string.Empty;
                            Int32 currentCOunt = 0;
                            // The to-process label shows the number of entries before any limit is
                            // applied.
                            if (ToProcessValueLabel.InvokeRequired)
                            {
                                ToProcessValueLabel.Invoke(new MethodInvoker(delegate
                                {
                                    ToProcessValueLabel.Text = selectedFoldersId.Count.ToString();
                                }));
                            }
                            else
                            {
                                ToProcessValueLabel.Text = selectedFoldersId.Count.ToString();
                            }
                            currentCOunt = 0;
                            foreach (string availableFolder in selectedFoldersId)
                            {
                                try
                                {
                                    // One counter serves both as the ExportPublicFolderLimit count
                                    // and as the processed label, and it applies to mailbox and
                                    // public entries alike. It only advances when a limit is set.
                                    // With a limit of 0, every entry is exported and the processed
                                    // label stays at 0. With a limit of 2, the third entry reaches
                                    // count 3, so it and all later ones are skipped.
                                    if (Valuestore.ExportPublicFolderLimit != 0)
                                    {
                                        currentCOunt++;

                                    }
                                    if (currentCOunt > Valuestore.ExportPublicFolderLimit)
                                    {
                                        continue;
                                    }
                                    Folder exchangeFolder;
                                    DataTable logList1 = new DataTable();
                                    string currentFolderId = availableFolder;
                                    string mailboxName = "Public Folders";

                                    // Split('|') puts the folder id at index 0 and the owner at
                                    // index 1; any further parts are ignored.
                                    if (availableFolder.Contains('|'))
                                    {
                                        string[] fodlerdetails = availableFolder.Split('|');
                                        ownerSmtp = fodlerdetails[1];
                                        currentFolderId = fodlerdetails[0];
                                        // Unlike the foldertypes path, an owner that cannot be
                                        // impersonated is not skipped: impersonation is cleared
                                        // and the bind is attempted as the connecting account.
                                        bool Iscurrent = CheckImpersonation(Service, ownerSmtp);
                                        if (Iscurrent)
                                        {
                                            Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, ownerSmtp);
                                            try
                                            {
                                                Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                Service.HttpHeaders.Add("X-AnchorMailbox", ownerSmtp);
                                            }
                                            catch
                                            {
                                                //error
                                            }
                                        }
                                        else
                                        {
                                            Service.ImpersonatedUserId = null;
                                        }
                                        // Trim only affects the mailbox name passed to the export;
                                        // the untrimmed owner string is what impersonation and the
                                        // header received.
                                        mailboxName = ownerSmtp.Trim();
                                    }
                                    // Binding by FolderId loads the folder so its DisplayName is
                                    // available for the label. The id is trimmed first, so spaces
                                    // around the stored entry do not reach the bind.
                                    exchangeFolder = Folder.Bind(Service, new FolderId(currentFolderId.Trim()));
                                    if (ProcessedValueLabel.InvokeRequired)
                                    {
                                        ProcessedValueLabel.Invoke(new MethodInvoker(delegate
                                        {
                                            ProcessedValueLabel.Text = currentCOunt.ToString();
                                        }));
                                    }
                                    else
                                    {
                                        ProcessedValueLabel.Text = currentCOunt.ToString();
                                    }
                                    if (CurrentFolderValueLabel.InvokeRequired)
                                    {
                                        CurrentFolderValueLabel.Invoke(new MethodInvoker(
                                       delegate
                                       {
                                           CurrentFolderValueLabel.Text = exchangeFolder.DisplayName;
                                       }));
                                    }
                                    else
                                    {
                                        CurrentFolderValueLabel.Text = exchangeFolder.DisplayName;
                                    }

                                    // The chosen folder id is passed as the last argument, and
                                    // WellKnownFolderName.Inbox is passed as the folder type
                                    // whatever folder the id names.
                                    ExportFolderItems(ownerSmtp, Service, exchangeFolder, xmlDetails, exchangeMail, itemConditions, exportFolderRoot, mailboxName, ref logList1, WellKnownFolderName.Inbox, currentFolderId);

                                }
                                catch (Exception ex)
                                {
                                    // A failing entry, for example an id that no longer binds, is
                                    // logged and the next entry runs.
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse", ex.Message);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse", ex.Message);
                        }


                    }
                    // Serializes queryTimeList to QueryTime.xml under exportFolderPath, replacing
                    // any existing file. It is reached after either branch, or directly when
                    // SelectedFolderOption matches neither, because the per-level handlers above
                    // catch most failures.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(WriteQueryTimeList));
                    StreamWriter sw = new StreamWriter(exportFolderPath + "\\QueryTime.xml");
                    xmlSerializer.Serialize(sw, queryTimeList);
                    sw.Close();
                }
                catch (Exception ex)
                {

                    // Failures while starting the folder walk or while writing QueryTime.xml are
                    // logged here, and the method then returns.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_FolderCollStart", ex.Message);
                }

            }
            catch (Exception ex)
            {

                // Outermost handler, reached mainly by failures while creating the log folder or
                // resetting run state; the run ends after logging.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_start", ex.Message);
            }
        }
    }
}
