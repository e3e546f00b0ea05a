/*
 * Builds an hour-by-hour report of received mail for a list of mailboxes and stores it in one of
 * three database kinds. On load the dialog starts a background worker. The worker opens the report
 * database and points an EWS service at a fixed endpoint using the stored credentials. It then
 * walks each recipient in Valuestore.RecipientCollection: it tries impersonation, picks the
 * folders named by the folder option, pages through the items received in the chosen date range,
 * and writes one table of day rows per folder. Labels and the progress bar are updated through
 * Invoke from the worker thread. The shared dt field and sessionIndex carry state from the folder
 * loop into the insert and bulk-copy helpers, so GetSessionIndex must run before any row is built.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using Pelvera;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using NormeBex;
using MailSuite.Support;

namespace IxneVio
{
	/// <summary>
	/// Modal progress dialog with no control box. It closes itself when the worker completes, or
	/// when the user presses Cancel.
	/// </summary>
	public class FrmMailVolumeStatus : Form
	{
		private const string ModuleName = "FrmMailVolumeStatus";

		/// <summary>
		/// Filled, together with oledbconn and Sqliteconn, through the out parameters of
		/// Common.OpenSQLConnection. The writers below use only the one that matches
		/// Valuestore.DBType.
		/// </summary>
		private SqlConnection connection;

		private OleDbConnection oledbconn;

		private SQLiteConnection Sqliteconn;

		/// <summary>
		/// One service instance is shared by every recipient. Its ImpersonatedUserId and
		/// X-AnchorMailbox header are rewritten for each mailbox, so whatever it points at when an
		/// EWS call runs decides which mailbox is read.
		/// </summary>
		private ExchangeService Service = new ExchangeService();

		private ExchangeMailExtractor.ExchangeMail mailExtractor = new ExchangeMailExtractor.ExchangeMail();

		private Runspace runspace;

		private WSManConnectionInfo wsConnectioninfo;

		public bool isCancelled;

		/// <summary>
		/// Scratch table shared between GetFolderCountsforMailbox, which fills it, and
		/// LoadInMdb/LoadInSQlite, which read this field rather than a parameter. It is rebuilt for
		/// every folder and set to null after each write.
		/// </summary>
		private DataTable dt = null;

		/// <summary>
		/// Set to the range start before each folder is counted. Inside GetFolderCountsforMailbox a
		/// parameter of the same name hides this field, so the per-day stepping there does not
		/// change it.
		/// </summary>
		public static DateTime StartDate;

		public static DateTime EndDate;

		private static bool alreadyLoaded;

		/// <summary>
		/// Stamped into the SessionIndex column of every row. GetSessionIndex sets it once per run
		/// to the table's highest value plus one, so all rows written by one run share a number.
		/// </summary>
		public int sessionIndex = 1;

		/// <summary>
		/// Overwritten by GetSessionIndex with the latest CurrentDate already stored in the table,
		/// if that query succeeds.
		/// </summary>
		public DateTime dateCollectionTime = DateTime.Now;

		private IContainer components;

		private Label label1;

		private Label label2;

		private Button button1;

		private ProgressBar progressBar1;

		private Label label3;

		private BackgroundWorker backgroundWorker1;

		public static Microsoft.SharePoint.Client.ClientContext context = null;

		private static CookieCollection _authCookie = null;
        private static string _cookieString = string.Empty;
        public FrmMailVolumeStatus()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Switches the dialog to an indeterminate marquee and starts the worker. All report work
        /// then runs on the worker thread.
        /// </summary>
        private void FrmMailVolumeStatus_Load(object sender, EventArgs e)
        {
            alreadyLoaded = false;
            // Both branches set the same text and style. The Invoke path only marshals the change
            // onto the UI thread when this is reached from another thread.
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate ()
                {
                    label1.Text = "Collecting report data...";
                    progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                }));
            }
            else
            {
                label1.Text = "Collecting report data...";
                progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            }   

            backgroundWorker1.RunWorkerAsync();
        }

		/// <summary>
		/// Requests cancellation from the worker and raises the shared MailboxCategory cancel flag,
		/// then closes the dialog. The worker only checks CancellationPending between recipients,
		/// so the folder in progress is finished first.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
            try
            {
                backgroundWorker1.CancelAsync();
                MailboxCategory.blnCancel = true;
                // The runspace is closed only when MFA is off. Any exception on this path is
                // logged, and the dialog is still closed in the catch block.
                if (!Valuestore.UseMFA)
                {
                    runspace.Close();
                    runspace.Dispose();
                }
                wsConnectioninfo = null;
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "button1_Click-cancel", ex.Message);
                this.Close();
            }
        }

		/// <summary>
		/// Runs on the worker thread. Every UI change below it therefore goes through Invoke.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
            GetAllMailItemInfo();
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// Runs when GetAllMailItemInfo returns, whether the run completed, was cancelled or ended
		/// in a logged exception. The dialog closes in every case.
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Opens the report database and, only if that succeeds and a recipient collection exists,
		/// resets the progress display and starts the mailbox walk. Exceptions are logged and end
		/// the run quietly.
		/// </summary>
		private void GetAllMailItemInfo()
		{
			try
			{
                Sample sample = new Sample();
               
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        label1.Text = "Processing...";
                        progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                    }));
                }
                else
                {
                    label1.Text = "Processing...";
                    progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                }
                string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
				// The out parameters store the opened connection in the matching field. Later
				// writes depend on these fields, so this call must come before any counting.
				if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, databaseName, out connection, out oledbconn, out Sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation) && Valuestore.RecipientCollection != null)
				{
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(delegate ()
                        {
                            label1.Text = "";
                            label2.Text = "";
                            label3.Text = "";
                            progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                            progressBar1.Value = 0;
                            // The bar's maximum equals the number of recipients. GetMailboxFolders
                            // advances it by one per mailbox, including skipped ones, so the value
                            // never exceeds the maximum.
                            progressBar1.Maximum = Valuestore.RecipientCollection.Count;
                            label1.Text = "Collecting report data...";
                        }));
                    }
                    else
                    {
                        label1.Text = "";
                        label2.Text = "";
                        label3.Text = "";
                        progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                        progressBar1.Value = 0;
                        progressBar1.Maximum = Valuestore.RecipientCollection.Count;
                        label1.Text = "Collecting report data...";
                    }

                    GetMailboxFolderStatistics();
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetAllMailItemInfo()", ex.Message);
			}
		}

		/// <summary>
		/// Configures the shared EWS service and then hands control to GetMailboxFolders. The
		/// extractor is filled, and GetInput and Connect are called in that order, before folders
		/// are walked. A failure at any of these steps is logged and the folder walk does not run.
		/// </summary>
		public void GetMailboxFolderStatistics()
		{
            DataTable dataTable = new DataTable();
            try
            {
                isCancelled = false;
                string exchgVersion = string.Empty;

                string domainName = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                string serverName = string.Empty;
                username = Valuestore.UserName;
                password = Valuestore.Password;              

                // This callback is set on ServicePointManager, so it governs certificate checks
                // for every HTTPS request in the process, not just EWS calls.
                ServicePointManager.ServerCertificateValidationCallback = Validate;
                Service.Credentials = new WebCredentials(username, password);
                // setProxy can also replace WebRequest.DefaultWebProxy as a side effect.
                Service.WebProxy = setProxy();

                Service.TraceEnabled = true;
                // Service connection point lookup is disabled, and the endpoint on the next line
                // is used as is.
                Service.EnableScpLookup = false;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                mailExtractor.Exchangeversion = exchgVersion;
                mailExtractor.Username = username;
                mailExtractor.Domainname = domainName;
                mailExtractor.password = password;
                mailExtractor.Servername = serverName;                
                mailExtractor.GetInput();
                mailExtractor.Connect(Service);               
                GetMailboxFolders(mailExtractor);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolderStatistics()", ex.Message);
            }
        }

		/// <summary>
		/// Drives the per-mailbox, per-folder loop. The list of folder kinds and the date range are
		/// fixed once for the run, then each recipient is impersonated in turn and each chosen
		/// folder is counted. Each call to GetFolderCountsforMailbox writes its own rows, so work
		/// finished before a later failure stays stored.
		/// </summary>
		private void GetMailboxFolders(ExchangeMailExtractor.ExchangeMail mailExtractor)
		{
			try
			{               
                string reportTableName = "MailVolumeCountSentAndReceived";
                // Must run before any row is built: it sets the sessionIndex stamped on every row
                // of this run.
                GetSessionIndex(reportTableName, connection, oledbconn, Valuestore.DBType);
				List<string> skippedFolderNames = new List<string>();
				// Consulted only in the MsgFolderRoot branch and matched against the lower-cased
				// display name. Entries are compared in lower case, and a repeated entry changes
				// nothing because Contains is used.
				skippedFolderNames.AddRange(new string[24]
				{
					"inbox",
					"drafts",
					"sent items",
					"deleted items",
					"calendar",
					"contacts",
					"journal",
					"junk e-mail",
					"junk mail",
					"notes",
					"junk email",
					"outbox",
					"rss feeds",
					"sync issues",
					"conflicts",
					"local failures",
					"server failures",
					"tasks",
					"search folders",
					"unread mail",
					"top of information store",
					"quick step settings",
					"junk email",
					"conversation action settings"
				});
                Folder folder = null;
                List<SearchFilter> searchFilters = new List<SearchFilter>();
                List<WellKnownFolderName> folderKinds = new List<WellKnownFolderName>();
                // Option text selects the folders. Inbox alone, Sent Items alone, or both plus the
                // root of the folder tree for custom folders. Any other value, including null,
                // falls back to Inbox and Sent Items.
                if (Valuestore.MailVolumeFolders == "Inbox")
                {
                    folderKinds.Add(WellKnownFolderName.Inbox);
                }
                else if (Valuestore.MailVolumeFolders == "Sent Items")
                {
                    folderKinds.Add(WellKnownFolderName.SentItems);
                }
                else if (Valuestore.MailVolumeFolders == "Inbox, Sent Items and Custom Folders")
                {
                    folderKinds.Add(WellKnownFolderName.Inbox);
                    folderKinds.Add(WellKnownFolderName.SentItems);
                    folderKinds.Add(WellKnownFolderName.MsgFolderRoot);
                }
                else
                {
                    folderKinds.Add(WellKnownFolderName.Inbox);
                    folderKinds.Add(WellKnownFolderName.SentItems);
                }

				// GetRequiredDate returns at most one entry, so the loop just copies it out. If
				// the option is not recognised the dictionary is empty, both bounds stay at now,
				// and dayDiff becomes 0.
				Dictionary<string, string[]> requiredDate = GetRequiredDate(Valuestore.MailItemDateOption);
				DateTime startdate = DateTime.Now;
				DateTime endDate = DateTime.Now;
				if (requiredDate.Count > 0)
				{
					foreach (KeyValuePair<string, string[]> dateRange in requiredDate)
					{
						// The key and value were produced by DateTime.ToString() under the current
						// culture, so parsing them back with CurrentCulture matches that format.
						startdate = Convert.ToDateTime(dateRange.Key, CultureInfo.CurrentCulture);
						endDate = Convert.ToDateTime(dateRange.Value[0], CultureInfo.CurrentCulture);
					}
				}
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        // With a real maximum set, the bar now shows blocks instead of the
                        // marquee.
                        progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
                        label1.Text = "Collecting report data...";
                    }));
                }
                else
                {
                    progressBar1.Style = ProgressBarStyle.Blocks;
                    label1.Text = "Collecting report data...";
                }
                int mailboxNumber = 1;
				string ObjectName = string.Empty;
				string MailboxName = string.Empty;
				string StatusDescription = string.Empty;
				string currentObject = "mailbox";
                if (Valuestore.RecipientCollection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> recipient in Valuestore.RecipientCollection)
                    {
                        // Once cancellation is pending, the remaining recipients are passed over
                        // without any EWS calls. The foreach still runs to its end.
                        if (!backgroundWorker1.CancellationPending)
                        {
                            // Key is the SMTP address used for impersonation. Value[0] is the
                            // display name written to every row.
                            ObjectName = recipient.Value[0];                            
                            MailboxName = recipient.Value[1];
                            string emailAddress = recipient.Key;
                            if (InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate ()
                                {
                                    label2.Text = string.Format("Current {0}: {1}", currentObject, ObjectName);
                                    label3.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailboxNumber, Valuestore.RecipientCollection.Count);
                                    progressBar1.Value = mailboxNumber;
                                }));
                            }
                            else
                            {
                                label2.Text = string.Format("Current {0}: {1}", currentObject, ObjectName);
                                label3.Text = string.Format("Processing {0}: {1} in {2}", currentObject, mailboxNumber, Valuestore.RecipientCollection.Count);
                                progressBar1.Value = mailboxNumber;
                            }

                            var impersonationSuccess = this.CheckImpersonation(Service, emailAddress);
                            // Reads back the id that CheckImpersonation set, because that method
                            // leaves the service pointing at the probed mailbox.
                            var impersonationAddress = Service.ImpersonatedUserId != null ? Service.ImpersonatedUserId.Id : "";
                            // On success the id and anchor header are set again for this mailbox.
                            // On failure impersonation is cleared, and any mailbox but the
                            // signed-in account's own is skipped rather than counted as it.
                            if (impersonationSuccess)
                            {
                                Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, impersonationAddress);
                                try
                                {
                                    Service.HttpHeaders.Remove("X-AnchorMailbox");
                                    Service.HttpHeaders.Add("X-AnchorMailbox", impersonationAddress);
                                }
                                catch { }
                            }
                            else
                            {
                                Service.ImpersonatedUserId = null;
                                if (!string.Equals(emailAddress, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // A skipped mailbox still advances the counter, so later
                                    // progress values stay aligned with the position in the
                                    // collection.
                                    mailboxNumber++;
                                    continue;
                                }
                            }
                            // Whole days between the range bounds. For a Sunday 00:00:00 to
                            // Saturday 23:59:59 week this is 6, and the i <= dayDiff loop in
                            // GetFolderCountsforMailbox then produces up to 7 day rows.
                            long dayDiff = DateAndTime.DateDiff(DateInterval.Day, startdate, endDate);
							foreach (WellKnownFolderName folderKind in folderKinds)
							{
								StartDate = startdate;

                                // The property definitions are added to the folder property set so
                                // that each found subfolder carries this string value. It is read
                                // with TryGetProperty and passed on as the folder path.
                                ExtendedPropertyDefinition folderPath = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
                                PropertySet propertys = new PropertySet(BasePropertySet.FirstClassProperties);
                                propertys.Add(folderPath);

                                if (folderKind != WellKnownFolderName.MsgFolderRoot)
                                {
                                    folder = Folder.Bind(Service, folderKind);
                                    // An empty path makes GetFolderCountsforMailbox use a
                                    // backslash followed by the display name.
                                    GetFolderCountsforMailbox(folder, dayDiff, recipient, searchFilters, startdate, endDate, "", reportTableName);
                                    
                                    // Subfolders of Inbox and Sent Items are searched only when
                                    // the root is not also in the list. When the root is listed,
                                    // the root branch already covers those subfolders, and
                                    // searching them here would count them twice.
                                    if (Valuestore.IncludeMailVolumeSubfolders && !folderKinds.Contains(WellKnownFolderName.MsgFolderRoot))
                                    {
                                        // A page size of int.MaxValue asks for every folder in one
                                        // FindFolders call, with a deep traversal across all
                                        // levels.
                                        FolderView folderView = new FolderView(int.MaxValue);
                                        folderView.Traversal = FolderTraversal.Deep;

                                        folderView.PropertySet = propertys;
                                        FindFoldersResults subfolders = Service.FindFolders(folderKind, folderView);

                                        foreach (Folder subfolder in subfolders.Folders)
                                        {
                                            object folderpathpro = null;
                                            subfolder.TryGetProperty(folderPath, out folderpathpro);
                                            // If the property is absent the path is null, and the
                                            // callee falls back to a backslash followed by the
                                            // display name.
                                            string subfolderPath = (string)folderpathpro;
                                            GetFolderCountsforMailbox(subfolder, dayDiff, recipient, searchFilters, startdate, endDate, subfolderPath, reportTableName);
                                        }
                                    }
                                }
                                else
                                {
                                    // Root children are filtered to those whose boolean extended
                                    // property equals false. The result is then narrowed by
                                    // display name against skippedFolderNames.
                                    ExtendedPropertyDefinition extendedPropertyDefinition = new ExtendedPropertyDefinition(4340, MapiPropertyType.Boolean);
                                    FolderView folderView = new FolderView(int.MaxValue);
                                    // Without the subfolder option, only the direct children of
                                    // the root are returned. With it, the traversal goes to every
                                    // depth.
                                    if (Valuestore.IncludeMailVolumeSubfolders)
                                    {
                                        folderView.Traversal = FolderTraversal.Deep;
                                    }

                                    folderView.PropertySet = propertys;
                                    FindFoldersResults rootSubfolders = Service.FindFolders(folderKind, new SearchFilter.IsEqualTo(extendedPropertyDefinition, false), folderView);
                                    foreach (Folder subfolder in rootSubfolders.Folders )
                                    {
                                        if (!skippedFolderNames.Contains(subfolder.DisplayName.ToLower()))
                                        {
                                                object folderpathpro = null;
                                                subfolder.TryGetProperty(folderPath, out folderpathpro);
                                                string subfolderPath = (string)folderpathpro;
                                                GetFolderCountsforMailbox(subfolder, dayDiff, recipient, searchFilters, startdate, endDate, subfolderPath, reportTableName);
                                        }
                                    }
                                }
							}
							// Counted here only for processed mailboxes. The skip path above
							// increments it before its continue.
							mailboxNumber++;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolders", ex.Message);
			}
		}

		/// <summary>
		/// Counts one folder for one mailbox and writes the result to TableName before returning:
		/// one row per day with 24 hour columns and a total. The value passed as dayDiff is a
		/// whole-day count.
		/// </summary>
		private void GetFolderCountsforMailbox(Folder folder, long dayDiff, KeyValuePair<string, string[]> mailbox, List<SearchFilter> AndDateRangeFilters, DateTime StartDate, DateTime EndDate, string FolderPath, string TableName)
		{
			// The work is ordered as follows: build the empty table, fetch every matching item
			// page by page, group the items into day and hour rows, and then, in finally, write
			// the table to the database. Because of the finally block, whatever rows were built
			// are written even if a later step throws.
			try
			{
				dt = new DataTable();
				CreateColumns(dt);
				DataRow dataRow;
				object collectionDate = null;
				try
				{
					// The text is formatted with the invariant culture and then converted through
					// ConvertValueToDbtype, which yields a yyyy-MM-dd HH:mm:ss string. For
					// example, a time of 14:07:09 ends up as the same date followed by 14:07:09 in
					// that layout. If the conversion throws, the value stays null.
					collectionDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
				}
				catch
				{
				}
                if (string.IsNullOrEmpty(FolderPath))
                {
                    FolderPath = string.Format(@"\{0}", folder.DisplayName);
                }
                // The incoming list is replaced, not appended to. The caller's shared list
                // therefore never grows, and each folder gets exactly the two date bounds.
                AndDateRangeFilters = new List<SearchFilter>();
                List<Item> foldersItems = new List<Item>();
                // Both bounds are inclusive on DateTimeReceived. The end from GetRequiredDate is
                // 23:59:59, so the last second of the range is included.
                SearchFilter firstPeriodFilter = new SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.DateTimeReceived, StartDate);
                SearchFilter secondPeriodFilter = new SearchFilter.IsLessThanOrEqualTo(ItemSchema.DateTimeReceived, EndDate);
                AndDateRangeFilters.Add(firstPeriodFilter);
                AndDateRangeFilters.Add(secondPeriodFilter);
                SearchFilter period = new SearchFilter.SearchFilterCollection(LogicalOperator.And, AndDateRangeFilters);

                try
                {


                    int Page = 0;
                    int PageSize = 100;
                    FindItemsResults<Item> items = null;
                    try
                    {
                        bool moreItems = true;
                        while (moreItems)
                        {
                            // The second argument is an item offset. Page moves 0, 100, 200 and so
                            // on, and the loop stops when the server reports that no more items
                            // are available.
                            ItemView view = new ItemView(PageSize, Page);
                            items = folder.FindItems(period, view);
                            // Items from every page are kept in memory, then grouped locally. If a
                            // later page throws, the items already gathered are still counted
                            // below.
                            foldersItems.AddRange(items.Items);
                            if (!items.MoreAvailable)
                            {
                                moreItems = false;
                                continue;
                            }
                            if (moreItems)
                            {
                                Page += PageSize;
                            }
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolder - RootFolderCounts", e.Message);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolder - RootFolderCounts", ex.Message);
                }

                // Builds one row per day starting at the range start. StartDate here is the
                // parameter, which is advanced by one day at the end of each pass.
                for (int i = 0; i <= dayDiff; i++)
				{
					DateTime StartDateTime = StartDate;
					// Each hour window runs from :00:00 to :59:59. The next window starts one
					// second after the previous end, so for a day starting at 00:00:00, j = 0
					// covers 00:00:00–00:59:59 and j = 1 covers 01:00:00–01:59:59.
					DateTime Starting_EndTime = StartDateTime.AddMinutes(59.0).AddSeconds(59.0);
					try
					{
						dataRow = dt.NewRow();
						dataRow["Display Name"] = mailbox.Value[0];
						dataRow["E-mail Address"] = mailbox.Key;
						dataRow["Folder Path"] = FolderPath;
						dataRow["Folder Name"] = folder.DisplayName;
						dataRow["Date"] = StartDate.ToShortDateString();
						int totalCount = 0;
						for (int j = 0; j <= 23; j++)
						{
							int hourCount = 0;
							// An item counts for hour j only if its received hour equals j and its
							// time falls inside the current window. Both tests agree when the day
							// starts at midnight, as the ranges from GetRequiredDate do.
							hourCount = (from item in foldersItems.Cast<Item>()
								where item.DateTimeReceived.Hour == j && item.DateTimeReceived >= StartDateTime && item.DateTimeReceived <= Starting_EndTime
								select item).Count();
							StartDateTime = Starting_EndTime.AddSeconds(1.0);
							Starting_EndTime = StartDateTime.AddMinutes(59.0).AddSeconds(59.0);
							// j = 0 gives "H1", which GetColumnName maps to "00:00 to 00:59"; j =
							// 23 gives "H24".
							string Hour = string.Format("H{0}", (j + 1)); 
							string columnName = GetColumnName(Hour);
							dataRow[columnName] = hourCount.ToString();
							totalCount += hourCount;
						}
						dataRow["Total Count"] = totalCount;
						dataRow["SessionIndex"] = sessionIndex;
						dataRow["CurrentDate"] = collectionDate;
						dt.Rows.Add(dataRow);
					}
					catch (Exception ex)
					{
						ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolder - RootFolderCounts", ex.Message);
					}
					StartDate = StartDate.AddDays(1.0);
					// Stops once the next day starts after the current time. For "this week" on a
					// Wednesday afternoon, rows run Sunday to Wednesday; Thursday 00:00 is later
					// than now, so the loop ends with 4 rows.
					if (StartDate > DateTime.Now)
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetItemCountsForMailbox()", ex.Message);
			}
			finally
			{
				try
				{
					// DBType 1 bulk-copies to SQL Server, and only when rows exist. DBType 0
					// inserts row by row into Access through OleDb. Any other value inserts into
					// SQLite. Both row-by-row paths read the dt field directly.
					if (Valuestore.DBType == 1)
					{
                        if (dt.Rows.Count > 0)
                        {
                            SqlCopy(TableName, dt, connection);
                        }
					}
					else if (Valuestore.DBType == 0)
					{
						LoadInMdb(oledbconn, TableName);
					}
					else
					{
						LoadInSQlite(Sqliteconn, TableName);
					}
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetDistributionGroupEmail", "SqlCopy-Method " + ex.Message);
				}
				try
				{
					// Clearing and nulling the shared table means each folder starts from an empty
					// table, with no rows left over from the last one.
					dt.Rows.Clear();
					dt = null;
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetMailboxFolder - RootFolderCounts", ex.Message);
				}
			}
		}

		/// <summary>
		/// Defines 32 string-typed columns: 5 identity columns, 24 hour buckets, then total,
		/// session and collection time. The insert helpers list columns in this order, and
		/// SqlBulkCopy without column mappings matches columns by position, so the order must match
		/// the destination table.
		/// </summary>
		public void CreateColumns(DataTable dt)
		{
			try
			{
				dt.Columns.Add("Display Name");
				dt.Columns.Add("E-mail Address");
				dt.Columns.Add("Folder Path");
				dt.Columns.Add("Folder Name");
				dt.Columns.Add("Date");
				dt.Columns.Add("00:00 to 00:59");
				dt.Columns.Add("01:00 to 01:59");
				dt.Columns.Add("02:00 to 02:59");
				dt.Columns.Add("03:00 to 03:59");
				dt.Columns.Add("04:00 to 04:59");
				dt.Columns.Add("05:00 to 05:59");
				dt.Columns.Add("06:00 to 06:59");
				dt.Columns.Add("07:00 to 07:59");
				dt.Columns.Add("08:00 to 08:59");
				dt.Columns.Add("09:00 to 09:59");
				dt.Columns.Add("10:00 to 10:59");
				dt.Columns.Add("11:00 to 11:59");
				dt.Columns.Add("12:00 to 12:59");
				dt.Columns.Add("13:00 to 13:59");
				dt.Columns.Add("14:00 to 14:59");
				dt.Columns.Add("15:00 to 15:59");
				dt.Columns.Add("16:00 to 16:59");
				dt.Columns.Add("17:00 to 17:59");
				dt.Columns.Add("18:00 to 18:59");
				dt.Columns.Add("19:00 to 19:59");
				dt.Columns.Add("20:00 to 20:59");
				dt.Columns.Add("21:00 to 21:59");
				dt.Columns.Add("22:00 to 22:59");
				dt.Columns.Add("23:00 to 23:59");
				dt.Columns.Add("Total Count");
				dt.Columns.Add("SessionIndex");
				dt.Columns.Add("CurrentDate");
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "CreateColumns", ex.Message);
			}
		}

		/// <summary>
		/// Turns a range option into text in the form "start to end", with each part formatted as
		/// MM/dd/yyyy HH:mm:ss at midnight. "yesterday" and "today" return a single date with no
		/// separator. Options are compared in lower case.
		/// </summary>
		public string GetDateRange(string dtrange)
		{
			string result = string.Empty;
			switch (dtrange.ToLower())
			{
			case "yesterday":
				result = DateTime.Now.AddDays(-1.0).Date.ToString("MM/dd/yyyy HH:mm:ss");
				break;
			case "today":
				result = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
				break;
			case "in the last 7 days":
			{
				// Today minus 6 days through today gives 7 calendar days, today included.
				DateTime rangeStart = DateTime.Now.AddDays(-6.0);
				result = string.Format("{0} to {1}", rangeStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss"));
				break;
			}
			case "last week":
			{
				// Weeks start on Sunday. The loop walks back from today to this week's Sunday,
				// which may be today itself.
				DayOfWeek firstDayOfWeek = DayOfWeek.Sunday;
				DateTime weekStart = DateTime.Today;
				while (weekStart.DayOfWeek != firstDayOfWeek)
				{
					weekStart = weekStart.AddDays(-1.0);
				}
				// Last week runs from the Sunday before this week's Sunday through the Saturday
				// just before it.
				DateTime rangeStart = weekStart.AddDays(-7.0);
				DateTime rangeEnd = weekStart.AddDays(-1.0);
				result = string.Format("{0} to {1}", rangeStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), rangeEnd.Date.ToString("MM/dd/yyyy HH:mm:ss"));
				break;
			}
			case "this week":
			{
				DayOfWeek dayOfWeek = DayOfWeek.Sunday;
				DateTime rangeStart = DateTime.Today;
				while (rangeStart.DayOfWeek != dayOfWeek)
				{
					rangeStart = rangeStart.AddDays(-1.0);
				}
				DateTime rangeEnd = rangeStart.AddDays(6.0);
				result = string.Format("{0} to {1}", rangeStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), rangeEnd.Date.ToString("MM/dd/yyyy HH:mm:ss"));
				break;
			}
			case "last month":
			{
				DateTime lastMonth = DateTime.Now.AddMonths(-1);
				DateTime rangeStart = new DateTime(lastMonth.Year, lastMonth.Month, 1);
				// DaysInMonth supplies the last day, so leap-year February and 30-day months end
				// correctly.
				DateTime rangeEnd = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
				result = string.Format("{0} to {1}", rangeStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), rangeEnd.Date.ToString("MM/dd/yyyy HH:mm:ss"));
				break;
			}
			case "this month":
			{
				DateTime rangeStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
				DateTime rangeEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
				result = string.Format("{0} to {1}", rangeStart.Date.ToString("MM/dd/yyyy HH:mm:ss"), rangeEnd.Date.ToString("MM/dd/yyyy HH:mm:ss"));
				break;
			}
			default:
				// This branch is never reached from GetRequiredDate, which returns early for any
				// option it does not list.
				result = DateTime.Now.ToString();
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns a dictionary with one entry whose key is the range start and whose value holds
		/// the end at 23:59:59. Both are stored as current-culture DateTime strings. An
		/// unrecognised option yields an empty dictionary. A null option throws inside the try, is
		/// logged, and also yields an empty dictionary.
		/// </summary>
		public Dictionary<string, string[]> GetRequiredDate(string DateRangeValues)
		{
			Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
			try
			{
				if (DateRangeValues.ToLower() == "today")
				{
					DateTime rangeStart = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
					// The single date from GetDateRange is midnight, so adding 23:59 and then 59
					// seconds gives the last second of that same day.
					DateTime lastMinute = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else if (DateRangeValues.ToLower() == "yesterday")
				{
					DateTime rangeStart = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(GetDateRange(DateRangeValues), CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else if (DateRangeValues.ToLower() == "in the last 7 days")
				{
					// Splitting on "to" with RemoveEmptyEntries leaves two parts with surrounding
					// spaces, which DateTime.Parse accepts. The end part is then moved to 23:59:59
					// of its own day.
					string[] rangeParts = GetDateRange(DateRangeValues).Split(new string[1] { "to" }, StringSplitOptions.RemoveEmptyEntries);
					DateTime rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else if (DateRangeValues.ToLower() == "this week")
				{
					string[] rangeParts = GetDateRange(DateRangeValues).Split(new string[1] { "to" }, StringSplitOptions.RemoveEmptyEntries);
					DateTime rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else if (DateRangeValues.ToLower() == "last week")
				{
					string[] rangeParts = GetDateRange(DateRangeValues).Split(new string[1] { "to" }, StringSplitOptions.RemoveEmptyEntries);
					DateTime rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else if (DateRangeValues.ToLower() == "this month")
				{
					string[] rangeParts = GetDateRange(DateRangeValues).Split(new string[1] { "to" }, StringSplitOptions.RemoveEmptyEntries);
					DateTime rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
				else
				{
					if (!(DateRangeValues.ToLower() == "last month"))
					{
						return dictionary;
					}
					string[] rangeParts = GetDateRange(DateRangeValues).Split(new string[1] { "to" }, StringSplitOptions.RemoveEmptyEntries);
					DateTime rangeStart = DateTime.Parse(rangeParts[0], CultureInfo.InvariantCulture);
					DateTime lastMinute = DateTime.Parse(rangeParts[1], CultureInfo.InvariantCulture).AddHours(23.0).AddMinutes(59.0);
					DateTime rangeEnd = lastMinute.AddSeconds(59.0);
					dictionary.Add(rangeStart.ToString(), new string[1] { rangeEnd.ToString() });
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetRequiredDate()", ex.Message);
				return dictionary;
			}
			return dictionary;
		}

		/// <summary>
		/// Sets sessionIndex to the table's highest SessionIndex plus one, and reads the latest
		/// CurrentDate into dateCollectionTime. On an empty table the MAX query returns DBNull, the
		/// cast or parse throws, and sessionIndex stays at 1. Only the OleDb path logs those
		/// failures.
		/// </summary>
		public void GetSessionIndex(string TableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, short dbType)
		{
			try
			{
				sessionIndex = 1;
				// DBType 0 reads the Access table through the connection parameter, DBType 1 reads
				// the dbo table on SQL Server, and any other value reads the Sqliteconn field.
				if (dbType == 0)
				{
					using (OleDbCommand maxSessionCommand = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), oledbconn))
					{
						try
						{
							sessionIndex = (int)maxSessionCommand.ExecuteScalar();
							sessionIndex++;
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", ex.Message);
						}
					}
					using (OleDbCommand maxDateCommand = new OleDbCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), oledbconn))
					{
						try
						{
							dateCollectionTime = (DateTime)maxDateCommand.ExecuteScalar();
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", ex.Message);
						}
					}
					return;
				}
				if (dbType == 1)
				{
					using (SqlCommand maxSessionCommand = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
					{
						try
						{
							sessionIndex = (int)maxSessionCommand.ExecuteScalar();
							sessionIndex++;
						}
						catch
						{
						}
					}
					using (SqlCommand maxDateCommand = new SqlCommand(string.Format("SELECT Max([CurrentDate]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
					{
						try
						{
							dateCollectionTime = (DateTime)maxDateCommand.ExecuteScalar();
						}
						catch
						{
						}
					}
					return;
				}
				using (SQLiteCommand maxSessionCommand = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), Sqliteconn))
				{
					try
					{
						// The SQLite scalar is parsed from its text form, because it may come back
						// as a non-Int32 type that a direct cast would reject.
						sessionIndex = int.Parse(maxSessionCommand.ExecuteScalar().ToString());
						sessionIndex++;
					}
					catch
					{
					}
				}
				using (SQLiteCommand maxDateCommand = new SQLiteCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", TableName), Sqliteconn))
				{
					try
					{
						dateCollectionTime = DateTime.Parse(maxDateCommand.ExecuteScalar().ToString());
					}
					catch
					{
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "GetSessionIndex()", ex.Message);
			}
		}

		/// <summary>
		/// Inserts each row of the dt field with its own INSERT command. A row that fails is logged
		/// and skipped, and the other rows are still attempted. No transaction is used, so rows
		/// before a failure stay written.
		/// </summary>
		private void LoadInMdb(OleDbConnection oledbconn, string TableName)
		{
			foreach (DataRow row in dt.Rows)
			{
				try
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(string.Format("INSERT INTO [{0}] ", TableName));
					stringBuilder.Append("(");
					DataColumnCollection columns = dt.Columns;
					foreach (DataColumn column in columns)
					{
						try
						{
							stringBuilder.Append(string.Format("[{0}], ", column.ColumnName));
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
						}
					}
					// Removes the trailing comma and leaves one space before the closing
					// parenthesis. For example, "[A], [B], " becomes "[A], [B] ".
					stringBuilder.Remove(stringBuilder.Length - 2, 1);
					stringBuilder.Append(")");
					stringBuilder.Append(" VALUES (");
					OleDbCommand oleDbCommand = new OleDbCommand();
					DataColumnCollection columns2 = dt.Columns;
					foreach (DataColumn column in columns2)
					{
						// An empty cell is stored as DBNull rather than an empty string.
						string cellValue = row[column.ColumnName].ToString();
						if (cellValue == "")
						{
							cellValue = null;
						}
						// OleDb binds "?" markers by position, so the parameters must be added in
						// the same column order as the markers.
						stringBuilder.Append("?, ");
						oleDbCommand.Parameters.AddWithValue("@p" + oleDbCommand.Parameters.Count, (object)cellValue ?? DBNull.Value);
					}
					stringBuilder.Remove(stringBuilder.Length - 2, 1);
					string insertQuery = stringBuilder.Append(")").ToString();
					// Collapses doubled brackets, which would appear if a column name already
					// carried its own brackets.
					if (insertQuery.ToLower().Contains("[["))
					{
						insertQuery = insertQuery.Replace("[[", "[");
					}
					if (insertQuery.ToLower().Contains("]]"))
					{
						insertQuery = insertQuery.Replace("]]", "]");
					}
					oleDbCommand.CommandText = insertQuery;
					oleDbCommand.Connection = oledbconn;
					oleDbCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "loadinmdb", ex.Message);
				}
			}
		}

		private void LoadInSQlite(SQLiteConnection oledbconn, string TableName)
		{
			foreach (DataRow row in dt.Rows)
			{
				try
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(string.Format("INSERT INTO [{0}] ", TableName));
					stringBuilder.Append("(");
					DataColumnCollection columns = dt.Columns;
					foreach (DataColumn column in columns)
					{
						try
						{
							stringBuilder.Append(string.Format("[{0}], ", column.ColumnName));
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "PerformSelectedOperation_Update", ex.Message);
						}
					}
					stringBuilder.Remove(stringBuilder.Length - 2, 1);
					stringBuilder.Append(")");
					stringBuilder.Append(" VALUES (");
					SQLiteCommand sqliteCommand = new SQLiteCommand();
					DataColumnCollection columns2 = dt.Columns;
					foreach (DataColumn column in columns2)
					{
						string cellValue = row[column.ColumnName].ToString();
						if (cellValue == "")
						{
							cellValue = null;
						}
						string parameterName = "@p" + sqliteCommand.Parameters.Count;
						stringBuilder.Append(string.Format("{0}, ", parameterName));
						sqliteCommand.Parameters.AddWithValue(parameterName, (object)cellValue ?? DBNull.Value);
					}
					stringBuilder.Remove(stringBuilder.Length - 2, 1);
					string insertQuery = stringBuilder.Append(")").ToString();
					if (insertQuery.ToLower().Contains("[["))
					{
						insertQuery = insertQuery.Replace("[[", "[");
					}
					if (insertQuery.ToLower().Contains("]]"))
					{
						insertQuery = insertQuery.Replace("]]", "]");
					}
					sqliteCommand.CommandText = insertQuery;
					sqliteCommand.Connection = oledbconn;
					sqliteCommand.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "loadinsqlite", ex.Message);
				}
			}
		}

		/// <summary>
		/// Copies the whole table in batches of 50 rows. A SqlException is logged by the inner
		/// handler, and any other failure by the outer one. Rows from batches already sent are not
		/// rolled back by this method.
		/// </summary>
		private void SqlCopy(string DestinationTableName, DataTable SourceDatatable, SqlConnection Connection)
		{
			try
			{
				SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(Connection);
				sqlBulkCopy.BatchSize = 50;
                sqlBulkCopy.DestinationTableName = DestinationTableName;
                try
				{
					sqlBulkCopy.WriteToServer(SourceDatatable);
				}
				catch (SqlException ex)
				{
					ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "SqlCopy", "Inside Sql Bulk Copy" + ex.Message);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "SqlCopy", ex.Message);
			}
		}

		/// <summary>
		/// Maps "H1" through "H24" to the hour column headings. Any other input returns an empty
		/// string.
		/// </summary>
		private string GetColumnName(string Hour)
		{
			string result = string.Empty;
			try
			{
				switch (Hour)
				{
				case "H1":
					result = "00:00 to 00:59";
					break;
				case "H2":
					result = "01:00 to 01:59";
					break;
				case "H3":
					result = "02:00 to 02:59";
					break;
				case "H4":
					result = "03:00 to 03:59";
					break;
				case "H5":
					result = "04:00 to 04:59";
					break;
				case "H6":
					result = "05:00 to 05:59";
					break;
				case "H7":
					result = "06:00 to 06:59";
					break;
				case "H8":
					result = "07:00 to 07:59";
					break;
				case "H9":
					result = "08:00 to 08:59";
					break;
				case "H10":
					result = "09:00 to 09:59";
					break;
				case "H11":
					result = "10:00 to 10:59";
					break;
				case "H12":
					result = "11:00 to 11:59";
					break;
				case "H13":
					result = "12:00 to 12:59";
					break;
				case "H14":
					result = "13:00 to 13:59";
					break;
				case "H15":
					result = "14:00 to 14:59";
					break;
				case "H16":
					result = "15:00 to 15:59";
					break;
				case "H17":
					result = "16:00 to 16:59";
					break;
				case "H18":
					result = "17:00 to 17:59";
					break;
				case "H19":
					result = "18:00 to 18:59";
					break;
				case "H20":
					result = "19:00 to 19:59";
					break;
				case "H21":
					result = "20:00 to 20:59";
					break;
				case "H22":
					result = "21:00 to 21:59";
					break;
				case "H23":
					result = "22:00 to 22:59";
					break;
				case "H24":
					result = "23:00 to 23:59";
					break;
				default:
					result = "";
					break;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "GetColumnName", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Converts a value according to a .NET type name. It is called in this file only for
		/// System.DateTime, which turns invariant-culture date text into a "yyyy-MM-dd HH:mm:ss"
		/// string. If parsing fails, the error is logged and the value is returned as it was before
		/// the switch.
		/// </summary>
		private object ConvertValueToDbtype(object fieldValue, string dbfldType)
		{
			try
			{
				// For System.String input, single quotes are doubled first, so "O'Neil" becomes
				// "O''Neil" before the default branch wraps it in quotes.
				if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
				{
					fieldValue = fieldValue.ToString().Replace("'", "''");
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
			}
			object result = fieldValue;
			try
			{
				switch (dbfldType)
				{
				case "System.Int64":
					if (fieldValue == null)
					{
						result = SqlInt64.Null;
					}
					else
					{
						// Commas and dots are both removed before parsing, so "1,234" becomes
						// 1234.
						if (fieldValue.ToString().Contains(","))
						{
							fieldValue = fieldValue.ToString().Replace(",", "");
						}
						if (fieldValue.ToString().Contains("."))
						{
							fieldValue = fieldValue.ToString().Replace(".", "");
						}
						result = long.Parse(fieldValue.ToString());
					}
					break;
				case "System.Byte[]":
					if (fieldValue == null)
					{
						result = SqlBytes.Null;
					}
					else
					{
						// The text's ASCII bytes are returned as a quoted hex string, so "AB"
						// becomes '4142'.
						result = Encoding.ASCII.GetBytes(fieldValue.ToString());
						result = string.Format("'{0}'", BitConverter.ToString((byte[])result).Replace("-", ""));
					}
					break;
				case "System.Boolean":
					if (fieldValue == null)
					{
						result = SqlBoolean.Null;
					}
					else
					{
						// "yes"/"1" become true and "no"/"0" become false, compared in lower case.
						// Any other text goes straight to bool.Parse.
						if (fieldValue.ToString().ToLower() == "yes")
						{
							fieldValue = "true";
						}
						if (fieldValue.ToString().ToLower() == "no")
						{
							fieldValue = "false";
						}
						if (fieldValue.ToString().ToLower() == "1")
						{
							fieldValue = "true";
						}
						if (fieldValue.ToString().ToLower() == "0")
						{
							fieldValue = "false";
						}
						result = bool.Parse(fieldValue.ToString());
					}
					break;
				case "System.DateTime":
					// A null DateTime is returned as null, with no Sql null value, unlike the
					// other cases.
					if (fieldValue != null)
					{
						result = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
						result = $"{result}";
					}
					break;
				case "System.DateTimeOffset":
					if (fieldValue == null)
					{
						result = SqlDateTime.Null;
					}
					else
					{
						result = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
						result = $"{result}";
					}
					break;
				case "System.Decimal":
					if (fieldValue == null)
					{
						result = SqlDecimal.Null;
					}
					else
					{
						if (fieldValue.ToString().Contains(","))
						{
							fieldValue = fieldValue.ToString().Replace(",", "");
						}
						result = decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
					}
					break;
				case "System.Double":
					if (fieldValue == null)
					{
						result = SqlDouble.Null;
					}
					else
					{
						if (fieldValue.ToString().Contains(","))
						{
							fieldValue = fieldValue.ToString().Replace(",", "");
						}
						result = double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
					}
					break;
				case "System.Int32":
					if (fieldValue == null)
					{
						result = SqlInt32.Null;
					}
					else
					{
						if (fieldValue.ToString().Contains(","))
						{
							fieldValue = fieldValue.ToString().Replace(",", "");
						}
						if (fieldValue.ToString().Contains("."))
						{
							fieldValue = fieldValue.ToString().Replace(".", "");
						}
						result = int.Parse(fieldValue.ToString());
					}
					break;
				case "System.Single":
					if (fieldValue == null)
					{
						result = SqlSingle.Null;
					}
					else
					{
						result = float.Parse(fieldValue.ToString());
						result = $"{result}";
					}
					break;
				case "System.Int16":
					if (fieldValue == null)
					{
						result = SqlInt16.Null;
					}
					else
					{
						if (fieldValue.ToString().Contains(","))
						{
							fieldValue = fieldValue.ToString().Replace(",", "");
						}
						if (fieldValue.ToString().Contains("."))
						{
							fieldValue = fieldValue.ToString().Replace(".", "");
						}
						result = short.Parse(fieldValue.ToString());
					}
					break;
				case "System.TimeSpan":
					if (fieldValue == null)
					{
						result = TimeSpan.Zero;
					}
					else
					{
						result = TimeSpan.Parse(fieldValue.ToString());
						result = string.Format("'{0}'", result);
					}
					break;
				case "System.Byte":
					if (fieldValue == null)
					{
						result = SqlByte.Null;
					}
					else
					{
						result = byte.Parse(fieldValue.ToString());
						result = string.Format("'{0}'", result);
					}
					break;
				case "System.Guid":
					if (fieldValue == null)
					{
						result = SqlGuid.Null;
					}
					else
					{
						result = Guid.Parse(fieldValue.ToString());
						result = string.Format("'{0}'", result);
					}
					break;
				default:
					if (fieldValue == null)
					{
						result = SqlString.Null;
					}
					else
					{
						result = fieldValue;
						result = string.Format("'{0}'", result);
					}
					break;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "ConvertValueToDbType", ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Returns true for every URL passed in.
		/// </summary>
		private static bool RedirectionUrlValidationCallback(string redirectionUrl)
		{
			return true;
		}
		/// <summary>
		/// Accepts a server certificate only when the SSL policy check reports no errors.
		/// </summary>
		private bool Validate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors ssPolicy)
		{
			return ssPolicy == SslPolicyErrors.None;
		}

		/// <summary>
		/// Takes the system default proxy. If it has an address, the proxy gets the current user's
		/// default network credentials, and the same settings also replace
		/// WebRequest.DefaultWebProxy for the process. With no address, the proxy is returned
		/// unchanged.
		/// </summary>
		private static WebProxy setProxy()
		{
			WebProxy webProxy = WebProxy.GetDefaultProxy();
			try
			{
				if (webProxy.Address != null)
				{
					webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					WebRequest.DefaultWebProxy = new WebProxy(webProxy.Address, webProxy.BypassProxyOnLocal, webProxy.BypassList, webProxy.Credentials);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "setProxy()", ex.Message);
			}
			return webProxy;
		}

		/// <summary>
		/// Points the service at the given mailbox and probes it by binding that mailbox's Junk
		/// Email folder. A successful bind means impersonation works. On failure the id is left
		/// set, and the caller clears it.
		/// </summary>
		private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
		{
			try
			{
				exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
				try
				{
					// The anchor header is removed before it is added, so a value from the
					// previous mailbox cannot clash with this one. Any error here is ignored.
					exchgService.HttpHeaders.Remove("X-AnchorMailbox");
					exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
				}
				catch
				{
				}

				Folder folder = Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "CheckImpersonation", ex.Message);
				ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmMailVolumeStatus", "CheckImpersonation", $"Application impersonation not assigned for the current user: {Valuestore.UserName}");
				return false;
			}
		}

		/// <summary>
		/// Disposes the designer container when disposing. The database connections and the
		/// runspace are not disposed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out three status labels, a Cancel button and a progress bar. It also wires the
		/// worker, which supports cancellation and progress reporting, to its three handlers, and
		/// hooks Load so the work starts when the dialog is shown.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label3 = new System.Windows.Forms.Label();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			base.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(0, 13);
			this.label1.TabIndex = 0;
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 37);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(0, 13);
			this.label2.TabIndex = 1;
			this.button1.Location = new System.Drawing.Point(141, 93);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Cancel";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(button1_Click);
			this.progressBar1.Location = new System.Drawing.Point(3, 77);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(351, 13);
			this.progressBar1.TabIndex = 3;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 60);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(0, 13);
			this.label3.TabIndex = 4;
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker1_DoWork);
			this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(356, 122);
			base.ControlBox = false;
			base.Controls.Add(this.label3);
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FrmMailVolumeStatus";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			base.Load += new System.EventHandler(FrmMailVolumeStatus_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
