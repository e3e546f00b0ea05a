using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using MailSuite.Support.GraphProperties;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Pelvera.Office.Application.Logging;

namespace MailSuite.Support
{
    /// <summary>
    /// Fills the task wizard's trees with what a tenant holds: its site collections and its teams.
    /// The tenant is one of ServerSettings.XML; its sign-in is the stored profile of its user.
    /// </summary>
    public static class SPOnlineSupport
    {
        private const string ERRSRC = "MailSuite.Support.SPOnlineSupport";

        /// <summary>
        /// One node per site collection of the tenant (text the title, name and tag the URL),
        /// leaving out the site RemoveSite names.
        /// </summary>
        public static void getTreeViewSitesCollection(TreeView treeView, string TenantName, string RemoveSite)
        {
            try
            {
                string userName = GetTenantUserName(TenantName);
                NetworkCredential credential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(userName);
                ClientContext adminContext = Common.GetClientContext(Valuestore.UseMFA ? 1 : 0, string.Format("https://{0}-admin.sharepoint.com", TenantName), userName, credential.Password).Result;
                Tenant tenant = new Tenant(adminContext);
                SPOSitePropertiesEnumerable sites = tenant.GetSiteProperties(0, true);
                adminContext.Load(sites);
                adminContext.ExecuteQuery();

                List<TreeNode> nodes = new List<TreeNode>();
                foreach (SiteProperties site in sites)
                {
                    if (!string.IsNullOrEmpty(RemoveSite) && string.Equals(site.Url.TrimEnd('/'), RemoveSite.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    TreeNode node = new TreeNode(string.IsNullOrEmpty(site.Title) ? site.Url : site.Title);
                    node.Name = site.Url;
                    node.Tag = site.Url;
                    nodes.Add(node);
                }
                FillTree(treeView, nodes);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "getTreeViewSitesCollection", ex.Message);
            }
        }

        /// <summary>
        /// One node per team of the tenant (text the display name, name the address, tag the id).
        /// </summary>
        public static void GetteamsCollectionFromTenant(TreeView treeView, string TenantName)
        {
            try
            {
                FillTree(treeView, GetGroups().Where(g => g.resourceProvisioningOptions != null && g.resourceProvisioningOptions.Any(o => Convert.ToString(o) == "Team")).Select(GroupNode).ToList());
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetteamsCollectionFromTenant", ex.Message);
            }
        }

        /// <summary>The user name that ServerSettings.XML holds for the tenant.</summary>
        internal static string GetTenantUserName(string TenantName)
        {
            DataSet settings = new DataSet();
            settings.ReadXml(Common.ApplicationPath(Product.ServerSettingsFileName));
            DataRow row = settings.Tables[Product.TenantSettingsTableName].Rows.Cast<DataRow>()
                .First(r => string.Equals(r["TenantName"].ToString(), TenantName, StringComparison.OrdinalIgnoreCase));
            return row["UserName"].ToString();
        }

        /// <summary>Every group of the tenant, page by page, from Graph.</summary>
        internal static List<GroupPropertyBag> GetGroups()
        {
            List<GroupPropertyBag> groups = new List<GroupPropertyBag>();
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Common.GetAuthResult());
            string url = Valuestore.AzureResourceUrl + "/v1.0/groups";
            GroupRootObject page;
            do
            {
                HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                string json = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetGroups", response.ReasonPhrase);
                    break;
                }
                page = JsonConvert.DeserializeObject<GroupRootObject>(json);
                groups.AddRange(page.value);
                url = page.nextPage;
            }
            while (!string.IsNullOrEmpty(url));
            return groups;
        }

        internal static TreeNode GroupNode(GroupPropertyBag group)
        {
            TreeNode node = new TreeNode(group.displayName);
            node.Name = group.mail;
            node.Tag = group.id;
            return node;
        }

        /// <summary>Replaces the tree's nodes, on the tree's own thread.</summary>
        internal static void FillTree(TreeView treeView, List<TreeNode> nodes)
        {
            if (treeView.InvokeRequired)
            {
                treeView.Invoke(new MethodInvoker(() => FillTree(treeView, nodes)));
                return;
            }
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            treeView.Nodes.AddRange(nodes.ToArray());
            treeView.EndUpdate();
        }
    }

    /// <summary>
    /// Fills the task wizard's tree with the Microsoft 365 groups of a tenant.
    /// </summary>
    public static class GroupOnlineSupport
    {
        /// <summary>
        /// One node per Microsoft 365 group of the tenant (text the display name, name the address,
        /// tag the id).
        /// </summary>
        public static void GetGroupsCollectionFromTenant(TreeView treeView, string TenantName)
        {
            try
            {
                SPOnlineSupport.FillTree(treeView, SPOnlineSupport.GetGroups().Where(g => g.groupTypes != null && g.groupTypes.Any(t => Convert.ToString(t) == "Unified")).Select(SPOnlineSupport.GroupNode).ToList());
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MailSuite.Support.GroupOnlineSupport", "GetGroupsCollectionFromTenant", ex.Message);
            }
        }
    }
}
