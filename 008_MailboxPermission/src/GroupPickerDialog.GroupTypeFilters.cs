/*
 * Lets the group picker window list groups by kind, either from a cached group table in a
 * configured database or after refreshing that data through a remote Exchange PowerShell session.
 * Each selection handler sizes the list, calls ResetControl to clear shared controls, and then
 * loads rows. Groups are filtered by an object type value, or by the conditions picked in a modal
 * attributes dialog. Loaded rows are reduced to one entry per CHName, recorded in AllGroupColl
 * with their ConsistencyCheckMode, and bound to lvwGroupNames. Slow loads run on a
 * BackgroundWorker, so the loaders here make their UI changes through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupPickerDialog.xaml
    /// </summary>
    public partial class GroupPickerDialog : Window
    {
        #region Browse Groups
        /// <summary>
        /// Gets the Security Groups From Data Centre.
        /// </summary>
        private void GetGroupsforUserselection()
        {
            // May run off the UI thread. It opens or reuses a runspace, lets GetInventoryData
            // refresh sourceRows, then rebuilds AllGroupColl. Any exception is caught and only its
            // message is logged, so callers get no failure signal beyond an empty or unchanged
            // AllGroupColl.
            try
            {
                // The remote shell is only opened when the cached table sourceRows is empty; with cached
                // rows the method goes straight to building the list.
                if (sourceRows.Rows.Count == 0)
                {
                    // Invoke blocks until the loading label and the indeterminate progress bar are
                    // shown on the UI thread, which matters when this runs from a worker thread.
                    this.Dispatcher.Invoke(new Action(delegate ()
                    {
                        lblLoadingStatus.Visibility = Visibility.Visible;
                        lblLoadingStatus.Content = "Loading groups...";
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsIndeterminate = true;
                    }));
                    DataTable CustomTable = new DataTable();
                    SecureString onmicrosoftPass = new SecureString();

                    // The plain Password string is copied one character at a time because
                    // PSCredential accepts its password only as a SecureString.
                    foreach (char c in Password)
                    {
                        onmicrosoftPass.AppendChar(c);
                    }
                    PSCredential onlineCredential = new
                    PSCredential(UserName, onmicrosoftPass);
                    Uri connecturi = new Uri("https://outlook.office365.com/powershell-liveid/");
                    // Connection info for the remote Exchange PowerShell endpoint, authenticated
                    // with the credential built above; it is passed to OpenRunspace on the non-MFA
                    // path.
                    WSManConnectionInfo wsmanconnectioninfo = new WSManConnectionInfo(connecturi, @"http://schemas.microsoft.com/powershell/Microsoft.Exchange", onlineCredential);

                    DateTime starttime1 = DateTime.Now;
                    string connectionUri = "https://outlook.office365.com/powershell-liveid/";
                    Runspace runspace = null;
                    // Without MFA, a runspace is opened on every call from the user name and
                    // password, and it is opened explicitly if it comes back closed.
                    if (!MailSuite.Support.Valuestore.UseMFA)
                    {
                        MailSuite.Support.Common.OpenRunspace(UserName, Password, connectionUri, out runspace, wsmanconnectioninfo, "");
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string piResults = string.Empty;
                      // With MFA, the runspace kept in Valuestore.RegularRunspace is shared across
                      // calls. A new one is created only when none is stored or the stored one is
                      // closed, and it is stored back so later calls reuse it.
                      if (MailSuite.Support.Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref piResults, out runspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                       else
                        {
                            runspace = MailSuite.Support.Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref piResults, out runspace, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspace;
                            }
                        }
                    }

                    // Runs after the runspace step and is expected to fill sourceRows, which the
                    // next block reads.
                    GetInventoryData();
                }
                // This is checked again rather than using else, because GetInventoryData above
                // may have filled sourceRows.
                if (sourceRows.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // AllGroupColl is replaced rather than cleared, so code still holding the
                    // previous dictionary keeps its old contents.
                    AllGroupColl = new Dictionary<string, string[]>();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Rows whose CHName was already seen are skipped, so the first row for a
                        // name wins. For rows A, B, A, only A and B are added, and A keeps its
                        // first row's ConsistencyCheckMode. The Any check scans the list once per
                        // row, so the cost grows with the square of the row count.
                        foreach (DataRow dr in sourceRows.Rows)
                        {
                            ListviewCol cs = new ListviewCol();
                            cs.CHName = dr["CHName"].ToString();

                            if (!Listviewcollection.Any(item => item.CHName == dr["CHName"].ToString()))
                            {
                                AllGroupColl.Add(dr["CHName"].ToString(), new string[] { dr["ConsistencyCheckMode"].ToString() });
                                Listviewcollection.Add(cs);
                            }
                        }
                    }));
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsforUserselection", ex.Message);
            }
        }
        /// <summary>
        /// Gets the Security Groups From Cache
        /// </summary>
        /// <param name="strwhere"></param>
        private void GetRecipientType(string strwhere)
        {
            // Reads Cache_AllGroups from whichever database the server settings file names and
            // binds the distinct group names to lvwGroupNames. An empty strwhere adds no
            // condition, so every cached row is read.
            try
            {
                DataTable recordsTable = new DataTable();
                string logFolder = SPOnlineReporter.GetInventory.getLogFOlder();
                string settingsFile = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Fabrikam Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                string databaseUser = string.Empty;
                string databasePassword = string.Empty;
                short serverType = 0;
                short authenticationMode = 0;
                // The settings reader fills server, user, password and mode through ref
                // parameters. It returns a connection object whose concrete type selects the query
                // helper below.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(settingsFile, ref serverType, ref serverName, ref databaseUser, ref databasePassword, ref authenticationMode, MailSuite.Support.Valuestore.TenantName);

                // Single quotes are doubled because strwhere is placed inside a quoted SQL
                // literal; for example, o'x becomes o''x, giving [ObjectType] = 'o''x'.
                if (!string.IsNullOrEmpty(strwhere) && strwhere.ToString().Contains("'"))
                {
                    strwhere = strwhere.ToString().Replace("'", "''");
                }
                string strCond = string.Empty;
                if (!string.IsNullOrEmpty(strwhere))
                {
                    strCond = string.Format("[ObjectType] = '{0}'", strwhere);
                }
                // The provider is chosen from the lower-cased string form of the connection
                // object. Anything that is neither a SQL Server nor an OLE DB connection is cast
                // to SQLiteConnection, and for another type that cast throws into the catch. The
                // SQLite path reuses getRecordsFromSql without the dbo schema prefix.
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    recordsTable = getRecordsFromSql("[dbo].[Cache_AllGroups]", sqlConnection, strCond);
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)connection;
                    recordsTable = getRecordsFromMdb("[Cache_AllGroups]", oleDbConnection, strCond);
                }
                else
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)connection;
                    recordsTable = getRecordsFromSql("[Cache_AllGroups]", sqliteConnection, strCond);
                }

                // The list is unbound and GroupCollection emptied before any binding, so a query
                // with no rows leaves an empty list rather than the previous results.
                this.Dispatcher.Invoke(() =>
                {
                    lvwGroupNames.ItemsSource = null;
                    GroupCollection.Clear();
                });
                if (recordsTable.Rows.Count>0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    AllGroupColl = new Dictionary<string, string[]>();
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (DataRow dr in recordsTable.Rows)
                        {
                            ListviewCol cs = new ListviewCol();
                            cs.CHName = dr["CHName"].ToString();

                            if (!Listviewcollection.Any(item => item.CHName == dr["CHName"].ToString()))
                            {
                                // AllGroupColl is recreated for each load, so a CHName added by an
                                // earlier load does not make Add throw.
                                AllGroupColl.Add(dr["CHName"].ToString(), new string[] { dr["ConsistencyCheckMode"].ToString() });
                                Listviewcollection.Add(cs);
                            }
                        }
                        lvwGroupNames.ItemsSource = Listviewcollection;
                    }));
                }
                // Runs whether or not rows were found; with no rows ItemsSource stays null, so the
                // label reads "0 group(s) found."
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblSelectedCount.Visibility = Visibility.Collapsed;
                    lblFoundCount.Content = Convert.ToString(lvwGroupNames.Items.Count) + " group(s) found.";
                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupSelectionDialogMain", "GeGroupsRecipientType", ex.Message);
            }
        }
        #endregion

        #region Entry & Exit Events
        /// <summary>
        /// To Reset the Controls in window
        /// </summary>
        private void ResetControl()
        {
            // Touches controls directly, so it must run on the UI thread. It re-enables listGroup,
            // which is why the type-specific handlers disable listGroup after calling it.
            borderGroups.Background = Brushes.Transparent;
            txtNoGroupsFound.Visibility = Visibility.Collapsed;
            pnlLastRefreshed.Visibility = Visibility.Visible;
            lblLastSync.Visibility = Visibility.Visible;
            lvwGroupNames.ItemsSource = null;
            listGroup.IsEnabled = true;
            GroupCollection.Clear();
            // The Unchecked handler is detached while the select-all box is cleared, so resetting
            // does not run ChkGroups_Unchecked, and then it is attached again.
            chkSelectAll.Unchecked -= ChkGroups_Unchecked;
            chkSelectAll.IsChecked = false;
            chkSelectAll.Unchecked += ChkGroups_Unchecked;
            rbtnExclDistGroups.IsChecked = false;
            rbtnExclSecGroups.IsChecked = false;
            rbtnExclAttrGroups.IsChecked = false;
            btnExclGroupAttributes.IsEnabled = false;
        }
        /// <summary>
        /// Trigers when selecting All Groups From initial Loading Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Txt_All_Groups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // All Groups keeps the exclude group box visible but disabled, so the list gets the
            // shorter height of 265 instead of the 325 used when that box is collapsed.
            this.SelectedListBoxItem = "All Groups";
            gbExclude.IsEnabled = false;
            lvwGroupNames.Height = 265;
            gbExclude.Visibility = Visibility.Visible;
            chkRefreshAll.Visibility = Visibility.Visible;
            ResetControl();
            lblFoundCount.Visibility = Visibility.Visible;
            // An empty filter reads every row of the cache table.
            GetRecipientType("");
        }
        /// <summary>
        /// Trigers when selecting Distribution Groups From initial Loading Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Txt_DistributionGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            lvwGroupNames.Height = 325;
            gbExclude.Visibility = Visibility.Collapsed;
            chkRefreshAll.Visibility = Visibility.Collapsed;
            ResetControl();
            lblFoundCount.Visibility = Visibility.Visible;
            // listGroup is disabled after ResetControl, which would otherwise leave it enabled.
            listGroup.IsEnabled = false;
            this.SelectedListBoxItem = "Distribution Groups";
            // This value is compared with the cache table's ObjectType column.
            GetRecipientType("distributiongroups");
        }
        /// <summary>
        /// Trigers when selecting Mail Universal Security Groups From initial Loading Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Txt_SecurityGroups_MouseUp(object sender, MouseButtonEventArgs e)
        {
            lvwGroupNames.Height = 325;
            gbExclude.Visibility = Visibility.Collapsed;
            chkRefreshAll.Visibility = Visibility.Collapsed;
            ResetControl();
            lblFoundCount.Visibility = Visibility.Visible;
            listGroup.IsEnabled = false;
            this.SelectedListBoxItem = "Security Groups";
            GetRecipientType("securitygroup");
        }
        /// <summary>
        /// Trigers when selecting Group with Attributeds From initial Loading Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        #region GroupByAttributes
        private void btnGroupswithAttributes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the attribute dialog closes. Its choices are then read from
            // static members of GroupAttributes, so they reflect the dialog's most recent use.
            try
            {
                lvwGroupNames.Height = 325;
                gbExclude.Visibility = Visibility.Collapsed;
                chkRefreshAll.Visibility = Visibility.Collapsed;
                ResetControl();
                lblFoundCount.Visibility = Visibility.Collapsed;
                listGroup.IsEnabled = false;
                this.SelectedListBoxItem = "Group Attributes";

                GroupAttributes frm = new GroupAttributes();
                System.Windows.Forms.Application.EnableVisualStyles();
                frm.Owner = Application.Current.MainWindow;
                frm.ShowDialog();
                  // If the dialog set neither condition flag, ANDCondition and ORCondition keep
                  // their values from the previous selection.
                  if (GroupAttributes.GroupANDCondition == true)
                    {
                        ANDCondition = true;
                        ORCondition = false;
                    }
                else if (GroupAttributes.GroupORCondition == true)
                    {
                        ANDCondition = false;
                        ORCondition = true;
                    }
                this.Dispatcher.Invoke(() =>
                {
                    lvwGroupNames.ItemsSource = null;
                });

                if (GroupAttributes.GroupitemmappingList != null && GroupAttributes.GroupitemmappingList.mappingDetails.Count > 0)
                {
                    bool loaddata = false;
                    txtNoGroupsFound.Visibility = Visibility.Collapsed;
                     // cacheTableName must be set before GetCacheData, which reads that table into
                     // sourceRows.
                     cacheTableName = "Cache_AllGroups";
                    GetCacheData();
                    // With an empty cache, the inventory is fetched on a BackgroundWorker and
                    // filtering happens in BackgroundWorker_DoWork1. Setting loaddata keeps the
                    // synchronous path below from also running.
                    if (sourceRows.Rows.Count == 0)
                    {
                        GroupsLoading();
                        lblFoundCount.Visibility = Visibility.Collapsed;
                        loaddata = true;
                        reloadWorker = new BackgroundWorker();
                        reloadWorker.DoWork += BackgroundWorker_DoWork1;
                        reloadWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
                        reloadWorker.RunWorkerAsync();
                    }
                    if (loaddata == false)
                    {
                        if (sourceRows.Rows.Count > 0)
                        {
                            // The wait cursor is shown only around the synchronous filtering of
                            // cached rows.
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            GetGroupsForAttributes(sourceRows);
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        }
                    }
                }
                else
                {
                    // When no attribute mappings were chosen, txtNoGroupsFound is shown in place of a list.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtNoGroupsFound.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstGroupAttributes_MouseUp", ex.Message);
            }
        }


        /// <summary>
        /// Declared async void so the UI thread stays free while member counts load.
        /// ReloadDistributionCount runs only after the awaited task finishes, and the continuation
        /// resumes on the UI thread through the WPF synchronization context.
        /// </summary>
        private async void Txt_AllGroupsMemebersCounts_MouseUp(object sender, MouseButtonEventArgs e)
        {
            lvwGroupNames.Height = 265;
            gbExclude.Visibility = Visibility.Hidden;
            chkRefreshAll.Visibility = Visibility.Hidden;
            this.SelectedListBoxItem = "All Groups Members Count";
            ResetControl();
            DistributionCountbackground();
            await GetDistributionMembercountbackground();
            ReloadDistributionCount();
            this.Dispatcher.Invoke(new Action(() =>
            {
                lblSelectedCount.Visibility = Visibility.Hidden;
                lblFoundCount.Content = Convert.ToString(lvwGroupNames.Items.Count) + " group(s) found.";
            }));
        }

        #endregion

        #endregion

        #region Background Method

        /// <summary>
        /// Runs on a thread-pool thread, which is why the called loaders marshal UI changes through
        /// the Dispatcher. Attribute filtering is skipped when the inventory yields no rows.
        /// </summary>
        private void BackgroundWorker_DoWork1(object sender, DoWorkEventArgs e)
        {
            GetInventoryData();
            if (sourceRows.Rows.Count > 0)
            {
                GetGroupsForAttributes(sourceRows);
            }
        }


        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Raised through the synchronization context captured when RunWorkerAsync was called,
        /// which is the UI thread because the worker is started from a click handler. It is raised
        /// even if DoWork threw; in that case the exception is in e.Error and GroupsLoaded still
        /// runs.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GroupsLoaded();
        }
        #endregion
    }
}
