/*
 * Implements a WPF sign-in panel for SharePoint sites. The constructor fills the user combo box
 * from saved credential profiles and reads recently used sites from RecentSites.xml, which sits in
 * the error log's folder. Reading that file also reloads the tenant names from ServerSettings.XML.
 * Picking a recent site or a profile fills in the URL, authentication type, user name, password
 * and tenant. The OK button checks the input, then on the dispatcher builds a ClientContext,
 * proves the sign-in by loading the web title, hands the session to ReportViewer's static
 * properties, rewrites and re-reads the recent sites file, and closes formsWindow. The static
 * helpers collect authentication cookies through a ClaimsWebAuth browser into static fields, and
 * GetAuthenticatedContext later attaches those cookies to every request.
 */
using frmTenant = IxneVio.frmTenant;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;

namespace SPOnlineReporter.UserControls
{
    /// <summary>
    /// Interaction logic for SPLogin.xaml
    /// </summary>
    public partial class SPLogin : UserControl
    {
        private ClientContext configctx = null;
        /// <summary>
        /// Folder that holds the error log file, set in the constructor; RecentSites.xml is read
        /// from and written to this folder.
        /// </summary>
        private string error_log_path = string.Empty;
        /// <summary>
        /// Host Windows Forms window that btnOk_Click closes after a successful sign-in, so it has
        /// to be assigned before OK is pressed.
        /// </summary>
        public static System.Windows.Forms.Form formsWindow { get; set; }
        /// <summary>
        /// Shared by all static helpers: both GetAuthenticatedCookies overloads overwrite it, and
        /// GetAuthenticatedContext reads it, returning null while it is still null.
        /// </summary>
        private static CookieCollection cookies = null;
        /// <summary>
        /// Cookie string from the most recent ClaimsWebAuth session, replaced each time either
        /// GetAuthenticatedCookies overload runs.
        /// </summary>
        private static string cookieString = string.Empty;
        public static bool Showmanager = true;

        public SPLogin()
        {
            InitializeComponent();

            // GetParent of the log file path gives its containing folder, e.g. a log at
            // C:\Logs\app.log yields C:\Logs; this must be set before readSiteMapingFromXML below,
            // which builds its file path from it.
            error_log_path = System.IO.Directory.GetParent(Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath).FullName;

            this.lbOptions.SelectedIndex = 0;

            lvReg.View = lvReg.FindResource("tileView") as ViewBase;

            // Besides loading the recent sites list, this also refills the tenant combo box
            // through GetTenantDetailsFromXml.
            readSiteMapingFromXML();

            // The typed text is kept aside because the items are cleared and refilled, and it is
            // put back afterwards.
            string lastItemText = UsercomboBox.Text.Trim();
            UsercomboBox.Items.Clear();
            ProfileManager profileManager = new ProfileManager();
            foreach (string item in profileManager.GetProfiles())
            {
                UsercomboBox.Items.Add(item);
            }
            UsercomboBox.Text = lastItemText;
        }

