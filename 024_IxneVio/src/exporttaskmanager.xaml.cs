/*
 * Lists the saved mail-export tasks in a WPF grid and runs the actions on the selected task.
 * LoadScheduledTasks finds the task-settings root in one of two ways: from the Location child of
 * an AppdataFolder element in settings.xml under CommonApplicationData, or from a default folder
 * under CommonDocuments. It treats each subfolder of Task Settings\Mail Export as one task, and
 * for each one calls FillDetails to read that task's XML into the shared taskDetails field before
 * building a LoadDataGridDetails row. The button handlers read the selected row and open WinForms
 * dialogs to create, edit, copy, inspect or show the history of tasks; they can also start a
 * runner process or delete the task folder. The handlers that can change tasks reload the grid
 * afterwards, and Details refills four list fields before passing them to a settings dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using System.IO;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using MailArchiver;
using MailExport;
using System.Diagnostics;

using WinForms = System.Windows.Forms;
using TextBlock = System.Windows.Controls.TextBlock;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ExportTaskManager.xaml
    /// </summary>
    public partial class ExportTaskManager : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the last task read by FillDetails, which replaces it with a new XmlDetails on
        /// every call. After LoadScheduledTasks it holds the task from the final folder visited.
        /// btnDetails_Click and btnHistory_Click overwrite it with the selected task.
        /// </summary>
        public XmlDetails taskDetails { get; set; }
        /// <summary>
        /// Rows for the connection section of the Details dialog. btnDetails_Click clears the list
        /// before LoadConnectionDetails appends its three rows, because the method itself only
        /// appends.
        /// </summary>
        List<ExportTaskSettings.ConnectionDetailsView> connView = new List<ExportTaskSettings.ConnectionDetailsView>();
        /// <summary>
        /// Rows for the folder section of the Details dialog. LoadFolderDetails fills it after
        /// btnDetails_Click clears it.
        /// </summary>
        List<ExportTaskSettings.ExportFolderDetailsView> folderView = new List<ExportTaskSettings.ExportFolderDetailsView>();
        /// <summary>
        /// Rows for the file-name section of the Details dialog. LoadFileDetails fills it after
        /// btnDetails_Click clears it.
        /// </summary>
        List<ExportTaskSettings.ExportFileDetailsView> fileView = new List<ExportTaskSettings.ExportFileDetailsView>();
        /// <summary>
        /// Rows for the schedule section of the Details dialog. LoadScheduleDetails fills it after
        /// btnDetails_Click clears it.
        /// </summary>
        List<ExportTaskSettings.ScheduleDetailsView> scheView = new List<ExportTaskSettings.ScheduleDetailsView>();

        /// <summary>
        /// Module label passed as the first argument to several error-log writes. Nothing in this
        /// class assigns it after it is initialized.
        /// </summary>
        string ModuleName = string.Empty;
        public ExportTaskManager()
        {
            // Builds the XAML-defined controls (lvConnections and the task buttons) that every
            // other member touches. The grid itself is filled later, by the Loaded handler.
            InitializeComponent();
        }

        public void LoadScheduledTasks()
        {
            try
            {
                lvConnections.Visibility = Visibility.Visible;
                // Buttons are enabled up front and switched off again below when no task folder is
                // found. This way a reload after deleting the last task leaves them disabled, and
                // a reload after creating the first task enables them.
                btnEditTask.IsEnabled = true;
                btnCopyTask.IsEnabled = true;
                btnDeleteTask.IsEnabled = true;
                btnRunNow.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnDetails.IsEnabled = true;
                btnHistory.IsEnabled = true;

                string readValue = string.Empty;
                // Config folder under CommonApplicationData. It is created when missing so that
                // the settings.xml check below has a parent folder, but settings.xml itself is not
                // created here.
                string FolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                string XmlPath = string.Format(@"{0}\settings.xml", FolderPath);
                if (!File.Exists(XmlPath))
                {
                    // Without settings.xml, task settings live in a fixed suite folder under
                    // CommonDocuments, and that folder becomes the root.
                    readValue = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited and each one overwrites readValue, so
                    // the last element with a Location child wins. If there is no AppdataFolder
                    // element at all, readValue stays empty, the CreateDirectory call below
                    // throws, and the outer catch logs the error without changing the grid.
                    var setingsXml = XDocument.Load(XmlPath).Descendants("AppdataFolder");
                    foreach (XElement elements in setingsXml)
                    {
                        try
                        {
                            // An element with no Location child makes Element return null, so
                            // .Value throws NullReferenceException. It is logged and the loop
                            // moves on to the next element.
                            readValue = elements.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                 
                if (!Directory.Exists(readValue))
                {
                    // Makes sure the root exists. A newly created root has no Task Settings\Mail
                    // Export subfolder, so the else branch below hides the grid.
                    Directory.CreateDirectory(readValue);
                }
                // Only the "Task Settings\Mail Export" subfolder of the settings root is listed;
                // each subdirectory is one task, and its folder name is the task name.
                if (Directory.Exists(readValue + @"\Task Settings\Mail Export"))
                {
                    // Each subdirectory name is used as the task name. FillDetails expects the
                    // task XML at <root>\Task Settings\Mail Export\<name>\<name>.xml inside that
                    // directory.
                    List<string> root = Directory.GetDirectories(string.Format(@"{0}\Task Settings\Mail Export", readValue)).ToList();
                    // A placeholder instance. Each loop pass replaces it with a new object, so
                    // every row added to query is a distinct instance.
                    LoadDataGridDetails dataGridDetails = new LoadDataGridDetails();
                    // Becomes the grid's ItemsSource. The handlers later read single rows back
                    // from it by casting lvConnections.SelectedValue to LoadDataGridDetails.
                    var query = new ObservableCollection<LoadDataGridDetails>();

                    foreach (var curDir in root)
                    {

                        try
                        {
                            dataGridDetails = new LoadDataGridDetails();
                            // DirectoryInfo.Name gives only the last path segment; for example,
                            // ...\Mail Export\Daily becomes Daily.
                            string fileName = new DirectoryInfo(curDir).Name;
                          
                            // FillDetails also assigns the taskDetails field itself, and it does
                            // not read the "schedule" argument. If the task XML cannot be read,
                            // the returned XmlDetails keeps its default values and a row is still
                            // added. It then falls to the first branch below, which labels it as a
                            // file-system export.
                            taskDetails = FillDetails(fileName, "schedule");

                            string xmlFile = string.Format(@"{0}", fileName);
                            string taskType = string.Empty;
                            // Turns the stored TaskType code into the label shown in the grid. Any
                            // code outside the six listed (msgtosp, extosp or a null value, for
                            // example) is a file-system export, split by whether
                            // PublicFolderOption is empty. Example: "msgtopst" fails the first
                            // test and the next three, so it reaches the final else; "psttosp"
                            // lands there too.
                            if (taskDetails.TaskType != "msgtospimport" && taskDetails.TaskType != "extospimport" && taskDetails.TaskType != "psttosp" && taskDetails.TaskType != "exportonedrive" && taskDetails.TaskType != "msgtopst" && taskDetails.TaskType != "publictopst")
                            {
                                if (string.IsNullOrEmpty(taskDetails.PublicFolderOption))
                                {
                                    taskType = "Export Mail Items to File System";

                                }
                                else
                                {
                                    taskType = "Export Public folders to File System";

                                }
                            }
                            else if (taskDetails.TaskType == "msgtospimport" || taskDetails.TaskType == "extospimport")
                            {
                                // Only the two mailbox-import codes reach here; the code itself
                                // picks between the message-folder and the public-folder label.
                                if (taskDetails.TaskType == "msgtospimport")
                                {
                                    taskType = "Export Mail Items to another mailbox";

                                }
                                else
                                {
                                    taskType = "Export Public folders to another mailbox";

                                }
                            }
                            else if (taskDetails.TaskType == "exportonedrive")
                            {
                                taskType = "OneDrive Export";
                            }
                            else if (taskDetails.TaskType == "publictopst")
                            {
                                taskType = "Export Public Folders to PST";
                            }
                            else
                            {
                                // Reached by msgtopst and psttosp. btnCopyTask_Click,
                                // btnRunNow_Click and btnHistory_Click compare against this exact
                                // label and the public-folders PST label, so changing either text
                                // changes how they branch.
                                taskType = "Export Message Folders and Online Archive to PST";
                            }

                            string exportLocation = string.Empty;
                            // string.Format turns a null ExportLocation into an empty string, so
                            // the destination column shows a blank rather than null.
                            exportLocation = string.Format("{0}", taskDetails.ExportLocation);
                            dataGridDetails.taskName = (fileName);
                            dataGridDetails.taskDestination = (exportLocation);
                            dataGridDetails.taskType = (taskType);
                            // Every row is tagged "schedule", and the handlers pass this value
                            // back to FillDetails.
                            dataGridDetails.scheduleType = "schedule";
                            // The user name, folder name and file name come straight from the task
                            // XML; they stay null when FillDetails could not read them.
                            dataGridDetails.userName = taskDetails.OnlineUserName;
                            dataGridDetails.folderName = taskDetails.ExportFolderName;
                            dataGridDetails.fileName = taskDetails.ExportFileName;

                            query.Add(dataGridDetails);
                        }
                        catch (Exception ex)
                        {
                            // A failing task folder is logged and skipped, so the other tasks
                            // still load.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "loadscheduledtasks", ex.Message);
                        }


                    }

                    // Checks the folder count, not query.Count. The buttons are disabled only when
                    // there are no task folders; if folders exist but every row failed, the grid
                    // is empty and the buttons stay enabled.
                    if (root.Count == 0)
                    {
                        lvConnections.Visibility = Visibility.Hidden;
                        btnEditTask.IsEnabled = false;
                        btnCopyTask.IsEnabled = false;
                        btnDeleteTask.IsEnabled = false;
                        btnRunNow.IsEnabled = false;
                        btnOpen.IsEnabled = false;
                        btnDetails.IsEnabled = false;
                        btnHistory.IsEnabled = false;
                    }

                    // Assigning a new collection replaces every row. Any earlier selection is
                    // lost, which is why the first row is selected again below.
                    lvConnections.ItemsSource = query;
                    if (query.Count > 0)
                    {
                        // Selecting the first row lets the selection-based buttons work straight
                        // away without a click.
                        lvConnections.SelectedIndex = 0;
                        lvConnections.Focus();
                    }

                }
                else
                {
                    // With no Mail Export folder, the grid is hidden and every task action is
                    // disabled. The create buttons are not touched, so a first task can still be
                    // added.
                    lvConnections.Visibility = Visibility.Hidden;
                    btnEditTask.IsEnabled = false;
                    btnCopyTask.IsEnabled = false;
                    btnDeleteTask.IsEnabled = false;
                    btnRunNow.IsEnabled = false;
                    btnOpen.IsEnabled = false;
                    btnDetails.IsEnabled = false;
                    btnHistory.IsEnabled = false;
                }


            }
            catch (Exception ex)
            {
                // Any other failure, such as an unreadable settings.xml, is logged. The buttons
                // then keep the enabled state set at the top.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "LoadScheduledtasks", ex.Message);
            }
        }
        /// <summary>
        /// Finds &lt;root&gt;\Task Settings\Mail Export\&lt;name&gt;\&lt;name&gt;.xml the same way
        /// LoadScheduledTasks finds the root. It then copies each TaskProperties child into a new
        /// XmlDetails, which is stored in taskDetails and returned. The scheduleType parameter is
        /// not read. Failures inside are logged rather than thrown: a missing file leaves all
        /// fields at their defaults, and a missing element stops the copy at that element, keeping
        /// the fields set before it.
        /// </summary>
        public XmlDetails FillDetails(string selectedNodeText,string scheduleType)
        {
            // A new object is created before the try, so even a failed read returns a non-null
            // instance with default fields, and no values are left over from a previous task.
            taskDetails = new XmlDetails();
            try
            {
                string readValue = string.Empty;
                string FolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                string XmlPath = string.Format(@"{0}\settings.xml", FolderPath);
                if (!File.Exists(XmlPath))
                {
                    // Example: for the task "Daily" this gives <CommonDocuments>\<suite
                    // folder>\Task Settings\Mail Export\Daily\Daily.xml; the folder name and the
                    // file name are both the task name.
                    readValue = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {
                    var setingsXml = XDocument.Load(XmlPath).Descendants("AppdataFolder");
                    foreach (XElement elements in setingsXml)
                    {
                        try
                        {
                            // As in LoadScheduledTasks, the last AppdataFolder element with a
                            // Location child decides the path.
                            readValue = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}", elements.Element("Location").Value, @"Task Settings", @"Mail Export", selectedNodeText, selectedNodeText,".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // If no path was found, or the file is absent or not well-formed XML,
                // XDocument.Load throws. The outer catch logs the error and the method returns the
                // default-filled object.
                var taskProps = XDocument.Load(readValue).Descendants("TaskProperties");
                // Each TaskProperties element writes to the same fields, so when there are
                // several, later elements overwrite whatever earlier ones set.
                foreach (XElement taskProperties in taskProps)
                {
                    try
                    {
                        // SelectedTaskType is optional: an exception for a missing element is
                        // swallowed here so that the required fields below still load.
                        try
                        {
                            taskDetails.SelectedTaskType = taskProperties.Element("SelectedTaskType").Value;
                        }
                        catch { }
                        // From here on every element is required. A missing one throws
                        // NullReferenceException, and the fields after it in this TaskProperties
                        // element are left unset.
                        taskDetails.TaskType = taskProperties.Element("TaskType").Value;
                        // Inner element text is copied as a string without checks; an empty
                        // element gives an empty string, not null.
                        taskDetails.ItemFilterSettings = taskProperties.Element("ItemFilterSettings").Value;
                        taskDetails.SelectedFolderOption = taskProperties.Element("SelectedFolderOption").Value;
                        taskDetails.AttachmentName = taskProperties.Element("AttachmentName").Value;
                        taskDetails.AttachmentOverwriteCondition = taskProperties.Element("AttachmentOverwriteCondition").Value;
                        taskDetails.ExportFileName = taskProperties.Element("ExportFileName").Value;
                        taskDetails.ExportContactName = taskProperties.Element("ExportContactName").Value;
                        taskDetails.ExportEventName = taskProperties.Element("ExportEventName").Value;
                        taskDetails.ExportTaskName = taskProperties.Element("ExportTaskName").Value;
                        taskDetails.ExportFolderName = taskProperties.Element("ExportFolderName").Value;
                        // ExportLocation is a folder path for file exports, but LoadFolderDetails
                        // shows it as the target mailbox for the import types.
                        taskDetails.ExportLocation = taskProperties.Element("ExportLocation").Value;
                        taskDetails.FileOverwriteCondition = taskProperties.Element("FileOverwriteCondition").Value;
                        taskDetails.ContactOverwriteCondition = taskProperties.Element("ContactOverwriteCondition").Value;
                        taskDetails.TaskOverwriteCondition = taskProperties.Element("TaskOverwriteCondition").Value;
                        taskDetails.EventOverwriteCondition = taskProperties.Element("EventOverwriteCondition").Value;
                        // Boolean.Parse accepts only "True" or "False" (case-insensitive,
                        // surrounding whitespace allowed). Any other text throws FormatException
                        // and ends the copy here, so OnlineUserName and every field after it stay
                        // unset.
                        taskDetails.FolderTimeStamp = Boolean.Parse(taskProperties.Element("FolderTimeStamp").Value);
                        taskDetails.OnlineUserName = taskProperties.Element("OnlineUserName").Value;
                        // SaveAttachments decides whether LoadFileDetails adds the Attachment Name
                        // row.
                        taskDetails.SaveAttachments = Boolean.Parse(taskProperties.Element("SaveAttachments").Value);
                        taskDetails.TemplateName = taskProperties.Element("TemplateName").Value;
                        // PublicFolderOption decides the file-system label in LoadScheduledTasks
                        // and LoadConnectionDetails: any non-empty value means public folders.
                        taskDetails.PublicFolderOption = taskProperties.Element("PublicFolderOption").Value;
                        taskDetails.RunAs = taskProperties.Element("RunAs").Value;
                        // Parsed with the same strict Boolean rule as FolderTimeStamp; a bad value
                        // here leaves only ODSpecificURL unset.
                        taskDetails.ODSpecificUser = Boolean.Parse(taskProperties.Element("ODSpecificUser").Value);
                        taskDetails.ODSpecificURL = taskProperties.Element("ODSpecificURL").Value;

                    }
                    catch (Exception ex)
                    {
                        // A failure for one TaskProperties element is logged, and the loop moves
                        // on to the next element if there is one.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails_TaskDetails", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the path cannot be found or the XML cannot be loaded; taskDetails
                // then still holds the new default object.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails()", ex.Message);
            }
            // Returns the same instance stored in taskDetails, so callers and the field share one
            // object until the next call.
            return taskDetails;
        }

        /// <summary>
        /// Maps a type code to a label: four known codes get their own text, and any other input,
        /// null included, returns the message-folders label.
        /// </summary>
        public string GetTaskType(string xmlType)
        {
            if (xmlType == "dbtosp")
            {
                return "Data Source to SharePoint";
            }
            else if (xmlType == "sptodb")
            {
                return "SharePoint to Data Source";
            }
            else if (xmlType == "dbtosplibrary")
            {
                return "Data Source to SharePoint Library";
            }
            else if (xmlType == "extosp")
            {
                return "Exchange to SharePoint";
            }
            else
            {
                return "Message Folders to SharePoint";
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again whenever the control is put back into a loaded visual tree,
            // so the grid is rebuilt from disk each time.
            LoadScheduledTasks();

        }

        /// <summary>
        /// Adds the name-template rows for the file section of the Details dialog. The types
        /// msgtospimport, extospimport, psttosp and exportonedrive get no rows; every other type
        /// gets four rows, plus a fifth when attachments are saved. The method appends without
        /// clearing, so the caller must clear fileView first.
        /// </summary>
        private void LoadFileDetails(XmlDetails taskDetails)
        {
            try
            {
                if (taskDetails.TaskType != "msgtospimport" && taskDetails.TaskType != "extospimport" && taskDetails.TaskType != "psttosp" && taskDetails.TaskType != "exportonedrive")
                {
                    fileView.Add(new ExportTaskSettings.ExportFileDetailsView()
                    {
                        Property = "File Name",
                        Value = taskDetails.ExportFileName
                    });
                    fileView.Add(new ExportTaskSettings.ExportFileDetailsView()
                    {
                        Property = "Contact Name",
                        Value = taskDetails.ExportContactName
                    });
                    fileView.Add(new ExportTaskSettings.ExportFileDetailsView()
                    {
                        Property = "Task Name",
                        Value = taskDetails.ExportTaskName
                    });
                    fileView.Add(new ExportTaskSettings.ExportFileDetailsView()
                    {
                        Property = "Event Name",
                        Value = taskDetails.ExportEventName
                    });
                    // Example: SaveAttachments false gives four rows; true adds Attachment Name as
                    // the fifth.
                    if (taskDetails.SaveAttachments==true)
                    {
                        fileView.Add(new ExportTaskSettings.ExportFileDetailsView()
                        {
                            Property = "Attachment Name",
                            Value = taskDetails.AttachmentName
                        });
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttaskmanager", "LoadFileDetails", ex.Message);
            }
        }

        /// <summary>
        /// Chooses the folder rows by task type. File exports get folder name and location; psttosp
        /// and exportonedrive get only the location; the two mailbox-import types get folder name
        /// and ExportLocation under the Target Mailbox label.
        /// </summary>
        private void LoadFolderDetails(XmlDetails taskDetails)
        {
            try
            {
                // Like LoadFileDetails, this list leaves out only four codes, so msgtopst and
                // publictopst are treated here as file exports.
                if (taskDetails.TaskType != "msgtospimport" && taskDetails.TaskType != "extospimport" && taskDetails.TaskType != "psttosp" && taskDetails.TaskType != "exportonedrive")
                {
                    folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                    {
                        Property = "Export Folder Name",
                        Value = taskDetails.ExportFolderName
                    });
                    folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                    {
                        Property = "Export Location",
                        Value = taskDetails.ExportLocation
                    });
                }
                else if (taskDetails.TaskType == "psttosp" || taskDetails.TaskType == "exportonedrive")
                {


                    folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                    {
                        Property = "Export Location",
                        Value = taskDetails.ExportLocation
                    });
                }
                else
                {
                    // Only msgtospimport and extospimport reach this branch, because the two
                    // conditions above cover every other code.
                    folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                    {
                        Property = "Export Folder Name",
                        Value = taskDetails.ExportFolderName
                    });
                    folderView.Add(new ExportTaskSettings.ExportFolderDetailsView()
                    {
                        Property = "Target Mailbox",
                        Value = taskDetails.ExportLocation
                    });
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttaskmanager", "LoadFolderDetails", ex.Message);
            }
        }

        /// <summary>
        /// Builds the Task Name, Task Type and User Name rows. The task name comes from the
        /// selected grid row rather than from the argument, so the selection must still match the
        /// task passed in. The type label read from the row is overwritten in every branch by the
        /// mapping below, which groups psttosp, msgtopst and publictopst under one PST label.
        /// </summary>
        private void LoadConnectionDetails(XmlDetails taskDetails)
        {
            try
            {
                // With no selection SelectedValue is null and reading taskName throws. The catch
                // logs the error and no rows are added.
                LoadDataGridDetails dataview = (LoadDataGridDetails)lvConnections.SelectedValue;
                string taskName = dataview.taskName;
                string taskType = dataview.taskType;
                // Codes outside the five listed, exportonedrive included, take one of the two
                // file-system labels, chosen by whether PublicFolderOption is empty.
                if (taskDetails.TaskType != "msgtospimport" && taskDetails.TaskType != "extospimport" && taskDetails.TaskType != "psttosp" && taskDetails.TaskType != "msgtopst" && taskDetails.TaskType != "publictopst")
                {
                    if (string.IsNullOrEmpty(taskDetails.PublicFolderOption))
                    {
                       
                        taskType = "Export Mail Items to File System";
                       
                    }
                    else
                    {
                        taskType = "Export Public folders to File System";
                    }
                }
                else if (taskDetails.TaskType == "msgtospimport" || taskDetails.TaskType == "extospimport")
                {
                    if (taskDetails.TaskType == "msgtospimport")
                    {
                        taskType = "Export Mail Items to another mailbox";
                    }
                    else
                    {
                        taskType = "Export Public folders to another mailbox";
                    }
                }
                else
                {
                    taskType = "Export Mailboxes to PST";
                }



                // The rows are added in a fixed order (name, type, user), and the dialog receives
                // the list in that order.
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "Task Name",
                    Value = taskName
                });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "Task Type",
                    Value = taskType
                });
                connView.Add(new ExportTaskSettings.ConnectionDetailsView()
                {
                    Property = "User Name",
                    Value = taskDetails.OnlineUserName
                });

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttaskmanager", "LoadConnectionDetails", ex.Message);
            }
        }

        private void OnHyperlinkClick1(object sender, RoutedEventArgs e)
        {

        }

        private void OnHyperlinkClick2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    var collection = (lvConnections.ItemsSource) as ObservableCollection<LoadDataGridDetails>;
                    DataGridCellInfo dataGridCellInfo = lvConnections.CurrentCell;


                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }

        }

        /// <summary>
        /// Creates a task. It needs a stored user name plus either a password or MFA, lets
        /// TaskOptions pick the kind of task, opens the matching editor with an empty task name,
        /// and reloads the grid after the editor closes. Cancelling TaskOptions skips both the
        /// editor and the reload.
        /// </summary>
        private void btnNewTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Credential check shared by several handlers below: a non-empty user name, and
                // either a non-empty password or UseMFA set to true.
                if (!string.IsNullOrEmpty(Valuestore.UserName) && (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA == true))
                {
                    try
                    {
                        TaskOptions objTaskOptions = new TaskOptions();
                        objTaskOptions.StartPosition = WinForms.FormStartPosition.CenterScreen;
                        // Only an OK result continues; any other dialog result leaves the grid
                        // untouched.
                        if (objTaskOptions.ShowDialog() == WinForms.DialogResult.OK)
                        {
                            // The taskSelector codes differ from the TaskType codes stored in the
                            // task XML: "importmsgfolders" here corresponds to "msgtospimport" in
                            // btnEditTask_Click. Any selector not matched below, null included,
                            // opens the public-folders PST editor.
                            string selectedTask = objTaskOptions.taskSelector;
                            if (selectedTask == "extosp")
                            {
                                // The empty first argument is the task name. btnEditTask_Click
                                // passes an existing name to the same constructors, and the second
                                // argument picks the source kind.
                                new frmMailExport("", "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "msgtosp")
                            {
                                new frmMailExport("", "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "importmsgfolders")
                            {
                                new frmMailImport("", "importmsgfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "importpublicfolders")
                            {
                                new frmMailImport("", "importpublicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "exportonedrive")
                            {
                                new FrmOneDriveExport("", "exportonedrive")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "msgtopst")
                            {
                                new FrmNewExportToPst("", "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else
                            {
                                new FrmNewExportToPst("", "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }


                            // Reloads after any editor closes, whatever its result, so a task the
                            // editor saved shows up in the grid.
                            LoadScheduledTasks();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, " avAddressCtrl_OnButtonClick--New Task", ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportTaskManager","btnNewTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Reads the selected task's XML again to get its stored TaskType, opens the matching
        /// editor with the task name, then reloads. The wait cursor is reset after the inner try,
        /// so an exception inside it still restores the cursor.
        /// </summary>
        private void btnEditTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA == true))
                {
                    // The wait cursor stays in place while FillDetails reads from disk and the
                    // editor is open.
                    Mouse.OverrideCursor = Cursors.Wait;

                    try
                    {
                        if (lvConnections.SelectedValue != null)
                        {
                            LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                            string taskName = lvTasks.taskName;


                            // The grid's taskType label is not used here; the stored TaskType code
                            // decides which editor opens.
                            XmlDetails tDetails = FillDetails(lvTasks.taskName,lvTasks.scheduleType);

                            string xmlType = string.Empty;

                            xmlType = tDetails.TaskType;


                            // extosp and msgtosp open the export editor. msgtospimport and
                            // extospimport open the import editor with the selector codes it
                            // expects. exportonedrive opens the OneDrive editor, and msgtopst
                            // opens the PST editor for message folders. Anything else
                            // (publictopst, psttosp or a missing TaskType) opens the
                            // public-folders PST editor.
                            if (xmlType == "extosp")
                            {
                                new frmMailExport(taskName, "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (xmlType == "msgtosp")
                            {
                                new frmMailExport(taskName, "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (xmlType == "msgtospimport")
                            {
                                new frmMailImport(taskName, "importmsgfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (xmlType == "extospimport")
                            {
                                new frmMailImport(taskName, "importpublicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (xmlType == "exportonedrive")
                            {
                                new FrmOneDriveExport(taskName, "exportonedrive")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (xmlType == "msgtopst")
                            {
                                new FrmNewExportToPst(taskName, "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else
                            {
                                new FrmNewExportToPst(taskName, "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            // Reloads after editing, since the editor may have changed fields that
                            // the grid shows.
                            LoadScheduledTasks();
                        }
                        else
                        {
                            // Shown only when nothing is selected; the cursor is reset after this
                            // too.
                            MessageBox.Show("Select a valid Task to edit", "Edit Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Edit Task", ex.Message);
                    }
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEditTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Copies the selected task through the CopyTask dialog, choosing the "mailexport" or
        /// "pstexport" kind from the grid's display label, then reloads. This handler checks the
        /// selection before the credentials, so an empty selection gets the copy warning even
        /// without stored credentials.
        /// </summary>
        private void btnCopyTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedValue != null)
                {
                    LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                    string taskName = lvTasks.taskName;
                    var taskType = lvTasks.taskType;
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA == true))
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(taskName))
                            {
                                // Compares against the exact labels that LoadScheduledTasks writes
                                // for publictopst and for its final else branch (msgtopst,
                                // psttosp); every other label copies as a mail export.
                                if (taskType != "Export Public Folders to PST" && taskType != "Export Message Folders and Online Archive to PST")
                                {
                                    new CopyTask(taskName, "mailexport", "export").ShowDialog();
                                }
                                else
                                {
                                    new CopyTask(taskName, "pstexport", "export").ShowDialog();
                                }

                                // The reload runs even when the copy dialog is cancelled, which
                                // costs only a re-read of the task folders.
                                LoadScheduledTasks();
                            }
                            else
                            {
                                MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnCopyTask_Click", ex.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("Select a valid Task to copy", "Copy Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnCopyTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, finds the task's folder, removes the scheduled task if
        /// ScheduleDetails.xml exists, deletes the whole folder recursively, and reloads. The
        /// scheduled task is removed first; if that fails, the error is logged and the folder is
        /// still deleted.
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA == true))
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    try
                    {
                        // With no selection the cast result is null and this line throws. The
                        // catch logs the error, so the null check below only applies to a selected
                        // row whose taskName is null.
                        string taskName = ((LoadDataGridDetails)lvConnections.SelectedValue).taskName;
                        if (taskName != null)
                        {
                            // Declining the prompt ends the handler without touching disk or
                            // reloading.
                            if (WinForms.MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", WinForms.MessageBoxButtons.YesNo, WinForms.MessageBoxIcon.Warning) == WinForms.DialogResult.Yes)
                            {
                                string logFolder = string.Empty;

                                string readValue = string.Empty;
                                string FolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                                if (!Directory.Exists(FolderPath))
                                {
                                    Directory.CreateDirectory(FolderPath);
                                }
                                string XmlPath = string.Format(@"{0}\settings.xml", FolderPath);
                                if (!File.Exists(XmlPath))
                                {
                                    // This is the task folder, not the XML file: Mail
                                    // Export\<task>, the same directory LoadScheduledTasks lists
                                    // as one task.
                                    logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskName);
                                }
                                else
                                {
                                    var setingsXml = XDocument.Load(XmlPath).Descendants("AppdataFolder");
                                    foreach (XElement elements in setingsXml)
                                    {
                                        try
                                        {
                                            // The last AppdataFolder element with a Location child
                                            // decides the folder, matching how the grid found it.
                                            logFolder = string.Format(@"{0}\{1}\{2}\{3}", elements.Element("Location").Value, @"Task Settings", @"Mail Export", taskName);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--AppDataFolderRead-Delete Task", ex.Message);
                                        }
                                    }
                                }
                                // Only tasks whose folder contains ScheduleDetails.xml call
                                // DeleteTask on the scheduler settings; other tasks go straight to
                                // folder deletion.
                                if (File.Exists(string.Format("{0}\\{1}.xml", logFolder, "ScheduleDetails")))
                                {
                                    try
                                    {
                                        PelveraTaskScheduler.ScheduleTaskSettings scheduleTaskSettings = new PelveraTaskScheduler.ScheduleTaskSettings();
                                        scheduleTaskSettings.DeleteTask(taskName);
                                    }
                                    catch (Exception scheduleTaskSettingsEx)
                                    {
                                        // A scheduler failure is logged here so that the folder
                                        // deletion below still runs.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mdifrm","avAddressCtrl_OnButtonClick", scheduleTaskSettingsEx.Message);
                                    }
                                }
                                if (Directory.Exists(logFolder))
                                {
                                    // The recursive delete removes the task XML, the schedule file
                                    // and everything else in the folder, so the task is gone after
                                    // the reload below.
                                    Directory.Delete(logFolder, true);
                                }
                                // The reload also disables the buttons when this was the last task
                                // folder.
                                LoadScheduledTasks();
                            }

                        }
                        else
                        {
                            WinForms.MessageBox.Show("Select a valid Task to delete", "Delete Task", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                       
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--DeleteTask", ex.Message);
                    }
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    WinForms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Information);
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", ex.Message);
            }
        }

        /// <summary>
        /// Opens the export destination in the shell: &lt;ExportLocation&gt;\&lt;task name&gt; if
        /// that folder exists, otherwise ExportLocation itself. Mailbox-import tasks get a notice
        /// instead. Example: ExportLocation D:\Exports and task Daily opens D:\Exports\Daily if it
        /// exists, otherwise D:\Exports.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection lvTasks is null and the next line throws; the catch logs the
                // error and nothing opens.
                LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                string taskName = lvTasks.taskName;
                XmlDetails dtls = FillDetails(lvTasks.taskName, lvTasks.scheduleType);
                string exportLocation = string.Format(@"{0}\{1}", dtls.ExportLocation,taskName);
                if (dtls.TaskType != "msgtospimport" && dtls.TaskType != "extospimport")
                {
                    if (exportLocation != "")
                    {
                        if (Directory.Exists(exportLocation))
                        {
                            Process process = new Process();
                            // Process.Start with a directory path hands it to the shell, which
                            // opens the folder in the file explorer.
                            System.Diagnostics.Process.Start(exportLocation);
                        }
                        else
                        {
                            Process process = new Process();
                            // If ExportLocation is empty or does not exist, Process.Start throws
                            // and the outer catch logs it.
                            System.Diagnostics.Process.Start(dtls.ExportLocation);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("This option is not applicable for this feature", "Open Location", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch(Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttaskmanager", "btnOpen_Click", ex.Message);
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation before the credential check, then starts a runner executable from
        /// the application's startup folder and passes the task name as its argument string. It
        /// does not wait for the runner or reload the grid.
        /// </summary>
        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to run the selected task?", "Task Runner", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password) || MailSuite.Support.Valuestore.UseMFA == true))
                    {
                        try
                        {
                            // With no selection lvTasks is null and reading taskName throws into
                            // the inner catch, so nothing is started.
                            LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                            string taskName = lvTasks.taskName;
                            var taskType = lvTasks.taskType;
                            if (taskName != null)
                            {
                                // The two PST labels from LoadScheduledTasks start
                                // PSTTaskRunner.exe; every other label starts TaskRunner.exe.
                                if (taskType != "Export Public Folders to PST" && taskType != "Export Message Folders and Online Archive to PST")
                                {
                                    Process.Start(WinForms.Application.StartupPath + @"\TaskRunner.exe", taskName);
                                }
                                else
                                {
                                    Process.Start(WinForms.Application.StartupPath + @"\PSTTaskRunner.exe", taskName);
                                }
                               
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "avAddressCtrl_OnButtonClick--Run Now", ex.Message);
                        }
                    }
                    else
                    {
                        WinForms.MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Information);
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRunNow_Click", ex.Message);
            }
        }

        /// <summary>
        /// Clears the four list fields, refills them from the selected task, and only then passes
        /// them to ExportTaskSettings, so the dialog shows just this task. Each Load method logs
        /// its own failure, so the dialog still opens with whichever sections succeeded.
        /// </summary>
        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                    LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                    // Refreshes the shared taskDetails for the selection. LoadConnectionDetails
                    // and LoadScheduleDetails also read lvConnections.SelectedValue directly.
                    taskDetails = FillDetails(lvTasks.taskName,lvTasks.scheduleType);
                    string selectedItem = lvTasks.taskName;
                    // Clearing is required because every Load method only appends; without it,
                    // rows from earlier Details clicks would pile up.
                    connView.Clear();
                    folderView.Clear();
                    fileView.Clear();
                    scheView.Clear();
                    LoadConnectionDetails(taskDetails);
                    LoadFolderDetails(taskDetails);
                    LoadFileDetails(taskDetails);
                    LoadScheduleDetails(taskDetails);

                    // The dialog receives the list instances themselves, which the next Details
                    // click clears and refills.
                    new ExportTaskSettings(connView, folderView, fileView, scheView)
                    {
                        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent
                    }.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click_1()", ex.Message);
            }
        }
        /// <summary>
        /// Shows the run history in the viewer that matches the grid label: PST labels open
        /// PSTTaskHistory, and other labels open TaskHistory with the "export" kind.
        /// </summary>
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvConnections.SelectedItems.Count > 0)
                {
                   LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                    // Refreshes taskDetails for the selection; the choice of viewer below uses
                    // only the grid row.
                    taskDetails = FillDetails(lvTasks.taskName, lvTasks.scheduleType);
                    string taskName = lvTasks.taskName;
                    var taskType = lvTasks.taskType;

                    if (taskType!= "Export Message Folders and Online Archive to PST" && taskType != "Export Public Folders to PST")
                    {
                        new SPOnlineReporter.TaskHistory(taskName, "export")
                        {
                            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent
                        }.ShowDialog();
                    }
                    else
                    {
                        new PSTTaskHistory(taskName)
                        {
                            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent
                        }.ShowDialog();
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "Hyperlink_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Adds Schedule Type and Start Date rows from the first trigger that the scheduler
        /// settings return for the selected task name. An empty trigger list makes Triggers[0]
        /// throw; the catch logs it and no schedule rows are added.
        /// </summary>
        private void LoadScheduleDetails(XmlDetails taskDetails)
        {
            try
            {
                PelveraTaskScheduler.ScheduleTaskSettings scheduleTaskSettings = new PelveraTaskScheduler.ScheduleTaskSettings();

                // The task name comes from the grid selection, not from the taskDetails argument.
                LoadDataGridDetails lvTasks = (LoadDataGridDetails)lvConnections.SelectedValue;
                string taskName = lvTasks.taskName;
                string xmlPath = string.Empty;

                string readValue = string.Empty;
                string FolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }
                string XmlPath = string.Format(@"{0}\settings.xml", FolderPath);
                if (!File.Exists(XmlPath))
                {
                    xmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskName, "ScheduleDetails");
                }
                else
                {
                    var setingsXml = XDocument.Load(XmlPath).Descendants("AppdataFolder");
                    foreach (XElement elements in setingsXml)
                    {
                        try
                        {
                            xmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", elements.Element("Location").Value, @"Task Settings", @"Mail Export", taskName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // Only the first trigger is shown in the dialog; any further triggers are left
                // out.
                var scheduleSettings = scheduleTaskSettings.LoadScheduleSettings(taskName).Triggers[0];

                scheView.Add(new ExportTaskSettings.ScheduleDetailsView()
                {
                    Property = "Schedule Type",
                    Value = scheduleSettings.ScheduleRunType.ToString()
                });
                scheView.Add(new ExportTaskSettings.ScheduleDetailsView()
                {
                    Property = "Start Date",
                    Value = scheduleSettings.StartDateTime.ToString()
                });


            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttaskmanager", "loadscheduledetails", ex.Message);
            }
        }

        /// <summary>
        /// Opens the button's own context menu directly below it on a normal click. PlacementTarget
        /// is set to the button because the menu is opened from code, not by a right-click. A
        /// button without a ContextMenu throws, and the error is logged.
        /// </summary>
        private void btnNewTask1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((Button)sender).ContextMenu.IsEnabled = true;
                ((Button)sender).ContextMenu.PlacementTarget = (Button)sender;
                ((Button)sender).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                ((Button)sender).ContextMenu.IsOpen = true;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnNewTask1_Click", ex.Message);
            }
        }

        /// <summary>
        /// Same create flow as btnNewTask_Click, but with no exportonedrive branch: that selector,
        /// like any unmatched one, reaches the final else and opens the public-folders PST editor.
        /// </summary>
        private void btnMailboxMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Valuestore.UserName) && (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA == true))
                {
                    try
                    {
                        TaskOptions objTaskOptions = new TaskOptions();
                        objTaskOptions.StartPosition = WinForms.FormStartPosition.CenterScreen;
                        // Only an OK result leads to an editor and a reload.
                        if (objTaskOptions.ShowDialog() == WinForms.DialogResult.OK)
                        {
                            string selectedTask = objTaskOptions.taskSelector;
                            if (selectedTask == "extosp")
                            {
                                new frmMailExport("", "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "msgtosp")
                            {
                                new frmMailExport("", "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "importmsgfolders")
                            {
                                new frmMailImport("", "importmsgfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "importpublicfolders")
                            {
                                new frmMailImport("", "importpublicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else if (selectedTask == "msgtopst")
                            {
                                new FrmNewExportToPst("", "messagefolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }
                            else
                            {
                                new FrmNewExportToPst("", "publicfolders")
                                {
                                    onlineUsername = Valuestore.UserName,
                                    onlinePassword = Valuestore.Password,
                                    logFolder = Valuestore.PublicFolderPath,
                                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                                }.ShowDialog();
                            }


                            // Reloads once the chosen editor closes, so a newly saved task
                            // appears.
                            LoadScheduledTasks();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, " avAddressCtrl_OnButtonClick--New Task", ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and then click Configuration settings to provide Tenant settings and Exchange settings.", "Office 365 Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportTaskManager", "btnMailboxMenu_Click", ex.Message);
            }
        }

        /// <summary>
        /// Opens the OneDrive export editor straight away, without TaskOptions, passing the stored
        /// credentials as they are, and reloads when it closes.
        /// </summary>
        private void btnOneDriveMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new FrmOneDriveExport("", "exportonedrive")
                {
                    onlineUsername = Valuestore.UserName,
                    onlinePassword = Valuestore.Password,
                    logFolder = Valuestore.PublicFolderPath,
                    StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen
                }.ShowDialog();
                // The reload runs after the editor closes, whatever its result.
                LoadScheduledTasks();
            }catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportTaskManager", "btnOneDriveMenu_Click", ex.Message);
            }
        }

        /// <summary>
        /// One grid row. LoadScheduledTasks fills taskName, taskDestination, taskType,
        /// scheduleType, userName, folderName and fileName. The handlers read taskName, taskType
        /// and scheduleType back through SelectedValue. Details, History, detailTag and historyTag
        /// are not set anywhere in this class.
        /// </summary>
        public class LoadDataGridDetails
        {
            /// <summary>
            /// Also the name of the task folder and its XML file, so it identifies the task on
            /// disk.
            /// </summary>
            public string taskName { get; set; }
            public string taskDestination { get; set; }
            /// <summary>
            /// The display label, not the stored TaskType code. The copy, run and history handlers
            /// branch on its exact text.
            /// </summary>
            public string taskType { get; set; }
            public string scheduleType { get; set; }
            public string userName { get; set; }
            public string folderName { get; set; }
            public string fileName { get; set; }
            public string Details { get; set; }
            public string History { get; set; }
            public string detailTag { get; set; }
            public string historyTag { get; set; }
        }
    }
}
