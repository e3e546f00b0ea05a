using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MailSuite.Support;
using O365Planning.Collection;
using Xunit;

namespace Tests.O365Planning
{
    // A migration-planning report is started through DelegateReportCollection, as the report windows
    // start it: it creates the report's table in the server's report store, then the category's
    // collector reads the on-premises Exchange server (stored profile, server settings file) and fills
    // it. The tenant folder, credential store, settings file and report folder are process-wide.
    [Collection("ErrorLog")]
    public class DelegateReportCollectionTests : IDisposable
    {
        const string DBName = "exch01contosoexample";
        readonly TestTenant testTenant = new TestTenant("delegate");
        readonly string savedDocuments = Product.DocumentPathFolder;
        readonly string savedAppData = Product.appDataFolderName;

        public DelegateReportCollectionTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), @"[
 { ""Name"": ""ann"", ""DisplayName"": ""Ann"", ""PrimarySmtpAddress"": ""ann@contoso.example"", ""RecipientTypeDetails"": ""UserMailbox"",
   ""Statistics"": { ""DisplayName"": ""Ann"", ""ItemCount"": 120, ""TotalItemSize"": 2097152, ""TotalDeletedItemSize"": 1024, ""LastLogonTime"": """ + DateTime.Now.AddDays(-2).ToString("s") + @""", ""MailboxType"": ""User"" } },
 { ""Name"": ""bob"", ""DisplayName"": ""Bob"", ""PrimarySmtpAddress"": ""bob@contoso.example"", ""RecipientTypeDetails"": ""UserMailbox"",
   ""Statistics"": { ""DisplayName"": ""Bob"", ""ItemCount"": 7, ""TotalItemSize"": 10240, ""TotalDeletedItemSize"": 0, ""LastLogonTime"": """ + DateTime.Now.AddDays(-200).ToString("s") + @""", ""MailboxType"": ""User"" } } ]");
            ProfileManagerBase.AddProfile("admin@contoso.example", "S3cret!");

            Product.appDataFolderName = Path.Combine(testTenant.Dir, "data");
            string settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            DataSet settings = new DataSet("Settings");
            DataTable servers = settings.Tables.Add(Product.DirectoryServerSettingsTableName);
            foreach (string column in new[] { "Exchange Server", "Exchange Server FQDN", "Exchange Username", "Exchange Version", "Directory Server", "Directory Username" })
                servers.Columns.Add(column);
            servers.Rows.Add("exch01", "exch01.contoso.example", "admin@contoso.example", "Exchange2016", "dc01", "admin@contoso.example");
            settings.WriteXml(settingsFile);
            Product.DocumentPathFolder = Path.Combine(testTenant.Dir, "documents");
        }

        public void Dispose()
        {
            Product.DocumentPathFolder = savedDocuments;
            Product.appDataFolderName = savedAppData;
            testTenant.Dispose();
        }

        static DataTable Report(string reportName, int days = 0)
        {
            new DelegateReportCollection { DBName = DBName, CategoryName = "Mailbox_Report", ReportName = reportName, ReportText = reportName,
                SelectedServerFQDN = "exch01.contoso.example", TotalNumberofDays = days }.CollectResultantData();
            DataTable stored = new DataTable();
            new DataBaseTables().GetResultedTable(DBName, "Select * from [" + reportName + "] order by [Display Name]", ref stored);
            return stored;
        }

        [Fact]
        public void MailboxSizesAreStoredInKilobytes()
        {
            DataTable sizes = Report("Mailbox_Size_Reports");

            Assert.Equal(new[] { "Ann", "Bob" }, sizes.Rows.Cast<DataRow>().Select(r => (string)r["Display Name"]).ToArray());
            Assert.Equal("120", sizes.Rows[0]["Item Count"]);
            Assert.Equal(2048.0, Convert.ToDouble(sizes.Rows[0]["Total Item Size (KB)"]));
            Assert.Equal(10.0, Convert.ToDouble(sizes.Rows[1]["Total Item Size (KB)"]));
        }

        [Fact]
        public void DormantMailboxesAreThoseNotUsedInTheDaysGiven()
        {
            DataTable dormant = Report("Inactive_or_Dormant_Mailboxes", 30);

            Assert.Equal("Bob", dormant.Rows.Cast<DataRow>().Single()["Display Name"]);
        }

        [Fact]
        public void PolicyPermissionsAreReadWithTheDirectoryAccount()
        {
            // The domain controller's own account, not the Exchange one, may open its session.
            File.WriteAllText(Path.Combine(testTenant.Tenant, "tenant.json"), "{\"Admins\":[\"dcadmin@contoso.example\"]}");
            File.WriteAllText(Path.Combine(testTenant.Tenant, "gpos.json"), @"[
 { ""DisplayName"": ""Default Domain Policy"", ""Name"": ""Default Domain Policy"", ""Permissions"": [
   { ""Trustee"": ""Helpdesk"", ""TrusteeType"": ""Group"", ""Permission"": ""GpoEdit"", ""Inherited"": false },
   { ""Trustee"": ""Authenticated Users"", ""TrusteeType"": ""Group"", ""Permission"": ""GpoApply"", ""Inherited"": false } ] } ]");
            ProfileManagerBase.AddProfile("dcadmin@contoso.example", "Dc!Pass1");
            string settingsFile = MailSuite.Support.Common.ApplicationPath("MigrationPlanningServerSettings.XML").Replace('\\', '/');
            DataSet settings = new DataSet();
            settings.ReadXml(settingsFile);
            settings.Tables[Product.DirectoryServerSettingsTableName].Rows[0]["Directory Username"] = "dcadmin@contoso.example";
            settings.WriteXml(settingsFile);

            new DelegateReportCollection { DBName = DBName, CategoryName = "Group_Policy", ReportName = "GrouppolicyPermission", ReportText = "GrouppolicyPermission",
                SelectedServerFQDN = "exch01.contoso.example" }.CollectResultantData(new List<string> { "Default Domain Policy" },
                new Dictionary<string, string> { { "Helpdesk", "Group" }, { "Authenticated Users", "Group" } });
            DataTable stored = new DataTable();
            new DataBaseTables().GetResultedTable(DBName, "Select * from [GrouppolicyPermission] order by [Name]", ref stored);

            Assert.Equal(new[] { "Authenticated Users:Apply", "Helpdesk:Edit" }, stored.Rows.Cast<DataRow>().Select(r => r["Name"] + ":" + r["Permission"]).ToArray());
        }
    }
}
