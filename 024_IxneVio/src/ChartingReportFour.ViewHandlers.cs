using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.API;
using MailSuite.Support;
using System.Net;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFour.xaml
    /// </summary>
    public partial class ChartingReportFour : UserControl
    {
        /// <summary>
        /// Shared across every instance of this control, so all report panels see the same cookie
        /// collection and cookie string.
        /// </summary>
        private static CookieCollection _authCookie = null;
        private static string _cookieString = String.Empty;

        /// <summary>
        /// Starts data collection for the report named by refrshText. Each process-based case
        /// creates a fresh status updater and hooks ProcessStart and ProcessCancel before calling
        /// StartProcess, because events raised by StartProcess would otherwise reach no handler.
        /// </summary>
        private void btnRefreshChartFour_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The escaped "a\\t" prints a literal "at", so a refresh looks like "05-Mar-24 at
                // 14:07:09 PM". H is the 24-hour value, so the AM/PM from tt sits beside it.
                lblChartRefreshText.Text = DateTime.Now.ToString("dd-MMM-yy a\\t H:mm:ss tt");
                // A refrshText value that matches no case does nothing beyond updating the refresh
                // time label.
                switch (refrshText)
                {
                    case "Users":
                        // Each refresh replaces objStatusUpdater, so ShowCollectingStatus and the
                        // event handlers always act on the most recent process.
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        // The second argument is the process key the status dialog uses to choose
                        // the collection job. "Users" and "ExternalUsers" are plain names, while
                        // the other reports use E-codes.
                        objStatusUpdater.StartProcess(null, "Users", null);
                        break;
                    case "External Users":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "ExternalUsers", null);
                        break;
                    case "User/Mailbox":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E10", null);
                        break;
                    case "User/Group":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E11", null);
                        break;


                    case "RecentDelete":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E12", null);
                        break;

                    case "RecentPassChange":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E13", null);
                        break;
                    case "Shared":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E14", null);
                        break;

                    case "MobileDevice":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E15", null);
                        break;

                    case "Dist/Group":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E16", null);
                        break;

                    case "AdminRole":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E17", null);
                        break;
                    case "NonAdminUsers":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E31", null);
                        break;

                    // Personal storage collection runs only after the user picker returns at least
                    // one recipient. If the dialog is closed with nothing picked, nothing is
                    // collected.
                    case "OneDriveStorage":

                        UserPickerMain userPickerDlg = new UserPickerMain(true);
                        // The picker's Reports value selects its mode. Value 5 is the one this
                        // report uses.
                        userPickerDlg.Reports = 5;
                        // The picker may host Windows Forms controls, so visual styles are enabled
                        // before it is shown.
                        System.Windows.Forms.Application.EnableVisualStyles();
                        // Setting Owner to the main window keeps the modal picker centred over it
                        // and in front of it.
                        userPickerDlg.Owner = Application.Current.MainWindow;
                        // The picker is given the stored sign-in credentials so it can query
                        // recipients itself.
                        userPickerDlg.UserName = Valuestore.UserName;
                        userPickerDlg.Password = Valuestore.Password;
                        userPickerDlg.ShowDialog();
                        if (userPickerDlg.Recipientcollection != null && userPickerDlg.Recipientcollection.Count > 0)
                        {
                            CollectOneDriveValues("OneDriveStorage");
                        }

                        break;

                    // These two reports call CollectOneDriveValues directly, with no picker.
                    case "InactiveOneDrive":
                        CollectOneDriveValues("InactiveOneDrive");
                        break;
                    case "SiteCollSettings":
                        CollectOneDriveValues("SiteCollSettings");
                        break;
                    case "PasswordSettings":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "PasswordSettings_1", null);
                        break;
                    case "Mailboxes":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart); objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        // "Mailboxes" starts E24, the same process as the R7 refresh link.
                        objStatusUpdater.StartProcess(null, "E24", null);
                        break;
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshChartFour_Click", exp.Message);
            }
        }


        /// <summary>
        /// Called from collection code while a process is running. It needs objStatusUpdater to be
        /// set, which only happens through a refresh.
        /// </summary>
        void ShowCollectingStatus()
        {
            objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
        }

        /// <summary>
        /// Export and e-mail stay disabled until data is collected, since both read the grid's
        /// items.
        /// </summary>
        void EnableExportOptions()
        {
            btnExport.IsEnabled = true;
            btnEmail.IsEnabled = true;
        }

        /// <summary>
        /// Exports the rows currently shown in the grid. Because ToTable is taken from the
        /// DataView, any sort or filter on the view carries into the export.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            List<string> keys = new List<string>();
            List<string> values = new List<string>();

            string strPath = string.Empty;
            string path = string.Empty;
            string strErrPath = @"Log\Pelvera Office 365 Management Suite ErrorLog.txt";

            try
            {
                // CurrentPath is given the empty string by ref. Its result is not used in this
                // method.
                strPath = MailSuite.Support.Product.CurrentPath(ref strPath);
                // Resolves the relative error-log path against the product folder, so the export
                // dialog can write errors to the suite log.
                strErrPath = MailSuite.Support.Product.CurrentPath(ref strErrPath);

                // If ItemsSource is not a DataView, the cast gives null and ToTable throws. That
                // lands in the catch and is only logged, so no dialog appears.
                DataTable dt = (grdUser.ItemsSource as DataView).ToTable();

                ExportGridDlg objExport = new ExportGridDlg(dt, ReportFullName, strErrPath) { Owner = Window.GetWindow(this) };
                objExport.ShowDialog();
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExport_Click", exp.Message);
            }
        }

        /// <summary>
        /// Sends the current grid view by e-mail. A null or non-DataView ItemsSource behaves the
        /// same way as in export.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            List<string> Emails = new List<string>();
            List<string> lstExcludedColumn = new List<string>();

            try
            {
                DataTable dt = (grdUser.ItemsSource as DataView).ToTable();
                DashboardSendMail sendMail = new DashboardSendMail(dt, null, ReportFullName, "") { Owner = Window.GetWindow(this) };
                sendMail.ShowDialog();
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEmail_Click", exp.Message);
            }
        }

        /// <summary>
        /// Handles a refresh hyperlink placed inside a grid row. The row's third column holds an
        /// R-code that picks the process to start.
        /// </summary>
        private void RefreshLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hyperlink's DataContext must be a DataRowView, or the cast throws and the
                // error is logged.
                DataRowView drv = ((DataRowView)((Hyperlink)e.Source).DataContext);

                // The code is read by position, so changing the column order of the bound table
                // changes which process runs.
                string collMoe = drv[2].ToString();
                switch (collMoe)
                {
                    case "R1":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E18", null);
                        break;
                    case "R2":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E19", null);
                        break;
                    case "R3":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E20", null);
                        break;
                    case "R4":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E21", null);
                        break;
                    case "R5":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E22", null);
                        break;
                    case "R6":
                        // R6 enumerates groups synchronously before its process starts, so that
                        // call blocks the UI thread first.
                        EnumerateGroup(Valuestore.UserName, Valuestore.Password, false);
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E23", null);
                        break;
                    case "R7":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        // R7 reuses E24, the same process the "Mailboxes" refresh starts.
                        objStatusUpdater.StartProcess(null, "E24", null);
                        break;
                    case "R8":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E25", null);
                        break;
                    case "R9":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E26", null);
                        break;
                    case "R10":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E27", null);
                        break;
                    case "R11":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E28", null);
                        break;
                    case "R12":
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E29", null);
                        break;

                    case "R13":

                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E30", null);
                        break;
                }
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RefreshLink_Click", exp.Message);
            }
        }
    }
}
