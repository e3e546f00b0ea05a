using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MailSuite.Support;
using TaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.TaskRunner
{
    // A "OneDrive Export" task (the OneDrive wizard's SelectedDocuments.xml and Recipients.xml): behind
    // the licence check the load reads the task and the background worker runs the export, which finds
    // each listed user's personal site through the admin site's profiles (CSOM) and copies the chosen
    // libraries' files, those of their subfolders among them, to <export location>\<user>\<library>\; the
    // worker ends once they are copied.
    [Collection("ErrorLog")]
    public class OneDriveExportTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        const string Task = "OneDrive of two";
        readonly TestTenant testTenant = new TestTenant("onedrive");
        readonly SettingsXml settingsXml;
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
                    + Library(path, "Documents", 1, "plan.docx", Item(path + "/Documents/Sub", 3, "Folder") + "," + Item(path + "/Documents/Sub/notes.txt", 4)) + "," + Library(path, "Archive", 2, "old.docx") + "]},";
                foreach (string file in new[] { "Documents/plan.docx", "Documents/Sub/notes.txt", "Archive/old.docx" })
                {
                    string content = Path.Combine(Tenant, "sites", "contoso-my.sharepoint.com", "personal", user + "_contoso_example", file);
                    Directory.CreateDirectory(Path.GetDirectoryName(content));
                    File.WriteAllText(content, user + " " + file);
                }
            }
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[" + users + "{\"UserPrincipalName\":\"" + Admin + "\"}]");
            File.WriteAllText(Path.Combine(Tenant, "sites.json"), "[" + sites.TrimEnd(',') + "]");
            Valuestore.UseMFA = false;
            // The task's files as the OneDrive wizard writes them under the data folder.
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
            string taskFolder = Path.Combine(testTenant.Dir, "data", "Task Settings", "Mail Export", Task);
            Directory.CreateDirectory(taskFolder);
            new XElement("NewDataSet", new XElement("TaskProperties", new XElement("OnlineUserName", Admin), new XElement("ExportLocation", Output + "\\"),
                new XElement("RunAs", ""), new XElement("SelectedTaskType", "OneDrive Export"), new XElement("ODSpecificUser", "False"))).Save(Path.Combine(taskFolder, Task + ".xml"));
            new XElement("NewDataSet", new[] { "alexw", "meganb" }.Select(u => new XElement("User", new XElement("displayName", u), new XElement("smtpAddress", u + "@contoso.example")))).Save(Path.Combine(taskFolder, "Recipients.xml"));
            new XElement("NewDataSet", new[] { "alexw", "meganb" }.Select(u => new XElement("Table", new XElement("DocumentName", u + "@contoso.example|Documents|emptynode")))).Save(Path.Combine(taskFolder, "SelectedDocuments.xml"));
        }

        static string Library(string site, string title, int id, string file, string more = null)
        {
            return "{\"Id\":\"6f1d3a52-0000-4000-8000-00000000000" + id + "\",\"Title\":\"" + title + "\",\"BaseTemplate\":101,\"RootFolder\":\"" + site + "/" + title
                + "\",\"Items\":[" + Item(site + "/" + title + "/" + file, id) + (more == null ? "" : "," + more) + "]}";
        }

        static string Item(string fileRef, int id, string type = "File")
        {
            return "{\"Id\":" + id + ",\"FileSystemObjectType\":\"" + type + "\",\"FileRef\":\"" + fileRef + "\",\"FileLeafRef\":\"" + Path.GetFileName(fileRef) + "\"}";
        }

        public void Dispose()
        {
            settingsXml.Dispose();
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
                // The load from its licence check on: the task read, then the export on the worker.
                Set(form, "_TaskName", Task);
                Call(form, "LoadTask");
                BackgroundWorker worker = Field<BackgroundWorker>(form, "ExportWorker");
                Workers.RunToCompletion(worker, () => worker.RunWorkerAsync());
            }

            foreach (string user in new[] { "alexw", "meganb" })
            {
                string folder = Path.Combine(Output, user + "@contoso.example");
                Assert.Equal(user + " Documents/plan.docx", File.ReadAllText(Path.Combine(folder, "Documents", "plan.docx")));
                // The subfolder's file is read in its own query and copied beside the others, once.
                Assert.Equal(user + " Documents/Sub/notes.txt", File.ReadAllText(Path.Combine(folder, "Documents", "notes.txt")));
                Assert.Equal(2, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
                // A library that was not chosen stays behind.
                Assert.False(Directory.Exists(Path.Combine(folder, "Archive")));
            }
        }
    }
}
