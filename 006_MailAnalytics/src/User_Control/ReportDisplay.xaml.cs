/*
 * Runs a mail analytics report and exports it. MailAnalyticsLoadContet picks a path from the
 * report id, category and name, and usually shows a modal selection dialog first. Most paths then
 * go to MailAnalyticsInputdetails, which copies the shared Valuestore settings into fields and
 * calls GetInformationForTabControl. That method opens the report database, runs the status and
 * output dialogs that fill dgvExchangeReports, and builds the chart and panels. Response Time
 * Summary goes through ConversationReportSummary instead. ExportReport writes the grid's rows to a
 * file, and for Response Time Summary it also writes three detail tables through
 * DuplicatesDetailed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using MailSuite.Support;
using MailboxPermission;
using ExchangeMailExtractor;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using PelveraTaskScheduler;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Signature for a progress callback that takes an integer progress value; ProcssUpdater
        /// holds one instance of it.
        /// </summary>
        public delegate void UpdateCallback(int Progress);
        public UpdateCallback ProcssUpdater;
        #region Variables
        /// <summary>
        /// Created only on the group traffic path, where its ProcessStart event is wired to
        /// ProcessStatus_ProcessStart before StartProcess is called.
        /// </summary>
        private ProcessStatusUpdater MyStatusDialog;
        /// <summary>
        /// Filled from Valuestore in MailAnalyticsInputdetails; ExportReport writes UserName into
        /// the export header as the "Source" entry.
        /// </summary>
        public string UserName;
        public string Password;
        public string TenantName;
        public bool blnAllMailItems = false;
        public bool blnNoMailAttachment = false;
        public bool blnOneormoreMailAttachment = false;
        /// <summary>
        /// Reset to false at the end of each MailAnalyticsLoadContet run.
        /// </summary>
        private bool blnIsLoaded;

        /// <summary>
        /// Report identity from the constructor; strReportName can later be rewritten to a display
        /// name, and the rewritten value is what later comparisons and exports see.
        /// </summary>
        public string strReportName = string.Empty;
        public string strReportId = string.Empty;
        public string strReportCategory = string.Empty;
        /// <summary>
        /// Passed as TrafficView to every FrmOutputDisplay this control creates.
        /// </summary>
        string reportType = "Summary";
        /// <summary>
        /// Overwritten with the collection start time reported by GroupTrafficStatus after a group
        /// traffic run.
        /// </summary>
        private DateTime lastupdatedate = DateTime.Now;
        #endregion
        #region DeclarationforPassingData
        /// <summary>
        /// Filter values copied from Valuestore in MailAnalyticsInputdetails; the date range pair
        /// also sets the "Selected Date" label text.
        /// </summary>
        public string StrDateRangeFormat = string.Empty;
        public string StrDateRangeValue = string.Empty;
        public string StrTimeRangeValues = string.Empty;
        public List<string> lstSubjectText = new List<string>();
        public List<string> lstBodyKeywordText = new List<string>();
        public string StrSizeText = string.Empty;
        public string strVolumeSizeRangeDistribution = string.Empty;
        public string strAttchSizeLimits = string.Empty;
        public List<string> lstSelectedMailboxFolders = new List<string>();
        public List<string> lstAttchFileExtension = new List<string>();
        /// <summary>
        /// The ExportReport parameter of the same name shadows this field inside that method.
        /// </summary>
        public string ExportQuery = string.Empty;
        /// <summary>
        /// When non-empty, ExportReport keeps only these columns in the exported table; when empty,
        /// every grid column is exported.
        /// </summary>
        public List<string> selectedColumns = new List<string>();
        #endregion
        #region Declaration
        /// <summary>
        /// Connection settings copied from Valuestore before each Common.OpenSQLConnection call,
        /// which fills the three connection fields below through out parameters.
        /// </summary>
        public string SqlServerName;
        public string SqlUserName;
        public string SqlPassword;
        public short SqlAthentication;
        public SqlConnection Sqlconnection;
        public OleDbConnection oledbconn;
        public SQLiteConnection Sqliteconn;
        public bool SpecificMailbox;
        public bool AllMailbox;
        /// <summary>
        /// Selects which connection is used in DuplicatesDetailed: 0 uses oledbconn, 1 uses
        /// Sqlconnection and 2 uses Sqliteconn.
        /// </summary>
        public short DBType;
        DataTable dt = new DataTable();
        /// <summary>
        /// Handed to the selection dialogs as UserSelectionColl, then replaced from Valuestore
        /// after a selection is made.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection;
        #endregion
        #region ChartDeclaration
        System.Windows.Controls.DataVisualization.Charting.StackedBarSeries inst1 = new System.Windows.Controls.DataVisualization.Charting.StackedBarSeries();
        System.Windows.Controls.DataVisualization.Charting.StackedColumnSeries inst2 = new System.Windows.Controls.DataVisualization.Charting.StackedColumnSeries();
        public string ChartType = string.Empty;
        /// <summary>
        /// Snapshot of the grid's table, taken through its default view in
        /// GetInformationForTabControl.
        /// </summary>
        public DataTable dtChartTable = new DataTable();
        public List<string> selectedFolders = new List<string>();
        #endregion
        public List<InboxConversationreportsummary> ConversationSummaryReport = new List<InboxConversationreportsummary>();

        /// <summary>
        /// Mail Analytics ReportDisplay Initialize
        /// </summary>
        /// <param name="ReportName">pass the ReportName</param>
        /// <param name="ReportId">pass the ReportId</param>
        /// <param name="ReportCategory">Pass the ReportCategory</param>
        public ReportDisplay(string ReportName, string ReportId, string ReportCategory)
        {
            // InitializeComponent must run first, because dockPanel7 and the other named elements
            // exist only after it.
            InitializeComponent();
            strReportName = ReportName;
            strReportId = ReportId;
            strReportCategory = ReportCategory;
            // The extra panel is shown only for the three mail traffic report ids and collapsed
            // for every other id.
            if (strReportId == "mailinbound" || strReportId == "mailoutbound" || strReportId == "mailinoutbound")
                dockPanel7.Visibility = Visibility.Visible;
            else
                dockPanel7.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Mail Analytics ReportDisplay Initialize
        /// </summary>
        /// <param name="ReportName">pass the ReportName</param>
        public ReportDisplay(string ReportName)
        {
            InitializeComponent();
            strReportName = ReportName;
            // At this point strReportId has not been assigned by this constructor, so it still
            // holds the value from its field initializer.
            if (strReportId == "mailinbound" || strReportId == "mailoutbound" || strReportId == "mailinoutbound")
                dockPanel7.Visibility = Visibility.Visible;
            else
                dockPanel7.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Mail Analytics LoadContent based on the the selected Option
        /// </summary>
        public void MailAnalyticsLoadContet()
        {
            // Any exception from the branches below is logged with the method name and not
            // rethrown, so the control stays in whatever state it had reached.
            try
            {
                // Collapse the headers and clear the chart type list first, so a repeated call
                // does not stack a second set of chart items.
                ChartHeader.Visibility = Visibility.Collapsed;
                ResponseTimePanel.Visibility = Visibility.Collapsed;

                ChartTypeDisplay.Items.Clear();
                //Dialogbox Launch to Input Sender and recipient
                if (strReportId != "MA8" && strReportId != "MA9" && strReportId != "MA10" && strReportId != "MAS2" && strReportId != "MA11" && strReportId != "MA12" && strReportCategory != "lstMailGrowthReport" && strReportCategory != "lstResourceMailbox" && strReportId != "Conversation_Reports" && strReportId != "maildelivery" && strReportCategory != "group_traffic_logs" && strReportCategory != "lstteamsanalytics")
                {
                    // Reports outside the excluded ids and categories first ask for mailboxes
                    // through MainWindow, which receives the current selection and the stored
                    // credentials.
                    MainWindow mailanalytics = new MainWindow(strReportName, strReportId, strReportCategory);
                    mailanalytics.Reports = 0;
                    mailanalytics.MailboxReport = true;
                    mailanalytics.UseUsers = true;
                    mailanalytics.Owner = System.Windows.Application.Current.MainWindow;
                    mailanalytics.UserSelectionColl = RecipientCollection;
                    mailanalytics.UserName = Valuestore.UserName;
                    mailanalytics.Password = Valuestore.Password;
                    // ShowDialog blocks until the dialog closes, so Recipientcollection is read
                    // below only after the user has finished the selection.
                    mailanalytics.ShowDialog();

                    System.Windows.Controls.ComboBoxItem Barchart = new System.Windows.Controls.ComboBoxItem() { Content = "Bar Chart" };
                    System.Windows.Controls.ComboBoxItem Columnchart = new System.Windows.Controls.ComboBoxItem() { Content = "Column Chart" };
                    System.Windows.Controls.ComboBoxItem StackedBarchart = new System.Windows.Controls.ComboBoxItem() { Content = "Stacked Bar Chart" };
                    System.Windows.Controls.ComboBoxItem StackedColumnchart = new System.Windows.Controls.ComboBoxItem() { Content = "Stacked Column Chart" };
                    ChartTypeDisplay.Items.Add(Barchart);
                    ChartTypeDisplay.Items.Add(Columnchart);
                    ChartTypeDisplay.Items.Add(StackedBarchart);
                    ChartTypeDisplay.Items.Add(StackedColumnchart);
                    // Only a non-empty selection is stored and leads to the report; a null or
                    // empty one hides the report panel.
                    if (mailanalytics.Recipientcollection != null && mailanalytics.Recipientcollection.Count > 0)
                    {
                        Valuestore.RecipientCollection = mailanalytics.Recipientcollection;
                        MailAnalyticsInputdetails();
                    }
                    else
                    {
                        MailAnalyticsReport.Visibility = Visibility.Collapsed;
                    }
                }
                #region Group Traffic
                else if (strReportCategory == "group_traffic_logs")
                {
                    // Map the traffic report names to their group form; for example, "Outbound
                    // Mails" becomes "Group Mail Traffic - Outbound Mails", and any other name is
                    // left unchanged.
                    if (strReportName == "Mail Traffic - Inbound Mails")
                    {
                        strReportName = "Group Mail Traffic - Inbound Mails";
                    }
                    else if (strReportName == "Outbound Mails")
                    {
                        strReportName = "Group Mail Traffic - Outbound Mails";
                    }
                    else if (strReportName == "Total (Inbound and Outbound)")
                    {
                        strReportName = "Group Total (Inbound and Outbound)";
                    }

                    // Export and the related buttons and separators are hidden for group traffic
                    // reports.
                    btnExport.Visibility = Visibility.Collapsed;
                    separator1.Visibility = Visibility.Collapsed;
                    button2.Visibility = Visibility.Collapsed;
                    separator2.Visibility = Visibility.Collapsed;

                    Mail_Analytics.Group_Traffic_Reports.WndGroupSelection groupWindow = new Mail_Analytics.Group_Traffic_Reports.WndGroupSelection();
                    groupWindow.Owner = System.Windows.Application.Current.MainWindow;

                    groupWindow.ShowDialog();

                    // Read after the group dialog has closed, so the date range shown is the one
                    // in Valuestore at that moment.
                    StrDateRangeFormat = Valuestore.strAnalyticsDateRange;
                    StrDateRangeValue = Valuestore.strAnalyticsDateValue;

                    StartPanel.Visibility = Visibility.Collapsed;
                    ReportContentGrid.Visibility = Visibility.Visible;
                    ChartSelectionPanel.Visibility = Visibility.Visible;
                    ChartHeader.Visibility = Visibility.Visible;
                    // Chart data is loaded and the panels are shown whatever the dialog result;
                    // only the collection run below depends on it.
                    LoadAnalyticsChartData();
                    ChartSelectionCombo.SelectedIndex = 0;
                    strSelectionDate.Content = string.Format("{0} ({1})", Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue);
                    // Only a dialog result of true starts collection; false or an unset result
                    // skips it and leaves lastupdatedate unchanged.
                    if (groupWindow.dialogResult == true)
                    {
                        Mail_Analytics.Group_Traffic_Reports.GroupTrafficStatus TrafficStatus = new Mail_Analytics.Group_Traffic_Reports.GroupTrafficStatus();
                        TrafficStatus.ShowDialog();
                        lastupdatedate = TrafficStatus.collectionStartTime;
                        //Report Display
                        MyStatusDialog = new ProcessStatusUpdater(false);
                        // Subscribe before StartProcess so the start event reaches
                        // ProcessStatus_ProcessStart; "Summary" is passed as the process argument.
                        MyStatusDialog.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                        MyStatusDialog.StartProcess(null, "Summary", null);
                    }

                }
                #endregion
                #region Resource Mailbox
                else if (strReportCategory == "lstResourceMailbox")
                {
                    // Resource mailbox reports pick rooms through RoomSelection, which gets the
                    // same inputs as the mailbox dialog above.
                    RoomSelection mailanalytics = new RoomSelection(strReportName, strReportId, strReportCategory);
                    mailanalytics.Reports = 0;
                    mailanalytics.UserSelectionColl = RecipientCollection;
                    mailanalytics.MailboxReport = true;
                    mailanalytics.UseUsers = true;
                    mailanalytics.Owner = System.Windows.Application.Current.MainWindow;
                    mailanalytics.UserName = Valuestore.UserName;
                    mailanalytics.Password = Valuestore.Password;
                    mailanalytics.ShowDialog();

                    // Only bar and column charts are offered for resource mailbox reports.
                    System.Windows.Controls.ComboBoxItem Barchart = new System.Windows.Controls.ComboBoxItem() { Content = "Bar Chart" };
                    System.Windows.Controls.ComboBoxItem Columnchart = new System.Windows.Controls.ComboBoxItem() { Content = "Column Chart" };
                    
                    ChartTypeDisplay.Items.Add(Barchart);
                    ChartTypeDisplay.Items.Add(Columnchart);
                    // The chart header is shown for every resource report except "General
                    // Information of Resource Mailboxes".
                    if (strReportName != "General Information of Resource Mailboxes")
                    {
                        ChartHeader.Visibility = Visibility.Visible;
                    }

                    // As above, a report is produced only when at least one room was selected;
                    // otherwise the panel is left as it was.
                    if (mailanalytics.Recipientcollection != null && mailanalytics.Recipientcollection.Count > 0)
                    {
                        Valuestore.RecipientCollection = mailanalytics.Recipientcollection;
                        MailAnalyticsInputdetails();
                    }
                }
                #endregion
                #region Response Time Summary
                else if (Valuestore.ReportName == "Response Time Summary")
                {
                    // This branch is chosen by the name stored in Valuestore, not by
                    // strReportName.
                    ConversationDialogWindow mailsummarybody = new ConversationDialogWindow("Response Time Summary");
                        mailsummarybody.Owner = System.Windows.Application.Current.MainWindow;
                        PgConversationSearch conversationselection = new PgConversationSearch();
                
                        mailsummarybody.ShowDialog();
                        // The summary is built only when conversation summaries exist and the
                        // dialog did not set the cancel flag.
                        if (Valuestore.Userinboxconversationsummary.Count!=0 && !Valuestore.ReportsummaryCancelbool)
                        {
                            ChartHeader.Visibility = Visibility.Visible;
                            ResponseTimePanel.Visibility = Visibility.Visible;
                            ConversationReportSummary();
                        }
                    // The cancel flag is cleared on every pass through this branch, so the next
                    // run starts with it false.
                    Valuestore.ReportsummaryCancelbool = false;
                }
                #endregion
                else
                {
                    // The remaining excluded reports skip the selection dialog, add all four chart
                    // types and go straight to loading the report.
                    System.Windows.Controls.ComboBoxItem Barchart = new System.Windows.Controls.ComboBoxItem() { Content = "Bar Chart" };
                    System.Windows.Controls.ComboBoxItem Columnchart = new System.Windows.Controls.ComboBoxItem() { Content = "Column Chart" };
                    System.Windows.Controls.ComboBoxItem StackedBarchart = new System.Windows.Controls.ComboBoxItem() { Content = "Stacked Bar Chart" };
                    System.Windows.Controls.ComboBoxItem StackedColumnchart = new System.Windows.Controls.ComboBoxItem() { Content = "Stacked Column Chart" };
                    ChartTypeDisplay.Items.Add(Barchart);
                    ChartTypeDisplay.Items.Add(Columnchart);
                    ChartTypeDisplay.Items.Add(StackedBarchart);
                    ChartTypeDisplay.Items.Add(StackedColumnchart);
                    MailAnalyticsInputdetails();
                }
                blnIsLoaded = false;
                // Bind last date collection
                date.Text =  AnalyticsDataCollection.dateCollectionTime.ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsLoadContet()", ex.Message);
            }
        }

        /// <summary>
        /// Mail Analytics Set Input Details
        /// </summary>
        private void MailAnalyticsInputdetails()
        {
            try
            {
                // Rename the short traffic names to their display form; for example, "Inbound
                // Mails" becomes "Mail Traffic - Inbound Mails".
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                if (strReportName == "Inbound Mails")
                {
                    strReportName = "Mail Traffic - Inbound Mails";
                }
                else if (strReportName == "Outbound Mails")
                {
                    strReportName = "Mail Traffic - Outbound Mails";
                }
                // Write the identity back to Valuestore and copy every shared selection into
                // fields before GetInformationForTabControl, which reads the SQL fields and the
                // date range.
                Valuestore.ReportId = strReportId;
                Valuestore.ReportName = strReportName;
                Valuestore.ReportCategory = strReportCategory;
                AllMailbox = Valuestore.AllMailbox;
                SpecificMailbox = Valuestore.SpecificMailbox;
                RecipientCollection = Valuestore.RecipientCollection;
                StrDateRangeFormat = Valuestore.strAnalyticsDateRange;
                StrDateRangeValue = Valuestore.strAnalyticsDateValue;
                StrTimeRangeValues = Valuestore.strAnalyticsTimeValue;
                lstSelectedMailboxFolders = Valuestore.lstAnalyticsMailboxFolder;
                lstSubjectText = Valuestore.lstAnalyticsSubject;
                lstBodyKeywordText = Valuestore.lstAnalyticsBodykeyword;
                StrSizeText = Valuestore.strAnalyticsSize;
                strVolumeSizeRangeDistribution = Valuestore.strAnalyticsVolumeDistSize;
                strAttchSizeLimits = Valuestore.strAnalyticsAttachmentSize;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // The date labels are made visible each time and then hidden again only for the
                // general resource mailbox report, which has no date selection.
                roomEventSelectionLabel.Visibility = Visibility.Visible;
                strSelectionDate.Visibility = Visibility.Visible;
                if (strReportName == "General Information of Resource Mailboxes")
                {
                    roomEventSelectionLabel.Visibility = Visibility.Hidden;
                    strSelectionDate.Visibility = Visibility.Hidden;
                }
                GetInformationForTabControl();
            }
            catch (Exception ex)
            {
                // Failures are logged and the report is not loaded.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsInputdetails", ex.Message);
            }
        }

        /// <summary>
        /// Mail Analytics Load Content
        /// </summary>
        public void GetInformationForTabControl()
        {
            try
            {
                // The database name comes from the tenant name; if the connection cannot be
                // opened, nothing below runs and the report panel stays as it was.
                string strReportDb = Common.GetReportDataBaseName(Valuestore.TenantName);
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, strReportDb, out Sqlconnection, out oledbconn, out Sqliteconn, DBType, "", Valuestore.accessdblocation))
                {
                    // Record the run time in Valuestore, then show the analytics status dialog,
                    // which blocks until closed.
                    Valuestore.Timestamp = System.DateTime.Now.ToString();
                    FrmAnalyticsStatus AnalyticsStatus = new FrmAnalyticsStatus();
                    AnalyticsStatus.ShowDialog();

                    // Clear old columns so the output dialog can build the grid again; the dialog
                    // gets a reference to this grid and fills it while it is open.
                    dgvExchangeReports.Columns.Clear();
                    FrmOutputDisplay d = new FrmOutputDisplay();
                    d.dgvExchangeReports = dgvExchangeReports;
                    d.TrafficView = reportType;
                    d.ShowDialog();
                    // converting grid data to datatable 
                    DataView grdView = (DataView)dgvExchangeReports.ItemsSource;
                    loadcolumnsincombo(grdView.Table);
                    LoadAnalyticsChartData();
                    // ToTable on the default view gives a separate table, so later grid changes do
                    // not alter the chart data.
                    dtChartTable = grdView.Table.DefaultView.ToTable();
                    ChartHeader.Visibility = Visibility.Visible;
                    // For "anytime" only the range name is shown and the chart selection panel is
                    // hidden; other ranges show the name with its value in brackets.
                    if (StrDateRangeFormat.ToLower() == "anytime")
                    {
                        strSelectionDate.Content = string.Format("{0}", StrDateRangeFormat);
                        ChartSelectionPanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        strSelectionDate.Content = string.Format("{0} ({1})", StrDateRangeFormat, StrDateRangeValue);
                    }

                    if (strReportCategory == "lstResourceMailbox")
                    {
                        // For resource reports the label names which event date was filtered:
                        // "Start", "End", or the created date for any other value.
                        switch (Valuestore.RoomEventSelectedDate)
                        {
                            case "Start": 
                                roomEventSelectionLabel.Content = "Event Start Date:";
                                break;
                            case "End":
                                roomEventSelectionLabel.Content = "Event End Date:";
                                break;
                            default:
                                roomEventSelectionLabel.Content = "Event Created Date:";
                                break;

                        }
                    }
                    else
                    {
                        roomEventSelectionLabel.Content = "Selected Date:";
                    }
                    // The handler is detached while the index is set, so this programmatic
                    // selection does not raise ChartTypeDisplay_SelectionChanged; it is attached
                    // again afterwards.
                    ChartTypeDisplay.SelectionChanged -= new SelectionChangedEventHandler(ChartTypeDisplay_SelectionChanged);
                    ChartTypeDisplay.SelectedIndex = 0;
                    ChartTypeDisplay.SelectionChanged += new SelectionChangedEventHandler(ChartTypeDisplay_SelectionChanged);
                   
                    StartPanel.Visibility = Visibility.Collapsed;
                    CollapseSelectionPanelObject();
                    // Raising ClickEvent runs the two buttons' click handlers as if they had been
                    // clicked, selecting the overview view.
                    BtnOverview.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    OverView.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    MailAnalyticsReport.Visibility = Visibility.Visible;
                    LoadEmptyPanel();
                    // The output dialog is disposed only after the grid's data has been read.
                    d.Dispose();                   
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInformationForTabControl()", ex.Message);
            }
        }
        #region Conversation Reports

        /// <summary>
        /// Function to call the conversation analysis function and binding to output and chart
        /// </summary>
        public void ConversationReportSummary()
        {
            try
            {
                #region Necessary data
                // Store the report identity and copy the SQL settings, because this path bypasses
                // MailAnalyticsInputdetails.
                Valuestore.ReportId = strReportId;
                Valuestore.ReportName = strReportName;
                Valuestore.ReportCategory = strReportCategory;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                #endregion

                MailAnalyticsReport.Visibility = Visibility.Visible;

                String strReportDb = Common.GetReportDataBaseName(Valuestore.TenantName);
                // The status dialog runs only if the connection opens, but the output dialog below
                // runs either way.
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, strReportDb, out Sqlconnection, out oledbconn, out Sqliteconn, DBType, "", Valuestore.accessdblocation))
                {
                    FrmAnalyticsStatus analyticsstatus = new FrmAnalyticsStatus();
                    analyticsstatus.ShowDialog();
                }
                dgvExchangeReports.Columns.Clear();
                FrmOutputDisplay d = new FrmOutputDisplay();
                d.dgvExchangeReports = dgvExchangeReports;
                d.TrafficView = reportType;
                d.ShowDialog();
                LoadEmptyPanel();
                try
                {
                    // Each entry overwrites the date and response time labels, so the last entry
                    // decides what is shown.
                    if (Valuestore.UserinboxinputDetails.Count() > 0)
                    {
                        foreach (Valuestore.ResponseTimeInputs summarysearch in Valuestore.UserinboxinputDetails)
                        {
                            string output = string.Empty;
                            string timeReplacement = string.Empty;
                            // The date label has three forms: just "Anytime"; the range name with
                            // one date for "on", "on or before" and "on or after"; and the range
                            // name with both dates in brackets for any other range.
                            if (summarysearch.DateRange.ToLower() == "anytime")
                            {
                                strSelectionDate.Content = "Anytime";
                                output = strSelectionDate.Content.ToString();
                            }
                            else if (summarysearch.DateRange.ToLower() == "on or before" || summarysearch.DateRange.ToLower() == "on or after" || summarysearch.DateRange.ToLower() == "on")
                            {
                                strSelectionDate.Content = string.Format("{0} {1}", summarysearch.DateRange, summarysearch.FromDate.ToShortDateString());
                                output = strSelectionDate.Content.ToString();
                            }
                            else
                            {
                                strSelectionDate.Content = string.Format("{0} ({1} to {2})", summarysearch.DateRange, summarysearch.FromDate.ToShortDateString(), summarysearch.ToDate.ToShortDateString());
                                output = strSelectionDate.Content.ToString();
                            }
                            lblResponseTime.Content = string.Format("{0} {1}", summarysearch.TimeValue, summarysearch.TimeFormat);

                            // The export header is cleared before each entry is added, so it ends
                            // up holding a single pair, the date text mapped to the response time
                            // text.
                            Valuestore.responsetimesummaryexportHeader.Clear();
                            Valuestore.responsetimesummaryexportHeader.Add(output.ToString(), lblResponseTime.Content.ToString());

                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConversationReportSummary", ex.Message);
                }
                // Select the overview view once the labels are set, then dispose the output
                // dialog.
                OverView.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                d.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConversationReportSummary", ex.Message);
            }
        }
        #endregion
        private void Btnexport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Passes an empty query; ExportReport works from the grid contents.
                ExportReport("");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExport_Click", ex.Message);
            }
        }
        /// <summary>
        /// Function to export the file 
        /// </summary>
        public bool ExportReport(string ExportQuery)
        {
            bool flag = false;
            string str = string.Empty;
            string strPath = string.Empty;
            string temp = string.Empty;
            // The relative log path is resolved against the application path by
            // Product.CurrentPath before it is handed to the export dialog.
            string ErrorlogFileName = string.Format(@"{0}\{1}", "Log", "Fabrikam Office 365 Management Suite ErrorLog.txt");
            Valuestore.ReportCategory = strReportCategory;
            Valuestore.ReportId = strReportId;
            Valuestore.ReportName = strReportName;
            try
            {
                str = Valuestore.ReportName;
                // Set the Windows Forms wait cursor while the export dialog and file writing run.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Replace characters that are not valid in file names; for example, "A:B/C=D"
                // becomes "A-B-C-D".
                str = str.Replace(":", "-");
                str = str.Replace("/", "-");
                str = str.Replace("=", "-");


                //New implementation exportaslist
                System.Collections.Generic.Dictionary<string, string> list = new System.Collections.Generic.Dictionary<string, string>();
                list.Add("Tenant Name", Valuestore.TenantName);
                list.Add("Report Name", str);
                list.Add("Source", UserName);


                strPath = Product.CurrentPath(ref strPath);
                ErrorlogFileName = Product.CurrentPath(ref ErrorlogFileName);
                // When the start panel is collapsed, Chart is set to null before it is passed, so
                // the export dialog receives no chart.
                if (StartPanel.Visibility == Visibility.Collapsed)
                {
                    Chart = null;
                }
                ExportAnalyticsFile ExportDetailedReport = new ExportAnalyticsFile(strReportName, Chart, ErrorlogFileName);
                if (ExportDetailedReport.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Loop over the original table's columns and remove them from the copy,
                    // because removing from the collection being enumerated would throw; for
                    // example, columns A, B, C with selectedColumns {A, C} leave A and C in dtb.
                    DataTable exportDatatable = ((DataView)dgvExchangeReports.ItemsSource).ToTable();
                    DataTable dtb = exportDatatable.Copy();
                    if (selectedColumns.Count > 0)
                    {
                        foreach (DataColumn column in exportDatatable.Columns)
                        {
                            if (!selectedColumns.Contains(column.ColumnName))
                            {
                                dtb.Columns.Remove(column.ColumnName);
                            }
                        }
                    }
                    string fileName = ExportDetailedReport.filePath;
                    try
                    {
                        // Any existing file at the chosen path is deleted first, and a failed
                        // delete is ignored.
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch { }
                    // Every report writes the main table; Response Time Summary also writes three
                    // detail files next to it and shows its own success message when the main
                    // file exists afterwards, as ExportFile does for the other reports.
                    if (strReportName != "Response Time Summary")
                    {
                        ExportFile(dtb, fileName);
                    }
                    else if (strReportName == "Response Time Summary")
                    {
                        ExportFile(dtb, fileName);
                        // The detail files are written into the same folder as the main file.
                        DuplicatesDetailed(strReportName, fileName);
                        if (File.Exists(fileName))
                            System.Windows.MessageBox.Show("Exported successfully", "Report Export", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportReport()", ex.Message);
                flag = false;
            }
            // Exceptions during export are logged and the method returns the flag.
            return flag;
        }
        /// <summary>
        /// Method to export detailed mail summary and orginal mail summary
        /// </summary>
        private void DuplicatesDetailed(string ReportName, string fileName)
        {
            // The list order sets the order in which the three detail files are written.
            List<string> detailedSummary = new List<string>();
            detailedSummary.Add("TBL_InboxConversation_Analytics_ExceedTime_8");
            detailedSummary.Add("TBL_NOResponseMail_7");
            detailedSummary.Add("TBL_InboxConversation_Analtics_NOnExceedTime_8");
            DataTable responsetimereport = new DataTable();
            // SQL settings are copied from Valuestore again, since this method may run without a
            // prior report load.
            SqlAthentication = Valuestore.SqlAuthentication;
            SqlServerName = Valuestore.SqlServerName;
            SqlUserName = Valuestore.SqlUserName;
            SqlPassword = Valuestore.SqlPassword;
            DBType = Valuestore.DBType;
            String strReportDb = Common.GetReportDataBaseName(Valuestore.TenantName);
            foreach (string temp in detailedSummary)
            {
                // A connection is opened separately for each table; a table whose connection fails
                // is skipped and the rest are still exported.
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, strReportDb, out Sqlconnection, out oledbconn, out Sqliteconn, DBType, "", Valuestore.accessdblocation))
                {
                    responsetimereport.Clear();
                    string strPath = string.Empty;
                    string temp1 = string.Empty;
                    string ErrorlogFileName = string.Format(@"{0}\{1}", "Log", "Fabrikam Office 365 Management Suite ErrorLog.txt");
                    // The output dialog is used only to look up the latest session index, through
                    // GetSessionIndex.
                    FrmOutputDisplay d = new FrmOutputDisplay();
                    d.TrafficView = reportType;
                    strPath = Product.CurrentPath(ref strPath);
                    ErrorlogFileName = Product.CurrentPath(ref ErrorlogFileName);
                    ExportAnalyticsFile ExportDetailedReport = new ExportAnalyticsFile(ReportName, Chart, ErrorlogFileName);

                    // ReportName is reassigned to the detail report's name, which becomes that
                    // file's name.
                    if (temp == "TBL_InboxConversation_Analytics_ExceedTime_8")
                    {
                        ReportName = "Exceed Time Mails Details";
                    }
                    else if (temp == "TBL_InboxConversation_Analtics_NOnExceedTime_8")
                    {
                        ReportName = "Non Exceed Time Mails Details";
                    }
                    else if (temp == "TBL_NOResponseMail_7")
                    {
                        ReportName = "No Response Mails Details";
                    }
                    string filepath = fileName;
                    string directory = Path.GetDirectoryName(filepath);
                    // The detail file goes in the main file's folder with the stored extension;
                    // for example, a main file at Out\Report.csv with exportfiletype "csv" gives
                    // Out\No Response Mails Details.csv.
                    filepath = string.Format("{0}\\{1}.{2}", directory, ReportName, Valuestore.exportfiletype);
                    // The latest session index for the table is passed to GetSqlDataSource along
                    // with the table name.
                    int lastIndex = d.GetSessionIndex(temp, Sqlconnection, oledbconn, Sqliteconn, Valuestore.DBType);

                    // A new table for each pass keeps rows from the previous detail table out of
                    // this file.
                    responsetimereport = new DataTable();
                    // The connection is chosen by DBType; for any value other than 0, 1 or 2 no
                    // query runs and the empty table is exported.
                    if (DBType == 0)
                    {
                        GetSqlDataSource(temp, oledbconn, ref responsetimereport, lastIndex);
                    }
                    else if (DBType == 1)
                    {
                        GetSqlDataSource(temp, Sqlconnection, ref responsetimereport, lastIndex);
                    }
                    else if (DBType == 2)
                    {
                        GetSqlDataSource(temp, Sqliteconn, ref responsetimereport, lastIndex);
                    }
                    ExportFile(responsetimereport, filepath);
                }
            }

        }
    }
}
