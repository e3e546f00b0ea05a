using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Net;
using System.Windows.Forms;
using MailArchiver;
using MailExport;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;

namespace TaskRunner
{
	/// <summary>
	/// The start of the runner and the members its other partial files share: the controls that
	/// InitializeComponent (in frmMailExportTaskRunner.LayoutAndWorker.cs) builds, the run's state,
	/// and the form's load.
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
		// the item progress of ExportFolderItems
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
		// OneDrive export (frmMailExportTaskRunner.EvaluationAndSharePoint.cs)
		private string strListTitle = "Documents";
		private List<string> strOneDriveList = new List<string>();
		private List<string> lstOneDriveCollection = new List<string>();
		private List<string> lstMyFolderCollection = new List<string>();
		private List<string> lstCount1 = new List<string>();
		private string userEmailAddr = string.Empty;
		private ItemProgress fObjpgrsbar;
		private ItemProgress pgrsbar;
		private DateTime runStart;
		// the chosen OneDrive documents (.9, .10): "name|library|folder" lines of SelectedDocuments.xml
		private List<string> selectedOneDriveDocuments = new List<string>();
		private NetworkCredential onlineCredential;
		private int authenticationType { get { return MailSuite.Support.Valuestore.UseMFA ? 1 : 0; } }

		public frmMailExportTaskRunner()
		{
			InitializeComponent();
			fObjpgrsbar = pgrsbar = new ItemProgress(this);
		}

		/// <summary>
		/// Reads the task's files as the export wizards write them, from its folder under Task Settings\Mail Export
		/// (below settings.xml's AppdataFolder Location, else the public documents): the properties of
		/// &lt;task&gt;.xml, the folder and item conditions, the selected folders and the recipients. The run's log
		/// goes to Task History\&lt;run&gt;\Log, the query times of incremental runs beside the task files.
		/// </summary>
		private void LoadTask()
		{
			string taskFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName);
			string settings = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\settings.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
			if (File.Exists(settings))
			{
				foreach (XElement location in XDocument.Load(settings).Descendants("AppdataFolder").Select(a => a.Element("Location")).Where(l => l != null))
					taskFolder = string.Format("{0}\\{1}\\{2}\\{3}", location.Value, "Task Settings", "Mail Export", _TaskName);
			}
			exportFolderPath = taskFolder;
			historyCollectionPath = taskFolder + "\\Task History";
			logFolder = historyCollectionPath + "\\" + historySubfolder;
			Directory.CreateDirectory(logFolder);
			Pelvera.Office.Application.Logging.ErrorLog.CreateErrorLogWriter(Pelvera.Office.Application.Logging.LogFileType.TextFile);
			Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";

			foreach (XElement property in XDocument.Load(taskFolder + "\\" + _TaskName + ".xml").Descendants("TaskProperties").Elements())
			{
				PropertyInfo target = typeof(XmlDetails).GetProperty(property.Name.LocalName);
				if (target != null && target.PropertyType == typeof(string))
					target.SetValue(exportDetails, property.Value);
				else if (target != null && target.PropertyType == typeof(bool))
					target.SetValue(exportDetails, bool.Parse(property.Value));
			}
			ExportType = exportDetails.SelectedTaskType;
			if (File.Exists(taskFolder + "\\FolderConditions.xml"))
				MailSelection = XDocument.Load(taskFolder + "\\FolderConditions.xml").Descendants("Join").Select(j => new ExchangeFolderMapping { property = (string)j.Element("property"), condition = (string)j.Element("condition"), value = (string)j.Element("value"), logical = (string)j.Element("logical") }).ToList();
			if (File.Exists(taskFolder + "\\ItemConditions.xml"))
				ExcludeDeletedItems = XDocument.Load(taskFolder + "\\ItemConditions.xml").Descendants("Join").Select(j => new ExchangeItemMapping { property = (string)j.Element("property"), condition = (string)j.Element("condition"), value = (string)j.Element("value"), exclude = (bool)j.Element("exclude") }).ToList();
			if (File.Exists(taskFolder + "\\SelectedFolders.xml"))
				CopyQueryTime = XDocument.Load(taskFolder + "\\SelectedFolders.xml").Descendants("FolderIds").Select(f => (string)f.Element("FolderId")).ToList();
			if (File.Exists(taskFolder + "\\Recipients.xml"))
				SelectedFolderCollection = XDocument.Load(taskFolder + "\\Recipients.xml").Descendants("User").Select(u => new RecipientDetails { displayName = (string)u.Element("displayName"), smtpAddress = (string)u.Element("smtpAddress") }).ToList();
			if (File.Exists(taskFolder + "\\SelectedDocuments.xml"))
				selectedOneDriveDocuments = XDocument.Load(taskFolder + "\\SelectedDocuments.xml").Descendants("DocumentName").Select(d => d.Value).ToList();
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

		/// <summary>The web with its title, its lists and its sub sites, read for the OneDrive export (frmMailExportTaskRunner.OneDriveArchive.cs).</summary>
		private ClientContext LoadWebContext(ClientContext context, Web web)
		{
			context.Load(web, w => w.Title, w => w.Url, w => w.Lists, w => w.Webs);
			context.ExecuteQuery();
			return context;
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
		/// The task name is the command line: quoted by some callers, unquoted (split at its spaces) by others.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length > 0)
				_TaskName = string.Join(" ", args);
			Application.Run(new frmMailExportTaskRunner());
		}

		private static string getLogFOlder()
		{
			return MailSuite.Support.Common.getLogFOlder();
		}
	}
}
