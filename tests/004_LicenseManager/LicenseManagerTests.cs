using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LicenseManager;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Xunit;

using static Tests.Private;
namespace Tests.Licenses
{
    // The licence manager wizard (frmLicenses): the users picked on its first page get the licences
    // checked on the next one (added, removed or replacing theirs); the worker makes each change
    // through the Azure AD Graph client (here the stand-in over a small tenant folder), then records
    // it in the report database's audit table and a CSV file in the data folder. Behind the licence
    // check (the form's Load): the wizard's steps are called as its buttons call them; the
    // subscriptions and users it lists come over Graph REST from the web endpoints stand-in.
    // Process-wide state: the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class LicenseManagerTests : IDisposable
    {
        const string E3 = "6fd2c87f-b296-42f0-b197-1e91e994b900", Exchange = "efb87545-963c-4e0d-99df-69c6916d9eb0", SharePoint = "5dbe027f-2339-4123-9542-606e4d348a72";
        const string Ems = "efccb6f7-5641-4e0e-bd10-b4976e1bf68e", Intune = "c1ec4a95-1f05-45b3-a911-aa3fa01094f5";

        readonly TestTenant testTenant = new TestTenant("licmgr");
        readonly string tenant, data;
        readonly SettingsXml settingsXml;
        readonly WebEndpointsServer server;

        public LicenseManagerTests()
        {
            tenant = testTenant.Tenant;
            data = Path.Combine(testTenant.Dir, "data");
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), @"{ ""Name"": ""contoso"", ""AccountSkus"": [
 { ""AccountSkuId"": ""contoso:ENTERPRISEPACK"", ""SkuPartNumber"": ""ENTERPRISEPACK"", ""SkuId"": """ + E3 + @""", ""ActiveUnits"": 5, ""ServiceStatus"": [
   { ""ServicePlan"": { ""ServiceName"": ""EXCHANGE_S_ENTERPRISE"", ""ServicePlanId"": """ + Exchange + @""" } },
   { ""ServicePlan"": { ""ServiceName"": ""SHAREPOINTENTERPRISE"", ""ServicePlanId"": """ + SharePoint + @""" } } ] },
 { ""AccountSkuId"": ""contoso:EMS"", ""SkuPartNumber"": ""EMS"", ""SkuId"": """ + Ems + @""", ""ActiveUnits"": 5, ""ServiceStatus"": [
   { ""ServicePlan"": { ""ServiceName"": ""INTUNE_A"", ""ServicePlanId"": """ + Intune + @""" } } ] } ] }");
            string e3 = @"[{ ""AccountSkuId"": ""contoso:ENTERPRISEPACK"", ""ServiceStatus"": [
   { ""ServicePlan"": { ""ServiceName"": ""EXCHANGE_S_ENTERPRISE"" }, ""ProvisioningStatus"": ""Success"" },
   { ""ServicePlan"": { ""ServiceName"": ""SHAREPOINTENTERPRISE"" }, ""ProvisioningStatus"": ""Success"" } ] }]";
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + User("alexw", "Alex Wilber", "11111111-1111-1111-1111-111111111111", e3) + ","
                + User("diegos", "Diego Siciliani", "22222222-2222-2222-2222-222222222222", e3) + ","
                + User("meganb", "Megan Bowen", "33333333-3333-3333-3333-333333333333", "[]") + "]");

            // The data folder (settings.xml) and its report database choice (SQLite).
            settingsXml = new SettingsXml(data);
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.MgrUserAccountLimit = 0;
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            Valuestore.MgrUserAccountLimit = 0;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        static string User(string alias, string name, string id, string licenses)
        {
            return "{\"ExternalDirectoryObjectId\":\"" + id + "\",\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DisplayName\":\"" + name + "\","
                + "\"UsageLocation\":" + (licenses == "[]" ? "null" : "\"US\"") + ",\"Licenses\":" + licenses + "}";
        }

        static JObject StoredUser(string tenant, string alias)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(tenant, "users.json"))).Cast<JObject>().Single(u => (string)u["UserPrincipalName"] == alias + "@contoso.example");
        }

        static string Status(JObject user, string sku, string plan)
        {
            JToken license = user["Licenses"].FirstOrDefault(l => (string)l["AccountSkuId"] == "contoso:" + sku);
            return license == null ? null : (string)license["ServiceStatus"].Single(s => (string)s["ServicePlan"]["ServiceName"] == plan)["ProvisioningStatus"];
        }

        // The users page as it loads (the subscriptions and users read over Graph, then listed),
        // every user added to the picked ones, then Next: the licence page lists each subscription
        // with its plans.
        static frmLicenses Wizard()
        {
            var form = new frmLicenses();
            form.GetLicenseInfoOrganization();
            form.GetLicenseInfoUsers();
            Call(form, "LoadAvailableUsers", Static("organizations"), Static("allUsers"));
            Call(form, "OnAddAllClick", null, EventArgs.Empty);
            Call(form, "OnNextClick", null, EventArgs.Empty);
            return form;
        }

        static object Static(string name)
        {
            return typeof(frmLicenses).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static void Check(frmLicenses form, string sku, params string[] plans)
        {
            TreeNode node = Field<TreeView>(form, "LicenseTree").Nodes.Cast<TreeNode>().Single(n => n.Text == sku);
            foreach (TreeNode plan in node.Nodes)
                plan.Checked = plans.Contains(plan.Text);
        }

        // The confirmed Finish: the changes are gathered and the worker runs them.
        static void Finish(frmLicenses form)
        {
            Workers.RunToCompletion(Field<BackgroundWorker>(form, "ApplyWorker"), () => Call(form, "PerformActions"));
        }

        List<string[]> AuditRows()
        {
            var rows = new List<string[]>();
            using (var connection = new SQLiteConnection("Data Source=" + data + @"\DB\contoso.sqlite"))
            {
                connection.Open();
                using (var reader = new SQLiteCommand("SELECT [User Name], [License Plan], [Service Name], [Action] FROM LicenseManagerAudit_1 ORDER BY 1, 2, 3", connection).ExecuteReader())
                    while (reader.Read())
                        rows.Add(new[] { reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? "" : reader.GetString(2), reader.GetString(3) });
            }
            return rows;
        }

        [Fact]
        public void CheckedLicencesAreAddedToThePickedUsersAndAudited()
        {
            frmLicenses form = Wizard();
            try
            {
                Assert.Equal(new[] { "ENTERPRISEPACK", "EMS" }, Field<TreeView>(form, "LicenseTree").Nodes.Cast<TreeNode>().Select(n => n.Text));
                Check(form, "ENTERPRISEPACK", "EXCHANGE_S_ENTERPRISE");
                Check(form, "EMS", "INTUNE_A");
                Field<CheckBox>(form, "selectAllCheck").Checked = true;
                Field<ComboBox>(form, "LocationBox").Text = "Germany";
                Finish(form);
            }
            finally { form.Dispose(); }

            // Megan gets both subscriptions, SharePoint (unchecked) turned off; Alex and Diego keep
            // the plans they had and get the new subscription.
            JObject megan = StoredUser(tenant, "meganb"), alex = StoredUser(tenant, "alexw");
            Assert.Equal("Success", Status(megan, "ENTERPRISEPACK", "EXCHANGE_S_ENTERPRISE"));
            Assert.Equal("Disabled", Status(megan, "ENTERPRISEPACK", "SHAREPOINTENTERPRISE"));
            Assert.Equal("Success", Status(megan, "EMS", "INTUNE_A"));
            Assert.Equal("Success", Status(alex, "ENTERPRISEPACK", "SHAREPOINTENTERPRISE"));
            Assert.Equal("Success", Status(alex, "EMS", "INTUNE_A"));
            Assert.Equal("Success", Status(StoredUser(tenant, "diegos"), "EMS", "INTUNE_A"));
            // Only a user without a usage location gets the one chosen.
            Assert.Equal("DE", (string)megan["UsageLocation"]);
            Assert.Equal("US", (string)alex["UsageLocation"]);

            Assert.Equal(new[] { "Alex Wilber|EMS|INTUNE_A|add", "Alex Wilber|ENTERPRISEPACK|EXCHANGE_S_ENTERPRISE|add", "Diego Siciliani|EMS|INTUNE_A|add",
                "Diego Siciliani|ENTERPRISEPACK|EXCHANGE_S_ENTERPRISE|add", "Megan Bowen|EMS|INTUNE_A|add", "Megan Bowen|ENTERPRISEPACK|EXCHANGE_S_ENTERPRISE|add" },
                AuditRows().Select(r => string.Join("|", r)));
            string csv = File.ReadAllText(Path.Combine(data, "LicenseChanges_contoso.csv"));
            Assert.Contains("meganb@contoso.example", csv);
            Assert.Contains("INTUNE_A", csv);
        }

        // The window as MainUI opens it (ShowDialog) on the forms thread, with the forms context in place
        // (as a forms program's loop has it; xunit's own stands there otherwise): its load lists the
        // tenant's groups (the Graph client's pages waited on with .Result on the forms thread) while the
        // check refuses; behind it, the two users of the group picked get a subscription.
        [Fact]
        public void TheWindowListsTheGroupsAndLicensesAGroupsUsersOnTheFormsThread()
        {
            File.WriteAllText(Path.Combine(tenant, "groups.json"), @"[{ ""ExternalDirectoryObjectId"": ""g1"", ""DisplayName"": ""Sales"", ""Members"": [""alexw@contoso.example"", ""meganb@contoso.example""] },
 { ""ExternalDirectoryObjectId"": ""g2"", ""DisplayName"": ""Legal"" }]");
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            using (new StaticState(typeof(Valuestore), typeof(global::SPOnlineReporter.SPProduct)))
            using (var form = new frmLicenses())
            {
                try
                {
                    // Mono raises Load before it makes this thread the handle's owner (Windows does so
                    // first): the handle is made first, so that the load's workers see it as this thread's.
                    Assert.NotEqual(IntPtr.Zero, form.Handle);
                    // Should the load deadlock, its wait is interrupted after a minute: no group is listed.
                    Thread forms = Thread.CurrentThread;
                    using (new System.Threading.Timer(_ => forms.Interrupt(), null, 60000, Timeout.Infinite))
                        form.ShowDialog();
                    ComboBox box = Field<ComboBox>(form, "domainComboBox");
                    Assert.Equal(new[] { "Sales", "Legal" }, box.Items.Cast<KeyValuePair<string, string>>().Select(g => g.Value.Trim()).SkipWhile(g => g != "Groups").Skip(1));
                    // Behind the check, the window as it would stay open (its handle made again).
                    Assert.NotEqual(IntPtr.Zero, form.Handle);
                    box.SelectedValue = "g1";
                    Call(form, "OnAddAllClick", null, EventArgs.Empty);
                    Call(form, "OnNextClick", null, EventArgs.Empty);
                    Check(form, "EMS", "INTUNE_A");
                    bool completed = false;
                    Field<BackgroundWorker>(form, "ApplyWorker").RunWorkerCompleted += (s, e) => completed = true;
                    Call(form, "PerformActions");
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    while (!completed && clock.Elapsed.TotalSeconds < 60) Application.DoEvents();
                    Assert.True(completed);
                }
                finally { SynchronizationContext.SetSynchronizationContext(context); }
            }

            Assert.Equal("Success", Status(StoredUser(tenant, "alexw"), "EMS", "INTUNE_A"));
            Assert.Equal("Success", Status(StoredUser(tenant, "meganb"), "EMS", "INTUNE_A"));
            Assert.Null(Status(StoredUser(tenant, "diegos"), "EMS", "INTUNE_A"));
        }

        [Fact]
        public void AUserWhoseNameHoldsAQuoteIsListedWithTheOthers()
        {
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + User("alexw", "Alex \\\"AJ\\\" Wilber", "11111111-1111-1111-1111-111111111111", "[]") + ","
                + User("meganb", "Megan Bowen", "33333333-3333-3333-3333-333333333333", "[]") + "]");
            using (var form = new frmLicenses())
            {
                form.GetLicenseInfoOrganization();
                form.GetLicenseInfoUsers();
            }

            Assert.Equal(new[] { "Alex \"AJ\" Wilber", "Megan Bowen" }, ((List<frmLicenses.UsersInformation>)Static("allUsers")).Select(u => (string)u.DisplayName).OrderBy(n => n));
        }

        [Fact]
        public void AUserWhoseNameHoldsAnHtmlEntityIsListedWithTheOthers()
        {
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + User("alexw", "Alex &quot;AJ&quot; Wilber", "11111111-1111-1111-1111-111111111111", "[]") + ","
                + User("meganb", "Megan Bowen", "33333333-3333-3333-3333-333333333333", "[]") + "]");
            using (var form = new frmLicenses())
                form.GetLicenseInfoUsers();

            Assert.Equal(new[] { "Alex &quot;AJ&quot; Wilber", "Megan Bowen" }, ((List<frmLicenses.UsersInformation>)Static("allUsers")).Select(u => (string)u.DisplayName).OrderBy(n => n));
        }

        [Fact]
        public void RemovingASubscriptionStopsAtTheLicencesUserAccountLimit()
        {
            // The licence allows changing one user account: of the users picked (Alex, Diego, Megan)
            // only the first loses the subscription.
            Valuestore.MgrUserAccountLimit = 1;
            frmLicenses form = Wizard();
            try
            {
                Field<RadioButton>(form, "AddRadio").Checked = false;
                Field<RadioButton>(form, "RemoveRadio").Checked = true;
                Check(form, "ENTERPRISEPACK", "EXCHANGE_S_ENTERPRISE", "SHAREPOINTENTERPRISE");
                Finish(form);
            }
            finally { form.Dispose(); }

            Assert.Empty(StoredUser(tenant, "alexw")["Licenses"]);
            Assert.False((bool)StoredUser(tenant, "alexw")["IsLicensed"]);
            Assert.Equal("Success", Status(StoredUser(tenant, "diegos"), "ENTERPRISEPACK", "EXCHANGE_S_ENTERPRISE"));
        }
    }
}
