/*
 * Finds bounced mail across recipient mailboxes and stores one row per original message, with its
 * bounce address and date, in a database table called GetBounceMail_tbl. A date range comes from
 * ConvertBounceDate. GetDBConnection returns an OleDb, SQL Server or SQLite connection and sets a
 * type code. The table is created if missing; otherwise its highest SessionID is read so this run
 * can take the next number. Each recipient mailbox is then opened through Exchange Web Services
 * and its folders are chosen. Conversations holding a bounce report are read and turned into
 * DataTable rows, which are written folder by folder. The run ends by calling FillBounceMail or
 * RecordNotAvailable, and IsRunning is reset in all cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application;
using Microsoft.Exchange.WebServices.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Pelvera.Office.Application.Logging;
using System.Runtime;
using System.Collections.ObjectModel;
using System.Web;
using System.Data;
using MailSuite.Support;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace IxneVio
{
    public partial class DistributionGrpActivity : UserControl
    {

        #region  BounceMail
        /// <summary>
        /// Returns only after every recipient mailbox has been processed, and it never lets an
        /// exception escape. Each level of the work has its own catch, logged with its own tag (I,
        /// II, II A, III, IV, V, VI), so a failure skips only that folder, message, node,
        /// conversation or mailbox, or ends the whole run at the outer level. UserName is used only
        /// to decide which mailbox may be read without impersonation.
        /// </summary>
        private async System.Threading.Tasks.Task EnumerateBounceMail(string UserName, string Password)
        {
            try
            {
                short ShortDBType;
                // The returned string holds a start and an end date separated by '&'. The first
                // part becomes StartTime and the last part becomes EndTime, so a string with no
                // '&' gives the same day for both.
                string strdays = ConvertBounceDate();
                DateTime StartTime = Convert.ToDateTime(strdays.Split(new char[] { '&' }).FirstOrDefault(), CultureInfo.InvariantCulture);

                DateTime EndTime = Convert.ToDateTime(strdays.Split(new char[] { '&' }).LastOrDefault(), CultureInfo.InvariantCulture);
                // Moving the end date forward one day and back one second makes the range cover
                // the whole last day: midnight at its start becomes 23:59:59 that same day.
                // Messages are later kept only if their received time falls inside this inclusive
                // range.
                EndTime = EndTime.AddDays(1);
                EndTime = EndTime.AddSeconds(-1);


                // Stores the range as text in the field strBounceDateRange, using the current
                // culture's date format.
                strBounceDateRange = StartTime.ToString() + " to " + EndTime.ToString();

                #region Bounce mail table creation

                // The in-memory table uses the same column names as the database table created
                // below, because WritetoDatabase is given this table and its name together.
                DataTable AddlnTabl = new DataTable();
                AddlnTabl.TableName = "GetBounceMail_tbl";
                AddlnTabl.Columns.Add(("ConvID"));
                AddlnTabl.Columns.Add(("Mailbox Name"));
                AddlnTabl.Columns.Add(("Folder Name"));
                AddlnTabl.Columns.Add(("Folder Path"));
                AddlnTabl.Columns.Add(("Subject"));
                AddlnTabl.Columns.Add(("Sender Address"));
                AddlnTabl.Columns.Add(("To Address"));
                AddlnTabl.Columns.Add(("Cc Recipients"));
                AddlnTabl.Columns.Add(("Bcc Recipients"));
                AddlnTabl.Columns.Add(("Created Date"));
                AddlnTabl.Columns.Add(("Sent Date"));
                AddlnTabl.Columns.Add(("Received Date"));
                AddlnTabl.Columns.Add(("Bounced Address"));
                AddlnTabl.Columns.Add(("Bounced Date"));                
                AddlnTabl.Columns.Add(("Modified Date"));
                AddlnTabl.Columns.Add(("HasAttachment"));
                AddlnTabl.Columns.Add(("SessionID"));
                // SessionID is the only typed column; every other column stays a string column,
                // and date values are stored in the form ConvertValueToDbtype returns.
                AddlnTabl.Columns["SessionID"].DataType = typeof(System.Int32);
                AddlnTabl.Columns.Add(("Refreshed On"));

                // Folder names here are compared with lowercased display names. Without the
                // "custom" option, a top-level folder is kept only when its name is not in this
                // list, so the inbox and user-made folders pass.
                List<string> normalFolderType = new List<string>();

                normalFolderType.AddRange(new string[] {"drafts","sent items","archive","deleted items","calendar","clutter",
                "conversation history", "contacts","journal","junk e-mail", "junk mail","junk email","notes","outbox","rss feeds","sync issues"
                    ,"conflicts","local failures","server failures","tasks","search folders","unread mail","top of information store","quick step settings", "junk email", "conversation action settings"});

                // With the "custom" option, a folder is kept only when its name is in this list,
                // which holds the same names plus "inbox".
                List<string> customFolderType = new List<string>();
                customFolderType.AddRange(new string[] { "inbox","drafts","sent items","archive","deleted items","calendar","clutter",
                "conversation history", "contacts","journal","junk e-mail", "junk email","junk mail","notes","outbox","rss feeds","sync issues"
                    ,"conflicts","local failures","server failures","tasks","search folders","unread mail","top of information store","quick step settings", "junk email", "conversation action settings"});

                #endregion

                // Starts as 0, but GetDBConnection receives it by ref and sets the real type code:
                // 0 is OleDb, 1 is SQL Server and 2 is SQLite. Any other value matches no branch
                // below, so no table is checked and val keeps its empty value.
                ShortDBType = 0;
                bool isGone = false;
                int sessID = 0;

                #region DB connection

                // The empty string stands for "no previous session" when the table has just been
                // created, because nothing is then read into val.
                object val = "";
                string Tablename = "GetBounceMail_tbl";
                DateTime NowTime = DateTime.Now;
                // Computed once, so every row written in this run carries the same Refreshed On
                // value.
                object CurrentDatetime = ConvertValueToDbtype(NowTime.ToString(@"MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

                // The same connection object is used to create or query the table and, later, to
                // write the rows.
                object objConn = this.GetDBConnection(ref ShortDBType);


                // DoesTableExistInDatabase takes one connection of each kind plus the type code.
                // The slots for the kinds not in use receive newly constructed connections that
                // are never opened here.
                if (ShortDBType == 0)
                {
                    OleDbConnection Conn = (OleDbConnection)objConn;
                    SqlConnection oleDBConn = new SqlConnection();
                    SQLiteConnection oleSqlLiteConn = new SQLiteConnection();

                    // The CREATE statement uses LONGTEXT and datetime column types for the OleDb
                    // database. Its column list and order match the DataTable built above.
                    if (!DoesTableExistInDatabase(Tablename, oleDBConn, Conn, oleSqlLiteConn, ShortDBType))
                    {
                        using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + Tablename + "] ([ConvID] LONGTEXT, [Mailbox Name] LONGTEXT, [Folder Name] LONGTEXT, [Folder Path] LONGTEXT, [Subject] LONGTEXT, [Sender Address] LONGTEXT, [To Address] LONGTEXT, [Cc Recipients] LONGTEXT, [Bcc Recipients] LONGTEXT, [Created Date] datetime, [Sent Date] datetime, [Received Date] datetime, [Bounced Address] LONGTEXT, [Bounced Date] datetime, [Modified Date] datetime, [HasAttachment] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", Conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // Reads the highest stored session number. On a table with no rows, MAX
                        // yields DBNull, and DBNull's text form is empty, so the run falls back to
                        // session 1.
                        using (OleDbCommand Cmd = new OleDbCommand("select MAX([SessionID]) from " + Tablename + "", Conn))
                        {
                            val = Cmd.ExecuteScalar();
                        }
                    }

                }

                // The SQL Server branch follows the same create-or-read-max steps, with
                // nvarchar(max) and datetime columns.
                if (ShortDBType == 1)
                {
                    SqlConnection sqlConn = (SqlConnection)objConn;

                    OleDbConnection oleDBConn = new OleDbConnection();
                    SQLiteConnection oleSqlLiteConn = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(Tablename, sqlConn, oleDBConn, oleSqlLiteConn, ShortDBType))
                    {
                        using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + Tablename + " ([ConvID] [nvarchar] (max) NULL, [Mailbox Name] [nvarchar](max) NULL, [Folder Name] [nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [Sender Address] [nvarchar](max) NULL, [To Address] [nvarchar](max) NULL, [Cc Recipients] [nvarchar](max) NULL, [Bcc Recipients] [nvarchar](max)  NULL, [Created Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Received Date] [datetime] NULL, [Bounced Address] [nvarchar](max) NULL, [Bounced Date] [datetime] NULL, [Modified Date] [datetime] NULL, [HasAttachment] [nvarchar](max) NULL,[SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand Cmd = new SqlCommand("select MAX([SessionID]) from " + Tablename + "", sqlConn))
                        {
                            val = Cmd.ExecuteScalar();
                        }
                    }
                }

                // The SQLite branch follows the same steps, using SQLite command objects on the
                // returned connection.
                if (ShortDBType == 2)
                {
                    SqlConnection sqlConn = new SqlConnection();

                    OleDbConnection oleDBConn = new OleDbConnection();
                    SQLiteConnection oleSqlLiteConn = (SQLiteConnection)objConn;

                    if (!DoesTableExistInDatabase(Tablename, sqlConn, oleDBConn, oleSqlLiteConn, ShortDBType))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + Tablename + " ([ConvID] [nvarchar] NuLL, [Mailbox Name] [nvarchar] NULL, [Folder Name] [nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Subject] [nvarchar] NULL, [Sender Address] [nvarchar] NULL, [To Address] [nvarchar] NULL, [Cc Recipients][nvarchar] NULL, [Bcc Recipients][nvarchar] NULL, [Created Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Received Date] [datetime] NULL, [Bounced Address] [nvarchar] NULL, [Bounced Date] [datetime] NULL, [Modified Date] [datetime] NULL, [HasAttachment] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", oleSqlLiteConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand Cmd = new SQLiteCommand("select MAX([SessionID]) from " + Tablename, oleSqlLiteConn))
                        {
                            val = Cmd.ExecuteScalar();
                        }
                    }
                }

                #endregion

                #region Exchange Service

                // Worked example: a stored maximum of 7 gives sessID 8 for every row of this run.
                // An empty val, from a new table, DBNull or an unknown type code, gives 1.
                if (!string.IsNullOrEmpty(val.ToString()))
                {
                    int CurrValue = Int32.Parse(val.ToString());
                    sessID = CurrValue;
                    int NextValue = sessID + 1;
                    sessID = NextValue;
                }
                else
                {
                    sessID = 1;
                }

                // Only the keys of the shared recipient collection are used; each key is treated
                // as an SMTP address of a mailbox to scan.
                foreach (string usrmail in MailSuite.Support.Valuestore.RecipientCollection.Select(x => x.Key))
                {
                    try
                    {
                        ExchangeService _exchangeService;

                        // A fresh service object is obtained for every mailbox, so the
                        // impersonation and header settings made below never carry over to the
                        // next mailbox.
                        _exchangeService = await GetExchangeService();

                        // When impersonation is allowed, requests run as the target mailbox, and
                        // the anchor header is set to the same address.
                        if (CheckImpersonation(_exchangeService, usrmail))
                        {
                            _exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, usrmail);
                            try
                            {
                                // HttpHeaders is a dictionary, so the old value is removed before
                                // adding; otherwise adding a key that is already present would
                                // throw. Any error here is ignored, and the mailbox is still
                                // processed.
                                _exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                                _exchangeService.HttpHeaders.Add("X-AnchorMailbox", usrmail);
                            }
                            catch { }
                        }
                        else
                        {
                            // When impersonation is not used, any identity left on the service is
                            // cleared and only the signed-in account's own mailbox is searched;
                            // another mailbox is skipped.
                            _exchangeService.ImpersonatedUserId = null;
                            if (!string.Equals(usrmail, UserName, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }

                        // Collects every folder to search in this mailbox; GetSubFolders adds
                        // child folders to the same collection.
                        Collection<Folder> FoldersFolder = new Collection<Folder>();

                        // The "custom" and "messagefoldersrecursive" tokens in
                        // lstAnalyticsMailboxFolder pick the folder search. With "custom", the
                        // search starts at the message folder root, is filtered on the IsHidden
                        // property being false, and uses an unbounded page size.
                        if (MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Contains("custom"))
                        {
                            ExtendedPropertyDefinition IsHidden = new ExtendedPropertyDefinition
  (0x10F4,
   MapiPropertyType.Boolean);

                            ExtendedPropertyDefinition FolderPathTextProperty = new ExtendedPropertyDefinition(0x66B5,
                         MapiPropertyType.String);

                            PropertySet propertyset = new PropertySet(BasePropertySet.FirstClassProperties);
                            propertyset.Add(FolderPathTextProperty);
                            // A page size of int.MaxValue asks for every matching folder in a
                            // single call; Deep traversal, set next, widens the search from direct
                            // children to the whole tree.
                            FolderView view = new FolderView(int.MaxValue);

                            if (MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive"))
                            {
                                view.Traversal = FolderTraversal.Deep;
                            }

                            view.PropertySet = propertyset;

                            // Only folders whose FolderClass is exactly "IPF.Note" are considered,
                            // and matching is by the lowercased display name against
                            // customFolderType.
                            foreach (Folder fld in _exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, new SearchFilter.IsEqualTo(IsHidden, false), view).Folders.AsEnumerable()
                                .Where(x => x.FolderClass == "IPF.Note").Select(x => x))
                            {
                                try
                                {
                                    if (customFolderType.Contains(fld.DisplayName.ToLower()))
                                    {
                                        FoldersFolder.Add(fld);

                                        if (MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive"))
                                        {
                                            // GetSubFolders is called only when a child-folder
                                            // lookup reports at least one child folder.
                                            if (fld.FindFolders(new FolderView(1000, 0)).TotalCount > 0)
                                            {
                                                GetSubFolders(fld, FoldersFolder);
                                            }
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - I", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // Without "custom", only the first 1000 direct children of the message
                            // folder root are listed, with no hidden-folder filter.
                            FolderView view = new FolderView(1000, 0);

                            foreach (Folder fld2 in _exchangeService.FindFolders(WellKnownFolderName.MsgFolderRoot, view).Folders.AsEnumerable()
                                .Where(x => x.FolderClass == "IPF.Note").Select(x => x))
                            {
                                try
                                {
                                    // Reverse of the custom branch: a folder is kept when its
                                    // lowercased name is not in normalFolderType.
                                    if (!normalFolderType.Contains(fld2.DisplayName.ToLower()))
                                    {
                                        FoldersFolder.Add(fld2);

                                        if (MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive"))
                                        {
                                            // The same 1000-item view is reused to check whether
                                            // this folder has child folders.
                                            if (fld2.FindFolders(view).TotalCount > 0)
                                            {
                                                GetSubFolders(fld2, FoldersFolder);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - II", ex.Message);
                                }
                            }
                        }

                        // At most 1000 conversations are read from each folder.
                        ConversationIndexedItemView civ = new ConversationIndexedItemView(1000);

                        foreach (Folder fld in FoldersFolder)
                        {
                            ICollection<Conversation> allconversations1 = _exchangeService.FindConversation(civ, fld.Id.UniqueId);

                            ExtendedPropertyDefinition FolderPathTextProperty = new ExtendedPropertyDefinition(0x66B5,
                        MapiPropertyType.String);

                            PropertySet propertyset = new PropertySet(BasePropertySet.FirstClassProperties);
                            propertyset.Add(FolderPathTextProperty);

                            object result = null;
                            // The folder is loaded again with the path property added, because
                            // folders from the non-custom listing were fetched without it.
                            // TryGetProperty leaves result null when the property has no value.
                            fld.Load(propertyset);
                            fld.TryGetProperty(FolderPathTextProperty, out result);
                            // The folder path property is converted to UTF-16 bytes, a fixed byte
                            // pair is replaced, and the bytes are decoded back to text.
                            // Replacements must keep whole two-byte pairs or the decoded text
                            // shifts. A folder with no value for the property is still
                            // searched, with an empty folder path.
                            string folderstructurename = Encoding.Unicode.GetString(HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)result ?? string.Empty)).Replace("FE-FF", "5C-00").Replace("-", "")));

                            // Only conversations with any item class containing ".NDR" are taken,
                            // which limits the work to conversations holding a bounce report.
                            foreach (Conversation grp in allconversations1.AsEnumerable().Where(x => x.ItemClasses.Any(c => c.Contains(".NDR"))))
                            {
                                try
                                {
                                    // Each matching conversation is fetched on its own with a
                                    // single request, so a failure affects only that conversation,
                                    // logged under tag IV.
                                    ConversationRequest conGroup = new ConversationRequest();
                                    conGroup.ConversationId = new ConversationId(grp.Id.UniqueId);

                                    Collection<ConversationRequest> conReq = new Collection<ConversationRequest>();
                                    conReq.Add(conGroup);

                                    // Requests the body text, received time, sender, reply and
                                    // from-me fields along with the first-class properties, so the
                                    // message fields read below are already loaded.
                                    var propertyset3 = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinition[] { ItemSchema.TextBody, ItemSchema.DateTimeReceived, ItemSchema.DateTimeReceived, EmailMessageSchema.From, ItemSchema.InReplyTo, EmailMessageSchema.Sender, ItemSchema.IsFromMe });

                                    Collection<FolderId> fldObject = new Collection<FolderId>();

                                    // No folder ids are passed, and items are sorted by descending
                                    // tree order.
                                    foreach (GetConversationItemsResponse convResponse in _exchangeService.GetConversationItems(conReq, propertyset3, fldObject, ConversationSortOrder.TreeOrderDescending))
                                    {
                                        // Numbers the extra rows made for second and later
                                        // bounces. It restarts at 1 for each conversation
                                        // response.
                                        int intGroup = 1;
                                        // Reversing the descending tree order gives ascending
                                        // order. A report is recorded only if a row for its
                                        // conversation was already created earlier in this pass,
                                        // so the original message must be visited first.
                                        foreach (var messageGroup in convResponse.Conversation.ConversationNodes.Reverse())
                                        {
                                            try
                                            {

                                                // Items whose received time falls outside StartTime
                                                // to EndTime are dropped here, in both ordinary
                                                // messages and bounce reports.
                                                var filteredMessageGroup = messageGroup.Items.AsEnumerable()
                                        .Where(x => x.DateTimeReceived >= StartTime && x.DateTimeReceived <= EndTime);

                                                // The foreach casts each item to EmailMessage. An
                                                // item of another type throws during iteration,
                                                // outside the inner try, so it is logged under tag
                                                // III and the rest of that node is skipped.
                                                foreach (EmailMessage eMail in filteredMessageGroup)
                                                {
                                                    try
                                                    {

                                                        // A row is created only for the first item of a
                                                        // conversation that is not itself a bounce report.
                                                        // The conversation id is checked only against rows
                                                        // still held in memory, and those are cleared after
                                                        // each folder is written.
                                                        if (!AddlnTabl.AsEnumerable().Any(x => x.Field<string>("ConvID") == eMail.ConversationId.UniqueId) && (!eMail.ItemClass.Contains("REPORT.IPM.Note.NDR")))
                                                        {
                                                            DataRow newRow = AddlnTabl.NewRow();

                                                            // The conversation id is the row's key for finding
                                                            // it later, when a bounce in the same conversation
                                                            // arrives.
                                                            newRow["ConvID"] = eMail.ConversationId.UniqueId;
                                                            newRow["Mailbox Name"] = usrmail;
                                                            newRow["Folder Name"] = fld.DisplayName;
                                                            newRow["Folder Path"] = folderstructurename;
                                                            newRow["Subject"] = eMail.Subject;
                                                            newRow["Sender Address"] = eMail.Sender.Address;

                                                            // Addresses are joined with ", ", and the trailing
                                                            // separator is trimmed. For example, two recipients
                                                            // a and b give "a, b", and no recipients give an
                                                            // empty string.
                                                            string StrToRecipient = string.Empty;
                                                            foreach (string Torecipient in eMail.ToRecipients.AsEnumerable().Select(x => x.Address).ToArray())
                                                            {
                                                                StrToRecipient = StrToRecipient + Torecipient + ", ";
                                                            }
                                                            StrToRecipient = StrToRecipient.TrimEnd(',', ' ');

                                                            string StrCCRecipient = string.Empty;
                                                            foreach (string Ccrecipient in eMail.CcRecipients.AsEnumerable().Select(x => x.Address).ToArray())
                                                            {
                                                                StrCCRecipient = StrCCRecipient + Ccrecipient + ", ";
                                                            }
                                                            StrCCRecipient = StrCCRecipient.TrimEnd(',', ' ');

                                                            string StrBccRecipient = string.Empty;
                                                            foreach (string Bccrecipient in eMail.BccRecipients.AsEnumerable().Select(x => x.Address).ToArray())
                                                            {
                                                                StrBccRecipient = StrBccRecipient + Bccrecipient + ", ";
                                                            }
                                                            StrBccRecipient = StrBccRecipient.TrimEnd(',', ' ');

                                                            newRow["To Address"] = StrToRecipient;
                                                            newRow["Cc Recipients"] = StrCCRecipient;
                                                            newRow["Bcc Recipients"] = StrBccRecipient;

                                                            newRow["Created Date"] = ConvertValueToDbtype(eMail.DateTimeCreated, "System.DateTime");
                                                            newRow["Sent Date"] = ConvertValueToDbtype(eMail.DateTimeSent, "System.DateTime");
                                                            newRow["Received Date"] = ConvertValueToDbtype(eMail.DateTimeReceived, "System.DateTime");
                                                            newRow["Modified Date"] = ConvertValueToDbtype(eMail.LastModifiedTime, "System.DateTime");
                                                            // A new row starts with no bounce address and a
                                                            // bounce date of DateTime.MinValue. That date is the
                                                            // marker the else branch checks to see whether a
                                                            // bounce has been recorded yet.
                                                            newRow["Bounced Address"] = string.Empty;
                                                            newRow["Bounced Date"] = ConvertValueToDbtype(DateTime.MinValue, "System.DateTime");

                                                            if (eMail.HasAttachments)
                                                            {
                                                                newRow["HasAttachment"] = "Yes";
                                                            }
                                                            else
                                                            {
                                                                newRow["HasAttachment"] = "No";
                                                            }

                                                            // All rows of one run share one session number, so
                                                            // the run's rows can be picked out later by that
                                                            // number.
                                                            newRow["SessionID"] = sessID;
                                                            newRow["Refreshed On"] = CurrentDatetime;

                                                            AddlnTabl.Rows.Add(newRow);
                                                        }
                                                        else
                                                        {
                                                            // Reached for a bounce report, or for any later
                                                            // message in a conversation that already has a row.
                                                            // A report whose conversation has no row yet is not
                                                            // recorded.
                                                            if (AddlnTabl.AsEnumerable().Any(x => x.Field<string>("ConvID") == eMail.ConversationId.UniqueId))
                                                            {
                                                                // The first row for this conversation has had no
                                                                // bounce recorded if its stored bounced date still
                                                                // reads back as DateTime.MinValue. In that case the
                                                                // bounce fills that row in place.
                                                                if (Convert.ToDateTime(AddlnTabl.AsEnumerable().Where(r => r.Field<string>("ConvID") == eMail.ConversationId.UniqueId).Select(r => r.Field<object>("Bounced Date")).First().ToString()) == DateTime.MinValue)
                                                                {
                                                                    string StrBounceToRecipient = string.Empty;
                                                                    foreach (string BouncedToRecipient in eMail.ToRecipients.AsEnumerable().Select(x => x.Address).ToArray())
                                                                    {
                                                                        StrBounceToRecipient = StrBounceToRecipient + BouncedToRecipient + ", ";
                                                                    }

                                                                    // Trim removes the trailing space and TrimEnd then
                                                                    // removes the comma, so "a, b, " becomes "a, b".
                                                                    StrBounceToRecipient = StrBounceToRecipient.Trim().TrimEnd(',');

                                                                    var EnumerableRows = AddlnTabl.AsEnumerable().Where(r => r.Field<string>("ConvID") == eMail.ConversationId.UniqueId);

                                                                    EnumerableRows.First().SetField<Object>("Bounced Date", ConvertValueToDbtype(eMail.DateTimeReceived, "System.DateTime"));
                                                                    EnumerableRows.First().SetField<string>("Bounced Address", StrBounceToRecipient);
                                                                }
                                                                else
                                                                {
                                                                    string StrBounceToRecipient = string.Empty;
                                                                    foreach (string BouncedToRecipient in eMail.ToRecipients.AsEnumerable().Select(x => x.Address).ToArray())
                                                                    {
                                                                        StrBounceToRecipient = StrBounceToRecipient + BouncedToRecipient + ", ";
                                                                    }

                                                                    StrBounceToRecipient = StrBounceToRecipient.Trim().TrimEnd(',');

                                                                    var EnumerableRows = AddlnTabl.AsEnumerable().Where(r => r.Field<string>("ConvID") == eMail.ConversationId.UniqueId);

                                                                    // A conversation that already has a recorded bounce
                                                                    // gets an extra row, copied from its first row, with
                                                                    // the new bounce date and address.
                                                                    DataRow copyrow = AddlnTabl.NewRow();

                                                                    copyrow.ItemArray = EnumerableRows.First().ItemArray.Clone() as object[];

                                                                    copyrow.SetField<Object>("Bounced Date", ConvertValueToDbtype(eMail.DateTimeReceived, "System.DateTime"));
                                                                    copyrow.SetField<string>("Bounced Address", StrBounceToRecipient);

                                                                    // The copy needs a different ConvID so it does not
                                                                    // match the first row's key. Example: a conversation
                                                                    // X with three bounces fills X itself, then adds
                                                                    // X[VSS]1 and X[VSS]2.
                                                                    copyrow.SetField<string>("ConvID", eMail.ConversationId.UniqueId+"[VSS]"+intGroup);

                                                                    AddlnTabl.Rows.Add(copyrow);

                                                                    intGroup++;
                                                                }
                                                            }
                                                        }



                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure on one message is logged under tag II A,
                                                        // and the next message in the node is processed.
                                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - II A", ex.Message);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - III", ex.Message);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - IV", ex.Message);
                                }
                            }

                            // Rows are written after each folder rather than once per mailbox.
                            // Clearing the table afterwards keeps only one folder's rows in
                            // memory, which also limits the conversation id checks above to that
                            // folder.
                            if (AddlnTabl.Rows.Count > 0)
                            {
                                WritetoDatabase(objConn, AddlnTabl, AddlnTabl.TableName);

                                AddlnTabl.Rows.Clear();

                                // Marks that at least one row was written anywhere in this run,
                                // which chooses FillBounceMail over RecordNotAvailable at the end.
                                isGone = true;

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one mailbox, such as getting the service or listing its
                        // folders, is logged under tag V, and the next recipient is tried.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - V", ex.Message);
                    }
                }
                // When no row was written for any mailbox, RecordNotAvailable is called instead of
                // reloading the results.
                if (isGone)
                {
                    this.FillBounceMail(string.Empty);
                }
                else
                {
                    this.RecordNotAvailable();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateBounceMail - VI", ex.Message);
            }
            finally
            {
                // Runs on both success and failure, so IsRunning is cleared whenever the method
                // ends.
                IsRunning = false;
            }
        }
    }
    #endregion

}
