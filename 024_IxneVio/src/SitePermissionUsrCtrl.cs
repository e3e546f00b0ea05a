using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// MainUI's external sharing reports, by kind: 1 the external users of the sites picked, 2 the
    /// external users with permissions on the lists picked, 3 the sites shared outside the tenant,
    /// 4 the lists shared with external users, 5 the list items shared with external users of the
    /// lists picked (none picked: every external user of the tenant's sites), 6 the sites and lists
    /// ("Sites@Lists") that the users picked have access to, 7 nothing picked. The rows are read
    /// through the SharePoint admin site of the settings when the tab opens.
    /// </summary>
    public class SitePermissionUsrCtrl : UserControl
    {
        private readonly int kind;
        private readonly Dictionary<string, string> selection;
        private readonly string option;
        private readonly DataGrid grdReport = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
        private readonly TextBlock lblStatus = new TextBlock { Margin = new Thickness(4) };

        public SitePermissionUsrCtrl(int ReportKind, Dictionary<string, string> Selection, string Option)
        {
            kind = ReportKind;
            selection = Selection ?? new Dictionary<string, string>();
            option = Option ?? string.Empty;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lblStatus, Dock.Top);
            panel.Children.Add(lblStatus);
            panel.Children.Add(grdReport);
            Content = panel;
            if (kind == 7)
            {
                lblStatus.Text = "No sites or lists were selected.";
                return;
            }
            lblStatus.Text = "Loading...";
            Task.Run(() => Collect()).ContinueWith(done =>
            {
                DataTable rows = done.Result;
                grdReport.ItemsSource = rows.DefaultView;
                lblStatus.Text = rows.Rows.Count == 0 ? "No records to display" : rows.Rows.Count + " records";
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private DataTable Collect()
        {
            DataTable rows = new DataTable();
            try
            {
                switch (kind)
                {
                    case 1:
                        Columns(rows, "Site URL", "User Name", "E-mail Address", "Login Name");
                        foreach (string site in selection.Keys)
                        {
                            ForSiteUsers(site, user => SharePointSites.IsExternal(user), user => rows.Rows.Add(site, user.Title, user.Email, user.LoginName));
                        }
                        break;
                    case 2:
                    case 5:
                        if (kind == 5 && selection.Count == 0)
                        {
                            Columns(rows, "Site URL", "User Name", "E-mail Address", "Login Name");
                            foreach (Microsoft.Online.SharePoint.TenantAdministration.SiteProperties site in SharePointSites.Sites())
                            {
                                ForSiteUsers(site.Url, user => SharePointSites.IsExternal(user), user => rows.Rows.Add(site.Url, user.Title, user.Email, user.LoginName));
                            }
                            break;
                        }
                        Columns(rows, kind == 2 ? new[] { "Site URL", "List", "User Name", "Login Name", "Permission Levels" } : new[] { "Site URL", "List", "Item", "User Name", "Login Name", "Permission Levels" });
                        foreach (string key in selection.Keys)
                        {
                            string[] siteAndList = key.Split('|');
                            using (ClientContext context = SharePointSites.Context(siteAndList[0]))
                            {
                                List list = context.Web.Lists.GetByTitle(siteAndList[1]);
                                if (kind == 2)
                                {
                                    foreach (string[] access in ExternalAccess(context, list))
                                        rows.Rows.Add(new object[] { siteAndList[0], list.Title }.Concat(access).ToArray());
                                    continue;
                                }
                                ListItemCollection items = list.GetItems(CamlQuery.CreateAllItemsQuery());
                                context.Load(items);
                                context.ExecuteQuery();
                                foreach (ListItem item in items.Where(i => i.HasUniqueRoleAssignments))
                                {
                                    foreach (string[] access in ExternalAccess(context, item))
                                        rows.Rows.Add(new object[] { siteAndList[0], list.Title, item.DisplayName }.Concat(access).ToArray());
                                }
                            }
                        }
                        break;
                    case 3:
                        ExternalShareTable shared = new ExternalShareTable();
                        foreach (Microsoft.Online.SharePoint.TenantAdministration.SiteProperties site in SharePointSites.Sites().Where(s => s.SharingCapability != SharingCapabilities.Disabled))
                        {
                            shared.Rows.Add(site.Url, site.SharingCapability.ToString(), site.Owner, site.Title, site.LastContentModifiedDate.ToString(), site.Status, site.Template,
                                site.StorageMaximumLevel.ToString(), site.StorageUsage.ToString(), site.StorageWarningLevel.ToString());
                        }
                        return shared;
                    case 4:
                        Columns(rows, "Site URL", "List", "User Name", "Login Name", "Permission Levels");
                        foreach (Microsoft.Online.SharePoint.TenantAdministration.SiteProperties site in SharePointSites.Sites().Where(s => s.SharingCapability != SharingCapabilities.Disabled))
                        {
                            using (ClientContext context = SharePointSites.Context(site.Url))
                            {
                                ListCollection siteLists = context.Web.Lists;
                                context.Load(siteLists);
                                context.ExecuteQuery();
                                foreach (List list in siteLists.Where(l => !l.Hidden && l.HasUniqueRoleAssignments))
                                {
                                    foreach (string[] access in ExternalAccess(context, list))
                                        rows.Rows.Add(new object[] { site.Url, list.Title }.Concat(access).ToArray());
                                }
                            }
                        }
                        break;
                    case 6:
                        Columns(rows, "User Name", "E-mail Address", "Site URL", "List", "Permission Levels");
                        bool lists = option.Split('@').Contains("Lists"), sites = option.Split('@').Contains("Sites") || !lists;
                        foreach (Microsoft.Online.SharePoint.TenantAdministration.SiteProperties site in SharePointSites.Sites())
                        {
                            using (ClientContext context = SharePointSites.Context(site.Url))
                            {
                                List<SecurableObject> scopes = new List<SecurableObject>();
                                if (sites)
                                    scopes.Add(context.Web);
                                if (lists)
                                {
                                    ListCollection siteLists = context.Web.Lists;
                                    context.Load(siteLists);
                                    context.ExecuteQuery();
                                    scopes.AddRange(siteLists.Where(l => !l.Hidden && l.HasUniqueRoleAssignments));
                                }
                                foreach (SecurableObject scope in scopes)
                                {
                                    foreach (RoleAssignment assignment in Assignments(context, scope))
                                    {
                                        User user = assignment.Member as User;
                                        string email = user == null ? null : selection.Keys.FirstOrDefault(k => string.Equals(k, user.Email, StringComparison.OrdinalIgnoreCase));
                                        if (email != null)
                                            rows.Rows.Add(selection[email], email, site.Url, scope is List ? ((List)scope).Title : string.Empty, Levels(assignment));
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SitePermissionUsrCtrl", "Collect", ex.Message);
            }
            return rows;
        }

        private static void Columns(DataTable rows, params string[] names)
        {
            foreach (string name in names)
                rows.Columns.Add(name);
        }

        private static void ForSiteUsers(string site, Func<User, bool> match, Action<User> add)
        {
            using (ClientContext context = SharePointSites.Context(site))
            {
                UserCollection users = context.Web.SiteUsers;
                context.Load(users);
                context.ExecuteQuery();
                foreach (User user in users.Where(match))
                    add(user);
            }
        }

        private static List<RoleAssignment> Assignments(ClientContext context, SecurableObject scope)
        {
            RoleAssignmentCollection assignments = scope.RoleAssignments;
            context.Load(assignments);
            context.ExecuteQuery();
            return assignments.ToList();
        }

        private static string Levels(RoleAssignment assignment)
        {
            return string.Join(", ", assignment.RoleDefinitionBindings.Select(d => d.Name));
        }

        /// <summary>The external users with permissions on the list or item: name, login and levels.</summary>
        private static IEnumerable<string[]> ExternalAccess(ClientContext context, SecurableObject scope)
        {
            return Assignments(context, scope).Where(a => SharePointSites.IsExternal(a.Member))
                .Select(a => new[] { a.Member.Title, a.Member.LoginName, Levels(a) }).ToList();
        }
    }
}
