/*
 * Collects Exchange mailbox folder statistics and distribution group details, and stores them in
 * SQL Server, Access or SQLite, chosen by DBType. The mailbox method walks every folder under the
 * root through EWS, one page at a time, and inserts one row per folder right away with a
 * parameterised command. The three group methods work differently: they fill the shared
 * reportTable field from PowerShell results or from Microsoft Graph group and member pages. In
 * their finally blocks they write that table through BulkCopyToSql, InsertIntoMdb or
 * InsertIntoSqlite, then clear it and set it to null. Errors are logged through ErrorLog and not
 * rethrown. Every row carries the caller's Timestamp, the sessionIndex field and the run time from
 * ConvertValueToDbType.
 */
using System;
using GraphProperties = MailSuite.Support.GraphProperties;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Web;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Newtonsoft.Json;
using Pelvera.Office.Application.Logging;
using System.Net;

namespace NormeBex
{
    #region Exchange_Online_Sample
    /// <summary>
    /// Microsoft Exchange Data Collection
    /// </summary>
    public partial class Sample
    {
        /// <summary>
        /// To get the Mailbox Items Count using Exchange Web Service.
        /// </summary>
        /// <param name="UserName">Specifies the User name of the object</param>
        /// <param name="Password">Specifies password to connect to the object</param>
        /// <param name="TableName">Specifies the Table Name to be used while storing the folder counts</param>
        /// <param name="EMailAddress">Specifies the e-mail address of the mailbox</param>
        /// <param name="Connection">Specifies the MS SQL Connection object</param>
        /// <param name="DBType">Specifies the DB Type for storing the folder counts</param>
        /// <param name="Timestamp">Specifies the Timestamp for the stored rows</param>


        #region GetMailItemsCountSummary

