/*
 * Builds the chart and summary grid for the distribution-group and DLP reports, and adds helpers
 * for date ranges, PowerShell sessions and byte sizes. GetSpecificItem clears ChartAnalytics and
 * picks a branch by strReportId. DIG3 charts the ten busiest senders, DIG2 charts row counts per
 * group, and DLP2/DLP3 chart a summary of the rows for the policy named in cbColunmSelection. A
 * shared tail then adds axes whose orientation follows cboChartType. GetIntegerVal turns the first
 * mainDateVal entry into a day count, and the runspace methods open PowerShell sessions with
 * Valuestore credentials.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public partial class DistributionGrpActivity : UserControl
    {
        /// <summary>
        /// Rebuilds ChartAnalytics from grdTable and, for DIG3 and DLP2/DLP3, fills dtSummaryGrid.
        /// A report id other than DIG3, DIG2, DLP2 or DLP3 adds no series but still gets axes, with
        /// empty titles. cboChartType must have a ComboBoxItem selected, because its Content is
        /// read with no null check.
        /// </summary>
        private void GetSpecificItem()
        {



            // Clearing both collections first keeps repeated calls from stacking old series and
            // axes on top of new ones.
            ChartAnalytics.Series.Clear();
            ChartAnalytics.Axes.Clear();

            // axisX holds the value-axis title and axisY the category-axis title; the tail decides
            // which screen axis each one labels.
            string axisX, axisY;
            axisX = string.Empty;
            axisY = string.Empty;

            if (strReportId == "DIG3")
            {
                ChartAnalytics.Width = 800;
                ChartAnalytics.Height = 600;

                // Counts rows per From value and keeps the ten largest counts, highest first. For
                // example, senders with 40, 25 and 3 rows come out in that order.
                var Temp = grdTable.AsEnumerable()
                   .GroupBy(row => new { FromAddr = row.Field<string>("From") })
                   .Select(grp => new { usrFrom = grp.Key.FromAddr, usrCount = grp.Count() })
                   .OrderByDescending(iCount => iCount.usrCount).Take(10);

                // dtTemp starts with no columns and only gets them from the first sender that has
                // Internal rows.
                DataTable dtTemp = new DataTable();
                axisX = "No. of Mail Items";
                axisY = "Group";
                foreach (var strFrom in Temp)
                {
                    Dictionary<object, object> collection = new Dictionary<object, object>();
                    // The first copy creates dtTemp with grdTable's columns, and later senders are
                    // appended into it. A sender with no Internal rows adds no rows to it.
                    if (dtTemp.Rows.Count == 0)
                    {
                        var internalRows = grdTable.AsEnumerable().Where(row => strFrom.usrFrom == row.Field<string>("From") && row.Field<string>("Type User") == "Internal").ToList();
                        if (internalRows.Count > 0)
                        {
                            dtTemp = internalRows.CopyToDataTable().Copy();
                        }
                    }
                    else
                    {
                        // The overload with a target table appends matching rows to dtTemp and
                        // accepts an empty match, so senders with no Internal rows add nothing.
                        grdTable.AsEnumerable().Where(row => strFrom.usrFrom == row.Field<string>("From") && row.Field<string>("Type User") == "Internal").CopyToDataTable(dtTemp, LoadOption.PreserveChanges);
                    }


                    // Each series adds 20 pixels along the axis the categories are spread on:
                    // height for bars, width for columns. With ten senders in a Bar Chart, the
                    // height goes from 600 to 800.
                    if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Bar Chart")
                    {
                        ChartAnalytics.Height = ChartAnalytics.Height + 20;
                    }
                    else
                    {
                        ChartAnalytics.Width = ChartAnalytics.Width + 20;
                    }

                    // Each series holds a single key/value pair, so every sender becomes its own
                    // series with its own legend entry, not one bar in a shared series.
                    collection.Add(strFrom.usrFrom, strFrom.usrCount);
                    // Any selection other than "Column Chart" falls through to a BarSeries.
                    if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Column Chart")
                    {
                        ColumnSeries series = new ColumnSeries();
                        series.Title = strFrom.usrFrom;
                        // Key and Value bind to the KeyValuePair items placed in ItemsSource.
                        series.IndependentValueBinding = new Binding("Key");
                        series.DependentValueBinding = new Binding("Value");
                        series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                        series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                        ChartAnalytics.Series.Add(series);

                    }
                    else
                    {
                        BarSeries series = new BarSeries();
                        series.Title = strFrom.usrFrom;
                        series.IndependentValueBinding = new Binding("Key");
                        series.DependentValueBinding = new Binding("Value");
                        series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                        series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                        ChartAnalytics.Series.Add(series);
                    }
                }

                // The grid is filled only while it has no source, so after the first fill, later
                // DIG3 calls leave it showing the earlier rows.
                if (dtSummaryGrid.ItemsSource == null)
                {
                    dtSummaryGrid.ItemsSource = dtTemp.DefaultView;
                }
            }
            else if (strReportId == "DIG2")
            {

                ChartAnalytics.Width = 800;
                ChartAnalytics.Height = 600;
                axisX = "No. of Mail Items";
                axisY = "Group";

                // Each distinct Group Name becomes one series. Its count rescans grdTable, so the
                // work grows with the number of groups times the number of rows.
                foreach (string strGrp in grdTable.AsEnumerable().Select(n => n.Field<string>("Group Name")).Distinct())
                {
                    Dictionary<object, object> collection = new Dictionary<object, object>();


                    if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Bar Chart")
                    {
                        ChartAnalytics.Height = ChartAnalytics.Height + 20;
                    }
                    else
                    {
                        ChartAnalytics.Width = ChartAnalytics.Width + 20;
                    }

                    // The value is the number of rows for the group. For example, three rows named
                    // "Sales" give the pair Sales=3.
                    collection.Add(strGrp, grdTable.AsEnumerable().Where(n => n.Field<string>("Group Name") == strGrp).Count());
                    if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Column Chart")
                    {
                        ColumnSeries series = new ColumnSeries();
                        series.Title = strGrp;
                        series.IndependentValueBinding = new Binding("Key");
                        series.DependentValueBinding = new Binding("Value");
                        series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                        series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                        ChartAnalytics.Series.Add(series);

                    }
                    else
                    {
                        BarSeries series = new BarSeries();
                        series.Title = strGrp;
                        series.IndependentValueBinding = new Binding("Key");
                        series.DependentValueBinding = new Binding("Value");
                        series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                        series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                        ChartAnalytics.Series.Add(series);
                    }

                }
            }
            else if (strReportId == "DLP2" || strReportId == "DLP3")
            {
                ChartAnalytics.Width = 700;
                ChartAnalytics.Height = 500;

                lblFolderName.Visibility = Visibility.Visible;
                cboFolders.Visibility = Visibility.Visible;

                stkOption.Visibility = Visibility.Visible;
                // Detaching the handler while ItemsSource is swapped stops
                // cbColunmSelection_SelectionChanged from firing in the middle of this rebuild.
                cbColunmSelection.SelectionChanged -= cbColunmSelection_SelectionChanged;
                cbColunmSelection.ItemsSource = lstUserFiller;
                cbColunmSelection.SelectionChanged += cbColunmSelection_SelectionChanged;
                Dictionary<object, object> collection = new Dictionary<object, object>();


                // The policy name comes from the combo box text. If no row matches it, an empty
                // table with the same columns is used.
                string strGrp = cbColunmSelection.Text;

                var matchedRows = grdTable.AsEnumerable().Where(n => n.Field<string>("Dlp Compliance Policy") == strGrp).ToList();
                // CopyToDataTable with no target throws on an empty sequence. The Clone fallback
                // gives a table with the same columns and no rows instead.
                var foundRow = matchedRows.Count > 0 ? matchedRows.CopyToDataTable() : grdTable.Clone();

                dtSummaryGrid.ItemsSource = null;
                dtSummaryGrid.ItemsSource = foundRow.DefaultView;

                // Only the first two columns of each summary row are used, as category and value.
                // When a first-column value repeats, the first row's value is kept.
                foreach (DataRow iRow in GetSummarizeTable(foundRow).Rows)
                {
                    if (!collection.ContainsKey(iRow[0]))
                    {
                        collection.Add(iRow[0], iRow[1]);
                    }
                }
                if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Column Chart")
                {
                    ColumnSeries series = new ColumnSeries();
                    series.Title = strGrp;
                    series.IndependentValueBinding = new Binding("Key");
                    series.DependentValueBinding = new Binding("Value");
                    // Sorting object values uses the default comparer, so every value in the
                    // collection must be of one mutually comparable type.
                    series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                    series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                    ChartAnalytics.Series.Add(series);

                }
                else
                {
                    BarSeries series = new BarSeries();
                    series.Title = strGrp;
                    series.IndependentValueBinding = new Binding("Key");
                    series.DependentValueBinding = new Binding("Value");
                    series.ItemsSource = collection.OrderBy(pair => pair.Value).ToList();
                    series.LegendItemStyle = (Style)GrdAnalytics.Resources["LegendItemStyle1"];
                    ChartAnalytics.Series.Add(series);
                }



            }
            // Column charts put categories on X and counts on Y, and bar charts swap them. The
            // added newline spaces each title away from its tick labels.
            if ((cboChartType.SelectedValue as ComboBoxItem).Content.ToString() == "Column Chart")
            {
                ChartAnalytics.Axes.Add(new CategoryAxis()
                {
                    Orientation = AxisOrientation.X,
                    Margin = new Thickness(4),
                    Location = AxisLocation.Bottom,
                    Title = System.Environment.NewLine + axisY,
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                });
                ChartAnalytics.Axes.Add(new LinearAxis()
                {
                    Orientation = AxisOrientation.Y,
                    Location = AxisLocation.Left,
                    Title = axisX + " \n",
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                    ShowGridLines = true
                });
            }
            else
            {
                ChartAnalytics.Axes.Add(new LinearAxis()
                {
                    Orientation = AxisOrientation.X,
                    Location = AxisLocation.Bottom,
                    Title = System.Environment.NewLine + axisX,
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"],
                    ShowGridLines = true
                });
                ChartAnalytics.Axes.Add(new CategoryAxis()
                {
                    Orientation = AxisOrientation.Y,
                    Location = AxisLocation.Left,
                    Margin = new Thickness(4),
                    Title = axisY + " \n",
                    TitleStyle = (Style)GrdAnalytics.Resources["LinearAxisXStyle"]
                });
            }
        }


        /// <summary>
        /// Reads only the first pair of mainDateVal. Its Value names the date filter, and its Key
        /// holds the date text that the date-based filters parse. It returns a day count, and any
        /// unmatched filter gives 0.
        /// </summary>
        private double GetIntegerVal()
        {
            double initialVal = 0;
            string sVal = mainDateVal.FirstOrDefault().Value;
            switch (sVal)
            {
                case "Yesterday":
                    initialVal = 1;
                    break;

                case "Today":
                    initialVal = 0;
                    break;

                case "On":
                    initialVal = 0;
                    break;

                // This is 6 rather than 7 because today is one of the seven days.
                case "Last 7 days":
                    initialVal = 6;
                    break;

                case "Last Week":
                    initialVal = 7; // Even on Monday should return 7 days
                    break;

                // The result is the number of days back to the culture's first weekday. For
                // example, with Monday first and today a Thursday, the loop steps back three times
                // and gives 3.
                case "This Week":
                    // Get First day of This Week and Today
                    DayOfWeek firstDay = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    DateTime now = DateTime.Today;

                    // Loop backwards until we match the first day of the week
                    while (now.DayOfWeek != firstDay)
                    {
                        // Go back one day
                        now = now.AddDays(-1);
                        initialVal++;
                    }
                    break;

                case "This Month":
                    // today starts in 1
                    initialVal = DateTime.Now.Day - 1;
                    break;

                case "Last Month":
                    // last month total days;
                    initialVal = DateTime.DaysInMonth(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month);
                    break;

                case "On or after":
                    // Convert.ToDateTime parses with the current culture and throws on text it
                    // cannot read. TimeSpan.Days drops the partial day, so 2 days 23 hours gives
                    // 2.
                    TimeSpan date = DateTime.Now - Convert.ToDateTime(mainDateVal.FirstOrDefault().Key);
                    initialVal = date.Days;
                    break;

                case "On or before":
                    // Whole days from LeastTime to the chosen date; both branches below give the
                    // same value.
                    TimeSpan fromCreationDate = Convert.ToDateTime(mainDateVal.FirstOrDefault().Key) - LeastTime;

                    if (Convert.ToDateTime(mainDateVal.FirstOrDefault().Key).Date == DateTime.Today)
                    {
                        initialVal = fromCreationDate.Days;
                    }
                    else
                    {
                        initialVal = fromCreationDate.Days;
                    }
                    break;

                case "Custom":
                    // The Key holds two dates joined by '&': the end date (after the '&') minus
                    // the start date gives the span in whole days. A Key with no '&' makes the [1]
                    // index throw.
                    TimeSpan cDate = Convert.ToDateTime(mainDateVal.FirstOrDefault().Key.Split('&')[1].Trim()) - Convert.ToDateTime(mainDateVal.FirstOrDefault().Key.Split('&')[0].Trim());
                    if (Convert.ToDateTime(mainDateVal.FirstOrDefault().Key.Split('&')[1].Trim()).Date == DateTime.Today)
                    {
                        initialVal = cDate.Days;
                    }
                    else
                    {
                        initialVal = cDate.Days;
                    }
                    break;

                default:
                    break;
            }

            return initialVal;


        }

        /// <summary>
        /// Counts how many times the weekday Week falls from startDate through toDate. For example,
        /// start on a Monday, end 10 days later, and count Wednesdays: minDays=2 and restDays=3, so
        /// the result is 1 full week + 1 = 2. The Wednesdays fall at offsets 2 and 9.
        /// </summary>
        private double findWeekCount(DateTime startDate, DateTime toDate, DayOfWeek Week)
        {
            double totalNoOfDays = (toDate - startDate).Days;
            // minDays is how many days after startDate the first Week falls, from 0 to 6; the +7
            // keeps the modulo operand non-negative.
            double minDays = (((7) + ((int)Week) - (int)startDate.DayOfWeek) % 7);
            var restDays = totalNoOfDays % 7;
            // Only whole weeks are counted; the remaining days are handled by isIncluded.
            double result = Math.Floor(totalNoOfDays / 7);
            double isIncluded = restDays >= minDays ? 1 : 0;
            return result + isIncluded;
        }



        /// <summary>
        /// Opens a remote PowerShell runspace to the Exchange Online endpoint with Basic
        /// authentication and Valuestore's credentials. It uses Internet Explorer proxy settings
        /// when getproxy() returns true. On any exception it logs the message and returns null;
        /// otherwise the caller receives an open runspace and must dispose it.
        /// </summary>
        public Runspace GetServiceRunspace()
        {
            Runspace serviceRunspace = null;
            try
            {
                SecureString SecurePassword = new SecureString();
                string passWord = Valuestore.Password;
                // PSCredential takes a SecureString, so the password is copied into one character
                // by character.
                foreach (char c in passWord)
                {
                    SecurePassword.AppendChar(c);
                }
                PSCredential credential = new PSCredential(Valuestore.UserName, SecurePassword);
                WSManConnectionInfo methodParameter = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), @"http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                methodParameter.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                {
                    methodParameter.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                methodParameter.SkipCACheck = false;
                methodParameter.SkipCNCheck = false;
                // Both timeouts are in milliseconds: 50000 is 50 seconds.
                methodParameter.OpenTimeout = 50000;
                methodParameter.OperationTimeout = 50000;
                methodParameter.SkipRevocationCheck = true;
                // Up to four connection redirections are allowed while connecting.
                methodParameter.MaximumConnectionRedirectionCount = 4;
                serviceRunspace = RunspaceFactory.CreateRunspace(methodParameter);
                serviceRunspace.Open();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetServiceRunspace", ex.Message);
                // A runspace that was created but failed to open is disposed, so a failure always
                // returns null.
                if (serviceRunspace != null)
                {
                    serviceRunspace.Dispose();
                    serviceRunspace = null;
                }
            }
            return serviceRunspace;
        }


        /// <summary>
        /// Sets up the same remote connection settings, but the runspace that is opened and
        /// returned is the local one built from the default session state with the MSOnline module
        /// imported. On an exception it logs the message and returns whatever runspace was last
        /// assigned, which can be null.
        /// </summary>
        public Runspace GetMSOnlineServiceRunspace()
        {
            Runspace serviceRunspace = null;
            try
            {
                SecureString SecurePassword = new SecureString();
                string passWord = Valuestore.Password;
                foreach (char c in passWord)
                {
                    SecurePassword.AppendChar(c);
                }
                PSCredential credential = new PSCredential(Valuestore.UserName, SecurePassword);
                WSManConnectionInfo methodParameter = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), @"http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                methodParameter.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                {
                    methodParameter.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                methodParameter.SkipCACheck = false;
                methodParameter.SkipCNCheck = false;
                methodParameter.OpenTimeout = 50000;
                methodParameter.OperationTimeout = 50000;
                methodParameter.SkipRevocationCheck = true;
                methodParameter.MaximumConnectionRedirectionCount = 4;
                serviceRunspace = RunspaceFactory.CreateRunspace(methodParameter);
                InitialSessionState initial = InitialSessionState.CreateDefault();
                initial.ImportPSModule(new[] { "MSOnline" });
                serviceRunspace = RunspaceFactory.CreateRunspace(initial);
                serviceRunspace.Open();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMSOnlineServiceRunspace", ex.Message);
            }
            return serviceRunspace;
        }

        /// <summary>
        /// Divides by 1024 while the integer value is at least 1024, moving one suffix up each
        /// time. For example, 1536 gives "1.5 KB" and 5,000,000 gives "4.77 MB". Each step divides
        /// the already-truncated integer, so the decimals come from the last step only.
        /// </summary>
        public String FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            for (i = 0; i < Suffix.Length && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }
            // "0.##" shows at most two decimals and drops trailing zeros, so 1024 gives "1 KB".
            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }
    }
}
