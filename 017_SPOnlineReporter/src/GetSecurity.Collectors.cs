using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// The security collectors GetSecurityCollection dispatches to. With generate set, the role
    /// assignments of the webs, lists, folders or items in the report scope are read over CSOM and
    /// written to the report's table as a new session; without it, the last session is shown when
    /// it was made for the same scope, list and site (else an empty table, and the caller
    /// generates). Either way the rows of that session are read back, narrowed by the filter.
    /// </summary>
    public partial class GetSecurity
    {
        private static readonly List<string> EffectiveColumns = new List<string> { "User or Group", "E-mail", "User Type", "Web Url", "Web Title", "Account Type", "Permission Inherited From", "Permission Levels", "Description" };
        private static readonly List<string> Bookkeeping = new List<string> { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Report Site" };
        private static readonly List<string> ObjectColumns = new List<string> { "Object Type", "Site Url", "Site Title", "Site Description", "Number Of Subwebs", "Number Of Lists", "List Url", "List Name", "List Template", "List Description", "Number Of List Items", "List Item Url", "List Item Title", "Author", "Created Date", "Editor", "Modified Date" };
        private static readonly List<string> UserColumns = new List<string> { "User or Group", "E-mail", "Web Url", "Web Title", "Account Type", "Permission Inherited From", "Permission Levels", "Description", "List Name", "Item Url", "Item Name", "Item Type" };

        private int rowSession;

        /// <summary>One object of the scope with the label of where its permissions come from.</summary>
        private class Securable
        {
            public SecurableObject Object;
            public Web Web;
            public List List;
            public ListItem Item;
            public string InheritedFrom;
            public string Type { get { return Item != null ? (Item.FileSystemObjectType == FileSystemObjectType.Folder ? "Folder" : "List Item") : List != null ? "List" : "Site"; } }
        }

        private DataTable UserPermissionCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_SiteEffectivePermissions_2", () => CreateSiteEffectiveTable(sqlconnection, generate), generate, ref dataReport, EffectiveColumns,
                table => EffectiveRows(context, sqlconnection, table, Objects(context, reportScope, listName, true, false, false, false)));
        }

        private DataTable ListEffectiveSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_ListEffectivePermissions_2", () => CreateListEffectiveTable(sqlconnection, generate), generate, ref dataReport, Insert(EffectiveColumns, 5, "List Name"),
                table => EffectiveRows(context, sqlconnection, table, Objects(context, reportScope, listName, false, true, false, false)));
        }

        private DataTable ListItemEffectiveSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_ListItemEffectivePermissions_3", () => CreateListItemEffectiveTable(sqlconnection, generate), generate, ref dataReport, Insert(EffectiveColumns, 5, "List Name", "Item Url", "Item Name", "Item Type"),
                table => EffectiveRows(context, sqlconnection, table, Objects(context, reportScope, listName, false, false, true, false)));
        }

        private DataTable FolderEffectiveSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_FolderEffectivePermissions_2", () => CreateFolderEffectiveTable(sqlconnection, generate), generate, ref dataReport, Insert(EffectiveColumns, 5, "List Name", "Item Url", "Item Name"),
                table => EffectiveRows(context, sqlconnection, table, Objects(context, reportScope, listName, false, false, false, true)));
        }

        /// <summary>Lists none of whose items has permissions of its own: one row per role assignment of the list.</summary>
        private DataTable ListNoUniqueSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            List<string> columns = new List<string> { "List Title", "List URL", "Description", "Created Date", "Modified Date", "List Template", "Base Type", "Number Of List Items", "Number Of Columns", "Permission Type", "Permission Level", "Groups or Users" };
            return Collect(sqlconnection, "Security_ListNoUnique_1", () => CreateListNoUniquePermissionTable(sqlconnection, generate), generate, ref dataReport, columns, table =>
            {
                foreach (List list in GetInventory.ListsInScope(context, reportScope, listName))
                {
                    taskStatus = string.Format("Processing {0}...", list.Title);
                    if (Items(context, list).Any(i => i.HasUniqueRoleAssignments))
                        continue;
                    foreach (RoleAssignment assignment in list.RoleAssignments)
                        AddRow(table, "List Title", list.Title, "List URL", list.DefaultViewUrl, "Description", list.Description, "Created Date", Date(list.Created), "Modified Date", Date(list.LastItemModifiedDate),
                            "List Template", ((ListTemplateType)list.BaseTemplate).ToString(), "Base Type", list.BaseType.ToString(), "Number Of List Items", list.ItemCount, "Number Of Columns", list.Fields.Count,
                            "Permission Type", list.HasUniqueRoleAssignments ? "Unique" : "Inherited", "Permission Level", Levels(assignment), "Groups or Users", assignment.Member.LoginName);
                    Flush(sqlconnection, table);
                }
            });
        }

        private DataTable SiteNoUniqueSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            List<string> columns = new List<string> { "Site Title", "Site Url", "Created Date", "Modified Date", "Description", "Number Of Columns", "Number Of Subwebs", "Number Of Lists", "Number Of Groups", "Number Of Contenttypes", "Permission Type", "Permission Level", "Groups or Users" };
            return Collect(sqlconnection, "Security_SiteNoUnique_1", () => CreateSiteNoUniquePermissionTable(sqlconnection, generate), generate, ref dataReport, columns, table =>
            {
                foreach (Web web in GetInventory.WebsInScope(context, SubSites(reportScope)))
                    SiteNoUniqueDataCollection(context, web, ref table, sqlconnection);
            });
        }

        /// <summary>Webs, lists and items that have permissions of their own but no role assignment in them.</summary>
        private DataTable EmptyPermissionsSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_EmptyPermissions_1", () => CreateEmptyPermissionTable(sqlconnection, generate), generate, ref dataReport, ObjectColumns,
                table => ObjectRows(context, sqlconnection, table, reportScope, listName, o => o.Object.HasUniqueRoleAssignments && o.Object.RoleAssignments.Count == 0));
        }

        /// <summary>Webs, lists and items whose permissions differ from their parent's (unique ones).</summary>
        private DataTable UniqueancestorsSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            return Collect(sqlconnection, "Security_EmptyPermissions_1", () => CreateComparePermissionsTable(sqlconnection, generate), generate, ref dataReport, ObjectColumns,
                table => ObjectRows(context, sqlconnection, table, reportScope, listName, o => o.Object.HasUniqueRoleAssignments));
        }

        private DataTable GroupOwnersSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            List<string> columns = new List<string> { "Web URL", "Web Title", "Group Name", "Owner Name", "Description", "Allow Members Edit Membership", "Allow Request To Join Leave", "Auto Accept Request To Join Leave", "Can Current User Edit Membership", "Can Current User Manage Group", "Can Current User View Membership", "Is Hidden" };
            return Collect(sqlconnection, "Security_GroupMembership_3", () => CreateGroupMembershipTable(sqlconnection, generate), generate, ref dataReport, columns, table =>
            {
                foreach (Web web in GetInventory.WebsInScope(context, SubSites(reportScope)))
                    GetGroupMembershipDataCollection(context, web, ref table, reportScope, siteVal, sqlconnection);
            });
        }

        /// <summary>Role assignments that hold the "Limited Access" level, on the webs, lists and items of the scope.</summary>
        private DataTable LimitedAccessSecurityCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            List<string> columns = new List<string> { "Object Type", "Web Url", "Web Title", "List Name", "Item Url", "Item Name", "Item Type", "Description", "User or Group", "Account Type", "Permission Inherited From", "Permission Levels" };
            return Collect(sqlconnection, "Security_LimitedAccess_1", () => CreateLimitedAccessTable(sqlconnection, generate), generate, ref dataReport, columns, table =>
            {
                foreach (Securable o in Objects(context, reportScope, listName, true, true, true, false))
                {
                    foreach (RoleAssignment assignment in o.Object.RoleAssignments)
                    {
                        if (!assignment.RoleDefinitionBindings.Any(d => d.RoleTypeKind == RoleType.Guest || d.Name == "Limited Access"))
                            continue;
                        AddRow(table, "Object Type", o.Type, "Web Url", o.Web.Url, "Web Title", o.Web.Title, "List Name", o.List == null ? "" : o.List.Title, "Item Url", ItemUrl(o), "Item Name", ItemName(o), "Item Type", o.Item == null ? "" : o.Type,
                            "Description", Descriptions(assignment), "User or Group", assignment.Member.Title, "Account Type", assignment.Member.PrincipalType.ToString(), "Permission Inherited From", o.InheritedFrom, "Permission Levels", Levels(assignment));
                    }
                    Flush(sqlconnection, table);
                }
            });
        }

        /// <summary>The permissions of the chosen users and groups, their own and those they hold through a SharePoint group.</summary>
        private DataTable UserEffectiveCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate, List<string> userCollection, List<string> userOptions)
        {
            return Collect(sqlconnection, "Security_UserPermissions_2", () => CreateUserPermissionTable(sqlconnection, generate), generate, ref dataReport, UserColumns,
                table => UserRows(context, sqlconnection, table, reportScope, listName, userCollection, userOptions, true));
        }

        /// <summary>The permissions given to the chosen users and groups themselves.</summary>
        private DataTable UserBasicCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate, List<string> userCollection, List<string> userOptions)
        {
            return Collect(sqlconnection, "Security_BasicUserPermissions", () => CreateBasicUserPermissionTable(sqlconnection, generate), generate, ref dataReport, UserColumns,
                table => UserRows(context, sqlconnection, table, reportScope, listName, userCollection, userOptions, false));
        }

        /// <summary>One row per object and principal of the chosen ones, with a column per permission level of the site marked "Yes".</summary>
        private DataTable ConsolidatedCollection(ClientContext context, object sqlconnection, ref DataTable dataReport, MainWindow.ReportScope reportScope, string listName, bool generate, List<string> userCollection, List<string> userOptions)
        {
            RoleDefinitionCollection roles = context.Web.RoleDefinitions;
            context.Load(roles);
            context.ExecuteQuery();
            List<string> levels = roles.Select(r => r.Name).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            List<string> columns = new List<string> { "Type", "Name", "URL", "Item Relative URL", "User or Group", "Principal Type", "Permission Inherited From" }.Concat(levels).ToList();
            return Collect(sqlconnection, "Security_ConsolidatedPermissions", () => CreateConsolidatedPermissionTable(sqlconnection, generate, context, roles), generate, ref dataReport, columns, table =>
            {
                table.Columns.Remove("Report List");
                foreach (Securable o in Objects(context, reportScope, listName, Chosen(userOptions, "sites"), Chosen(userOptions, "lists"), Chosen(userOptions, "listitems"), false))
                {
                    foreach (RoleAssignment assignment in o.Object.RoleAssignments)
                    {
                        Principal member = assignment.Member;
                        if (userCollection.Count > 0 && !userCollection.Contains(member.Title))
                            continue;
                        List<object> values = new List<object> { "Type", o.Type, "Name", o.Item != null ? ItemName(o) : o.List != null ? o.List.Title : o.Web.Title, "URL", o.Web.Url, "Item Relative URL", o.Item != null ? ItemUrl(o) : o.List != null ? o.List.DefaultViewUrl : o.Web.ServerRelativeUrl,
                            "User or Group", member.Title, "Principal Type", member.PrincipalType.ToString(), "Permission Inherited From", o.InheritedFrom };
                        foreach (RoleDefinition level in assignment.RoleDefinitionBindings)
                            values.AddRange(new object[] { levels.First(l => string.Equals(l, level.Name, StringComparison.OrdinalIgnoreCase)), "Yes" });
                        AddRow(table, values.ToArray());
                    }
                    Flush(sqlconnection, table);
                }
            });
        }

        /// <summary>
        /// Makes the report's table (Create*Table also reads its last session), then either shows the
        /// last session or collects a new one with fill, and reads the session's rows back.
        /// </summary>
        private DataTable Collect(object sqlconnection, string tableName, Action create, bool generate, ref DataTable dataReport, List<string> columns, Action<DataTable> fill)
        {
            tablenameUserPermissions = tableName;
            create();
            if (!generate)
            {
                if (lastReportScope != ConvertValue() || lastReportList != listnameVal || lastReportSite != siteVal)
                    return new DataTable();
                datetimeOfCollection = maxDateOfCollection;
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            else
            {
                rowSession = tableName.StartsWith("Security_UserPermissions") || tableName == "Security_BasicUserPermissions" ? userSessionIndex : sessionIndex + 1;
                LoadColumnsInTable(columns.Concat(Bookkeeping).ToList(), ref dataReport);
                try
                {
                    fill(dataReport);
                    Flush(sqlconnection, dataReport);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "collect " + tableName, ex.Message);
                }
            }
            if (sqlconnection is SqlConnection)
                return GetRecordsFromSql(string.Format("[dbo].[{0}]", tableName), (SqlConnection)sqlconnection, permissionCollection);
            if (sqlconnection is OleDbConnection)
                return GetRecordsFromAccessDB(string.Format("[{0}]", tableName), (OleDbConnection)sqlconnection, permissionCollection);
            return GetRecordsFromSqlliteDB(string.Format("[{0}]", tableName), (SQLiteConnection)sqlconnection, permissionCollection);
        }

        /// <summary>The webs, lists, items or folders of the scope, each with where its permissions come from.</summary>
        private List<Securable> Objects(ClientContext context, MainWindow.ReportScope reportScope, string listName, bool webs, bool lists, bool items, bool folders)
        {
            List<Securable> found = new List<Securable>();
            Dictionary<string, string> webSource = new Dictionary<string, string>();
            foreach (Web web in GetInventory.WebsInScope(context, SubSites(reportScope)))
            {
                context.Load(web);
                context.ExecuteQuery();
                string parentSource = webSource.Where(p => web.Url.StartsWith(p.Key + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(p => p.Key.Length).Select(p => p.Value).FirstOrDefault() ?? "Parent site";
                webSource[web.Url] = web.HasUniqueRoleAssignments ? web.Url : parentSource;
                if (webs)
                    found.Add(new Securable { Object = web, Web = web, InheritedFrom = webSource[web.Url] });
            }
            if (!lists && !items && !folders)
                return found;
            foreach (List list in GetInventory.ListsInScope(context, reportScope, listName))
            {
                Web web = list.ParentWeb;
                string webLabel;
                string listSource = list.HasUniqueRoleAssignments ? list.DefaultViewUrl : webSource.TryGetValue(web.Url, out webLabel) ? webLabel : web.Url;
                if (lists)
                    found.Add(new Securable { Object = list, Web = web, List = list, InheritedFrom = listSource });
                if (!items && !folders)
                    continue;
                foreach (ListItem item in Items(context, list))
                {
                    bool isFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                    if (items || (folders && isFolder))
                        found.Add(new Securable { Object = item, Web = web, List = list, Item = item, InheritedFrom = item.HasUniqueRoleAssignments ? GetInventory.Text(item, "FileRef") : listSource });
                }
            }
            return found;
        }

        private static ListItemCollection Items(ClientContext context, List list)
        {
            ListItemCollection items = list.GetItems(CamlQuery.CreateAllItemsQuery());
            context.Load(items);
            context.ExecuteQuery();
            return items;
        }

        private void EffectiveRows(ClientContext context, object sqlconnection, DataTable table, List<Securable> objects)
        {
            foreach (Securable o in objects)
            {
                if (taskCancelled)
                    return;
                taskStatus = string.Format("Processing {0}...", o.Item != null ? ItemName(o) : o.List != null ? o.List.Title : o.Web.Title);
                foreach (RoleAssignment assignment in o.Object.RoleAssignments)
                {
                    Principal member = assignment.Member;
                    List<object> values = new List<object> { "User or Group", member.Title, "E-mail", Email(member), "User Type", UserType(member), "Web Url", o.Web.Url, "Web Title", o.Web.Title,
                        "Account Type", member.PrincipalType.ToString(), "Permission Inherited From", o.InheritedFrom, "Permission Levels", Levels(assignment), "Description", Descriptions(assignment) };
                    if (table.Columns.Contains("List Name"))
                        values.AddRange(new object[] { "List Name", o.List.Title });
                    if (table.Columns.Contains("Item Url"))
                        values.AddRange(new object[] { "Item Url", ItemUrl(o), "Item Name", ItemName(o) });
                    if (table.Columns.Contains("Item Type"))
                        values.AddRange(new object[] { "Item Type", o.Type });
                    AddRow(table, values.ToArray());
                }
                Flush(sqlconnection, table);
            }
        }

        private void ObjectRows(ClientContext context, object sqlconnection, DataTable table, MainWindow.ReportScope reportScope, string listName, Func<Securable, bool> take)
        {
            bool sites = SubSites(reportScope) || reportScope == MainWindow.ReportScope.Connectedsiteonly;
            foreach (Securable o in Objects(context, reportScope, listName, sites, !sites, !sites, false).Where(take))
            {
                if (taskCancelled)
                    return;
                List<object> values = new List<object> { "Object Type", o.Type, "Site Url", o.Web.Url, "Site Title", o.Web.Title, "Site Description", o.Web.Description, "Number Of Subwebs", o.Web.Webs.Count, "Number Of Lists", o.Web.Lists.Count };
                if (o.List != null)
                    values.AddRange(new object[] { "List Url", o.List.DefaultViewUrl, "List Name", o.List.Title, "List Template", ((ListTemplateType)o.List.BaseTemplate).ToString(), "List Description", o.List.Description, "Number Of List Items", o.List.ItemCount });
                if (o.Item != null)
                    values.AddRange(new object[] { "List Item Url", ItemUrl(o), "List Item Title", ItemName(o), "Author", GetInventory.Text(o.Item, "Author"), "Created Date", ItemDate(o.Item, "Created"), "Editor", GetInventory.Text(o.Item, "Editor"), "Modified Date", ItemDate(o.Item, "Modified") });
                AddRow(table, values.ToArray());
                Flush(sqlconnection, table);
            }
        }

        private void UserRows(ClientContext context, object sqlconnection, DataTable table, MainWindow.ReportScope reportScope, string listName, List<string> userCollection, List<string> userOptions, bool throughGroups)
        {
            foreach (Securable o in Objects(context, reportScope, listName, Chosen(userOptions, "sites"), Chosen(userOptions, "lists"), Chosen(userOptions, "listitems"), false))
            {
                if (taskCancelled)
                    return;
                foreach (RoleAssignment assignment in o.Object.RoleAssignments)
                {
                    Principal member = assignment.Member;
                    List<string> holders = userCollection.Where(u => u == member.Title).ToList();
                    if (throughGroups && member is Group)
                        holders.AddRange(((Group)member).Users.Select(u => u.Title).Where(u => userCollection.Contains(u) && !holders.Contains(u)));
                    foreach (string holder in holders)
                        AddRow(table, "User or Group", holder, "E-mail", holder == member.Title ? Email(member) : "", "Web Url", o.Web.Url, "Web Title", o.Web.Title, "Account Type", member.PrincipalType.ToString(),
                            "Permission Inherited From", holder == member.Title ? o.InheritedFrom : member.Title, "Permission Levels", Levels(assignment), "Description", Descriptions(assignment),
                            "List Name", o.List == null ? "" : o.List.Title, "Item Url", ItemUrl(o), "Item Name", ItemName(o), "Item Type", o.Item == null ? "" : o.Type);
                }
                Flush(sqlconnection, table);
            }
        }

        /// <summary>With no option chosen the sites are reported.</summary>
        private static bool Chosen(List<string> userOptions, string option)
        {
            return userOptions.Contains(option) || (option == "sites" && userOptions.Count == 0);
        }

        private static bool SubSites(MainWindow.ReportScope reportScope)
        {
            return reportScope == MainWindow.ReportScope.Connectedsiteanditssubsite || reportScope == MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite;
        }

        private void AddRow(DataTable table, params object[] namesAndValues)
        {
            DataRow dr = table.NewRow();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                dr[(string)namesAndValues[i]] = namesAndValues[i + 1];
            dr["Session Index"] = rowSession;
            dr["Current Date"] = ConvertValueStringToBasicType(datetimeOfCollection.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            dr["Context Login"] = SPUserName;
            dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
            dr["Report Scope"] = ConvertValue();
            if (table.Columns.Contains("Report List"))
                dr["Report List"] = listnameVal;
            dr["Report Site"] = siteVal;
            table.Rows.Add(dr);
        }

        private void Flush(object sqlconnection, DataTable table)
        {
            if (table.Rows.Count == 0)
                return;
            WriteToDatabase(sqlconnection, table);
            table.Rows.Clear();
        }

        private static string Levels(RoleAssignment assignment)
        {
            return string.Join(", ", assignment.RoleDefinitionBindings.Select(d => d.Name));
        }

        private static string Descriptions(RoleAssignment assignment)
        {
            return string.Join(", ", assignment.RoleDefinitionBindings.Select(d => d.Description).Where(d => d != ""));
        }

        private static string Email(Principal member)
        {
            return member is User ? ((User)member).Email : "";
        }

        /// <summary>Guests sign in with an "#ext#" account (or the "urn:spo:guest" claim).</summary>
        private static string UserType(Principal member)
        {
            string login = member.LoginName ?? "";
            return login.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0 || login.IndexOf("urn%3aspo%3aguest", StringComparison.OrdinalIgnoreCase) >= 0 ? "external" : "internal";
        }

        private static string ItemUrl(Securable o)
        {
            return o.Item == null ? "" : GetInventory.Text(o.Item, "FileRef");
        }

        private static string ItemName(Securable o)
        {
            if (o.Item == null)
                return "";
            string title = GetInventory.Text(o.Item, "Title");
            return title == "" ? GetInventory.Text(o.Item, "FileLeafRef") : title;
        }

        private string Date(DateTime date)
        {
            return ConvertValueStringToBasicType(date.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime").ToString();
        }

        private string ItemDate(ListItem item, string field)
        {
            return item.FieldValues.ContainsKey(field) && item[field] != null ? Date(Convert.ToDateTime(item[field], CultureInfo.InvariantCulture)) : "";
        }

        private static List<string> Insert(List<string> columns, int index, params string[] added)
        {
            List<string> result = new List<string>(columns);
            result.InsertRange(index, added);
            return result;
        }
    }
}
