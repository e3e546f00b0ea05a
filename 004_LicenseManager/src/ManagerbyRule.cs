using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;

namespace LicenseManager
{
    /// <summary>
    /// The task page of the licensing-by-rules wizard (011 hosts panel5 in its PgTaskCreation): the
    /// task's name and description, and whether and when the Windows Task Scheduler runs it with
    /// LicTaskRunner. What is typed stands in the statics that the wizard reads when it saves the
    /// task; a task being edited keeps its name.
    /// </summary>
    public class ManagerbyRule
    {
        private const string ModuleName = "ManagerbyRule";
        private static readonly ScheduleTaskRunType[] RunTypes = { ScheduleTaskRunType.Daily, ScheduleTaskRunType.Weekly, ScheduleTaskRunType.Monthly, ScheduleTaskRunType.Once };

        public static string TaskName = string.Empty;
        public static bool ScheduleChecked;
        public static string taskDescription = string.Empty;

        public Panel panel5 = new Panel();
        private TextBox txtTaskName = new TextBox();
        private TextBox txtDescription = new TextBox();
        private CheckBox chkSchedule = new CheckBox();
        private ComboBox cmbRunType = new ComboBox();
        private DateTimePicker dtpStart = new DateTimePicker();
        private NumericUpDown udInterval = new NumericUpDown();
        private readonly bool isEditMode;

        public ManagerbyRule(string scheduleTaskName, bool isEditMode)
        {
            this.isEditMode = isEditMode;
            Label lblTaskName = new Label { Text = "Task name:", Left = 10, Top = 14, AutoSize = true };
            txtTaskName.SetBounds(120, 10, 300, 22);
            Label lblDescription = new Label { Text = "Description:", Left = 10, Top = 44, AutoSize = true };
            txtDescription.SetBounds(120, 40, 300, 60);
            txtDescription.Multiline = true;
            chkSchedule.Text = "Run this task on a schedule";
            chkSchedule.SetBounds(10, 112, 300, 22);
            Label lblRunType = new Label { Text = "Run:", Left = 30, Top = 144, AutoSize = true };
            cmbRunType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRunType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once" });
            cmbRunType.SelectedIndex = 0;
            cmbRunType.SetBounds(120, 140, 150, 22);
            Label lblInterval = new Label { Text = "Every (days, weeks or day of month):", Left = 30, Top = 174, AutoSize = true };
            udInterval.Minimum = 1;
            udInterval.Maximum = 31;
            udInterval.SetBounds(260, 170, 60, 22);
            Label lblStart = new Label { Text = "Starting:", Left = 30, Top = 204, AutoSize = true };
            dtpStart.Format = DateTimePickerFormat.Custom;
            dtpStart.CustomFormat = "yyyy-MM-dd HH:mm";
            dtpStart.SetBounds(120, 200, 200, 22);
            panel5.Dock = DockStyle.Fill;
            panel5.Controls.AddRange(new Control[] { lblTaskName, txtTaskName, lblDescription, txtDescription, chkSchedule, lblRunType, cmbRunType, lblInterval, udInterval, lblStart, dtpStart });

            txtTaskName.TextChanged += (sender, e) => TaskName = txtTaskName.Text.Trim();
            txtDescription.TextChanged += (sender, e) => taskDescription = txtDescription.Text;
            chkSchedule.CheckedChanged += (sender, e) => EnableSchedule();
            TaskName = isEditMode ? scheduleTaskName : string.Empty;
            taskDescription = string.Empty;
            txtTaskName.Text = TaskName;
            txtTaskName.ReadOnly = isEditMode;
        }

        /// <summary>The schedule's settings can be changed only while the task is to be scheduled.</summary>
        public void EnableSchedule()
        {
            ScheduleChecked = chkSchedule.Checked;
            cmbRunType.Enabled = udInterval.Enabled = dtpStart.Enabled = chkSchedule.Checked;
        }

        /// <summary>Shows the schedule of a task being edited (scheduleDetails is null where it has none).</summary>
        public void SetScheduleProperties(ScheduleTaskSettings scheduleDetails, bool isScheduleMode)
        {
            try
            {
                chkSchedule.Checked = isScheduleMode && scheduleDetails != null;
                if (chkSchedule.Checked && scheduleDetails.Triggers.Count > 0)
                {
                    ScheduleTrigger trigger = scheduleDetails.Triggers[0];
                    int index = Array.IndexOf(RunTypes, trigger.ScheduleRunType);
                    cmbRunType.SelectedIndex = index < 0 ? 0 : index;
                    int interval = trigger.ScheduleRunType == ScheduleTaskRunType.Weekly ? trigger.WeeksInterval : trigger.ScheduleRunType == ScheduleTaskRunType.Monthly ? int.Parse(trigger.DaysOfMonth ?? "1") : trigger.DaysInterval;
                    udInterval.Value = Math.Max(udInterval.Minimum, Math.Min(udInterval.Maximum, interval));
                    dtpStart.Value = trigger.StartDateTime;
                }
                EnableSchedule();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetScheduleProperties", ex.Message);
            }
        }

        /// <summary>
        /// Registers the task with the Windows Task Scheduler to start LicTaskRunner with the task's
        /// name, under the account given, and keeps its settings in ScheduleDetails.xml beside the
        /// task's files, where the task list and the edit wizard read them.
        /// </summary>
        public void CreateSchedule(string taskName, string userName, string password)
        {
            try
            {
                ScheduleTaskSettings settings = new ScheduleTaskSettings();
                settings.ScheduleTaskName = taskName;
                settings.UserName = userName;
                settings.Password = password;
                settings.StartDateTime = dtpStart.Value;
                settings.Actions.Add(new ScheduleTaskAction { ScheduleTaskRunnerAbsolutePath = Application.StartupPath + "\\LicTaskRunner.exe", ScheduleTaskRunnerArguments = Common.DoubleQuoted(taskName) });
                ScheduleTrigger trigger = new ScheduleTrigger { EnableSchedule = true, ScheduleRunType = RunTypes[cmbRunType.SelectedIndex], StartDateTime = dtpStart.Value };
                int interval = (int)udInterval.Value;
                switch (trigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.Daily:
                        trigger.DaysInterval = interval;
                        break;
                    case ScheduleTaskRunType.Weekly:
                        trigger.WeeksInterval = interval;
                        trigger.SelectedWeekDays = dtpStart.Value.DayOfWeek.ToString().ToUpper();
                        break;
                    case ScheduleTaskRunType.Monthly:
                        trigger.DaysOfMonth = interval.ToString();
                        break;
                }
                settings.Triggers = new List<ScheduleTrigger> { trigger };
                if (isEditMode)
                {
                    settings.DeleteTask(taskName);
                }
                string message = string.Empty;
                if (!settings.SaveSettings(ref message))
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", message);
                }
                settings.SaveTaskSettingsToXMLFile(Path.Combine(frmLicenses.getLogFOlder(), "Task Settings", "License Manager", taskName, "ScheduleDetails.xml"));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
            }
        }
    }
}
