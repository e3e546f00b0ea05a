/*
 * Builds an Exchange report of mail that reached distribution-group members, stores it in a
 * database table keyed by a run number, and later reads stored outbound rows back for export.
 * EnumerateDistributionInboundGroup picks the table engine from the code that GetDatabaseSettings
 * returns (0 OLE DB, 1 SQL Server, 2 SQLite). It then reads each selected group's members from the
 * group cache, impersonates each member, pages through their Inbox and its subfolders, and keeps
 * matching items. IsGroupMemberItem and IsWithinDateRange decide which items become rows, and
 * AppendSubFolderItems adds subfolder rows to the same DataTable through a ref parameter.
 * FillDistributionOutbound is separate: it runs one session-scoped query and passes any rows to
 * DispatchExports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using ExchgTaskRunner;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using IxneVio;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// dicSelection is read as pairs whose Value names the group (used for the cache lookup,
        /// the search filter and the Group Name column) and whose Key is written to the To column;
        /// xmlData supplies the date rule, the columns to keep and the export switches.
        /// </summary>
        public void EnumerateDistributionInboundGroup(string UserName, string Password, System.Collections.Generic.Dictionary<string, string> dicSelection, XmlDetails xmlData)
        {
        short sDBType = 0;
   int iSessionID =0;
   string strObjSETablename = "GetDistributionInbound_tbl";
    object iCurrentSessionId = "";
   DataTable dtDistributionGroup = new DataTable();
   Dictionary<string, string> dicFilterBasedOnDate = new Dictionary<string, string>();
   // The date dictionary always holds exactly one entry. A two-sided range is stored as "start &
   // end" for IsWithinDateRange to split on '&'. A one-sided rule whose text contains "or" stores
   // only the start date.
   if (!xmlData.DateSeries.Contains("or"))
            dicFilterBasedOnDate.Add(xmlData.StartDate+" & "+xmlData.EndDate, xmlData.DateSeries);
            else
            dicFilterBasedOnDate.Add(xmlData.StartDate.ToString(), xmlData.DateSeries);
          ExchangeService service = CreateExchangeService();
   object cnn = GetDatabaseSettings(ref sDBType);
          // A single timestamp is taken once here, so every row written in this run gets the same
          // Refreshed On value.
          object CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                // Each engine branch follows the same pattern: create the table with 16 columns if
                // it is absent, otherwise read the highest stored SessionID so that this run can
                // take the next number.
                if (sDBType == 0)
                {
                    OleDbConnection conn = (OleDbConnection)cnn;
                    if (!DoesTableExistInDatabase(strObjSETablename, new SqlConnection(), conn, new SQLiteConnection(), 0))
                {
                    // OLE DB gets LONGTEXT columns while the SQL Server and SQLite branches use
                    // nvarchar. The column names must stay in step with the DataTable built below
                    // and with WriteToDatabase.
                    using (OleDbCommand cmdDistributionGroup = new OleDbCommand("CREATE TABLE [" + strObjSETablename + "] ([Group Name] LONGTEXT, [Display Name] LONGTEXT, [Mail Address] LONGTEXT, [Subject] LONGTEXT, [From] LONGTEXT, [To] LONGTEXT, [Received Date] datetime, [Sent Date] datetime, [Folder Name] LONGTEXT, [Folder Path] LONGTEXT, [Size(KB)] LONGTEXT, [HasAttachments] LONGTEXT, [Last Modified Date] datetime, [Last Modified By] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", conn))
                    {
                        cmdDistributionGroup.ExecuteNonQuery();
                    }
                }
                else
                {
                        // MAX returns DBNull when the table exists but is empty, and DBNull
                        // converts to an empty string in the check below.
                        using (OleDbCommand CmdCheckSessionValue = new OleDbCommand( "select MAX([SessionID]) from "+strObjSETablename+"", conn))
                        {
                            iCurrentSessionId = CmdCheckSessionValue.ExecuteScalar();
                        }
                }
            }
                else if (sDBType == 1)
                {
                    SqlConnection conn = (SqlConnection)cnn;
                    if (!DoesTableExistInDatabase(strObjSETablename,  conn, new OleDbConnection(), new SQLiteConnection(), 1))
                    {
                        using (SqlCommand cmdDistributionGroup = new SqlCommand(@"CREATE TABLE " + strObjSETablename + @" ([Group Name] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [From] [nvarchar](max) NULL, [To] [nvarchar](max) NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Size(KB)] [nvarchar](max) NULL, [HasAttachments] [nvarchar](max) NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", conn))
                        {
                            cmdDistributionGroup.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand CmdCheckSessionValue = new SqlCommand("select MAX([SessionID]) from " + strObjSETablename + "", conn))
                        {
                            iCurrentSessionId = CmdCheckSessionValue.ExecuteScalar();
                        }
                    }
                }
                else if (sDBType == 2)
                {
                    SQLiteConnection conn = (SQLiteConnection)cnn;
                    if (!DoesTableExistInDatabase(strObjSETablename, new SqlConnection(), new OleDbConnection(), conn, 2))
                    {
                        using (SQLiteCommand cmdDistributionGroup = new SQLiteCommand(@"CREATE TABLE " + strObjSETablename + @" ([Group Name] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Mail Address][nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", conn))
                        {
                            cmdDistributionGroup.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand CmdCheckSessionValue = new SQLiteCommand("select MAX([SessionID]) from " + strObjSETablename + "", conn))
                        {
                            iCurrentSessionId = CmdCheckSessionValue.ExecuteScalar();
                        }
                    }
                }
                // The value stays as the initial "" when the table was just created and is DBNull
                // when the table is empty, so both cases start at 1. Otherwise the next run number
                // is the maximum plus one, e.g. a stored maximum of 7 gives 8. A SQLite result
                // arrives as a long, and int.Parse of its text handles it.
                if (!String.IsNullOrEmpty(iCurrentSessionId.ToString()))
            {
                    iSessionID = int.Parse(iCurrentSessionId.ToString());
                    iSessionID++;
                     }
                     else
                iSessionID = 1;
            // These in-memory columns mirror the table schema so that the whole table can be
            // written in one call. SessionID is made an Int32 column, and every other column is
            // left as string.
            dtDistributionGroup = new DataTable();
            dtDistributionGroup.Columns.Add("Group Name");
            dtDistributionGroup.Columns.Add("Display Name");
            dtDistributionGroup.Columns.Add("Mail Address");
            dtDistributionGroup.Columns.Add("Subject");
            dtDistributionGroup.Columns.Add("From");
            dtDistributionGroup.Columns.Add("To");
            dtDistributionGroup.Columns.Add("Received Date");
            dtDistributionGroup.Columns.Add("Sent Date");
            dtDistributionGroup.Columns.Add("Folder Name");
            dtDistributionGroup.Columns.Add("Folder Path");
            dtDistributionGroup.Columns.Add("Size(KB)");
            dtDistributionGroup.Columns.Add("HasAttachments");
            dtDistributionGroup.Columns.Add("Last Modified Date");
            dtDistributionGroup.Columns.Add("Last Modified By");
            dtDistributionGroup.Columns.Add("SessionID");
                    dtDistributionGroup.Columns["SessionID"].DataType = typeof(Int32);
                    dtDistributionGroup.Columns.Add("Refreshed On");
                    // Each group gets its own try block, so a failure in one group is logged and
                    // the loop moves on to the next selection.
                    foreach (KeyValuePair<string, string> grpChoice in dicSelection)
            {
                try
                {
                           DataTable dtDistributionGroupMembers = new DataTable();
                        
                         if (sDBType == 0)
                    {
                        OleDbConnection conn = (OleDbConnection)cnn;
                        // Reads member addresses only from the latest Session Index in
                        // Cache_GroupUsers. The OLE DB command binds the ? placeholder by
                        // position, so the parameter name does not matter there, while SQL Server
                        // and SQLite bind @ObjectType by name. A null group value is sent as an
                        // empty string.
                        using (OleDbCommand cmdDistributionGroupMembers = new OleDbCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = ?", conn))
                        {
                            cmdDistributionGroupMembers.Parameters.AddWithValue("@ObjectType", grpChoice.Value ?? string.Empty);
                            using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmdDistributionGroupMembers))
                            {
                                adapter.Fill(dtDistributionGroupMembers);
                            }
                        }
                    }
                    else if (sDBType == 1)
                    {
                        SqlConnection conn = (SqlConnection)cnn;
                        using (SqlCommand cmdDistributionGroupMembers = new SqlCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = @ObjectType", conn))
                        {
                            cmdDistributionGroupMembers.Parameters.AddWithValue("@ObjectType", grpChoice.Value ?? string.Empty);
                            using (SqlDataAdapter adapter = new SqlDataAdapter(cmdDistributionGroupMembers))
                            {
                                adapter.Fill(dtDistributionGroupMembers);
                            }
                        }
                    }
                    else if (sDBType == 2)
                    {
                        SQLiteConnection conn = (SQLiteConnection)cnn;
                        using (SQLiteCommand cmdDistributionGroupMembers = new SQLiteCommand("select [E-mail Address] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers]) and [ObjectType] = @ObjectType", conn))
                        {
                            cmdDistributionGroupMembers.Parameters.AddWithValue("@ObjectType", grpChoice.Value ?? string.Empty);
                            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmdDistributionGroupMembers))
                            {
                                adapter.Fill(dtDistributionGroupMembers);
                            }
                        }
                    }
                    // The cache columns are reduced to a plain list of member addresses, and each
                    // address is searched separately through the one shared ExchangeService.
                    List<string> ListDG = dtDistributionGroupMembers.AsEnumerable().Select(dr => dr.Field<string>("E-mail Address")).ToList();
                    foreach (string dGmember in ListDG)
                    {

                        try
                        {

                            // ImpersonatedUserId is changed on the shared service for each member,
                            // so every later Bind and FindItems call runs against that member's
                            // mailbox until the next iteration changes it again.
                            if (TryImpersonateUser(service, dGmember))
                            {
                                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, dGmember);
                                try
                                {
                                    // Remove comes before Add because adding a header name that
                                    // already exists from the previous member would fail. Any
                                    // error here is swallowed so that the mailbox search still
                                    // goes ahead.
                                    service.HttpHeaders.Remove("X-AnchorMailbox");
                                    service.HttpHeaders.Add("X-AnchorMailbox", dGmember);
                                }
                                catch { }
                            }
                            else
                            {
                                // When impersonation is refused, the only member still searched is
                                // the connecting account itself (compared without regard to case),
                                // and that search runs without impersonation. Every other member
                                // is skipped.
                                service.ImpersonatedUserId = null;
                                if (!string.Equals(dGmember, UserName, StringComparison.OrdinalIgnoreCase))
                                    continue;
                            }
                            // The extended property is requested on both the folder and the items.
                            // Only the subfolder path column reads it back, through
                            // TryGetProperty.
                            ExtendedPropertyDefinition PidTagDistinguishedName = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                            PropertySet isetting = new PropertySet(BasePropertySet.FirstClassProperties);
                            isetting.Add(PidTagDistinguishedName);
                            Folder folderview = Folder.Bind(service, WellKnownFolderName.Inbox, isetting);
                            int offSet = 0;
                            // Items are fetched in pages of 1000 starting at offset 0. The offset
                            // is advanced after each page until the server reports no more items.
                            ItemView view = new ItemView(1000, offSet);
                            PropertySet emailItemsPropertySetInboxfolder = new PropertySet(BasePropertySet.FirstClassProperties); 
                            emailItemsPropertySetInboxfolder.Add(PidTagDistinguishedName);
                            view.PropertySet = emailItemsPropertySetInboxfolder;
                            // The server-side filter keeps only items whose DisplayTo contains the
                            // whole group value. IsGroupMemberItem then applies the finer checks
                            // on the client.
                            SearchFilter collectionview = new SearchFilter.ContainsSubstring(ItemSchema.DisplayTo, grpChoice.Value );
                            FindItemsResults<Item> filteredEmailItems;
                            do
                            {
                            filteredEmailItems = folderview.FindItems(collectionview, view);
                            // IsGroupMemberItem runs inside this enumeration and outside the
                            // per-item try, so an exception it throws ends this member's search
                            // and is logged under "II".
                            foreach (var item in filteredEmailItems.AsEnumerable().Where(item => IsGroupMemberItem(item, grpChoice.Value, dGmember)))
                            {
                                try
                                {


                                    DataRow dr = dtDistributionGroup.NewRow();
                                    EmailMessage objEmail = item as EmailMessage;
                                    dr["Group Name"] = grpChoice.Value;
                                    // ReceivedRepresenting is already known to be non-null here
                                    // because IsGroupMemberItem rejects items without it. From is
                                    // not checked, and a missing From fails this row, which the
                                    // handler below logs as "I".
                                    dr["Display Name"] = objEmail.ReceivedRepresenting.Name;
                                    dr["Mail Address"] = dGmember;
                                    dr["Folder Name"] = folderview.DisplayName;
                                    // Inbox rows get a path built as a backslash plus the folder's
                                    // display name, while subfolder rows take their path from the
                                    // extended property.
                                    dr["Folder Path"] = "\\" + folderview.DisplayName;
                                    dr["From"] = objEmail.From.Name.ToString();
                                    dr["To"]= grpChoice.Key;
                                    try
                                    {
                                        // Single quotes are doubled. A null Subject makes Replace
                                        // throw, and the empty catch leaves the Subject cell empty
                                        // instead of dropping the row.
                                        dr["Subject"] = objEmail.Subject.Replace("'", "''");
                                    }
                                    catch (Exception) { }
                                    // Bytes are converted to kilobytes with two decimals, e.g.
                                    // 2560 bytes gives 2.5 and 1500 bytes gives 1.46.
                                    dr["Size(KB)"] = Math.Round(objEmail.Size / 1024.0, 2);
                                    dr["HasAttachments"] = (objEmail.HasAttachments).ToString();
                                    // The stored dates are converted to local time and then to
                                    // text, while the date filter below compares the unconverted
                                    // DateTimeReceived.
                                    dr["Received Date"] = ((objEmail.DateTimeReceived).ToLocalTime()).ToString();
                                    dr["Sent Date"] = ((objEmail.DateTimeSent).ToLocalTime()).ToString();
                                    dr["Last Modified Date"] = ((objEmail.LastModifiedTime).ToLocalTime()).ToString();
                                    dr["Last Modified By"] = objEmail.LastModifiedName;
                                    dr["SessionID"] = iSessionID;
                                    dr["Refreshed On"] = CurrentDate;
                                    // A row is fully built before the date test, and a row that
                                    // fails the test is simply never added to the table.
                                    if (IsWithinDateRange(objEmail.DateTimeReceived, dicFilterBasedOnDate))
                                    {
                                        dtDistributionGroup.Rows.Add(dr);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateDistributionInboundGroup - I", ex.Message);
                                }
                            }
                            // The offset moves forward by the number of items actually returned,
                            // so the last short page ends the loop once MoreAvailable is false.
                            view.Offset += filteredEmailItems.Items.Count;
                            } while (filteredEmailItems.MoreAvailable);
                            // Subfolders are searched only after the Inbox pages are finished.
                            // Their rows go into the same table, with the same run number and
                            // timestamp.
                            if (folderview.ChildFolderCount > 0)
                            {
                                AppendSubFolderItems(service,folderview, ref dtDistributionGroup, collectionview, grpChoice.Value, dGmember, grpChoice.Key, iSessionID, CurrentDate, dicFilterBasedOnDate);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateDistributionInboundGroup - II", ex.Message);
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateDistributionInboundGroup", ex.Message);
                }
            }
            // Nothing is written or exported when no item in any group passed the filters.
            if (dtDistributionGroup.Rows.Count != 0)
            {
                try
                {
                     // The full table, including SessionID and Refreshed On, is written before any
                     // columns are removed. Trimming first would drop fields the database schema
                     // expects.
                     WriteToDatabase(cnn, dtDistributionGroup,strObjSETablename);  
                    // What remains after this is the 14 report columns. Every one of them not
                    // named in the comma-separated strCustomFields1 list is then removed.
                    dtDistributionGroup.Columns.RemoveColumns(new string[] { "Refreshed On", "SessionID" });
                    List<string> removeCustomList = dtDistributionGroup.Columns.Cast<DataColumn>().Select(p => p.ColumnName).ToList();
                    // For example, "Subject, From" is trimmed to Subject and From. Both are taken
                    // off the removal list, so the report keeps only those two columns. A name
                    // that matches no column is ignored.
                    foreach (string retainField in xmlData.strCustomFields1.Split(','))
                    {
                        removeCustomList.Remove(retainField.Trim());
                    }
                    string[] customFieldReport = removeCustomList.ToArray();
                    dtDistributionGroup.Columns.RemoveColumns(customFieldReport);
                    // Local export and email export are separate switches, so either one, both or
                    // neither may run on the same trimmed table.
                    if (xmlData.ExportChecked == true)
                        ExportToLocal(xmlData, dtDistributionGroup, xmlData.ReportHeader, "");
                    if (xmlData.EmailChecked == true)
                        ExportByEmail(xmlData, dtDistributionGroup, xmlData.ReportHeader, "");
                }
                catch (System.Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateDistributionInboundGroup - III", ex.Message);
                }
            }
        }
        /// <summary>
        /// Adds matching items from all folders below rootfolder into the caller's DataTable, which
        /// is passed by ref. It uses the same filter, member test, date rule, run number and
        /// timestamp as the Inbox pass.
        /// </summary>
        private void AppendSubFolderItems(Microsoft.Exchange.WebServices.Data.ExchangeService service,Folder rootfolder, ref DataTable dtDistributionGroup, SearchFilter emailfilter, string grpChoiceValue, string dGmember, string grpChoiceKey, int iSessionID, object CurrentDate, Dictionary<string, string> dicFilterBasedOnDate)
        {
            try
            {
                
                ExtendedPropertyDefinition PidTagDistinguishedName = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                int offSet = 0;
                ItemView view = new ItemView(1000, offSet);
                PropertySet emailItemsPropertySetFolder = new PropertySet(BasePropertySet.FirstClassProperties);
                emailItemsPropertySetFolder.Add(PidTagDistinguishedName);
                view.PropertySet = emailItemsPropertySetFolder;
                FolderView folderView = new FolderView(1000);
                // A deep traversal returns nested folders at every level from one FindFolders
                // call, so no recursion is needed. Only one page of up to 1000 folders is
                // requested.
                folderView.Traversal = FolderTraversal.Deep;
                PropertySet propertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                propertySet.Add(PidTagDistinguishedName);
                folderView.PropertySet = propertySet;
                FindFoldersResults subFolders = rootfolder.FindFolders(folderView);
                foreach (Folder subFolder in subFolders)
                {
                    // The same ItemView is reused for every subfolder, so its offset must go back
                    // to zero before each folder is paged.
                    view.Offset = 0;
                    FindItemsResults<Item> allItemsInFolder;
                    do
                    {
                    allItemsInFolder = subFolder.FindItems(emailfilter, view);
                    foreach (Item item in allItemsInFolder)
                    {
                        // Here the member test runs inside the loop and outside the per-item try.
                        // An exception from it therefore ends the whole subfolder pass and is
                        // logged as "II".
                        if (!IsGroupMemberItem(item, grpChoiceValue, dGmember))
                            continue;
                        try
                        {
                            DataRow dr = dtDistributionGroup.NewRow();
                            EmailMessage objEmail = item as EmailMessage;
                            dr["Group Name"] = grpChoiceValue;
                            dr["Display Name"] = objEmail.ReceivedRepresenting.Name;
                            dr["Mail Address"] = dGmember;
                            dr["Folder Name"] = subFolder.DisplayName;
                            object folderPath;
                            // When the folder lacks the extended property, the path is stored as
                            // an empty string rather than left null.
                            if (subFolder.TryGetProperty(PidTagDistinguishedName, out folderPath))
                            {
                                dr["Folder Path"] = folderPath;
                            }
                            else
                            {
                                dr["Folder Path"]  = "";
                            }
                            dr["From"] = objEmail.From.Name.ToString();
                            dr["To"] = grpChoiceKey;
                            try
                            {
                                dr["Subject"] = objEmail.Subject.Replace("'", "''");
                            }
                            catch (Exception) { }
                            dr["Size(KB)"] = Math.Round(objEmail.Size / 1024.0, 2);
                            dr["HasAttachments"] = (objEmail.HasAttachments).ToString();
                            dr["Received Date"] = ((objEmail.DateTimeReceived).ToLocalTime()).ToString();
                            dr["Sent Date"] = ((objEmail.DateTimeSent).ToLocalTime()).ToString();
                            dr["Last Modified Date"] = ((objEmail.LastModifiedTime).ToLocalTime()).ToString();
                            dr["Last Modified By"] = objEmail.LastModifiedName;
                            // The name differs in case from the "SessionID" column, and
                            // DataColumnCollection name lookup falls back to a case-insensitive
                            // match, so this still sets that column.
                            dr["SessionId"] = iSessionID;
                            dr["Refreshed On"] = CurrentDate;
                            if (IsWithinDateRange(objEmail.DateTimeReceived, dicFilterBasedOnDate))
                            {
                                dtDistributionGroup.Rows.Add(dr);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SubFolderEnumeration - I", ex.Message);
                        }
                    }
                    // Same paging rule as the Inbox pass: advance by the number of items returned
                    // and stop when MoreAvailable is false.
                    view.Offset += allItemsInFolder.Items.Count;
                    } while (allItemsInFolder.MoreAvailable);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SubFolderEnumeration - II", ex.Message);
            }
        }
        /// <summary>
        /// An item qualifies only if it is an EmailMessage with a ReceivedRepresenting value and at
        /// least one To recipient. CheckCondition must also accept the two halves of the group
        /// value, and the first To address must equal the member's address exactly, with case
        /// counting.
        /// </summary>
        private bool IsGroupMemberItem(Item item, string grpChoiceValue, string dGmember)
        {
            EmailMessage objEmail = item as EmailMessage;
            if (objEmail == null || objEmail.ReceivedRepresenting == null || objEmail.ToRecipients == null || objEmail.ToRecipients.FirstOrDefault() == null)
                return false;
            // The group value must contain " && " so that two parts exist. Without it, indexing
            // the second part throws IndexOutOfRangeException.
            string[] groupParts = grpChoiceValue.Split(new[] { " && " }, StringSplitOptions.None);
            return CheckCondition(objEmail.ReceivedRepresenting.Address, objEmail.ReceivedRepresenting.Name, groupParts[0], groupParts[1]) == true && dGmember == objEmail.ToRecipients.FirstOrDefault().Address;
        }
        /// <summary>
        /// Reads the single entry built in EnumerateDistributionInboundGroup and applies it to the
        /// received date, returning false unless the rule is met.
        /// </summary>
        private bool IsWithinDateRange(DateTime receivedDate, Dictionary<string, string> dicFilterBasedOnDate)
        {
            bool isExecutable = false;
            KeyValuePair<string, string>DateSeries = dicFilterBasedOnDate.FirstOrDefault();
            // The switch matches the series text exactly, with case counting. "On or before" and
            // "On or after" compare against the single stored date, with the boundary included.
            switch (DateSeries.Value.ToString())
            {
                case "On or before":
                    if (receivedDate <= Convert.ToDateTime(DateSeries.Key.ToString()))
                    {
                        isExecutable = true;
                    }
                    break;
                case "On or after":
                    if (receivedDate >= Convert.ToDateTime(DateSeries.Key.ToString()))
                    {
                        isExecutable = true;
                    }
                    break;

                // Any other text is treated as a range whose key is split on '&' and parsed with
                // Convert.ToDateTime under the current culture, both ends included. Text that
                // contains "or" but matches neither case reaches here with a key that has no '&',
                // so indexing the second part throws.
                default:
                    if (receivedDate >= Convert.ToDateTime(DateSeries.Key.ToString().Split('&')[0].ToString()) && receivedDate <= Convert.ToDateTime(DateSeries.Key.ToString().Split('&')[1].ToString()))
                    {
                        isExecutable = true;
                    }
                    break;
            }
            
            return isExecutable;
        }
        /// <summary>
        /// Reads one run's rows from the outbound table and passes them to DispatchExports.
        /// strQuery, when given, is an extra condition joined to the session filter with "and".
        /// </summary>
        public void FillDistributionOutbound(object DBDate, String strQuery, int sessionID, XmlDetails xmlData)
        {
            DataTable dt = new DataTable();

            string strObjSETablename = "GetDistributionOutbound_tbl";
            // For sessionID 5 and an extra condition "[Subject] <> ''", the final text is "select
            // * from GetDistributionOutbound_tbl where [SessionID] = 5 and [Subject] <> ''". The
            // condition is concatenated into the SQL as written.
            if (String.IsNullOrEmpty(strQuery))
            {
                strQuery = @"select * from " + strObjSETablename + " where [SessionID] = " + sessionID + "";
            }
            else
            {
                strQuery = @"select * from " + strObjSETablename + " where [SessionID] = " + sessionID + " and " + strQuery + "";
            }
            short sDBType = 0;
            object cnn = GetDatabaseSettings(ref sDBType);
            // The calling thread is blocked for one second before the query runs, on every call.
            System.Threading.Thread.Sleep(1000);
            if (sDBType == 0)
            {
                OleDbConnection conn = (OleDbConnection)cnn;
                using (OleDbCommand command = new OleDbCommand(strQuery, conn))
                {
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                    {
                        adapter.Fill(dt);
                    }
                }
            }
            else if (sDBType == 1)
            {
                SqlConnection conn = (SqlConnection)cnn;
                using (SqlCommand command = new SqlCommand(strQuery, conn))
                {
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dt);
                    }
                }
            }
            else if (sDBType == 2)
            {
                SQLiteConnection conn = (SQLiteConnection)cnn;
                using (SQLiteCommand command = new SQLiteCommand(strQuery, conn))
                {
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                    {
                        adapter.Fill(dt);
                    }
                }
            }
            // Exports are dispatched only when the query returned at least one row. An empty
            // result ends the call silently.
            if (dt.Rows.Count != 0)
                DispatchExports(xmlData, xmlData.ReportHeader, dt);
        }
    }
}
