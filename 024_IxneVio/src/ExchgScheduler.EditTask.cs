/*
 * Loads a saved report task into the scheduler wizard so it can be edited, and moves the wizard
 * forward with the Next button. EditTaskLoadProperties copies the stored report choice and the
 * export, email and column settings from an ExchgXmlDetails onto the form. It then looks for the
 * task's schedule file and, when that file exists, passes the loaded ScheduleTaskSettings to
 * LoadScheduleProperties. That method shows the panel for the trigger's run type and fills its
 * controls, using GetScheduleTypeInString to pick the matching drop-down entry. The loading
 * methods catch and log their own exceptions, so a failure leaves the form partly filled and
 * raises no error to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using PelveraTaskScheduler;
using System.Xml.Linq;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills the form in a fixed order inside one try block: report, export, folder options,
        /// email, column lists, description, overwrite mode and finally the schedule. An exception
        /// at any step is logged and skips every step after it. For example, a null
        /// OverwriteConditions makes ToLower throw, and the schedule is then never loaded.
        /// </summary>
        private void EditTaskLoadProperties(ExchgXmlDetails xmlDetails)
        {
            try
            {
                // Selects the report node in the tree first. If the category or report name is not
                // found, the tree keeps its current selection and loading goes on.
                SelectReport(xmlDetails);
                // The export path is copied only when export is enabled; otherwise the text box
                // keeps whatever it already holds.
                if (xmlDetails.ExportChecked)
                {
                    this.chkExport.Checked = true;
                    txtExportPath.Text = xmlDetails.ExportPath;
                }
                else
                {
                    chkExport.Checked = false;
                }

                // These two boxes are only ever set to true here, so a false value leaves them in
                // their existing state.
                if (xmlDetails.IncludeSubFolders)
                {
                    this.chkSubFolders.Checked = true;
                }
                if (xmlDetails.IncludeCustomFolders)
                {
                    this.chkCustomFolder.Checked = true;
                }

                // The email fields are copied only when email is enabled. When it is not, none of
                // the email controls, chkEmail included, are changed.
                if (xmlDetails.EmailChecked)
                {
                    this.chkEmail.Checked = true;
                    this.rbtnSendEmailtoOwner.Checked = xmlDetails.EmailtoOwnerChecked;
                    this.cmbownerAttachment.Text = xmlDetails.EmailOwnerAttachmentFormat;
                    this.chkownerCompress.Checked = xmlDetails.EmailOwnerCompressChecked;
                    this.rbtnManualEmail.Checked = xmlDetails.EmailtoManualChecked;
                    this.txtSmtp.Text = xmlDetails.SmtpServer;
                    this.txtFrom.Text = xmlDetails.EmailFrom;
                    this.txtTo.Text = xmlDetails.EmailTo;
                    this.txtSubject.Text = xmlDetails.EmailSubject;
                    this.cmbAttachmentFormat.Text = xmlDetails.EmailAttachmentFormat;
                    this.chkCompress.Checked = xmlDetails.EmailCompressChecked;
                    this.txtBodyCOntent.Text = xmlDetails.EmailBodyText;
                }
                // A null or empty list leaves every list view item and the select-all box as they
                // are.
                if (!string.IsNullOrEmpty(xmlDetails.strCustomFields1))
                {
                    List<string> customfields1 = new List<string>();

                    // The list is comma separated and each entry is trimmed, so "Name, Size
                    // ,Owner" gives "Name", "Size" and "Owner".
                    foreach (var customfield in xmlDetails.strCustomFields1.Split(','))
                    {
                        string customFieldValue = customfield.Trim();
                        customFieldValue = customFieldValue.TrimStart();
                        customFieldValue = customFieldValue.TrimEnd();
                        customfields1.Add(customFieldValue);
                    }
                    int checkedCount = 0;
                    foreach (ListViewItem item in this.lvwCustomize.Items)
                    {
                        // Matching against the item text is exact and case-sensitive. Every item
                        // not in the list is unchecked, so the stored list replaces any earlier
                        // checks.
                        if (customfields1.Contains(item.Text))
                        {
                            item.Checked = true;
                            checkedCount = checkedCount + 1;
                        }
                        else
                        {
                            item.Checked = false;
                        }
                    }
                    // The select-all box reflects whether every item ended up checked. With an
                    // empty list view both counts are 0, so it is checked.
                    if (this.lvwCustomize.Items.Count == checkedCount)
                    {
                        // The handler is detached while the box is set and attached again
                        // afterwards, so this change made in code does not run
                        // ChkSelectAll1_CheckedChanged. Removing a new EventHandler works because
                        // delegates for the same method on the same instance compare equal.
                        this.ChkSelectAll1.CheckedChanged -= new EventHandler(this.ChkSelectAll1_CheckedChanged);
                        this.ChkSelectAll1.Checked = true;
                        this.ChkSelectAll1.CheckedChanged += new EventHandler(this.ChkSelectAll1_CheckedChanged);
                    }
                    else
                    {
                        this.ChkSelectAll1.CheckedChanged -= new EventHandler(this.ChkSelectAll1_CheckedChanged);
                        this.ChkSelectAll1.Checked = false;
                        this.ChkSelectAll1.CheckedChanged += new EventHandler(this.ChkSelectAll1_CheckedChanged);
                    }

                }


                if (!string.IsNullOrEmpty(xmlDetails.strCustomFields2))
                {
                    List<string> customfields2 = new List<string>();

                    foreach (var customfield in xmlDetails.strCustomFields2.Split(','))
                    {
                        string customFieldValue = customfield.Trim();
                        customFieldValue = customFieldValue.TrimStart();
                        customFieldValue = customFieldValue.TrimEnd();
                        customfields2.Add(customFieldValue);
                    }
                    int checkedCount = 0;
                    foreach (ListViewItem item in this.lvwCustomize.Items)
                    {
                        if (customfields2.Contains(item.Text))
                        {
                            item.Checked = true;
                            checkedCount = checkedCount + 1;
                        }
                        else
                        {
                            item.Checked = false;
                        }
                    }
                    if (this.lvwCustomize.Items.Count == checkedCount)
                    {
                        this.ChkSelectAll1.CheckedChanged -= new EventHandler(this.ChkSelectAll1_CheckedChanged);
                        this.ChkSelectAll1.Checked = true;
                        this.ChkSelectAll1.CheckedChanged += new EventHandler(this.ChkSelectAll1_CheckedChanged);
                    }
                    else
                    {
                        this.ChkSelectAll1.CheckedChanged -= new EventHandler(this.ChkSelectAll1_CheckedChanged);
                        this.ChkSelectAll1.Checked = false;
                        this.ChkSelectAll1.CheckedChanged += new EventHandler(this.ChkSelectAll1_CheckedChanged);
                    }

                }


                ScheduleTaskSettings scheduler = new ScheduleTaskSettings();

                txtDescription.Text = xmlDetails.Description;
                // The comparison ignores case, so "Overwrite" or "OVERWRITE" selects overwrite;
                // any other text selects rename.
                if (xmlDetails.OverwriteConditions.ToLower() == "overwrite")
                {
                    rdbExportOverwrite.Checked = true;
                }
                else
                {
                    rdbExportRename.Checked = true;
                }
                // Stays empty if settings.xml has no AppdataFolder element. File.Exists below is
                // then false and no schedule is loaded.
                string scheduledTaskTemplatePath = string.Empty;
                // The config folder is created if it is absent, even though only settings.xml
                // inside it is read here.
                string settingsFolderLocation = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(settingsFolderLocation))
                {
                    Directory.CreateDirectory(settingsFolderLocation);
                }
                string settingspath = string.Format("{0}\\settings.xml", settingsFolderLocation);
                // Without settings.xml, the schedule file is looked for under the common documents
                // folder as ScheduleDetails.xml, inside a folder named after taskName.
                if (!System.IO.File.Exists(settingspath))
                {
                    scheduledTaskTemplatePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", taskName, "ScheduleDetails");
                }
                else
                {
                    XDocument doc = XDocument.Load(settingspath);
                    // Each AppdataFolder element overwrites the path, so when there are several
                    // the last one wins.
                    foreach (XElement mainelement in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An element without a Location child makes Element return null, so
                            // .Value throws. That is logged, and the path keeps its previous
                            // value.
                            scheduledTaskTemplatePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", mainelement.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", taskName, "ScheduleDetails");
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exp.Message);
                        }
                    }
                }
                // The file check only decides whether to load; LoadScheduleSettings is given
                // taskName, not this path.
                if (File.Exists(scheduledTaskTemplatePath))
                {
                    scheduler = new ScheduleTaskSettings();
                    // The instance created just above is replaced by the object that
                    // LoadScheduleSettings returns.
                    scheduler = scheduler.LoadScheduleSettings(taskName);
                    this.LoadScheduleProperties(scheduler);
                }

            }
            catch (Exception exp)
            {
                // Any failure in the steps above ends up here, leaving the controls set so far as
                // they are.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "edittaskloadproperties", exp.Message);
            }

        }

        /// <summary>
        /// Shows the schedule panel for the first trigger's run type and fills its controls. Every
        /// panel is hidden before one is shown, so at most one is visible afterwards. The system
        /// startup and logon run types show none.
        /// </summary>
        private void LoadScheduleProperties(ScheduleTaskSettings scheduleDetails)
        {
            try
            {
                // Only the first trigger is read. An empty list throws here, and the rest of the
                // method is skipped apart from logging.
                ScheduleTrigger trigger = scheduleDetails.Triggers[0];
                string scheduleTypeText = GetScheduleTypeInString(trigger.ScheduleRunType);
                // IndexOf returns -1 when the text is not in the drop-down, for example when
                // GetScheduleTypeInString gives an empty string for an unknown run type. Setting
                // SelectedIndex to -1 clears the selection.
                int scheduleTypeIndex = this.drpScheduleType.Items.IndexOf(scheduleTypeText);
                this.drpScheduleType.SelectedIndex = scheduleTypeIndex;
                grpScheduleInfoDaily.Visible = false;
                grpScheduleInfoWeekly.Visible = false;
                grpScheduleInfoMonthly.Visible = false;
                grpScheduleInfoOnce.Visible = false;
                grpScheduleInfoIdle.Visible = false;
                txtTaskName.Text = scheduleDetails.ScheduleTaskName;
                grpScheduleSettings.Enabled = true;
                // A DateTimePicker throws when given a value outside MinDate and MaxDate, and the
                // NumericUpDown assignments in the cases throw for values outside Minimum and
                // Maximum. Either one ends the method through the catch below.
                dtpStartTime.Value = trigger.StartDateTime;
                ScheduleTaskRunType variable = trigger.ScheduleRunType;
                switch (variable)
                {
                    case ScheduleTaskRunType.DAILY:
                        grpScheduleInfoDaily.Visible = true;
                        grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        grpScheduleInfoDaily.BringToFront();
                        UdDay.Value = trigger.DaysInterval;
                        break;
                    case ScheduleTaskRunType.MONTHLY:
                        grpScheduleInfoMonthly.Visible = true;
                        grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        grpScheduleInfoMonthly.BringToFront();
                        // DaysOfMonth must parse as a number within the range of UDMonthDay. Otherwise
                        // this throws and the method stops after the panel has already been shown.
                        UDMonthDay.Value = decimal.Parse(trigger.DaysOfMonth);
                        // _selectedMonths is stored only after the day parse, so a failed parse
                        // leaves it unchanged.
                        _selectedMonths = trigger.SelectedMonths;
                        break;
                    case ScheduleTaskRunType.MONTHLYDOW:
                        grpScheduleInfoMonthly.Visible = true;
                        grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        grpScheduleInfoMonthly.BringToFront();
                        // MONTHLYDOW shares the monthly panel with MONTHLY; checking OptThe
                        // selects the week-part and weekday form of that panel.
                        OptThe.Checked = true;
                        cboWeek.Text = trigger.SelectedWeekParts;
                        cboday.Text = trigger.SelectedWeekDays;
                        _selectedMonths = trigger.SelectedMonths;
                        break;
                    case ScheduleTaskRunType.WEEKLY:
                        // All days are cleared first, so only the stored days end up checked.
                        chkMonday.Checked = false;
                        chkTuesday.Checked = false;
                        chkWednessday.Checked = false;
                        chkThursday.Checked = false;
                        chkFriday.Checked = false;
                        chkSaturday.Checked = false;
                        chkSunday.Checked = false;
                        string[] points = null;
                        // Splits on the exact separator " | ", so "MONDAY | Friday" gives "MONDAY"
                        // and "Friday".
                        points = Strings.Split(trigger.SelectedWeekDays, " | ", -1, CompareMethod.Binary);
                        int index = 0;
                        // UBound returns the last index, so the loop visits every element.
                        for (index = 0; index <= Information.UBound(points, 1); index++)
                        {
                            // The match is case-sensitive. Each day is accepted in upper case or
                            // title case, and any other spelling, such as "monday", is ignored.
                            switch (points[index].ToString())
                            {
                                case "MONDAY":
                                    chkMonday.Checked = true;
                                    break;
                                case "Monday":
                                    chkMonday.Checked = true;
                                    break;
                                case "TUESDAY":
                                    chkTuesday.Checked = true;
                                    break;
                                case "Tuesday":
                                    chkTuesday.Checked = true;
                                    break;
                                case "WEDNESDAY":
                                    chkWednessday.Checked = true;
                                    break;
                                case "Wednesday":
                                    chkWednessday.Checked = true;
                                    break;
                                case "THURSDAY":
                                    chkThursday.Checked = true;
                                    break;
                                case "Thursday":
                                    chkThursday.Checked = true;
                                    break;
                                case "FRIDAY":
                                    chkFriday.Checked = true;
                                    break;
                                case "Friday":
                                    chkFriday.Checked = true;
                                    break;
                                case "SATURDAY":
                                    chkSaturday.Checked = true;
                                    break;
                                case "Saturday":
                                    chkSaturday.Checked = true;
                                    break;
                                case "SUNDAY":
                                    chkSunday.Checked = true;
                                    break;
                                case "Sunday":
                                    chkSunday.Checked = true;
                                    break;
                            }
                        }

                        // The weekly panel is shown only after the day boxes are set.
                        grpScheduleInfoWeekly.Visible = true;
                        grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                        grpScheduleInfoWeekly.BringToFront();
                        UDWeek.Value = trigger.WeeksInterval;
                        break;
                    case ScheduleTaskRunType.ONCE:
                        grpScheduleInfoOnce.Visible = true;
                        grpScheduleInfoOnce.Dock = DockStyle.Fill;
                        grpScheduleInfoOnce.BringToFront();
                        // A one-time task uses the trigger start for both the start time picker
                        // and this date picker.
                        DtpOnce.Value = trigger.StartDateTime;
                        break;
                    case ScheduleTaskRunType.IDLE:
                        grpScheduleInfoIdle.Visible = true;
                        grpScheduleInfoIdle.Dock = DockStyle.Fill;
                        grpScheduleInfoIdle.BringToFront();
                        break;
                    // These run types have no detail panel, so all panels stay hidden.
                    case ScheduleTaskRunType.SYSTEM_STARTUP:
                        break;
                    case ScheduleTaskRunType.LOGON:
                        break;
                    // An unlisted run type falls back to the daily panel and interval, even though
                    // GetScheduleTypeInString gives no drop-down text for it.
                    default:
                        grpScheduleInfoDaily.Visible = true;
                        grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        grpScheduleInfoDaily.BringToFront();
                        UdDay.Value = trigger.DaysInterval;
                        break;
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "loadscheduleproperties", exp.Message);
            }
        }

        /// <summary>
        /// Returns the display text used in drpScheduleType. Unknown values give an empty string.
        /// </summary>
        private string GetScheduleTypeInString(ScheduleTaskRunType scheduleTaskRunType)
        {
            string scheduleTaskRunTypeValue = string.Empty;
            try
            {
                switch (scheduleTaskRunType)
                {
                    case ScheduleTaskRunType.DAILY:
                        scheduleTaskRunTypeValue = "Daily";
                        break;
                    case ScheduleTaskRunType.WEEKLY:
                        scheduleTaskRunTypeValue = "Weekly";
                        break;
                    case ScheduleTaskRunType.MONTHLY:
                    // Both monthly kinds map to the single "Monthly" entry; LoadScheduleProperties
                    // tells them apart by checking OptThe.
                    case ScheduleTaskRunType.MONTHLYDOW:
                        scheduleTaskRunTypeValue = "Monthly";
                        break;
                    case ScheduleTaskRunType.ONCE:
                        scheduleTaskRunTypeValue = "Once";
                        break;
                    case ScheduleTaskRunType.SYSTEM_STARTUP:
                        scheduleTaskRunTypeValue = "At System startup";
                        break;
                    case ScheduleTaskRunType.LOGON:
                        scheduleTaskRunTypeValue = "At Logon";
                        break;
                    case ScheduleTaskRunType.IDLE:
                        scheduleTaskRunTypeValue = "When idle";
                        break;
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetScheduleTypeInString", exp.Message);
            }
            return scheduleTaskRunTypeValue;
        }

        /// <summary>
        /// Selects a report in a two-level tree: first a top-level node whose Name equals
        /// ReportCategory, then a child of it whose Name equals ReportName.
        /// </summary>
        private void SelectReport(ExchgXmlDetails xmlDetails)
        {
            try
            {
                // Several categories may share a Name, but only the first match is searched.
                IEnumerable<TreeNode> currentReport = this.treeScheduleReports.Nodes.Cast<TreeNode>().Where(category => category.Name == xmlDetails.ReportCategory);
                if (currentReport.ToList().Count > 0)
                {
                    IEnumerable<TreeNode> node = currentReport.ToList()[0].Nodes.Cast<TreeNode>().Where(report => report.Name == xmlDetails.ReportName);
                    if (node.ToList().Count > 0)
                    {
                        // Nothing changes when no child matches. Select gives the tree focus so
                        // the selection shows as active.
                        treeScheduleReports.SelectedNode = node.ToList()[0];
                        treeScheduleReports.Select();
                    }
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "selectreport", exp.Message);
            }
        }

        /// <summary>
        /// Moves the wizard one tab forward when the current tab's fields pass fldsValidation. It
        /// then sets the navigation buttons and the optional check boxes for the tab now shown.
        /// </summary>
        private void btnNext_Click(object sender, System.EventArgs e)
        {
            // Hidden on every click, and shown again below only on tab 1 with a suitable report
            // selected.
            this.chkSelectAll.Visible = false;
            // When validation fails, the tab stays where it is and the button updates below run
            // for that unchanged tab.
            if (fldsValidation())
            {
                this.tabScheduleWizard.SelectedIndex = this.tabScheduleWizard.SelectedIndex + 1;
                BannerText(this.tabScheduleWizard.SelectedIndex);
            }

            // On tab 1 the buttons are left as they were.
            if (tabScheduleWizard.SelectedIndex != 1)
            {
                // On the last tab Next is disabled, which stops SelectedIndex from moving past the
                // end.
                if (tabScheduleWizard.SelectedIndex == tabScheduleWizard.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnBack.Enabled = true;
                }
                else if ((tabScheduleWizard.SelectedIndex == 0))
                {
                    // Index 0 is reached here only when validation fails on the first tab. Next is
                    // left as it is.
                    this.btnFinish.Enabled = false;
                    this.btnBack.Enabled = false;
                }
                else
                {
                    this.btnFinish.Enabled = false;

                    btnBack.Enabled = true;
                    btnNext.Enabled = true;
                }
            }

            // The select-all box appears only on tab 1, and not for the four report node names
            // listed.
            if (this.treeScheduleReports.SelectedNode != null && tabScheduleWizard.SelectedIndex == 1 && treeScheduleReports.SelectedNode.Name != "DIG3" && treeScheduleReports.SelectedNode.Name != "ConR1" && treeScheduleReports.SelectedNode.Name != "ConR2" && treeScheduleReports.SelectedNode.Name != "ResMBReports")
            {
                this.chkSelectAll.Visible = true;
            }
            // Unlike the check above, this does not depend on the tab. One report is matched by
            // Name and two by their displayed Text.
            if (treeScheduleReports.SelectedNode != null && (treeScheduleReports.SelectedNode.Name == "RespTimeSummary" || treeScheduleReports.SelectedNode.Text == "Response Time Summary for Mailbox" || treeScheduleReports.SelectedNode.Text == "Response Time for mails from External users"))
            {
                this.CheckboxResponseTimeExcludeAutoReply.Visible = true;
                this.AutomatedMailBtn.Visible = true;
            }
            else
            {
                this.CheckboxResponseTimeExcludeAutoReply.Visible = false;
                this.AutomatedMailBtn.Visible = false;
            }
        }
    }
}
