/*
 * A WPF dialog that writes a DataTable to a folder on disk and also holds the licence evaluation
 * routines that fill the shared Valuestore limits. The constructor splits an "@"-suffixed report
 * name into a name and a day count, then shows a record-limit note chosen by the current module
 * and the limits already held in Valuestore. The OK handler builds the target folder (optionally a
 * timestamped subfolder), creates it, passes the table to ExportExchg.ExporttoLocal with the
 * chosen overwrite or rename option, then shows a summary and closes. CheckEval and CheckEval1
 * configure a ZalvaVik.Vss_LicEvaluation and copy its evaluation type, per-module limits and
 * licence text into static fields, so the note reflects whatever those fields held when the dialog
 * was constructed. AutoClosingMessageBox shows a message box and closes it from a one-shot timer
 * through Win32 calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

using System.Data;
using System.Threading;
using MailSuite.Support;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ExportGridDlg.xaml
    /// </summary>
    public partial class ExportGridDlg : Window
    {
        /// <summary>
        /// Table handed in by the caller; when null, the export is skipped and the dialog reports
        /// "Data not Available".
        /// </summary>
        DataTable dtTableOne = null;
        
        /// <summary>
        /// File name base for the export, taken from the report name with any "@" suffix removed.
        /// </summary>
        private string rpotName1 = string.Empty;
        /// <summary>
        /// Text after the last '@' in the incoming report name; it stays empty when there is no
        /// '@', and the OK handler then passes the bare name on.
        /// </summary>
        private string noOfDays1 = string.Empty;
        private string errorFilePath = string.Empty;
        private string getFolderPath
        {
            get;
            set;
        }
        /// <summary>
        /// Stores the table and the split report name, builds the UI, picks the limit note and
        /// proposes an Export folder beside the log folder. The note text depends on Valuestore
        /// values read here, not when OK is pressed.
        /// </summary>
        public ExportGridDlg(DataTable dt1, string reptName1,string errorLogPath)
        {
            errorFilePath = errorLogPath;
            // The default export folder is derived from the log path: for a log at
            // C:\App\Logs\err.txt, parentDir is C:\App and the proposed path becomes
            // C:\App\Export.
            FileInfo f = new FileInfo(errorLogPath);

            DirectoryInfo parentDir = f.Directory.Parent;
            // Split keeps only the first and last pieces: "Usage@30" gives name "Usage" and days
            // "30", and "a@b@c" gives "a" and "c", dropping the middle piece.
            if (reptName1 != null && reptName1.Contains('@'))
            {   noOfDays1 = reptName1.Split(new char[] { '@' }).Last();
                reptName1 = reptName1.Split(new char[] { '@' }).First();
            }
            
            dtTableOne = dt1;
            rpotName1 = reptName1;
          
            // Named XAML controls such as txtNotExceed and txtExportPath are only assigned by
            // InitializeComponent, so every control access below must come after it.
            InitializeComponent();
            
            // The note starts visible, and each branch collapses it when the matching limit is 0,
            // which this code treats as no limit to announce.
            txtNotExceed.Visibility = Visibility.Visible;
            // The module name selects which limit is shown: Exchange and Teams have their own, and
            // any other module falls back to MgrRecordsLimit.
            if (Valuestore.CurrentModuleName == "Exchange Reports")
            {
                if (Valuestore.ExchgEvalLimit != 0)
                {
                    // Evaluation builds name the evaluation version; any other type inserts the
                    // licence type text, e.g. "Note: This <type> version exports only 500
                    // records." for a limit of 500.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Eval)
                    {
                        txtNotExceed.Text = string.Format("Note: This evaluation version exports only {0} records.\r\n", Valuestore.ExchgEvalLimit);
                    }
                    else
                    {
                        txtNotExceed.Text = string.Format("Note: This {0} version exports only {1} records.\r\n", Valuestore.gstrLicenseType, Valuestore.ExchgEvalLimit);
                    }
                }
                else
                {
                    txtNotExceed.Visibility = Visibility.Collapsed;
                }
            }
            else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
            {
                if (Valuestore.TeamsRecordsLimit != 0)
                {
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Eval)
                    {
                        txtNotExceed.Text = string.Format("Note: This evaluation version exports only {0} records.\r\n", Valuestore.TeamsRecordsLimit);
                    }
                    else
                    {
                        txtNotExceed.Text = string.Format("Note: This {0} version exports only {1} records.\r\n", Valuestore.gstrLicenseType, Valuestore.TeamsRecordsLimit);
                    }
                }
                else
                {
                    txtNotExceed.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (Valuestore.MgrRecordsLimit != 0)
                {
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Eval)
                    {
                        txtNotExceed.Text = string.Format("Note: This evaluation version exports only {0} records.\r\n", Valuestore.MgrRecordsLimit);
                    }
                    else
                    {
                        txtNotExceed.Text = string.Format("Note: This {0} version exports only {1} records.\r\n", Valuestore.gstrLicenseType, Valuestore.MgrRecordsLimit);
                    }
                }
                else
                {
                    txtNotExceed.Visibility = Visibility.Collapsed;
                }

            }
            // Backslash join with no trailing separator; the user may replace this text with
            // Browse or by typing.
            txtExportPath.Text = string.Format("{0}\\{1}", parentDir.FullName, "Export");
        }
        
        
        /// <summary>
        /// Maps the two radio buttons to an OverwriteCondition, checking Overwrite first; if
        /// neither is checked the result stays overwrite.
        /// </summary>
        private OverwriteCondition CheckingOverwriteCondition()
        {
            OverwriteCondition overwriteCondition = OverwriteCondition.overwrite;
            if (rdbOverwrite.IsChecked == true)
            {
                overwriteCondition = OverwriteCondition.overwrite;
            }
            else if (rdbRename.IsChecked == true)
            {
                overwriteCondition = OverwriteCondition.rename;
            }
            return overwriteCondition;
        }

        /// <summary>
        /// Validates the path, resolves the final folder, creates it, exports when a name and table
        /// exist, then shows a summary and closes. Any exception is logged, and the dialog stays
        /// open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                bool IsError = false;
                bool IsMaxDays = false;
                OverwriteCondition fileConditionOption = CheckingOverwriteCondition();
                // IsError only gates the export-and-summary block further down; the folder steps
                // between run regardless.
                if (txtExportPath.Text.Trim() == string.Empty)
                {
                    IsError = true;
                    MessageBox.Show("Export Path cannot be Empty!");
                }
                string strAfterPath = string.Empty;
                if (chkExportTimeStamp.IsChecked == true)
                {
                    // Dots replace the colons that Windows does not allow in file names. Each
                    // export with this box checked gets its own subfolder, unique to the second.
                    string CurrentDate1Time1 = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
                     strAfterPath = string.Format("{0}\\{1}", txtExportPath.Text, CurrentDate1Time1);
                }
                else
                {
                     strAfterPath = txtExportPath.Text;
                }
                
                ExportExchg exportExchg = new ExportExchg();
                // IsMaxDays is derived only from the Exchange limit, whatever module is current,
                // and is passed straight through to ExporttoLocal.
                if (Valuestore.ExchgEvalLimit != 0)
                    IsMaxDays = true;
                else
                    IsMaxDays = false;
                // CreateDirectory also creates any missing parent folders, so a typed nested path
                // works without a prior Browse.
                if (!Directory.Exists(strAfterPath))
                {
                    Directory.CreateDirectory(strAfterPath);
                }

                if (IsError == false)
                {
                    // All three must be present for the export call; otherwise the flow falls
                    // through to the summary without writing a file.
                    if (!string.IsNullOrEmpty(strAfterPath) && !string.IsNullOrEmpty(rpotName1) && dtTableOne != null)
                    {
                        // The format box text is appended directly after the name with no
                        // separator, so folder C:\App\Export, name "Usage" and format text ".csv"
                        // give C:\App\Export\Usage.csv.
                        string jobName = string.Format("{0}\\{1}{2}", strAfterPath, rpotName1, reptFormatValue.Text);
                        if (!string.IsNullOrEmpty(noOfDays1))
                        {
                            // The name and day count are rejoined with '@' so ExporttoLocal
                            // receives the same combined form the constructor split apart.
                            exportExchg.ExporttoLocal(dtTableOne, string.Format(jobName), fileConditionOption, (rpotName1 + "@" + noOfDays1), IsMaxDays, null, "");
                        }
                        else
                        {
                            exportExchg.ExporttoLocal(dtTableOne, string.Format(jobName), fileConditionOption, (rpotName1), IsMaxDays, null, "");

                        }



                    }
                    // The summary depends only on the table's row count: a non-empty table reports
                    // success, and a null or empty table reports "Data not Available". Both paths
                    // close the dialog.
                    if (dtTableOne != null && dtTableOne.Rows.Count != 0)
                    {
                        MessageBox.Show("Records Exported Successfully", "Summary", MessageBoxButton.OK, MessageBoxImage.Information);

                        Close();
                    }
                    else
                    {
                        MessageBox.Show("Data not Available", "Summary", MessageBoxButton.OK, MessageBoxImage.Information);

                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged; no message box is shown for the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportGridDlg", "btnOK_Click_Report", ex.Message);
            }

        }

        /// <summary>
        /// Uses the WinForms folder picker from WPF; cancelling leaves the current path untouched.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtExportPath.Text = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs the licence evaluation and stores the results in both Valuestore and
        /// SPOnlineReporter.SPProduct. It returns false when the evaluation period has expired, the
        /// type is EvalExpired, or the evaluator's setup throws, and true otherwise.
        /// </summary>
        public bool CheckEval1(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool evalresult = true;
            try
            {
                // The evaluator's working path lies under the machine-wide CommonApplicationData
                // folder, not under a per-user profile.
                string strAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x");

                ZalvaVik.Vss_LicEvaluation VssEval1;
                VssEval1 = new ZalvaVik.Vss_LicEvaluation();
                try
                {
                    if ((VssEval1 != null))
                    {
                        VssEval1.SetAppPath(strAppPath);                                           //Path for file "vylib.dll" Location specific to the product
                        VssEval1.ProductLongName = "Pelvera Office 365 Management Suite";              //Name specific to the product
                        VssEval1.ProductShortName = "Office 365 Suite";             //Name specific to the product
                        VssEval1.ProductVersion = "6.3";                     //Product version specific to the product
                        VssEval1.ModuleName = strModuleName;
                        VssEval1.ModuleVersion = strModuleVersion;
                        VssEval1.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");  //Copyright information specific to the product
                        short RegReturnCode;
                        short ReturnCode;

                        bool throwValidationError = false;
                        VssEval1.SetProductTitle("Pelvera Office 365 Management Suite", ref throwValidationError);//setting the user product name

                        // With registration requested, a non-zero return code is cast directly to
                        // the evaluation-type enums; a zero return leaves the previously stored
                        // type unchanged.
                        if ((blnRegisterProduct))
                        {
                            RegReturnCode = (short)VssEval1.RegisterProduct();

                            if ((RegReturnCode != 0))
                            {
                                SPOnlineReporter.SPProduct.gVssEvalType = (SPOnlineReporter.SPProduct.VSSEvalType)RegReturnCode;

                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType)RegReturnCode;
                            }
                        }

                        else
                        {

                            ReturnCode = 1;
                            // The evaluation runs twice, once per store, with different version
                            // strings, and ReturnCode is passed in as 1 both times.
                            SPOnlineReporter.SPProduct.gVssEvalType = VssEval1.Evaluation("Office 365 Suite", "6.1", ReturnCode);

                            Valuestore.gVssEvalType = VssEval1.Evaluation("Office 365 Suite", "6.3", ReturnCode);

                        }
                        // Each module reads its own limit keys from LicenseLimit. A missing key or
                        // non-numeric text lands in the catch and stores 0, which the dialog
                        // constructor treats as no limit. In multi-key modules one failure zeroes
                        // every limit of that module, including ones already parsed.
                        try
                        {
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    Valuestore.ExchgEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.ExchgEvalLimit = 0;
                                }
                            }

                            else if (strModuleName == "SharePoint Reports")
                            {
                                try
                                {
                                    Valuestore.SPEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    Valuestore.AuditEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    Valuestore.TeamsRecordsLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.TeamsRecordsLimit = 0;
                                }
                            }

                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    Valuestore.ExportMailBoxLimit = int.Parse(VssEval1.LicenseLimit["mailboxes"]);
                                    Valuestore.ExportPublicFolderLimit = int.Parse(VssEval1.LicenseLimit["public folders"]);
                                    Valuestore.ExportSubFolderLimit = int.Parse(VssEval1.LicenseLimit["subfolders"]);
                                }
                                catch
                                {
                                    Valuestore.ExportMailBoxLimit = 0;
                                    Valuestore.ExportPublicFolderLimit = 0;
                                    Valuestore.ExportSubFolderLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    Valuestore.MgrMailboxLimit = int.Parse(VssEval1.LicenseLimit["mailboxes"]);
                                    Valuestore.MgrAdminRolesLimit = int.Parse(VssEval1.LicenseLimit["admin roles"]);
                                    Valuestore.MgrGroupLimit = int.Parse(VssEval1.LicenseLimit["groups"]);
                                    Valuestore.MgrRecordsLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                    Valuestore.MgrUserAccountLimit = int.Parse(VssEval1.LicenseLimit["user accounts"]);
                                }
                                catch
                                {
                                    Valuestore.MgrMailboxLimit = 0;
                                    Valuestore.MgrAdminRolesLimit = 0;
                                    Valuestore.MgrGroupLimit = 0;
                                    Valuestore.MgrRecordsLimit = 0;
                                    Valuestore.MgrUserAccountLimit = 0;
                                }
                            }
                        }
                        catch { }

                        // The licence type, display name, description, customer name and expiry
                        // flag are copied to static fields, so later screens can read them without
                        // calling the evaluator again.
                        SPOnlineReporter.SPProduct.gstrLicenseType = VssEval1.LicenseType;
                        Valuestore.gstrLicenseType = VssEval1.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = VssEval1.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = VssEval1.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = VssEval1.CustomerName;
                        SPOnlineReporter.SPProduct.gblnEvalExpired = VssEval1.IsEvalPeriodExpired;


                        // An expired period forces false even when the type reported below is not
                        // EvalExpired.
                        if ((SPOnlineReporter.SPProduct.gblnEvalExpired))
                        {
                            evalresult = false;
                        }
                        // The switch runs on the SPProduct copy of the type; day counts are
                        // fetched only for the evaluation and NFR cases.
                        switch (SPOnlineReporter.SPProduct.gVssEvalType)
                        {
                            case SPOnlineReporter.SPProduct.VSSEvalType.EvalExpired:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = VssEval1.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                evalresult = false;
                                break;

                            case SPOnlineReporter.SPProduct.VSSEvalType.Eval:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = VssEval1.GetTotalPeriod();
                                // GetNthDay is read only while the period is still running, so
                                // giNthEvalDay keeps its earlier value once expired.
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = VssEval1.GetNthDay();
                                }

                                // With a total period of 30, the message reads "This is a 30-day
                                // evaluation version of" followed by the product name; the expiry
                                // message is the same text plus a trailing space.
                                SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                break;

                            case SPOnlineReporter.SPProduct.VSSEvalType.Registered:
                                break;

                            case SPOnlineReporter.SPProduct.VSSEvalType.NFRPeriod:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = VssEval1.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = VssEval1.GetNthDay();
                                }
                                break;


                            case SPOnlineReporter.SPProduct.VSSEvalType.Corporate:
                                // GB_IsCorporate is only ever set to true here, so it stays true
                                // across later calls that report another type.
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;

                            case SPOnlineReporter.SPProduct.VSSEvalType.Full:
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                            default:
                                break;
                        }

                        VssEval1 = null;

                        // GB_FullVersion is recomputed after the switch, so the assignment in the
                        // Full case is overridden. Corporate, Registered, NFRPeriod and Full yield
                        // true, and every other type yields false.
                        if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.Corporate || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.Registered || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.NFRPeriod || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.Full)
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }

                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }

                    }


                }
                catch (Exception)
                {
                    // Any exception while configuring or querying the evaluator shows a warning
                    // and makes the method return false.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                    if ((VssEval1 != null))
                    {
                        VssEval1 = null;
                    }
                    evalresult = false;
                }

            }
            catch (Exception ex)
            {
                // This outer handler catches failures from the path building and evaluator
                // creation that sit outside the inner try; it only logs, so evalresult keeps its
                // current value.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }
            return evalresult;
        }

        /// <summary>
        /// Same evaluation flow as CheckEval1 but it writes only to Valuestore, with its own path
        /// segment. The evaluator is created before the try, so an exception from its constructor
        /// reaches the caller instead of the warning.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation VssEval1 = new ZalvaVik.Vss_LicEvaluation();
            string strAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short RegReturnCode, ReturnCode;
            bool evalresult = true;
            try
            {             
                if ((VssEval1 != null))
                {
                    VssEval1.SetAppPath(strAppPath);                                           //Path for file "vylib.dll" Location specific to the product
                    VssEval1.ProductLongName = "Pelvera Office 365 Management Suite";              //Name specific to the product
                    VssEval1.ProductShortName = "Office 365 Suite";             //Name specific to the product
                    VssEval1.ProductVersion = "6.3";                     //Product version specific to the product
                    VssEval1.ModuleName = strModuleName;
                    VssEval1.ModuleVersion = strModuleVersion;
                    VssEval1.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");  //Copyright information specific to the product                                                                   
                    bool throwValidationError = false;
                    VssEval1.SetProductTitle("Pelvera Office 365 Management Suite", ref throwValidationError);//setting the user product name
                    // Registration replaces the stored type only on a non-zero code; otherwise
                    // Evaluation supplies the type directly.
                    if ((blnRegisterProduct))
                    {
                        RegReturnCode = (short)VssEval1.RegisterProduct();
                        if ((RegReturnCode != 0))
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)RegReturnCode;
                        }
                    }
                    else
                    {
                        ReturnCode = 1;
                        Valuestore.gVssEvalType = VssEval1.Evaluation("Office 365 Suite", "6.3", ReturnCode);
                    }
                    // Per-module limits follow the same rules as in CheckEval1: parse failure or
                    // missing key stores 0, and one failure zeroes every limit of that module.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }

                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }

                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(VssEval1.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(VssEval1.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(VssEval1.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(VssEval1.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(VssEval1.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(VssEval1.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(VssEval1.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(VssEval1.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch { }

                    // Unlike CheckEval1, the display name, description and customer name are kept
                    // in Valuestore rather than SPProduct.
                    Valuestore.gstrLicenseType = VssEval1.LicenseType;
                    Valuestore.gstrLicenseDisplayName = VssEval1.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = VssEval1.LicenseDescription;
                    Valuestore.gstrCustomerName = VssEval1.CustomerName;
                    Valuestore.gblnEvalExpired = VssEval1.IsEvalPeriodExpired;
                    // Expiry alone makes the result false, regardless of the type handled next.
                    if ((Valuestore.gblnEvalExpired))
                    {
                        evalresult = false;
                    }
                    // The same per-type handling as CheckEval1, acting on the Valuestore fields.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.EvalExpired:
                            Valuestore.giMaxEvalDays = VssEval1.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            evalresult = false;
                            break;

                        case Valuestore.VSSEvalType.Eval:
                            Valuestore.giMaxEvalDays = VssEval1.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = VssEval1.GetNthDay();
                            }

                            // Built from giMaxEvalDays just fetched, e.g. 14 gives "This is a
                            // 14-day evaluation version of" followed by the product name.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";

                            break;

                        case Valuestore.VSSEvalType.Registered:
                            break;

                        case Valuestore.VSSEvalType.NFRPeriod:
                            Valuestore.giMaxEvalDays = VssEval1.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = VssEval1.GetNthDay();
                            }
                            break;

                        case Valuestore.VSSEvalType.Corporate:
                            // Set only to true here and never cleared in this method.
                            Valuestore.GB_IsCorporate = true;
                            break;

                        case Valuestore.VSSEvalType.Full:
                            Valuestore.GB_FullVersion = true;
                            break;
                        default:
                            break;
                    }
                    VssEval1 = null;
                    // Recomputed after the switch, so the Full case's assignment has no lasting
                    // effect; only Corporate, Registered, NFRPeriod and Full end as true.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.Corporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Registered || Valuestore.gVssEvalType == Valuestore.VSSEvalType.NFRPeriod || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Full)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                // The warning is shown to the user, and false tells the caller the licence state
                // could not be read.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if ((VssEval1 != null))
                {
                    VssEval1 = null;
                }
                evalresult = false;
            }
            return evalresult;
        }

        /// <summary>
        /// Closes without exporting or creating any folder.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
    /// <summary>
    /// Shows a standard message box and closes it after a timeout by finding its top-level window
    /// by caption and sending WM_CLOSE. Show blocks until the box is closed by the user or the
    /// timer.
    /// </summary>
    public class AutoClosingMessageBox
    {
        /// <summary>
        /// Field reference that keeps the timer reachable while the message box blocks.
        /// </summary>
        System.Threading.Timer _timeoutTimer;
        string _caption;
        /// <summary>
        /// Win32 WM_CLOSE message id, sent to the located window.
        /// </summary>
        const int WM_CLOSE = 0x0010;
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// The timer starts before MessageBox.Show, because Show does not return until the box
        /// closes. A period of Timeout.Infinite makes it fire once, after timeout milliseconds.
        /// </summary>
        AutoClosingMessageBox(string text, string caption, int timeout)
        {
            _caption = caption;
            _timeoutTimer = new System.Threading.Timer(OnTimerElapsed,
                null, timeout, System.Threading.Timeout.Infinite);
            MessageBox.Show(text, caption);
        }
        /// <summary>
        /// The instance is not kept; the call returns only after the box has closed.
        /// </summary>
        public static void Show(string text, string caption, int timeout)
        {
            new AutoClosingMessageBox(text, caption, timeout);
        }
        /// <summary>
        /// Runs on a thread-pool thread. FindWindow matches any top-level window with this caption,
        /// and a zero handle means none was found, for example because the user already closed it.
        /// The timer is disposed in either case.
        /// </summary>
        void OnTimerElapsed(object state)
        {
            IntPtr mbWnd = FindWindow(null, _caption);
            if (mbWnd != IntPtr.Zero)
                SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _timeoutTimer.Dispose();
        }
    }
}
