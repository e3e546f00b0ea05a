using System;
using System.Data;
using System.IO;
using MailSuite.Support;
using O365Planning.Collection;
using Xunit;

namespace Tests.O365Planning
{
    // A migration-planning collector reads the on-premises Exchange server named in the server
    // settings file, signs in with the stored profile of its user and writes the report rows into
    // the server's SQLite report store. The tenant folder, credential store, settings file and
    // report folder are process-wide.
    [Collection("ErrorLog")]
    public class ExchangeSettingsTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("planning");
        readonly string savedDocuments = Product.DocumentPathFolder;
        readonly string savedAppData = Product.appDataFolderName;

        public ExchangeSettingsTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), @"[
 { ""Name"": ""ann"", ""DisplayName"": ""Ann"", ""PrimarySmtpAddress"": ""ann@contoso.example"",
   ""JunkEmailConfiguration"": { ""Enabled"": true, ""BlockedSendersAndDomains"": ""spam.example"", ""ContactsTrusted"": false,
     ""TrustedListsOnly"": true, ""TrustedSendersAndDomains"": ""fabrikam.example"", ""TrustedRecipientsAndDomains"": """" } },
 { ""Name"": ""bob"", ""DisplayName"": ""Bob"", ""PrimarySmtpAddress"": ""bob@contoso.example"",
   ""JunkEmailConfiguration"": { ""Enabled"": false, ""BlockedSendersAndDomains"": """", ""ContactsTrusted"": true,
     ""TrustedListsOnly"": false, ""TrustedSendersAndDomains"": """", ""TrustedRecipientsAndDomains"": ""contoso.example"" } } ]");
            ProfileManagerBase.AddProfile("admin@contoso.example", "S3cret!");

            // Under Mono the common documents folder is empty: the settings folder is rooted in the
            // test's folder (an absolute path, as on Windows).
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

        [Fact]
        public void SpamReportStoresEachMailboxsJunkMailSettings()
        {
            string dbName = "exch01contosoexample";
            DataBaseTables db = new DataBaseTables();
            Assert.True(db.CreateDB(dbName));
            // The table as the report's setup creates it in the application database.
            Assert.True(db.ExecuteQuery(dbName, "Create Table [Spam] ([Name] nvarchar Collate NOCASE,[JunkEmailconfigurationEnabled] nvarchar Collate NOCASE,[BlockedSendersAndDomains] nvarchar Collate NOCASE,[ContactsTrusted] nvarchar Collate NOCASE,[TrustedListsOnly] nvarchar Collate NOCASE,[TrustedSendersAndDomains] nvarchar Collate NOCASE,[TrustedRecipientsAndDomains] nvarchar Collate NOCASE )"));

            Exchange_Settings collector = new Exchange_Settings();
            collector.DBName = dbName;
            collector.CategoryName = "Exchange_Settings";
            collector.ReportName = "Spam";
            collector.SelectedServerFQDN = "exch01.contoso.example";
            collector.CollectData();

            DataTable stored = new DataTable();
            db.GetResultedTable(dbName, "Select * from [Spam] order by [Name]", ref stored);
            Assert.Equal(2, stored.Rows.Count);
            Assert.Equal(new object[] { "ann", "yes", "spam.example", "No", "Yes", "fabrikam.example", "" }, stored.Rows[0].ItemArray);
            Assert.Equal(new object[] { "bob", "No", "", "Yes", "No", "", "contoso.example" }, stored.Rows[1].ItemArray);
        }
    }
}
