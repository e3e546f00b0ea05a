/*
 * Gathers mail for a distribution-group report by reading each member's Sent Items, Inbox and
 * optionally other folders through Exchange Web Services, and prepares the SQL Server or SQLite
 * table the sent-item rows go into. A PowerShell helper supplies the inputs: the group's members,
 * its send-as trustees and the mailboxes granted send-on-behalf rights. The two folder-walking
 * methods share one pattern: for each address they set or clear impersonation on the shared
 * exchangeService field, bind the well-known folder, collect extra folders according to the
 * Valuestore switches, page items through findsetups, and hand any matches to dataCollection.
 * Errors are logged per folder and per member so one failure does not stop the run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using System.Data.SqlClient;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System.Data.SQLite;

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : Form
    {
        /// <summary>
        /// Walks the Sent Items (and optional sub- and custom folders) of every member plus every
        /// send-as trustee and writes matching items through
        /// dataCollection.GetDisGroupSendAsUserSentMails. Members is extended in place, so the
        /// caller's collection also holds the trustees afterwards.
        /// </summary>
        void GetSubFoldersofDistributionGroup(string selectedOption, string grpMailbox, SearchFilter SearchFilter, ExchangeService service, string formName, System.Collections.ObjectModel.Collection<PSObject> sendas, System.Collections.ObjectModel.Collection<string> Members, bool Internal)
        {
            // The incoming formName is replaced, so every log entry from this method carries this
            // label whatever the caller passed.
            formName = "DistributionGroupSentitemsOperations()";
            int progresscount = 0;
            // True until the first folder that yields items has been written; it is then cleared
            // for the rest of the run, across all members.
            bool flag = true;
            string mbxname = string.Empty;

            // For Send As List of Users
            if (sendas.Count != 0)
            {
                foreach (var data in sendas)
                {
                    // Each send-as entry's Trustee is appended unless already present, so an
                    // address that is both a member and a trustee is processed only once.
                    mbxname = data.Properties["Trustee"].Value.ToString();
                    if (!Members.Contains(mbxname))
                    {
                        Members.Add(mbxname);
                    }
                }
            }

            // Counts members processed so far; with 5 entries in Members the label reads (3/5)
            // while the third is fetched.
            progresscount = 0;
            foreach (string email in Members)
            {
                progresscount++;                
                try
                {
                    // Invoke blocks until the UI thread has run the delegate, so the label always
                    // shows the current count before the slow EWS calls start.
                    if (this.InvokeRequired)
                    {
                        this.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                        {
                            lblCurrentFolder.Text = string.Format("Fetching items from {0} member's Sent Items ({1}/{2})...", grpMailbox, progresscount, Members.Count);
                        });
                    }
                    else
                    {
                        lblCurrentFolder.Text = string.Format("Fetching items from {0} member's Sent Items ({1}/{2})...", grpMailbox, progresscount, Members.Count);
                    }

                    // The shared service is impersonated only when the check passes. Otherwise the
                    // impersonation is cleared, so a value left over from the previous member does
                    // not carry into this bind, and a member other than the signed-in account is
                    // skipped. X-AnchorMailbox is removed before it is added again because the
                    // header collection rejects a duplicate key; any failure there is ignored.
                    if (dataCollection.CheckImpersonation(exchangeService, email))
                    {
                        exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                        try
                        {
                            exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                            exchangeService.HttpHeaders.Add("X-AnchorMailbox", email);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        exchangeService.ImpersonatedUserId = null;
                        if (!string.Equals(email, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    // Binding uses the exchangeService field, not the service parameter; the
                    // parameter is only passed on to dataCollection. A failed bind is caught by
                    // the outer per-member catch and the next member is tried.
                    Folder sentitems = Folder.Bind(exchangeService, WellKnownFolderName.SentItems);
                    List<Item> ItemsInFolder = new List<Item>();
                    FindItemsResults<Item> findResults = null;
                    // Paging state for findsetups, declared once per member and reset for every
                    // folder in the loop below.
                    int offset = 0;
                    int pageSize = 100;
                    bool moreItems = true;
                    Collection<Folder> allfolders = new Collection<Folder>();
                    // Sent Items itself is always the first entry, so it is searched even when
                    // both folder switches are off.
                    allfolders.Add(sentitems);

                    try
                    {
                        if (Valuestore.IsSubfoldersIncluded == true)
                        {
                            // A deep traversal with int.MaxValue as page size asks for every
                            // descendant folder in a single call.
                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            // System folders are dropped by exact, case-sensitive display-name
                            // match; a folder called "purges" in lower case would still be kept.
                            foreach (Folder folderlist in exchangeService.FindFolders(WellKnownFolderName.SentItems, folderView).Folders.AsEnumerable().Where(x => x.DisplayName != "Recoverable Items" && x.DisplayName != "Purges" && x.DisplayName != "Versions" && x.DisplayName != "DiscoveryHolds"  && x.DisplayName != "PersonMetadata" && x.DisplayName != "Calendar Logging").Select(x => x))
                            {
                                try
                                {
                                    // Folders are de-duplicated by folder Id, so two folders with
                                    // the same name in different places are both kept.
                                    if (allfolders.Cast<Folder>().Where(x => x.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                        allfolders.Add(folderlist);

                                    // One extra FindFolders call per folder; only folders that
                                    // report children are handed to GetSubFOlders, which adds to
                                    // allfolders through the ref argument.
                                    if (folderlist.FindFolders(folderView).TotalCount > 0)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref allfolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one folder is logged and the loop moves on to
                                    // the next folder.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, formName, ex.Message);
                                }
                            }
                        }

                        if (Valuestore.IsCustomfoldersIncluded == true)
                        {
                            // Names are stored in lower case and compared against the lowered
                            // display name, so "Junk Email" and "junk email" are both treated as
                            // default folders.
                            List<string> defaultfoldernames = new List<string> { "inbox", "drafts", "sent items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings"};

                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            // Custom folders are found from the message-folder root, so this
                            // covers the whole mailbox tree rather than only Sent Items.
                            foreach (Folder folderlist in exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, folderView).Folders.AsEnumerable().Where(x => x.DisplayName != "Recoverable Items" && x.DisplayName != "Purges" && x.DisplayName != "Versions" && x.DisplayName != "DiscoveryHolds" && x.DisplayName != "PersonMetadata" && x.DisplayName != "Calendar Logging").Select(x => x))
                            {
                                try
                                {
                                    // Example: a folder "Projects" lowers to "projects", is not in
                                    // the list and is added; a folder "Inbox" lowers to "inbox"
                                    // and is left out. The Id check stops a folder already found
                                    // under Sent Items from being added twice.
                                    if (!defaultfoldernames.Contains(folderlist.DisplayName.ToLower()) && allfolders.Cast<Folder>().Where(x => x.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                        allfolders.Add(folderlist);

                                    // Children are walked only when the subfolder switch is also
                                    // on; a default folder that was skipped above still has its
                                    // children walked here.
                                    if (folderlist.FindFolders(folderView).TotalCount > 0 && Valuestore.IsSubfoldersIncluded == true)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref allfolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, formName, ex.Message);
                                }
                            }
                        }

                        // Loop through all folders
                        foreach (Folder f in allfolders)
                        {
                            // The paging state is shared across folders, so moreItems, offset,
                            // findResults and the item list are reset for each folder.
                            moreItems = true;
                            offset = 0;
                            findResults = null;
                            ItemsInFolder.Clear();
                            // findsetups gets the folder, the caller's filter and the item list,
                            // with the paging values passed by reference.
                            findsetups(SearchFilter, f, ItemsInFolder, ref findResults, ref offset, pageSize, ref moreItems);

                            // If Items are available - Write the items
                            if (ItemsInFolder.Count != 0)
                            {
                                // The current member address and folder are passed with each
                                // batch, so rows can be attributed to who sent them and where they
                                // were found.
                                dataCollection.GetDisGroupSendAsUserSentMails(ItemsInFolder, grpMailbox, selectedOption, email, service, flag, Internal, f);
                                // Example: member one has no matches and member two's first folder
                                // has items; only that call receives true.
                                flag = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures while building the folder list or paging, so the rest
                        // of this member's folders are abandoned but later members still run.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, formName, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, formName, ex.Message);
                }
            }
        }

        /// <summary>
        /// For each group member returned by PowerShell, searches the Inbox (and optional sub- and
        /// custom folders) for items addressed to the group and writes them through
        /// dataCollection.CollectDistributionGroupMembersInboxMails. Each non-empty member address
        /// is also added to Members, so the same collection can feed the sent-items pass.
        /// </summary>
        void DistributionGroupInboxOperations(string selectedOption, string grpMailbox, SearchFilter SearchFilter, ExchangeService service, string formName, System.Collections.ObjectModel.Collection<PSObject> results, System.Collections.ObjectModel.Collection<string> Members, bool Internal, string fromDate)
        {
            // For making the sending and Inbox uniformed start
            int progresscount = 0;
            // Not changed in this method, so every write call here receives true.
            bool flag = true;
            progresscount = 0;
            // Progress here counts PowerShell results, not Members, so the total is the group's
            // member count.
            foreach (var result in results)
            {
                progresscount++;
                // Invoke runs synchronously on the UI thread, so the label shows this member's
                // count before the folder work begins.
                if (this.InvokeRequired)
                {
                    this.Invoke((System.Windows.Forms.MethodInvoker)delegate()
                    {
                        lblCurrentFolder.Text = string.Format("Fetching items from {0} member's Inbox ({1}/{2})...", grpMailbox, progresscount, results.Count);
                    });
                }
                else
                {
                    lblCurrentFolder.Text = string.Format("Fetching items from {0} member's Inbox ({1}/{2})...", grpMailbox, progresscount, results.Count);
                }

                try {
#pragma warning disable
                    // A member whose DisplayName or PrimarySmtpAddress is missing or null throws
                    // here; the outer catch logs it and the member is skipped.
                    string memberName = result.Properties["DisplayName"].Value.ToString();
                    string email = result.Properties["PrimarySmtpAddress"].Value.ToString();
#pragma warning restore

                    // An empty address is not added to Members, and later the search is not built
                    // for it, so nothing is written for that member.
                    if (email != "")
                    {
                        if (!Members.Contains(email))
                            Members.Add(email);
                    }

                    // For making the sending and Inbox uniformed end

                    if (dataCollection.CheckImpersonation(exchangeService, email))
                    {
                        exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                        try
                        {
                            exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                            exchangeService.HttpHeaders.Add("X-AnchorMailbox", email);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // Only the signed-in account's own Inbox can be read without
                        // impersonation; another member is skipped.
                        exchangeService.ImpersonatedUserId = null;
                        if (!string.Equals(email, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }

                    // Binds through the exchangeService field using whatever impersonation was
                    // just set or cleared.
                    Folder inbox = Folder.Bind(exchangeService, WellKnownFolderName.Inbox);

                    // For Getting the folder path
                    ExtendedPropertyDefinition MsgId = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                    // First-class properties plus the extended property, so Load below fetches
                    // that property along with the usual folder fields.
                    PropertySet mId = new PropertySet(BasePropertySet.FirstClassProperties);
                    mId.Add(MsgId);
                    Collection<Folder> allinboxfolders = new Collection<Folder>();
                    // The Inbox itself is always searched, even with both folder switches off.
                    allinboxfolders.Add(inbox);

                    try
                    {
                        if (Valuestore.IsSubfoldersIncluded == true)
                        {
                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            // Same deep, single-call traversal and system-folder exclusion as the
                            // sent-items pass, rooted at the Inbox.
                            foreach (Folder folderlist in exchangeService.FindFolders(WellKnownFolderName.Inbox, folderView).Folders.AsEnumerable().Where(x => x.DisplayName != "Recoverable Items" && x.DisplayName != "Purges" && x.DisplayName != "Versions" && x.DisplayName != "DiscoveryHolds" && x.DisplayName != "PersonMetadata" && x.DisplayName != "Calendar Logging").Select(x => x))
                            {
                                try
                                {
                                    if (allinboxfolders.Cast<Folder>().Where(x => x.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                        allinboxfolders.Add(folderlist);

                                    // Only folders that report children are passed to
                                    // GetSubFOlders, which extends allinboxfolders through the ref
                                    // argument.
                                    if ( folderlist.FindFolders(folderView).TotalCount > 0)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref allinboxfolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logged under a fixed label; the loop continues with the next
                                    // folder.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, "distributioninboxoperations - subfolder", ex.Message);
                                }
                            }
                        }

                        if (Valuestore.IsCustomfoldersIncluded == true)
                        {
                            List<string> defaultfoldernames = new List<string> { "inbox", "drafts", "sent items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" };

                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            // Custom folders are searched from the message-folder root, skipping
                            // default names compared in lower case and any folder Id already
                            // collected.
                            foreach (Folder folderlist in exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, folderView).Folders.AsEnumerable().Where(x => x.DisplayName != "Recoverable Items" && x.DisplayName != "Purges" && x.DisplayName != "Versions" && x.DisplayName != "DiscoveryHolds" && x.DisplayName != "PersonMetadata" && x.DisplayName != "Calendar Logging").Select(x => x))
                            {
                                try
                                {
                                    if (!defaultfoldernames.Contains(folderlist.DisplayName.ToLower()) && allinboxfolders.Cast<Folder>().Where(x => x.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                        allinboxfolders.Add(folderlist);

                                    // Children of custom folders are walked only when the
                                    // subfolder switch is also on.
                                    if (folderlist.FindFolders(folderView).TotalCount > 0 && Valuestore.IsSubfoldersIncluded == true)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref allinboxfolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(FrmAnalyticsStatus.ModuleName, "distributioninboxoperations - subfolder", ex.Message);
                                }
                            }
                        }

                        // Loop through all folders
                        foreach (Folder folderplist in allinboxfolders)
                        {
                            // For Getting the folder path - Start
                            List<Item> ItemsInFolder = new List<Item>();
                            // Item list and results are declared inside the loop, so each folder
                            // starts with an empty list.
                            FindItemsResults<Item> findResults = null;

                            string msgId;
                            // The extended property is only present after the folder is loaded
                            // with a property set that includes it. If TryGetProperty finds
                            // nothing, msgId stays null and Encoding.GetBytes throws; the catch
                            // around this block logs that, and the folder is skipped.
                            try
                            {
                            // Reloads the folder from the server with the property set that
                            // includes the extended property.
                            folderplist.Load(mId);
                            folderplist.TryGetProperty(MsgId, out msgId);
#pragma warning disable
                            // The string is turned into its UTF-16LE bytes and printed as
                            // dash-separated hex; for "AB" that is "41-00-42-00".
                            string s = BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(msgId));
#pragma warning restore
                            // Every "FE-FF" byte pair in the dashed text is replaced by "5C-00"
                            // before the dashes go.
                            s = s.Replace("FE-FF", "5C-00");
                            // With the dashes removed "41-00-42-00" becomes "41004200", an
                            // even-length hex string ready for ConvertHexToBytes.
                            s = s.Replace("-", "");

                            // Convert Hex Value to Byte Array
                            byte[] array = ConvertHexToBytes(s);

                            // Convert Byte Array to String
                            Encoding unicode = Encoding.Unicode;
                            // Decodes the adjusted bytes back to UTF-16LE; the result is handed to
                            // the write call with this folder's items.
                            msgId = unicode.GetString(array);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, formName + "- 1", ex.Message);
                                // A folder whose property cannot be read or converted is skipped
                                // without searching its items.
                                continue;
                            }
                            // For Getting the folder path - End

                            int offset = 0;
                            int pageSize = 100;
                            bool moreItems = true;

                            try
                            {
                                // The filter is only built for a non-empty address; otherwise
                                // ItemsInFolder stays empty and nothing is written.
                                if (email != "" )
                                {
                                    List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                                    List<SearchFilter> searchFilterBookingForCollection = new List<SearchFilter>();
#pragma warning disable

                                    // For extracting sent items from Inbox
                                    SearchFilter ToAddressFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, selectedOption);
                                    // Substring matches on the display text of To and Cc, against
                                    // both selectedOption and grpMailbox.
                                    SearchFilter ToPrimaryaddFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, grpMailbox);
                                    SearchFilter CcAddressFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, selectedOption);
                                    SearchFilter CcPrimaryAddFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, grpMailbox);

                                    searchFilterBookingForCollection.Add(ToAddressFilter);
                                    searchFilterBookingForCollection.Add(ToPrimaryaddFilter);
                                    searchFilterBookingForCollection.Add(CcAddressFilter);
                                    searchFilterBookingForCollection.Add(CcPrimaryAddFilter);
                                    // Any one of the four matches is enough: an item whose Cc text
                                    // contains the group name but whose To text does not still
                                    // qualifies.
                                    SearchFilter searchfilterinbox = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterBookingForCollection);
#pragma warning restore

                                    searchFilterCollection.Add(SearchFilter);
                                    searchFilterCollection.Add(searchfilterinbox);

                                    // The caller's filter must also hold, so an item must pass it
                                    // and at least one of the four To/Cc tests.
                                    SearchFilter inboxsearchfilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection);

                                    findsetups(inboxsearchfilter, folderplist, ItemsInFolder, ref findResults, ref offset, pageSize, ref moreItems);
                                }
                                // If Items are available - Write the items
                                if (ItemsInFolder.Count != 0)
                                {
                                    // msgId is the converted value from the step above for this
                                    // folder.
                                    dataCollection.CollectDistributionGroupMembersInboxMails(ItemsInFolder, memberName, email, service, grpMailbox, selectedOption, flag, Internal, folderplist, msgId);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in one folder's search or write is logged and the next
                                // folder is tried.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, formName + "- 1", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures while collecting the folder list, so this member's
                        // remaining work is dropped.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, formName + "- 2", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // Outermost per-member catch; the loop continues with the next PowerShell
                    // result.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, formName + "- 2", ex.Message);
                }
            }
        }
        /// <summary>
        /// Turns a hex string into bytes two characters at a time: "0A1B" gives a 2-byte array,
        /// "0A" to 10 and "1B" to 27. An odd-length input makes the last Substring throw.
        /// </summary>
        private static byte[] ConvertHexToBytes(string hex)
        {
            byte[] array = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                array[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return array;
        }

        /// <summary>
        /// Runs one Exchange PowerShell query for a distribution group, chosen by operationType, on
        /// a plain or MFA runspace, and returns its objects. For GetMembers it also adds the user
        /// principal names of send-on-behalf delegates to members.
        /// </summary>
        static Collection<PSObject> CheckPermissionsForDistributionGroup(Collection<PSObject> results, string grpMalibox, string Cmdlet_Parms, string operationType, Runspace rsDisrtributionGroups, ref Collection<string> members)
        {
            // The incoming results argument is ignored; the method always starts from an empty
            // collection.
            results = new Collection<PSObject>();
            PowerShell powerShellInstance = null;
            WSManConnectionInfo connectionInfo = null;
            // Set only when this method opens the runspace itself; only that runspace is disposed
            // at the end.
            bool ownsRunspace = false;

            if (!Valuestore.UseMFA)
            {
                if (rsDisrtributionGroups == null)
                {
                    ownsRunspace = true;
                    // Opens a runspace with the stored credentials and URL when the caller passed
                    // none.
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out rsDisrtributionGroups, connectionInfo, "");
                }

                // A runspace that exists but is closed is reopened rather than replaced.
                if (rsDisrtributionGroups.RunspaceStateInfo.State == RunspaceState.Closed)
                {
                    rsDisrtributionGroups.Open();
                }
            }
            else
            {
                string adminUrl = string.Empty;
                // With MFA the runspace is cached in Valuestore.RegularRunspace and reused across
                // calls; it is never disposed here.
                if (Valuestore.RegularRunspace == null)
                {
                    Common.ConnectToMFA(ref adminUrl, out rsDisrtributionGroups, "");
                    Valuestore.RegularRunspace = rsDisrtributionGroups;
                }
                else
                {
                    rsDisrtributionGroups = Valuestore.RegularRunspace;
                    if (rsDisrtributionGroups.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        // A closed cached runspace is replaced by a fresh MFA connection, and the
                        // cache is updated.
                        Common.ConnectToMFA(ref adminUrl, out rsDisrtributionGroups, "");
                        Valuestore.RegularRunspace = rsDisrtributionGroups;
                    }
                }
            }

            try
            {
                // Queries run only for these two report names; for any other report the method
                // returns an empty collection.
                if (Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportName == "Response Time Summary for Distribution Group")
                {
                    if (operationType == "GetMembers")
                    {
                        // GetMembers lists the group's members with no result-size limit.
                        powerShellInstance = PowerShell.Create().AddCommand("Get-Distributiongroupmember");
                        powerShellInstance.AddParameter("-identity", grpMalibox);
                        powerShellInstance.AddParameter("-ResultSize", "unlimited");
                    }
                    else if (operationType == "GetSendasUsers")
                    {
                        powerShellInstance = null;
                        // GetSendasUsers lists recipient permissions on the group; the caller
                        // reads each entry's Trustee.
                        powerShellInstance = PowerShell.Create().AddCommand("Get-RecipientPermission");
                        powerShellInstance.AddParameter("Identity", grpMalibox);
                        powerShellInstance.AddParameter("ResultSize", "unlimited");
                    }
                    else if (operationType == "GetSendonBehalf")
                    {
                        // GetSendonBehalf runs Get-Mailbox against the group identity.
                        powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                        powerShellInstance.AddParameter("Identity", grpMalibox);
                        powerShellInstance.AddParameter("ResultSize", "unlimited");
                    }

                    results = new Collection<PSObject>();
                    // For any other operationType powerShellInstance is still null, so this line
                    // throws, the outer catch logs it and the empty collection is returned.
                    powerShellInstance.Runspace = rsDisrtributionGroups;
                    results = powerShellInstance.Invoke();

                    // For GetMembers, the group's send-on-behalf delegates are resolved too, while
                    // results still holds the member list.
                    if (operationType == "GetMembers")
                    {
                        PowerShell powerShellInstanceForGrp = null;
                        powerShellInstanceForGrp = PowerShell.Create().AddCommand("Get-DistributionGroup");
                        powerShellInstanceForGrp.AddParameter("-identity", grpMalibox);
                        powerShellInstanceForGrp.AddParameter("-ResultSize", "unlimited");

                        Collection<PSObject> resultsmailbox; resultsmailbox = new Collection<PSObject>();
                        powerShellInstanceForGrp.Runspace = rsDisrtributionGroups;
                        resultsmailbox = powerShellInstanceForGrp.Invoke();
                        foreach (var data in resultsmailbox)
                        {
                            // GrantSendOnBehalfTo holds the delegate identities.
                            var PrincipalId = data.Properties["GrantSendOnBehalfTo"];
                            PSObject linePrintResource = null;
                            try
                            {
                                linePrintResource = PrincipalId.Value as PSObject;
                            }
                            catch
                            { }

                            List<string> content = new List<string>();
                            // Each delegate entry is turned to a string when the value is
                            // enumerable; otherwise content stays empty and nothing more is
                            // fetched.
                            var baseObject = linePrintResource.BaseObject;
                            if (baseObject is System.Collections.IEnumerable)
                            {
                                var enumerator = ((System.Collections.IEnumerable)baseObject).GetEnumerator();
                                while (enumerator.MoveNext())
                                {
                                    content.Add(enumerator.Current.ToString());
                                }
                            }

                            foreach (var member in content)
                            {
                                try
                                {
                                    powerShellInstance = null;
                                    // Each delegate identity is looked up with Get-Mailbox to get
                                    // its user principal name.
                                    powerShellInstance = PowerShell.Create().AddCommand("Get-Mailbox");
                                    powerShellInstance.AddParameter("Identity", member);
                                    powerShellInstance.AddParameter("ResultSize", "unlimited");
                                    Collection<PSObject> resultsmailboxs; resultsmailboxs = new Collection<PSObject>();
                                    powerShellInstance.Runspace = rsDisrtributionGroups;
                                    resultsmailboxs = powerShellInstance.Invoke();

                                    foreach (var data1 in resultsmailboxs)
                                    {
                                        // The user principal name is added to the caller's members
                                        // list only if it is not already there.
                                        string email = data1.Properties["UserPrincipalName"].Value.ToString();
                                        string memberName = data1.Properties["Identity"].Value.ToString();
                                        if (!members.Contains(email))
                                            members.Add(email);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed lookup for one delegate is logged and the remaining
                                    // delegates are still processed.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckPermissionsForUserMailbox", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and whatever results holds at that point is
                // returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmAnalyticsStatus", "Generate Date", ex.Message);
            }
            // A runspace passed in by the caller, or the cached MFA one, is left open for reuse.
            if (ownsRunspace && rsDisrtributionGroups != null)
                rsDisrtributionGroups.Dispose();
            return results;
        }


        /// <summary>
        /// Makes sure the sent-items table exists with eight columns, then deletes all rows, so
        /// each run starts from an empty table. Both branches need their connection already open
        /// and close it at the end, so a later writer must reopen it.
        /// </summary>
        void CreateSentitems(string TableName, SqlConnection cn, SQLiteConnection SQLitecn)
        {
            string s = "";
            // Only SQL Server and SQLite are handled; any other database type leaves the table
            // untouched.
            if (Valuestore.DBType == Database_Type.Microsoft_SQL)
            {
                // The existence check receives both connections and the oledbconn field, with the
                // database type choosing which one is used.
                if (!Common.DoesTableExistInDatabase(TableName, cn, oledbconn, SQLitecn, Valuestore.DBType))
                {
                    // Text columns use nvarchar(Max) and [Sent Time] is Datetime, matching the
                    // SQLite layout below.
                    SqlCommand dc = new SqlCommand(string.Format("Create Table {0}([Shared Mailbox Name] nvarchar(Max),[Mail Type] nvarchar(Max),[From Address] nvarchar(Max),[To Address] nvarchar(Max),[CC] nvarchar(Max),[Sent Time] Datetime,[Subject] nvarchar(Max),[In Reply To] nvarchar(Max))", TableName), cn);
                    dc.ExecuteNonQuery();
                }

                // Removes every existing row, including rows from an earlier run.
                s = string.Format("Delete From {0}", TableName);
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandText = s;
                sqlCommand.Connection = cn;
                sqlCommand.ExecuteNonQuery();
                // Closes the caller's connection once the table has been emptied.
                cn.Close();
            }
            else if (Valuestore.DBType == Database_Type.SQLite)
            {
                if (!Common.DoesTableExistInDatabase(TableName, cn, oledbconn, SQLitecn, Valuestore.DBType))
                {
                    // Same eight columns for SQLite; nvarchar carries no length here.
                    SQLiteCommand defCommand = new SQLiteCommand(string.Format("Create Table {0}([Shared Mailbox Name] nvarchar,[Mail Type] nvarchar,[From Address] nvarchar,[To Address] nvarchar,[CC] nvarchar,[Sent Time] Datetime,[Subject] nvarchar,[In Reply To] nvarchar)", TableName), SQLitecn);
                    defCommand.ExecuteNonQuery();
                }

                // Empties the SQLite table the same way as the SQL Server branch.
                s = string.Format("Delete from {0}", TableName);
                SQLiteCommand commandForDelete = new SQLiteCommand(s);
                commandForDelete.CommandText = s;
                commandForDelete.Connection = SQLitecn;
                commandForDelete.ExecuteNonQuery();
                // Closes the SQLite connection, so the caller must reopen it before inserting.
                SQLitecn.Close();
            }
        }
    }
}
