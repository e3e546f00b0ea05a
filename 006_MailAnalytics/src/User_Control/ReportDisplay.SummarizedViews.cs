/*
 * Builds the chart series for the summarized report views from the rows in dtChartTable. Each
 * method first clears the series definitions on inst1 and inst2 and reads the chart type from the
 * ChartTypeDisplay selection. It then turns table rows into lists of label and value pairs and
 * passes each list to the Create…Series helper that matches that chart type. The two time views
 * make one series per distinct address and Flow_Type pair, and the period chosen in
 * ChartSelectionCombo decides which columns are summed. The growth view and the top-volume view
 * each make one unnamed series. Most of them finish by calling ChangeChartSize and then
 * AddChartAxes, and they log any failure that escapes to the outer catch instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : UserControl
    {
        /// <summary>
        /// To get Charting report for Summarized by Time
        /// </summary>
        private void SummarizedTimeDataGrid()
        {
            // Makes one series per distinct "Email Address" and Flow_Type pair and sums counts
            // into the buckets of the period chosen in ChartSelectionCombo. If the selection is
            // not a ComboBoxItem, the cast yields null, the next line throws, and the outer catch
            // logs the error.
            try
            {
                bool Visible = false;
                // Both series collections are emptied before any series is added, so an earlier
                // report's series never stay on the chart, even when the table is empty and
                // nothing new is drawn.
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();

                // Distinct works on the anonymous type's value equality, so two rows with the same
                // address and Flow_Type give one pair and one series.
                var lst = dtChartTable.AsEnumerable().Select(r => new { EmailAddress = r.Field<string>("Email Address"), FType = r.Field<object>("Flow_Type") }).Distinct().ToList();
                var v = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = v.Content.ToString();

                // These two values outlive the pair loop and feed the axis title and the chart
                // size after it, so whatever the last processed pair sets is what the axes show.
                string strsumTotalC = string.Empty;
                int intcolcount = 0;

                if (lst.ToList().Count > 0)
                {
                    List<KeyValuePair<string, object>> lstvalues = new List<KeyValuePair<string, object>>();
                    foreach (var recipient in lst)
                    {

                        try
                        {
                            // The list is rebuilt for each pair so one series never holds another
                            // pair's points.
                            lstvalues = new List<KeyValuePair<string, object>>();

                            // The query is deferred: each ToList and each foreach over Chartdata
                            // scans dtChartTable again. A null address makes ToString throw here,
                            // and the inner catch then skips that pair.
                            var Chartdata = (from tht in dtChartTable.AsEnumerable()
                                             where tht.Field<string>("Email Address") == recipient.EmailAddress.ToString() && tht["Flow_Type"].Equals(recipient.FType)
                                             select tht);


                            // When no row matches, lstvalues stays empty, but the switch below
                            // still runs and creates a series with no points.
                            if (Chartdata.ToList().Count > 0)
                            {
                                string strtemp = string.Empty;
                                object TotalValue = null;

                                // The period text is read again for each pair and compared in
                                // lower case, so "Hour Of Day" and "hour of day" pick the same
                                // branch.
                                StrTimeRangeValues = ChartSelectionCombo.Text;
                                if (!string.IsNullOrEmpty(StrTimeRangeValues))
                                {
                                    if (StrTimeRangeValues.ToLower() == "hour of day")
                                    {

                                        strsumTotalC = "Summarize by : Hour of day";
                                        // incol is incremented before use, so H1 to H24 read
                                        // columns 5 to 28. For i = 1, incol becomes 5 and
                                        // GetColumnName("H1") supplies the label.
                                        int incol = 4;

                                        for (int i = 1; i <= 24; i++)
                                        {
                                            incol++;
                                            string str = string.Format("H{0}", i.ToString());
                                            string name = GetColumnName(str);


                                            TotalValue = null;
                                            foreach (DataRow hrsofDay in Chartdata)
                                            {
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(hrsofDay[incol]);
                                            }

                                            // Three spaces are appended to every label before it
                                            // goes into the series.
                                            lstvalues.Add(new KeyValuePair<string, object>(name + "   ", TotalValue));
                                        }
                                        // For this period the chart width is set by the bucket
                                        // count, here 24, and not by the row count.
                                        intcolcount = lstvalues.Count;
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "day")
                                    {
                                        // intcolcount keeps the largest matching row count seen so
                                        // far over all pairs. With pairs of 3 and 5 rows it ends
                                        // at 5.
                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }
                                        strsumTotalC = "Summarize by : Day";
                                        // This selects the pair's distinct Date strings, and each
                                        // one becomes one point in the order it first appears in
                                        // the table.
                                        var lstTemp = dtChartTable.AsEnumerable().Where(tsd => tsd.Field<string>("Email Address") == recipient.EmailAddress.ToString() && tsd["Flow_Type"].Equals(recipient.FType)).Select(r => new { Date = r.Field<string>("Date") }).Distinct();

                                        foreach (var date in lstTemp)
                                        {
                                            TotalValue = null;
                                            // For each date the whole table is scanned again, with
                                            // the three keys compared as strings. Convert.ToString
                                            // turns DBNull into an empty string, so a null address
                                            // does not throw in this query.
                                            var qTemp = from thtTemp in dtChartTable.Rows.Cast<DataRow>()
                                                        where Convert.ToString(thtTemp["Date"]) == date.Date && Convert.ToString(thtTemp["Email Address"]) == recipient.EmailAddress.ToString() && thtTemp["Flow_Type"].Equals(recipient.FType)
                                                        select thtTemp;

                                            foreach (DataRow days in qTemp)
                                            {
                                                // Per-date totals come from column 6 of each
                                                // matching row.
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(days[6]);
                                            }

                                            lstvalues.Add(new KeyValuePair<string, object>(date.Date.ToString() + "   ", TotalValue));
                                        }
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "week")
                                    {

                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }
                                        strsumTotalC = "Summarize by : Week";
                                        // This works like the Day branch but groups on the "Week"
                                        // column. The property is still called Date and holds the
                                        // week text.
                                        var lstTemp = dtChartTable.AsEnumerable().Where(tsd => tsd.Field<string>("Email Address") == recipient.EmailAddress.ToString() && tsd["Flow_Type"].Equals(recipient.FType)).Select(r => new { Date = r.Field<string>("Week") }).Distinct();

                                        foreach (var week in lstTemp)
                                        {
                                            TotalValue = null;
                                            var qTemp = from thtTemp in dtChartTable.Rows.Cast<DataRow>()
                                                        where Convert.ToString(thtTemp["Week"]) == week.Date && Convert.ToString(thtTemp["Email Address"]) == recipient.EmailAddress.ToString() && thtTemp["Flow_Type"].Equals(recipient.FType)
                                                        select thtTemp;

                                            foreach (DataRow weeks in qTemp)
                                            {
                                                // Column 6 again holds the count that is summed into
                                                // each week.
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(weeks[6]);
                                            }

                                            lstvalues.Add(new KeyValuePair<string, object>(week.Date.ToString() + "   ", TotalValue));
                                        }
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "day of week")
                                    {
                                        strsumTotalC = "Summarize by : Day of week";

                                        // The seven names are labels only. Their order must match
                                        // the column order, Sunday at column 5 through Saturday at
                                        // column 11.
                                        string[] arrDayofWeek = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                                        int incol = 4;

                                        foreach (string day in arrDayofWeek)
                                        {
                                            incol++;
                                            TotalValue = null;
                                            foreach (DataRow days in Chartdata)
                                            {
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(days[incol]);
                                            }
                                            lstvalues.Add(new KeyValuePair<string, object>(day + "   ", TotalValue));
                                        }
                                        // Here intcolcount is the bucket count, 7, which
                                        // overwrites any row-count maximum kept from earlier
                                        // pairs.
                                        intcolcount = lstvalues.Count;
                                        Visible = true;
                                    }

                                    else
                                    {
                                        // Any other period text lands here and gives one point for
                                        // the pair: the sum of column 5 over all its rows.
                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }
                                        strsumTotalC = "Summarize by Time";
                                        TotalValue = null;
                                        foreach (DataRow thtTemp in Chartdata)
                                        {
                                            // The label is column 4 of the last row visited, so
                                            // with rows labelled A then B the point is labelled B.
                                            strtemp = thtTemp[4].ToString();
                                            TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(thtTemp[5]);
                                        }

                                        lstvalues.Add(new KeyValuePair<string, object>(strtemp + "   ", TotalValue));
                                        // This branch produces a single point per pair and passes
                                        // false to AddChartAxes, unlike the period branches, which
                                        // pass true.
                                        Visible = false;
                                    }
                                }
                                else
                                {
                                    // Empty period text is treated exactly like unrecognised text
                                    // in the branch above.
                                    if (intcolcount < Chartdata.ToList().Count)
                                    {
                                        intcolcount = Chartdata.ToList().Count;
                                    }
                                    strsumTotalC = "Summarize by Time";
                                    TotalValue = null;
                                    foreach (DataRow thtTemp in Chartdata)
                                    {
                                        strtemp = thtTemp[4].ToString();
                                        TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(thtTemp[5]);
                                    }

                                    lstvalues.Add(new KeyValuePair<string, object>(strtemp + "   ", TotalValue));
                                    Visible = false;
                                }
                            }
                            string fwName = string.Format("{0} ({1})", recipient.EmailAddress.ToString(), recipient.FType.ToString());
                            // Only these five exact strings create a series. Any other chart type
                            // leaves this pair with no series, but the code still resizes the
                            // chart and sets the axes after the loop.
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    CreateBarSeries(fwName, lstvalues);
                                    break;
                                case "Column Chart":
                                    CreateColumnSeries(fwName, lstvalues);
                                    break;
                                case "Pie Chart":
                                    CreatePieSeries(fwName, lstvalues);
                                    break;

                                case "Stacked Bar Chart":
                                    CreateStackedBarSeries(fwName, lstvalues);
                                    break;
                                case "Stacked Column Chart":
                                    CreateStackedColumnSeries(fwName, lstvalues);
                                    break;
                            }

                           
                        }

                        catch (Exception)
                        {

                            
                        }

                    }

                    // The first argument is the number of pairs and the second is the bucket or
                    // row count built up above.
                    ChangeChartSize(lst.Count, intcolcount);
                    AddChartAxes("Total Mail Count", strsumTotalC, Visible);

                }


            }
            catch (Exception ex)
            {
                // Only the message text is logged, under a label that differs from the method's
                // own name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedbyTimeChart", ex.Message);
            }

        }


        private void SummarizedTimeDataGridSummaryView()
        {
            // Does the same work as SummarizedTimeDataGrid but keys on "DeliveredTo", and the
            // table has two fewer leading columns, so every fixed column index is two lower.
            try
            {
                bool Visible = false;
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();

                // Pairs are split by Flow_Type here, and the filters below match on it too.
                var lst = dtChartTable.AsEnumerable().Select(r => new { EmailAddress = r.Field<string>("DeliveredTo"), FType = r.Field<object>("Flow_Type") }).Distinct().ToList();
                // A null selection throws on the next line and ends up in the outer catch's log.
                var v = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = v.Content.ToString();

                string strsumTotalC = string.Empty;
                // As in the detailed view, these hold the values from the last processed pair when
                // the axes and size are set after the loop.
                int intcolcount = 0;

                if (lst.ToList().Count > 0)
                {
                    List<KeyValuePair<string, object>> lstvalues = new List<KeyValuePair<string, object>>();
                    foreach (var recipient in lst)
                    {

                        try
                        {
                            // A fresh list per pair keeps each series limited to its own points.
                            lstvalues = new List<KeyValuePair<string, object>>();
                            // This matches on DeliveredTo and Flow_Type, so each pair charts only
                            // its own rows.
                            var Chartdata = dtChartTable.AsEnumerable().Where(td => td.Field<string>("DeliveredTo") == recipient.EmailAddress.ToString() && td["Flow_Type"].Equals(recipient.FType));
                            // An empty match still results in an empty series being created by the
                            // switch below.
                            if (Chartdata.ToList().Count > 0)
                            {
                                string strtemp = string.Empty;
                                object TotalValue = null;

                                // The period is read per pair and compared in lower case.
                                StrTimeRangeValues = ChartSelectionCombo.Text;
                                if (!string.IsNullOrEmpty(StrTimeRangeValues))
                                {
                                    if (StrTimeRangeValues.ToLower() == "hour of day")
                                    {

                                        strsumTotalC = "Summarize by : Hour of day";
                                        // Starting at 2 with increment before use puts H1 to H24
                                        // in columns 3 to 26. For i = 24, incol is 26.
                                        int incol = 2;

                                        for (int i = 1; i <= 24; i++)
                                        {
                                            incol++;
                                            string str = string.Format("H{0}", i.ToString());
                                            string name = GetColumnName(str);

                                            TotalValue = null;
                                            foreach (DataRow hrsofDay in Chartdata)
                                            {
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(hrsofDay[incol]);
                                            }
                                            lstvalues.Add(new KeyValuePair<string, object>(name + "   ", TotalValue));
                                        }
                                        // The hour view sets the width to 24 points whatever the
                                        // row count.
                                        intcolcount = lstvalues.Count;
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "day")
                                    {

                                        // The largest matching row count over the pairs so far
                                        // decides the width for the day view.
                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }

                                        strsumTotalC = "Summarize by : Day";
                                        // This selects the distinct Date values for this
                                        // DeliveredTo and flow pair, one point per date.
                                        var lstTemp = dtChartTable.AsEnumerable().Where(tsd => tsd.Field<string>("DeliveredTo") == recipient.EmailAddress.ToString() && tsd["Flow_Type"].Equals(recipient.FType)).Select(r => new { Date = r.Field<string>("Date") }).Distinct();

                                        foreach (var date in lstTemp)
                                        {
                                            TotalValue = null;
                                            var qTemp = from thtTemp in dtChartTable.Rows.Cast<DataRow>()
                                                        where Convert.ToString(thtTemp["Date"]) == date.Date && Convert.ToString(thtTemp["DeliveredTo"]) == recipient.EmailAddress.ToString() && thtTemp["Flow_Type"].Equals(recipient.FType)
                                                        select thtTemp;

                                            foreach (DataRow days in qTemp)
                                            {
                                                // Daily counts come from column 4 here, where the
                                                // detailed view uses column 6.
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(days[4]);
                                            }

                                            lstvalues.Add(new KeyValuePair<string, object>(date.Date.ToString() + "   ", TotalValue));
                                        }
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "week")
                                    {

                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }

                                        strsumTotalC = "Summarize by : Week";
                                        // This selects the distinct Week values for the pair. Each
                                        // week is then summed again over the whole table.
                                        var lstTemp = dtChartTable.AsEnumerable().Where(tsd => tsd.Field<string>("DeliveredTo") == recipient.EmailAddress.ToString() && tsd["Flow_Type"].Equals(recipient.FType)).Select(r => new { Date = r.Field<string>("Week") }).Distinct();

                                        foreach (var week in lstTemp)
                                        {
                                            TotalValue = null;
                                            var qTemp = from thtTemp in dtChartTable.Rows.Cast<DataRow>()
                                                        where Convert.ToString(thtTemp["Week"]) == week.Date && Convert.ToString(thtTemp["DeliveredTo"]) == recipient.EmailAddress.ToString() && thtTemp["Flow_Type"].Equals(recipient.FType)
                                                        select thtTemp;

                                            foreach (DataRow weeks in qTemp)
                                            {
                                                // Weekly counts also come from column 4.
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(weeks[4]);
                                            }

                                            lstvalues.Add(new KeyValuePair<string, object>(week.Date.ToString() + "   ", TotalValue));
                                        }
                                        Visible = true;
                                    }

                                    else if (StrTimeRangeValues.ToLower() == "day of week")
                                    {
                                        strsumTotalC = "Summarize by : Day of week";
                                        string[] arrDayofWeek = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                                        // The weekday columns run from 3 (Sunday) to 9 (Saturday).
                                        int incol = 2;

                                        foreach (string day in arrDayofWeek)
                                        {
                                            incol++;
                                            TotalValue = null;
                                            foreach (DataRow days in Chartdata)
                                            {
                                                TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(days[incol]);
                                            }
                                            lstvalues.Add(new KeyValuePair<string, object>(day + "   ", TotalValue));
                                        }
                                        // This sets 7 as the point count and overwrites any
                                        // earlier row-count maximum.
                                        intcolcount = lstvalues.Count;
                                        Visible = true;
                                    }

                                    else
                                    {
                                        // Unknown period text gives one point per pair, the sum of
                                        // column 3 labelled by column 2 of the last row.
                                        if (intcolcount < Chartdata.ToList().Count)
                                        {
                                            intcolcount = Chartdata.ToList().Count;
                                        }
                                        strsumTotalC = "Summarize by Time";
                                        TotalValue = null;
                                        foreach (DataRow thtTemp in Chartdata)
                                        {
                                            strtemp = thtTemp[2].ToString();
                                            TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(thtTemp[3]);
                                        }
                                        lstvalues.Add(new KeyValuePair<string, object>(strtemp + "   ", TotalValue));
                                        Visible = false;
                                    }
                                }
                                else
                                {
                                    // An empty period selection goes down the same single-point
                                    // path as unknown text.
                                    if (intcolcount < Chartdata.ToList().Count)
                                    {
                                        intcolcount = Chartdata.ToList().Count;
                                    }
                                    strsumTotalC = "Summarize by Time";
                                    TotalValue = null;
                                    foreach (DataRow thtTemp in Chartdata)
                                    {
                                        strtemp = thtTemp[2].ToString();
                                        TotalValue = Convert.ToDouble(TotalValue) + Convert.ToDouble(thtTemp[3]);
                                    }

                                    lstvalues.Add(new KeyValuePair<string, object>(strtemp + "   ", TotalValue));
                                    Visible = false;
                                }
                            }

                            // The flow type is in the series name, matching the filter above.
                            string fwName = string.Format("{0} ({1})", recipient.EmailAddress.ToString(), recipient.FType.ToString());

                            // Chart types outside these five exact names add nothing, and the
                            // resize and axis calls below still run.
                            switch (ChartType)
                            {
                                case "Bar Chart":
                                    CreateBarSeries(fwName, lstvalues);
                                    break;
                                case "Column Chart":
                                    CreateColumnSeries(fwName, lstvalues);
                                    break;
                                case "Pie Chart":
                                    CreatePieSeries(fwName, lstvalues);
                                    break;

                                case "Stacked Bar Chart":
                                    CreateStackedBarSeries(fwName, lstvalues);
                                    break;
                                case "Stacked Column Chart":
                                    CreateStackedColumnSeries(fwName, lstvalues);
                                    break;
                            }
                        }

                        catch (Exception)
                        {

                            
                        }

                    }

                    // The size comes from the number of DeliveredTo and flow pairs and the largest
                    // point count.
                    ChangeChartSize(lst.Count, intcolcount);
                    AddChartAxes("Total Mail Count", strsumTotalC, Visible);

                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedbyTimeChartSummaryView", ex.Message);
            }

        }

        /// <summary>
        /// To get Charting report for Analytics Growth
        /// </summary>

        private void SummarizedAnalyticsGrowth()
        {

            // Charts one unnamed series straight from the table: column 0 gives each label and
            // column 1 gives each value.
            try
            {
                bool Visible = false;
                // Old series are cleared even when the table turns out to be empty and nothing new
                // is drawn.
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();
                var v = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = v.Content.ToString();
                string strsumTotalC = string.Empty;

                // An empty table leaves the chart with no series and skips the axis and size
                // calls.
                if (dtChartTable.Rows.Count > 0)
                {
                    List<KeyValuePair<string, object>> lstvalues = new List<KeyValuePair<string, object>>();

                    foreach (DataRow dr in dtChartTable.Rows)
                    {
                        // The value is passed as the raw cell object, not converted to double as
                        // in the other methods.
                        lstvalues.Add(new KeyValuePair<string, object>(dr[0].ToString(), dr[1]));
                    }

                    // The axis title uses the first column's text, for a plain column its name.
                    // For a column named "Month" it reads "Summarize by : Month".
                    strsumTotalC = "Summarize by : " + dtChartTable.Columns[0].ToString();
                    Visible = true;

                    switch (ChartType)
                    {
                        case "Bar Chart":
                            CreateBarSeries(string.Empty, lstvalues);
                            break;
                        case "Column Chart":
                            CreateColumnSeries(string.Empty, lstvalues);
                            break;
                        case "Pie Chart":
                            CreatePieSeries(string.Empty, lstvalues);
                            break;

                        case "Stacked Bar Chart":
                            CreateStackedBarSeries(string.Empty, lstvalues);
                            break;
                        case "Stacked Column Chart":
                            CreateStackedColumnSeries(string.Empty, lstvalues);
                            break;
                    }


                    // This passes the column count and then the row count. For a 2-column, 12-row
                    // table the call is ChangeChartSize(2, 12).
                    ChangeChartSize(dtChartTable.Columns.Count, dtChartTable.Rows.Count);
                    AddChartAxes("Total Mail Count", strsumTotalC, Visible);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizedbyAnalyticsGrowth()", ex.Message);
            }


        }

        #region Common for all report forms

        private void GetTopMailVolumeCountChart()
        {
            // Puts every row for every distinct EmailAddress into one unnamed series, with column
            // 0 as the label and column 2 as the value.
            try
            {
                inst1.SeriesDefinitions.Clear();
                inst2.SeriesDefinitions.Clear();

                List<string> objList = new List<string>();
                // Distinct runs on the raw objects, and each is turned into text. A null value
                // throws on ToString, and the outer catch logs that.
                foreach (var item in dtChartTable.AsEnumerable().Select(r => r.Field<object>("EmailAddress")).Distinct().ToList())
                {
                    objList.Add(item.ToString());
                }


                var v = ChartTypeDisplay.SelectedItem as ComboBoxItem;
                ChartType = v.Content.ToString();

                if (objList.Count > 0)
                {
                    // This list is created once, before the loop, so the rows of all addresses
                    // build up into the single series below.
                    List<KeyValuePair<string, object>> lstvalues = new List<KeyValuePair<string, object>>();
                    foreach (string recipient in objList)
                    {

                        try
                        {
                            // Rows are grouped by comparing the column read as a string with the
                            // text form of each distinct value.
                            var q = dtChartTable.AsEnumerable().Where(tsd => tsd.Field<string>("EmailAddress") == recipient.ToString());
                            if (q.ToList().Count > 0)
                            {
                                foreach (DataRow item in q)
                                {
                                    // A value in column 2 that cannot become a double throws, and
                                    // the inner catch skips the rest of that address's rows.
                                    // Points already added stay.
                                    lstvalues.Add(new KeyValuePair<string, object>(item[0].ToString(), Convert.ToDouble(item[2])));
                                }
                            }

                        }

                        catch (Exception)
                        {
                        }


                    }

                    // The single series is built only after all addresses are gathered. Unknown
                    // chart types add nothing.
                    switch (ChartType)
                    {
                        case "Bar Chart":
                            CreateBarSeries(string.Empty, lstvalues);
                            break;
                        case "Column Chart":
                            CreateColumnSeries(string.Empty, lstvalues);
                            break;
                        case "Pie Chart":
                            CreatePieSeries(string.Empty, lstvalues);
                            break;

                        case "Stacked Bar Chart":
                            CreateStackedBarSeries(string.Empty, lstvalues);
                            break;
                        case "Stacked Column Chart":
                            CreateStackedColumnSeries(string.Empty, lstvalues);
                            break;
                    }

                    string strtotal = "Total Mail Count";
                    // Report "MAS2" charts sizes, so only that report labels the value axis in
                    // kilobytes.
                    if (strReportId == "MAS2")
                    {
                        strtotal = "Total Mail Size(KB)";
                    }


                    // This path never calls ChangeChartSize, so the chart keeps its current size.
                    AddChartAxes(strtotal, "User Name", true);


                }
            }
            catch (Exception ex)
            {
                // The log label names a different method than this one.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTopUserVolumeCountChart", ex.Message);
            }

        }

        #endregion Common for all report forms
    }
}
