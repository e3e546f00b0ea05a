/*
 * Code-behind for a WPF dialog that loads directory groups into a cache table and shows them as a
 * checkable list. On load it resets the controls and reads any cached rows for the current cache
 * table. It then starts a BackgroundWorker to refresh the groups. GetGroups pages through all
 * groups from Microsoft Graph, classifies each mail-enabled group, and inserts the rows into the
 * cache table. The connection object can be SQL Server, OleDb or SQLite, and each database method
 * picks its branch by testing the connection's type name. The static tableName is shared by every
 * method here and tells each one which cache table to use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management.Automation;
using System.Text;
using System.Data.SQLite;
using Microsoft.Win32;
using Microsoft.Online.Administration;
using System.Security;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using System.Windows.Media;
using MailSuite.Support;
using Microsoft.Graph;
using Newtonsoft.Json;
using MailArchiver;
using NormeBex;
using UserGroupMain = MailboxPermission.GroupSelectionDialog;




namespace IxneVio
{
    /// <summary>
    /// Interaction logic for GroupPickerDialogMain.xaml
    /// </summary>
    public partial class GroupPickerDialogMain : Window
    {

        public bool featurename;
        ListViewItem lstitem;
        public short Reports = 0;
        /// <summary>
        /// Holds one of SqlConnection, OleDbConnection or SQLiteConnection, so it is typed as
        /// object. Each database method casts it after matching its type name; for example, a
        /// SqlClient connection's ToString gives "System.Data.SqlClient.SqlConnection", which
        /// lowercased contains "sqlconnection". "system.data.sqlite.sqliteconnection" does not
        /// contain that text, so SQLite falls through to the final else branch.
        /// </summary>
        Object Connection;
        int sessionIndex = 0;
        /// <summary>
        /// Module name passed to every error-log call in this class.
        /// </summary>
        public static string ModuleName = "GroupPickerDialog";
        string totalCount = string.Empty;
        bool outlookUsers = false;
        /// <summary>
        /// Last cache table read back from the database; GetGroups returns it, so it keeps its
        /// previous content whenever a read or refresh fails.
        /// </summary>
        DataTable recordsTable = new DataTable();
        /// <summary>
        /// Static, so it is shared by all instances; set to true after GetGroups has inserted rows
        /// and re-read the cache.
        /// </summary>
        public static bool isEnumerate = false;
        public bool UseUsers = false, MailboxReport = false;
        public Dictionary<string, string[]> GroupCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Reset to a new empty dictionary at the start of each GetGroups call.
        /// </summary>
        public Dictionary<string, string> checkgrouptype = new Dictionary<string, string>();
        public Dictionary<string, string[]> GroupColl = new Dictionary<string, string[]>();
        public Dictionary<string, string[]> AllGroupColl = new Dictionary<string, string[]>();
        public string SelectedListBoxItem = string.Empty;
        /// <summary>
        /// Boxed DateTime, so ToString on it formats with the current culture.
        /// </summary>
        object dateCollectionTime = DateTime.Now;
        public bool RefreshGroups, RefreshAllGroups, ANDCondition, ORCondition;
        public bool IncludeGroupAttributes = false, ExcludeGroupAttributes = false;
        public string UserName = string.Empty, Password = string.Empty;
        /// <summary>
        /// Replaced with a fresh worker in Window_Loaded before its handlers are attached.
        /// </summary>
        BackgroundWorker backGroundworker = new BackgroundWorker();
        /// <summary>
        /// Static, so the current cache table name is shared by all open dialogs. It is set to
        /// "Cache_AllGroups" before each read or insert here.
        /// </summary>
        static string tableName;
        BackgroundWorker backGroundworkerAttributes = new BackgroundWorker();
        public Dictionary<string, string[]> GroupSelectionCollection = new Dictionary<string, string[]>();
        #region Declaration
        public List<ListviewCol> Listviewcollection = new List<ListviewCol>();
        DataTable dbTableLicense = new DataTable();
        List<UsersInformation> userInfoColl = new List<UsersInformation>();
        List<GroupsInformation> GroupInfoColl = new List<GroupsInformation>();
        FetchLicense fetchLic = new FetchLicense();
        public static string TenantName = string.Empty;
        #endregion Declaration

        #region Constructor
        public GroupPickerDialogMain()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Events

        /// <summary>
        /// Startup order matters: InvalidateControls clears RefreshAllGroups, so it must run before
        /// the flag is set to true below. tableName must be assigned before EnumerateUsersfromDB
        /// reads that table, and the cached rows are loaded synchronously before the background
        /// refresh starts.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InvalidateControls();
            lvwSelectedGroups.Height = 265;
            ExcludeGroups.Visibility = Visibility.Visible;
            btnExclGroupAttributes.IsEnabled = false;
            RefreshAllGroups = true;
            GroupSelection.SelectedIndex = 0;
            // The use-users checkbox is hidden by InvalidateControls and shown again only when the
            // caller set UseUsers before showing the window.
            if (UseUsers)
            {
                chkUseUsers.Visibility = Visibility.Visible;
            }
            SelectedListBoxItem = "All Groups";
            tableName = "Cache_AllGroups";
            EnumerateUsersfromDB();
            // RunWorkerCompleted is raised on the UI thread, so the completion handler can touch
            // controls directly; DoWork runs on a pool thread.
            backGroundworker = new BackgroundWorker();
            backGroundworker.DoWork += new DoWorkEventHandler(backgroundworker_DoWork);
            backGroundworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);
            backGroundworker.RunWorkerAsync();
        }

        /// <summary>
        /// Lets the Space key toggle the "chkGridBox" checkbox in the selected row. Keys that start
        /// on a CheckBox are skipped, because the checkbox handles Space itself and would otherwise
        /// be toggled twice.
        /// </summary>
        private void lvwSelectedGroups_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space && !(e.OriginalSource is CheckBox))
                {
                    int index = lvwSelectedGroups.SelectedIndex;
                    // With no selection, SelectedIndex is -1 and no container is returned. The
                    // lookup then yields null, and the null dereference below is caught and
                    // logged.
                    ListViewItem item = ((ListViewItem)lvwSelectedGroups.ItemContainerGenerator.ContainerFromIndex(index));  // ListViewItem value
                    System.Windows.Controls.CheckBox chk = FindVisualChild<System.Windows.Controls.CheckBox>(item, "chkGridBox");  // checkbox value
                    // A null (indeterminate) IsChecked takes the else branch and becomes checked.
                    if (chk.IsChecked == true)
                    {
                        chk.IsChecked = false;
                    }
                    else
                    {
                        chk.IsChecked = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedGroups_PreviewKeyDown", Ex.Message);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first descendant that is of type childItem
        /// and has the given Name. Siblings are searched in child order, and a child's subtree is
        /// searched before the next sibling. Any exception, such as a null start object, is logged
        /// and the method returns null.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    // A child of the right type but with a different Name is not returned; its own
                    // subtree is still searched.
                    if (child != null && child is childItem && ((child as FrameworkElement).Name.Equals(name)))
                        return (childItem)child;
                    else
                    {
                        childItem childOfChild = FindVisualChild<childItem>(child, name);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FindVisualChild", Ex.Message);
            }
            return null;
        }
        #endregion Events

        #region Function

        /// <summary>
        /// Invalidate Controls
        /// </summary>
        private void InvalidateControls()
        {
            // Disables the selection controls and hides the progress indicators until loading
            // finishes; Window_Loaded re-enables only what it needs.
            btnOk.IsEnabled = false;
            ChkSelectAll.IsEnabled = false;
            btnSearchGroup.IsEnabled = false;
            GroupSelection.IsEnabled = false;
            lblstatus.Visibility = Visibility.Hidden;
            lblProgress.Visibility = Visibility.Hidden;
            Groupprogressbar.Visibility = Visibility.Hidden;
            lblLoadingText.Visibility = Visibility.Hidden;
            chkUseUsers.Visibility = Visibility.Hidden;
            // Clears static selections on other classes so a selection from an earlier dialog is
            // not carried into this one.
            UserGroupMain.SelectedGroupColl = null;
            UserAttributeMain.itemmappingList = null;
            RefreshAllGroups = false;
            rbtnExclDistGroups.IsEnabled = false;
            rbtnExclSecGroups.IsEnabled = false;
            rbtnExclAttrGroups.IsEnabled = false;
            btnExclGroupAttributes.IsEnabled = false;
        }

        /// <summary>
        /// Event raised when backgroundworker starts working.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">DoworkEventArgs.</param>
        private void backgroundworker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so any UI access made from here has to go through the
            // Dispatcher.
            GetGroupsforUsersselection();

        }

        /// <summary>
        /// Event raised when backgroundworker's process get changed.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">ProgressChangedEventArgs.</param>
        private void backgroundworker_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Event raised 
        /// when backgroundworker completed background process
        /// and about to come to UI.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">RunWorkerCompletedEventArgs.</param>
        private void backgroundworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the worker ends, whether or not the work succeeded.
            LoadExistingRecipients();
            HideProgressEx();
        }


        /// <summary>
        /// Enumerate Users from DB
        /// </summary>
        private void EnumerateUsersfromDB()
        {
            try
            {
                // The connection is created only once per dialog and reused by every database
                // method; later calls skip the settings file.
                if (Connection == null)
                {

                    var fileinfo = new SPOnlineReporter.DatabaseSettings();
                    
                        string logfile = getLogFOlder();
                        // Builds the settings path as "<log folder>\<settings
                        // folder>\ServerSettings.XML" from the folder returned by getLogFOlder.
                        string xmlFilePath = string.Format(@"{0}\{1}\{2}.XML", logfile, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        string dbHost = string.Empty;
                        string dbUserName = string.Empty;
                        string dbPassword = string.Empty;
                        short dbIntsecurity = 0;
                        short dbPort = 0;
                        // The ref values are filled by the settings reader; here only the returned
                        // connection object is kept.
                        Connection = fileinfo.GetSqlServerSettingsFromXML(xmlFilePath, ref dbPort, ref dbHost, ref dbUserName, ref dbPassword, ref dbIntsecurity, Valuestore.TenantName);
                        
                   
                }

                // Called before any read, so the select below targets a table that TableCreate has
                // prepared.
                TableCreate(tableName);

                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection dbConn = (SqlConnection)Connection;
                    // SQL Server reads use a schema-qualified name, e.g.
                    // "[dbo].[Cache_AllGroups]"; the other providers use the bracketed name alone.
                    this.recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), dbConn, "");
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection dbConn = (OleDbConnection)Connection;
                    this.recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), dbConn, "");
                }
                else
                {
                    SQLiteConnection dbConn = (SQLiteConnection)Connection;
                    this.recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), dbConn, "");

                }
            }
            catch (Exception Ex)
            {
                // On failure recordsTable keeps its previous content and the error is only logged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsersfromDB", Ex.Message);
            }
        }


        /// <summary>
        /// Get Groups details from tenant.
        /// </summary>
        private DataTable GetGroups()
        {


            try
            {
                // Stamped on every row as "Current Date" and later shown as the data collection
                // time, so it records when the fetch began, not when it ended.
                DateTime startTime = DateTime.Now;
                string groupType = string.Empty;
                DataTable dtGroups = new DataTable();
                checkgrouptype = new Dictionary<string, string>();
                // Cleared on each call.
                Valuestore.Type_of_Group = new Dictionary<string, string[]>();
                // Dispatcher.Invoke marshals the UI change, because this method may run on a
                // background thread.
                this.Dispatcher.Invoke(new Action(() =>
                {

                    Groupprogressbar.Visibility = Visibility.Visible;
                    Groupprogressbar.IsIndeterminate = true;


                }));

                var jsonSettings = new JsonSerializerSettings
                {
                    DateFormatString = "yyyy-MM-ddTH:mm:ss.fffZ",
                };
            
                    {


                        // Columns added by name only are string-typed, so every value stored in a
                        // row is held as text.
                        dtGroups.Columns.Add("Display Name");
                        dtGroups.Columns.Add("E-mail Address");
                        dtGroups.Columns.Add("Alias");
                        dtGroups.Columns.Add("Identity");
                        dtGroups.Columns.Add("ObjectType");
                        dtGroups.Columns.Add("Created Date");
                        dtGroups.Columns.Add("Modified Date");
                        dtGroups.Columns.Add("Session Index");
                        dtGroups.Columns.Add("Current Date");
                        dtGroups.Columns.Add("Context Login");


                        try
                        {
                            GraphServiceClient graphClient;


                            // Graph client built from the tenant and application ids in
                            // Valuestore.
                            graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);

                            List<Microsoft.Graph.Group> groups = new List<Microsoft.Graph.Group>();
                            // .Result blocks the calling thread until each page arrives.
                            var groupsPage = graphClient.Groups.Request().GetAsync().Result;
                            bool groupFlag = false;
                            // Paging loop: all groups from the current page are collected, then
                            // the next page is requested while NextPageRequest is non-null. For
                            // example, 250 groups in pages of 100 give three passes, and the flag
                            // stays false after the last page.
                            do
                            {
                                groupFlag = false;
                                foreach (var group in groupsPage.CurrentPage.ToList())
                                {
                                    groups.Add(group);
                                }

                                if (groupsPage.NextPageRequest != null)
                                {
                                    groupsPage = groupsPage.NextPageRequest.GetAsync().Result;
                                    groupFlag = true;
                                }

                            } while (groupFlag);

                            foreach (var result in groups)
                            {

                                // Groups whose Mail is null or an empty string are skipped.
                                if (!string.IsNullOrEmpty(result.Mail))
                                {

                                    string groupidentity = result.Id;
                                    string groupname = result.DisplayName;
                                    string grpEmailAddress = result.Mail;
                                    bool? mailEnabled = result.MailEnabled;
                                    bool? SecEnabled = result.SecurityEnabled;
                                    string aliasname = result.MailNickname;
                                    groupType = string.Empty;

                                    // Classification order: a "Unified" group type wins, then
                                    // SecurityEnabled true, then everything else. A mail-enabled
                                    // security group without "Unified" is therefore
                                    // "securitygroup", and a group with SecurityEnabled null or
                                    // false is "distributiongroups".
                                    if (result.GroupTypes.ToList().Count > 0 && result.GroupTypes.Contains("Unified"))
                                    {
                                        groupType = "office365groups";
                                    }
                                    else
                                    {
                                        if (result.SecurityEnabled == true)
                                        {
                                            groupType = "securitygroup";
                                        }
                                        else
                                        {
                                            groupType = "distributiongroups";
                                        }
                                    }

                                    string groupVisibility = result.Visibility;

                                    // Both timestamps are read through .Value. If either is
                                    // absent, the exception is caught below, the rest of the loop
                                    // is abandoned, and the rows added so far are still inserted
                                    // further down.
                                    DateTime created_Date = result.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                                    DateTime Modifed_Date = result.RenewedDateTime.Value.UtcDateTime.ToLocalTime();

                                    DataRow dr = dtGroups.NewRow();
                                    dr["Display Name"] = groupname;
                                    dr["E-mail Address"] = grpEmailAddress;
                                    dr["ObjectType"] = groupType;
                                    dr["Alias"] = aliasname;
                                    dr["Identity"] = groupidentity;
                                    // Dates are formatted with the invariant culture as
                                    // "MM/dd/yyyy HH:mm:ss" (e.g. "03/07/2024 14:05:09") before
                                    // conversion, so the text does not depend on the user's
                                    // locale.
                                    dr["Created Date"] = ConvertValueToDbtype(created_Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dr["Modified Date"] = ConvertValueToDbtype(Modifed_Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // While sessionIndex holds its initial 0, every row gets 1.
                                    dr["Session Index"] = sessionIndex + 1;
                                    dr["Current Date"] = ConvertValueToDbtype(startTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dtGroups.Rows.Add(dr);
                                    // "Context Login" is never assigned, so it stays empty and is
                                    // inserted as NULL below.
                                    dtGroups.AcceptChanges();

                                }

                            }



                            // Receives the whole table before the per-row inserts further down.
                            // The tableName set after it is overwritten with "Cache_AllGroups"
                            // whenever rows exist.
                            WriteGroupUserstoDB(dtGroups);
                            tableName = "Cache_Mailbox_Groups";
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                        }

                    }

                // With no rows, nothing is inserted, recordsTable and isEnumerate are unchanged,
                // and the collection time label is not updated.
                if (dtGroups.Rows.Count > 0)
                {
                    tableName = "Cache_AllGroups";
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection dbConn = (SqlConnection)Connection;
                        // A failing Open, for example on a connection that is already open, is
                        // ignored and the inserts use the connection as it stands.
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        // One INSERT per row; a failing row is logged and skipped while the others
                        // continue.
                        foreach (DataRow dr in dtGroups.Rows)
                        {
                            try
                            {
                                StringBuilder stInsert = new StringBuilder();
                                stInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                stInsert.Append("(");
                                foreach (DataColumn dc in dtGroups.Columns)
                                {
                                    try
                                    {
                                        stInsert.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception Ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                                    }
                                }
                                // Removes the comma of the trailing ", " and leaves the space. For
                                // example, "([Alias], [Identity], " becomes "([Alias], [Identity]
                                // " and then "([Alias], [Identity] )".
                                stInsert.Remove(stInsert.Length - 2, 1);
                                stInsert.Append(")");
                                stInsert.Append(" VALUES (");

                                List<object> paramValues = new List<object>();
                                foreach (DataColumn dc in dtGroups.Columns)
                                {
                                    string colValue = dr[dc.ColumnName].ToString();
                                    // Empty strings become DBNull.Value, so a blank column is
                                    // stored as NULL instead of as an empty string.
                                    paramValues.Add(colValue == "" ? (object)DBNull.Value : colValue);
                                    // The placeholder number matches the parameter's index in
                                    // paramValues, giving @p0 for the first column and @p9 for the
                                    // tenth.
                                    stInsert.Append(string.Format("@p{0}, ", paramValues.Count - 1));
                                }

                                stInsert.Remove(stInsert.Length - 2, 1);
                                string sqlcom = stInsert.Append(")").ToString();
                                // Collapses doubled brackets that appear when a name already
                                // carries its own brackets; for example, a column named "[Alias]"
                                // is first written as "[[Alias]]" and then becomes "[Alias]".
                                if (sqlcom.ToLower().Contains("[["))
                                {
                                    sqlcom = sqlcom.Replace("[[", "[");
                                }
                                if (sqlcom.ToLower().Contains("]]"))
                                {
                                    sqlcom = sqlcom.Replace("]]", "]");
                                }
                                SqlCommand dbCmd = new SqlCommand(sqlcom, dbConn);
                                for (int i = 0; i < paramValues.Count; i++)
                                {
                                    // Parameters are added in column order, under the same names
                                    // as the placeholders built above.
                                    dbCmd.Parameters.AddWithValue("@p" + i, paramValues[i]);
                                }
                                dbCmd.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                            }

                        }
                        // Reloads the cache table from the database so the returned table reflects
                        // what was stored.
                        this.recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), dbConn, "");
                        isEnumerate = true;
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection dbConn = (OleDbConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        foreach (DataRow dr in dtGroups.Rows)
                        {
                            try
                            {
                                StringBuilder stInsert = new StringBuilder();
                                stInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                stInsert.Append("(");
                                foreach (DataColumn dc in dtGroups.Columns)
                                {
                                    try
                                    {
                                        stInsert.Append(string.Format("[{0}], ", dc.ColumnName));

                                    }
                                    catch (Exception Ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                                    }
                                }
                                stInsert.Remove(stInsert.Length - 2, 1);
                                stInsert.Append(")");
                                stInsert.Append(" VALUES (");

                                List<object> paramValues = new List<object>();
                                foreach (DataColumn dc in dtGroups.Columns)
                                {

                                    string colValue = dr[dc.ColumnName].ToString();
                                    paramValues.Add(colValue == "" ? (object)DBNull.Value : colValue);
                                    // OleDb binds "?" placeholders by position, so the "@p" names
                                    // given below are ignored and only the order of AddWithValue
                                    // calls must match the column order.
                                    stInsert.Append("?, ");
                                }

                                stInsert.Remove(stInsert.Length - 2, 1);
                                string sqlcom = stInsert.Append(")").ToString();
                                if (sqlcom.ToLower().Contains("[["))
                                {
                                    sqlcom = sqlcom.Replace("[[", "[");
                                }
                                if (sqlcom.ToLower().Contains("]]"))
                                {
                                    sqlcom = sqlcom.Replace("]]", "]");
                                }
                                OleDbCommand dbCmd = new OleDbCommand(sqlcom, dbConn);
                                for (int i = 0; i < paramValues.Count; i++)
                                {
                                    dbCmd.Parameters.AddWithValue("@p" + i, paramValues[i]);
                                }
                                dbCmd.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                            }

                        }
                        this.recordsTable = getRecordsFromMdb(tableName, dbConn, "");
                        isEnumerate = true;
                    }
                    else
                    {
                        SQLiteConnection dbConn = (SQLiteConnection)Connection;
                        try
                        {
                            dbConn.Open();

                        }
                        catch
                        {
                        }
                        // All SQLite inserts run between BeginTransaction and the Commit after the
                        // loop; a row that fails is logged and the rest still commit.
                        SQLiteTransaction dbTrans = dbConn.BeginTransaction();
                        SQLiteCommand dbCmd = dbConn.CreateCommand();
                        foreach (DataRow dr in dtGroups.Rows)
                        {
                            try
                            {
                                StringBuilder stInsert = new StringBuilder();
                                stInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                stInsert.Append("(");
                                foreach (DataColumn dc in dtGroups.Columns)
                                {
                                    try
                                    {
                                        stInsert.Append(string.Format("[{0}], ", dc.ColumnName));

                                    }
                                    catch (Exception Ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                                    }
                                }
                                stInsert.Remove(stInsert.Length - 2, 1);
                                stInsert.Append(")");
                                stInsert.Append(" VALUES (");

                                List<object> paramValues = new List<object>();
                                foreach (DataColumn dc in dtGroups.Columns)
                                {

                                    string colValue = dr[dc.ColumnName].ToString();
                                    paramValues.Add(colValue == "" ? (object)DBNull.Value : colValue);
                                    stInsert.Append(string.Format("@p{0}, ", paramValues.Count - 1));
                                }

                                stInsert.Remove(stInsert.Length - 2, 1);
                                string sqlcom = stInsert.Append(")").ToString();
                                if (sqlcom.ToLower().Contains("[["))
                                {
                                    sqlcom = sqlcom.Replace("[[", "[");
                                }
                                if (sqlcom.ToLower().Contains("]]"))
                                {
                                    sqlcom = sqlcom.Replace("]]", "]");
                                }
                                dbCmd.CommandText = sqlcom;
                                // One command is reused for every row, so the previous row's
                                // parameters are cleared before the new ones are added.
                                dbCmd.Parameters.Clear();
                                for (int i = 0; i < paramValues.Count; i++)
                                {
                                    dbCmd.Parameters.AddWithValue("@p" + i, paramValues[i]);
                                }
                                dbCmd.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
                            }

                        }
                        dbTrans.Commit();
                        dbCmd.Dispose();
                        this.recordsTable = getRecordsFromSqlite(tableName, dbConn, "");
                        isEnumerate = true;
                    }
                    // The fetch start time is shown in the label, not the time the inserts
                    // finished.
                    dateCollectionTime = startTime;

                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        lblDataColl.Visibility = Visibility.Visible;
                        lblDataCollectionTime.Visibility = Visibility.Visible;
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                   

                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", Ex.Message);
            }
            // Returns the field, so a failed or empty refresh hands back whatever was loaded
            // before.
            return recordsTable;
        }

        /// <summary>
        /// Write Group details into Database.
        /// </summary>
        /// <param name="grupName">the group name.</param>
        /// <param name="dbTable">The database table.</param>
        /// <param name="startTIme">Start time</param>
        private void WriteGroupstoDB(string grupName, DataTable dbTable, DateTime startTIme)
        {
            try
            {
                // Writes the rows of dbTable into the table named by the static tableName, not by
                // grupName, using bulk copy for SQL Server and per-row parameterised inserts for
                // OleDb and SQLite. An empty table writes nothing and leaves the label unchanged.
                if (dbTable.Rows.Count > 0)
                {
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection dbConn = (SqlConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }

                        // With no column mappings set, SqlBulkCopy matches source and destination
                        // columns by ordinal, so dbTable's column order must match the destination
                        // table.
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(dbConn))
                        {
                            // Rows are sent in batches of 100, so 250 rows go in batches of 100,
                            // 100 and 50.
                            sqlBulkCopy.BatchSize = 100;
                            // A timeout of 0 lets the copy run without a time limit.
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = tableName;
                            sqlBulkCopy.WriteToServer(dbTable);
                        }
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection dbConn = (OleDbConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder stInsert = new StringBuilder();
                                stInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                stInsert.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        stInsert.Append(string.Format("[{0}], ", dc.ColumnName));

                                    }
                                    catch (Exception Ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Ex.Message);
                                    }
                                }
                                stInsert.Remove(stInsert.Length - 2, 1);
                                stInsert.Append(")");
                                stInsert.Append(" VALUES (");

                                List<object> paramValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {

                                    string colValue = dr[dc.ColumnName].ToString();
                                    paramValues.Add(colValue == "" ? (object)DBNull.Value : colValue);
                                    // Positional "?" placeholders, as in the OleDb branch of
                                    // GetGroups; parameters bind by the order they are added.
                                    stInsert.Append("?, ");
                                }

                                stInsert.Remove(stInsert.Length - 2, 1);
                                string sqlcom = stInsert.Append(")").ToString();
                                if (sqlcom.ToLower().Contains("[["))
                                {
                                    sqlcom = sqlcom.Replace("[[", "[");
                                }
                                if (sqlcom.ToLower().Contains("]]"))
                                {
                                    sqlcom = sqlcom.Replace("]]", "]");
                                }
                                OleDbCommand dbCmd = new OleDbCommand(sqlcom, dbConn);
                                for (int i = 0; i < paramValues.Count; i++)
                                {
                                    dbCmd.Parameters.AddWithValue("@p" + i, paramValues[i]);
                                }
                                dbCmd.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Ex.Message);
                            }
                        }
                    }
                    else
                    {
                        SQLiteConnection dbConn = (SQLiteConnection)Connection;
                        try
                        {
                            dbConn.Open();
                        }
                        catch
                        {
                        }
                        // Unlike GetGroups, these SQLite inserts run without an explicit
                        // transaction and build a new command for each row.
                        foreach (DataRow dr in dbTable.Rows)
                        {
                            try
                            {
                                StringBuilder stInsert = new StringBuilder();
                                stInsert.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                stInsert.Append("(");
                                foreach (DataColumn dc in dbTable.Columns)
                                {
                                    try
                                    {
                                        stInsert.Append(string.Format("[{0}], ", dc.ColumnName));

                                    }
                                    catch (Exception Ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Ex.Message);
                                    }
                                }
                                stInsert.Remove(stInsert.Length - 2, 1);
                                stInsert.Append(")");
                                stInsert.Append(" VALUES (");

                                List<object> paramValues = new List<object>();
                                foreach (DataColumn dc in dbTable.Columns)
                                {

                                    string colValue = dr[dc.ColumnName].ToString();
                                    paramValues.Add(colValue == "" ? (object)DBNull.Value : colValue);
                                    stInsert.Append(string.Format("@p{0}, ", paramValues.Count - 1));
                                }

                                stInsert.Remove(stInsert.Length - 2, 1);
                                string sqlcom = stInsert.Append(")").ToString();
                                if (sqlcom.ToLower().Contains("[["))
                                {
                                    sqlcom = sqlcom.Replace("[[", "[");
                                }
                                if (sqlcom.ToLower().Contains("]]"))
                                {
                                    sqlcom = sqlcom.Replace("]]", "]");
                                }
                                SQLiteCommand dbCmd = new SQLiteCommand(sqlcom, dbConn);
                                for (int i = 0; i < paramValues.Count; i++)
                                {
                                    dbCmd.Parameters.AddWithValue("@p" + i, paramValues[i]);
                                }
                                dbCmd.ExecuteNonQuery();
                            }
                            catch (Exception Ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Ex.Message);
                            }

                        }

                    }

                    // The label is updated through the Dispatcher because this method can be
                    // called off the UI thread.
                    dateCollectionTime = startTIme;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblDataCollectionTime.Content = dateCollectionTime.ToString();
                    }));
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", Ex.Message);
            }
        }

        #endregion Function
    }
}
