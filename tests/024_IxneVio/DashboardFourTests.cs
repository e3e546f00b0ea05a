using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using IxneVio;
using MailSuite.Support;
using Xunit;

namespace Tests.IxneVio
{
    // The collections of the fourth dashboard (ChartingReportFour, as MainUI opens it for the group,
    // OneDrive and external sharing reports; the dashboard itself is WPF): each reads the tenant folder
    // and writes a new session of its report table in the report database (SQLite, as ServerSettings.xml
    // chooses), which the dashboard's grid reads back.
    [Collection("ErrorLog")]
    public class DashboardFourTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("dashfour");
        // The report database's folder, as the dashboard (1x) and the SharePoint reporter's settings (6x) read it.
        readonly SettingsXml settingsXml;
        readonly object connection;
        readonly short dbType;

        public DashboardFourTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\",\"Department\":\"Sales\"},{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "[{\"Name\":\"Sales\",\"DisplayName\":\"Sales\",\"PrimarySmtpAddress\":\"sales@contoso.example\",\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"WhenCreated\":\"2024-03-01T10:00:00\",\"Members\":[\"alexw@contoso.example\",\"meganb@contoso.example\"],\"Owners\":[\"alexw@contoso.example\"]},"
                + "{\"Name\":\"Team\",\"DisplayName\":\"Team\",\"PrimarySmtpAddress\":\"team@contoso.example\",\"RecipientTypeDetails\":\"GroupMailbox\",\"WhenCreated\":\"2024-04-01T10:00:00\",\"Members\":[\"meganb@contoso.example\"],\"Owners\":[\"meganb@contoso.example\"]}]");
            File.WriteAllText(Path.Combine(tenant, "roles.json"), "[{\"ObjectId\":\"r1\",\"Name\":\"Company Administrator\",\"Members\":[\"alexw@contoso.example\"]}]");
            File.WriteAllText(Path.Combine(tenant, "sites.json"), "["
                + "{\"Url\":\"https://contoso-my.sharepoint.com/personal/alexw\",\"Title\":\"Alex Wilber\",\"Owner\":\"alexw@contoso.example\",\"Template\":\"SPSPERS#10\",\"StorageUsageCurrent\":256,\"StorageQuota\":1024,\"LastItemModifiedDate\":\"2024-01-05T00:00:00\",\"Created\":\"2023-01-01T00:00:00\",\"SharingCapability\":\"ExternalUserSharingOnly\",\"Lists\":[{\"Title\":\"Documents\",\"BaseTemplate\":101,\"Items\":[{\"Id\":1},{\"Id\":2}]}]},"
                + "{\"Url\":\"https://contoso-my.sharepoint.com/personal/meganb\",\"Title\":\"Megan Bowen\",\"Owner\":\"meganb@contoso.example\",\"Template\":\"SPSPERS#10\",\"StorageUsageCurrent\":512,\"StorageQuota\":1024,\"LastItemModifiedDate\":\"" + DateTime.Today.AddDays(-2).ToString("s") + "\",\"Created\":\"2023-02-01T00:00:00\",\"Lists\":[]},"
                + "{\"Url\":\"https://contoso.sharepoint.com/sites/sales\",\"Title\":\"Sales\",\"Owner\":\"meganb@contoso.example\",\"Template\":\"STS#0\",\"SharingCapability\":\"ExternalUserAndGuestSharing\"},"
                + "{\"Url\":\"https://contoso.sharepoint.com/sites/hr\",\"Title\":\"HR\",\"Owner\":\"alexw@contoso.example\",\"Template\":\"STS#0\"}]");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"), "6x", "1x");
            Directory.CreateDirectory(Path.Combine(testTenant.Dir, "data", "DB"));
            SettingsXml.ChooseSQLite(Path.Combine(testTenant.Dir, "data"));
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            Valuestore.TenantName = "contoso";
            Valuestore.PersonalURL = "https://contoso-admin.sharepoint.com";
            Valuestore.UseMFA = false;
            Valuestore.TenantId = "contoso-tenant-id";
            connection = DashboardCollector.OpenReportDatabase(out dbType);
        }

