using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MailSuite.Support;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json.Linq;

namespace IxneVio
{
    /// <summary>
    /// The collections of the fourth dashboard (ChartingReportFour) that need no view: each reads the
    /// tenant and writes one new session ([Session Index], [Current Date]) of the report table that the
    /// dashboard's grids read, in the report database that ServerSettings.XML names.
    /// </summary>
    public static class DashboardCollector
    {
        public const string UserTable = "GetUser_tbl_1";
        public const string ExternalUserTable = "GetExternalUser_tbl_1";
        public const string GroupTable = "GetDistributionGroup_tbl_3";
        public const string OneDriveStorageTable = "GetOneDriveStorage_tbl_1";
        public const string InactiveOneDriveTable = "GetInActiveOneDriveUsers_tbl_1";

        /// <summary>The columns of the user tables (users, mailboxes, recent and external users), as the dashboard creates them.</summary>
        public const string UserColumns = "[Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime";
        public const string GroupColumns = "[Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime";
        public const string OneDriveStorageColumns = "[User Name] nvarchar, [Mail Address] nvarchar, [URL] nvarchar, [Allocated(MB)] float, [Used(MB)] float, [Usage %] float, [Session Index] int, [Current Date] datetime";
        public const string NonAdminGroupTable = "GrpMgdByNonAdminUser_tbl_1";
        public const string NonAdminGroupColumns = "[Id] nvarchar, [Deleted DateTime] datetime, [Classification] nvarchar, [Managed By] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Session Index] int, [Current Date] datetime";
        public const string InactiveOneDriveProfileTable = "GetInActiveOneDriveUsers_tbl";
        public const string InactiveOneDriveProfileColumns = "[User Name] nvarchar, [OneDrive Creation Date] datetime, [Number Of Items] int, [Last Accessed Date] datetime, [First Name] nvarchar, [Last Name] nvarchar, [Mobile] nvarchar, [Title] nvarchar, [Department] nvarchar, [Office] nvarchar, [City] nvarchar, [Location] nvarchar, [Address] nvarchar, [MSession IndexID] int, [Refreshed On] datetime";
        public const string InactiveOneDriveColumns = "[User Name] nvarchar, [Mail Address] nvarchar, [OneDrive Creation Date] datetime, [Number Of Items] int, [Last Accessed Date] datetime, [Session Index] int, [Current Date] datetime";

        /// <summary>The report database that ServerSettings.XML names, and its kind (0 Access, 1 SQL Server, 2 SQLite).</summary>
        public static object OpenReportDatabase(out short dbType)
        {
            string server = string.Empty, user = string.Empty, password = string.Empty;
            short authentication = 0;
            dbType = 0;
            string settings = string.Format("{0}\\{1}\\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            return new SPOnlineReporter.DatabaseSettings().GetSqlServerSettingsFromXML(settings, ref authentication, ref server, ref user, ref password, ref dbType, Valuestore.TenantName);
        }

        /// <summary>
        /// The newest session of the table (created with its columns where missing), or -1 where there is
        /// none, and when it was collected.
        /// </summary>
        public static int LatestSession(object connection, short dbType, string table, string columns, out DateTime collected, string sessionColumn = "Session Index", string dateColumn = "Current Date")
        {
            collected = DateTime.MinValue;
            if (!Common.DoesTableExistInDatabase(table, connection as SqlConnection, connection as OleDbConnection, connection as SQLiteConnection, dbType))
                Execute(connection, "create table [" + table + "] (" + columns.Replace("nvarchar", dbType == 1 ? "nvarchar(max)" : dbType == 0 ? "LONGTEXT" : "nvarchar") + ")");
            object last = Scalar(connection, "select MAX([" + sessionColumn + "]) from [" + table + "]");
            if (string.IsNullOrEmpty(Convert.ToString(last)))
                return -1;
            collected = Convert.ToDateTime(Scalar(connection, "select MAX([" + dateColumn + "]) from [" + table + "]"), CultureInfo.CurrentCulture);
            return Convert.ToInt32(last);
        }

