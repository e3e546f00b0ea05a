/*
 * Collects mailbox delivery settings through PowerShell into an in-memory report table and writes
 * them to SQL Server, Access or SQLite. It also walks the Sent Items folder tree of each delegate
 * from GetNonOwnerPermissions and inserts one row per matching item. GetMailUserExSettings fills
 * the shared reportTable field, then its finally block persists and discards whatever rows exist,
 * even after a failure. GetSendAsMailItems connects once per delegate and hands the root folder
 * and each subfolder to WriteSendAsItemsToDb. That method pages through items and issues one
 * parameterized INSERT per item, built with GetParameterList and AddParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Globalization;
using System.Resources;
using System.Reflection.Emit;
using System.Data.SqlClient;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Data;
using Microsoft.Exchange.WebServices.Data;


namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Gets the mail user ex settings.
        /// </summary>
        /// <param name="UserName">Name of the User.</param>
        /// <param name="Password">The Password.</param>
        /// <param name="TableName">Name of the Table.</param>
        /// <param name="ObjectPath">The Object Path.</param>
        /// <param name="ObjectName">Name of the Object.</param>
        /// <param name="runspace">The runspace.</param>
        /// <param name="ForAllMailbox">If set to <c>true</c> [For All Mailbox].</param>
        /// <param name="Connection">The Database connection</param>
        public void GetMailUserExSettings(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, 
            bool ForAllMailbox, SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Exceptions here are logged by the catch below, but the finally block still persists
            // any rows added before the failure.
            try
            {
                //Columns for the table

                reportTable = new DataTable();
                // Every column name assigned in the loop must exist in the schema this call
                // builds; otherwise the DataRow indexer throws and the remaining objects are
                // skipped.
                AddReportColumns(reportTable, 8);


                // fill data

                DataRow dr;
                // A null or empty result adds no rows, but the finally block still runs the
                // database step.
                var userCollection = ConnecttoServerPS(UserName, Password, 8, ObjectName, "", runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                if (userCollection != null && userCollection.Count > 0)
                {
                    object dt1 = null;
                    try
                    {
                        // Captured once, so every row from this run shares the same CurrentDate;
                        // if the conversion throws, dt1 stays null.
                        dt1 = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch { }

                    // One row per returned object. Properties["X"] yields no entry when the object
                    // lacks that property, so reading .Value would throw and end the loop early.
                    foreach (PSObject PS in userCollection)
                    {
                        // creates a new row in the format of the Table
                        dr = reportTable.NewRow();

                        // fills the columns with the data

                        dr["Object Path"] = PS.Properties["DistinguishedName"].Value;
                        dr["Object Name"] = PS.Properties["Name"].Value;
                        dr["Display Name"] = PS.Properties["DisplayName"].Value;   // 3
                        dr["Alias"] = PS.Properties["Alias"].Value;   // 4
                        dr["E-mail"] = PS.Properties["PrimarySmtpAddress"].Value;   // 5
                        dr["RecipientType"] = PS.Properties["RecipientType"].Value;   // 6
                        // Calling ToString() on these values throws when the value is null. The
                        // exception reaches the outer catch, but rows already added are still
                        // written in finally.
                        dr["Outgoing Message Size (KB)"] = PS.Properties["MaxSendSize"].Value.ToString();   // 7
                        dr["Incoming Message Size (KB)"] = PS.Properties["MaxReceiveSize"].Value.ToString();   // 8
                        dr["Accept Messages From"] = PS.Properties["AcceptMessagesOnlyFrom"].Value;   // 9
                        dr["Reject Messages From"] = PS.Properties["RejectMessagesFrom"].Value;   // 10
                        dr["Require That All Senders Are Authenticated"] = PS.Properties["RequireSenderAuthenticationEnabled"].Value;   // 11
                        dr["Forwarding Address To"] = PS.Properties["ForwardingAddress"].Value;   // 12
                        dr["Give Send On Behalf Of Permission To"] = PS.Properties["GrantSendOnBehalfTo"].Value.ToString();   // 13

                        dr["Deliver Messages To Both Forwarding Address And Mailbox"] = PS.Properties["DeliverToMailboxAndForward"].Value;   // 14
                        dr["Recipient Limits"] = PS.Properties["RecipientLimits"].Value;   // 15
                        dr["Mailboxes hidden from Address Book"] = PS.Properties["HiddenFromAddressListsEnabled"].Value;   // 16                        
                        // Timestamp and the sessionIndex field tag each row with the run it
                        // belongs to.
                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = dt1;

                        // adds the row
                        reportTable.Rows.Add(dr);
                    }
                }
                // Returning from inside try still executes the finally block, so the data is
                // persisted on both the success and error paths.
                return;

            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailUserExSettings", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // Only the SQL Server path checks for an empty table. The Access and SQLite
                    // calls receive just the connection and table name and run before reportTable
                    // is cleared below.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A persistence failure is logged separately from collection errors, using the
                    // "SqlCopy-Method" prefix.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailUserExSettings", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing and nulling the shared field makes the next call start from a
                    // freshly built table.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                { }
            }
        }

        /// <summary>
        /// Float division, e.g. 2048 bytes gives 2.0 and 1536 gives 1.5.
        /// </summary>
        private static float ConvertBytesToKilobytes(long i)
        {
            try { return (i / 1024f); }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertBytesToKilobytes", ex.Message);
                return 0;
            }

        }

        /// <summary>
        /// Processes delegates one after another, awaiting each connection, so folders and inserts
        /// for one delegate finish before the next begins.
        /// </summary>
        public async System.Threading.Tasks.Task GetSendAsMailItems(string UserName, string Password, string TableName, string EMailAddress, string ObjectPath,
            string ObjectName, string ReportId,
            SqlConnection Connection, Dictionary<short, string[]> dicProxy, SearchFilter.SearchFilterCollection ItemSearchFilterCollection,
            System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp)
        {
            // Extended MAPI properties are requested by tag so that folder path and sender name
            // come back with the folder and item loads, without extra binds.
            ExtendedPropertyDefinition PR_Folder_Path = new ExtendedPropertyDefinition(0x6675, MapiPropertyType.String);
            ExtendedPropertyDefinition PR_SENDER_NAME = new ExtendedPropertyDefinition(0xC1A, MapiPropertyType.String);

            Folder oInbox;

            // First-class properties plus the folder path, so each folder returned by FindFolders
            // already carries its path.
            PropertySet propSetFolderRead = new PropertySet(BasePropertySet.FirstClassProperties);
            propSetFolderRead.Add(PR_Folder_Path);

            // A page size of int.MaxValue with Deep traversal asks for the whole subtree in a
            // single FindFolders call; unlike items, folders are not paged.
            FolderView fView = new FolderView(int.MaxValue);
            fView.Traversal = FolderTraversal.Deep;
            fView.PropertySet = propSetFolderRead;

            // Each entry supplies the SmtpAddress and DisplayName used to open that delegate's
            // mailbox and label its rows.
            List<NonOwnerPermissionsCollection> permUserCol = GetNonOwnerPermissions(ObjectName, EMailAddress, UserName, Password, dicProxy);

            // The filter is built once from the full delegate list and reused for every folder of
            // every delegate.
            SearchFilter dateRangeFilter = BuildSearchFilter(permUserCol, ObjectName, EMailAddress);

            for (int i = 0; i < permUserCol.Count; i++)
            {
                // The per-delegate try means a failed connection or folder listing is logged and
                // the loop moves on to the next delegate.
                try
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", string.Format("Current User: {0}", permUserCol[i].SmtpAddress));

                    // Opens the delegate's Sent Items folder; a null result skips that delegate
                    // without logging.
                    oInbox = await ConnectExchService(UserName, Password, permUserCol[i].SmtpAddress, dicProxy, ENUM_FOLDER_TYPE.SentItems);

                    if (oInbox != null)
                    {
                        object objPath1 = null;
                        // TryGetProperty leaves the out value null when the property is absent,
                        // and casting null to string yields null.
                        oInbox.TryGetProperty(PR_Folder_Path, out objPath1);
                        string basePath1 = (string)objPath1;

                        // The root is processed separately because FindFolders returns only
                        // descendants of oInbox, not oInbox itself.
                        WriteSendAsItemsToDb(oInbox, PR_Folder_Path, PR_SENDER_NAME, dateRangeFilter, DBType,
                                 TableName, ObjectName, Connection, oledbconn, sqliteConn, EMailAddress, Timestamp, permUserCol[i].DisplayName, permUserCol[i].SmtpAddress, String.Format(@"\{0}", oInbox.DisplayName));

                        foreach (Folder folder in oInbox.FindFolders(fView))
                        {
                            object objFolderPath = null;
                            // Read the same way as for the root; a folder without the property
                            // gives a null path.
                            folder.TryGetProperty(PR_Folder_Path, out objFolderPath);
                            string folderPath = (string)objFolderPath;

                            WriteSendAsItemsToDb(folder, PR_Folder_Path, PR_SENDER_NAME, dateRangeFilter, DBType,
                             TableName, ObjectName, Connection, oledbconn, sqliteConn, EMailAddress, Timestamp, permUserCol[i].DisplayName, permUserCol[i].SmtpAddress, folderPath);
                        }
                    } 
                }
                catch (Exception exc)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", exc.Message);
                }
            }
        }

        /// <summary>
        /// Rows carry the mailbox address, the sender name, the folder display name and item
        /// details. Each item is inserted immediately rather than buffered, so a failure midway
        /// keeps the rows already written.
        /// </summary>
        private void WriteSendAsItemsToDb(Folder fldr, ExtendedPropertyDefinition PR_Folder_Path, ExtendedPropertyDefinition PR_SENDER_NAME, SearchFilter seachFilter, short DBType,
                                 string TableName, string ObjectName, SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, string EMailAddress, string Timestamp, string delegateUsername, string delegateUserEmail, string foldPath)
        {
            try
            {
                // The display name, not the full path, is written into every row's folder column.
                var filterFolderName = fldr.DisplayName;

                object dt1 = null;
                try
                {
                // One timestamp per folder. If conversion fails, dt1 stays null and
                // Convert.ToString later turns it into an empty string.
                dt1 = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", ex.Message);
                }

                // Paging example: with 2500 matching items the loop requests offsets 0, 1000 and
                // 2000, and MoreAvailable turns false after the third page.
                int itemCnt = 0, offset = 0, pageSize = 1000;
                FindItemsResults<Item> results = null;

                do
                {
                    ItemView view = new ItemView(pageSize, offset);

                    PropertySet propSet = new PropertySet(BasePropertySet.FirstClassProperties);
                    propSet.Add(PR_SENDER_NAME);
                    view.PropertySet = propSet;

                    // The search filter is applied on the server; if this call throws, the outer
                    // catch abandons the rest of this folder.
                    results = fldr.FindItems(seachFilter, view);

                    // TotalCount is the number of matches in the whole folder, not in this page,
                    // and that same figure is stored in each row.
                    itemCnt = results.TotalCount;

                    // Logged once per page, so a folder of 2500 matches writes this message three
                    // times.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteSendAsItemsToDb", string.Format("Total count in the folder {0} is {1}", filterFolderName, itemCnt));

                    if (results.TotalCount > 0)
                    {
                        foreach (Item item in results)
                        {
                            try
                            {
                                object ownerEmailaddress1 = null;
                                // Sender name; when the item lacks it the value stays null and
                                // AddParameters later stores it as an empty string.
                                item.TryGetProperty(PR_SENDER_NAME, out ownerEmailaddress1);

                                string ownerEmailaddress = (string)ownerEmailaddress1;

                                string LastModifiedTime = null;

                                try
                                {
                                    // If reading LastModifiedTime throws, the column gets an empty
                                    // string instead of dropping the row. Without an explicit
                                    // culture, "/" in this format becomes the current culture's
                                    // date separator.
                                    LastModifiedTime = item.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss");
                                }
                                catch (Exception ex)
                                {
                                    LastModifiedTime = string.Empty;
                                }

                                try
                                {
                                    // The INSERT statements have no column list, so these 18
                                    // values must match the target table's column order exactly.
                                    object[] values =
                                    {
                                        EMailAddress,
                                        ownerEmailaddress,
                                        filterFolderName,
                                        ObjectName,
                                        itemCnt.ToString(),
                                        delegateUserEmail,
                                        item.DisplayTo,
                                        item.Subject,
                                        item.Size.ToString(),
                                        item.HasAttachments.ToString(),
                                        item.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss"),
                                        item.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss"),
                                        item.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss"),
                                        item.LastModifiedName,
                                        LastModifiedTime,
                                        Timestamp,
                                        sessionIndex.ToString(),
                                        Convert.ToString(dt1)
                                    };

                                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                    {
                                        // Only the table name is concatenated into the SQL; each
                                        // value is bound to a named marker, @p0 through @p17.
                                        string sqlInsert = "INSERT INTO " + TableName + " VALUES(" + GetParameterList(values.Length, false) + ")";

                                        SqlCommand cmd = new SqlCommand
                                        {
                                            CommandText = sqlInsert,
                                            Connection = Connection
                                        };

                                        AddParameters(cmd, values);
                                        cmd.ExecuteNonQuery();
                                    }
                                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                                    {
                                        // OleDb binds parameters by position using "?" markers, so
                                        // the @p names set in AddParameters are not used for
                                        // matching here; only their order counts.
                                        string sqlInsert = "INSERT INTO " + TableName + " VALUES(" + GetParameterList(values.Length, true) + ")";

                                        System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand
                                        {
                                            CommandText = sqlInsert,
                                            Connection = oledbconn,
                                        };

                                        AddParameters(cmd, values);
                                        cmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        // SQLite accepts the same named @p markers as SQL Server.
                                        string sqlInsert = "INSERT INTO " + TableName + " VALUES(" + GetParameterList(values.Length, false) + ")";

                                        System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand
                                        {
                                            CommandText = sqlInsert,
                                            Connection = sqliteConn,
                                        };

                                        AddParameters(cmd, values);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // A failed insert is logged with the mailbox address and that
                                    // item is skipped; enumeration continues with the next item.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", "Inserting : " + EMailAddress + " : " + ex.Message);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures outside the insert, such as reading the sender
                                // property or casting it to string.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", "Item Enumeration " + ex.Message);
                            }
                        }
                    }

                    // The offset advances by a full page whatever the page held; the loop stops
                    // once the server reports no more items.
                    offset += pageSize;
                } while (results.MoreAvailable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailitems", ex.Message);
            }
        }

        private static string GetParameterList(int count, bool positional)
        {
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = positional ? "?" : "@p" + i;
            }
            return string.Join(",", names);
        }

        private static void AddParameters(System.Data.Common.DbCommand cmd, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                System.Data.Common.DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                // Null values are stored as empty strings rather than database NULL, so the
                // missing sender names and dates noted above arrive as "".
                parameter.Value = values[i] ?? string.Empty;
                cmd.Parameters.Add(parameter);
            }
        }

    }
}
