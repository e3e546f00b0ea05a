using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZalvaVik;

namespace IxneVio
{
    /// <summary>
    /// Main window: its start, the module list that the licence checks walk, and the state the
    /// other partial files share.
    /// </summary>
    public partial class MainUI : Window
    {
        private string ModuleName = "MainUI";
        /// <summary>Rows of module name and version, in the order the about dialog lists them.</summary>
        private System.Windows.Forms.ListView Modules = new System.Windows.Forms.ListView();
        private List<bool> ModulesStatus = new List<bool>();
        private string logFolder = string.Empty;
        private ErrorLogWriter ErrorLogWriter;
        private List<string> sqlTableList = new List<string>();
        private short dbType;
        private ExportTaskManager exportManager;
        private string MigrationPlanningSelectedExchangeServerFQDN = string.Empty;
        private string MigrationPlanningSelectedExhcangeUsername = string.Empty;

        public MainUI()
        {
            InitializeComponent();
            foreach (string[] module in new[] {
                new[] { "Exchange Reports", "6.4" }, new[] { "SharePoint Reports", "6.4" },
                new[] { "Audit and Compliance Reports", "6.4" }, new[] { "Microsoft Teams Reports", "1.8" },
                new[] { "Office 365 Manager", "6.4" }, new[] { "Migration Planning", "1.9" } })
            {
                Modules.Items.Add(new System.Windows.Forms.ListViewItem(module));
            }
        }

        /// <summary>
        /// Opens the connection settings once the licence check let a module through.
        /// </summary>
        private void ConfigurationSettings()
        {
            btnSettings_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Unselects every report list, so the entry just opened can be picked again.
        /// </summary>
        private void ClearSelection()
        {
            ClearSelection(this);
        }

        private static void ClearSelection(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is ListBox listBox)
                    listBox.SelectedIndex = -1;
                if (child is DependencyObject dependencyObject)
                    ClearSelection(dependencyObject);
            }
        }

        /// <summary>
        /// Loads the licence state of a module into Valuestore. Returns false when the evaluation
        /// has expired or ends in error, or when setup throws.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool blnCheckEval = true;
            try
            {
                Vss_LicEvaluation objEval = new Vss_LicEvaluation();
                objEval.SetAppPath(Valuestore.appDataPath);
                objEval.ProductLongName = Valuestore.VendorProductName;
                objEval.ProductShortName = Valuestore.ProductLongName;
                objEval.ProductVersion = Valuestore.Version;
                objEval.ModuleName = strModuleName;
                objEval.ModuleVersion = strModuleVersion;
                objEval.SetCopyrightString(Valuestore.CopyrightString);
                bool blnProductShortName = false;
                objEval.SetProductTitle(Valuestore.VendorProductName, ref blnProductShortName);
                if (blnRegisterProduct)
                {
                    short licStatus = (short)objEval.RegisterProduct();
                    if (licStatus != (short)Valuestore.VSSEvalType.Error)
                        Valuestore.gVssEvalType = (Valuestore.VSSEvalType)licStatus;
                }
                else
                {
                    Valuestore.gVssEvalType = objEval.Evaluation(Valuestore.VendorProductName, Valuestore.Version, 1);
                }
                Valuestore.gstrLicenseType = objEval.LicenseType;
                Valuestore.gstrLicenseDisplayName = objEval.LicenseDisplayName;
                Valuestore.gstrLicenseDescription = objEval.LicenseDescription;
                Valuestore.gstrCustomerName = objEval.CustomerName;
                Valuestore.gblnEvalExpired = objEval.IsEvalPeriodExpired;
                if (Valuestore.gblnEvalExpired || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Error)
                {
                    Valuestore.gblnEvalExpired = true;
                    blnCheckEval = false;
                }
                Valuestore.GB_FullVersion = Valuestore.gVssEvalType == Valuestore.VSSEvalType.Corporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Registered
                    || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Serial || Valuestore.gVssEvalType == Valuestore.VSSEvalType.Demo;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckEval", ex.Message);
                blnCheckEval = false;
            }
            return blnCheckEval;
        }
    }
}
