using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using SPOnlineReporter;
using Xunit;

using static Tests.Private;
namespace Tests.SPOnlineReporter
{
    // The SharePoint reporter's sign-in profiles (the accounts its tasks, exports and mails run as):
    // NewUserProfile saves one to the credential store, ManagedProfiles lists the saved ones, and
    // the reporter reads the account back by name. The credential store's folder is process-wide.
    [Collection("ErrorLog")]
    public class ProfileDialogsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "spoprofiles-" + Guid.NewGuid().ToString("N"));

        public ProfileDialogsTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AddedProfileIsListedAndReadBackWithItsTrimmedPassword()
        {
            using (var add = new NewUserProfile())
            {
                Field<TextBox>(add, "txtTaskUsername").Text = "admin@contoso.example";
                Field<TextBox>(add, "txtTaskPass").Text = " S3cret! ";
                Field<TextBox>(add, "txtConfirmPass").Text = "S3cret!";
                typeof(NewUserProfile).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(add, new object[] { null, EventArgs.Empty });
            }

            using (var profiles = new ManagedProfiles())
                Assert.Equal(new object[] { "admin@contoso.example" }, Field<ListBox>(profiles, "lstProfiles").Items.Cast());

            var credential = (NetworkCredential)new LicenseManager.ProfileManager().GetNetworkCredential("admin@contoso.example");
            Assert.Equal("admin@contoso.example", credential.UserName);
            Assert.Equal("S3cret!", credential.Password);
        }
    }

    static class ListItems
    {
        public static object[] Cast(this ListBox.ObjectCollection items)
        {
            var all = new object[items.Count];
            items.CopyTo(all, 0);
            return all;
        }
    }
}
