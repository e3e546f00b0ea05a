/*
 * Turns a saved favourites string into entries of the SharePoint favourites list, and enables,
 * greys out or hides the report modules according to their license status.
 * FillSharePointFavourites reads each entry, finds the matching item in one of the module list
 * boxes, gives it a star icon and passes it to AddItemToSPFavourites, which builds the favourite
 * row and skips duplicates. DisableExpiredModules first calls GetModuleListingOption, which sets
 * Valuestore.ShowAllModules from the settings XML, and then uses that flag to decide whether an
 * expired module is only disabled or also collapsed. ActiveForm runs the license checks when the
 * window becomes active and closes it when IsLicenseExpired reports a demo state.
 */
using LicenseManager;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace IxneVio
{
    public partial class MainUI : Window
    {
        /// <summary>
        /// Fill sharepoint favourites inside the accordion 
        /// </summary>
        /// <param name="SPFavouriteTag">mapping module & report name</param>
        private void FillSharePointFavourites(string SPFavouriteTag)
        {
            try
            {
                // Entries are separated by commas and their fields by pipes. Field 0 picks the
                // source list box and field 2 is the Name of the ListBoxItem to star, so
                // "security1|x|itemA" stars itemA in security1; field 1 is not read here.
                string[] arrayResult = SPFavouriteTag.Split(',');
                // Item 0 is the placeholder row shown when there are no favourites. It is
                // collapsed while entries are added. An empty list throws here, so the exception
                // is logged and nothing is filled.
                ListBoxItem item = lstSharePointFavourites.Items[0] as ListBoxItem;
                item.Visibility = Visibility.Collapsed;
                foreach (var value in arrayResult)
                {
                    // An entry with fewer than three pipe fields throws IndexOutOfRange when
                    // SPTags[2] is evaluated. The catch then ends the whole loop, skipping the
                    // remaining entries and leaving the placeholder collapsed.
                    string[] SPTags = value.Split('|');
                    string SPIndex = SPTags[0];
                    // An unknown field 0 matches no case, so that entry is ignored without error.
                    switch (SPIndex)
                    {
                        case "configuration1":
                            // Only the first item with the matching Name is used. A name with no
                            // match skips the entry quietly.
                            var configItems = from lbItem in configuration1.Items.Cast<ListBoxItem>()
                                              where lbItem.Name == SPTags[2]
                                              select lbItem;

                            if (configItems.ToList().Count > 0)
                            {
                                // The item's content must be a Grid whose child 0 is the caption
                                // (read later by AddItemToSPFavourites) and whose child 1 is the
                                // favourite icon. Any other layout throws and is caught below.
                                Grid grid = configItems.ToList()[0].Content as Grid;
                                Image img = grid.Children[1] as Image;
                                // The star image marks the source item as a favourite in its own
                                // list, so it shows the same state as the favourites list.
                                img.Source = new BitmapImage(new Uri("/Images/star-book.png", UriKind.Relative));
                                AddItemToSPFavourites(grid, configuration1, configItems.ToList()[0], img);
                            }
                            break;
                        case "security1":
                            var securityItems = from lbItem in security1.Items.Cast<ListBoxItem>()
                                                where lbItem.Name == SPTags[2]
                                                select lbItem;

                            if (securityItems.ToList().Count > 0)
                            {
                                Grid grid = securityItems.ToList()[0].Content as Grid;
                                Image img = grid.Children[1] as Image;
                                img.Source = new BitmapImage(new Uri("/Images/star-book.png", UriKind.Relative));

                                AddItemToSPFavourites(grid, security1, securityItems.ToList()[0], img);

                            }
                            break;
                        case "inventory1":
                            var inventoryItems = from lbItem in inventory1.Items.Cast<ListBoxItem>()
                                                 where lbItem.Name == SPTags[2]
                                                 select lbItem;

                            if (inventoryItems.ToList().Count > 0)
                            {
                                Grid grid = inventoryItems.ToList()[0].Content as Grid;
                                Image img = grid.Children[1] as Image;
                                img.Source = new BitmapImage(new Uri("/Images/star-book.png", UriKind.Relative));

                                AddItemToSPFavourites(grid, inventory1, inventoryItems.ToList()[0], img);
                            }
                            break;
                        case "SharepointOneDriveReport":
                            var SharepointItems = from lbItem in SharepointOneDriveReport.Items.Cast<ListBoxItem>()
                                                  where lbItem.Name == SPTags[2]
                                                  select lbItem;

                            if (SharepointItems.ToList().Count > 0)
                            {
                                Grid grid = SharepointItems.ToList()[0].Content as Grid;
                                Image img = grid.Children[1] as Image;
                                img.Source = new BitmapImage(new Uri("/Images/star-book.png", UriKind.Relative));

                                AddItemToSPFavourites(grid, SharepointOneDriveReport, SharepointItems.ToList()[0], img);
                            }
                            break;
                        case "SharepointExternalSharing":
                            var ExtSharingItems = from lbItem in SharepointExternalSharing.Items.Cast<ListBoxItem>()
                                                  where lbItem.Name == SPTags[2]
                                                  select lbItem;

                            if (ExtSharingItems.ToList().Count > 0)
                            {
                                Grid grid = ExtSharingItems.ToList()[0].Content as Grid;
                                Image img = grid.Children[1] as Image;
                                img.Source = new BitmapImage(new Uri("/Images/star-book.png", UriKind.Relative));

                                AddItemToSPFavourites(grid, SharepointExternalSharing, ExtSharingItems.ToList()[0], img);
                            }
                            break;

                    }
                }
                // A count of 1 means only the placeholder remains, because no entry was added, so
                // it is shown again.
                if (lstSharePointFavourites.Items.Count == 1)
                    item.Visibility = Visibility.Visible;
            }
            catch (Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "FillSharePointFavourites", ex.Message); }
        }

        /// <summary>
        /// Prepare item to add it inside the listviewItem in favourites
        /// </summary>
        /// <param name="parentGrid">parent grid besides which the imae will be placed</param>
        /// <param name="parentBox">parent listbox containing the listbox items</param>
        /// <param name="parentItem">the parent inside which the listviewitem is placed</param>
        /// <param name="senderIMage">image which is for remove or mouse enter purposes in which the listboxitem is placed</param>
        private void AddItemToSPFavourites(Grid parentGrid, ListBox parentBox, ListBoxItem parentItem, Image senderIMage)
        {
            try
            {
                // The close control sits beside the caption. It is Hidden rather than Collapsed,
                // so it keeps its layout space and the text does not move when it is made visible.
                UserControls.favouriteclose close = new UserControls.favouriteclose(this);
                close.Visibility = Visibility.Hidden;
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                AccessText text = new AccessText();

                // The caption is copied from the source item's grid: its text, weight, style and
                // font family. At a fixed width of 200 with wrapping, long names break onto
                // several lines instead of widening the list.
                AccessText favtext = parentGrid.Children[0] as AccessText;

                text.FontWeight = favtext.FontWeight;
                text.TextWrapping = TextWrapping.Wrap;
                text.VerticalAlignment = VerticalAlignment.Center;
                close.VerticalAlignment = VerticalAlignment.Center;
                close.Margin = new Thickness(10, 0, 0, 0);

                text.FontStyle = favtext.FontStyle;
                text.Width = 200;
                text.FontFamily = favtext.FontFamily;

                text.Text = favtext.Text;
                ListBoxItem newItem = new ListBoxItem();
                // The Tag format depends on the source list box's Tag. For most boxes it is
                // "boxName|boxTag", for example "security1|security". For "sharepointonedrive" and
                // "extsharingsite" it is "boxName|itemName". For "dashboard" it is
                // "itemTag|imageTag". A null Tag on the box throws and is logged.
                if (parentBox.Tag.ToString() != "dashboard" && parentBox.Tag.ToString() != "sharepointonedrive" && parentBox.Tag.ToString() != "extsharingsite")
                {
                    newItem.Tag = string.Format("{0}|{1}", parentBox.Name, parentBox.Tag.ToString());
                }
                else if (parentBox.Tag.ToString() == "sharepointonedrive" || parentBox.Tag.ToString() == "extsharingsite")
                {
                    newItem.Tag = string.Format("{0}|{1}", parentBox.Name, parentItem.Name.ToString());
                }
                else
                {
                    // Dashboard favourites take their identity from the source item's Tag and the
                    // sender image's Tag, so both must be set or ToString throws.
                    newItem.Tag = string.Format("{0}|{1}", parentItem.Tag.ToString(), senderIMage.Tag.ToString());
                }
                // Copying the source Name lets the duplicate check below, and other code, link the
                // favourite back to its original item.
                newItem.Name = parentItem.Name;
                // The hover handlers are attached to each new row so the row responds to the mouse
                // the same way as other favourites.
                newItem.MouseEnter += new MouseEventHandler(newItem_MouseEnter);
                newItem.MouseLeave += new MouseEventHandler(newItem_MouseLeave);
                newItem.Background = System.Windows.Media.Brushes.Transparent;
                panel.Children.Add(text);
                panel.Children.Add(close);
                close.Visibility = Visibility.Hidden;
                newItem.Content = panel;
                // The row goes into lstItemCollection before the duplicate check, so it is stored
                // there even when the list box already holds an equal entry.
                lstItemCollection.Add(newItem);
                // Adds the favourite only if no existing entry has the same Tag and Name, so loading the
                // same favourite string twice does not double the list.
                if ((from item in lstSharePointFavourites.Items.Cast<ListBoxItem>()
                     where item.Tag.ToString() == newItem.Tag.ToString() && item.Name == newItem.Name
                     select item).ToList().Count == 0)
                    lstSharePointFavourites.Items.Add(newItem);
            }
            catch (Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "additemtospfavourites", ex.Message); }
        }

        /// <summary>
        /// Gets whether expired modules are to be displayed
        /// </summary>
        private bool GetModuleListingOption(string XMLFilePath)
        {
            // Returns true only when the settings file exists and has at least one
            // tblProxyServerSettings row that can be read. A missing file returns false and leaves
            // ShowAllModules unchanged.
            bool functionReturnValue = false;
            try
            {
                DataSet dtProxySettings = new DataSet();
                DataTable tblProxyServerSettings = new DataTable("tblProxyServerSettings");
                {
                    DataColumn withBlock = new DataColumn("ProxyKind");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("ProxyAddress");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("ProxyPort");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("ProxyExceptions");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("ProxyByPassLocal");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("CredentialKind");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("ProfileName");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("CurrentCredential");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("SpecificCredential");
                    tblProxyServerSettings.Columns.Add(withBlock);
                    withBlock = new DataColumn("DataRetention");
                    tblProxyServerSettings.Columns.Add(withBlock);
                }
                {
                    try
                    {
                        // An empty or null path falls back to ServerSettings.XML in the
                        // application folder; DisableExpiredModules calls it that way.
                        if (string.IsNullOrEmpty(XMLFilePath))
                        {
                            XMLFilePath = Common.ApplicationPath("ServerSettings.XML");
                        }
                        if (File.Exists(XMLFilePath))
                        {
                            dtProxySettings.ReadXml(XMLFilePath);
                            // The table is taken from what ReadXml loaded, so the rows and columns
                            // come from the file.
                            tblProxyServerSettings = dtProxySettings.Tables["tblProxyServerSettings"];
                            if (tblProxyServerSettings != null && tblProxyServerSettings.Rows.Count > 0)
                            {
                                foreach (DataRow dataRow in tblProxyServerSettings.Rows)
                                {
                                    // Each row overwrites ShowAllModules, so the last row decides.
                                    // "all" gives true and any other value gives false. A file
                                    // without a ModuleListing column throws here, which the inner
                                    // catch turns into a false result.
                                    if (dataRow["ModuleListing"].ToString() == "all")
                                    {
                                        Valuestore.ShowAllModules = true;

                                    }
                                    else
                                    {
                                        Valuestore.ShowAllModules = false;
                                    }
                                }
                                // The result reports only that settings were read, not which
                                // listing option was found.
                                functionReturnValue = true;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDataRetention", ex.Message);
                        functionReturnValue = false;
                    }
                    finally
                    {
                        // Dispose runs whether reading succeeded or failed. When the named table
                        // was missing, the variable is null and nothing is disposed.
                        if (tblProxyServerSettings != null)
                        {
                            tblProxyServerSettings.Dispose();
                            dtProxySettings.Dispose();
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmconfigurationsettings", "getmodulelisting", ex.Message);
            }
            return functionReturnValue;
        }


        /// <summary>
        /// Checks whether each module is expired and disables or hides it
        /// </summary>
        private void DisableExpiredModules()
        {
            // ModulesStatus is rebuilt on each call. With no exception it gets six entries in a
            // fixed order: Exchange, Teams, SharePoint, Audit, Manager, Migration Planning. An
            // exception part way through leaves it shorter.
            ModulesStatus = new List<bool>();
            // This must run before the checks below so ShowAllModules reflects the saved listing
            // option. Its return value is not used.
            GetModuleListingOption("");
            // The buttons, separators and captions are reset to their licensed look first, so a
            // module that becomes licensed between calls does not keep an earlier expired state.
            btnExchgReports.Visibility = Visibility.Visible;
            btnSPReports.Visibility = Visibility.Visible;
            btnMailManager.Visibility = Visibility.Visible;
            btnMigrationPlanningReport.Visibility = Visibility.Visible;

            exchgSeparator.Visibility = Visibility.Visible;
            spSeparator.Visibility = Visibility.Visible;
            managerSeparator.Visibility = Visibility.Visible;
            migrationSeparator.Visibility = Visibility.Visible;

            exchgExpired.Foreground = System.Windows.Media.Brushes.Black;
            spExpired.Foreground = System.Windows.Media.Brushes.Black;
            managerExpired.Foreground = System.Windows.Media.Brushes.Black;
            migrationplanningExpired.Foreground = System.Windows.Media.Brushes.Black;

            btnExchgReports.IsEnabled = true;
            btnSPReports.IsEnabled = true;
            btnMailManager.IsEnabled = true;
            btnMigrationPlanningReport.IsEnabled = true;

            exchgExpired.Text = "Exchange Online Reports";
            auditExpired.Text = "Audit and Compliance Reports";
            spExpired.Text = "SharePoint Online Reports";
            managerExpired.Text = "Office 365 Manager";
            migrationplanningExpired.Text = "Migration Planning";
            teamsExpired.Text = "Microsoft Teams Reports";
            try
            {
                // Each CheckEval call takes false, the module name and a second string. A false
                // result disables the button and greys the caption with "(License Expired)". The
                // button and its separator are collapsed only when ShowAllModules is false;
                // otherwise the expired module stays visible but cannot be used.
                if (!CheckEval(false, "Exchange Reports", "6.3"))
                {
                    btnExchgReports.IsEnabled = false;
                    ModulesStatus.Add(false);

                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnExchgReports.Visibility = Visibility.Collapsed;
                        exchgSeparator.Visibility = Visibility.Collapsed;
                    }
                    exchgExpired.Text = "Exchange Online Reports (License Expired)";
                    exchgExpired.Foreground = System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    ModulesStatus.Add(true);
                }

                // checks whether module is expired or not
                if (!CheckEval(false, "Microsoft Teams Reports","1.1"))
                {
                    btnTeamsReports.IsEnabled = false;
                    ModulesStatus.Add(false);

                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnTeamsReports.Visibility = Visibility.Collapsed;
                        teamSeparator.Visibility = Visibility.Collapsed;
                    }
                    teamsExpired.Text = "Microsoft Teams Reports (License Expired)";
                    teamsExpired.Foreground = System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    ModulesStatus.Add(true);
                }

                if (!CheckEval(false, "SharePoint Reports", "6.3"))
                {
                    btnSPReports.IsEnabled = false;
                    spExpired.Text = "SharePoint Online Reports (License Expired)";
                    spExpired.Foreground = System.Windows.Media.Brushes.Gray;
                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnSPReports.Visibility = Visibility.Collapsed;
                        spSeparator.Visibility = Visibility.Collapsed;
                    }
                    ModulesStatus.Add(false);
                }
                else
                {
                    ModulesStatus.Add(true);
                }

                if (!CheckEval(false, "Audit and Compliance Reports", "3.2"))
                {
                    btnAudit.IsEnabled = false;
                    auditExpired.Text = "Audit and Compliance Reports (License Expired)";
                    auditExpired.Foreground = System.Windows.Media.Brushes.Gray;
                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnAudit.Visibility = Visibility.Collapsed;
                        auditSeparator.Visibility = Visibility.Collapsed;
                    }
                    ModulesStatus.Add(false);
                }
                else
                {
                    ModulesStatus.Add(true);
                }

                if (!CheckEval(false, "Office 365 Manager", "6.2"))
                {
                    btnMailManager.IsEnabled = false;
                    managerExpired.Text = "Office 365 Manager (License Expired)";
                    managerExpired.Foreground = System.Windows.Media.Brushes.Gray;
                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnMailManager.Visibility = Visibility.Collapsed;
                        managerSeparator.Visibility = Visibility.Collapsed;
                    }
                    ModulesStatus.Add(false);
                }
                else
                {
                    ModulesStatus.Add(true);
                }

                if (!CheckEval(false, "Migration Planning", "1.2"))
                {
                    btnMigrationPlanningReport.IsEnabled = false;
                    migrationplanningExpired.Text = "Migration Planning (License Expired)";
                    migrationplanningExpired.Foreground = System.Windows.Media.Brushes.Gray;
                    if (!MailSuite.Support.Valuestore.ShowAllModules)
                    {
                        btnMigrationPlanningReport.Visibility = Visibility.Collapsed;
                        migrationSeparator.Visibility = Visibility.Collapsed;
                    }
                    ModulesStatus.Add(false);
                }
                else
                {
                    ModulesStatus.Add(true);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "DisableExpiredModules", ex.Message);
            }
        }

        /// <summary>
        /// Runs the license check for the window. If it reports expiry, the about dialog opens and
        /// each listed module is checked again. A second check then decides whether the window must
        /// close.
        /// </summary>
        private void ActiveForm()
        {
            Valuestore.DialogButtonStyleEnum DialogStyle = Valuestore.DialogButtonStyleEnum.OKButton;
            bool IsDemoOpen = false;
            bool blnIsLicenseExpired = false;
            // App changes are initialised before the first license check, so that check sees the
            // current state.
            InitializeForAppChanges();
            IsLicenseExpired(DialogStyle, ref blnIsLicenseExpired, ref IsDemoOpen);
            if (blnIsLicenseExpired)
            {
                // The about dialog is shown with true in the expired case. The path-changed flag
                // is then cleared, so a later call starts with it false.
                ShowAboutDialog(true);
                if (Valuestore.blnIsPathChanged)
                {
                    Valuestore.blnIsPathChanged = false;
                }

                // Modules is a WinForms ListView. Each row's text is the module name and sub-item
                // 1 holds the second CheckEval argument. Migration Planning rows are skipped in
                // this loop, and a row with fewer than two sub-items throws here.
                foreach (System.Windows.Forms.ListViewItem item in Modules.Items)
                {
                    if (item.Text != "Migration Planning")
                        CheckEval(false, item.Text, item.SubItems[1].Text);
                }
            }

            // The status is read again after the dialog and re-checks, because they can change it.
            // Only this second reading of IsDemoOpen decides whether the window closes.
            IsLicenseExpired(DialogStyle, ref blnIsLicenseExpired, ref IsDemoOpen);
            if (IsDemoOpen)
            {
                Close();
            }
        }

        private void btnSPConfigurationSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        private void task1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void schedule1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnUsersbyLicenseCount_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnManageLicenses_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The license manager is a WinForms form shown modally and centered on its parent,
                // so this handler waits until it closes. Any exception while opening it is logged
                // under "mainwindow" and the main window stays open.
                System.Windows.Forms.Form frmLicense = new frmLicenses();
                frmLicense.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                frmLicense.ShowDialog();
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnManageLicenses_Click", exp.Message);
            }
        }
    }
}
