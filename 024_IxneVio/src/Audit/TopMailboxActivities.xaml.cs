/*
 * Runs a window in which the user ticks mailbox audit event types and picks a date range, then
 * publishes both through static fields. The OK handler gathers the Tag strings of the three
 * checked event boxes, turns the combo box text and the pickers into a start and end through
 * GetDateRange, and closes the window only if at least one event is ticked. The combo box
 * selection enables or disables the pickers, which decides whether the end picker's date reaches
 * GetDateRange. The select-all box toggles all three event boxes together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for TopMailboxActivities.xaml
    /// </summary>
    public partial class TopMailboxActivities : Window
    {
        #region Variables
        /// <summary>
        /// True from the start of any OK click, false after Cancel; kept apart from
        /// Window.DialogResult, which this class leaves untouched.
        /// </summary>
        public bool dialogResult = false;
        string ModuleName = "IxneVio.Audit_TopMailboxActivities";

        /// <summary>
        /// These statics survive the window and are shared across instances. The list is emptied
        /// and refilled on each OK click, and the dates start at the type's initialization time
        /// until GetDateRange replaces them.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        #endregion

        #region TopMailboxActivities
        public TopMailboxActivities()
        {
            InitializeComponent();
            // Index 0 falls in the default branch of cmbDateRange_SelectionChanged, so both
            // pickers start disabled.
            cmbDateRange.SelectedIndex = 0;
        }
        #endregion

        #region SearchBtn_Click
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                // Emptying the shared list first stops selections from an earlier OK click or
                // another instance from leaking into this one.
                lstSelectedEvents.Clear();

                // A null Tag makes ToString throw inside the inner try; that box is logged and
                // skipped while the remaining boxes are still read.
                foreach (CheckBox chkBoxName in new CheckBox[] { chkMailboxLogin, chkMailSendAs, chkMailSendOnBehalf })
                {
                    try
                    {
                        if(chkBoxName.IsChecked == true)
                        {
                            lstSelectedEvents.Add(chkBoxName.Tag.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
                    }
                }

                // Only index 10 enables the end picker, so in every other case null goes in and
                // the custom range becomes the start day alone. The statics are written before the
                // event count is checked, even if the window then stays open.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);

                // Closing is held back until at least one box is ticked; otherwise a warning is
                // shown and the user can correct the choice.
                if (lstSelectedEvents.Count > 0)
                {
                    this.Close();
                }

                else
                {
                    System.Windows.MessageBox.Show("Select atleast one event to proceed", "Event Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Converts the lowercased combo text into a start and end. Named presets close at 23:59:59
        /// of their final day, and unknown text falls through to the picker values.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {
            try
            {
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Both ends use the day before now, so a call at 10:00 spans yesterday
                        // 00:00:00 to 23:59:59.
                        DateTime yesterday = DateTime.Now.AddDays(-1);
                        startDate = yesterday.Date;                        
                        endDate = yesterday.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "today":                        
                        // Starts at midnight today.
                        startDate = DateTime.Now.Date;                        
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "in the last 7 days":
                        // The start is not moved to midnight: at 15:30 it is 15:30 seven days
                        // earlier, while the end is 23:59:59 tonight.
                        DateTime loast7day = DateTime.Now.AddDays(-7);
                        startDate = loast7day;                        
                        endDate = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "last week":
                        {
                            var startOfWeek = DayOfWeek.Sunday;
                            // Starting from today, the loop below steps back one day at a time
                            // until it reaches Sunday, so from a Wednesday it moves three days.
                            var date = DateTime.Today;
                            while (date.DayOfWeek != startOfWeek) date = date.AddDays(-1);
                            // That gives the previous full Sunday-to-Saturday week: seven days
                            // before this Sunday up to Saturday at 23:59:59.
                            startDate = date.AddDays(-7);                            
                            endDate = date.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                            break;
                        }
                    case "this week":
                        {
                            var startOfWeek = DayOfWeek.Sunday;
                            var date = DateTime.Today;
                            while (date.DayOfWeek != startOfWeek) date = date.AddDays(-1);
                            // Saturday of the current week can still be ahead; on a Wednesday the
                            // end is the coming Saturday at 23:59:59.
                            var endOfWeek = date.AddDays(6);                            
                            startDate = date;                            
                            endDate = endOfWeek.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                            break;
                        }
                    case "last month":
                        // Working from the 1st of this month avoids month lengths: one day earlier
                        // is last month's final day, whatever its length, and AddMonths(-1) on a
                        // January start crosses into the previous year's December.
                        DateTime thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime monthstartDate = thisMonthStart.AddMonths(-1);
                        DateTime monthEndDate = thisMonthStart.AddDays(-1);
                        startDate = monthstartDate;                        
                        endDate = monthEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    case "this month":                        
                        // The locals come from the "last month" case, since the switch is one
                        // scope; DaysInMonth picks the last day, 29 for a leap-year February.
                        monthstartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);                        
                        monthEndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));                        
                        startDate = monthstartDate;                        
                        endDate = monthEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                    default:

                        // A missing end value falls back to the start, so a single picked day
                        // becomes that day through 23:59:59.
                        startDate = startValue;

                        if (endValue.HasValue)
                        {
                            endDate = endValue;
                        }
                        else
                        {
                            endDate = startValue;
                        }

                        // When both values are null, reading .Value throws
                        // InvalidOperationException, which the catch handles.
                        endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                        break;
                }
            }
            catch(Exception ex)
            {
                // Assigning both outputs here keeps the out contract when the switch throws, for
                // example on a null condition or a custom range with no dates, and hands back the
                // unprocessed inputs.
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

        #region ChkSelectAll_Click
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            string MethodName = "chkSelectAll_Click";
            try
            {
                CheckBox[] chkLstMailCalendar = { chkMailboxLogin, chkMailSendAs, chkMailSendOnBehalf };
                // Toggle rule: only when all three boxes are checked does a click clear them; with
                // none, one or two checked it checks all three. The 3 matches the array length, so
                // a new box must be added to the array and to this count together.
                if (chkLstMailCalendar.Cast<CheckBox>().Where(chkBoxName => chkBoxName.IsChecked == true).ToList().Count == 3)
                {
                    foreach (CheckBox chkBoxName in chkLstMailCalendar)
                    {
                        chkBoxName.IsChecked = false;
                    }
                }
                else
                {
                    foreach (CheckBox chkBoxName in chkLstMailCalendar)
                    {
                        chkBoxName.IsChecked = true;
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, MethodName, ex.Message);
            }
        }
        #endregion

        #region ComboBoxClickEvent
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each index first disables both pickers: 7 to 9 then enable only the start
                // picker, 10 enables both, and any other index leaves both off. btnOK_Click relies
                // on this to decide whether to read the end picker.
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

    }
}
