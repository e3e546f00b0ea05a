/*
 * Builds Exchange analytics report data for the report chosen in Valuestore, using both an EWS
 * connection and a remote PowerShell runspace. GetMailboxAnalyticsStatistics configures the shared
 * exchangeService and mailExtractor, then either pages through mailboxes with Get-Mailbox and
 * hands each page to analyticsData, or falls through to per-recipient folder processing.
 * ProcessMailboxFolders walks Valuestore.RecipientCollection, reads each mailbox's size and item
 * count into shared fields, switches EWS impersonation per mailbox, gathers the matching folders
 * (recursively through CollectSubFolders for public folders) and passes each folder to
 * RunFolderReport. The powerShellRunspace field is shared by both methods: without MFA it is
 * opened on demand and disposed in each finally block, while with MFA it is kept in
 * Valuestore.RegularRunspace and reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections.ObjectModel;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using System.Windows.Forms;
using System.Data.SQLite;
using ExchangeMailExtractor;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Mail_Analytics;
using MailSuite.Support;
using System.Data;
using System.Threading.Tasks;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Errors are written to the log and never thrown to the caller, so a failed run simply
        /// produces no data. The only awaited step is the response-time branch; every other branch
        /// runs synchronously on the calling thread.
        /// </summary>
        public async System.Threading.Tasks.Task GetMailboxAnalyticsStatistics()
        {
            DataTable dt = new DataTable();
            try
            {
                string strDomainName = string.Empty;
                string strUserName = string.Empty;
                string strPassword;
                string strServerName = string.Empty;
                // The same stored credentials serve both EWS and, further down, the PowerShell
                // sign-in, so both connections act as the same account.
                strUserName = Valuestore.UserName;
                strPassword = Valuestore.Password;
                exchangeService.Credentials = new WebCredentials(strUserName, strPassword);
                exchangeService.WebProxy = ApplyDefaultProxy();
                // The timeout is in milliseconds, so 300000 gives each EWS request five minutes
                // before it fails.
                exchangeService.Timeout = 300000;
                exchangeService.TraceEnabled = true;
                // With SCP lookup off and the endpoint URL set directly on the next line, the
                // service talks straight to the Exchange Online EWS endpoint instead of resolving
                // one.
                exchangeService.EnableScpLookup = false;
             
                exchangeService.Url = new System.Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // The extractor gets the same user and password, with empty domain and server
                // names, before GetInput and Connect run. These must be set first because Connect
                // is handed the configured exchangeService.
                mailExtractor.Username = strUserName;
                mailExtractor.Domainname = strDomainName;
                mailExtractor.password = strPassword;
                mailExtractor.Servername = strServerName;

                mailExtractor.GetInput();
                mailExtractor.Connect(exchangeService);

                #region Powershell scripts for Hybrid MA reports
                // Only these report IDs, or the mail growth category, take the PowerShell paging
                // path; every other report goes to the folder-statistics branch below.
                if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MA9" || Valuestore.ReportId == "MA10" || Valuestore.ReportId == "MAS2" || Valuestore.ReportId == "MA11" || Valuestore.ReportCategory == "lstMailGrowthReport")
                {
                    WSManConnectionInfo connectionInfo = null;
                    try
                    {
                        // Valuestore.Url is also what ProcessMailboxFolders uses when it has to
                        // reconnect a runspace that is not open.
                        Valuestore.Url = "https://outlook.office365.com/powershell-liveid/";

                        if (Valuestore.UseMFA == false)
                        {
                            // Volume, size and growth reports open the runspace with the
                            // "WildCard" option; all other reports pass an empty option string.
                            if (Valuestore.ReportCategory == "lstMailVolumeReport" || Valuestore.ReportCategory == "lstMailSizeReport" || Valuestore.ReportCategory == "lstMailGrowthReport")
                            {
                                Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, connectionInfo, "WildCard");
                            }
                            else
                            {
                                Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, connectionInfo, "");
                            }

                            // OpenRunspace can hand back a runspace that is still closed, so it is
                            // opened here before any command runs on it.
                            if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                powerShellRunspace.Open();
                            }
                        }
                        else
                        {
                            string mfaPosh = string.Empty;
                            // In MFA mode, the first connection is stored in
                            // Valuestore.RegularRunspace and reused on later calls. A closed
                            // stored runspace is replaced by a new connection.
                            if (Valuestore.RegularRunspace == null)
                            {
                                Common.ConnectToMFA(ref mfaPosh, out powerShellRunspace, "");
                                Valuestore.RegularRunspace = powerShellRunspace;
                            }
                            else
                            {
                                powerShellRunspace = Valuestore.RegularRunspace;
                                if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    Common.ConnectToMFA(ref mfaPosh, out powerShellRunspace, "");
                                    Valuestore.RegularRunspace = powerShellRunspace;
                                }
                            }
                        }

                        // iterator is the number of mailboxes to skip, and blnIsSkipDone tells the
                        // first pass (skip 0) from the later ones (skip grows by 100).
                        bool has_more_mailboxes = true;
                        int iterator = 0;
                        bool blnIsSkipDone = false;

                        while (has_more_mailboxes)
                        {
                            // For the growth report the flag is cleared before the body runs, so
                            // the loop makes exactly one pass and calls AnalyticsUserGrowthReport
                            // once.
                            if (Valuestore.ReportCategory == "lstMailGrowthReport")
                            {
                                has_more_mailboxes = false;
                            }

                            if (Valuestore.ReportCategory != "lstMailGrowthReport")
                            {


                                string psScript = string.Empty;
                                // Traced: pass 1 skips 0, pass 2 skips 100, pass 3 skips 200, and
                                // so on, each pass taking the next 100 mailboxes.
                                if (blnIsSkipDone == false)
                                {
                                    blnIsSkipDone = true;
                                    iterator = 0;
                                }
                                else
                                {
                                    iterator = iterator + 100;
                                }

                                // The full mailbox list is requested on every pass, and
                                // Select-Object cuts it down to the current 100-mailbox window.
                                psScript = string.Format("Get-Mailbox -ResultSize Unlimited | Select-Object -Skip {0} -First 100", iterator);

                                PowerShell ps = PowerShell.Create().AddScript(psScript.ToString());
                                ps.Runspace = powerShellRunspace;
                                Collection<PSObject> mailboxResults = new Collection<PSObject>();
                                // Invoke runs the script on the shared runspace and returns one
                                // PSObject per mailbox in the window.
                                mailboxResults = ps.Invoke();
                                // An empty window means the skip count has passed the last
                                // mailbox, which ends the paging loop.
                                if (mailboxResults.Count == 0)
                                {
                                    has_more_mailboxes = false;
                                }
                                // Only the PowerShell wrapper is disposed here; the runspace stays
                                // open for the next page.
                                ps.Dispose();

                                // Checking the flag again keeps the empty final page from being
                                // sent to a report builder.
                                if (has_more_mailboxes)
                                {
                                    // MA8 and MAS2 go to the count-and-size builder; MA9, MA10 and
                                    // MA11 go to the senders/receivers builder. Each page is
                                    // passed with the open runspace and all three database
                                    // connections.
                                    if (Valuestore.ReportId == "MA8" || Valuestore.ReportId == "MAS2")
                                    {
                                        analyticsData.TopUsersbyMailCountandSizeReport(mailboxResults, powerShellRunspace, connection, oledbconn, sqliteConn);
                                    }
                                    else if (Valuestore.ReportId == "MA9" || Valuestore.ReportId == "MA10" || Valuestore.ReportId == "MA11")
                                    {
                                        analyticsData.TopSendersReceiversbyMailCountReport(mailboxResults, powerShellRunspace, connection, oledbconn, sqliteConn);
                                    }
                                }
                            }
                            else
                            {
                                // The growth report does its own mailbox enumeration from the
                                // credentials and runspace rather than using a page of Get-Mailbox
                                // results.
                                analyticsData.AnalyticsUserGrowthReport(Valuestore.UserName, Valuestore.Password, powerShellRunspace, connection, oledbconn, sqliteConn, Valuestore.ReportId, analytics.blnIncludeShared);
                            }

                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure while connecting or paging ends the loop at once; pages
                        // already processed keep their results.
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxAnalyticsStatistics", ex.Message);
                    }
                    finally
                    {
                        // Only a runspace opened with a password is released here, and the field
                        // is set to null so the next call opens a fresh one. An MFA runspace is
                        // left alive in Valuestore.RegularRunspace for reuse.
                        if (Valuestore.UseMFA == false && powerShellRunspace != null)
                        {
                            powerShellRunspace.Dispose();
                            powerShellRunspace.Close();
                            powerShellRunspace = null;
                        }
                    }
                }
                #endregion
                else
                {
                    #region Get Mailbox folder statistics
                    // These response-time reports are handled by statusForm's own method of the
                    // same name; this method waits for it to finish.
                    if (Valuestore.ReportId == "ResMBGenReports" || Valuestore.ReportId == "RespTimeSummary" || Valuestore.ReportId == "Resp_Time_Summary" || Valuestore.ReportId == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportId == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportId == "ResponseTimeformailsfromExternalusers")
                    {
                        await statusForm.GetMailboxAnalyticsStatistics();
                    }
                    else
                    {
                        // Every remaining report goes through the recipient-by-recipient folder
                        // walk, using the extractor configured above.
                        ProcessMailboxFolders(mailExtractor);
                    }
                    #endregion
                }

            }
            catch (System.Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxFolderStatistics()", ex.Message);
            }
        }

        private void ProcessMailboxFolders(ExchangeMail exchangeMail)
        {
            // A fresh list is made on each call, so folder names recorded by an earlier run do not
            // carry over.
            Valuestore.lstAnalyticsMailboxFolder = new List<string>();

            try
            {
                List<String> lstMailboxGroup = new List<string>();

                // Lower-case names of standard folders. The "custom" folder type uses this list to
                // drop built-in folders, and display names are lower-cased before the check.
                List<string> lstDefaultFolders = new List<string> { "inbox", "drafts", "sent items", "deleted items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings"};

                Folder folder = null;
                List<SearchFilter> searchFilter = new List<SearchFilter>();
                List<String> lstSelectedTypeFolders = new List<string>();

                // The three resource-mailbox reports always look only at calendars, whatever
                // folders the user selected.
                if (Valuestore.ReportName == "Resource Mailbox Usage" || Valuestore.ReportName == "Top 10 Users by Mailbox Usage" || Valuestore.ReportName == "General Information of Resource Mailboxes")
                {
                    lstSelectedTypeFolders.Add("calendar");
                }
                else
                {
                    // For all other reports the folder types come from the user's selection,
                    // through analyticsData.GetSelectedFolders.
                    lstSelectedTypeFolders = analyticsData.GetSelectedFolders(analytics.SelectedMailboxFolders);
                }
                bool blnIncludeSubFolder = false;
                // Recursion into subfolders applies only outside the resource reports, and only
                // when the selection contains "messagefoldersrecursive".
                if (Valuestore.ReportName != "Resource Mailbox Usage" && Valuestore.ReportName != "Top 10 Users by Mailbox Usage" && Valuestore.ReportName != "General Information of Resource Mailboxes" && analytics.SelectedMailboxFolders.Contains("messagefoldersrecursive"))
                {
                    blnIncludeSubFolder = true;
                }


                WSManConnectionInfo connectionInfo = null;
                // The runspace below is opened with this Url field, while the reconnect path
                // inside the recipient loop uses Valuestore.Url.
                Url = "https://outlook.office365.com/powershell-liveid/";



                if (Valuestore.UseMFA == false)
                {
                    // Without MFA, an existing runspace left in the field is reused and a new one
                    // is opened only when the field is null.
                    if (powerShellRunspace == null)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Url, out powerShellRunspace, connectionInfo, "");

                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            powerShellRunspace.Open();
                        }
                    }
                }
                else
                {
                    string mfaPosh = string.Empty;
                    // MFA handling mirrors GetMailboxAnalyticsStatistics: the runspace stored in
                    // Valuestore is reused unless it has closed.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref mfaPosh, out powerShellRunspace, "");
                        Valuestore.RegularRunspace = powerShellRunspace;
                    }
                    else
                    {
                        powerShellRunspace = Valuestore.RegularRunspace;

                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref mfaPosh, out powerShellRunspace, "");
                            Valuestore.RegularRunspace = powerShellRunspace;
                        }
                    }

                }

                // The progress bar and label belong to the UI thread, so calls from a worker
                // thread are marshalled through Invoke.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        progressBar.Style = ProgressBarStyle.Blocks;
                        statusLabel.Text = "Collecting report data...";

                    }));
                }
                else
                {
                    progressBar.Style = ProgressBarStyle.Blocks;
                    statusLabel.Text = "Collecting report data...";
                 
                }

                // iCount is one-based, so the label reads "Processing mailbox: 1 in N" for the
                // first recipient.
                int iCount = 1;
                string strDatabaseBatch = string.Empty;
                string strMailboxName = string.Empty;
                string strMailboxPath = string.Empty;
                string strCurrentObject = string.Empty;
                strCurrentObject = "mailbox";

                // Only the non-working-hours report needs a period; SetPeriodRange gets the
                // lower-cased DateRange together with the fromDate and toDate fields.
                if (ReportName == "Mails On Non-Working Hours")
                {
                    string strDateRange = analytics.DateRange.ToLower();
                    SetPeriodRange(strDateRange, fromDate, toDate);
                }

                // A null or empty recipient collection skips all processing, and the method
                // returns with an empty folder list.
                if (Valuestore.RecipientCollection != null && Valuestore.RecipientCollection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                    {

                        // Each value array must have at least two elements. Element 0 is used as
                        // the database batch, as the organisation and as the public-folder name or
                        // folder type; element 1 is the mailbox path. A shorter array throws out
                        // to the outer catch and ends the whole run.
                        strDatabaseBatch = kvp.Value[0];
                        strMailboxPath = kvp.Value[1];
                        strMailboxName = kvp.Key;
                        string strOrg = kvp.Value[0];
                        string strEmailAddress = kvp.Key;
                 
                        // progressBar.Value is set to the one-based count, so the bar's Maximum
                        // must be at least the recipient count; otherwise WinForms throws and the
                        // exception reaches the outer catch.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(delegate ()
                            {
                                statusLabel.Text = string.Format("Processing {0}: {1} in {2}", strCurrentObject, iCount, Valuestore.RecipientCollection.Count);
                                progressBar.Value = iCount;
                            }));
                        }
                        else
                        {
                            statusLabel.Text = string.Format("Processing {0}: {1} in {2}", strCurrentObject, iCount, Valuestore.RecipientCollection.Count);
                            progressBar.Value = iCount;
                        }


                        try
                        {
                            // The totals are reset first, so a failed statistics lookup leaves
                            // zeros rather than the previous mailbox's figures.
                            MailboxOverallSizeinKB = 0;
                            MailboxOverallCount = 0;

                            Collection<PSObject> results = null;
                            // Get-MailboxStatistics is run against the mailbox named by the
                            // collection key.
                            Command psIsonline = new Command("Get-MailboxStatistics");

                            psIsonline.Parameters.Add("-Identity", strMailboxName);
                            // A runspace dropped between recipients is reconnected here, with the
                            // same non-MFA and MFA rules used at the start of the method.
                            if (powerShellRunspace.RunspaceStateInfo.State != RunspaceState.Opened)
                            {
                                WSManConnectionInfo temConnInfo = null; ;



                                if (Valuestore.UseMFA == false)
                                {
                                    if (powerShellRunspace == null)
                                    {
                                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, temConnInfo, "");
                                    }

                                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                    {
                                        powerShellRunspace.Open();
                                    }
                                }
                                else
                                {
                                    string mfaCmd = string.Empty;
                                    if (Valuestore.RegularRunspace == null)
                                    {
                                        Common.ConnectToMFA(ref mfaCmd, out powerShellRunspace, "");
                                        Valuestore.RegularRunspace = powerShellRunspace;
                                    }
                                    else
                                    {
                                        powerShellRunspace = Valuestore.RegularRunspace;

                                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                        {
                                            Common.ConnectToMFA(ref mfaCmd, out powerShellRunspace, "");
                                            Valuestore.RegularRunspace = powerShellRunspace;
                                        }
                                    }
                                }


                            }

                            // A new pipeline is created for each recipient, since one pipeline can
                            // be invoked only once.
                            Pipeline pipeline = powerShellRunspace.CreatePipeline();

                            pipeline.Commands.Add(psIsonline);
                            try
                            {
                                // A RemoteException from the cmdlet, for example an unknown
                                // identity, is logged and leaves results null, so the totals stay
                                // at zero.
                                results = pipeline.Invoke();
                            }
                            catch (RemoteException ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxAnalyticsFolderDetails-RemoteException", ex.Message);

                            }

                            // If more than one result comes back, the values of the last one are
                            // the ones kept.
                            if (results != null && results.Count > 0)
                            {
                                foreach (var item in results)
                                {
                                    try
                                    {
                                        int valueInKB;

                                        // The byte count is read from the bracketed part of
                                        // TotalItemSize. Example: "1.5 GB (1,610,612,736 bytes)"
                                        // splits on "(" to "1,610,612,736 bytes)", splits on 'b'
                                        // to "1,610,612,736 ", then trimming and removing commas
                                        // gives 1610612736.
                                        long sizeInBytes = Convert.ToInt64(Convert.ToInt64(item.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split(new char[] { 'b' })[0].Trim().Replace(",", "")));

                                        //Convert from bytes to Kilobyes
                                        valueInKB = Convert.ToInt32(sizeInBytes / 1024);


                                        // Continuing the example, 1610612736 / 1024 = 1572864 KB.
                                        // A size over int.MaxValue KB would throw inside
                                        // Convert.ToInt32 and be logged here.
                                        MailboxOverallSizeinKB = valueInKB;
                                        MailboxOverallCount = int.Parse(item.Properties["ItemCount"].Value.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxStatistics", ex.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxStatistics", ex.Message);
                        }

                        // Impersonation is set only when the check passes for this mailbox.
                        // Otherwise it is cleared, so the previous mailbox's identity is not
                        // carried over into this pass. Without it, the mailbox folders below are
                        // walked only for the signed-in account's own mailbox; public folders are
                        // read either way.
                        if (analyticsData.CheckImpersonation(exchangeService, strMailboxName) == true)
                        {
                            exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, strMailboxName);
                            try
                            {
                                // HttpHeaders is a dictionary, so the old anchor is removed before
                                // the new one is added; adding a key that is already present would
                                // throw. Any error here is ignored and impersonation stays set.
                                exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                                exchangeService.HttpHeaders.Add("X-AnchorMailbox", strMailboxName);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else
                        {
                            exchangeService.ImpersonatedUserId = null;  
                        }

                        // When public folders are selected they are handled instead of the mailbox
                        // folder types, and the mailbox branch below does not run for this
                        // recipient.
                        if (lstSelectedTypeFolders.Contains("publicfolders"))
                        {
                            // Public folders are listed in pages of 100 starting at offset 0, and
                            // the offset advances through NextPageOffset.
                            int offSet = 0;
                            int pageSize = 100;
                            Collection<Folder> lstFolders = new Collection<Folder>();
                            FolderView view = new FolderView(pageSize, offSet);

                            // This Bind call sits outside the inner try blocks, so a failure here
                            // goes to the outer catch and stops all remaining recipients.
                            Folder folderToTraverse = Folder.Bind(exchangeService, analyticsData.folderObjectType("publicfolders"));

                            FolderId folderDetails = analyticsData.folderObjectType("publicfolders");

                            FindFoldersResults findFolderRes;
                            do
                            {
                            // Only the top level of the public-folder root is listed on each page;
                            // deeper levels are reached through CollectSubFolders.
                            findFolderRes = exchangeService.FindFolders(folderDetails, view);
                            foreach (Folder item in findFolderRes.Folders)
                            {
                                try
                                {
                                    // Only public folders whose display name matches kvp.Value[0]
                                    // are picked, compared without regard to case. All top-level
                                    // folders are checked, one page of the view at a time.
                                    if (item.DisplayName.ToLower() == kvp.Value[0].ToLower())
                                    {
                                        lstFolders.Add(item);
                                        // Subfolders of a matching folder are added only when
                                        // recursion is selected and the folder reports at least
                                        // one child.
                                        if (blnIncludeSubFolder == true)
                                        {
                                            if (item.FindFolders(view).TotalCount > 0)
                                            {
                                                CollectSubFolders(item, lstFolders);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxAnalyticsFoldersDetails_filteredCollection", ex.Message);
                                }

                            }
                            // The loop stops once the server reports no more items or gives no
                            // next offset.
                            if (findFolderRes.NextPageOffset.HasValue)
                            {
                                view.Offset = findFolderRes.NextPageOffset.Value;
                            }
                            } while (findFolderRes.MoreAvailable && findFolderRes.NextPageOffset.HasValue);
                            // Every folder gathered for this recipient is reported on separately,
                            // and a failure on one folder is logged without stopping the rest.
                            foreach (Folder folder1 in lstFolders)
                            {
                                try
                                {
                                    string strDescription = null;

                                    // For the non-working-hours report the shared folder list is
                                    // cleared and holds just the current public folder while its
                                    // report runs.
                                    if (Valuestore.ReportId == "MailsON-NWHrs")
                                    {
                                        Valuestore.lstAnalyticsMailboxFolder.Clear();
                                        Valuestore.lstAnalyticsMailboxFolder.Add(folder1.ToString().ToLower());
                                    }
                                    // Element 0 of the recipient value is also the folder type
                                    // given to folderObjectType, so the same entry names both the
                                    // folder to match and its type.
                                    if (kvp.Value[0].ToLower() == "custom")
                                    {
                                        if (!strDescription.ToLower().Contains("inbox") && !strDescription.ToLower().Contains("sent items"))
                                        {
                                            RunFolderReport(kvp, exchangeService, folder1, exchangeMail, strMailboxName, analyticsData.folderObjectType(kvp.Value[0]), strDescription, strDatabaseBatch, strEmailAddress);
                                        }
                                    }
                                    else
                                    {
                                        RunFolderReport(kvp, exchangeService, folder1, exchangeMail, strMailboxName, analyticsData.folderObjectType(kvp.Value[0]), strDescription, strDatabaseBatch, strEmailAddress);
                                    }


                                }
                                catch (Exception ex)
                                {
                                    // Errors in this loop are logged under a fixed source name
                                    // rather than logSource.
                                    ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);
                                }


                            }
                        }
                        else if (exchangeService.ImpersonatedUserId != null || string.Equals(strMailboxName, Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Mailbox folders are read only when impersonation is active for this
                            // mailbox, or when the mailbox is the signed-in user's own (names
                            // compared case-insensitively). Any other mailbox is skipped without
                            // an error.
                            foreach (string strSelectedFldrType in lstSelectedTypeFolders)
                            {
                                Collection<Folder> lstFolders = new Collection<Folder>();

                                // The property set asks for the first-class properties plus
                                // extended MAPI property 0x66B5 as a string; that value is later
                                // read as strDescription.
                                Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition folderType = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                                Microsoft.Exchange.WebServices.Data.PropertySet folderPropertyset = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties, folderType);
                                try
                                {
                                    // Every folder type except "custom" maps to a single folder
                                    // id, which is bound and added as the first folder in the
                                    // list.
                                    if (strSelectedFldrType.ToLower() != "custom")
                                    {


                                        // Folder.Bind here uses the default property set, so this
                                        // root folder does not carry the extended property that
                                        // subfolders found with folderPropertyset do.
                                        folder = Folder.Bind(exchangeService, analyticsData.folderObjectType(strSelectedFldrType));


                                        lstFolders.Add(folder);

                                        // Subfolders are added when either the selection or
                                        // reportDetails asks for them.
                                        if (blnIncludeSubFolder == true || reportDetails.IncludeSubFolders == true)
                                        {
                                            // Deep traversal with a page size of int.MaxValue
                                            // fetches every descendant in one request, flattened
                                            // into the list after the root.
                                            FolderView folderview = new FolderView(Int32.MaxValue) { Traversal = FolderTraversal.Deep };
                                            folderview.PropertySet = folderPropertyset;
                                            FolderId folderDetails = analyticsData.folderObjectType(strSelectedFldrType);

                                            FindFoldersResults findFolderRes = exchangeService.FindFolders(folderDetails, folderview);
                                            foreach (Folder fldr in findFolderRes.Folders)
                                            {
                                                lstFolders.Add(fldr);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Custom folders are found by searching the type's root
                                        // for folders whose boolean extended property 0x10F4
                                        // equals false.
                                        Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition pr_folder_type = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x10F4, Microsoft.Exchange.WebServices.Data.MapiPropertyType.Boolean);
                                        FolderView folderview = new FolderView(Int32.MaxValue);
                                        if (blnIncludeSubFolder == true)
                                        {
                                            folderview.Traversal = FolderTraversal.Deep;
                                        }
                                        folderview.PropertySet = folderPropertyset;
                                        FolderId folderDetails = analyticsData.folderObjectType(strSelectedFldrType);

                                        // Without recursion the search returns only direct
                                        // children of the root; with it, every level below the
                                        // root.
                                        FindFoldersResults findFolderRes = exchangeService.FindFolders(folderDetails, new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(pr_folder_type, false), folderview);

                                        foreach (Folder fldr in findFolderRes.Folders)
                                        {
                                            if (strSelectedFldrType.ToLower() == "custom")
                                            {
                                                // Folders named like any built-in folder in
                                                // lstDefaultFolders are left out, compared by
                                                // lower-cased display name.
                                                if (!lstDefaultFolders.Contains(fldr.DisplayName.ToLower()))
                                                {
                                                    lstFolders.Add(fldr);
                                                }
                                            }
                                            else
                                            {
                                                lstFolders.Add(fldr);
                                            }

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "getmailboxanalyticsfolderDetails-1", ex.Message);
                                }


                                // Each folder is handled on its own; an exception from one is
                                // logged and the loop moves on to the next.
                                foreach (Folder folder1 in lstFolders)
                                {

                                    try
                                    {
                                        object oFolderType;
                                        // TryGetProperty leaves oFolderType null when the folder
                                        // was loaded without the property or has no value for it,
                                        // so strDescription can be null.
                                        folder1.TryGetProperty(folderType, out oFolderType);
                                        string strDescription = (string)oFolderType;

                                        // Unlike the public-folder branch, this list is not
                                        // cleared for each folder, so it collects the name of
                                        // every folder processed in this run.
                                        if(Valuestore.ReportId == "MailsON-NWHrs")
                                        {
                                            string strFolderName = folder1.ToString().ToLower();

                                            Valuestore.lstAnalyticsMailboxFolder.Add(strFolderName);
                                        }
                                        // The folder is bound again by id; if that throws, the
                                        // catch below skips this folder's report.
                                        Folder.Bind(exchangeService, folder1.Id);

                                        // Custom folders whose description mentions inbox or sent
                                        // items get no report; every other folder type is reported
                                        // on directly.
                                        if (strSelectedFldrType.ToLower() == "custom")
                                        {
                                            if (!strDescription.ToLower().Contains("inbox") && !strDescription.ToLower().Contains("sent items"))
                                            {
                                                RunFolderReport(kvp, exchangeService, folder1, exchangeMail, strMailboxName, analyticsData.folderObjectType(strSelectedFldrType), strDescription, strDatabaseBatch, strEmailAddress);
                                            }
                                        }
                                        else
                                        {
                                            RunFolderReport(kvp, exchangeService, folder1, exchangeMail, strMailboxName, analyticsData.folderObjectType(strSelectedFldrType), strDescription, strDatabaseBatch, strEmailAddress);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // As in the public-folder branch, per-folder errors are
                                        // logged under a fixed source name.
                                        ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "RunExchangetoSP_foldertypeselse_filteredCollection", ex.Message);
                                    }


                                }
                            }
                        }

                        // The counter advances for every recipient that reaches the end of its
                        // pass, whether or not its lookups succeeded.
                        iCount++;
                        
                    }
                }
                // Returning inside the try still runs the finally block, so a non-MFA runspace is
                // released on both normal and failed exits.
                return;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetMailboxAnalyticsFoldersDetails", ex.Message);
            }
            finally
            {

                // Setting the field to null makes the next call's null check open a new runspace
                // instead of reusing this disposed one.
                if (Valuestore.UseMFA == false && powerShellRunspace != null)
                {
                    powerShellRunspace.Dispose();
                    powerShellRunspace.Close();
                    powerShellRunspace = null;
                }

            }
        }
        /// <summary>
        /// Adds the descendants of a folder to lstFolders depth-first, putting each child in front
        /// of its own descendants. The list is changed in place, and the same instance is returned.
        /// </summary>
        private Collection<Microsoft.Exchange.WebServices.Data.Folder> CollectSubFolders(Microsoft.Exchange.WebServices.Data.Folder folder, Collection<Microsoft.Exchange.WebServices.Data.Folder> lstFolders)
        {
            try
            {
                // One view with page size int.MaxValue fetches all direct children of a level in
                // one call, and the same view is reused to test each child for children of its
                // own.
                FolderView folderview = new FolderView(Int32.MaxValue);
                FindFoldersResults findFolderRes = folder.FindFolders(folderview);

                int iFolderIncreaseCount = 0;

                foreach (Folder fldr in findFolderRes.Folders)
                {
                    try
                    {
                        // A child is added, and recursed into, only while the counter is at or
                        // below Valuestore.ExportSubFolderLimit.
                        if (iFolderIncreaseCount <= Valuestore.ExportSubFolderLimit)
                        {
                            lstFolders.Add(fldr);
                            // An extra FindFolders call per child checks whether it has children,
                            // so recursion only goes into folders that report a nonzero
                            // TotalCount.
                            if (fldr.FindFolders(folderview).TotalCount > 0)
                            {
                                CollectSubFolders(fldr, lstFolders);

                            }

                        }


                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders_foreach", ex.Message);
                    }


                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetSubFOlders", ex.Message);
            }
            // If listing this level fails, the error is logged and the list comes back with
            // whatever was added before the failure.
            return lstFolders;
        }
    }
}
