using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;

namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// Handles a single folder: the EWS connection, the folder, the task settings, a downloader
        /// for raw item bytes, the filter mappings, the export root and the mailbox label come in
        /// as parameters. exportPath and mailboxName are reassigned only inside this method,
        /// because strings are passed by value, while metadataTable is passed by ref and gains
        /// columns and rows that stay with the caller. wellKnownFolderName, targetMailbox and
        /// userMailId are handed to the target-folder creation in import mode, and userMailId also
        /// keys the date-history lookups and the recorded query times.
        /// </summary>
        private void ExportFolderItems(string userMailId, Microsoft.Exchange.WebServices.Data.ExchangeService service, Microsoft.Exchange.WebServices.Data.Folder folder, MailArchiver.XmlDetails xmlDetails, ExchangeMailExtractor.ExchangeMail exchangeMail, List<MailExport.ExchangeItemMapping> itemMappings, string exportPath, string mailboxName, ref DataTable metadataTable, Microsoft.Exchange.WebServices.Data.WellKnownFolderName wellKnownFolderName, string targetMailbox)
        {
            // Both names are compared after lowercasing, so "IPM_SUBTREE" or "Top of Information
            // Store" in any casing skip the folder entirely: no directory is created, no query is
            // run and no metadata file is written. Every other display name, including empty ones,
            // goes through the full export.
            if (folder.DisplayName.ToLower() != "ipm_subtree" && folder.DisplayName.ToLower() != "top of information store")
            {
                // Filled only when SaveMetadata is set; it drives both the columns added to
                // metadataTable here and the per-item row values written near the end of the loop,
                // so both steps see the same list in the same order.
                List<string> metadataFields = new List<string>();
                Folder parentFolder;
                // A label such as "Sales|primary" is cut to "Sales" before it is used in directory
                // and workbook names; a label without a pipe is kept as is, and only the text
                // before the first pipe survives.
                if (mailboxName.Contains('|'))
                {
                    string[] nameParts = mailboxName.Split('|');
                    mailboxName = nameParts[0];
                }
                // GetListOfFields chooses the fields from the folder's class, so a contacts folder
                // and a mail folder can produce different metadata columns; without SaveMetadata
                // the list stays empty, no columns are added and no row values are read later.
                if (exportDetails.SaveMetadata)
                {
                    GetListOfFields(ref metadataFields, folder.FolderClass);
                }
                // The table arrives by ref and can already hold columns from an earlier folder, so
                // Columns.Add throws a DuplicateNameException for a field that is already a
                // column; that exception is logged and the existing column is kept, which still
                // lets the later rows fill it.
                foreach (string field in metadataFields)
                {
                    try
                    {
                        metadataTable.Columns.Add(field);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message);
                    }
                }
                // Receives the items of every result page before any of them is exported, so the
                // whole folder's result set is held in memory at once and its count sets the
                // progress bar maximum.
                var itemColl = new List<Microsoft.Exchange.WebServices.Data.Item>();

                parentFolder = null;
                // Only the export task types write to disk; for the two import types no local
                // directory is built here and items are saved to the target mailbox instead.
                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                {
                    // With CreateTimeStampFolder the layout is root\task\mailbox\historySubfolder,
                    // otherwise root\task\mailbox; a task "Daily" and mailbox "Sales" give
                    // root\Daily\Sales. Directory.CreateDirectory also creates any missing parent
                    // levels, so only the root needs to exist beforehand.
                    if (exportDetails.CreateTimeStampFolder)
                    {
                        exportPath = string.Format("{0}\\{1}\\{2}\\{3}", exportPath, _TaskName, mailboxName, historySubfolder);
                    }
                    else
                    {
                        exportPath = string.Format("{0}\\{1}\\{2}", exportPath, _TaskName, mailboxName);
                    }
                    if (!System.IO.Directory.Exists(exportPath))
                    {
                        System.IO.Directory.CreateDirectory(exportPath);
                    }
                }

                // Everything from here to the workbook export runs inside one handler, so a
                // failure outside the inner handlers, such as binding the parent, loading the
                // folder path or creating the item directory, ends this folder's work and is
                // logged under the item-collection start tag.
                try
                {
                    // The parent folder is bound only when the folder reports a parent id; a
                    // root-level folder leaves parentFolder null.
                    if (folder.ParentFolderId != null)
                    {
                        parentFolder = Folder.Bind(service, folder.ParentFolderId);
                    }
                    // Stays empty in export mode; in import mode it receives the id of the folder
                    // created in the target mailbox, and every Save call below uses it.
                    string targetFolderId = string.Empty;

                    FindItemsResults<Item> colResults = null;
                    // Filters are sorted into three groups that are combined after the mapping
                    // loop: itemFilters for single conditions, dateFilters for two-sided ranges
                    // and incremental bounds, and keywordFilters for pipe-separated keyword lists;
                    // searchFilters later receives only the groups that are not empty.
                    var itemFilters = new List<SearchFilter>();
                    var dateFilters = new List<SearchFilter>();
                    // Every "from" mapping below searches this extended string property with a
                    // substring test instead of a named item schema property.
                    ExtendedPropertyDefinition fromProperty = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);
                    var searchFilters = new List<SearchFilter>();
                    var keywordFilters = new List<SearchFilter>();
                    var rangeFilters = new List<SearchFilter>();
                    ExtendedPropertyDefinition folderPathProperty = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);

                    // The folder-path property is not part of the first-class set, so it is added
                    // to the property set and loaded explicitly before it is read; TryGetProperty
                    // leaves folderPathValue null when the server returns no value.
                    PropertySet properties = new PropertySet(BasePropertySet.FirstClassProperties);
                    properties.Add(folderPathProperty);
                    object folderPathValue = null;
                    folder.Load(properties);
                    folder.TryGetProperty(folderPathProperty, out folderPathValue);

                    // Rebuilds the folder path with backslashes: the text is encoded as UTF-16LE,
                    // written as hyphenated hex, each "FE-FF" pair is replaced by "5C-00" (the
                    // UTF-16LE bytes of '\'), hyphens are removed, and HexToBytes plus Unicode
                    // decoding turn it back into text. A character U+FFFE between "Inbox" and
                    // "Orders" is stored as FE-FF and so reads "Inbox\Orders". A null path makes
                    // GetBytes throw ArgumentNullException and the outer handler abandons the
                    // folder.
                    string fullname = Encoding.Unicode.GetString(HexToBytes(BitConverter.ToString(Encoding.Unicode.GetBytes((string)folderPathValue)).Replace("FE-FF", "5C-00").Replace("-", "")));
                    // Zero-based position of the current item; it is read and advanced only inside
                    // the progress-bar delegate in the item loop.
                    int rowIndex = 0;
                    string itemFolderPath = string.Empty;

                    // Export mode asks BuildFolderNameMask for the per-folder directory from the
                    // mailbox directory, the display name, the task settings and the rebuilt path;
                    // import mode instead creates or locates a folder in the target mailbox from
                    // the same rebuilt path and keeps only its id.
                    if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                    {
                        itemFolderPath = BuildFolderNameMask(exportPath, folder.DisplayName, xmlDetails, fullname);
                        if (!System.IO.Directory.Exists(itemFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(itemFolderPath);
                        }
                    }
                    else { targetFolderId = CreateFolderInTargetMailbox(fullname, xmlDetails.ExportFolderName, service, folder, wellKnownFolderName, targetMailbox, userMailId); }
                    // Filled in the invariant "MM/dd/yyyy HH:mm:ss" form around the FindItems
                    // calls and stored per folder in queryTimeList after the query finishes.
                    string queryStartTime = string.Empty;
                    string queryEndTime = string.Empty;
                    DateTime now;

                    // Filter building has its own handler: a failure outside the per-mapping
                    // handler is logged, and whatever filters were gathered before it are still
                    // used by the query below.
                    try
                    {
                        // These working variables are declared once and reassigned for every
                        // mapping; filter is reset at the start of each pass so one mapping's
                        // filter is never added twice.
                        SearchFilter filter = null;
                        string property, condition, value;
                        bool exclude;
                        string[] values;
                        // Each mapping carries a property, a condition, a value and an exclude
                        // flag; property and most conditions are compared lowercased. A failure
                        // while handling one mapping, for example a date or number that does not
                        // parse, is logged and the loop moves on to the next mapping.
                        foreach (MailExport.ExchangeItemMapping mapping in itemMappings)
                        {
                            try
                            {
                                // A new list for each mapping keeps the two bounds of one range
                                // out of the range collection built for the next mapping.
                                rangeFilters = new List<SearchFilter>();
                                property = mapping.property;
                                condition = mapping.condition;
                                value = mapping.value;
                                exclude = mapping.exclude;
                                filter = null;
                                // A mapping with a null property, condition or value adds nothing
                                // and is silently skipped.
                                if (property != null && condition != null && value != null)
                                {
                                    // Body and subject are tested with separate if statements,
                                    // outside the else-if chain that begins at "received"; the
                                    // property names are distinct strings, so at most one branch
                                    // still applies to a mapping.
                                    if (property.ToLower() == "body")
                                    {
                                        if (condition.ToLower() == "contains")
                                        {
                                            // A pipe-separated value becomes one filter per
                                            // non-empty part, and these go to keywordFilters,
                                            // which are joined with OR later. "invoice | receipt"
                                            // splits into "invoice " and " receipt", is trimmed,
                                            // and matches a body containing either word.
                                            if (value.ToLower().Contains("|"))
                                            {
                                                values = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                                // With exclude each keyword becomes its own NOT
                                                // filter, and because the keyword group is
                                                // OR-joined, an item passes when it lacks at least
                                                // one of the keywords.
                                                if (exclude)
                                                {
                                                    foreach (string keyword in values)
                                                    {
                                                        string trimmed = keyword.Trim();
                                                        keywordFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, trimmed)));
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (string keyword in values)
                                                    {
                                                        string trimmed = keyword.Trim();
                                                        keywordFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, trimmed));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A value without pipes becomes a single substring
                                                // test in itemFilters, joined with the configured
                                                // operator instead of OR; it is not trimmed.
                                                if (exclude)
                                                {
                                                    itemFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, value)));
                                                }
                                                else { itemFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, value)); }
                                            }
                                        }
                                        else
                                        {
                                            // Any condition other than "contains" is still turned
                                            // into a substring test on the body, with exclude
                                            // wrapping it in NOT.
                                            if (exclude)
                                            {
                                                itemFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, value)));
                                            }
                                            else
                                            {
                                                itemFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, value));
                                            }
                                        }
                                    }
                                    // Subject mappings follow the same rules as body mappings:
                                    // piped values become OR-joined keyword filters, while a
                                    // single value or any other condition becomes one substring
                                    // test on the subject in itemFilters.
                                    if (property.ToLower() == "subject")
                                    {
                                        if (condition.ToLower() == "contains")
                                        {
                                            if (value.ToLower().Contains("|"))
                                            {
                                                // RemoveEmptyEntries drops the empty parts of inputs
                                                // such as "a||b" or a trailing pipe, so they do not
                                                // create filters that match every subject.
                                                values = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                                if (exclude)
                                                {
                                                    foreach (string keyword in values)
                                                    {
                                                        string trimmed = keyword.Trim();
                                                        keywordFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, trimmed)));
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (string keyword in values)
                                                    {
                                                        string trimmed = keyword.Trim();
                                                        keywordFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, trimmed));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (exclude)
                                                {
                                                    itemFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value)));
                                                }
                                                else
                                                {
                                                    itemFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (exclude)
                                            {
                                                itemFilters.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value)));
                                            }
                                            else
                                            {
                                                itemFilters.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value));
                                            }
                                        }
                                    }

                                    // Received-date mappings on DateTimeReceived. Day-based
                                    // conditions ask GetDateRange for a concrete date, passing the
                                    // mailbox, folder id, item directory, condition, value and
                                    // history path; the item directory is an empty string in
                                    // import mode.
                                    if (property.ToLower() == "received")
                                    {
                                        if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                            // The returned text is parsed with the invariant
                                            // culture, and the end of the window is the start plus
                                            // 23 h 59 min 59 s, so a start at midnight gives a
                                            // window ending one second before the next midnight,
                                            // both bounds inclusive.
                                            var dtStart = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                            var tempDtfrom = dtStart.AddHours(23);
                                            tempDtfrom = tempDtfrom.AddMinutes(59);
                                            var dtEnd = tempDtfrom.AddSeconds(59);

                                            // With exclude both bounds are wrapped in NOT of their
                                            // AND, so only items outside that day match. Either
                                            // way the window goes into dateFilters, and filter
                                            // stays null, so it is not added to itemFilters.
                                            if (exclude)
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                dateFilters.Add(rangeFilter);
                                            }
                                            else
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                dateFilters.Add(rangeFilter);
                                            }
                                        }
                                        else if (condition.ToLower() == "on or after")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                            else { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture)); }
                                        }
                                        else if (condition.ToLower() == "on or before")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59))); }
                                            else { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)); }
                                        }
                                        else if (condition.ToLower() == "incremental")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, "incremental", value, historyCollectionPath);
                                            if (value != string.Empty)
                                            {
                                                // The incremental filter is stored both in
                                                // dateFilters and in filter, so the null check at
                                                // the end of the mapping also adds it to
                                                // itemFilters. With exclude it selects items
                                                // received before the returned moment.
                                                if (exclude) { var incrementalFilter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture))); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                                else { var incrementalFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture)); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                            }
                                        }
                                        else
                                        {
                                            if (value.ToLower().Contains("to"))
                                            {
                                                // GetDateRange may rewrite the range text before it
                                                // is split, so the bounds come from its result, not
                                                // from the configured value.
                                                value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                                // Splitting on "to" with empty entries removed gives
                                                // the start and end texts; DateTime.Parse with the
                                                // invariant culture accepts the spaces around them,
                                                // and the end date is stretched to 23:59:59 so the
                                                // last day is fully included.
                                                var rangeParts = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                                var rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
                                                var rangeEnd = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture);
                                                var tempDtfrom = rangeEnd.AddHours(23);
                                                tempDtfrom = tempDtfrom.AddMinutes(59);
                                                rangeEnd = tempDtfrom.AddSeconds(59);

                                                if (exclude)
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    // With exclude the range becomes NOT of both bounds,
                                                    // matching items outside the period; both forms go
                                                    // to dateFilters and leave filter null.
                                                    var rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                    dateFilters.Add(rangeFilter);
                                                }
                                                else
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    var rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                    dateFilters.Add(rangeFilter);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "sent")
                                    {
                                        // Sent mappings repeat the received rules on DateTimeSent:
                                        // whole-day windows for "yesterday", "today" and "on",
                                        // inclusive single bounds for "on or after" and "on or
                                        // before", an incremental lower bound and "A to B" ranges.
                                        if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                            var dtStart = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                            var tempDtfrom = dtStart.AddHours(23);
                                            tempDtfrom = tempDtfrom.AddMinutes(59);
                                            var dtEnd = tempDtfrom.AddSeconds(59);

                                            if (exclude)
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                dateFilters.Add(rangeFilter);
                                            }
                                            else
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                dateFilters.Add(rangeFilter);
                                            }
                                        }
                                        else if (condition.ToLower() == "on or after")
                                        {
                                            // As with received dates, the single-bound conditions
                                            // set only filter and are added to itemFilters by the
                                            // check at the end of the mapping.
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                            else { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture)); }
                                        }
                                        else if (condition.ToLower() == "on or before")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59))); }
                                            else { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)); }
                                        }
                                        else if (condition.ToLower() == "incremental")
                                        {
                                            // The incremental point for sent dates comes from the
                                            // same GetDateRange call with "incremental", and an
                                            // empty result again adds nothing.
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, "incremental", value, historyCollectionPath);
                                            if (value != string.Empty)
                                            {
                                                if (exclude) { var incrementalFilter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture))); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                                else { var incrementalFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture)); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                            }
                                        }
                                        else
                                        {
                                            // An "A to B" value is passed through GetDateRange,
                                            // split on "to" and its end stretched to 23:59:59
                                            // before both bounds are combined.
                                            if (value.ToLower().Contains("to"))
                                            {
                                                value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                                var rangeParts = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                                var rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
                                                var rangeEnd = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture);

                                                var tempDtfrom = rangeEnd.AddHours(23);
                                                tempDtfrom = tempDtfrom.AddMinutes(59);
                                                rangeEnd = tempDtfrom.AddSeconds(59);
                                                if (exclude)
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                    dateFilters.Add(rangeFilter);
                                                }
                                                else
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                    dateFilters.Add(rangeFilter);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "created")
                                    {
                                        // Creation-date mappings on DateTimeCreated use the same
                                        // day, single-bound, incremental and range rules as
                                        // received and sent dates.
                                        if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                            var dtStart = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                            var tempDtfrom = dtStart.AddHours(23);
                                            tempDtfrom = tempDtfrom.AddMinutes(59);
                                            var dtEnd = tempDtfrom.AddSeconds(59);
                                            if (exclude)
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                dateFilters.Add(rangeFilter);
                                            }
                                            else
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                dateFilters.Add(rangeFilter);
                                            }
                                        }
                                        else if (condition.ToLower() == "on or after")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                            else { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture)); }
                                        }
                                        else if (condition.ToLower() == "on or before")
                                        {
                                            // The end of the named day is included by adding 23 h
                                            // 59 min 59 s to the parsed date.
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59))); }
                                            else { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)); }
                                        }
                                        else if (condition.ToLower() == "incremental")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, "incremental", value, historyCollectionPath);
                                            if (value != string.Empty)
                                            {
                                                if (exclude) { var incrementalFilter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture))); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                                else { var incrementalFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture)); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                            }
                                        }
                                        else
                                        {
                                            // A range value must contain "to"; otherwise the
                                            // mapping adds no filter.
                                            if (value.ToLower().Contains("to"))
                                            {
                                                value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                                var rangeParts = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                                var rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
                                                var rangeEnd = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture);

                                                var tempDtfrom = rangeEnd.AddHours(23);
                                                tempDtfrom = tempDtfrom.AddMinutes(59);
                                                rangeEnd = tempDtfrom.AddSeconds(59);
                                                if (exclude)
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                    dateFilters.Add(rangeFilter);
                                                }
                                                else
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, rangeEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                    dateFilters.Add(rangeFilter);
                                                }
                                            }
                                        }
                                    }
                                    else if (property.ToLower() == "modified")
                                    {
                                        // Modification mappings on LastModifiedTime follow the
                                        // same rules; the range branch stores its end bound in
                                        // dtEnd instead of rangeEnd.
                                        if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                            var dtStart = DateTime.Parse(value, CultureInfo.InvariantCulture);

                                            var tempDtfrom = dtStart.AddHours(23);
                                            tempDtfrom = tempDtfrom.AddMinutes(59);
                                            var dtEnd = tempDtfrom.AddSeconds(59);
                                            if (exclude)
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                dateFilters.Add(rangeFilter);
                                            }
                                            else
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtStart);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtEnd);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                dateFilters.Add(rangeFilter);
                                            }
                                        }
                                        else if (condition.ToLower() == "on or after")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                            else { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture)); }
                                        }
                                        else if (condition.ToLower() == "on or before")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59))); }
                                            else { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)); }
                                        }
                                        else if (condition.ToLower() == "incremental")
                                        {
                                            value = GetDateRange(userMailId, folder.Id, itemFolderPath, "incremental", value, historyCollectionPath);
                                            if (value != string.Empty)
                                            {
                                                if (exclude) { var incrementalFilter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture))); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                                else { var incrementalFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture)); filter = incrementalFilter; dateFilters.Add(incrementalFilter); }
                                            }
                                        }
                                        else
                                        {
                                            if (value.ToLower().Contains("to"))
                                            {
                                                value = GetDateRange(userMailId, folder.Id, itemFolderPath, condition, value, historyCollectionPath);
                                                var rangeParts = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                                var rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
                                                // The end bound is named dtEnd in this branch but is
                                                // stretched to 23:59:59 exactly like rangeEnd in the
                                                // other date properties.
                                                var dtEnd = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture);

                                                var tempDtfrom = dtEnd.AddHours(23);
                                                tempDtfrom = tempDtfrom.AddMinutes(59);
                                                dtEnd = tempDtfrom.AddSeconds(59);
                                                if (exclude)
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                    dateFilters.Add(rangeFilter);
                                                }
                                                else
                                                {
                                                    var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, rangeStart);
                                                    var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtEnd);
                                                    rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                    rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                    SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                    dateFilters.Add(rangeFilter);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "size")
                                    {
                                        // Size values are kilobytes multiplied by 1024 before
                                        // comparison with the item size in bytes, so "50" compares
                                        // against 51200; "equals (approximately)" uses that exact
                                        // byte count in an equality test. An unknown size
                                        // condition leaves filter null.
                                        if (condition.ToLower() == "equals (approximately)")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                        }
                                        else if (condition.ToLower() == "greater than")
                                        {
                                            // The strict and inclusive comparisons differ only in
                                            // the bound: "greater than" 50 excludes an item of
                                            // exactly 51200 bytes, "greater than or equal to" 50
                                            // includes it.
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThan(ItemSchema.Size, int.Parse(value) * 1024)); }
                                            else { filter = new SearchFilter.IsGreaterThan(ItemSchema.Size, int.Parse(value) * 1024); }
                                        }
                                        else if (condition.ToLower() == "greater than or equal to")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                            else { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                        }
                                        else if (condition.ToLower() == "less than")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThan(ItemSchema.Size, int.Parse(value) * 1024)); }
                                            else { filter = new SearchFilter.IsLessThan(ItemSchema.Size, int.Parse(value) * 1024); }
                                        }
                                        else if (condition.ToLower() == "less than or equal to")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                            else { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                        }
                                        else if (condition.ToLower() == "between")
                                        {
                                            // "between" expects "low to high" in kilobytes, so "10
                                            // to 20" becomes 10240 to 20480 bytes, both inclusive;
                                            // int.Parse accepts the spaces around each part. The
                                            // range is placed in dateFilters together with the
                                            // date ranges.
                                            var sizeParts = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                            if (exclude)
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(sizeParts[0]) * 1024);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(sizeParts[1]) * 1024);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters));
                                                dateFilters.Add(rangeFilter);
                                            }
                                            else
                                            {
                                                var theFiltergreaterThanOrEqualTo = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(sizeParts[0]) * 1024);
                                                var theFilterlessThanOrEqualTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(sizeParts[1]) * 1024);
                                                rangeFilters.Add(theFiltergreaterThanOrEqualTo);
                                                rangeFilters.Add(theFilterlessThanOrEqualTo);

                                                SearchFilter rangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, rangeFilters);
                                                dateFilters.Add(rangeFilter);
                                            }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "to")
                                    {
                                        // Recipient mappings search the display string of the To
                                        // line; "contains", "=" and "equals" all become substring
                                        // tests, so "equals" also matches a longer display string
                                        // that contains the value.
                                        if (condition.ToLower() == "contains")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value); }
                                        }
                                        else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value); }
                                        }
                                        else if (condition == "!")
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value));
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "cc")
                                    {
                                        // Cc mappings use the same three conditions on the display
                                        // string of the Cc line.
                                        if (condition.ToLower() == "contains")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value); }
                                        }
                                        else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value); }
                                        }
                                        else if (condition == "!")
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value));
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "from")
                                    {
                                        // Sender mappings apply the same conditions to the
                                        // extended property defined before the loop.
                                        if (condition.ToLower() == "contains")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(fromProperty, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(fromProperty, value); }
                                        }
                                        else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(fromProperty, value)); }
                                            else { filter = new SearchFilter.ContainsSubstring(fromProperty, value); }
                                        }
                                        else if (condition == "!")
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(fromProperty, value));
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "hasattachments")
                                    {
                                        // The condition is not read here: the value "one or more
                                        // attachments" in any casing requires attachments, any
                                        // other value requires none, and exclude swaps true and
                                        // false instead of adding NOT.
                                        if (value.ToLower() == "one or more attachments")
                                        {
                                            if (exclude) { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true); }
                                        }
                                        else
                                        {
                                            if (exclude) { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false); }
                                        }
                                    }
                                    else if (property.ToLower() == "categories")
                                    {
                                        // Only "equals" is handled; it compares the categories
                                        // property with the whole value, and any other condition
                                        // adds nothing.
                                        if (condition.ToLower() == "equals")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Categories, value)); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.Categories, value); }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "read or unread")
                                    {
                                        // "read" in any casing means IsRead true and every other
                                        // value means false; exclude inverts the boolean, and
                                        // conditions other than "equals" add nothing.
                                        if (condition.ToLower() == "equals")
                                        {
                                            if (value.ToLower() == "read")
                                            {
                                                if (exclude) { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false); }
                                                else { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true); }
                                            }
                                            else
                                            {
                                                if (exclude) { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true); }
                                                else { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false); }
                                            }
                                        }
                                    }
                                    else
                                    if (property.ToLower() == "importance")
                                    {
                                        // The condition is not read; "normal" and "high" select
                                        // their levels and every other value, including unknown
                                        // ones, selects Low, with exclude wrapping the equality in
                                        // NOT.
                                        if (value.ToLower() == "normal")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Normal)); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Normal); }
                                        }
                                        else if (value.ToLower() == "high")
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.High)); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.High); }
                                        }
                                        else
                                        {
                                            if (exclude) { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Low)); }
                                            else { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Low); }
                                        }
                                    }
                                    // Single-condition filters land in itemFilters here; day
                                    // windows, ranges and size-between filters were already placed
                                    // in dateFilters, and multi-keyword filters in keywordFilters.
                                    if (filter != null)
                                    {
                                        itemFilters.Add(filter);
                                    }
                                }
                            }
                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP", ex.Message); }
                        }

                        // Keywords are always joined with OR, while the item and date groups use
                        // the operator parsed from ItemFilterSettings. The collections are built
                        // even when empty, but only non-empty ones enter searchFilters; keywords a
                        // and b plus one size filter under AND give (a OR b) AND size.
                        SearchFilter keywordFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, keywordFilters);
                        SearchFilter itemFilter = new SearchFilter.SearchFilterCollection(ParseLogicalOperator(xmlDetails.ItemFilterSettings), itemFilters);
                        SearchFilter dateFilter = new SearchFilter.SearchFilterCollection(ParseLogicalOperator(xmlDetails.ItemFilterSettings), dateFilters);
                        if (keywordFilters.Count > 0)
                        {
                            searchFilters.Add(keywordFilter);
                        }
                        if (itemFilters.Count > 0)
                        {
                            searchFilters.Add(itemFilter);
                        }
                        if (dateFilters.Count > 0) { searchFilters.Add(dateFilter); }
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP", ex.Message); }

                    // Local time is taken just before the first FindItems call.
                    now = System.DateTime.Now;
                    queryStartTime = now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    // With no filters in any group the folder is read without a search filter, so
                    // an empty mapping list, or one whose mappings all failed, returns every item.
                    if (itemFilters.Count > 0 || keywordFilters.Count > 0 || dateFilters.Count > 0)
                    {
                        int offset, pageSize;
                        offset = 0;
                        pageSize = 100;
                        bool moreItems = true;
                        // The top-level join uses the same configured operator as the item and
                        // date groups, so under OR an item that satisfies any one group is
                        // returned.
                        SearchFilter combinedFilter = new SearchFilter.SearchFilterCollection(ParseLogicalOperator(xmlDetails.ItemFilterSettings), searchFilters);
                        try
                        {
                            // Pages of 100 are requested at offsets 0, 100, 200 and so on until
                            // the server reports no more; 250 matches take three calls, the last
                            // returning 50. If a later call throws, the items from pages already
                            // read stay in itemColl and are still exported.
                            while (moreItems)
                            {
                                Microsoft.Exchange.WebServices.Data.ItemView view = new Microsoft.Exchange.WebServices.Data.ItemView(pageSize, offset);
                                colResults = folder.FindItems(combinedFilter, view);
                                itemColl.AddRange(colResults.Items);
                                if (!colResults.MoreAvailable) moreItems = false;
                                if (moreItems) offset += pageSize;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_folderColl_itemfilter>0", ex.Message); }
                    }
                    else
                    {
                        int offset, pageSize;
                        offset = 0;
                        pageSize = 100;
                        try
                        {
                            bool moreItems = true;
                            // Without filters the same paging runs on a plain item view, with its
                            // own log tag when a call fails.
                            while (moreItems)
                            {
                                Microsoft.Exchange.WebServices.Data.ItemView view = new Microsoft.Exchange.WebServices.Data.ItemView(pageSize, offset);
                                colResults = folder.FindItems(view);
                                itemColl.AddRange(colResults.Items);
                                if (!colResults.MoreAvailable) moreItems = false;
                                if (moreItems) offset += pageSize;
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_folderColl_else", ex.Message); }
                    }
                    // The end time is taken after all paging, so the recorded interval covers
                    // every FindItems call for this folder.
                    now = System.DateTime.Now;
                    queryEndTime = now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    try
                    {
                        // Stores this folder's query window in the shared queryTimeList under the
                        // key "userMailId_folderId"; a failure here is logged and the export
                        // continues.
                        WriteQueryTime queryTime = new WriteQueryTime();
                        queryTime.FolderId = string.Format("{0}_{1}", userMailId, folder.Id.ToString());
                        queryTime.StartTime = queryStartTime;
                        queryTime.EndTime = queryEndTime;
                        queryTimeList.mappingDetails.Add(queryTime);
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }
                    // Holds the most recent export path; after the loop it locates the metadata
                    // workbook, and it stays empty in import mode or when the query returned no
                    // items.
                    string exportFile = string.Empty;
                    foreach (Item item in itemColl)
                    {
                        try
                        {
                            // Invoke runs the delegate on the UI thread that owns the label and
                            // waits for it, so rowIndex is advanced before this item is exported.
                            // Because rowIndex is post-incremented, three items show "0 of 3", "1
                            // of 3" and "2 of 3".
                            StatusLabel.Invoke(new MethodInvoker(delegate
                            {
                                ga.Maximum = itemColl.Count;
                                ga.Minimum = 0;
                                ga.Value = rowIndex++;

                                if (ga.Value == ga.Maximum)
                                {
                                    pbValue.Text = "";
                                }
                                else { pbValue.Text = ga.Value + " of " + ga.Maximum; }
                            }));
                            exportFile = string.Empty;
                            string subject = string.Empty;
                            // The character class joins the invalid file-name and path characters,
                            // escaped for use inside brackets, and is used to strip them from the
                            // subject before it becomes part of file names.
                            string invalidChars = string.Format("{0}{1}", new string(System.IO.Path.GetInvalidFileNameChars()), new string(System.IO.Path.GetInvalidPathChars()));
                            Regex invalidCharsRegex = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars)));

                            // The subject is only needed to name files, so import mode skips
                            // reading it; if GetItemMetadata throws, the subject stays empty and
                            // names are built without it.
                            if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                            {
                                try
                                {
                                    subject = GetItemMetadata(item, "Subject", service).ToString();
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(@"ScheduleTaskRunner", @"EnumerateItems()", ex.Message); }
                                subject = invalidCharsRegex.Replace(subject, "");
                            }
                            // The item type picks format and name pattern: mail as .eml from its
                            // MIME content, contacts and groups as .vcf, tasks as .eml, meetings
                            // and appointments as .ics, and any other type as .eml from
                            // DownloadItem.
                            if (item is EmailMessage)
                            {
                                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                                {
                                    // BuildFileNameMask receives the item directory, folder name,
                                    // cleaned subject, the item and the mail name pattern and
                                    // returns a path to which only the extension is added.
                                    exportFile = string.Format("{0}.eml", BuildFileNameMask(itemFolderPath, folder.DisplayName, subject, xmlDetails, item, xmlDetails.ExportFileName));
                                    if (!System.IO.File.Exists(exportFile))
                                    {
                                        // Binding with only MimeContent fetches the full message
                                        // in MIME form, whose bytes are written unchanged as the
                                        // .eml file; a write failure is logged and the item still
                                        // goes on to attachments and metadata.
                                        Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                        Microsoft.Exchange.WebServices.Data.EmailMessage message = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(service, item.Id, mimeProperties);
                                        try
                                        {
                                            using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                            {
                                                stream.Write(message.MimeContent.Content, 0, message.MimeContent.Content.Length);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        // An existing file is handled by the configured action:
                                        // "overwrite" deletes and rewrites it, "rename" writes
                                        // beside it with a GUID suffix, and any other value leaves
                                        // the existing file untouched and writes nothing for this
                                        // item.
                                        string overwriteAction = GetFileOverwriteAction(xmlDetails);
                                        if (overwriteAction == "overwrite")
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(exportFile);
                                                Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                                Microsoft.Exchange.WebServices.Data.EmailMessage message = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(service, item.Id, mimeProperties);
                                                using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                                {
                                                    stream.Write(message.MimeContent.Content, 0, message.MimeContent.Content.Length);
                                                }
                                            }
                                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }
                                        }
                                        else if (overwriteAction == "rename")
                                        {
                                            string directoryName = System.IO.Path.GetDirectoryName(exportFile);
                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(exportFile);
                                            string extension = System.IO.Path.GetExtension(exportFile);
                                            // "Report.eml" becomes "Report_<guid>.eml" in the same
                                            // directory; exportFile itself now points at the new
                                            // name, which the attachment folder and workbook
                                            // location are taken from.
                                            exportFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                            Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                            Microsoft.Exchange.WebServices.Data.EmailMessage message = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(service, item.Id, mimeProperties);
                                            using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                            {
                                                stream.Write(message.MimeContent.Content, 0, message.MimeContent.Content.Length);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Import recreates the message in the target mailbox from the
                                    // raw bytes of DownloadItem wrapped as UTF-8 MIME content; the
                                    // integer property tagged 0xE07 is set to 1 on the unsaved
                                    // item so Save stores it together with the message in the
                                    // folder created earlier.
                                    Microsoft.Exchange.WebServices.Data.EmailMessage newMessage = new Microsoft.Exchange.WebServices.Data.EmailMessage(destinationService);
                                    byte[] itemContent = exchangeMail.DownloadItem(item);
                                    newMessage.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("UTF-8", itemContent);
                                    Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition messageFlags = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0xE07, MapiPropertyType.Integer);
                                    newMessage.SetExtendedProperty(messageFlags, 1);
                                    newMessage.Save(new FolderId(targetFolderId));
                                }
                            }
                            else if (item is Microsoft.Exchange.WebServices.Data.Contact || item is Microsoft.Exchange.WebServices.Data.ContactGroup)
                            {
                                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                                {
                                    // Contacts and groups share the ExportContactName pattern and
                                    // are written as the bytes DownloadItem returns.
                                    exportFile = string.Format("{0}.vcf", BuildFileNameMask(itemFolderPath, folder.DisplayName, subject, xmlDetails, item, xmlDetails.ExportContactName));
                                    if (!System.IO.File.Exists(exportFile))
                                    {
                                        byte[] itemContent = exchangeMail.DownloadItem(item);
                                        System.IO.File.WriteAllBytes(exportFile, itemContent);
                                    }
                                    else
                                    {
                                        // The contact action gives the same three outcomes as for
                                        // mail; a failure during overwrite is swallowed without a
                                        // log entry.
                                        string overwriteAction = GetContactOverwriteAction(xmlDetails);
                                        if (overwriteAction == "overwrite")
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(exportFile);
                                                byte[] itemContent = exchangeMail.DownloadItem(item);
                                                System.IO.File.WriteAllBytes(exportFile, itemContent);
                                            }
                                            catch { }
                                        }
                                        else if (overwriteAction == "rename")
                                        {
                                            string directoryName = System.IO.Path.GetDirectoryName(exportFile);
                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(exportFile);
                                            string extension = System.IO.Path.GetExtension(exportFile);
                                            exportFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                            byte[] itemContent = exchangeMail.DownloadItem(item);
                                            System.IO.File.WriteAllBytes(exportFile, itemContent);
                                        }
                                    }
                                }
                                else
                                {
                                    // Contacts are copied field by field from the source bound on
                                    // service into a new contact on destinationService; each
                                    // assignment has its own empty handler, so a field that cannot
                                    // be read or set stays blank while the rest are copied. Only
                                    // the names, company, three phone numbers, two email and two
                                    // IM addresses and the home and business addresses are carried
                                    // over.
                                    if (item is Microsoft.Exchange.WebServices.Data.Contact)
                                    {
                                        Microsoft.Exchange.WebServices.Data.Contact newContact = new Microsoft.Exchange.WebServices.Data.Contact(destinationService);
                                        Microsoft.Exchange.WebServices.Data.Contact sourceContact = Microsoft.Exchange.WebServices.Data.Contact.Bind(service, item.Id);
                                        try { newContact.GivenName = sourceContact.GivenName; } catch { }
                                        try { newContact.MiddleName = sourceContact.MiddleName; } catch { }
                                        try { newContact.Surname = sourceContact.Surname; } catch { }
                                        try { newContact.DisplayName = sourceContact.DisplayName; } catch { }
                                        try { newContact.FileAsMapping = sourceContact.FileAsMapping; } catch { }
                                        try { newContact.CompanyName = sourceContact.CompanyName; } catch { }

                                        try { newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone] = sourceContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone]; } catch { }
                                        try { newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone] = sourceContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone]; } catch { }
                                        try { newContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.CarPhone] = sourceContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.CarPhone]; } catch { }
                                        // Only the address string of each email entry is copied
                                        // into the new contact.
                                        try { newContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1] = sourceContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1].Address; } catch { }
                                        try { newContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2] = sourceContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2].Address; } catch { }
                                        try { newContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress1] = sourceContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress1]; } catch { }
                                        try { newContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress2] = sourceContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress2]; } catch { }

                                        try { newContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home] = sourceContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home]; } catch { }
                                        try { newContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business] = sourceContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business]; } catch { }
                                        // Save is outside any inner handler, so a failure reaches
                                        // the per-item handler and also skips this item's metadata
                                        // row.
                                        newContact.Save(new FolderId(targetFolderId));
                                    }
                                    else
                                    {
                                        // Groups copy their display name and members; a failure
                                        // adding one member is ignored and the remaining members
                                        // are still added before Save.
                                        Microsoft.Exchange.WebServices.Data.ContactGroup newGroup = new Microsoft.Exchange.WebServices.Data.ContactGroup(destinationService);
                                        Microsoft.Exchange.WebServices.Data.ContactGroup sourceGroup = Microsoft.Exchange.WebServices.Data.ContactGroup.Bind(service, item.Id);
                                        try { newGroup.DisplayName = sourceGroup.DisplayName; } catch { }

                                        try
                                        {
                                            foreach (Microsoft.Exchange.WebServices.Data.GroupMember member in sourceGroup.Members)
                                            {
                                                try { newGroup.Members.Add(member); } catch { }
                                            }
                                        }
                                        catch { }
                                        newGroup.Save(new FolderId(targetFolderId));
                                    }
                                }
                            }
                            else if (item is Microsoft.Exchange.WebServices.Data.Task)
                            {
                                // Tasks are written as .eml with the ExportTaskName pattern, bound
                                // with MimeContent like mail; a write failure in this first branch
                                // is not caught locally and reaches the per-item handler.
                                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                                {
                                    exportFile = string.Format("{0}.eml", BuildFileNameMask(itemFolderPath, folder.DisplayName, subject, xmlDetails, item, xmlDetails.ExportTaskName));
                                    if (!System.IO.File.Exists(exportFile))
                                    {
                                        Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                        Microsoft.Exchange.WebServices.Data.Task task = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id, mimeProperties);
                                        using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                        {
                                            stream.Write(task.MimeContent.Content, 0, task.MimeContent.Content.Length);
                                        }
                                    }
                                    else
                                    {
                                        // The task action gives the same three outcomes; a failure
                                        // during overwrite is swallowed without a log entry.
                                        string overwriteAction = GetTaskOverwriteAction(xmlDetails);
                                        if (overwriteAction == "overwrite")
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(exportFile);
                                                Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                                Microsoft.Exchange.WebServices.Data.Task task = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id, mimeProperties);
                                                using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                                {
                                                    stream.Write(task.MimeContent.Content, 0, task.MimeContent.Content.Length);
                                                }
                                            }
                                            catch { }
                                        }
                                        else if (overwriteAction == "rename")
                                        {
                                            string directoryName = System.IO.Path.GetDirectoryName(exportFile);
                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(exportFile);
                                            string extension = System.IO.Path.GetExtension(exportFile);
                                            exportFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                            Microsoft.Exchange.WebServices.Data.PropertySet mimeProperties = new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent });
                                            Microsoft.Exchange.WebServices.Data.Task task = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id, mimeProperties);
                                            using (System.IO.FileStream stream = new System.IO.FileStream(exportFile, FileMode.Create, FileAccess.Write))
                                            {
                                                stream.Write(task.MimeContent.Content, 0, task.MimeContent.Content.Length);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Import copies percent complete, subject, actual work, body,
                                    // start and due dates; any failing property read or assignment
                                    // ends this item through the per-item handler.
                                    Microsoft.Exchange.WebServices.Data.Task newTask = new Microsoft.Exchange.WebServices.Data.Task(destinationService);
                                    Microsoft.Exchange.WebServices.Data.Task sourceTask = Microsoft.Exchange.WebServices.Data.Task.Bind(service, item.Id);
                                    newTask.PercentComplete = sourceTask.PercentComplete;
                                    newTask.Subject = sourceTask.Subject;
                                    newTask.ActualWork = sourceTask.ActualWork;
                                    newTask.Body = sourceTask.Body;
                                    newTask.StartDate = sourceTask.StartDate;
                                    newTask.DueDate = sourceTask.DueDate;
                                    // Recurrence and the three reminder fields are copied only
                                    // when the source is recurring and has a recurrence; the
                                    // recurrence start, end and occurrence count are then set
                                    // again on the new task's recurrence.
                                    if (sourceTask.IsRecurring == true)
                                    {
                                        if (sourceTask.Recurrence != null)
                                        {
                                            newTask.Recurrence = sourceTask.Recurrence;
                                            newTask.Recurrence.StartDate = sourceTask.Recurrence.StartDate;
                                            newTask.Recurrence.EndDate = sourceTask.Recurrence.EndDate;
                                            newTask.IsReminderSet = sourceTask.IsReminderSet;
                                            newTask.ReminderDueBy = sourceTask.ReminderDueBy;
                                            newTask.ReminderMinutesBeforeStart = sourceTask.ReminderMinutesBeforeStart;
                                            newTask.Recurrence.NumberOfOccurrences = (sourceTask.Recurrence.NumberOfOccurrences);
                                        }
                                    }

                                    newTask.Save(new FolderId(targetFolderId));
                                }
                            }
                            else if (item is Microsoft.Exchange.WebServices.Data.MeetingRequest || item is Microsoft.Exchange.WebServices.Data.MeetingResponse || item is Microsoft.Exchange.WebServices.Data.Appointment)
                            {
                                // Meeting requests, meeting responses and appointments use the
                                // ExportEventName pattern and are written as .ics from
                                // DownloadItem bytes.
                                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                                {
                                    exportFile = string.Format("{0}.ics", BuildFileNameMask(itemFolderPath, folder.DisplayName, subject, xmlDetails, item, xmlDetails.ExportEventName));
                                    if (!System.IO.File.Exists(exportFile))
                                    {
                                        byte[] itemContent = exchangeMail.DownloadItem(item);
                                        System.IO.File.WriteAllBytes(exportFile, itemContent);
                                    }
                                    else
                                    {
                                        // The event action gives the same three outcomes; an
                                        // overwrite failure is logged.
                                        string overwriteAction = GetEventOverwriteAction(xmlDetails);
                                        if (overwriteAction == "overwrite")
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(exportFile);
                                                byte[] itemContent = exchangeMail.DownloadItem(item);
                                                System.IO.File.WriteAllBytes(exportFile, itemContent);
                                            }
                                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }
                                        }
                                        else if (overwriteAction == "rename")
                                        {
                                            string directoryName = System.IO.Path.GetDirectoryName(exportFile);
                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(exportFile);
                                            string extension = System.IO.Path.GetExtension(exportFile);
                                            exportFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                            byte[] itemContent = exchangeMail.DownloadItem(item);
                                            System.IO.File.WriteAllBytes(exportFile, itemContent);
                                        }
                                    }
                                }
                                else
                                {
                                    // In import mode all three kinds are recreated as an
                                    // Appointment from their MIME bytes, with the same flag
                                    // property set before Save.
                                    Microsoft.Exchange.WebServices.Data.Appointment newAppointment = new Microsoft.Exchange.WebServices.Data.Appointment(destinationService);
                                    byte[] itemContent = exchangeMail.DownloadItem(item);
                                    newAppointment.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("UTF-8", itemContent);
                                    Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition messageFlags = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0xE07, MapiPropertyType.Integer);
                                    newAppointment.SetExtendedProperty(messageFlags, 1);
                                    newAppointment.Save(new FolderId(targetFolderId));
                                }
                            }
                            else
                            {
                                // Any other item type uses the mail name pattern, the .eml
                                // extension, DownloadItem bytes and the mail overwrite action.
                                if (xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                                {
                                    exportFile = string.Format("{0}.eml", BuildFileNameMask(itemFolderPath, folder.DisplayName, subject, xmlDetails, item, xmlDetails.ExportFileName));
                                    if (!System.IO.File.Exists(exportFile))
                                    {
                                        byte[] itemContent = exchangeMail.DownloadItem(item);
                                        System.IO.File.WriteAllBytes(exportFile, itemContent);
                                    }
                                    else
                                    {
                                        string overwriteAction = GetFileOverwriteAction(xmlDetails);
                                        if (overwriteAction == "overwrite")
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(exportFile);
                                                byte[] itemContent = exchangeMail.DownloadItem(item);
                                                System.IO.File.WriteAllBytes(exportFile, itemContent);
                                            }
                                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }
                                        }
                                        else if (overwriteAction == "rename")
                                        {
                                            string directoryName = System.IO.Path.GetDirectoryName(exportFile);
                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(exportFile);
                                            string extension = System.IO.Path.GetExtension(exportFile);
                                            exportFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                            byte[] itemContent = exchangeMail.DownloadItem(item);
                                            System.IO.File.WriteAllBytes(exportFile, itemContent);
                                        }
                                    }
                                }
                                else
                                {
                                    // In import mode such items are recreated as email messages
                                    // from their MIME bytes, like mail.
                                    Microsoft.Exchange.WebServices.Data.EmailMessage newMessage = new Microsoft.Exchange.WebServices.Data.EmailMessage(destinationService);
                                    byte[] itemContent = exchangeMail.DownloadItem(item);
                                    newMessage.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("UTF-8", itemContent);
                                    Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition messageFlags = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0xE07, MapiPropertyType.Integer);
                                    newMessage.SetExtendedProperty(messageFlags, 1);
                                    newMessage.Save(new FolderId(targetFolderId));
                                }
                            }
                            // Attachments go in an "Attachments" folder next to the item's export
                            // file. Import mode writes no local file, so attachments are not
                            // saved to disk there.
                            if (exportDetails.SaveAttachments == true && xmlDetails.TaskType != "msgtospimport" && xmlDetails.TaskType != "extospimport")
                            {
                                // Items from FindItems are loaded again so their Attachments
                                // collection is available before it is enumerated.
                                item.Load();

                                byte[] attachmentBytes = null;
                                // Path.GetDirectoryName of the export path, including a renamed
                                // one, locates where the attachment directory is created.
                                string attachmentFolder = string.Format("{0}\\{1}", System.IO.Path.GetDirectoryName(exportFile), "Attachments");
                                if (!System.IO.Directory.Exists(attachmentFolder))
                                {
                                    System.IO.Directory.CreateDirectory(attachmentFolder);
                                }
                                string attachmentFile = string.Empty;
                                foreach (Microsoft.Exchange.WebServices.Data.Attachment attachment in item.Attachments)
                                {
                                    try
                                    {
                                        // File attachments keep their own extension: the base name
                                        // and subject are cleaned and passed with the item to
                                        // BuildAttachmentFileNameMask, and the extension is
                                        // appended afterwards, so "scan.pdf" is passed in as
                                        // "scan" and the result ends in ".pdf".
                                        if (attachment is Microsoft.Exchange.WebServices.Data.FileAttachment)
                                        {
                                            try
                                            {
                                                Microsoft.Exchange.WebServices.Data.FileAttachment fileAttachment = attachment as Microsoft.Exchange.WebServices.Data.FileAttachment;
                                                attachmentFile = string.Format("{0}\\{1}", attachmentFolder, fileAttachment.Name);
                                                string baseName = System.IO.Path.GetFileNameWithoutExtension(attachmentFile);

                                                // sanreBase covers the same characters as
                                                // invalidCharsRegex; the subject stays cleaned for
                                                // the later attachments of the same item.
                                                string sanbase = string.Format("{0}{1}", new string(System.IO.Path.GetInvalidFileNameChars()), new string(System.IO.Path.GetInvalidPathChars()));
                                                Regex sanreBase = new Regex(string.Format("[{0}]", Regex.Escape(sanbase)));

                                                subject = sanreBase.Replace(subject, "");
                                                baseName = sanreBase.Replace(baseName, "");
                                                subject = invalidCharsRegex.Replace(subject, "");
                                                string attachmentExtension = System.IO.Path.GetExtension(attachmentFile);

                                                attachmentFile = BuildAttachmentFileNameMask(attachmentFolder, baseName, subject, xmlDetails, item);
                                                attachmentFile = string.Format("{0}{1}", attachmentFile, attachmentExtension);
                                                if (fileAttachment != null)
                                                {
                                                    // Content is filled only after Load; an attachment
                                                    // that cannot be loaded is skipped with continue and
                                                    // no log entry.
                                                    try { fileAttachment.Load(); } catch { continue; }
                                                    if (!System.IO.File.Exists(attachmentFile))
                                                    {
                                                        // File.OpenWrite creates the file when it is
                                                        // missing; an existing file is only reached in the
                                                        // branches below, where overwrite deletes it first
                                                        // so no old bytes remain after the new content.
                                                        using (System.IO.FileStream sw = System.IO.File.OpenWrite(attachmentFile))
                                                        {
                                                            sw.Write(fileAttachment.Content, 0, fileAttachment.Content.Length);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Attachments follow their own action setting, with
                                                        // the same overwrite, rename and leave-as-is
                                                        // outcomes as items.
                                                        string overwriteAction = GetAttachmentOverwriteAction(xmlDetails);
                                                        if (overwriteAction == "overwrite")
                                                        {
                                                            try
                                                            {
                                                                System.IO.File.Delete(attachmentFile);
                                                                using (System.IO.FileStream sw = System.IO.File.OpenWrite(attachmentFile))
                                                                {
                                                                    sw.Write(fileAttachment.Content, 0, fileAttachment.Content.Length);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                                                    "scheduletaskrunner", "EachRowIndex()_ExistDelete", ex.Message);
                                                            }
                                                        }
                                                        else if (overwriteAction == "rename")
                                                        {
                                                            string directoryName = System.IO.Path.GetDirectoryName(attachmentFile);
                                                            string fileName = System.IO.Path.GetFileNameWithoutExtension(attachmentFile);
                                                            string extension = System.IO.Path.GetExtension(attachmentFile);
                                                            // Renaming adds a GUID before the extension, so
                                                            // "scan.pdf" becomes "scan_<guid>.pdf" beside the
                                                            // existing file.
                                                            attachmentFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                                            using (System.IO.FileStream sw = System.IO.File.OpenWrite(attachmentFile))
                                                            {
                                                                sw.Write(fileAttachment.Content, 0, fileAttachment.Content.Length);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_fileattachemnt", ex.Message); }
                                        }
                                        else if (attachment is Microsoft.Exchange.WebServices.Data.ItemAttachment)
                                        {
                                            // Embedded items are loaded with MimeContent and saved
                                            // as those bytes; the attachment's display name,
                                            // cleaned of invalid characters, is the base passed to
                                            // the mask, and a failure here is caught by the
                                            // enclosing attachment handler.
                                            Microsoft.Exchange.WebServices.Data.ItemAttachment itemAttachment = attachment as Microsoft.Exchange.WebServices.Data.ItemAttachment;
                                            itemAttachment.Load(new Microsoft.Exchange.WebServices.Data.PropertySet(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[] { Microsoft.Exchange.WebServices.Data.ItemSchema.MimeContent }));
                                            Microsoft.Exchange.WebServices.Data.MimeContent mimeContent = itemAttachment.Item.MimeContent;
                                            attachmentBytes = mimeContent.Content;
                                            string attachmentName = attachment.Name;
                                            string invalidNameChars = string.Format("{0}{1}", new string(System.IO.Path.GetInvalidFileNameChars()), new string(System.IO.Path.GetInvalidPathChars()));
                                            Regex invalidNameRegex = new Regex(string.Format("[{0}]", Regex.Escape(invalidNameChars)));
                                            subject = invalidNameRegex.Replace(subject, "");
                                            attachmentName = invalidNameRegex.Replace(attachmentName, "");
                                            // The extension follows the embedded item's type: .vcf
                                            // for contacts, .ics for meetings and appointments,
                                            // .msg for tasks and .eml for anything else.
                                            if (itemAttachment.Item is Microsoft.Exchange.WebServices.Data.Contact)
                                            {
                                                attachmentFile = string.Format("{0}.vcf", BuildAttachmentFileNameMask(attachmentFolder, attachmentName, subject, xmlDetails, item));
                                            }
                                            else if (itemAttachment.Item is Microsoft.Exchange.WebServices.Data.MeetingResponse || itemAttachment.Item is Microsoft.Exchange.WebServices.Data.MeetingRequest || itemAttachment.Item is Microsoft.Exchange.WebServices.Data.Appointment)
                                            {
                                                attachmentFile = string.Format("{0}.ics", BuildAttachmentFileNameMask(attachmentFolder, attachmentName, subject, xmlDetails, item));
                                            }
                                            else if (itemAttachment.Item is Microsoft.Exchange.WebServices.Data.Task)
                                            {
                                                attachmentFile = string.Format("{0}.msg", BuildAttachmentFileNameMask(attachmentFolder, attachmentName, subject, xmlDetails, item));
                                            }
                                            else
                                            {
                                                attachmentFile = string.Format("{0}.eml", BuildAttachmentFileNameMask(attachmentFolder, attachmentName, subject, xmlDetails, item));
                                            }
                                            // The same three outcomes apply, written with
                                            // WriteAllBytes from the MIME bytes loaded above.
                                            if (!System.IO.File.Exists(attachmentFile))
                                            {
                                                System.IO.File.WriteAllBytes(attachmentFile, attachmentBytes);
                                            }
                                            else
                                            {
                                                string overwriteAction = GetAttachmentOverwriteAction(xmlDetails);
                                                if (overwriteAction == "overwrite")
                                                {
                                                    try
                                                    {
                                                        System.IO.File.Delete(attachmentFile);
                                                        System.IO.File.WriteAllBytes(attachmentFile, attachmentBytes);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog(
                                                            "scheduletaskrunner", "EachRowIndex()_ExistDelete", ex.Message);
                                                    }
                                                }
                                                else if (overwriteAction == "rename")
                                                {
                                                    string directoryName = System.IO.Path.GetDirectoryName(attachmentFile);
                                                    string fileName = System.IO.Path.GetFileNameWithoutExtension(attachmentFile);
                                                    string extension = System.IO.Path.GetExtension(attachmentFile);
                                                    attachmentFile = string.Format("{0}\\{1}_{2}{3}", directoryName, fileName, System.Guid.NewGuid().ToString(), extension);
                                                    System.IO.File.WriteAllBytes(attachmentFile, attachmentBytes);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_itemattachment", ex.Message); }
                                }
                            }

                            // One metadata row is built per item after its export; a field whose
                            // value cannot be read is logged with the field name and left empty,
                            // and the row is still added.
                            if (exportDetails.SaveMetadata)
                            {
                                DataRow metadataRow = metadataTable.NewRow();
                                try
                                {
                                    foreach (string field in metadataFields)
                                    {
                                        try
                                        {
                                            metadataRow[field] = GetItemMetadata(item, field, service);
                                        }
                                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems-savemetadata-" + field, ex.Message); }
                                    }
                                    metadataTable.Rows.Add(metadataRow);
                                    // AcceptChanges marks the row as unchanged; rows keep
                                    // accumulating in the caller's table, which this method does
                                    // not clear, so any rows it already held are written too.
                                    metadataTable.AcceptChanges();
                                }
                                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }
                            }
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "EachRowIndex()", ex.Message); }
                    }
                    // The workbook goes next to the last export path as
                    // "<mailbox>_<folder>_Metadata.xlsx" and is passed to ExporttoLocal with
                    // OverwriteCondition.overwrite. When exportFile is empty, FileInfo throws and
                    // the outer handler logs instead of writing a workbook.
                    if (exportDetails.SaveMetadata)
                    {
                        System.IO.FileInfo exportFileInfo = new System.IO.FileInfo(exportFile);
                        System.IO.DirectoryInfo exportDirectory = exportFileInfo.Directory;
                        IxneVio.ExportExchg exporter = new IxneVio.ExportExchg();
                        exporter.ExporttoLocal(metadataTable, string.Format("{0}\\{1}_{2}_Metadata.xlsx", exportDirectory.FullName, mailboxName, folder.DisplayName), IxneVio.OverwriteCondition.overwrite, "", false, null, "");
                    }
                }
                catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_ItemCollStart", ex.Message); }
            }
        }
    }
}