        /// <summary>The rows of one query, the values given as its parameters @p0, @p1, ….</summary>
        public static DataTable Read(object connection, string query, params object[] values)
        {
            DataTable rows = new DataTable();
            using (DbCommand command = Command(connection, query, values))
            using (DbDataReader reader = command.ExecuteReader())
                rows.Load(reader);
            return rows;
        }

        /// <summary>Every group of the tenant (Graph) with its type and member count, as a new session of GetDistributionGroup_tbl_3.</summary>
        public static int CollectGroups(object connection, short dbType, DateTime collected)
        {
            DateTime last;
            int session = Math.Max(LatestSession(connection, dbType, GroupTable, GroupColumns, out last), 0) + 1;
            GraphServiceClient graph = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
            for (IGraphServiceGroupsCollectionPage page = graph.Groups.Request().GetAsync().Result; page != null; page = page.NextPageRequest == null ? null : page.NextPageRequest.GetAsync().Result)
            {
                foreach (Microsoft.Graph.Group group in page)
                {
                    int members = 0;
                    for (IGroupMembersCollectionWithReferencesPage memberPage = graph.Groups[group.Id].Members.Request().GetAsync().Result; memberPage != null; memberPage = memberPage.NextPageRequest == null ? null : memberPage.NextPageRequest.GetAsync().Result)
                        members += memberPage.Count;
                    string type = group.GroupTypes != null && group.GroupTypes.Contains("Unified") ? "office365groups" : group.SecurityEnabled == true ? "securitygroup" : "distributiongroups";
                    Insert(connection, GroupTable, new[] { "Display Name", "Mail Address", "Group Type", "Created Date", "Member Count", "Session Index", "Current Date" },
                        group.DisplayName, group.Mail, type, group.CreatedDateTime.HasValue ? (object)group.CreatedDateTime.Value.LocalDateTime : null, members, session, collected);
                }
            }
            return session;
        }

        /// <summary>
        /// The groups that someone without an admin role owns (their owners and the users that the
        /// privileged roles assign, through Graph), with all their owners, as a new session of
        /// GrpMgdByNonAdminUser_tbl_1.
        /// </summary>
        public static int CollectGroupsManagedByNonAdmins(object connection, short dbType, DateTime collected)
        {
            DateTime last;
            int session = Math.Max(LatestSession(connection, dbType, NonAdminGroupTable, NonAdminGroupColumns, out last), 0) + 1;
            HttpClient http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + Common.GetAuthResult());
            string graph = Valuestore.AzureResourceUrl;
            HashSet<string> admins = new HashSet<string>(GraphValues(http, graph + "/beta/privilegedRoles")
                .SelectMany(role => GraphValues(http, graph + "/beta/privilegedRoles/" + role["id"] + "/assignments"))
                .Select(assignment => (string)JObject.Parse(http.GetStringAsync(graph + "/v1.0/users/" + assignment["userId"]).Result)["userPrincipalName"]), StringComparer.OrdinalIgnoreCase);
            foreach (JObject group in GraphValues(http, graph + "/v1.0/groups"))
            {
                string[] owners = GraphValues(http, graph + "/v1.0/groups/" + group["id"] + "/owners").Select(owner => (string)owner["userPrincipalName"] ?? "").ToArray();
                if (owners.All(admins.Contains))
                    continue;
                string type = group["groupTypes"] != null && group["groupTypes"].Any(t => (string)t == "Unified") ? "Office 365 Group" : (bool?)group["securityEnabled"] == true ? "Security Group" : "Distribution List";
                Insert(connection, NonAdminGroupTable, new[] { "Display Name", "Mail Address", "Group Type", "Managed By", "Created Date", "Session Index", "Current Date" },
                    (string)group["displayName"], (string)group["mail"], type, string.Join(",", owners), (DateTime?)group["createdDateTime"], session, collected);
            }
            return session;
        }

