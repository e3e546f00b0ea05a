using System.Data;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;

namespace IxneVio
{
    public partial class DashboardSendMail : Window
    {
        /// <summary>
        /// The e-mail of a dashboard (ChartingReportThree) that hands its report as a data set: the
        /// first table of the set is the report sent.
        /// </summary>
        public DashboardSendMail(DataSet dsGroupTables, Chart chartName, string reportName, string reportName1, bool isSecondTable)
            : this(dsGroupTables.Tables[0], chartName, reportName, reportName1)
        {
        }

        /// <summary>A report without a chart: the mail attaches the table alone in any case, so nothing changes.</summary>
        public void MailControlAccess()
        {
        }
    }
}
