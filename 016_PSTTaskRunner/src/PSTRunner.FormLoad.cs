/*
 * Loads one mail export task when the form opens, then runs it. After a trial check, the task name
 * comes from the command line. The task's folders come from a default under the common documents
 * folder, or from the Location in a settings.xml AppdataFolder element. The method points the
 * error log at this run's history folder, then loads the task's XML files into exportSettings,
 * folderMappings, itemMappings, pathList and recipientDetails. When the task reads recipients from
 * a CSV, each address is looked up in Exchange Online over remote PowerShell. Finally it starts
 * the timers and awaits RunExportAsync, which works on the state filled here.
 */
using MailArchiver;
using MailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Xml.Linq;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.PSTWriter;

namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {
        /// <summary>
        /// The handler is async void, so no caller can observe its failures. The outer try/catch
        /// therefore wraps everything, including the awaited export, and logs whatever escapes.
        /// </summary>
        private async void PSTRunner_Load(object sender, EventArgs e)
        {
            try
            {


                // Returning false from CheckEval closes the form before any folder, log or task
                // file is touched. Nothing else in this handler runs in that case.
                if (!CheckEval(false, "Office 365 Export", "6.0"))
                {
                    Close();
                    return;
                }


                try
                {
                    // A failure to enable visual styles is swallowed, so a styling problem cannot
                    // stop a scheduled task from running.
                    Application.EnableVisualStyles();
                }
                catch (Exception e1)
                {

                }
                // The export runs only when no cancelled task is still marked as running.
                // Otherwise the else branch closes the form and shows a warning.
                if (!taskCancelled)
                {
                    taskCancelled = false;
                    try
                    {
                        // Interaction.Command returns the whole argument string after the program
                        // name. Quotes become spaces and the result is trimmed. For example,
                        // "Weekly Export" in quotes becomes " Weekly Export " and then "Weekly
                        // Export". A quote inside the name also turns into a space.
                        _TaskName = Interaction.Command();
                        _TaskName = _TaskName.Replace('"', ' ').Trim();
                    }
                    catch (Exception exe)
                    {
                        MessageBox.Show("multi mailbox", "Task", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // With no arguments, a fixed task name is used, so the runner looks for that
                    // task's folder and files.
                    if (_TaskName == "")
                    {
                        _TaskName = "demo pst test";
                    }
                    // The InvokeRequired check marshals the update to the UI thread. During Load
                    // the handler is already on that thread, so the else branch normally runs.
                    if (pathTextBox.InvokeRequired)
                    {
                        pathTextBox.Invoke(new MethodInvoker(() => pathTextBox.Text = _TaskName));
                    }
                    else
                    {
                        pathTextBox.Text = _TaskName;
                    }
                    // The config folder under CommonApplicationData is created when missing. The
                    // settings.xml check below then only has to test for the file itself.
                    string settingsFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(settingsFolder))
                    {
                        Directory.CreateDirectory(settingsFolder);
                    }
                    string path = string.Format("{0}\\\\settings.xml", settingsFolder);

                    // Without settings.xml, both history paths hang off CommonDocuments. logFolder
                    // is historyCollectionPath plus the historyTimestamp segment, so each run
                    // writes into its own subfolder of the task's Task History folder.
                    if (!File.Exists(path))
                    {
                        logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "Task History", historyTimestamp);
                        historyCollectionPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "Task History");
                    }
                    else
                    {
                        // With settings.xml, each AppdataFolder element's Location replaces the
                        // default root, and when several exist the last one read wins. A missing
                        // Location throws, and the error is logged with logFolder as it stood
                        // before. If no AppdataFolder element exists, logFolder keeps its earlier
                        // value.
                        XDocument xdoc = XDocument.Load(path);
                        var config = xdoc.Descendants("AppdataFolder");
                        foreach (XElement xlm in config)
                        {
                            try
                            {
                                logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "Task History", historyTimestamp);
                                historyCollectionPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "Task History");
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PSTRunner()", ex1.Message);
                            }
                        }

                    }
                    // CreateDirectory also creates any missing parent folders. This gives the
                    // whole chain down to the timestamped folder before the log file path inside
                    // it is used.
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }

                    // The text-file log writer is set up with product fields, and ErrorLogPath is
                    // set to logFolder\Log. Every later log entry in this method goes to that
                    // folder, and the first entry records the task name.
                    ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
                    ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
                    ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                    ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                    ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                    ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + _TaskName, "", "");
                    // The start time uses the current culture's long date and long time formats,
                    // joined by a space.
                    if (dateTimeLabel.InvokeRequired)
                    {
                        dateTimeLabel.Invoke(new MethodInvoker(() => dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()));
                    }
                    else
                    {
                        dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                    }
                    // These five paths are filled below from the same root choice. They stay empty
                    // when settings.xml exists but holds no usable AppdataFolder.
                    string taskfile = string.Empty;
                    string folderCondition = string.Empty;
                    string itemCondition = string.Empty;
                    string folderIdFile = string.Empty;
                    string recipients = string.Empty;


                    if (dateTimeLabel.InvokeRequired)
                    {
                        dateTimeLabel.Invoke(new MethodInvoker(() => dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()));
                    }
                    else
                    {
                        dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                    }

                    // The settings root is worked out again, this time for the task's own files.
                    // Each file lives at root\Task Settings\Mail Export\task\name.xml. For a task
                    // named Weekly, that gives Weekly\Weekly.xml, Weekly\FolderConditions.xml,
                    // Weekly\ItemConditions.xml, Weekly\SelectedFolders.xml and
                    // Weekly\Recipients.xml. queryTimeFolder is the task folder itself.
                    settingsFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(settingsFolder))
                    {
                        Directory.CreateDirectory(settingsFolder);
                    }
                    path = string.Format("{0}\\\\settings.xml", settingsFolder);
                    if (!File.Exists(path))
                    {
                        taskfile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, _TaskName, ".xml");
                        folderCondition = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "FolderConditions", ".xml");
                        itemCondition = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "ItemConditions", ".xml");
                        folderIdFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "SelectedFolders", ".xml");
                        recipients = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "Recipients", ".xml");
                        queryTimeFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName);
                    }
                    else
                    {
                        // This uses the same AppdataFolder rule as above, where the last readable
                        // Location wins. Failures here are logged under LoadOperation.
                        XDocument xdoc = XDocument.Load(path);
                        var config = xdoc.Descendants("AppdataFolder");
                        foreach (XElement xlm in config)
                        {
                            try
                            {
                                taskfile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, _TaskName, ".xml");
                                folderCondition = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "FolderConditions", ".xml");
                                itemCondition = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "ItemConditions", ".xml");
                                folderIdFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "SelectedFolders", ".xml");
                                recipients = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "Recipients", ".xml");
                                queryTimeFolder = string.Format("{0}\\{1}\\{2}\\{3}", xlm.Element("Location").Value, "Task Settings", "Mail Export", _TaskName);
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation", ex1.Message);
                            }
                        }

                    }
                    // The task file is required. A missing file or an empty path makes
                    // XDocument.Load throw, which reaches the outer catch and is logged, and the
                    // export is never started.
                    XDocument xdoc1 = XDocument.Load(taskfile);
                    var config1 = from lm in xdoc1.Descendants("TaskProperties")
                                  select lm;
                    // Each TaskProperties element fills exportSettings, and later elements
                    // overwrite earlier ones. A missing required child throws a
                    // NullReferenceException. bool.Parse accepts True or False in any case and
                    // throws FormatException otherwise. On either failure the fields already set
                    // stay set, the rest keep their earlier values, and the error is logged.
                    foreach (XElement xlm in config1)
                    {
                        try
                        {
                            exportSettings.ItemFilterSettings = xlm.Element("ItemFilterSettings").Value;
                            exportSettings.SelectedFolderOption = xlm.Element("SelectedFolderOption").Value;
                            exportSettings.AttachmentName = xlm.Element("AttachmentName").Value;
                            exportSettings.AttachmentOverwriteCondition = xlm.Element("AttachmentOverwriteCondition").Value;
                            exportSettings.ExportFileName = xlm.Element("ExportFileName").Value;
                            exportSettings.ExportFolderName = xlm.Element("ExportFolderName").Value;
                            exportSettings.ExportLocation = xlm.Element("ExportLocation").Value;
                            exportSettings.FileOverwriteCondition = xlm.Element("FileOverwriteCondition").Value;
                            exportSettings.FolderTimeStamp = bool.Parse(xlm.Element("FolderTimeStamp").Value);
                            exportSettings.OnlineUserName = xlm.Element("OnlineUserName").Value;
                            exportSettings.SaveAttachments = bool.Parse(xlm.Element("SaveAttachments").Value);
                            exportSettings.TemplateName = xlm.Element("TemplateName").Value;
                            exportSettings.ExportContactName = xlm.Element("ExportContactName").Value;
                            exportSettings.ExportTaskName = xlm.Element("ExportTaskName").Value;
                            exportSettings.ExportEventName = xlm.Element("ExportEventName").Value;
                            exportSettings.ContactOverwriteCondition = xlm.Element("ContactOverwriteCondition").Value;
                            exportSettings.TaskOverwriteCondition = xlm.Element("TaskOverwriteCondition").Value;
                            exportSettings.EventOverwriteCondition = xlm.Element("EventOverwriteCondition").Value;
                            exportSettings.AttachmentOverwriteCondition = xlm.Element("AttachmentOverwriteCondition").Value;
                            exportSettings.AttachmentName = xlm.Element("AttachmentName").Value;
                            exportSettings.TaskType = xlm.Element("TaskType").Value;
                            exportSettings.MailBoxType = xlm.Element("MailBoxType").Value;
                            exportSettings.PublicFolderOption = xlm.Element("PublicFolderOption").Value;
                            exportSettings.IncludeSubPublicFolders = bool.Parse(xlm.Element("IncludeSubPublicFolders").Value);
                            exportSettings.SaveMetadata = bool.Parse(xlm.Element("SaveMetadata").Value);
                            exportSettings.CreateTimeStampFolder = bool.Parse(xlm.Element("CreateTimeStampFolder").Value);
                            // SaveFromCsv and CsvPath are reset before the optional read, so task
                            // files without them use the recipients XML. If CsvPath exists but
                            // SaveFromCsv is missing or invalid, CsvPath stays filled while
                            // SaveFromCsv stays false.
                            exportSettings.SaveFromCsv = false;
                            exportSettings.CsvPath = string.Empty;
                            try
                            {
                                exportSettings.CsvPath = xlm.Element("CsvPath").Value;
                                exportSettings.SaveFromCsv = bool.Parse(xlm.Element("SaveFromCsv").Value);
                            }
                            catch (Exception) { }
                            // ExportType, DataRangeFilterSettings and ViewExportLocation are
                            // optional and read in that order. A failure keeps the ones already
                            // assigned in this block and silently leaves the rest as they were.
                            try
                            {
                                exportSettings.ExportType = xlm.Element("ExportType").Value;
                                exportSettings.DataRangeFilterSettings = xlm.Element("DataRangeFilterSettings").Value;
                                exportSettings.ViewExportLocation = bool.Parse(xlm.Element("ViewExportLocation").Value);
                            }
                            catch { }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
                        }
                    }
                    // The two labels show a fixed source name and the export location just read
                    // from the task file.
                    if (modifiedLabel.InvokeRequired)
                    {
                        modifiedLabel.Invoke(new MethodInvoker(() => modifiedLabel.Text = "Office 365 for Exchange"));
                    }
                    else
                    {
                        modifiedLabel.Text = "Office 365 for Exchange";
                    }
                    if (addedLabel.InvokeRequired)
                    {
                        addedLabel.Invoke(new MethodInvoker(() => addedLabel.Text = exportSettings.ExportLocation));
                    }
                    else
                    {
                        addedLabel.Text = exportSettings.ExportLocation;
                    }
                    if (pathTextBox.InvokeRequired)
                    {
                        pathTextBox.Invoke(new MethodInvoker(() => pathTextBox.Text = _TaskName));
                    }
                    else
                    {
                        pathTextBox.Text = _TaskName;
                    }
                    // Each Join element becomes one ExchangeFolderMapping, appended in document
                    // order, with property, condition, value and logical kept as strings. A Join
                    // missing any of these children is logged and skipped. A missing file leaves
                    // folderMappings unchanged.
                    if (File.Exists(folderCondition))
                    {
                        XDocument xdoc2 = XDocument.Load(folderCondition);
                        var config2 = from lm in xdoc2.Descendants("Join")
                                      select lm;
                        foreach (XElement xlm in config2)
                        {
                            try
                            {
                                ExchangeFolderMapping efm = new ExchangeFolderMapping();
                                efm.property = xlm.Element("property").Value;
                                efm.condition = xlm.Element("condition").Value;
                                efm.value = xlm.Element("value").Value;
                                efm.logical = xlm.Element("logical").Value;
                                folderMappings.Add(efm);
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
                            }
                        }
                    }
                    // Item conditions follow the same pattern. The only difference is exclude,
                    // which is parsed with bool.Parse, so a Join whose exclude is not True or
                    // False is logged and left out of itemMappings.
                    if (File.Exists(itemCondition))
                    {
                        XDocument xdoc2 = XDocument.Load(itemCondition);
                        var config2 = from lm in xdoc2.Descendants("Join")
                                      select lm;
                        foreach (XElement xlm in config2)
                        {
                            try
                            {
                                ExchangeItemMapping ctm = new ExchangeItemMapping();
                                ctm.property = xlm.Element("property").Value;
                                ctm.condition = xlm.Element("condition").Value;
                                ctm.value = xlm.Element("value").Value;
                                ctm.exclude = bool.Parse(xlm.Element("exclude").Value);
                                itemMappings.Add(ctm);
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
                            }
                        }
                    }
                    // Element returns only the first matching child. Each FolderIds element
                    // therefore adds at most its first FolderId value to pathList, and an element
                    // with no FolderId child is logged and skipped.
                    if (File.Exists(folderIdFile))
                    {
                        XDocument xdoc2 = XDocument.Load(folderIdFile);
                        var config2 = from lm in xdoc2.Descendants("FolderIds")
                                      select lm;
                        foreach (XElement xlm in config2)
                        {
                            try
                            {
                                pathList.Add(xlm.Element("FolderId").Value.ToString());
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
                            }
                        }
                    }
                    // Recipients come from exactly one source, chosen by SaveFromCsv: the stored
                    // recipients XML, or live lookups of the addresses listed in the CSV.
                    if (!this.exportSettings.SaveFromCsv)
                    {
                        if (File.Exists(recipients))
                        {
                            // Each User element adds one RecipientDetails entry with displayName
                            // and smtpAddress as stored. Unlike the CSV branch, no type suffix is
                            // added here.
                            XDocument xdoc2 = XDocument.Load(recipients);
                            var config2 = from lm in xdoc2.Descendants("User")
                                          select lm;
                            foreach (XElement xlm in config2)
                            {
                                try
                                {
                                    RecipientDetails rd = new RecipientDetails();
                                    rd.displayName = xlm.Element("displayName").Value;
                                    rd.smtpAddress = xlm.Element("smtpAddress").Value;
                                    recipientDetails.Add(rd);
                                }
                                catch (Exception ex1)
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Both objects are declared outside the try so the cleanup block after it
                        // can still reach them.
                        PowerShell remotepowershell = null;
                        Runspace remoterunspace = null;
                        try
                        {
                            ProfileManager profilemanager = new ProfileManager();
                            // The saved credential for OnlineUserName is fetched and cast to
                            // NetworkCredential, and an InvalidCastException from that cast lands
                            // in the catch below. Its password is copied character by character
                            // into a SecureString because PSCredential takes a SecureString.
                            NetworkCredential credential = (NetworkCredential)profilemanager.GetNetworkCredential(exportSettings.OnlineUserName);
                            SecureString securePassword = new SecureString();
                            string sourcepass = credential.Password;
                            for (int i = 0; i < sourcepass.Length; i++)
                            {
                                char c = sourcepass[i];
                                securePassword.AppendChar(c);
                            }
                            PSCredential remotecredential = new PSCredential(exportSettings.OnlineUserName, securePassword);
                            // The WSMan connection info pairs the remote Exchange endpoint and
                            // configuration name with the credential. Only the non-MFA branch
                            // passes it on.
                            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(
                                                                  new Uri("https://outlook.office365.com/powershell-liveid/"),
                                                                   "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                                                                   remotecredential);
                            string url_remote = "https://outlook.office365.com/powershell-liveid/";
                            // Without MFA, a fresh runspace is opened from the username and
                            // password, and opened here if it comes back Closed. With MFA, the
                            // runspace cached in Valuestore.RegularRunspace is reused across runs,
                            // and ConnectToMFA is called only when none is cached.
                            if (!Valuestore.UseMFA)
                            {
                                Common.OpenRunspace(exportSettings.OnlineUserName, credential.Password, url_remote, out remoterunspace, connectionInfo);
                                if (remoterunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    remoterunspace.Open();
                                }
                            }
                            else // -- Modern AUth
                            {
                                string oAuthtoken = string.Empty;
                                if (Valuestore.RegularRunspace == null)
                                {
                                    Common.ConnectToMFA(ref oAuthtoken, out remoterunspace);
                                    Valuestore.RegularRunspace = remoterunspace;
                                }
                                else
                                {
                                    remoterunspace = Valuestore.RegularRunspace;
                                    // A cached runspace that was closed cannot be opened again, so
                                    // it is replaced by a new connection.
                                    if (remoterunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                    {
                                        Common.ConnectToMFA(ref oAuthtoken, out remoterunspace);
                                        Valuestore.RegularRunspace = remoterunspace;
                                    }
                                }

                            }
                            // ReadCsvData takes the trimmed CsvPath and a log folder. A null
                            // result is logged as a missing or empty CSV, and no lookup is made.
                            string log_folderpath = Common.getLogFOlder();
                            string[] getrecipients = ReadCsvData(exportSettings.CsvPath.Trim(), log_folderpath);
                            if (getrecipients != null)
                            {
                                if (remoterunspace != null)
                                {
                                    foreach (string mailaddress in getrecipients.Where(x => !string.IsNullOrEmpty(x)))
                                    {
                                        try
                                        {
                                            // A new PowerShell pipeline is built for each lookup
                                            // and bound to the shared runspace. Invoke then runs
                                            // Get-Mailbox synchronously and returns the matching
                                            // objects.
                                            remotepowershell = PowerShell.Create().AddCommand("Get-Mailbox");
                                            remotepowershell.AddParameter("-Identity", mailaddress);
                                            remotepowershell.Runspace = remoterunspace;
                                            var listdetails = remotepowershell.Invoke();
                                            RecipientDetails rd = null;
                                            if (listdetails.Count > 0)
                                            {
                                                // Take(1) keeps only the first object returned. The
                                                // continue after it skips the group lookup, so each
                                                // address adds at most one entry.
                                                foreach (var pso in listdetails.Take(1))
                                                {
                                                    rd = new RecipientDetails();
                                                    rd.displayName = pso.Properties["DisplayName"].Value.ToString();
                                                    rd.smtpAddress = pso.Properties["UserPrincipalName"].Value.ToString() + "||" + "USER";
                                                    recipientDetails.Add(rd);
                                                }
                                                continue;
                                            }
                                            remotepowershell = PowerShell.Create().AddCommand("Get-DistributionGroup");
                                            remotepowershell.AddParameter("-Identity", mailaddress);
                                            remotepowershell.Runspace = remoterunspace;
                                            var listdetails1 = remotepowershell.Invoke();
                                            if (listdetails1.Count > 0)
                                            {
                                                foreach (var pso in listdetails1.Take(1))
                                                {
                                                    rd = new RecipientDetails();
                                                    rd.displayName = pso.Properties["DisplayName"].Value.ToString();
                                                    rd.smtpAddress = pso.Properties["PrimarySmtpAddress"].Value.ToString() + "||" + "Group";
                                                    recipientDetails.Add(rd);
                                                }
                                                continue;
                                            }
                                            // This is reached when neither cmdlet returned any
                                            // object. The address is logged as not available and
                                            // nothing is added for it.
                                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv()", mailaddress + " not available in tenant");
                                            continue;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv()", mailaddress + " not available in tenant");
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv()", ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv()", "Runspace is Null");
                                }
                            }
                            else
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv()", string.Format("Please ensure the CSV file exists at the specified path {0} or contains data", exportSettings.CsvPath.Trim()));
                            }
                        }
                        catch (Exception exe1)
                        {
                            // Any failure while getting the credential, connecting or reading the
                            // CSV lands here. recipientDetails keeps whatever entries were added
                            // before the failure.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv", exe1.Message);
                        }
                        try
                        {
                            // A non-MFA runspace is closed and disposed because it was opened only
                            // for these lookups. An MFA runspace stays open because it is cached
                            // in Valuestore for later use. Errors during cleanup are only logged.
                            if (!Valuestore.UseMFA)
                            {
                                if (remoterunspace != null)
                                {
                                    remoterunspace.Close();
                                    remoterunspace.Dispose();
                                    remoterunspace = null;
                                }
                            }
                            remotepowershell.Dispose();
                            remotepowershell = null;

                        }
                        catch (Exception exe1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation_csv_runspace", exe1.Message);
                        }


                    }

                    // The stopwatch and elapsed timer start only after all settings and recipients
                    // are loaded, so the measured time covers the export itself. Awaiting
                    // RunExportAsync returns control to the UI while it runs.
                    stopwatch.Start();
                    elapsedTimer.Start();

                    await RunExportAsync();
                }
                else
                {
                   // This branch runs when a cancelled task is still finishing. The form is closed
                   // and the user is told to try again later.
                   Close();
                    MessageBox.Show("Task runner waiting for canceled task to finish. Please try after sometime", "Task Runner", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex1)
            {
                // This catches anything not handled above, including exceptions from the awaited
                // RunExportAsync. They are logged under the logFolder current at that moment.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadOperation()", ex1.Message);
            }

        }

    }
}
