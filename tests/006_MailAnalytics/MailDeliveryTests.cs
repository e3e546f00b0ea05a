using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using Mail_Analytics.Mail_Delivery;
using MailSuite.Support;
using Xunit;

namespace Tests.MailAnalytics
{
    // Mail delivery status: the status window's worker (ProcessDeliveryDetails, after the report
    // window's licence check) looks for a sent mail in every recipient's mailbox through the EWS
    // stand-in and writes one row a recipient to the report database that the data folder's
    // ServerSettings.xml names (SQLite). The data folder, the credential store and the tenant folder
    // are process-wide.
    [Collection("ErrorLog")]
    public class MailDeliveryTests : IDisposable
    {
        readonly TestTenant testTenant = new TestTenant("delivery");
        readonly string tenant, data;
        readonly SettingsXml settingsXml;
        readonly string user = Valuestore.UserName, tenantName = Valuestore.TenantName;

        public MailDeliveryTests()
        {
            tenant = testTenant.Tenant;
            data = Path.Combine(testTenant.Dir, "data");
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + string.Join(",", new[] { "a", "b", "c", "d" }.Select(m =>
                "{\"Name\":\"" + m + "\",\"DisplayName\":\"User " + m + "\",\"PrimarySmtpAddress\":\"" + m + "@contoso.com\",\"RecipientTypeDetails\":\"UserMailbox\"}")) + "]");
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "d@contoso.com", "Inbox"));
            settingsXml = new SettingsXml(data, "1x", "6x");
            Directory.CreateDirectory(Path.Combine(data, "DB"));
            SettingsXml.ChooseSQLite(data);
            Valuestore.TenantName = "contoso";
            Valuestore.UserName = "admin@contoso.com";
            Valuestore.UseMFA = false;
            Assert.True(new global::SPOnlineReporter.ProfileManager().AddProfile("admin@contoso.com", "S3cret!"));
        }

        public void Dispose()
        {
            Valuestore.UserName = user;
            Valuestore.TenantName = tenantName;
            MailDeliveryStatus.IsCanceled = false;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        void Mail(string mailbox, string folder, string headers)
        {
            string path = Path.Combine(tenant, "mail", mailbox, folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "offer.eml"), "From: User a <a@contoso.com>\r\nTo: b@contoso.com, c@contoso.com\r\nCc: d@contoso.com\r\n"
                + "Subject: Offer\r\nMessage-ID: <offer@contoso.com>\r\nDate: Tue, 1 Dec 2026 09:00:00 +0000\r\n" + headers + "\r\nbody\r\n");
        }

        [Fact]
        public void EachRecipientIsReportedAsReadUnreadDeletedOrNotReceived()
        {
            Mail("a@contoso.com", "Sent Items", "");
            Mail("b@contoso.com", "Inbox", "X-Is-Read: true\r\n");
            Mail("c@contoso.com", "Deleted Items", "X-Is-Read: false\r\n");

            new ProcessDeliveryDetails().InitiateDataCollection("on", "12/01/2026", "a@contoso.com", "mail/a@contoso.com/Sent Items/offer.eml", "").Wait();

            var rows = new DataTable();
            using (var lite = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "contoso.sqlite")))
            using (var adapter = new SQLiteDataAdapter("SELECT [Recipient Address], [Is Received], [Is Read], [Is Deleted], [Subject] FROM MailRecipientStatus ORDER BY [Recipient Address]", lite))
                adapter.Fill(rows);
            Assert.Equal(new[] { "b@contoso.com", "c@contoso.com", "d@contoso.com" }, rows.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(new object[] { "Yes", "Yes", "No", "Offer" }, rows.Rows[0].ItemArray.Skip(1));
            Assert.Equal(new object[] { "Yes", "No", "Yes", "Offer" }, rows.Rows[1].ItemArray.Skip(1));
            Assert.Equal("Mail deleted permanently or not received", rows.Rows[2][1]);
        }

        [Fact]
        public void AStatusWindowOpenedAfterACancelledOneCollectsTheRecipients()
        {
            Mail("a@contoso.com", "Sent Items", "");
            Mail("b@contoso.com", "Inbox", "X-Is-Read: true\r\n");
            string item = "mail/a@contoso.com/Sent Items/offer.eml";
            using (var cancelled = new MailDeliveryStatus("on", "12/01/2026", "a@contoso.com", item, ""))
                typeof(MailDeliveryStatus).GetMethod("btn_Close_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cancelled, new object[] { null, EventArgs.Empty });

            using (var status = new MailDeliveryStatus("on", "12/01/2026", "a@contoso.com", item, ""))
                status.ShowDialog();

            var rows = new DataTable();
            using (var lite = new SQLiteConnection("Data Source=" + Path.Combine(data, "DB", "contoso.sqlite")))
            using (var adapter = new SQLiteDataAdapter("SELECT [Recipient Address] FROM MailRecipientStatus ORDER BY [Recipient Address]", lite))
                adapter.Fill(rows);
            Assert.Equal(new[] { "b@contoso.com", "d@contoso.com" }, rows.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }
    }
}
