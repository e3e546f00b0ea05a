/*
 * Shows a dialog where the user picks which file-activity audit events to report on and over what
 * date range, and it publishes that choice through static fields. Pressing OK collects the Tag of
 * each checked event box into lstSelectedEvents. It then turns the date-range combo text and the
 * two date pickers into a start and end time through GetDateRange, and it closes only when at
 * least one event was picked. A master File Activities box and a Select All box both drive the
 * same 19 event checkboxes, and chkChekedIn_Click sets the master box again from their state.
 * Handler errors are written to the error log under ModuleName rather than thrown.
 */
using System;
using System.Collections.Generic;
#region NameSpaces
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
#endregion
namespace IxneVio.Audit
{
    public partial class TopFileActivities : Window
    {
        #region Public variables  

        /// <summary>
        /// Static, so it outlives the window. It is cleared and refilled with checkbox Tag strings
        /// each time OK is pressed.
        /// </summary>
        public static List<string> lstSelectedEvents = new List<string>();
        /// <summary>
        /// Set to true as soon as OK is pressed, before the event selection is checked, and set to
        /// false by Cancel.
        /// </summary>
        public bool dialogResult;
        #endregion

        #region Declarations    
        /// <summary>
        /// Both bounds start as the moment the type is first used. Each OK press replaces them
        /// through the out arguments of GetDateRange.
        /// </summary>
        public static DateTime? selectedStartTime = DateTime.Now;
        public static DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// Holds the last range text passed to GetDateRange. It is stored before the switch runs,
        /// so it is set even when the range calculation then fails.
        /// </summary>
        public static string foldcmbname = "";

        #endregion
        #region Local Variables  

        /// <summary>
        /// Passed with the method name to every error-log call in this window.
        /// </summary>
        string ModuleName = "IxneVio.Audit_TopFileActivities";
        #endregion

        #region Constructor  
        public TopFileActivities()
        {
            InitializeComponent();
            // Preselects the first range so that cmbDateRange.Text holds a range when OK is
            // pressed.
            cmbDateRange.SelectedIndex = 0;

        }
        #endregion

        #region OK button click  
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogResult = true;
                lstSelectedEvents.Clear();

