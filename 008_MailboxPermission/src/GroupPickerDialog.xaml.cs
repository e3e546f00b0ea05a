/*
 * Builds a window that lists directory groups for selection, backed by a local cache table. When
 * the window loads, it disables its controls and reads the cache connection from a settings XML
 * file. It loads the current contents of the cache table and then starts a background worker. The
 * worker pages through Microsoft Graph for every group and for each group's members, and inserts
 * the rows into the same table through whichever of SQL Server, OLE DB or SQLite the connection
 * object turns out to be. When the worker finishes, any previously chosen groups are restored and
 * the list is filled. The methods share the connection object, the result table, the session
 * counter and the cache table name, and UI changes from the worker thread go through
 * Dispatcher.Invoke.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Net;
using System.Web;
using System.ComponentModel;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Security;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using ExchangeMailExtractor;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using GroupsInformation = IxneVio.GroupsInformation;
using ListviewCol = IxneVio.ListviewCol;
namespace MailboxPermission
{
    public partial class GroupPickerDialog : Window
    {
        DataTable dt = new DataTable();
        /// <summary>
        /// Time of the last enumeration that produced rows. The worker thread sets it just before
        /// it marshals the label update to the UI thread, so the label shows this value.
        /// </summary>
        DateTime datetime = DateTime.Now;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// Replaced by a fresh instance in rootGrp_Loaded, which is where its handlers are
        /// attached.
        /// </summary>
        BackgroundWorker bgworker = new BackgroundWorker();
        BackgroundWorker bgDBworker = new BackgroundWorker();
        public Dictionary<string, string[]> GroupCollection = new Dictionary<string, string[]>();
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        public Dictionary<string, string[]> GroupSelectionCollection = new Dictionary<string, string[]>();
        List<UsersInformation> userlist = new List<UsersInformation>();
        /// <summary>
        /// Most recent snapshot of the cache table. GetCacheConnectionSettings fills it on the UI
        /// thread, and GetAllGroupsfromAD refreshes and returns it from the worker thread after
        /// inserting rows.
        /// </summary>
        DataTable DBResult = new DataTable();
        List<GroupsInformation> grouplist = new List<GroupsInformation>();
        FetchLicense megainfo = new FetchLicense();
        public Dictionary<string, string[]> AllGroupColl = new Dictionary<string, string[]>();
        /// <summary>
        /// Cleared at the start of every enumeration in GetAllGroupsfromAD.
        /// </summary>
        public Dictionary<string, string> checkgrouptype = new Dictionary<string, string>();
        string contentCopy = string.Empty;
        public string SelectedListBoxItem = string.Empty;
        /// <summary>
        /// Session counter. Every cached row gets LoadCount + 1 in its Session Index column, so all
        /// rows from one enumeration share the same index.
        /// </summary>
        int LoadCount;
        ListViewItem previousitem;
        public short Reports;
        /// <summary>
        /// Null until the first GetCacheConnectionSettings call, then held for the window's
        /// lifetime. The provider is chosen by the lowercased ToString of this object: text
        /// containing "sqlconnection" selects SQL Server, "oledbconnection" selects OLE DB, and
        /// anything else is cast to SQLiteConnection.
        /// </summary>
        object DBConnectionString = null;
        bool isInitialized;
        public bool UseUsers;
        public bool MailboxReport;
        public Dictionary<string, string[]> GroupColl;
        public Dictionary<string, string[]> RecipientCollection;
        public Dictionary<string, string[]> GroupSelectionColl;
        public bool RefreshGroups;
        public bool RefreshAllGroups;
        public bool ANDCondition;
        public bool ORCondition;
        public bool IncludeGroupAttributes;
        public bool ExcludeGroupAttributes;
        bool isBusy;

        public GroupPickerDialog()
        {
            InitializeComponent();
        }
        private void rootGrp_Activated(object sender, EventArgs e)
        {
        }
        private void rootGrp_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // resetvalues runs first because it hides the attributes checkbox and clears
                // RefreshAllGroups. The lines below then set RefreshAllGroups to true and show the
                // checkbox when UseUsers is set; swapping this order would undo both.
                resetvalues();
                SearchResultGrp.Height = 265;
                GenerateGrpstackpanel.Visibility = System.Windows.Visibility.Visible;
                LbtnAdd.IsEnabled = false;
                RefreshAllGroups = true;
                btnRefresh.IsEnabled = false;
                listGroup.SelectedIndex = 0;
                btnRefreshGrp.IsEnabled = false;
                if (UseUsers)
                 chkIncludeGroupAttributes.Visibility = System.Windows.Visibility.Visible;
                // Set before GetCacheConnectionSettings, which reads and queries this table name.
                // GetAllGroupsfromAD later inserts into the same table.
                cachetable = "Cache_AllGroups";
                SelectedListBoxItem = "All Groups";
                GetCacheConnectionSettings();
                // A new worker gets the DoWork and completion handlers exactly once, so each load
                // runs GetAllGroupsfromAD a single time.
                bgworker = new BackgroundWorker();
                bgworker.DoWork += new DoWorkEventHandler(bgworker_DoWork);
                bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgworker_RunWorkerCompleted);
                // Enumeration runs off the UI thread, which is why GetAllGroupsfromAD marshals its
                // progress bar and label changes through Dispatcher.Invoke.
                bgworker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // An exception here is logged, not rethrown. If it happens before RunWorkerAsync,
                // the worker never starts and the controls disabled by resetvalues stay disabled.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Activated", ex.Message);
            }
        }
        private void resetvalues()
        {
            // Locks every selection and search control and hides the status indicators while
            // groups are loaded. UserAttributesDialog.itemmappingList is static, so clearing it
            // also affects other windows that share it.
            btnlgroups.IsEnabled = false;
            chkexcludegrps.IsEnabled = false;
            btnSearch.IsEnabled = false;
            listGroup.IsEnabled = false;
            lblGroupStatus.Visibility = System.Windows.Visibility.Hidden;
            lblProgressStatus.Visibility = System.Windows.Visibility.Hidden;
            progressBargetGroup.Visibility = System.Windows.Visibility.Hidden;
            chkIncludeGroupAttributes.Visibility = System.Windows.Visibility.Hidden;
            UserAttributesDialog.itemmappingList = null;
            RefreshAllGroups = false;
            lblRefresh.Visibility = System.Windows.Visibility.Hidden;
            lbtnAllGroups.IsEnabled = false;
            lbtnGroups.IsEnabled = false;
            lbtnSecurityGroups.IsEnabled = false;
            LbtnAdd.IsEnabled = false;
        }

        #region GetAllGroups From AD
        void bgworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The returned table is discarded here; the results reach the rest of the window
            // through the DBResult field and the cache table.
            GetAllGroupsfromAD();
        }

        private void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        void bgworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread because the worker was started from it. Earlier selections are
            // restored only when the caller supplied GroupSelectionColl; LoadLGCollection runs in
            // either case.
            if (GroupSelectionColl != null)
            {
                LoadExistingGroups();
            }
            LoadLGCollection();
        }
        private void GetCacheConnectionSettings()
        {
            try
            {
                // The settings file is read only once per window. Later calls reuse the stored
                // connection object and only query the table again.
                if (DBConnectionString == null)
                {
                    DatabaseSettings ds = new DatabaseSettings();
                    string logfoldername = getLogFOlder();
                    // Builds the settings path under the log folder, for example
                    // "<logfolder>\\Pelvera Office 365 Management Suite
                    // Settings\\ServerSettings.xml".
                    string reportpreviewDBPath = string.Format("{0}\\{1}\\{2}.XML", logfoldername, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string serverName = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;
                    // These ref values are filled by the call, but only the returned connection
                    // object is used below.
                    short authenticationMode = 0;
                    short dbType = 0;
                    DBConnectionString = ds.GetSqlServerSettingsFromXML(reportpreviewDBPath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
                }
                // The table name is handed to StoreQueryResult before the read, so both work
                // against the same cachetable value.
                StoreQueryResult(cachetable);
                // SQL Server reads use the [dbo] schema prefix; the OLE DB and SQLite reads
                // bracket only the table name. For example, Cache_AllGroups becomes
                // [dbo].[Cache_AllGroups] on SQL Server and [Cache_AllGroups] otherwise.
                if (DBConnectionString.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection oConn = (SqlConnection)DBConnectionString;
                    DBResult = getRecordsFromSql(String.Format("[dbo].[{0}]", cachetable), oConn, "");
                }
                else if (DBConnectionString.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oConn = (OleDbConnection)DBConnectionString;
                    DBResult = getRecordsFromMdb(String.Format("[{0}]", cachetable), oConn, "");
                }
                else
                {
                    SQLiteConnection oConn = (SQLiteConnection)DBConnectionString;
                    DBResult = getRecordsFromSql(String.Format("[{0}]", cachetable), oConn, "");
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so DBResult keeps whatever it held before,
                // which is an empty table on the first call.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsersfromDB", ex.Message);
            }
        }
        private DataTable GetAllGroupsfromAD()
        {
            try
            {
                DateTime CurrentDatetime = DateTime.Now;
                string GroupTypes = string.Empty;
                string Groups = string.Empty;

                List<Microsoft.Graph.Group> groupdet = new List<Microsoft.Graph.Group>();

                DataTable groupCol = new System.Data.DataTable();
                // Both lookups are rebuilt from scratch on every enumeration rather than merged
                // with earlier runs. Valuestore.Type_of_Group is shared beyond this window.
                checkgrouptype = new Dictionary<string, string>();
                Valuestore.Type_of_Group = new Dictionary<string, string[]>();
                // This method runs on the worker thread, so progress bar changes must be invoked
                // on the UI dispatcher.
                Dispatcher.Invoke(new Action(delegate ()
                {

                    progressBargetGroup.Visibility = System.Windows.Visibility.Visible;
                    progressBargetGroup.IsIndeterminate = true;
                }));
                // These ten columns match the member table in GetGroupMembers, so both kinds of
                // rows go into the same cache table. Context Login is never set for group rows; it
                // ends up as DBNull when inserted.
                groupCol.Columns.Add("Display Name");
                groupCol.Columns.Add("E-mail Address");
                groupCol.Columns.Add("Alias");
                groupCol.Columns.Add("Identity");
                groupCol.Columns.Add("ObjectType");
                groupCol.Columns.Add("Created Date");
                groupCol.Columns.Add("Modified Date");
                groupCol.Columns.Add("Session Index");
                groupCol.Columns.Add("Current Date");
                groupCol.Columns.Add("Context Login");

                try
                {
                    // Result blocks only the worker thread. If this call throws, the inner catch
                    // logs it and groupCol stays empty, so nothing is written.
                    var groups = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                    bool isOdataNextLink = false;

                    // Collects every page before any row is built. For example, if the service
                    // returns three pages, the loop body runs three times and follows
                    // NextPageRequest twice.
                    do
                    {
                        isOdataNextLink = false;
                        foreach (Group user in (List<Microsoft.Graph.Group>)groups.CurrentPage.ToList())
                        {
                            groupdet.Add(user);
                        }
                        if (groups.NextPageRequest != null)
                        {
                            groups = groups.NextPageRequest.GetAsync().Result;
                            isOdataNextLink = true;
                        }

                    }
                    while (isOdataNextLink);
                    foreach (Microsoft.Graph.Group g in groupdet)
                    {
                        // Only a Mail value equal to the empty string is skipped; a null Mail is
                        // not equal to string.Empty, so that group still gets a row.
                        if(g.Mail!=string.Empty)
                        {
                        object ID = g.Id;
                        object Name = g.DisplayName;
                        object Email = g.Mail; ;

                        GroupTypes = string.Empty;
                        // Classification order: a group whose GroupTypes contains "Unified" is
                        // office365groups. Otherwise a group with SecurityEnabled true is
                        // securitygroup, and everything else, including a null SecurityEnabled, is
                        // distributiongroups.
                        if (g.GroupTypes.ToList().Count > 0 && g.GroupTypes.Contains("Unified"))
                            GroupTypes = "office365groups";
                        else
                        {
                            if (g.SecurityEnabled == true)
                                GroupTypes = "securitygroup";
                            else
                                GroupTypes = "distributiongroups";
                        }
                        object MailEnabled = g.MailEnabled;
                        object SecurityEnabled = g.SecurityEnabled;
                        object Alias = g.MailNickname;
                        // Value throws when either timestamp is missing. The catch below then ends
                        // the whole loop, so rows already built are still saved, but later groups
                        // and GetGroupMembers are skipped.
                        DateTime CreatedDate = g.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                        DateTime ModifiedDate = g.RenewedDateTime.Value.UtcDateTime.ToLocalTime();
                        object Hidden = g.Visibility;

                        DataRow row = groupCol.NewRow();
                        row["Display Name"] = Name;
                        row["E-mail Address"] = Email;
                        row["ObjectType"] = GroupTypes;
                        row["Alias"] = Alias;
                        row["Identity"] = ID;
                        // Dates are formatted with the invariant pattern MM/dd/yyyy HH:mm:ss
                        // before conversion, so the text does not depend on the user's culture.
                        row["Created Date"] = UserPickerWindow.convertvaluetodbtype(CreatedDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        row["Modified Date"] = UserPickerWindow.convertvaluetodbtype(ModifiedDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        row["Session Index"] = LoadCount + 1;
                        row["Current Date"] = UserPickerWindow.convertvaluetodbtype(CurrentDatetime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        groupCol.Rows.Add(row);
                        // Accepting changes marks each row as unchanged. The rows stay in groupCol
                        // and are inserted one by one below.
                        groupCol.AcceptChanges();
                        }

                    }
                    // Member rows are fetched and written to the cache table here, before the
                    // group rows are inserted below. As a result, member rows reach the table
                    // first.
                    GetGroupMembers();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                }
                // When no group rows were built, the table is not touched and the enumeration
                // labels keep their previous state.
                if (groupCol.Rows.Count > 0)
                {
                    // Reassigned here so the inserts below always target the all-groups table,
                    // whatever value cachetable held during GetGroupMembers.
                    cachetable = "Cache_AllGroups";
                    if (DBConnectionString.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection oConn = (SqlConnection)DBConnectionString;
                        try
                        {
                            // Opening a connection that is already open throws. The empty catch
                            // lets a connection opened by an earlier call be reused.
                            oConn.Open();
                        }
                        catch
                        {
                        }

                        // Each row is inserted in its own try, so one failed insert is logged and
                        // the remaining rows are still written.
                        foreach (DataRow drTemp in groupCol.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                // For the ten columns this builds INSERT INTO [Cache_AllGroups]
                                // ([Display Name], ..., [Context Login] ) VALUES (@p0, ..., @p9 ).
                                // Column names come from the DataTable, and every value goes in as
                                // a parameter.
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                // Removes only the comma from the trailing comma and space. For
                                // example, "[Context Login], " becomes "[Context Login] " before
                                // the closing parenthesis is added.
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    sb.Append(string.Format("@p{0}, ", fieldValues.Count));
                                    // Empty text is stored as DBNull rather than "". For example,
                                    // the unset Context Login of a group row becomes NULL in the
                                    // table.
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                // Collapses doubled brackets, so a name that already carries
                                // brackets, such as [x], does not end up as [[x]] in the
                                // statement.
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }

                                SqlCommand cmdTest = new SqlCommand(sSQL, oConn);
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    // Parameter names are built with the same counter as the
                                    // placeholders, so @p0 through @p9 line up with the columns in
                                    // order.
                                    cmdTest.Parameters.AddWithValue("@p" + i, fieldValues[i]);
                                }
                                cmdTest.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                        // Reads the whole table back, including the member rows written by
                        // GetGroupMembers, so DBResult reflects everything cached.
                        DBResult = getRecordsFromSql(String.Format("[dbo].[{0}]", cachetable), oConn, "");
                        isEnumerate = true;
                    }
                    else if (DBConnectionString.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oConn = (OleDbConnection)DBConnectionString;
                        try
                        {
                            oConn.Open();
                        }
                        catch
                        {
                        }

                        foreach (DataRow drTemp in groupCol.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    // OLE DB uses positional ? markers, so the values must be
                                    // added below in the same column order.
                                    sb.Append("?, ");
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }

                                OleDbCommand cmdTest = new OleDbCommand(sSQL, oConn);
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    // OLE DB binds parameters by position, not by name, which is
                                    // why every parameter can be named "?".
                                    cmdTest.Parameters.AddWithValue("?", fieldValues[i]);
                                }
                                cmdTest.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                        DBResult = getRecordsFromMdb(cachetable, oConn, "");
                        isEnumerate = true;
                    }
                    else
                    {
                        SQLiteConnection oConn = (SQLiteConnection)DBConnectionString;
                        try
                        {
                            oConn.Open();
                        }
                        catch
                        {
                        }
                        // All SQLite inserts share one transaction and are committed together at
                        // the end. A row whose insert throws is logged and skipped, and the other
                        // rows are still committed.
                        SQLiteTransaction dbTrans = oConn.BeginTransaction();
                        SQLiteCommand cmd = oConn.CreateCommand();

                        foreach (DataRow drTemp in groupCol.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in groupCol.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    sb.Append(string.Format("@p{0}, ", fieldValues.Count));
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }

                                cmd.CommandText = sSQL;
                                // The one command object is reused for every row, so its
                                // parameters must be cleared first. Otherwise each row would carry
                                // the previous row's parameters as well.
                                cmd.Parameters.Clear();
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    cmd.Parameters.AddWithValue("@p" + i, fieldValues[i]);
                                }
                                cmd.ExecuteNonQuery();

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
                            }
                        }
                        dbTrans.Commit();
                        cmd.Dispose();
                        DBResult = getRecordsFromSql(cachetable, oConn, "");
                        isEnumerate = true;
                    }
                    // The new time is stored before the UI update so the invoked delegate displays
                    // it.
                    datetime = CurrentDatetime;
                    Dispatcher.Invoke(new Action(delegate ()
                    {
                        labelEnumeration.Visibility = System.Windows.Visibility.Visible;
                        lblEnumerationLoadstatus.Visibility = System.Windows.Visibility.Visible;
                        lblEnumerationLoadstatus.Content = datetime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
            // When nothing was fetched, this returns the table read earlier by
            // GetCacheConnectionSettings.
            return DBResult;
        }
        private void GetGroupMembers()
        {
            try
            {
                // GetcachedGroupMembers runs between the save and the restore, so the member rows
                // below get the same Session Index as the group rows of this enumeration.
                int sessionindexvalue = LoadCount;
                GetcachedGroupMembers();
                LoadCount = sessionindexvalue;
                DateTime CurrentDatetime = DateTime.Now;
                // Uses the same ten columns as the group table so these rows can go into the same
                // cache table. Identity is never set for member rows, so it is stored as DBNull.
                DataTable dtUsers = new System.Data.DataTable();
                dtUsers.Columns.Add("Display Name");
                dtUsers.Columns.Add("E-mail Address");
                dtUsers.Columns.Add("Alias");
                dtUsers.Columns.Add("Identity");
                dtUsers.Columns.Add("ObjectType");
                dtUsers.Columns.Add("Created Date");
                dtUsers.Columns.Add("Modified Date");
                dtUsers.Columns.Add("Session Index");
                dtUsers.Columns.Add("Current Date");
                dtUsers.Columns.Add("Context Login");
                try
                {
                    // Requests every group with its members expanded in the same response, rather
                    // than issuing one request per group.
                    string query = string.Format(Valuestore.AzureResourceUrl + "/v1.0/groups/?$expand=members", new object[0]);
                    GraphProperties.RootObject template = new GraphProperties.RootObject();
                    // The first pass uses the base query. Each later pass follows the
                    // @odata.nextLink taken from the previous page, and the loop stops once a page
                    // arrives without one.
                    do
                    {
                        if (!string.IsNullOrEmpty(template.nextPage))
                        {
                            query = template.nextPage;
                        }
                        // A token is requested before every page rather than once for the whole
                        // loop.
                        string accesstoken = Common.GetAuthResult();
                        System.Net.HttpWebRequest webrequest = WebRequest.Create(query) as HttpWebRequest;
                        webrequest.Headers.Add("Authorization", "Bearer " + accesstoken);
                        Newtonsoft.Json.Linq.JObject page = Newtonsoft.Json.Linq.JObject.Parse(new StreamReader(webrequest.GetResponse().GetResponseStream()).ReadToEnd().ToString());
                        // Casting a missing @odata.nextLink to string yields null, which ends the
                        // loop after this page.
                        template.nextPage = (string)page["@odata.nextLink"];
                        foreach (var rs in page["value"])
                        {
                            try
                            {
                                // The group's display name is written to the ObjectType column of
                                // every member row, while the member's own name goes to Display
                                // Name.
                                string ObjectType = rs["displayName"].ToString();
                                string Email = rs["mail"].ToString();
                                Newtonsoft.Json.Linq.JArray members = (Newtonsoft.Json.Linq.JArray)rs["members"];
                                string CreatedDate = rs["createdDateTime"].ToString();
                                string ModifiedDate = rs["renewedDateTime"].ToString();
                                string Alias = rs["mailNickname"].ToString();
                                // A date that cannot be parsed throws here. The per-group catch
                                // then skips all of this group's members and moves on to the next
                                // group.
                                DateTime createddate = DateTime.Parse(CreatedDate);
                                DateTime modifieddate = DateTime.Parse(ModifiedDate);
                                // Produces one row per member, so a group with three members
                                // yields three rows. Each member has its own try, so one bad
                                // member entry skips only that row.
                                foreach (var rs1 in members)
                                {
                                    try
                                    {
                                        string Name = rs1["displayName"].ToString();
                                        string Visibility = rs1["jobTitle"].ToString();
                                        // The member's mail value fills the E-mail Address column.
                                        // An empty value is later stored as DBNull.
                                        string UserPrincipalName = rs1["mail"].ToString();

                                        DataRow row = dtUsers.NewRow();
                                        row["Display Name"] = Name;
                                        row["E-mail Address"] = UserPrincipalName;
                                        row["ObjectType"] = ObjectType;
                                        row["Alias"] = Alias;
                                        row["Created Date"] = UserPickerWindow.convertvaluetodbtype(createddate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        row["Modified Date"] = UserPickerWindow.convertvaluetodbtype(modifieddate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        row["Session Index"] = LoadCount + 1;
                                        row["Current Date"] = UserPickerWindow.convertvaluetodbtype(CurrentDatetime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        row["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        dtUsers.Rows.Add(row);
                                        dtUsers.AcceptChanges();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }

                        }

                    }
                    while (!string.IsNullOrEmpty(template.nextPage));
                }
                catch (Exception ex)
                {
                    // A failure while paging keeps the rows already built; they are still inserted
                    // below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                }

                // These inserts use the same statement shape, empty-to-DBNull rule and per-row try
                // as in GetAllGroupsfromAD. The table is not read back here; GetAllGroupsfromAD
                // refreshes DBResult afterwards.
                if (dtUsers.Rows.Count > 0)
                {
                    if (DBConnectionString.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection oConn = (SqlConnection)DBConnectionString;
                        try
                        {
                            // An already open connection makes Open throw, and the empty catch
                            // lets that connection be reused.
                            oConn.Open();
                        }
                        catch
                        {
                        }

                        foreach (DataRow drTemp in dtUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    // The placeholder index comes from fieldValues.Count before
                                    // the value is added, which gives @p0 through @p9 in column
                                    // order.
                                    sb.Append(string.Format("@p{0}, ", fieldValues.Count));
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }
                                SqlCommand cmdTest = new SqlCommand(sSQL, oConn);
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    cmdTest.Parameters.AddWithValue("@p" + i, fieldValues[i]);
                                }
                                cmdTest.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                    }
                    else if (DBConnectionString.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oConn = (OleDbConnection)DBConnectionString;
                        try
                        {
                            oConn.Open();
                        }
                        catch
                        {
                        }

                        foreach (DataRow drTemp in dtUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    // Positional ? markers; the values added below must follow the
                                    // same column order.
                                    sb.Append("?, ");
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }
                                OleDbCommand cmdTest = new OleDbCommand(sSQL, oConn);
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    // OLE DB binds by position, so the parameter name "?" is not
                                    // used for matching.
                                    cmdTest.Parameters.AddWithValue("?", fieldValues[i]);
                                }
                                cmdTest.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        SQLiteConnection oConn = (SQLiteConnection)DBConnectionString;
                        try
                        {
                            oConn.Open();
                        }
                        catch
                        {
                        }
                        // This SQLite path uses no transaction. Each insert commits on its own,
                        // and a new command is created per row.
                        foreach (DataRow drTemp in dtUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.Append(string.Format("INSERT INTO [{0}] ", cachetable));

                                sb.Append("(");
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    try
                                    {
                                        sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                sb.Remove(sb.Length - 2, 1);
                                sb.Append(")");
                                sb.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn dc in dtUsers.Columns)
                                {
                                    string value = drTemp[dc.ColumnName].ToString();
                                    sb.Append(string.Format("@p{0}, ", fieldValues.Count));
                                    fieldValues.Add(value == "" ? (object)DBNull.Value : value);
                                }
                                sb.Remove(sb.Length - 2, 1);
                                string sSQL = sb.Append(")").ToString();
                                if (sSQL.ToLower().Contains("[["))
                                {
                                    sSQL = sSQL.Replace("[[", "[");
                                }
                                if (sSQL.ToLower().Contains("]]"))
                                {
                                    sSQL = sSQL.Replace("]]", "]");
                                }

                                SQLiteCommand cmdInsert = new SQLiteCommand(sSQL, oConn);
                                for (int i = 0; i < fieldValues.Count; i++)
                                {
                                    cmdInsert.Parameters.AddWithValue("@p" + i, fieldValues[i]);
                                }
                                cmdInsert.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                    }

                    // Only the label text is updated here. GetAllGroupsfromAD makes the labels
                    // visible after writing the group rows, once group rows exist.
                    datetime = CurrentDatetime;
                    Dispatcher.Invoke(new Action(delegate ()
                    {
                        lblEnumerationLoadstatus.Content = datetime.ToString();

                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }

        }
        #endregion
    }
}
