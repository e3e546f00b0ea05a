/*
 * Builds an Exchange Web Services search for one folder from report settings held in shared state:
 * the Valuestore statics, `analytics`, `resMBreportsinputs` and `lstRecipientsDetails`. It then
 * pages through the matching items and hands the item list to the `analyticsData` method chosen by
 * report category and id. Criteria are sorted into three lists: an OR group of text matches, a
 * header group and a date group. These are joined under the operator that `selectedFilterSettings`
 * returns for "AND". Before dispatch it sets `TotalSizePercentage` and `TotalCountPercentage`
 * against `MailboxOverallSizeinKB` and `MailboxOverallCount`, so those totals must already be set.
 * An exception outside the paging loops is logged and ends work on this folder.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Mail_Analytics;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Runs one report pass over `folder`. `objResultList.Key` and `objResultList.Value[0]` are
        /// passed unchanged to every report writer. `folderpath` becomes the stored path,
        /// defaulting to the folder's display name. `service` and the `connection`, `oledbconn` and
        /// `sqliteConn` members go to the writers that take them.
        /// </summary>
        private void RunFolderReport(KeyValuePair<string, string[]> objResultList, ExchangeService service, Folder folder, ExchangeMail mail, string foldername, WellKnownFolderName wfolder, string folderpath, string folderID, string parentfolderID)
        {
            try
            {
                string pstFolderpath = string.Empty;
                SearchFilter searchFilter = null;
                string filterCondition = string.Empty;
                // This same "AND" string is passed to `selectedFilterSettings` three times: for
                // the header group, the date group, and the top-level collection that joins the
                // groups.
                filterCondition = "AND";
                // Collects every page returned by `FindItems`. The report writers receive only
                // this list.
                List<Item> itemsList = new List<Item>();
                FindItemsResults<Item> foundItems = null;
                // Holds the subject and body matches from the "any of these words" conditions.
                // They are joined with Or, so one hit is enough.
                List<SearchFilter> searchFilterTextparams = new List<SearchFilter>();

                // Extended property that the "from" recipient conditions match against, in place
                // of a schema property.
                ExtendedPropertyDefinition PidTagSenderName = new ExtendedPropertyDefinition(0x0C1A, MapiPropertyType.String);

                // Holds criteria that must all hold together: subject and body "all", "exact
                // phrase" and "none" conditions, plus single-bound size, attachment and recipient
                // filters.
                List<SearchFilter> searchFilterHeaderparams = new List<SearchFilter>();
                List<SearchFilter> searchFilterDateParamsCollection = new List<SearchFilter>();
                // Holds the And-collections built from `dateFilterCollection`; each date branch
                // below adds to it.
                List<SearchFilter> searchFilterDateParams = new List<SearchFilter>();
                // Backing list of single comparisons, both date bounds and the "between" size
                // bounds. It is wrapped in And-collections that are placed in
                // `searchFilterDateParams`.
                List<SearchFilter> dateFilterCollection = new List<SearchFilter>();
                string fromDate = string.Empty;
                string toDate = string.Empty;

                // For the "General Information of Resource Mailboxes" report, every criterion is
                // skipped, so the unfiltered paging path below runs.
                if (MailSuite.Support.Valuestore.ReportName != "General Information of Resource Mailboxes")
                {
                    // Each pass overwrites the three values, so the last resource mailbox entry
                    // wins. With an empty list, `analytics.DateRange` keeps whatever it held
                    // before.
                    foreach (ResourceMailbox res in resMBreportsinputs)
                    {
                        analytics.DateRange = res.Daterange.ToLower().ToString();
                        fromDate = res.FromDate.ToString();
                        toDate = res.ToDate.ToString();
                    }

                    Dictionary<string, string[]> dtRangeCollection = new Dictionary<string, string[]>();

                    // `dateFilterCollection` is still empty at this point, so the count test fails
                    // and "anytime" adds no date criteria.
                    if (analytics.DateRange.ToLower() == "anytime")
                    {
                        searchFilterDateParams = new List<SearchFilter>();

                        var search = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                        if (dateFilterCollection.Count > 0)
                        {
                            searchFilterDateParams.Add(search);
                        }
                    }
                    else if (analytics.DateRange.ToLower() == "on")
                    {
                        // `DateValue` is parsed with the invariant culture. A date-only value
                        // gives midnight, and the added 23:59:59 stretches the range to cover that
                        // whole day.
                        DateTime fromDateValue = DateTime.Parse(analytics.DateValue, System.Globalization.CultureInfo.InvariantCulture);
                        DateTime toDateValue = fromDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);

                        // For this report, the class field `this.fromDate` replaces the parsed
                        // value. The local `fromDate` read from `resMBreportsinputs` is not used
                        // here.
                        if (ReportName == "Mails On Non-Working Hours")
                        {
                            fromDateValue = Convert.ToDateTime(this.fromDate);
                            toDateValue = fromDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        else if (MailSuite.Support.Valuestore.ReportCategory == "ResMBReports")
                        {
                            // For resource mailbox reports, the day comes from the last input's
                            // `FromDate`. `.Date` drops its time so the range again runs from
                            // midnight to 23:59:59.
                            toDateValue = Convert.ToDateTime(fromDate);
                            fromDateValue = toDateValue.Date;
                            toDateValue = fromDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }

                        // Both bounds are inclusive and compare the received time. They are joined
                        // with And, so an item must fall inside the day.
                        var searchDateTime1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fromDateValue);
                        var searchDateTime2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, toDateValue);

                        dateFilterCollection.Add(searchDateTime1);
                        dateFilterCollection.Add(searchDateTime2);

                        var searchDTCollect = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                        searchFilterDateParams.Add(searchDTCollect);
                    }
                    else if (analytics.DateRange.ToLower() == "on or after" || analytics.DateRange.ToLower() == "onorafter")
                    {
                        if (MailSuite.Support.Valuestore.ReportCategory == "ResMBReports")
                        {
                            // Rewrites `analytics.DateValue` in MM/dd/yyyy form so the invariant
                            // parse below reads it back. The rewritten value is also what the
                            // time-based MA7 writers later receive.
                            analytics.DateValue = Convert.ToDateTime(fromDate).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Only a lower bound on the received time. A date-only value starts at
                        // midnight of that day.
                        searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(analytics.DateValue, System.Globalization.CultureInfo.InvariantCulture));

                        dateFilterCollection.Add(searchFilter);

                        var searchDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                        searchFilterDateParams.Add(searchDT);
                    }
                    else if (analytics.DateRange.ToLower() == "on or before" || analytics.DateRange.ToLower() == "onorbefore")
                    {
                        if (MailSuite.Support.Valuestore.ReportCategory == "ResMBReports")
                        {
                            // Same rewrite of `analytics.DateValue` as the "on or after" branch,
                            // taken from the last resource mailbox `FromDate`.
                            analytics.DateValue = Convert.ToDateTime(fromDate).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Only an upper bound, with no end-of-day adjustment. A date-only value
                        // compares against midnight at the start of that day.
                        searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(analytics.DateValue, System.Globalization.CultureInfo.InvariantCulture));

                        dateFilterCollection.Add(searchFilter);

                        var searchDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                        searchFilterDateParams.Add(searchDT);
                    }
                    else if (analytics.DateRange.ToLower() == "between")
                    {
                        // Expects "first to second". For example "A to B" splits into "A " and "
                        // B", and `DateTime.Parse` accepts the surrounding spaces. With fewer than
                        // two parts, indexing throws and the outer catch logs it.
                        string[] dtRange = analytics.DateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        DateTime fromDateValue = DateTime.Parse(dtRange[0], System.Globalization.CultureInfo.InvariantCulture);
                        DateTime toDateValue = DateTime.Parse(dtRange[1], System.Globalization.CultureInfo.InvariantCulture);

                        // Moves the upper bound to 23:59:59 so that the last day counts in full.
                        toDateValue = toDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);

                        // For this report, the class fields `this.fromDate` and `this.toDate`
                        // replace both parsed bounds as they are, without the end-of-day
                        // adjustment.
                        if (ReportName == "Mails On Non-Working Hours")
                        {
                            fromDateValue = Convert.ToDateTime(this.fromDate);
                            toDateValue = Convert.ToDateTime(this.toDate);
                        }

                        if (MailSuite.Support.Valuestore.ReportCategory == "ResMBReports")
                        {
                            // Resource mailbox inputs override both bounds. The start is taken at
                            // midnight and the end at 23:59:59 of its day, and the last entry in
                            // the list wins.
                            foreach (ResourceMailbox res in resMBreportsinputs)
                            {
                                fromDateValue = Convert.ToDateTime(res.FromDate);
                                fromDateValue = fromDateValue.Date;
                                toDateValue = Convert.ToDateTime(res.ToDate);
                                toDateValue = toDateValue.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                            }
                        }

                        var searchDateTime1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fromDateValue);
                        var searchDateTime2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, toDateValue);

                        dateFilterCollection.Add(searchDateTime1);
                        dateFilterCollection.Add(searchDateTime2);

                        var searchDTCollect = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                        searchFilterDateParams.Add(searchDTCollect);
                    }
                    else
                    {
                        // Any other range name is resolved by `GetRequiredDate`. Each returned
                        // pair is read as the key being the start date and `Value[0]` the end
                        // date.
                        dtRangeCollection = AnalyticsDataCollection.GetRequiredDate(analytics.DateRange);

                        // These defaults are used only if the dictionary has entries, since
                        // filters are built inside the loop alone. An empty result adds no date
                        // criterion.
                        DateTime fromDateValue = DateTime.Now;
                        DateTime toDateValue = DateTime.Now;

                        if (dtRangeCollection.Count > 0)
                        {
                            foreach (KeyValuePair<string, string[]> dtColl in dtRangeCollection)
                            {
                                // Parsed with the current culture, unlike the invariant parsing in
                                // the branches above, so the strings must match the machine's date
                                // format.
                                fromDateValue = Convert.ToDateTime(dtColl.Key, System.Globalization.CultureInfo.CurrentCulture);
                                toDateValue = Convert.ToDateTime(dtColl.Value[0], System.Globalization.CultureInfo.CurrentCulture);

                                if (ReportName == "Mails On Non-Working Hours")
                                {
                                    fromDateValue = Convert.ToDateTime(this.fromDate);
                                    toDateValue = Convert.ToDateTime(this.toDate);
                                }

                                // Preset ranges compare the sent time, whereas the explicit ranges
                                // above compare the received time.
                                var searchDateTime1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, fromDateValue);
                                var searchDateTime2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, toDateValue);

                                dateFilterCollection.Add(searchDateTime1);
                                dateFilterCollection.Add(searchDateTime2);

                                // Each entry appends a new And-collection over the same
                                // `dateFilterCollection` list, which keeps growing with each pass.
                                var searchDTCollect = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                                searchFilterDateParams.Add(searchDTCollect);
                            }
                        }
                    }

                    // Resource mailbox reports use only the date criteria. Subject, body, size,
                    // attachment and recipient filters are built for the other categories alone.
                    if (MailSuite.Support.Valuestore.ReportCategory != "ResMBReports")
                    {
                        // Each entry has the form "condition: words", with words separated by ';'.
                        // Empty entries are skipped.
                        foreach (string srchSubjTxt in analytics.SubjectText)
                        {
                            if (!string.IsNullOrEmpty(srchSubjTxt))
                            {
                                // Only the text between the first and second colon is used,
                                // lower-cased. For example "Any of these words: budget; invoice"
                                // gives condition "any of these words" and value "budget;
                                // invoice". An entry with no colon makes index 1 throw, which the
                                // outer catch logs.
                                string[] srchSubjTxtVal = srchSubjTxt.Split(':');
                                string mconds = srchSubjTxtVal[0].Trim().ToLower();
                                string subtextVal = srchSubjTxtVal[1].Trim().ToLower();
                                char[] anyORSeperator = new char[] { ';' };

                                if (mconds.ToLower().Contains("any of these words"))
                                {
                                    // Each trimmed word becomes its own subject substring match in
                                    // the Or group. In the example, "budget" and "invoice" give
                                    // two filters, and either one admits an item.
                                    foreach (string subcond in subtextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string anywordcondsubVal = subcond.Trim();
                                        searchFilterTextparams.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, anywordcondsubVal));
                                    }
                                }
                                else if (mconds.ToLower().Contains("all of these words"))
                                {
                                    // Each word goes to the header group as a separate filter, so
                                    // the subject must contain every word.
                                    foreach (string subcond in subtextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string allwordcondsubVal = subcond.Trim();
                                        searchFilterHeaderparams.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, allwordcondsubVal));
                                    }
                                }
                                else if (mconds.ToLower().Contains("the exact phrase"))
                                {
                                    // The whole value is matched as one phrase, ignoring case.
                                    searchFilterHeaderparams.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, subtextVal, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase));
                                }
                                else if (mconds.ToLower().Contains("none of these words"))
                                {
                                    // Each word becomes a negated subject match in the header
                                    // group, so a subject with any listed word is excluded.
                                    foreach (string subcond in subtextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string nonewordcondsubVal = subcond.Trim();
                                        searchFilterHeaderparams.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, nonewordcondsubVal)));
                                    }
                                }
                            }
                        }

                        // Body conditions use the same "condition: words" format, but each one
                        // checks the body and the subject together.
                        foreach (string srchBodyTxt in analytics.BodyText)
                        {
                            if (!string.IsNullOrEmpty(srchBodyTxt))
                            {
                                string[] srchBodyTxtVal = srchBodyTxt.Split(':');
                                string mconds = srchBodyTxtVal[0].Trim().ToLower();
                                string bodytextVal = srchBodyTxtVal[1].Trim().ToLower();
                                char[] anyORSeperator = new char[] { ';' };

                                if (mconds.ToLower().Contains("any of these words"))
                                {
                                    // Every word adds both a body and a subject match to the Or
                                    // group, so a word found in either field is enough.
                                    foreach (string bodycond in bodytextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string anywordcondbodyVal = bodycond.Trim();
                                        searchFilterTextparams.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, anywordcondbodyVal));
                                        searchFilterTextparams.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, anywordcondbodyVal));
                                    }
                                }
                                else if (mconds.ToLower().Contains("all of these words"))
                                {
                                    // Each word becomes an Or of body and subject inside the And
                                    // header group. Every word must then appear in at least one of
                                    // the two fields.
                                    foreach (string bodycond in bodytextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string allwordcondbodyVal = bodycond.Trim();
                                        searchFilterHeaderparams.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, allwordcondbodyVal), new SearchFilter.ContainsSubstring(ItemSchema.Subject, allwordcondbodyVal)));
                                    }
                                }
                                else if (mconds.ToLower().Contains("the exact phrase"))
                                {
                                    // The phrase must appear, ignoring case, in the body or in the
                                    // subject.
                                    searchFilterHeaderparams.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, bodytextVal, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase), new SearchFilter.ContainsSubstring(ItemSchema.Subject, bodytextVal, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase)));
                                }
                                else if (mconds.ToLower().Contains("none of these words"))
                                {
                                    // Two negations per word go into the And group, so a word
                                    // found in either the body or the subject excludes the item.
                                    foreach (string bodycond in bodytextVal.Trim().Split(anyORSeperator, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        string nonewordcondbodyVal = bodycond.Trim();
                                        searchFilterHeaderparams.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, nonewordcondbodyVal)));
                                        searchFilterHeaderparams.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, nonewordcondbodyVal)));
                                    }
                                }
                            }
                        }

                        // Expected form is "condition: number unit", or "between: number unit to
                        // number unit".
                        if (!string.IsNullOrEmpty(analytics.SizeValues))
                        {
                            string[] srchSizeVal = analytics.SizeValues.Split(':');
                            string mconds = srchSizeVal[0].Trim().ToLower();
                            string sizetextVal = srchSizeVal[1].Trim();
                            int KBVal = 0;
                            int MBVal = 0;

                            if (mconds != "between")
                            {
                                SearchFilter searchSizeFilter = null;

                                // For example "5 MB" splits into "5" and "MB". A value without a
                                // space makes index 1 throw, which the outer catch logs.
                                string[] sizeRangeVal = sizetextVal.Trim().Split(' ');
                                string mconds1 = sizeRangeVal[0].Trim();

                                string sizeDenomination = sizeRangeVal[1].Trim();
                                // "KB" in any case gives a factor of 1024. Every other unit text
                                // is treated as megabytes, with a factor of 1048576.
                                if (sizeDenomination.Trim().ToUpper() == "KB")
                                {
                                    KBVal = (1 * 1024);
                                }
                                else
                                {
                                    KBVal = (1 * 1048576);
                                }

                                // For example "greater than: 5 MB" gives 5 * 1048576 = 5242880
                                // bytes for the `IsGreaterThan` test. The product is int
                                // arithmetic, so megabyte counts above 2047 exceed the int range.
                                if (mconds == "equals (approximately)")
                                {
                                    searchSizeFilter = new SearchFilter.IsEqualTo(ItemSchema.Size, (int.Parse(mconds1) * KBVal));
                                }
                                else if (mconds == "greater than")
                                {
                                    searchSizeFilter = new SearchFilter.IsGreaterThan(ItemSchema.Size, (int.Parse(mconds1) * KBVal));
                                }
                                else if (mconds == "greater than or equal to")
                                {
                                    searchSizeFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, (int.Parse(mconds1) * KBVal));
                                }
                                else if (mconds == "less than")
                                {
                                    searchSizeFilter = new SearchFilter.IsLessThan(ItemSchema.Size, (int.Parse(mconds1) * KBVal));
                                }
                                else if (mconds == "less than or equal to")
                                {
                                    searchSizeFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, (int.Parse(mconds1) * KBVal));
                                }

                                // A condition text not listed above leaves the filter null, and no
                                // size criterion is added.
                                if (searchSizeFilter != null)
                                {
                                    searchFilterHeaderparams.Add(searchSizeFilter);
                                }
                            }
                            else if (mconds == "between")
                            {
                                // Each side carries its own unit, held in `KBVal` for the lower
                                // bound and `MBVal` for the upper. For example "10 KB to 2 MB"
                                // gives bounds of 10240 and 2097152 bytes, both inclusive.
                                string[] fromLimit = sizetextVal.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                string mconds1 = fromLimit[0].Trim();

                                string[] sizeRangeFromVal = mconds1.Trim().Split(' ');
                                string mconds1Number = sizeRangeFromVal[0].Trim();

                                string sizeDenomination = sizeRangeFromVal[1].Trim();
                                if (sizeDenomination.Trim().ToUpper() == "KB")
                                {
                                    KBVal = (1 * 1024);
                                }
                                else
                                {
                                    KBVal = (1 * 1048576);
                                }

                                string mconds2 = fromLimit[1].Trim();

                                string[] sizeRangeToVal = mconds2.Trim().Split(' ');
                                string mconds2Number = sizeRangeToVal[0].Trim();

                                string sizeDenomination2 = sizeRangeToVal[1].Trim();
                                if (sizeDenomination2.Trim().ToUpper() == "KB")
                                {
                                    MBVal = (1 * 1024);
                                }
                                else
                                {
                                    MBVal = (1 * 1048576);
                                }

                                var searchsizeFilterFrom = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, (int.Parse(mconds1Number) * KBVal));
                                var searchsizeFilterTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, (int.Parse(mconds2Number) * MBVal));

                                // The two size bounds join `dateFilterCollection` and the date
                                // group rather than the header group.
                                dateFilterCollection.Add(searchsizeFilterFrom);
                                dateFilterCollection.Add(searchsizeFilterTo);

                                var searchsizecollect = new SearchFilter.SearchFilterCollection(LogicalOperator.And, dateFilterCollection);
                                searchFilterDateParams.Add(searchsizecollect);
                            }
                        }

                        // With `searchAttachFilter` at 0 and `hasAttachment` true, the second
                        // branch runs. The search is then limited to items that have attachments.
                        if (ReportCategory == "lstMailAttachmentReports")
                        {
                            bool hasAttachment = true;

                            var searchAttachFilter = 0;

                            SearchFilter searchattachFilter = null;

                            if (searchAttachFilter != 0)
                            {
                                searchattachFilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false);
                            }
                            else if (hasAttachment)
                            {
                                searchattachFilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true);
                            }

                            if (searchattachFilter != null)
                            {
                                searchFilterHeaderparams.Add(searchattachFilter);
                            }
                        }

                        // Each recipient condition gives at most one filter in the And header
                        // group, so all listed conditions must hold.
                        if (lstRecipientsDetails.Count > 0)
                        {
                            foreach (RecipientsName recname in lstRecipientsDetails)
                            {
                                string rectype = recname.RecipientType;
                                string condition = recname.Condition;
                                string recId = recname.RecipientName;

                                SearchFilter searchRecipientFilter = null;
                                // The flag is false, so "contains" and "equals" build the positive
                                // match. Both use substring containment on the display string
                                // rather than an exact compare.
                                bool exclude_receivingmessages = false;

                                // The "to" and "cc" types match the DisplayTo and DisplayCc
                                // display strings. The "from" type matches the sender-name
                                // extended property.
                                if (rectype.ToLower() == "to")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, recId);
                                        }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, recId);
                                        }
                                    }
                                    else if (condition == "!")
                                    {
                                        searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, recId));
                                    }
                                }
                                else if (rectype.ToLower() == "cc")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, recId);
                                        }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, recId);
                                        }
                                    }
                                    else if (condition == "!")
                                    {
                                        searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, recId));
                                    }
                                }
                                else if (rectype.ToLower() == "from")
                                {
                                    if (condition.ToLower() == "contains")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PidTagSenderName, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(PidTagSenderName, recId);
                                        }
                                    }
                                    else if (condition.ToLower() == "=" || condition.ToLower() == "equals")
                                    {
                                        if (exclude_receivingmessages)
                                        {
                                            searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PidTagSenderName, recId));
                                        }
                                        else
                                        {
                                            searchRecipientFilter = new SearchFilter.ContainsSubstring(PidTagSenderName, recId);
                                        }
                                    }
                                    else if (condition == "!")
                                    {
                                        searchRecipientFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(PidTagSenderName, recId));
                                    }
                                }

                                // An unknown recipient type or condition leaves the filter null,
                                // and nothing is added.
                                if (searchRecipientFilter != null)
                                {
                                    searchFilterHeaderparams.Add(searchRecipientFilter);
                                }
                            }
                        }
                    }
                }

                // All three collections are built here, but only the non-empty lists are added to
                // `filternewupdate` below, so an empty group never reaches the query.
                var multitextFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterTextparams);
                var multiFilter = new SearchFilter.SearchFilterCollection(analyticsData.selectedFilterSettings(filterCondition), searchFilterHeaderparams);
                var multidateFilter = new SearchFilter.SearchFilterCollection(analyticsData.selectedFilterSettings(filterCondition), searchFilterDateParams);

                List<SearchFilter> filternewupdate = new List<SearchFilter>();

                if (searchFilterTextparams.Count > 0)
                {
                    filternewupdate.Add(multitextFilter);
                }

                if (searchFilterHeaderparams.Count > 0)
                {
                    filternewupdate.Add(multiFilter);
                }

                if (searchFilterDateParams.Count > 0)
                {
                    filternewupdate.Add(multidateFilter);
                }

                // With at least one criterion, the folder is searched with the combined filter.
                // Otherwise every item in the folder is fetched.
                if (searchFilterTextparams.Count > 0 || searchFilterHeaderparams.Count > 0 || searchFilterDateParams.Count > 0)
                {
                    // Despite the names, `pageIndex` is the page size (100) and `pageSize` is the
                    // offset. `ItemView(100, offset)` reads pages at offsets 0, 100, 200 and so
                    // on. For example, 250 matches take three calls, and the third returns 50
                    // items with `MoreAvailable` false.
                    int pageSize = 0;
                    int pageIndex = 100;
                    bool moreItemsAvailable = true;
                    var filterWithConditions = new SearchFilter.SearchFilterCollection(analyticsData.selectedFilterSettings(filterCondition), filternewupdate);
                    try
                    {
                        while (moreItemsAvailable)
                        {
                            var view = new ItemView(pageIndex, pageSize);
                            foundItems = folder.FindItems(filterWithConditions, view);
                            itemsList.AddRange(foundItems.Items);

                            if (!foundItems.MoreAvailable)
                            {
                                moreItemsAvailable = false;
                            }

                            if (moreItemsAvailable)
                            {
                                pageSize += pageIndex;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed call ends paging. Items already gathered stay in the list, and
                        // the report still runs on them.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateItems", ex.Message);
                    }
                }
                else
                {
                    int pageSize = 0;
                    int pageIndex = 100;
                    try
                    {
                        bool moreItemsAvailable = true;
                        while (moreItemsAvailable)
                        {
                            var view = new ItemView(pageIndex, pageSize);
                            // Same paging of 100 items per call, without a filter.
                            foundItems = folder.FindItems(view);

                            itemsList.AddRange(foundItems.Items);

                            if (!foundItems.MoreAvailable)
                                moreItemsAvailable = false;

                            if (moreItemsAvailable)
                                pageSize += pageIndex;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerateitems", ex.Message);
                    }
                }

                // With no path supplied, the stored path becomes a backslash followed by the
                // folder's display name.
                if (string.IsNullOrEmpty(folderpath))
                    folderpath = string.Format("\\{0}", folder.DisplayName);

                double totalKBval = 0;
                TotalSizePercentage = 0;
                TotalCountPercentage = 0;

                if (itemsList.Count > 0)
                {
                    foreach (Item item in itemsList)
                    {
                        // `Size` is in bytes, so dividing by 1024 gives kilobytes. For example,
                        // three items of 1024 bytes total 3 KB.
                        totalKBval += (double.Parse(item.Size.ToString()) / 1024);
                    }
                }

                // Share of the mailbox's size held by the matched items. For example, 3 KB against
                // a `MailboxOverallSizeinKB` of 300 gives 1%.
                TotalSizePercentage = (totalKBval / double.Parse(MailboxOverallSizeinKB.ToString())) * 100;

                int totalCountVal = 0;
                totalCountVal = itemsList.Count;
                // Share of the mailbox's item count. For example, 50 items out of a
                // `MailboxOverallCount` of 200 gives 25%.
                TotalCountPercentage = (double.Parse(totalCountVal.ToString()) / double.Parse(MailboxOverallCount.ToString())) * 100;

                // Dispatch chooses the writer by the instance `ReportCategory`, then by
                // `Valuestore.ReportId`. An id that no branch lists writes nothing.
                if (ReportCategory == "lstMailVolumeReport")
                {
                    if (MailSuite.Support.Valuestore.ReportId == "mailinbound" || MailSuite.Support.Valuestore.ReportId == "mailoutbound" || MailSuite.Support.Valuestore.ReportId == "mailinoutbound")
                    {
                        analyticsData.GetInboundandOutboundVolume(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                    }
                    else if (MailSuite.Support.Valuestore.ReportId == "Mails_ON_Nw_Hours" || MailSuite.Support.Valuestore.ReportId == "MailsON-NWHrs")
                    {
                        // The item count is stored in `Valuestore` before the non-working-hours
                        // writer is called.
                        Valuestore.Itemcollectioncount = itemsList.Count();
                        analyticsData.MailsOnNonWorkingHoursTable(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, service);
                    }
                    else if (MailSuite.Support.Valuestore.ReportId == "MA1" || MailSuite.Support.Valuestore.ReportId == "MA2" || MailSuite.Support.Valuestore.ReportId == "MA3")
                    {
                        if (MailSuite.Support.Valuestore.ReportId == "MA1")
                        {
                            analyticsData.GetMailCountBySubject(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MA2")
                        {
                            // Compared lower-cased against the exact option text. Any other size
                            // condition uses the custom ranges parsed from `analytics.SizeValues`.
                            if (analytics.SizeCondition.ToLower() == "show item count with distribution sub-range size")
                            {
                                analyticsData.GetMailCountByDistributionSizeRange(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, TotalCountPercentage, TotalSizePercentage);
                            }
                            else
                            {
                                analyticsData.GetMailCountByCustomSizeRange(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.SizeValues, TotalCountPercentage, TotalSizePercentage);
                            }
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MA3")
                        {
                            analyticsData.GetMailCountByKeywords(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.BodyText);
                        }
                    }
                    else if (MailSuite.Support.Valuestore.ReportId == "MA4" || MailSuite.Support.Valuestore.ReportId == "MA5" || MailSuite.Support.Valuestore.ReportId == "MA6" || MailSuite.Support.Valuestore.ReportId == "MA7")
                    {
                        if (MailSuite.Support.Valuestore.ReportId == "MA4" || MailSuite.Support.Valuestore.ReportId == "MA7")
                        {
                            if (MailSuite.Support.Valuestore.ReportId == "MA7")
                            {
                                // MA7 chooses a time grouping from `TimeValue`. With no value, it
                                // writes the plain folder volume count. A value that matches none
                                // of the three options writes nothing.
                                if (!string.IsNullOrEmpty(analytics.TimeValue))
                                {
                                    if (analytics.TimeValue.ToLower() == "hour of day")
                                    {
                                        analyticsData.GetMailboxFoldersTimeHoursVolumeCount(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.DateRange, analytics.DateValue);
                                    }
                                    else if (analytics.TimeValue.ToLower() == "day" || analytics.TimeValue.ToLower() == "week")
                                    {
                                        analyticsData.GetMailboxFoldersTimeDailyVolumeCount(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.DateRange, analytics.DateValue, analytics.TimeValue);
                                    }
                                    else if (analytics.TimeValue.ToLower() == "day of week")
                                    {
                                        analyticsData.GetMailboxFoldersTimeDayOfWeekVolumeCount(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.DateRange, analytics.DateValue, analytics.TimeValue);
                                    }
                                }
                                else
                                {
                                    analyticsData.GetMailboxFoldersVolumeCount(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, analytics.DateRange, analytics.DateValue);
                                }
                            }
                            else
                            {
                                // MA4 writes per-folder recipient counts.
                                analyticsData.GetMailboxFoldersRecipientsCount(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                            }
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MA5" || MailSuite.Support.Valuestore.ReportId == "MA6")
                        {
                            // MA5 and MA6 share one writer for read, unread and importance counts.
                            analyticsData.GetMailboxReadUnreadImportanceCount(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        }
                    }
                }
                else if (ReportCategory == "lstMailSizeReport")
                {
                    if (MailSuite.Support.Valuestore.ReportId == "MAS1")//Mail Size by Subject
                    {
                        analyticsData.GetMailSizeBySubject(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                    }
                }
                else if (ReportCategory == "lstMailAttachmentReports")
                {
                    if (MailSuite.Support.Valuestore.ReportId == "MAA1" || MailSuite.Support.Valuestore.ReportId == "MAA2" || MailSuite.Support.Valuestore.ReportId == "MAA3" || MailSuite.Support.Valuestore.ReportId == "MAA4" || MailSuite.Support.Valuestore.ReportId == "MAA5")
                    {
                        if (MailSuite.Support.Valuestore.ReportId == "MAA1")//Attachment Distribution Report 
                        {
                            // The last argument is passed as null.
                            analyticsData.GetMailCountByAttachments(itemsList, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn, null);
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MAA2")
                        {
                            analyticsData.GetMailAttachmentsBySubject(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MAA3")
                        {
                            analyticsData.GetMailAttachmentsByFileName(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        }
                        else if (MailSuite.Support.Valuestore.ReportId == "MAA4" || MailSuite.Support.Valuestore.ReportId == "MAA5")
                        {
                            analyticsData.GetMailAttachmentsByKeywords(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        }
                    }
                }
                else if (ReportCategory == "ResMBReports")
                {
                    // The top-users report first collects users from the items. It then calls
                    // `statusForm` to insert `analyReport` into the databases, so that insert runs
                    // after the collection step.
                    if (MailSuite.Support.Valuestore.ReportId == "Top10UsersResMB")
                    {
                        analyticsData.GetListofTopUsersOnRessourceMB(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                        statusForm.InsertTopUsersintoDb(analyReport, connection, oledbconn, sqliteConn);
                    }
                    else if (MailSuite.Support.Valuestore.ReportName != "")
                    {
                        analyticsData.GetRoomEvents(itemsList, service, objResultList.Value[0], objResultList.Key, folderpath, folder.DisplayName, connection, oledbconn, sqliteConn);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerateitems", ex.Message);
            }
        }
    }
}
