using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MailExport;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.MailExport
{
    // The export wizards' recipient picker lists the tenant's mailboxes: at its start it reads the
    // recipients cached in the tenant's report database (the store its database settings choose, SQLite
    // here), and where there are none it asks Exchange Online (Get-Mailbox) and caches what it found.
    [Collection("ErrorLog")]
    public class RecipientPickerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly string dir = Path.Combine(Path.GetTempPath(), "picker-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public RecipientPickerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "tenant"));
            Mailboxes("Alex Wilber|alexw", "Megan Bowen|meganb");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", Path.Combine(dir, "tenant"));
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
            Directory.CreateDirectory(Path.Combine(dir, "data", "DB"));
            SettingsXml.ChooseSQLite(Path.Combine(dir, "data"));
            RecipientPicker.TenantName = "contoso";
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            RecipientPicker.TenantName = string.Empty;
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        void Mailboxes(params string[] mailboxes)
        {
            File.WriteAllText(Path.Combine(dir, "tenant", "mailboxes.json"), "[" + string.Join(",", mailboxes.Select(m => m.Split('|')).Select(m =>
                "{\"Identity\":\"" + m[0] + "\",\"Alias\":\"" + m[1] + "\",\"DisplayName\":\"" + m[0] + "\",\"PrimarySmtpAddress\":\"" + m[1]
                + "@contoso.example\",\"DistinguishedName\":\"CN=" + m[1] + "\",\"RecipientTypeDetails\":\"UserMailbox\"}")) + "]");
        }

        // The picker's start as its load runs it (on its worker), then the names it lists.
        static string[] Listed()
        {
            using (RecipientPicker picker = new RecipientPicker(false, Admin, "secret", true))
            {
                IntPtr handle = picker.Handle;
                typeof(RecipientPicker).GetMethod("generatedata", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(picker, new object[] { null, null });
                ListView list = (ListView)typeof(RecipientPicker).GetField("lvAdUsers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(picker);
                return list.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).OrderBy(s => s).ToArray();
            }
        }

        [Fact]
        public void TheTenantsMailboxesAreListedAndThenReadFromTheCache()
        {
            Assert.Equal(new[] { "Alex Wilber|alexw@contoso.example", "Megan Bowen|meganb@contoso.example" }, Listed());

            // A mailbox added since: the picker lists what it cached.
            Mailboxes("Alex Wilber|alexw", "Megan Bowen|meganb", "Lee Gu|leeg");
            Assert.Equal(2, Listed().Length);
        }
    }
}
