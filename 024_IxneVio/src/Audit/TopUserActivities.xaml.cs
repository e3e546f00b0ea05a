/*
 * Collects the filter for an audit report in a modal window: which user-account activities to
 * include and which date range to cover. The OK handler gathers the Tag strings of the checked
 * activity boxes into the static lstSelectedEvents. It then calls GetDateRange to turn the
 * date-range combo text and the two date pickers into the static selectedStartTime and
 * selectedEndDateTime. Because these results are static, every instance shares them and they keep
 * their values after the window closes. The combo's selection decides which pickers are enabled,
 * and that in turn decides whether GetDateRange receives an end date. The all-activities box and
 * the five activity boxes are kept in step in both directions.
 */
using MailSuite.Support.ComboProvider;
using System;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Reporting;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for TopUserActivities.xaml
    /// </summary>
    public partial class TopUserActivities : Window
    {
        /// <summary>
        /// Set true at the start of every OK click and false by Cancel; it is not reset when the
        /// no-event warning keeps the window open.
        /// </summary>
        public bool dialogResult = false;
        /// <summary>
        /// Holds the Tag string of each checked activity box; it is cleared and refilled on every
        /// OK click, so it reflects only the latest attempt.
        /// </summary>
        public static System.Collections.Generic.List<string> lstSelectedEvents = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Both bounds start as the time the class was first used and are overwritten by
        /// GetDateRange on each OK click, even one that ends in the no-event warning.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// The date-range combo text last passed to GetDateRange, stored as given rather than
        /// lower-cased.
        /// </summary>
        public static string usercmbname = "";
        private string ModuleName = "IxneVio.Audit_TopUserActivities";

        public TopUserActivities()
        {
            InitializeComponent();
            // Selects the first date-range entry so that GetDateRange gets combo text from the
            // start.
            cmbDateRange.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                lstSelectedEvents.Clear();
                // These are the same five activity boxes that chkUserActivities and userValues
                // list, so a new activity must be added in all three places.
                CheckBox[] useritem = new CheckBox[]
                {
                    chkAddUser,
                    chkChangePassword,
                    chkDeleteUser,
                    chkResetPassword,
                    chkUpdateUser
                };
                foreach (var user in useritem)
                {
                    // Each box has its own try: a box whose Tag is null throws on ToString, which
                    // is logged and skipped so the other boxes still count.
                    try
                    {
                        if (user.IsChecked == true)
                        {
                            lstSelectedEvents.Add(user.Tag.ToString());
                        }
                    }
                    catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message); }
                }
                // The To picker's date is passed only while that picker is enabled; otherwise null
                // makes GetDateRange's custom branch end on the From date's day.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null,
                                              out selectedStartTime, out selectedEndDateTime);
                // The range is computed before this check, so the static bounds change even when
                // the warning keeps the window open.
                if (lstSelectedEvents.Count > 0)
                {
                    Close();
                }
                else
                {
                    MessageBox.Show("Select atleast one event to proceed", "Event Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message); }
        }

        /// <summary>
        /// Maps a date-range label to a start and an end, and records the label in usercmbname.
        /// Matching is case-insensitive on fixed English labels; each named range ends at 23:59:59
        /// of its last day, and any other label uses the picker values. Both out parameters are
        /// assigned on every path, including the catch, which falls back to the raw picker values.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                usercmbname = condition;
                // A null condition throws here and lands in the catch, which returns startValue
                // and endValue unchanged.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Start is midnight, so at 15:00 the range runs from
                        // 00:00 yesterday to 23:59:59 yesterday.
                        DateTime Yesterday = DateTime.Now.AddDays(-1);
                        startDate = Yesterday.Date;
                        endDate = Yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "today":
                        // Unlike yesterday, today is not shifted, so the range covers the whole
                        // current day, including hours still to come.
                        startDate = DateTime.Today;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "in the last 7 days":
                        // Start keeps the current time of day: at 15:00 the range begins at 15:00
                        // seven days ago and ends at 23:59:59 today, spanning seven days and about
                        // nine hours.
                        DateTime previousweek = DateTime.Now.AddDays(-7);
                        startDate = previousweek;
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last week":
                        DayOfWeek reportDayOfWeek1 = DayOfWeek.Sunday;
                        DateTime nextBackup1 = DateTime.Today;

                        // Walks back to the most recent Sunday, which is today itself on a Sunday.
                        // On a Wednesday it steps back three days, and the range then runs from
                        // the Sunday seven days earlier at 00:00 to the Saturday just before the
                        // found Sunday at 23:59:59.
                        while (nextBackup1.DayOfWeek != reportDayOfWeek1)
                            nextBackup1 = nextBackup1.AddDays(-1);
                        startDate = nextBackup1.AddDays(-7);
                        endDate = nextBackup1.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this week":
                        DayOfWeek reportDayOfWeek = DayOfWeek.Sunday;
                        DateTime nextBackup = DateTime.Today;

                        // Uses the same Sunday search as last week; the range runs from that
                        // Sunday at 00:00 to the following Saturday at 23:59:59, so it includes
                        // days still to come.
                        while (nextBackup.DayOfWeek != reportDayOfWeek)
                            nextBackup = nextBackup.AddDays(-1);
                        DateTime adding = nextBackup.AddDays(6);
                        startDate = nextBackup;
                        endDate = adding.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last month":
                        // AddMonths clamps the day and only year and month are kept, so a current
                        // day such as the 31st never produces an invalid date, and in January the
                        // year rolls back to December of the previous year.
                        DateTime previousMonthDate = DateTime.Now.AddMonths(-1);
                        var firstDayLastMonth = new DateTime(previousMonthDate.Year, previousMonthDate.Month, 1);
                        var last = new DateTime(previousMonthDate.Year, previousMonthDate.Month, DateTime.DaysInMonth(previousMonthDate.Year, previousMonthDate.Month));
                        startDate = firstDayLastMonth;
                        endDate = last.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":
                        var firstDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth gives the month's last day, so the end is its final day at
                        // 23:59:59 even when that day is still ahead.
                        var lastDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = firstDay;
                        endDate = lastDay.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:
                        // Custom entries: startValue is used as is, keeping any time part the
                        // picker gives. With no end value the end falls back to the start, so a
                        // single From date yields that whole day. A null startValue with no end
                        // makes .Value throw, and the catch then returns both nulls.
                        startDate = startValue;
                        if (endValue != null)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }
                        // The end is pushed to 23:59:59 of its day, so choosing the same From and
                        // To day covers that whole day.
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Fallback on any exception: the raw picker values, which may be null, are
                // returned without the end-of-day adjustment.
                startDate = startValue;
                endDate = endValue;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            dialogResult = false;
            Close();
        }

        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers are disabled first so that only the matching case re-enables them;
                // btnOK_Click reads the To picker's enabled state to decide whether to pass its
                // date.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;
                switch (cmbDateRange.SelectedIndex)
                {
                    // Indexes 7 to 9 enable only the From picker and index 10 enables both. These
                    // positions depend on the combo's item order, and the items' text must fall to
                    // GetDateRange's default branch for the pickers to be used.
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
                ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Applies the all-activities box's new state to the five activity boxes.
        /// </summary>
        private void chkAllUser_Click(object sender, RoutedEventArgs e)
        {
            if (chkAllUser.IsChecked.Value)
            {
                chkUserActivities(true);
            }
            else
            {
                chkUserActivities(false);
            }
        }

        private void chkUserActivities(bool userchk)
        {
            CheckBox[] Useritem = new CheckBox[]
            {
                chkAddUser,
                chkChangePassword,
                chkDeleteUser,
                chkResetPassword,
                chkUpdateUser
            };
            foreach (var Item in Useritem)
            {
                if (userchk)
                {
                    Item.IsChecked = true;
                }
                else
                {
                    Item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Recomputes the all-activities box after an activity box changes; both branches reach the
        /// same check, which looks only at the five boxes.
        /// </summary>
        private void chkAddUser_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == false)
            {
                userValues(false);
            }
            else userValues(true);
        }

        /// <summary>
        /// chkAllUser becomes checked only when all five boxes are checked; a single unchecked or
        /// indeterminate box clears it.
        /// </summary>
        private void userValues(bool usercheck)
        {
            if (chkAddUser.IsChecked == true && chkChangePassword.IsChecked == true && chkDeleteUser.IsChecked == true &&
              chkResetPassword.IsChecked == true && chkUpdateUser.IsChecked == true)
            {
                chkAllUser.IsChecked = true;
            }
            else
            {
                chkAllUser.IsChecked = false;
            }
        }
    }
}
