using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExchangeMailExtractor;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using MailboxReceipentCollection = MailSuite.Support.TeamsReceipentCollection;

namespace Mail_Analytics
{
    /// <summary>
    /// The status window's start and its collection run: on load its worker collects the mail of
    /// the selected mailboxes (Valuestore.RecipientCollection) for the current report
    /// (Valuestore.ReportId / ReportCategory / ReportName) into the report database, then closes
    /// the window.
    /// </summary>
    public partial class FrmAnalyticsStatus : Form
    {
        AnalyticsDataCollection dataCollection = new AnalyticsDataCollection();
        ExchangeService exchangeService = new ExchangeService();
        ExchangeMail mailExtractor = new ExchangeMail();
        Runspace powerShellRunspace;
        SqlConnection connection;
        OleDbConnection oledbconn;
        SQLiteConnection sqliteconn;
        Stopwatch stopwatch = new Stopwatch();
        bool ProgressReport_Status;

        /// <summary>
        /// The object type of the response-time users (Valuestore.Userinboxconversationsummary)
        /// that this run collects, and the users the conversation report picked.
        /// </summary>
        string ReportObjectType = string.Empty;
        List<MailboxReceipentCollection> usercon = new List<MailboxReceipentCollection>();

        double MailboxOverallSizeinKB;
        int MailboxOverallCount;
        double TotalSizePercentage;
        double TotalCountPercentage;

        /// <summary>
        /// The response-time reports, by their ids and names (Getitemcollections tells them apart).
        /// </summary>
        static readonly List<string> ResponseTimeReports = new List<string> { "ResMBGenReports", "RespTimeSummary", "Resp_Time_Summary", "Response Time Summary for Mailbox", "ResponseTimeformailsfromExternalusers", "Response Time for mails from External users", "Response_Time_Shared_Mailbox_Summary", "Response Time Summary for Shared Mailbox", "ResponseTimeSummaryDistributionGroup", "Response Time Summary for Distribution Group" };

        public FrmAnalyticsStatus()
        {
            InitializeComponent();
        }

        public FrmAnalyticsStatus(List<MailboxReceipentCollection> users, string objectType) : this()
        {
            usercon = users ?? new List<MailboxReceipentCollection>();
            ReportObjectType = objectType;
        }

        /// <summary>
        /// Runs a change of the window's controls on its own thread.
        /// </summary>
        void ShowStatus(MethodInvoker change)
        {
            if (InvokeRequired)
                Invoke(change);
            else
                change();
        }

        private void FrmAnalyticsStatus_Load(object sender, EventArgs e)
        {
            ProgressReport_Status = true;
            NormeBex.MailboxCategory.blnCancel = false;
            stopwatch.Start();
            exportTimer.Start();
            bgWorker.RunWorkerAsync();
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Temp_bgWorker(sender, e).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Signs the EWS service in with the stored credentials, then runs the report: the
        /// response-time reports through Getconversationreportinbox, the reports that read mailbox
        /// statistics through Exchange Online PowerShell, every other one through a walk of the
        /// selected folders of each mailbox. Errors are logged, never thrown.
        /// </summary>
        public async System.Threading.Tasks.Task GetMailboxAnalyticsStatistics()
        {
            try
            {
                if (connection == null && oledbconn == null && sqliteconn == null)
                {
                    Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, Common.GetReportDataBaseName(Valuestore.TenantName, ""), out connection, out oledbconn, out sqliteconn, Valuestore.DBType, "", Valuestore.accessdblocation);
                }
                exchangeService.Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password);
                exchangeService.WebProxy = setProxy();
                exchangeService.Timeout = 300000;
                exchangeService.EnableScpLookup = false;
                exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                mailExtractor.Username = Valuestore.UserName;
                mailExtractor.password = Valuestore.Password;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.Servername = string.Empty;
                mailExtractor.GetInput();
                mailExtractor.Connect(exchangeService);

                if (ResponseTimeReports.Contains(Valuestore.ReportId) || ResponseTimeReports.Contains(Valuestore.ReportName))
                {
                    Getconversationreportinbox(mailExtractor, exchangeService);
                }
                else if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MA9" || Valuestore.ReportId == "MA10" || Valuestore.ReportId == "MAS2" || Valuestore.ReportId == "MA11" || Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    GetMailboxStatisticsReports();
                }
                else
                {
                    GetMailboxAnalyticsFolderDetails(mailExtractor);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsStatistics", ex.Message);
            }
            await System.Threading.Tasks.Task.FromResult(0);
        }

