/*
 * Collects the settings for a scheduled report task from this form and saves them to disk. Input
 * handlers keep the schedule panels and numeric boxes consistent. btnFinish_Click checks the task
 * name, then ScheduleTaskCreation asks for run credentials, finds the task-settings folder and
 * fills a one-row TaskProperties table from the form. It then calls CreateSchedule and writes that
 * table as <name>\<name>.xml. The Save* helpers serialize recipients, conversation filters and
 * holidays into a folder named from the task name box, and GetManagerName fetches a user's manager
 * display name over HTTP with a bearer token.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using Microsoft.Win32;
using System.Management.Automation;
using SPOnlineReporter;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;
using System.Data;
using Microsoft.VisualBasic;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    partial class ExchgScheduler
    {
        /// <summary>
        /// Looks up the display name of the manager of mailId by calling the users/{id}/manager
        /// path under AzureResourceUrl with authResultToken as a bearer token. The call blocks on
        /// .Result, so it holds the calling thread, which is the UI thread when a handler calls it,
        /// until the whole response is read.
        /// </summary>
        private string GetManagerName( string mailId, string authResultToken)
        {
            // Stays empty when anything in the try throws, so callers get an empty string, not an
            // exception, on network or parse failure.
            string managerName = string.Empty;
            try
            {
                System.Net.Http.HttpClient clsHttpClient = new System.Net.Http.HttpClient();
                System.Net.Http.HttpResponseMessage graphResponse;
                // The header value must be "Bearer " followed by the token. With an empty or
                // expired token the service answers with an error status, which is handled below.
                clsHttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResultToken);
                string Query = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/users/{0}/manager";
                // mailId goes into the path exactly as given, with no URL escaping, e.g. "a@b"
                // becomes .../users/a@b/manager.
                Query = string.Format(Query, mailId);
                graphResponse = clsHttpClient.GetAsync(Query, System.Net.Http.HttpCompletionOption.ResponseContentRead, CancellationToken.None).Result;
                string strResponseContent = graphResponse.Content.ReadAsStringAsync().Result;
                // A failed status is only logged, reason phrase first and body second, and the
                // code then goes on to parse the body. An error body has no displayName, so the
                // lookup below yields no name.
                try
                {
                    if (graphResponse.IsSuccessStatusCode == false)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", graphResponse.ReasonPhrase);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateadminrole", strResponseContent);
                    }
                }
                catch { }
                // The whole response is parsed as it is, so an escaped quote inside the display
                // name is read as part of the name.
                dynamic managerJson = Newtonsoft.Json.Linq.JObject.Parse(strResponseContent);
                // managerJson is dynamic, so the JToken is converted to string at run time. A JSON
                // error or a failed conversion lands in the outer catch and is logged.
                managerName = managerJson["displayName"];
            }
            catch (Exception e)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("exhgscheduler", "GetManagerName", e.Message); }
            return managerName;
        }
        /// <summary>
        /// Shows the one schedule group box that matches the chosen schedule type and hides the
        /// other four. Docking it to Fill and bringing it to front lets every group share the same
        /// area.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Hiding all groups first means at most one is visible afterwards. Text that matches
            // no case below leaves all of them hidden.
            grpScheduleInfoDaily.Visible = false;
            grpScheduleInfoWeekly.Visible = false;
            grpScheduleInfoMonthly.Visible = false;
            grpScheduleInfoOnce.Visible = false;
            grpScheduleInfoIdle.Visible = false;

            // The match is on the exact, case-sensitive item text, so renaming an item in the
            // drop-down also needs the matching case label changed here.
            switch (drpScheduleType.Text)
            {
                case "Daily":
                    grpScheduleInfoDaily.Visible = true;
                    grpScheduleInfoDaily.Dock = DockStyle.Fill;
                    grpScheduleInfoDaily.BringToFront();
                    break;
                case "Weekly":
                    grpScheduleInfoWeekly.Visible = true;
                    grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                    grpScheduleInfoWeekly.BringToFront();
                    break;
                case "Monthly":
                    grpScheduleInfoMonthly.Visible = true;
                    grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                    grpScheduleInfoMonthly.BringToFront();
                    break;
                case "Once":
                    grpScheduleInfoOnce.Visible = true;
                    grpScheduleInfoOnce.Dock = DockStyle.Fill;
                    grpScheduleInfoOnce.BringToFront();
                    break;
                case "When idle":
                    grpScheduleInfoIdle.Visible = true;
                    grpScheduleInfoIdle.Dock = DockStyle.Fill;
                    grpScheduleInfoIdle.BringToFront();
                    break;
            }
            // The start-time picker is enabled for items 0 to 3 and disabled for items 4 to 6. An
            // index outside both ranges, such as -1 with nothing selected, leaves its state as it
            // was.
            switch (drpScheduleType.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    dtpStartTime.Enabled = true;
                    break;
                case 4:
                case 5:
                case 6:
                    dtpStartTime.Enabled = false;
                    break;
            }
            this.Refresh();
        }

        /// <summary>
        /// Lets through only digits and backspace (character code 8) and stops a fourth digit. For
        /// example, with "120" in the box a '5' is blocked, but a backspace still passes.
        /// </summary>
        private void UDMin_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) && Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                // The length test does not look at any selected text, so typing over a selection
                // of a full box is also blocked.
                if (Strings.Len(UDMin.Text) == 3 && char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same digit and backspace filter as UDMin_KeyPress, but the limit is four digits.
        /// </summary>
        private void UDWeek_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) && Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(UDWeek.Text) == 4 && char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Opens the month picker seeded with the current _selectedMonths and copies its selection
        /// back only when the dialog returns OK. Cancel keeps the previous months.
        /// </summary>
        private void cmdMonths_Click(object sender, EventArgs e)
        {

            // The using block disposes the dialog after its result has been read. _selectedMonths
            // is read inside the block, before disposal.
            using (SelectMonths MonthSelection = new SelectMonths(_selectedMonths))
            {
                MonthSelection.StartPosition = FormStartPosition.CenterScreen; MonthSelection.ShowDialog();
                try
                {
                    if (MonthSelection.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        _selectedMonths = MonthSelection._selectedMonths;
                    }
                }
                catch (Exception x)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", x.Message);
                }
            }
        }

        /// <summary>
        /// OptDay and OptThe choose between a fixed day of the month and a week-and-weekday
        /// pattern. Each handler enables only the inputs that belong to its own option.
        /// </summary>
        private void OptDay_CheckedChanged(object sender, EventArgs e)
        {
            UDMonthDay.Enabled = OptDay.Checked;
            label35.Enabled = OptDay.Checked;
        }

        private void OptThe_CheckedChanged(object sender, EventArgs e)
        {
            cboWeek.Enabled = OptThe.Checked;
            cboday.Enabled = OptThe.Checked;
            label34.Enabled = OptThe.Checked;
        }

        /// <summary>
        /// Same digit and backspace filter as UDMin_KeyPress, limited to two digits.
        /// </summary>
        private void UDMonthDay_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) && Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(UDMonthDay.Text) == 2 && char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same digit and backspace filter as UDMin_KeyPress, limited to four digits.
        /// </summary>
        private void UdDay_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) && Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(UdDay.Text) == 4 && char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Asks for the export file path. The selected tree node must be a report under a category,
        /// because SelectedNode.Parent is read without a null check.
        /// </summary>
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog savFile = new System.Windows.Forms.SaveFileDialog();
            // With the overwrite prompt off, choosing an existing file gives no warning here. What
            // happens to an existing file is set later by the overwrite or rename option stored in
            // OverwriteConditions.
            savFile.OverwritePrompt = false;
            if (treeScheduleReports.SelectedNode.Parent.Name == "lstMailGrowthReport") // 544 added for MailGrowth
            {
                savFile.Filter = "Excel file (*.xlsx)|*.xlsx";
            }
            else
                savFile.Filter = "Csv file (*.csv)|*.csv|Excel file (*.xlsx)|*.xlsx|Web page (*.html)|*.html";

            // The dialog result is not checked. On cancel FileName keeps its default empty value
            // and the export path box is cleared.
            savFile.ShowDialog(this);
            txtExportPath.Text = savFile.FileName;
        }

        /// <summary>
        /// Validates the task name before ScheduleTaskCreation runs. The trimmed name becomes a
        /// folder name and an .xml file name, so it must be non-empty and usable as a file name.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            bool isValidTask = true;
            if (txtTaskName.Text.Trim() == "")
            {
                MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Dots are rejected as well as characters that Path reports as invalid, so
            // "Weekly.Report" is refused even though it is a legal file name.
            if (txtTaskName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || txtTaskName.Text.Trim().Contains('.'))
            {
                isValidTask = false;
            }
            if (isValidTask)
            {
                ScheduleTaskCreation();
            }
            else
            {
                MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the Task", "Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }


        /// <summary>
        /// Builds and saves a scheduled task. The steps run in order: get the run credentials, find
        /// and create the settings folder, refuse a duplicate name unless in edit mode, fill the
        /// TaskProperties row, call CreateSchedule, then write the XML and close the form. Any
        /// exception is logged and the form stays open.
        /// </summary>
        private void ScheduleTaskCreation()
        {
            try
            {
                // scheduleExists is cleared here and tested again after CreateSchedule, so its
                // value at that point decides whether the task XML is written.
                scheduleExists = false;
                ScheduleTaskCredentials frmCredentials = new ScheduleTaskCredentials();
                frmCredentials.DialogResult = DialogResult.None;
                frmCredentials.StartPosition = FormStartPosition.CenterScreen;
                frmCredentials.ShowDialog();
                // Closing or cancelling the credentials dialog ends the method with nothing saved.
                if (frmCredentials.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    string dataPath = string.Empty;
                    // The config folder is CommonApplicationData\Pelvera\Pelvera Office 365
                    // Management Suite\6x\Config. It is created if missing, so the settings.xml
                    // lookup below does not fail on a fresh machine.
                    string strLoc = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(strLoc))
                    {
                        Directory.CreateDirectory(strLoc);
                    }
                    string strXmlPath = string.Format("{0}\\settings.xml", strLoc);
                    if (!File.Exists(strXmlPath))
                    {
                        dataPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter");
                    }
                    else
                    {
                        XDocument reg = XDocument.Load(strXmlPath);
                        // Each AppdataFolder element overwrites dataPath, so the last one in the
                        // file wins. An element without Location throws inside the try and is
                        // logged, and dataPath keeps its earlier value.
                        foreach (XElement node in reg.Descendants("AppdataFolder"))
                        {
                            try
                            {
                                dataPath = string.Format("{0}\\{1}\\{2}", node.Element("Location").Value, "Task Settings", "ExchgOnlineReporter");
                            }
                            catch (Exception x)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmSPDetails", "AppDataFolderRead", x.Message);

                            }
                        }
                    }

                    // If settings.xml exists but yields no path, dataPath is still empty.
                    // CreateDirectory then throws, and the outer catch logs the error without
                    // saving anything.
                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }
                    // The name was already checked in btnFinish_Click, so this branch matters only
                    // if this method is called from somewhere else.
                    if (txtTaskName.Text.Trim() == string.Empty)
                    {
                        MessageBox.Show("Task name cannot be empty", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    else if (taskExists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text.Trim())) &&isEditMode == false)
                    {
                        MessageBox.Show("Task with the same name already exists. Create a Task with an unique name", "Create Task", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    else
                    {
                        // The table holds a single row. Columns added without a type are strings,
                        // so values such as bools and the InactiveDays integers are stored as
                        // their text form, e.g. 14 becomes "14". Only the two folder flags are
                        // typed bool.
                        DataTable scheduledTask = new DataTable("TaskProperties");

                        scheduledTask.Columns.Add("ReportName");
                        scheduledTask.Columns.Add("ReportHeader");
                        scheduledTask.Columns.Add("ReportCategory");
                        scheduledTask.Columns.Add("ReportCategoryHeader");
                        scheduledTask.Columns.Add("StartDate");
                        scheduledTask.Columns.Add("EndDate");
                        scheduledTask.Columns.Add("StatisticsType");
                        scheduledTask.Columns.Add("InactiveDays");
                        scheduledTask.Columns.Add("ExportChecked");
                        scheduledTask.Columns.Add("ExportPath");
                        scheduledTask.Columns.Add("OverwriteConditions");
                        scheduledTask.Columns.Add("UserName");
                        scheduledTask.Columns.Add("EmailChecked");
                        scheduledTask.Columns.Add("EmailtoOwnerChecked");
                        scheduledTask.Columns.Add("EmailOwnerAttachmentFormat");
                        scheduledTask.Columns.Add("EmailOwnerCompressChecked");
                        scheduledTask.Columns.Add("EmailtoManualChecked");
                        scheduledTask.Columns.Add("SmtpServer");
                        scheduledTask.Columns.Add("EmailFrom");
                        scheduledTask.Columns.Add("EmailTo");
                        scheduledTask.Columns.Add("EmailSubject");
                        scheduledTask.Columns.Add("EmailAttachmentFormat");
                        scheduledTask.Columns.Add("EmailCompressChecked");
                        scheduledTask.Columns.Add("EmailBodyText");
                        scheduledTask.Columns.Add("strCustomFields1");
                        scheduledTask.Columns.Add("strCustomFields2");

                        scheduledTask.Columns.Add("Description");
                        scheduledTask.Columns.Add("TenantName");
                        scheduledTask.Columns.Add("Exceed");
                        scheduledTask.Columns.Add("InternalSignal");
                        scheduledTask.Columns.Add("RecipientSelection");
                        scheduledTask.Columns.Add("AllOrOne");
                        scheduledTask.Columns.Add("DateSeries");

                        scheduledTask.Columns.Add("CurrentView");
                        scheduledTask.Columns.Add("IncludeSubFolders", typeof(bool));
                        scheduledTask.Columns.Add("IncludeCustomFolders", typeof(bool));

                        DataRow dr = scheduledTask.NewRow();
                        // Name fields identify the report and its category. Header fields keep the
                        // text shown in the tree.
                        dr["ReportName"] = treeScheduleReports.SelectedNode.Name;
                        dr["ReportCategory"] = treeScheduleReports.SelectedNode.Parent.Name;

                        dr["ReportHeader"] = treeScheduleReports.SelectedNode.Text;
                        dr["ReportCategoryHeader"] = treeScheduleReports.SelectedNode.Parent.Text.Trim();
                        dr["UserName"] = MailSuite.Support.Valuestore.UserName;

                        // Makes sure a stored profile exists for the signed-in user, whose name
                        // goes into the UserName column above.
                        ProfileManager objProfile = new ProfileManager();
                        if (!objProfile.IsProfileExists(MailSuite.Support.Valuestore.UserName))
                        {
                            objProfile.AddProfile(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                        }
                       

                        dr["StartDate"] = dateTimePicker1.Value.Date;
                        // Extends the end date to 23:59:59 of the chosen day, so the range
                        // includes that whole final day.
                        dr["EndDate"] = dateTimePicker2.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59d);

                        if (rdbSummaryView.Checked) dr["CurrentView"] = "Summary"; else dr["CurrentView"] = "Details";
                        dr["IncludeSubFolders"] = chkSubFolders.Checked;
                        dr["IncludeCustomFolders"] = chkCustomFolder.Checked;


                        dr["DateSeries"] = "";
                        // For conversation and DIG reports, except ConR3 and the three
                        // response-time reports, the dates come from lstProp[0] instead of the two
                        // pickers. lstProp must then hold at least one entry.
                        if (treeScheduleReports.SelectedNode.Parent.Name == "ConvRep" || treeScheduleReports.SelectedNode.Parent.Name == "DIGActivity")
                        {
                            if (treeScheduleReports.SelectedNode.Name != "ConR3" 
                                && treeScheduleReports.SelectedNode.Text != "Response Time Summary for Mailbox"
                                && treeScheduleReports.SelectedNode.Text != "Response Time Summary for Shared Mailbox"
                                && treeScheduleReports.SelectedNode.Text != "Response Time for mails from External users")
                            {
                                // If the lower-cased FieldValue has no "or" in it, FieldDate is
                                // split on '&'. For example, "X&Y" gives start X and end Y, and a
                                // value with no '&' gives the same text for both.
                                if (lstProp[0].FieldValue.ToLower().Contains("or") == false)
                                {
                                    dr["StartDate"] = lstProp[0].FieldDate.Split('&').First();
                                    dr["EndDate"] = lstProp[0].FieldDate.Split('&').Last();
                                    dr["DateSeries"] = lstProp[0].FieldValue;

                                }
                                else
                                {
                                    // Otherwise the whole FieldDate becomes the start and
                                    // DateTime.MinValue is stored as the end.
                                    dr["StartDate"] = lstProp[0].FieldDate;
                                   dr["EndDate"] = DateTime.MinValue;
                                    dr["DateSeries"] = lstProp[0].FieldValue;
                                }
                            }
                        }
                        // If none of the four radio buttons is checked, StatisticsType is left as
                        // DBNull in the row.
                        if (rbdaily.Checked)
                            dr["StatisticsType"] = "Daily";
                        else if (rbweekly.Checked) dr["StatisticsType"] = "Weekly";
                        else if (rbmonthly.Checked) dr["StatisticsType"] = "Monthly";
                        else if (rbyearly.Checked) dr["StatisticsType"] = "Yearly";

                        // Any choice other than 7, 14, 30 or 60 days, including none, is stored as
                        // 90.
                        if (rdb7days.Checked) dr["InactiveDays"] = 7;
                        else if (rdb14days.Checked) dr["InactiveDays"] = 14;
                        else if (rdb30days.Checked) dr["InactiveDays"] = 30;
                        else if (rdb60days.Checked) dr["InactiveDays"] = 60;
                        else dr["InactiveDays"] = 90;



                        // The export path is kept only when export is on, so a path typed earlier
                        // is dropped when export is unchecked.
                        dr["ExportChecked"] = chkExport.Checked;
                        if (chkExport.Checked == true)
                        {
                            dr["ExportPath"] = txtExportPath.Text;
                        }
                        else
                        {
                            dr["ExportPath"] = string.Empty;
                        }
                        // Anything other than overwrite is stored as "rename".
                        if (rdbExportOverwrite.Checked == true)
                        {
                            dr["OverwriteConditions"] = "overwrite";
                        }
                        else
                        {
                            dr["OverwriteConditions"] = "rename";
                        }

                        try
                        {
                            dr["EmailtoOwnerChecked"] = rbtnSendEmailtoOwner.Checked;
                        }
                        catch { }
                        dr["EmailChecked"] = chkEmail.Checked;
                        // With email on, every email field is taken from the form. With it off,
                        // the text fields are blanked, but the owner, manual and compress check
                        // states are still stored.
                        if (chkEmail.Checked == true)
                        {
                            dr["EmailtoOwnerChecked"] = rbtnSendEmailtoOwner.Checked;
                            dr["EmailOwnerAttachmentFormat"] = cmbownerAttachment.Text.Trim();
                            dr["EmailOwnerCompressChecked"] = chkownerCompress.Checked;
                            dr["EmailtoManualChecked"] = rbtnManualEmail.Checked;
                            dr["SmtpServer"] = txtSmtp.Text;
                            dr["EmailFrom"] = txtFrom.Text;
                            dr["EmailTo"] = txtTo.Text;
                            dr["EmailSubject"] = txtSubject.Text;
                            dr["EmailAttachmentFormat"] = cmbAttachmentFormat.Text.Trim();
                            dr["EmailCompressChecked"] = chkCompress.Checked;
                            dr["EmailBodyText"] = txtBodyCOntent.Text;
                        }
                        else
                        {
                            dr["EmailtoOwnerChecked"] = rbtnSendEmailtoOwner.Checked;
                            dr["EmailOwnerAttachmentFormat"] = "";
                            dr["EmailOwnerCompressChecked"] = chkownerCompress.Checked;
                            dr["EmailtoManualChecked"] = rbtnManualEmail.Checked;
                            dr["SmtpServer"] = "";
                            dr["EmailFrom"] = "";
                            dr["EmailTo"] = "";
                            dr["EmailSubject"] = "";
                            dr["EmailAttachmentFormat"] = "";
                            dr["EmailCompressChecked"] = chkCompress.Checked;
                            dr["EmailBodyText"] = "";

                        }
                        // A missing or empty custom-field selection is stored as "", not left as
                        // DBNull.
                        try
                        {
                            if (!string.IsNullOrEmpty(SelectedCustomFieldTable1))
                            {
                                dr["strCustomFields1"] = SelectedCustomFieldTable1;
                            }
                            else
                            {
                                dr["strCustomFields1"] = "";
                            }
                            if (!string.IsNullOrEmpty(SelectedCustomFieldTable2))
                            {
                                dr["strCustomFields2"] = SelectedCustomFieldTable2;
                            }
                        
                            else
                            {
                                dr["strCustomFields2"] = "";
                            }
                        }
                        catch { }
                        dr["TenantName"] = MailSuite.Support.Valuestore.TenantName;
                        dr["Description"] = txtDescription.Text;

                        // These four columns start empty and are filled only for the report types
                        // tested below. Every other report saves them as "".
                        dr["Exceed"] = "";
                        dr["InternalSignal"] = "";
                        dr["RecipientSelection"] = "";
                        dr["AllOrOne"] = "";
                        if (treeScheduleReports.SelectedNode.Name == "ConR2" || treeScheduleReports.SelectedNode.Name == "ConR1")
                        {
                            dr["Exceed"] = exdSchedulerValue;
                            dr["InternalSignal"] = isInclInternal;
                            dr["RecipientSelection"] = PgConversationInitial.strUserSelection;
                            dr["AllOrOne"] = ConversationSettings.howMany;
                        }
                        else if (treeScheduleReports.SelectedNode.Name == "ConR3")
                        {
                            // Joins the subject criterion and its text with the "[VSS]" marker,
                            // e.g. "A" and "B" become "A[VSS]B". Code that reads this column must
                            // split on that same marker.
                            dr["Exceed"] = CboSubjectCriteria.Text + "[VSS]" + txtSubjectCriteria.Text;
                        }
                        else if (treeScheduleReports.SelectedNode.Name == "DIG3")
                        {
                            dr["RecipientSelection"] = PgConversationInitial.strUserSelection;
                        }

                        // Called before the XML is written. If it throws, the outer catch logs the
                        // error and no task file is saved.
                        CreateSchedule(txtTaskName.Text.Trim(), frmCredentials.taskUser, frmCredentials.taskPass);
                        // In edit mode the file is rewritten even when the schedule already
                        // exists. Otherwise an existing schedule means nothing is saved.
                        if (scheduleExists == false || isEditMode == true)
                        {
                            scheduledTask.Rows.Add(dr);
                            // The task folder is created if it is missing. In edit mode it already
                            // exists and is reused.
                            if (Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text.Trim())) == false)
                            {
                                Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text.Trim()));
                            }
                          
                            // WriteXml replaces any existing <name>.xml. The form closes only
                            // after the write succeeds, so a failed write leaves the dialog open
                            // for another try.
                            scheduledTask.WriteXml(dataPath + @"\" + txtTaskName.Text.Trim() + @"\" +  txtTaskName.Text.Trim() + ".xml");
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", "Task " + txtTaskName.Text + " is scheduled");
                          
                            this.Close();
                        }
                        else
                        {
                            MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            catch (Exception x) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", x.Message); }
        }

        /// <summary>
        /// Returns true only when a directory exists at the given path. A file with that name
        /// returns false.
        /// </summary>
        public bool taskExists(string filePath)
        {
            if (Directory.Exists(filePath))
                return true;

            return false;
        }
        /// <summary>
        /// Serializes the checked recipients into Recipients.xml in the task folder. Each item must
        /// have sub-items 1 to 4 (address, distinguished name, alias and identity), with the
        /// display name in the item text.
        /// </summary>
        private void SaveAdditionalSelection(string dataPath)
        {
            try
            {
                MailExport.RecipientMappingList objForMapping = new MailExport.RecipientMappingList();

                // Only checked items are saved. If items exist but none are checked, an empty list
                // is still written.
                if (RecipientsListview.Items.Count > 0)
                {
                    foreach (ListViewItem rowFlag in this.RecipientsListview.CheckedItems)
                    {
                        // A row without enough sub-items throws here. It is logged and skipped,
                        // and the other rows are still saved.
                        try
                        {
                            MailExport.RecipientDetails objDetails = new MailExport.RecipientDetails();
                            string strAddress = rowFlag.SubItems[1].Text;
                            string strDisplayName = rowFlag.Text;
                            string strDistName = rowFlag.SubItems[2].Text;
                            string strAlias = rowFlag.SubItems[3].Text;
                            string Identity = rowFlag.SubItems[4].Text;

                            if (strAddress != null && strDisplayName != null)
                            {
                                objDetails.smtpAddress = strAddress;
                                objDetails.displayName = strDisplayName;
                                objDetails.distinguishedname = strDistName;
                                objDetails.alias = strAlias;
                                objDetails.identity = Identity;
                                objForMapping.mappingDetails.Add(objDetails);
                            }
                        }
                        catch (Exception w)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", w.Message);
                        }
                    }
                }

                if (objForMapping != null)
                {
                    // This folder name uses the untrimmed task name, while ScheduleTaskCreation
                    // trims it. The two refer to the same folder only when the name has no leading
                    // or trailing spaces.
                    if (Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text)) == false)
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text));
                    }
                    System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(MailExport.RecipientMappingList));
                    // The StreamWriter replaces any existing Recipients.xml.
                    System.IO.StreamWriter fileWrite = new System.IO.StreamWriter(dataPath + @"\" + txtTaskName.Text + @"\Recipients.xml");
                    writer.Serialize(fileWrite, objForMapping);
                    fileWrite.Close();
                }
            }
            catch (Exception x)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", x.Message);
            }
            // This message is written whether or not the save above succeeded.
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients()", "Task " + txtTaskName.Text + " is scheduled");
        }

        /// <summary>
        /// Turns each addnlFilter entry into a conversation record and serializes the list to
        /// Conversation.xml in the task folder. ObjAttribute maps to Attribute, ObjName to
        /// ObjectName and ObjValue to MailAddress.
        /// </summary>
        private void SaveConversationSettings(string dataPath)
        {
            try
            {
                MailArchiver.ConversationMappingList objForMapping = new MailArchiver.ConversationMappingList();
                foreach (AllRecordAccord rowFlag in addnlFilter)
                {
                    // An entry that fails to map is logged and left out, and the rest are still
                    // written.
                    try
                    {
                        MailExport.ConversationDetails objDetails = new MailExport.ConversationDetails();
                        objDetails.Attribute = rowFlag.ObjAttribute;
                        objDetails.ObjectName = rowFlag.ObjName;
                        objDetails.MailAddress = rowFlag.ObjValue;
                        objForMapping.ConversationList.Add(objDetails);
                    }
                    catch (Exception x)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveConversationSettings - I", x.Message);
                    }
                }

                if (objForMapping != null)
                {
                    if (Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text)) == false)
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text));
                    }
                    System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(MailArchiver.ConversationMappingList));
                    System.IO.StreamWriter fileWrite = new System.IO.StreamWriter(dataPath + @"\" + txtTaskName.Text + @"\Conversation.xml");
                    writer.Serialize(fileWrite, objForMapping);
                    fileWrite.Close();
                }
            }
            catch (Exception x) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveConversationSettings - II", x.Message); }
        }

        /// <summary>
        /// Converts each entry of lstHollDays into a holiday record and serializes the list to
        /// Holiday.xml in the task folder.
        /// </summary>
        private void SaveHolidaySettings(string dataPath)
        {
            try
            {
                MailArchiver.HolidayMappingList objForMapping = new MailArchiver.HolidayMappingList();
                foreach (Holiday rowFlag in lstHollDays)
                {
                    try
                    {
                        MailExport.HolidayDetails objDetails = new MailExport.HolidayDetails();

                        // Every field starts as "", so a holiday without week-offs, work hours or
                        // dates still serializes with empty strings.
                        objDetails.WeekOff = string.Empty;
                        objDetails.StartHours = string.Empty;
                        objDetails.EndHours = string.Empty;
                        objDetails.ExceptionDates = string.Empty;


                        if (rowFlag.WeekOff != null)
                        {
                            foreach (System.DayOfWeek rowDays in rowFlag.WeekOff)
                            {
                                // Days are joined with a trailing ';', e.g. Saturday and Sunday
                                // become "Saturday;Sunday;".
                                objDetails.WeekOff = objDetails.WeekOff + rowDays + ";";
                            }
                        }
                        if (rowFlag.WorkHours != null)
                        {
                            // StartHours takes WorkHours[1] and EndHours takes WorkHours[0]. The
                            // list must have at least two entries, or this throws and the holiday
                            // is skipped.
                            objDetails.StartHours = rowFlag.WorkHours[1].ToString();
                            objDetails.EndHours = rowFlag.WorkHours[0].ToString();
                        }
                        // DatesPack is not null-checked, so a null list throws and that holiday is
                        // logged and skipped. Dates use the short date format of the current
                        // culture.
                        foreach (System.DateTime rowDays in rowFlag.DatesPack)
                        {
                            objDetails.ExceptionDates = objDetails.ExceptionDates + rowDays.ToShortDateString() + ";";
                        }
                        objForMapping.HolidayList.Add(objDetails);
                    }
                    catch (Exception x)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveHolidaySettings - I", x.Message);
                    }
                }

                if (objForMapping != null)
                {
                    if (Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text)) == false)
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text));
                    }
                    System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(MailArchiver.HolidayMappingList));
                    System.IO.StreamWriter fileWrite = new System.IO.StreamWriter(dataPath + @"\" + txtTaskName.Text + @"\Holiday.xml");
                    writer.Serialize(fileWrite, objForMapping);
                    fileWrite.Close();
                }
            }
            catch (Exception x) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveHolidaySettings - II", x.Message); }
        }

        /// <summary>
        /// Does the same as SaveAdditionalSelection but reads only sub-items 1 and 2, and always
        /// saves alias and identity as "". It works with list views that have only address and
        /// distinguished-name columns.
        /// </summary>
        private void SaveRecipients(string dataPath)
        {
            try
            {
                MailExport.RecipientMappingList objForMapping = new MailExport.RecipientMappingList();

                if (RecipientsListview.Items.Count > 0)
                {
                    // Only checked rows are saved, and a row that throws is logged and skipped.
                    foreach (ListViewItem rowFlag in this.RecipientsListview.CheckedItems)
                    {
                        try
                        {
                            MailExport.RecipientDetails objDetails = new MailExport.RecipientDetails();
                            string strAddress = rowFlag.SubItems[1].Text;
                            string strDisplayName = rowFlag.Text;
                            string strDistName = rowFlag.SubItems[2].Text;
                            string strAlias = string.Empty;
                            string Identity = string.Empty;
                            if (strAddress != null && strDisplayName != null)
                            {
                                objDetails.smtpAddress = strAddress;
                                objDetails.displayName = strDisplayName;
                                objDetails.distinguishedname = strDistName;
                                objDetails.alias = strAlias;
                                objDetails.identity = Identity;
                                objForMapping.mappingDetails.Add(objDetails);
                            }
                        }
                        catch (Exception w)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "temptaskcreation_lstRecipientUsers_foreach", w.Message);
                        }
                    }
                }

                if (objForMapping != null)
                {
                    if (Directory.Exists(string.Format("{0}\\{1}", dataPath, txtTaskName.Text)) == false)
                    {
                        Directory.CreateDirectory(string.Format("{0}\\{1}", dataPath, txtTaskName.Text));
                    }
                    System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(MailExport.RecipientMappingList));
                    // Replaces any existing Recipients.xml in the task folder named from the
                    // untrimmed task name box.
                    System.IO.StreamWriter fileWrite = new System.IO.StreamWriter(dataPath + @"\" + txtTaskName.Text + @"\Recipients.xml");
                    writer.Serialize(fileWrite, objForMapping);
                    fileWrite.Close();
                }
            }
            catch (Exception x)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", x.Message);
            }
            // Logged whether or not the serialization above succeeded.
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients()", "Task " + txtTaskName.Text + " is scheduled");
        }
    }

}
