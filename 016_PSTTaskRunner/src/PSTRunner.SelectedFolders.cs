/*
 * Runs one scheduled Exchange export from the form. It clears the run counters, connects, and then
 * builds a list of folders in one of two modes chosen by xmlDetails.SelectedFolderOption. In
 * "foldertypes" mode each selected entry is a folder-type keyword, expanded for public folders,
 * for user mailboxes, or for every member of a distribution group. In "availablefolders" mode each
 * entry is a folder id, optionally paired with a mailbox address. Each folder is handed to
 * ExportPST in turn and awaited, while three labels show progress through Invoke. Failures are
 * logged at folder, recipient and mode level so the remaining work goes on, and the query times
 * are saved to XML at the end.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using MailExport;
using MailArchiver;
using System.Linq; 
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using Pelvera.Office.Application.Logging;
using System.Collections.ObjectModel;
using System.Security;
using System.Threading.Tasks;
using ExchangeMailExtractor;
using System.Xml.Serialization;
using System.Globalization;

namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {
        #region Methods
 
        #region Exchange2010P
        /// <summary>
        /// Works through its steps one at a time: reset, connect, collect folders, export, save
        /// query times. Each folder export is awaited before the next one starts, so exports never
        /// overlap within one call. Both levels of try/catch write failures to logFolder\Log rather
        /// than rethrowing them. The folderConditions parameter is not read anywhere in this body.
        /// </summary>
        public async System.Threading.Tasks.Task RunExchangetoSP(ExchangeService Service, MailArchiver.XmlDetails xmlDetails, List<ExchangeFolderMapping> folderConditions, List<RecipientDetails> recipientDetails, List<string> selectedFoldersId, List<ExchangeItemMapping> itemConditions, string exportFolderRoot)
        {
            try
            {
                // The log folder is created first because every catch block below points the error
                // log at logFolder\Log.
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // These counters are fields of the form rather than locals, so they are zeroed
                // here before any export in this run starts. That keeps totals from an earlier run
                // from being carried into this one. queryTimeList is also replaced, so
                // QueryTime.xml at the end holds only this run's entries.
                queryTimeList = new WriteQueryTimeList();
                totalRecords = 0;
                FoldersProcessed = 0;
                failedRecords = 0;
                SkippedRecords = 0;
                RecordstobeOverwritten = 0;
                RecordstobeModified = 0;
                ModifiedRecords = 0;
                RecordsTobeAdded = 0;
                AddedRecords = 0;
                OverWrittenRecords = 0;
                // "hh" is the 12-hour clock and there is no AM/PM marker, so 15:05:09 is written
                // as 030509. The invariant culture keeps the digits the same on every machine
                // locale.
                currentTaskStatus = DateTime.Now.ToString("yyyyMMdd-hhmmss", System.Globalization.CultureInfo.InvariantCulture);               
                // A failure in GetInput or Connect is only logged, and the method carries on with
                // the Service it was given. errorMsg picks up em.strError here and may be replaced
                // later by ConnectToMFA, which takes it by ref.
                ExchangeMail em = new ExchangeMail();
                string errorMsg = string.Empty;
                try
                {
                    em.GetInput();
                    em.Connect(Service);
                    errorMsg = em.strError;
                }
                catch (Exception exc)
                {
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_!online", exc.Message);
                    
                }
                // Everything from folder collection through the QueryTime.xml write sits in this
                // try. An exception that escapes a mode therefore also skips the XML write.
                try
                {
                    // findFolderResults is declared once and reused by every paging loop below.
                    // Each loop reads MoreAvailable from the page it just fetched.
                    FindFoldersResults findFolderResults = null;

                    // The comparison is exact and case-sensitive. The two mode checks are separate
                    // ifs rather than an else-if, but each tests a different value, so at most one
                    // of them runs.
                    if (xmlDetails.SelectedFolderOption == "foldertypes")
                    {
                        List<string> folderTypes = new List<string>();

                        // folderTypes points at the same list as selectedFoldersId. In this mode
                        // the entries are folder-type keywords, not folder ids.
                        folderTypes = selectedFoldersId;

                        // These are the lowercase display names of the standard mailbox folders.
                        // The "custom" type compares folder.DisplayName.ToLower() against this
                        // list and keeps only the folders whose names are not in it.
                        List<string> customFolderType = new List<string>();
                        customFolderType.AddRange(new string[] {

                        "inbox",
                        "drafts",
                        "sent items",
                        "deleted items",
                        "calendar",
                        "contacts",
                        "journal",
                        "junk e-mail",
                        "junk mail",
                        "notes",
                        "junk email",
                        "outbox",
                        "rss feeds",
                        "sync issues",
                        "conflicts",
                        "local failures",
                        "server failures",
                        "tasks",
                        "search folders",
                        "unread mail",
                        "top of information store",
                        "quick step settings",
                        "junk email",
                        "conversation action settings"
                    });

                        // publicCount is declared outside the folder-type loop, so the public
                        // folder limit applies to the whole run. Only the "publicfolders" branch
                        // increments it.
                        int publicCount = 0;

                        // Each keyword is handled in its own try, so a failing type is logged
                        // under "foreachrecipdetails" and the next type still runs.
                        foreach (string folderType in folderTypes)
                        {

                            try
                            {

                                // offset and MsgCount are reset for each folder type. MsgCount is
                                // shared by direct users and by members of expanded groups within
                                // that type, so both draw on the same mailbox limit.
                                int offset = 0;
                                int MsgCount = 0;
                                // Each FindFolders call asks for at most 100 folders. offset then
                                // moves forward by 100 for the next page.
                                const int pageSize = 100;

                                bool morefolders = true;

                                // The collection holds the folders found so far, in the order they
                                // will be exported: the root first, then results page by page.
                                Collection<Microsoft.Exchange.WebServices.Data.Folder> filteredCollection = new Collection<Folder>();


                                // "publicfoldersrecursive" and "messagefoldersrecursive" are
                                // flags, not folders. They are skipped as entries and read only
                                // through folderTypes.Contains in the other iterations. They must
                                // match exactly, while "publicfolders" below is matched
                                // case-insensitively.
                                if (folderType != "publicfoldersrecursive" && folderType != "messagefoldersrecursive")
                                {

                                    // Public folders are collected once for the whole run, not per
                                    // recipient, and they are exported with an empty recipient
                                    // string.
                                    if (folderType.ToLower() == "publicfolders")
                                    {
                                        // Paging trace: with 230 child folders, pages are fetched
                                        // at offsets 0, 100 and 200. The third page returns 30
                                        // folders with MoreAvailable false, which ends the loop.
                                        while (morefolders)
                                        {

                                            // This view uses the default shallow traversal, so
                                            // each page lists only direct children of the root.
                                            // Deeper levels are reached only through
                                            // GetSubFolders.
                                            FolderView folderView = new FolderView(pageSize, offset);

                                            // This bind runs on every page, but the root is added
                                            // to the collection only with the first page.
                                            Folder rootfolder = Folder.Bind(Service, ParseWellKnownFolder(folderType));
                                            // The root folder is added with the first page and is
                                            // not counted against ExportPublicFolderLimit. The
                                            // count shown on detailLabel therefore includes it.
                                            if (offset == 0)
                                                filteredCollection.Add(rootfolder);
                                            findFolderResults = Service.FindFolders(ParseWellKnownFolder(folderType), folderView);

                                            foreach (Microsoft.Exchange.WebServices.Data.Folder folder in findFolderResults.Folders)
                                            {
                                                try
                                                {

                                                    // A limit of 0 means no limit: publicCount stays 0
                                                    // and the check "0 <= 0" passes for every folder.
                                                    // With a limit of 2, the third child gets count 3
                                                    // and is left out. Counting still goes on for later
                                                    // pages.
                                                    if (Valuestore.ExportPublicFolderLimit != 0)
                                                        publicCount++;

                                                    // Only these top-level children are counted.
                                                    // Subfolders added by GetSubFolders do not raise
                                                    // publicCount in this loop.
                                                    if (publicCount <= Valuestore.ExportPublicFolderLimit)
                                                    {
                                                        filteredCollection.Add(folder);

                                                        // Recursion happens only when the recursive flag was
                                                        // selected. It also needs an extra FindFolders call
                                                        // on this folder to show that the folder has
                                                        // children.
                                                        if (folderTypes.Contains("publicfoldersrecursive") && folder.FindFolders(folderView).TotalCount > 0)
                                                        {
                                                            GetSubFolders(folder, filteredCollection);
                                                        }
                                                    }
                                                }
                                                catch (Exception subFolExc)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", subFolExc.Message);
                                                
                                                }

                                            }

                                            // The offset moves only while the server reports more
                                            // results, so the loop ends on the first page with
                                            // MoreAvailable false.
                                            if (!findFolderResults.MoreAvailable)
                                            {
                                                morefolders = false;
                                            }
                                            if (morefolders)
                                            {
                                                offset += pageSize;
                                            }
                                        }

                                        // WinForms controls must be updated on the thread that
                                        // created them. When this code runs on another thread,
                                        // each label write is sent through Invoke, and that call
                                        // waits until the UI thread has applied the text.
                                        if (detailLabel.InvokeRequired)
                                        {
                                            detailLabel.Invoke(new MethodInvoker(delegate
                                            {
                                                detailLabel.Text = filteredCollection.Count.ToString();
                                            }));

                                        }
                                        else
                                        {
                                            detailLabel.Text = filteredCollection.Count.ToString();
                                        }

                                        // currentCOunt is the 1-based position of the folder being
                                        // exported. It is shown on infoLabel against the total on
                                        // detailLabel.
                                        int currentCOunt = 0;

                                        // A folder that fails to export is logged and skipped, and
                                        // the loop moves on to the next folder in the collection.
                                        foreach (Folder folder in filteredCollection)
                                        {
                                            try
                                            {
                                                currentCOunt++;

                                                if (infoLabel.InvokeRequired)
                                                {
                                                    infoLabel.Invoke(new MethodInvoker(delegate
                                                    {
                                                        infoLabel.Text = currentCOunt.ToString();
                                                    }));

                                                }
                                                else
                                                {
                                                    infoLabel.Text = currentCOunt.ToString();
                                                }

                                                if (currentFolderLabel.InvokeRequired)
                                                {
                                                    currentFolderLabel.Invoke(new MethodInvoker(delegate
                                                    {
                                                        currentFolderLabel.Text = folder.DisplayName;
                                                    }));

                                                }
                                                else
                                                {
                                                    currentFolderLabel.Text = folder.DisplayName;
                                                }


                                                Folder pelveraPublicmailFolder = Folder.Bind(Service, folder.Id);


                                                // Public folders are exported with an empty
                                                // recipient string and false as the last argument.
                                                // The mailbox and available-folder paths pass true.
                                                await ExportPST(xmlDetails, folder, Service, "", itemConditions, exportFolderRoot, false);
                                            }
                                            catch (Exception exc)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", exc.Message);

                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Every non-public folder type is applied to each
                                        // recipient in turn. A failure for one recipient is caught
                                        // by the per-recipient handler below, and the next
                                        // recipient still runs.
                                        foreach (RecipientDetails recipient in recipientDetails)
                                        {
                                            try
                                            {


                                                // smtpAddress is expected as "address||kind". Empty
                                                // parts are dropped, so a value without "||" leaves
                                                // one element, and smtpParts[1] then throws. The
                                                // per-recipient catch logs that.
                                                string[] smtpParts = recipient.smtpAddress.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                                                // The kind is compared case-insensitively with
                                                // "user". Any other kind is treated as a
                                                // distribution group whose members are found through
                                                // remote PowerShell.
                                                if (smtpParts[1].ToLower() == "user")
                                                {
                                                    // This is the same limit rule as for public folders:
                                                    // with ExportMailBoxLimit 0, MsgCount stays 0 and
                                                    // every mailbox passes. With a limit of 3, the
                                                    // fourth mailbox in this folder type is skipped.
                                                    if (Valuestore.ExportMailBoxLimit != 0)
                                                        MsgCount++;

                                                    if (MsgCount <= Valuestore.ExportMailBoxLimit)
                                                    {

                                                        // TryImpersonateUser receives the whole
                                                        // "address||kind" string. The impersonated id and
                                                        // the anchor header below use only the address part.
                                                        if (TryImpersonateUser(Service,recipient.smtpAddress))
                                                        {
                                                            // When impersonation is refused, ImpersonatedUserId is
                                                            // cleared and only the connecting account's own
                                                            // mailbox is exported; any other recipient is skipped.
                                                            Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpParts[0]);
                                                            try
                                                            {
                                                                // The header is removed and then added again so that
                                                                // it holds a single value for the current mailbox.
                                                                // EWS uses X-AnchorMailbox to route impersonated
                                                                // requests. A failure here is swallowed, and
                                                                // impersonation stays set.
                                                                Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                                Service.HttpHeaders.Add("X-AnchorMailbox", smtpParts[0]);
                                                            }
                                                            catch { }
                                                        }
                                                        else
                                                        {
                                                            // Clearing the impersonated id makes sure the
                                                            // previous recipient's identity is not reused for
                                                            // this recipient's calls.
                                                            Service.ImpersonatedUserId = null;
                                                            if (!string.Equals(smtpParts[0], xmlDetails.OnlineUserName, StringComparison.OrdinalIgnoreCase))
                                                                continue;
                                                        }

                                                        // The collection and paging state are rebuilt for
                                                        // each mailbox. Each recipient's folders are
                                                        // gathered and exported on their own, and
                                                        // detailLabel shows that mailbox's count.
                                                        filteredCollection = new Collection<Folder>();

                                                        morefolders = true;
                                                        offset = 0;


                                                        while (morefolders)
                                                        {
                                                            FolderView folderView = new FolderView(pageSize, offset);

                                                            // Deep traversal returns every descendant of the
                                                            // root through the same paged results, instead of
                                                            // only direct children. No separate recursion is
                                                            // needed for mailboxes.
                                                            if (folderTypes.Contains("messagefoldersrecursive"))
                                                            {
                                                                folderView.Traversal = FolderTraversal.Deep;
                                                            }

                                                            // As in the public branch, the root is bound on
                                                            // every page but added only with the first page.
                                                            Folder rootfolder = Folder.Bind(Service, ParseWellKnownFolder(folderType));
                                                            if (offset == 0)
                                                                filteredCollection.Add(rootfolder);

                                                            findFolderResults = Service.FindFolders(ParseWellKnownFolder(folderType), folderView);

                                                            foreach (Microsoft.Exchange.WebServices.Data.Folder folder in findFolderResults.Folders)
                                                            {
                                                                try
                                                                {
                                                                    // Filter example for "custom": a child named
                                                                    // "Projects" is kept, while "Sent Items" lowercases
                                                                    // to "sent items" and is dropped. The root bound
                                                                    // above is added without this filter.
                                                                    if (folderType == "custom")
                                                                    {
                                                                        if (customFolderType.Contains(folder.DisplayName.ToLower()))
                                                                        {
                                                                            continue;
                                                                        }
                                                                        else
                                                                            filteredCollection.Add(folder);
                                                                    }
                                                                    else
                                                                        filteredCollection.Add(folder);
                                                                }
                                                                catch (Exception subFolExc)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", subFolExc.Message);
                                                                
                                                                }

                                                            }
                                                            if (!findFolderResults.MoreAvailable)                                                            
                                                            {
                                                                morefolders = false;
                                                            }
                                                            if (morefolders)
                                                            {
                                                                offset += pageSize;
                                                            }
                                                        }

                                                        // The total shown here counts this mailbox's root
                                                        // plus its kept folders.
                                                        if (detailLabel.InvokeRequired)
                                                        {
                                                            detailLabel.Invoke(new MethodInvoker(delegate
                                                            {
                                                                detailLabel.Text = filteredCollection.Count.ToString();
                                                            }));

                                                        }
                                                        else
                                                        {
                                                            detailLabel.Text = filteredCollection.Count.ToString();
                                                        }
                                                        // currentCOunt starts again at 0 for each recipient,
                                                        // so infoLabel counts within the current mailbox
                                                        // only.
                                                        int currentCOunt = 0;

                                                        foreach (Folder folder in filteredCollection)
                                                        {
                                                            try
                                                            {
                                                                currentCOunt++;

                                                                if (infoLabel.InvokeRequired)
                                                                {
                                                                    infoLabel.Invoke(new MethodInvoker(delegate
                                                                    {
                                                                        infoLabel.Text = currentCOunt.ToString();
                                                                    }));

                                                                }
                                                                else
                                                                {
                                                                    infoLabel.Text = currentCOunt.ToString();
                                                                }

                                                                if (currentFolderLabel.InvokeRequired)
                                                                {
                                                                    currentFolderLabel.Invoke(new MethodInvoker(delegate
                                                                    {
                                                                        currentFolderLabel.Text = recipient.displayName + " : " + folder.DisplayName;
                                                                    }));

                                                                }
                                                                else
                                                                {
                                                                    currentFolderLabel.Text = recipient.displayName + " : " + folder.DisplayName;
                                                                }

                                                                Folder pelveraPublicmailFolder = Folder.Bind(Service, folder.Id);

                                                                // The full recipient string, including its "||kind"
                                                                // suffix, is passed to ExportPST together with true.
                                                                await ExportPST(xmlDetails, folder, Service, recipient.smtpAddress, itemConditions, exportFolderRoot, true);
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", exc.Message);

                                                            }

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Group expansion: the password for
                                                    // exportSettings.OnlineUserName is copied character
                                                    // by character into a SecureString, because
                                                    // PSCredential accepts only a SecureString. The
                                                    // credential comes from exportSettings, while the
                                                    // fallback check above uses
                                                    // xmlDetails.OnlineUserName.
                                                    SecureString securePasswordFromPassword = new SecureString();
                                                    string ConnectionUri = "https://outlook.office365.com/powershell-liveid/";
                                                    Runspace runspace = null;

                                                    NetworkCredential nc = (NetworkCredential)new ProfileManager().GetNetworkCredential(exportSettings.OnlineUserName);

                                                    string pass = nc.Password;
                                                    for (int i = 0; i < pass.Length; i++)
                                                    {
                                                        char c = pass[i];

                                                        securePasswordFromPassword.AppendChar(c);
                                                    }

                                                    PSCredential creds = new PSCredential(exportSettings.OnlineUserName, securePasswordFromPassword);
                                                    // The connection targets the Exchange Online remote
                                                    // PowerShell endpoint with the Microsoft.Exchange
                                                    // configuration, using the credential built above.
                                                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);

                                                    // Without MFA, a new runspace is opened for each
                                                    // group and closed again in the finally below. If
                                                    // the helper returns it closed, it is opened here.
                                                    if (!Valuestore.UseMFA)
                                                    {
                                                        MailSuite.Support.Common.OpenRunspace(exportSettings.OnlineUserName, nc.Password, ConnectionUri, out runspace, connInfo, "");

                                                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                                        {
                                                            runspace.Open();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With MFA, the runspace is cached in
                                                        // Valuestore.RegularRunspace and reused across
                                                        // groups and runs. A new connection is made only
                                                        // when there is none yet or when the cached one has
                                                        // reached the Closed state.
                                                        if (Valuestore.RegularRunspace == null)
                                                        {
                                                            MailSuite.Support.Common.ConnectToMFA(ref errorMsg, out runspace, "");
                                                            Valuestore.RegularRunspace = runspace;
                                                        }
                                                        else
                                                        {
                                                            runspace = Valuestore.RegularRunspace;
                                                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                                            {
                                                                MailSuite.Support.Common.ConnectToMFA(ref errorMsg, out runspace, "");
                                                                Valuestore.RegularRunspace = runspace;
                                                            }
                                                        }
                                                    }

                                                    PowerShell powershell = null;
                                                    try
                                                    {
                                                        // Get-DistributionGroupMember lists the members of
                                                        // the group named by the address part. ResultSize
                                                        // "unlimited" stops the cmdlet from cutting off
                                                        // large groups at its default size.
                                                        powershell = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                                                        powershell.AddParameter("-Identity", smtpParts[0]);
                                                        powershell.AddParameter("-ResultSize", "unlimited");
                                                        powershell.Runspace = runspace;

                                                        Collection<PSObject> PSOutputcollection = powershell.Invoke();

                                                        // A null or empty result means no member mailboxes
                                                        // are exported for this group, and nothing is
                                                        // logged.
                                                        if (PSOutputcollection != null && PSOutputcollection.Count > 0)
                                                        {

                                                            foreach (var PSObject in PSOutputcollection)
                                                            {
                                                                try {
                                                                    // Members share MsgCount with the direct users of
                                                                    // this folder type. Example with a limit of 3, one
                                                                    // user and a five-member group: the user takes count
                                                                    // 1, members one and two take 2 and 3, and the rest
                                                                    // get 4 and up and are skipped.
                                                                    if (Valuestore.ExportMailBoxLimit != 0)
                                                                        MsgCount++;

                                                                    if (MsgCount <= Valuestore.ExportMailBoxLimit)
                                                                    {
                                                                        // Each member is handled in its own try. A missing
                                                                        // PrimarySmtpAddress or a failed bind is logged, and
                                                                        // the next member still runs.
                                                                        string smtpAddress = PSObject.Properties["PrimarySmtpAddress"].Value.ToString();

                                                                        // Members are impersonated by their plain address.
                                                                        // If that is refused, only the connecting account's
                                                                        // own mailbox is exported, as for direct users.
                                                                        if (TryImpersonateUser(Service, smtpAddress))
                                                                        {
                                                                            Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                                                                            try
                                                                            {
                                                                                Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                                                Service.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                                                                            }
                                                                            catch { }
                                                                        }
                                                                        else
                                                                        {
                                                                            Service.ImpersonatedUserId = null;
                                                                            if (!string.Equals(smtpAddress, xmlDetails.OnlineUserName, StringComparison.OrdinalIgnoreCase))
                                                                                continue;
                                                                        }

                                                                        // Each member's folders are collected from scratch,
                                                                        // following the same paging and "custom" filtering
                                                                        // rules as the direct-user path.
                                                                        filteredCollection = new Collection<Folder>();

                                                                        morefolders = true;
                                                                        offset = 0;
                                                                        while (morefolders)
                                                                        {
                                                                            FolderView folderView = new FolderView(pageSize, offset);

                                                                            if (folderTypes.Contains("messagefoldersrecursive"))
                                                                            {
                                                                                folderView.Traversal = FolderTraversal.Deep;
                                                                            }

                                                                            Folder rootfolder = Folder.Bind(Service, ParseWellKnownFolder(folderType));
                                                                            if (offset == 0)
                                                                                filteredCollection.Add(rootfolder);

                                                                            findFolderResults = Service.FindFolders(ParseWellKnownFolder(folderType), folderView);

                                                                            foreach (Microsoft.Exchange.WebServices.Data.Folder folder in findFolderResults.Folders)
                                                                            {
                                                                                try
                                                                                {
                                                                                    if (folderType == "custom")
                                                                                    {
                                                                                        if (customFolderType.Contains(folder.DisplayName.ToLower()))
                                                                                        {
                                                                                            continue;
                                                                                        }
                                                                                        else
                                                                                            filteredCollection.Add(folder);
                                                                                    }
                                                                                    else
                                                                                        filteredCollection.Add(folder);
                                                                                }
                                                                                catch (Exception subFolExc)
                                                                                {
                                                                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", subFolExc.Message);
                                                                                
                                                                                }

                                                                            }
                                                                            if (!findFolderResults.MoreAvailable)
                                                                            {
                                                                                morefolders = false;
                                                                            }
                                                                            if (morefolders)
                                                                            {
                                                                                offset += pageSize;
                                                                            }
                                                                        }

                                                                        if (detailLabel.InvokeRequired)
                                                                        {
                                                                            detailLabel.Invoke(new MethodInvoker(delegate
                                                                            {
                                                                                detailLabel.Text = filteredCollection.Count.ToString();
                                                                            }));

                                                                        }
                                                                        else
                                                                        {
                                                                            detailLabel.Text = filteredCollection.Count.ToString();
                                                                        }
                                                                        int currentCOunt = 0;


                                                                        // Export for a member proceeds as for a direct user.
                                                                        // The label shows the member address, and ExportPST
                                                                        // receives the member's plain address.
                                                                        foreach (Folder folder in filteredCollection)
                                                                        {
                                                                            try
                                                                            {
                                                                                currentCOunt++;

                                                                                if (infoLabel.InvokeRequired)
                                                                                {
                                                                                    infoLabel.Invoke(new MethodInvoker(delegate
                                                                                    {
                                                                                        infoLabel.Text = currentCOunt.ToString();
                                                                                    }));

                                                                                }
                                                                                else
                                                                                {
                                                                                    infoLabel.Text = currentCOunt.ToString();
                                                                                }

                                                                                if (currentFolderLabel.InvokeRequired)
                                                                                {
                                                                                    currentFolderLabel.Invoke(new MethodInvoker(delegate
                                                                                    {
                                                                                        currentFolderLabel.Text = smtpAddress + " : " + folder.DisplayName;
                                                                                    }));

                                                                                }
                                                                                else
                                                                                {
                                                                                    currentFolderLabel.Text = smtpAddress + " : " + folder.DisplayName;
                                                                                }

                                                                                Folder pelveraPublicmailFolder = Folder.Bind(Service, folder.Id);

                                                                                await ExportPST(xmlDetails, folder, Service, smtpAddress, itemConditions, exportFolderRoot, true);
                                                                            }
                                                                            catch (Exception exc)
                                                                            {
                                                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", exc.Message);

                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                                catch (Exception exc)
                                                                {
                                                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse_filteredCollection", exc.Message);
                                                                }
                                                            }

                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure in the group lookup or the runspace
                                                        // setup drops this whole group, and the error is
                                                        // logged under its own module names.
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
                                                    }
                                                    finally
                                                    {
                                                        try
                                                        {
                                                            // Only the non-MFA runspace is closed and disposed
                                                            // here. The MFA runspace stays in Valuestore so
                                                            // later groups can reuse it. If PowerShell.Create
                                                            // failed, powershell is still null, and the failure
                                                            // of the Dispose call is caught and logged.
                                                            if (!Valuestore.UseMFA)
                                                            {
                                                                if (runspace != null)
                                                                {
                                                                    runspace.Close();
                                                                    runspace.Dispose();
                                                                    runspace = null;
                                                                }
                                                            }
                                                            powershell.Dispose();
                                                            powershell = null;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PSTRunner - runspace", ex.Message);
                                                        }
                                                    }

                                                    // Clearing these locals does not affect the cached
                                                    // MFA runspace, which remains reachable through
                                                    // Valuestore.
                                                    runspace = null;
                                                    powershell = null;
                                                }

                                            }
                                            catch (Exception exc)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_!online", exc.Message);

                                            }

                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foreachrecipdetails", ex.Message);
                            }
                        }

                    }


                    // In this mode each entry is a folder id, written either as "id" or as
                    // "id|address". The address tells which mailbox to impersonate before binding.
                    if (xmlDetails.SelectedFolderOption == "availablefolders")
                    {
                        try
                        {
                            // recipientSmtp is declared outside the loop. An entry without '|'
                            // therefore keeps the address of the last entry that had one, or an
                            // empty string if none did.
                            string recipientSmtp = string.Empty;
                            string firstMailbox = string.Empty;

                            // For "msgtopst" the only mailbox exported is the first recipient's,
                            // and only if its kind is "user". Otherwise firstMailbox stays empty,
                            // and an entry matches only if its address part is empty. An empty
                            // recipientDetails list throws here, and the whole mode is logged and
                            // abandoned.
                            if (xmlDetails.TaskType == "msgtopst")
                            {
                                string[] smtpParts = recipientDetails[0].smtpAddress.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                                if (smtpParts[1].ToLower() == "user")
                                {
                                    firstMailbox = smtpParts[0];
                                }
                            }

                            // The total counts every selected entry, including entries skipped
                            // later by the limit or by the "msgtopst" rules.
                            if (detailLabel.InvokeRequired)
                            {
                                detailLabel.Invoke(new MethodInvoker(delegate
                                {
                                    detailLabel.Text = selectedFoldersId.Count.ToString();
                                }));

                            }
                            else
                            {
                                detailLabel.Text = selectedFoldersId.Count.ToString();
                            }

                            // currentCOunt drives the public folder limit, while UICount is the
                            // position shown on infoLabel. The two differ once the limit starts
                            // skipping entries.
                            int currentCOunt = 0;
                            int UICount = 0;
                            foreach (string folderitem in selectedFoldersId)
                            {
                                try
                                {
                                    UICount++;

                                    // The limit counts only for "publictopst". For other task
                                    // types currentCOunt stays 0, so the check below passes for
                                    // any limit of zero or more.
                                    if (Valuestore.ExportPublicFolderLimit != 0 && xmlDetails.TaskType == "publictopst")
                                        currentCOunt++;

                                    if (currentCOunt <= Valuestore.ExportPublicFolderLimit)
                                    {
                                        string folderName = folderitem;
                                        
                                            // Impersonation is set before Folder.Bind, so the
                                            // folder id is resolved in that mailbox. Split('|')
                                            // keeps only the first two parts of the entry.
                                            if (folderitem.Contains('|'))
                                            {
                                                string[] folderitemAndRecipient = folderitem.Split('|');
                                                recipientSmtp = folderitemAndRecipient[1];
                                                folderName = folderitemAndRecipient[0];

                                                // As in the mailbox paths, a refused impersonation
                                                // clears the id, so the bind and export run as the
                                                // connecting account.
                                                if (TryImpersonateUser(Service, recipientSmtp))
                                                {
                                                    Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, recipientSmtp);
                                                    try
                                                    {
                                                        Service.HttpHeaders.Remove("X-AnchorMailbox");
                                                        Service.HttpHeaders.Add("X-AnchorMailbox", recipientSmtp);
                                                    }
                                                    catch { }
                                                }
                                                else
                                                    Service.ImpersonatedUserId = null;

                                                // Trimming happens after impersonation, so only the
                                                // comparison and export below see the trimmed
                                                // address.
                                                recipientSmtp = recipientSmtp.Trim();

                                            }                                                                                              

                                        // The id part is trimmed before it is bound. A bad or
                                        // unreachable id throws here, and the per-entry catch logs
                                        // it and moves on to the next entry.
                                        Microsoft.Exchange.WebServices.Data.Folder exchangeFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(Service, new FolderId(folderName.Trim()));

                                        if (infoLabel.InvokeRequired)
                                        {
                                            infoLabel.Invoke(new MethodInvoker(delegate
                                            {
                                                infoLabel.Text = UICount.ToString();
                                            }));

                                        }
                                        else
                                        {
                                            infoLabel.Text = UICount.ToString();
                                        }

                                        if (currentFolderLabel.InvokeRequired)
                                        {
                                            currentFolderLabel.Invoke(new MethodInvoker(delegate
                                            {
                                                currentFolderLabel.Text = exchangeFolder.DisplayName;
                                            }));

                                        }
                                        else
                                        {
                                            currentFolderLabel.Text = exchangeFolder.DisplayName;
                                        }




                                        // For "msgtopst", the entry has already been bound and
                                        // shown at this point. It is then skipped unless it
                                        // carries an address and that address, trimmed, equals
                                        // firstMailbox.
                                        if (xmlDetails.TaskType == "msgtopst")
                                        {
                                            if (!folderitem.Contains('|'))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                string[] folderitemAndRecipient = folderitem.Split('|');
                                                recipientSmtp = folderitemAndRecipient[1];
                                                folderName = folderitemAndRecipient[0];
                                            
                                                // The entry is split again here, so recipientSmtp is
                                                // untrimmed once more. The comparison trims it, but
                                                // ExportPST receives the value as split.
                                                if (recipientSmtp.Trim() == firstMailbox)
                                                {
                                                    await ExportPST(xmlDetails, exchangeFolder, Service, recipientSmtp, itemConditions, exportFolderRoot, true);
                                                }
                                            }
                                        }
                                        else
                                        {

                                            // Other task types export every entry within the
                                            // limit, passing the current or last seen address, or
                                            // an empty string for entries that never had one.
                                            await ExportPST(xmlDetails, exchangeFolder, Service, recipientSmtp, itemConditions, exportFolderRoot, true);
                                        }

                                        

                                    }
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse", exc.Message);

                                }
                            }


                        }
                        catch (Exception exc)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_foldertypeselse", exc.Message);

                        }
                    }

                    // QueryTime.xml in queryTimeFolder is overwritten with this run's
                    // queryTimeList. The write happens only if neither mode let an exception reach
                    // the enclosing catch.
                    XmlSerializer _serializer = new XmlSerializer(typeof(WriteQueryTimeList));
                    StreamWriter writer = new StreamWriter(queryTimeFolder + "\\QueryTime.xml");
                    _serializer.Serialize(writer, queryTimeList);
                    writer.Close();
                }
                catch (Exception exc)
                {
                    // This catch covers failures in folder collection and the QueryTime.xml write.
                    // Counters already updated by finished exports keep their values.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetosp_FolderCollStart", exc.Message);

                }
            }
            catch (Exception startExc)
            {
                // The outermost catch covers setup failures, such as creating the log folder or
                // building the ExchangeMail instance, before any folder work begins.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner","RunExchangetoSP_start", startExc.Message);

            }

        }
        #endregion

        #endregion
    }
}
