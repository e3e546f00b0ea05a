using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using PSTTaskRunner;
using Xunit;

using static Tests.Private;
namespace Tests.PSTTaskRunner
{
    // PSTTaskRunner.exe is started with the task name; its load asks the licence evaluator first, which
    // refuses, so the run ends there. Behind the check, the task's mailboxes (EWS) are exported folder by
    // folder into <export location>\<task>\<mailbox>.pst (the PST writer's stand-in keeps a PST as a
    // folder of .eml files), and the written items are listed in the task's ExportedFiles.csv.
    [Collection("ErrorLog")]
    public class PSTRunnerTests : IDisposable
    {
        const string TaskName = "Weekly PST";
        readonly TestTenant testTenant = new TestTenant("pst");
        readonly SettingsXml settingsXml;
        string TaskFolder { get { return Path.Combine(testTenant.Dir, "data", "Task Settings", "Mail Export", TaskName); } }
        string Output { get { return Path.Combine(testTenant.Dir, "export"); } }

        public PSTRunnerTests()
        {
            foreach (string user in new[] { "alexw", "meganb" })
            {
                string inbox = Path.Combine(testTenant.Dir, "tenant", "mail", user + "@contoso.example", "Inbox");
                Directory.CreateDirectory(inbox);
                File.WriteAllText(Path.Combine(inbox, "budget.eml"), "From: Megan Bowen <meganb@contoso.example>\r\nTo: " + user
                    + "@contoso.example\r\nSubject: Budget for " + user + "\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000\r\n\r\nThe figures.\r\n");
            }
            Directory.CreateDirectory(TaskFolder);
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"));
        }

        public void Dispose()
        {
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        // As the load runs it after reading the task: the form's thread answers the progress calls.
        void Export(int mailboxLimit, string folderType = "inbox", params ExchangeItemMapping[] rules)
        {
            Valuestore.ExportMailBoxLimit = mailboxLimit;
            XmlDetails task = new XmlDetails { TaskType = "msgtopst", SelectedFolderOption = "foldertypes", ExportLocation = Output, OnlineUserName = "admin@contoso.example", ItemFilterSettings = "and" };
            ExchangeService service = new ExchangeService { Credentials = new WebCredentials("admin@contoso.example", "pw"), Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx") };
            using (PSTRunner form = new PSTRunner())
            {
                IntPtr handle = form.Handle;
                form._TaskName = TaskName;
                form.logFolder = Path.Combine(TaskFolder, "Task History", "run");
                Set(form, "exportSettings", task);
                Set(form, "queryTimeFolder", TaskFolder);
                List<RecipientDetails> mailboxes = new[] { "alexw", "meganb" }.Select(m => new RecipientDetails { smtpAddress = m + "@contoso.example||user", displayName = m }).ToList();
                System.Threading.Tasks.Task run = System.Threading.Tasks.Task.Run(() => form.RunExchangetoSP(service, task, new List<ExchangeFolderMapping>(), mailboxes, new List<string> { folderType }, rules.ToList(), Output));
                Workers.Pump(run);
            }
        }

        string[] Messages(string mailbox)
        {
            string pst = Path.Combine(Output, TaskName, mailbox + "@contoso.example", "Inbox");
            return Directory.Exists(pst) ? Directory.GetFiles(pst, "*.eml") : new string[0];
        }

        [Fact]
        public void EachMailboxIsWrittenToItsPstOnceAcrossRuns()
        {
            Export(0);

            foreach (string user in new[] { "alexw", "meganb" })
                Assert.Contains("Subject: Budget for " + user, File.ReadAllText(Messages(user).Single()));
            Assert.Equal(3, File.ReadAllLines(Path.Combine(TaskFolder, "ExportedFiles.csv")).Length);
            Assert.True(File.Exists(Path.Combine(TaskFolder, "QueryTime.xml")));

            // The next run finds both items in ExportedFiles.csv: nothing is written twice.
            Export(0);
            Assert.Single(Messages("alexw"));
            Assert.Single(Messages("meganb"));
        }

        [Fact]
        public void MailboxesPastTheLicenceLimitAreSkipped()
        {
            Export(1);

            Assert.Single(Messages("alexw"));
            Assert.Empty(Messages("meganb"));
        }

        [Fact]
        public void AMailboxThatCannotBeImpersonatedIsSkippedNotFilledWithTheSignedInAccountsMail()
        {
            Directory.Delete(Path.Combine(testTenant.Dir, "tenant", "mail", "meganb@contoso.example"), true);
            AddMail("admin", "Inbox", "own.eml", "Subject: Admin's own mail\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000");

            Export(0);

            Assert.Single(Messages("alexw"));
            Assert.Empty(Messages("meganb"));
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.ExportMailBoxLimit = 5;

            typeof(PSTRunner).Assembly.EntryPoint.Invoke(null, null);

            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.ExportMailBoxLimit);
            Assert.False(Directory.Exists(Output));
        }

        void AddMail(string user, string folder, string name, string headers)
        {
            string path = Path.Combine(testTenant.Dir, "tenant", "mail", user + "@contoso.example", folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name), "From: Megan Bowen <meganb@contoso.example>\r\nTo: " + user + "@contoso.example\r\n" + headers + "\r\n\r\nText.\r\n");
        }

