/*
 * Runs the report panel of a charting control and supplies the small WPF helpers it binds to. The
 * refresh handler picks a status-dialog run from the current report kind, and for two kinds it
 * also starts a background enumeration. The loading, empty-data and failure helpers switch the
 * grid, chart and toolbar on or off through the dispatcher, so they can be called from worker
 * threads. Export and email hand the grid's rows, as a table, to modal dialogs. The converters
 * give each chart item a random colour and alternate list-row backgrounds, and the axis class
 * keeps chart ticks at least one unit apart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Pelvera.Office.Application.UI;
using System.Windows.Automation.Peers;
using MailSuite.Support;
using System.Globalization;
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportOne.xaml
    /// </summary>
    public partial class ChartingReportOne : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so every instance of the control shares this one cookie collection; it starts as
        /// null.
        /// </summary>
        private static System.Net.CookieCollection _authCookie = null;
        /// <summary>
        /// Static, so it is shared by every instance; it starts empty.
        /// </summary>
        private static string _cookieString = string.Empty;
        private void btnRefreshChartOne_Click(object sender, RoutedEventArgs e)
        {          
            // The message of an earlier empty or failed run gives way to what this run shows.
            messageHost.Content = null;
            // Only the listed report kinds start anything; any other value of refrshText leaves
            // the panel unchanged. Each run builds a new status updater and subscribes both
            // handlers to it. The code passed to StartProcess is the only thing that tells the
            // handlers which report to produce.
            switch (refrshText)
            {
                case "MailSize":
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E5", null);
                    break;
                case "Sender":
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E6", null);
                    break;
                case "Inbound":
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E7", null);
                    break;
                case "MailCount":
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E8", null);
                    break;
                case "PublicFolder":
                    // IsRunning is set before the background task starts, so it is already true
                    // when the status dialog opens below.
                    IsRunning = true;
                    // The enumeration is started on the thread pool and is not awaited. It runs
                    // while the status dialog is shown, and any exception it throws stays inside
                    // the task instead of reaching this handler.
                    Task.Run(async () =>
                    {
                        await EnumeratePublicFolder(Valuestore.UserName, Valuestore.Password, false);
                    });
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E14", null);
                    break;
                case "TopDistribution":
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E15", null);
                    break;
                case "TopOneDriveUsers":
                    // Same pattern as the public-folder case: the flag is raised, then the
                    // enumeration is started without awaiting it, alongside the dialog.
                    IsRunning = true;
                    Task.Run(async () =>
                    {
                        await EnumerateTopOneDriveUsers(Valuestore.UserName, Valuestore.Password, false);
                    });
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new Pelvera.Office.Application.UI.ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E10", null);
                    break;
                default: break;
            }
        }
        /// <summary>
        /// Hides the toolbar, chart and grid while a report loads. BeginInvoke only queues the
        /// change on the UI thread and returns at once.
        /// </summary>
        private void LoadingPanelStart()
        {
            try
            {
                // The try only guards the queuing. An exception inside the lambda is raised later
                // on the UI thread and is not caught here.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    toolbarPanel.Visibility = Visibility.Hidden;
                    chartMailSender.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                }));
            }
            catch (Exception exLoadStart)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "LoadingPanelStart", exLoadStart.Message);
            }
        }
        /// <summary>
        /// Reverses LoadingPanelStart, showing the toolbar, chart and grid again through the same
        /// queued dispatcher call.
        /// </summary>
        private void LoadingPanelStop()
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    toolbarPanel.Visibility = Visibility.Visible;
                    chartMailSender.Visibility = Visibility.Visible;
                    grdReportOne.Visibility = Visibility.Visible;
                }));
            }
            catch (Exception exLoadStop)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "LoadingPanelStop", exLoadStop.Message);
            }
        }
        /// <summary>
        /// A static form of LoadingPanelStart that goes through the static chartOne instance. It
        /// sets visibility directly instead of through the dispatcher, so it must run on the UI
        /// thread and after chartOne is assigned.
        /// </summary>
        public static void LoadingPanelStart1()
        {
            try
            {
                // If chartOne is null, the resulting exception is caught and logged, and no panel
                // changes.
                chartOne.toolbarPanel.Visibility = Visibility.Hidden;
                chartOne.chartMailSender.Visibility = Visibility.Hidden;
                chartOne.grdReportOne.Visibility = Visibility.Hidden;
            }
            catch (Exception exLoadStart1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "LoadingPanelStart1", exLoadStart1.Message);
            }
        }
        /// <summary>
        /// Shows the empty-result state. It hides the chart and grid, stamps the refresh time,
        /// disables export and email, and puts a red message into messageHost.
        /// </summary>
        private void DataNotAvailable(int dbType)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    chartMailSender.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                    // The current time is formatted with the invariant culture as MM/dd/yyyy
                    // HH:mm:ss, so the text does not depend on the user's locale.
                    // Common.ConvertValueToDbtype then converts it for dbType before it is shown
                    // as the refresh time.
                    object exchangeValue = Common.ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss",
                                           System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", dbType);
                    lblChartRefreshText.Text = exchangeValue.ToString();
                    // Export and email stay off because there are no rows to hand on. The apu
                    // method turns them back on.
                    btnExport.IsEnabled = false;
                    btnEmail.IsEnabled = false;
                    // Refresh is explicitly enabled so the user can retry. The failure variants
                    // below leave the refresh button as it is.
                    btnRefreshChartOne.IsEnabled = true;
                    Grid grdMessage = new Grid();
                    RowDefinition rowDef1 = new RowDefinition();
                    // The message sits in a single 400-unit row, and the label is bottom-aligned,
                    // so the text appears near the lower edge of that row.
                    rowDef1.Height = new GridLength(400);
                    grdMessage.RowDefinitions.Add(rowDef1);


                    Label lblData = new Label();
                    lblData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    lblData.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    lblData.Content = "No records to display";
                    lblData.FontSize = 14;
                    lblData.Foreground = System.Windows.Media.Brushes.Red;
                    Grid.SetRow(lblData, 0);
                    grdMessage.Children.Add(lblData);
                    messageHost.Content = grdMessage;
                }));

            }
            catch (Exception exDataNotAvailable)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "DataNotAvailable", exDataNotAvailable.Message);
            }

        }
        /// <summary>
        /// Failure variant of DataNotAvailable for a connection problem. It differs in its message
        /// text, in a taller 600-unit row, and in not touching the refresh button.
        /// </summary>
        private void ConnectionNotAvailable(int dbType)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    chartMailSender.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                    object exchangeValue = Common.ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss",
                                           System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", dbType);
                    lblChartRefreshText.Text = exchangeValue.ToString();
                    btnExport.IsEnabled = false;
                    btnEmail.IsEnabled = false;
                    Grid grdMessage = new Grid();
                    RowDefinition rowDef1 = new RowDefinition();
                    rowDef1.Height = new GridLength(600);
                    grdMessage.RowDefinitions.Add(rowDef1);
                    Label lblData = new Label();
                    lblData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    lblData.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    lblData.Content = "Unable to connect with your Office 365 tenant. Please check your network connection and try again.";
                    lblData.FontSize = 14;
                    lblData.Foreground = System.Windows.Media.Brushes.Red;
                    Grid.SetRow(lblData, 0);
                    grdMessage.Children.Add(lblData);
                    messageHost.Content = grdMessage;
                }));
            }
            catch (Exception exConnectionNotAvailable)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "ConnectionNotAvailable", exConnectionNotAvailable.Message);
            }
        }
        /// <summary>
        /// Same layout as ConnectionNotAvailable, but the message points the user to the error log.
        /// </summary>
        private void PermissionNotSet(int dbType)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    chartMailSender.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                    grdReportOne.Visibility = Visibility.Hidden;
                    object exchangeValue = Common.ConvertValueToDbtype(System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss",
                                           System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", dbType);
                    lblChartRefreshText.Text = exchangeValue.ToString();
                    btnExport.IsEnabled = false;
                    btnEmail.IsEnabled = false;
                    Grid grdMessage = new Grid();
                    RowDefinition rowDef1 = new RowDefinition();
                    rowDef1.Height = new GridLength(600);
                    grdMessage.RowDefinitions.Add(rowDef1);
                    Label lblData = new Label();
                    lblData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    lblData.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    lblData.Content = "Unable to connect with your Office 365 tenant. Check Error Log for more information.";
                    lblData.FontSize = 14;
                    lblData.Foreground = System.Windows.Media.Brushes.Red;
                    Grid.SetRow(lblData, 0);
                    grdMessage.Children.Add(lblData);
                    messageHost.Content = grdMessage;
                }));
            }
            catch (Exception exConnectionNotAvailable)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "ConnectionNotAvailable", exConnectionNotAvailable.Message);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type T. Each child is
        /// tested itself, then its subtree is searched before the next sibling. It returns null
        /// when nothing matches.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            try
            {
                int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < numVisuals; i++)
                {
                    System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                    // The "as" cast yields null for non-matching children, which is what sends the
                    // search into that child's subtree.
                    child = v as T;
                    if (child == null)
                    {
                        child = GetVisualChild<T>(v);
                    }
                    // Stops at the first hit, so with two matching siblings only the one with the
                    // lower index is returned.
                    if (child != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception exGetVisualChild)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ModuleName", "GetVisualChild()", exGetVisualChild.Message);
            }

            return child;
        }

        /// <summary>
        /// Turns export and email back on. This undoes the disabling done by the empty-data and
        /// failure paths.
        /// </summary>
        private void apu()
        {
            btnExport.IsEnabled = true;
            btnEmail.IsEnabled = true;
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            List<string> exportColumns = new List<string>();
            // If the grid's source is not a DataView, tbl is null. The ToTable call below then
            // throws inside the try, the error is logged and no dialog opens.
            DataView tbl = grdReportOne.ItemsSource as DataView;

            string reportPath = string.Empty;
            string licMgrbyRulesErrorLogPath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
            try
            {
                // Both paths are resolved through Product.CurrentPath, which takes each one by
                // reference.
                reportPath = MailSuite.Support.Product.CurrentPath(ref reportPath);
                licMgrbyRulesErrorLogPath = MailSuite.Support.Product.CurrentPath(ref licMgrbyRulesErrorLogPath);

                // The export dialog gets a table built from the view, so it works on the rows as
                // currently shown. The error log path is passed along with the report name.
                ExportGridDlg frmExport = new ExportGridDlg(tbl.ToTable(), ReportFullName, licMgrbyRulesErrorLogPath);
                // Setting Owner keeps the modal dialog tied to the window that hosts this control.
                frmExport.Owner = Window.GetWindow(this);
                frmExport.ShowDialog();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "btnExport_Click", ex.Message);
            }

        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {

            List<string> exportColumns = new List<string>();
            // Same null case as export: a non-DataView source ends in a logged exception and no
            // dialog.
            DataView tbl = grdReportOne.ItemsSource as DataView;
            try
            {
                // The email dialog receives both the table and the chart control itself, along
                // with the report name and an empty final argument.
                DashboardSendMail frmEmail = new DashboardSendMail(tbl.ToTable(), chartMailSender, ReportFullName, "");
                frmEmail.Owner = Window.GetWindow(this);
                frmEmail.ShowDialog();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportOne", "btnEmail_Click", ex.Message);
            }
        }

        /// <summary>
        /// Reads IsChecked instead of assuming the radio button was just checked. The table view
        /// shows only when it is exactly true; false and null both show the chart.
        /// </summary>
        private void rdbTableView_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rdbTableView.IsChecked == true)
                {
                    // In table view the grid, export, email and both separators are visible and
                    // the chart is hidden. The else branch does the exact reverse.
                    grdReportOne.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnEmail.Visibility = Visibility.Visible;
                    Sep1.Visibility = Visibility.Visible;
                    Sep2.Visibility = Visibility.Visible;
                    chartMailSender.Visibility = Visibility.Hidden;
                }
                else
                {
                    grdReportOne.Visibility = Visibility.Hidden;
                    btnExport.Visibility = Visibility.Hidden;
                    btnEmail.Visibility = Visibility.Hidden;
                    Sep1.Visibility = Visibility.Hidden;
                    Sep2.Visibility = Visibility.Hidden;
                    chartMailSender.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdbTableView_Checked", ex.Message);
            }
        }
    }
    /// <summary>
    /// Ignores the bound value and returns a new opaque brush with random red, green and blue, so
    /// each bound item gets its own colour.
    /// </summary>
    public class ConvertToBrush : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The generator is seeded from the current millisecond, and the one-millisecond sleep
            // makes a repeat of the same seed on the next call less likely. Next(255) yields 0 to
            // 254, so pure white (255,255,255) is never produced.
            System.Random random = new System.Random(System.DateTime.Now.Millisecond);
            System.Threading.Thread.Sleep(1);
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255,
               (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255)));
        }
        /// <summary>
        /// One-way only: any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Alternates row backgrounds by each row's position in its ListView. Index 0 gets White, 1
    /// gets WhiteSmoke, 2 gets White again, and so on.
    /// </summary>
    public class BackgroundConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a ListViewItem inside a ListView. Anything else throws here,
            // or on the next lines when the owning list is null.
            ListViewItem item = (ListViewItem)value;
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            // The index comes from the container generator, so it follows the displayed position
            // rather than any value in the item's data.
            int index = listView.ItemContainerGenerator.IndexFromContainer(item);
            if (index % 2 == 0)
            {
                return System.Windows.Media.Brushes.White;
            }
            else
            {
                return System.Windows.Media.Brushes.WhiteSmoke;
            }
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
    /// <summary>
    /// Linear chart axis whose tick spacing never drops below one unit.
    /// </summary>
    public class BarSeriesAxis : System.Windows.Controls.DataVisualization.Charting.LinearAxis
    {
        protected override double CalculateActualInterval(Size availableSize)
        {
            double interval = base.CalculateActualInterval(availableSize);
            // An interval the base axis computes below 1 is raised to 1, so 0.25 becomes 1 and
            // ticks never step by a fraction of a unit. Intervals of 1 or more pass through
            // unchanged.
            return interval < 1 ? 1 : interval;
        }
    }
}
