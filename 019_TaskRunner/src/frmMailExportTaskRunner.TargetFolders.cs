/*
 * Creates or reuses a chain of folders in the destination mailbox that mirrors a
 * backslash-separated source folder path, and returns the id of the deepest folder. Each path
 * segment is renamed through a placeholder mask before it is looked up.
 * CreateFolderInTargetMailbox reads three pieces of form state: it goes through the form's
 * destinationService, checks exportDetails.FileOverwriteCondition to decide whether to reuse or
 * duplicate, and relies on GetImportFolderNameMask, which reads currentTimeStamp. The remaining
 * helpers return the export column names for each folder class and turn option text into Exchange
 * Web Services enum values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using MailArchiver;
using ExchangeMailExtractor;
using System.Security.Cryptography.X509Certificates;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : System.Windows.Forms.Form
    {
        #region CreateFolderInTargetMailbox

        /// <summary>
        /// Walks the path one segment at a time, and each level is searched for or created under
        /// the folder chosen for the level before it. For example, with path "Inbox\Reports", mask
        /// "&lt;Folder Name&gt;" and "merge": level 0 finds "Inbox" under the message root and
        /// keeps its id A. Level 1 finds no "Reports" under A, so it creates "Reports" under A with
        /// the source folder class and returns that new id.
        /// </summary>
        private string CreateFolderInTargetMailbox(string folderpath, string filteredfoldersmapping, ExchangeService service, Folder strSrcFolderInfo, WellKnownFolderName WellKnownFolderDestination, string rootFolderid, string strMailboxInfo)
        {
            // Holds the id of the folder reached so far and is also the method's result. It stays
            // empty if no level succeeds, so an empty or separator-only path returns an empty
            // string.
            var strFldId = string.Empty;

            try
            {

                // RemoveEmptyEntries drops blanks from doubled, leading or trailing backslashes,
                // so "\A\\B\" yields the two segments "A" and "B".
                var arrDestFolder = folderpath.Split(new[] {@"\"}, StringSplitOptions.RemoveEmptyEntries);
                // Zero means the segment is looked up at the top level, and any other value means
                // it is looked up under strFldId. The counter only advances after a level
                // succeeds.
                var counter = 0;

                // The page size int.MaxValue returns all matches in one call. FolderView's default
                // traversal is shallow, so only direct children of the searched folder are
                // compared.
                var view = new FolderView(int.MaxValue);
                // Only the id and display name are requested, because the code reads nothing else
                // from the matches.
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                view.PropertySet.Add(FolderSchema.DisplayName);

                // Holds the masked name of the current segment; despite its name it is a single
                // folder name, not a path.
                var strDestinationfolderPath = string.Empty;
                foreach (var subFolder in arrDestFolder)
                {
                    try
                    {
                        // The mapping is applied to every segment, so each level gets its own mask
                        // output, for example "<Folder Name>_<Current Time Stamp>" turns every
                        // segment into "name_stamp".
                        strDestinationfolderPath = GetImportFolderNameMask(subFolder, filteredfoldersmapping, strMailboxInfo);

                        // The first segment is anchored at well-known folders, and every later one
                        // is anchored at the folder id found or created on the previous pass.
                        if (counter == 0)
                        {
                            // Matches on the exact masked display name.
                            var filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, strDestinationfolderPath);
                            // The top-level search runs against the message folder root of the
                            // destination mailbox, through the form's destinationService.
                            var results = destinationService.FindFolders(WellKnownFolderName.MsgFolderRoot, filter, view);
                            if (results.Folders.Count > 0)
                            {
                                // In "merge" mode an existing folder is reused as is, so items
                                // land in it; any other setting leads to a new, separately named
                                // folder.
                                if (exportDetails.FileOverwriteCondition == "merge")
                                {
                                    // Every match overwrites strFldId, so when several folders
                                    // share the name, the last one returned wins.
                                    foreach (var folder in results.Folders)
                                    {
                                        strFldId = folder.Id.ToString();
                                    }
                                }
                                else
                                {
                                    // The name exists at the root but is not being merged into.
                                    // Calendar, contact and task folders are then looked up under
                                    // their own well-known folder instead of the root, and all
                                    // other classes get a timestamped copy at the root.
                                    switch (strSrcFolderInfo.FolderClass)
                                    {
                                        case "IPF.Appointment":
                                            // Searches the direct children of the Calendar folder,
                                            // because appointment folders are created there and
                                            // not under the message root.
                                            var resultsq = destinationService.FindFolders(WellKnownFolderName.Calendar, filter, view);
                                            if (resultsq.Folders.Count > 0)
                                            {
                                                if (exportDetails.FileOverwriteCondition == "merge")
                                                {
                                                    foreach (var folder in resultsq.Folders)
                                                    {
                                                        strFldId = folder.Id.ToString();
                                                    }
                                                }
                                                else
                                                {
                                                    var fldSource = new CalendarFolder(destinationService);
                                                    // The suffix uses "hh", a 12-hour hour without an
                                                    // AM/PM marker. At 2:05:09 PM the time part is
                                                    // "020509", the same digits as 2:05:09 AM.
                                                    fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                    fldSource.Save(WellKnownFolderName.Calendar);
                                                    strFldId = fldSource.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                // If there is no child of that name under Calendar,
                                                // the plain masked name is free, so no suffix is
                                                // added.
                                                var createSrcfolder = new CalendarFolder(destinationService);
                                                createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                                createSrcfolder.Save(WellKnownFolderName.Calendar);
                                                strFldId = createSrcfolder.Id.ToString();
                                            }

                                            break;
                                        case "IPF.Contact":
                                            var resultsCm = destinationService.FindFolders(WellKnownFolderName.Contacts, filter, view);
                                            if (resultsCm.Folders.Count > 0)
                                            {
                                                if (exportDetails.FileOverwriteCondition == "merge")
                                                {
                                                    foreach (var folder in resultsCm.Folders)
                                                    {
                                                        strFldId = folder.Id.ToString();
                                                    }
                                                }
                                                else
                                                {
                                                    var fldSource = new ContactsFolder(destinationService);
                                                    fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                    fldSource.Save(WellKnownFolderName.Contacts);
                                                    strFldId = fldSource.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                var createSrcfolder = new ContactsFolder(destinationService);
                                                createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                                createSrcfolder.Save(WellKnownFolderName.Contacts);
                                                strFldId = createSrcfolder.Id.ToString();
                                            }

                                            break;
                                        case "IPF.Task":
                                            var resultsTk = destinationService.FindFolders(WellKnownFolderName.Tasks, filter, view);
                                            if (resultsTk.Folders.Count > 0)
                                            {
                                                if (exportDetails.FileOverwriteCondition == "merge")
                                                {
                                                    foreach (var folder in resultsTk.Folders)
                                                    {
                                                        strFldId = folder.Id.ToString();
                                                    }
                                                }
                                                else
                                                {
                                                    var fldSource = new TasksFolder(destinationService);
                                                    fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                    fldSource.Save(WellKnownFolderName.Tasks);
                                                    strFldId = fldSource.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                var createSrcfolder = new TasksFolder(destinationService);
                                                createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                                createSrcfolder.Save(WellKnownFolderName.Tasks);
                                                strFldId = createSrcfolder.Id.ToString();
                                            }

                                            break;
                                        // The masked name already exists at the root, so a generic
                                        // folder always gets the timestamp suffix to keep its name
                                        // apart.
                                        default:
                                            var fldDefault = new Folder(destinationService);
                                            fldDefault.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                            // Copies the source folder's class so the new folder
                                            // holds the same kind of items as the source.
                                            fldDefault.FolderClass = strSrcFolderInfo.FolderClass;
                                            fldDefault.Save(WellKnownFolderName.MsgFolderRoot);
                                            strFldId = fldDefault.Id.ToString();
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // The name is not at the root, but calendar, contact and task
                                // folders still check their own well-known folder, since a
                                // same-named folder may already exist there.
                                switch (strSrcFolderInfo.FolderClass)
                                {
                                    case "IPF.Appointment":
                                        var resultsq = destinationService.FindFolders(WellKnownFolderName.Calendar, filter, view);
                                        if (resultsq.Folders.Count > 0)
                                        {
                                            if (exportDetails.FileOverwriteCondition == "merge")
                                            {
                                                foreach (var folder in resultsq.Folders)
                                                {
                                                    strFldId = folder.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                var fldSource = new CalendarFolder(destinationService);
                                                fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                fldSource.Save(WellKnownFolderName.Calendar);
                                                strFldId = fldSource.Id.ToString();
                                            }
                                        }
                                        else
                                        {
                                            var createSrcfolder = new CalendarFolder(destinationService);
                                            createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                            createSrcfolder.Save(WellKnownFolderName.Calendar);
                                            strFldId = createSrcfolder.Id.ToString();
                                        }

                                        break;
                                    case "IPF.Contact":
                                        var resultsCm = destinationService.FindFolders(WellKnownFolderName.Contacts, filter, view);
                                        if (resultsCm.Folders.Count > 0)
                                        {
                                            if (exportDetails.FileOverwriteCondition == "merge")
                                            {
                                                foreach (var folder in resultsCm.Folders)
                                                {
                                                    strFldId = folder.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                var fldSource = new ContactsFolder(destinationService);
                                                fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                fldSource.Save(WellKnownFolderName.Contacts);
                                                strFldId = fldSource.Id.ToString();
                                            }
                                        }
                                        else
                                        {
                                            var createSrcfolder = new ContactsFolder(destinationService);
                                            createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                            createSrcfolder.Save(WellKnownFolderName.Contacts);
                                            strFldId = createSrcfolder.Id.ToString();
                                        }

                                        break;
                                    case "IPF.Task":
                                        var resultsTk = destinationService.FindFolders(WellKnownFolderName.Tasks, filter, view);
                                        if (resultsTk.Folders.Count > 0)
                                        {
                                            if (exportDetails.FileOverwriteCondition == "merge")
                                            {
                                                foreach (var folder in resultsTk.Folders)
                                                {
                                                    strFldId = folder.Id.ToString();
                                                }
                                            }
                                            else
                                            {
                                                var fldSource = new TasksFolder(destinationService);
                                                fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                                fldSource.Save(WellKnownFolderName.Tasks);
                                                strFldId = fldSource.Id.ToString();
                                            }
                                        }
                                        else
                                        {
                                            var createSrcfolder = new TasksFolder(destinationService);
                                            createSrcfolder.DisplayName = string.Format("{0}", strDestinationfolderPath);
                                            createSrcfolder.Save(WellKnownFolderName.Tasks);
                                            strFldId = createSrcfolder.Id.ToString();
                                        }

                                        break;
                                    // A generic folder missing from the root is created there
                                    // under the plain masked name.
                                    default:
                                        var fldDefault = new Folder(destinationService);
                                        fldDefault.DisplayName = strDestinationfolderPath;
                                        fldDefault.FolderClass = strSrcFolderInfo.FolderClass;
                                        fldDefault.Save(WellKnownFolderName.MsgFolderRoot);
                                        strFldId = fldDefault.Id.ToString();
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // For deeper levels the same exact-name filter is applied, but only
                            // among the children of the previous level's folder.
                            var filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, strDestinationfolderPath);
                            // Converts the stored unique id string back into a FolderId to use as
                            // the search root.
                            var results = destinationService.FindFolders(new FolderId(strFldId), filter, view);
                            if (results.Folders.Count > 0)
                            {
                                // Merging reuses the existing child, so the next segment is looked
                                // up inside it.
                                if (exportDetails.FileOverwriteCondition == "merge")
                                {
                                    foreach (var folder in results.Folders)
                                    {
                                        strFldId = folder.Id.ToString();
                                    }
                                }
                                else
                                {
                                    // The child exists and is not merged into, so a timestamped
                                    // sibling of the matching type is created under the same
                                    // parent and becomes the new anchor.
                                    switch (strSrcFolderInfo.FolderClass)
                                    {
                                        case "IPF.Appointment":
                                            var fldSource = new CalendarFolder(destinationService);
                                            fldSource.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                            fldSource.Save(new FolderId(strFldId));
                                            strFldId = fldSource.Id.ToString();
                                            break;
                                        case "IPF.Contact":
                                            var fldSourcecnt = new ContactsFolder(destinationService);
                                            fldSourcecnt.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                            fldSourcecnt.Save(new FolderId(strFldId));
                                            strFldId = fldSourcecnt.Id.ToString();
                                            break;
                                        case "IPF.Task":
                                            var fldSourcetsk = new TasksFolder(destinationService);
                                            fldSourcetsk.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                            fldSourcetsk.Save(new FolderId(strFldId));
                                            strFldId = fldSourcetsk.Id.ToString();
                                            break;
                                        default:
                                            var fldDefaulte = new Folder(destinationService);
                                            fldDefaulte.DisplayName = string.Format("{0}_{1}", strDestinationfolderPath, DateTime.Now.ToString("yyyyMMddhhmmss", CultureInfo.InvariantCulture));
                                            fldDefaulte.FolderClass = strSrcFolderInfo.FolderClass;
                                            fldDefaulte.Save(new FolderId(strFldId));
                                            strFldId = fldDefaulte.Id.ToString();
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // There is no child of that name, so one is created with the plain
                                // masked name under the previous level's folder.
                                switch (strSrcFolderInfo.FolderClass)
                                {
                                    case "IPF.Appointment":
                                        var fldSource = new CalendarFolder(destinationService);
                                        fldSource.DisplayName = strDestinationfolderPath;
                                        // Unlike the top-level branches, the typed folders here
                                        // also copy the source folder class explicitly.
                                        fldSource.FolderClass = strSrcFolderInfo.FolderClass;
                                        fldSource.Save(new FolderId(strFldId));
                                        strFldId = fldSource.Id.ToString();
                                        break;
                                    case "IPF.Contact":
                                        var fldSourcecnt = new ContactsFolder(destinationService);
                                        fldSourcecnt.DisplayName = strDestinationfolderPath;
                                        fldSourcecnt.FolderClass = strSrcFolderInfo.FolderClass;
                                        fldSourcecnt.Save(new FolderId(strFldId));
                                        strFldId = fldSourcecnt.Id.ToString();
                                        break;
                                    case "IPF.Task":
                                        var fldSourcetsk = new TasksFolder(destinationService);
                                        fldSourcetsk.DisplayName = strDestinationfolderPath;
                                        fldSourcetsk.FolderClass = strSrcFolderInfo.FolderClass;
                                        fldSourcetsk.Save(new FolderId(strFldId));
                                        strFldId = fldSourcetsk.Id.ToString();
                                        break;
                                    default:
                                        var fldDefault = new Folder(destinationService);
                                        fldDefault.DisplayName = strDestinationfolderPath;
                                        fldDefault.FolderClass = strSrcFolderInfo.FolderClass;
                                        fldDefault.Save(new FolderId(strFldId));
                                        strFldId = fldDefault.Id.ToString();
                                        break;
                                }
                            }
                        }

                        // This is reached only if the level completed, so a failed level leaves
                        // counter unchanged. In that case the next segment is looked up at the top
                        // level again, while strFldId still holds the last successful id.
                        counter++;
                    }
                    catch (Exception exc)
                    {
                        // Logs and moves on to the next segment, so one failing level does not
                        // stop the loop.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexporttaskrunner", "CreateFolderInTargetMailbox", exc.Message);
                    }
                }

            }
            catch (Exception exc)
            {
                // Catches failures outside the per-segment loop, such as a null folderpath, and
                // returns whatever id was reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexporttaskrunner", "CreateFolderInTargetMailbox", exc.Message);
            }

            // This is the id of the deepest folder found or created, or an empty string when no
            // level succeeded.
            return strFldId;
        }

        /// <summary>
        /// Builds a folder name from an underscore-separated template of placeholders, inserting
        /// the segment name, the mailbox part of strMailboxInfo, or the form's currentTimeStamp.
        /// For example, with mask "&lt;Source Mailbox Address&gt;_&lt;Folder Name&gt;", segment
        /// "Inbox" and mailbox info "box1||rest", the name grows to "_box1", then "_box1_Inbox",
        /// and trimming yields "box1_Inbox".
        /// </summary>
        private string GetImportFolderNameMask(string subFolder, string filteredfoldersmapping, string strMailboxInfo)
        {
            var strDestinationfolderPath = string.Empty;
            try
            {
                // The mask is split on '_', so a placeholder token can only match if it appears
                // whole between underscores.
                var arrFilteredFoldersMapping = filteredfoldersmapping.Split('_');

                // Tokens that match no placeholder are skipped, so literal text in the mask does
                // not reach the name. A mask with no known placeholder produces an empty name.
                foreach (var strSubstring in arrFilteredFoldersMapping)
                {
                    try
                    {
                        if (strSubstring == "<Folder Name>")
                        {
                            strDestinationfolderPath = string.Format("{0}_{1}", strDestinationfolderPath, subFolder);
                        }
                        else if (strSubstring == "<Source Mailbox Address>")
                        {
                            // Only the text before the first "||" is used. If strMailboxInfo holds
                            // nothing but separators, the index fails, that token is logged and
                            // skipped, and the other tokens still apply.
                            strDestinationfolderPath = string.Format("{0}_{1}", strDestinationfolderPath, strMailboxInfo.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                        }
                        else if (strSubstring == "<Current Time Stamp>")
                        {
                            strDestinationfolderPath = string.Format("{0}_{1}", strDestinationfolderPath, currentTimeStamp);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failure on one token is logged and the remaining tokens are still
                        // processed.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner.frmmailexporttaskrunner", "GetImportFolderNameMask", exc.Message);
                    }
                }

                // Each append adds a leading '_', so trimming removes the one in front of the
                // first value. Trimming also removes underscores that begin or end the values
                // themselves, for example a folder named "_Old" comes out as "Old".
                strDestinationfolderPath = strDestinationfolderPath.TrimStart(new[] { '_' });
                strDestinationfolderPath = strDestinationfolderPath.TrimEnd(new[] { '_' });
            }
            catch (Exception exc)
            {
                // Catches failures such as a null mask and returns the name built so far, which is
                // empty if the split itself failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner.frmmailexporttaskrunner", "GetImportFolderNameMask", exc.Message);
            }
            return strDestinationfolderPath;
        }

        #endregion

        #region GetListOfFields

        /// <summary>
        /// Replaces the caller's list with a fresh list of export column names chosen by the exact,
        /// case-sensitive folder class string.
        /// </summary>
        private void GetListOfFields(ref List<string> arrFields, string FolderClass)
        {
            try
            {
                // A new list is assigned through the ref parameter, so the caller's previous list
                // is not modified and its contents are dropped.
                arrFields = new List<string>();
                switch (FolderClass)
                {
                    case "IPF.Appointment":
                        // The appointment columns start with From, To, Body, and have no separate
                        // "Cc" entry; recipients are listed at the end instead as ToRecipients,
                        // CcRecipients and BccRecipients.
                        arrFields.AddRange(new[]
                        {
                            "From", "To", "Body", "Subject", "DateTimeReceived", "DateTimeSent", "ItemSize (KB)",
                            "AppointmentSequenceNumber", "AppointmentState", "AppointmentType", "Duration", "End Time",
                            "LegacyFreeBusyStatus", "Location", "MeetingRequestWasSent", "Organizer", "ReminderDueBy",
                            "ReminderMinutesBeforeStart", "Start Time", "All Day Event", "Recurrence", "ToRecipients",
                            "CcRecipients", "BccRecipients"
                        });
                        break;
                    case "IPF.Contact":
                        arrFields.AddRange(new[]
                        {
                            "From", "To", "Cc", "Body", "Subject", "DateTimeReceived", "DateTimeSent", "ItemSize (KB)",
                            "Alias", "AssistantName", "Manager", "MiddleName", "Mileage", "NickName", "Notes",
                            "OfficeLocation", "First Name", "Full Name", "Last Name", "Profession", "Surname",
                            "Business Phone", "Home Phone", "Mobile Number", "Fax Number", "Company", "Job Title",
                            "Address", "Email Address"
                        });
                        break;
                    case "IPF.Task":
                        arrFields.AddRange(new[]
                        {
                            "From", "To", "Cc", "Body", "Subject", "DateTimeReceived", "DateTimeSent", "ItemSize (KB)",
                            "ActualWork", "BillingInformation", "ChangeCount", "Companies", "CompleteDate", "Contacts",
                            "DueDate", "IsComplete", "ReminderMinutesBeforeStart", "Owner", "% Complete", "Sensitivity",
                            "StartDate", "Task Status", "StatusDescription", "TotalWork"
                        });
                        break;
                    // Any other class, including mail folders and unknown classes, gets the nine
                    // common columns, which include "Bcc".
                    default:
                        arrFields.AddRange(new[]
                        {"From", "To", "Cc", "Bcc", "Body", "Subject", "DateTimeReceived", "DateTimeSent", "ItemSize (KB)"});
                        break;
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "GetListofFields", exc.Message);
            }
        }

        #endregion

        /// <summary>
        /// Returns And only for the text "and" in any letter case, and Or for every other value,
        /// including an empty string.
        /// </summary>
        private LogicalOperator ParseLogicalOperator(string strsearchopt)
        {
            // A null argument makes ToLower throw, since there is no null check here.
            if (strsearchopt.ToLower() == "and")
                return LogicalOperator.And;
            
            return LogicalOperator.Or;
        }

        /// <summary>
        /// Maps a folder option name, compared in lower case, to the well-known folder that the
        /// search starts from.
        /// </summary>
        private WellKnownFolderName ParseWellKnownFolderName(string foldername)
        {
            switch (foldername.ToLower())
            {
                // The plain and "recursive" spellings return the same root, because the recursion
                // choice is not carried in the returned value.
                case "publicfolders":
                case "publicfoldersrecursive":
                    return WellKnownFolderName.PublicFoldersRoot;
                case "messagefolders":
                case "messagefoldersrecursive":
                    return WellKnownFolderName.MsgFolderRoot;
                case "inbox":
                    return WellKnownFolderName.Inbox;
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
                // "onlinearchive" points at the root of the archive mailbox's message folders, not
                // the primary mailbox.
                case "onlinearchive":
                    return WellKnownFolderName.ArchiveMsgFolderRoot;
                // Unrecognised names fall back to the message folder root instead of failing.
                default:
                    return WellKnownFolderName.MsgFolderRoot;
            }
        }
    }
}
