/// Module: Schedule task runner - Running PST task.
/// Description: Here we are exporting the contets from Exchange to PST.

using MailArchiver;
using MailExport;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using Pelvera.PSTWriter;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {

        /// <summary>
        /// Exports one mailbox folder into a PST. It builds an EWS search filter from the item
        /// rules, fetches the matching items, and skips any item ID already listed in the
        /// exported-files CSV. It queues the rest to the item dataflow and records folder, item and
        /// query-time statistics. Every failure past the directory setup is caught and logged here.
        /// </summary>
        private async System.Threading.Tasks.Task ExportPST(XmlDetails xmlDetails, Folder folderName, ExchangeService Service, string recipientSmtp, List<ExchangeItemMapping> itemConditions, string exportFolderRoot, bool IsImpersonated)
        {
            // Root containers are recognised by display name compared in lower case, so
            // "IPM_SUBTREE" or "Top of Information Store" in any casing returns at once. This
            // happens before the shared counter is reset and before any directory is created.
            if(folderName.DisplayName.ToLower() == "ipm_subtree" || folderName.DisplayName.ToLower() == "top of information store") return;
            // pendingItems is a field shared with the rest of the class, and it restarts at zero
            // for every folder this method exports.
            pendingItems = 0;

            // Declared outside the try so the last statement of the method can clear it whether
            // the export finished or an exception was caught.
            List<Item> fetchedItems = new List<Item>();
            // The export root is rebuilt from the passed value on each call, so the caller's own
            // string stays as it was.
            if (exportSettings.CreateTimeStampFolder)
            {
                // Example: root D:\Out with task Daily gives D:\Out\Daily followed by a subfolder
                // named by historyTimestamp, so each run of the task writes into its own folder.
                exportFolderRoot = string.Format("{0}\\{1}\\{2}", exportFolderRoot, _TaskName, historyTimestamp);

            }
            else
            {
                // Without timestamp folders, every run of the task writes into the same
                // D:\Out\Daily style folder.
                exportFolderRoot = string.Format("{0}\\{1}", exportFolderRoot, _TaskName);
            }
            // Directory creation sits before the try. A failure here, such as an invalid path or
            // missing rights, ends the method as a faulted task instead of being logged here.
            if (!Directory.Exists(exportFolderRoot)) Directory.CreateDirectory(exportFolderRoot);
            try
            {
                // Binding the parent throws when the parent cannot be reached. That sends control
                // to the outer catch and skips the whole folder.
                if (folderName.ParentFolderId != null)
                    Folder.Bind(Service, folderName.ParentFolderId);
                // Filters gather in three buckets that are combined differently later.
                // ItemfilterCollection holds single conditions. MultiDateRangeFilterArray holds
                // day windows, ranges, incremental bounds and size-between pairs.
                // filterAnyKeywordArray holds the pipe-split keyword filters.
                var ItemfilterCollection = new List<SearchFilter>();
                var MultiDateRangeFilterArray = new List<SearchFilter>();
                // Used only by the from rules, which match a substring of this extended string
                // property.
                ExtendedPropertyDefinition PR_SMTP_ADDRESS = new ExtendedPropertyDefinition(0x0C1A, MapiPropertyType.String);
                // Receives at most three grouped filters, one for each non-empty bucket, and is
                // handed to ExchangeItemLists together with the raw buckets.
                List<SearchFilter> filterExchangeArray = new List<SearchFilter>();
                // Filled only by body and subject rules whose value holds a pipe; this bucket is
                // always combined with OR.
                List<SearchFilter> filterAnyKeywordArray = new List<SearchFilter>();
                // Reassigned per rule; the range branches put exactly two bounds into it and wrap
                // it in an AND collection.
                List<SearchFilter> searchFilterList = new List<SearchFilter>();
                // Read from the folder to build archiveName, the path string given to the PST
                // writer and to every queued item.
                ExtendedPropertyDefinition PidTagFolderPathnameflagUnicode = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);//type unicode
                // First-class properties are loaded together with the path property.
                // TryGetProperty leaves szFolderPath null when the server returns nothing for it.
                PropertySet @properties = new PropertySet(BasePropertySet.FirstClassProperties);
                @properties.Add(PidTagFolderPathnameflagUnicode);
                object szFolderPath = null;
                folderName.Load(@properties);
                folderName.TryGetProperty(PidTagFolderPathnameflagUnicode, out szFolderPath);
                // The folder path is turned into UTF-16 bytes and written as hyphen-separated hex.
                // Every "FE-FF" pair is replaced with "5C-00" and the hyphens are dropped.
                // HexToBytes and Unicode decoding then turn it back into a string. A null
                // szFolderPath makes GetBytes throw ArgumentNullException, which skips the folder
                // through the outer catch.
                string archiveName = UnicodeEncoding.Unicode.GetString(HexToBytes(BitConverter.ToString(UnicodeEncoding.Unicode.GetBytes((string)szFolderPath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                // This inner try keeps a failure while grouping filters from stopping the fetch;
                // the item query then runs with whichever groups had already been added.
                try
                {


                    // Each rule runs in its own try. A rule that fails to parse is logged and
                    // dropped while the remaining rules still apply, for example a date
                    // DateTime.Parse rejects or a size int.Parse rejects. An empty itemConditions
                    // list leaves all three buckets empty.
                    foreach (ExchangeItemMapping itemCondition in itemConditions)
                    {
                        try
                        {
                            // A fresh list per rule keeps each AND pair holding only the two
                            // bounds of its own rule, since the range branches wrap this list
                            // directly rather than copying it.
                            searchFilterList = new List<SearchFilter>();
                            // The four rule fields are copied into locals. value is reassigned
                            // later by the date branches with GetDateRange's result.
                            string property = itemCondition.property;
                            string condition = itemCondition.condition;
                            string value = itemCondition.value;
                            bool excludeNot = itemCondition.exclude;
                            // Branches that yield one filter store it here. It is appended to
                            // ItemfilterCollection once, at the end of the rule, only if set.
                            SearchFilter filter = null;


              
                            // A rule missing any of property, condition or value adds nothing and
                            // raises no error. Property and condition are compared in lower case,
                            // so their spelling is matched case-insensitively.
                            if (property != null && condition != null && value != null)
                            {
                                #region Mail Properties
                                // Body and subject rules add to their buckets directly and leave
                                // filter null, so the final append step does nothing for them.
                                if (property.ToLower() == "body")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        // Example: "invoice | receipt" splits into "invoice " and
                                        // " receipt". After trimming, it gives two substring
                                        // filters in the keyword bucket. Empty pieces, as in
                                        // "a||b", are removed before any filter is built.
                                        if (value.ToLower().Contains("|"))
                                        {
                                            char[] delimiters = new char[] { '|' };
                                            string[] splitStr = value.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                                            // With exclude set, each keyword is wrapped in Not.
                                            // Because the keyword bucket is ORed, an item then
                                            // matches when it lacks at least one of the keywords,
                                            // not all of them.
                                            if (excludeNot == true)
                                            {
                                                foreach (var keyValue in splitStr)
                                                { var val = keyValue.Trim(); filterAnyKeywordArray.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, val))); }
                                            }
                                            else
                                            {
                                                foreach (var keyValue in splitStr)
                                                { var val = keyValue.Trim(); filterAnyKeywordArray.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, val)); }
                                            }
                                        }
                                        else
                                        {
                                            // A single body value goes to ItemfilterCollection. It
                                            // is then combined with the other single conditions by
                                            // the configured operator rather than ORed with
                                            // keywords.
                                            if (excludeNot == true)
                                            { ItemfilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, value))); }
                                            else
                                            { ItemfilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, value)); }
                                        }
                                    }
                                    else
                                    {
                                        // Any body condition other than "contains" is also treated
                                        // as a plain substring match on the whole value.
                                        if (excludeNot == true)
                                        { ItemfilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, value))); }
                                        else
                                        { ItemfilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, value)); }
                                    }

                                }
                                // Subject rules mirror the body rules step for step, on
                                // ItemSchema.Subject.
                                if (property.ToLower() == "subject")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        // As for body, pipe-separated subject keywords are
                                        // trimmed, dropped when empty and added to the ORed
                                        // keyword bucket.
                                        if (value.ToLower().Contains("|"))
                                        {
                                            char[] delimiters = new char[] { '|' };
                                            string[] splitStr = value.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                                            if (excludeNot == true)
                                            {
                                                foreach (var keyValue in splitStr)
                                                { var val = keyValue.Trim(); filterAnyKeywordArray.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, val))); }
                                            }
                                            else
                                            {
                                                foreach (var keyValue in splitStr)
                                                { var val = keyValue.Trim(); filterAnyKeywordArray.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, val)); }
                                            }
                                        }
                                        else
                                        {
                                            if (excludeNot == true)
                                            { ItemfilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value))); }
                                            else
                                            { ItemfilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value)); }
                                        }
                                    }
                                    else
                                    {
                                        // Conditions other than "contains" still produce a
                                        // substring match on the subject.
                                        if (excludeNot == true)
                                        {
                                            ItemfilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value)));
                                        }
                                        else
                                        {
                                            ItemfilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, value));
                                        }
                                    }
                                }
                                // Received-date rules take one of five shapes chosen by condition.
                                // A day window or a range becomes an AND of two bounds in the
                                // range bucket. "on or after" and "on or before" leave one
                                // comparison in filter.
                                if (property.ToLower() == "received")
                                {
                                    // The string returned by GetDateRange is parsed, not the raw
                                    // rule value, and always with the invariant culture so the
                                    // machine's regional settings do not change the result.
                                    if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        var dtYesterday = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                        // The end bound adds 23:59:59, so a value that parses to
                                        // midnight covers every second of that day with both ends
                                        // inclusive.
                                        var dtToday = dtYesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        // Excluding wraps the whole AND pair in Not, which keeps
                                        // only items received outside that day.
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow1 = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow1);

                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                    else if (condition.ToLower() == "on or after")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else if (condition.ToLower() == "on or before")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                                        }
                                    }
                                    else if (condition.ToLower() == "incremental")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, "incremental", value, historyCollectionPath);
                                        if (value != string.Empty)
                                        {
                                            if (excludeNot == true)
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture)))); }
                                            else
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                        }
                                    }
                                    else if (value.ToLower().Contains("to"))
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        // Example: "A to B" splits into "A " and " B";
                                        // DateTime.Parse ignores the surrounding spaces. A result
                                        // with fewer than two parts throws
                                        // IndexOutOfRangeException, and the rule is logged and
                                        // skipped.
                                        string[] daterange = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        var dtFirst = DateTime.Parse(daterange[0], CultureInfo.InvariantCulture);
                                        DateTime dtEnd = DateTime.Parse(daterange[1], CultureInfo.InvariantCulture);
                                        // Only the end of the range is stretched to 23:59:59; the
                                        // start stays at the parsed time.
                                        var dtSecond = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                }
                                // Sent rules follow the received rules step for step, including
                                // the GetDateRange calls and the 23:59:59 end bounds, on
                                // ItemSchema.DateTimeSent.
                                if (property.ToLower() == "sent")
                                {
                                    if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        var dtYesterday = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                        var dtToday = dtYesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow1 = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow1);

                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                    else if (condition.ToLower() == "on or after")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else if (condition.ToLower() == "on or before")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                                        }
                                    }
                                    else if (condition.ToLower() == "incremental")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, "incremental", value, historyCollectionPath);
                                        if (value != string.Empty)
                                        {
                                            if (excludeNot == true)
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture)))); }
                                            else
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                        }
                                    }
                                    else if (value.ToLower().Contains("to"))
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        string[] daterange = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        var dtFirst = DateTime.Parse(daterange[0], CultureInfo.InvariantCulture);
                                        var dtEnd = DateTime.Parse(daterange[1], CultureInfo.InvariantCulture);
                                        var dtSecond = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }

                                }
                                // Created rules use the same five shapes on
                                // ItemSchema.DateTimeCreated.
                                if (property.ToLower() == "created")
                                {
                                    if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        var dtYesterday = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                        var dtToday = dtYesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow1 = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow1);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                    else if (condition.ToLower() == "on or after")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else if (condition.ToLower() == "on or before")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                                        }
                                    }
                                    else if (condition.ToLower() == "incremental")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, "incremental", value, historyCollectionPath);
                                        if (value != string.Empty)
                                        {
                                            if (excludeNot == true)
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture)))); }
                                            else
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                        }
                                    }
                                    else if (value.ToLower().Contains("to"))
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        string[] daterange = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        var dtFirst = DateTime.Parse(daterange[0], CultureInfo.InvariantCulture);
                                        var dtEnd = DateTime.Parse(daterange[1], CultureInfo.InvariantCulture);
                                        var dtSecond = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeCreated, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeCreated, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                }
                                // Modified rules use the same five shapes on
                                // ItemSchema.LastModifiedTime.
                                if (property.ToLower() == "modified")
                                {
                                    if (condition.ToLower() == "yesterday" || condition.ToLower() == "today" || condition.ToLower() == "on")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        var dtYesterday = DateTime.Parse(value, CultureInfo.InvariantCulture);
                                        var dtToday = dtYesterday.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow1 = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow1);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtYesterday);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtToday);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                    else if (condition.ToLower() == "on or after")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture));
                                        }
                                    }
                                    else if (condition.ToLower() == "on or before")
                                    {
                                        if (excludeNot == true)
                                        {
                                            filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59)));
                                        }
                                        else
                                        {
                                            filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                                        }
                                    }
                                    else if (condition.ToLower() == "incremental")
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, "incremental", value, historyCollectionPath);
                                        if (value != string.Empty)
                                        {
                                            if (excludeNot == true)
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture)))); }
                                            else
                                            { MultiDateRangeFilterArray.Add(filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, DateTime.Parse(value, CultureInfo.InvariantCulture))); }
                                        }
                                    }
                                    else if (value.ToLower().Contains("to"))
                                    {
                                        value = GetDateRange(recipientSmtp, folderName.Id, condition, value, historyCollectionPath);
                                        string[] daterange = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                        var dtFirst = DateTime.Parse(daterange[0], CultureInfo.InvariantCulture);
                                        var dtEnd = DateTime.Parse(daterange[1], CultureInfo.InvariantCulture);
                                        var dtSecond = dtEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, dtFirst);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.LastModifiedTime, dtSecond);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                }
                                // Size values are kilobytes multiplied by 1024 into bytes, so "50"
                                // becomes 51200. A value that is not an integer throws in
                                // int.Parse, and the rule is skipped. The multiplication uses int
                                // arithmetic.
                                if (property.ToLower() == "size")
                                {
                                    // "equals (approximately)" is still an exact IsEqualTo on the
                                    // scaled byte count, so only items of exactly value times 1024
                                    // bytes match.
                                    if (condition.ToLower() == "equals (approximately)")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                    }
                                    else if (condition.ToLower() == "greater than")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThan(ItemSchema.Size, int.Parse(value) * 1024)); }
                                        else
                                        { filter = new SearchFilter.IsGreaterThan(ItemSchema.Size, int.Parse(value) * 1024); }
                                    }
                                    else if (condition.ToLower() == "greater than or equal to")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                        else
                                        { filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                    }
                                    else if (condition.ToLower() == "less than")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsLessThan(ItemSchema.Size, int.Parse(value) * 1024)); }
                                        else
                                        { filter = new SearchFilter.IsLessThan(ItemSchema.Size, int.Parse(value) * 1024); }
                                    }
                                    else if (condition.ToLower() == "less than or equal to")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024)); }
                                        else
                                        { filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(value) * 1024); }
                                    }
                                    else if (condition.ToLower() == "between")
                                    {
                                        var sizeRange = value.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                        if (excludeNot == true)
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(sizeRange[0]) * 1024);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(sizeRange[1]) * 1024);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.Not(new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList));
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                        else
                                        {
                                            SearchFilter filterCondition1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(sizeRange[0]) * 1024);
                                            SearchFilter filterCondition2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(sizeRange[1]) * 1024);
                                            searchFilterList.Add(filterCondition1);
                                            searchFilterList.Add(filterCondition2);
                                            SearchFilter secondLevelIndependentFlow = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList);
                                            MultiDateRangeFilterArray.Add(secondLevelIndependentFlow);
                                        }
                                    }
                                }
                                // To rules match a substring of the DisplayTo string, and
                                // "contains", "=" and "equals" build the same filter. The "!"
                                // condition always negates, whatever exclude says. Any other
                                // condition leaves filter null.
                                if (property.ToLower() == "to")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value); }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value); }
                                    }
                                    else if (condition == "!")
                                    { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, value)); }
                                }
                                // Cc rules behave exactly like To rules, on DisplayCc.
                                if (property.ToLower() == "cc")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value); }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value); }
                                    }
                                    else if (condition == "!")
                                    { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, value)); }
                                }
                                // From rules compare against the PR_SMTP_ADDRESS extended property
                                // with the same three condition forms as To and Cc.
                                if (property.ToLower() == "from")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PR_SMTP_ADDRESS, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(PR_SMTP_ADDRESS, value); }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PR_SMTP_ADDRESS, value)); }
                                        else
                                        { filter = new SearchFilter.ContainsSubstring(PR_SMTP_ADDRESS, value); }
                                    }
                                    else if (condition == "!")
                                    { filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PR_SMTP_ADDRESS, value)); }
                                }
                                // The condition is ignored. Only the value "one or more
                                // attachments" means true, and any other value means false.
                                // Exclude flips the boolean instead of wrapping it in Not.
                                if (property.ToLower() == "hasattachments")
                                {
                                    if (value.ToLower() == "one or more attachments")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true); }
                                    }
                                    else
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false); }
                                    }
                                }
                                // Only "equals" builds a category filter; any other condition on
                                // categories adds nothing.
                                if (property.ToLower() == "categories")
                                {
                                    if (condition.ToLower() == "equals")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Categories, value)); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.Categories, value); }
                                    }

                                }
                                // The value "read" selects IsRead true and any other value selects
                                // false, with exclude flipping the boolean. Conditions other than
                                // "equals" add nothing.
                                if (property.ToLower() == "read or unread")
                                {
                                    if (condition.ToLower() == "equals")
                                    {
                                        if (value.ToLower() == "read")
                                        {
                                            if (excludeNot == true)
                                            { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false); }
                                            else
                                            { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true); }
                                        }
                                        else
                                        {
                                            if (excludeNot == true)
                                            { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true); }
                                            else
                                            { filter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false); }
                                        }
                                    }
                                }
                                // The condition is ignored. "normal" and "high" select their
                                // level, and any other value, including a misspelling, selects
                                // Low.
                                if (property.ToLower() == "importance")
                                {
                                    if (value.ToLower() == "normal")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Normal)); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Normal); }
                                    }
                                    else if (value.ToLower() == "high")
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.High)); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.High); }
                                    }
                                    else
                                    {
                                        if (excludeNot == true)
                                        { filter = new SearchFilter.Not(new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Low)); }
                                        else
                                        { filter = new SearchFilter.IsEqualTo(ItemSchema.Importance, Importance.Low); }
                                    }

                                }

                                #endregion
                                // Single filters from the date comparisons, size, address,
                                // attachment, category, read and importance rules join
                                // ItemfilterCollection here.
                                if (filter != null)
                                { ItemfilterCollection.Add(filter); }

                            }






                        }
                        catch(Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP", ex.Message); }
                    }

                    // The three groups are built even when their buckets are empty, but only
                    // groups with members are added below. The keyword group is always OR,
                    // whatever the settings say.
                    SearchFilter conditions = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, filterAnyKeywordArray);
                    // ParseLogicalOperator turns ItemFilterSettings into the operator used inside
                    // both the single-condition group and the range group. AND then needs every
                    // rule in the group to hold, and OR needs any one of them.
                    SearchFilter filterCollection = new SearchFilter.SearchFilterCollection(ParseLogicalOperator(xmlDetails.ItemFilterSettings), ItemfilterCollection);
                    SearchFilter filterMultiRange = new SearchFilter.SearchFilterCollection(ParseLogicalOperator(xmlDetails.ItemFilterSettings), MultiDateRangeFilterArray);
                    // Skipping empty groups keeps an empty collection out of the query. With no
                    // rules at all, filterExchangeArray stays empty.
                    if (filterAnyKeywordArray.Count > 0)
                    { filterExchangeArray.Add(conditions); }
                    if (ItemfilterCollection.Count > 0)
                    { filterExchangeArray.Add(filterCollection); }
                    if (MultiDateRangeFilterArray.Count > 0)
                    { filterExchangeArray.Add(filterMultiRange); }
                }
                catch(Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP", ex.Message); }
                // Despite its name, folderPath holds the query start time as an invariant
                // "MM/dd/yyyy HH:mm:ss" string, paired with endTime for the query-time record.
                string folderPath = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss",CultureInfo.InvariantCulture);
                // ExchangeItemLists runs on a thread-pool thread and is awaited. It receives the
                // grouped filters and the three raw buckets, and the list it returns becomes this
                // folder's work list. An exception from it goes to the outer catch.
                List<Item> st = await System.Threading.Tasks.Task.Run(() => ExchangeItemLists(xmlDetails, folderName, filterExchangeArray, ItemfilterCollection, MultiDateRangeFilterArray, filterAnyKeywordArray));
                fetchedItems = st;
                // endTime is taken right after the awaited query, so the record spans only the
                // fetch, not the export that follows.
                string endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                try
                {
                    WriteQueryTime mappingDetails = new WriteQueryTime();
                    // The key joins the recipient string and the folder id with an underscore:
                    // recipient x and folder y give "x_y".
                    mappingDetails.FolderId = string.Format("{0}_{1}",recipientSmtp,folderName.Id.ToString());
                    mappingDetails.StartTime = folderPath;
                    mappingDetails.EndTime = endTime;
                    // The record goes into the shared queryTimeList. A failure here is logged
                    // without resetting ErrorLogPath and does not stop the export.
                    queryTimeList.mappingDetails.Add(mappingDetails);
                }
                catch(Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "enumerateitems", ex.Message); }

                // Starts or attaches to Outlook's COM server (class 0006F03A-0000-0000-C000-000000000046).
                // Each folder export creates its own reference.
                Outlook.Application outlookApp = new Outlook.Application();
                // BuildPstPath's result is both the PST file the writer opens and each item's
                // exportPath.
                string tempFilePath = BuildPstPath(xmlDetails, recipientSmtp, exportFolderRoot);
                // These three Outlook folders are not assigned in this method. They travel inside
                // each RequiredProperties and are later passed to RemoveStore.
                Outlook.Folder outlookTargetFolder = null;
                Outlook.Folder outlookFolder = null;
                Outlook.Folder outlookSubfolder = null;
                // The error-log file handed to the PST writer, under logFolder's Log directory.
                string errorPath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt",logFolder);
                // The dataflow blocks are created again for every folder, before any item is sent
                // to itemProcessor.
                CreateDataflowBlocks();
                // This instance is replaced inside the loop. If no item is queued, it is the one
                // whose folders are later passed to RemoveStore.
                RequiredProperties requiredProperties = new RequiredProperties();

                // One PST writer per folder, opened with PstWriterNew below and closed with
                // CPstWriterUnint after RunAsync.
                Writer.WriterClass pstWriter = new Writer.WriterClass();

                
                // The tick count makes the status string differ between calls.
                statusMessage = string.Format("Pelvera Office 365 Management Suite - {0}",DateTime.Now.Ticks.ToString());
                // This shared list is reset per folder and written to the exported-files CSV at
                // the end, together with failedItemsList, which is not reset here.
                exportedFilesList = new List<ExportedFiles>();
                string pstFilePath = string.Empty;
                string outputFileName = string.Empty;
                // The config directory lies under CommonApplicationData and is created if missing.
                // Whether settings.xml exists there decides where both CSV files live.
                string appdataLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appdataLocation)) Directory.CreateDirectory(appdataLocation);
                string settingsLocation = string.Format(@"{0}\\settings.xml", appdataLocation);
                if (!File.Exists(settingsLocation))
                {
                    // Without settings.xml, ExportedFiles.csv sits in a per-task folder under
                    // CommonDocuments. FailedItems.csv goes one level deeper, in a Task History
                    // subfolder named by historyTimestamp.
                    pstFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "ExportedFiles.csv");
                    outputFileName = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}\\{7}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "Task History", historyTimestamp, "FailedItems.csv");
                }
                else
                {
                    // Every AppdataFolder element overwrites both paths, so the last one wins. An
                    // element without Location throws, is logged and leaves the previous paths in
                    // place. With no such element, both paths stay empty.
                    var xdocument = XDocument.Load(settingsLocation);
                    var entities = xdocument.Descendants("AppdataFolder");
                    foreach (var entity in entities)
                    {
                        try
                        {
                            // Unlike the default layout, these paths start from the configured
                            // Location and add no suite folder name.
                            pstFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", entity.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "ExportedFiles.csv");
                            outputFileName = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}", entity.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "Task History", historyTimestamp, "FailedItems.csv");
                        }
                        catch(Exception ex) { ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerateitems", ex.Message); }
                    }
                }
                // The writer is opened before any item is queued, with archiveName as the folder
                // path inside the PST and the same path passed twice.
                pstWriter.PstWriterNew(tempFilePath, tempFilePath, statusMessage, errorPath, true, archiveName);
                // Filled only after RunAsync, then appended to the shared folderDetailsList.
                FolderDetails folderDetails = new FolderDetails();
                // processedItems is shared and reset per folder. It is read after RunAsync for
                // both the folder record and the PST record.
                processedItems = 0;
                WriteFilesToDb filesToDb = new WriteFilesToDb();
                // The IDs already listed in the exported-files CSV. The same path is written at
                // the end of this method, so a later run skips items this run exported.
                var selectedFolderIds = filesToDb.ReadItemIdsFromCsv(pstFilePath);

                // Items are queued one by one in fetch order. An empty fetch queues nothing but
                // still produces zero-count statistics and a CSV write.
                foreach (var item in fetchedItems)
                {
                    try
                    {
                        // The match is on Id.ToString(), so the CSV must hold IDs in exactly that
                        // form for the skip to work.
                        if (selectedFolderIds.Contains(item.Id.ToString()))
                            continue;

                        // A new object per item, so each queued message keeps its own values while
                        // the dataflow works on it.
                        requiredProperties = new RequiredProperties();
                        // BindItem's result goes into correspondingItem. If it throws, only this
                        // item is logged and skipped.
                        requiredProperties.correspondingItem = BindItem(Service,item);
                        requiredProperties.ItemService = Service;
                        requiredProperties.CalendarFolder = outlookFolder;
                        requiredProperties.ContactsFolder = outlookTargetFolder;
                        requiredProperties.exportPath = tempFilePath;
                        requiredProperties.folderName = folderName.DisplayName;
                        requiredProperties.fpPathString = archiveName;
                        requiredProperties.FolderId = folderName.Id.ToString();
                        // This is the count of all fetched items, including those skipped as
                        // already exported.
                        requiredProperties.ItemCount = fetchedItems.Count;
                        requiredProperties.itemToDOwnload = item.Id.ToString();
                        // The same Outlook application reference is shared by every item of this
                        // folder.
                        requiredProperties.OutlookObject = outlookApp;
                        requiredProperties.TasksFolder = outlookSubfolder;
                        requiredProperties.xmlDetails = xmlDetails;
                        // The impersonation flag and recipientSmtp travel with each item, so later
                        // stages can act as that mailbox user.
                        requiredProperties.IsImpersonated = IsImpersonated;
                        requiredProperties.ImpersonateUserId = recipientSmtp;

                        // Awaiting SendAsync waits until itemProcessor accepts or declines the
                        // item before the next one is built.
                        await itemProcessor.SendAsync(requiredProperties);
                    }
                    catch(Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_ItemCollStart", ex.Message); }
                }

                // The statistics and the writer shutdown below run only after RunAsync completes,
                // so they read the processedItems and attachmentSaveCount values it leaves.
                await RunAsync();
                // Example: "x||y" gives the mailbox name "x", and a string without "||" stays
                // whole. An empty string, or "||" alone, yields no parts and falls back to
                // recipientSmtp.
                string[] splitting = recipientSmtp.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                folderDetails.FolderPath = archiveName;
                // NumberOfItems is the processed count and NumberOfItemsinFolder the fetched
                // count. The two differ, for example, when items were skipped as already exported.
                folderDetails.NumberOfItems = processedItems;
                folderDetails.NumberOfItemsinFolder = fetchedItems.Count;
                if (splitting.Length >= 1)
                {
                    folderDetails.MailboxName = splitting[0];
                }
                else
                {
                    folderDetails.MailboxName = recipientSmtp;
                }
                folderDetails.FolderName = folderName.DisplayName;
                // folderDetailsList is shared across folders, so each call adds one record and
                // none is removed here.
                folderDetailsList.Add(folderDetails);
                // A fresh record per folder, so the per-mailbox totals are split across several
                // entries in itemRecords.
                PSTProperties PSTProperties = new PSTProperties();
                if (splitting.Length >= 1)
                {
                    PSTProperties.SmtpAddress = splitting[0];
                }
                else
                {
                    PSTProperties.SmtpAddress = recipientSmtp;
                }
                // Because the object is new, this adds one to its starting value.
                PSTProperties.TotalFolders = PSTProperties.TotalFolders + 1;
                PSTProperties.TotalItems = processedItems;
                // attachmentSaveCount is a shared field that this method does not reset, so its
                // value can include earlier folders.
                PSTProperties.TotalItemsWithAttachments = attachmentSaveCount;
                itemRecords.Add(PSTProperties);            
                // The PST is closed only after RunAsync, once the items sent to the dataflow have
                // been handled.
                pstWriter.CPstWriterUnint();
                // RemoveStore uses the folders of the last RequiredProperties built in the loop.
                // Each call sits in its own empty catch, so one failed detach neither stops the
                // others nor the CSV write.
                try
                {
                    outlookApp.Session.RemoveStore(requiredProperties.ContactsFolder);
                }
                catch { }
                try
                {
                    outlookApp.Session.RemoveStore(requiredProperties.CalendarFolder);
                }
                catch { }
                try
                {
                    outlookApp.Session.RemoveStore(requiredProperties.TasksFolder);
                }
                catch { }
                // Writes exportedFilesList and failedItemsList to pstFilePath and outputFileName.
                // The exported-files CSV at pstFilePath is what ReadItemIdsFromCsv reads on the
                // next run.
                new WriteFilesToDb().WriteExportedFilesToDb(exportedFilesList,failedItemsList,_TaskName,exportSettings.OnlineUserName,pstFilePath,outputFileName);
                // Clearing these locals only drops references; it does not close Outlook, the PST
                // or any file.
                archiveName = null;
                folderPath = null;
                outlookApp = null;
                tempFilePath = null;
                outlookTargetFolder = null;
                outlookFolder = null;
                outlookSubfolder = null;
                requiredProperties = null;
                pstWriter = null;
                pstFilePath = null;
                outputFileName = null;
                folderDetails = null;
                selectedFolderIds = null;
            }
            catch (Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetosp_ItemCollStart", ex.Message); }
                     // Runs after the catch as well, so the fetched item list is released on both
                     // the success and the failure path.
                     fetchedItems = null;
        }
    }
}
