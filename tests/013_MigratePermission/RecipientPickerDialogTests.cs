using System;
using System.IO;
using System.Windows.Forms;
using MigratePermission;
using Xunit;

using static Tests.Private;
namespace Tests.MigratePermission
{
    // The wizard's mailbox picker lists the on-premises server's mailboxes (Get-Mailbox over remote
    // PowerShell, here the stand-in over a small tenant folder) and hands the picked ones back keyed by
    // address. The tenant folder is named process-wide, so these tests share the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class RecipientPickerDialogTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "migrate-" + Guid.NewGuid().ToString("N"));

        public RecipientPickerDialogTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "tenant.json"), "{\"Name\":\"contoso\",\"Admins\":[\"admin@contoso.example\"]}");
            File.WriteAllText(Path.Combine(folder, "mailboxes.json"), @"[
 {""Identity"":""contoso.example/Users/Ann Lee"",""DisplayName"":""Ann Lee"",""Alias"":""ann"",""PrimarySmtpAddress"":""ann@contoso.example"",""DistinguishedName"":""CN=Ann Lee,CN=Users,DC=contoso,DC=example"",""RecipientTypeDetails"":""UserMailbox""},
 {""Identity"":""contoso.example/Users/Bob Ray"",""DisplayName"":""Bob Ray"",""Alias"":""bob"",""PrimarySmtpAddress"":""bob@contoso.example"",""DistinguishedName"":""CN=Bob Ray,CN=Users,DC=contoso,DC=example"",""RecipientTypeDetails"":""UserMailbox""},
 {""Identity"":""DiscoverySearchMailbox"",""DisplayName"":""Discovery Search Mailbox"",""Alias"":""DiscoverySearchMailbox"",""PrimarySmtpAddress"":""discovery@contoso.example"",""DistinguishedName"":""CN=DiscoverySearchMailbox,DC=contoso,DC=example"",""RecipientTypeDetails"":""DiscoveryMailbox""}
]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(folder, true);
        }

        // Shows the dialog (its Load starts the enumeration) and waits for the enumeration to end.
        static RecipientPickerDialog ShowPicker(string userName)
        {
            var dialog = new RecipientPickerDialog { ServerName = "exch01.contoso.example", UserName = userName, Password = "Pa55word", Reports = 0 };
            Workers.RunToCompletion(Field<System.ComponentModel.BackgroundWorker>(dialog, "ListObjectbackgroundWorker"), dialog.Show);
            return dialog;
        }

        [Fact]
        public void PickerListsTheServersMailboxesAndReturnsThePickedOnes()
        {
            var dialog = ShowPicker("admin@contoso.example");
            try
            {
                var list = Field<ListView>(dialog, "lvwRecipients");
                // The discovery mailbox is never offered.
                Assert.Equal(new[] { "Ann Lee", "Bob Ray" }, new[] { list.Items[0].Text, list.Items[1].Text });
                Assert.Equal(2, list.Items.Count);
                Assert.True(Field<Button>(dialog, "btnOK").Enabled);

                list.Items[0].Selected = false;
                list.Items[1].Selected = true;
                Field<Button>(dialog, "btnOK").PerformClick();

                Assert.Single(dialog.Recipientcollection);
                Assert.Equal(new[] { "Bob Ray", "CN=Bob Ray,CN=Users,DC=contoso,DC=example", "bob", "contoso.example/Users/Bob Ray" },
                             dialog.Recipientcollection["bob@contoso.example"]);
            }
            finally { dialog.Dispose(); }
        }

        [Fact]
        public void AnAccountTheServerRefusesListsNothingAndCannotConfirm()
        {
            var dialog = ShowPicker("someone@contoso.example");
            try
            {
                Assert.Empty(Field<ListView>(dialog, "lvwRecipients").Items);
                Assert.False(Field<Button>(dialog, "btnOK").Enabled);
                Assert.True(Field<Label>(dialog, "errorLabel").Visible);
            }
            finally { dialog.Dispose(); }
        }
    }
}
