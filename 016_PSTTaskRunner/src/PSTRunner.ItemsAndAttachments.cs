/*
 * Copies items out of Exchange folders through the EWS managed API into per-mailbox PST export
 * locations, and supplies helpers that read item fields, save attachments to disk and walk folder
 * trees. Export starts in ExportItemsAsync, which asks FindItemsAsync for all matching items,
 * drops ids already handled in the same call, rebinds each item through BindItem, maps it with
 * get_MapItem and hands its MIME content to Parser.AddMIMEMessageXPST under a folder named by
 * BuildPstPath. State is shared through the XmlDetails argument (cached root folder ids, page
 * size, per-user counters) and through class members such as logFolder, aggregationId and
 * foldername. The field getters, attachment savers and folder walkers catch and log their own
 * exceptions, so callers get an empty, zero, null or partial result rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using MailArchiver;
using MailExport;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using CommonUtils;
using Pelvera.PSTWriter;

namespace PSTTaskRunner
{
    public partial class PSTRunner
    {
        /// <summary>
        /// Runs passes until a pass yields no item not already seen in this call. Each pass fetches
        /// the whole matching set through FindItemsAsync, so a second pass normally returns only
        /// known ids, which filter out to nothing and end the loop; only items that appear in the
        /// folder in the meantime keep it going. A null result, which FindItemsAsync returns on
        /// error, is treated as empty and also ends the loop. Each item's write is attempted up to
        /// three times, and xmlDetails.userWiseprocessedCount grows once for each new item reached,
        /// whether or not it was written.
        /// </summary>
        private async System.Threading.Tasks.Task ExportItemsAsync(string recipientSmtp, ExchangeService Service, Folder folderName, XmlDetails xmlDetails, List<ExchangeItemMapping> itemConditions, string exportFolderRoot, bool IsImpersonated)
        {
            if (xmlDetails.TaskType != "msgtopstforpublicfolders")
            {
                Console.WriteLine("Getting Mail Items in Folder Id::" + folderName.DisplayName + "||" + folderName.Id);
            }
            else
            {
                Console.WriteLine("Getting Mail Items in Public Folder Id::" + folderName.DisplayName + "||" + folderName.Id);
            }
            List<Item> emails = new List<Item>();
            // The stored-id file must exist: File.ReadAllLines throws when it is missing, and this
            // call sits outside every try, so the exception leaves the method before anything is
            // exported. The list is read once and is not refreshed during the call; ids written
            // later go to a separate staging file.
            string[] lines = File.ReadAllLines(logFolder + "\\MsgToPSTUniqueId.txt");
            List<string> storedIds = lines.ToList();
            // Lives across all passes of the do loop, so an id handled in one pass is dropped in
            // every later pass of the same call.
            HashSet<string> seenIds = new HashSet<string>();
            do
            {
                if (xmlDetails.TaskType != "msgtopstforpublicfolders")
                {
                    Console.WriteLine("Getting Mail Items in Folder Id::" + folderName.DisplayName + "||" + folderName.Id);
                }
                else
                {
                    Console.WriteLine("Getting Mail Items in Public Folder Id::" + folderName.DisplayName + "||" + folderName.Id);
                }
                // A fresh empty filter list is passed each pass because FindItemsAsync appends to
                // the list it receives; reusing one list would stack the same OR filter again on
                // every pass. The null date-range argument skips the date filter entirely.
                emails = await FindItemsAsync(xmlDetails, null, new List<SearchFilter>(), folderName, xmlDetails.filterExchangeArray, xmlDetails.filterAnyKeywordArray) ?? new List<Item>();
                // HashSet.Add returns false for an id already present, so the Where keeps only
                // first sightings; ToList runs the side effect exactly once. Example: pass one
                // returns A and B, both kept; pass two returns A, B and C, only C is kept; pass
                // three returns A, B and C, nothing is kept and the loop ends.
                emails = emails.Where(o => seenIds.Add(o.Id.UniqueId)).ToList();
                // Only the wording of the console message depends on the task type; both branches
                // report the count after duplicate removal.
                if (xmlDetails.TaskType == "msgtopst")
                {
                    if (emails.Count() <= 0)
                    {
                        Console.WriteLine("No Mail Items Found in Folder Id::" + folderName.Id);
                    }
                    else
                    {
                        Console.WriteLine("" + emails.Count() + " Mail Items found in Folder Id::" + folderName.Id);
                    }
                }
                else
                {
                    if (emails.Count() <= 0)
                    {
                        Console.WriteLine("No Items Found in Folder Id::" + folderName.Id);
                    }
                    else
                    {
                        Console.WriteLine("" + emails.Count() + " Items found in Folder Id::" + folderName.Id);
                    }
                }
                if (emails.Any())
                {
                    // Defaults used when no better id is found below. With impersonation on,
                    // rootFolderId stays the well-known Root for every item; ArchiveFolderId is
                    // only replaced when an Inbox child named archive is found.
                    FolderId rootFolderId = new FolderId(WellKnownFolderName.Root);
                    FolderId ArchiveFolderId = new FolderId(WellKnownFolderName.ArchiveInbox);
                    try
                    {
                        // Without impersonation the root folder id is worked out once per
                        // recipient and cached in xmlDetails.userMailBoxRootfolderList, so later
                        // passes and later calls for the same recipient skip the folder search.
                        if (xmlDetails.UseImpersonation == false)
                        {
                            if (xmlDetails.userMailBoxRootfolderList.ContainsKey(recipientSmtp))
                            {
                                rootFolderId = xmlDetails.userMailBoxRootfolderList[recipientSmtp];
                            }
                            else
                            {
                                List<String> userFolderIds = new List<string>();
                                List<Folder> allFolders = new List<Folder>();
                                // A view size of Int32.MaxValue asks for all direct children in
                                // one FindFolders call, so no offset paging is needed for the
                                // folder list.
                                FolderView subFolderView = new FolderView(Int32.MaxValue);
                                FolderId deletedItem = new FolderId(WellKnownFolderName.DeletedItems);
                                Microsoft.Exchange.WebServices.Data.Folder.
                                Bind(Service, WellKnownFolderName.Root).FindFolders(subFolderView);
                                FindFoldersResults fdFolderCollection = null;
                                // The candidate list starts from the direct children of the Inbox
                                // only; deeper folders enter allFolders through
                                // CommonLibrary.ListFolders below.
                                fdFolderCollection = Folder.Bind(Service, WellKnownFolderName.Inbox).FindFolders(subFolderView);

                                // Every Inbox child goes into allFolders. Names are compared
                                // lower-cased, so "Archive" and "ARCHIVE" both count. An
                                // archive-named folder has its id kept as ArchiveFolderId and is
                                // not expanded; a conversationhistory folder is neither recorded
                                // in userFolderIds nor expanded; all others are recorded and have
                                // their subtrees appended by ListFolders.
                                foreach (Folder fld in fdFolderCollection.Folders)
                                {
                                    allFolders.Add(fld);
                                    if (fld.DisplayName.ToLower() == "archive")
                                    {
                                        allFolders.Add(fld);
                                        ArchiveFolderId = new FolderId(fld.Id.UniqueId);
                                    }
                                    if (fld.DisplayName.ToLower() != "conversationhistory")
                                    {
                                        userFolderIds.Add(fld.Id.UniqueId);
                                        if (fld.DisplayName.ToLower() != "archive")
                                        {
                                            await CommonLibrary.ListFolders(fld, allFolders);
                                        }
                                    }
                                }
                                // A folder with no parent id is taken as the root. Otherwise the
                                // first recorded Inbox child that is not the archive folder is
                                // used. Example: children Archive and Projects, both with parents
                                // set, give foldersIds = [Projects id], so Projects becomes the
                                // root id. With no candidates rootFolderId keeps its Root default.
                                var rootFolder = allFolders.Where(o => o.ParentFolderId == null).FirstOrDefault();
                                if (rootFolder != null)
                                {
                                    rootFolderId = rootFolder.Id;
                                }
                                else
                                {
                                    var foldersIds = userFolderIds.Where(o => o != ArchiveFolderId.UniqueId).ToList();
                                    if (foldersIds.Count > 0)
                                    {
                                        rootFolderId = new FolderId(foldersIds[0]);
                                    }
                                    foldersIds.Clear();
                                }
                                // The key was checked on the ContainsKey branch above, so this Add
                                // does not see a duplicate for sequential calls; the cached value
                                // is used for every later item of this recipient.
                                xmlDetails.userMailBoxRootfolderList.Add(recipientSmtp, rootFolderId);
                            }
                        }
                        foldername = folderName.DisplayName;
                        List<user> users = null;
                        user u = new user
                        {
                            alias = recipientSmtp
                        };
                        //get aggregation Id
                        if (MailSuite.Support.Valuestore.IndividualUserFeederTask != null)
                        {
                            // aggregationId is a class member that keeps its value between calls:
                            // it is fetched from CommonRequests only while it is still 0 and the
                            // feeder task name matches parentTaskName, and the held value is then
                            // copied onto the user object.
                            if (MailSuite.Support.Valuestore.IndividualUserFeederTask == parentTaskName && aggregationId == 0)
                            {
                                aggregationId = CommonUtils.CommonRequests.GetAggregationId();
                            }
                            u.aggregationid = aggregationId;
                        }

                        users = new List<user>(); // Create a user list
                        users.Add(u); // Add our user object
                        // Duplicate checking against existing export folders is on only when both
                        // parentproMode and DoNotDedup are null or empty. Examples: parentproMode
                        // "x" gives false; parentproMode empty with DoNotDedup "1" gives false;
                        // both empty gives true.
                        bool dedupvalue = false;
                        if (String.IsNullOrEmpty(xmlDetails.parentproMode))
                        {
                            if (string.IsNullOrEmpty(xmlDetails.DoNotDedup))
                            {
                                dedupvalue = true;
                            }
                            else
                            {
                                dedupvalue = false;
                            }
                        }
                        else
                        {
                            dedupvalue = false;
                        }

                        foreach (var email in emails)
                        {
                            // For public-folder tasks the first folder path seen for a recipient
                            // is stored in xmlDetails.PublicFolders and later items do not replace
                            // it. The path is built as root, server, PublicFolders, parent folder
                            // id and folder id joined with backslashes. PublicaddFolderName set
                            // here is also passed to get_MapItemInfo further down.
                            if (xmlDetails.TaskType == "msgtopstforpublicfolders")
                            {
                                xmlDetails.PublicaddFolderName = "PublicFolders";
                                if (!(xmlDetails.PublicFolders.ContainsKey(recipientSmtp)))
                                {
                                    xmlDetails.PublicFolders.Add(recipientSmtp, exportFolderRoot + "\\" + folderName.Server + "\\" + xmlDetails.PublicaddFolderName + "\\" + folderName.ParentFolderId.UniqueId + "\\" + folderName.Id.UniqueId);
                                }
                            }

                            // BindItem returns null when the server bind fails; such an item is
                            // not exported but still reaches the processed counter after the if
                            // block.
                            var exchangeitem = BindItem(Service, email);
                            if (exchangeitem != null)
                            {
                                var emlitem = get_MapItem(xmlDetails, userEmail, Service, null,
                                     exchangeitem, folderName, IsImpersonated, false, rootFolderId);
                                // Retry counter. Each failure adds 2 (once on the catch's first
                                // line and again inside the inner try), and the loop stops once it
                                // passes 5: 1 to 3 after the first failure, 3 to 5 after the
                                // second, 5 to 7 after the third, then break. So an item is
                                // attempted at most three times; success leaves through the break
                                // after the counters.
                                int hdd = 1;
                                while (true)
                                {
                                    try
                                    {
                                        // BuildPstPath returns a path ending in .pst, and a
                                        // directory of that name is created. It is rebuilt on
                                        // every retry. An empty return (BuildPstPath's error case)
                                        // makes CreateDirectory throw, which sends control to the
                                        // retry catch.
                                        emlitem.PSTExportPath = BuildPstPath(xmlDetails, recipientSmtp, exportFolderRoot);
                                        if (!System.IO.Directory.Exists(emlitem.PSTExportPath))
                                            System.IO.Directory.CreateDirectory(emlitem.PSTExportPath);
                                        // Any task type other than msgtopst, the public-folder
                                        // type included, writes into an Archive subdirectory of
                                        // the .pst-named directory. CreateDirectory does nothing
                                        // when the directory already exists.
                                        if (xmlDetails.TaskType != "msgtopst")
                                        {
                                            emlitem.PSTExportPath = emlitem.PSTExportPath + "\\Archive";
                                            System.IO.Directory.CreateDirectory(emlitem.PSTExportPath);
                                        }

                                        string identifier = "";
                                        // The stored-id key is the item's EWS UniqueId with the
                                        // recipient address appended, so the same item exported
                                        // for two recipients counts as two entries. Items whose
                                        // key is in the stored file skip writing but still reach
                                        // the count updates below.
                                        string id = email.Id.UniqueId + recipientSmtp;
                                        if (!storedIds.Contains(id))
                                        {
                                            // The mapped object's runtime type decides InstanceOf
                                            // and identifier. The type checks below run in order
                                            // and a later match overwrites an earlier one; meeting
                                            // requests and responses derive from EmailMessage in
                                            // EWS, so they first take the Mail branch and are then
                                            // relabelled with their UniqueId.
                                            object anyNonOfCorrespondingItem = get_MapItemInfo(emlitem, rootFolderId, xmlDetails.PublicaddFolderName);
                                            string InstanceOf = "";
                                            if (anyNonOfCorrespondingItem is EmailMessage)
                                            {
                                                EmailMessage eml = anyNonOfCorrespondingItem as EmailMessage;
                                                InstanceOf = "Mail";
                                                if ((eml.InternetMessageHeaders.Count > 0))
                                                {
                                                    // Header values are joined with spaces and the
                                                    // lookbehind takes the first angle-bracketed token
                                                    // following "Message-ID:" and any non-word
                                                    // characters. Example: text "Message-ID: <abc@host>"
                                                    // yields "<abc@host>". No match leaves identifier
                                                    // empty.
                                                    System.Text.RegularExpressions.Match MIDMatch = System.Text.RegularExpressions.Regex.Match(String.Join(" ", eml.InternetMessageHeaders.Select(H => H.Value).ToList()),
                                                        @"(?<=Message-ID:\W*)<[^>]*>");
                                                    if (MIDMatch.Success && string.IsNullOrEmpty(MIDMatch.Value) == false)
                                                    {
                                                        string MID = MIDMatch.Value;
                                                        if (string.IsNullOrWhiteSpace(MID) == false)
                                                        {
                                                            identifier = MID;
                                                        }
                                                    }
                                                }
                                            }
                                            if (anyNonOfCorrespondingItem is Appointment)
                                            {
                                                identifier = (anyNonOfCorrespondingItem as Appointment).Id.UniqueId;
                                                InstanceOf = "Appointment";
                                            }
                                            if (anyNonOfCorrespondingItem is Contact)
                                            {
                                                identifier = (anyNonOfCorrespondingItem as Contact).Id.UniqueId;
                                                InstanceOf = "Contact";
                                            }
                                            if (anyNonOfCorrespondingItem is Microsoft.Exchange.WebServices.Data.Task)
                                            {
                                                identifier = (anyNonOfCorrespondingItem as Microsoft.Exchange.WebServices.Data.Task).Id.UniqueId;
                                                InstanceOf = "Task";
                                            }
                                            if (anyNonOfCorrespondingItem is MeetingRequest)
                                            {
                                                identifier = (anyNonOfCorrespondingItem as MeetingRequest).Id.UniqueId;
                                                InstanceOf = "MeetingRequest";
                                            }
                                            if (anyNonOfCorrespondingItem is MeetingResponse)
                                            {
                                                identifier = (anyNonOfCorrespondingItem as MeetingResponse).Id.UniqueId;
                                                InstanceOf = "MeetingResponse";
                                            }
                                            // A blank identifier leaves EmailIdentifier as
                                            // get_MapItem set it; the directory checks below then
                                            // compare folder names against an empty string.
                                            if (string.IsNullOrWhiteSpace(identifier) == false)
                                            {
                                                emlitem.EmailIdentifier = identifier;
                                            }
                                            // With dedup on, an item is written only when the
                                            // export folder has no subdirectory named after its
                                            // identifier and ValidateConditions returns false; a
                                            // false result is what allows a write on every path
                                            // below. The two outer branches differ only in order:
                                            // exclude-only settings check the folder first, all
                                            // other settings validate first.
                                            if (dedupvalue)
                                            {
                                                if (MailSuite.Support.Valuestore.excludeConditions.Count > 0 &&
                                                    MailSuite.Support.Valuestore.includeConditions.Count <= 0)
                                                {
                                                    // Compares each subdirectory's own name exactly
                                                    // (case-sensitive) against the raw identifier. The
                                                    // export directory was created above, so
                                                    // EnumerateDirectories has a path to read.
                                                    bool exist = System.IO.Directory.EnumerateDirectories(emlitem.PSTExportPath).Any(d => System.IO.Path.GetFileName(d).Equals(identifier));
                                                    if (exist == false)
                                                    {
                                                        if (ItemConditionChecker.ValidateConditions(itemConditions, emlitem.MailSender, emlitem.MailSubject, emlitem.BodyText, emlitem.BodyHtml, emlitem.MailDate, emlitem.MailOriginalDate, emlitem.ToRecipients, emlitem.CcRecipients) == false)
                                                        {
                                                            // The key is appended to the staging file before the
                                                            // parser runs, so a write that then fails and is
                                                            // retried appends the same key again.
                                                            CommonLibrary.appendUniqueId(logFolder + "\\MsgToPST_StagingUniqueIds.txt", new List<string> { id });
                                                            if (InstanceOf == "Mail")
                                                            {
                                                                // Mail goes to the PST writer as raw MIME bytes,
                                                                // with zero and false as the parser's remaining
                                                                // arguments.
                                                                Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as EmailMessage).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                            }
                                                            else
                                                            {
                                                                // Non-mail items open, creating if absent, a file in
                                                                // the export folder named after the identifier with
                                                                // slash, pipe, backslash and colon removed plus
                                                                // .ics, then pass the item's MIME content to the
                                                                // parser while the stream is open. Example:
                                                                // identifier "AA/B:C" gives file "AAB.ics"... more
                                                                // precisely "AABC.ics".
                                                                using (System.IO.Stream st = System.IO.File.OpenWrite(emlitem.PSTExportPath + "\\" + System.Text.RegularExpressions.Regex.Replace(identifier, "[/|\\\\:]", "") + ".ics"))
                                                                {
                                                                    // The parser call inside the using block runs only
                                                                    // for objects that are not EmailMessage instances.
                                                                    if ((anyNonOfCorrespondingItem is EmailMessage) == false)
                                                                    {
                                                                        Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as Item).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A match on the raw identifier leads to a second
                                                        // check with slash, pipe, backslash and colon
                                                        // stripped. Example: "<a/b@h>" becomes "<ab@h>"; the
                                                        // item is written only if no subdirectory of that
                                                        // stripped name exists either.
                                                        identifier = System.Text.RegularExpressions.Regex.Replace(identifier, "[/|\\\\:]", "");
                                                        exist = System.IO.Directory.EnumerateDirectories(emlitem.PSTExportPath).Any(d => System.IO.Path.GetFileName(d).Equals(identifier));
                                                        if (exist == false)
                                                        {
                                                            if (ItemConditionChecker.ValidateConditions(itemConditions, emlitem.MailSender, emlitem.MailSubject, emlitem.BodyText, emlitem.BodyHtml, emlitem.MailDate, emlitem.MailOriginalDate, emlitem.ToRecipients, emlitem.CcRecipients) == false)
                                                            {
                                                                CommonLibrary.appendUniqueId(logFolder + "\\MsgToPST_StagingUniqueIds.txt", new List<string> { id });
                                                                if (InstanceOf == "Mail")
                                                                {
                                                                    Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as EmailMessage).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                }
                                                                else
                                                                {
                                                                    using (System.IO.Stream st = System.IO.File.OpenWrite(emlitem.PSTExportPath + "\\" + identifier + ".ics"))
                                                                    {
                                                                        if ((anyNonOfCorrespondingItem is EmailMessage) == false)
                                                                        {
                                                                            Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as Item).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (ItemConditionChecker.ValidateConditions(itemConditions, emlitem.MailSender, emlitem.MailSubject, emlitem.BodyText, emlitem.BodyHtml, emlitem.MailDate, emlitem.MailOriginalDate, emlitem.ToRecipients, emlitem.CcRecipients) == false)
                                                {
                                                    // This branch has already passed ValidateConditions,
                                                    // so the first folder check writes directly when no
                                                    // subdirectory matches the raw identifier.
                                                    bool exist = System.IO.Directory.EnumerateDirectories(emlitem.PSTExportPath).Any(d => System.IO.Path.GetFileName(d).Equals(identifier));
                                                    if (exist == false)
                                                    {
                                                        CommonLibrary.appendUniqueId(logFolder + "\\MsgToPST_StagingUniqueIds.txt", new List<string> { id });
                                                        if (InstanceOf == "Mail")
                                                        {
                                                            Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as EmailMessage).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                        }
                                                        else
                                                        {
                                                            using (System.IO.Stream st = System.IO.File.OpenWrite(emlitem.PSTExportPath + "\\" + System.Text.RegularExpressions.Regex.Replace(identifier, "[/|\\\\:]", "") + ".ics"))
                                                            {
                                                                if ((anyNonOfCorrespondingItem is EmailMessage) == false)
                                                                {
                                                                    Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as Item).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A match on the raw identifier leads to a second
                                                        // check with the stripped identifier, and conditions
                                                        // are validated again before writing, so
                                                        // ValidateConditions runs twice for items that reach
                                                        // this branch.
                                                        identifier = System.Text.RegularExpressions.Regex.Replace(identifier, "[/|\\\\:]", "");
                                                        exist = System.IO.Directory.EnumerateDirectories(emlitem.PSTExportPath).Any(d => System.IO.Path.GetFileName(d).Equals(identifier));
                                                        if (exist == false)
                                                        {
                                                            if (ItemConditionChecker.ValidateConditions(itemConditions, emlitem.MailSender, emlitem.MailSubject, emlitem.BodyText, emlitem.BodyHtml, emlitem.MailDate, emlitem.MailOriginalDate, emlitem.ToRecipients, emlitem.CcRecipients) == false)
                                                            {
                                                                CommonLibrary.appendUniqueId(logFolder + "\\MsgToPST_StagingUniqueIds.txt", new List<string> { id });
                                                                if (InstanceOf == "Mail")
                                                                {
                                                                    Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as EmailMessage).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                }
                                                                else
                                                                {
                                                                    using (System.IO.Stream st = System.IO.File.OpenWrite(emlitem.PSTExportPath + "\\" + identifier + ".ics"))
                                                                    {
                                                                        if ((anyNonOfCorrespondingItem is EmailMessage) == false)
                                                                        {
                                                                            Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as Item).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (ItemConditionChecker.ValidateConditions(itemConditions, emlitem.MailSender, emlitem.MailSubject, emlitem.BodyText, emlitem.BodyHtml, emlitem.MailDate, emlitem.MailOriginalDate, emlitem.ToRecipients, emlitem.CcRecipients) == false)
                                            {
                                                CommonLibrary.appendUniqueId(logFolder + "\\MsgToPST_StagingUniqueIds.txt", new List<string> { id });
                                                if (InstanceOf == "Mail")
                                                {
                                                    Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as EmailMessage).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                }
                                                else
                                                {
                                                    using (System.IO.Stream st = System.IO.File.OpenWrite(emlitem.PSTExportPath + "\\" + System.Text.RegularExpressions.Regex.Replace(identifier, "[/|\\\\:]", "") + ".ics"))
                                                    {
                                                        if ((anyNonOfCorrespondingItem is EmailMessage) == false)
                                                        {
                                                            Parser.AddMIMEMessageXPST((anyNonOfCorrespondingItem as Item).MimeContent.Content, emlitem.PSTExportPath, 0, false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // The export count is kept per recipient for mailbox tasks
                                        // and under Valuestore.TaskName for public-folder tasks.
                                        // It grows for every item whose try block gets this far,
                                        // including items skipped by the stored-id file, the
                                        // folder checks or the conditions.
                                        if (xmlDetails.TaskType != "msgtopstforpublicfolders")
                                        {
                                            try
                                            {
                                                if (xmlDetails.userWiseCount.ContainsKey(recipientSmtp))
                                                {
                                                    int count = 0;
                                                    // Values are read back via ToString and TryParse, so
                                                    // a stored "4" becomes 5; an unparseable value
                                                    // leaves count at 0, which stores 1.
                                                    int.TryParse(xmlDetails.userWiseCount[recipientSmtp].ToString(), out count);
                                                    xmlDetails.userWiseCount[recipientSmtp] = count + 1;
                                                }
                                                else
                                                {
                                                    xmlDetails.userWiseCount.Add(recipientSmtp, 1);
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "adddingFirstUserToCountList", ex.Message);
                                            }

                                        }
                                        else
                                        {
                                            try
                                            {
                                                // A non-empty dictionary without a TaskName key
                                                // makes the indexer throw KeyNotFoundException; the
                                                // catch below logs it and the count is not changed.
                                                if (xmlDetails.userWiseCount.Count() != 0)
                                                {
                                                    int count = 0;
                                                    int.TryParse(xmlDetails.userWiseCount[Valuestore.TaskName].ToString(), out count);
                                                    xmlDetails.userWiseCount[Valuestore.TaskName] = count + 1;
                                                }
                                                else
                                                {
                                                    xmlDetails.userWiseCount.Add(Valuestore.TaskName, 1);
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "publicfolder_mailbox_mapitem", ex.Message);
                                            }

                                        }
                                        // Leaves the retry loop after a successful pass; without
                                        // it the same item would be written again on every
                                        // iteration.
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "writingtopts", ex.Message);
                                        hdd++;
                                        try
                                        {
                                            hdd = hdd + 1;
                                            if (hdd > 5)
                                            {
                                                break;
                                            }
                                        }
                                        catch (Exception ex1)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RetryCountExceed", ex1.Message);

                                        }
                                    }
                                }
                            }
                            // Counts every item taken from this pass, whether binding, writing or
                            // condition checks succeeded or not; failures in the increment itself
                            // are logged and ignored.
                            try
                            {
                                if (xmlDetails.userWiseprocessedCount.ContainsKey(recipientSmtp))
                                {
                                    int count = 0;
                                    int.TryParse(xmlDetails.userWiseprocessedCount[recipientSmtp].ToString(), out count);
                                    xmlDetails.userWiseprocessedCount[recipientSmtp] = count + 1;
                                }
                                else
                                {
                                    xmlDetails.userWiseprocessedCount.Add(recipientSmtp, 1);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "adddingFirstUserToProcessedCountList", ex.Message);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "main_try", ex.Message);
                    }
                }
                // Sets the page size on the shared xmlDetails, so every later FindItemsAsync call
                // that uses this xmlDetails, in this folder or any other, pages ten items at a
                // time.
                if (folderName.DisplayName.ToLower() == "archive")
                {
                    xmlDetails.pageSize = 10;
                }
            } while (emails.Any());
        }
        /// <summary>
        /// Rebinds an item from a search result by its id through the concrete EWS type, which
        /// loads that type's first-class properties from the server. "item as X is X" tests the
        /// same thing as "item is X". Anything not matched, plain mail included, binds as
        /// EmailMessage. A failed bind is logged and null is returned.
        /// </summary>
        private object BindItem(ExchangeService Service, Item item)
        {
            string methodName = "GetCorrespondingItem";
            object anyNonOfCorrespondingItem = null;
            try
            {
                if (item as PostItem is PostItem)
                {
                    anyNonOfCorrespondingItem = PostItem.Bind(Service, item.Id);
                }
                else if (item as Appointment is Appointment)
                {
                    anyNonOfCorrespondingItem = Appointment.Bind(Service, item.Id);
                }
                else if (item as MeetingRequest is MeetingRequest)
                {
                    anyNonOfCorrespondingItem = MeetingRequest.Bind(Service, item.Id);
                }
                else if (item as MeetingResponse is MeetingResponse)
                {
                    anyNonOfCorrespondingItem = MeetingResponse.Bind(Service, item.Id);
                }
                else if (item as Microsoft.Exchange.WebServices.Data.Task is Microsoft.Exchange.WebServices.Data.Task)
                {
                    anyNonOfCorrespondingItem = Microsoft.Exchange.WebServices.Data.Task.Bind(Service, item.Id);
                }
                else if (item as Contact is Contact)
                {
                    anyNonOfCorrespondingItem = Contact.Bind(Service, item.Id);
                }
                else
                {
                    anyNonOfCorrespondingItem = EmailMessage.Bind(Service, item.Id);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return anyNonOfCorrespondingItem;
        }
        /// <summary>
        /// Returns all items of the folder that match the filters, or null when any EWS call
        /// throws. The method has no await, so it runs synchronously to completion. It appends to
        /// the ItemfilterCollection it is given, so callers must pass a new list each call.
        /// </summary>
        async Task<List<Item>> FindItemsAsync(XmlDetails xmlDetails, List<SearchFilter> MultiDateRangeFilterArray, List<SearchFilter> ItemfilterCollection, Folder folderName, List<SearchFilter> filterExchangeArray, List<SearchFilter> filterAnyKeywordArray)
        {
            try
            {
                List<Item> exchangeItemList = new List<Item>();

                // All date ranges are ORed into one filter, which is then ANDed with everything
                // else in the collection.
                if (null != MultiDateRangeFilterArray)
                    ItemfilterCollection.Add(SearchHelper.GetOrFilter(MultiDateRangeFilterArray));

                // Without exchange or keyword filters, the folder is searched with only the
                // collection built so far, or with no filter when that is empty.
                if (0 == filterExchangeArray.Count && 0 == filterAnyKeywordArray.Count)
                {
                    ItemView view = new ItemView(xmlDetails.pageSize);
                    FindItemsResults<Item> exchangeitemCollection = null;
                    if (ItemfilterCollection.Count > 0)
                    {
                        exchangeitemCollection = folderName.FindItems(
                            SearchHelper.GetAndFilter(ItemfilterCollection), view);
                    }
                    else
                    {
                        exchangeitemCollection = folderName.FindItems(view);
                    }
                    exchangeItemList.AddRange(exchangeitemCollection.Items);

                    #region Get All Items
                    // Offset paging until the server reports no more items. Example: pageSize 100
                    // and 250 matches give offsets 0, 100 and 200; the third page has 50 items and
                    // MoreAvailable false. Items added or removed between pages can shift later
                    // pages.
                    var moreItemsAvailable = exchangeitemCollection.MoreAvailable;
                    while (moreItemsAvailable)
                    {
                        view.Offset += xmlDetails.pageSize;
                        if (ItemfilterCollection.Count > 0)
                        {
                            exchangeitemCollection = folderName.FindItems(
                                SearchHelper.GetAndFilter(ItemfilterCollection), view);
                        }
                        else
                        {
                            exchangeitemCollection = folderName.FindItems(view);
                        }
                        exchangeItemList.AddRange(exchangeitemCollection.Items);
                        moreItemsAvailable = exchangeitemCollection.MoreAvailable;
                    }
                    #endregion
                }
                else
                {
                    // Filter mode. Exchange filters are ORed into one filter and added to the
                    // collection. Keyword filters are turned into extra filters from a single page
                    // of results matching the collection so far, read through a separate view so
                    // the main view's offset stays at 0. Everything is then ANDed and paged as
                    // above.
                    List<SearchFilter> filterExchangeArraykyword = new List<SearchFilter>();
                    ItemView itemView = new ItemView(xmlDetails.pageSize);
                    ItemView itemView_2 = new ItemView(xmlDetails.pageSize);

                    if (0 < filterExchangeArray.Count)
                    {
                        ItemfilterCollection.Add(SearchHelper.GetOrFilter(filterExchangeArray.ToArray()));
                    }
                    if (0 < filterAnyKeywordArray.Count)
                    {
                        // Only the first pageSize matches are given to GetSearchFilterArray_AnyOf;
                        // items beyond that page do not feed the keyword filters.
                        FindItemsResults<Item> itemResults_2 = folderName.FindItems(SearchHelper.GetAndFilter(ItemfilterCollection), itemView_2);
                        filterExchangeArraykyword = SearchHelper.GetSearchFilterArray_AnyOf(filterAnyKeywordArray, itemResults_2);
                    }

                    List<SearchFilter> Filters = new List<SearchFilter>();

                    Filters.AddRange(ItemfilterCollection);
                    Filters.AddRange(filterExchangeArraykyword);
                    FindItemsResults<Item> itemResults = null;
                    if (Filters.Count > 0)
                    {
                        itemResults = folderName.FindItems(
                            SearchHelper.GetAndFilter(Filters), itemView);
                    }
                    else
                    {
                        itemResults = folderName.FindItems(itemView);
                    }
                    exchangeItemList.AddRange(itemResults.Items);

                    var moreItemsAvailable = itemResults.MoreAvailable;
                    while (moreItemsAvailable)
                    {
                        itemView.Offset += xmlDetails.pageSize;
                        if (Filters.Count > 0)
                        {
                            itemResults = folderName.FindItems(
                                SearchHelper.GetAndFilter(Filters), itemView);
                        }
                        else
                        {
                            itemResults = folderName.FindItems(itemView);
                        }
                        exchangeItemList.AddRange(itemResults.Items);
                        moreItemsAvailable = itemResults.MoreAvailable;
                    }
                }

                return exchangeItemList;
            }
            catch (Exception MAex)
            {
                // Uses Common.getErrorLogPath for this log instead of the logFolder-based path
                // used elsewhere.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = Common.getErrorLogPath();
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getItems", MAex.Message);
                return null;
            }
        }
        /// <summary>
        /// Writes one file attachment into the Export folder under the log folder and returns the
        /// written path, or an empty string on any failure. The name comes from
        /// BuildAttachmentFileName fed with the cleaned attachment name and cleaned Body text, with
        /// the original extension and a GUID added. On success the pair (written path, original
        /// attachment name) is appended to phnList. attach is dereferenced before the null check,
        /// so a null attach throws and yields an empty string.
        /// </summary>
        private string SaveFileAttachment(FileAttachment attach, string Body, XmlDetails xmlDetails, Item item, Regex contentIdMatcher, ExchangeService service, ref List<KeyValuePair<string, string>> phnList, object any)
        {
            string methodName = "GetPhotoPath";
            string input = string.Empty;
            try
            {
                string exportFolderPath = string.Format("{0}\\{1}", Common.getLogFOlder(), "Export");
                if (!System.IO.Directory.Exists(exportFolderPath))
                {
                    System.IO.Directory.CreateDirectory(exportFolderPath);
                }
                string exportPath = string.Empty;
                exportPath = string.Format("{0}\\{1}", exportFolderPath, attach.Name);
                string fileName = Path.GetFileNameWithoutExtension(exportPath);
                var invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                var invalidPathChars = new string(Path.GetInvalidPathChars());
                // A character class of every invalid file-name and path character, escaped.
                // Example: "Q3: report?" becomes "Q3 report".
                var strMatchis = (new Regex(string.Format("[{0}]", Regex.Escape(invalidFileNameChars + invalidPathChars))));
                Body = strMatchis.Replace(Body, "");
                fileName = strMatchis.Replace(fileName, "");
                // contentIdMatcher is applied after the invalid-character removal, so its pattern
                // sees text without those characters.
                Body = contentIdMatcher.Replace(Body, "");
                string extension = Path.GetExtension(exportPath);
                // BuildAttachmentFileName returns a path without an extension; the attachment's
                // own extension is appended on the next line.
                exportPath = BuildAttachmentFileName(exportFolderPath, fileName, Body, xmlDetails, item, service, any);
                exportPath = string.Format("{0}{1}", exportPath, extension);
                if (attach != null)
                {
                    try
                    {
                        // A failed Load is ignored; if Content is then null, the Write below
                        // throws and the method returns an empty string.
                        attach.Load();
                    }
                    catch
                    {

                    }
                    string folderName = Path.GetDirectoryName(exportPath);
                    string fileNameonly = Path.GetFileNameWithoutExtension(exportPath);
                    string extensiononly = Path.GetExtension(exportPath);
                    // A GUID is inserted before the extension so two attachments with the same
                    // name do not overwrite each other. Example: "Export\report.pdf" becomes
                    // "Export\report_<guid>.pdf".
                    exportPath = string.Format("{0}\\{1}_{2}{3}", folderName, fileNameonly, System.Guid.NewGuid().ToString(), extensiononly);
                    using (System.IO.FileStream fs = System.IO.File.OpenWrite(exportPath))
                    {
                        fs.Write(attach.Content, 0, attach.Content.Length);
                        phnList.Add(new KeyValuePair<string, string>(exportPath, attach.Name));
                        input = exportPath;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return input;
        }
        private string BuildPstPath(XmlDetails xmlDetails, string mb, string PSTPath)
        {
            string methodName = "GetPSTExportPath";
            string exportPath = string.Empty;
            try
            {
                if (xmlDetails.TaskType == "msgtopst")
                {
                    exportPath = string.Format("{0}\\{1}.pst", PSTPath, mb.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                }
                else
                {
                    exportPath = string.Format("{0}\\Public Folders - {1}.pst", PSTPath, xmlDetails.OnlineUserName);
                }
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return exportPath;
        }
        /// <summary>
        /// Parses the IsRead value through its string form, so "True" and "False" work in any case.
        /// A null or unparseable value, or a failed lookup, gives false.
        /// </summary>
        private bool IsItemRead(Item item, ExchangeService service, object any)
        {
            bool read = false;
            string methodName = "GetItemRead";
            try
            {
                read = bool.Parse(GetItemFieldValue(item, "IsRead", service, false, any).ToString());
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return read;
        }
        /// <summary>
        /// Maps Importance to High 2, Low 0 and anything else 1. A failed lookup or cast returns 0,
        /// the same as Low.
        /// </summary>
        private int GetImportanceLevel(Item item, ExchangeService service, object any)
        {
            int i = 0;
            string methodName = "GetImportance";
            try
            {
                Importance imp = (Importance)GetItemFieldValue(item, "Importance", service, false, any);

                if (imp == Importance.High)
                {
                    i = 2;
                }
                else if (imp == Importance.Low)
                {
                    i = 0;
                }
                else
                {
                    i = 1;
                }
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return i;
        }
        /// <summary>
        /// Maps Sensitivity to Normal 0, Personal 1, Private 2 and Confidential 3. A failed lookup
        /// or cast returns 0, the same as Normal.
        /// </summary>
        private int GetSensitivityLevel(Item item, ExchangeService service, object any)
        {
            int i = 0;
            string methodName = "GetSensitivity";
            try
            {
                Sensitivity sen = (Sensitivity)GetItemFieldValue(item, "Sensitivity", service, false, any);

                if (sen == Sensitivity.Confidential)
                {
                    i = 3;
                }
                else if (sen == Sensitivity.Normal)
                {
                    i = 0;
                }
                else if (sen == Sensitivity.Personal)
                {
                    i = 1;
                }
                else if (sen == Sensitivity.Private)
                {
                    i = 2;
                }
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return i;
        }
        /// <summary>
        /// The cast replaces the initial EmailAddress, so a null field value returns null; an
        /// exception also returns null rather than the initial empty address.
        /// </summary>
        private EmailAddress GetItemSender(Item item, ExchangeService service, object any)
        {
            EmailAddress sender = new EmailAddress();
            string methodName = "GetItemSender";
            try
            {
                sender = (EmailAddress)GetItemFieldValue(item, "From", service, false, any);
            }
            catch (Exception MAex)
            {
                sender = null;

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return sender;

        }
        /// <summary>
        /// Returns the To collection, or null when the value is null, the cast fails or the lookup
        /// throws.
        /// </summary>
        private EmailAddressCollection GetToRecipients(Item item, ExchangeService service, object any)
        {
            EmailAddressCollection toRecipients = null;
            string methodName = "GetItemToRecipients";
            try
            {
                toRecipients = (EmailAddressCollection)GetItemFieldValue(item, "To", service, false, any);
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return toRecipients;
        }
        /// <summary>
        /// Same pattern for the Cc field: null on a null value, failed cast or lookup error.
        /// </summary>
        private EmailAddressCollection GetCcRecipients(Item item, ExchangeService service, object any)
        {
            EmailAddressCollection toRecipients = null;
            string methodName = "GetItemCcRecipients";
            try
            {
                toRecipients = (EmailAddressCollection)GetItemFieldValue(item, "Cc", service, false, any);
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return toRecipients;
        }

        /// <summary>
        /// Same pattern for the Bcc field: null on a null value, failed cast or lookup error.
        /// </summary>
        private EmailAddressCollection GetBccRecipients(Item item, ExchangeService service, object any)
        {
            EmailAddressCollection toRecipients = null;
            string methodName = "GetItemBccRecipients";
            try
            {
                toRecipients = (EmailAddressCollection)GetItemFieldValue(item, "Bcc", service, false, any);
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return toRecipients;
        }


        /// <summary>
        /// Reads the named date property and converts it to a FILETIME. A null value fails the
        /// unboxing to DateTime, and any failure returns a zeroed FILETIME.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.FILETIME GetItemFileTime(Item item, string prop, ExchangeService service, object any)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME filetime = new System.Runtime.InteropServices.ComTypes.FILETIME();
            string methodName = string.Format("GetDates - {0}", prop);
            try
            {
                DateTime date = (DateTime)GetItemFieldValue(item, prop, service, false, any);
                filetime = ToFileTimeStruct(date);
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return filetime;
        }
        /// <summary>
        /// Returns the Body value's string form, or an empty string when the value is null or the
        /// lookup throws.
        /// </summary>
        private string GetBodyText(Item item, ExchangeService service, bool showAssociates, object any)
        {
            string Body = string.Empty;
            string methodName = "GetBodyTextAsHtml";
            try
            {
                Body = GetItemFieldValue(item, "Body", service, showAssociates, any).ToString();
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return Body;
        }
        /// <summary>
        /// Binds the item again as EmailMessage, one more server call, and returns true when its
        /// body type is HTML. Text bodies, non-mail items that fail the bind, and other errors
        /// return false.
        /// </summary>
        private bool IsPlainTextBody(Item item, ExchangeService service)
        {
            bool blnValue = false;
            string methodName = "GetBodyType";
            try
            {
                EmailMessage emailitem = EmailMessage.Bind(service, item.Id);
                MessageBody body = new MessageBody();
                body = emailitem.Body;
                if (emailitem.Body.BodyType == BodyType.HTML)
                {
                    blnValue = true;
                }
                else
                {
                    blnValue = false;
                }
            }
            catch (Exception MAex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, MAex.Message);
            }
            return blnValue;
        }
        /// <summary>
        /// DateTime.ToFileTime gives 100-nanosecond ticks since 1601 in UTC, converting local or
        /// unspecified times from local time. The 64-bit value is split into two 32-bit halves.
        /// Example: 0x01D500001234ABCD gives low 0x1234ABCD and high 0x01D50000; in an unchecked
        /// context the int casts keep the bit pattern even above int.MaxValue. Dates that cannot be
        /// converted make ToFileTime throw and leave a zeroed struct.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.FILETIME ToFileTimeStruct(DateTime date)
        {

            string methodName = "DateTimeToFileTime";
            System.Runtime.InteropServices.ComTypes.FILETIME ft = new System.Runtime.InteropServices.ComTypes.FILETIME();
            try
            {
                long fileTime = date.ToFileTime();
                ft.dwLowDateTime = (int)(fileTime & 0xFFFFFFFF);
                ft.dwHighDateTime = (int)(fileTime >> 32);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return ft;

        }
        /// <summary>
        /// Saves every attachment of the item into the Export folder under the log folder and
        /// appends (written path, display name) pairs to phnList. attachmentSaveCount grows once
        /// per call, not per attachment. Each attachment has its own try, so one failure is logged
        /// and the rest are still saved.
        /// </summary>
        private void SaveAttachments(
            Item item,
            XmlDetails xmlDetails,
            string pstSubject,
            Regex contentIdMatcher,
            ExchangeService service, ref List<KeyValuePair<string, string>> phnList,
            object any)
        {
            string methodName = "SaveAttachments";

            try
            {
                attachmentSaveCount = attachmentSaveCount + 1;

                byte[] buffer = null;
                string exportFolderPath = string.Format("{0}\\{1}", Common.getLogFOlder(), "Export");
                if (!System.IO.Directory.Exists(exportFolderPath))
                {
                    System.IO.Directory.CreateDirectory(exportFolderPath);
                }
                string exportPath = string.Empty;
                foreach (Attachment attach in item.Attachments)
                {
                    try
                    {
                        if (attach is FileAttachment)
                        {
                            try
                            {
                                FileAttachment fileAttachment = attach as FileAttachment;
                                exportPath = string.Format("{0}\\{1}", exportFolderPath, fileAttachment.Name);
                                string fileName = Path.GetFileNameWithoutExtension(exportPath);
                                var invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                                var invalidPathChars = new string(Path.GetInvalidPathChars());
                                var strMatchis = (new Regex(string.Format("[{0}]", Regex.Escape(invalidFileNameChars + invalidPathChars))));

                                // pstSubject is reassigned on each attachment; removing the same
                                // characters again changes nothing, so later attachments see the
                                // same cleaned subject.
                                pstSubject = strMatchis.Replace(pstSubject, "");
                                fileName = strMatchis.Replace(fileName, "");

                                pstSubject = contentIdMatcher.Replace(pstSubject, "");
                                string extension = Path.GetExtension(exportPath);
                                exportPath = BuildAttachmentFileName(exportFolderPath, fileName, pstSubject, xmlDetails, item, service, any);
                                exportPath = string.Format("{0}{1}", exportPath, extension);
                                if (fileAttachment != null)
                                {
                                    try
                                    {
                                        fileAttachment.Load();
                                    }
                                    catch
                                    {
                                        // Unlike SaveFileAttachment, a file attachment that fails
                                        // to load is skipped rather than written.
                                        continue;
                                    }

                                    string folderName = Path.GetDirectoryName(exportPath);
                                    string fileNameonly = Path.GetFileNameWithoutExtension(exportPath);
                                    string extensiononly = Path.GetExtension(exportPath);

                                    exportPath = string.Format("{0}\\{1}_{2}{3}",
                                        folderName,
                                        fileNameonly,
                                        System.Guid.NewGuid().ToString(),
                                        extensiononly);
                                    using (System.IO.FileStream fs = System.IO.File.OpenWrite(exportPath))
                                    {
                                        fs.Write(fileAttachment.Content, 0, fileAttachment.Content.Length);
                                        // OpenWrite has already created the file, so this check
                                        // passes once the stream is open and the pair is recorded.
                                        if (System.IO.File.Exists(exportPath))
                                        {
                                            phnList.Add(new KeyValuePair<string, string>(exportPath, fileAttachment.Name));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_fileattachemnt", ex.Message);
                            }
                        }
                        if (attach is ItemAttachment)
                        {
                            ItemAttachment ItemAttachment = attach as ItemAttachment;
                            // Loads only the MIME content of the embedded item; the bytes written
                            // below are that MIME stream whatever extension is chosen.
                            ItemAttachment.Load(new PropertySet { ItemSchema.MimeContent });

                            buffer = ItemAttachment.Item.MimeContent.Content;
                            string fileName = attach.Name;
                            string newFileName = string.Empty;
                            var invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                            var invalidPathChars = new string(Path.GetInvalidPathChars());
                            var strMatchis = (new Regex(string.Format("[{0}]", Regex.Escape(invalidFileNameChars + invalidPathChars))));
                            pstSubject = strMatchis.Replace(pstSubject, "");
                            fileName = strMatchis.Replace(fileName, "");
                            string contentType = attach.ContentType;
                            // The extension depends on the embedded item's type: contacts .vcf;
                            // meeting responses, meeting requests and appointments .ics; tasks
                            // .msg; anything else .eml. The same extension is appended to the
                            // attachment's display name stored in phnList.
                            if (ItemAttachment.Item is Contact)
                            {
                                exportPath = string.Format("{0}.vcf", BuildAttachmentFileName(exportFolderPath, fileName, pstSubject, xmlDetails, item, service, any));
                                newFileName = string.Format("{0}.vcf", attach.Name);
                            }
                            else if (ItemAttachment.Item is MeetingResponse ||
                                ItemAttachment.Item is MeetingRequest ||
                                ItemAttachment.Item is Appointment)
                            {
                                exportPath = string.Format("{0}.ics", BuildAttachmentFileName(exportFolderPath, fileName, pstSubject, xmlDetails, item, service, any));
                                newFileName = string.Format("{0}.ics", attach.Name);
                            }
                            else if (ItemAttachment.Item is Microsoft.Exchange.WebServices.Data.Task)
                            {
                                exportPath = string.Format("{0}.msg", BuildAttachmentFileName(exportFolderPath, fileName, pstSubject, xmlDetails, item, service, any));
                                newFileName = string.Format("{0}.msg", attach.Name);
                            }
                            else
                            {
                                exportPath = string.Format("{0}.eml", BuildAttachmentFileName(exportFolderPath, fileName, pstSubject, xmlDetails, item, service, any));
                                newFileName = string.Format("{0}.eml", attach.Name);
                            }
                            string folderName = Path.GetDirectoryName(exportPath);
                            string fileNameonly = Path.GetFileNameWithoutExtension(exportPath);
                            string extensiononly = Path.GetExtension(exportPath);


                            exportPath = string.Format("{0}\\{1}_{2}{3}",
                                folderName,
                                fileNameonly,
                                System.Guid.NewGuid().ToString(),
                                extensiononly);
                            // A null MIME buffer makes WriteAllBytes throw; the per-attachment
                            // catch logs it and nothing is added to phnList.
                            System.IO.File.WriteAllBytes(exportPath, buffer);
                            if (System.IO.File.Exists(exportPath))
                            {
                                phnList.Add(new KeyValuePair<string, string>(exportPath, newFileName));
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_itemattachment", ex1.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }
        /// <summary>
        /// Replaces the caller's list with the field names for a folder class. The switch is
        /// case-sensitive, so only the exact strings "IPF.Appointment", "IPF.Contact" and
        /// "IPF.Task" get the longer lists; any other value, including "ipf.task", gets the eight
        /// common fields.
        /// </summary>
        private void GetFieldList(ref List<string> activeFieldNames, string containerClass)
        {
            try
            {
                activeFieldNames = new List<string>();

                switch (containerClass)
                {
                    case "IPF.Appointment":
                        // The appointment list has To but no Cc, and adds ToRecipients,
                        // CcRecipients and BccRecipients at the end.
                        activeFieldNames.AddRange(new string[] {
                                "From" ,
                                "To" ,
                                "Body" ,
                                "Subject" ,
                                "DateTimeReceived",
                                "DateTimeSent",
                                "ItemSize",
                                "AppointmentSequenceNumber",
                                "AppointmentState",
                                "AppointmentType",
                                "Duration",
                                "End Time",
                                "LegacyFreeBusyStatus",
                                "Location",
                                "MeetingRequestWasSent",
                                "Organizer",
                                "ReminderDueBy",
                                "ReminderMinutesBeforeStart",
                                "Start Time",
                                "All Day Event",
                                "Recurrence",
                                "ToRecipients",
                                "CcRecipients",
                                "BccRecipients"});
                        break;
                    case "IPF.Contact":
                        activeFieldNames.AddRange(new string[] {
                                "From" ,
                                "To" ,
                                "Cc" ,
                                "Body" ,
                                "Subject" ,
                                "DateTimeReceived",
                                "DateTimeSent",
                                "ItemSize",
                                "Alias",
                                "AssistantName",
                                "Manager",
                                "MiddleName",
                                "Mileage",
                                "NickName",
                                "Notes",
                                "OfficeLocation",
                                "First Name",
                                "Full Name",
                                "Last Name",
                                "Profession",
                                "Surname",
                                "Business Phone",
                                "Home Phone",
                                "Mobile Number",
                                "Fax Number",
                                "Company",
                                "Job Title",
                                "Address",
                                "Email Address"});
                        break;
                    case "IPF.Task":
                        activeFieldNames.AddRange(new string[] {
                                "From" ,
                                "To" ,
                                "Cc" ,
                                "Body" ,
                                "Subject" ,
                                "DateTimeReceived",
                                "DateTimeSent",
                                "ItemSize",
                                "ActualWork",
                                "BillingInformation",
                                "ChangeCount",
                                "Companies",
                                "CompleteDate",
                                "Contacts",
                                "DueDate",
                                "IsComplete",
                                "ReminderMinutesBeforeStart",
                                "Owner",
                                "% Complete",
                                "Sensitivity",
                                "StartDate",
                                "Task Status",
                                "StatusDescription",
                                "TotalWork"});
                        break;
                    default:
                        activeFieldNames.AddRange(new string[] {
                                "From" ,
                                "To" ,
                                "Cc" ,
                                "Body" ,
                                "Subject" ,
                                "DateTimeReceived",
                                "DateTimeSent",
                                "ItemSize"});
                        break;
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetListofFields", ex.Message);
            }
        }
        /// <summary>
        /// Case-insensitive: "AND" and "and" give And; every other string, an empty one included,
        /// gives Or. A null value throws on ToLower, and nothing here catches it.
        /// </summary>
        private LogicalOperator ParseLogicalOperator(string operatorValue)
        {
            if (operatorValue.ToLower() == "and")
                return LogicalOperator.And;
            else
                return LogicalOperator.Or;
        }
        /// <summary>
        /// Lower-cases the name, so matching ignores case. The recursive variants map to the same
        /// root as the plain ones, and any unknown name falls back to MsgFolderRoot. A null value
        /// throws on ToLower.
        /// </summary>
        private WellKnownFolderName ParseWellKnownFolder(string folderType)
        {
            switch (folderType.ToLower())
            {
                case "publicfolders":
                case "publicfoldersrecursive":
                    return WellKnownFolderName.PublicFoldersRoot;
                case "messagefolders":
                case "messagefoldersrecursive":
                    return WellKnownFolderName.MsgFolderRoot;
                case "inbox":
                    return WellKnownFolderName.Inbox;
                case "dumpster":
                    return WellKnownFolderName.RecoverableItemsDeletions;
                case "dumpsterhard":
                    return WellKnownFolderName.RecoverableItemsPurges;
                case "drafts":
                    return WellKnownFolderName.Drafts;
                case "sentitems":
                    return WellKnownFolderName.SentItems;
                case "deleteditems":
                    return WellKnownFolderName.DeletedItems;
                case "contacts":
                    return WellKnownFolderName.Contacts;
                case "tasks":
                    return WellKnownFolderName.Tasks;
                case "calendar":
                    return WellKnownFolderName.Calendar;
                case "journal":
                    return WellKnownFolderName.Journal;
                case "junk":
                    return WellKnownFolderName.JunkEmail;
                case "search":
                    return WellKnownFolderName.SearchFolders;
                case "sync":
                    return WellKnownFolderName.SyncIssues;
                case "notes":
                    return WellKnownFolderName.Notes;
                case "onlinearchive":
                    return WellKnownFolderName.ArchiveMsgFolderRoot;
                default:
                    return WellKnownFolderName.MsgFolderRoot;
            }
        }
        /// <summary>
        /// Appends matching folders to Folders depth-first and returns the same collection. Each
        /// level is searched with mainfilter, and recursion goes only into folders that matched and
        /// have at least one child in an unfiltered search, so a matching folder under a
        /// non-matching parent is not reached. A failure on one folder is logged and the walk moves
        /// on.
        /// </summary>
        private Collection<Folder> GetFilteredSubFolders(Folder UserRootFolder, Collection<Folder> Folders, SearchFilter.SearchFilterCollection mainfilter)
        {
            try
            {
                FolderView folderView = new FolderView(Int32.MaxValue);
                FindFoldersResults findFolderResults = UserRootFolder.FindFolders((SearchFilter)mainfilter, folderView);
                foreach (Folder folder in findFolderResults.Folders)
                {
                    try
                    {
                        Folders.Add(folder);
                        if (folder.FindFolders(folderView).TotalCount > 0)
                        {
                            GetFilteredSubFolders(folder, Folders, mainfilter);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetFilterSubFOlders_foreach", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetFilterSubFOlders", ex.Message);
            }
            return Folders;
        }
        /// <summary>
        /// Appends folders to Folders depth-first and returns the same collection. limitcount is
        /// local to each call, so ExportSubFolderLimit caps the children taken at each level.
        /// Example: limit 2 with children A, B, C adds A and B with their subtrees and skips C. A
        /// limit of 0 leaves limitcount at 0, so every child is taken; a negative limit takes none.
        /// </summary>
        private Collection<Folder> GetSubFolders(Folder UserRootFolder, Collection<Folder> Folders)
        {
            try
            {
                FolderView folderView = new FolderView(Int32.MaxValue);
                FindFoldersResults findFolderResults = UserRootFolder.FindFolders(folderView);
                int limitcount = 0;
                foreach (Folder folder in findFolderResults.Folders)
                {
                    try
                    {
                        if (Valuestore.ExportSubFolderLimit != 0)
                        {
                            limitcount = limitcount + 1;
                        }
                        if (limitcount <= Valuestore.ExportSubFolderLimit)
                        {
                            Folders.Add(folder);
                            if (folder.FindFolders(folderView).TotalCount > 0)
                            {
                                GetSubFolders(folder, Folders);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetSubFOlders_foreach", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetSubFOlders", ex.Message);
            }
            return Folders;
        }
        /// <summary>
        /// Converts pairs of hex digits to bytes, accepting either case. Example: "0A1f" gives
        /// {0x0A, 0x1F}. An odd-length string makes the last Substring throw, and a non-hex pair
        /// makes Convert.ToByte throw; neither is caught here.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            byte[] ba = new byte[hex.Length / 2];
            for (var i = 0; i < hex.Length; i += 2)
                ba[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return ba;
        }
    }
}
