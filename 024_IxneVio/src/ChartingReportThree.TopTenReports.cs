using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;
using MailSuite.Support;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Label = System.Windows.Controls.Label;

namespace IxneVio
{
    /// <summary>
    /// The third dashboard's shared members: the controls its view builds in code
    /// (InitializeComponent), the load state its chart builders share, the empty report, the
    /// column choice, and the top distribution groups and top OneDrive users.
    /// </summary>
    public partial class ChartingReportThree : UserControl
    {
        private Grid ChartLayoutGrid;
        private Grid contentGrid;
        private Grid detailGrid;
        private Button exportButton;
        private Button emailButton;
        private Button exportButton2;
        private Button applyButton;
        private TextBlock headerText;
        private TextBlock RefreshedLabel;
        private TextBlock captionText;
        private Label PeriodLabel;
        private Label dateLabel;
        private Label columnsLabel;
        private ComboBox FilterComboBox;
        private ComboBox ColumnSelector;
        private Chart reportChart;
        private StackPanel chartPanel;
        private StackPanel filterPanel;
        private StackPanel buttonPanel;
        private ListView LegendListView;
        private DataGrid ReceiverDataGrid;

        private const string GroupTable = "GetDistributionGroup_tbl";
        private const string OneDriveTable = "GetTopOneDriveUsers_tbl";

        /// <summary>The load state of one chart: whether it starts the load, and the dashboard it draws in.</summary>
        private sealed class ChartingReportView
        {
            public bool doStart;
            public ChartingReportThree owner;

            public void UpdateStatusMessage()
            {
                if (doStart)
                    owner.statusUpdate.OnProcessStatusUpdate("Checking report data from last run...");
                else if (owner.cancelRequested)
                    owner.statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                else
                    owner.statusUpdate.OnProcessStatusUpdate("Loading report data...");
            }
        }

        private sealed partial class ChartDataHolder
        {
            public ChartingReportView View;
            public DataTable grdTable;
        }

