using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using MailSuite.Support;
using TaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.TaskRunner
{
    // A "OneDrive Export" task (the OneDrive wizard's SelectedDocuments.xml and Recipients.xml): behind
    // the licence check, each listed user's personal site is found through the admin site's profiles
    // (CSOM) and the chosen libraries' files are copied to <export location>\<user>\<library>\.
    [Collection("ErrorLog")]
    public class OneDriveExportTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("onedrive");
        string Tenant { get { return testTenant.Tenant; } }
        string Output { get { return Path.Combine(testTenant.Dir, "export"); } }

        public OneDriveExportTests()
        {
            string users = "", sites = "";
            foreach (string user in new[] { "alexw", "meganb" })
            {
                string upn = user + "@contoso.example", path = "/personal/" + user + "_contoso_example";
                users += "{\"UserPrincipalName\":\"" + upn + "\",\"DisplayName\":\"" + user + "\"},";
                sites += "{\"Url\":\"https://contoso-my.sharepoint.com" + path + "\",\"Title\":\"" + user + "\",\"Template\":\"SPSPERS#10\",\"Owner\":\"" + upn + "\",\"Lists\":["
                    + Library(path, "Documents", 1, "plan.docx") + "," + Library(path, "Archive", 2, "old.docx") + "]},";
                foreach (string file in new[] { "Documents/plan.docx", "Archive/old.docx" })
                {
                    string content = Path.Combine(Tenant, "sites", "contoso-my.sharepoint.com", "personal", user + "_contoso_example", file);
                    Directory.CreateDirectory(Path.GetDirectoryName(content));
                    File.WriteAllText(content, user + " " + file);
                }
            }
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[" + users + "{\"UserPrincipalName\":\"" + Admin + "\"}]");
            File.WriteAllText(Path.Combine(Tenant, "sites.json"), "[" + sites.TrimEnd(',') + "]");
            Valuestore.UseMFA = false;
        }

        static string Library(string site, string title, int id, string file)
        {
            return "{\"Id\":\"6f1d3a52-0000-4000-8000-00000000000" + id + "\",\"Title\":\"" + title + "\",\"BaseTemplate\":101,\"RootFolder\":\"" + site + "/" + title
                + "\",\"Items\":[{\"Id\":" + id + ",\"FileSystemObjectType\":\"File\",\"FileRef\":\"" + site + "/" + title + "/" + file + "\",\"FileLeafRef\":\"" + file + "\"}]}";
        }

        public void Dispose()
        {
            testTenant.Dispose();
        }

        [Fact]
        public void TheChosenLibrariesOfEachListedUserAreCopiedToTheExportLocation()
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));
            Valuestore.ExportMailBoxLimit = 0;
            using (frmMailExportTaskRunner form = new frmMailExportTaskRunner())
            {
                IntPtr handle = form.Handle;
                Set(form, "exportDetails", new XmlDetails { OnlineUserName = Admin, ExportLocation = Output + "\\", RunAs = "", SelectedTaskType = "OneDrive Export" });
                Set(form, "SelectedFolderCollection", new List<RecipientDetails>
                {
                    new RecipientDetails { smtpAddress = "alexw@contoso.example", displayName = "Alex" },
                    new RecipientDetails { smtpAddress = "meganb@contoso.example", displayName = "Megan" },
                });
                Set(form, "selectedOneDriveDocuments", new List<string> { "alexw@contoso.example|Documents|emptynode", "meganb@contoso.example|Documents|emptynode" });
                // As the form's background worker runs it, the form's thread answering its progress calls.
                Task run = Task.Run(() => (Task)typeof(frmMailExportTaskRunner).GetMethod("ExportArchiveOneDriveContentAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
                Workers.Pump(run);
            }

            foreach (string user in new[] { "alexw", "meganb" })
            {
                string folder = Path.Combine(Output, user + "@contoso.example");
                Assert.Equal(user + " Documents/plan.docx", File.ReadAllText(Path.Combine(folder, "Documents", "plan.docx")));
                // A library that was not chosen stays behind.
                Assert.False(Directory.Exists(Path.Combine(folder, "Archive")));
            }
        }
    }
}
