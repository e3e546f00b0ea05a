/*
 * Collects bounce reports from Exchange mailboxes through EWS and saves them in a results table in
 * an OLE DB, SQL Server or SQLite database. EnumerateBounceMail first works out a date window,
 * makes sure the table exists and picks the next session id. Then, for each mailbox, it gathers
 * message folders, finds conversations and builds one row per conversation. Later notes update
 * that row's sent and received dates, and non-delivery reports set its bounce date or add extra
 * rows. Rows are written after each folder, and FillBounceMail runs only if anything was written.
 * FillItemsFromFolders separately pages through every subfolder of a folder and adds one row per
 * message to a table the caller supplies.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Adds a row to DT_mails for each email message found by searchFilterCollection in the
        /// subfolders below Folder, stamping each row with the group, user, session id and refresh
        /// time it is given. Rows whose received time fails IsWithinDateRange against excutiondate
        /// are built but never added. Any exception ends the whole walk, is logged, and leaves the
        /// rows added so far in DT_mails.
        /// </summary>
        private void FillItemsFromFolders(
          Microsoft.Exchange.WebServices.Data.Folder Folder,
          ref DataTable DT_mails,
          Microsoft.Exchange.WebServices.Data.SearchFilter searchFilterCollection,
          string UserName,
          string GroupName,
          int data_logging,
          object Refreshed_On,
          Dictionary<string, string> excutiondate)
        {
            try
            {
                // The same extended property definition goes into both the item and the folder
                // property sets below, and its folder value is read into "Folder Path".
                Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition extendedPropertyDefinition = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                int offset = 0;
                // The offset advances page by page, so every matching item of each folder is
                // read.
                Microsoft.Exchange.WebServices.Data.ItemView view = new Microsoft.Exchange.WebServices.Data.ItemView(1000, offset);
                // Items and folders get separate property sets because each view needs its own
                // PropertySet instance.
                Microsoft.Exchange.WebServices.Data.PropertySet propertySet1 = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties);
                propertySet1.Add(extendedPropertyDefinition);
                view.PropertySet = propertySet1;
                // Deep traversal makes FindFolders return every descendant folder in one call with
                // a page size of 1000. The starting Folder itself is not among the results.
                Microsoft.Exchange.WebServices.Data.FolderView view1_1 = new Microsoft.Exchange.WebServices.Data.FolderView(1000);
                view1_1.Traversal = FolderTraversal.Deep;
                Microsoft.Exchange.WebServices.Data.PropertySet propertySet2 = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties);
                propertySet2.Add(extendedPropertyDefinition);
                view1_1.PropertySet = propertySet2;
                foreach (Microsoft.Exchange.WebServices.Data.Folder folder in Folder.FindFolders(view1_1))
                {
                    // Each subfolder starts again at the first page, because the offset was
                    // advanced while paging the previous one.
                    view.Offset = offset;
                    Microsoft.Exchange.WebServices.Data.FindItemsResults<Microsoft.Exchange.WebServices.Data.Item> foundItems;
                    do
                    {
                    foundItems = folder.FindItems(searchFilterCollection, view);
                    foreach (Microsoft.Exchange.WebServices.Data.Item foundItem in foundItems)
                    {
                        object propertyValue;
                        DataRow row = DT_mails.NewRow();
                        // A non-message item gives null here and is skipped.
                        Microsoft.Exchange.WebServices.Data.EmailMessage emailMessage = foundItem as Microsoft.Exchange.WebServices.Data.EmailMessage;
                        if (emailMessage == null)
                            continue;
                        row["Group Name"] = GroupName;
                        row["Folder Name"] = folder.DisplayName;
                        // The value read here is the folder's own property, not the message's.
                        // When the folder does not carry it, an empty string is stored.
                        if (folder.TryGetProperty(extendedPropertyDefinition, out propertyValue))
                            row["Folder Path"] = propertyValue;
                        else
                            row["Folder Path"] = "";
                        row["From"] = UserName;
                        row["To"] = emailMessage.DisplayTo;
                        // If reading or replacing the subject throws, for example when it is null,
                        // the Subject column keeps its default and the row is still kept.
                        try
                        {
                            row["Subject"] = emailMessage.Subject.Replace("'", "''");
                        }
                        catch (Exception)
                        {
                        }
                        // Size is in bytes, so 1536 bytes becomes 1.5 and 2000 bytes becomes 1.95.
                        row["Size(KB)"] = Math.Round(emailMessage.Size / 1024.0, 2);
                        row["HasAttachments"] = emailMessage.HasAttachments.ToString();
                        // The three dates are converted to local time and stored as text in the
                        // current culture's format.
                        row["Received Date"] = emailMessage.DateTimeReceived.ToLocalTime().ToString();
                        row["Sent Date"] = emailMessage.DateTimeSent.ToLocalTime().ToString();
                        row["Last Modified Date"] = emailMessage.LastModifiedTime.ToLocalTime().ToString();
                        row["Last Modified By"] = emailMessage.LastModifiedName;
                        row["SessionID"] = data_logging;
                        row["Refreshed On"] = Refreshed_On;
                        if (IsWithinDateRange(emailMessage.DateTimeReceived, excutiondate))
                            DT_mails.Rows.Add(row);
                    }
                    // Advancing by the count actually returned gives pages at 0, 1000 and 2000 for
                    // 2500 matches, and the loop stops when MoreAvailable is false.
                    view.Offset += foundItems.Items.Count;
                    } while (foundItems.MoreAvailable);
                }
            }
            catch (Exception ex)
            {
                // One failure anywhere stops the remaining subfolders as well, and only the
                // exception message is logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SubFolderEnumeration", ex.Message);
            }
        }
        /// <summary>
        /// Reads bounce data for every mailbox and stores it under a new session id. Each mailbox,
        /// folder, conversation and conversation node has its own try block. A failure is logged
        /// with a different tag at each level, and the loop goes on with the next entry at that
        /// level.
        /// </summary>
        public void EnumerateBounceMail(
      string UserName,
      string Password,
      ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                // BuildDateFilter returns a string holding a start and an end separated by '&'.
                // The first part is parsed as the start and the last part as the end, so a string
                // without '&' gives a single-day window.
                DateRange dateRange = new DateRange();
                bool rowsWritten = false;
                string parameterValue = BuildDateFilter(xmlData);
                dateRange.StartTime = Convert.ToDateTime(parameterValue.Split('&').FirstOrDefault<string>(), CultureInfo.InvariantCulture);
                // Adding one day and taking away one second moves an end of midnight to 23:59:59
                // of the same day, so that whole day is included.
                dateRange.EndTime = Convert.ToDateTime(parameterValue.Split('&').LastOrDefault<string>(), CultureInfo.InvariantCulture).AddDays(1.0).AddSeconds(-1.0);
                // The column names match the CREATE TABLE statements below, so WriteToDatabase can
                // map the columns one to one. Only SessionID is typed as int; the other columns
                // keep the default string type.
                DataTable dataTable = new DataTable();
                dataTable.TableName = "GetBounceMail_tbl";
                dataTable.Columns.Add("ConvID");
                dataTable.Columns.Add("Subject");
                dataTable.Columns.Add("Sender Address");
                dataTable.Columns.Add("To Address");
                dataTable.Columns.Add("Cc Recipients");
                dataTable.Columns.Add("Bcc Recipients");
                dataTable.Columns.Add("Created Date");
                dataTable.Columns.Add("Sent Date");
                dataTable.Columns.Add("Received Date");
                dataTable.Columns.Add("Bounced Date");
                dataTable.Columns.Add("Modified Date");
                dataTable.Columns.Add("HasAttachment");
                dataTable.Columns.Add("SessionID");
                dataTable.Columns["SessionID"].DataType = typeof(int);
                dataTable.Columns.Add("Refreshed On");
                List<string> stringList = new List<string>();
                // Top-level folders whose lower-cased display name is in this list are skipped, so
                // the names must stay in lower case.
                stringList.AddRange(new string[]
                {
          "drafts",
          "sent items",
          "archive",
          "deleted items",
          "calendar",
          "clutter",
          "conversation history",
          "contacts",
          "journal",
          "junk e-mail",
          "junk mail",
          "junk email",
          "notes",
          "outbox",
          "rss feeds",
          "sync issues",
          "conflicts",
          "local failures",
          "server failures",
          "tasks",
          "search folders",
          "unread mail",
          "top of information store",
          "quick step settings",
          "junk email",
          "conversation action settings"
                });
                // GetDatabaseSettings sets fromDatabase through ref: 0 is OLE DB, 1 is SQL Server
                // and 2 is SQLite, and Connection1 is cast to the matching connection type. For
                // any other value no table is checked or created, and the session id starts at 1.
                short fromDatabase = 0;
                int data_logging = 0;
                object maxSession = "";
                string Tablename = "GetBounceMail_tbl";
                DateTime now = DateTime.Now;
                // Computed once, so every row of this run, across all mailboxes, carries the same
                // refresh timestamp.
                object refreshedOn = ConvertValueToDbType(now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                object Connection1 = GetDatabaseSettings(ref fromDatabase);
                switch (fromDatabase)
                {
                    case 0:
                        {
                            OleDbConnection olkconn = (OleDbConnection)Connection1;
                            SqlConnection sqlConnection = new SqlConnection();
                            SQLiteConnection sqLiteConnection = new SQLiteConnection();
                            // DoesTableExistInDatabase takes one connection of each kind plus the
                            // kind number. The two kinds not in use are given new, unconfigured
                            // connections.
                            if (!DoesTableExistInDatabase(Tablename, sqlConnection, olkconn, sqLiteConnection, (short)0))
                            {
                                // A freshly created table is empty, so maxSession stays "" and the
                                // session id starts at 1.
                                using (OleDbCommand oleDbCommand = new OleDbCommand("CREATE TABLE [" + Tablename + "] ([ConvID] LONGTEXT, [Subject] LONGTEXT, [Sender Address] LONGTEXT, [To Address] LONGTEXT, [Cc Recipients] LONGTEXT, [Bcc Recipients] LONGTEXT, [Created Date] datetime, [Sent Date] datetime, [Received Date] datetime, [Bounced Date] datetime, [Modified Date] datetime, [HasAttachment] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", olkconn))
                                    oleDbCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                // On an existing table, the largest stored SessionID is read so
                                // the new run gets the next one.
                                using (OleDbCommand oleDbCommand = new OleDbCommand("select MAX([SessionID]) from " + Tablename, olkconn))
                                    maxSession = oleDbCommand.ExecuteScalar();
                            }
                            break;
                        }
                    case 1:
                        {
                            SqlConnection sqlConnection = (SqlConnection)Connection1;
                            OleDbConnection oleDbConnection = new OleDbConnection();
                            SQLiteConnection sqLiteConnection = new SQLiteConnection();
                            if (!DoesTableExistInDatabase(Tablename, sqlConnection, oleDbConnection, sqLiteConnection, (short)1))
                            {
                                using (SqlCommand sqlCommand = new SqlCommand("CREATE TABLE " + Tablename + " ([ConvID] [nvarchar] (max) NULL, [Subject] [nvarchar](max) NULL, [Sender Address] [nvarchar](max) NULL, [To Address] [nvarchar](max) NULL, [Cc Recipients] [nvarchar](max) NULL, [Bcc Recipients] [nvarchar](max)  NULL, [Created Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Received Date] [datetime] NULL, [Bounced Date] [datetime] NULL, [Modified Date] [datetime] NULL, [HasAttachment] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlConnection))
                                    sqlCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                using (SqlCommand sqlCommand = new SqlCommand("select MAX([SessionID]) from " + Tablename, sqlConnection))
                                    maxSession = sqlCommand.ExecuteScalar();
                            }
                            break;
                        }
                    case 2:
                        {
                            SqlConnection sqlConnection = new SqlConnection();
                            OleDbConnection oleDbConnection = new OleDbConnection();
                            SQLiteConnection sqLiteConnection = (SQLiteConnection)Connection1;
                            // fromDatabase is 2 in this branch, the same value the other branches
                            // pass as a literal.
                            if (!DoesTableExistInDatabase(Tablename, sqlConnection, oleDbConnection, sqLiteConnection, fromDatabase))
                            {
                                using (SQLiteCommand sqLiteCommand = new SQLiteCommand("CREATE TABLE " + Tablename + " ([ConvID] [nvarchar] NuLL, [Subject] [nvarchar] NULL, [Sender Address] [nvarchar] NULL, [To Address] [nvarchar] NULL, [Cc Recipients][nvarchar] NULL, [Bcc Recipients][nvarchar] NULL, [Created Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Received Date] [datetime] NULL, [Bounced Date] [datetime] NULL, [Modified Date] [datetime] NULL, [HasAttachment] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqLiteConnection))
                                    sqLiteCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                using (SQLiteCommand sqLiteCommand = new SQLiteCommand("select MAX([SessionID]) from " + Tablename, sqLiteConnection))
                                    maxSession = sqLiteCommand.ExecuteScalar();
                            }
                            break;
                        }
                }
                // The session id is MAX(SessionID)+1, so a stored maximum of 7 gives 8. A new
                // table leaves maxSession as "", and an empty table returns DBNull, whose ToString is
                // empty, so both cases start at 1.
                if (!string.IsNullOrEmpty(maxSession.ToString()))
                {
                    // int.Parse expects the scalar's text to be a whole number, and a non-numeric
                    // value throws into the outer catch.
                    data_logging = int.Parse(maxSession.ToString());
                    ++data_logging;
                }
                else
                    data_logging = 1;
                // Each string selected from Valuestore.RecipientCollection by GetHeaderKey is used
                // as the SMTP address of the mailbox to read.
                foreach (string str in ((IEnumerable<KeyValuePair<string, string[]>>)Valuestore.RecipientCollection).Select<KeyValuePair<string, string[]>, string>(new Func<KeyValuePair<string, string[]>, string>(DelegateCache.Instance.GetHeaderKey)))
                {
                    try
                    {
                        // Each mailbox gets a new service, so impersonation and headers set for
                        // one mailbox do not carry over to the next.
                        ExchangeService _instance = CreateExchangeService();
                        // Impersonation is set only when TryImpersonateUser returns true.
                        // Otherwise ImpersonatedUserId is cleared, and the calls run under the
                        // service's own identity.
                        if (TryImpersonateUser(_instance, str))
                        {
                            _instance.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, str);
                            try
                            {
                                // HttpHeaders is a dictionary, so the old value is removed first
                                // to keep Add from throwing on a duplicate key. Any failure here
                                // is ignored, and the calls go ahead without the header.
                                _instance.HttpHeaders.Remove("X-AnchorMailbox");
                                _instance.HttpHeaders.Add("X-AnchorMailbox", str);
                            }
                            catch
                            {
                            }
                        }
                        else
                            _instance.ImpersonatedUserId = (ImpersonatedUserId)null;
                        Collection<Microsoft.Exchange.WebServices.Data.Folder> collection = new Collection<Microsoft.Exchange.WebServices.Data.Folder>();
                        // One page of up to 1000 folders directly under the message folder root is
                        // read. The list is narrowed by IsNoteFolder, and the same view is reused
                        // below to test for subfolders.
                        Microsoft.Exchange.WebServices.Data.FolderView view = new Microsoft.Exchange.WebServices.Data.FolderView(1000, 0);
                        foreach (Microsoft.Exchange.WebServices.Data.Folder folder in ((IEnumerable<Microsoft.Exchange.WebServices.Data.Folder>)_instance.FindFolders(WellKnownFolderName.MsgFolderRoot, view).Folders).AsEnumerable<Microsoft.Exchange.WebServices.Data.Folder>().Where<Microsoft.Exchange.WebServices.Data.Folder>(new Func<Microsoft.Exchange.WebServices.Data.Folder, bool>(DelegateCache.Instance.IsNoteFolder)).Select<Microsoft.Exchange.WebServices.Data.Folder, Microsoft.Exchange.WebServices.Data.Folder>(new Func<Microsoft.Exchange.WebServices.Data.Folder, Microsoft.Exchange.WebServices.Data.Folder>(DelegateCache.Instance.ReturnFolder)))
                        {
                            try
                            {
                                if (!stringList.Contains(folder.DisplayName.ToLower()))
                                {
                                    collection.Add(folder);
                                    // Subfolders are added only when lstAnalyticsMailboxFolder
                                    // contains "messagefoldersrecursive" and the folder has at
                                    // least one child.
                                    if (Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive") && folder.FindFolders(view).TotalCount > 0)
                                        CollectSubFolders(folder, collection);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateBounceMail - II", ex.Message);
                            }
                        }
                        // One view is shared by all folders, and each FindConversation call reads
                        // the first page of up to 1000 conversations, kept only when
                        // HasNdrItemClass returns true.
                        ConversationIndexedItemView view1_1 = new ConversationIndexedItemView(1000, 0, OffsetBasePoint.Beginning);
                        foreach (Microsoft.Exchange.WebServices.Data.Folder folder in collection)
                        {
                            foreach (Microsoft.Exchange.WebServices.Data.Conversation conversation in ((IEnumerable<Microsoft.Exchange.WebServices.Data.Conversation>)_instance.FindConversation(view1_1, (FolderId)folder.Id.UniqueId)).AsEnumerable<Microsoft.Exchange.WebServices.Data.Conversation>().Where<Microsoft.Exchange.WebServices.Data.Conversation>(new Func<Microsoft.Exchange.WebServices.Data.Conversation, bool>(DelegateCache.Instance.HasNdrItemClass)))
                            {
                                try
                                {
                                    // Each conversation is fetched on its own, through a request
                                    // collection holding just that one id.
                                    Microsoft.Exchange.WebServices.Data.ConversationRequest conversationRequest1 = new Microsoft.Exchange.WebServices.Data.ConversationRequest();
                                    conversationRequest1.ConversationId = (ConversationId)conversation.Id.UniqueId;
                                    Collection<Microsoft.Exchange.WebServices.Data.ConversationRequest> source = new Collection<Microsoft.Exchange.WebServices.Data.ConversationRequest>();
                                    source.Add(conversationRequest1);
                                    Microsoft.Exchange.WebServices.Data.PropertySet propertySet = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[7]
                                    {
                                        (PropertyDefinitionBase) ItemSchema.TextBody,
                                        (PropertyDefinitionBase) ItemSchema.DateTimeReceived,
                                        (PropertyDefinitionBase) ItemSchema.DateTimeReceived,
                                        (PropertyDefinitionBase) EmailMessageSchema.From,
                                        (PropertyDefinitionBase) ItemSchema.InReplyTo,
                                        (PropertyDefinitionBase) EmailMessageSchema.Sender,
                                        (PropertyDefinitionBase) ItemSchema.IsFromMe
                                    });
                                    // GetConversationItems takes these as folders to ignore, so
                                    // items stored in them are left out of the conversation.
                                    Collection<Microsoft.Exchange.WebServices.Data.FolderId> folders = new Collection<Microsoft.Exchange.WebServices.Data.FolderId>()
                  {
                    (FolderId) WellKnownFolderName.DeletedItems,
                    (FolderId) WellKnownFolderName.Drafts,
                    (FolderId) WellKnownFolderName.Contacts,
                    (FolderId) WellKnownFolderName.ArchiveMsgFolderRoot,
                    (FolderId) WellKnownFolderName.JunkEmail,
                    (FolderId) WellKnownFolderName.Journal,
                    (FolderId) WellKnownFolderName.Tasks,
                    (FolderId) WellKnownFolderName.SearchFolders,
                    (FolderId) WellKnownFolderName.Outbox,
                    (FolderId) WellKnownFolderName.Notes
                  };
                                    // The nodes come in descending tree order and are reversed
                                    // below. The walk therefore runs in ascending tree order, and
                                    // the first item seen in a conversation creates its row.
                                    foreach (Microsoft.Exchange.WebServices.Data.GetConversationItemsResponse conversationItemsResponse in _instance.GetConversationItems((IEnumerable<Microsoft.Exchange.WebServices.Data.ConversationRequest>)source, propertySet, (IEnumerable<Microsoft.Exchange.WebServices.Data.FolderId>)folders, new ConversationSortOrder?(ConversationSortOrder.TreeOrderDescending)))
                                    {
                                        // convSeq restarts at 1 for each conversation response and
                                        // numbers the extra rows made for repeated bounces.
                                        int convSeq = 1;
                                        foreach (Microsoft.Exchange.WebServices.Data.ConversationNode conversationNode in ((IEnumerable<Microsoft.Exchange.WebServices.Data.ConversationNode>)conversationItemsResponse.Conversation.ConversationNodes).Reverse<Microsoft.Exchange.WebServices.Data.ConversationNode>())
                                        {
                                            try
                                            {
                                                // Only items whose received time falls inside the
                                                // date window are processed.
                                                foreach (Microsoft.Exchange.WebServices.Data.Item conversationItem in ((IEnumerable<Microsoft.Exchange.WebServices.Data.Item>)conversationNode.Items).AsEnumerable<Microsoft.Exchange.WebServices.Data.Item>().Where<Microsoft.Exchange.WebServices.Data.Item>(new Func<Microsoft.Exchange.WebServices.Data.Item, bool>(dateRange.IsReceivedWithinWindow)))
                                                {
                                                    // conversationFilter holds the current message, and
                                                    // its Matches predicates pick rows from dataTable
                                                    // for it. If an item is not an EmailMessage, the
                                                    // direct cast throws, and the rest of that node is
                                                    // skipped through the "III" log.
                                                    ConversationFilter conversationFilter = new ConversationFilter();
                                                    conversationFilter.eMail = (Microsoft.Exchange.WebServices.Data.EmailMessage)conversationItem;
                                                    // When no row matches, the item starts a new row.
                                                    // When a row exists, the item's class decides
                                                    // whether dates are updated or a bounce is recorded.
                                                    if (!dataTable.AsEnumerable().Any<DataRow>(new Func<DataRow, bool>(conversationFilter.MatchesConversationId)))
                                                    {
                                                        DataRow row = dataTable.NewRow();
                                                        row["ConvID"] = conversationFilter.eMail.ConversationId.UniqueId;
                                                        row["Subject"] = conversationFilter.eMail.Subject;
                                                        row["Sender Address"] = conversationFilter.eMail.Sender.Address;
                                                        string toList = string.Empty;
                                                        // Addresses are joined as "a, b, ", and TrimEnd
                                                        // takes off the trailing separator to give "a, b".
                                                        // No recipients give an empty string.
                                                        foreach (string address in ((IEnumerable<EmailAddress>)conversationFilter.eMail.ToRecipients).AsEnumerable<EmailAddress>().Select<EmailAddress, string>(new Func<EmailAddress, string>(DelegateCache.Instance.GetAddress)).ToArray<string>())
                                                            toList = toList + address + ", ";
                                                        string toAddresses = toList.TrimEnd(',', ' ');
                                                        string ccList = string.Empty;
                                                        foreach (string address in ((IEnumerable<EmailAddress>)conversationFilter.eMail.CcRecipients).AsEnumerable<EmailAddress>().Select<EmailAddress, string>(new Func<EmailAddress, string>(DelegateCache.Instance.GetAddressValue)).ToArray<string>())
                                                            ccList = ccList + address + ", ";
                                                        string ccAddresses = ccList.TrimEnd(',', ' ');
                                                        string bccList = string.Empty;
                                                        foreach (string address in ((IEnumerable<EmailAddress>)conversationFilter.eMail.BccRecipients).AsEnumerable<EmailAddress>().Select<EmailAddress, string>(new Func<EmailAddress, string>(DelegateCache.Instance.GetAddressText)).ToArray<string>())
                                                            bccList = bccList + address + ", ";
                                                        string bccAddresses = bccList.TrimEnd(',', ' ');
                                                        row["To Address"] = toAddresses;
                                                        row["Cc Recipients"] = ccAddresses;
                                                        row["Bcc Recipients"] = bccAddresses;
                                                        row["Created Date"] = ConvertValueToDbType(conversationFilter.eMail.DateTimeCreated, "System.DateTime");
                                                        row["Sent Date"] = ConvertValueToDbType(conversationFilter.eMail.DateTimeSent, "System.DateTime");
                                                        row["Received Date"] = ConvertValueToDbType(conversationFilter.eMail.DateTimeReceived, "System.DateTime");
                                                        row["Modified Date"] = ConvertValueToDbType(conversationFilter.eMail.LastModifiedTime, "System.DateTime");
                                                        // DateTime.MinValue marks a row as having no bounce
                                                        // yet, and the NDR branch checks for that marker.
                                                        row["Bounced Date"] = ConvertValueToDbType(DateTime.MinValue, "System.DateTime");
                                                        // The boolean is stored in a string column, so it is
                                                        // saved as its text form.
                                                        row["HasAttachment"] = conversationFilter.eMail.HasAttachments;
                                                        row["SessionID"] = data_logging;
                                                        row["Refreshed On"] = refreshedOn;
                                                        dataTable.Rows.Add(row);
                                                    }
                                                    else if (conversationFilter.eMail.ItemClass == "IPM.Note")
                                                    {
                                                        EnumerableRowCollection<DataRow> source1 = dataTable.AsEnumerable().Where<DataRow>(new Func<DataRow, bool>(conversationFilter.MatchesConversationIdAlt1));
                                                        ((IEnumerable<DataRow>)source1).First<DataRow>().SetField<object>("Sent Date", ConvertValueToDbType(conversationFilter.eMail.DateTimeSent, "System.DateTime"));
                                                        ((IEnumerable<DataRow>)source1).First<DataRow>().SetField<object>("Received Date", ConvertValueToDbType(conversationFilter.eMail.DateTimeReceived, "System.DateTime"));
                                                    }
                                                    else if (conversationFilter.eMail.ItemClass.Contains("REPORT.IPM.Note.NDR"))
                                                    {
                                                        // For a non-delivery report, the matched row's
                                                        // Bounced Date is read back. If it still holds the
                                                        // MinValue marker, the report's received time
                                                        // becomes the bounce date.
                                                        if (Convert.ToDateTime(((IEnumerable<DataRow>)dataTable.AsEnumerable().Where<DataRow>(new Func<DataRow, bool>(conversationFilter.MatchesConversationIdAlt2))).Select<DataRow, object>(new Func<DataRow, object>(DelegateCache.Instance.GetBouncedDate)).First<object>().ToString()) == DateTime.MinValue)
                                                        {
                                                            ((IEnumerable<DataRow>)dataTable.AsEnumerable().Where<DataRow>(new Func<DataRow, bool>(conversationFilter.MatchesConversationIdAlt3))).First<DataRow>().SetField<object>("Bounced Date", ConvertValueToDbType(conversationFilter.eMail.DateTimeReceived, "System.DateTime"));
                                                        }
                                                        else
                                                        {
                                                            // A later bounce in the same conversation gets a row
                                                            // of its own. The copy is made from the matched row
                                                            // and then given the new bounce date, so the matched
                                                            // row keeps its earlier one.
                                                            DataRow row = dataTable.NewRow();
                                                            // The copy takes all values from the first matching
                                                            // row, including its sent and received dates and
                                                            // session id.
                                                            EnumerableRowCollection<DataRow> dataRowCollection = dataTable.AsEnumerable().Where<DataRow>(new Func<DataRow, bool>(conversationFilter.MatchesConversationIdAlt4));
                                                            // Cloning the ItemArray gives the new row its own
                                                            // value array, so changing the copy leaves the
                                                            // matched row unchanged.
                                                            row.ItemArray = ((IEnumerable<DataRow>)dataRowCollection).First<DataRow>().ItemArray.Clone() as object[];
                                                            row.SetField<object>("Bounced Date", ConvertValueToDbType(conversationFilter.eMail.DateTimeReceived, "System.DateTime"));
                                                            // Adding "[FENNODEX]" and the sequence number keeps
                                                            // ConvID distinct. A conversation's first extra
                                                            // bounce gets suffix 1, and the next gets suffix 2.
                                                            row.SetField<string>("ConvID", conversationFilter.eMail.ConversationId.UniqueId + "[FENNODEX]" + convSeq);
                                                            dataTable.Rows.Add(row);
                                                            ++convSeq;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure here skips the rest of this node's
                                                // items, and the next node is still processed.
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateBounceMail - III", ex.Message);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here skips only this conversation, and any rows it
                                    // already added stay in the table.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateBounceMail - IV", ex.Message);
                                }
                            }
                            // Rows are written and cleared after each folder, so the duplicate
                            // check above only sees the current folder. rowsWritten records that at
                            // least one write happened.
                            if (dataTable.Rows.Count > 0)
                            {
                                // The table is written under its own name, which is the same name
                                // used in the CREATE TABLE and MAX queries above.
                                WriteToDatabase(Connection1, dataTable, dataTable.TableName);
                                dataTable.Rows.Clear();
                                rowsWritten = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateBounceMail - V", ex.Message);
                    }
                }
                // FillBounceMail runs only after at least one folder's rows were written, so a run
                // that finds no bounces does not call it.
                if (rowsWritten)
                    FillBounceMail(xmlData);
            }
            catch (Exception ex)
            {
                // Errors outside the per-mailbox loop, such as date parsing, database setup or
                // session id parsing, end the whole run here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateBounceMail - VI", ex.Message);
            }
        }
    }
}
