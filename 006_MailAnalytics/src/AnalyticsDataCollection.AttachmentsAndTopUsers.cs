/*
 * Builds three report tables for a mail analytics run and writes their rows to whichever database
 * Valuestore.DBType selects, passing connections for Access (OleDb), SQL Server and SQLite along
 * on every call. Each method first builds a CREATE TABLE statement in that backend's dialect and
 * hands it, with the table name, to CheckAndCreateDatabaseTables. It then fills the shared
 * reportTable field with rows and passes rows to WritetoDatabase. The two attachment reports take
 * a list of Exchange items from one folder and rebind each item to read its attachments. The
 * top-users report runs Get-MailboxStatistics through a PowerShell runspace for each mailbox
 * object it receives. Every row is stamped with the sessionIndex field and with one timestamp
 * taken when the method starts.
 */
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Collections.ObjectModel;
using Pelvera.Office.Application.Telemetry;
using System.Windows.Interop;
using System.Windows;
using System.IO;
using System.Data.Common;
using System.Globalization;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        #region Mail Attachment Report Information

        /// <summary>
        /// Writes one row per attachment of the given folder items into
        /// tblMailAttachmentsbyFileName. Rows are collected in reportTable during the item loop and
        /// reach the database only after all items are processed, through one WritetoDatabase call
        /// per row. Failures on a single item or attachment are swallowed so the loop moves on. A
        /// failure outside those guards is logged under this method's name.
        /// </summary>
        public void GetMailAttachmentsByFileName(List<Item> itemCollection, ExchangeService Service, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, global::System.Data.SqlClient.SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblMailAttachmentsbyFileName";

                string createTableQuery = string.Empty;

                // The three backends need different DDL: Access uses LONGTEXT and double, SQL
                // Server nvarchar(max) and float, and SQLite plain nvarchar. If DBType matches
                // none of them, createTableQuery is still passed on as an empty string.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                { createTableQuery = "create table tblMailAttachmentsbyFileName([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Subject] LONGTEXT, [Attachment File Name] LONGTEXT, [Total Attachment Count] integer, [Total Attachment Size (KB)] double, [SessionIndex] integer, [CurrentDate] datetime)"; }

                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailAttachmentsbyFileName([Mailbox Name] nvarchar(max), " +
                     "[Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Subject] nvarchar(max), " +
                     "[Attachment File Name] nvarchar(max), [Total Attachment Count] int, [Total Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                    createTableQuery = "create table tblMailAttachmentsbyFileName([Mailbox Name] nvarchar, " +
                    "[Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Subject] nvarchar, " +
                    "[Attachment File Name] nvarchar, [Total Attachment Count] int, [Total Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                // The in-memory columns use the same names as the CREATE TABLE statement above.
                // SessionIndex and CurrentDate are added without a type, so they get the
                // DataColumn default of string.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));
                reportTable.Columns.Add("Message Subject", typeof(string));
                reportTable.Columns.Add("Attachment File Name", typeof(string));
                reportTable.Columns.Add("Total Attachment Count", typeof(Int32));
                reportTable.Columns.Add("Total Attachment Size (KB)", typeof(double));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow dr;
                object currTime = null;
                // The timestamp is formatted with the invariant culture and a fixed month-first
                // pattern, so ConvertValueToDbtype receives the same text whatever the machine's
                // regional settings are. It is taken once, so all rows of one run share the same
                // CurrentDate.
                string currentDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                try
                {
                    // If the conversion throws, currTime stays null and the rows are still built
                    // with that value.
                    currTime = ConvertValueToDbtype(currentDate, "System.DateTime");
                }
                catch
                {

                }

                string typevalue = string.Empty;
                // Direction comes from the folder path alone, matched in any letter case. A path
                // such as "Top/Sent Items/Archive" gives Outbound, and every other folder gives
                // Inbound.
                if (FolderPath.ToLower().Contains("sent items"))
                { typevalue = "Outbound"; }
                else
                { typevalue = "Inbound"; }


                foreach (var item in itemCollection)
                {
                    // This per-item guard drops any exception from binding or reading one item
                    // silently, and the loop continues with the next item.
                    try
                    {
                        string attfn = string.Empty;
                        double fileattSize = 0;
                        int attCount = 1;

                        if (item.HasAttachments)
                        {
                            // The attachment collection is fetched by rebinding the item with a
                            // property set limited to ItemSchema.Attachments. That costs one
                            // Exchange call for every item that reports attachments.
                            var message = EmailMessage.Bind(Service, item.Id, new PropertySet(ItemSchema.Attachments));

                            if (message.Attachments.Count > 0)
                            {
                                foreach (var atts in message.Attachments)
                                {

                                    double attsize = 0;
                                    // Errors reading an attachment's name or size are ignored, so
                                    // one unreadable attachment does not stop the rest of the
                                    // message.
                                    try
                                    {
                                        // Size is in bytes, and dividing by 1024 gives KB, so
                                        // 52,736 bytes become 51.5 KB. Any attachment that is not
                                        // a FileAttachment, such as an attached mail item, takes
                                        // the ItemAttachment branch.
                                        if (atts is FileAttachment)
                                        {
                                            FileAttachment fileAttachment = atts as FileAttachment;
                                            attsize = double.Parse(fileAttachment.Size.ToString()) / 1024;
                                            string castxtn = Path.GetExtension(fileAttachment.Name).TrimStart(new char[] { '.' });

                                            attfn = fileAttachment.Name;
                                            fileattSize = attsize;
                                        }
                                        else
                                        {
                                            ItemAttachment itemAttachment = atts as ItemAttachment;
                                            attsize = double.Parse(itemAttachment.Size.ToString()) / 1024;
                                            string castxtn = Path.GetExtension(itemAttachment.Name).TrimStart(new char[] { '.' });

                                            attfn = itemAttachment.Name;
                                            fileattSize = attsize;
                                        }

                                    }
                                    catch (Exception)
                                    {

                                    }

                                    DataRow nRow = null;

                                    var result = from r in reportTable.Rows.Cast<DataRow>()
                                                 where r["Attachment File Name"].ToString() == attfn
                                                 select r;

                                    try
                                    {
                                        if (result != null)
                                        {
                                            // The row takes the mailbox and folder fields from the
                                            // parameters, the subject from the outer item, and the
                                            // attachment name and KB size from the inner loop.
                                            dr = reportTable.NewRow();
                                            dr["Mailbox Name"] = MailboxName;
                                            dr["Email Address"] = MailboxEmail;
                                            dr["Folder Path"] = FolderPath;
                                            dr["Folder Name"] = FolderName;

                                            if (string.IsNullOrEmpty(typevalue))
                                            {
                                                if ((item.DisplayTo != null && item.DisplayTo.Contains(MailboxName)) ||
                                                (item.DisplayCc != null && item.DisplayCc.Contains(MailboxName)))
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
                                                dr["Type"] = typevalue;
                                            }
                                            dr["Message Subject"] = item.Subject;
                                            dr["Attachment File Name"] = attfn;
                                            dr["Total Attachment Count"] = attCount;
                                            // Sizes are rounded to three decimals, so 51.49999 KB
                                            // is stored as 51.5.
                                            dr["Total Attachment Size (KB)"] = Math.Round((double)fileattSize, 3);
                                            dr["SessionIndex"] = sessionIndex;
                                            dr["CurrentDate"] = currTime;
                                            // Adding the row to reportTable only queues it;
                                            // nothing reaches the database until the loop that
                                            // follows the item loop.
                                            reportTable.Rows.Add(dr);
                                        }
                                        else
                                        {
                                            int i = (int)nRow["Total Attachment Count"];
                                            nRow["Total Attachment Count"] = i + 1;
                                            double j = (double)nRow["Total Attachment Size (KB)"];
                                            nRow["Total Attachment Size (KB)"] = j + Math.Round((double)fileattSize, 3);
                                            nRow.EndEdit();
                                            reportTable.AcceptChanges();
                                        }
                                    }
                                    catch
                                    {

                                    }

                                }

                            }
                        }
                    }
                    catch
                    {

                    }
                }

                // Rows are written one at a time, with the whole table passed along. A failing row
                // is logged with its exception message, and the remaining rows are still
                // attempted.
                foreach (DataRow nRow in reportTable.Rows)
                {
                    try
                    {
                        WritetoDatabase(nRow, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                    }
                    catch (Exception SQLExcp)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailAttachmentsByFileName - WritetoDatabase", SQLExcp.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-item and per-row guards ends the report and is
                // logged with only its message. Examples are a failure in
                // CheckAndCreateDatabaseTables or a null FolderPath.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailAttachmentsByFileName", ex.Message);
            }
            finally
            {
                try
                {
                    // reportTable is a shared field, so it is cleared and released whether or not
                    // collection succeeded. The try guards the case where reportTable was never created.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes one row per attachment into tblMailAttachmentsbyKeywords, adding the message
        /// size, the attachment's extension and a category for that extension. Unlike the file-name
        /// report, each row is written to the database as soon as it is built. There is also no
        /// per-item guard here: an exception on any item, such as a failed Bind or a failed write,
        /// ends the loop for all remaining items and is logged once.
        /// </summary>
        public void GetMailAttachmentsByKeywords(List<Item> itemCollection, ExchangeService Service, string MailboxName, string MailboxEmail, string FolderPath, string FolderName, global::System.Data.SqlClient.SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblMailAttachmentsbyKeywords";

                string createTableQuery = string.Empty;

                // The per-backend DDL split follows the file-name report. Here the two size
                // columns are double in Access and float in SQL Server and SQLite.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                { createTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Folder Path] LONGTEXT, [Folder Name] LONGTEXT, [Type] LONGTEXT, [Message Subject] LONGTEXT, [Message Size (KB)] double, [Attachment File Name] LONGTEXT, [Attachment File Extension] LONGTEXT, [Extension Type] LONGTEXT, [Attachment Size (KB)] double, [SessionIndex] integer, [CurrentDate] datetime)"; }

                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] nvarchar(max), " +
                     "[Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Type] nvarchar(max), [Message Subject] nvarchar(max), [Message Size (KB)] float, [Attachment File Name] nvarchar(max), [Attachment File Extension] nvarchar(max), [Extension Type] nvarchar(max), [Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                    createTableQuery = "create table tblMailAttachmentsbyKeywords([Mailbox Name] nvarchar, " +
                   "[Email Address] nvarchar, [Folder Path] nvarchar, [Folder Name] nvarchar, [Type] nvarchar, [Message Subject] nvarchar, [Message Size (KB)] float, [Attachment File Name] nvarchar, [Attachment File Extension] nvarchar, [Extension Type] nvarchar, [Attachment Size (KB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Folder Path", typeof(string));
                reportTable.Columns.Add("Folder Name", typeof(string));
                reportTable.Columns.Add("Type", typeof(string));
                reportTable.Columns.Add("Message Subject", typeof(string));
                reportTable.Columns.Add("Message Size (KB)", typeof(double));
                reportTable.Columns.Add("Attachment File Name", typeof(string));
                reportTable.Columns.Add("Attachment File Extension", typeof(string));
                reportTable.Columns.Add("Extension Type", typeof(string));
                reportTable.Columns.Add("Attachment Size (KB)", typeof(string));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow dr;
                object currTime = null;
                string currentDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                try
                {
                    currTime = ConvertValueToDbtype(currentDate, "System.DateTime");
                }
                catch
                {

                }

                // Extensions are compared in lower case and without the dot, so both lists hold
                // bare lower-case extensions. The Office list also covers the Access database
                // formats accdb, accda and accdc.
                List<string> images = new List<string>();
                images.AddRange(new string[] { "ico", "png", "jpg", "jpe", "jpeg", "gif", "bmp" });

                List<string> office = new List<string>();
                office.AddRange(new string[] { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "accda", "accdb", "accdc" });

                string typevalue = string.Empty;
                if (FolderPath.ToLower().Contains("sent items"))
                { typevalue = "Outbound"; }
                else
                { typevalue = "Inbound"; }

                foreach (var item in itemCollection)
                {
                    string attfn = string.Empty;
                    string atfilextn = string.Empty;
                    string attfilextntype = string.Empty;
                    double fileattSize = 0;
                    // Items that report no attachments produce no row at all.
                    if (item.HasAttachments)
                    {
                        var message = EmailMessage.Bind(Service, item.Id, new PropertySet(ItemSchema.Attachments));

                        if (message.Attachments.Count > 0)
                        {
                            foreach (var atts in message.Attachments)
                            {
                                double attsize = 0;
                                try
                                {
                                    if (atts is FileAttachment)
                                    {
                                        FileAttachment fileAttachment = atts as FileAttachment;
                                        attsize = double.Parse(fileAttachment.Size.ToString()) / 1024;

                                        // Path.GetExtension keeps only the last extension, with
                                        // its dot, so "report.final.docx" gives "docx". A name
                                        // without a dot gives an empty string.
                                        string castxtn = Path.GetExtension(fileAttachment.Name).TrimStart(new char[] { '.' });

                                        attfn = fileAttachment.Name;
                                        fileattSize = attsize;
                                        atfilextn = castxtn;
                                    }
                                    else
                                    {
                                        ItemAttachment itemAttachment = atts as ItemAttachment;
                                        attsize = double.Parse(itemAttachment.Size.ToString()) / 1024;

                                        string castxtn = Path.GetExtension(itemAttachment.Name).TrimStart(new char[] { '.' });

                                        attfn = itemAttachment.Name;
                                        fileattSize = attsize;
                                        atfilextn = castxtn;
                                    }


                                }
                                catch (Exception)
                                {

                                }

                                // The Office list is tested first, then the image list, then pdf,
                                // then zip. For example, "Scan.PDF" gives extension "PDF", which
                                // is lowered to "pdf", misses both lists and becomes PDF, while
                                // "backup.7z" falls through to Other. With an empty extension this
                                // block is skipped entirely.
                                if (!string.IsNullOrEmpty(atfilextn))
                                {
                                    if (office.Contains(atfilextn.ToLower()))
                                    {
                                        attfilextntype = "Office";
                                    }
                                    else if (images.Contains(atfilextn.ToLower()))
                                    {
                                        attfilextntype = "Image";
                                    }
                                    else if (atfilextn.ToLower() == "pdf")
                                    {
                                        attfilextntype = "PDF";
                                    }
                                    else if (atfilextn.ToLower() == "zip")
                                    {
                                        attfilextntype = "ZIP";
                                    }
                                    else
                                    {
                                        attfilextntype = "Other";
                                    }

                                }

                                dr = reportTable.NewRow();
                                dr["Mailbox Name"] = MailboxName;
                                dr["Email Address"] = MailboxEmail;
                                dr["Folder Path"] = FolderPath;
                                dr["Folder Name"] = FolderName;
                                if (string.IsNullOrEmpty(typevalue))
                                {
                                    if ((item.DisplayTo != null && item.DisplayTo.Contains(MailboxName)) ||
                                (item.DisplayCc != null && item.DisplayCc.Contains(MailboxName)))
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
                                    dr["Type"] = typevalue;
                                }
                                dr["Message Subject"] = item.Subject;
                                // Message size is the whole item in bytes converted to KB and
                                // rounded, so 10,000 bytes give 9.766 KB. The same value repeats
                                // on every attachment row of that message.
                                dr["Message Size (KB)"] = Math.Round(double.Parse(item.Size.ToString()) / 1024, 3);
                                // The attachment name and extension are trimmed of surrounding
                                // spaces before storage.
                                dr["Attachment File Name"] = attfn.Trim();
                                dr["Attachment File Extension"] = atfilextn.Trim();
                                dr["Extension Type"] = attfilextntype;
                                dr["Attachment Size (KB)"] = Math.Round(fileattSize, 3);
                                dr["SessionIndex"] = sessionIndex;
                                dr["CurrentDate"] = currTime;
                                reportTable.Rows.Add(dr);

                                // Each row is written immediately, so rows already stored stay in
                                // the database if a later item throws and aborts the report.
                                WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                            }
                        }
                        else
                        {
                            // When HasAttachments is set but the bound collection is empty, one
                            // row is still written for the message. It has an empty attachment
                            // name, extension and type and an attachment size of 0.
                            dr = reportTable.NewRow();
                            dr["Mailbox Name"] = MailboxName;
                            dr["Email Address"] = MailboxEmail;
                            dr["Folder Path"] = FolderPath;
                            dr["Folder Name"] = FolderName;

                            if (string.IsNullOrEmpty(typevalue))
                            {
                                if ((item.DisplayTo != null && item.DisplayTo.Contains(MailboxName)) ||
                            (item.DisplayCc != null && item.DisplayCc.Contains(MailboxName)))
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
                                dr["Type"] = typevalue;
                            }
                            dr["Message Subject"] = item.Subject;
                            dr["Message Size (KB)"] = Math.Round(double.Parse(item.Size.ToString()) / 1024, 3);
                            dr["Attachment File Name"] = attfn;
                            dr["Attachment File Extension"] = atfilextn;
                            dr["Extension Type"] = attfilextntype;
                            dr["Attachment Size (KB)"] = Math.Round(fileattSize, 3);
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = currTime;
                            reportTable.Rows.Add(dr);

                            WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from setup, binding or writing lands here, so the log shows only
                // the first failure and none for the items that were not reached.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailAttachmentsByKeywords", ex.Message);
            }
            finally
            {
                try
                {
                    // The shared reportTable is released even when collection fails partway through.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }
        #endregion


        #region Top Users by Mail Count and Maibox Size
        /// <summary>
        /// Writes one row per mailbox into tblTopUsersbyMailboxCountandSize, holding the item count
        /// and the total size in MB taken from Get-MailboxStatistics in a PowerShell runspace.
        /// Mailboxes are processed in collection order, and the runspace is reconnected before a
        /// command whenever it is not open. Each row is written to the database as soon as it is
        /// built.
        /// </summary>
        public void TopUsersbyMailCountandSizeReport(Collection<PSObject> MailboxColl, Runspace runspace, global::System.Data.SqlClient.SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                reportTableName = "tblTopUsersbyMailboxCountandSize";

                string createTableQuery = string.Empty;

                // The size column is named "Total Mail Size(MB)", with no space before the
                // parenthesis. The in-memory column uses the same spelling.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                { createTableQuery = "create table tblTopUsersbyMailboxCountandSize([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [Total Mail Count] integer, [Total Mail Size(MB)] double, [SessionIndex] integer, [CurrentDate] datetime)"; }

                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    createTableQuery = "create table tblTopUsersbyMailboxCountandSize([Mailbox Name] nvarchar(max), " +
                     "[Email Address] nvarchar(max), [Total Mail Count] int, [Total Mail Size(MB)] float, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                    createTableQuery = "create table tblTopUsersbyMailboxCountandSize([Mailbox Name] nvarchar, " +
                    "[Email Address] nvarchar, [Total Mail Count] int, [Total Mail Size(MB)] float, [SessionIndex] int, [CurrentDate] datetime)";

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, createTableQuery, reportTableName, Valuestore.DBType);

                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("Total Mail Count", typeof(Int32));
                reportTable.Columns.Add("Total Mail Size(MB)", typeof(double));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");

                DataRow dr;
                object currTime = null;
                string currentDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                try
                {
                    currTime = ConvertValueToDbtype(currentDate, "System.DateTime");
                }
                catch
                {

                }

                try
                {
                    // A null or empty collection writes no rows, but the table check above has
                    // still run.
                    if (MailboxColl != null && MailboxColl.Count > 0)
                    {
                        foreach (var obj in MailboxColl)
                        {
                            // DisplayName is used both as the row's mailbox name and as the
                            // Identity passed to the cmdlet, and UserPrincipalName is stored as
                            // the email address. A missing property makes this line throw, which
                            // leaves the foreach and ends processing of all remaining mailboxes
                            // through the catch further down.
                            string userName = obj.Properties["DisplayName"].Value.ToString();
                            string userEmail = obj.Properties["UserPrincipalName"].Value.ToString();
                            // The mailbox whose display name is exactly "Discovery Search Mailbox"
                            // is skipped.
                            if (obj.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                            {
                                Collection<PSObject> gms = null;

                                Command command = new Command("Get-MailboxStatistics");
                                command.Parameters.Add("-Identity", userName);

                                // Reconnection happens only when the runspace is not Opened.
                                // Because runspace is a by-value parameter, reassigning it changes
                                // only this method's variable, and once reopened it is reused for
                                // the following mailboxes of this call.
                                if (runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                                {
                                    WSManConnectionInfo connectionInfo = null;

                                    // Without MFA, a runspace is opened from the user name,
                                    // password and URL stored in Valuestore, with connectionInfo
                                    // passed as null. It is then opened explicitly if it comes
                                    // back Closed.
                                    if (!Valuestore.UseMFA)
                                    {
                                        MailSuite.Support.Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, connectionInfo, "");
                                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                        {
                                            runspace.Open();
                                        }
                                    }
                                    else
                                    {
                                        // tokenValue starts empty on each reconnection and is
                                        // passed by ref to ConnectToMFA.
                                        string tokenValue = string.Empty;
                                        // With MFA, the connected runspace is cached in
                                        // Valuestore.RegularRunspace, so the MFA sign-in happens
                                        // only when no runspace is cached yet. Later calls reuse
                                        // the cached runspace and replace it if it is closed.
                                        if (Valuestore.RegularRunspace == null)
                                        {
                                            MailSuite.Support.Common.ConnectToMFA(ref tokenValue, out runspace, "");
                                            Valuestore.RegularRunspace = runspace;
                                        }
                                        else
                                        {
                                            runspace = Valuestore.RegularRunspace;

                                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                            {
                                                MailSuite.Support.Common.ConnectToMFA(ref tokenValue, out runspace, "");
                                                Valuestore.RegularRunspace = runspace;
                                            }
                                        }
                                    }
                                }

                                // A new pipeline is created for each mailbox, because a PowerShell
                                // Pipeline can be invoked only once.
                                Pipeline pipeline = runspace.CreatePipeline();
                                pipeline.Commands.Add(command);

                                try
                                {
                                    // Only RemoteException is caught here, which leaves gms null
                                    // so the mailbox is skipped. Any other exception from Invoke
                                    // leaves this try and ends processing of the remaining
                                    // mailboxes.
                                    gms = pipeline.Invoke();
                                }
                                catch (RemoteException rmExcp)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsFolderDetails-RemoteException", rmExcp.Message);
                                }

                                if (gms != null && gms.Count > 0)
                                {
                                    foreach (PSObject gm in gms)
                                    {
                                        try
                                        {
                                            // TotalItemSize is parsed from text of the form "2.5
                                            // MB (2,621,440 bytes)". Splitting on "(" takes
                                            // "2,621,440 bytes)", and splitting on 'b' takes
                                            // "2,621,440 ". Trimming and removing the commas gives
                                            // 2621440 bytes, which divided by 1024 twice is 2.5
                                            // MB, rounded to one decimal.
                                            double totalsize = Math.Round(double.Parse((gm.Properties["TotalItemSize"].Value.ToString()).Split(new string[] { "(" }, StringSplitOptions.None)[1].Split(new char[] { 'b' })[0].Trim().Replace(",", "")) / 1024d / 1024d, 1);
                                            // ItemCount is parsed from its string form. If either
                                            // parse fails for one statistics object, the failure
                                            // is logged and the next object is tried.
                                            int totalcount = int.Parse(gm.Properties["ItemCount"].Value.ToString());

                                            dr = reportTable.NewRow();
                                            dr["Mailbox Name"] = userName;
                                            dr["Email Address"] = userEmail;
                                            dr["Total Mail Count"] = totalcount;
                                            dr["Total Mail Size(MB)"] = totalsize;
                                            dr["SessionIndex"] = sessionIndex;
                                            dr["CurrentDate"] = currTime;
                                            reportTable.Rows.Add(dr);

                                            // The row is written right after being added to
                                            // reportTable, so earlier mailboxes stay stored if a
                                            // later one aborts the loop.
                                            WritetoDatabase(dr, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                                        }
                                        catch (Exception ex1)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatistics", ex1.Message);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures inside the mailbox loop that escape the inner guards end the loop
                    // and are logged here with only their message.
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatistics", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Failures before the mailbox loop, such as from the table check, are logged here
                // under the method name.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "TopUsersbyMailCountandSizeReport()", ex.Message);
            }
        }
        #endregion
    }
}
