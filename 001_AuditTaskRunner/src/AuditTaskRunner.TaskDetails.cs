/*
 * Loads the configuration of a scheduled audit-log task when the runner form starts.
 * LoadTaskDetails reads the task name from the command line and decides which controls to show. It
 * then works out the log folder from settings.xml or the shared documents folder, sets up the
 * error log writer, and calls ResolveHistoryPath and ParseXmlDetails. ParseXmlDetails reads up to
 * three per-task XML files (general settings, recipients, events) from a Task Settings folder. It
 * fills the form's shared fields taskDetails, fromDate, endDate, exportParameters, recipientList,
 * selectedEvents and eventNames. Most errors are caught and written to the error log instead of
 * thrown, so callers can receive a partly filled taskDetails.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {
        /// <summary>
        /// Method to load all the details of the created task
        /// </summary>
        private XmlDetails LoadTaskDetails()
        {
            // If enabling visual styles fails, the error is swallowed so that loading still goes
            // ahead.
            try
            {
                Application.EnableVisualStyles();
            }
            catch { }
            try
            {
                // When taskCancelled is already set, the whole load is skipped and the current
                // taskDetails is returned unchanged.
                if (!taskCancelled)
                {
                    taskCancelled = false;
                    try
                    {
                        // Interaction.Command returns all command-line arguments as one string.
                        // Quotes become spaces and the result is trimmed, so a quoted argument "My
                        // Task" ends up as My Task.
                        taskName = Interaction.Command();
                        taskName = taskName.Replace('"', ' ').Trim();
                    }
                    catch
                    {
                        // If reading the command line fails, an error box is shown and processing
                        // continues with whatever taskName already held.
                        MessageBox.Show("Command line missing", "Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // An empty command line falls back to a built-in task name that carries the
                    // audit-log schedule prefix.
                    if (taskName=="")
                    {
                        taskName = "PelveraOffice365ManagentSuite_AuditLogs_Schedule_sampleuser_SampleTenant";
                    }
                    // Names with the audit-log schedule prefix hide the task name label and path
                    // box; any other name shows them.
                    if (taskName.Contains("PelveraOffice365ManagentSuite_AuditLogs_Schedule"))
                    {
                        taskNameLabel.Visible = false;
                        pathTextBox.Visible = false;
                    }
                    else
                    {
                        pathTextBox.Visible = true;
                        taskNameLabel.Visible = true;
                    }
                    // FindTaskType runs once taskName is settled and before any folder path is
                    // built from it.
                    FindTaskType();
                    pathTextBox.Text = taskName;                    
                    // This is the versioned Config folder under CommonApplicationData, where an
                    // optional settings.xml may redirect the data root.
                    string folderpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                    // Creating the folder does not create settings.xml, so a fresh machine still
                    // takes the no-settings branch below.
                    if (!Directory.Exists(folderpath))
                    {
                        Directory.CreateDirectory(folderpath);
                    }
                 
                    string filepath = string.Format("{0}\\settings.xml", folderpath);

                    // Without settings.xml, the log folder is built under the product folder in
                    // CommonDocuments as Task History, reportFolderName, taskName, logSubfolder.
                    if (!File.Exists(filepath))
                    {
                        logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task History", reportFolderName, taskName, logSubfolder);

                    }
                    else
                    {
                        // With settings.xml, each AppdataFolder element's Location replaces the
                        // CommonDocuments root, and the last one read wins. If the file has no
                        // such element, logFolder keeps its earlier value.
                        XDocument xmlconfig = XDocument.Load(filepath);

                        foreach (XElement node in xmlconfig.Descendants("AppdataFolder"))
                        {
                            try
                            {
                                logFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", node.Element("Location").Value, "Task History", reportFolderName, taskName, logSubfolder);                                
                            }
                            catch (Exception ex)
                            {
                                // A missing Location child makes Value throw. The error is logged
                                // under the current logFolder's Log subfolder and the loop moves
                                // on to the next element.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                            }

                        }
                    }
                    // ResolveHistoryPath repeats the settings lookup. It assigns historyPath
                    // itself and also returns it.
                    historyPath = ResolveHistoryPath();
                    // The log folder has to exist before the error log writer is pointed at its
                    // Log subfolder below.
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }                   
                    // A new error log writer is created and given product names. Its ErrorLogPath
                    // is then set to logFolder\Log, the same location the catch blocks in this
                    // file write to.
                    Pelvera.Office.Application.Logging.ErrorLog.CreateErrorLogWriter(Pelvera.Office.Application.Logging.LogFileType.ErrorLog);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + taskName, "", "");
                    // ParseXmlDetails is given the config paths, stores its results in the
                    // taskDetails field and returns the same object.
                    taskDetails = ParseXmlDetails(folderpath, filepath);
                    categoryValueLabel.Text = "Collecting data from audit logs...";
                    // The elapsed label is replaced by the report header only when one was read;
                    // otherwise it keeps its existing text.
                    if (!string.IsNullOrEmpty(taskDetails.ReportHeader))
                    {
                        elapsedLabel.Text = taskDetails.ReportHeader;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during loading is logged and swallowed, so the returned taskDetails
                // may be only partly filled.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "loadxmldetails", ex.Message);
            }
            return taskDetails;
        }

        /// <summary>
        /// get the Task history path 
        /// </summary>
        private string ResolveHistoryPath()
        {
            // This uses the same root rules as LoadTaskDetails: the Location in settings.xml if
            // the file exists, otherwise the product folder under CommonDocuments.
            try
            {
                string AppDatafolder = string.Empty;
                string folderpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(folderpath))
                {
                    Directory.CreateDirectory(folderpath);
                }
                string filepath = string.Format("{0}\\settings.xml", folderpath);               
                // With no settings file, the root is the product folder in the shared documents
                // folder.
                if (!File.Exists(filepath))
                {                   
                    AppDatafolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");  
                }
                else
                {
                    XDocument xmlconfig = XDocument.Load(filepath);
                    // The last AppdataFolder Location wins. If the file has none, AppDatafolder
                    // stays empty and the resulting path starts with a backslash followed by Task
                    // History.
                    foreach (XElement node in xmlconfig.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            AppDatafolder = string.Format("{0}", node.Element("Location").Value);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AppDataFolderRead", ex.Message);
                        }

                    }
                }               
                // The history path is the task's folder under Task History and reportFolderName;
                // unlike logFolder, it has no logSubfolder part.
                historyPath = string.Format("{0}\\{1}\\{2}\\\\{3}", AppDatafolder, "Task History", reportFolderName, taskName);
            }
            catch (Exception ex)
            {
                // On failure the error is logged, and historyPath keeps and returns whatever value
                // it had before.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetHistoryPath", ex.Message);
            }
            return historyPath;
        }
        /// <summary>
        /// Load all the details of the created task
        /// </summary>
        private XmlDetails ParseXmlDetails(string settingsfolderPath , string settingsFilepath)
        {
            // functionName labels the log entries written by the path, recipient, event and outer
            // catch blocks.
            string functionName = "GetXmlDetails";
            try
            {

                string GeneralSettingXMLPath = string.Empty;
                string RecipientsXMLPath = string.Empty;
                string EventsXMLPath = string.Empty;
                dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();

              
                // The values passed in are replaced, because the method rebuilds the Config folder
                // and the settings.xml path itself.
                settingsfolderPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(settingsfolderPath))
                {
                    Directory.CreateDirectory(settingsfolderPath);
                }
               
                settingsFilepath = string.Format("{0}\\settings.xml", settingsfolderPath);

                // Without settings.xml, all three task files sit in CommonDocuments under Task
                // Settings, reportFolderName and taskName. For a task T1 they are T1\T1.xml,
                // T1\Recipients.xml and T1\Events.xml.
                if (!File.Exists(settingsFilepath))
                {

                    GeneralSettingXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", reportFolderName, taskName, taskName, ".xml");
                    RecipientsXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", reportFolderName, taskName, "Recipients", ".xml");
                    EventsXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", reportFolderName, taskName, "Events", ".xml");

                }
                else
                {
                    // With settings.xml, the Location of the last AppdataFolder element becomes
                    // the root that Task Settings is placed under.
                    XDocument xmlconfig = XDocument.Load(settingsFilepath);

                    foreach (XElement node in xmlconfig.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            GeneralSettingXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", reportFolderName, taskName, taskName, ".xml");
                            RecipientsXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", reportFolderName, taskName, "Recipients", ".xml");
                            EventsXMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", reportFolderName, taskName, "Events", ".xml");

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, functionName, ex.Message);
                        }

                    }
                }

                // The general settings file is loaded without an existence check. If it is
                // missing, the outer catch handles the error, and the recipients and events files
                // are not read.
                XDocument xmlgeneral = XDocument.Load(GeneralSettingXMLPath);

                // Each TaskProperties element overwrites the taskDetails fields, so with several
                // elements the last one wins for plain fields. Each element adds its own export
                // parameters.
                foreach (XElement node in xmlgeneral.Descendants("TaskProperties"))
                {
                    try
                    {
                        // Every element read with Element(...).Value is required. A missing one
                        // throws, and the catch at the bottom of this loop abandons the rest of
                        // that node, keeping the fields already set.
                        taskDetails.Description = node.Element("Description").Value;
                        taskDetails.EmailAttachmentFormat = node.Element("EmailAttachmentFormat").Value;
                        taskDetails.EmailBodyText = node.Element("EmailBodyText").Value;
                        // Boolean.Parse accepts only True or False (any case, surrounding spaces
                        // allowed); any other text throws and ends parsing of this node.
                        taskDetails.EmailChecked = Boolean.Parse(node.Element("EmailChecked").Value);
                        taskDetails.EmailCompressChecked = Boolean.Parse(node.Element("EmailCompressChecked").Value);
                        taskDetails.EmailFrom = node.Element("EmailFrom").Value;
                        taskDetails.EmailSubject = node.Element("EmailSubject").Value;
                        taskDetails.EmailTo = node.Element("EmailTo").Value;
                        taskDetails.ExportChecked = Boolean.Parse(node.Element("ExportChecked").Value);
                        taskDetails.ExportPath = node.Element("ExportPath").Value;
                        taskDetails.ScheduleReportType = node.Element("ScheduleReportType").Value;
                        // UsersTypeSiteAdmin is optional and stays empty when its element is
                        // absent.
                        taskDetails.UsersTypeSiteAdmin = string.Empty;
                        try
                        {
                            taskDetails.UsersTypeSiteAdmin = node.Element("UsersTypeSiteAdmin").Value;
                        }
                        catch
                        {
                            taskDetails.UsersTypeSiteAdmin = string.Empty;
                        }

                        try
                        {
                            // For "others" the range is relative to today. With
                            // OtherReportsRecentDays of 7, the start is midnight seven days ago
                            // and the end is today's midnight. The range option text is stored but
                            // not used in this calculation.
                            if (taskDetails.ScheduleReportType == "others")
                            {
                                //Others
                                taskDetails.OtherReportsDateRangeOption = node.Element("OtherReportsDateRangeOption").Value;
                                // A non-numeric day count throws into the catch of this branch
                                // only. The remaining fields of the branch stay unset, but the
                                // rest of the node is still read.
                                taskDetails.OtherReportsRecentDays = int.Parse(node.Element("OtherReportsRecentDays").Value);
                                taskDetails.OtherReportsUserType = node.Element("OtherReportsUserType").Value;
                                taskDetails.OtherReportsStartDate = System.DateTime.Now.Date.AddDays(-taskDetails.OtherReportsRecentDays);
                                taskDetails.OtherReportsEndDate = System.DateTime.Now.Date;
                                fromDate = taskDetails.OtherReportsStartDate;
                                endDate = taskDetails.OtherReportsEndDate;
                                // Export parameters record the range as labelled text, for example
                                // "Events occurred in the last" with the value "7 days".
                                exportParameters.Add("Events occurred in the last", taskDetails.OtherReportsRecentDays.ToString() + " days");
                                exportParameters.Add("Start Date", fromDate.Value.ToShortDateString());
                                exportParameters.Add("End Date", endDate.Value.ToShortDateString());

                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_otherreports", ex.Message);
                        }

                        // These required fields are read after the report-type blocks, so a
                        // failure in those blocks does not stop them.
                        taskDetails.OverwriteConditions = node.Element("OverwriteConditions").Value;
                        taskDetails.ReportCategory = node.Element("ReportCategory").Value;
                        taskDetails.ReportCategoryHeader = node.Element("ReportCategoryHeader").Value;
                        taskDetails.ReportHeader = node.Element("ReportHeader").Value;
                        taskDetails.ReportName = node.Element("ReportName").Value;
                        taskDetails.SmtpServer = node.Element("SmtpServer").Value;
                        // This default list of five workloads is used when the Workloads element
                        // is absent, because the optional read below simply leaves it in place.
                        taskDetails.WorkLoads = "Audit.SharePoint|Audit.AzureActiveDirectory|Audit.Exchange|Audit.General|DLP.All";
                        try
                        {
                            taskDetails.WorkLoads = node.Element("Workloads").Value;
                        }
                        catch { }
                
                        // workloadCollection holds the '|'-separated parts; the default gives five
                        // entries.
                        workloadCollection = taskDetails.WorkLoads.Split('|').ToList();

                        try
                        {
                            // For "specific", the stored start and end are parsed with the
                            // invariant culture and passed with the range option through
                            // GetDateRange. The dates it returns become the report range.
                            if (taskDetails.ScheduleReportType == "specific")
                            {
                                //Specific Reports
                                taskDetails.SpecificReportsDateRangeOption = node.Element("SpecificReportsDateRangeOption").Value;
                                taskDetails.SpecificReportsUserType = node.Element("SpecificReportsUserType").Value;
                                DateTime specificstartDate = DateTime.Parse(node.Element("SpecificReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime specificendDate = DateTime.Parse(node.Element("SpecificReportsEndDate").Value, CultureInfo.InvariantCulture);
                                // These starting values are always overwritten by GetDateRange's
                                // out parameters.
                                DateTime retStartDate = DateTime.Now;
                                DateTime retEndDate = DateTime.Now;
                                GetDateRange(taskDetails.SpecificReportsDateRangeOption, specificstartDate, specificendDate, out retStartDate, out retEndDate);
                                taskDetails.SpecificReportsStartDate = retStartDate;
                                taskDetails.SpecificReportsEndDate = retEndDate;
                                fromDate = retStartDate;
                                endDate = retEndDate;
                                exportParameters.Add("Start Date", fromDate.Value.ToShortDateString());
                                exportParameters.Add("End Date", endDate.Value.ToShortDateString());

                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_specificreports", ex.Message);
                        }

                        // TenantName is required; a missing element ends parsing of this node at
                        // this point.
                        taskDetails.TenantName = node.Element("TenantName").Value;
                        try
                        {
                            // "top" works like "specific" and also reads how many top users to
                            // show, as a required integer.
                            if (taskDetails.ScheduleReportType == "top")
                            {
                                //Top Reports
                                taskDetails.TopReportsDateRangeOption = node.Element("TopReportsDateRangeOption").Value;
                                taskDetails.TopReportsTopUsers = int.Parse(node.Element("TopReportsTopUsers").Value);
                                DateTime topStartDate = DateTime.Parse(node.Element("TopReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime topEndDate = DateTime.Parse(node.Element("TopReportsEndDate").Value, CultureInfo.InvariantCulture);
                                DateTime retStartDate = DateTime.Now;
                                DateTime retEndDate = DateTime.Now;
                                GetDateRange(taskDetails.TopReportsDateRangeOption, topStartDate, topEndDate, out retStartDate, out retEndDate);
                                taskDetails.TopReportsStartDate = retStartDate;
                                taskDetails.TopReportsEndDate = retEndDate;
                                fromDate = retStartDate;
                                endDate = retEndDate;
                                // The user count is stored as text such as "10 users" under the
                                // label "Showing events for the top".
                                exportParameters.Add("Showing events for the top", string.Format("{0} users", taskDetails.TopReportsTopUsers));
                                exportParameters.Add("Start Date", fromDate.Value.ToShortDateString());
                                exportParameters.Add("End Date", endDate.Value.ToShortDateString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_topreports", ex.Message);
                        }
                            
                        try
                        {
                            // For "newuser", a non-empty range option goes through GetDateRange.
                            // An empty option falls back to the last 90 days ending at today's
                            // midnight and adds no export parameters.
                            if (taskDetails.ScheduleReportType == "newuser")
                            {
                                //New User Reports
                                taskDetails.NewUserReportsDateRangeOption = node.Element("NewUserReportsDateRangeOption").Value;
                                if (taskDetails.NewUserReportsDateRangeOption != "")
                                {
                                    DateTime newUserstartDate = DateTime.Parse(node.Element("NewUserReportsStartDate").Value, CultureInfo.InvariantCulture);
                                    DateTime newUserendDate = DateTime.Parse(node.Element("NewUserReportsEndDate").Value, CultureInfo.InvariantCulture);
                                    DateTime retStartDate = DateTime.Now;
                                    DateTime retEndDate = DateTime.Now;
                                    GetDateRange(taskDetails.NewUserReportsDateRangeOption, newUserstartDate, newUserendDate, out retStartDate, out retEndDate);
                                    taskDetails.NewUserReportsStartDate = retStartDate;
                                    taskDetails.NewUserReportsEndDate = retEndDate;
                                    fromDate = retStartDate;
                                    endDate = retEndDate;
                                    // The report category header is exported under the label
                                    // "Report Header" together with the dates.
                                    exportParameters.Add("Report Header", taskDetails.ReportCategoryHeader);
                                    exportParameters.Add("Start Date", fromDate.Value.ToShortDateString());
                                    exportParameters.Add("End Date", endDate.Value.ToShortDateString());
                                }
                                else
                                {
                                    taskDetails.NewUserReportsStartDate = System.DateTime.Now.Date.AddDays(-90);
                                    taskDetails.NewUserReportsEndDate = System.DateTime.Now.Date;
                                    fromDate = taskDetails.NewUserReportsStartDate;
                                    endDate = taskDetails.NewUserReportsEndDate;

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails_newuserreports", ex.Message);
                        }
                        // UserName is read last, so any earlier failure in this node leaves it
                        // unset.
                        taskDetails.UserName = node.Element("UserName").Value;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getxmldetails", ex.Message);
                    }
                }

                // The recipients file is optional; when it is absent, both recipient collections
                // keep whatever they held.
                if (File.Exists(RecipientsXMLPath))
                {
                    XDocument xmlrecipient = XDocument.Load(RecipientsXMLPath);

                    // Each User element becomes a RecipientDetails. Entries with a missing child
                    // are logged and skipped, because the Add comes after all the reads.
                    foreach (XElement node in xmlrecipient.Descendants("User"))
                    {
                        try
                        {
                            RecipientDetails recipientDetails = new RecipientDetails();
                            recipientDetails.displayName = node.Element("displayName").Value;
                            recipientDetails.smtpAddress = node.Element("smtpAddress").Value;
                            recipientDetails.distinguishedname = node.Element("distinguishedname").Value;
                            recipientDetails.alias = node.Element("alias").Value;
                            recipientDetails.identity = node.Element("identity").Value;
                            recipientList.Add(recipientDetails);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, functionName, ex.Message);
                        }
                    }
                    // recipientList is a form field, so the count includes any entries it held
                    // before this call.
                    if (recipientList.Count > 0)
                    {
                        // The static collection is keyed by smtpAddress and holds displayName,
                        // smtpAddress, distinguishedname, alias and identity in that order.
                        // Dictionary.Add throws on a repeated address; that error reaches the
                        // outer catch, and the events file is then not read.
                        MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();

                        foreach (RecipientDetails recipient in recipientList)
                        {
                            MailSuite.Support.Valuestore.RecipientCollection.Add(recipient.smtpAddress, new string[] { recipient.displayName, recipient.smtpAddress, recipient.distinguishedname, recipient.alias, recipient.identity });
                        }
                    }
                    else
                    {
                        // When no valid recipients were found, both static recipient collections
                        // are cleared to null.
                        AuditTaskRunner.RecipientCollection = null;
                        MailSuite.Support.Valuestore.RecipientCollection = null;
                    }
                }

                // The events file is optional; without it, selectedEvents, eventNames and the
                // "Selected events" parameter are left untouched.
                if (File.Exists(EventsXMLPath))
                {
                    XDocument xmlevents = XDocument.Load(EventsXMLPath);

                    foreach (XElement node in xmlevents.Descendants("Event"))
                    {
                        try
                        {
                            // An event is added to selectedEvents and eventNames only after all
                            // three child values are read, so a malformed entry adds nothing.
                            SelectedCategories eventDetails = new SelectedCategories();
                            eventDetails.Category = node.Element("Category").Value;
                            eventDetails.Event = node.Element("Event").Value;
                            eventDetails.EventDisplayName = node.Element("EventDisplayName").Value;
                            selectedEvents.Add(eventDetails);
                            eventNames.Add(node.Element("Event").Value);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, functionName, ex.Message);
                        }
                    }
                    // Event names are joined with bare commas, so the events A and B become "A,B".
                    string selectedevents = string.Join(",", eventNames);
                    exportParameters.Add("Selected events", selectedevents);
                }
            }
            catch (Exception ex)
            {
                // Any failure not handled above is logged, and taskDetails is returned as filled
                // up to that point.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, functionName, ex.Message);
            }


            // This returns the shared field, so LoadTaskDetails stores and returns the same
            // object.
            return taskDetails;
        }
    }
}
