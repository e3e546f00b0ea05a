/*
 * Shows message traffic for a set of selected mailboxes in a WPF grid, either as one count per
 * mailbox, as one row per message, or pivoted by hour, weekday, day, week or month. The
 * constructor loads database settings into Valuestore and starts a progress process whose
 * ProcessStart handler queues ProcessDatabaseLayerDataCollection on the dispatcher. That method
 * sets the date window through GetRequiredDate, queries SQLite or SQL Server once per mailbox
 * (twice for the Total report), gathers full rows for the pivot builders when a summary is on, and
 * ends in BindtoGrid. The fields container, flag, summarizeby, reportDetails and the two date
 * fields steer each step, and email and export turn whatever the grid shows into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime;
using System.Data;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization.Charting.Primitives;

using MailSuite.Support;
using TrafficLogUserSelection = MailSuite.Support.Valuestore.TrafficLogUserSelection;
using VSSEvalType = MailSuite.Support.Valuestore.VSSEvalType;

using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using System.Globalization;

namespace Mail_Analytics
{
    public partial class TrafficlogReportDisplay : System.Windows.Controls.UserControl
    {
        public delegate void UpdateCallback();
        public UpdateCallback ProcssUpdater;

        #region Declaration
        /// <summary>
        /// Source name written with the errors this control logs, except in ExportToLocal and the
        /// progress handler, which pass their own names.
        /// </summary>
        string errorLogSource = "Mail_Analytics_TrafficlogReportDisplay";
        private Pelvera.Office.Application.UI.ProcessStatusUpdater processStatus;
        /// <summary>
        /// True when a time-based summary is wanted. The constructor takes it from the caller and
        /// both summarize combo handlers set it to true; nothing in this control sets it back to
        /// false, so choosing "None" in the combo is what returns BindtoGrid to the plain grids.
        /// </summary>
        private bool flag = false;
        /// <summary>
        /// Folder name and file stem for the per-tenant database files: for a tenant T the SQLite
        /// file is {log folder}\DB\TrafficLogs\TrafficData_1_T.sqlite, and the Access file uses the
        /// same path with .mdb. frequencyTableName is also the table name CheckCollectorConfigured
        /// looks for, while the queries spell TrafficData_1 literally, so a rename has to touch
        /// both.
        /// </summary>
        private const string frequencyTable = "TrafficLogs";
        private const string frequencyTableName = "TrafficData_1";
        /// <summary>
        /// Either "Summary" or "Detail". It decides whether the per-mailbox queries ask for
        /// count(*) or for whole rows, which collection they fill, and which of the two grids
        /// BindtoGrid fills and shows.
        /// </summary>
        private string container = "Summary";
        /// <summary>
        /// Start and end of the report window, set by GetRequiredDate before every load.
        /// currentDateValue is the start and oldDateValue the end, except for "on or before", where
        /// currentDateValue is the single upper bound. Both start as the construction time and keep
        /// it when "anytime" finds no stored dates.
        /// </summary>
        DateTime currentDateValue = DateTime.Now;
        DateTime oldDateValue = DateTime.Now;
        /// <summary>
        /// reportDetails is the report id and picks the query direction: "TrafficLogs_Inbound"
        /// matches the mailbox as recipient, "TrafficLogs_Outbound" as sender, and
        /// "TrafficLogs_Total" runs both and tags rows with a mail type. ReportReference holds the
        /// same id and is only handed to the edit dialog; reportTitle names exports and emails.
        /// </summary>
        string reportDetails = string.Empty;
        string reportTitle = string.Empty;
        string ReportReference = string.Empty;
        /// <summary>
        /// _summaryobservablecollection holds one row per mailbox (per mailbox and mail type for
        /// Total) with a count, and _detailedobservablecollection one row per message; both are
        /// cleared and refilled on each load and bound straight to the grids.
        /// _allobersvablecollection holds every message of the window, whatever the view, and is
        /// the input of the pivot builders.
        /// </summary>
        private ObservableCollection<SummaryProperties> _summaryobservablecollection = new ObservableCollection<SummaryProperties>();
        private ObservableCollection<DetailedProperties> _detailedobservablecollection = new ObservableCollection<DetailedProperties>();
        private ObservableCollection<DetailedProperties> _allobersvablecollection = new ObservableCollection<DetailedProperties>();
        /// <summary>
        /// The mailboxes to report on, each with a user name and email address. Every query loop
        /// and every pivot builder except the weekly one makes one pass per entry, in list order,
        /// so rows appear in this order.
        /// </summary>
        private Collection<TrafficLogUserSelection> trafficUserCollection = new Collection<TrafficLogUserSelection>();
        /// <summary>
        /// Text of the chosen summarize option, such as "Hour of day" or "None". BindtoGrid
        /// compares "None" exactly and lowers the text for the five pivot names, so an empty or
        /// unknown value there yields an empty table.
        /// </summary>
        private string summarizeby = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the report id, title, mailbox list and summarize choice, then loads the database
        /// settings before anything queries. Valuestore must hold DBType and the server credentials
        /// before the load that the progress process queues, and the combo must be filled before
        /// that load reads summarizeby. Any failure here is logged under "UserControl_Loaded" and
        /// leaves the control without data.
        /// </summary>
        public TrafficlogReportDisplay(string reportIdFromUI, string reportNameFromUI, Collection<TrafficLogUserSelection> TrafficUserCollectionFromUI, bool SummarizeCheckedFromUI, string SummarizeOptionFromUI)
        {
            InitializeComponent();
            reportDetails = reportIdFromUI;
            reportTitle = reportNameFromUI;
            trafficUserCollection = TrafficUserCollectionFromUI;
            ReportReference = reportIdFromUI;
            flag = SummarizeCheckedFromUI;
            summarizeby = SummarizeOptionFromUI;
            try
            {
                SPOnlineReporter.DatabaseSettings objDatabaseSetting = new SPOnlineReporter.DatabaseSettings();
                string appDataFolderPath = Common.getLogFOlder();
                // The settings file is ServerSettings.XML in a fixed subfolder of the log folder
                // returned by Common.getLogFOlder; the same folder root also holds the SQLite
                // files and the error log.
                string xmlFilePath = String.Format(@"{0}\{1}\{2}.XML", appDataFolderPath, "Northwind Office 365 Management Suite Settings", "ServerSettings");

                string sqlserver = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short sqlAuthentication = 0;
                short dbType = 0;

                // The reader fills the five ref locals for the current tenant; whatever it leaves
                // alone stays at the empty strings and zeros set above and is copied to Valuestore
                // as it is.
                objDatabaseSetting.GetSqlServerSettingsFromXML(xmlFilePath, ref sqlAuthentication, ref sqlserver, ref username, ref password, ref dbType, Valuestore.TenantName);

                // These Valuestore values are read by every later query: DBType picks the SQLite
                // or SQL Server branch, and the server name, user, password and authentication
                // mode are passed to Common.OpenSQLConnection.
                Valuestore.DBType = dbType;
                Valuestore.SqlAuthentication = sqlAuthentication;
                Valuestore.SqlServerName = sqlserver;
                Valuestore.SqlUserName = username;
                Valuestore.SqlPassword = password;

                // Fills the summarize combo for the current date range and puts the caller's
                // choice back into it, then sets the header controls to the summary-view state
                // that matches container.
                LoadSummarizebyTimeValue();
                Showtime();

                // A fresh updater raises ProcessStart for the "SummaryDetailView" name; the
                // handler queues the first data load with BeginInvoke, so the grid is filled only
                // after this constructor has returned.
                processStatus = new ProcessStatusUpdater(false);
                this.processStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                this.processStatus.StartProcess(null, "SummaryDetailView", null);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "UserControl_Loaded", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Copies what the visible grid shows into a DataTable and opens the email form with it.
        /// Valuestore.ReportId and ReportName are set first, and ReportName is then passed to the
        /// form. The export header dictionary in Valuestore is cleared and refilled on every click,
        /// so a previous report's criteria do not carry over. Any failure, including a grid with no
        /// source, is logged and no form opens.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                Valuestore.ReportId = reportDetails;
                Valuestore.ReportName = reportTitle;
                // The type test separates the plain views (ObservableCollection, or no source in
                // Detail view) from the summarized view (DataView).
                if (!(ReportResult.ItemsSource is System.Data.DataView))
                {
                    if (this.container == "Summary")
                    {
                        ObservableCollection<SummaryProperties> collection = this.ReportResult.ItemsSource as ObservableCollection<SummaryProperties>;
                        // These are display names with spaces, not the property names used as
                        // binding paths in BindtoGrid. The Mail Type column exists only for the
                        // Total report, where each mailbox has an Inbound row and an Outbound row.
                        dt.Columns.Add("Mailbox Name");
                        dt.Columns.Add("Mailbox Address");
                        dt.Columns.Add("Mail Count");
                        if (reportDetails == "TrafficLogs_Total")
                        {
                            dt.Columns.Add("Mail Type");
                        }
                        // If the summary grid has no source, the cast above gives null and this
                        // foreach throws; the outer catch logs it and no email form opens.
                        foreach (SummaryProperties item in collection)
                        {
                            System.Data.DataRow dr = dt.NewRow();
                            dr["Mailbox Name"] = item.MailboxName;
                            dr["Mailbox Address"] = item.MailboxAddress;
                            dr["Mail Count"] = item.MailCount;
                            if (reportDetails == "TrafficLogs_Total")
                            {
                                dr["Mail Type"] = item.MailType;
                            }
                            dt.Rows.Add(dr);
                            // AcceptChanges after each row marks every row as unchanged, so the
                            // table reaches the email form with no pending row state.
                            dt.AcceptChanges();
                        }
                    }
                    // In Detail view ReportResult has no source, because BindtoGrid clears it. The
                    // check above passes in that case too, so this branch reads the detail grid.
                    if (this.container == "Detail")
                    {
                        // The ten detail columns follow the order of the detail grid's columns in
                        // BindtoGrid. A detail grid with no source gives null here and the foreach
                        // throws into the outer catch.
                        ObservableCollection<DetailedProperties> collection = this.DataGridDetailBinding.ItemsSource as ObservableCollection<DetailedProperties>;
                        dt.Columns.Add("Mailbox Name");
                        dt.Columns.Add("Mailbox Address");
                        dt.Columns.Add("Received Date");
                        dt.Columns.Add("Sender Address");
                        dt.Columns.Add("Recipient Address");
                        dt.Columns.Add("Subject");
                        dt.Columns.Add("Status");
                        dt.Columns.Add("To IP");
                        dt.Columns.Add("From IP");
                        dt.Columns.Add("Size");

                        foreach (DetailedProperties item in collection)
                        {
                            System.Data.DataRow dr = dt.NewRow();
                            dr["Mailbox Name"] = item.MailboxName;
                            dr["Mailbox Address"] = item.MailboxAddress;
                            dr["Received Date"] = item.ReceivedDate;
                            dr["Sender Address"] = item.SenderAddress;
                            dr["Recipient Address"] = item.RecipientAddress;
                            dr["Subject"] = item.Subject;
                            dr["Status"] = item.Status;
                            dr["To IP"] = item.ToIP;
                            dr["From IP"] = item.FromIP;
                            dr["Size"] = item.Size;
                            dt.Rows.Add(dr);
                            dt.AcceptChanges();
                        }
                    }
                }
                else
                {
                    // In the summarized view the grid source is the pivot table's DefaultView;
                    // ToTable copies its rows and columns, including any sort or filter set on the
                    // view, so the email carries the pivot columns as shown.
                    dt = (this.ReportResult.ItemsSource as System.Data.DataView).ToTable();
                }
                // The three header entries are the report category, the lblDate text set by
                // BindtoGrid and the summarize combo value; Convert.ToString turns a null
                // selection into an empty string. A null lblDate content makes ToString throw into
                // the catch.
                Valuestore.responsetimesummaryexportHeader.Clear();
                string reportRangeOn = string.Format("{0} to {1}", currentDateValue.ToShortDateString(), oldDateValue.ToShortDateString());
                Valuestore.responsetimesummaryexportHeader.Add("Report Category", "Message Log Traffic Statistics");
                Valuestore.responsetimesummaryexportHeader.Add("Selected Date", this.lblDate.Content.ToString());
                Valuestore.responsetimesummaryexportHeader.Add("Summarize By", Convert.ToString(this.cmbsummarizefield.SelectedValue));
                // ShowDialog blocks until the email form closes, and the form is disposed right
                // after.
                FrmAnalyticsEmail email = new FrmAnalyticsEmail(dt, null, Valuestore.ReportName, "");
                email.ShowDialog();
                email.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "btnEmail_Click()", ex.Message);
            }
        }
        /// <summary>
        /// Reopens the mailbox selection dialog with the current selection and Valuestore's date
        /// settings. On OK the returned mailbox list replaces the old one, the view resets to
        /// Summary and the summarize combo is rebuilt before a reload. This reload runs directly on
        /// the UI thread, without the progress dialog that the view buttons use. Any other dialog
        /// result leaves everything as it was.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            MailboxAndGroupSelection mailboxAndGroupselect = new MailboxAndGroupSelection(ReportReference, reportDetails, "traffic_logs", trafficUserCollection, Valuestore.strAnalyticsDateRange, Valuestore.strAnalyticsDateValue);
            // Setting Owner to the window that hosts this control keeps the dialog above that
            // window while it is open.
            mailboxAndGroupselect.Owner = System.Windows.Window.GetWindow(this);
            bool? dialogresult = mailboxAndGroupselect.ShowDialog();
            // ShowDialog returns a nullable bool and only an explicit true counts, so closing the
            // window is treated like cancel.
            if (dialogresult == true)
            {
                trafficUserCollection = mailboxAndGroupselect.TrafficUserCollection;
                container = "Summary";
                // The combo is rebuilt for the date range now in Valuestore and summarizeby is put
                // back into it, before the reload reads flag and summarizeby.
                LoadSummarizebyTimeValue();
                Showtime();

                // The summary grid is shown and the detail grid hidden so the visible grid matches
                // container before the reload binds data into ReportResult.
                ReportResult.Visibility = Visibility.Visible;
                DataGridDetailBinding.Visibility = Visibility.Collapsed;

                ProcessDatabaseLayerDataCollection();
            }
        }
        /// <summary>
        /// ExportReport catches and logs its own errors, so this catch only sees failures outside
        /// that method.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportReport("");
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "btnExport_Click", ex.Message);
            }
        }
        /// <summary>
        /// Asks for a target file, builds a DataTable from the visible grid in the same three cases
        /// as the email button, stores the export criteria in Valuestore and writes the file
        /// through ExportToLocal. Cancelling the file dialog returns without writing anything.
        /// Errors inside are logged under "ExportReport()".
        /// </summary>
        public bool ExportReport(string ExportQuery)
        {
            bool result = false;
            Valuestore.ReportId = reportDetails;
            Valuestore.ReportName = reportTitle;

            string ReportName = string.Empty; string strPath = string.Empty; string strSilentRunPath = string.Empty;
            // Relative path of the error log; Product.CurrentPath takes it by ref and its return
            // value replaces it before it goes to the export dialog.
            string ErrorLogFile = "Log\\Northwind Office 365 Management Suite ErrorLog.txt";
            try
            {
                string fileName = Valuestore.ReportName;
                // Shows the WinForms wait cursor while the export is prepared.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // dictionary and strCriteria name the same object; its three entries mirror the
                // header entries btnEmail_Click adds.
                Dictionary<string, string> strCriteria = new Dictionary<string, string>();
                Dictionary<string, string> dictionary = strCriteria;
                string strReportRange = string.Format("{0} to {1}", currentDateValue.ToShortDateString(), oldDateValue.ToShortDateString());
                dictionary.Add("Report Category", "Message Log Traffic Statistics");
                dictionary.Add("Selected Date", this.lblDate.Content.ToString());
                dictionary.Add("Summarize By", Convert.ToString(this.cmbsummarizefield.SelectedValue));

                strSilentRunPath = Product.CurrentPath(ref strSilentRunPath);
                ErrorLogFile = Product.CurrentPath(ref ErrorLogFile);

                // The export dialog gets the report title and the resolved error log path; after
                // OK its filePath holds the file the user chose.
                ExportAnalyticsFile exp = new ExportAnalyticsFile(reportTitle, null, ErrorLogFile);
                if (exp.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string strFile = exp.filePath;
                    // An existing file at the chosen path is removed first, so the export writes a
                    // new file; a failure to delete, such as a locked file, is swallowed and the
                    // export still goes ahead.
                    try
                    {
                        if (System.IO.File.Exists(strFile))
                        {
                            System.IO.File.Delete(strFile);
                        }
                    }
                    catch
                    {
                    }

                    DataTable dt = new DataTable();
                    // Same three cases as in btnEmail_Click: the summary collection, the detail
                    // collection read from the detail grid, or the pivot view copied with ToTable.
                    if (!(this.ReportResult.ItemsSource is System.Data.DataView))
                    {
                        if (this.container == "Summary")
                        {
                            ObservableCollection<SummaryProperties> collection = this.ReportResult.ItemsSource as ObservableCollection<SummaryProperties>;
                            dt.Columns.Add("Mailbox Name");
                            dt.Columns.Add("Mailbox Address");
                            dt.Columns.Add("Mail Count");
                            if (reportDetails == "TrafficLogs_Total")
                            {
                                dt.Columns.Add("Mail Type");
                            }
                            foreach (SummaryProperties item in collection)
                            {
                                System.Data.DataRow dr = dt.NewRow();
                                dr["Mailbox Name"] = item.MailboxName;
                                dr["Mailbox Address"] = item.MailboxAddress;
                                dr["Mail Count"] = item.MailCount;
                                if (reportDetails == "TrafficLogs_Total")
                                {
                                    dr["Mail Type"] = item.MailType;
                                }
                                dt.Rows.Add(dr);
                                dt.AcceptChanges();
                            }
                        }
                        if (this.container == "Detail")
                        {
                            ObservableCollection<DetailedProperties> collection = this.DataGridDetailBinding.ItemsSource as ObservableCollection<DetailedProperties>;
                            dt.Columns.Add("Mailbox Name");
                            dt.Columns.Add("Mailbox Address");
                            dt.Columns.Add("Received Date");
                            dt.Columns.Add("Sender Address");
                            dt.Columns.Add("Recipient Address");
                            dt.Columns.Add("Subject");
                            dt.Columns.Add("Status");
                            dt.Columns.Add("To IP");
                            dt.Columns.Add("From IP");
                            dt.Columns.Add("Size");

                            foreach (DetailedProperties item in collection)
                            {
                                System.Data.DataRow dr = dt.NewRow();
                                dr["Mailbox Name"] = item.MailboxName;
                                dr["Mailbox Address"] = item.MailboxAddress;
                                dr["Received Date"] = item.ReceivedDate;
                                dr["Sender Address"] = item.SenderAddress;
                                dr["Recipient Address"] = item.RecipientAddress;
                                dr["Subject"] = item.Subject;
                                dr["Status"] = item.Status;
                                dr["To IP"] = item.ToIP;
                                dr["From IP"] = item.FromIP;
                                dr["Size"] = item.Size;
                                dt.Rows.Add(dr);
                                dt.AcceptChanges();
                            }
                        }
                    }
                    else
                    {
                        dt = (this.ReportResult.ItemsSource as System.Data.DataView).ToTable();
                    }
                    // strCriteria always holds three entries at this point, so Valuestore's export
                    // header is replaced by this dictionary object before the file is written.
                    if (strCriteria.Count > 0)
                    {
                        Valuestore.responsetimesummaryexportHeader = strCriteria;
                    }

                    // The table goes to the chosen file under the report title, while the criteria
                    // set just above stay in Valuestore.responsetimesummaryexportHeader.
                    ExportToLocal(dt, null, strFile, reportTitle);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "ExportReport()", ex.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Writes the table through ExportAnalyitcsExch after refreshing the license state, and
        /// shows a success message only when the file exists afterwards. A naming conflict is
        /// handled with the rename option, because the second assignment replaces the overwrite
        /// value at once. Errors are logged under the "ExportFile" source and no message is shown
        /// for them.
        /// </summary>
        private void ExportToLocal(System.Data.DataTable resultsTable, Dictionary<String, String> headerSummary, string exportPath, string ReportName)
        {
            try
            {
                ExportAnalyitcsExch exportReport = new ExportAnalyitcsExch();
                OverwriteCondition conflictCondition = OverwriteCondition.overwrite;
                conflictCondition = OverwriteCondition.rename;
                bool blnLicExpired = false;

                // CheckEval refreshes Valuestore.gVssEvalType and, for the module name "Exchange
                // Reports", Valuestore.ExchgEvalLimit just before the exporter is called; its
                // return value is not read here.
                CheckEval(false, "Exchange Reports", "6.3");
                // blnLicExpired ends up true exactly when the license type is EVAL, and it is
                // passed to the exporter as its licence flag.
                if (Valuestore.gVssEvalType == VSSEvalType.EVAL)
                {
                    blnLicExpired = true;
                }
                else
                {
                    blnLicExpired = false;
                }
                exportReport.ExporttoLocal(resultsTable, null, exportPath, conflictCondition, ReportName, blnLicExpired, "");

                // Success depends only on a file being at exportPath after the call; when no file
                // is there, nothing is shown and nothing is logged.
                if (File.Exists(exportPath))
                {
                    System.Windows.MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }
        /// <summary>
        /// Loads license data into Valuestore through the evaluation object and returns false when
        /// the evaluation period has expired, the type is EXPIRED or the check throws, and true
        /// otherwise. With blnRegisterProduct set it runs registration, and a zero result leaves
        /// gVssEvalType unchanged; without it the evaluation check sets gVssEvalType directly.
        /// Per-module limits are read by module name, and any missing or non-numeric limit becomes
        /// 0.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation objZalvaVikEval = new ZalvaVik.Vss_LicEvaluation();

            // App path for the evaluation object: the common application data folder plus three
            // fixed subfolders.
            string strAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind", "Northwind Office 365 Management Suite", "6x");

            short Evaltype;
            short bInit;
            bool blnReturn = true;

            try
            {
                if (objZalvaVikEval != null)
                {
                    string logFilePath = Common.getLogFOlder();
                    // The path, product names, module name and version, and log path are all set
                    // on the evaluation object before either check is called.
                    objZalvaVikEval.SetAppPath(strAppPath);
                    objZalvaVikEval.ProductLongName = "Northwind Office 365 Management Suite";
                    objZalvaVikEval.ProductShortName = "Office 365 Suite";
                    objZalvaVikEval.ProductVersion = "6.3";
                    objZalvaVikEval.ModuleName = strModuleName;
                    string appDataFolderPath = Common.getLogFOlder();
                    objZalvaVikEval.ModuleVersion = strModuleVersion;
                    objZalvaVikEval.ProductLogFilePath = String.Format(@"{0}\Log\Northwind Office 365 Management Suite ErrorLog.txt", appDataFolderPath);
                    objZalvaVikEval.SetCopyrightString("Copyright © 2015-2021 Northwind Traders Inc. All Rights Reserved.");

                    bool blnCopyrightChange = false;
                    objZalvaVikEval.SetProductTitle("Northwind Office 365 Management Suite", ref blnCopyrightChange);

                    if (blnRegisterProduct)
                    {
                        Evaltype = (short)objZalvaVikEval.RegisterProduct();
                        if (Evaltype != 0)
                        {
                            Valuestore.gVssEvalType = (VSSEvalType)Evaltype;
                        }
                    }
                    else
                    {
                        // bInit is passed as the third argument of Evaluation, and the returned
                        // number is cast straight to VSSEvalType.
                        bInit = 1;
                        Valuestore.gVssEvalType = (VSSEvalType)objZalvaVikEval.Evaluation("Office 365 Suite", "6.3", bInit);
                    }

                    // Only one module branch runs, chosen by exact, case-sensitive module name,
                    // and an unknown name sets no limits. Each branch parses inside its own try,
                    // so one missing key or bad number sets every limit of that branch to 0, not
                    // just the one that failed.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["records"]);
                            }
                            catch { Valuestore.ExchgEvalLimit = 0; }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["records"]);
                            }
                            catch { Valuestore.SPEvalLimit = 0; }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["records"]);
                            }
                            catch { Valuestore.TeamsRecordsLimit = 0; }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["subfolders"]);
                            }
                            catch { Valuestore.ExportMailBoxLimit = 0; Valuestore.ExportPublicFolderLimit = 0; Valuestore.ExportSubFolderLimit = 0; }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = Int32.Parse(objZalvaVikEval.LicenseLimit["user accounts"]);
                            }
                            catch { Valuestore.MgrMailboxLimit = 0; Valuestore.MgrAdminRolesLimit = 0; Valuestore.MgrGroupLimit = 0; Valuestore.MgrRecordsLimit = 0; Valuestore.MgrUserAccountLimit = 0; }
                        }
                    }
                    catch
                    {
                    }

                    // License type, display name, description and customer name are copied to
                    // Valuestore whatever the evaluation type is.
                    Valuestore.gstrLicenseType = objZalvaVikEval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objZalvaVikEval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objZalvaVikEval.LicenseDescription;
                    Valuestore.gstrCustomerName = objZalvaVikEval.CustomerName;

                    // The expired flag by itself makes the result false; the EXPIRED case below
                    // also sets the flag and the result.
                    Valuestore.gblnEvalExpired = objZalvaVikEval.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired)
                    {
                        blnReturn = false;
                    }

                    // EVAL and ACADEMIC read the total period and, while not expired, the current
                    // day within it. Only EVAL builds the evaluation message from the total day
                    // count, e.g. a total of 30 gives a text starting "This is a 30-day evaluation
                    // version".
                    switch (Valuestore.gVssEvalType)
                    {
                        case VSSEvalType.EXPIRED:
                            Valuestore.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnReturn = false;
                            break;
                        case VSSEvalType.EVAL:
                            Valuestore.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objZalvaVikEval.GetNthDay();
                            }
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Northwind Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case VSSEvalType.ACADEMIC:
                            Valuestore.giMaxEvalDays = objZalvaVikEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objZalvaVikEval.GetNthDay();
                            }
                            break;
                        case VSSEvalType.CORPORATE:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case VSSEvalType.PERSONAL:
                            Valuestore.GB_FullVersion = true;
                            break;
                        default:
                            break;
                    }

                    objZalvaVikEval = null;
                    // GB_FullVersion is set here for every type, after the switch: true for
                    // CORPORATE, ACADEMIC, PERSONAL and INDIVIDUAL, false for all others,
                    // including EVAL and EXPIRED.
                    if (Valuestore.gVssEvalType == VSSEvalType.CORPORATE || Valuestore.gVssEvalType == VSSEvalType.ACADEMIC || Valuestore.gVssEvalType == VSSEvalType.PERSONAL || Valuestore.gVssEvalType == VSSEvalType.INDIVIDUAL)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the check shows a warning box and returns false; Valuestore
                // fields set before the failure keep their new values.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Northwind Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (objZalvaVikEval != null)
                {
                    objZalvaVikEval = null;
                }
                blnReturn = false;
            }
            return blnReturn;
        }
        /// <summary>
        /// Switches to the summary view and reloads through the progress dialog, whose handler
        /// queues ProcessDatabaseLayerDataCollection. container must change before the process
        /// starts, because the load reads it to choose count(*) queries and the summary grid. Each
        /// click creates a new ProcessStatusUpdater with the handler attached.
        /// </summary>
        private void btnExitOperation_Click(object sender, RoutedEventArgs e)
        {
            container = "Summary";
            Showtime();

            ReportResult.Visibility = Visibility.Visible;
            DataGridDetailBinding.Visibility = Visibility.Collapsed;
            processStatus = new ProcessStatusUpdater(false);
            this.processStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
            this.processStatus.StartProcess(null, "SummaryDetailView", null);
        }
        /// <summary>
        /// Rebuilds the grid columns and sets a grid source from what the last load put into the
        /// collections; it runs no message queries itself. With no time summary, or with "None", it
        /// binds the summary or detail collection with fixed columns; otherwise it pivots
        /// _allobersvablecollection with the builder for summarizeby and binds the table's
        /// DefaultView to ReportResult. It ends by writing the window label and the earliest and
        /// latest dates stored in the traffic table.
        /// </summary>
        private void BindtoGrid()
        {
            try
            {
                if (!flag || summarizeby == "None")
                {
                    // Binding paths are property names of SummaryProperties and
                    // DetailedProperties, and UpdateHeader turns them into headers. The fourth
                    // summary column MailType exists only for the Total report, whose rows come in
                    // Inbound and Outbound pairs.
                    string[] s2 = { "MailboxName", "MailboxAddress", "MailCount" };
                    string[] s3 = { "MailboxName", "MailboxAddress", "MailCount", "MailType" };
                    string[] s = { "MailboxName", "MailboxAddress", "ReceivedDate", "SenderAddress", "RecipientAddress", "Subject", "Status", "ToIP", "FromIP", "Size" };
                    string[] s4 = null;
                    if (container == "Summary")
                    {
                        if (this.reportDetails == "TrafficLogs_Total")
                        {
                            s4 = s3;
                        }
                        else
                        {
                            s4 = s2;
                        }
                        // Only the grid being filled loses its columns here; the other grid keeps
                        // its old columns but loses its source further down.
                        ReportResult.Columns.Clear();
                    }
                    else
                    {
                        // The detail view uses the ten message fields, and its own grid is cleared
                        // instead of the summary grid.
                        s4 = s;
                        DataGridDetailBinding.Columns.Clear();
                    }
                    foreach (string item in s4)
                    {
                        try
                        {
                            var txtColumn1 = new DataGridTextColumn();
                            // Columns size to their cells between 100 and 300 device-independent
                            // units, and text wraps in both display and edit styles, so long
                            // subjects make rows taller instead of the grid wider.
                            txtColumn1.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                            txtColumn1.MaxWidth = 300; txtColumn1.MinWidth = 100;

                            Style style1 = new Style(typeof(TextBlock));
                            style1.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                            txtColumn1.ElementStyle = style1;

                            Style style2 = new Style(typeof(TextBox));
                            style2.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                            txtColumn1.EditingElementStyle = style2;

                            txtColumn1.Binding = new Binding(item);
                            txtColumn1.Header = UpdateHeader(item);
                            if (container == "Summary")
                            {
                                this.ReportResult.Columns.Add(txtColumn1);
                            }
                            else
                            {
                                this.DataGridDetailBinding.Columns.Add(txtColumn1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one column is logged and the remaining columns are
                            // still added.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "BindToGrid", ex.Message);
                        }
                    }
                    // Both sources are cleared first, so after this step only the grid that
                    // matches container has a source.
                    this.ReportResult.ItemsSource = null;
                    this.DataGridDetailBinding.ItemsSource = null;
                    if (container == "Summary")
                    {
                        this.ReportResult.ItemsSource = _summaryobservablecollection;
                    }
                    else
                    {
                        this.DataGridDetailBinding.ItemsSource = _detailedobservablecollection;
                    }
                }
                else
                {
                    try
                    {
                        // The summarized path always fills ReportResult, whatever container is,
                        // and takes its columns from the pivot table, so headers are the table's
                        // column names as they are.
                        this.ReportResult.Columns.Clear();
                        DataTable dt = new DataTable();
                        // summarizeby is lowered, so "Hour of day" matches "hour of day". A value
                        // matching none of the five cases leaves dt as a new table without
                        // columns, which gives a grid with no columns or rows.
                        switch (summarizeby.ToLower())
                        {
                            case "hour of day":
                                dt = ProcessLayerForHourly(_allobersvablecollection);
                                break;
                            case "day of week":
                                dt = ProcessLayerFor7Days(_allobersvablecollection);
                                break;
                            case "day":
                                dt = ProcessLayerForDaily(_allobersvablecollection);
                                break;
                            case "week":
                                dt = ProcessLayerForWeekly(_allobersvablecollection);
                                break;
                            case "month":
                                dt = ProcessLayerForMonthly(_allobersvablecollection);
                                break;
                        }

                        foreach (DataColumn item in dt.Columns)
                        {
                            try
                            {
                                var txtColumn1 = new DataGridTextColumn();
                                txtColumn1.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                txtColumn1.MaxWidth = 300; txtColumn1.MinWidth = 100;

                                Style style1 = new Style(typeof(TextBlock));
                                style1.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                txtColumn1.ElementStyle = style1;

                                Style style2 = new Style(typeof(TextBox));
                                style2.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                txtColumn1.EditingElementStyle = style2;

                                // Items of the DefaultView are DataRowView objects, and a binding
                                // path equal to a column name reads that column from each row
                                // view.
                                txtColumn1.Binding = new Binding(item.ColumnName);
                                txtColumn1.Header = item.ColumnName;

                                this.ReportResult.Columns.Add(txtColumn1);

                            }
                            catch (Exception ex)
                            {
                                // As in the plain path, one failing column is logged and the
                                // others are still added.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "BindToGrid", ex.Message);
                            }
                        }

                        this.ReportResult.ItemsSource = null;
                        // A DataView source is what btnEmail_Click and ExportReport test for to
                        // tell the summarized view from the plain ones.
                        this.ReportResult.ItemsSource = dt.DefaultView;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "Bindtogrid_summarize", ex.Message);
                    }
                }
                // The label shows one date for "on", "on or after" and "on or before" and a range
                // for every other choice, each prefixed by the stored range text, e.g. a range
                // text of "Last week" gives "Last week (start to end)" with the short dates of the
                // two window fields.
                if (Valuestore.strAnalyticsDateRange.ToLower() == "on")
                {
                    this.lblDate.Content = string.Format("{1} ({0})", this.currentDateValue.ToShortDateString(), Valuestore.strAnalyticsDateRange);
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                {
                    this.lblDate.Content = string.Format("{1} ({0})", this.currentDateValue.ToShortDateString(), Valuestore.strAnalyticsDateRange);
                }
                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                {
                    this.lblDate.Content = string.Format("{1} ({0})", this.currentDateValue.ToShortDateString(), Valuestore.strAnalyticsDateRange);
                }
                else
                {
                    this.lblDate.Content = string.Format("{2} ({0} to {1})", this.currentDateValue.ToShortDateString(), this.oldDateValue.ToShortDateString(), Valuestore.strAnalyticsDateRange);
                }
                // If the traffic table is empty or cannot be read, GetMinimumdate or
                // GetMaximumdate returns null, .Value throws, the outer catch logs it and
                // lblminmaxdate keeps its previous text.
                this.lblminmaxdate.Text = string.Format("{0} to {1}", GetMinimumdate(Valuestore.DBType).Value.ToShortDateString(), GetMaximumdate(Valuestore.DBType).Value.ToShortDateString());
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "Bindtogrid", ex.Message);
            }
        }
        /// <summary>
        /// Splits the window stored in Valuestore.strAnalyticsDateValue into Sunday-to-Saturday
        /// buckets and counts, per mailbox found in the collection, the messages in each bucket.
        /// Rows exist only for mailboxes with at least one loaded message, unlike the other
        /// builders, which walk trafficUserCollection. When the stored value has no "to", the table
        /// keeps its columns and no rows. Messages are matched on MailboxAddress, and for Total
        /// also on MailType, not on sender or recipient.
        /// </summary>
        private System.Data.DataTable ProcessLayerForWeekly(ObservableCollection<DetailedProperties> collection)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Clear();
                dt.Columns.Add("Mailbox Name", typeof(string));
                dt.Columns.Add("Email Address", typeof(string));
                if (reportDetails == "TrafficLogs_Total")
                {
                    dt.Columns.Add("Mail Type", typeof(string));
                }
                dt.Columns.Add("Date", typeof(string));
                // Date holds the bucket as text, both dates in dd-MMM-yy form joined by "  To  ";
                // the count column is typed int.
                dt.Columns.Add("Total Mail Count", typeof(int));

                // The two direction labels must match the MailType values set by the loaders
                // exactly, since the Total filters below compare them with ==.
                Collection<string> typeCollection = new Collection<string>();
                typeCollection.Add("Inbound");
                typeCollection.Add("Outbound");

                // The projection keeps the full received time, so Distinct yields many entries per
                // mailbox, often one per message; the exists check further down collapses them to
                // one row per bucket and mailbox.
                var groupedCollection = from item in collection.AsEnumerable()
                                        select new { name = item.MailboxName, address = item.MailboxAddress, date = item.ReceivedDate, type = item.MailType };

                int count = 0;

                // An empty collection skips the whole build and returns the table with columns
                // only.
                if (groupedCollection.Distinct().ToList().Count > 0)
                {
                    DateTime fromValue = DateTime.Now; DateTime toValue = DateTime.Now;
                    if (Valuestore.strAnalyticsDateValue.Contains("to"))
                    {
                        string[] dates = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        // Both parts are parsed with the invariant culture, so a slashed date is
                        // read month first; the spaces left around each part by the split are
                        // ignored by DateTime.Parse.
                        fromValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                        toValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);

                        // Saturday ends each bucket, and the first bucket starts at the window
                        // start, so it can be shorter than a week. Example: a window from a
                        // Wednesday to the Tuesday thirteen days later gives Wednesday to
                        // Saturday, Sunday to Saturday, and Sunday to Tuesday, the last one
                        // clipped to the window end.
                        DayOfWeek lastday = DayOfWeek.Saturday;

                        DateTime fromValueForWeekly = fromValue;
                        foreach (var itemOfList in groupedCollection.Distinct())
                        {
                            // The walk restarts from the window start for every entry, so every
                            // mailbox gets the same bucket sequence.
                            fromValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                            fromValueForWeekly = fromValue;

                            // toValue is the parsed end date at midnight. Looping while fromValue
                            // is on or before it reaches the end day, and the last bucket is
                            // clipped to 23:59:59 of toValue's date.
                            while (fromValue <= toValue)
                            {
                                while (fromValue.DayOfWeek != lastday)
                                {
                                    fromValue = fromValue.AddDays(1);
                                }
                                DateTime dtstartdate = fromValueForWeekly;
                                // A bucket ends on Saturday at 23:59:59; if that reaches or passes
                                // toValue it is cut back to 23:59:59 on the window's last day.
                                DateTime dtenddate = fromValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                                if (dtenddate >= toValue)
                                {
                                    dtenddate = toValue.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                int itemofCollection = 0;
                                string DateRange;
                                // For non-Total reports both passes compute the same count and
                                // bucket text, and the exists check keeps only the first; for
                                // Total each pass counts one mail type.
                                foreach (string mail in typeCollection)
                                {
                                    if (reportDetails == "TrafficLogs_Total")
                                    {
                                        // Both bucket bounds are inclusive in this filter.
                                        itemofCollection = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate >= dtstartdate && r.ReceivedDate <= dtenddate && r.MailboxAddress == itemOfList.address && r.MailType == mail).Count();
                                    }
                                    else
                                    {
                                        itemofCollection = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate >= dtstartdate && r.ReceivedDate <= dtenddate && r.MailboxAddress == itemOfList.address).Count();
                                    }

                                    Convert.ToDateTime(itemOfList.date.Date);
                                    DataRow row = dt.NewRow();
                                    row["Mailbox Name"] = itemOfList.name;
                                    row["Email Address"] = itemOfList.address;
                                    if (reportDetails == "TrafficLogs_Total")
                                    {
                                        row["Mail Type"] = mail;
                                    }
                                    DateRange = string.Format("{0}  To  {1}", dtstartdate.Date.ToString("dd-MMM-yy"), dtenddate.Date.ToString("dd-MMM-yy"));
                                    row["Date"] = DateRange;

                                    row["Total Mail Count"] = itemofCollection;
                                    // A row is added only when no row with the same bucket text
                                    // and address (and mail type for Total) exists yet; without
                                    // this check every distinct timestamp of a mailbox would add a
                                    // repeated row.
                                    bool exists = true;
                                    if (reportDetails == "TrafficLogs_Total")
                                    {
                                        exists = dt.AsEnumerable().Any(r => DateRange == r.Field<string>("Date") && itemOfList.address == r.Field<string>("Email Address") && mail == r.Field<string>("Mail Type"));
                                    }
                                    else
                                    {
                                        exists = dt.AsEnumerable().Any(r => DateRange == r.Field<string>("Date") && itemOfList.address == r.Field<string>("Email Address"));
                                    }
                                    if (!exists)
                                    {
                                        count++;
                                        dt.Rows.Add(row);
                                    }
                                }
                                // The next bucket starts one second after this one ends, that is
                                // on Sunday at 00:00:00; after the clipped last bucket this value
                                // passes toValue and the loop ends.
                                fromValue = dtenddate.AddSeconds(1); fromValueForWeekly = fromValue;
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GroupByWeekly", ex.Message);
            }

            return dt;
        }
        /// <summary>
        /// Builds one row per selected mailbox (two for Total, Inbound and Outbound) with a count
        /// per calendar month and a total. Months are compared by number only, so messages from the
        /// same month of different years add into one column. Addresses are compared lower-cased on
        /// both sides.
        /// </summary>
        private System.Data.DataTable ProcessLayerForMonthly(ObservableCollection<DetailedProperties> collection)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Add("Mailbox Name", typeof(string));
                dt.Columns.Add("Email Address", typeof(string));
                if (reportDetails == "TrafficLogs_Total")
                {
                    dt.Columns.Add("Mail Type", typeof(string));
                }
                // Month columns use fixed English names, whatever the current culture is, and
                // ProcessGetMonth turns each one back into 1 to 12 for the filter.
                string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                foreach (string month in months)
                {
                    dt.Columns.Add(month, typeof(int));
                }
                dt.Columns.Add("Total Mail Count", typeof(int));

                foreach (TrafficLogUserSelection userName in trafficUserCollection)
                {
                    // Non-Total reports count by direction: Inbound matches the mailbox as
                    // recipient and Outbound as sender.
                    if (reportDetails != "TrafficLogs_Total")
                    {
                        DataRow row = dt.NewRow();

                        row["Mailbox Name"] = userName.Username;
                        row["Email Address"] = userName.EmailAddress;

                        int totalcount = 0;
                        foreach (string month in months)
                        {
                            int tempresult = 0;
                            switch (reportDetails)
                            {
                                case "TrafficLogs_Inbound":
                                    tempresult = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Month == ProcessGetMonth(month) && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Outbound":
                                    tempresult = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Month == ProcessGetMonth(month) && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Total":
                                    tempresult = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Month == ProcessGetMonth(month) && (r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower() || r.SenderAddress.ToLower() == userName.EmailAddress.ToLower())).Count();
                                    break;
                            }
                            row[month] = tempresult;
                            // The total is the sum of the twelve month cells, so it counts every
                            // loaded message of that mailbox and direction once.
                            totalcount = totalcount + tempresult;
                        }
                        row["Total Mail Count"] = totalcount;
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        // Total gives two rows per mailbox: Inbound counts messages tagged Inbound
                        // with the mailbox as recipient, Outbound those tagged Outbound with the
                        // mailbox as sender.
                        Collection<string> typeCollection = new Collection<string>();
                        typeCollection.Add("Inbound"); typeCollection.Add("Outbound");
                        foreach (string mail in typeCollection)
                        {
                            int totalcount = 0;
                            DataRow row = dt.NewRow();

                            row["Mailbox Name"] = userName.Username;
                            row["Email Address"] = userName.EmailAddress;
                            if (reportDetails == "TrafficLogs_Total")
                            {
                                row["Mail Type"] = mail;
                            }
                            foreach (string month in months)
                            {

                                int tempresult = 0;
                                if (mail.ToLower() == "inbound")
                                {
                                    tempresult = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Month == ProcessGetMonth(month) && r.MailType.ToLower() == mail.ToLower() && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                else
                                {
                                    tempresult = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Month == ProcessGetMonth(month) && r.MailType.ToLower() == mail.ToLower() && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }

                                row[month] = tempresult;
                                totalcount = totalcount + tempresult;
                            }
                            row["Total Mail Count"] = totalcount;
                            dt.Rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GroupByMonthly", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Maps an English month name to its number, e.g. "March" to 3. The comparison is exact and
        /// case-sensitive, and any text that matches no case falls through to 12 together with
        /// "December".
        /// </summary>
        private int ProcessGetMonth(string currentMonth)
        {
            int returnValue = 0;
            switch (currentMonth)
            {
                case "January":
                    returnValue = 1;
                    break;
                case "February":
                    returnValue = 2;
                    break;
                case "March":
                    returnValue = 3;
                    break;
                case "April":
                    returnValue = 4;
                    break;
                case "May":
                    returnValue = 5;
                    break;
                case "June":
                    returnValue = 6;
                    break;
                case "July":
                    returnValue = 7;
                    break;
                case "August":
                    returnValue = 8;
                    break;
                case "September":
                    returnValue = 9;
                    break;
                case "October":
                    returnValue = 10;
                    break;
                case "November":
                    returnValue = 11;
                    break;
                case "December":
                default:
                    returnValue = 12;
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Builds one column per calendar date that has at least one loaded message, in ascending
        /// order, and one row per mailbox (two for Total) with a count per date and a total. Dates
        /// without any message get no column at all. Dates are matched by comparing short date
        /// strings in the current culture.
        /// </summary>
        private System.Data.DataTable ProcessLayerForDaily(ObservableCollection<DetailedProperties> collection)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {

                dt.Columns.Add("Mailbox Name", typeof(string));
                dt.Columns.Add("Email Address", typeof(string));
                if (reportDetails == "TrafficLogs_Total")
                {
                    dt.Columns.Add("Mail Type", typeof(string));
                }
                // Distinct dates come from the date parts, so OrderByDescending on TimeOfDay
                // compares zeros only and Sort then puts the dates in ascending order.
                var listofDates = collection.Cast<DetailedProperties>().Select(r => r.ReceivedDate.Date).Distinct().OrderByDescending(r => r.TimeOfDay).ToList();
                listofDates.Sort();

                foreach (DateTime datevalue in listofDates)
                {
                    // Column names use the current culture's short date with '/' and '.' replaced
                    // by '-', because both have meaning in WPF binding paths and would break the
                    // column binding. Each lookup below must build the key the same way.
                    dt.Columns.Add(datevalue.ToShortDateString().Replace('/', '-').Replace('.', '-'));
                }
                // The date columns are added without a type, so they are string columns holding
                // the counts as text, while Total Mail Count is int.
                dt.Columns.Add("Total Mail Count", typeof(int));

                // Every selected mailbox gets its row, even with no messages, in which case all
                // its date cells and its total are 0.
                foreach (TrafficLogUserSelection userName in trafficUserCollection)
                {
                    if (reportDetails != "TrafficLogs_Total")
                    {
                        DataRow row = dt.NewRow();

                        row["Mailbox Name"] = userName.Username;
                        row["Email Address"] = userName.EmailAddress;
                        int totalcount = 0;
                        foreach (DateTime currentDate in listofDates)
                        {
                            int resultSet = 0;
                            // This local hides the currentDateValue field inside the loop. It
                            // replaces only '/', so for a short date like d.M.yyyy the dots stay
                            // here and turn into '-' only at the row index below, which then
                            // matches the column name; the Where comparison uses the same '/'-only
                            // form on both sides.
                            string currentDateValue = currentDate.ToShortDateString().Replace('/', '-');
                            switch (reportDetails)
                            {
                                case "TrafficLogs_Inbound":
                                    resultSet = collection.Where(r => r.ReceivedDate.ToShortDateString().Replace('/', '-') == currentDateValue && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Outbound":
                                    resultSet = collection.Where(r => r.ReceivedDate.Date.ToShortDateString().Replace('/', '-') == currentDateValue && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Total":
                                    resultSet = collection.Where(r => r.ReceivedDate.Date.ToShortDateString().Replace('/', '-') == currentDateValue && (r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower() || r.SenderAddress.ToLower() == userName.EmailAddress.ToLower())).Count();
                                    break;
                            }
                            row[currentDateValue.Replace('.', '-')] = resultSet;
                            totalcount += resultSet;
                        }
                        row["Total Mail Count"] = totalcount;
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        Collection<string> typeCollection = new Collection<string>();
                        typeCollection.Add("Inbound");
                        typeCollection.Add("Outbound");

                        foreach (string mail in typeCollection)
                        {
                            int totalcount = 0;
                            DataRow row = dt.NewRow();

                            row["Mailbox Name"] = userName.Username;
                            row["Email Address"] = userName.EmailAddress;
                            // Total rows carry the mail type, and the Inbound and Outbound rows
                            // use the same date columns.
                            row["Mail Type"] = mail;
                            foreach (DateTime currentDate in listofDates)
                            {
                                int resultSet = 0;
                                string currentDateValue = currentDate.Date.ToShortDateString().Replace('/', '-');
                                if (mail.ToLower() == "inbound")
                                {
                                    resultSet = collection.Where(r => r.ReceivedDate.Date.ToShortDateString().Replace('/', '-') == currentDateValue && r.MailType.ToLower() == mail.ToLower() && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                else
                                {
                                    resultSet = collection.Where(r => r.ReceivedDate.Date.ToShortDateString().Replace('/', '-') == currentDateValue && r.MailType.ToLower() == mail.ToLower() && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                row[currentDateValue.Replace('.', '-')] = resultSet;
                                totalcount += resultSet;
                            }
                            row["Total Mail Count"] = totalcount;
                            dt.Rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GroupByDaily", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Counts messages per weekday, Sunday to Saturday, in one row per mailbox (two for Total)
        /// plus a total. Column names equal DayOfWeek.ToString(), which gives the English enum
        /// names in every culture, so the string match does not depend on the culture. The same
        /// weekday of different weeks in the window adds into one column.
        /// </summary>
        private System.Data.DataTable ProcessLayerFor7Days(ObservableCollection<DetailedProperties> collection)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Add("Mailbox Name", typeof(string));
                dt.Columns.Add("Email Address", typeof(string));
                if (reportDetails == "TrafficLogs_Total")
                {
                    dt.Columns.Add("Mail Type", typeof(string));
                }
                string[] ListDays = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                foreach (string DayValue in ListDays)
                {
                    dt.Columns.Add(DayValue, typeof(int));
                }
                dt.Columns.Add("Total Mail Count", typeof(int));

                foreach (TrafficLogUserSelection userName in trafficUserCollection)
                {
                    if (reportDetails != "TrafficLogs_Total")
                    {
                        DataRow row = dt.NewRow();
                        row["Mailbox Name"] = userName.Username;
                        row["Email Address"] = userName.EmailAddress;
                        int totalcount = 0;
                        foreach (string day in ListDays)
                        {
                            int resultSet = 0;
                            switch (reportDetails)
                            {
                                case "TrafficLogs_Inbound":
                                    // As in the other builders, Inbound matches the mailbox as
                                    // recipient and Outbound as sender, both compared lower-cased.
                                    resultSet = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.DayOfWeek.ToString() == day && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Outbound":
                                    resultSet = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.DayOfWeek.ToString() == day && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Total":
                                    resultSet = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.DayOfWeek.ToString() == day && (r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower() || r.SenderAddress.ToLower() == userName.EmailAddress.ToLower())).Count();
                                    break;
                            }
                            row[day] = resultSet;
                            totalcount += resultSet;
                        }
                        row["Total Mail Count"] = totalcount;
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        Collection<string> typeCollection = new Collection<string>();
                        typeCollection.Add("Inbound");
                        typeCollection.Add("Outbound");
                        foreach (string mail in typeCollection)
                        {
                            DataRow row = dt.NewRow();
                            row["Mailbox Name"] = userName.Username;
                            row["Email Address"] = userName.EmailAddress;

                            int totalcount = 0;
                            row["Mail Type"] = mail;
                            foreach (string day in ListDays)
                            {
                                int resultSet = 0;
                                if (mail.ToLower() == "inbound")
                                {
                                    resultSet = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.DayOfWeek.ToString() == day && r.MailType.ToLower() == mail.ToLower() && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                else
                                {
                                    resultSet = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.DayOfWeek.ToString() == day && r.MailType.ToLower() == mail.ToLower() && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                row[day] = resultSet;
                                totalcount += resultSet;
                            }
                            row["Total Mail Count"] = totalcount;
                            dt.Rows.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GroupByDay", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Counts messages per hour of ReceivedDate, 0 to 23, in one row per mailbox (two for
        /// Total) plus a total. Column names are not zero-padded, e.g. hour 9 is "9:00 to 9:59" and
        /// hour 14 is "14:00 to 14:59". The hour columns are typed double and the total int, and
        /// the same hour of different days adds into one column.
        /// </summary>
        private System.Data.DataTable ProcessLayerForHourly(ObservableCollection<DetailedProperties> collection)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt.Columns.Add("Mailbox Name", typeof(string));
                dt.Columns.Add("Email Address", typeof(string));
                if (reportDetails == "TrafficLogs_Total")
                {
                    dt.Columns.Add("Mail Type", typeof(string));
                }
                for (int h = 0; h <= 23; h++)
                {
                    dt.Columns.Add(h + ":00 to " + h + ":59", typeof(double));
                }
                dt.Columns.Add("Total Mail Count", typeof(int));

                foreach (TrafficLogUserSelection userName in trafficUserCollection)
                {
                    DataRow row = dt.NewRow();

                    int totalcount = 0;
                    if (reportDetails != "TrafficLogs_Total")
                    {
                        row["Mailbox Name"] = userName.Username;
                        row["Email Address"] = userName.EmailAddress;
                        for (int h = 0; h <= 23; h++)
                        {
                            int result = 0;
                            switch (reportDetails)
                            {
                                case "TrafficLogs_Inbound":
                                    result = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Hour == h && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Outbound":
                                    result = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Hour == h && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                    break;
                                case "TrafficLogs_Total":
                                    result = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Hour == h && (r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower() || r.SenderAddress.ToLower() == userName.EmailAddress.ToLower())).Count();
                                    break;
                            }
                            // The key must be built exactly as in the column loop above, or the
                            // indexer throws and the builder stops with a logged error.
                            row[h + ":00 to " + h + ":59"] = result;
                            totalcount += result;
                        }
                        row["Total Mail Count"] = totalcount;
                        dt.Rows.Add(row);
                    }
                    else
                    {
                        Collection<string> typeCollection = new Collection<string>();
                        typeCollection.Add("Inbound");
                        typeCollection.Add("Outbound");
                        foreach (string mail in typeCollection)
                        {
                            totalcount = 0;
                            row = dt.NewRow();
                            row["Mailbox Name"] = userName.Username;
                            row["Email Address"] = userName.EmailAddress;
                            row["Mail Type"] = mail;
                            for (int h = 0; h <= 23; h++)
                            {
                                int result = 0;
                                if (mail.ToLower() == "inbound")
                                {
                                    result = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Hour == h && r.MailType.ToLower() == "inbound" && r.RecipientAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                else
                                {
                                    result = collection.Cast<DetailedProperties>().Where(r => r.ReceivedDate.Hour == h && r.MailType.ToLower() == "outbound" && r.SenderAddress.ToLower() == userName.EmailAddress.ToLower()).Count();
                                }
                                row[h + ":00 to " + h + ":59"] = result;
                                totalcount += result;
                            }
                            row["Total Mail Count"] = totalcount;
                            dt.Rows.Add(row);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GroupByHourofDay", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Turns a binding property name into a column header, e.g. "ToIP" into "To IP Address" and
        /// "Size" into "Size (in KB)". Names without a case, such as "Subject", "Status" and
        /// "MailType", come back unchanged, so the Total summary header reads "MailType".
        /// </summary>
        private string UpdateHeader(string currentItem)
        {
            switch (currentItem)
            {
                case "MailboxName":
                    return "Mailbox Name";
                case "MailboxAddress":
                    return "Mailbox Address";
                case "MailCount":
                    return "Mail Count";
                case "ReceivedDate":
                    return "Received Date";
                case "SenderAddress":
                    return "Sender Address";
                case "RecipientAddress":
                    return "Recipient Address";
                case "ToIP":
                    return "To IP Address";
                case "FromIP":
                    return "From IP Address";
                case "Size":
                    return "Size (in KB)";
                default:
                    return currentItem;
            }
        }
        /// <summary>
        /// Refills _allobersvablecollection with every message in the window for each selected
        /// mailbox, whatever container is, as input for the pivot builders. It uses the same date
        /// conditions and address parameter as ProcessDatabaseLayerDataCollection and must run
        /// after GetRequiredDate has set the window. For Total each mailbox is queried twice and
        /// each row is tagged with that pass's mail type. A failing mailbox is logged and skipped
        /// while the others still load.
        /// </summary>
        private void SummarizeLayerDataCollection()
        {
            try
            {
                _allobersvablecollection.Clear();
                // Only SQLite and SQL Server are handled; any other DBType leaves the collection
                // empty, so the per-user builders produce rows of zeros and the weekly builder no
                // rows.
                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    foreach (TrafficLogUserSelection userName in trafficUserCollection)
                    {
                        try
                        {

                            if (reportDetails != "TrafficLogs_Total")
                            {
                                StringBuilder strProcessQuery = new StringBuilder();
                                // The date condition ends with " and ", which the address
                                // condition appended below completes. "on or before" and "on or
                                // after" bound one side only, and every other range uses both
                                // fields as inclusive bounds.
                                strProcessQuery.Append("select * from TrafficData_1 where ");
                                if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                {
                                    // Dates are written as yyyy-MM-dd HH:mm:ss text, a layout in
                                    // which text order equals time order, so the comparison in
                                    // SQLite follows time order when the column holds the same
                                    // layout.
                                    strProcessQuery.Append(string.Format("[Received Date] <= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                {
                                    strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and [Received Date] <= '{1}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                DataTable dt = new DataTable();

                                string emailAddressQuery = string.Empty;
                                switch (reportDetails)
                                {
                                    case "TrafficLogs_Inbound":
                                        emailAddressQuery = "[RecipientAddress] = @EmailAddress COLLATE NOCASE or ";
                                        break;
                                    case "TrafficLogs_Outbound":
                                        emailAddressQuery = "[SenderAddress] = @EmailAddress COLLATE NOCASE or ";
                                        break;
                                    case "TrafficLogs_Total":
                                        emailAddressQuery = "[SenderAddress] = @EmailAddress COLLATE NOCASE or [RecipientAddress] = @EmailAddress COLLATE NOCASE or ";
                                        break;
                                }
                                // The address fragments end with " or " and the last one is cut
                                // off here, e.g. "[SenderAddress] = @EmailAddress COLLATE NOCASE
                                // or " becomes "[SenderAddress] = @EmailAddress COLLATE NOCASE".
                                string tempStr = emailAddressQuery.EndsWith(" or ") ? (emailAddressQuery.Remove(emailAddressQuery.LastIndexOf(" or ", StringComparison.Ordinal))) : emailAddressQuery;

                                strProcessQuery.Append(tempStr);
                                string sqlStmt = strProcessQuery.ToString();
                                SqlConnection objSqlReportsCon = null;
                                OleDbConnection objOleDbReportsCon = null;
                                SQLiteConnection objSQLiteReportsCon = null;
                                // Each query opens its own connection to the tenant's SQLite file,
                                // with mode 2 paired with the SQLite out connection, and closes it
                                // right after. If opening fails, dt stays empty and the mailbox
                                // adds nothing.
                                string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                                if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 2, "TrafficDataCollector", db_loc) && objSQLiteReportsCon != null && objSQLiteReportsCon.State == ConnectionState.Open)
                                {
                                    dt = GetRecordsFromSqlite(objSQLiteReportsCon, sqlStmt, userName.EmailAddress);
                                    objSQLiteReportsCon.Close();
                                    objSQLiteReportsCon.Dispose();
                                }
                                if (dt.Rows.Count > 0)
                                {
                                    foreach (System.Data.DataRow dr in dt.Rows)
                                    {
                                        // Each row gets the selected mailbox's name and address
                                        // attached, and Received Date is read back as text and
                                        // converted with the current culture. MailType stays unset
                                        // for non-Total reports.
                                        _allobersvablecollection.Add(new DetailedProperties
                                        {
                                            MailboxName = userName.Username,
                                            MailboxAddress = userName.EmailAddress,
                                            FromIP = dr["FromIP"].ToString(),
                                            ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                            RecipientAddress = dr["RecipientAddress"].ToString(),
                                            SenderAddress = dr["SenderAddress"].ToString(),
                                            Size = dr["Size"].ToString(),
                                            Status = dr["Status"].ToString(),
                                            Subject = dr["Subject"].ToString(),
                                            ToIP = dr["ToIP"].ToString()
                                        });
                                    }
                                }
                            }
                            else
                            {
                                System.Data.DataTable dt = new System.Data.DataTable();
                                Dictionary<string, string> typeCollection = new Dictionary<string, string>();
                                // Inbound matches the mailbox as recipient and Outbound as sender;
                                // each pass tags its rows with its key, so a message the mailbox
                                // both sent and received is added once per pass.
                                typeCollection.Add("Inbound", "[RecipientAddress] = @EmailAddress COLLATE NOCASE or ");
                                typeCollection.Add("Outbound", "[SenderAddress] = @EmailAddress COLLATE NOCASE or ");
                                foreach (KeyValuePair<string, string> typeCollectionitem in typeCollection)
                                {
                                    StringBuilder strProcessQuery = new StringBuilder();
                                    strProcessQuery.Append("select * from TrafficData_1 where ");
                                    if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] <= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and [Received Date] <= '{1}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    string tempStr = typeCollectionitem.Value.EndsWith(" or ") ? (typeCollectionitem.Value.Remove(typeCollectionitem.Value.LastIndexOf(" or ", StringComparison.Ordinal))) : typeCollectionitem.Value;
                                    strProcessQuery.Append(tempStr);
                                    string sqlStmt = strProcessQuery.ToString();
                                    SqlConnection objSqlReportsCon = null;
                                    OleDbConnection objOleDbReportsCon = null;
                                    SQLiteConnection objSQLiteReportsCon = null;
                                    string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                                    if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 2, "TrafficDataCollector", db_loc) && objSQLiteReportsCon != null && objSQLiteReportsCon.State == ConnectionState.Open)
                                    {
                                        dt = GetRecordsFromSqlite(objSQLiteReportsCon, sqlStmt, userName.EmailAddress);
                                        objSQLiteReportsCon.Close();
                                        objSQLiteReportsCon.Dispose();
                                    }
                                    if (dt.Rows.Count > 0)
                                    {
                                        foreach (System.Data.DataRow dr in dt.Rows)
                                        {
                                            _allobersvablecollection.Add(new DetailedProperties
                                            {
                                                MailboxName = userName.Username,
                                                MailboxAddress = userName.EmailAddress,
                                                FromIP = dr["FromIP"].ToString(),
                                                ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                RecipientAddress = dr["RecipientAddress"].ToString(),
                                                SenderAddress = dr["SenderAddress"].ToString(),
                                                Size = dr["Size"].ToString(),
                                                Status = dr["Status"].ToString(),
                                                Subject = dr["Subject"].ToString(),
                                                ToIP = dr["ToIP"].ToString(),
                                                MailType = typeCollectionitem.Key
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetPropertiesForGrouping", ex.Message);
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    // The SQL Server branch follows the SQLite one without COLLATE NOCASE, so
                    // address matching follows the server's collation; the database name comes
                    // from Common.GetReportDataBaseName and mode 1 is paired with the
                    // SqlConnection.
                    foreach (var userName in trafficUserCollection)
                    {
                        try
                        {
                            if (reportDetails != "TrafficLogs_Total")
                            {
                                DataTable dt = new DataTable();

                                string emailAddressQuery = string.Empty;
                                StringBuilder strProcessQuery = new StringBuilder();
                                strProcessQuery.Append("select * from TrafficData_1 where ");
                                if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                {
                                    strProcessQuery.Append(string.Format("[Received Date] <= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                {
                                    strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and [Received Date] <= '{1}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                switch (reportDetails)
                                {
                                    case "TrafficLogs_Inbound":
                                        emailAddressQuery = "[RecipientAddress] = @EmailAddress or ";
                                        break;
                                    case "TrafficLogs_Outbound":
                                        emailAddressQuery = "[SenderAddress] = @EmailAddress or ";
                                        break;
                                    case "TrafficLogs_Total":
                                        emailAddressQuery = "[SenderAddress] = @EmailAddress or [RecipientAddress] = @EmailAddress or ";
                                        break;
                                }
                                string tempStr = emailAddressQuery.EndsWith(" or ") ? (emailAddressQuery.Remove(emailAddressQuery.LastIndexOf(" or ", StringComparison.Ordinal))) : emailAddressQuery;

                                strProcessQuery.Append(tempStr);
                                string sqlStmt = strProcessQuery.ToString();
                                SqlConnection objSqlReportsCon = null;
                                OleDbConnection objOleDbReportsCon = null;
                                SQLiteConnection objSQLiteReportsCon = null;
                                string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 1, "", "") && objSqlReportsCon != null && objSqlReportsCon.State == ConnectionState.Open)
                                {
                                    dt = GetRecordsfromSQL(objSqlReportsCon, sqlStmt, userName.EmailAddress);
                                    objSqlReportsCon.Close();
                                    objSqlReportsCon.Dispose();
                                }
                                if (dt.Rows.Count > 0)
                                {
                                    foreach (System.Data.DataRow dr in dt.Rows)
                                    {
                                        _allobersvablecollection.Add(new DetailedProperties
                                        {
                                            MailboxName = userName.Username,
                                            MailboxAddress = userName.EmailAddress,
                                            FromIP = dr["FromIP"].ToString(),
                                            ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                            RecipientAddress = dr["RecipientAddress"].ToString(),
                                            SenderAddress = dr["SenderAddress"].ToString(),
                                            Size = dr["Size"].ToString(),
                                            Status = dr["Status"].ToString(),
                                            Subject = dr["Subject"].ToString(),
                                            ToIP = dr["ToIP"].ToString()
                                        });
                                    }
                                }
                            }
                            else
                            {
                                System.Data.DataTable dt = new System.Data.DataTable();

                                Dictionary<string, string> typeCollection = new Dictionary<string, string>();
                                typeCollection.Add("Inbound", "[RecipientAddress] = @EmailAddress COLLATE NOCASE or ");
                                typeCollection.Add("Outbound", "[SenderAddress] = @EmailAddress COLLATE NOCASE or ");
                                foreach (KeyValuePair<string, string> typeCollectionitem in typeCollection)
                                {
                                    string emailAddressQuery = string.Empty;
                                    StringBuilder strProcessQuery = new StringBuilder();
                                    strProcessQuery.Append("select * from TrafficData_1 where ");
                                    if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] <= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and [Received Date] <= '{1}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    switch (reportDetails)
                                    {
                                        case "TrafficLogs_Inbound":
                                            emailAddressQuery = "[RecipientAddress] = @EmailAddress or ";
                                            break;
                                        case "TrafficLogs_Outbound":
                                            emailAddressQuery = "[SenderAddress] = @EmailAddress or ";
                                            break;
                                        case "TrafficLogs_Total":
                                            emailAddressQuery = "[SenderAddress] = @EmailAddress or [RecipientAddress] = @EmailAddress or ";
                                            break;
                                    }
                                    string tempStr = emailAddressQuery.EndsWith(" or ") ? (emailAddressQuery.Remove(emailAddressQuery.LastIndexOf(" or ", StringComparison.Ordinal))) : emailAddressQuery;

                                    strProcessQuery.Append(tempStr);
                                    string sqlStmt = strProcessQuery.ToString();
                                    SqlConnection objSqlReportsCon = null;
                                    OleDbConnection objOleDbReportsCon = null;
                                    SQLiteConnection objSQLiteReportsCon = null;
                                    string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                    if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 1, "", "") && objSqlReportsCon != null && objSqlReportsCon.State == ConnectionState.Open)
                                    {
                                        dt = GetRecordsfromSQL(objSqlReportsCon, sqlStmt, userName.EmailAddress);
                                        objSqlReportsCon.Close();
                                        objSqlReportsCon.Dispose();
                                    }
                                    if (dt.Rows.Count > 0)
                                    {
                                        foreach (System.Data.DataRow dr in dt.Rows)
                                        {
                                            _allobersvablecollection.Add(new DetailedProperties
                                            {
                                                MailboxName = userName.Username,
                                                MailboxAddress = userName.EmailAddress,
                                                FromIP = dr["FromIP"].ToString(),
                                                ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                RecipientAddress = dr["RecipientAddress"].ToString(),
                                                SenderAddress = dr["SenderAddress"].ToString(),
                                                Size = dr["Size"].ToString(),
                                                Status = dr["Status"].ToString(),
                                                Subject = dr["Subject"].ToString(),
                                                ToIP = dr["ToIP"].ToString(),
                                                MailType = typeCollectionitem.Key
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetPropertiesForGrouping", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetPropertiesForGrouping", ex.Message);
            }
        }
        /// <summary>
        /// The central load: sets the window, refills the summary or detail collection with one
        /// query per mailbox (two for Total), gathers full rows for the pivots when flag is set,
        /// and finally calls BindtoGrid. container decides between count(*) and whole rows. DB
        /// types other than SQLite and SQL Server leave both collections empty. Each mailbox runs
        /// inside its own try, so one failure is logged and the others still load.
        /// </summary>
        private void ProcessDatabaseLayerDataCollection()
        {
            try
            {
                if (true)
                {
                    // GetRequiredDate has to run first, because every query below formats
                    // currentDateValue and oldDateValue into its date condition.
                    GetRequiredDate(Valuestore.strAnalyticsDateRange);

                    // Both collections are cleared although only one view is filled, so the
                    // collection of the hidden view is empty after each load.
                    _summaryobservablecollection.Clear();
                    _detailedobservablecollection.Clear();
                    if (Valuestore.DBType == Database_Type.SQLite)
                    {
                        foreach (TrafficLogUserSelection userName in trafficUserCollection)
                        {
                            try
                            {
                                if (reportDetails != "TrafficLogs_Total")
                                {
                                    StringBuilder strProcessQuery = new StringBuilder();
                                    string emailAddressQuery = string.Empty;
                                    if (container == "Summary")
                                    {
                                        // count(*) always returns one row, so in the summary view
                                        // every mailbox with a working connection gets a row,
                                        // including those with a count of 0; a failed connection
                                        // leaves dt empty and drops that mailbox from the summary.
                                        strProcessQuery.Append("select count(*) from TrafficData_1 where ");
                                    }
                                    else if (container == "Detail")
                                    {
                                        strProcessQuery.Append("select * from TrafficData_1 where ");
                                    }
                                    if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                    {

                                        strProcessQuery.Append(string.Format("[Received Date] <= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                    {

                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        // Example for the Inbound summary with a "between" range:
                                        // select count(*) from TrafficData_1 where [Received Date]
                                        // >= 'start' COLLATE NOCASE and [Received Date] <= 'end'
                                        // COLLATE NOCASE and [RecipientAddress] = @EmailAddress
                                        // COLLATE NOCASE.
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and [Received Date] <= '{1}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    System.Data.DataTable dt = new System.Data.DataTable();
                                    string emailAddressValues = string.Empty;
                                    Dictionary<string, string> typeCollection = new Dictionary<string, string>();

                                    // Only Inbound and Outbound reach this switch, since Total
                                    // takes the else branch below.
                                    switch (reportDetails)
                                    {
                                        case "TrafficLogs_Inbound":
                                            emailAddressValues = "[RecipientAddress] = @EmailAddress COLLATE NOCASE or ";
                                            break;
                                        case "TrafficLogs_Outbound":
                                            emailAddressValues = "[SenderAddress] = @EmailAddress COLLATE NOCASE or ";
                                            break;
                                    }
                                    string tempStr = emailAddressValues.EndsWith(" or ") ? (emailAddressValues.Remove(emailAddressValues.LastIndexOf(" or ", StringComparison.Ordinal))) : emailAddressValues;

                                    strProcessQuery.Append(tempStr);
                                    string sqlStmt = strProcessQuery.ToString();
                                    SqlConnection objSqlReportsCon = null;
                                    OleDbConnection objOleDbReportsCon = null;
                                    SQLiteConnection objSQLiteReportsCon = null;
                                    string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                                    if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 2, "TrafficDataCollector", db_loc) && objSQLiteReportsCon != null && objSQLiteReportsCon.State == ConnectionState.Open)
                                    {
                                        dt = GetRecordsFromSqlite(objSQLiteReportsCon, sqlStmt, userName.EmailAddress);
                                        objSQLiteReportsCon.Close();
                                        objSQLiteReportsCon.Dispose();
                                    }
                                    if (dt.Rows.Count > 0)
                                    {
                                        // The summary row reads the single count cell, and the
                                        // detail rows copy every returned message with the
                                        // selected mailbox's name and address attached.
                                        if (container == "Summary")
                                        {
                                            _summaryobservablecollection.Add(new SummaryProperties
                                            {
                                                MailboxName = userName.Username,
                                                MailboxAddress = userName.EmailAddress,
                                                MailCount = int.Parse(dt.Rows[0][0].ToString())
                                            });
                                        }
                                        else
                                        {
                                            foreach (System.Data.DataRow dr in dt.Rows)
                                            {
                                                _detailedobservablecollection.Add(new DetailedProperties
                                                {
                                                    MailboxName = userName.Username,
                                                    MailboxAddress = userName.EmailAddress,
                                                    FromIP = dr["FromIP"].ToString(),
                                                    ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                    RecipientAddress = dr["RecipientAddress"].ToString(),
                                                    SenderAddress = dr["SenderAddress"].ToString(),
                                                    Size = dr["Size"].ToString(),
                                                    Status = dr["Status"].ToString(),
                                                    Subject = dr["Subject"].ToString(),
                                                    ToIP = dr["ToIP"].ToString()
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Total runs one query per direction and tags the summary row
                                    // or the detail rows with Inbound or Outbound, so a Total
                                    // summary has two rows per mailbox.
                                    Dictionary<string, string> typeCollection = new Dictionary<string, string>();
                                    typeCollection.Add("Inbound", "[RecipientAddress] = @EmailAddress COLLATE NOCASE or ");
                                    typeCollection.Add("Outbound", "[SenderAddress] = @EmailAddress COLLATE NOCASE or ");
                                    foreach (KeyValuePair<string, string> typeCollectionitem in typeCollection)
                                    {
                                        StringBuilder strProcessQuery = new StringBuilder();
                                        if (container == "Summary")
                                        {
                                            strProcessQuery.Append("select count(*) from TrafficData_1 where ");
                                        }
                                        else if (container == "Detail")
                                        {
                                            strProcessQuery.Append("select * from TrafficData_1 where ");
                                        }
                                        if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                        {

                                            strProcessQuery.Append(string.Format("[Received Date] <= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                        {

                                            strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            strProcessQuery.Append(string.Format("[Received Date] >= '{0}' COLLATE NOCASE and [Received Date] <= '{1}' COLLATE NOCASE and ", this.currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        System.Data.DataTable dt = new System.Data.DataTable();
                                        string emailAddressValues = string.Empty;

                                        // Same trimming of the trailing " or " as in the Inbound
                                        // and Outbound branch.
                                        string tempStr = typeCollectionitem.Value.ToString().EndsWith(" or ") ? (typeCollectionitem.Value.Remove(typeCollectionitem.Value.LastIndexOf(" or ", StringComparison.Ordinal))) : typeCollectionitem.Value;

                                        strProcessQuery.Append(tempStr);
                                        string sqlStmt = strProcessQuery.ToString();
                                        SqlConnection objSqlReportsCon = null;
                                        OleDbConnection objOleDbReportsCon = null;
                                        SQLiteConnection objSQLiteReportsCon = null;
                                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 2, "TrafficDataCollector", db_loc) && objSQLiteReportsCon != null && objSQLiteReportsCon.State == ConnectionState.Open)
                                        {
                                            dt = GetRecordsFromSqlite(objSQLiteReportsCon, sqlStmt, userName.EmailAddress);
                                            objSQLiteReportsCon.Close();
                                            objSQLiteReportsCon.Dispose();
                                        }
                                        if (dt.Rows.Count > 0)
                                        {
                                            if (container == "Summary")
                                            {
                                                _summaryobservablecollection.Add(new SummaryProperties
                                                {
                                                    MailboxName = userName.Username,
                                                    MailboxAddress = userName.EmailAddress,
                                                    MailCount = int.Parse(dt.Rows[0][0].ToString()),
                                                    MailType = typeCollectionitem.Key
                                                });
                                            }
                                            else
                                            {
                                                foreach (System.Data.DataRow dr in dt.Rows)
                                                {
                                                    _detailedobservablecollection.Add(new DetailedProperties
                                                    {
                                                        MailboxName = userName.Username,
                                                        MailboxAddress = userName.EmailAddress,
                                                        FromIP = dr["FromIP"].ToString(),
                                                        ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                        RecipientAddress = dr["RecipientAddress"].ToString(),
                                                        SenderAddress = dr["SenderAddress"].ToString(),
                                                        Size = dr["Size"].ToString(),
                                                        Status = dr["Status"].ToString(),
                                                        Subject = dr["Subject"].ToString(),
                                                        ToIP = dr["ToIP"].ToString(),
                                                        MailType = typeCollectionitem.Key
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "summarydetailviewclickoperation", ex.Message);
                            }
                        }
                    }
                    else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                    {
                        foreach (var userName in trafficUserCollection)
                        {
                            try
                            {
                                // SQL Server version of the same flow: count(*) or whole rows by
                                // container, the same date conditions without COLLATE, and the
                                // same handling of an empty result.
                                if (reportDetails != "TrafficLogs_Total")
                                {
                                    System.Data.DataTable dt = new System.Data.DataTable();
                                    string emailAddressQuery = string.Empty;
                                    StringBuilder strProcessQuery = new StringBuilder();
                                    if (container == "Summary")
                                    {
                                        strProcessQuery.Append("select count(*) from TrafficData_1 where ");
                                    }
                                    else if (container == "Detail")
                                    {
                                        strProcessQuery.Append("select * from TrafficData_1 where ");
                                    }
                                    if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] <= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and [Received Date] <= '{1}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    switch (reportDetails)
                                    {
                                        case "TrafficLogs_Inbound":
                                            emailAddressQuery = "[RecipientAddress] = @EmailAddress or ";
                                            break;
                                        case "TrafficLogs_Outbound":
                                            emailAddressQuery = "[SenderAddress] = @EmailAddress or ";
                                            break;
                                        case "TrafficLogs_Total":
                                            emailAddressQuery = "[SenderAddress] = @EmailAddress or [RecipientAddress] = @EmailAddress or ";
                                            break;
                                    }
                                    string tempStr = emailAddressQuery.EndsWith(" or ") ? (emailAddressQuery.Remove(emailAddressQuery.LastIndexOf(" or ", StringComparison.Ordinal))) : emailAddressQuery;

                                    strProcessQuery.Append(tempStr);
                                    string sqlStmt = strProcessQuery.ToString();
                                    SqlConnection objSqlReportsCon = null;
                                    OleDbConnection objOleDbReportsCon = null;
                                    SQLiteConnection objSQLiteReportsCon = null;
                                    string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                    // The connection is opened in mode 1 against the tenant's
                                    // report database and closed right after the single query.
                                    if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 1, "", "") && objSqlReportsCon != null && objSqlReportsCon.State == ConnectionState.Open)
                                    {
                                        dt = GetRecordsfromSQL(objSqlReportsCon, sqlStmt, userName.EmailAddress);
                                        objSqlReportsCon.Close();
                                        objSqlReportsCon.Dispose();
                                    }
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (container == "Summary")
                                        {
                                            _summaryobservablecollection.Add(new SummaryProperties
                                            {
                                                MailboxName = userName.Username,
                                                MailboxAddress = userName.EmailAddress,
                                                MailCount = int.Parse(dt.Rows[0][0].ToString())
                                            });
                                        }
                                        else
                                        {
                                            foreach (System.Data.DataRow dr in dt.Rows)
                                            {
                                                _detailedobservablecollection.Add(new DetailedProperties
                                                {
                                                    MailboxName = userName.Username,
                                                    MailboxAddress = userName.EmailAddress,
                                                    FromIP = dr["FromIP"].ToString(),
                                                    ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                    RecipientAddress = dr["RecipientAddress"].ToString(),
                                                    SenderAddress = dr["SenderAddress"].ToString(),
                                                    Size = dr["Size"].ToString(),
                                                    Status = dr["Status"].ToString(),
                                                    Subject = dr["Subject"].ToString(),
                                                    ToIP = dr["ToIP"].ToString()
                                                });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    System.Data.DataTable dt = new System.Data.DataTable();

                                    Dictionary<string, string> typeCollection = new Dictionary<string, string>();
                                    // These fragments have no trailing " or " and are appended as
                                    // they are; trailing spaces in the second one make no
                                    // difference to the SQL.
                                    typeCollection.Add("Inbound", "[RecipientAddress] = @EmailAddress ");
                                    typeCollection.Add("Outbound", "[SenderAddress] = @EmailAddress  ");
                                    foreach (KeyValuePair<string, string> typeCollectionitem in typeCollection)
                                    {
                                        string emailAddressQuery = string.Empty;
                                        StringBuilder strProcessQuery = new StringBuilder();
                                        if (container == "Summary")
                                        {
                                            strProcessQuery.Append("select count(*) from TrafficData_1 where ");
                                        }
                                        else if (container == "Detail")
                                        {
                                            strProcessQuery.Append("select * from TrafficData_1 where ");
                                        }
                                        if (Valuestore.strAnalyticsDateRange.ToLower() == "on or before")
                                        {
                                            strProcessQuery.Append(string.Format("[Received Date] <= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else if (Valuestore.strAnalyticsDateRange.ToLower() == "on or after")
                                        {
                                            strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            strProcessQuery.Append(string.Format("[Received Date] >= '{0}' and [Received Date] <= '{1}' and ", currentDateValue.ToString("yyyy-MM-dd HH:mm:ss"), oldDateValue.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }

                                        strProcessQuery.Append(typeCollectionitem.Value.ToString());
                                        string sqlStmt = strProcessQuery.ToString();
                                        SqlConnection objSqlReportsCon = null;
                                        OleDbConnection objOleDbReportsCon = null;
                                        SQLiteConnection objSQLiteReportsCon = null;
                                        string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 1, "", "") && objSqlReportsCon != null && objSqlReportsCon.State == ConnectionState.Open)
                                        {
                                            dt = GetRecordsfromSQL(objSqlReportsCon, sqlStmt, userName.EmailAddress);
                                            objSqlReportsCon.Close();
                                            objSqlReportsCon.Dispose();
                                        }
                                        if (dt.Rows.Count > 0)
                                        {
                                            if (container == "Summary")
                                            {
                                                _summaryobservablecollection.Add(new SummaryProperties
                                                {
                                                    MailboxName = userName.Username,
                                                    MailboxAddress = userName.EmailAddress,
                                                    MailCount = int.Parse(dt.Rows[0][0].ToString()),
                                                    MailType = typeCollectionitem.Key
                                                });
                                            }
                                            else
                                            {
                                                foreach (System.Data.DataRow dr in dt.Rows)
                                                {
                                                    _detailedobservablecollection.Add(new DetailedProperties
                                                    {
                                                        MailboxName = userName.Username,
                                                        MailboxAddress = userName.EmailAddress,
                                                        FromIP = dr["FromIP"].ToString(),
                                                        ReceivedDate = Convert.ToDateTime(dr["Received Date"].ToString(), CultureInfo.CurrentCulture),
                                                        RecipientAddress = dr["RecipientAddress"].ToString(),
                                                        SenderAddress = dr["SenderAddress"].ToString(),
                                                        Size = dr["Size"].ToString(),
                                                        Status = dr["Status"].ToString(),
                                                        Subject = dr["Subject"].ToString(),
                                                        ToIP = dr["ToIP"].ToString(),
                                                        MailType = typeCollectionitem.Key
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "summarydetailviewclickoperation", ex.Message);
                            }
                        }
                    }


                    // The pivot input is loaded only when a summary is requested; BindtoGrid then
                    // picks plain or pivot display, also checking summarizeby for "None".
                    if (flag)
                    {
                        SummarizeLayerDataCollection();
                    }
                    // BindtoGrid runs even when every query failed, which gives grids with fresh
                    // columns and no rows.
                    BindtoGrid();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "SummaryViewClickOperation", ex.Message);
            }
        }
        /// <summary>
        /// Reports whether the traffic table exists in the current database: it returns false only
        /// when a connection opens and the table list lacks frequencyTableName. A failed connection
        /// or any exception leaves the result true. Access, SQL Server and, for every other type,
        /// SQLite are checked, each with the OpenSQLConnection mode that matches the connection it
        /// reads: 0 with OleDb, 1 with SQL, 2 with SQLite.
        /// </summary>
        private bool CheckCollectorConfigured()
        {
            bool blnReportCreated = true;
            try
            {
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    SqlConnection objSqlReportsCon = null;
                    OleDbConnection objOleDbReportsCon = null;
                    SQLiteConnection objSQLiteReportsCon = null;
                    try
                    {
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.mdb", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 0, "CreateTrafficReportTables", db_loc) && objOleDbReportsCon != null && objOleDbReportsCon.State == ConnectionState.Open)
                        {
                            // Contains is an exact, case-sensitive match on the table name.
                            List<string> tableNames = Common.GetAllTableNamesinDB(objSqlReportsCon, objOleDbReportsCon, objSQLiteReportsCon, 0);
                            if (!tableNames.Contains(frequencyTableName))
                            {
                                blnReportCreated = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "CheckCollectorConfigured", ex.Message);
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    SqlConnection objSqlReportsCon1 = null;
                    OleDbConnection objOleDbReportsCon1 = null;
                    SQLiteConnection objSQLiteReportsCon1 = null;
                    // For SQL Server the table is looked for in the tenant's report database, not
                    // in a per-tenant file.
                    string db_loc1 = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc1, out objSqlReportsCon1, out objOleDbReportsCon1, out objSQLiteReportsCon1, 1, "", "") && objSqlReportsCon1 != null && objSqlReportsCon1.State == ConnectionState.Open)
                        {
                            List<string> tableNames = new List<string>();
                            tableNames = Common.GetAllTableNamesinDB(objSqlReportsCon1, objOleDbReportsCon1, objSQLiteReportsCon1, 1);
                            try
                            {
                                if (!tableNames.Contains(frequencyTableName))
                                {
                                    blnReportCreated = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "CheckCollectorConfigured", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "CheckCollectorConfigured", ex.Message);
                    }
                }
                else
                {
                    SqlConnection objSqlReportsCon2 = null;
                    OleDbConnection objOleDbReportsCon2 = null;
                    SQLiteConnection objSQLiteReportsCon2 = null;
                    try
                    {
                        // Every type other than Access and SQL Server is checked against the
                        // SQLite file.
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon2, out objOleDbReportsCon2, out objSQLiteReportsCon2, 2, "CreateTrafficReportTables", db_loc) && objSQLiteReportsCon2 != null && objSQLiteReportsCon2.State == ConnectionState.Open)
                        {
                            List<string> tableNames = Common.GetAllTableNamesinDB(objSqlReportsCon2, objOleDbReportsCon2, objSQLiteReportsCon2, 2);
                            if (!tableNames.Contains(frequencyTableName))
                            {
                                blnReportCreated = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "CheckCollectorConfigured", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "CheckCollectorConfigured", ex.Message);
            }
            return blnReportCreated;
        }
        /// <summary>
        /// Turns a range name into start and end dates at midnight, written with the MM/dd/yyyy
        /// HH:mm:ss pattern and joined by " to " for multi-day ranges; GetRequiredDate splits on
        /// "to" and parses both parts with the invariant culture. The name is matched
        /// case-insensitively. An unknown name returns the current time in the current culture's
        /// default format.
        /// </summary>
        public static string GetDateRange(string dtrange)
        {
            string returnRange = string.Empty;
            // Lowered once, so "Last Week" and "last week" reach the same case.
            string processValue = dtrange.ToLower();
            switch (processValue)
            {
                case "yesterday":
                    DateTime oYesterday = DateTime.Now.AddDays(-1);
                    oYesterday = oYesterday.Date;
                    returnRange = oYesterday.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "on":
                    DateTime onValue = Convert.ToDateTime(Valuestore.strAnalyticsDateRange, CultureInfo.CurrentCulture);
                    onValue = onValue.Date;
                    returnRange = onValue.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "today":
                    DateTime oToday = DateTime.Now;
                    oToday = oToday.Date;
                    returnRange = oToday.ToString("MM/dd/yyyy HH:mm:ss");
                    break;
                case "last 7 days":
                    // Six days back plus today make seven days, e.g. run on a Friday, the range
                    // runs from the Saturday before to this Friday.
                    DateTime oSeven = DateTime.Now.AddDays(-6);
                    DateTime oTodayN = DateTime.Now;
                    oTodayN = oTodayN.Date;
                    returnRange = string.Format("{0} to {1}", oSeven.Date.ToString("MM/dd/yyyy HH:mm:ss"), oTodayN.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last week":
                    // Walks back from today to the latest Sunday, which is today itself on a
                    // Sunday; last week is the seven days from the Sunday before that to the
                    // Saturday before it. Example: on a Wednesday the range runs from the Sunday
                    // ten days back to the Saturday four days back.
                    DayOfWeek myLastDayOfWeek = DayOfWeek.Sunday;
                    DateTime lastDayOfLastWeek = DateTime.Today;
                    while (lastDayOfLastWeek.DayOfWeek != myLastDayOfWeek)
                    {
                        lastDayOfLastWeek = lastDayOfLastWeek.AddDays(-1);
                    }
                    DateTime firstDayOfLastWeek = lastDayOfLastWeek.AddDays(-7);
                    DateTime lastDayOfLastWeek1 = lastDayOfLastWeek.AddDays(-1);
                    returnRange = string.Format("{0} to {1}", firstDayOfLastWeek.Date.ToString("MM/dd/yyyy HH:mm:ss"), lastDayOfLastWeek1.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this week":
                    // This week runs from the latest Sunday, or today on a Sunday, up to today.
                    DayOfWeek myLastDayOfWeek1 = DayOfWeek.Sunday;
                    DateTime lastDayOfLastWeek2 = DateTime.Today;
                    while (lastDayOfLastWeek2.DayOfWeek != myLastDayOfWeek1)
                    {
                        lastDayOfLastWeek2 = lastDayOfLastWeek2.AddDays(-1);
                    }
                    DateTime firstDayOfLastWeek1 = DateTime.Today;

                    returnRange = string.Format("{0} to {1}", lastDayOfLastWeek2.Date.ToString("MM/dd/yyyy HH:mm:ss"), firstDayOfLastWeek1.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "last month":
                    // AddMonths(-1) followed by day 1 and DaysInMonth gives the whole previous
                    // month; in the first month of a year it moves to the last month of the year
                    // before.
                    DateTime now = DateTime.Now;
                    now = now.AddMonths(-1);
                    DateTime startDayOfMonth = new DateTime(now.Year, now.Month, 1);
                    DateTime endDayOfMonth = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month));
                    CultureInfo cultureData = CultureInfo.InvariantCulture;

                    returnRange = string.Format("{0} to {1}", startDayOfMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"), endDayOfMonth.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                case "this month":
                    // Resource mailbox reports, recognised by Valuestore.ReportCategory, get the
                    // whole current month; every other category gets the first of the month up to
                    // today.
                    if (Valuestore.ReportCategory != "lstResourceMailbox")
                    {
                        DateTime tpStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime dtYesterday = DateTime.Today;
                        returnRange = string.Format("{0} to {1}", tpStartDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), dtYesterday.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    else
                    {
                        DateTime tpEndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        DateTime tpStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        returnRange = string.Format("{0} to {1}", tpStartDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), tpEndDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));

                    }
                    break;
                // The three whole months before the current one: in month 5, from the first of
                // month 2 to the last day of month 4, taken as the day before the first of month
                // 5.
                case "last 3 months":
                    DateTime nowDate2 = DateTime.Now;
                    DateTime endDate3 = new DateTime(nowDate2.Year, nowDate2.Month, 1);
                    DateTime tpstartDate3 = endDate3.AddMonths(-3);
                    DateTime tpndDate3 = endDate3.AddDays(-1);

                    returnRange = string.Format("{0} to {1}", tpstartDate3.Date.ToString("MM/dd/yyyy HH:mm:ss"), tpndDate3.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                // The six whole months before the current one: in month 5, from the first of month
                // 11 of the year before to the last day of month 4.
                case "last 6 months":
                    DateTime nowDate66 = DateTime.Now;
                    DateTime _currentdate66 = new DateTime(nowDate66.Year, nowDate66.Month, 1);
                    DateTime _pastStartDate = _currentdate66.AddMonths(-6);
                    DateTime _pastEndDate = _currentdate66.AddDays(-1);

                    returnRange = string.Format("{0} to {1}", _pastStartDate.Date.ToString("MM/dd/yyyy HH:mm:ss"), _pastEndDate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    break;
                default:
                    returnRange = DateTime.Now.ToString();
                    break;
            }
            return returnRange;
        }
        /// <summary>
        /// Sets currentDateValue and oldDateValue from a range name. Named ranges take their dates
        /// from GetDateRange, while "on", "on or after", "on or before" and "between" read the
        /// user's date text from Valuestore.strAnalyticsDateValue; the end of each range is moved
        /// to 23:59:59 so its last day is included. An unknown name leaves both fields unchanged,
        /// and a parse failure is logged with the remaining assignments skipped.
        /// </summary>
        private void GetRequiredDate(string strSelectedDataRange)
        {
            try
            {
                string tempReportdetailRange = string.Empty;
                if (strSelectedDataRange.ToLower() == "today")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    this.currentDateValue = DateTime.Parse(tempReportdetailRange, CultureInfo.InvariantCulture);
                    // Example: for "today" the window runs from today 00:00:00 to today 23:59:59.
                    this.oldDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "yesterday")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    this.currentDateValue = DateTime.Parse(tempReportdetailRange, CultureInfo.InvariantCulture);
                    this.oldDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "last 7 days")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    // Splitting on "to" with RemoveEmptyEntries leaves two parts with spaces
                    // around them, which DateTime.Parse accepts.
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "this week")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "last week")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "this month")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "last month")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "last 3 months")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "last 6 months")
                {
                    tempReportdetailRange = GetDateRange(strSelectedDataRange);
                    string[] dates = tempReportdetailRange.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    this.currentDateValue = DateTime.Parse(dates[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(dates[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "on or before")
                {
                    // For "on or before", currentDateValue becomes the chosen day at 23:59:59 and
                    // is the single upper bound of the queries; oldDateValue is filled too, but
                    // neither the queries nor the label read it for this choice.
                    this.currentDateValue = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
                    this.currentDateValue = currentDateValue.Date;
                    this.currentDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                    this.oldDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "on or after")
                {
                    // For "on or after", the chosen day at 00:00:00 is the only bound the queries
                    // read; the end set next is shown nowhere for this choice.
                    this.currentDateValue = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
                    this.currentDateValue = currentDateValue.Date;
                    this.oldDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "on")
                {
                    // For "on", the window is the chosen day from 00:00:00 to 23:59:59, and the
                    // queries use both bounds.
                    this.currentDateValue = Convert.ToDateTime(Valuestore.strAnalyticsDateValue, System.Globalization.CultureInfo.InvariantCulture);
                    this.currentDateValue = currentDateValue.Date;
                    this.oldDateValue = currentDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "between")
                {
                    // For "between", both ends come from the stored "a to b" text, and the end is
                    // moved forward by 23:59:59, so an end date given at midnight covers its whole
                    // day.
                    string[] between = Valuestore.strAnalyticsDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    currentDateValue = DateTime.Parse(between[0], CultureInfo.InvariantCulture);
                    oldDateValue = DateTime.Parse(between[1], CultureInfo.InvariantCulture);
                    this.oldDateValue = oldDateValue.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                else if (strSelectedDataRange.ToLower() == "anytime")
                {
                    // For "anytime", the window runs from the date of the earliest stored message
                    // to the end of the day of the latest; if either lookup returns null, both
                    // fields keep their earlier values.
                    DateTime? minDate = GetMinimumdate(Valuestore.DBType);
                    DateTime? maxDate = GetMaximumdate(Valuestore.DBType);
                    if (minDate.HasValue && maxDate.HasValue)
                    {
                        this.currentDateValue = minDate.Value.Date;
                        this.oldDateValue = maxDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetRequiredDate()", ex.Message);
            }
        }

        /// <summary>
        /// Switches to the detail view: container becomes "Detail" before the progress process
        /// queues the load, so the queries fetch whole rows and BindtoGrid fills
        /// DataGridDetailBinding, which is shown here while ReportResult is collapsed.
        /// </summary>
        private void btnExitDetail_Click(object sender, RoutedEventArgs e)
        {
            container = "Detail";
            Detailview();
            ReportResult.Visibility = Visibility.Collapsed;
            DataGridDetailBinding.Visibility = Visibility.Visible;
            processStatus = new ProcessStatusUpdater(false);
            this.processStatus.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
            this.processStatus.StartProcess(null, "SummaryDetailView", null);
        }
        /// <summary>
        /// Records the combo's text as the summary choice and turns flag on; nothing reloads until
        /// the summarize button or a view change runs a load.
        /// </summary>
        private void cmbsummarizefield_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbsummarizefield != null && this.cmbsummarizefield.Text != string.Empty)
            {
                this.summarizeby = this.cmbsummarizefield.Text;
                this.flag = true;
            }
        }
        /// <summary>
        /// Applies the combo choice the same way as the selection handler, then reloads directly on
        /// the UI thread without the progress dialog.
        /// </summary>
        private void btnSummarizebyTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.cmbsummarizefield != null && this.cmbsummarizefield.Text != string.Empty)
                {
                    this.summarizeby = this.cmbsummarizefield.Text;
                    this.flag = true;
                }

                this.ProcessDatabaseLayerDataCollection();

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "btnSummarizebyTime_Click", ex.Message);
            }
        }
        /// <summary>
        /// Fills the summarize combo with the options allowed for the date range: "today",
        /// "yesterday" and "on" offer None and Hour of day; the week ranges and the open-ended
        /// ranges add Day of week and Day; "last month", "this month" and "between" also get Week
        /// and Month. "anytime" hides the summarize panel, and other names, such as "last 3
        /// months", leave the combo empty. The stored summarizeby text is then put back into the
        /// combo.
        /// </summary>
        private void LoadSummarizebyTimeValue()
        {
            try
            {
                this.cmbsummarizefield.Items.Clear();
                switch (Valuestore.strAnalyticsDateRange.ToLower())
                {
                    case "anytime":
                        // Hiding the panel is not undone by the other cases, so it stays hidden if
                        // the range later changes.
                        this.spsummarizeby.Visibility = Visibility.Collapsed;
                        break;
                    case "today":
                    case "yesterday":
                    case "on":
                        LoadDropdownvalues(1);
                        break;
                    case "last 7 days":
                    case "last week":
                    case "this week":
                    case "on or after":
                    case "on or before":
                        LoadDropdownvalues(2);
                        break;
                    case "last month":
                    case "this month":
                    case "between":
                        LoadDropdownvalues(3);
                        break;
                    default:
                        break;
                }

                // Restores the previous choice by its text after the list has been rebuilt.
                if (this.summarizeby != string.Empty)
                {
                    this.cmbsummarizefield.Text = this.summarizeby;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "LoadSummarizebyTimeValue", ex.Message);
            }
        }
        /// <summary>
        /// count 1, 2 or 3 loads two, four or six options, each list extending the one before; any
        /// other count leaves the combo empty. When the list is not empty, its first item, "None",
        /// is selected, which raises the combo's SelectionChanged.
        /// </summary>
        private void LoadDropdownvalues(int count)
        {
            try
            {
                if (this.cmbsummarizefield != null)
                {
                    cmbsummarizefield.Items.Clear();
                    if (count == 1)
                    {
                        this.cmbsummarizefield.Items.Add("None");
                        this.cmbsummarizefield.Items.Add("Hour of day");
                    }
                    else if (count == 2)
                    {
                        this.cmbsummarizefield.Items.Add("None");
                        this.cmbsummarizefield.Items.Add("Hour of day");
                        this.cmbsummarizefield.Items.Add("Day of week");
                        this.cmbsummarizefield.Items.Add("Day");
                    }
                    else if (count == 3)
                    {
                        this.cmbsummarizefield.Items.Add("None");
                        this.cmbsummarizefield.Items.Add("Hour of day");
                        this.cmbsummarizefield.Items.Add("Day of week");
                        this.cmbsummarizefield.Items.Add("Day");
                        this.cmbsummarizefield.Items.Add("Week");
                        this.cmbsummarizefield.Items.Add("Month");
                    }
                    if (this.cmbsummarizefield.Items.Count > 0)
                    {
                        this.cmbsummarizefield.SelectedIndex = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "LoadDropdownvalues", ex.Message);
            }
        }
        /// <summary>
        /// Sets the header for the summary view: the category label is shown, the category panel
        /// hidden and the detail button bold. Detailview below does the opposite, and each must be
        /// called in step with container.
        /// </summary>
        private void Showtime()
        {
            lblreportcategory.Visibility = Visibility.Visible;
            btnshowsummarycategory.FontWeight = FontWeights.Normal;
            btnshowdetailcategory.FontWeight = FontWeights.Bold;
            dpreportcategory.Visibility = Visibility.Hidden;
        }
        private void Detailview()
        {
            lblreportcategory.Visibility = Visibility.Hidden;
            btnshowsummarycategory.FontWeight = FontWeights.Bold;
            btnshowdetailcategory.FontWeight = FontWeights.Normal;
            dpreportcategory.Visibility = Visibility.Visible;
        }

        private System.Data.DataTable GetRecordsFromSqlite(SQLiteConnection objSqliteConnection, string sqlQuery, string emailAddress)
        {
            System.Data.DataTable returnDT = new System.Data.DataTable();
            try
            {
                SQLiteCommand objSqliteCommand = new SQLiteCommand(sqlQuery, objSqliteConnection) { CommandTimeout = 0 };
                // AddWithValue sends the address as a parameter value, so the address text itself
                // is not written into the SQL.
                objSqliteCommand.Parameters.AddWithValue("@EmailAddress", emailAddress ?? string.Empty);
                using (SQLiteDataAdapter objSqlDataAdapter = new SQLiteDataAdapter(objSqliteCommand))
                {
                    // Fill leaves an already open connection open, so closing it stays with the
                    // caller.
                    objSqlDataAdapter.Fill(returnDT);
                    objSqlDataAdapter.Dispose();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetRecordsFromSqlite", ex.Message);
            }
            return returnDT;
        }
        private System.Data.DataTable GetRecordsfromSQL(SqlConnection objSqlConnection, string sqlQuery, string emailAddress)
        {
            System.Data.DataTable returnDT = new System.Data.DataTable();
            try
            {
                // A CommandTimeout of 0 lets SqlCommand wait without a time limit.
                SqlCommand objSqlCommand = new SqlCommand(sqlQuery, objSqlConnection) { CommandTimeout = 0 };
                objSqlCommand.Parameters.AddWithValue("@EmailAddress", emailAddress ?? string.Empty);
                using (SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter(objSqlCommand))
                {
                    objSqlDataAdapter.Fill(returnDT);
                    objSqlDataAdapter.Dispose();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetRecordsfromSQL", ex.Message);
            }
            return returnDT;
        }
        /// <summary>
        /// Progress dialog callback: it sets a cancellable marquee bar for every process name, and
        /// for "SummaryDetailView" it queues the load on the control's dispatcher with BeginInvoke.
        /// The load then runs on the UI thread, where it can touch the grids, after this handler
        /// has returned.
        /// </summary>
        private void ProcessStatus_ProcessStart(object source, ProcessStartEventArgs args)
        {
            try
            {
                processStatus.ShowProgressBar = true;
                processStatus.CanCancel = true;
                processStatus.MarqueeStyle = true;
                string processName = args.ProcessName;
                if (processName == "SummaryDetailView")
                {
                    try
                    {
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            this.ProcessDatabaseLayerDataCollection();
                        }));
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Conversationreportdisplay", "ProcessStatus_ProcessStart", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Conversationreportdisplay", "ProcessStatus_ProcessStart", ex.Message);
            }
        }
        /// <summary>
        /// Returns the latest Received Date in the traffic table, or null when the table is empty,
        /// cannot be read or the connection fails. dbType 0 reads the Access file through OleDb, 1
        /// SQL Server and 2 the SQLite file, and any other value returns null. On Access and SQL
        /// Server the scalar is cast to DateTime, so an empty table's DBNull fails the cast and the
        /// empty catch leaves null; SQLite returns text that is parsed with the current culture.
        /// </summary>
        private Nullable<DateTime> GetMaximumdate(int dbType)
        {
            Nullable<DateTime> returnResultSet = null;
            try
            {
                if (dbType == 0)
                {
                    string sqlQuery = @"SELECT Max([Received Date]) FROM [TrafficData_1]";

                    SqlConnection objSqlReportsCon = null;
                    OleDbConnection objOleDbReportsCon = null;
                    SQLiteConnection objSQLiteReportsCon = null;

                    try
                    {
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.mdb", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 0, "CreateTrafficReportTables", db_loc) && objOleDbReportsCon != null && objOleDbReportsCon.State == ConnectionState.Open)
                        {
                            using (OleDbCommand objSqlCmd = new OleDbCommand(sqlQuery, objOleDbReportsCon))
                            {

                                try
                                {
                                    // An empty catch turns a failed cast or query into a null
                                    // result; the connection is still closed below.
                                    returnResultSet = (DateTime)objSqlCmd.ExecuteScalar();
                                }
                                catch
                                {
                                }
                            }

                            objOleDbReportsCon.Close();
                            objOleDbReportsCon.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection objSqlMasterCon = null;
                    OleDbConnection objOleDbReportsCon1 = null;
                    SQLiteConnection objSQLiteReportsCon = null;

                    string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlMasterCon, out objOleDbReportsCon1, out objSQLiteReportsCon, 1, "", "") && objSqlMasterCon != null && objSqlMasterCon.State == ConnectionState.Open)
                        {
                            using (var comm = new SqlCommand(@"SELECT Max([Received Date]) FROM [dbo].[TrafficData_1]", objSqlMasterCon))
                            {
                                try
                                {
                                    returnResultSet = (DateTime)comm.ExecuteScalar();
                                }
                                catch
                                {
                                }
                            }
                            objSqlMasterCon.Close();
                            objSqlMasterCon.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection objSqlReportsCon2 = null;
                    OleDbConnection objOleDbReportsCon2 = null;
                    SQLiteConnection objSQLiteReportsCon2 = null;
                    try
                    {
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon2, out objOleDbReportsCon2, out objSQLiteReportsCon2, 2, "CreateTrafficReportTables", db_loc) && objSQLiteReportsCon2 != null && objSQLiteReportsCon2.State == ConnectionState.Open)
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT Max([Received Date]) FROM [TrafficData_1]", objSQLiteReportsCon2))
                            {
                                try
                                {
                                    // MAX over an empty table gives DBNull, whose text is empty,
                                    // so Parse throws and the result stays null.
                                    returnResultSet = DateTime.Parse(cmd.ExecuteScalar().ToString());
                                }
                                catch
                                {
                                }
                            }

                            objSQLiteReportsCon2.Close();
                            objSQLiteReportsCon2.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
            }
            return returnResultSet;
        }
        /// <summary>
        /// Same lookup as GetMaximumdate with Min, using the same dbType codes, null results and
        /// error handling; its errors are logged under the "GetMaxDate" label as well.
        /// </summary>
        private Nullable<DateTime> GetMinimumdate(int dbType)
        {
            DateTime? returnResultSet = null;
            try
            {
                if (dbType == 0)
                {
                    string sqlQuery = @"SELECT Min([Received Date]) FROM [TrafficData_1]";

                    SqlConnection objSqlReportsCon = null;
                    OleDbConnection objOleDbReportsCon = null;
                    SQLiteConnection objSQLiteReportsCon = null;

                    try
                    {
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.mdb", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon, out objOleDbReportsCon, out objSQLiteReportsCon, 0, "CreateTrafficReportTables", db_loc) && objOleDbReportsCon != null && objOleDbReportsCon.State == ConnectionState.Open)
                        {
                            using (OleDbCommand objSqlCmd = new OleDbCommand(sqlQuery, objOleDbReportsCon))
                            {

                                try
                                {
                                    returnResultSet = (DateTime)objSqlCmd.ExecuteScalar();
                                }
                                catch
                                {
                                }
                            }

                            objOleDbReportsCon.Close();
                            objOleDbReportsCon.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection objSqlMasterCon = null;
                    OleDbConnection objOleDbReportsCon1 = null;
                    SQLiteConnection objSQLiteReportsCon = null;

                    string db_loc = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                    try
                    {
                        if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, db_loc, out objSqlMasterCon, out objOleDbReportsCon1, out objSQLiteReportsCon, 1, "", "") && objSqlMasterCon != null && objSqlMasterCon.State == ConnectionState.Open)
                        {
                            using (var comm = new SqlCommand(@"SELECT Min([Received Date]) FROM [dbo].[TrafficData_1]", objSqlMasterCon))
                            {
                                try
                                {
                                    returnResultSet = (DateTime)comm.ExecuteScalar();
                                }
                                catch
                                {
                                }
                            }
                            objSqlMasterCon.Close();
                            objSqlMasterCon.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection objSqlReportsCon2 = null;
                    OleDbConnection objOleDbReportsCon2 = null;
                    SQLiteConnection objSQLiteReportsCon2 = null;
                    try
                    {
                        string db_loc = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", Common.getLogFOlder(), "DB", frequencyTable, TrafficlogReportDisplay.frequencyTableName, Valuestore.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlReportsCon2, out objOleDbReportsCon2, out objSQLiteReportsCon2, 2, "CreateTrafficReportTables", db_loc) && objSQLiteReportsCon2 != null && objSQLiteReportsCon2.State == ConnectionState.Open)
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT Min([Received Date]) FROM [TrafficData_1]", objSQLiteReportsCon2))
                            {
                                try
                                {
                                    // As for the maximum, an empty table makes Parse throw and the
                                    // result stays null.
                                    returnResultSet = DateTime.Parse(cmd.ExecuteScalar().ToString());
                                }
                                catch
                                {
                                }
                            }

                            objSQLiteReportsCon2.Close();
                            objSQLiteReportsCon2.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(errorLogSource, "GetMaxDate", ex.Message);
            }
            return returnResultSet;
        }
    }
}
