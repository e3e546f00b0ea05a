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

namespace Tests.MigratePermission
{
    // The permissions read from the on-premises server (the wizard's grid: mailbox, user, right) are
    // applied to Exchange Online as the wizard's MainWindow.SetInfoForUsers runs it: the report's
    // table, then GetData, whose status window makes each change (here the PowerShell stand-in over
    // a small tenant folder) and records it. Process-wide state: the "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class MigratePermissionsTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const short SQLite = (short)Enumerators.DBTypes.SQLiteDB;

        readonly string tenant = Path.Combine(Path.GetTempPath(), "migrateperm-" + Guid.NewGuid().ToString("N"));
        readonly string database;
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public MigratePermissionsTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + Mailbox("sales", "Sales") + "," + Mailbox("alexw", "Alex Wilber") + "]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
            database = Path.Combine(tenant, "DB", "report.sqlite");
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, SQLite, "Test", database));
        }

        public void Dispose()
        {
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string Mailbox(string alias, string name)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"EmailAddresses\":[\"SMTP:" + alias + "@contoso.example\"],"
                + "\"RecipientTypeDetails\":\"UserMailbox\",\"GrantSendOnBehalfTo\":[],\"MailboxPermissions\":[],\"RecipientPermissions\":[]}";
        }

        [Fact]
        public void TheOnPremisesPermissionsAreSetInExchangeOnline()
        {
            // The grid's table, as PgGridMigratePermission fills it from the server.
            DataTable grid = new DataTable();
            foreach (string column in new[] { "Display Name", "Mailbox Alias", "Mailbox EmailAddress", "User Name", "User Alias", "User EmailAddress", "Access Rights" })
                grid.Columns.Add(column, typeof(string));
            grid.Rows.Add("Sales", "sales", "sales@contoso.example", "Alex Wilber", "alexw", "alexw@contoso.example", "FullAccess");
            grid.Rows.Add("Sales", "sales", "sales@contoso.example", "Alex Wilber", "alexw", "alexw@contoso.example", "Send-As");

            FunctionsOfMA fn = new FunctionsOfMA();
            fn.ClearData("MGP1", "Migrate Permissions", "Set Migrate Permissions", sql, ole, lite, SQLite);
            List<string> tables;
            FunctionsOfMA.GetTableNames("MGP1", "Migrate Permissions", "Set Migrate Permissions", out tables);
            foreach (string table in tables)
                fn.CheckAndCreateTable(table, sql, ole, lite, SQLite, "");
            Valuestore.accessdblocation = database;
            var recipients = new Dictionary<string, string[]> { { "sales@contoso.example", new[] { "Sales", "CN=Sales", "sales", "Sales" } } };
            Workers.OnPoolContext(() => fn.GetData("contoso", Url, "admin@contoso.example", "pw", "", "", "", 0, SQLite, "MGP1", "Migrate Permissions", "Set Migrate Permissions",
                false, true, recipients, null, null, "", DateTime.Now, DateTime.Now, "", "", "", "", "", null, null,
                false, false, false, null, "", null, false, false, grid, "", null));

            JObject sales = JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json"))).Cast<JObject>().Single(m => (string)m["Alias"] == "sales");
            Assert.Contains(sales["MailboxPermissions"], p => (string)p["User"] == "alexw@contoso.example" && p["AccessRights"].Any(r => (string)r == "FullAccess"));
            Assert.Contains(sales["RecipientPermissions"], p => (string)p["Trustee"] == "alexw@contoso.example" && p["AccessRights"].Any(r => (string)r == "SendAs"));
        }
    }
}
