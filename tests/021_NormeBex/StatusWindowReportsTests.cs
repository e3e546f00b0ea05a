using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MailSuite.Support;
using Xunit;

namespace Tests.NormeBex
{
    // Reports of the report viewers that the status window (FrmStatus) collects behind the licence
    // check, as the viewers hand them over: the report's tables are created in the SQLite report
    // database, then GetData runs the status window over a tenant folder of two users, their mailboxes,
    // a shared mailbox and two groups. Process-wide state: "ErrorLog".
    [Collection("ErrorLog")]
    public class StatusWindowReportsTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const short SQLite = 2;

        readonly TestTenant testTenant = new TestTenant("statusreports");
        readonly StaticState settings = new StaticState(typeof(Valuestore));
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public StatusWindowReportsTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"AccountSkus\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"SkuPartNumber\":\"ENTERPRISEPACK\","
                + "\"SkuId\":\"6fd2c87f-b296-42f0-b197-1e91e994b900\",\"ActiveUnits\":5,\"ServiceStatus\":[{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\","
                + "\"ServicePlanId\":\"efb87545-963c-4e0d-99df-69c6916d9eb0\",\"ServiceType\":\"Exchange\",\"TargetClass\":\"User\"}}]}]}");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + User("alexw", "Alex Wilber") + "," + User("meganb", "Megan Bowen") + "]");
            // Megan has full access to Alex's mailbox, Alex to the shared one.
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "["
                + Mailbox("alexw", "Alex Wilber", "UserMailbox", "meganb") + "," + Mailbox("meganb", "Megan Bowen", "UserMailbox", null) + "," + Mailbox("info", "Info", "SharedMailbox", "alexw") + "]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "[" + Group("sales", "Sales", "MailUniversalDistributionGroup", "Universal", "\"alexw@contoso.example\",\"meganb@contoso.example\"") + ","
                + Group("staff", "Staff", "MailUniversalSecurityGroup", "Universal, SecurityEnabled", "\"meganb@contoso.example\"") + "]");
            File.WriteAllText(Path.Combine(tenant, "roles.json"), "[{\"ObjectId\":\"r1\",\"Name\":\"Company Administrator\",\"Members\":[\"alexw@contoso.example\"]}]");
            Valuestore.UseMFA = false;
            Valuestore.accessdblocation = Path.Combine(testTenant.Dir, "DB", "report.sqlite");
            Valuestore.RecipientCollection = null;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, SQLite, "Test", Valuestore.accessdblocation));
        }

        public void Dispose()
        {
            lite.Dispose();
            settings.Dispose();
            testTenant.Dispose();
        }

        static string User(string alias, string name)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + alias + "\",\"DisplayName\":\"" + name + "\",\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"UsageLocation\":\"US\","
                + "\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\"}]}";
        }

        static string Mailbox(string alias, string name, string type, string fullAccess)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + alias + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\",\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\","
                + "\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DistinguishedName\":\"CN=" + alias + "\",\"RecipientTypeDetails\":\"" + type + "\",\"GrantSendOnBehalfTo\":[],\"IsShared\":" + (type == "SharedMailbox" ? "true" : "false")
                + (fullAccess == null ? "" : ",\"MailboxPermissions\":[{\"User\":\"" + fullAccess + "@contoso.example\",\"AccessRights\":[\"FullAccess\"],\"IsInherited\":false}]") + "}";
        }

        // A group with the properties that Get-DistributionGroup gives.
        static string Group(string alias, string name, string type, string groupType, string members)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"Alias\":\"" + alias + "\",\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\","
                + "\"WindowsEmailAddress\":\"" + alias + "@contoso.example\",\"DistinguishedName\":\"CN=" + alias + "\",\"RecipientTypeDetails\":\"" + type + "\",\"RecipientType\":\"" + type + "\","
                + "\"GroupType\":\"" + groupType + "\",\"ManagedBy\":[],\"MaxSendSize\":\"Unlimited\",\"MaxReceiveSize\":\"Unlimited\",\"AcceptMessagesOnlyFrom\":[],\"RejectMessagesFrom\":[],"
                + "\"RequireSenderAuthenticationEnabled\":true,\"GrantSendOnBehalfTo\":[],\"HiddenFromAddressListsEnabled\":false,\"WhenCreated\":\"2025-01-10T09:00:00\",\"WhenChanged\":\"2026-02-01T09:00:00\","
                + "\"Members\":[" + members + "]}";
        }

        // The report as a viewer runs it: its tables created, then GetData with the recipients picked
        // (or, with none, all of the report's kind).
        void Run(string id, string category, string name, Dictionary<string, string[]> picked)
        {
            var functions = new global::IxneVio.FunctionsOfMA();
            List<string> tables;
            global::IxneVio.FunctionsOfMA.GetTableNames(id, category, name, out tables);
            foreach (string table in tables)
                functions.CheckAndCreateTable(table, sql, ole, lite, SQLite, "");
            Workers.OnPoolContext(() => functions.GetData("contoso", Url, "admin@contoso.example", "pw", "", "", "", 0, SQLite, id, category, name, picked == null, picked != null, picked, null, null, "",
                DateTime.Now, DateTime.Now, "", "", "", "", "", null, null, false, false, false, null, "", null, false, false, null, "", null));
        }

        string[] Rows(string query)
        {
            DataTable rows = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(query, lite))
                adapter.Fill(rows);
            return rows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void TheSecurityImpactReportOfTwoUsersFillsItsTables()
        {
            using (new WebEndpointsServer())
                Run("MUR1", "SecurityImpactReport", "Security Impact Report for Users", new Dictionary<string, string[]> {
                { "alexw@contoso.example", new[] { "Alex Wilber", "CN=alexw", "alexw", "Alex Wilber" } },
                { "meganb@contoso.example", new[] { "Megan Bowen", "CN=meganb", "meganb", "Megan Bowen" } } });

            Assert.Equal(new[] { "Staff|Security|Megan Bowen|meganb@contoso.example" },
                Rows("select [Group Name], [Group Type], [Member Name], [E-mail Address] from ManagerGroupSecurityReport"));
            Assert.Equal(new[] { "Sales|Alex Wilber|alexw@contoso.example", "Sales|Megan Bowen|meganb@contoso.example", "Staff|Megan Bowen|meganb@contoso.example" },
                Rows("select [Group Name], [Member Name], [E-mail Address] from ManagerDistGroupSecurityReport order by [Group Name], [Member Name]"));
            Assert.Equal(new[] { "Company Administrator|Alex Wilber|alexw@contoso.example" }, Rows("select [Role Name], [Member Name], [E-mail Address] from ManagerAdminSecurityReport"));
            Assert.Equal(new[] { "Megan Bowen|Alex Wilber|meganb@contoso.example|FullAccess" },
                Rows("select [Account Name], [Mailbox Name], [User E-mail Address], [AccessRights] from ManagerMBSecurityReport"));
            Assert.Equal(new[] { "alexw@contoso.example|EXCHANGE_S_ENTERPRISE", "meganb@contoso.example|EXCHANGE_S_ENTERPRISE" },
                Rows("select [E-mail Address], [Service Name] from ManagerLicenseSecurityReport order by [E-mail Address]"));
        }

        [Fact]
        public void TheNonOwnerAndSharedMailboxAccessReportsListWhoCanOpenTheMailboxes()
        {
            Run("MNO1", "SecurityImpactReport", "Non-Owner Mailbox Access", null);
            Run("SMA1", "SecurityImpactReport", "Shared Mailbox Access", null);

            Assert.Equal(new[] { "Alex Wilber|Megan Bowen|USER|meganb@contoso.example|FullAccess" },
                Rows("select [Mailbox Name], [User or Group Name], [Account Type], [User or Group E-mail Address], [Access Rights] from NonOwnerMailboxAccessReport_1"));
            Assert.Equal(new[] { "Info|Alex Wilber|USER|alexw@contoso.example|FullAccess" },
                Rows("select [Mailbox Name], [User or Group Name], [Account Type], [User or Group E-mail Address], [Access Rights] from SharedMailboxAccessReport_1"));
        }

        [Fact]
        public void TheReportOfAllGroupsFillsItsTable()
        {
            Run("DG1", "groups1", "Distribution Group General Properties", null);

            Assert.Equal(new[] { "sales@contoso.example|Sales|Universal", "staff@contoso.example|Staff|Universal, SecurityEnabled" },
                Rows("select [E-mail], [Display Name], [Group Type] from DistributionGroupGeneral order by [E-mail]"));
        }
    }
}
