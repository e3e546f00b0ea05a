using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IxneVio.Deprovision_Users;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using Xunit;
using Runner = DeprovisionTaskRunner.DeprovisionTaskRunner;

namespace Tests.DeprovisionTaskRunner
{
    // The de-provision runner is started with a task name; its form checks the licence first and
    // closes when it is refused (the evaluator always refuses), so its program ends there. Behind
    // the check, DoWork runs the task's chosen steps for each listed user against Exchange Online
    // (here the PowerShell stand-in over a small tenant folder). The tenant folder, the error log
    // and the licence globals are process-wide: these tests share the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class DeprovisionTaskRunnerTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly string tenant = Path.Combine(Path.GetTempPath(), "deprov-" + Guid.NewGuid().ToString("N"));

        public DeprovisionTaskRunnerTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"Admins\":[\"" + Admin + "\"]}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[{\"Identity\":\"Alex Wilber\",\"Name\":\"Alex Wilber\",\"Alias\":\"alexw\","
                + "\"DisplayName\":\"Alex Wilber\",\"PrimarySmtpAddress\":\"alexw@contoso.example\",\"UserPrincipalName\":\"alexw@contoso.example\","
                + "\"RecipientTypeDetails\":\"UserMailbox\",\"ForwardingSmtpAddress\":\"smtp:old@fabrikam.example\",\"MailboxPermissions\":[]}]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"Identity\":\"Alex Wilber\",\"Name\":\"Alex Wilber\",\"DisplayName\":\"Alex Wilber\","
                + "\"UserPrincipalName\":\"alexw@contoso.example\",\"WindowsEmailAddress\":\"alexw@contoso.example\",\"RecipientType\":\"UserMailbox\"},"
                + "{\"Identity\":\"Admin\",\"Name\":\"Admin\",\"UserPrincipalName\":\"" + Admin + "\",\"RecipientType\":\"User\"}]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", tenant);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile).ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        // As the form's background worker runs it: on a pool thread, away from the form's thread.
        static void RunWorker(Runner form)
        {
            System.Threading.Tasks.Task.Run(() => form.bgWorker_DoWork(null, null)).Wait();
        }

        [Fact]
        public void StartEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.MgrRecordsLimit = 5;
            Valuestore.MgrMailboxLimit = 5;

            // As the main program starts it: the program with the quoted task name.
            typeof(Runner).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "De-provision_Task_1" } });

            Assert.True(SPProduct.gblnEvalExpired);
            Assert.Equal(0, Valuestore.MgrRecordsLimit);
            Assert.Equal(0, Valuestore.MgrMailboxLimit);
            // The form closed itself at the check: no task was read, no run started.
            Runner form = new Runner();
            Assert.True(form.IsDisposed);
            Assert.False(form.CheckEval(false, "Office 365 Manager", "6.2"));
            Assert.Equal(string.Empty, form._TaskName);
        }

        [Fact]
        public void ChosenMailboxStepsReachTheTenant()
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));
            Runner form = new Runner();
            XmlDetails details = new XmlDetails
            {
                OnlineUserName = Admin,
                GrantFullAccessToUserForAdminChecked = true,
                GrantFullAccesstoRunAsAccount = Admin,
                StopEmailForwardAddress = true,
            };
            typeof(Runner).GetField("taskDetails", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, details);
            form.lstUserDeprovsion.Add("alexw@contoso.example");

            RunWorker(form);

            JObject mailbox = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json")))[0];
            Assert.Contains(mailbox["MailboxPermissions"], p => (string)p["User"] == Admin && p["AccessRights"].Any(r => (string)r == "FullAccess"));
            Assert.True(string.IsNullOrEmpty((string)mailbox["ForwardingSmtpAddress"]));
        }

        [Fact]
        public void TheUserLeavesARoleGroupThatListsTheAddressInOtherLetterCase()
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));
            // The mailbox's address is stored with capitals; the task lists it in lower case.
            string mailboxes = Path.Combine(tenant, "mailboxes.json");
            File.WriteAllText(mailboxes, File.ReadAllText(mailboxes).Replace("\"PrimarySmtpAddress\":\"alexw@", "\"PrimarySmtpAddress\":\"AlexW@"));
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "[{\"Name\":\"Recipient Management\",\"DisplayName\":\"Recipient Management\",\"RecipientTypeDetails\":\"RoleGroup\",\"Members\":[\"AlexW@contoso.example\"]}]");
            Runner form = new Runner();
            XmlDetails details = new XmlDetails { OnlineUserName = Admin, RemoveUserFromAdminRoleChecked = true };
            typeof(Runner).GetField("taskDetails", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, details);
            form.lstUserDeprovsion.Add("alexw@contoso.example");

            RunWorker(form);

            JObject group = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(tenant, "groups.json")))[0];
            Assert.Empty(group["Members"]);
        }

        [Fact]
        public void IncomingMailIsForwardedToTheTargetListedForThatUser()
        {
            Assert.True(ProfileManagerBase.AddProfile(Admin, "S3cret!"));
            Runner form = new Runner();
            XmlDetails details = new XmlDetails { OnlineUserName = Admin, ForwardEmailAddressChecked = true };
            typeof(Runner).GetField("taskDetails", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, details);
            form.lstUserDeprovsion.Add("alexw@contoso.example");
            // Targets are keyed by the de-provisioned address: another user's target is not used.
            form.ForwardColl.Add("other@contoso.example", new[] { "wrong@contoso.example" });
            form.ForwardColl.Add("alexw@contoso.example", new[] { "manager@contoso.example" });

            RunWorker(form);

            JObject mailbox = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json")))[0];
            Assert.Equal("manager@contoso.example", (string)mailbox["ForwardingSmtpAddress"]);
        }
    }
}
