/*
 * Builds the summary chart for the named reports control. It takes the rows bound to the activity
 * grid, counts them for each selected event over a chosen time bucket, and draws them as a stacked
 * bar, stacked column or pie chart. The events combo box fills the shared selectedColumns list
 * through its check box handlers. The chart builder only plots events from selectedEvents whose
 * display name is still in that list. A Summary click starts a cancellable status dialog whose
 * start handler, matched on the process name "LoadSummary", runs SummaryContent, which queues the
 * chart build on the dispatcher, and errors are written to the error log rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Windows;
using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Controls.DataVisualization.Charting;
using BarSeriesAxis = Mail_Analytics.User_Control.BarSeriesAxis;
using System.Data.SqlTypes;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.SharePoint.Client;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for NamedReports.xaml
    /// </summary>

    public partial class NamedReports : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Method to Validate the TextBox numbers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Any run of one or more non-digit characters matches, so typed text such as "7"
            // passes while "a", "-" or "." matches.
            Regex regex = new Regex("[^0-9]+");
            // Setting Handled to true when the pattern matches keeps the typed text out of the
            // box, so only digits can be typed.
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Fires on click of Refresh button
        /// Task : To Refresh the Chart based on the top users count
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int topCount = 0;
                // Trimmed text that is empty, non-numeric or beyond the int range fails TryParse
                // and goes to the warning message below.
                if (int.TryParse(this.txtTopUsersCount.Text.Trim(), out topCount))
                {
                    // Counts of 100 or more are clamped to 100 and written back into the box
                    // before the refresh, so "250" becomes "100".
                    if (topCount >= 100)
                    {
                        topCount = 100;
                        this.txtTopUsersCount.Text = topCount.ToString();
                        ShowResults();
                    }
                    else if (topCount <= 100)
                    {
                        topCount = int.Parse(this.txtTopUsersCount.Text.Trim());
                        ShowResults();
                    }
                    else
                    {
                        MessageBox.Show("Value to show the number of users should be greater than 0 and less than or equal to 100", "Top Users", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    MessageBox.Show("Value to show the number of users should be greater than 0 and less than or equal to 100", "Top Users", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged under this module and handler name, and the user sees
                // no message.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshColumns_Click", ex.Message);


            }
        }


        private void btnLoadSummarize_Click(object sender, RoutedEventArgs e)
        {
            string msName = "btnLoadSummarize_Click";
            try
            {
                // Any exception raised while setting up the summary is logged here instead of
                // escaping the click handler.
                LoadSummariseContent();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);


            }
        }


        /// <summary>
        /// Method to Load Events on Named Reports
        /// </summary>
        /// <param name="events"></param>
        private void LoadEventsInCombo(List<SelectedCategories> events)
        {
            string msName = "LoadColumnsInCombo";
            try
            {
                // Clearing the selection first lets the check boxes below rebuild it from scratch
                // as each one is ticked.
                selectedColumns.Clear();

                this.cmbSelectEvents.Items.Clear();

                int j = 0;
                foreach (SelectedCategories column in events)
                {
                    ComboBoxItem cboItem = new ComboBoxItem();

                    CheckBox chkSelect = new CheckBox();

                    // The tag holds the event's position in the given list, starting at 0.
                    chkSelect.Tag = j;

                    // The handlers are attached before IsChecked is set, so ticking each box below
                    // already fires ItemChecked and adds its display name to selectedColumns. As a
                    // result every listed event starts out selected.
                    chkSelect.Checked += ItemChecked;

                    chkSelect.Unchecked += ItemNotChecked;

                    // The display name is both the visible label and the value the check handlers
                    // store in selectedColumns, which is what SummaryContent compares each event
                    // against.
                    chkSelect.Content = column.EventDisplayName;

                    chkSelect.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                    chkSelect.Background = Brushes.Transparent;
                    chkSelect.IsChecked = true;

                    cboItem.Content = chkSelect;
                    this.cmbSelectEvents.Items.Add(cboItem);
                    j = j + 1;
                }
                this.cmbSelectEvents.Text = "<-- Select events -->";
                // ItemChecked opens the drop-down every time a box is ticked, so it is closed
                // again here after the ticks made in the loop.
                this.cmbSelectEvents.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }
        }

        /// <summary>
        /// Event fires when the check box is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemChecked(object sender, RoutedEventArgs e)
        {
            // The sender is expected to be one of the CheckBox items built in LoadEventsInCombo,
            // whose Content is the event display name.
            CheckBox chkSelect = sender as CheckBox;
            // The membership check keeps each display name in the selection at most once, even if
            // Checked fires again for the same box.
            if (!((IEnumerable<object>)selectedColumns).Contains(chkSelect.Content))
            {
                selectedColumns.Add(chkSelect.Content.ToString());
            }

            // Keeping the drop-down open lets the user tick several events without reopening the
            // list.
            this.cmbSelectEvents.IsDropDownOpen = true;
        }

        /// <summary>
        /// Event fires when the check box is unchecked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemNotChecked(object sender, RoutedEventArgs e)
        {
            CheckBox chkSelect = sender as CheckBox;
            // Only a name already in the selection is removed; otherwise the list is left as it
            // is.
            if (((IEnumerable<object>)selectedColumns).Contains(chkSelect.Content))
            {
                selectedColumns.Remove(chkSelect.Content.ToString());
            }
            // As with ticking, the list stays open after unticking so more changes can be made in
            // one go.
            this.cmbSelectEvents.IsDropDownOpen = true;
        }
        /// <summary>
        /// Fires on click of Summary button
        /// Task : Loads the summary content based on the slection of events and categories
        /// </summary>
        private void LoadSummariseContent()
        {
            string msName = "LoadSummariseContent";
            try
            {
                // Nothing is summarised while the grid has no bound data, since SummaryContent
                // reads its rows from the grid's ItemsSource.
                if (lstFileActivities.ItemsSource != null)
                {
                    // A new status dialog with a cancel button is created on each click and kept
                    // in the field that the start handler and SummaryContent use to report
                    // progress.
                    objStatusUpdater = new ProcessStatusUpdater(isShowCancelButton: true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    // The process name "LoadSummary" passed here is what
                    // objStatusUpdater_ProcessStart checks before calling SummaryContent, so the
                    // two strings must stay the same.
                    objStatusUpdater.StartProcess(null, "LoadSummary", null);
                    objStatusUpdater.CanCancel = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }

        }
        /// <summary>
        /// Event Fires when summary chart is getting loaded
        /// Task : shows the loading status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                // Marquee style shows a moving bar with no percentage, since the summary work
                // reports none.
                objStatusUpdater.MarqueeStyle = true;


                // Only the process started by LoadSummariseContent leads to the chart build; any
                // other process name does nothing here.
                if (e.ProcessName == "LoadSummary")
                {
                    SummaryContent();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }
        /// <summary>
        /// Task : Loads the Summary chart content based on the selection done
        /// </summary>
        private void SummaryContent()
        {
            string msName = "SummaryContent";
            try
            {
                // The status text is set before the chart work is queued, so the dialog shows it
                // while the build is pending.
                objStatusUpdater.OnProcessStatusUpdate("Loading data in summary...");

                // The report named here skips charting; its else branch rebinds the grid to
                // tblsorted instead.
                if (this.SelectedNameReportName != "AuditsiteAdministrationSP5")
                {
                    // BeginInvoke queues the build on the control's dispatcher, so grid and chart
                    // objects are used on their owning thread. This method returns before the
                    // chart is drawn, and exceptions thrown inside the queued lambda are not
                    // caught by the surrounding try block.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Delegate)new Action(() =>
                    {
                        // ToTable copies only the rows in the grid's view, so any row filter or
                        // sort on that view carries into the summary. The cast needs ItemsSource
                        // to be a DataView.
                        DataTable tableToAggregate = ((DataView)lstFileActivities.ItemsSource).ToTable();
                        List<ChartData> list = new List<ChartData>();
                        // Holds the largest bucket count across the plotted events, which sizes
                        // the chart below.
                        int maxCountValue = 0;
                            // Index 0 draws stacked horizontal bars, 1 stacked columns and 2 a pie
                            // of totals per event. Any other index leaves the chart as it was.
                            if (this.drpChartType.SelectedIndex == 0)
                            {

                                StackedBarSeries series = new StackedBarSeries();

                                // One series definition is added for each event that is both in
                                // selectedEvents and ticked in the combo, so unticked events drop
                                // out of the stack.
                                foreach (SelectedCategories eve in selectedEvents)
                                {
                                    if (selectedColumns.Contains(eve.EventDisplayName))
                                    {
                                        // The summarize index picks the time bucket: 0 is 15
                                        // minutes, 1 is 30 minutes, 2 hour of day, 3 day, 4 day of
                                        // week, 5 week, and any other index month.
                                        switch (this.drpSummarize.SelectedIndex)
                                        {
                                            case 0:
                                                list = LoadDataFor15Minutes(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 1:
                                                list = LoadDataFor30Minutes(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 2:
                                                list = LoadDataForHourOfDay(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 3:
                                                list = LoadDataForDay(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 4:
                                                list = LoadDataForDayOfWeek(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 5:
                                                list = LoadDataForWeek(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            default:
                                                list = LoadDataForMonth(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                        }

                                        SeriesDefinition def = new SeriesDefinition();
                                        def.Title = eve.EventDisplayName;
                                        // The definition uses ChartData's Key as the category and
                                        // its Value as the count.
                                        def.IndependentValueBinding = new Binding("Key");
                                        def.DependentValueBinding = new Binding("Value");
                                        def.ItemsSource = list;

                                        series.SeriesDefinitions.Add(def);
                                        // maxCountValue ends as the largest number of buckets any
                                        // plotted event produced, such as 12 for months or 7 for
                                        // days of the week.
                                        maxCountValue = (list.Count > maxCountValue) ? list.Count : maxCountValue;
                                    }
                                }
                                // Bar chart height grows by 60 units per bucket, so 12 monthly
                                // buckets give 720. The minimum height set next keeps short
                                // results at 450 or more.
                                this.chartSummaryReports.Height = (double)(maxCountValue * 60);
                                this.chartSummaryReports.MinHeight = 450.0;
                                this.chartSummaryReports.MinWidth = 750.0;


                                string xTitle;
                                string yTitle;

                                xTitle = "Time Range";
                                yTitle = "Event Count";
                                // Old series and axes are cleared before the new ones are added,
                                // so switching chart types leaves no stale axes or series behind.
                                this.chartSummaryReports.Series.Clear();
                                this.chartSummaryReports.Axes.Clear();
                                this.chartSummaryReports.Series.Add(series);
                                this.chartSummaryReports.Title = "";
                                // In the horizontal bar layout the bottom axis carries the counts,
                                // so it takes yTitle, "Event Count". The left category axis takes
                                // xTitle, "Time Range".
                                chartSummaryReports.Axes.Add(new BarSeriesAxis
                                {
                                    Orientation = AxisOrientation.X,
                                    Location = AxisLocation.Bottom,
                                    Title = Environment.NewLine + yTitle,
                                    TitleStyle = (Resources["LinearAxisXStyle"] as System.Windows.Style),
                                    ShowGridLines = true
                                });

                                chartSummaryReports.Axes.Add(new CategoryAxis
                                {
                                    Orientation = AxisOrientation.Y,
                                    Location = AxisLocation.Left,
                                    Title = xTitle + "  \n",
                                    TitleStyle = (Resources["LinearAxisXStyle"] as System.Windows.Style)
                                });
                            }
                            else if (this.drpChartType.SelectedIndex == 1)
                            {
                                // Column charts keep a fixed height of 700 and instead grow in
                                // width with the bucket count below.
                                this.chartSummaryReports.Height = 700.0;

                                StackedColumnSeries series = new StackedColumnSeries();
                                foreach (SelectedCategories eve in selectedEvents)
                                {
                                    if (selectedColumns.Contains(eve.EventDisplayName))
                                    {
                                        switch (drpSummarize.SelectedIndex)
                                        {
                                            case 0:
                                                list = LoadDataFor15Minutes(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 1:
                                                list = LoadDataFor30Minutes(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 2:
                                                list = LoadDataForHourOfDay(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 3:
                                                list = LoadDataForDay(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 4:
                                                list = LoadDataForDayOfWeek(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            case 5:
                                                list = LoadDataForWeek(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                            default:
                                                list = LoadDataForMonth(tableToAggregate, eve.Event, eve.EventDisplayName);
                                                break;
                                        }

                                        SeriesDefinition def = new SeriesDefinition();
                                        def.Title = eve.EventDisplayName;
                                        def.IndependentValueBinding = new Binding("Key");
                                        def.DependentValueBinding = new Binding("Value");
                                        def.ItemsSource = list;

                                        series.SeriesDefinitions.Add(def);
                                        maxCountValue = (list.Count > maxCountValue) ? list.Count : maxCountValue;
                                    }
                                }
                                // Width grows by 120 per bucket, so 7 day-of-week buckets give
                                // 840. Smaller results still get the 750 minimum width.
                                this.chartSummaryReports.Width = maxCountValue * 120;
                                this.chartSummaryReports.MinWidth = 750.0;
                                this.chartSummaryReports.MinHeight = 450.0;


                                string xTitle;
                                string yTitle;

                                xTitle = "Time Range";
                                yTitle = "Event Count";

                                this.chartSummaryReports.Series.Clear();
                                this.chartSummaryReports.Axes.Clear();
                                this.chartSummaryReports.Series.Add(series);
                                this.chartSummaryReports.Title = "";
                                // Here the time buckets run along the bottom as categories, and
                                // the counts sit on a linear left axis with grid lines.
                                chartSummaryReports.Axes.Add(new CategoryAxis
                                {
                                    Orientation = AxisOrientation.X,
                                    Location = AxisLocation.Bottom,
                                    Title = Environment.NewLine + xTitle,
                                    TitleStyle = (Resources["LinearAxisXStyle"] as System.Windows.Style),
                                });

                                chartSummaryReports.Axes.Add(new LinearAxis
                                {
                                    Orientation = AxisOrientation.Y,
                                    Location = AxisLocation.Left,
                                    Title = yTitle,
                                    TitleStyle = (Resources["LinearAxisXStyle"] as System.Windows.Style),
                                    ShowGridLines = true
                                });
                            }
                            else if (this.drpChartType.SelectedIndex == 2)
                            {
                                this.chartSummaryReports.Height = 600;
                                this.chartSummaryReports.MinWidth = 750.0;
                                this.chartSummaryReports.MinHeight = 450.0;

                                // The pie does not use the per-bucket helpers or the combo
                                // selection; its slices come from LoadDataByEvents over the whole
                                // copied table.
                                list = LoadDataByEvents(tableToAggregate);

                                PieSeries series = new PieSeries();
                                series.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                                series.DependentValueBinding = new Binding("Value");
                                series.ItemsSource = list;
                                series.LegendItemStyle = this.Resources["LegendItemStyle1"] as System.Windows.Style;
                                series.AnimationSequence = AnimationSequence.LastToFirst;

                                // A pie series uses no axes, so the axes collection is cleared and
                                // nothing is added back.
                                this.chartSummaryReports.Series.Clear();
                                this.chartSummaryReports.Axes.Clear();
                                this.chartSummaryReports.Series.Add(series);
                            }
                        
                    }));
                }
                else
                {
                    // The grid is rebound through the application dispatcher and then shows
                    // tblsorted through its default view.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        objfrmdis.mainDatatable = tblsorted;
                        lstFileActivities.ItemsSource = objfrmdis.mainDatatable.DefaultView;
                    })); 
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }

        }

        /// <summary>
        /// Load Data into chart for Month 
        /// </summary>
        /// <param name="tableToAggregate"></param>
        /// <param name="eventName"></param>
        /// <returns></returns>
        private List<ChartData> LoadDataForMonth(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            // Whatever the list holds when an exception is caught is returned, so a failure
            // partway through gives a partial month list.
            List<ChartData> list = new List<ChartData>();
            string msName = "LoadDataForMonth";
            // Month names are looked up by month number minus one in the loop below.
            string[] strArrays = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

            string[] months = strArrays;
            try
            {
                // Rows are grouped by month number and operation, so the same month of different
                // years falls into one group. The query is deferred, and a null "Creation Date"
                // makes Field<DateTime> throw only when the loop runs it.
                var agg = from row in tableToAggregate.AsEnumerable()
                          group row by new { Month = row.Field<DateTime>("Creation Date").Month, Operation = row.Field<string>("Operations") }
                              into grp
                          select new
                          {
                              Month = grp.Key.Month,
                              Count = grp.Count()
                              ,
                              Operation = grp.Key.Operation
                          };

                int maxCount = 0;
                // All twelve months are added in calendar order, with zero for months that have no
                // matching rows, so the chart shows a full year.
                for (int i = 1; i <= 12; i++)
                {
                    // For MailboxLogin the stored operation "UserLoggedIn" is matched, and rows
                    // whose operation equals the display name also count. For example, 3
                    // "UserLoggedIn" rows and 2 display-name rows in March give March a value of
                    // 5.
                    var records = agg.Where(aggValue => aggValue.Month == i && (aggValue.Operation == (eventName == "MailboxLogin" ? "UserLoggedIn" : eventName) || aggValue.Operation == eventDisplayName));
                    int count = 0;
                    // Because the grouping is deferred, each month runs the whole grouping over
                    // the table again before filtering.
                    foreach (var record in records.ToList())
                    {
                        count = count + record.Count;
                    }
                    maxCount += count;
                    list.Add(new ChartData { Key = months[i - 1], Value = count });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }
            return list;
        }


        /// <summary>
        /// Load Data into chart for Week 
        /// </summary>
        /// <param name="tableToAggregate"></param>
        /// <param name="eventName"></param>
        /// <returns></returns>
        private List<ChartData> LoadDataForWeek(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> list = new List<ChartData>();
            string msName = "LoadDataForWeek";
            try
            {
                // The week number is the day of year divided by 7 using integer division. Day 1
                // falls in week 0, day 7 in week 1, and day 366 of a leap year in week 52.
                var agg = from row in tableToAggregate.AsEnumerable()
                          group row by new { Week = row.Field<DateTime>("Creation Date").DayOfYear / 7, Operation = row.Field<string>("Operations") }
                              into grp
                          select new
                          {
                              Week = grp.Key.Week,
                              Count = grp.Count()
                              ,
                              Operation = grp.Key.Operation
                          };
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Retrieve total number of weeks in a year
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public int GetWeeksInYear(int year)
        {
            // After a failure is logged, zero is returned, for example when the year is outside 1
            // to 9999 and the date cannot be built.
            int result = 0;
            try
            {
                System.Globalization.DateTimeFormatInfo dfi = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                //Cast to nullable to avoid any warnings
                System.DateTime? date = new DateTime(year, 12, 31);
                // The week number of 31 December, under the current culture's calendar, week rule
                // and first day of week, is taken as the number of weeks in the year. It therefore
                // depends on the machine's culture settings.
                result = dfi.Calendar.GetWeekOfYear(date.Value, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetWeeksInYear", ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Load Data into chart for Day of Week
        /// </summary>
        /// <param name="tableToAggregate"></param>
        /// <param name="eventName"></param>
        /// <returns></returns>
        private List<ChartData> LoadDataForDayOfWeek(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> list = new List<ChartData>();
            string msName = "LoadDataForDayOfWeek";
            // The days run from Sunday to Saturday, which fixes the order of the bars or columns.
            DayOfWeek[] days = new[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday };
            try
            {
                // Grouping by day of week alone puts, for example, every Monday in the date range
                // into one bucket.
                var agg = from row in tableToAggregate.AsEnumerable()
                          group row by new { DayOfWeek = row.Field<DateTime>("Creation Date").DayOfWeek, Operation = row.Field<string>("Operations") }
                              into grp
                          select new
                          {
                              Day = grp.Key.DayOfWeek,
                              Count = grp.Count()
                              ,
                              Operation = grp.Key.Operation
                          };
                int maxCount = 0;
                // Every day of the week gets an entry, with zero when no rows match, so the list
                // has seven items keyed by enum names such as "Monday".
                foreach (DayOfWeek day in days)
                {
                    // MailboxLogin is counted under the operation "UserLoggedIn", and any other
                    // event under its own name. Both branches also accept rows whose operation
                    // equals the display name.
                    if (eventName == "MailboxLogin")
                    {
                        var records = agg.Where(aggValue => aggValue.Day == day && ((aggValue.Operation == "UserLoggedIn") || (aggValue.Operation == eventDisplayName)));
                        int count = 0;
                        foreach (var record in records.ToList())
                        {
                            count = count + record.Count;
                        }
                        maxCount += count;
                        list.Add(new ChartData { Key = day.ToString(), Value = count });
                    }
                    else
                    {
                        var records = agg.Where(aggValue => aggValue.Day == day && ((aggValue.Operation == eventName) || (aggValue.Operation == eventDisplayName)));
                        int count = 0;
                        foreach (var record in records.ToList())
                        {
                            count = count + record.Count;
                        }
                        maxCount += count;
                        list.Add(new ChartData { Key = day.ToString(), Value = count });
                    }

                }
            }
            catch (Exception ex)
            {
                // A missing column or a null date is logged here, and the days added so far are
                // returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }
            return list;
        }


        /// <summary>
        /// Load Data into chart for Day
        /// </summary>
        /// <param name="tableToAggregate"></param>
        /// <param name="eventName"></param>
        /// <returns></returns>
        private List<ChartData> LoadDataForDay(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> list = new List<ChartData>();
            string msName = "LoadDataForDay";
            try
            {
                // Rows are grouped by calendar date with the time part dropped, together with the
                // operation.
                var agg = from row in tableToAggregate.AsEnumerable()
                          group row by new { Date = row.Field<DateTime>("Creation Date").Date, Operation = row.Field<string>("Operations") }
                              into grp
                          select new
                          {
                              Date = grp.Key.Date,
                              Count = grp.Count()
                              ,
                              Operation = grp.Key.Operation
                          };
                int maxCount = 0;
                // The loop visits every date-and-operation group. A date seen under several
                // operations is visited more than once, and a date that only has other operations
                // still gets an entry with value 0.
                foreach (var dateValue in agg)
                {
                    if (eventName == "MailboxLogin")
                    {
                        // Counts are summed over all groups on this date whose operation matches.
                        // For example, 4 "UserLoggedIn" rows and 1 display-name row on one date
                        // give 5.
                        var records = agg.Where(aggValue => aggValue.Date == dateValue.Date && ((aggValue.Operation == "UserLoggedIn") || (aggValue.Operation == eventDisplayName)));
                        int count = 0;
                        foreach (var record in records.ToList())
                        {
                            count = count + record.Count;
                        }
                        maxCount += count;
                        // Only the first visit to a date adds an entry, keyed by the culture's
                        // short date string; later visits compute the same total and are skipped.
                        // Entries keep the order in which dates first appear in the table, not
                        // date order.
                        if (list.Cast<ChartData>().Where(c => c.Key == dateValue.Date.ToShortDateString()).ToList().Count == 0)
                        {
                            list.Add(new ChartData { Key = dateValue.Date.ToShortDateString(), Value = count });
                        }
                    }
                    else
                    {
                        // Other events match on their own operation name or on the display name.
                        var records = agg.Where(aggValue => aggValue.Date == dateValue.Date && ((aggValue.Operation == eventName) || (aggValue.Operation == eventDisplayName)));
                        int count = 0;
                        foreach (var record in records.ToList())
                        {
                            count = count + record.Count;
                        }
                        maxCount += count;
                        if (list.Cast<ChartData>().Where(c => c.Key == dateValue.Date.ToShortDateString()).ToList().Count == 0)
                        {
                            list.Add(new ChartData { Key = dateValue.Date.ToShortDateString(), Value = count });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during grouping or counting are logged, and the dates collected so far
                // are returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, msName, ex.Message);
            }
            return list;

        }
    }
}
