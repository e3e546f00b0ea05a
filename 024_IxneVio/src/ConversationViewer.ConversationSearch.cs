/*
 * Builds a per-user list of mail conversations that match a search filter, then stores them in a
 * database table. The method reads which database type GetDBConnection returned. It then creates
 * ConversationSearch_tbl if it is missing, or else reads the largest SessionID so this run gets
 * the next number. For each entry in lstProps it points the Exchange service at that mailbox,
 * searches Sent Items and then Inbox, and adds one row for each conversation not yet seen for that
 * user; subfolders go to SubFolderEnumeration with the same row table and ID list. Progress goes
 * to objStatusUpdater through the dispatcher, and a cancel request is checked before each user and
 * each item. Rows are written and reloaded only when at least one was found; otherwise
 * DataNotAvailable is called.
 */
namespace IxneVio
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Globalization;
    using System.Windows.Threading;
    using System.Data;
    using Pelvera.Office.Application;
    using Pelvera.Office.Application.Logging;
    using Pelvera.Office.Application.DataAccess.SQL;
    using Pelvera.Office.Application.UI;
    using System.Management.Automation;
    using System.Security;
    using Microsoft.Exchange.WebServices.Data;
    using System.Data.OleDb;
    using System.Data.Common;
    using System.Data.SqlClient;

    public partial class ConversationViewer : UserControl
    {
        /// <summary>
        /// UserName and Password play no part in the search itself; they are only passed on to
        /// LoadSearchConversation once rows have been written.
        /// </summary>
        private void EnumerateSearchConversation(string UserName, string Password)
        {
            try
            {
                // BeginInvoke queues the status text and the refresh button change on the
                // control's dispatcher and returns at once, so the catch only logs failures to
                // queue, not failures inside the action.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Connecting to the Service...");
                    btnRefresh.Visibility = Visibility.Visible;
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
            }

            int sessionID;
            short _DatabaseType = 0;
            string strTableName = "ConversationSearch_tbl";
            object objsessionid = "";
            // The first two parts of exceedVal, split on the literal "[VSS]" marker, are the two
            // arguments that GetUserSearch turns into the one filter used for every folder
            // searched below.
            string[] credentialsArray = exceedVal.Split(new string[] { "[VSS]" }, StringSplitOptions.None);
            SearchFilter searchFilterCollection = GetUserSearch(credentialsArray[0].ToString(), credentialsArray[1].ToString());
            ExchangeService service = GetExchangeService();
            // _DatabaseType is filled through ref; the branches below treat 0 as OLE DB, 1 as SQL
            // Server and 2 as SQLite, matching the cast each branch makes.
            object objConnection = GetDBConnection(ref _DatabaseType);
            // The timestamp is taken once, so every row of this run carries the same Refreshed On
            // value, and the invariant culture keeps the month-day order fixed whatever the
            // machine's settings.
            object objDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            if (_DatabaseType == 0)
            {
                 // Only the connection from GetDBConnection is cast here; the other two are new,
                 // unconfigured objects, passed because DoesTableExistInDatabase takes all three
                 // along with a type number matching this branch.
                 OleDbConnection oleDbConnection = (OleDbConnection)objConnection;
                SqlConnection sqlConnection = new SqlConnection();
                System.Data.SQLite.SQLiteConnection sQLiteConnection = new System.Data.SQLite.SQLiteConnection();
                // When the table is missing it is created with the same ten columns as tblMails
                // below, and objsessionid keeps its empty default, so this run becomes session 1.
                if (!DoesTableExistInDatabase(strTableName, sqlConnection, oleDbConnection, sQLiteConnection, 0))
                {
                    // Creation of new Table
                    using (OleDbCommand createCommand = new OleDbCommand("CREATE TABLE [" + strTableName + "] ([ConID] LONGTEXT, [Display Name] LONGTEXT, [Mail Address] LONGTEXT, [Subject] LONGTEXT, [Folder Name] LONGTEXT, [Folder Path] LONGTEXT, [Recent Activity Date] datetime, [ItemID] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", oleDbConnection))
                    {
                        createCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // MAX returns one row even on an empty table; its value is then DBNull, whose
                    // ToString is empty, which also leads to session 1.
                    using (OleDbCommand objHistoryCommand = new OleDbCommand("select MAX([SessionID]) from " + strTableName, oleDbConnection))
                    {
                        objsessionid = objHistoryCommand.ExecuteScalar();
                    }
                }
            }
            else if (_DatabaseType == 1)
            {
                SqlConnection sqlConnection = (SqlConnection)objConnection;
                OleDbConnection oleDbConnection = new OleDbConnection();
                System.Data.SQLite.SQLiteConnection sQLiteConnection = new System.Data.SQLite.SQLiteConnection();
                if (!DoesTableExistInDatabase(strTableName, sqlConnection, oleDbConnection, sQLiteConnection, 1))
                {
                    // The SQL Server schema uses nvarchar(max) where the OLE DB one uses LONGTEXT;
                    // column names and order are the same in all three branches.
                    using (SqlCommand createCommand = new SqlCommand("CREATE TABLE " + strTableName + " ([ConID] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [Folder Name][nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Recent Activity Date] [datetime] NULL, [ItemID] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlConnection))
                    {
                        createCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand objHistoryCommand = new SqlCommand("select MAX([SessionID]) from " + strTableName, sqlConnection))
                    {
                        objsessionid = objHistoryCommand.ExecuteScalar();
                    }
                }
            }
            else if (_DatabaseType == 2)
            {
                SqlConnection sqlConnection = new SqlConnection();
                OleDbConnection oleDbConnection = new OleDbConnection();
                System.Data.SQLite.SQLiteConnection sQLiteConnection = (System.Data.SQLite.SQLiteConnection)objConnection;
                if (!DoesTableExistInDatabase(strTableName, sqlConnection, oleDbConnection, sQLiteConnection, 2))
                {
                    // The SQLite schema keeps the same names and order, with plain nvarchar
                    // columns.
                    using (var createCommand = new System.Data.SQLite.SQLiteCommand("CREATE TABLE " + strTableName + " ([ConID] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Mail Address][nvarchar] NULL, [Subject] [nvarchar] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Recent Activity Date] [datetime] NULL, [ItemID] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sQLiteConnection))
                    {
                        createCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (System.Data.SQLite.SQLiteCommand objHistoryCommand = new System.Data.SQLite.SQLiteCommand("select MAX([SessionID]) from " + strTableName, sQLiteConnection))
                    {
                        objsessionid = objHistoryCommand.ExecuteScalar();
                    }
                }
            }

            // Worked example: if the table's largest SessionID is 4, the string is "4" and this
            // run uses 5; a newly created table, a DBNull result or an unrecognised database type
            // leave the string empty and give 1.
            if (!string.IsNullOrEmpty(objsessionid.ToString()))
            {
                sessionID = int.Parse(objsessionid.ToString());
                sessionID++;
            }
            else
                sessionID = 1;

            // The in-memory table mirrors the database columns by name; rows from every user and
            // folder collect here and are written in one call at the end.
            DataTable tblMails = new DataTable();
            tblMails.Columns.Add("ConID", typeof(string));
            tblMails.Columns.Add("Display Name", typeof(string));
            tblMails.Columns.Add("Mail Address", typeof(string));
            tblMails.Columns.Add("Subject", typeof(string));
            tblMails.Columns.Add("Folder Name", typeof(string));
            tblMails.Columns.Add("Folder Path", typeof(string));
            tblMails.Columns.Add("Recent Activity Date", typeof(DateTime));
            tblMails.Columns.Add("ItemID", typeof(string));
            tblMails.Columns.Add("SessionID", typeof(int));
            tblMails.Columns.Add("Refreshed On", typeof(string));

            // Each lstProps entry gives a display name (FieldName) and a mailbox address
            // (FieldValue); a failure for one user is logged by the outer catch and the loop moves
            // on to the next user.
            foreach (ConversationFilterValue conFilter in lstProps)
            {
                try
                {
                    try
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Processing Folders of " + conFilter.FieldName);
                        }));

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
                    }
                    // A cancel request is passed to CancelProcess; the isProcessEnded check below
                    // then decides whether this user is processed or the user loop ends.
                    if (objStatusUpdater.IsCancelRequested == true)
                    {
                        objStatusUpdater.CancelProcess();
                    }
                    if (!isProcessEnded)
                    {
                        // lstConID is new for each user, so the same conversation can appear once
                        // per user; within one user it is shared by reference with
                        // SubFolderEnumeration.
                        List<string> lstConID = new List<string>();
                        // When impersonation of the user is possible, requests run as that mailbox
                        // and X-AnchorMailbox is set to the same address. Remove comes before Add
                        // so a header left from the previous user is replaced rather than
                        // duplicated. Otherwise impersonation and the header are cleared and the
                        // user is skipped, unless it is the connecting account, whose own folders
                        // are then searched.
                        bool IsUserAvailable = CheckImpersonation(service, conFilter.FieldValue);
                        // The extended property with tag 26293, typed as a string array, is added
                        // to the property set used both to bind the folders and to find items in
                        // them.
                        ExtendedPropertyDefinition extPropertyDefinition = new ExtendedPropertyDefinition(26293, MapiPropertyType.StringArray);

                        if (IsUserAvailable)
                        {
                            service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, conFilter.FieldValue);
                            try
                            {
                                service.HttpHeaders.Remove("X-AnchorMailbox");
                                service.HttpHeaders.Add("X-AnchorMailbox", conFilter.FieldValue);
                            }
                            catch { }
                        }
                        else
                        {
                            service.ImpersonatedUserId = null;
                            try
                            {
                                service.HttpHeaders.Remove("X-AnchorMailbox");
                            }
                            catch { }
                            if (!string.Equals(conFilter.FieldValue, MailSuite.Support.Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }

                        int offset = 0;
                        // Each folder is queried once, with a page of 1000 starting at offset 0,
                        // so at most the first 1000 matching items in a folder are looked at.
                        ItemView view = new ItemView(1000, offset);
                        PropertySet properties = new PropertySet(BasePropertySet.FirstClassProperties);
                        properties.Add(extPropertyDefinition);
                        view.PropertySet = properties;
                        // Sent Items is searched before Inbox, so a conversation found in both is
                        // recorded with Sent Items as its folder.
                        Folder sentItems = Folder.Bind(service, WellKnownFolderName.SentItems, properties);

                        #region Sent Items
                        // Send the query to the service and put the response in the results object.
                        FindItemsResults<Item> results = sentItems.FindItems(searchFilterCollection, view);
                        // totalCount only feeds the progress text. The Where filter is evaluated
                        // lazily as items are enumerated and the inner check repeats it, so once a
                        // conversation is added, its later items in these results are skipped.
                        int totalCount = results.Where(m => !lstConID.Contains(m.ConversationId.UniqueId)).Select(x => x.ConversationId).Distinct().Count();
                        int myCount = 0;
                        foreach (Item item in results.Where(m => !lstConID.Contains(m.ConversationId.UniqueId)))
                        {
                            if (!lstConID.Contains(item.ConversationId.UniqueId))
                            {
                                try
                                {
                                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        // myCount is incremented inside the queued action, so the
                                        // number shown advances when the dispatcher runs it, not
                                        // when the item is processed.
                                        objStatusUpdater.OnProcessStatusUpdate("Processing 'Sent Items' of " + conFilter.FieldName + "\nCurrent Item " + (++myCount) + " of " + totalCount);
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
                                }
                                try
                                {
                                    if (objStatusUpdater.IsCancelRequested == true)
                                    {
                                        objStatusUpdater.CancelProcess();
                                    }
                                    if (!isProcessEnded)
                                    {
                                        // The ID is recorded before the conversation is fetched,
                                        // so if the fetch below throws, the catch logs it and that
                                        // conversation is not tried again in later folders for
                                        // this user.
                                        lstConID.Add(item.ConversationId.UniqueId);
                                        DataRow drNew = tblMails.NewRow();
                                        drNew["ConID"] = item.ConversationId.UniqueId;
                                        drNew["Display Name"] = conFilter.FieldName;
                                        drNew["Mail Address"] = conFilter.FieldValue;
                                        drNew["Folder Name"] = sentItems.DisplayName;
                                        // Folder Path is the folder's display name after a single
                                        // backslash; a folder shown as Sent Items gives \Sent
                                        // Items.
                                        drNew["Folder Path"] = @"\" + sentItems.DisplayName;
                                        ConversationId convId = item.ConversationId;
                                        PropertySet pSet = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.TextBody, ItemSchema.DateTimeReceived, ItemSchema.DateTimeReceived, EmailMessageSchema.From, ItemSchema.InReplyTo, EmailMessageSchema.Sender, ItemSchema.IsFromMe);

                                        Collection<FolderId> folderIdCollection = new Collection<FolderId>
                                            {
                                                WellKnownFolderName.Contacts,
                                                WellKnownFolderName.Calendar
                                            };
                                        // The fourth argument lists folders whose items are left
                                        // out of the conversation, here Contacts and Calendar;
                                        // with TreeOrderDescending the first node holds the newest
                                        // message and the last node the oldest.
                                        ConversationResponse conResponse = service.GetConversationItems(convId, pSet, null, folderIdCollection, ConversationSortOrder.TreeOrderDescending);
                                        EmailMessage latestMsg = conResponse.ConversationNodes.First().Items.FirstOrDefault() as EmailMessage;
                                        // ItemID and Recent Activity Date come from the newest
                                        // message, while the Subject comes from the oldest one,
                                        // which started the thread.
                                        drNew["ItemID"] = latestMsg.Id.UniqueId;
                                        drNew["Recent Activity Date"] = latestMsg.DateTimeReceived;
                                        EmailMessage firstMsg = conResponse.ConversationNodes.Last().Items.FirstOrDefault() as EmailMessage;
                                        // Each single quote is doubled, so a subject reading it's
                                        // done is stored as it''s done.
                                        drNew["Subject"] = firstMsg.Subject.Replace("'", "''");
                                        drNew["SessionID"] = sessionID;
                                        drNew["Refreshed On"] = objDate;
                                        tblMails.Rows.Add(drNew);
                                    }
                                    else
                                    {
                                        // This break only leaves the Sent Items loop;
                                        // SubFolderEnumeration and the Inbox search still run, and
                                        // the user loop ends at the next isProcessEnded check.
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSearchConversation - I", ex.Message);
                                }
                            }
                        }

                        // Subfolders are handed off only when Sent Items reports any; the same
                        // table, ID list, session number and timestamp are passed, so their rows
                        // join this run.
                        if (sentItems.ChildFolderCount > 0)
                        {
                            SubFolderEnumeration(service, sentItems, ref tblMails, ref lstConID, searchFilterCollection, conFilter.FieldValue, conFilter.FieldName, sessionID, objDate);
                        }
                        #endregion
                        #region "Inbox"
                        try
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Processing 'Inbox' of " + conFilter.FieldName);
                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
                        }
                        // Inbox is bound with the same property set and searched with the same
                        // filter and view, so the 1000-item limit applies here too.
                        Folder inbox = Folder.Bind(service, WellKnownFolderName.Inbox, properties);
                        FindItemsResults<Item> results1 = inbox.FindItems(searchFilterCollection, view);
                        // Conversations already in lstConID, such as those taken from Sent Items,
                        // are filtered out before counting.
                        int totCount = results1.Where(m => !lstConID.Contains(m.ConversationId.UniqueId)).Select(x => x.ConversationId).Distinct().Count();
                        int iCount = 0;
                        foreach (Item item in results1.Where(m => !lstConID.Contains(m.ConversationId.UniqueId)))
                        {
                            if (!lstConID.Contains(item.ConversationId.UniqueId))
                            {
                                try
                                {
                                    if (objStatusUpdater.IsCancelRequested == true)
                                    {
                                        objStatusUpdater.CancelProcess();
                                    }
                                    if (!isProcessEnded)
                                    {
                                        // Unlike the Sent Items loop, the cancel check and the ID
                                        // record come before the progress update is queued; the
                                        // row itself is built the same way.
                                        lstConID.Add(item.ConversationId.UniqueId);
                                        try
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                objStatusUpdater.OnProcessStatusUpdate("Processing 'Inbox' of " + conFilter.FieldName + "\nCurrent Item " + (++iCount) + " of " + totCount);
                                            }));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
                                        }
                                        DataRow drNew = tblMails.NewRow();
                                        drNew["ConID"] = item.ConversationId.UniqueId;
                                        drNew["Display Name"] = conFilter.FieldName;
                                        drNew["Mail Address"] = conFilter.FieldValue;
                                        drNew["Folder Name"] = inbox.DisplayName;
                                        drNew["Folder Path"] = @"\" + inbox.DisplayName;
                                        ConversationId convId = item.ConversationId;
                                        PropertySet pSet = new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.TextBody, ItemSchema.DateTimeReceived, ItemSchema.DateTimeReceived, EmailMessageSchema.From, ItemSchema.InReplyTo, EmailMessageSchema.Sender, ItemSchema.IsFromMe);

                                        Collection<FolderId> folderIdCollection = new Collection<FolderId>
                                            {
                                                WellKnownFolderName.Contacts,
                                                WellKnownFolderName.Calendar
                                            };
                                        // The same fetch as for Sent Items: Contacts and Calendar
                                        // are excluded, and the newest message leads the node
                                        // list.
                                        ConversationResponse conResponse = service.GetConversationItems(convId, pSet, null, folderIdCollection, ConversationSortOrder.TreeOrderDescending);
                                        EmailMessage latestMsg = conResponse.ConversationNodes.First().Items.FirstOrDefault() as EmailMessage;
                                        drNew["ItemID"] = latestMsg.Id.UniqueId;
                                        drNew["Recent Activity Date"] = latestMsg.DateTimeReceived;
                                        EmailMessage firstMsg = conResponse.ConversationNodes.Last().Items.FirstOrDefault() as EmailMessage;
                                        drNew["Subject"] = firstMsg.Subject.Replace("'", "''");
                                        drNew["SessionID"] = sessionID;
                                        drNew["Refreshed On"] = objDate;
                                        tblMails.Rows.Add(drNew);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSearchConversation - II", ex.Message);
                                }
                            }
                        }

                        // Inbox subfolders go through SubFolderEnumeration with the same shared
                        // table, ID list, session number and timestamp.
                        if (inbox.ChildFolderCount > 0)
                        {
                            SubFolderEnumeration(service, inbox, ref tblMails, ref lstConID, searchFilterCollection, conFilter.FieldValue, conFilter.FieldName, sessionID, objDate);
                        }

                        #endregion
                    }
                    else
                    {
                        // Once the process has ended, no further users are processed.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the per-item catches, such as a failed bind or search, skip
                    // only the rest of this user.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSearchConversation - III", ex.Message);
                }
            }
            // An empty run writes nothing, so its session number is never stored and the next run
            // computes the same number again.
            if (tblMails.Rows.Count > 0)
            {
                WritetoDatabase(objConnection, tblMails, strTableName);
                LoadSearchConversation(UserName, Password);
            }
            else
            {
                DataNotAvailable();
            }
        }
    }
}
