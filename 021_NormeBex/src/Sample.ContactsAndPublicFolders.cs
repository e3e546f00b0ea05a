/*
 * Gathers mail contact and public folder data through remote PowerShell and turns it into report
 * rows that are handed to SQL Server, Access or SQLite. Every public method follows the same path.
 * It rebuilds the shared reportTable with a column set from AddReportColumns, fetches objects
 * through ConnecttoServerPS, and turns each object, or each of its e-mail address entries, into a
 * DataRow. In its finally block it passes the result to the store chosen by DBType and then clears
 * reportTable. Errors while fetching or building rows are logged, not thrown, so a failure part
 * way through still saves the rows already built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Linq;

using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Data.SqlClient;
using Pelvera.Office.Application.OnlineUpdates;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.Win32;
using Microsoft.SharePoint.Client;


namespace NormeBex
{
    /// <summary>
    /// Script Name:	Sample.cs
    /// Description:	This file contains source code to Create table and Insert the Data to the Table
    /// </summary>
    public partial class Sample
    {
        /// <summary>
        /// This method will retrieve all the Mail Contact Information
        /// </summary>
        public void GetMailContactGeneral(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // reportTable is a shared field that every method in this class rebuilds and then
            // sets to null. Two of these methods must never run at the same time on one instance.
            try
            {
                //Creates a table
                reportTable = new System.Data.DataTable();

                //Create Column for Mail Contact General
                AddReportColumns(reportTable, 11);

                // objCurrDate is computed once, before the query, so every row from this call
                // carries the same CurrentDate value. The time is formatted with the invariant
                // culture, so the text layout is month/day/year whatever the thread culture is.
                object objCurrDate = null;
                try
                {
                    // If ConvertValueToDbType throws, the empty catch leaves objCurrDate null and
                    // row building goes on regardless.
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow dr;

                // GetMailContactEmail passes the same selector 11, so both methods read the same
                // objects and differ only in row layout. ForAllMailbox is forwarded, and the
                // trailing arguments are zero, empty or null.
                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 11, ObjectName, "", runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                // A null or empty result adds no rows, but the finally block still runs. SQL
                // Server then receives nothing, while the Access and SQLite calls are still made.
                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {


                        // One row is built per returned object. If a property name is absent,
                        // Properties[...] returns null and the .Value access throws. The outer
                        // catch logs it and the remaining objects are skipped, but rows already
                        // added are still written in finally.
                        dr = reportTable.NewRow();
                        dr["Object Path"] = (remoteobject.Properties["DistinguishedName"].Value);
                        // Object Name is taken from Identity here, while the e-mail variant fills
                        // the same column from Name.
                        dr["Object Name"] = (remoteobject.Properties["Identity"].Value);
                        dr["Display Name"] = (remoteobject.Properties["DisplayName"].Value);
                        dr["Alias"] = (remoteobject.Properties["Alias"].Value);
                        dr["E-mail"] = (remoteobject.Properties["PrimarySmtpAddress"].Value);
                        dr["Recipient Type"] = (remoteobject.Properties["RecipientType"].Value);
                        // The size and GrantSendOnBehalfTo values are stored as the text ToString
                        // returns. A null value in one of these properties throws into the outer
                        // catch instead of leaving an empty cell.
                        dr["Outgoing Message Size (KB)"] = (remoteobject.Properties["MaxSendSize"].Value).ToString();
                        dr["Incoming Message Size (KB)"] = (remoteobject.Properties["MaxReceiveSize"].Value).ToString();
                        dr["Accept Messages From"] = (remoteobject.Properties["AcceptMessagesOnlyFrom"].Value);
                        dr["Reject Messages From"] = (remoteobject.Properties["RejectMessagesFrom"].Value);
                        dr["Require That All Senders Are Authenticated"] = (remoteobject.Properties["RequireSenderAuthenticationEnabled"].Value);
                        dr["Give Send On Behalf Of Permission To"] = (remoteobject.Properties["GrantSendOnBehalfTo"].Value).ToString();
                        dr["Mailboxes hidden from Address Book"] = (remoteobject.Properties["HiddenFromAddressListsEnabled"].Value);
                        dr["Created"] = (remoteobject.Properties["WhenCreated"].Value);
                        dr["Modified"] = (remoteobject.Properties["WhenChanged"].Value);
                        dr["Max Recipient Per Message"] = (remoteobject.Properties["MaxRecipientPerMessage"].Value).ToString();
                        dr["Use Mapi Rich Text Format"] = (remoteobject.Properties["UseMapiRichTextFormat"].Value);
                        dr["Use Prefer Message Format"] = (remoteobject.Properties["UsePreferMessageFormat"].Value);
                        dr["Message Format"] = (remoteobject.Properties["MessageFormat"].Value);
                        dr["Message Body Format"] = (remoteobject.Properties["MessageBodyFormat"].Value);
                        // Timestamp is the caller's value and sessionIndex is read from the
                        // instance, so every row written by this call shares both.
                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = objCurrDate;
                        reportTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exp)
            {
                // Logging here keeps the exception from reaching the caller. Control moves on to
                // finally, which still saves whatever rows were added before the failure.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailContactGeneral", exp.Message);
            }
            finally
            {
                // This try covers only the save step. A save failure is logged with the
                // SqlCopy-Method prefix, and the table is still cleared by the next block.
                try
                {
                    // DBType 1 is SQL Server, 0 is Access, and any other value falls to SQLite.
                    // Only the SQL Server branch skips an empty table. The Access and SQLite calls
                    // are given only the table name, never reportTable.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailContactGeneral", "SqlCopy-Method " + excp.Message);
                }
                // The table is cleared and nulled after the save whatever the outcome, so the next
                // method starts from its own new table. The empty catch absorbs the case where
                // reportTable is already null.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }


        }

        /// <summary>
        /// This method will retrieve The Mail Contact Details based on Email Address column
        /// </summary>
        public void GetMailContactEmail(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Builds one row per e-mail address entry of each object, not one per object. It uses
            // the same selector 11 query as GetMailContactGeneral with column set 3.
            try
            {

                //Creates a table
                reportTable = new System.Data.DataTable();

                //Create Column for Mail Contact Email
                AddReportColumns(reportTable, 3);


                object objCurrDate = null;
                try
                {
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow dr;

                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 11, ObjectName, "", runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {

                        // EmailAddresses arrives wrapped in a PSObject, and its BaseObject is
                        // taken as an ArrayList. If either as-cast yields null, the Count check
                        // throws. The outer catch logs that, and all remaining objects are
                        // skipped.
                        ArrayList colMailAddress = ((remoteobject.Properties["EmailAddresses"].Value as PSObject).BaseObject as ArrayList);
                        // An object with an empty address list adds no rows.
                        if (colMailAddress.Count > 0)
                        {
                            // Each element is read as a string. An object with several addresses
                            // produces several rows, each repeating its path, names and alias.
                            foreach (string emailAddress in colMailAddress)
                            {
                                // This inner try confines a failure to one address: it is logged,
                                // and the loop moves on to the next entry.
                                try
                                {
                                    // With a count of 2 the split cuts only at the first colon, so
                                    // the prefix becomes the type and the rest is the address. For
                                    // example, "TYPE:a:b" gives "TYPE" and "a:b".
                                    string[] buffer = emailAddress.Split(new char[] { ':' }, 2);
                                    // An entry with no colon splits into a single part and is
                                    // skipped without a row or a log entry.
                                    if (buffer.Length == 2)
                                    {
                                        dr = reportTable.NewRow();
                                        dr["Object Path"] = (remoteobject.Properties["DistinguishedName"].Value);
                                        dr["Object Name"] = (remoteobject.Properties["Name"].Value);
                                        dr["Display Name"] = (remoteobject.Properties["DisplayName"].Value);
                                        dr["Alias"] = (remoteobject.Properties["Alias"].Value);
                                        dr["Email Address Type"] = (buffer[0]);
                                        dr["Email Address"] = (buffer[1]);
                                        dr["Timestamp"] = Timestamp;
                                        dr["SessionIndex"] = sessionIndex;
                                        dr["CurrentDate"] = objCurrDate;
                                        reportTable.Rows.Add(dr);
                                    }

                                }
                                catch (Exception exp1)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailContactEmail", exp1.Message);
                                }

                            }
                        }


                    }
                }



            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailContactEmail", exp.Message);
            }
            finally
            {
                try
                {
                    // The save follows the same three-way choice as in GetMailContactGeneral. Here
                    // reportTable holds one row per address, so one object can contribute many
                    // rows.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailContactEmail", "SqlCopy-Method " + excp.Message);
                }
                // The table is released after the save for the same reason as in
                // GetMailContactGeneral.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// This method will retrieve all the Public Folder Information
        /// </summary>
        public void GetPublicFolderGeneral(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Builds one row per public folder from selector 12 with column set 12. There is no
            // ForAllMailbox parameter, and false is passed in its place.
            try
            {
                //Creates a table
                reportTable = new System.Data.DataTable();

                //Create Column based on public folder selected
                AddReportColumns(reportTable, 12);

                object objCurrDate = null;
                try
                {
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow dr;

                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 12, ObjectName, "", runspace, dicProxy, false, 0, "", null, null, null);

                // An empty result still leads to the save step. For the Access and SQLite stores,
                // that means the insert calls run with no rows built.
                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {
                        dr = reportTable.NewRow();
                        // Object Path is the caller's ObjectPath for every row, not a value read
                        // from the folder object.
                        dr["Object Path"] = ObjectPath;
                        // Name fills both Object Name and Folder name.
                        dr["Object Name"] = (remoteobject.Properties["Name"].Value);
                        dr["Display name"] = (remoteobject.Properties["DisplayName"].Value);
                        dr["Alias name"] = (remoteobject.Properties["Alias"].Value);
                        dr["E-mail address"] = (remoteobject.Properties["PrimarySmtpAddress"].Value);
                        dr["Folder name"] = (remoteobject.Properties["Name"].Value);
                        dr["Recipient type"] = (remoteobject.Properties["RecipientType"].Value);
                        // The size and GrantSendOnBehalfTo values are stored via ToString, so a
                        // null in any of them ends the loop through the outer catch.
                        dr["Outgoing message size (KB)"] = (remoteobject.Properties["MaxSendSize"].Value).ToString();
                        dr["Incoming message size (KB)"] = (remoteobject.Properties["MaxReceiveSize"].Value).ToString();
                        dr["Accept messages from"] = (remoteobject.Properties["AcceptMessagesOnlyFrom"].Value);
                        dr["Reject messages from"] = (remoteobject.Properties["RejectMessagesFrom"].Value);
                        dr["Require that all senders are authenticated"] = (remoteobject.Properties["RequireSenderAuthenticationEnabled"].Value);
                        dr["Forwarding address to"] = (remoteobject.Properties["ForwardingAddress"].Value);
                        dr["Give send on behalf of permission to"] = (remoteobject.Properties["GrantSendOnBehalfTo"].Value).ToString();
                        dr["Deliver messages to both forwarding address and mailbox"] = (remoteobject.Properties["DeliverToMailboxAndForward"].Value);
                        dr["Mailboxes hidden from address book"] = (remoteobject.Properties["HiddenFromAddressListsEnabled"].Value);
                        dr["Created"] = (remoteobject.Properties["WhenCreated"].Value);
                        dr["Modified"] = (remoteobject.Properties["WhenChanged"].Value);
                        dr["Address list membership"] = (remoteobject.Properties["AddressListMembership"].Value);
                        // Every row shares the call's Timestamp, sessionIndex and the single date
                        // captured before the query.
                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = objCurrDate;
                        reportTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderGeneral", exp.Message);
            }
            finally
            {
                try
                {
                    // The save is the same as in the other methods, and an empty SQL Server result
                    // writes nothing.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderGeneral", "SqlCopy-Method " + excp.Message);
                }
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This method will retrieve Public folder details based on Email Address column
        /// </summary>
        public void GetPublicFolderEmail(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Uses the same per-address layout as GetMailContactEmail, but over the selector 12
            // folder query and column set 13.
            try
            {

                //Creates a table
                reportTable = new System.Data.DataTable();

                //Create Column for Public Folder Email
                AddReportColumns(reportTable, 13);


                object objCurrDate = null;
                try
                {
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow dr;
                // The query arguments match GetPublicFolderGeneral, so both public folder views
                // read the same objects.
                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 12, ObjectName, "", runspace, dicProxy, false, 0, "", null, null, null);
                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {
                        // The address list is unwrapped the same way as in GetMailContactEmail. A
                        // null result here throws outside the inner try and is caught by the outer
                        // catch.
                        ArrayList colMailAddress = ((remoteobject.Properties["EmailAddresses"].Value as PSObject).BaseObject as ArrayList);
                        // A folder with no address entries adds no rows.
                        if (colMailAddress.Count > 0)
                        {
                            foreach (string emailAddress in colMailAddress)
                            {
                                try
                                {
                                    // The split keeps only the first colon as the separator. For
                                    // example, "TYPE:a:b" gives the type "TYPE" and the address
                                    // "a:b".
                                    string[] buffer = emailAddress.Split(new char[] { ':' }, 2);
                                    if (buffer.Length == 2)
                                    {
                                        dr = reportTable.NewRow();
                                        // These identity values go through ToString inside the
                                        // inner try. A null DistinguishedName, Name, DisplayName
                                        // or Alias therefore throws and is logged for that single
                                        // address, and the loop moves on to the next entry.
                                        dr["Object Path"] = (remoteobject.Properties["DistinguishedName"].Value).ToString();
                                        dr["Object Name"] = (remoteobject.Properties["Name"].Value).ToString();
                                        dr["Display name"] = (remoteobject.Properties["DisplayName"].Value).ToString();
                                        dr["Alias name"] = (remoteobject.Properties["Alias"].Value).ToString();
                                        dr["Folder name"] = (remoteobject.Properties["Name"].Value).ToString();
                                        dr["E-mail Address Type"] = (buffer[0]);
                                        dr["E-mail address"] = (buffer[1]);
                                        dr["Timestamp"] = Timestamp;
                                        dr["SessionIndex"] = sessionIndex;
                                        dr["CurrentDate"] = objCurrDate;
                                        reportTable.Rows.Add(dr);
                                    }

                                }
                                catch (Exception exp1)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderEmail", exp1.Message);
                                }

                            }
                        }


                    }
                }



            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderEmail", exp.Message);
            }
            finally
            {
                try
                {
                    // The per-address rows are saved by the same DBType choice as in the other
                    // methods.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderEmail", "SqlCopy-Method " + excp.Message);
                }
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// This method will retrieve Public folder Quota Information
        /// </summary>
        public void GetPublicFolderQuota(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Builds one row per folder from selector 13 with column set 14. The date is captured
            // before the columns are added, which leaves the rows unchanged.
            try
            {
                //Creates a table
                reportTable = new System.Data.DataTable();

                object objCurrDate = null;
                try
                {
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                //Create Column Quota based on public folder
                AddReportColumns(reportTable, 14);


                DataRow dr;

                // Selector 13 is used only by this method in this file.
                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 13, ObjectName, "", runspace, dicProxy, false, 0, "", null, null, null);


                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {
                        dr = reportTable.NewRow();
                        // Object Path comes from the caller's ObjectPath for every row.
                        dr["Object Path"] = ObjectPath;
                        dr["Folder name"] = (remoteobject.Properties["Name"].Value);
                        dr["Folder path"] = (remoteobject.Properties["Identity"].Value);
                        // Both quota values are stored as the text ToString returns; this method
                        // does no conversion to kilobytes. A null quota value throws into the
                        // outer catch.
                        dr["Issue warning quota at (KB)"] = (remoteobject.Properties["IssueWarningQuota"].Value).ToString();
                        dr["Prohibit post quota at (KB)"] = (remoteobject.Properties["ProhibitPostQuota"].Value).ToString();
                        // These values are assigned as returned, without ToString, so their stored
                        // form depends on the column types AddReportColumns set up.
                        dr["Keep Deleted Item For (days)"] = (remoteobject.Properties["RetainDeletedItemsFor"].Value);
                        dr["Maximum item size"] = (remoteobject.Properties["MaxItemSize"].Value);
                        dr["Age limit"] = (remoteobject.Properties["AgeLimit"].Value);
                        dr["Mail enabled"] = (remoteobject.Properties["MailEnabled"].Value);
                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = objCurrDate;
                        reportTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderQuota", exp.Message);
            }
            finally
            {
                try
                {
                    // The save is the same as in the other methods, applied to the quota rows.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderQuota", "SqlCopy-Method " + excp.Message);
                }
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This method will retrieve PF Size
        /// </summary>
        public void GetPublicFolderSize(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            // Builds one row per folder from selector 14 with column set 15. Unlike the other
            // methods, several columns here have their own try blocks, so one bad value gets a
            // default instead of ending the loop.
            try
            {
                //Creates a table
                reportTable = new System.Data.DataTable();

                //Create Column for Size based on public folder
                AddReportColumns(reportTable, 15);


                object objCurrDate = null;
                try
                {
                    objCurrDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {
                }

                DataRow dr;
                Collection<PSObject> collObjects = ConnecttoServerPS(UserName, Password, 14, ObjectName, "", runspace, dicProxy, false, 0, "", null, null, null);

                if (collObjects != null && collObjects.Count > 0)
                {
                    foreach (PSObject remoteobject in collObjects)
                    {
                        dr = reportTable.NewRow();
                        dr["Object Path"] = ObjectPath;
                        // Name and Identity go through ToString outside any inner try, so a null
                        // here still ends the loop through the outer catch.
                        dr["Folder name"] = (remoteobject.Properties["Name"].Value).ToString();
                        dr["Folder path"] = (remoteobject.Properties["Identity"].Value).ToString();
                        dr["Contact count"] = (remoteobject.Properties["ContactCount"].Value);
                        dr["Owner count"] = (remoteobject.Properties["OwnerCount"].Value);

                        // The culture name is saved for each row so it can be recreated with
                        // CreateSpecificCulture after each of the two parses below.
                        String strCurrCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                        try
                        {

                            // If the thread is already en-US it switches to the invariant culture,
                            // otherwise to en-US. Both the formatting culture and the UI culture
                            // change, and both are put back afterwards.
                            if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }

                            // The byte count is cut from the size text. The code splits at the
                            // first '(' and keeps what follows, cuts at the first lowercase 'b',
                            // trims, and drops commas. For text such as "1.5 MB (1,572,864 bytes)"
                            // this gives "1572864", and long division by 1024 yields 1536. Sizes
                            // under 1024 bytes give 0. Text with no '(' makes index [1] throw, and
                            // the catch stores 0.
                            int totalitemvalue = Convert.ToInt32(Convert.ToInt64((remoteobject.Properties["TotalItemSize"].Value).ToString().Split(new string[] { "(" }, System.StringSplitOptions.None)[1].Split(new char[] { 'b' })[0].Trim().Replace(",", "")) / 1024);
                            // A quotient above Int32.MaxValue, meaning more than about 2 TiB in
                            // bytes, overflows in ToInt32 and also ends in the catch with 0.
                            dr["Total Size (KB)"] = totalitemvalue;
                            // The saved culture is restored here, and by the catch when parsing
                            // throws.
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                        }
                        catch (Exception eee)
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            // On any failure in the first parse the column gets 0 and the message
                            // is logged under its column tag, and the row is still added.
                            dr["Total Size (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderSize", "Column-Total K::" + eee.Message);

                        }

                        // If reading ItemCount fails, the column falls back to 0 without logging.
                        try
                        {
                            dr["Total number of items"] = (remoteobject.Properties["ItemCount"].Value);
                        }
                        catch (Exception)
                        {

                            dr["Total number of items"] = 0;

                        }


                        try
                        {
                            // The creation time is stored as ToString text. A null value or any
                            // exception stores an empty string instead.
                            if ((remoteobject.Properties["CreationTime"].Value) != null)
                            {
                                dr["Created time"] = ((remoteobject.Properties["CreationTime"].Value)).ToString();
                            }
                            else
                            {
                                dr["Created time"] = "";
                            }
                        }
                        catch (Exception)
                        {
                            dr["Created time"] = "";
                        }

                        try
                        {
                            // The last-modified time follows the same rule: text when present, and
                            // an empty string for null or on error.
                            if ((remoteobject.Properties["LastModificationTime"].Value) != null)
                            {
                                dr["Last modified time"] = ((remoteobject.Properties["LastModificationTime"].Value)).ToString();
                            }
                            else
                            {
                                dr["Last modified time"] = "";
                            }
                        }
                        catch (Exception)
                        {
                            dr["Last modified time"] = "";
                        }

                        try
                        {
                            // The culture is switched again for the second parse and put back to
                            // the same saved name, whether or not the parse succeeds.


                            if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US")
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                            }
                            else
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                            }

                            // The extraction is the same as for TotalItemSize, applied to
                            // TotalDeletedItemSize. With text like "(2,048 bytes)" it gives 2048 /
                            // 1024 = 2.
                            int deleteitemcount = Convert.ToInt32(Convert.ToInt64((remoteobject.Properties["TotalDeletedItemSize"].Value).ToString().Split(new string[] { "(" }, System.StringSplitOptions.None)[1].Split(new char[] { 'b' })[0].Trim().Replace(",", "")) / 1024);
                            dr["Deleted Items (KB)"] = deleteitemcount;
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                        }
                        catch (Exception e)
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(strCurrCulture);
                            // A failure in this second parse stores 0 and logs under the Deleted
                            // Items column tag, and the row is still added.
                            dr["Deleted Items (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderSize", "Column-Deleted Items (KB)::" + e.Message);
                        }

                        // AssociatedItemCount and DeletedItemCount have no inner try, so a missing
                        // property here ends the loop through the outer catch.
                        dr["Total number of associated messages"] = (remoteobject.Properties["AssociatedItemCount"].Value);
                        dr["Total number of deleted items"] = (remoteobject.Properties["DeletedItemCount"].Value);
                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = objCurrDate;
                        reportTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exp)
            {
                // This catch is reached when the query or an unguarded column throws. Rows added
                // before that point are still saved in finally.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderSize", exp.Message);
            }
            finally
            {
                try
                {
                    // The save is the same as in the other methods, so size rows reach SQL Server
                    // only when at least one row was built.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            //Inserts the records to Sql Table
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        //Access
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception excp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderSize", "SqlCopy-Method " + excp.Message);
                }
                // The table is cleared and nulled even if the save failed. The thread culture is
                // not touched here, because each row already restored it.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
