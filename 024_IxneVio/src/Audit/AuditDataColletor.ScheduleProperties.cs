/*
 * Fills the scheduling controls held in scheduleSettUI from saved task settings, and ticks the
 * saved audit events in the report list boxes of this window. LoadScheduleProperties reads only
 * the first trigger and picks the drop-down label through GetScheduleTypeInString. It then hides
 * every detail group and shows the one that fits the run type. SelectReport matches the entries in
 * editSelectedEvents to list boxes by name and to list items by tag. Each method logs its
 * exceptions through ErrorLog and does not rethrow, so a failure leaves the controls partly
 * filled.
 */
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using PelveraTaskScheduler;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Scheduler;
using ListBox = System.Windows.Controls.ListBox;
using CheckBox = System.Windows.Controls.CheckBox;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditDataColletor.xaml
    /// </summary>
    public partial class AuditDataColletor : System.Windows.Window
    {
        /// <summary>
        /// The drop-down label is set first and the detail group afterwards, so a failure in a case
        /// branch still leaves the type, task name and start time in place.
        /// </summary>
        private void LoadScheduleProperties(ScheduleTaskSettings scheduleDetails)
        {
            try
            {

                // Only the first trigger is read, and any later triggers are ignored. An empty
                // Triggers list throws here, and the catch below logs it before any control has
                // been changed.
                ScheduleTrigger objTrigger = scheduleDetails.Triggers[0];
                string scheduleString = GetScheduleTypeInString(objTrigger.ScheduleRunType);

                // IndexOf returns -1 when the label is not in the drop-down, which clears the
                // selection. This happens for any unlisted run type, because
                // GetScheduleTypeInString returns an empty string for them.
                int index = scheduleSettUI.drpScheduleType.Items.IndexOf(scheduleString);
                scheduleSettUI.drpScheduleType.SelectedIndex = index;

                // All five groups are hidden before one is shown. Without this, a group shown by
                // an earlier load would stay visible under the new one.
                scheduleSettUI.grpScheduleInfoDaily.Visible = false;
                scheduleSettUI.grpScheduleInfoWeekly.Visible = false;
                scheduleSettUI.grpScheduleInfoMonthly.Visible = false;
                scheduleSettUI.grpScheduleInfoOnce.Visible = false;
                scheduleSettUI.grpScheduleInfoIdle.Visible = false;

                scheduleSettUI.txtTaskName.Text = scheduleDetails.ScheduleTaskName;

                scheduleSettUI.grpScheduleSettings.Enabled = true;

                // The start time is set for every run type, including startup and logon, which
                // show no detail group.
                scheduleSettUI.dtpStartTime.Value = objTrigger.StartDateTime;
                //Get schedule Type
                switch (objTrigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.OnDaily:
                        scheduleSettUI.grpScheduleInfoDaily.Visible = true;
                        scheduleSettUI.grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoDaily.BringToFront();

                        // The interval is turned into text and parsed back to a decimal, so a
                        // daily interval of 3 sets the counter to 3. If the control rejects the
                        // value, the rest of this case is skipped and the error is logged.
                        scheduleSettUI.UdDay.Value = Decimal.Parse(objTrigger.DaysInterval.ToString());
                        break;

                    case ScheduleTaskRunType.OnMonthly:
                        scheduleSettUI.grpScheduleInfoMonthly.Visible = true;
                        scheduleSettUI.grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoMonthly.BringToFront();

                        // DaysOfMonth is held as a string and must be a single number, since a
                        // list such as "1,15" would fail to parse.
                        scheduleSettUI.UDMonthDay.Value = Decimal.Parse(objTrigger.DaysOfMonth);
                        // The months are stored on scheduleSettUI's field and are not put into a
                        // visible control here.
                        scheduleSettUI._selectedMonths = objTrigger.SelectedMonths;
                        break;

                    // The weekday form of the monthly schedule reuses the monthly group, and
                    // checking OptThe selects that form instead of the day-number form.
                    case ScheduleTaskRunType.OnMonthlyWeekDays:
                        scheduleSettUI.grpScheduleInfoMonthly.Visible = true;
                        scheduleSettUI.grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoMonthly.BringToFront();

                        scheduleSettUI.OptThe.Checked = true;

                        scheduleSettUI.cboWeek.Text = objTrigger.SelectedWeekParts;
                        scheduleSettUI.cboday.Text = objTrigger.SelectedWeekDays;
                        scheduleSettUI._selectedMonths = objTrigger.SelectedMonths;
                        break;

                    case ScheduleTaskRunType.OnWeekly:

                        // Every day box is cleared first, so only the days named in this trigger
                        // end up ticked.
                        scheduleSettUI.chkMonday.Checked = false;
                        scheduleSettUI.chkTuesday.Checked = false;
                        scheduleSettUI.chkWednessday.Checked = false;
                        scheduleSettUI.chkThursday.Checked = false;
                        scheduleSettUI.chkFriday.Checked = false;
                        scheduleSettUI.chkSaturday.Checked = false;
                        scheduleSettUI.chkSunday.Checked = false;

                        string[] weekDays = null;

                        // The days are split on the exact separator " | ". For example, "MONDAY |
                        // FRIDAY" gives two items, and Monday and Friday are ticked. Matching is
                        // exact and case-sensitive, so "Monday" or an unknown token ticks nothing.
                        weekDays = Strings.Split(objTrigger.SelectedWeekDays, " | ");

                        // UBound returns the last index, so the loop visits every element, from 0
                        // to Length - 1.
                        for (var i = 0; i <= Information.UBound(weekDays, 1); i++)
                        {
                            switch (weekDays[i].ToString())
                            {
                                case "MONDAY":
                                    scheduleSettUI.chkMonday.Checked = true;
                                    break;

                                case "TUESDAY":
                                    scheduleSettUI.chkTuesday.Checked = true;
                                    break;

                                case "WEDNESDAY":
                                    scheduleSettUI.chkWednessday.Checked = true;
                                    break;

                                case "THURSDAY":
                                    scheduleSettUI.chkThursday.Checked = true;
                                    break;

                                case "FRIDAY":
                                    scheduleSettUI.chkFriday.Checked = true;
                                    break;

                                case "SATURDAY":
                                    scheduleSettUI.chkSaturday.Checked = true;
                                    break;

                                case "SUNDAY":
                                    scheduleSettUI.chkSunday.Checked = true;
                                    break;
                            }
                        }

                        // The weekly group is shown after the boxes are set, so it appears already
                        // filled in.
                        scheduleSettUI.grpScheduleInfoWeekly.Visible = true;
                        scheduleSettUI.grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoWeekly.BringToFront();

                        scheduleSettUI.UDWeek.Value = Decimal.Parse(objTrigger.WeeksInterval.ToString());

                        break;

                    case ScheduleTaskRunType.OnTime:

                        scheduleSettUI.grpScheduleInfoOnce.Visible = true;
                        scheduleSettUI.grpScheduleInfoOnce.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoOnce.BringToFront();

                        // DtpOnce gets the same StartDateTime that was already put into
                        // dtpStartTime above.
                        scheduleSettUI.DtpOnce.Value = objTrigger.StartDateTime;
                        break;

                    case ScheduleTaskRunType.OnIdle:
                        scheduleSettUI.grpScheduleInfoIdle.Visible = true;
                        scheduleSettUI.grpScheduleInfoIdle.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoIdle.BringToFront();
                        // The idle interval is assigned directly, with no parsing, unlike the
                        // other counters.
                        scheduleSettUI.UDMin.Value = objTrigger.IdleInterval;
                        break;
                    // Startup and logon triggers have no detail group, so all groups stay hidden
                    // and only the drop-down label shows the type.
                    case ScheduleTaskRunType.AtSystemStartup:
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        break;
                    // An unlisted run type falls back to the daily layout, while the drop-down
                    // selection stays cleared because its label was empty.
                    default:
                        scheduleSettUI.grpScheduleInfoDaily.Visible = true;
                        scheduleSettUI.grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        scheduleSettUI.grpScheduleInfoDaily.BringToFront();

                        scheduleSettUI.UdDay.Value = Decimal.Parse(objTrigger.DaysInterval.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the caller continues with whatever
                // controls were set before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadscheduleproperties", ex.Message);
            }
        }

        /// <summary>
        /// Maps a run type to the label used in the schedule type drop-down. OnMonthlyWeekDays
        /// gives the monthly label, and any unlisted value gives an empty string.
        /// </summary>
        private string GetScheduleTypeInString(ScheduleTaskRunType scheduleTaskRunType)
        {
            string ret = string.Empty;
            try
            {
                // Each label must match a drop-down item exactly, including case, for the IndexOf
                // lookup in LoadScheduleProperties to select it.
                switch (scheduleTaskRunType)
                {
                    case ScheduleTaskRunType.OnDaily:
                        ret = "Daily";
                        break;
                    case ScheduleTaskRunType.OnWeekly:
                        ret = "Weekly";
                        break;
                    case ScheduleTaskRunType.OnMonthly:
                    case ScheduleTaskRunType.OnMonthlyWeekDays:
                        ret = "Monthly";
                        break;

                    case ScheduleTaskRunType.OnTime:
                        ret = "Once";
                        break;

                    case ScheduleTaskRunType.AtSystemStartup:
                        ret = "At System startup";
                        break;
                    case ScheduleTaskRunType.AtLogon:
                        ret = "At Logon";
                        break;
                    case ScheduleTaskRunType.OnIdle:
                        ret = "When idle";
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTypeInString", ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// Ticks saved events by reading the editSelectedEvents field; the xmlDetails argument is
        /// not read here. For each event, the list box is chosen by its control name and the item
        /// by its Tag.
        /// </summary>
        private void SelectReport(XmlDetails xmlDetails)
        {
            try
            {
                // An event's Category must equal one of these control names, such as
                // "lstAuditFile". Events whose category matches no list box are skipped without an
                // error.
                ListBox[] checkReport = new ListBox[] { lstAuditFile, lstAuditFolder, lstAuditSharing, lstAuditSync, lstAuditSPAdmin, lstAuditMailbox, lstAuditUser, lstAuditGroup, lstAuditApplication, lstAuditRole, lstAuditDirectory, lstAuditMicrosoftTeam, lstAuditeDiscovery, lstAuditSitePermission };
                foreach (var item in editSelectedEvents)
                {
                    try
                    {
                        // If several list boxes shared a name, only the first match would be used
                        // below.
                        var filterevents = checkReport.Cast<ListBox>().Where(category => category.Name == item.Category);
                        if (filterevents.ToList().Count > 0)
                        {
                            try
                            {
                                // Every item in the matched list is checked, so all items whose
                                // Tag equals the event are ticked, not just the first.
                                foreach (ListBoxItem eachitem in filterevents.ToList()[0].Items)
                                {
                                    try
                                    {
                                        // The check box is expected to be the second child of the
                                        // item's Grid content. A null Tag, different content or a
                                        // missing child throws inside this item's try block, so
                                        // the error is logged and the remaining items are still
                                        // processed.
                                        if (eachitem.Tag.ToString() == item.Event)
                                        {
                                            ((eachitem.Content as Grid).Children[1] as CheckBox).IsChecked = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SelectReport", ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SelectReport", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The nested try blocks keep one failing event from stopping the others,
                        // and the outer catch handles only failures that occur outside the loop.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SelectReport", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "selectreport", ex.Message);
            }
        }
        /// <summary>
        /// Closes the window without reading or saving any of the settings shown in it.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void rdbSearchNow_Checked(object sender, RoutedEventArgs e)
        {
            // The null check lets the handler run harmlessly while wfHost is not yet assigned.
            if (wfHost != null)
            {
                if (rdbSearchNow.IsChecked == true)
                {
                    // Hidden keeps the host's layout space, so the surrounding controls do not
                    // shift when the schedule area disappears.
                    wfHost.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // The host becomes visible again whenever this handler runs while the radio
                    // button is not checked.
                    wfHost.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}
