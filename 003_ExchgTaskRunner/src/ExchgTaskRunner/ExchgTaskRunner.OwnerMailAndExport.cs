/*
 * Runs the report-task form's background work: it updates the status label and progress bar, works
 * out the export file path, turns chart table rows into byte-valued chart reports, and e-mails
 * each recipient's slice of a report table to that mailbox's or group's owners. SendMailToOwner
 * opens or reuses an Exchange Online PowerShell runspace, by password or MFA, and then loops over
 * Valuestore.RecipientCollection. For each recipient it filters the table by display name, e-mail
 * address or group name, chosen by reportDetails.ReportCategory, and passes the filtered copy to
 * the mailbox or group owner exporter. Those exporters resolve owners to addresses through
 * Get-MailboxPermission, Get-DistributionGroup and Get-Mailbox, then hand the table and a
 * semicolon-joined recipient list to ExchgEmailFile.ExportOwnertoLocal. Shared state includes
 * reportDetails, the Valuestore settings, the powerShellRunspace field and the static lists, and
 * errors are logged at each level rather than rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MailSuite.Support;

namespace ExchgTaskRunner
{
    /// <summary>
    /// Process form.
    /// </summary>
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Variable for storing TaskName
        /// </summary>
        public static string _TaskName = string.Empty;
        /// <summary>
        /// Static wrapper to maintain cookies
        /// </summary>
        static System.Net.CookieCollection sessionCookies = null;
        static string lastErrorText = string.Empty;
        static bool isCancelled = false;
        /// <summary>
        /// Stores List of User Mailbox & Displayna,e
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();

        public static string PreviousReportType = string.Empty;
        /// <summary>
        /// These static lists, like the other static fields here, are shared by every instance of
        /// the form for the life of the process.
        /// </summary>
        public static List<RecipientsName> lstRecipientsDetails = new List<RecipientsName>();
        public static List<AttachmentFileName> lstAttachmentfileDetails = new List<AttachmentFileName>();
        public static List<string> TablenameRspTimeSummay = new List<string>();
        public static string tablename = string.Empty;
        public static string Filtertype = string.Empty;

        /// <summary>
        /// Forwards straight to OnTaskCompleted. Like the status helpers below, it touches WinForms
        /// controls and so must run on the UI thread.
        /// </summary>
        void RefreshDisplay()
        {
            OnTaskCompleted();
        }
        void ShowExportingStatus()
        {
            statusLabel.Text = "Exporting report data...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        void ShowMailingStatus()
        {
            statusLabel.Text = "Mailing report data...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        void ShowProcessingStatus()
        {
            statusLabel.Text = "Processing...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        /// <summary>
        /// Changes only the label text and leaves the progress bar's current style unchanged.
        /// </summary>
        void ShowEnumeratingStatus()
        {
            statusLabel.Text = "Enumerating all recipients...";
        }
        /// <summary>
        /// Maximum is set to this class's static RecipientCollection count, so the bar can be
        /// stepped once per recipient in Blocks style.
        /// </summary>
        void ShowCollectingBlocksStatus()
        {
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
            progressBar.Maximum = RecipientCollection.Count;
            statusLabel.Text = "Collecting report data...";
        }
        void ShowMarqueeStyle()
        {
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        void ResetRecipientProgress()
        {
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
            progressBar.Maximum = RecipientCollection.Count;
        }
        void ShowCollectingMarquee()
        {
            progressBar.Style = ProgressBarStyle.Marquee;
            statusLabel.Text = "Collecting report data...";
        }
        void ShowExportingMarquee()
        {
            statusLabel.Text = "Exporting report data...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        void ShowExportingProgress()
        {
            statusLabel.Text = "Exporting report data...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        void ShowProcessingProgress()
        {
            statusLabel.Text = "Processing...";
            progressBar.Style = ProgressBarStyle.Marquee;
        }
        /// <summary>
        /// The bar's Maximum comes from Valuestore.RecipientCollection here, not from this class's
        /// field of the same name. While the style is Marquee, WinForms ignores Value, so the count
        /// only matters once the style is switched to Blocks.
        /// </summary>
        void ResetCollectingProgress()
        {
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Value = 0;
            progressBar.Maximum = Valuestore.RecipientCollection.Count;
            statusLabel.Text = "Collecting report data...";
        }

        /// <summary>
        /// Plain holder of recipient properties with no behaviour of its own.
        /// </summary>
        public class RecipientDetails
        {
            public string smtpAddress { get; set; }
            public string displayName { get; set; }
            public string distinguishedname { get; set; }
            public string alias { get; set; }
            public string identity { get; set; }
        }

        /// <summary>
        /// Helper class for saving mail analytics report data
        /// </summary>
        public partial class MailAnalytics
        {
            /// <summary>
            /// Auto-properties only. The list properties start as null until a caller assigns them.
            /// </summary>
            public string ReportName { get; set; }
            public string ReportId { get; set; }
            public string ReportCategory { get; set; }
            public List<string> SelectedMailboxFolders { get; set; }
            public string DateRange { get; set; }
            public string DateValue { get; set; }
            public string TimeValue { get; set; }
            public List<string> SubjectText { get; set; }
        }
        /// <summary>
        /// Get excel cell
        /// </summary>
        /// <param name="cellReference"></param>
        /// <param name="cellStyleIndex"></param>
        /// <returns></returns>
        private DocumentFormat.OpenXml.Spreadsheet.Cell CreateCell(string cellReference, DocumentFormat.OpenXml.Spreadsheet.CellValues cellStyleIndex)
        {
            // The string passed as cellReference becomes the cell's text value, not its address.
            // The second argument sets the cell's DataType.
            return new DocumentFormat.OpenXml.Spreadsheet.Cell() { CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(cellReference), DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(cellStyleIndex) };
        }
        /// <summary>
        /// Get excel column name
        /// </summary>
        /// <param name="columnNumber"></param>
        /// <returns></returns>
        private string ToColumnLetters(int columnNumber)
        {
            // Converts a 1-based column number to spreadsheet letters in a bijective base 26 with
            // no zero digit. For example, 28 gives modulo 27 % 26 = 1, so "B", and then dividend
            // (28 - 1) / 26 = 1 gives modulo 0, so "A", for "AB". 26 gives "Z", and 0 or a
            // negative number gives an empty string.
            int dividend = columnNumber;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                // Subtracting modulo before dividing keeps exact multiples of 26 from carrying
                // into an extra letter, so 52 gives "AZ" and not "BZ".
                dividend = (int)((dividend - modulo) / 26);
            }
            return columnName;
        }
        /// <summary>
        /// Export path for reports based on AppData Setting
        /// </summary>
        /// <returns></returns>
        private string GetExportFilePath()
        {
            string path = string.Empty;
            try
            {
                string strExportPath = string.Empty;
                // The configuration folder lives under the machine-wide common application data
                // folder and is created if missing, so the settings file check below has a folder
                // to look in.
                string checkappdatafolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "ExampleSoft", "ExampleSoft Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(checkappdatafolder))
                {
                    System.IO.Directory.CreateDirectory(checkappdatafolder);
                }
                string appsettingpath = string.Format("{0}\\settings.xml", checkappdatafolder);
                if (!System.IO.File.Exists(appsettingpath))
                {
                    // With no settings file, the export folder defaults to a fixed subfolder of
                    // the common documents folder.
                    strExportPath = string.Format(@"{0}\{1}\{2}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "ExampleSoft Office 365 Management Suite", "Export");
                }
                else
                {
                    System.Xml.Linq.XDocument appsettingsdata = System.Xml.Linq.XDocument.Load(appsettingpath);
                    // Each AppdataFolder element overwrites strExportPath, so the last one wins.
                    // An element without a Location child throws on .Value, and that error is
                    // logged and skipped.
                    foreach (System.Xml.Linq.XElement cursettings in appsettingsdata.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strExportPath = string.Format(@"{0}\{1}", cursettings.Element("Location").Value, "Export");
                        }
                        catch (System.Exception err)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", err.Message);
                        }
                    }
                }
                // If no usable Location was read, strExportPath is still empty here and
                // folder creation is skipped.
                if (!string.IsNullOrEmpty(strExportPath) && !System.IO.Directory.Exists(strExportPath))
                {
                    System.IO.Directory.CreateDirectory(strExportPath);
                }
                // The returned path is built from the directory of reportDetails.ExportPath and
                // from ReportHeader, not from strExportPath. For example, an ExportPath of
                // "D:\Out\r.xlsx" gives the directory "D:\Out".
                string CheckfolderSettings = reportDetails.ExportPath;
                string directorypath = System.IO.Path.GetDirectoryName(CheckfolderSettings);
                directorypath = directorypath.Trim().TrimEnd('\\');
                // ToLower makes "Rename" match as well. Any other setting uses a fixed file name,
                // so a later run targets the same file.
                if (reportDetails.OverwriteConditions.ToLower() == "rename")
                {
                    // The "rename" setting adds a timestamp to the file name so a new file is
                    // written each run. "HH" is a 24-hour clock, so runs twelve hours apart get
                    // different names.
                    path = string.Format("{0}\\{1}_{2}.xlsx", directorypath, reportDetails.ReportHeader, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
                }
                else
                {
                    path = string.Format(@"{0}\\{1}.xlsx", directorypath, reportDetails.ReportHeader);
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CheckandCreateExportFolderPathforSummaryReport()", err.Message);
            }
            // Any exception above, such as a null OverwriteConditions or an ExportPath with no
            // directory part, is logged, and an empty string is returned.
            return path;
        }

        /// <summary>
        /// Add chart report data for chart reports
        /// </summary>
        /// <param name="dt"></param>
        private void LoadChartReports(DataTable dt)
        {
            try
            {
                AnalyticsChartReport report;
                // datarow is renewed for each row, so each report's TotalValues holds only the
                // values of its own row.
                List<byte> datarow = new List<byte>();
                // An empty table adds no reports.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        report = new AnalyticsChartReport();
                        datarow = new List<byte>();
                        foreach (object item in dr.ItemArray)
                        {
                            // A DBNull cell's ToString is an empty string, so it falls through to
                            // Convert.ToByte below.
                            if (item.ToString().ToLower() == "total count")
                            {
                                report.DateRange = "Total Count";
                            }
                            else
                            {
                                // Convert.ToByte throws for values above 255, negatives,
                                // non-numeric text or DBNull. The outer catch then logs the error
                                // and stops processing, but reports already added stay in
                                // chartReports.
                                datarow.Add(Convert.ToByte(item));
                            }
                        }
                        report.TotalValues = datarow.ToArray();
                        // Appends to chartReports without clearing it, so calling this method
                        // twice accumulates the reports of both tables.
                        chartReports.Add(report);
                    }
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Initailize()", err.Message);
            }
        }

        /// <summary>
        /// Escape a value placed inside quotes of a row filter expression
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so a value such as O'Neil becomes O''Neil, which a DataView
            // row filter reads as a literal quote inside the quoted string. A null input stays
            // null and formats as an empty comparison value.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Export and Email Owner 
        /// </summary>
        /// <param name="dt"></param>
        private void SendMailToOwner(DataTable dt)
        {
            try
            {
                bool compress;
                bool isActive = false;
                // The compress flag is read once and used for every recipient's mail.
                compress = reportDetails.EmailOwnerCompressChecked;

                CheckEval(false, "Exchange Reports", "6.3");
                // isActive is true only when Valuestore.gVssEvalType is TRIAL after CheckEval
                // runs. It is passed unchanged to ExportOwnertoLocal for every recipient.
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.TRIAL)
                {
                    isActive = true;
                }
                else
                {
                    isActive = false;
                }
                // The method may run off the UI thread, so the status update is marshalled with
                // Invoke in that case.
                if (InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        statusLabel.Text = "Sending E-mail to owner...";
                        progressBar.Style = ProgressBarStyle.Marquee;
                    });
                }
                else
                {
                    statusLabel.Text = "Sending E-mail to owner...";
                    progressBar.Style = ProgressBarStyle.Marquee;
                }
                Valuestore.Url = "https://outlook.office365.com/powershell-liveid/";
                WSManConnectionInfo connectionInfo = null;
                // The password path opens a new runspace from the stored user name and password,
                // and opens it only if it is in the Closed state.
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, connectionInfo, "");
                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        powerShellRunspace.Open();
                    }
                }
                else
                {
                    string tenantname = string.Empty;
                    // With MFA, one runspace is created and cached in Valuestore.RegularRunspace,
                    // then reused for the rest of the run. A closed one is replaced by a new
                    // connection.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref tenantname, out powerShellRunspace, "");
                        Valuestore.RegularRunspace = powerShellRunspace;
                    }
                    else
                    {
                        powerShellRunspace = Valuestore.RegularRunspace;
                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref tenantname, out powerShellRunspace, "");
                            Valuestore.RegularRunspace = powerShellRunspace;
                        }
                    }

                }

                // Iterates Valuestore.RecipientCollection, not this class's static field of the
                // same name. The key is the e-mail address and Value[0] the identity. An entry
                // with an empty value array throws, and the outer catch then ends the loop for all
                // remaining recipients.
                foreach (var item in Valuestore.RecipientCollection)
                {
                    string EmailAddress = item.Key;
                    string identity = item.Value[0];
                    // Invoke is called without an InvokeRequired check and waits until the label
                    // has been updated.
                    this.Invoke((MethodInvoker)delegate ()
                    {
                        statusLabel.Text = string.Format("Processing Mailbox : {0}", EmailAddress);
                    });
                    // The runspace state is checked before each recipient, and the same connection
                    // logic as above rebuilds any runspace that is not Opened.
                    if (powerShellRunspace.RunspaceStateInfo.State != RunspaceState.Opened)
                    {
                        if (!Valuestore.UseMFA)
                        {
                            Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out powerShellRunspace, connectionInfo, "");
                            if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                powerShellRunspace.Open();
                            }
                        }
                        else
                        {
                            string tenantname = string.Empty;
                            if (Valuestore.RegularRunspace == null)
                            {
                                Common.ConnectToMFA(ref tenantname, out powerShellRunspace, "");
                                Valuestore.RegularRunspace = powerShellRunspace;
                            }
                            else
                            {
                                powerShellRunspace = Valuestore.RegularRunspace;
                                if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    Common.ConnectToMFA(ref tenantname, out powerShellRunspace, "");
                                    Valuestore.RegularRunspace = powerShellRunspace;
                                }
                            }
                        }
                    }
                    // The subject is stored on reportDetails so the exporters read it from there.
                    // For example, header "Mailbox Usage" and identity "Jo Smith" give "Mailbox
                    // Usage for Jo Smith".
                    reportDetails.EmailSubject = string.Format("{0} for {1}", reportDetails.ReportHeader, identity);
                    // Any report category not named in these two branches sends nothing for the
                    // recipient.
                    if (reportDetails.ReportCategory == "mailbox1" || reportDetails.ReportCategory == "mailitem1" || reportDetails.ReportCategory == "lstMailVolumeReport" || reportDetails.ReportCategory == "lstMailSizeReport" || reportDetails.ReportCategory == "lstMailAttachmentReports")
                    {
                        if (reportDetails.ReportCategory == "mailbox1" || reportDetails.ReportCategory == "mailitem1")
                        {
                            // RowFilter is set on the table's shared DefaultView, replaced for
                            // each recipient and left set after the loop ends.
                            dt.DefaultView.RowFilter = string.Format("[Display Name] = '{0}'", EscapeFilterValue(identity));
                        }
                        else
                        {
                            dt.DefaultView.RowFilter = string.Format("[Email Address] = '{0}'", EscapeFilterValue(EmailAddress));
                        }
                        // ToTable copies only the rows that pass the filter, with all columns. An
                        // empty copy is still passed on when no row matches.
                        DataTable owndt = dt.DefaultView.ToTable();
                        // The recipient's e-mail address, not its identity, is what the exporter
                        // uses to look up owners.
                        ExportMailboxOwnerReport(owndt, powerShellRunspace, EmailAddress, compress, isActive);
                    }
                    else if (reportDetails.ReportCategory == "groups1" || reportDetails.ReportCategory == "DIGActivity")
                    {

                        if (reportDetails.ReportCategory == "groups1")
                        {
                            dt.DefaultView.RowFilter = string.Format("[Display Name] = '{0}'", EscapeFilterValue(identity));
                        }
                        else
                        {
                            dt.DefaultView.RowFilter = string.Format("[Group Name] = '{0}'", EscapeFilterValue(identity));
                        }
                        DataTable owndt = dt.DefaultView.ToTable();
                        // The group exporter also receives the e-mail address as the group
                        // identity for Get-DistributionGroup.
                        ExportGroupOwnerReport(owndt, powerShellRunspace, EmailAddress, compress, isActive);
                    }
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SendMailtoOwner", err.Message);
            }
        }

        /// <summary>
        /// Get mailbox owner information
        /// </summary>
        private void ExportMailboxOwnerReport(DataTable resultstats, Runspace ownershiprunspace, string identity, bool compressflag, Boolean isActive)
        {
            try
            {
                string strfullaccessrecipienttype = string.Empty;
                // Get-MailboxPermission with -Owner returns the mailbox's owner entries, and the
                // Owner property of each entry is read below.
                Command ownershipcommand = new Command("Get-MailboxPermission");
                ownershipcommand.Parameters.Add("-Identity", identity);
                ownershipcommand.Parameters.Add("-Owner");
                Pipeline pipeline = ownershiprunspace.CreatePipeline();
                pipeline.Commands.Add(ownershipcommand);
                Collection<PSObject> ownershiptresult = pipeline.Invoke();
                // With no owner entries, no mail is sent for this mailbox.
                if (ownershiptresult.Count > 0)
                {
                    foreach (PSObject member in ownershiptresult)
                    {
                        // If a result has no Owner property, Properties["Owner"] is null, and the
                        // outer catch logs the error and skips the whole mailbox.
                        object val = member.Properties["Owner"].Value ?? string.Empty;
                        // An owner of NT AUTHORITY\SELF means the mailbox owns itself, so the
                        // mailbox's own address is added without a lookup.
                        if (string.Equals("NT AUTHORITY\\SELF", val.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            string RecipientCollection = identity;
                            strfullaccessrecipienttype = strfullaccessrecipienttype + ";" + RecipientCollection;
                        }
                        else if (!string.IsNullOrEmpty(val.ToString()))
                        {
                            Command getMailboxEmail = new Command("Get-Mailbox");
                            getMailboxEmail.Parameters.Add("-Identity", val.ToString());
                            Pipeline pipeline1 = ownershiprunspace.CreatePipeline();
                            pipeline1.Commands.Add(getMailboxEmail);
                            Collection<PSObject> properties = pipeline1.Invoke();
                            if (properties.Count > 0)
                            {
                                // Uses the first Get-Mailbox match. A null WindowsEmailAddress
                                // throws, and the outer catch then skips the mail for this
                                // mailbox.
                                string WindowsEmailRecipientCollection = properties[0].Properties["WindowsEmailAddress"].Value.ToString();
                                strfullaccessrecipienttype = strfullaccessrecipienttype + ";" + WindowsEmailRecipientCollection;
                            }
                        }
                    }
                    strfullaccessrecipienttype = strfullaccessrecipienttype.TrimStart(';');
                    try
                    {
                        ExchgEmailFile email = new ExchgEmailFile();
                        // The body text is empty for mailbox reports. The attachment format
                        // setting is passed in two argument positions, and the subject is the one
                        // set by SendMailToOwner.
                        email.ExportOwnertoLocal(resultstats, reportDetails.EmailOwnerAttachmentFormat, Valuestore.UserName, strfullaccessrecipienttype, reportDetails.EmailSubject, string.Empty, reportDetails.EmailOwnerAttachmentFormat, "smtp.office365.com", compressflag, reportDetails.ReportHeader, isActive);
                    }
                    catch (Exception exc)
                    {
                        // Export failures are logged separately from lookup failures, so the two
                        // catch blocks report different stages.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskRunner", "GetMailboxOwnerInformation - ExportOwnertoLocal", exc.Message);
                    }
                }

            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskRunner", "GetMailboxOwnerInformation - GetPermission", e.Message);
            }
        }

        /// <summary>
        /// Get group owner information
        /// </summary>
        private void ExportGroupOwnerReport(DataTable ownershiptable, Runspace runspace, string identity, bool compressflag, bool isActive)
        {
            try
            {
                Command cmdGetDistributionGroup = new Command("Get-DistributionGroup");
                cmdGetDistributionGroup.Parameters.Add("-Identity", identity);
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(cmdGetDistributionGroup);
                // Each distribution group returned leads to at most one mail, sent to that group's
                // managers.
                Collection<PSObject> lstmemberof = pipeline.Invoke();
                if (lstmemberof.Count > 0)
                {
                    foreach (PSObject member in lstmemberof)
                    {
                        List<string> GroupmembersList = new List<string>();
                        // The ManagedBy value is expected to be a PSObject. Otherwise `as` yields
                        // null, .BaseObject throws, and the outer catch logs the error and stops
                        // processing this group.
                        object managedby = (member.Properties["Managedby"].Value as PSObject).BaseObject;
                        // A value that is not enumerable leaves the list empty, and no mail is
                        // sent.
                        if (managedby is IEnumerable)
                        {
                            IEnumerator enumerator = ((IEnumerable)managedby).GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                GroupmembersList.Add(enumerator.Current.ToString());
                            }
                        }
                        if (GroupmembersList.Count > 0)
                        {
                            string strfullaccessrecipienttype = string.Empty;
                            foreach (string cursmtpaddress in GroupmembersList)
                            {
                                Command getMailboxrecipientTypedetials = new Command("Get-Mailbox");
                                getMailboxrecipientTypedetials.Parameters.Add("-Identity", cursmtpaddress);
                                Pipeline pipeline1 = runspace.CreatePipeline();
                                pipeline1.Commands.Add(getMailboxrecipientTypedetials);
                                // Each manager is resolved to an address through Get-Mailbox, and
                                // a manager with no result adds nothing to the list.
                                Collection<PSObject> getMailboxrecipientTypedetialsresult = pipeline1.Invoke();
                                if (getMailboxrecipientTypedetialsresult.Count > 0)
                                {
                                    string windowsemailaddresss = getMailboxrecipientTypedetialsresult[0].Properties["WindowsEmailAddress"].Value.ToString();
                                    strfullaccessrecipienttype = strfullaccessrecipienttype + ";" + windowsemailaddresss;
                                }
                            }
                            strfullaccessrecipienttype = strfullaccessrecipienttype.TrimStart(';');
                            try
                            {
                                ExchgEmailFile exportGroupData = new ExchgEmailFile();
                                // Unlike the mailbox path, the group mail includes
                                // reportDetails.EmailBodyText.
                                exportGroupData.ExportOwnertoLocal(ownershiptable, reportDetails.EmailOwnerAttachmentFormat, Valuestore.UserName, strfullaccessrecipienttype, reportDetails.EmailSubject, reportDetails.EmailBodyText, reportDetails.EmailOwnerAttachmentFormat, "smtp.office365.com", compressflag, reportDetails.ReportHeader, isActive);
                            }
                            catch (Exception exc)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskRunner", "GetGroupOwnerInformation - ExportOwnertoLocal", exc.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgTaskRunner", "GetGroupOwnerInformation - GetPermission", e.Message);
            }
        }
        /// <summary>
        /// Set default proxy
        /// </summary>
        /// <returns></returns>
        static System.Net.WebProxy ApplyDefaultProxy()
        {
            // Reads the system's default proxy settings.
            System.Net.WebProxy webproxy = System.Net.WebProxy.GetDefaultProxy();
            try
            {
                // Only when a proxy address is configured does this attach the current user's
                // default network credentials and replace WebRequest.DefaultWebProxy process-wide,
                // which affects every later WebRequest that uses the default proxy.
                if (webproxy.Address != null)
                {
                    webproxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(webproxy.Address, webproxy.BypassProxyOnLocal, webproxy.BypassList, webproxy.Credentials);
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "setProxy()", err.Message);
            }
            // The returned proxy carries the credentials only if an address was set.
            return webproxy;
        }
        /// <summary>
        /// Validate server certificate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        bool AcceptAllCertificates(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The signature fits RemoteCertificateValidationCallback. It returns true only when
            // there are no SSL policy errors, so any chain, name or availability error rejects the
            // certificate.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose call, not from a
            // finalizer, and only when the container was created.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchgTaskRunner));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.taskValueBox = new System.Windows.Forms.TextBox();
            this.taskNameLabel = new System.Windows.Forms.Label();
            this.dateTimeLabel = new System.Windows.Forms.Label();
            this.detailsPanel = new System.Windows.Forms.Panel();
            this.progressPanel = new System.Windows.Forms.Panel();
            this.copyProgressLabel = new System.Windows.Forms.Label();
            this.elapsedTimeLabel = new System.Windows.Forms.Label();
            this.ElapsedLabel = new System.Windows.Forms.Label();
            this.endTaskButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.overallProgressLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.actionLabel = new System.Windows.Forms.Label();
            this.destinationLabel = new System.Windows.Forms.Label();
            this.reportNameLabel = new System.Windows.Forms.Label();
            this.sourceLabel = new System.Windows.Forms.Label();
            this.reportCategoryLabel = new System.Windows.Forms.Label();
            this.elapsedTimer = new System.Windows.Forms.Timer(this.components);
            this.headerPanel.SuspendLayout();
            this.detailsPanel.SuspendLayout();
            this.progressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.headerPanel.Controls.Add(this.taskValueBox);
            this.headerPanel.Controls.Add(this.taskNameLabel);
            this.headerPanel.Controls.Add(this.dateTimeLabel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "panel1";
            this.headerPanel.Size = new System.Drawing.Size(669, 28);
            this.headerPanel.TabIndex = 4;
            // 
            // taskValueBox
            // 
            this.taskValueBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.taskValueBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.taskValueBox.Location = new System.Drawing.Point(556, 7);
            this.taskValueBox.Name = "txtTaskValue";
            this.taskValueBox.ReadOnly = true;
            this.taskValueBox.Size = new System.Drawing.Size(100, 14);
            this.taskValueBox.TabIndex = 5;
            // 
            // taskNameLabel
            // 
            this.taskNameLabel.AutoSize = true;
            this.taskNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.taskNameLabel.Location = new System.Drawing.Point(475, 7);
            this.taskNameLabel.Name = "lblTaskName";
            this.taskNameLabel.Size = new System.Drawing.Size(72, 13);
            this.taskNameLabel.TabIndex = 4;
            this.taskNameLabel.Text = "Task Name:";
            // 
            // dateTimeLabel
            // 
            this.dateTimeLabel.AutoSize = true;
            this.dateTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dateTimeLabel.Location = new System.Drawing.Point(11, 9);
            this.dateTimeLabel.Name = "lblDateTime";
            this.dateTimeLabel.Size = new System.Drawing.Size(89, 13);
            this.dateTimeLabel.TabIndex = 1;
            this.dateTimeLabel.Text = "Date and Time";
            // 
            // detailsPanel
            // 
            this.detailsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.detailsPanel.Controls.Add(this.progressPanel);
            this.detailsPanel.Controls.Add(this.statusLabel);
            this.detailsPanel.Controls.Add(this.actionLabel);
            this.detailsPanel.Controls.Add(this.destinationLabel);
            this.detailsPanel.Controls.Add(this.reportNameLabel);
            this.detailsPanel.Controls.Add(this.sourceLabel);
            this.detailsPanel.Controls.Add(this.reportCategoryLabel);
            this.detailsPanel.Location = new System.Drawing.Point(0, 28);
            this.detailsPanel.Name = "panel2";
            this.detailsPanel.Size = new System.Drawing.Size(669, 178);
            this.detailsPanel.TabIndex = 5;
            // 
            // progressPanel
            // 
            this.progressPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.progressPanel.Controls.Add(this.copyProgressLabel);
            this.progressPanel.Controls.Add(this.elapsedTimeLabel);
            this.progressPanel.Controls.Add(this.ElapsedLabel);
            this.progressPanel.Controls.Add(this.endTaskButton);
            this.progressPanel.Controls.Add(this.progressBar);
            this.progressPanel.Controls.Add(this.overallProgressLabel);
            this.progressPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressPanel.Location = new System.Drawing.Point(0, 87);
            this.progressPanel.Name = "panel3";
            this.progressPanel.Size = new System.Drawing.Size(667, 89);
            this.progressPanel.TabIndex = 10;
            // 
            // copyProgressLabel
            // 
            this.copyProgressLabel.AutoSize = true;
            this.copyProgressLabel.Location = new System.Drawing.Point(103, 9);
            this.copyProgressLabel.Name = "lblCOpyCurrentProgress";
            this.copyProgressLabel.Size = new System.Drawing.Size(0, 13);
            this.copyProgressLabel.TabIndex = 25;
            // 
            // elapsedTimeLabel
            // 
            this.elapsedTimeLabel.AutoSize = true;
            this.elapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedTimeLabel.Location = new System.Drawing.Point(15, 62);
            this.elapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.elapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.elapsedTimeLabel.TabIndex = 22;
            this.elapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // ElapsedLabel
            // 
            this.ElapsedLabel.AutoSize = true;
            this.ElapsedLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ElapsedLabel.Location = new System.Drawing.Point(103, 62);
            this.ElapsedLabel.Name = "TimeLabel";
            this.ElapsedLabel.Size = new System.Drawing.Size(67, 13);
            this.ElapsedLabel.TabIndex = 21;
            this.ElapsedLabel.Text = "00.00:00:00";
            // 
            // endTaskButton
            // 
            this.endTaskButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.endTaskButton.Location = new System.Drawing.Point(582, 57);
            this.endTaskButton.Name = "btnEndTask";
            this.endTaskButton.Size = new System.Drawing.Size(75, 23);
            this.endTaskButton.TabIndex = 2;
            this.endTaskButton.Text = "&Stop";
            this.endTaskButton.UseVisualStyleBackColor = true;
            this.endTaskButton.Click += new System.EventHandler(this.OnEndTaskClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(14, 28);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar1";
            this.progressBar.Size = new System.Drawing.Size(643, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // overallProgressLabel
            // 
            this.overallProgressLabel.AutoSize = true;
            this.overallProgressLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.overallProgressLabel.Location = new System.Drawing.Point(12, 9);
            this.overallProgressLabel.Name = "lblOverallProgress";
            this.overallProgressLabel.Size = new System.Drawing.Size(77, 13);
            this.overallProgressLabel.TabIndex = 0;
            this.overallProgressLabel.Text = "Processing...";
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.Location = new System.Drawing.Point(121, 56);
            this.statusLabel.Name = "lblStatus";
            this.statusLabel.Size = new System.Drawing.Size(70, 13);
            this.statusLabel.TabIndex = 9;
            this.statusLabel.Text = "Processing...";
            // 
            // actionLabel
            // 
            this.actionLabel.AutoSize = true;
            this.actionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.actionLabel.Location = new System.Drawing.Point(11, 56);
            this.actionLabel.Name = "lblAction";
            this.actionLabel.Size = new System.Drawing.Size(46, 13);
            this.actionLabel.TabIndex = 2;
            this.actionLabel.Text = "Action:";
            // 
            // destinationLabel
            // 
            this.destinationLabel.AutoSize = true;
            this.destinationLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.destinationLabel.Location = new System.Drawing.Point(121, 33);
            this.destinationLabel.Name = "lblDestProvider";
            this.destinationLabel.Size = new System.Drawing.Size(34, 13);
            this.destinationLabel.TabIndex = 8;
            this.destinationLabel.Text = "Name";
            // 
            // reportNameLabel
            // 
            this.reportNameLabel.AutoSize = true;
            this.reportNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.reportNameLabel.Location = new System.Drawing.Point(11, 33);
            this.reportNameLabel.Name = "lblTaskDestination";
            this.reportNameLabel.Size = new System.Drawing.Size(84, 13);
            this.reportNameLabel.TabIndex = 7;
            this.reportNameLabel.Text = "Report Name:";
            // 
            // sourceLabel
            // 
            this.sourceLabel.AutoSize = true;
            this.sourceLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sourceLabel.Location = new System.Drawing.Point(121, 9);
            this.sourceLabel.Name = "lblSrcProvider";
            this.sourceLabel.Size = new System.Drawing.Size(40, 13);
            this.sourceLabel.TabIndex = 6;
            this.sourceLabel.Text = "Source";
            // 
            // reportCategoryLabel
            // 
            this.reportCategoryLabel.AutoSize = true;
            this.reportCategoryLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.reportCategoryLabel.Location = new System.Drawing.Point(11, 9);
            this.reportCategoryLabel.Name = "lblTaskSrc";
            this.reportCategoryLabel.Size = new System.Drawing.Size(104, 13);
            this.reportCategoryLabel.TabIndex = 5;
            this.reportCategoryLabel.Text = "Report Category:";
            // 
            // elapsedTimer
            // 
            this.elapsedTimer.Tick += new System.EventHandler(this.OnElapsedTimerTick);
            // 
            // ExchgTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 206);
            this.Controls.Add(this.detailsPanel);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExchgTaskRunner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Runner - ExampleSoft Office 365 Management Suite";
            this.Load += new System.EventHandler(this.ExchgTaskRunner_Load);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.detailsPanel.ResumeLayout(false);
            this.detailsPanel.PerformLayout();
            this.progressPanel.ResumeLayout(false);
            this.progressPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
