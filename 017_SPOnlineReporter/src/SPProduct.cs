/*
 * Holds process-wide shared state as static fields: connection and SQL settings, the current
 * report and mail options, paths, and license and evaluation status. It also defines the constants
 * that name the product and its files, and the enums that classify license levels. It has no
 * methods, so every value is set and read by other code, and one value is shared by the whole
 * process. PublishFile reads ProductLongName, logFileVersion and ProductNameWithVersion to build
 * folder paths and label reports.
 */
using System;
using System.Management.Automation;
using System.Xml.XPath;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Forms;
using Pelvera.Office.Application.WindowsManagement;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

namespace SPOnlineReporter
{
    public class SPProduct
    {
        public static Dictionary<string, string> diccredvalues;
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        public static short SqlAuthentication;
        public static short DBType;
        public static string accessdblocation;
        /// <summary>
        /// The current connection's tenant, user name, password and site URL are held once per
        /// process and can be overwritten by any caller.
        /// </summary>
        public static string TenantName;
        public static string UserName;
        public static string Password;
        public static string Url;

        public static string ReportId;
        public static string ReportName;
        public static string ReportCategory;
        public static bool SpecificMailbox;
        public static bool AllMailbox;
        public static Dictionary<string, string[]> RecipientCollection;
        public static Dictionary<short, string[]> dicProxy; //Proxy
        public static string strPreviousReportConsolidateTableName; //Previous Report

        public static bool IsEvalVersion;

        public static string appDataPath;
        public static string LogFolderPath;
        public static string PublicFolderPath;
        public static string ExportQuery;
        public static string ReportTypeValue;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static bool dgridchange;
        public static string Timestamp;
        public static bool ChkSend;
        public static string TxtEmailAddr;
        public static bool SendAsPermission;
        public static bool FullAccessPermission;
        public static string ImportedCsvFileName;
        public static string ExportedCsvFileName;
        public static string LicensePlanName;
        public static string CountryName;
        public static string CurrentLocation; //Publish to library
        /// <summary>
        /// The explicit values 0 to 5 follow the order of the six base members of VSSEvalType and
        /// FENNODEXEvalType, so numeric casts line them up. Full (2) maps to VssEvalTypeFull and
        /// FennodexEvalTypeFull, and NFR (3) maps to the FullFeature members.
        /// </summary>
        public enum EvalTypeEnum : int
        {
            Expired = 0,
            Eval = 1,
            Full = 2,
            NFR = 3,
            Corporate = 4,
            Consulting = 5
        }

