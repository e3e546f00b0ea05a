using System;
using System.Linq;

namespace App.Strings
{
    /// <summary>
    /// All members are static, so this licence state is shared across the whole process and each
    /// assignment replaces it for every reader.
    /// </summary>
    class LicenseInfo
    {
        #region License File Variables

        /// <summary>
        /// Evaluation type for different version
        /// </summary>
        public static EvalTypeEnum EvalType;

        /// <summary>
        /// determines whether the evalution period started (logged-on at least once) or not
        /// </summary>
        public static bool isEvalPeriodStarted;

        /// <summary>
        /// determines whether the evaluation period expired or not
        /// </summary>
        public static bool isEvalPeriodExpired;
        
        /// <summary>
        /// License type
        /// </summary>
        public static string LicenseType;

        /// <summary>
        /// License description
        /// </summary>
        public static string LicenseDescription;
        
        /// <summary>
        /// License Display name
        /// </summary>
        public static string LicenseDisplayName;


        /// <summary>
        /// License Edition
        /// </summary>
        public static string LicenseEdition;
        
        /// <summary>
        /// Name from the license file
        /// </summary>
        public static string CustomerName;
        
        /// <summary>
        /// License valid from display name
        /// </summary>
        public static string ValidFromDisplayName;
        
        /// <summary>
        /// License Valid From Date
        /// </summary>
        public static string ValidFromDate;
        
        /// <summary>
        /// License Valid until date
        /// </summary>
        public static string ValidUntilDate;
        
        /// <summary>
        /// License valid until display name
        /// </summary>
        public static string ValidUntilDisplayName;

        /// <summary>
        /// Evaluation nth day
        /// </summary>
        public static string EvalNthDay;

        /// <summary>
        /// Evaluation Total Period
        /// </summary>
        public static string EvalTotalPeriod;

        /// <summary>
        /// Display message to the user wherever applicable
        /// </summary>
        public static string EvalMessage;

        #endregion

        #region Application Name
        /// <summary>
        /// Name, ShortName and FullName are all set from the same string-table entry, so they start
        /// out equal.
        /// </summary>
        public static string Name = StringTable.LoadString410();
        public static string ShortName = StringTable.LoadString410();
        public static string FullName = StringTable.LoadString410();
        public static string CopyRight = StringTable.DecodeAt18226Len166();
        #endregion Application Name

        /// <summary>
        /// These are const, so their values are copied into any assembly that uses them and a
        /// change needs that assembly rebuilt too.
        /// </summary>
        public const string ExchgReporterModuleVersion = "6.1";
        public const string SPReporterModuleVersion = "6.1";
        public const string ExportModuleVersion = "6.0";
        public const string ManagerModuleVersion = "6.1";
        public const string AuditModuleVersion = "3.1";
        public const string MainProductVersion = "6.1";
        public const string MigrationPlanningVersion = "1.1";
        public const string TeamsVersion = "1.0";

        /// <summary>
        /// Display "Eval day on" string in the main menu status bar
        /// </summary>
        public static string EvalDayOnMessage;

        public const string logFileVersion = "6x";
        public const string ProductNameWithVersion = "Pelvera Office 365 Management Suite";
        #region Nested Type: EvalTypeEnum

        /// <summary>
        /// Evaluation Type
        /// Expired = 0
        /// Eval = 1
        /// Full = 2
        /// NFRLicense = 3
        /// MultiServer = 4
        /// Consulting = 5
        /// </summary>
        public enum EvalTypeEnum
        {
            /// <summary>
            /// These numeric values are part of the type's contract; renumbering changes the
            /// meaning of any stored or compared value.
            /// </summary>
            Expired = 0,
            Eval = 1,
            Full = 2,
            NFRLicense = 3,
            MultiServer = 4,
            Consulting =5
        }

        #endregion

        /// <summary>
        /// EvalUrl and DecryptedEvalUrl are separate fields and stay null until assigned; setting
        /// one does not update the other.
        /// </summary>
        public static string EvalUrl;
        public static string DecryptedEvalUrl;
    }
}
