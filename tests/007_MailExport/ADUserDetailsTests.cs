using System;
using System.IO;
using System.Linq;
using System.Security;
using MailExport;
using MailSuite.Support;
using Xunit;

namespace Tests.MailExport
{
    // The export wizards list the tenant's mailboxes to choose from: ADUserDetails opens an Exchange
    // Online session through Common.OpenRunspace and runs Get-Mailbox.
    [Collection("ErrorLog")]
    public class ADUserDetailsTests : IDisposable
    {
        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));

        public ADUserDetailsTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "["
                + "{\"Identity\":\"Alex Wilber\",\"Alias\":\"alexw\",\"DisplayName\":\"Alex Wilber\",\"PrimarySmtpAddress\":\"alexw@contoso.example\",\"RecipientTypeDetails\":\"UserMailbox\"},"
                + "{\"Identity\":\"Megan Bowen\",\"Alias\":\"meganb\",\"DisplayName\":\"Megan Bowen\",\"PrimarySmtpAddress\":\"meganb@contoso.example\",\"RecipientTypeDetails\":\"UserMailbox\"}]");
            Valuestore.UseMFA = false;
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            Valuestore.Url = "https://outlook.office365.com/powershell-liveid/";
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Valuestore.UserName = null;
            Valuestore.Password = null;
            Valuestore.Url = null;
            Directory.Delete(tenant, true);
        }

        [Fact]
        public void OnlineRecipientsAreTheTenantsMailboxes()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            var users = new ADUserDetails().EnumerateOnlineRecipients(new SecureString(), Valuestore.UserName);
            Assert.Equal(new[] { "Alex Wilber|alexw@contoso.example", "Megan Bowen|meganb@contoso.example" },
                users.Select(u => u.Name + "|" + u.Email).OrderBy(s => s).ToArray());
        }

        [Fact]
        public void NoSessionGivesNoRecipients()
        {
            // The tenant can't be reached: the failure is logged and the list is empty.
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", Path.Combine(tenant, "missing"));
            Assert.Empty(new ADUserDetails().EnumerateOnlineRecipients(new SecureString(), Valuestore.UserName));
        }
    }
}
