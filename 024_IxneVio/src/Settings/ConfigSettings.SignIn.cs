using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter;
using SPOnlineReporter.UserControls;

namespace IxneVio.Settings
{
    // The settings window's steps that its OK and load call: the current tenants
    // and sites read back, the report databases' folders, and the Exchange Online, SharePoint Online
    // and OneDrive sign-ins.
    public partial class ConfigSettings : Window
    {
        /// <summary>
        /// The tenants and sites that WriteCurrentSettings keeps in CurrentSettings.xml (beside the
        /// error log folder), oldest first. On load they become the window's mappings, whose newest
        /// entry the automated e-mail and SharePoint pages take.
        /// </summary>
        private List<CurrentSettings> LoadCurrentSettings(bool load)
        {
            List<CurrentSettings> settings = new List<CurrentSettings>();
            try
            {
                string file = Directory.GetParent(ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\CurrentSettings.xml";
                if (System.IO.File.Exists(file))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        settings = ((CurrentSettingsList)new XmlSerializer(typeof(CurrentSettingsList)).Deserialize(reader)).settingDetails;
                    }
                }
                if (load)
                {
                    mappingsList = settings;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadCurrentSettings", ex.Message);
            }
            return settings;
        }

        /// <summary>
        /// The traffic log collections keep their Access or SQLite files in DB\TrafficLogs beside the
        /// tenant's report database: the folder is made ready.
        /// </summary>
        private void CheckTrafficDatabase(string DBLocation, short DBType)
        {
            CreateDatabaseFolder(DBLocation, DBType, "TrafficLogs");
        }

        /// <summary>The audit collections keep their files in DB\AuditDB beside the report database.</summary>
        private void CheckAuditDatabases(string DBLocation, short DBType)
        {
            CreateDatabaseFolder(DBLocation, DBType, "AuditDB");
        }

        private void CreateDatabaseFolder(string DBLocation, short DBType, string Folder)
        {
            try
            {
                if (DBType != (short)DBTypes.SQL && !string.IsNullOrEmpty(DBLocation))
                {
                    Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(DBLocation), Folder));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateDatabaseFolder", ex.Message);
            }
        }

        /// <summary>
        /// Connects to Exchange Online with the user name and password of the Exchange page; the
        /// connection becomes the session's, else its errors are shown and OK reopens the page.
        /// </summary>
        private void ValidateExchange()
        {
            dicError = new Dictionary<int, string[]>();
            if (ConnectToExchServerPS(UserName, Password, ref Error))
            {
                ConStatus = "Connected";
                Valuestore.diccredvalues = new Dictionary<string, string> { { UserName, Password } };
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
            }
            else
            {
                strError = "Error";
                ErrorViewer errviewer = new ErrorViewer();
                errviewer.dicError = dicError;
                errviewer.ShowDialog();
            }
        }

        /// <summary>
        /// Signs in to the SharePoint admin site of the SharePoint page; the reports then use that
        /// context and its values. isRunning is cleared at the end, which the sign-in status waits for.
        /// </summary>
        private async Task CreateContext()
        {
            try
            {
                ClientContext context = await Common.GetClientContext(cmboSPOnlineAuthentication.SelectedIndex, cmboSPOnlineSiteURL.Text.Trim(), cmboSPOnlineUserName.Text.Trim(), TxtPasswordSPOnlineSettings.Password, 1);
                context.Load(context.Web, web => web.Title);
                await Task.Run(() => context.ExecuteQueryWithIncrementalRetry(5, 500, "ConfigSettings-CreateContext"));
                ReportViewer.ConfigContext = context;
                ReportViewer.AuthenticationComboBox = cmboSPOnlineAuthentication.SelectedIndex;
                ReportViewer.UsernameTextBox = cmboSPOnlineUserName.Text.Trim();
                ReportViewer.SiteUrlTextBox = cmboSPOnlineSiteURL.Text.Trim();
                ReportViewer.PasswordTextBox = TxtPasswordSPOnlineSettings.Password;
                ReportViewer.TenantName = cmboSPOnlineTenantName.Text.Trim();
            }
            catch (Exception ex)
            {
                SPValid = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateContext", ex.Message);
                MessageBox.Show("Unable to connect to the SharePoint Online site '" + cmboSPOnlineSiteURL.Text.Trim() + "'." + Environment.NewLine + ex.Message, SHAREPOINT_HEADER, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Signs in to the OneDrive admin site with the SharePoint page's authentication and account;
        /// the OneDrive reports then use that context and its values. isRunning is cleared at the end.
        /// </summary>
        private async Task OneDriveCreateContext()
        {
            try
            {
                ClientContext context = await Common.GetClientContext(cmboSPOnlineAuthentication.SelectedIndex, cmboOneDriveAdminURL.Text.Trim(), cmboSPOnlineUserName.Text.Trim(), TxtPasswordSPOnlineSettings.Password, 1);
                context.Load(context.Web, web => web.Title);
                await Task.Run(() => context.ExecuteQueryWithIncrementalRetry(5, 500, "ConfigSettings-OneDriveCreateContext"));
                ManagerUsersReport.context = context;
                ManagerUsersReport.ODAuthenticationComboBox = cmboSPOnlineAuthentication.SelectedIndex;
                ManagerUsersReport.UsernameTextBox = cmboSPOnlineUserName.Text.Trim();
                ManagerUsersReport.SiteUrlTextBox = cmboOneDriveAdminURL.Text.Trim();
                ManagerUsersReport.PasswordTextBox = TxtPasswordSPOnlineSettings.Password;
                ManagerUsersReport.ODTenantName = Valuestore.ODTenantName;
                Valuestore.ODAuthindex = cmboSPOnlineAuthentication.SelectedIndex;
                Valuestore.PersonalURL = cmboOneDriveAdminURL.Text.Trim();
            }
            catch (Exception ex)
            {
                ODValid = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveCreateContext", ex.Message);
                MessageBox.Show("Unable to connect to the OneDrive admin site '" + cmboOneDriveAdminURL.Text.Trim() + "'." + Environment.NewLine + ex.Message, ONEDRIVE_HEADER, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                isRunning = false;
            }
        }
    }
}
