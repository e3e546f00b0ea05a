// STAND-IN: the client of the maker's licence server and key store, which can't be had here.
// It always refuses: no registration is accepted, the evaluation has expired and no licence
// limit is granted. It makes no key, and no setting, date or file lets anything pass it.
// Only the members the project's callers use are here.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.CheckNames;
using ZalvaVik.Dialogs;

namespace ZalvaVik
{
    public partial class Vss_LicEvaluation
    {
        /// <summary>
        /// Licence kinds that a registration reports; the numbers are those of VSSEvalType, so
        /// callers cast the RegisterProduct result to short and then to their enum. Zero means
        /// that nothing was registered.
        /// </summary>
        public enum CReturn : short
        {
            PACKAGE = 2,
            CORPTYPENOTACTIVATED = 3,
            CORPVERSION = 4
        }

        public delegate void AppDataFolderChangeCallback(string oldAppDataPath, string newAppDataPath);
        public delegate void LicenseActivatedCallback(CReturn activatedLicenseType, bool blnIsNeedToResetEvalLimit);
        public delegate void UpgradeCallback(bool IsValid);

        /// <summary>
        /// The licence kind Evaluation returns. Callers store it straight into whichever of the
        /// evaluation-type enums they keep, so it converts to each of them by number
        /// (Vss_LicEvaluation.EvalTypes.cs).
        /// </summary>
        public partial struct EvalResult
        {
            private readonly short value;

            public EvalResult(short value)
            {
                this.value = value;
            }

            public static implicit operator short(EvalResult r) { return r.value; }
        }

        private string appPath;
        private string productTitle;

        /// <summary>Licence limits by name ("records", "mailboxes", …): none is granted.</summary>
        public Dictionary<string, string> LicenseLimit { get; } = new Dictionary<string, string>();

        /// <summary>Module names and versions the About dialog lists.</summary>
        public Dictionary<string, string> ModuleDetails { get; } = new Dictionary<string, string>();

        public string ProductLongName
        {
            get { return ActivationInfo.gstrProductLongName; }
            set { ActivationInfo.gstrProductLongName = value; }
        }

        public string ProductShortName
        {
            get { return ActivationInfo.gstrProductShortName; }
            set { ActivationInfo.gstrProductShortName = value; }
        }

        public string ProductVersion
        {
            get { return ActivationInfo.gstrProductVersion; }
            set { ActivationInfo.gstrProductVersion = value; }
        }

        public string ModuleName
        {
            get { return ActivationInfo.gstrModuleName; }
            set { ActivationInfo.gstrModuleName = value; }
        }

        public string ModuleVersion
        {
            get { return ActivationInfo.gstrModuleVersion; }
            set { ActivationInfo.gstrModuleVersion = value; }
        }

        public string ProductLogFilePath
        {
            get { return ActivationInfo.gstrProductLogFilePath; }
            set { ActivationInfo.gstrProductLogFilePath = value; }
        }

        public string LicenseType { get { return string.Empty; } }

        public string LicenseDisplayName { get { return string.Empty; } }

        public string LicenseDescription { get { return string.Empty; } }

        public string CustomerName { get { return string.Empty; } }

        public bool IsEvalPeriodStarted { get { return true; } }

        public bool IsEvalPeriodExpired { get { return true; } }

        public void SetAppPath(string path)
        {
            this.appPath = path;
        }

        public void SetCopyrightString(string copyright)
        {
            ActivationInfo.gstrCopyright = copyright;
        }

        public void SetProductTitle(string title, ref bool result)
        {
            this.productTitle = title;
        }

        /// <summary>No registration is accepted: nothing is registered.</summary>
        public CReturn RegisterProduct()
        {
            return default(CReturn);
        }

        /// <summary>The evaluation has expired, whatever product, version or kind is asked.</summary>
        public EvalResult Evaluation(string productName, string productVersion, int evalType)
        {
            // 0 is VSSEvalTypeExpired.
            return new EvalResult(0);
        }

        public short GetTotalPeriod()
        {
            return 0;
        }

        public short GetNthDay(int dontShowSplash = 0)
        {
            return 0;
        }

        public bool IsModuleBased()
        {
            return this.ModuleDetails.Count > 0;
        }

        public string GetModuleVersion(string moduleName)
        {
            string version;
            return this.ModuleDetails.TryGetValue(moduleName ?? "", out version) ? version : "";
        }

        /// <summary>Would refresh the stored licence from the server: nothing is stored.</summary>
        public void UpdateLicenseInfo(short option, string source, string configFileName, string productName, string productVersion, ref string value1, ref string value2, ref string value3, ref string value4, ref short days, ref string value5)
        {
        }

        public string GetSubscriptionExpiryDate(string moduleName)
        {
            return "";
        }

        public bool IsSubscriptionExpired(string moduleName)
        {
            return true;
        }

        public string GetMaintenanceStartDate(string moduleName)
        {
            return "";
        }

        public string GetMaintenanceExpiryDate(string moduleName)
        {
            return "";
        }

        public bool IsMaintenanceExpired(string moduleName)
        {
            return true;
        }

        public int GetRemainingMaintenanceOrSubscriptionPeriod(string expiryDate)
        {
            return 0;
        }

        /// <summary>Shows the About dialog with the modules in ModuleDetails.</summary>
        public void ShowAboutDialog(IWin32Window owner, bool loadAtStartup, object productLogo, string programFilesPath, string appDataPath, string userDataPath, string appDataFolderName, bool showAppDataFolderChangeTooltip, AppDataFolderChangeCallback handler, LicenseActivatedCallback licenseActivationHandler, UpgradeCallback productUpgradeHandler)
        {
            ActivationInfo.lstModules = new List<string>(this.ModuleDetails.Keys);
            Fennodex_LicEvaluation evaluation = this as Fennodex_LicEvaluation;
            if (evaluation == null)
            {
                evaluation = new Fennodex_LicEvaluation();
                foreach (KeyValuePair<string, string> module in this.ModuleDetails)
                {
                    evaluation.ModuleDetails.Add(module.Key, module.Value);
                }
            }

            using (AboutDialog dialog = new AboutDialog(evaluation, loadAtStartup, productLogo, programFilesPath, appDataPath, userDataPath, appDataFolderName, showAppDataFolderChangeTooltip, handler, licenseActivationHandler, productUpgradeHandler))
            {
                dialog.ShowDialog(owner);
            }
        }
    }

    /// <summary>The kind of check Evaluation is asked for (its last argument).</summary>
    public enum EvaluationStatus : short
    {
        EVALUATION = 1
    }

    /// <summary>The same evaluator under the Fennodex name.</summary>
    public class Fennodex_LicEvaluation : Vss_LicEvaluation
    {
    }
}
