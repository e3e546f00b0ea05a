using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using MailArchiver;
using MailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using PSTTaskRunner;
using TaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.MailExport
{
    // The mail export, import and PST wizards (frmMailExport, frmMailImport, FrmNewExportToPst, as the
    // export task manager opens them) save a task under Task Settings\Mail Export of the data folder that
    // settings.xml names; TaskRunner (PSTTaskRunner for the PST task) reads that task as it reads it at
    // its start and, behind its licence check, exports the chosen folder types of the task's mailboxes
    // (EWS stand-in over the tenant folder) to disk, each mail as its .eml file, copies them into a
    // folder of the target mailbox, or writes them into each mailbox's PST.
    [Collection("ErrorLog")]
    public class MailExportWizardTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mailwizard-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly string tenant;
        readonly string output;
        readonly string logPath;

        // The task properties that PSTTaskRunner's start reads.
        static readonly string[] PstRunnerReads = { "ItemFilterSettings", "SelectedFolderOption", "AttachmentName", "AttachmentOverwriteCondition", "ExportFileName",
            "ExportFolderName", "ExportLocation", "FileOverwriteCondition", "FolderTimeStamp", "OnlineUserName", "SaveAttachments", "TemplateName", "ExportContactName",
            "ExportTaskName", "ExportEventName", "ContactOverwriteCondition", "TaskOverwriteCondition", "EventOverwriteCondition", "TaskType", "MailBoxType",
            "PublicFolderOption", "IncludeSubPublicFolders", "SaveMetadata", "CreateTimeStampFolder" };

        public MailExportWizardTests()
        {
            tenant = Path.Combine(dir, "tenant");
            output = Path.Combine(dir, "export");
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
            string alex = Path.Combine(tenant, "mail", "alexw@contoso.example");
            Mail(Path.Combine(alex, "Inbox", "budget.eml"), "Budget");
            Mail(Path.Combine(alex, "Inbox", "plan.eml"), "Plan");
            Mail(Path.Combine(alex, "Sent Items", "reply.eml"), "RE: Budget");
            Mail(Path.Combine(alex, "Drafts", "draft.eml"), "Not chosen");
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "meganb@contoso.example", "Inbox"));
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            logPath = ErrorLog.ActiveErrorLogWriter.ErrorLogPath;
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            Valuestore.ExportMailBoxLimit = 0;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            // The runner logs into the task's history: the log goes back where it was.
            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logPath;
            Valuestore.UserName = null;
            Valuestore.Password = null;
            frmMailExport.checkedNodes.Clear();
            frmMailImport.checkedNodes.Clear();
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        static void Mail(string path, string subject)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: " + subject + "\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000\r\n\r\n" + subject + " text.\r\n");
        }

        /// <summary>The task's properties as TaskRunner loads them at its start.</summary>
        static XmlDetails Load(string taskName, frmMailExportTaskRunner runner)
        {
            typeof(frmMailExportTaskRunner).GetField("_TaskName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, taskName);
            typeof(frmMailExportTaskRunner).GetMethod("LoadTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null);
            return Field<XmlDetails>(runner, "exportDetails");
        }

        /// <summary>The task as TaskRunner loads it at its start, then its run (the import's target reached as the runner reaches it).</summary>
        static void Run(string taskName, string target)
        {
            using (frmMailExportTaskRunner runner = new frmMailExportTaskRunner())
            {
                XmlDetails details = Load(taskName, runner);
                IntPtr handle = runner.Handle;
                ExchangeService service = new ExchangeService { Credentials = new WebCredentials("admin@contoso.example", "secret"), Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx") };
                if (target != null)
                {
                    Assert.Equal("msgtospimport", details.TaskType);
                    Assert.Equal(target, details.ExportLocation);
                    ExchangeService destination = Field<ExchangeService>(runner, "destinationService");
                    destination.Credentials = service.Credentials;
                    destination.Url = service.Url;
                    destination.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, target);
                }
                else
                {
                    Assert.Equal("msgtosp", details.TaskType);
                }
                runner.RunExchangetoSP(service, details, Field<List<ExchangeFolderMapping>>(runner, "MailSelection"),
                    Field<List<RecipientDetails>>(runner, "SelectedFolderCollection"), Field<List<string>>(runner, "CopyQueryTime"),
                    Field<List<ExchangeItemMapping>>(runner, "ExcludeDeletedItems"), details.ExportLocation);
            }
        }

        [Fact]
        public void TheSavedTaskExportsTheChosenFoldersOfItsMailboxToDisk()
        {
            using (frmMailExport wizard = new frmMailExport("", "messagefolders"))
            {
                Field<TextBox>(wizard, "txtTaskName").Text = "Alex mail";
                Field<RadioButton>(wizard, "rdoSpecificMailboxes").Checked = true;
                Field<ListView>(wizard, "lvRecipients").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                CheckedListBox types = Field<CheckedListBox>(wizard, "folderTypes");
                types.SetItemChecked(types.Items.IndexOf("inbox"), true);
                types.SetItemChecked(types.Items.IndexOf("sentitems"), true);
                Field<TextBox>(wizard, "txtExportLocation").Text = output;
                // Finish: the task is saved and its runner started (not beside the test program: the start fails and is logged).
                typeof(frmMailExport).GetMethod("finish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
            }

            string task = Path.Combine(dir, "data", "Task Settings", "Mail Export", "Alex mail");
            Assert.True(File.Exists(Path.Combine(task, "Alex mail.xml")));

            Run("Alex mail", null);

            string[] files = Directory.GetFiles(Path.Combine(output, "Alex mail"), "*.eml", SearchOption.AllDirectories);
            Assert.Equal(new[] { "Budget", "Plan", "RE: Budget" }, files.Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject: ")).Substring(9)).OrderBy(s => s).ToArray());
            Assert.Contains(files, f => f.Contains(Path.DirectorySeparatorChar + "Sent Items" + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void TheSavedImportCopiesTheChosenFoldersIntoTheTargetMailbox()
        {
            using (frmMailImport wizard = new frmMailImport("", "importmsgfolders"))
            {
                Field<TextBox>(wizard, "txtTaskName").Text = "Alex to Megan";
                Field<RadioButton>(wizard, "rdoSpecificMailboxes").Checked = true;
                Field<ListView>(wizard, "lvSourceMailboxes").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                CheckedListBox types = Field<CheckedListBox>(wizard, "folderTypes");
                types.SetItemChecked(types.Items.IndexOf("inbox"), true);
                types.SetItemChecked(types.Items.IndexOf("sentitems"), true);
                ListView targets = Field<ListView>(wizard, "lvTargetMailbox");
                IntPtr handle = targets.Handle;
                targets.Items.Add(new ListViewItem(new[] { "Megan Bowen", "meganb@contoso.example" })).Selected = true;
                Field<TextBox>(wizard, "txtTargetFolder").Text = "<Source Mailbox Address>_<Folder Name>";
                typeof(frmMailImport).GetMethod("finish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
            }

            Run("Alex to Megan", "meganb@contoso.example");

            string[] copied = Directory.GetFiles(Path.Combine(tenant, "mail", "meganb@contoso.example"), "*.eml", SearchOption.AllDirectories);
            Assert.Equal(new[] { "Budget", "Plan", "RE: Budget" }, copied.Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject: ")).Substring(9)).OrderBy(x => x).ToArray());
            // Each source folder lands in a folder named by the task's mask.
            Assert.Equal(2, copied.Count(f => f.Contains(Path.DirectorySeparatorChar + "alexw@contoso.example_Inbox" + Path.DirectorySeparatorChar)));
            Assert.Single(copied, f => f.Contains(Path.DirectorySeparatorChar + "alexw@contoso.example_Sent Items" + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void AnImportWhoseTargetCannotBeImpersonatedCopiesNothingIntoTheSignedInAccountsMailbox()
        {
            string admin = Path.Combine(tenant, "mail", "admin@contoso.example");
            Directory.CreateDirectory(Path.Combine(admin, "Inbox"));
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", Path.Combine(dir, "credentials"));
            try
            {
                Assert.True(ProfileManagerBase.AddProfile("admin@contoso.example", "secret"));
                using (frmMailImport wizard = new frmMailImport("", "importmsgfolders"))
                {
                    Field<TextBox>(wizard, "txtTaskName").Text = "Alex to Adele";
                    Field<RadioButton>(wizard, "rdoSpecificMailboxes").Checked = true;
                    Field<ListView>(wizard, "lvSourceMailboxes").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                    CheckedListBox types = Field<CheckedListBox>(wizard, "folderTypes");
                    types.SetItemChecked(types.Items.IndexOf("inbox"), true);
                    ListView targets = Field<ListView>(wizard, "lvTargetMailbox");
                    IntPtr handle = targets.Handle;
                    // adelev has no mailbox in the tenant, so impersonating it is refused.
                    targets.Items.Add(new ListViewItem(new[] { "Adele Vance", "adelev@contoso.example" })).Selected = true;
                    Field<TextBox>(wizard, "txtTargetFolder").Text = "<Source Mailbox Address>_<Folder Name>";
                    typeof(frmMailImport).GetMethod("finish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
                }

                // The runner's worker connects both sides as the task's stored account.
                using (frmMailExportTaskRunner runner = new frmMailExportTaskRunner())
                {
                    Assert.Equal("adelev@contoso.example", Load("Alex to Adele", runner).ExportLocation);
                    IntPtr handle = runner.Handle;
                    Call(runner, "bgWorker_DoWork", null, new System.ComponentModel.DoWorkEventArgs(null));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            }

            Assert.Empty(Directory.GetFiles(admin, "*.eml", SearchOption.AllDirectories));
        }

        [Fact]
        public void TheSavedPstTaskIsWrittenIntoEachMailboxsPstByThePstRunner()
        {
            using (FrmNewExportToPst wizard = new FrmNewExportToPst("", "messagefolders"))
            {
                Field<TextBox>(wizard, "txtTaskName").Text = "Alex PST";
                Field<RadioButton>(wizard, "radTaskFilterUsers").Checked = true;
                Field<ListView>(wizard, "lstFilteredUsers").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                Field<CheckBox>(wizard, "chkInbox").Checked = true;
                Field<CheckBox>(wizard, "chkSentItems").Checked = true;
                Field<TextBox>(wizard, "txtExportLocation").Text = output;
                typeof(FrmNewExportToPst).GetMethod("finish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
            }

            string task = Path.Combine(dir, "data", "Task Settings", "Mail Export", "Alex PST");
            // Every property that PSTTaskRunner's start reads is there.
            XElement properties = XDocument.Load(Path.Combine(task, "Alex PST.xml")).Descendants("TaskProperties").Single();
            foreach (string name in PstRunnerReads)
                Assert.NotNull(properties.Element(name));
            Assert.Equal("msgtopst", (string)properties.Element("TaskType"));

            using (frmMailExportTaskRunner reader = new frmMailExportTaskRunner())
            using (PSTRunner runner = new PSTRunner())
            {
                XmlDetails details = Load("Alex PST", reader);
                IntPtr handle = runner.Handle;
                runner._TaskName = "Alex PST";
                runner.logFolder = Path.Combine(task, "Task History", "run");
                typeof(PSTRunner).GetField("exportSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, details);
                typeof(PSTRunner).GetField("queryTimeFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, task);
                ExchangeService service = new ExchangeService { Credentials = new WebCredentials("admin@contoso.example", "secret"), Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx") };
                System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() => runner.RunExchangetoSP(service, details, Field<List<ExchangeFolderMapping>>(reader, "MailSelection"),
                    Field<List<RecipientDetails>>(reader, "SelectedFolderCollection"), Field<List<string>>(reader, "CopyQueryTime"), Field<List<ExchangeItemMapping>>(reader, "ExcludeDeletedItems"), details.ExportLocation));
                Workers.Pump(run);
            }

            // The PST writer's stand-in keeps a PST as a folder of .eml files.
            string[] written = Directory.GetFiles(Path.Combine(output, "Alex PST"), "*.eml", SearchOption.AllDirectories);
            Assert.Equal(new[] { "Budget", "Plan", "RE: Budget" }, written.Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject: ")).Substring(9)).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void AllMessageFoldersAloneIsAValidFolderTypeChoice()
        {
            // A warning shown in error is closed, so the choice is read from the result.
            bool warned = false;
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    warned = true;
                    open.Close();
                }
            };
            answer.Start();
            using (FrmNewExportToPst wizard = new FrmNewExportToPst("", "messagefolders"))
            {
                Field<CheckBox>(wizard, "chkAllMessageFolders").Checked = true;
                Assert.True((bool)Call(wizard, "ValidateFolderSelection"));
                Assert.Equal(new[] { "messagefoldersrecursive" }, Field<List<string>>(wizard, "folderTypesSelected").ToArray());
            }
            answer.Dispose();
            Assert.False(warned);
        }

        [Fact]
        public void AMonthlyPstTaskOpenedForEditKeepsItsDayOfMonthAndItsMonths()
        {
            // The schedule as the wizards save it beside the task, run on the 15th of January and July.
            ScheduleTaskSettings schedule = new ScheduleTaskSettings { ScheduleTaskName = "Alex monthly" };
            schedule.Triggers.Add(new ScheduleTrigger { ScheduleRunType = ScheduleTaskRunType.Monthly, StartDateTime = new DateTime(2026, 12, 21, 6, 30, 0), DaysOfMonth = "15", SelectedMonths = "JANUARY | JULY" });
            schedule.SaveTaskSettingsToXMLFile(Path.Combine(dir, "data", "Task Settings", "Mail Export", "Alex monthly", "ScheduleDetails.xml"));

            // Each export wizard's edit reads it back by task name into its schedule controls; the day is saved again from the monthly panel's day, and the months from what the months' dialog shows.
            using (FrmNewExportToPst wizard = new FrmNewExportToPst("", "messagefolders"))
            {
                Call(wizard, "LoadScheduleProperties", new ScheduleTaskSettings().LoadScheduleSettings("Alex monthly"));
                Assert.Equal(15m, Field<NumericUpDown>(wizard, "day").Value);
                Assert.Equal("JANUARY | JULY", Field<string>(wizard, "strMonthNumbers"));
            }
            using (frmExportPst wizard = new frmExportPst(""))
            {
                Call(wizard, "LoadScheduleProperties", new ScheduleTaskSettings().LoadScheduleSettings("Alex monthly"));
                Assert.Equal(15m, Field<NumericUpDown>(wizard, "nudNumberOfMins").Value);
                Assert.Equal("JANUARY | JULY", Field<string>(wizard, "_selectedMonths"));
            }
            using (FrmOneDriveExport wizard = new FrmOneDriveExport("", "exportonedrive"))
            {
                Call(wizard, "loadScheduleProperties", new ScheduleTaskSettings().LoadScheduleSettings("Alex monthly"));
                Assert.Equal(15m, Field<NumericUpDown>(wizard, "nmd_dayMonthly").Value);
                Assert.Equal("JANUARY | JULY", Field<string>(wizard, "selectedMonths"));
            }
        }

        [Fact]
        public void TheOutlookProfilePstWizardSavesATaskWithWhatThePstRunnerReads()
        {
            using (frmExportPst wizard = new frmExportPst(""))
            {
                Field<TextBox>(wizard, "txtTaskName").Text = "Alex via Outlook";
                Field<TextBox>(wizard, "txtLogFolderPath").Text = output;
                Field<ComboBox>(wizard, "cmbOutProfile").Text = "Outlook";
                Field<RadioButton>(wizard, "rdoRecipients").Checked = true;
                Field<ListView>(wizard, "lvRecipients").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                // Finish saves the task, then starts PSTTaskRunner.exe beside the program: not beside the test program, so that start throws.
                TargetInvocationException start = Assert.Throws<TargetInvocationException>(() => typeof(frmExportPst).GetMethod("btnFinish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty }));
                Assert.IsType<System.ComponentModel.Win32Exception>(start.InnerException);
            }

            string task = Path.Combine(dir, "data", "Task Settings", "Mail Export", "Alex via Outlook");
            XElement properties = XDocument.Load(Path.Combine(task, "Alex via Outlook.xml")).Descendants("TaskProperties").Single();
            foreach (string name in PstRunnerReads)
                Assert.NotNull(properties.Element(name));
            Assert.Equal("psttosp", (string)properties.Element("TaskType"));
            Assert.Equal("Outlook", (string)properties.Element("RunAs"));
            Assert.Equal("specific", (string)properties.Element("MailBoxType"));
            Assert.Equal(output, (string)properties.Element("ExportLocation"));
            Assert.Contains("alexw@contoso.example", XDocument.Load(Path.Combine(task, "Recipients.xml")).Descendants("smtpAddress").Single().Value);
        }

        [Fact]
        public void APstWizardMailboxThatCannotBeImpersonatedListsNoFoldersOfTheSignedInAccount()
        {
            Mail(Path.Combine(tenant, "mail", "admin@contoso.example", "Inbox", "own.eml"), "Admin's own");
            using (frmExportPst wizard = new frmExportPst(""))
            {
                wizard.onlineUsername = "admin@contoso.example";
                ExchangeService service = Field<ExchangeService>(wizard, "_service");
                service.Credentials = new WebCredentials("admin@contoso.example", "secret");
                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // adelev has no mailbox in the tenant, so impersonating it is refused.
                Set(wizard, "selectedMailboxes", new Dictionary<string, string> { { "alexw@contoso.example", "Alex Wilber" }, { "adelev@contoso.example", "Adele Vance" } });
                Call(wizard, "lodfolders_fordesktopapp", new ExchangeMailExtractor.ExchangeMail());

                TreeNode mailboxes = Field<TreeView>(wizard, "tvMailboxFolders").Nodes[0];
                Assert.Equal(new[] { "Alex Wilber" }, mailboxes.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            }
        }

        [Fact]
        public void TheRecipientsSelectedTogetherAreTheOnesRemoved()
        {
            using (frmExportPst wizard = new frmExportPst(""))
            {
                ListView recipients = Field<ListView>(wizard, "lvRecipients");
                IntPtr handle = recipients.Handle;
                foreach (string user in new[] { "Alex Wilber|alexw", "Megan Bowen|meganb", "Lee Gu|leeg" })
                    recipients.Items.Add(new ListViewItem(new[] { user.Split('|')[0], user.Split('|')[1] + "@contoso.example", "USER" }));
                recipients.Items[0].Selected = true;
                recipients.Items[1].Selected = true;
                Call(wizard, "btnRecRemove_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Lee Gu" }, recipients.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
            }
        }
    }
}