        public void Dispose()
        {
            ((IDisposable)connection).Dispose();
            Valuestore.UserName = Valuestore.Password = Valuestore.TenantName = Valuestore.PersonalURL = null;
            Valuestore.TenantId = string.Empty;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        string[] Rows(string query)
        {
            return DashboardCollector.Read(connection, query).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void TheGroupsAreCollectedWithTheirTypeAndMemberCountAsANewSession()
        {
            Assert.Equal(1, DashboardCollector.CollectGroups(connection, dbType, DateTime.Now));
            Assert.Equal(2, DashboardCollector.CollectGroups(connection, dbType, DateTime.Now));
            Assert.Equal(new[] { "Sales|sales@contoso.example|distributiongroups|2", "Team|team@contoso.example|office365groups|1" },
                Rows("select [Display Name], [Mail Address], [Group Type], [Member Count] from [GetDistributionGroup_tbl_3] where [Session Index] = 2 order by [Display Name]"));
        }

        [Fact]
        public void OnlyTheGroupsThatAUserWithoutAnAdminRoleOwnsAreCollected()
        {
            using (new WebEndpointsServer())
            {
                int session = DashboardCollector.CollectGroupsManagedByNonAdmins(connection, dbType, DateTime.Now);
                Assert.Equal(new[] { "Team|Office 365 Group|meganb@contoso.example" },
                    Rows("select [Display Name], [Group Type], [Managed By] from [GrpMgdByNonAdminUser_tbl_1] where [Session Index] = " + session));
            }
        }

        [Fact]
        public void TheOneDriveStorageOfThePickedUsersIsCollected()
        {
            Dictionary<string, string[]> picked = new Dictionary<string, string[]> { { "meganb@contoso.example", new[] { "Megan Bowen" } } };
            int session = DashboardCollector.CollectOneDriveStorage(connection, dbType, Valuestore.UserName, Valuestore.Password, DateTime.Now, picked).Result;
            Assert.Equal(new[] { "Megan Bowen|meganb@contoso.example|512|50" },
                Rows("select [User Name], [Mail Address], [Used(MB)], [Usage %] from [GetOneDriveStorage_tbl_1] where [Session Index] = " + session));
        }

        [Fact]
        public void EveryOneDriveIsCollectedWithItsItemsAndLastChange()
        {
            int session = DashboardCollector.CollectInactiveOneDriveUsers(connection, dbType, Valuestore.UserName, Valuestore.Password, DateTime.Now).Result;
            DataTable rows = DashboardCollector.Read(connection, "select * from [GetInActiveOneDriveUsers_tbl_1] where [Session Index] = " + session + " order by [User Name]");
            Assert.Equal(new[] { "Alex Wilber|2", "Megan Bowen|0" }, rows.Rows.Cast<DataRow>().Select(r => r["User Name"] + "|" + r["Number Of Items"]));
            // The dashboard's day filter keeps the OneDrives not changed within the days chosen.
            Assert.Equal(new[] { "Alex Wilber" }, rows.Rows.Cast<DataRow>().Where(r => r.Field<DateTime>("Last Accessed Date") <= DateTime.Today.AddDays(-15)).Select(r => r["User Name"]));
        }

        [Fact]
        public void TheFifthDashboardsInactiveOneDrivesCarryTheirUsersProfile()
        {
            int session = DashboardCollector.CollectInactiveOneDriveProfiles(connection, dbType, Valuestore.UserName, Valuestore.Password, DateTime.Now).Result;
            Assert.Equal(new[] { "alexw@contoso.example|2|Sales", "meganb@contoso.example|0|" },
                Rows("select [User Name], [Number Of Items], [Department] from [GetInActiveOneDriveUsers_tbl] where [MSession IndexID] = " + session + " order by [User Name]"));
        }

        [Fact]
        public void EverySiteCollectionIsListedWithItsExternalSharing()
        {
            ExternalShareTable sites = new ExternalShareTable();
            sites.AddSites(DashboardCollector.AdminContext(Valuestore.UserName, Valuestore.Password).Result);
            // The site collections, as the admin site lists them (OneDrives aside).
            Assert.Equal(new[]
            {
                "https://contoso.sharepoint.com/sites/hr|External sharing is disabled|alexw@contoso.example",
                "https://contoso.sharepoint.com/sites/sales|External sharing for authenticated and guest users|meganb@contoso.example",
            }, sites.Rows.Cast<DataRow>().Select(r => r["URL"] + "|" + r["SharingStatus"] + "|" + r["Owner"]).OrderBy(s => s));
        }
    }
}
