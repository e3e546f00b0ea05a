/*
 * Builds and reads the report tables behind the distribution-group response-time reports. A
 * received mail and its reply become one row, with the two response gaps written both as readable
 * text and as minutes, and each row is written to the database as soon as it is built. Rows of the
 * current session are then loaded back per group, and a lookup by Internet Message Id tells
 * whether a message was already stored. The static sessionIndex tags every row written and filters
 * every query. The methods share the report connection fields and reportTableName, which is set
 * just before each WritetoDatabase call. GetCollectionMemberinbox_DistributionGroup creates the
 * member-inbox and send-as tables, but only when export is requested.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Globalization;
using MailSuite.Support;
using static MailSuite.Support.Common;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        #region Class Properties
        List<ListEmailandDispName> listEmailandDispName = new List<ListEmailandDispName>();
        /// <summary>
        /// Static and starting at 1, so every instance shares it. Each row written below carries it
        /// in [SessionIndex], and GetMailsFromDB and CheckWhetherItemExists match only rows with
        /// the same value, so changing it between writing and reading hides the earlier rows.
        /// </summary>
        public static int sessionIndex = 1;
        /// <summary>
        /// Static initializer, so it holds the time the class was first initialized rather than the
        /// time of each call.
        /// </summary>
        public static DateTime dateCollectionTime = DateTime.Now;
        public static string Processingmailitem = string.Empty;
        /// <summary>
        /// Holds the last table name set by GetCollectionMemberinbox_DistributionGroup. The foreach
        /// in GetMailsFromDB declares a local of the same name, which hides this field inside that
        /// loop.
        /// </summary>
        string tableName = string.Empty;
        public static int sessionindexdistributionMails = 1;
        public bool blnSessionindex = true;
        /// <summary>
        /// Plain holder pairing an address with a display name; both properties start as null.
        /// </summary>
        public class ListEmailandDispName
        {
            public string emailaddress { get; set; }
            public string DisplayName { get; set; }
        }
        #endregion

        #region Create & Populate Table

        #region Populate Table
        /// <summary>
        /// Builds one row of dt for a received mail and its reply, counts it in rowCount, adds it
        /// to dt and writes it at once to the within-limit distribution table. diff feeds the
        /// "Total" text and minutes columns and diff1 feeds the "Actual" pair. Both are only read,
        /// so passing them by ref does not change them. The returned row has already been added and
        /// written.
        /// </summary>
        private DataRow AddItemToRow_DistributionGroup(DataTable dt, ref int rowCount, string dName, string emailaddr, DateTime receivedtime, string rcvd_frm, string rcvd_to, string rcvd_cc,
                                                           string rcvd_subject, DateTime date_created, string sender, string to, string cc, string subject, ref TimeSpan diff, ref TimeSpan diff1, string actual_sendr)
        {
            rowCount += 1;
            DataRow dr = dt.NewRow();
            dr["Actual Sender Address"] = actual_sendr;
            dr["User Mailbox Name"] = dName;
            dr["User Email Address"] = emailaddr;
            dr["Received Mail From Address"] = rcvd_frm;
            string s1 = string.Empty;
            string s2 = string.Empty;
            // Only days, hours and minutes are used in the text. Seconds and milliseconds are
            // dropped here but are still counted in TotalMinutes below.
            int day = diff.Days;
            int dmin = diff.Minutes;
            int dhr = diff.Hours;
            int day1 = diff1.Days;
            int dmin1 = diff1.Minutes;
            int dhr1 = diff1.Hours;
            // Each nonzero part is shown and each zero part is left out, joined by a comma with no
            // space. For 1 day 0 hours 5 minutes the fourth branch gives "1 Days,5 Minutes", and
            // for 2 hours 0 minutes 30 seconds the seventh gives "2 Hours". Only when all three
            // parts are zero, for example 45 seconds, does the else give "Less than 1 minute". A
            // negative span has nonzero parts, so it is formatted with minus signs.
            if (day != 0 && dhr != 0 && dmin != 0)
            {
                s1 = string.Format("{0}{1},{2}{3},{4}{5}", day.ToString(), " Days", dhr.ToString(), " Hours", dmin.ToString(), " Minutes");
            }
            else if (day == 0 && dhr != 0 && dmin != 0)
            {
                s1 = string.Format("{0}{1},{2}{3}", dhr.ToString(), " Hours", dmin.ToString(), " Minutes");
            }
            else if (day == 0 && dhr == 0 && dmin != 0)
            {
                s1 = string.Format("{0}{1}", dmin.ToString(), " Minutes");
            }
            else if (day != 0 && dhr == 0 && dmin != 0)
            {
                s1 = string.Format("{0}{1},{2}{3}", day.ToString(), " Days", dmin.ToString(), " Minutes");
            }
            else if (day != 0 && dhr != 0 && dmin == 0)
            {
                s1 = string.Format("{0}{1},{2}{3}", day.ToString(), " Days", dhr.ToString(), " Hours");
            }
            else if (day != 0 && dhr == 0 && dmin == 0)
            {
                s1 = string.Format("{0}{1}", day.ToString(), " Days");
            }
            else if (day == 0 && dhr != 0 && dmin == 0)
            {
                s1 = string.Format("{0}{1}", dhr.ToString(), " Hours");
            }
            else
            {
                s1 = "Less than 1 minute";
            }
            // Applies the same rules to diff1 for the actual response duration.
            if (day1 != 0 && dhr1 != 0 && dmin1 != 0)
            {
                s2 = string.Format("{0}{1},{2}{3},{4}{5}", day1.ToString(), " Days", dhr1.ToString(), " Hours", dmin1.ToString(), " Minutes");
            }
            else if (day1 == 0 && dhr1 != 0 && dmin1 != 0)
            {
                s2 = string.Format("{0}{1},{2}{3}", dhr1.ToString(), " Hours", dmin1.ToString(), " Minutes");
            }
            else if (day1 == 0 && dhr1 == 0 && dmin1 != 0)
            {
                s2 = string.Format("{0}{1}", dmin1.ToString(), " Minutes");
            }
            else if (day1 != 0 && dhr1 == 0 && dmin1 != 0)
            {
                s2 = string.Format("{0}{1},{2}{3}", day1.ToString(), " Days", dmin1.ToString(), " Minutes");
            }
            else if (day1 != 0 && dhr1 != 0 && dmin1 == 0)
            {
                s2 = string.Format("{0}{1},{2}{3}", day1.ToString(), " Days", dhr1.ToString(), " Hours");
            }
            else if (day1 != 0 && dhr1 == 0 && dmin1 == 0)
            {
                s2 = string.Format("{0}{1}", day1.ToString(), " Days");
            }
            else if (day1 == 0 && dhr1 != 0 && dmin1 == 0)
            {
                s2 = string.Format("{0}{1}", dhr1.ToString(), " Hours");
            }
            else
            {
                s2 = "Less than 1 minute";
            }

            dr["Total Response Mail Time Duration"] = s1;
            // Stored as fractional minutes: 1 day 5 minutes gives 1445 and 90 seconds gives 1.5.
            // Reports can sort and total on this number while the text column stays readable.
            dr["TotalResponseTimeMinutes"] = diff.TotalMinutes;
            dr["Actual Response Mail Time Duration"] = s2;
            dr["ActualResponseTimeMinutes"] = diff1.TotalMinutes;
            dr["Received Mail To Address"] = rcvd_to;
            dr["Received Mail CC"] = rcvd_cc;
            dr["Received Mail Subject"] = rcvd_subject;
            // Dates pass through fixed month/day/year text in the invariant culture, so the text
            // handed to ConvertValueToDbtype does not change with the machine's regional settings.
            dr["Received Mail ReceivedTime"] = ConvertValueToDbtype(receivedtime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr["Sent Mail From Address"] = sender;
            dr["Sent Mail To Address"] = to;
            dr["Sent Mail CC"] = cc;
            dr["Sent Mail Subject"] = subject;
            dr["Sent Mail Time"] = ConvertValueToDbtype(date_created.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // Stamped with the local time when the row is built, not with the collection start
            // time.
            dr["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr["SessionIndex"] = sessionIndex;
            // The row stays in dt as well, so dt keeps growing with every call in addition to the
            // database write.
            dt.Rows.Add(dr);
            if (dt.Rows.Count != 0)
            {
                // reportTableName is set to the target table just before the row is written.
                reportTableName = string.Empty;
                reportTableName = "TBL_DistributionMails_WithInExceedTimeLimit_6";
                WritetoDatabase(dr, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, dt);
            }
            return dr;
        }

        /// <summary>
        /// Fills the responded-mail columns of a row the caller already created, adds it to dt and
        /// writes it to the full-conversation table. dr must come from dt.NewRow() and must not
        /// already be in a table, or Rows.Add throws. Unlike the method above, the date column here
        /// is named CurrentDate, so the target table has to use that spelling.
        /// </summary>
        private void AddItemToRow_DistributionGroup_FullConversation(DataTable dt, ref DataRow dr, ref bool blnctfolder, string f1, DateTime datecreated, string frm, string to, string cc, string subject, string orgsender)
        {
            dr["Actual Sender Address"] = orgsender;
            dr["Responded Mail From Address"] = frm;
            dr["Responded Mail To Address"] = to;
            dr["Responded Mail Folder Name"] = f1;
            dr["Responded Mail Subject"] = subject;
            dr["Responded Mail CC"] = cc;
            dr["Responded Mail Sent Time"] = ConvertValueToDbtype(datecreated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr["SessionIndex"] = sessionIndex;
            dt.Rows.Add(dr);
            // Set just before the write, replacing whatever name the previous write left in
            // reportTableName.
            reportTableName = "TBL_DistributionFullCoversation_5";
            WritetoDatabase(dr, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, dt);
        }

        #endregion

        #region Invoke Add Item in Data Table

        #region Create Data Table Name
        /// <summary>
        /// Opens the tenant's report database and, for each table name in mbxlist, loads the rows
        /// of the current sessionIndex that match groupname into dt or dtNew. Nothing is cleared
        /// here, so both tables accumulate rows across iterations and across calls. Errors are
        /// logged and the method returns normally, keeping whatever was filled before the failure.
        /// </summary>
        private void GetMailsFromDB(List<string> mbxlist, DataTable dt, DataTable dtNew, string groupname)
        {
            try
            {
                string dBaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                string tbldistributionmail = string.Empty;
                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dBaseName,
                    out reportSqlConnection, out reportOleDbConnection, out reportSqliteConnection, Valuestore.DBType, "", Valuestore.accessdblocation))
                {
                    // Each name from mbxlist is placed directly into the SQL text, while groupname
                    // is passed as a parameter.
                    foreach (string tableName in mbxlist)
                    {

                        // DBType 1 reads through the SQL Server connection reportSqlConnection and DBType 2 through
                        // the SQLite connection reportSqliteConnection. Any other value reads nothing.
                        if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                        {
                            // State 0 is ConnectionState.Closed. The connection is opened only if
                            // it is closed, then reused for the remaining tables in the loop.
                            if (reportSqlConnection.State == 0)
                            {
                                reportSqlConnection.Open();
                            }
                            // Filters on [User Email Address] for the mailbox, shared and
                            // external-user report names, for the distribution-group summary when
                            // reading one of the two _6 tables, and for the shared-mailbox summary
                            // when reading one of the two _4 tables. Every other case filters on
                            // [Group Name]. For example, under "Response Time Summary for
                            // Distribution Group", TBL_DistributionMails_AfterExceedLimit_6 is
                            // matched by user address, but TBL_DistributionMemberInboxMails_1 is
                            // matched by group name.
                            if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || Valuestore.ReportName == "Response Time for mails from External users" || ((Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportName == "Response Time Summary for Distribution Group") && (tableName == "TBL_DistributionMails_WithInExceedTimeLimit_6" || tableName == "TBL_DistributionMails_AfterExceedLimit_6")) || (Valuestore.ReportName == "Response Time Summary for Shared Mailbox" && (tableName == "TBL_ExceedTime_SharedMB_4" || tableName == "TBL_NonExceedTime_SharedMB_4")))
                            {
                                tbldistributionmail = string.Format("Select * From {0} Where [SessionIndex] = {1} and [User Email Address] = @groupname", tableName, sessionIndex);
                            }
                            else
                            {
                                tbldistributionmail = string.Format("Select * From {0} Where [SessionIndex] = {1} and [Group Name] = @groupname", tableName, sessionIndex);
                            }
                            // A CommandTimeout of 0 lets a SqlCommand run with no time limit.
                            SqlCommand sqlcmd = new SqlCommand(tbldistributionmail, reportSqlConnection) { CommandTimeout = 0 };
                            sqlcmd.Parameters.AddWithValue("@groupname", groupname ?? string.Empty);
                            SqlDataAdapter sqlda = new SqlDataAdapter(sqlcmd);
                            // The member-inbox table, the _4 and _6 tables and the listed report
                            // names fill dt, and any other table fills dtNew. Continuing the
                            // example, TBL_DistributionMemberInboxMails_1 goes into dt, while
                            // TBL_DisGroupSendAsUserSentMailsTable under the distribution-group
                            // summary goes into dtNew. Fill adds any missing columns, so rows from
                            // different tables can share one DataTable holding the union of their
                            // columns.
                            if (tableName == "TBL_DistributionMemberInboxMails_1" || tableName == "TBL_ExceedTime_SharedMB_4" || tableName == "TBL_NonExceedTime_SharedMB_4" || Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "Response Time for mails from External users" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || tableName == "TBL_DistributionMails_WithInExceedTimeLimit_6" || tableName == "TBL_DistributionMails_AfterExceedLimit_6")
                            {
                                sqlda.Fill(dt);
                            }
                            else
                            {
                                sqlda.Fill(dtNew);
                            }
                            sqlda.Dispose();
                        }
                        else if (Valuestore.DBType == Database_Type.SQLite)
                        {
                            if (reportSqliteConnection.State == 0)
                            {
                                reportSqliteConnection.Open();
                            }
                            // Same filter choice as the SQL Server branch. The report names appear
                            // in a different order, but the set is the same.
                            if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "Response Time for mails from External users" || ((Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportName == "Response Time Summary for Distribution Group") && (tableName == "TBL_DistributionMails_WithInExceedTimeLimit_6" || tableName == "TBL_DistributionMails_AfterExceedLimit_6")) || (Valuestore.ReportName == "Response Time Summary for Shared Mailbox" && (tableName == "TBL_ExceedTime_SharedMB_4" || tableName == "TBL_NonExceedTime_SharedMB_4")))
                            {
                                tbldistributionmail = string.Format("Select * From {0} Where [SessionIndex] = {1} and [User Email Address] = @groupname", tableName, sessionIndex);
                            }
                            else
                            {
                                tbldistributionmail = string.Format("Select * From {0} Where [SessionIndex] = {1} and [Group Name] = @groupname", tableName, sessionIndex);
                            }
                            SQLiteCommand litecmd = new SQLiteCommand(tbldistributionmail, reportSqliteConnection) { CommandTimeout = 0 };
                            litecmd.Parameters.AddWithValue("@groupname", groupname ?? string.Empty);
                            SQLiteDataAdapter sqlda = new SQLiteDataAdapter(litecmd);
                            // Same dt and dtNew split as the SQL Server branch.
                            if (tableName == "TBL_DistributionMemberInboxMails_1" || tableName == "TBL_ExceedTime_SharedMB_4" || tableName == "TBL_NonExceedTime_SharedMB_4" || Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "Response Time Summary for Mailbox" || Valuestore.ReportName == "Response Time for mails from External users" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" || tableName == "TBL_DistributionMails_WithInExceedTimeLimit_6" || tableName == "TBL_DistributionMails_AfterExceedLimit_6")
                            {
                                sqlda.Fill(dt);
                            }
                            else
                            {
                                sqlda.Fill(dtNew);
                            }
                            sqlda.Dispose();
                        }
                    }
                }
                // Closes whichever connection the loop used if it is still open. The connection
                // fields themselves stay set.
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {

                    if (reportSqlConnection != null && reportSqlConnection.State == ConnectionState.Open)
                        reportSqlConnection.Close();
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    if (reportSqliteConnection != null && reportSqliteConnection.State == ConnectionState.Open)
                        reportSqliteConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailsFromDB()", ex.Message);
            }
        }
        #endregion

        #region Check Existing Item
        /// <summary>
        /// Returns true when tableName already holds a row for idValue in the current session. Only
        /// the first non-null connection is used, checked in the order OleDb, SQL Server, SQLite.
        /// Any failure gives false: the inner catches swallow query errors without logging, and the
        /// outer catch logs.
        /// </summary>
        public bool CheckWhetherItemExists(string idValue, string tableName, OleDbConnection oledbConn, SqlConnection sqlConn, SQLiteConnection liteConn, string groupname)
        {
            bool processStatus = false;
            try
            {
                if (oledbConn != null)
                {
                    // This query matches on [Session] rather than [SessionIndex] and does not
                    // filter by groupname, so a message counts as present for any group.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT TOP 1 [{0}].[Identity] FROM [{0}] WHERE [{0}].[Internet Message Id] = ? and [Session] = {1}", tableName, sessionIndex), oledbConn))
                    {
                        cmd.Parameters.AddWithValue("?", idValue ?? string.Empty);
                        try
                        {
                            // ExecuteScalar returns null when no row matches. The string cast
                            // throws if [Identity] holds a non-string value, and that exception is
                            // caught and read as false.
                            if ((string)cmd.ExecuteScalar() != null)
                            {
                                processStatus = true;
                            }
                            else
                            {
                                processStatus = false;
                            }
                        }
                        catch { processStatus = false; }
                    }
                }
                else if (sqlConn != null)
                {
                    // With SELECT TOP 1 *, ExecuteScalar returns the first column of the matched
                    // row. The row counts as found only when that value casts to a non-null
                    // string, so a NULL first column gives false.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Internet Message Id] = @idValue and [SessionIndex] = {1} and [Group Name] = @groupname", tableName, sessionIndex), sqlConn))
                    {
                        cmd.Parameters.AddWithValue("@idValue", idValue ?? string.Empty);
                        cmd.Parameters.AddWithValue("@groupname", groupname ?? string.Empty);
                        try
                        {
                            if ((string)cmd.ExecuteScalar() != null)
                            {
                                processStatus = true;
                            }
                            else
                            {
                                processStatus = false;
                            }
                        }
                        catch { processStatus = false; }
                    }
                }
                else if (liteConn != null)
                {
                    // Selects the Internet Message Id itself and compares the result with null
                    // without casting, so any matched row gives true.
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [{0}].[Internet Message Id] FROM [{0}] WHERE [{0}].[Internet Message Id] = @idValue and [SessionIndex] = {1} and [Group Name] = @groupname limit 1", tableName, sessionIndex), liteConn))
                    {
                        cmd.Parameters.AddWithValue("@idValue", idValue ?? string.Empty);
                        cmd.Parameters.AddWithValue("@groupname", groupname ?? string.Empty);
                        try
                        {
                            if (cmd.ExecuteScalar() != null)
                            {
                                processStatus = true;
                            }
                            else
                            {
                                processStatus = false;
                            }
                        }
                        catch { processStatus = false; }
                    }
                }
            }
            catch (Exception exe)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckWhetherItemExists", exe.Message);
            }
            return processStatus;
        }
        #endregion
        #endregion

        #endregion

        #region Response Time - Distribution Group 
        /// <summary>
        /// Prepares the report database for distribution-group collection. It builds CREATE TABLE
        /// text for the member-inbox table and the send-as sent-mail table in the dialect of
        /// Valuestore.DBType, and passes each one to CheckAndCreateDatabaseTables only when
        /// toexport is true. With toexport false, the connection is still opened and closed but no
        /// table is touched. Afterwards the tableName field holds the second table's name.
        /// </summary>
        internal void GetCollectionMemberinbox_DistributionGroup(bool toexport)
        {
            string dBaseName = Common.GetReportDataBaseName(Valuestore.TenantName,"");


            if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dBaseName, out reportSqlConnection, out reportOleDbConnection, out reportSqliteConnection, Valuestore.DBType, "", Valuestore.accessdblocation))
            {
                string query = string.Empty;
                tableName = "TBL_DistributionMemberInboxMails_1";
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    // Column names such as [CurrecntDate] are used exactly as spelled, so rows
                    // written to this table must use the same names.
                    query = string.Format("Create table {0}" +
                                  "([Group Name] nvarchar(max),[Group Email Address] nvarchar(max),[Mailbox Name] nvarchar(max), [Email Address] nvarchar(max),[Folder Name] nvarchar(max),[Folder Path] nvarchar(max)," +
                                   "[Internet Message Id] nvarchar(Max),[Mail Received Time] DateTime,[From] nvarchar(max),[To] nvarchar(max),[Cc] nvarchar(max),[Bcc] nvarchar(max),[Subject] nvarchar(max),[CurrecntDate] datetime,[SessionIndex] int)", tableName);
                }
                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    // SQLite accepts nvarchar without a length and gives it text affinity, because
                    // the type name contains CHAR.
                    query = string.Format("Create table {0}" +
                                   "([Group Name] nvarchar,[Group Email Address] nvarchar,[Mailbox Name] nvarchar, [Email Address] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,[Internet Message Id]nvarchar,[Mail Received Time] DateTime,[From] nvarchar,[To] nvarchar," +
                                   "[Cc] nvarchar,[Bcc] nvarchar,[Subject] nvarchar,[CurrecntDate] datetime,[SessionIndex] integer)", tableName);
                }
                if (toexport)
                {
                    CheckAndCreateDatabaseTables(reportSqlConnection, reportOleDbConnection, reportSqliteConnection, query, tableName, Valuestore.DBType);
                }
                tableName = "TBL_DisGroupSendAsUserSentMailsTable";
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    query = string.Format("Create table {0}" +
                                  "([Group Name] nvarchar(max),[Group Email Address] nvarchar(max),[User Email Address] nvarchar(max),[Folder Name] nvarchar(max),[In Reply To] nvarchar(Max),[Mail Sent Time] DateTime,[From] nvarchar(max),[To] nvarchar(max),[Cc] nvarchar(max),[Subject] nvarchar(max),[CurrecntDate] datetime,[SessionIndex] int)", tableName);
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    query = string.Format("Create table {0}" +
                                "([Group Name] nvarchar,[Group Email Address] nvarchar,[User Email Address] nvarchar,[Folder Name] nvarchar,[In Reply To]nvarchar,[Mail Sent Time] DateTime,[From] nvarchar,[To] nvarchar,[Cc] nvarchar,[Subject] nvarchar,[CurrecntDate] datetime,[SessionIndex] integer)", tableName);
                }

                if (toexport)
                {
                    CheckAndCreateDatabaseTables(reportSqlConnection, reportOleDbConnection, reportSqliteConnection, query, tableName, Valuestore.DBType);
                }
            }
            // Runs whether or not the open succeeded. The null and state checks keep it from
            // closing a connection that was never opened.
            if (Valuestore.DBType == Database_Type.Microsoft_SQL)
            {
                if (reportSqlConnection != null && reportSqlConnection.State == ConnectionState.Open)
                    reportSqlConnection.Close();
            }
            else if (Valuestore.DBType == Database_Type.SQLite)
            {
                if (reportSqliteConnection != null && reportSqliteConnection.State == ConnectionState.Open)
                    reportSqliteConnection.Close();
            }
        }
        #endregion
    }
}
