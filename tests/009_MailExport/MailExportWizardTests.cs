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
using TaskRunner;
using Xunit;

namespace Tests.MailExport
{
    // The mail export wizard (frmMailExport, as the export task manager opens it) saves a task under
    // Task Settings\Mail Export of the data folder that settings.xml names; TaskRunner reads that task as
    // it reads it at its start and, behind its licence check, exports the chosen folder types of the
    // task's mailboxes (EWS stand-in over the tenant folder) to disk, each mail as its .eml file.
    [Collection("ErrorLog")]
    public class MailExportWizardTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "mailwizard-" + Guid.NewGuid().ToString("N"));
        readonly string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config", "settings.xml");
        readonly string saved;
        readonly string tenant;
        readonly string output;

        public MailExportWizardTests()
        {
            tenant = Path.Combine(dir, "tenant");
            output = Path.Combine(dir, "export");
            saved = File.Exists(config) ? File.ReadAllText(config) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            new XDocument(new XElement("Settings", new XElement("AppdataFolder", new XElement("Location", Path.Combine(dir, "data"))))).Save(config);
            string alex = Path.Combine(tenant, "mail", "alexw@contoso.example");
            Mail(Path.Combine(alex, "Inbox", "budget.eml"), "Budget");
            Mail(Path.Combine(alex, "Inbox", "plan.eml"), "Plan");
            Mail(Path.Combine(alex, "Sent Items", "reply.eml"), "RE: Budget");
            Mail(Path.Combine(alex, "Drafts", "draft.eml"), "Not chosen");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Valuestore.UserName = "admin@contoso.example";
            Valuestore.Password = "secret";
            Valuestore.ExportMailBoxLimit = 0;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Valuestore.UserName = null;
            Valuestore.Password = null;
            frmMailExport.checkedNodes.Clear();
            if (saved == null) File.Delete(config); else File.WriteAllText(config, saved);
            Directory.Delete(dir, true);
        }

        static void Mail(string path, string subject)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: " + subject + "\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000\r\n\r\n" + subject + " text.\r\n");
        }

        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(form);
        }

        [Fact]
        public void TheSavedTaskExportsTheChosenFoldersOfItsMailboxToDisk()
        {
            using (frmMailExport wizard = new frmMailExport("", "messagefolders"))
            {
                Field<TextBox>(wizard, "pv").Text = "Alex mail";
                Field<RadioButton>(wizard, "un").Checked = true;
                Field<ListView>(wizard, "we").Items.Add(new ListViewItem(new[] { "Alex Wilber", "alexw@contoso.example", "USER" }));
                CheckedListBox types = Field<CheckedListBox>(wizard, "folderTypes");
                types.SetItemChecked(types.Items.IndexOf("inbox"), true);
                types.SetItemChecked(types.Items.IndexOf("sentitems"), true);
                Field<TextBox>(wizard, "opC3AZ").Text = output;
                // Finish: the task is saved and its runner started (not beside the test program: the start fails and is logged).
                typeof(frmMailExport).GetMethod("finish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, EventArgs.Empty });
            }

            string task = Path.Combine(dir, "data", "Task Settings", "Mail Export", "Alex mail");
            Assert.True(File.Exists(Path.Combine(task, "Alex mail.xml")));

            using (frmMailExportTaskRunner runner = new frmMailExportTaskRunner())
            {
                typeof(frmMailExportTaskRunner).GetField("_TaskName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Alex mail");
                typeof(frmMailExportTaskRunner).GetMethod("LoadTask", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null);
                XmlDetails details = Field<XmlDetails>(runner, "exportDetails");
                Assert.Equal("msgtosp", details.TaskType);
                Assert.Equal(output, details.ExportLocation);
                IntPtr handle = runner.Handle;
                ExchangeService service = new ExchangeService { Credentials = new WebCredentials("admin@contoso.example", "secret"), Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx") };
                runner.RunExchangetoSP(service, details, Field<List<ExchangeFolderMapping>>(runner, "MailSelection"),
                    Field<List<RecipientDetails>>(runner, "SelectedFolderCollection"), Field<List<string>>(runner, "CopyQueryTime"),
                    Field<List<ExchangeItemMapping>>(runner, "ExcludeDeletedItems"), details.ExportLocation);
            }

            string[] files = Directory.GetFiles(Path.Combine(output, "Alex mail"), "*.eml", SearchOption.AllDirectories);
            Assert.Equal(new[] { "Budget", "Plan", "RE: Budget" }, files.Select(f => File.ReadAllLines(f).First(l => l.StartsWith("Subject: ")).Substring(9)).OrderBy(s => s).ToArray());
            Assert.Contains(files, f => f.Contains(Path.DirectorySeparatorChar + "Sent Items" + Path.DirectorySeparatorChar));
        }
    }
}
