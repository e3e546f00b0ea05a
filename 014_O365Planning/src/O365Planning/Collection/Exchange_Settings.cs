/*
 * Gathers Exchange, DNS and mail-hygiene settings through PowerShell and stores each report as
 * rows of a table in a local database. CollectData opens a status dialog that is given this object
 * and the method name CollectReport, and CollectReport runs the one collector matching ReportName
 * and then closes the dialog. Each collector first calls GetServerDetails to refresh the Selected*
 * fields, then opens a runspace (either the remote Exchange shell or a local one with DnsClient).
 * It copies PSObject properties into a DataTable read from the ReportName table of DBName and
 * writes it back with UpdateDatatable. The cancel event sets IsProcessAborted, which collectors
 * check at set points, and most methods log exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Management.Automation;
using System.Management.Automation.Language;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Provider;
using System.Net;
using System.Security;
using System.Text;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.Exchange;
using Pelvera;
using Pelvera.Office.Application.Logging;
using System.Linq;
using System.Threading;
using MailSuite.Support;
using O365Planning.Common;

namespace O365Planning.Collection
{
    public class Exchange_Settings
    {
        /// <summary>
        /// Holds the four DNS result tables that DNS_Settings_Report builds, in the same order as
        /// its command list. QueryScript fills them by position, and it also reads tb1.Count itself
        /// to decide whether each command moves on to the next table. For that reason this field
        /// must be assigned before QueryScript runs.
        /// </summary>
        private List<System.Data.DataTable> tb1;
        /// <summary>
        /// Set to true by the cancel handler and read by the collectors at fixed points, such as
        /// before connecting or before each copied source row. Only the handler assigns it. Once a
        /// cancel has happened, the flag stays true for this instance, and every later collection
        /// stops at its first check.
        /// </summary>
        private bool IsProcessAborted;
        /// <summary>
        /// When true, the collectors skip their guarded progress calls, and the same value is
        /// handed to the status dialog as ISSynchronousMode. Some progress calls inside the spam,
        /// malware and journal loops are made without testing it.
        /// </summary>
        private bool IsSynchronousMode;
        /// <summary>
        /// Host, user name and version used to build the remote shell address and the credential.
        /// GetServerDetails overwrites them through ref parameters at the start of every collector
        /// whenever the saved settings row matches SelectedServerFQDN, so values set from outside
        /// can be replaced before use.
        /// </summary>
        public string SelectedExchangeServer = string.Empty;
        public string SelectedExchangeUserName = string.Empty;
        public string SelectedExchangeVersion = string.Empty;
        /// <summary>
        /// Private password that GetServerDetails fills from the stored network credential for
        /// SelectedExchangeUserName. Collectors copy it into a SecureString one character at a time
        /// before building a PSCredential.
        /// </summary>
        string SelectedExchangePassword = string.Empty;
        /// <summary>
        /// Progress dialog shared by all collectors. CollectData replaces this initial instance
        /// with a new one, and the finally block of CollectReport closes it and sets the field to
        /// null. A new CollectData call is therefore what prepares the dialog for the next
        /// collection.
        /// </summary>
        public StatusUpdater objStatusUpdater = new StatusUpdater();
        public string ReportName { get; set; }
        public string ReportText { get; set; }
        public string SelectedServerFQDN { get; set; }
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        public string DBName { get; set; }
        /// <summary>
        /// Progress heading prefix. The mail-policy collectors append their own subject to the
        /// field itself rather than to a copy, so repeated calls on one instance keep lengthening
        /// it. One GetSpamEmail call turns it into "Collecting Report for Spam Email Security", and
        /// a later GetJournalRule call appends "Journal Rules" after that. The other collectors use
        /// strOverAllDesc + ReportText and leave the field unchanged.
        /// </summary>
        public string strOverAllDesc = "Collecting Report for ";
        /// <summary>
        /// Composed once at construction from Product.DocumentPathFolder with "\DB" appended. A
        /// later change to that folder is not reflected in this value.
        /// </summary>
        public string ApplicationDBPath = Product.DocumentPathFolder + @"\DB";
        /// <summary>
        /// First argument of every error log entry written by this class, so all of its messages
        /// are grouped under one application name.
        /// </summary>
        private string ApplicationName = "Permission_Report";

        /// <summary>
        /// Prepares the status dialog and hands control to it. The dialog receives this object as
        /// DataCollectorObject and the text "CollectReport" as the callback name. Because the
        /// callback is given as a string, renaming CollectReport also means changing that value.
        /// The cancel handler is subscribed before ShowDialog so that a click during collection
        /// reaches IsProcessAborted.
        /// </summary>
        public void CollectData()
        {
            objStatusUpdater = new StatusUpdater();
            objStatusUpdater.OnCancelClicked += new StatusUpdater.OnCancelClickedEventHandler(objStatusUpdater_OnCancelClicked);
            StatusUpdaterInfo objStatusUpdaterInfo = new StatusUpdaterInfo();
            objStatusUpdaterInfo.DataCollectorObject = this;
            objStatusUpdaterInfo.CallBackProcedureName = "CollectReport";
            objStatusUpdaterInfo.StatusUpdaterType = Common.Common.StatusUpdaterTypeEnum.Office365PlanningStatus;
            objStatusUpdaterInfo.IsCancelButtonNeeded = true;
            objStatusUpdaterInfo.ISSynchronousMode = IsSynchronousMode;
            objStatusUpdater.StatusUpdaterInfo = objStatusUpdaterInfo;
            objStatusUpdater.ShowDialog();
        }

        /// <summary>
        /// Cancel-button handler subscribed in CollectData. It only raises the flag, and each
        /// collector notices it at its next check. A PowerShell Invoke that is already running
        /// therefore completes before anything stops.
        /// </summary>
        private void objStatusUpdater_OnCancelClicked()
        {
            IsProcessAborted = true;
        }

        /// <summary>
        /// Runs the single collector whose name equals ReportName. The comparison is ordinal and
        /// case-sensitive, so "spam" matches no branch, and a name that matches no branch collects
        /// nothing. On every path, including exceptions and unknown names, the finally block closes
        /// the status dialog and drops the reference, so the dialog opened by CollectData does not
        /// stay on screen.
        /// </summary>
        public void CollectReport()
        {
            try
            {
                if (ReportName == "MX_reports")
                {
                    CollectMXRecord();
                }
                else if (ReportName == "Exchange_Security_Certificate_list")
                {
                    Exchange_Certificate();
                }
                else if (ReportName == "DNS_Settings_Report")
                {
                    DNS_Settings_Report();
                }
                else if (ReportName == "Current_Exchange_configuration")
                {
                    GetExchangeConfiguration();
                }
                else if (ReportName == "Auto_discover_reports")
                {
                    Get_AutoDiscover_Report();
                }
                else if (ReportName == "Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info")
                {
                    // The Outlook Anywhere branch has its own try. An exception from it is logged
                    // under "CollectReport", and control then continues to the shared finally that
                    // closes the dialog.
                    try
                    {
                        CollectOwaEnabledReport();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectReport", ex.Message);
                    }
                }
                else if (ReportName == "MailFlowRules")
                {
                    GetTransportRules();
                }
                else if (ReportName == "RetentionPolicies")
                {
                    GetRetionPolicies();
                }
                else if (ReportName == "RetentionTags")
                {
                    GetRetentionTags();
                }
                else if (ReportName == "JournalRule")
                {
                    GetJournalRule();
                }
                else if (ReportName == "MalwareFilters")
                {
                    GetMalwareFilters();
                }
                else if (ReportName == "Spam")
                {
                    GetSpamEmail();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectReport", ex.Message);
            }
            finally
            {
                if (objStatusUpdater != null)
                {
                    objStatusUpdater.CloseDialog();
                    objStatusUpdater = null;
                }
            }
        }

        /// <summary>
        /// Builds one row for each junk-mail configuration returned for each mailbox. It lists
        /// every mailbox with Get-Mailbox -ResultSize Unlimited, then reuses the same PowerShell
        /// object to run Get-MailboxJunkEmailConfiguration once per mailbox, so it costs one remote
        /// call per mailbox. The table is saved only when the loop finishes without an exception. A
        /// failure part way through logs the error and saves nothing.
        /// </summary>
        public void GetSpamEmail()
        {
            strOverAllDesc = strOverAllDesc + "Spam Email Security";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;
            // Used only as the progress value 0 in the first message and never changed.
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        // The abort flag is checked only here, before connecting, so a cancel
                        // pressed once the mailbox loop has started does not stop this collector.
                        // The finally block below still runs on this return, but spaceRun is still
                        // null at this point, so nothing is disposed.
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        // Refreshes the server, user name, password and version fields from saved
                        // settings. They must be current before the address and the credential
                        // below are built from them.
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        // PSCredential needs a SecureString, so the plain password is appended one
                        // char at a time. An empty password gives an empty SecureString rather
                        // than an error.
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        // Points at the PowerShell endpoint of the selected Exchange host and asks
                        // for full serialization of returned objects. The shell URI on the next
                        // line selects the Exchange configuration on that endpoint.
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        // Only describes the WinRM connection. Nothing is contacted until Open
                        // below, so a wrong host or credential surfaces there and is logged by the
                        // inner catch.
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        // Reads the table named by ReportName from DBName into dtMailFlow, so that
                        // columns such as JunkEmailconfigurationEnabled and ContactsTrusted exist
                        // before rows are filled. Rows are then written by index i, starting at 0.
                        // That index lines up with each newly added row only while the loaded
                        // table starts with no rows.
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        // Opened after the table load, so a database failure is logged before any
                        // remote session is started.
                        spaceRun.Open();
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc, "fetching details from " + ReportName, 0);
                            }
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            PSCommand psfilter = new PSCommand();
                            pscommand.AddCommand("Get-Mailbox");  //get all mailbox user in Exchange 
                            // ResultSize Unlimited removes the default limit on returned
                            // mailboxes, so every mailbox is listed and the loop below runs once
                            // per mailbox.
                            pscommand.AddParameter("Resultsize", "Unlimited");
                            powerShell.Commands = pscommand;

                            // The first Invoke returns the complete mailbox collection.
                            // powerShell.Commands is then swapped to psfilter for each mailbox,
                            // which does not disturb psOutput because that collection has already
                            // been fully returned.
                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                // The junk-mail lookup uses the mailbox's DisplayName value as its
                                // Identity, while the row is labelled with Name. Progress is
                                // reported with i, the number of rows written so far.
                                object a = result.Properties["DisplayName"].Value;
                                objStatusUpdater.ReportProgress(strOverAllDesc, "collecting details for: " + result.Properties["Name"].Value.ToString(), i);
                                // Clearing psfilter keeps exactly one command with one Identity on
                                // each pass. Without Clear, the commands added for earlier
                                // mailboxes would pile up into a single growing pipeline.
                                psfilter.Clear();
                                psfilter.AddCommand("Get-MailboxJunkEmailConfiguration");
                                psfilter.AddParameter("-Identity", a);
                                powerShell.Commands = psfilter;
                                Collection<PSObject> psOutputypre = powerShell.Invoke();
                                foreach (PSObject output in psOutputypre)
                                {
                                    // One row is appended per returned configuration, and i
                                    // advances only inside this loop. A mailbox with no
                                    // configuration adds no row, and the row index stays in step
                                    // with the rows added.
                                    dtMailFlow.Rows.Add();
                                    dtMailFlow.Rows[i]["Name"] = result.Properties["Name"].Value.ToString();
                                    // Boolean values arrive as objects whose text is "True" or
                                    // "False". Enabled maps "True" to lower-case "yes" and any
                                    // other text to "No", while ContactsTrusted and
                                    // TrustedListsOnly below use "Yes"/"No". A null value would
                                    // throw at ToString and end the loop through the inner catch,
                                    // with nothing saved.
                                    string blocksender = output.Properties["Enabled"].Value.ToString();
                                    if(blocksender=="True")
                                    {
                                        blocksender = "yes"; }
                                    else
                                    {
                                        blocksender = "No";
                                    }
                                    dtMailFlow.Rows[i]["JunkEmailconfigurationEnabled"] = blocksender;
                                    // The blocked and trusted sender lists are stored as whatever
                                    // single string their ToString returns, all in one cell, not
                                    // one row per entry.
                                    dtMailFlow.Rows[i]["BlockedSendersAndDomains"] = output.Properties["BlockedSendersAndDomains"].Value.ToString();
                                    string contacttrueornot = output.Properties["ContactsTrusted"].Value.ToString();
                                    if (contacttrueornot == "True")
                                    {
                                        contacttrueornot = "Yes";
                                    }
                                    else
                                    {
                                        contacttrueornot = "No";
                                    }
                                    dtMailFlow.Rows[i]["ContactsTrusted"] = contacttrueornot;
                                    string trustlistorontalyl = output.Properties["TrustedListsOnly"].Value.ToString();
                                    if (trustlistorontalyl == "True")
                                    {
                                        trustlistorontalyl = "Yes";
                                    }
                                    else
                                    {
                                        trustlistorontalyl = "No";
                                    }
                                    dtMailFlow.Rows[i]["TrustedListsOnly"] = trustlistorontalyl;                                   
                                    dtMailFlow.Rows[i]["TrustedSendersAndDomains"] = output.Properties["TrustedSendersAndDomains"].Value.ToString();                                   
                                    dtMailFlow.Rows[i]["TrustedRecipientsAndDomains"] = output.Properties["TrustedRecipientsAndDomains"].Value.ToString();
                                    i++;
                                }
                            }
                            // Writes the filled table back under ReportName, using the same select
                            // statement that loaded it. This is the only save in the method, and
                            // it is skipped if any step above threw.
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetSpamEmail", ex.Message);
                    }
                }
                finally
                {
                    // Releases the remote session on every exit from the inner try, including the
                    // early abort return and logged failures.
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers what the inner one cannot: the first progress call before
                // the inner try and anything thrown while releasing the runspace.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetSpamEmail", ex.Message);
            }
        }

        /// <summary>
        /// Writes one row for each malware filter policy. The policy named "Default" is described
        /// from the policy object alone. Any other policy is paired with the rule of the same name
        /// from Get-MalwareFilterRule, whose Description fills "Applied To" and whose Comments and
        /// Priority fill their own cells. The table is saved only after the loop ends without an
        /// exception.
        /// </summary>
        public void GetMalwareFilters()
        {
            strOverAllDesc = strOverAllDesc + "Malware Filters";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        // The only abort check in this collector, so a cancel during the policy
                        // loop is not acted on until the loop ends.
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        spaceRun.Open();
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc, "fetching details from " + ReportName, 0);
                            }
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            // Lists the malware filter policies. Each returned policy produces one
                            // row, even a non-default policy for which no matching rule is found.
                            pscommand.AddCommand("Get-MalwareFilterPolicy");
                            powerShell.Commands = pscommand;

                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc, "collecting details for: " + result.Properties["Name"].Value.ToString(), i);
                                // The row is added before the branch and i advances after it for
                                // every policy. A non-default policy whose rule lookup returns
                                // nothing therefore still leaves a row, but one with no values.
                                dtMailFlow.Rows.Add();
                                string title = result.Properties["Name"].Value.ToString();
                                // Exact, case-sensitive match on "Default". No rule is looked up
                                // for that policy, so Applied To, Comments and Priority stay empty
                                // in its row.
                                if (title == "Default")
                                {
                                    dtMailFlow.Rows[i]["Name"] = title;
                                    // Action and the dates come from the policy object. The key
                                    // "whenChanged" still finds WhenChanged because PowerShell
                                    // member lookup by name ignores case.
                                    dtMailFlow.Rows[i]["Perform Action"] = result.Properties["Action"].Value.ToString();
                                    dtMailFlow.Rows[i]["When Created"] = result.Properties["WhenCreated"].Value.ToString();
                                    dtMailFlow.Rows[i]["When Modified"] = result.Properties["whenChanged"].Value.ToString();
                                    dtMailFlow.Rows[i]["Server Name"] = result.Properties["OriginatingServer"].Value.ToString();
                                }
                                else
                                {
                                    // A new PSCommand is assigned to the shared PowerShell object
                                    // for each rule lookup, replacing the listing command. The
                                    // outer loop is unaffected because psOutput was already fully
                                    // returned.
                                    PSCommand psterms = new PSCommand();
                                    psterms.AddCommand("Get-MalwareFilterRule");
                                    psterms.AddParameter("Identity", title);
                                    powerShell.Commands = psterms;
                                    Collection<PSObject> psOutputypre = powerShell.Invoke();
                                    // Every rule returned for this policy writes into the same row
                                    // i. If the lookup yields more than one rule, the values of
                                    // the last one remain.
                                    foreach (PSObject output in psOutputypre)
                                    {
                                        dtMailFlow.Rows[i]["Name"] = title;
                                        dtMailFlow.Rows[i]["Perform Action"] = result.Properties["Action"].Value.ToString();
                                        // Description and Comments are copied only when their
                                        // values are non-null, otherwise the cell stays empty. For
                                        // Priority the test is on the property object rather than
                                        // on its value.
                                        if (output.Properties["Description"].Value != null)
                                        {
                                            dtMailFlow.Rows[i]["Applied To"] = output.Properties["Description"].Value.ToString();
                                        }
                                        if (output.Properties["Comments"].Value != null)
                                        {
                                            dtMailFlow.Rows[i]["Comments"] = output.Properties["Comments"].Value.ToString();
                                        }
                                        if (output.Properties["Priority"] != null)
                                        {
                                            dtMailFlow.Rows[i]["Priority"] = output.Properties["Priority"].Value.ToString();
                                        }
                                        dtMailFlow.Rows[i]["When Created"] = result.Properties["WhenCreated"].Value.ToString();
                                        dtMailFlow.Rows[i]["When Modified"] = result.Properties["whenChanged"].Value.ToString();
                                        dtMailFlow.Rows[i]["Server Name"] = result.Properties["OriginatingServer"].Value.ToString();
                                    }
                                }
                                i++;
                            }

                            // A single save after every policy has been processed. An exception in
                            // any lookup skips it, and only the log entry remains.
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Get MalwareFilters", ex.Message);
                    }
                }
                finally
                {
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Get MalwareFilters", ex.Message);
            }
        }
        /// <summary>
        /// Writes one row for each journal rule returned by Get-JournalRule. Recipient goes to
        /// User, JournalEmailAddress to "Send Journal ReportsTo" and Scope to Conditions. Every
        /// value goes through ToString without a null test, so a null in any of them makes the
        /// inner catch log it, and the table is then not saved.
        /// </summary>
        public void GetJournalRule()
        {
            strOverAllDesc = strOverAllDesc + "Journal Rules";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        spaceRun.Open();

                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc, "fetching details from " + ReportName, 0);
                            }
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            pscommand.AddCommand("Get-JournalRule");
                            powerShell.Commands = pscommand;

                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                // Unlike the earlier progress calls, this one is not gated on
                                // IsSynchronousMode. It passes i, the number of rules already
                                // written, as its value.
                                objStatusUpdater.ReportProgress(strOverAllDesc, "collecting details for: " + result.Properties["Name"].Value.ToString(), i);

                                dtMailFlow.Rows.Add();
                                dtMailFlow.Rows[i]["Name"] = result.Properties["Name"].Value.ToString();
                                dtMailFlow.Rows[i]["User"] = result.Properties["Recipient"].Value.ToString();
                                dtMailFlow.Rows[i]["Send Journal ReportsTo"] = result.Properties["JournalEmailAddress"].Value.ToString();
                                dtMailFlow.Rows[i]["Conditions"] = result.Properties["Scope"].Value.ToString();
                                // The time of the last change is copied as text. This collector
                                // does not read a creation time.
                                dtMailFlow.Rows[i]["When Modified"] = result.Properties["WhenChanged"].Value.ToString();
                                i++;
                            }
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetJournalRule", ex.Message);
                    }
                }
                finally
                {
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetJournalRule", ex.Message);
            }
        }
        /// <summary>
        /// Writes one row for each retention tag from Get-RetentionPolicyTag. It turns the age
        /// limit into a day count and the enabled flag into Yes or No. Nothing checks the abort
        /// flag inside the loop, and the table is saved only when every tag has been copied without
        /// an exception.
        /// </summary>
        public void GetRetentionTags()
        {
            strOverAllDesc = strOverAllDesc + "Retention Tags";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        spaceRun.Open();
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            // Declared outside the loop. A tag whose RetentionEnabled text is
                            // neither "True" nor "False" keeps the Yes or No of the tag before it,
                            // or an empty string if it is the first tag.
                            string enabled = string.Empty;
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            pscommand.AddCommand("Get-RetentionPolicyTag");
                            powerShell.Commands = pscommand;
                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                dtMailFlow.Rows.Add();
                                string name = result.Properties["Name"].Value.ToString();
                                if (!IsSynchronousMode)
                                {
                                    objStatusUpdater.ReportProgress(strOverAllDesc, name, i);
                                }
                                dtMailFlow.Rows[i]["Name"] = name;
                                dtMailFlow.Rows[i]["Type"] = result.Properties["Type"].Value.ToString();
                                string Retention_Period;
                                // When AgeLimitForRetention is null, the cell stays empty.
                                // Otherwise its text is cut at the first dot and "days" is
                                // appended with no space, so a value shown as "30.00:00:00" gives
                                // "30days". Text with no dot is kept whole, so "12:00:00" would
                                // become "12:00:00days".
                                if (result.Properties["AgeLimitForRetention"].Value != null)
                                {
                                    Retention_Period = result.Properties["AgeLimitForRetention"].Value.ToString().Split('.')[0].Trim() + "days";
                                    dtMailFlow.Rows[i]["Retention Period"] = Retention_Period;
                                }
                                dtMailFlow.Rows[i]["Retention Action"] = result.Properties["RetentionAction"].Value.ToString();  
                                dtMailFlow.Rows[i]["Trigger"] = result.Properties["TriggerForRetention"].Value.ToString(); 
                                dtMailFlow.Rows[i]["When Created"] = result.Properties["WhenCreated"].Value.ToString();
                                dtMailFlow.Rows[i]["When Modified"] = result.Properties["WhenChanged"].Value.ToString();
                                // The boolean text is mapped to Yes or No through the enabled
                                // variable declared before the loop.
                                string enavled = result.Properties["RetentionEnabled"].Value.ToString();
                                if (enavled == "True")
                                {
                                    enabled = "Yes";
                                }
                                else if (enavled == "False")
                                {
                                    enabled = "No";
                                }
                                dtMailFlow.Rows[i]["Retention Enable"] = enabled;                                
                                dtMailFlow.Rows[i]["Server"] = result.Properties["OriginatingServer"].Value.ToString();
                                i++;
                            }
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetRetentionTags", ex.Message);
                    }
                }
                finally
                {
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetRetentionTags", ex.Message);
            }
        }

        /// <summary>
        /// Writes one row for each retention policy from Get-RetentionPolicy, with its linked tags
        /// in a single text cell. Progress is reported per policy by name. Nothing checks the abort
        /// flag once the loop starts, and the table is saved only if every policy is copied without
        /// an exception.
        /// </summary>
        public void GetRetionPolicies()
        {
            strOverAllDesc = strOverAllDesc + "Retention Policies";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;            
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        spaceRun.Open();
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            pscommand.AddCommand("Get-RetentionPolicy"); 
                            powerShell.Commands = pscommand;
                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                dtMailFlow.Rows.Add();
                                string name = result.Properties["Name"].Value.ToString();
                                dtMailFlow.Rows[i]["Name"] = name;
                                if (!IsSynchronousMode)
                                {
                                    objStatusUpdater.ReportProgress(strOverAllDesc, "Collecting Details For : " + name, i);
                                }
                                // RetentionPolicyTagLinks holds several links. The cell receives
                                // the one string that ToString produces for the whole value, not
                                // one row per tag.
                                dtMailFlow.Rows[i]["RetentionPolicyTagLinks"] = result.Properties["RetentionPolicyTagLinks"].Value.ToString();
                                dtMailFlow.Rows[i]["When Created"] = result.Properties["WhenCreated"].Value.ToString();
                                dtMailFlow.Rows[i]["When Modified"] = result.Properties["WhenChanged"].Value.ToString();
                                dtMailFlow.Rows[i]["Originating Server"] = result.Properties["OriginatingServer"].Value.ToString();
                                i++;
                            }
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetRetionPolicies", ex.Message);
                    }
                }
                finally
                {
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetTransportRules", ex.Message);
            }
        }
        /// <summary>
        /// Writes one row for each mail flow rule from Get-TransportRule: name, time of last
        /// change, description, priority and comments. Each optional property is tested both for
        /// presence and for a non-null value before use, so a rule that lacks a field leaves that
        /// cell empty instead of failing the report. The abort flag is checked twice: before
        /// loading settings, and again after the report table is loaded.
        /// </summary>
        public void GetTransportRules()
        {
            strOverAllDesc = strOverAllDesc + "Mail Flow Rules";
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtMailFlow = new System.Data.DataTable();
            Runspace spaceRun = null;
            int rCount = 0;
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.ReportProgress(strOverAllDesc, "Connecting to Exchange Server", rCount);
                }
                try
                {
                    try
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                        SecureString ExPassword = new SecureString();
                        foreach (char c in SelectedExchangePassword)
                        {
                            ExPassword.AppendChar(c);
                        }
                        PSCredential credential = null;
                        string URL = "http://" + SelectedExchangeServer + "/powershell?serializationLevel=Full";
                        string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                        credential = new PSCredential(SelectedExchangeUserName, ExPassword);
                        spaceRun = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                        int i = 0;
                        objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMailFlow);
                        // A second abort check, between the database read and the remote
                        // connection, so a cancel pressed while the table loads avoids opening the
                        // session. The return still passes through the finally, where spaceRun
                        // exists but is not open.
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        spaceRun.Open();
                        using (PowerShell powerShell = PowerShell.Create())
                        {
                            powerShell.Runspace = spaceRun;
                            PSCommand pscommand = new PSCommand();
                            pscommand.AddCommand("Get-TransportRule");

                            powerShell.Commands = pscommand;

                            Collection<PSObject> psOutput = powerShell.Invoke();
                            foreach (PSObject result in psOutput)
                            {
                                dtMailFlow.Rows.Add();
                                if (!IsSynchronousMode)
                                {
                                    objStatusUpdater.ReportProgress(strOverAllDesc, result.Properties["Name"].Value.ToString(), i);
                                }
                                dtMailFlow.Rows[i]["Rule Name"] = result.Properties["Name"].Value.ToString();
                                // WhenChanged and Description are stored as the raw objects, so
                                // the column types of the report table decide how they are kept.
                                // Priority and Comments are converted to text first.
                                if (result.Properties["WhenChanged"] != null && result.Properties["WhenChanged"].Value != null)
                                {
                                    dtMailFlow.Rows[i]["When Modified"] = result.Properties["WhenChanged"].Value;
                                }
                                if (result.Properties["Description"] != null && result.Properties["Description"].Value != null)
                                {
                                    dtMailFlow.Rows[i]["Description"] = result.Properties["Description"].Value;
                                }
                                if (result.Properties["Priority"] != null && result.Properties["Priority"].Value != null)
                                {
                                    dtMailFlow.Rows[i]["Priority"] = result.Properties["Priority"].Value.ToString();
                                }
                                if (result.Properties["Comments"] != null && result.Properties["Comments"].Value != null)
                                {
                                    dtMailFlow.Rows[i]["Comments"] = result.Properties["Comments"].Value.ToString();
                                }
                                i++;
                            }
                            // Saves once, after all rules. An exception in the loop means this
                            // method writes nothing to the database.
                            objdb.UpdateDatatable(dtMailFlow, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                            objdb = null;
                        }    
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetTransportRules", ex.Message);
                    }
                }
                finally
                {
                    if (spaceRun != null)
                    {
                        spaceRun.Dispose();
                        spaceRun.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetTransportRules", ex.Message);
            }
        }
        /// <summary>
        /// Turns the Autodiscover virtual directories into a two-column name/value list.
        /// GetReprotsusingPowershell fills a wide table with the fourteen fixed captions. Each cell
        /// of each directory then becomes its own row, with Column holding the caption and Value
        /// the cell. The finally block saves the rows built so far, so an abort part way through,
        /// or an exception after some rows, still stores those rows.
        /// </summary>
        public void Get_AutoDiscover_Report()
        {
            DataBaseTables objdb = new DataBaseTables();
            System.Data.DataTable dtAutodiscover = new System.Data.DataTable();
            try
            {
                string[] AutoDiscoverColumns;
                // The captions contain spaces for display. GetReprotsusingPowershell strips the
                // spaces to find each property, so "Internal Url" is read from InternalUrl and "WS
                // Security Authentication" from WSSecurityAuthentication. A caption whose joined
                // form names no property leaves that cell empty.
                AutoDiscoverColumns = new string[] {"Name", "Server", "Distinguished Name", "Live Id Basic Authentication", "Live Id Negotiate Authentication",
                "Basic Authentication", "Digest Authentication", "Windows Authentication", "OAuth Authentication", "Adfs Authentication",
                "Internal Url", "External Url", "Metabase Path", "WS Security Authentication"}; 
                System.Data.DataTable dtClusterNetwork = new System.Data.DataTable();                
                // Get Auto_Discover
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                string cmdlet = "Get-AutoDiscoverVirtualDirectory";
                GetReprotsusingPowershell(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, cmdlet, ref dtClusterNetwork, AutoDiscoverColumns);
                if (!IsSynchronousMode)
                {
                    // The dialog total is the number of directories, while the progress calls
                    // below pass 0 for every cell.
                    objStatusUpdater.TotalItemsCount = dtClusterNetwork.Rows.Count;
                }
                // The report table is read from the database only when there is something to
                // pivot. An empty result leaves dtAutodiscover with no rows, and the finally block
                // then saves nothing.
                if (dtClusterNetwork != null && dtClusterNetwork.Rows.Count > 0)
                {
                    objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtAutodiscover);
                    // a is the running output row across all directories. Each source row adds one
                    // output row per column, so two directories with fourteen columns fill rows 0
                    // to 27.
                    int a = 0;
                    for (int i = 0; dtClusterNetwork.Rows.Count > i; i++)
                    {
                        // Checked once per directory, before its cells are copied. Returning here
                        // still runs the finally, which saves the rows already built.
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        for (int j = 0; dtClusterNetwork.Columns.Count > j; j++)
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, dtClusterNetwork.Columns[j].Caption, 0);
                            }
                            dtAutodiscover.Rows.Add();
                            dtAutodiscover.Rows[a]["Column"] = dtClusterNetwork.Columns[j].Caption;
                            dtAutodiscover.Rows[a]["Value"] = dtClusterNetwork.Rows[i][j];
                            a++;
                        }
                    }
                }                
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Exchange_Certificate", ex.Message);
            }
            finally
            {
                
                //************************* Insert Data to the Database                                 
                if (dtAutodiscover.Rows.Count > 0)
                {
                    // The save sits in finally so it runs after a normal end, an abort return or a
                    // logged exception. The row count test skips the database write when nothing
                    // was produced.
                    objdb.UpdateDatatable(dtAutodiscover, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                }
            }
        }

        /// <summary>
        /// Saves the MX records of a domain derived from SelectedServerFQDN. MXRecordCollection
        /// resolves them into a table whose columns are the returned property names. Each record is
        /// copied into the report table under display captions, for example NameExchange as
        /// "Exchange FQDN" and TTL as "Time-To-Live (TTL)". Rows are saved in the finally block, so
        /// rows copied before an abort or an exception are kept.
        /// </summary>
        public void CollectMXRecord()
        {
            System.Data.DataTable dtMXReport = new System.Data.DataTable();
            DataBaseTables objdb = new DataBaseTables();
            try
            {
                System.Data.DataTable dtMXRecord = new System.Data.DataTable();
                // Get MX_Record
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                // The domain is derived from SelectedServerFQDN alone. The Exchange host and
                // credential fields are passed along, but the query runs in a local session.
                MXRecordCollection(SelectedServerFQDN,SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref dtMXRecord);
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.TotalItemsCount = dtMXRecord.Rows.Count;
                }
                if (dtMXRecord != null && dtMXRecord.Rows.Count > 0)
                {                    
                    objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtMXReport);
                    // The output row index is the same i as the source row, because dtMXReport
                    // gets exactly one new row per record. As in the other collectors, this relies
                    // on the loaded report table starting with no rows.
                    for (int i = 0; dtMXRecord.Rows.Count > i; i++)
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        if (!IsSynchronousMode)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, dtMXRecord.Rows[i]["Name"].ToString(), i);
                        }
                        dtMXReport.Rows.Add();
                        // Each named source column must exist in dtMXRecord. If the results lack
                        // one, for example Preference, that lookup throws, the catch logs it, and
                        // the finally saves the rows already copied.
                        dtMXReport.Rows[i]["Name"] = dtMXRecord.Rows[i]["Name"];
                        dtMXReport.Rows[i]["Query Type"] = dtMXRecord.Rows[i]["QueryType"];
                        dtMXReport.Rows[i]["Exchange"] = dtMXRecord.Rows[i]["Exchange"];
                        dtMXReport.Rows[i]["Exchange FQDN"] = dtMXRecord.Rows[i]["NameExchange"];
                        dtMXReport.Rows[i]["Preference"] = dtMXRecord.Rows[i]["Preference"];
                        dtMXReport.Rows[i]["Type"] = dtMXRecord.Rows[i]["Type"];
                        dtMXReport.Rows[i]["Data Length"] = dtMXRecord.Rows[i]["DataLength"];
                        dtMXReport.Rows[i]["Time-To-Live (TTL)"] = dtMXRecord.Rows[i]["TTL"];
                        dtMXReport.Rows[i]["Address"] = dtMXRecord.Rows[i]["Address"];
                        dtMXReport.Rows[i]["IPAddress"] = dtMXRecord.Rows[i]["IPAddress"];
                        dtMXReport.Rows[i]["IP4Address"] = dtMXRecord.Rows[i]["IP4Address"];
                    }
                }  return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectMXRecord", ex.Message);
            }
            finally
            {
                //************************* Insert Data to the Database  

                if (dtMXReport.Rows.Count > 0)
                { objdb.UpdateDatatable(dtMXReport, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + ""); }
               
            }
        }

        /// <summary>
        /// Saves the Exchange certificates of the selected server into the report table, one row
        /// per certificate. Properties are renamed to display captions, such as FriendlyName to
        /// "Friendly Name" and IsSelfSigned to "Self Signed". Unlike the MX and configuration
        /// reports, the save comes inside the try after the loop. An abort return or an exception
        /// in the loop therefore stores nothing.
        /// </summary>
        public void Exchange_Certificate()
        {
            try
            {
                System.Data.DataTable dtCertificate = new System.Data.DataTable();
                System.Data.DataTable dtsecurityCertificate = new System.Data.DataTable();
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                PowershellExchangeCertificate(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref dtsecurityCertificate);
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.TotalItemsCount = dtsecurityCertificate.Rows.Count;
                }
                if (dtsecurityCertificate != null && dtsecurityCertificate.Rows.Count > 0)
                {
                    // The report table is read only when certificates were found, so an empty
                    // result makes no database call at all.
                    DataBaseTables objdb = new DataBaseTables();
                    objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtCertificate);
                    for (int i = 0; dtsecurityCertificate.Rows.Count > i; i++)
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        // The DBNull test only decides whether a progress message is shown for
                        // this certificate. The row itself is still copied, with DBNull values
                        // included.
                        if (!IsSynchronousMode && Information.IsDBNull(dtsecurityCertificate.Rows[i]["Issuer"]) == false)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, dtsecurityCertificate.Rows[i]["Issuer"].ToString(), i);
                        }
                        dtCertificate.Rows.Add();
                        dtCertificate.Rows[i]["Issuer"] = dtsecurityCertificate.Rows[i]["Issuer"];
                        dtCertificate.Rows[i]["Subject"] = dtsecurityCertificate.Rows[i]["Subject"];
                        dtCertificate.Rows[i]["Friendly Name"] = dtsecurityCertificate.Rows[i]["FriendlyName"];
                        dtCertificate.Rows[i]["Not After"] = dtsecurityCertificate.Rows[i]["NotAfter"];
                        dtCertificate.Rows[i]["Not Before"] = dtsecurityCertificate.Rows[i]["NotBefore"];
                        dtCertificate.Rows[i]["Status"] = dtsecurityCertificate.Rows[i]["Status"];
                        dtCertificate.Rows[i]["Certificate Domains"] = dtsecurityCertificate.Rows[i]["CertificateDomains"];
                        dtCertificate.Rows[i]["Certificate Request"] = dtsecurityCertificate.Rows[i]["CertificateRequest"];
                        dtCertificate.Rows[i]["Self Signed"] = dtsecurityCertificate.Rows[i]["IsSelfSigned"];
                        dtCertificate.Rows[i]["Root CA type"] = dtsecurityCertificate.Rows[i]["RootCAtype"];
                        dtCertificate.Rows[i]["Services"] = dtsecurityCertificate.Rows[i]["Services"];
                        dtCertificate.Rows[i]["Private Key Exportable"] = dtsecurityCertificate.Rows[i]["PrivateKeyExportable"];
                        dtCertificate.Rows[i]["Public Key Size"] = dtsecurityCertificate.Rows[i]["PublicKeySize"];
                        dtCertificate.Rows[i]["Version"] = dtsecurityCertificate.Rows[i]["Version"];
                    }
                    if (dtCertificate.Rows.Count > 0)
                    {
                        objdb.UpdateDatatable(dtCertificate, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Exchange_Certificate", ex.Message);
            }
        }

        /// <summary>
        /// Reads one attribute of the server's RootDSE, such as "defaultNamingContext", over ADSI
        /// with the given credentials. It returns true only when both the bind and the read
        /// succeed. On any other outcome the ref result is null, including when ADsOpenObjectEx
        /// logs its own failure and returns false.
        /// </summary>
        public bool GetNamingContextDistinguishedName(string strServerName, string strUserName, string strPassword, string strNamingContextName, ref string strNamingContextDistinguishedName)
        {
            bool functionReturnValue = false;
            ActiveDs.IADs objIADs = null;
            string strADsPath = null;
            bool ReturnValue = false;
            try
            {
                ReturnValue = false;
                strNamingContextDistinguishedName = null;
                strADsPath = "LDAP://" + strServerName + "/RootDSE";
                if (ADsOpenObjectEx(strADsPath, strUserName, strPassword, ref objIADs))
                {
                    strNamingContextDistinguishedName = objIADs.Get(strNamingContextName);
                    ReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Create SQL Lite Database", ex.Message);
                ReturnValue = false;
                strNamingContextDistinguishedName = null;
            }
            finally
            {
                functionReturnValue = ReturnValue;
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Binds to an ADSI path with explicit credentials. Interaction.GetObject("LDAP:") returns
        /// the LDAP provider's namespace object, and its OpenDSObject opens strAdsPath as the given
        /// user. It returns true when the bind succeeds. On any exception it logs the message,
        /// leaves objIADs null and returns false. The provider reference is released in finally
        /// either way.
        /// </summary>
        public bool ADsOpenObjectEx(string strAdsPath, string strUserName, string strPassword, ref ActiveDs.IADs objIADs)
        {
            bool functionReturnValue = false;
            objIADs = null;
            ActiveDs.IADsOpenDSObject objIADsOpenDSObject = null;
            try
            {
                int lngReserved = 1;
                objIADsOpenDSObject = Interaction.GetObject("LDAP:") as ActiveDs.IADsOpenDSObject;
                objIADs = objIADsOpenDSObject.OpenDSObject(strAdsPath, strUserName, strPassword, lngReserved);
                functionReturnValue = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ADsOpenObjectEx", ex.Message);
            }
            finally
            {
                objIADsOpenDSObject = null;
            }
            return functionReturnValue;
        }
        public bool GetDefaultNamingContext(string strServerName, string strUserName, string strPassword, ref string strDefaultNamingContext)
        {
            bool functionReturnValue = false;
            bool ReturnValue = false;
            try
            {
                string strDefaultNamingContextRelative = "";
                strDefaultNamingContext = string.Empty;
                if (GetNamingContextDistinguishedName(strServerName, strUserName, strPassword, "defaultNamingContext", ref strDefaultNamingContextRelative))
                {
                    strDefaultNamingContext = "LDAP://" + strServerName + "/" + strDefaultNamingContextRelative;

                    ReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Create SQL Lite Database", ex.Message);
                ReturnValue = false;
                strDefaultNamingContext = string.Empty;
            }
            finally
            {
                functionReturnValue = ReturnValue;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Creates a DirectoryEntry for ADsPath. With no user name it uses the process's own
        /// credentials; otherwise it uses the given user, password and AuthenticationMode.
        /// DirectoryEntry binds only on first use, so true means the object was constructed, and a
        /// wrong path or password shows up later. An empty ADsPath returns false and leaves the ref
        /// argument as the caller passed it.
        /// </summary>
        public bool OpenDirectoryEntryObject(string ADsPath, string strUserName, string strPassword, AuthenticationTypes AuthenticationMode, ref System.DirectoryServices.DirectoryEntry objDirectoryEntry)
        {
            bool functionReturnValue = false;
            try
            {
                if (!string.IsNullOrEmpty(ADsPath))
                {
                    if (string.IsNullOrEmpty(strUserName))
                    {
                        objDirectoryEntry = new System.DirectoryServices.DirectoryEntry(ADsPath);
                    }
                    else
                    {
                        objDirectoryEntry = new System.DirectoryServices.DirectoryEntry(ADsPath, strUserName, strPassword, AuthenticationMode);
                    }
                    functionReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Create SQL Lite Database", ex.Message);
                functionReturnValue = false;
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Configures a DirectorySearcher over objDirectoryEntry with the given scope, filter and
        /// properties to load. A PageSize of 1000 turns on paged searching, so result sets larger
        /// than the server's page limit are fetched page by page. ServerPageTimeLimit bounds each
        /// page at ten seconds. A null PropertiesToLoad leaves the list empty, and the searcher
        /// then returns all properties.
        /// </summary>
        public bool OpenDirectorySearcher(DirectoryEntry objDirectoryEntry, SearchScope SearchScopeMode, string[] PropertiesToLoad, string FilterString, ref System.DirectoryServices.DirectorySearcher objDirectorySearcher)
        {
            try
            {

                objDirectorySearcher = new System.DirectoryServices.DirectorySearcher(objDirectoryEntry);

                objDirectorySearcher.SearchScope = SearchScopeMode;

                if (PropertiesToLoad != null)
                {
                    objDirectorySearcher.PropertiesToLoad.AddRange(PropertiesToLoad);
                }

                objDirectorySearcher.PageSize = 1000;
                objDirectorySearcher.Filter = FilterString;
                objDirectorySearcher.ServerPageTimeLimit = TimeSpan.FromSeconds(10);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Create SQL Lite Database", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Resolves the MX records of a domain derived from ServerFQDN with Resolve-DnsName, in a
        /// local runspace that has the DnsClient module imported. It fills ResultedTableValue with
        /// one column per property name seen in any result and one row per result. strExServerName
        /// plays no part in the query; only ServerFQDN decides which domain is resolved.
        /// </summary>
        public void MXRecordCollection(string ServerFQDN, string strExServerName, string strExUserName, string strExPassword, ref System.Data.DataTable ResultedTableValue)
        {
            try
            {
                Runspace runspace = null;
                List<string> str = new List<string>();
                PowerShell ps = PowerShell.Create();
                Collection<PSObject> PsHandler = new Collection<PSObject>();
                SecureString ExPassword = new SecureString();
                foreach (char c in strExPassword)
                {
                    ExPassword.AppendChar(c);
                }
                PSCredential credential = new PSCredential(strExUserName, ExPassword);
                InitialSessionState iss = InitialSessionState.CreateDefault();
                iss.ImportPSModule(new [] { "DnsClient" });
                runspace = RunspaceFactory.CreateRunspace(iss);
                runspace = RunspaceFactory.CreateRunspace(iss);
                System.Text.StringBuilder sdserverFQDN = new System.Text.StringBuilder();
                string[] serverFQDN = null;
                // Splits ServerFQDN on dots and keeps every part whose text differs from both the
                // first and the last part, joined with no separator; ".com" is appended when the
                // query is built. For "mail.example.org" the kept part is "example", giving
                // "example.com". For "ex1.corp.example.net" the kept parts are "corp" and
                // "example", giving "corpexample.com". Parts are compared by value, so a middle
                // part equal to the first or last label is dropped too.
                if (ServerFQDN != null)
                {
                    // An empty ServerFQDN leaves serverFQDN null. The foreach below then throws,
                    // and the outer catch logs the error with no rows added.
                    if(ServerFQDN != string.Empty)
                    {
                        serverFQDN = ServerFQDN.Split('.');
                    }
                    
                    foreach (string val in serverFQDN)
                    {
                        if ((serverFQDN[0] != val) && (serverFQDN[serverFQDN.Length - 1] != val))
                        {
                            sdserverFQDN.Append(val.ToString());
                        }
                    }
                }
                try
                {
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connecting to Exchange Server", 0);
                    }
                    runspace.Open();
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connected to Exchange Server", 0);
                    }
                    try
                    {
                        // An MX query can return records of more than one type. That is why the
                        // columns below are the union of the property names across all results
                        // rather than those of the first result.
                        ps.AddCommand("Resolve-DNSName");                   
                        ps.AddParameter("Name", sdserverFQDN.ToString() + ".com");
                        ps.AddParameter("Type", "MX");                       

                        ps.Runspace = runspace;
                        PsHandler = ps.Invoke();

                        if (PsHandler != null)
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting report for MX record", 0);
                            }
                            foreach (PSObject a in PsHandler)
                            {
                                // Collects property names in first-seen order without duplicates.
                                // The loop after it adds a column only for names the caller's
                                // table does not already have.
                                foreach (PSMemberInfo info in a.Properties)
                                {
                                    if (!str.Contains(info.Name))
                                    {
                                        str.Add(info.Name);
                                    }
                                }
                            }
                            foreach (string col in str)
                            {
                                if (!ResultedTableValue.Columns.Contains(col))
                                {
                                    ResultedTableValue.Columns.Add(col);
                                }
                            }
                            int rowIndex = 0;
                            foreach (PSObject result in PsHandler)
                            {
                                ResultedTableValue.Rows.Add();
                                // Each column's value is read by the column caption from the
                                // current result. The IsDBNull test compares the property object
                                // with DBNull, and the caption test leaves columns with an empty
                                // caption unset.
                                for (int i = 0; ResultedTableValue.Columns.Count > i; i++)
                                {
                                    if (Information.IsDBNull(result.Properties[ResultedTableValue.Columns[i].Caption]) == false && ResultedTableValue.Columns[i].Caption != "")
                                    {
                                        ResultedTableValue.Rows[rowIndex][i] = result.Properties[ResultedTableValue.Columns[i].Caption].Value;
                                    }
                                }
                                rowIndex++;
                            }
                        }
                    }
                    catch (RemoteException ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
                    }
                    finally
                    {
                        // Closes the runspace and disposes the PowerShell object after the query,
                        // whether it succeeded or failed and was logged.
                        runspace.Close();
                        runspace.Dispose();
                        ps.Dispose();
                    }
                }
                catch (PSSnapInException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "MXRecordCollection", ex.Message);
            }
        }
        /// <summary>
        /// Runs Get-ExchangeCertificate on the remote Exchange shell and fills ResultedTableValue
        /// with one column per property name seen across the results and one row per certificate.
        /// Piping through Select-Object -Property * copies every property of each certificate onto
        /// a new object before it is returned, so the names gathered from a.Properties cover all of
        /// them. Exceptions at each stage are logged under "ConnectionPowershell", and any rows
        /// already added are left in place.
        /// </summary>
        public void PowershellExchangeCertificate(string strExServerName, string strExUserName, string strExPassword, ref System.Data.DataTable ResultedTableValue)
        {
            try
            {
              
                Runspace runspace = null;
                List<string> str = new List<string>();
                PowerShell ps = PowerShell.Create();
                Collection<PSObject> PsHandler = new Collection<PSObject>();
                SecureString ExPassword = new SecureString();
                foreach (char c in strExPassword)
                {
                    ExPassword.AppendChar(c);
                }
                PSCredential credential = null;
                string URL = "http://" + strExServerName + "/powershell?serializationLevel=Full";
                string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                credential = new PSCredential(strExUserName, ExPassword);
                runspace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                try
                {
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connecting to Exchange Server", 0);
                    }
                    runspace.Open();
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connected to Exchange PowerShell", 0);
                    }
                    try
                    {
                        // The two AddCommand calls build one pipeline, Get-ExchangeCertificate |
                        // Select-Object. AddParameter applies to the last command added, so
                        // Property=* belongs to Select-Object.
                        ps.AddCommand("Get-ExchangeCertificate");
                        ps.AddCommand("select-Object");
                        ps.AddParameter("Property", "*");

                        ps.Runspace = runspace;
                        PsHandler = ps.Invoke();

                        if (PsHandler != null)
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting Exchange Certificate List", 0);
                            }

                            foreach (PSObject a in PsHandler)
                            {
                                foreach (PSMemberInfo info in a.Properties)
                                {
                                    if (!str.Contains(info.Name))
                                    {
                                        str.Add(info.Name);
                                    }
                                }
                            }
                            foreach (string col in str)
                            {
                                if (!ResultedTableValue.Columns.Contains(col))
                                {
                                    ResultedTableValue.Columns.Add(col);
                                }
                            }
                            int rowIndex = 0;
                            foreach (PSObject result in PsHandler)
                            {
                                ResultedTableValue.Rows.Add();
                                // Same copy by name as in MXRecordCollection: every column is read
                                // from the property of the same name on each certificate.
                                for (int i = 0; ResultedTableValue.Columns.Count > i; i++)
                                {
                                    if (Information.IsDBNull(result.Properties[ResultedTableValue.Columns[i].Caption]) == false && ResultedTableValue.Columns[i].Caption != "")
                                    {
                                        ResultedTableValue.Rows[rowIndex][i] = result.Properties[ResultedTableValue.Columns[i].Caption].Value;
                                    }
                                }
                                rowIndex++;
                            }
                        }
                    }
                    catch (RemoteException ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                    }
                    finally
                    {
                        // Ends the remote session and disposes the PowerShell object whether the
                        // command succeeded or not.
                        runspace.Close();
                        runspace.Dispose();
                        ps.Dispose();
                        credential = null;
                    }
                }
                catch (PSSnapInException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
            }
        }

        /// <summary>
        /// Runs the cmdlet named by PSCmdlets, with no parameters, on the remote Exchange shell and
        /// returns its objects as rows of ResultedTableValue. With listofColumns, the table gets
        /// exactly those captions, and each is read from the property named by the caption without
        /// spaces. Without it, the columns are the union of the returned property names. Each cell
        /// is copied in its own try, so a caption with no matching property leaves DBNull in that
        /// cell instead of failing the whole call.
        /// </summary>
        public void GetReprotsusingPowershell(string strExServerName, string strExUserName, string strExPassword, string PSCmdlets, ref System.Data.DataTable ResultedTableValue,string[] listofColumns=null)
        {
            try
            {
                
                Runspace runspace = null;
                List<string> str = new List<string>();
                PowerShell ps = PowerShell.Create();
                Collection<PSObject> PsHandler = new Collection<PSObject>();
                SecureString ExPassword = new SecureString();
                foreach (char c in strExPassword)
                {
                    ExPassword.AppendChar(c);
                }
                PSCredential credential = null;
                string URL = "http://" + strExServerName + "/powershell?serializationLevel=Full";
                string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                credential = new PSCredential(strExUserName, ExPassword);                
                runspace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                try
                {
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connecting to Exchange Server", 0);
                    }
                    runspace.Open();
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connected to Exchange PowerShell", 0);
                    }
                    try
                    {
                        // PSCmdlets is added as a bare command name, so callers pass only a cmdlet
                        // such as Get-OutlookAnywhere and cannot attach parameters through this
                        // method.
                        ps.AddCommand(PSCmdlets);
                        ps.Runspace = runspace;
                        PsHandler = ps.Invoke();

                        if (PsHandler != null)
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting Exchange Details", 0);
                            }
                            if (listofColumns != null)
                            {
                                foreach (string col in listofColumns)
                                {
                                    if (!ResultedTableValue.Columns.Contains(col))
                                    {
                                        ResultedTableValue.Columns.Add(col);
                                    }
                                }
                            }
                            else
                            {
                                foreach (PSObject a in PsHandler)
                                {
                                    foreach (PSMemberInfo info in a.Properties)
                                    {
                                        if (!str.Contains(info.Name))
                                        {
                                            str.Add(info.Name);
                                        }
                                    }
                                }
                                foreach (string col in str)
                                {
                                    if (!ResultedTableValue.Columns.Contains(col))
                                    {
                                        ResultedTableValue.Columns.Add(col);
                                    }
                                }
                            }
                            string colValue = string.Empty;
                            int rowIndex = 0;
                            foreach (PSObject result in PsHandler)
                            {
                                ResultedTableValue.Rows.Add();
                                for (int i = 0; ResultedTableValue.Columns.Count > i; i++)
                                {
                                    try
                                    {
                                        // With a caller's list, the lookup name is the caption
                                        // with all spaces removed, so "External Host Name" becomes
                                        // ExternalHostName. Without a list, the caption already is
                                        // the property name.
                                        if (listofColumns != null)
                                        {
                                            colValue = ResultedTableValue.Columns[i].Caption.ToString();                                            
                                            colValue =  colValue.Replace(" ", "");
                                        }
                                        else
                                        {
                                            colValue = ResultedTableValue.Columns[i].Caption;
                                        }
                                        // For an unknown name the Properties indexer gives null,
                                        // which IsDBNull does not count as DBNull, so reading
                                        // Value then throws. The empty catch below turns that into
                                        // an empty cell.
                                        if (Information.IsDBNull(result.Properties[colValue]) == false && ResultedTableValue.Columns[i].Caption != "")
                                        {
                                                ResultedTableValue.Rows[rowIndex][i] = result.Properties[colValue].Value;                                               
                                        }                                        
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                rowIndex++;
                            }
                        }
                    }
                    catch (RemoteException ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
                    }
                    finally
                    {
                        runspace.Close();
                        runspace.Dispose();
                        ps.Dispose();
                        credential = null;
                    }
                }
                catch (PSSnapInException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetReprotsusingPowershell", ex.Message);
            }
        }

        /// <summary>
        /// Pivots the organization configuration into Column/Value rows.
        /// GetExchangeConfigurationusingPowershell returns a table with 25 fixed columns, usually
        /// holding one row. Every cell becomes a row with the caption and its value, so one
        /// configuration object yields 25 rows. The finally block saves the rows produced, also
        /// after an abort or a logged exception.
        /// </summary>
        public void GetExchangeConfiguration()
        {
            System.Data.DataTable dtExchangeConfiguration = new System.Data.DataTable();
            DataBaseTables objdb = new DataBaseTables();
            try
            {
                System.Data.DataTable dttempExchangeConfig = new System.Data.DataTable();
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                GetExchangeConfigurationusingPowershell(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, ref dttempExchangeConfig);
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.TotalItemsCount = dttempExchangeConfig.Rows.Count;
                }
                if (dttempExchangeConfig != null && dttempExchangeConfig.Rows.Count > 0)
                {                 
                    objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtExchangeConfiguration);
                    // a counts output rows across all source rows. Progress is reported with the
                    // source row index i, which stays 0 when there is a single configuration
                    // object.
                    int a = 0;
                    for (int i = 0; dttempExchangeConfig.Rows.Count > i; i++)
                    {
                        // Checked before each source row. With a single configuration object this
                        // means one check, made before any cell is copied.
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        for (int j = 0; dttempExchangeConfig.Columns.Count > j; j++)
                        {
                            if (!IsSynchronousMode)
                            {
                                objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting Exchange Configuration Details for  " + dttempExchangeConfig.Columns[j].Caption, i);
                            }
                            dtExchangeConfiguration.Rows.Add();
                            dtExchangeConfiguration.Rows[a]["Column"] = dttempExchangeConfig.Columns[j].Caption;
                            dtExchangeConfiguration.Rows[a]["Value"] = dttempExchangeConfig.Rows[i][j];
                            a++;
                        }
                    }   
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "Exchange_Certificate", ex.Message);
            }
            finally
            {
                //************************* Insert Data to the Database                                 
                if (dtExchangeConfiguration.Rows.Count > 0)
                {
                    objdb.UpdateDatatable(dtExchangeConfiguration, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                }
            }
        }

        /// <summary>
        /// Runs Get-OrganizationConfig on the remote Exchange shell and fills ResultedTable with a
        /// fixed list of 25 captions, one row per returned object. Each caption is read from the
        /// property named by the caption without spaces, so "Exchange Version" is read from
        /// ExchangeVersion and "EWS BlockList" from EWSBlockList. A property that is not found
        /// leaves its cell empty. Other failures are logged under "GetPowerShellReport".
        /// </summary>
        public void GetExchangeConfigurationusingPowershell(string strExchangeServerName, string strExUserName, string StrExPassword, ref System.Data.DataTable ResultedTable)
        {
            try
            {
                string[] ExchangeOrganizationConfig;
                ExchangeOrganizationConfig = new string[] {"Name", "Identity", "Distinguished Name", "Default Public Folder Deleted Item Retention", "Default Public Folder Moved Item Retention",
                "Public Folders Locked For Migration", "Public Folder Migration Complete", "Public Folders Enabled", "Activity Based Authentication Timeout Interval",
                "Apps For Office Enabled", "Distribution Group Default OU", "Distribution Group Naming Policy", "EWS BlockList", "Exchange Notification Enabled", "Industry",
                "Read Tracking Enabled", "Max Concurrent Migrations", "Is Excluded From Onboard Migration", "Is Excluded From Offboard Migration", "Hybrid Configuration Status", 
                "Is Licensing Enforced", "Is Tenant Access Blocked", "Remote Public Folder Mailboxes", "Service Plan", "Exchange Version"};

                Runspace runspace = null;             
                PowerShell ps = PowerShell.Create();
                Collection<PSObject> PsHandler = new Collection<PSObject>();
                SecureString ExPassword = new SecureString();
                foreach (char c in StrExPassword)
                {
                    ExPassword.AppendChar(c);
                }
                PSCredential credential = null;
                credential = new PSCredential(strExUserName, ExPassword);
                
                string URL = "http://" + strExchangeServerName + "/powershell?serializationlevel=Full";
                string ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                // This only describes the connection. The session is opened inside the try below,
                // so a failure to connect is logged here rather than passed back to
                // GetExchangeConfiguration.
                runspace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri(URL), ShellUri, credential));
                
                try
                {
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connecting to Exchange Server", 0);
                    }
                    runspace.Open();
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connected to Exchange PowerShell", 0);
                    }
                    ps.AddCommand("Get-OrganizationConfig");
                    ps.Runspace = runspace;
                    PsHandler = ps.Invoke();

                    if (PsHandler != null)
                    {
                        if (!IsSynchronousMode)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting to Exchange Configuration", 0);
                        }
                        foreach (string col in ExchangeOrganizationConfig)
                        {
                            if (!ResultedTable.Columns.Contains(col))
                            {
                                ResultedTable.Columns.Add(col);
                            }
                        }
                        string colValue = string.Empty;
                        int rowIndex = 0;
                        foreach (PSObject result in PsHandler)
                        {
                            ResultedTable.Rows.Add();
                            for (int i = 0; ResultedTable.Columns.Count > i; i++)
                            {
                                colValue = ResultedTable.Columns[i].Caption.ToString();
                                colValue = colValue.Replace(" ", "");
                                // For a missing name the indexer gives null, which IsDBNull does
                                // not treat as DBNull, so every column reaches the try. First
                                // throws InvalidOperationException when no property has exactly
                                // that name, and the empty catch turns that into an empty cell.
                                // The comparison in First is case-sensitive, so a caption must
                                // match the property's spelling exactly.
                                if (Information.IsDBNull(result.Properties[colValue]) == false)
                                {
                                    try
                                    {
                                        PSPropertyInfo pi = result.Properties.First(c => c.Name == colValue);
                                        if (result.Properties.Contains(pi))
                                        {
                                            ResultedTable.Rows[rowIndex][i] = result.Properties[colValue].Value;
                                        }                                        
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                colValue = string.Empty;
                            }
                            rowIndex++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetPowerShellReport", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "GetPowerShellReport", ex.Message);
            }
        }

        /// <summary>
        /// Exchange DNS Settings
        /// </summary>
        public void DNS_Settings_Report()
        {
            // Collects four DNS server views (forwarders, global name zone, server settings and
            // zones) and flattens them into the single report table dtDNSSettings, where Name
            // holds the source table's name. The save is in the finally block, so rows built
            // before an abort or an exception are kept.
            System.Data.DataTable dtDNSSettings = new System.Data.DataTable();
            DataBaseTables objdb = new DataBaseTables();
            try
            {
                // tb1 is rebuilt on every call, and its order must match cmdLets below.
                // QueryScript writes the output of the n-th command into the n-th table, so the
                // names given here label the right data only while both lists stay in step.
                tb1 = new List<System.Data.DataTable>();
                int a = 0;
                System.Data.DataTable dtServerForwarder = new System.Data.DataTable("Server Forwarder");
                System.Data.DataTable dtServerGlobalNameZone = new System.Data.DataTable("Server Global Name Zone");
                System.Data.DataTable dtServerSetting = new System.Data.DataTable("Server settings");                
                System.Data.DataTable dtServerZone = new System.Data.DataTable("Server Zone");
                tb1.Add(dtServerForwarder);
                tb1.Add(dtServerGlobalNameZone);                
                tb1.Add(dtServerSetting);
                tb1.Add(dtServerZone);
                List<PowerShell> cmdLets = new List<PowerShell>();
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                // Single quotes are doubled because the host name is placed inside a single-quoted
                // PowerShell string. A value O'Host becomes 'O''Host', which PowerShell reads back
                // as O'Host. A null server name becomes an empty string first.
                string escapedServer = (SelectedExchangeServer ?? string.Empty).Replace("'", "''");
                // Each PowerShell object holds two scripts. The first opens a CIM session to the
                // server with $cred, which QueryScript sets in its runspace before invoking. The
                // second runs one DNS server cmdlet over that session. The objects are created
                // without a runspace, and QueryScript attaches its own.
                cmdLets.Add(PowerShell.Create().AddScript("$s = New-CimSession -ComputerName '" + escapedServer + "' -Credential $cred").AddScript("Get-DNSServerForwarder -CimSession $s"));   
                cmdLets.Add(PowerShell.Create().AddScript("$s = New-CimSession -ComputerName '" + escapedServer + "' -Credential $cred").AddScript("Get-DNSServerGlobalNameZone -CimSession $s"));              
                cmdLets.Add(PowerShell.Create().AddScript("$s = New-CimSession -ComputerName '" + escapedServer + "' -Credential $cred").AddScript("Get-DNSServerSetting -CimSession $s -all"));              
                cmdLets.Add(PowerShell.Create().AddScript("$s = New-CimSession -ComputerName '" + escapedServer + "' -Credential $cred").AddScript("Get-DNSServerZone -CimSession $s"));

                // Fills the four tables in place. The report table is loaded from the database
                // only after all DNS queries have run.
                QueryScript(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, cmdLets, ref tb1);
                objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref dtDNSSettings);
                if (!IsSynchronousMode)
                {
                    // The total is the number of source tables, four. Progress is then reported
                    // once per table, with the table's index.
                    objStatusUpdater.TotalItemsCount = tb1.Count;
                }
                if (tb1 != null && tb1.Count > 0)
                {                   
                    for (int i = 0;tb1.Count>i;i++)
                    {
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        if (!IsSynchronousMode)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting Report for " + tb1[i].TableName, i);
                        }
                        if (tb1[i].Rows.Count > 0)
                        {                                                                                   
                            // Every table except "Server Zone" is flattened cell by cell. Only
                            // columns that GetDnsColumnName knows become rows, with Zone Name
                            // holding the friendly caption and Zone Type the value. For example, a
                            // forwarder row with UseRootHint True and Timeout 3 yields "Use Root
                            // Hints"/True and "Time out"/3, and unknown columns are dropped.
                            if (tb1[i].TableName != "Server Zone")
                            {
                                for(int j=0;tb1[i].Rows.Count>j;j++)
                                {
                                    for (int k = 0; tb1[i].Columns.Count > k; k++)
                                    {
                                        // GetDnsColumnName serves both as the filter, where an
                                        // empty result means skip, and as the source of the
                                        // caption. PSComputerName and ComputerName both map to
                                        // "Computer Name", so a table that has both columns gives
                                        // two rows with that caption.
                                        if (!string.IsNullOrEmpty(GetDnsColumnName(tb1[i].Columns[k].Caption.ToString())))
                                        {
                                            dtDNSSettings.Rows.Add();
                                            dtDNSSettings.Rows[a]["Name"] = tb1[i].TableName;
                                            dtDNSSettings.Rows[a]["Zone Name"] = GetDnsColumnName(tb1[i].Columns[k].Caption.ToString());                                            
                                            dtDNSSettings.Rows[a]["Zone Type"] = tb1[i].Rows[j][k];
                                            a++;
                                        }
                                    }
                                }                                
                            }
                            else
                            {
                                // "Server Zone" gets a header row first. Each report column is
                                // filled with its own column name, so the "Zone Name" column holds
                                // the text "Zone Name", except Name, which gets the table name.
                                // The zone rows that follow are labelled by this row.
                                string[] sArray = dtDNSSettings.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).ToArray();                                
                                dtDNSSettings.Rows.Add();
                                for (int j = 0; j < dtDNSSettings.Columns.Count; j++)
                                {
                                    if (sArray[j] == "Name")
                                    {
                                        dtDNSSettings.Rows[a]["Name"] = tb1[i].TableName;
                                    }
                                    else
                                    {
                                        dtDNSSettings.Rows[a][sArray[j]] = sArray[j];
                                    }
                                }
                                a++;
                                // Then one row per zone copies named properties such as ZoneName,
                                // ZoneType and IsDsIntegrated into their captions. Each of these
                                // source columns must exist in the zone table: a missing one
                                // throws, the catch logs it, and the finally still saves earlier
                                // rows. The abort flag is checked once per zone.
                                for (int j = 0; tb1[i].Rows.Count > j; j++)
                                {
                                    if (IsProcessAborted)
                                    {
                                        return;
                                    }
                                    dtDNSSettings.Rows.Add();
                                    dtDNSSettings.Rows[a]["Name"] = tb1[i].TableName;
                                    dtDNSSettings.Rows[a]["Zone Name"] =  tb1[i].Rows[j]["ZoneName"];                                    
                                    dtDNSSettings.Rows[a]["Zone Type"] = tb1[i].Rows[j]["ZoneType"];
                                    dtDNSSettings.Rows[a]["PS Computer Name"] = tb1[i].Rows[j]["PSComputerName"];
                                    dtDNSSettings.Rows[a]["Show Computer Name"] = tb1[i].Rows[j]["PSShowComputerName"]; 
                                    dtDNSSettings.Rows[a]["Distinguished Name"] = tb1[i].Rows[j]["DistinguishedName"];
                                    dtDNSSettings.Rows[a]["Is Auto Created"] = tb1[i].Rows[j]["IsAutoCreated"];
                                    dtDNSSettings.Rows[a]["Is Ds Integrated"] = tb1[i].Rows[j]["IsDsIntegrated"];
                                    dtDNSSettings.Rows[a]["Is Paused"] = tb1[i].Rows[j]["IsPaused"];
                                    dtDNSSettings.Rows[a]["Is Read Only"] = tb1[i].Rows[j]["IsReadOnly"];
                                    dtDNSSettings.Rows[a]["Is ReverseLookup Zone"] = tb1[i].Rows[j]["IsReverseLookupZone"];
                                    dtDNSSettings.Rows[a]["Is ShutDown"] = tb1[i].Rows[j]["IsShutdown"];
                                    dtDNSSettings.Rows[a]["Directory Partition Name"] = tb1[i].Rows[j]["DirectoryPartitionName"];
                                    dtDNSSettings.Rows[a]["Dynamic Update"] = tb1[i].Rows[j]["DynamicUpdate"];
                                    dtDNSSettings.Rows[a]["Is Plugin Enabled"] = tb1[i].Rows[j]["IsPluginEnabled"];
                                    dtDNSSettings.Rows[a]["Notify"] = tb1[i].Rows[j]["Notify"];
                                    dtDNSSettings.Rows[a]["Replication Scope"] = tb1[i].Rows[j]["ReplicationScope"];
                                    a++;
                                }
                                
                            }                            
                           
                        }
                        
                    }
                   
                }
                cmdLets.Clear();
                cmdLets = null;
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectListofMailbox", ex.Message);
            }
            finally
            { //************************* Insert Data to the Database   

                // The save is in finally so rows from completed tables survive an abort return or
                // a logged exception. An empty result writes nothing.
                if (dtDNSSettings.Rows.Count > 0)
                {
                    objdb.UpdateDatatable(dtDNSSettings, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                }                
            }
        }
        /// <summary>
        /// Exchange_Owa_Enabled_Report
        /// </summary>
        public void CollectOwaEnabledReport()
        {
            // Collects Outlook Anywhere settings with Get-OutlookAnywhere and stores each setting
            // of each returned directory as a Column/Value row. The dialog total is fixed at 2,
            // and progress is reported as step 1. Unlike the similar pivot reports, the save is
            // inside the try, so an exception while copying stores nothing. The abort flag is
            // checked once, after the remote call has finished.
            try
            {
                if (!IsSynchronousMode)
                {
                    objStatusUpdater.TotalItemsCount = 2;
                }
                string[] OutlookAnywayEnabled;
                // Thirteen captions, each read from the property named by the caption without
                // spaces, for example "External Host Name" from ExternalHostName and "IIS
                // Authentication Methods" from IISAuthenticationMethods. Lookup by name ignores
                // case, so "External Clients Require SSl" would match a property spelled with SSL.
                // Captions with no matching property leave empty cells.
                OutlookAnywayEnabled = new string[] {"Name", "Server Name", "ID", "External Host Name", "Internal Host Name", "Distinguished Name", "IIS Authentication Methods",
                "External Client Authentication Method", "Internal Client Authentication Method",  "External Clients Require SSl",  "Internal Clients Require SSl",  "Metabase Path",  "Admin Display Version"};
                GetServerDetails(SelectedServerFQDN, ref SelectedExchangeServer, ref SelectedExchangeUserName, ref SelectedExchangePassword, ref SelectedExchangeVersion);
                System.Data.DataTable dtMailSummary = new System.Data.DataTable();                
                string cmdlet = "Get-OutlookAnywhere";
                GetReprotsusingPowershell(SelectedExchangeServer, SelectedExchangeUserName, SelectedExchangePassword, cmdlet, ref dtMailSummary, OutlookAnywayEnabled);
                System.Data.DataTable TempdtMailboxSummary = new System.Data.DataTable();
                DataBaseTables objdb = new DataBaseTables();
                objdb.GetResultedTable(DBName, "Select * from " + ReportName.ToString() + "", ref TempdtMailboxSummary);
                if (dtMailSummary != null)
                {
                    // With no rows, UpdateDatatable is not called and this method writes nothing
                    // to the database.
                    if (dtMailSummary.Rows.Count > 0)
                    {
                        if (!IsSynchronousMode)
                        {
                            objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting OWA Information", 1);
                        }
                        if (IsProcessAborted)
                        {
                            return;
                        }
                        // E counts output rows across all directories, so two directories with 13
                        // columns each fill rows 0 to 25.
                        int E = 0;
                        for (int i = 0; dtMailSummary.Rows.Count > i; i++)
                        {
                            for (int j = 0; dtMailSummary.Columns.Count > j; j++)
                            {
                                if (!IsSynchronousMode)
                                {
                                    objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Collecting OWA Information", 1);
                                }
                                TempdtMailboxSummary.Rows.Add();
                                TempdtMailboxSummary.Rows[E]["Column"] = dtMailSummary.Columns[j].Caption;
                                TempdtMailboxSummary.Rows[E]["Value"] = dtMailSummary.Rows[i][j];
                                E = E + 1;
                            }
                        }
                        if(TempdtMailboxSummary.Rows.Count>0)
                        {
                            objdb.UpdateDatatable(TempdtMailboxSummary, ReportName.ToString(), DBName, "Select * from " + ReportName.ToString() + "");
                        }                        
                    }
                }
                else
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectOwaEnabledReport", "No Mailbox Collected");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "CollectOwaEnabledReport", ex.Message);
            }
        }

        /// <summary>
        /// Maps a raw DNS server property name to its report caption, for example UseRootHint to
        /// "Use Root Hints" and Timeout to "Time out". The match is exact and case-sensitive. Any
        /// name not listed returns an empty string, including the Cim* properties, and
        /// DNS_Settings_Report leaves such columns out. Adding a case is therefore what makes a new
        /// DNS property appear in the report.
        /// </summary>
        private string GetDnsColumnName(string ColumnName)
        {     
            string ColName = ColumnName;         
            switch (ColName)
            {
                case "EnableReordering": 
                    {
                        ColName = "Enable Reordering"; 
                    }
                    break;
                case "IPAddress":
                    {
                        ColName = "IP Address";
                    }
                    break;
                case "ReorderedIPAddress":
                    {
                        ColName = "Reordered IP Address";
                    }
                    break;
                case "Timeout":
                    {
                        ColName = "Time out";
                    }
                    break;
                case "UseRootHint":
                    {
                        ColName = "Use Root Hints";
                    }
                    break;
                   case "PSComputerName":
                    {
                        ColName = "Computer Name";
                    }
                    break;
                case "AlwaysQueryServer":
                    {
                        ColName = "Always Query Server";
                    }
                    break;
                    case "BlockUpdates":
                    {
                        ColName = "Block Updates";
                    }
                    break;
                case "Enable":
                    {
                        ColName = "Is Enabled";
                    }
                    break;
                    case "GlobalOverLocal":
                    {
                        ColName = "Use Global over Local";
                    }
                    break;
                case "PreferAaaa":
                    {
                        ColName = "Prefer Aaaa";
                    }
                    break;
                case "SendTimeout":
                    {
                        ColName = "Send Timeout";
                    }
                    break;
                case "ServerQueryInterval":
                    {
                        ColName = "Server Query Interval";
                    }
                    break;
                case "AllIPAddress":
                    {
                        ColName = "All IP Address";
                    }
                    break;
                case "AllowReadOnlyZoneTransfer":
                    {
                        ColName = "Allow ReadOnly Zone Transfer";
                    }
                    break;
                case "AllowUpdate":
                    {
                        ColName = "Allow Update";
                    }
                    break;
                case "AutoCacheUpdate":
                    {
                        ColName = "Auto Cache Update";
                    }
                    break;
                    case "AutoConfigFileZones":
                    {
                        ColName = "Auto Config File Zones";
                    }
                    break;
                case "BuildNumber":
                    {
                        ColName = "Build Number";
                    }
                    break;
                case "ComputerName":
                    {
                        ColName = "Computer Name";
                    }
                    break;
                case "DisableAutoReverseZone":
                    {
                        ColName = "Disable Auto Reverse Zone";
                    }
                    break;


                case "EnableDirectoryPartitions":
                    {
                        ColName = "Enable Directory Partitions";
                    }
                    break;
                case "EnableIPv6":
                    {
                        ColName = "Enable IPv6";
                    }
                    break;
                case "EnableOnlineSigning":
                    {
                        ColName = "Enable Online Signing";
                    }
                    break;
                case "ForestDirectoryPartitionBaseName":
                    {
                        ColName = "Forest Directory Partition Base Name";
                    }
                    break;
                case "ForwardDelegations":
                    {
                        ColName = "Forward Delegations";
                    }
                    break;
               
                    case "IsReadOnlyDC":
                    {
                        ColName = "Is ReadOnly DC";
                    }
                    break;
                case "ListeningIPAddress":
                    {
                        ColName = "Listening IP Address";
                    }
                    break;
                case "LocalNetPriority":
                    {
                        ColName = "Local Net Priority";
                    }
                    break;
                case "MajorVersion":
                    {
                        ColName = "Major Version";
                    }
                    break;
                case "MinorVersion":
                    {
                        ColName = "Minor Version";
                    }
                    break;
                case "ReloadException":
                    {
                        ColName = "Reload Exception";
                    }
                    break;
                case "RootTrustAnchorsURL":
                    {
                        ColName = "Root Trust Anchors URL";
                    }
                    break;
                case "RoundRobin":
                    {
                        ColName = "Round Robin";
                    }
                    break;
                case "SendPort":
                    {
                        ColName = "Send Port";
                    }
                    break;
                case "ServerLevelPluginDll":
                    {
                        ColName = "Server Level Plugin Dll";
                    }
                    break;
                default: ColName = string.Empty; break;
            }
            
            return ColName;
        }

        /// <summary>
        /// A second caption map for DNS property names, separate from GetDnsColumnName, and it
        /// gives different results for some inputs. Here IPAddress and PSComputerName map to an
        /// empty string, Timeout and PreferAaaa keep their names, and ServerQueryInternal is
        /// listed. Empty input and any unlisted name also give an empty string.
        /// </summary>
        public string GetColumnName(string SourceString)
        {
            string ColName = string.Empty;
            if (SourceString != string.Empty)
            {
                switch (SourceString)
                {
                    case "PSShowComputerName":
                        ColName = "Computer Name";
                        break;
                    case "EnableReordering":
                        ColName = "Enable Reordering";
                        break;
                    case "IPAddress":
                        ColName = "";
                        break;
                    case "ReorderedIPAddress":
                        ColName = "Reordered IP Address";
                        break;
                    case "Timeout":
                        ColName = "Timeout";
                        break;
                    case "PSComputerName":
                        ColName = "";
                        break;
                    case "BlockUpdates":
                        ColName = "Block Updates";
                        break;
                    case "PreferAaaa":
                        ColName = "PreferAaaa";
                        break;
                    case "SendTimeout":
                        ColName = "Send Timeout";
                        break;
                    case "ServerQueryInternal":
                        ColName = "Server Query Internal";
                        break;
                    case "AdminConfigured":
                        ColName = "Admin Configured";
                        break;
                    case "AllIPAddress":
                        ColName = "All IP Address";
                        break;
                    case "AllowUpdate":
                        ColName = "Allow Update";
                        break;
                    case "ComputerName":
                        ColName = "Computer Name";
                        break;
                    case "DsAvailable":
                        ColName = "Ds Available";
                        break;
                    case "EnableIPv6":
                        ColName = "Enable IPv6";
                        break;
                    case "EnableOnlineSigning":
                        ColName = "Enable Online Signing";
                        break;
                    case "ListeningIPAddress":
                        ColName = "Listening IP Address";
                        break;
                    case "LocalNetPriority":
                        ColName = "Local Net Priority";
                        break;
                    case "LocalNetPriorityMask":
                        ColName = "Local Net Priority Mask";
                        break;
                    case "MajorVersion":
                        ColName = "Major Version";
                        break;
                    case "MinorVersion":
                        ColName = "Minor Version";
                        break;
                    case "SendPort":
                        ColName = "Send Port";
                        break;
                }
            }
            return ColName;
        }

        /// <summary>
        /// Loads the saved Exchange settings for ServerFQDN. Host, user name and version are set
        /// only when the first row's "Exchange Server FQDN" equals SelectedServerFQDN ignoring
        /// case; otherwise those arguments keep their values. SelectedServerFQDN must not be null,
        /// because it is lowered for that comparison. The password is looked up on every call,
        /// whether or not the row matched.
        /// </summary>
        public void GetServerDetails( string ServerFQDN,ref string ExchangeServer,ref string ServerUserName, ref string ServerPassword,ref string ServerVersion)
        {
            System.Data.DataTable newdtDataSource = Common.Common.GetServerSettingsFromXML("Exchange Server Settings", ServerFQDN);            
            if (newdtDataSource != null && newdtDataSource.Rows.Count > 0 && newdtDataSource.Rows[0]["Exchange Server FQDN"].ToString().ToLower() == SelectedServerFQDN.ToLower())
            {
                 ExchangeServer = newdtDataSource.Rows[0]["Exchange Server"].ToString();
                 ServerUserName = newdtDataSource.Rows[0]["Exchange Username"].ToString();
                 ServerVersion = newdtDataSource.Rows[0]["Exchange Version"].ToString();
                
            }
            // Reads the field SelectedExchangeUserName rather than the ref parameter. Every caller
            // passes that same field as ServerUserName, so the user name just loaded above is the
            // one whose password is fetched. A lookup that yields no credential throws when
            // Password is read, and the caller's catch logs it.
            NetworkCredential objCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(SelectedExchangeUserName);            
            ServerPassword = objCredential.Password;
           
        }

        /// <summary>
        /// Runs each PowerShell object of cmdLet in order, in one local runspace that has DnsClient
        /// imported and a $cred variable holding the given credential. The n-th command's objects
        /// are written into the n-th table of ResultedTableValue. Columns are the union of the
        /// property names in that command's results, leaving out CimClass, CimInstanceProperties
        /// and CimSystemProperties. The target host comes from the scripts themselves.
        /// </summary>
        public void QueryScript(string strExServerName, string strExUserName, string strExPassword,List<PowerShell> cmdLet, ref List<System.Data.DataTable> ResultedTableValue)
        {
            try
            {
                System.Text.StringBuilder sdColumnValue = new System.Text.StringBuilder();
                List<string> str = new List<string>();                
                Runspace runspace = null;
                PSDataCollection<PSObject> PsHandler=new PSDataCollection<PSObject>();
                SecureString ExPassword = new SecureString();
                foreach (char c in strExPassword)
                {
                    ExPassword.AppendChar(c);
                }
                PSCredential credential = null;
                credential = new PSCredential(strExUserName, ExPassword);
                InitialSessionState iss = InitialSessionState.CreateDefault();
                iss.ImportPSModule(new[] { "DnsClient"});
                runspace = RunspaceFactory.CreateRunspace(iss);
                try
                {
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connecting to Exchange Server", 0);
                    }
                    runspace.Open();
                    if (!IsSynchronousMode)
                    {
                        objStatusUpdater.ReportProgress(strOverAllDesc + ReportText, "Connected to Exchange Server", 0);
                    }
                    // $cred must exist before any command runs, because each script passes it to
                    // New-CimSession. Setting it on the runspace makes it visible to every
                    // pipeline invoked there.
                    runspace.SessionStateProxy.SetVariable("cred", credential);
                    try
                    {
                        int CommandNum = 0;
                        // CommandNum picks the target table and RowCol the row within it. Both
                        // move on after each command only while tb1 holds more than one table.
                        int RowCol = 0;
                        for (int CmdCount = 0; cmdLet.Count > CmdCount; CmdCount++)
                        {
                            if (cmdLet != null)
                            {
                                cmdLet[CmdCount].Runspace = runspace;
                            }
                            else
                            {
                                return;
                            }
                            // BeginInvoke followed at once by EndInvoke waits for the command to
                            // finish, so the commands still run one after another. EndInvoke
                            // rethrows a terminating error, which the catches below log, and the
                            // remaining commands are then not run.
                            var results = cmdLet[CmdCount].BeginInvoke();
                            PsHandler = cmdLet[CmdCount].EndInvoke(results);
                            foreach (PSObject a in PsHandler)
                            {
                                foreach (PSPropertyInfo info in a.Properties)
                                {
                                    if ((!str.Contains(info.Name)) && info.Name != "CimInstanceProperties" && info.Name != "CimClass" && info.Name != "CimSystemProperties")
                                    {
                                        str.Add(info.Name);
                                    }
                                }
                            }
                            foreach (string col in str)
                            {
                                // Adds only the missing columns, so columns the table already has
                                // keep their position.
                                if (!ResultedTableValue[CommandNum].Columns.Contains(col))
                                {
                                    ResultedTableValue[CommandNum].Columns.Add(col);
                                }
                            }
                            foreach (PSObject result in PsHandler)
                            {
                                // Abort is checked for each returned object. The return passes
                                // through the finally, which closes the runspace and leaves the
                                // tables partly filled.
                                if (IsProcessAborted)
                                {
                                    return;
                                }
                                ResultedTableValue[CommandNum].Rows.Add();
                                for (int i = 0; ResultedTableValue[CommandNum].Columns.Count > i; i++)
                                {
                                    if (ResultedTableValue[CommandNum].Columns[i].Caption.ToString() != "CimClass" && ResultedTableValue[CommandNum].Columns[i].Caption.ToString() != "CimInstanceProperties" && ResultedTableValue[CommandNum].Columns[i].Caption.ToString() != "CimSystemProperties")
                                    {                                                                               
                                        // These four address-list properties are stored as text.
                                        // Every other property is stored as its raw value.
                                        if (ResultedTableValue[CommandNum].Columns[i].Caption.ToString() == "AllIPAddress" || ResultedTableValue[CommandNum].Columns[i].Caption.ToString() == "IPAddress" || ResultedTableValue[CommandNum].Columns[i].Caption.ToString() == "ReorderedIPAddress"|| ResultedTableValue[CommandNum].Columns[i].Caption.ToString() == "ListeningIPAddress")
                                        {
                                            sdColumnValue = new System.Text.StringBuilder();
                                            string IPAllDress = string.Empty;
                                            // The DNS cmdlets give these lists as IPAddress arrays, or
                                            // null where there is none, so each element is joined by
                                            // its text and a missing list gives an empty value.
                                            foreach (object stg in result.Properties[ResultedTableValue[CommandNum].Columns[i].Caption].Value as System.Collections.IEnumerable ?? new object[0])
                                            {
                                                sdColumnValue.Append(stg + ",");
                                            }
                                            // The loop leaves a trailing comma, which TrimEnd
                                            // removes, so two entries give "first,second". An
                                            // empty list gives an empty string.
                                            IPAllDress = sdColumnValue.ToString();
                                            IPAllDress = IPAllDress.TrimEnd(',');
                                            ResultedTableValue[CommandNum].Rows[RowCol][i] = IPAllDress;                                           
                                        }
                                        else
                                        {
                                            ResultedTableValue[CommandNum].Rows[RowCol][i] = result.Properties[ResultedTableValue[CommandNum].Columns[i].Caption].Value; 
                                        }
                                    }
                                }
                                RowCol++;
                            }
                            // Reads the field tb1 rather than the ResultedTableValue argument.
                            // With more than one table, the name list and row counter reset and
                            // the next command writes to the next table. With exactly one table,
                            // every command appends to the same table and adds to the same column
                            // list.
                            if (tb1.Count != 1)
                            {
                                str = new List<string>();
                                RowCol = 0;
                                CommandNum++;
                            } 
                        }
                    }
                    catch (RemoteException ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                    }
                    finally
                    {
                        str = null;
                        runspace.Close();
                        runspace.Dispose();
                        credential = null;                        
                    }
                }
                catch (PSSnapInException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ApplicationName, "ConnectionPowershell", ex.Message);
            }
        }
        /// <summary>
        /// Reports whether the system default proxy has an address. When no proxy is set, Address
        /// is null and reading AbsoluteUri throws. The catch turns that, like any other error, into
        /// false.
        /// </summary>
        public bool getproxy()
        {
            bool hasProxy = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    hasProxy = true;
                }
            }
            catch (Exception)
            {
                hasProxy = false;
            }
            return hasProxy;
        }
    }
}
