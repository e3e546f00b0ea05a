using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using IxneVio;
using MailSuite.Support;
using Xunit;
using Runner = ManagerTaskRunner.ManagerTaskRunner;

namespace Tests.ManagerTaskRunner
{
    // ManagerTaskRunner.exe is started by the task scheduler with the task's name; its load checks
    // the licence first and closes when it is refused (the evaluator always refuses). Behind the
    // check, the run takes the task the manager scheduler wrote and exports its report: here the
    // licence matrix and the users by licence type (Graph over the web endpoints stand-in), the
    // security impact report of the users (Graph and Exchange Online stand-ins, into the tenant's
    // SQLite report database) and the dashboards. The
    // tenant folder, settings.xml, the credential store and the licence globals are process-wide.
    [Collection("ErrorLog")]
    public class ManagerTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("manager");
        readonly SettingsXml settingsXml;
        readonly WebEndpointsServer server;
        readonly StaticState settings = new StaticState(typeof(Valuestore), typeof(global::SPOnlineReporter.SPProduct));

        public ManagerTaskRunnerTests()
        {
            string tenant = testTenant.Tenant;
            // Two licensed users with mailboxes; Megan has full access to Alex's mailbox, both are in
            // a security group and a distribution group, Alex holds an admin role.
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"AccountSkus\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"SkuPartNumber\":\"ENTERPRISEPACK\","
                + "\"SkuId\":\"6fd2c87f-b296-42f0-b197-1e91e994b900\",\"ActiveUnits\":5,\"ServiceStatus\":["
                + "{\"ServicePlan\":{\"ServiceName\":\"TEAMS1\",\"ServicePlanId\":\"57ff2da0-773e-42df-b2af-ffb7a2317929\",\"ServiceType\":\"TeamspaceAPI\",\"TargetClass\":\"User\"}},"
                + "{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\",\"ServicePlanId\":\"efb87545-963c-4e0d-99df-69c6916d9eb0\",\"ServiceType\":\"Exchange\",\"TargetClass\":\"User\"}}]}]}");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "["
                + "{\"Name\":\"Alex Wilber\",\"DisplayName\":\"Alex Wilber\",\"FirstName\":\"Alex\",\"LastName\":\"Wilber\",\"UserPrincipalName\":\"alexw@contoso.example\",\"UsageLocation\":\"US\",\"Identity\":\"Alex Wilber\",\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\","
                + "\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"ServiceStatus\":[{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\"},\"ProvisioningStatus\":\"Disabled\"}]}]},"
                + "{\"Name\":\"Megan Bowen\",\"DisplayName\":\"Megan Bowen\",\"FirstName\":\"Megan\",\"LastName\":\"Bowen\",\"UserPrincipalName\":\"meganb@contoso.example\",\"UsageLocation\":\"DE\",\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\","
                + "\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\"}]}]");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "["
                + "{\"Identity\":\"Alex Wilber\",\"Name\":\"alexw\",\"DisplayName\":\"Alex Wilber\",\"Alias\":\"alexw\",\"DistinguishedName\":\"CN=alexw\",\"PrimarySmtpAddress\":\"alexw@contoso.example\",\"UserPrincipalName\":\"alexw@contoso.example\",\"RecipientTypeDetails\":\"UserMailbox\","
                + "\"MailboxPermissions\":[{\"User\":\"meganb@contoso.example\",\"AccessRights\":[\"FullAccess\"],\"IsInherited\":false},{\"User\":\"NT AUTHORITY\\\\SELF\",\"AccessRights\":[\"FullAccess\"],\"IsInherited\":false}]},"
                + "{\"Identity\":\"Megan Bowen\",\"Name\":\"meganb\",\"DisplayName\":\"Megan Bowen\",\"Alias\":\"meganb\",\"DistinguishedName\":\"CN=meganb\",\"PrimarySmtpAddress\":\"meganb@contoso.example\",\"UserPrincipalName\":\"meganb@contoso.example\",\"RecipientTypeDetails\":\"UserMailbox\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Project X\",\"DisplayName\":\"Project X\",\"Identity\":\"Project X\",\"PrimarySmtpAddress\":\"projectx@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalSecurityGroup\",\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"]},"
                + "{\"Name\":\"Sales Team\",\"DisplayName\":\"Sales Team\",\"Alias\":\"sales\",\"Identity\":\"Sales Team\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"WindowsEmailAddress\":\"sales@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"Members\":[\"meganb@contoso.example\"]}]");
            File.WriteAllText(Path.Combine(tenant, "roles.json"), "[{\"ObjectId\":\"62e90394-69f5-4237-9190-012177145e10\",\"Name\":\"Company Administrator\",\"Members\":[\"alexw@contoso.example\"]}]");
            // The account is stored as the manager scheduler stores it.
            new global::SPOnlineReporter.ProfileManager().AddProfile(Admin, "S3cret!");

            // The data folder that settings.xml names holds the server settings: the report
            // database is the tenant's SQLite file.
            string data = Path.Combine(testTenant.Dir, "data");
            settingsXml = new SettingsXml(data, "6x", "1x");
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UseMFA = false;
            Valuestore.RecipientCollection = null;
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            settings.Dispose();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        // The task as the manager scheduler saves it (Task Settings\Office365Manager\<task>\<task>.xml
        // under the data folder), read and run as the form's load does: the run on a pool thread,
        // away from the form's thread.
        void Run(string category, string report, string header, string exportPath)
        {
            DataTable task = new DataTable("TaskProperties");
            foreach (string column in new[] { "ReportName", "ReportHeader", "ReportCategory", "ReportCategoryHeader", "DestinationUrl", "DestSpAuthenticationType",
                "DestWndUserName", "InactiveDays", "ODFilesChecked", "ExportChecked", "ExportPath", "OverwriteConditions", "UserName", "EmailChecked",
                "EmailtoOwnerChecked", "EmailOwnerAttachmentFormat", "EmailOwnerCompressChecked", "EmailtoManualChecked", "SmtpServer", "EmailFrom", "EmailTo",
                "EmailSubject", "EmailAttachmentFormat", "EmailCompressChecked", "EmailBodyText", "strCustomFields1", "strCustomFields2", "Description", "TenantName" })
                task.Columns.Add(column);
            task.Rows.Add(report, header, category, category, "", "0", "", "90", "False", "True", exportPath, "overwrite", Admin, "False",
                "False", "", "False", "True", "", "", "", "", "", "False", "", "", "", "", "contoso");
            string folder = Path.Combine(testTenant.Dir, "data", "Task Settings", "Office365Manager", "Weekly report");
            Directory.CreateDirectory(folder);
            task.WriteXml(Path.Combine(folder, "Weekly report.xml"));

            Runner form = new Runner();
            typeof(Runner).GetField("XCmds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, "Weekly report");
            object details = typeof(Runner).GetMethod("ReadManagerXmlDetails", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { Path.GetDirectoryName(SettingsXml.PathOf("6x")), SettingsXml.PathOf("6x") });
            typeof(Runner).GetField("XML", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, details);
            MethodInfo run = typeof(Runner).GetMethod("bgWorker_DoWork", BindingFlags.Instance | BindingFlags.NonPublic);
            // The window exists while its run reports progress to it from the pool thread.
            IntPtr handle = form.Handle;
            // The load keeps the started run as Task_Instance, which the collection asks whether it was cancelled.
            var worker = new System.Threading.Tasks.Task<System.Threading.Tasks.Task>(() => (System.Threading.Tasks.Task)run.Invoke(form, new object[] { form, null }));
            typeof(Runner).GetField("Task_Instance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, worker);
            worker.Start();
            Workers.Pump(System.Threading.Tasks.TaskExtensions.Unwrap(worker));
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.MgrRecordsLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, null);

            // Main returned: the form closed at the check, before any task was read.
            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.MgrRecordsLimit);
        }

        [Fact]
        public void LicenceMatrixTaskExportsEveryUsersServicePlans()
        {
            string export = Path.Combine(testTenant.Dir, "matrix.csv");
            Run("license1", "LI9", "License type by Users (Matrix Format)", export);

            string[] lines = File.ReadAllLines(export);
            Assert.Contains("\"Display Name\",\"First Name\",\"Last Name\",\"User Principal Name\",\"Licensed\",\"Usage Location\",\"Assigned License\",\"TEAMS1\",\"EXCHANGE_S_ENTERPRISE\"", lines);
            Assert.Contains("\"Alex Wilber\",\"Alex\",\"Wilber\",\"alexw@contoso.example\",\"Yes\",\"US\",\"ENTERPRISEPACK\",\"Enabled\",\"Enabled\"", lines);
            Assert.Contains("\"Megan Bowen\",\"Megan\",\"Bowen\",\"meganb@contoso.example\",\"Yes\",\"DE\",\"ENTERPRISEPACK\",\"Enabled\",\"Enabled\"", lines);
        }

        [Fact]
        public void OrganizationLicenceReportListsEachPlanOfTheSubscriptionsWithTheirState()
        {
            // The subscription is past its end, in its warning days.
            string skus = Path.Combine(testTenant.Tenant, "tenant.json");
            File.WriteAllText(skus, File.ReadAllText(skus).Replace("\"ActiveUnits\":5,", "\"ActiveUnits\":5,\"CapabilityStatus\":\"Warning\","));
            string export = Path.Combine(testTenant.Dir, "licences.csv");
            Run("license1", "LI1", "Organization License", export);

            // One row per plan, with the subscription's state.
            string[] lines = File.ReadAllLines(export);
            foreach (string plan in new[] { "TEAMS1", "EXCHANGE_S_ENTERPRISE" })
                Assert.Contains(lines, l => l.StartsWith("\"ENTERPRISEPACK\",") && l.Contains("\"Warning\"") && l.Contains("\"" + plan + "\""));
        }

        [Fact]
        public void SecurityImpactReportShowsEachUsersGroupsRolesMailboxAccessAndLicences()
        {
            string export = Path.Combine(testTenant.Dir, "security.csv");
            Run("SecurityImpactReport", "MUR1", "Security Impact Report for Users", export);

            string[] lines = File.ReadAllLines(export);
            Func<string, string, string[], bool> row = (user, section, cells) =>
                Array.Exists(lines, l => l.StartsWith("\"" + user + "\",\"" + section + "\",") && Array.TrueForAll(cells, c => l.Contains("\"" + c + "\"")));
            const string Alex = "Alex Wilber (alexw@contoso.example)", Megan = "Megan Bowen (meganb@contoso.example)";
            Assert.True(row(Alex, "Group Membership", new[] { "Project X", "Security" }));
            Assert.True(row(Megan, "Distribution Group Membership", new[] { "Sales Team" }));
            Assert.True(row(Alex, "Administration Roles", new[] { "Company Administrator" }));
            Assert.True(row(Megan, "Administration Roles", new[] { "--NA--" }));
            // Megan's full access to Alex's mailbox; the mailbox's own SELF entry is not a grant.
            Assert.True(row(Megan, "Other User Mailbox Access", new[] { "alexw@contoso.example", "meganb@contoso.example", "FullAccess" }));
            Assert.True(row(Alex, "Other User Mailbox Access", new[] { "--NA--" }));
            Assert.True(row(Alex, "License Granted for the User", new[] { "EXCHANGE_S_ENTERPRISE", "Disabled" }));
            Assert.True(row(Megan, "License Granted for the User", new[] { "EXCHANGE_S_ENTERPRISE", "Success" }));
        }

        [Fact]
        public void UsersByLicenceTypeTaskExportsEachUsersServicePlans()
        {
            // The users' licences are read through Graph (subscribedskus, users) into the
            // report database, and the report is read back from there.
            string export = Path.Combine(testTenant.Dir, "users.csv");
            Run("license1", "LI3", "Users by license type", export);

            string[] lines = File.ReadAllLines(export);
            Assert.Contains("\"ENTERPRISEPACK\",\"6fd2c87f-b296-42f0-b197-1e91e994b900\",\"EXCHANGE_S_ENTERPRISE\",\"Success\",\"Alex Wilber\",\"Alex\",\"Wilber\",\"alexw@contoso.example\",\"\",\"\",\"Yes\",\"US\"", lines);
            Assert.Contains("\"ENTERPRISEPACK\",\"6fd2c87f-b296-42f0-b197-1e91e994b900\",\"TEAMS1\",\"Success\",\"Megan Bowen\",\"Megan\",\"Bowen\",\"meganb@contoso.example\",\"\",\"\",\"Yes\",\"DE\"", lines);
        }

        [Fact]
        public void AdminRoleDashboardExportsTheRoleHolders()
        {
            File.WriteAllText(Path.Combine(testTenant.Tenant, "roles.json"), "[{\"ObjectId\":\"62e90394-69f5-4237-9190-012177145e10\",\"Name\":\"Company Administrator\",\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"]}]");
            string export = Path.Combine(testTenant.Dir, "admins.csv");
            Run("Dashboard", "DS10", "List of Users with admin roles", export);

            string[] lines = File.ReadAllLines(export);
            Assert.Contains("\"Alex Wilber\",\"alexw@contoso.example\",\"Company Administrator\"", lines);
            Assert.Contains("\"Megan Bowen\",\"meganb@contoso.example\",\"Company Administrator\"", lines);
        }

        [Fact]
        public void MobileDeviceDashboardExportsEveryDevice()
        {
            Func<string, string, string, string> device = (user, name, imei) => "{\"UserDisplayName\":\"" + user + "\",\"FriendlyName\":\"" + name + "\",\"DeviceImei\":\"" + imei + "\",\"DeviceOS\":\"iOS 17\","
                + "\"DeviceMobileOperator\":\"\",\"DeviceOSLanguage\":\"en\",\"DeviceTelephoneNumber\":\"\",\"DeviceType\":\"iPhone\",\"DeviceUserAgent\":\"Outlook\",\"DeviceModel\":\"iPhone\","
                + "\"FirstSyncTime\":\"2024-02-01T09:00:00\",\"DeviceAccessState\":\"Allowed\",\"DeviceAccessStateReason\":\"Global\",\"ClientVersion\":\"1.0\",\"ClientType\":\"Outlook\","
                + "\"IsDisabled\":false,\"Identity\":\"" + name + "\",\"WhenCreated\":\"2024-02-01T09:00:00\",\"WhenChanged\":\"2024-02-02T09:00:00\"}";
            File.WriteAllText(Path.Combine(testTenant.Tenant, "mobiledevices.json"), "[" + device("Alex Wilber", "Alex phone", "111") + "," + device("Megan Bowen", "Megan phone", "222") + "]");
            string export = Path.Combine(testTenant.Dir, "devices.csv");
            Run("Dashboard", "DS12", "List of Mobile Devices", export);

            string[] lines = File.ReadAllLines(export);
            Assert.Contains(lines, l => l.StartsWith("\"Alex Wilber\",\"Alex phone\",\"111\",\"iOS 17\""));
            Assert.Contains(lines, l => l.StartsWith("\"Megan Bowen\",\"Megan phone\",\"222\",\"iOS 17\""));
        }

        // A dashboard task's export, and the rows below its title, report name and column header.
        string[] RunDashboard(string report, string header)
        {
            string export = Path.Combine(testTenant.Dir, report + ".csv");
            Run("Dashboard", report, header, export);
            return File.ReadAllLines(export);
        }

        static string[] Rows(string[] export)
        {
            return export.Skip(4).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void MailboxDashboardsExportTheTopMailboxesBySizeAndCountAndTheSharedOnes()
        {
            Func<string, string, string, bool, long, string, string> mailbox = (name, display, type, shared, items, size) => "{\"Name\":\"" + name + "\",\"DisplayName\":\"" + display + "\",\"Identity\":\"" + display + "\",\"Alias\":\"" + name + "\","
                + "\"UserPrincipalName\":\"" + name + "@contoso.example\",\"PrimarySmtpAddress\":\"" + name + "@contoso.example\",\"UsageLocation\":\"US\",\"AccountDisabled\":false,\"RecipientTypeDetails\":\"" + type + "\",\"IsShared\":" + (shared ? "true" : "false") + ","
                + "\"WhenMailboxCreated\":\"2024-01-02T10:00:00\",\"WhenCreated\":\"2024-01-02T10:00:00\",\"WhenChanged\":\"2024-01-03T10:00:00\",\"Statistics\":{\"ItemCount\":" + items + ",\"TotalItemSize\":\"" + size + "\"}}";
            File.WriteAllText(Path.Combine(testTenant.Tenant, "mailboxes.json"), "[" + mailbox("alexw", "Alex Wilber", "UserMailbox", false, 120, "2 MB (2,097,152 bytes)") + ","
                + mailbox("meganb", "Megan Bowen", "UserMailbox", false, 300, "1 MB (1,048,576 bytes)") + "," + mailbox("info", "Info", "SharedMailbox", true, 5, "10 KB (10,240 bytes)") + "]");

            string alex = "\"Alex Wilber\",\"alexw@contoso.example\",", megan = "\"Megan Bowen\",\"meganb@contoso.example\",", info = "\"Info\",\"info@contoso.example\",";
            Assert.Equal(new[] { alex + "\"2\",\"2024-01-02\",\"\",\"120\"", megan + "\"1\",\"2024-01-02\",\"\",\"300\"", info + "\"0.0098\",\"2024-01-02\",\"\",\"5\"" },
                Rows(RunDashboard("DS01", "Top Users by Mail Size")));
            Assert.Equal(new[] { megan + "\"300\",\"2024-01-02\",\"\",\"1\"", alex + "\"120\",\"2024-01-02\",\"\",\"2\"", info + "\"5\",\"2024-01-02\",\"\",\"0.0098\"" },
                Rows(RunDashboard("DS02", "Top Users by Mail Count")));
            string[] shared = Rows(RunDashboard("DS14", "List of Shared Mailboxes"));
            Assert.Single(shared);
            Assert.StartsWith("\"info\",\"Info\",\"Info\",\"info\",\"US\",\"info@contoso.example\",\"No\",", shared[0]);
        }

        [Fact]
        public void GroupDashboardsExportTheGroupsTheRecentOnesAndThoseANonAdminOwns()
        {
            // Alex, who holds an admin role, owns Project X; Megan owns Sales Team, made ten days ago.
            File.WriteAllText(Path.Combine(testTenant.Tenant, "groups.json"), "["
                + "{\"Name\":\"Project X\",\"DisplayName\":\"Project X\",\"PrimarySmtpAddress\":\"projectx@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalSecurityGroup\",\"WhenCreated\":\"2024-03-01T10:00:00\",\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"],\"Owners\":[\"alexw@contoso.example\"]},"
                + "{\"Name\":\"Sales Team\",\"DisplayName\":\"Sales Team\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"WhenCreated\":\"" + DateTime.UtcNow.AddDays(-10).ToString("s") + "\",\"Members\":[\"meganb@contoso.example\"],\"Owners\":[\"meganb@contoso.example\"]}]");

            string[] groups = Rows(RunDashboard("DS11", "List of Groups"));
            Assert.Equal(2, groups.Length);
            Assert.True(groups[0].StartsWith("\"Sales Team\",\"sales@contoso.example\",") && groups[0].EndsWith(",\"1\""));
            Assert.True(groups[1].StartsWith("\"Project X\",\"projectx@contoso.example\",") && groups[1].EndsWith(",\"2\""));
            string[] recent = Rows(RunDashboard("DSRecentGroups", "Recently created groups"));
            Assert.Single(recent);
            Assert.StartsWith("\"Sales Team\",\"sales@contoso.example\",\"distributiongroups\",", recent[0]);
            string[] nonAdmin = Rows(RunDashboard("DS19", "Groups managed by Non-Admin users"));
            Assert.Single(nonAdmin);
            Assert.StartsWith("\"Sales Team\",\"sales@contoso.example\",\"Distribution List\",\"meganb@contoso.example\",", nonAdmin[0]);
        }

        [Fact]
        public void ListOfGroupsDashboardGivesEachGroupsType()
        {
            // A security group, a distribution group and a Microsoft 365 group.
            Func<string, string, string, string> group = (name, mail, type) => "{\"Name\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"PrimarySmtpAddress\":\"" + mail + "\",\"RecipientTypeDetails\":\"" + type + "\",\"WhenCreated\":\"2024-03-01T10:00:00\",\"Members\":[\"meganb@contoso.example\"]}";
            File.WriteAllText(Path.Combine(testTenant.Tenant, "groups.json"), "[" + group("Project X", "projectx@contoso.example", "MailUniversalSecurityGroup") + ","
                + group("Sales Team", "sales@contoso.example", "MailUniversalDistributionGroup") + "," + group("Marketing", "marketing@contoso.example", "GroupMailbox") + "]");

            string[] groups = Rows(RunDashboard("DS11", "List of Groups"));
            Assert.Equal(3, groups.Length);
            Assert.StartsWith("\"Sales Team\",\"sales@contoso.example\",\"distributiongroups\",", groups[0]);
            Assert.StartsWith("\"Project X\",\"projectx@contoso.example\",\"securitygroup\",", groups[1]);
            Assert.StartsWith("\"Marketing\",\"marketing@contoso.example\",\"office365groups\",", groups[2]);
        }

        [Fact]
        public void UserDashboardsExportTheRecentlyCreatedAndDeletedUsers()
        {
            // Megan's account was made ten days ago, Alex's long before; Nestor was deleted 3 days ago,
            // Patti 200 days ago (the task's days are 90).
            Func<string, int, string> deletedUser = (name, days) => ",{\"Name\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"UserPrincipalName\":\"" + name.Split(' ')[0].ToLower() + "@contoso.example\",\"Identity\":\"" + name + "\","
                + "\"WhenCreated\":\"2023-01-02T10:00:00\",\"WhenSoftDeleted\":\"" + DateTime.UtcNow.AddDays(-days).ToString("s") + "\"}";
            string users = Path.Combine(testTenant.Tenant, "users.json");
            File.WriteAllText(users, File.ReadAllText(users).Replace("\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"2024-01-02T10:00:00\"", "\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"" + DateTime.UtcNow.AddDays(-10).ToString("s") + "\"")
                .TrimEnd(']') + deletedUser("Nestor Wilke", 3) + deletedUser("Patti Fernandez", 200) + "]");

            string[] created = Rows(RunDashboard("DS16", "Recently created Users"));
            Assert.Single(created);
            Assert.StartsWith("\"Megan Bowen\",\"meganb@contoso.example\",\"Megan\",\"Bowen\",", created[0]);
            string[] deleted = RunDashboard("DS17", "Recently Deleted Users");
            Assert.Contains("\"Report Name\",\"Recently Deleted Users\"", deleted);
            Assert.Single(Rows(deleted));
            Assert.StartsWith("\"Nestor Wilke\",\"nestor@contoso.example\",", Rows(deleted)[0]);
            // The deleted users' report collected the users as the session after the created users' one.
            short dbType;
            object db = DashboardCollector.OpenReportDatabase(out dbType);
            using ((IDisposable)db)
                Assert.Equal(new object[] { "Alex Wilber", "Megan Bowen", "Nestor Wilke", "Patti Fernandez" }, DashboardCollector.Read(db, "select [Display Name] from [GetUser_tbl_1] where [Session Index] = 2 order by 1").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void RecentlyCreatedUsersDashboardKeepsAQuoteInAUsersName()
        {
            // Megan's account was made ten days ago, and her display name holds a quote.
            string users = Path.Combine(testTenant.Tenant, "users.json");
            File.WriteAllText(users, File.ReadAllText(users).Replace("\"DisplayName\":\"Megan Bowen\"", "\"DisplayName\":\"Megan \\\"Meg\\\" Bowen\"")
                .Replace("\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"2024-01-02T10:00:00\"", "\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"" + DateTime.UtcNow.AddDays(-10).ToString("s") + "\""));

            string[] created = Rows(RunDashboard("DS16", "Recently created Users"));
            Assert.Single(created);
            Assert.StartsWith("\"Megan \"\"Meg\"\" Bowen\",\"meganb@contoso.example\",", created[0]);
        }

        [Fact]
        public void RecentlyCreatedUsersDashboardKeepsAnHtmlEntityInAUsersName()
        {
            // Megan's account was made ten days ago, and her display name holds an HTML entity.
            string users = Path.Combine(testTenant.Tenant, "users.json");
            File.WriteAllText(users, File.ReadAllText(users).Replace("\"DisplayName\":\"Megan Bowen\"", "\"DisplayName\":\"Megan &quot;Meg&quot; Bowen\"")
                .Replace("\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"2024-01-02T10:00:00\"", "\"Identity\":\"Megan Bowen\",\"WhenCreated\":\"" + DateTime.UtcNow.AddDays(-10).ToString("s") + "\""));

            string[] created = Rows(RunDashboard("DS16", "Recently created Users"));
            Assert.Single(created);
            Assert.StartsWith("\"Megan &quot;Meg&quot; Bowen\",\"meganb@contoso.example\",", created[0]);
        }

        [Fact]
        public void ATaskOfACategoryTheRunnerDoesNotTakeRunsNothing()
        {
            // The scheduler's licence categories are license1 and license2; any other is not run.
            string export = Path.Combine(testTenant.Dir, "matrix.csv");
            Run("License", "LI9", "License type by Users (Matrix Format)", export);

            Assert.False(File.Exists(export));
        }
    }
}
