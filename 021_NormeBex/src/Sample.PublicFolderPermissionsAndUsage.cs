/*
 * Collects PowerShell result objects and turns them into report rows that are saved to one of
 * three database kinds. Each public method builds a new DataTable in the shared reportTable field,
 * defines its columns (through AddReportColumns, or inline for the folder path list), runs one
 * numbered query through ConnecttoServerPS with the caller's credentials, runspace and proxy map,
 * and adds one or more rows per returned PSObject, stamped with the sessionIndex field and a
 * current date, and all but GetPublicFoldersPath also with the caller's Timestamp. An exception
 * while collecting is logged under ModuleName and ends that method's loop, but its finally block
 * still saves the rows already added: by bulk copy for SQL Server, or through InsertIntoMdb or
 * InsertIntoSqlite for the other DBType values. Every method reassigns the same reportTable field,
 * so two of these methods running at once on one instance would write into the same table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Data.SQLite;

namespace NormeBex
{
    public partial class Sample

    {
        #region GetEmptyPublicFolder

        /// <summary>
        /// Runs query 14 for ObjectName and keeps only the returned folders whose parsed size in
        /// whole kilobytes and item count are both zero. Because the size is divided by 1024 with
        /// integer division, a folder of 500 bytes gives 0 KB and, with an item count of 0, is
        /// reported as empty.
        /// </summary>
        public void GetEmptyPublicFolder(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 15 must contain every column name written below; an unknown name
                // makes the DataRow indexer throw ArgumentException, which lands in the outer
                // catch and stops the loop.
                AddReportColumns(reportTable, 15);
                #endregion

                object currentDate = null;
                try
                {
                    // Computed once per call, so every row of this run carries the same
                    // CurrentDate. The invariant culture fixes the separators in the formatted
                    // text whatever the thread culture is; if the conversion throws, currentDate
                    // stays null.
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr;
                // A null or empty result skips the loop, but the finally block below still runs
                // the save with a table that has no rows.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 14, ObjectName, "", runspace, dicProxy, false);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {

                            // Reset for each object, so a failed parse for one folder never
                            // carries the previous folder's values into the empty test.
                            int totalItemSize = 0;
                            int itemCount = 0;
                            // The thread culture is switched to en-US or invariant before parsing
                            // and put back afterwards, also when parsing throws.
                            String ci = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                            try
                            {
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

                                // Takes the text after the first "(", cuts it at the first 'b',
                                // trims it and removes commas, then divides by 1024. For "1.5 MB
                                // (1,572,864 bytes)" this gives "1,572,864 " then 1572864 and 1536
                                // KB. A value with no "(" makes the [1] index throw, which is
                                // handled by the catch below like any other parse failure.
                                totalItemSize = Convert.ToInt32((Convert.ToInt64(psObject.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", ""))) / 1024);
                                // Convert.ToInt32 throws OverflowException above Int32.MaxValue
                                // items. The catch then zeroes both counts, and the folder can be
                                // reported as empty.
                                itemCount = Convert.ToInt32(psObject.Properties["ItemCount"].Value);

                                // This restores the culture the thread had on entry, by its name.
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                // Restoring by CreateSpecificCulture(ci) builds a new culture
                                // object from the saved name rather than putting back the original
                                // instance.
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                            }
                            catch (Exception e1)
                            {
                                // The restore in the try body is skipped when parsing throws, so
                                // it is repeated here to leave the thread in its entry culture on
                                // this path too.
                                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                totalItemSize = 0;
                                itemCount = 0;

                                // Only the message is logged; processing of this object continues
                                // with both counts at zero.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEmptyPublicFolder", "Column-Total K::" + e1.Message);
                            }

                            // Both values must be zero for a row to be written; a folder with 0 KB
                            // but an item count of 3 is skipped.
                            if (totalItemSize == 0 && itemCount == 0)
                            {
                                dr = reportTable.NewRow();
                                dr["Object Path"] = ObjectPath;
                                // Name and Identity are converted with ToString, while the count
                                // columns below receive the raw property values and rely on the
                                // column types set by AddReportColumns.
                                dr["Folder name"] = psObject.Properties["Name"].Value.ToString();
                                dr["Folder path"] = psObject.Properties["Identity"].Value.ToString();
                                dr["Contact count"] = psObject.Properties["ContactCount"].Value;
                                dr["Owner count"] = psObject.Properties["OwnerCount"].Value;
                                try
                                {
                                    // ItemCount is read again here unconverted; if the read or the
                                    // assignment throws, the row gets 0 instead.
                                    dr["Total number of items"] = psObject.Properties["ItemCount"].Value;
                                }
                                catch (Exception)
                                {
                                    dr["Total number of items"] = 0;
                                }
                                try
                                {
                                    // A null CreationTime becomes an empty string rather than a
                                    // null cell. ToString here runs under the culture restored
                                    // above, so the date text follows the thread's entry culture,
                                    // not en-US.
                                    if (psObject.Properties["CreationTime"].Value != null)
                                        dr["Created time"] = psObject.Properties["CreationTime"].Value.ToString();
                                    else
                                        dr["Created time"] = "";
                                }
                                catch (Exception)
                                {
                                    dr["Created time"] = "";
                                }
                                try
                                {
                                    // Handled the same way as CreationTime: null or a failing read
                                    // stores an empty string.
                                    if (psObject.Properties["LastModificationTime"].Value != null)
                                        dr["Last modified time"] = psObject.Properties["LastModificationTime"].Value.ToString();
                                    else
                                        dr["Last modified time"] = "";
                                }
                                catch (Exception)
                                {
                                    dr["Last modified time"] = "";
                                }

                                // Same culture switch and restore as the size parse above.
                                try
                                {
                                    // The thread culture was restored from ci above, so this test
                                    // takes the same branch as the one before the size parse.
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

                                    // Same parse as TotalItemSize: "0 B (0 bytes)" yields "0
                                    // bytes)", then "0 ", then 0 KB.
                                    int totalDeletedItemSize = Convert.ToInt32((Convert.ToInt64(psObject.Properties["TotalDeletedItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", ""))) / 1024);
                                    dr["Deleted Items (KB)"] = totalDeletedItemSize;

                                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                }
                                catch (Exception e3)
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(ci);
                                    // On any parse failure the column gets 0 and the row is still
                                    // added.
                                    dr["Deleted Items (KB)"] = 0;
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEmptyPublicFolder", "Column-Deleted Items (KB)::" + e3.Message);
                                }
                                // These reads are not guarded. A missing property throws, which
                                // ends the whole loop; the handler below logs it.
                                dr["Total number of associated messages"] = psObject.Properties["AssociatedItemCount"].Value;
                                dr["Total number of deleted items"] = psObject.Properties["DeletedItemCount"].Value;
                                dr["Timestamp"] = Timestamp;
                                // sessionIndex is a field of the class, so every row of one call
                                // shares the same value.
                                dr["SessionIndex"] = sessionIndex;
                                dr["CurrentDate"] = currentDate;

                                // The row joins the table only after every column is set; an
                                // exception earlier drops this row but keeps the rows added before
                                // it.
                                reportTable.Rows.Add(dr);
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // The loop is not resumed after this point; the rows collected so far are still
                // saved by the finally block.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEmptyPublicFolder", e1.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    // DBType is compared with the enum values cast to short; any value other than
                    // SQLServer and Access falls through to the SQLite branch.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // The bulk copy is skipped when no folder qualified as empty.
                        if (reportTable.Rows.Count > 0)
                        {
                            // Only this branch receives the table itself; the other two are given
                            // the connection and table name while the reportTable field still
                            // holds the rows.
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The table is not passed in. InsertIntoMdb and InsertIntoSqlite are
                        // handed only the connection and table name, while reportTable is still
                        // set.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }

                }
                catch (Exception e1)
                {
                    // The "SqlCopy-Method" prefix is used for failures in all three save branches,
                    // not only the SQL Server one.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetEmptyPublicFolder", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears the rows and drops the table so the field holds no rows into the next
                    // report; the empty catch keeps this cleanup from throwing out of the finally
                    // block.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }

        #endregion

        #region GetPublicFolderPermission

        /// <summary>
        /// Runs query 15 for ObjectName and writes one row for every returned object, with no
        /// filtering.
        /// </summary>
        public void GetPublicFolderPermission(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 16 must contain each name written in the loop below.
                AddReportColumns(reportTable, 16);
                #endregion

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr;
                // As with the other reports, a null or empty result still leads to a save of a
                // table with no rows.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 15, ObjectName, "", runspace, dicProxy, false);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {
                            dr = reportTable.NewRow();
                            dr["Object Path"] = ObjectPath;
                            // This query's objects name the folder through "FolderName", where the
                            // empty-folder query uses "Name".
                            dr["Folder name"] = psObject.Properties["FolderName"].Value.ToString();
                            dr["Folder path"] = psObject.Properties["Identity"].Value.ToString();

                            // User is read without a guard; AccessRights is guarded just below, so
                            // a failing read of it leaves access as an empty string.
                            string user = psObject.Properties["User"].Value.ToString();
                            string access = "";
                            try
                            {
                                access = psObject.Properties["AccessRights"].Value.ToString();
                            }
                            catch (Exception) { }

                            // Joins user and rights with " - ": user "U1" and rights "R" give "U1
                            // - R"; with no readable rights the cell is "U1 - ".
                            dr["Permissions"] = user + " - " + access;
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);

                        }

                    }
                }
            }
            catch (Exception e1)
            {
                // Logging here ends the loop; rows already added are saved below.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderPermission", e1.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    // Same three-way save as the other reports, chosen by DBType.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // Called whether or not any rows were collected, unlike the SQL Server
                        // branch.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }

                }
                catch (Exception e1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFolderPermission", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table; the empty catch keeps cleanup errors out of the
                    // finally block.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }

        #endregion

        #region GetPublicFoldersPath

        /// <summary>
        /// Runs query 13 with no target object and stores each returned folder's path and name. It
        /// takes no ObjectPath, ObjectName or Timestamp, so its rows carry only those two values
        /// plus session index and date.
        /// </summary>
        public void GetPublicFoldersPath(string UserName, string Password, string TableName, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, Dictionary<short, string[]> dicProxy)
        {

            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // The four columns are defined here instead of through AddReportColumns; a
                // DataColumn created without a DataType is typed as string, so each cell holds
                // text.
                DataColumn dc = new DataColumn();
                dc.ColumnName = "Folder Path"; reportTable.Columns.Add(dc);
                dc = new DataColumn();
                dc.ColumnName = "Folder Name"; reportTable.Columns.Add(dc);
                dc = new DataColumn();
                dc.ColumnName = "SessionIndex"; reportTable.Columns.Add(dc);
                dc = new DataColumn();
                dc.ColumnName = "CurrentDate"; reportTable.Columns.Add(dc);
                #endregion

                DataRow dr;

                object currentDate = null;
                try
                {
                    // Computed once before the query, so all rows share this date; a failed
                    // conversion leaves it null.
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                // Passes an empty target and a trailing 1 in the position where the date-range
                // reports pass 0.
                Collection<PSObject> psPublicFolderPath = ConnecttoServerPS(UserName, Password, 13, "", "", runspace, dicProxy, false, 1);
                if (psPublicFolderPath != null)
                {
                    if (psPublicFolderPath.Count > 0)
                    {
                        foreach (PSObject psPublicFolder in psPublicFolderPath)
                        {
                            dr = reportTable.NewRow();
                            try
                            {
                                // A missing Identity property makes the read throw, and the cell
                                // falls back to an empty string.
                                dr["Folder Path"] = psPublicFolder.Properties["Identity"].Value;
                            }
                            catch (Exception) { dr["Folder Path"] = ""; }
                            // Name is read without a guard, so a failure here ends the loop
                            // through the outer catch.
                            dr["Folder Name"] = psPublicFolder.Properties["Name"].Value;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // Rows added before the failure remain in the table for the save below.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFoldersPath", e1.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // The bulk copy runs even with zero rows here. Unlike the other reports,
                        // reportTable is cleared but never set to null.
                        BulkCopyToSql(TableName, reportTable, Connection);
                        // The clear follows the copy, so if BulkCopyToSql throws the rows stay in
                        // reportTable. The Access and SQLite branches do not clear the rows at
                        // all.
                        reportTable.Rows.Clear();
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // Receives only the connection and table name, as in the other reports.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }

                }
                catch (Exception e1)
                {
                    // Logs save failures from any of the three branches under this method's name.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFoldersPath", "SqlCopy-Method " + e1.Message);
                }

                #endregion
            }
        }

        #endregion

        #region GetMailboxActivityReport

        /// <summary>
        /// Runs query 16 for ObjectName and passes ReportType, StartDate and EndDate through to
        /// ConnecttoServerPS; each returned object becomes one row of tenant totals for a date.
        /// </summary>
        public void GetMailboxActivityReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, string ReportType, DateTime StartDate, DateTime EndDate, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                object currentDate = null;
                try
                {
                    // The date is built before the columns here; the two steps do not depend on
                    // each other.
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // Column set 17 must hold every name written in the loop below.
                AddReportColumns(reportTable, 17);

                #endregion
                DataRow dr;
                // The 0 fills the same position that GetPublicFoldersPath sets to 1.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 16, ObjectName, "", runspace, dicProxy, false, 0, ReportType, StartDate, EndDate);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {
                            dr = reportTable.NewRow();
                            // TenantName is read without a guard; a missing property ends the
                            // loop.
                            dr["Tenant name"] = psObject.Properties["TenantName"].Value;
                            try
                            {
                                // The value is turned to text and parsed with the thread's current
                                // culture. A string with no zone information parses with Kind
                                // Unspecified, which ToLocalTime treats as UTC, so with the
                                // machine at UTC+2 a value of 00:00 is stored as 02:00.
                                DateTime dateCon= Convert.ToDateTime(psObject.Properties["Date"].Value.ToString());
                                DateTime dateLocalTime=dateCon.ToLocalTime();
                                dr["Date"] = dateLocalTime;}
                            catch (Exception)
                            {
                                // A null Date or text that does not parse leaves the cell as
                                // DBNull, and the row is still added.
                                dr["Date"] = DBNull.Value;
                            }
                            // The counts are stored as the raw property values; their conversion
                            // depends on the column types from AddReportColumns.
                            dr["Total number of active mailboxes"] = psObject.Properties["TotalNumberOfActiveMailboxes"].Value;
                            dr["Number of accounts created"] = psObject.Properties["AccountCreated"].Value;
                            dr["Number of accounts deleted"] = psObject.Properties["AccountDeleted"].Value;
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);

                        }

                    }
                }

            }
            catch (Exception er)
            {
                // Only the message is logged; rows added before the failure are saved in the
                // finally block.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxActivityReport", er.Message);
            }
            finally
            {
                #region Save in DB
                try
                {
                    // With zero rows the SQL Server branch does nothing; the other two branches
                    // are called regardless.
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
                catch (Exception e1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxActivityReport", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table; any exception here is swallowed.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }
        #endregion


        #region GetGroupActivityReport

        /// <summary>
        /// Runs query 17 with ReportType and the date range, producing one row per returned object
        /// with tenant, date and group created and deleted counts.
        /// </summary>
        public void GetGroupActivityReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, string ReportType, DateTime StartDate, DateTime EndDate, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 18 must contain each name assigned below.
                AddReportColumns(reportTable, 18);
                #endregion

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr;
                // Same argument shape as the mailbox activity report, with query 17.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 17, ObjectName, "", runspace, dicProxy, false, 0, ReportType, StartDate, EndDate);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {
                            dr = reportTable.NewRow();
                            dr["Tenant name"] = psObject.Properties["TenantName"].Value;
                            try
                            {
                                // Same parse and UTC-to-local shift as in
                                // GetMailboxActivityReport; failures store DBNull.
                                DateTime dateCon = Convert.ToDateTime(psObject.Properties["Date"].Value.ToString());
                                DateTime dateLocalTime = dateCon.ToLocalTime();
                                dr["Date"] = dateLocalTime;
                            }
                            catch (Exception)
                            {
                                dr["Date"] = DBNull.Value;
                            }
                            // Stored as returned, without conversion in this method.
                            dr["Group created"] = psObject.Properties["GroupCreated"].Value;
                            dr["Group deleted"] = psObject.Properties["GroupDeleted"].Value;
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);
                        }

                    }
                }

            }
            catch (Exception er)
            {
                // Ends the loop; collected rows are still saved below.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupActivityReport", er.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    // Empty results skip only the SQL Server copy; the Access and SQLite inserts
                    // still run.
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
                catch (Exception e1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupActivityReport", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table; the empty catch keeps the finally block from
                    // throwing.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion 
            }
        }

        #endregion


        #region GetMailboxUsageReport

        /// <summary>
        /// Runs query 18 for ObjectName over StartDate to EndDate and writes one row of tenant
        /// mailbox totals per returned object.
        /// </summary>
        public void GetMailboxUsageReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, DateTime StartDate, DateTime EndDate, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table
                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 19 must include every column name used in the loop.
                AddReportColumns(reportTable, 19);
                #endregion
                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr;
                // Passes an empty string where the activity reports pass ReportType.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 18, ObjectName, "", runspace, dicProxy, false, 0, "", StartDate, EndDate);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {
                            dr = reportTable.NewRow();
                            dr["Tenant name"] = psObject.Properties["TenantName"].Value;
                            try
                            {
                                // Same culture-dependent parse and UTC-to-local shift as the
                                // activity reports; a null or unparsable Date gives DBNull.
                                DateTime dateCon = Convert.ToDateTime(psObject.Properties["Date"].Value.ToString());
                                DateTime dateLocalTime = dateCon.ToLocalTime();
                                dr["Date"] = dateLocalTime;
                            }
                            catch (Exception)
                            {
                                dr["Date"] = DBNull.Value;
                            }
                            dr["Total number of mailboxes"] = psObject.Properties["TotalMailboxCount"].Value;
                            dr["Total number of inactive mailboxes"] = psObject.Properties["TotalInactiveMailboxCount"].Value;
                            // These counts are copied as returned, with no division or rounding in
                            // this method.
                            dr["Number of mailboxes exceeded warning size"] = psObject.Properties["MailboxesOverWarningSize"].Value;
                            dr["Number of mailboxes which uses less than 25% of its quota"] = psObject.Properties["MailboxesUsedLessthan25Percent"].Value;
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);
                        }

                    }
                }

            }
            catch (Exception er)
            {
                // Logging ends the loop; rows added so far are still saved.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxUsageReport", er.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    // Saving follows the same three-way DBType choice as the other reports.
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
                catch (Exception e1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxUsageReport", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table; cleanup errors are ignored.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }
        #endregion

        #region GetMailboxUsageDetailReport

        /// <summary>
        /// Runs query 19 for ObjectName over the date range and writes one row per returned mailbox
        /// entry with its size and quota values.
        /// </summary>
        public void GetMailboxUsageDetailReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, DateTime StartDate, DateTime EndDate, Runspace runspace, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 20 must contain each of the names assigned below.
                AddReportColumns(reportTable, 20);
                #endregion

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr;
                // Same argument shape as GetMailboxUsageReport, with query 19.
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 19, ObjectName, "", runspace, dicProxy, false, 0, "", StartDate, EndDate);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        foreach (PSObject psObject in psObjects)
                        {
                            dr = reportTable.NewRow();
                            dr["Tenant name"] = psObject.Properties["TenantName"].Value;
                            try
                            {
                                // Same parse and conversion as the other dated reports; a failure
                                // stores DBNull for this row only.
                                DateTime dateCon = Convert.ToDateTime(psObject.Properties["Date"].Value.ToString());
                                DateTime dateLocalTime = dateCon.ToLocalTime();
                                dr["Date"] = dateLocalTime;
                            }
                            catch (Exception)
                            {
                                dr["Date"] = DBNull.Value;
                            }
                            // From here on each property is read without a guard, so one missing
                            // property ends the whole loop through the outer catch.
                            dr["User name"] = psObject.Properties["UserName"].Value;
                            dr["E-mail address"] = psObject.Properties["WindowsLiveID"].Value;
                            dr["Mailbox plan"] = psObject.Properties["MailboxPlan"].Value;
                            // Sizes are stored in bytes as returned, unlike the public folder
                            // report, which divides by 1024.
                            dr["Mailbox size (bytes)"] = psObject.Properties["MailboxSize"].Value;
                            dr["Current mailbox size (bytes)"] = psObject.Properties["CurrentMailboxSize"].Value;
                            dr["Percentage used"] = psObject.Properties["PercentUsed"].Value;
                            dr["Inactive"] = psObject.Properties["IsInactive"].Value;
                            dr["Issue warning when exceeds (bytes)"] = psObject.Properties["IssueWarningQuota"].Value;
                            dr["Exceeded warning quota"] = psObject.Properties["IsOverWarningQuota"].Value;
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            reportTable.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Rows added before the failure are still saved below.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxUsageDetailReport", er.Message);
            }
            finally
            {
                #region Save in DB

                try
                {
                    // An empty table skips the SQL Server copy but not the other inserts.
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
                catch (Exception e1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxUsageDetailReport", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table; any exception is swallowed.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }

        #endregion

        #region GetMailUserEmail

        /// <summary>
        /// Runs query 8 for ObjectName, forwarding ForAllMailbox where the other reports pass
        /// false, and writes one row per address entry, so one object with three entries yields
        /// three rows.
        /// </summary>
        public void GetMailUserEmail(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            try
            {
                #region Data Table

                //Creating datatable columns
                reportTable = new DataTable();
                // Column set 3 must contain each column name used in the nested loop.
                AddReportColumns(reportTable, 3);
                #endregion

                DataRow dr;
                Collection<PSObject> psObjects = ConnecttoServerPS(UserName, Password, 8, ObjectName, "", runspace, dicProxy, ForAllMailbox);
                if (psObjects != null)
                {
                    if (psObjects.Count > 0)
                    {
                        // Here the date is computed only when objects were returned; every row of
                        // the call shares it.
                        object currentDate = null;
                        try
                        {
                            currentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                        }
                        catch { }

                        foreach (PSObject psObject in psObjects)
                        {
                            // The whole property value is turned to text and split on commas into
                            // separate address entries.
                            string emails = psObject.Properties["ExternalEmailAddress"].Value.ToString();

                            string[] arrMails = emails.Split(new string[] { "," }, StringSplitOptions.None);
                            if (arrMails.Length > 0)
                            {
                                foreach (string email in arrMails)
                                {
                                    // Each entry is split on ":" into a type part and an address
                                    // part.
                                    string[] mailID = email.Split(new string[] { ":" }, StringSplitOptions.None);
                                    dr = reportTable.NewRow();
                                    // The object's own properties are read again for every address
                                    // entry, so these four columns repeat on each of its rows.
                                    dr["Object Path"] = psObject.Properties["DistinguishedName"].Value.ToString();
                                    dr["Object Name"] = psObject.Properties["Name"].Value.ToString();
                                    dr["Display Name"] = psObject.Properties["DisplayName"].Value.ToString();
                                    dr["Alias"] = psObject.Properties["Alias"].Value.ToString();
                                    // Braces are removed from both parts: the entry "{X:y}" gives
                                    // mailID "{X" and "y}", stored as type "X" and address "y".
                                    string email1 = mailID[0].Replace("{", "");
                                    email1 = email1.Replace("}", "");
                                    dr["Email Address Type"] = email1;
                                    // Only the first two colon-separated parts are used; for
                                    // "A:B:C" the stored address is "B".
                                    string email2 = mailID[1].Replace("{", "");
                                    email2 = email2.Replace("}", "");
                                    dr["Email Address"] = email2;

                                    dr["Timestamp"] = Timestamp;
                                    dr["SessionIndex"] = sessionIndex;
                                    dr["CurrentDate"] = currentDate;
                                    reportTable.Rows.Add(dr);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e1)
            {
                // An exception here stops both loops; rows already added are still saved in the
                // finally block.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailUserEmail", e1.Message);
            }
            finally
            {
                #region Save in DB
                try
                {
                    // Same save path as the other reports, chosen by DBType.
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
                catch (Exception e1)
                {
                    // The "SqlCopy-Method" prefix covers failures in any of the three save
                    // branches.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailUserEmail", "SqlCopy-Method " + e1.Message);
                }
                try
                {
                    // Clears and drops the table so the shared field holds no rows afterwards;
                    // errors here are ignored.
                    reportTable.Rows.Clear(); reportTable = null;
                }
                catch (Exception e1)
                {
                }

                #endregion
            }
        }

        #endregion
    }
}
