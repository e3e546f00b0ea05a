using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using IxneVio;
using MailSuite.Support;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // The tenant dialog (frmTenant, which the settings window opens through Common.getAppDetails) connects
    // to Exchange Online with the account typed in, stores its password in the credential store and
    // writes the tenant to ServerSettings.xml of the data folder, where the settings window lists it and
    // the task runners read it. settings.xml, the credential store and Valuestore are process-wide.
    [Collection("ErrorLog")]
    public class TenantSettingsTests : IDisposable
    {
        const string Admin = "admin@contoso.example";
        readonly TestTenant testTenant = new TestTenant("tenants");
        readonly SettingsXml settingsXml;
        readonly string user = Valuestore.UserName, password = Valuestore.Password, tenantName = Valuestore.TenantName, tenantId = Valuestore.TenantId, applicationId = Valuestore.ApplicationId;
        readonly short dbType = Valuestore.DBType;

        public TenantSettingsTests()
        {
            string tenant = testTenant.Tenant;
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"Admins\":[\"" + Admin + "\"]}");
            settingsXml = new SettingsXml(Path.Combine(testTenant.Dir, "data"), "1x", "6x");
        }

        public void Dispose()
        {
            Valuestore.UserName = user;
            Valuestore.Password = password;
            Valuestore.TenantName = tenantName;
            Valuestore.TenantId = tenantId;
            Valuestore.ApplicationId = applicationId;
            Valuestore.DBType = dbType;
            Valuestore.UseMFA = false;
            Valuestore.RegularRunspace = null;
            frmTenant.EditModeTenantName = string.Empty;
            settingsXml.Dispose();
            testTenant.Dispose();
        }

        // The dialog as the settings window shows it: its fields filled in, then Finish.
        static frmTenant Finish(short mode, Action<frmTenant> fill)
        {
            frmTenant form = new frmTenant { WMode = mode };
            form.Show();
            fill(form);
            typeof(frmTenant).GetMethod("btnfinish_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            return form;
        }

        static DataRow[] Tenants()
        {
            DataTable tenants = global::O365Planning.Common.Common.GetTenantSettingsFromXML("Tenant Settings", "");
            return tenants == null ? new DataRow[0] : tenants.Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void AnAddedTenantIsListedStoredAndReadByTheTaskRunner()
        {
            frmTenant form = Finish(0, f =>
            {
                Field<TextBox>(f, "txtTenantName").Text = "contoso";
                Field<TextBox>(f, "txtUserName").Text = Admin;
                Field<TextBox>(f, "txtPassword").Text = "S3cret!";
                Field<TextBox>(f, "txtDescription").Text = "Production";
                Field<TextBox>(f, "txtApplicationId").Text = "app-1";
                Field<TextBox>(f, "txtTenantId").Text = "tenant-1";
                Field<TextBox>(f, "txtRedirectUrl").Text = "https://localhost/";
            });
            Assert.True(form.DialogResultValue);
            Assert.Equal(new[] { Admin, "https://outlook.office365.com/powershell-liveid/", "S3cret!" }, form.dicTenantdetails["contoso"]);

            // The settings window's tenant list.
            DataRow row = Assert.Single(Tenants());
            Assert.Equal(new[] { "contoso", Admin, "Production", "Single Factor Authentication", "tenant-1", "app-1" },
                new[] { "TenantName", "UserName", "Description", "Authentication", "TenantId", "ApplicationId" }.Select(c => row[c].ToString()).ToArray());
            Assert.Equal("S3cret!", ((NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Admin)).Password);

            // A task runner's start reads the tenant of its task back (LicTaskRunner, report database SQLite).
            Valuestore.DBType = 2;
            var runner = new global::LicTaskRunner.TaskRunner();
            typeof(global::LicTaskRunner.TaskRunner).GetField("licenseSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(runner, new global::LicenseManager.XmlDetails { TenantName = "contoso" });
            Assert.True((bool)typeof(global::LicTaskRunner.TaskRunner).GetMethod("LoadTenantCredentials", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null));
            Assert.Equal(new[] { "contoso", Admin, "S3cret!", "tenant-1", "app-1" }, new[] { Valuestore.TenantName, Valuestore.UserName, Valuestore.Password, Valuestore.TenantId, Valuestore.ApplicationId });
        }

        [Fact]
        public void AnEditedTenantReplacesItsRowAndKeepsItsName()
        {
            Finish(0, f =>
            {
                Field<TextBox>(f, "txtTenantName").Text = "contoso";
                Field<TextBox>(f, "txtUserName").Text = Admin;
                Field<TextBox>(f, "txtPassword").Text = "S3cret!";
                Field<TextBox>(f, "txtApplicationId").Text = "app-1";
                Field<TextBox>(f, "txtTenantId").Text = "tenant-1";
                Field<TextBox>(f, "txtRedirectUrl").Text = "https://localhost/";
            });

            // Edit mode loads the stored tenant, its account and password; the name and account stay locked.
            frmTenant.EditModeTenantName = "contoso";
            frmTenant form = Finish(1, f =>
            {
                Assert.Equal(new[] { "contoso", Admin, "S3cret!", "app-1" }, new[] { "txtTenantName", "txtUserName", "txtPassword", "txtApplicationId" }.Select(n => Field<TextBox>(f, n).Text).ToArray());
                Assert.False(Field<TextBox>(f, "txtTenantName").Enabled);
                Field<TextBox>(f, "txtDescription").Text = "Moved";
                Field<TextBox>(f, "txtApplicationId").Text = "app-2";
            });
            Assert.True(form.DialogResultValue);
            DataRow row = Assert.Single(Tenants());
            Assert.Equal(new[] { "contoso", "Moved", "app-2" }, new[] { "TenantName", "Description", "ApplicationId" }.Select(c => row[c].ToString()).ToArray());
        }

        [Fact]
        public void AddingAnExistingTenantAndCancellingTheOverwriteKeepsItAsItWas()
        {
            Finish(0, f =>
            {
                Field<TextBox>(f, "txtTenantName").Text = "contoso";
                Field<TextBox>(f, "txtUserName").Text = Admin;
                Field<TextBox>(f, "txtPassword").Text = "S3cret!";
                Field<TextBox>(f, "txtDescription").Text = "Production";
                Field<TextBox>(f, "txtApplicationId").Text = "app-1";
                Field<TextBox>(f, "txtTenantId").Text = "tenant-1";
                Field<TextBox>(f, "txtRedirectUrl").Text = "https://localhost/";
            });

            // The same name added again: the user answers Cancel to "Tenant Name already exists".
            var answer = new Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Button cancel = open.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Cancel");
                    if (cancel != null)
                        cancel.PerformClick();
                    else
                        open.Close();
                }
            };
            answer.Start();
            frmTenant form = Finish(0, f =>
            {
                Field<TextBox>(f, "txtTenantName").Text = "contoso";
                Field<TextBox>(f, "txtUserName").Text = Admin;
                Field<TextBox>(f, "txtPassword").Text = "Chang3d!";
                Field<TextBox>(f, "txtDescription").Text = "Other";
                Field<TextBox>(f, "txtApplicationId").Text = "app-2";
                Field<TextBox>(f, "txtTenantId").Text = "tenant-2";
                Field<TextBox>(f, "txtRedirectUrl").Text = "https://localhost/";
            });
            answer.Dispose();
            Assert.False(form.DialogResultValue);
            DataRow row = Assert.Single(Tenants());
            Assert.Equal(new[] { "contoso", "Production", "app-1" }, new[] { "TenantName", "Description", "ApplicationId" }.Select(c => row[c].ToString()).ToArray());
            Assert.Equal("S3cret!", ((NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Admin)).Password);
        }

        [Fact]
        public void AFailedMultiFactorSignInIsNotTakenAsConnected()
        {
            // The failure's message and error list are closed as a user would.
            var answer = new Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" || f is global::SPOnlineReporter.frmErrorViewer).ToList())
                    open.Close();
            };
            answer.Start();
            frmTenant form = Finish(0, f =>
            {
                Field<TextBox>(f, "txtTenantName").Text = "contoso";
                Field<ComboBox>(f, "cmdAuthenticationType").SelectedIndex = 1;
                Field<TextBox>(f, "txtUserName").Text = Admin;
            });
            answer.Dispose();
            Assert.False(form.DialogResultValue);
            Assert.Empty(Tenants());
        }
    }
}
