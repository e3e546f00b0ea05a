/*
 * Handles the non-working-hours inputs of the main window: radio buttons that pick how the volume
 * distribution is shown, holiday dates, up to two daily time ranges, and weekday checkboxes.
 * Chosen data goes into two shared collections on Valuestore. DateListMailsOnNonWorkingHours holds
 * DateTime values, and ListofMailsOnNonWorkingHourscollection holds "HH:mm To HH:mm" strings. Each
 * collection is kept in step with a list box, lstOtherHolidays or lstNonworkingTime, and the
 * remove handlers rebuild the collection from the remaining list box text.
 * checkboxMailsOnNonWorkingHours expands the dtpFrom to dtpTo range into dates for each checked
 * weekday, and MailsonNonWokringHoursInputsValidation rejects a selection that leaves both
 * collections empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.ReportServices;
using System.Xml.Serialization;
//For SQLIte
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Mail_Analytics
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// To show the total mail count with no fixed date range 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnAnalyticsMailDistByWithoutRange_Click(object sender, RoutedEventArgs e)
        {
            // The three flags work as a one-of-three choice, and each radio handler sets exactly
            // one of them true. The radio's caption is stored in
            // Valuestore.strAnalyticsVolumeDistSize for later use.
            blnShowWithoutSizeRange = true;
            blnShowWithSizeRange = false;
            blnShowDistributionSizeRange = false;
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsMailDistByWithoutRange.Content.ToString();
            // This mode uses no size range, so the size panel is both disabled and collapsed.
            stkpnlsize.IsEnabled = false;            
            stkpnlsize.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// To show the total mail count with fixed date range 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnAnalyticsSizeRange_Click(object sender, RoutedEventArgs e)
        {
            // Selects the distribution mode, which also needs no size inputs, so the panel is
            // hidden here too.
            blnShowWithoutSizeRange = false;
            blnShowWithSizeRange = false;
            blnShowDistributionSizeRange = true;
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsSizeRange.Content.ToString();
            stkpnlsize.IsEnabled = false;
            stkpnlsize.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// To show the total mail count by Mails distribution across Size
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbtnAnalyticsMailDistByRange_Click(object sender, RoutedEventArgs e)
        {
            blnShowWithoutSizeRange = false;
            blnShowWithSizeRange = true;
            blnShowDistributionSizeRange = false;
            Valuestore.strAnalyticsVolumeDistSize = rbtnAnalyticsMailDistByRange.Content.ToString();
            // Of the three radio handlers, only this one makes stkpnlsize usable and visible.
            stkpnlsize.IsEnabled = true;
            stkpnlsize.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// While the checkbox is ticked the holiday combo box can be used, and its Unchecked
        /// handler below turns it off again.
        /// </summary>
        private void cbHolidayEnable_Checked(object sender, RoutedEventArgs e)
        {
            cmbHolidays.IsEnabled = true;
        }

        private void cbHolidayEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            cmbHolidays.IsEnabled = false;
        }
        /// <summary>
        /// Adds one holiday. The list box keeps the picker's text and the date collection keeps the
        /// parsed DateTime, so both hold the same dates in two forms.
        /// </summary>
        private void btnAddHolidays_Click(object sender, RoutedEventArgs e)
        {

            string strMethodName = "AddOtherHolidays_Click";
            try
            {
#region time validation

                // Returns early with a warning when no date is picked, so the text parse below is
                // never reached with an empty picker.
                if (dtSelectOtherHolidays.SelectedDate == null)
                {
                    MessageBox.Show("Please select a date","Date Selection",MessageBoxButton.OK,MessageBoxImage.Warning);
                    return;
                }
                // Convert.ToDateTime parses the displayed text with the current culture, the same
                // way the remove handler parses list entries back.
                DateTime dtFrom = Convert.ToDateTime(dtSelectOtherHolidays.Text);
                #endregion
                // Duplicates are caught by comparing display strings. Both the list entries and
                // this value come from the same picker's Text, so the same date gives the same
                // string.
                if (lstOtherHolidays.Items.Contains(dtSelectOtherHolidays.Text))
                {
                    MessageBox.Show("Selected date already added in the list","Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Both stores must get the entry. Removing a holiday later rebuilds the collection
                // only from the list box, so an entry missing from the list would be lost.
                Valuestore.DateListMailsOnNonWorkingHours.Add(dtFrom);
                lstOtherHolidays.Items.Add(dtSelectOtherHolidays.Text);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }
        /// <summary>
        /// Adds one daily non-working time range. It checks order, limits the list to two ranges
        /// and refuses overlap with a stored range, then saves the "HH:mm To HH:mm" text to both
        /// the list box and the collection.
        /// </summary>
        private void btnnonworkinghourstime_Click(object sender, RoutedEventArgs e)
        {
            string strMethodName = "BtnAddTime_click";
            try
            {
                #region time validation
             
                DateTime dtFrom = dtptr.startpicker.Value;
                DateTime dtEnd = dtptr.endpicker.Value;

                // Only TimeOfDay is compared, so the date parts of the pickers play no role. The
                // test is strict, so equal times are refused, and so is a range over midnight such
                // as 22:00 to 06:00.
                if (dtFrom.TimeOfDay < dtEnd.TimeOfDay)
                {

                }
                else
                {
                    MessageBox.Show("From Time should be smaller than To Time", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
               
                #endregion
                string StrNonWorkigHourstime = string.Empty;
                // For example, 09:30 and 17:00 give "09:30 To 17:00" in 24-hour form. The overlap
                // loop later splits this exact format back on " To ".
                StrNonWorkigHourstime = string.Format("{0}{1}{2}", dtFrom.ToString("HH:mm"), " To ", dtEnd.ToString("HH:mm"));
                string LstRepDate = string.Empty;
                // Refuses a third range, so the list never holds more than two.
                if (lstNonworkingTime.Items.Count >= 2)
                {
                    MessageBox.Show("You cannot add more than 2 time range for non-working hours", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (lstNonworkingTime.Items.Count == 0)
                {
                    // The first range has nothing to overlap, so it is added directly and the list
                    // box is enabled.
                    lstNonworkingTime.IsEnabled = true;
                    lstNonworkingTime.Items.Add(StrNonWorkigHourstime);
                    Valuestore.ListofMailsOnNonWorkingHourscollection.Add(StrNonWorkigHourstime);
                }
                else
                {
                    // The flag starts true and any overlap sets it false. intpos counts loop
                    // passes so that the last stored range can be recognised.
                    bool blcheckreplicatetime = true;
                    int intpos = 0;

                    foreach (var item in Valuestore.ListofMailsOnNonWorkingHourscollection)
                    {
                        intpos++;
                        // Splits a stored "HH:mm To HH:mm" string into its two time texts.
                        // Convert.ToDateTime gives each one a date part, but only TimeOfDay is
                        // compared.
                        string[] lstringdate = new string[] { " To " };
                        string[] rvalue = item.Split(lstringdate, StringSplitOptions.None);
                        DateTime dtfromcompare = Convert.ToDateTime(rvalue[0]);
                        DateTime dtendcompare = Convert.ToDateTime(rvalue[1]);
                        // First case: the new start lies inside a stored range, bounds included.
                        // With 09:00 to 12:00 stored, a new 11:00 to 13:00 is refused, and so is
                        // 12:00 to 14:00, because touching the end counts.
                        if (dtfromcompare.TimeOfDay <= dtFrom.TimeOfDay && dtendcompare.TimeOfDay >= dtFrom.TimeOfDay)
                        {
                            MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                            blcheckreplicatetime = false;
                        }
                        else if (dtfromcompare.TimeOfDay <= dtEnd.TimeOfDay && dtendcompare.TimeOfDay >= dtEnd.TimeOfDay)
                        {
                            // Second case: the new end lies inside a stored range. With 09:00 to
                            // 12:00 stored, a new 08:00 to 09:00 is refused because its end equals
                            // the stored start.
                            MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                            blcheckreplicatetime = false;
                        }
                        else if (dtFrom.TimeOfDay <= dtfromcompare.TimeOfDay && dtEnd.TimeOfDay >= dtendcompare.TimeOfDay)
                        {
                            // Third case: the new range fully encloses a stored one, for example
                            // 08:00 to 13:00 around 09:00 to 12:00, which neither endpoint test
                            // catches.
                            MessageBox.Show("Please select a different time range", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                            blcheckreplicatetime = false;
                        }
                        else if(intpos == Valuestore.ListofMailsOnNonWorkingHourscollection.Count() && blcheckreplicatetime)
                        {
                            // Reached on the last stored range when no overlap was found. Here the
                            // list box holds one range, and the collection is kept in step with
                            // it, so the loop makes one pass, intpos is 1 and equals Count.
                            LstRepDate = StrNonWorkigHourstime;
                            blcheckreplicatetime = true;
                        }
                    }
                    if (blcheckreplicatetime)
                    {
                        // Adds LstRepDate, which holds the new range text once the final pass
                        // found no overlap.
                        lstNonworkingTime.Items.Add(LstRepDate);
                        Valuestore.ListofMailsOnNonWorkingHourscollection.Add(LstRepDate);
                        blcheckreplicatetime = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }

        /// <summary>
        /// Builds the date collection for non-working days. It first copies every dtrange item,
        /// then, for each ticked weekday checkbox, adds every matching date from dtpFrom to dtpTo
        /// inclusive. Dates are appended and never removed here.
        /// </summary>
        public void checkboxMailsOnNonWorkingHours()
        {
            string strMethodName = "checkboxMailsOnNonWorkingHours";
            try
            {
                #region Have to convert time to DateTime format.


                var fromdate = dtpFrom.SelectedDate;
                // SelectedDate is nullable. It is turned into text and parsed back, and a null
                // date gives an empty string, so Parse throws, the outer catch logs it, and no
                // weekday dates are added.
                DateTime tfromdate = DateTime.Parse(fromdate.ToString());
                var todate = dtpTo.SelectedDate;
                DateTime ttodate = DateTime.Parse(todate.ToString());
                // Iterates a ToList snapshot of dtrange. Each Add has its own try, so one failure
                // is logged and the rest still go in. This copy runs before the from/to order
                // check, so it happens even for a reversed range.
                foreach (var item in dtrange.ToList())
                {
                    try
                    {
                        Valuestore.DateListMailsOnNonWorkingHours.Add(item);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                    }
                }




                #endregion

                // Weekday dates are added only when From is not after To. Otherwise only the
                // warning is shown, and the dtrange dates already added stay.
                if (tfromdate <= ttodate)
                {

                    if (cbHSL.IsChecked == true)
                    {
                        #region Removing Sundays
                        // Rebuilding each bound from year, month and day drops any time part, so
                        // the day count below is a whole number of days.
                        var sHSLdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtseHSL = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        // Lists every day in the range, both ends included. If From is a Monday
                        // and To is the Sunday 13 days later, Subtract gives 13, Range(0, 14)
                        // yields 14 dates, and the Sunday filter keeps offsets 6 and 13.
                        var sHSLdaylist = Enumerable.Range(0, 1 + sHSLdays.dtseHSL.Subtract(sHSLdays.dt1).Days).Select(y => sHSLdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHSLdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Sunday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                    // Same expansion for Saturdays when cbHSLN is ticked. The weekday blocks are
                    // independent, so ticking several adds all of those weekdays.
                    if (cbHSLN.IsChecked == true)
                    {
                        #region Removing Saturdays
                        var sHSLNdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsHSLN = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sHSLNdaylist = Enumerable.Range(0, 1 + sHSLNdays.dtsHSLN.Subtract(sHSLNdays.dt1).Days).Select(y => sHSLNdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHSLNdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Saturday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }


                        }
                        #endregion

                    }
                    // Same expansion for Tuesdays, driven by cbHBJCC.
                    if (cbHBJCC.IsChecked == true)
                    {
                        #region Removing Tuesdays
                        var sHBJCCdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsHBJCC = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sHBJCCdaylist = Enumerable.Range(0, 1 + sHBJCCdays.dtsHBJCC.Subtract(sHBJCCdays.dt1).Days).Select(y => sHBJCCdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHBJCCdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Tuesday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                    // Same expansion for Wednesdays, driven by cbHHat.
                    if (cbHHat.IsChecked == true)
                    {
                        #region Removing Wednesdays
                        var sHHatdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsHHat = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sHHatdaylist = Enumerable.Range(0, 1 + sHHatdays.dtsHHat.Subtract(sHHatdays.dt1).Days).Select(y => sHHatdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHHatdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Wednesday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                    // Same expansion for Thursdays, driven by cbHCC.
                    if (cbHCC.IsChecked == true)
                    {
                        #region Removing Thursdays
                        var sHCCdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsHCC = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sHCCdaylist = Enumerable.Range(0, 1 + sHCCdays.dtsHCC.Subtract(sHCCdays.dt1).Days).Select(y => sHCCdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHCCdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Thursday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                    // Same expansion for Fridays, driven by cbACMPY.
                    if (cbACMPY.IsChecked == true)
                    {
                        #region Removing Fridays
                        var sACMPYdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsACMPY = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sACMPYdaylist = Enumerable.Range(0, 1 + sACMPYdays.dtsACMPY.Subtract(sACMPYdays.dt1).Days).Select(y => sACMPYdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sACMPYdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Friday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                    // Same expansion for Mondays, driven by cbHSiam.
                    if (cbHSiam.IsChecked == true)
                    {
                        #region Removing Monday
                        var sHSiamdays = new
                        {
                            dt1 = new DateTime(tfromdate.Year, tfromdate.Month, tfromdate.Day),
                            dtsHSiam = new DateTime(ttodate.Year, ttodate.Month, ttodate.Day)
                        };

                        var sHSiamdaylist = Enumerable.Range(0, 1 + sHSiamdays.dtsHSiam.Subtract(sHSiamdays.dt1).Days).Select(y => sHSiamdays.dt1.AddDays(y)).ToArray();
                        foreach (var sdaydate in sHSiamdaylist.Where(d1 => d1.DayOfWeek == DayOfWeek.Monday).ToList())
                        {
                            try
                            {
                                Valuestore.DateListMailsOnNonWorkingHours.Add(sdaydate);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
                            }

                        }
                        #endregion

                    }
                }
                else
                {
                    MessageBox.Show("From date should be greater than To Date", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }

        }
        /// <summary>
        /// Limits which dates the holiday picker offers, based on cmbDateRange.SelectedIndex. Index
        /// 10 uses the From date as the lower bound, index 9 uses it as the upper bound and clears
        /// the lower, and index 8 uses it as the lower bound and clears the upper. Other indexes
        /// change nothing.
        /// </summary>
        private void dtFromPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            string strMethodName = "dtFromPicker_SelectedDateChanged";
            try
            {
                // Implementing Date Range for Date From
                if(cmbDateRange.SelectedIndex == 10)
                {
                    // The lower bound is cleared before the parse. If From is empty, the parse
                    // throws after this line, and the picker is left with no lower bound.
                    dtSelectOtherHolidays.DisplayDateStart = null;
                    var dtFromDate = dtpFrom.SelectedDate;
                    // The nullable date goes through text and back, and a null selection makes
                    // Parse throw, which the catch below logs.
                    DateTime dtFrom = DateTime.Parse(dtFromDate.ToString());
                    dtSelectOtherHolidays.DisplayDateStart = new DateTime(dtFrom.Year, dtFrom.Month, dtFrom.Day);
                }
                if (cmbDateRange.SelectedIndex == 9)
                {
                    var dtF = dtpFrom.SelectedDate;
                    DateTime dtTo = DateTime.Parse(dtF.ToString());
                    dtSelectOtherHolidays.DisplayDateEnd = new DateTime(dtTo.Year, dtTo.Month, dtTo.Day);
                    dtSelectOtherHolidays.DisplayDateStart = null;
                }
                if(cmbDateRange.SelectedIndex == 8)
                {
                    var dtFD = dtpFrom.SelectedDate;
                    DateTime dtF = DateTime.Parse(dtFD.ToString());
                    dtSelectOtherHolidays.DisplayDateStart = new DateTime(dtF.Year, dtF.Month, dtF.Day);
                    dtSelectOtherHolidays.DisplayDateEnd = null;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
            

        }
        /// <summary>
        /// Acts only for index 10, where it sets the upper bound from the To date. Together with
        /// the From handler, this keeps holiday picks between the two dates.
        /// </summary>
        private void dtToPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            string strMethodName = "dtToPicker_SelectedDateChanged";
            try
            {

                // Implementing Date Range for Date TO
                if (cmbDateRange.SelectedIndex == 10)
                {
                    // Cleared first for the same reason as the From handler: a null To date then
                    // leaves no upper bound instead of the old one.
                    dtSelectOtherHolidays.DisplayDateEnd = null;
                    var dtToDate = dtpTo.SelectedDate;
                    DateTime dtTo = DateTime.Parse(dtToDate.ToString());
                    dtSelectOtherHolidays.DisplayDateEnd = new DateTime(dtTo.Year, dtTo.Month, dtTo.Day);
                }
                
               

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }

        /// <summary>
        /// Returns false with a warning only when both the time-range collection and the date
        /// collection are empty. If an exception occurs it is logged and true is returned.
        /// </summary>
        public bool MailsonNonWokringHoursInputsValidation()
        {
            bool blValidInputDetails = true;
            string strMethodName = "MailsonNonWokringHoursInputsValidation";
            try
            {
                #region Holiday Date Validation
                if (Valuestore.ListofMailsOnNonWorkingHourscollection.Count == 0 && Valuestore.DateListMailsOnNonWorkingHours.Count == 0)
                {
                    blValidInputDetails = false;
                    MessageBox.Show("Please Select Date or Time", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return blValidInputDetails;
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }

            return blValidInputDetails;
        }
        /// <summary>
        /// Removes the selected time range. With nothing selected it returns before touching any
        /// state.
        /// </summary>
        private void btnExcludingNonWorkingTime_Click(object sender, RoutedEventArgs e)
        {
            string strMethodName = "BtnNonWorkingHours_Click";
            try
            {
                if (lstNonworkingTime.SelectedValue == null)
                {
                    return;
                }
                // The collection is cleared and refilled from the list box, so afterwards it
                // mirrors exactly the list entries that were kept.
                Valuestore.ListofMailsOnNonWorkingHourscollection.Clear();
                List<string> listValue = new List<string>();

                foreach (var item in lstNonworkingTime.Items)
                {
                    // Matching is by text, so every entry equal to the selected string is dropped.
                    // The add handler's overlap check keeps equal ranges from being added twice.
                    if (lstNonworkingTime.SelectedValue.ToString() == item.ToString())
                    {

                    }
                    else
                    {
                        listValue.Add(item.ToString());
                        Valuestore.ListofMailsOnNonWorkingHourscollection.Add(item.ToString());
                    }
                }
                // The kept items are gathered in listValue first because Items cannot change while
                // it is being enumerated. Only after the loop is the list cleared and refilled.
                lstNonworkingTime.Items.Clear();
                foreach (var item1 in listValue)
                {
                    lstNonworkingTime.Items.Add(item1);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }
        /// <summary>
        /// Removes the selected holiday, in the same way as the time-range remove.
        /// </summary>
        private void btnExcludingOtherHolidays_Click(object sender, RoutedEventArgs e)
        {
            string strMethodName = "BtnDeleteOtherHolidays_Click";
            try
            {
                if (lstOtherHolidays.SelectedValue == null)
                {
                    return;
                }
                // Clearing and rebuilding from lstOtherHolidays also drops any dates that
                // checkboxMailsOnNonWorkingHours added, because only list box entries are added
                // back.
                Valuestore.DateListMailsOnNonWorkingHours.Clear();
                List<string> listValue = new List<string>();

                foreach (var item in lstOtherHolidays.Items)
                {
                    if (lstOtherHolidays.SelectedValue.ToString() == item.ToString())
                    {

                    }
                    else
                    {
                        listValue.Add(item.ToString());
                        // Each kept entry is parsed back from its display text with
                        // Convert.ToDateTime, the same parse the add handler used.
                        Valuestore.DateListMailsOnNonWorkingHours.Add(Convert.ToDateTime(item.ToString()));
                    }
                }
                lstOtherHolidays.Items.Clear();
                foreach (var item1 in listValue)
                {
                    lstOtherHolidays.Items.Add(item1);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, ex.Message);
            }
        }
        /// <summary>
        /// Enables all seven weekday checkboxes that checkboxMailsOnNonWorkingHours reads.
        /// </summary>
        public void HolidaysCheckboxEnable()
        {
            cbHSL.IsEnabled = true;
            cbHSLN.IsEnabled = true;
            cbHBJCC.IsEnabled = true;
            cbHHat.IsEnabled = true;
            cbHCC.IsEnabled = true;
            cbACMPY.IsEnabled = true;
            cbHSiam.IsEnabled = true;
        }
        /// <summary>
        /// Disables the same seven checkboxes. Their checked state is unchanged, so
        /// checkboxMailsOnNonWorkingHours still reads it.
        /// </summary>
        public void HolidaysCheckBoxDisable()
        {
            cbHSL.IsEnabled = false;
            cbHSLN.IsEnabled = false;
            cbHBJCC.IsEnabled = false;
            cbHHat.IsEnabled = false;
            cbHCC.IsEnabled = false;
            cbACMPY.IsEnabled = false;
            cbHSiam.IsEnabled = false;
        }
    }
}
