/*
 * Builds the in-memory tables and the database tables used to analyse how shared mailbox mails are
 * answered, fills their rows from Exchange messages and from stored sent-mail records, and writes
 * finished rows out. FullConversationInboxRecords fills the received-mail columns.
 * GetResponseorNot marks whether matching responses exist and, when none do, writes both the
 * conversation row and the no-response row. FullConversationSecondRecords adds the responded-mail
 * details and writes a conversation row. Each write goes to the table named by the shared field
 * reportTableName, so that field is set just before every WritetoDatabase call, and written rows
 * carry the shared sessionIndex.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Data.SqlTypes;
using System.ComponentModel;
using System.Globalization;
using Control = System.Windows.Controls.Control;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using DataTable = System.Data.DataTable;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Controls.DataVisualization;
using System.Windows.Media.Media3D;
using CheckBox = System.Windows.Controls.CheckBox;
using Cursors = System.Windows.Input.Cursors;
using Path = System.IO.Path;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Mail_Analytics
{
    /// <summary>
    /// Collects analytics to create reports
    /// </summary>
    public partial class AnalyticsDataCollection
    {
        #region Make tables in memory
        /// <summary>
        /// method for creating data table
        /// </summary>
        /// <param name="dtFulConversations">Table to store full conversations from a shared mailbox</param>
        /// <param name="dtReport">Table to store report for response analysis</param>
        /// <param name="dtReceivedMails">Table to store received mails without responses</param>
        /// <param name="dtExceedtime">Table to store mails that exceeded response time limit</param>
        /// <param name="dtNotExceedtime">Table to store mails that did not exceed response time limit</param>
        /// <param name="dtAutoreply">Table to store  auto replies</param>
        /// <param name="dtNonRepstoGWecexceedtime">Table that is not set up by this method</param>
        private static void CreateDataTableColumnsSharedMailbox(DataTable dtFulConversations, DataTable dtReport, DataTable dtReceivedMails, 
             DataTable dtExceedtime, DataTable dtNotExceedtime, DataTable dtAutoreply, DataTable dtNonRepstoGWecexceedtime)
        {
            // Columns are added in a fixed sequence. If any Add throws, for example a
            // DuplicateNameException when a table already has a column of that name, the catch
            // logs the message and every column after that point is left out. Calling this twice
            // on the same tables therefore leaves them as they were after the first call.
            try
            {
                // columns for full conversations for both internal and external mailboxes
                dtFulConversations.Columns.Add("Mailbox Name");
                dtFulConversations.Columns.Add("From Address");
                dtFulConversations.Columns.Add("To Address");
                dtFulConversations.Columns.Add("Folder Name");
                dtFulConversations.Columns.Add("Folder Path");
                dtFulConversations.Columns.Add("Subject");
                dtFulConversations.Columns.Add("CC");
                dtFulConversations.Columns.Add("Received Mail Time");
                dtFulConversations.Columns.Add("Has Responses");
                dtFulConversations.Columns.Add("Responded Mail From Address");
                dtFulConversations.Columns.Add("Responded Mail To Address");
                dtFulConversations.Columns.Add("Responded Mail Folder Name");
                dtFulConversations.Columns.Add("Responded Mail Subject");
                dtFulConversations.Columns.Add("Responded Mail CC");
                dtFulConversations.Columns.Add("Responded Mail Sent Time");
                // Columns added without a type default to System.String, so only these two carry
                // explicit types. CurrentDate is kept as a string and SessionIndex as Int32, and
                // both are filled from the current time and the shared sessionIndex field before a
                // row is written.
                dtFulConversations.Columns.Add("CurrentDate", typeof(string));
                dtFulConversations.Columns.Add("SessionIndex",typeof(Int32));

                // columns for analytics summary for both internal and external mailboxes
                dtReport.Columns.Add("Mailbox Name");
                // These summary columns, SessionIndex included, are all untyped and therefore hold
                // strings, while TBL_AnalyticsSummary_SharedMB_1 declares its last two columns as
                // datetime and int.
                dtReport.Columns.Add("Email Address");
                dtReport.Columns.Add("Number of Mails Received");
                dtReport.Columns.Add("Number of Mails with Responses");
                dtReport.Columns.Add("Total Number of Mails without Responses");
                dtReport.Columns.Add("Number of Automatic Replies");
                dtReport.Columns.Add("Actual Mails without Responses");
                dtReport.Columns.Add("Number of Mails within the Response Time limit");
                dtReport.Columns.Add("Number of Mails exceeding the Response Time limit");
                dtReport.Columns.Add("Average Response Time");
                dtReport.Columns.Add("Current Date");
                dtReport.Columns.Add("SessionIndex");

                //columns for received mails without responses
                dtReceivedMails.Columns.Add("User Mailbox Name");
                // The names here match TBL_NOResponseMail_SharedMB_1 created below.
                // GetResponseorNot fills "Reply Type", "Current Date" and "SessionIndex" on rows
                // of this table before inserting them there.
                dtReceivedMails.Columns.Add("User Email Address");
                dtReceivedMails.Columns.Add("Received Mailbox From Address");
                dtReceivedMails.Columns.Add("Received Mail To Address");
                // Times are held as text in memory, even though the MSSQL and Access tables
                // declare this column as datetime.
                dtReceivedMails.Columns.Add("Received Mail Time", typeof(string));
                dtReceivedMails.Columns.Add("Received Mail CC");
                dtReceivedMails.Columns.Add("Received Mail Subject");
                dtReceivedMails.Columns.Add("Reply Type");
                dtReceivedMails.Columns.Add("Current Date", typeof(string));
                dtReceivedMails.Columns.Add("SessionIndex", typeof(Int32));

                //columns for auto replies
                dtAutoreply.Columns.Add("User Mailbox Name");
                // Unlike dtReceivedMails, dtAutoreply has no "User Email Address" or "Reply Type"
                // column, which matches the column list of TBL_AutoReplyMails_SharedMB_1.
                dtAutoreply.Columns.Add("Received Mailbox From Address");
                dtAutoreply.Columns.Add("Received Mail To Address");
                dtAutoreply.Columns.Add("Received Mail Time", typeof(string));
                dtAutoreply.Columns.Add("Received Mail CC");
                dtAutoreply.Columns.Add("Received Mail Subject");
                dtAutoreply.Columns.Add("Current Date", typeof(string));
                dtAutoreply.Columns.Add("SessionIndex", typeof(Int32));

                //columns for response time analysis greater than defined time limit
                dtExceedtime.Columns.Add("User Mailbox Name");
                // dtExceedtime and dtNotExceedtime get the same column names, matching
                // TBL_ExceedTime_SharedMB_4 and TBL_NonExceedTime_SharedMB_4. Each duration is
                // kept as a text column beside a minutes column, and the database tables store the
                // minutes as decimal(38,5).
                dtExceedtime.Columns.Add("User Email Address");
                dtExceedtime.Columns.Add("Received Mail From Address");
                dtExceedtime.Columns.Add("Received Mail To Address");
                dtExceedtime.Columns.Add("Received Mail CC");
                dtExceedtime.Columns.Add("Received Mail Subject");
                dtExceedtime.Columns.Add("Received Mail Time", typeof(string));
                dtExceedtime.Columns.Add("Sent Mail From Address");
                dtExceedtime.Columns.Add("Sent Mail To Address");
                dtExceedtime.Columns.Add("Sent Mail CC");
                dtExceedtime.Columns.Add("Sent Mail Subject");
                dtExceedtime.Columns.Add("Sent Mail Time",typeof(string));
                dtExceedtime.Columns.Add("Total Response Mail Time Duration");
                dtExceedtime.Columns.Add("TotalResponseTimeMinutes");
                dtExceedtime.Columns.Add("Actual Response Mail Time Duration");
                dtExceedtime.Columns.Add("ActualResponseTimeMinutes");
                dtExceedtime.Columns.Add("Current Date", typeof(string));
                dtExceedtime.Columns.Add("SessionIndex", typeof(Int32));

                //columns for response time analysis less than defined time limit
                dtNotExceedtime.Columns.Add("User Mailbox Name");
                dtNotExceedtime.Columns.Add("User Email Address");
                dtNotExceedtime.Columns.Add("Received Mail From Address");
                dtNotExceedtime.Columns.Add("Received Mail To Address");
                dtNotExceedtime.Columns.Add("Received Mail CC");
                dtNotExceedtime.Columns.Add("Received Mail Subject");
                dtNotExceedtime.Columns.Add("Received Mail Time", typeof(string));
                dtNotExceedtime.Columns.Add("Sent Mail From Address");
                dtNotExceedtime.Columns.Add("Sent Mail To Address");
                dtNotExceedtime.Columns.Add("Sent Mail CC");
                dtNotExceedtime.Columns.Add("Sent Mail Subject");
                dtNotExceedtime.Columns.Add("Sent Mail Time", typeof(string));
                dtNotExceedtime.Columns.Add("Total Response Mail Time Duration");
                dtNotExceedtime.Columns.Add("TotalResponseTimeMinutes");
                dtNotExceedtime.Columns.Add("Actual Response Mail Time Duration");
                dtNotExceedtime.Columns.Add("ActualResponseTimeMinutes");
                dtNotExceedtime.Columns.Add("Current Date", typeof(string));
                dtNotExceedtime.Columns.Add("SessionIndex", typeof(Int32));
            }
            catch (Exception e1)
            {
                // The method name is logged with the message and no exception reaches the caller,
                // so the caller cannot tell from here whether every table got all its columns.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateDataTableColumnsSharedMailbox()", e1.Message);
            }
        }
        #endregion
        /// <summary>
        /// method to check is a responded from address or not
        /// </summary>
        /// <param name="sqLiteConnection">database connection for SQLite</param>
        /// <param name="connection_mail_archive">database connection for MSSQL</param>
        /// <param name="conn_mail_archive">database connection for Access</param>
        /// <param name="dtFullConversation">table that stores full conversation</param>
        /// <param name="flag">Flag to identify auto reply</param>
        /// <param name="dr_fullconv">rows for full conversions</param>
        /// <param name="drSent">result data</param>
        /// <param name="dtReceivedMails">received mails</param>
        /// <param name="resflag">response flag</param>
        /// <returns>true if the mail has responses</returns>
        private bool GetResponseorNot(SQLiteConnection sqLiteConnection, SqlConnection connection_mail_archive, OleDbConnection conn_mail_archive, DataTable dtFullConversation, 
            bool flag, DataRow dr_fullconv, EnumerableRowCollection<DataRow> drSent, int dbtype, int sharedmail, DataRow dr, DataTable dtReceivedMails, bool resflag)
        {
            // The incoming flag argument is overwritten in both branches. Its original value is
            // returned only when an exception is thrown before either assignment, for example
            // while counting drSent.
            try
            {
                // Count() runs the drSent query over its source rows each time it is called. Any
                // match at all, such as a single sent mail, makes the mail count as answered, and
                // that branch writes nothing to the database.
                if (drSent.Count() != 0)
                    {
                        dr_fullconv["Has Responses"] = "Yes";
                        flag = true;
                    }
                else
                {
                        // Setting flag before the writes means a failure in any later step still
                        // returns false, because the catch leaves flag as it is.
                        flag = false;
                        dr_fullconv["Has Responses"] = "No";

                        // resflag only labels the no-response row: true records "AutoReply" and
                        // false records "HumanReply".
                        if (resflag)
                        {
                            dr["Reply Type"] = "AutoReply";
                        }
                        else
                        {
                            dr["Reply Type"] = "HumanReply";
                        }

                        // The invariant-culture format puts the month before the day and uses a
                        // 24-hour clock, so 2:05:09 PM appears as "14:05:09" in the time part
                        // whatever the machine's regional settings.
                        dr_fullconv["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        dr["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                        // Both rows receive the same sessionIndex, so the two rows written for
                        // this mail share one session value.
                        dr_fullconv["SessionIndex"] = sessionIndex;
                        dr["SessionIndex"] = sessionIndex;

                        // reportTableName must hold the target table name before each WritetoDatabase call,
                        // because the row is inserted into whatever table it names; setting it in
                        // a different order sends the row to the wrong table.
                        this.reportTableName = "TBL_Fullconv_SharedMb_2";
                        // Rows.Add throws if dr_fullconv was created from another table or already
                        // belongs to a table. The catch then logs the error and neither database
                        // write happens.
                        dtFullConversation.Rows.Add(dr_fullconv);
                        WritetoDatabase(dr_fullconv, connection_mail_archive, conn_mail_archive, sqLiteConnection, dtFullConversation);  //Inserting Full Conversations

                        this.reportTableName = "TBL_NOResponseMail_SharedMB_1";
                        // dr must have been created from dtReceivedMails. It is inserted only
                        // after the conversation write returns, so if that write throws, this
                        // insert is skipped.
                        dtReceivedMails.Rows.Add(dr);
                        WritetoDatabase(dr, connection_mail_archive, conn_mail_archive, sqLiteConnection, dtReceivedMails);              //Inserting all the Received Mails                  
                }
            }
            catch (Exception e1)
            {
            // Any failure is logged rather than rethrown, so the caller gets whatever flag value
            // had been reached before the failure.
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetResponseorNot", e1.Message);
            }
            return flag;
        }

        /// <summary>
        /// method to assign elements from one row to another row
        /// </summary>
        /// <param name="sqLiteConnection">database connection for SQLite</param>
        /// <param name="connection_mail_archive">database connection for MSSQL</param>
        /// <param name="conn_mail_archive">database connection for Access</param>
        /// <param name="dtFullConversation">table that stores full conversation</param>
        /// <param name="dr_fullconv">rows for full conversions</param>
        /// <param name="drSent">result data</param>
        private void FullConversationSecondRecords(SQLiteConnection sqLiteConnection, SqlConnection connection_mail_archive, OleDbConnection conn_mail_archive, DataTable dtFullConversation, 
            DataRow dr_fullconv, DataRow drSent)
        {
            // Unlike the other methods here, this one has no outer try. A missing column in
            // drSent, or a DBNull in any of these string fields (where Field<string> returns null
            // and ToString then throws), reaches the caller.
            string mailbox_name = DataRowExtensions.Field<string>(drSent, "Shared Mailbox Name").ToString();
            dr_fullconv["Responded Mail Folder Name"] = DataRowExtensions.Field<string>(drSent, "Mail Type").ToString();
            dr_fullconv["Responded Mail Subject"] = DataRowExtensions.Field<string>(drSent, "Subject").ToString();
            dr_fullconv["Responded Mail From Address"] = DataRowExtensions.Field<string>(drSent, "From Address").ToString();
            dr_fullconv["Responded Mail To Address"] = DataRowExtensions.Field<string>(drSent, "To Address").ToString();
            try
            {
                // CC is the only guarded field: a null or missing CC value falls to the catch and
                // is stored as an empty string.
                dr_fullconv["Responded Mail CC"] = DataRowExtensions.Field<string>(drSent, "CC").ToString();
            }
            catch
            {
                dr_fullconv["Responded Mail CC"] = "";
            }
            // Field<DateTime> requires "Sent Time" to hold a DateTime; a DBNull there throws
            // InvalidCastException. Because this line is outside any try, the row is then never
            // added.
            dr_fullconv["Responded Mail Sent Time"] = ConvertValueToDbtype(DataRowExtensions.Field<DateTime>(drSent, "Sent Time").ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // The row is added before CurrentDate and SessionIndex are set below. Those later
            // assignments still land in the same row object, so it holds them by the time it is
            // passed to WritetoDatabase.
            dtFullConversation.Rows.Add(dr_fullconv);

            reportTableName = string.Empty;
            // The target table name must be set before WritetoDatabase, which inserts into the
            // table named by reportTableName.
            reportTableName = "TBL_Fullconv_SharedMb_2";
            // The row is stamped with the current local time, in the same invariant format used
            // for the received and sent times.
            dr_fullconv["CurrentDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr_fullconv["SessionIndex"] = sessionIndex;
            WritetoDatabase(dr_fullconv, connection_mail_archive, conn_mail_archive, sqLiteConnection, dtFullConversation);      //Inserting Full Conversations
            
        }

        /// <summary>
        /// method to assign elements for mails received from another row
        /// </summary>
        /// <param name="sharedMailBoxName">Mailbox name</param>
        /// <param name="dr">received mail data</param>
        /// <param name="mail">mail as nicrosoft exchange web service object</param>
        /// <param name="dr_fullconv">rows for full conversions</param>
        /// <param name="PrimaryEmailAddress">user primary email address</param>
        /// <param name="f">folder map as microsoft exchange webservice object</param>
        /// <param name="fname">Folder name</param>
        private void FullConversationInboxRecords(string sharedMailBoxName, DataRow dr, EmailMessage mail, DataRow dr_fullconv, string PrimaryEmailAddress,
            Folder f, string fname)
        {
            try
            {
                // In this method dr receives the column names of the full-conversation table
                // ("Mailbox Name", "Folder Path" and so on), while dr_fullconv receives those of
                // the received-mails table ("User Mailbox Name", "Received Mail To Address" and so
                // on). Each row passed in must come from a table that has those columns, or the
                // assignment throws.
                dr["Mailbox Name"] = sharedMailBoxName;
                dr_fullconv["User Mailbox Name"] = sharedMailBoxName;
                dr_fullconv["User Email Address"] = PrimaryEmailAddress;
                // mail.From must be loaded and non-null. Otherwise an exception is thrown here,
                // the catch logs it, and every later column of both rows stays unset.
                dr["From Address"] = mail.From.Address;
                dr_fullconv["Received Mailbox From Address"] = mail.From.Address;
                // Addresses are joined with a trailing comma that TrimEnd removes: recipients A
                // and B give "A,B," and then "A,B", and an empty collection gives an empty string.
                EmailAddressCollection to = mail.ToRecipients;
                StringBuilder toName = new StringBuilder();
                foreach (EmailAddress st in to)
                    toName.Append(st.Address).Append(",");

                dr["To Address"] = toName.ToString().TrimEnd(',');
                dr_fullconv["Received Mail To Address"] = toName.ToString().TrimEnd(',');
                dr["Folder Name"] = f.DisplayName;
                // The path is a backslash, the primary address, another backslash and fname; with
                // primary address P and fname Inbox it is "\P\Inbox". Folder Name comes from
                // f.DisplayName while the path uses fname, so the two are separate inputs and can
                // differ.
                dr["Folder Path"] = string.Format(@"\{0}\{1}", PrimaryEmailAddress, fname);
                dr["Subject"] = mail.Subject;
                dr_fullconv["Received Mail Subject"] = mail.Subject;
                EmailAddressCollection cc = mail.CcRecipients;
                StringBuilder ccName = new StringBuilder();
                foreach (EmailAddress ct in cc)
                    ccName.Append(ct.Address).Append(",");

                // CC follows the same join-and-trim rule as the To line, so a mail with no CC
                // gives an empty string.
                dr["CC"] = ccName.ToString().TrimEnd(',');
                dr_fullconv["Received Mail CC"] = ccName.ToString().TrimEnd(',');
                // DateTimeReceived is formatted in the invariant month-first pattern before
                // ConvertValueToDbtype is given the target type name "System.DateTime".
                dr["Received Mail Time"] = ConvertValueToDbtype(mail.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                dr_fullconv["Received Mail Time"] = ConvertValueToDbtype(mail.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            }
            catch (Exception e1)
            {
                // Errors are logged and swallowed, so if a property read fails midway the caller
                // is left with partly filled rows.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FullConversationInboxRecords", e1.Message);
            }
        }

        /// <summary>
        /// method to create response time analytics tables for shared mailboxes
        /// </summary>
        /// <param name="dataBaseType">Database type </param>
        /// <param name="sqLiteConnection">database connection for SQLite</param>
        /// <param name="connection_mail_archive">database connection for MSSQL</param>
        /// <param name="conn_mail_archive">database connection for Access</param>
        /// <param name="createTable">identifier to create table</param>
        private void CreateTableSharedMailboxResponseTime(short dataBaseType, SQLiteConnection sqLiteConnection, SqlConnection connection_mail_archive, OleDbConnection conn_mail_archive, bool createTable)
        {

            // sTableName is used only for the full-conversation table; the other six names are
            // written directly into their statements and repeated as dictionary keys.
            string sTableName = string.Empty;
            string sSQLQuery = string.Empty;
            string sSQLQuery2 = string.Empty;
            string sSQLQuery3 = string.Empty;
            string sSQLQuery4 = string.Empty;
            string sSQLQuery5 = string.Empty;
            string sSQLQuery6 = string.Empty;
            string sSQLQuery7 = string.Empty;

            // Maps each table name to its CREATE statement, so the creation step below can run one
            // loop for whichever branch filled it. For any other dataBaseType the dictionary stays
            // empty and nothing is created.
            Dictionary<string, string> tableandcolumnsForCreation = new Dictionary<string, string>();
            try
            {
                // The MSSQL statements use nvarchar(max) for text, while the Access branch below
                // uses plain nvarchar. Both branches use the same table and column names, which
                // match the tables built in CreateDataTableColumnsSharedMailbox where such a table
                // exists.
                if (dataBaseType == (short)ConnectionAccessType.MSSQLConnection)
                {
                    sTableName = "TBL_Fullconv_SharedMb_2";
                    // Column names in this statement match dtFulConversations one for one,
                    // including CurrentDate without a space, while the other tables use "Current
                    // Date".
                    sSQLQuery = string.Format(@"Create Table {0}([Mailbox Name] nvarchar(max),[From Address] nvarchar(max),[To Address] nvarchar(max),[Folder Name] nvarchar(max),[Folder Path] nvarchar(max),[Subject] nvarchar(max),[CC] nvarchar(max),[Received Mail Time] nvarchar(max),[Has Responses] nvarchar(max),[Responded Mail From Address] nvarchar(max),[Responded Mail To Address] nvarchar(max),[Responded Mail Folder Name] nvarchar(max),[Responded Mail Subject] nvarchar(max),[Responded Mail CC] nvarchar(max),[Responded Mail Sent Time] nvarchar(max),[CurrentDate] DateTime,[SessionIndex] int)", sTableName);
                    // Dictionary.Add throws on a repeated key, which would send control to the
                    // catch before any table is created; the seven keys in each branch are all
                    // distinct.
                    tableandcolumnsForCreation.Add(sTableName, sSQLQuery);

                    sSQLQuery2 = "Create table TBL_AnalyticsSummary_SharedMB_1([Mailbox Name] nvarchar(max),[Email Address] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Mails with Responses] nvarchar(max),[Total Number of Mails without Responses] nvarchar(max),[Number of Automatic Replies] nvarchar(max),[Actual Mails without Responses] nvarchar(max),[Number of Mails within the Response Time limit] nvarchar(max),[Number of Mails exceeding the Response Time limit] nvarchar(max),[Average Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                    tableandcolumnsForCreation.Add("TBL_AnalyticsSummary_SharedMB_1", sSQLQuery2);

                    sSQLQuery3 = @"Create table TBL_NonExceedTime_SharedMB_4 " +
                              "([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] " +
                               "nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] Datetime,[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_NonExceedTime_SharedMB_4", sSQLQuery3);

                    sSQLQuery4 = "Create table TBL_NOResponseMail_SharedMB_1([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mailbox From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] datetime,[Reply Type] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                    tableandcolumnsForCreation.Add("TBL_NOResponseMail_SharedMB_1", sSQLQuery4);

                    sSQLQuery5 = @"Create table TBL_ExceedTime_SharedMB_4 " +
                              "([User Mailbox Name] nvarchar(max),[User Email Address] nvarchar(max),[Received Mail From Address] nvarchar(max),[Received Mail To Address] " +
                               "nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] Datetime,[Sent Mail From Address] nvarchar(max),[Sent Mail To Address] nvarchar(max),[Sent Mail CC] nvarchar(max),[Sent Mail Subject] nvarchar(max),[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar(max),[Actual Response Mail Time Duration] nvarchar(max),[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_ExceedTime_SharedMB_4", sSQLQuery5);

                    sSQLQuery6 = "Create table TBL_AutoReplyMails_SharedMB_1([User Mailbox Name] nvarchar(max),[Received Mailbox From Address] nvarchar(max),[Received Mail To Address] nvarchar(max),[Received Mail CC] nvarchar(max),[Received Mail Subject] nvarchar(max),[Received Mail Time] datetime,[Current Date] datetime,[SessionIndex] int)";
                    tableandcolumnsForCreation.Add("TBL_AutoReplyMails_SharedMB_1", sSQLQuery6);

                    // TBL_AverageResponseTime_SharedMB_1 has no matching in-memory table among
                    // those set up in CreateDataTableColumnsSharedMailbox.
                    sSQLQuery7 = "Create table TBL_AverageResponseTime_SharedMB_1([Mailbox Address] nvarchar(max),[Mailbox Name] nvarchar(max),[Number of Mails Received] nvarchar(max),[Number of Responses] nvarchar(max),[Responded From] nvarchar(max),[Number of Responses by user] nvarchar(max),[Average Response Time] nvarchar(max),[Longest Response Time] nvarchar(max),[Shortest Response Time] nvarchar(max),[Current Date] datetime,[SessionIndex] int)";
                    tableandcolumnsForCreation.Add("TBL_AverageResponseTime_SharedMB_1", sSQLQuery7);
                }
                else if (dataBaseType == (short)ConnectionAccessType.AccessConnection)
                {
                    sTableName = "TBL_Fullconv_SharedMb_2";
                    sSQLQuery = string.Format(@"Create Table {0}([Mailbox Name] nvarchar,[From Address] nvarchar,[To Address] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,[Subject] nvarchar,[CC] nvarchar,[Received Mail Time] nvarchar,[Has Responses] nvarchar,[Responded Mail From Address] nvarchar,[Responded Mail To Address] nvarchar,[Responded Mail Folder Name] nvarchar,[Responded Mail Subject] nvarchar,[Responded Mail CC] nvarchar,[Responded Mail Sent Time] nvarchar,[CurrentDate] DateTime,[SessionIndex] integer)", sTableName);
                    tableandcolumnsForCreation.Add(sTableName, sSQLQuery);

                    sSQLQuery2 = "Create table TBL_AnalyticsSummary_SharedMB_1([Mailbox Name] nvarchar,[Email Address] nvarchar,[Number of Mails Received] nvarchar,[Number of Mails with Responses] nvarchar,[Total Number of Mails without Responses] nvarchar,[Number of Automatic Replies] nvarchar,[Actual Mails without Responses] nvarchar,[Number of Mails within the Response Time limit] nvarchar,[Number of Mails exceeding the Response Time limit] nvarchar,[Average Response Time] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_AnalyticsSummary_SharedMB_1", sSQLQuery2);

                    sSQLQuery3 = @"Create table TBL_NonExceedTime_SharedMB_4 " +
                              "([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] " +
                               "nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] Datetime,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_NonExceedTime_SharedMB_4", sSQLQuery3);

                    sSQLQuery4 = "Create table TBL_NOResponseMail_SharedMB_1([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mailbox From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] datetime,[Reply Type] nvarchar,[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_NOResponseMail_SharedMB_1", sSQLQuery4);

                    sSQLQuery5 = @"Create table TBL_ExceedTime_SharedMB_4 " +
                              "([User Mailbox Name] nvarchar,[User Email Address] nvarchar,[Received Mail From Address] nvarchar,[Received Mail To Address] " +
                               "nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] Datetime,[Sent Mail From Address] nvarchar,[Sent Mail To Address] nvarchar,[Sent Mail CC] nvarchar,[Sent Mail Subject] nvarchar,[Sent Mail Time] DateTime,[Total Response Mail Time Duration] nvarchar,[Actual Response Mail Time Duration] nvarchar,[TotalResponseTimeMinutes] decimal(38,5),[ActualResponseTimeMinutes] decimal(38,5),[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_ExceedTime_SharedMB_4", sSQLQuery5);

                    sSQLQuery6 = "Create table TBL_AutoReplyMails_SharedMB_1([User Mailbox Name] nvarchar,[Received Mailbox From Address] nvarchar,[Received Mail To Address] nvarchar,[Received Mail CC] nvarchar,[Received Mail Subject] nvarchar,[Received Mail Time] datetime,[Current Date] datetime,[SessionIndex] integer)";
                    tableandcolumnsForCreation.Add("TBL_AutoReplyMails_SharedMB_1", sSQLQuery6);

                    sSQLQuery7 = "Create table TBL_AverageResponseTime_SharedMB_1([Mailbox Address] nvarchar,[Mailbox Name] nvarchar,[Number of Mails Received],[Number of Responses] nvarchar,[Responded From] nvarchar,[Number of Responses by user] nvarchar,[Average Response Time] nvarchar,[Longest Response Time] nvarchar,[Shortest Response Time] nvarchar,[Current Date] datetime,[SessionIndex] int)";
                    tableandcolumnsForCreation.Add("TBL_AverageResponseTime_SharedMB_1", sSQLQuery7);
                }
                // When createTable is false, the statements are built but nothing is sent to the
                // database.
                if (createTable)
                {
                    //go over Dictionary containing tablenames and its columns for creation, create tables using CheckAndCreateDatabaseTables method
                    foreach (KeyValuePair<string, string> tableAndColumn in tableandcolumnsForCreation)
                    {
                        // Each pair is passed as the CREATE statement and its table name, and all
                        // three connections and dataBaseType are passed on every call.
                        CheckAndCreateDatabaseTables(connection_mail_archive, conn_mail_archive, sqLiteConnection, tableAndColumn.Value, tableAndColumn.Key, dataBaseType);
                    }
                }
            }
            catch (Exception e1)
            {
                // A failure here is logged and not rethrown, so the caller carries on even if some
                // tables were not created.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateTableSharedMailboxResponseTime()", e1.Message);
            }
        }

        /// <summary>
        /// method to get Sent mail values in the system
        /// </summary>
        /// <param name="dtSentMail">Data table with SQLlite </param>
        /// <param name="sqLiteConnection">database connection for SQLite</param>
        /// <param name="connection_mail_archive">database connection for MSSQL</param>
        /// <param name="conn_mail_archive">database connection for Access</param>
        /// <param name="sTableName">table names as strings to retrieve data</param>
        private void GetsentMailRecords(DataTable dtSentMail, SQLiteConnection sqLiteConnection, SqlConnection connection_mail_archive, OleDbConnection conn_mail_archive, string sTableName)
        {
            try
            {
                string commandText2 = string.Empty;
                // The branch is chosen from Valuestore.DBType rather than a parameter, so that
                // value must already hold the current database type. For any other value neither
                // branch runs and dtSentMail is left unchanged.
                if(Valuestore.DBType==(short)ConnectionAccessType.MSSQLConnection)
                {
                    // Select * pulls every column, and Fill adds any column dtSentMail lacks, so
                    // the table takes its schema from sTableName. Rows are appended, so unless
                    // dtSentMail has a primary key, calling this twice without clearing it loads
                    // the rows twice.
                    SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter(new SqlCommand(string.Format(@"Select * From {0}", sTableName), connection_mail_archive));
                    objSqlDataAdapter.Fill(dtSentMail);
                    objSqlDataAdapter.Dispose();
                }
                else if (Valuestore.DBType == (short)ConnectionAccessType.AccessConnection)
                {
                    // For the AccessConnection type the rows are read through sqLiteConnection
                    // with a SQLite adapter; conn_mail_archive is not used by this method.
                    var adp = new SQLiteDataAdapter(new SQLiteCommand(string.Format(@"Select * From {0}", sTableName), sqLiteConnection));
                    adp.Fill(dtSentMail);
                    adp.Dispose();
                }
            }
            catch (Exception e1)
            {
                // On failure the message is logged, and dtSentMail keeps whatever rows Fill had
                // loaded before the error.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetsentMailRecords", e1.Message);
            }
        }
    }
}
