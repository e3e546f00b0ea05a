using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.UI;
using SPOnlineReporter;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailboxUsage = MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag;

namespace IxneVio
{
    /// <summary>
    /// The start of the first dashboard (mailbox size, mail count, public folders, top groups, top
    /// OneDrive users, as MainUI opens it with the report's key) and its shared members.
    /// </summary>
    public partial class ChartingReportOne : System.Windows.Controls.UserControl
    {
        private string ModuleName = "ChartingReportOne";
        private const string OneDriveTable = DashboardCollector.OneDriveStorageTable;

        /// <summary>The open dashboard, for MainUI's loading panel (LoadingPanelStart1).</summary>
        private static ChartingReportOne chartOne;

        private ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);
        private DataTable grdTable = new DataTable();
        private string refrshText = string.Empty;
        private string ReportFullName = string.Empty;
        private bool isProcessEnded;
        private bool IsRunning;
        private int iCount;

        /// <summary>
        /// The dashboard of the given key, loaded from the newest collection in the report database
        /// behind the progress dialog (collected anew where there is none or it is too old).
        /// </summary>
        public ChartingReportOne(string reportKey)
        {
            InitializeComponent();
            chartOne = this;
            refrshText = reportKey;
            string code = string.Empty;
            switch (reportKey)
            {
                case "MailSize":
                    ReportFullName = "Top Users by Mailbox Size";
                    code = "E1";
                    break;
                case "MailCount":
                    ReportFullName = "Top Users by Mailbox Count";
                    code = "E2";
                    break;
                case "PublicFolder":
                    ReportFullName = "Top Public Folders by Size";
                    code = "E3";
                    break;
                case "TopDistribution":
                    ReportFullName = "Top Distribution Groups by Member Count";
                    code = "E4";
                    break;
                case "TopOneDriveUsers":
                    ReportFullName = "Top OneDrive Users by Storage";
                    code = "E9";
                    break;
            }
            if (code.Length > 0)
            {
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                objStatusUpdater.StartProcess(null, code, null);
            }
        }

