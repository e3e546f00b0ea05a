/*
 * Opens report tabs in the main window, either for dashboard favourites or for picks in the report
 * list boxes, after making sure tenant settings exist. Both entry methods take the same path. They
 * switch which tab control is visible and queue a loading panel start on the dispatcher. They then
 * move the chosen list item to the end of lstItemCollection and build a TabItem holding a
 * ChartingReportOne or ChartingReportFour created with a report key. That tab is inserted first
 * and selected. DashboardFavourites takes its key and text from its arguments.
 * LstVwSelectionChanged derives them from the selected item's Name and only opens a tab once
 * ReportSelected is set and CheckCredValues passes. CheckCredValues shows the settings dialog when
 * no tenant name is stored, and IsTenantConfigured decides per module which value in Valuestore
 * must be filled.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using MailSuite.Support;
using Microsoft.Win32;
using MigratePermission;
using Pelvera.Office.Application.DynamicImport;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Serialization;
using IxneVio.Settings;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for MainUI.xaml
    /// </summary>
    public partial class MainUI : Window, IActions
    {
        #region Dashboard Images

        /// <summary>
        /// Opens a report tab for a dashboard favourite. itemTag picks which loading panel starts,
        /// itemIndex picks the report key, and itemText supplies the title and header text. This
        /// path does no credential check, does not read ReportSelected and always puts the tab into
        /// MainTabControl.
        /// </summary>
        private void DashboardFavourites(string itemTag, string itemIndex, string itemText, ListBoxItem selectedItem)
        {
            // Any exception in the body, including one from a report control constructor, is
            // logged by message only and swallowed. Visibility changes and list updates made
            // before the failure stay in place.
            try
            {
                // MainTabControl is made visible before the tab is built so the new tab shows up
                // in the displayed control; the four other listed tab controls are collapsed.
                MainTabControl.Visibility = System.Windows.Visibility.Visible;
                ExportTabControl.Visibility = System.Windows.Visibility.Collapsed;
                SPTabControl.Visibility = System.Windows.Visibility.Collapsed;
                ManagerTabControl.Visibility = System.Windows.Visibility.Collapsed;
                AuditTabControl.Visibility = System.Windows.Visibility.Collapsed;

                // Tag "One" starts ChartingReportOne's loading panel and "Four" starts
                // ChartingReportFour's; any other tag starts none. BeginInvoke at Normal priority
                // queues the call on the UI dispatcher, so it runs after this method has returned
                // rather than inline. The call is static, not tied to the chart control created
                // below.
                if (itemTag == "One")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        ChartingReportOne.LoadingPanelStart1();
                    }));
                }
                else if (itemTag == "Four")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        ChartingReportFour.LoadingPanelStart1();
                    }));
                }
                // Removing and then re-adding moves selectedItem to the end of lstItemCollection
                // and keeps one entry per item. For example, [A, B, C] with B chosen becomes [A,
                // C, B].
                if (lstItemCollection.Contains(selectedItem))
                {
                    lstItemCollection.Remove(selectedItem);
                }
                ClearSelection();
                // A null selectedItem is not added; the tab below is still built from itemIndex
                // and itemText alone.
                if (selectedItem != null)
                {

                    lstItemCollection.Add(selectedItem);
                }

                // MyItem first gets an ExchgTaskManager as content, and each matching branch below
                // replaces it with a chart control. If itemIndex matches no branch, MyItem is
                // never inserted, and the call only changes visibility and lstItemCollection.
                TabItem MyItem = new TabItem();

                ChartingReportOne chartreportone;
                ChartingReportFour chartreportfour;

                // The label panel is transparent and wired to this window's MouseEnter and
                // MouseLeave handlers; each branch adds the title and close button to it, while
                // the tab header itself is set to a plain string.
                StackPanel _MyLabel = new StackPanel();
                _MyLabel.Background = Brushes.Transparent;
                _MyLabel.MouseEnter += (new MouseEventHandler(MouseEnter));
                _MyLabel.MouseLeave += (new MouseEventHandler(MouseLeave));

                ExchgTaskManager myCtrl = new ExchgTaskManager();
                TextBlock _ReportTitle = new TextBlock();
                UserControls.closebutton _CloseButton = new UserControls.closebutton(this);
                _CloseButton.MouseEnter += (new MouseEventHandler(MouseEnter));
                _CloseButton.MouseLeave += (new MouseEventHandler(MouseLeave));

                // Hidden rather than Collapsed, so the close button keeps its layout space while
                // it is not shown.
                _CloseButton.Visibility = System.Windows.Visibility.Hidden;

                // This inner try has its own log tags, so a failure while setting content or
                // alignment is recorded separately and the branch selection below still runs.
                try
                {
                    // Stretch on both the item and its content lets the hosted report control fill
                    // the tab area.
                    MyItem.Content = myCtrl;
                    MyItem.VerticalAlignment = VerticalAlignment.Stretch;
                    MyItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    MyItem.VerticalContentAlignment = VerticalAlignment.Stretch;
                    MyItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "connectionitems", ex.Message);
                }
                // Every branch follows one pattern: the title is itemText plus two spaces, the
                // header is itemText plus eight spaces, the tab is marked selected, and a chart
                // created with the key is inserted at index 0. Example: itemIndex "Groups" with
                // itemText "List of Groups" gives title "List of Groups  ", header "List of Groups
                // " and a ChartingReportFour("Groups") tab placed first.
                if (itemIndex == "MailSize")
                {
                    _ReportTitle.Text = itemText +"  ";
                    // The style is looked up in this window's own Resources. ResourceDictionary
                    // returns null for a missing key, and the cast keeps that null, so the title
                    // then keeps its default style.
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    // IsSelected is set before insertion, so the tab becomes the selected one when
                    // it joins the control.
                    MyItem.IsSelected = true;
                    chartreportone = new ChartingReportOne("MailSize");
                    MyItem.Content = chartreportone;
                    // Inserting at index 0 makes the newest tab the first one. Opening the same
                    // favourite again adds another tab rather than reusing an existing one.
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "MailCount")
                {
                    _ReportTitle.Text = itemText +"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportone = new ChartingReportOne("MailCount");
                    MyItem.Content = chartreportone;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "PublicFolder")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportone = new ChartingReportOne("PublicFolder");
                    MyItem.Content = chartreportone;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "AdminRole")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("AdminRole");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "Groups")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("Groups");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "MobileDevice")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText +"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("MobileDevice");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "FillUsers")
                {
                    _ReportTitle.Text = itemText  +"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("FillUsers");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "FillMailboxes")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("FillMailboxes");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "SharedMailbox")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("SharedMailbox");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "RecentAddUsers")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("RecentAddUsers");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "RecentAddGroups")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("RecentAddGroups");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "RecentDeleteUsers")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("RecentDeleteUsers");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "RecentPassChange")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText+"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("RecentPassChange");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
                else if (itemIndex == "NonAdminUsers")
                {
                    _ReportTitle.Text = itemText+"  ";
                    _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                    _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    _MyLabel.Children.Add(_ReportTitle);
                    _MyLabel.Children.Add(_CloseButton);
                    MyItem.Header = itemText +"        ";
                    MyItem.IsSelected = true;
                    chartreportfour = new ChartingReportFour("NonAdminUsers");
                    MyItem.Content = chartreportfour;
                    MainTabControl.Items.Insert(0, MyItem);
                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "dashboardfavourites", e.Message);
            }
        }
        #endregion

        #region User Control Action

        /// <summary>
        /// Handles selection changes in the report list boxes. Tab titles here are fixed strings
        /// chosen by the item's Name, not taken from the item's text, and the tab goes into
        /// whichever control activeTab points to.
        /// </summary>
        private void LstVwSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // The && short-circuits, so CheckCredValues, which can show a modal dialog, runs
                // only when ReportSelected is already true. When ReportSelected is false or the
                // check fails, the else branch below runs instead.
                if (ReportSelected && CheckCredValues())
                {
                    // All six tab controls are hidden first, then only the one for the current
                    // module is shown again. activeTab receives the new tab.
                    MainTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    ExportTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    SPTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    ManagerTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    MigrationPlanningTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    AuditTabControl.Visibility = System.Windows.Visibility.Collapsed;
                    // activeTab starts as MainTabControl. Only the manager module name sends tabs
                    // to ManagerTabControl; every other module name uses MainTabControl.
                    TabControl activeTab = MainTabControl;

                    if (Valuestore.CurrentModuleName == "Office 365 Manager")
                    {
                        ManagerTabControl.Visibility = System.Windows.Visibility.Visible;
                        activeTab = ManagerTabControl;
                    }
                    else
                    {
                        MainTabControl.Visibility = System.Windows.Visibility.Visible;
                        activeTab = MainTabControl;
                    }


                    // The handler expects sender to be a ListBox whose selected item is a
                    // ListBoxItem. Otherwise the Tag and Name reads below throw, and the outer
                    // catch logs the exception.
                    ListBoxItem item = (sender as ListBox).SelectedItem as ListBoxItem;
                    // Tags "One" and "Three" both start the ChartingReportOne panel, and "Four"
                    // starts ChartingReportFour's. Both calls are queued on the dispatcher, so
                    // they run after this handler returns.
                    if (item.Tag.ToString() == "One" || item.Tag.ToString() == "Three")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            ChartingReportOne.LoadingPanelStart1();
                        }));
                    }
                    else if (item.Tag.ToString() == "Four")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            ChartingReportFour.LoadingPanelStart1();
                        }));
                    }
                    // This is the same move-to-end update of lstItemCollection as in
                    // DashboardFavourites: the item is removed if present and appended last.
                    if (lstItemCollection.Contains(item))
                    {
                        lstItemCollection.Remove(item);
                    }
                    ClearSelection();
                    if (item != null)
                    {

                        lstItemCollection.Add(item);
                    }

                    // Tab construction matches DashboardFavourites. The placeholder content is
                    // replaced only when item.Name matches a branch below; otherwise no tab is
                    // inserted.
                    TabItem MyItem = new TabItem();

                    ChartingReportOne chartreportone;
                    ChartingReportFour chartreportfour;

                    StackPanel _MyLabel = new StackPanel();
                    _MyLabel.Background = Brushes.Transparent;
                    _MyLabel.MouseEnter += (new MouseEventHandler(MouseEnter));
                    _MyLabel.MouseLeave += (new MouseEventHandler(MouseLeave));

                    ExchgTaskManager myCtrl = new ExchgTaskManager();
                    TextBlock _ReportTitle = new TextBlock();
                    UserControls.closebutton _CloseButton = new UserControls.closebutton(this);
                    _CloseButton.MouseEnter += (new MouseEventHandler(MouseEnter));
                    _CloseButton.MouseLeave += (new MouseEventHandler(MouseLeave));

                    _CloseButton.Visibility = System.Windows.Visibility.Hidden;

                    try
                    {
                        MyItem.Content = myCtrl;
                        MyItem.VerticalAlignment = VerticalAlignment.Stretch;
                        MyItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                        MyItem.VerticalContentAlignment = VerticalAlignment.Stretch;
                        MyItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    }
                    catch (Exception ex)
                    {

                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "connectionitems", ex.Message);

                    }
                    // Branches match on item.Name, and most also accept the same name with a "1"
                    // suffix, so two lists can share this handler and open the same report.
                    // Example: selecting "lstUsers1" opens a "List of Users" tab holding
                    // ChartingReportFour("FillUsers") as the first tab of activeTab.
                    if (item.Name == "lstMailSize")
                    {
                        _ReportTitle.Text = "Top Users by Mailbox Size  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Top Users by Mailbox Size        ";
                        MyItem.IsSelected = true;
                        chartreportone = new ChartingReportOne("MailSize");
                        MyItem.Content = chartreportone;
                        // The tab goes into activeTab, not always MainTabControl, so in the
                        // manager module it lands in ManagerTabControl.
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstMailCount")
                    {
                        _ReportTitle.Text = "Top Users by Mail Count  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Top Users by Mail Count        ";
                        MyItem.IsSelected = true;
                        chartreportone = new ChartingReportOne("MailCount");
                        MyItem.Content = chartreportone;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstPublicFolder")
                    {
                        _ReportTitle.Text = "Top Public Folders by Size  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Top Public Folders by Size        ";
                        MyItem.IsSelected = true;
                        chartreportone = new ChartingReportOne("PublicFolder");
                        MyItem.Content = chartreportone;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstTopDist")
                    {
                        _ReportTitle.Text = "Top Distribution Groups by Member Count  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Top Distribution Groups by Member Count        ";
                        MyItem.IsSelected = true;
                        chartreportone = new ChartingReportOne("TopDistribution");
                        MyItem.Content = chartreportone;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstAdminRole" || item.Name == "lstAdminRole1")
                    {
                        _ReportTitle.Text = "List of Users with Admin Roles  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Users with Admin Roles        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("AdminRole");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstNumberofGroups" || item.Name == "lstNumberofGroups1")
                    {
                        _ReportTitle.Text = "List of Groups  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Groups        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("Groups");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstMobileDevice" || item.Name == "lstMobileDevice1")
                    {
                        _ReportTitle.Text = "List of Mobile Devices  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Mobile Devices        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("MobileDevice");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstUsers" || item.Name == "lstUsers1")
                    {
                        _ReportTitle.Text = "List of Users  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Users        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("FillUsers");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstMailboxes" || item.Name == "lstMailboxes1")
                    {
                        _ReportTitle.Text = "List of Mailboxes  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Mailboxes        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("FillMailboxes");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstExternalUsers")
                    {
                        _ReportTitle.Text = "List of External Users  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of External Users        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("FillExternalUsers");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstSharedFolder" || item.Name == "lstSharedFolder1")
                    {
                        _ReportTitle.Text = "List of Shared Mailboxes  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "List of Shared Mailboxes        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("SharedMailbox");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstRecentUsers" || item.Name == "lstRecentUsers1")
                    {
                        _ReportTitle.Text = "Recently added Users  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Recently added Users        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("RecentAddUsers");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstRecentGroups" || item.Name == "lstRecentGroups1")
                    {
                        _ReportTitle.Text = "Recently added Groups  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Recently added Groups        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("RecentAddGroups");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstDeletedUser" || item.Name == "lstDeletedUser1")
                    {
                        _ReportTitle.Text = "Recently Deleted Users  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Recently Deleted Users        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("RecentDeleteUsers");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstPasswordChange" || item.Name == "lstPasswordChange1")
                    {
                        _ReportTitle.Text = "Recent Password Changes  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Recent Password Changes        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("RecentPassChange");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }
                    else if (item.Name == "lstNonAdminRoles" || item.Name == "lstNonAdminRoles1")
                    {
                        _ReportTitle.Text = "Groups managed by non-Admin Users  ";
                        _ReportTitle.Style = (Style)this.Resources["TextBlockTitle"];
                        _MyLabel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        _MyLabel.Children.Add(_ReportTitle);
                        _MyLabel.Children.Add(_CloseButton);
                        MyItem.Header = "Groups managed by non-Admin Users        ";
                        MyItem.IsSelected = true;
                        chartreportfour = new ChartingReportFour("NonAdminUsers");
                        MyItem.Content = chartreportfour;
                        activeTab.Items.Insert(0, MyItem);
                    }

                }
                else
                {
                    // This path runs while ReportSelected is false or when the credential check
                    // fails. It sets ReportSelected to true and records the item without opening a
                    // tab, so the next selection change goes through CheckCredValues. Example:
                    // with ReportSelected false, one selection only records the item; a later
                    // selection with valid settings opens a tab.
                    ReportSelected = true;
                    ListBoxItem item = (sender as ListBox).SelectedItem as ListBoxItem;
                    // This is the same move-to-end update as above, but with no ClearSelection
                    // call on this path.
                    if (lstItemCollection.Contains(item))
                    {
                        lstItemCollection.Remove(item);

                    }
                    // Only a non-null item is appended; a change that leaves nothing selected adds
                    // nothing.
                    if (item != null)
                    {
                        lstItemCollection.Add(item);
                    }
                }


            }
            catch (Exception exc)
            {
                // Only the message is logged and the exception is swallowed, so the selection
                // change has no further effect.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "lstvwselectionchanged", exc.Message);
            }
        }
        #endregion

        #region Other Methods

        /// <summary>
        /// Returns true only when ValidateTenantNameandSQLOption does. It returns false when the
        /// dialog is not accepted, when it is accepted but IsTenantConfigured fails, or when an
        /// exception is thrown.
        /// </summary>
        private bool CheckCredValues()
        {
            bool _returnValue = false;
            try
            {
                // With no tenant name stored, the settings dialog is shown modally, starting at
                // node 1 and owned by this window. ShowDialog blocks until it closes, so the code
                // below reads whatever the dialog left in Valuestore.
                if (string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    ConfigSettings cs = new ConfigSettings();
                    cs.SelectedNode = 1;
                    cs.Owner = this;
                    cs.ShowDialog();

                    // The tenant panel and window title are refreshed from Valuestore.TenantName
                    // whether or not the dialog was accepted. A non-empty name is shown as
                    // "Current Tenant: " followed by the name, and the title gets " - " and the
                    // name appended.
                    pnlTenantName.Visibility = Visibility.Visible;

                    if (!string.IsNullOrEmpty(Valuestore.TenantName))
                    {
                        txtTenantName.Text = string.Format("Current Tenant: {0}", Valuestore.TenantName);
                        this.Title = string.Format("Pelvera Office 365 Management Suite - {0}", Valuestore.TenantName);
                    }
                    else
                    {
                        txtTenantName.Text = "Current Tenant: (none)";
                        this.Title = "Pelvera Office 365 Management Suite";
                    }

                    // If the dialog is accepted but IsTenantConfigured returns false, the method
                    // returns false with no message. For example, in the module that checks
                    // SPTenantName, filling only TenantName gives false.
                    if (cs.Dialogresult)
                    {
                        if (IsTenantConfigured())
                        {
                            _returnValue = ValidateTenantNameandSQLOption();
                        }

                    }
                    else
                    {
                        // When the dialog is not accepted, the selection is cleared and the user
                        // is told settings are needed. The false result means the caller opens no
                        // tab.
                        ClearSelection();
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    // An existing tenant name skips the dialog and goes straight to validation;
                    // IsTenantConfigured is not consulted on this path.
                    _returnValue = ValidateTenantNameandSQLOption();

                }
            }
            catch (Exception e)
            {
                // The exception is logged with its message only, and _returnValue stays false.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "checkcredvalues", e.Message);
            }
            return _returnValue;
        }
        /// <summary>
        /// Chooses by Valuestore.CurrentModuleName which stored name must be non-empty. One listed
        /// module checks SPTenantName and the other five listed check TenantName. Any module name
        /// not listed returns false, so CheckCredValues then fails even after an accepted dialog.
        /// </summary>
        bool IsTenantConfigured()
        {
            bool blnValue = false;
            if (Valuestore.CurrentModuleName == "Exchange Reports")
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    blnValue = true;
                }
            }
            else if (Valuestore.CurrentModuleName == "SharePoint Reports")
            {
                if (!string.IsNullOrEmpty(Valuestore.SPTenantName))
                {
                    blnValue = true;
                }
            }
            else if (Valuestore.CurrentModuleName == "Audit and Compliance Reports")
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    blnValue = true;
                }
            }
            else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    blnValue = true;
                }
            }
            else if (Valuestore.CurrentModuleName == "Office 365 Export")
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    blnValue = true;
                }
            }
            else if (Valuestore.CurrentModuleName == "Office 365 Manager")
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName))
                {
                    blnValue = true;
                }
            }

            // The result stays false unless one matching module branch found its required name
            // set.
            return blnValue;
        }


        #endregion
    }
}
