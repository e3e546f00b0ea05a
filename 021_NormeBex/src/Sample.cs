/*
 * Collects Exchange mailbox data through PowerShell and saves it as report rows in SQL Server,
 * Access or SQLite, with one collector method per report. Each collector builds a fresh
 * reportTable from a column layout chosen by AddReportColumns and fetches objects with
 * ConnecttoServerPS. It copies each object's properties into named columns and stamps every row
 * with the caller's Timestamp, the static sessionIndex and a CurrentDate taken once per run.
 * Saving happens in a finally block, so rows gathered before a failure are still written, and then
 * the table is emptied and released. The collectors read sessionIndex but never set it, so
 * GetSessionIndex runs first to make it one past the largest stored index; GetSessionIndex and
 * GetCurrentDate also load the latest stored CurrentDate into dateCollectionTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.SharePoint.Client;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using Newtonsoft.Json;

namespace NormeBex
{
    public partial class Sample
    {
        #region VariableDeclarations

        /// <summary>
        /// Module tag passed to the error log by this class, except for the per-item entry in
        /// GetMailboxGeneral, which passes its own lower-case names.
        /// </summary>
        public const string ModuleName = "Sample";

        /// <summary>
        /// Working table for the report being collected. Each collector replaces it at the start
        /// and sets it to null at the end, so two collectors on one instance must not run at the
        /// same time or they would overwrite each other's rows.
        /// </summary>
        private DataTable reportTable;

        private ClientContext clientContext;

        public static DateTime oneDriveCreation;

        public static DateTime oneDriveModDate;

        /// <summary>
        /// Set when the user cancels a Teams collection (024 FrmTeamsOutputDisplay).
        /// </summary>
        public static bool blnCancel;

        #endregion VariableDeclarations

        #region MAILBOX-GENERAL
        /// <summary>
        /// Builds the general-properties report, with one row per mailbox object that has contact,
        /// address and phone fields, and then saves the rows to the store chosen by DBType. Errors
        /// are logged and never rethrown, so the caller sees a failure only in the log.
        /// </summary>
        public void GetMailboxGeneral(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            DataRow dr;

            try
            {
                reportTable = new DataTable();

                // Layout 2 is the general-properties column set. Every column name assigned below
                // must exist in it, or the assignment throws and the per-item catch skips that
                // mailbox.
                AddReportColumns(reportTable, 2);

                // This call passes 0 as the third argument and the real ObjectPath, while the
                // e-mail and quota reports pass 1 and an empty path. A null or empty result leaves
                // the table empty and goes straight to the finally block.
                var psObjectscoll = ConnecttoServerPS(UserName, Password, 0, ObjectName, ObjectPath, runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                if (psObjectscoll != null && psObjectscoll.Count > 0)
                {
                    object GetCurrentDateValue = null;

                    try
                    {
                        // Computed once before the loop, so every row of this run carries the same
                        // CurrentDate. Formatting with the invariant culture gives
                        // ConvertValueToDbType a fixed month/day/year text to convert. If the
                        // conversion throws, the value stays null and CurrentDate is null on every
                        // row.
                        GetCurrentDateValue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch { }

                    // Each mailbox is wrapped in its own try, so a missing property or failing
                    // value drops only that mailbox and the loop goes on.
                    foreach (PSObject item in psObjectscoll)
                    {
                        try
                        {
                            if (item.Properties["WindowsEmailAddress"].Value != string.Empty)
                            {
                                dr = reportTable.NewRow();

                                // WindowsEmailAddress fills both Object Path and E-mail.
                                dr["Object Path"] = item.Properties["WindowsEmailAddress"].Value;
                                dr["Object Name"] = item.Properties["Identity"].Value;
                                dr["Display Name"] = item.Properties["DisplayName"].Value;
                                // Alias is written as an empty string and is not read from the
                                // object, unlike in the other two reports.
                                dr["Alias"] = string.Empty;
                                dr["Initials"] = item.Properties["Initials"].Value;
                                dr["First Name"] = item.Properties["FirstName"].Value;
                                dr["Last Name"] = item.Properties["LastName"].Value;
                                dr["Office"] = item.Properties["Office"].Value;
                                dr["Manager"] = item.Properties["Manager"].Value;
                                dr["Assistant Name"] = item.Properties["AssistantName"].Value;
                                dr["Department"] = item.Properties["Department"].Value;
                                dr["Company"] = item.Properties["Company"].Value;
                                dr["E-mail"] = item.Properties["WindowsEmailAddress"].Value;
                                dr["Notes"] = item.Properties["Notes"].Value;
                                dr["Web Page"] = item.Properties["WebPage"].Value;
                                dr["Phone"] = item.Properties["Phone"].Value;
                                dr["Home Phone"] = item.Properties["HomePhone"].Value;
                                dr["Mobile Phone"] = item.Properties["MobilePhone"].Value;
                                dr["Fax"] = item.Properties["Fax"].Value;
                                dr["Pager"] = item.Properties["Pager"].Value;
                                // The four Other... columns below, and Post Office Box, are filled
                                // with empty strings and not read from the object.
                                dr["Other Mobile Phone"] = string.Empty;
                                dr["Other Home Phone"] = string.Empty;
                                dr["Other Telephone"] = string.Empty;
                                dr["Other Fax"] = string.Empty;
                                dr["Street Address"] = item.Properties["StreetAddress"].Value;
                                dr["State or Province"] = item.Properties["StateOrProvince"].Value;
                                dr["Postal Code"] = item.Properties["PostalCode"].Value;
                                dr["Post Office Box"] = string.Empty;
                                dr["City"] = item.Properties["City"].Value;
                                dr["Country or Region"] = item.Properties["CountryOrRegion"].Value;
                                // Calling ToString on a null WhenCreated or WhenChanged throws,
                                // which sends the whole mailbox to the catch below, and no row is
                                // added for it.
                                dr["Created"] = (item.Properties["WhenCreated"].Value).ToString();
                                dr["Modified"] = (item.Properties["WhenChanged"].Value).ToString();
                                dr["Timestamp"] = Timestamp;
                                // SessionIndex is the static value set by GetSessionIndex. If that
                                // call is skipped, rows get whatever value the field already
                                // holds.
                                dr["SessionIndex"] = sessionIndex;
                                dr["CurrentDate"] = GetCurrentDateValue;

                                reportTable.Rows.Add(dr);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A per-mailbox failure is logged and collection continues with the
                            // next object.
                            ActiveErrorLogWriter.WriteToLog("sample", "getmailboxgeneral", ex.Message);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Reached when table setup or the PowerShell call fails. The finally block still
                // runs and saves any rows already added.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxGeneral", exp.Message);
            }
            finally
            {
                try
                {
                    // Runs even after an exception, so partial results are kept. SQL Server gets a
                    // bulk copy of the table and is skipped when there are no rows. The Access and
                    // SQLite inserts are called whatever the row count. They are not handed
                    // reportTable, and the field is cleared only after this step.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                        InsertIntoMdb(oledbconn, TableName);
                    else
                        InsertIntoSqlite(sqliteConn, TableName);

                }
                catch (Exception exp)
                {
                    // Save failures are logged with a "SqlCopy-Method" prefix, which separates
                    // them from collection errors under the same method name.
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxGeneral", "SqlCopy-Method " + exp.Message);
                }
                try
                {
                    // If the constructor at the top threw, reportTable may be null or left over.
                    // This try swallows the resulting error.
                    reportTable.Rows.Clear();
                    // Releases the rows between runs; the next collector creates a new table.
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion MAILBOX-GENERAL

        #region GetSessionIndex

        /// <summary>
        /// Prepares the counter for a new run. It reads the largest SessionIndex and the latest
        /// CurrentDate stored in TableName and sets sessionIndex to one past that maximum, falling
        /// back to 1. It then publishes the result to Valuestore.MailItemReportSessionIndex.
        /// </summary>
        public static void GetSessionIndex(string TableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short dbType)
        {
            try
            {
                // This is the default when the table is empty or a query fails. MAX over no rows
                // gives NULL, the cast or parse below throws, the catch absorbs it, and the run
                // starts at 1.
                sessionIndex = 1;
                // Doubles closing brackets so the name stays inside the bracket quoting used in
                // the queries; for example, a]b becomes [a]]b]. A null name becomes empty.
                TableName = (TableName ?? string.Empty).Replace("]", "]]");
                if (dbType == (short)MailSuite.Support.DBType.Access)
                {
                    using (OleDbCommand objCommand = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), oledbconn))
                    {
                        try
                        {
                            // Worked example: stored indices 1 to 4 give MAX 4, so this run uses
                            // 5. The direct cast needs the provider to return an Int32; any other
                            // type, or DBNull, throws and leaves 1 in place.
                            sessionIndex = (int)objCommand.ExecuteScalar();
                            sessionIndex = sessionIndex + 1;
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex", exp.Message);
                        }
                    }

                    using (OleDbCommand cmdInbox = new OleDbCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), oledbconn))
                    {
                        try
                        {
                            // The latest stored CurrentDate goes into the static
                            // dateCollectionTime. On an empty table the cast fails and the field
                            // keeps its previous value.
                            dateCollectionTime = (DateTime)cmdInbox.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex", exp.Message);
                        }
                    }
                }
                else if (dbType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    // The SQL Server queries add the dbo schema. Unlike the Access branch,
                    // failures here are absorbed without a log entry.
                    using (SqlCommand objCommand = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {
                        try
                        {
                            sessionIndex = (int)objCommand.ExecuteScalar();
                            sessionIndex = sessionIndex + 1;
                        }
                        catch { }
                    }

                    using (SqlCommand cmdInbox = new SqlCommand(string.Format("SELECT Max([CurrentDate]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmdInbox.ExecuteScalar();
                        }
                        catch { }
                    }
                }
                else if (dbType == (short)MailSuite.Support.DBType.SQLite)
                {
                    using (SQLiteCommand objCommand = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), sqliteConn))
                    {
                        try
                        {
                            // The SQLite result goes through ToString and int.Parse instead of a
                            // direct cast. A NULL maximum from an empty table does not parse, so
                            // sessionIndex stays 1.
                            sessionIndex = int.Parse(objCommand.ExecuteScalar().ToString());
                            sessionIndex = sessionIndex + 1;
                        }
                        catch { }
                    }
                    using (SQLiteCommand cmdInbox = new SQLiteCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), sqliteConn))
                    {
                        try
                        {
                            // The stored date text is parsed with the thread's current culture, so
                            // it must be in a form that culture reads.
                            dateCollectionTime = DateTime.Parse(cmdInbox.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }
            }
            catch (Exception excp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex()", excp.Message);
            }
            // This assignment sits outside the try, so the value store always receives the index,
            // which is 1 if the first query failed.
            MailSuite.Support.Valuestore.MailItemReportSessionIndex = sessionIndex;
        }

        #endregion GetSessionIndex

        #region GetCurrentDate

        /// <summary>
        /// Reloads only the latest stored CurrentDate into dateCollectionTime for the chosen
        /// database type. It also resets sessionIndex to 1 without reading the stored maximum, so
        /// when both are needed, GetSessionIndex must run after this method, not before it.
        /// </summary>
        public static void GetCurrentDate(string TableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, SQLiteConnection sqliteCOnn, short dbType)
        {
            try
            {
                sessionIndex = 1;
                TableName = (TableName ?? string.Empty).Replace("]", "]]");
                if (dbType == (short)MailSuite.Support.DBType.Access)
                {
                    // Every branch of this method logs its failure, including an empty table,
                    // where MAX yields NULL and the cast fails; dateCollectionTime then keeps its
                    // earlier value.
                    using (OleDbCommand cmdInbox = new OleDbCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), oledbconn))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmdInbox.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCurrentDate", exp.Message);
                        }
                    }
                }
                else if (dbType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    using (SqlCommand cmdInbox = new SqlCommand(string.Format("SELECT Max([CurrentDate]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)cmdInbox.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCurrentDate", exp.Message);
                        }
                    }
                }
                else
                {
                    // Any dbType other than Access or SQL Server is treated as SQLite here,
                    // whereas GetSessionIndex does nothing for an unlisted type.
                    using (SQLiteCommand cmdInbox = new SQLiteCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), sqliteCOnn))
                    {
                        try
                        {
                            dateCollectionTime = DateTime.Parse(cmdInbox.ExecuteScalar().ToString());
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCurrentDate", exp.Message);
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCurrentDate()", excp.Message);
            }
        }

        #endregion GetCurrentDate

        #region GetMailboxEmail

        /// <summary>
        /// Builds the e-mail address report, with one row for each address entry of each mailbox,
        /// split into its type prefix and the address itself. The rows are then saved the same way
        /// as in the other collectors.
        /// </summary>
        public void GetMailboxEmail(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            DataRow dr;
            try
            {
                reportTable = new DataTable();

                // Layout 3 holds the address columns plus the common Timestamp, SessionIndex and
                // CurrentDate.
                AddReportColumns(reportTable, 3);

                // This report does not use ObjectPath; an empty path is passed in its place.
                var psObjectscoll = ConnecttoServerPS(UserName, Password, 1, ObjectName, "", runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                if (psObjectscoll != null && psObjectscoll.Count > 0)
                {
                    object GetCurrentDateValue = null;

                    try
                    {
                        GetCurrentDateValue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch { }

                    foreach (PSObject item in psObjectscoll)
                    {
                        // Unwraps the PowerShell value to its base ArrayList. This line sits
                        // outside the per-address try, so a mailbox without a usable list throws
                        // to the outer catch and stops the loop for all remaining mailboxes; the
                        // finally block still saves the rows already added.
                        var EmailAddresses = (item.Properties["EmailAddresses"].Value as PSObject).BaseObject as ArrayList;
                        if (EmailAddresses.Count > 0)
                        {
                            foreach (string email in EmailAddresses)
                            {
                                try
                                {
                                    string[] args1 = email.Split(new char[]{':'}, 2);
                                    if (args1.Length == 2)
                                    {
                                        dr = reportTable.NewRow();

                                        dr["Object Path"] = item.Properties["WindowsEmailAddress"].Value;
                                        // Name, DisplayName and Alias are converted to text, so a
                                        // null in any of them throws, and that address is logged
                                        // and skipped.
                                        dr["Object Name"] = (item.Properties["Name"].Value).ToString();
                                        dr["Display Name"] = (item.Properties["DisplayName"].Value).ToString();
                                        dr["Alias"] = (item.Properties["Alias"].Value).ToString();
                                        dr["Email Address Type"] = args1[0];
                                        if (args1.Length == 2)
                                            dr["Email Address"] = args1[1];
                                        else
                                            dr["Email Address"] = (item.Properties["UserPrincipalName"].Value).ToString();
                                        dr["Timestamp"] = Timestamp;
                                        // The per-run stamping is the same as in the general
                                        // report.
                                        dr["SessionIndex"] = sessionIndex;
                                        dr["CurrentDate"] = GetCurrentDateValue;

                                        reportTable.Rows.Add(dr);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxEmail", ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxEmail", ex.Message);
            }
            finally
            {
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                        InsertIntoMdb(oledbconn, TableName);
                    else
                        InsertIntoSqlite(sqliteConn, TableName);

                }
                catch (Exception exp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxEmail", "SqlCopy-Method " + exp.Message);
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
        #endregion GetMailboxEmail

        #region MAILBOX-QUOTA
        /// <summary>
        /// Builds the quota and delivery-settings report, with one row per mailbox holding policy,
        /// retention, size limits in KB, forwarding and permission fields. Only the five size
        /// conversions have their own try; any other failure ends the loop for the remaining
        /// mailboxes, and only the rows added before it are saved.
        /// </summary>
        public void GetMailboxQuota(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace, bool ForAllMailbox, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            DataRow dr;
            // Holds the culture switched in while sizes are parsed; every size block reuses it.
            CultureInfo currculture = null;
            try
            {
                reportTable = new DataTable();

                // Layout 0 is the quota column set.
                AddReportColumns(reportTable, 0);

                var psObjectscoll = ConnecttoServerPS(UserName, Password, 1, ObjectName, "", runspace, dicProxy, ForAllMailbox, 0, "", null, null, null);
                if (psObjectscoll != null && psObjectscoll.Count > 0)
                {
                    object GetCurrentDateValue = null;

                    try
                    {
                        GetCurrentDateValue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch { }

                    foreach (PSObject item in psObjectscoll)
                    {
                        dr = reportTable.NewRow();

                        dr["Object Path"] = item.Properties["WindowsEmailAddress"].Value;
                        dr["Object Name"] = item.Properties["Name"].Value;
                        dr["Display Name"] = item.Properties["DisplayName"].Value;
                        dr["Alias"] = item.Properties["Alias"].Value;
                        dr["E-mail"] = item.Properties["PrimarySmtpAddress"].Value;
                        dr["Mailbox Plan"] = item.Properties["MailboxPlan"].Value;
                        dr["Managed Folder Mailbox Policy"] = item.Properties["ManagedFolderMailboxPolicy"].Value;
                        dr["Retention Start Date"] = item.Properties["StartDateForRetentionHold"].Value;
                        dr["Retention End Date"] = item.Properties["EndDateForRetentionHold"].Value;

                        // Name of the thread's culture before any switch. It is captured per
                        // mailbox so each size block can restore it afterwards.
                        var defaultCulture = Thread.CurrentThread.CurrentCulture.Name;
                        try
                        {
                            string[] outGoingSize = null;
                            var outGoingKB = 0;

                            // Puts an en-US or invariant culture on the thread, including the UI
                            // culture, while the size text is converted, so the number conversion
                            // does not depend on the user's regional settings.
                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                                currculture = CultureInfo.InvariantCulture;
                            else
                                currculture = CultureInfo.CreateSpecificCulture("en-US");

                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;

                            // Takes the byte count inside the parentheses. Worked example: "35 MB
                            // (36,700,160 bytes)" splits at "(" into "36,700,160 bytes)", at 'b'
                            // into "36,700,160 ", and is then trimmed and stripped of commas to
                            // give "36700160". A value with no "(" has no second part, so the
                            // index throws and the catch stores 0.
                            outGoingSize =
                                Convert.ToInt64(
                                    item.Properties["MaxSendSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1]
                                           .Split('b')[0].Trim().Replace(",", "")).ToString().Split('.');
                            // The Split('.') on the Int64 text returns the whole number as its
                            // only part. Integer division then truncates to whole kilobytes:
                            // 36700160 / 1024 = 35840, and 1500 bytes gives 1.
                            outGoingKB = Convert.ToInt32((Convert.ToInt64(outGoingSize[0]) / 1024));

                            dr["Outgoing Message Size (KB)"] = outGoingKB;
                            // The restore uses the name of the culture that was current before
                            // the block; the catch restores it too when the conversion throws.
                            currculture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;
                        }
                        catch (Exception ex)
                        {
                            // Restores the original culture before recording 0 and logging, so a
                            // failed parse does not leave the thread in en-US.
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            dr["Outgoing Message Size (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "Outgoing Message Size (KB)::" + ex.Message);
                        }

                        try
                        {
                            string[] InCommingSize = null;
                            var inCommingKB = 0;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                                currculture = CultureInfo.InvariantCulture;
                            else
                                currculture = CultureInfo.CreateSpecificCulture("en-US");

                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;

                            // Same culture switch and parsing as for the outgoing limit, applied
                            // to MaxReceiveSize.
                            InCommingSize =
                                Convert.ToInt64(
                                    item.Properties["MaxReceiveSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1]
                                           .Split('b')[0].Trim().Replace(",", "")).ToString().Split('.');
                            inCommingKB = Convert.ToInt32((Convert.ToInt64(InCommingSize[0]) / 1024));

                            dr["Incoming Message Size (KB)"] = inCommingKB;
                            currculture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;
                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            dr["Incoming Message Size (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "Incoming Message Size (KB)::" + ex.Message);
                        }

                        // These values are copied as returned, with no conversion.
                        dr["Accept Messages From"] = item.Properties["AcceptMessagesOnlyFrom"].Value;
                        dr["Reject Messages From"] = item.Properties["RejectMessagesFrom"].Value;
                        dr["Require That All Senders Are Authenticated"] = item.Properties["RequireSenderAuthenticationEnabled"].Value;
                        dr["Home Server"] = item.Properties["ServerLegacyDN"].Value;

                        try
                        {
                            string[] issueWarningQuota = null;
                            var issueWarningQuotaKb = 0;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                                currculture = CultureInfo.InvariantCulture;
                            else
                                currculture = CultureInfo.CreateSpecificCulture("en-US");

                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;

                            // Same steps for the warning quota; for example, "2 GB (2,147,483,648
                            // bytes)" gives 2147483648 / 1024 = 2097152 KB.
                            issueWarningQuota =
                                Convert.ToInt64(
                                    item.Properties["IssueWarningQuota"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1]
                                           .Split('b')[0].Trim().Replace(",", "")).ToString().Split('.');
                            issueWarningQuotaKb = Convert.ToInt32((Convert.ToInt64(issueWarningQuota[0]) / 1024));

                            dr["Issue warning at (KB)"] = issueWarningQuotaKb;
                            currculture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;
                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            dr["Issue warning at (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "Column-Issue warning at (KB)::" + ex.Message);
                        }

                        try
                        {
                            string[] issueProhibitSendQuotaQuota = null;
                            var issueProhibitSendQuotaKb = 0;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                                currculture = CultureInfo.InvariantCulture;
                            else
                                currculture = CultureInfo.CreateSpecificCulture("en-US");

                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;

                            // Same steps for ProhibitSendQuota.
                            issueProhibitSendQuotaQuota =
                                Convert.ToInt64(
                                    item.Properties["ProhibitSendQuota"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1]
                                           .Split('b')[0].Trim().Replace(",", "")).ToString().Split('.');
                            issueProhibitSendQuotaKb = Convert.ToInt32((Convert.ToInt64(issueProhibitSendQuotaQuota[0]) / 1024));

                            dr["Prohibit send at (KB)"] = issueProhibitSendQuotaKb;
                            currculture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;
                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            dr["Prohibit send at (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "Column-Prohibit send at (KB)::" + ex.Message);
                        }

                        try
                        {
                            string[] issueProhibitSendReceiveQuota = null;
                            var issueProhibitSendReceiveQuotaKb = 0;

                            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
                                currculture = CultureInfo.InvariantCulture;
                            else
                                currculture = CultureInfo.CreateSpecificCulture("en-US");

                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;

                            // Same steps for ProhibitSendReceiveQuota. A kilobyte result above the
                            // Int32 range makes Convert.ToInt32 throw, and the column gets 0.
                            issueProhibitSendReceiveQuota =
                                Convert.ToInt64(
                                    item.Properties["ProhibitSendReceiveQuota"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1]
                                           .Split('b')[0].Trim().Replace(",", "")).ToString().Split('.');
                            issueProhibitSendReceiveQuotaKb = Convert.ToInt32((Convert.ToInt64(issueProhibitSendReceiveQuota[0]) / 1024));

                            dr["Prohibit send and receive at (KB)"] = issueProhibitSendReceiveQuotaKb;
                            currculture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentCulture = currculture;
                            Thread.CurrentThread.CurrentUICulture = currculture;
                        }
                        catch (Exception ex)
                        {
                            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(defaultCulture);
                            dr["Prohibit send and receive at (KB)"] = 0;
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "Column-Prohibit send and receive at (KB)::" + ex.Message);
                        }

                        // A case-insensitive match on "False" marks the row Custom and takes
                        // RetainDeletedItemsFor as the day count. Any other text, including
                        // "True", selects the store defaults with 0 days. A null value throws here
                        // and ends the loop.
                        if (string.Compare(item.Properties["UseDatabaseRetentionDefaults"].Value.ToString(), "False",
                                                     StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            dr["Deleted Item Retention Settings"] = "Custom"; dr["Keep Deleted Item For (days)"] = item.Properties["RetainDeletedItemsFor"].Value;
                        }
                        else
                        {
                            dr["Deleted Item Retention Settings"] = "Use Mailbox Store defaults"; dr["Keep Deleted Item For (days)"] = 0;
                        }
                        dr["Forwarding Address To"] = item.Properties["ForwardingAddress"].Value;
                        // GrantSendOnBehalfTo is stored as text; a null value throws here and goes
                        // to the outer catch.
                        dr["Give Send On Behalf Of Permission To"] = item.Properties["GrantSendOnBehalfTo"].Value.ToString();
                        dr["Do Not Permanently Delete Items"] = item.Properties["RetainDeletedItemsUntilBackup"].Value;
                        dr["Deliver Messages To Both Forwarding Address And Mailbox"] = item.Properties["DeliverToMailboxAndForward"].Value;
                        dr["Recipient Limits"] = item.Properties["RecipientLimits"].Value;
                        dr["Mailboxes hidden from Address Book"] = item.Properties["HiddenFromAddressListsEnabled"].Value;
                        dr["Use Default DB Quota"] = item.Properties["UseDatabaseQuotaDefaults"].Value;
                        // Stores the inverse of IsMailboxEnabled. Convert.ToBoolean turns a null
                        // into false, so a missing value is reported as disabled.
                        dr["Account is disabled"] = !Convert.ToBoolean(item.Properties["IsMailboxEnabled"].Value);

                        dr["Timestamp"] = Timestamp;
                        dr["SessionIndex"] = sessionIndex;
                        dr["CurrentDate"] = GetCurrentDateValue;

                        reportTable.Rows.Add(dr);
                    }
                }
            }
            catch (Exception exp)
            {
                // Reached when the PowerShell call, setup or any property read outside the size
                // blocks fails. Rows added before the failure are still saved below.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", exp.Message);
            }
            finally
            {
                try
                {
                    // Same save step as in the other collectors: a bulk copy for SQL Server only
                    // when rows exist, and direct inserts for Access or SQLite otherwise.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                            BulkCopyToSql(TableName, reportTable, Connection);
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                        InsertIntoMdb(oledbconn, TableName);
                    else
                        InsertIntoSqlite(sqliteConn, TableName);
                }
                catch (Exception exp)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxQuota", "SqlCopy-Method " + exp.Message);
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
        #endregion MAILBOX-QUOTA

    }
}
