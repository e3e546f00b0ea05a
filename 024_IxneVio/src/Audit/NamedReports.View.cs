using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;

namespace IxneVio.Audit
{
    /// <summary>
    /// The named reports' view, built in
    /// code into the fields the class declares: the report toolbar (period, active or inactive
    /// users, top users, summary interval, events, chart type, table or summary view, export and
    /// filter), the result grid with its chart, the summary chart and the event count and
    /// collection time. And the reload for a period picked in the toolbar.
    /// </summary>
    public partial class NamedReports : UserControl
    {
        private static T Add<T>(Panel parent, T element) where T : UIElement
        {
            parent.Children.Add(element);
            return element;
        }

        private static ComboBoxItem Item(string content)
        {
            return new ComboBoxItem { Content = content };
        }

        private void InitializeComponent()
        {
            Thickness gap = new Thickness(4, 2, 4, 2);
            totalGrid = new Grid();
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition());
            Content = totalGrid;

            grdListReports = Add(totalGrid, new Grid());
            btnListReports = new Button { Margin = gap, VerticalAlignment = VerticalAlignment.Top };
            StackPanel listText = new StackPanel { Orientation = Orientation.Horizontal };
            txtLeadingG = Add(listText, new TextBlock { Text = "<" });
            txtListReports = Add(listText, new TextBlock { Text = "Reports" });
            txtTrailingG = Add(listText, new TextBlock { Text = ">" });
            btnListReports.Content = listText;
            btnListReports.Click += btnListReports_Click;
            btnListReports.MouseEnter += btnListReports_MouseEnter;
            btnListReports.MouseLeave += btnListReports_MouseLeave;
            grdListReports.Children.Add(btnListReports);
            grdHide = Add(totalGrid, new Grid());
            grdSplit = Add(grdHide, new GridSplitter { Width = 4 });
            Grid.SetColumn(grdHide, 1);

            DockPanel main = Add(totalGrid, new DockPanel());
            Grid.SetColumn(main, 2);

            // The toolbar.
            toolbarPanel1 = new Grid();
            DockPanel.SetDock(toolbarPanel1, Dock.Top);
            main.Children.Add(toolbarPanel1);
            WrapPanel tools = Add(toolbarPanel1, new WrapPanel());
            dtrangepannel = Add(tools, new StackPanel { Orientation = Orientation.Horizontal, Margin = gap });
            namedtrange = Add(dtrangepannel, new AccessText { Text = "Date range: " });
            dtRangeValue = Add(dtrangepannel, new AccessText());
            eventPanel = Add(tools, new StackPanel { Orientation = Orientation.Horizontal, Margin = gap });
            Add(eventPanel, new TextBlock { Text = "Events of the last (days): ", VerticalAlignment = VerticalAlignment.Center });
            lstOfEvents = Add(eventPanel, new ComboBox { Width = 70 });
            foreach (string days in new[] { "1", "7", "15", "30", "60", "90", "180" })
            {
                lstOfEvents.Items.Add(Item(days));
            }
            lstOfEvents.SelectionChanged += lstOfEvents_SelectionChanged;
            activeuserpanel = Add(tools, new StackPanel { Orientation = Orientation.Horizontal, Margin = gap, Visibility = Visibility.Collapsed });
            rdbinactiveUsers = Add(activeuserpanel, new RadioButton { Content = "Inactive Users", GroupName = "ActiveUsers", Margin = gap });
            rdbactiveUsers = Add(activeuserpanel, new RadioButton { Content = "Active Users", GroupName = "ActiveUsers", Margin = gap });
            rdbinactiveUsers.Checked += rdbinactiveUsers_Checked;
            rdbactiveUsers.Checked += rdbinactiveUsers_Checked;
            topUsesPanel = Add(tools, new StackPanel { Orientation = Orientation.Horizontal, Margin = gap });
            Add(topUsesPanel, new TextBlock { Text = "Top users: ", VerticalAlignment = VerticalAlignment.Center });
            txtTopUsersCount = Add(topUsesPanel, new TextBox { Width = 40, Text = "10" });
            txtTopUsersCount.PreviewTextInput += NumberValidationTextBox;
            btnRefreshColumns1 = Add(topUsesPanel, new Button { Content = "Refresh", Margin = gap });
            btnRefreshColumns1.Click += btnRefreshColumns_Click;
            pnlSummarySettings = Add(tools, new StackPanel { Orientation = Orientation.Horizontal, Margin = gap });
            Add(pnlSummarySettings, new TextBlock { Text = "Summarize by: ", VerticalAlignment = VerticalAlignment.Center });
            drpSummarize = Add(pnlSummarySettings, new ComboBox { Width = 110 });
            drpSummarize.Items.Add(cmbItem15Min = Item("15 Minutes"));
            drpSummarize.Items.Add(cmbItem30Min = Item("30 Minutes"));
            drpSummarize.Items.Add(cmbItem60Min = Item("Hour of day"));
            drpSummarize.Items.Add(cmbItemDay = Item("Day"));
            drpSummarize.Items.Add(cmbItemDayOfWeek = Item("Day of week"));
            drpSummarize.Items.Add(cmbItemWeek = Item("Week"));
            drpSummarize.Items.Add(cmbItemMonth = Item("Month"));
            btnLoadSummarize = Add(pnlSummarySettings, new Button { Content = "Load", Margin = gap });
            btnLoadSummarize.Click += btnLoadSummarize_Click;
            cmbSelectEvents = Add(tools, new ComboBox { Width = 180, Margin = gap, IsEditable = true, IsReadOnly = true });
            cmbSelectEvents.SelectionChanged += cmbSelectEvents_SelectionChanged;
            btnSelectEvents = Add(tools, new Button { Content = "Events", Margin = gap });
            btnSelectEvents.Click += btnSelectEvents_Click;
            pnlChartType = Add(tools, new DockPanel { Margin = gap });
            drpChartType = new ComboBox { Width = 140 };
            foreach (string chart in new[] { "Stacked Column Chart", "Stacked Bar Chart", "Line Chart" })
            {
                drpChartType.Items.Add(Item(chart));
            }
            drpChartType.SelectionChanged += drpChartType_SelectionChanged;
            pnlChartType.Children.Add(drpChartType);
            btnChartType = new Button { Content = "Show Chart", Margin = gap };
            btnChartType.Click += btnChartType_Click;
            pnlChartType.Children.Add(btnChartType);
            exportPanel = Add(tools, new DockPanel { Margin = gap });
            pnlSummarizeOption = new StackPanel { Orientation = Orientation.Horizontal };
            exportPanel.Children.Add(pnlSummarizeOption);
            rdbTableView = Add(pnlSummarizeOption, new RadioButton { Content = "Table View", GroupName = "View", IsChecked = true, Margin = gap });
            rdbSummaryView = Add(pnlSummarizeOption, new RadioButton { Content = "Summary View", GroupName = "View", Margin = gap });
            rdbTableView.Checked += rdbTableView_Checked;
            rdbSummaryView.Checked += rdbTableView_Checked;
            btnExport = new Button { Content = "Export", Margin = gap };
            btnExport.Click += btnExport_Click;
            exportPanel.Children.Add(btnExport);
            Button btnFilter = new Button { Content = "Filter", Margin = gap };
            btnFilter.Click += btnFilter_Click;
            exportPanel.Children.Add(btnFilter);

