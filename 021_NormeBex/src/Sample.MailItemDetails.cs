/*
 * Reads mail items from chosen folders of one Exchange mailbox through EWS and writes one database
 * row per item, or per attachment, into a report table. GetMailItemDetails builds a received-date
 * filter from Valuestore.MailItemDateOption and adds report-specific conditions, then resolves
 * each requested folder with ConnectExchService and expands it to subfolders. It pages through
 * each folder's matching items, loads each item, and formats the sender and recipient addresses.
 * BuildInsertQuery produces a positional INSERT with one placeholder per value, and
 * ExecuteInsertQuery binds every value as a string on either a SQL Server or a SQLite connection,
 * chosen by DBType.
 */
using System;
using System.Threading.Tasks;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Net.Http;
using System.Linq;
using System.Web;
using MailSuite.Support;
using Microsoft.Graph;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Text;
using static MailSuite.Support.Common;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http.Headers;
using System.Data.SQLite;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Writes rows for the mailbox EMailAddress into TableName, stamping each row with
        /// ObjectPath, Timestamp, sessionIndex and the run time. Errors on a folder, an item or a
        /// row are logged and skipped, so one bad item never stops the rest of the mailbox. Search
        /// filters are built once before the folder loop and reused unchanged for every folder.
        /// </summary>
        public async System.Threading.Tasks.Task GetMailItemDetails(string UserName, string Password, string TableName, string Name, string ObjectPath, string EMailAddress, string ReportId, SqlConnection Connection, Dictionary<short, string[]> dicProxy, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp)
        {
            // Nothing in this method assigns this filter, so the check before it is added to the
            // combined list never adds it.
            SearchFilter sDefaultSearchFilter = null;
            int TotItemsCount = 0;
            object objRes = null;
            // The run time is taken once here, so every row written in this call carries the same
            // value. If ConvertValueToDbType throws, objRes stays null, and Convert.ToString turns
            // that into an empty string when it is bound.
            try
            {
                DateTime dtFinal = DateTime.Now;
                objRes = ConvertValueToDbType(dtFinal.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            }
            catch { }
            Dictionary<string, string[]> dtDictionary = new Dictionary<string, string[]>();
            // Two filter groups are kept: searchFilterCollection holds AND-ed from/to ranges, and
            // sfcCollection5 holds single conditions. Later, each non-empty group becomes one
            // entry of searchFilterCollection1.
            List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
            List<SearchFilter> sfcCollection3 = new List<SearchFilter>();
            List<SearchFilter> sfcCollection5 = new List<SearchFilter>();
            SearchFilter searchFilter = null;
            Collection<Microsoft.Exchange.WebServices.Data.Folder> lstFolders = new Collection<Microsoft.Exchange.WebServices.Data.Folder>();

            // The option is compared in lower case, so "Anytime" and "anytime" both leave the date
            // filters empty and match items of any age.
            if (Valuestore.MailItemDateOption.ToLower() == "anytime")
            {
                searchFilterCollection = new List<SearchFilter>();
            }

            else if (Valuestore.MailItemDateOption.ToLower() == "on")
            {
                DateTime dtOn = DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture);
                // Adding 23h 59m 59s to a date parsed at midnight closes the range at the last
                // second of that day. A parsed value of 00:00:00 gives a range of 00:00:00 to
                // 23:59:59 on the same day.
                DateTime dtMaxOn = dtOn.AddHours(23.00);
                dtMaxOn = dtMaxOn.AddMinutes(59.00);
                DateTime dtMaxTime = dtMaxOn.AddSeconds(59.00);
                SearchFilter dtGreaterThanCondition = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtOn);
                SearchFilter dtLessThanCondition = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtMaxTime);
                sfcCollection3.Add(dtGreaterThanCondition);
                sfcCollection3.Add(dtLessThanCondition);
                SearchFilter dtGreatLessCondition = new SearchFilter.SearchFilterCollection(LogicalOperator.And, sfcCollection3);
                searchFilterCollection.Add(dtGreatLessCondition);
            }

            else if (Valuestore.MailItemDateOption.ToLower() == "on or after")
            {
                // Only a lower bound on DateTimeReceived is set. The parsed value is used as-is,
                // so a midnight value includes the whole starting day.
                searchFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture));
                sfcCollection5.Add(searchFilter);
            }

            else if (Valuestore.MailItemDateOption.ToLower() == "on or before")
            {
                // The upper bound is pushed to 23:59:59 of the given day, so items received at any
                // time on that day still match.
                searchFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                sfcCollection5.Add(searchFilter);
            }

            else if (Valuestore.MailItemDateOption.ToLower() == "between")
            {
                // The value is expected as "<from> to <to>". Splitting on "to" gives parts with
                // the spaces around them left in place, which DateTime.Parse accepts. Fewer than
                // two parts throws an IndexOutOfRangeException here.
                string[] dtFrmTo = Valuestore.MailItemDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                DateTime dtFrom = DateTime.Parse(dtFrmTo[0], CultureInfo.InvariantCulture);
                // Like the "on" case, the end date is widened to 23:59:59 so that the last day is
                // fully included.
                DateTime dtTo = DateTime.Parse(dtFrmTo[1], CultureInfo.InvariantCulture);
                DateTime dtMaxOn = dtTo.AddHours(23.00);
                dtMaxOn = dtMaxOn.AddMinutes(59.00);
                dtTo = dtMaxOn.AddSeconds(59.00);
                SearchFilter dtGreaterThanCondition = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, dtFrom);
                SearchFilter dtLessThanCondition = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, dtTo);
                sfcCollection3.Add(dtGreaterThanCondition);
                sfcCollection3.Add(dtLessThanCondition);
                SearchFilter dtGreatLessCondition = new SearchFilter.SearchFilterCollection(LogicalOperator.And, sfcCollection3);
                searchFilterCollection.Add(dtGreatLessCondition);
            }

            else
            {
                // Any other option is treated as a named period resolved by GetRequiredDate. Each
                // dictionary entry gives a start as its key and an end in Value[0].
                dtDictionary = Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(Valuestore.MailItemDateOption);
                DateTime dtFrom = DateTime.Now;
                DateTime dtTo = DateTime.Now;
                if (dtDictionary.Count > 0)
                {
                    foreach (var d in dtDictionary)
                    {
                        // These strings are parsed with the current culture, unlike the invariant
                        // parsing in the branches above.
                        dtFrom = Convert.ToDateTime(d.Key, CultureInfo.CurrentCulture);
                        dtTo = Convert.ToDateTime(d.Value[0], CultureInfo.CurrentCulture);
                        // This branch filters on DateTimeSent, while every other date branch
                        // filters on DateTimeReceived.
                        SearchFilter dtGreaterThanCondition = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, dtFrom);
                        SearchFilter dtLessThanCondition = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, dtTo);
                        sfcCollection3.Add(dtGreaterThanCondition);
                        sfcCollection3.Add(dtLessThanCondition);
                        // The same sfcCollection3 list is passed to every range built in this
                        // loop, so each new range holds the conditions from all earlier entries
                        // too.
                        SearchFilter dtGreatLessCondition = new SearchFilter.SearchFilterCollection(LogicalOperator.And, sfcCollection3);
                        searchFilterCollection.Add(dtGreatLessCondition);
                    }
                }
            }

            // Report MI13 keeps only items that have attachments, and this is applied on the
            // server through the search filter.
            if (ReportId == "MI13")
            {
                searchFilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true);
                sfcCollection5.Add(searchFilter);
            }

            // prop_def2 is requested on every folder and is read back later as the folder path.
            // propDefinition is added to every item page's property set.
            ExtendedPropertyDefinition prop_def2 = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
            ExtendedPropertyDefinition propDefinition = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);
            PropertySet k = new PropertySet(BasePropertySet.FirstClassProperties);
            k.Add(prop_def2);
            // int.MaxValue asks for all subfolders in one FindFolders call, with no paging.
            FolderView view = new FolderView(int.MaxValue);
            // When the folder list holds the "messagefoldersrecursive" marker, FindFolders returns
            // the whole subtree. Otherwise it returns only the direct children.
            if (Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive"))
            {
                view.Traversal = FolderTraversal.Deep;
            }
            view.PropertySet = k;
            List<SearchFilter> searchFilterCollection1 = new List<SearchFilter>();
            // Both AND groups are built unconditionally, but each one is added to the final list
            // only if its source list has entries. This keeps an empty collection out of the
            // server query.
            SearchFilter searchFilterCollection2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, sfcCollection5);
            SearchFilter searchFilterCollection4 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection);
            if (sDefaultSearchFilter != null)
            {
                searchFilterCollection1.Add(sDefaultSearchFilter);
            }
            if (sfcCollection5.Count > 0)
            {
                searchFilterCollection1.Add(searchFilterCollection2);
            }
            if (searchFilterCollection.Count > 0)
            {
                searchFilterCollection1.Add(searchFilterCollection4);
            }
            // These lower-cased display names are the built-in folders left out when "custom" is
            // chosen, so only folders the user created are reported.
            List<string> lstUserDefinedFolder = new List<string>();
            Microsoft.Exchange.WebServices.Data.Folder targetfolder = null;
            lstUserDefinedFolder.AddRange(new string[] { "inbox", "drafts", "sent items", "deleted items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });
            // Each entry is a folder key from the settings, and lstFolders is cleared on every
            // pass so that folders from one key are never processed again under the next key.
            foreach (string folders in Valuestore.lstAnalyticsMailboxFolder)
            {
                lstFolders.Clear();
                // The recursion marker only switches the traversal mode and has no folder of its
                // own, so it is skipped here.
                if (folders != "messagefoldersrecursive")
                {
                    if (folders == "inbox")
                    {
                        targetfolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.Inbox);

                    }
                    else if (folders == "sentitems")
                    {
                        targetfolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.SentItems);

                    }
                    else if (folders == "deleteditems")
                    {
                        targetfolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.DeletedItems);

                    }
                    else if (folders == "custom")
                    {
                        // "custom" starts from the mailbox root folders. The name check below then
                        // drops the built-in folders found beneath it.
                        targetfolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.Root_Folders);
                    }

                    // A key that matches none of the four names leaves targetfolder as it was
                    // after the previous pass.
                    if (targetfolder != null)
                    {
                        // The start folder is always reported along with its subfolders, including
                        // the root when "custom" is used.
                        lstFolders.Add(targetfolder);
                        foreach (Microsoft.Exchange.WebServices.Data.Folder myFolder in targetfolder.FindFolders(view))
                        {
                            try
                            {
                                // For "custom", a subfolder is kept only if its lower-cased
                                // display name is not in the built-in list. For every other key,
                                // all subfolders are kept.
                                if (folders != "custom" || (folders == "custom" && !lstUserDefinedFolder.Contains(myFolder.DisplayName.ToLower())))
                                {
                                    lstFolders.Add(myFolder);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error such as a null DisplayName drops just that subfolder
                                // and is logged.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getmailitemdetails", ex.Message);
                            }
                        }


                        foreach (Microsoft.Exchange.WebServices.Data.Folder myFolder in lstFolders)
                        {
                            try
                            {
                                string mailfoldername = myFolder.DisplayName;
                                object FolderPath = null;
                                // If the folder has no value for prop_def2, FolderPath stays null.
                                // The cast then yields null, and the fallback below applies.
                                myFolder.TryGetProperty(prop_def2, out FolderPath);
                                string myFolderPath = (string)FolderPath;
                                if (string.IsNullOrEmpty(myFolderPath))
                                {
                                    // The fallback path is the display name after a backslash. A
                                    // folder named "Projects" gives "\Projects".
                                    myFolderPath = string.Format("\\{0}", myFolder.DisplayName);
                                }
                                // Every condition from both groups is AND-ed, so an item must pass
                                // the date range, the single conditions and the MI13 attachment
                                // check together.
                                SearchFilter searchFilterCollection3 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, searchFilterCollection1);
                                // Items are fetched 1000 at a time. For 2500 matches the offsets
                                // are 0, 1000 and 2000, and the loop ends after the third page
                                // because MoreAvailable is then false.
                                int pageSize = 1000;
                                int offset = 0;
                                FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> findResults = null;
                                do
                                {
                                    ItemView view1 = new ItemView(pageSize, offset);

                                    PropertySet p = new PropertySet(BasePropertySet.FirstClassProperties);
                                    p.Add(propDefinition);
                                    view1.PropertySet = p;

                                    // With no filters at all, the unfiltered FindItems overload is
                                    // used instead of an empty AND collection.
                                    if (searchFilterCollection1.Count > 0)
                                    {
                                        findResults = myFolder.FindItems(searchFilterCollection3, view1);
                                    }
                                    else
                                    {
                                        findResults = myFolder.FindItems(view1);
                                    }

                                    // TotalCount is the number of matching items in the folder,
                                    // not in the page, and it is written unchanged on every row
                                    // from that folder.
                                    TotItemsCount = findResults.TotalCount;


                                    foreach (Microsoft.Exchange.WebServices.Data.Item currItem in findResults)
                                    {
                                        try
                                        {
                                            // Load makes a server call for each item to fill the
                                            // properties used below. An item that fails to load is
                                            // logged and skipped by the catch at the end of this
                                            // block.
                                            currItem.Load();
                                            string lastModifiedTime = null;
                                            // If LastModifiedTime cannot be read, the row stores
                                            // an empty string instead of failing.
                                            try
                                            {
                                                lastModifiedTime = currItem.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss");
                                            }
                                            catch (Exception)
                                            {
                                                lastModifiedTime = string.Empty;
                                            }

                                            // Items that are not EmailMessage objects throw an
                                            // InvalidCastException here, so they are logged as
                                            // enumeration errors and no row is written for them.
                                            EmailMessage currEMailMsg = (EmailMessage)currItem;

                                            // These display-name values are the fallback if
                                            // building the address lists below fails.
                                            string tmpFrom = currEMailMsg.From.Name;

                                            string tmpDisplayTo = currItem.DisplayTo;

                                            string tmpDisplayCC = currItem.DisplayCc;

                                            try
                                            {
                                                if (currEMailMsg != null)
                                                {
                                                    StringBuilder sbuilder = new StringBuilder();
                                                    // The sender column ends up holding the SMTP
                                                    // address, while the separate From.Name value in the
                                                    // row keeps the display name.
                                                    sbuilder.Append(string.Format("{0}", currEMailMsg.From.Address));
                                                    tmpFrom = sbuilder.ToString();



                                                    StringBuilder sbuilderTo = new StringBuilder();

                                                    // Each address gets a comma and a newline after it.
                                                    // Trimming the final newline and then the final
                                                    // comma turns "A,\nB,\n" into "A,\nB". The trims
                                                    // must run in this order, because the newline sits
                                                    // after the comma.
                                                    foreach (Microsoft.Exchange.WebServices.Data.EmailAddress emailTo in currEMailMsg.ToRecipients)
                                                    {
                                                        sbuilderTo.Append(string.Format("{0},\n", emailTo.Address));
                                                    }
                                                    tmpDisplayTo = sbuilderTo.ToString().TrimEnd('\n');
                                                    tmpDisplayTo = tmpDisplayTo.ToString().TrimEnd(',');


                                                    StringBuilder sbuilderCc = new StringBuilder();

                                                    foreach (Microsoft.Exchange.WebServices.Data.EmailAddress emailCc in currEMailMsg.CcRecipients)
                                                    {
                                                        sbuilderCc.Append(string.Format("{0},\n", emailCc.Address));
                                                    }
                                                    tmpDisplayCC = sbuilderCc.ToString().TrimEnd('\n');
                                                    tmpDisplayCC = tmpDisplayCC.ToString().TrimEnd(',');

                                                }



                                            }
                                            catch (Exception ex1)
                                            {

                                                // A failure here keeps whatever values were already
                                                // set, so a row may hold display names in the
                                                // address columns.
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getmailitemdetails - fromtocc", ex1.Message);

                                            }

                                            // Report MI12 lists every item. An item with
                                            // attachments gives one row per attachment, and an
                                            // item without gives a single row with an empty
                                            // attachment name and size 0.
                                            if (ReportId == "MI12")
                                            {

                                                if (currItem.HasAttachments)
                                                {
                                                    foreach (Microsoft.Exchange.WebServices.Data.Attachment itemAttachment in currItem.Attachments)
                                                    {
                                                        string query = string.Empty;
                                                        try
                                                        {
                                                            // Both sizes go through ConvertBytesToKilobytes
                                                            // before storage. The item size is repeated on each
                                                            // attachment row of the same item.
                                                            float fAttachmentSize = ConvertBytesToKilobytes(itemAttachment.Size);
                                                            float fCurrenmailItemSize = ConvertBytesToKilobytes(currItem.Size);

                                                            // The order of these 25 values must match the column
                                                            // order of TableName, since the INSERT names no
                                                            // columns. Both the raw DisplayTo/DisplayCc text and
                                                            // the built address lists are stored.
                                                            object[] values = new object[] { ObjectPath, EMailAddress, mailfoldername, myFolderPath, TotItemsCount,
                                                                currEMailMsg.From.Name, tmpFrom, currItem.DisplayTo, tmpDisplayTo, currItem.DisplayCc, tmpDisplayCC,
                                                                currItem.Subject, fCurrenmailItemSize, currItem.HasAttachments.ToString(), itemAttachment.Name, fAttachmentSize, currEMailMsg.IsRead.ToString(),
                                                                currItem.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"),
                                                                currItem.LastModifiedName, lastModifiedTime, Timestamp, sessionIndex, objRes };
                                                            // With 25 values the query ends in
                                                            // VALUES(@p0,...,@p24).
                                                            query = BuildInsertQuery(TableName, values.Length);
                                                            ExecuteInsertQuery(DBType, Connection, sqliteConn, query, values);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // The query text is logged with the error so that a
                                                            // failed row can be matched to its statement.
                                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Query : " + query + " : " + ex.Message);
                                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Inserting : " + EMailAddress + " : " + ex.Message);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    string query = string.Empty;
                                                    try
                                                    {
                                                        float fCurrenmailItemSize = ConvertBytesToKilobytes(currItem.Size);

                                                        // The same 25-column layout is used, with empty
                                                        // string and 0 in the attachment name and size
                                                        // positions.
                                                        object[] values = new object[] { ObjectPath, EMailAddress, mailfoldername, myFolderPath, TotItemsCount,
                                                            currEMailMsg.From.Name, tmpFrom, currItem.DisplayTo, tmpDisplayTo, currItem.DisplayCc, tmpDisplayCC,
                                                            currItem.Subject, fCurrenmailItemSize, currItem.HasAttachments.ToString(), string.Empty, 0, currEMailMsg.IsRead.ToString(),
                                                            currItem.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"),
                                                            currItem.LastModifiedName, lastModifiedTime, Timestamp, sessionIndex, objRes };
                                                        query = BuildInsertQuery(TableName, values.Length);
                                                        ExecuteInsertQuery(DBType, Connection, sqliteConn, query, values);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Query : " + query + " : " + ex.Message);
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Inserting : " + EMailAddress + " : " + ex.Message);

                                                    }
                                                }
                                            }
                                            else if (currItem.HasAttachments)
                                            {
                                                // Reports other than MI12 write rows only for items
                                                // that have attachments, one row per attachment that
                                                // passes the name conditions.
                                                foreach (Microsoft.Exchange.WebServices.Data.Attachment itemAttachment in currItem.Attachments)
                                                {
                                                    string query = string.Empty;
                                                    bool attachmentMatches = false;
                                                    try
                                                    {
                                                        // Every rule is checked, and any one match is
                                                        // enough. Conditions other than "equals" and
                                                        // "contains" never match. Both sides are
                                                        // lower-cased, so "Report.PDF" equals "report.pdf".
                                                        foreach (var attachmentitemdetail in Valuestore.lstAttachmentfileDetails)
                                                        {
                                                            switch (attachmentitemdetail.AtchCondition.ToLower())
                                                            {
                                                                case "equals":
                                                                    if (itemAttachment.Name.ToLower() == attachmentitemdetail.AtchFileName.ToLower())
                                                                    {
                                                                        attachmentMatches = true;
                                                                    }
                                                                    break;
                                                                case "contains":
                                                                    if (itemAttachment.Name.ToLower().Contains(attachmentitemdetail.AtchFileName.ToLower()))
                                                                    {
                                                                        attachmentMatches = true;
                                                                    }
                                                                    break;
                                                            }
                                                        }
                                                        // An empty rule list means no name filtering, so
                                                        // every attachment is written.
                                                        if (Valuestore.lstAttachmentfileDetails.Count == 0)
                                                        {
                                                            attachmentMatches = true;
                                                        }

                                                        // Attachments that fail every rule are skipped
                                                        // without a row or a log entry.
                                                        if (attachmentMatches)
                                                        {
                                                            float fAttachmentSize = ConvertBytesToKilobytes(itemAttachment.Size);
                                                            float fCurrenmailItemSize = ConvertBytesToKilobytes(currItem.Size);

                                                            object[] values = new object[] { ObjectPath, EMailAddress, mailfoldername, myFolderPath, TotItemsCount,
                                                                currEMailMsg.From.Name, tmpFrom, currItem.DisplayTo, tmpDisplayTo, currItem.DisplayCc, tmpDisplayCC,
                                                                currItem.Subject, fCurrenmailItemSize, currItem.HasAttachments.ToString(), itemAttachment.Name, fAttachmentSize, currEMailMsg.IsRead.ToString(),
                                                                currItem.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"), currItem.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"),
                                                                currItem.LastModifiedName, lastModifiedTime, Timestamp, sessionIndex, objRes };
                                                            query = BuildInsertQuery(TableName, values.Length);
                                                            ExecuteInsertQuery(DBType, Connection, sqliteConn, query, values);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Query : " + query + " : " + ex.Message);
                                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Inserting : " + EMailAddress + " : " + ex.Message);

                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Errors from Load, the cast or the attachment
                                            // collection land here, ending work on that item only.
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Item Enumeration " + ex.Message);
                                        }

                                    }
                                    // The next page starts right after this one. The loop relies
                                    // on MoreAvailable to stop.
                                    offset += pageSize;
                                } while (findResults.MoreAvailable);
                            }
                            catch (Exception ex)
                            {
                                // A failure in paging or a FindItems call abandons the rest of
                                // that folder, and processing moves on to the next folder in
                                // lstFolders.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemDetails", "Inserting : " + EMailAddress + " : " + ex.Message);
                            }
                        }

                    }
                }
            }

        }

        private string BuildInsertQuery(string TableName, int valueCount)
        {
            StringBuilder sbQuery = new StringBuilder("INSERT INTO " + TableName + " VALUES(");
            for (int i = 0; i < valueCount; i++)
            {
                // The first placeholder has no leading comma. A valueCount of 3 gives "INSERT INTO
                // T VALUES(@p0,@p1,@p2)", and a valueCount of 0 gives "VALUES()".
                sbQuery.Append(i == 0 ? "@p0" : ",@p" + i);
            }
            sbQuery.Append(")");
            return sbQuery.ToString();
        }

        private void ExecuteInsertQuery(short DBType, SqlConnection Connection, SQLiteConnection sqliteConn, string query, object[] values)
        {
            // Only the SQL Server value of DBType selects the SqlConnection. Every other DBType
            // value goes to the SQLite branch.
            if (DBType == (short)MailSuite.Support.DBType.SQLServer)
            {
                SqlCommand cmd = new SqlCommand()
                {
                    CommandText = query,
                    Connection = Connection
                };
                for (int i = 0; i < values.Length; i++)
                {
                    // Every value is bound as a string. Numbers and dates rely on the database to
                    // convert them, and a null value becomes an empty string.
                    cmd.Parameters.AddWithValue("@p" + i, Convert.ToString(values[i]));
                }
                cmd.ExecuteNonQuery();
            }
            else
            {
                // This branch uses sqliteConn with the same placeholder names and string binding
                // as the SQL Server branch.
                SQLiteCommand cmd = new SQLiteCommand()
                {
                    CommandText = query,
                    Connection = sqliteConn
                };
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, Convert.ToString(values[i]));
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
