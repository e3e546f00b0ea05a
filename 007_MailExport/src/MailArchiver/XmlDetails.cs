/*
 * Carries one task's export settings as public auto-properties: the account and run-as identity,
 * template and task names, export location and folder and file names, and overwrite conditions for
 * each item kind. It also holds filter strings, the mailbox, archive and public folder choices,
 * CSV input and the OneDrive options. None of them has validation or a default, so strings start
 * null and flags start false. The run-state group at the end is the exception: pageSize starts at
 * 100, and each collection is created by its initializer so callers can add entries at once.
 * Nothing in the class clears those collections, so a reused instance carries entries from an
 * earlier run into the next.
 */
using System.Collections.Generic;

namespace MailArchiver
{
    /// <summary>
    /// Class for storing values to load.
    /// </summary>
    public class XmlDetails
    {
        /// <summary>
        /// Gets or sets the name of the online user.
        /// </summary>
        /// <value>
        /// The name of the online user.
        /// </value>
        public string OnlineUserName { get; set; }

        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>
        /// The name of the template.
        /// </value>
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the time stamp folder.
        /// </summary>
        /// <value>
        /// The time stamp folder.
        /// </value>
        public bool FolderTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the export location.
        /// </summary>
        /// <value>
        /// The export location.
        /// </value>
        public string ExportLocation { get; set; }