        public static List<string> lstLicensePlans;
        public static Dictionary<int, string[]> dicLicenseplans;
        #region SPLicense
        /// <summary>
        /// The six base members get 0 to 5 in declaration order, and every later name is an alias
        /// with one of those values. An alias therefore compares equal to its base member, and
        /// Enum.Parse of an alias gives that value. ToString on a shared value may return any name
        /// with that number, so it is unreliable for display or storage.
        /// </summary>
        public enum VSSEvalType
        {
            VSSEvalTypeExpired,
            VssEvalTypeEval,
            VssEvalTypeFull,
            VssEvalTypeFullFeature,
            VssEvalTypeCorporate,
            VssEvalTypeConsulting,
            // The names the callers compare with, one kind each (checked by the order of the
            // CheckEval cases: expired, eval, full, full feature, corporate, consulting).
            Demo = VSSEvalTypeExpired, EvalExpired = VSSEvalTypeExpired, EvalTimeExpired = VSSEvalTypeExpired, TimeBombExpired = VSSEvalTypeExpired,
            VSS_EXPIRED = VSSEvalTypeExpired, VSS_TIMEEVAL = VSSEvalTypeExpired, VSSEvalExpired = VSSEvalTypeExpired, vssEvalTampered = VSSEvalTypeExpired,
            vssEvaluation = VSSEvalTypeExpired, vssNotEntered = VSSEvalTypeExpired,
            /// <summary>
            /// Every name on these lines equals 1, VssEvalTypeEval. Eval and EVAL differ only in
            /// case, and both are that same value.
            /// </summary>
            Eval = VssEvalTypeEval, EVAL = VssEvalTypeEval, EvalTimeNotExpired = VssEvalTypeEval, EVALUATION = VssEvalTypeEval,
            Evaluation = VssEvalTypeEval, TimeBomb = VssEvalTypeEval, VSS_EVALUATION = VssEvalTypeEval, VSS_NTHTIMEEVAL = VssEvalTypeEval,
            VSSEvalNormal = VssEvalTypeEval, vssGenuineEval = VssEvalTypeEval, vssNfr = VssEvalTypeEval, VSSTrial = VssEvalTypeEval,
            EnhancedNFR = VssEvalTypeFull, FreedomFull = VssEvalTypeFull, InternalBuild = VssEvalTypeFull, Registered = VssEvalTypeFull,
            VSS_FULL = VssEvalTypeFull, VSS_LICENSED = VssEvalTypeFull, VSSFullVersion = VssEvalTypeFull, vssGenuineLicensed = VssEvalTypeFull,
            vssRestrictedUsage = VssEvalTypeFull, ZALVAVIK_APP = VssEvalTypeFull,
            /// <summary>
            /// These equal 3, VssEvalTypeFullFeature. So EnhancedEval and EvalUserNotExpired are
            /// not equal to Eval, which is 1.
            /// </summary>
            EnhancedEval = VssEvalTypeFullFeature, EvalUserNotExpired = VssEvalTypeFullFeature, NFRPeriod = VssEvalTypeFullFeature, Rental = VssEvalTypeFullFeature,
            VSS_FULL_OEM = VssEvalTypeFullFeature, VSS_NTHTIMELICEVAL = VssEvalTypeFullFeature, vssCorporateEval = VssEvalTypeFullFeature, vssGenuineEvalExpired = VssEvalTypeFullFeature,
            VSSTrialTrend = VssEvalTypeFullFeature,
            Corporate = VssEvalTypeCorporate, CorporateLicense = VssEvalTypeCorporate, NFRLicense = VssEvalTypeCorporate, VSS_CORPORATE = VssEvalTypeCorporate,
            vssCorporate = VssEvalTypeCorporate, vssGenuineCorp = VssEvalTypeCorporate,
            /// <summary>
            /// Full, FullVersion and the rest of this group equal 5, VssEvalTypeConsulting, not 2.
            /// A check against VSSEvalType.Full therefore matches only consulting-level values.
            /// </summary>
            Full = VssEvalTypeConsulting, FullVersion = VssEvalTypeConsulting, PaidUserLicense = VssEvalTypeConsulting, VSS_FULLVERSION = VssEvalTypeConsulting,
            VSS_TRIAL = VssEvalTypeConsulting, vssFull = VssEvalTypeConsulting, VSSFullVersionNumericKey = VssEvalTypeConsulting, vssGenuineFull = VssEvalTypeConsulting,
        }
        /// <summary>
        /// Same layout as VSSEvalType: six base members 0 to 5, then aliases. The ETLevel names do
        /// not follow their numerals: ETLevelZERO is 1, ETLevelTHREE is 2 (FennodexEvalTypeFull)
        /// and ETLevelTWO is 3 (FennodexEvalTypeFullFeature).
        /// </summary>
        public enum FENNODEXEvalType
        {
            FennodexEvalTypeExpired,
            FennodexEvalTypeEval,
            FennodexEvalTypeFull,
            FennodexEvalTypeFullFeature,
            FennodexEvalTypeCorporate,
            FennodexEvalTypeConsulting,
            ETLevelInvalid = FennodexEvalTypeExpired, FENNODEX_EVAL_EXPIRED = FennodexEvalTypeExpired, FENNODEX_Expired = FennodexEvalTypeExpired,
            ETLevelZERO = FennodexEvalTypeEval, FENNODEX_EVAL = FennodexEvalTypeEval, FENNODEX_EvalAvailable = FennodexEvalTypeEval,
            ETLevelTHREE = FennodexEvalTypeFull, FENNODEX_Standard_GovtUs = FennodexEvalTypeFull, FENNODEX_TRIAL_NFR = FennodexEvalTypeFull,
            ETLevelTWO = FennodexEvalTypeFullFeature, FENNODEX_Standard = FennodexEvalTypeFullFeature, FENNODEX_TRIAL_TECHSUPPORT = FennodexEvalTypeFullFeature,
            ETLevelFOUR = FennodexEvalTypeCorporate, FENNODEX_CORP_LIC = FennodexEvalTypeCorporate, FENNODEX_Corporate = FennodexEvalTypeCorporate,
            ETLevelFIVE = FennodexEvalTypeConsulting, FENNODEX_NotEvalVersion = FennodexEvalTypeConsulting, ZALVAVIK = FennodexEvalTypeConsulting,
        }
        /// <summary>
        /// DialogButtonClose is 0, so a default-initialized value of this enum means Close.
        /// </summary>
        public enum DialogButtonStyleEnum
        {
            DialogButtonClose,
            DialogButtonStart
        }
        /// <summary>
        /// These hold the current level in each scheme. Until assigned, both default to 0, the
        /// Expired base member.
        /// </summary>
        public static VSSEvalType gVssEvalType;
        public static FENNODEXEvalType gFennodexEvalType;
        public static bool GB_FullVersion;    //TRUE: Full Version, FALSE:Evaluation Version
        public static string gStr_EvalMesg;
        public static string CopyRightString = "Copyright © 2015-2019 Pelvera Software Systems Private Limited. All rights reserved.";
        public static string gstrCustomerName;
        public static string gstrLicenseDescription;
        public static string gstrLicenseDisplayName;
        public static string gstrLicenseType;
        public static string gstrModuleName;
        public static string gstrModuleversion;
        /// <summary>
        /// The text begins with a space, so it can be appended straight after another sentence.
        /// </summary>
        public static string gStr_EvalRequest = " Please purchase the product to activate all features. Thank you for evaluating Pelvera Office 365 Management Suite.";
        public static string GStr_EvalExpMesg;
        public static short giMaxEvalDays;
        public static short giNthEvalDay;    // glNthEvalDay to hold the value of Current Running Nth day of Eval, If eval is expired it holds 0 or retains the previous running Nth day of eval based on flag
        public static bool gblnEvalExpired;    // GB_EvalExpired to hold whether the eval period is expired(Value True) or not (value False)