        public async System.Threading.Tasks.Task GetMailItemsCountSummary(String UserName, String Password, String TableName, String ObjectName, String ObjectPath, String EMailAddress, String ReportId, SqlConnection Connection,SQLiteConnection sqliteConn, Dictionary<short, String[]> dicProxy, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, OleDbConnection oledbconn, short DBType, String Timestamp)
        {
            // Holds the SQL text of the current insert so the insert's catch block can log the
            // statement together with the error.
            string xmlRowData = null;
            int unreadcount = 0;
            int totalitemCount;
            int readcount;
            SqlCommand myCmd = null;
            // Stays null if the conversion below throws; Convert.ToString turns that null into an
            // empty string when the value is inserted.
            object rundatevalue = null;

            try
            {
                // These totals run across the whole mailbox. They are summed over every page and
                // never reset between pages. totalCnt is the exception: each page result
                // overwrites it.
                int totalCnt = 0;
                int totalItemsCount = 0;
                int totalItemsUnreadcount = 0;
                int totalItemsReadCount = 0;
                int totalItemsAppointment = 0;
                int totalItemsTask = 0;
                int totalItemsContact = 0;
                int subFolderCount = 0;


                try
                {
                    // The current time is formatted with a fixed pattern and the invariant
                    // culture, so the string given to ConvertValueToDbType does not depend on
                    // regional settings. Any exception leaves rundatevalue null.
                    rundatevalue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }

                catch
                {
                }

                String foldername = null;
               

                // Extended MAPI property 26293 is requested as a string and added to the property
                // set. FindFolders then returns it with each folder, so TryGetProperty can read it
                // later without another server call.
                ExtendedPropertyDefinition PR_Folder_Path =
                  new ExtendedPropertyDefinition(26293, MapiPropertyType.String);


                PropertySet psPropSet = new PropertySet(BasePropertySet.FirstClassProperties);
                psPropSet.Add(PR_Folder_Path);
              

                // ConnectExchService with Root_Folders supplies the folder the search starts from.
                // A null result skips the whole collection, so nothing is inserted for this
                // mailbox.
                Folder Allfolders = await  ConnectExchService(UserName, Password, EMailAddress, dicProxy, ENUM_FOLDER_TYPE.Root_Folders);
                if( Allfolders != null)
                {


                    FindFoldersResults folderResult = null;
                    int offset = 0;
                    Object folderpath = null;

                    // Folders are fetched in pages of at most 1000. The offset starts at 0 and
                    // grows by 1000 until MoreAvailable is false; for example, 2500 folders are
                    // read at offsets 0, 1000 and 2000.
                    do
                    {
                        FolderView folderView = new FolderView(1000, offset);
                        // Deep traversal returns every descendant folder at any depth, not only
                        // the root's direct children.
                        folderView.Traversal = FolderTraversal.Deep;
                        folderView.PropertySet = psPropSet;

                        folderResult = Allfolders.FindFolders(folderView);

                       // TotalCount of the result is the number of folders the whole search
                       // matches, not the size of this page.
                       totalCnt = folderResult.TotalCount;
                       


                        // This first pass adds the page's folders to the running totals before any
                        // row of the page is written. So each row below carries totals over this
                        // page and every earlier page; for example, rows from the second page of
                        // 1000 carry sums over 2000 folders.
                        foreach (Folder fold in folderResult)
                        {
                            try
                            {

                                // If reading TotalCount throws, the rest of this folder's pass is
                                // skipped, so its unread, read and class counts are not added
                                // either.
                                totalItemsCount += fold.TotalCount;



                                try
                                {
                                    totalItemsUnreadcount += fold.UnreadCount;
                                }
                                catch (Exception)
                                {

                                    totalItemsUnreadcount = totalItemsUnreadcount;
                                }



                                try
                                {
                                    // Read items are total minus unread; for example, 40 items
                                    // with 15 unread add 25.
                                    int totalItemsRead = (fold.TotalCount - fold.UnreadCount);
                                    totalItemsReadCount += totalItemsRead;
                                }
                                catch (Exception)
                                {

                                    totalItemsReadCount = totalItemsReadCount;
                                }




                                // FolderClass is compared exactly and case-sensitively. A class
                                // with any suffix or different casing is not counted as
                                // appointment, task or contact; it only counts in the general
                                // totals.
                                if (fold.FolderClass == "IPF.Appointment")
                                {
                                    totalItemsAppointment += fold.TotalCount;
                                }

                                if (fold.FolderClass == "IPF.Task")
                                {
                                    totalItemsTask += fold.TotalCount;

                                }

                                if (fold.FolderClass == "IPF.Contact")
                                {
                                    totalItemsContact += fold.TotalCount;
                                }


                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "TotalCount : " + EMailAddress + " : " + ex.Message);
                            }
                        }


                        // The second pass writes one row per folder of the page. Each property
                        // read has its own fallback, so a failing property gives an empty or zero
                        // value instead of dropping the row.
                        foreach (Folder fold in folderResult)
                        {
                            try
                            {

                                try
                                {
                                    // When the folder lacks the property, TryGetProperty returns
                                    // false and leaves folderpath null. That null becomes an empty
                                    // string when converted for the insert.
                                    fold.TryGetProperty(PR_Folder_Path, out folderpath);
                                }
                                catch (Exception ex)
                                {
                                    folderpath = string.Empty;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "fpPath : " + EMailAddress + " : " + ex.Message);
                                }


                                try
                                {
                                    foldername = fold.DisplayName;
                                }
                                catch (Exception ex)
                                {
                                    foldername = string.Empty;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "Folder-Name : " + EMailAddress + " : " + ex.Message);
                                }


                                try
                                {
                                    // ChildFolderCount counts only direct subfolders, while the
                                    // deep search above also returns deeper levels.
                                    subFolderCount = fold.ChildFolderCount;

                                }
                                catch (Exception ex)
                                {
                                    subFolderCount = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "SubFolderCount : " + EMailAddress + " : " + ex.Message);
                                }


                                try
                                {
                                    // These per-folder values are separate from the running totals
                                    // and describe only the folder being written.
                                    unreadcount = fold.UnreadCount;

                                }
                                catch (Exception ex)
                                {
                                    unreadcount = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "unreadcount : " + EMailAddress + " : " + ex.Message);
                                }


                                try
                                {
                                    totalitemCount = fold.TotalCount;

                                }
                                catch (Exception ex)
                                {

                                    totalitemCount = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "totalcount : " + EMailAddress + " : " + ex.Message);
                                }