        /// <summary>Every item of a Graph collection, page by page.</summary>
        private static List<JObject> GraphValues(HttpClient http, string url)
        {
            List<JObject> values = new List<JObject>();
            for (JObject page; !string.IsNullOrEmpty(url); url = (string)page["@odata.nextLink"])
            {
                page = JObject.Parse(http.GetStringAsync(url).Result);
                values.AddRange(page["value"].OfType<JObject>());
            }
            return values;
        }

        /// <summary>
        /// The storage of the OneDrives of the users picked (their addresses the keys; all where none is
        /// picked), as a new session of GetOneDriveStorage_tbl_1.
        /// </summary>
        public static async Task<int> CollectOneDriveStorage(object connection, short dbType, string userName, string password, DateTime collected, Dictionary<string, string[]> picked)
        {
            DateTime last;
            int session = Math.Max(LatestSession(connection, dbType, OneDriveStorageTable, OneDriveStorageColumns, out last), 0) + 1;
            foreach (KeyValuePair<Microsoft.Graph.User, string> oneDrive in await OneDrives(userName, password))
            {
                if (picked != null && picked.Count > 0 && !picked.Keys.Any(k => string.Equals(k, oneDrive.Key.UserPrincipalName, StringComparison.OrdinalIgnoreCase)))
                    continue;
                using (ClientContext siteContext = await Common.GetClientContext(Valuestore.UseMFA ? 1 : 0, oneDrive.Value, userName, password))
                {
                    siteContext.Load(siteContext.Site);
                    siteContext.ExecuteQuery();
                    UsageInfo usage = siteContext.Site.Usage;
                    double used = Math.Round(usage.Storage / 1048576d, 2);
                    Insert(connection, OneDriveStorageTable, new[] { "User Name", "Mail Address", "URL", "Allocated(MB)", "Used(MB)", "Usage %", "Session Index", "Current Date" },
                        oneDrive.Key.DisplayName, oneDrive.Key.UserPrincipalName, oneDrive.Value, usage.StoragePercentageUsed > 0 ? Math.Round(used / usage.StoragePercentageUsed, 2) : 0d, used, Math.Round(usage.StoragePercentageUsed * 100, 2), session, collected);
                }
            }
            return session;
        }

        /// <summary>
        /// Every OneDrive of the tenant with its creation date, the items of its lists and its last change,
        /// as a new session of GetInActiveOneDriveUsers_tbl_1 (the dashboard's day filter keeps those not
        /// changed since).
        /// </summary>
        public static async Task<int> CollectInactiveOneDriveUsers(object connection, short dbType, string userName, string password, DateTime collected)
        {
            DateTime last;
            int session = Math.Max(LatestSession(connection, dbType, InactiveOneDriveTable, InactiveOneDriveColumns, out last), 0) + 1;
            foreach (KeyValuePair<Microsoft.Graph.User, string> oneDrive in await OneDrives(userName, password))
            {
                Web web = await OneDriveWeb(oneDrive.Value, userName, password);
                Insert(connection, InactiveOneDriveTable, new[] { "User Name", "Mail Address", "OneDrive Creation Date", "Number Of Items", "Last Accessed Date", "Session Index", "Current Date" },
                    oneDrive.Key.DisplayName, oneDrive.Key.UserPrincipalName, web.Created, web.Lists.Cast<List>().Sum(l => l.ItemCount), web.LastItemModifiedDate, session, collected);
            }
            return session;
        }

