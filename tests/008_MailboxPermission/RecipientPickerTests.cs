using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using MailboxPermission;
using Pelvera.Office.Application.Logging;
using Xunit;

using static Tests.Private;
namespace Tests.MailboxPermission
{
    // The wizards' recipient picker lists one kind of Exchange Online recipient (the PowerShell
    // stand-in over a small tenant folder), ticks those picked before and hands the ticked ones back
    // keyed by name. The tenant folder is named process-wide: the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class RecipientPickerTests : IDisposable
    {
        readonly string tenant = Path.Combine(Path.GetTempPath(), "mbpicker-" + Guid.NewGuid().ToString("N"));

        public RecipientPickerTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"Admins\":[\"admin@contoso.example\"]}");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + Group("Sales Team", "salesteam", "MailUniversalDistributionGroup") + ","
                + Group("All Staff", "allstaff", "MailUniversalDistributionGroup") + ","
                + Group("Helpdesk Administrator", "helpdesk", "RoleGroup") + "]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string Group(string name, string alias, string type)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"Alias\":\"" + alias + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"DistinguishedName\":\"CN=" + name + "\",\"RecipientTypeDetails\":\"" + type + "\"}";
        }

        // Shows the picker (its Load starts the listing) and waits for the listing to end.
        static RecipientPicker Show(string userName, short reports, Dictionary<string, string[]> picked)
        {
            var picker = new RecipientPicker { Reports = reports, UserName = userName, Password = "pw", Reciptcoll = picked, Type = " group(s)" };
            Workers.RunToCompletion(Field<BackgroundWorker>(picker, "worker"), picker.Show);
            return picker;
        }

        [Fact]
        public void GroupsAreListedThePickedOnesTickedAndTheTickedHandedBack()
        {
            var before = new Dictionary<string, string[]> { { "Sales Team", new[] { "salesteam@contoso.example" } } };
            RecipientPicker picker = Show("admin@contoso.example", 1, before);
            try
            {
                ListView list = Field<ListView>(picker, "lvwRecipients");
                // Distribution groups only, by name; the role group is not one of them.
                Assert.Equal(new[] { "All Staff", "Sales Team" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));
                Assert.Equal("2 group(s) found.", Field<Label>(picker, "lblStatus").Text);

                list.Items[0].Checked = true;
                Field<Button>(picker, "btnOK").PerformClick();

                Assert.Equal(new[] { "All Staff", "Sales Team" }, picker.Recipientcollection.Keys.OrderBy(k => k));
                Assert.Equal(new[] { "allstaff@contoso.example", "CN=All Staff", "allstaff", "All Staff" }, picker.Recipientcollection["All Staff"]);
            }
            finally { picker.Dispose(); }
        }

        [Fact]
        public void AnAccountExchangeRefusesListsNothingAndCannotConfirm()
        {
            RecipientPicker picker = Show("someone@contoso.example", 2, null);
            try
            {
                Assert.Empty(Field<ListView>(picker, "lvwRecipients").Items);
                Assert.False(Field<Button>(picker, "btnOK").Enabled);
                Assert.Equal("Could not connect to Exchange Online with the account given.", Field<Label>(picker, "lblStatus").Text);
                Assert.Null(picker.Recipientcollection);
            }
            finally { picker.Dispose(); }
        }
    }
}
