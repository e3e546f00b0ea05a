/*
 * Runs a mail export task in a progress window and records how it went once it ends. The
 * constructor builds the controls and starts the export at once. A WinForms timer refreshes the
 * elapsed time from the stopwatch, and the details button grows or shrinks the window. When the
 * export finishes, OnExportCompleted picks a result from the static cancel flag and stamps the end
 * time. It then writes a task history XML and two statistics XML files under the task's history
 * folder and closes the form. Output roots come from the AppdataFolder entries of the suite's
 * settings.xml, or from the common documents folder when that file is absent; failures in the
 * file, proxy and timer code are logged rather than thrown.
 */
namespace PSTTaskRunner
{
    using MailArchiver;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks.Dataflow;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using MailExport;
    using static Pelvera.Office.Application.Logging.ErrorLog;

    public partial class PSTRunner : Form
    {
        public int calEventType;

        /// <summary>
        /// Dataflow queue for RequiredProperties requests; a BufferBlock holds posted items until a
        /// linked block or a receiver takes them.
        /// </summary>
        private BufferBlock<RequiredProperties> requestBuffer;

        /// <summary>
        /// Dataflow block that runs its delegate once for each RequiredProperties item it receives.
        /// </summary>
        private ActionBlock<RequiredProperties> itemProcessor;

        private int pendingItems = 0;

        public string RecurrData = string.Empty;

        private List<ExchangeFolderMapping> folderMappings = new List<ExchangeFolderMapping>();

        private List<ExchangeItemMapping> itemMappings = new List<ExchangeItemMapping>();

        private List<RecipientDetails> recipientDetails = new List<RecipientDetails>();

        private List<string> pathList = new List<string>();

        private XmlDetails exportSettings = new XmlDetails();

        /// <summary>
        /// Measures the run; the timer tick reads it and leaves the label alone unless it is
        /// running.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        private DateTime lastRunTime = DateTime.MinValue;

        private TimeSpan elapsedTime = TimeSpan.Zero;

        private string statusMessage = string.Empty;

        private TimeSpan totalDuration = TimeSpan.Zero;

        /// <summary>
        /// Captured once when the form is created, since field initializers run before the
        /// constructor body; it names this run's folder under Task History for the history and
        /// statistics files, and its 24-hour, largest-unit-first format keeps those folder names in
        /// time order.
        /// </summary>
        private string historyTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Same invariant format as endTimeText, so the start and end values written to history and
        /// statistics read alike whatever the machine's culture.
        /// </summary>
        private string startTimeText = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        private string runStamp = DateTime.Now.ToString("yyyyMMdd-hhmmss", CultureInfo.InvariantCulture);

        private string currentTaskStatus = string.Empty;

        /// <summary>
        /// Used as a folder segment in every history and statistics path and as the TaskName column
        /// of the history row.
        /// </summary>
        public string _TaskName = string.Empty;

        private string queryTimeFolder = string.Empty;

        private string endTimeText = string.Empty;

        public string ModuleName = "PSTRunner";

        private IContainer components;

        private Button detailsButton;

        private Panel detailsPanel;

        private Panel dividerPanel;

        private Label currentFolderLabel;

        private Label infoLabel;

        private Label detailLabel;

        private Label currentFolderCaptionLabel;

        private Label itemCountLabel;

        private Label folderCountLabel;

        private Label detailsLabel;

        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so OnElapsedTimerTick sets label text
        /// directly without Invoke.
        /// </summary>
        private System.Windows.Forms.Timer elapsedTimer;

        internal Label elapsedTimeLabel;

        private TextBox pathTextBox;

        private Panel bottomPanel;

        internal Label elapsedTimeLabel2;

        private Button cancelButton;

        private ProgressBar overallProgressBar;

        private Label overallProgressLabel;

        private Panel exportStatusPanel;

        private Label exportStatusLabel;

        private Label actionLabel;

        private Label addedLabel;

        private Label skippedLabel;

        private Label modifiedLabel;

        private Label deletedLabel;

        private Panel summaryPanel;

        private Label overwrittenLabel;

