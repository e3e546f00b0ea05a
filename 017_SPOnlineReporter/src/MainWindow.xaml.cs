/*
 * Lets a user choose a stored credential profile, enter a SharePoint site URL and an
 * authentication type, and connect. Each successful connection is added to a recent-sites list
 * that is saved as RecentSites.xml in a data folder. The constructor finds that folder from
 * settings.xml or falls back to a default, points the error log at it, and then fills the profile
 * combo and the recent-sites list. Selecting a recent site copies its URL, authentication type and
 * credentials back into the inputs, and btnOK_Click connects, saves the list and reloads it.
 * Static helpers keep claims sign-in cookies in shared fields that later ClientContext requests
 * attach, so a cookie call must come before GetAuthenticatedContext.
 */
using IActions = IxneVio.IActions;
using MailSuite.Support;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using Microsoft.SharePoint.Client.WorkflowServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Security.Policy;
using System.Windows.Forms;

namespace SPOnlineReporter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Controls.UserControl, IActions
    {
        /// <summary>
        /// Shared by all the static sign-in helpers and replaced by each GetAuthenticatedCookies
        /// call. While it is null, GetAuthenticatedContext returns null.
        /// </summary>
        static System.Net.CookieCollection authCookies;
        /// <summary>
        /// Raw cookie text taken from the sign-in form at the same time authCookies is set.
        /// </summary>
        static string currentCookieString = string.Empty;
        public static bool Showmanager = true;
        public enum ReportScope
        {
            Connectedlistonly,
            Alllistsintheconnectedsite,
            Alllistsintheconnectedsiteanditssubsite,
            Connectedsiteonly,
            Connectedsiteanditssubsite,
            /// <summary>
            /// AllLocations has the same underlying value as
            /// Alllistsintheconnectedsiteanditssubsite, so the two compare equal and cannot be
            /// separate cases in one switch.
            /// </summary>
            AllLocations = Alllistsintheconnectedsiteanditssubsite
        }
        public static string SPReportName = string.Empty;
        public static string SPReportHeader = string.Empty;
        public static string SPParentLabel = string.Empty;
        public static ClientContext context = null;
        /// <summary>
        /// Row type that pairs a user title with a selection flag.
        /// </summary>
        public class UserCollectionClass
        {

            public bool IsSelected { get; set; }
            public string UserTitle { get; set; }
        }
        /// <summary>
        /// Row type that pairs a group title with a selection flag.
        /// </summary>
        public class GroupCollectionClass
        {

            public bool IsSelected { get; set; }
            public string GroupTitle { get; set; }
        }

        /// <summary>
        /// Root folder for RecentSites.xml and the Log subfolder. It stays empty until the
        /// constructor resolves it.
        /// </summary>
        string appDataFolder = string.Empty;
        DataTable dtFacets = new DataTable();

        public MainWindow()
        {
            // Counts processes with this executable's name in the current session only. The
            // running process is one of them, so a count above one means another copy is open, and
            // the constructor returns before InitializeComponent or any logging setup.
            var processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Cast<Process>().Where(p => p.SessionId == Process.GetCurrentProcess().SessionId).ToArray();
            if (processes.Length > 1)
                return;
            InitializeComponent();
            System.Windows.Forms.Application.EnableVisualStyles();

            // The config folder is created even when settings.xml is absent, so later reads have a
            // place to look.
            string configPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso", "Contoso Office 365 Management Suite", "6x", "Config");
            if (!System.IO.Directory.Exists(configPath))
            {
                System.IO.Directory.CreateDirectory(configPath);
            }
            string configFile = string.Format("{0}\\{1}", configPath, "settings.xml");
            if (!System.IO.File.Exists(configFile))
            {
                appDataFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Contoso Office 365 Management Suite");
            }
            else
            {
                // Each AppdataFolder element overwrites appDataFolder, so the last readable
                // Location wins. An element without Location throws a NullReferenceException,
                // which is logged, and the loop moves on.
                foreach (XElement xmlElement in XDocument.Load(configFile).Descendants("AppdataFolder"))
                {
                    try
                    {
                        appDataFolder = xmlElement.Element("Location").Value;
                    }

                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("OnlineReporter", "AppDataFolderRead", ex.Message);

                    }
                }
            }
            // If settings.xml exists but holds no readable Location, the default folder is used.
            if (string.IsNullOrWhiteSpace(appDataFolder))
            {
                appDataFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Contoso Office 365 Management Suite");
            }
            // Created here so the log writer and SavetoRecentSites can write into it.
            if (!System.IO.Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(appDataFolder);
            }
            // The log writer is configured before the other methods below run, since their catch
            // blocks all write through ActiveErrorLogWriter.
            ErrorLog.CreateErrorLogWriter(LogFileType.SingleFile);
            ErrorLog.ActiveErrorLogWriter.ProductLongName = "Contoso Office 365 Management Suite";
            ErrorLog.ActiveErrorLogWriter.ProductName = "Contoso Office 365 Management Suite ";
            ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Contoso Office 365 Suite Gateway";
            ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = appDataFolder + "\\Log";
            ErrorLog.ActiveErrorLogWriter.WriteToLog("OnlineReporter", "form_load", "ErrorLog");

            // Looks up the tile view in the list's resources. If the resource is not a ViewBase,
            // the 'as' cast yields null.
            lstRecentSites.View = lstRecentSites.FindResource("tileView") as ViewBase; ;
            Populate_Profiles();
            Populate_RecentSites();

            // Selecting index 0 raises lstRecentSites_SelectionChanged, which fills the URL,
            // authentication type and credentials from the first saved site.
            if (lstRecentSites.Items.Count > 0)
            {
                lstRecentSites.Visibility = Visibility.Visible;
                lstRecentSites.SelectedIndex = 0;
            }
            else
            {
                lstRecentSites.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Lists the stored profile names and then sets the editable text to the current Windows
        /// account, for example DOMAIN\name, even when that account is not a stored profile.
        /// </summary>
        private void Populate_Profiles()
        {
            cmbExchnageProfiles.Items.Clear();
            ProfileManager pm = new ProfileManager();
            foreach (string s in pm.GetProfiles())
            {
                cmbExchnageProfiles.Items.Add(s);
            }
            cmbExchnageProfiles.Text = Environment.UserDomainName + "\\" + Environment.UserName;
        }

        private void lnkAddColumns_Click(object sender, RoutedEventArgs e)
        {   

        }

        /// <summary>
        /// Rebuilds the recent-sites list from RecentSites.xml. A Site element missing Url,
        /// Authentication or Username is logged and skipped, and a missing or unreadable file
        /// leaves the list empty. Every call assigns a new List as ItemsSource, and btnOK_Click
        /// casts that back to List&lt;RecentSitesMapping&gt;.
        /// </summary>
        private void Populate_RecentSites()
        {
            //Load recently connected sites.

            List<RecentSitesMapping> list_mappingDetails = new List<RecentSitesMapping>();

            try
            {

                XDocument xmlDoc = XDocument.Load(appDataFolder + "\\RecentSites.xml");

                foreach (XElement xmlElement in xmlDoc.Descendants("Site"))
                {
                    try
                    {
                        RecentSitesMapping rcSites = new RecentSitesMapping();
                        rcSites.Url = xmlElement.Element("Url").Value;
                        rcSites.Authentication = xmlElement.Element("Authentication").Value;
                        rcSites.Username = xmlElement.Element("Username").Value;
                        list_mappingDetails.Add(rcSites);
                    }

                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.ErrorLogPath = appDataFolder + "\\Log";
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex.Message);
                    }

                }


            }
            catch
            {
            }
            ;
            lstRecentSites.ItemsSource = list_mappingDetails;

        }

        private void lstWebSites_LostMouseCapture(object sender, RoutedEventArgs e)
        {

        }

        private void lstKeepconnectedsites_LostMouseCapture(object sender, RoutedEventArgs e)
        {

        }

        private void lstgroupCollectionData_LostMouseCapture(object sender, RoutedEventArgs e)
        {

        }

        private void lstAddColumn_LostMouseCapture(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Chooses an action by substrings of the selected item's text, tested in order: "sites"
        /// shows the main panel and "scope" collapses it. "about edc" does nothing, and anything
        /// without "new" shuts the application down. Because "sites" is tested first, an item
        /// containing both "sites" and "new" shows the panel.
        /// </summary>
        private void lstScopeCollection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var sele = (System.Windows.Controls.ListBox)sender;
            if (sele.SelectedItem.ToString().ToLower().Contains("sites"))
            {
                mainwindow.Visibility = Visibility.Visible;

            }
            else if (sele.SelectedItem.ToString().ToLower().Contains("scope"))
            {
                mainwindow.Visibility = Visibility.Collapsed;

            }
            else if (sele.SelectedItem.ToString().ToLower().Contains("about edc"))
            {
            }
            else if (!sele.SelectedItem.ToString().ToLower().Contains("new"))
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        //Click on taskwizard tab.
        private void newTask_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Shows the task wizard panel whenever the selection changes, whatever was selected.
            TaskWizards.Visibility = Visibility.Visible;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void Initialize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Queues the cursor reset on the dispatcher at Normal priority, so it runs after work
        /// already queued ahead of it.
        /// </summary>
        private void btnParentLabel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(delegate ()
                {
                    Mouse.OverrideCursor = null;
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "lstgeneralsettings1_Click", ex.Message);
            }
        }

        /// <summary>
        /// Clears selection through the whole tree, starting from the top-level items.
        /// </summary>
        public static void ClearTreeViewSelection(System.Windows.Controls.TreeView tv)
        {
            if (tv != null)
            {
                ClearTreeViewItemsControlSelection(tv.Items, tv.ItemContainerGenerator);
            }
        }

        /// <summary>
        /// Recurses depth-first into each item's children before clearing the item itself. Only
        /// generated containers are visited: ContainerFromIndex gives null for items not yet
        /// generated, so those items and everything under them are skipped.
        /// </summary>
        private static void ClearTreeViewItemsControlSelection(ItemCollection ic, ItemContainerGenerator icg)
        {
            if ((ic != null) && (icg != null))
            {
                for (int i = 0; i < ic.Count; i++)
                {
                    TreeViewItem tvi = icg.ContainerFromIndex(i) as TreeViewItem;
                    if (tvi != null)
                    {
                        ClearTreeViewItemsControlSelection(tvi.Items, tvi.ItemContainerGenerator);
                        tvi.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the profile manager dialog, then refills the combo with the possibly changed
        /// profile list. The user name typed before the dialog is saved first and put back
        /// afterwards, because Items.Clear and the refill can change the combo's text.
        /// </summary>
        private void btnMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string savedUserName = cmbExchnageProfiles.Text.Trim();
                ManagedProfiles mp = new ManagedProfiles();
                mp.ShowDialog();

                // Populate profiles......

                cmbExchnageProfiles.Items.Clear();
                ProfileManager profMgr = new ProfileManager();
                foreach (string s in profMgr.GetProfiles())
                {
                    cmbExchnageProfiles.Items.Add(s);
                }
                cmbExchnageProfiles.Text = savedUserName;
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmSPDetails", "btnDestSrcBrowse_Click", ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected profile's stored user name and password into the inputs. If the
        /// profile has no credential, the typed text is only trimmed. A null SelectedItem, which
        /// happens after Items.Clear, or a failed NetworkCredential cast lands in the empty catch.
        /// </summary>
        private void cmbExchnageProfiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                ProfileManager profManager = new ProfileManager();
                ICredentials profCred = profManager.GetNetworkCredential(cmbExchnageProfiles.SelectedItem.ToString());
                if (profCred != null)
                {

                    NetworkCredential nwc = (NetworkCredential)profCred;
                    cmbExchnageProfiles.Text = nwc.UserName;
                    txtEWmpassword.Password = nwc.Password;
                }
                else
                {
                    cmbExchnageProfiles.Text = cmbExchnageProfiles.Text.Trim();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no error at all.
        /// </summary>
        private bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Shows the claims sign-in form modally, owned by parentWindow when one is given, and
        /// stores the returned cookies and cookie string in the shared static fields. CookieString
        /// is read before the using block disposes the form.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, string loginPageUrl, System.Windows.Forms.Form parentWindow, Boolean isSecondAttempt)
        {
            using (ClaimsWebAuth claimForm = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                // Displays the form
                if (parentWindow == null)
                {
                    authCookies = (claimForm.Show(isSecondAttempt));
                }
                else
                {
                    authCookies = claimForm.Show(parentWindow, isSecondAttempt);
                }

                currentCookieString = claimForm.CookieString;

            }
            return authCookies;
        }
        /// <summary>
        /// Returns null unless a GetAuthenticatedCookies call has already filled authCookies. The
        /// local context hides the static field of the same name, and this method leaves that field
        /// unchanged.
        /// </summary>
        public static ClientContext GetAuthenticatedContext(string targetSiteUrl)
        {
            if (authCookies == null) return null;

            ClientContext context = new ClientContext(targetSiteUrl);

            try
            {
                // The handler reads the static authCookies each time a request runs, not when it
                // is attached. Each request gets a new container, so a later sign-in also changes
                // the cookies used by contexts that already exist.
                context.ExecutingWebRequest += new EventHandler<Microsoft.SharePoint.Client.WebRequestEventArgs>((sender, e) =>
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                    e.WebRequestExecutor.WebRequest.Proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    foreach (Cookie cookie in authCookies)
                    {
                        e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                    }
                });
            }
            catch
            {
                // only dispose context on error since the object will be used in pages.
                if (context != null) context.Dispose();
                throw; // need to re-throw error to prevent issues with Login loop.
            }

            return context;
        }

        /// <summary>
        /// Non-interactive overload that gets cookies from the URL without showing a form. It
        /// overwrites the same shared static fields as the other overload.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {
            using (ClaimsWebAuth claimForm = new ClaimsWebAuth())
            {

                authCookies = claimForm.ExtractAuthCookiesFromUrl(url);
                currentCookieString = claimForm.CookieString;

            }
            return authCookies;

        }
        private void frmReports_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void mainwindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void aboutItemLabel_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.contoso.example/support/technical-support-form.htm");
        }

        private void lbtnForumEDC_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.contoso.example/products/sharepoint-integration/external-data-connector.htm");
        }

        private void aboutwindow_Closing(object sender, CancelEventArgs e)
        {

        }

        private void OpenReport(object o, RoutedEventArgs args)
        {
            try
            {
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "lstgeneralsettings1_Click", ex.Message);
            }
        }

        /// <summary>
        /// Hides the tab header strip by setting the first row of the template's root Grid to zero
        /// height. If the first visual child is not a Grid, the cast fails and the error is logged.
        /// </summary>
        private void lstRibbonTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ((Grid)System.Windows.Media.VisualTreeHelper.GetChild((DependencyObject)sender, 0)).RowDefinitions[0].Height = new GridLength(0.0);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "ribHyperVSuite_Loaded", ex.Message);
            }
        }

        private void lstRibbonTabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks every left-button press as handled during tunnelling, so clicking cannot
            // switch tabs and tabs change only from code.
            e.Handled = true;
        }

        private void bltnSupport_Click(object sender, RoutedEventArgs e)
        {

        }

        private void lstgeneralsettings1_Click(object sender, RoutedEventArgs e)
        {
            // Setting index 0 raises lstScopeCollection_SelectionChanged, which acts on the first
            // item's text.
            lstScopeCollection.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the inputs from the chosen saved site and looks up the stored credential by its
        /// saved user name. When no credential is stored, only the user name is filled and the
        /// password box keeps whatever it held.
        /// </summary>
        private void lstRecentSites_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            RecentSitesMapping auSel = (RecentSitesMapping)lstRecentSites.SelectedItem;
            if (auSel != null)
            {
                txtsspUrl.Text = auSel.Url;
                cmbAuthenticationType.Text = auSel.Authentication;

                ProfileManager pm = new ProfileManager();
                NetworkCredential profCred = (NetworkCredential)pm.GetNetworkCredential(auSel.Username);

                if (profCred != null)
                {

                    NetworkCredential nwc = (NetworkCredential)profCred;
                    cmbExchnageProfiles.Text = nwc.UserName;
                    txtEWmpassword.Password = nwc.Password;
                }
                else
                {
                    cmbExchnageProfiles.Text = auSel.Username;
                }
            }

        }

        private void lbtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void LabelAdded(object sender, MouseButtonEventArgs e)
        {

        }

        private void cmbAuthenticationType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            // The null check is needed because SelectionChanged can fire while InitializeComponent
            // is still building the control, before cmbExchnageProfiles exists. Index 1 disables
            // both credential inputs, and any other index turns them back on.
            if (cmbExchnageProfiles != null)
            {
                cmbExchnageProfiles.IsEnabled = true;
                txtEWmpassword.IsEnabled = true;

                if (cmbAuthenticationType.SelectedIndex == 1)
                {
                    cmbExchnageProfiles.IsEnabled = false;
                    txtEWmpassword.IsEnabled = false;
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                if (txtsspUrl.Text.Trim() != string.Empty)
                {
                    // A user name is required for every authentication index except 4.
                    if (cmbAuthenticationType.SelectedIndex != 4 && cmbExchnageProfiles.Text.Trim() == string.Empty)
                    {
                        System.Windows.MessageBox.Show("Enter a valid user name", "Task Wizard", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;

                    }

                    StatusInfo.Visibility = Visibility.Visible;
                    // The connection runs as a queued async delegate, so the click handler returns
                    // at once. btnOk is turned back on when the connection finishes or fails.
                    btnOk.IsEnabled = false;
                    // The connection runs as a queued async delegate, so the click handler returns
                    // right away; btnOk is turned back on when the connection finishes.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(async () =>
                     {
                         try
                         {
                             // Passes the authentication index, the trimmed URL and user name, the
                             // password and a fixed 1 through to Common.
                             ClientContext ctx = await Common.GetClientContext(cmbAuthenticationType.SelectedIndex, txtsspUrl.Text.Trim(),  cmbExchnageProfiles.Text.Trim(), txtEWmpassword.Password, 1);
                             ClientContext context = ctx;
                             
                             context.Load(context.Web, webTitle => webTitle.Title);

                             // The Title load is only sent to the server by this call, so a bad
                             // URL or bad credentials show up here as an exception, and the catch
                             // below reports it.
                             Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "SP-btnOk");
                             List<RecentSitesMapping> list_mappingDetails = new List<RecentSitesMapping>();

                            

                             // Replaces the empty list built just above with the list currently
                             // bound to the control.
                             list_mappingDetails = (List<RecentSitesMapping>)lstRecentSites.ItemsSource;

                            // A site counts as already saved only when URL, user name and
                            // authentication text all match exactly, case included. The same URL
                            // with another user name is added as a new entry.
                            if ((list_mappingDetails.Where(mappedSite => mappedSite.Url == txtsspUrl.Text.Trim() && mappedSite.Username == cmbExchnageProfiles.Text.Trim() && mappedSite.Authentication == cmbAuthenticationType.Text.Trim()).ToList()).Count == 0)
                            {
                                list_mappingDetails.Add(new RecentSitesMapping
                                {
                                    Url = txtsspUrl.Text.Trim(),
                                    Username = cmbExchnageProfiles.Text.Trim(),
                                    Authentication = cmbAuthenticationType.Text.Trim()

                                });
                                lstRecentSites.ItemsSource = list_mappingDetails;
                            }

                            StatusInfo.Visibility = Visibility.Hidden;


                            // The list is saved first and then read back, so the list on screen
                            // matches what was written to RecentSites.xml.
                            SavetoRecentSites();


                            Populate_RecentSites();
                            btnOk.IsEnabled = true;

                         }
                         catch (Exception ex)
                         {
                             ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnok_Click_dispatcher", ex.Message);
                             StatusInfo.Visibility = Visibility.Hidden;
                             btnOk.IsEnabled = true;
                             System.Windows.MessageBox.Show("Could not sign in to the site: " + ex.Message, "Task Wizard", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                         }

                     }));


                    
                }
                else
                {
                    System.Windows.MessageBox.Show("Enter a valid site URL", "Task Wizard", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Copies each listed site's URL, authentication type and user name into a
        /// RecentSitesMappingList and serializes it as XML. The new file replaces RecentSites.xml
        /// completely.
        /// </summary>
        private void SavetoRecentSites()
        {
            RecentSitesMappingList rsml = new RecentSitesMappingList();

            foreach (RecentSitesMapping rsm in lstRecentSites.Items)
            {
                RecentSitesMapping nrsm = new RecentSitesMapping();
                nrsm.Url = rsm.Url;
                nrsm.Authentication = rsm.Authentication;
                nrsm.Username = rsm.Username;

                rsml.mappingDetails.Add(nrsm);
            }



            // Recreates the folder in case it was removed after the constructor created it.
            if (!System.IO.Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(string.Format("{0}", appDataFolder));
            }
            XmlSerializer xSerializer = new XmlSerializer(typeof(RecentSitesMappingList));
            StreamWriter sWriter = new StreamWriter(appDataFolder + "\\RecentSites.xml");
            xSerializer.Serialize(sWriter, rsml);
            sWriter.Close();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
        }

        public void CloseTab(TabItem tabItem)
        {
            try
            {
                // Removing a tab that is not in the control leaves the collection unchanged.
                tabSSP.Items.Remove(tabItem);
            }
            catch (Exception ex)
            {
            }

        }

        private void taskwizardtext_Click(object sender, RoutedEventArgs e)
        {
                // Opens the scheduler modally with the current URL, user name, password and
                // authentication index, as typed and without trimming.
                TaskScheduler tschd = new TaskScheduler(txtsspUrl.Text, cmbExchnageProfiles.Text, txtEWmpassword.Password, cmbAuthenticationType.SelectedIndex, false, "", "");
                tschd.ShowDialog();
        }

        private void swap_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
