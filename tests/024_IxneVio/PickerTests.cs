using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using IxneVio;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.IxneVio
{
    // The pickers and the folder permission view are WPF windows (they can't run under Mono); what they
    // rest on is not: the Exchange Online session that Common.OpenRunspace opens (Get-Mailbox for the
    // mailboxes, the folder permission cmdlets), the Graph client of Common.GetActiveDirectoryClientAsApplication
    // (the groups, page by page) and the viewer's export (ExportExchg). The tenant folder and settings.xml
    // are process-wide.
    [Collection("ErrorLog")]
    public class PickerTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        readonly string dir = Path.Combine(Path.GetTempPath(), "pickers-" + Guid.NewGuid().ToString("N"));
        readonly string tenant;
        readonly SettingsXml settingsXml;

        public PickerTests()
        {
            tenant = Path.Combine(dir, "tenant");
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "ann@contoso.example", "Calendar"));
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "bob@contoso.example"));
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), @"[
 {""Identity"":""Ann Lee"",""DisplayName"":""Ann Lee"",""Alias"":""ann"",""PrimarySmtpAddress"":""ann@contoso.example"",""RecipientTypeDetails"":""UserMailbox""},
 {""Identity"":""Bob Ray"",""DisplayName"":""Bob Ray"",""Alias"":""bob"",""PrimarySmtpAddress"":""bob@contoso.example"",""RecipientTypeDetails"":""UserMailbox""}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), @"[
 {""Name"":""Sales"",""DisplayName"":""Sales"",""PrimarySmtpAddress"":""sales@contoso.example"",""RecipientTypeDetails"":""MailUniversalDistributionGroup"",""Members"":[""ann@contoso.example""]},
 {""Name"":""Staff"",""DisplayName"":""Staff"",""PrimarySmtpAddress"":""staff@contoso.example"",""RecipientTypeDetails"":""GroupMailbox"",""Members"":[""ann@contoso.example"",""bob@contoso.example""]}]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            Valuestore.UseMFA = false;
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Valuestore.UserName = null;
            Valuestore.Password = null;
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        static Collection<PSObject> Run(Runspace session, string cmdlet, params object[] parameters)
        {
            Pipeline pipeline = session.CreatePipeline();
            Command command = new Command(cmdlet);
            for (int i = 0; i < parameters.Length; i += 2)
                command.Parameters.Add((string)parameters[i], parameters[i + 1]);
            pipeline.Commands.Add(command);
            return pipeline.Invoke();
        }

        static Runspace Session()
        {
            Runspace session;
            Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Url, out session, null, "");
            Assert.Equal(RunspaceState.Opened, session.RunspaceStateInfo.State);
            return session;
        }

        [Fact]
        public void PickersListTheTenantsMailboxesAndGroups()
        {
            // Mailboxes (Reports 0): Get-Mailbox -ResultSize unlimited in the session.
            using (Runspace session = Session())
            {
                Assert.Equal(new[] { "ann@contoso.example", "bob@contoso.example" },
                    Run(session, "Get-Mailbox", "ResultSize", "unlimited").Select(m => m.Properties["PrimarySmtpAddress"].Value.ToString()).OrderBy(a => a).ToArray());
            }
            // Groups (Reports 2): every page of the Graph client's groups.
            var names = new List<string>();
            var page = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
            while (true)
            {
                names.AddRange(page.CurrentPage.Select(g => g.DisplayName));
                if (page.NextPageRequest == null) break;
                page = page.NextPageRequest.GetAsync().Result;
            }
            Assert.Equal(new[] { "Sales", "Staff" }, names.OrderBy(n => n).ToArray());
        }

        [Fact]
        public void AFolderPermissionAddedThenRemovedIsSeenInTheTenantFolder()
        {
            string settings = Path.Combine(tenant, "mail", "ann@contoso.example", "Calendar", ".folder.json");
            using (Runspace session = Session())
            {
                // Apply, as the view does for a user of its list: remove what the user had, then add the level.
                Run(session, "Remove-MailboxFolderPermission", "Identity", "ann@contoso.example:\\Calendar", "User", "Bob Ray", "Confirm", false, "ErrorAction", "SilentlyContinue");
                Run(session, "Add-MailboxFolderPermission", "AccessRights", "Reviewer", "Identity", "ann@contoso.example:\\Calendar", "User", "Bob Ray", "Confirm", false, "ErrorAction", "SilentlyContinue");
                JObject entry = ((JArray)JObject.Parse(File.ReadAllText(settings))["Permissions"]).OfType<JObject>().Single(e => (string)e["UserId"] == "bob@contoso.example");
                Assert.Equal("Reviewer", (string)entry["PermissionLevel"]);

                // The folder's users as the view lists them.
                PSObject bob = Run(session, "Get-MailboxFolderPermission", "Identity", "ann@contoso.example:\\Calendar").Single(p => p.Properties["User"].Value.ToString() == "bob@contoso.example");
                Assert.Equal(new[] { "Reviewer" }, ((IEnumerable)((PSObject)bob.Properties["AccessRights"].Value).BaseObject).Cast<object>().Select(r => r.ToString()).ToArray());

                // A user taken off the list is removed from the folder.
                Run(session, "Remove-MailboxFolderPermission", "Identity", "ann@contoso.example:\\Calendar", "User", "Bob Ray", "Confirm", false, "ErrorAction", "SilentlyContinue");
            }
            Assert.Equal(new[] { "Default", "Anonymous" }, ((JArray)JObject.Parse(File.ReadAllText(settings))["Permissions"]).Select(e => (string)e["UserId"]).ToArray());
        }

        [Fact]
        public void AViewersReportIsExportedToCsv()
        {
            var report = new DataTable();
            report.Columns.Add("Display Name");
            report.Columns.Add("E-mail");
            report.Rows.Add("Ann Lee", "ann@contoso.example");
            report.Rows.Add("Bob Ray", "bob@contoso.example");
            string path = Path.Combine(dir, "Mailboxes.csv");

            new ExportExchg().ExporttoLocal(report, path, OverwriteCondition.rename, "Mailbox Report", false, null, "");

            string text = File.ReadAllText(path);
            Assert.Contains("Mailbox Report", text);
            Assert.Contains("Ann Lee", text);
            Assert.Contains("bob@contoso.example", text);
        }
    }
}