        private Label dateTimeLabel;

        private BackgroundWorker exportWorker;

        private WriteQueryTimeList queryTimeList = new WriteQueryTimeList();

        public string historyCollectionPath { get; set; }

        /// <summary>
        /// Root for error logs; every catch in this class points ErrorLogPath at its Log subfolder
        /// before writing.
        /// </summary>
        public string logFolder { get; set; }

        public List<string> queries { get; set; }

        /// <summary>
        /// Static, so one cancel flag is shared by every PSTRunner in the process;
        /// OnExportCompleted reads it to choose the result and then resets it to false.
        /// </summary>
        public static bool taskCancelled { get; set; }

        public PSTRunner()
        {
            // Runs first so the controls exist before the export is started; the export therefore
            // begins as soon as the form is constructed, before it is shown.
            this.InitializeComponent();
            this.StartExport();
        }

        /// <summary>
        /// Gets the log folder.
        /// </summary>
        /// <returns>Returns log folder</returns>
        public static string getLogFOlder()
        {
            // Stays empty if settings.xml exists but gives no usable location; the create call
            // below then throws on the empty path, the outer catch logs it, and callers get an
            // empty string back.
            string log = string.Empty;
            try
            {
                string settingspath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(settingspath))
                {
                    Directory.CreateDirectory(settingspath);
                }

                string settingsPath = string.Format(@"{0}\settings.xml", settingspath);
                if (!File.Exists(settingsPath))
                {
                    // Without settings.xml the logs go to the suite's folder under the common
                    // documents folder.
                    log = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Each AppdataFolder element overwrites log, so with several the last one
                    // wins; one lacking a Location child throws a null reference that the inner
                    // catch logs, leaving the earlier value in place.
                    foreach (XElement element in XDocument.Load(settingsPath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            log = element.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("pstrunner", "getLogFOlder", ex.Message);
                        }
                    }
                }

                // Creates the chosen folder so callers can write into it straight away.
                if (!Directory.Exists(log))
                {
                    Directory.CreateDirectory(log);
                }
            }
            catch (Exception ex2)
            {
                ActiveErrorLogWriter.WriteToLog("pstrunner", "getlogfolder()", ex2.Message);
            }

            return log;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        /// <param name="cert">The value to check.</param>
        /// <returns>True</returns>
        private static bool AlwaysTrue(string cert)
        {
            return true;
        }

