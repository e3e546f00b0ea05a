using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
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

        bool saveMetadata;
        List<string> folderTypes = new List<string> { "inbox" };
        List<ExchangeItemMapping> rules = new List<ExchangeItemMapping>();

        string[] Export(int mailboxLimit, params string[] mailboxes)
        {
            Valuestore.ExportMailBoxLimit = mailboxLimit;
            XmlDetails task = new XmlDetails { TaskType = "msgtosp", SelectedFolderOption = "foldertypes", ExportLocation = output, ExportFileName = "Subject", ExportContactName = "Subject", ItemFilterSettings = "and", SaveMetadata = saveMetadata };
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
                    folderTypes, rules, output);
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

        [Fact]
        public void AMailboxThatCannotBeImpersonatedIsSkippedNotFilledWithTheSignedInAccountsMail()
        {
            string[] files = Export(0, "alexw@contoso.example", "adelev@contoso.example");

            Assert.Single(files);
            Assert.Contains("alexw@contoso.example", files[0]);
        }

        // The rows of a metadata sheet below its caption row, by column caption.
        static List<Dictionary<string, string>> Metadata(string file)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(file, false))
            {
                List<string[]> rows = doc.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToList();
                int head = rows.FindIndex(r => r.Contains("ItemSize (KB)"));
                return rows.Skip(head + 1).Select(r => rows[head].Select((name, i) => new { name, value = r[i] }).ToDictionary(c => c.name, c => c.value)).ToList();
            }
        }

        [Fact]
        public void TheMetadataSheetsGiveTheSizeInKilobytesAndTheContactsFullName()
        {
            string mailbox = Path.Combine(tenant, "mail", "alexw@contoso.example");
            string report = Path.Combine(mailbox, "Inbox", "report.eml");
            File.WriteAllText(report, message.Replace("Budget", "Report").Replace("The figures.", new string('x', 5000)));
            Directory.CreateDirectory(Path.Combine(mailbox, "Contacts"));
            File.WriteAllText(Path.Combine(mailbox, "Contacts", "megan.eml"), "X-Item-Class: IPM.Contact\r\nSubject: Megan Bowen\r\nX-GivenName: Megan\r\nX-Surname: Bowen\r\n\r\n");
            saveMetadata = true;
            folderTypes.Add("contacts");

            Export(0, "alexw@contoso.example");

            string exported = Path.Combine(output, "Weekly export", "alexw@contoso.example");
            List<Dictionary<string, string>> mails = Metadata(Path.Combine(exported, "Inbox", "alexw@contoso.example_Inbox_Metadata.xlsx"));
            Assert.Equal((new FileInfo(report).Length / 1024).ToString(), mails.Single(m => m["Subject"] == "Report")["ItemSize (KB)"]);
            Assert.Equal("Megan Bowen", Metadata(Path.Combine(exported, "Contacts", "alexw@contoso.example_Contacts_Metadata.xlsx")).Single()["Full Name"]);
        }

        [Fact]
        public void AReceivedYesterdayRuleKeepsYesterdaysMailWhereTheDateSeparatorIsNotASlash()
        {
            string yesterday = DateTime.Now.Date.AddDays(-1).AddHours(12).ToString("ddd, d MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture);
            File.WriteAllText(Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox", "minutes.eml"), message.Replace("Budget", "Minutes").Replace("Mon, 02 Mar 2026 10:00:00 +0000", yesterday));
            rules.Add(new ExchangeItemMapping { property = "received", condition = "yesterday", value = "" });
            CultureInfo culture = CultureInfo.CurrentCulture, threads = CultureInfo.DefaultThreadCurrentCulture;
            string[] files;
            try
            {
                // Finnish regional settings write dates as 03.02.2026 and times as 00.00.00.
                CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fi-FI");
                files = Export(0, "alexw@contoso.example");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = threads;
            }

            Assert.Contains("Subject: Minutes", File.ReadAllText(files.Single()));
        }

        [Fact]
        public void AReceivedOnOrBeforeRuleKeepsMailReceivedDuringTheChosenDay()
        {
            File.WriteAllText(Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox", "lunch.eml"), message.Replace("Budget", "Lunch").Replace("Mon, 02 Mar 2026", "Tue, 03 Mar 2026"));
            // The wizard writes the chosen date at midnight: budget.eml came at 10:00 on 2 March.
            rules.Add(new ExchangeItemMapping { property = "received", condition = "On or before", value = "03/02/2026 00:00:00" });

            string[] files = Export(0, "alexw@contoso.example");

            Assert.Contains("Subject: Budget", File.ReadAllText(files.Single()));
        }
    }
}
