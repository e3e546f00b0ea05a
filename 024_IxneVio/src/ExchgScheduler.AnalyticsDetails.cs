/*
 * Saves and restores the analytics-report inputs of a scheduled task on this form. When saving,
 * MailAnalyticsDetails and ResourceMailboxDetails read the report node selected in
 * treeScheduleReports, the form's controls and shared fields such as SelectedDaysNwHrs and
 * Valuestore lists. They turn these into small DataTables and write each one as an XML file in a
 * folder named after txtTaskName under the given data path. LoadAnalyticsInputDetailsfromXML works
 * in the other direction: it builds the same file names for this.taskName, either under
 * CommonDocuments or under a Location read from settings.xml, and passes each file to loader
 * methods that refill the controls. Both directions branch on the selected node's Name, Text or
 * parent Name, so a non-root node must be selected before either runs. The remaining handlers keep
 * the customize list view and its select-all check box in step.
 */
using MailSuite.Support;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Integration.Identity.OAuth2;
using Pelvera.Office.Application.Integration.Notifications;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Support;
using Pelvera.Office.Application.Utilities;
using Task = System.Threading.Tasks.Task;

namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        /// <summary>
        /// Switches the customization area to text mode by hiding the select-all panel, the checked
        /// list and its label, and showing txtCustomization in their place.
        /// </summary>
        private void SetCustomizeFieldsDiabled()
        {
            this.PnlChkSelectAll1.Visible = false;
            lvwCustomize.Visible = false;
            lblCustomReport.Visible = false;
            txtCustomization.Visible = true;
        }
        /// <summary>
        /// Resets the customization area to list mode: the checked list is shown at a fixed height
        /// of 360 and the text box is hidden. The list is emptied and CustomFields1 is cleared, so
        /// any earlier field choice is dropped before the list is filled again.
        /// </summary>
        private void SetCustomFieldPropertiesInitial()
        {
            lblCustomReport.Visible = true;
            PnlChkSelectAll1.Visible = true;
            lvwCustomize.Visible = true;
            lvwCustomize.Height = 360;
            txtCustomization.Visible = false;
            lvwCustomize.Items.Clear();
            CustomFields1 = string.Empty;
        }
        /// <summary>
        /// DrawItem is raised only for an owner-drawn list view; setting DrawDefault hands each
        /// item back to the control's standard rendering, so nothing is painted by hand here.
        /// </summary>
        private void lvwCustomize_DrawItem(System.Object sender, System.Windows.Forms.DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }
        /// <summary>
        /// Same default rendering for the second customize list view.
        /// </summary>
        private void lvwCustomize2_DrawItem(System.Object sender, System.Windows.Forms.DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }
        /// <summary>
        /// Keeps ChkSelectAll1 in step with the items. The box is checked exactly when every item
        /// is checked: 5 of 5 checked sets it, and 4 of 5 clears it.
        /// </summary>
        private void lvwCustomize_ItemChecked(System.Object sender, System.Windows.Forms.ItemCheckedEventArgs e)
        {
            try
            {
                // An empty list has 0 of 0 items checked, so it counts as all checked and the box
                // is set.
                if (lvwCustomize.Items.Count == lvwCustomize.CheckedItems.Count)
                {
                    // The CheckedChanged handler is detached while Checked is set. Without this,
                    // ChkSelectAll1_CheckedChanged would run and check or uncheck every item, so
                    // unchecking one item would clear the whole list. The handler is attached
                    // again right after.
                    this.ChkSelectAll1.CheckedChanged -= ChkSelectAll1_CheckedChanged;
                    ChkSelectAll1.Checked = true;
                    this.ChkSelectAll1.CheckedChanged += ChkSelectAll1_CheckedChanged;
                }
                else
                {
                    this.ChkSelectAll1.CheckedChanged -= ChkSelectAll1_CheckedChanged;
                    ChkSelectAll1.Checked = false;
                    this.ChkSelectAll1.CheckedChanged += ChkSelectAll1_CheckedChanged;
                }
                // Focus goes back to the report tree after each toggle; any exception in this
                // handler is swallowed, so toggling an item never surfaces an error.
                treeScheduleReports.Select();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Applies the select-all box to every item. Each item change raises
        /// lvwCustomize_ItemChecked, which sets ChkSelectAll1 again with this handler detached, so
        /// the two handlers do not call each other in a loop.
        /// </summary>
        private void ChkSelectAll1_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            if (ChkSelectAll1.Checked)
            {
                foreach (ListViewItem lv_item in lvwCustomize.Items)
                {
                    lv_item.Checked = true;
                }
            }
            else
            {
                foreach (ListViewItem lv_item in lvwCustomize.Items)
                {
                    lv_item.Checked = false;
                }
            }
            // Focus returns to the report tree, as in the item handler.
            treeScheduleReports.Select();
        }


        /// <summary>
        /// Writes the inputs of the selected mail-analytics report as XML files into
        /// datapath\&lt;task name&gt;. Each file is built in its own try block, so a failure in one
        /// is logged under that file's name and the later files are still written. Which files are
        /// written, and which columns get real values, depends on the selected node's Name and its
        /// parent's Name. LoadAnalyticsInputDetailsfromXML reads these files back by the same
        /// names.
        /// </summary>
        private void MailAnalyticsDetails(string datapath)
        {
            try
            {
                // A root node has no Parent, so these reads throw for it; the outer catch logs the
                // error and no file is written.
                int pselectednode = this.treeScheduleReports.SelectedNode.Parent.Index;
                string parentnode = this.treeScheduleReports.SelectedNode.Parent.Name;
                string selectednodename = this.treeScheduleReports.SelectedNode.Name;
                // CreateDirectory also creates any missing parent folders of the path.
                if (!Directory.Exists(string.Format(@"{0}\{1}", datapath, txtTaskName.Text)))
                {
                    Directory.CreateDirectory(string.Format(@"{0}\{1}", datapath, txtTaskName.Text));
                }
                try
                {
                    // MailboxFolders.xml gets one row per entry of folderTypesSelected; an empty
                    // collection gives a table with no rows, and the file is still written.
                    DataTable mailboxpropertiestable = new DataTable("FolderIds");
                    mailboxpropertiestable.Columns.Add("FolderId");
                    DataRow mailboxpropertiesrow;
                    foreach (string mailboxpropertiescol in folderTypesSelected)
                    {
                        mailboxpropertiesrow = mailboxpropertiestable.NewRow();
                        mailboxpropertiesrow["FolderId"] = mailboxpropertiescol;
                        mailboxpropertiestable.Rows.Add(mailboxpropertiesrow);
                    }
                    // WriteXml to a file name replaces any file already at that path.
                    mailboxpropertiestable.WriteXml(datapath + "\\" + txtTaskName.Text + "\\MailboxFolders.xml");
                }
                catch (Exception exceptiondetail)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-MailboxFolders.xml", exceptiondetail.Message);
                }
                try
                {
                    // AnalyticsProperties is a single-row table. Columns that do not apply to the
                    // selected report are set to "" so that WriteXml still emits their elements,
                    // because the loader reads most of them without a null check. IncludeShared is
                    // set only for growth reports. Elsewhere it stays DBNull and WriteXml leaves
                    // the element out, which is why the loader parses it inside its own try.
                    DataTable MailAnalyticsTable = new DataTable("AnalyticsProperties");
                    MailAnalyticsTable.Columns.Add("SelectedDate");
                    MailAnalyticsTable.Columns.Add("SelectedTime");
                    MailAnalyticsTable.Columns.Add("DateValue");
                    MailAnalyticsTable.Columns.Add("Subject");
                    MailAnalyticsTable.Columns.Add("Body");
                    MailAnalyticsTable.Columns.Add("SizeCondition");
                    MailAnalyticsTable.Columns.Add("ItemSizeValue");
                    MailAnalyticsTable.Columns.Add("AttachmentType");
                    MailAnalyticsTable.Columns.Add("AttachmentSize");
                    MailAnalyticsTable.Columns.Add("IncludeShared");
                    DataRow MailAnalyticsRow = MailAnalyticsTable.NewRow();
                    // The "MailsON-NWHrs" node takes its date option from DateRangeCombo and every
                    // other node from cboDateRangeselection. The result is kept in the shared
                    // SelectedDateOption field as well as written below.
                    if (this.treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                    {
                        SelectedDateOption = this.DateRangeCombo.Text;
                    }
                    else
                    {
                        SelectedDateOption = this.cboDateRangeselection.Text;
                    }
                    // Growth reports store the date option, the time option, the date values and
                    // the IncludeShared check box. Other reports store the date option and date
                    // values, and a time option only in the cases below.
                    if (parentnode == "lstMailGrowthReport")
                    {
                        MailAnalyticsRow["SelectedDate"] = SelectedDateOption;
                        MailAnalyticsRow["SelectedTime"] = SelectedTimeOption;
                        MailAnalyticsRow["DateValue"] = SelectedDateValues;
                        MailAnalyticsRow["IncludeShared"] = ChkIncludeShared.Checked;
                    }
                    else
                    {
                        MailAnalyticsRow["SelectedDate"] = SelectedDateOption;
                        if (parentnode == "lstMailVolumeReport")
                        {
                            // Under lstMailVolumeReport, only the three nodes mailinbound,
                            // mailoutbound and mailinoutbound keep SelectedTimeOption; every other
                            // volume node, and every other report group, stores "".
                            if (selectednodename == "mailinbound" || selectednodename == "mailoutbound" || selectednodename == "mailinoutbound")
                            {
                                MailAnalyticsRow["SelectedTime"] = SelectedTimeOption;
                            }
                            else
                            {
                                MailAnalyticsRow["SelectedTime"] = "";
                            }
                        }
                        else
                        {
                            MailAnalyticsRow["SelectedTime"] = "";
                        }
                        MailAnalyticsRow["DateValue"] = SelectedDateValues;
                    }
                    // A subject filter applies only to MA1, MAS1 and MAA2 under their parents.
                    // Only the first entry of SelectedSubjectText is stored, and an empty list
                    // gives "".
                    if ((parentnode == "lstMailVolumeReport" && selectednodename == "MA1") || (parentnode == "lstMailSizeReport" && selectednodename == "MAS1") || (parentnode == "lstMailAttachmentReports" && selectednodename == "MAA2"))
                    {
                        if (SelectedSubjectText.Count > 0)
                        {
                            MailAnalyticsRow["Subject"] = SelectedSubjectText[0];
                        }
                        else
                        {
                            MailAnalyticsRow["Subject"] = "";
                        }
                    }
                    else
                    {
                        MailAnalyticsRow["Subject"] = "";
                    }
                    // A body keyword applies only to MA3 under lstMailVolumeReport, again keeping
                    // just the first entry of SelectedBodyKeywordText.
                    if (parentnode == "lstMailVolumeReport" && selectednodename == "MA3")
                    {
                        if (SelectedBodyKeywordText.Count > 0)
                        {
                            MailAnalyticsRow["Body"] = SelectedBodyKeywordText[0];
                        }
                        else
                        {
                            MailAnalyticsRow["Body"] = "";
                        }
                    }
                    else
                    {
                        MailAnalyticsRow["Body"] = "";
                    }
                    // For MA2 the checked radio button's Text is stored as SizeCondition. The
                    // loader matches that text in lower case against fixed phrases, so changing a
                    // button's Text also needs a matching change in the loader's switch. Only the
                    // specified-range option stores SelectedSizeLimits. If none of the three
                    // buttons is checked, both columns stay DBNull and are left out of the XML.
                    if (parentnode == "lstMailVolumeReport" && selectednodename == "MA2")
                    {
                        if (rbtnwithoutsizerange.Checked == true)
                        {
                            MailAnalyticsRow["SizeCondition"] = rbtnwithoutsizerange.Text;
                            MailAnalyticsRow["ItemSizeValue"] = "";
                        }
                        else if (rbtnspecifiedsizerange.Checked == true)
                        {
                            MailAnalyticsRow["SizeCondition"] = rbtnspecifiedsizerange.Text;
                            MailAnalyticsRow["ItemSizeValue"] = SelectedSizeLimits;
                        }
                        else if (rbtnsizedistribution.Checked == true)
                        {
                            MailAnalyticsRow["SizeCondition"] = rbtnsizedistribution.Text;
                            MailAnalyticsRow["ItemSizeValue"] = "";
                        }
                    }
                    else
                    {
                        MailAnalyticsRow["SizeCondition"] = "";
                        MailAnalyticsRow["ItemSizeValue"] = "";
                    }
                    // For MAA4 the extensions in lstAttchFileExtension are joined into one
                    // comma-separated string.
                    if (parentnode == "lstMailAttachmentReports" && selectednodename == "MAA4")
                    {
                        if (lstAttchFileExtension.Count > 0)
                        {
                            string fileExtensionlist = string.Empty;
                            foreach (string fileextn in lstAttchFileExtension)
                            {
                                // Each extension is written after a comma, so ["pdf", "doc"]
                                // builds ",pdf,doc", and the TrimStart below removes the leading
                                // comma to give "pdf,doc".
                                fileExtensionlist = fileExtensionlist + "," + fileextn;
                            }
                            fileExtensionlist = fileExtensionlist.Trim();
                            fileExtensionlist = fileExtensionlist.TrimStart(',');
                            MailAnalyticsRow["AttachmentType"] = fileExtensionlist;
                        }
                        else
                        {
                            MailAnalyticsRow["AttachmentType"] = "";
                        }
                    }
                    else
                    {
                        MailAnalyticsRow["AttachmentType"] = "";
                    }
                    // For MAA5, SelectedAttachmentSizeLimits is stored unchanged; every other node
                    // stores "".
                    if (parentnode == "lstMailAttachmentReports" && selectednodename == "MAA5")
                    {
                        MailAnalyticsRow["AttachmentSize"] = SelectedAttachmentSizeLimits;
                    }
                    else
                    {
                        MailAnalyticsRow["AttachmentSize"] = "";
                    }
                    MailAnalyticsTable.Rows.Add(MailAnalyticsRow);
                    // MailAnalytics.xml is always written when this block succeeds, whatever
                    // report is selected.
                    MailAnalyticsTable.WriteXml(datapath + "\\" + txtTaskName.Text.Trim() + "\\MailAnalytics.xml");
                }
                catch (Exception exceptiondetail)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-MailAnalytics.xml", exceptiondetail.Message);
                }
                try
                {
                    // Recipient conditions are saved only for MA4 under lstMailVolumeReport, with
                    // one row per grid row and three cells per row: type, condition and name.
                    if (parentnode == "lstMailVolumeReport" && selectednodename == "MA4")
                    {
                        // An empty grid writes no file, and an AnalyticsRecipients.xml already in
                        // the folder is not removed.
                        if (RecipientsGrid.Rows.Count > 0)
                        {
                            DataTable analyticsrecipientstable = new DataTable("AnalyticsRecipients");
                            analyticsrecipientstable.Columns.Add("Recipient Type");
                            analyticsrecipientstable.Columns.Add("Condition");
                            analyticsrecipientstable.Columns.Add("Recipient Name");
                            foreach (DataGridViewRow rowslist in this.RecipientsGrid.Rows)
                            {
                                try
                                {
                                    DataRow analyticsrecipientstableRow;
                                    // ToString on a cell whose Value is null throws. The per-row
                                    // catch logs it and skips only that row, so a blank row is
                                    // left out without stopping the loop.
                                    string recipienttype = rowslist.Cells[0].Value.ToString();
                                    string recipientscondition = rowslist.Cells[1].Value.ToString();
                                    string recipientsname = rowslist.Cells[2].Value.ToString();
                                    if (recipienttype != null && recipientscondition != null && recipientsname != null)
                                    {
                                        analyticsrecipientstableRow = analyticsrecipientstable.NewRow();
                                        analyticsrecipientstableRow["Recipient Type"] = recipienttype;
                                        analyticsrecipientstableRow["Condition"] = recipientscondition;
                                        analyticsrecipientstableRow["Recipient Name"] = recipientsname;
                                        analyticsrecipientstable.Rows.Add(analyticsrecipientstableRow);
                                    }
                                }
                                catch (Exception exceptiondetail)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-AnalyticsRecipients.xml", exceptiondetail.Message);
                                }
                            }
                            // The file is written once, after every grid row has been tried.
                            analyticsrecipientstable.WriteXml(datapath + "\\" + txtTaskName.Text + "\\AnalyticsRecipients.xml");
                        }
                    }
                }
                catch (Exception exceptiondetail)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-AnalyticsRecipients.xml", exceptiondetail.Message);
                }
                try
                {
                    // Attachment file-name conditions are saved for MAA3 under
                    // lstMailAttachmentReports, or for a node named MI13 under any parent, with
                    // two cells per row: condition and file name.
                    if ((parentnode == "lstMailAttachmentReports" && selectednodename == "MAA3") || selectednodename == "MI13")
                    {
                        if (AttachmentGrid.Rows.Count > 0)
                        {
                            DataTable attachmentfilenametable = new DataTable("AttachmentFileName");
                            attachmentfilenametable.Columns.Add("Condition");
                            attachmentfilenametable.Columns.Add("File Name");
                            foreach (DataGridViewRow rowslist in this.AttachmentGrid.Rows)
                            {
                                try
                                {
                                    DataRow attachmentfilenametableRow;
                                    // A null cell makes ToString throw here too; that row is
                                    // logged and skipped and the loop carries on.
                                    string attachmentcondition = rowslist.Cells[0].Value.ToString();
                                    string attachmentname = rowslist.Cells[1].Value.ToString();
                                    if (attachmentcondition != null && attachmentname != null)
                                    {
                                        attachmentfilenametableRow = attachmentfilenametable.NewRow();
                                        attachmentfilenametableRow["Condition"] = attachmentcondition;
                                        attachmentfilenametableRow["File Name"] = attachmentname;
                                        attachmentfilenametable.Rows.Add(attachmentfilenametableRow);
                                    }
                                }
                                catch (Exception exceptiondetail)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-AttachmentFileName.xml", exceptiondetail.Message);
                                }
                            }
                            // Written as AttachmentFileName.xml, only when the grid has at least
                            // one row.
                            attachmentfilenametable.WriteXml(datapath + "\\" + txtTaskName.Text + "\\AttachmentFileName.xml");

                        }
                    }
                }
                catch (Exception exceptiondetail)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails-AttachmentFileName.xml", exceptiondetail.Message);
                }

                try
                {
                    // The non-working-hours report writes a single MailsNwHrsInputs row. Its list
                    // values are joined with commas and its dates come from the Fromdatetime and
                    // todatetime fields.
                    if (this.treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                    {
                        DataTable MailsNwHrsInputsTable = new DataTable("MailsNwHrsInputs");
                        MailsNwHrsInputsTable.Columns.Add("TimeRange");
                        MailsNwHrsInputsTable.Columns.Add("OtherHolidays");
                        MailsNwHrsInputsTable.Columns.Add("WeeklyHolidays");
                        MailsNwHrsInputsTable.Columns.Add("FromDate");
                        MailsNwHrsInputsTable.Columns.Add("ToDate");
                        MailsNwHrsInputsTable.Columns.Add("SummarizeBy");


                        DataRow dtrNwHrows;

                        StringBuilder sb = new StringBuilder();
                        string result = string.Empty;


                        dtrNwHrows = MailsNwHrsInputsTable.NewRow();
                        dtrNwHrows["FromDate"] = Fromdatetime;
                        dtrNwHrows["ToDate"] = todatetime;

                        // Time ranges are joined by appending each value plus a comma: two entries
                        // "a" and "b" build "a,b,", and TrimEnd below leaves "a,b". An empty
                        // collection gives "".
                        foreach (string val in MailsNwHours_TimeRangeColl)
                            sb.Append(val + ",");

                        result = sb.ToString().TrimEnd(',');
                        dtrNwHrows["TimeRange"] = result;


                        sb = new StringBuilder();
                        {
                            string WorkingDays = string.Empty;
                            // SelectedDaysNwHrs is written to the WeeklyHolidays column,
                            // comma-joined the same way.
                            foreach (string DayVal in SelectedDaysNwHrs)
                                sb.Append(DayVal + ",");
                            WorkingDays = sb.ToString().TrimEnd(',');
                            dtrNwHrows["WeeklyHolidays"] = WorkingDays;

                            sb = new StringBuilder();
                            {
                                string holidayresult = string.Empty;
                                // Extra holiday dates come from the shared
                                // Valuestore.DateListMailsOnNonWorkingHours. Each value becomes
                                // text through string concatenation, so its own ToString format is
                                // what gets stored.
                                foreach (var dateval in Valuestore.DateListMailsOnNonWorkingHours)
                                    sb.Append(dateval + ",");
                                holidayresult = sb.ToString().TrimEnd(',');
                                dtrNwHrows["OtherHolidays"] = holidayresult;
                                dtrNwHrows["SummarizeBy"] = NwhrsSummarizeby;

                                MailsNwHrsInputsTable.Rows.Add(dtrNwHrows);
                                // This file name is shared with the response-time block below;
                                // since the node names tested by the two blocks differ, only one
                                // of them writes it on a given save.
                                MailsNwHrsInputsTable.WriteXml(datapath + "\\" + txtTaskName.Text.Trim() + "\\MailsNwHrsInputs.xml");
                            }
                        }
                    }

                }
                catch (Exception exceptiondetail)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails- Mails on Non Working Hrs xml file", exceptiondetail.Message);
                }

                // The five response-time reports are matched here by node Name, while the loader
                // matches the first by Name and the other four by display Text. A change to either
                // has to keep both in step.
                if (this.treeScheduleReports.SelectedNode.Name == "RespTimeSummary" ||
                   this.treeScheduleReports.SelectedNode.Name == "Resp_Time_Summary" ||
                   this.treeScheduleReports.SelectedNode.Name == "ResponseTimeSummaryDistributionGroup" ||
                   this.treeScheduleReports.SelectedNode.Name == "Response_Time_Shared_Mailbox_Summary" ||
                   this.treeScheduleReports.SelectedNode.Name == "ResponseTimeformailsfromExternalusers")
                {
                    try
                    {
                        ///Response Time Summary
                        DataTable RespTimeSummaryInputsTable = new DataTable("ResponseTimeSummaryInputs");
                        // ResponseTimeSummaryInputs holds one row with the date range, the exceed
                        // limit, the auto-mail list and four check-box options.
                        RespTimeSummaryInputsTable.Columns.Add("DateRangeType");
                        RespTimeSummaryInputsTable.Columns.Add("FromDate");
                        RespTimeSummaryInputsTable.Columns.Add("ToDate");
                        RespTimeSummaryInputsTable.Columns.Add("ExceedTimeValue");
                        RespTimeSummaryInputsTable.Columns.Add("ExceedTimeValueType");
                        RespTimeSummaryInputsTable.Columns.Add("IsAutoMailsAdd");
                        RespTimeSummaryInputsTable.Columns.Add("AutoMailsList");
                        RespTimeSummaryInputsTable.Columns.Add("ExcludeCcRecipient");
                        RespTimeSummaryInputsTable.Columns.Add("ExcludeInternalConversations");
                        RespTimeSummaryInputsTable.Columns.Add("IncludeSubFolders");
                        RespTimeSummaryInputsTable.Columns.Add("IncludeCustomFolders");

                        DataRow RespTimeSummaryInputsTableRow = RespTimeSummaryInputsTable.NewRow();
                        RespTimeSummaryInputsTableRow["DateRangeType"] = responseTimeDaterangeValue;
                        // Date range types of the "on" family store only FromDate; ToDate stays
                        // DBNull and is left out of the XML. Any other type stores both dates.
                        // Value.Date drops the time of day, so 14:30 on a day is stored as
                        // midnight of that day.
                        if (responseTimeDaterangeValue.ToLower() == "on" || responseTimeDaterangeValue.ToLower() == "on or before" || responseTimeDaterangeValue.ToLower() == "on or after" || responseTimeDaterangeValue.ToLower() == "on or after" || responseTimeDaterangeValue.ToLower() == "on or after")
                        {
                            RespTimeSummaryInputsTableRow["FromDate"] = DatePIckerFromRespTimeSummary.Value.Date;
                        }
                        else
                        {
                            RespTimeSummaryInputsTableRow["FromDate"] = DatePIckerFromRespTimeSummary.Value.Date;
                            RespTimeSummaryInputsTableRow["ToDate"] = DatetimePickerResponseTimeToTime.Value.Date;
                        }
                        RespTimeSummaryInputsTableRow["ExceedTimeValue"] = this.TextBoxResponseTimeLimtvalue.Text;
                        RespTimeSummaryInputsTableRow["ExceedTimeValueType"] = responseTimeExceedValueType;
                        // The four flags are first set to false so that the row still carries a
                        // value for each one if reading the check boxes below throws, since that
                        // exception is swallowed.
                        RespTimeSummaryInputsTableRow["ExcludeCcRecipient"] = false;
                        RespTimeSummaryInputsTableRow["ExcludeInternalConversations"] = false;
                        RespTimeSummaryInputsTableRow["IncludeSubFolders"] = false;
                        RespTimeSummaryInputsTableRow["IncludeCustomFolders"] = false;
                        try
                        {
                            RespTimeSummaryInputsTableRow["ExcludeCcRecipient"] = chkCcRecipient.Checked;
                            RespTimeSummaryInputsTableRow["ExcludeInternalConversations"] = chkInternalConversation.Checked;
                            RespTimeSummaryInputsTableRow["IncludeSubFolders"] = chkSubFoldersResponse.Checked;
                            RespTimeSummaryInputsTableRow["IncludeCustomFolders"] = chkCustomFoldersResponse.Checked;
                        }
                        catch
                        {
                        }


                        // When auto-replies are included, Valuestore.TaskAutomatedMailsItems is
                        // comma-joined into AutoMailsList. For example, "x" and "y" build "x,y,"
                        // and are trimmed to "x,y".
                        if (resptimereport_autoreply == true)
                        {
                            RespTimeSummaryInputsTableRow["IsAutoMailsAdd"] = "true";
                            string automailsList = string.Empty;
                            foreach (string automail in Valuestore.TaskAutomatedMailsItems)
                            {
                                automailsList = automailsList + automail + ",";
                            }
                            // An empty list leaves AutoMailsList DBNull, so the element is left
                            // out while IsAutoMailsAdd is still "true".
                            if (automailsList != string.Empty)
                            {
                                string autolist = automailsList.TrimEnd(',');
                                RespTimeSummaryInputsTableRow["AutoMailsList"] = autolist;
                            }
                            // The shared list is replaced with a new empty list after being
                            // written, so a second save that does not fill it again stores no
                            // addresses.
                            Valuestore.TaskAutomatedMailsItems = new List<string>();
                        }
                        else
                            RespTimeSummaryInputsTableRow["IsAutoMailsAdd"] = "false";

                        RespTimeSummaryInputsTable.Rows.Add(RespTimeSummaryInputsTableRow);
                        RespTimeSummaryInputsTable.WriteXml(datapath + "\\" + txtTaskName.Text + "\\ResponseTimeSummaryInputs.xml");

                        ///Response Time Summary Working days
                        {
                            // The response-time reports also write MailsNwHrsInputs.xml, this time
                            // from the response-time controls rather than from the
                            // non-working-hours fields.
                            DataTable MailsNwHrsInputsTable = new DataTable("MailsNwHrsInputs");
                            MailsNwHrsInputsTable.Columns.Add("TimeRange");
                            MailsNwHrsInputsTable.Columns.Add("OtherHolidays");
                            MailsNwHrsInputsTable.Columns.Add("WeeklyHolidays");
                            MailsNwHrsInputsTable.Columns.Add("FromDate");
                            MailsNwHrsInputsTable.Columns.Add("ToDate");
                            MailsNwHrsInputsTable.Columns.Add("SummarizeBy");
                            {
                                StringBuilder sb = new StringBuilder();
                                {
                                    string result = string.Empty;
                                    DataRow dtrNwHrows = MailsNwHrsInputsTable.NewRow();
                                    // These dates are stored with DateTime.ToString, which
                                    // includes the time and uses the current culture.
                                    // ResponseTimeSummaryInputs above stores the date part only.
                                    dtrNwHrows["FromDate"] = DatePIckerFromRespTimeSummary.Value.ToString();
                                    dtrNwHrows["ToDate"] = DatetimePickerResponseTimeToTime.Value.ToString();

                                    // Each list box item is cast to string by the foreach; an item
                                    // of another type would throw and be logged by this block's
                                    // catch.
                                    foreach (string val in this.lstResponseWorkingHrs.Items)
                                        sb.Append(val + ",");

                                    result = sb.ToString().TrimEnd(',');
                                    dtrNwHrows["TimeRange"] = result;


                                    // The shared SelectedDaysNwHrs list is cleared and rebuilt
                                    // from the seven response-day check boxes in order from Sunday
                                    // to Saturday. Any earlier content from the non-working-hours
                                    // controls is lost.
                                    SelectedDaysNwHrs.Clear();
                                    if (this.chkResponseSunday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Sunday.ToString());

                                    if (this.chkResponseMonday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Monday.ToString());

                                    if (this.chkResponseTuesday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Tuesday.ToString());

                                    if (this.chkResponseWednesday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Wednesday.ToString());

                                    if (this.chkResponseThursday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Thursday.ToString());

                                    if (this.chkResponseFriday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Friday.ToString());

                                    if (this.chkResponseSaturday.Checked)
                                        SelectedDaysNwHrs.Add(DayOfWeek.Saturday.ToString());

                                    sb = new StringBuilder();
                                    {
                                        string WorkingDays = string.Empty;
                                        foreach (string DayVal in SelectedDaysNwHrs)
                                            sb.Append(DayVal + ",");
                                        WorkingDays = sb.ToString().TrimEnd(',');
                                        // DayOfWeek names are stored, so checking Sunday and
                                        // Saturday gives "Sunday,Saturday".
                                        dtrNwHrows["WeeklyHolidays"] = WorkingDays;

                                        sb = new StringBuilder();
                                        {
                                            string holidayresult = string.Empty;
                                            // Extra holidays come from the items of
                                            // lstOtherResponse, joined with commas and with no
                                            // trailing comma.
                                            foreach (string dateval in this.lstOtherResponse.Items)
                                                sb.Append(dateval + ",");
                                            holidayresult = sb.ToString().TrimEnd(',');
                                            dtrNwHrows["OtherHolidays"] = holidayresult;
                                            dtrNwHrows["SummarizeBy"] = NwhrsSummarizeby;

                                            MailsNwHrsInputsTable.Rows.Add(dtrNwHrows);
                                            MailsNwHrsInputsTable.WriteXml(datapath + "\\" + txtTaskName.Text.Trim() + "\\MailsNwHrsInputs.xml");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exceptiondetail)
                    {
                        // Errors in either response-time file are logged under a fixed module name
                        // rather than ModuleName.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgScheduler", "MailAnalytics", exceptiondetail.Message);
                    }
                }
            }
            catch (Exception exceptiondetail)
            {
                // Errors outside the per-file blocks land here, such as a missing selected node or
                // a failure to create the task folder.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailAnalyticsDetails()", exceptiondetail.Message);
            }
        }
        /// <summary>
        /// Writes the resource-mailbox report inputs as a single row in ResourceMailboxInputs.xml
        /// under dataPath\&lt;task name&gt;. FromDate and ToDate are DateTime columns, so WriteXml
        /// writes them in XML date-time form rather than as display text.
        /// </summary>
        private void ResourceMailboxDetails(string dataPath)
        {
            try
            {
                // These reads throw for a root node or when no node is selected; the catch logs
                // the error and no file is written.
                string parentnode = this.treeScheduleReports.SelectedNode.Parent.Name;
                string selectednodename = this.treeScheduleReports.SelectedNode.Name;
                if (!Directory.Exists(string.Format(@"{0}\{1}", dataPath, txtTaskName.Text)))
                {
                    Directory.CreateDirectory(string.Format(@"{0}\{1}", dataPath, txtTaskName.Text));
                }


                DataTable ResourceMailboxInputstable = new DataTable("ResourceMailboxInputs")
                {
                    Columns =
                        {
                            {"CalenderEventBasedOn", typeof(string)},
                            {"DateRange", typeof(string)},
                            {"SelectedDateRange", typeof(string)},
                            {"FromDate", typeof(DateTime)},
                            {"ToDate", typeof(DateTime)},
                        }
                };

                DataRow resourcemailboxinputsRow = ResourceMailboxInputstable.NewRow();
                resourcemailboxinputsRow["CalenderEventBasedOn"] = selectedDatetype;
                resourcemailboxinputsRow["DateRange"] = ResourceMailboxDTRangecombo.Text;
                // The format puts " to " between two single spaces, so the text has two spaces on
                // each side of "to". ToShortDateString follows the current culture, so this column
                // is meant for display, while FromDate and ToDate keep the exact values.
                resourcemailboxinputsRow["SelectedDateRange"] = string.Format("{0} {1} {2}", ResMbFromdate.ToShortDateString(), " to ", ResMbTodate.ToShortDateString());
                resourcemailboxinputsRow["FromDate"] = ResMbFromdate;
                resourcemailboxinputsRow["ToDate"] = ResMbTodate;
                // SummarizeBy is added as an untyped (string) column after the initializer, and
                // the row takes the combo box's current text.
                ResourceMailboxInputstable.Columns.Add("SummarizeBy");
                resourcemailboxinputsRow["SummarizeBy"] = BoxResMBSummarizeCboBox.Text;

                ResourceMailboxInputstable.Rows.Add(resourcemailboxinputsRow);
                ResourceMailboxInputstable.WriteXml(dataPath + "\\" + txtTaskName.Text.Trim() + "\\ResourceMailboxInputs.xml");
            }
            catch (Exception exceptiondetail)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResourceMailboxDetails", exceptiondetail.Message);
            }
        }
        /// <summary>
        /// Restores the analytics inputs saved for this.taskName. It first works out the folder
        /// holding the task's XML files, then calls a loader for each file that applies to the
        /// selected node, and finally reads MailAnalytics.xml into the date, filter, size and
        /// attachment controls. Each stage logs its own errors, so a missing file stops only that
        /// stage.
        /// </summary>
        private void LoadAnalyticsInputDetailsfromXML()
        {
            try
            {
                // The config folder under CommonApplicationData is created if it does not exist,
                // so the File.Exists check below runs against an existing folder.
                String Custompath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(Custompath))
                {
                    Directory.CreateDirectory(Custompath);
                }

                String settingsfile = string.Format(@"{0}\settings.xml", Custompath);

                string MailFoldersPath = string.Empty; string AnalyticsdataPath = string.Empty; string RecipientsxmlPath = string.Empty;
                string AttachfilenameXmlPath = string.Empty; string RespTimeSummaryInputsxmlPath = string.Empty; string MailNwHrsInputxmlpath = string.Empty;
                // Without settings.xml, every task file is looked up under CommonDocuments in the
                // fixed Task Settings\ExchgOnlineReporter\<task> folder.
                if (!File.Exists(settingsfile))
                {
                    MailFoldersPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "MailboxFolders");
                    AnalyticsdataPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "MailAnalytics");
                    RecipientsxmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "AnalyticsRecipients");
                    AttachfilenameXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "AttachmentFileName");
                    RespTimeSummaryInputsxmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "ResponseTimeSummaryInputs");
                    MailNwHrsInputxmlpath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", this.taskName, "MailsNwHrsInputs");
                }
                else
                {
                    // With settings.xml, each AppdataFolder element replaces all six paths, so the
                    // last element wins. A missing Location throws inside the loop and is logged,
                    // leaving the paths from an earlier element. If there is no such element at
                    // all, the paths stay "" and the later Load calls fail and are logged.
                    foreach (XElement node in XDocument.Load(settingsfile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            MailFoldersPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "MailboxFolders");
                            AnalyticsdataPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "MailAnalytics");
                            RecipientsxmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "AnalyticsRecipients");
                            AttachfilenameXmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "AttachmentFileName");
                            RespTimeSummaryInputsxmlPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "ResponseTimeSummaryInputs");
                            MailNwHrsInputxmlpath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", this.taskName, "MailsNwHrsInputs");
                        }
                        catch (Exception exceptiondetail)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "AppDataFolderRead", exceptiondetail.Message);
                        }
                    }
                }
                // The first report is matched by node Name and the other four by display Text,
                // unlike the save path, which uses Name for all five.
                if (this.treeScheduleReports.SelectedNode.Name == "RespTimeSummary" ||
                    this.treeScheduleReports.SelectedNode.Text == "Response Time Summary for Mailbox" ||
                    this.treeScheduleReports.SelectedNode.Text == "Response Time Summary for Distribution Group" ||
                    this.treeScheduleReports.SelectedNode.Text == "Response Time Summary for Shared Mailbox" ||
                    this.treeScheduleReports.SelectedNode.Text == "Response Time for mails from External users")
                {
                    // Response-time reports restore both their summary inputs and the
                    // working-hours file written alongside them.
                    LoadSelectedRespTimeSummaryInputs(RespTimeSummaryInputsxmlPath);
                    LoadSelectedNwHrsInputs(MailNwHrsInputxmlpath);
                }
                // Recipient conditions are reloaded only for MA4 under lstMailVolumeReport,
                // matching the save path.
                if (this.treeScheduleReports.SelectedNode.Parent.Name == "lstMailVolumeReport" &&
                    this.treeScheduleReports.SelectedNode.Name == "MA4")
                {
                    LoadSelectedAnalyticsRecipients(RecipientsxmlPath);
                }
                // Attachment file-name conditions are reloaded here only for MAA3 under
                // lstMailAttachmentReports.
                if (this.treeScheduleReports.SelectedNode.Parent.Name == "lstMailAttachmentReports" &&
                    this.treeScheduleReports.SelectedNode.Name == "MAA3")
                {
                    LoadSelectedAttachmentFileName(AttachfilenameXmlPath);
                }
                try
                {
                    // Every AnalyticsProperties element is applied to the controls in turn; the
                    // save path writes one per file, so normally this runs once.
                    foreach (XElement node in XDocument.Load(AnalyticsdataPath).Descendants("AnalyticsProperties"))
                    {
                        // If any of these elements is missing, Element returns null and reading
                        // Value throws. The catch below then ends the whole restore of this file,
                        // which is why the save path writes "" instead of leaving these columns
                        // empty.
                        string datelist = node.Element("SelectedDate").Value;
                        string Timelist = node.Element("SelectedTime").Value;
                        string DateValueList = node.Element("DateValue").Value;
                        string SubjectValueList = node.Element("Subject").Value;
                        string BodyValueList = node.Element("Body").Value;
                        string SizeList = node.Element("SizeCondition").Value;
                        string ItemSizeValueList = node.Element("ItemSizeValue").Value;
                        string AttachmentTypeList = node.Element("AttachmentType").Value;
                        string AttachmentSizeList = node.Element("AttachmentSize").Value;
                        bool includeShared = false;
                        // IncludeShared is written only for growth reports, so a missing element
                        // or text that is not a boolean leaves includeShared false and loading
                        // continues.
                        try { includeShared = bool.Parse(node.Element("IncludeShared").Value); }
                        catch { }
                        // Growth reports use the summary date loader and show the include-shared
                        // box only when the saved flag was true. For those reports the box is
                        // hidden when the flag is false.
                        if (this.treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport")
                        {
                            LoadSelectedSummaryDateOption(datelist, Timelist, DateValueList);
                            if (includeShared)
                            {
                                ChkIncludeShared.Visible = true;
                                ChkIncludeShared.Checked = true;
                            }
                            else
                                ChkIncludeShared.Visible = false;
                        }
                        else
                        {
                            LoadSelectedDateOption(datelist, Timelist, DateValueList);
                        }
                        // The same loader fills both the subject and the body criteria, each with
                        // its own combo box and text box; a saved "" goes through it like any
                        // other value.
                        LoadSelectedSearchFilterCriteria(SubjectValueList, CboSubjectCriteria, txtSubjectCriteria);
                        LoadSelectedSearchFilterCriteria(BodyValueList, cboBodyCriteria, txtBodyCriteria);

                        // The saved radio text is compared in lower case. An empty or unknown
                        // value, such as the "" written for every non-MA2 report, falls to the
                        // default and selects the without-size-range option.
                        switch (SizeList.ToLower())
                        {
                            case "show item count without size range":
                                rbtnwithoutsizerange.Checked = true;
                                break;
                            case "show item count with specified size range":
                                rbtnspecifiedsizerange.Checked = true;
                                // Size limits are restored only for the specified-range option,
                                // since only that option saves them.
                                LoadSelectedSizeFilteredCriteria(ItemSizeValueList, cboItemSizeCriteria, nudfromsize, nudtosize, cbofromsize, cbotosize);
                                break;
                            case "show item count with distribution sub-range size":
                                rbtnsizedistribution.Checked = true;
                                break;
                            default:
                                rbtnwithoutsizerange.Checked = true;
                                break;
                        }
                        LoadSelectedAttachmentFileExtension(AttachmentTypeList);
                        // Attachment size limits are passed on for every report, including the ""
                        // stored when the node was not MAA5.
                        LoadSelectedSizeFilteredCriteria(AttachmentSizeList, cboattchsizecondition, nupattchfromsize, nupattchtosize, cboattchfromsize, cboattchtosize);
                    }
                }
                catch (Exception exceptiondetail)
                {
                    // A missing or unreadable MailAnalytics.xml is logged here, leaving the
                    // controls as they were.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadAnalyticsInputDetailsfromXML-MailAnalytics.xml", exceptiondetail.Message);
                }
            }
            catch (Exception exceptiondetail)
            {
                // The outer catch logs failures outside the inner blocks, such as a missing
                // selected node or a root node with no Parent.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadAnalyticsInputDetailsfromXML()", exceptiondetail.Message);
            }
        }
    }
}
