/*
 * A dialog collects the settings for a growth report: a date range from a combo box, an optional
 * shared-mailbox checkbox, and a "summarize by" period chosen with radio buttons. The caller sets
 * IncludeShared, and for editing sets blneditmode and the earlier choices, before the window
 * loads. The Loaded handler applies defaults and then replays those choices. Changing the range
 * fills the from/to pickers and limits which periods stay visible; for Between, changing a date
 * does the same from the day span. On OK the choices are copied into static members of
 * GrowthChartDisplay, and blnAnalyticsGrowth is set to true before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mail_Analytics.User_Control;
using Microsoft.VisualBasic;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for GrowthReportsList.xaml
    /// </summary>
    public partial class GrowthReportsList : Window
    {
        /// <summary>
        /// Passed as the module tag on every error-log call in this window, so log entries from
        /// this dialog can be told apart from others.
        /// </summary>
        public const string ModuleName = "Mail Analytics - " + "GrowthAnalyticsList";

        /// <summary>
        /// Set to true only when OK completes; Cancel sets it to false, and closing with Escape
        /// leaves it at whatever value it already held.
        /// </summary>
        public bool blnAnalyticsGrowth = false;
        /// <summary>
        /// Set by the caller before the window loads: it decides whether the shared-mailbox
        /// checkbox is shown and whether its state is passed on by OK.
        /// </summary>
        public bool IncludeShared = false;
        /// <summary>
        /// Earlier checkbox state, read only in edit mode; it is restored even when IncludeShared
        /// hides the checkbox, and OK then ignores it.
        /// </summary>
        public bool ChkShared = false;
        /// <summary>
        /// When true, the Loaded handler replays the edit-mode inputs after the defaults, so those
        /// inputs must be assigned before the window is shown.
        /// </summary>
        public bool blneditmode = false;
        /// <summary>
        /// Earlier summary period; only the six exact names checked in LoadEditGrowthInputs,
        /// ignoring case, select a button, and anything else keeps Day.
        /// </summary>
        public string summarizetime = String.Empty;
        /// <summary>
        /// Earlier range text; it is matched by substring, and a Between text must carry its two
        /// dates inside parentheses in invariant format.
        /// </summary>
        public string Selecteddaterange = String.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public GrowthReportsList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window Load Event
        /// </summary>
        private void gridGrowthList_Loaded(object sender, RoutedEventArgs e)
        {
            // Check Shared Mailboxes are included
            if (IncludeShared)
                chkShared.Visibility = Visibility.Visible;
            else
                chkShared.Visibility = Visibility.Hidden;

            // Set Default Selection            
            cmbDateRange.SelectedIndex = 5;
            // Day is the default period; in edit mode the replay below can replace both it and the
            // range index set just above.
            rdoDay.IsChecked = true;

            // Set Selection based on Edit Mode
            if (blneditmode)
            {
                // Runs after the defaults so the earlier choices win; when a text matches nothing,
                // the default range and Day stay in place.
                LoadEditGrowthInputs();
            }
        }

        /// <summary>
        /// Load Edit Growthy Value
        /// </summary>
        private void LoadEditGrowthInputs()
        {
            // Setting SelectedIndex to a new value raises SelectionChanged, handled by
            // cmbDateRange_SelectionChanged, which refills both date pickers before the next step
            // here runs.
            try
            {
                #region "Date-Range"

                // Substring tests on the lowered text, tried in order; an empty or unmatched text
                // leaves the index at the default 5 set by the Loaded handler.
                if (Selecteddaterange.ToLower().Contains("last 7 days"))
                {
                    cmbDateRange.SelectedIndex = 0;
                }
                else if (Selecteddaterange.ToLower().Contains("last week"))
                {
                    cmbDateRange.SelectedIndex = 1;
                }
                else if (Selecteddaterange.ToLower().Contains("this week"))
                {
                    cmbDateRange.SelectedIndex = 2;
                }
                else if (Selecteddaterange.ToLower().Contains("last month"))
                {
                    cmbDateRange.SelectedIndex = 3;
                }
                else if (Selecteddaterange.ToLower().Contains("this month"))
                {
                    cmbDateRange.SelectedIndex = 4;
                }
                else if (Selecteddaterange.ToLower().Contains("last 3 months"))
                {
                    cmbDateRange.SelectedIndex = 5;
                }
                else if (Selecteddaterange.ToLower().Contains("last 6 months"))
                {
                    cmbDateRange.SelectedIndex = 6;
                }
                else if (Selecteddaterange.ToLower().Contains("between"))
                {
                    // The index is set before the dates are parsed because the SelectionChanged it
                    // raises overwrites both pickers; parsing afterward keeps the stored dates.
                    cmbDateRange.SelectedIndex = 7;

                    // For a text such as "Between (A to B)", splitting at '(' and dropping the
                    // closing ')' leaves "A to B", which splits at "to" into A and B; with no '('
                    // the index lookup throws and the catch logs it.
                    string[] strBetweenDateRange = Selecteddaterange.Split(new char[] { '(' })[1].Trim().TrimEnd(new char[] { ')' }).Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                    // Dates are read in the invariant culture, so the stored text must use that
                    // format rather than the user's locale.
                    dtFromDate.SelectedDate = DateTime.Parse(strBetweenDateRange[0], CultureInfo.InvariantCulture);
                    dtTodate.SelectedDate = DateTime.Parse(strBetweenDateRange[1], CultureInfo.InvariantCulture);
                }
                #endregion


                if (ChkShared)
                    chkShared.IsChecked = true;
                else
                    chkShared.IsChecked = false;

                // Summarize By
                if (summarizetime.ToLower() == "day")
                    rdoDay.IsChecked = true;
                else if (summarizetime.ToLower() == "week")
                    rdoWeek.IsChecked = true;
                else if (summarizetime.ToLower() == "day of week")
                    rdoDayOfWeek.IsChecked = true;
                else if (summarizetime.ToLower() == "month")
                    rdoMonth.IsChecked = true;
                else if (summarizetime.ToLower() == "year")
                    rdoYear.IsChecked = true;
                else if (summarizetime.ToLower() == "month of year")
                    rdoMonthOfYear.IsChecked = true;
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure stops the replay at that point; choices applied
                // before it stay, and the error is only logged.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadEditProvisionSummaryInputs", ex.Message);
            }
        }

        /// <summary>
        /// Select Date Range (cmbDateRange combo box 'SelectionChanged' event
        /// applies appropriate value to FromDate / ToDate Fields
        /// </summary>
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbDateRange.SelectedItem = cmbDateRange.SelectedIndex;

                // GetRequiredDate gets the visible caption of the selected item; this code reads
                // each returned key as a start date and the first array element as the end date.
                Dictionary<string, string[]> avDateRange = AnalyticsDataCollection.GetRequiredDate((cmbDateRange.SelectedItem as ComboBoxItem).Content.ToString());

                // Both dates fall back to now when the returned dictionary is empty.
                DateTime fromDate = DateTime.Now;
                DateTime ToDate = DateTime.Now;

                if (avDateRange.Count > 0)
                {
                    // If several entries come back, the last one enumerated wins.
                    foreach (KeyValuePair<string, string[]> item in avDateRange)
                    {
                        // Parsed with the current culture, so the strings from GetRequiredDate
                        // must be in the user's date format.
                        fromDate = Convert.ToDateTime(item.Key, CultureInfo.CurrentCulture);
                        ToDate = Convert.ToDateTime(item.Value[0], CultureInfo.CurrentCulture);
                    }
                }

                // All four date controls are made visible for every range; only their enabled
                // state differs below.
                lblFromDate.Visibility = Visibility.Visible;
                lblToDate.Visibility = Visibility.Visible;
                dtFromDate.Visibility = Visibility.Visible;
                dtTodate.Visibility = Visibility.Visible;

                // Indexes 0-2 call level 1, 3-4 level 2, 5-6 level 3, and Between (7) level 4,
                // which keeps only Day; Between is also the only range whose pickers stay
                // editable.
                switch (cmbDateRange.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                        dtFromDate.IsEnabled = false;
                        dtTodate.IsEnabled = false;
                        EnableRdoSummaryBy(1);
                        break;
                    case 3:
                    case 4:
                        dtFromDate.IsEnabled = false;
                        dtTodate.IsEnabled = false;
                        EnableRdoSummaryBy(2);
                        break;
                    case 5:
                    case 6:
                        dtFromDate.IsEnabled = false;
                        dtTodate.IsEnabled = false;
                        EnableRdoSummaryBy(3);
                        break;
                    case 7:
                        dtFromDate.IsEnabled = true;
                        dtTodate.IsEnabled = true;
                        EnableRdoSummaryBy(4);
                        break;
                    default:
                        break;
                }

                // Round-tripping through ToShortDateString drops the time of day, so the pickers
                // hold midnight dates; the current culture is used in both directions.
                dtFromDate.SelectedDate = DateTime.Parse(fromDate.ToShortDateString());
                dtTodate.SelectedDate = DateTime.Parse(ToDate.ToShortDateString());
            }
            catch (Exception ex)
            {
                // Failures, including a selected item that is not a ComboBoxItem, are logged and
                // leave the controls in whatever state they reached.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SeletionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Enable / Disable Radio buttons based on Specified Date ranges
        /// Given by User
        /// </summary>        
        private void EnableRdoSummaryBy(int i)
        {
            // Every button is shown again first, so a level applied earlier cannot leave buttons
            // hidden; each case then hides only what its range cannot use.
            rdoDay.Visibility = Visibility.Visible;
            rdoWeek.Visibility = Visibility.Visible;
            rdoDayOfWeek.Visibility = Visibility.Visible;
            rdoMonth.Visibility = Visibility.Visible;
            rdoYear.Visibility = Visibility.Visible;
            rdoMonthOfYear.Visibility = Visibility.Visible;

            // Level 1 keeps day, week and day of week; 2 adds month; 3 adds year; 4 keeps day
            // only; 5 or any other value keeps all six.
            switch (i)
            {
                case 1:
                    rdoMonth.Visibility = Visibility.Hidden;
                    rdoYear.Visibility = Visibility.Hidden;
                    rdoMonthOfYear.Visibility = Visibility.Hidden;
                    break;
                case 2:
                    rdoYear.Visibility = Visibility.Hidden;
                    rdoMonthOfYear.Visibility = Visibility.Hidden;
                    break;
                case 3:
                    rdoMonthOfYear.Visibility = Visibility.Hidden;
                    break;
                case 4:
                    rdoWeek.Visibility = Visibility.Hidden;
                    rdoDayOfWeek.Visibility = Visibility.Hidden;
                    rdoMonth.Visibility = Visibility.Hidden;
                    rdoYear.Visibility = Visibility.Hidden;
                    rdoMonthOfYear.Visibility = Visibility.Hidden;
                    break;
                case 5:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Select Date Time(Micro-Level) based on User selection
        /// Sets the date range value of the GrowthChartDisplay Class
        /// </summary>
        private void GetSelectedDateValueRange()
        {
            // Writes one string into the static GrowthChartDisplay.StrDateRangeValue: either a
            // single MM/dd/yyyy date or "start to end". When no branch matches, the earlier value
            // is left unchanged.
            try
            {
                // Branches compare the trimmed combo text ignoring case, so they depend on the
                // exact item captions.
                string strdateRange = cmbDateRange.Text.Trim();
                DateTime dtStart;
                if (strdateRange.ToLower() == "yesterday")
                {
                    dtStart = DateTime.Now;
                    DateTime yesterday = dtStart.AddDays(-1);
                    GrowthChartDisplay.StrDateRangeValue = yesterday.Date.ToString("MM/dd/yyyy");
                }
                else if (strdateRange.ToLower() == "today")
                {
                    dtStart = DateTime.Now;
                    GrowthChartDisplay.StrDateRangeValue = dtStart.Date.ToString("MM/dd/yyyy");
                }
                else if (strdateRange.ToLower() == "last 7 days")
                {
                    dtStart = DateTime.Now;
                    // AddDays(-6), counted together with today, gives seven calendar days in all.
                    DateTime last7 = dtStart.AddDays(-6);
                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", last7.Date.ToString("MM/dd/yyyy"), DateTime.Now.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "last week")
                {
                    // Get today's date                
                    DateTime myDateTime = DateTime.Today;

                    // Target DayOfWeek is Sunday
                    // skip backwards to Sunday
                    DayOfWeek targetDay = DayOfWeek.Sunday;
                    // Steps back to the most recent Sunday, or stays put when today is Sunday; on
                    // a Wednesday it moves back three days.
                    while (myDateTime.DayOfWeek != targetDay)
                    {
                        myDateTime = myDateTime.AddDays(-1); // Subtract 1 day
                    }

                    // Last week runs from the Sunday seven days before that Sunday to the Saturday
                    // just before it.
                    DateTime lastWeekStart = myDateTime.AddDays(-7);
                    DateTime lastWeekEnd = myDateTime.AddDays(-1);

                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", lastWeekStart.Date.ToString("MM/dd/yyyy"), lastWeekEnd.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "this week")
                {
                    // Get today's date                
                    DateTime myDateTime = DateTime.Today;

                    // Target DayOfWeek is Sunday
                    // skip backwards to Sunday
                    DayOfWeek targetDay = DayOfWeek.Sunday;
                    while (myDateTime.DayOfWeek != targetDay)
                    {
                        myDateTime = myDateTime.AddDays(-1); // Subtract 1 day
                    }

                    DateTime thisWeekStart = myDateTime;
                    // This week runs from that Sunday to today, so on a Sunday it is a single day.
                    DateTime thisWeekEnd = DateTime.Today;

                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", thisWeekStart.Date.ToString("MM/dd/yyyy"), thisWeekEnd.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "last month")
                {
                    // Current date time
                    DateTime dtNow = DateTime.Today;
                    // First day of CURRENT month
                    DateTime firstDayThisMonth = new DateTime(dtNow.Year, dtNow.Month, 1);
                    // First day of LAST month
                    DateTime firstDayLastMonth = firstDayThisMonth.AddMonths(-1);
                    // Last day of last month (First day CURRENT month - 1 day)
                    DateTime lastDayLastMonth = firstDayThisMonth.AddDays(-1);

                    // Runs from the first of the previous month to the day before the first of
                    // this month, which covers 28- to 31-day months and a January that rolls back
                    // a year.
                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", firstDayLastMonth.Date.ToString("MM/dd/yyyy"), lastDayLastMonth.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "this month")
                {
                    DateTime firstDayThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    // This month runs from its first day to today.
                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", firstDayThisMonth.Date.ToString("MM/dd/yyyy"), DateTime.Today.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "last 3 months")
                {
                    // Current date time
                    DateTime dtNow = DateTime.Today;
                    // First day of CURRENT month
                    DateTime firstDayThisMonth = new DateTime(dtNow.Year, dtNow.Month, 1);
                    // First day of three months before
                    DateTime firstDayLastMonth = firstDayThisMonth.AddMonths(-3);
                    // Last day of last month (First day CURRENT month - 1 day)
                    DateTime lastDayLastMonth = firstDayThisMonth.AddDays(-1);

                    // Three whole months ending on the last day of the previous month; the current
                    // month is not included.
                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", firstDayLastMonth.Date.ToString("MM/dd/yyyy"), lastDayLastMonth.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "last 6 months")
                {
                    // Current date time
                    DateTime dtNow = DateTime.Today;
                    // First day of CURRENT month
                    DateTime firstDayThisMonth = new DateTime(dtNow.Year, dtNow.Month, 1);
                    // First day of six months before
                    DateTime firstDayLastMonth = firstDayThisMonth.AddMonths(-6);
                    // Last day of last month (First day CURRENT month - 1 day)
                    DateTime lastDayLastMonth = firstDayThisMonth.AddDays(-1);

                    // Same pattern as last 3 months, reaching back six whole months.
                    GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", firstDayLastMonth.Date.ToString("MM/dd/yyyy"), lastDayLastMonth.Date.ToString("MM/dd/yyyy"));
                }
                else if (strdateRange.ToLower() == "on" || strdateRange.ToLower() == "on or before" || strdateRange.Trim().ToLower() == "on or after")
                {
                    // The "on" variants use only the From date; with none selected a prompt is
                    // shown and the range value is not updated.
                    if (dtFromDate.SelectedDate.HasValue)
                    {
                        GrowthChartDisplay.StrDateRangeValue = dtFromDate.SelectedDate.Value.ToString("MM/dd/yyyy");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Select date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else if (strdateRange.ToLower() == "between")
                {
                    // Between needs both pickers set; if either is missing the same prompt
                    // appears, and btnOk_Click then tests the same condition to keep the dialog
                    // open.
                    if (dtFromDate.SelectedDate.HasValue)
                    {
                        if (dtTodate.SelectedDate.HasValue)
                        {
                            GrowthChartDisplay.StrDateRangeValue = String.Format("{0} to {1}", dtFromDate.SelectedDate.Value.ToString("MM/dd/yyyy"), dtTodate.SelectedDate.Value.ToString("MM/dd/yyyy"));
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Select date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Select date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so StrDateRangeValue keeps whatever it held before.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedDateValueRange()", ex.Message);
            }
        }

        /// <summary>
        /// Based on User Selected Dates in UI
        /// Calculates/enables/disables/hides DateRange selection and depending
        /// on date diffence enables Summary By accordingly
        /// </summary>
        private void dtFromDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbDateRange.SelectedItem = cmbDateRange.SelectedIndex;

                // Only the Between range reacts; for fixed ranges the levels come from
                // cmbDateRange_SelectionChanged.
                if ((cmbDateRange.SelectedItem as ComboBoxItem).Content.ToString().ToLower() == "between")
                {
                    // .Value throws when a picker is empty, for example while only one date is
                    // chosen; the catch logs it and the levels stay unchanged.
                    DateTime firstDate = dtFromDate.SelectedDate.Value;
                    DateTime SecondDate = dtTodate.SelectedDate.Value;

                    // DateDiff with DateInterval.Day counts calendar-day boundaries from the first
                    // date to the second; the week arguments do not affect a day count.
                    long lngDifference = DateAndTime.DateDiff(DateInterval.Day, firstDate, SecondDate, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1);
                    // A span of 0 keeps day only, 1-7 gives level 1, 8-31 level 2, 32-180 level 3,
                    // and over 180 shows all. A 45-day span lands on level 3, hiding only month of
                    // year; a To date before the From date gives a negative count and lands on
                    // level 1.
                    if (lngDifference == 0)
                    {
                        EnableRdoSummaryBy(4);
                    }
                    else if (lngDifference <= 7)
                    {
                        EnableRdoSummaryBy(1);
                    }
                    else if (lngDifference <= 31)
                    {
                        EnableRdoSummaryBy(2);
                    }
                    else if (lngDifference > 31 && lngDifference <= 180)
                    {
                        EnableRdoSummaryBy(3);
                    }
                    else
                    {
                        EnableRdoSummaryBy(5);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "dtFromDate_SelectedDateChanged", ex.Message);
            }
        }

        /// <summary>
        /// Sets Growth Chart Display Class Property values based on user inputs
        /// Set availablity to allow the user to perform a successful Ok Button 
        /// Click event while Leaving this Window
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The choices are copied into static members of GrowthChartDisplay before validation,
            // so those members change even when the dialog stays open.
            try
            {
                GrowthChartDisplay.StrDateRangeFormat = cmbDateRange.Text.Trim();

                // The first checked button wins in this fixed order; with none checked, the type
                // falls back to Day.
                if (rdoDay.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Day";
                }
                else if (rdoWeek.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Week";
                }
                else if (rdoDayOfWeek.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Day of Week";
                }
                else if (rdoMonth.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Month";
                }
                else if (rdoYear.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Year";
                }
                else if (rdoMonthOfYear.IsChecked == true)
                {
                    GrowthChartDisplay.GrowthReportType = "Month of Year";
                }
                else
                {
                    GrowthChartDisplay.GrowthReportType = "Day";
                }

                // The checkbox counts only when IncludeShared showed it; otherwise shared
                // mailboxes are always off.
                if (IncludeShared)
                {
                    if (chkShared.IsChecked == true)
                    {
                        GrowthChartDisplay.blnSharedMailbox = true;
                    }
                    else
                    {
                        GrowthChartDisplay.blnSharedMailbox = false;
                    }
                }
                else
                {
                    GrowthChartDisplay.blnSharedMailbox = false;
                }

                // If this shows a missing date message for Between, the dialog stays open.
                GetSelectedDateValueRange();
                if (cmbDateRange.Text.Trim().ToLower() == "between" && !(dtFromDate.SelectedDate.HasValue && dtTodate.SelectedDate.HasValue))
                    return;

                // Set only after the range check passes, just before closing, so the flag marks a
                // completed OK.
                blnAnalyticsGrowth = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // On an exception the window stays open and blnAnalyticsGrowth keeps its earlier
                // value.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// Close Window without processing any other function
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            blnAnalyticsGrowth = false;
            this.Close();
        }

        /// <summary>
        /// KeyDown Event of the Dialog Box.
        /// Used for Closing the Dialog by pressing Esc Key.
        /// </summary>
        private void gridGrowthList_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape closes without touching blnAnalyticsGrowth, and any exception here is
                // swallowed without logging.
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
