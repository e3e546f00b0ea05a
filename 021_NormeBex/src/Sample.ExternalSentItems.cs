/*
 * Reads one mailbox's Sent Items folder through Exchange Web Services and records one row for each
 * recipient whose mail domain differs from the configured user's domain. It picks basic or OAuth
 * credentials, may switch to impersonating the target mailbox, and turns the Valuestore date
 * option into a search filter. Pages of results are loaded and expanded into a DataTable, with
 * constant columns filled by defaults. The same filter and table then go to CollectSubFolderItems,
 * and the finished table is written by SaveDatatableInSQLite under TableName, using the class's
 * shared sessionIndex and ModuleName.
 */
using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Net;
using System.Net.Security;
using System.Globalization;
using SPOnlineReporter;
using System.Data;
using NormeBex;
using System.Xml;
using System.Management.Automation;
using System.Net.Http.Headers;
using System.Net.Http;
using Pelvera.Office.Application.Logging;
namespace NormeBex
{
    public partial class Sample
    {
        public async System.Threading.Tasks.Task GetExternalSentItems(string UserName, string Password, string TableName, string EMailAddress, string ObjectPath)
        {
            // searches holds the single date comparisons and searchFilters holds the And groups
            // built from them; all groups are joined into one filter before paging starts.
            List<SearchFilter> searches = new List<SearchFilter>();
            List<SearchFilter> searchFilters = new List<SearchFilter>();
            Dictionary<string, string[]> SelectedDates = new Dictionary<string, string[]>();
            SearchFilter searchFilter = null;
            Folder inbox;
            // The timestamp is taken once here, so every row from this run, subfolders included,
            // shares the same CurrentDate default.
            object currentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            ExchangeMail mailExtractor = new ExchangeMail();
            ExchangeService service = new ExchangeService();
            // When UseMFA is off, the given user name and password authenticate directly. When it
            // is on, only a non-empty access token sets credentials; otherwise the failure is just
            // logged and the service continues with no credentials assigned.
            if (!MailSuite.Support.Valuestore.UseMFA)
            {
                service.Credentials = new WebCredentials(UserName, Password);
            }
            else
            {
                string accessToken = string.Empty;
                accessToken = await MailSuite.Support.Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                if (accessToken != null && accessToken != string.Empty)
                {
                    service.Credentials = new Microsoft.Exchange.WebServices.Data.OAuthCredentials(accessToken);
                }
                else
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems", "EWS");
                }
            }
            // Proxy, full tracing and a fixed Office 365 endpoint are set before any request; with
            // Url set explicitly and SCP lookup off, no endpoint discovery is done.
            service.WebProxy = CreateWebProxy(null);
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            service.EnableScpLookup = false;
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            // The extractor's fields are filled before GetInput and Connect are called on it, with
            // empty domain and server names.
            mailExtractor.Username = UserName;
            mailExtractor.Domainname = string.Empty;
            mailExtractor.password = Password;
            mailExtractor.Servername = string.Empty;
            mailExtractor.GetInput();
            mailExtractor.Connect(service);
            // With impersonation, requests act as EMailAddress, and the X-AnchorMailbox header is
            // removed before it is re-added so the header holds only this mailbox; any header
            // error is ignored.
            if (CheckImpersonation(service, EMailAddress))
            {
                service.ImpersonatedUserId =
                   new ImpersonatedUserId(ConnectingIdType.SmtpAddress, EMailAddress);
                try
                {
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", EMailAddress);
                }
                catch
                {
                }
            }
            else
            {
                // Without impersonation, only the signed-in account's own mailbox is searched;
                // another mailbox is skipped.
                service.ImpersonatedUserId = null;
                if (!string.Equals(EMailAddress, UserName, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            // Option names are compared in lower case. "on" covers one whole day of
            // DateTimeReceived: for a parsed value D at midnight, the range is D 00:00:00 through
            // D 23:59:59.
            if (MailSuite.Support.Valuestore.MailItemDateOption.ToLower() == "on")
            {
                DateTime from = DateTime.Parse(MailSuite.Support.Valuestore.MailItemDateValue, CultureInfo.InvariantCulture);
                DateTime till = from;
                till = till.AddHours(23);
                till = till.AddMinutes(59);
                till = till.AddSeconds(59);
                SearchFilter.IsGreaterThanOrEqualTo fromDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, from);
                SearchFilter.IsLessThanOrEqualTo toDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, till);
                searches.Add(fromDateFilter);
                searches.Add(toDateFilter);
                SearchFilter.SearchFilterCollection dateWithInRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searches);
                searchFilters.Add(dateWithInRangeFilter);
            }
            else if (MailSuite.Support.Valuestore.MailItemDateOption.ToLower() == "on or after")
            {
                // "on or after" uses the parsed date as is, which is midnight of that day; "on or
                // before" widens it to 23:59:59 of that day.
                searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.MailItemDateValue, CultureInfo.InvariantCulture));
                searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.MailItemDateValue, CultureInfo.InvariantCulture));
                searches.Add(searchFilter);
                SearchFilter.SearchFilterCollection searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searches);
                searchFilters.Add(searchFilterCollection);
            }
            else if (MailSuite.Support.Valuestore.MailItemDateOption.ToLower() == "on or before")
            {
                // The upper bound is the end of the given day, so mail received any time on that
                // day still matches.
                searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.MailItemDateValue, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(MailSuite.Support.Valuestore.MailItemDateValue, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                searches.Add(searchFilter);
                SearchFilter.SearchFilterCollection searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searches);
                searchFilters.Add(searchFilterCollection);
            }
            else if (MailSuite.Support.Valuestore.MailItemDateOption.ToLower() == "between")
            {
                // The value is split on "to" with empty pieces dropped; the first piece is the
                // start and the second the end, widened to 23:59:59. DateTime.Parse tolerates the
                // spaces left around each piece, and a value with fewer than two pieces throws
                // here.
                string[] dates = MailSuite.Support.Valuestore.MailItemDateValue.Split(new string[] { "to" }, System.StringSplitOptions.RemoveEmptyEntries);
                DateTime startDate = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                DateTime endDate = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                endDate = endDate.AddHours(23);
                endDate = endDate.AddMinutes(59);
                endDate = endDate.AddSeconds(59);
                SearchFilter.IsGreaterThanOrEqualTo fromDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, startDate);
                SearchFilter.IsLessThanOrEqualTo toDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, endDate);
                searches.Add(fromDateFilter);
                searches.Add(toDateFilter);
                SearchFilter.SearchFilterCollection dateWithInRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searches);
                searchFilters.Add(dateWithInRangeFilter);
            }
            else
            {
                // Any other option is mapped by GetDateRangeMap to start/end pairs, parsed with
                // the current culture, and filtered on DateTimeSent instead of DateTimeReceived.
                // searches is not cleared between entries, so each later group also contains every
                // earlier comparison. An empty map adds no filter, and the whole folder is read.
                SelectedDates = GetDateRangeMap(MailSuite.Support.Valuestore.MailItemDateOption);
                DateTime startDate = DateTime.Now;
                DateTime endDate = DateTime.Now;
                if (SelectedDates.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> entry in SelectedDates)
                    {
                        startDate = Convert.ToDateTime(entry.Key, CultureInfo.CurrentCulture);
                        endDate = Convert.ToDateTime(entry.Value[0], CultureInfo.CurrentCulture);
                        SearchFilter.IsGreaterThanOrEqualTo fromDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, startDate);
                        SearchFilter.IsLessThanOrEqualTo toDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, endDate);
                        searches.Add(fromDateFilter);
                        searches.Add(toDateFilter);
                        SearchFilter.SearchFilterCollection dateWithInRangeFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searches);
                        searchFilters.Add(dateWithInRangeFilter);
                    }
                }
            }
            // The bound folder's display name supplies the Folder Name default and, prefixed with
            // a backslash, the Folder Path default.
            inbox = Folder.Bind(service, WellKnownFolderName.SentItems);
            // Columns with defaults are filled automatically on each NewRow, so the loop sets only
            // the per-message columns; Item Size (KB) and SessionIndex are typed as int.
            DataTable dt = new DataTable();
            dt.Columns.Add("Object Path");
            dt.Columns["Object Path"].DefaultValue = ObjectPath;

            dt.Columns.Add("From");
            dt.Columns["From"].DefaultValue = EMailAddress;

            dt.Columns.Add("To");
            dt.Columns.Add("Subject");
            dt.Columns.Add("Folder Name");
            dt.Columns["Folder Name"].DefaultValue = inbox.DisplayName;

            dt.Columns.Add("Folder Path");
            dt.Columns["Folder Path"].DefaultValue = @"\" + inbox.DisplayName;

            dt.Columns.Add("Item Size (KB)");
            dt.Columns["Item Size (KB)"].DataType = typeof(int);
            dt.Columns.Add("Has Attachments");
            dt.Columns.Add("Item Created Date");
            dt.Columns.Add("Item Received Date");
            dt.Columns.Add("Item Sent Date");
            dt.Columns.Add("Item Last Modified Name");
            dt.Columns.Add("Item Last Modified Time");
            dt.Columns.Add("SessionIndex");
            dt.Columns["SessionIndex"].DataType = typeof(int);
            dt.Columns["SessionIndex"].DefaultValue = sessionIndex;
            dt.Columns.Add("CurrentDate");
            dt.Columns["CurrentDate"].DefaultValue = currentDate;
            FindItemsResults<Item> findResults = null;
            int offsetBasePoint = 0;  //Page index to start from
            int pageSize = 1000; //The number of items retrieved
            // The combined filter is built once, reused for every page, and handed to the
            // subfolder scan even when it holds no groups.
            SearchFilter searchFilterCollection1 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilters);
            do
            {
                // Each page asks for up to 1000 items starting at the current offset.
                ItemView view = new ItemView(pageSize, offsetBasePoint);
                PropertySet properties = new PropertySet(BasePropertySet.FirstClassProperties);
                view.PropertySet = properties;
                // With no date groups, the unfiltered overload is used so the whole folder is
                // listed.
                if (searchFilters.Count > 0)
                {
                    findResults =  service.FindItems(inbox.Id.UniqueId, searchFilterCollection1, view);
                }
                else
                {
                    findResults = service.FindItems(inbox.Id.UniqueId, view);
                }
                if (findResults.TotalCount > 0)
                {
                    foreach (Microsoft.Exchange.WebServices.Data.Item item in findResults.Items)
                    {
                        try
                        {
                            // Load fetches sender, all three recipient lists and LastModifiedTime
                            // for each message in a separate request. A non-message item makes the
                            // cast yield null, so Load throws, and the item is logged by the outer
                            // catch and skipped.
                            EmailMessage message = item as EmailMessage;
                            message.Load(new PropertySet(BasePropertySet.FirstClassProperties, EmailMessageSchema.From, EmailMessageSchema.ToRecipients, EmailMessageSchema.CcRecipients, EmailMessageSchema.BccRecipients, ItemSchema.LastModifiedTime));
                            List<Microsoft.Exchange.WebServices.Data.EmailAddress> listofrecipients = new List<EmailAddress>();
                            // To, Cc and Bcc recipients are merged into one list; if enumerating
                            // any list fails, the error is logged and the recipients gathered so
                            // far are still processed. An address appearing in several lists
                            // produces one row per occurrence.
                            try
                            {
                                foreach (EmailAddress recipient in message.ToRecipients)
                                {
                                    try
                                    {
                                        listofrecipients.Add(recipient);
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems - Diag - To", ex.Message);
                                    }
                                }
                                foreach (EmailAddress recipient in message.CcRecipients)
                                {
                                    try
                                    {
                                        listofrecipients.Add(recipient);
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems - Diag - Cc", ex.Message);
                                    }
                                }
                                foreach (EmailAddress recipient in message.BccRecipients)
                                {
                                    try
                                    {
                                        listofrecipients.Add(recipient);
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems - Diag - Bcc", ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems", ex.Message);
                            }
                            foreach (Microsoft.Exchange.WebServices.Data.EmailAddress sentToEMailAddress in listofrecipients)
                            {
                                try
                                {
                                    // Each external recipient gets its own row, so one message
                                    // sent to three outside addresses yields three rows.
                                    DataRow row = dt.NewRow();
                                    if (!string.IsNullOrEmpty(sentToEMailAddress.Address))
                                    {
                                        row["To"] = sentToEMailAddress.Address;
                                    }
                                    bool addItem = false;
                                    string sentToDomainName = row["To"].ToString().Split('@')[1].Trim();
                                    string UserDomainName = MailSuite.Support.Valuestore.UserName.Split('@')[1].Trim();
                                    if (sentToDomainName.ToLower() != UserDomainName.ToLower())
                                    {
                                        addItem = true;
                                    }

                                    if (addItem)
                                    {
                                        try
                                        {
                                            // Single quotes are doubled in the stored subject; if
                                            // reading or replacing the subject fails, the column
                                            // is left unset.
                                            row["Subject"] = message.Subject.Replace("'", "''");
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        try
                                        {
                                            // A LastModifiedTime that cannot be read or formatted
                                            // is stored as an empty string.
                                            row["Item Last Modified Time"] = message.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss");
                                        }
                                        catch (Exception)
                                        {
                                            row["Item Last Modified Time"] = string.Empty;
                                        }
                                        row["Has Attachments"] = message.HasAttachments.ToString();
                                        // message.Size is stored as returned, without conversion.
                                        row["Item Size (KB)"] = message.Size;
                                        // These custom formats take no culture argument, so the
                                        // current culture supplies the date and time separators.
                                        row["Item Created Date"] = message.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss");
                                        row["Item Received Date"] = message.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss");
                                        row["Item Sent Date"] = message.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss");
                                        row["Item Last Modified Name"] = message.LastModifiedName;
                                        dt.Rows.Add(row);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalSentItems", ex.Message);
                        }
                    }
                }
                // The offset advances one page at a time; for 2500 matching items, requests start
                // at 0, 1000 and 2000, and MoreAvailable ends the loop after the third.
                offsetBasePoint += pageSize;
            }
            while (findResults.MoreAvailable == true);

            // Subfolders are searched with the same filter and append their rows to this table
            // through the ref parameter.
            if (inbox.ChildFolderCount != 0)
            {
                CollectSubFolderItems(inbox, service, TableName, ObjectPath, searchFilterCollection1, ref dt);
            }
            // The table is saved once, after subfolder rows have been added, so a single save
            // covers the folder tree.
            SaveDatatableInSQLite(dt, TableName);
        }

    }
}
