/*
 * Supports a WPF report control that summarises audit rows by time period and charts the counts
 * for one selected policy. RecordAvailable and RecordNotAvailable switch the UI between showing
 * the grid and showing a no-records label. They marshal onto the dispatcher so background code can
 * call them. When a policy is picked, cbColunmSelection_SelectionChanged filters grdTable and
 * binds the result to dtSummaryGrid. It then passes the rows to GetSummarizeTable, which groups
 * them by the period chosen in cboFolders. Finally it draws the counts as a column or bar series.
 * GetWeekRange supplies the Monday-to-Sunday labels used by the weekly grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.Data;
using System.Windows.Controls.DataVisualization.Charting;
using System.Data.SQLite;
using System.Windows.Controls.Primitives;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Utility.Utility;
using Pelvera.Office.Application.Utility.FilterControl;
using System.Windows.Threading;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Puts the control into its empty state and sets the shared isErrorCode flag, which other
        /// code can read to tell that no data was loaded.
        /// </summary>
        private void RecordNotAvailable()
        {
            try
            {
                // Dispatcher.Invoke runs synchronously on the UI thread, so the controls are
                // changed safely from any thread. An exception thrown inside the delegate is
                // rethrown to this caller and reaches the outer catch.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    isErrorCode = true;
                    btnExport.IsEnabled = false;
                    btnEmail.IsEnabled = false;
                    DtGrdAnalyticsReports.Visibility = Visibility.Collapsed;
                    lblNoobject.Visibility = Visibility.Visible;
                   stckPanelNavigator.Visibility = Visibility.Collapsed;

                    // The current time is formatted with the invariant culture, so the string
                    // passed for conversion has a fixed layout whatever the user's locale is.
                    object objDate = ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    lblDataCollTimeText.Text = objDate.ToString();

                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "RecordNotAvailable", ex.Message);
            }
        }

        /// <summary>
        /// Reverses RecordNotAvailable and also enables btnFilter. It leaves stckPanelNavigator as
        /// it was.
        /// </summary>
        private void RecordAvailable()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The try block sits inside the delegate here, so an error is logged on the UI
                // thread and is not passed back through Invoke.
                try
                {
                    isErrorCode = false;
                    btnExport.IsEnabled = true;
                    btnEmail.IsEnabled = true;
                    btnFilter.IsEnabled = true;
                    DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                    lblNoobject.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "RecordAvailable - I", ex.Message);
                }
            }));
        }

        /// <summary>
        /// Returns the Monday-to-Sunday week containing the date, as two short dates. For a
        /// Wednesday, the loop moves forward four days to Sunday, and the start is six days before
        /// that Sunday. A Sunday is left as it is and ends its own week.
        /// </summary>
        private string GetWeekRange(DateTime PresentDate)
        {

            string strPresent = PresentDate.ToString();

            for (DayOfWeek day = System.DayOfWeek.Sunday;
                PresentDate.DayOfWeek != day;
                PresentDate = PresentDate.AddDays(1)) ;
            var ss = Convert.ToDateTime(PresentDate);
            ss = ss.AddDays(-6);
            return ss.ToShortDateString() + " to " + PresentDate.ToShortDateString();
        }

        /// <summary>
        /// Groups tblTemp's "Created Date" values into a two-column table of period label and
        /// "Total Count". Only periods with at least one row appear. Any exception, such as a null
        /// date in a row, is logged, and the columns and rows built so far are returned.
        /// </summary>
        private DataTable GetSummarizeTable(DataTable tblTemp)
        {
            DataTable dtTemp = new DataTable();
            string strSelectedValue = string.Empty;
            int isDayValue = -1; //0-Hour of Day / 1-Day of Week / 2-Day / 3-Week
            if (cboFolders.SelectedValue == null)
            {
                // With nothing selected, the first stored selection is used, and an empty string
                // falls back to "Day". A null from an empty dictionary matches no branch, so the
                // table is returned with no columns.
                strSelectedValue = Enumerable.FirstOrDefault(dicSelection.Values);

                if (strSelectedValue == string.Empty)
                {
                    strSelectedValue = "Day";
                }
            }
            else
                strSelectedValue = (string)(((System.Windows.Controls.ComboBoxItem)cboFolders.SelectedValue).Content);
            try
            {
                if (strSelectedValue == "Hour of day")
                {
                    isDayValue = 0;
                    dtTemp.Columns.Add("Hour", typeof(System.String));
                    dtTemp.Columns.Add("Total Count", typeof(System.Int32));

                    // Scans the whole table once per hour, 24 passes in all. For example, hour 9
                    // gives the label "9:00 to 9:59".
                    for (int iHour = 0; iHour <= 23; iHour++)
                    {
                        var total = (from item in tblTemp.AsEnumerable()
                                     where (item.Field<DateTime>("Created Date").Hour) == iHour
                                     select item).Count();

                        if (total > 0)
                        {
                            DataRow dr = dtTemp.NewRow();
                            dr["Hour"] = string.Format("{0}:00 to {0}:59", iHour);
                            dr["Total Count"] = total;
                            dtTemp.Rows.Add(dr);
                        }
                    }
                }
                else if (strSelectedValue == "Day of week")
                {
                    isDayValue = 1;
                    dtTemp.Columns.Add("Day of week", typeof(System.String));
                    dtTemp.Columns.Add("Total Count", typeof(System.Int32));

                    // Days are visited in enum order, Sunday through Saturday, so the rows come
                    // out in that order rather than by count.
                    foreach (DayOfWeek strV in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        var total = (from item in tblTemp.AsEnumerable()
                                     where (item.Field<DateTime>("Created Date").DayOfWeek == strV)
                                     select item).Count();

                        if (total > 0)
                        {
                            DataRow dr = dtTemp.NewRow();
                            dr["Day of week"] = strV;
                            dr["Total Count"] = total;
                            dtTemp.Rows.Add(dr);
                        }
                    }

                }
                else if (strSelectedValue == "Day")
                {
                    isDayValue = 2;
                    dtTemp.Columns.Add("Day", typeof(System.String));
                    dtTemp.Columns.Add("Total Count", typeof(System.Int32));

                    var sortedList = Enum.GetValues(typeof(DayOfWeek));
                    // Distinct dates are listed in the order they first appear. Each date is
                    // counted by comparing short-date strings, which ignores the time of day.
                    foreach (DateTime strDate in tblTemp.AsEnumerable().Select(x => x.Field<DateTime>("Created Date").Date).Distinct())
                    {
                        var total = (from item in tblTemp.AsEnumerable()
                                     where (item.Field<DateTime>("Created Date").ToShortDateString() == strDate.ToShortDateString())
                                     select item).Count();

                        if (total > 0)
                        {
                            DataRow dr = dtTemp.NewRow();
                            dr["Day"] = strDate.ToShortDateString();
                            dr["Total Count"] = total;
                            dtTemp.Rows.Add(dr);
                        }
                    }

                }
                else if (strSelectedValue == "Week")
                {
                    isDayValue = 3;
                    dtTemp.Columns.Add("Week", typeof(System.String));
                    dtTemp.Columns.Add("Total Count", typeof(System.Int32));
                    var sortedList = Enum.GetValues(typeof(DayOfWeek));
                    var ansd = new Dictionary<int, int>();
                    // Counts are built up one source row at a time. The week label from
                    // GetWeekRange is the key: the first row of a week adds that week with 1, and
                    // each later row adds 1 to it.
                    foreach (DateTime x in tblTemp.AsEnumerable().Select(x => x.Field<DateTime>("Created Date")))
                    {
                        CultureInfo ci = CultureInfo.CurrentCulture;
                        var weekNumber = ci.Calendar.GetWeekOfYear(x, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek);
                        string startWeek = GetWeekRange(Convert.ToDateTime(x));

                        if (dtTemp.AsEnumerable().Any(y => y.Field<string>("Week") == startWeek))
                        {
                            DataRow rowToRemove = dtTemp.AsEnumerable().SingleOrDefault(r => r.Field<string>("Week") == startWeek);
                            var diff = dtTemp.AsEnumerable().Where(y => y.Field<string>("Week") == startWeek).Select(r => r.Field<Int32>("Total Count"));
                            var rowIndex = dtTemp.Rows.IndexOf(rowToRemove);
                            dtTemp.Rows[rowIndex].SetField<int>("Total Count", diff.FirstOrDefault() + 1);
                        }
                        else
                        {
                            DataRow dr = dtTemp.NewRow();
                            dr["Week"] = startWeek;
                            dr["Total Count"] = 1;
                            dtTemp.Rows.Add(dr);
                        }
                    }
                }

                // When nothing is selected, the combo box is set to the grouping just used, so it
                // matches the table. The index order 0 to 3 follows the isDayValue comment, and -1
                // leaves nothing selected.
                if (cboFolders.SelectedItem == null)
                {
                    cboFolders.SelectedIndex = isDayValue;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSummarizeTable", ex.Message);
            }

            return dtTemp;
        }

        /// <summary>
        /// Rebuilds the grid and chart for the policy chosen in the sender combo box. Series and
        /// axes are cleared first so that each change replaces the chart instead of adding to it.
        /// </summary>
        private void cbColunmSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region Column Chart Visualization
            ChartAnalytics.Series.Clear();
            ChartAnalytics.Axes.Clear();

            string strGrp = (String)((System.Windows.Controls.ComboBox)sender).SelectedItem;
            Dictionary<Object, object> ChartData = new Dictionary<Object, object>();
            // When no row matches the selected policy, an empty table with the same columns is
            // used. The grid below then shows only that policy's records.
            var matchedRows = grdTable.AsEnumerable().Where(n => (string)n.Field<string>("Dlp Compliance Policy") == strGrp);
            DataTable Audittable = matchedRows.Any() ? matchedRows.CopyToDataTable() : grdTable.Clone();

            // Setting ItemsSource to null first makes the grid rebind even when a view of a
            // similar table was bound before.
            dtSummaryGrid.ItemsSource = null;
            dtSummaryGrid.ItemsSource = Audittable.DefaultView;
            

            // Maps each period label (column 0) to its count (column 1). A repeated label keeps
            // its first count.
            foreach (DataRow row in GetSummarizeTable(Audittable).Rows)
            {
                if (!ChartData.ContainsKey(row[0]))
                {
                    ChartData.Add(row[0], row[1]);
                }
            }

            if ((cboChartType.SelectedValue as System.Windows.Controls.ComboBoxItem).Content.ToString() == "Column Chart")

            {
                ColumnSeries series1 = new ColumnSeries();

                series1.Title = strGrp;
                series1.IndependentValueBinding = new Binding("Key");
                series1.DependentValueBinding = new Binding("Value");
                // Points are sorted by ascending count, which works because the boxed values are
                // Int32s and can be compared.
                series1.ItemsSource = ChartData.OrderBy(pair => pair.Value).ToList();
                series1.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                ChartAnalytics.Series.Add(series1);
            }
            else
            {
                BarSeries series1 = new BarSeries();

                series1.Title = strGrp;
                series1.IndependentValueBinding = new Binding("Key");
                series1.DependentValueBinding = new Binding("Value");
                series1.ItemsSource = ChartData.OrderBy(pair => pair.Value).ToList();
                series1.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                ChartAnalytics.Series.Add(series1);
            }

            // A column chart puts the period categories on the bottom axis and the counts on the
            // left. The bar branch below swaps the two, because a bar series lays its categories
            // out vertically.
            if ((cboChartType.SelectedValue as System.Windows.Controls.ComboBoxItem).Content.ToString() == "Column Chart")
            {
                ChartAnalytics.Axes.Add(new CategoryAxis
                {
                    Orientation = AxisOrientation.X,
                    Margin = new Thickness(4),
                    Location = AxisLocation.Bottom,
                    Title = "Policy" + Environment.NewLine,
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                });

                ChartAnalytics.Axes.Add(new LinearAxis
                {
                    Orientation = AxisOrientation.Y,
                    Location = AxisLocation.Left,
                    Title = "Count" + " \n",
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                    ShowGridLines = true
                });
            }
            else
            {
                ChartAnalytics.Axes.Add(new LinearAxis
                {
                    Orientation = AxisOrientation.X,
                    Location = AxisLocation.Bottom,
                    Title = "Count" + Environment.NewLine,
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                    ShowGridLines = true
                });
                ChartAnalytics.Axes.Add(new CategoryAxis
                {
                    Orientation = AxisOrientation.Y,
                    Location = AxisLocation.Left,
                    Margin = new Thickness(4),
                    Title = "Policy" + " \n",
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                });
            }
            #endregion
        }
    }
}
