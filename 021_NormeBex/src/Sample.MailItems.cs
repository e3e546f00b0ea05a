/*
 * Reads mail items from an Exchange mailbox through the EWS managed API and writes one report row
 * per item into a SQL Server, OleDb or SQLite table. GetMailItems first turns the shared
 * Valuestore date option into search filters and adds a read-state or importance filter chosen by
 * ReportId. It then obtains root folders through ConnectExchService and pages through items 1000
 * at a time, first in any fixed roots and then in every folder below the last root it obtained.
 * Each row is an 18-value array handed to AddInsertParameters, which builds a positional INSERT
 * with one parameter per value. A failure on a single item, or on a single folder in the deep
 * walk, is logged and skipped, so the run continues past it.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Writes report rows for one mailbox. ReportId picks the item filter and the root folders:
        /// MI1/MI2 filter by read state, MI4/MI5 by high or low importance; MI3, DMI3 and MI6 also
        /// scan their own fixed roots before the deep folder walk. DBType 1 writes to SQL Server, 0
        /// to OleDb, any other value to SQLite.
        /// </summary>
        public async System.Threading.Tasks.Task GetMailItems(string UserName, string Password, string TableName, string Name, string ObjectPath, string EMailAddress, string ReportId, SqlConnection Connection, Dictionary<short, string[]> dicProxy, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp)
        {
            string _conversationIndexed = null;
            // Fixed roots for MI3, DMI3 and MI6 are collected here, and each one gets its own
            // paged item pass. For other reports the list stays empty.
            Collection<Folder> collFolders = new Collection<Folder>();
            // Holds the root returned by the last ConnectExchService call. The deep folder walk
            // starts from it, and a null here means no rows are written at all.
            Folder collFolder;
            // Overwritten with each page's server-side total and written into every row of that
            // folder, so it is the folder's matching-item count, not a running sum across folders.
            int TotalCount = 0;
            // Taken once per call, so every row from this call carries the same value. If the
            // conversion throws, the empty catch leaves it null, and AddInsertParameters then
            // stores it as an empty string.
            object strTimeStamp = null;
            try
            {
                Sample objCommon = this;
                DateTime DateTimeNow = DateTime.Now;
                // The moment is formatted with the invariant culture, so ConvertValueToDbType
                // always gets a month/day/year layout whatever the machine's regional settings
                // are.
                strTimeStamp = objCommon.ConvertValueToDbType(DateTimeNow.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            }
            catch (Exception geterr_time)
            {
            }
            // Filled only in the final else branch, for named ranges.
            Dictionary<string, string[]> required_date = new Dictionary<string, string[]>();
            // lstdatefilter holds the conditions for "on", "between" and named ranges, and
            // lstgettextfilter holds the single bound for "on or after" and "on or before". Both
            // are later ANDed with the read filter, so the split only decides which wrapper
            // collection a condition sits in.
            List<SearchFilter> lstdatefilter = new List<SearchFilter>();
            List<SearchFilter> lstgetdatefilter = new List<SearchFilter>();
            List<SearchFilter> lstgettextfilter = new List<SearchFilter>();
            SearchFilter sfcollection = null;
            // The option is lower-cased before each comparison, so matching ignores case. A null
            // option throws here, and because this code sits outside any try, the returned task
            // faults. Any text not matched by the named options falls through to the named-range
            // branch.
            if ((Valuestore.MailItemDateOption.ToLower() == "anytime"))
            {
                // "anytime" leaves lstdatefilter empty, so no date condition is added further
                // down.
                lstdatefilter = new List<SearchFilter>();
            }

            else if ((Valuestore.MailItemDateOption.ToLower() == "on"))
            {

                // MailItemDateValue is parsed with the invariant culture, so it must be in a
                // culture-neutral form such as month/day/year. A parse failure propagates out of
                // the method, because it is not caught.
                DateTime olddate = DateTime.Parse(Valuestore.MailItemDateValue, System.Globalization.CultureInfo.InvariantCulture);
                // The next three steps stretch the parsed midnight to 23:59:59 of the same day, so
                // both bounds together cover that whole day inclusively.
                DateTime newdate = olddate.AddHours(23);
                newdate = newdate.AddMinutes(59);
                DateTime newdate1 = newdate.AddSeconds(59);
                SearchFilter filterdate = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, olddate);
                SearchFilter filterdate2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, newdate1);
                lstgetdatefilter.Add(filterdate);
                lstgetdatefilter.Add(filterdate2);
                // Wrapping both bounds in an And collection requires the received time to fall
                // inside that single day.
                SearchFilter.SearchFilterCollection sfcollection2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstgetdatefilter);
                lstdatefilter.Add(sfcollection2);
            }

            else if ((Valuestore.MailItemDateOption.ToLower() == "on or after"))
            {
                // Sets only an inclusive lower bound on the received time, starting at the moment
                // parsed.
                sfcollection = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, System.Globalization.CultureInfo.InvariantCulture));
                lstgettextfilter.Add(sfcollection);

            }

            else if ((Valuestore.MailItemDateOption.ToLower() == "on or before"))
            {
                // The upper bound is moved to 23:59:59 of the given day, so items received at any
                // time on that day are still included.
                sfcollection = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, DateTime.Parse(Valuestore.MailItemDateValue, System.Globalization.CultureInfo.InvariantCulture).AddHours(23).AddMinutes(59).AddSeconds(59));
                lstgettextfilter.Add(sfcollection);
            }

            else if ((Valuestore.MailItemDateOption.ToLower() == "between"))
            {
                // Splits on the literal text "to": "A to B" yields "A " and " B", and
                // DateTime.Parse accepts the surrounding spaces. Fewer than two parts makes the
                // index below throw, and nothing here catches it.
                string[] date_value = Valuestore.MailItemDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                DateTime fromdate = System.DateTime.Parse(date_value[0], System.Globalization.CultureInfo.InvariantCulture);
                System.DateTime todate = System.DateTime.Parse(date_value[1], System.Globalization.CultureInfo.InvariantCulture);
                // As with "on", the end date is pushed to 23:59:59 so the last day counts in full.
                // The start keeps whatever time was parsed.
                DateTime newdate = todate.AddHours(23);
                newdate = newdate.AddMinutes(59);
                todate = newdate.AddSeconds(59);
                SearchFilter filterdate = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, fromdate);
                SearchFilter filterdate2 = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, todate);
                lstgetdatefilter.Add(filterdate);
                lstgetdatefilter.Add(filterdate2);
                SearchFilter.SearchFilterCollection sfcollection2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstgetdatefilter);
                lstdatefilter.Add(sfcollection2);

            }
            else
            {
                // Named ranges come from AnalyticsDataCollection.GetRequiredDate. The key is the start and Value[0]
                // the end, both parsed with the current culture, not the invariant one.
                required_date = Mail_Analytics.AnalyticsDataCollection.GetRequiredDate(Valuestore.MailItemDateOption);
                // Both default to now, but they only feed a filter when GetRequiredDate returns
                // entries. An empty dictionary adds no date condition, which gives the same result
                // as "anytime".
                DateTime datetimefrom = System.DateTime.Now;
                DateTime datetimeto = System.DateTime.Now;
                if (required_date.Count > 0)
                {

                    // Each entry adds an And collection over DateTimeSent, whereas every other
                    // option tests DateTimeReceived.
                    foreach (var lstitem in required_date)
                    {
                        datetimefrom = System.Convert.ToDateTime(lstitem.Key, System.Globalization.CultureInfo.CurrentCulture);
                        datetimeto = System.Convert.ToDateTime(lstitem.Value[0], System.Globalization.CultureInfo.CurrentCulture);
                        SearchFilter filterdatetimefrom = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeSent, datetimefrom);
                        SearchFilter filterdatetimeto = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeSent, datetimeto);
                        lstgetdatefilter.Add(filterdatetimefrom);
                        lstgetdatefilter.Add(filterdatetimeto);
                        SearchFilter.SearchFilterCollection sfcollection3 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstgetdatefilter);
                        lstdatefilter.Add(sfcollection3);
                    }
                }
            }
            // Extended properties are identified by tag and type. The first is requested on
            // folders and written as each walked folder's fourth column. The second is requested
            // on items and written as the sixth column.
            ExtendedPropertyDefinition PidTagMessageClass = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
            ExtendedPropertyDefinition ConversationTopic = new ExtendedPropertyDefinition(0xC1A, MapiPropertyType.String);
            var folderProperties = new PropertySet(BasePropertySet.FirstClassProperties);
            folderProperties.Add(PidTagMessageClass);
            // A page size of int.MaxValue with Deep traversal asks for all descendant folders of
            // the root in one call. The root itself is not part of that result.
            FolderView defaultview = new FolderView(int.MaxValue);
            defaultview.Traversal = FolderTraversal.Deep;
            defaultview.PropertySet = folderProperties;
            SearchFilter readfilter = null;
            // Read-state and importance filters match ReportId ignoring case, while the root
            // selection below uses ==, which is case-sensitive. Report ids not listed here leave
            // readfilter null, so no state or importance condition is added.
            if (string.Compare(ReportId, "MI1", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                readfilter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, true);
            }
            else if (string.Compare(ReportId, "MI2", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                readfilter = new SearchFilter.IsEqualTo(EmailMessageSchema.IsRead, false);
            }
            else if (string.Compare(ReportId, "MI4", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                readfilter = new SearchFilter.IsEqualTo(EmailMessageSchema.Importance, Importance.High);
            }
            else if (string.Compare(ReportId, "MI5", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                readfilter = new SearchFilter.IsEqualTo(EmailMessageSchema.Importance, Importance.Low);
            }
            if ((ReportId == "MI3"))
            {
                // Each fixed root comes from its own ConnectExchService call with the same
                // credentials and proxy map.
                collFolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.DeletedItems);
                collFolders.Add(collFolder);
            }
            else if ((ReportId == "DMI3"))
            {
                // DMI3 connects twice, so collFolder ends up holding the second root, and the deep
                // walk later starts from that one.
                collFolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, 5);
                collFolders.Add(collFolder);
                collFolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, 6);
                collFolders.Add(collFolder);
            }
            else if ((ReportId == "MI6"))
            {
                collFolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, 3);
                collFolders.Add(collFolder);
            }
            else
            {
                // This root is not added to collFolders, so for these reports only the deep walk
                // runs.
                collFolder = await ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.Root_Folders);
            }
            // Gathers up to three conditions: read state or importance, the single-bound
            // collection and the date collection. Each is added only when it has content, so no
            // empty And collection is sent to the server.
            List<SearchFilter> lstfilter = new List<SearchFilter>();

            // Both wrappers are built even when they are empty. The checks below keep empty ones
            // out of lstfilter.
            SearchFilter.SearchFilterCollection sfcollectiontxt = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstgettextfilter);
            SearchFilter.SearchFilterCollection sfcollectiondte = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstdatefilter);
            if ((readfilter != null))
            {
                lstfilter.Add(readfilter);
            }
            if ((lstgettextfilter.Count > 0))
            {
                lstfilter.Add(sfcollectiontxt);
            }
            if ((lstdatefilter.Count > 0))
            {
                lstfilter.Add(sfcollectiondte);
            }
            // A null root skips both passes, so the call ends without writing a row or logging
            // anything.
            if ((collFolder != null))
            {
                // This pass runs before the deep walk. Because FindFolders returns only
                // descendants, it is the only pass that lists items held directly in these roots.
                if ((ReportId == "DMI3" || ReportId == "MI3" || ReportId == "MI6"))
                {
                    foreach (Folder varfolder in collFolders)
                    {
                        int pageNum = 0;
                        // pageNum is passed to ItemView as the item offset, so it advances by
                        // pageSize on each loop: 0, then 1000, then 2000, for as long as the
                        // server reports MoreAvailable.
                        int pageSize = 1000;
                        FindItemsResults<Item> results = null;
                        // All collected conditions are ANDed into one filter, built once per
                        // folder because lstfilter no longer changes.
                        SearchFilter readfilter2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstfilter);
                        do
                        {
                            ItemView view = new ItemView(pageSize, pageNum);
                            // A fresh property set is built for each page: first-class properties
                            // plus the extended property that is read back below as the
                            // conversation topic.
                            PropertySet propset_conversation = new PropertySet(BasePropertySet.FirstClassProperties);
                            propset_conversation.Add(ConversationTopic);
                            view.PropertySet = propset_conversation;
                            // With no conditions, the unfiltered overload is used rather than an
                            // empty collection.
                            if ((lstfilter.Count != 0))
                            {
                                // A server error here is not caught within this pass, so it ends
                                // the whole call. In the deep walk, by contrast, each folder has
                                // its own catch.
                                results = varfolder.FindItems(readfilter2, view);
                            }
                            else
                            {
                                results = varfolder.FindItems(view);
                            }
                            // For example, 2,500 matching items give three pages, and every row on
                            // all three pages stores 2500.
                            TotalCount = results.TotalCount;
                            if ((results.TotalCount > 0))
                            {
                                // Writes one row per item. A failure on one item is logged and the
                                // loop moves on to the next item.
                                foreach (Item conversationItem in results)
                                {
                                    try
                                    {
                                        object conversationTopic = null;
                                        // If the property is absent, the value stays null and the
                                        // subject column is stored as an empty string. The cast
                                        // throws if the value is not a string, and that lands in
                                        // the item-enumeration catch.
                                        conversationItem.TryGetProperty(ConversationTopic, out conversationTopic);
                                        string subject = (string)conversationTopic;
                                        string strDateModified = null;
                                        // LastModifiedTime is read in its own try, so a missing
                                        // value only blanks that column instead of dropping the
                                        // whole row.
                                        try
                                        {
                                            DateTime DateTimeModified = conversationItem.LastModifiedTime;
                                            strDateModified = DateTimeModified.ToString("MM/dd/yyyy HH:mm:ss");
                                        }
                                        catch (Exception exc)
                                        {
                                            strDateModified = string.Empty;
                                        }
                                        try
                                        {
                                            // The order must match the target table, because the
                                            // INSERT names no columns. There are 18 values, and in
                                            // this pass the path column is built as a backslash
                                            // plus the folder's display name. Created, received
                                            // and sent times are not guarded the way the modified
                                            // time is, so a throw from any of them drops the row
                                            // through the insert catch.
                                            object[] rowValues = new object[] { ObjectPath, EMailAddress, varfolder.DisplayName, "\\" + varfolder.DisplayName, TotalCount, subject,
                                                conversationItem.DisplayTo, conversationItem.Subject, conversationItem.Size, conversationItem.HasAttachments.ToString(),
                                                conversationItem.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"), conversationItem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"),
                                                conversationItem.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"), conversationItem.LastModifiedName,
                                                strDateModified, Timestamp, sessionIndex, strTimeStamp };
                                            // Only the connection matching DBType is used, and it
                                            // must already be open, since ExecuteNonQuery requires
                                            // that. Any value other than the two named ones goes
                                            // to SQLite.
                                            if ((DBType == (short)MailSuite.Support.DBType.SQLServer))
                                            {
                                                SqlCommand sqlcmd = new SqlCommand
                                                {
                                                    Connection = Connection
                                                };
                                                AddInsertParameters(sqlcmd, TableName, rowValues);
                                                sqlcmd.ExecuteNonQuery();
                                            }
                                            else if ((DBType == (short)MailSuite.Support.DBType.Access))
                                            {
                                                OleDbCommand oledbcmd = new OleDbCommand
                                                {
                                                    Connection = oledbconn
                                                };
                                                AddInsertParameters(oledbcmd, TableName, rowValues);
                                                oledbcmd.ExecuteNonQuery();
                                            }
                                            else
                                            {
                                                SQLiteCommand sqlitecmd = new SQLiteCommand
                                                {
                                                    Connection = sqliteConn
                                                };
                                                AddInsertParameters(sqlitecmd, TableName, rowValues);
                                                sqlitecmd.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception insert_approw)
                                        {
                                            // Failures in building or inserting the row are logged
                                            // with the mailbox address, and only this item is
                                            // skipped.
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Inserting : " + EMailAddress + " : " + insert_approw.Message);
                                        }
                                    }
                                    catch (Exception item_enum)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Item Enumeration " + item_enum.Message);
                                    }
                                }
                            }
                            else
                            {
                                // A folder with no matching items still gets one placeholder row,
                                // so it appears in the report with its zero count.
                                try
                                {
                                    // Keeps the same 18 positions as an item row: blanks for the
                                    // item fields and 0 for size keep the positional INSERT
                                    // aligned.
                                    object[] rowValues = new object[] { ObjectPath, EMailAddress, varfolder.DisplayName, "\\" + varfolder.DisplayName, TotalCount,
                                        string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                        Timestamp, sessionIndex, strTimeStamp };
                                    if ((DBType == (short)MailSuite.Support.DBType.SQLServer))
                                    {
                                        SqlCommand sqlcmd = new SqlCommand
                                        {
                                            Connection = Connection
                                        };
                                        AddInsertParameters(sqlcmd, TableName, rowValues);
                                        sqlcmd.ExecuteNonQuery();
                                    }
                                    else if ((DBType == (short)MailSuite.Support.DBType.Access))
                                    {
                                        OleDbCommand oledbcmd = new OleDbCommand
                                        {
                                            Connection = oledbconn
                                        };
                                        AddInsertParameters(oledbcmd, TableName, rowValues);
                                        oledbcmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        SQLiteCommand sqlitecmd = new SQLiteCommand
                                        {
                                            Connection = sqliteConn
                                        };
                                        AddInsertParameters(sqlitecmd, TableName, rowValues);
                                        sqlitecmd.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception insert_approw)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Inserting : " + EMailAddress + " : " + insert_approw.Message);
                                }
                            }
                            // Advancing by the page size moves the offset to the next block.
                            // MoreAvailable is false after the last block, and after the first
                            // block for an empty folder.
                            pageNum += pageSize;
                        }
                        while (results.MoreAvailable);
                    }

                }
                // The deep walk runs for every report id, starting under the last root obtained.
                // For MI3, DMI3 and MI6 it follows the fixed-root pass, so each descendant
                // folder's items are listed by this walk.
                foreach (Folder livefolder in collFolder.FindFolders(defaultview))
                {
                    // Each walked folder has its own try, so a failure in one folder is logged and
                    // the walk continues with the next folder. Rows already inserted for the
                    // failing folder stay in the table.
                    try
                    {
                        string foldername = livefolder.DisplayName;
                        object messageClass = null;
                        livefolder.TryGetProperty(PidTagMessageClass, out messageClass);
                        // Works like the subject cast: an absent property gives null, which is
                        // stored as an empty string, and a non-string value throws into the folder
                        // catch.
                        string messagetype = (string)messageClass;
                        SearchFilter readfilter2 = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstfilter);
                        int pageNum = 0;
                        int pageSize = 1000;
                        FindItemsResults<Item> results = null;
                        do
                        {
                            ItemView view = new ItemView(pageSize, pageNum);
                            PropertySet propset_conversation = new PropertySet(BasePropertySet.FirstClassProperties);
                            propset_conversation.Add(ConversationTopic);
                            view.PropertySet = propset_conversation;
                            // As in the fixed-root pass, the filter is only passed when lstfilter
                            // has entries.
                            if ((lstfilter.Count != 0))
                            {
                                results = livefolder.FindItems(readfilter2, view);
                            }
                            else
                            {
                                results = livefolder.FindItems(view);
                            }
                            // As in the fixed-root pass, this is the folder's full matching count
                            // from the server, repeated in each of its rows.
                            TotalCount = results.TotalCount;
                            if ((results.TotalCount > 0))
                            {
                                foreach (Item conversationItem in results)
                                {
                                    try
                                    {
                                        object conversationTopic = null;
                                        conversationItem.TryGetProperty(ConversationTopic, out conversationTopic);
                                        string subject = (string)conversationTopic;
                                        string strDateModified = null;
                                        try
                                        {
                                            DateTime DateTimeModified = conversationItem.LastModifiedTime;
                                            strDateModified = DateTimeModified.ToString("MM/dd/yyyy HH:mm:ss");
                                        }
                                        catch (Exception exc)
                                        {
                                            strDateModified = string.Empty;
                                        }
                                        try
                                        {
                                            // In this pass, the fourth column holds the folder's
                                            // extended property value instead of a path built from
                                            // the display name.
                                            object[] rowValues = new object[] { ObjectPath, EMailAddress, foldername, messagetype, TotalCount, subject,
                                                conversationItem.DisplayTo, conversationItem.Subject, conversationItem.Size, conversationItem.HasAttachments.ToString(),
                                                conversationItem.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"), conversationItem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"),
                                                conversationItem.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"), conversationItem.LastModifiedName,
                                                strDateModified, Timestamp, sessionIndex, strTimeStamp };
                                            // The same three-way dispatch as in the fixed-root
                                            // pass: SQL Server, then the Access value through
                                            // OleDb, and SQLite for anything else.
                                            if ((DBType == (short)MailSuite.Support.DBType.SQLServer))
                                            {
                                                SqlCommand sqlcmd = new SqlCommand
                                                {
                                                    Connection = Connection
                                                };
                                                AddInsertParameters(sqlcmd, TableName, rowValues);
                                                sqlcmd.ExecuteNonQuery();
                                            }
                                            else if ((DBType == (short)MailSuite.Support.DBType.Access))
                                            {
                                                OleDbCommand oledbcmd = new OleDbCommand
                                                {
                                                    Connection = oledbconn
                                                };
                                                AddInsertParameters(oledbcmd, TableName, rowValues);
                                                oledbcmd.ExecuteNonQuery();
                                            }
                                            else
                                            {
                                                SQLiteCommand sqlitecmd = new SQLiteCommand
                                                {
                                                    Connection = sqliteConn
                                                };
                                                AddInsertParameters(sqlitecmd, TableName, rowValues);
                                                sqlitecmd.ExecuteNonQuery();
                                            }
                                        }
                                        catch (Exception insert_approw)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Inserting : " + EMailAddress + " : " + insert_approw.Message);
                                        }
                                    }
                                    catch (Exception item_enum)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Item Enumeration " + item_enum.Message);
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A placeholder for an empty walked folder, keeping the same
                                    // 18 positions with the folder's extended property value in
                                    // the fourth column.
                                    object[] rowValues = new object[] { ObjectPath, EMailAddress, foldername, messagetype, TotalCount,
                                        string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                                        Timestamp, sessionIndex, strTimeStamp };
                                    if ((DBType == (short)MailSuite.Support.DBType.SQLServer))
                                    {
                                        SqlCommand sqlcmd = new SqlCommand
                                        {
                                            Connection = Connection
                                        };
                                        AddInsertParameters(sqlcmd, TableName, rowValues);
                                        sqlcmd.ExecuteNonQuery();
                                    }
                                    else if ((DBType == (short)MailSuite.Support.DBType.Access))
                                    {
                                        OleDbCommand oledbcmd = new OleDbCommand
                                        {
                                            Connection = oledbconn
                                        };
                                        AddInsertParameters(oledbcmd, TableName, rowValues);
                                        oledbcmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        SQLiteCommand sqlitecmd = new SQLiteCommand
                                        {
                                            Connection = sqliteConn
                                        };
                                        AddInsertParameters(sqlitecmd, TableName, rowValues);
                                        sqlitecmd.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception insert_approw)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Inserting : " + EMailAddress + " : " + insert_approw.Message);
                                }
                            }
                            pageNum += pageSize;
                        }
                        while (results.MoreAvailable);

                    }
                    catch (Exception enum_folder)
                    {
                        // The log line carries the prefix text and the exception message. The walk
                        // then continues with the next folder returned by FindFolders.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItems", "Folder Enum:" + _conversationIndexed + ":::" + enum_folder.Message);
                    }
                }
            }
        }

        private static void AddInsertParameters(DbCommand command, string tableName, object[] rowValues)
        {
            string[] parameterNames = new string[rowValues.Length];
            for (int index = 0; index < rowValues.Length; index++)
            {
                // OleDb binds parameters by position, so the names matter only to SQL Server and
                // SQLite. Adding them in the same order as the placeholders keeps all three
                // providers aligned.
                parameterNames[index] = "@p" + index;
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = parameterNames[index];
                // Every value is sent as a string through Convert.ToString. A null becomes an
                // empty string, and numbers and dates are converted with the current culture,
                // which leaves type conversion to the database.
                parameter.Value = Convert.ToString(rowValues[index]);
                command.Parameters.Add(parameter);
            }
            // Parameters are added before CommandText is set. The caller then runs ExecuteNonQuery
            // once per row.
            command.CommandText = "INSERT INTO " + tableName + " VALUES(" + string.Join(",", parameterNames) + ")";
        }
    }
}
