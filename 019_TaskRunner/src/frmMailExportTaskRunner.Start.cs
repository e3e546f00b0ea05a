using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;

namespace TaskRunner
{
	/// <summary>
	/// The start of the runner and the members its pieces use but no piece declares: the controls that
	/// InitializeComponent (.8) builds, the run's state, and the form's load.
	/// </summary>
	public partial class frmMailExportTaskRunner : Form
	{
		private IContainer components = null;
		private Button DetailsButton;
		private Panel DetailsPanel;
		private Panel DetailsTopBorder;
		private Label CurrentFolderValueLabel;
		private Label ProcessedValueLabel;
		private Label ToProcessValueLabel;
		private Label CurrentFolderLabel;
		private Label ProcessedLabel;
		private Label ToProcessLabel;
		private Label DetailsHeaderLabel;
		private Timer ElapsedTimer;
		private Label ElapsedTimeCaptionLabel;
		private BackgroundWorker ExportWorker;
		private TextBox TaskValueTextBox;
		private Panel BottomPanel;
		private Label ElapsedTimeValueLabel;
		private Button StopButton;
		private ProgressBar OverallProgressBar;
		private Label OverallProgressLabel;
		private Panel MainPanel;
		private Label StatusLabel;
		private Label ActionLabel;
		private Label DestinationProviderLabel;
		private Label DestinationLabel;
		private Label SourceProviderLabel;
		private Label SourceLabel;
		private Panel TopPanel;
		private Label TaskNameLabel;
		private Label DateTimeLabel;
		// the item progress of ExportFolderItems (.4)
		private ProgressBar ga = new ProgressBar();
		private Label pbValue = new Label();

		private static string _TaskName = string.Empty;
		private string ModuleName = "TaskRunner";
		private string ExportType = string.Empty;
		private string logFolder = string.Empty;
		private string historyCollectionPath = string.Empty;
		private string historySubfolder = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		private string currentTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		private string runTimestamp = string.Empty;
		private string startTime = string.Empty;
		private string endTime = string.Empty;
		private string exportFolderPath = string.Empty;
		private bool taskCancelled = false;
		private XmlDetails exportDetails = new XmlDetails();
		private ExchangeService Service = new ExchangeService();
		private ExchangeService destinationService = new ExchangeService();
		private List<ExchangeFolderMapping> MailSelection = new List<ExchangeFolderMapping>();
		private List<RecipientDetails> SelectedFolderCollection = new List<RecipientDetails>();
		private List<string> CopyQueryTime = new List<string>();
		private List<ExchangeItemMapping> ExcludeDeletedItems = new List<ExchangeItemMapping>();
		private WriteQueryTimeList queryTimeList = new WriteQueryTimeList();
		private int calEventType;
		private string RecurrData = string.Empty;
		// OneDrive export (.7)
		private string strListTitle = "Documents";
		private List<string> strOneDriveList = new List<string>();
		private List<string> lstOneDriveCollection = new List<string>();
		private List<string> lstMyFolderCollection = new List<string>();
		private List<string> lstCount1 = new List<string>();
		private string userEmailAddr = string.Empty;
		private ItemProgress fObjpgrsbar;
		private ItemProgress pgrsbar;
		private DateTime runStart;

		public frmMailExportTaskRunner()
		{
			InitializeComponent();
			fObjpgrsbar = pgrsbar = new ItemProgress(this);
		}

		private void OnElapsedTimerTick(object sender, EventArgs e)
		{
			ElapsedTimeValueLabel.Text = (DateTime.Now - runStart).ToString(@"hh\:mm\:ss");
		}

		private void OnDetailsButtonClick(object sender, EventArgs e)
		{
			DetailsPanel.Visible = !DetailsPanel.Visible;
			DetailsButton.Text = DetailsPanel.Visible ? "<< &Details" : "&Details >>";
		}

		private IWebProxy GetWebProxy()
		{
			return HasSystemProxy() ? WebRequest.GetSystemWebProxy() : null;
		}

		/// <summary>The tenant's SharePoint admin site, signed in as the task's profile.</summary>
		private ClientContext GetAdminSiteContext()
		{
			NetworkCredential credential = (NetworkCredential)new ProfileManager().GetNetworkCredential(exportDetails.OnlineUserName);
			string tenant = credential.UserName.Substring(credential.UserName.IndexOf('@') + 1).Split('.')[0];
			return MailSuite.Support.Common.GetClientContext(0, string.Format("https://{0}-admin.sharepoint.com", tenant), credential.UserName, credential.Password).Result;
		}

		/// <summary>Whether the folder of that server-relative path exists on the site.</summary>
		private bool FindSPDocument(ClientContext context, string folderUrl)
		{
			try
			{
				Microsoft.SharePoint.Client.Folder folder = context.Web.GetFolderByServerRelativeUrl(folderUrl);
				context.Load(folder);
				context.ExecuteQuery();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The progress of the OneDrive documents being exported, on the form's bar and status line.</summary>
		private class ItemProgress
		{
			private readonly frmMailExportTaskRunner form;

			public ItemProgress(frmMailExportTaskRunner form) { this.form = form; }

			public System.Threading.Tasks.Task SetWorkAsync(int total, string caption, string status)
			{
				form.Invoke(new MethodInvoker(() =>
				{
					form.OverallProgressBar.Style = ProgressBarStyle.Continuous;
					form.OverallProgressBar.Maximum = Math.Max(total, form.OverallProgressBar.Value);
					form.StatusLabel.Text = caption + " " + status;
				}));
				return System.Threading.Tasks.Task.FromResult(0);
			}

			public void Complete(int count)
			{
				form.Invoke(new MethodInvoker(() =>
					form.OverallProgressBar.Value = Math.Min(form.OverallProgressBar.Maximum, form.OverallProgressBar.Value + count)));
			}
		}

		/// <summary>
		/// The task name is the first argument, as the main program and the task scheduler pass it.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length > 0)
				_TaskName = args[0];
			Application.Run(new frmMailExportTaskRunner());
		}

		private static string getLogFOlder()
		{
			return MailSuite.Support.Common.getLogFOlder();
		}
	}
}
