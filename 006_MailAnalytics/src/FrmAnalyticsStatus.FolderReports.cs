/*
 * Builds an Exchange Web Services search filter for one folder from report settings held in the
 * static Valuestore and the recipient rows in User_Control.ReportDisplay. It pages the matching
 * items out of the folder and passes them to a dataCollection writer chosen by report category and
 * report id. Conditions are sorted into three lists: an OR list for any-word terms, a list joined
 * by the operator from selectedFilterSettings, and a date list. Those lists are wrapped and joined
 * into one filter before the FindItems loop. After paging, the found items' size and count are
 * stored as percentages of the mailbox totals in TotalSizePercentage and TotalCountPercentage.
 * Paging errors are logged and the items already fetched are still reported; any other exception
 * ends the method with a log entry instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using ExchangeMailExtractor;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : Form
    {
        /// <summary>
        /// Filter settings come from shared static state (Valuestore and
        /// User_Control.ReportDisplay), not from the parameters, so callers must set them before
        /// calling. mailbox.Value[0] and mailbox.Key are forwarded to every report writer, so
        /// mailbox.Value needs at least one element by then. An empty array throws and is caught by
        /// the outer handler.
        /// </summary>
        private void CollectFolderReport(KeyValuePair<string, string[]> mailbox, ExchangeService service, Folder folder, ExchangeMail exchangeMail, string mailboxName, WellKnownFolderName folderType, string folderPath, string mailboxDisplayName, string mailboxAddress)
        {
            try
            {
                // filter is a scratch slot reused by the date, size, attachment and recipient
                // steps, each of which sets or clears it before adding it to a list.
                SearchFilter filter = null;
                string strAnd = string.Empty;
                // strAnd is passed to dataCollection.selectedFilterSettings, whose returned
                // LogicalOperator joins searchFilterCollection, the date list and the final
                // top-level list.
                strAnd = "AND";

                // itemCollection accumulates every page from the FindItems loop, except for the
                // Mails_ON_Nw_Hours report, where it is cleared and refilled on each page.
                List<Item> itemCollection = new List<Item>();
                FindItemsResults<Item> findResults = null;

                #region filter for report filter
                // searchFilterCollection takes all-words and exact-phrase matches, none-words
                // exclusions, single size bounds, the attachment flag, recipient rules and the
                // one-sided resource-mailbox date bounds.
                List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                // Extended MAPI string property used as the target of the From recipient rules
                // further down.
                ExtendedPropertyDefinition recipientEmailAddress = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);

                // searchFilterCollectionForDate receives whole AND groups built over
                // searchFilterCollecionForDates, which holds date bounds and also the two bounds
                // of a between size rule.
                List<SearchFilter> searchFilterCollectionForDate = new List<SearchFilter>();
                // searchFilterCollecionFortoday collects the non-empty top-level groups that make
                // up the final query.
                List<SearchFilter> searchFilterCollecionFortoday = new List<SearchFilter>();
                // searchFilterCollecionsubject is the OR list for any-of-these-words terms from
                // both subject and body rules.
                List<SearchFilter> searchFilterCollecionsubject = new List<SearchFilter>();
                List<SearchFilter> searchFilterCollecionForDates = new List<SearchFilter>();
                Dictionary<string, string[]> dateRequired = new Dictionary<string, string[]>();
                // strAnalyticsDateRange is compared lower-cased against the fixed labels below.
                // Any unmatched value falls to the final else, which asks GetRequiredDate for the
                // bounds.
                if (Valuestore.strAnalyticsDateRange.ToLower() == "anytime")
                {
                    searchFilterCollectionForDate = new List<SearchFilter>();
                    // For "anytime" the date group wraps an empty AND collection. It is added to
                    // the date list only when it has members, so no empty group reaches the query.
                    SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                    if (searchFilterCollecionForDates.Count > 0)
                    {
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on")
                {
                    // strAnalyticsDateValue is parsed with the invariant culture, so it must be in
                    // a format that culture accepts. A parse failure throws to the outer handler
                    // before any report writer is reached.
                    DateTime receivedtime = DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                    DateTime receivedendtime;
                    // The end bound is pushed to 23:59:59 of the same day, so a value that parses
                    // to midnight covers the whole day. A value with a time part, say 10:00, would
                    // instead end at 09:59:59 the next day.
                    receivedendtime = receivedtime.AddHours(23);
                    receivedendtime = receivedendtime.AddMinutes(59);
                    receivedendtime = receivedendtime.AddSeconds(59);
                    // Ordinary mailboxes are filtered on DateTimeReceived. Resource mailboxes use
                    // the same bounds on the property that GetPR_CONVERSATION_TOPIC returns for
                    // Valuestore.RoomEventSelectedDate.
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, receivedtime);
                        SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, receivedendtime);
                        searchFilterCollecionForDates.Add(dateasstartdate);
                        searchFilterCollecionForDates.Add(dateasenddate);

                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                    else
                    {
                        SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), receivedtime);
                        SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), receivedendtime);
                        searchFilterCollecionForDates.Add(dateasstartdate);
                        searchFilterCollecionForDates.Add(dateasenddate);

                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                {
                    filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                    // A one-sided bound needs no upper limit. Ordinary mailboxes put it in an AND
                    // group in the date list, while resource mailboxes add it straight to
                    // searchFilterCollection.
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                        searchFilterCollecionForDates.Add(filter);
                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                    else
                    {
                        filter = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                        searchFilterCollection.Add(filter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                {
                    filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                    // Mirrors the on-or-after case with an upper bound. There is no 23:59:59
                    // extension here, so a date-only value includes items only up to midnight at
                    // the start of that day.
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                        searchFilterCollecionForDates.Add(filter);
                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                    else
                    {
                        filter = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture));
                        searchFilterCollection.Add(filter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "between")
                {
                    // The value is expected as "start to end". Splitting on "to" with empty
                    // entries removed gives the two parts; fewer than two parts makes
                    // splitString[1] throw to the outer handler.
                    string[] splitString = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime firstDateTime = DateTime.Parse(splitString[0], CultureInfo.InvariantCulture);
                    DateTime SecondDateTime = DateTime.Parse(splitString[1], CultureInfo.InvariantCulture);
                    // Only the second date is stretched to 23:59:59. For two dates that parse to
                    // midnight, the range runs from 00:00:00 of the first day through 23:59:59 of
                    // the second day, so the last day is included in full.
                    DateTime lastReceivedDate = SecondDateTime.AddHours(23);
                    lastReceivedDate = lastReceivedDate.AddMinutes(59);
                    SecondDateTime = lastReceivedDate.AddSeconds(59);

                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, firstDateTime);
                        SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, SecondDateTime);
                        searchFilterCollecionForDates.Add(dateasstartdate);
                        searchFilterCollecionForDates.Add(dateasenddate);

                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                    else
                    {
                        SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), firstDateTime);
                        SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), SecondDateTime);
                        searchFilterCollecionForDates.Add(dateasstartdate);
                        searchFilterCollecionForDates.Add(dateasenddate);

                        SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                        searchFilterCollectionForDate.Add(dateRangeFilter);
                    }
                }
                else
                {
                    #region for in last days conditions
                    // GetRequiredDate maps the range label to start and end strings: each key is a
                    // start and Value[0] is the matching end, both parsed with the current
                    // culture. An empty dictionary adds no date filter at all.
                    dateRequired = AnalyticsDataCollection.GetRequiredDate(Valuestore.strAnalyticsDateRange);
                    DateTime startdate = DateTime.Now;
                    DateTime enddate = DateTime.Now;
                    if (dateRequired.Count > 0)
                    {
                        foreach (KeyValuePair<string, string[]> ai in dateRequired)
                        {
                            startdate = Convert.ToDateTime(ai.Key, CultureInfo.CurrentCulture);
                            enddate = Convert.ToDateTime(ai.Value[0], CultureInfo.CurrentCulture);

                            if (Valuestore.ReportCategory != "lstResourceMailbox")
                            {
                                // This branch compares DateTimeSent, while the fixed-date branches
                                // above use DateTimeReceived. Each pair is appended to
                                // searchFilterCollecionForDates, and a new AND group over that
                                // list is added to the date list.
                                SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, startdate);
                                SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, enddate);
                                searchFilterCollecionForDates.Add(dateasstartdate);
                                searchFilterCollecionForDates.Add(dateasenddate);
                                SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                                searchFilterCollectionForDate.Add(dateRangeFilter);
                            }
                            else
                            {
                                // For the Mails_ON_Nw_Hours report on a resource mailbox, the
                                // bounds from GetRequiredDate are replaced by the day in
                                // strAnalyticsDateValue. The range runs from its parsed time
                                // through 23 hours 59 minutes 59 seconds later.
                                if ((Valuestore.ReportId == "Mails_ON_Nw_Hours"))
                                {
                                    startdate = DateTime.Parse((Valuestore.strAnalyticsDateValue), CultureInfo.InvariantCulture);
                                    DateTime lastexchangeDate;
                                    lastexchangeDate = startdate.AddHours(23);
                                    lastexchangeDate = lastexchangeDate.AddMinutes(59);
                                    enddate = lastexchangeDate.AddSeconds(59);
                                }
                                SearchFilter dateasstartdate = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), startdate);
                                SearchFilter dateasenddate = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(Valuestore.RoomEventSelectedDate), enddate);
                                searchFilterCollecionForDates.Add(dateasstartdate);
                                searchFilterCollecionForDates.Add(dateasenddate);
                                SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                                searchFilterCollectionForDate.Add(dateRangeFilter);
                            }
                        }
                    }
                    #endregion
                }

                // Subject, body, size, attachment and recipient conditions apply to ordinary
                // mailboxes. For lstResourceMailbox, the date conditions above are all that reach
                // the search.
                if (Valuestore.ReportCategory != "lstResourceMailbox")
                {
                    #region for mail subject and body
                    // Each entry has the form "label: words"; the label picks the match mode and
                    // the words are split on ';' or ','. Both parts are lower-cased. An entry
                    // without ':' makes lstCon[1] throw to the outer handler, and text after a
                    // second ':' is dropped.
                    foreach (string subjectCondition in Valuestore.lstAnalyticsSubject)
                    {
                        if (!string.IsNullOrEmpty(subjectCondition))
                        {
                            string[] lstCon = subjectCondition.Split(':');
                            string stringCon = lstCon[0].Trim().ToLower();
                            string stringCon1 = lstCon[1].Trim().ToLower();
                            char[] charsplit = { ';', ',' };
                            // Any-words terms go to the OR list, so one matching word is enough.
                            // For example, "any of these words: budget, forecast" adds two Subject
                            // substring tests that are ORed together at the combine step.
                            if (stringCon.ToLower().Contains("any of these words"))
                            {
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    searchFilterCollecionsubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim));
                                }
                            }
                            else if (stringCon.ToLower().Contains("all of these words"))
                            {
                                // Each word becomes its own entry in searchFilterCollection, so
                                // the words are joined by the operator from
                                // selectedFilterSettings.
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    searchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim));
                                }
                            }
                            else if (stringCon.ToLower().Contains("the exact phrase"))
                            {
                                // The whole lower-cased value is matched as one phrase, ignoring
                                // case, without splitting on ';' or ','.
                                searchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, stringCon1, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase));
                            }
                            else if (stringCon.ToLower().Contains("none of these words"))
                            {
                                // Each word is wrapped in Not, giving one exclusion entry per word
                                // in searchFilterCollection.
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    searchFilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim)));
                                }
                            }
                        }
                    }
                    // Body rules use the same "label: words" form but test Body and Subject
                    // together, so a word counts when it occurs in either field.
                    foreach (string bodyCondition in Valuestore.lstAnalyticsBodykeyword)
                    {
                        if (!string.IsNullOrEmpty(bodyCondition))
                        {
                            string[] lstCon = bodyCondition.Split(':');
                            string stringCon = lstCon[0].Trim().ToLower();
                            string stringCon1 = lstCon[1].Trim().ToLower();
                            char[] charsplit = { ';', ',' };
                            if (stringCon.ToLower().Contains("any of these words"))
                            {
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    // Both tests join the shared OR list, so for "any of these
                                    // words: x" an item matches when x is in the body or in the
                                    // subject.
                                    searchFilterCollecionsubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, conditiontrim));
                                    searchFilterCollecionsubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim));
                                }
                            }
                            else if (stringCon.ToLower().Contains("all of these words"))
                            {
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    // Each word gets an OR group of body and subject in
                                    // searchFilterCollection. When that list is joined with And,
                                    // every word must appear, but not necessarily in the same
                                    // field.
                                    searchFilterCollection.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, conditiontrim), new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim)));
                                }
                            }
                            else if (stringCon.ToLower().Contains("the exact phrase"))
                            {
                                searchFilterCollection.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, stringCon1, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase), new SearchFilter.ContainsSubstring(ItemSchema.Subject, stringCon1, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase)));
                            }
                            else if (stringCon.ToLower().Contains("none of these words"))
                            {
                                string[] stringSplit = stringCon1.Trim().Split(charsplit, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string subitem in stringSplit)
                                {
                                    string conditiontrim = subitem.Trim();
                                    // Two Not entries per word exclude items where the word occurs
                                    // in the body or in the subject.
                                    searchFilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, conditiontrim)));
                                    searchFilterCollection.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, conditiontrim)));
                                }
                            }
                        }
                    }
                    #endregion

                    #region for for size
                    // strAnalyticsSize has the form "condition: number unit", for example "greater
                    // than: 250 KB", or "between: 1 KB to 2 MB" for a range. Any unit other than
                    // KB is read as MB.
                    if (!string.IsNullOrEmpty(Valuestore.strAnalyticsSize))
                    {
                        string[] size = Valuestore.strAnalyticsSize.Split(':');
                        string condition = size[0].Trim().ToLower();
                        string conditiondate = size[1].Trim();
                        int unitBytes = 0;
                        int upperUnitBytes = 0;
                        if (condition != "between")
                        {
                            filter = null;
                            string[] kbSplit = conditiondate.Trim().Split(' ');
                            string trimString = kbSplit[0].Trim();
                            // KB multiplies by 1024 and anything else by 1048576, so "250 KB"
                            // gives 256000 bytes and "3 MB" gives 3145728. The product is an int,
                            // so 2047 MB is the largest megabyte value that fits.
                            if (kbSplit[1].Trim().ToUpper() == "KB")
                            {
                                unitBytes = 1024;
                            }
                            else
                            {
                                unitBytes = 1048576;
                            }
                            // Conditions are matched exactly after lower-casing, and an
                            // unrecognised one leaves filter null and adds nothing. "equals
                            // (approximately)" builds an exact IsEqualTo on the byte count.
                            if (condition == "equals (approximately)")
                            {
                                filter = new SearchFilter.IsEqualTo(ItemSchema.Size, (int.Parse(trimString) * unitBytes));
                            }
                            else if (condition == "greater than")
                            {
                                filter = new SearchFilter.IsGreaterThan(ItemSchema.Size, (int.Parse(trimString) * unitBytes));
                            }
                            else if (condition == "greater than or equal to")
                            {
                                filter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, (int.Parse(trimString) * unitBytes));
                            }
                            else if (condition == "less than")
                            {
                                filter = new SearchFilter.IsLessThan(ItemSchema.Size, (int.Parse(trimString) * unitBytes));
                            }
                            else if (condition == "less than or equal to")
                            {
                                filter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, (int.Parse(trimString) * unitBytes));
                            }
                            if (filter != null)
                            {
                                searchFilterCollection.Add(filter);
                            }
                        }
                        else if (condition == "between")
                        {
                            // Each side carries its own unit, so "1 KB to 2 MB" gives bounds of
                            // 1024 and 2097152 bytes.
                            string[] splitString = conditiondate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] SplitFirstString = splitString[0].Trim().Split(' ');
                            string firstvalue = SplitFirstString[0].Trim();
                            if (SplitFirstString[1].Trim().ToUpper() == "KB")
                            {
                                unitBytes = 1024;
                            }
                            else
                            {
                                unitBytes = 1048576;
                            }
                            string[] SplitFirstSecond = splitString[1].Trim().Split(' ');
                            string secondvalue = SplitFirstSecond[0].Trim();
                            if (SplitFirstSecond[1].Trim().ToUpper() == "KB")
                            {
                                upperUnitBytes = 1024;
                            }
                            else
                            {
                                upperUnitBytes = 1048576;
                            }

                            SearchFilter greaterthan = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, (int.Parse(firstvalue) * unitBytes));
                            SearchFilter lessthan = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, (int.Parse(secondvalue) * upperUnitBytes));
                            // The size bounds are appended to searchFilterCollecionForDates and
                            // wrapped in a new AND group in the date list. They therefore combine
                            // with the date range rather than with searchFilterCollection.
                            searchFilterCollecionForDates.Add(greaterthan);
                            searchFilterCollecionForDates.Add(lessthan);

                            SearchFilter dateRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollecionForDates);
                            searchFilterCollectionForDate.Add(dateRangeFilter);
                        }
                    }
                    #endregion

                    #region for Attachment report
                    // With count fixed at 0 and showatt true, the HasAttachments == true test is
                    // the one built, so attachment reports add a test for items that have
                    // attachments.
                    if (Valuestore.ReportCategory == "lstMailAttachmentReports")
                    {
                        bool showatt = true;
                        int count = 0;
                        filter = null;
                        if (count != 0)
                        {
                            filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false);
                        }
                        else if (showatt)
                        {
                            filter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true);
                        }
                        if (filter != null)
                        {
                            searchFilterCollection.Add(filter);
                        }
                    }
                    #endregion

                    #region for recipients details
                    // Recipient rows come from the static
                    // User_Control.ReportDisplay.lstRecipientsCollDetails. Each row's type (to, cc
                    // or from, ignoring case) and condition choose one filter; unmatched types or
                    // conditions add nothing.
                    if (User_Control.ReportDisplay.lstRecipientsCollDetails.Count > 0)
                    {
                        foreach (RecipientsName recipsName in User_Control.ReportDisplay.lstRecipientsCollDetails)
                        {
                            string recipientType = recipsName.RecipientType;
                            string condition = recipsName.Condition;
                            string conditiondate = recipsName.RecipientName;
                            filter = null;
                            bool regularfilter = false;

                            // To and Cc rules test the DisplayTo and DisplayCc strings.
                            // "contains", "=" and "equals" all become the same substring test, and
                            // "!" (compared without lower-casing) becomes its negation.
                            if (recipientType.ToLower() == "to")
                            {
                                if (condition.ToLower() == "contains")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, conditiondate);
                                    }
                                }
                                else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, conditiondate);
                                    }
                                }
                                else if (condition == "!")
                                {
                                    filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, conditiondate));
                                }
                            }
                            else if (recipientType.ToLower() == "cc")
                            {
                                if (condition.ToLower() == "contains")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, conditiondate);
                                    }
                                }
                                else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, conditiondate);
                                    }
                                }
                                else if (condition == "!")
                                {
                                    filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, conditiondate));
                                }
                            }
                            else if (recipientType.ToLower() == "from")
                            {
                                // From rules apply the same condition mapping to the extended
                                // property defined at the top of the method.
                                if (condition.ToLower() == "contains")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(recipientEmailAddress, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(recipientEmailAddress, conditiondate);
                                    }
                                }
                                else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                {
                                    if (regularfilter)
                                    {
                                        filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(recipientEmailAddress, conditiondate));
                                    }
                                    else
                                    {
                                        filter = new SearchFilter.ContainsSubstring(recipientEmailAddress, conditiondate);
                                    }
                                }
                                else if (condition == "!")
                                {
                                    filter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(recipientEmailAddress, conditiondate));
                                }
                            }
                            if (filter != null)
                            {
                                searchFilterCollection.Add(filter);
                            }
                        }
                    }
                    #endregion
                }

                #endregion

                #region combine report filters
                // An empty folderPath falls back to a backslash followed by the folder's display
                // name, for example \Inbox. That value is what every report writer receives.
                if (string.IsNullOrEmpty(folderPath))
                {
                    folderPath = string.Format("\\{0}", folder.DisplayName);
                }
                // All three groups are built even when empty, but only the non-empty ones are
                // added to searchFilterCollecionFortoday, so a missing kind of condition leaves no
                // empty group in the query.
                SearchFilter collection = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollecionsubject);
                // searchFilterCollection and the date list are each joined with the operator
                // selectedFilterSettings returns for strAnd, while the any-words list is always
                // joined with Or.
                SearchFilter subjectFilter = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strAnd), searchFilterCollection);
                SearchFilter dateFilter = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strAnd), searchFilterCollectionForDate);
                if (searchFilterCollecionsubject.Count > 0)
                {
                    searchFilterCollecionFortoday.Add(collection);
                }
                if (searchFilterCollection.Count > 0)
                {
                    searchFilterCollecionFortoday.Add(subjectFilter);
                }
                if (searchFilterCollectionForDate.Count > 0)
                {
                    searchFilterCollecionFortoday.Add(dateFilter);
                }
                #endregion

                #region for pagination
                // With at least one condition, the combined filter is sent with each page request.
                // With none, the else branch pages through every item in the folder unfiltered.
                if (searchFilterCollection.Count > 0 || searchFilterCollecionsubject.Count > 0 || searchFilterCollectionForDate.Count > 0)
                {
                    int offset = 0;
                    // Paging walks 100 items at a time. For 250 matches the offsets are 0, 100 and
                    // 200; the third page returns 50 items with MoreAvailable false, which ends
                    // the loop.
                    int pageSize = 100;
                    bool morereult = true;
                    SearchFilter filterones = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strAnd), searchFilterCollecionFortoday);
                    try
                    {
                        while (morereult)
                        {
                            ItemView view = new ItemView(pageSize, offset);
                            findResults = folder.FindItems(filterones, view);
                            // Mails_ON_Nw_Hours is written page by page: the collection is
                            // cleared, filled with the current page, its count stored in
                            // Valuestore.Itemcollectioncount, and passed to
                            // MailsOnNonWorkingHoursTable. After the loop, itemCollection holds
                            // the last page, which is what the percentage step uses.
                            if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                            {
                                itemCollection.Clear();
                                itemCollection.AddRange(findResults.Items);
                                Valuestore.Itemcollectioncount = itemCollection.Count();
                                dataCollection.MailsOnNonWorkingHoursTable(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, service);
                            }
                            else
                            {
                                itemCollection.AddRange(findResults.Items);
                            }
                            if (!findResults.MoreAvailable)
                            {
                                morereult = false;
                                break;
                            }
                            if (morereult)
                            {
                                offset = offset + pageSize;
                            }
                        }
                    }
                    catch (Exception tt)
                    {
                        // A paging failure is logged and the loop ends. The items gathered before
                        // it still go on to the percentage and report steps.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems", tt.Message);
                    }
                }
                else
                {
                    int offset1 = 0;
                    int pageSize1 = 100;
                    try
                    {
                        bool morereult = true;
                        while (morereult)
                        {
                            ItemView view = new ItemView(pageSize1, offset1);
                            // Without a filter, FindItems(view) returns every item in the folder
                            // in the same 100-item pages.
                            findResults = folder.FindItems(view);
                            if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                            {
                                itemCollection.Clear();
                                itemCollection.AddRange(findResults.Items);
                                Valuestore.Itemcollectioncount = itemCollection.Count();
                                dataCollection.MailsOnNonWorkingHoursTable(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, service);
                            }
                            else
                            {
                                itemCollection.AddRange(findResults.Items);
                            }
                            if (!findResults.MoreAvailable)
                            {
                                morereult = false;
                                break;
                            }
                            if (morereult)
                            {
                                offset1 = offset1 + pageSize1;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", err.Message);
                    }
                }
                #endregion

                #region total count and size count percentage
                // Sizes are summed in KB: Item.Size is in bytes and divided by 1024.0, so items of
                // 2048 and 1024 bytes add 3 KB.
                double summationsize = 0;
                TotalSizePercentage = 0;
                TotalCountPercentage = 0;
                if (itemCollection.Count > 0)
                {
                    foreach (Item itt in itemCollection)
                    {
                        summationsize = summationsize + double.Parse(itt.Size.ToString()) / 1024.0;
                    }
                }
                // Both percentages divide by the totals in MailboxOverallSizeinKB and
                // MailboxOverallCount, so 512 KB of 2048 KB gives 25, and 30 items of 120 gives
                // 25. The division is in double, so a zero total yields Infinity or NaN instead of
                // throwing.
                TotalSizePercentage = ((double)summationsize / double.Parse(MailboxOverallSizeinKB.ToString())) * 100.0;
                int totalcount = 0;
                totalcount = itemCollection.Count;
                TotalCountPercentage = (double.Parse(totalcount.ToString()) / double.Parse(MailboxOverallCount.ToString())) * 100.0;
                #endregion

                #region for mail volume report
                // ReportCategory picks the branch and ReportId picks the writer. Each writer gets
                // the collected items, the mailbox's first value and key, folderPath, the folder's
                // display name, and the form's connection, oledbconn and sqliteconn. A category or
                // id not listed here writes nothing.
                if (Valuestore.ReportCategory == "lstMailVolumeReport")
                {
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        dataCollection.GetInboundandOutboundVolume(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                    }
                    else if (Valuestore.ReportId == "MA1" || Valuestore.ReportId == "MA2" || Valuestore.ReportId == "MA3")
                    {
                        if (Valuestore.ReportId == "MA1")
                        {
                            dataCollection.GetMailCountBySubject(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                        else if (Valuestore.ReportId == "MA2")
                        {
                            // MA2 uses the distribution sub-range writer when
                            // strAnalyticsVolumeDistSize matches that label, ignoring case.
                            // Otherwise the custom writer receives strAnalyticsSize, the same size
                            // text that filtered the search above. Both writers receive the
                            // percentages.
                            if (Valuestore.strAnalyticsVolumeDistSize.ToLower() == "show item count with distribution sub-range size")
                                dataCollection.GetMailCountByDistributionSizeRange(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, TotalCountPercentage, TotalSizePercentage);
                            else
                                dataCollection.GetMailCountByCustomSizeRange(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.strAnalyticsSize, TotalCountPercentage, TotalSizePercentage);
                        }
                        else if (Valuestore.ReportId == "MA3")
                        {
                            dataCollection.GetMailCountByKeywords(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.lstAnalyticsBodykeyword);
                        }
                    }
                    else if (Valuestore.ReportId == "MA4" || Valuestore.ReportId == "MA5" || Valuestore.ReportId == "MA6" || Valuestore.ReportId == "MA7")
                    {
                        if (Valuestore.ReportId == "MA4" || Valuestore.ReportId == "MA7")
                        {
                            // MA7 picks a grouping from strAnalyticsTimeValue: "hour of day",
                            // "day" or "week", or "day of week". An empty value uses the ungrouped
                            // folder volume count, while a non-empty value matching none of these
                            // writes nothing.
                            if (Valuestore.ReportId == "MA7")
                            {
                                if (!string.IsNullOrEmpty(Valuestore.strAnalyticsTimeValue))
                                {
                                    if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                                    {
                                        dataCollection.GetMailboxFoldersTimeHoursVolumeCount(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue);
                                    }
                                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day" || Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                                    {
                                        dataCollection.GetMailboxFoldersTimeDailyVolumeCount(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue, Valuestore.strAnalyticsTimeValue);
                                    }
                                    else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                                    {
                                        dataCollection.GetMailboxFoldersTimeDayOfWeekVolumeCount(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue, Valuestore.strAnalyticsTimeValue);
                                    }
                                }
                                else
                                    dataCollection.GetMailboxFoldersVolumeCount(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue);
                            }
                            else
                                dataCollection.GetMailboxFoldersRecipientsCount(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                        else if (Valuestore.ReportId == "MA5" || Valuestore.ReportId == "MA6")
                        {
                            // MA5 and MA6 share one writer, which also receives the service.
                            dataCollection.GetMailboxReadUnreadImportanceCount(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                    }
                }
                #endregion

                #region for mail size report
                else if (Valuestore.ReportCategory == "lstMailSizeReport")
                {
                    // The size category dispatches a single report id, MAS1.
                    if (Valuestore.ReportId == "MAS1")
                    {
                        dataCollection.GetMailSizeBySubject(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                    }
                }
                #endregion

                #region for mail attachment report
                else if (Valuestore.ReportCategory == "lstMailAttachmentReports")
                {
                    // MAA1 calls GetMailCountByAttachments with null as its last argument. MAA4
                    // and MAA5 share GetMailAttachmentsByKeywords, and MAA2 through MAA5 also pass
                    // the service.
                    if (Valuestore.ReportId == "MAA1" || Valuestore.ReportId == "MAA2" || Valuestore.ReportId == "MAA3" || Valuestore.ReportId == "MAA4" || Valuestore.ReportId == "MAA5")
                    {
                        if (Valuestore.ReportId == "MAA1")
                        {
                            dataCollection.GetMailCountByAttachments(itemCollection, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn, null);
                        }
                        else if (Valuestore.ReportId == "MAA2")
                        {
                            dataCollection.GetMailAttachmentsBySubject(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                        else if (Valuestore.ReportId == "MAA3")
                        {
                            dataCollection.GetMailAttachmentsByFileName(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                        else if (Valuestore.ReportId == "MAA4" || Valuestore.ReportId == "MAA5")
                        {
                            dataCollection.GetMailAttachmentsByKeywords(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                        }
                    }
                }
                #endregion

                #region for resource mailbox
                else if (Valuestore.ReportCategory == "lstResourceMailbox")
                {
                    // Resource mailboxes reach here with only date conditions in the search.
                    // lbiRoomUsage and lbiRoomTopUsers each receive the service as well.
                    if (Valuestore.ReportId == "lbiRoomUsage")
                    {
                        dataCollection.GetRoomEvents(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                    }
                    else if (Valuestore.ReportId == "lbiRoomTopUsers")
                    {
                        dataCollection.GetListofTopUsersOnRessourceMB(itemCollection, service, mailbox.Value[0], mailbox.Key, folderPath, folder.DisplayName, connection, oledbconn, sqliteconn);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception outside the paging loops, including parse and index errors from
                // malformed settings, lands here. Only its message is logged, and the caller sees
                // a normal return.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", ex.Message);
            }
        }
    }
}