        /// <summary>The report shows that there are no records (no rows collected, or none in the last session).</summary>
        private void NodataPanel()
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    reportChart.Visibility = Visibility.Collapsed;
                    chartPanel.Visibility = Visibility.Collapsed;
                    ReceiverDataGrid.Visibility = Visibility.Collapsed;
                    filterPanel.Visibility = Visibility.Collapsed;
                    buttonPanel.Visibility = Visibility.Collapsed;
                    exportButton.IsEnabled = false;
                    emailButton.IsEnabled = false;
                    contentGrid.Visibility = Visibility.Visible;
                    dateLabel.Visibility = Visibility.Visible;
                    dateLabel.Content = "No records to display";
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "NodataPanel", ex.Message);
            }
        }

        /// <summary>A cancelled collection leaves the report as it was before it.</summary>
        private void CancelAction()
        {
            HideLoadingPanel();
        }

        /// <summary>A column ticked in the column choice is shown again (RebuildGridColumns reads the ticks).</summary>
        private void ColumnCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            excludedColumns.Remove(((CheckBox)sender).Content.ToString());
        }

        private void ColumnCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string column = ((CheckBox)sender).Content.ToString();
            if (!excludedColumns.Contains(column))
                excludedColumns.Add(column);
        }

        /// <summary>
        /// The report table's newest session (created where missing): its index, or -1 where there is
        /// none, and whether it is older than the retention days.
        /// </summary>
        private static int LatestSession(object connection, short dbType, string table, string columns, out bool outdated)
        {
            outdated = false;
            if (!DoesTableExistInDatabase(table, connection as SqlConnection, connection as OleDbConnection, connection as SQLiteConnection, dbType))
            {
                DashboardCollector.Execute(connection, "CREATE TABLE [" + table + "] (" + columns.Replace("TEXT", dbType == 0 ? "LONGTEXT" : "nvarchar(255)") + ")");
                return -1;
            }
            object last = DashboardCollector.Scalar(connection, "select MAX([MSession IndexID]) from [" + table + "]");
            if (string.IsNullOrEmpty(Convert.ToString(last)))
                return -1;
            object refreshed = DashboardCollector.Scalar(connection, "select MAX([Refreshed On]) from [" + table + "]");
            outdated = (DateTime.Now - Convert.ToDateTime(refreshed, CultureInfo.InvariantCulture)).TotalDays >= Valuestore.DataRetentionSettings;
            return Convert.ToInt32(last);
        }

        /// <summary>The ten rows of the session with the largest value of orderColumn.</summary>
        private DataTable TopTen(object connection, string table, int session, string orderColumn)
        {
            DataTable rows = DashboardCollector.Read(connection, "select * from [" + table + "] where [MSession IndexID] = @p0 order by [" + orderColumn + "] desc", session);
            while (rows.Rows.Count > 10)
                rows.Rows.RemoveAt(10);
            return rows;
        }

        /// <summary>
        /// The ten distribution groups with most members in the newest collection (GetDistributionGroup_tbl,
        /// as EnumerateTopDistributionGroup writes it), charted by GroupChartBuilder; collected anew where
        /// there is none or it is older than the retention days.
        /// </summary>
        private void FillTopDistributionGroup(bool doStart)
        {
            LoadStatusReporter status = new LoadStatusReporter { Report = this, doStart = doStart };
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(status.ReportLoadStatus));
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                bool outdated;
                int session = LatestSession(connection, dbType, GroupTable, "[Group Name] TEXT, [IsGroup Empty] TEXT, [Member Count] integer, [Identity] TEXT, [Display Name] TEXT, [Recipient Type] TEXT, [Recipient Type Details] TEXT, [Group Type] TEXT, [Created Date] datetime, [Modified Date] datetime, [MSession IndexID] integer, [Refreshed On] datetime", out outdated);
                if (session < 0 || (doStart && outdated))
                {
                    EnumerateTopDistributionGroup(Valuestore.UserName, Valuestore.Password, false);
                    return;
                }
                resultTable = TopTen(connection, GroupTable, session, "Member Count");
                if (resultTable.Rows.Count == 0)
                {
                    NodataPanel();
                    return;
                }
                GroupChartBuilder builder = new GroupChartBuilder { Parent = status, columnNames = resultTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "MSession IndexID" && c != "Refreshed On" && c != "IsGroup Empty").ToArray() };
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(builder.BuildGroupChart));
                HideLoadingPanel();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillTopDistributionGroup", ex.Message);
                HideLoadingPanel();
                string errorText = ex.Message;
                Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("Unable to load report data: " + errorText)));
            }
        }

        /// <summary>
        /// The ten OneDrives holding most items in the newest collection, charted by UserChartBuilder;
        /// collected anew where there is none or it is older than the retention days.
        /// </summary>
        private void FillTopOneDriveUsers(bool doStart)
        {
            UserLoadStatusReporter status = new UserLoadStatusReporter { Report = this, doStart = doStart };
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(status.ReportLoadStatus));
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                bool outdated;
                int session = LatestSession(connection, dbType, OneDriveTable, "[User Name] TEXT, [URL] TEXT, [Number Of Items] integer, [Used(MB)] float, [MSession IndexID] integer, [Refreshed On] datetime", out outdated);
                if (session < 0 || (doStart && outdated))
                {
                    EnumerateTopOneDriveUsers(Valuestore.UserName, Valuestore.Password, false).Wait();
                    return;
                }
                resultTable = TopTen(connection, OneDriveTable, session, "Number Of Items");
                if (resultTable.Rows.Count == 0)
                {
                    NodataPanel();
                    return;
                }
                UserChartBuilder builder = new UserChartBuilder { Parent = status, columnNames = resultTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != "MSession IndexID" && c != "Refreshed On").ToArray() };
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(builder.BuildUserChart));
                HideLoadingPanel();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillTopOneDriveUsers", ex.Message);
                HideLoadingPanel();
                string errorText = ex.Message;
                Dispatcher.BeginInvoke((Action)(() => MessageBox.Show("Unable to load report data: " + errorText)));
            }
        }

        /// <summary>
        /// Every OneDrive of the tenant (its users' personal sites, DashboardCollector.OneDrives): the items of its
        /// lists and the storage it uses, as a new session of GetTopOneDriveUsers_tbl, then the chart.
        /// </summary>
        private async Task EnumerateTopOneDriveUsers(string userName, string password, bool showProgress)
        {
            if (showProgress)
                ShowLoadingPanel();
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                bool outdated;
                int session = LatestSession(connection, dbType, OneDriveTable, "[User Name] TEXT, [URL] TEXT, [Number Of Items] integer, [Used(MB)] float, [MSession IndexID] integer, [Refreshed On] datetime", out outdated) + 1;
                if (session < 1)
                    session = 1;
                object refreshed = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                int authentication = Valuestore.UseMFA ? 1 : 0;
                insertedCount = 0;
                foreach (KeyValuePair<Microsoft.Graph.User, string> oneDrive in await DashboardCollector.OneDrives(userName, password))
                {
                    if (cancelRequested)
                        break;
                    UserCollectionStatusReporter collecting = new UserCollectionStatusReporter { Report = this, strUName = oneDrive.Key.UserPrincipalName };
                    await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(collecting.ReportCollectingStatus));
                    int items = 0;
                    double used;
                    using (ClientContext siteContext = await Common.GetClientContext(authentication, oneDrive.Value, userName, password))
                    {
                        ListCollection lists = siteContext.Web.Lists;
                        siteContext.Load(lists);
                        siteContext.Load(siteContext.Site);
                        siteContext.ExecuteQuery();
                        items = lists.Cast<List>().Sum(l => l.ItemCount);
                        used = Math.Round(siteContext.Site.Usage.Storage / 1048576d, 2);
                    }
                    DashboardCollector.Insert(connection, OneDriveTable, new[] { "User Name", "URL", "Number Of Items", "Used(MB)", "MSession IndexID", "Refreshed On" },
                        oneDrive.Key.UserPrincipalName, oneDrive.Value, items, used, session, refreshed);
                    insertedCount++;
                }
                if (insertedCount != 0)
                    FillTopOneDriveUsers(false);
                else
                    NodataPanel();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTopOneDriveUsers", ex.Message);
                ShowConnectionError();
            }
        }
    }
}
