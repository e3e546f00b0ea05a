/*
 * Drives the main window's report list and tab strips. A tenant and database check decides whether
 * a selection may open a report. A selection then inserts a new first tab in MainTabControl
 * hosting a ChartingReportFour built with a key picked from the chosen item's Name. Paired arrow
 * handlers step the selection of four tab controls, and a star image adds a report to, or removes
 * it from, lstExchgFavourites or lstSharePointFavourites. ReportSelected and lstItemCollection are
 * shared state: the star click clears ReportSelected, so the next selection only records its item
 * and sets the flag again. getLogFOlder resolves a data folder from a settings.xml file, with a
 * fallback under common documents.
 */
using MailSuite.Support;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Pelvera.Office.Application.Logging;
using IxneVio.UserControls;
using System.IO;
using System.Xml.Linq;
using MigratePermission;
using NormeBex;
using MailboxPermission;
using ExchangeMailExtractor;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.Concurrent;
using MailArchiver;
using Microsoft.Online.Administration;
using Pelvera.Office.Application;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for MainUI.xaml
    /// </summary>
    public partial class MainUI : Window, IActions
    {
        /// <summary>
        /// Returns true only when tenant name, user name and either a password or UseMFA are set, a
        /// server name exists or the type is file based, and the chosen database is then found.
        /// Each failed check shows a message box, and database failures are also logged. For
        /// example, DBType SQLite with an empty SqlServerName passes the second test, and the
        /// result then rests only on DoesMDBExist for SqliteDbLocation.
        /// </summary>
        private bool ValidateTenantNameandSQLOption()
        {
            // Stays false unless one of the three database branches confirms its database. A
            // DBType matching none of the three leaves it false with no message shown.
            bool bValidate = false;
            if (!string.IsNullOrEmpty(Valuestore.TenantName) && !string.IsNullOrEmpty(Valuestore.UserName) && (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA))
            {
                // SqlServerName is needed only for SQL Server; the MSAccess and SQLite types skip
                // that requirement and are checked by file location instead.
                if (!string.IsNullOrEmpty(Valuestore.SqlServerName) || Valuestore.DBType == (short)DBType.MSAccess || Valuestore.DBType == (short)DBType.SQLite)
                {
                    if (Valuestore.DBType == (short)DBType.MSAccess)
                    {
                        //check if MSAccess database exists

                        if (Common.DoesMDBExist(Valuestore.accessdblocation))
                        {
                            bValidate = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires MS Access database to proceed. Click Settings and Click Database settings to provide MS Access settings.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // The log entry names CheckCredValues() as its source, so searching
                            // the log for this failure needs that name rather than this method's.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                        }
                    }
                    else if (Valuestore.DBType == (short)DBType.SQLite)
                    {
                        // The SQLite file is checked with the same existence helper as the Access
                        // file, but against SqliteDbLocation instead of accessdblocation.
                        if (Common.DoesMDBExist(Valuestore.SqliteDbLocation))
                        {
                            bValidate = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("SQLite database doesn't exist", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                        }
                    }
                    else if (Valuestore.DBType == (short)DBType.SQLServer)
                    {
                        // Filled by DoesDatabaseExist through ref and appended to the log text
                        // when the check fails, so the log carries the helper's own reason.
                        string errormsg = string.Empty;
                        // The database name comes from GetReportDataBaseName, given the tenant
                        // name and an empty second argument. It is looked up on SqlServerName with
                        // the stored SQL user, password and authentication setting.
                        if (Common.DoesDatabaseExist(Common.GetReportDataBaseName(Valuestore.TenantName, ""), Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref errormsg))
                        {
                            bValidate = true;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("This Module requires SQL database to proceed. Click Settings and Click Database settings to provide SQL Server settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + errormsg);
                        }
                    }
                }
                else
                {
                    // Reached when credentials are present but the type is neither MSAccess nor
                    // SQLite and no server name is set; the text matches the missing-credentials
                    // message below.
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return bValidate;
        }

        /// <summary>
        /// Static, so it can be called without a window. It makes sure the config directory exists,
        /// then takes the data folder from settings.xml there or, if that file is absent, a fixed
        /// folder under CommonDocuments, and creates the chosen folder. Any exception is logged,
        /// and the value reached so far is returned. With settings.xml present but no AppdataFolder
        /// element, location stays empty, and creating that path fails into the outer catch, so the
        /// result is an empty string.
        /// </summary>
        public static string getLogFOlder()
        {
            string location = string.Empty;
            try
            {
                // Joined with backslashes: CommonApplicationData followed by four fixed folder
                // names, the last being Config, where settings.xml is looked for.
                string configrationdir = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(configrationdir))
                {
                    System.IO.Directory.CreateDirectory(configrationdir);
                }
                string configfile = string.Format("{0}\\settings.xml", configrationdir);
                if (!File.Exists(configfile))
                {
                    location = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xd = XDocument.Load(configfile);
                    // Every AppdataFolder element overwrites location, so with several elements
                    // the last one that has a readable Location wins.
                    foreach (XElement element in xd.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // Element returns null when Location is missing, so reading Value
                            // throws; the inner catch logs it and keeps the value from an earlier
                            // element.
                            location = element.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // Runs for both sources, so a caller gets a folder that exists whenever no
                // exception occurred.
                if (!System.IO.Directory.Exists(location))
                {
                    System.IO.Directory.CreateDirectory(location);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return location;
        }

        private void btnListReports_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void btnListReports_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// When ReportSelected is true and CheckCredValues passes, this shows MainTabControl, hides
        /// the other three tab controls and opens the report chosen in lstvwIndividualChartDisplay
        /// as a new first tab. Otherwise it only sets ReportSelected and records the sender's
        /// selected item. The report is picked by the Name of lstvwIndividualChartDisplay's
        /// selected item. The Tag checks and lstItemCollection bookkeeping use the sender's
        /// selected item. Any exception is logged under lstvwselectionchanged1.
        /// </summary>
        private void LstVwSelectionChanged1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The && short-circuits, so CheckCredValues runs only when ReportSelected is true;
                // a false flag goes straight to the else branch without any credential check.
                if (ReportSelected && CheckCredValues())
                {
                    // Only MainTabControl stays visible here, so the tab inserted below appears in
                    // the strip the user sees.
                    MainTabControl.Visibility = System.Windows.Visibility.Visible;
                    ExportTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    SPTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    ManagerTabControl.Visibility = System.Windows.Visibility.Collapsed;

                    // If sender is not a ListBox, lb is null, and the next dereference throws into
                    // the outer catch, which logs it.
                    ListBox lb = sender as ListBox;

                    // Get the selected appointment
                    ListBoxItem objSelectedAppointment = lb.SelectedItem as ListBoxItem;
                    // Tags One and Four start a loading panel on the matching chart type.
                    // BeginInvoke queues the call on the dispatcher, so it runs after this handler
                    // returns. A null Tag throws here and ends the handler through the outer
                    // catch.
                    if (objSelectedAppointment.Tag.ToString() == "One")
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(
                             () =>
                             {
                                 ChartingReportOne.LoadingPanelStart1();
                             }));
                    }
                    if (objSelectedAppointment.Tag.ToString() == "Four")
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(
                             () =>
                             {
                                 ChartingReportFour.LoadingPanelStart1();
                             }));
                    }
                    // The tab, header panel, title block and close button are built before the
                    // branch and filled only by the branch whose name matches. A name matching no
                    // branch leaves the tab unadded.
                    TabItem tbItem = new TabItem();
                    StackPanel sPans = new StackPanel();
                    sPans.Background = System.Windows.Media.Brushes.Transparent;
                    sPans.MouseEnter += new MouseEventHandler(MouseEnter);
                    sPans.MouseLeave += new MouseEventHandler(MouseLeave);
                    ExchgTaskManager exchgTaskManager = new ExchgTaskManager();

                    TextBlock tBlk = new TextBlock();
                    // The closebutton is given this window and starts Hidden. It shares the
                    // MouseEnter and MouseLeave handlers attached to the header panel.
                    closebutton closeBtn = new closebutton(this);

                    closeBtn.MouseEnter += new MouseEventHandler(MouseEnter);
                    closeBtn.MouseLeave += new MouseEventHandler(MouseLeave);
                    closeBtn.Visibility = System.Windows.Visibility.Hidden;

                    var tbItems = tbItem;
                    try
                    {
                        // Stretch alignment on the tab and its content lets the hosted control
                        // fill the tab area; the Content set here is replaced by the chart control
                        // of whichever branch matches.
                        tbItems.Content = exchgTaskManager;
                        tbItems.VerticalAlignment = VerticalAlignment.Stretch;
                        tbItems.HorizontalAlignment = HorizontalAlignment.Stretch;
                        tbItems.VerticalContentAlignment = VerticalAlignment.Stretch;
                        tbItems.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerWindow", "connectionitems", ex.Message);
                    }
                    // Removing before re-adding moves an already recorded item to the end of
                    // lstItemCollection instead of storing it twice.
                    ListBoxItem objSelectedItem = lb.SelectedItem as ListBoxItem;
                    if (lstItemCollection.Contains(objSelectedItem))
                        lstItemCollection.Remove(objSelectedItem);

                    ClearSelection();

                    // A null selection is not recorded, so lstItemCollection holds only real
                    // items.
                    if (objSelectedItem != null)
                        lstItemCollection.Add(objSelectedItem);

                    // The report key comes from this list's selected item, not from sender. With
                    // nothing selected there, reading Name throws and the outer catch logs it.
                    ListBoxItem objSelectedAppointment1 = lstvwIndividualChartDisplay.SelectedItem as ListBoxItem;

                    // Each branch sets title text, padded header text and IsSelected, builds
                    // ChartingReportFour with a key string and inserts the tab at index 0, so the
                    // newest report is leftmost and selected. For example lstUsers yields the key
                    // FillUsers.
                    if (objSelectedAppointment1.Name == "lstUsers")
                    {
                        tBlk.Text = "List of Users  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Users        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("FillUsers");
                        tbItem.Content = chartControl;
                        // Insert at 0 shifts the open tabs right by one: with three tabs open, the
                        // new tab becomes index 0 and the former first tab becomes index 1.
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstMailboxes")
                    {
                        tBlk.Text = "List of Mailboxes  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Mailboxes        ";
                        tbItem.IsSelected = true;

                        ChartingReportFour chartControl = new ChartingReportFour("FillMailboxes");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstRecentUsers")
                    {
                        tBlk.Text = "Recently added Users  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "Recently added Users        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("RecentAddUsers");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstRecentGroups")
                    {
                        tBlk.Text = "Recently added Groups  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "Recently added Groups        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("RecentAddGroups");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstDeletedUser")
                    {
                        tBlk.Text = "Recently Deleted Users  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "Recently Deleted Users        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("RecentDeleteUsers");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstPasswordChange")
                    {
                        tBlk.Text = "Recent Password Changes  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "Recent Password Changes        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("RecentPassChange");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstSharedFolder")
                    {
                        tBlk.Text = "List of Shared Mailboxes  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Shared Mailboxes        ";
                        tbItem.IsSelected = true;

                        ChartingReportFour chartControl = new ChartingReportFour("SharedMailbox");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstMailboxes")
                    {
                        tBlk.Text = "List of Mailboxes  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Mailboxes        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("FillMailboxes");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstNumberofGroups")
                    {
                        tBlk.Text = "List of Groups  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Groups        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("Groups");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                    else if (objSelectedAppointment1.Name == "lstAdminRole")
                    {

                        tBlk.Text = "List of Users with Admin Roles  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "List of Users with Admin Roles        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("AdminRole");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);

                    }
                    else if (objSelectedAppointment1.Name == "lstNonAdminRoles")
                    {

                        tBlk.Text = "Groups managed by non-Admin Users  ";
                        tBlk.Style = (Style)Resources["TextBlockTitle"];
                        sPans.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sPans.Children.Add(tBlk);
                        sPans.Children.Add(closeBtn);
                        tbItem.Header = "Groups managed by non-Admin Users        ";
                        tbItem.IsSelected = true;
                        ChartingReportFour chartControl = new ChartingReportFour("NonAdminUsers");
                        tbItem.Content = chartControl;
                        MainTabControl.Items.Insert(0, tbItem);
                    }
                }
                else
                {
                    // Reached when ReportSelected was false or the credential check failed.
                    // Setting the flag lets the next selection change open a report, and the item
                    // is recorded as in the branch above.
                    ReportSelected = true;
                    ListBoxItem objSelectedAppointment = (sender as ListBox).SelectedItem as ListBoxItem;
                    if (lstItemCollection.Contains(objSelectedAppointment))
                        lstItemCollection.Remove(objSelectedAppointment);

                    if (objSelectedAppointment != null)
                        lstItemCollection.Add(objSelectedAppointment);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainUI", "lstvwselectionchanged1", ex.Message);
            }
        }
        /// <summary>
        /// Moves MainTabControl's selection one tab toward the start and does nothing at index 0;
        /// for example index 3 becomes 2.
        /// </summary>
        private void RepeatButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MainTabControl.SelectedIndex != 0)
                {
                    MainTabControl.SelectedIndex = MainTabControl.SelectedIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves MainTabControl's selection one tab toward the end and stops on the last tab. With
        /// four tabs, index 1 becomes 2, while index 3 stays put.
        /// </summary>
        private void RepeatButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MainTabControl.SelectedIndex != MainTabControl.Items.Count - 1)
                    MainTabControl.SelectedIndex = MainTabControl.SelectedIndex + 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same left step as RepeatButton_Click, applied to SPTabControl.
        /// </summary>
        private void RepeatButton_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (SPTabControl.SelectedIndex != 0)
                {
                    SPTabControl.SelectedIndex = SPTabControl.SelectedIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same right step as RepeatButton_Click_1, applied to SPTabControl; the last tab is
        /// Items.Count - 1.
        /// </summary>
        private void RepeatButton_Click_3(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (SPTabControl.SelectedIndex != SPTabControl.Items.Count - 1)
                    SPTabControl.SelectedIndex = SPTabControl.SelectedIndex + 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Left step for ExportTabControl, stopping at index 0.
        /// </summary>
        private void RepeatButton_Click_4(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (ExportTabControl.SelectedIndex != 0)
                {
                    ExportTabControl.SelectedIndex = ExportTabControl.SelectedIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Right step for ExportTabControl, stopping at its last tab.
        /// </summary>
        private void RepeatButton_Click_5(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (ExportTabControl.SelectedIndex != ExportTabControl.Items.Count - 1)
                    ExportTabControl.SelectedIndex = ExportTabControl.SelectedIndex + 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Left step for ManagerTabControl, stopping at index 0.
        /// </summary>
        private void RepeatButton_Click_6(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (ManagerTabControl.SelectedIndex != 0)
                {
                    ManagerTabControl.SelectedIndex = ManagerTabControl.SelectedIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Right step for ManagerTabControl, stopping at its last tab.
        /// </summary>
        private void RepeatButton_Click_7(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (ManagerTabControl.SelectedIndex != ManagerTabControl.Items.Count - 1)
                    ManagerTabControl.SelectedIndex = ManagerTabControl.SelectedIndex + 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A second left handler for MainTabControl that steps exactly as RepeatButton_Click does.
        /// </summary>
        private void RepeatButton_Click_8(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MainTabControl.SelectedIndex != 0)
                {
                    MainTabControl.SelectedIndex = MainTabControl.SelectedIndex - 1;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A second right handler for MainTabControl that steps exactly as RepeatButton_Click_1
        /// does.
        /// </summary>
        private void RepeatButton_Click_9(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MainTabControl.SelectedIndex != MainTabControl.Items.Count - 1)
                    MainTabControl.SelectedIndex = MainTabControl.SelectedIndex + 1;
            }
            catch
            {
            }
        }

        /// <summary>
        /// While the splitter is dragged, column 1 of MainPanl is reset to Auto once its width
        /// value passes 250, so it sizes to its content again. GridLength.Auto has a Value of 1, so
        /// an Auto column passes the test only after a drag gives it a pixel width above 250.
        /// </summary>
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                if (MainPanl.ColumnDefinitions[1].Width.Value > 250)
                {
                    MainPanl.ColumnDefinitions[1].Width = GridLength.Auto;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Toggles a report's star. An unbooked star turns booked, and a copy of the report's item
        /// goes into lstExchgFavourites or lstSharePointFavourites. A booked star turns unbooked,
        /// and the favourite with the matching Tag is removed. Both directions build the Tag as
        /// three parts joined by '|'. Each favourites list's first item acts as a placeholder: it
        /// is collapsed at the start and shown again only when it is the list's only item.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared so that the next call of LstVwSelectionChanged1 records its selection
                // without opening a report.
                ReportSelected = false;
                var imButton = sender as Image;
                // Items[0] of each favourites list is taken as the placeholder; an empty list
                // makes this indexer throw into the catch, leaving the star unchanged.
                ListBoxItem tmgrEFav = lstExchgFavourites.Items[0] as ListBoxItem;
                favouriteclose closeitem = new favouriteclose(this);
                StackPanel sPan = new StackPanel();
                sPan.Orientation = System.Windows.Controls.Orientation.Horizontal;
                tmgrEFav.Visibility = System.Windows.Visibility.Collapsed;
                ListBoxItem tmgrspfav = lstSharePointFavourites.Items[0] as ListBoxItem;
                tmgrspfav.Visibility = System.Windows.Visibility.Collapsed;
                // The star's state is read from its current image URI: any source containing
                // unbook counts as not yet a favourite.
                if (imButton.Source.ToString().Contains("unbook"))
                {
                    imButton.Source = new BitmapImage(
                                   new Uri("/Images/star-book.png", UriKind.Relative));
                    // The code expects Image inside Grid inside ListBoxItem inside ListBox, with
                    // an AccessText as the Grid's first child. The copied text keeps that child's
                    // font weight, style and family, wraps, and is fixed at 200 wide.
                    Grid grdParent = imButton.Parent as Grid;
                    ListBoxItem objSelectedAppointment = grdParent.Parent as ListBoxItem;
                    ListBox lbItemsControl = objSelectedAppointment.Parent as ListBox;
                    AccessText accText = new AccessText();
                    AccessText accessText = grdParent.Children[0] as AccessText;
                    accText.FontWeight = accessText.FontWeight;
                    accText.TextWrapping = TextWrapping.Wrap;
                    accText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    closeitem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    closeitem.Margin = new Thickness(10, 0, 0, 0);
                    accText.FontStyle = accessText.FontStyle;
                    accText.FontFamily = accessText.FontFamily;
                    accText.Width = 200;
                    accText.Text = accessText.Text;
                    ListBoxItem newItem = new ListBoxItem();
                    // Outside the dashboard list the Tag is ListBox name|ListBox tag|item name;
                    // inside it, the item's Tag and the image's Tag fill the first two parts. For
                    // example, an item lstUsers in a ListBox lstA tagged exchange gives
                    // lstA|exchange|lstUsers.
                    if (lbItemsControl.Tag.ToString() != "dashboard")
                        newItem.Tag = string.Format("{0}|{1}|{2}", lbItemsControl.Name, lbItemsControl.Tag.ToString(), objSelectedAppointment.Name);
                    else
                        newItem.Tag = string.Format("{0}|{1}|{2}", objSelectedAppointment.Tag.ToString(), imButton.Tag.ToString(), objSelectedAppointment.Name);
                    // The copy takes the source item's Name, so the favourite and the original
                    // share a name.
                    newItem.Name = objSelectedAppointment.Name;
                    newItem.MouseEnter += new MouseEventHandler(newItem_MouseEnter);
                    newItem.MouseLeave += new MouseEventHandler(newItem_MouseLeave);
                    newItem.Background = System.Windows.Media.Brushes.Transparent;
                    sPan.Children.Add(accText);
                    sPan.Children.Add(closeitem);
                    closeitem.Visibility = System.Windows.Visibility.Hidden;
                    newItem.Content = sPan;
                    // The new item is appended to lstItemCollection even when the duplicate check
                    // below keeps it out of the favourites list.
                    lstItemCollection.Add(newItem);
                    // The receiving list depends on whether exchgLbl is visible, not on the source
                    // list's tag. Removal below picks its list by tag instead.
                    if (exchgLbl.Visibility == System.Windows.Visibility.Visible)
                    {

                        // An item with an equal Tag already in the list blocks the add, so
                        // starring the same report twice leaves one entry.
                        if (lstExchgFavourites.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Tag.ToString() == newItem.Tag.ToString()).ToList().Count == 0)
                        {
                            lstExchgFavourites.Items.Add(newItem);
                        }
                    }
                    else
                    {

                        if (lstSharePointFavourites.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Tag.ToString() == newItem.Tag.ToString()).ToList().Count == 0)
                        {
                            lstSharePointFavourites.Items.Add(newItem);
                        }
                    }
                }
                else
                {
                    // Removal path: the image returns to the unbooked star before the matching
                    // favourite is looked up.
                    imButton.Source = new BitmapImage(
                                    new Uri("/Images/star-unbook.png", UriKind.Relative));
                    Grid grdParent = imButton.Parent as Grid;
                    ListBoxItem objSelectedAppointment = grdParent.Parent as ListBoxItem;
                    ListBox lbItemsControl = objSelectedAppointment.Parent as ListBox;
                    string tagString = string.Empty;

                    // Here the list is chosen by the source ListBox's tag: dashboard, exchange,
                    // Exchangemanager and mailanalytics remove from lstExchgFavourites; sharepoint
                    // and sharepointonedrive remove from lstSharePointFavourites. Any other tag
                    // only switches the image. dashboard, exchange and sharepoint are compared in
                    // lower case; the other tags must match exactly.
                    if (lbItemsControl.Tag.ToString().ToLower() == "dashboard")
                    {
                        // Rebuilt with the same pattern the add path uses for dashboard items, so
                        // it equals the stored favourite's Tag.
                        tagString = string.Format("{0}|{1}|{2}", objSelectedAppointment.Tag.ToString(), imButton.Tag.ToString(), objSelectedAppointment.Name);

                        var tmpData = lstExchgFavourites.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Tag.ToString() == tagString);
                        if (tmpData.ToList().Count > 0)
                        {
                            // Only the first matching item is removed.
                            lstExchgFavourites.Items.Remove(tmpData.ToList()[0]);
                        }

                    }
                    else if (lbItemsControl.Tag.ToString().ToLower() == "exchange" || lbItemsControl.Tag.ToString() == "Exchangemanager" || lbItemsControl.Tag.ToString() == "mailanalytics")
                    {
                        // Same three-part pattern as the add path for non-dashboard lists: ListBox
                        // name, ListBox tag, item name.
                        tagString = string.Format("{0}|{1}|{2}", lbItemsControl.Name, lbItemsControl.Tag.ToString(), objSelectedAppointment.Name);
                        var tmpData = lstExchgFavourites.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Tag.ToString() == tagString);
                        if (tmpData.ToList().Count > 0)
                        {
                            lstExchgFavourites.Items.Remove(tmpData.ToList()[0]);
                        }
                    }
                    else if (lbItemsControl.Tag.ToString().ToLower() == "sharepoint" || lbItemsControl.Tag.ToString() == "sharepointonedrive")
                    {
                        tagString = string.Format("{0}|{1}|{2}", lbItemsControl.Name, lbItemsControl.Tag.ToString(), objSelectedAppointment.Name);
                        var tmpData = lstSharePointFavourites.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Tag.ToString() == tagString);
                        if (tmpData.ToList().Count > 0)
                        {
                            lstSharePointFavourites.Items.Remove(tmpData.ToList()[0]);
                        }
                    }
                }

                // A count of 1 means only the placeholder remains, so it is shown again; otherwise
                // it stays collapsed from the start of this method.
                if (lstExchgFavourites.Items.Count == 1)
                {
                    tmgrEFav.Visibility = System.Windows.Visibility.Visible;
                }
                if (lstSharePointFavourites.Items.Count == 1)
                {
                    tmgrspfav.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "Image_MouseLeftButtonDown", ex.Message);
            }
        }

        /// <summary>
        /// Reveals the item's star image, the Grid's second child, unless the item is tagged
        /// manage. The items named lstUserImpact, EMNO1 and ESMA1 show it even when tagged manage.
        /// A Grid with a single child has no star and is left alone.
        /// </summary>
        private void lstMailSize_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // OverrideCursor applies to the whole application, so the hand stays until a
                // MouseLeave handler sets it back to null.
                Mouse.OverrideCursor = Cursors.Hand; // Set mouse cursor.

                ListBoxItem objSelectedAppointment = sender as ListBoxItem;
                if (objSelectedAppointment.Tag == null || objSelectedAppointment.Tag.ToString() != "manage" || objSelectedAppointment.Name == "lstUserImpact" || objSelectedAppointment.Name == "EMNO1" || objSelectedAppointment.Name == "ESMA1")
                {
                    Grid gd = objSelectedAppointment.Content as Grid;
                    if (gd.Children.Count > 1)
                        (gd.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseEnter", ex.Message);
            }
        }

        /// <summary>
        /// Mirrors lstMailSize_MouseEnter with the same test. It uses Hidden rather than Collapsed,
        /// so the star keeps its layout space and the row does not shift.
        /// </summary>
        private void lstMailSize_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = null; // Reverts to the default cursor.
                ListBoxItem objSelectedAppointment = sender as ListBoxItem;
                if (objSelectedAppointment.Tag == null || objSelectedAppointment.Tag.ToString() != "manage" || objSelectedAppointment.Name == "lstUserImpact" || objSelectedAppointment.Name == "EMNO1" || objSelectedAppointment.Name == "ESMA1")
                {
                    Grid gd = objSelectedAppointment.Content as Grid;
                    if (gd.Children.Count > 1)
                        (gd.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseLeave", ex.Message);
            }
        }

        /// <summary>
        /// Hover handler for the favourites built in Image_MouseLeftButtonDown. Their content is a
        /// StackPanel whose second child is the favouriteclose control, shown here unless the Tag
        /// is manage. A favourite's Tag holds the '|' joined string, so the test passes for them.
        /// </summary>
        private void newItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Hand; // Set mouse cursor.

                ListBoxItem objSelectedAppointment = sender as ListBoxItem;
                if (objSelectedAppointment.Tag == null || objSelectedAppointment.Tag.ToString() != "manage")
                {
                    ((objSelectedAppointment.Content as StackPanel).Children[1] as favouriteclose).Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Logged under the lstMailSize_MouseEnter name, not this handler's.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseEnter", ex.Message);
            }
        }

        /// <summary>
        /// Mirrors newItem_MouseEnter: restores the default cursor and hides the favouriteclose
        /// control, keeping its layout space.
        /// </summary>
        private void newItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null; // Reverts to the default cursor.
                ListBoxItem objSelectedAppointment = sender as ListBoxItem;
                if (objSelectedAppointment.Tag == null || objSelectedAppointment.Tag.ToString() != "manage")
                {
                    ((objSelectedAppointment.Content as StackPanel).Children[1] as favouriteclose).Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Logged under the lstMailSize_MouseLeave name, not this handler's.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainUI", "lstMailSize_MouseLeave", ex.Message);
            }
        }

        private void lstvwIndividualChartDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