        /// <summary>
        /// Sets Proxy
        /// </summary>
        /// <returns>Web Proxy</returns>
        private static WebProxy ConfigureProxy()
        {
            // Reads the system's default proxy settings; this object is returned whether or not an
            // address was found.
            WebProxy ProxyInfo = WebProxy.GetDefaultProxy();
            try
            {
                // With no proxy address there is nothing to configure, so the process-wide default
                // proxy is left as it was.
                if (ProxyInfo.Address != null)
                {
                    ProxyInfo.Credentials = CredentialCache.DefaultNetworkCredentials;
                    // Replaces the process-wide default used by later WebRequest calls with a
                    // proxy carrying the same address, bypass rules and the logged-on user's
                    // network credentials.
                    WebRequest.DefaultWebProxy = new WebProxy(ProxyInfo.Address, ProxyInfo.BypassProxyOnLocal, ProxyInfo.BypassList, ProxyInfo.Credentials);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("pstrunner", "setProxy()", ex.Message);
            }

            return ProxyInfo;
        }

        /// <summary>
        /// Validates the remote certificate
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="policyErrors">The policy errors.</param>
        /// <returns>Returns true when the certificate has no policy errors</returns>
        private bool AcceptAnyCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors policyErrors)
        {
            // Any chain, name or missing-certificate error makes this return false, so when it is
            // used as the validation callback the connection is refused.
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Details the button click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ToggleDetails(object sender, EventArgs e)
        {
            // Window and bottom panel heights are changed in step: 96 with 255 when collapsed, 203
            // with 359 when expanded.
            if (detailsPanel.Visible)
            {
                detailsPanel.Visible = false;
                bottomPanel.Height = 96;
                Height = 255;
                // The ampersand makes Alt+D the keyboard shortcut; the arrows point the way the
                // next click will move the panel.
                detailsButton.Text = "&Details >>";
            }
            else
            {
                detailsPanel.Visible = true;
                bottomPanel.Height = 203;
                Height = 359;
                detailsButton.Text = "<< &Details";
            }
        }

        /// <summary>
        /// Runs the timer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnElapsedTimerTick(object sender, EventArgs e)
        {
            try
            {
                if (stopwatch.IsRunning)
                {
                    // Example: 1 day, 2 hours, 3 minutes and 4.7 seconds shows as 01.02:03:04,
                    // because the Seconds property drops the fraction.
                    var ts = stopwatch.Elapsed;
                    elapsedTimeLabel2.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours,
                                                         ts.Minutes, ts.Seconds);
                }
            }
            catch (Exception ex)
            {
                // Clears the label so a stale time is not left showing, then logs under the Log
                // subfolder of logFolder.
                elapsedTimeLabel2.Text = string.Empty;
                ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }

        /// <summary>
        /// Handles the completion of the export.
        /// </summary>
        private void OnExportCompleted()
        {
            string result = string.Empty;
            try
            {
                // The static flag decides the result text used for the status label, the error log
                // and the history row.
                if (taskCancelled)
                {
                    // Completion may be reported from a worker thread, so the label is updated
                    // through Invoke when the caller is not on the UI thread.
                    if (this.exportStatusLabel.InvokeRequired)
                    {
                        this.exportStatusLabel.Invoke(new MethodInvoker(
                                                   () =>
                                                   {
                                                       this.exportStatusLabel.Text = "Export terminated.";
                                                   }));
                    }
                    else
                    {
                        this.exportStatusLabel.Text = "Export terminated.";
                    }

                    result = "Export terminated";
                    // ErrorLogPath is reassigned before each log write throughout this class,
                    // always to the Log subfolder of logFolder.
                    ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Canceled");
                }
                else
                {
                    if (this.exportStatusLabel.InvokeRequired)
                    {
                        this.exportStatusLabel.Invoke(new MethodInvoker(
                                                   () =>
                                                   {
                                                       this.exportStatusLabel.Text = "Export Complete...";
                                                   }));
                    }
                    else
                    {
                        this.exportStatusLabel.Text = "Export Complete...";
                    }

                    result = "Export Complete";
                    ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Completed");
                }

                // Stamped before both writers run, because the history row and the statistics
                // table both read endTimeText.
                endTimeText = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                WriteTaskHistory(result);
                WriteTaskStatistics();
                // Close must run on the UI thread, hence the same Invoke check as for the label.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(
                                    () =>
                                    {
                                        this.Close();
                                    }));
                }
                else
                {
                    this.Close();
                }

