/*
 * A WPF dialog that collects which site and group audit events to report on and the time window to
 * cover. Pressing OK puts the Tag text of each ticked event box into the static lstSelectedEvents.
 * It then converts the date-range combo and the pickers into the static selectedStartTime and
 * selectedEndDateTime through GetDateRange, closing only when at least one event was chosen.
 * Callers read those statics and dialogResult after the window closes. The combo controls which
 * pickers are enabled, a select-all button toggles all eight event boxes together, and another
 * button opens a site picker dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using System.Windows;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for TopSiteActivities.xaml
    /// </summary>
    public partial class TopSiteActivities : Window 
    {
        /// <summary>
        /// Static, so the selection survives the window and is shared by every TopSiteActivities
        /// instance; refilled on each OK press.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// Static results of GetDateRange; until OK is pressed they hold the time the class was
        /// first used.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// True after OK and false after Cancel, read by the caller once the window closes.
        /// </summary>
        public bool dialogResult = false;
        private string ModuleName = "IxneVio.Audit_TopSiteActivities";
        public TopSiteActivities()
        {
            InitializeComponent();
            // Index 0 hits the default branch of cmbDateRange_SelectionChanged, leaving both
            // pickers disabled.
            cmbDateRange.SelectedIndex = 0;
        }
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Set before validation, so it is already true even when the warning keeps the
                // window open.
                dialogResult = true;
                // Emptied first so the shared static list holds only this press's tags.
                lstSelectedEvents.Clear();
                foreach (CheckBox chkBoxEvent in new CheckBox[] {chkAddedUserToGroup, chkAddSiteAdmin, chkCreatedGroup, chkGroupUpdated, chkModifyPermissions,
                    chkRemovedFromGroup ,chkRemovedGroup ,chkSiteCreated })
                {
                    // A box with a null Tag is logged and skipped, and the loop carries on with
                    // the other seven.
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
                // The To date counts only when its picker is enabled (index 10); otherwise null
                // makes a custom range end on the From day. Dates are updated even if no event is
                // ticked.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);
                // Without a ticked event the window stays open after the warning, with the dates
                // already changed.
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
        /// <summary>
        /// Lower-cased combo captions choose the case, so the XAML text and these labels must stay
        /// in step. Each end is 23:59:59. The preset "in the last 7 days" keeps the current time of
        /// day as its start.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                // A null caption throws here; the catch then returns the picker values unchanged.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        {
                            // Run at 09:10, this gives yesterday 00:00:00 through yesterday
                            // 23:59:59.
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
                            // From this moment seven days ago to the end of today, covering eight
                            // calendar dates.
                            DateTime last7Days = DateTime.Now.AddDays(-7);
                            startDate = new DateTime?(last7Days);
                            endDate = new DateTime?(DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "last week":
                        {
                            // Sunday starts the week; the loop steps back at most six days to the
                            // latest Sunday on or before today.
                            DayOfWeek firstDayOfWeek = DayOfWeek.Sunday;
                            DateTime latestAnchorDay = DateTime.Today.Date;
                            while (latestAnchorDay.DayOfWeek != firstDayOfWeek)
                            {
                                latestAnchorDay = latestAnchorDay.AddDays(-1);
                            }
                            // On a Friday the anchor is five days back, so last week spans the
                            // Sunday twelve days back through the Saturday six days back at
                            // 23:59:59.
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
                            // Sunday to Saturday of this week, so part of the range can lie in the
                            // future.
                            DateTime verylastDayOfWeek = anchorDay.AddDays(6);
                            startDate = new DateTime?(anchorDay);
                            endDate = new DateTime?(verylastDayOfWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "last month":
                        {
                            // AddMonths crosses year boundaries, so January maps to December of
                            // the year before.
                            DateTime previousMonth = DateTime.Now.AddMonths(-1);
                            DateTime firstDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, 1);
                            // DaysInMonth accounts for leap years, so a leap-year February ends on
                            // the 29th.
                            DateTime lastDayOfMonth = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                            startDate = new DateTime?(firstDayOfMonth);
                            endDate = new DateTime?(lastDayOfMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    case "this month":
                        {
                            DateTime firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            DateTime lastDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                            startDate = new DateTime?(firstDayOfMonth);
                            endDate = new DateTime?(lastDayOfMonth.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
                            break;
                        }
                    // Captions that match no preset fall here. From alone gives that date to the
                    // same day 23:59:59; From and To give From to the To day 23:59:59. With no
                    // date picked, .Value on null throws and the catch runs.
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
                // The out parameters need values on every path; here they get the raw inputs, with
                // no 23:59:59 adjustment.
                startDate = startValue;
                endDate = endValue;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }
        /// <summary>
        /// Leaves the statics as they were and marks the dialog as cancelled.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dialogResult = false;
            this.Close();
        }
        private void chkSelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string msg = "chkSelectAll_Click";
            try
            {
                CheckBox[] boxs = new CheckBox[] { chkAddedUserToGroup, chkAddSiteAdmin, chkCreatedGroup, chkGroupUpdated, chkModifyPermissions,
                    chkRemovedFromGroup, chkRemovedGroup, chkSiteCreated};
                // Counts the ticked boxes: fewer than all eight ticks every box, exactly eight
                // clears them all. With five ticked, one click ticks all eight, and the next
                // clears them.
                var chkBox = boxs.Cast<CheckBox>().Where(chkBoxName => chkBoxName.IsChecked == true).ToList();
                if (chkBox.Count != 8)
                {
                    foreach (CheckBox chkBoxName in boxs)
                    {
                        chkBoxName.IsChecked = true;
                    }
                }
                else
                {
                    foreach (CheckBox chkBoxName in boxs)
                    {
                        chkBoxName.IsChecked = false;

                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msg, ex.Message);
            }
        }

        private void cmbDateRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                // Pickers are re-enabled by index: 7 to 9 enable From only, 10 enables both; these
                // numbers follow the combo's item order in the XAML.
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

        private void btnAddSite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string msg = "btnAddSite_Click";
            try
            {
                // The picker gets the caption "Sites", an empty string and null; its Owner is the
                // application's main window rather than this dialog.
                SPOnlineReporter.SiteListDialogPicker lstPickerWindow = new SPOnlineReporter.SiteListDialogPicker("Sites", string.Empty, null);
                lstPickerWindow.Owner = Application.Current.MainWindow;
                // ShowDialog blocks here until the picker closes.
                lstPickerWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msg, ex.Message);
            }
        }
    }
}
