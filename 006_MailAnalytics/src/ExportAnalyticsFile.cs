using System.Windows.Controls.DataVisualization.Charting;

namespace Mail_Analytics
{
    /// <summary>
    /// The analytics reports' export dialog: export folder, file name and format (HTML, CSV,
    /// XLSX), handed back in filePath after OK. It is the planning reports' export dialog; the
    /// reports pass their chart beside the name, and set blnChartReport for a chart's export.
    /// </summary>
    public class ExportAnalyticsFile : O365Planning.Common.ExportFileDlg
    {
        public bool blnChartReport;

        public ExportAnalyticsFile(string reportName, string errorLogPath) : base(reportName, errorLogPath)
        {
        }

        public ExportAnalyticsFile(string reportName, Chart chart, string errorLogPath) : base(reportName, errorLogPath)
        {
        }
    }
}
