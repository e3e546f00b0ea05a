/*
 * Hosts a report browser for a SharePoint site: a tree of report types, scope and list pickers, a
 * data grid, and buttons to filter, refresh, export and mail the result. Connection settings and
 * the client context live in static fields, so every viewer instance and the dialogs it opens read
 * and write the same values. Choosing a tree node sets the scope choices and opens a scope or
 * user-selection dialog. One of the two load methods then fetches a DataTable through a modal
 * task-runner dialog and rebuilds the grid columns, the column pickers and the row-count and size
 * labels. The column picker fills selectedColumns, which export, mail and filter use to drop
 * unchecked columns from a copy of the grid data.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SPOnlineReporter.UserControls
{
    public partial class ReportViewer : UserControl
    {
        /// <summary>
        /// Created anew each time export or list loading starts a connection step, and holds the
        /// updater from the most recent attempt. UpdateConnectingStatus needs it to be set first.
        /// </summary>
        private Pelvera.Office.Application.UI.ProcessStatusUpdater processStatusUpdater;

        /// <summary>
        /// Set from the site URL and user name whenever the process-start handler builds a new
        /// context.
        /// </summary>
        private string tenantEnum = string.Empty;

        /// <summary>
        /// Holds the table most recently fetched by a load method. The grid binds to its
        /// DefaultView, and the size label and column picker are built from it.
        /// </summary>
        private DataTable reportTable = new DataTable();
        /// <summary>
        /// Category and report names from the constructor. The tree's Loaded handler strips
        /// trailing '1' characters from both before selecting the matching node.
        /// </summary>
        private string _CategoryName = string.Empty;
        private string _ReportName = string.Empty;

        /// <summary>
        /// Names of the columns checked in the column picker. Export, mail and filter keep only
        /// these columns in the table they hand on, and each report load resets the list to every
        /// shown column.
        /// </summary>
        public List<string> selectedColumns = new List<string>();

        /// <summary>
        /// The permissions flag only sets the panel's visibility. The filter and refresh handlers
        /// check that visibility to decide whether a user-type clause goes into the report filter.
        /// </summary>
        public ReportViewer(bool showPermissionsPanel, string categoryName, string reportName)
        {
            this.InitializeComponent();
            this._CategoryName = categoryName;
            this._ReportName = reportName;
            if (showPermissionsPanel)
            {
                panelPermissionsSettings.Visibility = Visibility.Visible;
            }
            else
            {
                panelPermissionsSettings.Visibility = Visibility.Collapsed;
            }

            // LoadedContent is async void, so the constructor returns once that method reaches its
            // first await, and the lists combo fills later on the UI thread.
            LoadedContent();
        }


        /// <summary>
        /// Handles a tree selection. It resets the busy indicators and offers the scope choices
        /// that fit the node's Tag. For a report node under a category, it then runs either the
        /// user-selection flow (for the two user permission reports) or the scope dialog, and loads
        /// the report when that dialog is accepted. Any exception is logged, and the view is left
        /// as far as it got.
        /// </summary>
        private async void treeReports_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                labelLoadingPerms.Visibility = Visibility.Collapsed;
                imageLoadingPerms.Visibility = Visibility.Collapsed;

                grdBackground.IsEnabled = true;
                reportOptionsGrid.Visibility = Visibility.Visible;
                datagridReportsDataGrid.Visibility = Visibility.Visible;
                grupCombo.IsEnabled = true;
                listsCombo.IsEnabled = true;

                // These scope strings must match the labels that GetReportScope and the load
                // methods compare against, character for character, or the fallback scope is used.
                List<string> ShowOnlyScopeList = new List<string> { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites" };
                List<string> ShowOnlyScopeListForSites = new List<string> { "Specified site only", "Specified site and its sub-sites" };
                List<string> ShowScopeList = new List<string> { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites", "Specified site only", "Specified site and its sub-sites" };
                List<string> NoNodeScopeList = new List<string> { "Specified site only" };
                List<string> CurrentScopeList = new List<string> { "Specific list only", "All lists in the specified site" };

                // SelectedItem is cast to TreeViewItem, so the tree must hold TreeViewItem nodes
                // directly. A null selection throws and ends in the catch below.
                var rootItem = treeReports.SelectedItem as TreeViewItem;
                var tagType = rootItem.Tag;
                string tagName = string.Empty;

                // A node with no Tag keeps whatever scope list the combo already had.
                if (tagType != null)
                {
                    tagName = rootItem.Tag.ToString();
                    switch (tagName)
                    {
                        case "list":
                            grupCombo.ItemsSource = ShowOnlyScopeList;
                            break;
                        case "site":
                            grupCombo.ItemsSource = ShowOnlyScopeListForSites;
                            break;
                        case "site collection":
                            grupCombo.ItemsSource = ShowScopeList;
                            break;
                        // A 'none' node groups other reports. Selecting its first child raises the
                        // selection event again for that child, and returning here stops this run
                        // from loading anything. A 'none' node without children continues with the
                        // current scope list.
                        case "none":
                            {
                                if (rootItem.Items.Count > 0)
                                {
                                    (rootItem.Items[0] as TreeViewItem).IsSelected = true;
                                    return;
                                }
                            }
                            break;
                        case "siteonly":
                            grupCombo.ItemsSource = NoNodeScopeList;
                            break;
                        case "currentscope":
                            grupCombo.ItemsSource = CurrentScopeList;
                            break;
                        default:
                            grupCombo.ItemsSource = ShowOnlyScopeList;
                            break;
                    }
                }
                // Index 0 is the first entry of the list just assigned; for a 'list' node this is
                // 'Specific list only'.
                grupCombo.SelectedIndex = 0;

                var tree_item_node = treeReports.SelectedItem as TreeViewItem;
                // Only nodes with a parent are treated as reports. The header of both the node and
                // its parent is expected to be a StackPanel whose second child is the caption
                // TextBlock.
                if (tree_item_node.Parent != null)
                {
                    var property_content = (tree_item_node.Header as StackPanel).Children[1] as TextBlock;
                    var cat_content = ((tree_item_node.Parent as TreeViewItem).Header as StackPanel).Children[1] as TextBlock;

                    // The node caption becomes the report title, and the parent caption is passed
                    // on as the category argument of the load.
                    txtReportProperty.Text = property_content.Text;
                    string CategoryName = cat_content.Text;

                    // The two user permission reports skip the scope dialog. CheckSites lets the
                    // user pick users or groups and, on OK, the scope and list pickers take the
                    // values in the static fields and a fresh report is loaded.
                    if (rootItem.Name.ToLower() == "usereffectiveperm" || rootItem.Name.ToLower() == "userbasicperm")
                    {
                        var result = await CheckSites();
                        if (result)
                        {
                            // The pickers are disabled so the user permission report keeps the
                            // scope and list set from the static fields; the load runs with an
                            // empty filter.
                            grupCombo.Text = ReportViewer.reportScopeName;
                            listsCombo.Text = ReportViewer.reportList;
                            grupCombo.IsEnabled = false;
                            listsCombo.IsEnabled = false;

                            await LoadGeneratedReport(CategoryName, tree_item_node.Name.ToString(), "");
                            return;
                        }
                    }
                    else
                    {
                        // Other reports get the scope dialog, seeded with the current scope
                        // choices and the static connection settings and context.
                        ReportScope reportWindow = new ReportScope(grupCombo.ItemsSource, SiteUrlTextBox, UsernameTextBox, AuthenticationComboBox, ReportViewer.ConfigContext);

                        // Making the host window the owner keeps the modal dialog above it. When
                        // the control has no HwndSource yet, the dialog opens without an owner.
                        var ownerHandle = PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource;
                        if (ownerHandle != null)
                        {
                            var hwnd = new System.Windows.Interop.WindowInteropHelper(reportWindow);
                            hwnd.Owner = ownerHandle.Handle;
                        }
                        // A result of false or null, as when the window is simply closed, leaves
                        // the grid as it was.
                        bool? DiaogResult = reportWindow.ShowDialog();

                        if (DiaogResult == true)
                        {
                            // After acceptance, the combos take the scope and list from the static
                            // fields before LoadLastGeneratedReport runs with no filter.
                            grupCombo.Text = ReportViewer.reportScopeName;
                            listsCombo.Text = ReportViewer.reportList;
                            await LoadLastGeneratedReport(CategoryName, tree_item_node.Name.ToString(), "");
                        }
                    }

                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "treeReports_SelectedItemChanged", evt.Message);
            }
        }
        /// <summary>
        /// Parameterless callback type; ProcssUpdater is a public field of this type that callers
        /// may assign.
        /// </summary>
        public delegate void UpdateCallback();

        public UpdateCallback ProcssUpdater;

        /// <summary>
        /// Opening the expander narrows the scope and list combos to 175 so both fit beside it;
        /// leaving it restores 300.
        /// </summary>
        private void expanderReports_MouseEnter(object sender, MouseEventArgs e)
        {
            expanderReports.IsExpanded = true;
            grupCombo.Width = 175;
            listsCombo.Width = 175;
        }

        private void expanderReports_MouseLeave(object sender, MouseEventArgs e)
        {
            expanderReports.IsExpanded = false;
            grupCombo.Width = 300;
            listsCombo.Width = 300;
        }

        /// <summary>
        /// Opens the filter dialog over the checked columns. When the dialog raises
        /// FilterQueryBool, the report is reloaded with its query, merged with the user-type choice
        /// when the permissions panel is shown.
        /// </summary>
        private async void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid's ItemsSource must be a DataView. The loop walks the columns of one
                // copy while removing from the other, because removing from the collection being
                // enumerated would throw.
                DataTable collection = (datagridReportsDataGrid.ItemsSource as DataView).ToTable();
                DataTable exportList = collection.Copy();
                bool filtered = default;
                foreach (DataColumn col in collection.Columns)
                {
                    if (!selectedColumns.Contains(col.ColumnName))
                    {
                        exportList.Columns.Remove(col.ColumnName);
                    }
                }

                FilterDialog rw = new FilterDialog(exportList, false);

                var ownerHandle = PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource;
                if (ownerHandle != null)
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(rw);
                    hwnd.Owner = ownerHandle.Handle;
                }

                rw.ShowDialog();

                // FilterQueryBool and FilterDialog.filterText are static and are read after the
                // modal dialog has closed.
                if (FilterQueryBool)
                {
                    var SiteUrlTextString = FilterDialog.filterText.Trim();
                    var tree_item_node = treeReports.SelectedItem as TreeViewItem;
                    if (tree_item_node.Parent != null)
                    {
                        var cat_content = ((tree_item_node.Parent as TreeViewItem).Header as StackPanel).Children[1] as TextBlock;

                        string SiteUrl = cat_content.Text;
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                        // With the permissions panel shown, a non-empty filter is combined with
                        // the user-type choice. An empty filter is replaced by the user-type
                        // clause alone, and index 0 adds no clause.
                        if (panelPermissionsSettings.Visibility == Visibility.Visible)
                        {
                            if (SiteUrlTextString != "")
                            {
                                filtered = true;
                                string PermsFilter = string.Empty;
                                switch (permissionsCombo.SelectedIndex)
                                {
                                    case 1:
                                        PermsFilter = "[User Type] = 'external')";
                                        break;
                                    case 2:
                                        PermsFilter = "[User Type] = 'internal')";
                                        break;
                                    default:
                                        PermsFilter = "";
                                        break;
                                };
                                // Worked example: with index 1, the filter "([Title] = 'A')" loses
                                // its trailing ')' and becomes "([Title] = 'A' AND [User Type] =
                                // 'external')", so the added clause closes the same parentheses.
                                // TrimEnd strips every trailing ')', not just one.
                                if(PermsFilter != "")
                                {
                                    SiteUrlTextString = SiteUrlTextString.TrimEnd(new char[] { ')' });
                                    SiteUrlTextString = string.Format("{0} AND {1}", SiteUrlTextString, PermsFilter);
                                }
                            }
                            else
                            {
                                filtered = false;
                                string ChangedQuery = string.Empty;
                                switch (permissionsCombo.SelectedIndex)
                                {
                                    case 1:
                                        ChangedQuery = "([User Type] = 'external')";
                                        break;
                                    case 2:
                                        ChangedQuery = "([User Type] = 'internal')";
                                        break;
                                    default:
                                        ChangedQuery = "";
                                        break;
                                };
                                SiteUrlTextString = ChangedQuery;
                            }
                        }
                        // SiteUrl here is the parent category caption, passed as the node
                        // argument; the combined query goes in as the filter text.
                        await LoadLastGeneratedReport(SiteUrl, tree_item_node.Name.ToString(), SiteUrlTextString);

                        // The loading image and label stay visible after a combined filter and are
                        // hidden when only the user-type clause, or nothing, was applied.
                        if (filtered == true)
                        {
                            imageLoadingPerms.Visibility = Visibility.Visible;
                            labelLoadingPerms.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            imageLoadingPerms.Visibility = Visibility.Collapsed;
                            labelLoadingPerms.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                // Clears the wait cursor set above, or leaves the default cursor when no query was
                // run.
                Mouse.OverrideCursor = null;
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnfilter_click", evt.Message);
            }
        }

        /// <summary>
        /// Static state shared by every viewer and read by the dialogs: connection settings, the
        /// cached context, the chosen scope and list, the selected users and options, and the
        /// filter flag.
        /// </summary>
        private static string _NewReportProperty = string.Empty;
        public static DateTime collectionTime = DateTime.Now;
        public static List<string> selectedUsers = new List<string>();
        public static List<string> selectedUserOptions = new List<string>();

        /// <summary>
        /// Authentication mode. The load methods treat 0 as user-name sign-in and 1 as federated,
        /// and the value is passed unchanged to every context call.
        /// </summary>
        public static int AuthenticationComboBox = 0;

        public static string UsernameTextBox = string.Empty;

        public static string SiteUrlTextBox = string.Empty;

        public static string PasswordTextBox = string.Empty;

        /// <summary>
        /// Cached context reused by export and list loading while its Url equals SiteUrlTextBox; a
        /// different URL causes a new context to be made.
        /// </summary>
        public static ClientContext srcContext = null;

        public static string TenantName = string.Empty;

        public static bool ManagerShow = false;

        public static ClientContext ConfigContext = null;

        /// <summary>
        /// Scope label and list title written back into the combos after the scope or user dialog
        /// closes.
        /// </summary>
        public static string reportScopeName = string.Empty;

        public static string reportList = string.Empty;

        public static bool FilterQueryBool = false;

        /// <summary>
        /// Runs when a status updater starts a named step. Both known steps recompute tenantEnum
        /// and replace srcContext with a new context; 'GetContextExecuteQuery' also executes it at
        /// once. Other names are ignored. Because this is async void, the starter resumes at the
        /// first await.
        /// </summary>
        private async void ProcessStatusUpdater_PrcoessStarted(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                switch (e.ProcessName)
                {
                    case "GetContextExecuteQuery":
                        // The tenant value is derived from the static site URL and user name
                        // before the context is requested.
                        this.tenantEnum = MailSuite.Support.Common.GetTenantEnumForReporter(SiteUrlTextBox, UsernameTextBox);
                        srcContext = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);
                        if (srcContext != null)
                        {
                            // ExecuteQuery sends whatever requests are queued on the new context;
                            // a null context skips it.
                            srcContext.ExecuteQuery();
                        }
                        break;
                    case "GetContext":
                        this.tenantEnum = MailSuite.Support.Common.GetTenantEnumForReporter(SiteUrlTextBox, UsernameTextBox);
                        srcContext = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);
                        break;
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "processstatusupdate_processstarted", evt.Message);
            }
        }

        private void UpdateConnectingStatus()
        {
            processStatusUpdater.OnProcessStatusUpdate("Connecting to SharePoint...");
        }

        /// <summary>
        /// Exports the checked columns of the current grid data through the ExportFile dialog,
        /// first making sure srcContext targets the site in SiteUrlTextBox.
        /// </summary>
        private async void btnexport_click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable collection = (datagridReportsDataGrid.ItemsSource as DataView).ToTable();
                DataTable exportList = collection.Copy();
                foreach (DataColumn col in collection.Columns)
                {
                    if (!selectedColumns.Contains(col.ColumnName))
                    {
                        exportList.Columns.Remove(col.ColumnName);
                    }
                }


                // A missing context, or one for another URL, starts the 'GetContext' step through
                // a new status updater, which invokes the process-start handler above.
                if ((srcContext == null) || (srcContext.Url != SiteUrlTextBox))
                {
                    this.processStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
                    this.processStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(this.ProcessStatusUpdater_PrcoessStarted);
                    this.processStatusUpdater.StartProcess(null, "GetContext", null);
                }

                // The "GetContext" step completes asynchronously, so the context is awaited here
                // when it is still missing or points at another site.
                if ((srcContext == null) || (srcContext.Url != SiteUrlTextBox))
                {
                    srcContext = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);
                }

                // The report title and scope text are trimmed before they reach the export dialog
                // as labels.
                ExportFile ef = new ExportFile(srcContext, exportList, SiteUrlTextBox, txtReportProperty.Text.Trim(), grupCombo.Text.Trim());

                var ownerHandle = PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource;
                if (ownerHandle != null)
                {
                    var hwnd = new System.Windows.Interop.WindowInteropHelper(ef);
                    hwnd.Owner = ownerHandle.Handle;
                }
                ef.ShowDialog();
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnexport_click", evt.Message);
            }
        }

        /// <summary>
        /// Uses the same column trimming as export, then opens the mail dialog with the table,
        /// report title, scope text and site URL.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable collection = (datagridReportsDataGrid.ItemsSource as DataView).ToTable();
                DataTable exportList = collection.Copy();
                foreach (DataColumn col in collection.Columns)
                {
                    if (!selectedColumns.Contains(col.ColumnName))
                    {
                        exportList.Columns.Remove(col.ColumnName);
                    }
                }

                SendMail mailWindow = new SendMail(exportList, txtReportProperty.Text.Trim(), grupCombo.Text, SiteUrlTextBox);

                var ownerHandle = PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource;
                var hwnd = new System.Windows.Interop.WindowInteropHelper(mailWindow);
                hwnd.Owner = ownerHandle.Handle;
                mailWindow.ShowDialog();
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnEmail_Click", evt.Message);
            }
        }

        /// <summary>
        /// Reloads the current report with LoadGeneratedReport after clearing the loading
        /// indicators. With the permissions panel shown, the user-type choice becomes the only
        /// filter, so a text filter from the filter dialog is not reapplied.
        /// </summary>
        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                labelLoadingPerms.Visibility = Visibility.Collapsed;
                imageLoadingPerms.Visibility = Visibility.Collapsed;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                var tree_item_node = treeReports.SelectedItem as TreeViewItem;
                if (tree_item_node.Parent != null)
                {
                    var cat_content = ((tree_item_node.Parent as TreeViewItem).Header as StackPanel).Children[1] as TextBlock;

                    string SiteUrl = cat_content.Text;
                    string SiteUrlTextString = string.Empty;

                    if (panelPermissionsSettings.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            switch (permissionsCombo.SelectedIndex)
                            {
                                case 1:
                                    SiteUrlTextString = "([User Type] = 'external')";
                                    break;
                                case 2:
                                    SiteUrlTextString = "([User Type] = 'internal')";
                                    break;
                                default:
                                    SiteUrlTextString = "";
                                    break;
                            };
                        }
                        catch (Exception evt)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnConfigurationSettings_Click", evt.Message);
                        }
                    }
                    await LoadGeneratedReport(SiteUrl, tree_item_node.Name.ToString(), SiteUrlTextString);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "btnConfigurationSettings_Click", evt.Message);
            }
        }

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Worked example: 'security1' and 'userbasicperm1' become 'security' and 'userbasicperm'.
        /// TrimEnd removes every trailing '1', so 'report11' becomes 'report'.
        /// </summary>
        private void treeReports_Loaded(object sender, RoutedEventArgs e)
        {
            SelectTreeViewItem(_CategoryName.TrimEnd(new char[] { '1' }), _ReportName.TrimEnd(new char[] { '1' }));
        }

        /// <summary>
        /// Fills the lists combo with the titles of the non-hidden lists in srcContext.Web,
        /// connecting first when needed. Any exception is logged and the combo keeps what it had
        /// been given so far.
        /// </summary>
        private async void LoadedContent()
        {
            try
            {
                string listText = listsCombo.Text;
                // The shown text is saved first because clearing the items empties the combo.
                listsCombo.Items.Clear();

                if ((srcContext == null) || (srcContext.Url != SiteUrlTextBox))
                {
                    this.processStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
                    this.processStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(this.ProcessStatusUpdater_PrcoessStarted);
                    this.processStatusUpdater.StartProcess(null, "GetContextExecuteQuery", null);
                }

                // The "GetContextExecuteQuery" step completes asynchronously, so the context is
                // awaited here when it is still missing or points at another site.
                if ((srcContext == null) || (srcContext.Url != SiteUrlTextBox))
                {
                    srcContext = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);
                    srcContext.ExecuteQuery();
                }

                // A list whose Hidden or Title read throws is logged and skipped, so one bad entry
                // does not stop the rest.
                foreach (Microsoft.SharePoint.Client.List list in srcContext.Web.Lists)
                {
                    try
                    {
                        if (!list.Hidden)
                        {
                            listsCombo.Items.Add(list.Title);
                        }
                    }
                    catch (Exception evt)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadlists", evt.Message);
                    }
                }

                // The settings panel is shown even when no list was added.
                emptyReportSettingsPanel.Visibility = Visibility.Visible;
                // Index 0 is the fallback selection; setting Text afterwards puts back the title
                // shown before the clear.
                listsCombo.SelectedIndex = 0;
                listsCombo.Text = listText;
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "LoadedContent", evt.Message);
            }
        }

        /// <summary>
        /// Maps the scope combo text to the scope enum. Unmatched or empty text falls back to the
        /// specific-list scope, so these labels must stay in step with the lists set in the tree
        /// handler.
        /// </summary>
        private MainWindow.ReportScope GetReportScope()
        {
            switch (grupCombo.Text)
            {
                case "Specific list only":
                    return MainWindow.ReportScope.Connectedlistonly;
                case "All lists in the specified site":
                    return MainWindow.ReportScope.Alllistsintheconnectedsite;
                case "All lists in the specified site and its subsites":
                    return MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite;
                case "Specified site only":
                    return MainWindow.ReportScope.Connectedsiteonly;
                case "Specified site and its sub-sites":
                    return MainWindow.ReportScope.Connectedsiteanditssubsite;
                default:
                    return MainWindow.ReportScope.Connectedlistonly;
            }
        }

        /// <summary>
        /// Fetches a fresh report. It gets a new client context, hands the settings to a modal
        /// TempTaskRunner with its flag set to true, and reads the result from the static
        /// TempTaskRunner.collectionTable. It then rebuilds the grid, the pickers and the labels.
        /// SelectNode is the category caption, treeitemText the report node's Name and filterText a
        /// row filter.
        /// </summary>
        private async Task LoadGeneratedReport(string SelectNode, string treeitemText, string filterText)
        {
            try
            {
                permissionsReportGrid.Visibility = Visibility.Visible;
                DataTable alResults = new DataTable();
                GetInventory GI = new GetInventory();
                GetConfiguration GC = new GetConfiguration();
                GetSecurity SC = new GetSecurity();

                MainWindow.ReportScope selectedTreeScope = GetReportScope();

                string PropertyText = string.Empty;
                string ReportListName = string.Empty;

                // PropertyText is the user name for mode 0, a fixed label for mode 1, and empty
                // for any other mode.
                if (AuthenticationComboBox == 0)
                {
                    PropertyText = UsernameTextBox;
                }
                else if (AuthenticationComboBox == 1)
                {
                    PropertyText = "Federated Authentication";
                }

                // A list title is passed only for the specific-list scope. The user permission
                // reports take it from the static reportList; other reports take it from the list
                // combo, and a null selection leaves it empty.
                if (grupCombo.Text == "Specific list only")
                {
                    if ((treeitemText == "usereffectiveperm") || (treeitemText == "userbasicperm"))
                    {
                        ReportListName = ReportViewer.reportList;
                    }
                    else if (listsCombo.SelectedItem != null)
                    {
                        ReportListName = listsCombo.SelectedItem.ToString();
                    }
                }
                bool check = true;

                try
                {
                    var HideOptions = treeReports.SelectedItem;
                }
                catch (Exception evt)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "loadgeneratedreport", evt.Message);
                }

                // Each load requests a new context from the static connection settings instead of
                // reusing srcContext.
                ClientContext cC = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);

                // The using block disposes the new context when loading ends.
                using (ClientContext clientContext = cC)
                {

                    if ((clientContext != null) && check == true)
                    {
                        reportTable = new DataTable();

                        TempTaskRunner project = new TempTaskRunner(clientContext, SelectNode, grupCombo.Text, treeitemText, ReportListName, PropertyText, filterText, ReportViewer.selectedUsers, ReportViewer.selectedUserOptions, true, TenantName, AuthenticationComboBox, UsernameTextBox, SiteUrlTextBox);
                        project.ShowDialog();
                        // The runner's table is read from a static field after the modal dialog
                        // closes, so it reflects the run just finished.
                        reportTable = TempTaskRunner.collectionTable;

                        // The grid and the column-settings combo are cleared before new columns
                        // are added, so columns of a previous report never remain.
                        datagridReportsDataGrid.Columns.Clear();
                        ConfigurationComboBox.Items.Clear();
                        ConfigurationComboBox.Items.Add("None");


                        // Only the three inventory reports get the total-size label; the match
                        // ignores case on the node name.
                        if (treeitemText.ToLower() == "siteinventory" || treeitemText.ToLower() == "listinventory" || treeitemText.ToLower() == "listiteminventory")
                        {
                            string PropertyName = treeitemText;
                            LoadTotalSize(PropertyName, reportTable);
                        }

                        // Columns named here stay in the table but get no grid column and no entry
                        // in either column combo; loadColumnsInCombo excludes the same names.
                        List<string> excludeItems = new List<string> { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "User Type", "Report Site", "Storage Quota", "Percent Used" };

                        foreach (DataColumn col in reportTable.Columns)
                        {
                            try
                            {
                                if (!excludeItems.Contains(col.ColumnName))
                                {
                                    ConfigurationComboBox.Items.Add(col.ColumnName);
                                    DataGridTextColumn dataColumn = new DataGridTextColumn();
                                    // Columns size to their cells within 100 to 300 pixels, and
                                    // the wrapping styles for display and editing let long values
                                    // grow in height instead of width.
                                    dataColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    dataColumn.MaxWidth = 300;
                                    dataColumn.MinWidth = 100;
                                    Style styleTextBlock = new Style(typeof(TextBlock));
                                    styleTextBlock.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    dataColumn.ElementStyle = styleTextBlock;

                                    Style styleTextBox = new Style(typeof(TextBox));
                                    styleTextBox.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    dataColumn.EditingElementStyle = styleTextBox;

                                    dataColumn.Binding = new System.Windows.Data.Binding(col.ColumnName);
                                    // Header rules: underscores become spaces, 'Size' becomes
                                    // 'Size (in MB)', and 'Url' becomes 'URL'; for example,
                                    // 'Site_Url' shows as 'Site URL'.
                                    dataColumn.Header = col.ColumnName.Replace('_', ' ');
                                    if (col.ColumnName == "Size")
                                    {
                                        dataColumn.Header = "Size (in MB)";
                                    }
                                    if (col.ColumnName.Contains("Url"))
                                    {
                                        dataColumn.Header = dataColumn.Header.ToString().Replace("Url", "URL");
                                    }
                                    datagridReportsDataGrid.Columns.Add(dataColumn);
                                }
                            }

                            catch (Exception evt)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "btnConfigurationSettings_Click", evt.Message);
                            }
                        }

                        // The combo always holds at least 'None', so index 0 is selected.
                        if (ConfigurationComboBox.Items.Count > 0)
                        {
                            ConfigurationComboBox.SelectedIndex = 0;
                        }
                        // Order matters: the grid gets its rows before LoadEmptyPanel reads the
                        // item count, and loadColumnsInCombo then resets selectedColumns to every
                        // shown column.
                        datagridReportsDataGrid.ItemsSource = reportTable.DefaultView;
                        LoadEmptyPanel();
                        loadColumnsInCombo(reportTable);
                        // The row count is the grid's item count, which follows the bound
                        // DataView.
                        datagridCountLabel.Text = string.Format("Number of rows: {0}", datagridReportsDataGrid.Items.Count);
                        // collectionTime is a static value that this method does not change.
                        lblGenTime.Text = string.Format("Data Collection Time: {0}", collectionTime.ToString());
                    }
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadGeneratedReport", evt.Message);
            }
            finally
            {
                reportTable.Dispose();
            }
        }

        /// <summary>
        /// Works like LoadGeneratedReport, but the runner first goes with its flag set to false
        /// and, only if that yields no rows, runs again with the flag true. The list title comes
        /// from the list combo's text whenever the scope is the specific-list one.
        /// </summary>
        private async Task LoadLastGeneratedReport(string SelectNode, string treeitemText, string filterText)
        {
            try
            {
                permissionsReportGrid.Visibility = Visibility.Visible;
                DataTable alResults = new DataTable();
                GetInventory GI = new GetInventory();
                GetConfiguration GC = new GetConfiguration();
                GetSecurity SC = new GetSecurity();

                MainWindow.ReportScope selectedTreeScope = GetReportScope();

                string PropertyText = string.Empty;
                string ReportListName = string.Empty;

                if (AuthenticationComboBox == 0)
                {
                    PropertyText = UsernameTextBox;
                }
                else if (AuthenticationComboBox == 1)
                {
                    PropertyText = "Federated Authentication";
                }

                if (grupCombo.Text == "Specific list only")
                {
                    ReportListName = listsCombo.Text;
                }

                ClientContext cC = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);

                using (ClientContext clientContext = cC)
                {
                    if ((clientContext != null))
                    {

                        reportTable = new DataTable();

                        TempTaskRunner project = new TempTaskRunner(clientContext, SelectNode, grupCombo.Text, treeitemText, ReportListName, PropertyText, filterText, ReportViewer.selectedUsers, ReportViewer.selectedUserOptions, false, TenantName, AuthenticationComboBox, UsernameTextBox, SiteUrlTextBox);
                        project.ShowDialog();
                        reportTable = TempTaskRunner.collectionTable;

                        // Worked example: a first run returning 0 rows triggers the second run,
                        // and the grid shows the second run's rows; a first run with 5 rows skips
                        // it.
                        if (reportTable.Rows.Count == 0)
                        {
                            reportTable = new DataTable();
                            TempTaskRunner project12 = new TempTaskRunner(clientContext, SelectNode, grupCombo.Text, treeitemText, ReportListName, PropertyText, filterText, ReportViewer.selectedUsers, ReportViewer.selectedUserOptions, true, TenantName, AuthenticationComboBox, UsernameTextBox, SiteUrlTextBox);
                            project12.ShowDialog();
                            reportTable = TempTaskRunner.collectionTable;
                        }

                        datagridReportsDataGrid.Columns.Clear();
                        ConfigurationComboBox.Items.Clear();
                        ConfigurationComboBox.Items.Add("None");


                        if (treeitemText.ToLower() == "siteinventory" || treeitemText.ToLower() == "listinventory" || treeitemText.ToLower() == "listiteminventory")
                        {
                            string PropertyName = treeitemText;

                            LoadTotalSize(PropertyName, reportTable);
                        }

                        List<string> excludeItems = new List<string> { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "User Type", "Report Site", "Storage Quota", "Percent Used" };

                        foreach (DataColumn col in reportTable.Columns)
                        {
                            try
                            {
                                if (!excludeItems.Contains(col.ColumnName))
                                {
                                    ConfigurationComboBox.Items.Add(col.ColumnName);
                                    DataGridTextColumn dataColumn = new DataGridTextColumn();
                                    dataColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    dataColumn.MaxWidth = 300;
                                    dataColumn.MinWidth = 100;
                                    Style styleTextBlock = new Style(typeof(TextBlock));
                                    styleTextBlock.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    dataColumn.ElementStyle = styleTextBlock;

                                    Style styleTextBox = new Style(typeof(TextBox));
                                    styleTextBox.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    dataColumn.EditingElementStyle = styleTextBox;

                                    dataColumn.Binding = new System.Windows.Data.Binding(col.ColumnName);
                                    dataColumn.Header = col.ColumnName.Replace('_', ' ');
                                    if (col.ColumnName == "Size")
                                    {
                                        dataColumn.Header = "Size (in MB)";
                                    }
                                    if (col.ColumnName.Contains("Url"))
                                    {
                                        dataColumn.Header = dataColumn.Header.ToString().Replace("Url", "URL");
                                    }
                                    datagridReportsDataGrid.Columns.Add(dataColumn);
                                }
                            }

                            catch (Exception evt)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "btnConfigurationSettings_Click", evt.Message);
                            }
                        }

                        if (ConfigurationComboBox.Items.Count > 0)
                        {
                            ConfigurationComboBox.SelectedIndex = 0;
                        }
                        datagridReportsDataGrid.ItemsSource = reportTable.DefaultView;
                        LoadEmptyPanel();
                        loadColumnsInCombo(reportTable);
                        datagridCountLabel.Text = string.Format("Number of rows: {0}", datagridReportsDataGrid.Items.Count);
                        lblGenTime.Text = string.Format("Data Collection Time: {0}", collectionTime.ToString());
                    }
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadLastGeneratedReport", evt.Message);
            }
            finally
            {
                reportTable.Dispose();
            }
        }

        /// <summary>
        /// Lists the site's users and groups that are not hidden in the UI and shows the
        /// SelectUsers dialog. On OK, it re-tags the selected node as 'site' or 'list' from the
        /// chosen options and resets the scope choices. It returns false only when the dialog is
        /// not accepted; an exception anywhere is swallowed and leaves the default true.
        /// </summary>
        private async Task<bool> CheckSites()
        {
            bool Result = true;
            try
            {
                List<MainWindow.UserCollectionClass> collectUsers = new List<MainWindow.UserCollectionClass>();
                List<MainWindow.GroupCollectionClass> collectGroups = new List<MainWindow.GroupCollectionClass>();

                List<string> ShowOnlyScopeList = new List<string> { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites" };
                List<string> ShowOnlyScopeListForSites = new List<string> { "Specified site only", "Specified site and its sub-sites" };
                List<string> ShowScopeList = new List<string> { "Specific list only", "All lists in the specified site", "All lists in the specified site and its subsites", "Specified site only", "Specified site and its sub-sites" };
                List<string> NoNodeScopeList = new List<string> { "Specified site only" };
                List<string> CurrentScopeList = new List<string> { "Specific list only", "All lists in the specified site" };

                var rootItem = treeReports.SelectedItem as TreeViewItem;
                var tagType = rootItem.Tag;

                string tagName = string.Empty;

                MainWindow.UserCollectionClass userEntry;
                MainWindow.GroupCollectionClass groupEntry;

                // The dialog is modal, so it is done with this new context before the using block
                // disposes it.
                ClientContext cC = await MailSuite.Support.Common.GetClientContext(AuthenticationComboBox, SiteUrlTextBox, UsernameTextBox, PasswordTextBox, 3);
                using (ClientContext clientContext = cC)
                {
                    // A user or group whose properties throw when read is logged and skipped.
                    foreach (Microsoft.SharePoint.Client.User user in clientContext.Web.SiteUsers)
                    {
                        try
                        {
                            if (!user.IsHiddenInUI)
                            {
                                // Only the title is kept, and every entry starts unselected.
                                userEntry = new MainWindow.UserCollectionClass();
                                userEntry.IsSelected = false;
                                userEntry.UserTitle = user.Title;

                                collectUsers.Add(userEntry);
                            }
                        }
                        catch (Exception evt)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadusers", evt.Message);
                        }
                    }

                    foreach (Microsoft.SharePoint.Client.Group group in clientContext.Web.SiteGroups)
                    {
                        try
                        {
                            if (!group.IsHiddenInUI)
                            {
                                groupEntry = new MainWindow.GroupCollectionClass();
                                groupEntry.IsSelected = false;
                                groupEntry.GroupTitle = group.Title;

                                collectGroups.Add(groupEntry);
                            }
                        }
                        catch (Exception evt)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadgroups", evt.Message);
                        }
                    }
                    // The wait cursor is cleared before the modal dialog so the user gets a normal
                    // pointer.
                    Mouse.OverrideCursor = null;
                    SelectUsers selectUserWindow = new SelectUsers(collectUsers, collectGroups, grupCombo.ItemsSource, clientContext, false);
                    // SelectUsers returns a Windows Forms DialogResult, so the result is compared
                    // with DialogResult.OK.
                    if (selectUserWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The 'sites' option decides the node's new Tag, which then chooses
                        // between the site scope list and the list scope list.
                        if (ReportViewer.selectedUserOptions.Contains("sites"))
                        {
                            rootItem.Tag = "site";
                        }
                        else
                        {
                            rootItem.Tag = "list";
                        }
                        if (rootItem.Tag != null)
                        {
                            tagName = rootItem.Tag.ToString();
                            switch (tagName)
                            {
                                case "list":
                                    grupCombo.ItemsSource = ShowOnlyScopeList;
                                    break;
                                case "site":
                                    grupCombo.ItemsSource = ShowOnlyScopeListForSites;
                                    break;
                                default:
                                    grupCombo.ItemsSource = ShowOnlyScopeList;
                                    break;
                            }
                        }

                        grupCombo.SelectedIndex = 0;
                        Result = true;
                    }
                    else
                    {
                        // Cancelling the dialog returns false, and the tree handler then neither
                        // locks the pickers nor loads a report.
                        Result = false;
                    }
                }
            }
            catch
            {
            }
            return Result;
        }

        #region Libraries

        /// <summary>
        /// Runs the license check. It configures a license object with product names, paths and
        /// module data, then either registers the product or evaluates it. It copies the named
        /// module's limits and the license details into static fields, then decides whether the
        /// full version is on. It returns false when the period has expired, the type is the
        /// expired type, or setup throws.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool ret = true;
            try
            {
                ZalvaVik.Vss_LicEvaluation licTest = new ZalvaVik.Vss_LicEvaluation();
                // License data is read from a folder under the common application data folder.
                string LssPath = string.Format("{0}\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Contoso", "Contoso Office 365 Management Suite", "6x");

                try
                {
                    if (licTest != null)
                    {
                        licTest.SetAppPath(LssPath);

                        licTest.ProductLongName = "Contoso Office 365 Management Suite";

                        licTest.ProductShortName = "Office 365 Suite";

                        licTest.ProductVersion = "6.3";

                        licTest.ModuleName = strModuleName;

                        // The error log file sits in a 'Log' subfolder of the folder getLogFOlder
                        // returns.
                        string Log = getLogFOlder();

                        licTest.ModuleVersion = strModuleVersion;

                        licTest.ProductLogFilePath = string.Format("{0}\\Log\\Contoso Office 365 Management Suite ErrorLog.txt", Log);
                        
                        licTest.SetCopyrightString("Copyright © 2015-2019 Contoso Ltd. All Rights Reserved.");

                        bool pbWorkFine = false;

                        licTest.SetProductTitle("Contoso Office 365 Management Suite", ref pbWorkFine);

                        // Registration stores a non-zero result as the evaluation type in both
                        // static stores; a zero result leaves them unchanged.
                        if (blnRegisterProduct)
                        {
                            short registerResult = (short)(int)licTest.RegisterProduct();
                            if (registerResult != 0)
                            {
                                SPOnlineReporter.SPProduct.gVssEvalType = (SPOnlineReporter.SPProduct.VSSEvalType)registerResult;
                                MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)registerResult;
                            }
                        }
                        else
                        {
                            // Without registration, both stores are evaluated with mode 1, each
                            // with its own version string.
                            short evaluationMode = 1;
                            SPOnlineReporter.SPProduct.gVssEvalType = licTest.Evaluation("Office 365 Suite", "6.1", evaluationMode);
                            MailSuite.Support.Valuestore.gVssEvalType = licTest.Evaluation("Office 365 Suite", "6.3", evaluationMode);
                        }
                        // Each module reads its own keys from LicenseLimit, and modules with other
                        // names set no limit. A missing key or a value that int.Parse rejects sets
                        // all limits of that module to 0. For the export module, a missing
                        // 'subfolders' key also zeroes the mailbox and public-folder limits that
                        // had already parsed.
                        try
                        {
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(licTest.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(licTest.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(licTest.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(licTest.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(licTest.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(licTest.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(licTest.LicenseLimit["subfolders"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(licTest.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(licTest.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(licTest.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(licTest.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(licTest.LicenseLimit["user accounts"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                    MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                                }
                            }
                        }
                        catch
                        {
                        }

                        // License type, display name, description, customer name and the expiry
                        // flag are copied from the license object; an expired period makes the
                        // result false.
                        SPOnlineReporter.SPProduct.gstrLicenseType = licTest.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType = licTest.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = licTest.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = licTest.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = licTest.CustomerName;
                        SPOnlineReporter.SPProduct.gblnEvalExpired = licTest.IsEvalPeriodExpired;
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                        {
                            ret = false;
                        }
                        // The switch fills day counts and flags by type. The expired, eval and
                        // full-feature types take the total period; eval and full-feature also
                        // take the current day unless expired. Eval builds the message text, and
                        // corporate and consulting set their own flags.
                        switch (SPOnlineReporter.SPProduct.gVssEvalType)
                        {
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSSEvalTypeExpired:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licTest.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                ret = false;
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeEval:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licTest.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = licTest.GetNthDay();
                                }
                                // For a total period of 30, the message reads 'This is a 30-day
                                // evaluation version of' followed by the product title, and the
                                // expiry message is the same text with a trailing space.
                                SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Contoso Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeFullFeature:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licTest.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = licTest.GetNthDay();
                                }
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeCorporate:
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeConsulting:
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                        }

                        licTest = null;

                        // The full-version flag is recomputed after the switch: on for the
                        // corporate, full, full-feature and consulting types, and off for every
                        // other type.
                        if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeCorporate || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeFull || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeFullFeature || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VssEvalTypeConsulting)
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure while setting up or querying the license object shows a warning
                    // box and makes the result false.
                    MessageBox.Show("System has not been configured properly.", "Contoso Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    if (licTest != null)
                        licTest = null;
                    ret = false;
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", evt.Message);
            }
            return ret;
        }

        /// <summary>
        /// Finds the log folder: the 'Location' of an 'AppdataFolder' element in settings.xml under
        /// the config folder, or a folder under the common documents folder when that file is
        /// absent. The config folder and the chosen folder are created when missing. With several
        /// AppdataFolder elements the last readable one wins; with none, creating the empty path
        /// throws, and the method logs and returns an empty string.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;

            try
            {
                // The config folder under common application data is created on the first call.
                var profile_folder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Contoso", "Contoso Office 365 Management Suite", "6x", "Config");

                if (!System.IO.Directory.Exists(profile_folder))
                {
                    System.IO.Directory.CreateDirectory(profile_folder);
                }

                string config_file = string.Format("{0}\\settings.xml", profile_folder);

                if (!System.IO.File.Exists(config_file))
                {
                    logFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Contoso Office 365 Management Suite");
                }
                else
                {
                    System.Xml.Linq.XDocument source = System.Xml.Linq.XDocument.Load(config_file);
                    var configContents = source.Descendants("AppdataFolder");

                    foreach (var sectionData in configContents)
                    {
                        try
                        {
                            logFolder = sectionData.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }

                }

                if (!System.IO.Directory.Exists(logFolder))
                {
                    System.IO.Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", evt.Message);
            }

            return logFolder;
        }


        /// <summary>
        /// Clears every generated selection, then selects the first child, under a fixed top-level
        /// node, whose Name equals reportName: index 0 for 'configuration', 1 for 'security' and 3
        /// for 'inventory'. Any other category, or no match, leaves nothing selected. Setting
        /// IsSelected raises the tree's selection-changed event.
        /// </summary>
        public void SelectTreeViewItem(string category, string reportName)
        {
            ClearTreeViewSelection(treeReports);
            switch (category.ToLower())
            {
                case "configuration":
                    // The category match ignores case, but the report name must equal Name
                    // exactly, which is why the Loaded handler trims the trailing '1' first.
                    var appNode = (treeReports.Items[0] as TreeViewItem).Items.Cast<TreeViewItem>().Where(item => (item.Name == reportName));
                    if (appNode.ToList().Count > 0)
                    {
                        appNode.ToList()[0].IsSelected = true;
                    }
                    break;
                case "security":
                    var soluNode = (treeReports.Items[1] as TreeViewItem).Items.Cast<TreeViewItem>().Where(item => (item.Name == reportName));

                    if (soluNode.ToList().Count > 0)
                    {
                        soluNode.ToList()[0].IsSelected = true;
                    }
                    break;
                case "inventory":
                    var inveNode = (treeReports.Items[3] as TreeViewItem).Items.Cast<TreeViewItem>().Where(item => (item.Name == reportName));

                    if (inveNode.ToList().Count > 0)
                    {
                        inveNode.ToList()[0].IsSelected = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A null tree is ignored.
        /// </summary>
        public static void ClearTreeViewSelection(TreeView tv)
        {
            if (tv != null)
            {
                ClearTreeViewItemsControlSelection(tv.Items, tv.ItemContainerGenerator);
            }
        }

        /// <summary>
        /// Walks the containers depth first, clearing children before their parent.
        /// ContainerFromIndex returns null for items without a generated container, and those are
        /// skipped along with their children.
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
        #endregion


        // Permissions

        private void permissionScopeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The list picker is enabled only for the specific-list scope; a null or empty
            // selection leaves its state unchanged.
            if (grupCombo.SelectedItem != null && grupCombo.SelectedItem.ToString() != "")
            {
                if (grupCombo.SelectedItem.ToString() == "Specific list only")
                {
                    listsCombo.IsEnabled = true;
                    return;
                }
                listsCombo.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reloads the current report through LoadLastGeneratedReport whenever the user-type choice
        /// changes. The clause for that choice is the only filter: index 1 is external, 2 is
        /// internal, and anything else means no filter.
        /// </summary>
        private async void PermissionsCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string ab = "PermissionsCombo_SelectionChanged";
            try
            {
                // The drop-down is closed first so it does not stay open during the reload.
                permissionsCombo.IsDropDownOpen = false;
                DataTable collection = (datagridReportsDataGrid.ItemsSource as DataView).ToTable();
                DataTable exportList = collection.Copy();
                foreach (DataColumn col in collection.Columns)
                {
                    if (!selectedColumns.Contains(col.ColumnName))
                    {
                        exportList.Columns.Remove(col.ColumnName);
                    }
                }
                string SiteUrlTextString = string.Empty;
                try
                {
                    switch (permissionsCombo.SelectedIndex)
                    {
                        case 1:
                            SiteUrlTextString = "([User Type] = 'external')";
                            break;
                        case 2:
                            SiteUrlTextString = "([User Type] = 'internal')";
                            break;
                        default:
                            SiteUrlTextString = "";
                            break;
                    };
                }
                catch (Exception evt)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("PermissionsCombo_SelectionChanged", ab, evt.Message);
                }
                var tree_item_node = treeReports.SelectedItem as TreeViewItem;
                if (tree_item_node.Parent != null)
                {
                    var cat_content = ((tree_item_node.Parent as TreeViewItem).Header as StackPanel).Children[1] as TextBlock;

                    string SiteUrl = cat_content.Text;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // SiteUrl is the parent category caption, as in the other reload paths.
                    await LoadLastGeneratedReport(SiteUrl, tree_item_node.Name.ToString(), SiteUrlTextString);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("PermissionsCombo_SelectionChanged", ab, evt.Message);
            }
        }

        /// <summary>
        /// Any selection in the column-settings combo puts the prompt text back, so the combo never
        /// shows the chosen name.
        /// </summary>
        private void ConfigurationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ConfigurationComboBox.Text = "<-- Select columns -->";
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "grupCombo_SelectionChanged", evt.Message);
            }
        }

        /// <summary>
        /// Applies the column picker. selectedColumns is rebuilt from the checked boxes, and the
        /// grid gets one column per name in that order, still bound to the same DataView. Headers
        /// here only replace underscores with spaces.
        /// </summary>
        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                datagridReportsDataGrid.Columns.Clear();

                SelectedColumns();
                DataTable table = (datagridReportsDataGrid.ItemsSource as DataView).Table.Copy();

                // Names in this list get no grid column even when checked.
                List<string> excludeItems = new List<string> { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Report Site", "Storage Quota", "Percent Used", "Storage Quota", "Percent Used" };

                foreach (string col in selectedColumns)
                {
                    try
                    {
                        DataGridTextColumn dataColumn = new DataGridTextColumn();
                        dataColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dataColumn.MaxWidth = 300;
                        dataColumn.MinWidth = 100;
                        Style styleTextBlock = new Style(typeof(TextBlock));
                        styleTextBlock.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dataColumn.ElementStyle = styleTextBlock;

                        Style styleTextBox = new Style(typeof(TextBox));
                        styleTextBox.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dataColumn.EditingElementStyle = styleTextBox;

                        if (!excludeItems.Contains(col))
                        {
                            dataColumn.Binding = new System.Windows.Data.Binding(col);
                            dataColumn.Header = col.Replace('_', ' ');
                            datagridReportsDataGrid.Columns.Add(dataColumn);
                        }
                    }
                    catch (Exception evt)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnRefreshColumns_Click", evt.Message);
                    }
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "btnRefreshColumns_Click", evt.Message);
            }
        }

        /// <summary>
        /// Rebuilds selectedColumns from the checkboxes inside the column picker's items, in picker
        /// order and without duplicates. An item whose content is not a CheckBox throws, is logged
        /// and is skipped.
        /// </summary>
        private void SelectedColumns()
        {
            try
            {
                selectedColumns.Clear();
                foreach (ComboBoxItem item in columnsComboBox.Items)
                {
                    try
                    {
                        CheckBox chkBox = (item.Content as CheckBox);
                        if ((chkBox.IsChecked == true) && (selectedColumns.Where(s => s == chkBox.Content.ToString()).ToList().Count == 0))
                        {
                            selectedColumns.Add(chkBox.Content.ToString());
                        }
                    }
                    catch (Exception evt)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "GetSelectedItems", evt.Message);
                    }
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "GetSelectedItems", evt.Message);
            }
        }

        /// <summary>
        /// Shows the report panel in one of two states: with zero grid rows, only the no-reports
        /// message; otherwise the other message label and the permissions grid.
        /// </summary>
        private void LoadEmptyPanel()
        {
            try
            {
                emptyReportSettingsPanel.Visibility = Visibility.Visible;
                emptyTreeSelectionMessageLabel.Visibility = Visibility.Collapsed;
                noReportsMessageLabel.Visibility = Visibility.Collapsed;
                permissionsReportGrid.Visibility = Visibility.Collapsed;
                if (datagridReportsDataGrid.Items.Count == 0)
                {
                    noReportsMessageLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    emptyTreeSelectionMessageLabel.Visibility = Visibility.Visible;
                    permissionsReportGrid.Visibility = Visibility.Visible;
                }
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "LoadEmptyPanel", evt.Message);
            }
        }

        /// <summary>
        /// Shows a total-size label whose caption depends on the report: list inventory, site
        /// inventory, or any other name for list items. A Size column that is missing or not stored
        /// as double throws and is logged, and the visible label keeps its previous text.
        /// </summary>
        private void LoadTotalSize(string PropertyName, DataTable dtt)
        {
            try
            {
                labelTotalSize.Visibility = Visibility.Visible;
                string NewLabelString = string.Empty;
                switch (PropertyName.ToLower())
                {
                    case "listinventory":
                        NewLabelString = "Total size of all lists";
                        break;
                    case "siteinventory":
                        NewLabelString = "Total size of sites";
                        break;
                    default:
                        NewLabelString = "Total size of all list items";
                        break;
                }
                // Grouping by Size and summing each group still adds every row once: sizes 2, 2
                // and 5 give groups of 4 and 5 and a total of 9.
                var query = from row in dtt.AsEnumerable()
                            group row by row.Field<double>("Size") into grp
                            select new
                            {
                                Size = grp.Key,
                                Value = grp.Sum(x => x.Field<double>("Size"))
                            };

                double result = 0;
                foreach (var x in query)
                {
                    result += double.Parse(x.Value.ToString());
                }
                // The total uses the default double format, giving for example '... = 9 MB'.
                labelTotalSize.Text = string.Format("{0} = {1} MB", NewLabelString, result);
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadtotalsize", evt.Message);
            }
        }

        /// <summary>
        /// Refills the column picker with one checked box for each column not in the excluded
        /// names, and resets selectedColumns to those names. After every report load, all shown
        /// columns therefore count as selected.
        /// </summary>
        private void loadColumnsInCombo(DataTable tt)
        {
            try
            {
                selectedColumns.Clear();

                columnsComboBox.Items.Clear();

                List<string> excludeItems = new List<string> { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "User Type", "Report Site", "Storage Quota", "Percent Used" };

                foreach (DataColumn col in tt.Columns)
                {
                    if (!excludeItems.Contains(col.ColumnName))
                    {
                        try
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            CheckBox chkUserSelect = new CheckBox();
                            chkUserSelect.Content = col.ColumnName;
                            chkUserSelect.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                            chkUserSelect.Background = Brushes.Transparent;
                            chkUserSelect.IsChecked = true;
                            comboBoxItem.Content = chkUserSelect;
                            columnsComboBox.Items.Add(comboBoxItem);
                            // The duplicate check keeps each name once in selectedColumns.
                            if (selectedColumns.Where(s => s == chkUserSelect.Content.ToString()).ToList().Count == 0)
                            {
                                selectedColumns.Add(chkUserSelect.Content.ToString());
                            }
                        }
                        catch (Exception evt)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadcolumnsincombo", evt.Message);
                        }
                    }
                }

                // The prompt text is set after filling so the closed picker shows a prompt rather
                // than a column name.
                columnsComboBox.Text = "<-- Select columns -->";
                columnsComboBox.IsDropDownOpen = false;
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "loadcolumnsincombo", evt.Message);
            }
        }

        /// <summary>
        /// Restores the prompt text each time the drop-down closes.
        /// </summary>
        private void columnsComboBox_DropDownClosed(object sender, EventArgs e)
        {
            columnsComboBox.Text = "<-- Select columns -->";
        }

        /// <summary>
        /// Restores the prompt text after a selection so the picker never shows a single column
        /// name.
        /// </summary>
        private void columnsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                columnsComboBox.Text = "<-- Select columns -->";
            }
            catch (Exception evt)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("reportviewer", "grupCombo_SelectionChanged", evt.Message);
            }
        }
    }
}
