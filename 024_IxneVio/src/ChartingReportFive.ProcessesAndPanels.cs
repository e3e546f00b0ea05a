using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.UI;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// The fifth dashboard's shared members: the work of each report's start code and of its
    /// refresh, the loading panel, the no-data and connection messages, the column choice, and the
    /// inactive OneDrive users' collection.
    /// </summary>
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>The report's messages over the grid.</summary>
        private void ChartingReportFive_Loaded(object sender, RoutedEventArgs e)
        {
            if (summaryPanel.Children.Count == 0)
            {
                summaryPanel.Children.Add(NoDataLabel);
                summaryPanel.Children.Add(messageLabel);
                summaryPanel.Children.Add(FooterLabel);
            }
            messageHost.Content = summaryPanel;
        }

        /// <summary>
        /// The work of each process, on the progress dialog's worker: a report's start code (E1 ... E19)
        /// loads it from the database, collected anew where there is none or it is old; its key (the
        /// refresh) collects it anew.
        /// </summary>
        private void thread_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                cancelRequested = false;
                processedCount = 0;
                string userName = Valuestore.UserName, password = Valuestore.Password;
                switch (e.ProcessName)
                {
                    case "E1":
                        FillInactiveDistributionGroup(true);
                        break;
                    case "E4":
                        FillArchiveMailbox(true);
                        break;
                    case "E6":
                        FillMailboxAudit(true);
                        break;
                    case "E8":
                        FillMailboxRetention(true);
                        break;
                    case "E10":
                        FillManagePassword(true);
                        break;
                    case "E12":
                        FillExternalDistributionGroup(true);
                        break;
                    case "E15":
                        FillOneDriveStorage(true);
                        break;
                    case "E18":
                        FillInActiveOneDriveUsers(true);
                        break;
                    case "E19":
                    case "SiteCollSettings":
                        LoadExternalSharingReport(userName, password);
                        break;
                    case "InactiveDistribution":
                        CollectDistributionGroupData(userName, password, true, false);
                        break;
                    case "ArchiveMailbox":
                        CollectArchiveMailboxes(userName, password, true, false);
                        break;
                    case "MailboxAudit":
                        EnumerateMailboxAudit(userName, password, true, false);
                        break;
                    case "MailboxRetention":
                        EnumerateMailboxRetention(userName, password, true, false);
                        break;
                    case "ManagePassword":
                        EnumerateManagePassword(userName, password, true, false);
                        break;
                    case "ExternalGroup":
                        EnumerateExternalDistributionGroups(userName, password, true, false);
                        break;
                    case "OneDriveStorage":
                        EnumerateOneDriveStorage(userName, password, true, false);
                        break;
                    case "InActiveOneDrive":
                        RefreshInactiveOneDriveUsers(userName, password, true, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "thread_ProcessStart", ex.Message);
            }
        }

        private void thread_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            cancelRequested = true;
        }

        /// <summary>The refresh: the open report collected anew behind the progress dialog.</summary>
        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            lastRefreshedText.Text = DateTime.Now.ToString("dd-MMM-yy a\\t H:mm:ss tt");
            thread = new ProcessStatusUpdater(true);
            thread.ProcessStart += thread_ProcessStart;
            thread.ProcessCancel += thread_ProcessCancel;
            thread.StartProcess(null, reportKey, null);
        }

        /// <summary>The toolbar and grid are hidden while a collection runs (from any thread).</summary>
        private void LoadingPanelStart()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ContentGrid.Visibility = Visibility.Hidden;
                reportGrid.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>The toolbar comes back, and the grid unless a message stands in its place. Its callers all pass false.</summary>
        private void LoadingPanelStop(bool showMessage)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ContentGrid.Visibility = Visibility.Visible;
                reportGrid.Visibility = NeedsInitialization ? Visibility.Hidden : Visibility.Visible;
            }));
        }

        /// <summary>The report has no rows.</summary>
        private void NodataPanel()
        {
            ShowMessage("No records to display");
        }

        /// <summary>The tenant could not be reached (or refused the sign-in).</summary>
        private void ShowConnectionError()
        {
            ShowMessage("Unable to connect with your Office 365 tenant. Please check your network connection and try again.");
        }

        /// <summary>The grid gives way to the message until the report has rows again (ControlRearrange).</summary>
        private void ShowMessage(string message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                reportGrid.Visibility = Visibility.Hidden;
                PrimaryButton.IsEnabled = emailButton.IsEnabled = false;
                messageLabel.Content = message;
                messageLabel.FontSize = 14;
                messageLabel.Foreground = System.Windows.Media.Brushes.Red;
                messageLabel.HorizontalAlignment = HorizontalAlignment.Center;
                messageLabel.Visibility = Visibility.Visible;
                NeedsInitialization = true;
            }));
        }

        /// <summary>The grid and the export back in place of the message.</summary>
        private void ControlRearrange()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                messageLabel.Visibility = Visibility.Collapsed;
                PrimaryButton.IsEnabled = emailButton.IsEnabled = true;
                reportGrid.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>No rows in the days chosen (on the UI thread, from the day filter).</summary>
        private void RecordNotAvailable(int days)
        {
            reportGrid.Visibility = Visibility.Hidden;
            displayTable = null;
            NoDataLabel.Visibility = Visibility.Visible;
            NoDataLabel.Content = "No records to display for the past " + days + " days.";
            NoDataLabel.FontSize = 16;
            NoDataLabel.Foreground = System.Windows.Media.Brushes.Red;
            NoDataLabel.HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>A column ticked in the column choice is kept in the grid and its export.</summary>
        private void ColumnCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string column = ((CheckBox)sender).Content.ToString();
            if (!selectedColumns.Contains(column))
                selectedColumns.Add(column);
        }

        private void ColumnCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            selectedColumns.Remove(((CheckBox)sender).Content.ToString());
        }

        private bool getproxy()
        {
            return Mail_Analytics.AnalyticsDataCollection.getproxy();
        }

        private ClientContext GetClientContext(int authentication, string siteUrl, string userName, string password)
        {
            return Common.GetClientContext(authentication, siteUrl, userName, password).Result;
        }

        /// <summary>
        /// Every OneDrive's activity with its user's profile as a new session of GetInActiveOneDriveUsers_tbl
        /// (DashboardCollector), then the report's day filter; a scheduled check only flags an empty report.
        /// </summary>
        private void RefreshInactiveOneDriveUsers(string userName, string password, bool doStart, bool isScheduled)
        {
            if (doStart)
                LoadingPanelStart();
            try
            {
                short dbType;
                object connection = DashboardCollector.OpenReportDatabase(out dbType);
                DashboardCollector.CollectInactiveOneDriveProfiles(connection, dbType, userName, password, DateTime.Now).Wait();
                if (!isScheduled)
                    FillInActiveOneDriveUsers(false);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "RefreshInactiveOneDriveUsers", ex.Message);
                if (isScheduled)
                    MainUI.chkEmptyStatus5 = true;
                else
                    ShowConnectionError();
            }
            if (doStart)
                LoadingPanelStop(false);
        }
    }
}
