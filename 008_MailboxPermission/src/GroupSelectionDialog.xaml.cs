/*
 * Loads distribution groups into a list view by reading them from a database cache table and, when
 * that read returns no rows, fetching them through remote PowerShell and caching them first. A
 * Fetch click disables the buttons and starts a BackgroundWorker. Its DoWork reads the cache with
 * FetchDatafromDB and then fills or lists it with FetchDatafromLocal, and RunWorkerCompleted
 * rebuilds the list and restores the controls. The shared cacheTableName field picks the table
 * that each read or insert targets, and it is switched between the group and member tables during
 * a fetch, so the order of calls matters. UI updates made from the worker thread go through
 * Dispatcher.Invoke.
 */
using MailSuite.Support;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using SPOnlineReporter;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupSelectionDialog.xaml
    /// </summary>
    public partial class GroupSelectionDialog : Window
    {
        /// <summary>
        /// FetchDatafromLocal copies Password into a SecureString and builds a PSCredential from
        /// both values. When MFA is off, it also passes them to OpenRunspace. Both stay empty
        /// unless the creator of the dialog assigns them.
        /// </summary>
        public string UserName = string.Empty;
        public string Password = string.Empty;

        private string ExcepMsg = string.Empty;
        /// <summary>
        /// ValidateViewRecipientsResults rewrites the group count label only while this is
        /// non-null, and then clears it.
        /// </summary>
        private ListViewItem iobjSelectedListViewItem = null;
        public bool RefreshGroups;
        public bool IncludeGroupAttributes;
        public bool ExcludeGroupAttributes;
        public bool ANDCondition;
        public bool ORCondition;


        #region Constructors ...

        public short Reports;

        /// <summary>
        /// Created on first use by FetchDatafromDB from the settings XML and reused for every later
        /// read and write. The provider is found from the text of ToString(): text containing
        /// sqlconnection selects SQL Server, oledbconnection selects OLE DB, and anything else is
        /// cast to SQLiteConnection.
        /// </summary>
        private object _objConn;

        /// <summary>
        /// Every cached group and member row stores SessionIndex + 1 in its Session Index column.
        /// WriteGroupUserstoDB saves and restores this value around FetchGroupusers.
        /// </summary>
        private int SessionIndex;

        private bool isLoading;

        /// <summary>
        /// Holds the rows read from the current cache table. FetchDatafromLocal treats a table with
        /// zero rows as the signal to fetch through PowerShell, and GetGroups, which receives this
        /// field by ref, replaces it with new tables.
        /// </summary>
        private DataTable dtAllUsers = new DataTable();

        /// <summary>
        /// Typed as object but always assigned a DateTime. It is set to the fetch start time after
        /// each cache write and shown in lblsync.
        /// </summary>
        private object GroupUsersSyncTime = DateTime.Now;

        /// <summary>
        /// BuildAllgroupstoListview and FetchDatafromLocal each declare a local of the same name.
        /// They bind the list view to their own lists and leave this field as it is.
        /// </summary>
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();

        /// <summary>
        /// BuildAllgroupstoListview turns every row of this table into a list entry, reading its
        /// Display Name and E-mail Address columns.
        /// </summary>
        private DataTable dtALLGroupsadditional = new DataTable();
        private List<UsersInformation> AllGroupListData = new List<UsersInformation>();

        /// <summary>
        /// Each value array holds the display name at index 0 and the e-mail address at index 1, as
        /// BuildAllgroupstoListview reads them. A shorter array throws there and is logged by that
        /// method. The entry count also decides whether Select is enabled after a fetch.
        /// </summary>
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();

        public static Dictionary<string, string[]> SelectedGroupColl;

        /// <summary>
        /// While this is null, the completion handler skips BuildAllgroupstoListview and keeps the
        /// list that FetchDatafromLocal bound.
        /// </summary>
        public Dictionary<string, string[]> GroupColl;

        public Dictionary<string, string[]> AllGroupColl = new Dictionary<string, string[]>();

        private FetchLicense objLicense = new FetchLicense();

        /// <summary>
        /// FetchData replaces this with a new BackgroundWorker on every click, so its handlers are
        /// attached only once to each instance.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        private BackgroundWorker worker1 = new BackgroundWorker();

        private BackgroundWorker worker2 = new BackgroundWorker();

        private BackgroundWorker worker3 = new BackgroundWorker();


        public GroupSelectionDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region ButtonEvents...


        /// <summary>
        /// FetchData.
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Click Event</param>
        private void FetchData(object sender, RoutedEventArgs e)
        {
                // The indeterminate progress bar runs while the worker is busy, and
                // ValidateViewRecipientsResults hides it again.
                pg1.Visibility = System.Windows.Visibility.Visible;
                pg1.IsIndeterminate = true;

                // Fetch, Select and Refresh can't be clicked while the worker runs. The completion
                // path re-enables Fetch and Refresh, and enables Select only when UserCollection
                // has entries.
                Fetch_btn.IsEnabled = false;

                Select_btn.IsEnabled = false;

                Refresh_btn.IsEnabled = false;

                // cacheTableName names the cache table used by the next query and insert. It is switched
                // to the member table during member writes.
                cacheTableName = "Cache_AllGroups";
                worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
                // thread because the worker was started from it, which is why the completion
                // methods set controls directly.
                worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The order is needed: FetchDatafromDB fills dtAllUsers from the cache, and
            // FetchDatafromLocal goes to PowerShell only when that read left zero rows. Both
            // methods catch and log their own exceptions, so DoWork ends normally and e.Error
            // stays null.
            FetchDatafromDB();
            FetchDatafromLocal();
        }

        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }

        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // When GroupColl is set, BuildAllgroupstoListview replaces the list that
            // FetchDatafromLocal bound. The controls are reset in both cases.
            if (GroupColl != null)
            {
                BuildAllgroupstoListview();
            }
            ValidateViewRecipientsResults();
        }

        /// <summary>
        /// Points cacheTableName and the connection at the member cache table. Callers that write groups
        /// afterwards must switch cacheTableName back.
        /// </summary>
        private void FetchGroupusers()
        {
            cacheTableName = "Cache_GroupUsers";

            // WriteGroupUserstoDB calls this once for each group, so InitializeTable runs once for
            // every group fetched, on top of the group-table call in FetchDatafromDB.
            InitializeTable("Cache_GroupUsers");
        }

        private void BuildAllgroupstoListview()
        {
            try
            {
                List<string> Groups = new List<string>();
                // This local hides the Listviewcollection field, and the list view is bound to
                // this new list.
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                int ObjCount = 0;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The old binding is cleared in its own Invoke before the new list is built.
                    // If a later step throws, the list view stays empty.
                    lstGrps.ItemsSource = null;
                }));


                foreach (KeyValuePair<string, string[]> Item in GroupColl)
                {
                    Groups.Add(Item.Key.ToString());
                }

                // All entries are built in one Invoke on the UI thread. Rows of
                // dtALLGroupsadditional come first, then UserCollection entries, and the combined
                // list is sorted by Names. For example, rows Sales and HR plus a UserCollection
                // entry Finance display as Finance, HR, Sales.
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (DataRow dr in dtALLGroupsadditional.Rows)
                        {
                            ListviewCol lv1 = new ListviewCol();
                            // E-mail Address fills both EmailAddress and primarySMTPAddress. Every
                            // entry gets an empty AccessRight and IsInherited set to NO.
                            lv1.Names = dr["Display Name"].ToString();
                            lv1.EmailAddress = dr["E-mail Address"].ToString();
                            lv1.primarySMTPAddress = dr["E-mail Address"].ToString();
                            lv1.AccessRight = "";
                            lv1.IsInherited = "NO";

                            Listviewcollection.Add(lv1);
                            ObjCount += 1;
                        }
                        // A null or empty UserCollection adds nothing, so the list then holds only
                        // the table rows.
                        if (UserCollection != null)
                        {
                            if (UserCollection.Count > 0)
                            {
                                foreach (KeyValuePair<string, string[]> a in UserCollection)
                                {
                                    ListviewCol lv1 = new ListviewCol();
                                    lv1.Names = a.Value[0];
                                    lv1.EmailAddress = a.Value[1];
                                    lv1.primarySMTPAddress = a.Value[1];
                                    lv1.AccessRight = "";
                                    lv1.IsInherited = "NO";
                                    Listviewcollection.Add(lv1);
                                }
                            }
                        }

                        // OrderBy is a stable sort, so entries with equal names keep the order in
                        // which they were added.
                        Listviewcollection = Listviewcollection.OrderBy(o => o.Names).ToList();
                        lstGrps.ItemsSource = Listviewcollection;
                }));
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the completion handler still goes
                // on to ValidateViewRecipientsResults.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPicker", "LoadExistingRecipients", ex.Message);
            }
        }

        private void ValidateViewRecipientsResults()
        {
            // This runs on the UI thread from the completion handler, so it sets the controls
            // without Dispatcher.Invoke.
            pg1.Visibility = System.Windows.Visibility.Collapsed;
            pglabel1.Visibility = System.Windows.Visibility.Collapsed;

            // The label counts the items now in the list view. For example, 12 items give the text
            // 12 group(s) found.
            if (iobjSelectedListViewItem != null)
            {
                users.Content = lstGrps.Items.Count.ToString() + " group(s) found";
                iobjSelectedListViewItem = null;
            }

            // Select depends only on UserCollection holding at least one entry, not on how many
            // groups the list view shows.
            if (UserCollection.Count == 0)
            {
                Select_btn.IsEnabled = false;
            }
            else
            {
                Select_btn.IsEnabled = true;
            }

            Fetch_btn.IsEnabled = true;
            pg1.IsIndeterminate = false;
            users.Visibility = System.Windows.Visibility.Visible;

            // These are the same controls that NoPermissionvalidatics disables.
            IncludeGrpAttr.IsEnabled = true;
            ExcludeGrpAttr.IsEnabled = true;
            ANDCond.IsEnabled = true;
            Refresh_btn.IsEnabled = true;
        }

        private void NoPermissionvalidatics()
        {
            // Puts the dialog in its no-access state: Select, the attribute and condition controls
            // and Refresh are disabled, and the count label and progress bar are hidden. Fetch_btn
            // keeps its current state.
            Select_btn.IsEnabled = false;
            users.Visibility = System.Windows.Visibility.Collapsed;
            pg1.Visibility = System.Windows.Visibility.Collapsed;
            IncludeGrpAttr.IsEnabled = false;
            ExcludeGrpAttr.IsEnabled = false;
            ANDCond.IsEnabled = false;
            Refresh_btn.IsEnabled = false;
        }

        private void FetchDatafromDB()
        {
            try
            {
                // The connection is built once. Later fetches reuse _objConn and don't read the
                // settings file again.
                if (_objConn == null)
                {

                    DatabaseSettings objdbsettings = new DatabaseSettings();

                    // The settings file is ServerSettings.XML in a fixed subfolder of the folder
                    // that getLogFOlder returns.
                    string logfolder = getLogFOlder();
                    string settingsfile = string.Format("{0}\\{1}\\{2}.XML", logfolder, "Fabrikam Office 365 Management Suite Settings", "ServerSettings");
                    // These locals receive the server, login, password, authentication mode and
                    // database type through ref, but only the returned connection object is kept.
                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;
                    short authenticationMode = 0;
                    short dbType = 0;


                    _objConn = objdbsettings.GetSqlServerSettingsFromXML(settingsfile, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
                }

                // cacheTableName must already name the cache table before this point. FetchData sets it to
                // "Cache_AllGroups" before starting the worker.
                InitializeTable(cacheTableName);

                // The bracketed table name is passed to the provider's reader. With cacheTableName
                // set to Cache_AllGroups, SQL Server gets [dbo].[Cache_AllGroups] and the other
                // two providers get [Cache_AllGroups].
                string Sql = "";

                // Object.ToString on a connection that does not override it returns the full type
                // name, such as System.Data.SqlClient.SqlConnection, which contains sqlconnection
                // once lower-cased.
                if (_objConn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)_objConn;
                    Sql = "[dbo].[" + cacheTableName + "]";
                    dtAllUsers = GetRecordsFromSql(Sql, con, "");
                }
                else if (_objConn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection con = (OleDbConnection)_objConn;
                    Sql = "[" + cacheTableName + "]";
                    dtAllUsers = GetRecordsFromMdb(Sql, con, "");
                }
                else
                {
                    // Any connection that matches neither test is cast here. A cast to the wrong
                    // type throws and is logged by the catch below.
                    SQLiteConnection con = (SQLiteConnection)_objConn;
                    Sql = "[" + cacheTableName + "]";
                    dtAllUsers = GetRecordsFromSLQ(Sql, con, "");
                }

            }
            catch (Exception ex)
            {
                // When this fails, dtAllUsers keeps its previous contents. On the first fetch that
                // is the empty table from the field initializer, so FetchDatafromLocal then goes
                // to PowerShell.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsersfromDB", ex.Message);
            }
        }

        /// <summary>
        /// Runs Get-DistributionGroup on the given runspace and writes each group's members to the
        /// member cache as it goes. It then saves the groups to the group cache and rereads that
        /// table into dtGrp.
        /// </summary>
        private void GetGroups(string userName, string password, string urlName, WSManConnectionInfo connectionInfo, ref DataTable dtGrp, Runspace rs)
        {
            try
            {
                // One timestamp serves the whole group fetch. It becomes the Current Date column
                // of every group row and the sync time shown in lblsync.
                DateTime currentDate = DateTime.Now;
                PowerShell psCmd = null;

                // This runs on the worker thread, so the progress bar is set through
                // Dispatcher.Invoke.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    pg1.Visibility = System.Windows.Visibility.Visible;
                    pg1.IsIndeterminate = true;
                }));

                // The caller passes dtAllUsers by ref, so this assignment replaces dtAllUsers
                // itself. Its twelve columns must match the cache table: SqlBulkCopy without
                // column mappings matches columns by position, and the OLE DB and SQLite inserts
                // name every column.
                dtGrp = new DataTable();
                dtGrp.Columns.Add("Display Name");
                dtGrp.Columns.Add("E-mail Address");
                dtGrp.Columns.Add("Distinguished Name");
                dtGrp.Columns.Add("Alias");
                dtGrp.Columns.Add("Identity");
                dtGrp.Columns.Add("ObjectType");
                dtGrp.Columns.Add("Recipient Type");
                dtGrp.Columns.Add("Created Date");
                dtGrp.Columns.Add("Modified Date");
                dtGrp.Columns.Add("Session Index");
                dtGrp.Columns.Add("Current Date");
                dtGrp.Columns.Add("Context Login");

                try
                {
                    // ResultSize unlimited asks the cmdlet for every group rather than stopping at
                    // its default result limit.
                    psCmd = PowerShell.Create().AddCommand("Get-DistributionGroup");
                    psCmd.AddParameter("-ResultSize", "unlimited");
                    psCmd.Runspace = rs;
                    Collection<PSObject> PSOutput = psCmd.Invoke();
                    // A null or empty result leaves dtGrp, and so dtAllUsers, as an empty
                    // twelve-column table. In that case nothing is written and lblsync is not
                    // updated.
                    if (PSOutput != null && PSOutput.Count > 0)
                    {
                        foreach (PSObject PSItem in PSOutput)
                        {
                            DataRow dr = dtGrp.NewRow();

                            // Each property is read as Value.ToString(). A group whose property
                            // value is null throws, and the catch below ends the whole loop, while
                            // groups added before it stay in dtGrp.
                            dr["Display Name"] = PSItem.Properties["DisplayName"].Value.ToString();
                            dr["E-mail Address"] = PSItem.Properties["primarysmtpaddress"].Value.ToString();
                            dr["Distinguished Name"] = PSItem.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = PSItem.Properties["Alias"].Value.ToString();
                            dr["Identity"] = PSItem.Properties["Identity"].Value.ToString();
                            // Group rows store the literal text group in ObjectType. Member rows
                            // store the owning group's Identity in this column instead.
                            dr["ObjectType"] = "group";
                            dr["Recipient Type"] = PSItem.Properties["RecipientTypeDetails"].Value.ToString();
                            // These columns were created with only a name, so they are string
                            // columns and the dates are stored as text.
                            dr["Created Date"] = PSItem.Properties["WhenCreated"].Value;
                            dr["Modified Date"] = PSItem.Properties["WhenChanged"].Value;
                            // Every row of one fetch gets the same value. For example,
                            // SessionIndex 0 gives 1.
                            dr["Session Index"] = SessionIndex + 1;
                            // The timestamp is formatted with the invariant culture, so
                            // convertvaluetodbtype_singlequote always sees the month first, whatever the user's
                            // locale. All rows of one fetch share a single timestamp taken when
                            // the fetch started.
                            dr["Current Date"] = convertvaluetodbtype_singlequote(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                            dtGrp.Rows.Add(dr);
                            dtGrp.AcceptChanges();

                            // Members are fetched and written while the group loop is still
                            // running, before any group row is saved. WriteGroupUserstoDB calls
                            // FetchGroupusers, which sets cacheTableName to "Cache_GroupUsers", so cacheTableName
                            // no longer names the groups table when this loop ends.
                            WriteGroupUserstoDB(PSItem.Properties["Identity"].Value.ToString(), urlName, connectionInfo, rs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                }
                finally
                {
                    // Under MFA the runspace is the shared Valuestore.RegularRunspace, so it is
                    // left open for later dialogs. Otherwise it is disposed here, after all group
                    // and member queries have run on it.
                    if (!Valuestore.UseMFA)
                    {
                        rs.Dispose();
                        rs.Close();
                        rs = null;
                    }
                    psCmd.Dispose();
                    psCmd = null;
                }

                // Groups are saved only when at least one was fetched.
                if (dtGrp.Rows.Count > 0)
                {
                    // This must be reset. The member writes above left cacheTableName as
                    // "Cache_GroupUsers", and without it the group rows would be inserted into the
                    // member table.
                    cacheTableName = "Cache_AllGroups";

                    if (_objConn.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)_objConn;
                        try
                        {
                            // Exceptions from Open are ignored, so a connection that is already
                            // open, which would make Open throw, is used as it is.
                            conn.Open();
                        }
                        catch
                        {
                        }
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                        {
                            // Rows are sent 100 at a time, so 250 groups go in three batches, and
                            // a timeout of 0 sets no time limit.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;

                            bulkCopy.DestinationTableName = cacheTableName;
                            bulkCopy.WriteToServer(dtGrp);
                        }
                        // After the write, dtAllUsers, and so the caller's table, is replaced by a
                        // fresh read of the group table through the same helper that
                        // FetchDatafromDB uses.
                        dtAllUsers = GetRecordsFromSql("[dbo].[" + cacheTableName + "]", conn, "");
                    }

                    else if (_objConn.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)_objConn;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        {
                        }

                        // Each row is inserted by its own command. A failed row is logged and the
                        // loop moves on to the next one.
                        foreach (DataRow dr in dtGrp.Rows)
                        {
                            try
                            {
                                StringBuilder Headersb = new StringBuilder();
                                Headersb.Append("INSERT INTO [" + cacheTableName + "] ");
                                Headersb.Append("(");
                                foreach (DataColumn dc in dtGrp.Columns)
                                {
                                    try
                                    {
                                        Headersb.Append("[" + dc.ColumnName + "], ");
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                // The header ends with a comma and a space after the last column.
                                // Remove(Length - 2, 1) drops only the comma, so [Context Login],
                                // becomes [Context Login] before the closing bracket is added.
                                Headersb.Remove(Headersb.Length - 2, 1);
                                Headersb.Append(")");
                                Headersb.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtGrp.Columns)
                                {
                                    // Each cell is turned into text, and an empty string becomes
                                    // DBNull, so empty cells are stored as NULL rather than as an
                                    // empty string.
                                    string Val = dr[dc.ColumnName].ToString();

                                    if (Val == "") Val = null;

                                    values.Add((object)Val ?? DBNull.Value);
                                    // OLE DB uses positional ? markers, so the parameters are
                                    // added in the same column order as the header. The name given
                                    // to AddWithValue plays no part in matching them.
                                    Headersb.Append("?, ");

                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                string BodySql = Headersb.Append(")").ToString();

                                // A name that already carried its own brackets would give [[ or
                                // ]], and these are collapsed to single brackets.
                                if (BodySql.ToLower().Contains("[["))
                                    BodySql = BodySql.Replace("[[", "[");
                                if (BodySql.ToLower().Contains("]]"))
                                    BodySql = BodySql.Replace("]]", "]");

                                OleDbCommand cmd2 = new OleDbCommand(BodySql, conn);
                                foreach (object paramValue in values)
                                {
                                    cmd2.Parameters.AddWithValue("?", paramValue);
                                }
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                        dtAllUsers = GetRecordsFromMdb(cacheTableName, conn, "");
                    }

                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)_objConn;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        {
                        }

                        foreach (DataRow dr in dtGrp.Rows)
                        {
                            try
                            {
                                // This is the same row-by-row insert as the OLE DB branch, but
                                // with named markers.
                                StringBuilder Headersb = new StringBuilder();
                                Headersb.Append("INSERT INTO [" + cacheTableName + "] ");
                                Headersb.Append("(");
                                foreach (DataColumn dc in dtGrp.Columns)
                                {
                                    try
                                    {
                                        Headersb.Append("[" + dc.ColumnName + "], ");
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                Headersb.Append(")");
                                Headersb.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtGrp.Columns)
                                {
                                    string Val = dr[dc.ColumnName].ToString();

                                    if (Val == "") Val = null;

                                    // The marker number is values.Count taken before the value is
                                    // added, so the twelve columns map to @p0 through @p11 in
                                    // order.
                                    Headersb.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add((object)Val ?? DBNull.Value);

                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                string BodySql = Headersb.Append(")").ToString();

                                if (BodySql.ToLower().Contains("[["))
                                    BodySql = BodySql.Replace("[[", "[");
                                if (BodySql.ToLower().Contains("]]"))
                                    BodySql = BodySql.Replace("]]", "]");

                                SQLiteCommand cmd2 = new SQLiteCommand(BodySql, conn);
                                for (int i = 0; i < values.Count; i++)
                                {
                                    // The names are rebuilt from the index i, so each one matches
                                    // the @p marker written for the same column in the header
                                    // loop.
                                    cmd2.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                        dtAllUsers = GetRecordsFromSLQ(cacheTableName, conn, "");
                    }

                    // The sync time is recorded only after the group rows were written, with the
                    // timestamp taken when this fetch began.
                    GroupUsersSyncTime = currentDate;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // GroupUsersSyncTime is typed object, so ToString uses the boxed
                        // DateTime's format for the current culture.
                        lblsync.Content = GroupUsersSyncTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
        }

        /// <summary>
        /// Fetches one group's members and inserts them into the member cache table. As a side
        /// effect it leaves cacheTableName naming that table, which GetGroups switches back before
        /// it saves the groups.
        /// </summary>
        private void WriteGroupUserstoDB(string Identity, string urlName, WSManConnectionInfo connectionInfo, Runspace rs)
        {
            try
            {
                // SessionIndex is saved and restored around FetchGroupusers, so any change made
                // during that call is undone and member rows get the same Session Index as their
                // group.
                int index = SessionIndex;
                FetchGroupusers();
                SessionIndex = index;

                // Each group's members get their own timestamp, taken when that group's member
                // fetch starts, so it is slightly later than the group rows' Current Date.
                DateTime currentDate = DateTime.Now;

                // The columns are the same twelve, in the same order, as the group table, so the
                // two cache tables share one layout.
                DataTable table = new DataTable();
                table.Columns.Add("Display Name");
                table.Columns.Add("E-mail Address");
                table.Columns.Add("Distinguished Name");
                table.Columns.Add("Alias");
                table.Columns.Add("Identity");
                table.Columns.Add("ObjectType");
                table.Columns.Add("Recipient Type");
                table.Columns.Add("Created Date");
                table.Columns.Add("Modified Date");
                table.Columns.Add("Session Index");
                table.Columns.Add("Current Date");
                table.Columns.Add("Context Login");

                try
                {
                    // This runs on the same runspace as the group query, once for each group.
                    PowerShell psCmd = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    psCmd.AddParameter("-Identity", Identity);
                    psCmd.AddParameter("-ResultSize", "unlimited");
                    psCmd.Runspace = rs;
                    Collection<PSObject> PSOutput = psCmd.Invoke();
                    if (PSOutput != null && PSOutput.Count > 0)
                    {
                        foreach (PSObject PSItem in PSOutput)
                        {
                            DataRow dr = table.NewRow();

                            dr["Display Name"] = PSItem.Properties["DisplayName"].Value.ToString();

                            string primarySMTPAddress = PSItem.Properties["primarysmtpaddress"].Value.ToString();
                            // When primarysmtpaddress is empty, the member's WindowsLiveId value
                            // is stored as its E-mail Address instead.
                            if (!string.IsNullOrEmpty(primarySMTPAddress))
                            {
                                dr["E-mail Address"] = primarySMTPAddress;
                            }
                            else
                            {
                                dr["E-mail Address"] = PSItem.Properties["WindowsLiveId"].Value.ToString();
                            }

                            dr["Distinguished Name"] = PSItem.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = PSItem.Properties["Alias"].Value.ToString();
                            dr["Identity"] = PSItem.Properties["Identity"].Value.ToString();
                            // The parent group's Identity in ObjectType links each member row to
                            // its group, and Recipient Type is left empty.
                            dr["ObjectType"] = Identity;
                            dr["Recipient Type"] = "";
                            // Member dates are passed through Convert.ToDateTime with the current
                            // culture, while group rows store the raw property values.
                            dr["Created Date"] = Convert.ToDateTime(PSItem.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                            dr["Modified Date"] = Convert.ToDateTime(PSItem.Properties["WhenChanged"].Value, CultureInfo.CurrentCulture);
                            dr["Session Index"] = SessionIndex + 1;
                            dr["Current Date"] = convertvaluetodbtype_singlequote(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                            table.Rows.Add(dr);
                            table.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing member stops this group's member loop, and the rows already built
                    // are still written below.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                }

                // A group with no members writes nothing and leaves lblsync unchanged.
                if (table.Rows.Count > 0)
                {
                    #region ...

                    if (_objConn.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)_objConn;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        {
                        }
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                        {
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;

                            // The destination is cacheTableName, which FetchGroupusers set to the
                            // member table at the start of this method.
                            bulkCopy.DestinationTableName = cacheTableName;
                            bulkCopy.WriteToServer(table);
                        }

                    }

                    else if (_objConn.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)_objConn;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        {
                        }

                        // Each member row is inserted with positional markers in column order, in
                        // the same way as in GetGroups. A failed row is logged and skipped.
                        foreach (DataRow dr in table.Rows)
                        {
                            try
                            {
                                StringBuilder Headersb = new StringBuilder();
                                Headersb.Append("INSERT INTO [" + cacheTableName + "] ");
                                Headersb.Append("(");
                                foreach (DataColumn dc in table.Columns)
                                {
                                    try
                                    {
                                        Headersb.Append("[" + dc.ColumnName + "], ");
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                Headersb.Append(")");
                                Headersb.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in table.Columns)
                                {
                                    string Val = dr[dc.ColumnName].ToString();

                                    if (Val == "") Val = null;

                                    values.Add((object)Val ?? DBNull.Value);
                                    Headersb.Append("?, ");

                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                string BodySql = Headersb.Append(")").ToString();

                                if (BodySql.ToLower().Contains("[["))
                                    BodySql = BodySql.Replace("[[", "[");
                                if (BodySql.ToLower().Contains("]]"))
                                    BodySql = BodySql.Replace("]]", "]");

                                OleDbCommand cmd2 = new OleDbCommand(BodySql, conn);
                                foreach (object paramValue in values)
                                {
                                    cmd2.Parameters.AddWithValue("?", paramValue);
                                }
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                    }

                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)_objConn;
                        try
                        {
                            conn.Open();
                        }
                        catch
                        {
                        }

                        // Named markers @p0 to @p11 are built from values.Count, in the same way
                        // as the group insert.
                        foreach (DataRow dr in table.Rows)
                        {
                            try
                            {
                                StringBuilder Headersb = new StringBuilder();
                                Headersb.Append("INSERT INTO [" + cacheTableName + "] ");
                                Headersb.Append("(");
                                foreach (DataColumn dc in table.Columns)
                                {
                                    try
                                    {
                                        Headersb.Append("[" + dc.ColumnName + "], ");
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                Headersb.Append(")");
                                Headersb.Append(" VALUES (");

                                List<object> values = new List<object>();
                                foreach (DataColumn dc in table.Columns)
                                {
                                    string Val = dr[dc.ColumnName].ToString();

                                    if (Val == "") Val = null;

                                    Headersb.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add((object)Val ?? DBNull.Value);

                                }
                                Headersb.Remove(Headersb.Length - 2, 1);
                                string BodySql = Headersb.Append(")").ToString();

                                if (BodySql.ToLower().Contains("[["))
                                    BodySql = BodySql.Replace("[[", "[");
                                if (BodySql.ToLower().Contains("]]"))
                                    BodySql = BodySql.Replace("]]", "]");

                                SQLiteCommand cmd2 = new SQLiteCommand(BodySql, conn);
                                for (int i = 0; i < values.Count; i++)
                                {
                                    cmd2.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                    }

                    #endregion

                    // lblsync is updated after every group whose members were saved, so it moves
                    // forward during a long fetch.
                    GroupUsersSyncTime = currentDate;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblsync.Content = GroupUsersSyncTime.ToString();
                    }));
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }

        private void FetchDatafromLocal()
        {
            try
            {
                // PowerShell is used only when the cache read produced no rows. Otherwise the
                // cached rows are listed directly.
                if (dtAllUsers.Rows.Count == 0)
                {
                    // PSCredential takes a SecureString, so Password is copied into one a
                    // character at a time.
                    SecureString pwds = new SecureString();
                    char[] chars = Password.ToCharArray();
                    foreach (char c in chars)
                    {
                        pwds.AppendChar(c);
                    }
                    PSCredential credentials = new PSCredential(this.UserName, pwds);

                    var connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);

                    string urlName = "https://outlook.office365.com/powershell-liveid/";
                    Runspace rs = null;

                    // Without MFA, a runspace is opened from UserName and Password and opened
                    // again if it comes back closed. GetGroups disposes it when it finishes.
                    if (!Valuestore.UseMFA)
                    {
                        MailSuite.Support.Common.OpenRunspace(UserName, Password, urlName, out rs, connectionInfo, "");
                        if (rs.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            rs.Open();
                        }

                    }
                    else
                    {
                        string errorMsg = string.Empty;

                        // Under MFA the runspace is created once and kept in
                        // Valuestore.RegularRunspace. Later dialogs reuse it and replace it with a
                        // new connection if it was closed.
                        if (Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref errorMsg, out rs, "");
                            MailSuite.Support.Valuestore.RegularRunspace = rs;

                        }
                        else
                        {
                            rs = MailSuite.Support.Valuestore.RegularRunspace;
                            if (rs.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref errorMsg, out rs, "");
                                MailSuite.Support.Valuestore.RegularRunspace = rs;
                            }
                        }
                    }

                    // dtAllUsers is passed by ref, so GetGroups replaces it first with the fetched
                    // group table and then with the reread cache.
                    GetGroups(UserName, Password, urlName, connectionInfo, ref dtAllUsers, rs);
                }

                // This runs for both sources: rows read from the cache or rows just fetched and
                // cached.
                if (dtAllUsers.Rows.Count > 0)
                {
                    int ObjCount = 0;

                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                    AllGroupColl = new Dictionary<string, string[]>();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Only the Display Name and E-mail Address columns are projected.
                        // Distinct() compares the UsersInformation objects with that type's own
                        // equality.
                        List<UsersInformation> UsersList = (from rw in dtAllUsers.AsEnumerable()
                                     select new UsersInformation()
                                     {
                                         GroupName = rw.Field<string>("Display Name"),
                                         GroupEmailAddress = rw.Field<string>("E-mail Address")
                                     }).Distinct().ToList();

                        foreach (UsersInformation user in UsersList)
                        {

                            ListviewCol lv1 = new ListviewCol();
                            lv1.Names = user.GroupName;
                            lv1.primarySMTPAddress = user.GroupEmailAddress;
                            // AccessRight joins GroupAccessRights with a comma and a space. For
                            // example, two rights A and B give A, B.
                            lv1.AccessRight = String.Join(", ", user.GroupAccessRights.ToArray());
                            lv1.IsInherited = "NO";
                            Listviewcollection.Add(lv1);
                            ObjCount += 1;
                        }
                        Listviewcollection = Listviewcollection.OrderBy(o => o.Names).ToList();

                        // This binding stays unless GroupColl is set, in which case the completion
                        // handler rebinds the list view.
                        lstGrps.ItemsSource = Listviewcollection;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Errors, including a failed runspace connection, are logged here, so the worker
                // still completes and the completion handler restores the controls.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "groupselectiondialog", ex.Message);
            }
        }

        #endregion
    }
}
