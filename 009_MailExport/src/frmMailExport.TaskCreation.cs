/*
 * Saves a mail export task from the dialog's controls as XML files in a per-task folder, and
 * registers a scheduled run of TaskRunner.exe for that task. TaskScheduler finds the settings
 * root, either from settings.xml when it exists or from a default under the common documents
 * folder. It then checks the task name and writes the task properties, the selected folders, the
 * item conditions and the recipients as separate files. CreateSchedule builds one trigger from the
 * frequency controls through GetScheduleTaskType and saves it through the scheduler library. It
 * then calls SaveScheduleSettingsXML, which finds the same root again and writes
 * ScheduleDetails.xml into the same task folder. Both paths name the folder from the trimmed
 * txtTaskName, so the two root lookups must stay in step. Most failures are logged rather than
 * thrown, and are reported only through the returned flag or the scheduleFailed field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Exchange.WebServices.Data;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
namespace MailExport
{
    /// <summary>
    /// Summary description for frmMailExport.
    /// </summary>
	public partial class frmMailExport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Validates the dialog, then writes the task's settings files under a per-task folder
        /// named after the trimmed task name. Returns false when the name is empty or already taken
        /// in create mode, or when a failure reaches the outer handler and is logged.
        /// </summary>
        private bool TaskScheduler()
        {
            // validTask starts true and becomes false in only three cases: the empty-name check,
            // the duplicate check, or the outer catch. Failures in the individual file writes
            // below are logged in their own handlers and leave it true. A true result therefore
            // does not prove that every file was written.
            bool validTask =true;
            try
            {              
                   // Both paths stay empty unless one of the two branches below sets them. The
                   // template path is used only when SearchQueryName is set.
                   string strAnchorpath = string.Empty;

                   string strFilterTemplatepath = string.Empty;
                    

                    // The config folder is a fixed five-part path under the common application
                    // data folder. SaveScheduleSettingsXML builds the same path and reads the same
                    // settings.xml, so a change to the lookup here must be repeated there.
                    string strScheduleTaskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                    if (!Directory.Exists(strScheduleTaskPath))
                    {
                        Directory.CreateDirectory(strScheduleTaskPath);
                    }

                    // Whether settings.xml exists decides where the roots come from. When it is
                    // absent, fixed defaults are used. When it is present, the roots come from the
                    // Location values inside it.
                    string taskpath = string.Format(@"{0}\settings.xml", strScheduleTaskPath);

                    if (!File.Exists(taskpath))
                    {
                        // Default roots: the anchor is Task Settings\Mail Export and the templates
                        // folder is Filter Templates, both inside one fixed folder under the
                        // common documents folder.
                        strAnchorpath = string.Format(@"{0}\{1}\{2}\{3}",
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                            "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");


                        strFilterTemplatepath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Filter Templates");

                    }

                    else
                    {
                        // A malformed settings.xml makes Load throw. The outer catch then logs it
                        // and the method returns false before any folder or file is created.
                        XDocument xDoc = XDocument.Load(taskpath);

                        // Descendants finds AppdataFolder elements at any depth. With several
                        // elements, each pass overwrites both paths, so the last element with a
                        // readable Location wins. With no element, both paths stay empty.
                        IEnumerable<XElement> child = xDoc.Descendants("AppdataFolder");

                        foreach (XElement node in child)
                        {
                            try
                            {
                                // Element returns null when there is no Location child, and
                                // reading Value then throws. The catch logs this, and both paths
                                // keep what an earlier element set, if any. Example: a Location of
                                // X gives the anchor X\Task Settings\Mail Export and the templates
                                // folder X\Filter Templates.
                                strAnchorpath = string.Format(@"{0}\{1}\{2}", node.Element("Location").Value, "Task Settings", "Mail Export");

                                strFilterTemplatepath = string.Format(@"{0}\{1}", node.Element("Location").Value, "Filter Templates");

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }

                    // An empty anchor path makes CreateDirectory throw. The outer catch then logs
                    // it and the method returns false without writing anything.
                    if (!Directory.Exists(strAnchorpath  ))
                    {
                        Directory.CreateDirectory(strAnchorpath  );
                    }

                    // templateName stays empty unless a search query name is set. It later names
                    // the destination folder for the copy of ItemConditions.xml.
                    string templateName = string.Empty;

                    // This block runs before the task name is checked. The template folders are
                    // therefore created even when the dialog then rejects the name as empty or
                    // taken.
                    if (SearchQueryName != "")
                    {
                        templateName = this.SearchQueryName;

                        if (!Directory.Exists(strFilterTemplatepath))
                        {
                            Directory.CreateDirectory(strFilterTemplatepath);
                        }

                        // The per-template folder is named straight from SearchQueryName.
                        // ItemConditions.xml is copied into it at the end of the item conditions
                        // step.
                        if (!Directory.Exists(string.Format(@"{0}\{1}", strFilterTemplatepath, templateName)))
                        {
                            Directory.CreateDirectory(string.Format(@"{0}\{1}", strFilterTemplatepath, templateName));
                        }
                    }

             // A name made only of spaces trims to empty and counts as empty. The warning is shown
             // and false is returned, but any folders created above stay on disk.
             if(txtTaskName.Text.Trim () ==string .Empty )
                    {
                        validTask =false ;
                        MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    else if (taskExists(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim())) && this.isEditMode == false)
                    {
                        validTask =false ;
                        MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }



                    else
                    {
                        // The properties table holds a single row that describes the task. Columns
                        // added by name alone are string columns. The booleans and LogicalOperator
                        // values assigned below are therefore stored as text, such as True or Or.
                        System.Data.DataTable dtTaskProperties = new DataTable("TaskProperties");

                        dtTaskProperties.Columns.Add("OnlineUserName");
                        dtTaskProperties.Columns.Add("ItemFilterSettings");
                        dtTaskProperties.Columns.Add("CreateTimeStampFolder");
                        dtTaskProperties.Columns.Add("SelectedFolderOption");
                        dtTaskProperties.Columns.Add("TemplateName");
                        dtTaskProperties.Columns.Add("FolderTimeStamp");
                        dtTaskProperties.Columns.Add("ExportLocation");
                        dtTaskProperties.Columns.Add("ExportFolderName");
                        dtTaskProperties.Columns.Add("ExportFileName");
                        dtTaskProperties.Columns.Add("ExportContactName");
                        dtTaskProperties.Columns.Add("ExportTaskName");
                        dtTaskProperties.Columns.Add("ExportEventName");
                        dtTaskProperties.Columns.Add("FileOverwriteCondition");
                        dtTaskProperties.Columns.Add("ContactOverwriteCondition");
                        dtTaskProperties.Columns.Add("TaskOverwriteCondition");
                        dtTaskProperties.Columns.Add("EventOverwriteCondition");
                        dtTaskProperties.Columns.Add("AttachmentOverwriteCondition");
                        dtTaskProperties.Columns.Add("SaveAttachments");
                        dtTaskProperties.Columns.Add("AttachmentName");
                        dtTaskProperties.Columns.Add("TaskType");
                        dtTaskProperties.Columns.Add("MailBoxType");
                        dtTaskProperties.Columns.Add("PublicFolderOption");
                        dtTaskProperties.Columns.Add("IncludeSubPublicFolders");
                        dtTaskProperties.Columns.Add("ExportType");
                        dtTaskProperties.Columns.Add("DataRangeFilterSettings");
                        dtTaskProperties.Columns.Add("ViewExportLocation");
                        dtTaskProperties.Columns.Add("RunAs");
                        dtTaskProperties.Columns.Add("SaveMetadata");
                        dtTaskProperties.Columns.Add("SelectedTaskType");


                        // Any column not assigned below stays DBNull in the row, and WriteXml
                        // leaves out elements for null values.
                        System.Data.DataRow drTaskProperties = dtTaskProperties.NewRow();

                        // FolderTimeStamp and ViewExportLocation are always false from this
                        // dialog, and RunAs is always empty. CreateTimeStampFolder and
                        // SaveMetadata follow their checkboxes.
                        drTaskProperties["FolderTimeStamp"] = false;
                        drTaskProperties["CreateTimeStampFolder"] = chkTimeStampFolder.Checked;
                        // ItemFilterSettings records And or Or from the allConditions choice.
                        // DataRangeFilterSettings is always Or.
                        drTaskProperties["ItemFilterSettings"] = GetItemFilteringSettings();
                        drTaskProperties["PublicFolderOption"] = PublicFolderOption;
                        drTaskProperties["IncludeSubPublicFolders"] = IncludeSubPublicFolders;
                        drTaskProperties["DataRangeFilterSettings"] = GetDataRangeFilteringSettings();
                        drTaskProperties["ViewExportLocation"] = false;
                        drTaskProperties["SaveMetadata"] = chkSaveMetadata.Checked;
                        drTaskProperties["RunAs"] = string.Empty;

                        // MailBoxType is specific whenever rdoAllMailboxes is unchecked. The
                        // recipient step below makes its own choice, on rdoSpecificMailboxes.
                        if (rdoAllMailboxes.Checked)
                        {
                            drTaskProperties["MailBoxType"] = "all";
                        }
                        else
                        {
                            drTaskProperties["MailBoxType"] = "specific";
                        }

                        // The string comparison is ordinal and case-sensitive. Only the exact text
                        // publicfolders gives extosp. Any other value, null included, gives
                        // msgtosp.
                        if (exchgConnType == "publicfolders")
                        {
                            drTaskProperties["TaskType"] = "extosp";
                        }
                        else
                        {
                            drTaskProperties["TaskType"] = "msgtosp";
                        }
                        drTaskProperties["ExportLocation"] = txtExportLocation.Text.Trim();
                        // ExportFolderName is always the literal text <FolderName>, not a value
                        // taken from the dialog.
                        drTaskProperties["ExportFolderName"] = "<FolderName>";
                        drTaskProperties["ExportFileName"] = txtFileName.Text.Trim();
                        drTaskProperties["ExportContactName"] = txtContactName.Text.Trim();
                        drTaskProperties["ExportTaskName"] = txtTaskItemName.Text.Trim();
                        drTaskProperties["ExportEventName"] = txtEventName.Text.Trim();
                        // Each overwrite condition is skip when the matching skip checkbox is
                        // checked, and rename otherwise.
                        drTaskProperties["FileOverwriteCondition"] = GetConfigFileOverwriteCondition();
                        drTaskProperties["ContactOverwriteCondition"] = GetConfigContactOverwriteCondition();
                        drTaskProperties["TaskOverwriteCondition"] = GetConfigTaskOverwriteCondition();
                        drTaskProperties["EventOverwriteCondition"] = GetConfigEventOverwriteCondition();
                        drTaskProperties["AttachmentOverwriteCondition"] = GetConfigAttachmentOverwriteCondition();
                        drTaskProperties["AttachmentName"] = txtAttachmentName.Text.Trim();
                        drTaskProperties["OnlineUserName"] = this.onlineUsername;
                        drTaskProperties["SaveAttachments"] = chkSaveAttachments.Checked;

                        // Null and empty SearchQueryName both store an empty TemplateName.
                        if (this.SearchQueryName == "" || this.SearchQueryName == null)
                        {
                            drTaskProperties["TemplateName"] = String.Empty;
                        }
                        else
                        {
                            drTaskProperties["TemplateName"] = this.SearchQueryName;
                        }


                        // If neither folder option is checked, SelectedFolderOption stays DBNull
                        // and no SelectedFolders.xml is written below.
                        if (rdofoldertypes.Checked)
                        {
                            drTaskProperties["SelectedFolderOption"] = "foldertypes";
                        }

                        if (rdoavfolders.Checked)
                        {
                            drTaskProperties["SelectedFolderOption"] = "availablefolders";
                        }



                        // ExportType stays DBNull when neither rdoBasicFilter nor rdoAdvancedFilter is checked.
                        if (rdoBasicFilter.Checked)
                        {
                            drTaskProperties["ExportType"] = "incremental";
                        }
                        else if (rdoAdvancedFilter.Checked)
                        {
                            drTaskProperties["ExportType"] = "full";
                        }

                        try
                        {
                            // The empty catch discards any failure of this one assignment, so the
                            // row is still added and written.
                            drTaskProperties["SelectedTaskType"] = "Mail Export";
                        }
                        catch
                        {
                        }

                        // A row from NewRow is detached until it is added. It must be in the table
                        // before WriteXml, or the properties file would hold no row.
                        dtTaskProperties.Rows.Add(drTaskProperties);

                        // The task folder, named from the trimmed task name, receives every file
                        // this method writes. SaveScheduleSettingsXML later adds
                        // ScheduleDetails.xml to the same folder.
                        if (!(Directory.Exists(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim ()))))
                        {
                             Directory.CreateDirectory(string.Format(@"{0}\{1}", strAnchorpath, this.txtTaskName.Text.Trim ()));
                        }

                        // The file name repeats the task name inside its own folder. Example: a
                        // task named Daily is written to anchor\Daily\Daily.xml.
                        dtTaskProperties.WriteXml(strAnchorpath  + @"\" + txtTaskName.Text.Trim () + @"\" + txtTaskName.Text.Trim () + ".xml");

                        if (!Directory.Exists(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim())))
                        {
                            Directory.CreateDirectory(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim()));
                        }

                        // One string column, one row per folder id. The table is written as
                        // SelectedFolders.xml.
                        DataTable dtTaskAutomationItemsOnly = new DataTable("FolderIds");
                        dtTaskAutomationItemsOnly.Columns.Add("FolderId");


                        if (rdofoldertypes.Checked)
                        {
                            try
                            {
                                DataRow drFolderTypes;
                                // Each selected type becomes one row, except others, which expands
                                // into four rows: junk, search, notes and sync. Example: a
                                // selection of inbox and others gives five rows, in the order
                                // inbox, junk, search, notes, sync.
                                foreach (string result in folderTypesSelected)
                                {
                                    if (result != "others")
                                    {
                                        drFolderTypes = dtTaskAutomationItemsOnly.NewRow();
                                        drFolderTypes["FolderId"] = result;
                                        dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);
                                    }
                                    else
                                    {
                                        drFolderTypes = dtTaskAutomationItemsOnly.NewRow();
                                        drFolderTypes["FolderId"] = "junk";
                                        dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);

                                        drFolderTypes = dtTaskAutomationItemsOnly.NewRow();
                                        drFolderTypes["FolderId"] = "search";
                                        dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);

                                        drFolderTypes = dtTaskAutomationItemsOnly.NewRow();
                                        drFolderTypes["FolderId"] = "notes";
                                        dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);

                                        drFolderTypes = dtTaskAutomationItemsOnly.NewRow();
                                        drFolderTypes["FolderId"] = "sync";
                                        dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);

                                    }
                                }

                                // A failure anywhere in this block, the write included, is logged,
                                // and the method goes on to the item conditions.
                                dtTaskAutomationItemsOnly.WriteXml(strAnchorpath  + @"\" + txtTaskName.Text.Trim() + @"\" + "SelectedFolders.xml");
                               
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_FolderTypescreate", ex.Message);
                            }
                        }

                        if (rdoavfolders.Checked)
                        {
                            try
                            {
                                // This path uses txtTaskName.Text untrimmed, while other files use the
                                // trimmed name. A name with leading or trailing spaces therefore
                                // lands in a different folder.
                                dtTaskAutomationItemsOnly = new DataTable("FolderIds");



                                dtTaskAutomationItemsOnly.Columns.Add("FolderId");

                                // Each entry of checkedNodes becomes one row, stored as given with
                                // no expansion. An empty checkedNodes still writes a file with no
                                // rows.
                                foreach (string item in checkedNodes)
                                {
                                    DataRow drFolderTypes = dtTaskAutomationItemsOnly.NewRow();

                                    drFolderTypes["FolderId"] = item;

                                    dtTaskAutomationItemsOnly.Rows.Add(drFolderTypes);
                                }



                                dtTaskAutomationItemsOnly.WriteXml(strAnchorpath  + @"\" + txtTaskName.Text + @"\" + "SelectedFolders.xml");
                               
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation_AvailableFolderscreate", ex.Message);
                            }
                        }
                       

                        try
                        {
                            // The list is serialized even when it is empty, so ItemConditions.xml
                            // is written for every accepted task. Conditions are added in a fixed
                            // order: first the Nemgf rows, then the basic entries, then the rows
                            // of the three later grid loops. That order is the order in the file.
                            ItemMappingList itemMappingList = new ItemMappingList();
                             

                            // Grid rows are only read for the rdoAdvancedFilter choice. A row whose cell is
                            // null throws at ToString. The row is then logged and skipped, which
                            // also covers a blank new-row in the grid.
                            if (rdoAdvancedFilter.Checked)
                            {
                                foreach (DataGridViewRow itemRow in Nemgf.Rows)
                                {
                                    try
                                    {
                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();


                                        // Cells 0 to 3 hold property, condition, value and
                                        // exclude. Boolean.Parse accepts True or False in any
                                        // letter case and throws on any other text, which logs and
                                        // skips the row.
                                        string filterProperty = itemRow.Cells[0].Value.ToString();
                                        string filterCondition = itemRow.Cells[1].Value.ToString();
                                        string filterValueTwo = itemRow.Cells[2].Value.ToString();


                                        Boolean filterExclude = Boolean.Parse(itemRow.Cells[3].Value.ToString());

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                    }
                                }
                            }

                            if (rdoBasicFilter.Checked)
                            {
                                try
                                {
                                    // Created and Modified become two separate conditions. Both
                                    // use the condition text incremental and neither is excluded,
                                    // so each checkbox adds at most one entry.
                                    if (chkCreatedToday.Checked)
                                    {

                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();

                                        string filterProperty = "Created";
                                        string filterCondition = "incremental";
                                        // Date cuts the time to midnight, so the time part is
                                        // always 00:00:00. In this custom format, / and : are
                                        // replaced by the current culture's date and time
                                        // separators.
                                        string filterValueTwo = System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                                        Boolean filterExclude = false;

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }

                                    if (chkModifiedSinceLastRun.Checked)
                                    {

                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();

                                        string filterProperty = "Modified";
                                        string filterCondition = "incremental";
                                        // The value is the same as for Created: today at midnight,
                                        // taken when the task is saved.
                                        string filterValueTwo = System.DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");

                                        Boolean filterExclude = false;

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                }
                            }

                            if (rdoAdvancedFilter.Checked)
                            {
                               
                                // The cells have the same four-cell layout and each row is handled
                                // as in the Nemgf loop. A failing row is logged and skipped while
                                // the remaining rows go on.
                                foreach (DataGridViewRow itemRow in vg.Rows)
                                {
                                    try
                                    {
                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();


                                        string filterProperty = itemRow.Cells[0].Value.ToString();
                                        string filterCondition = itemRow.Cells[1].Value.ToString();
                                        string filterValueTwo = itemRow.Cells[2].Value.ToString();


                                        Boolean filterExclude = Boolean.Parse(itemRow.Cells[3].Value.ToString());

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                    }
                                }

                                // Same layout and per-row handling. A row that fails does not stop
                                // the loop.
                                foreach (DataGridViewRow itemRow in gnfz9.Rows)
                                {
                                    try
                                    {
                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();


                                        string filterProperty = itemRow.Cells[0].Value.ToString();
                                        string filterCondition = itemRow.Cells[1].Value.ToString();
                                        string filterValueTwo = itemRow.Cells[2].Value.ToString();


                                        Boolean filterExclude = Boolean.Parse(itemRow.Cells[3].Value.ToString());

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                    }
                                }

                                // Same layout and per-row handling. This is the last group added
                                // before the list is serialized.
                                foreach (DataGridViewRow itemRow in ZKyqZZ.Rows)
                                {
                                    try
                                    {
                                        ExchangeItemMapping itemContent = new ExchangeItemMapping();



                                        string filterProperty = itemRow.Cells[0].Value.ToString();
                                        string filterCondition = itemRow.Cells[1].Value.ToString();
                                        string filterValueTwo = itemRow.Cells[2].Value.ToString();


                                        Boolean filterExclude = Boolean.Parse(itemRow.Cells[3].Value.ToString());

                                        if (filterProperty != null && filterCondition != null && filterValueTwo != null)
                                        {
                                            itemContent.property = filterProperty;
                                            itemContent.condition = filterCondition;
                                            itemContent.value = filterValueTwo;
                                            itemContent.exclude = filterExclude;

                                            itemMappingList.mappingDetails.Add(itemContent);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", ex.Message);
                                    }
                                }



                            }

                            if (itemMappingList != null)
                            {
                                if (!(Directory.Exists(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim()))))
                                {
                                    Directory.CreateDirectory(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text.Trim()));
                                }

                                // XmlSerializer writes the list's public fields and properties.
                                // The StreamWriter creates ItemConditions.xml or overwrites an
                                // existing one in the task folder.
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ItemMappingList));

                                StreamWriter textWriter = new StreamWriter(strAnchorpath  + @"\" + txtTaskName.Text.Trim() + @"\" + "ItemConditions.xml");

                                xmlSerializer.Serialize(textWriter, itemMappingList);

                                textWriter.Close();

                                // With a search query name set, the file just written is copied
                                // into the template folder. Overwrite is true, so any earlier copy
                                // there is replaced. The copy reads the file from the task folder,
                                // so it must come after Close.
                                if (this.SearchQueryName != "" && this.SearchQueryName != null)
                                {
                                    System.IO.File.Copy(string.Format(@"{0}\{1}\{2}", strAnchorpath, txtTaskName.Text.Trim(), "ItemConditions.xml"),
                                        string.Format(@"{0}\{1}\{2}", strFilterTemplatepath, templateName, "ItemConditions.xml"), true);

                                }
                            }

                          
                        }
                        catch (Exception ex)
                        {
                             ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_itemconditions", ex.Message);
                        }





                        try
                        {
                            // Each recipient becomes one entry. smtpAddress packs the email and a
                            // type with two pipe characters between them.
                            RecipientMappingList itemRecipientMappingList = new RecipientMappingList();

                            // With rdoSpecificMailboxes checked, the recipients come from the list view, including
                            // each row's type. Otherwise every entry in adusers is stored with the
                            // type "USER".
                            if (rdoSpecificMailboxes.Checked)
                            {
                                foreach (ListViewItem itemRow in lvRecipients.Items)
                                {
                                    try
                                    {
                                        RecipientDetails recipientContent = new RecipientDetails();

                                        // SubItems[1] holds the email and SubItems[2] the type,
                                        // and the item's own text is the display name. An item
                                        // with fewer subitems throws ArgumentOutOfRangeException,
                                        // which is logged, and the item is skipped.
                                        string recipientEmail = itemRow.SubItems[1].Text;
                                        string recipientType = itemRow.SubItems[2].Text;
                                        string recipientDisplayName = itemRow.Text;

                                        if (recipientEmail != null  && recipientDisplayName != null)
                                        {
                                            // Example: email text E and type T give the
                                            // smtpAddress E||T.
                                            recipientContent.smtpAddress = string.Format("{0}||{1}", recipientEmail, recipientType);
                                            recipientContent.displayName = recipientDisplayName;

                                            itemRecipientMappingList.mappingDetails.Add(recipientContent);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Entries of adusers with a null Email or Name are skipped without
                                // a log entry. Every other entry is stored with the type USER, for
                                // example E||USER.
                                foreach (ADUserDetails userdetails in this.adusers)
                                {
                                    try
                                    {
                                        RecipientDetails recipientContent = new RecipientDetails();

                                        string recipientEmail = userdetails.Email;
                                        string recipientDisplayName = userdetails.Name;

                                        if (recipientEmail != null && recipientDisplayName != null)
                                        {
                                            recipientContent.smtpAddress = string.Format("{0}||{1}", recipientEmail, "USER");
                                            recipientContent.displayName = recipientDisplayName;

                                            itemRecipientMappingList.mappingDetails.Add(recipientContent);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", ex.Message);
                                    }
                                }
                            }

                            if (itemRecipientMappingList != null)
                            {
                                if (!(Directory.Exists(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text))))
                                {
                                    Directory.CreateDirectory(string.Format(@"{0}\{1}", strAnchorpath, txtTaskName.Text));
                                }

                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(RecipientMappingList));

                                // Recipients.xml is written even when no recipient was added, so
                                // an empty list is serialized.
                                StreamWriter textWriter = new StreamWriter(strAnchorpath  + @"\" + txtTaskName.Text + @"\" + "Recipients.xml");

                                xmlSerializer.Serialize(textWriter, itemRecipientMappingList);

                                textWriter.Close();
                            }
                        
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_recdetails", ex.Message);
                        }
                        
                       
                        #region TaskRunner


                        // This line is reached after all the file steps, whatever their own logged
                        // failures. The log text uses the untrimmed task name.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");
                    }
                        #endregion
                
            }
            catch (Exception ex)
            {
                // Any exception that no inner handler caught ends here. Examples are loading
                // settings.xml, creating the anchor or template folders, and writing the
                // properties file. The method returns false, and files after the failing step are
                // not written.
                validTask = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", ex.Message);
            }

            return validTask ;
        }

        /// <summary>
        /// Finds the task settings root in the same way as TaskScheduler and has the settings
        /// object write ScheduleDetails.xml into the task folder. Only the anchor is resolved,
        /// because filter templates play no part here. Failures are logged here and not rethrown,
        /// so CreateSchedule does not set scheduleFailed for them.
        /// </summary>
        private void SaveScheduleSettingsXML(ScheduleTaskSettings s)
        {
            try
            {
                string strTaskPath = string.Empty;

                 string strScheduleTaskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                    if (!Directory.Exists(strScheduleTaskPath))
                    {
                        Directory.CreateDirectory(strScheduleTaskPath);
                    }

                    string taskpath = string.Format(@"{0}\settings.xml", strScheduleTaskPath);

                    if (!File.Exists(taskpath))
                    {
                        strTaskPath = string.Format(@"{0}\{1}\{2}\{3}",
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                            "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");                      

                    }

                    else
                    {
                        XDocument xDoc = XDocument.Load(taskpath);

                        IEnumerable<XElement> child = xDoc.Descendants("AppdataFolder");

                        // As in TaskScheduler, the last AppdataFolder element with a readable
                        // Location wins. With no such element, strTaskPath stays empty.
                        foreach (XElement node in child)
                        {
                            try
                            {
                                strTaskPath = string.Format(@"{0}\{1}\{2}", node.Element("Location").Value, "Task Settings", "Mail Export");                                 

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }



                // The folder is named from the trimmed task name. This matches the folder
                // TaskScheduler creates for the same name, so ScheduleDetails.xml lands next to
                // the task's other files.
                s.SaveTaskSettingsToXMLFile(strTaskPath  + @"\" + txtTaskName.Text.Trim () + @"\" + "ScheduleDetails.xml");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Always Or, whatever the controls say. The value is stored as the task's
        /// DataRangeFilterSettings.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.LogicalOperator GetDataRangeFilteringSettings()
        {
            return Microsoft.Exchange.WebServices.Data.LogicalOperator.Or;
        }

        /// <summary>
        /// allConditions picks AND, meaning every item condition must match. Otherwise any one condition
        /// is enough.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.LogicalOperator GetItemFilteringSettings()
         {
             if (allConditions.Checked)
                 return Microsoft.Exchange.WebServices.Data.LogicalOperator.And;
             else
                 return Microsoft.Exchange.WebServices.Data.LogicalOperator.Or;
         }

        /// <summary>
        /// Maps the frequency text to a run type. Unknown text falls back to Daily. A monthly
        /// schedule becomes Monthly or OnDate depending on rdoDayOfMonth.
        /// </summary>
        private ScheduleTaskRunType GetScheduleTaskType()
        {
            // Daily is the starting value, so unmatched text and a caught exception both give
            // Daily. Matching is exact and case-sensitive: daily in lower case also gives Daily
            // only through this default.
            ScheduleTaskRunType scheduleTaskRunType = ScheduleTaskRunType.Daily;
            try
            {
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        scheduleTaskRunType = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        scheduleTaskRunType = ScheduleTaskRunType.Once;                                            
                        break;
                    case "Weekly":
                        scheduleTaskRunType = ScheduleTaskRunType.Weekly;
                        break;
                    case "Monthly":
                        // Example: Monthly with rdoDayOfMonth checked gives Monthly. Monthly with
                        // it unchecked gives OnDate.
                        if (rdoDayOfMonth.Checked)
                        {
                            scheduleTaskRunType = ScheduleTaskRunType.Monthly;
                        }
                        else
                        {
                            scheduleTaskRunType = ScheduleTaskRunType.OnDate;
                        }
                        break;
                    case "At System startup":
                        scheduleTaskRunType = ScheduleTaskRunType.OnSystemStartUp;
                        break;
                    case "At Logon":
                        scheduleTaskRunType = ScheduleTaskRunType.OnLogon;
                        break;
                    case "When idle":
                        scheduleTaskRunType = ScheduleTaskRunType.OnIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "GetScheduleTaskType", ex.Message);
            }
            return scheduleTaskRunType;
        }

        /// <summary>
        /// Builds a scheduler entry that runs TaskRunner.exe from the application folder, with the
        /// quoted task name as its only argument. It then saves the entry and its XML copy.
        /// Failures are logged and set scheduleFailed.
        /// </summary>
        private void CreateSchedule(string strScheduleName, string strUserName, string strPassword)
        {
            // The settings object gathers the name, the credentials, one action and one trigger
            // before SaveSettings is called.
            ScheduleTaskSettings ts = new ScheduleTaskSettings();
            try
            {
                string str = null;
                ts.ScheduleTaskName = strScheduleName;
                ts.UserName = strUserName;
                ts.Password = strPassword;
                ts.EnableSchedule = true;

                ScheduleTaskAction ta = new ScheduleTaskAction();

               

                
                    string strtask =MailSuite.Support.Common.DoubleQuoted(strScheduleName );;

                 

                   

                  // Quoting keeps a task name that contains spaces as a single command-line
                  // argument to TaskRunner.exe.
                  ta.ScheduleTaskRunnerArguments = strtask;
                    // StartupPath is the folder of the running executable. The scheduled run
                    // starts the TaskRunner.exe that sits beside it.
                    ta.ScheduleTaskRunnerAbsolutePath = Application.StartupPath  + "\\TaskRunner.exe";
               



                ts.Actions = new List<ScheduleTaskAction>();
                ts.Actions.Add(ta);

                // A single trigger is built. Which of its fields are set depends on the run type
                // chosen below.
                ScheduleTrigger t = new ScheduleTrigger();
                t.EnableSchedule = true;

                // The run type is read again from the controls at this point, so it reflects the
                // dialog as it is when the schedule is created.
                switch (GetScheduleTaskType())
                {
                    case ScheduleTaskRunType.Daily:
                        t.ScheduleRunType = ScheduleTaskRunType.Daily;

                        // The day interval comes from the text form of numDays. The start comes
                        // from the full value of startTimePicker, date and time included.
                        t.DaysInterval = int.Parse(numDays.Value.ToString());
                        t.StartDateTime = startTimePicker.Value;

                        break;
                    case ScheduleTaskRunType.Weekly:
                        t.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        t.StartDateTime = startTimePicker.Value;
                        t.WeeksInterval = int.Parse(numWeeks.Value.ToString());

                        str = string.Empty;
                        // The checked days are joined with " | " between them, and the separator
                        // is added only once str is no longer empty. Example: Monday and Friday
                        // checked give Monday | Friday, which is stored as MONDAY | FRIDAY.
                        str = (chkSunday.Checked) ? "Sunday" : "";
                        str += (chkMonday.Checked) ? (str != string.Empty ? " | " : "") + "Monday" : "";
                        str += (chkTuesday.Checked) ? (str != string.Empty ? " | " : "") + "Tuesday" : "";
                        str += (chkWednesday.Checked) ? (str != string.Empty ? " | " : "") + "Wednesday" : "";
                        str += (chkThursday.Checked) ? (str != string.Empty ? " | " : "") + "Thursday" : "";
                        str += (chkFriday.Checked) ? (str != string.Empty ? " | " : "") + "Friday" : "";
                        str += (chkSaturday.Checked) ? (str != string.Empty ? " | " : "") + "Saturday" : "";

                        // With no day checked, a warning is shown and nothing is saved. The same
                        // holds for months below.
                        if (string.IsNullOrEmpty(str))
                        {
                            // This early return comes before the edit-mode deletion below. An
                            // invalid weekly or monthly edit therefore leaves the existing
                            // scheduled task as it was.
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.",
                                "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleFailed = true;
                            return;
                        }
                        else
                        {
                            t.SelectedWeekDays = str.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.Monthly:
                        t.ScheduleRunType = ScheduleTaskRunType.Monthly;
                        // DaysOfMonth holds the text form of numDayOfMonth. The months come as
                        // given from the selectedMonths field.
                        t.DaysOfMonth = numDayOfMonth.Value.ToString();
                        t.StartDateTime = startTimePicker.Value;

                        if (string.IsNullOrEmpty(selectedMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.",
                                "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            scheduleFailed = true;
                            return;
                        }
                        else
                        {                            
                            t.SelectedMonths = selectedMonths;
                        }
                        break;
                    case ScheduleTaskRunType.Once:
                        t.ScheduleRunType = ScheduleTaskRunType.Once;

                        str = string.Empty;
                        // The date part of runOnceDatePicker and the time part of startTimePicker
                        // are joined as text and parsed back in the same culture. Seconds are lost
                        // wherever the culture's short time pattern leaves them out.
                        str = runOnceDatePicker.Value.ToShortDateString() + " " + startTimePicker.Value.ToShortTimeString();
                        t.StartDateTime = Convert.ToDateTime(str, CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.OnSystemStartUp:
                        t.ScheduleRunType = ScheduleTaskRunType.OnSystemStartUp;
                        break;
                    case ScheduleTaskRunType.OnLogon:
                        t.ScheduleRunType = ScheduleTaskRunType.OnLogon;
                        break;
                    case ScheduleTaskRunType.OnIdle:
                        t.ScheduleRunType = ScheduleTaskRunType.OnIdle;
                        t.StartDateTime = startTimePicker.Value;
                        // int.Parse throws on non-numeric idle text. The outer catch then logs it
                        // and sets scheduleFailed, and no task is saved.
                        t.IdleInterval = int.Parse(txtIdleMinutes.Text.ToString());
                        // The idle setting goes to both the trigger, as a whole number of minutes,
                        // and the settings object, as text. Example: txtIdleMinutes 10 gives
                        // IdleInterval 10 and the text 10 Minutes.
                        ts.IsRunOnIdleOnly = true;
                        ts.IdleInterval = txtIdleMinutes.Text.ToString() + " Minutes";
                        break;
                }

                if(this .isEditMode   )
                {
                    // In edit mode the scheduled task with the same name is deleted first, so the
                    // save below creates it again. If DeleteTask throws, the outer catch logs it
                    // and sets scheduleFailed, and nothing new is saved.
                    ts.DeleteTask (ts.ScheduleTaskName );

                }

                try
                {
                    string strError = string.Empty;
                    // A new list is made, so the settings object carries exactly this one trigger.
                    ts.Triggers = new List<ScheduleTrigger>();
                    ts.Triggers.Add(t);
                    // The XML copy is written only after SaveSettings returns. An exception from
                    // SaveSettings sets scheduleFailed and skips the XML write. An error returned in
                    // strError is not checked.
                    ts.SaveSettings(ref strError);
             
                    SaveScheduleSettingsXML(ts);
                }
                catch (Exception ex)
                {
                    scheduleFailed = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Failures before the save, such as an int.Parse in one of the trigger cases, end
                // here and set scheduleFailed.
                scheduleFailed = true;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }

        public bool taskExists(string filePath)
        {
            // Only a directory counts. A file at the same path gives false, and so does an empty
            // path.
            if(Directory.Exists (filePath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The five overwrite-condition methods follow one rule: a checked skip box gives skip, and
        /// an unchecked one gives rename. The text goes straight into the matching column of the
        /// task properties.
        /// </summary>
        string GetConfigFileOverwriteCondition()
        {
            if (skipFiles.Checked)
                return "skip";
            else
                return "rename";
        }

        string GetConfigContactOverwriteCondition()
        {
            if (skipContacts.Checked)
                return "skip";
            else
                return "rename";
        }

        string GetConfigTaskOverwriteCondition()
        {
            if (skipTasks.Checked)
                return "skip";
            else
                return "rename";
        }

        string GetConfigEventOverwriteCondition()
        {
            if (skipEvents.Checked)
                return "skip";
            else
                return "rename";
        }
        string GetConfigAttachmentOverwriteCondition()
        {
            if (skipAttachments.Checked)
                return "skip";
            else
                return "rename";
        }

        private void StartProcesss(object sender, EventArgs e)
        {
            // Starts TaskRunner.exe at a fixed absolute path with the fixed argument mailtasknew,
            // not the copy beside the executable that CreateSchedule schedules.
            System.Diagnostics.Process.Start("C:\\Projects 2013\\ConnectorX\\Development\\F1\\MailArchiver\\TaskRunner\\bin\\Debug\\TaskRunner.exe", "mailtasknew");
        }
    }
}