                // Reset after closing so a later run in the same process does not start out
                // cancelled; if anything above throws, this line is skipped and the flag stays
                // set.
                taskCancelled = false;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "bgWork_RunWorkerCompleted", ex.Message);
            }
        }

        /// <summary>
        /// Writes two XML files into this run's Task History folder: one serializes
        /// folderDetailsList as TaskStatistics, the other serializes per-mailbox totals built from
        /// itemRecords as TaskStatisticsDetails.
        /// </summary>
        private void WriteTaskStatistics()
        {
            try
            {
                // Value collected to write details about Folders and Mail Count
                DataTable DT_Stats = new DataTable("Statistics")
                {
                    Columns = { "StartTime", "EndTime", "TotalFolders", "TotalItems", "ItemsWithAattachments" }
                };
                DataRow drStats = DT_Stats.NewRow();
                drStats["StartTime"] = this.startTimeText;
                drStats["EndTime"] = this.endTimeText;
                drStats["TotalFolders"] = failedRecords;
                drStats["TotalItems"] = exportedRecords;
                drStats["ItemsWithAattachments"] = attachmentSaveCount;
                DT_Stats.Rows.Add(drStats);
                DT_Stats.AcceptChanges();

                string settingsFilePath = string.Empty;
                string statsfilepath = string.Empty;
                // Same settings lookup as getLogFOlder: whether settings.xml exists decides if the
                // output root comes from AppdataFolder or from the common documents folder.
                string settingspath = string.Format(
                    @"{0}\{1}\{2}\{3}\{4}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera",
                    "Pelvera Office 365 Management Suite",
                    "6x",
                    "Config");
                if (!Directory.Exists(settingspath))
                {
                    Directory.CreateDirectory(settingspath);
                }

                string settingsPath = string.Format(@"{0}\\settings.xml", settingspath);

                if (!File.Exists(settingsPath))
                {
                    // Without settings.xml both files go under the common documents folder, in
                    // Task Settings\Mail Export\<task name>\Task History\<historyTimestamp>.
                    settingsFilePath = string.Format(
                        @"{0}\{1}\{2}\{3}\{4}\{5}\{6}\{7}",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite",
                        "Task Settings",
                        "Mail Export",
                        _TaskName,
                        "Task History",
                        historyTimestamp,
                        "StatsFolderDetails.xml");
                    statsfilepath = string.Format(
                        @"{0}\{1}\{2}\{3}\{4}\{5}\{6}\{7}",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite",
                        "Task Settings",
                        "Mail Export",
                        _TaskName,
                        "Task History",
                        historyTimestamp,
                        "TaskStatistics.xml");
                }
                else
                {
                    // With several AppdataFolder elements each overwrites both paths, so the last
                    // one is used; a missing Location child is logged and leaves the earlier paths
                    // unchanged.
                    foreach (XElement element in XDocument.Load(settingsPath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            settingsFilePath = string.Format(
                                @"{0}\{1}\{2}\{3}\{4}\{5}\{6}",
                                element.Element("Location").Value,
                                "Task Settings",
                                "Mail Export",
                                _TaskName,
                                "Task History",
                                historyTimestamp,
                                "StatsFolderDetails.xml");
                            statsfilepath = string.Format(
                                @"{0}\{1}\{2}\{3}\{4}\{5}\{6}",
                                element.Element("Location").Value,
                                "Task Settings",
                                "Mail Export",
                                _TaskName,
                                "Task History",
                                historyTimestamp,
                                "TaskStatistics.xml");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.ErrorLogPath =  logFolder + "\\Log";
                            ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                List<PSTProperties> listTaskstats = new List<PSTProperties>();
                try
                {
                    // Totals are summed per SmtpAddress. Example: two records for one address with
                    // 10 and 5 items and 2 and 1 folders become a single entry with 15 items and 3
                    // folders.
                    foreach (var item in itemRecords.GroupBy(c => c.SmtpAddress).Select(d => new
                    {
                        Key = d.Key,
                        Attachments = d.Sum(a => a.TotalItemsWithAttachments),
                        Items = d.Sum(a => a.TotalItems),
                        Folders = d.Sum(a => a.TotalFolders)
                    }))
                    {
                        listTaskstats.Add(
                            new PSTProperties
                            {
                                SmtpAddress = item.Key,
                                TotalItemsWithAttachments = item.Attachments,
                                TotalItems = item.Items,
                                TotalFolders = item.Folders
                            });
                    }
                }
                catch (Exception ex)
                {
                    // A grouping failure is logged here on its own, so both files are still
                    // written, with whatever entries were added before the failure.
                    ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "WriteTaskStats_Grouping", ex.Message);
                }

                TaskStatistics TaskStats = new TaskStatistics();
                TaskStats.mappingDetailsStats = folderDetailsList;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TaskStatistics));
                // If neither branch set a path (settings.xml present but no AppdataFolder entry),
                // the StreamWriter constructor throws on the empty path and the outer catch logs
                // it, so neither file is written.
                StreamWriter writer = new StreamWriter(settingsFilePath);
                xmlSerializer.Serialize(writer, TaskStats);
                writer.Close();

                TaskStatisticsDetails StatstaskStatistics = new TaskStatisticsDetails();
                StatstaskStatistics.mappingDetailsStatsFolders = listTaskstats;
                xmlSerializer = new XmlSerializer(typeof(TaskStatisticsDetails));
                // Reached only after the first file is written, since any exception in the first
                // write jumps straight to the outer catch.
                writer = new StreamWriter(statsfilepath);
                xmlSerializer.Serialize(writer, StatstaskStatistics);
                writer.Close();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "WriteTaskStats", ex.Message);
            }
        }

        /// <summary>
        /// Builds a one-row TaskHistory table holding the task name, start and end times, result
        /// text and the run's record counters, and writes it as XML named TaskHistory.xml under the
        /// run's Task History folder.
        /// </summary>
        private void WriteTaskHistory(string result)
        {
            try
            {
                DataTable dTable = new DataTable("TaskHistory");
                DataRow dr = dTable.NewRow();

                dTable.Columns.Add("TaskName");
                dTable.Columns.Add("StartTime");
                dTable.Columns.Add("EndTime");
                dTable.Columns.Add("TaskResult");
                dTable.Columns.Add("totalRecords");
                dTable.Columns.Add("RecordsTobeAdded");
                dTable.Columns.Add("AddedRecords");
                dTable.Columns.Add("SkippedRecords");
                dTable.Columns.Add("RecordstobeModified");
                dTable.Columns.Add("ModifiedRecords");
                dTable.Columns.Add("RecordstobeDeleted");
                dTable.Columns.Add("DeletedRecords");
                dTable.Columns.Add("RecordstobeOverwritten");
                dTable.Columns.Add("OverWrittenRecords");
                dTable.Columns.Add("FoldersProcessed");

                // Counters are copied as they stand when the run ends, whether it completed or was
                // cancelled.
                dr["totalRecords"] = totalRecords;
                dr["RecordsTobeAdded"] = RecordsTobeAdded;
                dr["AddedRecords"] = AddedRecords;
                dr["SkippedRecords"] = SkippedRecords;
                dr["RecordstobeModified"] = RecordstobeModified;
                dr["ModifiedRecords"] = ModifiedRecords;
                dr["RecordstobeDeleted"] = RecordstobeDeleted;
                dr["DeletedRecords"] = DeletedRecords;
                dr["RecordstobeOverwritten"] = RecordstobeOverwritten;
                dr["OverWrittenRecords"] = OverWrittenRecords;
                dr["TaskName"] = this._TaskName;
                dr["StartTime"] = this.startTimeText;
                dr["EndTime"] = this.endTimeText;
                dr["TaskResult"] = result;
                dr["FoldersProcessed"] = FoldersProcessed;

                dTable.Rows.Add(dr);
                dTable.AcceptChanges();

                string settingspath = string.Format(
                    @"{0}\{1}\{2}\{3}\{4}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera",
                    "Pelvera Office 365 Management Suite",
                    "6x",
                    "Config");
                if (!Directory.Exists(settingspath))
                {
                    Directory.CreateDirectory(settingspath);
                }

                string settingsPath = string.Format(@"{0}\\settings.xml", settingspath);
                if (!File.Exists(settingsPath))
                {
                    // Without settings.xml the file goes under the common documents folder, in
                    // Task Settings\Mail Export\<task name>\Task History\<historyTimestamp>.
                    dTable.WriteXml(string.Format(
                        @"{0}\{1}\{2}\{3}\{4}\{5}\{6}\{7}",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite",
                        "Task Settings",
                        "Mail Export",
                        this._TaskName,
                        "Task History",
                        historyTimestamp,
                        "TaskHistory.xml"));
                }
                else
                {
                    // Unlike the statistics writer, each AppdataFolder element triggers its own
                    // WriteXml, so with several locations the table is written to every one; a
                    // failure for one location is logged and the loop moves on to the next.
                    foreach (XElement element in XDocument.Load(settingsPath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            dTable.WriteXml(string.Format(
                                @"{0}\{1}\{2}\{3}\{4}\{5}\{6}",
                                element.Element("Location").Value,
                                "Task Settings",
                                "Mail Export",
                                this._TaskName,
                                "Task History",
                                historyTimestamp,
                                "TaskHistory.xml"));
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "WriteTaskSettings", ex.Message);
            }
        }
    }
}
