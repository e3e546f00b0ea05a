/*
 * Runs a window in which the user ticks group audit event types and picks a date range, then
 * publishes both through static fields. The OK handler collects the Tag strings of the five
 * checked event boxes and turns the combo box text and the two date pickers into a start and end
 * through GetDateRange. It closes the window only when at least one event is selected. The combo
 * box selection decides which pickers are enabled, and that decides whether the end picker's value
 * is passed on. The select-all box and the five event boxes keep each other in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Net.Mime;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for TopGroupActivities.xaml
    /// </summary>
    public partial class TopGroupActivities : Window
    {
        #region Variables
        /// <summary>
        /// Set to true at the start of every OK click and to false on Cancel; this field is
        /// distinct from Window.DialogResult, which this class does not assign.
        /// </summary>
        public bool dialogResult = false;
        string ModuleName = "IxneVio.Audit_TopGroupActivities";

        /// <summary>
        /// Static, so the selection outlives the window and is shared by every instance; each OK
        /// click clears and refills it. The two date fields hold the time the type was first
        /// initialized until GetDateRange overwrites them.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// Holds the raw combo box text last passed to GetDateRange; it is stored before the
        /// switch, so it is kept even when computing the range throws.
        /// </summary>
        public static string groupcmbname = "";

        #endregion

        #region TopGroupActivities
        public TopGroupActivities()
        {
            InitializeComponent();
            // Index 0 is outside 7 to 10, so cmbDateRange_SelectionChanged leaves both pickers
            // disabled for this starting choice.
            cmbDateRange.SelectedIndex = 0;
        }
        #endregion

        #region SearchBtn_Click
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                // Cleared first so that events ticked on an earlier OK click, or by another
                // instance sharing this static list, do not carry over.
                lstSelectedEvents.Clear();

                // Each box's Tag supplies the event identifier; a box whose Tag is null throws
                // inside the inner try, is logged and skipped, and the loop goes on with the
                // remaining boxes.
                foreach (CheckBox chkBoxName in new CheckBox[] { chkAddedGroup, chkAddMemberToGroup, chkDeletedGroup, chkRemoveMemberFromGroup, chkUpdatedGroup })
                {
                    try
                    {
                        if (chkBoxName.IsChecked == true)
                        {
                            lstSelectedEvents.Add(chkBoxName.Tag.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
                    }
                }

                // The end picker's date is used only while it is enabled (combo index 10);
                // otherwise null is passed and GetDateRange makes a one-day range from the start
                // picker. The range is computed before the event check, so the static dates change
                // even when the window stays open.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);

                // With no event checked the window stays open so the user can change the
                // selection.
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Maps the combo text, lowercased, to a start and end; preset ranges end at 23:59:59 of
        /// their last day, and any other text uses the picker values. On an exception both outputs
        /// fall back to the raw inputs, which also meets the rule that out parameters are assigned
        /// on every path.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                groupcmbname = condition;
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Both ends come from the calendar day before now, so running at 10:00
                        // gives yesterday 00:00:00 to 23:59:59.
                        DateTime yesterday = DateTime.Now.AddDays(-1);
                        startDate = yesterday.Date;
                        endDate = yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "today":
                        // Today starts at midnight, so events earlier today fall inside the range.
                        startDate = DateTime.Today;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "in the last 7 days":
                        // Unlike the other presets, the start keeps the current time of day: at
                        // 15:30 it is 15:30 seven days ago. The end is 23:59:59 today, so the span
                        // is a little under eight calendar days.
                        DateTime loast7day = DateTime.Now.AddDays(-7);
                        startDate = loast7day;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last week":
                        {
                            var startOfWeek = DayOfWeek.Sunday;
                            // The loop that follows walks back to the most recent Sunday, or stays
                            // on today if it is Sunday; on a Wednesday that is three days back.
                            var date = DateTime.Today;
                            while (date.DayOfWeek != startOfWeek) date = date.AddDays(-1);
                            // Last week is the seven days before that Sunday, from the previous
                            // Sunday at 00:00 to Saturday at 23:59:59.
                            startDate = date.AddDays(-7);
                            endDate = date.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                            break;
                        }
                    case "this week":
                        {
                            var startOfWeek = DayOfWeek.Sunday;
                            var date = DateTime.Today;
                            while (date.DayOfWeek != startOfWeek) date = date.AddDays(-1);
                            // The week runs Sunday through Saturday, so its end can lie in the
                            // future; on a Wednesday it is the coming Saturday at 23:59:59.
                            var endOfWeek = date.AddDays(6);
                            startDate = date;
                            endDate = endOfWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                            break;
                        }
                    case "last month":
                        // Both ends are derived from the 1st of the current month. The end is the
                        // day before it, so it lands on the 28th, 29th, 30th or 31st as needed,
                        // and AddMonths(-1) from a January start steps back into December of the
                        // previous year.
                        DateTime thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime monthstartDate = thisMonthStart.AddMonths(-1);
                        DateTime monthEndDate = thisMonthStart.AddDays(-1);
                        startDate = monthstartDate;
                        endDate = monthEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":
                        // Reuses the locals declared in the "last month" case, which share the
                        // switch scope; DaysInMonth gives the last day, including 29 in a
                        // leap-year February.
                        monthstartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        monthEndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = monthstartDate;
                        endDate = monthEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:

                        // For a custom range the start keeps whatever time startValue carries, and
                        // the end falls back to the start when no end value was passed, giving a
                        // one-day range.
                        startDate = startValue;

                        if (endValue.HasValue)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }

                        // If both values are null, .Value throws InvalidOperationException, and
                        // the catch turns that into null outputs.
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message.ToString());
            }
        }

        #region btnCancel_Click
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            dialogResult = false;
            this.Close();
        }
        #endregion

        #region ComboBoxClickEvent
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers are disabled first and then enabled by index: 7 to 9 enable only
                // the start picker, 10 enables both, and any other index leaves both disabled.
                // This in turn controls whether btnOK_Click reads the end picker.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                switch (cmbDateRange.SelectedIndex)
                {
                    case 7:
                    case 8:
                    case 9:
                        dtToPicker.IsEnabled = false;
                        dtFromPicker.IsEnabled = true;
                        break;
                    case 10:
                        dtToPicker.IsEnabled = true;
                        dtFromPicker.IsEnabled = true;
                        break;
                    default:
                        dtToPicker.IsEnabled = false;
                        dtFromPicker.IsEnabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }
        #endregion

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Pushes the select-all box's current state onto all five event boxes.
            if (chkGroupAll.IsChecked.Value)
            {
                chkGroupAllValues(true);
            }
            else
            {
                chkGroupAllValues(false);
            }
        }

        private void chkGroupAllValues(bool groupvalues)
        {
            foreach (CheckBox chkBoxName in new CheckBox[] { chkAddedGroup, chkAddMemberToGroup, chkDeletedGroup, chkRemoveMemberFromGroup, chkUpdatedGroup })
            {
                if (groupvalues)
                {
                    chkBoxName.IsChecked = true;
                }
                else
                {
                    chkBoxName.IsChecked = false;
                }
            }
        }

        private void chkAddedGroup_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == false)
            {
                chkgroupvalues(false);
            }
            else
            {
                chkgroupvalues(true);
            }
        }

        private void chkgroupvalues(bool chkbox)
        {
            // Re-derives the select-all box from the five event boxes: it ends up checked only
            // when every one is checked, so unticking any single box clears it.
            if (chkAddedGroup.IsChecked == true &&
                chkAddMemberToGroup.IsChecked == true &&
                chkDeletedGroup.IsChecked == true &&
                chkRemoveMemberFromGroup.IsChecked == true &&
                chkUpdatedGroup.IsChecked == true)
            {
                chkGroupAll.IsChecked = true;
            }
            else
            {
                chkGroupAll.IsChecked = false;
            }
        }
    }
}