        [Fact]
        public void ASubjectRuleOtherThanContainsKeepsOnlyTheMatchingMail()
        {
            AddMail("alexw", "Inbox", "lunch.eml", "Subject: Lunch\r\nDate: Tue, 03 Mar 2026 10:00:00 +0000");

            Export(0, "inbox", new ExchangeItemMapping { property = "subject", condition = "equals", value = "Budget" });

            Assert.Contains("Subject: Budget for alexw", File.ReadAllText(Messages("alexw").Single()));
        }

        [Fact]
        public void AReceivedYesterdayRuleKeepsYesterdaysMailWhereTheDateSeparatorIsNotASlash()
        {
            string yesterday = DateTime.Now.Date.AddDays(-1).AddHours(12).ToString("ddd, d MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture);
            AddMail("alexw", "Inbox", "minutes.eml", "Subject: Minutes\r\nDate: " + yesterday);
            CultureInfo culture = CultureInfo.CurrentCulture, threads = CultureInfo.DefaultThreadCurrentCulture;
            try
            {
                // Finnish regional settings write dates as 03.02.2026 and times as 00.00.00.
                CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fi-FI");
                Export(0, "inbox", new ExchangeItemMapping { property = "received", condition = "yesterday", value = "" });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = threads;
            }

            Assert.Contains("Subject: Minutes", File.ReadAllText(Messages("alexw").Single()));
        }

        [Fact]
        public void AReceivedOnOrBeforeRuleKeepsMailReceivedDuringTheChosenDay()
        {
            AddMail("alexw", "Inbox", "lunch.eml", "Subject: Lunch\r\nDate: Tue, 03 Mar 2026 10:00:00 +0000");

            // The wizard writes the chosen date at midnight: budget.eml came at 10:00 on 2 March.
            Export(0, "inbox", new ExchangeItemMapping { property = "received", condition = "On or before", value = "03/02/2026 00:00:00" });

            Assert.Contains("Subject: Budget for alexw", File.ReadAllText(Messages("alexw").Single()));
        }

        [Fact]
        public void ARecurringAppointmentWithoutAnEndIsWrittenToThePst()
        {
            AddMail("alexw", "Calendar", "standup.eml", "Subject: Stand-up\r\nDate: Mon, 02 Mar 2026 08:00:00 +0000\r\nX-Item-Class: IPM.Appointment\r\n"
                + "X-Start: Mon, 02 Mar 2026 09:00:00 +0000\r\nX-End: Mon, 02 Mar 2026 09:15:00 +0000\r\nX-Recurrence: Daily;Interval=1;Start=2026-03-02T00:00:00");

            Export(0, "calendar");

            Assert.Single(Directory.GetFiles(Path.Combine(Output, TaskName), "*.xml", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("Stand-up"));
        }
    }
}
