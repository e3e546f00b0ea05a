/*
 * Queries an Exchange folder through EWS for the items inside the report's date window, turns them
 * into folder statistics, and builds the per-user list for response-time reports.
 * EnumerateEventItems reads the date mode, date value, report category and report id from
 * Valuestore. It builds date-bound search filters: received or sent time for ordinary mailboxes,
 * and an appointment field chosen by GetAppSchema for resource mailboxes. It then pages through
 * the folder 100 items at a time, sets TotalSizePercentage and TotalCountPercentage against the
 * mailbox totals, and hands the items to objDataColl for inbound/outbound volume reports.
 * Getconversationreportinbox shows a busy indicator, fills Valuestore.Userinboxconversationsummary
 * from the selected recipients, and passes the inputs from GetResponseTimeInputs to
 * Getitemcollections. Both methods wrap their work in a try block that logs the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using Pelvera.Office.Application.Logging;
using Mail_Analytics;
using ExchangeMailExtractor;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using MailboxReceipentCollection = MailSuite.Support.TeamsReceipentCollection;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// Collects the items of one folder that match the current date selection, then records
        /// what share of the mailbox's size and count they make up. The date filters live in
        /// searchFilterList; the one resource-mailbox "on or after" filter lives in
        /// endTypeFiltersList. Both lists are combined with the operator
        /// objDataColl.selectedFilterSettings gives for "AND". When no filter was built, the whole
        /// folder is read. Parse errors, paging errors and failures in the volume call are logged,
        /// and the method returns without rethrowing.
        /// </summary>
        private void EnumerateEventItems(TeamsReceipentCollection MailboxName, Microsoft.Exchange.WebServices.Data.ExchangeService Service, Microsoft.Exchange.WebServices.Data.Folder folderName, ExchangeMailExtractor.ExchangeMail mailExtractor, string parentFolder, Microsoft.Exchange.WebServices.Data.WellKnownFolderName importType, string srcFolderPath, string userDisplayName, string emailAddress)
        {
            try
            {
                SearchFilter inboxMailFilter = null;

                List<Microsoft.Exchange.WebServices.Data.Item> rcvItems = new List<Item>();

                string filterOperators = string.Empty;

                filterOperators = "AND";

                FindItemsResults<Item> results = null;

                List<SearchFilter> endTypeFiltersList = new List<SearchFilter>();

                ExtendedPropertyDefinition extendedResponseSentTimePropDef = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);

                List<SearchFilter> searchFilterList = new List<SearchFilter>();

                List<SearchFilter> searchFilterList1 = new List<SearchFilter>();

                List<SearchFilter> searchFilterList2 = new List<SearchFilter>();

                List<SearchFilter> searchFilterList3 = new List<SearchFilter>();

                Dictionary<string, String[]> Dates = new Dictionary<string, String[]>();
              
                // The mode comparisons lower-case the stored text, so "On", "ON" and "on" all
                // choose the same branch. Any text not matched by a named mode is handed to
                // AnalyticsDataCollection.GetRequiredDate in the last branch.
                if (Valuestore.strAnalyticsDateRange.ToLower() == "anytime")
                {                  
                    searchFilterList = new List<SearchFilter>();
                    // "anytime" sets no date bound. The And collection over searchFilterList3 is
                    // added only when that list has entries, so with no bound searchFilterList
                    // stays empty.
                    SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                    if (searchFilterList3.Count > 0)
                        searchFilterList.Add(dtRangeFilter);
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on")
                {
                    // A single day becomes an inclusive window. If the parsed value is midnight,
                    // adding 23 h, 59 min and 59 s gives 23:59:59 on the same day. Items in the
                    // final second's fraction after 23:59:59 fall outside it.
                    DateTime sddate, esdate, monthedate;
                    sddate = DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                    monthedate = sddate.AddHours(23);
                    monthedate = monthedate.AddMinutes(59);
                    esdate = monthedate.AddSeconds(59);
                    // Ordinary mailboxes are filtered on DateTimeReceived. For lstResourceMailbox
                    // the field comes from GetAppSchema, so a room report can bound on the meeting
                    // start, the meeting end or the creation time.
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, sddate);
                        SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, esdate);
                        searchFilterList3.Add(startDateFilter);
                        searchFilterList3.Add(endDateFilter);

                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                    else
                    {
                        SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), sddate);
                        SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), esdate);
                        searchFilterList3.Add(startDateFilter);
                        searchFilterList3.Add(endDateFilter);

                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                {
                    // The filter built here is replaced in both inner branches before it is used.
                    // Only the re-created filter reaches a list.
                    inboxMailFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        inboxMailFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                        searchFilterList3.Add(inboxMailFilter);

                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                    else
                    {
                        // This is the only place endTypeFiltersList receives an entry. The
                        // resource-mailbox "on or after" bound therefore joins the combined filter
                        // through endTypeFilters rather than through searchFilterList.
                        inboxMailFilter = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));                       
                        endTypeFiltersList.Add(inboxMailFilter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                {
                    inboxMailFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        inboxMailFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                        searchFilterList3.Add(inboxMailFilter);
                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                    else
                    {
                        inboxMailFilter = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture));
                        searchFilterList3.Add(inboxMailFilter);
                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "between")
                {
                    // The value is expected as two dates separated by "to". If the split yields
                    // fewer than two parts, dates[1] throws, the outer catch logs it, and nothing
                    // is enumerated.
                    string[] dates = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                    DateTime sd = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    DateTime ed = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    DateTime monthEDate;

                    // Only the end date is pushed to 23:59:59, so the whole last day is included.
                    // The start date keeps the time it was parsed with.
                    monthEDate = ed.AddHours(23);
                    monthEDate = monthEDate.AddMinutes(59);
                    ed = monthEDate.AddSeconds(59);
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, sd);
                        SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, ed);
                        searchFilterList3.Add(startDateFilter);
                        searchFilterList3.Add(endDateFilter);

                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                    else
                    {
                         SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), sd);
                        SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), ed);
                        searchFilterList3.Add(startDateFilter);
                        searchFilterList3.Add(endDateFilter);

                        SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);
                        searchFilterList.Add(dtRangeFilter);
                    }
                }
                else
                {
                    DateTime monthEDate;

                    // GetRequiredDate supplies start dates as keys and matching end dates in
                    // Value[0]. These are parsed with the current culture, unlike the
                    // invariant-culture parsing in the named modes. An empty result builds no
                    // filter, and the folder is then read unfiltered.
                    Dates = AnalyticsDataCollection.GetRequiredDate(Valuestore.strAnalyticsDateRange);

                    if (Dates.Count > 0)
                    {
                        foreach (var key in Dates)
                        {
                            DateTime sd = Convert.ToDateTime(key.Key, CultureInfo.CurrentCulture);
                            DateTime ed = Convert.ToDateTime(key.Value[0], CultureInfo.CurrentCulture);

                            // This preset-range branch bounds ordinary mailboxes on DateTimeSent,
                            // whereas the named modes use DateTimeReceived.
                            if (Valuestore.ReportCategory != "lstResourceMailbox")
                            {
                                // Every pair is appended to the same searchFilterList3 across loop
                                // iterations. A collection over that list is added to
                                // searchFilterList once per pair.
                                SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, (sd));

                                SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, (ed));

                                searchFilterList3.Add(startDateFilter);

                                searchFilterList3.Add(endDateFilter);

                                SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);

                                searchFilterList.Add(dtRangeFilter);
                            }
                            else
                            {
                                // For this report id the preset pair is replaced by the single day
                                // in strAnalyticsDateValue, from midnight of the parsed value to
                                // 23:59:59.
                                if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                                {
                                    sd = DateTime.Parse(Valuestore.strAnalyticsDateValue, CultureInfo.InvariantCulture);
                                    monthEDate = sd.AddHours(23);
                                    monthEDate = monthEDate.AddMinutes(59);
                                    ed = monthEDate.AddSeconds(59);
                                }
                                SearchFilter startDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), (sd));

                                SearchFilter endDateFilter = new SearchFilter.IsLessThanOrEqualTo(GetAppSchema(Valuestore.RoomEventSelectedDate), (ed));

                                searchFilterList3.Add(startDateFilter);

                                searchFilterList3.Add(endDateFilter);

                                SearchFilter dtRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterList3);

                               searchFilterList.Add(dtRangeFilter);
                            }
                        }
                    }                    
                }              
                // With no source path supplied, the path defaults to a backslash followed by the
                // folder's display name. For example, a folder shown as "Calendar" gives
                // "\Calendar".
                if (string.IsNullOrEmpty(srcFolderPath))
                {
                    srcFolderPath = string.Format(@"\{0}", folderName.DisplayName);
                }
                // searchFilterList2 receives no entries in this method. Its Count check below is
                // therefore false, and senderSearchFilter is not added.
                SearchFilter senderSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterList2);

                SearchFilter endTypeFilters = new SearchFilter.SearchFilterCollection(objDataColl.selectedFilterSettings(filterOperators), endTypeFiltersList);

                SearchFilter dtRangeFilters = new SearchFilter.SearchFilterCollection(objDataColl.selectedFilterSettings(filterOperators), searchFilterList);

                if (searchFilterList2.Count > 0)
                {
                    searchFilterList1.Add(senderSearchFilter);
                }
                if (endTypeFiltersList.Count > 0)
                {
                    searchFilterList1.Add(endTypeFilters);
                }
                if (searchFilterList.Count > 0)
                {
                    searchFilterList1.Add(dtRangeFilters);
                }
                // No date filter exists in "anytime" mode, or when GetRequiredDate returned
                // nothing. In those cases the else branch reads every item in the folder.
                if (endTypeFiltersList.Count > 0 || searchFilterList2.Count > 0 || searchFilterList.Count > 0)
                {
                    // Paging is by offset. With 250 matching items, the views start at 0, 100 and
                    // 200, and the third page returns 50 items with MoreAvailable false, ending
                    // the loop.
                    int pageSize = 100, index = 0;
                    bool moreItems = true;
                    SearchFilter combinedFilter = new SearchFilter.SearchFilterCollection(objDataColl.selectedFilterSettings(filterOperators), searchFilterList1);
                    try
                    {
                        while (moreItems)
                        {
                            ItemView view = new ItemView(pageSize, index);
                            results = folderName.FindItems(combinedFilter, view);
                            // For this report the list is cleared before the first page, and
                            // Itemcollectioncount holds the running count of all pages fetched.
                            if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                            {
                                if (index == 0) rcvItems.Clear();
                                rcvItems.AddRange(results.Items);
                                Valuestore.Itemcollectioncount = rcvItems.Count();
                            }
                            else
                            {
                                rcvItems.AddRange(results.Items);
                            }
                            
                            if (!results.MoreAvailable)
                            {
                                moreItems = false;
                            }
                            if (moreItems)
                            {
                                index += pageSize;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An EWS failure stops paging, and rcvItems keeps the pages already read.
                        // The statistics below are still computed from that partial list.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems", ex.Message);
                    }
                }
                else
                {

                    // This is the same paging scheme as the filtered path, but FindItems takes no
                    // filter, so every item in the folder is returned page by page.
                    int pageSize1 = 100, index1 = 0;
                    try
                    {
                        bool moreItems = true;

                        while (moreItems)
                        {
                            ItemView view = new ItemView(pageSize1, index1);
                            results = folderName.FindItems(view);

                            if (Valuestore.ReportId == "Mails_ON_Nw_Hours")
                            {
                                // For Mails_ON_Nw_Hours the list is cleared before the first page,
                                // and Valuestore.Itemcollectioncount tracks the running total
                                // after each page.
                                if (index1 == 0) rcvItems.Clear();
                                rcvItems.AddRange(results.Items);
                                Valuestore.Itemcollectioncount = rcvItems.Count();
                            }
                            else
                            {
                                rcvItems.AddRange(results.Items);
                            }
                            
                            if (!results.MoreAvailable)
                            {
                                moreItems = false;
                            }
                            if (moreItems)
                            {
                                index1 += pageSize1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", ex.Message);
                    }
                }
                // Both percentage fields are reset before they are recomputed. Their values
                // therefore come only from this folder's items.
                double Sizeinkb = 0;
                TotalSizePercentage = 0;
                TotalCountPercentage = 0;
                if (rcvItems.Count > 0)
                {
                    foreach (var item in rcvItems)
                    {
                        // Item sizes are summed in kilobytes. For example, two items of 2048 and
                        // 1024 bytes give 3 KB; against MailboxOverallSizeinKB of 300 this yields
                        // 1%. A total of zero gives Infinity, or NaN for an empty folder, rather
                        // than an exception, because the division is done in double.
                        Sizeinkb = Sizeinkb + (double.Parse(item.Size.ToString()) / 1024);
                    }
                }
                //Total item Size in percentage
                TotalSizePercentage = (Sizeinkb / double.Parse(MailboxOverallSizeinKB.ToString())) * 100;

                //Total item count value in percentage
                int Itemcount = 0;
                Itemcount = rcvItems.Count;
                // The count share is computed the same way. For example, 25 items against
                // MailboxOverallCount of 500 gives 5%.
                TotalCountPercentage = (double.Parse(Itemcount.ToString()) / double.Parse(MailboxOverallCount.ToString())) * 100;

                // Only the three volume report ids pass the items on, together with the form's
                // connection, OLE DB and SQLite handles. Every other report gets just the two
                // percentage fields.
                if (Valuestore.ReportCategory == "lstMailVolumeReport")
                {
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        objDataColl.GetInboundandOutboundVolume(rcvItems, MailboxName.lstName, MailboxName.lstEmailAddress, srcFolderPath, folderName.DisplayName, connection, oledbconn, sqliteconn);
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Date-parsing failures from any branch land here and are logged, so the folder is
                // skipped without statistics.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", ex.Message);
            }
        }
        /// <summary>
        /// Maps the room-event choice to the appointment field used for filtering: "Start" and
        /// "End" give the appointment start and end. Any other value, including null, falls back to
        /// the item's creation time.
        /// </summary>
        private PropertyDefinition GetAppSchema(string selectedEvent)
        {
            switch (selectedEvent)
            {
                case "Start":
                    return AppointmentSchema.Start;
                case "End":
                    return AppointmentSchema.End;
                default:
                    return ItemSchema.DateTimeCreated;

            }
        }
        private void Getconversationreportinbox(ExchangeMailExtractor.ExchangeMail mailExtractor, Microsoft.Exchange.WebServices.Data.ExchangeService Service)
        {
            try
            {
               
                // The progress bar and label belong to the UI thread. When called from a worker
                // thread, the update is marshalled through Invoke, which blocks until the UI
                // thread has run it.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                       
                        progressBar1.Style = ProgressBarStyle.Marquee;
                        label1.Text = "Collecting report data...";
                        }));
                }
                else
                {
                    progressBar1.Style = ProgressBarStyle.Marquee;
                    label1.Text = "Collecting report data...";
                }
                SearchFilter startDateFilter = null;

                SearchFilter endDateFilter = null;

                SearchFilter rangeFilter = null;

                string datatype = string.Empty;

                string Options = string.Empty;

                // This branch adds one summary entry per selected recipient, tagged with
                // ReportObjectType. Unlike the next branch, it removes nothing first and does not
                // check for duplicates.
                if (Valuestore.ReportId == "RespTimeSummary" || Valuestore.ReportName == "Response Time Summary for Mailbox")
                {
                    foreach (var key in Valuestore.RecipientCollection)
                    {
                        Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs { EmailAddress = key.Key, UserName = key.Value[0], ObjectType = ReportObjectType });                        
                    }
                    
                }
                else if (Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary")
                {
                    responsetimeusercount = 0;
                    // For distribution-group and shared-mailbox summaries, usercon is rebuilt from
                    // the current recipient selection. The other report names here reuse whatever
                    // usercon already holds.
                    if (Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary")
                    {
                        usercon.Clear();
                        foreach (var key in Valuestore.RecipientCollection)
                        {
                            MailboxReceipentCollection AccountReceipent = new MailboxReceipentCollection
                            {
                                lstEmailAddress = key.Key,
                                lstName = key.Value[0]
                            };
                            usercon.Add(AccountReceipent);
                        }

                    }
                    responsetimeusercount = 0;
                    // Entries from an earlier run of this object type are removed first, so
                    // repeated runs do not pile up entries. Entries of other object types are
                    // kept.
                    Valuestore.Userinboxconversationsummary.RemoveAll(x => x.ObjectType == ReportObjectType);
                    foreach (var userlist in usercon)
                    {
                        // Users are matched by e-mail address across all entries. A user listed
                        // twice in usercon, or already present under another object type, is
                        // skipped and not counted in responsetimeusercount.
                        if (!Valuestore.Userinboxconversationsummary.Any(cus => cus.EmailAddress == userlist.lstEmailAddress))
                        {
                            responsetimeusercount = responsetimeusercount + 1;

                            Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs { EmailAddress = userlist.lstEmailAddress, UserName = userlist.lstName, ObjectType = ReportObjectType });                           
                        }
                    }
                }
                // GetResponseTimeInputs fills the filters, data type and options through ref
                // parameters. Only rangeFilter, datatype and Options are passed on to
                // Getitemcollections.
                GetResponseTimeInputs(ref startDateFilter, ref endDateFilter, ref rangeFilter, ref datatype, ref Options);

                // Options must come back as a number in the Int16 range. An empty or non-numeric
                // value makes Convert.ToInt16 throw, so Getitemcollections is not called and the
                // catch logs the error.
                Getitemcollections(Service, rangeFilter, datatype, Convert.ToInt16(Options));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox", ex.Message);
            }
        }
    }
}
