/*
 * Shows a WPF report view that gets a team or mailbox selection, fills a data grid through a
 * separate output dialog, and builds charts, exports and e-mails from the grid's rows.
 * TeamsAnalyticsLoadContet starts the flow. It shows a picker dialog, and
 * TeamsAnalyticsInputdetails then copies the chosen settings from the static Valuestore into
 * fields. GetInformationForTabControl opens a database connection and lets FrmTeamsOutputDisplay
 * bind rows into DtGrdAnalyticsReports. The grid's DataView is copied into dtChartTable, which
 * feeds the column picker, the mailbox and folder drop-downs and the chart builders; the
 * summary/details, filter and summarize buttons repeat this refresh cycle. For group traffic
 * reports, a progress dialog instead reads raw rows from the database and builds per-hour,
 * per-weekday or per-day count tables in code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Mail_Analytics;
using BarSeriesAxis = Mail_Analytics.User_Control.BarSeriesAxis;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using static Mail_Analytics.AnalyticsDataCollection;
using DataColumn = System.Data.DataColumn;
using ListBox = System.Windows.Controls.ListBox;
using Timer = System.Timers.Timer;
using DataRow = System.Data.DataRow;
using System.Data.OleDb;
using System.Data.SqlClient;
using MailSuite.Support;
using System.Data.SQLite;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using TextBox = System.Windows.Controls.TextBox;


namespace IxneVio.Teams
{
    /// <summary>
    /// Interaction logic for TeamsReportDisplay.xaml
    /// </summary>
    public partial class TeamsReportDisplay : UserControl
    {
        #region Constructor

        /// <summary>
        /// Init the TeamsReportDisplay with appropriate values
        /// </summary>
        /// <param name="ReportName"></param>
        public TeamsReportDisplay(string ReportName, string ReportId, string ReportCategory)
        {
            // Loads the XAML first, so that named elements such as dckSummary exist before they
            // are touched. The three strings stored here decide later which picker, chart and
            // date-label branches run.
            InitializeComponent();
            strReportName = ReportName;
            strReportId = ReportId;
            strReportCategory = ReportCategory;
            // The summary dock starts collapsed for both constructors.
            dckSummary.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This overload leaves strReportId and strReportCategory empty. As a result,
        /// TeamsAnalyticsLoadContet skips its picker branch, and GetReportSeriesValues matches none
        /// of its report IDs.
        /// </summary>
        public TeamsReportDisplay(string ReportName)
        {
            InitializeComponent();
            strReportName = ReportName;
            dckSummary.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The report identity is compared against literal values throughout the class, for example
        /// a category of "lstteamsanalytics", "lstResourceMailbox" or "group_traffic_logs", and IDs
        /// such as "mailinbound". The same three values are pushed into Valuestore before each
        /// dialog.
        /// </summary>
        public string strReportName = string.Empty;
        public string strReportId = string.Empty;
        public string strReportCategory = string.Empty;

        #endregion

        #region Variable Declaration

        /// <summary>
        /// Parameterless callback signature exposed through the public ProcssUpdater field for
        /// callers to assign.
        /// </summary>
        public delegate void UpdateCallback();

        public UpdateCallback ProcssUpdater;

        /// <summary>
        /// Created in btnSummarizebyTime_Click for group traffic reports. Its ProcessStart event is
        /// routed to ProcessStatus_ProcessStart, which also reads this field to set up the progress
        /// bar.
        /// </summary>
        ProcessStatusUpdater ProcessStatus;

        /// <summary>
        /// Passed to the FrmTeamsOutputDisplay constructor. It is true for the first pass, which
        /// gets no grid, and false for the pass that binds rows into DtGrdAnalyticsReports.
        /// </summary>
        public bool _isFirstLoad;

        #region Public Variables

        /// <summary>
        /// Module tag passed to every ErrorLog write in this class.
        /// </summary>
        public static string ModuleName = "ReportDisplay";
        /// <summary>
        /// Either "Summary" or "Details". It picks between the two chart builders, which read
        /// different column positions, and is passed to FrmOutputDisplay.TrafficView.
        /// </summary>
        private string currentView = "Summary";
        /// <summary>
        /// Static, so the value is shared by every instance of this control. It is set to false
        /// after each load and refresh.
        /// </summary>
        private static bool LoadRecPicker = true;
        /// <summary>
        /// Captured once when the control is created. The group traffic queries compare
        /// [CurrentDate] with this value formatted as "yyyy-MM-dd HH:mm:ss", so only rows stamped
        /// with exactly that second are read.
        /// </summary>
        DateTime collectionStartTime = DateTime.Now;

        /// <summary>
        /// Kept as a field. ExportReport takes a parameter with the same name, which hides this
        /// field inside that method.
        /// </summary>
        public string ExportQuery = string.Empty;

        /// <summary>
        /// List of Selected column name for Ordering
        /// </summary>
        public List<string> selectedColumns = new List<string>();

        /// <summary>
        /// Copied from Valuestore in TeamsAnalyticsInputdetails. UserName also becomes the "Source"
        /// entry when exporting.
        /// </summary>
        public string UserName, Password, TenantName;
        /// <summary>
        /// Range keyword such as "anytime", "today" or "between". It is lower-cased before being
        /// matched when building the summarize list and the date label.
        /// </summary>
        public string StrDateRangeFormat = string.Empty;
        /// <summary>
        /// Concrete date text shown in brackets after the range keyword unless the range is
        /// "anytime".
        /// </summary>
        public string StrDateRangeValue = string.Empty;
        /// <summary>
        /// Summarize-by choice such as "hour of day". The chart builders overwrite it with
        /// grupSummarizebyTime.Text on each recipient pass, and btnSummarizebyTime_Click writes it
        /// back to Valuestore.
        /// </summary>
        public string StrTimeRangeValues = string.Empty;
        public List<string> lstSubjectText = new List<string>();
        public List<string> lstBodyKeywordText = new List<string>();
        public string StrSizeText = string.Empty;

        /// <summary>
        /// Passed to FrmAnalyticsFilter as its volume distribution setting.
        /// </summary>
        public string strVolumeSizeRangeDistribution = string.Empty;
        public string strAttchSizeLimits = string.Empty;

        /// <summary>
        /// Loaded from Valuestore and written back before the filter and summarize dialogs, so
        /// those dialogs see the same recipients.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection;

        public List<string> lstSelectedMailboxFolders = new List<string>();
        public List<string> lstAttchFileExtension = new List<string>();

        /// <summary>
        /// Database settings copied from Valuestore. DBType picks the provider: 0 uses the OleDb
        /// connection, 1 SQL Server and 2 SQLite, as the branches in ReponseTimeSummaryExport show.
        /// </summary>
        public string SqlServerName, SqlUserName, SqlPassword;
        public short SqlAthentication, DBType;
        public bool SpecificMailbox, AllMailbox;
        /// <summary>
        /// These three connections are filled as out parameters by OpenSQLConnection. Only the one
        /// that matches DBType is used afterwards.
        /// </summary>
        public SqlConnection Sqlconnection;
        public OleDbConnection oledbconn;
        public SQLiteConnection Sqliteconn;

        /// <summary>
        /// Text of the selected chart type item, set by the chart builders. SetChartWidthandHeight
        /// and AddChartAxes compare it against the same literal names.
        /// </summary>
        public string ChartType = string.Empty;
        /// <summary>
        /// Snapshot of the rows currently bound to the grid, refreshed after every reload or
        /// filter. It is the only data source for the drop-downs and chart series.
        /// </summary>
        public System.Data.DataTable dtChartTable = new System.Data.DataTable();
        /// <summary>
        /// Holds the folder text currently shown in cboFolders. It is rebuilt from the combo box
        /// before each chart build.
        /// </summary>
        public List<string> selectedFolders = new List<string>();

        #endregion Public Variables
        #region Private Variables

        System.Data.DataTable recordsTable = new System.Data.DataTable();

        /// <summary>
        /// One stacked bar instance and one stacked column instance are kept for the lifetime of
        /// the control. Each recipient adds a SeriesDefinition to them, and the chart builders
        /// clear the definitions at the start of every build.
        /// </summary>
        StackedBarSeries stkbarseries = new StackedBarSeries();
        StackedColumnSeries stkcolumnseries = new StackedColumnSeries();

        private string Reporttype = string.Empty;

        #endregion Private Variables

        #endregion Variable Declaration

        /// <summary>
        /// Entry point for the view. For the "lstteamsanalytics" category it shows the picker,
        /// fills the chart type list and continues into TeamsAnalyticsInputdetails when at least
        /// one team was chosen. For any other category it only updates the flag and the collection
        /// time label.
        /// </summary>
        public void TeamsAnalyticsLoadContet()
        {
            try
            {
                // The date and time panels stay hidden until GetInformationForTabControl has data
                // to describe.
                PnlDateRangeSelection.Visibility = Visibility.Collapsed;
                PnlTimeLimitSelection.Visibility = Visibility.Collapsed;
                // Clearing first keeps repeated loads, for example from btnRefresh_Click, from
                // adding the four chart types again.
                cboChartType.Items.Clear();
                if(strReportCategory=="lstteamsanalytics")
                {
                    TeamsUserPicker teamspick = new TeamsUserPicker();
                    teamspick.Owner = System.Windows.Application.Current.MainWindow;
                    teamspick.UserName = MailSuite.Support.Valuestore.UserName;
                    teamspick.Password = MailSuite.Support.Valuestore.Password;
                    teamspick.ReportName = strReportId;
                    teamspick.ReportType = strReportCategory;
                    // ShowDialog blocks until the picker closes. The picker reports its result
                    // through Valuestore.SelectedTeamsList, not through a return value.
                    teamspick.ShowDialog();

                    // The order of these four items matters: later code sets SelectedIndex 0,
                    // which makes "Bar Chart" the default type.
                    ComboBoxItem sankeyDiagram = new ComboBoxItem { Content = "Bar Chart" };
                    ComboBoxItem sunburstDiagram = new ComboBoxItem { Content = "Column Chart" };
                    ComboBoxItem sankeyDiagram1 = new ComboBoxItem { Content = "Stacked Bar Chart" };
                    ComboBoxItem sunburstDiagram1 = new ComboBoxItem { Content = "Stacked Column Chart" };
                    cboChartType.Items.Add(sankeyDiagram);
                    cboChartType.Items.Add(sunburstDiagram);
                    cboChartType.Items.Add(sankeyDiagram1);
                    cboChartType.Items.Add(sunburstDiagram1);
                    // A null or empty selection, for example when the picker is cancelled, hides
                    // the analytics grid instead of loading data.
                    if (MailSuite.Support.Valuestore.SelectedTeamsList != null && MailSuite.Support.Valuestore.SelectedTeamsList.Count > 0)
                    {

                        TeamsAnalyticsInputdetails();
                    }
                    else
                    {
                        GrdAnalytics.Visibility = Visibility.Collapsed;
                    }
                }

                LoadRecPicker = false;
                // Refreshes the collection time label after every load.
                lblDataCollTimeText.Text = dateCollectionTime.ToString();
            }
            catch (System.Exception ex)
            {
                //Error writing
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsLoadContet()", ex.Message);
            }

        }

        /// <summary>
        /// Copies all report settings from Valuestore into fields, then hands over to
        /// GetInformationForTabControl. It must run before that method, because the connection
        /// settings and date range used there come from these fields.
        /// </summary>
        private void TeamsAnalyticsInputdetails()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                // Writes the report identity back into Valuestore, so the output and filter
                // dialogs opened later read this report's ID, name and category.
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;

                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                StrDateRangeFormat = MailSuite.Support.Valuestore.strAnalyticsDateRange;
                StrDateRangeValue = MailSuite.Support.Valuestore.strAnalyticsDateValue;
                StrTimeRangeValues = MailSuite.Support.Valuestore.strAnalyticsTimeValue;

                lstSelectedMailboxFolders = MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder;
                lstSubjectText = MailSuite.Support.Valuestore.lstAnalyticsSubject;
                lstBodyKeywordText = MailSuite.Support.Valuestore.lstAnalyticsBodykeyword;

                StrSizeText = MailSuite.Support.Valuestore.strAnalyticsSize;
                strVolumeSizeRangeDistribution = MailSuite.Support.Valuestore.strAnalyticsVolumeDistSize;
                strAttchSizeLimits = MailSuite.Support.Valuestore.strAnalyticsAttachmentSize;

                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;

                // Both date labels are made visible first, so a previous run of the resource
                // mailbox report does not leave them hidden.
                lblDateRange.Visibility = Visibility.Visible;
                lblDateValue.Visibility = Visibility.Visible;

                // Only this report name hides the date labels, since it is matched by exact text.
                if (strReportName == "General Information of Resource Mailboxes")
                {
                    lblDateRange.Visibility = Visibility.Hidden;
                    lblDateValue.Visibility = Visibility.Hidden;
                }

                GetInformationForTabControl();
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsInputdetails", ex.Message);
            }
        }

        /// <summary>
        /// Loads the grid and refreshes every dependent control in a fixed order. First the
        /// connection opens, then the output dialog runs twice, and the view snapshot feeds the
        /// column picker, the summarize list and dtChartTable. Labels, chart type, chart, view
        /// buttons and the empty panel follow. If the connection cannot be opened, nothing on
        /// screen changes.
        /// </summary>
        public void GetInformationForTabControl()
        {
            try
            {
                // Derives the report database name from the tenant name. The same call is used in
                // ReponseTimeSummaryExport.
                string DatabaseName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
                // Opens the provider selected by DBType and fills the three connection fields.
                // Only a true result continues, so a failed open leaves the previous grid in place
                // without writing to the log.
                if (MailSuite.Support.Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, DatabaseName, out Sqlconnection, out oledbconn, out Sqliteconn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
                {
                    // Records when this load started, in Valuestore, for other parts of the
                    // program to read.
                    MailSuite.Support.Valuestore.Timestamp = System.DateTime.Now.ToString();
                    _isFirstLoad = true;
                    // First pass with _isFirstLoad true and no grid attached. The dialog is shown
                    // modally and is not kept afterwards.
                    FrmTeamsOutputDisplay outputDisplay = new FrmTeamsOutputDisplay(_isFirstLoad);
                    outputDisplay.ShowDialog();


                    // Existing columns are removed, so the second pass rebuilds them from the new
                    // result.
                    DtGrdAnalyticsReports.Columns.Clear();

                    _isFirstLoad = false;

                    // The second pass gets the grid through dgvExchangeReports and binds its rows
                    // there while shown modally.
                    FrmTeamsOutputDisplay frmOutputdisplay = new FrmTeamsOutputDisplay(_isFirstLoad);
                    frmOutputdisplay.dgvExchangeReports = DtGrdAnalyticsReports;
                    frmOutputdisplay.ShowDialog();
                    // The dialog must leave a DataView as ItemsSource. Otherwise the cast gives
                    // null, the next line throws, and the outer catch only logs the error.
                    System.Data.DataView dataView = DtGrdAnalyticsReports.ItemsSource as System.Data.DataView;

                    // Rebuilds the column check boxes and resets selectedColumns to every shown
                    // column.
                    LoadColumnsInCombo(dataView.Table);

                    // Must run before the chart build, because the chart builders read
                    // grupSummarizebyTime.Text to pick their grouping.
                    LoadSummarizebyTimeValue();

                    // ToTable copies the view's rows into a new table, so later chart work does
                    // not change the rows bound to the grid.
                    dtChartTable = dataView.Table.DefaultView.ToTable();

                    #region

                    PnlDateRangeSelection.Visibility = Visibility.Visible;
                    // For "anytime" only the keyword is shown, and the summarize panel is hidden,
                    // because no time split is offered for that range.
                    if (StrDateRangeFormat.ToLower() == "anytime")
                    {
                        lblDateValue.Content = string.Format("{0}", StrDateRangeFormat);
                        PnlSummarizebyTime.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lblDateValue.Content = string.Format("{0} ({1})", StrDateRangeFormat, StrDateRangeValue);
                    }

                    // Resource mailbox reports label the date by which event date was chosen. Any
                    // value other than "Start" or "End" is shown as the created date.
                    if (strReportCategory == "lstResourceMailbox")
                    {
                        switch (MailSuite.Support.Valuestore.RoomEventSelectedDate)
                        {
                            case "Start":
                                lblDateRange.Content = "Event Start Date:";
                                break;

                            case "End":
                                lblDateRange.Content = "Event End Date:";
                                break;

                            default:
                                lblDateRange.Content = "Event Created Date:";
                                break;
                        }
                    }
                    else
                    {
                        lblDateRange.Content = "Selected Date:";
                    }
                    #endregion

                    // The handler is detached while the index is reset, so setting the default
                    // chart type does not raise a selection change, then it is attached again.
                    cboChartType.SelectionChanged -= cboChartType_SelectionChanged;
                    cboChartType.SelectedIndex = 0;
                    cboChartType.SelectionChanged += cboChartType_SelectionChanged;

                    // The chart switch starts hidden. GetReportSeriesValues makes it visible only
                    // for the report IDs it can chart.
                    GrdReportChartView.Visibility = Visibility.Collapsed;
                    FillTeamsAnalyticsChart();

                    // Raising the chart click and then the report click runs both handlers in
                    // turn. The layout ends on the report grid with the report button bold,
                    // whatever view was open before.
                    btnChartView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    btnReportView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                    GrdAnalytics.Visibility = Visibility.Visible;

                    // Runs after the grid is filled, because it decides between the empty message
                    // and the content area from DtGrdAnalyticsReports.Items.Count.
                    LoadEmptyPanel();

                    frmOutputdisplay.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInformationForTabControl()", ex.Message);
            }
        }

        #region "Print Records"

        /// <summary>
        /// Rebuilds the column picker from the table's columns. It adds one checked CheckBox per
        /// visible column and records each name once in selectedColumns, so right after this call
        /// every shown column counts as selected.
        /// </summary>
        private void LoadColumnsInCombo(System.Data.DataTable dtTable)
        {
            try
            {
                #region

                selectedColumns.Clear();
                grupCombo.Items.Clear();


                foreach (DataColumn dc in dtTable.Columns)
                {
                    // Session index and current date columns are never offered. The spaced form
                    // "Session Index" is listed on its own, because its lower-cased text "session
                    // index" does not contain "sessionindex".
                    if (dc.ColumnName != "SessionIndex" && dc.ColumnName != "Session Index" && !dc.ColumnName.ToLower().Contains("sessionindex") && dc.ColumnName.ToLower() != "currentdate")
                    {
                        ComboBoxItem combo_item = new ComboBoxItem();
                        CheckBox tmpChk = new CheckBox();
                        tmpChk.Content = dc.ColumnName;
                        tmpChk.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        tmpChk.Background = Brushes.Transparent;
                        tmpChk.IsChecked = true;
                        combo_item.Content = tmpChk;

                        grupCombo.Items.Add(combo_item);

                        // Adds the name only when it is not already in the list, so a repeated
                        // column name is stored once.
                        if (selectedColumns.Cast<string>().Where(columnName => columnName == tmpChk.Content.ToString()).ToList().Count == 0)
                        {
                            selectedColumns.Add(tmpChk.Content.ToString());
                        }
                    }

                }

                // The combo box shows fixed placeholder text instead of the name of a selected
                // item.
                grupCombo.Text = "<-- Select columns -->";
                grupCombo.IsDropDownOpen = false;

                #endregion

            }
            catch (System.Exception ex)
            {
                //Error writing
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadcolumnsincombo", ex.Message);
            }

        }

        /// <summary>
        /// Fills the summarize-by list according to the date range keyword, then selects the stored
        /// choice. A keyword not listed below leaves the list empty. Exceptions are swallowed
        /// without logging.
        /// </summary>
        private void LoadSummarizebyTimeValue()
        {
            try
            {
                grupSummarizebyTime.Items.Clear();
                // Lower-casing makes the match independent of case, so "Last Week" and "last week"
                // both pick the four-item list.
                switch (StrDateRangeFormat.ToLower())
                {
                    case "anytime":
                        PnlSummarizebyTime.Visibility = Visibility.Collapsed;
                        break;

                    case "today":
                    case "yesterday":
                    case "on":
                        // Single-day ranges offer only None and Hour of day.
                        LoadDropdownvalues(1);
                        break;


                    case "last 7 days":
                    case "last week":
                    case "this week":
                        // Week-long ranges add Day of week and Day.
                        LoadDropdownvalues(2);
                        break;
                    case "last month":
                    case "this month":
                    case "between":
                        // Month-long and custom ranges use the largest list.
                        LoadDropdownvalues(3);
                        break;
                }

                // Selects the entry that matches the stored choice.
                SetDropdownSummarizeValue(StrTimeRangeValues);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Adds the summarize options for a level from 1 to 3. Any other level adds nothing.
        /// Example: level 3 for category "lstResourceMailbox" gives None, Hour of day, Day of week,
        /// Day and Month, while "group_traffic_logs" stops after Day.
        /// </summary>
        private void LoadDropdownvalues(int Value)
        {
            if (Value == 1)
            {
                grupSummarizebyTime.Items.Add("None");
                grupSummarizebyTime.Items.Add("Hour of day");

            }
            else if (Value == 2)
            {
                grupSummarizebyTime.Items.Add("None");
                grupSummarizebyTime.Items.Add("Hour of day");
                grupSummarizebyTime.Items.Add("Day of week");
                grupSummarizebyTime.Items.Add("Day");

            }
            else if (Value == 3)
            {
                grupSummarizebyTime.Items.Add("None");
                grupSummarizebyTime.Items.Add("Hour of day");
                grupSummarizebyTime.Items.Add("Day of week");
                grupSummarizebyTime.Items.Add("Day");
                // Group traffic reports get no fifth item. Every other category gets Week, except
                // resource mailboxes, which get Month instead.
                if (strReportCategory != "group_traffic_logs")
                {
                    if (strReportCategory != "lstResourceMailbox")
                    {
                        grupSummarizebyTime.Items.Add("Week");
                    }
                    else
                    {
                        grupSummarizebyTime.Items.Add("Month");
                    }
                }
            }
        }

        /// <summary>
        /// Maps the stored text to a fixed index that follows the order used in LoadDropdownvalues.
        /// The match ignores case: "Day" selects 3, "Week" selects 4. Any other text, including
        /// "month", and an empty or null value both select index 0, which is "None".
        /// </summary>
        private void SetDropdownSummarizeValue(string SummarizeTime)
        {
            try
            {
                if(!string.IsNullOrEmpty(SummarizeTime))
                {
                    if (SummarizeTime.ToLower() == "hour of day")
                    {
                        grupSummarizebyTime.SelectedIndex = 1;
                    }
                    else if (SummarizeTime.ToLower() == "day of week")
                    {
                        grupSummarizebyTime.SelectedIndex = 2;
                    }
                    else if (SummarizeTime.ToLower() == "day")
                    {
                        grupSummarizebyTime.SelectedIndex = 3;
                    }
                    else if (SummarizeTime.ToLower() == "week")
                    {
                        grupSummarizebyTime.SelectedIndex = 4;
                    }
                    else 
                    {
                        grupSummarizebyTime.SelectedIndex = 0;
                    }
                    

                }
                else
                {
                    grupSummarizebyTime.SelectedIndex = 0;
                }
                

            }
            catch (Exception)
            {
            }
        }


         #endregion
        #region Charting
        
        /// <summary>
        /// Fills the mailbox and folder drop-downs from dtChartTable, then builds the chart.
        /// Resource mailbox reports skip the drop-downs but still get a chart build.
        /// </summary>
        private void FillTeamsAnalyticsChart()
        {
            try
            {

                if (strReportCategory != "lstResourceMailbox")
                {
                    // Both fill methods need dtChartTable to have "Email Address" and "Folder
                    // Name" columns. If a column is missing, that method throws, logs, and the
                    // chart build still runs.
                    FillTeamsboxDropdropwnList();

                    FillTeamsboxFoldersDropdropwnList();
                }

                FillChartTablesData();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailAnalyticsChart()", ex.Message);
            }
        }

        /// <summary>
        /// Lists each distinct "Email Address" value from the chart snapshot. Distinct compares the
        /// boxed cell values, so DBNull appears as its own item when present.
        /// </summary>
        private void FillTeamsboxDropdropwnList()
        {
            try
            {
                cboMailboxes.Items.Clear();

                List<object> CollName = dtChartTable.AsEnumerable().Select(dtrow => dtrow["Email Address"]).Distinct().ToList();
                if (CollName.ToList().Count > 0)
                {
                    foreach (var x in CollName)
                    {
                        cboMailboxes.Items.Add(x);
                    }
                }
                // Selects the first address and keeps the list closed.
                cboMailboxes.SelectedIndex = 0;
                cboMailboxes.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxDropdropwnList()", ex.Message);
            }
        }

        /// <summary>
        /// Lists each distinct "Folder Name" value and seeds selectedFolders with the first one.
        /// </summary>
        private void FillTeamsboxFoldersDropdropwnList()
        {
            try
            {
                selectedFolders.Clear();
                cboFolders.Items.Clear();

                List<object> CollName = dtChartTable.AsEnumerable().Select(dtrow => dtrow["Folder Name"]).Distinct().ToList();

                if (CollName.ToList().Count > 0)
                {
                    foreach (var x in CollName)
                    {
                        cboFolders.Items.Add(x);
                    }
                }
                cboFolders.SelectedIndex = 0;
                // Reads the text of the item just selected, so selectedFolders starts with the
                // first folder.
                selectedFolders.Add(cboFolders.Text);

                cboFolders.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxFoldersDropdropwnList()", ex.Message);
            }
        }

        /// <summary>
        /// Every chart build goes through here: the chart is reset first, so series and axes from
        /// the previous build never remain.
        /// </summary>
        private void FillChartTablesData()
        {
            try
            {
                ClearSeriesAndAxesValues();

                GetReportSeriesValues();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillChartTablesData()", ex.Message);
            }
        }

        /// <summary>
        /// Resets the chart to 800 by 600 and sets the same values as minimums.
        /// SetChartWidthandHeight can only make it larger: a stacked column chart with 5 points
        /// asks for a width of 400, but the 800 minimum wins.
        /// </summary>
        private void ClearSeriesAndAxesValues()
        {
            ChartAnalytics.Width = 800;
            ChartAnalytics.MinWidth = 800;
            ChartAnalytics.Height = 600;
            ChartAnalytics.MinHeight = 600;
            ChartAnalytics.Series.Clear();
            ChartAnalytics.Axes.Clear();
        }

        /// <summary>
        /// Build the chart series for the current report and view
        /// </summary>
        private void GetReportSeriesValues()
        {
            // Chooses a chart builder by report ID. Only the four listed IDs produce series and
            // show the chart switch and summarize panel; any other ID leaves the chart empty, with
            // the summarize panel hidden.
            try
            {
                // Refreshes selectedFolders from the folder combo box, because the user may have
                // changed it since the drop-downs were filled.
                selectedFolders.Clear();
                selectedFolders.Add(cboFolders.Text);
                PnlSummarizebyTime.Visibility = Visibility.Collapsed;
                btnChartView.Visibility = Visibility.Visible;
                switch (strReportId)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                    case "TeamsEventAnalyticsLstBoxItem":
                        GrdReportChartView.Visibility = Visibility.Visible;
                        PnlSummarizebyTime.Visibility = Visibility.Visible;
                        // Summary and detail grids put their numeric columns at different
                        // positions, so each view has its own builder.
                        if (currentView == "Summary")
                        {
                            GetSummarizedbyTimeChartSummaryView();
                        }
                        else
                        {
                            GetSummarizedbyTimeChart();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetReportSeriesValues()", ex.Message);
            }
        }

        /// <summary>
        /// Builds one series per distinct pair of Type and Email Address, reading summary-layout
        /// columns by position. Hour of day sums columns 3 to 26, day of week sums columns 3 to 9,
        /// Day and Week sum column 4 per distinct Date, and the default sums column 3 with its
        /// label from column 2. Each key gets three trailing spaces. The series count and the
        /// largest point count then size the chart before the axes are added.
        /// </summary>
        private void GetSummarizedbyTimeChartSummaryView()
        {
            try
            {
                bool columnstyle = false;
                // Distinct on the anonymous type compares both properties by value, so each
                // address and type pair yields one series.
                var dataPoints = dtChartTable.AsEnumerable().Select(datarow => new { FType = datarow.Field<string>("Type"), EmailAddress = datarow["Email Address"] }).Distinct().ToList();
                // The shared stacked series are cleared, so definitions from the previous build do
                // not stay in the chart.
                stkbarseries.SeriesDefinitions.Clear();
                stkcolumnseries.SeriesDefinitions.Clear();
                // The selected chart type must be a ComboBoxItem. With nothing selected, the cast
                // gives null and the next line throws into the outer catch.
                ComboBoxItem charttype = cboChartType.SelectedItem as ComboBoxItem;
                ChartType = charttype.Content.ToString();
                string Yaxisvalue = string.Empty;
                int maxCollCount = 0;
                // No pairs means no series, no resize and no axes. The chart stays as
                // ClearSeriesAndAxesValues left it.
                if (dataPoints.ToList().Count > 0)
                {
                    List<KeyValuePair<string, object>> lstCollection = new List<KeyValuePair<string, object>>();

                    foreach (var recipient in dataPoints)
                    {
                        try
                        {
                            // A new list for each recipient, so every series binds to its own
                            // points.
                            lstCollection = new List<KeyValuePair<string, object>>();
                            // The address and type match ignores case. The query is deferred, so
                            // it runs again on each ToList and foreach below.
                            var QueriedResult = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                          && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase));

                            if (QueriedResult.ToList().Count > 0)
                            {
                                #region

                                string ColumnValuestr = string.Empty;
                                object result = null;

                                #endregion

                                // Reads the current combo text on every pass, so a choice made on
                                // screen overrides the stored value.
                                StrTimeRangeValues = grupSummarizebyTime.Text;
                                if (!string.IsNullOrEmpty(StrTimeRangeValues))
                                {
                                    if (StrTimeRangeValues.ToLower() == "hour of day")
                                    {
                                        Yaxisvalue = "Summarize by : Hour of day";
                                        // i starts at 2 and is increased before use, so hour h
                                        // reads column h plus 2. For h = 1 that is column 3,
                                        // labelled "00:00 to 00:59".
                                        int i = 2;
                                        for (int h = 1; h <= 24; h++)
                                        {
                                            i = i + 1;
                                            string Hour = string.Format("H{0}", h.ToString());
                                            string ColumnName = GetColumnName(Hour);
                                            result = null;
                                            foreach (DataRow item in QueriedResult)
                                            {
                                                result = Convert.ToDouble(result) + Convert.ToDouble(item[i]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(ColumnName + "   ", result));
                                        }
                                        // Always 24 here, one point per hour, which
                                        // SetChartWidthandHeight uses as the point count.
                                        maxCollCount = lstCollection.Count;
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "day")
                                    {
                                        // Keeps the largest row count seen across recipients as
                                        // the point count for sizing.
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        Yaxisvalue = "Summarize by : Day";
                                        // Collects this recipient's distinct "Date" strings; each
                                        // becomes one point.
                                        var date = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                                  && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                                                                                .Select(datarow => new { Date = datarow.Field<string>("Date") }).Distinct();
                                        foreach (var item in date)
                                        {
                                            result = null;
                                            // This inner match uses exact, case-sensitive
                                            // comparison of address and type, and adds up column 4
                                            // for rows with the same date string.
                                            foreach (DataRow chartRow in dtChartTable.Rows.Cast<DataRow>().Where(row => row.Field<string>("Date") == item.Date.ToString() && row["Email Address"].ToString() == recipient.EmailAddress.ToString()
                                                                                  && row["Type"].ToString() == recipient.FType.ToString()))
                                            {
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[4]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item.Date.ToString() + "   ", result));
                                        }
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "week")
                                    {
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        // Uses the same grouping as Day: one point per distinct
                                        // "Date" string, each summing column 4.
                                        Yaxisvalue = "Summarize by : Week";
                                        var week = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                                 && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                                                                                .Select(datarow => new { Date = datarow.Field<string>("Date") }).Distinct();
                                        foreach (var item in week)
                                        {
                                            result = null;
                                            foreach (DataRow chartRow in dtChartTable.Rows.Cast<DataRow>().Where(row => row.Field<string>("Date") == item.Date.ToString() && row["Email Address"].ToString() == recipient.EmailAddress.ToString()
                                                                                 && row["Type"].ToString() == recipient.FType.ToString()))
                                            {
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[4]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item.Date.ToString() + "   ", result));
                                        }
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "day of week")
                                    {
                                        Yaxisvalue = "Summarize by : Day of week";
                                        // Sunday comes first, so Sunday reads column 3 and
                                        // Saturday column 9.
                                        string[] WeekDays = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                                        int i = 2;
                                        foreach (string item in WeekDays)
                                        {
                                            i = i + 1;
                                            result = null;
                                            foreach (DataRow chartRow in QueriedResult)
                                            {
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[i]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item + "   ", result));
                                        }
                                        maxCollCount = lstCollection.Count;
                                        columnstyle = true;
                                    }
                                    else
                                    {
                                        // The fallback draws one point per recipient: the sum of
                                        // column 3, labelled from column 2.
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        Yaxisvalue = "Summarize by Time";
                                        result = null;
                                        foreach (DataRow item in QueriedResult)
                                        {
                                            // The label is overwritten on every row, so it comes
                                            // from the last row. Example: rows labelled "A" and
                                            // "B" with values 2 and 5 give the key "B   " with
                                            // value 7.
                                            ColumnValuestr = item[2].ToString();
                                            result = Convert.ToDouble(result) + Convert.ToDouble(item[3]);
                                        }
                                        lstCollection.Add(new KeyValuePair<string, object>(ColumnValuestr + "   ", result));
                                        columnstyle = false;
                                    }
                                }
                                else
                                {
                                    // With an empty summarize text, the code takes the same
                                    // single-point path as the fallback.
                                    if (maxCollCount < QueriedResult.ToList().Count)
                                    {
                                        maxCollCount = QueriedResult.ToList().Count;
                                    }
                                    Yaxisvalue = "Summarize by Time";
                                    result = null;
                                    foreach (DataRow item in QueriedResult)
                                    {
                                        ColumnValuestr = item[2].ToString();
                                        result = Convert.ToDouble(result) + Convert.ToDouble(item[3]);
                                    }
                                    lstCollection.Add(new KeyValuePair<string, object>(ColumnValuestr + "   ", result));
                                    columnstyle = false;
                                }
                            }
                            // The series title combines address and type, for example "address
                            // (Received)".
                            string ch = string.Format("{0} ({1})", recipient.EmailAddress.ToString(), recipient.FType.ToString());
                            // A chart type with no case here adds no series for this recipient.
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    BarSeries(ch, lstCollection);
                                    break;

                                case "Column Chart":
                                    ColumnSeries(ch, lstCollection);
                                    break;

                                case "Pie Chart":
                                    PieSeries(ch, lstCollection);
                                    break;

                                case "Stacked Bar Chart":
                                    StackedBarSeries(ch, lstCollection);
                                    break;

                                case "Stacked Column Chart":
                                    StackedColumnSeries(ch, lstCollection);
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                    // Sizes the chart from the number of address and type pairs and the largest
                    // point count found above.
                    SetChartWidthandHeight(dataPoints.Count, maxCollCount);
                    // The count axis always gets the title "Total Mail Count". The category axis
                    // gets the summarize label chosen in the loop.
                    AddChartAxes("Total Mail Count", Yaxisvalue, columnstyle);
                   
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedbyTimeChartSummaryView", ex.Message);
            }
        }

        /// <summary>
        /// Maps "H1" to "H24" onto hour ranges: "Hn" becomes hour n minus 1, so "H10" gives "09:00
        /// to 09:59". Any other text gives an empty string.
        /// </summary>
        private string GetColumnName(string Hour)
        {
            string ColumnName = string.Empty;
            try
            {
                switch (Hour)
                {
                    case "H1":
                        {
                            ColumnName = "00:00 to 00:59";
                            break;
                        }
                    case "H2":
                        {
                            ColumnName = "01:00 to 01:59";
                            break;
                        }
                    case "H3":
                        {
                            ColumnName = "02:00 to 02:59";
                            break;
                        }
                    case "H4":
                        {
                            ColumnName = "03:00 to 03:59";
                            break;
                        }
                    case "H5":
                        {
                            ColumnName = "04:00 to 04:59";
                            break;
                        }
                    case "H6":
                        {
                            ColumnName = "05:00 to 05:59";
                            break;
                        }
                    case "H7":
                        {
                            ColumnName = "06:00 to 06:59";
                            break;
                        }
                    case "H8":
                        {
                            ColumnName = "07:00 to 07:59";
                            break;
                        }
                    case "H9":
                        {
                            ColumnName = "08:00 to 08:59";
                            break;
                        }
                    case "H10":
                        {
                            ColumnName = "09:00 to 09:59";
                            break;
                        }
                    case "H11":
                        {
                            ColumnName = "10:00 to 10:59";
                            break;
                        }
                    case "H12":
                        {
                            ColumnName = "11:00 to 11:59";
                            break;
                        }
                    case "H13":
                        {
                            ColumnName = "12:00 to 12:59";
                            break;
                        }
                    case "H14":
                        {
                            ColumnName = "13:00 to 13:59";
                            break;
                        }
                    case "H15":
                        {
                            ColumnName = "14:00 to 14:59";
                            break;
                        }
                    case "H16":
                        {
                            ColumnName = "15:00 to 15:59";
                            break;
                        }
                    case "H17":
                        {
                            ColumnName = "16:00 to 16:59";
                            break;
                        }
                    case "H18":
                        {
                            ColumnName = "17:00 to 17:59";
                            break;
                        }
                    case "H19":
                        {
                            ColumnName = "18:00 to 18:59";
                            break;
                        }
                    case "H20":
                        {
                            ColumnName = "19:00 to 19:59";
                            break;
                        }
                    case "H21":
                        {
                            ColumnName = "20:00 to 20:59";
                            break;
                        }
                    case "H22":
                        {
                            ColumnName = "21:00 to 21:59";
                            break;
                        }
                    case "H23":
                        {
                            ColumnName = "22:00 to 22:59";
                            break;
                        }
                    case "H24":
                        {
                            ColumnName = "23:00 to 23:59";
                            break;
                        }
                    default:
                        {
                            ColumnName = "";
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetColumnName", ex.Message);
            }
            return ColumnName;
        }

        /// <summary>
        /// Adds one bar series whose points bind to the Key and Value properties of each
        /// KeyValuePair. An empty title leaves the series title unset.
        /// </summary>
        private void BarSeries(string title, List<KeyValuePair<string, object>> lstCollection)
        {
            try
            {
                BarSeries barseries = new BarSeries();
                if (!string.IsNullOrEmpty(title))
                {
                    barseries.Title = title;
                }
                barseries.IndependentValueBinding = new Binding("Key");
                barseries.DependentValueBinding = new Binding("Value");
                barseries.ItemsSource = lstCollection;
                ChartAnalytics.Series.Add(barseries);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "BarSeries", ex.Message);
            }
        }

        /// <summary>
        /// Same as BarSeries but with a column series, so categories run along the horizontal axis.
        /// </summary>
        private void ColumnSeries(string title, List<KeyValuePair<string, object>> lstCollection)
        {
            try
            {
                ColumnSeries columnseries = new ColumnSeries();
                if (!string.IsNullOrEmpty(title))
                {
                    columnseries.Title = title;
                }
                columnseries.IndependentValueBinding = new Binding("Key");
                columnseries.DependentValueBinding = new Binding("Value");
                columnseries.ItemsSource = lstCollection;
                ChartAnalytics.Series.Add(columnseries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ColumnSeries", ex.Message);
            }
        }

        /// <summary>
        /// Adds a pie series with the same Key and Value bindings. The title argument is not
        /// applied.
        /// </summary>
        private void PieSeries(string title, List<KeyValuePair<string, object>> lstCollection)
        {
            try
            {
                PieSeries pieseries = new PieSeries();
                pieseries.IndependentValueBinding = new Binding("Key");
                pieseries.DependentValueBinding = new Binding("Value");
                pieseries.ItemsSource = lstCollection;
                ChartAnalytics.Series.Add(pieseries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PieSeries", ex.Message);
            }
        }

        /// <summary>
        /// Adds one SeriesDefinition to the shared stkbarseries, then adds that same instance to
        /// ChartAnalytics.Series, once per recipient call. Definitions accumulate until the builder
        /// clears them.
        /// </summary>
        private void StackedBarSeries(string title, List<KeyValuePair<string, object>> lstCollection)
        {
            try
            {
                SeriesDefinition sd = new SeriesDefinition();
                if (!string.IsNullOrEmpty(title))
                {
                    sd.Title = title;
                }
                sd.IndependentValueBinding = new Binding("Key");
                sd.DependentValueBinding = new Binding("Value");
                sd.ItemsSource = lstCollection;
                stkbarseries.SeriesDefinitions.Add(sd);
                ChartAnalytics.Series.Add(stkbarseries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StackedBarSeries", ex.Message);
            }
        }

        /// <summary>
        /// Works like StackedBarSeries on the shared stkcolumnseries.
        /// </summary>
        private void StackedColumnSeries(string title, List<KeyValuePair<string, object>> lstCollection)
        {
            try
            {
                SeriesDefinition sd = new SeriesDefinition();
                if (!string.IsNullOrEmpty(title))
                {
                    sd.Title = title;
                }
                sd.IndependentValueBinding = new Binding("Key");
                sd.DependentValueBinding = new Binding("Value");
                sd.ItemsSource = lstCollection;
                stkcolumnseries.SeriesDefinitions.Add(sd);
                ChartAnalytics.Series.Add(stkcolumnseries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StackedColumnSeries", ex.Message);
            }
        }

        /// <summary>
        /// Compare count with dbrecords count to set Width and Height for Chart
        /// </summary>
        /// <param name="UserCount"></param>
        /// <param name="SeriesCount"></param>
        private void SetChartWidthandHeight(int UserCount, int SeriesCount)
        {
            // Grows the chart in the direction its categories run. Bar: 3 pairs with 24 points
            // give a height of 3 × 24 × 40 = 2880. Column: a single pair counts as 2, so 24 points
            // give a width of 2 × 24 × 40 = 1920. The stacked types use only the point count: 24 ×
            // 80 = 1920. Other types keep the 800 by 600 reset size.
            if (ChartType == "Bar Chart")
            {
                ChartAnalytics.Height = UserCount * (SeriesCount * 40);
            }
            else if (ChartType == "Column Chart")
            {
                // A single series is sized as if there were two.
                if (UserCount == 1)
                {
                    UserCount = UserCount + 1;
                }
                ChartAnalytics.Width = UserCount * (SeriesCount * 40);
            }
            else if (ChartType == "Stacked Bar Chart")
            {
                ChartAnalytics.Height = SeriesCount * 80;
            }
            else if (ChartType == "Stacked Column Chart")
            {
                ChartAnalytics.Width = SeriesCount * 80;
            }
        }

        /// <summary>
        /// ShowChart Axis
        /// </summary>
        private void AddChartAxes(string XaxisValue, string Yaxisvalue, bool columnstyle)
        {
            // Adds two axes to fit the chart type. Bar types put the count axis at the bottom and
            // categories on the left; all others put categories at the bottom and counts on the
            // left. columnstyle only adds the label style to the category axis.
            try
            {
                // The chart title is the report name, with styles taken from GrdAnalytics
                // resources.
                ChartAnalytics.Title = strReportName;
                ChartAnalytics.TitleStyle = (Style)GrdAnalytics.Resources["TitleStyle"];
                if (ChartType == "Bar Chart" || ChartType == "Stacked Bar Chart")
                {
                    // For bar types, the bottom axis carries the count title. The leading newline
                    // moves the title below the tick labels.
                    ChartAnalytics.Axes.Add(new BarSeriesAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = Environment.NewLine + XaxisValue,
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });

                    ChartAnalytics.Axes.Add(new CategoryAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y,
                        Location = AxisLocation.Left,
                        Title = Yaxisvalue + "      \n",
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                    });
                }
                else if (columnstyle)
                {
                    // The same axis layout as the fallback below, plus LinearAxisLabelStyle for
                    // the category labels.
                    ChartAnalytics.Axes.Add(new CategoryAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = Environment.NewLine + Yaxisvalue,
                        AxisLabelStyle = (Style)GrdAnalytics.Resources["LinearAxisLabelStyle"],
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                    });

                    ChartAnalytics.Axes.Add(new LinearAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y,

                        Location = AxisLocation.Left,
                        Title = XaxisValue + "  \n",
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });
                }
                else
                {
                    ChartAnalytics.Axes.Add(new CategoryAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = Environment.NewLine + Yaxisvalue,
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                    });

                    ChartAnalytics.Axes.Add(new LinearAxis
                    {
                        Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y,

                        Location = AxisLocation.Left,
                        Title = XaxisValue + "  \n",
                        TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddChartAxes", ex.Message);
            }
        }

        /// <summary>
        /// Mail Analytics - Chart view for Mailbox Traffic Reports
        /// Time(Day,Hours)
        /// </summary>
        private void GetSummarizedbyTimeChart()
        {
            // Detail-view version of GetSummarizedbyTimeChartSummaryView with the same grouping
            // rules. Every column position is two further right: hours read columns 5 to 28,
            // weekdays 5 to 11, Day and Week sum column 6, and the fallback labels from column 4
            // and sums column 5.
            try
            {
                bool columnstyle = false;
                var dataPoints = dtChartTable.AsEnumerable().Select(datarow => new { FType = datarow.Field<string>("Type"), EmailAddress = datarow["Email Address"] }).Distinct().ToList();
                stkbarseries.SeriesDefinitions.Clear();
                stkcolumnseries.SeriesDefinitions.Clear();
                ComboBoxItem charttype = cboChartType.SelectedItem as ComboBoxItem;
                ChartType = charttype.Content.ToString();
                string Yaxisvalue = string.Empty;
                int maxCollCount = 0;
                if (dataPoints.ToList().Count > 0)
                {
                    // Each recipient gets a fresh list at the top of the loop, so every series
                    // owns its points.
                    List<KeyValuePair<string, object>> lstCollection = new List<KeyValuePair<string, object>>();

                    foreach (var recipient in dataPoints)
                    {
                        try
                        {
                            lstCollection = new List<KeyValuePair<string, object>>();
                            // Ignores case when matching address and type. The query is deferred
                            // and runs again on each enumeration.
                            var QueriedResult = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                          && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase));

                            if (QueriedResult.ToList().Count > 0)
                            {
                                #region

                                string ColumnValuestr = string.Empty;
                                object result = null;

                                #endregion


                                // Reads the current combo text on every pass, as the summary
                                // builder does.
                                StrTimeRangeValues = grupSummarizebyTime.Text;
                                if (!string.IsNullOrEmpty(StrTimeRangeValues))
                                {
                                    if (StrTimeRangeValues.ToLower() == "hour of day")
                                    {
                                        Yaxisvalue = "Summarize by : Hour of day";
                                        // i starts at 4 and is increased before use, so hour h
                                        // reads column h plus 4. For h = 1 that is column 5.
                                        int i = 4;
                                        for (int h = 1; h <= 24; h++)
                                        {
                                            i = i + 1;
                                            string Hour = string.Format("H{0}", h.ToString());
                                            string ColumnName = GetColumnName(Hour);
                                            result = null;
                                            foreach (DataRow item in QueriedResult)
                                            {
                                                // A null result converts to 0, so the sum starts
                                                // from zero. A DBNull cell throws, and the
                                                // per-recipient catch drops that series.
                                                result = Convert.ToDouble(result) + Convert.ToDouble(item[i]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(ColumnName + "   ", result));
                                        }
                                        maxCollCount = lstCollection.Count;
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "day")
                                    {
                                        // Keeps the largest row count seen across recipients as
                                        // the point count for sizing.
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        Yaxisvalue = "Summarize by : Day";
                                        var date = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                                  && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                                                                                .Select(datarow => new { Date = datarow.Field<string>("Date") }).Distinct();
                                        foreach (var item in date)
                                        {
                                            result = null;
                                            foreach (DataRow chartRow in dtChartTable.Rows.Cast<DataRow>().Where(row => row.Field<string>("Date") == item.Date.ToString() && row["Email Address"].ToString() == recipient.EmailAddress.ToString()
                                                                                  && row["Type"].ToString() == recipient.FType.ToString()))
                                            {
                                                // Adds up column 6 for rows with the same date
                                                // string. The address and type match here is exact
                                                // and case-sensitive.
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[6]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item.Date.ToString() + "   ", result));
                                        }
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "week")
                                    {
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        Yaxisvalue = "Summarize by : Week";
                                        var week = dtChartTable.AsEnumerable().Where(datarow => string.Equals(datarow["Email Address"].ToString(), recipient.EmailAddress.ToString(), StringComparison.InvariantCultureIgnoreCase)
                                                                                                 && string.Equals(datarow["Type"].ToString(), recipient.FType.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                                                                                .Select(datarow => new { Date = datarow.Field<string>("Date") }).Distinct();
                                        foreach (var item in week)
                                        {
                                            result = null;
                                            foreach (DataRow chartRow in dtChartTable.Rows.Cast<DataRow>().Where(row => row.Field<string>("Date") == item.Date.ToString() && row["Email Address"].ToString() == recipient.EmailAddress.ToString()
                                                                                 && row["Type"].ToString() == recipient.FType.ToString()))
                                            {
                                                // The Week branch groups by the same "Date" strings
                                                // and sums column 6, as Day does.
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[6]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item.Date.ToString() + "   ", result));
                                        }
                                        columnstyle = true;
                                    }
                                    else if (StrTimeRangeValues.ToLower() == "day of week")
                                    {
                                        Yaxisvalue = "Summarize by : Day of week";
                                        string[] WeekDays = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                                        // Sunday comes first, so Sunday reads column 5 and
                                        // Saturday column 11.
                                        int i = 4;
                                        foreach (string item in WeekDays)
                                        {
                                            i = i + 1;
                                            result = null;
                                            foreach (DataRow chartRow in QueriedResult)
                                            {
                                                result = Convert.ToDouble(result) + Convert.ToDouble(chartRow[i]);
                                            }
                                            lstCollection.Add(new KeyValuePair<string, object>(item + "   ", result));
                                        }
                                        maxCollCount = lstCollection.Count;
                                        columnstyle = true;
                                    }
                                    else
                                    {
                                        if (maxCollCount < QueriedResult.ToList().Count)
                                        {
                                            maxCollCount = QueriedResult.ToList().Count;
                                        }
                                        Yaxisvalue = "Summarize by Time";
                                        result = null;
                                        foreach (DataRow item in QueriedResult)
                                        {
                                            // The label is taken from the last row's column 4, and
                                            // the value is the total of column 5 across rows.
                                            ColumnValuestr = item[4].ToString();
                                            result = Convert.ToDouble(result) + Convert.ToDouble(item[5]);
                                        }
                                        lstCollection.Add(new KeyValuePair<string, object>(ColumnValuestr + "   ", result));
                                        columnstyle = false;
                                    }
                                }
                                else
                                {
                                    if (maxCollCount < QueriedResult.ToList().Count)
                                    {
                                        maxCollCount = QueriedResult.ToList().Count;
                                    }
                                    Yaxisvalue = "Summarize by Time";
                                    result = null;
                                    foreach (DataRow item in QueriedResult)
                                    {
                                        ColumnValuestr = item[4].ToString();
                                        result = Convert.ToDouble(result) + Convert.ToDouble(item[5]);
                                    }
                                    lstCollection.Add(new KeyValuePair<string, object>(ColumnValuestr + "   ", result));
                                    columnstyle = false;
                                }
                            }
                            // The series title is the address followed by the type in brackets.
                            string ch = string.Format("{0} ({1})", recipient.EmailAddress.ToString(), recipient.FType.ToString());
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    BarSeries(ch, lstCollection);
                                    break;

                                case "Column Chart":
                                    ColumnSeries(ch, lstCollection);
                                    break;

                                case "Pie Chart":
                                    PieSeries(ch, lstCollection);
                                    break;

                                case "Stacked Bar Chart":
                                    StackedBarSeries(ch, lstCollection);
                                    break;

                                case "Stacked Column Chart":
                                    StackedColumnSeries(ch, lstCollection);
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                    // Sizes the chart from the number of pairs and the largest point count, then
                    // adds the axes.
                    SetChartWidthandHeight(dataPoints.Count, maxCollCount);
                    AddChartAxes("Total Mail Count", Yaxisvalue, columnstyle);

                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedbyTimeChart", ex.Message);
            }
        }
        #endregion
        #region Empty Page control

        /// <summary>
        /// Switches between the empty message and the content area. It first resets everything to a
        /// neutral state, then uses the grid's item count and FrmTeamsOutputDisplay.IsFiltered to
        /// decide which panels to show and whether filter and refresh stay enabled.
        /// </summary>
        public void LoadEmptyPanel()
        {
            try
            {
                // Neutral state: both content and empty areas hidden, status bar hidden, buttons
                // enabled. The branches below switch on only what applies.
                totalGrid.Visibility = Visibility.Visible;
                otherContentGrid.Visibility = Visibility.Collapsed;
                EmptyGrid.Visibility = Visibility.Collapsed;
                statusbarpanel.Visibility = Visibility.Collapsed;
                btnFilter.IsEnabled = true;
                btnRefresh.IsEnabled = true;
                btnFilteremptygrid.IsEnabled = true;

                // No rows bound: show the empty area and, when errors were recorded in Valuestore,
                // their text.
                if (DtGrdAnalyticsReports.Items.Count == 0)
                {

                    // The empty text is replaced only when the error list has at least one entry.
                    if (MailSuite.Support.Valuestore.errorMessages != null && MailSuite.Support.Valuestore.errorMessages.Count != 0)
                    {


                        // Cleared first, because the multi-message branch appends with +=.
                        emptyTextBlock.Text = "";

                        // A single message is shown on its own, with no heading.
                        if (MailSuite.Support.Valuestore.errorMessages.Count == 1)
                        {
                            foreach (var msg in MailSuite.Support.Valuestore.errorMessages)
                            {
                                emptyTextBlock.Text = msg;
                            }

                        }

                        else if (MailSuite.Support.Valuestore.errorMessages.Count() > 1)
                        {
                            // Several messages get a heading followed by one tabbed bullet line
                            // each.
                            emptyTextBlock.Text += "The following errors occured:" + Environment.NewLine;

                            foreach (var msg in MailSuite.Support.Valuestore.errorMessages)
                            {
                                emptyTextBlock.Text += "\t• " + msg + Environment.NewLine;
                            }

                        }



                    }

                    // The empty area replaces the chart switch, and the status bar is shown.
                    EmptyGrid.Visibility = Visibility.Visible;
                    GrdReportChartView.Visibility = Visibility.Collapsed;
                    statusbarpanel.Visibility = Visibility.Visible;
                    // When a filter produced the empty result, filter and refresh stay enabled so
                    // the filter can be changed. An unfiltered empty result disables filter,
                    // refresh and the empty-grid filter button.
                    if (FrmTeamsOutputDisplay.IsFiltered)
                    {
                        filteredPanel.Visibility = Visibility.Visible;
                        btnFilter.IsEnabled = true;
                        btnRefresh.IsEnabled = true;
                        
                    }
                    else
                    {
                        filteredPanel.Visibility = Visibility.Collapsed;
                        btnFilter.IsEnabled = false;
                        btnRefresh.IsEnabled = false;
                        btnFilteremptygrid.IsEnabled = false;
                    }
                }
                else
                {
                    // Rows exist: show the content area and mark the filtered panel according to
                    // the same static flag.
                    otherContentGrid.Visibility = Visibility.Visible;
                    statusbarpanel.Visibility = Visibility.Visible;
                    if (FrmTeamsOutputDisplay.IsFiltered)
                    {
                        filteredPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        filteredPanel.Visibility = Visibility.Collapsed;
                    }


                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadEmptyPanel", ex.Message);
            }

        }

        #endregion

        #region Event Handlers

        #region Report or Chart view

        /// <summary>
        /// Select for Report and Chart View based on the button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReportView_Click(object sender, RoutedEventArgs e)
        {
            // Shows the report grid, hides the chart grid and bolds the report button.
            // GetInformationForTabControl raises this click last so every load ends on the report
            // view.
            GrdReportView.Visibility = Visibility.Visible;
            GrdChartView.Visibility = Visibility.Collapsed;
            reportlbl.Visibility = Visibility.Visible;
            chartlbl.Visibility = Visibility.Hidden;
            btnChartView.FontWeight = FontWeights.Normal;
            btnReportView.FontWeight = FontWeights.Bold;
        }

        private void btnChartView_Click(object sender, RoutedEventArgs e)
        {
            // The mirror of btnReportView_Click: shows the chart grid and bolds the chart button.
            GrdReportView.Visibility = Visibility.Collapsed;
            GrdChartView.Visibility = Visibility.Visible;
            reportlbl.Visibility = Visibility.Hidden;
            chartlbl.Visibility = Visibility.Visible;
            btnChartView.FontWeight = FontWeights.Bold;
            btnReportView.FontWeight = FontWeights.Normal;
        }


        #endregion

        /// <summary>
        /// Refresh the displayed Output for Summary and Details view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbSummary_Checked(object sender, RoutedEventArgs e)
        {
            // Reloads the grid in the chosen view and then repeats the refresh sequence of
            // GetInformationForTabControl, with FrmOutputDisplay and FillMailAnalyticsChart in
            // place of their Teams versions.
            try
            {
                // IsChecked is a nullable bool, so only true gives "Summary"; false and null both
                // give "Details".
                if (rdbSummary.IsChecked == true)
                {
                    currentView = "Summary";

                }
                else
                {
                    currentView = "Details";
                }

                // Old columns are removed so the dialog can rebuild them for the other layout.
                DtGrdAnalyticsReports.Columns.Clear();

                // TrafficView must be set before ShowDialog, because the dialog fills the grid
                // while it is shown.
                FrmOutputDisplay frmOutputdisplay = new FrmOutputDisplay();
                frmOutputdisplay.dgvExchangeReports = DtGrdAnalyticsReports;
                frmOutputdisplay.TrafficView = currentView;
                frmOutputdisplay.ShowDialog();
                // The dialog must leave a DataView bound; otherwise the next line throws and the
                // error is logged.
                System.Data.DataView dataView = DtGrdAnalyticsReports.ItemsSource as System.Data.DataView;

                LoadColumnsInCombo(dataView.Table);

                // Rebuilds the summarize list before the chart, because the chart builders read
                // its text.
                LoadSummarizebyTimeValue();

                // A fresh snapshot of the rows, so the chart matches the reloaded grid.
                dtChartTable = dataView.Table.DefaultView.ToTable();

                #region

                PnlDateRangeSelection.Visibility = Visibility.Visible;
                if (StrDateRangeFormat.ToLower() == "anytime")
                {
                    lblDateValue.Content = string.Format("{0}", StrDateRangeFormat);
                    PnlSummarizebyTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lblDateValue.Content = string.Format("{0} ({1})", StrDateRangeFormat, StrDateRangeValue);
                }

                if (strReportCategory == "lstResourceMailbox")
                {
                    switch (MailSuite.Support.Valuestore.RoomEventSelectedDate)
                    {
                        case "Start":
                            lblDateRange.Content = "Event Start Date:";
                            break;

                        case "End":
                            lblDateRange.Content = "Event End Date:";
                            break;

                        default:
                            lblDateRange.Content = "Event Created Date:";
                            break;
                    }
                }
                else
                {
                    lblDateRange.Content = "Selected Date:";
                }
                #endregion

                // Resets the chart type to the first item without raising the selection handler.
                cboChartType.SelectionChanged -= cboChartType_SelectionChanged;
                cboChartType.SelectedIndex = 0;
                cboChartType.SelectionChanged += cboChartType_SelectionChanged;

                GrdReportChartView.Visibility = Visibility.Collapsed;
                // Refills the drop-downs and rebuilds the chart from the new snapshot.
                FillMailAnalyticsChart();

                // Ends on the report view after both click handlers have run.
                btnChartView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                btnReportView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                GrdAnalytics.Visibility = Visibility.Visible;

                LoadEmptyPanel();

                // Released once the grid and chart no longer need the dialog.
                frmOutputdisplay.Dispose();

            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbSummary_Checked", ex.Message);
            }
        }

        /// <summary>
        /// export the DataGrid Values to the Document
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports with an empty query string.
                ExportReport("");
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExport_Click", ex.Message);
            }
        }

        /// <summary>
        /// call the Filter Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Pushes the report identity and recipients into Valuestore, where
                // FrmAnalyticsFilter reads them.
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;
                MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;

                // Wait cursor while the filter and reload dialogs run. It is reset to null after
                // the refresh block.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // The filter dialog gets the currently selected columns, along with the volume and
                // time settings below.
                FrmAnalyticsFilter analyticsFilter = new FrmAnalyticsFilter(selectedColumns);
                analyticsFilter.strVolumeSizeRangeDistribution = strVolumeSizeRangeDistribution;
                analyticsFilter.strMailVolumeTimeRange = StrTimeRangeValues;
                DialogResult dr = analyticsFilter.ShowDialog();
                // The filter count and the stack panel flag are read before Dispose, because the
                // dialog's controls are released with it.
                int count = analyticsFilter.lbFilter.Items.Count;
                bool isStackPanelFilterd = analyticsFilter.sFilter;
                analyticsFilter.Dispose();

                // The grid reloads only when the user pressed OK and either listed at least one
                // filter or set the panel filter. Cancelling leaves the current rows.
                if (dr == DialogResult.OK && (count > 0 || isStackPanelFilterd))
                {
                    FrmOutputDisplay frmOutputdisplay = new FrmOutputDisplay();
                    frmOutputdisplay.TrafficView = currentView;
                    // ItemsSource is cleared first, so the dialog binds into an empty grid.
                    DtGrdAnalyticsReports.ItemsSource = null;
                    frmOutputdisplay.dgvExchangeReports = DtGrdAnalyticsReports;
                    frmOutputdisplay.ShowDialog();
                    // FilterQuery is read before the dialog is disposed.
                    string outputquery = frmOutputdisplay.FilterQuery;
                    frmOutputdisplay.Dispose();

                    #region

                    System.Data.DataView dataView = DtGrdAnalyticsReports.ItemsSource as System.Data.DataView;
                    // New snapshot of the filtered rows for the chart.
                    dtChartTable = dataView.Table.DefaultView.ToTable();

                    cboChartType.SelectionChanged -= cboChartType_SelectionChanged;
                    cboChartType.SelectedIndex = 0;
                    cboChartType.SelectionChanged += cboChartType_SelectionChanged;



                    GrdReportChartView.Visibility = Visibility.Collapsed;

                    // Here the view buttons run before the chart build, the reverse of the load
                    // path. The view still ends on the report grid.
                    btnChartView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    btnReportView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    FillMailAnalyticsChart();



                    #region

                    // A non-empty filter query shows the filtered marker.
                    if (!string.IsNullOrEmpty(outputquery))
                    {
                        filteredPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        filteredPanel.Visibility = Visibility.Collapsed;
                    }

                    // LoadEmptyPanel sets filteredPanel again from
                    // FrmTeamsOutputDisplay.IsFiltered, so that flag decides the final state of
                    // the marker.
                    LoadEmptyPanel();
                    #endregion
                    #endregion

                }
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnfilter_click", ex.Message);
            }

        }

        /// <summary>
        /// show mail configure form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes the report identity into Valuestore, and the report name is passed on to
                // the e-mail form.
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;

                // ToTable keeps only the rows the view shows. Copy then gives a second table whose
                // columns can be removed.
                System.Data.DataTable dt = (DtGrdAnalyticsReports.ItemsSource as System.Data.DataView).ToTable();
                System.Data.DataTable dataTable = dt.Copy();
                if (selectedColumns.Count > 0)
                {
                    // Loops over the columns of dt while removing them from the separate copy, so
                    // the collection being enumerated is never changed. An empty selectedColumns
                    // keeps every column.
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!selectedColumns.Contains(dc.ColumnName))
                        {
                            dataTable.Columns.Remove(dc.ColumnName);
                            continue;
                        }
                    }
                }
                // The e-mail form receives the trimmed table and the report name from Valuestore.
                FrmAnalyticsEmail configureEmail = new FrmAnalyticsEmail(dataTable, null, MailSuite.Support.Valuestore.ReportName, "");
                configureEmail.ShowDialog();
                // Disposed once the e-mail form closes.
                configureEmail.Dispose();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEmail_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Refresh the DataGrid View Values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Both Valuestore lists are replaced with new empty lists before any branch runs.
            MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection = new List<string>();
            MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours = new List<DateTime>();
            try
            {
                // Picks the refresh path. Report IDs outside the listed set and categories other
                // than resource mailbox or group traffic show the picker again. Resource mailbox,
                // "Conversation_Reports" and group traffic run the full load. The remaining IDs,
                // such as "MA8" under another category, reload directly with the existing
                // settings.
                if(strReportId != "MA8" && strReportId != "MA9" && strReportId != "MA10" && strReportId != "MAS2" && strReportCategory != "lstResourceMailbox" && strReportId != "Conversation_Reports" && strReportCategory != "group_traffic_logs")
                {

                TeamsUserPicker teamspick = new TeamsUserPicker();
                teamspick.Owner = System.Windows.Application.Current.MainWindow;
                teamspick.UserName = MailSuite.Support.Valuestore.UserName;
                teamspick.Password = MailSuite.Support.Valuestore.Password;
                teamspick.ReportName = strReportId;
                teamspick.ReportType = strReportCategory;
                teamspick.ShowDialog();

                        // A null or empty team list after the picker leaves the current grid
                        // unchanged.
                        if(MailSuite.Support.Valuestore.SelectedTeamsList!=null && MailSuite.Support.Valuestore.SelectedTeamsList.Count>0)
                        {
                            TeamsAnalyticsInputdetails();
                        }

                }
                else if (strReportCategory == "lstResourceMailbox" || strReportId == "Conversation_Reports" || strReportCategory == "group_traffic_logs")
                {
                    // Reruns the full load, which for category "lstteamsanalytics" shows the
                    // picker again.
                    TeamsAnalyticsLoadContet();
                }
                else
                {
                    // Reloads the grid with the settings already stored in Valuestore, without
                    // showing a picker.
                    TeamsAnalyticsInputdetails();
                }
                // Updates the flag and the collection time label on every refresh path that did
                // not throw.
                LoadRecPicker = false;
                lblDataCollTimeText.Text = dateCollectionTime.ToString();
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click", ex.Message);
            }

        }

        private void grupCombo_DropDownClosed(object sender, EventArgs e)
        {
            // Restores the placeholder, because closing the drop-down would otherwise show the
            // chosen item.
            grupCombo.Text = "<-- Select columns -->";
        }

        /// <summary>
        /// For store the select the columns in the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Keeps the placeholder text when the check boxes change the selection.
                grupCombo.Text = "<-- Select columns -->";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "grupCombo_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// to Refresh the Columns selected in the Combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilds the grid columns from the checked boxes, in the order they appear in
                // the picker. Columns not checked stop being displayed, while the bound rows stay
                // the same.
                DtGrdAnalyticsReports.Columns.Clear();
                // Updates selectedColumns from the check boxes before the columns are added.
                GetSelectedItems();
                System.Data.DataTable dataTable = (DtGrdAnalyticsReports.ItemsSource as System.Data.DataView).Table.Copy();
                foreach (string columnName in selectedColumns)
                {
                    try
                    {
                        DataGridTextColumn tcol = new DataGridTextColumn();
                        // Sizes to cell content but stays between 100 and 300 pixels, with wrapped
                        // text both when viewing and when editing.
                        tcol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        tcol.MaxWidth = 300;
                        tcol.MinWidth = 100;
                        Style elementStyle = new Style(typeof(TextBlock));
                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        tcol.ElementStyle = elementStyle;
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        tcol.EditingElementStyle = editingStyle;
                        // Session index columns are never shown, even if checked.
                        if (!columnName.ToLower().Contains("sessionindex"))
                        {
                            // The binding path is the raw column name; the header shows
                            // underscores as spaces, so "Mail_Count" appears as "Mail Count".
                            tcol.Binding = new Binding(columnName);
                            tcol.Header = columnName.Replace('_', ' ');
                            DtGrdAnalyticsReports.Columns.Add(tcol);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("btnRefreshColumns_Click", "btnRefreshColumns_Click", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshColumns_Click", ex.Message);
            }
        }

        private void grupSummarizebyTime_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void grupSummarizebyTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnSummarizebyTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes the report identity, recipients and the chosen summarize text into
                // Valuestore, where the output dialog and the progress handler read them.
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;
                MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                StrTimeRangeValues = grupSummarizebyTime.Text;
                MailSuite.Support.Valuestore.strAnalyticsTimeValue = StrTimeRangeValues;
                // Group traffic reports are summarized in code through a progress dialog. All
                // other categories reload the grid through FrmTeamsOutputDisplay.
                if (strReportCategory != "group_traffic_logs")
                {
                    // A false flag makes the dialog fill the attached grid.
                    _isFirstLoad = false;
                    FrmTeamsOutputDisplay outputDisplay = new FrmTeamsOutputDisplay(_isFirstLoad);
                    outputDisplay.dgvExchangeReports = DtGrdAnalyticsReports;
                    outputDisplay.ShowDialog();
                    System.Data.DataView dataView = DtGrdAnalyticsReports.ItemsSource as System.Data.DataView;

                    // Rebuilds the column picker from the reloaded table. The summarize list is
                    // not rebuilt here, so the current choice stays selected.
                    LoadColumnsInCombo(dataView.Table);

                    // New snapshot of the rows for the chart build.
                    dtChartTable = dataView.Table.DefaultView.ToTable();

                    #region

                    PnlDateRangeSelection.Visibility = Visibility.Visible;
                    if (StrDateRangeFormat.ToLower() == "anytime")
                    {
                        lblDateValue.Content = string.Format("{0}", StrDateRangeFormat);
                    }
                    else
                    {
                        lblDateValue.Content = string.Format("{0} ({1})", StrDateRangeFormat, StrDateRangeValue);
                    }

                    if (strReportCategory == "lstResourceMailbox")
                    {
                        switch (MailSuite.Support.Valuestore.RoomEventSelectedDate)
                        {
                            case "Start":
                                lblDateRange.Content = "Event Start Date:";
                                break;

                            case "End":
                                lblDateRange.Content = "Event End Date:";
                                break;

                            default:
                                lblDateRange.Content = "Event Created Date:";
                                break;
                        }
                    }
                    else
                    {
                        lblDateRange.Content = "Selected Date:";
                    }
                    #endregion


                    // Resets the chart type to the first item without raising the selection
                    // handler.
                    cboChartType.SelectionChanged -= cboChartType_SelectionChanged;
                    cboChartType.SelectedIndex = 0;
                    cboChartType.SelectionChanged += cboChartType_SelectionChanged;

                    GrdReportChartView.Visibility = Visibility.Collapsed;

                    btnChartView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    btnReportView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    // Chart built after the view switch, as in the filter path.
                    FillMailAnalyticsChart();

                    GrdAnalytics.Visibility = Visibility.Visible;

                    LoadEmptyPanel();

                    outputDisplay.Dispose();
                }
                else
                {


                    // The handler is attached before StartProcess, and the process name passed in
                    // is the combo text that ProcessStatus_ProcessStart switches on.
                    ProcessStatus = new ProcessStatusUpdater(false);
                    ProcessStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                    ProcessStatus.StartProcess(null, grupSummarizebyTime.Text, null);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSummarizebyTime_Click", ex.Message);
            }
        }

        private void DtGrdAnalyticsReports_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void DtGrdAnalyticsReports_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        private void DtGrdAnalyticsReports_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void cboMailboxes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cboFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cboChartType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnGenerateChart_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the chart from the current snapshot and selections without reloading any
            // data. The identity is pushed to Valuestore as in the other handlers.
            MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
            MailSuite.Support.Valuestore.ReportId = strReportId;
            MailSuite.Support.Valuestore.ReportName = strReportName;
            FillChartTablesData();
        }

        private void btnSaveChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
                MailSuite.Support.Valuestore.ReportId = strReportId;
                MailSuite.Support.Valuestore.ReportName = strReportName;
                // Asks for a target file. Existing files prompt before being overwritten.
                SaveFileDialog sfd = new SaveFileDialog();

                sfd.OverwritePrompt = true;
                // Several extensions are offered, but the bytes written always come from
                // PngBitmapEncoder, whatever extension is chosen.
                sfd.Filter = "JPEG Image Files (*.JPG)|*.JPG|PNG Image Files (*.PNG)|*.PNG|Bitmap Image Files (*.BMP)|*.BMP|GIF Image Files (*.GIF)|*.GIF|TIFF Image Files (*.TIF;*.TIFF)|*.TIF;*.TIFF|All Files (*.*)|*.*";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    string sFilename = sfd.FileName;
                    try
                    {
                        // Renders the chart at 96 DPI with 250 pixels added to each side length,
                        // so an 800 by 600 chart becomes a 1050 by 850 image.
                        RenderTargetBitmap bmp = new RenderTargetBitmap((int)ChartAnalytics.ActualWidth + 250, (int)ChartAnalytics.ActualHeight + 250, 96, 96, PixelFormats.Default);
                        bmp.Render(ChartAnalytics);
                        // FileMode.Create replaces any existing file. The stream is closed by the
                        // using block even if encoding fails.
                        using (System.IO.FileStream outStream = new System.IO.FileStream(sFilename, System.IO.FileMode.Create))
                        {
                            BitmapEncoder enc = new PngBitmapEncoder();
                            enc.Frames.Add(BitmapFrame.Create(bmp));
                            enc.Save(outStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSaveChart_Click", ex.Message);
                        // A failed render or write is logged and also shown to the user.
                        System.Windows.MessageBox.Show(ex.Message, "Save Chart", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSaveChart_Click", ex.Message);
            }

        }

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region Export To Excel

        /// <summary>
        /// export the current output display to an excel file
        /// </summary>
        /// <param name="ExportQuery"></param>
        /// <returns>Boolean</returns>
        public bool ExportReport(string ExportQuery)
        {
            // Exports the current grid, and the chart when the chart switch is visible, to a file
            // chosen in ExportAnalyticsFile. ChartAnalytics may be set to null for the dialog and
            // is restored at the end. The "Response Time Summary" report also writes three detail
            // files next to the main file.
            bool bResult = false;
            string activeReport = string.Empty;
            string strPath = string.Empty;
            string exportPath = string.Empty;
            // Relative log path, resolved against the program folder by Product.CurrentPath below.
            string ErrorLogPath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";

            MailSuite.Support.Valuestore.ReportCategory = strReportCategory;
            MailSuite.Support.Valuestore.ReportId = strReportId;
            MailSuite.Support.Valuestore.ReportName = strReportName;
            // Kept so the field can be restored after it may be set to null below.
            var chartBeforeExport = ChartAnalytics;

            try
            {

                activeReport = MailSuite.Support.Valuestore.ReportName;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Characters that may not appear in file names become dashes. Example:
                // "In:Out/Ratio=1" becomes "In-Out-Ratio-1".
                activeReport = activeReport.Replace(":", "-");
                activeReport = activeReport.Replace("/", "-");
                activeReport = activeReport.Replace("=", "-");

                // Collects tenant, report name and source user as key and value pairs for this
                // export.
                Dictionary<string, string> dicSetting = new Dictionary<string, string>();
                dicSetting.Add("Tenant Name", MailSuite.Support.Valuestore.TenantName);
                dicSetting.Add("Report Name", activeReport);
                dicSetting.Add("Source", this.UserName);

                strPath = Product.CurrentPath(ref strPath);
                ErrorLogPath = Product.CurrentPath(ref ErrorLogPath);

                // When the report/chart switch is hidden, no chart is passed to the export dialog.
                // The field is restored once the export is finished.
                if (GrdReportChartView.Visibility == Visibility.Collapsed)
                {
                    ChartAnalytics = null;
                }

                // The dialog gets the report name, the chart or null, and the resolved log path,
                // and returns the chosen file path.
                ExportAnalyticsFile exportDialog = new ExportAnalyticsFile(strReportName, ChartAnalytics, ErrorLogPath);

                if (exportDialog.ShowDialog() == DialogResult.OK)
                {
                    // Keeps only the rows the view shows, then removes unselected columns from a
                    // copy so the loop is not affected. An empty selectedColumns keeps every
                    // column.
                    System.Data.DataTable dt = (DtGrdAnalyticsReports.ItemsSource as System.Data.DataView).ToTable();
                    System.Data.DataTable dataTable = dt.Copy();
                    if (selectedColumns.Count > 0)
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (!selectedColumns.Contains(dc.ColumnName))
                            {
                                dataTable.Columns.Remove(dc.ColumnName);
                                continue;
                            }
                        }
                    }

                    exportPath = exportDialog.filePath;
                    try
                    {
                        // Any existing file at the target path is deleted first. A failed delete
                        // is ignored, and the export still runs.
                        if (File.Exists(exportPath))
                        {
                            File.Delete(exportPath);
                        }
                    }
                    catch { }

                    // Every report writes the trimmed table. "Response Time Summary" also writes
                    // its three detail files and shows its own success message afterwards.
                    if (strReportName != "Response Time Summary")
                    {
                        ExportTableToFile(dataTable, exportPath);
                    }
                    else if (strReportName == "Response Time Summary")
                    {
                        ExportTableToFile(dataTable, exportPath);
                        ReponseTimeSummaryExport(strReportName, exportPath);
                        System.Windows.MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportReport()", ex.Message);
                bResult = false;

            }

            // Runs after the try and catch, so the chart field is restored whether the export
            // succeeded, failed or was cancelled.
            ChartAnalytics = chartBeforeExport;
            return bResult;
        }

        /// <summary>
        /// Export the DataTable to Excel File
        /// </summary>
        /// <param name="dbTable"></param>
        /// <param name="exportPath"></param>
        private void ExportTableToFile(System.Data.DataTable dbTable, string exportPath)
        {
            // Hands one table, plus the current ChartAnalytics value, to ExportAnalyitcsExch. That
            // value may be null while ExportReport runs. The export always uses the overwrite
            // option.
            try
            {
                ExportAnalyitcsExch export = new ExportAnalyitcsExch();
                Mail_Analytics.OverwriteCondition options = Mail_Analytics.OverwriteCondition.overwrite;

                options = Mail_Analytics.OverwriteCondition.overwrite;

                bool activate = false;

                // The activate flag is true only for the free evaluation type.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.FreeEvaluation)
                {
                    activate = true;
                }
                else
                {
                    activate = false;
                }

                export.ExporttoLocal(dbTable, ChartAnalytics, exportPath, options, strReportName, activate,"");

                // Success is confirmed only when the file exists afterwards. "Response Time
                // Summary" is excluded because ExportReport shows its message after the detail
                // files.
                if (File.Exists(exportPath) && strReportName != "Response Time Summary")
                {
                    System.Windows.MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);

            }

        }

        private void ReponseTimeSummaryExport(string strReportName, string filePath)
        {

            // Exports one detail file per table, using a name that depends on the table. Each pass
            // reopens the connection, because the fetch methods close it.
            List<string> TableNames = new List<string>();
            TableNames.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
            TableNames.Add("TBL_NOResponseMail_7");
            TableNames.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");

            DataTable dtTable = new DataTable();

            // Reloads the database settings from Valuestore instead of relying on the fields set
            // earlier.
            SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
            SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
            SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
            SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
            DBType = MailSuite.Support.Valuestore.DBType;

            string dbname = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");

            foreach (var TableName in TableNames)
            {
                // A table whose connection fails to open is skipped, and no file is written for
                // it.
                if (MailSuite.Support.Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, dbname, out Sqlconnection, out oledbconn, out Sqliteconn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
                {
                    dtTable.Clear();
                    string strPath = string.Empty;
                    string formatstring = string.Empty;
                    string ErrorLogPath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";



                    // This dialog instance is used only for its GetSessionIndex lookup and the
                    // TrafficView value.
                    FrmOutputDisplay _outputDisplay = new FrmOutputDisplay();
                    _outputDisplay.TrafficView = currentView;

                    strPath = MailSuite.Support.Product.CurrentPath(ref strPath);
                    ErrorLogPath = MailSuite.Support.Product.CurrentPath(ref ErrorLogPath);
                    // Constructed for each table, though it is never shown in this method.
                    ExportAnalyticsFile exportDialog = new ExportAnalyticsFile(strReportName, ChartAnalytics, ErrorLogPath);

                    #region
                    // Assigning strReportName changes only the parameter, which hides the field,
                    // so the report name stored on the control is left as it was.
                    if (TableName == "TBL_InboxConversation_Analytics_ExceedTime_8")
                    {
                        strReportName = "Exceed Time Mails Details";
                    }
                    else if (TableName == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                    {
                        strReportName = "Non Exceed Time Mails Details";
                    }
                    else if (TableName == "TBL_NOResponseMail_7")
                    {
                        strReportName = "No Response Mails Details";
                    }
                    #endregion

                    string exportPath = filePath;
                    string folder = System.IO.Path.GetDirectoryName(exportPath);
                    // The detail file goes into the main file's folder with the detail name and
                    // the extension from Valuestore. Example: "out\summary.xlsx" with an "xlsx"
                    // setting gives "out\No Response Mails Details.xlsx".
                    exportPath = string.Format("{0}\\{1}.{2}", folder, strReportName, MailSuite.Support.Valuestore.exportfiletype);

                    // Only rows from the session index returned for this table are read.
                    int SessionIndex = _outputDisplay.GetSessionIndex(TableName, Sqlconnection, oledbconn, Sqliteconn, DBType);
                    dtTable = new DataTable();
                    // The branch must match the connection OpenSQLConnection filled. Any other
                    // DBType leaves dtTable empty, and an empty file is still written.
                    if (DBType == 0)
                    {
                        getrecordsfrmMdb(TableName, oledbconn, ref dtTable, SessionIndex);
                    }
                    else if (DBType == 1)
                    {
                        getrecordsfrmsql(TableName, Sqlconnection, ref dtTable, SessionIndex);
                    }
                    else if (DBType == 2)
                    {
                        getrecordsfromsqlLite(TableName, Sqliteconn, ref dtTable, SessionIndex);
                    }

                    ExportTableToFile(dtTable, exportPath);

                }

            }
        }
        #endregion

        /// <summary>
        /// To Retrieve the Report View from the dblite
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="Sqliteconn"></param>
        /// <param name="recordscollection"></param>
        /// <param name="sessionindex"></param>
        private void getrecordsfromsqlLite(string tablename, SQLiteConnection Sqliteconn, ref System.Data.DataTable recordscollection, int sessionindex)
        {
            // SQLite reader for the three detail tables. The two exceed-time tables are filled
            // straight from the query. The no-response table is loaded with its "Reply Type"
            // column, optionally reduced to human replies, and copied into seven text columns
            // without that field. Any exception is swallowed, and the table keeps whatever was
            // read before it.
            try
            {
                System.Data.DataTable dtTable = new System.Data.DataTable();
                recordscollection = new System.Data.DataTable();
                string query = string.Empty;

                if (tablename == "TBL_InboxConversation_Analytics_ExceedTime_8" || tablename == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                {
                    query = string.Empty;
                    // The table name and session index are inserted into the SQL text with
                    // string.Format.
                    query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", tablename, sessionindex);
                }
                else if (tablename == "TBL_NOResponseMail_7")
                {
                    query = string.Empty;
                    query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", tablename, sessionindex);

                    // CommandTimeout 0 lets the query run without a time limit.
                    SQLiteDataAdapter sqladaper = new SQLiteDataAdapter(new SQLiteCommand(query, Sqliteconn) { CommandTimeout = 0 });
                    sqladaper.Fill(dtTable);
                    sqladaper.Dispose();
                    // With this setting, only rows whose "Reply Type" lower-cases to "humanreply"
                    // are kept. A null reply type throws on ToLower, and the outer catch ends the
                    // read.
                    if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails)
                    {
                        var queryResult = dtTable.AsEnumerable().Where(myRow => myRow.Field<string>("Reply Type").ToLower() == "humanreply").Select(myRow => new
                        {
                            mailboxusername = myRow.Field<string>("User Mailbox Name"),
                            MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                            ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                            ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                            ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                            ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                            ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")
                        });
                        // The output table is rebuilt with seven untyped columns, so every copied
                        // value, including the time, is stored as text.
                        recordscollection.Clear();
                        recordscollection.Columns.Add("User Mailbox Name");
                        recordscollection.Columns.Add("User Email Address");
                        recordscollection.Columns.Add("Received Mailbox From Address");
                        recordscollection.Columns.Add("Received Mail To Address");
                        recordscollection.Columns.Add("Received Mail CC");
                        recordscollection.Columns.Add("Received Mail Subject");
                        recordscollection.Columns.Add("Received Mail Time");
                        // An empty result leaves the seven columns with no rows.
                        if (queryResult.ToList().Count != 0)
                        {
                            foreach (var message in queryResult)
                            {
                                var rows = recordscollection.NewRow();
                                rows["User Mailbox Name"] = message.mailboxusername;
                                rows["User Email Address"] = message.MailboxEmailAddress;
                                rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                                rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                                rows["Received Mail CC"] = message.ReceivedMailCC;
                                rows["Received Mail Subject"] = message.ReceivedMailSubject;
                                rows["Received Mail Time"] = message.ReceivedMailTime;
                                recordscollection.Rows.Add(rows);
                            }
                        }

                    }
                    else
                    {
                        // Without the setting, every row is copied in the same way.
                        var queryResult = dtTable.AsEnumerable().Select(myRow => new
                        {
                            mailboxusername = myRow.Field<string>("User Mailbox Name"),
                            MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                            ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                            ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                            ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                            ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                            ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")
                        });
                        recordscollection.Clear();
                        recordscollection.Columns.Add("User Mailbox Name");
                        recordscollection.Columns.Add("User Email Address");
                        recordscollection.Columns.Add("Received Mailbox From Address");
                        recordscollection.Columns.Add("Received Mail To Address");
                        recordscollection.Columns.Add("Received Mail CC");
                        recordscollection.Columns.Add("Received Mail Subject");
                        recordscollection.Columns.Add("Received Mail Time");
                        if (queryResult.ToList().Count != 0)
                        {
                            foreach (var message in queryResult)
                            {
                                var rows = recordscollection.NewRow();
                                rows["User Mailbox Name"] = message.mailboxusername;
                                rows["User Email Address"] = message.MailboxEmailAddress;
                                rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                                rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                                rows["Received Mail CC"] = message.ReceivedMailCC;
                                rows["Received Mail Subject"] = message.ReceivedMailSubject;
                                rows["Received Mail Time"] = message.ReceivedMailTime;
                                recordscollection.Rows.Add(rows);
                            }
                        }
                    }
                }

                // The two exceed-time tables are filled directly, keeping the column types the
                // provider reports.
                if (tablename != "TBL_NOResponseMail_7")
                {
                    SQLiteDataAdapter sqladaper = new SQLiteDataAdapter(new SQLiteCommand(query, Sqliteconn) { CommandTimeout = 0 });
                    sqladaper.Fill(recordscollection);
                    sqladaper.Dispose();
                }


                // The connection is closed after each table, which is why ReponseTimeSummaryExport
                // reopens it.
                Sqliteconn.Close();


            }
            catch
            { }
        }

        /// <summary>
        /// To Retrieve the report view from the sqlserver
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="Sqlconnection"></param>
        /// <param name="recordscollection"></param>
        /// <param name="sessionindex"></param>
        private void getrecordsfrmsql(string tablename, SqlConnection Sqlconnection, ref System.Data.DataTable recordscollection, int sessionindex)
        {
            // SQL Server version of getrecordsfromsqlLite with the same per-table rules. It has no
            // try block, so errors reach ReponseTimeSummaryExport, which has no handler of its
            // own, and ExportReport logs them.
            System.Data.DataTable dtTable = new System.Data.DataTable();
            recordscollection = new System.Data.DataTable();
            string query = string.Empty;
            if (tablename == "TBL_InboxConversation_Analytics_ExceedTime_8" || tablename == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
            {
                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", tablename, sessionindex);
            }
            else if (tablename == "TBL_NOResponseMail_7")
            {
                // Only the last of these three assignments is used: the query that also reads
                // "Reply Type".
                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time] From {0} where [SessionIndex] = {1}", tablename, sessionindex);
                query = string.Empty;
                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", tablename, sessionindex);

                SqlDataAdapter sqladaper = new SqlDataAdapter(new SqlCommand(query, Sqlconnection) { CommandTimeout = 0 });
                sqladaper.Fill(dtTable);
                sqladaper.Dispose();
                // Keeps only "humanreply" rows, compared after lower-casing, when the setting is
                // on.
                if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails)
                {

                    var queryResult = dtTable.AsEnumerable().Where(myRow => myRow.Field<string>("Reply Type").ToLower() == "humanreply").Select(myRow => new
                    {
                        mailboxusername = myRow.Field<string>("User Mailbox Name"),
                        MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                        ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                        ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                        ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                        ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                        ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")
                    });
                    // Rebuilds the output table with seven text columns, without "Reply Type".
                    recordscollection.Clear();
                    recordscollection.Columns.Add("User Mailbox Name");
                    recordscollection.Columns.Add("User Email Address");
                    recordscollection.Columns.Add("Received Mailbox From Address");
                    recordscollection.Columns.Add("Received Mail To Address");
                    recordscollection.Columns.Add("Received Mail CC");
                    recordscollection.Columns.Add("Received Mail Subject");
                    recordscollection.Columns.Add("Received Mail Time");
                    if (queryResult.ToList().Count != 0)
                    {
                        foreach (var message in queryResult)
                        {
                            var rows = recordscollection.NewRow();
                            rows["User Mailbox Name"] = message.mailboxusername;
                            rows["User Email Address"] = message.MailboxEmailAddress;
                            rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                            rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                            rows["Received Mail CC"] = message.ReceivedMailCC;
                            rows["Received Mail Subject"] = message.ReceivedMailSubject;
                            rows["Received Mail Time"] = message.ReceivedMailTime;
                            recordscollection.Rows.Add(rows);
                        }
                    }

                }
                else
                {
                    // Without the setting, every row is copied in the same way.
                    var queryResult = dtTable.AsEnumerable().Select(myRow => new
                    {
                        mailboxusername = myRow.Field<string>("User Mailbox Name"),
                        MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                        ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                        ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                        ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                        ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                        ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")
                    });
                    recordscollection.Clear();
                    recordscollection.Columns.Add("User Mailbox Name");
                    recordscollection.Columns.Add("User Email Address");
                    recordscollection.Columns.Add("Received Mailbox From Address");
                    recordscollection.Columns.Add("Received Mail To Address");
                    recordscollection.Columns.Add("Received Mail CC");
                    recordscollection.Columns.Add("Received Mail Subject");
                    recordscollection.Columns.Add("Received Mail Time");
                    if (queryResult.ToList().Count != 0)
                    {
                        foreach (var message in queryResult)
                        {
                            var rows = recordscollection.NewRow();
                            rows["User Mailbox Name"] = message.mailboxusername;
                            rows["User Email Address"] = message.MailboxEmailAddress;
                            rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                            rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                            rows["Received Mail CC"] = message.ReceivedMailCC;
                            rows["Received Mail Subject"] = message.ReceivedMailSubject;
                            rows["Received Mail Time"] = message.ReceivedMailTime;
                            recordscollection.Rows.Add(rows);
                        }
                    }
                }

            }


            // The exceed-time tables are filled directly, and the connection is closed in this
            // branch.
            if (tablename != "TBL_NOResponseMail_7")
            {
                SqlDataAdapter sqladaper = new SqlDataAdapter(new SqlCommand(query, Sqlconnection) { CommandTimeout = 0 });
                sqladaper.Fill(recordscollection);
                Sqlconnection.Close();
                sqladaper.Dispose();
            }


        }

        /// <summary>
        /// To Retrieve Report View from the MDBFile
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="oledbconn"></param>
        /// <param name="recordscollection"></param>
        /// <param name="sessionindex"></param>
        private void getrecordsfrmMdb(string tablename, OleDbConnection oledbconn, ref System.Data.DataTable recordscollection, int sessionindex)
        {
            // OleDb version of the same reader, for DBType 0, with the same per-table rules. Like
            // the SQL Server version, errors propagate to the caller.
            System.Data.DataTable dtTable = new System.Data.DataTable();
            recordscollection = new System.Data.DataTable();
            string query = string.Empty;
            if (tablename == "TBL_InboxConversation_Analytics_ExceedTime_8" || tablename == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
            {

                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Sent Mail Subject],[Sent Mail From Address],[Sent Mail To Address],[Sent Mail CC],[Sent Mail Time],[Response Mail Time Duration],[Received Mail Subject],[Received Mail From Address],[Received Mail To Address],[Received Mail CC],[Received Mail ReceivedTime] From {0} where [SessionIndex] = {1}", tablename, sessionindex);
            }
            else if (tablename == "TBL_NOResponseMail_7")
            {
                // As in the SQL Server reader, the final assignment with "Reply Type" is the query
                // that runs.
                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time] From {0} where [SessionIndex] = {1}", tablename, sessionindex);
                query = string.Empty;
                query = string.Format("SELECT [User Mailbox Name],[User Email Address],[Received Mailbox From Address],[Received Mail To Address],[Received Mail CC],[Received Mail Subject],[Received Mail Time],[Reply Type] From {0} where [SessionIndex] = {1}", tablename, sessionindex);

                OleDbDataAdapter sqladaper = new OleDbDataAdapter(new OleDbCommand(query, oledbconn) { CommandTimeout = 0 });
                sqladaper.Fill(dtTable);
                sqladaper.Dispose();
                // Human replies only when the setting is on, compared in lower case.
                if (MailSuite.Support.Valuestore.ReportSummaryExcludeAutoMails)
                {
                    var queryResult = dtTable.AsEnumerable().Where(myRow => myRow.Field<string>("Reply Type").ToLower() == "humanreply").Select(myRow => new
                    {
                        mailboxusername = myRow.Field<string>("User Mailbox Name"),
                        MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                        ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                        ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                        ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                        ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                        ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")

                    });
                    // Output rebuilt with seven text columns.
                    recordscollection.Clear();
                    recordscollection.Columns.Add("User Mailbox Name");
                    recordscollection.Columns.Add("User Email Address");
                    recordscollection.Columns.Add("Received Mailbox From Address");
                    recordscollection.Columns.Add("Received Mail To Address");
                    recordscollection.Columns.Add("Received Mail CC");
                    recordscollection.Columns.Add("Received Mail Subject");
                    recordscollection.Columns.Add("Received Mail Time");
                    if (queryResult.ToList().Count != 0)
                    {
                        foreach (var message in queryResult)
                        {
                            var rows = recordscollection.NewRow();
                            rows["User Mailbox Name"] = message.mailboxusername;
                            rows["User Email Address"] = message.MailboxEmailAddress;
                            rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                            rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                            rows["Received Mail CC"] = message.ReceivedMailCC;
                            rows["Received Mail Subject"] = message.ReceivedMailSubject;
                            rows["Received Mail Time"] = message.ReceivedMailTime;
                            recordscollection.Rows.Add(rows);
                        }
                    }

                }
                else
                {
                    // Without the setting, all rows are copied in the same way.
                    var queryResult = dtTable.AsEnumerable().Select(myRow => new
                    {
                        mailboxusername = myRow.Field<string>("User Mailbox Name"),
                        MailboxEmailAddress = myRow.Field<string>("User Email Address"),
                        ReceivedMailFromAddress = myRow.Field<string>("Received Mailbox From Address"),
                        ReceivedMailToAddress = myRow.Field<string>("Received Mail To Address"),
                        ReceivedMailCC = myRow.Field<string>("Received Mail CC"),
                        ReceivedMailSubject = myRow.Field<string>("Received Mail Subject"),
                        ReceivedMailTime = myRow.Field<DateTime>("Received Mail Time")
                    });
                    recordscollection.Clear();
                    recordscollection.Columns.Add("User Mailbox Name");
                    recordscollection.Columns.Add("User Email Address");
                    recordscollection.Columns.Add("Received Mailbox From Address");
                    recordscollection.Columns.Add("Received Mail To Address");
                    recordscollection.Columns.Add("Received Mail CC");
                    recordscollection.Columns.Add("Received Mail Subject");
                    recordscollection.Columns.Add("Received Mail Time");
                    if (queryResult.ToList().Count != 0)
                    {
                        foreach (var message in queryResult)
                        {
                            var rows = recordscollection.NewRow();
                            rows["User Mailbox Name"] = message.mailboxusername;
                            rows["User Email Address"] = message.MailboxEmailAddress;
                            rows["Received Mailbox From Address"] = message.ReceivedMailFromAddress;
                            rows["Received Mail To Address"] = message.ReceivedMailToAddress;
                            rows["Received Mail CC"] = message.ReceivedMailCC;
                            rows["Received Mail Subject"] = message.ReceivedMailSubject;
                            rows["Received Mail Time"] = message.ReceivedMailTime;
                            recordscollection.Rows.Add(rows);
                        }
                    }
                }


            }

            // Direct fill for the exceed-time tables, then the connection is closed.
            if (tablename != "TBL_NOResponseMail_7")
            {
                OleDbDataAdapter sqladaper = new OleDbDataAdapter(new OleDbCommand(query, oledbconn) { CommandTimeout = 0 });
                sqladaper.Fill(recordscollection);
                oledbconn.Close();
                sqladaper.Dispose();
            }
        }

        /// <summary>
        /// Fill the mailbox and folder lists and build the chart
        /// </summary>
        private void FillMailAnalyticsChart()
        {
            // Works the same way as FillTeamsAnalyticsChart. The summary/details, filter and
            // summarize handlers call this one.
            try
            {
                if (strReportCategory != "lstResourceMailbox")
                {
                    FillMailboxDropdropwnList();

                    FillMailboxFoldersDropdropwnList();
                }

                FillChartTablesData();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailAnalyticsChart()", ex.Message);
            }
        }

        /// <summary>
        /// Lists each distinct "Email Address" value from dtChartTable, then selects the first.
        /// </summary>
        private void FillMailboxDropdropwnList()
        {
            try
            {
                cboMailboxes.Items.Clear();

                List<object> CollName = dtChartTable.AsEnumerable().Select(dtrow => dtrow["Email Address"]).Distinct().ToList();
                if (CollName.ToList().Count > 0)
                {
                    foreach (var x in CollName)
                    {
                        cboMailboxes.Items.Add(x);
                    }
                }
                cboMailboxes.SelectedIndex = 0;
                cboMailboxes.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxDropdropwnList()", ex.Message);
            }
        }

        /// <summary>
        /// Lists each distinct "Folder Name" value and sets selectedFolders to the first.
        /// </summary>
        private void FillMailboxFoldersDropdropwnList()
        {
            try
            {
                selectedFolders.Clear();
                cboFolders.Items.Clear();

                List<object> CollName = dtChartTable.AsEnumerable().Select(dtrow => dtrow["Folder Name"]).Distinct().ToList();

                if (CollName.ToList().Count > 0)
                {
                    foreach (var x in CollName)
                    {
                        cboFolders.Items.Add(x);
                    }
                }
                cboFolders.SelectedIndex = 0;
                selectedFolders.Add(cboFolders.Text);

                cboFolders.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxFoldersDropdropwnList()", ex.Message);
            }
        }

        #region "Retrive the selectd column in combo"

        /// <summary>
        /// used to Retrive the selected columns from the combobox
        /// </summary>
        private void GetSelectedItems()
        {

            // Rebuilds selectedColumns from the checked boxes in picker order, adding each name
            // only once. An item whose content is not a CheckBox throws, is logged, and is
            // skipped.
            try
            {
                selectedColumns.Clear();
                foreach (ComboBoxItem item in grupCombo.Items)
                {
                    try
                    {
                        CheckBox chkBox = item.Content as CheckBox;

                        if (chkBox.IsChecked == true && selectedColumns.Cast<string>().Where(columnName => columnName == chkBox.Content.ToString()).ToList().Count == 0)
                        {
                            selectedColumns.Add(chkBox.Content.ToString());
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", ex.Message);
                    }
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// To summarize the records based on the different Time Range
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessStatus_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                // Marquee style with cancel enabled, because the builders below report no
                // percentage.
                ProcessStatus.ShowProgressBar = true;
                ProcessStatus.CanCancel = true;
                ProcessStatus.MarqueeStyle = true;//set marqeee style

                try
                {
                    // The process name is the summarize text passed to StartProcess. "Summary" and
                    // "None" give plain counts. Names without a case, such as "Week", do nothing.
                    switch (e.ProcessName)
                    {
                        case "Summary":
                        case "None":
                            // BeginInvoke queues the builder on the control's dispatcher, so it
                            // runs after this handler returns and can update the grid.
                            Dispatcher.BeginInvoke(new System.Action(() =>
                            {

                                GetSummaryView();

                            }), null);
                            break;

                        case "Hour of day":
                            Dispatcher.BeginInvoke(new System.Action(() =>
                            {

                                GetHourOfDayView();

                            }), null);
                            break;

                        case "Day of week":
                            Dispatcher.BeginInvoke(new System.Action(() =>
                            {

                                GetDayOfWeekView();

                            }), null);
                            break;

                        case "Day":
                            Dispatcher.BeginInvoke(new System.Action(() =>
                            {

                                GetDayView();

                            }), null);
                            break;


                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);

            }
        }

        /// <summary>
        /// Reads group traffic rows for this control's collection time, copies them into a typed
        /// table, then counts rows per distinct group, mailbox and message type. The counts replace
        /// the grid's columns and rows.
        /// </summary>
        private void GetSummaryView()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string exchangeserveraddr = string.Empty;
                string ImpersonationAccount = string.Empty;
                string ImpersonationPassword = string.Empty;
                short AuthenticationType = 0;
                short Dbnameid = 0;
                string TenantName = MailSuite.Support.Valuestore.TenantName;
                // Builds the path of the server settings XML under the log folder.
                string filepath = string.Format(@"{0}\{1}\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                // Reads the settings and returns an open connection object for the configured
                // provider. It is cast below according to DBType.
                object conn = ds.GetSqlServerSettingsFromXML(filepath, ref AuthenticationType, ref exchangeserveraddr, ref ImpersonationAccount, ref ImpersonationPassword, ref Dbnameid, TenantName);
                System.Data.DataTable dtTable = new System.Data.DataTable();
                dtTable.Columns.Add("Group Name");
                dtTable.Columns.Add("Mailbox Name");
                dtTable.Columns.Add("Received Date", typeof(DateTime));
                dtTable.Columns.Add("Sender Address");
                dtTable.Columns.Add("Recipient Address");
                dtTable.Columns.Add("Subject");
                dtTable.Columns.Add("Message Type");

                System.Data.DataTable dtMailDetails = new System.Data.DataTable();
                // SQLite and SQL Server are handled. Any other DBType leaves dtTable empty, so the
                // grid shows only headers.
                if (MailSuite.Support.Valuestore.DBType == 2)
                {

                    SQLiteConnection Sqliteconn = (SQLiteConnection)conn;
                    // Only rows whose [CurrentDate] matches collectionStartTime to the second are
                    // read.
                    SQLiteDataAdapter sqladap = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqliteconn) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            // DateTime.Parse uses the current culture, so the stored text must be
                            // in a format that culture reads. Anything else throws, and the whole
                            // view is logged as failed.
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            // Each row is marked unchanged as soon as it is added.
                            dtTable.AcceptChanges();
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == 1)
                {
                    SqlConnection Sqlconnection = (SqlConnection)conn;
                    SqlDataAdapter sqladap = new SqlDataAdapter(new SqlCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqlconnection) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }

                DateTime start = DateTime.Now;
                DateTime end = DateTime.Now;
                GetSelectedDateTime(ref start, ref end);

                System.Data.DataTable dtDetails = new System.Data.DataTable();

                // One entry per group, mailbox and type, with duplicates removed by Distinct.
                var result = from names in dtTable.AsEnumerable()
                             select new { GroupName = names.Field<string>("Group Name"), mailboxname = names.Field<string>("Mailbox Name"), type = names.Field<string>("Message Type") };

                var GroupNames = result.Distinct();

                dtDetails.Columns.Add("Group Name", typeof(string));
                dtDetails.Columns.Add("Mailbox Name", typeof(string));
                dtDetails.Columns.Add("Mail Count", typeof(int));
                dtDetails.Columns.Add("Message Type", typeof(string));

                if (GroupNames.ToList().Count > 0)
                {
                    foreach (var Mail in GroupNames)
                    {
                        DataRow row = dtDetails.NewRow();
                        row["Group Name"] = Mail.GroupName;
                        row["Mailbox Name"] = Mail.mailboxname;
                        int mailCountResult = 0;
                        // Counts matching raw rows. Example: three rows for the same group,
                        // mailbox and "Received" type give a Mail Count of 3.
                        mailCountResult = dtTable.Rows.Cast<DataRow>().Where(item => item["Group Name"].ToString() == Mail.GroupName && item["Mailbox Name"].ToString() == Mail.mailboxname && item["Message Type"].ToString() == Mail.type).Count();
                        row["Mail Count"] = mailCountResult;
                        row["Message Type"] = Mail.type;
                        dtDetails.Rows.Add(row);
                    }
                }

                DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                EmptyGrid.Visibility = Visibility.Collapsed;
                // Export and e-mail are enabled because the grid now has a table, even an empty
                // one.
                btnExport.IsEnabled = true;
                btnEmail.IsEnabled = true;

                // The code defines the columns itself instead of letting the grid generate them.
                DtGrdAnalyticsReports.Columns.Clear();

                foreach (DataColumn col in dtDetails.Columns)
                {


                    try
                    {
                        DataGridTextColumn coldef = new DataGridTextColumn();
                        //set the column size fit to cells
                        coldef.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        coldef.MaxWidth = 300;
                        coldef.MinWidth = 100;
                        //set text wrapping for datacells
                        Style elementStyle = new Style(typeof(TextBlock));
                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.ElementStyle = elementStyle;

                        //set text wrapping for editing cells
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.EditingElementStyle = editingStyle;


                        coldef.Binding = new Binding(col.ColumnName);
                        //get column name
                        string columnName = col.ColumnName;
                        coldef.Header = columnName;
                        DtGrdAnalyticsReports.Columns.Add(coldef);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummaryView", ex.Message);
                    }
                }
                // Binding the view last shows the rows under the columns just defined.
                DtGrdAnalyticsReports.ItemsSource = dtDetails.DefaultView;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummaryView", ex.Message);
            }
        }

        /// <summary>
        /// Builds the same kind of table as GetSummaryView, plus one column per hour of "Received
        /// Date". Each row holds the count for each hour and a Mail Count equal to their sum.
        /// </summary>
        private void GetHourOfDayView()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string exchangeserveraddr = string.Empty;
                string ImpersonationAccount = string.Empty;
                string ImpersonationPassword = string.Empty;
                short AuthenticationType = 0;
                short Dbnameid = 0;
                string TenantName = MailSuite.Support.Valuestore.TenantName;
                string filepath = string.Format(@"{0}\{1}\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                object conn = ds.GetSqlServerSettingsFromXML(filepath, ref AuthenticationType, ref exchangeserveraddr, ref ImpersonationAccount, ref ImpersonationPassword, ref Dbnameid, TenantName);
                System.Data.DataTable dtTable = new System.Data.DataTable();
                dtTable.Columns.Add("Group Name");
                dtTable.Columns.Add("Mailbox Name");
                dtTable.Columns.Add("Received Date", typeof(DateTime));
                dtTable.Columns.Add("Sender Address");
                dtTable.Columns.Add("Recipient Address");
                dtTable.Columns.Add("Subject");
                dtTable.Columns.Add("Message Type");

                System.Data.DataTable dtMailDetails = new System.Data.DataTable();
                if (MailSuite.Support.Valuestore.DBType == 2)
                {

                    SQLiteConnection Sqliteconn = (SQLiteConnection)conn;
                    SQLiteDataAdapter sqladap = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqliteconn) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == 1)
                {
                    SqlConnection Sqlconnection = (SqlConnection)conn;
                    SqlDataAdapter sqladap = new SqlDataAdapter(new SqlCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqlconnection) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }


                System.Data.DataTable dtDetails = new System.Data.DataTable();

                var result = from names in dtTable.AsEnumerable()
                             select new { GroupName = names.Field<string>("Group Name"), mailboxname = names.Field<string>("Mailbox Name"), type = names.Field<string>("Message Type") };

                var GroupNames = result.Distinct();

                dtDetails.Columns.Add("Group Name", typeof(string));
                dtDetails.Columns.Add("Mailbox Name", typeof(string));
                // Column names are not zero-padded: hour 9 gives "9:00 to 9:59" and hour 23 gives
                // "23:00 to 23:59".
                for (int h = 0; h <= 23; h++)
                {
                    dtDetails.Columns.Add(h + ":00 to " + h + ":59", typeof(double));
                }
                dtDetails.Columns.Add("Mail Count", typeof(int));
                dtDetails.Columns.Add("Message Type", typeof(string));

                if (GroupNames.ToList().Count > 0)
                {
                    foreach (var Mail in GroupNames)
                    {
                        DataRow row = dtDetails.NewRow();
                        row["Group Name"] = Mail.GroupName;
                        row["Mailbox Name"] = Mail.mailboxname;
                        int mailCountResult = 0;
                        for (int currentHour = 0; currentHour <= 23; currentHour++)
                        {
                            int totalmailcountperhour = 0;
                            // Counts rows whose "Received Date" hour matches, for this group,
                            // mailbox and type. Field<DateTime> works because the column was
                            // created as DateTime.
                            totalmailcountperhour = (from DataRow item in dtTable.Rows
                                                     where item.Field<DateTime>("Received Date").Hour == currentHour && item["Group Name"].ToString() == Mail.GroupName && item["Mailbox Name"].ToString() == Mail.mailboxname && item["Message Type"].ToString() == Mail.type
                                                     select item).Count();

                            // The key must be built exactly as at column creation. It is, and the
                            // int count is stored into the double column.
                            row[currentHour + ":00" + " to " + currentHour + ":59"] = totalmailcountperhour;
                            mailCountResult += totalmailcountperhour;
                        }
                        // The hourly counts add up to the row total, so Mail Count equals the
                        // number of matching rows.
                        row["Mail Count"] = mailCountResult;
                        row["Message Type"] = Mail.type;
                        dtDetails.Rows.Add(row);
                    }
                }
                DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                EmptyGrid.Visibility = Visibility.Collapsed;
                btnExport.IsEnabled = true;
                btnEmail.IsEnabled = true;

                DtGrdAnalyticsReports.Columns.Clear();

                foreach (DataColumn col in dtDetails.Columns)
                {


                    try
                    {
                        DataGridTextColumn coldef = new DataGridTextColumn();
                        //set the column size fit to cells
                        coldef.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        coldef.MaxWidth = 300;
                        coldef.MinWidth = 100;
                        //set text wrapping for datacells
                        Style elementStyle = new Style(typeof(TextBlock));
                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.ElementStyle = elementStyle;

                        //set text wrapping for editing cells
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.EditingElementStyle = editingStyle;


                        coldef.Binding = new Binding(col.ColumnName);
                        //get column name
                        string columnName = col.ColumnName;
                        coldef.Header = columnName;
                        DtGrdAnalyticsReports.Columns.Add(coldef);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetHourOfDayView", ex.Message);
                    }
                }
                DtGrdAnalyticsReports.ItemsSource = dtDetails.DefaultView;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetHourOfDayView", ex.Message);
            }
        }

        /// <summary>
        /// Builds the weekday version of the table: one column per day from Monday to Sunday, each
        /// holding the count for that weekday, plus a total Mail Count.
        /// </summary>
        private void GetDayOfWeekView()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string exchangeserveraddr = string.Empty;
                string ImpersonationAccount = string.Empty;
                string ImpersonationPassword = string.Empty;
                short AuthenticationType = 0;
                short Dbnameid = 0;
                string TenantName = MailSuite.Support.Valuestore.TenantName;
                string filepath = string.Format(@"{0}\{1}\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                object conn = ds.GetSqlServerSettingsFromXML(filepath, ref AuthenticationType, ref exchangeserveraddr, ref ImpersonationAccount, ref ImpersonationPassword, ref Dbnameid, TenantName);
                System.Data.DataTable dtTable = new System.Data.DataTable();
                dtTable.Columns.Add("Group Name");
                dtTable.Columns.Add("Mailbox Name");
                dtTable.Columns.Add("Received Date", typeof(DateTime));
                dtTable.Columns.Add("Sender Address");
                dtTable.Columns.Add("Recipient Address");
                dtTable.Columns.Add("Subject");
                dtTable.Columns.Add("Message Type");

                System.Data.DataTable dtMailDetails = new System.Data.DataTable();
                if (MailSuite.Support.Valuestore.DBType == 2)
                {

                    SQLiteConnection Sqliteconn = (SQLiteConnection)conn;
                    SQLiteDataAdapter sqladap = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqliteconn) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == 1)
                {
                    SqlConnection Sqlconnection = (SqlConnection)conn;
                    SqlDataAdapter sqladap = new SqlDataAdapter(new SqlCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqlconnection) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }

                DateTime start = DateTime.Now;
                DateTime end = DateTime.Now;
                GetSelectedDateTime(ref start, ref end);

                System.Data.DataTable dtDetails = new System.Data.DataTable();

                var result = from names in dtTable.AsEnumerable()
                             select new { GroupName = names.Field<string>("Group Name"), mailboxname = names.Field<string>("Mailbox Name"), type = names.Field<string>("Message Type") };

                var GroupNames = result.Distinct();

                dtDetails.Columns.Add("Group Name", typeof(string));
                dtDetails.Columns.Add("Mailbox Name", typeof(string));

                // Monday comes first here, unlike the chart builders, which start with Sunday.
                // Column names are the English DayOfWeek names.
                DayOfWeek[] WeekDays = new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
                foreach (DayOfWeek day in WeekDays)
                {
                    // These columns are typed string, so the counts are stored as their text.
                    dtDetails.Columns.Add(day.ToString(), typeof(string));
                }
                dtDetails.Columns.Add("Mail Count", typeof(int));
                dtDetails.Columns.Add("Message Type", typeof(string));

                if (GroupNames.ToList().Count > 0)
                {
                    foreach (var Mail in GroupNames)
                    {
                        DataRow row = dtDetails.NewRow();
                        row["Group Name"] = Mail.GroupName;
                        row["Mailbox Name"] = Mail.mailboxname;
                        int mailCountResult = 0;

                        foreach (DayOfWeek currentDay in WeekDays)
                        {
                            int totalmailcountperday = 0;
                            // Matches on DayOfWeek of "Received Date" together with group, mailbox
                            // and type.
                            totalmailcountperday = (from DataRow item in dtTable.Rows
                                                    where item.Field<DateTime>("Received Date").DayOfWeek == currentDay && item["Group Name"].ToString() == Mail.GroupName && item["Mailbox Name"].ToString() == Mail.mailboxname && item["Message Type"].ToString() == Mail.type
                                                    select item).Count();
                            row[currentDay.ToString()] = totalmailcountperday;
                            mailCountResult += totalmailcountperday;
                        }
                        row["Mail Count"] = mailCountResult;
                        row["Message Type"] = Mail.type;
                        dtDetails.Rows.Add(row);
                    }
                }
                DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                EmptyGrid.Visibility = Visibility.Collapsed;
                btnExport.IsEnabled = true;
                btnEmail.IsEnabled = true;

                DtGrdAnalyticsReports.Columns.Clear();

                foreach (DataColumn col in dtDetails.Columns)
                {


                    try
                    {
                        DataGridTextColumn coldef = new DataGridTextColumn();
                        //set the column size fit to cells
                        coldef.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        coldef.MaxWidth = 300;
                        coldef.MinWidth = 100;
                        //set text wrapping for datacells
                        Style elementStyle = new Style(typeof(TextBlock));
                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.ElementStyle = elementStyle;

                        //set text wrapping for editing cells
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.EditingElementStyle = editingStyle;


                        coldef.Binding = new Binding(col.ColumnName);
                        //get column name
                        string columnName = col.ColumnName;
                        coldef.Header = columnName;
                        DtGrdAnalyticsReports.Columns.Add(coldef);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayOfWeekView", ex.Message);
                    }
                }
                DtGrdAnalyticsReports.ItemsSource = dtDetails.DefaultView;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayOfWeekView", ex.Message);
            }
        }

        /// <summary>
        /// Builds one column per calendar day of the selected range, from GetSelectedDateTime, with
        /// each row holding the count for each day and their total.
        /// </summary>
        private void GetDayView()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string exchangeserveraddr = string.Empty;
                string ImpersonationAccount = string.Empty;
                string ImpersonationPassword = string.Empty;
                short AuthenticationType = 0;
                short Dbnameid = 0;
                string TenantName = MailSuite.Support.Valuestore.TenantName;
                string filepath = string.Format(@"{0}\{1}\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                object conn = ds.GetSqlServerSettingsFromXML(filepath, ref AuthenticationType, ref exchangeserveraddr, ref ImpersonationAccount, ref ImpersonationPassword, ref Dbnameid, TenantName);
                System.Data.DataTable dtTable = new System.Data.DataTable();
                dtTable.Columns.Add("Group Name");
                dtTable.Columns.Add("Mailbox Name");
                dtTable.Columns.Add("Received Date", typeof(DateTime));
                dtTable.Columns.Add("Sender Address");
                dtTable.Columns.Add("Recipient Address");
                dtTable.Columns.Add("Subject");
                dtTable.Columns.Add("Message Type");

                System.Data.DataTable dtMailDetails = new System.Data.DataTable();
                if (MailSuite.Support.Valuestore.DBType == 2)
                {

                    SQLiteConnection Sqliteconn = (SQLiteConnection)conn;
                    SQLiteDataAdapter sqladap = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqliteconn) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == 1)
                {
                    SqlConnection Sqlconnection = (SqlConnection)conn;
                    SqlDataAdapter sqladap = new SqlDataAdapter(new SqlCommand(string.Format("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = '{0}'", collectionStartTime.ToString("yyyy-MM-dd HH:mm:ss")), Sqlconnection) { CommandTimeout = 0 });
                    sqladap.Fill(dtMailDetails);

                    if (dtMailDetails.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtMailDetails.Rows)
                        {
                            DataRow row = dtTable.NewRow();
                            row["Group Name"] = dr[0].ToString();
                            row["Mailbox Name"] = dr[1].ToString();
                            row["Received Date"] = DateTime.Parse(dr[2].ToString());
                            row["Sender Address"] = dr[3].ToString();
                            row["Recipient Address"] = dr[4].ToString();
                            row["Subject"] = dr[5].ToString();
                            row["Message Type"] = dr[6].ToString();
                            dtTable.Rows.Add(row);
                            dtTable.AcceptChanges();
                        }
                    }
                }

                DateTime start = DateTime.Now;
                DateTime end = DateTime.Now;
                // Converts the stored range keyword into a start and end time. Unknown or
                // unreadable text leaves the last-ten-days default.
                GetSelectedDateTime(ref start, ref end);

                System.Data.DataTable dtDetails = new System.Data.DataTable();

                var result = from names in dtTable.AsEnumerable()
                             select new { GroupName = names.Field<string>("Group Name"), mailboxname = names.Field<string>("Mailbox Name"), type = names.Field<string>("Message Type") };

                var GroupNames = result.Distinct();

                dtDetails.Columns.Add("Group Name", typeof(string));
                dtDetails.Columns.Add("Mailbox Name", typeof(string));
                // One column per day from start up to end. Example: a start at midnight on day D
                // and an end at 23:59:59 on day D+2 give three columns. The names come from
                // ToShortDateString, which depends on culture.
                for (DateTime ST = start; ST <= end; ST = ST.AddDays(1))
                {
                    dtDetails.Columns.Add(ST.ToShortDateString(), typeof(double));
                }
                dtDetails.Columns.Add("Mail Count", typeof(int));
                dtDetails.Columns.Add("Message Type", typeof(string));

                if (GroupNames.ToList().Count > 0)
                {
                    foreach (var Mail in GroupNames)
                    {
                        DataRow row = dtDetails.NewRow();
                        row["Group Name"] = Mail.GroupName;
                        row["Mailbox Name"] = Mail.mailboxname;
                        int mailCountResult = 0;
                        // Compares only the date part, so a time of day on start or on the row
                        // does not affect the match.
                        for (DateTime startTime = start; startTime <= end; startTime = startTime.AddDays(1))
                        {
                            int totalmailCountResult = 0;
                            totalmailCountResult = (from DataRow item in dtTable.Rows
                                                    where item.Field<DateTime>("Received Date").Date == startTime.Date && item["Group Name"].ToString() == Mail.GroupName && item["Mailbox Name"].ToString() == Mail.mailboxname && item["Message Type"].ToString() == Mail.type
                                                    select item).Count();

                            // The same ToShortDateString key as the column name, so each count
                            // lands in its day's column.
                            row[startTime.ToShortDateString()] = totalmailCountResult;
                            mailCountResult += totalmailCountResult;
                        }
                        row["Mail Count"] = mailCountResult;
                        row["Message Type"] = Mail.type;
                        dtDetails.Rows.Add(row);
                    }
                }

                DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                EmptyGrid.Visibility = Visibility.Collapsed;
                btnExport.IsEnabled = true;
                btnEmail.IsEnabled = true;

                DtGrdAnalyticsReports.Columns.Clear();

                foreach (DataColumn col in dtDetails.Columns)
                {


                    try
                    {
                        DataGridTextColumn coldef = new DataGridTextColumn();
                        //set the column size fit to cells
                        coldef.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        coldef.MaxWidth = 300;
                        coldef.MinWidth = 100;
                        //set text wrapping for datacells
                        Style elementStyle = new Style(typeof(TextBlock));
                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.ElementStyle = elementStyle;

                        //set text wrapping for editing cells
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        coldef.EditingElementStyle = editingStyle;


                        // Bracket syntax makes the binding treat the name as an indexer key. Date
                        // names often contain "/" or ".", which a plain property path would read
                        // as path syntax.
                        coldef.Binding = new Binding("[" + col.ColumnName + "]");
                        //get column name
                        string columnName = col.ColumnName;
                        coldef.Header = columnName;
                        DtGrdAnalyticsReports.Columns.Add(coldef);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayView", ex.Message);
                    }
                }
                DtGrdAnalyticsReports.ItemsSource = dtDetails.DefaultView;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDayView", ex.Message);
            }
        }

        /// <summary>
        /// Turns Valuestore.strAnalyticsDateRange and strAnalyticsDateValue into a start and end
        /// time. The keyword match is exact and case-sensitive. Failures keep the default set
        /// first: ten days ago at midnight until today at 23:59:59.
        /// </summary>
        private void GetSelectedDateTime(ref DateTime startDateTimeValue, ref DateTime endDateTimeValue)
        {
            startDateTimeValue = DateTime.Now;
            endDateTimeValue = DateTime.Now;
            // Default range, kept when the switch throws.
            startDateTimeValue = DateTime.Now.AddDays(-10).Date;
            endDateTimeValue = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            try
            {
                // Today's date at midnight, the base for every keyword below.
                DateTime now = DateTime.Today;
                // One second before today's midnight, so its Date part is yesterday.
                DateTime dt = now.AddSeconds(-1);
                //1st day of the week
                DateTime FirstDayofTheWeek = now.AddDays(-(int)now.DayOfWeek);
                // Sunday counts as the first day of the week, because DayOfWeek.Sunday is 0. On a
                // Wednesday (3), the first day is three days back; the week ends the next Saturday
                // at 23:59:59.
                DateTime ThisWeekEndDt = FirstDayofTheWeek.AddDays(7).AddSeconds(-1);
                // Last week runs from the Sunday seven days before this week's start until one
                // second before this week's start.
                DateTime LastWeekStartDt = FirstDayofTheWeek.AddDays(-7);
                DateTime LastWeekEndDt = FirstDayofTheWeek.AddSeconds(-1);
                //1st day of the month
                DateTime ThisMonthFirstDay = now.AddDays(-now.Day + 1);
                // One month after the first day, minus one second, gives the last second of this
                // month, whatever its length.
                DateTime ThisMonthEndDt = ThisMonthFirstDay.AddMonths(1).AddSeconds(-1);
                // Last month runs from the first day one month back until one second before this
                // month's first day.
                DateTime LastMonthStartDt = ThisMonthFirstDay.AddMonths(-1);
                DateTime LastMonthEndDt = ThisMonthFirstDay.AddSeconds(-1);
                switch (MailSuite.Support.Valuestore.strAnalyticsDateRange)
                {
                    case "last 7 days":
                        // Today and the six days before it, seven calendar days in all.
                        endDateTimeValue = now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        startDateTimeValue = now.AddDays(-6).Date;
                        break;

                    case "today":
                        // Today from midnight, ending at 23:59:59.
                        startDateTimeValue = now.Date;
                        endDateTimeValue = now.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;

                    case "yesterday":
                        // Yesterday from midnight, taken from the one-second-earlier value.
                        startDateTimeValue = dt.Date;
                        endDateTimeValue = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;

                    case "between":
                        // Expects text such as "start to end". Only exactly two parts are applied,
                        // and each is parsed with the invariant culture.
                        string[] datevalue = MailSuite.Support.Valuestore.strAnalyticsDateValue.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries);
                        if (datevalue.Length == 2)
                        {
                            // The start is cut to midnight and the end extended to 23:59:59, so
                            // both boundary days are included.
                            startDateTimeValue = Convert.ToDateTime(datevalue[0], System.Globalization.CultureInfo.InvariantCulture).Date;
                            endDateTimeValue = Convert.ToDateTime(datevalue[1], System.Globalization.CultureInfo.InvariantCulture).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                        break;

                    case "this week":
                        // This week, Sunday midnight until Saturday 23:59:59.
                        startDateTimeValue = FirstDayofTheWeek;
                        endDateTimeValue = ThisWeekEndDt;
                        break;

                    case "last week":
                        // The whole previous Sunday-to-Saturday week.
                        startDateTimeValue = LastWeekStartDt;
                        endDateTimeValue = LastWeekEndDt;
                        break;

                    case "this month":
                        // From the first day of this month until its last second.
                        startDateTimeValue = ThisMonthFirstDay;
                        endDateTimeValue = ThisMonthEndDt;
                        break;

                    case "last month":
                        // The whole previous calendar month.
                        startDateTimeValue = LastMonthStartDt;
                        endDateTimeValue = LastMonthEndDt;
                        break;

                    default:
                        // Every other range name, including "on", is
                        // parsed as a single date. Text that is not a date throws, is logged, and
                        // leaves the 10-day default.
                        startDateTimeValue = Convert.ToDateTime(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture).Date;
                        endDateTimeValue = Convert.ToDateTime(MailSuite.Support.Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedDateTime", ex.Message);
            }

        }
    }
}
