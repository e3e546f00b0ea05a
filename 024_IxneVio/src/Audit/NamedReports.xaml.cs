/*
 * Loads and shows one named audit report in a WPF control. The caller sets the report category and
 * name, then calls LoadContent, which chooses which toolbar panels are visible, calls a
 * category-specific method and passes selectedEvents to RunNamedReport. RunNamedReport reads the
 * database type from the tenant's server settings XML, collects audit table names from an Access,
 * SQL Server or SQLite store, turns the picked date range into yyyy-MM-dd strings, and hands off
 * to loadfromdb, which starts the load through a ProcessStatusUpdater with a progress bar. The
 * export and filter buttons both work on the table bound to lstFileActivities, drop a fixed set of
 * internal columns, and open the modal AuditExport or AuditFilter windows. State passes through
 * instance fields such as selectedEvents, sqlTableList and the date strings, and through static
 * fields of other windows that hold the user's date choices. The expected order is: set the two
 * selection fields, call LoadContent, then use the buttons.
 */
using Microsoft.SharePoint.Client;
using MailSuite.Support;
using IxneVio;
using Pelvera.Office.Application.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Exception = System.Exception;
using DataTable = System.Data.DataTable;

namespace IxneVio.Audit
{
    public partial class NamedReports : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Category key that LoadContent matches exactly and case-sensitively against the switch
        /// labels; it must be set before LoadContent. A value that matches no label runs no
        /// category method, but RunNamedReport still runs with whatever selectedEvents already
        /// holds.
        /// </summary>
        public string SelectedNamedReportCategory = string.Empty;
        /// <summary>
        /// Report key that drives panel visibility in LoadContent, the date-source branch and the
        /// SharePointtbl-only table filter in RunNamedReport, and the special export titles. Every
        /// comparison is exact, case-sensitive string equality.
        /// </summary>
        public string SelectedNameReportName = string.Empty;

        /// <summary>
        /// Module label passed to every error-log write in this class, together with the method
        /// name and the exception message.
        /// </summary>
        string ModuleName = "IxneVio.Audit_NamedReports";

        public List<string> FileSelectedEvents = new List<string>();
        public List<String> selectedCategories = new List<string>();

        private ClientContext context = null;
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;
        private ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        private ProcessStatusUpdater objStatusUpdaterloaddb = new ProcessStatusUpdater(false);
        private ProcessStatusUpdater objStatusUpdaterloaduser = new ProcessStatusUpdater(false);
        /// <summary>
        /// Table names gathered by RunNamedReport from the chosen store. If no connection opens, it
        /// stays null or keeps the previous run's list, and it is passed to loadfromdb either way.
        /// </summary>
        private List<string> sqlTableList = null;
        public List<string> selectedColumns = new List<string>();
        DataTable actualTable = new DataTable();
        /// <summary>
        /// Report start date as a string; RunNamedReport overwrites it with a yyyy-MM-dd value, and
        /// btnExport_Click sends that value to the export as the start date.
        /// </summary>
        public string selectedStartTime = DateTime.Now.ToShortDateString();
        /// <summary>
        /// Report end date string; after RunNamedReport it lies one day past the chosen end, in
        /// yyyy-MM-dd form, and that shifted value is what the export receives.
        /// </summary>
        public string selectedEndDateTime = DateTime.Now.ToShortDateString();
        DateTime selectedstartdate = DateTime.Now;
        DateTime selectedenddate = DateTime.Now;
        /// <summary>
        /// Events whose data is shown; LoadContent passes this list to RunNamedReport, and the
        /// export and filter buttons make one pass per entry.
        /// </summary>
        private List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        private DataTable virtualOutput = new DataTable();
        public List<string> selectedUserids = new List<string>();
        public int TopMailboxUser = 10;
        public int TopFileUser = 10;
        public string AggregatedDate = string.Empty;
        static private bool isProcessEnded = false;
        NormeBex.FrmStatus objfrmStatus = new NormeBex.FrmStatus();
        bool namedQueryReport = false;
        public string DtTextRange = string.Empty;
        private DataTable dtdateValue = new DataTable();
        private DateTime startsampledate = DateTime.Now;
        private DateTime endsampledate = DateTime.Now;
        private FrmDisplay objfrmdis = new FrmDisplay(false);
        /// <summary>
        /// Keep the start and end as picked in the selection window, before any "Today" or
        /// "Yesterday" adjustment and before the one-day shift at the end of RunNamedReport.
        /// </summary>
        private string daterangestart = DateTime.Now.ToShortDateString();
        private string daterangeend = DateTime.Now.ToShortDateString();
        /// <summary>
        /// Copied from the dateValue text when exporting and sent as the export's database date.
        /// </summary>
        private string exportDateDb = string.Empty;
        /// <summary>
        /// Compared with the literal "true" when titling a Users Activity export; inActiveUsers is
        /// compared with "true" and "false" for the Active or Inactive Users title, and any other
        /// value leaves the title empty.
        /// </summary>
        private string usersactivity = string.Empty;
        Dictionary<string, dictcollection> tempValuesColl = new Dictionary<string, dictcollection>();
        List<string> collectAllRecipients = new List<string>();
        private string inActiveUsers = string.Empty;
        private string sitevisit = string.Empty;
        List<dictcollection> sortedCol = new List<dictcollection>();
        DataTable tblsorted = new DataTable();
        /// <summary>
        /// Filled through a ref argument by GetSqlServerSettingsFromXML. It is compared with
        /// DBSource values to choose Access, SQL Server or, for any other value, SQLite.
        /// </summary>
        private short dbType = 0;
        private int countdays = 0;

