/*
 * Builds the bar charts, data grids and legend summaries on the owning control for three reports:
 * attachment size per sender, member count per group and item count per user. It also holds small
 * helpers that post load status text and copy cookies onto outgoing client web requests. Each
 * chart builder first clears the chart series, axes and grid columns. It then hides the filter
 * row, binds a sorted DataView to the grid and copies it into displayTable without bookkeeping
 * columns. Next it feeds a bar series ordered by value, sets the legend list's data context and
 * shows the last row's refresh time. The builders reach the control only through View.owner or
 * Parent.Report, so those links must be set before any Build method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Controls.DataVisualization.Charting;
using System.Data;
using System.Windows.Input;
using SPOnlineReporter;
using Microsoft.SharePoint.Client;
using System.Net;
using System.Security;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using Microsoft.Online.Administration.Automation;
using System.Windows.Controls.DataVisualization;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportThree.xaml
    /// </summary>
    public partial class ChartingReportThree : System.Windows.Controls.UserControl
    {
        private sealed partial class ChartDataHolder
        {
            /// <summary>
            /// Expects grdTable to hold "User Name", "Attachment Size(MB)", "MSession IndexID" and
            /// "Refreshed On" with at least one row, because the last step reads Rows[Count - 1]
            /// and an empty table throws there.
            /// </summary>
            public void BuildSenderSizeChart()
            {
                View.owner.reportChart.Series.Clear();
                View.owner.reportChart.Axes.Clear();
                View.owner.ReceiverDataGrid.Columns.Clear();
                View.owner.ReceiverDataGrid.ItemsSource = null;
                // The panel is collapsed and also taken out of detailGrid, so later layout code
                // cannot find it among detailGrid's children.
                View.owner.filterPanel.Visibility = System.Windows.Visibility.Collapsed;
                View.owner.detailGrid.Children.Remove(View.owner.filterPanel);

                // The grid gets two fixed columns here, unlike the group and user charts, which
                // build columns from columnNames or RebuildGridColumns.
                View.owner.ReceiverDataGrid.Columns.Add(new DataGridTextColumn { Header = "User", Width = 300, Binding = new Binding("User Name") });
                View.owner.ReceiverDataGrid.Columns.Add(new DataGridTextColumn { Header = "Attachment Size(MB)", Width = 200, Binding = new Binding("Attachment Size(MB)") });

                // DefaultView is the single view object owned by grdTable, so this Sort also
                // changes the order seen by any other code that reads grdTable.DefaultView.
                DataView ssView = grdTable.DefaultView;
                ssView.Sort = "User Name asc";
                View.owner.ReceiverDataGrid.ItemsSource = ssView;

                // ItemsSource is read back as the same sorted view, and ToTable copies its rows in
                // that order, so displayTable is a detached snapshot sorted by user name; removing
                // columns from it leaves grdTable untouched.
                System.Data.DataView view = View.owner.ReceiverDataGrid.ItemsSource as System.Data.DataView;
                View.owner.displayTable = view.ToTable();
                View.owner.displayTable.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });

                // A fresh DataView has no Sort, so the chart rows come in table order; the bar
                // order is set later by OrderBy.
                DataView ulrView = new DataView(grdTable);

                // Row 1 is collapsed to zero pixels and row 2 is fixed at 455 pixels;
                // ChartLayoutGrid must define at least three rows or the indexer throws.
                View.owner.ChartLayoutGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                View.owner.ChartLayoutGrid.RowDefinitions[2].Height = new GridLength(455, GridUnitType.Pixel);
                View.owner.ChartLayoutGrid.Children.Remove(View.owner.FilterComboBox);
                View.owner.ChartLayoutGrid.Children.Remove(View.owner.PeriodLabel);
                // The distinct copy drops only rows that match on both columns. For example, (A,
                // 2.5), (A, 2.5), (A, 1.0) becomes (A, 2.5), (A, 1.0), so a user can still appear
                // twice on the category axis.
                DataTable individualDataTable = ulrView.ToTable(true, "User Name", "Attachment Size(MB)");

                // The "as Style" cast gives null when the resource entry is not a Style, and the
                // chart then falls back to its default title look.
                View.owner.reportChart.TitleStyle = View.owner.ChartLayoutGrid.Resources["TitleStyle"] as Style;

                List<System.Collections.Generic.KeyValuePair<string, double>> list = new List<System.Collections.Generic.KeyValuePair<string, double>>();

                foreach (DataRow dr in individualDataTable.Rows)
                {
                    list.Add(new System.Collections.Generic.KeyValuePair<string, double>(dr["User Name"].ToString(), Convert.ToDouble(dr["Attachment Size(MB)"])));
                }

                // Key binds to the category (user) and Value to the bar length. OrderBy sorts
                // ascending by value and is stable, so equal sizes keep table order. ToList
                // materialises the sequence once for the series.
                System.Windows.Controls.DataVisualization.Charting.BarSeries series1 = new System.Windows.Controls.DataVisualization.Charting.BarSeries { IndependentValueBinding = new System.Windows.Data.Binding("Key"), DependentValueBinding = new System.Windows.Data.Binding("Value"), ItemsSource = list.OrderBy(a => a.Value).ToList(), LegendItemStyle = View.owner.ChartLayoutGrid.Resources["LegendItemStyle1"] as Style, DataPointStyle = View.owner.ChartLayoutGrid.Resources["BarChartDataStylePoint"] as Style };
                View.owner.reportChart.Series.Add(series1);
                View.owner.reportChart.Title = "Top Senders by Attachment Size";
                // The series is the only one in the chart because Series was cleared at the start.
                // Its own legend entries are removed so that LegendListView carries the summary
                // instead.
                View.owner.reportChart.Series.First().LegendItems.Clear();

                // Hit testing is turned off so the summary list does not react to mouse clicks or
                // selection.
                View.owner.LegendListView.IsHitTestVisible = false;
                View.owner.LegendListView.DataContext = View.owner.BuildAttachmentSizeSummary(grdTable);

                // Values go on a linear X axis and names on a category Y axis, which draws the
                // bars horizontally. Each title begins with a line break, which pushes the text
                // down one line.
                View.owner.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.LinearAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Bottom, Title = "" + Environment.NewLine + "Attachment Size(MB)", TitleStyle = View.owner.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style, ShowGridLines = true });
                View.owner.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.CategoryAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Left, Title = "" + Environment.NewLine + "User(s)", TitleStyle = View.owner.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style });

                // The time comes from the last row in table order, not sorted order.
                // Field<DateTime> throws if that cell is DBNull.
                View.owner.RefreshedLabel.Text = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
            }
        }

        /// <summary>
        /// Picks one of three status strings for the report's statusUpdate sink; Report must be set
        /// before ReportLoadStatus is called.
        /// </summary>
        private sealed class LoadStatusReporter
        {
            public ChartingReportThree Report;
            public bool doStart;

            public void ReportLoadStatus()
            {
                // doStart takes precedence, so the "checking" message shows even if a cancel has
                // been requested.
                if (doStart)
                    Report.statusUpdate.OnProcessStatusUpdate("Checking report data from last run...");
                else
                {
                    if (Report.cancelRequested)
                        Report.statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                    else
                        Report.statusUpdate.OnProcessStatusUpdate("Loading report data...");
                }
            }
        }

        /// <summary>
        /// Draws member counts per group from Report.resultTable, reached through Parent, so Parent
        /// and Parent.Report must both be assigned first.
        /// </summary>
        private sealed class GroupChartBuilder
        {
            public ChartingReportThree.LoadStatusReporter Parent;
            public string[] columnNames;

            public void BuildGroupChart()
            {
                Parent.Report.reportChart.Series.Clear();
                Parent.Report.reportChart.Axes.Clear();
                Parent.Report.ReceiverDataGrid.Columns.Clear();
                Parent.Report.ReceiverDataGrid.ItemsSource = null;
                Parent.Report.ChartLayoutGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                Parent.Report.ChartLayoutGrid.RowDefinitions[2].Height = new GridLength(455, GridUnitType.Pixel);
                Parent.Report.ChartLayoutGrid.Children.Remove(Parent.Report.FilterComboBox);
                Parent.Report.ChartLayoutGrid.Children.Remove(Parent.Report.PeriodLabel);
                Parent.Report.reportChart.TitleStyle = Parent.Report.ChartLayoutGrid.Resources["TitleStyle"] as Style;

                // This second clear finds the series already empty from the start of the method,
                // so it has no further effect.
                Parent.Report.reportChart.Series.Clear();
                // With no excluded columns, the selector and grid columns are rebuilt from
                // columnNames with every box ticked. Otherwise RebuildGridColumns lays the columns
                // out again.
                if (Parent.Report.excludedColumns.Count == 0)
                {
                    Parent.Report.ColumnSelector.Items.Clear();

                    foreach (String column in columnNames)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        CheckBox chkbox = new CheckBox();
                        // The handlers are attached before IsChecked is set to true, so
                        // ColumnCheckBox_Checked runs once for each column as it is created.
                        // Reordering these lines would skip those calls.
                        chkbox.Checked += new RoutedEventHandler(Parent.Report.ColumnCheckBox_Checked);
                        chkbox.Unchecked += new RoutedEventHandler(Parent.Report.ColumnCheckBox_Unchecked);
                        chkbox.Content = column;
                        chkbox.IsChecked = true;
                        item.Content = chkbox;
                        Parent.Report.ColumnSelector.Items.Add(item);

                        DataGridTextColumn colDGName = new DataGridTextColumn();
                        colDGName.Header = column;
                        colDGName.Binding = new Binding(column);
                        // SizeToCells sizes each column to its content, clamped between 150 and
                        // 300 pixels, so long values wrap rather than widen the grid.
                        colDGName.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        colDGName.MaxWidth = 300;
                        colDGName.MinWidth = 150;

                        // The wrapping styles apply to display cells and to edit boxes, so text
                        // stays inside the 300 pixel cap in both modes.
                        Style textStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                        textStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        colDGName.ElementStyle = textStyle;

                        Style textBoxStyle = new Style(typeof(System.Windows.Controls.TextBox));
                        textBoxStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        colDGName.EditingElementStyle = textBoxStyle;


                        Parent.Report.ReceiverDataGrid.Columns.Add(colDGName);
                    }
                }
                else
                {
                    Parent.Report.RebuildGridColumns();
                }

                // The rows are sorted by group name on the table's shared DefaultView, and
                // displayTable is copied from that order. "IsGroup Empty" is also dropped from the
                // copy, unlike the other two reports.
                DataView ssView = Parent.Report.resultTable.DefaultView;
                ssView.Sort = "Group Name asc";
                Parent.Report.ReceiverDataGrid.ItemsSource = ssView;
                System.Data.DataView view = Parent.Report.ReceiverDataGrid.ItemsSource as System.Data.DataView;
                Parent.Report.displayTable = view.ToTable();
                Parent.Report.displayTable.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On", "IsGroup Empty" });
                Parent.Report.ReceiverDataGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                List<System.Collections.Generic.KeyValuePair<string, double>> list = new List<System.Collections.Generic.KeyValuePair<string, double>>();

                foreach (DataRow dr in Parent.Report.resultTable.Rows)
                {
                    list.Add(new System.Collections.Generic.KeyValuePair<string, double>(dr["Group Name"].ToString(), Convert.ToDouble(dr["Member Count"])));
                }

                System.Windows.Controls.DataVisualization.Charting.BarSeries series1 = new System.Windows.Controls.DataVisualization.Charting.BarSeries { IndependentValueBinding = new System.Windows.Data.Binding("Key"), DependentValueBinding = new System.Windows.Data.Binding("Value"), ItemsSource = list.OrderBy(a => a.Value).ToList(), LegendItemStyle = Parent.Report.ChartLayoutGrid.Resources["LegendItemStyle1"] as Style, DataPointStyle = Parent.Report.ChartLayoutGrid.Resources["BarChartDataStylePoint"] as Style };

                Parent.Report.reportChart.Series.Add(series1);
                // The chart title is fixed text, independent of which columns are excluded.
                Parent.Report.reportChart.Title = "Top Distribution Groups by Member Count";
                Parent.Report.reportChart.Series.First().LegendItems.Clear();

                Parent.Report.LegendListView.IsHitTestVisible = false;
                Parent.Report.LegendListView.DataContext = Parent.Report.BuildGroupMemberSummary(Parent.Report.resultTable);

                Parent.Report.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.LinearAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Bottom, Title = "" + Environment.NewLine + "Member Count", TitleStyle = Parent.Report.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style, ShowGridLines = true });
                Parent.Report.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.CategoryAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Left, Title = "" + Environment.NewLine + "Groups", TitleStyle = Parent.Report.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style });

                // Like the sender chart, this needs a non-empty resultTable and a non-null
                // "Refreshed On" in its last row.
                Parent.Report.RefreshedLabel.Text = Parent.Report.resultTable.Rows[Parent.Report.resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
            }
        }

        /// <summary>
        /// Posts a per-user progress message; strUName is placed into the text as it is, and a null
        /// value gives an empty name.
        /// </summary>
        private sealed class UserCollectionStatusReporter
        {
            public string strUName;
            public ChartingReportThree Report;

            public void ReportCollectingStatus()
            {
                Report.statusUpdate.OnProcessStatusUpdate("Collecting report data for  " + strUName);
            }
        }

        /// <summary>
        /// The same three-way choice as LoadStatusReporter, kept as a separate type so that
        /// UserChartBuilder can link to it as Parent.
        /// </summary>
        private sealed class UserLoadStatusReporter
        {
            public ChartingReportThree Report;
            public bool doStart;

            public void ReportLoadStatus()
            {
                // doStart wins over cancelRequested here as well.
                if (doStart)
                    Report.statusUpdate.OnProcessStatusUpdate("Checking report data from last run...");
                else
                {
                    if (Report.cancelRequested)
                        Report.statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                    else
                        Report.statusUpdate.OnProcessStatusUpdate("Loading report data...");
                }
            }
        }

        /// <summary>
        /// Draws the number of items per user and, unlike the group chart, also removes the filter
        /// panel and shows the column selector.
        /// </summary>
        private sealed class UserChartBuilder
        {
            public ChartingReportThree.UserLoadStatusReporter Parent;
            public string[] columnNames;

            public void BuildUserChart()
            {
                Parent.Report.reportChart.Series.Clear();
                Parent.Report.reportChart.Axes.Clear();
                Parent.Report.ReceiverDataGrid.Columns.Clear();
                Parent.Report.ReceiverDataGrid.ItemsSource = null;
                Parent.Report.filterPanel.Visibility = System.Windows.Visibility.Collapsed;
                Parent.Report.detailGrid.Children.Remove(Parent.Report.filterPanel);

                Parent.Report.ChartLayoutGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                // The layout matches the other builders: filter row hidden and chart row fixed at
                // 455 pixels.
                Parent.Report.ChartLayoutGrid.RowDefinitions[2].Height = new GridLength(455, GridUnitType. Pixel);
                Parent.Report.ChartLayoutGrid.Children.Remove(Parent.Report.FilterComboBox);
                Parent.Report.ChartLayoutGrid.Children.Remove(Parent.Report.PeriodLabel);
                Parent.Report.reportChart.TitleStyle = Parent.Report.ChartLayoutGrid.Resources["TitleStyle"] as Style;

                Parent.Report.reportChart.Series.Clear();
                if (Parent.Report.excludedColumns.Count == 0)
                {
                    Parent.Report.ColumnSelector.Items.Clear();

                    foreach (String column in columnNames)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        CheckBox chkbox = new CheckBox();
                        // As in the group chart, the handlers are attached before IsChecked is
                        // set, so each new box raises Checked once.
                        chkbox.Checked += new RoutedEventHandler(Parent.Report.ColumnCheckBox_Checked);
                        chkbox.Unchecked += new RoutedEventHandler(Parent.Report.ColumnCheckBox_Unchecked);
                        chkbox.Content = column;
                        chkbox.IsChecked = true;
                        item.Content = chkbox;
                        Parent.Report.ColumnSelector.Items.Add(item);

                        DataGridTextColumn colDGName = new DataGridTextColumn();
                        colDGName.Header = column;
                        colDGName.Binding = new Binding(column);
                        colDGName.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        colDGName.MaxWidth = 300;
                        colDGName.MinWidth = 150;

                        Style textStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                        textStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        colDGName.ElementStyle = textStyle;

                        Style textBoxStyle = new Style(typeof(System.Windows.Controls.TextBox));
                        textBoxStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        colDGName.EditingElementStyle = textBoxStyle;


                        Parent.Report.ReceiverDataGrid.Columns.Add(colDGName);
                    }
                }
                else
                {
                    Parent.Report.RebuildGridColumns();
                }

                // The selector is made visible after its items are filled or left as they are, so
                // the column picker shows for this report.
                Parent.Report.ColumnSelector.Visibility = System.Windows.Visibility.Visible;

                // Sorting the shared DefaultView by user name also orders the grid and the
                // displayTable snapshot taken from it.
                DataView ulrView = Parent.Report.resultTable.DefaultView;
                ulrView.Sort = "User Name asc";
                Parent.Report.ReceiverDataGrid.ItemsSource = ulrView;
                System.Data.DataView view = Parent.Report.ReceiverDataGrid.ItemsSource as System.Data.DataView;
                Parent.Report.displayTable = view.ToTable();
                Parent.Report.displayTable.Columns.RemoveColumns(new string[] { "MSession IndexID", "Refreshed On" });
                Parent.Report.ReceiverDataGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                List<System.Collections.Generic.KeyValuePair<string, int>> list = new List<System.Collections.Generic.KeyValuePair<string, int>>();

                foreach (DataRow dr in Parent.Report.resultTable.Rows)
                {
                    // Convert.ToInt32 rounds fractional values to the nearest even number (2.5
                    // becomes 2), parses numeric strings and throws on DBNull or values outside
                    // the int range.
                    list.Add(new System.Collections.Generic.KeyValuePair<string, int>(dr["User Name"].ToString(), Convert.ToInt32(dr["Number Of Items"])));
                }

                // Values are ints here, so the linear axis gets integer data; ordering and
                // bindings match the other two charts.
                System.Windows.Controls.DataVisualization.Charting.BarSeries series1 = new System.Windows.Controls.DataVisualization.Charting.BarSeries { IndependentValueBinding = new System.Windows.Data.Binding("Key"), DependentValueBinding = new System.Windows.Data.Binding("Value"), ItemsSource = list.OrderBy(a => a.Value).ToList(), LegendItemStyle = Parent.Report.ChartLayoutGrid.Resources["LegendItemStyle1"] as Style, DataPointStyle = Parent.Report.ChartLayoutGrid.Resources["BarChartDataStylePoint"] as Style };

                Parent.Report.reportChart.Series.Add(series1);
                Parent.Report.reportChart.Title = "Top OneDrive Users";
                Parent.Report.reportChart.Series.First().LegendItems.Clear();

                Parent.Report.LegendListView.IsHitTestVisible = false;
                // The legend list receives the summary that BuildTopOneDriveUsersSummary builds
                // from the full resultTable, not from the sorted grid view.
                Parent.Report.LegendListView.DataContext = Parent.Report.BuildTopOneDriveUsersSummary(Parent.Report.resultTable);

                Parent.Report.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.LinearAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Bottom, Title = "" + Environment.NewLine + "Number Of Items", TitleStyle = Parent.Report.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style, ShowGridLines = true });
                Parent.Report.reportChart.Axes.Add(new System.Windows.Controls.DataVisualization.Charting.CategoryAxis { Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y, Location = System.Windows.Controls.DataVisualization.Charting.AxisLocation.Left, Title = "" + Environment.NewLine + "User Name", TitleStyle = Parent.Report.ChartLayoutGrid.Resources["LinearAxisXStyle"] as Style });

                // This needs at least one row and a non-null "Refreshed On" in the last row in
                // table order.
                Parent.Report.RefreshedLabel.Text = Parent.Report.resultTable.Rows[Parent.Report.resultTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
            }
        }

        /// <summary>
        /// Holds the site address that SiteCookieCopier filters cookies by.
        /// </summary>
        private sealed class SiteContext
        {
            public string url;
        }

        private sealed class SiteCookieCopier
        {
            public ChartingReportThree.SiteContext Site;
            public CookieContainer cookieContainer;

            /// <summary>
            /// A handler for a client request event. It gives each request a fresh container, so
            /// only cookies that match the site URL are sent. Proxy must be non-null, since its
            /// credentials are set without a check.
            /// </summary>
            public void CopyCookies(object sender, WebRequestEventArgs e)
            {
                e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                // GetCookies returns only the cookies whose domain and path match Site.url. new
                // Uri throws on a relative or malformed url, so Site must be set to an absolute
                // address.
                CookieCollection cookies = cookieContainer.GetCookies(new Uri(Site.url));
                foreach (Cookie cookie in cookies)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                }
            }
        }

        private sealed class CookieCollectionCopier
        {
            public ChartingReportThree.SiteContext Site;
            public CookieCollection coll;

            /// <summary>
            /// Unlike CopyCookies, this copies every cookie in coll with no URL filter, so coll
            /// must hold only cookies meant for the target site.
            /// </summary>
            public void CopyCookiesFromCollection(object sender, WebRequestEventArgs e)
            {
                // A new container replaces any existing one on each request, so cookies never
                // build up across calls.
                e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                foreach (Cookie cookie in coll)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                }
            }
        }

        /// <summary>
        /// A second holder for a site address, read through CookieHolder.Context.
        /// </summary>
        private sealed class SiteContext2
        {
            public string url;
        }

        private sealed partial class CookieHolder
        {
            /// <summary>
            /// Pairs a site address with a cookie container; both must be assigned by the code that
            /// creates the holder before either is read.
            /// </summary>
            public ChartingReportThree.SiteContext2 Context;
            public CookieContainer cookieContainer;
        }
    }
}
