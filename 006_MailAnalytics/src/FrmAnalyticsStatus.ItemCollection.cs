/*
 * Gathers mail items for each selected mailbox or group and feeds them, folder by folder, into one
 * of three response-time report builders chosen by Valuestore.ReportName. A remote PowerShell
 * runspace is opened or reused first and later passed to the builders. For each Valuestore entry
 * whose ObjectType matches ReportObjectType, the code impersonates that mailbox and builds a list
 * of folders: the Inbox, plus subfolders and custom folders when those options are on. It then
 * pages through the items that match the caller's filter combined with a recipient filter. Running
 * totals and first-call flags are passed by ref so they carry from one builder call to the next.
 * Status labels are updated through Invoke when the code runs off the UI thread.
 */
#region References

using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

#endregion References

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : Form
    {
        #region Export

        /// <summary>
        /// Walks every selected entry whose ObjectType equals ReportObjectType, collects the messages addressed
        /// to it in each chosen folder, and hands them to the report builder named by
        /// Valuestore.ReportName. Failures are logged per folder, so one bad folder or mailbox does
        /// not stop the rest.
        /// </summary>
        public void Getitemcollections(ExchangeService Service, SearchFilter Filter, string exceedtimetype, int Exceedtimevalue)
        {
            // Declared outside the try so the finally block can close it.
            Runspace runspace = null;
            try
            {
                int TotalNumberofSelectedUsers = 0;
                int noofmailboxprocessing = 0;
                // Set false after the first shared-mailbox or distribution-group builder call, so
                // only that call receives true. This holds for every later folder and every later
                // mailbox in the run.
                bool GetUserinboxRecords = true;
                // Set false after the first distribution-group call, so only that call sees true.
                bool PopulateDisGroup = true;
                bool inactivegroup = true;

                #region Connecting exchange online powershell

                // PSCredential only accepts a SecureString, so the stored plain-text password is
                // copied into one character by character.
                SecureString securePassword = new SecureString();
                string password = Valuestore.Password;
                for (int index = 0; index < password.Length; index++)
                {
                    securePassword.AppendChar(password[index]);
                }

                try
                {
                    PSCredential credential = new PSCredential(Valuestore.UserName, securePassword);
                    // Holds the remote endpoint and credential. OpenRunspace receives it on the
                    // non-MFA path.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                    string connectionUri = "https://outlook.office365.com/powershell-liveid/";
                    // Without MFA a runspace is opened from the stored user name and password on
                    // every call. If it comes back Closed, it is opened here before use.
                    if (!Valuestore.UseMFA)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, connectionUri, out runspace, connectionInfo, "");
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string mfaMessage = string.Empty;
                        // With MFA the runspace is cached in Valuestore.RegularRunspace and reused
                        // across calls. A new MFA connection is made only when there is none yet
                        // or the cached one has closed.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref mfaMessage, out runspace, "");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Common.ConnectToMFA(ref mfaMessage, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A connection failure is logged and collection still goes on, passing on
                    // whatever runspace value was obtained to the builders.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - tryopenrunspace", ex.Message);
                }

                #endregion Connecting exchange online powershell

                TotalNumberofSelectedUsers = Valuestore.Userinboxconversationsummary.Where(userslist => userslist.ObjectType.ToString() == ReportObjectType).Count();

                foreach (Valuestore.UserSelectionInputs userlist in Valuestore.Userinboxconversationsummary)
                {
                    #region Get exchange user collections

                    // WinForms controls may only be touched on their UI thread, so a call from a
                    // worker thread marshals the label update through Invoke.
                    if (InvokeRequired)
                    {
                        Invoke((MethodInvoker)(() => lblProgress.Text = ""));
                    }
                    else
                    {
                        lblProgress.Text = "";
                    }

                    string type = userlist.ObjectType;
                    // Entries of any other object type are passed over without touching the
                    // service or the labels beyond the reset above.
                    if (ReportObjectType == type)
                    {
                        // Counts each matching entry, including ones later skipped for missing
                        // rights or an unbindable Inbox.
                        noofmailboxprocessing++;
                        #region Impersonation

                        // Distribution-group reports leave the service identity as it is. Their
                        // mailbox access goes through the group-member path further down instead.
                        if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup" && Valuestore.ReportName != "Response Time Summary for Distribution Group")
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getitemcollections-1", userlist.EmailAddress);
                            if (dataCollection.CheckImpersonation(Service, userlist.EmailAddress))
                            {
                                // Later binds and searches on Service run as this SMTP address
                                // until another entry sets a different one.
                                Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, userlist.EmailAddress);
                                try
                                {
                                    // HttpHeaders is keyed by name, so the previous mailbox's
                                    // anchor header is removed before this one is added. Any
                                    // failure here is ignored, and the impersonation set above
                                    // still applies.
                                    Service.HttpHeaders.Remove("X-AnchorMailbox");
                                    Service.HttpHeaders.Add("X-AnchorMailbox", userlist.EmailAddress);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Without impersonation rights, binds and searches run as the
                                // signed-in account, so only that account's own mailbox is read;
                                // another mailbox is skipped.
                                Service.ImpersonatedUserId = null;
                                if (!string.Equals(userlist.EmailAddress, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                                    continue;
                            }
                        }

                        #endregion Impersonation

                        WellKnownFolderName rootfolderid = WellKnownFolderName.Inbox;
                        Folder folderinbox;
                        try
                        {
                            // The bind runs under the identity just set, so it opens the
                            // impersonated mailbox's Inbox.
                            folderinbox = Folder.Bind(Service, rootfolderid);
                        }
                        catch (Exception ex)
                        {
                            // A mailbox whose Inbox cannot be bound is logged and skipped, so the
                            // mailboxes after it are still collected.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - bind", ex.Message);
                            continue;
                        }

                        #region PropertyDefinition/PropertySet for folder path.

                        // The extended property 0x66B5 is added to the first-class properties so
                        // each folder's Load returns it in the same request.
                        ExtendedPropertyDefinition additionalPropDefinition = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                        PropertySet itempropertyset = new PropertySet(BasePropertySet.FirstClassProperties) { additionalPropDefinition };

                        #endregion PropertyDefinition/PropertySet for folder path.

                        // The Inbox is always first. The subfolder and custom-folder steps only
                        // append to this list.
                        Collection<Folder> AllFolders = new Collection<Folder>();
                        AllFolders.Add(folderinbox);

                        #region Subfolder

                        if (Valuestore.IsSubfoldersIncluded)
                        {
                            Collection<Folder> subfoldercollection = new Collection<Folder>();

                            // A page size of int.MaxValue asks for every folder in one call, and
                            // Deep traversal returns all descendants of the Inbox, not just its
                            // direct children.
                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            foreach (Folder folderlist in Service.FindFolders(rootfolderid, folderView).Folders.AsEnumerable().Where(t => t.DisplayName != "Schedule+ EMS Interop").Select(t => t))
                            {
                                try
                                {
                                    // Comparing by UniqueId keeps a folder from being listed
                                    // twice, for example when it was already added by
                                    // GetSubFOlders for an earlier parent.
                                    if (AllFolders.Cast<Folder>().Where(p => p.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                    {
                                        AllFolders.Add(folderlist);
                                    }
                                    // The child query reuses the same deep view, and any result at
                                    // all hands the folder to GetSubFOlders. AllFolders is passed
                                    // by ref so it can append to the shared list.
                                    if (folderlist.FindFolders(folderView).TotalCount > 0)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref AllFolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one subfolder is logged and the loop moves on
                                    // to the next.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - subfolder", ex.Message);
                                }
                            }
                        }

                        #endregion Subfolder

                        #region Custom folders

                        if (Valuestore.IsCustomfoldersIncluded)
                        {
                            List<string> SeletctallfodertadNames = new List<string>();
                            // Names are compared in lower case. For example, a folder shown as
                            // "Sent Items" becomes "sent items" and is left out, while "Projects"
                            // is kept. A repeated entry in the list has no effect on Contains.
                            SeletctallfodertadNames.AddRange(new[] { "inbox", "drafts", "sent items", "calendar","contacts","journal","junk e-mail","junk mail","notes","junk email",
                            "outbox","rss feeds","sync issues","conflicts","local failures","server failures","tasks","search folders","unread mail","top of information store","quick step settings","junk email","conversation action settings" });

                            Collection<Folder> customfodler = new Collection<Folder>();

                            FolderView folderView = new FolderView(int.MaxValue);
                            folderView.Traversal = FolderTraversal.Deep;

                            // Searching from the mailbox root reaches folders outside the Inbox
                            // tree, which is where custom folders beside the standard ones are
                            // found.
                            WellKnownFolderName rootfolderid2 = WellKnownFolderName.MsgFolderRoot;
                            foreach (Folder folderlist in Service.FindFolders(rootfolderid2, folderView).Folders.AsEnumerable().Where(t => t.DisplayName != "Schedule+ EMS Interop").Select(t => t))
                            {
                                try
                                {
                                    if (!SeletctallfodertadNames.Contains(folderlist.DisplayName.ToLower()) && AllFolders.Cast<Folder>().Where(p => p.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0)
                                    {
                                        AllFolders.Add(folderlist);
                                    }
                                    // A custom folder's children are followed only when the
                                    // subfolder option is also on.
                                    if (folderlist.FindFolders(folderView).TotalCount > 0 && Valuestore.IsSubfoldersIncluded)
                                    {
                                        dataCollection.GetSubFOlders(folderlist, ref AllFolders);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - subfolder", ex.Message);
                                }
                            }
                        }

                        #endregion Custom folders

                        #region Calculation Setup

                        // These counters are declared inside the per-entry loop, so they start at
                        // zero for each mailbox. They are passed by ref to the builders and keep
                        // adding up across that mailbox's folders.
                        bool IsifromExchangeserver = true;
                        int totalservercount = 0;
                        int totalexternalservercount = 0;
                        int totalFollowupCount = 0;
                        int Totalexceedwithservertime = 0;
                        int Totalexceed = 0;
                        int Totalinternalexceed = 0;
                        int TotalvalueCount = 0;
                        int TotalvalueCount1 = 0;
                        int noofmailscount = 0;
                        // Counts folders handled so far for this mailbox, giving the 1-based
                        // position shown in the status label.
                        int processingmailboxcount = 0;
                        int sharedservercount = 0;
                        int sharedexternalservercount = 0;
                        int sharedFollowupCount = 0;
                        int sharedexceedwithservertime = 0;
                        int sharedexceed = 0;
                        int sharedinternalexceed = 0;
                        int sharedvalueCount = 0;

                        #endregion Calculation Setup
                        // Each folder loads its extra property, decodes its path, collects its
                        // matching items, and then goes to the builder chosen by ReportName.
                        foreach (Folder folderlist in AllFolders)
                        {
                            object additionalPropValue = null;

                            #region Getting more properties

                            folderlist.Load(itempropertyset);
                            // TryGetProperty leaves additionalPropValue null when the folder has
                            // no value. The null is replaced by an empty string in the decoding
                            // below.
                            folderlist.TryGetProperty(additionalPropDefinition, out additionalPropValue);

                            #endregion Getting more properties

                            // The folder path property comes back with FE-FF as its separator
                            // bytes; rewriting them to 5C-00 turns each separator into a backslash
                            // before the hex is decoded again. A folder with no value for the
                            // property is still collected, with an empty folder path.
                            string conv = Encoding.Unicode.GetString(ConvertHexToBytes(BitConverter.ToString(Encoding.Unicode.GetBytes((string)additionalPropValue ?? string.Empty)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            // Passed as the folder name argument to whichever builder runs.
                            string exf = string.Empty;

                            try
                            {
                                exf = conv;
                            }
                            catch
                            {
                            }

                            string EmailAddress = userlist.EmailAddress;
                            string UserName = userlist.UserName;
                            // Reset to the folder count before each builder call, because the
                            // builders receive it by ref.
                            int noOfFolders = AllFolders.Count;
                            processingmailboxcount++;

                            #region Gather items with filter

                            try
                            {
                                if (InvokeRequired)
                                {
                                    Invoke((MethodInvoker)(() =>
                                    {
                                        lblStatus.Text = string.Format("Collecting report data for {0}...", userlist.EmailAddress);
                                        // For the third of five folders named Archive, the label
                                        // reads "Folder Name: Archive (3/5)".
                                        lblCurrentObject.Text = string.Format("Folder Name: {2} ({0}/{1})", processingmailboxcount, AllFolders.Count, folderlist.DisplayName);
                                    }));
                                }
                                else
                                {
                                    lblStatus.Text = string.Format("Collecting report data for {0}...", userlist.EmailAddress);
                                    lblCurrentObject.Text = string.Format("Folder Name: {2} ({0}/{1})", processingmailboxcount, AllFolders.Count, folderlist.DisplayName);
                                }

                                // A new list per folder, so each builder call sees only the
                                // current folder's items.
                                List<Item> Mailsitemcollection = new List<Item>();
                                FindItemsResults<Item> findResults = null;
                                int offSet = 0;
                                // Items are requested 100 at a time. A folder with 250 matches
                                // takes three requests, at offsets 0, 100 and 200.
                                int itemPageSize = 100;
                                bool moreAvailable = true;

                                try
                                {
                                    SearchFilter searchFilter;
                                    // With Cc excluded, an item matches when the caller's Filter
                                    // holds and the To display line contains either the mailbox's
                                    // address or its user name.
                                    if (Valuestore.ExcludeCcRecipient)
                                    {
                                        List<SearchFilter> searchFilterCollection1 = new List<SearchFilter>();

                                        List<SearchFilter> searchFilterCollection1_1 = new List<SearchFilter>();
                                        {
                                            // Both address and user name are searched because the
                                            // display line may show either form of the recipient.
                                            SearchFilter sf = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, userlist.EmailAddress);
                                            SearchFilter sf_1 = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, userlist.UserName);

                                            searchFilterCollection1_1.Add(sf);
                                            searchFilterCollection1_1.Add(sf_1);
                                        }

                                        SearchFilter searchToOrFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection1_1);
                                        searchFilterCollection1.Add(Filter);
                                        searchFilterCollection1.Add(searchToOrFilter);

                                        searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection1);

                                        // offSet, moreAvailable and findResults are created fresh for each
                                        // folder, so paging restarts at zero for every folder.
                                        findsetups(searchFilter, folderlist, Mailsitemcollection, ref findResults, ref offSet, itemPageSize, ref moreAvailable);
                                    }
                                    else
                                    {
                                        // Without the Cc exclusion, the recipient part also
                                        // accepts the address or user name found in the Cc display
                                        // line. That gives four OR terms, all combined with AND
                                        // against Filter.
                                        List<SearchFilter> searchFilterCollection1 = new List<SearchFilter>();

                                        List<SearchFilter> searchFilterCollection1_1 = new List<SearchFilter>();
                                        {
                                            SearchFilter sf1 = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, userlist.EmailAddress);
                                            SearchFilter sf1_1 = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, userlist.UserName);

                                            SearchFilter sf2 = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, userlist.EmailAddress);
                                            SearchFilter sf2_1 = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, userlist.UserName);

                                            searchFilterCollection1_1.Add(sf1);
                                            searchFilterCollection1_1.Add(sf1_1);
                                            searchFilterCollection1_1.Add(sf2);
                                            searchFilterCollection1_1.Add(sf2_1);
                                        }

                                        SearchFilter searchToOrFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection1_1);
                                        searchFilterCollection1.Add(Filter);
                                        searchFilterCollection1.Add(searchToOrFilter);

                                        searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection1);

                                        findsetups(searchFilter, folderlist, Mailsitemcollection, ref findResults, ref offSet, itemPageSize, ref moreAvailable);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A search failure is logged, and the builder below still runs
                                    // with whatever items were gathered before the failure.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - 4", ex.Message);
                                }

                                #endregion Gather items with filter

                                #region Creating ICS

                                // Each report is recognised by either of two names, an underscore
                                // key or a display title. For any other name the items are
                                // gathered but no builder runs.
                                if (Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || Valuestore.ReportName == "Response Time for mails from External users")
                                {
                                    // The Total and count values are passed by ref, so this
                                    // mailbox's totals carry from folder to folder. The runspace
                                    // and the decoded folder path go along too.
                                    dataCollection.CollectInboxConversationSummary(Service, Mailsitemcollection, exceedtimetype, Exceedtimevalue, EmailAddress, UserName, sqliteconn, oledbconn, connection, Filter, folderlist, ref IsifromExchangeserver, ref totalservercount, ref totalexternalservercount, ref totalFollowupCount, ref Totalexceedwithservertime, ref Totalexceed, ref Totalinternalexceed, ref TotalvalueCount, ref TotalvalueCount1, ref noofmailscount, ref noOfFolders, runspace, exf);
                                }
                                else if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                                {
                                    string fromtablename = "TableSentMailItemsSharedMailbox";

                                    // Runs before every shared-mailbox builder call, naming the
                                    // table that the builder then reads through fromtablename.
                                    CreateSentitems(fromtablename, connection, sqliteconn);

                                    // Service is passed twice, in two argument positions of this
                                    // builder.
                                    dataCollection.GetResponseTimeSummaryForSharedMailbox(Service, Mailsitemcollection, exceedtimetype, Exceedtimevalue, EmailAddress, UserName, sqliteconn, oledbconn, connection, Valuestore.UserinboxinputDetails, fromtablename, GetUserinboxRecords, Service, ref sharedservercount, ref sharedexternalservercount, ref sharedFollowupCount, ref sharedexceedwithservertime, ref sharedexceed, ref sharedinternalexceed, ref sharedvalueCount, ref noofmailscount, ref noOfFolders, folderlist, exf);
                                    GetUserinboxRecords = false;
                                }
                                else if (Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportName == "Response Time Summary for Distribution Group")
                                {
                                    // The group is processed once for each folder in the list. Its
                                    // first-call flags are true only on the very first call of the
                                    // run.
                                    GetListofDistributionGroupMembers(userlist.EmailAddress, userlist.UserName, Filter, Service, exceedtimetype, Exceedtimevalue, GetUserinboxRecords, PopulateDisGroup, inactivegroup, runspace, folderlist, exf);
                                    PopulateDisGroup = false;
                                    GetUserinboxRecords = false;
                                    inactivegroup = false;
                                }

                                #endregion Creating ICS
                            }
                            catch (Exception ex)
                            {
                                // A failure in one folder's collection or report step is logged
                                // and the next folder is processed.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - 1", ex.Message);
                            }
                        }
                    }

                    #endregion Get exchange user collections
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-folder handlers, which ends processing of
                // every remaining entry.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - open", ex.Message);
            }
            finally
            {
                // Only the non-MFA runspace is closed and disposed here. The MFA runspace stays
                // cached in Valuestore.RegularRunspace for the next call.
                if (!Valuestore.UseMFA)
                {
                    if (runspace != null)
                    {
                        // Close and Dispose are called together, and only when the runspace is not
                        // already Closed.
                        if (runspace.RunspaceStateInfo.State != RunspaceState.Closed)
                        {
                            runspace.Close();
                            runspace.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends matching items to Mailsitemcollection one page at a time until the server
        /// reports no more. moreAvailable and offSet are passed by ref, so after a normal finish moreAvailable is
        /// false and a second call with the same variables fetches nothing.
        /// </summary>
        private void findsetups(SearchFilter searchFilter, Folder filterFolder, List<Item> Mailsitemcollection, ref FindItemsResults<Item> findResults, ref int offSet, int itemPageSize, ref bool moreAvailable)
        {
            string methodName = "MailItemCollections()";
            try
            {
                // The loop ends only when the server reports no further matches, or when a request
                // throws.
                while (moreAvailable)
                {
                    // Each request asks for itemPageSize items starting at the current offset.
                    // With 250 matches, the pages hold 100, 100 and 50 items.
                    ItemView view = new ItemView(itemPageSize, offSet);
                    findResults = filterFolder.FindItems(searchFilter, view);

                    // Each page is appended, so the caller's list grows across pages and keeps
                    // earlier pages if a later request fails.
                    Mailsitemcollection.AddRange(findResults.Items);

                    if (InvokeRequired)
                    {
                        Invoke((MethodInvoker)(() => lblProgress.Text = "Collecting Mail items..."));
                    }
                    else
                    {
                        lblProgress.Text = "Collecting Mail items...";
                    }

                    if (findResults.MoreAvailable == false)
                    {
                        moreAvailable = false;
                    }

                    // The offset advances only while more pages remain. After the last page,
                    // offSet holds the start of that page.
                    if (moreAvailable)
                    {
                        offSet += itemPageSize;
                    }
                }
            }
            catch (Exception ex)
            {
                // An error ends paging for this folder. Items already added stay in the caller's
                // list.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }

        /// <summary>
        /// Fetches the group's members and send-as users through PowerShell, collects their mail,
        /// and then computes the group's response times. GetUserinboxRecords and inactivegroup are
        /// passed through to the data-collection calls unchanged.
        /// </summary>
        private void GetListofDistributionGroupMembers(string EmailAddress, string UserName, SearchFilter Filter, ExchangeService Service, string exceedtimetype, int Exceedtimevalue, bool GetUserinboxRecords, bool PopulateDisGroup, bool inactivegroup, Runspace runspace, Folder filterFolder, string foldername)
        {
            try
            {
                string methodName = "GetListofDistributionGroupMembers()";
                Collection<string> permissionDetails = new Collection<string>();

                Collection<PSObject> _totalmembers = new Collection<PSObject>();
                #region Get Distribution Group Members

                // Called first with the caller's first-call flag, before any membership query
                // runs.
                dataCollection.GetCollectionMemberinbox_DistributionGroup(GetUserinboxRecords);
                // Returns the member objects. permissionDetails is passed by ref and is then
                // reused by the send-as query and both collection steps.
                _totalmembers = CheckPermissionsForDistributionGroup(_totalmembers, EmailAddress, UserName, "GetMembers", runspace, ref permissionDetails);

                #endregion Get Distribution Group Members

                Collection<PSObject> sendasmembers = new Collection<PSObject>();

                #region Send As Distribution Group Members

                // With no members, the inbox collection and the send-as lookup are skipped. The
                // response-time calculation below still runs.
                if (_totalmembers.Count != 0)
                {
                    // foldername, the decoded folder path, is passed only to this member-inbox
                    // step.
                    DistributionGroupInboxOperations(EmailAddress, UserName, Filter, Service, methodName, _totalmembers, permissionDetails, GetUserinboxRecords, foldername);
                    // The send-as users are fetched only after the member inboxes have been
                    // processed, and are then handed to the subfolder step.
                    sendasmembers = CheckPermissionsForDistributionGroup(sendasmembers, EmailAddress, UserName, "GetSendasUsers", runspace, ref permissionDetails);
                    GetSubFoldersofDistributionGroup(EmailAddress, UserName, Filter, Service, methodName, sendasmembers, permissionDetails, GetUserinboxRecords);
                }

                #endregion Send As Distribution Group Members

                if (InvokeRequired)
                {
                    Invoke((MethodInvoker)(() => lblCurrentFolder.Text = "Analyzing mail responses ..."));
                }
                else
                {
                    lblCurrentFolder.Text = "Analyzing mail responses ...";
                }

                // Runs for every group, with or without members, using the flags passed in by
                // Getitemcollections.
                dataCollection.CollectDistributionGroupResponseTime(exceedtimetype, Exceedtimevalue, inactivegroup, UserName, EmailAddress, GetUserinboxRecords, Service);
            }
            catch (Exception ex)
            {
                // Any failure in the member, send-as or calculation steps is logged, and control
                // returns to the folder loop.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PopulateDistributionGroupRecords()", ex.Message);
            }
        }

        #endregion Export
    }
}
