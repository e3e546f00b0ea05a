using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;         //do not comment,need for showing tooltip on mouse over on graph
using System.Windows.Threading;
using Mail_Analytics.UI;
using Microsoft.Win32;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : UserControl
    {
        /// <summary>
        /// Signature for a parameterless method to be queued on the dispatcher during spreadsheet
        /// export.
        /// </summary>
        public delegate void UpdateCallback();      //for export to excel
    }
}
