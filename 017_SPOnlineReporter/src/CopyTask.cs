/*
 * Provides a dialog that copies an existing SPOnlineReporter task under a new name and registers a
 * schedule for the copy. On OK, btnOk_Click finds the source task folder, reads its TaskProperties
 * XML into the taskProps field and hands that to LoadTaskXmlDetails. LoadTaskXmlDetails writes the
 * new task XML and calls TaskSchedule, which copies the source schedule's first trigger into a new
 * schedule that runs SPTaskRunner.exe, then saves ScheduleDetails.xml through
 * SaveScheduleSettingsForTask. The backup field carries failures back up that chain, so
 * btnOk_Click can keep the dialog open. The constructor, btnOk_Click, LoadTaskXmlDetails and
 * TaskSchedule each read settings.xml again to find the data root, falling back to a folder under
 * the common documents folder when that file is absent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using PelveraTaskScheduler;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Linq;
using System.Globalization;

namespace SPOnlineReporter
{
    /// <summary>
    /// Shows the source task name in a read-only box and collects the new name, the run-as account
    /// and the password. All copying and scheduling happens when OK is clicked.
    /// </summary>
    public class CopyTask : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set to true by TaskSchedule when saving the schedule throws, and by LoadTaskXmlDetails
        /// when the Save As name is already used. LoadTaskXmlDetails resets it before scheduling
        /// and reads it afterwards to decide between closing the dialog and warning about a
        /// duplicate schedule. btnOk_Click reads it to skip copying the selection files.
        /// </summary>
        bool backup = false;
        IContainer components;
        internal System.Windows.Forms.Label LblTitle;
        internal System.Windows.Forms.Panel PanTitle;
        Label lblCopyTask;
        
        /// <summary>
        /// Holds the source task name set by the constructor. It is read-only, and every source
        /// path and the source schedule lookup use its trimmed text.
        /// </summary>
        TextBox txtCopyTaskValue;
        Label lblSaveAs;
        /// <summary>
        /// The new task name. Trimmed, it names the new task folder, that folder's XML file and the
        /// scheduled task.
        /// </summary>
        TextBox txtCopySaveAsValue;
        Label lblRunAs;
        /// <summary>
        /// Account the new schedule runs under. The constructor pre-fills it, and the user may
        /// change it.
        /// </summary>
        TextBox txtCopyRunAs;
        Label lblCopyPassword;
        /// <summary>
        /// Password for the run-as account. It is handed to the schedule as trimmed text, so
        /// leading and trailing spaces are dropped.
        /// </summary>
        TextBox txtCOpyPass;
        Button btnOk;
        Button btnCancel;
        /// <summary>
        /// Filled by btnOk_Click and written out by LoadTaskXmlDetails. Because it is a field, it
        /// keeps its values between clicks. If the source XML has no TaskProperties element, the
        /// values from an earlier click, or the defaults, are what gets written.
        /// </summary>
        TaskXmlDetails taskProps = new TaskXmlDetails();

        /// <summary>
        /// Constructor on CopyTask
        /// </summary>
        /// <param name="_TaskName"></param>
        public CopyTask(string _TaskName)
        {
            try
            {
                // InitializeComponent must run first, because the lines below write into the text
                // boxes it creates.
                InitializeComponent();
                // Pre-fills Run As with the current account in DOMAIN\name form.
                txtCopyRunAs.Text = Environment.UserDomainName + "\\" + Environment.UserName;
                string appDataFolder = string.Empty;
                // Settings live in a fixed Config subfolder of the machine-wide application data
                // folder. The same path is rebuilt in btnOk_Click, LoadTaskXmlDetails and
                // TaskSchedule, so a change here must be made in all four places.
                string folderPathConfig = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(folderPathConfig))
                { Directory.CreateDirectory(folderPathConfig); }
                string filePathConfig = string.Format("{0}\\settings.xml", folderPathConfig);
                // Without settings.xml, the data folder defaults to a folder under the common
                // documents folder. With the file present, the folder comes from its AppdataFolder
                // Location.
                if (!File.Exists(filePathConfig))
                {
                    appDataFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xDocConfig = XDocument.Load(filePathConfig);
                    IEnumerable<XElement> elementConfig =
                    from el in xDocConfig.Descendants("AppdataFolder")
                    select el;
                    // If there are several AppdataFolder elements, the last one whose Location
                    // reads without error wins. An element with no Location throws on .Value; that
                    // error is logged and the earlier value is kept.
                    foreach (XElement config in elementConfig)
                    {
                        try
                        {
                            appDataFolder = string.Format("{0}", config.Element("Location").Value);
                        }
                        catch (Exception ex)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message); }
                    }
                }
                // This only makes sure the data folder exists. The path is not stored, and the
                // later methods look it up again.
                if (!Directory.Exists(appDataFolder))
                {
                    Directory.CreateDirectory(appDataFolder);
                }
                // Set last, so if any step above throws, the outer catch logs it and the source
                // name box stays blank.
                txtCopyTaskValue.Text = _TaskName;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "Initialize()", ex.Message);
            }
        }

        /// <summary>
        /// btnOk_Click:Used to copy a task under a new name with all required and selected details
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                bool fileNameWithoutSpecialChars = true;
                if (txtCopySaveAsValue.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 && !txtCopySaveAsValue.Text.Trim().Contains('.'))
                {
                    fileNameWithoutSpecialChars = false;
                }
                if (fileNameWithoutSpecialChars)
                {
                    // All three inputs must be non-blank after trimming. When one is blank, the
                    // else-if chain below reports only the first blank one, checked in the order
                    // Save As, Run As, Password.
                    if (this.txtCopySaveAsValue.Text.Trim() != "" && this.txtCOpyPass.Text.Trim() != "" && this.txtCopyRunAs.Text.Trim() != "")
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Copy task started: " + txtCopyTaskValue.Text.Trim(), "", "");
                        string selectedTaskPath = string.Empty;
                        string filePathScheduleUserOption = string.Empty;
                        string filePathScheduleSelectedUsers = string.Empty;
                        //Settings.xml
                        string folderPathConfig = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                        if (!Directory.Exists(folderPathConfig))
                        { Directory.CreateDirectory(folderPathConfig); }
                        string filePathConfig = string.Format("{0}\\settings.xml", folderPathConfig);
                        // Builds three paths in the source task's folder: the task XML named after
                        // the task, plus SelectedUserOptions.xml and SelectedUsers.xml. For a
                        // source task Weekly with no settings.xml, the first is <common
                        // documents>\<suite folder>\Task
                        // Settings\SPOnlineReporter\Weekly\Weekly.xml.
                        if (!File.Exists(filePathConfig))
                        {
                            selectedTaskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), txtCopyTaskValue.Text.Trim(), ".xml");
                            filePathScheduleUserOption = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), "SelectedUserOptions", ".xml");
                            filePathScheduleSelectedUsers = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), "SelectedUsers", ".xml");
                        }
                        else
                        {
                            XDocument xDocConfig = XDocument.Load(filePathConfig);
                            IEnumerable<XElement> elementConfig =
                            from el in xDocConfig.Descendants("AppdataFolder")
                            select el;
                            // As in the constructor, the last readable Location wins. Here the
                            // paths start directly at Location, without the common documents and
                            // suite folder segments.
                            foreach (XElement config in elementConfig)
                            {
                                try
                                {
                                    selectedTaskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", config.Element("Location").Value, "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), txtCopyTaskValue.Text.Trim(), ".xml");
                                    filePathScheduleUserOption = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", config.Element("Location").Value, "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), "SelectedUserOptions", ".xml");
                                    filePathScheduleSelectedUsers = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", config.Element("Location").Value, "Task Settings", "SPOnlineReporter", txtCopyTaskValue.Text.Trim(), "SelectedUsers", ".xml");
                                }
                                catch (Exception ex)
                                { ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message); }
                            }
                        }
                        // If the source task XML is missing or unreadable, this throws into the
                        // outer catch, and nothing is written for the copy.
                        XDocument xDocInputSelected = XDocument.Load(selectedTaskPath);
                        IEnumerable<XElement> elementSelected = from el in xDocInputSelected.Descendants("TaskProperties") select el;
                        // Every element is required. A missing one throws on .Value, and bad bool
                        // or int text throws in Parse; both end in the outer catch before
                        // LoadTaskXmlDetails runs. If there are several TaskProperties elements,
                        // the last one's values remain.
                        foreach (XElement element in elementSelected)
                        {
                            taskProps.DestinationUrl = element.Element("DestinationUrl").Value;
                            taskProps.DestSpAuthenticationType = int.Parse(element.Element("DestSpAuthenticationType").Value);
                            taskProps.DestWndUserName = element.Element("DestWndUserName").Value;
                            taskProps.FedAuthUrl = element.Element("FedAuthUrl").Value;
                            taskProps.WndCredType = element.Element("WndCredType").Value;
                            taskProps.ReportName = element.Element("ReportName").Value;
                            taskProps.ReportCategory = element.Element("ReportCategory").Value;
                            taskProps.ReportScope = element.Element("ReportScope").Value;
                            taskProps.ScopeList = element.Element("ScopeList").Value;
                            taskProps.IncludeODFilesChecked = bool.Parse(element.Element("IncludeODFilesChecked").Value);
                            taskProps.ExportChecked = bool.Parse(element.Element("ExportChecked").Value);
                            taskProps.ExportPath = element.Element("ExportPath").Value;
                            taskProps.PublishChecked = bool.Parse(element.Element("PublishChecked").Value);
                            taskProps.PublishSameSite = bool.Parse(element.Element("PublishSameSite").Value);
                            taskProps.PublishDifferentSite = bool.Parse(element.Element("PublishDifferentSite").Value);
                            taskProps.PublishUrl = element.Element("PublishUrl").Value;
                            taskProps.PublishSpAuthenticationType = int.Parse(element.Element("PublishSpAuthenticationType").Value);
                            taskProps.PublishWndUserName = element.Element("PublishWndUserName").Value;
                            taskProps.PublishFedAuthUrl = element.Element("PublishFedAuthUrl").Value;
                            taskProps.PublishWndCredType = element.Element("PublishWndCredType").Value;
                            taskProps.PublishLibraryName = element.Element("PublishLibraryName").Value;
                            taskProps.PublishFileName = element.Element("PublishFileName").Value;
                            taskProps.PublishFileFormat = element.Element("PublishFileFormat").Value;
                            taskProps.OverwriteConditions = element.Element("OverwriteConditions").Value;
                            taskProps.EmailChecked = bool.Parse(element.Element("EmailChecked").Value);
                            taskProps.SmtpServer = element.Element("SmtpServer").Value;
                            taskProps.EmailFrom = element.Element("EmailFrom").Value;
                            taskProps.EmailTo = element.Element("EmailTo").Value;
                            taskProps.EmailSubject = element.Element("EmailSubject").Value;
                            taskProps.EmailAttachmentFormat = element.Element("EmailAttachmentFormat").Value;
                            taskProps.EmailCompressChecked = bool.Parse(element.Element("EmailCompressChecked").Value);
                            taskProps.EmailBodyText = element.Element("EmailBodyText").Value;
                            taskProps.Description = element.Element("Description").Value;
                            taskProps.TenantName = element.Element("TenantName").Value;
                            taskProps.ExportOverwrite = element.Element("ExportOverwrite").Value;
                        }
                        // Writes the new task file and its schedule. On success it closes the form
                        // itself; on a duplicate name or a failed schedule save it sets backup.
                        LoadTaskXmlDetails(taskProps);
                        if (backup)
                        {
                            // btnOk carries DialogResult.OK, so clicking it would end a modal
                            // display. Resetting the result to None keeps the dialog open so the
                            // user can enter another name.
                            this.DialogResult = System.Windows.Forms.DialogResult.None;
                            return;
                        }
                        //Copy SelectedUser file
                        try
                        {
                            // Selection files are optional, and each is copied only if the source
                            // task has it. Example: with source Weekly and Save As WeeklyCopy,
                            // SelectedUsers.xml is copied to
                            // ...\SPOnlineReporter\WeeklyCopy\SelectedUsers.xml.
                            if (File.Exists(filePathScheduleSelectedUsers))
                            {
                                // The directory of the task XML is the source task folder, and its
                                // parent is the SPOnlineReporter folder that holds all task
                                // folders.
                                DirectoryInfo dirPath = Directory.GetParent(Path.GetDirectoryName(selectedTaskPath));
                                // LoadTaskXmlDetails has already created this folder when writing
                                // the task file, so this check normally finds it.
                                if (!Directory.Exists(string.Format("{0}\\{1}", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim())))
                                {
                                    Directory.CreateDirectory(string.Format("{0}\\{1}", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim()));
                                }
                                // File.Copy without the overwrite flag throws if the target
                                // exists. The catch below logs that, and because both copies share
                                // one try, a failure here also skips the options file.
                                File.Copy(filePathScheduleSelectedUsers, string.Format("{0}\\{1}\\{2}.xml", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim(), "SelectedUsers"));
                            }
                            if (File.Exists(filePathScheduleUserOption))
                            {
                                DirectoryInfo dirPath = Directory.GetParent(Path.GetDirectoryName(selectedTaskPath));
                                if (!Directory.Exists(string.Format("{0}\\{1}", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim())))
                                {
                                    Directory.CreateDirectory(string.Format("{0}\\{1}", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim()));
                                }
                                File.Copy(filePathScheduleUserOption, string.Format("{0}\\{1}\\{2}.xml", dirPath.FullName, this.txtCopySaveAsValue.Text.Trim(), "SelectedUserOptions"));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "btnOk_Click()", ex.Message);
                        }
                        // Reached unless LoadTaskXmlDetails set backup. LoadTaskXmlDetails reports
                        // its own failures with a message box or a log entry.
                        this.Close();
                    }
                    else if (this.txtCopySaveAsValue.Text.Trim() == "")
                    {
                        MessageBox.Show("Save As value cannot be empty", "Copy Connection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (txtCopyRunAs.Text.Trim() == "")
                    {
                        MessageBox.Show("User Name field cannot be empty", "Copy Connection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (this.txtCOpyPass.Text.Trim() == "")
                    {
                        MessageBox.Show("Password field cannot be empty", "Copy Connection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    MessageBox.Show("Connection name contains some special characters. Remove them and click OK to save the connection", "Connection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above, such as a parse failure in the source
                // XML, is only logged. No message is shown to the user.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "btnOk_Click()", ex.Message);
            }
        }

        /// <summary>
        /// btnCancel_Click:Used to close the form
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The button also carries DialogResult.Cancel, which a modal caller receives.
            this.Close();
        }

        /// <summary>
        /// LoadTaskXmlDetails:Used to save task to TaskSettings folder with the user provided inputs
        /// </summary>
        private void LoadTaskXmlDetails(TaskXmlDetails args)
        {
            try
            {
                string folderPath = string.Empty;
                // Cleared first, so a duplicate warning from an earlier click does not carry into
                // this attempt.
                backup = false;
                string folderPathConfig = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(folderPathConfig))
                { Directory.CreateDirectory(folderPathConfig); }
                string filePathConfig = string.Format("{0}\\settings.xml", folderPathConfig);
                if (!File.Exists(filePathConfig))
                {
                    // Task folders live in Task Settings\SPOnlineReporter under the data root.
                    // This must resolve to the same folder btnOk_Click derives from the source
                    // path, because that method copies the selection files into the new folder
                    // created here.
                    folderPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter");
                }
                else
                {
                    XDocument xDocConfig = XDocument.Load(filePathConfig);
                    IEnumerable<XElement> elementConfig =
                    from el in xDocConfig.Descendants("AppdataFolder")
                    select el;
                    foreach (XElement config in elementConfig)
                    {
                        try
                        {
                            folderPath = string.Format("{0}\\{1}\\{2}", config.Element("Location").Value, "Task Settings", "SPOnlineReporter");
                        }
                        catch (Exception ex)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message); }
                    }
                }
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // A task counts as existing when a folder with the Save As name is present,
                // whether or not it holds a task file. For Save As WeeklyCopy, that folder is
                // ...\SPOnlineReporter\WeeklyCopy.
                if (taskExists(string.Format("{0}\\{1}", folderPath, this.txtCopySaveAsValue.Text.Trim())))
                {
                    System.Windows.Forms.MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    backup = true;
                }
                else
                {
                    // Column names must match the element names btnOk_Click reads, because a later
                    // copy of this new task reads this file. DataTable.WriteXml writes one
                    // TaskProperties element per row, with one child element per column.
                    DataTable tableInput = new DataTable("TaskProperties");
                    tableInput.Columns.Add("DestinationUrl");
                    tableInput.Columns.Add("DestSpAuthenticationType");
                    tableInput.Columns.Add("DestWndUserName");
                    tableInput.Columns.Add("FedAuthUrl");
                    tableInput.Columns.Add("WndCredType");
                    tableInput.Columns.Add("ReportName");
                    tableInput.Columns.Add("ReportCategory");
                    tableInput.Columns.Add("ReportScope");
                    tableInput.Columns.Add("ScopeList");
                    tableInput.Columns.Add("IncludeODFilesChecked");
                    tableInput.Columns.Add("ExportChecked");
                    tableInput.Columns.Add("ExportPath");

                    tableInput.Columns.Add("PublishChecked");
                    tableInput.Columns.Add("PublishSameSite");
                    tableInput.Columns.Add("PublishDifferentSite");
                    tableInput.Columns.Add("PublishUrl");
                    tableInput.Columns.Add("PublishSpAuthenticationType");
                    tableInput.Columns.Add("PublishWndUserName");
                    tableInput.Columns.Add("PublishFedAuthUrl");
                    tableInput.Columns.Add("PublishWndCredType");
                    tableInput.Columns.Add("PublishLibraryName");
                    tableInput.Columns.Add("PublishFileName");
                    tableInput.Columns.Add("PublishFileFormat");
                    tableInput.Columns.Add("OverwriteConditions");

                    tableInput.Columns.Add("EmailChecked");
                    tableInput.Columns.Add("SmtpServer");
                    tableInput.Columns.Add("EmailFrom");
                    tableInput.Columns.Add("EmailTo");
                    tableInput.Columns.Add("EmailSubject");
                    tableInput.Columns.Add("EmailAttachmentFormat");
                    tableInput.Columns.Add("EmailCompressChecked");
                    tableInput.Columns.Add("EmailBodyText");
                    tableInput.Columns.Add("Description");
                    tableInput.Columns.Add("TenantName");

                    tableInput.Columns.Add("ExportOverwrite");
                    // The columns were added without a type, so they hold text. A bool true is
                    // stored as True, which bool.Parse reads back, and an int 2 is stored as 2.
                    DataRow drInput = tableInput.NewRow();
					drInput["DestinationUrl"] = args.DestinationUrl;
					drInput["DestSpAuthenticationType"] = args.DestSpAuthenticationType;
					drInput["DestWndUserName"] = args.DestWndUserName;
					drInput["FedAuthUrl"] = args.FedAuthUrl;
					drInput["WndCredType"] = args.WndCredType;
					drInput["ReportName"] = args.ReportName;
					drInput["ReportCategory"] = args.ReportCategory;
					drInput["ReportScope"] = args.ReportScope;
					drInput["ScopeList"] = args.ScopeList;
					drInput["IncludeODFilesChecked"] = args.IncludeODFilesChecked;
					drInput["ExportChecked"] = args.ExportChecked;
					drInput["ExportPath"] = args.ExportPath;
					drInput["PublishChecked"]=args.PublishChecked ;
					drInput["PublishSameSite"] = args.PublishSameSite;
					drInput["PublishDifferentSite"] = args.PublishDifferentSite;
					drInput["PublishUrl"]=args.PublishUrl;
					drInput["PublishSpAuthenticationType"]=args.PublishSpAuthenticationType ;
					drInput["PublishWndUserName"] = args.PublishWndUserName;
					drInput["PublishFedAuthUrl"]=args.PublishFedAuthUrl;
					drInput["PublishWndCredType"]=args.PublishWndCredType;
					drInput["PublishLibraryName"]=args.PublishLibraryName;
					drInput["PublishFileName"]=args.PublishFileName;
					drInput["PublishFileFormat"]=args.PublishFileFormat ;
					drInput["OverwriteConditions"]=args.OverwriteConditions;
					drInput["EmailChecked"] = args.EmailChecked;
					drInput["SmtpServer"] = args.SmtpServer;
					drInput["EmailFrom"] = args.EmailFrom;
					drInput["EmailTo"] = args.EmailTo;
					drInput["EmailSubject"] = args.EmailSubject;
					drInput["EmailAttachmentFormat"] = args.EmailAttachmentFormat;
					drInput["EmailCompressChecked"] = args.EmailCompressChecked;
					drInput["EmailBodyText"] = args.EmailBodyText;
					drInput["Description"] = args.Description;
					drInput["TenantName"] = args.TenantName;
					// When called from btnOk_Click, args is the taskProps field, so this is the
					// value loaded there.
					drInput["ExportOverwrite"] = taskProps.ExportOverwrite;
					// Created before WriteXml, because writing to a path fails when its folder is
					// missing. CreateDirectory does nothing if the folder already exists.
					Directory.CreateDirectory(string.Format("{0}\\{1}", folderPath, this.txtCopySaveAsValue.Text.Trim()));
                    tableInput.Rows.Add(drInput);
                    // Example: Save As WeeklyCopy writes
                    // ...\SPOnlineReporter\WeeklyCopy\WeeklyCopy.xml, the same name pattern
                    // btnOk_Click expects for a source task.
                    tableInput.WriteXml(folderPath + "\\" + this.txtCopySaveAsValue.Text.Trim() + "\\" + this.txtCopySaveAsValue.Text.Trim() + ".xml");
                    // The task files are written before scheduling, so they stay on disk even when
                    // scheduling fails and backup is set.
                    TaskSchedule(this.txtCopySaveAsValue.Text.Trim());
                    if (!backup)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + this.txtCopySaveAsValue.Text.Trim() + " is scheduled");
                        // This close happens inside btnOk_Click, which then goes on to copy the
                        // selection files and closes the form again.
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and leave backup as last set. That includes errors thrown
                // by TaskSchedule outside its own try blocks, such as loading the source schedule.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", ex.Message);
            }
        }

        /// <summary>
        /// taskExists:Used to check if task already exists
        /// </summary>
        public bool taskExists(string filePath)
        {
            // Only a folder at the given path counts; a file with that name does not.
            if (Directory.Exists(filePath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// TaskSchedule:Task schedule creation & save the schedule settings to the task folder
        /// </summary>
        private void TaskSchedule(string folderName)
        {
            // Must resolve to the same folder LoadTaskXmlDetails wrote the task into, because
            // ScheduleDetails.xml is saved into that task's subfolder.
            string folderPath = string.Empty;
            //Settings.xml
            string folderPathConfig = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
            if (!Directory.Exists(folderPathConfig))
            { Directory.CreateDirectory(folderPathConfig); }
            string filePathConfig = string.Format("{0}\\settings.xml", folderPathConfig);
            if (!File.Exists(filePathConfig))
            {
                folderPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter");
            }
            else
            {
                XDocument xDocConfig = XDocument.Load(filePathConfig);
                IEnumerable<XElement> elementConfig =
                from el in xDocConfig.Descendants("AppdataFolder")
                select el;
                foreach (XElement config in elementConfig)
                {
                    try
                    {
                        folderPath = string.Format("{0}\\{1}\\{2}", config.Element("Location").Value, "Task Settings", "SPOnlineReporter");

                    }
                    catch (Exception ex)
                    { ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyTask", "AppDataFolderRead", ex.Message); }
                }
            }
            ScheduleTaskSettings settings = new ScheduleTaskSettings();
            ScheduleTaskSettings ScheduleTaskSettings;
            ScheduleTaskSettings = new ScheduleTaskSettings();
            // Loads the source task's schedule by the name in the read-only box. Only its first
            // trigger is used below. This call sits outside the try blocks, so an exception here
            // reaches the catch in LoadTaskXmlDetails.
            ScheduleTaskSettings = settings.LoadScheduleSettings(this.txtCopyTaskValue.Text.Trim());
            ScheduleTaskSettings ScheduleTask;
            // A fresh settings object for the copy. Only the name, account, password, runner
            // action, one trigger and, for idle runs, the idle fields are set, so no other source
            // settings are carried over.
            ScheduleTask = new ScheduleTaskSettings();
            ScheduleTaskAction scheduleAction;
            scheduleAction = new ScheduleTaskAction();
            string strScheduleTaskRunnerArguments;
            // The runner receives the new task name, passed through Common.DoubleQuoted, as its
            // argument.
            strScheduleTaskRunnerArguments = Common.DoubleQuoted(folderName);
            scheduleAction.ScheduleTaskRunnerArguments = strScheduleTaskRunnerArguments;
            try
            {
                // The runner path is built from the folder this application started from.
                scheduleAction.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + "\\SPTaskRunner.exe";
                ScheduleTask.ScheduleTaskName = folderName;
                ScheduleTask.UserName = this.txtCopyRunAs.Text.Trim();
                ScheduleTask.Password = this.txtCOpyPass.Text.Trim();
                ScheduleTask.EnableSchedule = true;
                ScheduleTrigger trigger = new ScheduleTrigger();
                ScheduleTask.Actions = new List<ScheduleTaskAction>();
                ScheduleTask.Actions.Add(scheduleAction);
                trigger.EnableSchedule = true;
                string arrSelectedDays = null;
                // Triggers[0] requires the source schedule to have at least one trigger. An empty
                // list throws here, and the outer catch below only logs it, so backup stays false.
                // Each case copies just the fields its run type uses; any other run type leaves
                // the trigger with only EnableSchedule set.
                switch (ScheduleTaskSettings.Triggers[0].ScheduleRunType)
                {
                    case ScheduleTaskRunType.ONETIME:
                        trigger.ScheduleRunType = ScheduleTaskRunType.ONETIME;
                        trigger.DaysInterval = ScheduleTaskSettings.Triggers[0].DaysInterval;
                        trigger.StartDateTime = ScheduleTaskSettings.Triggers[0].StartDateTime;
                        break;
                    case ScheduleTaskRunType.WEEKLY:
                        trigger.ScheduleRunType = ScheduleTaskRunType.WEEKLY;
                        trigger.StartDateTime = ScheduleTaskSettings.Triggers[0].StartDateTime;
                        trigger.WeeksInterval = ScheduleTaskSettings.Triggers[0].WeeksInterval;
                        arrSelectedDays = string.Empty;
                        arrSelectedDays = ScheduleTaskSettings.Triggers[0].SelectedWeekDays;
                        if (!string.IsNullOrEmpty(arrSelectedDays))
                        {
                            // Selected days are copied upper-cased. When the source value is null
                            // or empty, the trigger keeps whatever SelectedWeekDays it was
                            // constructed with.
                            trigger.SelectedWeekDays = arrSelectedDays.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.MONTHLY:
                        trigger.ScheduleRunType = ScheduleTaskRunType.MONTHLY;
                        trigger.DaysOfMonth = ScheduleTaskSettings.Triggers[0].DaysOfMonth;
                        trigger.StartDateTime = ScheduleTaskSettings.Triggers[0].StartDateTime;
                        trigger.SelectedMonths = ScheduleTaskSettings.Triggers[0].SelectedMonths;
                        break;
                    case ScheduleTaskRunType.ONLOGON:
                        trigger.ScheduleRunType = ScheduleTaskRunType.ONLOGON;
                        // Unlike the other cases, the start time goes through Convert.ToDateTime
                        // using the current culture.
                        trigger.StartDateTime = Convert.ToDateTime(ScheduleTaskSettings.Triggers[0].StartDateTime, CultureInfo.CurrentCulture);
                        break;
                    // For ONSHUTDOWN only the run type is copied. Start time and interval are
                    // not.
                    case ScheduleTaskRunType.DAILY:
                        trigger.ScheduleRunType = ScheduleTaskRunType.DAILY;
                        trigger.DaysInterval = ScheduleTaskSettings.Triggers[0].DaysInterval;
                        trigger.StartDateTime = ScheduleTaskSettings.Triggers[0].StartDateTime;
                        break;
                    case ScheduleTaskRunType.ONSHUTDOWN:
                        trigger.ScheduleRunType = ScheduleTaskRunType.ONSHUTDOWN;
                        break;
                    case ScheduleTaskRunType.ONIDLE:
                        trigger.ScheduleRunType = ScheduleTaskRunType.ONIDLE;
                        trigger.StartDateTime = ScheduleTaskSettings.Triggers[0].StartDateTime;
                        trigger.IdleInterval = ScheduleTaskSettings.Triggers[0].IdleInterval;
                        // Idle runs set both the trigger and the task. The task's interval is
                        // text, so an IdleInterval of 10 becomes "10 Minutes".
                        ScheduleTask.IsRunOnIdleOnly = true;
                        ScheduleTask.IdleInterval = ScheduleTaskSettings.Triggers[0].IdleInterval + " Minutes";
                        break;
                }
                try
                {
                    string errMsg = string.Empty;
                    ScheduleTask.Triggers = new List<ScheduleTrigger>();
                    ScheduleTask.Triggers.Add(trigger);
                    // SaveSettings runs first, so ScheduleDetails.xml is only written when saving
                    // the schedule did not throw.
                    ScheduleTask.SaveSettings(ref errMsg);
                    //Task saved to Task Scheduler and xml save
                    SaveScheduleSettingsForTask(ScheduleTask, folderPath, folderName);
                }
                catch (Exception ex)
                {
                    // LoadTaskXmlDetails reads this flag to show its duplicate-schedule warning,
                    // so any exception while saving leads to that message, not only a duplicate.
                    backup = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Failures before the save step are logged without setting backup, so
                // LoadTaskXmlDetails logs the task as scheduled and closes.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// SaveScheduleSettingsForTask:Save task settings xml
        /// </summary>
        private void SaveScheduleSettingsForTask(ScheduleTaskSettings taskSettings, string filePath, string foldername)
        {
            try
            {
                // Example: root ...\SPOnlineReporter and folder WeeklyCopy give
                // ...\SPOnlineReporter\WeeklyCopy\ScheduleDetails.xml.
                string filenew = filePath + "\\" + foldername + "\\ScheduleDetails.xml";
                try
                {
                    // Any existing file is removed first. If the delete fails, the error is logged
                    // and the write below is still attempted.
                    if (File.Exists(filenew))
                    {
                        File.Delete(filenew);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("copytask", "ScheduleSettingsXml", ex.Message);
                }
                // The folder is normally already created by LoadTaskXmlDetails. Creating it here
                // means the write does not depend on that.
                if (!Directory.Exists(string.Format("{0}\\{1}", filePath, foldername)))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", filePath, foldername));
                }
                taskSettings.SaveTaskSettingsToXMLFile(filenew);
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so TaskSchedule does not see them and backup is not
                // set.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmSPDetails", "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// ConvertWeekIndex:Used to set week index
        /// </summary>
        private int ConvertWeekIndex(string strWeekIndex)
        {
            // Matches case-insensitively, so FirstWeek and firstweek both give 0. Unrecognized
            // text also returns 0, the same as firstweek, and a null argument throws on ToLower
            // with no catch here.
            switch (strWeekIndex.ToLower())
            {
                case "firstweek":
                    {
                        return 0;
                    }
                case "secondweek":
                    {
                        return 1;
                    }
                case "thirdweek":
                    {
                        return 2;
                    }
                case "fourthweek":
                    {
                        return 3;
                    }
                case "lastweek":
                    {
                        return 4;
                    }

                default:
                    return 0;
            }
        }

        /// <summary>
        /// ConvertWeekDay:Used to get week day index
        /// </summary>
        private int ConvertWeekDay(string strWeekDay)
        {
            // Matches case-insensitively. Unrecognized text returns 0, the same value as monday,
            // and a null argument throws on ToLower with no catch here.
            switch (strWeekDay.ToLower())
            {
                case "monday":
                    {
                        return 0;
                    }
                case "tuesday":
                    {
                        return 1;
                    }
                case "wednesday":
                    {
                        return 2;
                    }
                case "thursday":
                    {
                        return 3;
                    }
                case "friday":
                    {
                        return 5;
                    }
                case "saturday":
                    {
                        return 6;
                    }
                case "sunday":
                    {
                        return 7;
                    }

                default:
                    return 0;
            }
        }

        /// <summary>
        /// textBox2_KeyPress:textbox key press operation
        /// </summary>
        private void textBox2_KeyPress(object sender, KeyPressEventArgs e)
        {
        }
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only when disposing is true and the container
            // exists. The base call then releases the form and its controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size dialog. The source name box is read-only, Save As is limited to 50
        /// characters, the password box masks input with *, and Enter triggers OK through
        /// AcceptButton. With ControlBox off the window has no close box, so OK and Cancel are the
        /// ways out, and both carry DialogResult values that end a modal display.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyTask));
            this.LblTitle = new System.Windows.Forms.Label();
            this.PanTitle = new System.Windows.Forms.Panel();
            this.lblCopyTask = new System.Windows.Forms.Label();
            this.txtCopyTaskValue = new System.Windows.Forms.TextBox();
            this.lblSaveAs = new System.Windows.Forms.Label();
            this.txtCopySaveAsValue = new System.Windows.Forms.TextBox();
            this.lblRunAs = new System.Windows.Forms.Label();
            this.txtCopyRunAs = new System.Windows.Forms.TextBox();
            this.lblCopyPassword = new System.Windows.Forms.Label();
            this.txtCOpyPass = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.PanTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // LblTitle
            //
            this.LblTitle.Location = new System.Drawing.Point(5, 3);
            this.LblTitle.Name = "LblTitle";
            this.LblTitle.Size = new System.Drawing.Size(295, 26);
            this.LblTitle.TabIndex = 0;
            this.LblTitle.Text = "Enter a new name for the Task to be created and also the password for the correspo" +
    "nding user.";
            this.LblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PanTitle
            // 
            this.PanTitle.BackColor = System.Drawing.Color.White;
            this.PanTitle.Controls.Add(this.LblTitle);
            this.PanTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanTitle.Location = new System.Drawing.Point(0, 0);
            this.PanTitle.Name = "PanTitle";
            this.PanTitle.Size = new System.Drawing.Size(344, 35);
            this.PanTitle.TabIndex = 37;
            // 
            // lblCopyTask
            //
            this.lblCopyTask.AutoSize = true;
            this.lblCopyTask.Location = new System.Drawing.Point(12, 48);
            this.lblCopyTask.Name = "lblCopyTask";
            this.lblCopyTask.Size = new System.Drawing.Size(34, 13);
            this.lblCopyTask.TabIndex = 38;
            this.lblCopyTask.Text = "Copy:";
            // 
            // txtCopyTaskValue
            //
            this.txtCopyTaskValue.Location = new System.Drawing.Point(74, 45);
            this.txtCopyTaskValue.Name = "txtCopyTaskValue";
            this.txtCopyTaskValue.ReadOnly = true;
            this.txtCopyTaskValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopyTaskValue.TabIndex = 39;
            // 
            // lblSaveAs
            // 
            this.lblSaveAs.AutoSize = true;
            this.lblSaveAs.Location = new System.Drawing.Point(11, 76);
            this.lblSaveAs.Name = "lblSaveAs";
            this.lblSaveAs.Size = new System.Drawing.Size(50, 13);
            this.lblSaveAs.TabIndex = 40;
            this.lblSaveAs.Text = "Save As:";
            // 
            // txtCopySaveAsValue
            // 
            this.txtCopySaveAsValue.Location = new System.Drawing.Point(74, 73);
            this.txtCopySaveAsValue.MaxLength = 50;
            this.txtCopySaveAsValue.Name = "txtCopySaveAsValue";
            this.txtCopySaveAsValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopySaveAsValue.TabIndex = 41;
            // 
            // lblRunAs
            //
            this.lblRunAs.AutoSize = true;
            this.lblRunAs.Location = new System.Drawing.Point(12, 104);
            this.lblRunAs.Name = "lblRunAs";
            this.lblRunAs.Size = new System.Drawing.Size(45, 13);
            this.lblRunAs.TabIndex = 42;
            this.lblRunAs.Text = "Run As:";
            // 
            // txtCopyRunAs
            // 
            this.txtCopyRunAs.Location = new System.Drawing.Point(74, 101);
            this.txtCopyRunAs.Name = "txtCopyRunAs";
            this.txtCopyRunAs.Size = new System.Drawing.Size(258, 20);
            this.txtCopyRunAs.TabIndex = 43;
            // 
            // lblCopyPassword
            // 
            this.lblCopyPassword.AutoSize = true;
            this.lblCopyPassword.Location = new System.Drawing.Point(12, 131);
            this.lblCopyPassword.Name = "lblCopyPassword";
            this.lblCopyPassword.Size = new System.Drawing.Size(56, 13);
            this.lblCopyPassword.TabIndex = 44;
            this.lblCopyPassword.Text = "Password:";
            // 
            // txtCOpyPass
            //
            this.txtCOpyPass.Location = new System.Drawing.Point(74, 128);
            this.txtCOpyPass.Name = "txtCOpyPass";
            this.txtCOpyPass.PasswordChar = '*';
            this.txtCOpyPass.Size = new System.Drawing.Size(258, 20);
            this.txtCOpyPass.TabIndex = 45;
            // 
            // btnOk
            //
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(176, 154);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 46;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(257, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 47;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // CopyTask
            //
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 188);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtCOpyPass);
            this.Controls.Add(this.lblCopyPassword);
            this.Controls.Add(this.txtCopyRunAs);
            this.Controls.Add(this.lblRunAs);
            this.Controls.Add(this.txtCopySaveAsValue);
            this.Controls.Add(this.lblSaveAs);
            this.Controls.Add(this.txtCopyTaskValue);
            this.Controls.Add(this.lblCopyTask);
            this.Controls.Add(this.PanTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyTask";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Copy Task";
            this.PanTitle.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
