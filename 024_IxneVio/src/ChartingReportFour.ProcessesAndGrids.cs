using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MailSuite.Support;
using Pelvera.Office.Application.UI;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// The fourth dashboard's shared members: the work of each process code the constructor and
    /// the refresh start, the loading panel and the
    /// empty report, the grids of the stored user, mailbox, external user and group sessions (with the
    /// day filter of the recent ones), and the group, OneDrive and external sharing collections
    /// (DashboardCollector, ExternalShareTable).
    /// </summary>
    public partial class ChartingReportFour : UserControl
    {
        private const string ShownUserColumns = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
        private const string ShownGroupColumns = "[Display Name], [Mail Address], [Group Type], [Created Date], [Member Count]";

        /// <summary>The report's messages (no records, no connection) over the grid.</summary>
        private void ChartingReportFour_Loaded(object sender, RoutedEventArgs e)
        {
            if (stckPanelGrid.Children.Count == 0)
            {
                stckPanelGrid.Children.Add(lblNoData);
                stckPanelGrid.Children.Add(lblNoData1);
                stckPanelGrid.Children.Add(lblNotAvailable);
            }
            messageHost.Content = stckPanelGrid;
        }

        /// <summary>
        /// The work of each process code, on the progress dialog's worker: a report's name loads it from
        /// the database (collected anew where there is none or it is old), a refresh code collects it
        /// anew, and the OneDrive and site reports wait for the collection their start began.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                isProcessEnded = false;
                string userName = Valuestore.UserName, password = Valuestore.Password;
                switch (e.ProcessName)
                {
                    case "FillUsers":
                        FillUserGrid(true, -1, DateTime.Now);
                        break;
                    case "FillExternalUsers":
                        FillExternalUserGrid(true, -1, DateTime.Now);
                        break;
                    case "FillMailboxes":
                        FillMailboxesGrid(true, -1, DateTime.Now);
                        break;
                    case "RecentAddUsers":
                        FillRecentUserGrid(true, -1, DateTime.Now);
                        break;
                    case "RecentDeleteUsers":
                        FillRecentDeletedUserGrid(true, -1, DateTime.Now);
                        break;
                    case "Groups":
                        FillNumberOfGroup(true, -1, DateTime.Now);
                        break;
                    case "RecentAddGroups":
                        FillRecentGroupGrid(true, -1, DateTime.Now);
                        break;
                    case "RecentPassChange":
                        FillRecentPasswordChangeGrid(true);
                        break;
                    case "SharedMailbox":
                        FillSharedFolderGrid(true);
                        break;
                    case "MobileDevice":
                        FillMobileDeviceGrid(true);
                        break;
                    case "AdminRole":
                        FillAdminRole(true);
                        break;
                    case "NonAdminUsers":
                        FillNonAdminUser(true, -1, DateTime.Now);
                        break;
                    case "Users":
                    case "E12":
                        EnumerateGetUser(userName, password, true, false);
                        break;
                    case "ExternalUsers":
                        EnumerateExternalUser(userName, password, true, false);
                        break;
                    case "E24":
                        EnumerateMailbox(userName, password, true, false);
                        break;
                    case "E13":
                        EnumerateRecentPasswordChange(userName, password, true, false);
                        break;
                    case "E14":
                        EnumerateSharedFolder(userName, password, true, false);
                        break;
                    case "E15":
                        EnumerateMobileDevice(userName, password, true, false);
                        break;
                    case "E16":
                        EnumerateGroup(userName, password, true);
                        break;
                    case "E17":
                        EnumerateAdminRole(userName, password, true, false);
                        break;
                    case "E31":
                        EnumerateNonAdminUser(userName, password, true);
                        break;
                    case "OneDriveStorage":
                    case "InactiveOneDrive":
                    case "SiteCollSettings":
                        while (IsRunning && !objStatusUpdater.IsCancelRequested)
                            Thread.Sleep(200);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }

        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }

        /// <summary>The toolbar and grid are hidden while a collection runs (from any thread).</summary>
        private void LoadingPanelStart()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                toolbarPanel.Visibility = Visibility.Hidden;
                grdUser.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// The toolbar comes back, and the grid unless the report shows its message instead. The flag
        /// its callers pass is not read: both kinds of caller restore the same panels.
        /// </summary>
        private void LoadingPanelStop(bool doShowGrid)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                toolbarPanel.Visibility = Visibility.Visible;
                grdUser.Visibility = isAdded ? Visibility.Hidden : Visibility.Visible;
            }));
        }

        /// <summary>MainUI's loading panel on the open dashboard (on the UI thread).</summary>
        public static void LoadingPanelStart1()
        {
            if (chartFour != null)
            {
                chartFour.toolbarPanel.Visibility = Visibility.Hidden;
                chartFour.grdUser.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>The report has no rows.</summary>
        private void DataNotAvailable()
        {
            ConnectionNotAvailable("No records to display");
        }

        /// <summary>The grid gives way to the message; export and e-mail have nothing to send.</summary>
        private void ConnectionNotAvailable(string message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                grdUser.Visibility = Visibility.Hidden;
                btnExport.IsEnabled = btnEmail.IsEnabled = false;
                lblNotAvailable.Content = message;
                lblNotAvailable.FontSize = 14;
                lblNotAvailable.Foreground = System.Windows.Media.Brushes.Red;
                lblNotAvailable.HorizontalAlignment = HorizontalAlignment.Center;
                lblNotAvailable.Visibility = Visibility.Visible;
                isAdded = true;
            }));
        }

        /// <summary>The grid comes back in place of the message (once the report has rows again).</summary>
        private void ControlRearrange()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lblNotAvailable.Visibility = Visibility.Collapsed;
                grdUser.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>No rows in the days chosen (on the UI thread, from the day filter).</summary>
        private void RecordNotAvailable(int selectedDays)
        {
            grdUser.Visibility = Visibility.Hidden;
            dtDialogBox1 = null;
            lblNoData.Visibility = Visibility.Visible;
            lblNoData.Content = "No records to display for the past " + selectedDays + " days.";
            lblNoData.FontSize = 16;
            lblNoData.Foreground = System.Windows.Media.Brushes.Red;
            lblNoData.HorizontalAlignment = HorizontalAlignment.Center;
        }

        private bool getproxy()
        {
            return Mail_Analytics.AnalyticsDataCollection.getproxy();
        }

        private bool DoesTableExistInDatabase(string tableName, SqlConnection sqlConnection, OleDbConnection oleDbConnection, SQLiteConnection liteConnection, int dbType)
        {
            return Common.DoesTableExistInDatabase(tableName, sqlConnection, oleDbConnection, liteConnection, (short)dbType);
        }

        public void FillMailboxesGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.UserTable, DashboardCollector.UserColumns, ShownUserColumns, " and [Mail] is not null", "List of Mailboxes", null,
                () => EnumerateMailbox(Valuestore.UserName, Valuestore.Password, false, false));
        }

        public void FillExternalUserGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.ExternalUserTable, DashboardCollector.UserColumns, ShownUserColumns, "", "List of External Users", null,
                () => EnumerateExternalUser(Valuestore.UserName, Valuestore.Password, false, false));
        }

        public void FillRecentUserGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.UserTable, DashboardCollector.UserColumns, ShownUserColumns, "", "Recently added Users - in the last", "Recent User",
                () => EnumerateGetUser(Valuestore.UserName, Valuestore.Password, false, false));
        }

        public void FillRecentDeletedUserGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.UserTable, DashboardCollector.UserColumns, ShownUserColumns, "", "Recently Deleted Users - in the last", "Deleted User",
                () => EnumerateGetUser(Valuestore.UserName, Valuestore.Password, false, false));
        }

        public void FillNumberOfGroup(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.GroupTable, DashboardCollector.GroupColumns, ShownGroupColumns, "", "List of Groups", null,
                () => EnumerateGroup(Valuestore.UserName, Valuestore.Password, false));
        }

        public void FillRecentGroupGrid(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.GroupTable, DashboardCollector.GroupColumns, ShownGroupColumns, "", "Recently added Groups - in the last", "Recent Group",
                () => EnumerateGroup(Valuestore.UserName, Valuestore.Password, false));
        }

        public void FillNonAdminUser(bool doStart, int sessionIndex, DateTime currentDate)
        {
            FillReport(doStart, sessionIndex, currentDate, DashboardCollector.NonAdminGroupTable, DashboardCollector.NonAdminGroupColumns, "[Display Name], [Mail Address], [Group Type], [Managed By], [Created Date]", "", "Groups managed by non-Admin Users", null,
                () => EnumerateNonAdminUser(Valuestore.UserName, Valuestore.Password, false));
        }

        /// <summary>
        /// One stored session of a report table: with doStart the newest one, collected anew where there is
        /// none or it is older than the retention days. Its rows fill the grid, or for a recent report the
        /// day filter (daysTag), whose choice reads them; a session without rows shows the message.
        /// </summary>
        private void FillReport(bool doStart, int sessionIndex, DateTime currentDate, string table, string columns, string shownColumns, string condition, string title, string daysTag, Action collect)
        {
            Dispatcher.BeginInvoke(new Action(() => objStatusUpdater.OnProcessStatusUpdate(doStart ? "Checking report data from last run..." : isProcessEnded ? "Cancellation in process..." : "Loading report data...")));
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime collected;
                int latest = DashboardCollector.LatestSession(connection, dbType, table, columns, out collected);
                if (doStart)
                {
                    sessionIndex = latest;
                    currentDate = collected;
                }
                if (sessionIndex < 0 || (DateTime.Now - currentDate).TotalDays >= Valuestore.DataRetentionSettings)
                {
                    collect();
                }
                else
                {
                    DataTable rows = DashboardCollector.Read(connection, "select " + shownColumns + " from [" + table + "] where [Session Index] = @p0" + condition, sessionIndex);
                    if (rows.Rows.Count == 0)
                        DataNotAvailable();
                    else
                        Dispatcher.BeginInvoke(new Action(() => ShowReport(rows, title, currentDate, daysTag)));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillReport " + table, ex.Message);
            }
            if (doStart)
                LoadingPanelStop(true);
        }

        /// <summary>A report's rows in the grid (or its day filter), its title and when it was collected (on the UI thread).</summary>
        private void ShowReport(DataTable rows, string title, DateTime collected, string daysTag)
        {
            isAdded = false;
            lblNotAvailable.Visibility = Visibility.Collapsed;
            grdUser.Visibility = Visibility.Visible;
            btnExport.IsEnabled = btnEmail.IsEnabled = true;
            lblNumDays1.Content = title;
            lblChartRefreshText.Text = collected.ToString();
            if (daysTag != null)
            {
                int index = cmUserSelect1.SelectedIndex;
                cmUserSelect1.Visibility = Visibility.Visible;
                cmUserSelect1.ItemsSource = null;
                cmUserSelect1.Tag = daysTag;
                cmUserSelect1.ItemsSource = new[] { "7 days", "15 days", "30 days", "60 days", "90 days", "180 days" };
                cmUserSelect1.SelectedIndex = index < 0 ? 1 : index;
                return;
            }
            grdUser.ItemsSource = null;
            grdUser.Columns.Clear();
            foreach (DataColumn column in rows.Columns)
            {
                Style wrap = new Style(typeof(TextBlock));
                wrap.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                grdUser.Columns.Add(new DataGridTextColumn { Header = column.ColumnName, Binding = new Binding(column.ColumnName), Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells), MinWidth = 150, MaxWidth = 300, ElementStyle = wrap });
            }
            grdUserTable = rows;
            rows.DefaultView.Sort = "[" + rows.Columns[0].ColumnName + "] asc";
            grdUser.ItemsSource = rows.DefaultView;
            grdUser.HorizontalAlignment = HorizontalAlignment.Left;
        }

        /// <summary>The tenant's groups as a new session (R6's refresh and the group reports), then the group report shown.</summary>
        private void EnumerateGroup(string UserName, string Password, bool doCheck)
        {
            try
            {
                if (doCheck)
                    LoadingPanelStart();
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime collected = DateTime.Now;
                int session = DashboardCollector.CollectGroups(connection, dbType, collected);
                if ((ReportFullName ?? "").StartsWith("List of Groups"))
                    FillNumberOfGroup(false, session, collected);
                else if ((ReportFullName ?? "").StartsWith("Recently added Groups"))
                    FillRecentGroupGrid(false, session, collected);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateGroup", ex.Message);
                ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
            }
            if (doCheck && !isProcessEnded)
                LoadingPanelStop(true);
        }

        /// <summary>The groups that users without an admin role manage, as a new session, then their grid.</summary>
        private void EnumerateNonAdminUser(string UserName, string Password, bool doCheck)
        {
            try
            {
                if (doCheck)
                    LoadingPanelStart();
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime collected = DateTime.Now;
                FillNonAdminUser(false, DashboardCollector.CollectGroupsManagedByNonAdmins(connection, dbType, collected), collected);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateNonAdminUser", ex.Message);
                ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
            }
            if (doCheck && !isProcessEnded)
                LoadingPanelStop(true);
        }

        /// <summary>The storage of the picked users' OneDrives as a new session, then its grid.</summary>
        private async Task EnumerateOneDriveStorage(string UserName, string Password, bool doCheck)
        {
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime collected = DateTime.Now;
                int session = await DashboardCollector.CollectOneDriveStorage(connection, dbType, UserName, Password, collected, Valuestore.RecipientCollection);
                await FillOneDriveStorage(false, session, collected);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateOneDriveStorage", ex.Message);
                ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>Every OneDrive's activity as a new session, then its day filter.</summary>
        private async Task EnumerateInActiveOneDriveUsers(string UserName, string Password, bool doCheck)
        {
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime collected = DateTime.Now;
                int session = await DashboardCollector.CollectInactiveOneDriveUsers(connection, dbType, UserName, Password, collected);
                await FillInActiveOneDriveUsers(false, session, collected);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateInActiveOneDriveUsers", ex.Message);
                ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>The external sharing of every site collection (through the tenant admin site), in the grid.</summary>
        private async Task AllSitesConfigurationSettings(string UserName, string Password)
        {
            try
            {
                ExternalShareTable sites = new ExternalShareTable();
                sites.AddSites(await DashboardCollector.AdminContext(UserName, Password));
                if (sites.Rows.Count == 0)
                    DataNotAvailable();
                else
                    await Dispatcher.BeginInvoke(new Action(() => ShowReport(sites, ReportFullName, DateTime.Now, null)));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AllSitesConfigurationSettings", ex.Message);
                ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
