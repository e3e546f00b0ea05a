using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// The user picker's shared state and the steps its pieces call: the users of the source picked
    /// on the left (all users, admin role members, group members, mobile device users, users by
    /// attributes) are read from the report database's cache table of that source (cacheTableName), or
    /// fetched and cached when it is empty; the users ticked in the list are handed back in
    /// Recipientcollection (display name → e-mail, distinguished name, alias, identity) on OK.
    /// </summary>
    public partial class UserPickerWindow
    {
        public static string ModuleName = "UserPickerWindow";
        /// <summary>The cache table of the source being shown.</summary>
        public static string cacheTableName = string.Empty;
        /// <summary>The names already listed on the calling page.</summary>
        public static List<string> UsersFromUI = new List<string>();

        /// <summary>The rows of the current source's cache table (its latest session).</summary>
        DataTable sourceRows = new DataTable();
        DataTable dtLicense = new DataTable();
        DataTable uattribute = new DataTable();
        string userattributetable = string.Empty;
        /// <summary>When the current source's rows were fetched.</summary>
        DateTime lastFetchTime = DateTime.Now;
        object AttributeLastModified;
        List<UsersInformation> attributeUsers = new List<UsersInformation>();
        /// <summary>Admin role members: user id → role id.</summary>
        Dictionary<string, string> adminRoleMembers = new Dictionary<string, string>();
        BackgroundWorker userLoadWorker, liveDataWorker, mobileDevicesWorker, attrUserLoadWorker, tq;
        UserAttributesDialog attributeDialog;
        FetchLicense tt = new FetchLicense();
        Pelvera.Office.Application.UI.ProcessStatusUpdater statusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);

        /// <summary>The latest session index of the cache table, under the names the pieces use.</summary>
        int UsersCount { get { return SessionID; } }

        /// <summary>One user of the attribute cache, with one service plan (or one group of a user).</summary>
        public class UsersInformation
        {
            public string DisplayName { get; set; }
            public string EmailAddress { get; set; }
            public string DistingName { get; set; }
            public string ObjectId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Department { get; set; }
            public string Title { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string Country { get; set; }
            public string UsageLocation { get; set; }
            public string Licensed { get; set; }
            public string AccountSKUId { get; set; }
            public string ServiceName { get; set; }
            public string ServiceType { get; set; }
            public string ServiceStatus { get; set; }
            public DateTime? CreatedDate { get; set; }
            public DateTime? LastPasswordChange { get; set; }
            public DateTime? LastLogonTime { get; set; }
            public List<ServiceDetails> ServiceInformation { get; set; }
            public string GroupName { get; set; }
            public string GroupEmailAddress { get; set; }
            public List<string> GroupAccessRights { get; set; }
        }

        public class ServiceDetails
        {
            public string ServiceName { get; set; }
            public string ServiceType { get; set; }
            public string ServiceStatus { get; set; }
        }

        /// <summary>The filtered users being listed, bound once all are added.</summary>
        class FilteredUserList
        {
            public UserPickerWindow app;
            public List<ListviewCol> Listviewcollection;

            public void ShowUserList()
            {
                app.lvUsers.ItemsSource = Listviewcollection;
                app.txtNoUsersFound.Visibility = Listviewcollection.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                app.lblSelectedCount.Visibility = Visibility.Visible;
                app.lblSelectedCount.Content = string.Format("{0} user(s) selected.", app.UserCollection.Count);
                app.lblFoundCount.Content = Listviewcollection.Count + " user(s) found.";
            }
        }

        /// <summary>One filtered user, added to the list on the window's thread.</summary>
        class FilteredUserItem
        {
            public FilteredUserList owner;
            public bool lstItem;
            public string DisplayName, EmailAddr, lstDistName, lstAlias, lstIdentity, lstAccountType, lstColor;

            public void AddUserToListview()
            {
                owner.Listviewcollection.Add(new ListviewCol { lstItem = lstItem, lstName = DisplayName, lstEmailAddr = EmailAddr, lstDistName = lstDistName, lstAlias = lstAlias, lstIdentity = lstIdentity, lstAccountType = lstAccountType, lstColor = lstColor });
            }
        }

        /// <summary>The picker opens on all users; OK hands back the ticked ones.</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            workerThread.DoWork += workerThread_DoWork;
            workerThread.RunWorkerCompleted += workerThread_RunWorkerCompleted;
            listUserTypes.SelectedIndex = 0;
            AllUsers_MouseUp(lstItem1, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!workerThread.IsBusy)
            {
                btnOK.IsEnabled = false;
                workerThread.RunWorkerAsync();
            }
        }

        /// <summary>The ticked users (e-mail → name, distinguished name, alias, identity) become the selection.</summary>
        private void doWorkFuture()
        {
            UserSelectionColl = new Dictionary<string, string[]>(UserCollection);
        }

        /// <summary>The selection keyed by display name, as the pages read it: e-mail, distinguished name, alias, identity.</summary>
        private void rtnSelectedUserColl()
        {
            Recipientcollection = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, string[]> user in UserSelectionColl)
            {
                if (!Recipientcollection.ContainsKey(user.Value[0]))
                {
                    Recipientcollection.Add(user.Value[0], new string[] { user.Key, user.Value[1], user.Value[2], user.Value[3] });
                }
            }
        }

        private void closeUserPicker()
        {
            Close();
        }

        /// <summary>Select all ticks every listed user; clearing it unticks them.</summary>
        private void chkUfolders_Checked(object sender, RoutedEventArgs e)
        {
            foreach (ListviewCol item in lvUsers.Items)
            {
                item.lstItem = true;
                if (!UserCollection.ContainsKey(item.lstEmailAddr))
                    UserCollection.Add(item.lstEmailAddr, new string[] { item.lstName, item.lstDistName, item.lstAlias, item.lstIdentity });
            }
            lvUsers.Items.Refresh();
            lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        private void chkUfolders_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (ListviewCol item in lvUsers.Items)
            {
                item.lstItem = false;
                UserCollection.Remove(item.lstEmailAddr);
            }
            lvUsers.Items.Refresh();
            lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        /// <summary>Shows that a source is loading and reads what its cache table holds.</summary>
        private void InitializeProcessStatus()
        {
            InitializeUserProcessStatus();
            needDataBaseSettings();
        }

        private void InitializeUserProcessStatus()
        {
            sourceRows = new DataTable();
            txtNoUsersFound.Visibility = Visibility.Collapsed;
            pbLoading.Visibility = Visibility.Visible;
            pbLoading.IsIndeterminate = true;
            lblLoadingStatus.Visibility = Visibility.Visible;
            lblLoadingStatus.Content = "Loading users...";
        }

        private void LoadUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }

        private void LoadUserWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Finishworking();
        }

        private void LoadAttrUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUserAttributeData();
        }

        /// <summary>The attribute cache, filtered by the conditions chosen.</summary>
        private void LoadAttrUserWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            sourceRows = uattribute;
            GetUsersForAttributes(sourceRows);
            Finishworking();
        }

        /// <summary>The rows of the current cache table's latest session that meet the condition.</summary>
        private void getRecordsFromSource(string condition, ref DataTable table)
        {
            try
            {
                if (connection == null)
                {
                    needDataBaseSettings();
                }
                if (connection is SqlConnection)
                    table = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), (SqlConnection)connection, condition);
                else if (connection is OleDbConnection)
                    table = getRecordsFromMdb(string.Format("[{0}]", cacheTableName), (OleDbConnection)connection, condition);
                else if (connection is SQLiteConnection)
                    table = getRecordsFromSqlite(string.Format("[{0}]", cacheTableName), (SQLiteConnection)connection, condition);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSource", ex.Message);
            }
        }

        /// <summary>The next rows of the current cache table take the session after its latest.</summary>
        private void PrepareSession()
        {
            enumarateReportTables(cacheTableName);
        }

        /// <summary>No attribute conditions apply until new ones are chosen.</summary>
        private void InitFilterSettings()
        {
            UserAttributesDialog.itemmappingList = null;
            ANDCondition = false;
            ORCondition = false;
        }

        /// <summary>The distribution groups, with their members, from Exchange Online into the group cache (sourceRows).</summary>
        private void GetGroups()
        {
            Runspace runspace = null;
            try
            {
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", new PSCredential(UserName, Common.ToSecureString(Password)));
                Common.OpenRunspace(UserName, Password, "https://outlook.office365.com/powershell-liveid/", out runspace, connectionInfo, "");
                SyncGroups(UserName, string.Empty, string.Empty, connectionInfo, ref sourceRows, runspace);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroups", ex.Message);
            }
            finally
            {
                if (runspace != null) runspace.Dispose();
            }
        }

        private void GenerateDataGroups(DataTable groups)
        {
            sourceRows = groups;
            PopulateWithGroups();
        }

        /// <summary>Each listed attribute user's last logon, from the mailbox statistics.</summary>
        private void GetLastLogonTime_()
        {
            Runspace runspace = null;
            try
            {
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", new PSCredential(UserName, Common.ToSecureString(Password)));
                Common.OpenRunspace(UserName, Password, "https://outlook.office365.com/powershell-liveid/", out runspace, connectionInfo, "");
                foreach (UsersInformation user in attributeUsers)
                {
                    user.LastLogonTime = GetMailboxCreationDate(user.EmailAddress, runspace);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLastLogonTime", ex.Message);
            }
            finally
            {
                if (runspace != null) runspace.Dispose();
            }
        }
    }
}
