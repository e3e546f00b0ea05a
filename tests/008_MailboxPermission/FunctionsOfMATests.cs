using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using MailboxPermission;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.MailboxPermission
{
    // Every wizard of the mailbox permission tool runs the same chain (MainWindow.SetInfoForUsers):
    // the report's tables are cleared and created in the report database, then GetData hands the
    // choices to the data collection module, whose status window makes the change in Exchange Online
    // (here the PowerShell stand-in over a small tenant folder). The tenant folder, the error log and
    // the job's statics are process-wide: these tests share the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class FunctionsOfMATests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const string Admin = "admin@contoso.example";

        readonly string tenant = Path.Combine(Path.GetTempPath(), "mbperm-" + Guid.NewGuid().ToString("N"));
        readonly string database;
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public FunctionsOfMATests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + Mailbox("sales", "Sales", "SharedMailbox") + "," + Mailbox("alexw", "Alex Wilber", "UserMailbox") + "]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"Identity\":\"Alex Wilber\",\"Name\":\"Alex Wilber\",\"DisplayName\":\"Alex Wilber\","
                + "\"UserPrincipalName\":\"alexw@contoso.example\",\"WindowsEmailAddress\":\"alexw@contoso.example\",\"RecipientType\":\"UserMailbox\"}]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
            database = Path.Combine(tenant, "DB", "report.sqlite");
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, (short)Enumerators.DBTypes.SQLiteDB, "Test", database));
        }

        public void Dispose()
        {
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string Mailbox(string alias, string name, string type)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"UserPrincipalName\":\"" + alias + "@contoso.example\","
                + "\"RecipientTypeDetails\":\"" + type + "\",\"GrantSendOnBehalfTo\":[],\"MailboxPermissions\":[],\"RecipientPermissions\":[]}";
        }

        static JObject StoredMailbox(string tenant, string alias)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json"))).Cast<JObject>()
                .Single(m => (string)m["Alias"] == alias);
        }

        [Fact]
        public void GrantingFullAccessAndSendAsOnASharedMailboxReachesTheTenant()
        {
            // As the Mailbox Permissions wizard (MP1) runs it for one picked mailbox and one user.
            FunctionsOfMA fn = new FunctionsOfMA();
            fn.ClearData("MP1", "Mailbox Permissions", "Set Mailbox Permissions", sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB);
            List<string> tables;
            FunctionsOfMA.GetTableNames("MP1", "Mailbox Permissions", "Set Mailbox Permissions", out tables);
            foreach (string table in tables)
                fn.CheckAndCreateTable(table, sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB, "");
            Assert.True(Common.DoesTableExistInDatabase("SetMailboxPermission", sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB));

            var mailboxes = new Dictionary<string, string[]> { { "Sales", new[] { "sales@contoso.example", "CN=Sales", "sales", "Sales" } } };
            var users = new Dictionary<string, string[]> { { "Alex Wilber", new[] { "Users" } } };
            Valuestore.accessdblocation = database;
            Workers.OnPoolContext(() => fn.GetData("contoso", Url, Admin, "pw", "", "", "", 0, (short)Enumerators.DBTypes.SQLiteDB, "MP1", "Mailbox Permissions", "Set Mailbox Permissions",
                false, true, mailboxes, null, null, "", DateTime.Now, DateTime.Now, DateTime.Now.ToString(), "", "", "", "", null, null,
                true, true, false, users, null, null, true, false, null, "Users", null));

            JObject sales = StoredMailbox(tenant, "sales");
            Assert.Contains(sales["MailboxPermissions"], p => (string)p["User"] == "alexw@contoso.example" && p["AccessRights"].Any(r => (string)r == "FullAccess"));
            Assert.Contains(sales["RecipientPermissions"], p => (string)p["Trustee"] == "alexw@contoso.example" && p["AccessRights"].Any(r => (string)r == "SendAs"));
            Assert.Empty(StoredMailbox(tenant, "alexw")["MailboxPermissions"]);
        }

        [Fact]
        public void EachWizardHasItsOwnTable()
        {
            Func<string, string, List<string>> tables = (id, category) => { List<string> t; FunctionsOfMA.GetTableNames(id, category, "", out t); return t; };
            Assert.Equal(new[] { "SetMailboxPermission" }, tables("MP1", "Mailbox Permissions"));
            Assert.Equal(new[] { "SetMailboxFolderPermission" }, tables("MF1", "Mailbox Folder Permissions"));
            Assert.Equal(new[] { "SetMigratePermission" }, tables("MGP1", "Migrate Permissions"));
            Assert.Equal(new[] { "ManageGroupMembers" }, tables("MGU1", "Group Members"));
            Assert.Equal(new[] { "ManageAdminRoleMembers" }, tables("MAR1", "Admin Role Members"));
            Assert.Equal(new[] { "ResetNonOwnerMailboxAccess" }, tables("MRN1", "Reset Non-Owner Access"));
            // Copy Role Permissions takes its table whatever the id; an id of another category, none.
            Assert.Equal(new[] { "CopyRolePermissions" }, tables("", "Copy Role Permissions"));
            Assert.Empty(tables("MP1", "Group Members"));
            Assert.Empty(tables("MP1", "mailbox permissions"));
        }

        [Fact]
        public void ClearingAReportEmptiesOnlyItsOwnTable()
        {
            FunctionsOfMA fn = new FunctionsOfMA();
            fn.CheckAndCreateTable("ManageGroupMembers", sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB, "");
            fn.CheckAndCreateTable("ManageAdminRoleMembers", sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB, "");
            Assert.True(Common.ExecuteQuery("INSERT INTO ManageGroupMembers VALUES('Sales Team','sales','sales@contoso.example','Alex Wilber','alexw@contoso.example','Users','Success')", sql, ole, lite, 2, "Test"));
            Assert.True(Common.ExecuteQuery("INSERT INTO ManageAdminRoleMembers VALUES('Helpdesk Administrator','Alex Wilber','alexw@contoso.example','Success')", sql, ole, lite, 2, "Test"));

            fn.ClearData("MGU1", "Group Members", "Manage Group Members", sql, ole, lite, (short)Enumerators.DBTypes.SQLiteDB);

            Func<string, long> count = table => (long)new SQLiteCommand("SELECT COUNT(*) FROM " + table, lite).ExecuteScalar();
            Assert.Equal(0, count("ManageGroupMembers"));
            Assert.Equal(1, count("ManageAdminRoleMembers"));
        }
    }
}
