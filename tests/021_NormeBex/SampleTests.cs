using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using NormeBex;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.NormeBex
{
    // Sample's collectors read the tenant over an Exchange Online PowerShell session and EWS and write
    // their rows into the report database, as the Exchange task runner joins them: recipients first,
    // then the session index of the table, then one call per recipient. The tenant folder, the
    // active error log and Sample's session index are process-wide: these tests share the collection.
    [Collection("ErrorLog")]
    public class SampleTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const string Admin = "admin@contoso.example";
        const string Stamp = "12/14/2026 10:05:00";

        // The tables as the task runner creates them in a SQLite report database.
        const string MailboxGeneralTable = "create table MailboxGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar,"
            + "[Display Name] nvarchar,[Alias] nvarchar,[Initials] nvarchar,[First Name] nvarchar,"
            + "[Last Name] nvarchar,[Office] nvarchar,[Manager] nvarchar,[Assistant Name] nvarchar,"
            + "[Department] nvarchar,[Company] nvarchar,[E-mail] nvarchar(255),[Notes] nvarchar,"
            + "[Web Page] nvarchar,[Phone] nvarchar,[Home Phone] nvarchar,[Mobile Phone] nvarchar,"
            + "[Fax] nvarchar,[Pager] nvarchar,[Other Mobile Phone] nvarchar,[Other Home Phone] nvarchar,"
            + "[Other Telephone] nvarchar,[Other Fax] nvarchar,[Street Address] nvarchar,[State or Province] nvarchar,"
            + "[Postal Code] nvarchar,[Post Office Box] nvarchar,[City] nvarchar,[Country or Region] nvarchar,[Created] nvarchar,[Modified] nvarchar,"
            + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
        const string AttachmentTable = "create table MailboxFolderAttachment([Object Name] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,"
            + "[Attachment Name] nvarchar,[Attachment Extension] nvarchar,[Content Location] nvarchar,[Size] nvarchar,[Last Modified] nvarchar,"
            + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";

        const string ExternalInboxTable = "create table ExternalInboxItem([Object Path] nvarchar,[From] nvarchar,[To] nvarchar,[Subject] nvarchar,"
            + "[Folder Name] nvarchar,[Folder Path] nvarchar,[Item Size (KB)] int,[Has Attachments] nvarchar,[Item Created Date] nvarchar,"
            + "[Item Received Date] nvarchar,[Item Sent Date] nvarchar,[Item Last Modified Name] nvarchar,[Item Last Modified Time] nvarchar,"
            + "[SessionIndex] int, [CurrentDate] datetime)";

        const string MailItemTable = "create table MailItem([Object Path] nvarchar,[E-mail] nvarchar,[Folder Name] nvarchar,[Folder Path] nvarchar,"
            + "[Total Items] nvarchar,[Conversation Topic] nvarchar,[To] nvarchar,[Subject] nvarchar,[Size] nvarchar,[Has Attachments] nvarchar,"
            + "[Created] nvarchar,[Received] nvarchar,[Sent] nvarchar,[Last Modified Name] nvarchar,[Last Modified] nvarchar,"
            + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";

        const string EmptyPublicFolderTable = "create table EmptyPublicFolder([Object Path] nvarchar,[Folder name] nvarchar,[Folder path] nvarchar,[Contact count] nvarchar,"
            + "[Owner count] nvarchar,[Total Size (KB)] nvarchar,[Total number of items] nvarchar,[Created time] nvarchar,[Last modified time] nvarchar,"
            + "[Deleted Items (KB)] nvarchar,[Total number of associated messages] nvarchar,[Total number of deleted items] nvarchar,"
            + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";

        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));
        readonly ErrorLogWriter log;
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public SampleTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "["
                + Mailbox("alexw", "Alex Wilber") + "," + Mailbox("meganb", "Megan Bowen") + "]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "["
                + User("alexw", "Alex", "Wilber", "Sales") + "," + User("meganb", "Megan", "Bowen", "Marketing") + "]");
            string inbox = Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox");
            Directory.CreateDirectory(inbox);
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "meganb@contoso.example", "Inbox"));
            File.WriteAllText(Path.Combine(inbox, "budget.eml"),
                "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: Budget\r\nX-Is-Read: true\r\n"
                + "Date: Mon, 02 Mar 2026 10:00:00 +0000\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n"
                + "--b1\r\nContent-Type: text/plain\r\n\r\nThe figures.\r\n"
                + "--b1\r\nContent-Type: application/pdf; name=\"budget.2026.pdf\"\r\nContent-Disposition: attachment; filename=\"budget.2026.pdf\"\r\n"
                + "Content-Transfer-Encoding: base64\r\n\r\nJVBERi0xLjQK\r\n--b1--\r\n");
            File.WriteAllText(Path.Combine(inbox, "hello.eml"),
                "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: Hello\r\nX-Is-Read: true\r\n"
                + "Date: Mon, 02 Mar 2026 11:00:00 +0000\r\n\r\nNo attachment.\r\n");
            File.WriteAllText(Path.Combine(inbox, "offer.eml"),
                "From: Pat Partner <pat@fabrikam.example>\r\nTo: alexw@contoso.example\r\nSubject: Offer\r\nX-Is-Read: false\r\n"
                + "Date: Tue, 03 Mar 2026 09:00:00 +0000\r\n\r\nOur offer.\r\n");
            File.WriteAllText(Path.Combine(inbox, "old-offer.eml"),
                "From: Pat Partner <pat@fabrikam.example>\r\nTo: alexw@contoso.example\r\nSubject: Old offer\r\nX-Is-Read: false\r\n"
                + "Date: Sun, 01 Feb 2026 09:00:00 +0000\r\n\r\nAn older offer.\r\n");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            Valuestore.UseMFA = false;
            Valuestore.UserName = Admin;
            Valuestore.accessdblocation = Path.Combine(tenant, "DB", "report.sqlite");

            log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ProductName = "Pelvera Office 365 Management Suite ";
            log.ErrorLogPath = Path.Combine(tenant, "Log");

            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Valuestore.accessdblocation));
            Assert.True(Common.ExecuteQuery(MailboxGeneralTable, sql, ole, lite, 2, "Test"));
            Assert.True(Common.ExecuteQuery(AttachmentTable, sql, ole, lite, 2, "Test"));
            Assert.True(Common.ExecuteQuery(ExternalInboxTable, sql, ole, lite, 2, "Test"));
            Assert.True(Common.ExecuteQuery(MailItemTable, sql, ole, lite, 2, "Test"));
        }

        public void Dispose()
        {
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Valuestore.UserName = null;
            Valuestore.accessdblocation = null;
            Valuestore.MailItemDateOption = string.Empty;
            Valuestore.MailItemDateValue = string.Empty;
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string Mailbox(string alias, string name)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + alias + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"WindowsEmailAddress\":\"" + alias + "@contoso.example\","
                + "\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DistinguishedName\":\"CN=" + alias + ",OU=contoso.example\","
                + "\"RecipientTypeDetails\":\"UserMailbox\"}";
        }

        static string User(string alias, string first, string last, string department)
        {
            return "{\"Identity\":\"" + first + " " + last + "\",\"Name\":\"" + alias + "\",\"DisplayName\":\"" + first + " " + last + "\","
                + "\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"WindowsEmailAddress\":\"" + alias + "@contoso.example\","
                + "\"Initials\":\"" + first[0] + last[0] + "\",\"FirstName\":\"" + first + "\",\"LastName\":\"" + last + "\",\"Office\":\"12/1\","
                + "\"Manager\":\"\",\"AssistantName\":\"\",\"Department\":\"" + department + "\",\"Company\":\"Contoso\",\"Notes\":\"\","
                + "\"WebPage\":\"\",\"Phone\":\"+1 555 0100\",\"HomePhone\":\"\",\"MobilePhone\":\"\",\"Fax\":\"\",\"Pager\":\"\","
                + "\"StreetAddress\":\"1 Main St\",\"StateOrProvince\":\"WA\",\"PostalCode\":\"98052\",\"City\":\"Redmond\",\"CountryOrRegion\":\"US\","
                + "\"RecipientType\":\"UserMailbox\",\"WhenCreated\":\"2025-01-10T09:00:00\",\"WhenChanged\":\"2026-02-01T09:00:00\"}";
        }

        Runspace Open(Sample sample)
        {
            Runspace runspace;
            Assert.True(sample.OpenRunspace(Admin, "pw", Url, out runspace, null, null));
            return runspace;
        }

        // The inventory of mailboxes, as the task runner runs it for "mailbox1": every mailbox, then
        // its general properties into MailboxGeneral.
        void RunInventory(Sample sample, Runspace runspace, Dictionary<string, string[]> recipients)
        {
            Sample.GetSessionIndex("MailboxGeneral", sql, ole, lite, 2);
            foreach (KeyValuePair<string, string[]> recipient in recipients)
                sample.GetMailboxGeneral(Admin, "pw", "MailboxGeneral", recipient.Value[1], recipient.Key, runspace, true, sql, ole, lite, 2, Stamp, null);
        }

        DataTable Read(string query)
        {
            DataTable table = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(query, lite))
                adapter.Fill(table);
            return table;
        }

        string LogText()
        {
            return File.Exists(log.ErrorLogFile) ? File.ReadAllText(log.ErrorLogFile) : string.Empty;
        }

        [Fact]
        public void MailboxInventoryOfATwoMailboxTenantIsWrittenToTheReportDatabase()
        {
            Sample sample = new Sample();
            Runspace runspace = Open(sample);
            Dictionary<string, string[]> recipients;
            sample.EnumerateRecipients(Admin, "pw", runspace, out recipients, "mailbox1", null);
            Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" }, recipients.Keys.OrderBy(k => k));
            Assert.Equal("Alex Wilber", recipients["alexw@contoso.example"][0]);

            RunInventory(sample, runspace, recipients);

            DataTable rows = Read("SELECT * FROM MailboxGeneral ORDER BY [E-mail]");
            Assert.Equal(2, rows.Rows.Count);
            DataRow alex = rows.Rows[0];
            Assert.Equal("alexw@contoso.example", alex["Object Path"]);
            Assert.Equal("Alex Wilber", alex["Object Name"]);
            Assert.Equal("Alex Wilber", alex["Display Name"]);
            Assert.Equal("AW", alex["Initials"]);
            Assert.Equal("Sales", alex["Department"]);
            Assert.Equal("Redmond", alex["City"]);
            Assert.Equal(DBNull.Value, alex["Alias"]);
            Assert.Equal(Stamp, alex["Timestamp"]);
            Assert.Equal(1, Convert.ToInt32(alex["SessionIndex"]));
            Assert.NotEqual(DBNull.Value, alex["CurrentDate"]);
            Assert.Equal("Marketing", rows.Rows[1]["Department"]);

            // A second run is the next session: its rows are told apart by SessionIndex.
            RunInventory(sample, runspace, recipients);
            Assert.Equal(2, Read("SELECT * FROM MailboxGeneral WHERE [SessionIndex] = 2").Rows.Count);
            Assert.Equal(2, Valuestore.MailItemReportSessionIndex);
            runspace.Dispose();
        }

        [Fact]
        public void AttachmentsOfAMailboxAreListedOverEws()
        {
            Sample sample = new Sample();
            Sample.GetSessionIndex("MailboxFolderAttachment", sql, ole, lite, 2);

            sample.GetMailboxFolderAttachments(Admin, "pw", "MailboxFolderAttachment", "CN=alexw", "alexw@contoso.example", "Alex Wilber", null, sql, ole, lite, 2, Stamp).Wait();

            DataTable rows = Read("SELECT * FROM MailboxFolderAttachment");
            DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
            Assert.Equal("Alex Wilber", row["Object Name"]);
            Assert.Equal("Inbox", row["Folder Name"]);
            Assert.Equal("budget.2026.pdf", row["Attachment Name"]);
            Assert.Equal("pdf", row["Attachment Extension"]);
        }

        [Fact]
        public void ExternalInboxItemsInTheChosenDatesAreWrittenToTheReportDatabase()
        {
            Valuestore.MailItemDateOption = "on or after";
            Valuestore.MailItemDateValue = "03/01/2026";

            new Sample().GetExternalInboxItems(Admin, "pw", "ExternalInboxItem", "alexw@contoso.example", "CN=alexw").Wait();

            // Mail from the tenant's own domain and mail before the date are left out.
            DataRow row = Assert.Single(Read("SELECT * FROM ExternalInboxItem").Rows.Cast<DataRow>());
            Assert.Equal("pat@fabrikam.example", row["From"]);
            Assert.Equal("alexw@contoso.example", row["To"]);
            Assert.Equal("Offer", row["Subject"]);
            Assert.Equal("CN=alexw", row["Object Path"]);
            Assert.Equal("Inbox", row["Folder Name"]);
        }

        [Fact]
        public void AMailboxThatCannotBeImpersonatedIsSkippedNotFilledWithTheSignedInAccountsMail()
        {
            Directory.Delete(Path.Combine(tenant, "mail", "alexw@contoso.example"), true);
            string own = Path.Combine(tenant, "mail", Admin, "Inbox");
            Directory.CreateDirectory(own);
            File.WriteAllText(Path.Combine(own, "own.eml"), "From: Pat Partner <pat@fabrikam.example>\r\nTo: " + Admin
                + "\r\nSubject: Admin's own offer\r\nDate: Wed, 04 Mar 2026 09:00:00 +0000\r\n\r\nAn offer.\r\n");
            Valuestore.MailItemDateOption = "on or after";
            Valuestore.MailItemDateValue = "03/01/2026";

            new Sample().GetExternalInboxItems(Admin, "pw", "ExternalInboxItem", "alexw@contoso.example", "CN=alexw").Wait();

            Assert.Empty(Read("SELECT * FROM ExternalInboxItem").Rows);
        }

        [Fact]
        public void APostInAnInboxSubfolderDoesNotStopTheExternalInboxReport()
        {
            string projects = Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox", "Projects");
            Directory.CreateDirectory(projects);
            File.WriteAllText(Path.Combine(projects, "note.eml"), "From: Megan Bowen <meganb@contoso.example>\r\nSubject: Project note\r\n"
                + "Date: Wed, 04 Mar 2026 09:00:00 +0000\r\nX-Item-Class: IPM.Post\r\n\r\nA note.\r\n");
            Valuestore.MailItemDateOption = "on or after";
            Valuestore.MailItemDateValue = "03/01/2026";

            new Sample().GetExternalInboxItems(Admin, "pw", "ExternalInboxItem", "alexw@contoso.example", "CN=alexw").Wait();

            DataRow row = Assert.Single(Read("SELECT * FROM ExternalInboxItem").Rows.Cast<DataRow>());
            Assert.Equal("Offer", row["Subject"]);
        }

        [Fact]
        public void TheLast7DaysOptionLeavesOlderExternalMailOut()
        {
            File.WriteAllText(Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox", "recent.eml"),
                "From: Pat Partner <pat@fabrikam.example>\r\nTo: alexw@contoso.example\r\nSubject: Recent offer\r\nX-Is-Read: false\r\n"
                + "Date: " + DateTime.UtcNow.AddDays(-2).ToString("r", System.Globalization.CultureInfo.InvariantCulture) + "\r\n\r\nA new offer.\r\n");
            Valuestore.MailItemDateOption = "last 7 days";

            new Sample().GetExternalInboxItems(Admin, "pw", "ExternalInboxItem", "alexw@contoso.example", "CN=alexw").Wait();

            DataRow row = Assert.Single(Read("SELECT * FROM ExternalInboxItem").Rows.Cast<DataRow>());
            Assert.Equal("Recent offer", row["Subject"]);
        }

        [Fact]
        public void TheLast3MonthsOptionLeavesOlderExternalMailOut()
        {
            DateTime thisMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 9, 0, 0, DateTimeKind.Utc);
            foreach (string[] mail in new[] { new[] { "recent", "Recent offer", thisMonth.AddMonths(-2).AddDays(14).ToString("r") },
                new[] { "stale", "Stale offer", thisMonth.AddYears(-1).ToString("r") } })
                File.WriteAllText(Path.Combine(tenant, "mail", "alexw@contoso.example", "Inbox", mail[0] + ".eml"), "From: Pat Partner <pat@fabrikam.example>\r\n"
                    + "To: alexw@contoso.example\r\nSubject: " + mail[1] + "\r\nX-Is-Read: false\r\nDate: " + mail[2] + "\r\n\r\nAn offer.\r\n");
            Valuestore.MailItemDateOption = "Last 3 Months";

            new Sample().GetExternalInboxItems(Admin, "pw", "ExternalInboxItem", "alexw@contoso.example", "CN=alexw").Wait();

            string[] subjects = Read("SELECT * FROM ExternalInboxItem").Rows.Cast<DataRow>().Select(r => (string)r["Subject"]).ToArray();
            Assert.Contains("Recent offer", subjects);
            Assert.DoesNotContain("Stale offer", subjects);
        }

        [Fact]
        public void SharedMailboxesAreCreatedFromACsvWithLineFeedsAndNoFinalLineBreak()
        {
            string csv = Path.Combine(tenant, "shared.csv");
            File.WriteAllText(csv, "Name,DisplayName\nsupport,Support Desk\nhelp,Help Desk");
            Sample sample = new Sample();
            Runspace runspace = Open(sample);

            sample.CreateSharedMailboxes(Admin, "pw", "SharedMailbox", runspace, sql, ole, lite, 2, Stamp, csv, "", "", "", null, null, null);

            var names = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json"))).Select(m => (string)m["Name"]);
            Assert.Contains("support", names);
            Assert.Contains("help", names);
            runspace.Dispose();
        }

        [Fact]
        public void APublicFolderOfMoreThan32767ItemsIsNotReportedEmpty()
        {
            File.WriteAllText(Path.Combine(tenant, "publicfolders.json"), "[" + PublicFolder("Archive", "50 MB (52,428,800 bytes)", 40000) + ","
                + PublicFolder("Unused", "0 B (0 bytes)", 0) + "]");
            Assert.True(Common.ExecuteQuery(EmptyPublicFolderTable, sql, ole, lite, 2, "Test"));
            Sample sample = new Sample();
            Runspace runspace = Open(sample);
            Sample.GetSessionIndex("EmptyPublicFolder", sql, ole, lite, 2);

            foreach (string folder in new[] { "\\Archive", "\\Unused" })
                sample.GetEmptyPublicFolder(Admin, "pw", "EmptyPublicFolder", folder, folder, runspace, sql, ole, lite, 2, Stamp, null);

            DataRow row = Assert.Single(Read("SELECT * FROM EmptyPublicFolder").Rows.Cast<DataRow>());
            Assert.Equal("Unused", row["Folder name"]);
            runspace.Dispose();
        }

        [Fact]
        public void ThePublicFolderUserReportOfTheLocalFileDatabaseListsAFoldersUsers()
        {
            File.WriteAllText(Path.Combine(tenant, "publicfolders.json"), "[{\"Identity\":\"Projects\",\"Name\":\"Projects\","
                + "\"ClientPermissions\":[{\"User\":\"Megan Bowen\",\"AccessRights\":[\"Owner\"],\"FolderName\":\"Projects\"}]}]");
            Assert.True(Common.ExecuteQuery("create table PublicFoldersPath([Folder Path] nvarchar,[Folder Name] nvarchar)", sql, ole, lite, 2, "Test"));
            Assert.True(Common.ExecuteQuery("create table ManagerPubFoldSecurityReport([Account Name] nvarchar(3096),[Folder Name] nvarchar,[Folder Path] nvarchar(3096),"
                + "[Identity] nvarchar,[User E-mail Address] nvarchar,[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)", sql, ole, lite, 2, "Test"));
            short dbType = MailboxCategory.DBType;
            MailboxCategory.DBType = 2;
            Sample sample = new Sample();
            Runspace runspace = Open(sample);
            try
            {
                Sample.GetSessionIndex("ManagerPubFoldSecurityReport", sql, ole, lite, 2);
                sample.GetPublicFolderMailboxUserReport(Admin, "pw", "ManagerPubFoldSecurityReport", "", "", runspace, sql, ole, lite, 2, Stamp, null);
            }
            finally
            {
                MailboxCategory.DBType = dbType;
                runspace.Dispose();
            }

            DataRow row = Assert.Single(Read("SELECT * FROM ManagerPubFoldSecurityReport").Rows.Cast<DataRow>());
            Assert.Equal("Megan Bowen", row["Account Name"]);
            Assert.Equal("Projects", row["Folder Name"]);
        }

        static string PublicFolder(string name, string size, int items)
        {
            return "{\"Identity\":\"\\\\" + name + "\",\"Name\":\"" + name + "\",\"Statistics\":{\"TotalItemSize\":\"" + size + "\",\"ItemCount\":" + items + ","
                + "\"TotalDeletedItemSize\":\"0 B (0 bytes)\",\"AssociatedItemCount\":0,\"DeletedItemCount\":0,\"ContactCount\":0,\"OwnerCount\":1,"
                + "\"CreationTime\":\"2025-01-10T09:00:00\",\"LastModificationTime\":\"2026-02-01T09:00:00\"}}";
        }

        [Fact]
        public void UnreadMailItemsOfAMailboxAreWrittenToTheReportDatabase()
        {
            Valuestore.MailItemDateOption = "Anytime";

            new Sample().GetMailItems(Admin, "pw", "MailItem", "Alex Wilber", "CN=alexw", "alexw@contoso.example", "MI2", sql, null, null, ole, lite, 2, Stamp).Wait();

            DataTable rows = Read("SELECT * FROM MailItem WHERE [Folder Name] = 'Inbox' ORDER BY [Subject]");
            Assert.Equal(new[] { "Offer", "Old offer" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Subject"]));
            Assert.Equal("alexw@contoso.example", rows.Rows[0]["E-mail"]);
            Assert.Equal("2", rows.Rows[0]["Total Items"]);
            Assert.Equal(Stamp, rows.Rows[0]["Timestamp"]);
            // A folder without such items is listed once, with a count of 0.
            DataRow junk = Assert.Single(Read("SELECT * FROM MailItem WHERE [Folder Name] <> 'Inbox'").Rows.Cast<DataRow>());
            Assert.Equal("Junk Email", junk["Folder Name"]);
            Assert.Equal("0", junk["Total Items"]);
            Assert.Equal("", junk["Subject"]);
        }

        [Fact]
        public void MailboxPermissionJobOfTheStatusWindowGrantsFullAccess()
        {
            // As the mailbox permission wizard hands its job over (FunctionsOfMA.GetData): the
            // status window runs it and closes.
            var mailboxes = new Dictionary<string, string[]> { { "alexw@contoso.example", new[] { "Alex Wilber", "CN=alexw", "alexw", "Alex Wilber" } } };
            var users = new Dictionary<string, string[]> { { "meganb@contoso.example", new[] { "Users" } } };

            // The window's worker reports its end on a pool thread, not to the test runner's threads,
            // which this waiting test may hold (as the 008 and 013 status window tests do).
            Workers.OnPoolContext(() => MailboxCategory.GetParameters("contoso", Url, Admin, "pw", "", "", "", 0, 2, Valuestore.accessdblocation, "MP1", "Mailbox Permissions", "Mailbox Permissions",
                false, true, mailboxes, null, null, "", DateTime.Now, DateTime.Now, Stamp, "", "", "", "", null, null,
                false, true, false, users, "", null, true, false, null, "", null));

            Assert.False(MailboxCategory.blnCancel);
            var alex = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json"))).First(m => (string)m["Alias"] == "alexw");
            var entry = Assert.Single(alex["MailboxPermissions"]);
            Assert.Equal("meganb@contoso.example", (string)entry["User"]);
            Assert.Contains("FullAccess", entry["AccessRights"].Select(r => (string)r));
        }

        [Fact]
        public void AMailboxThatIsNotThereAddsNoRowAndIsLogged()
        {
            Sample sample = new Sample();
            Runspace runspace = Open(sample);
            var recipients = new Dictionary<string, string[]> { { "nobody@contoso.example", new[] { "Nobody", "CN=nobody", "nobody", "Nobody" } } };

            RunInventory(sample, runspace, recipients);
            sample.GetMailboxFolderAttachments(Admin, "pw", "MailboxFolderAttachment", "CN=nobody", "nobody@contoso.example", "Nobody", null, sql, ole, lite, 2, Stamp).Wait();

            Assert.Empty(Read("SELECT * FROM MailboxGeneral").Rows);
            Assert.Empty(Read("SELECT * FROM MailboxFolderAttachment").Rows);
            // EWS names the mailbox it could not reach.
            Assert.Contains("ConnectExchService\tnobody@contoso.example::", LogText());
            runspace.Dispose();
        }

        [Fact]
        public void NoSessionOpensWithoutTheTenant()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", Path.Combine(tenant, "missing"));
            Runspace runspace;

            Assert.False(new Sample().OpenRunspace(Admin, "pw", Url, out runspace, null, null));

            Assert.Contains("OpenRunspace-PSRemotingTransportException", LogText());
        }
    }
}
