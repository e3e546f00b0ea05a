using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        /// <summary>
        /// Writes one row with the number of items in one folder. Any failure is logged and
        /// swallowed, so the caller is never told about it.
        /// </summary>
        public void GetMailboxFoldersRecipientsCount(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                // reportTableName names the target table and must be the same name used in the CREATE
                // statement. It is an instance field, so calls on the same object must not
                // overlap.
                reportTableName = "tblMailFoldersRecipientsCount";
                string createTableQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createTableQuery = "create table tblMailFoldersRecipientsCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                // The CREATE text has to match this DBType. If DBType is none of the three, the
                // query stays empty and is passed on that way.
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Total Mail Count", Type.GetType("System.Int32"));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object currentDate = null;
                try
                {
                    // The time is written in invariant MM/dd/yyyy form so the conversion does not
                    // depend on the machine's culture. If the conversion throws, CurrentDate stays
                    // null and the row is still written with an empty date.
                    currentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                DataRow dr = this.reportTable.NewRow();
                dr["Mailbox Name"] = MailboxName;
                dr["Email Address"] = MailboxEmail;
                dr["Folder Path"] = FolderPath;
                dr["Folder Name"] = FolderName;
                dr["Total Mail Count"] = itemCollection.Count;
                dr["SessionIndex"] = sessionIndex;
                dr["CurrentDate"] = currentDate;
                this.reportTable.Rows.Add(dr);

                // Only the single row built just above is written. The table is passed along as
                // well, and its columns give the shape of the row.
                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailboxFoldersRecipientsCount", ex.Message);
            }
            finally
            {
                // reportTable is an instance field shared by every Get method, so it is cleared and set to
                // null after each call. The inner catch keeps the finally block from throwing when
                // reportTable is already null because the method failed before creating it.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Builds the read/unread counts (MA5) or importance counts (MA6) for one folder and writes
        /// them as a single row.
        /// </summary>
        public void GetMailboxReadUnreadImportanceCount(List<Item> itemCollection, ExchangeService Service, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                string createTableQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    if (Valuestore.ReportId == "MA5")
                    {
                        reportTableName = "tblMailVolumeReadUnreadCount";
                        createTableQuery = "create table tblMailVolumeReadUnreadCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Read Mail Count] integer, [Unread Mail Count] integer, [Total Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                    }
                    else
                    {
                        reportTableName = "tblMailVolumeImportanceCount";
                        createTableQuery = "create table tblMailVolumeImportanceCount([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [High Importance Count] integer, [Low Importance Count] integer, [Normal Importance Count] integer, [Total Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    if (Valuestore.ReportId == "MA5")
                    {
                        reportTableName = "tblMailVolumeReadUnreadCount";
                        createTableQuery = "create table tblMailVolumeReadUnreadCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Read Mail Count] int, [Unread Mail Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                    else
                    {
                        reportTableName = "tblMailVolumeImportanceCount";
                        createTableQuery = "create table tblMailVolumeImportanceCount([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [High Importance Count] int, [Low Importance Count] int, [Normal Importance Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    if (Valuestore.ReportId == "MA5")
                    {
                        reportTableName = "tblMailVolumeReadUnreadCount";
                        createTableQuery = "create table tblMailVolumeReadUnreadCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Read Mail Count] int, [Unread Mail Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                    else
                    {
                        reportTableName = "tblMailVolumeImportanceCount";
                        createTableQuery = "create table tblMailVolumeImportanceCount([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [High Importance Count] int, [Low Importance Count] int, [Normal Importance Count] int, [Total Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                    }
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();

                object currentDate = null;
                try
                {
                    var dtTimeNow = DateTime.Now;
                    currentDate = ConvertValueToDbtype(dtTimeNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                string FolderType = string.Empty;
                // Only folder paths containing "sent items", in any case, count as Outbound; every
                // other folder, including Drafts and custom ones, is reported as Inbound.
                if (FolderPath.ToLower().Contains("sent items"))
                {
                    FolderType = "Outbound";
                }
                else
                {
                    FolderType = "Inbound";
                }

                // The ReportId checks must line up with the table chosen above. Any ReportId other
                // than MA5 makes the importance table, but rows are written only for MA5 or MA6;
                // any other value creates the table and writes nothing.
                if (Valuestore.ReportId == "MA5")
                {
                    reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                    reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                    reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                    reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                    reportTable.Columns.Add("Type", Type.GetType("System.String"));
                    reportTable.Columns.Add("Read Mail Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("Unread Mail Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("Total Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("SessionIndex");
                    reportTable.Columns.Add("CurrentDate");

                    int ReadCount = 0;
                    int UnreadCount = 0;
                    foreach (Item item in itemCollection)
                    {
                        try
                        {
                            PropertySet propertySet = new PropertySet(EmailMessageSchema.IsRead);
                            // One server round trip per item just to read IsRead. If a bind fails,
                            // the catch skips that item, so Read plus Unread can be less than
                            // Total Count.
                            if (EmailMessage.Bind(Service, item.Id, propertySet).IsRead)
                            {
                                ReadCount += 1;
                            }
                            else
                            {
                                UnreadCount += 1;
                            }
                        }
                        catch { }
                    }

                    DataRow dr = this.reportTable.NewRow();
                    dr["Mailbox Name"] = MailboxName;
                    dr["Email Address"] = MailboxEmail;
                    dr["Folder Path"] = FolderPath;
                    dr["Folder Name"] = FolderName;
                    dr["Type"] = FolderType;
                    dr["Read Mail Count"] = ReadCount;
                    dr["Unread Mail Count"] = UnreadCount;
                    // Total Count is the full size of the list, so it keeps counting items that
                    // failed above.
                    dr["Total Count"] = itemCollection.Count;
                    dr["SessionIndex"] = sessionIndex;
                    dr["CurrentDate"] = currentDate;
                    this.reportTable.Rows.Add(dr);
                    WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                }
                else if (Valuestore.ReportId == "MA6")
                {
                    reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                    reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                    reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                    reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                    reportTable.Columns.Add("Type", Type.GetType("System.String"));
                    reportTable.Columns.Add("High Importance Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("Low Importance Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("Normal Importance Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("Total Count", Type.GetType("System.Int32"));
                    reportTable.Columns.Add("SessionIndex");
                    reportTable.Columns.Add("CurrentDate");

                    int HighCount = 0;
                    int LowCount = 0;
                    int NormalCount = 0;
                    foreach (Item item in itemCollection)
                    {
                        try
                        {
                            // Importance is compared through its enum name. Any value other than
                            // High or Low, including a read that fails and is caught, is counted
                            // as Normal.
                            if (item.Importance.ToString() == "High")
                            {
                                HighCount += 1;
                            }
                            else if (item.Importance.ToString() == "Low")
                            {
                                LowCount += 1;
                            }
                            else
                                NormalCount += 1;
                        }
                        catch { }
                    }

                    DataRow dr = reportTable.NewRow();
                    dr["Mailbox Name"] = MailboxName;
                    dr["Email Address"] = MailboxEmail;
                    dr["Folder Path"] = FolderPath;
                    dr["Folder Name"] = FolderName;
                    dr["Type"] = FolderType;
                    dr["High Importance Count"] = HighCount;
                    dr["Low Importance Count"] = LowCount;
                    dr["Normal Importance Count"] = NormalCount;
                    dr["Total Count"] = itemCollection.Count;
                    dr["SessionIndex"] = sessionIndex;
                    dr["CurrentDate"] = currentDate;
                    this.reportTable.Rows.Add(dr);
                    WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailboxReadUnreadImportanceCount", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Writes one row per distinct subject, holding the summed message sizes for that subject
        /// in this folder.
        /// </summary>
        public void GetMailSizeBySubject(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblMailSizebyMessageSubject";
                string createTableQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createTableQuery = "create table tblMailSizebyMessageSubject([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Subject] LONGTEXT, [Message Size (Bytes)] integer, [Message Size (KB)] double, [Message Size (MB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailSizebyMessageSubject([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Subject] nvarchar(max), [Message Size (Bytes)] int, [Message Size (KB)] float, [Message Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createTableQuery = "create table tblMailSizebyMessageSubject([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Subject] nvarchar, [Message Size (Bytes)] int, [Message Size (KB)] float, [Message Size (MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Type", Type.GetType("System.String"));
                reportTable.Columns.Add("Message Subject", Type.GetType("System.String"));
                reportTable.Columns.Add("Message Size (Bytes)", Type.GetType("System.Int32"));
                reportTable.Columns.Add("Message Size (KB)", Type.GetType("System.Double"));
                reportTable.Columns.Add("Message Size (MB)", Type.GetType("System.Double"));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                string FolderType = string.Empty;
                // The path is checked for "inbox" before "sent items", so a path containing both
                // is marked Inbound. Any other folder leaves FolderType empty, and the direction
                // is then decided per message below.
                if (FolderPath.ToLower().Contains("inbox"))
                {
                    FolderType = "Inbound";
                }
                else if (FolderPath.ToLower().Contains("sent items"))
                {
                    FolderType = "Outbound";
                }

                foreach (Item item in itemCollection)
                {
                    try
                    {
                        string MailSubject = item.Subject;
                        int MailSizeinBytes = item.Size;
                        // Size is an int in bytes, and it is turned into text and parsed back to
                        // get a double. Dividing by 1024 gives KB and by 1048576 (1024 * 1024)
                        // gives MB. Example: 2048 bytes gives 2 KB and about 0.00195 MB.
                        double MailSizeinKB = (double.Parse(item.Size.ToString()) / 1024);
                        double MailSizeinMB = (double.Parse(item.Size.ToString()) / 1048576);

                        DataRow matchedDr = null;
                        // Rows are grouped by exact, case-sensitive subject, so messages with the
                        // same subject add their sizes to one row. Messages with no subject share
                        // one row of their own.
                        matchedDr = reportTable.Rows.Cast<DataRow>().Where(r => string.Equals(r.Field<string>("Message Subject"), MailSubject)).FirstOrDefault();
                        if (matchedDr == null)
                        {
                            DataRow dr = this.reportTable.NewRow();
                            dr["Mailbox Name"] = MailboxName;
                            dr["Email Address"] = MailboxEmail;
                            dr["Folder Path"] = FolderPath;
                            dr["Folder Name"] = FolderName;
                            // This block runs only when the path contains neither "inbox" nor
                            // "sent items". Then direction is guessed from the item itself:
                            // Inbound if the mailbox name appears in the To or Cc display text,
                            // Outbound otherwise.
                            if (string.IsNullOrEmpty(FolderType))
                            {
                                string strTo = item.DisplayTo;
                                string strCc = item.DisplayCc;
                                string strFrom = MailboxName;
                                if ((strTo != null && strTo.Contains(strFrom)) || (strCc != null && strCc.Contains(strFrom)))
                                {
                                    dr["Type"] = "Inbound";
                                }
                                else
                                    dr["Type"] = "Outbound";
                            }
                            else
                                dr["Type"] = FolderType;
                            dr["Message Subject"] = item.Subject;
                            dr["Message Size (Bytes)"] = MailSizeinBytes;
                            dr["Message Size (KB)"] = Math.Round(MailSizeinKB, 3);
                            dr["Message Size (MB)"] = Math.Round(MailSizeinMB, 3);
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            this.reportTable.Rows.Add(dr);
                        }
                        else
                        {
                            int MSizebytes = (int)matchedDr["Message Size (Bytes)"];
                            // The byte total is kept as an int, so it wraps past about 2 GB for
                            // one subject. A wrapped value stays in the row and is written as it
                            // is.
                            int allotedMSizebytes = (MSizebytes + MailSizeinBytes);
                            matchedDr["Message Size (Bytes)"] = allotedMSizebytes;

                            double MSizeKB = (double)matchedDr["Message Size (KB)"];
                            // Each message's KB value is rounded to 3 places before it is added,
                            // so the total is a sum of rounded parts. Example: 1500 bytes is
                            // 1.46484375 KB, which adds 1.465; two such messages give 2.93 KB.
                            double allotedMSizeKB = (MSizeKB + Math.Round(MailSizeinKB, 3));
                            matchedDr["Message Size (KB)"] = allotedMSizeKB;

                            double MSizeMB = (double)matchedDr["Message Size (MB)"];
                            double allotedMSizeMB = (MSizeMB + Math.Round(MailSizeinMB, 3));
                            matchedDr["Message Size (MB)"] = allotedMSizeMB;

                            matchedDr.EndEdit();
                            // AcceptChanges marks every row in the table as Unchanged, not just
                            // the matched one. Nothing here checks RowState before the rows are
                            // written.
                            reportTable.AcceptChanges();
                        }
                    }
                    catch { }
                }

                // Rows are written only after every item has been added to them, so each subject
                // reaches the database once with its totals. Each row write has its own catch, so
                // one failed row does not stop the ones after it.
                foreach (DataRow dr in reportTable.Rows)
                {
                    try
                    {
                        WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailSizeBySubject - WritetoDatabase", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailSizeBySubject", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Writes one row per folder, holding the count of the items passed in.
        /// </summary>
        public void GetMailCountByAttachments(List<Item> itemCollection, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, List<string> KeywordsText)
        {
            try
            {
                reportTableName = "tblMailVolumebyAttachments";
                string createTableQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Total Attachment Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Total Attachment Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createTableQuery = "create table tblMailVolumebyAttachments([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Total Attachment Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Type", Type.GetType("System.String"));
                reportTable.Columns.Add("Total Attachment Count", Type.GetType("System.Int32"));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                string FolderType = string.Empty;
                if (FolderPath.ToLower().Contains("sent items"))
                {
                    FolderType = "Outbound";
                }
                else
                {
                    FolderType = "Inbound";
                }

                // get count by attachments
                DataRow dr = this.reportTable.NewRow();
                dr["Mailbox Name"] = MailboxName;
                dr["Email Address"] = MailboxEmail;
                dr["Folder Path"] = FolderPath;
                dr["Folder Name"] = FolderName;
                dr["Type"] = FolderType;
                // Total Attachment Count stores the number of items passed in, not a count of
                // attachments read here. KeywordsText is not used by this method.
                dr["Total Attachment Count"] = itemCollection.Count;
                dr["SessionIndex"] = sessionIndex;
                dr["CurrentDate"] = currentDate;
                this.reportTable.Rows.Add(dr);
                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailCountByAttachments", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Writes one row per subject, only for items that have attachments, holding the message
        /// count and the total size in KB.
        /// </summary>
        public void GetMailAttachmentsBySubject(List<Item> itemCollection, ExchangeService Service, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblMailAttachmentsbySubject";
                string createTableQuery = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    createTableQuery = "create table tblMailAttachmentsbySubject([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Subject] LONGTEXT, [Total Message Count] integer, [Total Message Size (KB)] double, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailAttachmentsbySubject([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Subject] nvarchar(max), [Total Message Count] int, [Total Message Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    createTableQuery = "create table tblMailAttachmentsbySubject([Mailbox Name] nvarchar, [Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Subject] nvarchar, [Total Message Count] int, [Total Message Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Email Address", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Path", Type.GetType("System.String"));
                reportTable.Columns.Add("Folder Name", Type.GetType("System.String"));
                reportTable.Columns.Add("Type", Type.GetType("System.String"));
                reportTable.Columns.Add("Message Subject", Type.GetType("System.String"));
                reportTable.Columns.Add("Total Message Count", Type.GetType("System.Int32"));
                reportTable.Columns.Add("Total Message Size (KB)", Type.GetType("System.Double"));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                object currentDate = null;
                try
                {
                    currentDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                string FolderType = string.Empty;
                if (FolderPath.ToLower().Contains("sent items"))
                {
                    FolderType = "Outbound";
                }
                else
                {
                    FolderType = "Inbound";
                }

                foreach (Item item in itemCollection)
                {
                    // Each item with attachments adds 1 to its subject's message count. Items
                    // without attachments are skipped completely, so they add neither count nor
                    // size.
                    int arrivedCount = 1;
                    double itemSize = (double.Parse(item.Size.ToString()) / 1024);

                    if (item.HasAttachments)
                    {
                        DataRow matchedDr = null;
                        // Unlike GetMailSizeBySubject, subjects are matched case-insensitively
                        // here, so "Invoice" and "INVOICE" share one row. Messages with no subject
                        // share one row of their own.
                        matchedDr = reportTable.Rows.Cast<DataRow>().Where(r => string.Equals(r.Field<string>("Message Subject")?.ToLower(), item.Subject?.ToLower())).FirstOrDefault();
                        if (matchedDr == null)
                        {
                            DataRow dr = this.reportTable.NewRow();
                            dr["Mailbox Name"] = MailboxName;
                            dr["Email Address"] = MailboxEmail;
                            dr["Folder Path"] = FolderPath;
                            dr["Folder Name"] = FolderName;
                            // FolderType is always set to Inbound or Outbound above, so this
                            // recipient-based branch never runs in this method.
                            if (string.IsNullOrEmpty(FolderType))
                            {
                                string strTo = item.DisplayTo;
                                string strCc = item.DisplayCc;
                                string strFrom = MailboxName;
                                if ((strTo != null && strTo.Contains(strFrom)) || (strCc != null && strCc.Contains(strFrom)))
                                {
                                    dr["Type"] = "Inbound";
                                }
                                else
                                    dr["Type"] = "Outbound";
                            }
                            else
                                dr["Type"] = FolderType;
                            dr["Message Subject"] = item.Subject;
                            dr["Total Message Count"] = arrivedCount;
                            dr["Total Message Size (KB)"] = Math.Round(itemSize, 3);
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currentDate;
                            this.reportTable.Rows.Add(dr);
                        }
                        else
                        {
                            int MArrivedCount = (int)matchedDr["Total Message Count"];
                            int allotedMArrivedCount = (MArrivedCount + 1);
                            matchedDr["Total Message Count"] = allotedMArrivedCount;

                            double MAttachmentSize = (double)matchedDr["Total Message Size (KB)"];
                            double allotedMsgSize = (MAttachmentSize + Math.Round(itemSize, 3));
                            matchedDr["Total Message Size (KB)"] = allotedMsgSize;

                            matchedDr.EndEdit();
                            reportTable.AcceptChanges();
                        }
                    }
                }

                foreach (DataRow dr in reportTable.Rows)
                {
                    try
                    {
                        WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailAttachmentsBySubject - WritetoDatabase", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("AnalyticsDataCollection", "GetMailAttachmentsBySubject", ex.Message);
            }
            finally
            {
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
