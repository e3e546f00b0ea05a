/*
 * Runs the toolbar and dialog handlers of a report view that covers distribution group activity,
 * DLP and bounced-mail reports, and picks each action's path from strReportId or strReportName.
 * Refresh opens the selection dialog for the current report, stores its choices in shared fields
 * (dicSelection, mainDateVal, Valuestore.RecipientCollection), starts an enumeration on a
 * background task where the report has one, and starts a ProcessStatusUpdater tagged with a
 * process code. Filter builds a parenthesized condition from FrmFilter and hands it to the Fill
 * method for the report. The date helpers turn a mode plus a date, or a from/to pair, into one
 * "MM/dd/yyyy&MM/dd/yyyy" range string. Chart, export and email actions read from
 * DtGrdAnalyticsReports or from session rows loaded into grdTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using System.IO;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using MsgBox = System.Windows.MessageBox;
using WPFColor = System.Windows.Media.Color;
using WPFBrushes = System.Windows.Media.Brushes;
using GraphService = Microsoft.Graph.GraphServiceClient;
using ExchangeMailExtractor;
using System.Net;

using TextBox = System.Windows.Controls.TextBox;
using ExportFileDlg = O365Planning.Common.ExportFileDlg;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds an ExchangeService, gives it credentials from Valuestore, sets its proxy and
        /// fixed Office 365 EWS endpoint, passes it through ExchangeMail.Connect and returns it.
        /// </summary>
        private async System.Threading.Tasks.Task<ExchangeService> GetExchangeService()
        {
            ExchangeMail mailExtractor = new ExchangeMail();
            ExchangeService service = new ExchangeService();

            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);

            // Valuestore.UseMFA picks the credential type: without MFA the stored user name and
            // password become WebCredentials, and with MFA an OAuth token is requested for the
            // delegated EWS scope.
            if (!Valuestore.UseMFA)
            {
                service.Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password);
            }
            else
            {
                string accessToken = string.Empty;
                accessToken = await MailSuite.Support.Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                // An empty token is only logged, so no credentials are set in this branch, and the
                // method still configures, connects and returns the service.
                if (!string.IsNullOrEmpty(accessToken))
                    service.Credentials = new OAuthCredentials(accessToken);
                else
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetExchangeService", "EWS");
            }
               
            service.WebProxy = setProxy();
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            // The URL is assigned directly on the next line, so no autodiscover lookup is needed
            // to find the endpoint.
            service.EnableScpLookup = false;
            service.Url = new Uri(@"https://outlook.office365.com/EWS/Exchange.asmx");

            // The extractor gets the same user name and password as the basic credentials, with
            // empty domain and server names. GetInput runs before Connect, and both run only after
            // the service has its proxy, URL and credentials.
            mailExtractor.Username = Valuestore.UserName;
            mailExtractor.Domainname = string.Empty;
            mailExtractor.password = Valuestore.Password;
            mailExtractor.Servername = string.Empty;
            mailExtractor.GetInput();
            mailExtractor.Connect(service);

            return service;
        }

        /// <summary>
        /// Reads a "mode|value" string. For a mode that contains "On", value is a single date D.
        /// For any other mode, value is "from&amp;to". The result is always "start&amp;end" in
        /// MM/dd/yyyy form. For example, "On or before|D" gives (D minus one year)&amp;D.
        /// </summary>
        private string GetConversionDate(string strDate)
        {
            string strvalue = strDate;

            // Any first segment that contains "On" takes this branch. If it matches none of the
            // three cases, the default leaves strvalue as the original input, with the '|' still
            // in it.
            if (strvalue.Split('|').First().Contains("On"))
            {
                // The date text after the last '|' goes through ConvertValueToDbtype and then
                // Convert.ToDateTime, so its parsing follows the current culture.
                var value1 = ConvertValueToDbtype(strvalue.Split('|').Last(), "System.DateTime");

                switch (strvalue.Split('|').First())
                {
                    case "On":
                        // A single day: the start and end are the same date.
                        strvalue = System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy");
                        break;
                    case "On or before":
                        // Looks back one year from D. ConvertBounceDate1 and ConvertBounceDate
                        // look back two years for the same mode.
                        strvalue = System.Convert.ToDateTime(value1).AddYears(-1).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy");
                        break;                    
                    case "On or after":                        
                        // The range runs from D up to today's date and ignores the time of day.
                        strvalue = System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy") + "&" + System.DateTime.Today.Date.ToString("MM/dd/yyyy");
                        break;
                    default:
                        break;
                }
            }
            else
            {

                // Takes the text after the last '|'. When there is no '|', Split returns the whole
                // string, so the whole string is used.
                var value1 = strvalue.Split('|').Last();


                // If the text has no '&', First and Last return the same piece, so the range
                // collapses to a single day.
                var fromDate = ConvertValueToDbtype(value1.Split('&').First(), "System.DateTime");


                var toDate = ConvertValueToDbtype(value1.Split('&').Last(), "System.DateTime");

                // Re-emits both ends as MM/dd/yyyy, so input in another date format comes out in
                // one fixed form.
                strvalue = System.Convert.ToDateTime(fromDate).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(toDate).ToString("MM/dd/yyyy");
            }

            return strvalue;
        }
        /// <summary>
        /// Same conversion as GetConversionDate, but the mode comes from
        /// Valuestore.strAnalyticsDateRange and the date from Valuestore.strAnalyticsDateValue. "On
        /// or before" reaches back two years. There is no try/catch, so a parse failure reaches the
        /// caller.
        /// </summary>
        private string ConvertBounceDate1()
        {            
            string strvalue = Valuestore.strAnalyticsDateValue;           

            // The exact string in the switch decides the case. A mode that contains "On" but
            // matches no case returns the stored value unchanged.
            if (Valuestore.strAnalyticsDateRange.Contains("On"))
            {                
                switch (Valuestore.strAnalyticsDateRange)
                {
                    case "On":
                        strvalue = System.Convert.ToDateTime(strvalue).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(strvalue).ToString("MM/dd/yyyy");
                        break;
                    case "On or before":
                        strvalue = System.Convert.ToDateTime(strvalue).AddYears(-2).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(strvalue).ToString("MM/dd/yyyy");
                        break;

                    case "On or after":
                        
                        strvalue = System.Convert.ToDateTime(strvalue).ToString("MM/dd/yyyy") + "&" + System.DateTime.Today.Date.ToString("MM/dd/yyyy");
                        break;
                    default:
                        break;
                }
            }
            else
            {

                // Splits on the literal text "to", so "A to B" gives "A " and " B". With no "to",
                // FirstOrDefault and LastOrDefault return the same piece, which yields a one-day
                // range.
                var value1 = ConvertValueToDbtype(strvalue.Split(new string[] { "to" }, StringSplitOptions.None).FirstOrDefault(), "System.DateTime");


                var value2 = ConvertValueToDbtype(strvalue.Split(new string[] { "to" }, StringSplitOptions.None).LastOrDefault(), "System.DateTime");

                strvalue = System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(value2).ToString("MM/dd/yyyy");
            }
                       

            return strvalue;
        }

        /// <summary>
        /// Works like ConvertBounceDate1, but parses single dates with InvariantCulture and catches
        /// every exception. strvalue is reassigned only after a conversion succeeds, so a failure
        /// logs the message and returns the raw Valuestore.strAnalyticsDateValue.
        /// </summary>
        private string ConvertBounceDate()
        {            
            string strvalue = Valuestore.strAnalyticsDateValue;
            
                try
                {

                    if (Valuestore.strAnalyticsDateRange.Contains("On"))
                    {
                        // InvariantCulture makes the parse independent of the user's regional
                        // settings, so month-first text such as "MM/dd/yyyy" reads the same on
                        // every machine.
                        var todaysdate = System.Convert.ToDateTime(strvalue, System.Globalization.CultureInfo.InvariantCulture);
                        switch (Valuestore.strAnalyticsDateRange)
                        {
                            case "On":
                                strvalue = todaysdate.ToString("MM/dd/yyyy") + "&" + todaysdate.ToString("MM/dd/yyyy");
                                break;
                            case "On or before":
                                // For date D this yields (D minus two years)&D, a wider window
                                // than the one-year look-back in GetConversionDate.
                                var dt = todaysdate.AddYears(-2);
                                strvalue = dt.ToString("MM/dd/yyyy") + "&" + todaysdate.ToString("MM/dd/yyyy");
                                break;
       
                            case "On or after":

                                strvalue = todaysdate.ToString("MM/dd/yyyy") + "&" + System.DateTime.Today.Date.ToString("MM/dd/yyyy");
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {

                        // A range value is "from to to". Each side goes through
                        // ConvertValueToDbtype and is then re-formatted, so both ends come out as
                        // MM/dd/yyyy joined by '&'.
                        var value1 = ConvertValueToDbtype(strvalue.Split(new string[] { "to" }, StringSplitOptions.None).FirstOrDefault(), "System.DateTime");


                        var value2 = ConvertValueToDbtype(strvalue.Split(new string[] { "to" }, StringSplitOptions.None).LastOrDefault(), "System.DateTime");

                        strvalue = System.Convert.ToDateTime(value1).ToString("MM/dd/yyyy") + "&" + System.Convert.ToDateTime(value2).ToString("MM/dd/yyyy");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConvertBounceDate", ex.Message);
                }
           

            return strvalue;
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the report's category, id and name into Valuestore so they are already
                // set when FrmFilter is created below.
                Valuestore.ReportCategory = strReportCategory;
                Valuestore.ReportId = strReportId;

                Valuestore.ReportName = strReportName;

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                FrmFilter objFilter = new FrmFilter(selectedColumns);
                // The filter dialog is modal. Its list count and sFilter flag are copied into
                // locals before Dispose.
                var result = objFilter.ShowDialog();
                var countrow = objFilter.lbFilter.Items.Count;
                var bfFilter = objFilter.sFilter;
                objFilter.Dispose();
                // Reloads only when the user confirmed and either at least one condition line
                // exists or sFilter is set.
                if (result == System.Windows.Forms.DialogResult.OK && (countrow > 0 || bfFilter == true))
                {
                    // The grid's ItemsSource is cleared and the grid is passed to FrmDisplay
                    // before that dialog is shown modally.
                    FrmDisplay objFrmDisply = new FrmDisplay(true);
                    this.DtGrdAnalyticsReports.ItemsSource = null;
                    objFrmDisply.dgvExchangeReports = this.DtGrdAnalyticsReports;
                    objFrmDisply.ShowDialog();

                    string filterVal = string.Empty;
                    // The list items are appended with no separator added, so each item's own text
                    // has to carry any joining operator.
                    for (int I = 0; I <= objFilter.lbFilter.Items.Count - 1; I++)
                    {
                        filterVal += objFilter.lbFilter.Items[I].ToString();
                    }


                    // Strips the "T0." table alias, so "T0.[Group Name] = 'x'" becomes "[Group
                    // Name] = 'x'". A non-empty result is wrapped in parentheses so it can be
                    // combined as one condition.
                    var strVal = filterVal.Replace("T0.", "");

                    if (!string.IsNullOrEmpty(strVal))                    
                        strVal = "(" + strVal + ")";

                    objFrmDisply.Dispose();

                    // Dispatches on the report id. DIG2 and DIG3 share the outbound fill, DLP2 and
                    // DLP3 get an "and " prefix, and an id not listed here reloads nothing.
                    if (strReportId == "DIG1")
                    {
                        FillDistributionInbound(null,strVal);
                    }
                    else if (strReportId == "DIG2" || strReportId == "DIG3")
                    {
                        FillDistributionOutbound(null,strVal);
                    }
                    else if (strReportId == "DLP1")
                    {                        
                        FillDLPUserPolicy(strVal);
                    }
                    else if (strReportId == "DLP2" || strReportId == "DLP3")
                    {                        
                        FillDLPPolicy("and " + strVal);
                    }
                    else if (strReportId == "BM1")
                    {
                        FillBounceMail(strVal);
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFilterGrid", ex.Message);
            }
        }



        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Copies the rows the grid's DataView currently exposes into a DataTable, so export
            // sees the view's current row filter and sort.
            DataTable dt = (DataTable)((DataView)this.DtGrdAnalyticsReports.ItemsSource).ToTable();
            string style = string.Empty;
            string exepath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
            Dictionary<string, string> mainDateRange = new Dictionary<string, string>();
            try
            {
                // CurrentPath gets each relative path by ref and returns a resolved path. exepath
                // points the export dialog at the error log file.
                style = MailSuite.Support.Product.CurrentPath(ref style);
                exepath = MailSuite.Support.Product.CurrentPath(ref exepath);


                ExportFileDlg objExportDlg = new ExportFileDlg(strReportName, exepath);

          

                if (objExportDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    bool IsValid;
                    // IsValid is false only under the VSSEvalNormal evaluation type and true
                    // otherwise. ExporttoLocal receives it as its fifth argument.
                    if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSSEvalNormal)
                        IsValid = false;
                    else
                        IsValid = true;

                    // Bounced-mail exports carry header pairs with the report name and
                    // strBounceDateRange. Every other report passes an empty dictionary.
                    if (strReportId == "BM1")
                    {
                        mainDateRange.Add("Report Name", "Bounced Mails");
                        mainDateRange.Add("Date Range", strBounceDateRange);                        
                    }

                    string strExport = objExportDlg.folderPathValue;

                    // The export runs only when the dialog returned a folder. The success message
                    // then depends only on whether a file exists at filePath.
                    if (!string.IsNullOrEmpty(strExport))
                    {
                        ExportExchg objEx = new ExportExchg();
                        objEx.ExporttoLocal((DataTable)dt, objExportDlg.filePath, OverwriteCondition.overwrite, strReportName, IsValid, mainDateRange, "");
                    }

                    if (System.IO.File.Exists(objExportDlg.filePath))
                    {
                        System.Windows.MessageBox.Show("Report  '" + strReportName + "'  Exported Successfully", "Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    else
                    {
                        System.Windows.MessageBox.Show("Operation un-Successful. \n Check the log files for details.", "Summary", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExport_Click", ex.Message);
            }
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mail form receives a DataTable copy of the grid's current view together with
                // the report name.
                FrmE_Mail frmmail = new FrmE_Mail(((DataView)this.DtGrdAnalyticsReports.ItemsSource).ToTable(), this.strReportName, "");
                frmmail.ShowDialog();
                frmmail.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnEmail_Click", ex.Message);
            }
        }

        /// <summary>
        /// The grids use Collapsed and give up their layout space, while the labels use Hidden and
        /// keep theirs. The bold button marks the active view.
        /// </summary>
        private void btnReportView_Click(object sender, RoutedEventArgs e)
        {
            this.GrdReportView.Visibility = Visibility.Visible;
            this.GrdChartView.Visibility = Visibility.Collapsed;
            this.reportlbl.Visibility = Visibility.Visible;
            this.chartlbl.Visibility = Visibility.Hidden;
            this.btnChartView.FontWeight = FontWeights.Normal;
            this.btnReportView.FontWeight = FontWeights.Bold;
        }

        private void btnChartView_Click(object sender, RoutedEventArgs e)
        {
            this.GrdReportView.Visibility = Visibility.Collapsed;
            this.GrdChartView.Visibility = Visibility.Visible;
            this.reportlbl.Visibility = Visibility.Hidden;
            this.chartlbl.Visibility = Visibility.Visible;
            this.btnChartView.FontWeight = FontWeights.Bold;
            this.btnReportView.FontWeight = FontWeights.Normal;

            // Each switch to the chart view rebuilds the chart from current data through
            // GetSpecificItem.
            GetSpecificItem();
        }

        /// <summary>
        /// Resets the combo's text to the prompt after it closes, so it keeps showing the
        /// placeholder rather than a chosen column.
        /// </summary>
        private void grupCombo_DropDownClosed(object sender, EventArgs e)
        {
            this.grupCombo.Text = "<-- Select columns -->";
        }

        private void grupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.grupCombo.Text = "<-- Select columns -->";
        } 

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strTitle = string.Empty;

                // The selected column list is cleared on every refresh, before any dialog opens,
                // so it is emptied even if the user cancels.
                selectedColumns.Clear();


                if (strReportId.Contains("DIG"))
                {
                    if (strReportId != "DIG3")
                        strTitle = "Distribution Group";
                    else
                        strTitle = "Top Distribution Group";

                    // DIG3 changes only the dialog title. After the dialog, the branch is chosen
                    // by strReportName, not by the id.
                    ConversationDialogWindow mw = new ConversationDialogWindow(strTitle);
                    mw.lblContent.Content = "Select Distribution Group";
                    mw.Owner = System.Windows.Application.Current.MainWindow;
                    var result = mw.ShowDialog();
                    if (result == true)
                    {
                        // dicSelection is replaced by the dialog's dictionary. mainDateVal keeps a
                        // single entry taken from the first property row, so an empty lstProp
                        // throws here and the exception is logged.
                        dicSelection.Clear();
                        mainDateVal.Clear();
                        dicSelection = mw.dicGrpSel;
                        mainDateVal.Add(mw.lstProp[0].FieldDate, mw.lstProp[0].FieldValue);
                        if (strReportName == "Distribution Group Activity - Inbound Mails")
                        {
                            IsRunning = true;
                            // The enumeration runs on a pool thread and is not awaited, so this
                            // handler goes straight on to start the status updater. Exceptions
                            // inside the task do not reach the catch below. IsRunning is set
                            // before the task starts.
                            System.Threading.Tasks.Task.Run(async () => {
                                await EnumerateDistributionInboundGroup(Valuestore.UserName, Valuestore.Password);
                            });
                            // Each refresh creates a new updater, wires its start and cancel
                            // events to this control, and starts it with a process code. Inbound
                            // uses E1, while outbound and the top-10 report share E2.
                            objStatusUpdater = new ProcessStatusUpdater(true);
                            objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                            objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                            objStatusUpdater.StartProcess(null, "E1", null);
                        }
                        else if (strReportName == "Distribution Group Activity - Outbound Mails")
                        {
                            IsRunning = true;
                            System.Threading.Tasks.Task.Run(async () => {
                                await EnumerateDistributionOutboundGroup(Valuestore.UserName, Valuestore.Password);
                            });
                            objStatusUpdater = new ProcessStatusUpdater(true);
                            objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                            objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                            objStatusUpdater.StartProcess(null, "E2", null);
                        }
                        else if (strReportName == "Top 10 Users Mail Activity")
                        {
                            // Top 10 uses the outbound enumeration and the E2 code, and
                            // additionally shows the summary grid.
                            IsRunning = true;
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                await EnumerateDistributionOutboundGroup(Valuestore.UserName, Valuestore.Password);
                           });
                            objStatusUpdater = new ProcessStatusUpdater(true);
                            objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                            objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                            objStatusUpdater.StartProcess(null, "E2", null);
                            this.stckSummaryGrid.Visibility = Visibility.Visible;                                                                                              
                        }
                    }
                }
                else if (strReportId == "BM1")
                {
                    // The bounced-mail selector is seeded with the current recipient collection
                    // and credentials. Only a non-empty collection returned from it is saved back
                    // to Valuestore and triggers EnumerateBounceMail under code E9.
                    Mail_Analytics.MainWindow mw = new Mail_Analytics.MainWindow("Bounced Mails", "MA12","lstMailVolumeReport");
                    mw.Reports = 0;
                    mw.MailboxReport = true;
                    mw.UseUsers = true;
                    mw.UserSelectionColl = Valuestore.RecipientCollection;
                    mw.Owner = System.Windows.Application.Current.MainWindow;
                    mw.UserName = Valuestore.UserName;
                    mw.Password = Valuestore.Password;
                    mw.ShowDialog();
                    if (mw.Recipientcollection != null && mw.Recipientcollection.Count > 0)
                    {
                        Valuestore.RecipientCollection = mw.Recipientcollection;
                        IsRunning = true;
                        System.Threading.Tasks.Task.Run(async () => {
                            await EnumerateBounceMail(Valuestore.UserName, Valuestore.Password);
                        });
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E9", null);
                    }
                }
                else if (strReportId == "DLP1")
                {
                    // DLP1 opens no selection dialog and starts no task here. It only starts the
                    // status updater with code E8.
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, "E8", null);
                }
                else if (strReportId == "DLP2")
                {
                    DlpDialogSource dlgDLP = new DlpDialogSource();
                    dlgDLP.Owner = System.Windows.Application.Current.MainWindow;
                    dlgDLP.ShowInTaskbar = false;
                    var resultDLP = dlgDLP.ShowDialog();
                    if (resultDLP == true)
                    {
                        // dicSelection holds one entry that maps the dialog's strPersonalDate to
                        // chkContent. DLP2 and DLP3 differ only in the E5 or E6 code and in
                        // whether the summary grid is shown.
                        dicSelection.Clear();
                        dicSelection.Add(dlgDLP.strPersonalDate, dlgDLP.chkContent);                                                
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E5", null);
                        this.stckSummaryGrid.Visibility = Visibility.Visible;
                    }
                }
                else if (strReportId == "DLP3")
                {
                    DlpDialogSource dlgDLP = new DlpDialogSource();
                    dlgDLP.Owner = System.Windows.Application.Current.MainWindow;
                    dlgDLP.ShowInTaskbar = false;
                    var resultDLP = dlgDLP.ShowDialog();
                    if (resultDLP == true)
                    {
                        dicSelection.Clear();
                        dicSelection.Add(dlgDLP.strPersonalDate, dlgDLP.chkContent);                        
                        objStatusUpdater = new ProcessStatusUpdater(true);
                        objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(this.objStatusUpdater_ProcessStart);
                        objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(this.objStatusUpdater_ProcessCancel);
                        objStatusUpdater.StartProcess(null, "E6", null);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefresh_Click", ex.Message);
            }
        }

        private void btnGenerateChart_Click(object sender, RoutedEventArgs e)
        {
            // The IsInitialized check keeps GetSpecificItem from running before the control has
            // finished initializing.
            if (IsInitialized)
            {
                GetSpecificItem();
            }
        }
        private void cboFolders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string val = ((System.Windows.Controls.ComboBox)sender).SelectedItem as String;

                // This guard covers SelectionChanged events raised while the XAML is still
                // loading. Any exception here is discarded without being logged.
                if (IsInitialized)
                {
                    GetSpecificItem();
                }
            }
            catch (Exception)
            {
            }
        }


        private void GetChartAxes()
        {

            // Clears series and axes before the reload, so the chart never mixes old and new data.
            ChartAnalytics.Series.Clear();
            ChartAnalytics.Axes.Clear();

                short type = 0;
                string strtableName = string.Empty;
                // Gets a fresh table on every call, so rows from an earlier session or report do
                // not carry over.
                grdTable = new DataTable();
                // Any report name other than the inbound one reads the outbound table, which
                // includes the top-10 report.
                if (strReportName == "Distribution Group Activity - Inbound Mails")
                {
                    strtableName = "GetDistributionInbound_tbl";
                }
                else
                {
                    strtableName = "GetDistributionOutbound_tbl";
                }
                // GetDBConnection reports the backend through type: 0 is OleDb, 1 is SQL Server
                // and 2 is SQLite. Any other value leaves grdTable empty.
                var connection = GetDBConnection(ref type);
                if (type == 0)
                {
                    OleDbConnection aCon = (OleDbConnection)connection;
                    // Each backend runs the same query, which returns received date and group name
                    // for rows whose SessionID equals sesID.
                    using (var adapter = new OleDbCommand(@"select [Received Date], [Group Name] from " + strtableName + " where [SessionID] = " + sesID, aCon))
                    {
                        using (var aRd = new OleDbDataAdapter(adapter))
                        {
                            aRd.Fill(grdTable);
                        }
                    }
                }
                if (type == 1)
                {
                    SqlConnection gCon = (SqlConnection)connection;
                    using (var adapter = new SqlCommand(@"select [Received Date], [Group Name] from " + strtableName + " where [SessionID] = " + sesID + "", gCon))
                    {
                        using (var aRd = new SqlDataAdapter(adapter))
                        {
                            aRd.Fill(grdTable);
                        }
                    }
                }
                if (type == 2)
                {
                    SQLiteConnection sCon = (SQLiteConnection)connection;
                    using (var adapter = new SQLiteCommand(@"select [Received Date], [Group Name] from " + strtableName + " where [SessionID] = " + sesID + "", sCon))
                    {
                        using (var aRd = new SQLiteDataAdapter(adapter))
                        {
                            aRd.Fill(grdTable);
                        }
                    }
                }

                // GetSpecificItem draws the chart from the grdTable rows loaded above.
                GetSpecificItem();
        }


    }
}
