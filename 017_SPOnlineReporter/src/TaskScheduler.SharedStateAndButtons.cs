using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// What the wizard's pieces share: the state they keep under their other names, the wizard's
    /// own buttons, and the steps they call.
    /// </summary>
    public partial class TaskScheduler : Form
    {
        private string logSource = "SPOnlineReporter.TaskScheduler";
        private string strAppName = "TaskScheduler";
        private TabPage sitePage;
        private TabPage scopePage;
        private bool stepValid;
        private ClientContext siteContext;
        private ClientContext cltadmin;
        private string reportScopeKind = string.Empty;
        private string selectedCustomFields = string.Empty;
        private string SelectedMonths = string.Empty;
        private bool isCancelClicked;
        private bool isScheduleCreated;

        // The same values under the names the other pieces read them by.
        private string logFolder { get { return GetInventory.getLogFOlder(); } }
        private List<SelectedCategories> taskEvents { get { return Events; } }
        private List<RecipientDetails> taskRecipients { get { return editReceientDetails; } }
        private ClientContext cCTX { get { return siteContext; } }
        private string customfields { get { return selectedCustomFields; } }
        private string strSiteUrl { get { return sSitesPath; } }
        private string strUserName { get { return sUserName; } }
        private string strPassword { get { return sPassword; } }
        private int intAuthenticationType { get { return index; } }
        private string strContentLoc { get { return ModuleName; } }

        private static readonly Dictionary<string, string[]> ScopeChoices = new Dictionary<string, string[]>
        {
            { "list", new[] { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites" } },
            { "site", new[] { "Specified site only", "Specified site and its sub-sites" } },
            { "site collection", new[] { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites", "Specified site only", "Specified site and its sub-sites" } },
            { "siteonly", new[] { "Specified site only" } },
            { "currentscope", new[] { "Specific list only", "All lists in the specified site" } }
        };

        /// <summary>Next: the page's choices checked, then on to the page the selected report goes to.</summary>
        private async void btnNext_Click(object sender, EventArgs e)
        {
            await ValidateFieldsAsync(tabCtrl.SelectedIndex);
        }

        /// <summary>Finish: the task saved and scheduled.</summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            CreateSchedule();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void trwReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowReportScopes();
        }

        /// <summary>The scopes the selected report offers, by the scope kind its node carries.</summary>
        private Task ShowReportScopes()
        {
            TreeNode node = trwReports.SelectedNode;
            reportScopeKind = node == null || node.Tag == null ? string.Empty : node.Tag.ToString();
            string[] scopes;
            if (ScopeChoices.TryGetValue(reportScopeKind, out scopes))
            {
                cmbScope.Items.Clear();
                cmbScope.Items.AddRange(scopes);
                cmbScope.SelectedIndex = 0;
            }
            return Task.CompletedTask;
        }

        /// <summary>The events chosen for an audit report go to the task's events (taskEvents).</summary>
        private void AddAuditEvents(string reportName)
        {
            if (reportName.StartsWith("AuditsiteAdministration"))
                AuditSiteAdministration(reportName);
            else if (reportName.StartsWith("AuditFolders"))
                AuditFoldersActivities(reportName);
            else
                AuditFileActivities(reportName);
        }

        /// <summary>The scope page lists the lists of the site given on the site details page.</summary>
        private async Task<bool> getClientcontext(int tabIndex)
        {
            if (tabIndex == 2 && siteContext == null && txtURL.Text.Trim() != "")
            {
                siteContext = await Common.GetClientContext(drpAuthenticationType.SelectedIndex, txtURL.Text.Trim(), txtUsername.Text.Trim(), txtPassword.Text.Trim(), 1);
                lbxScope.Items.Clear();
                foreach (List list in siteContext.Web.Lists.Where(l => !l.Hidden))
                    lbxScope.Items.Add(list.Title);
            }
            return tabIndex != 2 || siteContext != null;
        }

        /// <summary>The reports that can be scheduled, by category; each node's tag is the scope kind it offers, or its family.</summary>
        private static TreeNode[] ReportNodes()
        {
            string[][][] categories =
            {
                new[] { new[] { "Configuration Reports" }, new[] { "lstgeneralsettings", "List General Settings", "list" }, new[] { "lsttemplates", "List Templates", "site" }, new[] { "siteworkflowtemp", "Site Collection Workflow Templates", "site" }, new[] { "sitecolumns", "Site Columns", "site" }, new[] { "sitecontenttypes", "Site Content Types", "site collection" }, new[] { "sitesettings", "Site Settings", "site" }, new[] { "sitetemplates", "Site Templates", "siteonly" }, new[] { "siteworkflows", "Site Workflows", "currentscope" }, new[] { "webparts", "Web Parts", "site" } },
                new[] { new[] { "Security Reports" }, new[] { "siteeffectiveperm", "Effective Permissions of Sites", "site" }, new[] { "listeffectiveperm", "Effective Permissions of Lists", "list" }, new[] { "foldereffectiveperm", "Effective Permissions of folders", "list" }, new[] { "listitemeffectiveperm", "Effective Permissions of List Items", "list" }, new[] { "usereffectiveperm", "Effective Permissions of Users and Groups", "list" }, new[] { "userbasicperm", "Basic Permissions of Users and Groups", "list" }, new[] { "consolidatedperm", "Consolidated Permissions", "site" }, new[] { "listnounnique", "Lists with no unique securable objects", "list" }, new[] { "sitenounique", "Sites with no unique securable objects", "site" }, new[] { "emptyperm", "Unique securable objects with empty permissions", "site collection" }, new[] { "groupowners", "Group Ownership", "siteonly" }, new[] { "limitedaccess", "Limited Access Permissions", "site collection" } },
                new[] { new[] { "Inventory Reports" }, new[] { "siteinventory", "Site Inventory", "site" }, new[] { "listinventory", "List Inventory", "currentscope" }, new[] { "listiteminventory", "List Item Inventory", "list" } },
                new[] { new[] { "OneDrive" }, new[] { "SPOD1", "OneDrive User Permissions", "onedrive" }, new[] { "MODF1", "OneDrive Non-Owner Permissions", "onedrive" }, new[] { "SPSAP1", "Site Collection Administrator Access", "onedrive" }, new[] { "SPODAP1", "OneDrive Permissions", "onedrive" }, new[] { "SPOD2", "Top OneDrive Users", "onedrive" }, new[] { "SPOD3", "OneDrive Storage", "onedrive" }, new[] { "SPOD4", "Inactive OneDrive users", "onedrive" } },
                new[] { new[] { "File Activities" }, new[] { "AuditFolder4", "Recently accessed / modified / renamed files", "audit folder" }, new[] { "AuditFolder5", "Recently deleted / restored files", "audit folder" }, new[] { "AuditFolder8", "Specific or All activities on files", "audit folder" }, new[] { "AuditFolder9", "Top N users who had file activities", "audit folder" } },
                new[] { new[] { "Site Administration" }, new[] { "AuditsiteAdministration4", "Inactive / Active Users", "audit site" }, new[] { "AuditsiteAdministration6", "Site Visits", "audit site" }, new[] { "AuditSite6", "Top N users who had site Permission activities", "audit site" } },
                new[] { new[] { "External Sharing" }, new[] { "ExternalSharing1", "List of Externally Shared Sites", "externally shared report" }, new[] { "ExternalSharing2", "List of Externally Shared Lists", "externally shared report" }, new[] { "ExternalSharing3", "External Users having access for Specific Sites", "externally shared report" }, new[] { "ExternalSharing4", "External Users having access for Specific Lists", "externally shared report" }, new[] { "ExternalSharing5", "Externally Shared Sites and Lists for Specific Users", "externally shared report" } }
            };
            return categories.Select(c => new TreeNode(c[0][0], c.Skip(1).Select(r => new TreeNode(r[1]) { Name = r[0], Tag = r[2] }).ToArray()) { Tag = "none" }).ToArray();
        }

        /// <summary>The file events an audit report can be narrowed to.</summary>
        private static object[] FileEvents()
        {
            string[] events = { "FileAccessed", "Accessed file", "FileModified", "Modified file", "FileRenamed", "Renamed file", "FileCheckedIn", "Checked in file", "FileCheckedOut", "Checked out file", "FileCopied", "Copied file", "FileMoved", "Moved file", "FileDownloaded", "Downloaded file", "FileUploaded", "Uploaded file", "FileDeleted", "Deleted file", "FileRestored", "Restored file" };
            return Enumerable.Range(0, events.Length / 2).Select(i => (object)new ListBoxItems { EventInternalName = events[2 * i], EventDisplayName = events[2 * i + 1] }).ToArray();
        }

        /// <summary>The document libraries of the site the report is published to.</summary>
        private async Task loadListsinSites()
        {
            try
            {
                cltadmin = await Common.GetClientContext(cboAuthenticationtypePublish.SelectedIndex, txttvsite.Text.Trim(), txtPublishUsername.Text, txtPublishPassword.Text, 1);
                txtpublishlist.Items.Clear();
                foreach (List list in cltadmin.Web.Lists.Where(l => !l.Hidden && l.BaseType == BaseType.DocumentLibrary))
                    txtpublishlist.Items.Add(list.Title);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "loadListsinSites", ex.Message);
            }
        }

        /// <summary>The task's saved users, options, recipients and sites.</summary>
        private void loadFilePath(TaskXmlDetails details)
        {
            ReadSettings(string.Empty, string.Empty);
        }

        /// <summary>A tenant can be connected when its stored sign-in is there.</summary>
        private bool OpenConnection(string removeSite, string tenantName)
        {
            try
            {
                return ProfileManagerBase.IsProfileExist(SPOnlineSupport.GetTenantUserName(tenantName));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "OpenConnection", ex.Message);
                return false;
            }
        }

        private void cboSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lstColTask.Items)
                item.Checked = cboSelectAll.Checked;
        }

        /// <summary>Shows the settings of the schedule type chosen.</summary>
        private void cmdScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            Panel shown = cmdScheduleType.Text == "Weekly" ? pnlWeekly : cmdScheduleType.Text == "Monthly" ? pnlMonthly : cmdScheduleType.Text == "Once" ? pnlOnce : cmdScheduleType.Text == "When idle" ? pnlIdle : cmdScheduleType.Text == "Daily" ? pnlDaily : null;
            foreach (Panel panel in new[] { pnlDaily, pnlWeekly, pnlMonthly, pnlOnce, pnlIdle })
                panel.Visible = panel == shown;
        }

        private void btnMonths_Click(object sender, EventArgs e)
        {
            using (SelectMonths months = new SelectMonths(SelectedMonths))
            {
                months.ShowDialog();
                SelectedMonths = months._selectedMonths;
            }
        }
    }
}
