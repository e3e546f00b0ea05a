/*
 * Builds an Exchange Web Services search filter for one resource mailbox folder from the report
 * settings in MailSuite.Support.Valuestore, fetches every matching item page by page, and hands
 * the items to GetResourcemailboxTopUsers. Date settings become AND-grouped ranges in listDate or
 * single bounds in list. Subject, body, size, attachment and recipient settings are added only
 * when the report category is neither ResMBReports nor lstResourceMailbox and the report id is not
 * Top10UsersResMB. The non-empty lists are joined into one filter whose operator comes from
 * dataCollection.selectedFilterSettings, and the whole folder is listed when no condition was
 * built. The class fields TotalSizePercentage and TotalCountPercentage are reset to zero before
 * the items are passed on with the class's connection objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : System.Windows.Forms.Form
    {
        /// <summary>
        /// folderName is the folder that is searched. Mailbox.Key, Mailbox.Value[0], srcFolderPath,
        /// DtRmTopUsers and Attendee_checkList are passed through to GetResourcemailboxTopUsers
        /// once the items are gathered.
        /// </summary>
        public void ResourceMailboxTopUsers(KeyValuePair<string, string[]> Mailbox, ExchangeService Service, Folder folderName, ExchangeMail mailExtractor, string ObjectEMailAddress, WellKnownFolderName wellKnownFolderName, string srcFolderPath, DataTable DtRmTopUsers, List<ListEmailandDispName> Attendee_checkList)
        {
            // Scratch slot for single conditions; it is set back to null in the size, attachment
            // and recipient blocks so that a branch which builds nothing adds nothing to list.
            SearchFilter searchFilter = null;
            string strSubjectOps = string.Empty;
            // This "AND" string is the only argument given to selectedFilterSettings, so all three
            // join points below use the same operator.
            strSubjectOps = "AND";

            // Gathers the items from every page of FindItems results before any totals are taken.
            List<Item> Items = new List<Item>();
            FindItemsResults<Item> findResults = null;
            // Holds single conditions such as one-sided date bounds, "all of" and "none of" words,
            // sizes, the attachment flag and recipients, all joined by the selected operator.
            List<SearchFilter> list = new List<SearchFilter>();

            // String extended property with tag 3098, used as the field that "from" recipient
            // conditions are matched against.
            ExtendedPropertyDefinition sentRepresentingEmailDefinition = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);
            // Holds date ranges and the size range, each as an AND group of a lower and an upper
            // bound.
            List<SearchFilter> listDate = new List<SearchFilter>();
            // Holds the "any of these words" conditions, which are joined with OR so that one
            // match is enough.
            List<SearchFilter> listSubject = new List<SearchFilter>();
            // Scratch list for building the AND groups; it is never cleared in this method, so
            // each group built from it also holds every bound added to it earlier in the same
            // call.
            List<SearchFilter> listBody = new List<SearchFilter>();
            // Receives the OR group, the list group and the listDate group, each only when it is
            // non-empty.
            List<SearchFilter> listEmailAddress = new List<SearchFilter>();
            Dictionary<string, string[]> DictRequir = new Dictionary<string, string[]>();
            SearchFilter searchfilterdate;
            SearchFilter searchfiltercontains;
            SearchFilter searchfilternew;
            // The range keyword is compared in lower case, so "Anytime" also adds no date
            // condition at all.
            if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "anytime")
            {
                listDate = new List<SearchFilter>();
            }			
            else
			{
				 if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "on")
				 {
					   // Parsed with the invariant culture; a value that cannot be parsed makes
					   // DateTime.Parse throw a FormatException, which this method does not catch.
					   DateTime dt = DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
					   // Widens the single day to 23:59:59: a midnight value covers the whole day.
					   // Since the value is not cut to its date here, a value carrying a time
					   // starts the window at that time and ends it 23:59:59 later.
					   DateTime endDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
					   // Categories other than lstResourceMailbox filter on the received time;
					   // lstResourceMailbox compares the property returned by
					   // GetPR_CONVERSATION_TOPIC for RoomEventSelectedDate instead.
					   if (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
					   {
						   SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dt);
						   SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, endDate);
						   listBody.Add(ORSD);
						   listBody.Add(ORED);
						   SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
						   listDate.Add(ORDT);
					   }
					   else
					   {
						   // Both bounds use the same property from GetPR_CONVERSATION_TOPIC, so
						   // the AND group keeps that property within the day.
						   SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), dt);
						   SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), endDate);
						   listBody.Add(ORSD);
						   listBody.Add(ORED);
						   SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
						   listDate.Add(ORDT);
					   }
				 }
				 else if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
				 {
					   if (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
					   {
						   // A one-sided bound is added to list on its own, not to listDate as an
						   // AND group.
						   searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture));
						   list.Add(searchFilter);
					   }
					   else
					   {
						   searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture));
						   list.Add(searchFilter);
					   }

				 }
				 else if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
				 {
					   if (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
					   {
						   // The upper bound is the parsed instant itself and is not widened to
						   // the end of the day, so for a midnight value anything later that day
						   // is left out.
						   searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture));
						   list.Add(searchFilter);
					   }				
					  else 	if ((MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" || MailSuite.Support.Valuestore.ReportId == "Top10UsersResMB"))
					  {
						   searchFilter = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture));
						   list.Add(searchFilter);
					   }
					  else 
					  {
						   searchFilter = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), DateTime.Parse(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture));
						   list.Add(searchFilter);
					   }
				 }
				 else if (MailSuite.Support.Valuestore.strAnalyticsDateRange.ToLower() == "between")
				 {
					   // Both defaults are overwritten by whichever branch below runs.
					   DateTime BetweenDateFrom = DateTime.Today; DateTime BetweenDateTo = DateTime.Today;
					   // This branch runs unless the category is ResMBReports and the report id is
					   // Top10UsersResMB together; that pair reads its own from and to values
					   // instead.
					   if (!(MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" && MailSuite.Support.Valuestore.ReportId == "Top10UsersResMB"))
					   {					
							// A value of the form "A to B" is split on the text "to" into A and B.
							// Each part is parsed with the invariant culture, and a value without
							// "to" leaves only one part, so reading index 1 throws.
							string[] strBetwdateRng = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
							BetweenDateFrom = DateTime.Parse(strBetwdateRng[0], System.Globalization.CultureInfo.InvariantCulture);
							BetweenDateTo = DateTime.Parse(strBetwdateRng[1], System.Globalization.CultureInfo.InvariantCulture);
							// The end is widened by 23 hours 59 minutes and then 59 seconds, so a
							// midnight end date covers that whole day.
							DateTime datenew = BetweenDateTo.AddHours(23).AddMinutes(59);
							BetweenDateTo = datenew.AddSeconds(59);
							if (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
							{
								SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, BetweenDateFrom);
								SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, BetweenDateTo);
								listBody.Add(ORSD);
								listBody.Add(ORED);
								SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
								listDate.Add(ORDT);
							}
							else
							{
								SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), BetweenDateFrom);
								SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), BetweenDateTo);
								listBody.Add(ORSD);
								listBody.Add(ORED);
								SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
								listDate.Add(ORDT);
							}
					   }				
					   else
					   {
							// resMbFromDate and resmbtoDate are used here instead of
							// strAnalyticsDateValue. The filter is always on the received time,
							// whatever the category.
							BetweenDateFrom = Convert.ToDateTime(MailSuite.Support.Valuestore.resMbFromDate);
							// The start is cut to midnight and the end widened to 23:59:59, so the
							// whole end date is included.
							BetweenDateFrom = BetweenDateFrom.Date;
							BetweenDateTo = Convert.ToDateTime(MailSuite.Support.Valuestore.resmbtoDate);
							BetweenDateTo = BetweenDateTo.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
							SearchFilter ORSD1 = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, BetweenDateFrom);
							SearchFilter ORED1 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, BetweenDateTo);
							listBody.Add(ORSD1);
							listBody.Add(ORED1);
							SearchFilter ORDT1 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
							listDate.Add(ORDT1);
						}					
				 }
				 else
				 {
					   // For any other range keyword, GetRequiredDate supplies the ranges: each
					   // entry's key is a start date and Value[0] its end date. An empty
					   // dictionary adds no date condition.
					   DictRequir = AnalyticsDataCollection.GetRequiredDate(MailSuite.Support.Valuestore.strAnalyticsDateRange);
					   DateTime dtStDate = DateTime.Now;
					   DateTime dtEdDate = DateTime.Now;
					   if (DictRequir.Count > 0)
					   {
						   foreach (KeyValuePair<string, string[]> dates in DictRequir)
						   {
							   // Unlike the invariant-culture parses above, these strings are read
							   // with the current culture, so they must match the format of the
							   // machine's regional settings.
							   dtStDate = Convert.ToDateTime(dates.Key, System.Globalization.CultureInfo.CurrentCulture);
							   dtEdDate = Convert.ToDateTime(dates.Value[0], System.Globalization.CultureInfo.CurrentCulture);
							if (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox")
							{
								// This branch filters on the sent time, while the fixed-date
								// branches use the received time.
								SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtStDate);
								SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtEdDate);
								listBody.Add(ORSD);
								listBody.Add(ORED);
								SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
								listDate.Add(ORDT);
							}
							else
							{
								SearchFilter ORSD = new SearchFilter.IsGreaterThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), dtStDate);
								SearchFilter ORED = new SearchFilter.IsLessThanOrEqualTo(GetPR_CONVERSATION_TOPIC(MailSuite.Support.Valuestore.RoomEventSelectedDate), dtEdDate);
								listBody.Add(ORSD);
								listBody.Add(ORED);
								SearchFilter ORDT = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
								listDate.Add(ORDT);
							}
						   }
					   }
				 }
			}
			// Keyword, size, attachment and recipient conditions apply only outside the resource
			// mailbox reports; for those reports, only date conditions are built.
			if (!(MailSuite.Support.Valuestore.ReportCategory == "ResMBReports" || MailSuite.Support.Valuestore.ReportId == "Top10UsersResMB") && (MailSuite.Support.Valuestore.ReportCategory != "lstResourceMailbox"))
            {
                foreach (var subject in MailSuite.Support.Valuestore.lstAnalyticsSubject)
                {
                    if (!string.IsNullOrEmpty(subject))
                    {
                        // Each entry has the form "condition: value". An entry without a colon
                        // makes the index 1 read throw, and any text after a second colon is
                        // dropped. Both parts are lower-cased.
                        string[] contCondition = subject.Split(':');
                        string contCond = contCondition[0].Trim().ToLower();
                        string contValue = contCondition[1].Trim().ToLower(); char[] arr = new char[] { ';', ',' };

                        // Contains is used, so the condition label may carry extra wording around
                        // these phrases.
                        if (contCond.ToLower().Contains("any of these words"))
                        {
                            // A value of "budget; plan,review" splits on ';' and ',' into the
                            // three words budget, plan and review, and empty pieces are dropped.
                            List<string> lstContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // Goes into listSubject, so a subject containing any one of the
                                // words matches.
                                listSubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss));
                            }
                        }
                        else if (contCond.ToLower().Contains("all of these words"))
                        {
                            List<string> lstAllWrdsContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstAllWrdsContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // Goes into list, so every word must appear in the subject when
                                // the selected operator is AND.
                                list.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss));
                            }
                        }
                        else if (contCond.ToLower().Contains("the exact phrase"))
                        {
                            // The whole value is used as one phrase, not split into words, and is
                            // compared without regard to case.
                            list.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, contValue, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase));
                        }
                        else if (contCond.ToLower().Contains("none of these words"))
                        {
                            List<string> lstNotContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstNotContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // Each word is wrapped in Not, so a subject containing any listed
                                // word is excluded.
                                list.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss)));
                            }
                        }
                    }
                }
                // Body keyword entries use the same "condition: value" format and the same
                // separators as the subject entries above.
                foreach (var phrs in MailSuite.Support.Valuestore.lstAnalyticsBodykeyword)
                {
                    if (!string.IsNullOrEmpty(phrs))
                    {
                        string[] contCondition = phrs.Split(':');
                        string contCond = contCondition[0].Trim().ToLower();
                        string contValue = contCondition[1].Trim().ToLower(); char[] arr = new char[] { ';', ',' };

                        if (contCond.ToLower().Contains("any of these words"))
                        {
                            List<string> lstContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // Two filters per word go into the OR group, so the word may
                                // appear in either the body or the subject.
                                listSubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, EachWrdphrss));
                                listSubject.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss));
                            }
                        }
                        else if (contCond.ToLower().Contains("all of these words"))
                        {
                            List<string> lstAllWrdsContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstAllWrdsContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // For "all of these words", each word is required in the body or
                                // the subject, as its own OR group inside the AND group.
                                list.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, EachWrdphrss), new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss)));
                            }
                        }
                        else if (contCond.ToLower().Contains("the exact phrase"))
                        {
                            // Matches the phrase when it appears in either the body or the
                            // subject, as one OR group inside list.
                            list.Add(new SearchFilter.SearchFilterCollection(LogicalOperator.Or, new SearchFilter.ContainsSubstring(ItemSchema.Body, contValue, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase), new SearchFilter.ContainsSubstring(ItemSchema.Subject, contValue, ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase)));
                        }
                        else if (contCond.ToLower().Contains("none of these words"))
                        {
                            List<string> lstNotContnaddresses = contValue.Trim().Split(arr, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

                            foreach (var eachcont in lstNotContnaddresses)
                            {
                                string EachWrdphrss = eachcont.Trim();
                                // Both the body and the subject get a Not filter, so the word must
                                // appear in neither.
                                list.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Body, EachWrdphrss)));
                                list.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, EachWrdphrss)));
                            }
                        }
                    }
                }
                // The size setting has the form "condition: number unit", for example "greater
                // than: 5 MB".
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.strAnalyticsSize))
                {
                    string[] contCondition = MailSuite.Support.Valuestore.strAnalyticsSize.Split(':');
                    string contCond = contCondition[0].Trim().ToLower();
                    string contValue = contCondition[1].Trim();
                    int TypeSize = 0; int TypeSizeNew = 0;
                    if (contCond != "between")
                    {
                        searchFilter = null;

                        // For "greater than: 5 MB", the value splits on the space into "5" and
                        // "MB", which gives 5 × 1048576 = 5242880 bytes.
                        string[] SpltSize = contValue.Trim().Split(' ');
                        string SizeCC = SpltSize[0].Trim();
                        string strType = SpltSize[1].Trim();
                        // Any unit other than KB, compared case-insensitively, is counted as MB.
                        if (strType.ToUpper() == "KB")
                            TypeSize = 1024;
                        else
                            TypeSize = 1048576;

                        // "equals (approximately)" still builds an exact IsEqualTo on the byte
                        // count. The product is an int, so sizes must stay below 2048 MB to fit.
                        if (contCond == "equals (approximately)")
                            searchFilter = new SearchFilter.IsEqualTo(ItemSchema.Size, int.Parse(SizeCC) * TypeSize);
                        else if (contCond == "greater than")
                            searchFilter = new SearchFilter.IsGreaterThan(ItemSchema.Size, int.Parse(SizeCC) * TypeSize);
                        else if (contCond == "greater than or equal to")
                            searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(SizeCC) * TypeSize);
                        else if (contCond == "less than")
                            searchFilter = new SearchFilter.IsLessThan(ItemSchema.Size, int.Parse(SizeCC) * TypeSize);
                        else if (contCond == "less than or equal to")
                            searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(SizeCC) * TypeSize);

                        // An unrecognised condition leaves searchFilter null, and no size
                        // condition is added.
                        if (searchFilter != null)
                        {
                            list.Add(searchFilter);
                        }
                    }
                    else if (contCond == "between")
                    {
                        // "1 MB to 10 MB" splits on "to" into "1 MB " and " 10 MB", giving 1048576
                        // and 10485760 bytes. Each side carries its own unit.
                        string[] strbetweensize = contValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        string[] SpltSize1 = strbetweensize[0].Trim().Split(' ');
                        string SizeCC1 = SpltSize1[0].Trim();
                        string strType1 = SpltSize1[1].Trim();
                        if (strType1.ToUpper() == "KB")
                            TypeSize = 1024;
                        else
                            TypeSize = 1048576;
                        string[] SpltSize2 = strbetweensize[1].Trim().Split(' ');
                        string SizeCC2 = SpltSize2[0].Trim();
                        string strType2 = SpltSize2[1].Trim();
                        if (strType2.ToUpper() == "KB")
                            TypeSizeNew = 1024;
                        else
                            TypeSizeNew = 1048576;
                        SearchFilter searchsizefilterFrom = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.Size, int.Parse(SizeCC1) * TypeSize);
                        SearchFilter searchsizefilterTo = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.Size, int.Parse(SizeCC2) * TypeSizeNew);
                        // The size range becomes an AND group in listDate, built from the same
                        // listBody that the date ranges use.
                        listBody.Add(searchsizefilterFrom);
                        listBody.Add(searchsizefilterTo);
                        SearchFilter searchfilterchildbetweensize = new SearchFilter.SearchFilterCollection(LogicalOperator.And, listBody);
                        listDate.Add(searchfilterchildbetweensize);
                    }
                }
                // With count at 0 and status at true, this block always adds a filter requiring
                // HasAttachments to be true.
                if (MailSuite.Support.Valuestore.ReportCategory == "lstMailAttachmentReports")
                {

                    bool status = true;
                    int count = 0;
                    searchFilter = null;
                    if (count != 0)
                    {
                        searchFilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, false);
                    }
                    else if (status)
                    {
                        searchFilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true);
                    }
                    if (searchFilter != null)
                    {
                        list.Add(searchFilter);
                    }

                }
                // Recipient conditions come from User_Control.ReportDisplay, one filter per row
                // with a known type and condition.
                if (User_Control.ReportDisplay.lstRecipientsCollDetails.Count > 0)
                {
                    foreach (RecipientsName re in User_Control.ReportDisplay.lstRecipientsCollDetails)
                    {
                        string RecipientType = re.RecipientType;
                        string Conditions = re.Condition;
                        string Namesemail = re.RecipientName;
                        searchFilter = null;

                        // status stays false, so "contains" and "equals" both build a plain
                        // substring match; "equals" is not an exact comparison. Only "!" builds a
                        // Not.
                        bool status = false;
                        // RecipientType and the word conditions are compared in lower case. "To"
                        // matches on DisplayTo and "cc" on DisplayCc.
                        if (RecipientType.ToLower() == "to")
                        {
                            if (Conditions.ToLower() == "contains")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, Namesemail); ;
                            }
                            else if (Conditions.ToLower() == "=" || Conditions.ToLower() == "equals")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, Namesemail); ;
                            }
                            else if (Conditions == "!")
                                searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, Namesemail));

                        }
                        else if (RecipientType.ToLower() == "cc")
                        {
                            if (Conditions.ToLower() == "contains")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, Namesemail); ;
                            }
                            else if (Conditions.ToLower() == "=" || Conditions.ToLower() == "equals")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, Namesemail); ;
                            }
                            else if (Conditions == "!")
                                searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.DisplayCc, Namesemail));

                        }
                        else if (RecipientType.ToLower() == "from")
                        {
                            // "from" rows are matched against the extended property defined at the
                            // top of this method.
                            if (Conditions.ToLower() == "contains")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(sentRepresentingEmailDefinition, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(sentRepresentingEmailDefinition, Namesemail); ;
                            }
                            else if (Conditions.ToLower() == "=" || Conditions.ToLower() == "equals")
                            {
                                if (status)
                                    searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(sentRepresentingEmailDefinition, Namesemail));
                                else
                                    searchFilter = new SearchFilter.ContainsSubstring(sentRepresentingEmailDefinition, Namesemail);
                            }
                            else if (Conditions == "!")
                                searchFilter = new SearchFilter.Not(new SearchFilter.ContainsSubstring(sentRepresentingEmailDefinition, Namesemail));

                        }
                        // Rows with an unknown type or condition leave searchFilter null and add
                        // nothing.
                        if (searchFilter != null)
                        {
                            list.Add(searchFilter);
                        }
                    }
                }
            }
            // Joins the "any of" words with OR; an empty collection is built here but is only used
            // if listSubject has entries.
            searchfilternew = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, listSubject);

            // Despite the names, searchfilterdate wraps list (the single conditions) and
            // searchfiltercontains wraps listDate (the range groups).
            searchfilterdate = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strSubjectOps), list);
            searchfiltercontains = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strSubjectOps), listDate);
            // Empty groups are left out of listEmailAddress, so an empty collection never reaches
            // the final filter.
            if (listSubject.Count > 0)
            {
                listEmailAddress.Add(searchfilternew);
            }

            if (list.Count > 0)
                listEmailAddress.Add(searchfilterdate);
            if (listDate.Count > 0)
                listEmailAddress.Add(searchfiltercontains);
            // With at least one condition, the combined filter is used; otherwise the else branch
            // lists the folder unfiltered.
            if ((list.Count > 0 || listSubject.Count > 0 || listDate.Count > 0))
            {
                int offset = 0;
                int pageSize = 100;
                bool more = true;

                // Top-level filter joining the non-empty groups with the same selected operator.
                SearchFilter searchFil = new SearchFilter.SearchFilterCollection(dataCollection.selectedFilterSettings(strSubjectOps), listEmailAddress);
                try
                {
                    while (more)
                    {
                        // Pages of 100: for a folder with 250 matches, offsets 0, 100 and 200 are
                        // read, and the third page returns 50 items with MoreAvailable false.
                        ItemView iv = new ItemView(pageSize, offset);
                        findResults = folderName.FindItems(searchFil, iv);
                        Items.AddRange(findResults.Items);

                        if (!findResults.MoreAvailable) more = false;
                        if (more) offset += pageSize;
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged under ModuleName and ends paging. Items gathered from
                    // earlier pages are kept and still processed below.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateItems", e.Message);
                }
            }
            else
            {
                int offset = 0;
                int pageSize = 100;
                try
                {
                    bool more = true;
                    while (more)
                    {
                        ItemView iv = new ItemView(pageSize, offset);
                        // No filter is given here, so every item in the folder is read, in the
                        // same pages of 100.
                        findResults = folderName.FindItems(iv);
                        Items.AddRange(findResults.Items);
                        if (!findResults.MoreAvailable) more = false;
                        if (more) offset += pageSize;

                    }
                }
                catch (Exception e)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateitems", e.Message);
                }
            }
            if (string.IsNullOrEmpty(srcFolderPath))
            {
                // When no path is given, the folder's display name with a leading backslash is
                // used, so "Calendar" becomes "\Calendar".
                srcFolderPath = string.Format(@"\{0}", folderName.DisplayName);
            }              
            double AfterMigrate = 0;
            // These shared class fields are reset before GetResourcemailboxTopUsers runs, so
            // totals from an earlier mailbox do not carry over.
            TotalSizePercentage = 0;
            TotalCountPercentage = 0;
            {
                if (Items.Count > 0)
                {
                    foreach (var item in Items)
                    {
                        // Adds each item's size in bytes divided by 1024, so AfterMigrate is the
                        // total in KB: items of 2048 and 512 bytes give 2.5.
                        AfterMigrate = AfterMigrate + (double.Parse(item.Size.ToString()) / 1024);
                    }
                }
                // Passes the gathered items with the mailbox key, Mailbox.Value[0], the folder
                // path and display name, and the class's connection, oledbconn and sqliteconn
                // objects.
                GetResourcemailboxTopUsers(Items, Service, Mailbox.Value[0], Mailbox.Key, srcFolderPath, folderName.DisplayName, connection, oledbconn, sqliteconn, DtRmTopUsers, Attendee_checkList);
            }
        }
    }
}