        /// <summary>
        /// Opens the Exchange Online session as every analytics run does: a new one without MFA
        /// (the "WildCard" option for the volume, size and growth reports), the kept MFA one
        /// otherwise.
        /// </summary>
        void OpenPowerShellRunspace(string option)
        {
            Valuestore.Url = "https://outlook.office365.com/powershell-liveid/";
            if (!Valuestore.UseMFA)
            {
                if (powerShellRunspace == null || powerShellRunspace.RunspaceStateInfo.State != RunspaceState.Opened)
                {
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, null, option);
                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        powerShellRunspace.Open();
                    }
                }
            }
            else
            {
                string mfaMessage = string.Empty;
                if (Valuestore.RegularRunspace == null)
                {
                    Common.ConnectToMFA(ref mfaMessage, out powerShellRunspace, "");
                    Valuestore.RegularRunspace = powerShellRunspace;
                }
                else
                {
                    powerShellRunspace = Valuestore.RegularRunspace;
                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        Common.ConnectToMFA(ref mfaMessage, out powerShellRunspace, "");
                        Valuestore.RegularRunspace = powerShellRunspace;
                    }
                }
            }
        }

        void ClosePowerShellRunspace()
        {
            if (!Valuestore.UseMFA && powerShellRunspace != null)
            {
                powerShellRunspace.Dispose();
                powerShellRunspace = null;
            }
        }

        /// <summary>
        /// The top users, top senders and receivers and the growth reports read mailbox statistics
        /// through PowerShell: the mailboxes a page of 100 at a time (Get-Mailbox), the growth once.
        /// </summary>
        void GetMailboxStatisticsReports()
        {
            try
            {
                if (Valuestore.ReportCategory == "lstMailVolumeReport" || Valuestore.ReportCategory == "lstMailSizeReport" || Valuestore.ReportCategory == "lstMailGrowthReport")
                    OpenPowerShellRunspace("WildCard");
                else
                    OpenPowerShellRunspace("");
                if (Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    dataCollection.AnalyticsUserGrowthReport(Valuestore.UserName, Valuestore.Password, powerShellRunspace, connection, oledbconn, sqliteconn, Valuestore.ReportId, User_Control.GrowthChartDisplay.blnSharedMailbox);
                    return;
                }
                for (int skip = 0; ; skip += 100)
                {
                    PowerShell ps = PowerShell.Create().AddScript(string.Format("Get-Mailbox -ResultSize Unlimited | Select-Object -Skip {0} -First 100", skip));
                    ps.Runspace = powerShellRunspace;
                    Collection<PSObject> mailboxResults = ps.Invoke();
                    ps.Dispose();
                    if (mailboxResults.Count == 0 || NormeBex.MailboxCategory.blnCancel)
                        break;
                    if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MAS2")
                        dataCollection.TopUsersbyMailCountandSizeReport(mailboxResults, powerShellRunspace, connection, oledbconn, sqliteconn);
                    else
                        dataCollection.TopSendersReceiversbyMailCountReport(mailboxResults, powerShellRunspace, connection, oledbconn, sqliteconn);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatisticsReports", ex.Message);
            }
            finally
            {
                ClosePowerShellRunspace();
            }
        }

        /// <summary>
        /// Walks the selected folders (Valuestore.lstAnalyticsMailboxFolder) of each selected
        /// mailbox, with their subfolders where "messagefoldersrecursive" is chosen, and hands
        /// each folder to the report's collector (CollectFolderReport). The resource mailbox reports read the
        /// calendar only. The mailbox's total size and count (Get-MailboxStatistics) are the base
        /// of the folders' percentages.
        /// </summary>
        void GetMailboxAnalyticsFolderDetails(ExchangeMail exchangeMail)
        {
            try
            {
                bool resourceReport = Valuestore.ReportCategory == "lstResourceMailbox";
                List<string> lstSelectedTypeFolders = resourceReport ? new List<string> { "calendar" } : dataCollection.GetSelectedFolders(Valuestore.lstAnalyticsMailboxFolder);
                bool blnIncludeSubFolder = !resourceReport && Valuestore.lstAnalyticsMailboxFolder.Contains("messagefoldersrecursive");
                List<string> lstDefaultFolders = new List<string> { "inbox", "drafts", "sent items", "deleted items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "conversation action settings" };
                OpenPowerShellRunspace(Valuestore.ReportCategory == "lstMailVolumeReport" || Valuestore.ReportCategory == "lstMailSizeReport" ? "WildCard" : "");
                if (Valuestore.RecipientCollection == null)
                    return;

                int iCount = 1;
                ShowStatus((() => { progressBar.Style = ProgressBarStyle.Blocks; progressBar.Maximum = Math.Max(1, Valuestore.RecipientCollection.Count); lblStatus.Text = "Collecting report data..."; }));
                foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                {
                    if (NormeBex.MailboxCategory.blnCancel)
                        break;
                    string strMailboxName = kvp.Key;
                    int current = iCount;
                    ShowStatus((() =>
                    {
                        lblCurrentObject.Text = string.Format("Current {0}: {1}", "mailbox", kvp.Value[0]);
                        lblCurrentFolder.Text = string.Format("Current {0}: {1}", "folder", "collecting folders...");
                        lblProgress.Text = string.Format("Processing {0}: {1} in {2}", "mailbox", current, Valuestore.RecipientCollection.Count);
                        progressBar.Value = Math.Min(current, progressBar.Maximum);
                    }));

                    MailboxOverallSizeinKB = 0;
                    MailboxOverallCount = 0;
                    try
                    {
                        PowerShell ps = PowerShell.Create().AddCommand("Get-MailboxStatistics").AddParameter("Identity", strMailboxName);
                        ps.Runspace = powerShellRunspace;
                        foreach (PSObject item in ps.Invoke())
                        {
                            // TotalItemSize reads like "1.2 MB (1,258,291 bytes)": the byte count
                            // is the number in the parentheses.
                            long sizeInBytes = Convert.ToInt64(item.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split(new char[] { 'b' })[0].Trim().Replace(",", ""));
                            MailboxOverallSizeinKB = sizeInBytes / 1024.0;
                            MailboxOverallCount = int.Parse(item.Properties["ItemCount"].Value.ToString());
                        }
                        ps.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatistics", ex.Message);
                    }

                    if (dataCollection.CheckImpersonation(exchangeService, strMailboxName))
                    {
                        exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, strMailboxName);
                        try
                        {
                            exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                            exchangeService.HttpHeaders.Add("X-AnchorMailbox", strMailboxName);
                        }
                        catch { }
                    }
                    else
                    {
                        exchangeService.ImpersonatedUserId = null;
                    }

                    ExtendedPropertyDefinition folderPathProperty = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                    PropertySet folderPropertyset = new PropertySet(BasePropertySet.FirstClassProperties, folderPathProperty);
                    foreach (string strSelectedFldrType in lstSelectedTypeFolders)
                    {
                        // Without impersonation only public folders, or the signed-in account's
                        // own mailbox, are read; another mailbox's folders are skipped.
                        if (exchangeService.ImpersonatedUserId == null && strSelectedFldrType != "publicfolders" && !string.Equals(strMailboxName, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                            continue;
                        Collection<Folder> lstFolders = new Collection<Folder>();
                        WellKnownFolderName folderType = dataCollection.folderObjectType(strSelectedFldrType);
                        try
                        {
                            if (strSelectedFldrType.ToLower() != "custom")
                            {
                                lstFolders.Add(Folder.Bind(exchangeService, folderType, folderPropertyset));
                                if (blnIncludeSubFolder)
                                {
                                    FolderView folderview = new FolderView(Int32.MaxValue) { Traversal = FolderTraversal.Deep, PropertySet = folderPropertyset };
                                    foreach (Folder fldr in exchangeService.FindFolders(folderType, folderview).Folders)
                                        lstFolders.Add(fldr);
                                }
                            }
                            else
                            {
                                FolderView folderview = new FolderView(Int32.MaxValue) { PropertySet = folderPropertyset };
                                if (blnIncludeSubFolder)
                                    folderview.Traversal = FolderTraversal.Deep;
                                foreach (Folder fldr in exchangeService.FindFolders(folderType, folderview).Folders)
                                {
                                    if (!lstDefaultFolders.Contains(fldr.DisplayName.ToLower()))
                                        lstFolders.Add(fldr);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsFolderDetails-folders", ex.Message);
                        }

                        foreach (Folder folder in lstFolders)
                        {
                            if (NormeBex.MailboxCategory.blnCancel)
                                break;
                            try
                            {
                                object folderPath;
                                folder.TryGetProperty(folderPathProperty, out folderPath);
                                ShowStatus((() => lblCurrentFolder.Text = string.Format("Current {0}: {1}", "folder", folder.DisplayName)));
                                CollectFolderReport(kvp, exchangeService, folder, exchangeMail, strMailboxName, folderType, folderPath as string, kvp.Value[0], kvp.Key);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsFolderDetails-folder", ex.Message);
                            }
                        }
                    }
                    iCount++;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsFolderDetails", ex.Message);
            }
            finally
            {
                ClosePowerShellRunspace();
            }
        }

        /// <summary>
        /// The response-time reports: the users of this report's object type go to
        /// Valuestore.Userinboxconversationsummary (the mailbox summary takes the selected
        /// mailboxes, the shared mailbox and group summaries the picked ones), the date range and
        /// the response time limit come from Valuestore.UserinboxinputDetails, and
        /// Getitemcollections collects their mail.
        /// </summary>
        private void Getconversationreportinbox(ExchangeMail exchangeMail, ExchangeService Service)
        {
            try
            {
                ShowStatus((() => { progressBar.Style = ProgressBarStyle.Marquee; lblStatus.Text = "Collecting report data..."; }));
                SearchFilter startDateFilter = null;
                SearchFilter endDateFilter = null;
                SearchFilter rangeFilter = null;
                string datatype = string.Empty;
                string Options = string.Empty;
                if (Valuestore.ReportId == "RespTimeSummary" || Valuestore.ReportName == "Response Time Summary for Mailbox")
                {
                    foreach (var key in Valuestore.RecipientCollection)
                    {
                        Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs { EmailAddress = key.Key, UserName = key.Value[0], ObjectType = ReportObjectType });
                    }
                }
                else
                {
                    if (Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary")
                    {
                        usercon.Clear();
                        foreach (var key in Valuestore.RecipientCollection)
                        {
                            usercon.Add(new MailboxReceipentCollection { lstEmailAddress = key.Key, lstName = key.Value[0] });
                        }
                    }
                    Valuestore.Userinboxconversationsummary.RemoveAll(x => x.ObjectType == ReportObjectType);
                    foreach (var userlist in usercon)
                    {
                        if (!Valuestore.Userinboxconversationsummary.Any(cus => cus.EmailAddress == userlist.lstEmailAddress))
                        {
                            Valuestore.Userinboxconversationsummary.Add(new Valuestore.UserSelectionInputs { EmailAddress = userlist.lstEmailAddress, UserName = userlist.lstName, ObjectType = ReportObjectType });
                        }
                    }
                }
                GetResponseTimeInputs(ref startDateFilter, ref endDateFilter, ref rangeFilter, ref datatype, ref Options);
                Getitemcollections(Service, rangeFilter, datatype, Convert.ToInt16(Options));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getconversationreportinbox", ex.Message);
            }
        }
    }
}
