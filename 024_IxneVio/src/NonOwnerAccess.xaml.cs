/*
 * Shows a mailbox access report in a WPF data grid (lvReports), backed by report tables in an
 * Access, SQL Server or SQLite database chosen by Valuestore.DBType. ExchgLoadContent checks the
 * tenant and database settings and shows the rows already stored through FrmDisplay. If the grid
 * is still empty, or the last collection is at least DataRetentionSettings days old, it collects
 * fresh data through FunctionsOfMA.GetData and displays it again. Settings and report identity
 * pass through the static Valuestore, and the static LoadRecPicker flag allows at most one
 * automatic collection until a view is built with the three-argument constructor. After each load
 * the column checkbox combo and selectedColumns are rebuilt; filter, export, e-mail and column
 * refresh all use that list and the grid's DataView, so they expect a load to have happened first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Data.SQLite;
using WinForms = System.Windows.Forms;
using Task = System.Threading.Tasks.Task;
using ComboBox = System.Windows.Controls.ComboBox;
using ToolTip = System.Windows.Controls.ToolTip;
using Pelvera.Office.Application;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for NonOwnerAccess.xaml
    /// </summary>
    public partial class NonOwnerAccess : UserControl
    {
        #region Variables
        public short Report;
        /// <summary>
        /// SQL connection settings copied from Valuestore by MailboxAccessReport and
        /// CheckExistingData, then handed to Common.OpenSQLConnection in GetInfoForTabs.
        /// </summary>
        public string SqlServerName, SqlUserName, SqlPassword;
        public short SqlAthentication;
        /// <summary>
        /// As CheckCredValues tests it, 0 means the Access file at Valuestore.accessdblocation, 1 a
        /// SQL Server database named from the tenant, and 2 the SQLite file at
        /// Valuestore.SqliteDbLocation.
        /// </summary>
        public short DBType;
        public string TenantName, UserName, Password;
        public string ReportId, ReportName, ReportCategory;
        /// <summary>
        /// Collection scope handed to GetData; every load path here sets AllMailbox to true and
        /// SpecificMailbox to false.
        /// </summary>
        public bool SpecificMailbox, AllMailbox;
        public static string ReportTypeValue;
        public static DateTime StartDate;
        public static DateTime EndDate;
        /// <summary>
        /// Cleared by MailboxAccessReport; GetData is given Valuestore.RecipientCollection rather
        /// than this field.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection;
        /// <summary>
        /// Passed unchanged to GetData as its item search filter.
        /// </summary>
        public SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        private Dictionary<string, string[]> dicProxy;
        bool SameSelectedUsers;
        /// <summary>
        /// Static, so the flag is shared by every instance: the three-argument constructor sets it
        /// to true and ExchgLoadContent clears it just before collecting, which blocks further
        /// automatic collections.
        /// </summary>
        private static bool LoadRecPicker = true;
        /// <summary>
        /// Static and shared across instances; it holds the report type of the most recent
        /// collection run.
        /// </summary>
        public static string PreviousReportType = string.Empty;
        /// <summary>
        /// UIReportType, UIReportName and UIReportHeader come from the constructor and become the
        /// report category, report id and report name that are published to Valuestore before each
        /// load.
        /// </summary>
        private string UIReportType = string.Empty;
        private string UIReportName = string.Empty;
        private string UIReportHeader = string.Empty;
        private string ModuleName = "NonOwnerAccess";
        /// <summary>
        /// Filled as out parameters by Common.OpenSQLConnection; which of the three is meaningful
        /// depends on DBType, and all three are passed on so callees can choose.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteCOnn;
        public string ExportQuery = string.Empty;
        public bool SendAsPermission;
        public bool FullAccessPermission;
        private string userNameIndex = string.Empty;

        #region SPO Report
        public bool tabdisplay;
        public string ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation;
        public List<string> lstLicensePlans;
        public Dictionary<int, string[]> dicLicenseplans = null;
        #endregion
        #endregion
        /// <summary>
        /// Parameterless form leaves the UI report fields as empty strings and does not touch
        /// LoadRecPicker.
        /// </summary>
        public NonOwnerAccess()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Resets the shared LoadRecPicker, so the next ExchgLoadContent on any instance may
        /// collect data again.
        /// </summary>
        public NonOwnerAccess(String ReportType, String ReportName, String txtBlock)
        {
            InitializeComponent();
            LoadRecPicker = true;
            this.UIReportType = ReportType;
            this.UIReportName = ReportName;
            this.UIReportHeader = txtBlock;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Names of the columns kept by export, e-mail and column refresh; rebuilt from the grid or
        /// table columns after every load and from the checked combo boxes by GetSelectedItems.
        /// </summary>
        public List<string> selectedColumns = new List<string>();
        /// <summary>
        /// Publishes the report identity to Valuestore so the filter form can act on it, then
        /// reloads the grid through FrmDisplay only when the filter dialog ended with OK and holds
        /// at least one condition or an active type filter.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Valuestore.ReportCategory = UIReportType;
                Valuestore.ReportId = UIReportName;
                Mouse.OverrideCursor = Cursors.Wait;
                FrmFilter objFilterForm = new FrmFilter(selectedColumns);
                var isfilteredValue = objFilterForm.ShowDialog();
                // The list count and type filter flag are read before Dispose so that no values
                // are taken from a disposed form.
                int iFilterlbCount = objFilterForm.lbFilter.Items.Count;
                bool isTypeFilterActive = objFilterForm.sFilter;
                objFilterForm.Dispose();
                if (isfilteredValue == WinForms.DialogResult.OK)
                {
                    if (iFilterlbCount > 0 || isTypeFilterActive)
                    {
                        FrmDisplay frmDisplay = new FrmDisplay(true);
                        // Clearing ItemsSource makes the display form rebind the grid instead of
                        // adding to the old view.
                        lvReports.ItemsSource = null;
                        frmDisplay.dgvExchangeReports = lvReports;
                        frmDisplay.ShowDialog();
                        string filterQuery = frmDisplay.FilterQuery;
                        frmDisplay.Dispose();

                        // A non-empty FilterQuery from the display form means the rows are
                        // filtered, so the filter indicator panel is shown; otherwise it is
                        // collapsed.
                        if (!String.IsNullOrEmpty(filterQuery))
                        {
                            filteredPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            filteredPanel.Visibility = Visibility.Collapsed;
                        }
                    }
                    // The count is refreshed after any OK, including when nothing was reloaded.
                    numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnfilter_click", ex.Message);
            }
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportReport("");
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsExport_Click()", "ExportQuery can not be null");
        }

        /// <summary>
        /// Asks the user for a target file, copies the grid's DataView into a DataTable limited to
        /// selectedColumns, removes any existing file at that path, and writes the table through
        /// ExportTableToFile.
        /// </summary>
        public bool ExportReport(string ExportQuery)
        {
            List<string> tableNames;
            // Report table names are looked up from the same Valuestore identity that the load
            // paths publish.
            FunctionsOfMA.GetTableNames(Valuestore.ReportId, Valuestore.ReportCategory, Valuestore.ReportName, out tableNames);
            int tabCount = tableNames.Count;
            bool bSuccess = false;
            string sFileNameWithPath = string.Empty, sLocation = string.Empty, exportFileName = string.Empty;
            string strErrorLogName = @"Log\Pelvera Office 365 Management Suite ErrorLog.txt";

            try
            {
                exportFileName = Valuestore.ReportName;
                WinForms.Cursor.Current = WinForms.Cursors.WaitCursor;
                // Characters that are not allowed in file names are replaced, for example a report
                // name "Access: A/B=C" becomes "Access- A-B-C".
                exportFileName = exportFileName.Replace(":", "-");
                exportFileName = exportFileName.Replace("/", "-");
                exportFileName = exportFileName.Replace("=", "-");

                Dictionary<string, string> dictListDetails = new Dictionary<string, string>();
                dictListDetails.Add("Tenant Name", Valuestore.TenantName);
                dictListDetails.Add("Report Name", exportFileName);
                dictListDetails.Add("Source", UserName);
                // Product.CurrentPath expands both values against the application's current path;
                // the error log path is then given to the export dialog.
                sFileNameWithPath = Product.CurrentPath(ref sFileNameWithPath);
                strErrorLogName = Product.CurrentPath(ref strErrorLogName);

                O365Planning.Common.ExportFileDlg obExportFileDlg = new O365Planning.Common.ExportFileDlg(UIReportHeader, strErrorLogName);
                if (obExportFileDlg.ShowDialog() == WinForms.DialogResult.OK)
                {
                    // The grid source must be a DataView (set by FrmDisplay during a load); if no
                    // load has happened, the cast fails and the exception is logged by the outer
                    // catch.
                    DataTable Exporttable = ((DataView)lvReports.ItemsSource).ToTable();
                    DataTable _table = Exporttable.Copy();
                    // Columns are enumerated on the original table and removed from the copy,
                    // because removing from the collection being enumerated would throw.
                    foreach (DataColumn col in Exporttable.Columns)
                    {
                        if (!selectedColumns.Contains(col.ColumnName))
                            _table.Columns.Remove(col.ColumnName);
                    }
                    String strExportFilePath = obExportFileDlg.filePath;

                    //Delete file if it already exists
                    try
                    {
                        // A failure to delete is ignored, so the export still runs and the export
                        // routine receives whatever file is already there.
                        if (File.Exists(strExportFilePath))
                        {
                            File.Delete(strExportFilePath);
                        }
                    }
                    catch
                    {
                    }

                    ExportTableToFile(_table, strExportFilePath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportReport()", ex.Message);
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Runs the license check first so that Valuestore.gVssEvalType is current, then writes the
        /// table with a watermark only for the trial evaluation type and confirms success only if a
        /// file exists at the path afterwards.
        /// </summary>
        private void ExportTableToFile(DataTable dbTable, string exportPath)
        {
            try
            {
                ExportExchg ExportLog = new ExportExchg();
                OverwriteCondition oCondition = OverwriteCondition.overwrite;
                // The second assignment wins, so ExporttoLocal always receives the rename
                // condition.
                oCondition = OverwriteCondition.rename;
                bool Exportwatermarkvalue = false;
                // Module name is taken from Valuestore.CurrentModuleName; unless it equals one of
                // the names CheckEval tests, the record limits in Valuestore stay unchanged.
                CheckEval(false, Valuestore.CurrentModuleName, "6.2");
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEvalTrial)
                {
                    Exportwatermarkvalue = true;
                }
                else
                {
                    Exportwatermarkvalue = false;
                }
                ExportLog.ExporttoLocal(dbTable, exportPath, oCondition, UIReportHeader, Exportwatermarkvalue, null);
                if (File.Exists(exportPath))
                {
                    MessageBox.Show("Exported successfully", "Report Export",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under a generic export source name, not ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// Configures the license evaluator, then either registers the product or evaluates the
        /// license, and copies the results (evaluation type, per-module limits, license texts,
        /// evaluation days, edition flags) into static Valuestore fields that the rest of the
        /// program reads. Returns false when the evaluation period is over, when the type is the
        /// expired one, or when any exception occurs; otherwise it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            string strAppPath = string.Empty;
            ZalvaVik.Vss_LicEvaluation lic_Eval = new ZalvaVik.Vss_LicEvaluation();
            // The license data folder is a fixed three-level subfolder under the machine-wide
            // common application data folder.
            strAppPath = string.Format("{0}\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short dpCallMode, iRetVal;
            bool bretValue = true;

            try
            {
                if (lic_Eval != null)
                {
                    lic_Eval.SetAppPath(strAppPath);
                    lic_Eval.ProductLongName = "Pelvera Office 365 Management Suite";
                    lic_Eval.ProductShortName = "Office 365 Suite";
                    lic_Eval.ProductVersion = "6.3";
                    lic_Eval.ModuleName = strModuleName;
                    lic_Eval.ModuleVersion = strModuleVersion;
                    lic_Eval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool bValue = false;
                    lic_Eval.SetProductTitle("Pelvera Office 365 Management Suite", ref bValue);

                    if (blnRegisterProduct)
                    {
                        // A zero result from registration leaves the earlier evaluation type in
                        // place; any other value is cast straight to the evaluation type enum.
                        iRetVal = (short)lic_Eval.RegisterProduct();

                        if (iRetVal != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iRetVal;
                        }
                    }
                    else
                    {
                        dpCallMode = 1;

                        // In evaluation mode the evaluator's answer always replaces the stored
                        // type.
                        MailSuite.Support.Valuestore.gVssEvalType = lic_Eval.Evaluation("Office 365 Suite", "6.3", dpCallMode);
                    }

                    #region 3.4 merge issue
                    try
                    {
                        // Module names are matched exactly and case-sensitively; a name that
                        // matches none of these branches leaves every limit untouched.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // The limit is parsed from the evaluator's "records" entry; a
                                // missing key or a non-numeric value falls to the catch, which
                                // sets the limit to 0.
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(lic_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                            }

                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(lic_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = 0;
                            }
                        }

                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(lic_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(lic_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                            }
                        }

                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // All three export limits share one try, so if any one key is
                                // missing or not numeric, all three become 0, even the ones
                                // already parsed.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(lic_Eval.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(lic_Eval.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(lic_Eval.LicenseLimit["subfolders"]);

                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                            }
                        }

                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // As with the export limits, one bad entry zeroes all five manager
                                // limits.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(lic_Eval.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(lic_Eval.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(lic_Eval.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(lic_Eval.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(lic_Eval.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch { }
                    #endregion

                    MailSuite.Support.Valuestore.gstrLicenseType = lic_Eval.LicenseType;
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = lic_Eval.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = lic_Eval.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = lic_Eval.CustomerName;
                    MailSuite.Support.Valuestore.gblnEvalExpired = lic_Eval.IsEvalPeriodExpired;

                    // The expired-period flag alone is enough to make the method return false,
                    // whatever the evaluation type.
                    if (MailSuite.Support.Valuestore.gblnEvalExpired == true)
                    {
                        bretValue = false;
                    }

                    // Only the five listed types change day counts or edition flags; any other
                    // type skips the switch.
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.VSSEvalExpired:
                            // The expired type forces the expired flag to true even if the
                            // evaluator reported it as false.
                            MailSuite.Support.Valuestore.giMaxEvalDays = lic_Eval.GetTotalPeriod();
                            MailSuite.Support.Valuestore.gblnEvalExpired = true;
                            bretValue = false;
                            break;
                        case Valuestore.VSSEvalType.VSSEvalTrial:
                            MailSuite.Support.Valuestore.giMaxEvalDays = lic_Eval.GetTotalPeriod();

                            if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                            {
                                // The current evaluation day is stored only while the period is
                                // still running, so an expired trial keeps the previous value.
                                MailSuite.Support.Valuestore.giNthEvalDay = lic_Eval.GetNthDay();
                            }

                            // With a 30-day period the message reads "This is a 30-day evaluation
                            // version of" followed by the product name; the expiry message is the
                            // same text with a trailing space.
                            MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.ProdEvaluationCommercial:
                            MailSuite.Support.Valuestore.giMaxEvalDays = lic_Eval.GetTotalPeriod();

                            if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                            {
                                MailSuite.Support.Valuestore.giNthEvalDay = lic_Eval.GetNthDay();
                            }
                            break;

                        case Valuestore.VSSEvalType.VSSEvalFullVersion:
                            // GB_IsCorporate is only ever set to true here, never cleared.
                            MailSuite.Support.Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.VSSEvalFullEdition:

                            MailSuite.Support.Valuestore.GB_FullVersion = true;
                            break;
                    }
                    lic_Eval = null;

                    // This final test overrides GB_FullVersion as set by the switch: it is true
                    // for these four types and false for all others, including the trial.
                    if (MailSuite.Support.Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEvalFullVersion
                        || MailSuite.Support.Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdEvaluationCommercial
                        || MailSuite.Support.Valuestore.gVssEvalType == Valuestore.VSSEvalType.ProdEvalutionOEM
                        || MailSuite.Support.Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEvalFullEdition)
                    {

                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception shows a configuration warning and returns false; Valuestore fields
                // already written before the failure keep their new values.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (lic_Eval != null) lic_Eval = null;
                bretValue = false;
            }
            return bretValue;
        }
        /// <summary>
        /// Sends the grid rows, limited to selectedColumns in the same way as export, to the e-mail
        /// form together with the report heading; a grid without a DataView source causes an
        /// exception that is logged.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable Exporttable = ((DataView)lvReports.ItemsSource).ToTable();
                DataTable _table = Exporttable.Copy();
                foreach (DataColumn col in Exporttable.Columns)
                {
                    if (!selectedColumns.Contains(col.ColumnName))
                        _table.Columns.Remove(col.ColumnName);
                }
                FrmE_Mail exportframe = new FrmE_Mail(_table, UIReportHeader, "");
                exportframe.ShowDialog();
                exportframe.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsEmail_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Forces a fresh collection regardless of LoadRecPicker or the age of the data, then shows
        /// the collection time.
        /// </summary>
        private void btnConfigurationSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailboxAccessReport();
                PreviousReportType = this.UIReportType;
                timeValue.Text = NormeBex.Sample.dateCollectionTime.ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnConfigurationSettings_Click", ex.Message);
            }
        }
        #region Loading Report Data
        /// <summary>
        /// Entry point for showing the report: it displays stored rows first and collects new data
        /// only when needed.
        /// </summary>
        public void ExchgLoadContent()
        {
            try
            {
                // CheckCredValues is evaluated first, so its warning boxes can appear even when
                // LoadRecPicker is already false.
                if (CheckCredValues() && LoadRecPicker == true)
                {
                    CheckExistingData();
                    // Only calendar dates are compared, for example data collected at 23:59
                    // yesterday and viewed at 00:01 today counts as 1 day old.
                    TimeSpan t = DateTime.Now.Date - NormeBex.Sample.dateCollectionTime.Date;
                    // A new collection runs when nothing was stored or the age reaches the
                    // retention setting; for example, with a setting of 7 a 7-day-old collection
                    // is refreshed.
                    if (lvReports.Items.Count == 0 || t.Days >= Valuestore.DataRetentionSettings)
                    {
                        NormeBex.Sample.sessionIndex = 0;
                        Valuestore.RecipientCollection = null;
                        // Underscores are stripped from the header only before a new collection,
                        // so stored rows were looked up under the original header while new data
                        // is collected under the stripped one, for example "Non_Owner" becomes
                        // "NonOwner".
                        if (UIReportHeader.Contains("_"))
                        {
                            UIReportHeader = UIReportHeader.Replace("_", "");
                        }
                        // The flag is cleared before collecting, so it stays false even if the
                        // collection fails.
                        LoadRecPicker = false;
                        MailboxAccessReport();
                        PreviousReportType = this.UIReportType;
                    }
                    timeValue.Text = NormeBex.Sample.dateCollectionTime.ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExchgReportViewer_Loaded", ex.Message);
            }
        }
        /// <summary>
        /// Copies credentials and database settings from Valuestore into the instance fields,
        /// publishes the report identity to Valuestore, sets all-mailbox scope, and then runs the
        /// collection through GetInfoForTabs; exceptions raised here are discarded.
        /// </summary>
        private void MailboxAccessReport()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = true;
                SpecificMailbox = false;
                RecipientCollection = null;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;

                GetInfoForTabs();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the tenant's report database; if the connection cannot be opened, nothing happens
        /// and the grid keeps its current rows.
        /// </summary>
        public void GetInfoForTabs()
        {
            try
            {
                FunctionsOfMA objBusinessLayer = new FunctionsOfMA();
                String TenantDBName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, TenantDBName, out connection, out oledbconn, out sqliteCOnn, DBType, "", Valuestore.accessdblocation))
                {
                    List<string> tableNames;
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out tableNames);

                    Valuestore.Timestamp = DateTime.Now.ToString();
                    // Each report table is created if it does not yet exist, so that GetData has
                    // tables to write into.
                    foreach (var tabnames in tableNames)
                    {
                        objBusinessLayer.CheckAndCreateTable(tabnames, connection, oledbconn, sqliteCOnn, DBType, "GetInfoForTabs");
                    }

                    // Positional call; the trailing empty strings, nulls and false values fill
                    // options this report does not use.
                    objBusinessLayer.GetData(Valuestore.TenantName, Valuestore.Url, Valuestore.UserName, Valuestore.Password, Valuestore.SqlServerName, SqlUserName, SqlPassword, SqlAthentication, Valuestore.DBType,
                        ReportId, ReportCategory, ReportName, AllMailbox, SpecificMailbox, Valuestore.RecipientCollection, ItemSearchFilterCollection, Valuestore.dicProxy, ReportTypeValue,
                        Valuestore.StartDate, Valuestore.EndDate, "", "", "", "", "", null, null, false, false, false, null, "", null, false, false, null, "", null);

                    // FrmDisplay(true) reads the collected rows from the database into lvReports,
                    // so it must run after GetData.
                    FrmDisplay frmDisplay = new FrmDisplay(true);
                    frmDisplay.dgvExchangeReports = lvReports;
                    frmDisplay.ShowDialog();
                    objBusinessLayer = null;
                    if (!String.IsNullOrEmpty(frmDisplay.FilterQuery))
                    {
                        filteredPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        filteredPanel.Visibility = Visibility.Collapsed;
                    }
                    // These header names are replaced shortly afterwards, because
                    // LoadColumnsInCombo clears selectedColumns and refills it from the table's
                    // column names.
                    if (lvReports.Items.Count > 0)
                    {
                        selectedColumns.Clear();
                        foreach (DataGridTextColumn item in lvReports.Columns)
                        {
                            selectedColumns.Add(item.Header.ToString());
                        }
                    }
                    numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
                    DataView dvTable = lvReports.ItemsSource as DataView;
                    // The grid source must be a DataView here; if it is not, the null reference is
                    // caught and logged, and LoadEmptyPanel and Dispose are skipped.
                    LoadColumnsInCombo(dvTable.Table);
                    LoadEmptyPanel();
                    frmDisplay.Dispose();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", ex.Message);
            }
        }
        #endregion

        private void listMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lvReports_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }

        private void lvReports_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void lvReports_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Switches between the empty-report panel and the grid with its status bar according to
        /// the row count; totalGrid is always made visible.
        /// </summary>
        private void LoadEmptyPanel()
        {
            try
            {
                // All panels are reset first so that only one of the two states remains visible
                // after repeated loads.
                totalGrid.Visibility = System.Windows.Visibility.Visible;
                otherContentGrid.Visibility = System.Windows.Visibility.Collapsed;
                EmptyGrid.Visibility = System.Windows.Visibility.Collapsed;
                statusbarpanel.Visibility = System.Windows.Visibility.Collapsed;
                if (lvReports.Items.Count == 0)
                {
                    EmptyGrid.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    otherContentGrid.Visibility = System.Windows.Visibility.Visible;
                    statusbarpanel.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadEmptyPanel", ex.Message);
            }
        }
        /// <summary>
        /// Sets up a Windows Forms grid as read-only with full-row selection, no row headers, no
        /// added or deleted rows, and column headers that size to their content.
        /// </summary>
        private void InitializeDataGridView(WinForms.DataGridView dgvExchange)
        {
            dgvExchange.AllowUserToAddRows = false;
            dgvExchange.AllowUserToDeleteRows = false;
            dgvExchange.AllowUserToResizeRows = true;
            dgvExchange.AutoSizeColumnsMode = WinForms.DataGridViewAutoSizeColumnsMode.None;
            dgvExchange.AutoSizeRowsMode = WinForms.DataGridViewAutoSizeRowsMode.None;
            dgvExchange.ReadOnly = true;
            dgvExchange.RowHeadersVisible = false;
            dgvExchange.ColumnHeadersHeightSizeMode = WinForms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvExchange.SelectionMode = WinForms.DataGridViewSelectionMode.FullRowSelect;
        }

        /// <summary>
        /// Sets the background of every cell, row by row, to the given color; a grid with no rows
        /// or no columns is left unchanged, and any exception is discarded.
        /// </summary>
        public void ClearGridDefaultBackColor(ref WinForms.DataGridView SourceGrid, System.Drawing.Color DefaultColor)
        {
            try
            {
                for (int i = 0; i <= SourceGrid.RowCount - 1; i++)
                {
                    for (int j = 0; j <= SourceGrid.ColumnCount - 1; j++)
                    {
                        SourceGrid.Rows[i].Cells[j].Style.BackColor = DefaultColor;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns true only when the tenant settings are complete and the database for the
        /// selected DBType exists; in every other case it returns false, and the cases above show a
        /// message box explaining what is missing.
        /// </summary>
        private bool CheckCredValues()
        {
            bool bReturnVal = false;
            try
            {
                // The SQL server name may be empty for the Access and SQLite types; the password
                // may be empty when MFA is used.
                if (!string.IsNullOrEmpty(Valuestore.TenantName) && !string.IsNullOrEmpty(Valuestore.UserName)
                    && (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                    && (!string.IsNullOrEmpty(Valuestore.SqlServerName) || Valuestore.DBType == 0 || Valuestore.DBType == 2))
                {
                    // Example: with DBType 2 and no SQL server name, the first test passes and
                    // only the SQLite file location is checked.
                    if (Valuestore.DBType == 0)
                    {
                        if (Common.DoesMDBExist(Valuestore.accessdblocation))
                        {
                            bReturnVal = true;
                        }
                        else
                        {
                            MessageBox.Show("This Module requires MS Access database to proceed. Click Settings and Click Database settings to provide MS Access settings.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                        }

                    }
                    else if (Valuestore.DBType == 2)
                    {
                        if (Common.DoesMDBExist(Valuestore.SqliteDbLocation))
                        {
                            bReturnVal = true;
                        }
                        else
                        {
                            MessageBox.Show("SQLite database doesn't exist", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                        }
                    }
                    else if (Valuestore.DBType == 1)
                    {
                        string lastquery = string.Empty;
                        // For SQL Server, the tenant's report database name is checked on the
                        // configured server, and the last query text is appended to the log on
                        // failure.
                        if (Common.DoesDatabaseExist(Common.GetReportDataBaseName(Valuestore.TenantName, ""), Valuestore.SqlServerName, Valuestore.SqlUserName,
                                                    Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref lastquery))
                        {
                            bReturnVal = true;
                        }
                        else
                        {
                            MessageBox.Show("This Module requires SQL database to proceed. Click Settings and Click Database settings to provide SQL Server settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + lastquery);
                        }
                    }
                }
                else
                {
                    // A DBType other than 0, 1 or 2 that passes the first test falls through every
                    // branch and returns false without a message.
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkcredvalues", ex.Message);
            }
            return bReturnVal;
        }
        private void treeExpander_MouseEnter(object sender, MouseEventArgs e)
        {
            // The expander opens while the pointer is over it and closes when the pointer leaves.
            treeExpander.IsExpanded = true;
        }

        private void treeExpander_MouseLeave(object sender, MouseEventArgs e)
        {
            treeExpander.IsExpanded = false;
        }
        #region Checkexistingdata()
        /// <summary>
        /// Shows the rows already stored for this report without collecting any: it publishes the
        /// same identity and settings as MailboxAccessReport but leaves RecipientCollection
        /// unchanged, and asks FrmDisplay to load existing data.
        /// </summary>
        void CheckExistingData()
        {
            try
            {
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                AllMailbox = true;
                SpecificMailbox = false;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                FrmDisplay frmDisplay = new FrmDisplay(false);
                // LoadExisting is a static flag on FrmDisplay and is not reset here, so it stays
                // true for later display forms.
                FrmDisplay.LoadExisting = true;
                frmDisplay.dgvExchangeReports = lvReports;
                frmDisplay.ShowDialog();
                if (!String.IsNullOrEmpty(frmDisplay.FilterQuery))
                {
                    filteredPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    filteredPanel.Visibility = Visibility.Collapsed;
                }
                if (lvReports.Items.Count > 0)
                {
                    selectedColumns.Clear();
                    foreach (DataGridTextColumn item in lvReports.Columns)
                    {
                        selectedColumns.Add(item.Header.ToString());
                    }
                }
                numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
                LoadEmptyPanel();
                // After a stored-data load the grid may have no source, so the combo is filled
                // only when one is present.
                if (lvReports.ItemsSource != null)
                {
                    DataView dvTable = lvReports.ItemsSource as DataView;
                    LoadColumnsInCombo(dvTable.Table);
                }
                frmDisplay.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkexistingdate", ex.Message);
            }
        }

        #endregion Checkexistingdata()
        /// <summary>
        /// Click event of button for loadind updated columns
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilds the grid columns from the checked combo boxes: GetSelectedItems
                // refreshes selectedColumns first, and then one text column is added for each name
                // in it.
                lvReports.Columns.Clear();
                GetSelectedItems();
                DataTable dtTable = ((DataView)lvReports.ItemsSource).Table.Copy();
                foreach (string item in selectedColumns)
                {
                    try
                    {
                        DataGridTextColumn txtcolumn = new DataGridTextColumn();
                        // Columns size to their cells but stay between 100 and 300 pixels wide.
                        txtcolumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        txtcolumn.MaxWidth = 300;
                        txtcolumn.MinWidth = 100;

                        Style style = new Style(typeof(TextBlock));
                        style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        // Any name that contains "sessionindex" in any case gets no column.
                        if (!item.ToLower().Contains("sessionindex"))
                        {
                            // The binding uses the raw column name while the header shows
                            // underscores as spaces, for example "Last_Access" is displayed as
                            // "Last Access".
                            txtcolumn.Binding = new Binding(item);
                            txtcolumn.Header = item.Replace('_', ' ');
                            lvReports.Columns.Add(txtcolumn);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshColumns_Click", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshColumns_Click", ex.Message);
            }
        }

        #region Combobox Selected Items
        /// <summary>
        ///  To Get the Selected combobox items into list
        /// </summary>
        private void GetSelectedItems()
        {
            try
            {
                // The list is rebuilt from scratch, so unchecked columns drop out of export,
                // e-mail and the grid.
                selectedColumns.Clear();
                foreach (ComboBoxItem cboItem in grupCombo.Items)
                {
                    try
                    {
                        CheckBox chkBox = cboItem.Content as CheckBox;
                        // A box is added only when it is checked and its text is not already in
                        // the list, so the list never holds duplicates; an item whose content is
                        // not a CheckBox makes chkBox null, and that item is logged and skipped.
                        if (chkBox.IsChecked == true && (from columnName in selectedColumns.Cast<string>()
                                                         where columnName == chkBox.Content.ToString()
                                                         select columnName).ToList().Count == 0)
                        {
                            selectedColumns.Add(chkBox.Content.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", ex.Message);
            }

        }

        #endregion
        private void grupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Setting the placeholder text again keeps the combo showing the prompt instead of
                // the item the user clicked on.
                grupCombo.Text = "<-- Select columns -->";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "grupCombo1_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Fills the combo with one checked box per table column and resets selectedColumns to
        /// those same names, so after every load all columns start out selected.
        /// </summary>
        private void LoadColumnsInCombo(DataTable dtTable)
        {
            try
            {
                selectedColumns.Clear();
                grupCombo.Items.Clear();
                foreach (DataColumn item in dtTable.Columns)
                {
                    // The explicit "Session Index" test is needed because its lowercase form
                    // "session index" contains a space and does not match "sessionindex".
                    if (item.ColumnName != "SessionIndex" && item.ColumnName != "Session Index" && !item.ColumnName.ToLower().Contains("sessionindex"))
                    {
                        ComboBoxItem lb = new ComboBoxItem();
                        CheckBox chkUserSelect = new CheckBox();
                        chkUserSelect.Content = item.ColumnName;
                        chkUserSelect.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        chkUserSelect.Background = Brushes.Transparent;
                        chkUserSelect.IsChecked = true;
                        lb.Content = chkUserSelect;
                        grupCombo.Items.Add(lb);
                        // The duplicate check keeps a name from being added twice if the table
                        // repeats it.
                        if (selectedColumns != null)
                        {
                            if ((from columnName in selectedColumns.Cast<string>()
                                 where columnName == chkUserSelect.Content.ToString()
                                 select columnName).ToList().Count == 0)
                            {
                                selectedColumns.Add(chkUserSelect.Content.ToString());
                            }
                        }
                    }
                }

                grupCombo.Text = "<-- Select columns -->";

                // The drop-down is closed so that refilling it does not leave it open on the new
                // items.
                grupCombo.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadcolumnsincombo", ex.Message);
            }
        }

        private void grupCombo_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the drop-down brings back the placeholder text, as the selection handler
            // does.
            grupCombo.Text = "<-- Select columns -->";
        }
    }
}