        internal Grid totalGrid;
        internal Grid grdListReports;
        internal Button btnListReports;
        internal TextBlock txtLeadingG;
        internal TextBlock txtListReports;
        internal TextBlock txtTrailingG;
        internal Grid grdHide;
        internal GridSplitter grdSplit;
        internal Grid toolbarPanel1;
        internal StackPanel dtrangepannel;
        internal AccessText namedtrange;
        internal AccessText dtRangeValue;
        internal StackPanel eventPanel;
        internal ComboBox lstOfEvents;
        internal StackPanel activeuserpanel;
        internal RadioButton rdbinactiveUsers;
        internal RadioButton rdbactiveUsers;
        internal StackPanel topUsesPanel;
        internal TextBox txtTopUsersCount;
        internal Button btnRefreshColumns1;
        internal StackPanel pnlSummarySettings;
        internal ComboBox drpSummarize;
        internal ComboBoxItem cmbItem15Min;
        internal ComboBoxItem cmbItem30Min;
        internal ComboBoxItem cmbItem60Min;
        internal ComboBoxItem cmbItemDay;
        internal ComboBoxItem cmbItemDayOfWeek;
        internal ComboBoxItem cmbItemWeek;
        internal ComboBoxItem cmbItemMonth;
        internal Button btnLoadSummarize;
        internal ComboBox cmbSelectEvents;
        internal Button btnSelectEvents;
        internal DockPanel pnlChartType;
        internal ComboBox drpChartType;
        internal Button btnChartType;
        internal DockPanel exportPanel;
        internal StackPanel pnlSummarizeOption;
        internal RadioButton rdbTableView;
        internal RadioButton rdbSummaryView;
        internal Button btnExport;
        internal Grid grid;
        internal StackPanel charttopuserReport;
        internal System.Windows.Controls.DataVisualization.Charting.Chart chartNamedReports;
        internal TextBlock emptyTextBlock;
        internal ListView lstFileActivities;
        internal GridView objFileGrid;
        internal Grid grdSummary;
        internal System.Windows.Controls.DataVisualization.Charting.Chart chartSummaryReports;
        internal Grid grdTableDetails;
        internal StackPanel noOfEventsPanel;
        internal AccessText eventTitle;
        internal AccessText eventCount;
        internal DockPanel dPanel;
        internal AccessText collectionTimeTitle;
        internal AccessText dateValue;

