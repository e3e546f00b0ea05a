global using static TaskRunner.frmMailExportTaskRunner;
global using FailedItems = IxneVio.FailedItems;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks.Dataflow;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using Microsoft.Exchange.WebServices.Data;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PSTTaskRunner
{
    /// <summary>
    /// The start of the runner and the members its other partial files share: the form's
    /// controls, the run's counters and lists, the export's start and its item pipeline.
    /// </summary>
    public partial class PSTRunner : Form
    {
        private Label label15;
        private PictureBox pictureBox1;

        // the run's counts (TaskHistory.xml, TaskStatistics.xml)
        private int totalRecords, FoldersProcessed, failedRecords, SkippedRecords, RecordstobeOverwritten, RecordstobeModified, ModifiedRecords,
            RecordsTobeAdded, AddedRecords, OverWrittenRecords, RecordstobeDeleted, DeletedRecords, exportedRecords, processedItems, attachmentSaveCount;
        private List<ExportedFiles> exportedFilesList = new List<ExportedFiles>();
        private List<FailedItems> failedItemsList = new List<FailedItems>();
        private List<PSTProperties> itemRecords = new List<PSTProperties>();
        private List<FolderDetails> folderDetailsList = new List<FolderDetails>();
        // the mailbox-to-PST export of ExportItemsAsync
        private string userEmail = string.Empty;
        private string parentTaskName = string.Empty;
        private string foldername = string.Empty;
        private int aggregationId;

        /// <summary>
        /// The task name is the command line, as the main program and the task scheduler pass it; the
        /// form's load reads it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new PSTRunner());
        }

        private void InitializeComponent()
        {
            components = new Container();
            detailsButton = new Button { Text = "&Details >>", Location = new Point(300, 60), Size = new Size(90, 23) };
            detailsPanel = new Panel { Dock = DockStyle.Bottom, Height = 107, Visible = false };
            dividerPanel = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = SystemColors.ControlDark };
            currentFolderCaptionLabel = new Label { Text = "Current folder :", Location = new Point(12, 10), AutoSize = true };
            currentFolderLabel = new Label { Location = new Point(120, 10), Size = new Size(270, 15) };
            folderCountLabel = new Label { Text = "Folders :", Location = new Point(12, 30), AutoSize = true };
            detailLabel = new Label { Location = new Point(120, 30), AutoSize = true };
            itemCountLabel = new Label { Text = "Processed :", Location = new Point(12, 50), AutoSize = true };
            infoLabel = new Label { Location = new Point(120, 50), AutoSize = true };
            detailsLabel = new Label { Text = "Details", Location = new Point(12, 70), AutoSize = true };
            label15 = new Label { Location = new Point(120, 70), Size = new Size(270, 15) };
            pictureBox1 = new PictureBox { Location = new Point(96, 70), Size = new Size(16, 16), BackgroundImageLayout = ImageLayout.Stretch };
            elapsedTimer = new System.Windows.Forms.Timer(components) { Interval = 1000 };
            elapsedTimeLabel = new Label { Text = "Elapsed time :", Location = new Point(12, 64), AutoSize = true };
            elapsedTimeLabel2 = new Label { Location = new Point(100, 64), AutoSize = true };
            pathTextBox = new TextBox { Location = new Point(100, 8), Size = new Size(290, 20), ReadOnly = true };
            bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 96 };
            cancelButton = new Button { Text = "&Stop", Location = new Point(210, 60), Size = new Size(80, 23) };
            overallProgressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(378, 15), Style = ProgressBarStyle.Marquee };
            overallProgressLabel = new Label { Text = "Task :", Location = new Point(12, 10), AutoSize = true };
            exportStatusPanel = new Panel { Dock = DockStyle.Fill };
            exportStatusLabel = new Label { Text = "Exporting...", Location = new Point(12, 80), AutoSize = true };
            actionLabel = new Label { Text = "Source :", Location = new Point(12, 10), AutoSize = true };
            modifiedLabel = new Label { Location = new Point(100, 10), AutoSize = true };
            skippedLabel = new Label { Text = "Destination :", Location = new Point(12, 30), AutoSize = true };
            addedLabel = new Label { Location = new Point(100, 30), AutoSize = true };
            deletedLabel = new Label { Text = "Status :", Location = new Point(12, 50), AutoSize = true };
            overwrittenLabel = new Label { Location = new Point(100, 50), AutoSize = true };
            summaryPanel = new Panel { Dock = DockStyle.Top, Height = 30 };
            dateTimeLabel = new Label { Location = new Point(12, 8), AutoSize = true };
            exportWorker = new BackgroundWorker { WorkerSupportsCancellation = true };

            detailsPanel.Controls.AddRange(new Control[] { dividerPanel, currentFolderCaptionLabel, currentFolderLabel, folderCountLabel, detailLabel, itemCountLabel, infoLabel, detailsLabel, pictureBox1, label15 });
            bottomPanel.Controls.AddRange(new Control[] { overallProgressLabel, pathTextBox, overallProgressBar, elapsedTimeLabel, elapsedTimeLabel2, cancelButton, detailsButton });
            exportStatusPanel.Controls.AddRange(new Control[] { actionLabel, modifiedLabel, skippedLabel, addedLabel, deletedLabel, overwrittenLabel, exportStatusLabel });
            summaryPanel.Controls.Add(dateTimeLabel);
            ClientSize = new Size(402, 220);
            Controls.AddRange(new Control[] { exportStatusPanel, summaryPanel, bottomPanel, detailsPanel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Export to PST";

            detailsButton.Click += ToggleDetails;
            cancelButton.Click += ConfirmEndExport;
            elapsedTimer.Tick += OnElapsedTimerTick;
        }

        /// <summary>The export runs with the form's load, behind its licence check.</summary>
        private void StartExport()
        {
            Load += PSTRunner_Load;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Signs in to Exchange Online (EWS) with the task's stored profile, exports the task's mailboxes or
        /// public folders to PST, then writes the run's history and statistics and closes.
        /// </summary>
        private async System.Threading.Tasks.Task RunExportAsync()
        {
            NetworkCredential credential = (NetworkCredential)new ProfileManager().GetNetworkCredential(exportSettings.OnlineUserName);
            ExchangeService service = new ExchangeService
            {
                Credentials = new WebCredentials(credential.UserName, credential.Password),
                Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx"),
            };
            await RunExchangetoSP(service, exportSettings, folderMappings, recipientDetails, pathList, itemMappings, exportSettings.ExportLocation);
            OnExportCompleted();
        }

        /// <summary>The item queue of one folder's export: each item is written to the PST in turn.</summary>
        private void CreateDataflowBlocks()
        {
            itemProcessor = new ActionBlock<RequiredProperties>(item => ExecuteTaskSafely(item), new ExecutionDataflowBlockOptions { BoundedCapacity = 100 });
        }

        /// <summary>The items of one folder, with the folder's filters (the item query of FindItemsAsync).</summary>
        private System.Threading.Tasks.Task<List<Item>> ExchangeItemLists(XmlDetails xmlDetails, Folder folder, List<SearchFilter> filterExchangeArray, List<SearchFilter> itemFilters, List<SearchFilter> dateRangeFilters, List<SearchFilter> filterAnyKeywordArray)
        {
            return FindItemsAsync(xmlDetails, dateRangeFilters.Count > 0 ? dateRangeFilters : null, itemFilters, folder, filterExchangeArray, filterAnyKeywordArray);
        }

        /// <summary>An item that failed as a whole, for FailedItems.csv.</summary>
        private void RecordFailedItem(RequiredProperties reqProp, string subject, string itemClass)
        {
            failedRecords++;
            failedItemsList.Add(new FailedItems
            {
                MailboxName = (reqProp.ImpersonateUserId ?? string.Empty).Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(),
                FolderName = reqProp.folderName,
                FolderPath = reqProp.fpPathString,
                Subject = subject,
                ItemClass = itemClass,
                ItemId = reqProp.itemToDOwnload,
            });
        }

        /// <summary>The fields of a bound item that the item conditions and the PST path of ExportItemsAsync use.</summary>
        private MappedItem get_MapItem(XmlDetails xmlDetails, string mailbox, ExchangeService service, object parent, object item, Folder folder, bool isImpersonated, bool isArchive, FolderId rootFolderId)
        {
            Item bound = (Item)item;
            EmailMessage mail = bound as EmailMessage;
            bool html = bound.Body != null && bound.Body.BodyType == BodyType.HTML;
            return new MappedItem
            {
                Item = bound,
                MailSender = mail != null && mail.From != null ? mail.From.Address : string.Empty,
                MailSubject = bound.Subject ?? string.Empty,
                BodyText = html || bound.Body == null ? string.Empty : bound.Body.Text,
                BodyHtml = html ? bound.Body.Text : string.Empty,
                MailDate = bound.DateTimeReceived,
                MailOriginalDate = bound.DateTimeSent,
                ToRecipients = mail == null ? string.Empty : string.Join(";", mail.ToRecipients.Select(r => r.Address)),
                CcRecipients = mail == null ? string.Empty : string.Join(";", mail.CcRecipients.Select(r => r.Address)),
            };
        }

        /// <summary>The bound item that a mapped item stands for.</summary>
        private object get_MapItemInfo(MappedItem item, FolderId rootFolderId, string publicFolderName)
        {
            return item.Item;
        }

        /// <summary>Ends the folder's queue and waits until every queued item is written (RunAsync).</summary>
        private struct RunStateMachine : IAsyncStateMachine
        {
            public PSTRunner owner;
            public AsyncTaskMethodBuilder builder;
            public int state;
            private TaskAwaiter awaiter;

            public void MoveNext()
            {
                try
                {
                    if (state == -1)
                    {
                        owner.itemProcessor.Complete();
                        awaiter = owner.itemProcessor.Completion.GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            public void SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }
    }

    /// <summary>An item's fields as ExportItemsAsync checks and writes it.</summary>
    public class MappedItem
    {
        public Item Item;
        public string PSTExportPath;
        public string EmailIdentifier;
        public string MailSender, MailSubject, BodyText, BodyHtml, ToRecipients, CcRecipients;
        public DateTime MailDate, MailOriginalDate;
    }

    /// <summary>A mailbox of a feeder task's run.</summary>
    public class user
    {
        public string alias;
        public int aggregationid;
    }

    /// <summary>One item queued for the PST (ExportPST to ExportItemToPst).</summary>
    public class RequiredProperties
    {
        public object correspondingItem;
        public ExchangeService ItemService;
        public Outlook.Folder CalendarFolder;
        public Outlook.Folder ContactsFolder;
        public Outlook.Folder TasksFolder;
        public Outlook.Application OutlookObject;
        public string exportPath;
        public string folderName;
        public string fpPathString;
        public string FolderId;
        public int ItemCount;
        public string itemToDOwnload;
        public XmlDetails xmlDetails;
        public bool IsImpersonated;
        public string ImpersonateUserId;
    }

    /// <summary>An item written to a PST, kept in ExportedFiles.csv so that the next run skips it.</summary>
    public class ExportedFiles
    {
        public string FolderId { get; set; }
        public string ItemId { get; set; }
        public string MailboxAddress { get; set; }
    }

    /// <summary>The exports of one mailbox (TaskStatistics.xml).</summary>
    public class PSTProperties
    {
        public string SmtpAddress { get; set; }
        public int TotalFolders { get; set; }
        public int TotalItems { get; set; }
        public int TotalItemsWithAttachments { get; set; }
    }

    /// <summary>StatsFolderDetails.xml: the exported folders.</summary>
    public class TaskStatistics
    {
        public List<FolderDetails> mappingDetailsStats = new List<FolderDetails>();
    }

    /// <summary>TaskStatistics.xml: the exports per mailbox.</summary>
    public class TaskStatisticsDetails
    {
        public List<PSTProperties> mappingDetailsStatsFolders = new List<PSTProperties>();
    }

    /// <summary>The task's ExportedFiles.csv (items already in a PST) and the run's FailedItems.csv.</summary>
    public class WriteFilesToDb
    {
        /// <summary>The ids of the items that the task's earlier runs wrote.</summary>
        public List<string> ReadItemIdsFromCsv(string csvPath)
        {
            if (!File.Exists(csvPath))
                return new List<string>();
            return File.ReadAllLines(csvPath).Skip(1).Select(line => line.Split(',')).Where(f => f.Length > 1).Select(f => f[1]).ToList();
        }

        /// <summary>Adds this run's written items to the task's list and its failed ones to the run's.</summary>
        public void WriteExportedFilesToDb(List<ExportedFiles> exported, List<FailedItems> failed, string taskName, string userName, string exportedCsvPath, string failedCsvPath)
        {
            if (!File.Exists(exportedCsvPath))
                File.WriteAllText(exportedCsvPath, "FolderId,ItemId,MailboxAddress\r\n");
            File.AppendAllLines(exportedCsvPath, exported.Select(e => string.Join(",", e.FolderId, e.ItemId, e.MailboxAddress)));
            if (failed.Count > 0)
            {
                if (!File.Exists(failedCsvPath))
                    File.WriteAllText(failedCsvPath, "MailboxName,FolderName,FolderPath,Subject,ItemClass,ItemId\r\n");
                File.AppendAllLines(failedCsvPath, failed.Select(f => string.Join(",", new[] { f.MailboxName, f.FolderName, f.FolderPath, f.Subject, f.ItemClass, f.ItemId }.Select(v => "\"" + (v ?? string.Empty).Replace("\"", "\"\"") + "\""))));
                failed.Clear();
            }
        }
    }

    /// <summary>The item icons of the form's status line, blank 16 by 16 images.</summary>
    internal static class Resources
    {
        internal static Image mail { get { return new Bitmap(16, 16); } }
        internal static Image contact { get { return new Bitmap(16, 16); } }
        internal static Image calendar { get { return new Bitmap(16, 16); } }
        internal static Image task { get { return new Bitmap(16, 16); } }
    }
}