        /// <summary>
        /// The work of each process code, on the progress dialog's worker: E1-E4 and E9 load the
        /// dashboard from the database; E5, E8 and E15 collect anew; E10 and E14 wait for the
        /// collection the refresh started.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                isProcessEnded = false;
                iCount = 1;
                switch (e.ProcessName)
                {
                    case "E1":
                        FillMailSizeChart(true, -1, DateTime.Now);
                        break;
                    case "E2":
                        FillMailCountChart(true, -1, DateTime.Now);
                        break;
                    case "E3":
                        FillPublicFolderChart(true, -1, DateTime.Now).Wait();
                        break;
                    case "E4":
                        FillTopDistributionGroup(true, -1, DateTime.Now);
                        break;
                    case "E9":
                        FillTopOneDriveUsers(true, -1, DateTime.Now);
                        break;
                    case "E5":
                        EnumerateMailSize(Valuestore.UserName, Valuestore.Password, true);
                        break;
                    case "E8":
                        EnumerateMailCount(Valuestore.UserName, Valuestore.Password, true);
                        break;
                    case "E15":
                        EnumerateTopDistributionGroup(Valuestore.UserName, Valuestore.Password, true);
                        break;
                    case "E10":
                    case "E14":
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

        private bool DoesTableExistInDatabase(string tableName, System.Data.SqlClient.SqlConnection sqlConnection, OleDbConnection oleDbConnection, System.Data.SQLite.SQLiteConnection liteConnection, int dbType)
        {
            return Common.DoesTableExistInDatabase(tableName, sqlConnection, oleDbConnection, liteConnection, (short)dbType);
        }

        /// <summary>A size in KB as megabytes, with the given number of decimals (invariant).</summary>
        private static string SizeSuffix(long sizeInKb, int decimalPlaces)
        {
            return Math.Round(sizeInKb / 1024m, decimalPlaces).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Mailbox sizes are the mailbox statistics that the mail count collects (one table,
        /// GetMailStatus_tbl_1): a new collection, then the size chart of that session.
        /// </summary>
        private void EnumerateMailSize(string UserName, string Password, bool doCheck)
        {
            EnumerateMailCount(UserName, Password, doCheck);
            FillMailSizeChart(true, -1, DateTime.Now);
        }

        /// <summary>The mailbox statistics of one collection, a row each, their values as parameters.</summary>
        private void WritetoDatabaseFromCollection(object connection, List<MailboxUsage> mailboxes, string tableName)
        {
            string[] columns = { "Display Name", "User Principal Name", "Mailbox Created Date", "Last Activity Date", "Item Count", "Storage Used(MB)", "Session Index", "Current Date" };
            foreach (MailboxUsage mailbox in mailboxes)
            {
                try
                {
                    DashboardCollector.Insert(connection, tableName, columns, mailbox.DisplayName, mailbox.UserPrincipalName, mailbox.CreatedDate, mailbox.LastActivityDate, mailbox.ItemCount, mailbox.StorageUsed, mailbox.SessionIndex, mailbox.CurrentDate);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabaseFromCollection", ex.Message);
                }
            }
        }

        /// <summary>
        /// The storage of every OneDrive of the tenant as a new session of GetOneDriveStorage_tbl_1 (as the
        /// fourth dashboard collects it, DashboardCollector), then the chart of that session.
        /// </summary>
        private async Task EnumerateTopOneDriveUsers(string UserName, string Password, bool doCheck)
        {
            try
            {
                if (doCheck)
                    LoadingPanelStart();
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DateTime refreshed = DateTime.Now;
                int session = await DashboardCollector.CollectOneDriveStorage(connection, dbType, UserName, Password, refreshed, null);
                FillTopOneDriveUsers(false, session, refreshed);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateTopOneDriveUsers", ex.Message);
            }
            finally
            {
                IsRunning = false;
            }
        }

        /// <summary>
        /// The ten OneDrives of the session that use most storage, as a bar chart and a table; with
        /// doStart, the newest session, collected anew where there is none or it is older than the
        /// retention days.
        /// </summary>
        private void FillTopOneDriveUsers(bool doStart, int sessionIndex, DateTime currentDate)
        {
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                if (doStart)
                {
                    sessionIndex = DashboardCollector.LatestSession(connection, dbType, OneDriveTable, DashboardCollector.OneDriveStorageColumns, out currentDate);
                    if (sessionIndex < 0 || (DateTime.Now - currentDate).TotalDays >= Valuestore.DataRetentionSettings)
                    {
                        IsRunning = true;
                        EnumerateTopOneDriveUsers(Valuestore.UserName, Valuestore.Password, false).Wait();
                        return;
                    }
                }
                DataTable top = DashboardCollector.Read(connection, "select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from [" + OneDriveTable + "] where [Session Index] = @p0 order by [Used(MB)] desc", sessionIndex);
                while (top.Rows.Count > 10)
                    top.Rows.RemoveAt(10);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    grdTable = top;
                    grdReportOne.ItemsSource = top.DefaultView;
                    chartMailSender.Series.Clear();
                    chartMailSender.Axes.Clear();
                    chartMailSender.Title = ReportFullName;
                    chartMailSender.Series.Add(new BarSeries
                    {
                        IndependentValueBinding = new Binding("Key"),
                        DependentValueBinding = new Binding("Value"),
                        ItemsSource = top.Rows.Cast<DataRow>().Select(r => new KeyValuePair<string, double>(r["User Name"].ToString(), Convert.ToDouble(r["Used(MB)"]))).OrderBy(p => p.Value).ToList(),
                        LegendItemStyle = (Style)grdMailActive.Resources["LegendItemStyle1"],
                        DataPointStyle = (Style)grdMailActive.Resources["BarChartDataStylePoint"]
                    });
                    chartMailSender.Axes.Add(new LinearAxis { Orientation = AxisOrientation.X, Location = AxisLocation.Bottom, Title = Environment.NewLine + "Used (MB)", ShowGridLines = true, TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"] });
                    chartMailSender.Axes.Add(new CategoryAxis { Orientation = AxisOrientation.Y, Location = AxisLocation.Left, Title = "Users \n", TitleStyle = (Style)grdMailActive.Resources["LinearAxisXStyle"] });
                    lblChartRefreshText.Text = currentDate.ToString();
                    btnExport.IsEnabled = top.Rows.Count > 0;
                    btnEmail.IsEnabled = top.Rows.Count > 0;
                }));
                if (top.Rows.Count == 0)
                    DataNotAvailable(dbType);
                if (doStart)
                    LoadingPanelStop();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTopOneDriveUsers", ex.Message);
            }
        }
    }
}
