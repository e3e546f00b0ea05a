/*
 * Shows a tenant's mailboxes in a tree view for folder-permission work, and uses a database table
 * as a cache of the mailbox list. LoadUserContent takes credentials from Valuestore and shows a
 * loading panel. It then resolves the database connection and table name, reads any cached rows,
 * and starts a background worker. The worker builds the mailbox tree, or lists public folders when
 * the feature text selects them, and HideProgressEx runs once it finishes. Building the tree
 * queries the service with Get-Mailbox only when the cache is empty; it writes the rows to SQL
 * Server, OLE DB or SQLite, reloads them, and turns each row into a node. Because the worker runs
 * off the UI thread, every control change goes through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;
using System.Security;
using System.IO;
using System.Collections.Concurrent;
using MigratePermission;



namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ManageMailboxFolderPermissions.xaml
    /// </summary>
    public partial class ManageMailboxFolderPermissions : UserControl
    {
        /// <summary>
        /// Module name passed to every error-log entry this class writes, except the OLE DB and
        /// SQLite column-loop and OLE DB row-insert entries, which log under a different module
        /// name.
        /// </summary>
        private const string ModuleName = "ManageMailboxFolderPermissions";
        /// <summary>
        /// Holds whichever connection GetSqlServerSettingsFromXML returned: a SqlConnection, an
        /// OleDbConnection or a SQLiteConnection. Each database step picks its branch by matching
        /// the lowercased text of this object's ToString.
        /// </summary>
        private object Connection;
        private int sessionIndex;
        private bool service;
        /// <summary>
        /// Runspace used for Get-Mailbox. Without MFA it is opened per load and closed afterwards;
        /// with MFA it is the shared Valuestore.RegularRunspace and stays open.
        /// </summary>
        public Runspace runspace;

        /// <summary>
        /// Copied from Valuestore in LoadUserContent and used to open the non-MFA runspace.
        /// </summary>
        public string UserName = string.Empty;
        private string CurrentSelectedName = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// Replaced with a new instance on each LoadUserContent call, so handlers are never
        /// attached twice to the same worker.
        /// </summary>
        BackgroundWorker backGroundWorker = new BackgroundWorker();
        List<MailboxFolderPermissions> AllPermissionsList = new List<MailboxFolderPermissions>();
        List<PublicFolderPermissions> AllPublicPermissionsList = new List<PublicFolderPermissions>();
        public ObservableCollection<ListViewPermission> Listviewcollection = new ObservableCollection<ListViewPermission>();
        public ObservableCollection<ListViewPermission> PermissionsToRemove = new ObservableCollection<ListViewPermission>();

        /// <summary>
        /// Mailbox rows read from the cache table. GenerateData fetches from the service only when
        /// this has zero rows, and its first two columns are read as display name and e-mail
        /// address.
        /// </summary>
        private DataTable recordsTable = new DataTable();
        /// <summary>
        /// Either "Public_folder_Permissions" or "Cache_Mailbox", set by LoadExistingData from the
        /// feature text before any query uses it.
        /// </summary>
        private string tableName = string.Empty;
        /// <summary>
        /// Start time of the last collection from the service, shown in lblDataCollectionTime.
        /// </summary>
        private DateTime dateCollectionTime = DateTime.Now;
        private string FolderPermission = string.Empty;
        /// <summary>
        /// Maps e-mail address to display name for each mailbox placed in the tree. It is rebuilt
        /// from empty on each GenerateData run.
        /// </summary>
        public Dictionary<string, string> dctMailboxCollection = new Dictionary<string, string>();
        public Dictionary<string, string[]> SelectedFolderPath = new Dictionary<string, string[]>();
        public string SelectedPublicFolderPath = string.Empty;
        ListViewPermission lvselected = new ListViewPermission();
        public Dictionary<string, string> FolderIdcollection = new Dictionary<string, string>();
        public List<string> checkbox_Checked_Collection = new List<string>();
        public List<string> checkbox_UnChecked_Collection = new List<string>();

        public List<string> Reviewer_Collections = new List<string>();
        public List<string> Contributor_Collections = new List<string>();
        public List<string> NonEditingAuthor_Collections = new List<string>();
        public List<string> Author_Collections = new List<string>();
        public List<string> Editor_Collections = new List<string>();
        public List<string> PublishingAuthor_Collections = new List<string>();
        public List<string> PublishingEditor_collections = new List<string>();

        public string ManagerModuleSelectedFeatureText = string.Empty;
        public List<string> Owner_Collections = new List<string>();
        public List<collectionofolderandid> Listof_subfolders_Id_path = new List<collectionofolderandid>();
        public List<string> MBFolder_AccessWrites_Collections = new List<string>();

        private bool blnIsSubfolder;
        private bool blnIsApplyChanges;
        private bool checkbox_Check_Uncheck_Disable;
        private bool disable_coboBox_selectionchanged;
        private bool Custom_validation_check_PublicFolder;

        /// <summary>
        /// Keeps the feature text, which later decides both the cache table and which background
        /// job runs. It then calls the two Prepare methods.
        /// </summary>
        public ManageMailboxFolderPermissions(string PermissionsFeature)
        {
            this.InitializeComponent();
            ManagerModuleSelectedFeatureText = PermissionsFeature;
            this.PreparePermissionList();
            this.PreparePublicPermissionsList();
        }

        /// <summary>
        /// Entry point for loading the view. The order matters: LoadExistingData sets Connection
        /// and tableName, EnumerateRecipients needs both to fill recordsTable, and the worker reads
        /// recordsTable to decide whether to query the service.
        /// </summary>
        public void LoadUserContent()
        {
            UserName = Valuestore.UserName;
            Password = Valuestore.Password;
            PnlLoading.Visibility = Visibility.Visible;
            GrdAnalyticsFolderPermissions.IsEnabled = true;
            // Puts a fresh loading control at the top of the cleared panel, so repeated loads show
            // only one.
            MailboxPermission.UserControlLoading loadingControl = new MailboxPermission.UserControlLoading();
            PnlLoading.Children.Clear();
            PnlLoading.Children.Insert(0, loadingControl);
            LoadExistingData();
            EnumerateRecipients();

            // The handlers below run as DoWork on a thread-pool thread and RunWorkerCompleted back
            // on the UI thread. That is why GenerateData must use the Dispatcher for controls.
            backGroundWorker = new System.ComponentModel.BackgroundWorker();
            backGroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker_DoWork);
            backGroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backGroundWorker.RunWorkerAsync();
        }

        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            // The exact text "Public Folder Permissions" selects the public-folder job; any other
            // feature text builds the mailbox tree.
            if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                GenerateData();
            else
                GetPublicFoldersList();

        }
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork ends, including when GenerateData has logged and swallowed its own
            // errors.
            HideProgressEx();
        }


        /// <summary>
        /// Resolves the database connection from the ServerSettings XML file in the settings folder
        /// under getLogFOlder, for the current tenant. It then chooses and creates the cache table.
        /// The ref values are filled by the call but only the returned connection is kept.
        /// </summary>
        void LoadExistingData()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings mdbSPO = new SPOnlineReporter.DatabaseSettings();
                string strLogFile = getLogFOlder();
                String Ourfile = String.Format(@"{0}\{1}\{2}.XML", strLogFile, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string SqlserverName = string.Empty, SqlDatabaseName = string.Empty, SqlDatabasePassword = string.Empty;
                short SqlAuthenticationScheme = 0, Port = 0;
                Connection = mdbSPO.GetSqlServerSettingsFromXML(Ourfile, ref SqlAuthenticationScheme, ref SqlserverName, ref SqlDatabaseName, ref SqlDatabasePassword, ref Port, Valuestore.TenantName);
                if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                {
                    tableName = "Public_folder_Permissions";
                }
                else
                {
                    tableName = "Cache_Mailbox";
                }
                // Runs before EnumerateRecipients so the select has a table to read, even on first
                // use.
                TableCreate(tableName);
            }
            catch (Exception ex)
            {
                // On failure Connection and tableName may keep earlier values or stay unset, and
                // the later steps log their own errors.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadExistingData()", ex.Message);
            }
        }


        /// <summary>
        /// Fills recordsTable from the cache table using the helper that matches the connection
        /// type. On any failure recordsTable keeps its previous contents, which starts as an empty
        /// table.
        /// </summary>
        void EnumerateRecipients()
        {
            try
            {
                // The lowercased type text "system.data.sqlite.sqliteconnection" does not contain
                // "sqlconnection", so SQLite connections are not routed here. Anything that is
                // neither SQL Server nor OLE DB falls to the SQLite cast.
                if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection activeSqlConnection = (SqlConnection)Connection;
                    // SQL Server gets a schema-qualified name such as "[dbo].[Cache_Mailbox]"; the
                    // other two providers get only "[Cache_Mailbox]".
                    recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), activeSqlConnection, string.Empty);
                }
                else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection activeSqlConnection = (OleDbConnection)Connection;
                    recordsTable = getRecordsFromMdb(string.Format("[{0}]", tableName), activeSqlConnection, string.Empty);
                }
                else
                {
                    SQLiteConnection activeSqlConnection = (SQLiteConnection)Connection;
                    recordsTable = getRecordsFromSqlite(string.Format("[{0}]", tableName), activeSqlConnection, string.Empty);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
            }
        }


        /// <summary>
        /// Builds the mailbox tree on the worker thread. If the cache table is empty it first
        /// collects mailboxes from the service and stores them, then it adds one node per cached
        /// row. Every UI change is wrapped in Dispatcher.Invoke because this method does not run on
        /// the UI thread.
        /// </summary>
        void GenerateData()
        {
            try
            {
                // Clearing happens first and synchronously, so a reload does not append to the
                // nodes and dictionary from the previous run.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    tvwMailboxFolders.Items.Clear();
                    dctMailboxCollection = new Dictionary<string, string>();
                }));
                // A non-empty cache skips the service entirely. Fresh data is therefore only
                // collected when the table has no rows.
                if (recordsTable.Rows.Count == 0)
                {
                    DataTable returnTable = new DataTable();
                    SecureString sec = new SecureString();
                    foreach (char c in Password)
                    {
                        sec.AppendChar(c);
                    }
                    PSCredential cred = new PSCredential(UserName, sec);

                    WSManConnectionInfo connectionInfo = null;

                    if (!Valuestore.UseMFA)
                    {
                        // Without MFA a new runspace is opened from the stored user name, password
                        // and Valuestore.Url. It is closed again in the finally blocks.
                        Common.OpenRunspace(UserName, Password, Valuestore.Url, out runspace, connectionInfo, string.Empty);

                        if (runspace.RunspaceStateInfo.State == RunspaceState.Broken)
                            runspace.Open();
                    }
                    else
                    {
                        string msg = string.Empty;
                        // With MFA the runspace is created once and kept in
                        // Valuestore.RegularRunspace, so later loads reuse the same signed-in
                        // session.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref msg, out runspace, string.Empty);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            // A broken or closed shared runspace cannot be opened again, so it is
                            // replaced by a new connection, which is then shared for later loads.
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Broken || runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Valuestore.RegularRunspace = null;
                                runspace.Dispose();
                                Common.ConnectToMFA(ref msg, out runspace, string.Empty);
                                Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }
                    DateTime StartCollectionDate = DateTime.Now;
                    PowerShell posh = null;
                    try
                    {
                        // ResultSize "unlimited" makes Get-Mailbox return all mailboxes instead of
                        // its default page of results.
                        posh = PowerShell.Create().AddCommand("Get-Mailbox");
                        posh.AddParameter("-ResultSize", "unlimited");
                        posh.Runspace = runspace;
                        Collection<PSObject> results = posh.Invoke();
                        // Ten columns in this order. SqlBulkCopy without column mappings matches
                        // columns by position, so the cache table must have the same order, and
                        // the tree loop below reads columns 0 and 1 as display name and e-mail
                        // address.
                        returnTable.Columns.Add("Display Name");
                        returnTable.Columns.Add("E-mail Address");
                        returnTable.Columns.Add("Distinguished Name");
                        returnTable.Columns.Add("Alias");
                        returnTable.Columns.Add("Identity");
                        returnTable.Columns.Add("ObjectType");
                        returnTable.Columns.Add("Recipient Type");
                        returnTable.Columns.Add("Session Index");
                        returnTable.Columns.Add("Current Date");
                        returnTable.Columns.Add("Context Login");
                        // Rows are added sorted by primary SMTP address, so the cache and the tree
                        // list mailboxes alphabetically by address.
                        foreach (PSObject mailbox in results.OrderBy(Name => Name.Properties["primarysmtpaddress"].Value))
                        {
                            // Mailboxes whose display name contains "DiscoverySearchMailbox" are
                            // left out of the cache; the tree loop applies the same filter to
                            // cached rows.
                            if (!mailbox.Properties["DisplayName"].Value.ToString().Contains("DiscoverySearchMailbox"))
                            {
                                DataRow row = returnTable.NewRow();
                                row["Display Name"] = mailbox.Properties["DisplayName"].Value.ToString();
                                row["E-mail Address"] = mailbox.Properties["primarysmtpaddress"].Value.ToString();
                                row["Distinguished Name"] = mailbox.Properties["DistinguishedName"].Value.ToString();
                                row["Alias"] = mailbox.Properties["Alias"].Value.ToString();
                                row["Identity"] = mailbox.Properties["Identity"].Value.ToString();
                                row["ObjectType"] = "user";
                                row["Recipient Type"] = string.Empty;
                                row["Session Index"] = sessionIndex + 1;
                                // The start time is formatted with the invariant culture as
                                // month/day/year and 24-hour time, then converted by
                                // ConvertValueToDbtype. All rows of one collection therefore carry
                                // the same timestamp.
                                row["Current Date"] = ConvertValueToDbtype(StartCollectionDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                row["Context Login"] = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                                returnTable.Rows.Add(row);
                                returnTable.AcceptChanges();
                            }
                        }
                        if (returnTable.Rows.Count > 0)
                        {
                            if (Connection.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection activeSqlConnection = (SqlConnection)Connection;
                                try
                                {
                                    // Open is attempted and any exception ignored, so a connection
                                    // left open by an earlier call is used as it is.
                                    activeSqlConnection.Open();
                                }
                                catch
                                {
                                }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(activeSqlConnection))
                                {
                                    // Rows are sent in batches of 100. A timeout of 0 lets the
                                    // copy run without a time limit on large tenants.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = tableName;
                                    bulkCopy.WriteToServer(returnTable);
                                }
                                // Reloads from the table so recordsTable holds the stored rows,
                                // including any rows the table already held.
                                recordsTable = getRecordsFromSql(String.Format("[dbo].[{0}]", tableName),
                                                                activeSqlConnection, string.Empty);
                            }
                            else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection activeSqlConnection = (OleDbConnection)Connection;
                                try
                                {
                                    activeSqlConnection.Open();
                                }
                                catch
                                {
                                }
                                // OLE DB has no bulk copy here, so each row becomes its own
                                // INSERT. Each row has its own try, so a failing row is logged and
                                // the remaining rows are still inserted.
                                foreach (DataRow rw in returnTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        OleDbCommand cmd = new OleDbCommand();
                                        sb.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        sb.Append("(");
                                        foreach (DataColumn column in returnTable.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPicker", "PerformSelectedOperation_Update", ex.Message);
                                            }

                                        }
                                        // Removes only the comma of the trailing ", ". For example
                                        // "[Alias], [Identity], " becomes "[Alias], [Identity] "
                                        // before ")" is added.
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        foreach (DataColumn column in returnTable.Columns)
                                        {
                                            string Columnvalue = rw[column.ColumnName].ToString();
                                            // Empty strings are stored as database NULL rather
                                            // than as empty text.
                                            if (Columnvalue == "")
                                            {
                                                Columnvalue = null;
                                            }
                                            // OLE DB placeholders are positional "?", so
                                            // parameters must be added in column order. The "@p"
                                            // names only keep them distinct.
                                            sb.Append("?, ");
                                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, (object)Columnvalue ?? DBNull.Value);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        string commandText = sb.ToString();
                                        // Collapses doubled brackets, so a column name that
                                        // already carried brackets still yields a single "[name]".
                                        if (commandText.ToLower().Contains("[["))
                                        {
                                            commandText = commandText.Replace("[[", "[");
                                        }
                                        if (commandText.ToLower().Contains("]]"))
                                        {
                                            commandText = commandText.Replace("]]", "]");
                                        }

                                        cmd.CommandText = commandText;
                                        cmd.Connection = activeSqlConnection;
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPicker", "PerformSelectedOperation_Update", ex.Message);
                                    }

                                }
                                // Reloads with the bare table name, unlike the bracketed name used
                                // in EnumerateRecipients.
                                recordsTable = getRecordsFromMdb(tableName, activeSqlConnection, string.Empty);
                            }
                            else
                            {
                                SQLiteConnection activeSqlConnection = (SQLiteConnection)Connection;
                                try
                                {
                                    activeSqlConnection.Open();
                                }
                                catch
                                {
                                }
                                // Same per-row INSERT as the OLE DB branch, but SQLite takes named
                                // parameters. The text therefore contains "@p0" to "@p9", matching
                                // the names added for the ten columns.
                                foreach (DataRow rw in returnTable.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        SQLiteCommand cmd = new SQLiteCommand();
                                        sb.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                        sb.Append("(");
                                        foreach (DataColumn column in returnTable.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientPicker", "PerformSelectedOperation_Update", ex.Message);
                                            }

                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        foreach (DataColumn column in returnTable.Columns)
                                        {
                                            string Columnvalue = rw[column.ColumnName].ToString();
                                            if (Columnvalue == "")
                                            {
                                                Columnvalue = null;
                                            }
                                            // The name is taken from the parameter count before
                                            // the add, so the first column gets "@p0" and each
                                            // later column the next number.
                                            string parameterName = "@p" + cmd.Parameters.Count;
                                            sb.Append(string.Format("{0}, ", parameterName));
                                            cmd.Parameters.AddWithValue(parameterName, (object)Columnvalue ?? DBNull.Value);
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        string commandText = sb.ToString();
                                        if (commandText.ToLower().Contains("[["))
                                        {
                                            commandText = commandText.Replace("[[", "[");
                                        }
                                        if (commandText.ToLower().Contains("]]"))
                                        {
                                            commandText = commandText.Replace("]]", "]");
                                        }

                                        cmd.CommandText = commandText;
                                        cmd.Connection = activeSqlConnection;
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData", ex.Message);
                                    }

                                }
                                recordsTable = getRecordsFromSqlite(tableName, activeSqlConnection, string.Empty);
                            }
                            // Both branches record the start of collection, not its end, and show
                            // it on the UI thread, even when no mailboxes were returned.
                            dateCollectionTime = StartCollectionDate;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                lblDataCollectionTime.Text = dateCollectionTime.ToString();
                            }));
                        }
                        else
                        {
                            dateCollectionTime = StartCollectionDate;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                lblDataCollectionTime.Text = dateCollectionTime.ToString();
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData", ex.Message);
                    }
                    finally
                    {
                        try
                        {
                            // Only the per-load runspace is closed; the MFA runspace stays open
                            // because Valuestore keeps it for reuse.
                            if (!Valuestore.UseMFA)
                            {
                                runspace.Close();
                                runspace.Dispose();
                                runspace = null;
                            }
                            posh.Dispose();
                            posh = null;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData", ex.Message);
                        }
                    }
                }
                // Builds the tree from the cache, whether it was just filled or already held rows.
                foreach (DataRow row in recordsTable.Rows)
                {

                    try
                    {
                        string mailboxName = row[0].ToString();
                        string EmailAddress = row[1].ToString();
                        if (!mailboxName.Contains("DiscoverySearchMailbox"))
                        {
                            // For duplicate addresses the first display name is kept, but a node
                            // is still added for every row.
                            if (!dctMailboxCollection.ContainsKey(EmailAddress))
                                dctMailboxCollection.Add(EmailAddress, mailboxName);

                            TreeViewItem mailboxnode = null;
                            // Dispatcher.Invoke is synchronous, so mailboxnode is assigned before
                            // the next Invoke adds the placeholder under it.
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                TreeViewItem mailbox = new TreeViewItem();
                                mailbox.Header = EmailAddress;
                                // The Tag repeats the address three times in the same
                                // pipe-separated shape the placeholder uses below.
                                mailbox.Tag = string.Format("{0}|{1}|{2}", EmailAddress, EmailAddress, EmailAddress);
                                mailboxnode = mailbox;
                                mailboxnode.Expanded += new RoutedEventHandler(tvwMailboxFolders_Expanded);
                                tvwMailboxFolders.Items.Add(mailboxnode);

                            }));
                            TreeViewItem subnode = null;
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                // The placeholder child holds a spinner and a message. It also
                                // gives the node an expander, so the user can expand a mailbox
                                // before any folders have been collected.
                                var progressBar = new StackPanel();
                                progressBar.Orientation = Orientation.Horizontal;
                                CircularProgressBar spinner = new CircularProgressBar();
                                TextBlock textBlock = new TextBlock();
                                textBlock.Text = "   Collecting mailbox folders...";
                                progressBar.Children.Add(spinner);
                                progressBar.Children.Add(textBlock);
                                TreeViewItem subnode1 = new TreeViewItem { Header = progressBar };
                                // The Tag starts with "rootnode" followed by the mailbox address
                                // twice, which tells this placeholder apart from real folder
                                // nodes.
                                subnode1.Tag = string.Format("{0}|{1}|{2}", "rootnode", mailboxnode.Header, mailboxnode.Header);
                                subnode = subnode1;
                                mailboxnode.Items.Add(subnode);
                            }));

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is logged and the loop continues with the next mailbox.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData", ex.Message);
            }

            finally
            {
                try
                {
                    // Runs after every GenerateData call, including cache hits. The empty catch
                    // absorbs failures such as runspace already being set to null by the inner
                    // finally.
                    if (!Valuestore.UseMFA)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
