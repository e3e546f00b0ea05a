/*
 * Turns mailbox folders, item metadata and schedule settings into the paths, file names, overwrite
 * choices and date ranges an export run uses. The two folder walkers fill a caller-supplied
 * collection depth-first from an Exchange folder. The folder and file builders join a base
 * directory with mask tokens, stripping characters that are invalid in paths. Date ranges come
 * back as text in one fixed format. Most methods catch their own errors, write them to the log
 * under logFolder and return whatever value they held at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MailArchiver;
using Microsoft.Exchange.WebServices.Data;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Globalization;
using MailSuite.Support;

namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// Used for every date range string, with the invariant culture so '/' and ':' stay literal
        /// separators.
        /// </summary>
        private const string DateRangeFormat = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// Format for date tokens inside file names; it contains no '/' or ':', so a formatted
        /// stamp is valid in a file name.
        /// </summary>
        private const string FileStampFormat = "yyyyMMdd-hhmmss";

        /// <summary>
        /// Walks depth-first and adds each matching folder before its children, so parents precede
        /// descendants in the list. The filter is applied at every level. The same collection is
        /// filled and returned, and a failure partway through returns what was gathered so far.
        /// </summary>
        private Collection<Folder> GetAllSubFolders(Folder parentFolder, Collection<Folder> folders, SearchFilter.SearchFilterCollection filter)
        {
            try
            {
                // A page size of int.MaxValue asks for all child folders in one call rather than
                // paging.
                FolderView view = new FolderView(int.MaxValue);
                FindFoldersResults results = parentFolder.FindFolders(filter, view);
                foreach (Folder folder in results.Folders)
                {
                    try
                    {
                        folders.Add(folder);
                        // This check is unfiltered, so the method recurses into any folder that
                        // has children, even if none of them match the filter.
                        if (folder.FindFolders(view).TotalCount > 0)
                        {
                            GetAllSubFolders(folder, folders, filter);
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
            return folders;
        }

        /// <summary>
        /// Unfiltered version of the walk above that caps how many children are taken at each
        /// level. The count is local to each call, so the limit applies per parent, not to the
        /// whole tree.
        /// </summary>
        private Collection<Folder> GetSubFolders(Folder parentFolder, Collection<Folder> folders)
        {
            try
            {
                FolderView view = new FolderView(int.MaxValue);
                FindFoldersResults results = parentFolder.FindFolders(view);
                int count = 0;
                foreach (Folder folder in results.Folders)
                {
                    try
                    {
                        // With a limit of 0, count stays 0 and 0 <= 0 holds, so every child is
                        // taken. With a limit of 2, only the first two children of each folder are
                        // added and walked.
                        if (Valuestore.ExportSubFolderLimit != 0)
                        {
                            count++;
                        }
                        if (count <= Valuestore.ExportSubFolderLimit)
                        {
                            folders.Add(folder);
                            if (folder.FindFolders(view).TotalCount > 0)
                            {
                                GetSubFolders(folder, folders);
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
            return folders;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0A1F" gives { 0x0A, 0x1F }. An
        /// odd-length string makes the last Substring run past the end and throw.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int index = 0; index < hex.Length; index += 2)
            {
                bytes[index / 2] = Convert.ToByte(hex.Substring(index, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Descends into existing directories under basePath that match segments of folderPath,
        /// then appends folderName. For example, with basePath "C:\Exp", folderPath
        /// "\Inbox\Projects" and folderName "Projects", if only C:\Exp\Inbox exists the result is
        /// C:\Exp\Inbox\Projects. On error it returns an empty string.
        /// </summary>
        private string BuildFolderNameMask(string basePath, string folderName, XmlDetails details, string folderPath)
        {
            string result = string.Empty;
            try
            {
                string[] pathParts = folderPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // A single-segment path skips the descent, and the name goes straight under
                // basePath.
                if (pathParts.Length > 1)
                {
                    for (int index = 0; index < pathParts.Length; index++)
                    {
                        // Each segment is tried against the path built so far, so a missing
                        // directory is skipped without ending the walk for later segments.
                        if (Directory.Exists(string.Format("{0}\\{1}", basePath, pathParts[index])))
                        {
                            basePath = string.Format("{0}\\{1}", basePath, pathParts[index]);
                        }
                    }
                }
                result = string.Format("{0}\\{1}", basePath, folderName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getfoldernamemask", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Builds a character class of every character invalid in a file name or a path. Callers
        /// use Replace with "" to delete those characters from values before they go into a name.
        /// </summary>
        private static Regex CreateInvalidCharsRegex()
        {
            string invalidChars = string.Format("{0}{1}", new string(Path.GetInvalidFileNameChars()), new string(Path.GetInvalidPathChars()));
            return new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));
        }

        /// <summary>
        /// Reformats anything that parses as a date under the current culture. Text that does not
        /// parse is returned unchanged.
        /// </summary>
        private static string FormatStamp(string value)
        {
            DateTime parsed;
            if (DateTime.TryParse(value, out parsed))
            {
                value = parsed.ToString(FileStampFormat);
            }
            return value;
        }

        /// <summary>
        /// Appends "_" plus the item's property value with invalid characters removed. Exceptions
        /// from the metadata lookup propagate to the caller's catch.
        /// </summary>
        private string AppendCleanMetadata(string name, Regex invalidChars, Item item, string propertyName)
        {
            string value = GetItemMetadata(item, propertyName, Service).ToString();
            value = invalidChars.Replace(value, "");
            return string.Format("{0}_{1}", name, value);
        }

        /// <summary>
        /// Same as AppendCleanMetadata, but the value is first reformatted to FileStampFormat when
        /// it parses as a date.
        /// </summary>
        private string AppendCleanDate(string name, Regex invalidChars, Item item, string propertyName)
        {
            string value = FormatStamp(GetItemMetadata(item, propertyName, Service).ToString());
            value = invalidChars.Replace(value, "");
            return string.Format("{0}_{1}", name, value);
        }

        /// <summary>
        /// Builds a full file path from an underscore-separated mask of token names. Each token
        /// appends "_" plus a value, and the leading underscore of the file name is trimmed at the
        /// end. If a lookup throws, the catch returns the name built so far, without that trim.
        /// </summary>
        private string BuildFileNameMask(string basePath, string folderName, string subject, XmlDetails details, Item item, string fileNameMask)
        {
            string fileName = string.Empty;
            try
            {
                // Tokens are split on '_', so a token name cannot itself contain an underscore.
                // Lower-casing makes matching case-insensitive.
                string[] maskParts = fileNameMask.Split(new char[] { '_' });
                fileName = string.Format("{0}\\", basePath);
                Regex invalidChars = CreateInvalidCharsRegex();
                // Tokens are matched by substring and the first matching branch wins, so order
                // matters. "e-mail address" is tested before "address", so it maps to emailaddress
                // rather than address.
                for (int index = 0; index < maskParts.Length; index++)
                {
                    string part = maskParts[index].ToLower();
                    if (part.Contains("received"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "DateTimeReceived");
                    }
                    else if (part.Contains("subject"))
                    {
                        subject = invalidChars.Replace(subject, "");
                        fileName = string.Format("{0}_{1}", fileName, subject);
                    }
                    else if (part.Contains("current time stamp"))
                    {
                        // Uses the currentTimeStamp field, so every file named in the same run
                        // gets the same stamp.
                        fileName = string.Format("{0}_{1}", fileName, currentTimeStamp);
                    }
                    else if (part.Contains("unique id"))
                    {
                        // A new GUID each call keeps otherwise identical names distinct.
                        fileName = string.Format("{0}_{1}", fileName, Guid.NewGuid().ToString());
                    }
                    else if (part.Contains("item id"))
                    {
                        string itemId = GetItemMetadata(item, "ItemId", Service).ToString();
                        itemId = invalidChars.Replace(itemId, "");
                        fileName = string.Format("{0}_{1}", fileName, itemId);
                    }
                    else if (part.Contains("folder name"))
                    {
                        folderName = invalidChars.Replace(folderName, "");
                        fileName = string.Format("{0}_{1}", fileName, folderName);
                    }
                    else if (part.Contains("to"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "To");
                    }
                    else if (part.Contains("from"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "From");
                    }
                    else if (part.Contains("sent"))
                    {
                        string sent = FormatStamp(GetItemMetadata(item, "DateTimeSent", Service).ToString());
                        fileName = string.Format("{0}_{1}", fileName, sent);
                    }
                    else if (part.Contains("first name"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "firstname");
                    }
                    else if (part.Contains("last name"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "lastname");
                    }
                    else if (part.Contains("full name"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "fullname");
                    }
                    else if (part.Contains("middle name"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "middlename");
                    }
                    else if (part.Contains("job title"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "jobtitle");
                    }
                    else if (part.Contains("e-mail address"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "emailaddress");
                    }
                    else if (part.Contains("home phone"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "homephone");
                    }
                    else if (part.Contains("mobile number"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "mobilenumber");
                    }
                    else if (part.Contains("business phone"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "businessphone");
                    }
                    else if (part.Contains("address"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "address");
                    }
                    else if (part.Contains("owner"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "owner");
                    }
                    else if (part.Contains("contacts"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "contacts");
                    }
                    else if (part.Contains("start date"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "startdate");
                    }
                    else if (part.Contains("due date"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "duedate");
                    }
                    else if (part.Contains("task status"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "taskstatus");
                    }
                    else if (part.Contains("% complete"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "%Complete");
                    }
                    else if (part.Contains("status description"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "statusdescription");
                    }
                    else if (part.Contains("organizer"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "organizer");
                    }
                    else if (part.Contains("to recipients"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "torecipients");
                    }
                    else if (part.Contains("cc recipients"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "ccrecipients");
                    }
                    else if (part.Contains("location"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "location");
                    }
                    else if (part.Contains("start time"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "starttime");
                    }
                    else if (part.Contains("end time"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "endtime");
                    }
                    else if (part.Contains("duration"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "duration");
                    }
                }
                // Worked example: basePath "C:\Exp", mask "Folder Name_Subject", folderName
                // "Inbox", subject "Re: Hi". The ':' is stripped, giving "C:\Exp\_Inbox_Re Hi",
                // and this step turns it into "C:\Exp\Inbox_Re Hi".
                string directory = Path.GetDirectoryName(fileName);
                string name = Path.GetFileName(fileName);
                fileName = string.Format("{0}\\{1}", directory, name.TrimStart(new char[] { '_' }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getfilenamemask", ex.Message);
            }
            return fileName;
        }

        /// <summary>
        /// Builds an attachment name from details.AttachmentName. Tokens are joined directly onto
        /// basePath, or onto basePath\subFolder, with '_' and no leading trim. So basePath
        /// "C:\Exp", subFolder "Att" and a "Subject" token with subject "Hi" give "C:\Exp\Att_Hi".
        /// </summary>
        private string BuildAttachmentFileNameMask(string basePath, string subFolder, string subject, XmlDetails details, Item item)
        {
            string fileName = basePath;
            try
            {
                Regex invalidChars = CreateInvalidCharsRegex();
                // An empty subFolder leaves the name rooted at basePath itself.
                if (subFolder != "")
                {
                    fileName = string.Format("{0}\\{1}", basePath, subFolder);
                }
                string[] maskParts = details.AttachmentName.Split(new char[] { '_' });
                for (int index = 0; index < maskParts.Length; index++)
                {
                    string part = maskParts[index].ToLower();
                    if (part.Contains("current time stamp"))
                    {
                        // Takes the clock on every call, unlike BuildFileNameMask, so attachments
                        // named at different moments get different stamps.
                        fileName = string.Format("{0}_{1}", fileName, DateTime.Now.ToString(FileStampFormat, CultureInfo.InvariantCulture));
                    }
                    else if (part.Contains("subject"))
                    {
                        subject = invalidChars.Replace(subject, "");
                        fileName = string.Format("{0}_{1}", fileName, subject);
                    }
                    else if (part.Contains("unique id"))
                    {
                        fileName = string.Format("{0}_{1}", fileName, Guid.NewGuid().ToString());
                    }
                    else if (part.Contains("item id"))
                    {
                        string itemId = GetItemMetadata(item, "ItemId", Service).ToString();
                        itemId = invalidChars.Replace(itemId, "");
                        fileName = string.Format("{0}_{1}", fileName, itemId);
                    }
                    else if (part.Contains("to"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "To");
                    }
                    else if (part.Contains("from"))
                    {
                        fileName = AppendCleanMetadata(fileName, invalidChars, item, "From");
                    }
                    else if (part.Contains("sent"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "DateTimeSent");
                    }
                    else if (part.Contains("received"))
                    {
                        fileName = AppendCleanDate(fileName, invalidChars, item, "DateTimeReceived");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getattachmentfilemask", ex.Message);
            }
            return fileName;
        }

        /// <summary>
        /// "skip" is checked before "overwrite", so a condition mentioning both gives "skip".
        /// Anything else, including an empty string, falls back to "rename". A null condition
        /// throws at ToLower.
        /// </summary>
        private static string GetOverwriteAction(string condition)
        {
            if (condition.ToLower().Contains("skip"))
                return "skip";
            else if (condition.ToLower().Contains("overwrite"))
                return "overwrite";
            else
                return "rename";
        }

        /// <summary>
        /// The five wrappers below each pass one condition from XmlDetails through the same rule.
        /// </summary>
        private string GetFileOverwriteAction(XmlDetails details)
        {
            return GetOverwriteAction(details.FileOverwriteCondition);
        }

        private string GetContactOverwriteAction(XmlDetails details)
        {
            return GetOverwriteAction(details.ContactOverwriteCondition);
        }

        private string GetTaskOverwriteAction(XmlDetails details)
        {
            return GetOverwriteAction(details.TaskOverwriteCondition);
        }

        private string GetEventOverwriteAction(XmlDetails details)
        {
            return GetOverwriteAction(details.EventOverwriteCondition);
        }

        private string GetAttachmentOverwriteAction(XmlDetails details)
        {
            return GetOverwriteAction(details.AttachmentOverwriteCondition);
        }

        /// <summary>
        /// Both ends are cut to midnight, so "in the last 7 days" covers whole days even though
        /// DateTime.Now carries a time.
        /// </summary>
        private static string FormatRange(DateTime start, DateTime end)
        {
            return string.Format("{0} to {1}", start.Date.ToString(DateRangeFormat, CultureInfo.InvariantCulture), end.Date.ToString(DateRangeFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Turns a schedule condition into either one midnight stamp (yesterday, today,
        /// incremental) or a "start to end" pair. Unknown conditions return value unchanged, and a
        /// null condition or other failure returns an empty string after logging.
        /// </summary>
        public string GetDateRange(string recipientSmtp, FolderId folderId, string exportFolderPath, string condition, string value, string historyPath)
        {
            string dateRange = string.Empty;
            try
            {
                DateTime weekStart;
                DateTime monthStart;
                switch (condition.ToLower())
                {
                    case "yesterday":
                        dateRange = DateTime.Now.AddDays(-1).Date.ToString(DateRangeFormat, CultureInfo.InvariantCulture);
                        break;
                    case "today":
                        dateRange = DateTime.Now.Date.ToString(DateRangeFormat, CultureInfo.InvariantCulture);
                        break;
                    case "in the last 7 days":
                        dateRange = FormatRange(DateTime.Now.AddDays(-7), DateTime.Now);
                        break;
                    case "last week":
                        weekStart = DateTime.Today;
                        // Steps back to the most recent Sunday, or stays put if today is Sunday.
                        // For example, on a Wednesday it moves back 3 days.
                        while (weekStart.DayOfWeek != DayOfWeek.Sunday)
                        {
                            weekStart = weekStart.AddDays(-1);
                        }
                        // From the Sunday before weekStart through the Saturday just before
                        // weekStart, which is the whole previous Sunday-to-Saturday week.
                        dateRange = FormatRange(weekStart.AddDays(-7), weekStart.AddDays(-1));
                        break;
                    case "this week":
                        weekStart = DateTime.Today;
                        while (weekStart.DayOfWeek != DayOfWeek.Sunday)
                        {
                            weekStart = weekStart.AddDays(-1);
                        }
                        // From this week's Sunday through the following Saturday, which may lie in
                        // the future.
                        dateRange = FormatRange(weekStart, weekStart.AddDays(6));
                        break;
                    case "incremental":
                        try
                        {
                            // The file path comes from the exportFolderPath field, not from the
                            // parameter of the same name.
                            XPathDocument document = new XPathDocument(this.exportFolderPath + "\\QueryTime.xml");
                            XPathNavigator navigator = document.CreateNavigator();
                            // Each QueryTime entry is keyed by the recipient and folder joined
                            // with '_', and only an exact match counts.
                            string queryKey = string.Format("{0}_{1}", recipientSmtp, folderId);
                            // The XPath names are unprefixed, so they match elements in no
                            // namespace, and the registered prefixes play no part in matching.
                            XPathNodeIterator queryTimes = navigator.Select("//QueryTime", CreateNamespaceManager());
                            while (queryTimes.MoveNext())
                            {
                                XPathNavigator folderNode = queryTimes.Current.SelectSingleNode("FolderId");
                                if (folderNode == null || folderNode.Value != queryKey)
                                {
                                    continue;
                                }
                                XPathNavigator startNode = queryTimes.Current.SelectSingleNode("StartTime");
                                if (startNode != null)
                                {
                                    DateTime startTime = Convert.ToDateTime(startNode.Value, CultureInfo.InvariantCulture);
                                    dateRange = startTime.ToString(DateRangeFormat, CultureInfo.InvariantCulture);
                                    // The first matching entry that has a StartTime wins. If no
                                    // entry matches, or the file is missing or unreadable, the
                                    // range stays empty.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("SPToDataSOurce", "fetchitemcollection()_historyPath", ex.Message);
                        }
                        break;
                    case "last month":
                        monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // Runs from the first day of the previous month to the day before this
                        // month's first, so short months are handled without a table.
                        dateRange = FormatRange(monthStart.AddMonths(-1), monthStart.AddDays(-1));
                        break;
                    case "this month":
                        monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth gives the last day, for example 29 for a leap-year February.
                        DateTime monthEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        dateRange = FormatRange(monthStart, monthEnd);
                        break;
                    default:
                        dateRange = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                // This catch does not set ErrorLogPath, so the entry goes to whatever path was set
                // last.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
            return dateRange;
        }

        /// <summary>
        /// Builds a fresh manager each call. "atom" and "a" are both bound to the Atom namespace
        /// URI.
        /// </summary>
        private XmlNamespaceManager CreateNamespaceManager()
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
            namespaceManager.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            namespaceManager.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");
            namespaceManager.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            namespaceManager.AddNamespace("a", "http://www.w3.org/2005/Atom");
            namespaceManager.AddNamespace("georss", "http://www.georss.org/georss");
            namespaceManager.AddNamespace("gml", "http://www.opengis.net/gml");
            return namespaceManager;
        }

        /// <summary>
        /// Tests whether the service can act as the given mailbox by impersonating it and binding
        /// its Junk Email folder. Returns true only if the bind succeeds, and the impersonation
        /// settings stay on the service either way.
        /// </summary>
        private bool CheckImpersonation(ExchangeService service, string mailbox)
        {
            try
            {
                // A mailbox may carry extra data after "||", and only the first part is used, so
                // "box||extra" becomes "box". An input starting with "||" yields the text after
                // it.
                if (mailbox.Contains("||"))
                {
                    string[] parts = mailbox.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                    mailbox = parts[0];
                }
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox);
                try
                {
                    // The header is removed before being added so that repeated calls on one
                    // service do not fail on a duplicate entry. Any error here is ignored so the
                    // bind test still runs.
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", mailbox);
                }
                catch
                {
                }
                // Binding any folder forces a server round trip. A failure here, such as denied
                // impersonation, lands in the catch and returns false.
                Folder.Bind(service, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "checkimpersonation", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Event handler that closes the form only when the user confirms with Yes. Any other
        /// answer leaves the export running.
        /// </summary>
        private void ConfirmEndExport(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to end this export?", "End Export", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Close();
            }
        }
    }
}
