/*
 * A dialog that turns a chosen date condition, one or two picked dates and a first-or-last-mail
 * choice into two pipe-separated strings. Each string has the form option|dates|First Mail or
 * option|dates|Last Mail. Choosing an option in cbStart enables the date pickers it needs and
 * limits which days can be picked, and picking a start date for a Custom option then narrows the
 * stop picker. On OK, the picked dates or the preset ranges from GetConversionDate1 and
 * GetConversionDate fill the date part: full timestamps in strPersonalDate and dd-MMM-yy dates in
 * strGridDate. The public fields hold a finished result only after OK succeeds and sets
 * DialogResult to true.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using Pelvera.Office.Application.ApplicationInitialiser;
using Pelvera.Office.Application.Logging;
using ExchangeMailExtractor;
namespace IxneVio
{
    public partial class ConvDateColl : Window
    {
        #region Variables

        /// <summary>
        /// Module name passed to the error log by each catch block.
        /// </summary>
        string ModuleName = "ConvDateColl";
        /// <summary>
        /// Filled by btnOK_Click with dates written by DateTime.ToString() in the current culture;
        /// a range's end is set to 23:59:59.
        /// </summary>
        public string strPersonalDate = string.Empty;
        /// <summary>
        /// Same layout as strPersonalDate, but with dates as dd-MMM-yy and no times.
        /// </summary>
        public string strGridDate = string.Empty;

        #endregion
        #region Constructor

        public ConvDateColl()
        {
            InitializeComponent();
        }
        #endregion

        #region Events

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set when a needed picker has no date; the date part then becomes the literal
                // text null.
                bool x = false;
                // A null selection throws on the next line, and the catch logs it; the dialog then
                // stays open without a DialogResult.
                ComboBoxItem cbitemstart = cbStart.SelectedItem as ComboBoxItem;
                strPersonalDate = cbitemstart.Content.ToString() + "|";
                strGridDate = cbitemstart.Content.ToString() + "|";
                // Only the start picker being enabled means one of the On options;
                // cbStart_SelectionChanged sets these IsEnabled flags.
                if (dpStartTimePicker.IsEnabled && !dpStopTimePicker.IsEnabled)
                {
                    if (dpStartTimePicker.SelectedDate != null)
                    {
                        ComboBoxItem cbitem = cbStart.SelectedItem as ComboBoxItem;
                        strGridDate = strGridDate + dpStartTimePicker.SelectedDate.Value.ToString("dd-MMM-yy");
                        // The three On options map to the whole day, to everything up to that
                        // day's 23:59:59, or to everything from its midnight. For 05-Mar, On gives
                        // 05-Mar 00:00:00 - 05-Mar 23:59:59. Any other text leaves this date part
                        // empty while strGridDate still gets the date.
                        if (cbitem.Content.ToString() == "On")
                        {
                            strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.ToString() + " - " + dpStartTimePicker.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();

                        }
                        else if (cbitem.Content.ToString() == "On or before")
                        {
                            strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                        }
                        else if (cbitem.Content.ToString() == "On or after")
                        {
                            strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.ToString();
                        }
                    }
                    else
                    {
                        x = true;
                    }
                }
                else if (dpStopTimePicker.IsEnabled)
                {
                    if (dpStartTimePicker.SelectedDate != null)
                    {
                        if (dpStopTimePicker.SelectedDate != null)
                        {
                            strGridDate = strGridDate + dpStartTimePicker.SelectedDate.Value.ToString("dd-MMM-yy") + " - " + dpStopTimePicker.SelectedDate.Value.ToString("dd-MMM-yy");
                            strPersonalDate = strPersonalDate + dpStartTimePicker.SelectedDate.Value.ToString() + " - " + dpStopTimePicker.SelectedDate.Value.AddDays(1).AddSeconds(-1).ToString();
                        }
                        else
                        { x = true; }
                    }
                    else
                    { x = true; }
                }
                else
                {
                    // Neither picker being enabled means a preset such as Today or Last Week. An
                    // option that neither method knows adds an empty date part.
                    strPersonalDate = strPersonalDate + GetConversionDate1(cbitemstart.Content.ToString());
                    strGridDate = strGridDate + GetConversionDate(cbitemstart.Content.ToString());
                }
                if(x)
                {
                    strPersonalDate = strPersonalDate + "null";
                    strGridDate = strGridDate + "null";
                }
                // Any state other than checked, null included, counts as Last Mail.
                if (rbFirstSender.IsChecked==true)
                {
                    strPersonalDate = strPersonalDate + "|First Mail";
                    strGridDate = strGridDate + "|First Mail";
                }
                else
                {
                    strPersonalDate = strPersonalDate + "|Last Mail";
                    strGridDate = strGridDate + "|Last Mail";
                }

                // Reached only after both strings are complete, so ShowDialog returns true only
                // with full values.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }
        /// <summary>
        /// Closes without setting DialogResult and without touching the result fields.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Enables pickers by option: text containing On enables only the start picker, text
        /// containing Custom enables both, and anything else disables both. Future days of the
        /// current month are blacked out, and the calendar ends at that month's last day; on
        /// 13-Mar, the days 14-Mar to 31-Mar can't be picked.
        /// </summary>
        private void cbStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmbStart = (ComboBox)sender;
                ComboBoxItem item = cmbStart.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    String value = cmbStart.Text;
                    String strContent = item.Content.ToString();
                    // Nothing here changes when the combo box Text is empty.
                    if (!String.IsNullOrEmpty(value))
                    {
                        // Contains matches On, On or before and On or after alike, and it is
                        // case-sensitive; this test runs before the Custom test.
                        if (strContent.Contains("On"))
                        {
                            dpStartTimePicker.IsEnabled = true;
                            dpStopTimePicker.IsEnabled = false;
                            int today = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                            DateTime Maxdate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, today);
                            dpStartTimePicker.DisplayDateEnd = Maxdate;
                            dpStartTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), Maxdate));
                        }
                        else if (strContent.Contains("Custom"))
                        {
                            dpStartTimePicker.IsEnabled = true;
                            dpStopTimePicker.IsEnabled = true;
                            int today = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                            DateTime Maxdate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, today);
                            dpStartTimePicker.DisplayDateEnd = Maxdate;
                            dpStartTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), Maxdate));
                            dpStopTimePicker.DisplayDateEnd = Maxdate;
                            dpStopTimePicker.BlackoutDates.Add(new CalendarDateRange(DateTime.Today.AddDays(1), Maxdate));
                        }
                        else
                        {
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
                // The start date handler is detached while the date is cleared, because for Custom
                // options it reads SelectedDate.Value and would throw on the null. It is attached
                // again afterwards.
                dpStartTimePicker.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(StartTimePicker_SelectedDateChanged);
                // The picker texts are cleared only when a start date was set.
                if (dpStartTimePicker.SelectedDate != null)
                {
                    dpStartTimePicker.SelectedDate = null;
                    dpStartTimePicker.Text = string.Empty;
                    dpStopTimePicker.Text = string.Empty;
                }
                dpStartTimePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartTimePicker_SelectedDateChanged);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,"cbStart_SelectionChanged",ex.Message);
            }
        }
        /// <summary>
        /// For Custom options, resets the stop picker around the new start date. Its selection and
        /// blackouts are cleared, its calendar runs from the first day of the start date's month to
        /// the end of the current month, and the span from one month before the start date up to
        /// the start date is blacked out. For a start of 17-Mar, the calendar opens at 01-Mar and
        /// 17-Feb to 17-Mar are blocked, so the stop date must fall after the start.
        /// </summary>
        private void StartTimePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cbStart.SelectedValue.ToString().Contains("Custom"))
                {
                    // A null start date throws here, and the only result is the catch's log entry.
                    DateTime strDate = dpStartTimePicker.SelectedDate.Value;
                    int stdate = strDate.Day;
                    int days = DateTime.DaysInMonth(strDate.Year, strDate.Month);
                    DateTime strdate1 = new DateTime(strDate.Year,strDate.Month,days);
                    dpStopTimePicker.SelectedDate = null;
                    dpStopTimePicker.BlackoutDates.Clear();
                    dpStopTimePicker.DisplayDateStart = strDate.AddDays(-(stdate-1));
                    int today = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
                    DateTime Maxdate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, today);
                    dpStopTimePicker.DisplayDateEnd = Maxdate;
                    dpStopTimePicker.BlackoutDates.Add(new CalendarDateRange(strDate.AddMonths(-1), strDate));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,"StartTimePicker_SelectedDateChanged",ex.Message);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the dd-MMM-yy text for the preset options; unknown codes return an empty string.
        /// </summary>
        string GetConversionDate(string strCode)
        {
            string strDate = string.Empty;
            switch (strCode)
            {
                case "Yesterday":
                    strDate = DateTime.Today.AddDays(-1).ToString("dd-MMM-yy");
                    break;
                case "Today":
                    strDate = (DateTime.Today).Date.ToString("dd-MMM-yy");
                    break;
                // Eight calendar days counting today: on 13-Mar this is 06-Mar - 13-Mar.
                case "Last 7 days":
                    strDate = (DateTime.Today.AddDays(-7)).ToString("dd-MMM-yy") + " - " +(DateTime.Today).ToString("dd-MMM-yy");
                    break;
                case "Last Week":
                    DayOfWeek weekStart = DayOfWeek.Sunday; //set it to Sunday to get the most recent Sunday
                    DateTime startingDate = DateTime.Today;
                    while (startingDate.DayOfWeek != weekStart)
                        startingDate = startingDate.AddDays(-1);
                    // The week before the current Sunday-based week. On Wednesday 13-Mar the loop
                    // stops at Sunday 10-Mar, giving 03-Mar to 09-Mar. The end is the found Sunday
                    // minus one second, so it formats as the Saturday.
                    DateTime previousMonthSunday = startingDate.AddDays(-7);
                    DateTime previousMonthSaturday = startingDate.AddDays(-1).AddDays(1).AddSeconds(-1);
                    strDate = previousMonthSunday.ToString("dd-MMM-yy") + " - " + previousMonthSaturday.ToString("dd-MMM-yy");
                    break;
                case "This Week":
                    DayOfWeek sunday = DayOfWeek.Sunday;
                    DateTime lastSunday = DateTime.Today;
                    while (lastSunday.DayOfWeek != sunday)
                        lastSunday = lastSunday.AddDays(-1);
                    // The current week's Sunday plus seven days, minus one second, is Saturday
                    // 23:59:59; on 13-Mar this gives 10-Mar - 16-Mar.
                    DateTime saturday = lastSunday.AddDays(7).AddSeconds(-1);
                    strDate = lastSunday.ToString("dd-MMM-yy") + " - " + saturday.ToString("dd-MMM-yy");
                    break;
                case "This Month":
                    DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    // One month on, minus one second, lands on the month's last day whatever its
                    // length.
                    DateTime endOfMonth = startOfMonth.AddMonths(1).AddSeconds(-1);
                    strDate = startOfMonth.ToString("dd-MMM-yy") + " - " + endOfMonth.ToString("dd-MMM-yy");
                    break;
                case "Last Month":
                    // AddMonths(-1) supplies both the year and the month, so in January this is
                    // December of the year before.
                    DateTime prevStartOfMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime prevEndOfMonth = prevStartOfMonth.AddMonths(1).AddSeconds(-1);
                    strDate = prevStartOfMonth.ToString("dd-MMM-yy") + " - " + prevEndOfMonth.ToString("dd-MMM-yy");
                    break;
            }
            return strDate;
        }
        /// <summary>
        /// Covers the same presets as GetConversionDate, but both ends are full DateTime.ToString()
        /// values in the current culture, and each range runs from midnight to 23:59:59 on its last
        /// day. The two methods compute the same periods separately, so a change to one range needs
        /// the same change in the other to keep strPersonalDate and strGridDate in step.
        /// </summary>
        string GetConversionDate1(string strCode)
        {
            string strDate = string.Empty;
            switch (strCode)
            {
                case "Yesterday":
                    // Today's midnight minus one second ends yesterday at 23:59:59.
                    strDate = DateTime.Today.AddDays(-1).ToString() + " - " + DateTime.Today.AddSeconds(-1).ToString();
                    break;
                case "Today":
                    strDate = (DateTime.Today).ToString() + " - " + (DateTime.Today).AddDays(1).AddSeconds(-1).ToString();
                    break;
                case "Last 7 days":
                    // Runs from midnight seven days ago to today at 23:59:59, as the display text
                    // shows. For example, on 13-Mar this is 06-Mar 00:00:00 to 13-Mar 23:59:59.
                    strDate = (DateTime.Today.AddDays(-7)).ToString() + " - " + DateTime.Today.AddDays(1).AddSeconds(-1).ToString();
                    break;
                case "Last Week":
                    DayOfWeek weekStart = DayOfWeek.Sunday;
                    DateTime startingDate = DateTime.Today;

                    while (startingDate.DayOfWeek != weekStart)
                        startingDate = startingDate.AddDays(-1);

                    DateTime previousMonthSunday = startingDate.AddDays(-7);
                    // The same period as in GetConversionDate, here with times: Sunday 00:00:00 to
                    // Saturday 23:59:59.
                    DateTime previousMonthSaturday = startingDate.AddDays(-1).AddDays(1).AddSeconds(-1);
                    strDate = previousMonthSunday.ToString() + " - " + previousMonthSaturday.ToString();
                    break;
                case "This Week":
                    DayOfWeek sunday = DayOfWeek.Sunday;
                    DateTime lastSunday = DateTime.Today;

                    while (lastSunday.DayOfWeek != sunday)
                        lastSunday = lastSunday.AddDays(-1);

                    DateTime saturday = lastSunday.AddDays(7).AddSeconds(-1);
                    strDate = lastSunday.ToString() + " - " + saturday.ToString();
                    break;
                case "This Month":
                    DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    // Ends on the month's last day at 23:59:59.
                    DateTime endOfMonth = startOfMonth.AddMonths(1).AddSeconds(-1);
                    strDate = startOfMonth.ToString() + " - " + endOfMonth.ToString();
                    break;
                case "Last Month":
                    DateTime prevStartOfMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1);
                    DateTime prevEndOfMonth = prevStartOfMonth.AddMonths(1).AddSeconds(-1);
                    strDate = prevStartOfMonth.ToString() + " - " + prevEndOfMonth.ToString();
                    break;
            }
            return strDate;
        }
        #endregion
    }
}
