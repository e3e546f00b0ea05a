using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management.Automation.Runspaces;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace MailSuite.Support
{
    /// <summary>
    /// Process-wide session state shared by every module as static fields. Nothing here is
    /// synchronised, so values set by one form or background task are seen, and can be overwritten,
    /// by all others.
    /// </summary>
    public class Valuestore
    {
        #region Common
        // contains all values necessary for connecting Exchange Online
        public static Dictionary<string, string> diccredvalues; // diccredvalues contains all the details required to connect to Exchange Online
        public static string EmailUserName; // Email address of the user who tries to connect to Exchange Online
        public static string SqlServerName; // Name of the SQL Server
        public static string SqlUserName; // Username used to connect to SQLServer
        public static string SqlPassword; // password
        /// <summary>
        /// Only the numeric codes below are stored; callers compare against these numbers, so
        /// renumbering breaks saved settings and every comparison.
        /// </summary>
        public static short SqlAuthentication;  // 0=Windows authentication, 1=SQL Authentication,2=AzureDB, 3=postgreSQL
        public static bool AutoMappingFullAccess; // if true, then the mailbox is automapped to Outlook for which the user(delegated user) has Full Access permission
        public static bool Onedrivefiles;
        /// <summary>
        /// Numeric database selector kept separately from SqlAuthentication; the two are read
        /// together to pick a connection.
        /// </summary>
        public static short DBType; // 0 = Access, 1 = SQLServer, 2 = SQLite
        public static string accessdblocation; // contains the AccessDb location
        public static string SqliteDbLocation; 
        public static string SPAccessdbLocation; 
        public static string TenantName; // tenantname used in Exchange Online and SharePoint Online
        public static string SPTenantName;
        public static bool IsLoadSecurityReports;  // just a param sent to Auditing module for calling procedure GetSecurityReport
        public static string CommonTenantName;    // contains the tenantname entered in login dialog
        public static string UserName;   // for connection
        public static string Password;
        public static string Url; // for eval versions of SPO
        public static bool ShowAllModules; // Used to Identify whether all modules should be shown during migrationmanager add-on running
        public static string PersonalURL;
        public static string ODTenantName;    // contains the tenantname entered in login dialog for OneDrive
        public static int ODAuthindex;
        /// <summary>
        /// Keyed collections of string arrays; the meaning of each array slot is set by the code
        /// that fills them, so keep slot order stable when adding columns.
        /// </summary>
        public static Dictionary<string, string[]> UserCollection;
        public static bool GrantUsers;
        public static bool RemoveUsers;
        public static bool RefreshUserAttributes;
        public static string ReportId;
        public static string ReportName;
        public static string ReportCategory;
        public static bool SpecificMailbox;
        public static bool AllMailbox;
        public static Dictionary<string, string[]> RecipientCollection;
        public static Dictionary<short, string[]> dicProxy;
        public static string strPreviousReportConsolidateTableName;
        public static bool IsEvalVersion;
        public static string appDataPath;
        public static string LogFolderPath;
        public static string PublicFolderPath;
        /// <summary>
        /// The evaluation limits below start at zero and keep that value until something assigns
        /// them; code reading them should expect zero when no limit has been loaded.
        /// </summary>
        public static int ExchgEvalLimit = 0; // evaluation version record count for Exchange Online
        public static int SPEvalLimit = 0; // evaluation version record count for SharePoint Online
        public static int AuditEvalLimit = 0; // evaluation version record count for Unified Audit Log
        public static bool AuditDataCollectionStarted = false; // Set to true in Unified Audit ReportMaster. It is used to identify whenever to display a warning message to the user during data load.
        public static int AnalyticsEvalLimit = 0; // evaluation version record count for eval versions (Data Analytics)
        public static int ExportMailBoxLimit = 0; // Mailbox limit for EvalVersion
        public static int ExportPublicFolderLimit = 0; //Public Folder limit for EvalVersion
        /// <summary>
        /// Both dates are set to the moment the class is first used, not to a chosen range, until a
        /// report assigns them.
        /// </summary>
        public static DateTime MailItemFromDate = DateTime.Now;
        public static DateTime MailItemToDate = DateTime.Now;
        public static int ExportSubFolderLimit = 0; //Subfolder limit for EvalVersion
        /// <summary>
        /// Created once and shared; entries persist across reports until something clears the list.
        /// </summary>
        public static List<AttachmentFileName> lstAttachmentfileDetails = new List<AttachmentFileName>();  // For conversation attachmentname
        public static int MgrMailboxLimit = 0;          // mailbox limit for EvalVersion
        public static int MgrGroupLimit = 0;
        public static int MgrAdminRolesLimit = 0;
        public static int MgrUserAccountLimit = 0;
        public static int MgrRecordsLimit = 0;
        public static int MigrationPlanningRecordsLimit = 0;
        public static int MigrationRecordsLimit = 0;
        public static int TeamsRecordsLimit = 0;
        public static int SPODEvalLimit = 0;
        public static int SMSRecordsLimit = 0;
        public static int MgrSharedMailboxLimit = 0;
        public static int MgrActiveUserAccountLimit = 0;
        /// <summary>
        /// Null means no runspace has been opened yet; callers use a null check to decide whether
        /// to open one.
        /// </summary>
        public static Runspace RegularRunspace = null; // Used to identify that the runspace is initialized during GetAllMsolDomain and ConnectMailboxex.
        public static Runspace MsolRunspace = null;
        public static bool UseMFA = false;  //Newly added for MFA
        public static string WindowId = string.Empty; // passed to OpenRunspace/ConnectToMFA with the runspace requests of a window
        public static string CopyrightString = "Copyright © 2015-2019 Contoso Labs. All rights reserved.";
        public static string strAnalyticsDateRange = string.Empty;
        public static string strAnalyticsDateCriteria = "Mailbox Name"; // the column of the analytics rows that names the mailbox
        public static string strAnalyticsDateValue = string.Empty;
        public static string strAnalyticsTimeValue = string.Empty;
        public static string strAnalyticsSize = string.Empty;
        public static string strAnalyticsVolumeDistSize = string.Empty;
        public static string strAnalyticsAttachmentSize = string.Empty;
        public static List<string> lstAnalyticsMailboxFolder = new List<string>(); // contains the Folder name to Uncheck the Folder Count in Attachment Distribution
        public static string RoomEventSelectedDate = string.Empty;
        public static string MailItemDateOption = string.Empty;
        public static string MailItemDateValue = string.Empty;
        public static List<string> userColl = new List<string>(); // contains all users login in the application
        public static List<string> errorMessages = new List<string>(); // contains all error messages during report geneartion and displayed after report geneartion
        //For Azure AD
        public static string TenantId = string.Empty;
        public static string ApplicationId = string.Empty;
        public static string RedirectUrl = string.Empty;
        public static string AzureAccessToken = string.Empty;
        /// <summary>
        /// Expiry values start at the moment of first use, so a token is treated as already expired
        /// until a real expiry is stored.
        /// </summary>
        public static DateTimeOffset AccessTokenExpiresOn = DateTimeOffset.Now;
        /// <summary>
        /// Resource identifier used when requesting the Graph token; it must match the resource the
        /// token is meant for. It is also the root of every Graph address the code calls; the program's
        /// config file can set it (appSettings "AzureResourceUrl").
        /// </summary>
        public static string AzureResourceUrl = System.Configuration.ConfigurationManager.AppSettings["AzureResourceUrl"] ?? "https://graph.microsoft.com";
        /// <summary>
        /// Root (and token resource) of the Office 365 Management Activity API; the program's config file
        /// can set it (appSettings "ManagementResourceUrl").
        /// </summary>
        public static string ManagementResourceUrl = System.Configuration.ConfigurationManager.AppSettings["ManagementResourceUrl"] ?? "https://manage.office.com";

        /// <summary>
        /// A separate resource from AzureResourceUrl; tokens for one are not accepted by the other,
        /// so keep the two apart.
        /// </summary>
        public static string AzureResourceClientUrl = "https://graph.windows.net";
        /// <summary>
        /// Null until an authentication result has been stored.
        /// </summary>
        public static AuthenticationResult AzureAuthResult = null;
        //for Client Context
        public static string ClientContextAccessToken = string.Empty;
        public static DateTimeOffset ClientContextExpiresOn = DateTimeOffset.Now;
        /// <summary>
        /// Kept so a later token request can reuse the same scope without prompting the user again.
        /// </summary>
        public static string ClientContextScope = string.Empty; // used for acquiring token silently.
        //for EWS
        public static string EWSAccessToken = string.Empty;
        public static DateTimeOffset EWSExpiresOn = DateTimeOffset.Now;
        public static string EWSScope = string.Empty;
        /// <summary>
        /// Empty until a cache location is chosen.
        /// </summary>
        public static string TokenCachePath = string.Empty;

        public static List<TeamsReceipentCollection> SelectedTeamsList = new List<TeamsReceipentCollection>();
        #endregion
        #region DataRetentionSetting
        /// <summary>
        /// Leading space is part of the text, so it can be appended directly after another message.
        /// </summary>
        public static string gStr_EvalRequest = " Please purchase the product to activate all features. Thank you for evaluating Contoso Office 365 Management Suite.";
        public static string CountryName;
        #endregion

        #region ExchangeOnlineReport
        /// <summary>
        /// Holds a numeric retention setting whose units are set by the code that reads it.
        /// </summary>
        public static int DataRetentionSettings; //parameter for retention setting
        /// <summary>
        /// The analytics lists in this region have no initialiser and stay null until assigned;
        /// check for null before use.
        /// </summary>
        public static List<string> lstAnalyticsSubject; // parameter for analytics includes subject
        public static List<string> lstAnalyticsBodykeyword; // parameter for analytics includes body
        public static List<string> lstAnalyticsFileExtension; // parameter for analytics includes file extensions
        public static string MailVolumeFolders; // parameter for analytics volume distribution - includes the selected folder 
        public static bool IncludeMailVolumeSubfolders; // parameter for analytics volume distribution - includes the subfolders
        public static string MailAnalyticsDateOption; // parameter for analytics volume distribution - includes the date range
        public static List<string> lstSelectedMailItemFolder; // parameter for MailItem Details report
        public static string ExportQuery;
        public static bool ExportFilter;
        public static string ReportTypeValue;
        /// <summary>
        /// Unassigned DateTime fields default to DateTime.MinValue, not today.
        /// </summary>
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static bool dgridchange;

        #endregion
        #region MigrationMgr
        public static string Timestamp;
        public static bool ChkSend = false;        
        public static string TxtEmailAddr;
        public static bool SendAsPermission = false;
        public static bool FullAccessPermission = false;
        public static bool SendOnbehalfOfPermission = false;
        public static bool GranMailboxPermission = false;
        public static bool RemoveMailboxPermission = false;

        /// <summary>
        /// Null until assigned, unlike the initialised collections elsewhere in this class.
        /// </summary>
        public static Dictionary<string, string[]> lstMailboxes;

        /// <summary>
        /// Null when no file has been loaded in this session.
        /// </summary>
        public static string ImportedCsvFileName = null; // Used to show which CSV file was loaded during Bulk Migration Plan and Bulk migration
        public static string ExportedCsvFileName = null; // Used to identify the exported file.

        public static string LicensePlanName;
        public static string CurrentLocation = null;
        public static List<string> lstLicensePlans;
        public static Dictionary<int, string[]> dicLicenseplans;

        #endregion

        #region DatabaseMaintainence

        // Database Types: SqlServer and Access
        // SqlServer Authentication Types: 0=Windows authentication, 1=SQL Authentication
        public static string AccountType;         // 0=rules,1=permission,2=both
        public static string CurrentModuleName;   // is used to get the current module name in registrybackup to save the respective xml name while restoring
        
        #endregion
        #region Automated Report Configuration
        public static Dictionary<string, string[]> FolderSelection;
        public static string FolderPermission; // Used to Identify the folder permission for requested delegation
        #endregion

        // Customer & Evals Info
        public static List<string> MBCustomFoldPerm;

        /// <summary>
        /// Underlying values are fixed explicitly; code may cast integers to this enum.
        /// </summary>
        public enum DialogButtonStyleEnum
        {
            DialogButtonClose = 0,
            DialogButtonStart = 1,
            OK = 2,
            OKButton = OK,
            OK_CANCEL = 3
        }

        /// <summary>
        /// Values run 0 to 5 in the same order as EvalTypeEnum, so a value of one can be cast to
        /// the other by number.
        /// </summary>
        public enum VSSEvalType : int
        {
            VSSEvalTypeExpired = 0,
            VssEvalTypeEval = 1,
            VssEvalTypeFull = 2,
            VssEvalTypeFullFeature= 3,
            VssEvalTypeCorporate = 4,
            VssEvalTypeConsulting = 5,
            // The names the callers compare with, one kind each (checked by the order of the
            // CheckEval cases: expired, eval, full, full feature, corporate, consulting).
            CE_EvaPeriod = VSSEvalTypeExpired, e_NonRegistered = VSSEvalTypeExpired, eEVAL_EXPIRED = VSSEvalTypeExpired, Error = VSSEvalTypeExpired, TimeLimited = VSSEvalTypeExpired,
            EvalExpired = VSSEvalTypeExpired, EvaluationExpired = VSSEvalTypeExpired, Expired = VSSEvalTypeExpired, EXPIRED = VSSEvalTypeExpired,
            ModuleExpired = VSSEvalTypeExpired, NotRegistered = VSSEvalTypeExpired, ProductVersionError = VSSEvalTypeExpired, smtpsExpired = VSSEvalTypeExpired,
            TrialExpired = VSSEvalTypeExpired, VSE_EXPIRED = VSSEvalTypeExpired, VSS_ET_ALLOVER = VSSEvalTypeExpired, VSS_EVAL_EXPIRED = VSSEvalTypeExpired,
            VSS_EVAL_TYPE_EXPIRED = VSSEvalTypeExpired, VSS_EVALEXPIRED = VSSEvalTypeExpired, VSS_EVALUATION_PEROID_ENDED = VSSEvalTypeExpired, VSSEVAL_TYPE_TRIAL_EXPIRED = VSSEvalTypeExpired,
            VSSEvalExpired = VSSEvalTypeExpired, vssEvalNotEvaluation = VSSEvalTypeExpired,
            CE_EvaLimit = VssEvalTypeEval, e_Evaluation = VssEvalTypeEval, eEVAL_IN_PROGRESS = VssEvalTypeEval, Enterprise = VssEvalTypeEval, EvalTimeNotExpired = VssEvalTypeEval,
            Eval = VssEvalTypeEval, EVAL = VssEvalTypeEval, Evaluation = VssEvalTypeEval, EVALUATION = VssEvalTypeEval,
            EvaluationVersion = VssEvalTypeEval, FreeEvaluation = VssEvalTypeEval, FREETYPE = VssEvalTypeEval, NDays = VssEvalTypeEval,
            Trial = VssEvalTypeEval, TRIAL = VssEvalTypeEval, TrialProd = VssEvalTypeEval, VSE_TRIAL_SHOW_REG_WIN = VssEvalTypeEval,
            VSS_ET_EVALEXPRIED = VssEvalTypeEval, VSS_EVAL_PEROID_STARTED = VssEvalTypeEval, VSS_EVAL_TYPE_BUSINESS = VssEvalTypeEval, VSS_EVAL_TYPE_EVAL = VssEvalTypeEval,
            VSS_EVALTRIAL = VssEvalTypeEval, VSSEVAL_TYPE_TRIAL = VssEvalTypeEval, vssEvalCalendarTimeLimitMessageApp = VssEvalTypeEval, VSSEvalTrial = VssEvalTypeEval,
            Watermarked = VssEvalTypeEval,
            CE_NFR1 = VssEvalTypeFull, Commercial = VssEvalTypeFull, e_SuperCorporate = VssEvalTypeFull, EducationalUser = VssEvalTypeFull, ProdInform = VssEvalTypeFull, ProdDistrib = VssEvalTypeFull,
            eLIC_INDIVIDUAL_USER = VssEvalTypeFull, FullVersionRenewed = VssEvalTypeFull, Individual = VssEvalTypeFull, INDIVIDUAL = VssEvalTypeFull,
            License = VssEvalTypeFull, MemberLicense = VssEvalTypeFull, NoLimits = VssEvalTypeFull, ProdEvalutionOEM = VssEvalTypeFull,
            Registered = VssEvalTypeFull, RENEWAL = VssEvalTypeFull, UPGRADE = VssEvalTypeFull, VSE_NOT_EXPIRED = VssEvalTypeFull,
            VSS_ET_DISTRIBUTION = VssEvalTypeFull, VSS_ET_ENTERPRISE = VssEvalTypeFull, VSS_EVAL_TYPE_FULLVERSION = VssEvalTypeFull, VSS_EVALUATION_VALID_KEY = VssEvalTypeFull,
            VSS_FULLVERSION = VssEvalTypeFull, VSSEVAL_TYPE_TRIALSTD = VssEvalTypeFull,
            ACADEMIC = VssEvalTypeFullFeature, CE_FullPeroid = VssEvalTypeFullFeature, Corp = VssEvalTypeFullFeature, CORPTYPENOTACTIVATED = VssEvalTypeFullFeature,
            e_Trial = VssEvalTypeFullFeature, eLIC_SITE_USER = VssEvalTypeFullFeature, EXTENDED = VssEvalTypeFullFeature, FullLicense = VssEvalTypeFullFeature,
            FullVersionExpired = VssEvalTypeFullFeature, Fully_NDays = VssEvalTypeFullFeature, GeneralUser = VssEvalTypeFullFeature, NFRPeriod = VssEvalTypeFullFeature,
            ProdEvaluationCommercial = VssEvalTypeFullFeature, Serial = VssEvalTypeFullFeature, TrialUsage = VssEvalTypeFullFeature,
            VSE_COMPLETED = VssEvalTypeFullFeature, VSS_ET_TIMELIMITED = VssEvalTypeFullFeature, VSS_EVAL_TYPE_LICENSE_EVAL = VssEvalTypeFullFeature, VSS_EVALDEMO = VssEvalTypeFullFeature,
            VSS_LICENSE_EVAL_EXP = VssEvalTypeFullFeature, VSSEVAL_TYPE_TRIALPRO = VssEvalTypeFullFeature, vssEvalCalendarTimeLimitMessageOnly = VssEvalTypeFullFeature,
            CE_Corporate = VssEvalTypeCorporate, Corporate = VssEvalTypeCorporate, CORPORATE = VssEvalTypeCorporate, CorporateUser = VssEvalTypeCorporate,
            CORPTYPE = VssEvalTypeCorporate, e_Corporate = VssEvalTypeCorporate, eLIC_CORPORATE_USER = VssEvalTypeCorporate, Forever = VssEvalTypeCorporate,
            Full_Version = VssEvalTypeCorporate, ProdCorp = VssEvalTypeCorporate, RentalLicense = VssEvalTypeCorporate, SERVER = VssEvalTypeCorporate,
            VSS_CORPLICENSE = VssEvalTypeCorporate, VSS_Corporate = VssEvalTypeCorporate, VSS_ET_CORPORATE = VssEvalTypeCorporate, VSS_EVAL_TYPE_CORPORATE = VssEvalTypeCorporate,
            VSS_EVALUATION_INVALID_KEY = VssEvalTypeCorporate, VSSEVAL_TYPE_TRIALCORP = VssEvalTypeCorporate, VSSEvalFullVersion = VssEvalTypeCorporate, vssIsCorporate = VssEvalTypeCorporate,
            CE_FullMode = VssEvalTypeConsulting, Demo = VssEvalTypeConsulting, e_FullUnlimited = VssEvalTypeConsulting, eNOLIC_REGISTERED = VssEvalTypeConsulting,
            Full = VssEvalTypeConsulting, FullVersion = VssEvalTypeConsulting, FULLVERSION = VssEvalTypeConsulting, FullVersionActivated = VssEvalTypeConsulting,
            Government = VssEvalTypeConsulting, MultiProductLicense = VssEvalTypeConsulting, PERSONAL = VssEvalTypeConsulting, ProdReg = VssEvalTypeConsulting,
            Standard = VssEvalTypeConsulting, Unregistered = VssEvalTypeConsulting, VSS_ET_FULLVERSION = VssEvalTypeConsulting, VSS_EVAL_TYPE_FULL = VssEvalTypeConsulting,
            VSS_FULL_V = VssEvalTypeConsulting, VSS_LICENSE_VALID_LICENSE = VssEvalTypeConsulting, VSS_LICENSED = VssEvalTypeConsulting, VSSEVAL_TYPE_FULL = VssEvalTypeConsulting,
            VSSEvalFullEdition = VssEvalTypeConsulting, vssIsFullVersion = VssEvalTypeConsulting,
        }
        /// <summary>
        /// The licence kinds under the names the Fennodex evaluator's callers use; the numbers are
        /// those of VSSEvalType, so a RegisterProduct result casts to either.
        /// </summary>
        public enum FENNODEXEvalType : int
        {
            FennodexEvalTypeExpired = 0,
            FennodexEvalTypeEval = 1,
            FennodexEvalTypeFull = 2,
            FennodexEvalTypeFullFeature = 3,
            FennodexEvalTypeCorporate = 4,
            FennodexEvalTypeConsulting = 5,
            EvalOver = FennodexEvalTypeExpired, Fennodex_InValidkey = FennodexEvalTypeExpired, FENNODEX_Unregistered = FennodexEvalTypeExpired, LAB_USE = FennodexEvalTypeExpired,
            Eval = FennodexEvalTypeEval, eval = FennodexEvalTypeEval, EVAL_VERSION = FennodexEvalTypeEval, Evaluation = FennodexEvalTypeEval,
            Fennodex_Eval = FennodexEvalTypeEval, FENNODEX_EvalShortTermMT = FennodexEvalTypeEval, Trial = FennodexEvalTypeEval, vaEvalVersion = FennodexEvalTypeEval,
            FENNODEX_EvalLongTermFixed = FennodexEvalTypeFull, FreeDowngrade = FennodexEvalTypeFull,
            EVAL_INHOUSE = FennodexEvalTypeFullFeature, Expiry = FennodexEvalTypeFullFeature, FENNODEX_EvalShortTermNT = FennodexEvalTypeFullFeature, Fennodex_PostEval = FennodexEvalTypeFullFeature,
            Corporate = FennodexEvalTypeCorporate, Fennodex_Corporate = FennodexEvalTypeCorporate, FENNODEX_CorporateVersion = FennodexEvalTypeCorporate, NFR_COPY = FennodexEvalTypeCorporate,
            Fennodex_FullVersion = FennodexEvalTypeConsulting, FENNODEX_FullVersion = FennodexEvalTypeConsulting, Full = FennodexEvalTypeConsulting, FULL_VERSION = FennodexEvalTypeConsulting,
        }
        /// <summary>
        /// Explicit numbers keep the mapping with VSSEvalType; keep both enums in step when adding
        /// members.
        /// </summary>
        public enum EvalTypeEnum
        {
            Expired = 0,
            Eval = 1,
            Full = 2,
            NFR = 3,
            Corporate = 4,
            Consulting = 5,
        }

        /// <summary>
        /// Zero here is VSSEvalTypeExpired, so the session starts as expired until a licence check
        /// sets it.
        /// </summary>
        public static VSSEvalType gVssEvalType = 0;
        public static FENNODEXEvalType gFennodexEvalType;

        /// <summary>
        /// Starts false, so the application behaves as an evaluation copy until set.
        /// </summary>
        public static bool GB_FullVersion = false;

        public static string gStr_EvalMesg;
        public static string gstrCustomerName; // for use in Corporate version


        public static string gstrLicenseDescription;
        public static string gstrLicenseDisplayName;
        public static string gstrLicenseType;
        public static string gstrModuleName;
        public static string gstrModuleversion;

        // Product and module names for the licence evaluator, as Product names them
        public static string VendorName = "Fabrikam";
        public static string VendorProductName = Product.appDataFolderName;
        public static string ProductLongName = Product.ProductLongName;
        public static string ProductShortVersion = Product.logFileVersion;
        public static string Version = Product.MainProductVersion;
        public const string KSP_ODTRADE = "SharePoint and OneDrive Reports";
        public const string KSMS_VTRADE = "Shared Mailbox Reports";
        // keys of LicenseLimit
        public const string EKRecords = "records";
        public const string EKSharedMailboxes = "shared mailboxes";
        public const string EKActiveUsers = "active user accounts";


        public static string GStr_EvalExpMesg;

        //No value type for Eval Limitations, these will be used through out application based upon module allows
        public static short giMaxEvalDays;
        public static short giNthEvalDay;
        public static bool gblnEvalExpired;

        public static bool blnIsPathChanged;
        public static bool GB_IsCorporate = false; // true for Corporate version 

        public static bool UseSameMailbox = false;
        public static bool IncludeOneDriveFiles = false;

        public static bool UseSameGroups = false;
        public static bool UseSamePublicFolders = false;
        public static bool UseSameContacts = false;
        public static bool UseSameUsers = false;
        public static bool DontShowDialog = false;
        public static bool IsCancelClicked = false;
        public static int MailItemReportSessionIndex = 0;

        /// <summary>
        /// Null until a report chooses its table.
        /// </summary>
        public static string CurrentTable = default(string);
        // the table name depending on the option user selects for reports. Using this table name we can alter existing procedures


        // UnifiedLog
        public static List<string> TaskAutomatedMailsItems = new List<string>();
        public static List<string> AutomatedMailsItems = new List<string>();

        // PST export
        public static string TaskName; // the running task: counts of public folder exports are kept under it
        public static string IndividualUserFeederTask;
        public static List<MailExport.ExchangeItemMapping> includeConditions = new List<MailExport.ExchangeItemMapping>();
        public static List<MailExport.ExchangeItemMapping> excludeConditions = new List<MailExport.ExchangeItemMapping>();

        #region ResponseTimeSummary
        public static string resMbFromDate = string.Empty;
        public static string resmbtoDate = string.Empty;
        //to identify date format after report generation
        public static int Itemcollectioncount = 0;
        /// <summary>
        /// Initialised empty and shared; entries from earlier runs stay until cleared.
        /// </summary>
        public static Dictionary<string, string[]> Type_of_Group = new Dictionary<string, string[]>();
        //uncheck the empty data set panel
        public static bool LoadPanelEmpty = false;
        #endregion
        #region CalendarEvents
        public static string calendereventBasedon = string.Empty;
        #endregion
        #region Automapping
        public static Dictionary<string, string[]> SharedPermissionReplyList = new Dictionary<string, string[]>();
        public static Dictionary<string, string[]> SharedMBReportGridview = new Dictionary<string, string[]>();
        #endregion

        #region ResponseTimeMain
        #region mailboxexceedtimecount
        /// <summary>
        /// Per-mailbox count; callers must add a key before incrementing it, since Dictionary
        /// throws on a missing key.
        /// </summary>
        public static Dictionary<string, int> sharemailboxexceedtimecount = new Dictionary<string, int>();
        #endregion
        #region Non-WorkingHours Emails
        /// <summary>
        /// The working-hours inputs below are read by the business-time calculation. Empty holiday
        /// lists mean every day is a workday.
        /// </summary>
        public static List<DateTime> DateListMailsOnNonWorkingHours = new List<DateTime>();
        public static List<string> ListofMailsOnNonWorkingHourscollection = new List<string>();
        public static string SelectedComboBoxTimeRange = string.Empty;
        /// <summary>
        /// Public holidays compared by date; store values with no time of day so they match
        /// DateTime.Date comparisons.
        /// </summary>
        public static List<DateTime> OtherHolidays = new List<DateTime>();
        public static List<DayOfWeek> WeeklyHolidays = new List<DayOfWeek>();
        /// <summary>
        /// Start and end times are kept as text; the code that reads them converts them to hours
        /// and minutes.
        /// </summary>
        public static string WorkingHourStartTime = string.Empty;
        public static string WorkingHourEndTime = string.Empty;
        public static bool ExcludeCcRecipient = false;
        public static bool ExcludeInternalConversations = false;
        #endregion
        #region UserinboxConversation summary
        public static List<UserSelectionInputs> Userinboxconversationsummary = new List<UserSelectionInputs>();
        #endregion
        #region UserInboxInput
        public static List<ResponseTimeInputs> UserinboxinputDetails = new List<ResponseTimeInputs>();
        #endregion
        #region UserMailboxRecipients
        public static List<ConversationRecipientCollection> UserMailboxRecipientCollection = new List<ConversationRecipientCollection>();
        #endregion
        #endregion
        #region ResponseTimeSummary
        public static string conversationName = string.Empty;
        public static List<string> RespTimeSmrySendmailpathList = new List<string>();
        public static string RespTimeSmrySendmailPathString = string.Empty;
        /// <summary>
        /// Keyed by table name; adding an existing key throws, so replace with the indexer when
        /// regenerating.
        /// </summary>
        public static Dictionary<string, DataTable> AllResponseTables = new Dictionary<string, DataTable>();
        public static string ResponseTimeSummarySelectedMailType = string.Empty;
        /// <summary>
        /// One shared table instance; rows and columns persist between reports unless cleared.
        /// </summary>
        public static DataTable ReponseTimeReportrecordstable = new DataTable();
        public static bool IsSubfoldersIncluded = false;
        public static bool IsCustomfoldersIncluded = false;
        #endregion

        #region UserMailboxRecipients
        /// <summary>
        /// Plain data holder for a recipient name and address.
        /// </summary>
        public class ConversationRecipientCollection
        {
            public string Username { get; set; }
            public string Emailaddress { get; set; }
        }
        #endregion
        #region ResponseTimeInputs
        /// <summary>
        /// User choices for a response-time run; TimeValue and TimeFormat stay text until read.
        /// </summary>
        public class ResponseTimeInputs
        {
            public string DateRange { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public string TimeValue { get; set; }
            public string TimeFormat { get; set; }
            public string Addautomails { get; set; }
        }
        #endregion
        #region Save As Summary Path
        public class TrafficLogUserSelection
        {
            public string EmailAddress { get; set; }
            public string Username { get; set; }
            public string ObjectType { get; set; }
        }
        #endregion
        #region UserInboxSelection
        public class UserSelectionInputs
        {
            public string EmailAddress { get; set; }
            public string UserName { get; set; }
            public string ObjectType { get; set; }
        }
        #endregion
        #region ExportInput
        // Export input parameters to get common values for loading the data and identifying the export path
        public static string exportfiletype = string.Empty;
        /// <summary>
        /// Maps column keys to export header text; duplicate keys throw on Add.
        /// </summary>
        public static Dictionary<string, string> responsetimesummaryexportHeader = new Dictionary<string, string>();
        public static bool ReportSummaryExcludeAutoMails = false;
        public static bool ReportsummaryCancelbool = false;
        public static bool SharedmailboxSendas = false;
        #endregion
    }

    /// <summary>
    /// Row shown in the attachment list; the image value is displayed as a delete control.
    /// </summary>
    public class AttachmentFileName // To Display the Filename and delete it in UI using Image
    {
        public string Tag { get; set; } // To Identify the Which email the attachment belongs to (_CAT_ID)
        public string AtchCondition { get; set; }
        public string AtchFileName { get; set; }
        public string AtchDeleteImage { get; set; }
        /// <summary>
        /// Parameterless constructor keeps the type creatable by binders and serialisers.
        /// </summary>
        public AttachmentFileName()
        {
        }
        /// <summary>
        /// Tag is not set here and stays null until assigned.
        /// </summary>
        public AttachmentFileName(string strcondition, string strFileName, string img)
        {
            this.AtchCondition = strcondition;
            this.AtchFileName = strFileName;
            this.AtchDeleteImage = img;
        }
    }
    public class TeamsReceipentCollection
    {
        /// <summary>
        /// Tag carries the team name; the two list-named fields are single strings.
        /// </summary>
        public string Tag { get; set; } // To Identify the Team Name
        public string lstEmailAddress { get; set; }
        public string lstName { get; set; }
    }


}
