/*
 * A WPF dialog for choosing a date filter and, optionally, a folder. The date filter is a preset
 * such as "Today" or "Last Month", a single date ("On"), or a start and stop date ("Custom").
 * cbStart_SelectionChanged enables and limits the two DatePickers for the chosen mode.
 * StartTimePicker_SelectedDateChanged then keeps the stop picker after the chosen start.
 * btnOK_Click turns the choice into strPersonalDate, and the folder checkbox and combo keep
 * chkContent in step. Exceptions in the handlers are written to ErrorLog.ActiveErrorLogWriter
 * instead of being rethrown, so a failing handler leaves the dialog open.
 */
using Pelvera.Office.Application.Logging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DlpDialogSource.xaml
    /// </summary>
    public partial class DlpDialogSource : System.Windows.Window
    {
        /// <summary>
        /// Passed as the module tag with every log entry this class writes.
        /// </summary>
        private string ModuleName = "DlpDialogSource";

        /// <summary>
        /// Output built by btnOK_Click, such as "Last 7 days|08-Mar-24 &amp; 15-Mar-24" or
        /// "On|03-Mar-24". The month name comes from the current culture. If the date check fails,
        /// the field keeps the partial "text|" prefix.
        /// </summary>
        public string strPersonalDate = string.Empty;
        /// <summary>
        /// Text of the chosen folder item while chkSummarize is checked, and empty while it is
        /// unchecked.
        /// </summary>
        public string chkContent = string.Empty;

        public DlpDialogSource()
        {
            InitializeComponent();
        }

        private void chkSummarize_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((System.Windows.Controls.CheckBox)sender).IsChecked.Value == true)
                {
                    cboFolders.IsEnabled = true;
                    // If no folder item is selected, reading Content throws. The exception is
                    // logged, and the combo stays enabled with chkContent unchanged.
                    chkContent = (string)((ComboBoxItem)cboFolders.SelectedValue).Content;
                }
                else
                {
                    cboFolders.IsEnabled = false;
                    chkContent = string.Empty;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "chkSummarize_Click", ex.Message);
            }
        }

        /// <summary>
        /// The choice of branch depends on which pickers cbStart_SelectionChanged left enabled.
        /// Start alone means "On", both means "Custom", and neither means a preset resolved by
        /// GetConversionDate.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                bool isToCheck = false;
                ComboBoxItem cb = cbStart.SelectedItem as ComboBoxItem;
                // With no item selected in cbStart, cb is null and this throws. The exception is
                // logged and the dialog stays open.
                strPersonalDate = cb.Content.ToString() + "|";
                if (dpStartTimePicker.IsEnabled && !dpStopTimePicker.IsEnabled)
                {

                    if (dpStartTimePicker.SelectedDate != null)
                    {
                        // Only the start date is used in single-date mode, with no range
                        // separator.
                        strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.ToString("dd-MMM-yy");
                    }
                    else
                        isToCheck = true;

                   
                }
                else if (dpStopTimePicker.IsEnabled)
                {
                    if (dpStartTimePicker.SelectedDate != null && dpStopTimePicker.SelectedDate != null)
                        strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.ToString("dd-MMM-yy") + " & " + dpStopTimePicker.SelectedDate.Value.ToString("dd-MMM-yy");
                    else
                        isToCheck = true;

                }
                else
                {
                    // An item text that GetConversionDate does not know adds nothing, leaving just
                    // "text|".
                    strPersonalDate = strPersonalDate + GetConversionDate(cb.Content.ToString());
                }

               // A missing required date shows a warning and keeps the dialog open so the user can
               // pick it.
               if(isToCheck)
                    System.Windows.Forms.MessageBox.Show("Please select the date(s).", "Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               else
                {
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog. Otherwise WPF throws, and the exception is logged here.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                 ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }

        private void cboFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Folder changes are recorded only while the checkbox is checked. Checking it
                // later copies the current selection through chkSummarize_Click.
                if (chkSummarize.IsChecked == true)
                {
                    ComboBoxItem cb = ((System.Windows.Controls.ComboBox)sender).SelectedItem as ComboBoxItem;
                    chkContent = (string)cb.Content;
                }
            }
            catch (Exception ex)
            {
                 ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cboFolders_SelectionChanged", ex.Message);
            }
        }

        private void cbStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skips events raised while the XAML is still loading, when the picker fields may
                // not yet be assigned.
                if (this.IsInitialized)
                {
                    var cb = ((System.Windows.Controls.ComboBox)sender);
                    ComboBoxItem cbItem = cb.SelectedItem as ComboBoxItem;

                    if (cbItem != null)
                    {
                        var cbText = cb.Text;
                        var cbItemText = cbItem.Content.ToString();

                        if (!string.IsNullOrEmpty(cbText))
                        {
                            // This is a case-sensitive substring test, so any item whose text
                            // contains "On" selects single-date mode.
                            if (cbItemText.Contains("On"))
                            {
                                dpStartTimePicker.IsEnabled = true;
                                dpStopTimePicker.IsEnabled = false;
                                int daysMonth = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                                DateTime lastDayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, daysMonth);
                                dpStartTimePicker.DisplayDateEnd = lastDayMonth;
                                // Blacks out tomorrow through month end, so no future day in the
                                // current month can be picked. DisplayDateEnd hides later months.
                                dpStartTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), lastDayMonth));
                            }
                            else if (cbItemText.Contains("Custom"))
                            {
                                dpStartTimePicker.IsEnabled = true;
                                dpStopTimePicker.IsEnabled = true;
                                int daysMonth = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                                DateTime lastDayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, daysMonth);
                                dpStartTimePicker.DisplayDateEnd = lastDayMonth;
                                dpStartTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), lastDayMonth));
                                dpStopTimePicker.DisplayDateEnd = lastDayMonth;
                                dpStopTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), lastDayMonth));
                            }
                            else
                            {
                                // Presets need no pickers, because btnOK_Click computes their
                                // dates.
                                dpStartTimePicker.IsEnabled = false;
                                dpStopTimePicker.IsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        dpStartTimePicker.IsEnabled = false;
                        dpStopTimePicker.IsEnabled = false;
                    }

                    // The handler is detached while the start date is cleared. Otherwise
                    // StartTimePicker_SelectedDateChanged would run with a null date, and its cast
                    // would throw.
                    dpStartTimePicker.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(StartTimePicker_SelectedDateChanged);
                    if (dpStartTimePicker.SelectedDate != null)
                    {
                        dpStartTimePicker.SelectedDate = null;
                        dpStartTimePicker.Text = string.Empty;
                        // Clears the shown text of both pickers when the mode changes, so a date
                        // from the previous mode is not carried over.
                        dpStopTimePicker.Text = string.Empty;
                    }
                    dpStartTimePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartTimePicker_SelectedDateChanged);

                }
            }
            catch (Exception ex)
            {
                 ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cbStart_SelectionChanged", ex.Message);
            }
        }
        private void StartTimePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedValue here is the ComboBoxItem itself. Its ToString includes its
                // content, which lets the "Custom" test work.
                if (cbStart.SelectedValue.ToString().Contains("Custom"))
                {
                    DateTime dtSelected = (DateTime)dpStartTimePicker.SelectedDate;
                    int days = dtSelected.Day;
                    dpStopTimePicker.SelectedDate = null;
                    // Clear removes every earlier range, including the after-today range added in
                    // cbStart_SelectionChanged.
                    dpStopTimePicker.BlackoutDates.Clear();
                    // Steps back to the first of the start date's month. For example, a start on
                    // the 10th subtracts 9 days to reach the 1st.
                    dpStopTimePicker.DisplayDateStart = dtSelected.AddDays(-(days - 1));
                    int daysMonth2 = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                    DateTime lastDayMonth2 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, daysMonth2);
                    dpStopTimePicker.DisplayDateEnd = lastDayMonth2;
                    // Blacks out the month up to and including the start date. With a start on the
                    // 10th, the previous 10th through this 10th are blocked, so the stop date can
                    // fall on the 11th at the earliest.
                    dpStopTimePicker.BlackoutDates.Add(new CalendarDateRange(dtSelected.AddMonths(-1), dtSelected));
                }
            }
            catch (Exception ex)
            {
                 ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StartTimePicker_SelectedDateChanged", ex.Message);
            }
        }

        /// <summary>
        /// Maps a preset's item text to "dd-MMM-yy" or "dd-MMM-yy &amp; dd-MMM-yy". Unknown text
        /// returns an empty string.
        /// </summary>
        private string GetConversionDate(string strCode)
        {
            var result = string.Empty;

            switch (strCode)
            {
                
                case "Yesterday":
                    result = DateTime.Today.AddDays(-1).ToString("dd-MMM-yy");
                    break;

                case "Today":
                    result = DateTime.Today.Date.ToString("dd-MMM-yy");
                    break;

                case "Last 7 days":
                    // The range spans today minus 7 days through today, so it covers eight
                    // calendar days.
                    result = DateTime.Today.AddDays(-7).ToString("dd-MMM-yy") + " & " + DateTime.Today.ToString("dd-MMM-yy");
                    break;

                case "Last Week":
                    DayOfWeek startOfWeek = DayOfWeek.Sunday;
                    DateTime prevWeekEnd = DateTime.Today;

                    // Walks back to the most recent Sunday, which is today itself when today is a
                    // Sunday.
                    while (prevWeekEnd.DayOfWeek != startOfWeek)
                        prevWeekEnd = prevWeekEnd.AddDays(-1);

                    DateTime prevWeekStart = prevWeekEnd.AddDays(-7);
                    // The net effect is Sunday minus one second, which is Saturday 23:59:59. For
                    // example, on Wednesday the 17th, prevWeekEnd is Sunday the 14th, and the
                    // range runs from Sunday the 7th to Saturday the 13th.
                    var  prevWeekEndValue = prevWeekEnd.AddDays(-1).AddDays(+1).AddSeconds(-1);

                    result = prevWeekStart.ToString("dd-MMM-yy") + " & " + prevWeekEndValue.ToString("dd-MMM-yy");
                    break;

                case "This Week":
                    DayOfWeek beginningOfWeek = DayOfWeek.Sunday;
                    DateTime wkStartTime = DateTime.Today;
                    while (wkStartTime.DayOfWeek != beginningOfWeek)
                        wkStartTime = wkStartTime.AddDays(-1);

                    // From Sunday the 14th, adding 7 days and subtracting one second gives
                    // Saturday the 20th at 23:59:59. The range therefore covers the 14th through
                    // the 20th.
                    DateTime wkEndTime = wkStartTime.AddDays(+7).AddSeconds(-1);

                    result = wkStartTime.ToString("dd-MMM-yy") + " & " + wkEndTime.ToString("dd-MMM-yy");
                    break;

                case "This Month":
                    DateTime firstDayOfCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    // The first of the next month minus one second is the last day of this month,
                    // whatever its length.
                    DateTime lastDayOfCurrentMonth = (firstDayOfCurrentMonth.AddMonths(1)).AddSeconds(-1);

                    result = firstDayOfCurrentMonth.ToString("dd-MMM-yy") + " & " + lastDayOfCurrentMonth.ToString("dd-MMM-yy");
                    break;

                case "Last Month":
                    // AddMonths(-1) rolls January back to December of the previous year.
                    DateTime firstDayOfCurrentMonth1 = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime lastDayOfCurrentMonth1 = (firstDayOfCurrentMonth1.AddMonths(1)).AddSeconds(-1);

                    result = firstDayOfCurrentMonth1.ToString("dd-MMM-yy") + " & " + lastDayOfCurrentMonth1.ToString("dd-MMM-yy");
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Covers the same presets as GetConversionDate, but formats each bound with the default
        /// DateTime.ToString, which includes the time. End bounds fall at 23:59:59.
        /// </summary>
        private string GetConversionDate1(string strCode)
        {
            var result = string.Empty;

            switch (strCode)
            {

                case "Yesterday":
                    // Runs from yesterday at midnight to one second before today's midnight.
                    result = DateTime.Today.AddDays(-1).ToString() + " & " + DateTime.Today.AddSeconds(-1).ToString();
                    break;

                case "Today":
                    result = DateTime.Today.ToString() + " & " + DateTime.Today.AddDays(+1).AddSeconds(-1).ToString();
                    break;

                case "Last 7 days":
                    // Unlike GetConversionDate, this range ends at yesterday 23:59:59, not today.
                    result = DateTime.Today.AddDays(-7).ToString() + " & " + DateTime.Today.AddSeconds(-1).ToString();
                    break;

                case "Last Week":
                    DayOfWeek startOfWeek = DayOfWeek.Sunday;
                    DateTime prevWeekEnd = DateTime.Today;

                    while (prevWeekEnd.DayOfWeek != startOfWeek)
                        prevWeekEnd = prevWeekEnd.AddDays(-1);

                    DateTime prevWeekStart = prevWeekEnd.AddDays(-7);
                    var prevWeekEndValue = prevWeekEnd.AddDays(-1).AddDays(+1).AddSeconds(-1);

                    result = prevWeekStart.ToString() + " & " + prevWeekEndValue.ToString();
                    break;

                case "This Week":
                    DayOfWeek beginningOfWeek = DayOfWeek.Sunday;
                    DateTime wkStartTime = DateTime.Today;
                    while (wkStartTime.DayOfWeek != beginningOfWeek)
                        wkStartTime = wkStartTime.AddDays(-1);

                    DateTime wkEndTime = wkStartTime.AddDays(+7).AddSeconds(-1);

                    result = wkStartTime.ToString() + " & " + wkEndTime.ToString();
                    break;

                case "This Month":
                    DateTime firstDayOfCurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime lastDayOfCurrentMonth = (firstDayOfCurrentMonth.AddMonths(1)).AddSeconds(-1);

                    result = firstDayOfCurrentMonth.ToString() + " & " + lastDayOfCurrentMonth.ToString();
                    break;

                case "Last Month":
                    DateTime firstDayOfCurrentMonth1 = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime lastDayOfCurrentMonth1 = (firstDayOfCurrentMonth1.AddMonths(1)).AddSeconds(-1);

                    result = firstDayOfCurrentMonth1.ToString() + " & " + lastDayOfCurrentMonth1.ToString();
                    break;
            }

            return result;
        }
    }
}
