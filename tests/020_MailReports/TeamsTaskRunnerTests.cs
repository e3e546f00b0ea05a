using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxneVio.Teams;
using MailSuite.Support;
using Xunit;
using Runner = TeamsTaskRunner.TeamsTaskRunner;

namespace Tests.MailReports
{
    // TeamsTaskRunner.exe is started with the task name; its load asks the licence evaluator first, which
    // refuses, so the run ends there. Behind the check, the run reads the task that the Teams scheduler
    // wrote (the report and the chosen teams), collects the report from Graph (the web endpoints stand-in
    // over a tenant folder) into the tenant's report database, and loads the report's table from there.
    // settings.xml, the tenant folder, the credential store and the licence globals are process-wide.
    [Collection("ErrorLog")]
    public class TeamsTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("teamsrunner");
        readonly SettingsXml settingsXml;
        readonly StaticState settings = new StaticState(typeof(Valuestore), typeof(global::SPOnlineReporter.SPProduct), typeof(Runner));

        public TeamsTaskRunnerTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "users.json"), "["
                + "{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\",\"ExternalDirectoryObjectId\":\"id-alexw\"},"
                + "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\",\"ExternalDirectoryObjectId\":\"id-meganb\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Name\":\"Sales\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"ExternalDirectoryObjectId\":\"team-sales\",\"RecipientTypeDetails\":\"GroupMailbox\","
                + "\"ResourceProvisioningOptions\":[\"Team\"],\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"]},"
                + "{\"Name\":\"Marketing\",\"DisplayName\":\"Marketing\",\"PrimarySmtpAddress\":\"marketing@contoso.example\",\"ExternalDirectoryObjectId\":\"team-mkt\",\"RecipientTypeDetails\":\"GroupMailbox\","
                + "\"ResourceProvisioningOptions\":[\"Team\"],\"Members\":[\"meganb@contoso.example\"]}]");
            new global::SPOnlineReporter.ProfileManager().AddProfile(Admin, "S3cret!");

            // The data folder that settings.xml names: the report database is the tenant's SQLite file.
            string data = Path.Combine(testTenant.Dir, "data");
            settingsXml = new SettingsXml(data, "6x", "1x");
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = Admin;
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            settings.Dispose();
            Valuestore.SelectedTeamsList.Clear();
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.TeamsRecordsLimit = 5;

            typeof(Runner).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.TeamsRecordsLimit);
        }

        [Fact]
        public void ATeamMembersTaskCollectsTheChosenTeamsMembersIntoTheReportDatabase()
        {
            using (WebEndpointsServer server = new WebEndpointsServer())
            {
                // The task as the Teams scheduler saves it: the members report over both teams.
                using (TeamsScheduler scheduler = new TeamsScheduler(false, null, ""))
                {
                    scheduler.Show();
                    scheduler.cboReports.SelectedItem = "List of Teams and its members";
                    foreach (TreeNode team in scheduler.tvTeams.Nodes)
                        team.Checked = true;
                    scheduler.scheduleSettUI.txtTaskName.Text = "Team members";
                    scheduler.SaveTask(Admin, "S3cret!");
                }

                // Behind the licence check, the load's steps: the task's files, then its run on a pool thread.
                Runner._TaskName = "Team members";
                using (Runner form = new Runner())
                {
                    IntPtr handle = form.Handle;
                    Valuestore.SelectedTeamsList.Clear();
                    typeof(Runner).GetMethod("GetInfoFromXml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { "", "" });
                    System.Threading.Tasks.Task run = new System.Threading.Tasks.Task(() => typeof(Runner).GetMethod("InitilizeTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
                    typeof(Runner).GetField("reportTask", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, run);
                    run.Start();
                    Workers.Pump(run);
                }
            }

            // Under Mono the run stops at DataTableExtensions.AsDataView (README), before the export; the
            // table that it exports is the report's grid over the collected rows of this run.
            object grid = Activator.CreateInstance(typeof(Runner).Assembly.GetType("MailReports.ReportGridLoader"), true);
            DataTable report = (DataTable)grid.GetType().GetMethod("LoadGrid").Invoke(grid, null);
            Assert.Equal(new[] { "Teams Name", "Address of Teams", "Number of Members", "Member Name", "Mail Id" }, report.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Marketing meganb@contoso.example 1", "Sales alexw@contoso.example 2", "Sales meganb@contoso.example 2" },
                report.Rows.Cast<DataRow>().Select(r => r["Teams Name"] + " " + r["Mail Id"] + " " + r["Number of Members"]).OrderBy(m => m));
        }
    }
}
