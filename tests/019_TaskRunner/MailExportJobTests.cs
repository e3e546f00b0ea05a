using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailArchiver;
using MailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using TaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.TaskRunner
{
    // Behind the licence check, TaskRunner exports the chosen folder types of the task's mailboxes
    // (EWS) into <export location>\<task>\<mailbox>\...: each mail as its MIME .eml file.
    [Collection("ErrorLog")]
    public class MailExportJobTests : IDisposable
    {
        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));
        readonly string output = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        readonly string message = "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: Budget\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000\r\n\r\nThe figures.\r\n";

        public MailExportJobTests()
        {
            string mailbox = Path.Combine(tenant, "mail", "alexw@contoso.example");
            Directory.CreateDirectory(Path.Combine(mailbox, "Inbox"));
            File.WriteAllText(Path.Combine(mailbox, "Inbox", "budget.eml"), message);
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "meganb@contoso.example", "Inbox"));
            File.WriteAllText(Path.Combine(tenant, "mail", "meganb@contoso.example", "Inbox", "other.eml"), message);
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(tenant, true);
            if (Directory.Exists(output)) Directory.Delete(output, true);
        }

        string[] Export(int mailboxLimit, params string[] mailboxes)
        {
            Valuestore.ExportMailBoxLimit = mailboxLimit;
            XmlDetails task = new XmlDetails { TaskType = "msgtosp", SelectedFolderOption = "foldertypes", ExportLocation = output, ExportFileName = "Subject", ItemFilterSettings = "and" };
            ExchangeService service = new ExchangeService { Credentials = new WebCredentials("alexw@contoso.example", "pw"), Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx") };
            using (frmMailExportTaskRunner form = new frmMailExportTaskRunner())
            {
                IntPtr handle = form.Handle;
                Set(form, "_TaskName", "Weekly export");
                Set(form, "logFolder", Path.Combine(output, "log"));
                Set(form, "exportDetails", task);
                Set(form, "exportFolderPath", output);
                form.RunExchangetoSP(service, task, new List<ExchangeFolderMapping>(),
                    mailboxes.Select(m => new RecipientDetails { smtpAddress = m + "||user", displayName = m }).ToList(),
                    new List<string> { "inbox" }, new List<ExchangeItemMapping>(), output);
            }
            string taskFolder = Path.Combine(output, "Weekly export");
            return Directory.Exists(taskFolder) ? Directory.GetFiles(taskFolder, "*.eml", SearchOption.AllDirectories) : new string[0];
        }

        [Fact]
        public void TheInboxOfEachMailboxIsExportedAsEmlFiles()
        {
            string[] files = Export(0, "alexw@contoso.example", "meganb@contoso.example");

            Assert.Equal(2, files.Length);
            string alex = files.Single(f => f.Contains("alexw@contoso.example"));
            Assert.Equal(message, File.ReadAllText(alex));
            // The query times of the run are kept beside the task for the next incremental run.
            Assert.True(File.Exists(Path.Combine(output, "QueryTime.xml")));
        }

        [Fact]
        public void MailboxesPastTheLicenceLimitAreSkipped()
        {
            string[] files = Export(1, "alexw@contoso.example", "meganb@contoso.example");

            Assert.Single(files);
            Assert.Contains("alexw@contoso.example", files[0]);
        }
    }
}