        public static bool blnIsPathChanged;
        public static bool GB_IsCorporate;
        #endregion

        #region Product Details
        /// <summary>
        /// C# copies constants into every assembly that uses them at compile time, so changing one
        /// here means rebuilding those callers.
        /// </summary>
        public const string Contact = "Email: support@vendor.example   Web: www.vendor.example";
        public const string CopyRight = "Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.";
        public const string ErrorLogFileName = "Pelvera Office 365 Management Suite ErrorLog.txt";
        public const string ModuleName = "MailSuiteSupport-Product";
        /// <summary>
        /// PublishFile builds the Config folder path for settings.xml from ProductLongName and
        /// logFileVersion. ProductLongName also names the default Export folder, so changing either
        /// changes where settings and exports are found.
        /// </summary>
        public const string ProductLongName = "Pelvera Office 365 Management Suite";
        public const string ProductShortName = "Office 365 Suite";
        public const string ProductShortVersion = "v6.1";
        public const string ProfileDescriptionFileName = "ProfileDescription.XML";
        public const string ReporterModuleName = "Reports";
        public const string ExchgReporterModuleVersion = "6.1";
        public const string SPReporterModuleVersion = "6.1";
        public const string ExportModuleVersion = "6.0";
        public const string ManagerModuleVersion = "6.1";
        public const string AuditModuleVersion = "3.1";
        public const string MainProductVersion = "6.1";
        public const string MigrationPlanningVersion = "1.1";
        public const string TeamsVersion = "1.0";
        public const string ServerSettingsFileName = "ServerSettings.XML";
        public const string XmlSettingsFolderName = "Pelvera Office 365 Management Suite Settings";
        /// <summary>
        /// Unlike the constants around them, these static fields start null or false until assigned
        /// elsewhere.
        /// </summary>
        public static string appDataFolderName;
        public static string CustomerName;        
        public static string DecryptedEvalUrl;
        public static string EvalDayOnMessage;
        public static string EvalMessage;
        public static string EvalNthDay;
        public static string EvalTotalPeriod;
        public static string EvalUrl;
        public static string hiddenAppDataPath;
        public static bool isEvalPeriodExpired;
        public static bool isEvalPeriodStarted;
        public static string LicenseDescription;
        public static string LicenseDisplayName;
        public static string LicenseEdition;
        public static string LicenseType;
        public static string ValidFromDate;
        public static string ValidFromDisplayName;
        public static string ValidUntilDate;
        public static string ValidUntilDisplayName;
        public const string logFileVersion = "6x";
        /// <summary>
        /// Its value is the same text as ProductLongName, and PublishFile assigns it to every
        /// exporter's Productname.
        /// </summary>
        public const string ProductNameWithVersion = "Pelvera Office 365 Management Suite";
        #endregion

    }
}
