/*
 * A WPF report control switches among three layouts: a connection-error view, the restored normal
 * layout, and a loading state that collapses most chart, filter and grid elements. Most layout
 * changes are posted to the control's Dispatcher with BeginInvoke, so they run later on the UI
 * thread. OnProcessStart resets the cancel flag and insertedCount, then routes a status-updater
 * process name to one loading or enumerating routine. OnProcessCancel sets the flag and, only
 * while insertedCount is zero, posts a status message and calls CancelAction. The remaining
 * helpers convert values into database-ready forms, check whether a table exists in one of three
 * database kinds, quote text, and build a most/least active user summary from the newest session
 * in a stored table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Serialization;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Configuration;
using System.Security.Principal;
using Microsoft.Win32;
using MailSuite.Support;
using System.Collections.Concurrent;
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
using System.Windows.Threading;
using System.Net.Security;
using System.Reflection;
using System.Globalization;
using System.Security;
using System.Data.SqlClient;
using System.Management.Automation.Runspaces;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Online.Administration;
using Pelvera.Office.Application;
using LicenseManager;
using Mail_Analytics;
using System.Runtime.InteropServices;
using SPOnlineReporter;
using System.Data.SQLite;
using System.Data.OleDb;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Management.Automation;
using Pelvera.ReportServices;
using System.Windows.Media.Animation;







namespace IxneVio
{
    public partial class ChartingReportThree : UserControl
    {
        /// <summary>
        /// Replaces the chart layout with a 600-pixel grid holding a red error label, placed in the
        /// row reportChart used. RestoreLayout undoes this by removing the error grid and re-adding
        /// the removed elements.
        /// </summary>
        private void ShowConnectionError()
        {
            try
            {
                // BeginInvoke only queues the lambda and returns at once. The surrounding try
                // therefore covers only the queuing, not the layout work that later runs on the UI
                // thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                        reportChart.Visibility = Visibility.Collapsed;
                        buttonPanel.Visibility = Visibility.Collapsed;
                        filterPanel.Visibility = Visibility.Collapsed;
                        // The current time is written as month-first invariant text, then parsed
                        // back by ConvertValueToDbType's DateTime branch, which returns it as
                        // "yyyy-MM-dd HH:mm:ss" text. If that parse failed, the converter would
                        // log and hand back the month-first text unchanged, so the label always
                        // receives a string.
                        object oValues_LastUpdated = ConvertValueToDbType((System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)), "System.DateTime");
                        RefreshedLabel.Text = oValues_LastUpdated.ToString();
                        // Export and email are disabled while the error view is shown;
                        // RestoreLayout turns them back on only after the elements are
                        // re-parented.
                        exportButton.IsEnabled = false;
                        emailButton.IsEnabled = false;
                        ChartLayoutGrid.Children.Remove(PeriodLabel);
                        ChartLayoutGrid.Children.Remove(FilterComboBox);
                        ChartLayoutGrid.Children.Remove(reportChart);
                        ChartLayoutGrid.Children.Remove(chartPanel);
                        ChartLayoutGrid.Children.Remove(ReceiverDataGrid);
                        ChartLayoutGrid.Children.Remove(buttonPanel);
                        // dateLabel and filterPanel are taken out of detailGrid before detailGrid
                        // leaves ChartLayoutGrid, keeping the same nesting that RestoreLayout
                        // rebuilds.
                        detailGrid.Children.Remove(dateLabel);
                        detailGrid.Children.Remove(filterPanel);
                        ChartLayoutGrid.Children.Remove(detailGrid);
                        // The new grid has a single fixed 600-pixel row, and the label is centred
                        // horizontally and aligned to the bottom of that row.
                        System.Windows.Controls.Grid objKeyGridMetric = new System.Windows.Controls.Grid();
                        System.Windows.Controls.RowDefinition objKeyRowMetric = new System.Windows.Controls.RowDefinition();
                        objKeyRowMetric.Height = new GridLength(600, GridUnitType.Pixel);
                        objKeyGridMetric.RowDefinitions.Add(objKeyRowMetric);
                        System.Windows.Controls.Label objLabelConnectionError = new System.Windows.Controls.Label();
                        objLabelConnectionError.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                        objLabelConnectionError.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                        objLabelConnectionError.Content = "Unable to connect with your Office 365 tenant. Please check your network connection and try again.";
                        objLabelConnectionError.FontSize = 14;
                        objLabelConnectionError.Foreground = Brushes.Red;
                        System.Windows.Controls.Grid.SetRow(objLabelConnectionError, 0);
                        objKeyGridMetric.Children.Add(objLabelConnectionError);
                        // Grid.Row is an attached property stored on reportChart itself, so it can
                        // still be read after the chart has been removed from the grid. The error
                        // grid takes over that row.
                        int iElementRow = System.Windows.Controls.Grid.GetRow(reportChart);
                        // Any child still at index 1 after the removals is dropped. When one other
                        // child remains, adding the error grid leaves exactly two children, which
                        // is the count RestoreLayout checks before removing index 1.
                        if (ChartLayoutGrid.Children.Count > 1)
                        {
                            ChartLayoutGrid.Children.RemoveAt(1);
                        }
                        System.Windows.Controls.Grid.SetRow(objKeyGridMetric, iElementRow);
                        ChartLayoutGrid.Children.Add(objKeyGridMetric);
                    
                }));
                // This flag is set right after the work is queued, so it can be true before the
                // error grid is actually on screen.
                errorShown = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "ConnectionNotAvailable", ex.Message);
            }
        }

        /// <summary>
        /// Reverses ShowConnectionError on the UI thread. Precondition: the re-added elements must
        /// have no parent, because WPF throws when an element that already has a logical parent is
        /// added to another children collection. Call it only after ShowConnectionError has
        /// detached them.
        /// </summary>
        private void RestoreLayout()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                        // Two children is the state ShowConnectionError leaves: one surviving
                        // element at index 0 and the error grid at index 1. Any other count leaves
                        // the collection untouched here.
                        if (ChartLayoutGrid.Children.Count == 2)
                        {
                            ChartLayoutGrid.Children.RemoveAt(1);
                        }
                        reportChart.Visibility = Visibility.Visible;
                        buttonPanel.Visibility = Visibility.Visible;
                        filterPanel.Visibility = Visibility.Visible;
                        // Export and emailButton stay disabled while controls are re-parented. They are
                        // enabled again only after detailGrid is back in the layout.
                        exportButton.IsEnabled = false;
                        emailButton.IsEnabled = false;
                        // Re-adding restores only membership and child order. Each element's
                        // position comes from its attached Grid row and column, which were kept
                        // while it was detached.
                        ChartLayoutGrid.Children.Add(PeriodLabel);
                        ChartLayoutGrid.Children.Add(FilterComboBox);
                        ChartLayoutGrid.Children.Add(reportChart);
                        ChartLayoutGrid.Children.Add(chartPanel);
                        ChartLayoutGrid.Children.Add(buttonPanel);
                        detailGrid.Children.Add(dateLabel);
                        detailGrid.Children.Add(filterPanel);
                        ChartLayoutGrid.Children.Add(detailGrid);
                        exportButton.IsEnabled = true;
                        emailButton.IsEnabled = true;
                    
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ControlRearrange", ex.Message);
            }
        }

        /// <summary>
        /// Collapses every content element while data loads. It also clears a leftover "No records
        /// to display" message, or any text containing "Unable", so that HideLoadingPanel does not
        /// bring stale status text back.
        /// </summary>
        private void ShowLoadingPanel()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                        contentGrid.Visibility = Visibility.Collapsed;
                        reportChart.Visibility = Visibility.Collapsed;
                        chartPanel.Visibility = Visibility.Collapsed;
                        PeriodLabel.Visibility = Visibility.Collapsed;
                        FilterComboBox.Visibility = Visibility.Collapsed;
                        // Content may be null, so it is checked before ToString is called. Any
                        // other non-empty text is kept and only hidden.
                        if (dateLabel.Content != null)
                        {
                            if (dateLabel.Content.ToString() == "No records to display" || dateLabel.Content.ToString().Contains("Unable"))
                            {
                                dateLabel.Content = "";
                            }
                        }
                        dateLabel.Visibility = Visibility.Collapsed;
                        filterPanel.Visibility = Visibility.Collapsed;
                        ReceiverDataGrid.Visibility = Visibility.Collapsed;
                        buttonPanel.Visibility = Visibility.Collapsed;
                    
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "LoadingPanelStart", ex.Message);
            }
        }

        /// <summary>
        /// Makes visible again exactly the nine elements ShowLoadingPanel collapses. It does not
        /// touch dateLabel's text, so whatever the load wrote there becomes visible.
        /// </summary>
        private void HideLoadingPanel()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                        contentGrid.Visibility = Visibility.Visible;
                        reportChart.Visibility = Visibility.Visible;
                        chartPanel.Visibility = Visibility.Visible;
                        PeriodLabel.Visibility = Visibility.Visible;
                        FilterComboBox.Visibility = Visibility.Visible;
                        dateLabel.Visibility = Visibility.Visible;
                        ReceiverDataGrid.Visibility = Visibility.Visible;
                        buttonPanel.Visibility = Visibility.Visible;
                        filterPanel.Visibility = Visibility.Visible;
                    
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "LoadingPanelStop", ex.Message);
            }
        }

        /// <summary>
        /// Static variant that works through the chartThree field and sets properties directly,
        /// without going through the Dispatcher. It must run on the UI thread; an off-thread call,
        /// or a null chartThree, throws inside the try and is only logged. Unlike ShowLoadingPanel,
        /// it clears only the exact "No records to display" text.
        /// </summary>
        public static void LoadingPanelStart1()
        {
            try
            {
                chartThree.contentGrid.Visibility = Visibility.Collapsed;
                chartThree.PeriodLabel.Visibility = Visibility.Collapsed;
                chartThree.FilterComboBox.Visibility = Visibility.Collapsed;
                chartThree.reportChart.Visibility = Visibility.Collapsed;
                chartThree.chartPanel.Visibility = Visibility.Collapsed;
                if (chartThree.dateLabel.Content != null)
                {
                    if (chartThree.dateLabel.Content.ToString() == "No records to display")
                    {
                        chartThree.dateLabel.Content = "";
                    }
                }
                chartThree.dateLabel.Visibility = Visibility.Collapsed;
                chartThree.ReceiverDataGrid.Visibility = Visibility.Collapsed;
                chartThree.buttonPanel.Visibility = Visibility.Collapsed;
                chartThree.filterPanel.Visibility = Visibility.Collapsed;
            
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "LoadingPanelStart1", ex.Message);
            }
        }

        private void OnProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                // The status updater is made cancelable with a marquee before any routine starts.
                statusUpdate.CanCancel = true;
                statusUpdate.MarqueeStyle = true;
                // Both fields are reset before the new run is routed, so a cancel request or count
                // from a previous run cannot affect this one.
                cancelRequested = false;
                insertedCount = 0;
                // Unrecognised process names fall through the switch, so only the reset above
                // takes effect.
                switch (e.ProcessName)
                {
                    case "E1":
                        LoadReport(true);
                        break;

                    case "E2":
                        FillSenderAttachmentChart(true);
                        break;

                    case "E3":
                        FillReceiverAttachmentChart(true);
                        break;

                    case "E4":
                        // Stored credentials are read with ToString at call time. A null value
                        // throws a NullReferenceException, which the catch below logs, and no
                        // enumeration starts.
                        CollectMailStatus(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true);
                        break;

                    case "E5":
                        EnumerateSenderAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true);
                        break;

                    case "E6":
                        EnumerateReceiverAttachments(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true);
                        break;

                    case "E7":
                        FillTopDistributionGroup(true);
                        break;

                    case "E8":
                        EnumerateTopDistributionGroup(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true);
                        break;

                    case "E9":
                        FillTopOneDriveUsers(true);
                        break;

                    case "E10":
                        EnumerateTopOneDriveUsers(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), true);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "objStatusUpdater_ProcessStart", ex.Message);
            }
        }

        private void OnProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            
            // The flag is always set. When insertedCount is already above zero, this is the only
            // effect of the cancel.
            cancelRequested = true;
            if (insertedCount == 0)
            {

                // Here the try sits inside the lambda, so a failure of the status update on the UI
                // thread is logged rather than left to the Dispatcher.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                        try
                        {
                            statusUpdate.OnProcessStatusUpdate("Cancellation in process...");
                        }
                        catch (Exception ex)
                        {

                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailStatus - objStatusUpdater_ProcessCancel", ex.Message);
                        }
                    
                }));

             // CancelAction runs on the caller's thread right after the message is queued, so it
             // may start before "Cancellation in process..." appears.
             CancelAction();

            }
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T, or default
        /// when none is found or an exception is logged. Each child's whole subtree is searched
        /// before its next sibling. For children [Border containing a ScrollViewer, ScrollViewer],
        /// searching for ScrollViewer returns the one inside the Border.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            try
            {
                int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < numVisuals; i++)
                {
                    // GetChild returns a DependencyObject, and the cast requires it to be a
                    // Visual. A failed cast lands in the catch, and child is still null at that
                    // point because any earlier match would already have ended the loop.
                    Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                    child = v as T;
                    if (child == null)
                    {
                        child = GetVisualChild<T>(v);
                    }
                    if (child != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportThree", "GetVisualChild()", ex.Message);
            }
            return child;
        }

        /// <summary>
        /// Builds one column per property that TypeDescriptor reports for T, and one row per item.
        /// Nullable property types are unwrapped because a DataColumn cannot have a Nullable type,
        /// and null values are stored as DBNull. An empty list yields the columns and no rows.
        /// </summary>
        public DataTable ConvertToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in properties)
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);

            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            // T must expose properties named Key and Value, for example
            // KeyValuePair<string,double>; otherwise Columns["Key"] is null and this line throws,
            // since there is no try. A pair ("user1", 2.5) ends up as SMTP Address = user1 and
            // Attachment Size(MB) = 2.5.
            table.Columns["Key"].ColumnName = "SMTP Address";
            table.Columns["Value"].ColumnName = "Attachment Size(MB)";
            // AcceptChanges marks every added row as Unchanged, so the table starts with no
            // pending edits.
            table.AcceptChanges();

            return table;

        }

        private static bool IsHttpsUrl(string absoluteUri)
        {
            bool securityTag = false;
            Uri targetUriObject = new Uri(absoluteUri);
            if (targetUriObject.Scheme == "https")
            {
                securityTag = true;
            }
            return securityTag;
        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature. It returns true only when the
        /// policy reports no errors; any name mismatch, chain error or missing certificate returns
        /// false.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
            {
                return true;
            }
            return false;
        }
        // Refer to the proxy server configuration.
        private static WebProxy ConfigureDefaultProxy()
        {
            // Reads the system default proxy. When it has an address, the current user's default
            // network credentials are attached, and a new WebProxy with the same address, bypass
            // settings and credentials is installed as WebRequest's process-wide default. Without
            // an address, nothing global changes. Either way, the object returned is the proxy
            // that was read, not the installed copy.
            WebProxy defaultProxy = WebProxy.GetDefaultProxy();
            if (defaultProxy.Address != null)
            {
                defaultProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new
                    WebProxy(
                             defaultProxy.Address,
                             defaultProxy.BypassProxyOnLocal,
                             defaultProxy.BypassList,
                             defaultProxy.Credentials);
            }
            return defaultProxy;
        }

        private void OnShowItemsClick(object sender, RoutedEventArgs e)
        {
            // Show does not block, so every click opens another independent window.
            ItemDisplayWindow win = new ItemDisplayWindow();
            win.Show();
        }

        private object ConvertValueToDbType(object objValueToConvert, string strFieldType)
        {
            // Convert the value from any .NET type to a
            // database type.
            try
            {
                // Only for "System.String" are single quotes doubled, so it's becomes it''s; the
                // default branch below then returns that text.
                if (null != objValueToConvert && strFieldType=="System.String" && objValueToConvert.ToString().Contains("'"))
                {
                    objValueToConvert = objValueToConvert.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message); }
            // The fallback result is captured here. A branch that throws before assigning returns
            // this value, which is the input after quote doubling but before any comma or dot
            // stripping done below.
            object objDbValue = objValueToConvert;

            try
            {
                switch (strFieldType)
                {
                    case "System.Int64":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlInt64.Null;
                        else
                        {
                            // Thousands commas and every dot are removed before parsing, so
                            // "1,234.56" parses as 123456. Text that still does not parse is
                            // logged, and the original "1,234.56" string is returned.
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), ','))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(",", "");
                            }
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), '.'))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(".", "");
                            }
                            objDbValue = Int64.Parse(objValueToConvert.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            // The ASCII bytes of the text are used only when the input is not
                            // already a byte array; an existing byte[] is returned unchanged by
                            // the next line.
                            objDbValue = Encoding.ASCII.GetBytes(objValueToConvert.ToString());
                            objDbValue = objValueToConvert as byte[] ?? (byte[])objDbValue;
                        }
                        break;
                    case "System.Boolean":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            // The yes, no, 1 and 0 words are matched case-insensitively and mapped
                            // to true or false text; anything else goes straight to Boolean.Parse.
                            // "YES" becomes true, while "2" throws, is logged, and is returned as
                            // "2".
                            if (objValueToConvert.ToString().ToLower() == "yes")
                            {
                                objValueToConvert = "true";
                            }
                            if (objValueToConvert.ToString().ToLower() == "no")
                            {
                                objValueToConvert = "false";
                            }
                            if (objValueToConvert.ToString().ToLower() == "1")
                            {
                                objValueToConvert = "true";
                            }
                            if (objValueToConvert.ToString().ToLower() == "0")
                            {
                                objValueToConvert = "false";
                            }
                            objDbValue = Boolean.Parse(objValueToConvert.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (objValueToConvert != null)
                        {
                            // The result is text in "yyyy-MM-dd HH:mm:ss" form, not a DateTime, so
                            // callers receive a string. A DateTime input passes through
                            // Convert.ToDateTime unchanged before it is formatted.
                            DateTime dt = Convert.ToDateTime(objValueToConvert, CultureInfo.InvariantCulture);

                            objDbValue = dt.ToString("yyyy-MM-dd HH:mm:ss");
                            objDbValue = string.Format("{0}", objDbValue);

                        }
                        else
                            objDbValue = System.Data.SqlTypes.SqlDateTime.Null;
                        break;
                    case "System.DateTimeOffset":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlDateTime.Null;
                        else
                        {
                            // Handled exactly like System.DateTime, including the same text
                            // result; a null input also maps to SqlDateTime.Null.
                            DateTime dt = Convert.ToDateTime(objValueToConvert, CultureInfo.InvariantCulture);

                            objDbValue = dt.ToString("yyyy-MM-dd HH:mm:ss");
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                    case "System.Decimal":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlDecimal.Null;
                        else
                        {
                            // Only commas are removed here, and the dot stays as the decimal point
                            // under invariant culture, so "1,234.56" becomes 1234.56m. The Double
                            // branch follows the same rule.
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), ','))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(",", "");
                            }
                            objDbValue = Decimal.Parse(objValueToConvert.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlDouble.Null;
                        else
                        {
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), ','))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(",", "");
                            }
                            objDbValue = Double.Parse(objValueToConvert.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlInt32.Null;
                        else
                        {
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), ','))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(",", "");
                            }
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), '.'))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(".", "");
                            }
                            // Same stripping as Int64. Values outside the Int32 range throw
                            // OverflowException, are logged, and return the original text.
                            objDbValue = Int32.Parse(objValueToConvert.ToString());
                        }
                        break;
                    case "System.Single":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlSingle.Null;
                        else
                        {
                            // Parsed with the current culture and without comma stripping. The
                            // parsed number is returned as its string form, so this branch only
                            // validates and normalises.
                            objDbValue = Single.Parse(objValueToConvert.ToString());
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                    case "System.Int16":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlInt16.Null;
                        else
                        {
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), ','))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(",", "");
                            }
                            if (System.Linq.Enumerable.Contains<char>(objValueToConvert.ToString(), '.'))
                            {
                                objValueToConvert = objValueToConvert.ToString().Replace(".", "");
                            }
                            // After stripping, "40,000" becomes 40000, which is above Int16's
                            // 32767, so it overflows and is logged; the original "40,000" is
                            // returned.
                            objDbValue = Int16.Parse(objValueToConvert.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (null == objValueToConvert)
                            objDbValue = TimeSpan.Zero;
                        else
                        {
                            // TimeSpan, Byte and Guid are each validated by parsing and then
                            // returned as text. For example, "1:30" becomes "01:30:00", "007"
                            // becomes "7", and a Guid comes back in hyphenated form.
                            objDbValue = TimeSpan.Parse(objValueToConvert.ToString());
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                    case "System.Byte":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlByte.Null;
                        else
                        {
                            objDbValue = Byte.Parse(objValueToConvert.ToString());
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                    case "System.Guid":
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlGuid.Null;
                        else
                        {
                            objDbValue = Guid.Parse(objValueToConvert.ToString());
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                    default:
                        if (null == objValueToConvert)
                            objDbValue = System.Data.SqlTypes.SqlString.Null;
                        else
                        {
                            // Any unlisted type name, including "System.String", returns the
                            // value's string form; null becomes SqlString.Null.
                            objDbValue = objValueToConvert;
                            objDbValue = string.Format("{0}", objDbValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            // return the resulting data type.
            return objDbValue;
        }

        /// <summary>
        /// DBType chooses the connection used: 0 means the OLE DB connection, 1 means SQL Server,
        /// and any other value means SQLite. The matching connection must be open; otherwise the
        /// method returns false without querying. Failures are logged and also yield false.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType)
        {
            bool createDBflag = false;
            SqlCommand comchkdb = null;
            SQLiteCommand sqlcheckhistorydb = null;
            Object response = null;
            try
            {
                if (DBType == 0)//Microsoft Access
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        DataTable dataTable = null;
                        dataTable = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            // Only schema rows whose TABLE_TYPE is "TABLE" count, and the name
                            // must match with exact, case-sensitive string equality.
                            if (dataTable.Rows[i].ItemArray[dataTable.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && dataTable.Rows[i].ItemArray[dataTable.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                            {
                                createDBflag = true;
                            }
                        }
                    }
                }
                else if (DBType == 1)//MS SQL
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        // An empty TableName makes Quotes return "", leaving a query that ends in
                        // "=", which fails, is logged, and returns false.
                        comchkdb = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=" + Quotes(TableName), connection);
                        response = comchkdb.ExecuteScalar();
                        comchkdb.Dispose();
                        // The returned name must compare equal to TableName under CompareTo. A
                        // server match that differs only in letter case therefore still yields
                        // false.
                        if (null != response)
                            if (TableName.CompareTo(response) == 0)
                            {
                                createDBflag = true;
                            }
                    }
                }
                else // SQLite
                {
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                    {
                        var SqliteStatement = string.Format("SELECT name FROM sqlite_master WHERE type = 'table' and name = {0} ORDER BY 1", MailSuite.Support.Common.Quotes(TableName));
                        
                        sqlcheckhistorydb = new SQLiteCommand(SqliteStatement, sqliteConn);
                        response = sqlcheckhistorydb.ExecuteScalar();
                        sqlcheckhistorydb.Dispose();
                        if (null != response)
                            if (TableName.CompareTo(response) == 0)
                            {
                                createDBflag = true;
                            }
                    }
                }                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ChartingReportFour", "DoesTableExistsInDatabase()", ex.Message);
            }
            return createDBflag;
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any inner ones, so it's becomes 'it''s'. Null or
        /// empty input returns "" with no quotes at all.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
                return "'" + varData.Replace("'", "''") + "'";
            else
                return "";
        }

        /// <summary>
        /// Loads settings from ServerSettings.XML, which returns a connection object and a database
        /// kind: 0 OLE DB, 1 SQL Server, 2 SQLite. It then reads user names and last logins from
        /// the newest session in TableName. It returns a two-column label/value table with four
        /// rows when the newest and oldest logins belong to different users, and two rows
        /// otherwise. On any failure it logs and returns whatever ReturnTable holds so far.
        /// </summary>
        private DataTable GetSummaryTable(string TableName)
        {
            DataTable SummaryDataTable = new DataTable();
            DataTable ReturnTable = new DataTable();
            try
            {
                SPOnlineReporter.DatabaseSettings objgetdbsettings = new SPOnlineReporter.DatabaseSettings();
                var log = getLogFOlder();
                string strMailboxSettingsFileName = string.Format(@"{0}\{1}\{2}.XML", log, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string strSQLServerName = string.Empty;
                string strSQLDatabaseName = string.Empty;
                string strSQLAuthenticationinfo = string.Empty;
                short iSQLServerCheck = 0;
                // iDbType starts at 0, so if the settings call does not set it, the OLE DB branch
                // is taken. A value above 2 leaves SummaryDataTable empty.
                short iDbType = 0;
                var sqlconn = objgetdbsettings.GetSqlServerSettingsFromXML(strMailboxSettingsFileName, ref iSQLServerCheck, ref strSQLServerName, ref strSQLDatabaseName, ref strSQLAuthenticationinfo, ref iDbType, MailSuite.Support.Valuestore.TenantName);
                // Square brackets delimit the table name, and any "]" in it is doubled, so a]b
                // becomes [a]]b].
                string quotedTableName = "[" + TableName.Replace("]", "]]") + "]";
                if (iDbType == 0)//Download Report from Microsoft Access DB
                {
                    OleDbConnection oledbconn = (OleDbConnection)sqlconn;
                    // The inner MAX picks the highest MSession IndexID, restricting rows to the
                    // latest session; rows are ordered newest login first.
                    string selectcomtext = "select [User Name],[Last Login] FROM " + quotedTableName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + quotedTableName + ") order by [Last Login] desc";
                    using (OleDbCommand sqlcmd = new OleDbCommand(selectcomtext, oledbconn))
                    {
                        using (OleDbDataAdapter sqlap = new OleDbDataAdapter(sqlcmd)) { sqlap.Fill(SummaryDataTable); }
                    }

                }
                else if (iDbType == 1)//Download Report from Microsoft SQL Server
                {
                    SqlConnection connection = (SqlConnection)sqlconn;
                    string selectcomtext = "select [User Name],[Last Login] FROM " + quotedTableName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + quotedTableName + ") order by [Last Login] desc";
                    using (SqlCommand sqlcmd = new SqlCommand(selectcomtext, connection))
                    {
                        using (SqlDataAdapter sqlap = new SqlDataAdapter(sqlcmd)) { sqlap.Fill(SummaryDataTable); }
                    }
                }
                else if (iDbType == 2)//Download Report from SQLite
                {
                    SQLiteConnection sqliteConn = (SQLiteConnection)sqlconn;
                    string selecttext = "select [User Name],[Last Login] FROM " + quotedTableName + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + quotedTableName + ") order by [Last Login] desc";
                    using (SQLiteCommand sqlitecmd = new SQLiteCommand(selecttext, sqliteConn))
                    {
                        using (SQLiteDataAdapter comsqllitedaptexpanalytics = new SQLiteDataAdapter(sqlitecmd)) { comsqllitedaptexpanalytics.Fill(SummaryDataTable); }
                    }
                }
                // With no rows, Min and Max of the nullable list return null, drMin and drMax are
                // null, and indexing them throws. The catch then returns a ReturnTable without
                // columns.
                var lstDateOnly = SummaryDataTable.AsEnumerable().Select(m => m.Field<DateTime?>("Last Login")).ToList();
                var minDate = lstDateOnly.Min();//Min Date
                var maxDate = lstDateOnly.Max(); //Max Date
                // FirstOrDefault takes the first matching row in query order. With logins A at t3,
                // B at t1 and C at t1, where t3 is later than t1, the max user is A and the min
                // user is B.
                DataRow drMin = SummaryDataTable.AsEnumerable().Where(m => m.Field<DateTime>("Last Login") == minDate).FirstOrDefault();
                DataRow drMax = SummaryDataTable.AsEnumerable().Where(m => m.Field<DateTime>("Last Login") == maxDate).FirstOrDefault();

                var minUser = (string)drMin["User Name"];
                var maxUser = (string)drMax["User Name"];
                ReturnTable.Columns.Add(new DataColumn("LabelTextValue", typeof(string)));
                ReturnTable.Columns.Add(new DataColumn("ColumnValue", typeof(string)));
                // A single row, or one user holding both extremes, writes only the Most Active
                // pair.
                if (minUser != maxUser)
                {
                    ReturnTable.Rows.Add("Most Active User  : ", maxUser);
                    ReturnTable.Rows.Add("Last Login Date  : ", maxDate);
                    ReturnTable.Rows.Add("Least Active User : ", minUser);
                    ReturnTable.Rows.Add("Last Login Date  : ", minDate);
                }
                else
                {
                    ReturnTable.Rows.Add("Most Active User  : ", maxUser);
                    ReturnTable.Rows.Add("Last Login Date  : ", maxDate);
                }
                ReturnTable.AcceptChanges();
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, " SummaryTableActive()", ex.Message); }
            return ReturnTable;
        }
    }
}
