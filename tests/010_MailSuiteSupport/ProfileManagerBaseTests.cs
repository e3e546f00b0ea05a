using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
using Xunit;

namespace Tests.MailSuiteSupport
{
    // Sign-in profiles are kept in the user's credential store, their passwords encrypted; a profile
    // that can't be read is logged and the default credentials are returned. The credential store's
    // folder and the active error log are process-wide: tests that set them share this collection.
    [Collection("ErrorLog")]
    public class ProfileManagerBaseTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "profiles-" + Guid.NewGuid().ToString("N"));

        public ProfileManagerBaseTests()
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
        public void SavedProfileIsFoundLoadedBackAndDeleted()
        {
            Assert.True(ProfileManagerBase.AddProfile("admin@contoso.example", "S3cret!"));

            Assert.True(ProfileManagerBase.IsProfileExist("admin@contoso.example"));
            Assert.Contains("admin@contoso.example", ProfileManagerBase.GetProfile());
            var credential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials("admin@contoso.example");
            Assert.Equal("admin@contoso.example", credential.UserName);
            Assert.Equal("S3cret!", credential.Password);
            // The store holds the encrypted text, not the password.
            Assert.DoesNotContain("S3cret!", File.ReadAllText(Path.Combine(folder, "credentials.xml")));

            // Adding the same name again replaces it; updating changes the password.
            Assert.True(ProfileManagerBase.AddProfile("admin@contoso.example", "Other1"));
            Assert.True(ProfileManagerBase.UpdateProfile("admin@contoso.example", "Newer2"));
            Assert.Equal("Newer2", ((NetworkCredential)ProfileManagerBase.GetNetworkCredentials("admin@contoso.example")).Password);
            Assert.Single(ProfileManagerBase.GetProfile());

            StoredCredential.Delete("admin@contoso.example", StoredCredentialType.Generic);
            Assert.False(ProfileManagerBase.IsProfileExist("admin@contoso.example"));
            Assert.Empty(ProfileManagerBase.GetProfile());
            Assert.Same(CredentialCache.DefaultCredentials, ProfileManagerBase.GetNetworkCredentials("admin@contoso.example"));
        }

        [Fact]
        public void EntriesOfOtherToolsAreNotProfiles()
        {
            using (var password = new SecureString())
            using (var other = new StoredCredential("other@contoso.example", StoredCredentialType.Generic, "other@contoso.example", password, StoredCredentialPersistence.Enterprise, "Another tool"))
            {
                other.Save();
            }
            Assert.False(ProfileManagerBase.IsProfileExist("other@contoso.example"));
            Assert.Empty(ProfileManagerBase.GetProfile());
            // A new entry does not overwrite one of the same name.
            using (var password = new SecureString())
            using (var again = new StoredCredential("other@contoso.example", StoredCredentialType.Generic, "x", password, StoredCredentialPersistence.Enterprise, "Pelvera Stored Profile"))
            {
                Assert.Throws<DuplicateTargetNameException>(() => again.Save());
            }
        }

        [Fact]
        public void UnreadableProfileIsLoggedToTheErrorLogFile()
        {
            // A profile whose stored secret is not the encrypted text fails to decrypt.
            var secret = new SecureString();
            foreach (char c in "not encrypted") secret.AppendChar(c);
            using (var broken = new StoredCredential("broken@contoso.example", StoredCredentialType.Generic, "broken@contoso.example", secret, StoredCredentialPersistence.Enterprise, "Pelvera Stored Profile"))
            {
                broken.Save();
            }
            ErrorLogWriter writer = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            writer.ProductName = "Pelvera Office 365 Management Suite ";
            writer.ErrorLogPath = Path.Combine(folder, "Log");

            Assert.Same(CredentialCache.DefaultCredentials, ProfileManagerBase.GetNetworkCredentials("broken@contoso.example"));

            Assert.Equal(Path.Combine(folder, "Log", "Pelvera Office 365 Management Suite ErrorLog.txt"), writer.ErrorLogFile);
            string line = File.ReadAllLines(writer.ErrorLogFile).Single();
            Assert.Contains("ProfileManagerBase\tGetNetworkCredentials\t", line);
        }
    }
}
