/*
 * Creates, empties and fills the database tables behind the mail analytics reports on Microsoft
 * Access, SQL Server or SQLite, and supplies two WPF value converters for grouped list display.
 * GetTableNames maps a report category and id to a table name, and ClearData empties that table
 * with DELETE on whichever of the three connections DBType selects. CheckAndCreateTable issues a
 * dialect-specific CREATE TABLE only when the table is missing. ClearTableContent truncates every
 * table in one SQL Server database whose name is tied to the current machine. GetData hands its
 * parameters to MailboxCategory.GetParameters and then settles the shared
 * Valuestore.RecipientCollection from static members of MailboxCategory. The three methods that
 * run SQL catch every exception and write its message to ErrorLog.ActiveErrorLogWriter instead of
 * rethrowing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.ComponentModel;
using Microsoft.Win32;
using System.Reflection;
using Pelvera.Office.Application;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows;
using NormeBex;
using System.Web;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using System.Windows.Documents;
using NRProperty = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, string>>;
using NRProperty_old = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>>;

namespace Mail_Analytics
{
    /// <summary>
    /// Groups report table maintenance. Its only member besides the methods is the XFILE_NAME
    /// constant, so one instance can serve any number of calls.
    /// </summary>
    public class FunctionsOfMailAnalytics
    {
        /// <summary>
        /// Source name written with each error-log entry. CheckAndCreateTable appends the caller's
        /// name to it.
        /// </summary>
        const string XFILE_NAME = "FunctionsOfMailAnalytics";

        /// <summary>
        /// Empties a report's table rather than dropping it, so the schema made by
        /// CheckAndCreateTable stays in place for the next run. DBType picks which connection runs
        /// the DELETE; the other two are only handed on to the existence check. A DBType that
        /// matches none of the three enum values leaves every table untouched.
        /// </summary>
        public void ClearData(string ReportID, string ReportCategory, string ReportName, System.Data.SqlClient.SqlConnection connection,
        System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection Sqliteconn, short DBType)
        {
            try
            {
                string strSelectQuery = string.Empty;
                List<string> lstTableNames = null;
                // GetTableNames always assigns a non-null list holding zero or one name, so the
                // loops need no null check. An unknown category or id ends with nothing deleted.
                GetTableNames(ReportID, ReportCategory, ReportName, out lstTableNames);

                // DBType is a short, so each enum member is converted to Int16 before it is
                // compared.
                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                {
                    foreach (string tblName in lstTableNames)
                    {
                        // Empty names are skipped and the table must already exist, so clearing a
                        // report whose table was never created does nothing instead of raising an
                        // error.
                        if (!string.IsNullOrEmpty(tblName) &&
                            Common.DoesTableExistInDatabase(tblName, connection, oledbconn, Sqliteconn, Convert.ToInt16(DatabaseType_.MSAccessDatabase)) == true)
                        {
                            // DELETE without a WHERE clause removes every row, including rows from
                            // all earlier sessions and dates, while keeping the column
                            // definitions.
                            System.Data.OleDb.OleDbCommand oledbCmd = new System.Data.OleDb.OleDbCommand("DELETE FROM [" + tblName + "]", oledbconn);
                            // A timeout of 0 lets the command run with no time limit, so a large
                            // table is not cut off partway through the delete.
                            oledbCmd.CommandTimeout = 0;
                            oledbCmd.ExecuteNonQuery();
                            oledbCmd.Dispose();
                        }
                    }
                }
                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                {
                    foreach (string tblName in lstTableNames)
                    {
                        if (!string.IsNullOrEmpty(tblName) &&
                            Common.DoesTableExistInDatabase(tblName, connection, oledbconn, Sqliteconn, Convert.ToInt16(DatabaseType_.MSSQLDatabase)) == true)
                        {
                            // Same steps as the Access branch, run on the SQL Server connection.
                            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand("DELETE FROM [" + tblName + "]", connection);
                            sqlCmd.CommandTimeout = 0;
                            sqlCmd.ExecuteNonQuery();
                            sqlCmd.Dispose();
                        }
                    }
                }
                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                {
                    foreach (string tblName in lstTableNames)
                    {
                        if (!string.IsNullOrEmpty(tblName) &&
                            Common.DoesTableExistInDatabase(tblName, connection, oledbconn, Sqliteconn, Convert.ToInt16(DatabaseType_.SQLiteDatabase)) == true)
                        {
                            // SQLite also accepts the bracketed name as a quoted identifier, so
                            // the same DELETE text works for all three databases.
                            System.Data.SQLite.SQLiteCommand sqliteCmd = new System.Data.SQLite.SQLiteCommand("DELETE FROM [" + tblName + "]", Sqliteconn);
                            sqliteCmd.CommandTimeout = 0;
                            sqliteCmd.ExecuteNonQuery();
                            sqliteCmd.Dispose();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Only exp.Message is logged and nothing is rethrown, so the caller gets no signal
                // that the delete failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(XFILE_NAME, "ClearData", exp.Message);
            }
        }
        
        /// <summary>
        /// Maps a report category and id to the tables that hold that report's rows. The
        /// comparisons are exact and case-sensitive. For example, "MA1" under "lstMailVolumeReport"
        /// yields tblMailVolumebySubject, but "ma1", or "MA1" under "lstMailSizeReport", yields an
        /// empty list. Being static, it can be called without an instance.
        /// </summary>
        public static void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames)
        {
            // Assigned first, so the out parameter is a valid list on every path, including the
            // fall-through when nothing matches.
            TableNames = new List<string>();

            // Mailbox Volume Reports
            if (ReportCategory == "lstMailVolumeReport")
            {
                // Each case adds a single name and returns at once. The default case falls out of
                // the switch and leaves the list empty.
                switch (ReportId)
                {
                    case "MA1":
                        TableNames.Add("tblMailVolumebySubject"); return;
                    case "MA2":
                        TableNames.Add("tblMailVolumebyDistributionSize"); return;
                    case "MA3":
                        TableNames.Add("tblMailVolumebyBodyKeywords"); return;
                    case "MA4":
                        TableNames.Add("tblMailFoldersRecipientsCount"); return;
                    case "MA5":
                        TableNames.Add("tblMailVolumeReadUnreadCount"); return;
                    case "MA6":
                        TableNames.Add("tblMailVolumeImportanceCount"); return;
                    case "MA7":
                        TableNames.Add("tblMailFoldersVolumeCount"); return;
                    default: break;
                }
            }
            // Mailbox Size Reports
            else if (ReportCategory == "lstMailSizeReport")
            {
                switch (ReportId)
                {
                    case "MAS1":
                        TableNames.Add("tblMailSizebyMessageSubject"); return;
                    default: break;
                }
            }
            // Attachment Volume Reports (or) Attachment Size Reports
            else if (ReportCategory == "lstMailAttachmentReports")
            {
                switch (ReportId)
                {
                    case "MAA1":
                        TableNames.Add("tblMailVolumebyAttachments"); return;
                    case "MAA2":
                        TableNames.Add("tblMailAttachmentsbySubject"); return;
                    case "MAA3":
                        TableNames.Add("tblMailAttachmentsbyFileName"); return;
                    // MAA4 and MAA5 share one table, so ClearData on either report also removes
                    // the rows stored for the other.
                    case "MAA4":
                    case "MAA5":
                        TableNames.Add("tblMailAttachmentsbyKeywords"); return;
                    default: break;
                }
            }
        }

        // Check and Create Table in DB
        public void CheckAndCreateTable(string TableName, System.Data.SqlClient.SqlConnection Connection, System.Data.OleDb.OleDbConnection oledbconn,
        System.Data.SQLite.SQLiteConnection Sqliteconn, short DBType, string CallingFunctionName)
        {
            // Creates TableName in the database chosen by DBType only when the existence check
            // reports it missing; an existing table and its rows are left alone. The CREATE text
            // depends on the table name and dialect: Access uses LONGTEXT, integer and double; SQL
            // Server uses nvarchar(max), int and float; SQLite uses nvarchar, int and float. Every
            // schema starts with Mailbox Name, Email Address, Folder Path and Folder Name and ends
            // with SessionIndex and CurrentDate.
            string strCreateTableQuery = string.Empty; string strSelectQuery = string.Empty;

            try
            {
                // At least one connection must be non-null to go on, but the code further down
                // reads State only on the connection that matches DBType. If that connection is
                // null, the resulting exception is caught and logged.
                if (Connection != null || oledbconn != null || Sqliteconn != null)
                {
                    // The existence check runs before the switch, so a table that is already
                    // present is never recreated.
                    if (Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, Sqliteconn, DBType) == false)
                    {
                        // Table names are matched exactly. Each case fills strCreateTableQuery
                        // only for the three known DBType values.
                        switch (TableName)
                        {
                            #region MAILBOX VOLUME REPORTS
                            // Mailbox Volume-by Subject
                            case "tblMailVolumebySubject":
                                // Access columns are LONGTEXT for text and integer for counts; the
                                // two other branches below express the same layout in SQL Server
                                // and SQLite types.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebySubject([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Message Subject] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebySubject([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Subject] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebySubject([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Message Subject] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Mail Count-by Size Report
                            case "tblMailCountbySize":
                                // Holds one row per size range label, stored as text in Message
                                // Size Range, with its mail count.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailCountbySize([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Message Size Range] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailCountbySize([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Size Range] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailCountbySize([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Message Size Range] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Mail Volume-by Custom Size Report
                            case "tblMailVolumebyCustomSize":
                                // Five separate size-range count columns are followed by a total
                                // and two percentage columns, which are stored as double in Access
                                // and float elsewhere.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyCustomSize([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Less than 50 KB] integer, [50 KB - 250 KB] integer, [250 KB - 500 KB] integer, [500 KB - 1 MB] integer, [Greater than 1 MB] integer, [Total Mail Count] integer, [% of Total Count] double, [% of Total Size] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyCustomSize([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Less than 50 KB] int, [50 KB - 250 KB] int, [250 KB - 500 KB] int, [500 KB - 1 MB] int, [Greater than 1 MB] int, [Total Mail Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyCustomSize([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Less than 50 KB] int, [50 KB - 250 KB] int, [250 KB - 500 KB] int, [500 KB - 1 MB] int, [Greater than 1 MB] int, [Total Mail Count] int, [% of Total Count] float, [% of Total Size] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Mail Count-by Body Keywords
                            case "tblMailCountbyKeywords":
                                // Same layout as the subject table, with Body Keyword as the text
                                // column being counted.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailCountbyKeywords([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Body Keyword] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailCountbyKeywords([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Body Keyword] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailCountbyKeywords([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Body Keyword] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Mailbox Size-by Message Subject
                            case "tblMailSizebySubject":
                                // Message size is stored three times: bytes as an integer, and KB
                                // and MB as double or float. In SQL Server, int limits a single
                                // bytes value to 2,147,483,647.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailSizebySubject([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Message Subject] LONGTEXT, [Message Size (Bytes)] integer, [Message Size (KB)] double, [Message Size (MB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailSizebySubject([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Subject] nvarchar(max), [Message Size (Bytes)] int, [Message Size (KB)] float, [Message Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailSizebySubject([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Message Subject] nvarchar, [Message Size (Bytes)] int, [Message Size (KB)] float, [Message Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Mail Sent-Received Volume
                            case "tblMailSentReceivedVolume":
                                // Message Type sits beside a count and a folder size in MB.
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailSentReceivedVolume([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Message Type] LONGTEXT, [Total Mail Count] integer, [Message Folder Size (MB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailSentReceivedVolume([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Type] nvarchar(max), [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailSentReceivedVolume([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Message Type] nvarchar, [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // tblMailFoldersVolumeCount and tblMailFoldersRecipientsCount below
                            // have identical column lists; only the table name differs.
                            case "tblMailFoldersVolumeCount":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersVolumeCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Total Mail Count] integer, [Message Folder Size (MB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersVolumeCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersVolumeCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            case "tblMailFoldersRecipientsCount":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Total Mail Count] integer, [Message Folder Size (MB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Total Mail Count] int, [Message Folder Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Read and unread counts sit beside a Total Count column; this table
                            // and tblImportanceMailCount use Total Count where most others use
                            // Total Mail Count.
                            case "tblReadUnreadMailCount":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblReadUnreadMailCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Read Mail Count] integer, [Unread Mail Count] integer, [Total Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblReadUnreadMailCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Read Mail Count] int, [Unread Mail Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblReadUnreadMailCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Read Mail Count] int, [Unread Mail Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // Three importance counts (high, low, normal) plus their total.
                            case "tblImportanceMailCount":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblImportanceMailCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [High Importance Count] integer, [Low Importance Count] integer, [Normal Importance Count] integer, [Total Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblImportanceMailCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [High Importance Count] int, [Low Importance Count] int, [Normal Importance Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblImportanceMailCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [High Importance Count] int, [Low Importance Count] int, [Normal Importance Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            #endregion

                            #region MAIL ATTACHMENT REPORTS
                            // The narrowest schema: the four folder columns, one count and the two
                            // session columns.
                            case "tblMailVolumebyAttachments":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // The widest schema: the columns describe a message together with one
                            // attachment's file name, extension, extension type and size in KB.
                            case "tblMailAttachmentsbyKeywords":
                                if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                                    strCreateTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Message Subject] LONGTEXT, [Message Size (KB)] double, [Attachment File Name] LONGTEXT, [Attachment File Extension] LONGTEXT, [Extension Type] LONGTEXT, [Attachment Size (KB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                                    strCreateTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Subject] nvarchar(max), [Message Size (KB)] float, [Attachment File Name] nvarchar(max), [Attachment File Extension] nvarchar(max), [Extension Type] nvarchar(max), [Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                                    strCreateTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Message Subject] nvarchar, [Message Size (KB)] float, [Attachment File Name] nvarchar, [Attachment File Extension] nvarchar, [Extension Type] nvarchar, [Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            #endregion

                            // For a name that matches no case, strCreateTableQuery keeps its empty
                            // initial value.
                            default: break;
                        }
                        // Using OLE
                        if (DBType == Convert.ToInt16(DatabaseType_.MSAccessDatabase))
                        {
                            // The command runs only if the connection is already open. A closed
                            // connection is not opened here and is not reported, and the method
                            // returns without creating the table.
                            if (oledbconn.State == System.Data.ConnectionState.Open)
                            {
                                System.Data.OleDb.OleDbCommand oledbCmd = new System.Data.OleDb.OleDbCommand();
                                // The connection is set on the command before the text; both must
                                // be in place before ExecuteNonQuery.
                                oledbCmd.Connection = oledbconn;
                                oledbCmd.CommandText = strCreateTableQuery;
                                oledbCmd.ExecuteNonQuery();
                                oledbCmd.Dispose();
                            }
                        }
                        else if (DBType == Convert.ToInt16(DatabaseType_.MSSQLDatabase))
                        {
                            // Same open-state check and execution on the SQL Server connection.
                            if (Connection.State == System.Data.ConnectionState.Open)
                            {
                                System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
                                sqlCmd.Connection = Connection;
                                sqlCmd.CommandText = strCreateTableQuery;
                                sqlCmd.ExecuteNonQuery();
                                sqlCmd.Dispose();
                            }
                        }
                        else if (DBType == Convert.ToInt16(DatabaseType_.SQLiteDatabase))
                        {
                            // Same open-state check and execution on the SQLite connection.
                            if (Sqliteconn.State == System.Data.ConnectionState.Open)
                            {
                                System.Data.SQLite.SQLiteCommand sqliteCmd = new System.Data.SQLite.SQLiteCommand();
                                sqliteCmd.Connection = Sqliteconn;
                                sqliteCmd.CommandText = strCreateTableQuery;
                                sqliteCmd.ExecuteNonQuery();
                                sqliteCmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The log source joins XFILE_NAME and the caller's name. For example,
                // CallingFunctionName "GetData" logs under "FunctionsOfMailAnalytics-GetData", so
                // a failed create can be traced to its caller.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(XFILE_NAME + "-" + CallingFunctionName, "CheckAndCreateTable()", exp.Message);
            }
        }

        /// <summary>
        /// Empties every table of one SQL Server database, opening its own connection from the
        /// given server name, credentials and authentication mode. It acts only on the database
        /// whose name equals a fixed prefix followed by the local machine name; any other
        /// DatabaseName is ignored without error or log entry.
        /// </summary>
        public void ClearTableContent(string SqlServerName, string SqlUserName, string SqlPassword, Int16 SqlAuthentication, string DatabaseName)
        {
            try
            {
                string strSelectQuery = string.Empty; string strDeleteQuery = string.Empty;

                System.Data.SqlClient.SqlConnection SqlAdminConnection = null;
                System.Data.OleDb.OleDbConnection oleDbConnection = null;
                System.Data.SQLite.SQLiteConnection sqliteConnection = null;

                // The comparison ignores case. On a machine named PC01, a name ending in "-pc01"
                // still matches, while the same prefix followed by another machine's name does
                // not.
                if (string.Compare(DatabaseName, "Northwind Office 365 Management Suite-Data-" + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // OpenSQLConnection is always asked for SQL Server here. The OleDb and SQLite
                    // outputs are passed on to GetAllTableNamesinDB with the same SQL Server type.
                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DatabaseName,
                    out SqlAdminConnection, out oleDbConnection, out sqliteConnection, Convert.ToInt16(DatabaseType_.MSSQLDatabase), "", "") == true)
                    {
                        // Both a non-null connection and the Open state are required before any
                        // table is touched.
                        if (SqlAdminConnection != null)
                        {
                            if (SqlAdminConnection.State == System.Data.ConnectionState.Open)
                            {
                                // Every table name returned is truncated, not only the report
                                // tables listed by GetTableNames.
                                List<string> arrTableNames = Common.GetAllTableNamesinDB(SqlAdminConnection, oleDbConnection, sqliteConnection, Convert.ToInt16(DatabaseType_.MSSQLDatabase));

                                foreach (string tblname in arrTableNames)
                                {
                                    // TRUNCATE TABLE removes all rows in one statement. Unlike
                                    // ClearData, no existence check is made, because the names
                                    // come from the database itself.
                                    System.Data.SqlClient.SqlCommand delcmd = new System.Data.SqlClient.SqlCommand("TRUNCATE TABLE [" + tblname + "]", SqlAdminConnection);
                                    // 0 removes the command time limit, as in ClearData.
                                    delcmd.CommandTimeout = 0;
                                    delcmd.ExecuteNonQuery();
                                    delcmd.Dispose();
                                }
                           }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception stops the loop at the failing table, so tables after it keep their
                // rows, and only the message is logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(XFILE_NAME, "ClearTableContent", exp.Message);
            }
        }

        // Get Data
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName, string SqlPassword,
        Int16 SqlAuthentication, Int16 DBType, string ReportId, string ReportCategory, string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<string, string[]> RecipientCollection,
        SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<Int16, string[]> dicProxy, string OthReportTypeValue, DateTime StartDate, DateTime EndDate,
        string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<int, string[]> diclicenseplans, bool SendAsPermission, bool FullAccessPermission, bool SendOnBehalfOf, Dictionary<string, string[]> lstMailboxes, string FoldPermission, Dictionary<string, string[]> FoldSelection, bool GrantMBPermission, bool RemoveMBPermission, System.Data.DataTable dtMigratePermission, string Accounttype, List<string> CustomFoldPerm)
        {
            // Forwards the report request to MailboxCategory.GetParameters.
            // Valuestore.accessdblocation is inserted after DBType, and the slots after Timestamp
            // receive four empty strings and two typed nulls. Nothing is returned; the outcome is
            // read afterwards from static members.
            MailboxCategory.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DBType, MailSuite.Support.Valuestore.accessdblocation,
            ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, dicProxy, OthReportTypeValue, StartDate, EndDate, Timestamp, "", "", "", "", (List<string>)null, (Dictionary<int, string[]>)null, SendAsPermission, FullAccessPermission, SendOnBehalfOf, lstMailboxes, FoldPermission, FoldSelection, GrantMBPermission,RemoveMBPermission, dtMigratePermission, Accounttype, CustomFoldPerm);
    
            // Runs after GetParameters, so it sees the cancel flag and collections that call left
            // behind. When blnCancel is true, Valuestore.RecipientCollection is replaced by
            // RecipientCollectionCancel even if it already held a value. When blnCancel is false,
            // it is filled from RecipientCollection only while it is still null; otherwise its
            // current value is kept.
            if (MailSuite.Support.Valuestore.RecipientCollection == null || NormeBex.MailboxCategory.blnCancel)
            {
                if (NormeBex.MailboxCategory.blnCancel)
                    MailSuite.Support.Valuestore.RecipientCollection = NormeBex.MailboxCategory.RecipientCollectionCancel;
                else
                    MailSuite.Support.Valuestore.RecipientCollection = NormeBex.MailboxCategory.RecipientCollection;
            }
        }
    }

    #region UI Converter
    /// <summary>
    /// WPF converter that picks a brush for a group in a grouped list. It returns a colored brush
    /// only for groups whose parent's grouping is a PropertyGroupDescription named Category,
    /// compared ignoring case. Every earlier exit returns Transparent.
    /// </summary>
    public class ColorBlockConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object element, Type targetType, object parameter, CultureInfo culture)
        {
            Brush retBrush = Brushes.Transparent;

            // A null element passes this cast and reaches the check below, which returns
            // Transparent.
            CollectionViewGroup cgroup = (CollectionViewGroup)element;

            if (cgroup == null) return retBrush;

            // Parent is a non-public property read through reflection. If GetProperty finds no
            // such property it returns null, and the converter returns Transparent.
            PropertyInfo pinf = cgroup.GetType().GetProperty("Parent", System.Reflection.BindingFlags.NonPublic |
                  System.Reflection.BindingFlags.Instance);

            if (pinf == null) return retBrush;

            CollectionViewGroup parent = (CollectionViewGroup)pinf.GetValue(cgroup, null);

            // GroupBy is read from the parent in the same non-public way and cast to
            // PropertyGroupDescription so its PropertyName can be compared.
            pinf = parent.GetType().GetProperty("GroupBy", System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance);

            if (pinf == null) return retBrush;

            PropertyGroupDescription parentsGroupBy = (PropertyGroupDescription)pinf.GetValue(parent, null);

            // Only "Category", compared ignoring case, goes on to a colored brush.
            if (!string.Equals(parentsGroupBy.PropertyName, "Category", StringComparison.InvariantCultureIgnoreCase)) return retBrush;

            object colName = cgroup.Name;

            // Two fixed eight-digit hex colors in the alpha-first form BrushConverter accepts. The
            // first serves the border case and the second the background case.
            string sel_color_hex_code = "#ffdbe8a9";
            string normal_color_hex_code = "#ffe4f1c1";
            
            // for border
            if (string.Equals((string)parameter, "1", StringComparison.InvariantCultureIgnoreCase))
            {
                // Taken when the converter parameter is the string "1". Any other parameter,
                // including null, takes the background branch.
                if (!string.IsNullOrEmpty(sel_color_hex_code))
                    retBrush = (Brush)new BrushConverter().ConvertFromString(sel_color_hex_code);
            }

            // for background
            else
            {
                // BrushConverter parses the hex string into a new brush on each call.
                if (!string.IsNullOrEmpty(normal_color_hex_code))
                    retBrush = (Brush)new BrushConverter().ConvertFromString(normal_color_hex_code);
            }

            // Transparent unless one of the two branches above replaced it.
            return retBrush;
        }

        /// <summary>
        /// Conversion is one-way. A binding that writes back through this converter gets
        /// NotSupportedException.
        /// </summary>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    /// <summary>
    /// Converter whose Convert result is true for every bound value, so any target bound through it
    /// always receives true.
    /// </summary>
    public class ExpandConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Controls.GroupItem gItem = (System.Windows.Controls.GroupItem)parameter;

            // The value argument is not consulted; the result does not depend on the bound data.
            return true;
        }

        /// <summary>
        /// One-way only. Writing back through this converter raises NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
    #endregion

}
