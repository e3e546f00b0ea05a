/*
 * Collects Inbox mail that involves addresses outside the signed-in user's domain and stores it as
 * one table. GetExternalInboxItems connects to Exchange Online with either a user name and
 * password or an OAuth token. It builds a received-date filter from the options held in Valuestore
 * and pages through the Inbox, adding rows for unresolvable senders from another domain. It then
 * passes the same filter and table to CollectSubFolderItems, which adds one row per matching To
 * recipient for every folder below the Inbox. The finished table is saved once, under TableName,
 * after both passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace NormeBex
{
    public partial class Sample
    {
        #region Methods
        /// <summary>
        /// Async only because the OAuth token may be awaited; every Exchange call after that is
        /// synchronous. The method returns without saving anything when impersonation is not
        /// allowed and EMailAddress is not the signed-in account.
        /// </summary>
        public async System.Threading.Tasks.Task GetExternalInboxItems(String UserName, String Password, String TableName, String EMailAddress, string ObjectPath)
        {
            SearchFilter sfSearchFilter;
            List<SearchFilter> searchFilterRecv = new List<SearchFilter>();
            List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
            // Filled only by the fallback date branch; maps each range start to an array whose
            // first entry is the range end.
            Dictionary<string, string[]> dicFiles = new Dictionary<string, string[]>();
            DateTime datetoserach = DateTime.Now;
            // Taken once per run, so every row saved from this call shares the same CurrentDate
            // value through the column default set below.
            object currentdate = ConvertValueToDbType(datetoserach.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            ExchangeMailExtractor.ExchangeMail mailExtractor = new ExchangeMailExtractor.ExchangeMail();
            ExchangeService service = new ExchangeService();
            // Assigning this process-wide callback changes certificate checks for all later HTTPS
            // connections in the process, not only for this service.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificateEWS);

            if (!Valuestore.UseMFA)
            {
                service.Credentials = new WebCredentials(UserName, Password);
            }
            else
            {
                string Access_token = string.Empty;
                // When no token comes back, the failure is only logged and the method goes on with
                // no credentials set on the service.
                Access_token = await Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                if (Access_token != null && Access_token != string.Empty)
                {
                    service.Credentials = new OAuthCredentials(Access_token);
                }
                else
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalInboxItems", "EWS");

                }
            }

            service.WebProxy = CreateWebProxy(null);

            // Full tracing of every EWS request and response stays on for the whole run.
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            service.EnableScpLookup = false;
            // The endpoint is fixed and SCP lookup is off, so no autodiscover takes place.
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

            // The extractor gets the same account with empty domain and server names and is
            // connected to the configured service before any search runs.
            mailExtractor.Username = UserName;
            mailExtractor.Domainname = String.Empty;
            mailExtractor.password = Password;
            mailExtractor.Servername = String.Empty;
            mailExtractor.GetInput();
            mailExtractor.Connect(service);

            // Impersonation applies only when CheckImpersonation allows it. Otherwise only the
            // signed-in account's own mailbox is searched; another mailbox is skipped.
            if (CheckImpersonation(service, EMailAddress))
            {
                // The X-AnchorMailbox header is removed first so repeated calls never leave two
                // values; any error from the header collection is ignored.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, EMailAddress);//To start impersonation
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
                service.ImpersonatedUserId = null;
                if (!string.Equals(EMailAddress, UserName, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            //To collect the search filters that are to be applied on the search, which is configured in the form
            if (Valuestore.MailItemDateOption.ToLower() == "on")
            {
                // "on" covers the whole day: a value parsed as midnight of day D gives the range D
                // 00:00:00 to D 23:59:59 inclusive.
                DateTime dtSearchOnDate = DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture);
                datetoserach = dtSearchOnDate.AddHours(23);
                datetoserach = datetoserach.AddMinutes(59);
                DateTime dtSearchMaxDate = datetoserach.AddSeconds(59);

                SearchFilter OnMinDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtSearchOnDate);
                SearchFilter OnMaxDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtSearchMaxDate);
                searchFilterRecv.Add(OnMinDateFilter);
                searchFilterRecv.Add(OnMaxDateFilter);
                SearchFilter sfOrderDateSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterRecv);
                searchFilterCollection.Add(sfOrderDateSearchFilter);

            }
            else if (Valuestore.MailItemDateOption.ToLower() == "on or after")
            {
                // "on or after" starts at the parsed value itself, which is midnight when the
                // value holds only a date.
                sfSearchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture));
                sfSearchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture));
                searchFilterRecv.Add(sfSearchFilter);
                SearchFilter sfOrderDateSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterRecv);
                searchFilterCollection.Add(sfOrderDateSearchFilter);

            }
            else if (Valuestore.MailItemDateOption.ToLower() == "on or before")
            {
                // "on or before" moves the bound to 23:59:59 of the given day so that mail
                // received late on that day is included.
                sfSearchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                sfSearchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                searchFilterRecv.Add(sfSearchFilter);
                SearchFilter sfOrderDateSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterRecv);
                searchFilterCollection.Add(sfOrderDateSearchFilter);

            }
            else if (Valuestore.MailItemDateOption.ToLower() == "between")
            {
                // The value is expected as "A to B"; splitting on "to" and dropping empty parts
                // leaves A in the first slot and B in the second, and parsing accepts the leftover
                // spaces. B is moved to 23:59:59 of its day, as in "on".
                string[] strval = Valuestore.MailItemDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                DateTime dtMinDate = DateTime.Parse(strval[0], CultureInfo.InvariantCulture);
                DateTime dtMaxDate = DateTime.Parse(strval[1], CultureInfo.InvariantCulture);
                datetoserach = dtMaxDate.AddHours(23);
                datetoserach = datetoserach.AddMinutes(59);
                dtMaxDate = datetoserach.AddSeconds(59);
                SearchFilter MinDateFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtMinDate);
                SearchFilter MaxDateFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtMaxDate);
                searchFilterRecv.Add(MinDateFilter);
                searchFilterRecv.Add(MaxDateFilter);
                SearchFilter sfOrderDateSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterRecv);
                searchFilterCollection.Add(sfOrderDateSearchFilter);
            }
            else
            {
                // Any other option is turned into ranges by GetDateRangeMap; unlike the branches
                // above, these filters test DateTimeSent and parse with the current culture.
                dicFiles = GetDateRangeMap(Valuestore.MailItemDateOption);

                DateTime datesend = DateTime.Now;
                DateTime datereceived = DateTime.Now;

                if (dicFiles.Count > 0)
                {
                    foreach (var item in dicFiles)
                    {
                        datesend = Convert.ToDateTime(item.Key, CultureInfo.CurrentCulture);
                        datereceived = Convert.ToDateTime(item.Value[0], CultureInfo.CurrentCulture);

                        SearchFilter sendFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, datesend);
                        SearchFilter receiveFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, datereceived);
                        searchFilterRecv.Add(sendFilter);
                        searchFilterRecv.Add(receiveFilter);
                        SearchFilter searchFilterDate = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterRecv);
                        searchFilterCollection.Add(searchFilterDate);

                    }
                }
            }
            //To bind the mailbox folder and to get the child folders inside it
            Folder f = Folder.Bind(service, WellKnownFolderName.Inbox);
            // Columns with defaults are filled automatically by NewRow, so Object Path, To, the
            // Inbox folder name and path, SessionIndex and CurrentDate need no per-item code.
            // Subfolder rows overwrite the folder columns and, when present, the To column.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Object Path");
            dataTable.Columns["Object Path"].DefaultValue = ObjectPath;
            dataTable.Columns.Add("From");
            dataTable.Columns.Add("To");
            dataTable.Columns["To"].DefaultValue = EMailAddress;
            dataTable.Columns.Add("Subject");
            dataTable.Columns.Add("Folder Name");
            dataTable.Columns["Folder Name"].DefaultValue = f.DisplayName;
            dataTable.Columns.Add("Folder Path");
            dataTable.Columns["Folder Path"].DefaultValue = "\\" + f.DisplayName;
            dataTable.Columns.Add("Item Size (KB)");
            // The type can still be changed here because the table has no rows yet.
            dataTable.Columns["Item Size (KB)"].DataType = typeof(int);
            dataTable.Columns.Add("Has Attachments");
            dataTable.Columns.Add("Item Created Date");
            dataTable.Columns.Add("Item Received Date");
            dataTable.Columns.Add("Item Sent Date");
            dataTable.Columns.Add("Item Last Modified Name");
            dataTable.Columns.Add("Item Last Modified Time");
            dataTable.Columns.Add("SessionIndex");
            dataTable.Columns["SessionIndex"].DataType = typeof(int);
            dataTable.Columns["SessionIndex"].DefaultValue = sessionIndex;
            dataTable.Columns.Add("CurrentDate");
            dataTable.Columns["CurrentDate"].DefaultValue = currentdate;
            // Records the session of this report so that other code can find it through
            // Valuestore.
            Valuestore.MailItemReportSessionIndex = sessionIndex;
            FindItemsResults<Item> findResults = null;
            int offset = 0;
            // Paging walks offsets 0, 1000, 2000 and so on until Exchange reports no further
            // items.
            int pageSize = 1000;

            // Built once from all date filters joined with And; the same object is reused for
            // every Inbox page and for the subfolders.
            SearchFilter.SearchFilterCollection RecvSearchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection);
            do
            {
                ItemView view = new ItemView(pageSize, offset);
                view.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties);

                // With no date filter the Inbox is searched unfiltered.
                if (searchFilterCollection.Count > 0)
                {

                    findResults = service.FindItems(f.Id, RecvSearchFilter, view);
                }
                else
                {
                    findResults = service.FindItems(f.Id, view);
                }
                if (findResults.Count() == 0)
                {
                    // Set whenever any page comes back empty; nothing in this method resets it.
                    emptypanelgrid = true;

                }
                if (findResults.TotalCount > 0)
                {
                    foreach (var item in findResults.Items)
                    {
                        try
                        {

                            // Items that are not messages give null here, so the next line throws
                            // and the handler below logs and skips them.
                            EmailMessage emailMessage = item as EmailMessage;
                            var dr = dataTable.NewRow();
                            // Both branches store the trimmed From address, because the first one
                            // runs only when that address equals Sender.
                            if (emailMessage.Sender.Address.Trim() == emailMessage.From.Address.Trim())
                            {
                                dr["From"] = emailMessage.Sender.Address.Trim();
                            }
                            else
                            {
                                dr["From"] = emailMessage.From.Address.Trim();
                            }
                            bool blinvalid = false;
                            string senderaddress = (emailMessage.Sender.Address.Split('@')[1]).Trim();
                            string useraddress = (Valuestore.UserName.Split('@')[1]).Trim();
                            if (senderaddress.ToLower() != useraddress.ToLower())
                            {
                                blinvalid = true;
                            }

                            // The non-short-circuit & calls ResolveName for every message, even
                            // from the user's own domain; a row is added only when the name does
                            // not resolve and the domains differ.
                            if (service.ResolveName(dr["From"].ToString()).Count == 0 & blinvalid)
                            {
                                if (blinvalid)
                                    try
                                    {
                                        dr["Item Last Modified Time"] = emailMessage.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss");
                                    }
                                    catch (Exception ex)
                                    {
                                        dr["Item Last Modified Time"] = string.Empty;

                                    }
                                dr["Has Attachments"] = emailMessage.HasAttachments.ToString();
                                if (emailMessage.Subject != null)
                                    dr["Subject"] = emailMessage.Subject.Replace("'", "''");
                                dr["Item Size (KB)"] = emailMessage.Size;
                                // The "/" in this format uses the current culture's date
                                // separator, and the subfolder code parses this text back with
                                // that same culture.
                                dr["Item Created Date"] = emailMessage.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss");
                                dr["Item Received Date"] = emailMessage.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss");
                                dr["Item Sent Date"] = emailMessage.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss");
                                dr["Item Last Modified Name"] = emailMessage.LastModifiedName;
                                dataTable.Rows.Add(dr);
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExternalInboxItems", ex.Message);


                        }
                    }
                }
                offset += pageSize;
            } while (findResults.MoreAvailable);

            // The table goes by reference so that subfolder rows are added to the same table
            // before the single save.
            if (f.ChildFolderCount != 0)
            {
                CollectSubFolderItems(f, service, TableName, ObjectPath, RecvSearchFilter, ref dataTable);
            }
            SaveDatatableInSQLite(dataTable, TableName);
        }
        /// <summary>
        /// Walks every folder below the Inbox and adds one row per To recipient for messages that
        /// pass the shared filter, an address test and a second, local date check. Its errors are
        /// logged per recipient so that one bad address does not stop the walk.
        /// </summary>
        private void CollectSubFolderItems(Microsoft.Exchange.WebServices.Data.Folder inboxFolder, ExchangeService service, String TableName, string objectPath, SearchFilter RecvSearchFilter, ref DataTable dataTable)
        {
            ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
            PropertySet properyInfo = new PropertySet(BasePropertySet.FirstClassProperties);

            properyInfo.Add(PR_FOLDER_PATH);
            // Deep traversal with an Int32.MaxValue page returns all nested folders, not only
            // direct children, in one request.
            FolderView view = new FolderView(Int32.MaxValue);
            view.PropertySet = properyInfo;
            view.Traversal = FolderTraversal.Deep;
            FindFoldersResults findResults = inboxFolder.FindFolders(view);
            foreach (Folder folder in findResults)
            {
                FindItemsResults<Item> findResults1 = null;
                int offset = 0;
                int pageSize = 1000;

                do
                {
                    ItemView view1 = new ItemView(pageSize, offset);
                    view1.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties);

                    // Unlike the Inbox pass, the filter is always sent here, even when it holds no
                    // date conditions.
                    findResults1 = service.FindItems(folder.Id, RecvSearchFilter, view1);
                    if (findResults1.TotalCount > 0)
                    {
                        foreach (var item in findResults1.Items)
                        {
                            EmailMessage emailMessages = item as EmailMessage;
                            if (emailMessages == null)
                                continue;
                            // One extra request per message loads the sender, recipients and
                            // modification time before its rows are built.
                            emailMessages.Load(new PropertySet(BasePropertySet.FirstClassProperties, EmailMessageSchema.From, EmailMessageSchema.ToRecipients, ItemSchema.LastModifiedTime));
                            // A message with three To recipients can produce up to three rows; a
                            // message with none produces none.
                            foreach (EmailAddress attendee in emailMessages.ToRecipients)
                            {
                                try
                                {
                                    DataRow dr = dataTable.NewRow();
                                    // An empty address leaves To at its default, the mailbox
                                    // address given to GetExternalInboxItems.
                                    if (!string.IsNullOrEmpty(attendee.Address))
                                    {
                                        dr["To"] = attendee.Address;
                                    }
                                    dr["Folder Name"] = folder.DisplayName;
                                    dr["Folder Path"] = "\\" + folder.DisplayName;

                                    bool blinvalid = false;
                                    // Despite the name, this is the recipient's domain, taken
                                    // after the first '@'; a value without '@' throws and is
                                    // logged below.
                                    string senderaddress = dr["To"].ToString().Split('@')[1].Trim();
                                    string useraddress = (Valuestore.UserName.Split('@')[1]).Trim();
                                    if (senderaddress.ToLower() != useraddress.ToLower())
                                    {
                                        blinvalid = true;
                                    }

                                    // A recipient is kept when its domain differs from the user's,
                                    // ignoring case, or when its address contains "ext" anywhere,
                                    // ignoring case.
                                    if (blinvalid || dr["To"].ToString().ToLower().Contains("ext"))
                                    {
                                        try
                                        {
                                            // A null subject throws inside this try and the row
                                            // keeps an empty Subject.
                                            dr["Subject"] = emailMessages.Subject.Replace("'", "''");
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                        try
                                        {
                                            dr["Item Last Modified Time"] = emailMessages.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss");
                                        }
                                        catch (Exception ex)
                                        {
                                            dr["Item Last Modified Time"] = string.Empty;

                                        }
                                        dr["Has Attachments"] = emailMessages.HasAttachments.ToString();
                                        dr["Item Size (KB)"] = emailMessages.Size;
                                        dr["Item Created Date"] = emailMessages.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss");
                                        dr["Item Received Date"] = emailMessages.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss");
                                        dr["Item Sent Date"] = emailMessages.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss");
                                        dr["Item Last Modified Name"] = emailMessages.LastModifiedName;
                                        bool blinsert = true;
                                        // This check runs on the formatted received date and is
                                        // case-sensitive, so only option text that contains
                                        // "Anytime" exactly skips it.
                                        if (!Valuestore.MailItemDateOption.Contains("Anytime"))
                                        {
                                            // The date is read back from the MM/dd/yyyy text written
                                            // above, using the same format and culture.
                                            DateTime rcvddate = DateTime.ParseExact(dr["Item Received Date"].ToString(), "MM/dd/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
                                            // Options without "or" take their range from GetDates,
                                            // read as "from & to" text split on '&'. Example: "X &
                                            // Y" gives fromdate X and todate Y, both ends
                                            // inclusive.
                                            if (!Valuestore.MailItemDateOption.Contains("or"))
                                            {
                                                string calcdates = GetDates();
                                                DateTime fromdate = Convert.ToDateTime(calcdates.Split('&')[0].Trim());
                                                DateTime todate = Convert.ToDateTime(calcdates.Split('&')[1].Trim());

                                                blinsert = rcvddate >= fromdate && rcvddate <= todate ? true : false;
                                            }
                                            else if (Valuestore.MailItemDateOption.Contains("after"))
                                            {
                                                // "on or after" compares with
                                                // Valuestore.MailItemFromDate, not with the text
                                                // value parsed in GetExternalInboxItems.
                                                blinsert = rcvddate >= Valuestore.MailItemFromDate ? true : false;
                                            }
                                            else if (Valuestore.MailItemDateOption.Contains("before"))
                                            {
                                                // "on or before" moves MailItemFromDate to 23:59:59
                                                // of its day, so the whole day counts.
                                                blinsert = rcvddate <= Valuestore.MailItemFromDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59) ? true : false;
                                            }

                                        }
                                        if (blinsert)
                                        {
                                            dataTable.Rows.Add(dr);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logged under "GetSubFolders"; only this recipient's row is
                                    // lost and the loop goes on.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSubFolders", ex.Message);

                                }
                            }
                        }
                    }
                    // Each folder pages from offset 0 on its own, 1000 items at a time, until no
                    // more are available.
                    offset += pageSize;
                } while (findResults1.MoreAvailable);
            }
        }
        #endregion Methods
    }
}
