using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.IxneVio
{
    // A report of the Exchange report viewer, as its GetInfoForTabs runs it behind the licence check:
    // the report's tables (the main program's FunctionsOfMA) are created in the SQLite report
    // database, then GetData hands the run to the data collection module (NormeBex.MailboxCategory),
    // whose status window collects every mailbox of the tenant (the Exchange Online stand-in over a
    // two-mailbox tenant folder) into the tables the viewer reads. Process-wide state: "ErrorLog".
    [Collection("ErrorLog")]
    public class ExchangeReportCollectionTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const string Admin = "admin@contoso.example";
        const short SQLite = 2;

        readonly string tenant = Path.Combine(Path.GetTempPath(), "exchgreport-" + Guid.NewGuid().ToString("N"));
        readonly string database;
        readonly StaticState settings = new StaticState(typeof(Valuestore));
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public ExchangeReportCollectionTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + Recipient("alexw", "Alex", "Wilber", "Sales") + "," + Recipient("meganb", "Megan", "Bowen", "Marketing") + "]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + Recipient("alexw", "Alex", "Wilber", "Sales") + "," + Recipient("meganb", "Megan", "Bowen", "Marketing") + "]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile).ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
            database = Path.Combine(tenant, "DB", "report.sqlite");
            Valuestore.accessdblocation = database;
            Valuestore.RecipientCollection = null;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, SQLite, "Test", database));
        }

        public void Dispose()
        {
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            settings.Dispose();
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        // A mailbox and its user, with the properties that Get-Mailbox and Get-User give.
        static string Recipient(string alias, string first, string last, string department)
        {
            return "{\"Identity\":\"" + first + " " + last + "\",\"Name\":\"" + alias + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + first + " " + last + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"WindowsEmailAddress\":\"" + alias + "@contoso.example\","
                + "\"UserPrincipalName\":\"" + alias + "@contoso.example\",\"DistinguishedName\":\"CN=" + alias + ",OU=contoso.example\","
                + "\"RecipientTypeDetails\":\"UserMailbox\",\"RecipientType\":\"UserMailbox\",\"Initials\":\"\",\"FirstName\":\"" + first + "\",\"LastName\":\"" + last + "\","
                + "\"Office\":\"\",\"Manager\":\"\",\"AssistantName\":\"\",\"Department\":\"" + department + "\",\"Company\":\"Contoso\",\"Notes\":\"\",\"WebPage\":\"\","
                + "\"Phone\":\"\",\"HomePhone\":\"\",\"MobilePhone\":\"\",\"Fax\":\"\",\"Pager\":\"\",\"StreetAddress\":\"\",\"StateOrProvince\":\"\",\"PostalCode\":\"\","
                + "\"City\":\"Redmond\",\"CountryOrRegion\":\"US\",\"WhenCreated\":\"2025-01-10T09:00:00\",\"WhenChanged\":\"2026-02-01T09:00:00\"}";
        }

        [Fact]
        public void AMailboxReportOfAllMailboxesLandsInItsTables()
        {
            global::IxneVio.FunctionsOfMA functions = new global::IxneVio.FunctionsOfMA();
            List<string> tables;
            global::IxneVio.FunctionsOfMA.GetTableNames("MB1", "mailbox1", "Mailbox General Properties", out tables);
            Assert.Equal(new[] { "MailboxGeneral" }, tables);
            foreach (string table in tables)
                functions.CheckAndCreateTable(table, sql, ole, lite, SQLite, "");

            Workers.OnPoolContext(() => functions.GetData("contoso", Url, Admin, "pw", "", "", "", 0, SQLite, "MB1", "mailbox1", "Mailbox General Properties", true, false, null, null, null, "",
                DateTime.Now, DateTime.Now, "", "", "", "", "", null, null, false, false, false, null, "", null, false, false, null, "", null));

            DataTable rows = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter("SELECT [E-mail], [Display Name], [Department], [SessionIndex] FROM MailboxGeneral ORDER BY [E-mail]", lite))
                adapter.Fill(rows);
            Assert.Equal(new[] { "alexw@contoso.example Alex Wilber Sales 1", "meganb@contoso.example Megan Bowen Marketing 1" },
                rows.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            // The viewer reads the recipients of the run back from the shared store.
            Assert.Equal(new[] { "alexw@contoso.example", "meganb@contoso.example" }, Valuestore.RecipientCollection.Keys.OrderBy(k => k));
        }
    }
}
