/*
 * Builds the CREATE TABLE statements for the response-time reports and has them created in the
 * report database. The statements are picked first by Valuestore.DBType (MS Access, SQL Server or
 * SQLite), then by whether Valuestore.ReportName is "ResponseTimeSummaryDistributionGroup", which
 * swaps the inbox tables for distribution-group tables. Each statement goes into a ref string for
 * the caller and into a name-to-DDL dictionary. A connection to the tenant's report database is
 * then opened, and every dictionary entry is handed to CheckAndCreateDatabaseTables. Failures go
 * to the error log and are not thrown.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.IO.Packaging;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Email;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
       public partial class AnalyticsDataCollection
        {
        /// <summary>
        /// The caller gets the generated DDL only through the five ref strings, each holding its
        /// category's statement for the chosen backend and report. The dictionary, the connections
        /// and the average-response-time statement do not leave the method: tables and the
        /// connections are plain value parameters, and avgResponseTime is a local. If DBType
        /// matches none of the three backends, the ref strings keep the caller's values and the
        /// loop below has nothing to create.
        /// </summary>
        private void CreateTablesInboxConversationSummary(SQLiteConnection sqlliteConn, OleDbConnection oledbconn, SqlConnection sqlsvrConn, Dictionary<string, string> tables, ref string ConverstionAnalytics, ref string ExceedTime, ref string NonExceedTime, ref string NoResponseMail, ref string DistributionFullCoversation)
        {
            // Everything, including the connection call, sits inside this try, so any failure ends
            // the method with a log entry. Ref strings assigned before the failure keep their new
            // statements.
            try
            {
                // A fresh dictionary replaces the argument, so each call starts empty and Add
                // cannot collide with entries from an earlier call; the caller's own dictionary
                // object is not filled.
                tables=new Dictionary<string, string>();
                // Holds the average-response-time DDL, which has no ref parameter; it stays empty
                // on the MS Access path, where no such table is defined.
                string avgResponseTime = string.Empty; 

                // Column types follow each backend: Access uses LongText, SQL Server
                // nvarchar(max), SQLite plain nvarchar (text affinity). Counts such as [Number of
                // Mails Received] are text columns in all three, so any sorting or arithmetic on
                // them works on strings unless converted.
                if (Valuestore.DBType == DataBaseType.MSAccess)
                {
                    // The test is an exact, case-sensitive match, and any other report name, null
                    // included, takes the inbox branch. On Access the inbox branch defines four
                    // tables and the distribution branch five.
                    if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                    {
                        // Unlike the SQL Server and SQLite versions, the Access summary has no
                        // [Average Response Time] column, giving 11 columns against 12, so code
                        // writing this table on Access must not supply that value.
                        ConverstionAnalytics = "Create table TBL_InboxConversation_Analytics_7" +
                                                  "([Mailbox Name] LongText," +
                                                  "[Email Address] Longtext," +
                                                  "[Number of Mails Received] LongText," +
                                                  "[Number of Mails with Responses] Longtext," +
                                                  "[Total Number of Mails without Responses] LongText," +
                                                  "[Number of Automatic Replies] Longtext," +
                                                  "[Actual Mails without Responses] Longtext," +
                                                  "[Number of Mails within the Response Time limit] Longtext," +
                                                  "[Number of Mails exceeding the Response Time limit] LongText," +                                                 
                                                  "[Current Date] datetime," +
                                                  "[SessionIndex] integer)";
                        // The key must be the same name that appears in the DDL, since
                        // CheckAndCreateDatabaseTables receives both. Names are used exactly as
                        // spelled here, so code that writes or reads these tables must match them
                        // character for character.
                        tables.Add("TBL_InboxConversation_Analytics_7", ConverstionAnalytics);

                        // The Access exceed-time table names the receive time [Received Mail Time]
                        // and lacks [Actual Sender Address] and the two minute columns found on
                        // the other backends. A row for it therefore has 16 values, against 19 on
                        // SQL Server and SQLite.
                        ExceedTime = "Create table TBL_InboxConversation_Analytics_ExceedTime_8 ([User Mailbox Name] Longtext,[User Email Address] LongText,[Received Mail From Address] Longtext,[Received Mail To Address] LongText,[Received Mail CC] LongText,[Received Mail Subject] LongText,[Received Mail Time] Datetime,[Sent Mail From Address] LongText,[Sent Mail To Address] Longtext,[Sent Mail CC] LongText,[Sent Mail Subject] LongText,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] Longtext,[Actual Response Mail Time Duration] Longtext,[Current Date] datetime,[SessionIndex] integer)";
                        // ExceedTime now holds the Access inbox statement, and the caller receives
                        // this exact string.
                        tables.Add("TBL_InboxConversation_Analytics_ExceedTime_8", ExceedTime);

                        // Same 16 columns as the exceed-time table; only the name differs, so the
                        // two tables have the same shape and differ only in which rows the filling
                        // code writes to each.
                        NonExceedTime = "Create table TBL_InboxConversation_Analtics_NOnExceedTime_8 ([User Mailbox Name] Longtext,[User Email Address] LongText,[Received Mail From Address] Longtext,[Received Mail To Address] LongText,[Received Mail CC] LongText,[Received Mail Subject] LongText,[Received Mail Time] Datetime,[Sent Mail From Address] LongText,[Sent Mail To Address] Longtext,[Sent Mail CC] LongText,[Sent Mail Subject] LongText,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] Longtext,[Actual Response Mail Time Duration] Longtext, [Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8", NonExceedTime);

                        // The no-response table holds only received-mail fields, [Reply Type], and
                        // the date and session columns, 10 in all, with no sent-mail part.
                        NoResponseMail="Create table TBL_NOResponseMail_7([User Mailbox Name] LongText,[User Email Address] LongText,[Received Mailbox From Address] LongText,[Received Mail To Address] Longtext,[Received Mail CC] nvarchar,[Received Mail Subject] Longtext,[Received Mail Time] datetime,[Reply Type] LongText,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_NOResponseMail_7",NoResponseMail);
                    }
                    else
                    {
                        // The distribution branch uses its own table names, so inbox and
                        // distribution runs in the same database write to separate tables. These
                        // columns match the Access inbox summary.
                        ConverstionAnalytics = "Create table TBL_DistributionAnalytics_Summary_4" +
                        "([Mailbox Name] LongText," +
                        "[Email Address] Longtext," +
                        "[Number of Mails Received] LongText," +
                        "[Number of Mails with Responses] Longtext," +
                        "[Total Number of Mails without Responses] LongText," +
                        "[Number of Automatic Replies] Longtext," +
                        "[Actual Mails without Responses] Longtext," +
                        "[Number of Mails within the Response Time limit] Longtext," +
                        "[Number of Mails exceeding the Response Time limit] LongText," +
                        "[Current Date] datetime," +
                        "[SessionIndex] integer)";
                        tables.Add("TBL_DistributionAnalytics_Summary_4", ConverstionAnalytics);
                        // Same 16 Access columns as the inbox exceed-time table, under the
                        // distribution name.
                        ExceedTime = "Create table TBL_DistributionMails_AfterExceedLimit_6 ([User Mailbox Name] Longtext,[User Email Address] LongText,[Received Mail From Address] Longtext,[Received Mail To Address] LongText,[Received Mail CC] LongText,[Received Mail Subject] LongText,[Received Mail Time] Datetime,[Sent Mail From Address] LongText,[Sent Mail To Address] Longtext,[Sent Mail CC] LongText,[Sent Mail Subject] LongText,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] Longtext,[Actual Response Mail Time Duration] Longtext,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_AfterExceedLimit_6", ExceedTime);

                        NonExceedTime = "Create table TBL_DistributionMails_WithInExceedTimeLimit_6 ([User Mailbox Name] Longtext,[User Email Address] LongText,[Received Mail From Address] Longtext,[Received Mail To Address] LongText,[Received Mail CC] LongText,[Received Mail Subject] LongText,[Received Mail Time] Datetime,[Sent Mail From Address] LongText,[Sent Mail To Address] Longtext,[Sent Mail CC] LongText,[Sent Mail Subject] LongText,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] Longtext,[Actual Response Mail Time Duration] Longtext,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_WithInExceedTimeLimit_6", NonExceedTime);

                        // Keeps the 10-column layout of the inbox no-response table.
                        NoResponseMail="Create table TBL_DistributionNOResponseMail_4([User Mailbox Name] LongText,[User Email Address] LongText,[Received Mailbox From Address] LongText,[Received Mail To Address] Longtext,[Received Mail CC] nvarchar,[Received Mail Subject] Longtext,[Received Mail Time] datetime,[Reply Type] LongText,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionNOResponseMail_4",NoResponseMail);

                        // On Access the full-conversation table exists only for the distribution
                        // report. Its times are LongText, its date column is [CurrentDate] without
                        // a space (unlike [Current Date] elsewhere), and it lacks [Folder Path]
                        // and [Actual Sender Address], giving 16 columns against 18 on the other
                        // backends.
                        DistributionFullCoversation="Create table TBL_DistributionFullCoversation_5([Mailbox Name] LongText,[From Address] LongText,[To Address] LongText,[Folder Name] LongText,[Subject] LongText,[CC] LongText,[Received Mail Time] LongText,[Has Responses] LongText,[Responded Mail From Address] LongText,[Responded Mail To Address] LongText,[Responded Mail Folder Name] Longtext,[Responded Mail Subject] Longtext,[Responded Mail CC] LongText,[Responded Mail Sent Time] LongText,[CurrentDate] DateTime,[SessionIndex] integer)";
                        // On Access this is the only assignment to DistributionFullCoversation; in
                        // the inbox branch the ref string keeps the caller's value.
                        tables.Add("TBL_DistributionFullCoversation_5",DistributionFullCoversation);
                        }

                }
                else if (Valuestore.DBType == DataBaseType.SqlServer)
                {
                    // On SQL Server both report branches define six tables each, adding a
                    // full-conversation table and an average-response-time table.
                    if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                        {
                        // Twelve columns, the last text column being [Average Response Time];
                        // [SessionIndex] is int here and integer in other tables, which SQL Server
                        // treats as the same type.
                        ConverstionAnalytics = "Create table TBL_InboxConversation_Analytics_7([Mailbox Name] nvarchar(max),[Email Address] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Mails with Responses] nvarchar(max),[Total Number of Mails without Responses] nvarchar(max),[Number of Automatic Replies] nvarchar(max),[Actual Mails without Responses] nvarchar(max),[Number of Mails within the Response Time limit] nvarchar(max),[Number of Mails exceeding the Response Time limit] nvarchar(max),[Average Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_InboxConversation_Analytics_7",ConverstionAnalytics);

                        // TotalResponseTimeMinutes and ActualResponseTimeMinutes are
                        // decimal(38,5), so 90.25 minutes is stored as 90.25000. These numeric
                        // columns sit beside the text duration columns and allow numeric
                        // comparison, which the text columns do not. The receive time is named
                        // [Received Mail ReceivedTime], not [Received Mail Time] as on Access.
                        ExceedTime="Create table TBL_InboxConversation_Analytics_ExceedTime_8 ([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar(max),[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analytics_ExceedTime_8",ExceedTime);

                        // Shares the exact 19-column list of the exceed-time table; the table name
                        // keeps the spelling of the dictionary key.
                        NonExceedTime="Create table TBL_InboxConversation_Analtics_NOnExceedTime_8 ([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar(max),[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8",NonExceedTime);

                        // Same 10 columns as on Access; only the two time columns are datetime and
                        // the session index int, all else nvarchar(max).
                        NoResponseMail="Create table TBL_NOResponseMail_7([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mailbox From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] datetime,[Reply Type] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_NOResponseMail_7",NoResponseMail);

                        // The inbox report names this table TBL_FullCoversation_8, while the
                        // distribution report uses TBL_DistributionFullCoversation_5. Here [Actual
                        // Sender Address] follows [Responded Mail From Address], but in the
                        // distribution version it comes before it, so positional inserts must
                        // follow each table's own order.
                        DistributionFullCoversation="Create table TBL_FullCoversation_8([Mailbox Name] nvarchar(max),[From Address] nvarchar(max),[To Address] nvarchar(max),[Folder Name] nvarchar(max),[Folder Path] nvarchar(max),[Subject] nvarchar(max),[CC] nvarchar(max),[Received Mail Time] nvarchar(max),[Has Responses] nvarchar(max),[Responded Mail From Address] nvarchar(max),[Actual Sender Address] nvarchar(max),[Responded Mail To Address] nvarchar(max),[Responded Mail Folder Name] nvarchar(max),[Responded Mail Subject] nvarchar(Max),[Responded Mail CC] nvarchar(max),[Responded Mail Sent Time] nvarchar(max),[CurrentDate] DateTime,[SessionIndex] int)";
                        tables.Add("TBL_FullCoversation_8",DistributionFullCoversation);
                        
                        // Every statistic, the longest and shortest response times included, is
                        // stored as nvarchar(max), so these values keep whatever text form the
                        // writing code produces.
                        avgResponseTime="Create table TBL_AverageResponseTime_UsermailBox_7([Mailbox Address] nvarchar(max),[Mailbox Name] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Responses] nvarchar(max),[Responded From] nvarchar(max),[Number of Responses by user] nvarchar(max),[Average Response Time] nvarchar(max),[Longest Response Time] nvarchar(max),[Shortest Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_AverageResponseTime_UsermailBox_7",avgResponseTime);
                        }

                    else{

                        // Same 12 columns as the SQL Server inbox summary, under the distribution
                        // table name.
                        ConverstionAnalytics="Create table TBL_DistributionAnalytics_Summary_4([Mailbox Name] nvarchar(max),[Email Address] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Mails with Responses] nvarchar(max),[Total Number of Mails without Responses] nvarchar(max),[Number of Automatic Replies] nvarchar(max),[Actual Mails without Responses] nvarchar(max),[Number of Mails within the Response Time limit] nvarchar(max),[Number of Mails exceeding the Response Time limit] nvarchar(max),[Average Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_DistributionAnalytics_Summary_4",ConverstionAnalytics);

                        // Same columns as the inbox exceed-time table; the missing space before
                        // the parenthesis makes no difference to SQL Server.
                        ExceedTime="Create table TBL_DistributionMails_AfterExceedLimit_6([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar(max),[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_AfterExceedLimit_6",ExceedTime);

                        NonExceedTime="Create table TBL_DistributionMails_WithInExceedTimeLimit_6 ([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar(max),[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_WithInExceedTimeLimit_6",NonExceedTime);

                        NoResponseMail="Create table TBL_DistributionNOResponseMail_4([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mailbox From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] datetime,[Reply Type] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_DistributionNOResponseMail_4",NoResponseMail);

                        // Eighteen columns, two more than the Access distribution version: [Folder
                        // Path] and [Actual Sender Address], the latter placed before [Responded
                        // Mail From Address].
                        DistributionFullCoversation="Create table TBL_DistributionFullCoversation_5([Mailbox Name] nvarchar(max),[From Address] nvarchar(max),[To Address] nvarchar(max),[Folder Name] nvarchar(max),[Folder Path] nvarchar(max),[Subject] nvarchar(max),[CC] nvarchar(max),[Received Mail Time] nvarchar(max),[Has Responses] nvarchar(max),[Actual Sender Address] nvarchar(max),[Responded Mail From Address] nvarchar(max),[Responded Mail To Address] nvarchar(max),[Responded Mail Folder Name] nvarchar(max),[Responded Mail Subject] nvarchar(Max),[Responded Mail CC] nvarchar(max),[Responded Mail Sent Time] nvarchar(max),[CurrentDate] DateTime,[SessionIndex] int)";
                        tables.Add("TBL_DistributionFullCoversation_5",DistributionFullCoversation);
                        
                        // The distribution average-response-time table uses the shorter name
                        // TBL_AvgResponseTime_4 where the inbox one is
                        // TBL_AverageResponseTime_UsermailBox_7; the column lists are the same.
                        avgResponseTime="Create table TBL_AvgResponseTime_4([Mailbox Address] nvarchar(max),[Mailbox Name] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Responses] nvarchar(max),[Responded From] nvarchar(max),[Number of Responses by user] nvarchar(max),[Average Response Time] nvarchar(max),[Longest Response Time] nvarchar(max),[Shortest Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_AvgResponseTime_4",avgResponseTime);
                        }

                }
                else if (Valuestore.DBType == DataBaseType.SQLite)
                {
                    // SQLite mirrors the SQL Server layout, with nvarchar in place of
                    // nvarchar(max). SQLite does not enforce declared lengths, and decimal(38,5)
                    // gets numeric affinity rather than a fixed scale, so stored minute values are
                    // not padded to five places.
                    if (Valuestore.ReportName != "ResponseTimeSummaryDistributionGroup")
                        {
                        // Twelve columns, matching the SQL Server inbox summary including [Average
                        // Response Time].
                        ConverstionAnalytics="Create table TBL_InboxConversation_Analytics_7([Mailbox Name] nvarchar,[Email Address] nvarchar,[Number of Mails Received] nvarchar,[Number of Mails with Responses] nvarchar,[Total Number of Mails without Responses] nvarchar,[Number of Automatic Replies] nvarchar,[Actual Mails without Responses] nvarchar,[Number of Mails within the Response Time limit] nvarchar,[Number of Mails exceeding the Response Time limit] nvarchar,[Average Response Time] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analytics_7",ConverstionAnalytics);

                        // Same 19 columns as the SQL Server version, in the same order.
                        ExceedTime="Create table TBL_InboxConversation_Analytics_ExceedTime_8 ([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analytics_ExceedTime_8",ExceedTime);

                        NonExceedTime="Create table TBL_InboxConversation_Analtics_NOnExceedTime_8 ([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8",NonExceedTime);

                        // Same 10-column layout as on the other backends.
                        NoResponseMail="Create table TBL_NOResponseMail_7([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mailbox From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] datetime,[Reply Type] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_NOResponseMail_7",NoResponseMail);

                        // In this SQLite inbox table [Actual Sender Address] comes after
                        // [Responded Mail To Address], a position used by neither SQL Server
                        // table, so column order for positional writes must be taken from this
                        // statement.
                        DistributionFullCoversation="Create table TBL_FullCoversation_8([Mailbox Name] nvarchar,[From Address] nvarchar,[To Address] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,[Subject] nvarchar,[CC] nvarchar,[Received Mail Time] nvarchar,[Has Responses] nvarchar,[Responded Mail From Address] nvarchar,[Responded Mail To Address] nvarchar,[Actual Sender Address] nvarchar,[Responded Mail Folder Name] nvarchar,[Responded Mail Subject] nvarchar,[Responded Mail CC] nvarchar,[Responded Mail Sent Time] nvarchar,[CurrentDate] DateTime,[SessionIndex] integer)";
                        tables.Add("TBL_FullCoversation_8",DistributionFullCoversation);
                        
                        avgResponseTime="Create table TBL_AverageResponseTime_UsermailBox_7([Mailbox Address] nvarchar,[Mailbox Name] nvarchar,[Number of Mails Received],[Number of Responses] nvarchar,[Responded From] nvarchar,[Number of Responses by user] nvarchar,[Average Response Time] nvarchar,[Longest Response Time] nvarchar,[Shortest Response Time] nvarchar,[Current Date] datetime,[SessionIndex] int)";
                        tables.Add("TBL_AverageResponseTime_UsermailBox_7",avgResponseTime);
                    }
                    else
                    {
                        // The SQLite distribution tables match the SQL Server distribution tables
                        // column for column, including where [Actual Sender Address] sits.
                        ConverstionAnalytics = "Create table TBL_DistributionAnalytics_Summary_4([Mailbox Name] nvarchar,[Email Address] nvarchar,[Number of Mails Received] nvarchar,[Number of Mails with Responses] nvarchar,[Total Number of Mails without Responses] nvarchar,[Number of Automatic Replies] nvarchar,[Actual Mails without Responses] nvarchar,[Number of Mails within the Response Time limit] nvarchar,[Number of Mails exceeding the Response Time limit] nvarchar,[Average Response Time] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionAnalytics_Summary_4", ConverstionAnalytics);

                        ExceedTime = "Create table TBL_DistributionMails_AfterExceedLimit_6([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_AfterExceedLimit_6", ExceedTime);

                        NonExceedTime = "Create table TBL_DistributionMails_WithInExceedTimeLimit_6 ([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail ReceivedTime] Datetime,[Actual Sender Address] nvarchar,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionMails_WithInExceedTimeLimit_6", NonExceedTime);

                        NoResponseMail = "Create table TBL_DistributionNOResponseMail_4([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mailbox From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] datetime,[Reply Type] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionNOResponseMail_4", NoResponseMail);

                        DistributionFullCoversation = "Create table TBL_DistributionFullCoversation_5([Mailbox Name] nvarchar,[From Address] nvarchar,[To Address] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,[Subject] nvarchar,[CC] nvarchar,[Received Mail Time] nvarchar,[Has Responses] nvarchar,[Actual Sender Address] nvarchar,[Responded Mail From Address] nvarchar,[Responded Mail To Address] nvarchar,[Responded Mail Folder Name] nvarchar,[Responded Mail Subject] nvarchar,[Responded Mail CC] nvarchar,[Responded Mail Sent Time] nvarchar,[CurrentDate] DateTime,[SessionIndex] integer)";
                        tables.Add("TBL_DistributionFullCoversation_5", DistributionFullCoversation);

                        // [SessionIndex] is integer here and int in the inbox version; SQLite
                        // gives both integer affinity.
                        avgResponseTime = "Create table TBL_AvgResponseTime_4([Mailbox Address] nvarchar,[Mailbox Name] nvarchar,[Number of Mails Received] nvarchar,[Number of Responses] nvarchar,[Responded From] nvarchar,[Number of Responses by user] nvarchar,[Average Response Time] nvarchar,[Longest Response Time] nvarchar,[Shortest Response Time] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                        tables.Add("TBL_AvgResponseTime_4", avgResponseTime);
                     }
                }
                // The database name is looked up from Valuestore.TenantName with an empty second
                // argument and is passed straight to OpenSQLConnection.
                string DBName=MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, string.Empty);


                // Server, credentials, authentication mode, backend and Access file location all
                // come from Valuestore. The three connections are out parameters, so whatever the
                // caller passed is replaced. If the call returns false, no table is created and
                // this method logs nothing for that case.
                if (MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, DBName, out sqlsvrConn, out oledbconn, out sqlliteConn, MailSuite.Support.Valuestore.DBType,string.Empty,MailSuite.Support.Valuestore.accessdblocation))
                {

                    // The tables are independent of each other, so creation order does not matter.
                    // If one call throws, the remaining entries are skipped and the error is
                    // logged below.
                    foreach (KeyValuePair<string, string> item in tables)
                    {
                        // The DDL goes in as item.Value and the table name as item.Key, along with
                        // all three connections and DBType.
                        CheckAndCreateDatabaseTables(sqlsvrConn, oledbconn, sqlliteConn, item.Value, item.Key, MailSuite.Support.Valuestore.DBType);
                    }

                    // Only the connection for the active backend is closed, and only when it is
                    // open; the OleDb connection used for Access is not closed in this method.
                    if (MailSuite.Support.Valuestore.DBType == DataBaseType.SqlServer)
                    {
                        // The null check avoids a NullReferenceException when OpenSQLConnection
                        // left this connection unset.
                        if (sqlsvrConn != null && sqlsvrConn.State == System.Data.ConnectionState.Open)
                        {
                            // Closing after the loop, not inside it, keeps one connection open for
                            // all the CREATE statements; SqlClient returns a closed connection to
                            // its pool when pooling is enabled.
                            sqlsvrConn.Close();
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == DataBaseType.SQLite)
                    {
                        // Same null and state check as for SQL Server, applied to the SQLite
                        // connection.
                        if (sqlliteConn != null && sqlliteConn.State == System.Data.ConnectionState.Open)
                        {
                            sqlliteConn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Only ex.Message is logged, with ModuleName and this method's name as context.
                // The stack trace is not recorded and the exception is not rethrown, so the caller
                // continues normally after a failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateTablesInboxConversationSummary", ex.Message);
            }

        }
    }
}
