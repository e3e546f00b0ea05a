/*
 * Builds and saves a scheduled task from the form's controls. SaveTaskSettings first resolves a
 * task-settings root and a filter-template root, either from the AppdataFolder entries in
 * settings.xml or from fixed folders under CommonDocuments. It then validates the task name and
 * writes a folder named after the trimmed task name holding the task properties XML,
 * SelectedFolders.xml, ItemConditions.xml and Recipients.xml. CreateSchedule turns the schedule
 * controls, through GetScheduleTaskType, into a ScheduleTaskSettings with one action and one
 * trigger, saves it, and then has SaveScheduleSettingsXml write ScheduleDetails.xml into that same
 * task folder using the same settings.xml lookup. Most failures are logged and swallowed:
 * SaveTaskSettings reports through its bool result and CreateSchedule through the scheduleFailed
 * field. The tree-view handler pushes a user's check or uncheck down to every descendant node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using Pelvera.Office.Application.Logging;

using PelveraTaskScheduler;

using Microsoft.Exchange.WebServices.Data;

using MailSuite.Support;

using System.Net.Mail;

namespace MailExport
{
    public partial class frmMailImport : Form
    {
        #region Methods

        /// <summary>
        /// Saves the task properties, selected folders, item conditions and recipients of the task
        /// </summary>
        /// <returns></returns>
        private bool SaveTaskSettings()
        {
            // It becomes false when the task name is empty or already taken outside edit mode, or
            // when a failure reaches the outer catch; failures inside the sections below are only
            // logged.
            bool isTaskSaved = true;

            // The settings.xml lookup below is repeated in SaveScheduleSettingsXml. Both must
            // resolve the same task-settings root, or ScheduleDetails.xml will not land in the
            // folder that holds this task's other files.
            try
            {
                // get appdata folder location from settings.xml
                string taskSettingsFolder = string.Empty;
                // Used only when SearchQueryName is non-empty: once for the template folder
                // created below, and once as the target of the ItemConditions.xml copy.
                string filterTemplatesFolder = string.Empty;

                // Fixed machine-wide config path under CommonApplicationData, for example
                // C:\ProgramData\Pelvera\Pelvera Office 365 Management Suite\6x\Config; it is created so
                // the settings.xml lookup below has a place to live.
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}"
                    , System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
                    , "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                // Only the folder is created here, never settings.xml itself. On a machine without
                // that file, the CommonDocuments fallback below is taken.
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }

                string settingsFile = string.Format("{0}\\settings.xml", configFolder);

                // Without settings.xml, both roots sit under CommonDocuments (Public Documents on
                // a default Windows install). Task settings go in ...\Task Settings\Mail Export
                // and templates in ...\Filter Templates.
                if (!File.Exists(settingsFile))
                {
                    taskSettingsFolder = string.Format("{0}\\{1}\\{2}\\{3}"
                        , System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments)
                        , "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");

                    filterTemplatesFolder = string.Format("{0}\\{1}\\{2}"
                        , System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments)
                        , "Pelvera Office 365 Management Suite", "Filter Templates");
                }
                else
                {
                    XDocument settingsDoc;
                    // DTD processing is prohibited and no resolver is set, so a settings.xml that
                    // carries a DOCTYPE makes Load throw XmlException. The outer catch then turns
                    // that into a false result.
                    using (XmlReader settingsReader = XmlReader.Create(settingsFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        settingsDoc = XDocument.Load(settingsReader);
                    }
                    // Descendants matches at any depth, and each match overwrites both paths, so
                    // the last AppdataFolder with a Location wins. For example, Location D:\A
                    // followed by Location E:\B gives E:\B\Task Settings\Mail Export and
                    // E:\B\Filter Templates. With no matches, both paths stay empty.
                    IEnumerable<XElement> appDataFolders = settingsDoc.Descendants("AppdataFolder");
                    foreach (XElement appDataFolder in appDataFolders)
                    {
                        // Element("Location") is null when the child is missing, so reading Value
                        // throws NullReferenceException. It is logged here and the paths keep
                        // whatever an earlier element set.
                        try
                        {
                            taskSettingsFolder = string.Format("{0}\\{1}\\{2}"
                                , appDataFolder.Element("Location").Value, "Task Settings", "Mail Export");
                            filterTemplatesFolder = string.Format("{0}\\{1}"
                                , appDataFolder.Element("Location").Value, "Filter Templates");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // ensure the specified path always exists. Otherwise, create this folder
                if (!Directory.Exists(taskSettingsFolder))
                {
                    // If taskSettingsFolder is still empty here, CreateDirectory throws and the
                    // outer catch logs it, so nothing is saved and the method returns false.
                    Directory.CreateDirectory(taskSettingsFolder);
                }

                // Stays empty unless a search query name is set. The ItemConditions.xml copy near
                // the end uses the same name as its subfolder.
                String templateName = String.Empty;
                // The template folders are created before the task name is validated, so they
                // exist even when the save is then refused for an empty or duplicate name.
                if (SearchQueryName != "")
                {
                    templateName = SearchQueryName;

                    // ensure the specified path always exists. Otherwise, create this folder
                    if (!Directory.Exists(filterTemplatesFolder))
                    {
                        Directory.CreateDirectory(filterTemplatesFolder);
                    }

                    // ensure the specified path always exists. Otherwise, create this folder
                    if (!Directory.Exists(string.Format("{0}\\{1}", filterTemplatesFolder, templateName)))
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", filterTemplatesFolder, templateName));
                    }
                }

                // Trim makes a name of only spaces count as empty. The trimmed name is also the
                // task folder name and the base name of the properties file.
                if (txtTaskName.Text.Trim() == string.Empty)
                {
                    isTaskSaved = false;
                    MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (taskExists(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim())) && !isEditMode)
                {
                    // Outside edit mode an existing folder with this name blocks the save. In edit
                    // mode the same folder is reused and its files are overwritten by WriteXml and
                    // the serializers below.
                    isTaskSaved = false;
                    MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    #region Task Properties Table
                    // Columns.Add(name) creates string columns, so every assigned value is stored
                    // as text. For example, false is written as "False" and LogicalOperator.And as
                    // "And".
                    DataTable taskProperties = new DataTable("TaskProperties");
                    taskProperties.Columns.Add("OnlineUserName");
                    taskProperties.Columns.Add("ItemFilterSettings");
                    taskProperties.Columns.Add("CreateTimeStampFolder");
                    taskProperties.Columns.Add("SelectedFolderOption"); // folder types, available folders
                    taskProperties.Columns.Add("TemplateName");
                    taskProperties.Columns.Add("FolderTimeStamp");
                    taskProperties.Columns.Add("ExportLocation");
                    taskProperties.Columns.Add("ExportFolderName");
                    taskProperties.Columns.Add("ExportFileName");
                    taskProperties.Columns.Add("ExportContactName");
                    taskProperties.Columns.Add("ExportTaskName");
                    taskProperties.Columns.Add("ExportEventName");
                    taskProperties.Columns.Add("FileOverwriteCondition");
                    taskProperties.Columns.Add("ContactOverwriteCondition");
                    taskProperties.Columns.Add("TaskOverwriteCondition");
                    taskProperties.Columns.Add("EventOverwriteCondition");
                    taskProperties.Columns.Add("AttachmentOverwriteCondition");
                    taskProperties.Columns.Add("SaveAttachments");
                    taskProperties.Columns.Add("AttachmentName");
                    taskProperties.Columns.Add("TaskType");
                    taskProperties.Columns.Add("MailBoxType"); // all, specific

                    taskProperties.Columns.Add("PublicFolderOption");
                    taskProperties.Columns.Add("IncludeSubPublicFolders");
                    taskProperties.Columns.Add("ExportType");
                    taskProperties.Columns.Add("DataRangeFilterSettings");

                    taskProperties.Columns.Add("ViewExportLocation");

                    taskProperties.Columns.Add("RunAs");

                    taskProperties.Columns.Add("SaveMetadata");

                    taskProperties.Columns.Add("SelectedTaskType");

                    // Columns never assigned on this row stay DBNull, and DataTable.WriteXml
                    // leaves them out of the file entirely.
                    DataRow newRow = taskProperties.NewRow();
                    newRow["FolderTimeStamp"] = false;
                    newRow["CreateTimeStampFolder"] = false;

                    // And when allConditions is checked, otherwise Or; this decides how the saved item
                    // conditions combine.
                    newRow["ItemFilterSettings"] = RadioANDNOT();
                    newRow["PublicFolderOption"] = PublicFolderOption;
                    newRow["IncludeSubPublicFolders"] = IncludeSubPublicFolders;
                    // GetDataRangeFilterSettings ignores the form's controls and always yields Or.
                    newRow["DataRangeFilterSettings"] = GetDataRangeFilterSettings();

                    newRow["ViewExportLocation"] = false;
                    newRow["SaveMetadata"] = false;

                    // Only the radio state is recorded here. The recipients section further down
                    // chooses separately between the listed mailboxes and adusers by testing
                    // rdoSpecificMailboxes.
                    if (rdoAllMailboxes.Checked)
                    {
                        newRow["MailBoxType"] = "all";
                    }
                    else
                    {
                        newRow["MailBoxType"] = "specific";
                    }

                    // Any other connection type, including null, falls to the msgtospimport
                    // branch.
                    if (exchgConnType == "importpublicfolders")
                    {
                        newRow["TaskType"] = "extospimport";
                    }
                    else
                    {
                        newRow["TaskType"] = "msgtospimport";

                    }

                    // With no target mailbox selected, SelectedItems[0] throws
                    // ArgumentOutOfRangeException. That happens before any task file is written,
                    // and the outer catch makes the method return false. SubItems[1] is the row's
                    // second column.
                    newRow["ExportLocation"] = lvTargetMailbox.SelectedItems[0].SubItems[1].Text;

                    // Stored exactly as typed, without trimming.
                    newRow["ExportFolderName"] = txtTargetFolder.Text;
                    // Empty strings, unlike unassigned columns, still produce elements in the XML,
                    // so these keys are always present in the saved file.
                    newRow["ExportFileName"] = "";
                    newRow["ExportContactName"] = "";
                    newRow["ExportTaskName"] = "";
                    newRow["ExportEventName"] = "";
                    newRow["RunAs"] = "";

                    // Two outcomes only: "merge" when mergeItems is checked, otherwise "rename".
                    if (mergeItems.Checked)
                    {
                        newRow["FileOverwriteCondition"] = "merge";
                    }
                    else
                    {
                        newRow["FileOverwriteCondition"] = "rename";
                    }

                    newRow["ContactOverwriteCondition"] = "";
                    newRow["TaskOverwriteCondition"] = "";
                    newRow["EventOverwriteCondition"] = "";
                    newRow["AttachmentOverwriteCondition"] = "";
                    newRow["AttachmentName"] = "";

                    newRow["OnlineUserName"] = onlineUsername;
                    newRow["SaveAttachments"] = false;

                    // A null or empty query name is stored as an empty string, so the TemplateName
                    // element is always written.
                    if (SearchQueryName != "" && SearchQueryName != null)
                    {
                        newRow["TemplateName"] = SearchQueryName;
                    }
                    else
                    {
                        newRow["TemplateName"] = string.Empty;
                    }

                    // The two radios are tested independently, and availablefolders is assigned
                    // last. If neither is checked, the column is omitted.
                    if (rdofoldertypes.Checked)
                    {
                        newRow["SelectedFolderOption"] = "foldertypes";
                    }
                    if (rdoavfolders.Checked)
                    {
                        newRow["SelectedFolderOption"] = "availablefolders";
                    }
                    // ExportType stays unset when neither rdoBasicFilter nor rdoAdvancedFilter is checked.
                    if (rdoBasicFilter.Checked)
                    {
                        newRow["ExportType"] = "incremental";
                    }
                    else if (rdoAdvancedFilter.Checked)
                    {
                        newRow["ExportType"] = "full";
                    }

                    // The try/catch wraps a constant string written into a column that exists, and
                    // its catch discards any exception silently.
                    try
                    {
                        newRow["SelectedTaskType"] = "Mail Export";
                    }
                    catch
                    {
                    }

                    // The row is added only after every column has been assigned, so the single
                    // row that WriteXml emits carries all of the values.
                    taskProperties.Rows.Add(newRow);
                    #endregion

                    // ensure the specified path always exists. Otherwise, create this folder
                    if (!Directory.Exists(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim()));
                    }

                    // Saving Task Properties
                    taskProperties.WriteXml(taskSettingsFolder + @"\" + txtTaskName.Text.Trim() + @"\" + txtTaskName.Text.Trim() + ".xml");

                    // ensure the specified path always exists. Otherwise, create this folder
                    if (!Directory.Exists(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim()));
                    }

                    #region SelectedItems Dictionary - SelectedFolders.xml
                    // Single-column table with one row per selected folder entry, written as
                    // SelectedFolders.xml.
                    DataTable folderIds = new DataTable("FolderIds");
                    folderIds.Columns.Add("FolderId");
                    DataRow folderRow;


                    // Entries from folderTypesSelected are copied as they are, but "others" is
                    // expanded into four fixed entries. For example, a selection of two values
                    // where one is "others" yields five rows.
                    if (rdofoldertypes.Checked) // export folder types
                    {
                        try
                        {
                            foreach (string value in folderTypesSelected)
                            {
                                if (value != "others")
                                {
                                    folderRow = folderIds.NewRow();
                                    folderRow["FolderId"] = value;
                                    folderIds.Rows.Add(folderRow);
                                }
                                else
                                {
                                    // add each entry explicitly instead of others (for clarity)
                                    folderRow = folderIds.NewRow();
                                    folderRow["FolderId"] = "junk";
                                    folderIds.Rows.Add(folderRow);

                                    folderRow = folderIds.NewRow();
                                    folderRow["FolderId"] = "search";
                                    folderIds.Rows.Add(folderRow);

                                    folderRow = folderIds.NewRow();
                                    folderRow["FolderId"] = "notes";
                                    folderIds.Rows.Add(folderRow);

                                    folderRow = folderIds.NewRow();
                                    folderRow["FolderId"] = "sync";
                                    folderIds.Rows.Add(folderRow);
                                }
                            }

                            // SelectedFolders.xml is written only when this branch runs without an
                            // exception. A failure is logged, and the rest of the save continues.
                            folderIds.WriteXml(taskSettingsFolder + @"\" + txtTaskName.Text.Trim() + @"\SelectedFolders.xml");
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation_FolderTypescreate", ex.Message);
                        }
                    }
                    // The table is rebuilt from scratch, so rows added by the foldertypes branch
                    // are not carried over. This branch writes the same SelectedFolders.xml file.
                    if (rdoavfolders.Checked)
                    {
                        try
                        {
                            folderIds = new DataTable("FolderIds");
                            folderIds.Columns.Add("FolderId");

                            // Each string in checkedNodes becomes one row, in enumeration order,
                            // and duplicates are kept.
                            foreach (String folderId in checkedNodes)
                            {
                                folderRow = folderIds.NewRow();
                                folderRow["FolderId"] = folderId;

                                folderIds.Rows.Add(folderRow);
                            }

                            folderIds.WriteXml(taskSettingsFolder + @"\" + txtTaskName.Text + @"\SelectedFolders.xml");

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation_AvailableFolderscreate", ex.Message);
                        }
                    }
                    #endregion

                    #region Creating Condition Table
                    try
                    {
                        // Collects conditions from whichever filter mode is active. It is
                        // serialized even when it stays empty, so ItemConditions.xml is always
                        // rewritten.
                        ItemMappingList itemMappings = new ItemMappingList();

                        // In advanced mode, Nemgf rows are read first and then acf, gnfz9 and
                        // ZKyqZZ further down, so the conditions appear in the file in that order.
                        if (rdoAdvancedFilter.Checked)
                        {
                            // Cells 0 to 3 hold property, condition, value and exclude. A null
                            // cell Value throws on ToString, and a non-boolean exclude text makes
                            // Boolean.Parse throw FormatException. Either way only that row is
                            // logged and skipped.
                            foreach (DataGridViewRow dataGridRow in Nemgf.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = dataGridRow.Cells[0].Value.ToString();
                                    String conditionTag = dataGridRow.Cells[1].Value.ToString();
                                    String valueTag = dataGridRow.Cells[2].Value.ToString();
                                    Boolean excludeTag = Boolean.Parse(dataGridRow.Cells[3].Value.ToString());

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }
                        }

                        // Basic mode adds at most two conditions, Created and Modified, both with
                        // the condition "incremental".
                        if (rdoBasicFilter.Checked)
                        {
                            try
                            {
                                if (chkCreatedToday.Checked)
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = "Created";
                                    String conditionTag = "incremental";
                                    // DateTime.Now.Date truncates the time, so the time part is
                                    // always 00:00:00. The "/" in a custom format is replaced by
                                    // the current culture's date separator, so the text varies
                                    // with the machine's culture.
                                    String valueTag = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                                    Boolean excludeTag = false;

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }

                                // Uses the same value as Created: midnight of the day the task is
                                // saved.
                                if (chkModifiedSinceLastRun.Checked)
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = "Modified";
                                    String conditionTag = "incremental";
                                    String valueTag = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                                    Boolean excludeTag = false;

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation()_lvBasic.Items", ex.Message);
                            }
                        }

                        // These three grids are read with the same cell layout and the same
                        // skip-on-error handling as Nemgf.
                        if (rdoAdvancedFilter.Checked)
                        {
                            foreach (DataGridViewRow dataGridRow in acf.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = dataGridRow.Cells[0].Value.ToString();
                                    String conditionTag = dataGridRow.Cells[1].Value.ToString();
                                    String valueTag = dataGridRow.Cells[2].Value.ToString();
                                    Boolean excludeTag = Boolean.Parse(dataGridRow.Cells[3].Value.ToString());

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }

                            // Same four-cell read as the grids above. A bad row is logged and the
                            // loop moves on.
                            foreach (DataGridViewRow dataGridRow in gnfz9.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = dataGridRow.Cells[0].Value.ToString();
                                    String conditionTag = dataGridRow.Cells[1].Value.ToString();
                                    String valueTag = dataGridRow.Cells[2].Value.ToString();
                                    Boolean excludeTag = Boolean.Parse(dataGridRow.Cells[3].Value.ToString());

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }

                            // Last grid read. Its conditions follow those of gnfz9 in
                            // ItemConditions.xml.
                            foreach (DataGridViewRow dataGridRow in ZKyqZZ.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping serializeItemMappings = new ExchangeItemMapping();
                                    String propertyTag = dataGridRow.Cells[0].Value.ToString();
                                    String conditionTag = dataGridRow.Cells[1].Value.ToString();
                                    String valueTag = dataGridRow.Cells[2].Value.ToString();
                                    Boolean excludeTag = Boolean.Parse(dataGridRow.Cells[3].Value.ToString());

                                    if (propertyTag != null && conditionTag != null && valueTag != null)
                                    {
                                        serializeItemMappings.property = propertyTag;
                                        serializeItemMappings.condition = conditionTag;
                                        serializeItemMappings.value = valueTag;
                                        serializeItemMappings.exclude = excludeTag;
                                        itemMappings.mappingDetails.Add(serializeItemMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }
                        }

                        //Save item Condition mappings
                        if (itemMappings != null)
                        {
                            // ensure the specified path always exists. Otherwise, create this folder
                            if (!Directory.Exists(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim())))
                            {
                                Directory.CreateDirectory(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text.Trim()));
                            }

                            // XmlSerializer writes ItemMappingList using its public members. The
                            // StreamWriter creates the file or replaces an existing one.
                            XmlSerializer itemSer = new XmlSerializer(typeof(ItemMappingList));
                            StreamWriter itemWrite = new StreamWriter(taskSettingsFolder + @"\" + txtTaskName.Text.Trim() + @"\ItemConditions.xml");
                            itemSer.Serialize(itemWrite, itemMappings);
                            itemWrite.Close();

                            if (SearchQueryName != "" && SearchQueryName != null)
                            {
                                // The copy is made with overwrite set to true, so the template's
                                // ItemConditions.xml always matches the conditions just saved for
                                // this task. The target subfolder was created near the start of
                                // the method.
                                System.IO.File.Copy(string.Format("{0}\\{1}\\{2}", taskSettingsFolder, txtTaskName.Text.Trim(), "ItemConditions.xml"), string.Format("{0}\\{1}\\{2}", filterTemplatesFolder, templateName, "ItemConditions.xml"), true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "scheduletaskcreation_itemconditions", ex.Message);
                    }
                    #endregion

                    #region Recipient Table
                    try
                    {
                        // Filled from either the listed mailboxes or adusers, and serialized even
                        // when empty.
                        RecipientMappingList recipientMappings = new RecipientMappingList();
                        //Add recipients
                        if (rdoSpecificMailboxes.Checked) // Selectively process mailboxes
                        {
                            // For each list item, Text is stored as displayName, and smtpAddress
                            // combines the second and third columns as "<column 1>||<column 2>".
                            // An item with fewer than three columns throws
                            // ArgumentOutOfRangeException and is logged and skipped.
                            foreach (ListViewItem lv1 in lvSourceMailboxes.Items)
                            {
                                try
                                {
                                    RecipientDetails serializeRecipientMappings = new RecipientDetails();
                                    String smtpAddressTag = lv1.SubItems[1].Text;
                                    String displayNameTag = lv1.SubItems[2].Text;
                                    String displayNameTag1 = lv1.Text;

                                    if (smtpAddressTag != null && displayNameTag1 != null)
                                    {
                                        serializeRecipientMappings.smtpAddress = string.Format("{0}||{1}", smtpAddressTag, displayNameTag);
                                        serializeRecipientMappings.displayName = displayNameTag1;
                                        recipientMappings.mappingDetails.Add(serializeRecipientMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                }
                            }
                        }
                        else // all mailboxes
                        {
                            // Users with a null Email or Name are skipped without logging. These
                            // entries store the plain email with no "||" suffix, so the two modes
                            // write smtpAddress in different shapes.
                            foreach (ADUserDetails aduser in adusers)
                            {
                                try
                                {
                                    RecipientDetails serializeRecipientMappings = new RecipientDetails();
                                    String smtpAddressTag = aduser.Email;
                                    String displayNameTag = aduser.Name;

                                    if (smtpAddressTag != null && displayNameTag != null)
                                    {
                                        serializeRecipientMappings.smtpAddress = smtpAddressTag;
                                        serializeRecipientMappings.displayName = displayNameTag;
                                        recipientMappings.mappingDetails.Add(serializeRecipientMappings);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                }
                            }
                        }

                        // Saving Recipients list
                        if (recipientMappings != null)
                        {
                            // ensure the specified path always exists. Otherwise, create this folder
                            if (!Directory.Exists(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text)))
                            {
                                Directory.CreateDirectory(string.Format("{0}\\{1}", taskSettingsFolder, txtTaskName.Text));
                            }

                            // Recipients.xml is created or replaced in the task folder by the same
                            // serializer pattern used for ItemConditions.xml.
                            XmlSerializer recipientSer = new XmlSerializer(typeof(RecipientMappingList));
                            StreamWriter recipientWrite = new StreamWriter(taskSettingsFolder + @"\" + txtTaskName.Text + @"\Recipients.xml");
                            recipientSer.Serialize(recipientWrite, recipientMappings);
                            recipientWrite.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "scheduletaskcreation_recdetails", ex.Message);
                    }
                    #endregion

                    // Logged once the name checks pass, even if some of the sections above only
                    // logged failures. The scheduled task itself is created separately by
                    // CreateSchedule.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");

                }
            }
            catch (Exception ex)
            {
                // Any exception not caught inside a section ends the save here, and the method
                // returns false. Files already written by that point stay on disk.
                isTaskSaved = false;
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "TaskScheduler()", ex.Message);
            }

            return isTaskSaved;


        }

        /// <summary>
        /// Always returns Or. Because the column is a string column, the saved
        /// DataRangeFilterSettings value is "Or".
        /// </summary>
        private object GetDataRangeFilterSettings()
        {
            return LogicalOperator.Or;
        }

        private void SaveScheduleSettingsXml(ScheduleTaskSettings scheduleSettings)
        {
            // Resolves only the task-settings root, with the same fallback and
            // last-AppdataFolder-wins rule as SaveTaskSettings. Any failure is logged and the
            // caller gets no signal.
            try
            {
                // get appdata folder location from settings.xml
                String taskSettingsFolder = String.Empty;
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}"
                    , System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
                    , "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }

                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {
                    // Same CommonDocuments fallback as SaveTaskSettings, so both methods agree
                    // when settings.xml is absent.
                    taskSettingsFolder = string.Format("{0}\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    XDocument settingsDoc;
                    using (XmlReader settingsReader = XmlReader.Create(settingsFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        settingsDoc = XDocument.Load(settingsReader);
                    }
                    IEnumerable<XElement> appDataFolders = settingsDoc.Descendants("AppdataFolder");
                    // As in SaveTaskSettings, each AppdataFolder overwrites the path, so the last
                    // one with a Location decides it.
                    foreach (XElement appDataFolder in appDataFolders)
                    {
                        try
                        {
                            taskSettingsFolder = string.Format("{0}\\{1}\\{2}", appDataFolder.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // Uses the trimmed task name, which matches the folder SaveTaskSettings created
                // for the task properties.
                scheduleSettings.SaveTaskSettingsToXMLFile(taskSettingsFolder + @"\" + txtTaskName.Text.Trim() + @"\ScheduleDetails.xml");
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailimport", "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Maps the allConditions check box to And when checked, otherwise Or. There is no third
        /// outcome.
        /// </summary>
        private LogicalOperator RadioANDNOT()
        {
            if (allConditions.Checked)
                return LogicalOperator.And;
            else
                return LogicalOperator.Or;
        }

        private void CreateSchedule(string taskName, string userName, string password)
        {
            // Builds the schedule from the form and saves it. This method only ever sets
            // scheduleFailed to true and never clears it, so a caller reading the flag sees every
            // failure since it was last reset.
            ScheduleTaskSettings scheduleSettings = new ScheduleTaskSettings();
            try
            {
                String selectedWeekDays = null;
                scheduleSettings.ScheduleTaskName = taskName;
                scheduleSettings.UserName = userName;
                scheduleSettings.Password = password;
                scheduleSettings.EnableSchedule = true;
                ScheduleTaskAction scheduletaskaction = new ScheduleTaskAction();
                // The task name, passed through Common.DoubleQuoted, is the only argument given to
                // the runner.
                string runnerArguments = Common.DoubleQuoted(taskName);
                scheduletaskaction.ScheduleTaskRunnerArguments = runnerArguments;
                // The runner is expected in the same folder as the running executable
                // (Application.StartupPath).
                scheduletaskaction.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + @"\TaskRunner.exe";
                scheduleSettings.Actions = new List<ScheduleTaskAction>();
                scheduleSettings.Actions.Add(scheduletaskaction);
                ScheduleTrigger scheduletrigger = new ScheduleTrigger();
                scheduletrigger.EnableSchedule = true;
                String onceStartDateTime;
                // Exactly one trigger is configured, according to the run type chosen in
                // drpScheduleType.
                switch (GetScheduleTaskType())
                {
                    case ScheduleTaskRunType.Daily:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.Daily;
                        // NumericUpDown.Value is a decimal that is converted through text, for
                        // example 3 becomes "3" and then 3.
                        scheduletrigger.DaysInterval = Int32.Parse(numDays.Value.ToString());
                        scheduletrigger.StartDateTime = startTimePicker.Value;
                        break;
                    case ScheduleTaskRunType.Weekly:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        scheduletrigger.StartDateTime = startTimePicker.Value;
                        scheduletrigger.WeeksInterval = Int32.Parse(numWeeks.Value.ToString());
                        selectedWeekDays = String.Empty;
                        // Checked days are joined in order from Sunday to Saturday with " | ". For
                        // example, Monday and Friday give "Monday | Friday", which is stored as
                        // "MONDAY | FRIDAY".
                        selectedWeekDays = chkSunday.Checked ? "Sunday" : "";
                        selectedWeekDays += chkMonday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Monday" : "";
                        selectedWeekDays += chkTuesday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Tuesday" : "";
                        selectedWeekDays += chkWednesday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Wednesday" : "";
                        selectedWeekDays += chkThursday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Thursday" : "";
                        selectedWeekDays += chkFriday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Friday" : "";
                        selectedWeekDays += chkSaturday.Checked ? (selectedWeekDays != String.Empty ? " | " : "") + "Saturday" : "";
                        // An empty selection shows a message and nothing is saved.
                        if (String.IsNullOrEmpty(selectedWeekDays))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            scheduleFailed = true;
                            // Returning here skips DeleteTask below, so in edit mode the existing
                            // scheduled task is left in place.
                            return;
                        }
                        else
                        {
                            scheduletrigger.SelectedWeekDays = selectedWeekDays.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.Monthly:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.Monthly;
                        // The day number is stored as text, for example 15 becomes "15".
                        scheduletrigger.DaysOfMonth = numDayOfMonth.Value.ToString();
                        scheduletrigger.StartDateTime = startTimePicker.Value;
                        // Same here: with no months chosen the message is shown and nothing is
                        // saved.
                        if (String.IsNullOrEmpty(selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            scheduleFailed = true;
                            // As in the weekly case, returning here leaves any existing scheduled
                            // task untouched.
                            return;
                        }
                        else
                        {
                            scheduletrigger.SelectedMonths = selectedMonths;
                        }
                        break;
                    case ScheduleTaskRunType.Once:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.Once;
                        onceStartDateTime = String.Empty;
                        // The date comes from runOnceDatePicker and the time from startTimePicker; both are rendered
                        // and parsed in the current culture, so the round trip relies on the same
                        // culture at both ends.
                        onceStartDateTime = runOnceDatePicker.Value.ToShortDateString() + " " + startTimePicker.Value.ToShortTimeString();
                        // The date part of runOnceDatePicker is combined with the time part of
                        // startTimePicker into one value. For example, a picked date and 14:30
                        // become that date at 14:30.
                        scheduletrigger.StartDateTime = System.Convert.ToDateTime(onceStartDateTime, System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.StartsAtSystemStartup:
                        // Startup and logon triggers set neither a start time nor an interval.
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.StartsAtSystemStartup;
                        break;
                    case ScheduleTaskRunType.StartsAtLogon:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.StartsAtLogon;
                        break;
                    case ScheduleTaskRunType.StartsAtIdle:
                        scheduletrigger.ScheduleRunType = ScheduleTaskRunType.StartsAtIdle;
                        scheduletrigger.StartDateTime = startTimePicker.Value;
                        // Throws on non-numeric input; the outer catch logs it and sets scheduleFailed, and
                        // no schedule is created.
                        scheduletrigger.IdleInterval = Int32.Parse(txtIdleMinutes.Text.ToString());
                        // The same minutes appear twice: as an integer on the trigger and as text
                        // on the settings. For example, "10" gives 10 and "10 Minutes".
                        scheduleSettings.IsRunOnIdleOnly = true;
                        scheduleSettings.IdleInterval = txtIdleMinutes.Text.ToString() + " Minutes";
                        break;
                }
                if (isEditMode)
                {
                    // In edit mode the old scheduled task is deleted by name before the new one is
                    // saved. If SaveSettings then throws, the old task is already gone and
                    // scheduleFailed is set.
                    scheduleSettings.DeleteTask(scheduleSettings.ScheduleTaskName);
                }
                try
                {
                    string saveMessage = string.Empty;
                    // The trigger list is replaced, so the saved schedule holds only the trigger
                    // built above.
                    scheduleSettings.Triggers = new List<ScheduleTrigger>();
                    scheduleSettings.Triggers.Add(scheduletrigger);
                    // saveMessage is filled by reference, but this method never reads it.
                    scheduleSettings.SaveSettings(ref saveMessage);
                    // ScheduleDetails.xml is written only after SaveSettings returns; if
                    // SaveSettings throws, scheduleFailed is set and the file is not written.
                    SaveScheduleSettingsXml(scheduleSettings);
                }
                catch (Exception ex)
                {
                    // Failures while saving are logged under the "ScheduleCreation" source name.
                    // Failures while building the trigger are caught by the outer handler under
                    // the form's Name.
                    scheduleFailed = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }
            }
            catch (Exception ex)
            {
                scheduleFailed = true;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "CreateSchedule", ex.Message);
            }
        }

        /// <summary>
        /// This method determines the schedule run type
        /// </summary>
        private ScheduleTaskRunType GetScheduleTaskType()
        {
            // Daily is the default, so any unmatched text, including an empty selection or a
            // thrown exception, schedules a daily task.
            ScheduleTaskRunType dailyDays = ScheduleTaskRunType.Daily;
            try
            {
                // Matched against exact, case-sensitive display strings. Any change to the
                // drop-down's item texts must be mirrored in these cases.
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        dailyDays = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        dailyDays = ScheduleTaskRunType.Once;
                        break;
                    case "Weekly":
                        dailyDays = ScheduleTaskRunType.Weekly;
                        break;
                    // The monthly choice splits into two run types, depending on rdoDayOfMonth.
                    case "Monthly":
                        // rdoDayOfMonth picks the day-of-month form; otherwise the day-of-week monthly form
                        // is used.
                        if (rdoDayOfMonth.Checked)
                        {
                            dailyDays = ScheduleTaskRunType.Monthly;
                        }
                        else
                        {
                            dailyDays = ScheduleTaskRunType.MonthlyByDayWeek;
                        }
                        break;
                    case "At System startup":
                        dailyDays = ScheduleTaskRunType.StartsAtSystemStartup;
                        break;
                    case "At Logon":
                        dailyDays = ScheduleTaskRunType.StartsAtLogon;
                        break;
                    case "When idle":
                        dailyDays = ScheduleTaskRunType.StartsAtIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "GetScheduleTaskType", ex.Message);
            }
            return dailyDays;
        }

        /// <summary>
        /// This is to check if the task exists or not
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool taskExists(string filePath)
        {
            // Only a directory counts. A regular file at that path returns false.
            if (Directory.Exists(filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// After check handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvExchangeStructure_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Changes made in code, such as those made by CheckAllChildNodes, raise AfterCheck
                // with TreeViewAction.Unknown. This test therefore reacts only to user actions and
                // stops each child update from starting another cascade.
                if (e.Action != TreeViewAction.Unknown)
                {
                    // Leaf nodes have nothing to propagate.
                    if (e.Node.Nodes.Count > 0)
                    {
                        this.CheckAllChildNodes(e.Node, e.Node.Checked);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "tvexchangestructure_aftercheck", ex.Message);
            }
        }


        /// <summary>
        /// This recursive function checks all the nodes under specified path
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="isChecked"></param>
        private void CheckAllChildNodes(TreeNode parentNode, bool isChecked)
        {
            // Depth-first: each child is set, then its own subtree. An exception on one child is
            // logged and its siblings are still processed.
            foreach (TreeNode childNode in parentNode.Nodes)
            {
                try
                {
                    childNode.Checked = isChecked;

                    if (childNode.Nodes.Count > 0)
                    {
                        CheckAllChildNodes(childNode, isChecked);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "checkallchildnodes", ex.Message);
                }
            }
        }

        private void OpenConnectorSettings_Click(object sender, EventArgs e)
        {
            // Shown modally and centered on this form. The dialog result is not inspected.
            ConnectorParent connectorDialog = new ConnectorParent();
            connectorDialog.StartPosition = FormStartPosition.CenterParent;
            connectorDialog.ShowDialog();
        }

        #endregion
    }
}
