/*
 * Gathers messages sent from each selected distribution group out of the mailboxes of users who
 * hold non-owner permissions on that group, using Exchange Web Services. It saves them under a new
 * session number in an OleDb, SQL Server or SQLite table, then reads that session back into a WPF
 * grid. EnumerateDistributionOutboundGroup creates the table if it is missing and takes the next
 * session number from MAX(SessionID). It then pages through each permitted user's folder with a
 * From filter, collecting rows in memory, and writes them before calling FillDistributionOutbound.
 * Both methods share sesID, so the display step reads exactly the session just written. IsRunning
 * is cleared when enumeration finishes.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Microsoft.Exchange.WebServices.Data;
using System.IO;

namespace IxneVio
{
    public partial class DistributionGrpActivity : UserControl
    {
        /// <summary>
        /// Loads the rows of the current session (sesID) and rebuilds the grid on the UI thread. A
        /// non-empty strQuery is appended after "and". For example, sesID 3 with "[From] = 'x'"
        /// becomes "select * from GetDistributionOutbound_tbl where [SessionID] = 3 and [From] =
        /// 'x'". DBDate, when not null, is shown as the data collection time.
        /// </summary>
        private void FillDistributionOutbound(object DBDate,string strQuery)
        {
            try
            {
                // BeginInvoke only queues the status update, so this catch sees scheduling
                // failures, not errors raised inside the lambda.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Processing to Display the Records");
                }));
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDistributionOutbound - I", Ex.Message);
            }
            // grdTable is a shared field that is replaced on every call, so the earlier result is
            // dropped even if the query below fails.
            grdTable = new DataTable();
            string tblName = "GetDistributionOutbound_tbl";
            // GetDBConnection sets this through ref. The casts below show that 0 means OleDb, 1
            // SqlClient and 2 SQLite. Any other value leaves grdTable empty, which leads to the
            // no-records branch.
            short ConnPattern = 0;
            // Captured by the dispatched lambda and filled inside it, so its value is only
            // meaningful on the UI thread.
            string[] columnNames = { };
            if (string.IsNullOrEmpty(strQuery))
                strQuery = "select * from " + tblName + " where [SessionID] = " + sesID + "";
            else
                strQuery = "select * from " + tblName + " where [SessionID] = " + sesID + " and " + strQuery;
            var conn = GetDBConnection(ref ConnPattern);
            // Blocks the calling thread for one second before the query runs.
            Thread.Sleep(1000);
            if (ConnPattern == 0)
            {
                OleDbConnection oCon = (OleDbConnection)conn;
                using (OleDbCommand cmd1 = new OleDbCommand(strQuery, oCon))
                using (OleDbDataAdapter ls = new OleDbDataAdapter(cmd1))
                {
                    // DataAdapter.Fill opens a closed connection for the call and closes it
                    // afterwards. A connection that is already open is left open.
                    ls.Fill(grdTable);
                }
            }
            else if (ConnPattern == 1)
            {
                SqlConnection sCon = (SqlConnection)conn;
                using (SqlCommand cmd1 = new SqlCommand(strQuery, sCon))
                using (SqlDataAdapter ls = new SqlDataAdapter(cmd1))
                {
                    ls.Fill(grdTable);
                }
            }
            else if (ConnPattern == 2)
            {
                SQLiteConnection sqlcon = (SQLiteConnection)conn;
                using (SQLiteCommand cmd1 = new SQLiteCommand(strQuery, sqlcon))
                using (SQLiteDataAdapter ls = new SQLiteDataAdapter(cmd1))
                {
                    ls.Fill(grdTable);
                }
            }
            // Summary values and the grid are built only when the session has rows. Otherwise the
            // "no object" label is shown.
            if (grdTable.Rows.Count != 0)
            {
                // The earliest Received Date in the session. Field<DateTime> relies on the column
                // coming back as a database datetime.
                LeastTime = grdTable.Rows.OfType<DataRow>().Min(x => x.Field<DateTime>("Received Date"));
                // Distinct sender names. For example, rows from A, B and A give [A, B].
                lstUserFiller = grdTable.AsEnumerable().Select(n => n.Field<string>("From")).Distinct().ToList();
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        // SessionID and Refreshed On are bookkeeping columns and are left out of
                        // the visible grid.
                        columnNames = grdTable.Columns.Cast<DataColumn>()
                               .Where(x => x.ColumnName != "SessionID" && x.ColumnName != "Refreshed On")
                             .Select(x => x.ColumnName).ToArray();

                        // Columns and ItemsSource are cleared first so that repeated loads do not
                        // stack duplicate columns onto the previous ones.
                        DtGrdAnalyticsReports.Columns.Clear();
                        DtGrdAnalyticsReports.ItemsSource = null;
                        DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                        lblNoobject.Visibility = Visibility.Collapsed;
                        // For report DIG3 the summary grid gets the same column set. Its
                        // ItemsSource is only cleared here, not bound.
                        if (strReportId == "DIG3")
                        {
                            dtSummaryGrid.Columns.Clear();
                            dtSummaryGrid.ItemsSource = null;
                            foreach (string prop in columnNames)
                            {
                                DataGridTextColumn col = new DataGridTextColumn();
                                col.Header = prop;
                                col.Binding = new System.Windows.Data.Binding(prop);
                                // Columns size to their cells but stay between 150 and 300 pixels.
                                // The wrapping styles let long text fit within that width, both
                                // when displayed and when edited.
                                col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                col.MaxWidth = 300;
                                col.MinWidth = 150;
                                Style style = new Style(typeof(TextBlock));
                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                col.ElementStyle = style;
                                Style style1 = new Style(typeof(TextBox));
                                style1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                col.EditingElementStyle = style1;
                                dtSummaryGrid.Columns.Add(col);
                            }
                        }

                        foreach (string prop in columnNames)
                        {
                            DataGridTextColumn col = new DataGridTextColumn();
                            col.Header = prop;
                            col.Binding = new System.Windows.Data.Binding(prop);
                            col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                            col.MaxWidth = 300;
                            col.MinWidth = 150;
                            Style style = new Style(typeof(TextBlock));
                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                            col.ElementStyle = style;
                            Style style1 = new Style(typeof(TextBox));
                            style1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                            col.EditingElementStyle = style1;
                            DtGrdAnalyticsReports.Columns.Add(col);
                            // Records each displayed column name in selectedColumns.
                            selectedColumns.Add(prop);
                        }
                        // The grid binds through the table's DefaultView, so any sort or filter
                        // applied to that view shows in the grid.
                        var dv = grdTable.DefaultView;
                        DtGrdAnalyticsReports.ItemsSource = dv;
                        if (DBDate != null)
                        {
                            lblDataCollTimeText.Text = DBDate.ToString();
                        }
                        // Calls the report-view handler directly with null sender and event args,
                        // so that handler must not depend on them.
                        btnReportView_Click(null, null);
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDistributionOutbound - II", Ex.Message);
                    }
                }));
            }
            else
            {
                // An empty session hides the grid and shows the "no object" label in its place.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    DtGrdAnalyticsReports.Visibility = Visibility.Collapsed;
                    lblNoobject.Visibility = Visibility.Visible;
                }));
            }
        }

        #region Enumerate Outbound Mail details
        /// <summary>
        /// Collects outbound items for every entry in dicSelection using the given credentials,
        /// then stores and displays them. Only ConnectExchService is awaited. Permission lookup,
        /// FindItems and the database work run synchronously on the calling context.
        /// </summary>
        public async System.Threading.Tasks.Task EnumerateDistributionOutboundGroup(string UserName, string Password)
        {
            DataTable grdDBtbl;
            short ConnPattern = 0;
            string tblName = "GetDistributionOutbound_tbl";
            object CurrentDatetime;
            // Starts as an empty string so that a freshly created table, where no MAX query runs,
            // yields session 1 below.
            object lastSesID = "";
            try
            {
                var conn = GetDBConnection(ref ConnPattern);
                // One timestamp is taken per run, formatted culture-invariantly and converted for
                // the database. Every row of this session gets the same Refreshed On value.
                CurrentDatetime = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                if (ConnPattern == 0)
                {
                    OleDbConnection oleDBConnection = (OleDbConnection)conn;
                    SqlConnection sqlcon = new SqlConnection();
                    SQLiteConnection sqlitecon = new SQLiteConnection();
                    // DoesTableExistInDatabase takes all three connection kinds. Only the one from
                    // GetDBConnection is real. The other two are new, unopened objects, and
                    // ConnPattern is passed along with them.
                    if (!DoesTableExistInDatabase(tblName, sqlcon, oleDBConnection, sqlitecon, ConnPattern))
                    {
                        using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + tblName + "] ([Group Name] LONGTEXT, [Folder Name] LONGTEXT, [Subject] LONGTEXT, [From] LONGTEXT, [To] LONGTEXT, [Received Date] datetime, [Sent Date] datetime, [Folder Path] LONGTEXT, [Size(KB)] LONGTEXT, [HasAttachments] LONGTEXT, [Last Modified Date] datetime, [Last Modified By] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", oleDBConnection))
                            cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // MAX over an empty table returns DBNull, and DBNull.ToString() is empty,
                        // which also leads to session 1.
                        using (OleDbCommand LastVal = new OleDbCommand("select MAX([SessionID]) from " + tblName, oleDBConnection))
                            lastSesID = LastVal.ExecuteScalar();
                    }
                }
                else if (ConnPattern == 1)
                {
                    SqlConnection sqlcon = (SqlConnection)conn;
                    OleDbConnection oleDBConnection = new OleDbConnection();
                    SQLiteConnection sqlitecon = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tblName, sqlcon, oleDBConnection, sqlitecon, ConnPattern))
                    {
                        using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + tblName + " ([Group Name] [nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [From] [nvarchar](max) NULL, [To] [nvarchar](max) NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Size(KB)] [nvarchar](max) NULL, [HasAttachments] [nvarchar](max) NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlcon))
                            cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        using (SqlCommand LastVal = new SqlCommand("select MAX([SessionID]) from " + tblName, sqlcon))
                            lastSesID = LastVal.ExecuteScalar();
                    }
                }
                else if (ConnPattern == 2)
                {
                    SQLiteConnection sqlcon = (SQLiteConnection)conn;
                    OleDbConnection oleDBConnection = new OleDbConnection();
                    SqlConnection sqlactcon = new SqlConnection();
                    if (!DoesTableExistInDatabase(tblName, sqlactcon, oleDBConnection, sqlcon, ConnPattern))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + tblName + " ([Group Name] [nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlcon))
                            cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        using (SQLiteCommand LastVal = new SQLiteCommand("select MAX([SessionID]) from " + tblName, sqlcon))
                            lastSesID = LastVal.ExecuteScalar();
                    }
                }
                // Example: MAX([SessionID]) returns 7, so this run uses session 8. A new or empty
                // table gives session 1.
                if (!string.IsNullOrEmpty(lastSesID.ToString()))
                {
                    sesID = int.Parse(lastSesID.ToString());
                    sesID = sesID + 1;
                }
                else
                {
                    sesID = 1;
                }
                // An in-memory staging table with the same column names as the database table.
                // Only SessionID is typed (Int32). Dates go in as strings built from local time.
                grdDBtbl = new DataTable();
                grdDBtbl.Columns.Add("Group Name");
                grdDBtbl.Columns.Add("Subject");
                grdDBtbl.Columns.Add("From");
                grdDBtbl.Columns.Add("To");
                grdDBtbl.Columns.Add("Received Date");
                grdDBtbl.Columns.Add("Sent Date");
                grdDBtbl.Columns.Add("Folder Name");
                grdDBtbl.Columns.Add("Folder Path");
                grdDBtbl.Columns.Add("Size(KB)");
                grdDBtbl.Columns.Add("HasAttachments");
                grdDBtbl.Columns.Add("Last Modified Date");
                grdDBtbl.Columns.Add("Last Modified By");
                grdDBtbl.Columns.Add("SessionID");
                grdDBtbl.Columns["SessionID"].DataType = typeof(System.Int32);
                grdDBtbl.Columns.Add("Refreshed On");

                // Each key is the group's email address and each value its display name. Both are
                // used in the From filter and in the progress text.
                foreach (var keyVal in dicSelection)
                {
                    // Cancellation is checked before each group. The loop itself exits only when
                    // isEnded is true.
                    if (objStatusUpdater.IsCancelRequested)
                        objStatusUpdater.CancelProcess();
                    if (isEnded)
                        break;
                    var ObjectName = keyVal.Value;
                    string ObjectEmailAddress = keyVal.Key;
                    try
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Processing: " + ObjectName);
                        }));
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionOutboundGroup", Ex.Message);
                    }

                    // Each user returned here has their mailbox searched for items sent from this
                    // group.
                    List<NonOwnerPermissionsCollection> permissionsList = this.GetNonOwnerPermissions(ObjectName, ObjectEmailAddress, UserName, Password);

                    // An item matches if its From equals either the group's address or its display
                    // name, combined with OR.
                    List<SearchFilter> searchFilterCollection = new List<SearchFilter>();
                    SearchFilter isEnabledFilter = new SearchFilter.IsEqualTo(EmailMessageSchema.From, ObjectEmailAddress);
                    SearchFilter isEnabledFilter1 = new SearchFilter.IsEqualTo(EmailMessageSchema.From, ObjectName);
                    searchFilterCollection.Add(isEnabledFilter);
                    searchFilterCollection.Add(isEnabledFilter1);
                    SearchFilter srchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection);

                    // This extended property is requested alongside the first-class properties for
                    // every item in the view.
                    ExtendedPropertyDefinition extendedPropDefUpdated = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);

                    // Paging: 1000 items per call, starting at offset 0. For example, 2500
                    // matching items take calls at offsets 0, 1000 and 2000, and MoreAvailable is
                    // false after the third.
                    int PageNumber = 0;
                    int PageSize = 1000;
                    int myCount = 0;
                    // One view is reused for every user of this group. Its Offset is reset to 0
                    // before each folder is paged.
                    ItemView itmView = new ItemView(PageSize, PageNumber);
                    PropertySet PropertySet1 = new PropertySet(BasePropertySet.FirstClassProperties);
                    PropertySet1.Add(extendedPropDefUpdated);
                    itmView.PropertySet = PropertySet1;

                    foreach (NonOwnerPermissionsCollection permUser in permissionsList)
                    {
                        if (objStatusUpdater.IsCancelRequested)
                            objStatusUpdater.CancelProcess();
                        if (isEnded)
                            break;
                        // The 1-based position of this user, shown in the progress text as, for
                        // example, "(2/5)".
                        myCount++;
                        try
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate("Processing: " + permUser.DisplayName.ToString() + " (" + myCount + "/" + permissionsList.Count + ") from " + ObjectName.ToString() + ".");
                            }));
                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionOutboundGroup", Ex.Message);
                        }
                        try
                        {
                            // Gets a folder in permUser's mailbox. Items are read only when a
                            // folder comes back.
                            Folder fldr = await ConnectExchService(UserName, Password, permUser.SmtpAddress, 4);
                            if (fldr != null)
                            {
                                int SubCount = 0;
                                itmView.Offset = 0;
                                FindItemsResults<Item> TotCount;
                                do
                                {
                                // One synchronous EWS call per page, using the same OR filter and
                                // property set for each page.
                                TotCount = fldr.FindItems(srchFilter, itmView);
                                foreach (var item in TotCount)
                                {
                                    try
                                    {
                                        SubCount++;
                                        // The lambda captures SubCount, so the text shows whatever
                                        // value SubCount holds when the dispatcher runs it, which
                                        // may be later than this item.
                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                        {
                                            objStatusUpdater.OnProcessStatusUpdate("Processing: " + permUser.DisplayName.ToString() + " (" + myCount + "/" + permissionsList.Count + ") from " + ObjectName.ToString() + ". \nCurrent Item: " + SubCount + " of " + TotCount.TotalCount);
                                        }));
                                    }
                                    catch (Exception Ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionOutboundGroup", Ex.Message);
                                    }
                                    DataRow dataRow = grdDBtbl.NewRow();
                                    EmailMessage em = item as EmailMessage;
                                    dataRow["Group Name"] = keyVal.Value;
                                    dataRow["Folder Name"] = fldr.DisplayName;
                                    // The path is a backslash plus the display name. For example,
                                    // a folder named X gives "\X".
                                    dataRow["Folder Path"] = "\\" + fldr.DisplayName;
                                    dataRow["From"] = permUser.DisplayName;
                                    dataRow["To"] = em.DisplayTo;
                                    try
                                    {
                                        // Single quotes are doubled, so "Bob's" becomes "Bob''s".
                                        // If reading or replacing the subject throws, the error is
                                        // swallowed and Subject stays unset in the row.
                                        dataRow["Subject"] = em.Subject.Replace("'", "''");
                                    }
                                    catch (Exception ex)
                                    { }
                                    // Bytes to kilobytes, rounded to two decimals. For example,
                                    // 3584 bytes gives 3.5.
                                    dataRow["Size(KB)"] = Math.Round(em.Size / 1024.0, 2);
                                    dataRow["HasAttachments"] = em.HasAttachments.ToString();
                                    dataRow["Received Date"] = em.DateTimeReceived.ToLocalTime().ToString();
                                    dataRow["Sent Date"] = em.DateTimeSent.ToLocalTime().ToString();
                                    dataRow["Last Modified Date"] = em.LastModifiedTime.ToLocalTime().ToString();
                                    dataRow["Last Modified By"] = em.LastModifiedName;
                                    dataRow["SessionID"] = sesID;
                                    dataRow["Refreshed On"] = CurrentDatetime;
                                    // StoreValue decides from the received time whether the row is
                                    // kept. Rows it rejects are discarded.
                                    if (StoreValue(em.DateTimeReceived))
                                        grdDBtbl.Rows.Add(dataRow);
                                }
                                // The offset advances by the number of items actually returned, so
                                // a short last page ends exactly at the total.
                                itmView.Offset += TotCount.Items.Count;
                                } while (TotCount.MoreAvailable);
                            }
                            // Child folders are searched by SubFolderSentItems. The staging table
                            // is passed by ref so their rows go into the same session.
                            if (fldr.ChildFolderCount > 0)
                                SubFolderSentItems(fldr, ref grdDBtbl, srchFilter, permUser.DisplayName, keyVal.Value, sesID, CurrentDatetime);
                        }
                        catch (Exception Ex)
                        {
                            // A failure for one user is logged and the loop moves on to the next
                            // user of the group.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionOutboundGroup", Ex.Message);
                        }
                    }
                }

                // Rows are written only when something was collected. FillDistributionOutbound
                // then reads back by sesID, which is the session just assigned above.
                if (grdDBtbl.Rows.Count != 0)
                {
                    WritetoDatabase(conn, grdDBtbl, tblName);
                    FillDistributionOutbound(CurrentDatetime, "");
                }
                else
                {
                    // With no rows collected, nothing is written and RecordNotAvailable handles
                    // the empty outcome.
                    RecordNotAvailable();
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDistributionOutboundGroup-1", Ex.Message);
            }
            finally
            {
                // Cleared in finally so that every exit path, including exceptions, marks the run
                // as finished.
                IsRunning = false;
            }
        }
        #endregion
    }
}
