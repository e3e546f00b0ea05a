/*
 * Turns Exchange Web Services mail data into report rows for a response-time analysis and passes
 * each row to WritetoDatabase. GetMailboxResponseTimeSentItems walks the mailboxes returned by
 * CheckPermissionsForUserMailbox, gathers Sent Items (plus subfolders and custom mail folders when
 * the settings allow) and pages their items through StoreSendItemsRecords. Each Write method fills
 * one DataRow, adds it to the caller's DataTable, sets the shared reportTableName field to the
 * destination table and then calls WritetoDatabase, so that assignment must stay just before each
 * call. ResponseTimeMailboxHasResponseOrNot decides whether a received message got a reply and
 * sends unanswered mail to the full-conversation and no-response tables. Every row carries the
 * shared sessionIndex, and timestamps go through an invariant MM/dd/yyyy HH:mm:ss pattern before
 * ConvertValueToDbtype.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Management.Automation.Runspaces;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using System.Linq;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Builds one row for a conversation whose reply took longer than the reasonable window and
        /// writes it to the exceed-time table. Each duration is stored twice: as text built from
        /// the TimeSpan parts for display, and as TotalMinutes, which keeps fractional precision.
        /// </summary>
        private void WriteExceedTimeConversation(string mailaddress, string mailboxname, SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, DataTable oSentReceivedResultDataTable, EmailMessage latestReceivedMailitem, DateTime currentTimeTemp, string actualsenderfromaddress, string actualsenderToaddress, string actualsenderCcaddress, string actualsenderSubject, TimeSpan reasonabletime, TimeSpan actualtime, DateTime actualsendtime, string actualSenderAddress)
        {
            // NewRow only creates a row with the table's schema. The row is not part of the table
            // until Rows.Add below, and every column name set here must exist in that table or the
            // indexer throws.
            var newrow = oSentReceivedResultDataTable.NewRow();
            newrow["Actual Sender Address"] = actualSenderAddress;
            newrow["User Mailbox Name"] = mailboxname;
            newrow["User Email Address"] = mailaddress;
            string ReasonableTimeDuration = string.Empty;
            string ActualTimeDuration = string.Empty;
            // Days is whole days, while Hours (0 to 23) and Minutes (0 to 59) are the remainders,
            // so together they describe the span with seconds dropped. For example, 1 day 3 hours
            // 5 minutes 40 seconds gives 1, 3 and 5.
            int ReasonableTimeDays = reasonabletime.Days;
            int ReasonableTimeMinutes = reasonabletime.Minutes;
            int ReasonableTimeHours = reasonabletime.Hours;

            int ActualTimeDays = actualtime.Days;
            int ActualTimeMinutes = actualtime.Minutes;
            int ActualTimeHours = actualtime.Hours;

            // The eight branches cover every zero/non-zero mix of days, hours and minutes and
            // leave out the zero parts. For example, 2 days 0 hours 15 minutes reaches the fourth
            // branch and gives "2 Days,15 Minutes". A span under one minute has all three parts
            // zero and reaches the else. The unit words are always plural.
            if (ReasonableTimeDays != 0 && ReasonableTimeHours != 0 && ReasonableTimeMinutes != 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1},{2}{3},{4}{5}", ReasonableTimeDays.ToString(), " Days", ReasonableTimeHours.ToString(), " Hours", ReasonableTimeMinutes.ToString(), " Minutes");

            }

            else if (ReasonableTimeDays == 0 && ReasonableTimeHours != 0 && ReasonableTimeMinutes != 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1},{2}{3}", ReasonableTimeHours.ToString(), " Hours", ReasonableTimeMinutes.ToString(), " Minutes");
            }

            else if (ReasonableTimeDays == 0 && ReasonableTimeHours == 0 && ReasonableTimeMinutes != 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1}", ReasonableTimeMinutes.ToString(), " Minutes");
            }

            else if (ReasonableTimeDays != 0 && ReasonableTimeHours == 0 && ReasonableTimeMinutes != 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1},{2}{3}", ReasonableTimeDays.ToString(), " Days", ReasonableTimeMinutes.ToString(), " Minutes");
            }
            else if (ReasonableTimeDays != 0 && ReasonableTimeHours != 0 && ReasonableTimeMinutes == 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1},{2}{3}", ReasonableTimeDays.ToString(), " Days", ReasonableTimeHours.ToString(), " Hours");
            }
            else if (ReasonableTimeDays == 0 && ReasonableTimeHours != 0 && ReasonableTimeMinutes == 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1}", ReasonableTimeHours.ToString(), " Hours");
            }
            else if (ReasonableTimeDays != 0 && ReasonableTimeHours == 0 && ReasonableTimeMinutes == 0)
            {
                ReasonableTimeDuration = string.Format("{0}{1}", ReasonableTimeDays.ToString(), " Days");
            }
            else
            {
                ReasonableTimeDuration = "Less than 1 minute";
            }

            // Uses the same scheme for the measured reply time. For example, 0 days 4 hours 0
            // minutes reaches the sixth branch and gives "4 Hours".
            if (ActualTimeDays != 0 && ActualTimeHours != 0 && ActualTimeMinutes != 0)
            {
                ActualTimeDuration = string.Format("{0}{1},{2}{3},{4}{5}", ActualTimeDays.ToString(), " Days", ActualTimeHours.ToString(), " Hours", ActualTimeMinutes.ToString(), " Minutes");

            }

            else if (ActualTimeDays == 0 && ActualTimeHours != 0 && ActualTimeMinutes != 0)
            {
                ActualTimeDuration = string.Format("{0}{1},{2}{3}", ActualTimeHours.ToString(), " Hours", ActualTimeMinutes.ToString(), " Minutes");
            }

            else if (ActualTimeDays == 0 && ActualTimeHours == 0 && ActualTimeMinutes != 0)
            {
                ActualTimeDuration = string.Format("{0}{1}", ActualTimeMinutes.ToString(), " Minutes");
            }

            else if (ActualTimeDays != 0 && ActualTimeHours == 0 && ActualTimeMinutes != 0)
            {
                ActualTimeDuration = string.Format("{0}{1},{2}{3}", ActualTimeDays.ToString(), " Days", ActualTimeMinutes.ToString(), " Minutes");
            }
            else if (ActualTimeDays != 0 && ActualTimeHours != 0 && ActualTimeMinutes == 0)
            {
                ActualTimeDuration = string.Format("{0}{1},{2}{3}", ActualTimeDays.ToString(), " Days", ActualTimeHours.ToString(), " Hours");
            }
            else if (ActualTimeDays == 0 && ActualTimeHours != 0 && ActualTimeMinutes == 0)
            {
                ActualTimeDuration = string.Format("{0}{1}", ActualTimeHours.ToString(), " Hours");
            }
            else if (ActualTimeDays != 0 && ActualTimeHours == 0 && ActualTimeMinutes == 0)
            {
                ActualTimeDuration = string.Format("{0}{1}", ActualTimeDays.ToString(), " Days");
            }
            else
            {
                ActualTimeDuration = "Less than 1 minute";
            }
            // The text and minute columns come from the same spans. For example, 90 minutes 30
            // seconds is written as "1 Hours,30 Minutes" in the text column and 90.5 in the
            // minutes column.
            newrow["Total Response Mail Time Duration"] = ReasonableTimeDuration;
            newrow["TotalResponseTimeMinutes"] = reasonabletime.TotalMinutes;
            newrow["Actual Response Mail Time Duration"] = ActualTimeDuration;
            newrow["ActualResponseTimeMinutes"] = actualtime.TotalMinutes;

            // Recipient addresses are joined with commas. A failure reading one address is
            // swallowed, so that recipient is left out and the rest still appear. The trailing
            // comma is trimmed when the column is set, so two recipients give one comma between
            // them and no recipients give an empty string.
            var toReceivedMailRecipientspdlEmail = latestReceivedMailitem.ToRecipients;
            var storingToReceivedMailToReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress toaddr in toReceivedMailRecipientspdlEmail)
            {
                try
                {
                    storingToReceivedMailToReceipients.Append(toaddr.Address).Append(",");
                }
                catch
                {
                }
            }
            var CcReceivedMailRecipientspdlEmail = latestReceivedMailitem.CcRecipients;
            var storingReceivedMailCCReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress ccaddr in CcReceivedMailRecipientspdlEmail)
            {
                try
                {
                    storingReceivedMailCCReceipients.Append(ccaddr.Address).Append(",");
                }
                catch
                {
                }
            }
            // From is read without a guard, so a message with no From value throws here and the
            // row is never added.
            newrow["Received Mail From Address"] = latestReceivedMailitem.From.Address;
            newrow["Received Mail To Address"] = storingToReceivedMailToReceipients.ToString().TrimEnd(',');
            newrow["Received Mail CC"] = storingReceivedMailCCReceipients.ToString().TrimEnd(',');
            newrow["Received Mail Subject"] = latestReceivedMailitem.Subject;
            // Dates are formatted with the invariant culture, so the month/day order does not
            // depend on the machine's locale. The pattern drops fractional seconds before
            // ConvertValueToDbtype receives the text and the target type name.
            newrow["Received Mail ReceivedTime"] = ConvertValueToDbtype(latestReceivedMailitem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            newrow["Sent Mail From Address"] = actualsenderfromaddress;
            newrow["Sent Mail To Address"] = actualsenderToaddress;
            newrow["Sent Mail CC"] = actualsenderCcaddress;
            newrow["Sent Mail Subject"] = actualsenderSubject;
            newrow["Sent Mail Time"] = ConvertValueToDbtype(actualsendtime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // Current Date is the local wall-clock time when the row is built, not a time taken
            // from either mail.
            newrow["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // sessionIndex is class state, not a parameter, and is stamped on every row these
            // writers produce.
            newrow["SessionIndex"] = sessionIndex;
            // The row joins the caller's table here, so the table grows across calls. The whole
            // table is passed to WritetoDatabase together with the new row.
            oSentReceivedResultDataTable.Rows.Add(newrow);
            if (oSentReceivedResultDataTable.Rows.Count != 0)
            {
                // reportTableName names the target table and is set just before WritetoDatabase; keep the
                // assignment and the call together in this order.
                reportTableName = "TBL_InboxConversation_Analytics_ExceedTime_8";

                WritetoDatabase(newrow, oSqlConnection, oOleDbConnection, oSQLiteConnection, oSentReceivedResultDataTable);
            }
        }


        /// <summary>
        /// Same row layout as the exceed-time writer, but formats durations through convertiontoDaysHours
        /// and writes to the non-exceed table.
        /// </summary>
        private void WriteNonExceedTimeConversation(string mailaddress, string mailboxname, SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, DataTable oSentReceivedResultDataTable, EmailMessage latestReceivedMailitem, DateTime currentTimeTemp, string actualsenderfromaddress, string actualsenderToaddress, string actualsenderCcaddress, string actualsenderSubject, TimeSpan reasonabletime, TimeSpan actualtime, DateTime actualsendtime, string actualSenderAddress)
        {

            var newrow = oSentReceivedResultDataTable.NewRow();
            newrow["Actual Sender Address"] = actualSenderAddress;
            newrow["User Mailbox Name"] = mailboxname;
            newrow["User Email Address"] = mailaddress;
            newrow["Received Mail From Address"] = latestReceivedMailitem.From.Address;
            string ReasonableTimeDuration = string.Empty;
            string ActualTimeDuration = string.Empty;
            var ReasonableTimeDays = reasonabletime.Days;
            var ReasonableTimeMinutes = reasonabletime.Minutes;
            var ReasonableTimeHours = reasonabletime.Hours;
            var ActualTimeDays = actualtime.Days;
            var ActualTimeMinutes = actualtime.Minutes;
            var ActualTimeHours = actualtime.Hours;

            // convertiontoDaysHours takes the parts in the order days, minutes, hours. Swapping
            // the last two arguments would swap minutes and hours in the text. The first argument
            // is the empty string set above.
            ReasonableTimeDuration = convertiontoDaysHours(ReasonableTimeDuration, ReasonableTimeDays, ReasonableTimeMinutes, ReasonableTimeHours);
            ActualTimeDuration = convertiontoDaysHours(ActualTimeDuration, ActualTimeDays, ActualTimeMinutes, ActualTimeHours);

            newrow["Total Response Mail Time Duration"] = ReasonableTimeDuration;
            // As in the exceed-time writer, the minute columns keep TotalMinutes, including
            // fractions, next to the formatted text.
            newrow["TotalResponseTimeMinutes"] = reasonabletime.TotalMinutes;
            newrow["Actual Response Mail Time Duration"] = ActualTimeDuration;
            newrow["ActualResponseTimeMinutes"] = actualtime.TotalMinutes;



            // Per-address failures are swallowed as in the exceed-time writer, so one unreadable
            // recipient does not stop the row from being written.
            var toReceivedMailRecipientspdlEmail = latestReceivedMailitem.ToRecipients;
            var storingToReceivedMailToReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress toaddr in toReceivedMailRecipientspdlEmail)
            {
                try
                {
                    storingToReceivedMailToReceipients.Append(toaddr.Address).Append(",");
                }
                catch
                {
                }
            }
            var CcReceivedMailRecipientspdlEmail = latestReceivedMailitem.CcRecipients;
            var storingReceivedMailCCReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress ccaddr in CcReceivedMailRecipientspdlEmail)
            {
                try
                {
                    storingReceivedMailCCReceipients.Append(ccaddr.Address).Append(",");
                }
                catch
                {
                }
            }

            newrow["Received Mail To Address"] = storingToReceivedMailToReceipients.ToString().TrimEnd(',');
            newrow["Received Mail CC"] = storingReceivedMailCCReceipients.ToString().TrimEnd(',');
            newrow["Received Mail Subject"] = latestReceivedMailitem.Subject;
            newrow["Received Mail ReceivedTime"] = ConvertValueToDbtype(latestReceivedMailitem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            newrow["Sent Mail From Address"] = actualsenderfromaddress;
            newrow["Sent Mail To Address"] = actualsenderToaddress;
            newrow["Sent Mail CC"] = actualsenderCcaddress;
            newrow["Sent Mail Subject"] = actualsenderSubject;
            newrow["Sent Mail Time"] = ConvertValueToDbtype(actualsendtime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            newrow["Current Date"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            newrow["SessionIndex"] = sessionIndex;
            // This method sets the same columns as the exceed-time writer, so a table passed to
            // either one must define all of them. Only the destination table name differs.
            oSentReceivedResultDataTable.Rows.Add(newrow);
            if (oSentReceivedResultDataTable.Rows.Count != 0)
            {
                // The name is assigned right before the call because reportTableName is a single
                // field shared by every writer in the class.
                reportTableName = string.Empty;
                reportTableName = "TBL_InboxConversation_Analtics_NOnExceedTime_8";

                WritetoDatabase(newrow, oSqlConnection, oOleDbConnection, oSQLiteConnection, oSentReceivedResultDataTable);
            }
        }


        /// <summary>
        /// Completes a full-conversation row that the caller created and partly filled, adding the
        /// responded (sent) mail's details, then appends the row to dtFullLog and writes it.
        /// CurrentDate takes mailReceivedTime. The matching out value of ReadSentMailRow is the
        /// time the row was read.
        /// </summary>
        private void WriteFullConversation(SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, DataTable dtFullLog, DataRow newRow, string foldername1, string fromAddress, string toEmail, string ccEmail, DateTime sentTime, string subject, DateTime mailReceivedTime)
        {
            newRow["Responded Mail From Address"] = fromAddress;
            newRow["Responded Mail To Address"] = toEmail;
            newRow["Responded Mail Folder Name"] = foldername1;
            newRow["Responded Mail Subject"] = subject;
            newRow["Responded Mail CC"] = ccEmail;
            // The sent time is stored as the DateTime itself rather than through the formatted
            // ConvertValueToDbtype path used for CurrentDate.
            newRow["Responded Mail Sent Time"] = sentTime;
            newRow["CurrentDate"] = ConvertValueToDbtype(mailReceivedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            newRow["SessionIndex"] = sessionIndex;
            // newRow must come from dtFullLog.NewRow() and must not already be in a table.
            // DataRowCollection.Add throws if the row belongs to another table or has already been
            // added.
            dtFullLog.Rows.Add(newRow);
            if (dtFullLog.Rows.Count != 0)
            {
                reportTableName = string.Empty;
                reportTableName = "TBL_FullCoversation_8";

                WritetoDatabase(newRow, oSqlConnection, oOleDbConnection, oSQLiteConnection, dtFullLog);
            }
        }

        /// <summary>
        /// Unpacks one stored sent-mail row into the values WriteFullConversation needs.
        /// Field&lt;string&gt; returns null for a DBNull value, so calling ToString on it throws.
        /// Only the CC read is guarded, turning a missing column or empty value into an empty
        /// string. A null in any other text column, or a null Sent Time, makes the method throw.
        /// </summary>
        private static void ReadSentMailRow(DataRow dr, out string foldername1, out string fromAddress, out string toEmail, out string ccEmail, out DateTime sentTime, out string subject, out DateTime mailReceivedTime)
        {
            dr.Field<string>("Mailbox Name").ToString();
            foldername1 = dr.Field<string>("Folder Name").ToString();
            fromAddress = dr.Field<string>("From Address").ToString();
            toEmail = dr.Field<string>("To Address").ToString();
            ccEmail = string.Empty;
            try
            {
                ccEmail = dr.Field<string>("CC").ToString();
            }
            catch
            {
                ccEmail = "";
            }
            sentTime = dr.Field<DateTime>("Sent Time");
            subject = dr.Field<string>("Subject").ToString();
            // mailReceivedTime is not read from the row; it is the moment this method runs.
            mailReceivedTime = DateTime.Now;
        }

        /// <summary>
        /// Uses count to decide whether the received message has any matching sent reply. With no
        /// match, the full-log row is marked and written, the message is classified as AutoReply or
        /// HumanReply, and it is written to the no-response table. With matches, the row is only
        /// marked and IfHerald is set. The three counters are passed by ref and are incremented in
        /// place.
        /// </summary>
        private void ResponseTimeMailboxHasResponseOrNot(SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, DataTable dtFullLog, ref int mailboxnorescount, ref int mailboxhasrescount, ref bool IfHerald, DataRow newRow, EnumerableRowCollection<DataRow> count, EmailMessage mailitem, DataTable dt, string mailboxname, string mailaddress, ref int mailenduserreplybot)
        {
            try
            {
                // IfHerald is reset first, so it reads false after any exception below.
                IfHerald = false;
                bool IfReplyRobot = false;
                // Only whether any row matched matters here; zero means no reply was found for
                // this message.
                if (count.Count() == 0)
                {
                    try
                    {
                        // The message counts as automatic if any header matches: a name containing
                        // x-auto-response-suppress, x-autoreply or x-autorespond in any case;
                        // Precedence with auto_reply in its value; Subject with auto in its value;
                        // x-autoresponder with yes; or x-mailer with the given mailer text. Only
                        // the first three compare names case-insensitively; the others match the
                        // name as written and lowercase the value. If headers are unavailable or a
                        // name or value is null, the exception is swallowed and the header test
                        // stays false.
                        IfReplyRobot = mailitem.InternetMessageHeaders.Select(header => new
                        {
                            header.Name,
                            header.Value,
                            containcondition = header.Name.ToLower().Contains("x-auto-response-suppress") || header.Name.ToLower().Contains("x-autoreply") || header.Name.ToLower().Contains("x-autorespond") || (header.Name.Contains("Precedence") && header.Value.ToLower().Contains("auto_reply")) || (header.Name.Contains("Subject") && header.Value.ToLower().Contains("auto")) || (header.Name.Contains("x-autoresponder") && header.Value.ToLower().Contains("yes")) || (header.Name.Contains("x-mailer") && header.Value.ToLower().Contains("microsoft automailer"))
                        }).Select(t => t.containcondition).Contains(true);
                    }
                    catch
                    {

                    }
                    // The full-log row is written as unanswered before the reply type is worked
                    // out, so it is stored even if the classification below fails.
                    newRow["Has Responses"] = "No";
                    mailboxnorescount = mailboxnorescount + 1;
                    dtFullLog.Rows.Add(newRow);
                    if (dtFullLog.Rows.Count != 0)
                    {
                        reportTableName = string.Empty;
                        reportTableName = "TBL_FullCoversation_8";

                        WritetoDatabase(newRow, oSqlConnection, oOleDbConnection, oSQLiteConnection, dtFullLog);
                    }
                    IfHerald = false;
                    // datarowtable comes from dt and is completed, added and written by
                    // WriteNoResponseMail; Reply Type is the only column set here.
                    DataRow datarowtable = dt.NewRow();
                    var sendAddress1 = mailitem.Sender.Address.ToString();
                    // A sender listed in AutomatedMailsItems marks the mail as automatic even when
                    // no header matched. Sender is read without a guard, so a message with no
                    // Sender throws here after the full-log row was already written, and the catch
                    // below logs the error.
                    if (IfReplyRobot == true || MailSuite.Support.Valuestore.AutomatedMailsItems.Contains(sendAddress1))
                    {

                        datarowtable["Reply Type"] = "AutoReply";
                        // mailenduserreplybot counts only the automatic cases among unanswered
                        // mail.
                        mailenduserreplybot = mailenduserreplybot + 1;
                    }
                    else
                    {
                        datarowtable["Reply Type"] = "HumanReply";
                    }

                    IfReplyRobot = false;
                    WriteNoResponseMail(oSQLiteConnection, oOleDbConnection, oSqlConnection, mailitem, dt, mailboxname, mailaddress, datarowtable);



                }
                else
                {
                    // Answered messages are only marked. This branch neither adds newRow to
                    // dtFullLog nor writes it.
                    newRow["Has Responses"] = "Yes";
                    mailboxhasrescount = mailboxhasrescount + 1;
                    IfHerald = true;

                }

            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and swallowed. Any counter already
                // incremented stays incremented.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResponseTimeMailboxHasResponseOrNot", ex.Message);

            }
        }

        /// <summary>
        /// Completes and writes a no-response row for a received message that got no reply. Unlike
        /// the other recipient loops, these have no per-address try, so one failing address throws
        /// out of the method before the row is added.
        /// </summary>
        private void WriteNoResponseMail(SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, EmailMessage message, DataTable table, string mailboxname, string mailaddress, DataRow newRow)
        {


            newRow["User Mailbox Name"] = mailboxname;
            newRow["User Email Address"] = mailaddress;
            string receivedmessagefromaddress = message.From.Address;




            DateTime ReceivedMessageDateTimeReceived = message.DateTimeReceived;

            newRow["Received Mailbox From Address"] = receivedmessagefromaddress;
            var receviedMessageCcRecipients = message.CcRecipients;
            var storingReceviedMessageCCReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress address in receviedMessageCcRecipients)
            {
                storingReceviedMessageCCReceipients.Append(address.Address).Append(",");
            }
            var receviedMessageToRecipients = message.ToRecipients;
            var storingReceviedMessageToReceipients = new System.Text.StringBuilder();
            foreach (EmailAddress address in receviedMessageToRecipients)
            {
                storingReceviedMessageToReceipients.Append(address.Address).Append(",");
            }
            newRow["Received Mail To Address"] = storingReceviedMessageToReceipients.ToString().TrimEnd(',');
            newRow["Received Mail CC"] = storingReceviedMessageCCReceipients.ToString().TrimEnd(',');
            newRow["Received Mail Subject"] = message.Subject;
            // Received Mail Time comes from DateTimeReceived, while Current Date is the time of
            // writing; both go through the same invariant pattern.
            newRow["Received Mail Time"] = ConvertValueToDbtype(ReceivedMessageDateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            newRow["Current Date"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            newRow["SessionIndex"] = sessionIndex;
            table.Rows.Add(newRow);
            if (table.Rows.Count != 0)
            {
                reportTableName = string.Empty;
                // As in every writer here, reportTableName is set immediately before
                // WritetoDatabase so the row lands in the no-response table.
                reportTableName = "TBL_NOResponseMail_7";
                WritetoDatabase(newRow, oSqlConnection, oOleDbConnection, oSQLiteConnection, table);
            }
        }

        /// <summary>
        /// Copies a found message into drMail; it only fills the row and neither adds nor writes
        /// it. Because the method is static, the sessionIndex and ConvertValueToDbtype it uses are
        /// static members of the class.
        /// </summary>
        private static void FillMailRow(string id, EmailMessage messageitem, DataRow drMail, Folder folderlist, string folderpath1, string folderpath)
        {
            drMail["Mailbox Name"] = id;
            drMail["From Address"] = messageitem.From.Address;
            var toRecipients = messageitem.ToRecipients;
            var storing = new System.Text.StringBuilder();
            foreach (EmailAddress address in toRecipients)
            {
                // Only the To loop guards each address. The CC loop below does not, so an
                // unreadable CC address throws out of the method and leaves drMail partly filled.
                try
                {
                    storing.Append(address.Address).Append(",");
                }
                catch
                {
                }
            }
            drMail["To Address"] = storing.ToString().TrimEnd(',');
            drMail["Folder Name"] = folderlist.DisplayName;
            // Joins folderpath then folderpath1, each after a backslash. For example, "Mailbox"
            // and "Sent Items" give "\Mailbox\Sent Items".
            drMail["Folder Path"] = string.Format(@"\{0}\{1}", folderpath, folderpath1);
            drMail["Subject"] = messageitem.Subject;
            var ccRecipients = messageitem.CcRecipients;
            var StoringReceivedMessageCc = new System.Text.StringBuilder();
            foreach (EmailAddress receivedaddress in ccRecipients)
            {
                StoringReceivedMessageCc.Append(receivedaddress.Address).Append(",");
            }
            drMail["CC"] = StoringReceivedMessageCc.ToString().TrimEnd(',');
            drMail["Received Mail Time"] = ConvertValueToDbtype(messageitem.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            drMail["CurrentDate"] = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            drMail["SessionIndex"] = sessionIndex;
        }

        /// <summary>
        /// For each mailbox the signed-in account can reach, points the EWS service at that
        /// mailbox, collects the folders to scan and reads their sent items page by page into
        /// StoreSendItemsRecords. The service object is shared and changed per mailbox
        /// (impersonation and anchor header), so all calls for one mailbox must finish before the
        /// next iteration changes it.
        /// </summary>
        private void GetMailboxResponseTimeSentItems(string id, string password, ExchangeService service_o365, SQLiteConnection oSQLiteConnection, OleDbConnection oOleDbConnection, SqlConnection oSqlConnection, string mailspath, SearchFilter sentFilter, Runspace myRunSpace)
        {
            try
            {
                // Destination tables are prepared before any mailbox is read.
                ResponseTimeMailboxUserSentMailsTableCreation(oSQLiteConnection, oOleDbConnection, oSqlConnection, mailspath);
                Dictionary<string, string> objG = new Dictionary<string, string>();
                // Only the keys are used below, as SMTP addresses for impersonation, anchoring and
                // the own-account check.
                objG = CheckPermissionsForUserMailbox(id, password, service_o365, objG, myRunSpace);
                foreach (var singleMailboxiteration in objG)
                {
                    // A fresh table is made per mailbox and shared across all its folders and
                    // pages. Its columns are added without a type, so they are all string columns,
                    // including Sent Time.
                    DataTable sentReceivedConversationTable = new DataTable();

                    sentReceivedConversationTable.Columns.Add("Actual Sender Address");
                    sentReceivedConversationTable.Columns.Add("Mailbox Name");
                    sentReceivedConversationTable.Columns.Add("Mail Type");
                    sentReceivedConversationTable.Columns.Add("Folder Name");
                    sentReceivedConversationTable.Columns.Add("From Address");
                    sentReceivedConversationTable.Columns.Add("To Address");
                    sentReceivedConversationTable.Columns.Add("CC");
                    sentReceivedConversationTable.Columns.Add("Sent Time");
                    sentReceivedConversationTable.Columns.Add("Subject");
                    sentReceivedConversationTable.Columns.Add("In Reply To");
                    if (CheckImpersonation(service_o365, singleMailboxiteration.Key))
                    {
                        // Impersonation selects which mailbox every later EWS call on this service
                        // acts on.
                        service_o365.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, singleMailboxiteration.Key);
                        try
                        {
                            // Remove before Add keeps a single X-AnchorMailbox entry, since
                            // HttpHeaders is a dictionary and Add throws on an existing key. A
                            // failure here is ignored and impersonation still applies.
                            service_o365.HttpHeaders.Remove("X-AnchorMailbox");
                            service_o365.HttpHeaders.Add("X-AnchorMailbox", singleMailboxiteration.Key);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Cleared so a mailbox without impersonation rights is not read under the
                        // previous mailbox's identity; such a mailbox is skipped unless it is the
                        // signed-in account's own.
                        service_o365.ImpersonatedUserId = null;
                        if (!string.Equals(singleMailboxiteration.Key, MailSuite.Support.Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    // Bind sits outside the folder-level try, so a failure here reaches the
                    // outermost catch and ends processing of all remaining mailboxes.
                    Folder rootfolder = Folder.Bind(service_o365, WellKnownFolderName.SentItems);
                    List<Item> itemCollection = new List<Item>();
                    FindItemsResults<Item> findSentResults = null;
                    // The scan loop below resets offset and more for each folder, and clears
                    // itemCollection for each page.
                    int offset = 0;
                    int pageSize = 100;
                    bool more = true;
                    // Sent Items itself is always scanned; subfolders and custom folders are added
                    // according to the two settings.
                    Collection<Folder> folderscollect = new Collection<Folder>();
                    folderscollect.Add(rootfolder);
                    try
                    {

                        if (MailSuite.Support.Valuestore.IsSubfoldersIncluded == true)
                        {
                            // Int32.MaxValue asks for all folders in one response, and Deep
                            // traversal returns nested folders at every level.
                            FolderView subfoldersviews = new FolderView(Int32.MaxValue);
                            subfoldersviews.Traversal = FolderTraversal.Deep;
                            FindFoldersResults subfolders = service_o365.FindFolders(WellKnownFolderName.SentItems, subfoldersviews);
                            // Only folders of class IPF.Note, which hold mail items, are
                            // considered.
                            foreach (Folder folderlist in subfolders.Folders.AsEnumerable().Where(folder => folder.FolderClass == "IPF.Note").Select(y => y))
                            {
                                try
                                {
                                    // A folder is skipped when it is already collected (same
                                    // folder Id).
                                    if (folderscollect.Cast<Folder>().Where(f => f.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count() == 0)
                                    {
                                        folderscollect.Add(folderlist);
                                    }
                                    // Folders with children are expanded further through
                                    // GetSubFOlders, which receives the same collection by ref.
                                    if (folderlist.FindFolders(subfoldersviews).TotalCount > 0)
                                    {
                                        GetSubFOlders(folderlist, ref folderscollect);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // A failure on one folder is logged and the next folder is
                                    // tried.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - subfolder", ex.Message);
                                    continue;
                                }
                            }
                        }
                        if (MailSuite.Support.Valuestore.IsCustomfoldersIncluded)
                        {
                            var defaultfoldercollection1 = new List<string>();
                            // Custom folders are mail folders under the mailbox root whose
                            // lowercased display name is not in this list. Matching is by name
                            // only, so a custom folder named like a default one is left out.
                            defaultfoldercollection1.AddRange(new string[] { "inbox", "drafts", "sent items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });

                            FolderView folderview = new FolderView(Int32.MaxValue);
                            folderview.Traversal = FolderTraversal.Deep;
                            FindFoldersResults custom_folders = service_o365.FindFolders(WellKnownFolderName.MsgFolderRoot, folderview);
                            foreach (Folder folderlist in custom_folders.Folders.AsEnumerable().Where(folder => folder.FolderClass == "IPF.Note").Select(y => y))
                            {
                                try
                                {
                                    if (!defaultfoldercollection1.Contains(folderlist.DisplayName.ToLower()) && (folderscollect.Cast<Folder>().Where(f => f.Id.UniqueId == folderlist.Id.UniqueId).ToList().Count == 0))
                                    {
                                        folderscollect.Add(folderlist);
                                    }
                                    // In the custom-folder pass, nested folders are expanded only
                                    // when subfolders are also enabled.
                                    if (folderlist.FindFolders(folderview).TotalCount > 0 && MailSuite.Support.Valuestore.IsSubfoldersIncluded == true)
                                    {
                                        GetSubFOlders(folderlist, ref folderscollect);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox - subfolder", ex.Message);
                                    continue;
                                }
                            }
                        }
                        // Each collected folder is paged on its own; a failure in one folder is
                        // logged and the scan moves on to the next.
                        foreach (Folder fP in folderscollect)
                        {
                            more = true;
                            offset = 0;
                            try
                            {
                                while (more)
                                {
                                    // Each page asks for up to 100 items starting at offset. For
                                    // 250 matching items the offsets are 0, 100 and 200, and the
                                    // third response reports no more items, which ends the loop.
                                    ItemView viewSent = new ItemView(pageSize, offset)
                                    {
                                    };
                                    findSentResults = fP.FindItems(sentFilter, viewSent);
                                    // The list is reused across pages and cleared, so
                                    // StoreSendItemsRecords sees only the current page.
                                    itemCollection.Clear();
                                    itemCollection.AddRange(findSentResults.Items);
                                    if (itemCollection.Count > 0)
                                    {
                                        // StoreSendItemsRecords receives the mailbox address (the
                                        // dictionary key) and the signed-in id separately, along
                                        // with the folder being read.
                                        StoreSendItemsRecords(itemCollection, sentReceivedConversationTable, service_o365, singleMailboxiteration.Key, password, mailspath, oSQLiteConnection, oSqlConnection, oOleDbConnection, fP, id);
                                    }
                                    // The offset advances only while the server reports more
                                    // items, so an empty folder costs one request.
                                    if (!findSentResults.MoreAvailable)
                                    {
                                        more = false;
                                    }
                                    if (more)
                                    {
                                        offset = offset + pageSize;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxResponseTimeSentItems()", ex.Message);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors from folder discovery land here and skip the rest of this
                        // mailbox, including folders not yet scanned; the next mailbox still runs.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxResponseTimeSentItems()", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxResponseTimeSentItems() - whole", ex.Message);
            }


        }


    }

}
