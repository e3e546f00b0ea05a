/*
 * Holds the connection, report-selection and permission settings in static fields shared by the
 * whole program, since every member is static and no instance state exists. GetParameters copies
 * each of its arguments into the matching field and only then opens a status window modally.
 * Because the assignments all come before that call, anything that runs while the window is open
 * reads the new values. Any later call overwrites the earlier settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NormeBex
{
    /// <summary>
    /// The class is never instantiated for its data, so every field below holds one value for the
    /// whole process until GetParameters replaces it.
    /// </summary>
    public class MailboxCategory
    {
        //Applies to all reports
        public static string TenantName;
        /// <summary>
        /// Sign-in values for the tenant; GetParameters sets them, with Url set last of the four.
        /// </summary>
        public static string UserName;
        public static string Password;
        public static string Url;

        //Applies to SQL only
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        /// <summary>
        /// Both short fields hold codes as numbers, and GetParameters stores them unchecked, so any
        /// short value is accepted.
        /// </summary>
        public static short SqlAuthentication;
        public static short DBType;
        public static string accessdblocation;

        //Applies to all reports
        public static string ReportId;
        public static string ReportCategory;
        public static string ReportName;
        public static bool AllMailboxes;

        //Applies to specific mailboxes
        public static bool SpecificMailboxes; //Check user has selected this option

        //Used to pass mailbox selection whether L1/L2 or .CSV input file
        public static Dictionary<string, string[]> RecipientCollection;

        //Applies to tracking logs
        public static Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItemSearchFilterCollection;

        //Applies to datadump
        public static Dictionary<short, string[]> dicProxy; //For Datadump functionality

        //Applies to Others report
        public static string ReportTypeValue;
        public static DateTime StartDate;
        public static DateTime EndDate;
        /// <summary>
        /// Starts false and is not touched by GetParameters, so whatever value some other code sets
        /// here survives a new round of parameters.
        /// </summary>
        public static bool blnCancel = false;
        /// <summary>
        /// Not assigned in GetParameters, so it keeps its previous value, or null if nothing else
        /// has set it.
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollectionCancel;
        public static string Timestamp;

        public static string ImportedCsvFileName;
        public static string ExportedCsvFileName;

        public static string LicensePlanName;
        public static string CurrentLocation;

        public static List<string> lstLicensePlans;
        public static Dictionary<int, string[]> dicLicenseplans;

        public static bool SendAsPermission;
        public static bool FullAccessPermission;
        public static bool SendonbehalfofPermission;

        public static Dictionary<string, string[]> lstMailboxes;

        public static string FolderPermission;
        public static Dictionary<string, string[]> FolderSelection;

        public static bool GrantPermission;
        public static bool RemovePermission;

        public static System.Data.DataTable dtpermission;

        public static string Acctype;
        public static List<string> CustomFoldPerms;
        /// <summary>
        /// Parameters are stored without validation, so null strings or collections become null
        /// fields. Dictionaries, lists, the DataTable and the search filter collection are
        /// reference types, so the fields point at the caller's objects, and later edits by the
        /// caller show through here.
        /// </summary>
        public static void GetParameters(string TntName, string url, string UserNme, string Pwd, string SqlServerNme, string SqlUserNme, string SqlPwd,
          short SqlAuthen, short AccssDbtype, string AccDbloc, string ReptId, string ReptCategory, string ReptName, bool AllMbxs, bool SpecificMbxs,
          Dictionary<string, string[]> RecipientColl, Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItmSearchFilterCollection,
          Dictionary<short, string[]> dicPrxy, string OthReportTypeValue, DateTime OthStartDate, DateTime OthEndDate, String Tmstmp, string ImpCsvFileName,
          string ExpCsvFileName, string LinsePlnName, string CurntLocation, List<string> lstLinsePlan, Dictionary<int, string[]> dicLicnseplns, bool SendAsPerm,
          bool FullAccessPerm, bool SendOnbehalfOf, Dictionary<string, string[]> lstSelMailboxes, string FoldPermission, Dictionary<string, string[]> FoldSelection, bool GrantMBPermission, bool RemoveMBPermission,
          System.Data.DataTable datatable, string Accounttype, List<string> CustomFoldPermission)
        {
            // The form is created first but shown only after every field is filled, so its code
            // sees the values from this call.
            FrmStatus statusForm = new FrmStatus();

            TenantName = TntName;
            UserName = UserNme;
            Password = Pwd;
            Url = url;
            SqlServerName = SqlServerNme;
            SqlUserName = SqlUserNme;
            SqlPassword = SqlPwd;
            SqlAuthentication = SqlAuthen;
            ReportId = ReptId;
            ReportCategory = ReptCategory;
            ReportName = ReptName;
            AllMailboxes = AllMbxs;
            // The assignment order differs from the parameter order here, but each field still
            // takes its own argument.
            accessdblocation = AccDbloc;
            DBType = AccssDbtype;
            SpecificMailboxes = SpecificMbxs;
            RecipientCollection = RecipientColl;
            ItemSearchFilterCollection = ItmSearchFilterCollection;
            dicProxy = dicPrxy;
            ReportTypeValue = OthReportTypeValue;
            StartDate = OthStartDate;
            EndDate = OthEndDate;
            Timestamp = Tmstmp;
            ImportedCsvFileName = ImpCsvFileName;
            ExportedCsvFileName = ExpCsvFileName;
            LicensePlanName = LinsePlnName;
            CurrentLocation = CurntLocation;
            lstLicensePlans = lstLinsePlan;
            dicLicenseplans = dicLicnseplns;
            SendAsPermission = SendAsPerm;
            FullAccessPermission = FullAccessPerm;
            SendonbehalfofPermission = SendOnbehalfOf;
            lstMailboxes = lstSelMailboxes;
            FolderPermission = FoldPermission;
            FolderSelection = FoldSelection;
            GrantPermission = GrantMBPermission;
            RemovePermission = RemoveMBPermission;
            dtpermission = datatable;
            Acctype = Accounttype;
            CustomFoldPerms = CustomFoldPermission;
            // ShowDialog blocks until the status window closes, so GetParameters does not return
            // before then. Its DialogResult is discarded.
            statusForm.ShowDialog();
        }
    }
}
