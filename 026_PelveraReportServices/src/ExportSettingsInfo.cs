namespace Pelvera.ReportServices
{
    /// <summary>
    /// Export settings that the caller fills and ExportOptions shows and writes back: folder,
    /// report (file) name, format, Excel version, row layout, and the evaluation note.
    /// </summary>
    public class ExportSettingsInfo
    {
        public string ApplicationDirectoryPath = string.Empty;
        public string ReportName = string.Empty;
        public string ExportFormat = string.Empty;
        public string XLSVersion = string.Empty;
        public bool IsSingleRow;
        public bool IncludeSQLFormat;
        public bool IncludeRecordFormat;

        /// <summary>
        /// Evaluation note: the caller copies these from the licence values.
        /// </summary>
        public bool IsEval = true;
        public long MaxEvalRecordCount;
        public string LicenseType = string.Empty;
    }
}