        /// <summary>
        /// The same for the fifth dashboard and the runners' table (GetInActiveOneDriveUsers_tbl, by
        /// [MSession IndexID] and [Refreshed On]), with each user's profile beside the OneDrive.
        /// </summary>
        public static async Task<int> CollectInactiveOneDriveProfiles(object connection, short dbType, string userName, string password, DateTime collected)
        {
            DateTime last;
            int session = Math.Max(LatestSession(connection, dbType, InactiveOneDriveProfileTable, InactiveOneDriveProfileColumns, out last, "MSession IndexID", "Refreshed On"), 0) + 1;
            foreach (KeyValuePair<Microsoft.Graph.User, string> oneDrive in await OneDrives(userName, password))
            {
                Microsoft.Graph.User user = oneDrive.Key;
                Web web = await OneDriveWeb(oneDrive.Value, userName, password);
                Insert(connection, InactiveOneDriveProfileTable, new[] { "User Name", "OneDrive Creation Date", "Number Of Items", "Last Accessed Date", "First Name", "Last Name", "Mobile", "Title", "Department", "Office", "City", "Location", "Address", "MSession IndexID", "Refreshed On" },
                    user.UserPrincipalName, web.Created, web.Lists.Cast<List>().Sum(l => l.ItemCount), web.LastItemModifiedDate, user.GivenName, user.Surname, user.MobilePhone, user.JobTitle, user.Department, user.OfficeLocation, user.City, user.UsageLocation, user.StreetAddress, session, collected);
            }
            return session;
        }

        /// <summary>The root web of a OneDrive with its lists loaded.</summary>
        private static async Task<Web> OneDriveWeb(string url, string userName, string password)
        {
            ClientContext siteContext = await Common.GetClientContext(Valuestore.UseMFA ? 1 : 0, url, userName, password);
            siteContext.Load(siteContext.Web);
            siteContext.Load(siteContext.Web.Lists);
            siteContext.ExecuteQuery();
            return siteContext.Web;
        }

        /// <summary>The tenant's admin site, as the OneDrive settings name it (PersonalURL; MainUI opens these reports only when it is set).</summary>
        public static Task<ClientContext> AdminContext(string userName, string password)
        {
            return Common.GetClientContext(Valuestore.UseMFA ? 1 : 0, Valuestore.PersonalURL, userName, password);
        }

        /// <summary>Every user of the tenant (Graph) that has a OneDrive, with its address, from the user profiles of the admin site.</summary>
        public static async Task<List<KeyValuePair<Microsoft.Graph.User, string>>> OneDrives(string userName, string password)
        {
            ClientContext adminContext = await AdminContext(userName, password);
            PeopleManager people = new PeopleManager(adminContext);
            GraphServiceClient graph = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
            List<KeyValuePair<Microsoft.Graph.User, string>> oneDrives = new List<KeyValuePair<Microsoft.Graph.User, string>>();
            for (IGraphServiceUsersCollectionPage page = graph.Users.Request().GetAsync().Result; page != null; page = page.NextPageRequest == null ? null : page.NextPageRequest.GetAsync().Result)
            {
                foreach (Microsoft.Graph.User user in page)
                {
                    PersonProperties profile = people.GetPropertiesFor("i:0#.f|membership|" + user.UserPrincipalName);
                    adminContext.Load(profile);
                    adminContext.ExecuteQuery();
                    if (!string.IsNullOrEmpty(profile.PersonalUrl) && !profile.PersonalUrl.ToLower().Contains("person.aspx"))
                        oneDrives.Add(new KeyValuePair<Microsoft.Graph.User, string>(user, profile.PersonalUrl));
                }
            }
            return oneDrives;
        }

        public static void Insert(object connection, string table, string[] columns, params object[] values)
        {
            bool positional = connection is OleDbConnection;
            Execute(connection, string.Format("insert into [{0}] ([{1}]) values ({2})", table, string.Join("], [", columns), string.Join(", ", columns.Select((c, i) => positional ? "?" : "@p" + i))), values);
        }

        public static void Execute(object connection, string text, params object[] values)
        {
            using (DbCommand command = Command(connection, text, values))
                command.ExecuteNonQuery();
        }

        /// <summary>A command of the connection with the values as its parameters @p0, @p1, ….</summary>
        private static DbCommand Command(object connection, string text, object[] values)
        {
            DbCommand command = ((DbConnection)connection).CreateCommand();
            command.CommandText = text;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public static object Scalar(object connection, string query)
        {
            using (DbCommand command = ((DbConnection)connection).CreateCommand())
            {
                command.CommandText = query;
                return command.ExecuteScalar();
            }
        }
    }
}
