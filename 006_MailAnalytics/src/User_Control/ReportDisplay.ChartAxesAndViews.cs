/*
 * Builds and switches the chart and grid views of a mail report inside the report display control.
 * The date-range text picks which time groupings the selection combo offers. getValueofAnalytics
 * then selects one of them by position, so it depends on the order in which getItemsPerAnalytics
 * adds items. The summarize button and the summary option pass the shared report grid through a
 * modal output dialog, then rebuild the chart data and headers from what the grid holds. For the
 * group traffic log category, work goes instead through a status updater whose start handler
 * queues one view builder on the UI dispatcher. DayView_data is one of those builders: it pivots
 * stored traffic rows into one count column per day. Report identity is copied into the static
 * Valuestore before dialogs or filters run, because those steps read it from there.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.IO;
using MailExport;
using MailArchiver;
using System.Xml.Linq;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Sets the chart title and appends two axes chosen by ChartType and istype. Both bar chart
        /// types get horizontal bars, so Yaxis titles the bottom axis and Xaxis the left one; every
        /// other chart type puts Xaxis on the bottom category axis and Yaxis on the left linear
        /// axis. istype only adds a label style to the category axis. Existing axes are not
        /// removed, so a second call leaves four axes on the chart. Any failure, such as a missing
        /// style resource, is logged and the chart keeps whatever was set before the throw.
        /// </summary>
        void AddChartAxes(string Yaxis, string Xaxis, bool istype)
        {
            try
            {
                // Title text and style come from the report name and the report's resource
                // dictionary; a missing "TitleStyle" key makes the cast or lookup throw into the
                // catch below.
                mcChart.Title = strReportName;
                mcChart.TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["TitleStyle"];
                if (ChartType == "Bar Chart" || ChartType == "Stacked Bar Chart")
                {
                    // The value axis lies along the bottom here. The leading newline in its title
                    // adds a blank line between the axis labels and the title.
                    mcChart.Axes.Add(new BarSeriesAxis()
                    {
                        Orientation = AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = System.Environment.NewLine + Yaxis,
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });

                    // Trailing spaces and a newline in the title keep the vertical title apart
                    // from the category labels on the left.
                    mcChart.Axes.Add(new CategoryAxis()
                    {

                        Orientation = AxisOrientation.Y,
                        Location = AxisLocation.Left,
                        Title = Xaxis + "      \n",
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"],
                    });
                }
                else if (istype)
                {
                    // Only this branch applies "LinearAxisLabelStyle" to the category labels; the
                    // plain else branch below builds the same two axes without it.
                    mcChart.Axes.Add(new CategoryAxis()
                    {
                        Orientation = AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = System.Environment.NewLine + Xaxis,
                        AxisLabelStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisLabelStyle"],
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"]

                    });

                    mcChart.Axes.Add(new LinearAxis()
                    {
                        Orientation = AxisOrientation.Y,
                        Location = AxisLocation.Left,
                        Title = Yaxis + "  \n",
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });
                }
                else
                {
                    mcChart.Axes.Add(new CategoryAxis()
                    {
                        Orientation = AxisOrientation.X,
                        Location = AxisLocation.Bottom,
                        Title = System.Environment.NewLine + Xaxis,
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"]
                    });

                    mcChart.Axes.Add(new LinearAxis()
                    {
                        Orientation = AxisOrientation.Y,
                        Location = AxisLocation.Left,
                        Title = Yaxis + "  \n",
                        TitleStyle = (System.Windows.Style)MailAnalyticsReport.Resources["LinearAxisXStyle"],
                        ShowGridLines = true
                    });
                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddChartAxes", e.Message);
            }
        }
        /// <summary>
        /// Rebuilds the time-grouping choices for the current date range, then restores the saved
        /// grouping. Items are cleared first, so a range text that matches no case (or "anytime")
        /// leaves the combo empty. Comparison uses the lowercased range text: "Last Month" matches
        /// "last month" and yields level 3. Any exception is swallowed without logging.
        /// </summary>
        void getAnalyticsby()
        {
            try
            {
                ChartSelectionCombo.Items.Clear();
                switch (StrDateRangeFormat.ToLower())
                {
                    case "anytime":
                        // "anytime" offers no grouping at all, so the whole selection panel is
                        // hidden. No case here makes the panel visible again.
                        ChartSelectionPanel.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "today":
                    case "yesterday":
                    case "on":
                        getItemsPerAnalytics(1);
                        break;
                    case "last 7 days":
                    case "last week":
                    case "this week":
                    case "on or after":
                    case "on or before":
                        getItemsPerAnalytics(2);
                        break;
                    case "last month":
                    case "this month":
                    case "between":
                        getItemsPerAnalytics(3);
                        break;
                }
                // Runs after the combo is filled because the saved value is matched by item
                // position, not by text.
                getValueofAnalytics(this.StrTimeRangeValues);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Adds the grouping options for level a. Level 1 offers None and Hour of day. Level 2 adds
        /// Day of week and Day. Level 3 adds the same four, then Week for ordinary categories and
        /// Month for "lstResourceMailbox"; "group_traffic_logs" gets neither. Any other value of a
        /// adds nothing. Positions 0 to 3 stay the same at every level, and getValueofAnalytics
        /// relies on that.
        /// </summary>
        void getItemsPerAnalytics(int a)
        {
            if (a == 1)
            {
                ChartSelectionCombo.Items.Add("None");
                ChartSelectionCombo.Items.Add("Hour of day");
            }
            else if (a == 2)
            {
                ChartSelectionCombo.Items.Add("None");
                ChartSelectionCombo.Items.Add("Hour of day");
                ChartSelectionCombo.Items.Add("Day of week");
                ChartSelectionCombo.Items.Add("Day");
            }
            else if (a == 3)
            {
                ChartSelectionCombo.Items.Add("None");
                ChartSelectionCombo.Items.Add("Hour of day");
                ChartSelectionCombo.Items.Add("Day of week");
                ChartSelectionCombo.Items.Add("Day");
                // Three outcomes for level 3: group traffic logs stop at four items, resource
                // mailboxes get Month as item 4, and every other category gets Week as item 4.
                if (strReportCategory != "group_traffic_logs" && strReportCategory != "lstResourceMailbox")
                {
                    ChartSelectionCombo.Items.Add("Week");
                }
                else if (strReportCategory == "lstResourceMailbox")
                {
                    ChartSelectionCombo.Items.Add("Month");
                }
            }
        }
        /// <summary>
        /// Selects the combo item whose position matches item, ignoring case: "Day" gives index 3
        /// and "WEEK" gives 4. Null, empty, "none" and any unknown text, including "month", select
        /// index 0. Index 4 is whatever getItemsPerAnalytics placed fifth, which is Month for
        /// resource mailboxes. Exceptions are swallowed silently.
        /// </summary>
        void getValueofAnalytics(string item)
        {
            try
            {
                if (!String.IsNullOrEmpty(item))
                {
                    if (item.ToLower() == "hour of day")
                    {
                        ChartSelectionCombo.SelectedIndex = 1;
                    }
                    else if (item.ToLower() == "day of week")
                    {
                        ChartSelectionCombo.SelectedIndex = 2;
                    }
                    else if (item.ToLower() == "day")
                    {
                        ChartSelectionCombo.SelectedIndex = 3;
                    }
                    else if (item.ToLower() == "week")
                    {
                        ChartSelectionCombo.SelectedIndex = 4;
                    }
                    else
                    {
                        ChartSelectionCombo.SelectedIndex = 0;
                    }
                }
                else
                {
                    ChartSelectionCombo.SelectedIndex = 0;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Turns an hour code into a one-hour label. "Hn" covers hour n-1, so "H1" gives "00:00 to
        /// 00:59" and "H13" gives "12:00 to 12:59". Codes outside H1 to H24, and null, return an
        /// empty string. The match is exact and case-sensitive, so "h1" also gives an empty string.
        /// </summary>
        string GetColumnName(string celltext)
        {
            string sTime = string.Empty;
            try
            {
                switch (celltext)
                {
                    case "H1":
                        sTime = "00:00 to 00:59";
                        break;
                    case "H2":
                        sTime = "01:00 to 01:59";
                        break;
                    case "H3":
                        sTime = "02:00 to 02:59";
                        break;
                    case "H4":
                        sTime = "03:00 to 03:59";
                        break;
                    case "H5":
                        sTime = "04:00 to 04:59";
                        break;
                    case "H6":
                        sTime = "05:00 to 05:59";
                        break;
                    case "H7":
                        sTime = "06:00 to 06:59";
                        break;
                    case "H8":
                        sTime = "07:00 to 07:59";
                        break;
                    case "H9":
                        sTime = "08:00 to 08:59";
                        break;
                    case "H10":
                        sTime = "09:00 to 09:59";
                        break;
                    case "H11":
                        sTime = "10:00 to 10:59";
                        break;
                    case "H12":
                        sTime = "11:00 to 11:59";
                        break;
                    case "H13":
                        sTime = "12:00 to 12:59";
                        break;
                    case "H14":
                        sTime = "13:00 to 13:59";
                        break;
                    case "H15":
                        sTime = "14:00 to 14:59";
                        break;
                    case "H16":
                        sTime = "15:00 to 15:59";
                        break;
                    case "H17":
                        sTime = "16:00 to 16:59";
                        break;
                    case "H18":
                        sTime = "17:00 to 17:59";
                        break;
                    case "H19":
                        sTime = "18:00 to 18:59";
                        break;
                    case "H20":
                        sTime = "19:00 to 19:59";
                        break;
                    case "H21":
                        sTime = "20:00 to 20:59";
                        break;
                    case "H22":
                        sTime = "21:00 to 21:59";
                        break;
                    case "H23":
                        sTime = "22:00 to 22:59";
                        break;
                    case "H24":
                        sTime = "23:00 to 23:59";
                        break;
                    default:
                        sTime = "";
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "GetColumnName", ex.Message);
            }

            return sTime;
        }

        /// <summary>
        /// Grows the chart along its category direction in proportion to the data. Bar Chart height
        /// is row * col * 40, so 3 rows by 5 columns gives 600. Column Chart width uses the same
        /// formula, but a single row counts as two: 1 by 4 gives 320, not 160. Both stacked types
        /// scale only by col, so 5 columns gives 400. Any other ChartType leaves the size
        /// unchanged.
        /// </summary>
        void ChangeChartSize(int row, int col)
        {
            if (ChartType == "Bar Chart")
            {
                mcChart.Height = row * (col * 40);
            }
            else if (ChartType == "Column Chart")
            {
                // Changes only the local copy of row, so the caller's value is unaffected.
                if (row == 1)
                    row++;
                mcChart.Width = row * (col * 40);
            }
            else if (ChartType == "Stacked Bar Chart")
            {
                mcChart.Height = col * 80;
            }
            else if (ChartType == "Stacked Column Chart")
            {
                mcChart.Width = col * 80;
            }
        }

        private void cmb_Analytics_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies this report's category, id and name into the shared store before ClearFilter
        /// runs, because code elsewhere reads them from Valuestore.
        /// </summary>
        private void btnClearFilter_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Valuestore.ReportCategory = strReportCategory;
            Valuestore.ReportId = strReportId;
            Valuestore.ReportName = strReportName;
            ClearFilter();
        }

        private void cmbPageNumber_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the detail grid and its header and hides the chart. The chart toolbar uses Hidden
        /// rather than Collapsed, so it keeps its layout space. The bold weight moves from
        /// BtnOverview to OverView; rdbChart_Checked does the exact reverse.
        /// </summary>
        private void rdbDetail_Checked(object sender, RoutedEventArgs e)
        {
            DetailViewPanel.Visibility = System.Windows.Visibility.Visible;
            dockChart.Visibility = System.Windows.Visibility.Collapsed;
            DetailHeaderPanel.Visibility = System.Windows.Visibility.Visible;
            ChartToolbarPanel.Visibility = System.Windows.Visibility.Hidden;
            BtnOverview.FontWeight = System.Windows.FontWeights.Normal;
            OverView.FontWeight = System.Windows.FontWeights.Bold;
        }

        /// <summary>
        /// Mirror of rdbDetail_Checked: the chart becomes visible and the detail header is Hidden,
        /// so it keeps its row height while the chart shows.
        /// </summary>
        private void rdbChart_Checked(object sender, RoutedEventArgs e)
        {
            DetailViewPanel.Visibility = System.Windows.Visibility.Collapsed;
            dockChart.Visibility = System.Windows.Visibility.Visible;
            DetailHeaderPanel.Visibility = System.Windows.Visibility.Hidden;
            ChartToolbarPanel.Visibility = System.Windows.Visibility.Visible;
            BtnOverview.FontWeight = System.Windows.FontWeights.Bold;
            OverView.FontWeight = System.Windows.FontWeights.Normal;
        }

        /// <summary>
        /// Re-summarizes the report by the time grouping chosen in the combo. The report identity,
        /// recipients and chosen grouping go into Valuestore first, and the combo text is kept in
        /// StrTimeRangeValues for later restores. Every category except "group_traffic_logs" runs
        /// the modal output dialog on the shared grid and then rebuilds the chart from it. Group
        /// traffic logs go through the status updater instead. Any exception is logged and the view
        /// stays as it was at the throw.
        /// </summary>
        private void btnSummarizebyTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Valuestore.ReportCategory = strReportCategory;
                Valuestore.ReportId = strReportId;
                Valuestore.ReportName = strReportName;
                Valuestore.RecipientCollection = RecipientCollection;
                this.StrTimeRangeValues = ChartSelectionCombo.Text;
                Valuestore.strAnalyticsTimeValue = this.StrTimeRangeValues;
                if (strReportCategory != "group_traffic_logs")
                {
                    // The dialog is given this control's grid and the current Summary/Details
                    // mode. ShowDialog blocks until it closes, so the lines below read the grid as
                    // the dialog left it.
                    FrmOutputDisplay ds = new FrmOutputDisplay();
                    ds.dgvExchangeReports = this.dgvExchangeReports;
                    ds.TrafficView = this.reportType;
                    ds.ShowDialog();

                    // If the grid's source is not a DataView, dv is null and the next line throws
                    // into the outer catch.
                    DataView dv = (dgvExchangeReports.ItemsSource as DataView);
                    loadcolumnsincombo(dv.Table);
                    // Takes a snapshot of the grid's current view as a separate table for the
                    // chart, so later grid changes do not alter the chart data.
                    dtChartTable = dv.Table.DefaultView.ToTable();
                    ChartHeader.Visibility = Visibility.Visible;
                    // Only "anytime" is shown without a value in brackets. For example "Last week"
                    // with value "x" displays as "Last week (x)".
                    if (this.StrDateRangeFormat.ToLower() == "anytime")
                    {
                        strSelectionDate.Content = string.Format("{0}", this.StrDateRangeFormat);
                    }
                    else
                    {
                        strSelectionDate.Content = string.Format("{0} ({1})", this.StrDateRangeFormat, this.StrDateRangeValue);
                    }

                    // Resource mailbox reports can be dated by event start, end or creation. Any
                    // stored choice other than Start or End, including null, is labelled as the
                    // created date.
                    if (strReportCategory == "lstResourceMailbox")
                    {
                        switch (Valuestore.RoomEventSelectedDate)
                        {
                            case "Start":
                                roomEventSelectionLabel.Content = "Event Start Date:";
                                break;
                            case "End":
                                roomEventSelectionLabel.Content = "Event End Date:";
                                break;
                            default:
                                roomEventSelectionLabel.Content = "Event Created Date:";
                                break;
                        }
                    }
                    else
                    {
                        roomEventSelectionLabel.Content = "Selected Date:";
                    }

                    // The handler is detached while the index is reset to 0, so this programmatic
                    // change does not raise it, and reattached afterwards.
                    ChartTypeDisplay.SelectionChanged -= cmbPageNumber_SelectionChanged;
                    ChartTypeDisplay.SelectedIndex = 0;
                    ChartTypeDisplay.SelectionChanged += cmbPageNumber_SelectionChanged;

                    grdChartView.Visibility = System.Windows.Visibility.Collapsed;
                    // Raises Click on both buttons as if the user clicked them, so their handlers
                    // run before the chart data loads. rdbSummary_Checked does the same steps in
                    // the other order.
                    BtnOverview.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    OverView.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    LoadAnalyticsChartData();
                    MailAnalyticsReport.Visibility = System.Windows.Visibility.Visible;
                    LoadEmptyPanel();
                    ds.Dispose();
                }
                else
                {
                    // A new updater is created on each click. ProcessStart receives ChartSelectionCombo.Text as
                    // its process name.
                    MyStatusDialog = new Pelvera.Office.Application.UI.ProcessStatusUpdater(false);
                    // The subscription must be in place before StartProcess, because
                    // ProcessStatus_ProcessStart is what queues the view builder.
                    MyStatusDialog.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                    MyStatusDialog.StartProcess(null, ChartSelectionCombo.Text, null);
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "btnSummarizebyTime_Click", ex.Message);
            }
        }

        private void btnSaveAnalyticsReport_Click(object sender, EventArgs e)
        {
            
        }

        private void cmbRows_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Saves the chart as an image file. The report identity is published to Valuestore first.
        /// Whatever filter or extension is chosen, the bytes written are always PNG. Render or
        /// write failures are logged and shown in an error box. Failures outside that, such as the
        /// dialog itself failing, are only logged. Cancelling the dialog writes nothing.
        /// </summary>
        private void btnSaveChart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Valuestore.ReportCategory = strReportCategory;
                Valuestore.ReportId = strReportId;
                Valuestore.ReportName = strReportName;
                SaveFileDialog browseDialog = new SaveFileDialog();
                browseDialog.OverwritePrompt = true;
                browseDialog.Filter = "JPEG Image Files (*.JPG)|*.JPG"
                                     + "|PNG Image Files (*.PNG)|*.PNG"
                                     + "|Bitmap Image Files (*.BMP)|*.BMP"
                                     + "|GIF Image Files (*.GIF)|*.GIF"
                                     + "|TIFF Image Files (*.TIF;*.TIFF)|*.TIF;*.TIFF"
                                     + "|All Files (*.*)|*.*";

                DialogResult result = browseDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    string file = browseDialog.FileName;
                    try
                    {
                        // The bitmap is 250 pixels larger than the chart in each direction at 96
                        // DPI. A 600 by 400 chart gives an 850 by 650 image. The extra area stays
                        // transparent where the chart draws nothing.
                        RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)(mcChart.ActualWidth) + 250, (int)(mcChart.ActualHeight) + 250, 96, 96, PixelFormats.Default);
                        bmpCopied.Render(this.mcChart);

                        // FileMode.Create replaces an existing file. The dialog's OverwritePrompt
                        // has already asked the user before that happens.
                        using (FileStream stm = new FileStream(file, FileMode.Create))
                        {
                            //Use png encoder for our data
                            var encoder = new PngBitmapEncoder();
                            // push the rendered bitmap to it
                            encoder.Frames.Add(BitmapFrame.Create(bmpCopied));
                            // save the data to the stream
                            encoder.Save(stm);
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "btnSaveChart_Click", ex.Message);
                        System.Windows.MessageBox.Show(ex.Message, "Save Chart", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "btnSaveChart_Click", ex.Message);
            }
        }

        /// <summary>
        /// Maps a stored date choice to a column caption. "Start" and "End" get their own captions.
        /// Anything else, including null (a null switch value goes to default), gives "Created
        /// Date".
        /// </summary>
        string GetDateTimeFormat(string a)
        {
            switch (a)
            {
                case "Start":
                    return "Start Date";
                case "End":
                    return "End Date";
                default:
                    return "Created Date";
            }

        }

        /// <summary>
        /// Rebuilds the grid and chart whenever the summary option changes. It reruns the output
        /// dialog in Summary or Details mode, then refreshes the grouping combo, headers and chart.
        /// Unlike btnSummarizebyTime_Click, it runs for every category, including group traffic
        /// logs. It also loads chart data before raising the button clicks. Errors are logged and
        /// leave the view partly updated.
        /// </summary>
        private void rdbSummary_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so only an explicit true selects Summary; false or
                // null both select Details.
                if (rdbSummary.IsChecked == true)
                {
                    reportType = "Summary";
                }
                else
                {
                    reportType = "Details";
                }
                // Existing grid columns are cleared before the dialog gets the grid, so columns
                // from the previous mode are not carried over.
                dgvExchangeReports.Columns.Clear();
                FrmOutputDisplay ds = new FrmOutputDisplay();
                ds.dgvExchangeReports = this.dgvExchangeReports;
                ds.TrafficView = this.reportType;
                ds.ShowDialog();

                DataView dv = (dgvExchangeReports.ItemsSource as DataView);
                loadcolumnsincombo(dv.Table);
                // Called after the dialog, so the grouping choices and restored selection reflect
                // the current date range. It runs before the snapshot below.
                getAnalyticsby();
                dtChartTable = dv.Table.DefaultView.ToTable();
                ChartHeader.Visibility = Visibility.Visible;
                if (this.StrDateRangeFormat.ToLower() == "anytime")
                {
                    strSelectionDate.Content = string.Format("{0}", this.StrDateRangeFormat);
                    // Collapses the panel a second time; getAnalyticsby already did this for
                    // "anytime". Other ranges leave the panel's visibility as it was.
                    ChartSelectionPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    strSelectionDate.Content = string.Format("{0} ({1})", this.StrDateRangeFormat, this.StrDateRangeValue);
                }

                if (strReportCategory == "lstResourceMailbox")
                {
                    switch (Valuestore.RoomEventSelectedDate)
                    {
                        case "Start":
                            roomEventSelectionLabel.Content = "Event Start Date:";
                            break;
                        case "End":
                            roomEventSelectionLabel.Content = "Event End Date:";
                            break;
                        default:
                            roomEventSelectionLabel.Content = "Event Created Date:";
                            break;
                    }
                }
                else
                {
                    roomEventSelectionLabel.Content = "Selected Date:";
                }

                ChartTypeDisplay.SelectionChanged -= cmbPageNumber_SelectionChanged;
                ChartTypeDisplay.SelectedIndex = 0;
                ChartTypeDisplay.SelectionChanged += cmbPageNumber_SelectionChanged;

                grdChartView.Visibility = System.Windows.Visibility.Collapsed;
                LoadAnalyticsChartData();
                BtnOverview.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                OverView.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                MailAnalyticsReport.Visibility = System.Windows.Visibility.Visible;
                LoadEmptyPanel();
                ds.Dispose();
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "rdbSummary_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Runs when the status updater starts. It sets up an indeterminate, cancellable progress
        /// display, then queues the view builder named by the process name. The name is the
        /// grouping text passed to StartProcess. BeginInvoke only queues the work on the control's
        /// dispatcher, so the builder runs later on the UI thread, where it may touch the grid.
        /// "Summary" and "None" share one builder. "Week", "Month" and any other name match no
        /// case, so nothing is queued. Both catch blocks log under the same method name.
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                MyStatusDialog.ShowProgressBar = true;
                MyStatusDialog.CanCancel = true;
                MyStatusDialog.MarqueeStyle = true;
                try
                {
                    switch (e.ProcessName)
                    {
                        case "Summary":
                        case "None":
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                GetSummaryView();
                            }), null);
                            break;
                        case "Hour of day":
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                GetHourOfDayView();
                            }), null);
                            break;
                        case "Day of week":
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                GetDayOfWeekView();
                            }), null);
                            break;
                        case "Day":
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                DayView_data();
                            }), null);
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "ProcessStatus_ProcessStart", ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "ProcessStatus_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// Builds the per-day view for group traffic. It loads the traffic rows stored for the last
        /// update time, counts mail per group, mailbox and message type for each day of the
        /// selected range, and shows the result in the grid. Rows are copied into a typed table
        /// first so that dates can be compared as DateTime values. Any failure before the grid is
        /// rebuilt is logged under "GetDayView", and the grid keeps its previous content.
        /// </summary>
        void DayView_data()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string dsbName = string.Empty;
                string dsName = string.Empty;
                string dsPassword = string.Empty;
                short dbType = 0;
                short overWriteData = 0;
                string tenantName = Valuestore.TenantName;
                // The settings file sits in a fixed subfolder of the log folder and is read for
                // the current tenant. The returned object is the open connection, whose concrete
                // type depends on the database type.
                string settingsFile = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                object cstr = ds.GetSqlServerSettingsFromXML(settingsFile, ref dbType, ref dsbName, ref dsName, ref dsPassword, ref overWriteData, tenantName);
                DataTable dt = new DataTable();
                dt.Columns.Add("Group Name");
                dt.Columns.Add("Mailbox Name");
                dt.Columns.Add("Received Date", typeof(DateTime));
                dt.Columns.Add("Sender Address");
                dt.Columns.Add("Recipient Address");
                dt.Columns.Add("Subject");
                dt.Columns.Add("Message Type");

                // Stays empty if Valuestore.DBType is neither SQLite nor Microsoft SQL. The result
                // is then a grid with headers and no rows.
                DataTable setname = new DataTable();

                if (Valuestore.DBType == Database_Type.SQLite)
                {
                    System.Data.SQLite.SQLiteConnection sqlite = (System.Data.SQLite.SQLiteConnection)cstr;
                    // Selects by exact match on CurrentDate. CommandTimeout 0 lets the query run
                    // with no time limit.
                    System.Data.SQLite.SQLiteCommand sqliteCommand = new System.Data.SQLite.SQLiteCommand("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = @CurrentDate", sqlite) { CommandTimeout = 0 };
                    // lastupdatedate is formatted to the same text layout used when matching the CurrentDate
                    // column.
                    sqliteCommand.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                    var sda1 = new System.Data.SQLite.SQLiteDataAdapter(sqliteCommand);
                    sda1.Fill(setname);
                    if (setname.Rows.Count > 0)
                    {
                        foreach (DataRow dr in setname.Rows)
                        {
                            DataRow newdr = dt.NewRow();

                            newdr["Group Name"] = dr[0].ToString();
                            newdr["Mailbox Name"] = dr[1].ToString();
                            // DateTime.Parse reads the stored text in the current culture. Text it
                            // cannot parse throws, and the whole view build ends in the outer
                            // catch.
                            newdr["Received Date"] = DateTime.Parse(dr[2].ToString());
                            newdr["Sender Address"] = dr[3].ToString();
                            newdr["Recipient Address"] = dr[4].ToString();
                            newdr["Subject"] = dr[5].ToString();
                            newdr["Message Type"] = dr[6].ToString();
                            dt.Rows.Add(newdr);
                            // Accepting changes after each add marks every copied row as
                            // unchanged; the table is only read afterwards.
                            dt.AcceptChanges();
                        }
                    }

                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    System.Data.SqlClient.SqlConnection sqlconnection = (System.Data.SqlClient.SqlConnection)cstr;
                    // Same query and parameter as the SQLite branch, so both stores fill setname
                    // with the same seven columns in the same order.
                    System.Data.SqlClient.SqlCommand sqlCommand = new System.Data.SqlClient.SqlCommand("SELECT [GroupName], [MailboxName], [Received Date], [SenderAddress], [RecipientAddress], [Subject], [MessageType] FROM [GroupTrafficData] where [CurrentDate] = @CurrentDate", sqlconnection) { CommandTimeout = 0 };
                    sqlCommand.Parameters.AddWithValue("@CurrentDate", lastupdatedate.ToString("yyyy-MM-dd HH:mm:ss"));
                    System.Data.SqlClient.SqlDataAdapter sda1 = new System.Data.SqlClient.SqlDataAdapter(sqlCommand);
                    sda1.Fill(setname);
                    if (setname.Rows.Count > 0)
                    {
                        foreach (DataRow dr in setname.Rows)
                        {
                            DataRow newdr = dt.NewRow();
                            newdr["Group Name"] = dr[0].ToString();
                            newdr["Mailbox Name"] = dr[1].ToString();
                            newdr["Received Date"] = DateTime.Parse(dr[2].ToString());
                            newdr["Sender Address"] = dr[3].ToString();
                            newdr["Recipient Address"] = dr[4].ToString();
                            newdr["Subject"] = dr[5].ToString();
                            newdr["Message Type"] = dr[6].ToString();
                            dt.Rows.Add(newdr);
                            dt.AcceptChanges();
                        }
                    }

                }

                // Placeholders only; GetSelectedDateTime overwrites both with the bounds of the
                // selected range.
                DateTime daystartTime = DateTime.Now;
                DateTime dayenddTime = DateTime.Now;

                GetSelectedDateTime(ref daystartTime, ref dayenddTime);

                DataTable outPut = new DataTable();


                // Each distinct (group, mailbox, message type) becomes one output row. A mailbox
                // with two message types therefore appears twice.
                var query1 = (from myRow in dt.AsEnumerable() select new { GroupName = myRow.Field<string>("Group Name"), MailboxName = myRow.Field<string>("Mailbox Name"), MsgType = myRow.Field<string>("Message Type") }).Distinct();

                outPut.Columns.Add("Group Name", typeof(string));
                outPut.Columns.Add("Mailbox Name", typeof(string));

                // Adds one numeric column per day, named by its short date. Stepping is by whole
                // days from the start value with its time of day kept. For example, a start of day
                // 1 at 10:00 and an end of day 3 at 09:00 give only two columns, because day 3 at
                // 10:00 is after the end.
                for (DateTime date = daystartTime; date <= dayenddTime; date = date.AddDays(1))
                {
                    outPut.Columns.Add(date.ToShortDateString(), typeof(double));
                }
                // Mail Count and Message Type come after the day columns, so the day columns
                // always run from the third position onward.
                outPut.Columns.Add("Mail Count", typeof(int));
                outPut.Columns.Add("Message Type", typeof(string));

                // With no distinct rows, the output keeps its columns but has no rows; the grid
                // below is still shown and the no-records panel stays hidden.
                if (query1.ToList().Count > 0)
                {
                    foreach (var row in query1)
                    {
                        DataRow d1 = outPut.NewRow();
                        d1[0] = row.GroupName;
                        d1[1] = row.MailboxName;
                        int mailCount = 0;

                        for (DateTime date = daystartTime; date <= dayenddTime; date = date.AddDays(1))
                        {
                            int cc = 0;
                            // Days are compared as dd-MM-yyyy text, so time of day is ignored. A
                            // mail at 23:59 on a day counts for that day only. This rescans every
                            // copied row for each output row and day.
                            cc = dt.Rows.Cast<DataRow>().Where(r1 => r1.Field<string>("Group Name") == row.GroupName && r1.Field<string>("Mailbox Name") == row.MailboxName && r1.Field<DateTime>("Received Date").ToString("dd-MM-yyyy") == date.ToString("dd-MM-yyyy") && r1.Field<string>("Message Type") == row.MsgType).Count();
                            // The day count goes into the column named by the same short-date text
                            // used when the columns were created. The mail count is the sum over
                            // all days in the range.
                            d1[date.ToShortDateString()] = cc;
                            mailCount = mailCount + cc;
                        }
                        d1["Mail Count"] = mailCount;
                        d1["Message Type"] = row.MsgType;
                        outPut.Rows.Add(d1);
                    }
                }

                dgvExchangeReports.Visibility = System.Windows.Visibility.Visible;
                NoRecordsPanel.Visibility = System.Windows.Visibility.Collapsed;

                btnExportReport.IsEnabled = true;
                btnEmailReport.IsEnabled = true;

                dgvExchangeReports.Columns.Clear();
                // One wrapping text column per output column. Width follows the cell content
                // within 100 to 300 pixels, and edit mode wraps too. A failing column is logged
                // and skipped, and the remaining columns are still added.
                foreach (DataColumn dc in outPut.Columns)
                {
                    try
                    {
                        DataGridTextColumn dgColumn = new DataGridTextColumn();
                        dgColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dgColumn.MaxWidth = 300;
                        dgColumn.MinWidth = 100;


                        System.Windows.Style el = new System.Windows.Style(typeof(System.Windows.Controls.TextBlock));
                        el.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                        dgColumn.ElementStyle = el;

                        System.Windows.Style tx = new System.Windows.Style(typeof(System.Windows.Controls.TextBox));
                        tx.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                        dgColumn.EditingElementStyle = tx;

                        // The bracketed path indexes each row view by column name. Names with
                        // spaces or date separators still bind this way.
                        dgColumn.Binding = new System.Windows.Data.Binding("[" + dc.ColumnName + "]");

                        string headerText = dc.ColumnName;
                        dgColumn.Header = headerText;
                        dgvExchangeReports.Columns.Add(dgColumn);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "GetDayView", ex.Message);
                    }
                }
                // The source is set after the columns are built, so the grid shows only these
                // explicit columns in the output table's order.
                dgvExchangeReports.ItemsSource = outPut.DefaultView;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ReportDisplay.ModuleName, "GetDayView", ex.Message);
            }
        }


    }
}
