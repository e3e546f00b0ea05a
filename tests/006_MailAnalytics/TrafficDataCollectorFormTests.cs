using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Mail_Analytics.Traffic_Logs;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Xunit;

using static Tests.Private;
namespace Tests.MailAnalytics
{
    // MainUI's Configure Data Collector: the collector form passes the period chosen (here from and to
    // dates) to the traffic collector, which pages the tenant's message trace of that period into the
    // tenant's traffic database. settings.xml, the credential store and Valuestore are process-wide.
    [Collection("ErrorLog")]
    public class TrafficDataCollectorFormTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("collectorform");
        readonly SettingsXml settingsXml;

        public TrafficDataCollectorFormTests()
        {
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"), "1x");
            SettingsXml.ChooseSQLite(Path.Combine(testTenant.Dir, "data"));
            ProfileManagerBase.AddProfile(Admin, "secret");
            Valuestore.UserName = Admin;
            Valuestore.TenantName = "contoso";
            Valuestore.UseMFA = false;
        }

        public void Dispose()
        {
            Valuestore.UserName = null;
            Valuestore.TenantName = null;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        static JObject Trace(string id, DateTime received)
        {
            return new JObject { ["Organization"] = "contoso.example", ["MessageId"] = "<" + id + "@contoso.example>", ["MessageTraceId"] = id,
                ["Received"] = received, ["SenderAddress"] = "meganb@contoso.example", ["RecipientAddress"] = "alexw@contoso.example", ["Subject"] = "Budget",
                ["Status"] = "Delivered", ["Size"] = 2048, ["FromIP"] = "", ["ToIP"] = "", ["Index"] = 0, ["StartDate"] = received.Date, ["EndDate"] = received.Date.AddDays(1) };
        }

        [Fact]
        public void TheMessagesOfTheDatesChosenAreCollected()
        {
            DateTime today = DateTime.Now.Date.AddHours(9);
            File.WriteAllText(Path.Combine(testTenant.Dir, "tenant", "messagetrace.json"), new JArray(Trace("t1", today), Trace("t2", today.AddDays(-5))).ToString());
            using (FrmDataCollector form = new FrmDataCollector())
            {
                form.Show();
                Field<ComboBox>(form, "cmbPeriod").Text = "custom";
                Field<DateTimePicker>(form, "dtpFrom").Value = today.AddDays(-6);
                Field<DateTimePicker>(form, "dtpTo").Value = today.AddDays(-4);
                Field<CheckBox>(form, "chkIncremental").Checked = false;
                typeof(FrmDataCollector).GetMethod("btnCollect_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            }

            SqlConnection sql; OleDbConnection oleDb; SQLiteConnection sqlite;
            string file = string.Format("{0}\\{1}\\{2}\\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", "TrafficLogs", "TrafficData_1", "contoso");
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out oleDb, out sqlite, 2, "TrafficDataCollectorFormTests", file));
            using (sqlite)
            {
                DataTable rows = new DataTable();
                new SQLiteDataAdapter("select [MessageTraceId] from TrafficData_1", sqlite).Fill(rows);
                Assert.Equal("t2", (string)Assert.Single(rows.Rows.Cast<DataRow>())[0]);
            }
        }
    }
}
