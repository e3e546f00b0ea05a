/*
 * Builds an export-to-PST task from the form's controls and saves it as files in a per-task
 * folder, then registers a schedule that runs it later. CreateScheduledTask finds the settings
 * root, either from the AppdataFolder/Location entries in a machine-wide settings.xml or from
 * fixed CommonDocuments folders. It checks the task name, then writes <name>.xml,
 * SelectedFolders.xml, ItemConditions.xml and Recipients.xml into <root>\Task Settings\Mail
 * Export\<name>. CreateSchedule turns the schedule controls, through GetScheduleTaskType, into one
 * trigger and one runner action, saves them with the scheduling library, and then calls
 * SScheduleTaskXml. That method repeats the folder lookup and adds ScheduleDetails.xml to the same
 * task folder, which only CreateScheduledTask creates. The methods share state through form fields
 * such as isEditMode, SearchQueryName and isErrorWhileSavingUserDetails, and the tree handlers at
 * the end pass a node's check state down to all its descendants.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using MailArchiver;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;

namespace MailExport
{
    public partial class FrmNewExportToPst : Form
    {
        /// <summary>
        /// Checks the task name first and writes files only when it passes. The folder-list,
        /// item-condition and recipient sections each catch and log their own failures, so a
        /// failure in any of them still leaves the result true and the remaining sections still
        /// run.
        /// </summary>
        private bool CreateScheduledTask()
        {
            bool valid = true;
            try
            {
                // The CSV path is stored only when txtSaveCsv is checked. Otherwise CsvPath is an
                // empty string and SaveFromCsv is false.
                string csv = string.Empty;
                if (txtSaveCsv.Checked)
                {
                    csv = txtCsv.Text;
                }
                string appdataFolderPath = string.Empty;
                string searchQueryPath = string.Empty;
                // Root of the shared settings.xml, under the machine-wide CommonApplicationData
                // folder. It is created if missing, even though only the settings file inside it
                // is read here.
                string appDataRoot = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appDataRoot))
                {
                    Directory.CreateDirectory(appDataRoot);
                }
                string mainSettingsPath = string.Format(@"{0}\settings.xml", appDataRoot);
                // Without settings.xml, task settings and filter templates fall back to fixed
                // folders under the common documents folder.
                if (!File.Exists(mainSettingsPath))
                {
                    appdataFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Pelvera Office 365 Management Suite", @"Task Settings", @"Mail Export");
                    searchQueryPath = string.Format(@"{0}\{1}\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Pelvera Office 365 Management Suite", @"Filter Templates");
                }
                else
                {
                    // Every AppdataFolder element is visited and each one overwrites both paths,
                    // so the last element with a Location child wins. An element without Location
                    // throws inside the try, is logged, and leaves the earlier values. If no
                    // element gives a path, appdataFolderPath stays empty, and the CreateDirectory
                    // call below throws ArgumentException, which the outer handler turns into a
                    // false result.
                    XDocument xdoc = XDocument.Load(mainSettingsPath);
                    IEnumerable<XElement> ae = xdoc.Descendants("AppdataFolder");
                    foreach (XElement ele in ae)
                    {
                        try
                        {

                            appdataFolderPath = string.Format(@"{0}\{1}\{2}", ele.Element("Location").Value, @"Task Settings", @"Mail Export");
                            searchQueryPath = string.Format(@"{0}\{1}", ele.Element("Location").Value, @"Filter Templates");
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exception.Message);
                        }
                    }
                }
                // This folder is the parent of one subfolder per task, and the duplicate-name
                // check below looks for a subfolder here.
                if (!Directory.Exists(appdataFolderPath))
                {
                    Directory.CreateDirectory(appdataFolderPath);
                }
                // A non-empty SearchQueryName marks the filter as a saved search. A folder of that
                // name is prepared under the templates path so that ItemConditions.xml can be
                // copied into it further down.
                string searchQueryName = string.Empty;
                if (this.SearchQueryName != "")
                {
                    searchQueryName = this.SearchQueryName;
                    if (!Directory.Exists(searchQueryPath))
                    {
                        Directory.CreateDirectory(searchQueryPath);
                    }
                    if (!Directory.Exists(string.Format(@"{0}\{1}", searchQueryPath, searchQueryName)))
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\{1}", searchQueryPath, searchQueryName));
                    }
                }
                // Trimming makes a name of only spaces count as empty, and the trimmed name is
                // what the duplicate check looks up.
                if (txtTaskName.Text.Trim() == string.Empty)
                {
                    valid = false;
                    MessageBox.Show(@"Task name cannot be empty", @"Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (this.taskExists(string.Format("{0}\\{1}", appdataFolderPath, txtTaskName.Text.Trim())) && !this.isEditMode)
                {
                    // A task counts as existing when its folder exists (see taskExists). In edit
                    // mode this check is skipped, so saving again overwrites the files in the
                    // existing folder.
                    valid = false;
                    MessageBox.Show("Task with the same name already exists. Create a task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // The task's properties go into a single-row table named TaskProperties that
                    // is written out as XML. Columns added by name alone are string columns, so
                    // the booleans and LogicalOperator values assigned below are stored as their
                    // text, for example True or Or.
                    DataTable dt = new DataTable("TaskProperties");
                    dt.Columns.Add("OnlineUserName");
                    dt.Columns.Add("ItemFilterSettings");
                    dt.Columns.Add("CreateTimeStampFolder");
                    dt.Columns.Add("SelectedFolderOption");
                    dt.Columns.Add("TemplateName");
                    dt.Columns.Add("FolderTimeStamp");
                    dt.Columns.Add("ExportLocation");
                    dt.Columns.Add("ExportFolderName");
                    dt.Columns.Add("ExportFileName");
                    dt.Columns.Add("ExportContactName");
                    dt.Columns.Add("ExportTaskName");
                    dt.Columns.Add("ExportEventName");
                    dt.Columns.Add("FileOverwriteCondition");
                    dt.Columns.Add("ContactOverwriteCondition");
                    dt.Columns.Add("TaskOverwriteCondition");
                    dt.Columns.Add("EventOverwriteCondition");
                    dt.Columns.Add("AttachmentOverwriteCondition");
                    dt.Columns.Add("SaveAttachments");
                    dt.Columns.Add("AttachmentName");
                    dt.Columns.Add("TaskType");

                    dt.Columns.Add("MailBoxType");
                    dt.Columns.Add("PublicFolderOption");
                    dt.Columns.Add("IncludeSubPublicFolders");

                    dt.Columns.Add("ExportType");

                    dt.Columns.Add("DataRangeFilterSettings");
                    dt.Columns.Add("ViewExportLocation");
                    dt.Columns.Add("RunAs");
                    dt.Columns.Add("SaveMetadata");
                    dt.Columns.Add("SelectedTaskType");
                    dt.Columns.Add("CsvPath");
                    dt.Columns.Add("SaveFromCsv");
                    // Several properties are fixed values rather than read from controls:
                    // FolderTimeStamp, ViewExportLocation, SaveMetadata and SaveAttachments are
                    // false, and RunAs is empty.
                    DataRow dr = dt.NewRow();
                    dr["FolderTimeStamp"] = false;
                    dr["CsvPath"] = csv;
                    dr["SaveFromCsv"] = txtSaveCsv.Checked;
                    dr["CreateTimeStampFolder"] = chkCreateNewExportFolder.Checked;
                    // GetBasicFilterSettings gives And when radOptionAll is checked and Or
                    // otherwise. GetAdvancedFilterSettings always gives Or.
                    dr["ItemFilterSettings"] = GetBasicFilterSettings();
                    dr["PublicFolderOption"] = this.PublicFolderOption;
                    dr["IncludeSubPublicFolders"] = this.IncludeSubPublicFolders;

                    dr["DataRangeFilterSettings"] = GetAdvancedFilterSettings();
                    dr["ViewExportLocation"] = false;
                    dr["SaveMetadata"] = false;
                    dr["RunAs"] = string.Empty;
                    if (radTaskAllMailbox.Checked)
                        dr["MailBoxType"] = "all";
                    else
                        dr["MailBoxType"] = "specific";
                    // Only the exact text publicfolders gives the publictopst task type. Anything
                    // else, including null, gives msgtopst.
                    if (this.exchgConnType == "publicfolders")
                        dr["TaskType"] = "publictopst";
                    else
                        dr["TaskType"] = "msgtopst";

                    dr["ExportLocation"] = txtExportLocation.Text.Trim();
                    // ExportFolderName is stored as the literal token shown, not as a resolved
                    // name. The per-item name columns and AttachmentName are stored as empty
                    // strings.
                    dr["ExportFolderName"] = "<FolderName>";
                    dr["ExportFileName"] = "";
                    dr["ExportContactName"] = "";
                    dr["ExportTaskName"] = "";
                    dr["ExportEventName"] = "";
                    // Each overwrite column is filled from its own helper method further down,
                    // none of which reads a control.
                    dr["FileOverwriteCondition"] = FileOverwriteCondition();
                    dr["ContactOverwriteCondition"] = ContactOverwriteCondition();
                    dr["TaskOverwriteCondition"] = TaskOverwriteCondition();
                    dr["EventOverwriteCondition"] = EventOverwriteCondition();
                    dr["AttachmentOverwriteCondition"] = AttachmentOverwriteCondition();
                    dr["AttachmentName"] = "";
                    dr["OnlineUserName"] = onlineUsername;

                    dr["SaveAttachments"] = false;
                    // Null and empty SearchQueryName both store an empty TemplateName.
                    if (SearchQueryName == "" || SearchQueryName == null)
                    {
                        dr["TemplateName"] = string.Empty;
                    }
                    else
                    {
                        dr["TemplateName"] = SearchQueryName;
                    }
                    
                    // The two folder-option radios are tested separately. If neither is checked,
                    // the column stays DBNull, and WriteXml leaves it out of the file instead of
                    // writing it empty. ExportType below behaves the same way when neither export
                    // radio is checked.
                    if (rdofoldertypes.Checked)
                        dr["SelectedFolderOption"] = "foldertypes";
                    if (rdoavfolders.Checked)
                        dr["SelectedFolderOption"] = "availablefolders";
                    

                    if (radIncrementalExportOption.Checked)
                        dr["ExportType"] = "incremental";
                    else if (radFullExportOption.Checked)
                        dr["ExportType"] = "full";
                    try
                    {
                        // SelectedTaskType is always the text Mail Export for tasks saved from
                        // this form.
                        dr["SelectedTaskType"] = "Mail Export";

                    }
                    catch { }
                    
                    
                    // The row is added only after every assignment. The task folder is then
                    // created and the properties are written as <name>\<name>.xml inside it.
                    dt.Rows.Add(dr);
                    if (!Directory.Exists(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim()));
                    }
                    // WriteXml without a schema writes only the data: one TaskProperties element
                    // with a child for each non-null column. An existing file of that name is
                    // replaced.
                    dt.WriteXml(appdataFolderPath + @"\" + txtTaskName.Text.Trim() + @"\" + txtTaskName.Text.Trim() + ".xml");

                    //Write the foldertypes here
                    if (!Directory.Exists(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim())))
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim()));
                    }
                    // The folder list is a one-column FolderIds table. Whichever radio is checked
                    // decides how it is filled, and both branches write the same
                    // SelectedFolders.xml.
                    DataTable folderTable = new DataTable("FolderIds");
                    folderTable.Columns.Add("FolderId");
                    DataRow folderRow;
                    //for Folder Types
                    if (rdofoldertypes.Checked)
                    {
                        try
                        {
                            // Each selected type becomes one row, with two expansions: dumpster
                            // also adds dumpsterhard, and others is replaced by the four rows
                            // junk, search, notes and sync. Selecting dumpster and others
                            // therefore writes six rows.
                            foreach (string folderType in folderTypesSelected)
                            {
                                if (folderType != "others")
                                {
                                    folderRow = folderTable.NewRow();
                                    folderRow["FolderId"] = folderType;
                                    folderTable.Rows.Add(folderRow);
                                    if (folderType == "dumpster")
                                    {
                                        folderRow = folderTable.NewRow();
                                        folderRow["FolderId"] = "dumpsterhard";
                                        folderTable.Rows.Add(folderRow);
                                    }
                                }
                                else //for others selected all other folder ids will be written into data file
                                {
                                    folderRow = folderTable.NewRow();
                                    folderRow["FolderId"] = "junk";
                                    folderTable.Rows.Add(folderRow);
                                    folderRow = folderTable.NewRow();
                                    folderRow["FolderId"] = "search";
                                    folderTable.Rows.Add(folderRow);
                                    folderRow = folderTable.NewRow();
                                    folderRow["FolderId"] = "notes";
                                    folderTable.Rows.Add(folderRow);
                                    folderRow = folderTable.NewRow();
                                    folderRow["FolderId"] = "sync";
                                    folderTable.Rows.Add(folderRow);
                                }
                            }
                            folderTable.WriteXml(appdataFolderPath + @"\" + txtTaskName.Text.Trim() + @"\" + "SelectedFolders.xml");
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_FolderTypescreate", exception.Message);
                        }
                    }
                    //for Available Public Folders
                    if (rdoavfolders.Checked)
                    {
                        try
                        {
                            // The table is rebuilt here so that no rows from the folder-types
                            // branch carry over. Each id in checkedNodes becomes one row, in list
                            // order, and an empty list writes a file with no FolderId rows.
                            folderTable = new DataTable("FolderIds");
                            folderTable.Columns.Add("FolderId");
                            foreach (string folderId in checkedNodes)
                            {
                                folderRow = folderTable.NewRow();
                                folderRow["FolderId"] = folderId;
                                folderTable.Rows.Add(folderRow);
                            }
                            folderTable.WriteXml(appdataFolderPath + @"\" + txtTaskName.Text + @"\" + "SelectedFolders.xml");
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation_AvailableFolderscreate", exception.Message);
                        }
                    }
                    try
                    {
                        // Every condition from the grids and checkboxes goes into one
                        // ItemMappingList, which is serialized to ItemConditions.xml. A full
                        // export reads the grids in the order dataGridViewX1, X2, X3, X4. An
                        // incremental export adds only the Created and Modified entries.
                        ItemMappingList itemMapping = new ItemMappingList();

                        if (radFullExportOption.Checked)
                        {
                            // Cells 0 to 2 of each row give the property, condition and value, and
                            // cell 3 gives exclude, which bool.Parse accepts only as True or False
                            // in any letter case. A null cell throws on ToString and any other
                            // text throws in bool.Parse. Either way only that row is logged and
                            // skipped.
                            foreach (DataGridViewRow row in dataGridViewX1.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = row.Cells[0].Value.ToString();
                                    String condition = row.Cells[1].Value.ToString();
                                    String value = row.Cells[2].Value.ToString();
                                    bool exclude = bool.Parse(row.Cells[3].Value.ToString());
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", exc.Message);
                                }
                            }
                        }
                        if (radIncrementalExportOption.Checked)
                        {
                            try
                            {
                                // The incremental value is today's date at midnight:
                                // DateTime.Now.Date drops the time, so the time part always reads
                                // 00:00:00. The / and : in the format are replaced by the current
                                // culture's date and time separators, so the stored text depends
                                // on the machine's culture.
                                if (chkCreated.Checked)
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = "Created";
                                    String condition = "incremental";
                                    String value = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                                    bool exclude = false;
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                                // Modified is added independently of Created. With both boxes
                                // checked the list gets two entries with the same value; with
                                // neither, this branch adds nothing.
                                if (chkLastModified.Checked)
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = "Modified";
                                    String condition = "incremental";
                                    String value = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                                    bool exclude = false;
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                            }

                            catch (Exception exc)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", exc.Message);
                            }
                        }
                        if (radFullExportOption.Checked)
                        {
                            // The remaining three grids follow the same cell layout and the same
                            // per-row skip-and-log rule as dataGridViewX1, and their rows are
                            // appended after its rows.
                            foreach (DataGridViewRow row in dataGridViewX2.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = row.Cells[0].Value.ToString();
                                    String condition = row.Cells[1].Value.ToString();
                                    String value = row.Cells[2].Value.ToString();
                                    bool exclude = bool.Parse(row.Cells[3].Value.ToString());
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", exc.Message);
                                }
                            }
                            foreach (DataGridViewRow row in dataGridViewX3.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = row.Cells[0].Value.ToString();
                                    String condition = row.Cells[1].Value.ToString();
                                    String value = row.Cells[2].Value.ToString();
                                    bool exclude = bool.Parse(row.Cells[3].Value.ToString());
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", exc.Message);
                                }
                            }
                            foreach (DataGridViewRow row in dataGridViewX4.Rows)
                            {
                                try
                                {
                                    ExchangeItemMapping mapping = new ExchangeItemMapping();
                                    String property = row.Cells[0].Value.ToString();
                                    String condition = row.Cells[1].Value.ToString();
                                    String value = row.Cells[2].Value.ToString();
                                    bool exclude = bool.Parse(row.Cells[3].Value.ToString());
                                    if (property != null && condition != null && value != null)
                                    {
                                        mapping.property = property;
                                        mapping.condition = condition;
                                        mapping.value = value;
                                        mapping.exclude = exclude;
                                        itemMapping.mappingDetails.Add(mapping);
                                    }
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "temptaskcreation()_lvBasic.Items", exc.Message);
                                }
                            }
                        }
                        // This block runs whenever it is reached, so a task with no conditions
                        // still gets an ItemConditions.xml holding a list with no mapping entries.
                        if (itemMapping != null)
                        {
                            if (!Directory.Exists(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim())))
                            {
                                Directory.CreateDirectory(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text.Trim()));
                            }
                            XmlSerializer serial = new XmlSerializer(typeof(ItemMappingList));
                            // The StreamWriter replaces any existing file. Close flushes it, so
                            // the File.Copy below reads the complete file.
                            StreamWriter writer = new StreamWriter(appdataFolderPath + @"\" + txtTaskName.Text.Trim() + @"\" + "ItemConditions.xml");
                            serial.Serialize(writer, itemMapping);
                            writer.Close();

                            //if it is a saved search then copy the itemconditions.xml file to search query folder
                            if (SearchQueryName != "" && SearchQueryName != null)
                            {
                                // For a saved search, the conditions just written are copied to
                                // <templates>\<query>\ItemConditions.xml. Passing true as the last
                                // argument overwrites an earlier copy instead of throwing.
                                File.Copy(string.Format(@"{0}\{1}\{2}", appdataFolderPath, txtTaskName.Text.Trim(), "ItemConditions.xml"), string.Format(@"{0}\{1}\{2}", searchQueryPath, searchQueryName, "ItemConditions.xml"), true);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_itemconditions", exc.Message);
                    }
                    try
                    {
                        //User Details
                        if (chkRecipientSelection.Checked)
                        {
                            // Recipients are saved only when chkRecipientSelection is checked.
                            // Otherwise this method writes no Recipients.xml, and a file left by
                            // an earlier save of the same task stays in the folder.
                            RecipientMappingList recipientMapping = new RecipientMappingList();
                            if (radTaskFilterUsers.Checked)  //if condition to differ selected user accounts and filterd users        
                            {
                                // For filtered users, the item text is the display name, subitem 1
                                // is the address and subitem 2 is the type. They are stored as
                                // address||type, for example <address>||USER. An item with fewer
                                // than three subitems throws, is logged and skipped.
                                foreach (ListViewItem lvi in lstFilteredUsers.Items)
                                {
                                    try
                                    {
                                        RecipientDetails recipient = new RecipientDetails();
                                        String email = lvi.SubItems[1].Text;
                                        String type = lvi.SubItems[2].Text;
                                        String displayName = lvi.Text;
                                        if (email != null && displayName != null)
                                        {
                                            recipient.smtpAddress = string.Format(@"{0}||{1}", email, type);
                                            recipient.displayName = displayName;
                                            recipientMapping.mappingDetails.Add(recipient);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", exc.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise the adusers collection is used and every entry gets
                                // the type USER. An entry with a null Email or Name is left out
                                // without being logged.
                                foreach (ADUserDetails item in adusers)
                                {
                                    try
                                    {
                                        RecipientDetails recipient = new RecipientDetails();
                                        String email = item.Email;
                                        String displayName = item.Name;
                                        if (email != null && displayName != null)
                                        {
                                            recipient.smtpAddress = string.Format(@"{0}||{1}", email, "USER");
                                            recipient.displayName = displayName;
                                            recipientMapping.mappingDetails.Add(recipient);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", exc.Message);
                                    }
                                }
                            }
                            if (recipientMapping != null)
                            {
                                if (!Directory.Exists(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text)))
                                {
                                    Directory.CreateDirectory(string.Format(@"{0}\{1}", appdataFolderPath, txtTaskName.Text));
                                }
                                // Serialized like the conditions file; the writer replaces any
                                // earlier Recipients.xml in the task folder.
                                XmlSerializer serial = new XmlSerializer(typeof(RecipientMappingList));
                                StreamWriter writer = new StreamWriter(appdataFolderPath + @"\" + txtTaskName.Text + @"\" + "Recipients.xml");
                                serial.Serialize(writer, recipientMapping);
                                writer.Close();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "scheduletaskcreation_recdetails", exc.Message);
                    }
                    // This line is logged whenever the name checks passed, even if an inner
                    // section logged a failure.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");
                }
            }
            catch (Exception exc)
            {
                valid = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskSchedule", "TaskScheduler()", exc.Message);
            }
            // This is false for the two validation failures and for any exception that reaches the
            // outer handler.
            return valid;
        }
        /// <summary>
        /// Returns LogicalOperator.Or without reading any control. CreateScheduledTask stores the
        /// result as DataRangeFilterSettings.
        /// </summary>
        private object GetAdvancedFilterSettings()
        {
            return LogicalOperator.Or;
        }
        /// <summary>
        /// Writes the schedule settings as ScheduleDetails.xml in the task's folder, finding that
        /// folder by the same settings.xml lookup as CreateScheduledTask, without the templates
        /// path. It creates only the config root, not the task folder. Errors are logged and not
        /// passed back, so CreateSchedule cannot tell whether this file was written.
        /// </summary>
        private void SScheduleTaskXml(ScheduleTaskSettings settings)
        {
            try
            {
                string appdataFolderPath = string.Empty;
                string appDataRoot = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(appDataRoot))
                {
                    Directory.CreateDirectory(appDataRoot);
                }
                string mainSettingsPath = string.Format(@"{0}\settings.xml", appDataRoot);
                if (!File.Exists(mainSettingsPath))
                {
                    appdataFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Pelvera Office 365 Management Suite", @"Task Settings", @"Mail Export");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(mainSettingsPath);
                    IEnumerable<XElement> ae = xdoc.Descendants("AppdataFolder");
                    // As in CreateScheduledTask, the last AppdataFolder element that has a
                    // Location child decides the path, and an element without one is logged and
                    // skipped.
                    foreach (XElement ele in ae)
                    {
                        try
                        {
                            appdataFolderPath = string.Format(@"{0}\{1}\{2}", ele.Element("Location").Value, @"Task Settings", @"Mail Export");
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exception.Message);
                        }
                    }
                }
                // The task name is trimmed here as it is in CreateScheduledTask, so both methods
                // address the same folder.
                settings.SaveTaskSettingsToXMLFile(appdataFolderPath + @"\" + txtTaskName.Text.Trim() + @"\ScheduleDetails.xml");
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ScheduleSettingsXml", exc.Message);
            }
        }
        /// <summary>
        /// Returns And when radOptionAll is checked, which in EWS terms means every basic condition
        /// must match; otherwise Or, where any one condition is enough.
        /// </summary>
        Microsoft.Exchange.WebServices.Data.LogicalOperator GetBasicFilterSettings()
        {
            if (radOptionAll.Checked)
                return LogicalOperator.And;
            return LogicalOperator.Or;
        }
        /// <summary>
        /// Converts the current schedule option selection to the one used by 
        /// the task scheduling library
        /// </summary>
        /// <returns>
        /// Enumeration that describes when will the task runs
        /// </returns>
        ScheduleTaskRunType GetScheduleTaskType()
        {
            // DailyRecurring is the default, kept for any lstSchedule text that matches no case,
            // including empty text. The matching is exact and case-sensitive.
            ScheduleTaskRunType scheduleType = ScheduleTaskRunType.DailyRecurring;
            try
            {
                switch (lstSchedule.Text)
                {
                    case "Daily":
                        scheduleType = ScheduleTaskRunType.DailyRecurring;
                        break;
                    case "Once":
                        scheduleType = ScheduleTaskRunType.Once;
                        break;
                    case "Weekly":
                        scheduleType = ScheduleTaskRunType.Weekly;
                        break;
                    case "Monthly":
                        // Monthly depends on radChooseDay: a chosen day number gives Monthly,
                        // otherwise MonthlyDayOccurence.
                        if (radChooseDay.Checked)
                        {
                            scheduleType = ScheduleTaskRunType.Monthly;
                        }
                        else
                        {
                            scheduleType = ScheduleTaskRunType.MonthlyDayOccurence;
                        }
                        break;
                    case "At System startup":
                        scheduleType = ScheduleTaskRunType.AtStartUp;
                        break;
                    case "At Logon":
                        scheduleType = ScheduleTaskRunType.AtLogon;
                        break;
                    case "When idle":
                        scheduleType = ScheduleTaskRunType.WhenIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(taskScheduleProvider, "GetScheduleTaskType", ex.Message);
            }
            return scheduleType;
        }
        /// <summary>
        /// Creates the settings from the ui and then saves it to
        /// the task scheduler settings file to be used later
        /// when running the task headlessly
        /// </summary>
        /// <param name="taskName">Task identifier</param>
        /// <param name="userName">User credentials under which the task will run</param>
        /// <param name="password">User credentials under which the task will run</param>
        void CreateSchedule(string taskName, string userName, string password)
        {
            // The settings carry exactly one action and one trigger. The weekly and monthly checks
            // return early with isErrorWhileSavingUserDetails set. Exceptions reaching the outer
            // handler are only logged and leave that flag as it was.
            ScheduleTaskSettings settings = new ScheduleTaskSettings();
            try
            {
                string days = null;
                settings.ScheduleTaskName = taskName;
                settings.UserName = userName;
                settings.Password = password;
                settings.EnableSchedule = true;
                // The action starts PSTTaskRunner.exe from the application's startup folder and
                // passes it the task name, run through Common.DoubleQuoted, as its argument.
                ScheduleTaskAction action = new ScheduleTaskAction();
                string doubleQuotedTaskName = Common.DoubleQuoted(taskName);
                action.ScheduleTaskRunnerArguments = doubleQuotedTaskName;
                action.ScheduleTaskRunnerAbsolutePath = Application.StartupPath + @"\PSTTaskRunner.exe";
                settings.Actions = new List<ScheduleTaskAction>();
                settings.Actions.Add(action);
                // trigger settings
                ScheduleTrigger trigger = new ScheduleTrigger();
                trigger.EnableSchedule = true;
                switch (GetScheduleTaskType())
                {
                    case ScheduleTaskRunType.DailyRecurring:
                        trigger.ScheduleRunType = ScheduleTaskRunType.DailyRecurring;
                        // DaysInterval is read with int.Parse from the text of the up-down
                        // control's decimal Value, while the start time comes from
                        // timeScheduleDaily.
                        trigger.DaysInterval = int.Parse(numScheduleDays.Value.ToString());
                        trigger.StartDateTime = timeScheduleDaily.Value;
                        break;
                    case ScheduleTaskRunType.Weekly:
                        trigger.ScheduleRunType = ScheduleTaskRunType.Weekly;
                        trigger.StartDateTime = timeScheduleDaily.Value;
                        trigger.WeeksInterval = int.Parse(numScheduleWeeks.Value.ToString());
                        days = string.Empty;
                        // Days are joined in order from Sunday to Saturday, with " | " added only
                        // when text already precedes. Checking Monday and Friday gives Monday,
                        // then " | Friday", so after ToUpper the trigger gets MONDAY | FRIDAY.
                        days = chkSunday.Checked ? "Sunday" : "";
                        days += chkMonday.Checked ? (days != string.Empty ? " | " : "") + "Monday" : "";
                        days += chkTuesday.Checked ? (days != string.Empty ? " | " : "") + "Tuesday" : "";
                        days += chkWednesday.Checked ? (days != string.Empty ? " | " : "") + "Wednesday" : "";
                        days += chkThursday.Checked ? (days != string.Empty ? " | " : "") + "Thursday" : "";
                        days += chkFriday.Checked ? (days != string.Empty ? " | " : "") + "Friday" : "";
                        days += chkSaturday.Checked ? (days != string.Empty ? " | " : "") + "Saturday" : "";
                        // With no day checked, a warning is shown and nothing is saved.
                        if (string.IsNullOrEmpty(days))
                        {
                            MessageBox.Show("Invalid Weekly task. Ensure one or more weeks are selected.", "Weekly Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isErrorWhileSavingUserDetails = true;
                            return;
                        }
                        else
                        {
                            trigger.SelectedWeekDays = days.ToUpper();
                        }
                        break;
                    case ScheduleTaskRunType.Monthly:
                        trigger.ScheduleRunType = ScheduleTaskRunType.Monthly;
                        // DaysOfMonth is the single day number as text. The months come from the
                        // monthlyScheduleMonths field rather than from a control.
                        trigger.DaysOfMonth = numMonthSingleDay.Value.ToString();
                        trigger.StartDateTime = timeScheduleDaily.Value;
                        // As with weekly, with no months chosen a warning is shown and nothing is
                        // saved.
                        if (string.IsNullOrEmpty(monthlyScheduleMonths))
                        {
                            MessageBox.Show("Invalid monthly task. Ensure one or more months are selected.", "Monthly Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isErrorWhileSavingUserDetails = true;
                            return;
                        }
                        else
                        {
                            trigger.SelectedMonths = monthlyScheduleMonths;
                        }
                        break;
                    case ScheduleTaskRunType.Once:
                        trigger.ScheduleRunType = ScheduleTaskRunType.Once;
                        string tempDateTimeString = string.Empty;
                        // The date from dateTimeScheduleOne and the time from timeScheduleDaily
                        // are joined by formatting both in the current culture's short patterns
                        // and parsing the result with that same culture. Seconds are lost wherever
                        // the short time pattern has none.
                        tempDateTimeString = dateTimeScheduleOne.Value.ToShortDateString() + " " + timeScheduleDaily.Value.ToShortTimeString();
                        trigger.StartDateTime = Convert.ToDateTime(tempDateTimeString, CultureInfo.CurrentCulture);
                        break;
                    case ScheduleTaskRunType.AtStartUp:
                        // Startup and logon triggers set only the run type, with no start time or
                        // interval.
                        trigger.ScheduleRunType = ScheduleTaskRunType.AtStartUp;
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        trigger.ScheduleRunType = ScheduleTaskRunType.AtLogon;
                        break;
                    case ScheduleTaskRunType.WhenIdle:
                        trigger.ScheduleRunType = ScheduleTaskRunType.WhenIdle;
                        trigger.StartDateTime = timeScheduleDaily.Value;
                        // The idle wait is read twice from numericUpDown1's Text: as an int for
                        // the trigger and as text with " Minutes" added for the settings. A value
                        // of 10 gives IdleInterval 10 and "10 Minutes". IsRunOnIdleOnly is set
                        // only in this case.
                        trigger.IdleInterval = int.Parse(numericUpDown1.Text.ToString());
                        settings.IsRunOnIdleOnly = true;
                        settings.IdleInterval = numericUpDown1.Text.ToString() + " Minutes";
                        break;
                }
                if (isEditMode)
                {
                    // In edit mode the existing scheduled task of the same name is deleted first.
                    // This happens before the save below is tried, so the old task is gone even if
                    // that save fails.
                    settings.DeleteTask(settings.ScheduleTaskName);
                }
                try
                {
                    string detailsPath = string.Empty;
                    // Triggers are attached only after validation has passed. SaveSettings gets
                    // detailsPath by ref, but the returned value is not used here.
                    // SScheduleTaskXml runs only if SaveSettings did not throw.
                    settings.Triggers = new List<ScheduleTrigger>();
                    settings.Triggers.Add(trigger);
                    settings.SaveSettings(ref detailsPath);
                    
                    SScheduleTaskXml(settings);
                }
                catch (Exception exception)
                {
                    isErrorWhileSavingUserDetails = true;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", exception.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleCreation", "CreateSchedule", ex.Message);
            }
        }
        public bool taskExists(String filePath)
        {
            // A task is identified only by its folder: true when a directory exists at filePath,
            // whatever it contains. A file at that path gives false.
            if (Directory.Exists(filePath))
            {
                return true;
            }
            return false;
        }


        

        private string FileOverwriteCondition()
        {
            // Existing files are skipped rather than replaced, as are contacts, tasks and events
            // in the helpers that follow.
            return "skip";
        }
        private string ContactOverwriteCondition()
        {
            return "skip";
        }
        private string TaskOverwriteCondition()
        {
            return "skip";
        }
        private string EventOverwriteCondition()
        {
            return "skip";
        }
        private string AttachmentOverwriteCondition()
        {
            // Attachments alone use rename instead of skip.
            return "rename";
        }
        /// <summary>
        /// AfterCheck event will be raised when the PublicExchangeHierarchy node is checked.
        /// </summary>
        /// <param name="sender">Tree View</param>
        /// <param name="e">Tree View Event Argument</param>
        void tvExchangeStructure_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Only checks made by the user cascade. When checkAllChildNodes sets Checked in
                // code, the event fires again with TreeViewAction.Unknown, and this test stops
                // each child from cascading a second time.
                if (e.Action != TreeViewAction.Unknown)
                {
                    if (e.Node.Nodes.Count > 0)
                    {
                        /* Calls the CheckAllChildNodes method, passing in the current 
                        Checked value of the TreeNode whose checked state changed. */
                        this.checkAllChildNodes(e.Node, e.Node.Checked);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "tvexchangestructure_aftercheck", exc.Message);
            }
        }
        /// <summary>
        /// if treenode is checked then all child nodes present will be checked.
        /// </summary>
        /// <param name="treeNode">index of the nodes</param>
        /// <param name="flag">checked or unchecked</param>
        void checkAllChildNodes(TreeNode treeNode, bool flag)
        {
            // Depth-first: each child takes the given state before its own children are visited.
            // If setting one child fails, it is logged, that child's descendants are skipped, and
            // the loop goes on with its siblings.
            foreach (TreeNode tn in treeNode.Nodes)
            {
                try
                {
                    tn.Checked = flag;
                    if (tn.Nodes.Count > 0)
                    {
                        /*If the current TreeNode has child nodes, call the CheckAllChildsNodes method recursively.*/
                        this.checkAllChildNodes(tn, flag);
                    }
                }
                catch (Exception exc)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "checkallchildnodes", exc.Message);
                }
            }
        }
    }
}