            // The event count and the collection time, below the results.
            grdTableDetails = new Grid();
            DockPanel.SetDock(grdTableDetails, Dock.Bottom);
            main.Children.Add(grdTableDetails);
            DockPanel details = Add(grdTableDetails, new DockPanel());
            noOfEventsPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = gap };
            details.Children.Add(noOfEventsPanel);
            eventTitle = Add(noOfEventsPanel, new AccessText { Text = "Number of events: " });
            eventCount = Add(noOfEventsPanel, new AccessText());
            dPanel = new DockPanel { Margin = gap, HorizontalAlignment = HorizontalAlignment.Right };
            details.Children.Add(dPanel);
            collectionTimeTitle = new AccessText { Text = "Data collected: " };
            dPanel.Children.Add(collectionTimeTitle);
            dateValue = new AccessText();
            dPanel.Children.Add(dateValue);

            // The results: the table with its chart, or the summary chart.
            Grid results = Add(main, new Grid());
            grid = Add(results, new Grid());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            charttopuserReport = Add(grid, new StackPanel());
            chartNamedReports = Add(charttopuserReport, new Chart { Height = 300 });
            emptyTextBlock = Add(grid, new TextBlock { Text = "No records found", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetRow(emptyTextBlock, 1);
            lstFileActivities = Add(grid, new ListView());
            Grid.SetRow(lstFileActivities, 1);
            objFileGrid = new GridView();
            lstFileActivities.View = objFileGrid;
            grdSummary = Add(results, new Grid { Visibility = Visibility.Collapsed });
            chartSummaryReports = Add(grdSummary, new Chart());

            Loaded += UserControl_Loaded;
        }

        /// <summary>
        /// Reloads the report for the period picked in the toolbar: the events, tables and dates
        /// are the control's own (selectedEvents, selectedStartTime, selectedEndDateTime), which
        /// ShowResults reads. It runs under the status dialog's worker, so the load is handed to the
        /// control's thread.
        /// </summary>
        private void getvaluesfromdb(List<SelectedCategories> events, List<string> tables, string startTime, string endTime)
        {
            Dispatcher.Invoke(new Action(ShowResults));
        }
    }
}
