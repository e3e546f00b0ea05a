/*
 * Displays audit events in a WPF user control. On construction it opens either a report-list
 * dialog or a data-collector dialog, and when the collector succeeds it copies the result table,
 * chosen categories and date texts into fields. Display always runs through btnShowResults_Click,
 * which clears the filter state, then ShowResults, which reads the database type and calls
 * LoadFromDB to merge rows into actualTable and rebuild the columns of lstFileActivities, leaving
 * a fixed list of bookkeeping columns hidden. Filtering, grouping, sorting and export all work on
 * that one table and view. A second path turns PowerShell audit records into rows and inserts them
 * one by one into an OLE DB, SQL Server or SQLite table chosen by dbType, skipping Identity values
 * already stored.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using IxneVio.Audit;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Diagnostics.Eventing.Reader;
using Pelvera.ReportServices.PstReader;
using MailSuite.Support;
using SPOnlineReporter;
using System.Windows.Controls.Primitives;
using System.Runtime.Remoting.Contexts;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditViewer.xaml
    /// </summary>
    public partial class AuditViewer : UserControl
    {


        # region Variables

        /// <summary>
        /// Set by ExecuteCmdlet from the ResultCount property of the first record in each batch it
        /// receives.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Running total of records returned by the command, increased by each batch size in
        /// ExecuteCmdlet and never reset in this class.
        /// </summary>
        private int currentCount;
        private WSManConnectionInfo wsConnectioninfo;
        /// <summary>
        /// Sort state shared by successive header clicks: listViewSortCol is the header last
        /// clicked and listViewSortAdorner is the arrow drawn on it. Sorting_Click sets both
        /// together, removes the old arrow through them and compares against them to decide whether
        /// the next click reverses the direction.
        /// </summary>
        private SortAdorner listViewSortAdorner;
        private GridViewColumnHeader listViewSortCol;
        private short dbType;
        /// <summary>
        /// Owner window for the dialogs opened by the constructor and by btnNewSearch_Click, so
        /// they open over the window that created this control.
        /// </summary>
        private Window parentWindowFromUi;

        private static bool ReportSelected = true;
        public static Expander popEvents = null;
        private int lstSelectedValue
        {
            get;
            set;
        }
        public string AccountType
        {
            get;
            set;
        }
        public Dictionary<string, string[]> RecipientCollection
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string EmailAddress
        {
            get;
            set;
        }
        /// <summary>
        /// Static and public, so the conditions outlive any one viewer and other code can fill the
        /// list. btnFilter_Click reloads only when it holds at least one entry, LoadFromDB turns
        /// the entries tagged GetEvents into a filter string, and btnShowResults_Click empties it
        /// before every fresh load.
        /// </summary>
        public static List<ListViewItemSource> filterConditions = new List<ListViewItemSource>();
  

        /// <summary>
        /// Static list of picked users kept by btnRefine_Click; each entry's Name holds a recipient
        /// key and its SMTP holds that recipient's first address.
        /// </summary>
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
      
        public static Window windowtoClose = null;
        /// <summary>
        /// Static list that ShowResults hands to LoadFromDB; LoadFromDB rebuilds the filter string
        /// once for each entry, so an empty list means no filter text is set there.
        /// </summary>
        public static List<string> getAllCategories = new List<string>();
        private string url = "https://outlook.office365.com/powershell-liveid/";
      
     

        /// <summary>
        /// Filled by GetFileEvents from checked list items and passed to the task runner in
        /// btnRefresh_Click.
        /// </summary>
        private List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        /// <summary>
        /// Category keys from the last collector or refresh. GetSelectedColumnDetails treats each
        /// entry as a list box name such as lstAuditFile, and btnExport_Click joins them with
        /// commas as the export's category text.
        /// </summary>
        public List<string> selectedCategories = new List<string>();

       
        /// <summary>
        /// Passed as the module name on every log entry this control writes.
        /// </summary>
        string ModuleName = "IxneVio.Audit_AuditViewer";
        /// <summary>
        /// Fixed when the control is built, so every row ReturnDataTable creates during this
        /// control's life gets the same CurrentDate value.
        /// </summary>
        private DateTime currentDate = DateTime.Now;
        /// <summary>
        /// Both default to the moment of construction. ShowResults passes them to LoadFromDB, and
        /// btnRefresh_Click passes them to the task runner as its Between range.
        /// </summary>
        public DateTime? selectedStartTime = DateTime.Now;
        public DateTime? selectedEndDateTime = DateTime.Now;

        /// <summary>
        /// Static, so ClearSelection deselects the same ListBoxItem objects whichever viewer
        /// instance calls it.
        /// </summary>
        private static List<ListBoxItem> lstItemCollection = new List<ListBoxItem>();
        /// <summary>
        /// The table every view works on. The collector dialog replaces it, LoadFromDB merges
        /// FrmDisplay's rows into it, it is bound to lstFileActivities through DefaultView, and
        /// SetGroupingColumn and the export read its columns and view.
        /// </summary>
        private DataTable actualTable = new DataTable();
        /// <summary>
        /// Must hold a Creation Date column; LoadFromDB shows its smallest and largest values as
        /// the collected date span.
        /// </summary>
        private DataTable GetDateTable = new DataTable();
        /// <summary>
        /// LoadFromDB takes its filter-and-merge branch whenever this is not AuditQuery2, which
        /// includes the empty initial value.
        /// </summary>
        private string REportname = string.Empty;
       
        /// <summary>
        /// Date texts copied from the collector. LoadFromDB shows them as condition ( start to end
        /// ), and btnExport_Click passes StartRange and EndRange to the export entry.
        /// </summary>
        private string DateConditionText = string.Empty;
        private string StartRange = string.Empty;
        private string EndRange = string.Empty;
        #endregion

        /// <summary>
        /// isGetAllReports picks the start path. True shows the saved-reports dialog for reportName
        /// and then only selects the first grouping. False shows the data collector and loads its
        /// output only when ShowDialog returns true. Both dialogs are modal, so the control is not
        /// populated until they close, and a cancelled collector leaves the view empty.
        /// </summary>
        public AuditViewer(Window parentWindow, bool isGetAllReports,string reportName)
        {
            InitializeComponent();
            parentWindowFromUi = parentWindow;

            try
            {
                if (isGetAllReports)
                {
                    GetAllReports reports = new GetAllReports(reportName);
                    reports.Owner = parentWindowFromUi;
                    reports.ShowDialog();
                    drpGrupBy.SelectedIndex = 0;
                }
                else
                {
                    AuditDataColletor auditDataColletor = new AuditDataColletor();
                    auditDataColletor.Owner = parentWindowFromUi;
                    bool? intResult = auditDataColletor.ShowDialog();
                    drpGrupBy.SelectedIndex = 0;
                    // ShowDialog returns a nullable bool; comparing with true makes both false and
                    // null skip the load.
                    if (intResult == true)
                    {
                        // Every collector field is copied before btnShowResults_Click runs,
                        // because LoadFromDB reads GetDateTable, DateConditionText, StartRange and
                        // EndRange to fill the header texts.
                        actualTable = auditDataColletor.virtualOutput;
                        selectedCategories = auditDataColletor.selectedCategories;
                        GetDateTable = auditDataColletor.dtdateValue;
                        DateConditionText = auditDataColletor.DateRangeText;
                        StartRange = auditDataColletor.sdformatstart;
                        EndRange = auditDataColletor.sdformatend;
                        btnShowResults_Click();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in this sequence, dialogs included, is logged with the
                // message only, and the control is left constructed but without results.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AuditViewer", ex.Message);
            }
        }

        #region Select/UnSelect

        private void chkAllItems(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Acts as a toggle for the whole list. It counts the checked boxes and unchecks every item
        /// when all are checked, otherwise checks every item. Example: 3 of 5 checked gives all 5
        /// checked, and 5 of 5 clears all 5. An empty list box has a count of 0 equal to
        /// Items.Count, so it takes the uncheck branch over no items. Each item's Content must be a
        /// Grid whose child at index 1 is a CheckBox; any other shape throws, and the pass stops
        /// after logging.
        /// </summary>
        private void chkAllListBoxItems(ListBox lstBox)
        {
            try
            {
                int checkCount = 0;
                foreach (ListBoxItem item in lstBox.Items)
                {
                    if ((((item.Content as Grid).Children[1]) as CheckBox).IsChecked == true)
                    {
                        checkCount = checkCount + 1;
                    }
                }

                if (checkCount == lstBox.Items.Count)
                {
                    foreach (ListBoxItem item in lstBox.Items)
                    {
                        (((item.Content as Grid).Children[1]) as CheckBox).IsChecked = false;
                    }
                }
                else
                {
                    foreach (ListBoxItem item in lstBox.Items)
                    {
                        (((item.Content as Grid).Children[1]) as CheckBox).IsChecked = true;
                    }
                }

            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "chkAllListBoxItems", ex.Message);
            }
        }

        private void chkSubItems(object sender, RoutedEventArgs e)
        {
        }

        private void uncheckSubItems(object sender, RoutedEventArgs e)
        {
           
        }

        #endregion

        #region ItemClickEvent

        /// <summary>
        /// The sender is the AccessText label, and its parent Grid holds the CheckBox at child
        /// index 1, the same layout chkAllListBoxItems and GetFileEvents read, so clicking the
        /// label flips the box. An indeterminate (null) state counts as unchecked and becomes
        /// checked.
        /// </summary>
        private void lstAuditFile_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CheckBox chkBox = ((((sender as AccessText).Parent) as Grid).Children[1]) as CheckBox;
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
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lstAuditFile_LeftButtonDown", ex.Message);
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so the hand cursor stays until
            // TextBlock_MouseLeave sets it back to null.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Walks from the TextBlock to its Grid and then to the Expander, and flips IsExpanded. The
        /// null check covers a Grid whose parent is not an Expander; a sender that is not a
        /// TextBlock inside a Grid throws instead and is logged.
        /// </summary>
        private void MailBoxGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Expander expndr = (((sender as TextBlock).Parent as Grid).Parent as Expander);
                if (expndr != null)
                {
                    if (expndr.IsExpanded)
                    {
                        expndr.IsExpanded = false;
                    }
                    else
                    {
                        expndr.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "MailBoxGroup_MouseLeftButtonDown", ex.Message);
            }
        }

        private void lstMailSize_MouseEnter(object sender, MouseEventArgs e)
        {
         
        }

        private void lstMailSize_MouseLeave(object sender, MouseEventArgs e)
        {
             
        }

        #endregion

        #region ClearAll



        /// <summary>
        /// Deselects every ListBoxItem held in the static lstItemCollection;
        /// cmdTabItemCloseButton1_Click calls it before removing a tab.
        /// </summary>
        void ClearSelection()
        {
            try
            {
                foreach (var item in lstItemCollection)
                {
                    item.IsSelected = false;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearSelection", ex.Message);
            }
        }

        #endregion


        /// <summary>
        /// Shows or hides the grdHide panel and swaps the glyphs on both sides: &lt; while the
        /// panel is visible and &gt; while it is collapsed. A Hidden panel is not Collapsed, so it
        /// is treated like Visible and gets collapsed.
        /// </summary>
        private void btnListReports_Click(object sender, RoutedEventArgs e)
        {
            if (grdHide.Visibility == System.Windows.Visibility.Collapsed)
            {
                grdHide.Visibility = System.Windows.Visibility.Visible;
                txtLeadingG.Text = "<";
                txtTrailingG.Text = "<";
            }
            else
            {
                grdHide.Visibility = System.Windows.Visibility.Collapsed;
                txtLeadingG.Text = ">";
                txtTrailingG.Text = ">";
            }
        }

        /// <summary>
        /// Reads the label from child 0 of the selected item's Grid and looks up a ListView for it.
        /// GetListViewNameFromCategoryName returns lstFileActivities for every name, so any
        /// selection just makes that view visible. A cleared selection leaves SelectedItem null,
        /// and the resulting exception is logged.
        /// </summary>
        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                AccessText txtEventName = ((((sender as ListBox).SelectedItem as ListBoxItem).Content as Grid).Children[0] as AccessText);
                ListView targetListview = GetListViewNameFromCategoryName(txtEventName.Text);
                targetListview.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "listMenu_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Removes the tab from its owning TabControl; a tab whose parent is not a TabControl is
        /// left where it is.
        /// </summary>
        public void CloseTab(TabItem tabItem)
        {
            try
            {
                TabControl tabControl = tabItem.Parent as TabControl;
                if (tabControl != null)
                {
                    tabControl.Items.Remove(tabItem);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CloseTab", ex.Message);
            }
        }

     
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
         }


        /// <summary>
        /// The close button sits in the TabItem's control template, so its TemplatedParent is the
        /// tab to close. The shared selection is cleared first, then the tab is removed from its
        /// TabControl.
        /// </summary>
        private void cmdTabItemCloseButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearSelection();
                TabItem tabItem = (sender as Button).TemplatedParent as TabItem;
                (tabItem.Parent as TabControl).Items.Remove(tabItem);
               }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "cmdTabItemCloseButton1_Click", ex.Message);
            }
        }

        private void btnListReports_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void btnListReports_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        #region other methods
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        #endregion

        /// <summary>
        /// Builds an export dialog holding one ExportDetails entry, labelled Custom Report, that
        /// carries a copy of the grid's rows without bookkeeping columns, the joined category keys,
        /// the start and end texts and the collected span, and then shows the dialog modally over
        /// the hosting window.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "btnExport_Click";
            string EventsMerge = string.Empty;
            try
            {

                AuditExport exportDialog = new AuditExport();
                exportDialog.dbToExport = new List<ExportDetails>();

                // Lower-case names of bookkeeping columns that are kept out of the grid and the
                // export. DataColumnCollection lookups ignore case, so entries such as result
                // index and currentdate also match Result Index and CurrentDate.
                string[] commonList = new string[] { "category", "tenantname", "operationsarray", "result index", "result count", "identity","sessionindex"
                , "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version"
                ,"workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype"
                , "actorcontextid","intersystemsid", "intrasystemid", "targetcontextid","currentdate","collecteddate","creation date","userarray","useragent" };
                try
                {

                    // ToTable copies the view's rows into a new table, so the column removals
                    // below change only the copy, never actualTable or the grid. A grid with no
                    // DataView source throws here, and the dialog opens with no entry.
                    DataView dt = lstFileActivities.ItemsSource as DataView;
                    DataTable dtTable = dt.ToTable();
                    try
                    {
                        foreach (var item in commonList)
                        {
                            try
                            {
                                if (dtTable.Columns.Contains(item))
                                {
                                    dtTable.Columns.Remove(item);
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                    }
                    // Joins the keys with a leading comma each time and then trims the leading
                    // one, so ["a","b"] gives "a,b" and an empty list gives an empty string.
                    foreach (var item in selectedCategories)
                    {
                        EventsMerge = EventsMerge + ","+item; 
                    }
                    EventsMerge = EventsMerge.TrimStart(',');
                    // BeginInvoke queues the add on the dispatcher instead of running it now. This
                    // handler runs on the UI thread, so the entry is added only once the modal
                    // ShowDialog loop below processes the queue, and dateValue.Text is read at
                    // that moment.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        exportDialog.dbToExport.Add(new ExportDetails() { CategoryHeaders = "Custom Report", CategoryName = EventsMerge, categoryTable = dtTable, startDated = StartRange, endDated = EndRange, dbdated = dateValue.Text });
                    }));
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                }

                // Window.GetWindow finds the window that hosts this control, which becomes the
                // dialog's owner.
                exportDialog.Owner = Window.GetWindow(this);
                exportDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

     
        /// <summary>
        /// Opens the filter dialog with the filterable columns of each selected category and the
        /// report name GetEvents, which LoadFromDB matches against each condition's ReportName. The
        /// dialog's result is not checked: any non-empty filterConditions after it closes triggers
        /// a reload without clearing, and an empty list leaves the current view untouched.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "btnFilter_Click";
            try
            {
                AuditFilter pop = new AuditFilter(GetSelectedColumnDetails(), "GetEvents");
                pop.Owner = Window.GetWindow(this);
                bool? intResult = pop.ShowDialog();
                if (filterConditions.Count > 0)
                {
                    ShowResults();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }
        /// <summary>
        /// Maps the filter dialog's operator text to a SQL comparison, ignoring case; contains
        /// becomes like, which LoadFromDB wraps in percent signs, and any unrecognised text falls
        /// back to "=". Example: "Greater Than Or Equals" gives "&gt;=". A null operator throws on
        /// ToLower.
        /// </summary>
        private string GetCondition(string operatorValue)
        {
            switch (operatorValue.ToLower())
            {
                case "equals":
                    return "=";
                case "not equals":
                    return "<>";
                case "greater than":
                    return ">";
                case "greater than or equals":
                    return ">=";
                case "lesser than":
                    return "<";
                case "lesser than or equals":
                    return "<=";
                case "contains":
                    return "like";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: O'Brien becomes
        /// O''Brien. A null value stays null, which string.Format then writes as empty text.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString().Replace("'", "''");
        }


        /// <summary>
        /// Builds one FilterColumnInformation per selected category key, holding the category's
        /// display name and the name and .NET type name (for example System.DateTime) of each
        /// non-bookkeeping column. GetLstViewName returns lstFileActivities for every key, so all
        /// categories get the same list taken from the grid's current data. A category that throws,
        /// such as when the grid has no DataView source, is logged and left out, so the result can
        /// be shorter than selectedCategories.
        /// </summary>
        private List<FilterColumnInformation> GetSelectedColumnDetails()
        {
            List<FilterColumnInformation> filterColInfo = new List<FilterColumnInformation>();
            string[] commonList = new string[] { "category", "tenantname", "operationsarray", "result index", "result count", "identity","sessionindex"
                , "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version"
                ,"workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype"
                , "actorcontextid","intersystemsid", "intrasystemid", "targetcontextid","currentdate","collecteddate","creation date","userarray","useragent" };

            try
            {
                foreach (var item in selectedCategories)
                {
                    try
                    {
                        string categoryName = GetCategoryName(item);
                        ListView lstView = GetLstViewName(item);
                        List<ColumnInfo> lstColObj = new List<ColumnInfo>();
                        DataView dt = lstView.ItemsSource as DataView;
                        DataTable dtTable = dt.ToTable();
                        if (dtTable != null)
                        {
                            foreach (DataColumn column in dtTable.Columns)
                            {
                                // Lower-cases the column name because commonList is all lower
                                // case; Creation Date is dropped because creation date is in the
                                // list.
                                if (!commonList.Contains(column.ColumnName.ToLower()))
                                {
                                    lstColObj.Add(new ColumnInfo() { ColumnName = column.ColumnName, ColumnType = column.DataType.FullName });
                                }
                            }
                        }
                        filterColInfo.Add(new FilterColumnInformation() { CategoryName = categoryName, ColumnInformation = lstColObj });
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedColumnDetails", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedColumnDetails", ex.Message);
            }
            return filterColInfo;
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)     
        {
            
        }

        private void btnSearchNow_Click(object sender, RoutedEventArgs e)
        {
        }
        
        
        /// <summary>
        /// Builds the filter text into the static FrmDisplay.AuditFilterQuery, shows FrmDisplay
        /// modally and merges its mainDatatable into actualTable. It then rebuilds the sortable
        /// grid columns and switches between the results layout and the empty message. The
        /// AuditQuery2 path sends a single table key with the date range and report name instead of
        /// filter text. Every failure is logged and ends the method.
        /// </summary>
        private void LoadFromDB(List<string> allListBoxes, short dbType, DateTime? startDate = null, DateTime? endDate = null)
        {
            try
            {
                string MethodName = "LoadFromDB";
                string queryFileAndPage = string.Empty;
                List<string> strAuditFilter = new List<string>();

                // Bookkeeping columns left out when the grid columns are built below.
                string[] commonList = new string[] { "category", "tenantname", "operationsarray", "result index", "result count", "identity","sessionindex"
                , "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version"
                ,"workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype"
                , "actorcontextid","intersystemsid", "intrasystemid", "targetcontextid","currentdate","collecteddate","creation dates","userarray","useragent" };
                if (REportname != "AuditQuery2")
                {
                    FrmDisplay frmDisplay = new FrmDisplay(true);
                    
                   
                        // The filter text is rebuilt from empty for every entry of allListBoxes,
                        // and AuditFilterQuery is overwritten each time. The conditions do not
                        // depend on the entry, so every pass produces the same text, and the last
                        // one is what FrmDisplay receives.
                        foreach (string s in allListBoxes)
                        {
                            try
                            {
                                queryFileAndPage = string.Empty;
                                strAuditFilter.Clear();
                                // With no conditions the query text is not touched here;
                                // btnShowResults_Click has already emptied it before a fresh load.
                                if (filterConditions.Count > 0)
                                {
                                    try
                                    {
                                        foreach (var val in filterConditions)
                                        {
                        try
                                            {
                                                // Only conditions tagged GetEvents, the report name
                                                // btnFilter_Click gives the dialog, become clauses;
                                                // all others are skipped.
                                                if (val.ReportName == "GetEvents")
                                                {
                                                    string condition = GetCondition(val.Condition);
                                                    // Each clause is [Field] operator value followed by
                                                    // the shared AuditFilter.FilterOperand. Text values
                                                    // are quoted, and contains becomes like '%value%',
                                                    // for example [User Id] like '%admin%' and.
                                                    switch (val.DataType)
                                                    {
                                                        case "System.String":
                                                            if (condition == "like")
                                                            {
                                                                queryFileAndPage = queryFileAndPage + string.Format("[{0}] {1} '%{2}%' {3}", val.Field, condition, EscapeFilterValue(val.Value), AuditFilter.FilterOperand);
                                                            }
                                                            else
                                                            {
                                                                queryFileAndPage = queryFileAndPage + string.Format("[{0}] {1} '{2}' {3}", val.Field, condition, EscapeFilterValue(val.Value), AuditFilter.FilterOperand);
                                                            }
                                                            break;
                                                        case "System.DateTime":
                                                 
                                                            // The branch is chosen by the shared
                                                            // Valuestore.DBType, not by the dbType parameter.
                                                            // When that is 0 the date is wrapped in # signs, the
                                                            // OLE DB date-literal form; otherwise it is quoted
                                                            // like text.
                                                            if (MailSuite.Support.Valuestore.DBType == 0)
                                                            {
                                                                queryFileAndPage = queryFileAndPage + string.Format("[{0}] {1} #{2}# {3}", val.Field, condition, EscapeFilterValue(val.Value), AuditFilter.FilterOperand);
                                                            }
                                                            else
                                                            {
                                                                queryFileAndPage = queryFileAndPage + string.Format("[{0}] {1} '{2}' {3}", val.Field, condition, EscapeFilterValue(val.Value), AuditFilter.FilterOperand);
                                                            }                                
                                                            break;

                                                        default:
                                                            queryFileAndPage = queryFileAndPage + string.Format("[{0}] {1} '{2}' {3}", val.Field, condition, EscapeFilterValue(val.Value), AuditFilter.FilterOperand);
                                                            break;
                                                    }
                                               
                                                }  
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                                    }
                                    // Drops the trailing operand. "and" removes three characters
                                    // and any other operand, such as "or", removes two, and Trim
                                    // then strips the space left before it. Example: "[A] = '1'
                                    // and[B] = '2' and" becomes "[A] = '1' and[B] = '2'"; the next
                                    // clause's opening bracket follows the operand directly.
                                    if (queryFileAndPage.Length > 0 && AuditFilter.FilterOperand == "and")
                                    {
                                        queryFileAndPage = queryFileAndPage.Substring(0, queryFileAndPage.Length - 3);
                                    }
                                    else if (queryFileAndPage.Length > 0)
                                    {
                                        queryFileAndPage = queryFileAndPage.Substring(0, queryFileAndPage.Length - 2);
                                    }
                                        queryFileAndPage = queryFileAndPage.Trim();
                                        FrmDisplay.AuditFilterQuery = queryFileAndPage;
                                 }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", ex.Message);
                            }
                        }
                    // LoadExisting is static and set before the modal dialog opens, and the merge
                    // below runs only after the dialog closes.
                    FrmDisplay.LoadExisting = true;
                    frmDisplay.ShowDialog();
                    // Merge adds FrmDisplay's rows to whatever actualTable already holds from the
                    // collector or an earlier load; if both tables define a primary key, rows with
                    // a matching key are updated instead of added.
                    actualTable.Merge(frmDisplay.mainDatatable);
                }
                else
                 if (REportname == "AuditQuery2")
                {
                    // This path sends the single key getallreportstbl with the date range and
                    // report name to FrmDisplay instead of filter text, and merges the result the
                    // same way.
                    strAuditFilter.Add("getallreportstbl");
                    FrmDisplay frmDisplay = new FrmDisplay(true);
                    FrmDisplay.LoadExisting = true;
                    frmDisplay.AuditLstBoxNames = strAuditFilter;
                    frmDisplay.AuditStartDate = startDate;
                    frmDisplay.AuditEndDate = endDate;
                    frmDisplay.reportNameAll = REportname;
                    frmDisplay.ShowDialog();
                    actualTable.Merge(frmDisplay.mainDatatable);
                }
                // Each visible column gets a clickable header whose Tag holds the caption
                // Sorting_Click sorts by, a binding path equal to the caption, and a NaN width so
                // it sizes to its content. A table without columns just clears the grid.
                if (actualTable.Columns.Count > 0)
                {
                    objFileGrid.Columns.Clear();
                    foreach (DataColumn item in actualTable.Columns)
                    {
                        try
                        {
                            if (!commonList.Contains(item.ColumnName.ToLower()))
                            {
                                GridViewColumn gridColumn = new GridViewColumn();
                                GridViewColumnHeader gridCol = new GridViewColumnHeader();
                                gridCol.Content = item.Caption;
                                gridCol.Tag = item.Caption;
                                gridCol.Click += Sorting_Click;
                                gridColumn.Header = gridCol;
                                gridColumn.Width = double.NaN;
                                gridColumn.DisplayMemberBinding = new Binding(item.Caption);
                                objFileGrid.Columns.Add(gridColumn);
                            }
                         }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("FrmDisplay", "BuildManagerUserReportQuery", ex.Message);
                        }
                    }
                    // The grid binds to DefaultView, so the sort descriptions and the row count
                    // below work on the view rather than on the raw rows.
                    lstFileActivities.ItemsSource = actualTable.DefaultView;
                    if (actualTable.Rows.Count > 0)
                    {
                        dtrangepannel.Visibility = System.Windows.Visibility.Visible;
                        dtRangeValue.Visibility = System.Windows.Visibility.Visible;
                        // Builds header text of the form condition ( start to end ) from the
                        // collector's texts.
                        dtRangeValue.Text = DateConditionText + " ( " + StartRange + " to " + EndRange + " ) ";
                        // The collected span is read from GetDateTable, not actualTable. Max and
                        // Min compare the boxed Creation Date values, and on an empty table they
                        // return null, which shows as blank text.
                        object maxD = (from row in GetDateTable.AsEnumerable() select row["Creation Date"]).Max();
                        object minD = (from row in GetDateTable.AsEnumerable() select row["Creation Date"]).Min();
                        dateValue.Text = " (" + minD + " to " + maxD + ")";
                    }
                }
                else
                {
                    objFileGrid.Columns.Clear();
                }
                // Chooses between the results layout and the empty message by the view's row
                // count, so a filter that matches nothing shows the empty text and a count of 0.
                if (actualTable.DefaultView != null && actualTable.DefaultView.Count != 0)
                {
                    eventTitle.Visibility = System.Windows.Visibility.Visible;
                    dateValue.Visibility = System.Windows.Visibility.Visible;
                    collectionTimeTitle.Visibility = System.Windows.Visibility.Visible;
                    eventCount.Text = actualTable.DefaultView.Count.ToString();
                    TotalGrid.Visibility = System.Windows.Visibility.Visible;
                    lstFileActivities.Visibility = System.Windows.Visibility.Visible;
                    toolbarPanel1.Visibility = System.Windows.Visibility.Visible;
                    emptyTextBlock.Visibility = System.Windows.Visibility.Collapsed;
                    countPanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    emptyTextBlock.Visibility = System.Windows.Visibility.Visible;

                    collectionTimeTitle.Visibility = System.Windows.Visibility.Collapsed;
                    toolbarPanel1.Visibility = System.Windows.Visibility.Collapsed;
                    lstFileActivities.Visibility = System.Windows.Visibility.Collapsed;
                    TotalGrid.Visibility = System.Windows.Visibility.Visible;
                    eventCount.Text = "0";
                    countPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", ex.Message);
            }
        }

        List<string> sqlTableList = new List<string>();


        /// <summary>
        /// Index 0 groups by Operations, 1 by User Id and 2 by Event Date. Any other index,
        /// including -1 when nothing is selected, leaves the grid unchanged.
        /// </summary>
        private void drpGrupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string MethodName = "drpGrupBy_SelectionChanged";
            try
            {
                
                switch (drpGrupBy.SelectedIndex)
                {
                    case 0:
                        SetGroupingColumn("Operations");
                        break;
                    case 2:
                        SetGroupingColumn("Event Date");
                        break;
                    case 1:
                        SetGroupingColumn("User Id");
                        break;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }


        /// <summary>
        /// Puts the chosen column first and lists the other visible columns after it. For Event
        /// Date, Event Time goes second and both are skipped in the loop so neither appears twice.
        /// Example: with Operations, User Id and Event Details, choosing User Id gives User Id,
        /// Operations, Event Details. Only the column order changes; the rows keep their order.
        /// Nothing happens while actualTable has no columns, and a chosen name missing from the
        /// table still gets a header whose cells show nothing.
        /// </summary>
        private void SetGroupingColumn(string columnName)
        {
            string MethodName = "SetGroupingColumn";
            try
            {
                string[] commonList = new string[] { "category", "tenantname", "operationsarray", "result index", "result count", "identity","sessionindex"
                , "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version"
                ,"workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype"
                , "actorcontextid","intersystemsid", "intrasystemid", "targetcontextid","currentdate","collecteddate","creation date","userarray","useragent" };
                if (actualTable.Columns.Count > 0)
                {
                    objFileGrid.Columns.Clear();
                    GridViewColumn gridColumn = new GridViewColumn();
                    gridColumn.Header = columnName;
                    gridColumn.Width = double.NaN;
                    gridColumn.DisplayMemberBinding = new Binding(columnName);
                    objFileGrid.Columns.Add(gridColumn);
                    if (columnName == "Event Date")
                    {
                        GridViewColumn gdv = new GridViewColumn();
                        gdv.Header = "Event Time";
                        gdv.Width = double.NaN;
                        gdv.DisplayMemberBinding = new Binding("Event Time");
                        objFileGrid.Columns.Add(gdv);
                    }
                    foreach (DataColumn item in actualTable.Columns)
                    {
                        try
                        {
                            if (columnName != "Event Date")
                            {
                                if (!commonList.Contains(item.ColumnName.ToLower()) && item.ColumnName != columnName)
                                {
                                    GridViewColumn gridColumn1 = new GridViewColumn();
                                    gridColumn1.Header = item.Caption;
                                    gridColumn1.Width = double.NaN;
                                    gridColumn1.DisplayMemberBinding = new Binding(item.Caption);
                                    objFileGrid.Columns.Add(gridColumn1);
                                }
                            }
                            else
                            {
                                if (!commonList.Contains(item.ColumnName.ToLower()) && item.ColumnName != columnName && item.ColumnName != "Event Time")
                                {
                                    GridViewColumn gridColumn1 = new GridViewColumn();
                                    gridColumn1.Header = item.Caption;
                                    gridColumn1.Width = double.NaN;
                                    gridColumn1.DisplayMemberBinding = new Binding(item.Caption);
                                    objFileGrid.Columns.Add(gridColumn1);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
                        }
                    }
                    lstFileActivities.ItemsSource = actualTable.DefaultView;
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }

        /// <summary>
        /// Returns objFileGrid whatever name is passed.
        /// </summary>
        private GridView GetGridName(string lstBoxName)
        {
            
                return objFileGrid;
            
        }

        /// <summary>
        /// Maps a list box name to its audit table name. Several names do not follow the list box
        /// suffix (lstAuditSPAdmin gives AuditSiteAdmin, lstAuditApplication gives AuditAppAdmin,
        /// lstAuditMicrosoftTeam gives AuditMicrosoft), and any other name, including
        /// lstAuditDirectory, falls to AuditDirectory.
        /// </summary>
        private string GetTableName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "AuditFile";
                case "lstAuditSharing":
                    return "AuditSharing";
                case "lstAuditSync":
                    return "AuditSync";
                case "lstAuditSPAdmin":
                    return "AuditSiteAdmin";
                case "lstAuditMailbox":
                    return "AuditMailbox";
                case "lstAuditUser":
                    return "AuditUser";
                case "lstAuditGroup":
                    return "AuditGroup";
                case "lstAuditApplication":
                    return "AuditAppAdmin";
                case "lstAuditRole":
                    return "AuditRole";
                case "lstAuditMicrosoftTeam":
                    return "AuditMicrosoft";
                case "lstAuditeDiscovery":
                    return "AuditeDiscovery";
                case "lstAuditFolder":
                    return "AuditFolder";
                case "lstAuditSitePermission":
                    return "AuditSitePermission";
                default:
                    return "AuditDirectory";
            }

        }

        /// <summary>
        /// Returns the one shared lstFileActivities whatever name is passed, so callers that loop
        /// over categories all read the same view and data.
        /// </summary>
        private ListView GetLstViewName(string lstBoxName)
        {
            
                return lstFileActivities;
           
         
        }

        /// <summary>
        /// Gives the display name for a list box key. ReturnDataTable stores it in each row's
        /// Category column, and GetSelectedColumnDetails uses it as the filter dialog's category
        /// label. An unknown key gets the directory name, matching the AuditDirectory default in
        /// GetTableName.
        /// </summary>
        private string GetCategoryName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "File and Page activities";
                case "lstAuditSharing":
                    return "Sharing and access request activities";
                case "lstAuditSync":
                    return "Synchronization activities";
                case "lstAuditSPAdmin":
                    return "Site Administration activities";
                case "lstAuditMailbox":
                    return "Exchange mailbox activities";
                case "lstAuditUser":
                    return "User administration activities";
                case "lstAuditGroup":
                    return "Group administration activities";
                case "lstAuditApplication":
                    return "Application administration activities";
                case "lstAuditRole":
                    return "Role administration activities";
                case "lstAuditMicrosoftTeam":
                    return "Microsoft Teams activities";
                case "lstAuditeDiscovery":
                    return "eDiscovery activity";
                case "lstAuditFolder":
                    return "Folder activities";
                case "lstAuditSitePermission":
                    return "Site Permission activities";
                default:
                    return "Directory administration activities";
            }
        }

        /// <summary>
        /// Reverses GetCategoryName. Every listed key maps back to itself, and the directory
        /// display name, like any unknown name, gives lstAuditDirectory.
        /// </summary>
        private string GetListViewNameInString(string categoryName)
        {
            switch (categoryName)
            {
                case "File and Page activities":
                    return "lstAuditFile";
                case "Sharing and access request activities":
                    return "lstAuditSharing";
                case "Synchronization activities":
                    return "lstAuditSync";
                case "Site Administration activities":
                    return "lstAuditSPAdmin";
                case "Exchange mailbox activities":
                    return "lstAuditMailbox";
                case "User administration activities":
                    return "lstAuditUser";
                case "Group administration activities":
                    return "lstAuditGroup";
                case "Application administration activities":
                    return "lstAuditApplication";
                case "Role administration activities":
                    return "lstAuditRole";
                case "Microsoft Teams activities":
                    return "lstAuditMicrosoftTeam";
                case "eDiscovery activity":
                    return "lstAuditeDiscovery";
                case "Folder activities":
                    return "lstAuditFolder";
                case "Site Permission activities":
                    return "lstAuditSitePermission";
                default:
                    return "lstAuditDirectory";
            }
        }

        /// <summary>
        /// Like GetLstViewName, returns lstFileActivities for every category name.
        /// </summary>
        private ListView GetListViewNameFromCategoryName(string categoryName)
        {
        
            return lstFileActivities;
           
         
        }

        /// <summary>
        /// Fetches batches by invoking the same pipeline again after each non-empty result. Each
        /// batch is written to the database before the next call, and the method stops at the first
        /// empty result or error. It ends only when Invoke eventually returns an empty collection,
        /// and every batch adds one stack frame. Example: batches of 5000, 5000, 1200 and 0 give
        /// four calls and raise currentCount by 11200.
        /// </summary>
        private void ExecuteCmdlet(ref Collection<PSObject> objectColl, PowerShell pipe, string lstBoxName, short dbType, Object connection, string logFolder, int sessionIndex)
        {
            try
            {
                // objectColl is passed by ref, so the caller sees the last result, which is empty
                // after a normal finish.
                objectColl = pipe.Invoke();
                currentCount = currentCount + objectColl.Count;
                WriteToDatabase(objectColl, lstBoxName, dbType, connection, logFolder, sessionIndex);
                try
                {
                    // Takes ResultCount from the first record only. On the final empty batch this
                    // read throws; that is logged, and the count check below then ends the calls.
                    totalCount = int.Parse(((objectColl[0].Properties["ResultCount"].Value)).ToString());
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
                }

                if (objectColl.Count != 0)
                {
                    ExecuteCmdlet(ref objectColl, pipe, lstBoxName, dbType, connection, logFolder, sessionIndex);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ExecuteCmdlet", ex.Message);
            }
        }

        /// <summary>
        /// Routes a non-empty batch by dbType: 0 casts the connection to OleDbConnection, 1 to
        /// SqlConnection and 2 to SQLiteConnection. Any other value, or an empty batch, writes
        /// nothing. The connection must be open and of the type that matches dbType, otherwise the
        /// cast or the command throws and the batch is only logged.
        /// </summary>
        private void WriteToDatabase(Collection<PSObject> objectColl, string lstBoxName, short dbType, object connection, string logFolder, int sessionIndex)
        {
            try
            {
                if (objectColl.Count != 0)
                {
                    if (dbType == 0)
                    {
                        var mdbCon = ((OleDbConnection)connection);
                        WriteToMdb(objectColl, lstBoxName, mdbCon, sessionIndex);
                    }
                    else if (dbType == 1)
                    {
                        var sqlCon = ((SqlConnection)connection);
                        WriteToSql(objectColl, lstBoxName, sqlCon, sessionIndex);
                    }
                    else if (dbType == 2)
                    {
                        var liteCon = ((SQLiteConnection)connection);
                        WriteToSQLite(objectColl, lstBoxName, liteCon, sessionIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDatabase", ex.Message);
            }

        }

        /// <summary>
        /// Converts the batch with ReturnDataTable and inserts each row whose Identity is not
        /// already in the category's table, one INSERT per row. A row that fails is logged and
        /// skipped, so the rest of the batch still goes in; the rows are not grouped in a
        /// transaction.
        /// </summary>
        private void WriteToSql(Collection<PSObject> objectColl, string lstBoxName, SqlConnection sqlConn, int sessionIndex)
        {
            try
            {
                DataTable table = ReturnDataTable(objectColl, lstBoxName, sessionIndex);
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        try
                        {
                            string tableName = GetTableName(lstBoxName);

                            if (!CheckWhetherItemExists(row["Identity"].ToString(), tableName, null, sqlConn, null))
                            {
                                StringBuilder query = new StringBuilder();
                                // The column list appends "[name], " for each column.
                                // Remove(Length - 2, 1) deletes the last comma and leaves its
                                // space, so [Category], [Operations], becomes [Category],
                                // [Operations] ) once the parenthesis is added.
                                query.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                query.Append("(");
                                foreach (DataColumn col in table.Columns)
                                {
                                    try
                                    {
                                        query.Append(String.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                query.Append(" VALUES (");
                                foreach (DataColumn col in table.Columns)
                                {
                                    var value = row[col.ColumnName].ToString();
                                    // Both DBNull and empty text become an empty string through
                                    // ToString, so both reach the converter as null.
                                    if (value == "")
                                        value = null;
                                    // The third argument is 1 here and 0 in WriteToMdb and
                                    // WriteToSQLite.
                                    Object columnValue = Common.ConvertValueToDbtype(value, col.DataType.FullName, 1);

                                    // The converted value goes straight into the statement text,
                                    // so the converter's result must already be in literal form
                                    // for the target database.
                                    query.Append(String.Format("{0}, ", columnValue));
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");

                                string commandStr = query.ToString();
                                // Turns doubled brackets into single ones, so a column name that
                                // already carries its own brackets, wrapped again above as
                                // [[Name]], ends up as [Name].
                                if (commandStr.ToLower().Contains("[["))
                                {
                                    commandStr = commandStr.Replace("[[", "[");
                                }
                                if (commandStr.ToLower().Contains("]]"))
                                {
                                    commandStr = commandStr.Replace("]]", "]");
                                }
                                SqlCommand sqlcmd = new SqlCommand(commandStr, sqlConn);
                                sqlcmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSql", ex.Message);
            }
        }

        /// <summary>
        /// Does the same row-by-row insert as WriteToSql over an OleDbConnection: the Identity
        /// check runs on the OLE DB connection and the converter gets 0 as its third argument. Each
        /// failing row is logged and skipped.
        /// </summary>
        private void WriteToMdb(Collection<PSObject> objectColl, string lstBoxName, OleDbConnection oledbConn, int sessionIndex)
        {

            try
            {
                DataTable table = ReturnDataTable(objectColl, lstBoxName, sessionIndex);
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        try
                        {
                            string tableName = GetTableName(lstBoxName);
                            // Passes only the OLE DB connection, which selects the
                            // positional-parameter query in CheckWhetherItemExists.
                            if (!CheckWhetherItemExists(row["Identity"].ToString(), tableName, oledbConn, null, null))
                            {
                                StringBuilder query = new StringBuilder();
                                query.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                query.Append("(");
                                foreach (DataColumn col in table.Columns)
                                {
                                    try
                                    {
                                        query.Append(String.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                query.Append(" VALUES (");
                                foreach (DataColumn col in table.Columns)
                                {
                                    var value = row[col.ColumnName].ToString();
                                    if (value == "")
                                        value = null;
                                    Object columnValue = Common.ConvertValueToDbtype(value, col.DataType.FullName, 0);

                                    query.Append(String.Format("{0}, ", columnValue));
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");

                                string commandStr = query.ToString();
                                if (commandStr.ToLower().Contains("[["))
                                {
                                    commandStr = commandStr.Replace("[[", "[");
                                }
                                if (commandStr.ToLower().Contains("]]"))
                                {
                                    commandStr = commandStr.Replace("]]", "]");
                                }
                                OleDbCommand oledbCmd = new OleDbCommand(commandStr, oledbConn);
                                oledbCmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToMdb", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToMdb", ex.Message);
                }
            }
            catch (Exception ex)
            {

                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToMdb", ex.Message);
            }
        }

        /// <summary>
        /// Does the same row-by-row insert as WriteToSql, but all inserts in the batch reuse one
        /// SQLiteCommand inside one transaction that is committed after the loop. A row that fails
        /// is logged and skipped without undoing the rows already inserted. The converter gets 0 as
        /// its third argument, the same as the OLE DB writer.
        /// </summary>
        private void WriteToSQLite(Collection<PSObject> objectColl, string lstBoxName, SQLiteConnection oledbConn, int sessionIndex)
        {
            try
            {
                DataTable table = ReturnDataTable(objectColl, lstBoxName, sessionIndex);

                SQLiteTransaction transaction = oledbConn.BeginTransaction();
                SQLiteCommand oledbCmd = oledbConn.CreateCommand();
                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        try
                        {
                            string tableName = GetTableName(lstBoxName);
                            if (!CheckWhetherItemExists(row["Identity"].ToString(), tableName, null, null, oledbConn))
                            {
                                StringBuilder query = new StringBuilder();
                                query.Append(String.Format("INSERT INTO [{0}] ", tableName));
                                query.Append("(");
                                foreach (DataColumn col in table.Columns)
                                {
                                    try
                                    {
                                        query.Append(String.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");
                                query.Append(" VALUES (");
                                foreach (DataColumn col in table.Columns)
                                {
                                    var value = row[col.ColumnName].ToString();
                                    if (value == "")
                                        value = null;
                                    Object columnValue = Common.ConvertValueToDbtype(value, col.DataType.FullName, 0);

                                    query.Append(String.Format("{0}, ", columnValue));
                                }
                                query.Remove(query.Length - 2, 1);
                                query.Append(")");

                                string commandStr = query.ToString();

                                if (commandStr.ToLower().Contains("[["))
                                {
                                    commandStr = commandStr.Replace("[[", "[");
                                }
                                if (commandStr.ToLower().Contains("]]"))
                                {
                                    commandStr = commandStr.Replace("]]", "]");
                                }

                                // Only CommandText changes between rows; the command object
                                // created before the loop is reused for every insert.
                                oledbCmd.CommandText = commandStr;
                                oledbCmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToSqlite", ex.Message);
                        }
                    }
                    // One commit covers every row inserted from this batch.
                    transaction.Commit();
                    oledbCmd.Dispose();
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToMdb", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToMdb", ex.Message);
            }
        }



        /// <summary>
        /// Looks up idValue in tableName's Identity column on whichever connection is non-null,
        /// checking OLE DB first, then SQL Server, then SQLite. The id is passed as a parameter,
        /// while the table name is formatted into the text. It returns true only when the query
        /// yields a value; no connection, no matching row or any query error gives false, and the
        /// caller then attempts the insert.
        /// </summary>
        private bool CheckWhetherItemExists(string idValue, string tableName, OleDbConnection oledbConn = null, SqlConnection sqlConn = null, SQLiteConnection liteConn = null)
        {
            bool blnCheck = false;
            try
            {
                if (oledbConn != null)
                {
                    // OLE DB uses the positional ? placeholder, so the parameter's name is ignored
                    // and only its position matters.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format(@"SELECT TOP 1 [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = ?", tableName), oledbConn))
                    {
                        // A null id is sent as DBNull; a comparison with NULL matches no row, so
                        // such a record always counts as new.
                        cmd.Parameters.AddWithValue("@Identity", (object)idValue ?? DBNull.Value);
                        try
                        {
                            // ExecuteScalar returns the first column of the first row, or null
                            // when no row matches.
                            string optionalItemId = (string)cmd.ExecuteScalar();
                            if (optionalItemId != null)
                            {
                                blnCheck = true;
                            }
                            else
                            {
                                blnCheck = false;
                            }
                        }
                        catch (Exception)
                        {
                            blnCheck = false;
                        }
                    }
                }
                else if (sqlConn != null)
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format(@"SELECT TOP 1 * FROM [dbo].[{0}] WHERE [dbo].[{0}].[Identity] = @Identity", tableName), sqlConn))
                    {
                        cmd.Parameters.AddWithValue("@Identity", (object)idValue ?? DBNull.Value);
                        try
                        {
                            string optionalItemId = (string)cmd.ExecuteScalar();
                            if (optionalItemId != null)
                            {
                                blnCheck = true;
                            }
                            else
                            {
                                blnCheck = false;
                            }
                        }
                        catch (Exception)
                        {
                            blnCheck = false;
                        }
                    }
                }
                else if (liteConn != null)
                {
                    // SQLite has no TOP, so LIMIT 1 caps the lookup at one row.
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"SELECT [{0}].[Identity] FROM [{0}] WHERE [{0}].[Identity] = @Identity limit 1", tableName), liteConn))
                    {
                        cmd.Parameters.AddWithValue("@Identity", (object)idValue ?? DBNull.Value);
                        try
                        {
                            object optionalItemId = cmd.ExecuteScalar();
                            if (optionalItemId.ToString() != null)
                            {
                                blnCheck = true;
                            }
                            else
                            {
                                blnCheck = false;
                            }
                        }
                        catch (Exception)
                        {
                            blnCheck = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckWhetherItemExists", ex.Message);
            }

            return blnCheck;
        }


        /// <summary>
        /// Maps each PowerShell record into a fixed ten-column table holding the category display
        /// name for lstBoxName, the Operations, CreationDate, UserIds, AuditData, ResultIndex,
        /// ResultCount and Identity properties, a computed count and the shared currentDate. A
        /// record that lacks a property or holds a value a typed column rejects is logged and left
        /// out, so the table can be shorter than the batch. These column names become the INSERT
        /// column list in the writers.
        /// </summary>
        private DataTable ReturnDataTable(Collection<PSObject> objectColl, string lstBoxName, int sessionIndex)
        {
            DataTable table = new DataTable();
            try
            {
                // The column order fixed here is the column order of every INSERT. Creation Date,
                // CurrentDate and the three Int32 columns are typed, so values are converted on
                // assignment, and a value that cannot be converted throws and drops that record.
                table.Columns.Add("Category");
                table.Columns.Add("Operations");
                table.Columns.Add("Creation Date", typeof(DateTime));
                table.Columns.Add("User Id");
                table.Columns.Add("Event Details");
                table.Columns.Add("Result Index", typeof(Int32));
                table.Columns.Add("Result Count", typeof(Int32));
                table.Columns.Add("Identity");
                table.Columns.Add("SessionIndex", typeof(Int32));
                table.Columns.Add("CurrentDate", typeof(DateTime));
                foreach (PSObject row in objectColl)
                {
                    try
                    {
                        DataRow record = table.NewRow();
                        record["Category"] = GetCategoryName(lstBoxName);
                        record["Operations"] = row.Properties["Operations"].Value;
                        record["Creation Date"] = row.Properties["CreationDate"].Value;
                        record["User Id"] = row.Properties["UserIds"].Value;
                        record["Event Details"] = row.Properties["AuditData"].Value;
                        record["Result Index"] = row.Properties["ResultIndex"].Value;
                        record["Result Count"] = row.Properties["ResultCount"].Value;
                        record["Identity"] = row.Properties["Identity"].Value;



                        // The SessionIndex column receives this count, worked out below from the
                        // AuditData JSON text; it stays 0 when AuditData is null or the parsing
                        // throws.
                        int count = 0;
                        string extendedProperties = string.Empty;
                        string targetProperties = string.Empty;
                        string actorProperties = string.Empty;
                        try
                        {
                            if (row.Properties["AuditData"].Value != null)
                            {
                                string jsonvalue = row.Properties["AuditData"].Value.ToString();
                                // Cuts out the ExtendedProperties array with string searches,
                                // without a JSON parser: from its key to the first }] in the text
                                // plus one more character. Example:
                                // {"A":1,"ExtendedProperties":[{"N":"x"}],"B":2} loses
                                // "ExtendedProperties":[{"N":"x"}], (trailing comma included) and
                                // leaves {"A":1,"B":2}. The key and brackets are then stripped
                                // from the saved piece.
                                if (jsonvalue.Contains("\"ExtendedProperties\":[{"))
                                {
                                    int startindex = jsonvalue.IndexOf("\"ExtendedProperties\":[{");
                                    int endindex = jsonvalue.IndexOf("}]");
                                    extendedProperties = jsonvalue.Substring(startindex, (endindex - startindex) + 3);
                                    jsonvalue = jsonvalue.Replace(extendedProperties, "");
                                    extendedProperties = extendedProperties.Replace("\"ExtendedProperties\":[{", "");
                                    extendedProperties = extendedProperties.Replace("}]", "");
                                }
                                // Cuts the Actor array the same way from the already-trimmed text,
                                // so the first }] that remains is taken as its end.
                                if (jsonvalue.Contains("\"Actor\":[{"))
                                {
                                    int startactor = jsonvalue.IndexOf("\"Actor\":[{");
                                    int endactor = jsonvalue.IndexOf("}]");
                                    actorProperties = jsonvalue.Substring(startactor, (endactor - startactor) + 3);
                                    jsonvalue = jsonvalue.Replace(actorProperties, "");
                                    actorProperties = actorProperties.Replace("\"Actor\":[{", "");
                                    actorProperties = actorProperties.Replace("}]", "");
                                }
                                // Cuts the Target array the same way, after both earlier cuts have
                                // been removed.
                                if (jsonvalue.Contains("\"Target\":[{"))
                                {
                                    int starttarget = jsonvalue.IndexOf("\"Target\":[{");
                                    int endtarget = jsonvalue.IndexOf("}]");
                                    targetProperties = jsonvalue.Substring(starttarget, (endtarget - starttarget) + 3);
                                    jsonvalue = jsonvalue.Replace(targetProperties, "");
                                    targetProperties = targetProperties.Replace("\"Target\":[{", "");
                                    targetProperties = targetProperties.Replace("}]", "");
                                }


                                // The count is the number of comma-separated pieces left in the
                                // trimmed text plus one for each array that was cut out. In the
                                // example above, {"A":1,"B":2} splits into 2 pieces and the
                                // ExtendedProperties cut adds 1, giving 3.
                                count = jsonvalue.Split(',').Length;
                                if (extendedProperties != "")
                                {
                                    count = count + 1;
                                }
                                if (actorProperties != "")
                                {
                                    count = count + 1;
                                }
                                if (targetProperties != "")
                                {
                                    count = count + 1;
                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
                        }
                       

                        record["SessionIndex"] = count;
                        record["CurrentDate"] = currentDate;
                        table.Rows.Add(record);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ReturnDataTable", ex.Message);
            }
            return table;
        }

        
        /// <summary>
        /// Adds a SelectedCategories entry to selectedEvents for each checked item: Category is the
        /// list box's Name, Event is the item's Tag and EventDisplayName is its label. It only
        /// appends, so calling it twice for one list box records its checked items twice. An item
        /// with a null Tag, or one not laid out as a Grid with a label and a CheckBox, throws and
        /// is logged on its own.
        /// </summary>
        private void GetFileEvents(ListBox targetListbox)
        {
            try
            {
                foreach (var item in targetListbox.Items)
                {
                    try
                    {

                        Grid grid = (item as ListBoxItem).Content as Grid;
                        if ((((grid.Children[1]) as CheckBox).IsChecked) == true)
                        {
                            AccessText textBlock = (grid.Children[0]) as AccessText;
                            if (textBlock != null)
                            {
                                SelectedCategories selectedObj = new SelectedCategories();
                                selectedObj.Category = targetListbox.Name;
                                selectedObj.Event = (item as ListBoxItem).Tag.ToString();
                                selectedObj.EventDisplayName = textBlock.Text;
                                selectedEvents.Add(selectedObj);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFileEvents", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFileEvents", ex.Message);
            }
        }

        #region Scheduleactivity Code

        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
        }

#endregion

        /// <summary>
        /// Turns a named period into start and end dates, matching names without regard to case.
        /// Any other name returns startValue as the start, and as the end endValue or, when that is
        /// empty, startValue again. Today, yesterday and the seven-day start keep the current time
        /// of day, while the week and month cases give midnight dates. A null condition throws on
        /// ToLower, and the catch hands back startValue and endValue unchanged.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {

                switch (condition.ToLower())
                {
                    case "yesterday":
                        DateTime date1 = DateTime.Now.AddDays(-1);
                        startDate = date1;
                        endDate = date1;
                        break;
                    case "today":
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;
                        break;
                    case "in the last 7 days":
                        DateTime date = DateTime.Now.AddDays(-7);
                        startDate = date;
                        endDate = DateTime.Now.Date;
                        break;
                    case "last week":
                        // Weeks start on Sunday: step back from today to the most recent Sunday,
                        // which is today itself on a Sunday. Last week runs from the Sunday before
                        // that to the Saturday just before it; on a Wednesday that is the Sunday
                        // 10 days back to the Saturday 4 days back.
                        DayOfWeek startOfWeekPast = DayOfWeek.Sunday;
                        DateTime startOfWeekPast1 = DateTime.Today;

                        while (startOfWeekPast1.DayOfWeek != startOfWeekPast)
                            startOfWeekPast1 = startOfWeekPast1.AddDays(-1);
                        //  The start of the week is exactly 7 days ago

                        startDate = startOfWeekPast1.AddDays(-7);
                        endDate = startOfWeekPast1.AddDays(-1);
                        break;
                    case "this week":
                        DayOfWeek startOfWeek = DayOfWeek.Sunday;
                        DateTime startOfWeek1 = DateTime.Today;

                        while (startOfWeek1.DayOfWeek != startOfWeek)
                            startOfWeek1 = startOfWeek1.AddDays(-1);

                        // This week ends six days after its Sunday, on the coming Saturday, even
                        // though those days are still ahead.
                        DateTime endOfWeek = startOfWeek1.AddDays(6);

                        startDate = startOfWeek1;
                        endDate = endOfWeek;
                        break;
                    case "last month":
                        // Last month runs from the first of this month moved back one month to the
                        // day before the first of this month; in March that is February 1 to the
                        // last day of February, whatever its length.
                        DateTime firstOfThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime startDate2 = firstOfThisMonth.AddMonths(-1);
                        DateTime endDate1 = firstOfThisMonth.AddDays(-1);



                        startDate = startDate2;
                        endDate = endDate1;

                        break;
                    case "this month":
                        // DaysInMonth gives the last day, so the range ends on the 28th, 29th,
                        // 30th or 31st as the month requires.
                        startDate2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        endDate1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year,
                                                                                                                        DateTime.Now.Month));


                        startDate = startDate2;
                        endDate = endDate1;

                        break;
                    default:
                        startDate = startValue;
                        if (endValue.HasValue)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                startDate = startValue;
                endDate = endValue;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }
        /// <summary>
        /// Opens the user picker modally with the stored user name and password. If it returns
        /// recipients, entries already in MailboxUsers whose Name equals AccountType, just set to
        /// Users, are collected by address, and the first entry matching each address by name or
        /// SMTP is removed. Then one SelectedUser is added for every recipient that has at least
        /// one address, and Name and EmailAddress end up holding the last one added.
        /// </summary>
        private void btnRefine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserPickerMain uMain = new UserPickerMain(false);
                uMain.blnExternal = true;
                uMain.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                uMain.Owner = System.Windows.Application.Current.MainWindow;
                uMain.UserName = Valuestore.UserName;
                uMain.Password = Valuestore.Password;
                uMain.ShowDialog();
                AccountType = "Users";

                if (uMain.Recipientcollection != null)
                {
                    if (uMain.Recipientcollection.Count > 0)
                    {
                        RecipientCollection = uMain.Recipientcollection;
                        List<string> x_odata = new List<string>();
                        if (MailboxUsers.Count > 0)
                        {
                            foreach (var user in MailboxUsers)
                            {
                                if (user.Name == AccountType)
                                {
                                    x_odata.Add(user.SMTP);
                                }
                            }
                        }
                        foreach (var row in x_odata)
                        {
                            var userselect = row;
                            var res = MailboxUsers.Cast<SelectedUser>().Where(userSelected => userSelected.Name == userselect || userSelected.SMTP == userselect);
                            if (res.ToList().Count > 0)
                            {
                                MailboxUsers.Remove(res.ToList()[0]);
                            }
                        }


                        foreach (var row in uMain.Recipientcollection)
                        {
                            try
                            {
                                string[] users = row.Value;
                                if (users.Length > 0)
                                {
                                    // Only the first address of each recipient is kept; a
                                    // recipient with an empty address array is skipped.
                                    var userlist = new SelectedUser { Name = row.Key, SMTP = users[0] };
                                    Name = row.Key;
                                    EmailAddress = users[0];

                                    MailboxUsers.Add(userlist);
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefine_Click", ex.Message);
                            }

                        }
                    }
                }
                uMain = null;

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefine_Click", ex.Message);
            }
        }

        private void Expander_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void Expander_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Expander_MouseEnter(object sender, MouseEventArgs e) 
        {
        }

        private void Expander_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Reruns the collector. On OK, its table replaces actualTable instead of merging into it,
        /// the category and date fields are replaced too, and the view reloads; a cancelled dialog
        /// keeps the current results.
        /// </summary>
        private void btnNewSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
          
                AuditDataColletor auditDataColletor = new AuditDataColletor();
                auditDataColletor.Owner = parentWindowFromUi;
                bool? intResult = auditDataColletor.ShowDialog();
                if (intResult == true)
                {
                    selectedCategories = auditDataColletor.selectedCategories;
                    actualTable = auditDataColletor.virtualOutput;
                    GetDateTable = auditDataColletor.dtdateValue;
                    DateConditionText = auditDataColletor.DateRangeText;
                    StartRange = auditDataColletor.sdformatstart;
                    EndRange = auditDataColletor.sdformatend;
                    btnShowResults_Click();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnNewSearch_Click", ex.Message);
            }
        }

        /// <summary>
        /// Starts a fresh load: the static AuditFilterQuery and filterConditions are emptied first,
        /// so conditions from an earlier filter do not carry into this load, and then ShowResults
        /// runs.
        /// </summary>
        private void btnShowResults_Click()
        {
            try
            {
                FrmDisplay.AuditFilterQuery = string.Empty;
                filterConditions.Clear();
                ShowResults();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnShowResults_Click", ex.Message);
            }
        }
        /// <summary>
        /// Loads only when a profile exists for the current user; otherwise nothing changes. It
        /// reads the database settings for the current tenant from an XML file under the log folder
        /// into a local dbType, which stays 0 unless the read sets it, and then calls LoadFromDB
        /// with getAllCategories and the selected date range.
        /// </summary>
        private void ShowResults()
        {
            try
            {
                short dbType = 0;
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {

                    DatabaseSettings dbSetting = new DatabaseSettings();
                    string loggingPath = Common.getLogFOlder();
                    // The settings file is ServerSettings.XML inside a fixed subfolder of the log
                    // folder.
                    string tmpXMLPath = string.Format(@"{0}\{1}\{2}.XML", loggingPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    // Set DB variables
                    string dbServerName = string.Empty;
                    string dbCatelog = string.Empty;
                    string sqlAuthenticationType = string.Empty;
                    short dbAuthType = 0;
                    // dbType here is the local declared above, not the field of the same name; it
                    // is passed by ref and overwritten from the XML along with the server, catalog
                    // and authentication values.
                    dbSetting.GetSqlServerSettingsFromXML(tmpXMLPath, ref dbAuthType, ref dbServerName, ref dbCatelog, ref sqlAuthenticationType, ref dbType, Valuestore.TenantName);

                    try
                    {
                    
                            LoadFromDB(getAllCategories, dbType, selectedStartTime, selectedEndDateTime);
                        
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ShowResults", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ShowResults", ex.Message);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {           
        }

        /// <summary>
        /// Runs the collection task modally for all fourteen list box keys over the stored Between
        /// range and the events in selectedEvents. It then takes the runner's selected categories
        /// and reloads. The reload happens whatever the dialog's result, and because LoadFromDB
        /// merges, the loaded rows join those already in actualTable.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataCollectorTaskRunner dcTaskRunner = new DataCollectorTaskRunner();
                dcTaskRunner.Generate = true;
                dcTaskRunner.selectedDateOption = "Between";
                dcTaskRunner.fromDate = selectedStartTime;
                dcTaskRunner.endDate = selectedEndDateTime;
                dcTaskRunner.allListBoxNames = new string[] { "lstAuditFile", "lstAuditSharing", "lstAuditSync", "lstAuditSPAdmin", "lstAuditMailbox", "lstAuditUser", "lstAuditGroup", "lstAuditApplication", "lstAuditRole", "lstAuditDirectory", "lstAuditMicrosoftTeam", "lstAuditeDiscovery", "lstAuditFolder", "lstAuditSitePermission" }.ToList<string>();
                dcTaskRunner.selectedEvents = selectedEvents;
                dcTaskRunner.ShowDialog();
                selectedCategories = dcTaskRunner.selectedCategories;
                btnShowResults_Click();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click", ex.Message);
            }
        }


        /// <summary>
        /// Sorts lstFileActivities by the clicked header's Tag, the caption LoadFromDB stored
        /// there. A click on the header already sorted ascending switches it to descending; any
        /// other click, including one on a new column, sorts ascending. Example: clicking User Id
        /// three times gives ascending, then descending, then ascending. The old arrow and sort
        /// descriptions are removed first, so only one column sorts at a time.
        /// </summary>
        private void Sorting_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "Sorting_Click";
            try
            {
                System.Windows.Controls.GridViewColumnHeader column = sender as System.Windows.Controls.GridViewColumnHeader;
                string strBinding = column.Tag.ToString();
                if (listViewSortCol != null)
                {
                    AdornerLayer oldSortLayer = AdornerLayer.GetAdornerLayer(listViewSortCol);
                    if (oldSortLayer != null)
                    {
                        oldSortLayer.Remove(listViewSortAdorner);
                    }
                    lstFileActivities.Items.SortDescriptions.Clear();

                }
                ListSortDirection newDir = System.ComponentModel.ListSortDirection.Ascending;
                // On the very first click listViewSortCol is null, so the comparison fails before
                // listViewSortAdorner, still null, is read; after that the two fields are always
                // set together.
                if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                {
                    newDir = System.ComponentModel.ListSortDirection.Descending;
                }
                listViewSortCol = column;
                listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
                AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
                lstFileActivities.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription(strBinding, newDir));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }
    }
}