        /// <summary>
        /// Builds the control and only stores queryReport. Before any report is loaded, the
        /// summarize list is set to its third entry and the chart type list to its first.
        /// </summary>
        public NamedReports(bool queryReport)
        {
            InitializeComponent();
            this.emptyTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            namedQueryReport = queryReport;
            drpSummarize.SelectedIndex = 2;
            drpChartType.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads the report named by SelectedNameReportName in category
        /// SelectedNamedReportCategory, so both fields must be set first. Panel visibility is set
        /// outside the try block, so it applies even when the load fails. Any exception from the
        /// category method or RunNamedReport is logged and not rethrown.
        /// </summary>
        public void LoadContent()
        {
            string funcname = "LoadContent";

            // Reports in this list hide the event picker; every other report name shows it.
            if (SelectedNameReportName == "AuditFolder8"
                || SelectedNameReportName == "AuditFolder9"
                || SelectedNameReportName == "AuditSite6"
                || SelectedNameReportName == "AuditFolder8SP"
                || SelectedNameReportName == "AuditFolder9SP"
                || SelectedNameReportName == "AuditSite6SP"
                || SelectedNameReportName == "Auditmailbox6"
                || SelectedNameReportName == "AuditUser5"
                || SelectedNameReportName == "AuditGroup3"
                || SelectedNameReportName == "AuditRole3"
                || SelectedNameReportName == "AuditUser6"
                || SelectedNameReportName == "AuditUser7"
                || SelectedNameReportName == "AuditUser10"
                || SelectedNameReportName == "AuditsiteAdministrationSP4"
                || SelectedNameReportName == "AuditsiteAdministrationSP5"
                || SelectedNameReportName == "AuditsiteAdministration5"
                || SelectedNameReportName == "AuditsiteAdministrationSP6"
                || SelectedNameReportName == "AuditsiteAdministration7"
                || SelectedNameReportName == "AuditsiteAdministration4"
                || SelectedNameReportName == "AuditUser8"
                || SelectedNameReportName == "AuditUser9"
                || SelectedNameReportName == "AuditSharing6"
                || SelectedNameReportName == "AuditSharing6SP")
            {
                eventPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                eventPanel.Visibility = System.Windows.Visibility.Visible;
            }

            // These top-N reports swap the event-count panel for the top-users panel and its count
            // box. AuditFolder8 is hidden from the event picker above but still shows the
            // event-count panel here.
            if (SelectedNameReportName == "AuditFolder9"
                 || SelectedNameReportName == "AuditSite6"
                 || SelectedNameReportName == "AuditFolder9SP"
                 || SelectedNameReportName == "AuditSite6SP"
                 || SelectedNameReportName == "Auditmailbox6"
                 || SelectedNameReportName == "AuditUser5"
                 || SelectedNameReportName == "AuditGroup3"
                 || SelectedNameReportName == "AuditRole3")
            {
                this.noOfEventsPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.topUsesPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.topUsesPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.noOfEventsPanel.Visibility = System.Windows.Visibility.Visible;
            }

            try
            {
                // Plain and SP variants share a handler, and casing is mixed (for example
                // "compliance folder sp" beside "folders activity SP"), so callers must pass the
                // exact spelling.
                switch (SelectedNamedReportCategory)
                {
                    case "compliance folder":
                    case "compliance folder sp":
                        FolderActivities();
                        break;
                    case "foldersin activity":
                    case "folders activity SP":
                        FoldersInteractiveModeActivity();
                        break;
                    case "compliance site":
                    case "compliance site sp":
                        SiteActivities();
                        break;
                    case "compliance administration":
                    case "compliance administration SP":
                        AuditSiteAdministarionActivities();
                        break;
                    case "compliance application":
                        UserAdminActivities();
                        break;
                    case "compliance mailbox":
                        MailboxActivities();
                        break;
                    case "compliance user":
                        UserActivities();
                        break;
                    case "compliance group":
                        GroupActivities();
                        break;
                    case "compliance role":
                        RoleActivities();
                        break;
                    case "sharing access request":
                    case "sharing access request sp":
                        SharingActivities();
                        break;
                    case "compliance microsoft teams":
                        MicrosoftTeamsActivities();
                        break;
                    case "compliance edisovery activity":
                        eDiscoveryActivities();
                        break;
                    case "compliance Synchronization folder":
                        SynchronizationActivities();
                        break;
                }


                // Runs after the switch for every category, including one that matched no case.
                RunNamedReport(selectedEvents);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal that the report did not
                // load.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, funcname, ex.Message);
            }
        }

        /// <summary>
        /// Exports the table bound to lstFileActivities through a modal AuditExport window, with
        /// one ExportDetails entry titled from the selected event names. Each loop pass rebuilds dt
        /// from the same view, so the export holds the view's current rows minus internal columns,
        /// and category comes from the last selected event. With no selected events, dt stays null
        /// and the title becomes "Specfied Activities".
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string funcname = "btnExport_Click";
            string category = string.Empty;
            string name = string.Empty;
            string names = string.Empty;
            List<string> eventDisplayCategory = new List<string>();
            try
            {
                AuditExport ae = new AuditExport();

                ae.dbToExport = new List<ExportDetails>();

                // Internal audit columns stripped before export. Because of the Contains check,
                // repeated entries and columns absent from the table are skipped instead of
                // raising.
                string[] colstoRemove1 = { "category",
                    "tenantname","operationsarray","result index","result count","identity","sessionindex","current date","creationtime","id","operationss","organizationid","recordtype","userkey","usertype","version","workload","clientip","userid","eventsource","listitemuniqueid","site","useragent","webid","azureactivedirectoryeventtype","actorcontextid","intersystemsid","intrasystemid","targetcontextid","currentdate","collecteddate","creation date","userarray","useragent" };

                DataTable dt = null;
                string addname = string.Empty;
                foreach (SelectedCategories evClass in selectedEvents)
                {
                    addname = evClass.EventDisplayName;
                    category = this.GetCategoryName(evClass.Category);


                    // ToTable copies the view's rows, as the view filters and sorts them, into a
                    // new DataTable, so removing columns below does not change the grid.
                    dt = (this.lstFileActivities.ItemsSource as DataView).ToTable();
                    try
                    {
                        foreach (string s in colstoRemove1)
                        {
                            try
                            {
                                // DataColumnCollection looks names up without regard to case when
                                // there is no exact-case match, so columns such as "Id" or
                                // "UserId" are removed as well.
                                if (dt.Columns.Contains(s))
                                {
                                    dt.Columns.Remove(s);
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, funcname, ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, funcname, ex.Message);
                    }

                    // One display name per selected event; the count of this list chooses the
                    // title format below.
                    eventDisplayCategory.Add(addname);
                }

                // For Site Administration, one to three event names are joined with " and ", so
                // events "A" and "B" give "A and B". For any other count, the title comes from the
                // report name and the string flags, and stays empty when none of those cases
                // applies.
                if (category == "Site Administration activities")
                {
                    if (eventDisplayCategory.Count == 2)
                    {
                        names = eventDisplayCategory[0].ToString() + " and " + eventDisplayCategory[1].ToString();

                    }
                    else if (eventDisplayCategory.Count == 1)
                    {
                        names = eventDisplayCategory[0].ToString();
                    }
                    else if (eventDisplayCategory.Count == 3)
                    {
                        names = eventDisplayCategory[0].ToString() + " and " + eventDisplayCategory[1].ToString() + " and " + eventDisplayCategory[2].ToString();
                    }
                    else
                    {
                        // Report-specific titles, used only when the event count is zero or above
                        // three.
                        if (SelectedNameReportName == "AuditsiteAdministrationSP4" || SelectedNameReportName == "AuditsiteAdministration4")
                        {
                            if (inActiveUsers == "true")
                            {
                                names = "Inactive Users";
                            }
                            else if (inActiveUsers == "false")
                            {
                                names = "Active Users";
                            }
                        }
                        else if (SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministration5")
                        {
                            if (usersactivity == "true")
                            {
                                names = "Users Activity";
                            }
                        }
                        else if (SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                        {
                            names = "Site Visits";
                        }
                    }
                }
                else
                {
                    // Other categories join names the same way, but four or more events, or none,
                    // fall back to the fixed "Specfied Activities" title.
                    if (eventDisplayCategory.Count == 2)
                    {
                        names = eventDisplayCategory[0].ToString() + " and " + eventDisplayCategory[1].ToString();

                    }
                    else if (eventDisplayCategory.Count == 1)
                    {
                        names = eventDisplayCategory[0].ToString();
                    }
                    else if (eventDisplayCategory.Count == 3)
                    {
                        names = eventDisplayCategory[0].ToString() + " and " + eventDisplayCategory[1].ToString() + " and " + eventDisplayCategory[2].ToString();
                    }
                    else
                    {
                        names = "Specfied Activities";
                    }
                }

                // The collection-date text shown in the window is recorded as the export's
                // database date.
                exportDateDb = dateValue.Text;

                // Only one entry is added per click, however many events are selected.
                ae.dbToExport.Add(new ExportDetails
                {
                    CategoryHeaders = category,
                    CategoryName = names,
                    categoryTable = dt,
                    startDated = selectedStartTime,
                    endDated = selectedEndDateTime,
                    dbdated = exportDateDb,
                });



                // Owned by the hosting window so the dialog stays above it; ShowDialog blocks
                // until the export window closes.
                ae.Owner = Window.GetWindow(this);
                ae.ShowDialog();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, funcname, ex.Message);
            }
        }

        /// <summary>
        /// Opens the modal AuditFilter window with the current column list and report name. The
        /// conditions come back through the static AuditViewer.filterConditions list, not a return
        /// value. ShowResults runs only when that list is non-empty after the window closes;
        /// otherwise the view is left as it was.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            string funcname = "btnFilter_Click";

            try
            {
                // The column list is built now, from the table bound at the moment of the click.
                AuditFilter af = new AuditFilter(GetSelectedColumnDetails(), SelectedNameReportName);
                string category = string.Empty;

                af.Owner = Window.GetWindow(this);

                af.ShowDialog();

                if (AuditViewer.filterConditions.Count > 0)
                {
                    ShowResults();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, funcname, ex.Message);
            }
        }

        /// <summary>
        /// Lists the filterable columns of the table bound to lstFileActivities for each selected
        /// event, giving each column's name and the full name of its .NET type. Every event gets
        /// the same column set, since all read the one bound view. An event whose step throws is
        /// logged and left out, and the result (possibly empty) is always returned rather than
        /// thrown.
        /// </summary>
        private List<FilterColumnInformation> GetSelectedColumnDetails()
        {
            List<FilterColumnInformation> result = new List<FilterColumnInformation>();

            // Same hidden-column idea as the export; here column names are lowercased before
            // lookup, so the check matches these lowercase entries in any casing.
            string[] colstoRemove1 = { "category",
                    "tenantname","operationsarray","result index","result count","identity","sessionindex","current date","creationtime","id","operation","organizationid","recordtype","userkey","usertype","version","workload","clientip","userid","eventsource","listitemuniqueid","site","useragent","webid","azureactivedirectoryeventtype","actorcontextid","intersystemsid","intrasystemid","targetcontextid","currentdate","collecteddate","creation date","userarray","useragent" };

            try
            {
                foreach (SelectedCategories evClass in selectedEvents)
                {
                    try
                    {
                        string category = this.GetCategoryName(evClass.Category);

                        // The as-cast yields null when ItemsSource is not a DataView; ToTable then
                        // throws, and the catch below skips this event.
                        DataView dataView = this.lstFileActivities.ItemsSource as DataView;
                        List<ColumnInfo> information = new List<ColumnInfo>();

                        DataTable dt = dataView.ToTable();
                        if (dt != null)
                        {
                            foreach (DataColumn dc in dt.Columns)
                            {
                                // For example, "UserId" lowercases to "userid", which is in the
                                // list, so it is left out; "ObjectId" is kept with its original
                                // casing and a type name such as System.String.
                                if (!colstoRemove1.Contains(dc.ColumnName.ToLower()))
                                {
                                    information.Add(new ColumnInfo
                                    {
                                        ColumnName = dc.ColumnName,
                                        ColumnType = dc.DataType.FullName,
                                    });
                                }
                            }
                        }

                        // Records the raw evClass.Category value, not the display name from
                        // GetCategoryName.
                        result.Add(new FilterColumnInformation
                        {
                            CategoryName = evClass.Category,
                            ColumnInformation = information,
                        });
                    }
                    catch (Exception ex)
                    {
                        // Errors for one event are logged and the loop moves on to the next.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedColumnDetails", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedColumnDetails", ex.Message);
            }

            return result;
        }

        private void btnListReports_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnListReports_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void btnListReports_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void chkSubItems(object sender, RoutedEventArgs e)
        {

        }

        private void cmdTabItemCloseButton1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void lstAuditFile_LeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void uncheckSubItems(object sender, RoutedEventArgs e)
        {

        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Finds the audit tables to read, fixes the date range, then starts the load. The database
        /// type comes from the tenant's server settings XML and selects one of three stores: an
        /// Access .mdb, a SQL Server report database, or, for any other type value, a SQLite file.
        /// The start and end strings are written back to the instance fields before loadfromdb
        /// receives them. Any exception, including a date that fails to parse, is logged and stops
        /// the run before loadfromdb.
        /// </summary>
        private void RunNamedReport(List<SelectedCategories> selectedevent)
        {
            try
            {
                SqlDataReader reader = null;
                SPOnlineReporter.DatabaseSettings dbsetting = new SPOnlineReporter.DatabaseSettings();
                string path = MailSuite.Support.Common.getLogFOlder();
                // The settings file is ServerSettings.XML in a fixed settings subfolder of the log
                // folder.
                string Filepath = string.Format("{0}\\{1}\\{2}.XML", path, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                string userName = string.Empty;
                string password = string.Empty;
                short Authentication = 0;

                // Fills dbType, a field, so the value persists after this call, along with the
                // server, user, password and authentication outputs. The SQL Server branch below
                // connects with the values held in Valuestore instead.
                dbsetting.GetSqlServerSettingsFromXML(Filepath, ref Authentication, ref serverName, ref userName, ref password, ref dbType, MailSuite.Support.Valuestore.TenantName);
                if (dbType == (short)DBSource.Access)
                {
                    System.Data.SqlClient.SqlConnection SQLCon = null;
                    OleDbConnection AccessCon = null;
                    SQLiteConnection sqliteConnection = null;

                    // The file path is built from the folder holding Valuestore.accessdblocation,
                    // then an AuditDB subfolder, then GetAllValues2_ plus the tenant name; for
                    // tenant T that gives ...\AuditDB\GetAllValues2_T.mdb.
                    string path1 = System.IO.Path.GetDirectoryName(MailSuite.Support.Valuestore.accessdblocation);
                    string initcategory = "GetAllValues2";
                    string readerdbpath = path1 + "\\" + "AuditDB" + "\\" + initcategory + "_" + MailSuite.Support.Valuestore.TenantName + ".mdb";

                    // The store type passed here is Access, matching the .mdb path, and only
                    // the Access connection is checked below, so the list is filled only when
                    // AccessCon comes back open.
                    if ((MailSuite.Support.Common.OpenSQLConnection(String.Empty, String.Empty, String.Empty, 0, String.Empty, out SQLCon, out AccessCon, out sqliteConnection, (short)DBSource.Access, "CreateAuditReportTables", readerdbpath))) // sqlCon is an opened connection
                    {
                        if (AccessCon != null && AccessCon.State == System.Data.ConnectionState.Open)
                        {
                            // The Access branch keeps every table name, with no report-specific
                            // filter.
                            List<string> TableList = MailSuite.Support.Common.GetAllTableNamesinDB(SQLCon, AccessCon, sqliteConnection, 0);

                            // A fresh list on each successful open replaces any earlier run's
                            // names.
                            sqlTableList = new List<string>();

                            foreach (string table in TableList)
                            {
                                sqlTableList.Add(table);
                            }
                        }
                    }
                }
                else if (dbType == (short)DBSource.Sqlserver)
                {
                    System.Data.SqlClient.SqlConnection SQLCon = null;
                    OleDbConnection AccessCon = null;
                    SQLiteConnection sqliteConnection = null;

                    // The database name is derived from the tenant name by GetReportDataBaseName.
                    string readerDbname = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, String.Empty);

                    // Connects with the Valuestore server, user, password and authentication to
                    // the tenant's report database; the list is filled only when SQLCon comes back
                    // open.
                    if ((MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, readerDbname, out SQLCon, out AccessCon, out sqliteConnection, (short)DBSource.Sqlserver, String.Empty, String.Empty))) // sqlCon is an opened connection
                    {
                        //SQL COMMAND
                        if (SQLCon != null && SQLCon.State == System.Data.ConnectionState.Open)
                        {
                            // Lists tables that have a Workload column, sorted by name.
                            // INFORMATION_SCHEMA.COLUMNS has one row per column, so each such
                            // table appears once.
                            SqlCommand nCmd = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", SQLCon);
                            reader = nCmd.ExecuteReader();
                            nCmd.Dispose();

                            sqlTableList = new List<string>();

                            // Site Administration reports read only the SharePoint table, so only
                            // the exact name "SharePointtbl" is kept; other reports keep every
                            // returned name.
                            if (SelectedNameReportName == "AuditsiteAdministrationSP4"
                                || SelectedNameReportName == "AuditsiteAdministrationSP5"
                                || SelectedNameReportName == "AuditsiteAdministration5"
                                || SelectedNameReportName == "AuditsiteAdministrationSP6"
                                || SelectedNameReportName == "AuditsiteAdministration4"
                                || SelectedNameReportName == "AuditsiteAdministration7")
                            {
                                try
                                {
                                    while (reader.Read())
                                    {
                                        // The static object.Equals compares the boxed string with
                                        // "SharePointtbl" using string equality, which is exact
                                        // and case-sensitive.
                                        if (Equals(reader[0], "SharePointtbl"))
                                        {
                                            sqlTableList.Add(reader[0].ToString());
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RunNamedReport", ex.Message);
                                }
                            }
                            else
                            {
                                // Reports outside Site Administration keep every table that has a
                                // Workload column.
                                while (reader.Read())
                                {
                                    sqlTableList.Add(reader[0].ToString());
                                }
                            }
                        }
                    }

                }
                else
                {
                    System.Data.SqlClient.SqlConnection SQLCon = null;
                    OleDbConnection AccessCon = null;
                    SQLiteConnection sqliteConnection = null;

                    string path1 = System.IO.Path.GetDirectoryName(MailSuite.Support.Valuestore.accessdblocation);
                    string initcategory = "GetAllValues2";
                    // Same path rule as the Access branch, with a .sqlite extension.
                    string readerdbpath = path1 + "\\" + "AuditDB" + "\\" + initcategory + "_" + MailSuite.Support.Valuestore.TenantName + ".sqlite";

                    // Opens the SQLite file with the same "CreateAuditReportTables" label as the
                    // Access branch.
                    if ((MailSuite.Support.Common.OpenSQLConnection(string.Empty, String.Empty, String.Empty, 0, String.Empty, out SQLCon, out AccessCon, out sqliteConnection, (short)DBSource.SQLite, "CreateAuditReportTables", readerdbpath))) // sqlCon is an opened connection
                    {
                        // The list is rebuilt only when the SQLite connection comes back open.
                        if (sqliteConnection != null && sqliteConnection.State == System.Data.ConnectionState.Open)
                        {
                            sqlTableList = new List<string>();

                            List<string> TableList = MailSuite.Support.Common.GetAllTableNamesinDB(SQLCon, AccessCon, sqliteConnection, (short)DBSource.SQLite);
                            // Same SharePointtbl-only rule as the SQL Server branch, matched
                            // exactly and case-sensitively.
                            if (SelectedNameReportName == "AuditsiteAdministrationSP4"
                               || SelectedNameReportName == "AuditsiteAdministrationSP5"
                               || SelectedNameReportName == "AuditsiteAdministration5"
                               || SelectedNameReportName == "AuditsiteAdministrationSP6"
                               || SelectedNameReportName == "AuditsiteAdministration4"
                               || SelectedNameReportName == "AuditsiteAdministration7")
                            {
                                foreach (string table in TableList)
                                {
                                    try
                                    {
                                        if (table == "SharePointtbl")
                                        {
                                            sqlTableList.Add(table);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RunNamedReport", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                foreach (string table in TableList)
                                {
                                    sqlTableList.Add(table);
                                }
                            }
                        }
                    }
                }

                // Each report family reads its dates and range label from static fields of the
                // window where the user picked them, and daterangestart and daterangeend keep
                // those raw values. "Today" resets the start to now and the end to tomorrow.
                // "Yesterday" keeps the start and moves the end: to tomorrow in this, the sharing
                // and the user-date branches, but to now in the top-file, group, role and user
                // branches.
                if (SelectedNameReportName == "AuditFolder8" || SelectedNameReportName == "AuditFolder8SP")
                {
                    DtTextRange = EventUserSelection.cmbcondition;
                    selectedStartTime = EventUserSelection.selectedStartTime.ToString();
                    selectedEndDateTime = EventUserSelection.selectedEndDateTime.ToString();

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    // On day D with "Today", the start becomes D and the end D+1 here; the shift
                    // at the end of this method then turns the end string into D+2.
                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditSharing6" || SelectedNameReportName == "AuditSharing6SP")
                {
                    selectedStartTime = SharingAccessActivities.selectedStartTime.ToString();
                    selectedEndDateTime = SharingAccessActivities.selectedEndDateTime.ToString();
                    DtTextRange = SharingAccessActivities.sharingcmbname;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditFolder9" || SelectedNameReportName == "AuditFolder9SP")
                {
                    selectedStartTime = TopFileActivities.selectedStartTime.ToString();
                    selectedEndDateTime = TopFileActivities.selectedEndDateTime.ToString();
                    DtTextRange = TopFileActivities.foldcmbname;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        // Here "Yesterday" ends at now, so after the one-day shift below the end
                        // string is D+1 rather than D+2.
                        selectedEndDateTime = DateTime.Now.ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditGroup3")
                {
                    selectedStartTime = TopGroupActivities.selectedStartTime.ToString();
                    selectedEndDateTime = TopGroupActivities.selectedEndDateTime.ToString();
                    DtTextRange = TopGroupActivities.groupcmbname;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditRole3")
                {
                    selectedStartTime = TopRoleActivities.selectedStartTime.ToString();
                    selectedEndDateTime = TopRoleActivities.selectedEndDateTime.ToString();
                    DtTextRange = TopRoleActivities.Rolecmbname;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditUser5")
                {
                    selectedStartTime = TopUserActivities.selectedStartTime.ToString();
                    selectedEndDateTime = TopUserActivities.selectedEndDateTime.ToString();
                    DtTextRange = TopUserActivities.usercmbname;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.ToString();
                    }
                }
                else if (SelectedNameReportName == "AuditUser6" || SelectedNameReportName == "AuditUser8" || SelectedNameReportName == "AuditUser9" || SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministration5" || SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                {
                    // Shared by the user-date reports and three Site Administration reports.
                    // Reports that match none of these branches, such as AuditSite6 or
                    // AuditsiteAdministration4, keep whatever the date fields already hold.
                    selectedStartTime = UserDateSelection.selectedStartTime.ToString();
                    selectedEndDateTime = UserDateSelection.selectedEndDateTime.ToString();
                    DtTextRange = UserDateSelection.cmbdatecondition;

                    daterangestart = selectedStartTime.ToString();
                    daterangeend = selectedEndDateTime.ToString();

                    if (DtTextRange == "Today")
                    {
                        selectedStartTime = DateTime.Now.ToString();
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                    else if (DtTextRange == "Yesterday")
                    {
                        selectedEndDateTime = DateTime.Now.AddDays(1).ToString();
                    }
                }

                // Only a null start or end skips normalization. DateTime.Parse reads the strings
                // with the current culture, the same culture ToString used to write them.
                if (selectedStartTime != null && selectedEndDateTime != null)
                {
                    // Keeps only the date part in yyyy-MM-dd; any time of day is dropped.
                    selectedStartTime = DateTime.Parse(selectedStartTime).ToString("yyyy-MM-dd");
                    // The end moves one day forward before formatting, so a chosen end on day D
                    // becomes the string for D+1. The result is written back to the field, so
                    // btnExport_Click exports this shifted end.
                    selectedEndDateTime = DateTime.Parse(selectedEndDateTime).AddDays(1).ToString("yyyy-MM-dd");
                }

                // Passes sqlTableList even when it is null because no store connection opened.
                loadfromdb(selectedevent, sqlTableList, selectedStartTime, selectedEndDateTime);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RunNamedReport", ex.Message);
            }
        }

        /// <summary>
        /// Starts the table load through a new ProcessStatusUpdater. The load itself is done by
        /// objStatusUpdaterloaddb_ProcessStart, which this method wires to the updater's
        /// ProcessStart event.
        /// </summary>
        private void loadfromdb(List<SelectedCategories> selectedevents1, List<string> sqlTableLists1, string selectedStartTime1, string selectedEndDateTime1)
        {

            // Each call creates a new updater that replaces the one from the field initializer or
            // a previous call, so the handler below is attached only to this new instance.
            objStatusUpdaterloaddb = new ProcessStatusUpdater(false);
            // The handler is attached before StartProcess so that it is in place when the process
            // starts.
            objStatusUpdaterloaddb.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdaterloaddb_ProcessStart);
            objStatusUpdaterloaddb.ShowProgressBar = true;

            // "LoadTable" is the process label; the first and third arguments are passed as null.
            objStatusUpdaterloaddb.StartProcess(null, "LoadTable", null);

            objStatusUpdaterloaddb.CanCancel = false;
        }
    }
}
