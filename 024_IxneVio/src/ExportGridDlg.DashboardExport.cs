using System.Data;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;

namespace IxneVio
{
    public partial class ExportGridDlg : Window
    {
        /// <summary>
        /// The export of a dashboard (ChartingReportThree): its table under the report's name. The
        /// second table and the chart it passes are not exported: the export writes the table alone.
        /// </summary>
        public ExportGridDlg(DataTable dt1, DataTable dt2, Chart chart, string reptName1, string reptName2, string errorLogPath)
            : this(dt1, reptName1, errorLogPath)
        {
        }

        /// <summary>A report without a chart: the export offers nothing else, so nothing changes.</summary>
        public void ControlAccessStart()
        {
        }
    }
}
