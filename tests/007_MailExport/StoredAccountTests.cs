using System;
using System.Net;
using MailSuite.Support;
using Xunit;

namespace Tests.MailExport
{
    // The tenant account that the settings code stores (ProfileManagerBase) is the one the runners read
    // back: TaskRunner's and PSTTaskRunner's reader (MailExport.ProfileManager) and 004/017's (the
    // SPOnlineReporter reader over LicenseManager's) decrypt it with the same key.
    [Collection("ErrorLog")]
    public class StoredAccountTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("storedaccount");

        public void Dispose()
        {
            testTenant.Dispose();
        }

        [Fact]
        public void TheRunnersReadersDecryptTheAccountTheSettingsStored()
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));

            NetworkCredential export = (NetworkCredential)new global::MailExport.ProfileManager().GetNetworkCredential(Admin);
            Assert.Equal(new[] { Admin, "S3cret!" }, new[] { export.UserName, export.Password });
            Assert.Equal("S3cret!", new global::SPOnlineReporter.ProfileManager().GetNetworkCredential(Admin).Password);
        }

        [Fact]
        public void ADomainAccountIsReadBackAsItsUserInItsDomain()
        {
            Assert.True(ProfileManagerBase.AddProfile("CONTOSO\\exportadmin", "S3cret!"));

            NetworkCredential export = (NetworkCredential)new global::MailExport.ProfileManager().GetNetworkCredential("CONTOSO\\exportadmin");
            Assert.Equal(new[] { "CONTOSO", "exportadmin", "S3cret!" }, new[] { export.Domain, export.UserName, export.Password });
        }
    }
}
