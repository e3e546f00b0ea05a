/*
 * Builds mailbox and folder reports for one Exchange object and stores them in SQL Server, Access
 * or SQLite, chosen by the DBType argument. Four methods run a PowerShell query through
 * ConnecttoServerPS, turn each returned PSObject into a row of the instance field reportTable
 * (laid out by AddReportColumns), and in their finally block pass that table to BulkCopyToSql,
 * InsertIntoMdb or InsertIntoSqlite before clearing it and setting it to null.
 * GetMailboxFolderAttachments works through EWS instead. It walks every folder under the mailbox
 * root and inserts one row per attachment straight into the database without using reportTable.
 * Errors are mostly logged through ErrorLog and swallowed, so rows gathered before a failure still
 * get written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace NormeBex
{
    public partial class Sample
    {

        #region Public Methods
        /// <summary>
        /// Reports only the mailboxes that the query marks as "IssueWarning", one row per mailbox.
        /// It returns nothing. Its output is the database write in finally, which runs even after
        /// an error, so any rows added before the failure are still stored. Each failure is logged,
        /// and none is thrown to the caller.
        /// </summary>
        public void GetMailboxSizeExceedingLimits(string UserName, string Password,string TableName,string ObjectPath,string ObjectName,
                        Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // reportTable is a shared field, not a local, so these methods must not run at
                // the same time on one instance; the finally block nulls it.
                reportTable = new System.Data.DataTable();
                // The 1 selects the column layout. Every column name assigned to dr1 below must
                // exist in that layout, because the DataRow indexer throws ArgumentException for
                // an unknown name, and the outer catch would then end the whole loop.
                AddReportColumns(reportTable, 1);
                DataRow dr1;


                // ObjectPath is not sent to the query here; an empty string goes in its place.
                // ObjectPath is used only as a value in each row.
                Collection<PSObject> result = ConnecttoServerPS(UserName, Password, 2, ObjectName, "", runspace, dicProxy);
                // A null or empty result adds no rows, but finally still runs. In that case the
                // SQL Server branch skips its write, while the Access and SQLite branches are
                // still called.
                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        object CurrentDate = null;
                        try
                        {
                            // CurrentDate is computed once per call, so every row of this run
                            // carries the same value. The text uses the invariant culture in
                            // MM/dd/yyyy HH:mm:ss form. If ConvertValueToDbType throws, the value
                            // stays null.
                            CurrentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch (Exception)
                        {

                        }
                        foreach (PSObject res1 in result)
                        {
                            // This is an exact, case-sensitive string match. If StorageLimitStatus
                            // is null or absent, this line throws out of the foreach to the outer
                            // catch, and no later mailbox is processed.
                            if (res1.Properties["StorageLimitStatus"].Value.ToString() == "IssueWarning")
                            {
                                dr1 = reportTable.NewRow();

                                dr1["Server Name"] = res1.Properties["ServerName"].Value.ToString();
                                dr1["Object Path"] = ObjectPath;
                                dr1["Object Name"] = ObjectName;
                                dr1["Display Name"] = res1.Properties["DisplayName"].Value.ToString();
                                dr1["Mailbox Type"] = res1.Properties["MailboxType"].Value.ToString();
                                // This column is always written as an empty string; no property is
                                // read for it.
                                dr1["Windows NT Account"] = "";
                                dr1["Database Name"] = res1.Properties["DatabaseName"].Value.ToString();
                                CultureInfo savedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                                CultureInfo savedUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                                try
                                {
                                    // The thread culture is switched to en-US or invariant only
                                    // around the size parse; it is restored afterwards, and by the
                                    // catch below if the parse throws.
                                    CultureInfo ci = (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US" ? CultureInfo.InvariantCulture : CultureInfo.CreateSpecificCulture("en-US"));
                                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

                                    // The value is expected to carry a byte count in brackets. For
                                    // example, "12.5 MB (13,107,200 bytes)" splits at "(" into
                                    // "13,107,200 bytes)", is cut at the first 'b' and trimmed to
                                    // "13,107,200", has its commas removed to give 13107200, and
                                    // then 13107200 / 1024 = 12800 KB. Integer division drops the
                                    // remainder. A value without "(" throws
                                    // IndexOutOfRangeException here.
                                    int TotalItemSize = Convert.ToInt32(Convert.ToInt64(res1.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / 1024);
                                    dr1["Total Size (KB)"] = TotalItemSize;

                                    // This restores the culture the thread had on entry.
                                    System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                                }
                                catch (Exception ex)
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                                    // On any parse failure the row is still added, with 0 KB, and
                                    // the message is logged with a "Column-Total K" prefix.
                                    dr1["Total Size (KB)"] = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSizeExceedingLimits", "Column-Total K::" + ex.Message);
                                }

                                try
                                {
                                    // The raw property object is stored with no conversion. If it
                                    // is absent or cannot be stored in the column, the catch
                                    // writes 0 instead.
                                    dr1["Total number of items"] = res1.Properties["ItemCount"].Value;
                                }
                                catch (Exception)
                                {
                                    dr1["Total number of items"] = 0;
                                }

                                try
                                {
                                    // A null logon time becomes an empty string rather than a null
                                    // cell. The catch gives the same result when the property
                                    // itself is absent.
                                    if (res1.Properties["LastLogonTime"].Value != null)
                                    {
                                        dr1["Last Logon Time"] = res1.Properties["LastLogonTime"].Value.ToString();
                                    }
                                    else
                                    {
                                        dr1["Last Logon Time"] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    dr1["Last Logon Time"] = "";
                                }

                                try
                                {
                                    if (res1.Properties["LastLogoffTime"].Value != null)
                                    {
                                        dr1["Last Logoff Time"] = res1.Properties["LastLogoffTime"].Value.ToString();
                                    }
                                    else
                                    {
                                        dr1["Last Logoff Time"] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    dr1["Last Logoff Time"] = "";
                                }



                                // This second parse, for deleted-item size, reuses the
                                // savedCulture and savedUICulture captured at the start of this
                                // row. It switches the culture and restores it in the same way as
                                // the total-size block.
                                try
                                {
                                    CultureInfo ci = (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US" ? CultureInfo.InvariantCulture : CultureInfo.CreateSpecificCulture("en-US"));
                                    System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

                                    // The parse is the same as for total size. For example,
                                    // "(2,048 bytes)" gives 2048 / 1024 = 2 KB, and any size under
                                    // 1024 bytes gives 0.
                                    int TotalItemSize = Convert.ToInt32(Convert.ToInt64(res1.Properties["TotalDeletedItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / 1024);
                                    dr1["Deleted Items (KB)"] = TotalItemSize;

                                    System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                                }
                                catch (Exception ex)
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                                    dr1["Deleted Items (KB)"] = 0;
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSizeExceedingLimits", "Column-Deleted Items (KB)::" + ex.Message);
                                }


                                // LegacyDN is stored as a raw object with no guard. If the
                                // property is absent, the exception goes to the outer catch and
                                // ends the loop.
                                dr1["Full Mailbox Directory Name"] = res1.Properties["LegacyDN"].Value;

                                try
                                {
                                    // The filter above only lets through entries whose status
                                    // equals "IssueWarning", so every row added here stores that
                                    // text in this column.
                                    if (res1.Properties["StorageLimitStatus"].Value != null)
                                    {
                                        dr1["Storage Limits"] = res1.Properties["StorageLimitStatus"].Value.ToString();
                                    }
                                    else
                                    {
                                        dr1["Storage Limits"] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    dr1["Storage Limits"] = "";
                                }

                                // These two counts have no try/catch, unlike ItemCount. A failure
                                // here stops all remaining mailboxes, not just this column.
                                dr1["Total number of associated messages"] = res1.Properties["AssociatedItemCount"].Value;
                                dr1["Total number of deleted items"] = res1.Properties["DeletedItemCount"].Value;

                                try
                                {
                                    if (res1.Properties["LastLoggedOnUserAccount"].Value != null)
                                    {
                                        dr1["Last Logged On User Account"] = res1.Properties["LastLoggedOnUserAccount"].Value.ToString();
                                    }
                                    else
                                    {
                                        dr1["Last Logged On User Account"] = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    dr1["Last Logged On User Account"] = "";
                                }
                                // Timestamp comes from the caller and sessionIndex from an
                                // instance field. Both are the same for every row of the call.
                                dr1["Timestamp"] = Timestamp;
                                dr1["SessionIndex"] = sessionIndex;
                                dr1["CurrentDate"] = CurrentDate;
                                reportTable.Rows.Add(dr1);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch runs after a failure part-way through the loop. Rows already added
                // stay in reportTable and are written by the finally block.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSizeExceedingLimits", ex.Message);
            }
            finally
            {
                try
                {
                    // Only the SQL Server branch checks for an empty table. The other two branches
                    // are called whatever the row count.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // InsertIntoMdb and InsertIntoSqlite take no table argument, so they must
                        // read the reportTable field, which is why it is nulled only after this
                        // call.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write is logged with a "SqlCopy-Method" prefix. The cleanup below
                    // still runs, and the caller gets no exception.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxSizeExceedingLimits", "SqlCopy-Method" + ex.Message);
                }

                try
                {
                    // If reportTable is null at this point, the NullReferenceException is
                    // swallowed by the empty catch.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {

                }
            }
        }
        
        /// <summary>
        /// Writes one row per folder returned by the query in mode 4, with no filtering, giving the
        /// oldest and newest received dates. Only RemoteException is caught here. Any other
        /// exception still runs finally, which writes and clears the rows gathered so far, and then
        /// the exception goes on to the caller.
        /// </summary>
        public void GetMailboxActivity(string UserName, string Password,string TableName,string ObjectPath,string ObjectName,
                         Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                reportTable = new System.Data.DataTable();
                // Layout 5 must define Object Path, Folder Name, Folder Path, the two
                // activity-date columns, Timestamp, SessionIndex and CurrentDate, because these
                // are the names set below.
                AddReportColumns(reportTable, 5);
                DataRow dr1;


                // This uses the same query mode as GetMailboxFolderProperties but with a different
                // column layout, and ObjectPath is again replaced by an empty string.
                Collection<PSObject> result = ConnecttoServerPS(UserName, Password, 4, ObjectName, "", runspace, dicProxy);
                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        object CurrentDate = null;
                        try
                        {
                            CurrentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch (Exception)
                        {

                        }
                        foreach (PSObject res1 in result)
                        {
                            dr1 = reportTable.NewRow();

                            dr1["Object Path"] = ObjectPath;
                            // Name and FolderPath are stored as raw objects. If either property is
                            // absent, the exception leaves the loop, because this method has no
                            // per-row catch.
                            dr1["Folder Name"] = res1.Properties["Name"].Value;
                            dr1["Folder Path"] = res1.Properties["FolderPath"].Value;
                            try
                            {

                                // The property is converted to text and parsed again with the
                                // thread's current culture. If the value is null, or the text does
                                // not parse, the catch stores an empty string.
                                DateTime dtOldest = Convert.ToDateTime(res1.Properties["OldestItemReceivedDate"].Value.ToString());
                                // ToLocalTime treats a DateTime whose Kind is Unspecified as UTC
                                // and shifts it to the machine's zone. A value already marked
                                // Local is not shifted.
                                DateTime dteOldestLocal = dtOldest.ToLocalTime();
                                // ToString without a format uses the current culture, so the
                                // stored text depends on the machine's regional settings.
                                string strOldestLocal = dteOldestLocal.ToString();
                                dr1["First Activity Date"] = strOldestLocal;
                            }
                            catch (Exception)
                            {
                                dr1["First Activity Date"] = "";
                            }
                            try
                            {
                                // The newest date goes through the same parse, local-time shift
                                // and fallback to an empty string as the oldest date above.
                                DateTime dtNewest = Convert.ToDateTime(res1.Properties["NewestItemReceivedDate"].Value.ToString());
                                DateTime dteNewestLocal = dtNewest.ToLocalTime();
                                string strNewestLocal = dteNewestLocal.ToString();
                                dr1["Last Activity Date"] = strNewestLocal;
                            }
                            catch (Exception)
                            {
                                dr1["Last Activity Date"] = "";
                            }

                            dr1["Timestamp"] = Timestamp;
                            dr1["SessionIndex"] = sessionIndex;
                            dr1["CurrentDate"] = CurrentDate;
                            reportTable.Rows.Add(dr1);
                        }
                    }
                }
            }
            catch (RemoteException ex)
            {
                // Only remote PowerShell errors are logged here. Other exception types skip this
                // catch.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxActivity", ex.Message);
            }
            finally
            {
                try
                {
                    // The choice of store matches the other report methods. The SQL Server branch
                    // skips an empty table, and the other two branches do not.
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
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxActivity", "SqlCopy-Method " + ex.Message);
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
        /// Collects the permission entries for every folder of the mailbox in two stages. A mode 4
        /// query lists the folder identities, and then a mode 5 query runs once per folder. Each
        /// permission entry returned becomes one row. A failure on one folder is logged, and the
        /// loop moves on to the next folder.
        /// </summary>
        public void GetMailboxFolderSecurity(string UserName, string Password,string TableName,string ObjectPath,string ObjectName,
                         Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                reportTable = new System.Data.DataTable();
                AddReportColumns(reportTable, 6);
                DataRow dr1;


                // Unlike the other PowerShell reports, this call passes ObjectPath through to
                // ConnecttoServerPS, and it does so again for each folder below.
                Collection<PSObject> result = ConnecttoServerPS(UserName, Password, 4, ObjectName, ObjectPath, runspace, dicProxy);
                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        // The identities are copied into this list first because result is
                        // overwritten by each per-folder query inside the loop below.
                        List<string> lstObject = new List<string>();
                        object CurrentDate = null;
                        try
                        {
                            CurrentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch (Exception)
                        {

                        }
                        for (int i = 0; i < result.Count; i++)
                        {
                            // Any identity whose text contains "Top of Information Store" is
                            // skipped, wherever that text appears.
                            if (!result[i].Properties["Identity"].Value.ToString().Contains("Top of Information Store"))
                            {
                                lstObject.Add(result[i].Properties["Identity"].Value.ToString());
                            }
                        }

                        foreach (string s in lstObject)
                        {
                            try
                            {
                                string strName = null;
                                char[] charSeparators = new char[] { '\\' };
                                // The split is limited to 2 parts, so only the first backslash
                                // divides. For example, "user\Inbox\Sub" gives ["user",
                                // "Inbox\Sub"], and strName becomes "user:\Inbox\Sub". An identity
                                // with no backslash makes currarray[1] throw, and the catch below
                                // logs that folder and skips it.
                                string[] currarray = s.Split(charSeparators, 2);
                                strName = currarray[0] + ":\\" + currarray[1];
                                result = null;
                                // Mode 5 is run with the rebuilt folder name. Its results replace
                                // the first-stage collection held in result.
                                result = ConnecttoServerPS(UserName, Password, 5, strName, ObjectPath, runspace, dicProxy);
                                if (result != null)
                                {
                                    if (result.Count > 0)
                                    {
                                        for (int j = 0; j < result.Count; j++)
                                        {
                                            dr1 = reportTable.NewRow();

                                            // In this report the Object Path column gets
                                            // ObjectName, not ObjectPath.
                                            dr1["Object Path"] = ObjectName;
                                            dr1["Folder Name"] = result[j].Properties["FolderName"].Value;
                                            // For "user:\Inbox\Sub" this stores "\Inbox\Sub". If
                                            // the folder part itself contains a colon, only the
                                            // text up to that colon is kept.
                                            string[] arrName = strName.Split(':');
                                            try
                                            {
                                                dr1["Folder Path"] = arrName[1];
                                            }
                                            catch (Exception)
                                            {
                                                dr1["Folder Path"] = "";
                                            }
                                            dr1["Account Name"] = result[j].Properties["User"].Value;
                                            dr1["Permission Level"] = result[j].Properties["AccessRights"].Value;

                                            dr1["Timestamp"] = Timestamp;
                                            dr1["SessionIndex"] = sessionIndex;
                                            dr1["CurrentDate"] = CurrentDate;
                                            reportTable.Rows.Add(dr1);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch is inside the folder loop, so a failed query or row
                                // for one folder does not stop the rest. Rows from earlier folders
                                // stay in reportTable.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderSecurity", ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderSecurity", ex.Message);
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
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderSecurity", "SqlCopy-Method " + ex.Message);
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
        /// Writes one row per folder returned by the mode 4 query, with its combined size, creation
        /// date, type and item counts.
        /// </summary>
        public void GetMailboxFolderProperties(string UserName, string Password,string TableName,string ObjectPath,string ObjectName,
                        Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                reportTable = new System.Data.DataTable();
                AddReportColumns(reportTable, 7);
                DataRow dr1;


                Collection<PSObject> result = ConnecttoServerPS(UserName, Password, 4, ObjectName, "", runspace, dicProxy); 
                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        object CurrentDate = null;
                        try
                        {
                            CurrentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch (Exception)
                        {

                        }
                        foreach (PSObject res1 in result)
                        {
                            dr1 = reportTable.NewRow();

                            // As in the security report, Object Path gets ObjectName.
                            dr1["Object Path"] = ObjectName;
                            dr1["Folder Name"] = res1.Properties["Name"].Value;
                            dr1["Folder Path"] = res1.Properties["FolderPath"].Value;

                            CultureInfo savedCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                            CultureInfo savedUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                            try
                            {
                                CultureInfo ci = (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US" ? CultureInfo.InvariantCulture : CultureInfo.CreateSpecificCulture("en-US"));
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

                                // The byte count in brackets is parsed the same way as in the size
                                // report. For example, "(5,120 bytes)" gives 5 KB. A failure
                                // stores 0 for this column and keeps the row.
                                int TotalItemSize = Convert.ToInt32(Convert.ToInt64(res1.Properties["FolderAndSubfolderSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / 1024);
                                dr1["Total Size (KB)"] = TotalItemSize;

                                System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                            }
                            catch (Exception ex)
                            {
                                System.Threading.Thread.CurrentThread.CurrentCulture = savedCulture;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = savedUICulture;
                                dr1["Total Size (KB)"] = 0;
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderProperties", "Column-Total k::" + ex.Message);
                            }

                            // Date and FolderType have no guard. If either is null or absent, the
                            // exception goes to the outer catch, which ends the loop for all
                            // remaining folders.
                            dr1["Created Date"] = res1.Properties["Date"].Value.ToString();
                            dr1["Folder Type"] = res1.Properties["FolderType"].Value.ToString();
                            // The four counts are stored as raw objects. How they are stored
                            // depends on the column types set by AddReportColumns with layout 7.
                            dr1["Items in Folder"] = res1.Properties["ItemsInFolder"].Value;
                            dr1["Deleted Items in Folder"] = res1.Properties["DeletedItemsInFolder"].Value;
                            dr1["Items in Folder and Subfolders"] = res1.Properties["ItemsInFolderAndSubfolders"].Value;
                            dr1["Deleted Items in Folder and Subfolders"] = res1.Properties["DeletedItemsInFolderAndSubfolders"].Value;
                            dr1["Timestamp"] = Timestamp;
                            dr1["SessionIndex"] = sessionIndex;
                            dr1["CurrentDate"] = CurrentDate;
                            reportTable.Rows.Add(dr1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderProperties", ex.Message);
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
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderProperties", "SqlCopy-Method " + ex.Message);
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
        /// Writes one row per attachment found in the mailbox's folders, using EWS rather than
        /// PowerShell. No DataTable is involved: each row is inserted as soon as it is read. A
        /// failure on one attachment or one folder is logged, and work goes on with the next one.
        /// </summary>
        public async System.Threading.Tasks.Task GetMailboxFolderAttachments(string UserName, string Password,string TableName,string ObjectPath,string ObjectMail,string ObjectName,
                         Dictionary<short, string[]> dicProxy, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp)
        {
            try
            {
                Microsoft.Exchange.WebServices.Data.Folder objFolder = null;
                // The folder-path extended property is added to the first-class properties, so
                // that each folder returned by FindFolders already carries it without a separate
                // load.
                ExtendedPropertyDefinition PR_Folder_Path = new ExtendedPropertyDefinition(0x66B5 /*short PR_Folder_Path */, MapiPropertyType.String);
                PropertySet propertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                propertySet.Add(PR_Folder_Path);
                // With a page size of Int32.MaxValue and deep traversal, a single FindFolders
                // request returns every nested folder under the root rather than only its direct
                // children.
                FolderView fView = new FolderView(Int32.MaxValue);
                fView.Traversal = FolderTraversal.Deep;
                fView.PropertySet = propertySet;
                string attachmentExtension = null;
                string strAttachmentName = null;
                string strAttachmentExtnt = null;
                string FolderName = null;
                // The server only returns items whose HasAttachments flag is true.
                SearchFilter Attachmentfilter = new SearchFilter.IsEqualTo(ItemSchema.HasAttachments, true);
                object CurrentDate = null;
                try
                {
                    CurrentDate = ConvertValueToDbType(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception)
                {

                }

                // If ConnectExchService returns null, nothing is queried or written, and nothing
                // is logged.
                objFolder = await ConnectExchService(UserName, Password, ObjectMail, dicProxy, ENUM_FOLDER_TYPE.Root_Folders);
                if (objFolder != null)
                {
                    objFolder.Load();
                    FindFoldersResults fResults = objFolder.FindFolders(fView);
                    foreach (var fldResult in fResults)
                    {
                        try
                        {
                            FolderName = fldResult.DisplayName;

                            object objValue = null;
                            // If the folder lacks the path property, objValue stays null. Each
                            // insert for that folder then throws on objValue.ToString(), and the
                            // insert catch logs it.
                            fldResult.TryGetProperty(PR_Folder_Path, out objValue);


                            // The item search is paged 1000 items at a time. The first request
                            // starts at offset 0, the next at 1000, and so on, while MoreAvailable
                            // stays true.
                            int pg = 0; int pgsize = 1000;
                            FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> findResults = null;
                            do
                            {
                                ItemView iview = new ItemView(pgsize, pg);
                                findResults = fldResult.FindItems(Attachmentfilter, iview);
                                // An empty page adds nothing, but the loop condition still depends
                                // on MoreAvailable.
                                if (findResults.TotalCount > 0)
                                {
                                    foreach (Microsoft.Exchange.WebServices.Data.Item item in findResults.Items)
                                    {
                                        // Load fetches the item's full properties from the server,
                                        // one request per item, so that HasAttachments and
                                        // Attachments are filled before they are read.
                                        item.Load();

                                        if (item.HasAttachments)
                                        {
                                            foreach (Microsoft.Exchange.WebServices.Data.Attachment attachment in item.Attachments)
                                            {
                                                // The extension is only taken from file attachment
                                                // names; other attachments are stored with their own
                                                // name and an empty extension.
                                                if (attachment is FileAttachment)
                                                {
                                                    if (!(string.IsNullOrEmpty(attachment.Name)))
                                                    {
                                                        // The extension is the text after the last dot, when
                                                        // there are at least two pieces. For example,
                                                        // "report.final.pdf" gives "pdf". A name with no
                                                        // dot, such as "README", leaves the extension null,
                                                        // which becomes empty below.
                                                        string[] iarray = attachment.Name.Split('.');
                                                        int iLength = iarray.Length;
                                                        if (iLength >= 2)
                                                        {
                                                            string extenison = iarray[iLength - 1];
                                                            attachmentExtension = extenison;
                                                        }

                                                    }


                                                    strAttachmentName = attachment.Name;
                                                    if (string.IsNullOrEmpty(strAttachmentName))
                                                    {
                                                        strAttachmentName = string.Empty;
                                                    }
                                                    strAttachmentExtnt = attachmentExtension;
                                                    if (string.IsNullOrEmpty(strAttachmentExtnt))
                                                    {
                                                        strAttachmentExtnt = string.Empty;
                                                    }
                                                }
                                                else
                                                {
                                                    strAttachmentName = attachment.Name ?? string.Empty;
                                                    strAttachmentExtnt = string.Empty;
                                                }

                                                string LCreationTime = null;
                                                try
                                                {
                                                    // No format provider is passed, so the AM/PM
                                                    // designator and separators come from the thread's
                                                    // current culture. The hh pattern gives 12-hour
                                                    // time.
                                                    LCreationTime = attachment.LastModifiedTime.ToString("MM/dd/yyyy hh:mm:ss tt");
                                                }                                              
                                                catch (Exception)
                                                {
                                                    LCreationTime = string.Empty;
                                                }

                                                int Size = 0;
                                                try
                                                {
                                                    // If reading the size throws, the row is stored with
                                                    // Size 0 rather than skipped.
                                                    Size = attachment.Size;
                                                }
                                                catch (Exception)
                                                {
                                                    Size = 0;
                                                }

                                                string ContentLocation = null;
                                                try
                                                {
                                                    ContentLocation = attachment.ContentLocation;
                                                }
                                                catch (Exception)
                                                {
                                                    ContentLocation = string.Empty;
                                                }


                                                try
                                                {
                                                    // The branch is chosen again for every attachment,
                                                    // and each attachment is written by its own command.
                                                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                                                    {
                                                        // VALUES has no column list, so the target table's
                                                        // columns must be in exactly this order: object,
                                                        // folder name, folder path, attachment name,
                                                        // extension, content location, size, last modified,
                                                        // timestamp, session index, current date.
                                                        string dataInsStr = "INSERT INTO " + TableName + " VALUES(@ObjectName,@FolderName,@FolderPath,@AttachmentName,@AttachmentExtension,@ContentLocation,@Size,@LastModified,@Timestamp,@SessionIndex,@CurrentDate)";
                                                        SqlCommand cmd = new SqlCommand()
                                                        {
                                                            Connection = Connection,
                                                            CommandText = dataInsStr
                                                        };
                                                        cmd.Parameters.AddWithValue("@ObjectName", ObjectName ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@FolderName", FolderName ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@FolderPath", objValue.ToString());
                                                        cmd.Parameters.AddWithValue("@AttachmentName", strAttachmentName ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@AttachmentExtension", strAttachmentExtnt ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@ContentLocation", ContentLocation ?? string.Empty);
                                                        // Size and sessionIndex are sent as strings, so SQL
                                                        // Server converts them to the column types.
                                                        cmd.Parameters.AddWithValue("@Size", Size.ToString());
                                                        cmd.Parameters.AddWithValue("@LastModified", LCreationTime ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@Timestamp", Timestamp ?? string.Empty);
                                                        cmd.Parameters.AddWithValue("@SessionIndex", sessionIndex.ToString());
                                                        cmd.Parameters.AddWithValue("@CurrentDate", Convert.ToString(CurrentDate));
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                                                    {
                                                        // Each text value goes through Common.ReplaceQuotes
                                                        // before being placed in the single-quoted list. The
                                                        // values follow the same positional order as the SQL
                                                        // Server statement.
                                                        string sQuery = "INSERT INTO " + TableName + " VALUES('" + Common.ReplaceQuotes(ObjectName) + "','" + Common.ReplaceQuotes(FolderName)
                                                        + "','" + Common.ReplaceQuotes(objValue.ToString()) + "','" + Common.ReplaceQuotes(strAttachmentName) + "','" + Common.ReplaceQuotes(strAttachmentExtnt) + "','"
                                                        + Common.ReplaceQuotes(ContentLocation) + "','" + Size + "','" + Common.ReplaceQuotes(LCreationTime) + "','" + Timestamp + "','" + sessionIndex + "','" + CurrentDate + "')";

                                                        // ExecuteQuery receives all three connections and
                                                        // DBType, and the last argument names the calling
                                                        // step.
                                                        Common.ExecuteQuery(sQuery, Connection, oledbconn, sqliteConn, DBType, "GetMailboxFolderAttachment");
                                                    }
                                                    else
                                                    {
                                                        // The SQLite statement text is built the same way as
                                                        // the Access one. Only DBType tells ExecuteQuery
                                                        // which connection to use.
                                                        string sQuery = "INSERT INTO " + TableName + " VALUES('" + Common.ReplaceQuotes(ObjectName) + "','" + Common.ReplaceQuotes(FolderName)
                                                       + "','" + Common.ReplaceQuotes(objValue.ToString()) + "','" + Common.ReplaceQuotes(strAttachmentName) + "','" + Common.ReplaceQuotes(strAttachmentExtnt) + "','"
                                                       + Common.ReplaceQuotes(ContentLocation) + "','" + Size + "','" + Common.ReplaceQuotes(LCreationTime) + "','" + Timestamp + "','" + sessionIndex + "','" + CurrentDate + "')";

                                                        Common.ExecuteQuery(sQuery, Connection, oledbconn, sqliteConn, DBType, "GetMailboxFolderAttachment");
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failed insert is logged with the attachment
                                                    // name. The loop then moves on to the next
                                                    // attachment.
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderAttachment-Whileinserting", strAttachmentName + ":" + ex.Message);
                                                }

                                                // attachmentExtension is declared outside the loops.
                                                // Resetting it here, after the try/catch, stops one
                                                // attachment's extension from being carried over to
                                                // a following file attachment whose name has no dot.
                                                attachmentExtension = null;
                                            }
                                        }


                                    }
                                }
                                // pg is the item offset for the next ItemView, so it grows by the
                                // page size, not by one.
                                pg += pgsize;
                            } while (findResults.MoreAvailable);
                        }
                        catch (Exception ex)
                        {
                            // A failure inside one folder, such as a failed item search or load,
                            // is logged with that folder's display name. The foreach then goes on
                            // to the next folder.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderAttachment- FolderName", FolderName + " : " + ex.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // This catch handles failures in connecting, loading the root folder or listing
                // folders. It logs the mailbox address, and the task completes normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxFolderAttachment", ObjectMail + " - " + ex.Message);
            }
        }
        #endregion
    }
}
