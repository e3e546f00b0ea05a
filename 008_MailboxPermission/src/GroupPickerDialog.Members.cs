using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using GroupsInformation = IxneVio.GroupsInformation;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// The group picker's shared state and the steps its pieces call: the groups of the report
    /// database's group cache (Cache_AllGroups), fetched over Graph when it is empty or a refresh is
    /// asked for, are listed by kind, by attributes, without a kind, or with their member counts; the
    /// groups ticked are handed back in RecipientCollection on OK.
    /// </summary>
    public partial class GroupPickerDialog
    {
        public static string ModuleName = "GroupPickerDialog";
        string cacheTableName = string.Empty;
        string cachetable = "Cache_AllGroups";
        string strTableName = string.Empty;
        /// <summary>The rows of the source being listed.</summary>
        DataTable sourceRows = new DataTable();
        DataTable ds = new DataTable();
        BackgroundWorker reloadWorker, groupLoadWorker, fn;
        List<UsersInformation> attributeUsers = new List<UsersInformation>();
        List<GroupsInformation> attributeGroups = new List<GroupsInformation>();
        FetchLicense fu = new FetchLicense();
        DateTime lastFetchTime = DateTime.Now;
        object curDTValue;
        bool isEnumerate;
        List<ListviewCol> ListViewItemCollection = new List<ListviewCol>();
        Dictionary<string, int> memberCounts = new Dictionary<string, int>();

        /// <summary>The cache session and controls under the names the pieces use.</summary>
        int pid { get { return LoadCount; } }
        ListView SearchResultGrp { get { return lvwGroupNames; } }

        /// <summary>The groups found by attributes, bound once all are added.</summary>
        class Listviewcollection1
        {
            public GroupPickerDialog owner;
            public List<ListviewCol> Listviewcollection;

            public void UpdateGroupList()
            {
                owner.lvwGroupNames.ItemsSource = Listviewcollection;
                owner.lblFoundCount.Content = Listviewcollection.Count + " group(s) found.";
                owner.GroupsLoaded();
            }
        }

        /// <summary>One group found by attributes, added on the window's thread.</summary>
        class ProcessItem
        {
            public Listviewcollection1 owner;
            public string DisplayName, EmailAddr;
            public bool lstItem;

            public void AddGroupstoListview()
            {
                owner.Listviewcollection.Add(new ListviewCol { Tag = EmailAddr, MBItem = lstItem, MBName = DisplayName, MBEmailAddress = EmailAddr, MBColor = "No" });
            }
        }

        /// <summary>The latest session of a cache table, through the report database connection.</summary>
        private DataTable ReadCache(string table)
        {
            if (DBConnectionString is SqlConnection)
                return getRecordsFromSql(string.Format("[dbo].[{0}]", table), (SqlConnection)DBConnectionString, "");
            if (DBConnectionString is OleDbConnection)
                return getRecordsFromMdb(string.Format("[{0}]", table), (OleDbConnection)DBConnectionString, "");
            if (DBConnectionString is SQLiteConnection)
                return getRecordsFromSql(string.Format("[{0}]", table), (SQLiteConnection)DBConnectionString, "");
            return new DataTable();
        }

        /// <summary>The member rows are written after the group members cache's latest session.</summary>
        private void GetcachedGroupMembers()
        {
            StoreQueryResult("Cache_GroupUsers");
        }

        /// <summary>The rows of the cache table being listed (cacheTableName).</summary>
        private void GetCacheData()
        {
            try
            {
                GetCacheConnectionSettings();
                StoreQueryResult(cacheTableName);
                sourceRows = ReadCache(cacheTableName);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCacheData", ex.Message);
            }
        }

        /// <summary>The groups from Graph, written to the group cache and read back.</summary>
        private void GetInventoryData()
        {
            GetAllGroupsfromAD();
            sourceRows = DBResult;
        }

        /// <summary>The cached groups listed once the first load is done.</summary>
        private void LoadLGCollection()
        {
            sourceRows = DBResult;
            LoadGroupsFromTable(new List<ListviewCol>());
            GroupsLoaded();
            btnlgroups.IsEnabled = chkexcludegrps.IsEnabled = btnSearch.IsEnabled = true;
            lbtnAllGroups.IsEnabled = lbtnGroups.IsEnabled = lbtnSecurityGroups.IsEnabled = true;
            btnRefresh.IsEnabled = btnRefreshGrp.IsEnabled = true;
            if (isEnumerate)
            {
                labelEnumeration.Visibility = Visibility.Visible;
                lblEnumerationLoadstatus.Visibility = Visibility.Visible;
                lblEnumerationLoadstatus.Content = datetime.ToString();
            }
        }

        /// <summary>Lists the rows of sourceRows (group cache columns), the groups already picked ticked.</summary>
        private void LoadGroupsFromTable(List<ListviewCol> listviewcollection)
        {
            try
            {
                AllGroupColl = new Dictionary<string, string[]>();
                foreach (DataRow row in sourceRows.Rows)
                {
                    string email = row["E-mail Address"].ToString();
                    if (AllGroupColl.ContainsKey(email))
                        continue;
                    string dn = sourceRows.Columns.Contains("Distinguished Name") ? row["Distinguished Name"].ToString() : "";
                    AllGroupColl.Add(email, new string[] { row["Display Name"].ToString(), dn, row["Alias"].ToString(), row["Identity"].ToString() });
                    listviewcollection.Add(new ListviewCol
                    {
                        Tag = email, MBItem = GroupCollection.ContainsKey(email), MBName = row["Display Name"].ToString(), MBEmailAddress = email,
                        MBDistingName = dn, MBAlias = row["Alias"].ToString(), MBIdentity = row["Identity"].ToString(), MBType = row["ObjectType"].ToString(),
                        MBColor = "No", MemberCount = memberCounts.ContainsKey(row["Display Name"].ToString()) ? memberCounts[row["Display Name"].ToString()] : 0
                    });
                }
                lvwGroupNames.ItemsSource = listviewcollection.OrderBy(g => g.MBName).ToList();
                lblFoundCount.Content = lvwGroupNames.Items.Count + " group(s) found.";
                txtNoGroupsFound.Visibility = lvwGroupNames.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadGroupsFromTable", ex.Message);
            }
        }

        /// <summary>Shows that groups are loading.</summary>
        private void GroupsLoading()
        {
            txtNoGroupsFound.Visibility = Visibility.Collapsed;
            lblFoundCount.Visibility = Visibility.Collapsed;
            pbLoading.Visibility = Visibility.Visible;
            pbLoading.IsIndeterminate = true;
            lblLoadingStatus.Visibility = Visibility.Visible;
            lblLoadingStatus.Content = "Loading groups...";
            listGroup.IsEnabled = false;
        }

        /// <summary>The attribute cache's users, to leave out the groups they belong to.</summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUserAttributeData();
            sourceRows = ds;
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetUserForAttributes(sourceRows);
            GroupsLoaded();
        }

        /// <summary>Lists the cached groups that are not of the kind given.</summary>
        private void GetAllActiveUsers(string excludedType)
        {
            sourceRows = DBResult.Clone();
            foreach (DataRow row in DBResult.Rows)
            {
                if (!string.Equals(row["ObjectType"].ToString(), excludedType, StringComparison.OrdinalIgnoreCase))
                    sourceRows.ImportRow(row);
            }
            LoadGroupsFromTable(new List<ListviewCol>());
            GroupsLoaded();
        }

        /// <summary>Reloads every group from Graph into the cache.</summary>
        private void DynCallAll(object sender, DoWorkEventArgs e)
        {
            GetInventoryData();
        }

        private void RunDynCallAll(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadGroupsFromTable(new List<ListviewCol>());
            GroupsLoaded();
        }

        /// <summary>Refresh all: the groups are fetched again from Graph.</summary>
        private void lblRefreshStatusValue(string status)
        {
            lblRefresh.Content = status;
            lblRefresh.Visibility = Visibility.Visible;
            reloadWorker = new BackgroundWorker();
            reloadWorker.DoWork += DynCallAll;
            reloadWorker.RunWorkerCompleted += RunDynCallAll;
            reloadWorker.RunWorkerAsync();
        }

        private void DistributionCountbackground()
        {
            GroupsLoading();
        }

        /// <summary>How many members each group has in the group members cache (by group name).</summary>
        private Task GetDistributionMembercountbackground()
        {
            return Task.Run(() =>
            {
                try
                {
                    DataTable members = ReadCache("Cache_GroupUsers");
                    memberCounts = members.Rows.Cast<DataRow>().GroupBy(r => r["ObjectType"].ToString()).ToDictionary(g => g.Key, g => g.Count());
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistributionMembercountbackground", ex.Message);
                }
            });
        }

        private void ReloadDistributionCount()
        {
            sourceRows = DBResult;
            LoadGroupsFromTable(new List<ListviewCol>());
            GroupsLoaded();
        }

        /// <summary>The first element of type T named so below a list row.</summary>
        private T FindVisualChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            for (int i = 0; parent != null && i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T element = child as T;
                if (element != null && element.Name == name)
                    return element;
                T found = FindVisualChild<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