                                try
                                {
                                    // Uses the values read just above, so a failed TotalCount
                                    // read, which was set to 0, yields a negative read count when
                                    // the folder has unread items.
                                    readcount = totalitemCount - unreadcount;

                                }
                                catch (Exception ex)
                                {
                                    readcount = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "readcount : " + EMailAddress + " : " + ex.Message);
                                }




                                // Reset for each folder so the insert log never shows a previous
                                // folder's SQL text.
                                xmlRowData = null;
                                try
                                {
                                    // The 18 values are inserted by position with no column list,
                                    // so the target table's columns must be in exactly this order.
                                    // All values are sent as strings through Convert.ToString,
                                    // which leaves type conversion to the database.
                                    object[] insertValues = new object[] {
                                        ObjectPath, EMailAddress, totalCnt, totalItemsCount, totalItemsReadCount, totalItemsUnreadcount,
                                        totalItemsAppointment, totalItemsTask, totalItemsContact, foldername, Convert.ToString(folderpath),
                                        subFolderCount, totalitemCount, readcount, unreadcount, Timestamp, sessionIndex, rundatevalue };

                                    // DBType picks the backend: SQLServer and Access have their
                                    // own branches, and any other value goes to SQLite.
                                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                    {
                                        #region Count
                                        Single objectCount = 0;
                                        xmlRowData = null;
                                        // Placeholders @p0 through @p17 are generated from the
                                        // array length, so adding a value to insertValues adds its
                                        // parameter automatically.
                                        xmlRowData = "INSERT INTO " + TableName + " VALUES(" +
                                        string.Join(",", Enumerable.Range(0, insertValues.Length).Select(index => "@p" + index)) + ")";

                                        // A new command is built for each folder on the caller's
                                        // Connection. This method neither opens nor closes the
                                        // connection, so it must already be open.
                                        myCmd = new SqlCommand();
                                        myCmd.CommandText = xmlRowData;
                                        myCmd.Connection = Connection;
                                        for (int index = 0; index < insertValues.Length; index++)
                                        {
                                            myCmd.Parameters.AddWithValue("@p" + index, Convert.ToString(insertValues[index]));
                                        }
                                        objectCount = (Single)myCmd.ExecuteNonQuery();
                                        #endregion
                                    }

                                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                                    {
                                        #region Count
                                        xmlRowData = null;
                                        // OleDb binds parameters by position rather than by name.
                                        // So every placeholder is "?" and the parameters are added
                                        // in array order.
                                        xmlRowData = "INSERT INTO " + TableName + " VALUES(" +
                                                       string.Join(",", Enumerable.Repeat("?", insertValues.Length)) + ")";


                                        OleDbCommand myCmda = new OleDbCommand();
                                        myCmda.CommandText = xmlRowData;
                                        myCmda.Connection = oledbconn;
                                        for (int index = 0; index < insertValues.Length; index++)
                                        {
                                            myCmda.Parameters.AddWithValue("?", Convert.ToString(insertValues[index]));
                                        }
                                        myCmda.ExecuteNonQuery();

                                        #endregion
                                    }

                                    else
                                    {
                                        // SQLite accepts the same @pN named parameters as SQL
                                        // Server, so the statement text matches the SQL Server
                                        // branch.
                                        xmlRowData = "INSERT INTO " + TableName + " VALUES(" +
                                                string.Join(",", Enumerable.Range(0, insertValues.Length).Select(index => "@p" + index)) + ")";

                                        SQLiteCommand myCmda = new SQLiteCommand();
                                        myCmda.CommandText = xmlRowData;
                                        myCmda.Connection = sqliteConn;
                                        for (int index = 0; index < insertValues.Length; index++)
                                        {
                                            myCmda.Parameters.AddWithValue("@p" + index, Convert.ToString(insertValues[index]));
                                        }
                                        myCmda.ExecuteNonQuery();

                                    }
                                }

