/*
 * A WPF user control that lists the audit report tasks stored on disk as folders and lets the user
 * create, edit, copy, delete, run, inspect and view the history of a selected task. Each task
 * lives in its own folder under "Task Settings\AuditReports", either in the location named by the
 * AppdataFolder/Location entries of settings.xml or, when that file is absent, in a fixed folder
 * under the common documents folder. FillDetails and GetXmlDetails read one task's XML files into
 * the shared fields taskDetails, selectedEvents, recipientDetails, fromDate and endDate. The list
 * view, the details window and the edit dialogs all read those fields afterwards, so each handler
 * calls FillDetails for the selected task before it reads them. LoadScheduledTasks rebuilds the
 * list after every dialog that may change the tasks on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Converters;
using System.Xml.Linq;

using System.Data.SQLite;


using SPOnlineReporter;

using System.Globalization;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Linq.Expressions;
using PelveraTaskScheduler;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditTaskManager.xaml
    /// </summary>
    public partial class AuditTaskManager : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Module name passed to the error log by most handlers, so log entries from this control
        /// can be grouped together.
        /// </summary>
        string ModuleName = "IxneVio.Audit_AuditTaskManager";

        /// <summary>
        /// Static recipient map keyed by SMTP address; GetXmlDetails only ever sets it to null
        /// here, when a task's Recipients file yields no users.
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();

        /// <summary>
        /// Recipients of the task most recently read by GetXmlDetails, which clears it before each
        /// read; the details window and the edit dialogs consume it.
        /// </summary>
        List<MailExport.RecipientDetails> recipientDetails = new List<MailExport.RecipientDetails>();
        /// <summary>
        /// Events chosen for the task most recently read by GetXmlDetails, one entry per Event
        /// element in the task's Events.xml; cleared at the start of each read.
        /// </summary>
        public List<SelectedCategories> selectedEvents = new List<SelectedCategories>();

        /// <summary>
        /// Report date range of the last task read. GetXmlDetails overwrites both fields only for
        /// the others, specific, newuser and top report types; otherwise they keep their previous
        /// values, starting at the time the control was created.
        /// </summary>
        public DateTime? fromDate = DateTime.Now; public DateTime? endDate = DateTime.Now;

        /// <summary>
        /// Row lists for the five sections of the AuditTaskSettings details window;
        /// btnDetails_Click clears all five and the Load*Details methods refill them before the
        /// window opens.
        /// </summary>
        List<AuditTaskSettings.ReportDetailsView> connView = new List<AuditTaskSettings.ReportDetailsView>();
        List<AuditTaskSettings.DateRangeDetailsView> dateView = new List<AuditTaskSettings.DateRangeDetailsView>();
        List<AuditTaskSettings.SelectedEventsDetailsView> eventView = new List<AuditTaskSettings.SelectedEventsDetailsView>();
        List<AuditTaskSettings.SelectedUsersDetailsView> userView = new List<AuditTaskSettings.SelectedUsersDetailsView>();
        List<AuditTaskSettings.ScheduleDetailsView> scheView = new List<AuditTaskSettings.ScheduleDetailsView>();

        /// <summary>
        /// Settings of the task most recently read; FillDetails replaces it with a fresh object on
        /// every call, so it always reflects the last task passed in, not necessarily the selected
        /// one.
        /// </summary>
        public XmlDetails taskDetails { get; set; }

        public AuditTaskManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the task list as soon as the control is loaded, so the buttons are enabled or
        /// disabled to match what is on disk before the user can click them.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadScheduledTasks();
        }

        #region EVent Handler

        /// <summary>
        /// Opens the copy dialog for the selected task, then reloads the list so a newly created
        /// copy shows up.
        /// </summary>
        private void btnCopyTask_Click(object sender, RoutedEventArgs e)
        {
            string StrEventName = "btnCopyTask_Click";
            try
            {
                // Selection is checked before credentials here, so with nothing selected the user
                // sees the selection warning, not the tenant settings message.
                if (lvConnections.SelectedValue != null)
                {
                    string taskName = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;


                    // Tenant settings count as present when a user name is stored and there is
                    // either a password or the MFA flag is set; the same test guards edit, delete
                    // and run.
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA))
                    {
                        try
                        {
                            // A selected tile whose taskName is null or empty gets the same
                            // warning as having no selection at all.
                            if (!string.IsNullOrEmpty(taskName))
                            {
                                MailExport.CopyTask copyTask = new MailExport.CopyTask(taskName, "mailexport", "audit");
                                copyTask.ShowDialog();

                                // Reloads after the modal dialog closes whether or not a copy was
                                // made, which keeps the list in step with the folders on disk.
                                LoadScheduledTasks();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, StrEventName, ex.Message);
                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnCopyTask_Click", ex.Message);
            }
        }



        /// <summary>
        /// Deletes the selected task: it removes its scheduler entry when a schedule file exists,
        /// then deletes the task's whole folder, then reloads the list.
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            string EventName = "btnDeleteTask_Click";
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA))
                {
                    // The wait cursor is reset after the inner try/catch, so it is cleared even
                    // when the deletion throws and the exception is logged.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    try
                    {
                        // With no selection the cast yields null and reading taskName throws; the
                        // inner catch logs it, so the warning in the else branch is reached only
                        // for a tile whose taskName is null.
                        string taskName = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;
                        if (taskName != null)
                        {
                            // Deletion goes ahead only after an explicit Yes in the confirmation
                            // box; on No nothing is touched and the list is not reloaded.
                            if (System.Windows.Forms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                            {
                                //DELETE THE REPORT DETAILS
                                string IndividualreportFOlder = string.Empty;

                                // GET EXPORT PATH FROM XML
                                string configEvalFOlder = string.Empty;

                                // Same settings.xml lookup as the other methods: the config folder
                                // is created if missing, then settings.xml decides where task
                                // folders live.
                                configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                                if (!Directory.Exists(configEvalFOlder))
                                {
                                    Directory.CreateDirectory(configEvalFOlder);
                                }

                                string configEvalFile = configEvalFOlder + "\\settings.xml";

                                // Without settings.xml the task folder sits in a fixed path under
                                // the common documents folder, named after the task.
                                if (!File.Exists(configEvalFile))
                                {
                                    IndividualreportFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", taskName);
                                }
                                else
                                {
                                    // Every AppdataFolder node rewrites the path, so the last node
                                    // with a Location child wins; a node without one throws, is
                                    // logged and is skipped. With no such node the path stays
                                    // empty.
                                    foreach (XElement node in XDocument.Load(configEvalFile).Descendants("AppdataFolder"))
                                    {
                                        try
                                        {
                                            IndividualreportFOlder = string.Format("{0}\\{1}\\{2}\\{3}", node.Element("Location").Value, "Task Settings", "AuditReports", taskName);
                                        }
                                        catch (Exception ex1)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex1.Message);
                                        }
                                    }
                                }


                                // The schedule file inside the task folder is what decides whether
                                // a scheduler entry is removed.
                                string configFile = string.Format("{0}\\{1}.xml", IndividualreportFOlder, "ScheduleDetails");

                                // This must run before the folder delete below: the check reads a
                                // file inside the folder that is about to be removed, so reversing
                                // the order would always skip DeleteTask. A failure in DeleteTask
                                // is logged and the folder is still deleted.
                                if (File.Exists(configFile))
                                {
                                    try
                                    {
                                        ScheduleTaskSettings settings = new ScheduleTaskSettings();
                                        settings.DeleteTask(taskName);
                                    }
                                    catch (Exception ex1)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex1.Message);
                                    }
                                }

                                // Recursive delete removes every file of the task. An empty path
                                // fails the Exists test, so nothing is deleted when no folder
                                // could be resolved.
                                if (System.IO.Directory.Exists(IndividualreportFOlder))
                                {
                                    System.IO.Directory.Delete(IndividualreportFOlder, true);
                                }

                                // Rebuilds the list so the deleted task disappears and the first
                                // remaining task is selected.
                                LoadScheduledTasks();
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Select a valid Task to delete", "Delete Task", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                    }
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
        }

        /// <summary>
        /// Shows a read-only summary of the selected task. It reloads the task's files, fills the
        /// five row lists and passes them to the AuditTaskSettings window.
        /// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            string EventName = "btnDetails_Click";
            try
            {
                {

                    try
                    {
                        // Nothing happens when there is no selection; no message is shown.
                        if (lvConnections.SelectedItems.Count > 0)
                        {
                            // The row lists are fields, so they are cleared first; otherwise rows
                            // from a previously viewed task would pile up in the window.
                            connView.Clear(); dateView.Clear(); eventView.Clear(); userView.Clear(); scheView.Clear();
                            var Listview = lvConnections.SelectedValue as LoadTileViewDetails;

                            // Fill Details First
                            taskDetails = FillDetails(Listview.taskName, Listview.scheduleType);

                            // These run after FillDetails on purpose, since each one reads
                            // taskDetails, fromDate, endDate, selectedEvents or recipientDetails
                            // as set for the selected task.
                            LoadReportDetails();
                            LoadDateRangeDetails();
                            LoadSelectedEventDetails();
                            LoadSelectedUsers();
                            LoadScheduleDetails();

                            // The window is modal, so the row lists are not changed by this
                            // control while it is open.
                            AuditTaskSettings window = new AuditTaskSettings(connView, dateView, eventView, userView, scheView);
                            window.ShowDialog();
                        }


                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
        }



        /// <summary>
        /// Adds the schedule rows (run type and start date of the first trigger) for the selected
        /// task, read via ScheduleTaskSettings.LoadScheduleSettings by task name.
        /// </summary>
        private void LoadScheduleDetails()
        {
            try
            {
               
                ScheduleTaskSettings taskSettings = new ScheduleTaskSettings();

                // Reads the selection directly, so with nothing selected this throws, is logged,
                // and the schedule section stays empty.
                string selecteditem = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;                

                string IndividualreportFOlder = string.Empty;


                // GET XML FILE LOCATION


                string configEvalFOlder = string.Empty;

                // Resolves the task's ScheduleDetails.xml path by the same settings.xml rules as
                // the other methods; the loaded schedule below is looked up by task name alone.
                configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configEvalFOlder))
                {
                    Directory.CreateDirectory(configEvalFOlder);
                }

                string configEvalFile = configEvalFOlder + "\\settings.xml";

                // Without settings.xml the schedule file path is built under the common documents
                // folder.
                if (!File.Exists(configEvalFile))
                {

                    configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),
                    "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", selecteditem, "ScheduleDetails");
                    IndividualreportFOlder = configEvalFOlder;
                }
                else
                {
                    // As elsewhere, the last AppdataFolder node with a Location child decides the
                    // path.
                    foreach (XElement node in XDocument.Load(configEvalFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", node.Element("Location").Value, "Task Settings", "AuditReports", selecteditem, "ScheduleDetails");
                            IndividualreportFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", node.Element("Location").Value, "Task Settings", "AuditReports", selecteditem, "ScheduleDetails");
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadScheduleDetails", ex1.Message);
                        }
                    }
                }
                


                // The schedule settings come from ScheduleTaskSettings by task name.
                var scheduleDetails = new ScheduleTaskSettings().LoadScheduleSettings(selecteditem);
                // Only the first trigger is shown, as two rows: its run type and its start date
                // and time.
                var triggerDetails = scheduleDetails.Triggers[0];
               


                scheView.Add(new AuditTaskSettings.ScheduleDetailsView()
                {
                    Property = "Schedule Type",
                    Value = triggerDetails.ScheduleRunType.ToString()
                });

                scheView.Add(new AuditTaskSettings.ScheduleDetailsView()
                {
                    Property = "Start Date",
                    Value = triggerDetails.StartDateTime.ToString()
                }
                    );
                

              


            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadscheduledetails", ex.Message);
            }
        }

        /// <summary>
        /// Adds one row per recipient of the current task, with the display name as the label and
        /// the SMTP address as the value; with no recipients the section is left empty.
        /// </summary>
        private void LoadSelectedUsers()
        {
            string StrEvntNm = "LoadSelectedUsers";
            try
            {
                if (this.recipientDetails.Count > 0)
                {
                    foreach (MailExport.RecipientDetails selectlists in this.recipientDetails)
                    {
                        userView.Add(new AuditTaskSettings.SelectedUsersDetailsView()
                        {
                            Property = selectlists.displayName,
                            Value = selectlists.smtpAddress
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, StrEvntNm, ex.Message);
            }
        }

        /// <summary>
        /// Adds one row per selected event, labelled by its display name, with the value being the
        /// category label that GetCategoryName derives from the lowercased Event field.
        /// </summary>
        private void LoadSelectedEventDetails()
        {
            string StrEvntNm = "LoadSelectedEventDetails";
            try
            {
                if (this.selectedEvents.Count > 0)
                {
                    foreach (SelectedCategories selectlists in this.selectedEvents)
                    {
                        // Event is lowercased before the lookup because GetCategoryName matches
                        // only lowercase keys; an unknown key falls into its default label.
                        eventView.Add(new AuditTaskSettings.SelectedEventsDetailsView()
                        {
                            Property = selectlists.EventDisplayName,
                            Value = GetCategoryName(selectlists.Event.ToLower())
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, StrEvntNm, ex.Message);
            }
        }



        /// <summary>
        /// Builds the date range rows from the report type and its matching option. Start and end
        /// come from fromDate/endDate, which GetXmlDetails already turned into concrete dates.
        /// </summary>
        private void LoadDateRangeDetails()
        {
            string StrEvntNm = "LoadDateRangeDetails";
            try
            {
                // Only the date part is shown. With option "between" there are three rows (Date
                // Range, Start Date, End Date), with "on" two, and with any other option only the
                // Date Range row.
                if (taskDetails.ScheduleReportType == "specific")
                {
                    dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                    {
                        Property = "Date Range",
                        Value = taskDetails.SpecificReportsDateRangeOption
                    });

                    // A named range such as "last month" shows no explicit dates; only "on" and
                    // "between" add a Start Date row.
                    if (taskDetails.SpecificReportsDateRangeOption == "on" || taskDetails.SpecificReportsDateRangeOption == "between")
                    {
                        dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                        {
                            Property = "Start Date",
                            Value = fromDate.Value.Date.ToShortDateString()
                        });

                        if (taskDetails.SpecificReportsDateRangeOption == "between")
                        {
                            dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                            {
                                Property = "End Date",
                                Value = endDate.Value.Date.ToShortDateString()
                            });
                        }
                    }
                }
                else if (taskDetails.ScheduleReportType == "others")
                {
                    // For "others" the rows describe the range option and then the look-back
                    // window. For example, OtherReportsRecentDays = 30 yields "30 days", with
                    // fromDate 30 days before today at midnight.
                    dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                    {
                        Property = "Date Range",
                        Value = taskDetails.OtherReportsDateRangeOption
                    });

                    if (taskDetails.OtherReportsDateRangeOption == "on" || taskDetails.OtherReportsDateRangeOption == "between")
                    {
                        dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                        {
                            Property = "Start Date",
                            Value = fromDate.Value.Date.ToShortDateString()
                        });

                        if (taskDetails.OtherReportsDateRangeOption == "between")
                        {
                            dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                            {
                                Property = "End Date",
                                Value = endDate.Value.Date.ToShortDateString()
                            });
                        }
                    }

                    // This row is always added for the others type, whatever the range option is.
                    dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                    {
                        Property = "Show events occurred in the last",
                        Value = string.Format("{0} days",taskDetails.OtherReportsRecentDays)
                    });
                }
                else
                {
                    // Every report type other than specific and others lands here, newuser
                    // included, so the rows are built from the Top* fields.
                    dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                    {
                        Property = "Date Range",
                        Value = taskDetails.TopReportsDateRangeOption
                    });

                    if (taskDetails.TopReportsDateRangeOption == "on" || taskDetails.TopReportsDateRangeOption == "between")
                    {
                        dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                        {
                            Property = "Start Date",
                            Value = fromDate.Value.Date.ToShortDateString()
                        });

                        if (taskDetails.TopReportsDateRangeOption == "between")
                        {
                            dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                            {
                                Property = "End Date",
                                Value = endDate.Value.Date.ToShortDateString()
                            });
                        }
                    }

                    // The final row shows the configured user count, for example
                    // TopReportsTopUsers = 10 gives "10 users".
                    dateView.Add(new AuditTaskSettings.DateRangeDetailsView()
                    {
                        Property = "Show events for the top",
                        Value = string.Format("{0} users", taskDetails.TopReportsTopUsers)
                    });
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, StrEvntNm, ex.Message);
            }
        }

        /// <summary>
        /// Adds the report name and report category rows taken from taskDetails; both are null when
        /// the task file could not be read.
        /// </summary>
        private void LoadReportDetails()
        {
            string StrEvntNm = "LoadReportDetails";
            try
            {
                connView.Add(new AuditTaskSettings.ReportDetailsView()
                {
                    Property = "Report Name",
                    Value = taskDetails.ReportHeader
                });

                connView.Add(new AuditTaskSettings.ReportDetailsView()
                {
                    Property = "Report Category",
                    Value = taskDetails.ReportCategoryHeader
                });

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, StrEvntNm, ex.Message);
            }
        }

        /// <summary>
        /// Maps a lowercased event key to the category label shown in the details window; the keys
        /// must stay lowercase because the caller lowercases its input.
        /// </summary>
        string GetCategoryName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstauditfile":
                    return ("File and Page activities");

                case "lstauditsharing":
                    return ("Sharing and access request activities");

                case "lstauditsync":
                    return ("Synchronization activities");

                case "lstauditspadmin":
                    return ("Site Administration activities");

                case "lstauditmailbox":
                    return ("Exchange mailbox activities");

                case "lstaudituser":
                    return ("User administration activities");

                case "lstauditgroup":
                    return ("Group administration activities");

                case "lstauditapplication":
                    return ("Application administration activities");

                case "lstauditrole":
                    return ("Role administration activities");

                case "lstauditmicrosoftteam":
                    return ("Microsoft Teams activities");

                case "lstauditediscovery":
                    return ("eDiscovery activity");

                case "lstauditfolder":
                    return ("Folder activities");

                case "lstauditsitepermission":
                    return ("Site Permission activities");

                // Any key not listed, including an empty one, is shown as directory administration
                // activities.
                default:
                    return ("Directory administration activities");
            }
        }

        /// <summary>
        /// Opens the task in an edit dialog after reloading its files, then refreshes the list. The
        /// dialog used depends on the report header.
        /// </summary>
        private void btnEditTask_Click(object sender, RoutedEventArgs e)
        {
            string EventName = "btnEditTask_Click";
            try
            {
                // Same tenant-settings test as copy, delete and run; without it no dialog opens.
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password)|| MailSuite.Support.Valuestore.UseMFA))
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    try
                    {
                        if (lvConnections.SelectedValue != null)
                        {
                            var Listview = lvConnections.SelectedValue as LoadTileViewDetails;

                            string selecteditem = Listview.taskName;
                            // Reloading here ensures selectedEvents and recipientDetails belong to
                            // the selected task before they are handed to the dialog; after
                            // LoadScheduledTasks they hold the last task in the folder listing.
                            XmlDetails xmlDetail = FillDetails(Listview.taskName, Listview.scheduleType);

                            // This exact header string picks the custom-report dialog; every other
                            // header, including an empty one, opens AuditScheduler.
                            if (xmlDetail.ReportHeader == "Custom Report (using Event Name)")
                            {
                                // This dialog gets the control's window as Owner so it stays in
                                // front of it while modal.
                                AuditDataColletor collector = new AuditDataColletor
                                {
                                    isEditMode = true,
                                    xmlDetails = xmlDetail,
                                    editSelectedEvents = this.selectedEvents,
                                    EditTaskName = selecteditem,
                                    editReceientDetails = this.recipientDetails,
                                    Owner = Window.GetWindow(this)
                                    
                                };
                                collector.ShowDialog();
                            }
                            else
                            {
                                // AuditScheduler is a Windows Forms dialog, so it is centred with
                                // StartPosition rather than given a WPF owner.
                                AuditScheduler scheduler = new AuditScheduler
                                {
                                    isEditMode = true,
                                    xmlDetails = xmlDetail,
                                    editSelectedEvents = this.selectedEvents,
                                    EditTaskName = selecteditem,
                                    editReceientDetails = this.recipientDetails,
                                    StartPosition = FormStartPosition.CenterScreen
                                };
                                scheduler.ShowDialog();
                            }
                            // Reloads after either dialog closes so renamed or changed tasks show
                            // up.
                            LoadScheduledTasks();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(ModuleName, EventName, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                    }
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                else
                {
                    System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
            
        }

        /// <summary>
        /// Opens the run history form for the selected task, passing the task name and "audit" to
        /// TaskHistory; with no selection nothing happens.
        /// </summary>
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            {

                try
                {
                    if (lvConnections.SelectedItems.Count > 0)
                    {
                        var Listview = lvConnections.SelectedValue as LoadTileViewDetails;

                        // Fill Details First
                        taskDetails = FillDetails(Listview.taskName, Listview.scheduleType);

                        // The form is created by type through a Windows Forms Form reference and
                        // shown modally, centred on its parent.
                        System.Windows.Forms.Form mform = new SPOnlineReporter.TaskHistory(Listview.taskName,"audit");


                        mform.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                        mform.ShowDialog();

                        
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
                }

            }
        }

        #endregion EVent Handler

        /// <summary>
        /// Opens an empty AuditScheduler to create a task, then reloads the list. No tenant check
        /// is done here, unlike edit, copy, delete and run.
        /// </summary>
        private void btnNewTask_Click(object sender, RoutedEventArgs e)
        {
            string EventName = "btnNewTask_Click";
            try
            {
                AuditScheduler scheduler = new AuditScheduler();
                scheduler.ShowDialog();
                LoadScheduledTasks();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Starts AuditTaskRunner.exe from the application's startup folder for the selected task,
        /// after a Yes/No confirmation and the tenant-settings test.
        /// </summary>
        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            string EventName = "btnRunNow_Click";
            try
            {
                
                // Confirmation comes before the credential test, so a user without tenant settings
                // is asked first and told afterwards.
                if (System.Windows.MessageBox.Show("Are you sure you want to run the selected task?", "Task Runner", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA))
                    {
                        try
                        {
                            string taskName = (lvConnections.SelectedValue as LoadTileViewDetails).taskName;

                            if (taskName != null)
                            {
                                // The task name is wrapped in double quotes so a name with spaces
                                // reaches the runner as one argument. The process is started and
                                // not waited on.
                                System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath + "\\AuditTaskRunner.exe", "\"" + taskName + "\"");
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
        }

        #region Methos

        // Load List of Scheduled Tasks
        public void LoadScheduledTasks()
        {
            // Rebuilds the list from the task folders on disk. Every button is enabled up front
            // and disabled again only when there are no task folders.
            string EventName = "LoadScheduledTasks";
            try
            {
                lvConnections.Visibility = Visibility.Visible;
                btnEditTask.IsEnabled = true; btnCopyTask.IsEnabled = true; btnDeleteTask.IsEnabled = true;
                btnRunNow.IsEnabled = true; btnOpen.IsEnabled = true; btnDetails.IsEnabled = true; btnHistory.IsEnabled = true;

                string reportLocationFolder = string.Empty;
                string configEvalFOlder = string.Empty;
                configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configEvalFOlder))
                {
                    Directory.CreateDirectory(configEvalFOlder);
                }

                string configEvalFile = configEvalFOlder + "\\settings.xml";

                // Without settings.xml the root is a fixed folder under the common documents
                // folder; otherwise the last AppdataFolder node with a Location child wins.
                if (!File.Exists(configEvalFile))
                {
                    reportLocationFolder = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),"Pelvera Office 365 Management Suite");
                }
                else
                {
                    foreach (XElement node in XDocument.Load(configEvalFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            reportLocationFolder = string.Format("{0}", node.Element("Location").Value);
                            
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex1.Message);
                        }
                    }
                }

                // The root folder is created when missing, but the AuditReports subfolder is not,
                // so a fresh install takes the else branch below and shows an empty, disabled
                // view.
                if (!Directory.Exists(reportLocationFolder))
                {
                    Directory.CreateDirectory(reportLocationFolder);
                }

                // Get task list
                if (Directory.Exists(reportLocationFolder + "\\Task Settings\\AuditReports"))
                {
                    // Each subfolder of AuditReports is one task, and the folder name is the task
                    // name.
                    string[] taskDir = Directory.GetDirectories(string.Format("{0}\\Task Settings\\AuditReports", reportLocationFolder));


                    List<LoadTileViewDetails> fileDetails = new List<LoadTileViewDetails>();
                    // Each folder is read in its own try, so one broken task is logged and left
                    // out of the list without stopping the others.
                    foreach (string directory in taskDir)
                    {
                        try
                        {
                            var dirInfo = new DirectoryInfo(directory);

                            string selecteditem = dirInfo.Name;
                            // This overwrites the shared taskDetails, selectedEvents,
                            // recipientDetails, fromDate and endDate for every folder, so
                            // afterwards they describe the last folder read, not the selected
                            // tile.
                            taskDetails = FillDetails(selecteditem,"schedule");

                            // GET CATEGORY NAME
                            string category = string.Empty;

                            // Trim throws when ReportCategoryHeader was never read (for example
                            // the task file is missing or an earlier element in it is absent),
                            // which drops that task from the list through the catch.
                            category = string.Format("{0}", taskDetails.ReportCategoryHeader.Trim());
                            

                            // Export Path
                            string exportPath = string.Empty;
                            exportPath = string.Format("{0}", taskDetails.ExportPath);
                            // Description
                            string descriptData = string.Empty;
                            descriptData = string.Format("{0}", taskDetails.Description);


                            // The tile's dateRange is formatted from fromDate/endDate as left by
                            // FillDetails for this folder; for report types that set no range,
                            // those are the values from the previous folder read.
                            fileDetails.Add(new LoadTileViewDetails()
                            {
                                taskDescription = descriptData,
                                taskName = selecteditem,
                                taskDestination = exportPath,
                                taskType = category,
                                dateRange = string.Format("{0} to {1}", fromDate.Value.ToShortDateString(), endDate.Value.ToShortDateString()),
                                reportCategory = category,
                                userName = taskDetails.UserName,
                                reportName = taskDetails.ReportHeader, 
                                scheduleType = "schedule",
                                
                            }
                            );
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                        }
                    }


                  
                    // Folders exist but none remain: hide the list and disable every button. If
                    // folders exist but all fail to load, the list stays visible and empty with
                    // the buttons still enabled.
                    if (taskDir.Length == 0)
                    {
                        lvConnections.Visibility = Visibility.Hidden;
                        btnEditTask.IsEnabled = false; btnCopyTask.IsEnabled = false; btnDeleteTask.IsEnabled = false;
                        btnRunNow.IsEnabled = false; btnOpen.IsEnabled = false; btnDetails.IsEnabled =false; btnHistory.IsEnabled = false;
                    }
                    // The ItemsSource is replaced on every reload, even when it is empty, which
                    // clears the tiles of the previous load.
                    lvConnections.ItemsSource = fileDetails;
                    // Selecting the first tile gives the task buttons a target right after each
                    // reload.
                    if (fileDetails.Count > 0)
                    {
                        lvConnections.SelectedIndex = 0;
                        lvConnections.Focus();
                    }
                }
                else
                {
                    // No AuditReports folder at all: same hidden, disabled state as when there are
                    // no tasks.
                    lvConnections.Visibility = Visibility.Hidden;
                    btnEditTask.IsEnabled = false; btnCopyTask.IsEnabled = false; btnDeleteTask.IsEnabled = false;
                    btnRunNow.IsEnabled = false; btnOpen.IsEnabled = false; btnDetails.IsEnabled = false; btnHistory.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
        }


        /// <summary>
        /// Reads one task by name and returns the shared taskDetails object. A fresh XmlDetails is
        /// created first, so values from a previously read task never carry over into it. Failures
        /// are logged and the fresh, partly filled object is still returned.
        /// </summary>
        public XmlDetails FillDetails(string selectedNodeText, string scheduleType)
        {
            taskDetails = new XmlDetails();
            string EventName = "FillDetails";
            try
            {
                string reportLocationFolder = string.Empty;
                string configEvalFOlder = string.Empty;
                configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configEvalFOlder))
                {
                    Directory.CreateDirectory(configEvalFOlder);
                }

                string configEvalFile = configEvalFOlder + "\\settings.xml";

                // The path to the task's own XML file is built from the folder named after the
                // task plus a file of the same name; for task "Weekly" that is Weekly\Weekly.xml.
                if (!File.Exists(configEvalFile))
                {
                    reportLocationFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),
                    "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {
                    foreach (XElement node in XDocument.Load(configEvalFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            reportLocationFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", "AuditReports", selectedNodeText, selectedNodeText, ".xml");
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex1.Message);
                        }
                    }
                }

                

                // GetXmlDetails fills taskDetails in place and sets the shared lists and dates as
                // a side effect.
                GetXmlDetails(configEvalFOlder, configEvalFile, selectedNodeText);
                
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails()", ex.Message);
            }

            // Returns the field, so the caller and the control share the same object.
            return taskDetails;
        }

        // Get the definition File
        private XmlDetails GetXmlDetails(string configEvalFOlder, string configEvalFile, string _TaskName)
        {
            // Loads the task file, Recipients.xml and Events.xml for one task into taskDetails,
            // recipientDetails, selectedEvents and the fromDate/endDate fields.
            string EventName = "GetXmlDetails";
            try
            {
                // The lists are cleared first so a task with no Events or Recipients file ends up
                // with empty lists rather than those of the previous task.
                selectedEvents.Clear(); recipientDetails.Clear();
                string taskFile = string.Empty; string usersFile = string.Empty; string eventsFile = string.Empty;
                // Recomputes the config folder and settings file itself from the common
                // application data folder, then derives all three task file paths from it.
                configEvalFOlder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(configEvalFOlder))
                {
                    Directory.CreateDirectory(configEvalFOlder);
                }

                configEvalFile = configEvalFOlder + "\\settings.xml";

                // Without settings.xml all three files are looked for under the common documents
                // folder; the users and events files are Recipients.xml and Events.xml in the task
                // folder.
                if (!File.Exists(configEvalFile))
                {
                    taskFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),
                    "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", _TaskName, _TaskName, ".xml");

                    usersFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", _TaskName, "Recipients", ".xml");

                    eventsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments),
                        "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", _TaskName, "Events", ".xml");
                }
                else
                {
                    // The last AppdataFolder node with a Location child decides the three paths,
                    // as in the other lookups.
                    foreach (XElement node in XDocument.Load(configEvalFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            taskFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", "AuditReports", _TaskName, _TaskName, ".xml");
                            usersFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", "AuditReports", _TaskName, "Recipients", ".xml");
                            eventsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", node.Element("Location").Value, "Task Settings", "AuditReports", _TaskName, "Events", ".xml");
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex1.Message);
                        }
                    }
                }
                
                // Details
                foreach (XElement element in XDocument.Load(taskFile).Descendants("TaskProperties"))
                {
                    // The fields are read in document order inside one try, so a missing element
                    // throws and leaves every later field unset; for example, with no
                    // OverwriteConditions element, ReportHeader and UserName stay null.
                    try
                    {
                        // Element(...).Value throws when the element is missing; the bool and int
                        // fields use Parse, which throws on text such as "yes" instead of "true".
                        taskDetails.Description = element.Element("Description").Value;
                        taskDetails.EmailAttachmentFormat = element.Element("EmailAttachmentFormat").Value;
                        taskDetails.EmailBodyText = element.Element("EmailBodyText").Value;
                        taskDetails.EmailChecked = bool.Parse(element.Element("EmailChecked").Value);
                        taskDetails.EmailCompressChecked = bool.Parse(element.Element("EmailCompressChecked").Value);
                        taskDetails.EmailFrom = element.Element("EmailFrom").Value;
                        taskDetails.EmailSubject = element.Element("EmailSubject").Value;
                        taskDetails.EmailTo = element.Element("EmailTo").Value;
                        taskDetails.ExportChecked = bool.Parse(element.Element("ExportChecked").Value);
                        taskDetails.ExportPath = element.Element("ExportPath").Value;

                        // ScheduleReportType selects which of the four report-type blocks below
                        // reads its options; each block has its own try so a bad date in one does
                        // not stop the common fields after it.
                        taskDetails.ScheduleReportType = element.Element("ScheduleReportType").Value;

                        try
                        {
                            if (taskDetails.ScheduleReportType == "others")
                            {
                                

                                taskDetails.OtherReportsDateRangeOption = element.Element("OtherReportsDateRangeOption").Value;


                                // The look-back window is counted in whole days from today's
                                // midnight: 30 gives a start 30 days before today and an end of
                                // today at 00:00.
                                taskDetails.OtherReportsRecentDays = int.Parse(element.Element("OtherReportsRecentDays").Value);
                                taskDetails.OtherReportsUserType = element.Element("OtherReportsUserType").Value;
                                taskDetails.OtherReportsStartDate = DateTime.Now.Date.AddDays(-taskDetails.OtherReportsRecentDays);
                                taskDetails.OtherReportsEndDate = DateTime.Now.Date;

                                // These shared fields are what LoadDateRangeDetails and the list
                                // tiles show for this task.
                                fromDate = taskDetails.OtherReportsStartDate;
                                endDate = taskDetails.OtherReportsEndDate;
                            }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getxmldetails_otherreports", ex1.Message);
                        }

                        // Fields common to every report type, read between the type blocks.
                        taskDetails.OverwriteConditions = element.Element("OverwriteConditions").Value;
                        taskDetails.ReportCategory = element.Element("ReportCategory").Value;
                        taskDetails.ReportCategoryHeader = element.Element("ReportCategoryHeader").Value;
                        taskDetails.ReportHeader = element.Element("ReportHeader").Value;
                        taskDetails.ReportName = element.Element("ReportName").Value;
                        taskDetails.SmtpServer = element.Element("SmtpServer").Value;


                        try
                        {
                            if (taskDetails.ScheduleReportType == "specific")
                            {
                                taskDetails.SpecificReportsDateRangeOption = element.Element("SpecificReportsDateRangeOption").Value;
                                taskDetails.SpecificReportsUserType = element.Element("SpecificReportsUserType").Value;
                                // The stored dates are parsed with the invariant culture, so they
                                // read the same whatever the user's regional settings are.
                                DateTime specificReportsStartDate = DateTime.Parse(element.Element("SpecificReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime specificReportsEndDate = DateTime.Parse(element.Element("SpecificReportsEndDate").Value, CultureInfo.InvariantCulture);

                                DateTime specificReportsSDate = DateTime.Now; 
                                DateTime specificReportsEDate = DateTime.Now; 

                                // A named option such as "last month" replaces the stored dates;
                                // for "on", "between" or any unrecognised option the stored dates
                                // pass through unchanged.
                                GetDateRange(taskDetails.SpecificReportsDateRangeOption, specificReportsStartDate, specificReportsEndDate, out specificReportsSDate, out specificReportsEDate);

                            taskDetails.SpecificReportsStartDate = specificReportsSDate; 
                            taskDetails.SpecificReportsEndDate = specificReportsEDate;

                                fromDate = specificReportsSDate;
                                endDate = specificReportsEDate;
                            }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getxmldetails_specificreports", ex1.Message);
                        }

                        try
                        {
                            // The newuser type reads its own option and dates; an empty option
                            // means a default range rather than stored dates.
                            if (taskDetails.ScheduleReportType == "newuser")
                            {
                                taskDetails.NewUserReportsDateRangeOption = element.Element("NewUserReportsDateRangeOption").Value;
                                if (taskDetails.NewUserReportsDateRangeOption != "")
                                {
                                    // These two elements are only parsed when an option is set.
                                    DateTime NewUserReportsStartDate = DateTime.Parse(element.Element("NewUserReportsStartDate").Value, CultureInfo.InvariantCulture);
                                    DateTime NewUserReportsEndDate = DateTime.Parse(element.Element("NewUserReportsEndDate").Value, CultureInfo.InvariantCulture);

                                    DateTime NewUserReportsSDate = DateTime.Now;
                                    DateTime NewUserReportsEDate = DateTime.Now;

                                    GetDateRange(taskDetails.NewUserReportsDateRangeOption, NewUserReportsStartDate, NewUserReportsEndDate, out NewUserReportsSDate, out NewUserReportsEDate);

                                    taskDetails.NewUserReportsStartDate = NewUserReportsSDate;
                                    taskDetails.NewUserReportsEndDate = NewUserReportsEDate;

                                    fromDate = NewUserReportsSDate;
                                    endDate = NewUserReportsEDate;
                                }
                                else
                                {
                                    // With no option, the range is the 90 days before today at
                                    // midnight up to today at midnight.
                                    taskDetails.NewUserReportsStartDate = DateTime.Now.Date.AddDays(-90);
                                    taskDetails.NewUserReportsEndDate = DateTime.Now.Date;
                                    fromDate = taskDetails.NewUserReportsStartDate;
                                    endDate = taskDetails.NewUserReportsEndDate;
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getxmldetails_newuserreports", ex1.Message);
                        }

                        // TenantName is read for every type, between the newuser and top blocks.
                        taskDetails.TenantName = element.Element("TenantName").Value;
                        try
                        {
                            if (taskDetails.ScheduleReportType == "top")
                            {
                                taskDetails.TopReportsDateRangeOption = element.Element("TopReportsDateRangeOption").Value;
                                // int.Parse throws on an empty or non-numeric count, which skips
                                // the rest of the top block but not UserName below.
                                taskDetails.TopReportsTopUsers = int.Parse(element.Element("TopReportsTopUsers").Value);

                                DateTime TopReportsStartDate = DateTime.Parse(element.Element("TopReportsStartDate").Value, CultureInfo.InvariantCulture);
                                DateTime TopReportsEndDate = DateTime.Parse(element.Element("TopReportsEndDate").Value, CultureInfo.InvariantCulture);

                                DateTime ToplReportsSDate = DateTime.Now;
                                DateTime TopReportsEDate = DateTime.Now;

                                GetDateRange(taskDetails.TopReportsDateRangeOption, TopReportsStartDate, TopReportsEndDate, out ToplReportsSDate, out TopReportsEDate);

                                taskDetails.TopReportsStartDate = ToplReportsSDate;
                                taskDetails.TopReportsEndDate = TopReportsEDate;

                                // As in the other blocks, the computed range becomes the shared
                                // fromDate/endDate.
                                fromDate = ToplReportsSDate;
                                endDate = TopReportsEDate;
                            }
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getxmldetails_topreports", ex1.Message);
                        }

                        // UserName is read last, so any earlier failure in the outer try leaves it
                        // null.
                        taskDetails.UserName = element.Element("UserName").Value;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getxmldetails", ex.Message);
                    }
                }

                // Without a Recipients file both recipient collections keep whatever an earlier
                // call left in them.
                if (File.Exists(usersFile))
                {
                    foreach (XElement element in XDocument.Load(usersFile).Descendants("User"))
                    {
                        try
                        {
                            // Each User element becomes one recipient; a User missing any of the
                            // five child elements is logged and skipped.
                            MailExport.RecipientDetails detail = new MailExport.RecipientDetails();
                            detail.displayName = element.Element("displayName").Value;
                            detail.smtpAddress = element.Element("smtpAddress").Value;
                            detail.distinguishedname = element.Element("distinguishedname").Value;
                            detail.alias = element.Element("alias").Value;
                            detail.identity = element.Element("identity").Value;

                            recipientDetails.Add(detail);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                        }
                    }
                    if (recipientDetails.Count > 0)
                    {
                        // The shared Valuestore map is rebuilt from scratch and keyed by SMTP
                        // address. A duplicate address makes Add throw, which jumps to the outer
                        // catch and leaves the events file unread, so selectedEvents stays empty.
                        Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                        foreach (MailExport.RecipientDetails selectlists in recipientDetails)
                        {
                            // The array holds display name, SMTP address, distinguished name,
                            // alias and identity, in that order.
                            Valuestore.RecipientCollection.Add(selectlists.smtpAddress, new string[] {
                                                    selectlists.displayName,
                                                    selectlists.smtpAddress,
                                                    selectlists.distinguishedname,
                                                    selectlists.alias,
                                                    selectlists.identity
                                                });
                        }
                    }
                    else
                    {
                        // A file with no usable User elements clears both the static map on this
                        // control and the shared Valuestore map.
                        AuditTaskManager.RecipientCollection = null;
                        Valuestore.RecipientCollection = null;
                    }
                }

                List<string> categories = new List<string>();

                // Events are optional; without an Events file selectedEvents stays empty after the
                // clear above.
                if (File.Exists(eventsFile))
                {
                    foreach (XElement element in XDocument.Load(eventsFile).Descendants("Event"))
                    {
                        try
                        {
                            // Each Event element becomes one entry; one missing any of Category,
                            // Event or EventDisplayName is logged and skipped.
                            SelectedCategories detail = new SelectedCategories();
                            detail.Category = element.Element("Category").Value;
                            detail.Event = element.Element("Event").Value;
                            detail.EventDisplayName = element.Element("EventDisplayName").Value;

                            selectedEvents.Add(detail);
                            categories.Add(element.Element("EventDisplayName").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, EventName, ex.Message);
            }
            // Returns the shared field filled above; the caller, FillDetails, returns the same
            // object.
            return taskDetails;
        }

        /// <summary>
        /// Turns a named range option into concrete start and end dates, case-insensitively.
        /// Options it does not name (such as "on" or "between") return the stored startValue and
        /// endValue unchanged.
        /// </summary>
        public void GetDateRange(string condition, DateTime startValue, DateTime endValue, out DateTime startDate, out DateTime endDate)
        {
            try
            {
                // A null condition makes ToLower throw, and the catch then returns the stored
                // values.
                switch (condition.ToLower())
                {
                    // Yesterday keeps the current time of day: both ends are exactly 24 hours
                    // before now.
                    case "yesterday":
                        DateTime yesterday = DateTime.Now.AddDays(-1);
                        startDate = yesterday;
                        endDate = yesterday;
                        break;

                    // Both ends are the current moment, read twice, so they can differ by a few
                    // ticks.
                    case "today":
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;
                        break;

                    // The start is seven days before now, with the time of day kept, while the end
                    // is today's midnight, so the end can be earlier in the day than the start
                    // time.
                    case "in the last 7 days":
                        DateTime lastweek = DateTime.Now.AddDays(-7);
                        startDate = lastweek;
                        endDate = DateTime.Now.Date;
                        break;

                    // Works from the most recent Sunday. For example, on a Wednesday the loop
                    // steps back three days to Sunday; the start is the Sunday seven days before
                    // it, and the end is the Saturday just before it.
                    case "last week":
                        DateTime previousMonday; DateTime previousSunday;
                        DayOfWeek sDay = DayOfWeek.Sunday; DateTime presentDay = DateTime.Today;
                        // Steps back one day at a time until a Sunday, at most six steps; on a
                        // Sunday it does not move, so "last week" then ends yesterday.
                        for (; presentDay.DayOfWeek != sDay; presentDay = presentDay.AddDays(-1)) { }
                        // The variable names are kept as they stand: the start is the earlier
                        // Sunday and the end is the Saturday, both at midnight.
                        previousMonday = presentDay.AddDays(-7); previousSunday = (presentDay.AddDays(-1));
                        startDate = previousMonday;
                        endDate = previousSunday;
                        break;

                    // Runs from the most recent Sunday (today when today is Sunday) to the
                    // Saturday six days later, both at midnight, so the end can lie in the future.
                    case "this week":
                        DateTime firstday; DateTime lastday;
                        DayOfWeek sday = DayOfWeek.Sunday; DateTime presentDays = DateTime.Today;
                        for (; presentDays.DayOfWeek != sday; presentDays = presentDays.AddDays(-1)) { }
                        // For example, on a Thursday the start is four days back and the end two
                        // days ahead.
                        firstday = presentDays; lastday = (presentDays.AddDays(6));
                        startDate = firstday;
                        endDate = lastday;
                        break;

                    // AddMonths clamps the day and crosses year boundaries, so a January run gives
                    // 1 December to 31 December of the previous year.
                    case "last month":
                        // Only the year and month of the shifted date are used, so the clamped day
                        // does not matter.
                        DateTime previousMonth = DateTime.Now.AddMonths(-1);
                        var firstDayOfMonth2 = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                        var lastDayOfMonth2 = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));

                        startDate = firstDayOfMonth2;
                        endDate = lastDayOfMonth2;
                        break;

                    // From the first to the last calendar day of the current month at midnight;
                    // the end is later than today except on the month's last day.
                    case "this month":
                        var firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        var lastDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));

                        startDate = firstDayOfMonth;
                        endDate = lastDayOfMonth;
                        break;

                    // Stored dates are used as they are, which is how "on" and "between" keep
                    // their user-chosen values.
                    default:
                        startDate = startValue;
                        endDate = endValue;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Both out parameters must be assigned on every path, so the failure path returns
                // the stored values and logs the error.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }

        #endregion Methos
    }
}