                //add selected event in the string as per the checkBox tag
                foreach (CheckBox chkBox in new[] { chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDownloaded, chkModified, chkMoved, chkRenamed, chkUploaded, chkRecyclebin, chkDeletedFileFrmsecondStage, chkRecycleAllVersion, chkRbinDeleted, chkSecondRecyclebin, chkPageViewed, chkRestoredfile, chkMalware, chkDiscardedfile, chkFileAccessed })
                {
                    // Each box has its own try, so a box whose Tag is null is logged and skipped
                    // while the remaining boxes are still collected.
                    try
                    {
                        if (chkBox.IsChecked == true)
                        {
                            lstSelectedEvents.Add(chkBox.Tag.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
                    }
                }

                // The To date is passed only while its picker is enabled, otherwise null, so the
                // default case ends the range on the From date's day. This runs before the event
                // count is checked, so the static bounds change even when the dialog stays open.
                GetDateRange(cmbDateRange.Text, dtFromPicker.SelectedDate, dtToPicker.IsEnabled ? dtToPicker.SelectedDate : null, out selectedStartTime, out selectedEndDateTime);

                // An empty selection leaves the window open with a warning, and lstSelectedEvents
                // stays empty.
                if (lstSelectedEvents.Count > 0)
                {
                    Close();
                }
                else
                {
                    MessageBox.Show("Select atleast one event to proceed", "Event Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }

        /// <summary>
        /// Matches the range text case-insensitively and writes inclusive bounds whose end is
        /// always 23:59:59 of the last covered day. Any text not listed falls through to the picker
        /// values. If anything throws, for example a null condition, the raw startValue and
        /// endValue are returned unchanged.
        /// </summary>
        public void GetDateRange(string condition, DateTime? startValue, DateTime? endValue, out DateTime? startDate, out DateTime? endDate)
        {

            try
            {
                foldcmbname = condition;
                switch (condition.ToLower())
                {
                    // The start is midnight. At 14:30 on the 10th this gives 9th
                    // 00:00 to 9th 23:59:59.
                    case "yesterday":
                        DateTime UTCDateTime = DateTime.Now;
                        UTCDateTime = UTCDateTime.AddDays(-1);
                        startDate = UTCDateTime.Date;
                        UTCDateTime = UTCDateTime.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    // Runs from 00:00 to 23:59:59 today.
                    case "today":
                        startDate = DateTime.Today;
                        UTCDateTime = DateTime.Now;
                        UTCDateTime = UTCDateTime.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    // The start keeps the current time of day: at 14:30 on the 10th this gives the
                    // 3rd 14:30 to the 10th 23:59:59.
                    case "in the last 7 days":
                        UTCDateTime = DateTime.Now;
                        DateTime last7Day = UTCDateTime.AddDays(-7);
                        startDate = last7Day;
                        UTCDateTime = DateTime.Now;
                        UTCDateTime = UTCDateTime.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    // Weeks run Sunday to Saturday. On Wednesday the 17th the loop walks back to
                    // Sunday the 14th, giving the 7th 00:00 to Saturday the 13th 23:59:59. If
                    // today is Sunday, the loop does not run.
                    case "last week":
                        DayOfWeek weekStart = DayOfWeek.Sunday;

                        DateTime startingDate = DateTime.Today;
                        while (startingDate.DayOfWeek != weekStart)
                            startingDate = startingDate.AddDays(-1);

                        DateTime prevWeekStart = startingDate.AddDays(-7);
                        startDate = prevWeekStart;

                        DateTime prevWeekEnd = startingDate.AddDays(-1);
                        UTCDateTime = prevWeekEnd.Date;
                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    // Uses the same Sunday found by walking back, and ends six days later on
                    // Saturday at 23:59:59, which can be after the current time.
                    case "this week":
                        DayOfWeek weekStart1 = DayOfWeek.Sunday;

                        DateTime startingDate1 = DateTime.Today;
                        while (startingDate1.DayOfWeek != weekStart1)
                            startingDate1 = startingDate1.AddDays(-1);

                        DateTime weekEnd = startingDate1.AddDays(6);
                        startDate = startingDate1;
                        UTCDateTime = weekEnd.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    case "last month":
                        // AddMonths clamps to a valid day (March 31 gives the end of February),
                        // and only its year and month are then used, so the range always covers
                        // the whole previous calendar month.
                        DateTime lastMonth = DateTime.Now.AddMonths(-1);
                        DateTime firstDayOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                        DateTime lastMonthEndDate = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                        startDate = firstDayOfLastMonth;
                        UTCDateTime = lastMonthEndDate.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    case "this month":
                        // DateTime.Now is read separately for each part. The result is the 1st at
                        // 00:00 through the month's last day at 23:59:59.
                        DateTime firstDayOfThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime lastDayOfThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = firstDayOfThisMonth;
                        UTCDateTime = lastDayOfThisMonth.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                    default:

                        startDate = startValue;
                        // With no To date, the range is the single From day. If both are null, the
                        // cast below throws InvalidOperationException, and the catch then returns
                        // both bounds as null.
                        endDate = endValue == null ? startValue : endValue;
                        UTCDateTime = (DateTime)endDate;
                        UTCDateTime = UTCDateTime.Date;

                        UTCDateTime = UTCDateTime.AddHours(23);
                        UTCDateTime = UTCDateTime.AddMinutes(59);
                        endDate = UTCDateTime.AddSeconds(59);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path, so the fallback reuses the
                // caller's inputs.
                startDate = startValue;
                endDate = endValue;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
        }

        #endregion
        #region Cancel button click  
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            dialogResult = false;
            Close();
        }
        #endregion

        #region select or unselect all events
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            string methodName = "chkSelectAll_Click";
            try
            {
                CheckBox[] chkEvents = new[] { chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted , chkDownloaded, chkModified, chkMoved, chkRenamed,
                                              chkUploaded , chkRecyclebin, chkDeletedFileFrmsecondStage, chkRecycleAllVersion, chkRbinDeleted, chkSecondRecyclebin,chkPageViewed , chkRestoredfile, chkMalware, chkDiscardedfile,chkFileAccessed};
                // 19 is the size of the array, so the branch asks whether every event box is
                // already checked.
                var listchkEvents = chkEvents.Cast<CheckBox>().Where(chkBoxName => chkBoxName.IsChecked == true).ToList();
                // The box toggles as a whole: any unchecked box means check all of them, and only
                // a full set gets cleared.
                if (listchkEvents.Count != 19)
                {
                    foreach (CheckBox chkbox in chkEvents)
                    {
                        chkbox.IsChecked = true;
                    }
                }
                else
                {
                    foreach (CheckBox chkbox in chkEvents)
                    {
                        chkbox.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }
        #endregion

        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both pickers are disabled first, and the switch enables only the ones that the
                // chosen index uses.
                dtFromPicker.IsEnabled = false;
                dtToPicker.IsEnabled = false;

                switch (cmbDateRange.SelectedIndex)
                {
                    // Indices 7 to 9 need only a From date. Index 10 also needs a To date, which
                    // OK passes to GetDateRange only while that picker is enabled.
                    case 7:
                    case 8:
                    case 9: dtFromPicker.IsEnabled = true;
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

        //method to add site url
        private void btnAddSite_Click(object sender, RoutedEventArgs e)
        {
            string methodName = "btnAddSite_Click";
            try
            {
                // Opens the site picker modally, owned by the main window. Its result is not read
                // here.
                SPOnlineReporter.SiteListDialogPicker sitelist = new SPOnlineReporter.SiteListDialogPicker("Sites", string.Empty, null);
                sitelist.Owner = Application.Current.MainWindow;
                sitelist.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }

        private void chkFileActivities_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes IsChecked is true or false. Every event box is then set to match
            // the master box.
            if ((bool)chkFileActivities.IsChecked)
            {
                chkFileAcces(true);

            }
            else
            {
                chkFileAcces(false);
            }
        }

        /// <summary>
        /// Sets each of the 19 event boxes to chkfile, checked or cleared as a group.
        /// </summary>
        private void chkFileAcces(bool chkfile)
        {
            CheckBox[] chkEvents = new[] { chkCheckedOut, chkChekedIn, chkCopiedFile, chkDeleted, chkDownloaded, chkModified, chkMoved, chkRenamed, chkUploaded, chkRecyclebin,chkDeletedFileFrmsecondStage, chkRecycleAllVersion, chkRbinDeleted, chkSecondRecyclebin, chkPageViewed, chkRestoredfile, chkMalware, chkDiscardedfile , chkFileAccessed };

            foreach (CheckBox checkbox in chkEvents)
            {
                if (chkfile)
                {
                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.IsChecked = false;
                }
            }
        }

        private void chkChekedIn_Click(object sender, RoutedEventArgs e)
        {
            // Reads the state through sender instead of a named field. Either branch ends up
            // setting the master box again from all 19 boxes.
            if ((sender as CheckBox).IsChecked == false)
            {
                userValues(false);
            }
            else
            {
                userValues(true);
            }
        }

        private void userValues(bool chkfile)
        {
            // The master File Activities box is checked only while every one of the 19 event boxes
            // is checked. A single unchecked box, or one whose state is null, clears it.
            if (chkCheckedOut.IsChecked == true && chkChekedIn.IsChecked == true && chkCopiedFile.IsChecked == true && chkDeleted.IsChecked == true && chkDownloaded.IsChecked == true && chkModified.IsChecked == true && chkMoved.IsChecked == true && chkRenamed.IsChecked == true && chkUploaded.IsChecked == true && chkRecyclebin.IsChecked == true && chkDeletedFileFrmsecondStage.IsChecked == true && chkRecycleAllVersion.IsChecked == true && chkRbinDeleted.IsChecked == true && chkSecondRecyclebin.IsChecked == true && chkPageViewed.IsChecked == true && chkRestoredfile.IsChecked == true && chkMalware.IsChecked == true && chkDiscardedfile.IsChecked == true && chkFileAccessed.IsChecked==true)
            {
                chkFileActivities.IsChecked = true;
            }
            else
            {
                chkFileActivities.IsChecked = false;
            }
        }
    }
}