                                catch (Exception ex)
                                {
                                    // A failed insert loses only this folder's row; the loop
                                    // continues with the next folder.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "Inserting : " + EMailAddress + " : " + ex.Message + ":::" + xmlRowData);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", "Item Enumeration " + ex.Message);
                            }
                        }


                        // Advances by the same 1000 used as the FolderView page size, so no folder
                        // is skipped or read twice between pages.
                        offset = offset + 1000;
                    } while (folderResult.MoreAvailable);





                }

            }
            catch (Exception excp)
            {
                // An exception that reaches here, such as one thrown by FindFolders, ends
                // collection for the mailbox. Rows already inserted stay in the database.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemsCountSummary", excp.Message);
            }
        }

        #endregion

        #region Get_Distribution_Group_General

        public void GetDistributionGroupGeneral(String UserName, String Password, String TableName, String ObjectPath, String ObjectName, String Groupstype, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn,SQLiteConnection sqliteConn, short DBType, String Timestamp, Dictionary<short, String[]> dicProxy)
        {
            Collection<PSObject> objPSObjectCollection;

            try
            {
                // reportTable is a field shared by the three group methods. Each one replaces it
                // on entry and clears and nulls it in finally, so only one of them may run at a
                // time on an instance.
                reportTable = new DataTable();
                // The column names assigned below must exist in the table that AddReportColumns
                // builds for 9. Otherwise the DataRow indexer throws, and the outer catch ends the
                // loop over groups.
                AddReportColumns(reportTable, 9);
                DataRow row;
                object rundatevalue = null;
                try
                {
                    rundatevalue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }

                catch
                {
                }
                // An empty or null collection adds no rows, but the finally block still runs its
                // write step.
                objPSObjectCollection = ConnecttoServerPS(UserName, Password, 9, ObjectName, Groupstype, runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);

                if (objPSObjectCollection != null && objPSObjectCollection.Count > 0)
                {

                    foreach (PSObject psObject in objPSObjectCollection)
                    {
                        row = reportTable.NewRow();

                        // Both Object Path and E-mail take PrimarySmtpAddress.
                        row["Object Path"] = psObject.Properties["PrimarySmtpAddress"].Value;
                        row["Object Name"] = psObject.Properties["Identity"].Value;
                        row["Display Name"] = psObject.Properties["DisplayName"].Value;
                        row["Alias"] = psObject.Properties["Alias"].Value;
                        row["E-mail"] = psObject.Properties["PrimarySmtpAddress"].Value;
                        // Recipient Type is set only when ObjectName is a key of
                        // Valuestore.Type_of_Group and also equals this group's
                        // PrimarySmtpAddress; otherwise the column keeps its DBNull default. The
                        // entry's first value decides what is written: "Office365Groups" writes
                        // that literal, and anything else copies RecipientType.
                        foreach (KeyValuePair<string, string[]> keyvp in Valuestore.Type_of_Group)
                        {
                            try
                            {
                                // The string comparison is ordinal and case-sensitive, so the same
                                // address in different letter case matches no entry. A null
                                // PrimarySmtpAddress throws here; the catch logs it once per
                                // dictionary entry.
                                if (ObjectName == keyvp.Key && keyvp.Key == psObject.Properties["PrimarySmtpAddress"].Value.ToString())
                                {
                                    if (keyvp.Value[0] != "Office365Groups")
                                    {
                                        row["Recipient Type"] = psObject.Properties["RecipientType"].Value;
                                    }
                                    else
                                    {
                                        row["Recipient Type"] = "Office365Groups";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", ex.Message);
                            }
                        }
                        row["Group Type"] = psObject.Properties["GroupType"].Value;
                        row["Managed By"] = psObject.Properties["ManagedBy"].Value;
                        foreach (KeyValuePair<string, string[]> keyvp in Valuestore.Type_of_Group)
                        {
                            try
                            {
                                if (ObjectName == keyvp.Key && keyvp.Key == psObject.Properties["PrimarySmtpAddress"].Value.ToString())
                                {
                                    if (keyvp.Value[0] != "Office365Groups")
                                    {
                                        // The Properties indexer returns null when the object has
                                        // no such property. In that case, and for entries marked
                                        // Office365Groups, "Not Applicable" is written instead.
                                        if (psObject.Properties["MemberJoinRestriction"] != null)
                                        {
                                            Object memmerJoinRestriction = (psObject.Properties["MemberJoinRestriction"].Value);
                                            row["Member Join Restriction"] = memmerJoinRestriction;
                                        }
                                        else
                                        {
                                            row["Member Join Restriction"] = "Not Applicable";
                                        }
                                    }
                                    else
                                    {
                                        row["Member Join Restriction"] = "Not Applicable";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", ex.Message);
                            }
                        }

                        // Uses the same matching rule as the Recipient Type and Member Join
                        // Restriction loops, applied here to the depart restriction.
                        foreach (KeyValuePair<string, string[]> keyvp in Valuestore.Type_of_Group)
                        {
                            try
                            {
                                if (ObjectName == keyvp.Key && keyvp.Key == psObject.Properties["PrimarySmtpAddress"].Value.ToString())
                                {
                                    if (keyvp.Value[0] != "Office365Groups")
                                    {
                                        if (psObject.Properties["MemberDepartRestriction"] != null)
                                        {
                                            row["Member Depart Restriction"] = psObject.Properties["MemberDepartRestriction"].Value;
                                        }
                                        else
                                        {
                                            row["Member Depart Restriction"] = "Not Applicable";
                                        }
                                    }
                                    else
                                    {
                                        row["Member Depart Restriction"] = "Not Applicable";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", ex.Message);
                            }
                        }
                        // These calls throw if the property value is null, which aborts the rest
                        // of the row and the remaining groups. What is already in reportTable is
                        // still written in finally.
                        row["Outgoing Message Size (KB)"] = psObject.Properties["MaxSendSize"].Value.ToString();
                        row["Incoming Message Size (KB)"] = psObject.Properties["MaxReceiveSize"].Value.ToString();
                        row["Accept Messages From"] = psObject.Properties["AcceptMessagesOnlyFrom"].Value;
                        row["Reject Messages From"] = psObject.Properties["RejectMessagesFrom"].Value;
                        row["Require That All Senders Are Authenticated"] = psObject.Properties["RequireSenderAuthenticationEnabled"].Value;
                        row["Give Send On Behalf Of Permission To"] = psObject.Properties["GrantSendOnBehalfTo"].Value.ToString();
                        row["Mailboxes hidden from Address Book"] = psObject.Properties["HiddenFromAddressListsEnabled"].Value;
                        row["Created"] = psObject.Properties["WhenCreated"].Value;
                        row["Modified"] = psObject.Properties["WhenChanged"].Value;
                        // Timestamp, sessionIndex and the run time tie every row of this report to
                        // the same collection run.
                        row["Timestamp"] = Timestamp;
                        row["SessionIndex"] = sessionIndex;
                        row["CurrentDate"] = rundatevalue;

                        reportTable.Rows.Add(row);
                    }
                }
            }
            catch (Exception excp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", excp.Message);
            }
            finally
            {
                try
                {
                    // Only the SQL Server branch skips an empty table. The Access and SQLite
                    // helpers are called whatever the row count.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // No table is passed here, so the rows must still be in reportTable when
                        // this runs.
                        InsertIntoMdb(oledbconn, TableName); ;
                    }


                    else
                    {

                        // As with Access, no table is passed here, so InsertIntoSqlite must read
                        // the rows from reportTable before it is cleared below.
                        InsertIntoSqlite(sqliteConn, TableName); ;

                    }
                }
                catch (Exception ex)
                {
                    // A write failure is logged and the rows are still discarded below; they are
                    // not kept for a retry.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", "SqlCopy-Method " + ex.Message);
                }

                try
                {
                    // After this, the next group method starts with a new table, and code that
                    // reads reportTable after this method returns finds null.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }

            }
        }

        #endregion
        #region Get_Distribution_Group_Member

        public void GetDistributionGroupMember(String UserName, String Password, String TableName, String ObjectPath, String ObjectName, String grptyes, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn,SQLiteConnection sqliteConn, short DBType, String Timestamp, Dictionary<short, String[]> dicProxy)
        {
            try
            {
                reportTable = new DataTable();
                // The row assignments below need Object Path, Member Name, E-mail, Number of
                // members and the three run columns from this layout.
                AddReportColumns(reportTable, 10);
                DataRow row;
                object rundatevalue = null;


                try
                {
                    rundatevalue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }

                catch
                {
                }

                // Every group of the tenant is collected before filtering, so the whole directory
                // is paged even though only the group matching ObjectName is expanded.
                List<Microsoft.Graph.Group> sGroup = new List<Microsoft.Graph.Group>();
                GraphProperties.RootObject sRoot = new GraphProperties.RootObject();
                List<GraphProperties.PropertyBag> responsePropertyBagList = new List<GraphProperties.PropertyBag>();

                try
                {
                    // The Graph client acts as an application for Valuestore.TenantId and
                    // ApplicationId. .Result blocks the calling thread until each page arrives.
                    var groups = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                    bool AllrecordExist = false;

                    // Each pass copies the current page and follows NextPageRequest; the loop ends
                    // on the first page that has no next request.
                    do
                    {
                        AllrecordExist = false;
                        foreach (var group in groups.CurrentPage.ToList())
                        {
                            sGroup.Add(group);
                        }

                        if (groups.NextPageRequest != null)
                        {
                            groups = groups.NextPageRequest.GetAsync().Result;
                            AllrecordExist = true;
                        }
                    }
                    while (AllrecordExist);

                    // Members are read with a plain HttpClient against the beta endpoint. The
                    // bearer header is set once here and reused for every page and group.
                    string accessToken = Common.GetAuthResult();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                    if (sGroup.Count > 0)
                    {

                        foreach (Microsoft.Graph.Group sAD in sGroup)
                        {
                            try
                            {
                                responsePropertyBagList.Clear();

                                // Only groups whose Mail equals ObjectName exactly are expanded,
                                // so for this method ObjectName must be the group's mail address.
                                if (sAD != null && sAD.Mail == ObjectName)
                                {
                                    String url = String.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", sAD.Id);
                                    // Marks where this group's rows begin. For example, if the
                                    // table holds 0 rows and two pages bring 100 and 20 members,
                                    // rows 0 to 119 each get 120.
                                    int firstRow = reportTable.Rows.Count;

                                    do
                                    {
                                        // sRoot lives across pages and groups. After the first
                                        // response, its nextPage link replaces the URL; it is
                                        // empty when the loop ends normally, so the next matching
                                        // group starts at its own URL.
                                        if (!string.IsNullOrEmpty(sRoot.nextPage))
                                        {
                                            url = sRoot.nextPage;
                                        }
                                        // .Result blocks until the whole response body has been
                                        // read.
                                        HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                                        // The body is parsed as JSON as received.
                                        string responseObject = response.Content.ReadAsStringAsync().Result;

                                        try
                                        {

                                            // A failed status is only logged; the body is still
                                            // deserialized and processed below.
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getdistributiongroupmember", response.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getdistributiongroupmember", responseObject);


                                            }
                                        }
                                        catch { }

                                        // Each page replaces sRoot, and its nextPage value drives
                                        // the loop condition.
                                        sRoot = JsonConvert.DeserializeObject<GraphProperties.RootObject>(responseObject);

                                        foreach (GraphProperties.PropertyBag propertyBag in sRoot.value)
                                        {
                                            try
                                            {

                                                // Each member becomes one row, with Member Name from
                                                // displayName and E-mail from userPrincipalName.
                                                row = reportTable.NewRow();
                                                row["Object Path"] = ObjectName;
                                                row["Member Name"] = propertyBag.displayName;
                                                row["E-mail"] = propertyBag.userPrincipalName;
                                                row["Timestamp"] = Timestamp;
                                                row["SessionIndex"] = sessionIndex;
                                                row["CurrentDate"] = rundatevalue;
                                                reportTable.Rows.Add(row);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getdistributiongroupmember", ex.Message);
                                            }
                                        }


                                    } while (!string.IsNullOrEmpty(sRoot.nextPage));
                                    // Every row of the group gets the count of its members over
                                    // all pages.
                                    for (int i = firstRow; i < reportTable.Rows.Count; i++)
                                        reportTable.Rows[i]["Number of members"] = reportTable.Rows.Count - firstRow;

                                }
                            }
                            catch (Exception ex)
                            {
                                // An error while paging one group is logged and the outer loop
                                // moves on to the next group. Rows already added stay, but their
                                // Number of members may be left unset.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getdistributiongroupmember", ex.Message);

                            }
                        }
                    }


                }

                catch (Exception ex)
                {
                    // Failing to list groups or to get the token ends collection; finally still
                    // writes whatever reportTable holds.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getdistributiongroupmember", ex.Message);
                }
            }

            catch (Exception excp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupMember", excp.Message);
            }

            finally
            {
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName); ;
                    }


                    else
                    {

                        InsertIntoSqlite(sqliteConn, TableName); ;

                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupMember", "SqlCopy-Method " + ex.Message);
                }

                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }
            }
        }

        #endregion
        #region Get_Distribution_Group_Email

        public void GetDistributionGroupEmail(String UserName, String Password, String TableName, String ObjectPath, String ObjectName, String grpTyped, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, String Timestamp, Dictionary<short, String[]> dicProxy)
        {
            Collection<PSObject> objPSObjectCollection;
            try
            {
                reportTable = new DataTable();
                // The row assignments below need Email Address Type, Email Address and the name
                // columns from this layout.
                AddReportColumns(reportTable, 3);
                DataRow row;
                object rundatevalue = null;
                try
                {
                    rundatevalue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }
                // Uses the same query selector 9 as the general listing, so each returned object
                // describes one group.
                objPSObjectCollection = ConnecttoServerPS(UserName, Password, 9, ObjectName, grpTyped, runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);

                if (objPSObjectCollection != null && objPSObjectCollection.Count > 0)
                {
                    foreach (PSObject psObject in objPSObjectCollection)
                    {

                        // EmailAddresses is expected to be a PSObject wrapping an ArrayList. If
                        // either cast yields null, the Count below throws and the outer catch ends
                        // the whole collection, while finally still stores rows gathered so far.
                        ArrayList emailAddress = (((psObject.Properties["EmailAddresses"]).Value as PSObject).BaseObject as ArrayList);
                        if (emailAddress.Count > 0)
                        {
                            foreach (string Emails in emailAddress)
                            {
                                try
                                {
                                    // Splitting with a count of 2 cuts only at the first colon:
                                    // "abc:def:ghi" gives type "abc" and address "def:ghi". An
                                    // entry without a colon gives one part and is skipped.
                                    string[] EmailAddress = Emails.Split(new char[] { ':' }, 2);
                                    if (EmailAddress.Length == 2)
                                    {
                                        row = reportTable.NewRow();
                                        // Object Path takes DistinguishedName here, unlike the
                                        // general report, which uses PrimarySmtpAddress.
                                        row["Object Path"] = psObject.Properties["DistinguishedName"].Value;
                                        row["Object Name"] = psObject.Properties["Name"].Value;
                                        row["Display Name"] = psObject.Properties["DisplayName"].Value;
                                        row["Alias"] = psObject.Properties["Alias"].Value;
                                        row["Email Address Type"] = EmailAddress[0];
                                        row["Email Address"] = EmailAddress[1];
                                        row["Timestamp"] = Timestamp;
                                        row["SessionIndex"] = sessionIndex;
                                        row["CurrentDate"] = rundatevalue;
                                        reportTable.Rows.Add(row);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupEmail", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", excp.Message);
            }
            finally
            {
                try
                {
                    // Same write rule as the other group methods: SQL Server needs at least one
                    // row, while Access and SQLite read reportTable directly.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }

                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName); ;
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName); ;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionGroupGeneral", "SqlCopy-Method " + ex.Message);
                }

                try
                {
                    // Releases the table so the next group method starts empty.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                { }
            }
        }

        #endregion
    }

    #endregion
}
