using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using NormeBex;
using Xunit;

namespace Tests.NormeBex
{
    // The traffic collector pages the tenant's message trace (Exchange Online PowerShell, as the signed-in
    // profile) into the tenant's traffic database, DB\TrafficLogs\TrafficData_1_<tenant> under the data
    // folder, in the store that the tenant's database settings choose (SQLite here); a record already
    // there is skipped, so a second run adds only what is new.
    [Collection("ErrorLog")]
    public class TrafficDataCollectorTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("traffic");
        readonly SettingsXml settingsXml;

        public TrafficDataCollectorTests()
        {
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"), "1x");
            // The tenant's database settings: SQLite.
            SettingsXml.ChooseSQLite(Path.Combine(testTenant.Dir, "data"));
            ProfileManagerBase.AddProfile(Admin, "secret");
            Valuestore.UserName = Admin;
            Valuestore.TenantName = "contoso";
            Valuestore.UseMFA = false;
            TrafficDataCollector.processCancelled = false;
        }

        public void Dispose()
        {
            Valuestore.UserName = null;
            Valuestore.TenantName = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        static JObject Trace(string id, string sender, DateTime received)
        {
            return new JObject { ["Organization"] = "contoso.example", ["MessageId"] = "<" + id + "@contoso.example>", ["MessageTraceId"] = id,
                ["Received"] = received, ["SenderAddress"] = sender, ["RecipientAddress"] = "alexw@contoso.example", ["Subject"] = "Budget",
                ["Status"] = "Delivered", ["Size"] = 2048, ["FromIP"] = "", ["ToIP"] = "", ["Index"] = 0,
                ["StartDate"] = received.Date, ["EndDate"] = received.Date.AddDays(1) };
        }

        void Traces(params JObject[] traces)
        {
            File.WriteAllText(Path.Combine(testTenant.Dir, "tenant", "messagetrace.json"), new JArray(traces).ToString());
        }

        DataTable Collected()
        {
            SqlConnection sql; OleDbConnection oleDb; SQLiteConnection sqlite;
            string file = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", "TrafficLogs", "TrafficData_1", "contoso");
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out oleDb, out sqlite, 2, "TrafficDataCollectorTests", file));
            using (sqlite)
            {
                DataTable rows = new DataTable();
                new SQLiteDataAdapter("select [MessageTraceId], [SenderAddress], [Size], [TenantName] from TrafficData_1 order by [MessageTraceId]", sqlite).Fill(rows);
                return rows;
            }
        }

        [Fact]
        public void TheMessageTraceIsCollectedOnceIntoTheTenantsTrafficDatabase()
        {
            DateTime today = DateTime.Now.Date.AddHours(9);
            Traces(Trace("t1", "meganb@contoso.example", today), Trace("t2", "partner@fabrikam.example", today.AddDays(-1).AddHours(5)));
            new TrafficDataCollector().InitiateDataCollection("last 3 days", DateTime.Now, DateTime.Now, false);

            DataTable rows = Collected();
            Assert.Equal(new[] { "t1", "t2" }, new[] { (string)rows.Rows[0][0], (string)rows.Rows[1][0] });
            Assert.Equal("partner@fabrikam.example", rows.Rows[1][1]);
            Assert.Equal(2048L, Convert.ToInt64(rows.Rows[0][2]));
            Assert.Equal("contoso", rows.Rows[0][3]);

            // The next run finds both again and one new: only the new one is added.
            Traces(Trace("t1", "meganb@contoso.example", today), Trace("t2", "partner@fabrikam.example", today.AddDays(-1).AddHours(5)),
                Trace("t3", "meganb@contoso.example", today.AddHours(1)));
            new TrafficDataCollector().InitiateDataCollection("last 3 days", DateTime.Now, DateTime.Now, false);
            Assert.Equal(3, Collected().Rows.Count);
        }

        [Fact]
        public void AMessageReceivedInTheLastMinuteOfADayIsCollected()
        {
            Traces(Trace("late", "meganb@contoso.example", DateTime.Now.Date.AddDays(-1).AddHours(23).AddMinutes(59).AddSeconds(30)));
            new TrafficDataCollector().InitiateDataCollection("last 3 days", DateTime.Now, DateTime.Now, false);

            DataTable rows = Collected();
            Assert.Equal(new[] { "late" }, rows.Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }
    }
}
