/*
 * Turns lists of Exchange items from one mailbox folder into report rows and writes them to the
 * database type chosen in Valuestore.DBType (Access, SQL Server or SQLite). Each method first
 * makes sure its target table exists through CheckAndCreateDatabaseTables. It then rebuilds the
 * shared reportTable field with matching columns and hands each finished row to WritetoDatabase as
 * soon as it is filled. MailsOnNonWorkingHoursTable keeps only mails whose date and time of day
 * fall inside the configured non-working-hours settings, and fetches their recipients from the
 * server. GetInboundandOutboundVolume records one Inbound or Outbound row per item. Both methods
 * overwrite the shared reportTableName, reportTable and sessionIndex-tagged rows, so they work on
 * one folder at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Records the mails that fall on configured dates and inside configured time-of-day
        /// ranges, and reports through nonWorkingHoursEmpty and Valuestore.LoadPanelEmpty whether
        /// any row was produced. Service is used only to bind each matched EmailMessage again, to
        /// read its sender, subject and recipients.
        /// </summary>
        public void MailsOnNonWorkingHoursTable(List<Microsoft.Exchange.WebServices.Data.Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName,
         SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, ExchangeService Service)
        {
            // Both empty flags are reset to false at the start, so a failure that stops the method
            // early leaves them false rather than keeping a result from an earlier call.
            Valuestore.LoadPanelEmpty = false;
            string methodname = "MailsOnNonWorkingHoursTable";
            nonWorkingHoursEmpty = false;
            try
            {
                // reportTableName is a shared field, and it is passed to
                // CheckAndCreateDatabaseTables below. It stays set to this table until another
                // method replaces it.
                reportTableName = "TblMailsOnNonWorkingHours";

                string createQuery = string.Empty;

                // Only the column types differ between the three dialects: LONGTEXT for Access,
                // nvarchar(max) for SQL Server and plain nvarchar for SQLite. For any other DBType
                // value the query stays an empty string.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createQuery = "Create table TblMailsOnNonWorkingHours([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT," +
                        "[SessionIndex] integer, [Sent Time] datetime, [Received Time] DateTime," +
                        "[Modified Time] DateTime, [Created Time] DateTime," +
                        "[From] LONGTEXT,[To] LONGTEXT,[Cc] LONGTEXT,[Bcc] LONGTEXT,[Subject] LONGTEXT,[Attachments] LONGTEXT)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createQuery = "Create table TblMailsOnNonWorkingHours([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max)," +
                        "[SessionIndex] int, [Sent Time] datetime, [Received Time] DateTime," +
                        "[Modified Time] DateTime, [Created Time] DateTime,[From] nvarchar(max),[To] nvarchar(max),[Cc] nvarchar(max),[Bcc] nvarchar(max),[Subject] nvarchar(max),[Attachments] nvarchar(max))";

                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createQuery = "Create table TblMailsOnNonWorkingHours([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar," +
                        "[SessionIndex] int, [Sent Time] datetime, [Received Time] DateTime," +
                        "[Modified Time] DateTime, [Created Time] DateTime,[From] nvarchar,[To] nvarchar,[Cc] nvarchar,[Bcc] nvarchar,[Subject] nvarchar,[Attachments] nvarchar)";
                }
                // Runs before any row is written, so WritetoDatabase always has a table to insert
                // into.
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createQuery, reportTableName, Valuestore.DBType);
                //Adding columns to datatable

                reportTable = new DataTable();
                // The in-memory columns carry the same names as the database table, but
                // SessionIndex is added last here while it sits fifth in the create query.
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                // The four time columns and SessionIndex have no declared type, so they hold
                // whatever object ConvertValueToDbtype or sessionIndex supplies.
                reportTable.Columns.Add("Sent Time");
                reportTable.Columns.Add("Received Time");
                reportTable.Columns.Add("Created Time");
                reportTable.Columns.Add("Modified Time");
                reportTable.Columns.Add("From", typeof(string));
                reportTable.Columns.Add("To", typeof(string));
                reportTable.Columns.Add("Cc", typeof(string));
                reportTable.Columns.Add("Bcc", typeof(string));
                reportTable.Columns.Add("Subject", typeof(string));
                reportTable.Columns.Add("Attachments", typeof(string));
                reportTable.Columns.Add("SessionIndex");

                DataRow dr;
                // Running count of rows added before each per-item clear. Together with the rows
                // left in the table at the end, it gives the total number of matches.
                int writtenRowCount = 0;

                try
                {
                    // The converted value is not stored. A failure here is only logged, and the
                    // loop below still runs.
                    ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
                }

                // Each item is handled independently, and a failure on one item is logged by the
                // catch at the end of this loop.
                foreach (Microsoft.Exchange.WebServices.Data.Item mailsList in itemCollection)
                {

                    try
                    {

                        {

                            // The rows of the previous item are counted before they are cleared.
                            // This keeps reportTable down to the current item's rows while
                            // writtenRowCount still sums every match. For example, with matches of
                            // 1, 0 and 2 rows, the end check sees 1 + 0 in writtenRowCount plus 2
                            // left in the table.
                            writtenRowCount += reportTable.Rows.Count;
                            reportTable.Rows.Clear();
                            // A single DataRow is created per item and filled in place whenever a
                            // date or range matches.
                            dr = reportTable.NewRow();
                            DateTime dfDateTime;

                            // The recipient builders are created once per item, so addresses
                            // appended for one match stay in them for the rest of that item.
                            StringBuilder toRecipient = new StringBuilder();
                            StringBuilder CcRecipent = new StringBuilder();
                            StringBuilder BccRecipent = new StringBuilder();

                            {
                                // The time that gets tested is chosen by the shared folder
                                // setting, not by this call's FolderPath. When that setting
                                // contains "inbox", DateTimeReceived is used. Otherwise
                                // DateTimeSent is used.
                                if (Valuestore.lstAnalyticsMailboxFolder.Contains("inbox"))
                                {
                                    // Received time for the inbox folder
                                    dfDateTime = mailsList.DateTimeReceived;

                                }
                                else
                                {
                                    // Sent time for the other folders
                                    dfDateTime = mailsList.DateTimeSent;
                                }
                            }

                            // With configured dates, a mail must first fall on one of those
                            // calendar days. Without them, only the time ranges in the else branch
                            // below apply.
                            if (Valuestore.DateListMailsOnNonWorkingHours.Count != 0)
                            {
                                foreach (DateTime dts in Valuestore.DateListMailsOnNonWorkingHours)
                                {
                                    try
                                    {

                                        // Only the calendar day is compared, so a mail at any hour
                                        // on a listed date passes this step.
                                        if (dts.Date == dfDateTime.Date)
                                        {
                                            // If no time ranges are configured, the else branch
                                            // records every mail on a matching date, whatever its
                                            // time of day.
                                            if (Valuestore.ListofMailsOnNonWorkingHourscollection.Count != 0)
                                            {
                                                foreach (string item3 in Valuestore.ListofMailsOnNonWorkingHourscollection)
                                                {
                                                    // Each range string holds a start and an end
                                                    // separated by the literal " To ", for example
                                                    // "18:00 To 23:59". A string without that separator
                                                    // has no second element, so reading index 1 throws,
                                                    // and the exception is logged by the per-date catch.
                                                    string[] timeSplit = item3.Split(new[] { " To " }, StringSplitOptions.None);
                                                    string fromDate = timeSplit[0];
                                                    string toDate = timeSplit[1];
                                                    // Convert.ToDateTime parses with the current
                                                    // culture, and only the TimeOfDay part of each
                                                    // result is used afterwards.
                                                    DateTime dt1 = Convert.ToDateTime(fromDate);
                                                    DateTime dt2 = Convert.ToDateTime(toDate);
                                                    // Both bounds are inclusive. With "18:00 To 23:59",
                                                    // a mail at 20:15 passes and one at 17:59 does not.
                                                    // A range whose start is later than its end, such as
                                                    // "22:00 To 06:00", never matches, because no time
                                                    // is both at or after 22:00 and at or before 06:00.
                                                    if (dfDateTime.TimeOfDay >= dt1.TimeOfDay && dfDateTime.TimeOfDay <= dt2.TimeOfDay)
                                                    {
                                                        dr["Mailbox Name"] = MailboxName;
                                                        dr["Email Address"] = MailboxEmail;
                                                        dr["Folder Path"] = FolderPath;
                                                        dr["Folder Name"] = FolderName;
                                                        // Each time is formatted as "MM/dd/yyyy HH:mm:ss"
                                                        // with the invariant culture and then converted by
                                                        // ConvertValueToDbtype, so the text layout does not
                                                        // depend on the machine's regional settings.
                                                        dr["Sent Time"] = ConvertValueToDbtype(mailsList.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                        dr["Received Time"] = ConvertValueToDbtype(mailsList.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                        dr["Modified Time"] = ConvertValueToDbtype(mailsList.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                        dr["Created Time"] = ConvertValueToDbtype(mailsList.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                        // sessionIndex is a shared field that tags every row
                                                        // written in this run.
                                                        dr["SessionIndex"] = sessionIndex;
                                                        // Attachment presence is stored as the text "Yes" or
                                                        // "No", not as a boolean.
                                                        if (mailsList.HasAttachments)
                                                        {
                                                            dr["Attachments"] = "Yes";
                                                        }
                                                        else
                                                        {
                                                            dr["Attachments"] = "No";
                                                        }
                                                        // Only EmailMessage items get From, Subject and
                                                        // recipient values. Other item types leave those
                                                        // columns unset. Bind makes a separate server
                                                        // request for each matched message to load these
                                                        // properties.
                                                        if (mailsList is EmailMessage)
                                                        {
                                                            EmailMessage myemailmessage = EmailMessage.Bind(Service, mailsList.Id);
                                                            EmailAddressCollection emailAddresscollection3 = myemailmessage.CcRecipients;
                                                            // The cell is cleared first and filled only after
                                                            // all three recipient lists have been read.
                                                            dr["Cc"] = null;

                                                            foreach (EmailAddress emailAddress in emailAddresscollection3)
                                                            {
                                                                // Each address is followed by a comma, and the
                                                                // trailing comma is trimmed when the cell is
                                                                // assigned below.
                                                                CcRecipent.Append(emailAddress.Address).Append(",");
                                                            }

                                                            EmailAddressCollection emailAddresscollection4 = myemailmessage.BccRecipients;
                                                            dr["Bcc"] = null;

                                                            foreach (EmailAddress emailAddress in emailAddresscollection4)
                                                            {
                                                                BccRecipent.Append(emailAddress.Address).Append(",");
                                                            }

                                                            EmailAddressCollection emailAddresscollection2 = myemailmessage.ToRecipients;
                                                            dr["To"] = null;

                                                            foreach (EmailAddress emailAddress in emailAddresscollection2)
                                                            {
                                                                toRecipient.Append(emailAddress.Address).Append(",");
                                                            }

                                                            // From.Address is read from the bound message, not
                                                            // from the item in the list.
                                                            dr["From"] = myemailmessage.From.Address;

                                                            dr["Subject"] = myemailmessage.Subject;
                                                            // TrimEnd removes only the trailing commas. An empty
                                                            // collection gives an empty string, not null.
                                                            dr["Bcc"] = BccRecipent.ToString().TrimEnd(',');
                                                            dr["Cc"] = CcRecipent.ToString().TrimEnd(',');
                                                            dr["To"] = toRecipient.ToString().TrimEnd(',');
                                                        }

                                                        // The row is added to reportTable so that it counts
                                                        // toward the empty check, and it is written to the
                                                        // database at once rather than in a batch at the
                                                        // end.
                                                        reportTable.Rows.Add(dr);
                                                        WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // This branch is reached when dates are configured
                                                // but no time ranges are, so any mail on a matching
                                                // date is recorded.
                                                dr["Mailbox Name"] = MailboxName;
                                                dr["Email Address"] = MailboxEmail;
                                                dr["Folder Path"] = FolderPath;
                                                dr["Folder Name"] = FolderName;
                                                dr["Sent Time"] = ConvertValueToDbtype(mailsList.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Received Time"] = ConvertValueToDbtype(mailsList.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Modified Time"] = ConvertValueToDbtype(mailsList.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Created Time"] = ConvertValueToDbtype(mailsList.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["SessionIndex"] = sessionIndex;
                                                if (mailsList.HasAttachments)
                                                {
                                                    dr["Attachments"] = "Yes";
                                                }
                                                else
                                                {
                                                    dr["Attachments"] = "No";
                                                }
                                                // Same recipient and sender lookup as in the
                                                // time-range branch above, including the extra Bind
                                                // request per message.
                                                if (mailsList is EmailMessage)
                                                {
                                                    EmailMessage myemailmessage = EmailMessage.Bind(Service, mailsList.Id);
                                                    EmailAddressCollection emailAddresscollection3 = myemailmessage.CcRecipients;
                                                    dr["Cc"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection3)
                                                    {
                                                        CcRecipent.Append(emailAddress.Address).Append(",");
                                                    }

                                                    EmailAddressCollection emailAddresscollection4 = myemailmessage.BccRecipients;
                                                    dr["Bcc"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection4)
                                                    {
                                                        BccRecipent.Append(emailAddress.Address).Append(",");
                                                    }

                                                    EmailAddressCollection emailAddresscollection2 = myemailmessage.ToRecipients;
                                                    dr["To"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection2)
                                                    {
                                                        toRecipient.Append(emailAddress.Address).Append(",");

                                                    }

                                                    dr["From"] = myemailmessage.From.Address;

                                                    dr["Subject"] = myemailmessage.Subject;
                                                    dr["Bcc"] = BccRecipent.ToString().TrimEnd(',');
                                                    dr["Cc"] = CcRecipent.ToString().TrimEnd(',');
                                                    dr["To"] = toRecipient.ToString().TrimEnd(',');

                                                }
                                                // As above, the row is kept in reportTable for the
                                                // count and written immediately.
                                                reportTable.Rows.Add(dr);
                                                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                                            }
                                        }
                                    }
                                    catch (Exception dde)
                                    {
                                        // This catch wraps one date, so an error from a bad range
                                        // string or a failed Bind skips the remaining ranges for
                                        // that date, and the loop moves on to the next date.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, dde.Message);
                                    }
                                }
                            }

                            else
                            {
                                // With no dates configured, only the time ranges decide. If both
                                // lists are empty, no row is produced for any item and the method
                                // ends with the empty flags set to true.
                                if (Valuestore.ListofMailsOnNonWorkingHourscollection.Count != 0)
                                {
                                    foreach (string item3 in Valuestore.ListofMailsOnNonWorkingHourscollection)
                                    {
                                        // Here each range has its own try, so a malformed range is
                                        // logged and the next range is still tested.
                                        try
                                        {
                                            string[] timeSplit = item3.Split(new[] { " To " }, StringSplitOptions.None);
                                            string fromDate = timeSplit[0];
                                            string toDate = timeSplit[1];
                                            DateTime dt1 = Convert.ToDateTime(fromDate);
                                            DateTime dt2 = Convert.ToDateTime(toDate);
                                            // The same inclusive, non-wrapping time-of-day test as
                                            // in the dated branch.
                                            if (dfDateTime.TimeOfDay >= dt1.TimeOfDay && dfDateTime.TimeOfDay <= dt2.TimeOfDay)
                                            {
                                                dr["Mailbox Name"] = MailboxName;
                                                dr["Email Address"] = MailboxEmail;
                                                dr["Folder Path"] = FolderPath;
                                                dr["Folder Name"] = FolderName;
                                                dr["Sent Time"] = ConvertValueToDbtype(mailsList.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Received Time"] = ConvertValueToDbtype(mailsList.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Modified Time"] = ConvertValueToDbtype(mailsList.LastModifiedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["Created Time"] = ConvertValueToDbtype(mailsList.DateTimeCreated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                                dr["SessionIndex"] = sessionIndex;
                                                if (mailsList.HasAttachments)
                                                {
                                                    dr["Attachments"] = "Yes";
                                                }
                                                else
                                                {
                                                    dr["Attachments"] = "No";
                                                }
                                                // Recipient, sender and subject are filled the same
                                                // way as in the other two branches.
                                                if (mailsList is EmailMessage)
                                                {
                                                    EmailMessage myemailmessage = EmailMessage.Bind(Service, mailsList.Id);
                                                    EmailAddressCollection emailAddresscollection3 = myemailmessage.CcRecipients;
                                                    dr["Cc"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection3)
                                                    {
                                                        CcRecipent.Append(emailAddress.Address).Append(",");
                                                    }

                                                    EmailAddressCollection emailAddresscollection4 = myemailmessage.BccRecipients;
                                                    dr["Bcc"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection4)
                                                    {
                                                        BccRecipent.Append(emailAddress.Address).Append(",");
                                                    }

                                                    EmailAddressCollection emailAddresscollection2 = myemailmessage.ToRecipients;
                                                    dr["To"] = null;

                                                    foreach (EmailAddress emailAddress in emailAddresscollection2)
                                                    {
                                                        toRecipient.Append(emailAddress.Address).Append(",");

                                                    }

                                                    dr["From"] = myemailmessage.From.Address;

                                                    dr["Subject"] = myemailmessage.Subject;
                                                    dr["Bcc"] = BccRecipent.ToString().TrimEnd(',');
                                                    dr["Cc"] = CcRecipent.ToString().TrimEnd(',');
                                                    dr["To"] = toRecipient.ToString().TrimEnd(',');

                                                }
                                                // The row is added to reportTable for the final
                                                // count and written to the database right away.
                                                reportTable.Rows.Add(dr);
                                                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logs a failure for this one range only. The loop
                                            // then goes on with the next range string.
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches a failure anywhere in one item's processing, so the next item is
                        // still processed.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
                    }
                }
                // No rows added for any item sets both nonWorkingHoursEmpty and Valuestore.LoadPanelEmpty to true.
                if (writtenRowCount + reportTable.Rows.Count == 0)
                {
                    // Both flags become true only when no row was added for any item. Callers can
                    // read either nonWorkingHoursEmpty or Valuestore.LoadPanelEmpty.
                    nonWorkingHoursEmpty = true;
                    Valuestore.LoadPanelEmpty = nonWorkingHoursEmpty;
                }
            }
            catch (Exception ex)
            {
                // A failure outside the item loop, for example in table creation, is logged here,
                // and both empty flags keep the false value set at the start.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
            }
        }

        /// <summary>
        /// Writes one row per item into tblInboundOutboundVolume, classed as Inbound or Outbound.
        /// Each row is stamped with the same collection time and the shared sessionIndex. Unlike
        /// the method above, it needs no ExchangeService, because it reads only properties already
        /// present on the items.
        /// </summary>
        public void GetInboundandOutboundVolume(List<Microsoft.Exchange.WebServices.Data.Item> itemCollection, string MailboxName, string MailboxEmail,
           string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            string methodname = "GetInboundandOutboundVolume";
            try
            {
                // This overwrites the shared table name left by any earlier report method.
                reportTableName = "tblInboundOutboundVolume";

                string createQuery = string.Empty;

                // As in the method above, only the column types differ between the three dialects,
                // and an unrecognised DBType leaves the query empty.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createQuery = "create table tblInboundOutboundVolume([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Received Date] DateTime, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createQuery = "create table tblInboundOutboundVolume([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Received Date] Datetime, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createQuery = "create table tblInboundOutboundVolume([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Received Date] Datetime, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createQuery, reportTableName, Valuestore.DBType);
                // Adding columns to datatable
                reportTable = new DataTable();
                // The DataTable columns follow the same order as the create query: text columns
                // first, then Received Date, SessionIndex and CurrentDate.
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));
                reportTable.Columns.Add("Received Date");
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow dr;
                // CurrentDate is computed once, so every row from this call carries the same
                // timestamp. If the conversion throws, it stays null and the rows are still
                // written.
                object CurrentDate = null;
                try
                {
                    CurrentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
                }
                string type = string.Empty;
                // The folder path decides the type for all items when it contains "inbox" or "sent
                // items", ignoring case. "inbox" is tested first, so a path containing both words
                // is treated as Inbound.
                if (FolderPath.ToLower().Contains("inbox"))
                {
                    type = "Inbound";
                }
                else if (FolderPath.ToLower().Contains("sent items"))
                {
                    type = "Outbound";
                }
                // Unlike the method above, this loop has no per-item try and never clears the
                // table. An exception on one item ends the loop, leaving the earlier rows already
                // written and skipping the later ones.
                foreach (Microsoft.Exchange.WebServices.Data.Item mailsList in itemCollection)
                {
                    dr = reportTable.NewRow();

                    dr["Mailbox Name"] = MailboxName;
                    dr["Email Address"] = MailboxEmail;
                    dr["Folder Path"] = FolderPath;
                    dr["Folder Name"] = FolderName;
                    // For folders that are neither inbox nor sent items, each item is classed by
                    // its display recipients.
                    if (string.IsNullOrEmpty(type))
                    {
                        // The check is a case-sensitive substring match of MailboxName in
                        // DisplayTo or DisplayCc. For example, if MailboxName is "Support" and
                        // DisplayTo is "Sales; Support", the item is Inbound. An item whose two
                        // fields are both null, or that does not name the mailbox, is Outbound.
                        if (mailsList.DisplayTo != null && mailsList.DisplayTo.Contains(MailboxName) || (mailsList.DisplayCc != null && mailsList.DisplayCc.Contains(MailboxName)))
                        {
                            dr["Type"] = "Inbound";
                        }
                        else
                        {
                            dr["Type"] = "Outbound";
                        }
                    }
                    else
                    {
                        dr["Type"] = type;
                    }
                    // DateTimeReceived is stored for every item, including Outbound ones, with the
                    // same fixed-format conversion used elsewhere in this file.
                    dr["Received Date"] = ConvertValueToDbtype(mailsList.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dr["SessionIndex"] = sessionIndex;
                    dr["CurrentDate"] = CurrentDate;



                    // Rows accumulate in reportTable for the whole call, and each one is also
                    // written to the database straight away.
                    reportTable.Rows.Add(dr);
                    WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

                }


            }
            catch (Exception ex)
            {
                // Logs a failure from table creation or from any item. Rows written before the
                // failure stay in the database.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, ex.Message);
            }
        }
    }
}
