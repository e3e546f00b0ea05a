using System;
using System.Collections.Generic;
using System.IO;

namespace Pelvera.ReportServices
{
    /// <summary>
    /// Shared state of the report writers. Every export sets the error log file, resets
    /// EvalCounter, and copies LicenseType and EVAL_RECORD_COUNT from the licence values
    /// (Valuestore) before it starts; the writers only read them.
    /// </summary>
    public static class mGlob
    {
        public const string MODULE_NAME = "Pelvera.ReportServices - mGlob";

        public static string Productname = "Pelvera Office 365 Management Suite";
        public static string ProductShortName = "Pelvera Office 365 Management Suite";

        /// <summary>
        /// Error log file that WriteToLog appends to; callers point it at the active error log.
        /// </summary>
        public static string ErrLogFilePath = string.Empty;

        /// <summary>
        /// Record cap of an evaluation or NFR/Consulting export; -1 means no cap. Until a caller
        /// copies the licence limit here it is 0, so an evaluation export writes one record.
        /// </summary>
        public static long EVAL_RECORD_COUNT = 0;

        /// <summary>
        /// Records written against EVAL_RECORD_COUNT since the caller last reset it.
        /// </summary>
        public static long EvalCounter = 0;

        /// <summary>
        /// Licence type copied from the licence check ("NFR License", "Consulting License", ...).
        /// </summary>
        public static string LicenseType = string.Empty;

        /// <summary>
        /// Number of data columns of the Excel report; a Columns element spans them when not 0.
        /// </summary>
        public static int ExcelColumnCount = 0;

        /// <summary>
        /// Excel report format ("XLSX" or "XLS"); it decides the rows per worksheet.
        /// </summary>
        public static string ReportFormat = "XLSX";

        /// <summary>
        /// Appends one line to the error log file; a log that can't be written is skipped.
        /// </summary>
        public static void WriteToLog(string errorNumber, string errorDescription, string moduleName, string procedureName)
        {
            try
            {
                if (string.IsNullOrEmpty(ErrLogFilePath))
                    return;
                File.AppendAllText(ErrLogFilePath, DateTime.Now.ToString() + "\t" + moduleName + "\t" + procedureName + "\t" + errorNumber + "\t" + errorDescription + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True when column is the key column and its value is the highlight key (e.g. "Modified").
        /// </summary>
        public static object IsListContaningValue(string value, string highlightKey, string column, string keyColumn, ref bool found)
        {
            bool result = string.Equals(column, keyColumn, StringComparison.InvariantCultureIgnoreCase) && string.Equals(value, highlightKey, StringComparison.InvariantCultureIgnoreCase);
            if (result)
                found = true;
            return result;
        }

        /// <summary>
        /// True when column is the named column and its value is the back colour key ("Yes"/"No").
        /// </summary>
        public static object IsListContaningValueForBackColor(string value, string colorKey, string column, string columnName, ref bool found)
        {
            return IsListContaningValue(value, colorKey, column, columnName, ref found);
        }

        /// <summary>
        /// True when column is the key column and its value contains the back colour key.
        /// </summary>
        public static object IsValueContainingInListForBackColor(string value, string colorKey, string column, string keyColumn, ref bool found)
        {
            bool result = string.Equals(column, keyColumn, StringComparison.InvariantCultureIgnoreCase) && value != null && colorKey != null && value.IndexOf(colorKey, StringComparison.InvariantCultureIgnoreCase) >= 0;
            if (result)
                found = true;
            return result;
        }

        /// <summary>
        /// True when the value is one of the folders to highlight.
        /// </summary>
        public static object IsListContaningItem(string value, List<string> items, string column, ref bool found)
        {
            return IsInList(value, items, ref found);
        }

        /// <summary>
        /// True when the value is one of the permissions to highlight.
        /// </summary>
        public static object IsListContaningPermissioons(string value, List<string> permissions, string column, ref bool found)
        {
            return IsInList(value, permissions, ref found);
        }

        /// <summary>
        /// True when the value is one of the accounts to highlight.
        /// </summary>
        public static object IsListContaningselectedAccounts(string value, List<string> accounts, string column, ref bool found)
        {
            return IsInList(value, accounts, ref found);
        }

        private static bool IsInList(string value, List<string> items, ref bool found)
        {
            if (items == null || string.IsNullOrEmpty(value))
                return false;
            foreach (string item in items)
            {
                if (string.Equals(value.Trim(), item, StringComparison.InvariantCultureIgnoreCase))
                {
                    found = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The "Highlight Comments" text of a row: which of folder, permission and account matched.
        /// </summary>
        public static string GetHighlightcomments(bool folderFound, bool permissionFound, bool accountFound)
        {
            List<string> comments = new List<string>();
            if (folderFound)
                comments.Add("Folder");
            if (permissionFound)
                comments.Add("Permission");
            if (accountFound)
                comments.Add("Account");
            return comments.Count == 0 ? string.Empty : string.Join(", ", comments) + " highlighted";
        }
    }
}