        /// <summary>
        /// Gets or sets the name of the export folder.
        /// </summary>
        /// <value>
        /// The name of the export folder.
        /// </value>
        public string ExportFolderName { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string ExportFileName { get; set; }

        /// <summary>
        /// Gets or sets the export contact name.
        /// </summary>
        /// <value>
        /// The export contact name.
        /// </value>
        public string ExportContactName { get; set; }

        /// <summary>
        /// Gets or sets the export task name.
        /// </summary>
        /// <value>
        /// The export task name.
        /// </value>
        public string ExportTaskName { get; set; }

        /// <summary>
        /// Gets or sets the export event name.
        /// </summary>
        /// <value>
        /// The export event name.
        /// </value>
        public string ExportEventName { get; set; }

        /// <summary>
        /// Gets or sets the file overwrite condition.
        /// </summary>
        /// <value>
        /// The file overwrite condition.
        /// </value>
        public string FileOverwriteCondition { get; set; }
        
        /// <summary>
        /// Gets or sets the contac overwrite condition.
        /// </summary>
        /// <value>
        /// The contact overwrite condition.
        /// </value>
        public string ContactOverwriteCondition { get; set; }
        
        /// <summary>
        /// Gets or sets the task overwrite condition.
        /// </summary>
        /// <value>
        /// The task overwrite condition.
        /// </value>
        public string TaskOverwriteCondition { get; set; }

        /// <summary>
        /// Gets or sets the event overwrite condition.
        /// </summary>
        /// <value>
        /// The event overwrite condition.
        /// </value>
        public string EventOverwriteCondition { get; set; }

        /// <summary>
        /// Gets or sets the attachment overwrite condition.
        /// </summary>
        /// <value>
        /// The attachment overwrite condition.
        /// </value>
        public string AttachmentOverwriteCondition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [save attachments].
        /// </summary>
        /// <value>
        /// <c>true</c> if [save attachments]; otherwise, <c>false</c>.
        /// </value>
        public bool SaveAttachments { get; set; }

        /// <summary>
        /// Gets or sets the attachment name.
        /// </summary>
        /// <value>
        /// The attachment name.
        /// </value>
        public string AttachmentName { get; set; }

        /// <summary>
        /// Gets or sets the item filter settings.
        /// </summary>
        /// <value>
        /// The item filter settings.
        /// </value>
        public string ItemFilterSettings { get; set; }

        /// <summary>
        /// Gets or sets the selected folder option.
        /// </summary>
        /// <value>
        /// The selected folder option.
        /// </value>
        public string SelectedFolderOption { get; set; }

        /// <summary>
        /// Gets or sets the type of the task.
        /// </summary>
        /// <value>
        /// The type of the task.
        /// </value>
        public string TaskType { get; set; }

        /// <summary>
        /// Gets or sets the type of the mail box.
        /// </summary>
        /// <value>
        /// The type of the mail box.
        /// </value>
        public string MailBoxType { get; set; }


        /// <summary>
        /// Gets or sets the public folder option.
        /// </summary>
        /// <value>
        /// The public folder option.
        /// </value>
        public string PublicFolderOption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [export public subfolders].
        /// </summary>
        /// <value>
        /// <c>true</c> if [export public subfolders]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeSubPublicFolders { get; set; }

        /// <summary>
        /// Gets or sets the save metadata.
        /// </summary>
        /// <value>
        /// The save metadata.
        /// </value>
        public bool SaveMetadata { get; set; }

        /// <summary>
        /// Gets or sets the selected task type.
        /// </summary>
        /// <value>The selected task type.</value>
        public string SelectedTaskType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [time stamp export folder].
        /// </summary>
        /// <value>
        /// <c>true</c> if [time stamp export folder]; otherwise, <c>false</c>.
        /// </value>
        public bool CreateTimeStampFolder { get; set; }

        /// <summary>
        /// Gets or sets the type of the export.
        /// </summary>
        /// <value>
        /// The type of the export.
        /// </value>
        public string ExportType { get; set; }

        /// <summary>
        /// Gets or sets the date range filter settings.
        /// </summary>
        /// <value>
        /// The date range filter settings.
        /// </value>
        public string DataRangeFilterSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [view export location].
        /// </summary>
        /// <value>
        /// <c>true</c> if [view export location]; otherwise, <c>false</c>.
        /// </value>
        public bool ViewExportLocation { get; set; }

        /// <summary>
        /// Gets or sets the impersonation.
        /// </summary>
        public string RunAs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [all folders].
        /// </summary>
        /// <value>
        /// <c>true</c> if [all folders]; otherwise, <c>false</c>.
        /// </value>
        public bool AllFolders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [remove permissions].
        /// </summary>
        /// <value>
        /// <c>true</c> if [remove permissions]; otherwise, <c>false</c>.
        /// </value>
        public bool RemovePermissions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [export mail box].
        /// </summary>
        /// <value>
        /// <c>true</c> if [export mail box]; otherwise, <c>false</c>.
        /// </value>
        public bool ExportMailBox { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [export online archive].
        /// </summary>
        /// <value>
        /// <c>true</c> if [export online archive]; otherwise, <c>false</c>.
        /// </value>
        public bool ExportOnlineArchive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [export public folders].
        /// </summary>
        /// <value>
        /// <c>true</c> if [export public folders]; otherwise, <c>false</c>.
        /// </value>
        public bool ExportPublicFolders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [save from CSV].
        /// </summary>
        /// <value>
        /// <c>true</c> if [save from CSV]; otherwise, <c>false</c>.
        /// </value>
        public bool SaveFromCsv { get; set; }

        /// <summary>
        /// Gets or sets the CSV path.
        /// </summary>
        /// <value>
        /// The CSV path.
        /// </value>
        public string CsvPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [OD specific user].
        /// </summary>
        /// <value>
        /// <c>true</c> if [OD specific user]; otherwise, <c>false</c>.
        /// </value>
        public bool ODSpecificUser { get; set; }

        /// <summary>
        /// Gets or sets the OD specific URL.
        /// </summary>
        /// <value>
        /// The OD specific URL.
        /// </value>
        public string ODSpecificURL { get; set; }

        // The PST runner's (016) state of a run: the page size of its item queries, the mailbox counts
        // and root folders, the public folders' export paths and the run's filters and options.
        public int pageSize { get; set; } = 100;
        /// <summary>
        /// Holds one int per string key and starts empty. The indexer throws KeyNotFoundException
        /// for a key never added, so a first count must be stored with Add or by assigning through
        /// the indexer. The default comparer is case-sensitive, so keys such as "User@x" and
        /// "user@x" keep two separate counts.
        /// </summary>
        public Dictionary<string, int> userWiseCount { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// A separate dictionary from userWiseCount with its own keys. A key present in one is not
        /// necessarily present in the other, so reading both for the same user needs TryGetValue or
        /// ContainsKey to avoid KeyNotFoundException.
        /// </summary>
        public Dictionary<string, int> userWiseprocessedCount { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Maps a string key to an EWS FolderId object and holds references, not copies. Keys are
        /// matched case-sensitively. Calling Add with a key that is already present throws
        /// ArgumentException, while assigning through the indexer replaces the stored FolderId.
        /// </summary>
        public Dictionary<string, Microsoft.Exchange.WebServices.Data.FolderId> userMailBoxRootfolderList { get; set; } = new Dictionary<string, Microsoft.Exchange.WebServices.Data.FolderId>();
        /// <summary>
        /// Has no initializer, so it is null until set. Calling string members on it before then
        /// throws NullReferenceException.
        /// </summary>
        public string PublicaddFolderName { get; set; }
        /// <summary>
        /// String-to-string map that starts empty. Add throws ArgumentException for a duplicate
        /// key, while assigning through the indexer overwrites the earlier path without warning.
        /// </summary>
        public Dictionary<string, string> PublicFolders { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Keeps EWS SearchFilter objects in insertion order. The list only stores them and does
        /// not combine them, so the code that builds a query decides how they are joined. An empty
        /// list means no filters of this group were added.
        /// </summary>
        public List<Microsoft.Exchange.WebServices.Data.SearchFilter> filterExchangeArray { get; set; } = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
        /// <summary>
        /// A separate list from filterExchangeArray, so filters added here never appear in the
        /// other group. It starts empty rather than null, so it can be counted or iterated before
        /// anything is added.
        /// </summary>
        public List<Microsoft.Exchange.WebServices.Data.SearchFilter> filterAnyKeywordArray { get; set; } = new List<Microsoft.Exchange.WebServices.Data.SearchFilter>();
        /// <summary>
        /// Defaults to false. It is independent of the RunAs string, so setting one never changes
        /// the other.
        /// </summary>
        public bool UseImpersonation { get; set; }
        /// <summary>
        /// A string with no default, null until set. Callers compare it as text, not as a typed
        /// value.
        /// </summary>
        public string parentproMode { get; set; }
        /// <summary>
        /// Held as a string rather than a bool, so callers must compare its text. It is null until
        /// set.
        /// </summary>
        public string DoNotDedup { get; set; }
    }
}
