/*
 * Handles the main window's favourites lists, its per-tab report search boxes, closing report
 * tabs, and window shutdown. Selecting a favourite splits its Tag on '|' into a report key and a
 * category, then records the item in lstItemCollection. It then opens a report tab through
 * AddNewTabItem, runs a conversation report through the shared MailSuite.Support.Valuestore, or
 * hands the item to DashboardFavourites. On close, SaveFavourites writes each favourites list as
 * one comma-joined string into an XML file in the folder GetFavouritesfolder resolves, and the
 * shared PowerShell runspace is then closed. All search boxes share one GotFocus handler and one
 * TextChanged handler, which dispatch on the box's Tag to a Search method that filters list items
 * by caption, or to a Reset method when the text is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using System.Xml.Linq;

using Pelvera.Office.Application.Validations;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

using Microsoft.Win32;
using System.Threading.Tasks.Dataflow;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Exchange.WebServices.Data;
using System.Data.OleDb;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;


using System.Data.SQLite;
using Pelvera.Office.Application.WindowsMangement;
using System.Management.Automation.Host;
using System.Management.Automation.Language;
using System.Windows.Media.Effects;


using Pelvera.Office.Application;

using MigratePermission;

using Pelvera.Office;
using Microsoft.Online.SharePoint.TenantManagement;
using Newtonsoft.Json;

using CommonHelper = MailSuite.Support.Helper;
using Collection = O365Planning.Collection;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for MainUI.xaml
    /// </summary>
    public partial class MainUI : Window
    {

        /// <summary>
        /// Opens whatever a selected Exchange-side favourite points to. Part 1 of the '|'-split Tag
        /// picks the path. "Teams", "exchange", "Exchangemanager" and "mailanalytics" open a report
        /// tab; any other value either runs a conversation report or goes to DashboardFavourites.
        /// For a tag "K|exchange" the parts are ["K", "exchange"], so a tab is opened for report
        /// key K in the exchange category.
        /// </summary>
        private void lstExchgFavourites_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null when the selection is cleared. The Tag read on the next
                // line then throws, and the outer catch logs it, so a cleared selection opens
                // nothing.
                ListBoxItem lstBoxItem = (sender as System.Windows.Controls.ListBox).SelectedItem as ListBoxItem;
                string[] ReportListDatasouce = lstBoxItem.Tag.ToString().Split('|');
                // Removing an existing entry before the Add below means this item is held in
                // lstItemCollection once, not twice, when it is selected again.
                if (lstItemCollection.Contains(lstBoxItem))
                {
                    lstItemCollection.Remove(lstBoxItem);
                }

                ClearSelection();
                if (lstBoxItem != null)
                {
                    lstItemCollection.Add(lstBoxItem);
                }


                // This test heads the chain below, so a "Teams" tag only opens its tab and does
                // not reach the final else.
                if (ReportListDatasouce[1] == "Teams")
                {
                    TabControl tabcontrol = GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]);
                    // The favourite's caption is the AccessText at child 0 of the item's
                    // StackPanel content. An item with other content throws here, and the error is
                    // logged.
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                    // The arguments are the item's Name twice, the report key (part 0), the
                    // caption, and the category (part 1).
                    AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                }
                else if (ReportListDatasouce[1] == "exchange")
                {
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                    if (GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]).Items.Count == 0)
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                    else
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }

                }
                else if (ReportListDatasouce[1] == "Exchangemanager")
                {
                    // Exchangemanager favourites go through the same caption read and
                    // AddNewTabItem call as exchange ones, with "Exchangemanager" passed as the
                    // category.
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                    if (GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]).Items.Count == 0)
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                    else
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }

                }
                else if (ReportListDatasouce[1] == "mailanalytics")
                {
                    // mailanalytics favourites take the same steps, with "mailanalytics" passed as
                    // the category.
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                    if (GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]).Items.Count == 0)
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                    else
                    {

                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                }
                else
                {


                    // A tag reaches this point only if its part 1 matched none of the four
                    // categories above. A conversation favourite therefore needs part 0 to be
                    // "conversation_reports" and part 1 to be none of those names.
                    if (ReportListDatasouce[0] == "conversation_reports")
                    {
                        try
                        {
                            // The report name is part 1 of a two-part tag and part 2 otherwise.
                            // "conversation_reports|R" gives R, and "conversation_reports|x|R"
                            // also gives R. A one-part tag never arrives here, because reading
                            // part 1 earlier already threw.
                            if (ReportListDatasouce.Length == 2)
                            {

                                MailSuite.Support.Valuestore.ReportName = ReportListDatasouce[1];
                            }
                            else
                            {

                                MailSuite.Support.Valuestore.ReportName = ReportListDatasouce[2];
                            }
                            // Both ReportName and ReportCategory are placed on the shared
                            // Valuestore before RunConversationReport, which takes no arguments.
                            MailSuite.Support.Valuestore.ReportCategory = "conversation_reports";
                            RunConversationReport();
                        }
                        catch (Exception ex)
                        {
                            // A failure inside the conversation path is logged under ModuleName,
                            // while the outer catch logs under "mainui".
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstExchgFavourites_SelectionChanged", ex.Message);
                        }
                    }
                    else
                    {
                        AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                        // Any other tag goes to DashboardFavourites with both tag parts, the
                        // caption, and the ListBoxItem itself.
                        DashboardFavourites(ReportListDatasouce[0], ReportListDatasouce[1], txtAccssText.Text, lstBoxItem);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "lstExchgFavourites_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Opens a selected SharePoint favourite. A tag with "sharepoint" in part 1 opens a tab
        /// under that category. A tag whose part 0 is "SharepointOneDriveReport" or
        /// "SharepointExternalSharing" opens a tab whose category argument is that same key. Any
        /// other tag only updates lstItemCollection.
        /// </summary>
        private void lstSharePointFavourites_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                ListBoxItem lstBoxItem = (sender as System.Windows.Controls.ListBox).SelectedItem as ListBoxItem;
                // For "K|sharepoint" the parts are ["K", "sharepoint"]. A one-part tag throws on
                // the part 1 test below, and the error is logged.
                string[] ReportListDatasouce = lstBoxItem.Tag.ToString().Split('|');

                // As in the Exchange handler, removing before the Add keeps a single entry for
                // this item.
                if (lstItemCollection.Contains(lstBoxItem))
                {
                    lstItemCollection.Remove(lstBoxItem);
                }

                ClearSelection();
                if (lstBoxItem != null)
                {
                    lstItemCollection.Add(lstBoxItem);
                }

                if (ReportListDatasouce[1] == "sharepoint")
                {
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;

                    // This makes the same AddNewTabItem call as the Exchange categories, with part
                    // 1 as the category.
                    if (GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]).Items.Count == 0)
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                    else
                    {
                        AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[1]);
                    }
                }
                else if (ReportListDatasouce[0] == "SharepointOneDriveReport" || ReportListDatasouce[0] == "SharepointExternalSharing")
                {
                    AccessText txtAccssText = (((StackPanel)lstBoxItem.Content)).Children[0] as AccessText;
                    TabControl tabcontrol = GetTabControl(ReportListDatasouce[1], ReportListDatasouce[0]);
                    // The last argument is part 0, not part 1, so for these two reports the report
                    // key also serves as the category passed to AddNewTabItem.
                    AddNewTabItem(lstBoxItem.Name, ReportListDatasouce[0], lstBoxItem.Name, txtAccssText.Text, ReportListDatasouce[0]);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "lstExchgFavourites_SelectionChanged", ex.Message);
            }

        }


        /// <summary>
        /// Sets a star image's tooltip from the picture it currently shows. The star-book image
        /// gets "Remove from favorites", and any other image gets "Add to favorites". The match is
        /// a substring test on the string form of Source, so a renamed or moved image file falls to
        /// the add text.
        /// </summary>
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Image image = sender as Image;

                if (image.Source.ToString().Contains("/Images/star-book.png"))
                {
                    image.ToolTip = "Remove from favorites";
                }
                else
                {
                    image.ToolTip = "Add to favorites";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "Image_MouseEnter", ex.Message);
            }
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Saves both favourites lists, then closes and disposes the shared RegularRunspace if it
        /// is open. The empty catch discards any failure, and e.Cancel is never set, so nothing
        /// here stops the window from closing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            try
            {
                // Favourites are saved before the runspace is touched. SaveFavourites catches its
                // own errors, so a save failure does not skip the runspace shutdown.
                SaveFavourites();

                // The runspace is closed only while it is Opened. In any other state it is neither
                // closed nor disposed here.
                if(MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State== RunspaceState.Opened)
                {
                    MailSuite.Support.Valuestore.RegularRunspace.Close();
                    // Close comes before Dispose on the same shared object, which stays referenced
                    // from Valuestore afterwards.
                    MailSuite.Support.Valuestore.RegularRunspace.Dispose();

                }

               


            }
            catch (Exception){}

        }


        /// <summary>
        /// Writes each favourites list to its own XML file as a one-row, one-column DataTable. The
        /// single FavouriteTag cell holds every entry joined by commas, and each entry is the
        /// item's Tag, then '|', then its Name. Items tagged "nofavorites" are left out.
        /// </summary>
        private void SaveFavourites()
        {
            try
            {
                // The folder is resolved once and used for both files. GetFavouritesfolder can
                // return an empty string, as described there.
                string FolderLocation = GetFavouritesfolder();

                /*Exchange Favourites saving*/
                DataTable dtFavourites = new DataTable("ExchgFavourites");
                dtFavourites.Columns.Add("FavouriteTag");
                // The row comes from NewRow so it has the FavouriteTag column, and it is added to
                // the table only once the string is complete.
                DataRow drFavourites = dtFavourites.NewRow();
                // The string is built by putting a comma before every entry and trimming leading
                // commas at the end. With tag "A|exchange" named n1 and tag "B|exchange" named n2,
                // it becomes ",A|exchange|n1", then ",A|exchange|n1,B|exchange|n2", and the trim
                // leaves "A|exchange|n1,B|exchange|n2".
                string strTags = string.Empty;

                foreach (ListBoxItem lstFavItem in lstExchgFavourites.Items)
                {

                    if (lstFavItem.Tag.ToString() != "nofavorites")
                    {
                        strTags = string.Format("{0},{1}|{2}", strTags, lstFavItem.Tag.ToString(), lstFavItem.Name);
                    }
                }

                // An empty list, or one holding only "nofavorites" items, leaves an empty string,
                // so the file still holds one row with an empty FavouriteTag.
                drFavourites["FavouriteTag"] = strTags.TrimStart(',');
                dtFavourites.Rows.Add(drFavourites);

                // Both old files are deleted before either one is rewritten. A failed deletion is
                // only logged, and saving goes on.
                try
                {
                    if (System.IO.File.Exists(FolderLocation + @"\ExchgFavourites.xml"))
                    {
                        System.IO.File.Delete(FolderLocation + @"\ExchgFavourites.xml");
                    }

                    if (System.IO.File.Exists(FolderLocation + @"\SPFavourites.xml"))
                    {
                        System.IO.File.Delete(FolderLocation + @"\SPFavourites.xml");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "savefavorites", ex.Message);
                }

                // If this write throws, the outer catch skips the SharePoint write below. Because
                // that file was already deleted above, no SharePoint favourites file is left.
                dtFavourites.WriteXml(FolderLocation + @"\ExchgFavourites.xml");


                /*SP Favourites Saving*/

                DataTable dtSPFavourites = new DataTable("SPFavourites");
                dtSPFavourites.Columns.Add("FavouriteTag");
                DataRow drSPFavourites = dtSPFavourites.NewRow();
                // This uses the same comma-joined "Tag|Name" format as the Exchange string, built
                // from lstSharePointFavourites.
                string strSPTags = string.Empty;

                foreach (ListBoxItem lstFavItem in lstSharePointFavourites.Items)
                {

                    if (lstFavItem.Tag.ToString() != "nofavorites")
                    {
                        strSPTags = string.Format("{0},{1}|{2}", strSPTags, lstFavItem.Tag.ToString(), lstFavItem.Name);
                    }
                }

                drSPFavourites["FavouriteTag"] = strSPTags.TrimStart(',');
                dtSPFavourites.Rows.Add(drSPFavourites);



                // The SharePoint file is written last, into the same folder as the Exchange file.
                dtSPFavourites.WriteXml(FolderLocation + @"\SPFavourites.xml");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "SaveFavourites", ex.Message);
            }

        }

        /// <summary>
        /// Returns the folder for the favourites files and creates it if it is missing. Without
        /// settings.xml in the common Config folder, it is a fixed subfolder of the common
        /// Documents folder. With settings.xml, it is the same two-level subfolder under the
        /// Location named in the file's AppdataFolder element. Any exception is discarded, and the
        /// value built so far is returned.
        /// </summary>
        private String GetFavouritesfolder()
        {
            string Favouritesfolder = string.Empty;
            try
            {



                // The path is CommonApplicationData plus four nested folder names. CreateDirectory
                // below makes any level that is missing.
                string CommonAppdataFoldePath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                // The Config folder is created even when settings.xml is absent, so it exists
                // after any call that gets past this step.
                if (!System.IO.Directory.Exists(CommonAppdataFoldePath))
                {
                    System.IO.Directory.CreateDirectory(CommonAppdataFoldePath);
                }

                string Settingsfolerpath = string.Format(@"{0}\settings.xml", CommonAppdataFoldePath);
                if (!File.Exists(Settingsfolerpath))
                {

                    // CommonDocuments is the machine-wide public Documents folder, so without
                    // settings.xml every user of the machine shares one favourites folder.
                    Favouritesfolder = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Pelvera Office 365 Management Suite Settings");
                }
                else
                {
                    XDocument xDoc = XDocument.Load(Settingsfolerpath);
                    // Every AppdataFolder element is visited, and each successful read overwrites
                    // the result, so the last one with a Location child wins. An element without
                    // Location makes Element return null, the Value read throws and is logged, and
                    // the earlier result is kept. With no AppdataFolder element at all, the result
                    // stays empty.
                    foreach (XElement appdataxElement in xDoc.Descendants("AppdataFolder"))
                    {

                        try
                        {
                            Favouritesfolder = string.Format(@"{0}\{1}\{2}", appdataxElement.Element("Location").Value, "Pelvera Office 365 Management Suite", "Pelvera Office 365 Management Suite Settings");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // An empty path makes CreateDirectory throw. The bare catch below absorbs that, so
                // the caller gets the empty string.
                if (!System.IO.Directory.Exists(Favouritesfolder))
                {
                    System.IO.Directory.CreateDirectory(Favouritesfolder);
                }
            }
            catch (Exception ex) { }
            return Favouritesfolder;
        }

        /// <summary>
        /// Event Handler for tab item close button
        /// </summary>
        private void cmdTabItemCloseButton1_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Event Handler for tab item content
        /// </summary>
        private void TabItemContent_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Event Handler for tab item top border
        /// </summary>
        private void TabItemTopBorder_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Event Handler for tab item close button's click event, to remove Tab Item from Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdTabItemCloseButton1_Click(object sender, RoutedEventArgs e)
        {
            // Closes the tab whose template holds the clicked close button. The button's
            // TemplatedParent is taken as the TabItem, which is then removed from its parent
            // TabControl. A button outside a TabItem template gives null, and the resulting
            // exception is logged.
            try
            {

                // The selection is cleared before the tab is removed.
                ClearSelection();

                TabItem parentContainerTabItem = ((sender as Button).TemplatedParent as TabItem);

                (parentContainerTabItem.Parent as TabControl).Items.Remove(parentContainerTabItem);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "cmdTabItemCloseButton1_Click", ex.Message);
            }
        }

        /// <summary>
        /// Toggles the CheckBox beside a clicked caption, so clicking the text acts like clicking
        /// the box. The CheckBox must be child 1 of the caption's parent Grid; any other layout
        /// throws, and the error is logged.
        /// </summary>
        private void lstAuditFile_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox chkBox = ((((sender as AccessText).Parent as Grid).Children[1]) as CheckBox);

                // Only a true state counts as checked. False and the indeterminate null state both
                // become true.
                if (chkBox.IsChecked == true)
                {
                    chkBox.IsChecked = false;
                }
                else
                {
                    chkBox.IsChecked = true;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAuditFile_LeftButtonDown", ex.Message);
            }
        }

        /// <summary>
        /// When the main window loses activation, the audit viewer's static popEvents control is
        /// collapsed if one exists.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {

            if (IxneVio.Audit.AuditViewer.popEvents != null)
            {
                IxneVio.Audit.AuditViewer.popEvents.IsExpanded = false;
            }

        }

        /// <summary>
        /// Shared GotFocus handler for the search boxes, with the tab chosen by the box's Tag. It
        /// clears that tab's box, which is named directly rather than taken from sender, and
        /// expands every group of that tab. Clearing a box that held text raises TextChanged, and
        /// with empty text that runs the tab's Reset method. A box already empty raises no event.
        /// An unknown Tag does nothing.
        /// </summary>
        private void txtExchangeSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            string tagValue = (sender as TextBox).Tag.ToString();

            if (tagValue == "Exchg")
            {
                txtExchangeSearch.Text = string.Empty;

                // Expanding only opens these groups. It does not change their Visibility, which
                // the Search methods set.
                Expander[] expandersExchg = new Expander[] { ExchangeFavourites, DashBoardSummary, MailBoxGroup, MailItemGroup, groups, publicfolders, ExchangeLicenseGroups, ExchangeSecurityReports, AnalyticsReport, MailSizeReports, MailAttachmentsReports, MailVolumeGrowthReports, ResourceMailbox, Schedule };

                foreach (Expander exp in expandersExchg)
                {
                    exp.IsExpanded = true;
                }

            }
            else if (tagValue == "SP")
            {
                txtSPSearch.Text = string.Empty;

                Expander[] expandersSP = new Expander[] { SharePointFavourites, SharePointConfigurationSettings, SecurityGroup, InventoryGroup, OneDriveReport, SharepointScheduleReport, AuditFolderActivitiesSP, AuditSiteAdminSP, AuditSharingActivitiesSP };

                foreach (Expander exp in expandersSP)
                {
                    exp.IsExpanded = true;
                }
            }
            else if (tagValue == "Audit")
            {
                txtAuditSearch.Text = string.Empty;

                Expander[] expandersAudit = new Expander[] { AuditFolderActivities, AuditFoldersinActivities, AuditSitePermission, AuditMailbox, AuditUserAdmin, AuditGroupActivites, AuditRoleActivities, AuditsiteAdministration, AuditUserAdministrationActivites, AuditMicrosoftTeams, eDiscoveryActivities };

                foreach (Expander exp in expandersAudit)
                {
                    exp.IsExpanded = true;
                }

            }
            else if (tagValue == "Teams")
            {
                txtTeamsSearch.Text = string.Empty;

                Expander[] expandersTeams = new Expander[] { TeamsReportsExpander, TeamsSecurityReportsExpander };

                foreach (Expander exp in expandersTeams)
                {
                    exp.IsExpanded = true;
                }

            }
            else if (tagValue == "Manager")
            {
                txtManagerSearch.Text = string.Empty;


                Expander[] expandersManager = new Expander[] { ManageLicenses, ManageMailBoxes, ManageAdmin, UserReports, ManagerReports, DashBoardSummary1, ManagerSchedule };

                foreach (Expander exp in expandersManager)
                {
                    exp.IsExpanded = true;
                }

            }
            else if (tagValue == "Migration_Planning")
            {
                txtMigrationSearch.Text = string.Empty;

                Expander[] expandersMigration = new Expander[] { Active_Directory_Analysis, Permission_Report, Exchange_Settings, Mailbox_Report, PublicFolder_Analysis };

                foreach (Expander exp in expandersMigration)
                {
                    exp.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Shared TextChanged handler, with the tab chosen by the box's Tag. Non-empty text runs
        /// that tab's Search method, and empty text runs its Reset method. Text made only of spaces
        /// counts as non-empty here, but the Search methods ignore blank text and "Search", so in
        /// that case the current filtering is left as it was. An unknown Tag does nothing.
        /// </summary>
        private void txtExchangeSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox searchBox = sender as TextBox;

                switch (searchBox.Tag.ToString())
                {
                    case "Exchg":

                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchExchgReports();
                            }
                            else
                            {
                                ResetExchangeSearch();
                            }
                        }
                        break;
                    case "SP":
                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchSPReports();
                            }
                            else
                            {
                                ResetSharePointSearch();
                            }
                        }
                        break;
                    case "Audit":
                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchAuditReports();
                            }
                            else
                            {
                                ResetAuditSearch();
                            }
                        }
                        break;
                    case "Manager":
                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchManagerReports();
                            }
                            else
                            {
                                ResetManagerSearch();
                            }
                        }
                        break;
                    case "Migration_Planning":
                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchMigrationReports();
                            }
                            else
                            {
                                ResetMigrationPlanningSearch();
                            }
                        }
                        break;
                     case "Teams":
                        if (searchBox != null)
                        {
                            if (!string.IsNullOrEmpty(searchBox.Text))
                            {
                                SearchTeamsReports();
                            }
                            else
                            {
                                ResetTeamsSearch();
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "txtExchangeSearch_MouseDown", ex.Message);
            }
        }

        #region "Search Controller "

        /// <summary>
        /// Filters the Migration Planning tab by caption. Every expander, list and item is first
        /// made visible, with the expanders also expanded. Each item then stays visible only if its
        /// lower-cased caption contains the lower-cased search text. A list left with no visible
        /// item has its expander hidden and is counted, and that count sets the width of
        /// scrollVisible.
        /// </summary>
        private void SearchMigrationReports()
        {
            string MethodName = "SearchMigrationPlanningReports";
            int CounterCheck = 0;

            try
            {
                // "Search" and blank text leave the view untouched. The empty case is handled by
                // ResetMigrationPlanningSearch through the TextChanged handler.
                if (txtMigrationSearch.Text != "Search" && txtMigrationSearch.Text.Trim() != "")
                {
                    // Expanders are shown and opened before filtering, so a group hidden by an
                    // earlier search can show matches again.
                    Expander[] expanders = new Expander[] { Active_Directory_Analysis, Permission_Report, Exchange_Settings, Mailbox_Report, PublicFolder_Analysis };
                    foreach (Expander exp in expanders)
                    {
                        exp.Visibility = Visibility.Visible;
                        exp.IsExpanded = true;
                    }

                    ListBox[] searchProperties1 = new ListBox[] { tabActiveDirectoryCategory, tabPermissionAnalysisCategory, tabExhcangeSettingsCategory, tabMailboxAnalysisCategory, tabPublicFolderAnalysisCategory, tabgrouppolicycategory };

                    // This pass resets every list and item to Visible, so each search starts from
                    // the full set rather than from the previous result.
                    foreach (var searchProperty in searchProperties1)
                    {
                        searchProperty.Visibility = Visibility.Visible;

                        foreach (ListBoxItem item in searchProperty.Items)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    // A second pass is needed because filtering must start from the all-visible
                    // state set above. Each list has its own try, so one failing list does not
                    // stop the rest.
                    foreach (ListBox searchProperty in searchProperties1)
                    {
                        try
                        {
                            foreach (ListBoxItem item in searchProperty.Items)
                            {
                                try
                                {
                                    // The caption is the AccessText at child 0 of the item's Grid
                                    // content. For search "Mail" and caption "Mailbox Summary",
                                    // "mailbox summary" contains "mail", so the item stays
                                    // visible. An item whose content is not a Grid throws; the
                                    // inner catch logs it, and the item keeps the Visible value
                                    // set by the reset pass.
                                    if (((((item as ListBoxItem).Content as Grid).Children[0] as AccessText)).Text.ToLower().Contains(txtMigrationSearch.Text.ToLower()) || txtMigrationSearch.Text.Trim() == string.Empty)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;

                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                }
                            }

                            // A list's expander is found by the list's Name through
                            // GetExpanderName. If no expander comes back, the exception is logged,
                            // and the count and width steps are skipped for that list.
                            if (searchProperty.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Visibility == Visibility.Visible).ToList().Count == 0)
                            {
                                GetExpanderName(searchProperty.Name).Visibility = Visibility.Collapsed;
                                CounterCheck++;
                            }

                            // This check runs after every list, so the state after the last list
                            // decides. Width is fixed at 302 when the count of emptied lists
                            // equals 7 at that point, and otherwise it is set to its own
                            // ActualWidth.
                            if (CounterCheck == 7)
                            {
                                scrollVisible.Width = 302;
                            }
                            else
                            {
                                scrollVisible.Width = scrollVisible.ActualWidth;
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Applies the same filtering as SearchMigrationReports to the Manager tab's seven
        /// expanders and seven lists, matching against txtManagerSearch.
        /// </summary>
        private void SearchManagerReports()
        {
            string MethodName = "SearchManagerReports";
            int CounterCheck = 0;

            try
            {

                if (txtManagerSearch.Text != "Search" && txtManagerSearch.Text.Trim() != "")
                {
                    Expander[] expanders = new Expander[] { ManageLicenses, ManageMailBoxes, ManageAdmin, UserReports, ManagerReports, DashBoardSummary1, ManagerSchedule }; 
                    foreach (Expander exp in expanders)
                    {
                        exp.Visibility = Visibility.Visible;
                        exp.IsExpanded = true;
                    }

                    ListBox[] searchProperties1 = new ListBox[] { tabManager, tabMigratePerm, tabAdminManager, SecurityImpactReport, license2, lstvwIndividualChartDisplay1, Managerschedule1 };

                    foreach (var searchProperty in searchProperties1)
                    {
                        searchProperty.Visibility = Visibility.Visible;

                        foreach (ListBoxItem item in searchProperty.Items)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    foreach (ListBox searchProperty in searchProperties1)
                    {
                        try
                        {
                            foreach (ListBoxItem item in searchProperty.Items)
                            {
                                try
                                {
                                    if (((((item as ListBoxItem).Content as Grid).Children[0] as AccessText)).Text.ToLower().Contains(txtManagerSearch.Text.ToLower()) || txtManagerSearch.Text.Trim() == string.Empty)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;

                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                }
                            }

                            if (searchProperty.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Visibility == Visibility.Visible).ToList().Count == 0)
                            {
                                GetExpanderName(searchProperty.Name).Visibility = Visibility.Collapsed;
                                CounterCheck++;
                            }

                            // With seven lists, the count reaches 7 only when every list is left
                            // without a visible item. For example, a search matching no caption
                            // hides all seven expanders and sets the width to 302.
                            if (CounterCheck == 7)
                            {
                                scrollVisible.Width = 302;
                            }
                            else
                            {
                                scrollVisible.Width = scrollVisible.ActualWidth;
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }



        /// <summary>
        /// Applies the same filtering to the SharePoint tab's ten expanders and ten lists, matching
        /// against txtSPSearch. lstSharePointFavourites is included. Its items' content is read as
        /// a StackPanel by the selection handler, so the Grid cast fails for them; each one is
        /// logged by the inner catch and stays visible.
        /// </summary>
        private void SearchSPReports()
        {
            string MethodName = "SearchSPReports";
            int CounterCheck = 0;

            try
            {

                if (txtSPSearch.Text != "Search" && txtSPSearch.Text.Trim() != "")
                {
                    Expander[] expanders = new Expander[] { SharePointFavourites, SharePointConfigurationSettings, SecurityGroup, InventoryGroup, OneDriveReport, SharepointScheduleReport, AuditFolderActivitiesSP, AuditSiteAdminSP, AuditSharingActivitiesSP, ExternalSharingReport };
                    foreach (Expander exp in expanders)
                    {
                        exp.Visibility = Visibility.Visible;
                        exp.IsExpanded = true;
                    }

                    ListBox[] searchProperties1 = new ListBox[] { spschedule1, SharepointOneDriveReport, inventory1, security1, configuration1, lstSharePointFavourites, SharepointExternalSharing, lstAuditFileSP, lstAuditSPAdminSP, lstAuditSharingSP };

                    foreach (var searchProperty in searchProperties1)
                    {
                        searchProperty.Visibility = Visibility.Visible;

                        foreach (ListBoxItem item in searchProperty.Items)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }

                    foreach (ListBox searchProperty in searchProperties1)
                    {
                        try
                        {
                            foreach (ListBoxItem item in searchProperty.Items)
                            {
                                try
                                {
                                    if (((((item as ListBoxItem).Content as Grid).Children[0] as AccessText)).Text.ToLower().Contains(txtSPSearch.Text.ToLower()) || txtSPSearch.Text.Trim() == string.Empty)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;

                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                }
                            }

                            if (searchProperty.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Visibility == Visibility.Visible).ToList().Count == 0)
                            {
                                GetExpanderName(searchProperty.Name).Visibility = Visibility.Collapsed;
                                CounterCheck++;
                            }

                            // The width becomes 302 only if the count of emptied lists is exactly
                            // 6 after the last list is checked. Any other count takes ActualWidth.
                            if (CounterCheck == 6)
                            {
                                scrollVisible.Width = 302;
                            }
                            else
                            {
                                scrollVisible.Width = scrollVisible.ActualWidth;
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

       
    /// <summary>
    /// Applies the same filtering to the Exchange tab, matching against txtExchangeSearch.
    /// lstExchgFavourites is among the lists, and as in SearchSPReports, items whose content is not
    /// a Grid are logged and left visible.
    /// </summary>
    private void SearchExchgReports()
        {
            string MethodName = "SearchExchgReports";
            int CounterCheck = 0;

            try
            {

                if (txtExchangeSearch.Text != "Search" && txtExchangeSearch.Text.Trim() != "")
                {
                    Expander[] expanders = new Expander[] { ExchangeFavourites, DashBoardSummary, MailBoxGroup, MailItemGroup, groups, publicfolders, ExchangeLicenseGroups, ExchangeSecurityReports, AnalyticsReport, MailSizeReports, Conversation, MailAttachmentsReports, MailVolumeGrowthReports, Schedule, Conversation, ResourceMailbox, TrafficLogs };
                    foreach (Expander exp in expanders)
                    {
                        exp.Visibility = Visibility.Visible;
                        exp.IsExpanded = true;
                    }

                    // Each list's Name must be one GetExpanderName maps to an expander, or hiding
                    // that list's group fails, is logged, and leaves the group shown.
                    ListBox[] searchProperties1 = new ListBox[] { schedule1, ExchangeSecurityReport, license1, publicfolders1, groups1, mailitem1, mailbox1, lstExchgFavourites, lstvwIndividualChartDisplay, lstMailVolumeReport, lstMailSizeReport, conversation_reports, lstMailAttachmentReports, lstMailGrowthReport, conversation_reports, lstResourceMailbox, traffic_logs };

                    foreach (var searchProperty in searchProperties1)
                    {
                        searchProperty.Visibility = Visibility.Visible;

                        foreach (ListBoxItem item in searchProperty.Items)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                    }


                    foreach (ListBox searchProperty in searchProperties1)
                    {
                        try
                        {
                            foreach (ListBoxItem item in searchProperty.Items)
                            {
                                try
                                {
                                    if (((((item as ListBoxItem).Content as Grid).Children[0] as AccessText)).Text.ToLower().Contains(txtExchangeSearch.Text.ToLower()) || txtExchangeSearch.Text.Trim() == string.Empty)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;

                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                }
                            }

                            if (searchProperty.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Visibility == Visibility.Visible).ToList().Count == 0)
                            {
                                GetExpanderName(searchProperty.Name).Visibility = Visibility.Collapsed;
                                CounterCheck++;
                            }

                            // The threshold here is 12 emptied lists, counted as of the last list
                            // checked. Any other count leaves the width at ActualWidth.
                            if (CounterCheck == 12)
                            {
                                scrollVisible.Width = 302;
                            }
                            else
                            {
                                scrollVisible.Width = scrollVisible.ActualWidth;
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }




        }

        #endregion
    }
}
