/*
 * Lists mail conversations from Exchange mailbox folders in a WPF data grid, keeps them in one of
 * three database kinds, and supplies related helpers. SubFolderEnumeration searches every folder
 * below a start folder and adds one DataTable row per conversation not seen before, stamped with a
 * session ID and time. WritetoDatabase writes a DataTable to SQL Server, OLE DB or SQLite,
 * choosing the branch from the connection object's ToString() text. LoadSearchConversation and
 * ColumnHyperlink_Click instead use the code 0, 1 or 2 that GetDBConnection returns: the first
 * reads the newest session's rows into the grid, and the second opens one of those rows in a
 * dialog. Most methods catch their own exceptions and log or swallow them, so failures surface as
 * empty results, false or null rather than as thrown errors.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Pelvera.ReportServices;
using SPOnlineReporter;
using System.Text;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using Pelvera.Office.Application.Support;
using System.Xml.Linq;
using System.Xml;
using MailSuite.Support;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.Portal;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Management.Automation.Remoting;
using System.Data.SQLite;
using Pelvera.Office.Application;
using System.Net;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationViewer.xaml
    /// </summary>
    public partial class ConversationViewer : UserControl
    {
        /// <summary>
        /// Fills grdUser with the rows of the newest search session in ConversationSearch_tbl. The
        /// query runs on the calling thread, while all grid changes are queued to the dispatcher.
        /// When the query returns no rows, the grid is left exactly as it was.
        /// </summary>
        private void LoadSearchConversation(string UserName, string Password)
        {
            try
            {
                // BeginInvoke only queues the status update and returns at once, so the catch
                // below sees only errors in queuing the update, not errors thrown by the update
                // itself.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Preparing to Display the Records");
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSearchConversation - 0", ex.Message);
            }

            // _dbType starts at 0 and is passed by ref to GetDBConnection, which sets the real
            // code: 0 means OleDb, 1 means SQL Server and 2 means SQLite. Any other value matches
            // no branch, so no query runs and grdTable stays empty.
            short _dbType = 0;
            string[] columnNames = { };
            DataTable grdTable = new DataTable();
            string TableName = "ConversationSearch_tbl";
            // If reading the settings fails, connection is an empty string, and the cast in the
            // chosen branch throws InvalidCastException, which the outer catch logs.
            object connection = GetDBConnection(ref _dbType);
            System.Threading.Thread.Sleep(1000);
            try
            {
                if (_dbType == 0)
                {
                    OleDbConnection oledbConnection = (OleDbConnection)connection;
                    // The subquery picks the largest SessionID, so only rows written by the latest
                    // run are shown. For example, with stored SessionIDs 3, 3 and 5, only the row
                    // with 5 is returned.
                    using (OleDbCommand cmd = new OleDbCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + " )", oledbConnection))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                else if (_dbType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlCommand cmd = new SqlCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + " )", sqlConnection))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                else if (_dbType == 2)
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)connection;
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + " )", sqliteConnection))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                if (grdTable.Rows.Count > 0)
                {
                    // The four bookkeeping columns are left out of the visible grid. They stay in
                    // grdTable, and so also in exportdatatable below.
                    columnNames = grdTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "SessionID" && x.ColumnName != "Refreshed On" && x.ColumnName != "ConID" && x.ColumnName != "ItemID").Select(x => x.ColumnName).ToArray();

                    // This action runs later on the dispatcher thread and captures grdTable and
                    // columnNames. An exception thrown inside it is raised there, not in the
                    // surrounding try.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        grdUser.Visibility = Visibility.Visible;
                        // Columns and ItemsSource are reset before the rebuild, so loading the
                        // grid again does not stack a second set of columns.
                        grdUser.Columns.Clear();
                        grdUser.ItemsSource = null;
                        foreach (string columnName in columnNames)
                        {
                            var cc = new DataGridTextColumn();
                            cc.Header = columnName;
                            cc.Binding = new System.Windows.Data.Binding(columnName);
                            // Each column is sized to its cells but clamped between 150 and 300
                            // pixels. Longer text wraps in both the display style and the editing
                            // style set below.
                            cc.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                            cc.MaxWidth = 300;
                            cc.MinWidth = 150;
                            Style stt = new Style(typeof(TextBlock));
                            stt.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                            cc.ElementStyle = stt;
                            Style stt1 = new Style(typeof(TextBox));
                            stt1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                            cc.EditingElementStyle = stt1;

                            grdUser.Columns.Add(cc);
                        }
                        // The template column is added after all data columns.
                        // ColumnHyperlink_Click looks up a row by matching the clicked Hyperlink's
                        // Tag against the ItemID column, so that is the value the Tag has to
                        // carry.
                        var dgtc = new DataGridTemplateColumn();
                        dgtc.CellTemplate = (DataTemplate)grdExpanderConv.Resources["HyperTemplate"];
                        dgtc.CellStyle = (Style)grdExpanderConv.Resources["hyperDataColumn"];
                        dgtc.MaxWidth = 150;
                        dgtc.MinWidth = 100;
                        grdUser.Columns.Add(dgtc);

                        DataView dvv = grdTable.DefaultView;
                        // DataView.Sort needs a column named "Display Name" in the table, or
                        // setting it throws.
                        dvv.Sort = "Display Name asc";
                        grdUser.ItemsSource = dvv;

                        // exportdatatable is a copy in the sorted order, and it includes the
                        // hidden bookkeeping columns.
                        exportdatatable = dvv.ToTable();

                        if (noData == true)
                        {
                            ControlRearrange();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadConversation - I", ex.Message);
            }
        }

        /// <summary>
        /// Searches every folder below myFolder with srchfilter and adds one row to grdTable for
        /// each conversation that is not already in lstConvID. Both are passed by ref, so rows and
        /// seen IDs build up across calls. Each row is stamped with SessionId and TimesNow, and
        /// LoadSearchConversation later selects rows by the largest SessionID.
        /// </summary>
        private void SubFolderEnumeration(ExchangeService service, Folder myFolder, ref DataTable grdTable, ref List<string> lstConvID, SearchFilter srchfilter, string mailAddress, string DisplayName, int SessionId, Object TimesNow)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Processing subfolders of " + DisplayName);
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - I", ex.Message);
            }
            try
            {
                // This extended property is requested on the folders, then read per folder with
                // TryGetProperty into the Folder Path column.
                ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                int iItemsToReturn = 0;
                // The view has a page size of 1000 and an offset of 0. Only this first page is
                // read from FindItems, so at most 1000 matching items per folder are looked at.
                ItemView view = new ItemView(1000, iItemsToReturn);
                var propSet = new PropertySet(BasePropertySet.FirstClassProperties);
                propSet.Add(PR_FOLDER_PATH);
                view.PropertySet = propSet;

                // A deep traversal returns descendants at every level but not myFolder itself. The
                // page size of 1000 caps how many folders a single FindFolders call returns.
                FolderView findFolderView = new FolderView(1000);
                findFolderView.Traversal = FolderTraversal.Deep;
                var propSet1 = new PropertySet(BasePropertySet.FirstClassProperties);
                propSet1.Add(PR_FOLDER_PATH);
                findFolderView.PropertySet = propSet1;

                foreach (Folder trg in myFolder.FindFolders(findFolderView))
                {
                    FindItemsResults<Item> findResults = trg.FindItems(srchfilter, view);
                    // A cancel request is passed to CancelProcess. The loops themselves stop only
                    // according to isProcessEnded.
                    if (objStatusUpdater.IsCancelRequested)
                    {
                        objStatusUpdater.CancelProcess();
                    }
                    // When isProcessEnded is true, this folder's search results are skipped,
                    // though FindItems has already run for it.
                    if (isProcessEnded == false)
                    {
                        foreach (Item mail in findResults)
                        {
                            // An item whose conversation is already listed is skipped, and the walk
                            // of this folder's results goes on. The list is shared across
                            // folders and calls through the ref parameter, so a conversation found
                            // earlier is never added twice.
                            if (lstConvID.Contains(mail.ConversationId.UniqueId))
                            {
                                continue;
                            }

                            try
                            {
                                // The cancel check is repeated for each item, so a long folder can
                                // be stopped partway through.
                                if (objStatusUpdater.IsCancelRequested)
                                {
                                    objStatusUpdater.CancelProcess();
                                }
                                if (isProcessEnded == false)
                                {
                                    // The conversation ID is recorded before its details are
                                    // fetched. If a later step throws, no row is added, and the ID
                                    // stays listed, so later folders skip that conversation.
                                    lstConvID.Add(mail.ConversationId.UniqueId);
                                    DataRow dr = grdTable.NewRow();
                                    dr["ConID"] = mail.ConversationId.UniqueId;
                                    dr["Display Name"] = DisplayName;
                                    dr["Mail Address"] = mailAddress;
                                    dr["Folder Name"] = trg.DisplayName;
                                    object val;
                                    // When the folder path property is absent, an empty string is
                                    // stored rather than leaving the cell unset.
                                    if (trg.TryGetProperty(PR_FOLDER_PATH, out val))
                                    {
                                        dr["Folder Path"] = val;
                                    }
                                    else
                                    {
                                        dr["Folder Path"] = "";
                                    }
                                    ConversationId cid = mail.ConversationId.UniqueId;
                                    // Contacts and Calendar are passed as folders to ignore, so
                                    // items in them are left out of the conversation nodes. The
                                    // nodes arrive in TreeOrderDescending order.
                                    ConversationResponse conversationResponse = service.GetConversationItems(cid, new PropertySet(BasePropertySet.FirstClassProperties, ItemSchema.TextBody, ItemSchema.DateTimeReceived, ItemSchema.DateTimeReceived, EmailMessageSchema.From, ItemSchema.InReplyTo, EmailMessageSchema.Sender, ItemSchema.IsFromMe), null, new Collection<FolderId>() { WellKnownFolderName.Contacts, WellKnownFolderName.Calendar }, ConversationSortOrder.TreeOrderDescending);

                                    // The first node's first item supplies ItemID and Recent
                                    // Activity Date. If that item is not an EmailMessage, "as"
                                    // yields null, the next line throws, and the inner catch logs
                                    // the error and skips the row.
                                    EmailMessage firstMail = conversationResponse.ConversationNodes.First().Items.FirstOrDefault() as EmailMessage;

                                    dr["ItemID"] = firstMail.Id.UniqueId;
                                    dr["Recent Activity Date"] = firstMail.DateTimeReceived;

                                    // The subject comes from the first item of the last node, not
                                    // from the item that supplied ItemID.
                                    EmailMessage emailMessage = conversationResponse.ConversationNodes.Last().Items.FirstOrDefault() as EmailMessage;

                                    // Each single quote is doubled. For example, a subject of It's
                                    // done is stored as It''s done.
                                    dr["Subject"] = emailMessage.Subject.Replace("'", "''");

                                    dr["SessionID"] = SessionId;
                                    dr["Refreshed On"] = TimesNow;
                                    grdTable.Rows.Add(dr);
                                }
                                else
                                {
                                    // break leaves only the item loop. The outer folder loop
                                    // continues, and its own isProcessEnded check skips the
                                    // remaining folders.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one item is logged, and the walk continues with the
                                // next item.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - II", ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SubFolderEnumeration - III", ex.Message);
            }
        }

        /// <summary>
        /// Opens a modal MailConversation window for the grid row whose ItemID equals the clicked
        /// Hyperlink's Tag, limited to the newest session as in LoadSearchConversation.
        /// </summary>
        public void ColumnHyperlink_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // A null Tag makes ToString() throw, and the catch below logs it, so no dialog
                // opens.
                var btn = ((Hyperlink)sender).Tag;
                var ConvID = btn.ToString();
                DataTable grdTable = new DataTable();
                short _dbType = 0;
                string TableName = "ConversationSearch_tbl";
                object connection = GetDBConnection(ref _dbType);
                // The dbType codes and casts match those in LoadSearchConversation. An unknown
                // code leaves grdTable empty, and the dialog still opens with no rows.
                if (_dbType == 0)
                {
                    OleDbConnection oledbConnection = (OleDbConnection)connection;
                    using (OleDbCommand cmd = new OleDbCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + ") and [ItemID] = ?", oledbConnection))
                    {
                        // OleDb binds parameters by position to "?", so the name given here is not
                        // used for matching. The SQL Server and SQLite commands bind by the name
                        // @ItemID.
                        cmd.Parameters.AddWithValue("@ItemID", ConvID);
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                else if (_dbType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlCommand cmd = new SqlCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + ") and [ItemID] = @ItemID", sqlConnection))
                    {
                        cmd.Parameters.AddWithValue("@ItemID", ConvID);
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                else if (_dbType == 2)
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)connection;
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from " + TableName + " where [SessionID] IN (select MAX([SessionID]) from " + TableName + ") and [ItemID] = @ItemID", sqliteConnection))
                    {
                        cmd.Parameters.AddWithValue("@ItemID", ConvID);
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            da.Fill(grdTable);
                        }
                    }
                }
                // The query's rows go in as the third argument and an empty DataTable as the
                // second. The window is created even when no row matched.
                MailConversation mailpreview = new MailConversation(ConvID, new DataTable(), grdTable, "");

                // Setting an owner keeps the dialog tied to this control's window, and ShowDialog
                // blocks until the user closes it.
                mailpreview.Owner = Window.GetWindow(this);
                mailpreview.ShowInTaskbar = false;
                mailpreview.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ColumnHyperlink_Click", ex.Message);
            }
        }

        /// <summary>
        /// Returns a PowerShell runspace for the remote Exchange endpoint, using the credentials in
        /// Valuestore. Returns null if any step throws, since myRS starts as null and the catch
        /// only logs.
        /// </summary>
        public Runspace GetServiceRunspace()
        {
            Runspace myRS = null;
            try
            {
                // PSCredential takes a SecureString, so the stored plain password is copied into
                // one character by character. An empty password gives an empty SecureString.
                var password = new SecureString();
                string pwd = Valuestore.Password;
                for (int x = 0; x < pwd.Length; x++)
                {
                    password.AppendChar(pwd[x]);
                }
                var Creds = new PSCredential(Valuestore.UserName, password);

                // ConnectionInfo and Creds are passed on only in the non-MFA branch below.
                WSManConnectionInfo ConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Creds);
                // Without MFA a new runspace is opened on every call. With MFA the runspace is
                // cached in Valuestore.RegularRunspace and reused, and it is only replaced by a new
                // connection if it was closed.
                if (Valuestore.UseMFA == false)
                {
                    // myRS is always null at this point because it was set just above, so every
                    // non-MFA call opens a new runspace. If OpenRunspace leaves it null, the state
                    // check on the next line throws, and the method returns null.
                    if (myRS == null)
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out myRS, ConnectionInfo, "");

                    // Only the Closed state causes a reopen. A runspace in any other state is
                    // returned as it is.
                    if (myRS.RunspaceStateInfo.State == RunspaceState.Closed)
                        myRS.Open();
                }
                else
                {
                    string ErrorMsg = string.Empty;

                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref ErrorMsg, out myRS, "");
                        Valuestore.RegularRunspace = myRS;
                    }
                    else
                    {
                        myRS = Valuestore.RegularRunspace;

                        // The cached runspace is replaced only when it is Closed. In any other
                        // state it is reused.
                        if (myRS.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref ErrorMsg, out myRS, "");
                            Valuestore.RegularRunspace = myRS;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetServiceRunspace", ex.Message);
            }

            return myRS;
        }

        /// <summary>
        /// Returns true when the system default proxy has a non-empty absolute URI. Any exception,
        /// for example when no proxy address is set, gives false.
        /// </summary>
        public bool getproxy()
        {
            bool ret = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Counts the "number unit" entries in lstItem that are at least as long as Comparer, and
        /// returns that count. For each match it takes the next date from lstDatetime in order and
        /// adds the list of formatted dates to lstItemSelection under ConCode.
        /// </summary>
        private int GetNumCount(List<string> lstItem, string Comparer, List<DateTime> lstDatetime, string ConCode)
        {
            int Rtrn = 0;
            string[] lstvalue = new string[0];
            string seletctedResult = ";";
            try
            {
                foreach (string item in lstItem)
                {
                    // Entries are comma-separated pieces such as "2 weeks,3 days", and Comparer
                    // has the form "number unit" such as "1 days". Each piece is split on spaces,
                    // taking the number at index 0 and the unit at index 1.
                    string[] subvalue = item.Split(',');
                    string[] compValue = Comparer.Split(' ');
                    compValue[1] = compValue[1].Trim();
                    foreach (var subitem in subvalue)
                    {
                        // A piece counts when its unit is coarser than Comparer's unit, or when
                        // the units are equal and its number is greater than or equal to
                        // Comparer's. For example, with Comparer "2 days", the piece "3 days"
                        // counts because 3 >= 2, "5 hrs" does not, and "1 weeks" counts.
                        // Comparer's unit must be plural (mins, hrs, days or weeks), while pieces
                        // also accept the singular form.
                        if (subitem.Split(' ')[1] == "weeks" || subitem.Split(' ')[1] == "week")
                        {
                            if (compValue[1] == "mins" || compValue[1] == "hrs" || compValue[1] == "days")
                            {
                                // Rtrn is both the running count and the index into lstDatetime.
                                // The n-th match takes date n, whatever lstItem entry it came
                                // from, so lstDatetime needs at least as many dates as there are
                                // matches.
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                            else if (compValue[1] == "weeks" && Convert.ToInt32(subitem.Split(' ')[0]) >= Convert.ToInt32(compValue[0]))
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                        }
                        else if (subitem.Split(' ')[1] == "days" || subitem.Split(' ')[1] == "day")
                        {
                            if (compValue[1] == "mins" || compValue[1] == "hrs")
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                            else if (compValue[1] == "days" && Convert.ToInt32(subitem.Split(' ')[0]) >= Convert.ToInt32(compValue[0]))
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                        }
                        else if (subitem.Split(' ')[1] == "hrs" || subitem.Split(' ')[1] == "hr")
                        {
                            if (compValue[1] == "mins")
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                            else if (compValue[1] == "hrs" && Convert.ToInt32(subitem.Split(' ')[0]) >= Convert.ToInt32(compValue[0]))
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                        }
                        else if (subitem.Split(' ')[1] == "mins" || subitem.Split(' ')[1] == "min")
                        {
                            if (compValue[1] == "mins" && Convert.ToInt32(subitem.Split(' ')[0]) >= Convert.ToInt32(compValue[0]))
                            {
                                seletctedResult = seletctedResult + Convert.ToDateTime(lstDatetime[Rtrn]).ToString("dd-MMM-yyyy HH:mm:ss") + ";";
                                Rtrn = Rtrn + 1;
                            }
                        }
                    }
                }
                // The dates are joined as ";d1;d2;" and then trimmed and split into an array. With
                // no matches, ";" trims to "", and Split gives one empty string rather than an
                // empty array.
                lstvalue = seletctedResult.Trim(new Char[] { ';' }).Split(';');
                // If this Add or any earlier step throws, the exception is swallowed, and the
                // count reached so far is still returned.
                lstItemSelection.Add(ConCode, lstvalue);
            }
            catch (Exception ex)
            {

            }
            return Rtrn;
        }

        /// <summary>
        /// Moves dtCurrent forward one day at a time until IsWorkDay accepts it. A date that is
        /// already a workday is returned unchanged. The loop ends only when some day is neither in
        /// WeekEnd nor in holidays, so WeekEnd must leave at least one day of the week out.
        /// </summary>
        private static DateTime ExcludeNotWorkingDay(DateTime dtCurrent, List<DateTime> holidays, List<DayOfWeek> WeekEnd)
        {
            while (!IsWorkDay(dtCurrent, holidays, WeekEnd))
                dtCurrent = dtCurrent.AddDays(1);

            return dtCurrent;
        }
        /// <summary>
        /// holidays.Contains compares whole DateTime values, so a holiday entry matches only when
        /// dtCurrent has the same time of day as well, for example both at midnight.
        /// </summary>
        private static bool IsWorkDay(DateTime dtCurrent, List<DateTime> holidays, List<DayOfWeek> WeekOFF)
        {
            if (WeekOFF.ToList().Contains(dtCurrent.DayOfWeek) || holidays.Contains(dtCurrent))
                return false;

            return true;
        }

        /// <summary>
        /// Splits the days into whole weeks and the days left over, then adds hours and minutes.
        /// Seconds are dropped, and zero parts are left out. For example, 10 days and 3 hours gives
        /// "1 weeks, 3 days, 3 hours". A zero or negative span gives an empty string.
        /// </summary>
        public string ToReadableString1(TimeSpan span)
        {
            string formatted = string.Format("{0}{1}{2}{3}",
                span.Days / 7 > 0 ? string.Format("{0:0} weeks, ", span.Days / 7) : string.Empty,
                span.Days % 7 > 0 ? string.Format("{0:0} days, ", span.Days % 7) : string.Empty,
                span.Hours > 0 ? string.Format("{0:0} hours, ", span.Hours) : string.Empty,
                span.Minutes > 0 ? string.Format("{0:0} minutes, ", span.Minutes) : string.Empty);
            if (formatted.EndsWith(", "))
                formatted = formatted.Substring(0, formatted.Length - 2);
            return formatted;
        }

        /// <summary>
        /// The tests use the absolute value from Duration(), but the printed numbers keep their
        /// sign. Plurals depend on whether the value equals 1. For example, 1 day, 2 hours and 5
        /// seconds gives "1 day, 2 hours, 5 seconds". The seconds part has no trailing comma, so
        /// the trim below applies only when the seconds are zero.
        /// </summary>
        public string ToReadableString(TimeSpan span)
        {
            string formatted = string.Format("{0}{1}{2}{3}",
                span.Duration().Days > 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Hours > 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Minutes > 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? String.Empty : "s") : string.Empty,
                span.Duration().Seconds > 0 ? string.Format("{0:0} second{1}", span.Seconds, span.Seconds == 1 ? String.Empty : "s") : string.Empty);
            if (formatted.EndsWith(", "))
                formatted = formatted.Substring(0, formatted.Length - 2);
            // A span under one second, zero included, has no non-zero parts, so "0 seconds" is
            // returned.
            if (string.IsNullOrEmpty(formatted))
                formatted = "0 seconds";
            return formatted;
        }

        /// <summary>
        /// Tests whether the service can act as smtpAddress by binding to a folder while
        /// impersonating that address. Returns true on success, or logs and returns false on any
        /// error. The impersonated user ID and the anchor header stay set on exchgService after it
        /// returns, whatever the outcome.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);

                try
                {
                    // The old header is removed before the new one is added, so repeated calls do
                    // not fail on a duplicate key. Any error here is ignored and does not stop the
                    // bind.
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch { }
                // This bind is only a probe: its result is not used, and reaching the next line
                // means the impersonated access worked.
                Folder inbox = Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", $"Application impersonation not assigned for the current user: {Valuestore.UserName}");
                return false;
            }
        }

        /// <summary>
        /// Reads the database settings from ServerSettings.XML in a fixed settings folder under the
        /// log folder, for the current tenant. Returns the connection object and writes the type
        /// code into dbType.
        /// </summary>
        private object GetDBConnection(ref short dbType)
        {
            // The empty string is returned when reading the settings throws. No WritetoDatabase
            // branch matches it, and the readers' casts fail on it.
            object connection = "";
            try
            {
                DatabaseSettings objSqlDB = new DatabaseSettings();
                short authenticationMode = 0;
                var logFolderLoc = getLogFOlder();
                string data_source = string.Empty, initial_catalog = string.Empty, password = string.Empty;
                string SettingsPath = $"{logFolderLoc}\\Pelvera Office 365 Management Suite Settings\\{"ServerSettings"}.XML";
                connection = objSqlDB.GetSqlServerSettingsFromXML(SettingsPath, ref authenticationMode, ref data_source, ref initial_catalog, ref password, ref dbType, Valuestore.TenantName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDBConnection", ex.Message);
            }
            return connection;
        }

        /// <summary>
        /// Inserts every row of SiteTabl into table tabName through whichever connection type is
        /// passed. The SQL Server branch bulk-copies the whole table, while the OleDb and SQLite
        /// branches build one parameterized INSERT per row, so a bad row is logged and skipped
        /// without stopping the rest.
        /// </summary>
        private void WritetoDatabase(object connection, DataTable SiteTabl, string tabName)
        {
            try
            {
                // The branch is chosen by whether the lowercased ToString() text contains the type
                // name. When no branch matches, as with the empty-string fallback from
                // GetDBConnection, nothing is written and nothing is logged.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    using (SqlBulkCopy bc = new SqlBulkCopy((SqlConnection)connection))
                    {
                        // Rows are sent in batches of 100, and a timeout of 0 removes the time
                        // limit. With no column mappings, SqlBulkCopy matches columns by position.
                        bc.BatchSize = 100;
                        bc.BulkCopyTimeout = 0;
                        bc.DestinationTableName = tabName;
                        bc.WriteToServer(SiteTabl);
                    }
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oledbconnection = (OleDbConnection)connection;
                    foreach (DataRow rs in SiteTabl.Rows)
                    {
                        try
                        {

                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append(string.Format("INSERT INTO [{0}] ", tabName));
                            sb.Append("(");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                try
                                {
                                    sb.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                }
                            }
                            // Removing one character at Length - 2 drops the last comma and keeps
                            // the space. For example, "([A], [B], " becomes "([A], [B] " and then
                            // "([A], [B] )".
                            sb.Remove(sb.Length - 2, 1);
                            sb.Append(")");

                            sb.Append(" VALUES (");
                            List<object> parameters = new List<object>();
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                string value = rs[column.ColumnName].ToString();
                                // An empty value or the literal text "Null" is written as SQL Null
                                // with no parameter. Any other value gets a placeholder and a
                                // converted parameter.
                                if (value == "" || value == "Null")
                                {
                                    value = null;
                                }
                                Object valuess = ConvertValueToDbtype(value, column.DataType.FullName);
                                if (value != null)
                                {
                                    // OleDb placeholders are positional, so the parameters list
                                    // must stay in the same order as the "?" marks. Both are
                                    // appended in the same column loop.
                                    sb.Append("?, ");
                                    parameters.Add(valuess);
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", "Null"));
                                }
                            }
                            sb.Remove(sb.Length - 2, 1);
                            string sql = sb.Append(")").ToString();
                            // This collapses doubled brackets, so a column or table name that
                            // already has brackets, such as "[Name]", ends up as [Name] rather
                            // than [[Name]].
                            if (sql.ToLower().Contains("[["))
                            {
                                sql = sql.Replace("[[", "[");
                            }
                            if (sql.ToLower().Contains("]]"))
                            {
                                sql = sql.Replace("]]", "]");
                            }
                            using (OleDbCommand cmd = new OleDbCommand(sql, oledbconnection))
                            {
                                foreach (object parameter in parameters)
                                {
                                    cmd.Parameters.AddWithValue("?", parameter ?? DBNull.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged, and the loop moves on to the next
                            // row, so earlier inserts remain.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                        }

                    }
                }
                else if (connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection sQLiteconnection = (SQLiteConnection)connection;
                    foreach (DataRow rs in SiteTabl.Rows)
                    {
                        try
                        {

                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append(string.Format("INSERT INTO [{0}] ", tabName));
                            sb.Append("(");
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                try
                                {
                                    sb.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - I", ex.Message);
                                }
                            }
                            sb.Remove(sb.Length - 2, 1);
                            sb.Append(")");

                            sb.Append(" VALUES (");
                            List<object> parameters = new List<object>();
                            foreach (DataColumn column in SiteTabl.Columns)
                            {
                                string value = rs[column.ColumnName].ToString();
                                if (value == "" || value == "Null")
                                {
                                    value = null;
                                }
                                Object valuess = ConvertValueToDbtype(value, column.DataType.FullName);
                                if (value != null)
                                {
                                    // Names come from the current parameter count, so @p0, @p1 and
                                    // so on line up with index i in the binding loop. For example,
                                    // columns A = "x", B = "" and C = "5" give "VALUES (@p0, Null,
                                    // @p1 )".
                                    sb.Append(string.Format("@p{0}, ", parameters.Count));
                                    parameters.Add(valuess);
                                }
                                else
                                {
                                    sb.Append(string.Format("{0}, ", "Null"));
                                }
                            }
                            sb.Remove(sb.Length - 2, 1);
                            string sql = sb.Append(")").ToString();
                            if (sql.ToLower().Contains("[["))
                            {
                                sql = sql.Replace("[[", "[");
                            }
                            if (sql.ToLower().Contains("]]"))
                            {
                                sql = sql.Replace("]]", "]");
                            }
                            using (SQLiteCommand cmd = new SQLiteCommand(sql, sQLiteconnection))
                            {
                                for (int i = 0; i < parameters.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase - II", ex.Message);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase - III", ex.Message);
            }
        }

    }

}
