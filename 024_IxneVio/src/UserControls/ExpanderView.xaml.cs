/*
 * A WPF user control that shows one report, chosen by its ReportName, from a per-server database.
 * The constructor only stores the report, category and server strings. collectReport builds the
 * database name from the server FQDN, has CheckDatabase create the database if needed and fill it
 * through CollectData, and then calls DisplayReport. DisplayReport picks one of three panels and
 * fills it through FilldataGrid (a DataGrid with generated columns) or FillExpanderGrid (a grouped
 * ListView). Refresh, email and export all reuse the stored DBName, so collectReport must run
 * before any of them.
 */
using MailSuite.Support;
using O365Planning.Collection;
using O365Planning.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using static Pelvera.Office.Application.Logging.ErrorLog;
namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ExpanderView.xaml
    /// </summary>
    public partial class ExpanderView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the default collection view of whichever ListView FillExpanderGrid bound last;
        /// each fill replaces it and resets its grouping.
        /// </summary>
        private System.Windows.Data.CollectionView ReportView;
        public string SelectedServerFQDN { get; set; }
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        /// <summary>
        /// Used only by the Outlook_Usage branch of DisplayReport, which clears it before adding
        /// names, so repeated refreshes do not add duplicates.
        /// </summary>
        private List<string> Listofreports = new List<string>();
        /// <summary>
        /// Module label passed to the error log by CheckDatabase and DisplayReport; the other
        /// methods pass literal labels instead.
        /// </summary>
        public string Module_Name = "Expander_View";
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        /// <summary>
        /// Set only in collectReport, so it stays null until that method has run; btnRefresh_Click,
        /// the email button and the export button all read it.
        /// </summary>
        public string DBName { get; set; }
        /// <summary>
        /// Only stores the arguments; nothing is queried or displayed until the caller invokes
        /// collectReport.
        /// </summary>
        public ExpanderView(string ReportNames, string ReportTexts, string CategoryNames, string CategoryTexts, String SelectedserverValue)
        {
            InitializeComponent();
            this.ReportName = ReportNames;
            this.ReportText = ReportTexts;
            this.CategoryName = CategoryNames;
            this.CategoryText = CategoryTexts;
            this.SelectedServerFQDN = SelectedserverValue;
        }

        /// <summary>
        /// Shows the dormant-mailbox panel only for the Inactive_or_Dormant_Mailboxes report;
        /// Hidden keeps its layout space. When ReportName is null the panel keeps whatever
        /// visibility the XAML gives it.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            if (this.ReportName != null)
            {
                if (this.ReportName.Equals("Inactive_or_Dormant_Mailboxes"))
                {
                    Dormant_Mailboxes.Visibility = Visibility.Visible;
                }
                else
                {
                    Dormant_Mailboxes.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Hides all three report panels first, so after DisplayReport only the panel that matches
        /// the report is visible.
        /// </summary>
        public void collectReport()
        {

            OutlookExpanderItems.Visibility = Visibility.Hidden;
            GrdDataGridviewItem.Visibility = Visibility.Hidden;
            GrdListViewItem.Visibility = Visibility.Hidden;
            DataTable dtServer = new DataTable();
            dtServer = O365Planning.Common.Common.GetServerSettingsFromXML("Exchange Server Settings", SelectedServerFQDN);
            for (int i = 0; dtServer.Rows.Count > i; i++)
            {
                string directoryServer = dtServer.Rows[i]["Directory Server"].ToString();
                string diectoryUsername = dtServer.Rows[i]["Directory Username"].ToString();
            }
            // The database name is the FQDN with every dot removed, e.g. "ex01.corp.example"
            // becomes "ex01corpexample". A null SelectedServerFQDN throws here, and nothing in
            // this method catches it.
            string DBServer = SelectedServerFQDN.Replace(".", "");

            this.DBName = DBServer;
            // Collection has to finish before DisplayReport runs, because DisplayReport reads the
            // tables that collection writes.
            CheckDatabase(DBName);
            DisplayReport();
        }
        /// <summary>
        /// Uses CheckDBExists to decide whether CreateDB must run, then calls CollectData in both
        /// branches. Any exception, including one raised during collection, is only logged by
        /// message. The caller then still runs DisplayReport, which shows whatever tables already
        /// exist or the empty panel.
        /// </summary>
        public void CheckDatabase(string DBName)
        {
            try
            {
                DataBaseTables dataTable = new DataBaseTables();

                bool isDBExists = dataTable.CheckDBExists(DBName);
                if (isDBExists == true)
                {
                    CollectData();
                }
                else
                {
                    dataTable.CreateDB(DBName);
                    CollectData();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "CheckDatabase", ex.Message);

            }
        }
        /// <summary>
        /// Turns export and email back on at every call, because an earlier empty result in
        /// FilldataGrid may have disabled them. A ReportName that matches no case leaves all panels
        /// hidden.
        /// </summary>
        public void DisplayReport()
        {
            try
            {
                btnExport.IsEnabled = true;
                btnEmail.IsEnabled = true;

                DataTable table = new DataTable();


                switch (ReportName)
                {
                    // Outlook_Usage fills three dedicated grids and a ListView instead of the
                    // shared panels. Export and email stay disabled for it.
                    case "Outlook_Usage":
                        btnExport.IsEnabled = false;
                        btnEmail.IsEnabled = false;

                        this.OutlookExpanderItems.Visibility = System.Windows.Visibility.Visible;
                        // ItemsSource is set to null before Items.Clear because WPF throws
                        // InvalidOperationException when Items is modified while an ItemsSource is
                        // bound.
                        GrdShared_Mailboxes_Settings.ItemsSource = null;
                        GrdPublic_Folders_Usage.ItemsSource = null;
                        GrdPublic_Folders_Settings.ItemsSource = null;
                        GrdShared_Mailboxes_Settings.Items.Clear();
                        GrdPublic_Folders_Usage.Items.Clear();
                        GrdPublic_Folders_Settings.Items.Clear();
                        GrdShared_Mailboxes_Settings.Columns.Clear();
                        GrdPublic_Folders_Usage.Columns.Clear();
                        GrdPublic_Folders_Settings.Columns.Clear();

                        // The loop below tests for four of these six names. The two Calender_Info
                        // entries match none of its tests, so nothing is loaded for them.
                        Listofreports.Clear();
                        Listofreports.Add("Shared_Mailbox_Settings");
                        Listofreports.Add("Shared_Mailbox_Usage");
                        Listofreports.Add("Calender_Info_Settings");
                        Listofreports.Add("Calender_Info_Usage");
                        Listofreports.Add("Public_Folder_Settings");
                        Listofreports.Add("Public_Folder_Usage");

                        table = new DataTable();


                        {
                            foreach (string Reports in Listofreports)
                            {
                                // Each sub-report gets a fresh DataTable, so every grid binds its
                                // own DefaultView and does not share rows with another grid.
                                table = new DataTable();
                                if (Reports == "Shared_Mailbox_Settings")
                                {
                                    FilldataGrid(Reports, table);
                                }
                                if (Reports == "Shared_Mailbox_Usage")
                                {
                                    // Shared_Mailbox_Usage goes through the ListView path. With
                                    // ReportName still Outlook_Usage, its columns go on ObjGrd and
                                    // lstUserImpactReport is grouped by Name.
                                    FillExpanderGrid(Reports, table);
                                }
                                if (Reports == "Public_Folder_Settings")
                                {
                                    FilldataGrid(Reports, table);
                                }
                                if (Reports == "Public_Folder_Usage")
                                {
                                    FilldataGrid(Reports, table);
                                }
                            }
                        }
                        break;
                    // Every report in this group is shown in the generic DataGrid panel through
                    // FilldataGrid, using the report name as the table name.
                    case "Mailbox_Size_Reports":
                    case "Inactive_or_Dormant_Mailboxes":
                    case "Distribution_Group_Summary":
                    case "Total_Number_of_Mailboxes":
                    case "Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report":
                    case "Exchange_Security_Certificate_list":
                    case "Current_Exchange_configuration":
                    case "Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info":
                    case "Auto_discover_reports":
                    case "List_of_Mobile_Devices":
                    case "MX_reports":
                    case "MailFlowRules":
                    case "RetentionPolicies":
                    case "RetentionTags":
                    case "JournalRule":
                    case "MalwareFilters":
                    case "Spam":

                        GrdDataGridviewItem.Visibility = System.Windows.Visibility.Visible;


                        table = new DataTable();
                        FilldataGrid(ReportName, table);

                        break;

                    //Fill in ListView
                    case "Mailbox_Attachment_Size_Reports":
                    case "DNS_Settings_Report":
                    case "Desktop_Inventory":
                    case "Permission_Summary":
                    case "Lst_Client_Summary":

                    case "PublicFolder_Permissions":

                        GrdListViewItem.Visibility = System.Windows.Visibility.Visible;

                        table = new DataTable();
                        FillExpanderGrid(ReportName, table);
                        break;
                }
            }

            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "DisplayReport", ex.Message);

            }
        }
        /// <summary>
        /// Reads the whole table called TableName and generates one wrapping text column per data
        /// column. With ReportName Outlook_Usage, the column goes to the grid chosen by TableName;
        /// for any other report it goes to DatagridCollection. Any exception is logged, and the
        /// grid is left partly built.
        /// </summary>
        public void FilldataGrid(string TableName, DataTable ResultedTable)
        {
            try
            {
                // DatagridCollection is cleared at every call, even in Outlook_Usage mode where
                // its columns are not refilled.
                this.DatagridCollection.Columns.Clear();
                DataBaseTables dataTable = new DataBaseTables();
                string query = "Select * from [" + TableName + "]";
                // The table is passed by ref, and the check below guards against it being null or
                // empty after the call.
                dataTable.GetResultedTable(DBName, query, ref ResultedTable);
                if (ResultedTable != null && ResultedTable.Rows.Count > 0)
                {
                    EmptyGrid.Visibility = Visibility.Hidden;
                    foreach (DataColumn column in ResultedTable.Columns)
                    {
                        DataGridTextColumn dataColumn = new DataGridTextColumn();

                        // Tables with one or two columns size those columns automatically. With
                        // three or more, each column fits its cells but stays between 200 and 900
                        // pixels, so wide text wraps instead of stretching the grid.
                        if (ResultedTable.Columns.Count == 1)
                            dataColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                        else if (ResultedTable.Columns.Count == 2)
                            dataColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
                        else
                        {
                            dataColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                            dataColumn.MaxWidth = 900;
                            dataColumn.MinWidth = 200;
                        }

                        // Wrapping is set on both the display TextBlock and the editing TextBox,
                        // so a cell keeps its wrapped look when it enters edit mode.
                        Style dataGridStyle = new Style(typeof(TextBlock));
                        dataGridStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        dataColumn.ElementStyle = dataGridStyle;

                        Style dataGridEditingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                        dataGridEditingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dataColumn.EditingElementStyle = dataGridEditingStyle;

                        string outputColumnName = column.ColumnName;
                        dataColumn.Binding = new Binding(outputColumnName);
                        // Only the header swaps underscores for spaces, e.g. "Mailbox_Size" shows
                        // as "Mailbox Size". The binding keeps the raw column name, because that
                        // is the DataRowView property it must match.
                        dataColumn.Header = outputColumnName.Replace('_', ' ');

                        // In Outlook_Usage mode a table name other than the three listed gets no
                        // grid, so its generated columns are dropped.
                        if (ReportName == "Outlook_Usage")
                        {
                            if (TableName == "Shared_Mailbox_Settings")
                            {
                                GrdShared_Mailboxes_Settings.Columns.Add(dataColumn);
                            }
                            else if (TableName == "Public_Folder_Usage")
                            {
                                GrdPublic_Folders_Usage.Columns.Add(dataColumn);
                            }
                            else if (TableName == "Public_Folder_Settings")
                            {
                                GrdPublic_Folders_Settings.Columns.Add(dataColumn);
                            }
                        }
                        else
                            this.DatagridCollection.Columns.Add(dataColumn);

                    }


                    if (ReportName == "Outlook_Usage")
                    {
                        if (TableName == "Shared_Mailbox_Settings")
                        {
                            GrdShared_Mailboxes_Settings.ItemsSource = ResultedTable.DefaultView;
                            GrdShared_Mailboxes_Settings.Visibility = Visibility.Visible;
                        }
                        else if (TableName == "Public_Folder_Usage")
                        {
                            GrdPublic_Folders_Usage.ItemsSource = ResultedTable.DefaultView;
                            GrdPublic_Folders_Usage.Visibility = Visibility.Visible;
                        }
                        else if (TableName == "Public_Folder_Settings")
                        {
                            GrdPublic_Folders_Settings.ItemsSource = ResultedTable.DefaultView;
                            GrdPublic_Folders_Settings.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {

                        // When a table has exactly two columns, the first column's cells get the
                        // BoldHeaderStyle resource. The as-cast leaves the style null if that
                        // resource is not found.
                        if (ResultedTable.Columns.Count == 2)
                        {
                            this.DatagridCollection.ItemsSource = ResultedTable.DefaultView;
                            this.DatagridCollection.Columns[0].CellStyle = this.Resources["BoldHeaderStyle"] as Style;
                            this.DatagridCollection.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.DatagridCollection.ItemsSource = ResultedTable.DefaultView;
                            this.DatagridCollection.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // For Outlook_Usage, an empty sub-report only hides EmptyGrid, so one empty
                    // table does not cover the other grids. Any other report disables export and
                    // email, hides both panels and shows EmptyGrid.
                    if (ReportName == "Outlook_Usage")
                        this.EmptyGrid.Visibility = Visibility.Hidden;
                    else
                    {
                        btnExport.IsEnabled = false;
                        btnEmail.IsEnabled = false;

                        this.GrdDataGridviewItem.Visibility = Visibility.Hidden;
                        this.GrdListViewItem.Visibility = Visibility.Hidden;
                        this.EmptyGrid.Visibility = Visibility.Visible;
                    }

                }
            }

            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillExpanderGrid", ex.Message);

            }
        }
        /// <summary>
        /// Builds GridView columns from the table and binds a ListView to it. The report name
        /// decides the target view, the header style and the grouping keys. Every column's header
        /// and binding both use the column Caption.
        /// </summary>
        public void FillExpanderGrid(string TableName, DataTable ResultedTable)
        {
            try
            {
                // Both column sets are cleared before the load, so a refresh never keeps columns
                // from an earlier table.
                ObjGrd.Columns.Clear();
                ObjGrdValue.Columns.Clear();



                DataBaseTables dataTable = new DataBaseTables();

                string query = "Select * from [" + TableName + "]";
                dataTable.GetResultedTable(DBName, query, ref ResultedTable);

                if (ResultedTable != null)
                {
                    if (ResultedTable.Rows.Count > 0)
                    {
                        EmptyGrid.Visibility = Visibility.Hidden;
                        foreach (DataColumn column in ResultedTable.Columns)
                        {
                            try
                            {
                                GridViewColumn TBoxColumn = new GridViewColumn();
                                TBoxColumn.Header = column.Caption;
                                // NaN width makes the GridViewColumn size to its content; the
                                // report-specific rules below may override it.
                                TBoxColumn.Width = Double.NaN;
                                if (ReportName == "Lst_Client_Summary")
                                {
                                    // Lst_Client_Summary hides its two grouping columns with zero
                                    // width, because those values are the grouping keys set below.
                                    // Its remaining columns get 250 pixels.
                                    if (column.Caption == "ParentExpanderName")
                                    {
                                        TBoxColumn.Width = 0;
                                    }
                                    else if (column.Caption == "ChildExpanderName")
                                    {
                                        TBoxColumn.Width = 0;
                                    }
                                    else
                                    {
                                        TBoxColumn.Width = 250;
                                    }
                                }
                                else if (ReportName == "DNS_Settings_Report")
                                {
                                    TBoxColumn.Width = 260;
                                }

                                // A column captioned Name is hidden in every report, since most
                                // branches below group rows by Name.
                                if(column.Caption =="Name")
                                {
                                    TBoxColumn.Width = 0;
                                }
                                // If building one column throws, that column is logged and
                                // skipped, and the remaining columns are still added.
                                TBoxColumn.DisplayMemberBinding = new Binding(column.Caption);

                                if (ReportName == "Outlook_Usage")
                                {
                                    ObjGrd.Columns.Add(TBoxColumn);
                                }

                                else
                                    ObjGrdValue.Columns.Add(TBoxColumn);
                            }
                            catch (Exception ex)
                            {

                                ActiveErrorLogWriter.WriteToLog("FrmDisplay", "FillExpanderGrid", ex.Message);
                            }
                        }
                    }
                    else
                    {
                        GrdDataGridviewItem.Visibility = Visibility.Hidden;
                        GrdListViewItem.Visibility = Visibility.Hidden;
                        EmptyGrid.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    GrdDataGridviewItem.Visibility = Visibility.Hidden;
                    GrdListViewItem.Visibility = Visibility.Hidden;
                    EmptyGrid.Visibility = Visibility.Visible;
                }
                // Every branch binds a ListView to the table's DefaultView, takes the default
                // collection view of that source and rebuilds its grouping. The branches differ in
                // the target ListView, the header style and the grouping property.
                if (ReportName == "Outlook_Usage")
                {
                    ObjGrd.ColumnHeaderContainerStyle = (Style)FindResource("ListViewHeaderStyle");

                    try
                    {
                        lstUserImpactReport.ItemsSource = ResultedTable.DefaultView;
                    }
                    catch
                    { }

                    // WPF wraps a DataView in a BindingListCollectionView, which derives from
                    // CollectionView, so this as-cast yields a view whose grouping can be set.
                    ReportView = CollectionViewSource.GetDefaultView(lstUserImpactReport.ItemsSource) as CollectionView;
                    // Existing group descriptions are cleared first, so the view has exactly the
                    // levels added here.
                    ReportView.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Name");
                    ReportView.GroupDescriptions.Add(groupDescription);
                }
                else if (ReportName == "DNS_Settings_Report" || ReportName == "Desktop_Inventory" || ReportName == "Permission_Summary")
                {
                    ObjGrdValue.ColumnHeaderContainerStyle = (Style)FindResource("ListViewHeaderStyle");

                    try
                    {
                        LstviewItemReport.ItemsSource = ResultedTable.DefaultView;
                    }
                    catch
                    { }

                    ReportView = CollectionViewSource.GetDefaultView(LstviewItemReport.ItemsSource) as CollectionView;
                    ReportView.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Name");
                    ReportView.GroupDescriptions.Add(groupDescription);
                }
                else if (ReportName == "Lst_Client_Summary")
                {
                    ObjGrdValue.ColumnHeaderContainerStyle = (Style)FindResource("ListViewHeaderStyle");

                    try
                    {
                        LstviewItemReport.ItemsSource = ResultedTable.DefaultView;
                    }
                    catch
                    { }

                    ReportView = CollectionViewSource.GetDefaultView(LstviewItemReport.ItemsSource) as CollectionView;
                    ReportView.GroupDescriptions.Clear();
                    // Grouping levels nest in the order they are added. A row with
                    // ParentExpanderName "A" and ChildExpanderName "x" appears under group A and
                    // then under its subgroup x.
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("ParentExpanderName");
                    ReportView.GroupDescriptions.Add(groupDescription);

                    PropertyGroupDescription childgroupDescription = new PropertyGroupDescription("ChildExpanderName");
                    ReportView.GroupDescriptions.Add(childgroupDescription);
                }
                else if (ReportName == "Mailbox_Attachment_Size_Reports")
                {
                    // Mailbox_Attachment_Size_Reports uses the bold header style, unlike the DNS,
                    // inventory and permission reports above.
                    ObjGrdValue.ColumnHeaderContainerStyle = (Style)FindResource("ListViewHeaderBoldStyle");



                    try
                    {
                        LstviewItemReport.ItemsSource = ResultedTable.DefaultView;
                    }
                    catch
                    { }

                    ReportView = CollectionViewSource.GetDefaultView(LstviewItemReport.ItemsSource) as CollectionView;
                    ReportView.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Name");
                    ReportView.GroupDescriptions.Add(groupDescription);
                }
                else
                {
                    // Fallback for PublicFolder_Permissions and any other name. Unlike the
                    // branches above, the binding here has no inner try, so a failure goes
                    // straight to the outer log.
                    ObjGrdValue.ColumnHeaderContainerStyle = (Style)FindResource("ListViewHeaderBoldStyle");

                    LstviewItemReport.ItemsSource = ResultedTable.DefaultView;
                    ReportView = CollectionViewSource.GetDefaultView(LstviewItemReport.ItemsSource) as CollectionView;
                    ReportView.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Name");
                    ReportView.GroupDescriptions.Add(groupDescription);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ExpanderView", "Fill Expander", ex.Message);
            }
        }

        /// <summary>
        /// Copies this control's report settings into a DelegateReportCollection, then runs
        /// CollectResultantData with null sender and event arguments. Exceptions are not caught
        /// here; they reach the catch in CheckDatabase.
        /// </summary>
        public void CollectData()
        {
            DelegateReportCollection ReportCollection = new DelegateReportCollection();
            ReportCollection.DBName = this.DBName;
            ReportCollection.ReportName = ReportName;
            ReportCollection.ReportText = ReportText;
            ReportCollection.SelectedServerFQDN = SelectedServerFQDN;
            ReportCollection.CategoryName = CategoryName;
            ReportCollection.CategoryText = CategoryText;
            if (ReportName == "Inactive_or_Dormant_Mailboxes")
            {
                // The day count is parsed from the text box, e.g. "30" becomes 30. Empty text
                // throws FormatException, and a number too large for Int32 throws
                // OverflowException; either one skips collection.
                ReportCollection.TotalNumberofDays = Int32.Parse(TxtNumberofDays.Text);
            }
            ReportCollection.CollectResultantData(null, null);

        }

        private void MailBoxGroup_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// A left click flips the expander between expanded and collapsed; a sender that is not an
        /// Expander is ignored.
        /// </summary>
        private void Expander_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Expander expanderobj = sender as System.Windows.Controls.Expander;
                if (expanderobj != null)
                {
                    if (expanderobj.IsExpanded)
                    {
                        expanderobj.IsExpanded = false;
                    }
                    else
                    {
                        expanderobj.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Indents expanders by their Tag. "Network Login Profile" gets 13 pixels left and 3 top;
        /// "User Account" and "Operating System" get 13 left and no top margin. Any other tag keeps
        /// its margin.
        /// </summary>
        private void Expander_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Expander expandrobj = e.OriginalSource as System.Windows.Controls.Expander;
            if (expandrobj.Tag != null && expandrobj.Tag.ToString() != string.Empty)
            {
                if (expandrobj.Tag.ToString() == "Network Login Profile")
                {
                    expandrobj.Margin = new Thickness(13, 3, 0, 3);
                }
                else if (expandrobj.Tag.ToString() == "User Account" || expandrobj.Tag.ToString() == "Operating System")
                {
                    expandrobj.Margin = new Thickness(13, 0, 0, 3);
                }
            }
        }
        /// <summary>
        /// Collects into the stored database again and redisplays; DBName must already have been
        /// set by collectReport.
        /// </summary>
        private void btnRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckDatabase(DBName);
            DisplayReport();
        }
        /// <summary>
        /// Returns every element in the visual subtree, including the start element, whose runtime
        /// type is exactly T. Subclasses of T do not count, because the test compares types for
        /// equality. It returns null only for a null start.
        /// </summary>
        private static System.Collections.ObjectModel.Collection<T> FindVisualChild<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null)
                return null;

            System.Collections.ObjectModel.Collection<T> children = new Collection<T>();
            FindVisualChild<T>(current, children);
            return children;
        }

        /// <summary>
        /// Depth-first, pre-order walk: a parent is added before any of its children, and siblings
        /// are visited in child-index order.
        /// </summary>
        private static void FindVisualChild<T>(DependencyObject current, Collection<T> children) where T : DependencyObject
        {
            if (current != null)
            {
                if (current.GetType() == typeof(T))
                    children.Add((T)current);
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                    FindVisualChild<T>(VisualTreeHelper.GetChild(current, i), children);
            }
        }

        /// <summary>
        /// Every report except Outlook_Usage reloads its full table for the email dialog;
        /// Outlook_Usage passes an empty table. The category text travels under the "Category Name"
        /// key.
        /// </summary>
        private void btnEmail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DataTable DtClientSumm;
            DtClientSumm = new DataTable();
            if (ReportName != "Outlook_Usage")
            {
                DataBaseTables dataTable = new DataBaseTables();

                string CommandText = "Select * from [" + ReportName + "]";
                dataTable.GetResultedTable(DBName, CommandText, ref DtClientSumm);


            }

            Dictionary<String, String> armailExtractionSearch = new Dictionary<String, String>();
            armailExtractionSearch.Add("Category Name", CategoryText);
            bool ContainsExpander = false;
            // These four grouped ListView reports pass the "ContainsHeader" marker to the email
            // dialog; all other reports pass an empty string.
            if (ReportName == "Desktop_Inventory" || ReportName == "DNS_Settings_Report" || ReportName == "Lst_Client_Summary" || ReportName == "Permission_Summary")
            {
                ContainsExpander = true;
            }
            FrmEmailFileDlg ObjfrmEmailFileDlg;
            if (!ContainsExpander)
            {
                ObjfrmEmailFileDlg = new FrmEmailFileDlg(DtClientSumm, this.ReportText, armailExtractionSearch, "");
            }
            else
            {
                ObjfrmEmailFileDlg = new FrmEmailFileDlg(DtClientSumm, this.ReportText, armailExtractionSearch, "ContainsHeader");
            }
             
            ObjfrmEmailFileDlg.ShowInTaskbar = false;
            ObjfrmEmailFileDlg.ShowDialog();
        }

        private void btnFilter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs only when the dialog returns OK, then loads the report table and writes it to the
        /// chosen path. Outlook_Usage skips the query, so an empty table is exported.
        /// </summary>
        private void btnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ExportFileDlg exportFile = new ExportFileDlg(this.ReportText, ActiveErrorLogWriter.ErrorLogFile);
            exportFile.ShowDialog();
            if (exportFile.DialogResult == System.Windows.Forms.DialogResult.OK)
            {

                DataTable DtExport = new DataTable();
                DataBaseTables dataTable = new DataBaseTables();
                if (ReportName != "Outlook_Usage")
                {
                    string CommandText = "";
                    if (ReportName != "AD_Summary")
                    {
                        CommandText = "Select * from [" + ReportName + "]";
                    }
                    dataTable.GetResultedTable(DBName, CommandText, ref DtExport);

                }

                ExportTableToFile(DtExport, exportFile.filePath);
            }
        }
        /// <summary>
        /// Hands the table to ExportExchg.ExporttoLocal. IsEval is true only when
        /// Valuestore.gVssEvalType is Enterprise. The same four grouped reports pass
        /// "ContainsExpander" here, which differs from the marker the email path uses.
        /// </summary>
        private void ExportTableToFile(DataTable dbTable, string exportPath)
        {
            try
            {
                O365Planning.Common.ExportExchg ObjExchg = new O365Planning.Common.ExportExchg();
                ObjExchg.ReportText = this.ReportText;
                bool IsEval = true;
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Enterprise)
                {
                    IsEval = true;
                }
                else
                {
                    IsEval = false;
                }
                Dictionary<String, String> armailExtractionSearch = new Dictionary<String, String>();
                armailExtractionSearch.Add("Category Name", CategoryText);
                bool ContainsExpander = false;
                if (ReportName == "Desktop_Inventory" || ReportName == "DNS_Settings_Report" || ReportName == "Lst_Client_Summary" || ReportName == "Permission_Summary")
                {
                    ContainsExpander = true;
                }
                if (!ContainsExpander)
                {
                    ObjExchg.ExporttoLocal(dbTable, exportPath, ObjExchg.ReportText, ReportName, IsEval, armailExtractionSearch, "");
                }
                else
                {
                    ObjExchg.ExporttoLocal(dbTable, exportPath, ObjExchg.ReportText, ReportName, IsEval, armailExtractionSearch, "ContainsExpander");
                }
                // The success message appears only if a file exists at the path after the export;
                // otherwise nothing is shown.
                if (System.IO.File.Exists(exportPath))
                   MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// The pattern matches any run of non-digits, and setting Handled blocks that typed text.
        /// For example, "7" goes through, while "a" or "-" is rejected.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Clicking the image runs the same check-and-redisplay path as the refresh button.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            btnRefresh_Click(sender, new RoutedEventArgs());
        }

        /// <summary>
        /// Hides the toolbar template part named "OverflowGrid", which removes the overflow button.
        /// A template without that part is left unchanged.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;

            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
