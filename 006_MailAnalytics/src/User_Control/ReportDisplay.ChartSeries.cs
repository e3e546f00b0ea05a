/*
 * Turns the rows of dtChartTable into chart series on mcChart for four report views: per-mailbox
 * totals over a chosen time grouping, per-mailbox row counts by folder group, per-folder points,
 * and per-mailbox-and-type size bands. Each Get method clears the stacked definitions held by
 * inst1 and inst2, reads the selected chart style from ChartTypeDisplay into the shared ChartType
 * field, builds one list of key/value pairs per group and passes it to the Create helper that
 * matches that style. The helpers bind Key to the independent axis and Value to the dependent axis
 * and add the series to mcChart. After the loop the Get methods size the chart through
 * ChangeChartSize and label it through AddChartAxes, using counts and text taken from the data
 * they just built. Errors are logged through ErrorLog or, in two loops, swallowed, so a failing
 * group loses its series while the rest of the chart is still drawn.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using System.Windows.Threading;
using System.Drawing;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Pelvera.Office.Application.Licensing;
using System.Web;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Automation;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds one series per distinct mailbox in dtChartTable, summed over the time grouping
        /// named in ChartSelectionCombo, and draws it in the chart style picked in ChartTypeDisplay.
        /// </summary>
        private void GetResourceMailboxChart()
        {
            string strFunctionName = "GetResourceMailboxChart";
            try
            {
                // Result is replaced with a fresh list for each mailbox because each list becomes
                // the ItemsSource of its own series; sharing one list would leave every series
                // bound to the same points.
                List<KeyValuePair<string, object>> Result = new List<KeyValuePair<string, object>>();
                // Ends as set by the last mailbox that reached a grouping branch: true for the
                // hour, weekday, month and day groupings, false for the fallback grouping, and
                // still false if no branch ran. It is passed to AddChartAxes at the end.
                bool IsBarSeries = false;
                // The stacked helpers only append definitions, so clearing both here keeps
                // definitions from an earlier render out of this one.
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();
                // The grouping text is kept in the shared StrTimeRangeValues field and compared in
                // lower case below, so the match ignores letter case but must otherwise be exact.
                StrTimeRangeValues = ChartSelectionCombo.Text;
                // Anonymous types compare by value, so Distinct yields one entry per distinct
                // MailboxEmail value; this count drives the mailbox loop and the chart sizing at
                // the end.
                var Grouped = dtChartTable.AsEnumerable().Select(m => new { EmailAddress = m["MailboxEmail"] }).Distinct().ToList();

                ComboBoxItem selectedComboItem = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                // If nothing is selected in ChartTypeDisplay, this throws and the outer catch logs it, so no
                // chart is drawn.
                ChartType = selectedComboItem.Content.ToString();
                string StrDisplayType = string.Empty;
                // Feeds the second argument of ChangeChartSize. The hour, weekday and month
                // branches set it to the number of buckets added (24, 7 or 12 when none fails);
                // the day and fallback branches raise it to the largest row count of any mailbox
                // seen so far.
                int intMinCount = 0;
                if (Grouped.Count > 0)
                {
                    foreach (var r in Grouped)
                    {
                        try
                        {
                            Result = new List<KeyValuePair<string, object>>();
                            // GroupResult is a lazy query, so each ToList and foreach over it
                            // filters the whole table again. The string cast needs MailboxEmail to
                            // be a string in every row; any other value throws when the query
                            // runs, and the catch of this mailbox logs it so this mailbox gets no
                            // series.
                            EnumerableRowCollection<DataRow> GroupResult = dtChartTable.AsEnumerable().Where(m => (string)m["MailboxEmail"] == r.EmailAddress.ToString());
                            
                            if (GroupResult.ToList().Count > 0)
                            {
                                string strFolderName = string.Empty;
                                object Count = null;
                                if (StrTimeRangeValues.ToLower() == "hour of day")
                                {
                                    StrDisplayType = "Summarize by : Hour of day";
                                    // counter starts at 1 and is incremented before use, so hour i
                                    // reads column i + 1: H1 is column 2 and H24 is column 25.
                                    int counter = 1;
                                    for (int i = 1; i <= 24; i++)
                                    {
                                        try
                                        {
                                            counter += 1;
                                            string ColumnName = string.Format("H{0}", i.ToString());
                                            // The label comes from GetDateTimeFormat for the name
                                            // H{i}, while the value is read by position through
                                            // counter, so labels and values line up only if column
                                            // H{i} sits at index i + 1.
                                            string ColumnFormat = GetDateTimeFormat(ColumnName);
                                            Count = null;
                                            foreach (DataRow row in GroupResult)
                                            {
                                                try
                                                {
                                                    // A cell that cannot be converted, such as DBNull,
                                                    // throws here; the inner catch logs it and skips
                                                    // only that row, so the bucket total leaves it out.
                                                    // Example: two rows of this mailbox holding 3 and 4
                                                    // in column 2 give the first hour a value of 7.0.
                                                    Count = Convert.ToDouble(Count) + Convert.ToDouble(row[counter]);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                                }
                                            }
                                            
                                            // Every label gets three trailing spaces, so any code
                                            // that matches these keys must include them.
                                            Result.Add(new KeyValuePair<string, object>(ColumnFormat + "   ", Count));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                        }
                                    }
                                    // Counts the buckets that were added; a bucket whose step
                                    // threw is missing, making this less than 24.
                                    intMinCount = Result.Count;
                                    IsBarSeries = true;
                                }
                                else if (StrTimeRangeValues.ToLower() == "day of week")
                                {
                                    StrDisplayType = "Summarize by : Day of week";
                                    // Weekday names map by position to columns 2 through 8, Sunday
                                    // first, using the same counter scheme as the hour branch.
                                    string[] array = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                                    int counter = 1;
                                    foreach (var colVal in array)
                                    {
                                        try
                                        {
                                            counter += 1;
                                            Count = null;
                                            foreach (DataRow row in GroupResult)
                                            {
                                                try
                                                {
                                                    Count = Convert.ToDouble(Count) + Convert.ToDouble(row[counter]);
                                                }
                                                catch ( Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                                }
                                            }
                                            Result.Add(new KeyValuePair<string, object>(colVal + "   ", Count));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                        }
                                    }

                                    intMinCount = Result.Count;
                                    IsBarSeries = true;
                                }
                                else if (StrTimeRangeValues.ToLower() == "month")
                                {
                                    StrDisplayType = "Summarize by : Month";
                                    // Month names map by position to columns 2 through 13, January
                                    // first.
                                    string[] array = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                                    int counter = 1;
                                    foreach (var colVal in array)
                                    {
                                        try
                                        {
                                            counter += 1;
                                            Count = null;
                                            foreach (DataRow row in GroupResult)
                                            {
                                                try
                                                {
                                                    Count = Convert.ToDouble(Count) + Convert.ToDouble(row[counter]);
                                                }
                                                catch ( Exception ex )
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                                }
                                            }
                                            Result.Add(new KeyValuePair<string, object>(colVal + "   ", Count));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                        }
                                    }
                                    intMinCount = Result.Count;
                                    IsBarSeries = true;
                                }
                                else if (StrTimeRangeValues.ToLower() == "day")
                                {
                                    // Here intMinCount holds the largest row count of any mailbox
                                    // so far rather than a bucket count.
                                    if (intMinCount < GroupResult.ToList().Count)
                                    {
                                        intMinCount = GroupResult.ToList().Count;
                                    }
                                    StrDisplayType = "Summarize by : Day";
                                    // One point per distinct DateCol text of this mailbox, leaving
                                    // out rows whose ReportType is Folders; both casts need
                                    // ReportType and DateCol to be strings.
                                    var DateCountResult = dtChartTable.AsEnumerable().Where(m => (string)m["MailboxEmail"] == r.EmailAddress.ToString() && (string)m["ReportType"] != "Folders").Select(m => new { Date = (string)m["DateCol"] }).Distinct().ToList();

                                    foreach (var date in DateCountResult)
                                    {
                                        try
                                        {
                                            Count = null;
                                            // Rows are matched on column 0 against the mailbox and
                                            // on the calendar date of column 3 against the parsed
                                            // DateCol text. Convert.ToDateTime parses with the
                                            // current culture, so a DateCol text it cannot read
                                            // throws during the loop below and the whole date is
                                            // logged and skipped.
                                            var SelectedItems = dtChartTable.Rows.Cast<DataRow>().Where(x => x[0].ToString() == r.EmailAddress.ToString() && Convert.ToDateTime(x[3]).Date == Convert.ToDateTime(date.Date));
                                            foreach (DataRow row in SelectedItems)
                                            {
                                                try
                                                {
                                                    Count = Convert.ToDouble(Count) + Convert.ToDouble(row[3]);
                                                }
                                                catch ( Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                                }
                                            }
                                            // The key is the DateCol text as stored, not a
                                            // reformatted date.
                                            string strDate = date.Date.ToString();
                                            Result.Add(new KeyValuePair<string, object>(strDate + "   ", Count));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                        }
                                    }
                                    IsBarSeries = true;
                                }
                                else
                                {
                                    if (intMinCount < GroupResult.ToList().Count)
                                    {
                                        intMinCount = GroupResult.ToList().Count;
                                    }
                                    StrDisplayType = "Summarize by Time";
                                    Count = null;

                                    // Groups the whole table by mailbox and DateCol. Only the
                                    // groups of this mailbox produce points, one bar per date.
                                    var DateGroups = dtChartTable.AsEnumerable().GroupBy(m => new { Mailbox = m.Field<string>("MailboxEmail"), Date = m.Field<string>("DateCol") }).Select(k => new
                                    {
                                        Operation = k.Key.Date,
                                        Mailbox = k.Key.Mailbox,
                                        Count = k.Count(),
                                    });
                                    // DateGroups covers every mailbox, and groups of other
                                    // mailboxes are skipped by the check below. The value of each
                                    // point is therefore the number of rows this mailbox has for
                                    // that DateCol; for example, three rows sharing one DateCol
                                    // give a point of 3. Field<string> turns DBNull into null, so
                                    // rows without a date form their own group.
                                    foreach (var date in DateGroups)
                                    {
                                        try
                                        {
                                            strFolderName = date.Operation;
                                            Count = date.Count;
                                            if (r.EmailAddress.ToString() == date.Mailbox)
                                            {
                                                Result.Add(new KeyValuePair<string, object>(strFolderName + "   ", Count));
                                            }
                                        }
                                        catch ( Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                                        }
                                    }
                                    // Only this fallback grouping passes false to AddChartAxes.
                                    IsBarSeries = false;
                                }
                            }
                            // The series title is the mailbox value as text and is built even when
                            // no branch added points.
                            string strChartTitle = string.Format("{0}", r.EmailAddress.ToString());
                            // ChartType must equal one of these texts exactly; any other
                            // selection, including Line Chart, adds no series for this mailbox.
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    CreateBarSeries(strChartTitle, Result);
                                    break;
                                case "Column Chart":
                                    CreateColumnSeries(strChartTitle, Result);
                                    break;
                                case "Pie Chart":
                                    CreatePieSeries(strChartTitle, Result);
                                    break;
                                case "Stacked Bar Chart":
                                    CreateStackedBarSeries(strChartTitle, Result);
                                    break;
                                case "Stacked Column Chart":
                                    CreateStackedColumnSeries(strChartTitle, Result);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                        }
                    }
                }
                try
                {
                    // For the none grouping both sizes are the mailbox count; for every other
                    // grouping the second size is intMinCount. Sizing and axes also run when
                    // Grouped is empty.
                    if (StrTimeRangeValues.ToLower() == "none" || StrTimeRangeValues.ToLower() == null)
                    {
                        ChangeChartSize(Grouped.Count, Grouped.Count);
                    }
                    else
                    {
                        ChangeChartSize(Grouped.Count, intMinCount);
                    }
                    // The axis text is the StrDisplayType of the last branch taken and stays empty
                    // if no branch ran.
                    AddChartAxes("Total Event Count", StrDisplayType, IsBarSeries);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
            }
        }
        /// <summary>
        /// For each distinct mailbox, adds one single-point series per (MailboxEmail,
        /// RecipFolderName) group of that mailbox, keyed by the mailbox text, with the group's row
        /// count as value. A mailbox with rows in three folders gets three series that share one
        /// key. The series follow the table's grouping order.
        /// </summary>
        private void GetTop10ResourceMailboxChart()
        {
            string strFunctionName = "GetTop10ResourceMailboxChart";
            try
            {
                List<KeyValuePair<string, object>> Result = new List<KeyValuePair<string, object>>();
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();
                // Gets one entry per distinct mailbox and is only tested for being non-empty, so
                // the check below matches Grouped.Count > 0.
                List<string> MBEmailAddress = new List<string>();
                var Grouped = dtChartTable.AsEnumerable().Select(m => new { EmailAddress = m["MailboxEmail"] }).Distinct().ToList();
                foreach (var element in Grouped)
                {
                    MBEmailAddress.Add(element.ToString());
                }
                ComboBoxItem selectedComboItem = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                // With nothing selected in ChartTypeDisplay this throws, the outer catch logs it
                // and nothing is drawn.
                ChartType = selectedComboItem.Content.ToString();

                if (MBEmailAddress.Count > 0)
                {
                    foreach (var element in Grouped)
                    {
                        try
                        {
                            // The grouping spans the whole table and does not depend on the
                            // current mailbox; the equality check below picks this mailbox's
                            // groups. Field<string> maps DBNull to null, so rows without a folder
                            // form a group of their own.
                            var GroupResult = dtChartTable.AsEnumerable().GroupBy(m => new
                            {
                                MailboxEmail = m.Field<string>("MailboxEmail"),
                                FolderName = m.Field<string>("RecipFolderName"),
                            }).Select(k => new
                            {
                                Operation = k.Key.MailboxEmail,
                                Count = k.Count()
                            });

                            if (GroupResult.ToList().Count > 0)
                            {
                                foreach (var element1 in GroupResult)
                                {
                                    if (element1.Operation == element.EmailAddress.ToString())
                                    {
                                        // A fresh list per group keeps each series bound to its
                                        // own single point.
                                        Result = new List<KeyValuePair<string, object>>();
                                        // Unlike the other charts, this key has no trailing
                                        // spaces, and the row count is converted to double.
                                        Result.Add(new KeyValuePair<string, object>(element1.Operation, Convert.ToDouble(element1.Count)));
                                        switch (ChartType)
                                        {
                                            case "Bar Chart":
                                                CreateBarSeries(element.EmailAddress.ToString(), Result);
                                                break;
                                            case "Column Chart":
                                                CreateColumnSeries(element.EmailAddress.ToString(), Result);
                                                break;
                                            case "Pie Chart":
                                                CreatePieSeries(element.EmailAddress.ToString(), Result);
                                                break;
                                            case "Stacked Bar Chart":
                                                CreateStackedBarSeries(element.EmailAddress.ToString(), Result);
                                                break;
                                            case "Stacked Column Chart":
                                                CreateStackedColumnSeries(element.EmailAddress.ToString(), Result);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strFunctionName, ex.Message);
                        }
                    }
                    // Both size arguments are the number of distinct mailboxes, whatever the
                    // number of folder groups.
                    ChangeChartSize(Grouped.Count, Grouped.Count);
                    AddChartAxes("Total Count", "Email Address", true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopUserVolumeCountChart", ex.Message);
            }
        }
        /// <summary>
        /// Adds one stacked bar definition per call. inst1 must be cleared by the caller before the
        /// first call of a render, or older definitions stay in the stack.
        /// </summary>
        private void CreateStackedBarSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                SeriesDefinition sd = new SeriesDefinition();
                // With an empty or null name the definition keeps its default title.
                if (!string.IsNullOrEmpty(strEmailAddress))
                {
                    sd.Title = strEmailAddress;
                }

                // Key and Value bind to the properties of each KeyValuePair in Result; the list
                // itself becomes the ItemsSource, so the caller must pass a new list for each
                // definition.
                sd.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                sd.DependentValueBinding = new System.Windows.Data.Binding("Value");
                sd.ItemsSource = Result;
                // Definitions build up in inst1 in call order until the next render clears them.
                inst1.SeriesDefinitions.Add(sd);
                mcChart.Series.Add(inst1);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StackedBarSeries", ex.Message);
            }
        }
        /// <summary>
        /// Same as the stacked bar method, but it fills inst2, which the callers also clear before
        /// each render.
        /// </summary>
        private void CreateStackedColumnSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                SeriesDefinition sd = new SeriesDefinition();
                if (!string.IsNullOrEmpty(strEmailAddress))
                {
                    sd.Title = strEmailAddress;
                }

                // Same binding as the stacked bar helper, so a separate list per call is needed
                // here too.
                sd.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                sd.DependentValueBinding = new System.Windows.Data.Binding("Value");
                sd.ItemsSource = Result;
                // Definitions build up in inst2 in call order until the next render clears them.
                inst2.SeriesDefinitions.Add(sd);
                mcChart.Series.Add(inst2);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StackedColumnSeries", ex.Message);
            }
        }
        /// <summary>
        /// Each call adds a separate bar series to mcChart. Series with equal keys are drawn side by
        /// side in the same category.
        /// </summary>
        private void CreateBarSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                BarSeries barSeries = new BarSeries();
                if (!string.IsNullOrEmpty(strEmailAddress))
                {
                    barSeries.Title = strEmailAddress;
                }
                barSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                barSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                // The series keeps the Result list as its source, so each call needs its own list.
                barSeries.ItemsSource = Result;

                mcChart.Series.Add(barSeries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "BarSeries", ex.Message);
            }
        }
        private void CreateColumnSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                ColumnSeries columnSeries = new ColumnSeries();
                if (!string.IsNullOrEmpty(strEmailAddress))
                {
                    columnSeries.Title = strEmailAddress;
                }
                columnSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                columnSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                // The series keeps the Result list as its source, so each call needs its own list.
                columnSeries.ItemsSource = Result;
                mcChart.Series.Add(columnSeries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ColumnSeries", ex.Message);
            }
        }
        /// <summary>
        /// Adds one pie series from Result on each call. strEmailAddress is not used, so no title
        /// is set, and several calls add several pie series to mcChart.
        /// </summary>
        private void CreatePieSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                PieSeries pieSeries = new PieSeries();
                pieSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                pieSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                pieSeries.ItemsSource = Result;

                mcChart.Series.Add(pieSeries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PieSeries", ex.Message);
            }
        }
        /// <summary>
        /// Adds a line series titled by strEmailAddress; in this document only GetFolderNameChart
        /// calls it, for the Line Chart choice.
        /// </summary>
        private void CreateLineSeries(string strEmailAddress, List<KeyValuePair<string, object>> Result)
        {
            try
            {
                LineSeries lineSeries = new LineSeries();
                if (!string.IsNullOrEmpty(strEmailAddress))
                {
                    lineSeries.Title = strEmailAddress;
                }

                lineSeries.IndependentValueBinding = new System.Windows.Data.Binding("Key");
                lineSeries.DependentValueBinding = new System.Windows.Data.Binding("Value");
                lineSeries.ItemsSource = Result;

                mcChart.Series.Add(lineSeries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LineSeries", ex.Message);
            }
        }
        /// <summary>
        /// Builds one series per distinct RecipFolderName with one point per row of that folder:
        /// the text of column 3 as key and column 5 as an integer value. Rows are not merged, so
        /// two rows with the same column 3 text give two points with equal keys.
        /// </summary>
        private void GetFolderNameChart()
        {
            try
            {
                bool IsBarSeries = false;
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();
                List<string> Recname = new List<string>();
                // ToString turns a DBNull folder value into empty text.
                var Grouped = dtChartTable.AsEnumerable().Select(m => m["RecipFolderName"]).Distinct().ToList();
                foreach (var element in Grouped)
                {
                    Recname.Add(element.ToString());
                }

                List<KeyValuePair<string, object>> Result = new List<KeyValuePair<string, object>>();
                ComboBoxItem selectedComboItem = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = selectedComboItem.Content.ToString();

                foreach (var element in Recname)
                {
                    try
                    {
                        // The cast runs on every row of the table when the query is enumerated, so
                        // a RecipFolderName that is not a string makes the filter throw and the
                        // empty catch of this loop drop the folder without a log entry.
                        EnumerableRowCollection<DataRow> GroupResult = dtChartTable.AsEnumerable().Where(m => (string)m["RecipFolderName"] == element);

                        Result = new List<KeyValuePair<string, object>>();
                        foreach (DataRow drIt in GroupResult)
                        {
                            // If column 5 holds a fractional number, Convert.ToInt32 rounds it to
                            // the nearest integer with ties to even; a DBNull throws and the
                            // folder is dropped silently.
                            Result.Add(new KeyValuePair<string, object>(drIt[3].ToString() + "   ", Convert.ToInt32(drIt[5])));
                        }

                        switch (ChartType)
                        {
                            case "Bar Chart":
                                CreateBarSeries(element, Result);
                                break;
                            case "Column Chart":
                                CreateColumnSeries(element, Result);
                                break;
                            case "Line Chart":
                                CreateLineSeries(element, Result);
                                break;
                            case "Pie Chart":
                                CreatePieSeries(element, Result);
                                break;
                            case "Stacked Bar Chart":
                                CreateStackedBarSeries(element, Result);
                                break;
                            case "Stacked Column Chart":
                                CreateStackedColumnSeries(element, Result);
                                break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                // Result is the list of the last folder processed, so the second size is that
                // folder's point count, or 0 when the table has no folders.
                ChangeChartSize(Recname.Count, Result.Count);
                // IsBarSeries is never set in this method, so AddChartAxes always gets false here.
                AddChartAxes("Total Mail Count", "Message Subject", IsBarSeries);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsChart", ex.Message);
            }
        }
        /// <summary>
        /// Get the MailVolumeSizeRangeChart data
        /// </summary>
        private void GetMailVolumeSizeRangeChart()
        {
            try
            {
                bool IsBarSeries = false;
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();

                // Makes one series per distinct (MailboxEmail, Type) pair; the shared
                // strVolumeSizeRangeDistribution text picks five size bands, one point per
                // specified range, or one total.
                var Grouped = dtChartTable.AsEnumerable().Select(m => new { EmailAddress = m["MailboxEmail"], FType = m["Type"] }).Distinct().ToList();
                ComboBoxItem selectedComboItem = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = selectedComboItem.Content.ToString();
                if (Grouped.Count > 0)
                {
                    List<KeyValuePair<string, object>> Result = new List<KeyValuePair<string, object>>();
                    foreach (var recipient in Grouped)
                    {
                        try
                        {
                            Result = new List<KeyValuePair<string, object>>();
                            // Both casts need MailboxEmail and Type to be strings; a failure drops
                            // the pair through the empty catch without a log entry.
                            EnumerableRowCollection<DataRow> GroupResult = dtChartTable.AsEnumerable().Where(m => (string)m["MailboxEmail"] == recipient.EmailAddress.ToString() && (string)m["Type"] == recipient.FType.ToString());
                            if (GroupResult.ToList().Count > 0)
                            {
                                // Mode texts are compared in lower case, so they must match these
                                // phrases apart from letter case.
                                if (strVolumeSizeRangeDistribution.ToLower() == "show item count with distribution sub-range size")
                                {
                                    int k1kb = 0;
                                    int k50to250 = 0;
                                    int k250to500 = 0;
                                    int k500to1000 = 0;
                                    int k1000 = 0;
                                    foreach (DataRow drIt in GroupResult)
                                    {
                                        // Columns 5 to 9 are summed into the five bands in order.
                                        // Example: rows holding 1, 2, 0, 0, 3 and 4, 0, 1, 0, 0 in
                                        // those columns give 5, 2, 1, 0, 3. A cell that cannot
                                        // convert throws and the whole pair is dropped.
                                        k1kb += Convert.ToInt32(drIt[5]);
                                        k50to250 += Convert.ToInt32(drIt[6]);
                                        k250to500 += Convert.ToInt32(drIt[7]);
                                        k500to1000 += Convert.ToInt32(drIt[8]);
                                        k1000 += Convert.ToInt32(drIt[9]);
                                    }

                                    Result.Add(new KeyValuePair<string, object>("Less than 50 KB   ", k1kb));
                                    Result.Add(new KeyValuePair<string, object>("50 KB - 250 KB   ", k50to250));
                                    Result.Add(new KeyValuePair<string, object>("250 KB - 500 KB   ", k250to500));
                                    Result.Add(new KeyValuePair<string, object>("500 KB - 1 MB   ", k500to1000));
                                    Result.Add(new KeyValuePair<string, object>("Greater than 1 MB   ", k1000));
                                    IsBarSeries = true;
                                }
                                else if (strVolumeSizeRangeDistribution.ToLower() == "show item count with specified size range")
                                {
                                    string mbSize = string.Empty;
                                    int Count = 0;
                                    foreach (DataRow drIt in GroupResult)
                                    {
                                        // mbSize keeps column 5 of the last row enumerated, while
                                        // Count sums column 6 over all rows; the single point is
                                        // labelled with that last size text.
                                        mbSize = drIt[5].ToString();
                                        Count += Convert.ToInt32(drIt[6]);
                                    }
                                    Result.Add(new KeyValuePair<string, object>("Size (" + mbSize + ")   ", Count));
                                }
                                else
                                {
                                    int TotalMBSize = 0;
                                    foreach (DataRow drIt in GroupResult)
                                    {
                                        // Sums column 6 of all the pair's rows into one point
                                        // labelled Size.
                                        TotalMBSize += Convert.ToInt32(drIt[6]);
                                    }
                                    Result.Add(new KeyValuePair<string, object>("Size   ", TotalMBSize));
                                }
                            }

                            // The title pairs the mailbox with its Type in parentheses, so one
                            // mailbox can appear in several series.
                            string strChartTitle = string.Format("{0} ({1})", recipient.EmailAddress.ToString(), recipient.FType.ToString());
                            // As in the other charts, a style outside these five texts adds no
                            // series for this pair.
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    CreateBarSeries(strChartTitle, Result);
                                    break;
                                case "Column Chart":
                                    CreateColumnSeries(strChartTitle, Result);
                                    break;
                                case "Pie Chart":
                                    CreatePieSeries(strChartTitle, Result);
                                    break;
                                case "Stacked Bar Chart":
                                    CreateStackedBarSeries(strChartTitle, Result);
                                    break;
                                case "Stacked Column Chart":
                                    CreateStackedColumnSeries(strChartTitle, Result);
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Result is the last pair's list, so when its points were built the second
                    // size is 5 in the band mode and 1 in the other two modes.
                    ChangeChartSize(Grouped.Count, Result.Count);
                    // IsBarSeries is true only if the band mode ran for at least one pair.
                    AddChartAxes("Total Mail Count", "Mail Volume Size", IsBarSeries);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailVolumeSizeRangeChart()", ex.Message);
            }
        }


    }
}
