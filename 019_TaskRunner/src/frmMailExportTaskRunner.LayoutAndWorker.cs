/*
 * Builds a progress dialog for one export task and runs that task on a BackgroundWorker so the
 * window stays responsive. The layout has a top strip with the date and task name, a middle panel
 * with source, destination and current action, and a bottom panel with the overall progress bar,
 * elapsed time, Stop and Details buttons, and a details area of folder counts. The worker's DoWork
 * takes one of two paths. A OneDrive export runs two awaited steps in sequence. Any other export
 * signs in to Exchange Online through EWS, may set up an impersonating destination service, and
 * then runs the Exchange export. Errors are logged and rethrown to the worker.
 */
using System;
using System.Timers;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using Pelvera.Office.Application.Logging;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;

namespace TaskRunner
{
	/// <summary>
	/// Class frmMailExportTaskRunner.
	/// </summary>
	/// <seealso cref="System.Windows.Forms.Form" />
	public partial class frmMailExportTaskRunner : Form
	{
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMailExportTaskRunner));
			this.DetailsButton = new System.Windows.Forms.Button();
			this.DetailsPanel = new System.Windows.Forms.Panel();
			this.DetailsTopBorder = new System.Windows.Forms.Panel();
			this.CurrentFolderValueLabel = new System.Windows.Forms.Label();
			this.ProcessedValueLabel = new System.Windows.Forms.Label();
			this.ToProcessValueLabel = new System.Windows.Forms.Label();
			this.CurrentFolderLabel = new System.Windows.Forms.Label();
			this.ProcessedLabel = new System.Windows.Forms.Label();
			this.ToProcessLabel = new System.Windows.Forms.Label();
			this.DetailsHeaderLabel = new System.Windows.Forms.Label();
			this.ElapsedTimer = new System.Windows.Forms.Timer(this.components);
			this.ElapsedTimeCaptionLabel = new System.Windows.Forms.Label();
			this.ExportWorker = new System.ComponentModel.BackgroundWorker();
			this.TaskValueTextBox = new System.Windows.Forms.TextBox();
			this.BottomPanel = new System.Windows.Forms.Panel();
			this.ElapsedTimeValueLabel = new System.Windows.Forms.Label();
			this.StopButton = new System.Windows.Forms.Button();
			this.OverallProgressBar = new System.Windows.Forms.ProgressBar();
			this.OverallProgressLabel = new System.Windows.Forms.Label();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.ActionLabel = new System.Windows.Forms.Label();
			this.DestinationProviderLabel = new System.Windows.Forms.Label();
			this.DestinationLabel = new System.Windows.Forms.Label();
			this.SourceProviderLabel = new System.Windows.Forms.Label();
			this.SourceLabel = new System.Windows.Forms.Label();
			this.TopPanel = new System.Windows.Forms.Panel();
			this.TaskNameLabel = new System.Windows.Forms.Label();
			this.DateTimeLabel = new System.Windows.Forms.Label();
			this.DetailsPanel.SuspendLayout();
			this.BottomPanel.SuspendLayout();
			this.MainPanel.SuspendLayout();
			this.TopPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnDetails
			// 
			this.DetailsButton.Location = new System.Drawing.Point(500, 57);
			this.DetailsButton.Name = "btnDetails";
			this.DetailsButton.Size = new System.Drawing.Size(75, 23);
			this.DetailsButton.TabIndex = 24;
			this.DetailsButton.Text = "<< &Details";
			this.DetailsButton.UseVisualStyleBackColor = true;
			this.DetailsButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
			// 
			// pnlDetails
			// 
			this.DetailsPanel.Controls.Add(this.DetailsTopBorder);
			this.DetailsPanel.Controls.Add(this.CurrentFolderValueLabel);
			this.DetailsPanel.Controls.Add(this.ProcessedValueLabel);
			this.DetailsPanel.Controls.Add(this.ToProcessValueLabel);
			this.DetailsPanel.Controls.Add(this.CurrentFolderLabel);
			this.DetailsPanel.Controls.Add(this.ProcessedLabel);
			this.DetailsPanel.Controls.Add(this.ToProcessLabel);
			this.DetailsPanel.Controls.Add(this.DetailsHeaderLabel);
			this.DetailsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.DetailsPanel.Location = new System.Drawing.Point(0, 85);
			this.DetailsPanel.Name = "pnlDetails";
			this.DetailsPanel.Size = new System.Drawing.Size(670, 100);
			this.DetailsPanel.TabIndex = 23;
			// 
			// panel4
			// 
			this.DetailsTopBorder.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.DetailsTopBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.DetailsTopBorder.Dock = System.Windows.Forms.DockStyle.Top;
			this.DetailsTopBorder.Location = new System.Drawing.Point(0, 0);
			this.DetailsTopBorder.Name = "panel4";
			this.DetailsTopBorder.Size = new System.Drawing.Size(670, 1);
			this.DetailsTopBorder.TabIndex = 7;
			// 
			// lblCurrentFolder
			// 
			this.CurrentFolderValueLabel.AutoSize = true;
			this.CurrentFolderValueLabel.Location = new System.Drawing.Point(325, 76);
			this.CurrentFolderValueLabel.Name = "lblCurrentFolder";
			this.CurrentFolderValueLabel.Size = new System.Drawing.Size(54, 13);
			this.CurrentFolderValueLabel.TabIndex = 6;
			this.CurrentFolderValueLabel.Text = "Loading...";
			// 
			// lblProcessedValue
			// 
			this.ProcessedValueLabel.AutoSize = true;
			this.ProcessedValueLabel.Location = new System.Drawing.Point(325, 54);
			this.ProcessedValueLabel.Name = "lblProcessedValue";
			this.ProcessedValueLabel.Size = new System.Drawing.Size(13, 13);
			this.ProcessedValueLabel.TabIndex = 5;
			this.ProcessedValueLabel.Text = "0";
			// 
			// lblToProcessValue
			// 
			this.ToProcessValueLabel.AutoSize = true;
			this.ToProcessValueLabel.Location = new System.Drawing.Point(325, 31);
			this.ToProcessValueLabel.Name = "lblToProcessValue";
			this.ToProcessValueLabel.Size = new System.Drawing.Size(13, 13);
			this.ToProcessValueLabel.TabIndex = 4;
			this.ToProcessValueLabel.Text = "0";
			// 
			// label2
			// 
			this.CurrentFolderLabel.AutoSize = true;
			this.CurrentFolderLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CurrentFolderLabel.Location = new System.Drawing.Point(15, 76);
			this.CurrentFolderLabel.Name = "label2";
			this.CurrentFolderLabel.Size = new System.Drawing.Size(198, 13);
			this.CurrentFolderLabel.TabIndex = 3;
			this.CurrentFolderLabel.Text = "Current folder / folder types in process:";
			// 
			// label1
			// 
			this.ProcessedLabel.AutoSize = true;
			this.ProcessedLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ProcessedLabel.Location = new System.Drawing.Point(15, 54);
			this.ProcessedLabel.Name = "label1";
			this.ProcessedLabel.Size = new System.Drawing.Size(292, 13);
			this.ProcessedLabel.TabIndex = 2;
			this.ProcessedLabel.Text = "Number of folders in current folder / folder type processed:";
			// 
			// lblTotalFolders
			// 
			this.ToProcessLabel.AutoSize = true;
			this.ToProcessLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ToProcessLabel.Location = new System.Drawing.Point(15, 31);
			this.ToProcessLabel.Name = "lblTotalFolders";
			this.ToProcessLabel.Size = new System.Drawing.Size(293, 13);
			this.ToProcessLabel.TabIndex = 1;
			this.ToProcessLabel.Text = "Number of folders in current folder / folder type to process:";
			// 
			// lblDetails
			// 
			this.DetailsHeaderLabel.AutoSize = true;
			this.DetailsHeaderLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DetailsHeaderLabel.Location = new System.Drawing.Point(15, 8);
			this.DetailsHeaderLabel.Name = "lblDetails";
			this.DetailsHeaderLabel.Size = new System.Drawing.Size(49, 13);
			this.DetailsHeaderLabel.TabIndex = 0;
			this.DetailsHeaderLabel.Text = "Details:";
			// 
			// timer1
			// 
			this.ElapsedTimer.Tick += new System.EventHandler(this.OnElapsedTimerTick);
			// 
			// ElapsedTimeLabel
			// 
			this.ElapsedTimeCaptionLabel.AutoSize = true;
			this.ElapsedTimeCaptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ElapsedTimeCaptionLabel.Location = new System.Drawing.Point(15, 62);
			this.ElapsedTimeCaptionLabel.Name = "ElapsedTimeLabel";
			this.ElapsedTimeCaptionLabel.Size = new System.Drawing.Size(84, 13);
			this.ElapsedTimeCaptionLabel.TabIndex = 22;
			this.ElapsedTimeCaptionLabel.Text = "Elapsed Time:";
			// 
			// backgroundWorker
			// 
			this.ExportWorker.WorkerReportsProgress = true;
			this.ExportWorker.WorkerSupportsCancellation = true;
			this.ExportWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
			this.ExportWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnWorkerCompleted);
			// 
			// txtTaskValue
			// 
			this.TaskValueTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TaskValueTextBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.TaskValueTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TaskValueTextBox.Location = new System.Drawing.Point(556, 7);
			this.TaskValueTextBox.Name = "txtTaskValue";
			this.TaskValueTextBox.ReadOnly = true;
			this.TaskValueTextBox.Size = new System.Drawing.Size(100, 14);
			this.TaskValueTextBox.TabIndex = 5;
			// 
			// panel3
			// 
			this.BottomPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.BottomPanel.Controls.Add(this.DetailsButton);
			this.BottomPanel.Controls.Add(this.DetailsPanel);
			this.BottomPanel.Controls.Add(this.ElapsedTimeCaptionLabel);
			this.BottomPanel.Controls.Add(this.ElapsedTimeValueLabel);
			this.BottomPanel.Controls.Add(this.StopButton);
			this.BottomPanel.Controls.Add(this.OverallProgressBar);
			this.BottomPanel.Controls.Add(this.OverallProgressLabel);
			this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomPanel.Location = new System.Drawing.Point(0, 106);
			this.BottomPanel.Name = "panel3";
			this.BottomPanel.Size = new System.Drawing.Size(672, 187);
			this.BottomPanel.TabIndex = 7;
			// 
			// TimeLabel
			// 
			this.ElapsedTimeValueLabel.AutoSize = true;
			this.ElapsedTimeValueLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ElapsedTimeValueLabel.Location = new System.Drawing.Point(103, 62);
			this.ElapsedTimeValueLabel.Name = "TimeLabel";
			this.ElapsedTimeValueLabel.Size = new System.Drawing.Size(67, 13);
			this.ElapsedTimeValueLabel.TabIndex = 21;
			this.ElapsedTimeValueLabel.Text = "00.00:00:00";
			// 
			// btnEndTask
			// 
			this.StopButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StopButton.Location = new System.Drawing.Point(582, 57);
			this.StopButton.Name = "btnEndTask";
			this.StopButton.Size = new System.Drawing.Size(75, 23);
			this.StopButton.TabIndex = 2;
			this.StopButton.Text = "&Stop";
			this.StopButton.UseVisualStyleBackColor = true;
			this.StopButton.Click += new System.EventHandler(this.ConfirmEndExport);
			// 
			// progressBar1
			// 
			this.OverallProgressBar.Location = new System.Drawing.Point(14, 28);
			this.OverallProgressBar.Name = "progressBar1";
			this.OverallProgressBar.Size = new System.Drawing.Size(643, 23);
			this.OverallProgressBar.TabIndex = 1;
			// 
			// lblOverallProgress
			// 
			this.OverallProgressLabel.AutoSize = true;
			this.OverallProgressLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OverallProgressLabel.Location = new System.Drawing.Point(12, 9);
			this.OverallProgressLabel.Name = "lblOverallProgress";
			this.OverallProgressLabel.Size = new System.Drawing.Size(103, 13);
			this.OverallProgressLabel.TabIndex = 0;
			this.OverallProgressLabel.Text = "Overall Progress:";
			// 
			// panel2
			// 
			this.MainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.MainPanel.Controls.Add(this.StatusLabel);
			this.MainPanel.Controls.Add(this.ActionLabel);
			this.MainPanel.Controls.Add(this.DestinationProviderLabel);
			this.MainPanel.Controls.Add(this.DestinationLabel);
			this.MainPanel.Controls.Add(this.SourceProviderLabel);
			this.MainPanel.Controls.Add(this.SourceLabel);
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(0, 28);
			this.MainPanel.Name = "panel2";
			this.MainPanel.Size = new System.Drawing.Size(672, 265);
			this.MainPanel.TabIndex = 5;
			// 
			// lblStatus
			// 
			this.StatusLabel.AutoEllipsis = true;
			this.StatusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.StatusLabel.Location = new System.Drawing.Point(93, 58);
			this.StatusLabel.Name = "lblStatus";
			this.StatusLabel.Size = new System.Drawing.Size(564, 13);
			this.StatusLabel.TabIndex = 9;
			this.StatusLabel.Text = "Processing...";
			// 
			// lblAction
			// 
			this.ActionLabel.AutoSize = true;
			this.ActionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ActionLabel.Location = new System.Drawing.Point(12, 58);
			this.ActionLabel.Name = "lblAction";
			this.ActionLabel.Size = new System.Drawing.Size(46, 13);
			this.ActionLabel.TabIndex = 2;
			this.ActionLabel.Text = "Action:";
			// 
			// lblDestProvider
			// 
			this.DestinationProviderLabel.AutoSize = true;
			this.DestinationProviderLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DestinationProviderLabel.Location = new System.Drawing.Point(93, 33);
			this.DestinationProviderLabel.Name = "lblDestProvider";
			this.DestinationProviderLabel.Size = new System.Drawing.Size(104, 13);
			this.DestinationProviderLabel.TabIndex = 8;
			this.DestinationProviderLabel.Text = "Destination Provider";
			// 
			// lblTaskDestination
			// 
			this.DestinationLabel.AutoSize = true;
			this.DestinationLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DestinationLabel.Location = new System.Drawing.Point(11, 33);
			this.DestinationLabel.Name = "lblTaskDestination";
			this.DestinationLabel.Size = new System.Drawing.Size(75, 13);
			this.DestinationLabel.TabIndex = 7;
			this.DestinationLabel.Text = "Destination:";
			// 
			// lblSrcProvider
			// 
			this.SourceProviderLabel.AutoSize = true;
			this.SourceProviderLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.SourceProviderLabel.Location = new System.Drawing.Point(92, 9);
			this.SourceProviderLabel.Name = "lblSrcProvider";
			this.SourceProviderLabel.Size = new System.Drawing.Size(83, 13);
			this.SourceProviderLabel.TabIndex = 6;
			this.SourceProviderLabel.Text = "Source Provider";
			// 
			// lblTaskSrc
			// 
			this.SourceLabel.AutoSize = true;
			this.SourceLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.SourceLabel.Location = new System.Drawing.Point(11, 9);
			this.SourceLabel.Name = "lblTaskSrc";
			this.SourceLabel.Size = new System.Drawing.Size(49, 13);
			this.SourceLabel.TabIndex = 5;
			this.SourceLabel.Text = "Source:";
			// 
			// panel1
			// 
			this.TopPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TopPanel.Controls.Add(this.TaskValueTextBox);
			this.TopPanel.Controls.Add(this.TaskNameLabel);
			this.TopPanel.Controls.Add(this.DateTimeLabel);
			this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.TopPanel.Location = new System.Drawing.Point(0, 0);
			this.TopPanel.Name = "panel1";
			this.TopPanel.Size = new System.Drawing.Size(672, 28);
			this.TopPanel.TabIndex = 6;
			// 
			// lblTaskName
			// 
			this.TaskNameLabel.AutoSize = true;
			this.TaskNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.TaskNameLabel.Location = new System.Drawing.Point(478, 7);
			this.TaskNameLabel.Name = "lblTaskName";
			this.TaskNameLabel.Size = new System.Drawing.Size(72, 13);
			this.TaskNameLabel.TabIndex = 4;
			this.TaskNameLabel.Text = "Task Name:";
			// 
			// lblDateTime
			// 
			this.DateTimeLabel.AutoSize = true;
			this.DateTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.DateTimeLabel.Location = new System.Drawing.Point(11, 9);
			this.DateTimeLabel.Name = "lblDateTime";
			this.DateTimeLabel.Size = new System.Drawing.Size(89, 13);
			this.DateTimeLabel.TabIndex = 1;
			this.DateTimeLabel.Text = "Date and Time";
			// 
			// frmMailExportTaskRunner
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(672, 293);
			this.Controls.Add(this.BottomPanel);
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.TopPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMailExportTaskRunner";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Task Runner";
			this.Load += new System.EventHandler(this.OnFormLoad);
			this.DetailsPanel.ResumeLayout(false);
			this.DetailsPanel.PerformLayout();
			this.BottomPanel.ResumeLayout(false);
			this.BottomPanel.PerformLayout();
			this.MainPanel.ResumeLayout(false);
			this.MainPanel.PerformLayout();
			this.TopPanel.ResumeLayout(false);
			this.TopPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

        /// <summary>
        /// The fields from here on are static, so their values are shared by every instance of this
        /// form in the process and carry over between runs; nothing in this code resets them to
        /// zero.
        /// </summary>
        private static CookieCollection Cookies = null;
        private static string DefaultText = string.Empty;
        public static bool itemDeleted = false;
        /// <summary>
        /// The public counters record how many records were expected, added, skipped, modified,
        /// deleted and overwritten, and how many folders were processed, so other code can update
        /// them and read them back.
        /// </summary>
        public static int totalRecords = 0;
        public static int RecordsTobeAdded = 0;
        public static int AddedRecords = 0;
        public static int SkippedRecords = 0;
        public static int RecordstobeModified = 0;
        public static int ModifiedRecords = 0;
        public static int RecordstobeDeleted = 0;
        public static int DeletedRecords = 0;
        public static int RecordstobeOverwritten = 0;
        public static int OverWrittenRecords = 0;
        public static int FoldersProcessed = 0;

        /// <summary>
        /// One timing record for a folder; start and end are kept as strings, so their format is
        /// whatever the code that fills them writes.
        /// </summary>
        public class WriteQueryTime
        {
            public string FolderId { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
        }


        /// <summary>
        /// XmlSerializer root for the timing records; the output has a ColumnMappings root element
        /// containing a Queries element with one QueryTime element per entry.
        /// </summary>
        [XmlRoot("ColumnMappings")]
        public class WriteQueryTimeList
        {
            [XmlArray("Queries")]
            [XmlArrayItem("QueryTime", typeof(WriteQueryTime))]
            public List<WriteQueryTime> mappingDetails;

            /// <summary>
            /// The public parameterless constructor lets XmlSerializer create the object, and it
            /// starts the list empty rather than null.
            /// </summary>
            public WriteQueryTimeList()
            {
                mappingDetails = new List<WriteQueryTime>();
            }
        }

        /// <summary>
        /// Groups the SharePoint client objects and names for one OneDrive location (list, list
        /// item, client context, user display name, folder path) so they travel together as one
        /// value.
        /// </summary>
        public class OneDriveInformation
        {
            public Microsoft.SharePoint.Client.List strListName;
            public string strUserdisplayName;
            public string strfolderPath;
            public Microsoft.SharePoint.Client.ListItem lstListItem;
            public Microsoft.SharePoint.Client.ClientContext clientcontext;

        }
        /// <summary>
        /// The worker's export; it waits for the OneDrive export, so RunWorkerCompleted fires when it ends.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Exceptions from either path, including AggregateException from the Wait calls, reach
            // the outer catch.
            try
            {
                // This is an exact, case-sensitive match; any other ExportType value takes the
                // Exchange path.
                if (ExportType == "OneDrive Export")
                {

                    //Get the OD collection of items
                    if (OverallProgressBar.InvokeRequired)
                    {
                        // DoWork runs off the UI thread, so each change is marshalled with Invoke,
                        // which blocks the worker until the UI thread applies it; the progress
                        // bar's InvokeRequired serves for all of these controls because they were
                        // all created on the same thread.
                        OverallProgressBar.Invoke(new MethodInvoker(() =>
                        {
                            this.OverallProgressBar.Style = ProgressBarStyle.Marquee;
                        }));

                        OverallProgressBar.Invoke(new MethodInvoker(() =>
                        {
                            // The marquee speed is the delay in milliseconds between animation
                            // updates.
                            this.OverallProgressBar.MarqueeAnimationSpeed = 30;
                        }));

                        StatusLabel.Invoke(new MethodInvoker(() =>
                        {
                            StatusLabel.Text = "Fetching OneDrive Documents...";
                        }));
                    }
                    else
                    {
                        this.OverallProgressBar.Style = ProgressBarStyle.Marquee;
                        this.OverallProgressBar.MarqueeAnimationSpeed = 30;
                        StatusLabel.Text = "Fetching OneDrive Documents...";
                    }


                    // Wait blocks the worker until the fetch finishes, so the export that follows
                    // starts only after the document collection is ready.
                    RunAsyncTask().Wait();
                    // then the chosen documents of the task's users (or its one OneDrive) to the export location
                    ExportArchiveOneDriveContentAsync().Wait();
                }

                else
                {
                    if (OverallProgressBar.InvokeRequired)
                    {
                        OverallProgressBar.Invoke(new MethodInvoker(() =>
                        {
                            this.OverallProgressBar.Style = ProgressBarStyle.Marquee;
                        }));

                        OverallProgressBar.Invoke(new MethodInvoker(() =>
                        {
                            this.OverallProgressBar.MarqueeAnimationSpeed = 30;
                        }));

                        StatusLabel.Invoke(new MethodInvoker(() =>
                        {
                            StatusLabel.Text = "Fetching Folder and Item collection...";
                        }));
                    }
                    else
                    {
                        this.OverallProgressBar.Style = ProgressBarStyle.Marquee;
                        this.OverallProgressBar.MarqueeAnimationSpeed = 30;
                        StatusLabel.Text = "Fetching Folder and Item collection...";
                    }

                    ExchangeMail mail = new ExchangeMail();
                    MailExport.ProfileManager profileManager = new MailExport.ProfileManager();


                    // If the profile returns null, the cast succeeds, and the first access to
                    // UserName throws; the outer catch then logs that exception and rethrows it.
                    var loginCredential = (System.Net.NetworkCredential)profileManager.GetNetworkCredential(exportDetails.OnlineUserName);
                    // This callback is process-wide, so from here on every HTTPS connection in the
                    // process accepts only certificates with no policy errors.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = (messageSender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

                    Service.Credentials = new WebCredentials(loginCredential.UserName, loginCredential.Password);
                    Service.WebProxy = GetWebProxy();
                    Service.TraceEnabled = true;
                    Service.EnableScpLookup = false;
                    // With a fixed Office 365 EWS URL and SCP lookup turned off, no autodiscover
                    // is used to find the server.
                    Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                    mail.Username = loginCredential.UserName;
                    mail.Domainname = string.Empty;
                    mail.password = loginCredential.Password;
                    mail.Servername = string.Empty;

                    // GetInput runs only after the fields above are set, and Connect then receives
                    // the Service that was already configured.
                    mail.GetInput();
                    mail.Connect(Service);

                    // Only these two task types prepare destinationService; for every other type
                    // it is left as it was.
                    if (exportDetails.TaskType == "msgtospimport" || exportDetails.TaskType == "extospimport")
                    {
                        ExchangeMail mail1 = new ExchangeMail();
                        var loginCredential1 = (System.Net.NetworkCredential)profileManager.GetNetworkCredential(exportDetails.OnlineUserName);


                        // The destination signs in with the same account as the source, using the
                        // first credential.
                        destinationService.Credentials = new WebCredentials(loginCredential.UserName, loginCredential.Password);
                        destinationService.WebProxy = GetWebProxy();
                        destinationService.TraceEnabled = true;
                        destinationService.EnableScpLookup = false;
                        destinationService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                        mail1.Username = loginCredential.UserName;
                        mail1.Domainname = string.Empty;
                        mail1.password = loginCredential.Password;
                        mail1.Servername = string.Empty;

                        mail1.GetInput();
                        mail1.Connect(destinationService);


                        try
                        {
                            // When impersonation is needed, requests are sent as the
                            // ExportLocation mailbox; otherwise ImpersonatedUserId is cleared so
                            // no earlier value carries over, and nothing is imported unless that
                            // mailbox is the signed-in account's own.
                            bool needsImpersonation = CheckImpersonation(destinationService, exportDetails.ExportLocation);
                            if (needsImpersonation)
                            {

                                destinationService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, exportDetails.ExportLocation);
                                // The header is removed before it is added because a duplicate key
                                // would throw; any failure while setting the header is ignored,
                                // and the impersonation is kept.
                                try
                                {
                                    destinationService.HttpHeaders.Remove("X-AnchorMailbox");
                                    // The anchor header directs the requests to the impersonated
                                    // mailbox.
                                    destinationService.HttpHeaders.Add("X-AnchorMailbox", exportDetails.ExportLocation);
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                destinationService.ImpersonatedUserId = null;
                                // Returning here ends DoWork normally, so the worker completes
                                // with no error and without the 100% progress report.
                                if (!string.Equals(exportDetails.ExportLocation, exportDetails.OnlineUserName, StringComparison.OrdinalIgnoreCase))
                                    return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure during the impersonation check is only logged; execution
                            // continues to the export with whatever ImpersonatedUserId was already
                            // set.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message);
                        }


                        // These locals are dropped here because they are not needed after the
                        // connection.
                        mail1 = null;
                        loginCredential1 = null;

                    }
                    //Perform export task;
                    RunExchangetoSP(Service, exportDetails, MailSelection, SelectedFolderCollection, CopyQueryTime, ExcludeDeletedItems, exportDetails.ExportLocation);

                    // Only the Exchange path reports 100% here; this happens after RunExchangetoSP
                    // returns.
                    ExportWorker.ReportProgress(100);
                    mail = null;
                    profileManager = null;
                    loginCredential = null;
                }

            }
            catch (Exception ex)
            {

                // The log folder is set before writing so the entry goes to the Log subfolder
                // under logFolder.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
                // The worker hands the error on, so the completion handler records the run as failed.
                throw;
            }

        }

    }
}
