/*
 * Handles the Outlook, mailbox-export and OneDrive-archive parts of the user deprovisioning
 * control. LoadOutlookProcessing starts a status-updater process named "LoadOutlookUsers" when
 * archiving or admin access is wanted. FillOutlookProfiles fetches the online recipients into
 * adusers once, and LoadOutlookUsers matches them against the local Outlook MAPI session to fill
 * two profile pickers and list deprovisioned users with no mailbox there. Recent admin URLs and
 * archive folders are kept in XML files next to the error log: each Write method reloads its file
 * and appends the current text if it is new. Most handlers catch exceptions and write the message
 * to the module's error log.
 */
using Microsoft.SharePoint.Client;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Xaml;
using Microsoft.Office.Interop;
using System.Management.Automation;
using System.Windows.Forms;
using Office = Microsoft.Office.Interop.Outlook;
using Pelvera.Office.Application.Licensing;
using DataTable = System.Data.DataTable;
using ListView = System.Windows.Controls.ListView;
using Label = System.Windows.Controls.Label;
using Image = System.Windows.Controls.Image;
using PelveraTaskScheduler;
using DataGrid = System.Windows.Controls.DataGrid;
using ComboBox = System.Windows.Controls.ComboBox;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Binding = System.Windows.Data.Binding;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Attribute = System.Attribute;
using LogFactory = Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Management;
using SPOnlineReporter;
using MailExport;
using System.Security.Permissions;
using System.Threading.Tasks.Dataflow;
using static Pelvera.Office.Application.UI.ProcessStatusDialog;
using PowerShell = System.Management.Automation.PowerShell;
namespace IxneVio.Deprovision_Users
{
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        #region Outlook Processing
        /// <summary>
        /// Entry point for the Outlook section. It hides the missing-users panel first, so results
        /// from an earlier load do not stay on screen. If neither flag below is set, hiding the
        /// panel is all it does.
        /// </summary>
        public void LoadOutlookProcessing()
        {
            try
            {
                PnlArchivingMissingUsersGrid.Visibility = Visibility.Hidden;
                // blnArchiveMailbox is tested as a plain bool and blnGrantUserAccesstoAdmin
                // against true; either one is enough to start loading.
                if (blnArchiveMailbox || blnGrantUserAccesstoAdmin == true)
                {
                    // A new updater is built on each call, and its start and cancel handlers are
                    // attached before StartProcess runs. "LoadOutlookUsers" is the process name
                    // handed to the updater.
                    objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += objStatusUpdater_ProcessStart;
                    objStatusUpdater.ProcessCancel += objStatusUpdater_ProcessCancel;
                    objStatusUpdater.StartProcess(null, "LoadOutlookUsers", null);
                }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetuserpasswordCheckbox_Checked", ex.Message);
            }
        }
        #endregion
        #region Export User Mailbox
        /// <summary>
        /// Lets the user pick an export folder and makes it the current archive location. A
        /// cancelled dialog leaves SelectedPath empty, and Directory.Exists returns false for an
        /// empty string, so the combo box is left as it was.
        /// </summary>
        private void btnUserMailboxExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowDialog();
                if (Directory.Exists(dlg.SelectedPath))
                {
                    string exportpath = dlg.SelectedPath;
                    // The path is added to the drop-down list and also set as the text, so it
                    // shows as the current choice. Picking the same folder again adds a second
                    // copy.
                    txtArchiveLocation.Items.Add(exportpath);
                    txtArchiveLocation.Text = exportpath;
                }
            }
            catch (System.Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnUserMailboxExport_Click", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Only posts a status line. It needs objStatusUpdater to have been created by
        /// LoadOutlookProcessing first.
        /// </summary>
        private void SqlFUpdate()
        {
            objStatusUpdater.OnProcessStatusUpdate("Checking for required permissions...");
        }

        /// <summary>
        /// Caches the tenant's online recipients in adusers. The remote call runs only while the
        /// list is empty, so later calls reuse the first result. adusers must already be a list
        /// object, because Count is read before anything is assigned.
        /// </summary>
        private void FillOutlookProfiles()
        {
            try
            {
                if (adusers.Count == 0)
                {
                    // EnumerateOnlineRecipients takes a SecureString, so the stored plain password
                    // is copied into one character by character.
                    var credentails = new SecureString();
                    var passwordChars = MailSuite.Support.Valuestore.Password.ToCharArray();
                    foreach (var c in passwordChars)
                    {
                        credentails.AppendChar(c);
                    }
                    var Admin = new MailExport.ADUserDetails();
                    adusers = Admin.EnumerateOnlineRecipients(credentails, MailSuite.Support.Valuestore.UserName);
                }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillOutlookProfiles", ex.Message);
            }
        }
        /// <summary>
        /// Matches Outlook's top-level session folders to tenant users by name. Each folder whose
        /// name equals a user's Email exactly, with case counted, adds that Email to both the
        /// archive and grant-access pickers. When Permissionstatus is set, it also lists every
        /// deprovisioned user who has no such folder. Any COMException in the outer block,
        /// including one from creating the Outlook application, is treated as Outlook not being
        /// installed.
        /// </summary>
        private void LoadOutlookUsers(List<ADUserDetails> adUsers)
        {
            try
            {
                cboArchiveUserOutlookProfiles.Items.Clear();
                cboGrantaccesstoOutlookProfiles.Items.Clear();
                // Creating Outlook.Application through COM is the step that fails on a machine
                // without Outlook. That failure ends up in the COMException handler below.
                Office.Application objApp = new Office.Application();
                Office.NameSpace objNS = objApp.GetNamespace("MAPI");
                // The flag is cleared only after the Outlook application and its MAPI namespace
                // have been created, so a failed start leaves OutlookMissing set to true.
                OutlookMissing = false;
                // Each folder is checked inside its own try, so one unreadable folder is logged
                // and the loop moves on to the next.
                foreach (Office.Folder folder in objNS.Session.Folders)
                {
                    try
                    {
                        // If several users share the same Email, only the first match is added, so
                        // each folder adds at most one entry to each picker.
                        var mailBoxlist = from userDetail in adUsers.Cast<ADUserDetails>()
                                          where userDetail.Email == folder.Name
                                          select userDetail;
                        if (mailBoxlist.ToList().Count > 0)
                        {
                            cboArchiveUserOutlookProfiles.Items.Add(mailBoxlist.ToList()[0].Email);
                            cboGrantaccesstoOutlookProfiles.Items.Add(mailBoxlist.ToList()[0].Email);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOutlookUsers", ex.Message);
                    }
                }


                try
                {

                    // Selects the first matched mailbox in each picker. An empty picker is left
                    // with no selection, because setting index 0 on an empty list would not be
                    // valid.
                    if (cboArchiveUserOutlookProfiles.Items.Count > 0)
                    {
                        cboArchiveUserOutlookProfiles.SelectedIndex = 0;
                    }
                    if (cboGrantaccesstoOutlookProfiles.Items.Count > 0)
                    {
                        cboGrantaccesstoOutlookProfiles.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOutlookUsers", ex.Message);
                }
                // The missing-mailbox list is built only when Permissionstatus is true. Otherwise
                // the panel stays hidden, as set in LoadOutlookProcessing.
                if (Permissionstatus)
                {
                    // Changes to ItemsSource go through Dispatcher.Invoke, which runs the action
                    // on the control's UI thread and waits for it to finish.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        lstArchiveMissingUsers.ItemsSource = null;

                    }));

                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Each entry's Key is compared as a folder name and Value[0] as an email
                    // address. An entry with an empty value array throws here; that is logged, and
                    // the user is skipped.
                    foreach (KeyValuePair<string, string[]> lvItem in dctDeprovisionUsersColl)
                    {
                        try
                        {
                            // The session folders are listed again for each user. A user is
                            // reported missing only when no folder name equals either the Key or
                            // Value[0]. For example, a user whose email matches a folder is not
                            // listed even if the display name differs.
                            if (objNS.Session.Folders.Cast<Office.Folder>().Where(f => f.Name == lvItem.Key || f.Name == lvItem.Value[0].ToString()).ToList().Count == 0)
                            {
                                string lstName = lvItem.Key;
                                string lstEmailAddr = lvItem.Value[0];

                                // Dispatcher.Invoke is synchronous, so every item is in
                                // Listviewcollection before the list is bound below.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    ListviewCol myLVItem = new ListviewCol()
                                    {
                                        MBName = lstName,
                                        MBEmailAddress = lstEmailAddr
                                    };
                                    Listviewcollection.Add(myLVItem);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadoutlookusers", ex.Message);
                        }
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lstArchiveMissingUsers.ItemsSource = Listviewcollection;
                    }));

                    // Items.Count is read after the new source is bound, so the panel is shown
                    // only when at least one deprovisioned user has no Outlook folder.
                    if (lstArchiveMissingUsers.Items.Count == 0)
                    {
                        PnlArchivingMissingUsersGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        PnlArchivingMissingUsersGrid.Visibility = Visibility.Visible;
                    }
                       }
            }
            catch (System.Runtime.InteropServices.COMException cex)
            {
                // This flag is how the rest of the control can tell that the Outlook features are
                // unavailable after the load has failed.
                OutlookMissing = true;
                System.Windows.MessageBox.Show("Microsoft Outlook must be installed in the machine running this application for using this feature", "Outlook", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadoutlookusers", ex.Message);
            }
        }

        private void rbtnArchiveUserSkipExport_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rbtnArchiveUserUseSameFileExport_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rbtnArchiveUserRenamefileforExport_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Pressing Space on a row toggles the "ForwardCheckbox" inside that row. Key presses that
        /// start on a checkbox are left alone, because the checkbox already toggles itself and
        /// handling them here would toggle it twice.
        /// </summary>
        private void lvwSelectedMailboxtoAttachEmailId_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Space && !(e.OriginalSource is System.Windows.Controls.CheckBox))
                {
                    int index = lvwSelectedMailboxtoAttachEmailId.SelectedIndex;
                    // Gets the row container for the selected index, then searches its visual tree
                    // for the checkbox by name.
                    System.Windows.Controls.ListViewItem item = (System.Windows.Controls.ListViewItem)(lvwSelectedMailboxtoAttachEmailId.ItemContainerGenerator.ContainerFromIndex(index));

                    System.Windows.Controls.CheckBox isChecked = FindVisualChild<System.Windows.Controls.CheckBox>(item, "ForwardCheckbox");

                    // IsChecked is a nullable bool, so an indeterminate (null) box falls to the
                    // else branch and becomes checked.
                    if (isChecked.IsChecked == true)
                    {
                        isChecked.IsChecked = false;
                    }
                    else
                    {
                        isChecked.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedMailboxtoAttachEmailId_PreviewKeyDown", ex.Message);
            }
        }

        /// <summary>
        /// Shows the archive prerequisites window modally, so the caller waits until the user
        /// closes it.
        /// </summary>
        private void LoadPrerequisite()
        {
            FrmBeforeGettingStartedtoArchiveMailbox objGettingNeed = new FrmBeforeGettingStartedtoArchiveMailbox();
            objGettingNeed.ShowDialog();
        }


        /// <summary>
        /// Depth-first search of the visual tree. It returns the first descendant that is of type
        /// childItem and whose FrameworkElement name equals name exactly. Each child is tested, and
        /// then its own subtree is searched before the next sibling is tried. It returns null when
        /// nothing matches.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
    where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }



        private void btnGettingStarted_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the recent-sites list from RecentSites.xml. Every Site element needs Url,
        /// Authentication, Username and TenantName children. If one is missing, .Value throws, that
        /// site is logged and skipped, and it is neither returned nor shown. If the file is
        /// missing, XDocument.Load throws before the combo boxes are cleared, and an empty list is
        /// returned. Both admin URL combo boxes are cleared even when load is false, so a call with
        /// false leaves them empty.
        /// </summary>
        List<RecentSitesMapping> LoadSites(bool load)
        {
            List<RecentSitesMapping> sitelist = new List<RecentSitesMapping>();
            try
            {
                // The file sits in the directory that holds the error log path, so every
                // recent-sites file for this module shares that location.
                var xmlSites = from xmlList in XDocument.Load(Directory.GetParent(LogFactory.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\RecentSites.xml").Descendants("Site") select xmlList;
                cboAdminUrlforODAccess.Items.Clear();
                cboAdminUrlforODArchive1.Items.Clear();
                foreach (var element in xmlSites)
                    try
                    {
                        RecentSitesMapping mapping = new RecentSitesMapping();
                        mapping.Url = element.Element("Url").Value;
                        mapping.Authentication = element.Element("Authentication").Value;
                        mapping.Username = element.Element("Username").Value;
                        mapping.TenantName = element.Element("TenantName").Value;
                        // load only decides whether URLs go into the two combo boxes; the returned
                        // list is built either way.
                        if (load)
                        {
                            cboAdminUrlforODAccess.Items.Add(element.Element("Url").Value);
                            cboAdminUrlforODArchive1.Items.Add(element.Element("Url").Value);
                        }
                        sitelist.Add(mapping);


                    }
                    catch (Exception ex)
                    {
                        LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSites()", ex.Message);
                    }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSites", ex.Message);
            }
            return sitelist;
        }

        /// <summary>
        /// Same pattern as LoadSites, for the archive-location history in Task
        /// Settings\De-provision Users\OneDriveArchiveLocation.xml under the error-log folder. Only
        /// the Url child is read. txtArchiveLocation's drop-down items are cleared whatever load
        /// is, once the file has loaded.
        /// </summary>
        List<RecentSitesMapping> LoadExportLocation(bool load)
        {
            List<RecentSitesMapping> exportLocallist = new List<RecentSitesMapping>();
            try
            {               
                var xmlSites = from xmlList in XDocument.Load(Directory.GetParent(LogFactory.ActiveErrorLogWriter.ErrorLogPath).FullName + "\\Task Settings\\De-provision Users\\OneDriveArchiveLocation.xml").Descendants("Site") select xmlList;
                txtArchiveLocation.Items.Clear();
                foreach (var element in xmlSites)
                    try
                    {
                        RecentSitesMapping mapping = new RecentSitesMapping();
                        mapping.Url = element.Element("Url").Value;                      
                        if (load)
                        {                           
                            txtArchiveLocation.Items.Add(element.Element("Url").Value);                           
                        }
                        exportLocallist.Add(mapping);

                    }
                    catch (Exception ex)
                    {
                        LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadExportLocation()", ex.Message);
                    }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadExportLocation", ex.Message);
            }
            return exportLocallist;
        }
        /// <summary>
        /// Rewrites RecentSites.xml with the existing entries plus the trimmed text of
        /// cboAdminUrlforODArchive if that exact string is not already there. The check counts
        /// case. For example, a file holding A and B with text " C " is written back as A, B, C.
        /// With text "B", it is written back unchanged. An empty text is stored as an empty Url the
        /// first time. Calling LoadSites(false) here also empties the two combo boxes that
        /// LoadSites fills.
        /// </summary>
        void WriteRecentSites()
        {
            try
            {
                List<RecentSitesMapping> sitelist = LoadSites(false);
                var mappingObj = new RecentSitesMappingList();
                foreach (var mapping in sitelist)
                {
                    // Entries are copied field by field into the serializable list type, so all
                    // four values from the file are kept.
                    RecentSitesMapping mapping1 = new RecentSitesMapping();
                    mapping1.Url = mapping.Url;
                    mapping1.Authentication = mapping.Authentication;
                    mapping1.Username = mapping.Username;
                    mapping1.TenantName = mapping.TenantName;
                    mappingObj.mappingDetails.Add(mapping1);
                }
                if ((from mappingRecent in sitelist.Cast<RecentSitesMapping>()
                     where mappingRecent.Url == cboAdminUrlforODArchive.Text.Trim()
                     select mappingRecent).ToList().Count == 0)
                {
                    RecentSitesMapping mapping = new RecentSitesMapping();
                    mapping.Url = cboAdminUrlforODArchive.Text.Trim();
                    // New entries are saved with empty authentication, username and tenant values,
                    // because only the URL is known at this point.
                    mapping.Authentication = "";
                    mapping.Username = "";
                    mapping.TenantName = "";
                    mappingObj.mappingDetails.Add(mapping);
                }
                // Only the log's parent directory is created if it is missing; the file itself is
                // then overwritten, not appended to.
                DirectoryInfo dirInfo = Directory.GetParent(LogFactory.ActiveErrorLogWriter.ErrorLogPath);
                if (!Directory.Exists(dirInfo.FullName))
                {
                    Directory.CreateDirectory(string.Format("{0}", dirInfo.FullName));
                }
                XmlSerializer writer = new XmlSerializer(typeof(RecentSitesMappingList));
                // The StreamWriter opens the file with append set to false, so the serialized list
                // replaces the whole previous file.
                System.IO.StreamWriter file = new System.IO.StreamWriter(dirInfo.FullName + "\\RecentSites.xml");
                writer.Serialize(file, mappingObj);
                file.Close();
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRecentSites()", ex.Message);
            }

        }
        /// <summary>
        /// Same read-append-overwrite cycle as WriteRecentSites, for the archive folder typed or
        /// picked in txtArchiveLocation. The Task Settings\De-provision Users subfolder must
        /// already exist: only its parent is created here, and if the subfolder is missing, the
        /// StreamWriter throws and the error is logged.
        /// </summary>
        void WriteRecentArchiveLocation()
        {
            try
            {
                // Reloading with load set to false empties txtArchiveLocation's drop-down list as
                // a side effect.
                List<RecentSitesMapping> exportLocationlist = LoadExportLocation(false);
                var mappingObj = new RecentSitesMappingList();
                foreach (var mapping in exportLocationlist)
                {
                    RecentSitesMapping mapping1 = new RecentSitesMapping();
                    mapping1.Url = mapping.Url;
                    mappingObj.mappingDetails.Add(mapping1);
                }
                if ((from mappingRecent in exportLocationlist.Cast<RecentSitesMapping>()
                     where mappingRecent.Url == txtArchiveLocation.Text.Trim()
                     select mappingRecent).ToList().Count == 0)
                {
                    RecentSitesMapping mapping = new RecentSitesMapping();
                    mapping.Url = txtArchiveLocation.Text.Trim();
                    mappingObj.mappingDetails.Add(mapping);
                }
                DirectoryInfo dirInfo = Directory.GetParent(LogFactory.ActiveErrorLogWriter.ErrorLogPath);
                if (!Directory.Exists(dirInfo.FullName))
                {
                    Directory.CreateDirectory(string.Format("{0}", dirInfo.FullName));
                }
                XmlSerializer writer = new XmlSerializer(typeof(RecentSitesMappingList));
                System.IO.StreamWriter file = new System.IO.StreamWriter(dirInfo.FullName+"\\Task Settings\\De-provision Users\\OneDriveArchiveLocation.xml");
                writer.Serialize(file, mappingObj);
                file.Close();
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteRecentArchiveLocation()", ex.Message);
            }

        }


        private void btnAddList_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// The only check is that the trimmed admin URL is not blank; text made only of spaces
        /// counts as empty and shows the prompt.
        /// </summary>
        private bool IsValidInputs()
        {

            if (cboAdminUrlforODArchive.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Enter a valid site URL.", "OneDrive URL", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Builds a SharePoint Online client context for the entered URL and opens the OneDrive
        /// archive window on it. The context uses this control's Username and Password fields,
        /// while the window is given the stored Valuestore credentials. personalurl and
        /// parentContext are kept in fields, so they stay set after the window closes. Creating the
        /// ClientContext sends no request, so a wrong URL or password only shows up once the window
        /// uses the context.
        /// </summary>
        private void btnViewDocuments_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsValidInputs() == true)
                {
                    personalurl = cboAdminUrlforODArchive.Text.Trim();
                    parentContext = new ClientContext(personalurl);
                    // SharePointOnlineCredentials needs the password as a SecureString, so the
                    // characters are appended one at a time.
                    var credentails = new SecureString();
                    var passwordChars = Password.ToCharArray();
                    foreach (var c in passwordChars)
                    {
                        credentails.AppendChar(c);
                    }
                    parentContext.Credentials = new SharePointOnlineCredentials(Username, credentails);
                    if (parentContext != null)
                    {
                        // The window is owned by the application's main window and shown modally;
                        // it also gets the same deprovision user dictionary that this control
                        // uses.
                        WndArchiveOneDriveContent riseNewWindow = new WndArchiveOneDriveContent();
                        riseNewWindow.Owner = Application.Current.MainWindow;
                        riseNewWindow.Username = MailSuite.Support.Valuestore.UserName;
                        riseNewWindow.Password = MailSuite.Support.Valuestore.Password;
                        riseNewWindow.personalurl = personalurl;
                        riseNewWindow.parentContext = parentContext;
                        riseNewWindow.dctSelectedUsers = dctDeprovisionUsersColl;
                        riseNewWindow.ShowDialog();
                    }

                    else
                    {
                        System.Windows.MessageBox.Show("Enter valid OneDrive Site URL", "OneDrive Site", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddList_Click", ex.Message);
            }


        }

        /// <summary>
        /// Same folder picker as the mailbox export button, feeding the same txtArchiveLocation
        /// combo box; a cancelled dialog again fails Directory.Exists and changes nothing.
        /// </summary>
        private void btnArchiveOneDrive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowDialog();
                if (Directory.Exists(dlg.SelectedPath))
                {
                    string exportpath = dlg.SelectedPath;
                    txtArchiveLocation.Items.Add(exportpath);
                    txtArchiveLocation.Text = exportpath;
                }
            }
            catch (System.Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnUserMailboxExport_Click", ex.Message);
            }
        }
        /// <summary>
        /// When a forwarding source user is chosen, it restores that user's saved forwarding
        /// settings. Value[5] holds the mailbox type: "OtherMailbox", "SharedMailbox" and
        /// "DistributionGroups" select tabs 0, 1 and 2. Any other value leaves the tab as it is but
        /// is still stored in ForwardingType. The list is then rebuilt so that only the row whose
        /// MBName equals Value[0], ignoring case, is checked. Every exception is swallowed without
        /// logging, so, for example, a cleared selection with a null SelectedItem just ends the
        /// handler.
        /// </summary>
        private void drpSelectForwardUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                drpSelectForwardUsers.Text = drpSelectForwardUsers.Text.Trim();
                var vallistcheck = drpSelectForwardUsers.SelectedItem.ToString();
                // The Keys test uses the collection's own key comparison, and the loop below then
                // matches keys ignoring case, so only entries that pass both tests are applied.
                if (ForwardEmailUserCollection.Keys.Contains(vallistcheck) == true)
                {
                    foreach (var objForwardAddressDetails in ForwardEmailUserCollection)
                    {
                        if (objForwardAddressDetails.Key.ToString().Equals(vallistcheck, StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            string forwDetail = objForwardAddressDetails.Value[5].ToString();
                            if (forwDetail == "OtherMailbox")
                            {
                                UserSelection.SelectedIndex = 0;
                            }
                            else if (forwDetail == "SharedMailbox")
                            {
                                UserSelection.SelectedIndex = 1;
                            }
                            else if (forwDetail == "DistributionGroups")
                            {
                                UserSelection.SelectedIndex = 2;
                            }
                            ForwardingType = forwDetail;
                            // MailboxEnumeration is called before the list items are read, so the
                            // rebuilt rows come from whatever lvwSelectedMailboxtoAttachEmailId
                            // holds after that call.
                            MailboxEnumeration();
                            // New row objects are built instead of editing the old ones, so the
                            // checked state comes only from the saved Value[0] comparison. MBColor
                            // is reset to "No" on every row.
                            List<ForwardAddressListviewCol> lvwSelectedMailboxtoAttachEmailId_itemsource = new List<ForwardAddressListviewCol>();

                            foreach (ForwardAddressListviewCol item in lvwSelectedMailboxtoAttachEmailId.Items)
                            {
                                if (string.Equals(objForwardAddressDetails.Value[0], item.MBName, StringComparison.InvariantCultureIgnoreCase) == true)
                                {
                                    ForwardAddressListviewCol listvieww_item_source = new ForwardAddressListviewCol
                                    {
                                        Tag = item.MBName,
                                        MBItem = true,
                                        MBName = item.MBName,
                                        MBEmailAddress = item.MBEmailAddress,
                                        MBDistingName = item.MBDistingName,
                                        MBAlias = item.MBAlias,
                                        MBIdentity = item.MBIdentity,
                                        MBType = item.MBType,
                                        MBColor = "No"
                                    };

                                    lvwSelectedMailboxtoAttachEmailId_itemsource.Add(listvieww_item_source);
                                }
                                else
                                {
                                    ForwardAddressListviewCol listvieww_item_source = new ForwardAddressListviewCol
                                    {
                                        Tag = item.MBName,
                                        MBItem = false,
                                        MBName = item.MBName,
                                        MBEmailAddress = item.MBEmailAddress,
                                        MBDistingName = item.MBDistingName,
                                        MBAlias = item.MBAlias,
                                        MBIdentity = item.MBIdentity,
                                        MBType = item.MBType,
                                        MBColor = "No"
                                    };

                                    lvwSelectedMailboxtoAttachEmailId_itemsource.Add(listvieww_item_source);
                                }

                            }

                            // ItemsSource is cleared before it is set again, so the control drops
                            // the old rows before binding the new list, sorted by MBName.
                            lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                            lvwSelectedMailboxtoAttachEmailId.ItemsSource = lvwSelectedMailboxtoAttachEmailId_itemsource.OrderBy(name => name.MBName);
                        }
                    }
                }
                else
                {
                    // For users with no saved forwarding, the list is emptied and all three
                    // mailbox-type selectors are deselected.
                    lvwSelectedMailboxtoAttachEmailId.ItemsSource = null;
                    lstAllMailbox.IsSelected = false;
                    lstSharedMailbox.IsSelected = false;
                    lstGroups.IsSelected = false;
                }
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Fills the replacement-user form from the saved details of the user selected in
        /// lbxSelectedUsers. The selection is read from the list box, not from the sender. If
        /// nothing is selected, or the item is not a ListBoxItem, Convert.ToString returns an empty
        /// string, nothing matches, and the four text boxes are simply left cleared.
        /// </summary>
        private void drpSelectUserReplace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                txtFirstName.Clear();
                txtLastName.Clear();
                txtDisplayName.Clear();
                txtUserName.Clear();
                string assignedValue = Convert.ToString((lbxSelectedUsers.SelectedItem as ListBoxItem)?.Content);

                // Each entry whose SelectedUserName equals the selection, ignoring case, fills the
                // text boxes and adds eleven keyed fields to dctReplaceadditional. The dictionary
                // is not cleared here, and Add throws on a key that is already present; the inner
                // catch logs that and moves on to the next entry, after the text boxes have been
                // filled.
                foreach (var SelectedReplaceItem in UserReplaceAdditionalDetailsClass)
                {
                    try
                    {
                            if (assignedValue.Equals(SelectedReplaceItem.SelectedUserName.ToString(), StringComparison.InvariantCultureIgnoreCase) == true)
                            {
                                txtFirstName.Text = SelectedReplaceItem.FirstName.ToString();
                                txtLastName.Text = SelectedReplaceItem.LastName.ToString();
                                txtDisplayName.Text = SelectedReplaceItem.DisplayName.ToString();
                                txtUserName.Text = SelectedReplaceItem.AliasUser.ToString();
                                dctReplaceadditional.Add("Job title", new string[] { SelectedReplaceItem.JobTitle.ToString() });
                                dctReplaceadditional.Add("Department", new string[] { SelectedReplaceItem.Department.ToString() });
                                dctReplaceadditional.Add("Office", new string[] { SelectedReplaceItem.Office.ToString() });
                                dctReplaceadditional.Add("Office phone", new string[] { SelectedReplaceItem.OfficePhone.ToString() });
                                dctReplaceadditional.Add("Mobile phone", new string[] { SelectedReplaceItem.MobilePhone.ToString() });
                                dctReplaceadditional.Add("Fax number", new string[] { SelectedReplaceItem.FaxNumber.ToString() });
                                dctReplaceadditional.Add("Street address", new string[] { SelectedReplaceItem.StreetAddress.ToString() });
                                dctReplaceadditional.Add("City", new string[] {
                                             SelectedReplaceItem.City.ToString()
                                         });
                                dctReplaceadditional.Add("State or province", new string[] {
                                             SelectedReplaceItem.State.ToString()
                                         });
                                dctReplaceadditional.Add("ZIP or postal", new string[] {
                                             SelectedReplaceItem.ZipCode.ToString()
                                         });
                                dctReplaceadditional.Add("Country or region", new string[]
                                {
                                    SelectedReplaceItem.Country.ToString()
                                });
                            }
                        
                    }
                    catch (Exception ex)
                    {
                        LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectedUserReplace_SelectionChanged", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogFactory.ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectedUserReplace_SelectionChanged", ex.Message);
            }
        }

    }
}
