/*
 * A WPF dialog that collects which role-related audit events to report on and the time window to
 * cover. Pressing OK gathers the Tag text of each ticked event box into the static
 * lstSelectedEvents. It then turns the date-range combo and the two pickers into the static
 * selectedStartTime and selectedEndDateTime through GetDateRange. The window closes only if at
 * least one event was chosen, and callers read those statics together with dialogResult after it
 * closes. The combo's selection decides which pickers are enabled, and the select-all box and the
 * two event boxes are kept in step with each other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System;
using Pelvera.Office.Application.Logging;
namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for TopRoleActivities.xaml
    /// </summary>
    public partial class TopRoleActivities : Window
    {
        /// <summary>
        /// Static, so the chosen tags outlive the window and are shared by every TopRoleActivities
        /// instance; btnOK_Click clears and refills it on each press.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// Static outputs written by btnOK_Click through GetDateRange's out parameters; until an OK
        /// press they hold the time the class was first used.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// Set true by OK and false by Cancel, so a caller can tell after the window closes which
        /// button ended it.
        /// </summary>
        public bool dialogResult = false;
        private string ModuleName = "IxneVio.Audit_TopRoleActivities";
        /// <summary>
        /// Static copy of the last caption passed to GetDateRange, custom captions included.
        /// </summary>
        public static string Rolecmbname = "";
        public TopRoleActivities()
        {
            InitializeComponent();
            // Index 0 falls into the default branch of cmbDateRange_SelectionChanged, where both
            // pickers are disabled.
            cmbDateRange.SelectedIndex = 0;
        }
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Set at the start of each press, before validation, so it is already true if the
                // no-event warning keeps the window open.
                dialogResult = true;
                // Cleared first so tags from an earlier press do not pile up in the shared static
                // list.
                lstSelectedEvents.Clear();
                foreach (CheckBox chkBoxEvent in new CheckBox[] { chkAddMemberToRole, chkRemoveRole })
                {
                    // The inner try means a box whose Tag is null is logged and skipped while the
                    // remaining box is still read.
                    try
                    {
                        if (chkBoxEvent.IsChecked == true)
                        {
                            lstSelectedEvents.Add(chkBoxEvent.Tag.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
                    }
                }
                // The To date is passed only when its picker is enabled (index 10); otherwise null
                // makes GetDateRange's custom branch end on the From day. The range is computed
                // even when no event is ticked.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);
                // With no event ticked the dates are already updated but the window stays open
                // after the warning.
                if (lstSelectedEvents.Count > 0)
                {
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Select atleast one event to proceed", "Event Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the error log; the user sees no message.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }
        /// <summary>
        /// Maps a combo caption to a start and end time, matching on lower-cased text, so the
        /// captions in the XAML must keep these spellings. Preset "in the last 7 days" starts at
        /// the current time of day, not midnight. Every end is 23:59:59 of
        /// its last day.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                // Recorded before the switch, so the caption is stored even if a branch then
                // throws.
                Rolecmbname = condition;
                // A null caption throws here and the catch hands back the raw picker values.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        {
                            // Run at 15:20, this yields yesterday 00:00:00 to yesterday 23:59:59.
                            DateTime yesterday = DateTime.Now.AddDays(-1);
                            startDate = new DateTime?(yesterday.Date);
                            endDate = new DateTime?(yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "today":
                        startDate = new DateTime?(DateTime.Now.Date);
                        endDate = new DateTime?(DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                        break;
                    case "in the last 7 days":
                        {
                            // Seven days back from this moment to the end of today, so the window
                            // touches eight calendar dates.
                            DateTime last7Days = DateTime.Now.AddDays(-7);
                            startDate = new DateTime?(last7Days);
                            endDate = new DateTime?(DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "last week":
                        {
                            // Weeks start on Sunday; the loop walks back at most six days to the
                            // latest Sunday on or before today.
                            DayOfWeek firstDayOfWeek = DayOfWeek.Sunday;
                            DateTime latestAnchorDay = DateTime.Today.Date;
                            while (latestAnchorDay.DayOfWeek != firstDayOfWeek)
                            {
                                latestAnchorDay = latestAnchorDay.AddDays(-1);
                            }
                            // On a Wednesday the anchor is three days back, so last week runs from
                            // the Sunday ten days back to the Saturday four days back, 23:59:59.
                            startDate = latestAnchorDay.AddDays(-7);
                            endDate = new DateTime?(latestAnchorDay.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "this week":
                        {
                            DayOfWeek firstDayOfWeek = DayOfWeek.Sunday;
                            DateTime anchorDay = DateTime.Today.Date;
                            while (anchorDay.DayOfWeek != firstDayOfWeek)
                            {
                                anchorDay = anchorDay.AddDays(-1);
                            }
                            // Sunday through Saturday of the current week, including days not yet
                            // reached; on a Wednesday that is three days back to three days ahead.
                            DateTime verylastDayOfWeek = anchorDay.AddDays(6);
                            startDate = new DateTime?(anchorDay);
                            endDate = new DateTime?(verylastDayOfWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "last month":
                        {
                            // AddMonths rolls the year over, so in January this picks December of
                            // the previous year; only its year and month are used.
                            DateTime previousMonth = DateTime.Now.AddMonths(-1);
                            DateTime firstDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                            // DaysInMonth gives 28 or 29 for February, so the end always lands on
                            // the month's real last day.
                            DateTime lastDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                            startDate = new DateTime?(firstDayOfMonth);
                            endDate = new DateTime?(lastDayOfMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "this month":
                        {
                            // From the 1st at 00:00:00 to the month's last day at 23:59:59,
                            // including days still to come.
                            DateTime firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            DateTime lastDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                            startDate = new DateTime?(firstDayOfMonth);
                            endDate = new DateTime?(lastDayOfMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    // Any caption that matches no preset uses the pickers. With only From set,
                    // start is that date as picked and the end is the same day at 23:59:59; with
                    // both set, the end is the To day at 23:59:59. If no date was picked, endDate
                    // is null, .Value throws and the catch runs.
                    default:
                        startDate = startValue;
                        if (endValue != null)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Both out parameters must be assigned on every path; here the raw inputs come
                // back unchanged, without the 23:59:59 adjustment.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dialogResult = false;
            this.Close();
        }
        private void cmbDateRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers start disabled and are re-enabled by index: 7 to 9 enable From
                // only, 10 enables both, so these numbers depend on the item order in the XAML.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                switch (cmbDateRange.SelectedIndex)
                {
                    case 7:
                    case 8:
                    case 9:
                        dtFromPicker.IsEnabled = true;
                        break;
                    case 10:
                        dtFromPicker.IsEnabled = true;
                        dtToPicker.IsEnabled = true;
                        break;
                    default:
                        dtFromPicker.IsEnabled = false;
                        dtToPicker.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }
        private void chkAllValues_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string msg = "chkAll_Click";
            try
            {
                // IsChecked.Value throws if the box is in the indeterminate state; the catch logs
                // it.
                if (chkSelectopt.IsChecked.Value)
                {
                    chkMember(true);
                }
                else
                {
                    chkMember(false);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msg, ex.Message);
            }
        }
        private void chkMember(bool chkvalues)
        {
            foreach (CheckBox chkBoxName in new CheckBox[] { chkAddMemberToRole, chkRemoveRole })
            {
                if (chkvalues == true)
                {
                    chkBoxName.IsChecked = true;
                }
                else
                {
                    chkBoxName.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// roleActivities recomputes from both event boxes, so the flag passed here does not change
        /// the outcome.
        /// </summary>
        private void chkAddMemberToRole_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == false)
            {
                roleActivities(false);
            }
            else
            {
                roleActivities(true);
            }
        }
        private void roleActivities(bool rolecheck)
        {
            // Select-all is ticked only when both event boxes are ticked, and cleared as soon as
            // either is not.
            if (chkAddMemberToRole.IsChecked == true && chkRemoveRole.IsChecked == true)
            {
                chkSelectopt.IsChecked = true;
            }
            else
            {
                chkSelectopt.IsChecked = false;
            }
        }
    }
}
