/*
 * Turns the non-working-hours choices on this window into shared date and mailbox lists in
 * Valuestore, and keeps the related pickers, list boxes and combo box in step.
 * checkboxMailsOnNonWorkingHours adds dates from _packagerfrequenlylydate, then every date in the
 * from/to range whose weekday box is checked, to Valuestore.DateListMailsOnNonWorkingHours. The
 * two picker handlers move the bounds of dtSelectOtherHolidays according to the cmbDateRange
 * index. The delete handlers rebuild the Valuestore collections from what stays in
 * lstNonworkingTime and lstOtherHolidays, and MailsonNonWokringHoursInputsValidation reads those
 * same collections. A delete in lstOtherHolidays after weekday dates were added therefore replaces
 * the whole date collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        #region MailsonNonWokringHours
        /// <summary>
        /// Collects dates and appends them to Valuestore.DateListMailsOnNonWorkingHours. It never
        /// clears the collection, so each call adds to what earlier calls left there. Example: a
        /// range from a Wednesday to the Tuesday 13 days later spans 14 days. With Sunday and
        /// Saturday checked, the two Sundays are added first, then the two Saturdays.
        /// </summary>
        public void checkboxMailsOnNonWorkingHours()
        {
            // This name goes with every log entry this method writes, including those from the
            // inner catches.
            String methodname = "checkboxMailsOnNonWorkingHours";
            try
            {
                // Both dates go through a string round trip. If either cannot be parsed, the outer
                // catch logs it and no dates are added, not even those from _packagerfrequenlylydate.
                DateTime fromdate = DateTime.Parse(dpFromDate.SelectedDate.ToString());
                // All logging below uses ModuleName and methodname, so every failure in this
                // method shows up under the same source.
                DateTime todate = DateTime.Parse(dpToDate.SelectedDate.ToString());
                // These dates are added before the range check. They are therefore stored even
                // when from is later than to and the warning is shown.
                foreach (DateTime selectedDate in _packagerfrequenlylydate.ToList()) // Loop over the List
                {
                    // Each add has its own try, so one failing date is logged and the loop goes on
                    // with the next.
                    try
                    {
                        Valuestore.DateListMailsOnNonWorkingHours.Add(selectedDate);
                    }
                    catch (Exception objexception)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                    }
                }

                // Equal dates pass this check and give a one-day range, so that day is added if
                // its weekday box is checked.
                if (fromdate <= todate)
                {

                    if (chkSunday.IsChecked == true)
                    {
                        // Rebuilding the dates from year, month and day drops the time of day, so
                        // the span below counts calendar days. For example, from 18:00 to 09:00 on
                        // the next day is only 15 hours. Subtract(...).Days would then be 0 and
                        // the second day would be missed.
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        // Range(0, 1 + Days) takes both ends: for a span of 6 days it gives
                        // offsets 0 to 6, which is seven dates. Exactly one of them falls on each
                        // weekday.
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Sunday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }

                    }
                    // Each weekday block is independent and rebuilds the same range, so checking
                    // several boxes adds the dates weekday by weekday. The result is grouped by
                    // day of week rather than sorted by date.
                    if (chkMonday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Monday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                    if (chkTuesday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Tuesday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                    if (chkWednesday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Wednesday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                    if (chkThursday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Thursday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                    if (chkFriday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Friday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                    if (chkSaturday.IsChecked == true)
                    {
                        DateTime dt1 = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day);
                        DateTime dt2 = new DateTime(todate.Year, todate.Month, todate.Day);
                        // Loop through the date range
                        foreach (DateTime day in Enumerable.Range(0, 1 + dt2.Subtract(dt1).Days).Select(offset => dt1.AddDays(offset)).ToArray().Where(x => x.DayOfWeek == DayOfWeek.Saturday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(day);
                            }
                            catch (Exception objexception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
                            }
                        }
                    }
                }
                else
                {
                    // In this branch no weekday dates are added. Only the dates added from
                    // _packagerfrequenlylydate above remain.
                    MessageBox.Show("From date should not be greater than To Date", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception objexception)
            {
                // A failure here, such as a date that cannot be parsed, ends the method. Dates
                // already added stay in the collection.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }
        }
        /// <summary>
        /// Moves the bounds of dtSelectOtherHolidays to the new from date, for the cmbDateRange
        /// indexes 8, 9 and 10 only. Other indexes leave the holiday picker as it is.
        /// </summary>
        private void dtFromPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            String methodname = "dtFromPicker_SelectedDateChanged";
            try
            {
                // The bounds of dtSelectOtherHolidays depend on the cmbDateRange index. At 10 the from date becomes its
                // earliest date, at 9 its latest date, and at 8 its earliest date with no upper
                // limit.
                if (cmbDateRange.SelectedIndex == 10)
                {
                    // The start is cleared and then set again to the from date's calendar day. The
                    // end is left for dtToPicker_SelectedDateChanged to set.
                    dtSelectOtherHolidays.DisplayDateStart = null;
                    DateTime _Fromdate = DateTime.Parse(dpFromDate.SelectedDate.ToString());
                    dtSelectOtherHolidays.DisplayDateStart = new DateTime(_Fromdate.Year, _Fromdate.Month, _Fromdate.Day);
                }
                if (cmbDateRange.SelectedIndex == 9)
                {
                    DateTime _Fromdate = DateTime.Parse(dpFromDate.SelectedDate.ToString());
                    dtSelectOtherHolidays.DisplayDateEnd = new DateTime(_Fromdate.Year, _Fromdate.Month, _Fromdate.Day);
                    // The start is cleared after the end is set, so holidays are limited to the
                    // from date and earlier, with no lower limit.
                    dtSelectOtherHolidays.DisplayDateStart = null;
                }
                if (cmbDateRange.SelectedIndex == 8)
                {
                    DateTime _Fromdate = DateTime.Parse(dpFromDate.SelectedDate.ToString());
                    dtSelectOtherHolidays.DisplayDateStart = new DateTime(_Fromdate.Year, _Fromdate.Month, _Fromdate.Day);
                    // Clearing the end removes any upper limit left by an earlier index 9 or 10
                    // selection.
                    dtSelectOtherHolidays.DisplayDateEnd = null;
                }
            }
            catch (Exception objexception)
            {
                // A parse failure lands here. Bounds set earlier in this call stay in place.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }
        }

        /// <summary>
        /// Sets the upper bound of dtSelectOtherHolidays from the to date, so at index 10 holidays
        /// stay between the from and to dates.
        /// </summary>
        private void dtToPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            String methodname = "dtToPicker_SelectedDateChanged";
            try
            {
                // Only index 10 lets the to date limit dtSelectOtherHolidays. Other indexes leave the upper bound
                // as the from picker set it.
                if (cmbDateRange.SelectedIndex == 10)
                {
                    dtSelectOtherHolidays.DisplayDateEnd = null;
                    DateTime _Todate = DateTime.Parse(dpToDate.SelectedDate.ToString());
                    // The time of day is dropped, so the whole to day can still be chosen.
                    dtSelectOtherHolidays.DisplayDateEnd = new DateTime(_Todate.Year, _Todate.Month, _Todate.Day);
                }
            }
            catch (Exception objexception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }
        }

        private void LstbxHolidays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Returns false and warns only when both the mailbox/time collection and the date
        /// collection are empty. If either holds an entry, or an exception is logged, it returns
        /// true.
        /// </summary>
        public bool MailsonNonWokringHoursInputsValidation()
        {
            bool valid = true;
            String methodname = "MailsonNonWokringHoursInputsValidation";
            try
            {
                // Either collection alone is enough, so a time entry with no dates passes, and so
                // do dates with no time entry.
                if (Valuestore.ListofMailsOnNonWorkingHourscollection.Count == 0 && Valuestore.DateListMailsOnNonWorkingHours.Count == 0)
                {
                    valid = false;
                    MessageBox.Show("Please Select Date or Time", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception objexception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }

            return valid;
        }

        /// <summary>
        /// Removes the selected entry from lstNonworkingTime and makes
        /// Valuestore.ListofMailsOnNonWorkingHourscollection match the list box again.
        /// </summary>
        private void BtnNonWorkingHours_Click(object sender, RoutedEventArgs e)
        {
            String methodname = "BtnNonWorkingHours_Click";
            try
            {
                // With nothing selected, the method returns before the collection is cleared, so
                // nothing changes.
                if (lstNonworkingTime.SelectedValue == null)
                {
                    return;
                }
                // The collection is rebuilt from the remaining items, so after a click it holds
                // exactly what lstNonworkingTime shows.
                Valuestore.ListofMailsOnNonWorkingHourscollection.Clear();
                // Survivors are gathered in a separate list because lstNonworkingTime.Items cannot be changed
                // while the foreach is enumerating it.
                var listofNonWorkingMailboxitems = new List<string>();
                foreach (var item in lstNonworkingTime.Items)
                {
                    // Removal is by exact text match: with "sales-team" selected, an item "sales"
                    // is kept.
                    if (lstNonworkingTime.SelectedValue.ToString() != item.ToString())
                    {
                        // The list box copy and the Valuestore copy get the same text, which keeps
                        // the two in the same order.
                        listofNonWorkingMailboxitems.Add(item.ToString());
                        Valuestore.ListofMailsOnNonWorkingHourscollection.Add(item.ToString());
                    }
                }
                // Items are cleared only after enumeration has finished, then refilled from the
                // copy. If several items have the selected text, all of them are gone.
                lstNonworkingTime.Items.Clear();
                foreach (var item in listofNonWorkingMailboxitems)
                {
                    lstNonworkingTime.Items.Add(item);

                }
            }
            catch (Exception objexception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }
        }

        /// <summary>
        /// Removes the selected date from lstOtherHolidays and rebuilds
        /// Valuestore.DateListMailsOnNonWorkingHours from the dates that are still listed.
        /// </summary>
        private void BtnDeleteOtherHolidays_Click(object sender, RoutedEventArgs e)
        {
            String methodname = "BtnDeleteOtherHolidays_Click";
            try
            {
                // With no selection, the method returns before the clear below, so the date
                // collection keeps its weekday and frequent dates.
                if (lstOtherHolidays.SelectedValue == null)
                {
                    return;
                }
                // This collection is also filled with checked-weekday dates by
                // checkboxMailsOnNonWorkingHours. Rebuilding it from lstOtherHolidays alone leaves only the
                // dates still listed in lstOtherHolidays.
                Valuestore.DateListMailsOnNonWorkingHours.Clear();
                // The kept items are stored as their text, so the refilled list box shows strings
                // even if it held other objects before.
                var listofdateitems = new List<string>();
                foreach (var item in lstOtherHolidays.Items)
                {
                    // An item is dropped only when its text exactly matches the selected value's
                    // text.
                    if (lstOtherHolidays.SelectedValue.ToString() != item.ToString())
                    {
                        listofdateitems.Add(item.ToString());
                        // Convert.ToDateTime parses with the current culture. If one item fails,
                        // the catch is reached after the collection was cleared, so it holds only
                        // the dates added so far while lstOtherHolidays keeps all its items.
                        Valuestore.DateListMailsOnNonWorkingHours.Add(Convert.ToDateTime(item.ToString()));
                    }
                }
                // The list box is rebuilt only if every remaining item parsed. After a parse
                // failure the catch skips this, so lstOtherHolidays still holds all its items.
                lstOtherHolidays.Items.Clear();
                foreach (var item in listofdateitems)
                {
                    lstOtherHolidays.Items.Add(item);

                }
            }
            catch (Exception objexception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, objexception.Message);
            }
        }


        #endregion

        #region DownloadFilterQuery

        /// <summary>
        /// Refills cmbTimeGrouping with a number of choices set by a. A value of 1 gives 2 entries,
        /// 2 gives 4 and 3 gives 6, each list building on the one before. Any other value leaves
        /// the combo box empty.
        /// </summary>
        private void LoadDropdownvalues(int a)
        {
            try
            {
                // Nothing happens while cmbTimeGrouping is null.
                if (cmbTimeGrouping != null)
                {
                    // Clearing first means a repeated call replaces the list rather than adding to
                    // it.
                    cmbTimeGrouping.Items.Clear();
                    if (a == 1)
                    {
                        cmbTimeGrouping.Items.Add("None");
                        cmbTimeGrouping.Items.Add("Hour of day");
                    }
                    else if (a == 2)
                    {
                        cmbTimeGrouping.Items.Add("None");
                        cmbTimeGrouping.Items.Add("Hour of day");
                        cmbTimeGrouping.Items.Add("Day of week");
                        cmbTimeGrouping.Items.Add("Day");
                    }
                    else if (a == 3)
                    {
                        cmbTimeGrouping.Items.Add("None");
                        cmbTimeGrouping.Items.Add("Hour of day");
                        cmbTimeGrouping.Items.Add("Day of week");
                        cmbTimeGrouping.Items.Add("Day");
                        cmbTimeGrouping.Items.Add("Week");
                        cmbTimeGrouping.Items.Add("Month");
                    }
                    // The first entry, "None" for every valid a, is selected. For an unknown a the
                    // list is empty and the selection is left as it is.
                    if (cmbTimeGrouping.Items.Count > 0)
                    {
                        cmbTimeGrouping.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are logged under this method's name. The combo box may be left partly
                // filled.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadDropdownvalues", err.Message);
            }
        }
        /// <summary>
        /// Enables all seven weekday checkboxes that checkboxMailsOnNonWorkingHours reads.
        /// </summary>
        public void HolidaysCheckboxEnable()
        {
            chkSunday.IsEnabled = true;
            chkMonday.IsEnabled = true;
            chkTuesday.IsEnabled = true;
            chkWednesday.IsEnabled = true;
            chkThursday.IsEnabled = true;
            chkFriday.IsEnabled = true;
            chkSaturday.IsEnabled = true;
        }
        /// <summary>
        /// Disables the same seven checkboxes. Their checked state is not changed, so
        /// checkboxMailsOnNonWorkingHours still reads it.
        /// </summary>
        public void HolidaysCheckBoxDisable()
        {
            chkSunday.IsEnabled = false;
            chkMonday.IsEnabled = false;
            chkTuesday.IsEnabled = false;
            chkWednesday.IsEnabled = false;
            chkThursday.IsEnabled = false;
            chkFriday.IsEnabled = false;
            chkSaturday.IsEnabled = false;
        }
        #endregion
    }
}
