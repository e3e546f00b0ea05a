/*
 * Turns audit rows (a DataTable with "Creation Date" and "Operations" columns) into ChartData
 * lists for charts, and drives the table and summary views of the named reports control. The
 * LoadDataFor… methods group the rows by time of day or by operation and add up per-bucket counts.
 * CountDayOfWeek and CountHours count the days or hours in a date range. The radio-button and
 * button handlers show and hide panels, rebuild grid columns from virtualOutput, or hand off to
 * LoadContent, LoadSummariseContent and btnShowResults_Click. The inactive-user path pages through
 * the Graph users endpoint to fill collectAllRecipients. Most methods catch every exception, log
 * it with ModuleName and a method tag, and return whatever they had built so far.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Helper;
using Pelvera.Office.Application.Properties;
using Pelvera.Office.Application.InformationStore;
using Pelvera.Office.Application.Logging;
using System.Collections.Generic;
using SPOnlineReporter;
using System.Net.Http;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using Newtonsoft.Json;

namespace IxneVio.Audit
{
    public partial class NamedReports : UserControl
    {

        #region "Members..."

        /// <summary>
        /// Returns exactly 24 points, one per hour 0–23, each holding the number of rows in that
        /// hour whose operation matches. For example, two "UserLoggedIn" rows at 9:05 and one
        /// display-name row at 9:40 with eventName "MailboxLogin" give the point "9:00 to 9:59" =
        /// 3.
        /// </summary>
        private List<ChartData> LoadDataForHourOfDay(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> plots = new List<ChartData>();
            string StrPath = "LoadDataForHourOfDay";
            try
            {
                // The query is deferred, so each Where/ToList below re-runs the grouping over the
                // whole table. A null "Creation Date" makes Field<DateTime> throw, which ends the
                // method through the catch.
                var aggregate =
                                from row in tableToAggregate.AsEnumerable()
                                group row by new { Hour = row.Field<DateTime>("Creation Date").Hour, Operation = row.Field<string>("Operations") } into grp
                                select new { Hour = grp.Key.Hour, Count = grp.Count(), Operation = grp.Key.Operation };
                int counter = 0;
                for (int i = 0; i <= 23; i++)
                {
                    // For "MailboxLogin", rows are matched on the literal operation "UserLoggedIn"
                    // instead of eventName. The display name is matched in both branches.
                    if (eventName == "MailboxLogin")
                    {
                        // The hour is not zero-padded, so labels read "9:00 to 9:59", not "09:00
                        // to 09:59".
                        string key = string.Format("{0}:00 to {0}:59", i);
                        var validValue = aggregate.Where(aggValue => aggValue.Hour == i && (aggValue.Operation == "UserLoggedIn" || aggValue.Operation == eventDisplayName));
                        int total = 0;
                        foreach (var value in validValue.ToList())
                        {
                            total = total + value.Count;
                        }
                        counter = counter + total;
                        // Zero totals are added too, so a successful run always yields 24 points
                        // even for an empty table.
                        plots.Add(new ChartData() { Key = key, Value = total });
                    }
                    else
                    {
                        string key = string.Format("{0}:00 to {0}:59", i);
                        var validValue = aggregate.Where(aggValue => aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                        int total = 0;
                        foreach (var value in validValue.ToList())
                        {
                            total = total + value.Count;
                        }
                        counter = counter + total;
                        plots.Add(new ChartData() { Key = key, Value = total });
                    }
                }
            }
            catch (Exception exp)
            {
                // Points added before the exception are kept, so a failure mid-loop returns a
                // shorter list rather than null.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
            return plots;
        }

        /// <summary>
        /// Splits each hour into minutes 0–30 and 31–59 and sums matching rows per half. Unlike the
        /// hourly version, there is no "MailboxLogin" special case, and empty halves are left out,
        /// so the list has between 0 and 48 points.
        /// </summary>
        private List<ChartData> LoadDataFor30Minutes(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> plots1 = new List<ChartData>();
            string StrPath = "LoadDataFor30Minutes";
            try
            {
                var aggregate =
                                from row in tableToAggregate.AsEnumerable()
                                group row by new { Hour = row.Field<DateTime>("Creation Date").Hour, Minute = row.Field<DateTime>("Creation Date").Minute, Operation = row.Field<string>("Operations") } into grp
                                select new { Hour = grp.Key.Hour, Minute = grp.Key.Minute, Count = grp.Count(), Operation = grp.Key.Operation };
                int counter1 = 0;
                for (int i = 0; i <= 23; i++)
                {
                    // Both labels are built from the loop hour i; the second one writes i + 1 as
                    // its end hour.
                    string key00to30 = string.Format(@"{0}:00 to {0}:30", i);
                    string key30to60 = string.Format(@"{0}:31 to {1}:59", i, (i + 1));

                    // Minute 30 falls in the first half and minute 31 in the second, so every
                    // minute 0–59 lands in exactly one bucket. For example, a row at 14:30 counts
                    // under "14:00 to 14:30".
                    var validValue00to30 = aggregate.Where(aggValue => aggValue.Minute >= 0 && aggValue.Minute <= 30 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total00to30 = 0;
                    foreach (var value00to30 in validValue00to30.ToList())
                    {
                        total00to30 = total00to30 + value00to30.Count;
                    }
                    counter1 = counter1 + total00to30;
                    // Skipping zero buckets means a chart only shows the half hours that had
                    // activity, and consecutive points may not be adjacent in time.
                    if (total00to30 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key00to30, Value = total00to30 });
                    }

                    var validValue30to60 = aggregate.Where(aggValue => aggValue.Minute >= 31 && aggValue.Minute <= 59 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total30to60 = 0;
                    foreach (var value30to60 in validValue30to60.ToList())
                    {
                        total30to60 = total30to60 + value30to60.Count;
                    }
                    counter1 = counter1 + total30to60;
                    if (total30to60 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key30to60, Value = total30to60 });

                    }
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
            return plots1;
        }
        /// <summary>
        /// Counts how many days from startDate up to but not including endDate fall on dWeek,
        /// stepping one day at a time. For example, from a Monday at midnight to the next Monday at
        /// midnight, it returns 1 for any weekday.
        /// </summary>
        private int CountDayOfWeek(DateTime startDate, DateTime endDate, DayOfWeek dWeek)
        {
            int cnt = 0;
            try
            {
                // The comparison uses full DateTime values, so a time of day on either bound can
                // include or drop the last day. If endDate is not after startDate, the result is
                // 0.
                while (startDate < endDate)
                {
                    if (startDate.DayOfWeek == dWeek)
                    {
                        cnt++;
                    }
                    startDate = startDate.AddDays(1);
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "CountDayOfWeek", exp.Message);
            }
            return cnt;
        }
        /// <summary>
        /// Counts how often the given hour has occurred over the days from startDate to endDate
        /// (end exclusive). Each past day adds 1, today adds 1 only if that hour has been reached,
        /// and future days add nothing. For example, start three days ago at midnight, end tomorrow
        /// at midnight, Hour 10 and the clock at 09:xx give 3.
        /// </summary>
        private int CountHours(string startDate, string endDate, int Hour)
        {
            int cnt = 0;
            try
            {
                // Both strings go through DateTime.Parse with the current culture. An unparsable
                // start returns 0 through the catch, and endDate is re-parsed on every loop test.
                DateTime currentDate = DateTime.Parse(startDate);
                while (currentDate < DateTime.Parse(endDate))
                {
                    // Days after the local date of DateTime.Now contribute nothing.
                    if (currentDate.Date <= System.DateTime.Now.Date)
                    {
                        if (currentDate.Date != System.DateTime.Now.Date)
                        {
                            // This loop adds exactly 1 when Hour is within 0–23 and nothing
                            // otherwise, so an out-of-range Hour always yields 0.
                            for (int i = 0; i <= 23; i++)
                            {
                                if (i == Hour)
                                {
                                    cnt++;
                                }
                            }
                        }
                        else
                        {
                            // Today counts only hours 0 through the current local hour inclusive.
                            // So at 09:15, Hour 9 counts and Hour 10 does not.
                            int j = 0;
                            while (j <= DateTime.Now.Hour)
                            {
                                if (j == Hour)
                                {
                                    cnt++;
                                }
                                j++;
                            }
                        }
                    }
                    currentDate = currentDate.AddDays(1);
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "CountHours", exp.Message);
            }
            return cnt;
        }

        /// <summary>
        /// Returns one point per distinct non-null operation, with the number of rows carrying it.
        /// GroupBy keeps first-appearance order, so rows A, B, A, null give [A:2, B:1].
        /// </summary>
        private List<ChartData> LoadDataByEvents(DataTable tableToAggregate)
        {
            List<ChartData> plots1 = new List<ChartData>();
            string StrPath = "LoadDataByEvents";
            try
            {
                // DBNull in "Operations" comes back from Field<string> as null and forms its own
                // group, which is dropped further down.
                var aggregate =
                                from row in tableToAggregate.AsEnumerable()
                                group row by new { Operation = row.Field<string>("Operations") } into grp
                                select new { Operation = grp.Key.Operation, Count = grp.Count() };
                int counter1 = 0;
                foreach (var dateValue in aggregate)
                {
                    // Because the grouping key is the operation itself, this filter finds exactly
                    // one group, so total1 is just that group's count.
                    var validValue1 = aggregate.Where(aggValue => aggValue.Operation == dateValue.Operation);
                    int total1 = 0;
                    foreach (var value1 in validValue1.ToList())
                    {
                        total1 = total1 + value1.Count;
                    }
                    counter1 = counter1 + total1;
                    // The key check stops a second point for the same operation. The null check
                    // drops the group of rows with no operation.
                    if (plots1.Cast<ChartData>().Where(operationKey => operationKey.Key == dateValue.Operation).ToList().Count == 0 && dateValue.Operation != null)
                    {
                        plots1.Add(new ChartData() { Key = dateValue.Operation, Value = total1 });
                    }
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
            return plots1;
        }

        /// <summary>
        /// Quarter-hour version of the bucketing: minutes 0–15, 16–30, 31–45 and 46–59 per hour,
        /// matching eventName or eventDisplayName. Quarters with no rows are left out, so the
        /// result has between 0 and 96 points in hour order.
        /// </summary>
        private List<ChartData> LoadDataFor15Minutes(DataTable tableToAggregate, string eventName, string eventDisplayName)
        {
            List<ChartData> plots1 = new List<ChartData>();
            string StrPath = "LoadDataFor15Minutes";
            try
            {
                var aggregate =
                                from row in tableToAggregate.AsEnumerable()
                                group row by new { Hour = row.Field<DateTime>("Creation Date").Hour, Minute = row.Field<DateTime>("Creation Date").Minute, Operation = row.Field<string>("Operations") } into grp
                                select new { Hour = grp.Key.Hour, Minute = grp.Key.Minute, Count = grp.Count(), Operation = grp.Key.Operation };
                int counter1 = 0;
                for (int i = 0; i <= 23; i++)
                {
                    string key00to15 = string.Format(@"{0}:00 to {0}:15", i);
                    string key16to30 = string.Format(@"{0}:16 to {0}:30", i);
                    string key31to45 = string.Format(@"{0}:31 to {0}:45", i);
                    // The last quarter's label ends at the next hour's ":00", built from i + 1,
                    // while its filter stops at minute 59.
                    string key46to60 = string.Format(@"{0}:46 to {1}:00", i, (i + 1));

                    // Bounds are inclusive on both ends and do not overlap. For example, 8:15
                    // counts under "8:00 to 8:15" and 8:16 under "8:16 to 8:30".
                    var validValue00to15 = aggregate.Where(aggValue => aggValue.Minute >= 0 && aggValue.Minute <= 15 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total00to15 = 0;
                    foreach (var value00to15 in validValue00to15.ToList())
                    {
                        total00to15 = total00to15 + value00to15.Count;
                    }
                    counter1 = counter1 + total00to15;
                    // Empty quarters are not added, so callers cannot assume a fixed number of
                    // points or fixed positions per hour.
                    if (total00to15 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key00to15, Value = total00to15 });
                    }

                    var validValue16to30 = aggregate.Where(aggValue => aggValue.Minute >= 16 && aggValue.Minute <= 30 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total16to30 = 0;
                    foreach (var value16to30 in validValue16to30.ToList())
                    {
                        total16to30 = total16to30 + value16to30.Count;
                    }
                    counter1 = counter1 + total16to30;
                    if (total16to30 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key16to30, Value = total16to30 });

                    }

                    var validValue31to45 = aggregate.Where(aggValue => aggValue.Minute >= 31 && aggValue.Minute <= 45 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total31to45 = 0;
                    foreach (var value31to45 in validValue31to45.ToList())
                    {
                        total31to45 = total31to45 + value31to45.Count;
                    }
                    counter1 = counter1 + total31to45;
                    if (total31to45 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key31to45, Value = total31to45 });
                    }

                    var validValue46to60 = aggregate.Where(aggValue => aggValue.Minute >= 46 && aggValue.Minute <= 59 && aggValue.Hour == i && (aggValue.Operation == eventName || aggValue.Operation == eventDisplayName));
                    int total46to60 = 0;
                    foreach (var value46to60 in validValue46to60.ToList())
                    {
                        total46to60 = total46to60 + value46to60.Count;
                    }
                    counter1 = counter1 + total46to60;
                    if (total46to60 != 0)
                    {
                        plots1.Add(new ChartData() { Key = key46to60, Value = total46to60 });
                    }
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
            return plots1;
        }
        #endregion "Members..."


        #region "AuditPage Button Events"

        /// <summary>
        /// Switches the report between the table view and the summary view. It first hides every
        /// panel, then shows the set that belongs to the checked view. For the four
        /// site-administration reports in table view, it also empties the shared data table and
        /// reloads content through LoadContent. In the other view, it re-runs btnShowResults_Click.
        /// </summary>
        private void rdbTableView_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            string StrPath = "rdbTableView_Checked";
            try
            {
                // Rows and columns of objfrmdis.mainDatatable are both cleared, and the list is
                // rebound to the emptied view, so no stale columns remain before LoadContent fills
                // the table again.
                if (SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministration5" || SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                {
                    if (rdbTableView.IsChecked == true)
                    {
                        objfrmdis.mainDatatable.Clear();
                        objfrmdis.mainDatatable.Columns.Clear();
                        DataView dvresult = objfrmdis.mainDatatable.DefaultView;
                        var myView = this.lstFileActivities;
                        myView.ItemsSource = null;
                        myView.ItemsSource = dvresult;
                        // The list ends up with no ItemsSource at all; LoadContent is left to bind
                        // new data.
                        lstFileActivities.ItemsSource = null;

                        LoadContent();
                    }
                }
                if (grid != null)
                {



                    // Everything is hidden first, so only the panels switched on below end up
                    // visible, whichever view was shown before.
                    grid.Visibility = System.Windows.Visibility.Hidden;
                    grdTableDetails.Visibility = System.Windows.Visibility.Hidden;
                    grdSummary.Visibility = System.Windows.Visibility.Hidden;
                    pnlSummarySettings.Visibility = System.Windows.Visibility.Hidden;
                    eventPanel.Visibility = System.Windows.Visibility.Hidden;
                    btnExport.Visibility = System.Windows.Visibility.Hidden;
                    pnlChartType.Visibility = System.Windows.Visibility.Hidden;

                    if (rdbTableView.IsChecked == true)
                    {
                        grid.Visibility = System.Windows.Visibility.Visible;
                        grdTableDetails.Visibility = System.Windows.Visibility.Visible;
                        // The event selector is shown for every report except those named here;
                        // adding a report that has no event filter means adding its name to this
                        // list.
                        if (SelectedNameReportName != "AuditUser6" && SelectedNameReportName != "AuditUser7" && SelectedNameReportName != "AuditsiteAdministrationSP5" && SelectedNameReportName != "AuditsiteAdministration5" && SelectedNameReportName != "AuditsiteAdministrationSP6" && SelectedNameReportName != "AuditsiteAdministration7" && SelectedNameReportName != "AuditUser8" && SelectedNameReportName != "AuditUser9" && SelectedNameReportName != "AuditFolder8" && SelectedNameReportName != "AuditSharing6" && SelectedNameReportName != "AuditSharing6SP")
                        {
                            eventPanel.Visibility = System.Windows.Visibility.Visible;
                        }
                        btnExport.Visibility = System.Windows.Visibility.Visible;
                        try
                        {
                            // Setting a fixed width and then NaN makes each GridView column
                            // recompute its auto width against the rows now bound. Without this,
                            // columns keep the widths measured for earlier data.
                            foreach (System.Windows.Controls.GridViewColumn column in objFileGrid.Columns)
                            {
                                if (double.IsNaN(column.Width))
                                {
                                    column.Width = column.ActualWidth;
                                }
                                column.Width = double.NaN;
                            }
                        }
                        catch (Exception exp)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "resetting_width", exp.Message);
                        }
                    }
                    else
                    {
                        // The site-administration reports skip the summary panels and only rerun
                        // btnShowResults_Click; every other report shows the summary grid,
                        // settings and chart-type panels, and hides the date range and event
                        // panels first.
                        if (SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministration5" || SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                        {
                            btnShowResults_Click();
                        }
                        else
                        {
                            dtrangepannel.Visibility = System.Windows.Visibility.Hidden;
                            eventPanel.Visibility = System.Windows.Visibility.Hidden;
                            grdSummary.Visibility = System.Windows.Visibility.Visible;
                            pnlSummarySettings.Visibility = System.Windows.Visibility.Visible;
                            pnlChartType.Visibility = System.Windows.Visibility.Visible;
                            btnShowResults_Click();
                        }
                    }



                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
        }
        /// <summary>
        /// Re-runs the summary build with the events now chosen; exceptions are logged instead of
        /// reaching the UI.
        /// </summary>
        private void btnSelectEvents_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string StrPath = "btnSelectEvents_Click";
            try
            {
                LoadSummariseContent();
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
        }

        /// <summary>
        /// Resets the displayed text to the prompt after each selection, so the combo shows the
        /// prompt instead of the last picked item.
        /// </summary>
        private void cmbSelectEvents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                cmbSelectEvents.Text = "<-- Select evnts -->";
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "cmbSelectEvents_SelectionChanged", exp.Message);
            }
        }
        #endregion "AuditPage Button Events"

        #region "Details Report..."


        /// <summary>
        /// Rebuilds the GridView columns with columnName first, followed by every non-excluded
        /// column of virtualOutput, then binds the list to virtualOutput. For "Event Date", an
        /// "Event Time" column is placed right after it and is not added a second time.
        /// </summary>
        private void SetGroupingColumn(string columnName)
        {
            string StrPath = "SetGroupingColumn";
            try
            {
                // Entries are lowercase and the check lowercases the column name, so exclusion is
                // case-insensitive. For example, "UserId" and "userid" are both hidden.
                string[] excludelist = { "category", "tenantname", "operationsarray", "result index", "result count", "identity", "sessionindex", "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version", "workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype", "actorcontextid", "intersystemsid", "intrasystemid", "targetcontextid", "currentdate", "collecteddate", "creations date", "userarray", "useragent" };
                // With no columns in virtualOutput, nothing changes: the grid keeps its previous
                // columns and ItemsSource.
                if (virtualOutput.Columns.Count > 0)
                {
                    objFileGrid.Columns.Clear();
                    GridViewColumn operColumn = new GridViewColumn();
                    operColumn.Header = columnName;
                    operColumn.Width = double.NaN;
                    operColumn.DisplayMemberBinding = new System.Windows.Data.Binding(columnName);
                    objFileGrid.Columns.Add(operColumn);
                    // The grouping and "Event Time" columns are bound by name, so virtualOutput
                    // must have columns with exactly these names for cells to show values.
                    if (columnName == "Event Date")
                    {
                        GridViewColumn userColumn1 = new GridViewColumn();
                        userColumn1.Header = "Event Time";
                        userColumn1.Width = double.NaN;
                        userColumn1.DisplayMemberBinding = new System.Windows.Data.Binding("Event Time");
                        objFileGrid.Columns.Add(userColumn1);
                    }
                    foreach (DataColumn column in virtualOutput.Columns)
                    {
                        // Each column is added inside its own try, so one failing column is logged
                        // and skipped while the rest are still added.
                        try
                        {
                            if (columnName != "Event Date")
                            {
                                // Exclusion and the grouping-column check use ColumnName, while
                                // the header and binding path below use Caption.
                                if (!excludelist.Contains(column.ColumnName.ToLower()))
                                {
                                    if (column.ColumnName != columnName)
                                    {
                                        GridViewColumn userColumn = new GridViewColumn();
                                        // Earlier users/records was display coloumn as users/records.  Hence we have changed it to caption property for user readable text. 
                                        userColumn.Header = column.Caption;
                                        userColumn.Width = double.NaN;
                                        // Earlier users/records was display coloumn as users/records.  Hence we have changed it to caption property for user readable text.
                                        userColumn.DisplayMemberBinding = new System.Windows.Data.Binding(column.Caption);
                                        objFileGrid.Columns.Add(userColumn);
                                    }
                                }
                            }
                            else
                            {
                                if (!excludelist.Contains(column.ColumnName.ToLower()))
                                {
                                    if (column.ColumnName != columnName)
                                    {
                                        // "Event Time" was already added beside "Event Date"
                                        // above, so it is skipped here to avoid a duplicate
                                        // column.
                                        if (column.ColumnName != "Event Time")
                                        {
                                            GridViewColumn userColumn = new GridViewColumn();

                                            // Earlier users/records was display coloumn as users/records.  Hence we have changed it to caption property for user readable text.
                                            userColumn.Header = column.Caption;
                                            userColumn.Width = double.NaN;
                                            // Earlier users/records was display coloumn as users/records.  Hence we have changed it to caption property for user readable text.
                                            userColumn.DisplayMemberBinding = new System.Windows.Data.Binding(column.Caption);
                                            objFileGrid.Columns.Add(userColumn);
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception exp)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
                        }
                    }
                    // Binding happens only after all columns exist, so each row is shown through
                    // the new column set.
                    lstFileActivities.ItemsSource = virtualOutput.DefaultView;
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
        }
        #endregion "Details Report..."

        private void drpChartType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the summary with the chart type now selected, logging any exception.
        /// </summary>
        private void btnChartType_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string StrPath = "btnChartType_Click";
            try
            {
                LoadSummariseContent();
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, StrPath, exp.Message);
            }
        }

        /// <summary>
        /// Sets the inActiveUsers string flag from the checked radio button and starts a
        /// "LoadTable" process. When the inactive view is chosen and no recipients have been
        /// collected yet, only the user fetch is started here. Otherwise, or for the active view, a
        /// new objStatusUpdaterloaddb runs with objStatusUpdaterloaddb_ProcessStart as its handler.
        /// </summary>
        public void rdbinactiveUsers_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (rdbinactiveUsers.IsChecked == true)
            {
                inActiveUsers = "true";
                // collectAllRecipients acts as a cache: it is filled by allrecipients once, and
                // later inactive selections skip the fetch.
                if (collectAllRecipients.Count == 0)
                {
                    loadusers();
                }
                else
                {
                    // A new updater is created on each selection, and the handler is attached
                    // before StartProcess so that it receives the process start.
                    objStatusUpdaterloaddb = new ProcessStatusUpdater(false);
                    objStatusUpdaterloaddb.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdaterloaddb_ProcessStart);
                    objStatusUpdaterloaddb.ShowProgressBar = true;
                    objStatusUpdaterloaddb.StartProcess(null, "LoadTable", null);
                    objStatusUpdaterloaddb.CanCancel = false;
                }

            }
            else if (rdbactiveUsers.IsChecked == true)
            {
                inActiveUsers = "false";
                objStatusUpdaterloaddb = new ProcessStatusUpdater(false);
                objStatusUpdaterloaddb.ShowProgressBar = true;
                objStatusUpdaterloaddb.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdaterloaddb_ProcessStart);
                objStatusUpdaterloaddb.StartProcess(null, "LoadTable", null);
                objStatusUpdaterloaddb.CanCancel = false;
            }
        }

        /// <summary>
        /// Runs allrecipients under a progress dialog; the process name "LoadTable" is what the
        /// handler checks for.
        /// </summary>
        private void loadusers()
        {
            objStatusUpdaterloaduser = new ProcessStatusUpdater(false);
            objStatusUpdaterloaduser.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdaterloaduser_ProcessStart);
            objStatusUpdaterloaduser.ShowProgressBar = true;
            objStatusUpdaterloaduser.StartProcess(null, "LoadTable", null);
        }
        /// <summary>
        /// Start handler for the user fetch. It makes the dialog non-cancellable with a marquee
        /// bar, clears isProcessEnded so the guard in allrecipients lets the work run, and then
        /// loads users for "LoadTable" only.
        /// </summary>
        void objStatusUpdaterloaduser_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                objStatusUpdaterloaduser.CanCancel = false;
                objStatusUpdaterloaduser.MarqueeStyle = true;
                isProcessEnded = false;
                if (e.ProcessName == "LoadTable")
                {
                    allrecipients();
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "objStatusUpdaterloaddb_ProcessStart", exp.Message);
            }

        }


        /// <summary>
        /// Collects the userPrincipalName of every tenant user into collectAllRecipients by paging
        /// through the Graph users endpoint. Every page is read before any address is added, so an
        /// exception on any page leaves collectAllRecipients unchanged. The list is not cleared
        /// first; callers start this only while it is empty.
        /// </summary>
        private void allrecipients()
        {
            try
            {
                if (!isProcessEnded)
                {
                    // The bearer token is taken once and reused for every page request.
                    string token = MailSuite.Support.Common.GetAuthResult();

                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    // The first request goes to the beta users endpoint under the configured
                    // resource URL; later requests use the next-page links from the responses.
                    string uri = Valuestore.AzureResourceUrl + @"/beta/users";

                    // A fresh RootObject starts with no next-page link, so the first pass uses the
                    // base uri built above.
                    GraphProperties.RootObject deser = new GraphProperties.RootObject();
                    List<GraphProperties.PropertyBag> aggregatedServices = new List<GraphProperties.PropertyBag>();

                    do
                    {
                        if (!string.IsNullOrEmpty(deser.nextPage))
                        {
                            uri = deser.nextPage;
                        }
                        // .Result blocks the calling thread until the full response body has been
                        // read; pages are fetched one after another.
                        HttpResponseMessage msg = httpClient.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;
                        // Each response body is parsed as it is; the same text is also what goes to
                        // the error log when the status is not a success.
                        string result = msg.Content.ReadAsStringAsync().Result;
                        // A failure while logging is swallowed so that the response is still
                        // deserialized below.
                        try
                        {
                            // Error Log.
                            if (!msg.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", msg.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", result);
                            }
                        }
                        catch
                        {
                        }
                        // The body is deserialized as it is. The next page link, when present in
                        // the result, becomes the next request URI.
                        deser = Newtonsoft.Json.JsonConvert.DeserializeObject<GraphProperties.RootObject>(result);
                        // Users from every page are gathered here before any address is extracted,
                        // so a failed page means no addresses are added at all.
                        foreach (GraphProperties.PropertyBag data in deser.value)
                        {
                            try
                            {
                                aggregatedServices.Add(data);
                            }
                            catch (Exception exp)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", exp.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(deser.nextPage));

                    // Only userPrincipalName is kept, one string per user, in the order the pages
                    // returned them.
                    foreach (GraphProperties.PropertyBag data in aggregatedServices)
                    {
                        UsersInformation objuser = new UsersInformation();
                        objuser.EmailAddress = data.userPrincipalName;
                        // A user with no userPrincipalName makes ToString throw. The outer catch
                        // then logs it, and only the addresses added before that user remain.
                        collectAllRecipients.Add(objuser.EmailAddress.ToString());
                    }
                }


            }

            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Retrieve users", exp.Message);
            }
        }
    }
}
