using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LicenseManager;
using MailSuite.Support;
using ManagerbyRules;
using Newtonsoft.Json.Linq;
using Xunit;
using Runner = LicTaskRunner.TaskRunner;

using static Tests.Private;
namespace Tests.LicTaskRunner
{
    // LicTaskRunner.exe is started with the task name; its form asks the licence evaluator first, which
    // refuses, so the form closes there. Behind the check, its worker reads the tenant's licences and
    // users (Graph, here the web endpoints stand-in), picks the users that each rule of the task matches
    // and gives them the rule's licence pack (Azure AD Graph), then lists the changes in
    // LicenseChanges_<tenant>.csv. The tenant folder, settings.xml and the licence globals are process-wide.
    [Collection("ErrorLog")]
    public class LicTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example", Pack = "6fd2c87f-b296-42f0-b197-1e91e994b900", Teams = "57ff2da0-773e-42df-b2af-ffb7a2317929";
        readonly TestTenant testTenant = new TestTenant("lic");
        readonly SettingsXml settingsXml;
        readonly WebEndpointsServer server;
        string Tenant { get { return testTenant.Tenant; } }

        public LicTaskRunnerTests()
        {
            File.WriteAllText(Path.Combine(Tenant, "tenant.json"), "{\"AccountSkus\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"SkuPartNumber\":\"ENTERPRISEPACK\",\"SkuId\":\"" + Pack
                + "\",\"ActiveUnits\":25,\"ServiceStatus\":[{\"ServicePlan\":{\"ServiceName\":\"TEAMS1\",\"ServicePlanId\":\"" + Teams + "\",\"ServiceType\":\"TeamspaceAPI\",\"TargetClass\":\"User\"}},"
                + "{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\",\"ServicePlanId\":\"efb87545-963c-4e0d-99df-69c6916d9eb0\",\"ServiceType\":\"Exchange\",\"TargetClass\":\"User\"}}]}]}");
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[" + User("1", "alexw", "Alex Wilber", "Sales") + "," + User("2", "meganb", "Megan Bowen", "Sales") + ","
                + User("3", "adelev", "Adele Vance", "HR") + ",{\"UserPrincipalName\":\"" + Admin + "\"}]");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
            // The report database is SQLite (DBType 2), as ServerSettings.xml of the data folder chooses.
            SettingsXml.ChooseSQLite(Path.Combine(testTenant.Dir, "data"));
            Valuestore.UseMFA = false;
            server = new WebEndpointsServer();
        }

        static string User(string id, string alias, string name, string department)
        {
            return "{\"ExternalDirectoryObjectId\":\"0000000" + id + "-0000-4000-8000-000000000000\",\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DisplayName\":\"" + name
                + "\",\"Department\":\"" + department + "\",\"UsageLocation\":\"US\"}";
        }

        public void Dispose()
        {
            server.Dispose();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        // The task "Sales licences": users of the Sales department get ENTERPRISEPACK with Teams turned off.
        // With a rule given, the task is an advanced one ("and" of its rules) of that one rule.
        string[] Run(int userAccountLimit, SearchAttributeMapping rule = null)
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));
            Runner form = new Runner();
            Valuestore.MgrUserAccountLimit = userAccountLimit;
            Set(form, "licenseSettings", new XmlDetails { OnlineUserName = Admin, LicenseAssignmentRule = "Add", TenantName = "contoso", isAdvancedFeature = rule != null, SearchRule = "and" });
            Set(form, "searchAttributeMappings", new List<SearchAttributeMapping> { rule ?? new SearchAttributeMapping { property = "Department", condition = "is equal to", value = "Sales", guid = "rule1" } });
            Set(form, "licenseMappings", new List<LicenseItemMapping>
            {
                new LicenseItemMapping { LicensePack = "ENTERPRISEPACK", DisableOption = "TEAMS1", Checked = false, guid = "rule1" },
                new LicenseItemMapping { LicensePack = "ENTERPRISEPACK", DisableOption = "EXCHANGE_S_ENTERPRISE", Checked = true, guid = "rule1" },
            });
            // As the form's background worker runs it: on a pool thread.
            System.Threading.Tasks.Task.Run(() => typeof(Runner).GetMethod("OnWorkerDoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null })).Wait();
            return JArray.Parse(File.ReadAllText(Path.Combine(Tenant, "users.json"))).Where(u => u["Licenses"] != null && u["Licenses"].Any()).Select(u => (string)u["UserPrincipalName"]).ToArray();
        }

        [Fact]
        public void TheUsersThatTheRuleMatchesGetItsLicencePack()
        {
            string[] licensed = Run(0);

            Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" }, licensed);
            JObject alex = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(Tenant, "users.json")))[0];
            Assert.Equal("contoso:ENTERPRISEPACK", (string)alex["Licenses"][0]["AccountSkuId"]);
            Assert.Contains(alex["Licenses"][0]["ServiceStatus"], s => (string)s["ServicePlan"]["ServiceName"] == "TEAMS1" && (string)s["ProvisioningStatus"] == "Disabled");
            string csv = File.ReadAllText(Path.Combine(testTenant.Dir, "data", "LicenseChanges_contoso.csv"));
            Assert.Contains("Alex Wilber", csv);
            Assert.Contains("Megan Bowen", csv);
            Assert.DoesNotContain("Adele Vance", csv);
        }

        [Fact]
        public void UsersPastTheLicencesUserAccountLimitKeepTheirLicences()
        {
            Assert.Equal(new[] { "alexw@contoso.example" }, Run(1));
        }

        [Fact]
        public void AUserWhoseNameHoldsAQuoteIsReadAndLicensed()
        {
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[" + User("1", "alexw", "Alex \\\"AJ\\\" Wilber", "Sales") + ",{\"UserPrincipalName\":\"" + Admin + "\"}]");

            Assert.Equal(new[] { "alexw@contoso.example" }, Run(0));
        }

        [Fact]
        public void AUserWhoseNameHoldsAnHtmlEntityIsReadAndLicensed()
        {
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[" + User("1", "alexw", "Alex &quot;AJ&quot; Wilber", "Sales") + ",{\"UserPrincipalName\":\"" + Admin + "\"}]");

            Assert.Equal(new[] { "alexw@contoso.example" }, Run(0));
        }

        [Fact]
        public void ACreatedOnOrBeforeTodayRuleTakesTheUsersCreatedOnEarlierDays()
        {
            JArray users = JArray.Parse(File.ReadAllText(Path.Combine(Tenant, "users.json")));
            foreach (JObject user in users)
                user["WhenCreated"] = DateTime.UtcNow.AddDays(-10).ToString("s") + "Z";
            File.WriteAllText(Path.Combine(Tenant, "users.json"), users.ToString());

            string[] licensed = Run(0, new SearchAttributeMapping { property = "Created Date", condition = "is on or before", value = "today", guid = "rule1" });

            Assert.Subset(new HashSet<string>(licensed), new HashSet<string> { "alexw@contoso.example", "meganb@contoso.example", "adelev@contoso.example" });
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.MgrUserAccountLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.MgrUserAccountLimit);
            Assert.True(new Runner().IsDisposed);
        }
    }
}