        /// <summary>
        /// Select user's gredential profile in the creds combo box (user can select all user's credentilas from the ManageUser's dialog)
        /// This fills username and password textboxes with the corresponding credentials from the profile the browse in the combobox to select another profile.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UsercomboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                ProfileManager profileManager = new ProfileManager();
                // SelectedItem is null when the selection is cleared, for example by Items.Clear
                // in btnDestSrcBrowse_Click; the resulting exception lands in the empty catch
                // below and nothing changes.
                NetworkCredential profile = profileManager.GetNetworkCredential(UsercomboBox.SelectedItem.ToString());
                if (profile != null)
                {
                    // The combo text is replaced by the credential's user name rather than the
                    // profile name that was picked.
                    UsercomboBox.Text = profile.UserName;
                    txtPassword.Password = profile.Password;
                }
                else
                    UsercomboBox.Text = UsercomboBox.Text.Trim();
            }
            catch
            {
            }
        }

        private void btnDestSrcBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string lastItemText = UsercomboBox.Text.Trim();
                // Open the user name and password management dialog
                ManagedProfiles profileForm = new ManagedProfiles();

                // ShowDialog blocks until the profile dialog closes, so the reload below sees any
                // profiles added or removed there.
                profileForm.ShowDialog();
                UsercomboBox.Items.Clear();
                ProfileManager profileManager = new ProfileManager();
                foreach (string item in profileManager.GetProfiles())
                {
                    UsercomboBox.Items.Add(item);
                }
                UsercomboBox.Text = lastItemText;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmSPDetails", "btnDestSrcBrowse_Click", ex.Message);
            }
        }

        /// <summary>
        /// fills the tenant names from the xml file.
        /// </summary>
        /// <param name="datasourceXMLPath"></param>
        /// <returns></returns>
        private bool GetTenantDetailsFromXml(string datasourceXMLPath)
        {
            // Stays false unless the settings file exists and its tblExchServerSettings table has
            // at least one row; any exception also yields false.
            bool result = false;
            try
            {
                string type = string.Empty;
                DataSet exchserver_settings_ds = new DataSet();
                DataTable exchserver_settings_tbl = new DataTable("tblExchServerSettings");
                #region get exchange server settings
                DataColumn exchserver_settings_col = new DataColumn("TenantName");
                exchserver_settings_tbl.Columns.Add(exchserver_settings_col);
                exchserver_settings_col = new DataColumn("UserName");
                exchserver_settings_tbl.Columns.Add(exchserver_settings_col);
                exchserver_settings_col = new DataColumn("URL");
                exchserver_settings_tbl.Columns.Add(exchserver_settings_col);
                cboTenantName.Items.Clear();

                // Both callers pass an empty string, so in practice the file is always
                // ServerSettings.XML in the application folder.
                if (String.IsNullOrEmpty(datasourceXMLPath))
                    datasourceXMLPath = Common.ApplicationPath("ServerSettings.XML");

                if (System.IO.File.Exists(datasourceXMLPath))
                {
                    exchserver_settings_ds.ReadXml(datasourceXMLPath);
                    exchserver_settings_tbl = exchserver_settings_ds.Tables["tblExchServerSettings"];
                    // The placeholder occupies index 0, which btnOk_Click treats as no tenant
                    // chosen because it rejects SelectedIndex <= 0; it is added even when the
                    // table turns out to be empty.
                    cboTenantName.Items.Add("<---Select a tenant name--->");
                    if ((exchserver_settings_tbl != null) && (exchserver_settings_tbl.Rows.Count > 0))
                    {
                        foreach (DataRow exchserver_settings in exchserver_settings_tbl.Rows)
                        {
                            string source_username = string.Empty;
                            // Only the TenantName column is read; a table without that column
                            // throws here, and the catch returns false.
                            cboTenantName.Items.Add(string.Format("{0}", exchserver_settings["TenantName"].ToString()));
                        }

                        // Selects the placeholder, so the user must pick a tenant explicitly
                        // unless a recent site sets one.
                        if (cboTenantName.Items.Count > 0) cboTenantName.SelectedIndex = 0;
                        result = true;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("SPLogin", "GetTenantDetailsFromXml", ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// when select item in the list view preview is shown.
        /// </summary>
        private void listView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the list has no selection, for instance after ItemsSource
            // is replaced, and then nothing is filled.
            RecentSitesMapping lb = (RecentSitesMapping)lvReg.SelectedItem;
            if (lb != null)
            {
                txtSiteUrl.Text = lb.Url;
                cboAuthType.Text = lb.Authentication;
                ProfileManager profileManager = new ProfileManager();
                // The stored Username is used as the profile name; when no profile matches, the
                // raw stored name is shown and the password box keeps its previous value.
                NetworkCredential profile = profileManager.GetNetworkCredential(lb.Username);
                if (profile != null)
                {
                    UsercomboBox.Text = profile.UserName;
                    txtPassword.Password = profile.Password;
                }
                else
                    UsercomboBox.Text = lb.Username;
                // Setting Text selects the tenant whose name matches the one stored with the
                // recent site.
                cboTenantName.Text = lb.TenantName;
            }

        }
        /// <summary>
        /// related to new login screen
        /// </summary>
        private void listBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            // Items are matched by lower-cased substring of their ToString text, tested in this
            // order: sites, scope, about edc, new; the first match wins.
            if (lb.SelectedItem.ToString().ToLower().Contains("sites"))
            {
                gRegAndLogin.Visibility = System.Windows.Visibility.Visible;
            }
            else if (lb.SelectedItem.ToString().ToLower().Contains("scope"))
            {
                gRegAndLogin.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (lb.SelectedItem.ToString().ToLower().Contains("about edc"))
            {
                // The about edc option only hides the gAboutEDC panel.
                gAboutEDC.Visibility = System.Windows.Visibility.Hidden;
                string recentSiteXML = string.Empty;
            }
            else
            {
                // An item containing new does nothing; any item matching none of the earlier words
                // shuts down the whole WPF application.
                if (lb.SelectedItem.ToString().ToLower().Contains("new"))
                {
                }
                else
                    System.Windows.Application.Current.Shutdown();
            }

        }

        /// <summary>
        /// load web site with credentials.
        /// </summary>
        private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Input is checked in this order: site URL, then user name, then tenant; only the
                // first failing check shows a message.
                if (txtSiteUrl.Text.Trim() != "")
                {
                    // Authentication index 1 needs no user name, in line with
                    // cboAuthType_SelectionChanged disabling the user fields for that index.
                    if (cboAuthType.SelectedIndex != 1 && UsercomboBox.Text.Trim() == "")
                    {
                        System.Windows.MessageBox.Show("Enter a valid user name", "Task Wizard", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                    else if (cboTenantName.SelectedIndex <= 0)
                    {
                        System.Windows.MessageBox.Show("Select a valid tenant name", "Task Wizard", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                    else
                    {

                        // The progress label and disabled button stop repeated clicks while the
                        // sign-in is pending; both the success and failure paths below restore
                        // them.
                        lblInProgress.Visibility = System.Windows.Visibility.Visible;
                        btnOk.IsEnabled = false;
                        // The sign-in work is queued on the dispatcher at Normal priority, so it
                        // runs after this handler returns.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(async () =>
                        {
                            try
                            {
                                // The controls are read inside the queued lambda, so values typed
                                // before it runs are the ones used.
                                ClientContext SrcCtx = await MailSuite.Support.Common.GetClientContext(cboAuthType.SelectedIndex, txtSiteUrl.Text.Trim(), UsercomboBox.Text.Trim(), txtPassword.Password, 1);
                                Web web = SrcCtx.Web;
                                SrcCtx.Load(web, webTitle => webTitle.Title);
                                // Only the title is requested; running the query is what actually
                                // contacts the site, so bad credentials or a bad URL throw here
                                // and reach the catch below.
                                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(SrcCtx, 5, 500, "SP-btnOk_");
                                List<RecentSitesMapping> listBoxItems = new List<RecentSitesMapping>();
                                // The empty list created above is replaced by the bound list
                                // itself; this cast depends on readSiteMapingFromXML binding a
                                // List<RecentSitesMapping>, and the Add calls below change that
                                // same list.
                                listBoxItems = (List<RecentSitesMapping>)lvReg.ItemsSource;

                                // An entry counts as a duplicate only when URL, user name and
                                // authentication text all match; the tenant is not compared. For
                                // example, the same URL with a different user adds a second entry.
                                var empList = listBoxItems.Cast<RecentSitesMapping>().Where(mappedSite => mappedSite.Url == txtSiteUrl.Text.Trim() && mappedSite.Username == UsercomboBox.Text.Trim() && mappedSite.Authentication == cboAuthType.Text.Trim()).ToList();
                                if (empList.Count == 0)
                                {
                                    // For index 0 the entry stores the selected profile name, or
                                    // the typed text when nothing is selected; every other type
                                    // stores the fixed text Federated Authentication as the user
                                    // name.
                                    if (cboAuthType.SelectedIndex == 0)
                                        listBoxItems.Add(new RecentSitesMapping() { Url = txtSiteUrl.Text.Trim(), Username = UsercomboBox.SelectedItem != null ? UsercomboBox.SelectedItem.ToString() : UsercomboBox.Text.Trim(), Authentication = cboAuthType.Text.Trim(), TenantName = cboTenantName.Text });
                                    else
                                        listBoxItems.Add(new RecentSitesMapping() { Url = txtSiteUrl.Text.Trim(), Username = "Federated Authentication", Authentication = cboAuthType.Text.Trim(), TenantName = cboTenantName.Text });
                                    lvReg.ItemsSource = listBoxItems;
                                }
                                lblInProgress.Visibility = System.Windows.Visibility.Hidden;
                                // The working context and the sign-in values are handed to
                                // ReportViewer's static properties for use after this panel
                                // closes.
                                ReportViewer.ConfigContext = SrcCtx;
                                ReportViewer.AuthenticationComboBox = cboAuthType.SelectedIndex;
                                ReportViewer.UsernameTextBox = UsercomboBox.Text.Trim();
                                ReportViewer.SiteUrlTextBox = txtSiteUrl.Text.Trim();
                                ReportViewer.PasswordTextBox = txtPassword.Password;
                                ReportViewer.TenantName = cboTenantName.Text.Trim();
                                // Saving writes the current list to RecentSites.xml, and
                                // re-reading rebuilds both the recent sites list and the tenant
                                // combo box from disk.
                                saveSiteMapping();
                                readSiteMapingFromXML();
                                btnOk.IsEnabled = true;
                                formsWindow.Close();
                            }
                            catch (Exception ex)
                            {
                                // On failure the button and label are restored and the error text
                                // is shown, so the user can correct the fields and retry.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnok_Click_dispatcher", ex.Message);
                                lblInProgress.Visibility = System.Windows.Visibility.Hidden;
                                btnOk.IsEnabled = true;
                                System.Windows.MessageBox.Show("Could not sign in to the site: " + ex.Message, "Task Wizard", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                            }

                        }));
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Enter a valid site URL", "Task Wizard", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // This catch only covers work done before the dispatcher call; exceptions thrown
                // inside the queued lambda are handled by its own catch.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("SPOnlineReporter", "btnok_Click_dispatcher", ex.Message);
            }
        }

        /// <summary>
        /// close the about edc.
        /// </summary>
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same effect as btnCancel_OnClick below.
            gAboutEDC.Visibility = System.Windows.Visibility.Hidden;
        }


        /// <summary>
        /// hide the about edc.
        /// </summary>
        private void btnCancel_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            gAboutEDC.Visibility = System.Windows.Visibility.Hidden;
        }


        /// <summary>
        /// related to new login dialog.
        /// </summary>
        private void cboAuthType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The check is there because SelectionChanged can fire while the XAML is still
            // loading, before UsercomboBox has been created.
            if (UsercomboBox != null)
            {
                UsercomboBox.IsEnabled = true;
                txtPassword.IsEnabled = true;
                // Both fields are re-enabled first and disabled again only for index 1, so
                // switching back to another type restores them.
                if (cboAuthType.SelectedIndex == 1)
                {
                    UsercomboBox.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                }
            }
        }

        private void picd_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }


        private bool AcceptSelfSignedCert(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Returns true only when the TLS validation reported no policy errors; a name
            // mismatch, chain error or missing certificate is rejected.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Opens a ClaimsWebAuth browser on the target and login pages, shown with parentWindow as
        /// owner when one is given; the cookies and cookie string it returns are kept in the static
        /// fields for GetAuthenticatedContext.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, string loginPageUrl, System.Windows.Forms.Form parentWindow, bool isSecondAttempt)
        {
            using (ClaimsWebAuth authWebBrowser = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                if (parentWindow == null)
                    cookies = authWebBrowser.Show(isSecondAttempt);
                else
                    cookies = authWebBrowser.Show(parentWindow, isSecondAttempt);
                cookieString = authWebBrowser.CookieString;
            }

            return cookies;
        }

        public static ClientContext GetAuthenticatedContext(string targetSiteUrl)
        {
            // Returns null when no cookies have been captured yet, so one of the
            // GetAuthenticatedCookies overloads has to run first.
            if (cookies == null)
                return null;

            var cc = new ClientContext(targetSiteUrl);

            try
            {
                // The handler runs before each request the context sends, building a fresh
                // container from the static cookies at that moment, so a later re-authentication
                // affects the requests that follow.
                cc.ExecutingWebRequest += delegate (object sender, WebRequestEventArgs e)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                    e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    foreach (Cookie cookie in cookies)
                    {
                        e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                    }
                };
            }
            catch
            {
                // Only the handler registration is inside the try; on failure the new context is
                // disposed and the exception rethrown to the caller.
                if (cc != null)
                    cc.Dispose();
                throw;
            }
            return cc;
        }

        /// <summary>
        /// Gets cookies from the given URL through ClaimsWebAuth without showing a window, and
        /// replaces the shared static cookie fields.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {

            using (ClaimsWebAuth authWebBrowser = new ClaimsWebAuth())
            {

                cookies = authWebBrowser.ExtractAuthCookiesFromUrl(url);
                cookieString = authWebBrowser.CookieString;
            }

            return cookies;
        }
        /// <summary>
        /// Copies every item currently in lvReg into a new RecentSitesMappingList and serializes it
        /// to RecentSites.xml, overwriting the previous file.
        /// </summary>
        private void saveSiteMapping()
        {
            RecentSitesMappingList lstMapping = new RecentSitesMappingList();
            foreach (RecentSitesMapping site in lvReg.Items)
            {
                RecentSitesMapping newMapping = new RecentSitesMapping();
                newMapping.Url = site.Url;
                newMapping.Authentication = site.Authentication;
                newMapping.Username = site.Username;
                newMapping.TenantName = site.TenantName;
                lstMapping.mappingDetails.Add(newMapping);
            }

            // The folder is created first so that the StreamWriter below can create the file.
            if (!Directory.Exists(error_log_path))
                Directory.CreateDirectory(string.Format(@"{0}", error_log_path));

            //Save the recent sites on the list to an xml file.
            XmlSerializer serializer = new XmlSerializer(typeof(RecentSitesMappingList));
            StreamWriter file = new StreamWriter((error_log_path + @"\RecentSites.xml"));
            serializer.Serialize(file, lstMapping);
            file.Close();
        }

        /// <summary>
        /// Parses Site elements one at a time; a Site missing any of the four child elements throws
        /// on Value and is skipped and logged. A missing or unreadable file falls into the outer
        /// empty catch and leaves the list empty.
        /// </summary>
        private void readSiteMapingFromXML()
        {
            List<RecentSitesMapping> recentSites = new List<RecentSitesMapping>();
            try
            {
                var xml = XDocument.Load(error_log_path + @"\RecentSites.xml");

                foreach (var SiteItemNode in xml.Descendants("Site"))
                {
                    try
                    {
                        RecentSitesMapping sitemap = new RecentSitesMapping();
                        sitemap.Url = SiteItemNode.Element("Url").Value;
                        sitemap.Authentication = SiteItemNode.Element("Authentication").Value;
                        sitemap.Username = SiteItemNode.Element("Username").Value;
                        sitemap.TenantName = SiteItemNode.Element("TenantName").Value;
                        recentSites.Add(sitemap);
                    }
                    catch (Exception ex)
                    {
                        // Points the shared error log writer at a Log subfolder before writing,
                        // and this also changes where later log entries go.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = error_log_path + @"\Log";
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex.Message);
                    }
                }
            }
            catch
            {
            }
            // Tenant names are reloaded on every call, and this runs whether or not the recent
            // sites file could be read.
            GetTenantDetailsFromXml("");

            // Binds a List<RecentSitesMapping>, which is the type btnOk_Click casts ItemsSource
            // back to.
            lvReg.ItemsSource = recentSites;

            // Selects the first recent site, if there is one.
            if (lvReg.Items.Count > 0) lvReg.SelectedIndex = 0;
        }

        private void tenantOption_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            frmTenant newTenant = new frmTenant();
            newTenant.WMode = 0; // Adding New Tenant
            newTenant.ShowDialog();
            Dictionary<string, string[]> tenantdetails = newTenant.dicTenantdetails;

            // The tenant list is reloaded only when the dialog returns OK; cancelling leaves the
            // combo box unchanged.
            if (newTenant.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                GetTenantDetailsFromXml("");
            }

            // The dialog is disposed only after its DialogResult and tenant details have been
            // read.
            newTenant.Dispose();
        }

        private void cboTenantName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }


    }
}
