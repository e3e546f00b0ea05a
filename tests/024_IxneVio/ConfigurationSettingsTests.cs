using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using IxneVio;
using MailSuite.Support;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // The configuration dialog (frmConfigurationSettings) saves the database choice and the proxy,
    // data retention and module listing settings to ServerSettings.XML of the data folder; its own
    // loaders, the task runners' database reader (DatabaseSettings) and the dashboards read them back.
    // The settings window that MainUI opens (ConfigSettings) is WPF and saves through the same tables.
    // settings.xml, Valuestore and the credential store are process-wide.
    [Collection("ErrorLog")]
    public class ConfigurationSettingsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "configsettings-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;
        readonly bool showAll = Valuestore.ShowAllModules;

        public ConfigurationSettingsTests()
        {
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", Path.Combine(dir, "credentials"));
            Directory.CreateDirectory(Path.Combine(dir, "credentials"));
            settingsXml = new SettingsXml(Path.Combine(dir, "data"), "1x", "6x");
        }

        public void Dispose()
        {
            Valuestore.ShowAllModules = showAll;
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheDatabaseChoiceSavedIsTheOneTheRunnersAndDashboardsOpen()
        {
            // The file, with a tenant.
            string file = Path.Combine(dir, "data", "Pelvera Office 365 Management Suite Settings", "ServerSettings.XML");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Directory.CreateDirectory(Path.Combine(dir, "data", "DB"));
            File.WriteAllText(file, "<NewDataSet><tblExchServerSettings><TenantName>contoso</TenantName><UserName>admin@contoso.example</UserName></tblExchServerSettings></NewDataSet>");
            using (frmConfigurationSettings settings = new frmConfigurationSettings())
            {
                settings.WriteToXmlSqlSettings("", "sql01", "sa", 1, 1);
                short authentication = 0, dbType = 0;
                string server = null, user = null, password = null;
                Assert.True(settings.GetSqlServerSettingsFromXML("", ref authentication, ref server, ref user, ref password, ref dbType));
                Assert.Equal(new object[] { (short)1, "sql01", (short)1, "sa" }, new object[] { dbType, server, authentication, user });

                // The application database (SQLite), as the runners read it from the data folder.
                settings.WriteToXmlSqlSettings("", "", "", 2, 0);
            }
            short runnerAuthentication = 0, runnerType = 0;
            string runnerServer = null, runnerUser = null, runnerPassword = null;
            object connection = new global::SPOnlineReporter.DatabaseSettings().GetSqlServerSettingsFromXML(file, ref runnerAuthentication, ref runnerServer, ref runnerUser, ref runnerPassword, ref runnerType, "contoso");
            Assert.Equal(2, runnerType);
            Assert.IsType<System.Data.SQLite.SQLiteConnection>(connection);
            ((IDisposable)connection).Dispose();
            Valuestore.TenantName = "contoso";
            connection = DashboardCollector.OpenReportDatabase(out runnerType);
            Valuestore.TenantName = null;
            Assert.Equal(2, runnerType);
            Assert.IsType<System.Data.SQLite.SQLiteConnection>(connection);
            ((IDisposable)connection).Dispose();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            // The tenants in the same file are kept.
            Assert.Equal("contoso", (string)XDocument.Load(file).Descendants("tblExchServerSettings").Single().Element("TenantName"));
        }

        [Fact]
        public void TheProxyRetentionAndModuleListingSavedAreLoadedBack()
        {
            using (frmConfigurationSettings settings = new frmConfigurationSettings())
            {
                Field<NumericUpDown>(settings, "UDMin").Value = 6;
                Field<RadioButton>(settings, "rdbAllMOdules").Checked = true;
                settings.WriteToXmlProxyServerSettings("", 2, 1, "proxy.contoso.example", "8080", "*.contoso.example", "True", "", false, true);
            }
            Valuestore.ShowAllModules = false;
            using (frmConfigurationSettings settings = new frmConfigurationSettings())
            {
                Assert.Equal(6, Field<NumericUpDown>(settings, "UDMin").Value);
                short kind = 0, credential = 0;
                string address = null, port = null, exceptions = null, bypass = null, profile = null, current = null, specific = null;
                Assert.True(settings.GetProxyServerSettingsFromXML("", ref kind, ref credential, ref address, ref port, ref exceptions, ref bypass, ref profile, ref current, ref specific));
                Assert.Equal(new object[] { (short)2, (short)1, "proxy.contoso.example", "8080", "*.contoso.example", "True", "True" }, new object[] { kind, credential, address, port, exceptions, bypass, specific });
                typeof(frmConfigurationSettings).GetMethod("GetModuleListingOption", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { "" });
                Assert.True(Valuestore.ShowAllModules);
            }
        }

        [Fact]
        public void EditWithTenantsListedButNoneSelectedDoesNothing()
        {
            string file = Path.Combine(dir, "data", "Pelvera Office 365 Management Suite Settings", "ServerSettings.XML");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<NewDataSet><tblExchServerSettings><TenantName>contoso</TenantName><UserName>admin@contoso.example</UserName><Description /></tblExchServerSettings></NewDataSet>");
            using (frmConfigurationSettings settings = new frmConfigurationSettings())
            {
                settings.Show();
                // The tenant list, as the tenant node shows it.
                Call(settings, "LoadTenantsinGrid");
                DataGridView grid = Field<DataGridView>(settings, "dgvTentantsdetials");
                Assert.Equal(1, grid.Rows.Count);
                grid.ClearSelection();
                Call(settings, "tpbtnedit_Click", null, EventArgs.Empty);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is frmTenant);
            }
        }
    }
}
