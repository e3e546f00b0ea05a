using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using MailSuite.Support;
using TaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.MailExport
{
    // The OneDrive export wizard (FrmOneDriveExport, as the export task manager opens it) saves a task
    // of the users and OneDrive folders chosen; TaskRunner reads it as at its start and, behind its
    // licence check, copies each chosen user's OneDrive (CSOM stand-in over the tenant folder) to the
    // export location.
    [Collection("ErrorLog")]
    public class OneDriveExportWizardTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("onedrivewizard");
        readonly SettingsXml settingsXml;
        string Tenant { get { return testTenant.Tenant; } }
        string Output { get { return Path.Combine(testTenant.Dir, "export"); } }

        public OneDriveExportWizardTests()
        {
            string sites = "";
            foreach (string user in new[] { "alexw", "meganb" })
            {
                string path = "/personal/" + user + "_contoso_example";
                sites += "{\"Url\":\"https://contoso-my.sharepoint.com" + path + "\",\"Title\":\"" + user + "\",\"Template\":\"SPSPERS#10\",\"Owner\":\"" + user
                    + "@contoso.example\",\"Lists\":[{\"Id\":\"6f1d3a52-0000-4000-8000-000000000001\",\"Title\":\"Documents\",\"BaseTemplate\":101,\"RootFolder\":\"" + path
                    + "/Documents\",\"Items\":[{\"Id\":1,\"FileSystemObjectType\":\"File\",\"FileRef\":\"" + path + "/Documents/plan.docx\",\"FileLeafRef\":\"plan.docx\"}]}]},";
                string content = Path.Combine(Tenant, "sites", "contoso-my.sharepoint.com", "personal", user + "_contoso_example", "Documents", "plan.docx");
                Directory.CreateDirectory(Path.GetDirectoryName(content));
                File.WriteAllText(content, user + "'s plan");
            }
            File.WriteAllText(Path.Combine(Tenant, "users.json"), "[{\"UserPrincipalName\":\"alexw@contoso.example\"},{\"UserPrincipalName\":\"meganb@contoso.example\"},{\"UserPrincipalName\":\"" + Admin + "\"}]");
            File.WriteAllText(Path.Combine(Tenant, "sites.json"), "[" + sites.TrimEnd(',') + "]");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
            Valuestore.UseMFA = false;
            Valuestore.UserName = Admin;
            Valuestore.ExportMailBoxLimit = 0;
            ProfileManagerBase.AddProfile(Admin, "S3cret!");
        }

        public void Dispose()
        {
            Valuestore.UserName = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        [Fact]
        public void TheSavedTaskCopiesTheChosenUsersOneDriveToTheExportLocation()
        {
            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            {
                wizard.onlineUsername = Admin;
                ListView users = Field<ListView>(wizard, "lvw_users");
                IntPtr handle = users.Handle;
                users.Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example" })).Checked = true;
                users.Items.Add(new ListViewItem(new[] { "Megan Bowen", "meganb@contoso.example" }));
                // Next from the users' page: the chosen users' drives, whole, in the folders' tree.
                typeof(FrmOneDriveExport).GetMethod("AddSelectedUserstoTreeview", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { "" });
                Assert.True((bool)typeof(FrmOneDriveExport).GetMethod("validatedocument", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, null));
                Field<TextBox>(wizard, "txt_taskName").Text = "Alex OneDrive";
                Field<TextBox>(wizard, "txt_brwseFolder").Text = Output;
                typeof(FrmOneDriveExport).GetMethod("btnFinish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
            }

            using (frmMailExportTaskRunner runner = new frmMailExportTaskRunner())
            {
                typeof(frmMailExportTaskRunner).GetField("_TaskName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Alex OneDrive");
                typeof(frmMailExportTaskRunner).GetMethod("LoadTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null);
                Assert.Equal("OneDrive Export", Field<XmlDetails>(runner, "exportDetails").SelectedTaskType);
                IntPtr handle = runner.Handle;
                Task run = Task.Run(() => (Task)typeof(frmMailExportTaskRunner).GetMethod("ExportArchiveOneDriveContentAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null));
                Workers.Pump(run);
            }

            Assert.Equal("alexw's plan", File.ReadAllText(Path.Combine(Output, "alexw@contoso.example", "Documents", "plan.docx")));
            Assert.False(Directory.Exists(Path.Combine(Output, "meganb@contoso.example")));
        }

        [Fact]
        public void ALibraryWithAFolderShowsEachFolderOnceWithItsOwnFiles()
        {
            string path = "/personal/alexw_contoso_example";
            string url = "https://contoso-my.sharepoint.com" + path;
            File.WriteAllText(Path.Combine(Tenant, "sites.json"), "[{\"Url\":\"" + url + "\",\"Title\":\"alexw\",\"Template\":\"SPSPERS#10\",\"Owner\":\"alexw@contoso.example\",\"Lists\":[{\"Id\":\"6f1d3a52-0000-4000-8000-000000000001\","
                + "\"Title\":\"Documents\",\"BaseTemplate\":101,\"RootFolder\":\"" + path + "/Documents\",\"Items\":["
                + "{\"Id\":1,\"FileSystemObjectType\":\"File\",\"FileRef\":\"" + path + "/Documents/plan.docx\",\"FileLeafRef\":\"plan.docx\"},"
                + "{\"Id\":2,\"FileSystemObjectType\":\"Folder\",\"FileRef\":\"" + path + "/Documents/Reports\",\"FileLeafRef\":\"Reports\"},"
                + "{\"Id\":3,\"FileSystemObjectType\":\"File\",\"FileRef\":\"" + path + "/Documents/Reports/march.xlsx\",\"FileLeafRef\":\"march.xlsx\"}]}]}]");
            string reports = Path.Combine(Tenant, "sites", "contoso-my.sharepoint.com", "personal", "alexw_contoso_example", "Documents", "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, "march.xlsx"), "March");

            TreeNode library = new TreeNode("Documents") { Tag = "alexw | Documents | " + url + " | " + path + "/Documents | Documents" };
            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            using (Microsoft.SharePoint.Client.ClientContext context = new Microsoft.SharePoint.Client.ClientContext(url))
            {
                // The library's load as opening the user's node starts it; a load still running after
                // a while is cancelled as the wizard's Stop does, so the tree it left can be read.
                Microsoft.SharePoint.Client.List documents = context.Web.Lists.GetByTitle("Documents");
                System.Threading.Thread load = new System.Threading.Thread(() => ((Task)Call(wizard, "gettreeview", documents, context, library, "alexw", false, null)).Wait(), 256 * 1024 * 1024);
                load.Start();
                if (!load.Join(10000))
                    wizard.blnCancel = true;
                load.Join();
            }

            Assert.Equal(new[] { "Reports", "plan.docx" }, library.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Equal(new[] { "march.xlsx" }, library.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
        }

        [Fact]
        public void OpeningAUsersNodeFirstListsTheLibrariesOfItsOneDrive()
        {
            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            {
                TreeView tree = Field<TreeView>(wizard, "trvw_clientUsers");
                Field<ComboBox>(wizard, "cmb_specificOD").Text = "https://contoso-my.sharepoint.com/personal/alexw_contoso_example";
                // The user's node as the folders' page adds it, opened for the first time.
                TreeNode user = tree.Nodes.Add("alexw@contoso.example");
                user.Nodes.Add("emptynode");
                user.Tag = "alexw@contoso.example | emptynode | emptynode | https://contoso-admin.sharepoint.com";
                Call(wizard, "tvExchangeStructure_AfterExpand", tree, new TreeViewEventArgs(user));
                for (int i = 0; i < 500 && (user.Nodes.Count == 0 || user.Nodes[0].Nodes.Count == 0); i++)
                    System.Threading.Thread.Sleep(20);
                Assert.Equal(new[] { "Documents" }, user.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(new[] { "plan.docx" }, user.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            }
        }

        [Fact]
        public void OpeningASiteNodeFillsTheTreeWithItsSubsitesLibrariesOnTheWizardsThread()
        {
            string url = "https://contoso.sharepoint.com/sites/team";
            File.WriteAllText(Path.Combine(Tenant, "sites.json"), "[{\"Url\":\"" + url + "\",\"Title\":\"Team\",\"Template\":\"STS#0\",\"Owner\":\"" + Admin + "\",\"Lists\":[],\"Webs\":[{\"Url\":\"" + url + "/projects\",\"Title\":\"Projects\",\"Lists\":[{\"Id\":\"6f1d3a52-0000-4000-8000-000000000002\","
                + "\"Title\":\"Documents\",\"BaseTemplate\":101,\"RootFolder\":\"/sites/team/projects/Documents\",\"Items\":[{\"Id\":1,\"FileSystemObjectType\":\"File\",\"FileRef\":\"/sites/team/projects/Documents/plan.docx\",\"FileLeafRef\":\"plan.docx\"}]}]}]}]");
            string content = Path.Combine(Tenant, "sites", "contoso.sharepoint.com", "sites", "team", "projects", "Documents", "plan.docx");
            Directory.CreateDirectory(Path.GetDirectoryName(content));
            File.WriteAllText(content, "plan");

            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            {
                IntPtr handle = wizard.Handle;
                TreeView tree = Field<TreeView>(wizard, "trvw_clientUsers");
                ComboBox sites = Field<ComboBox>(wizard, "cmb_specificOD");
                sites.SelectedIndex = sites.Items.Add(url);
                // The threads the tree's nodes are checked or unchecked on (a library holding a file is unchecked).
                List<int> threads = new List<int>();
                tree.AfterCheck += (s, e) => { lock (threads) threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); };
                // The site's node as the folders' page adds it, opened for the first time.
                TreeNode site = tree.Nodes.Add("Team");
                site.Nodes.Add("emptynode");
                site.Tag = "Team | emptynode | emptynode | https://contoso-admin.sharepoint.com";
                Call(wizard, "tvExchangeStructure_AfterExpand", tree, new TreeViewEventArgs(site));
                for (int i = 0; i < 500 && (site.Nodes.Count == 0 || site.Nodes[0].Nodes.Count == 0 || site.Nodes[0].Nodes[0].Nodes.Count == 0); i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Application.DoEvents();
                Assert.Equal(new[] { "Projects" }, site.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(new[] { "Documents" }, site.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(new[] { "plan.docx" }, site.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                lock (threads)
                {
                    Assert.NotEmpty(threads);
                    Assert.All(threads, t => Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, t));
                }
            }
        }

        [Fact]
        public void ATaskWhoseFilesCannotBeWrittenIsNotTakenAsSaved()
        {
            // settings.xml names no data folder: the task's folder can't be made.
            File.WriteAllText(SettingsXml.PathOf("6x"), "<Settings><AppdataFolder /></Settings>");
            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            {
                Field<TextBox>(wizard, "txt_taskName").Text = "Alex OneDrive";
                Assert.False((bool)Call(wizard, "TempTaskCreation"));
            }
        }
    }
}
