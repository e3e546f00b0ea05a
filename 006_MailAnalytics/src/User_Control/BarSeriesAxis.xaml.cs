/*
 * A linear chart axis whose tick interval is never less than one, so its labels are never spaced
 * closer than one unit apart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Runtime.Versioning;
using System.Windows.Controls.DataVisualization;

//https://stackoverflow.com/questions/22830537/how-to-set-maximum-integer-values-in-the-y-axis-in-c-sharp-charting
namespace Mail_Analytics.User_Control
{
    public class BarSeriesAxis : LinearAxis
    {
        protected override double CalculateActualInterval(Size availableSize)
        {
            var res = base.CalculateActualInterval(availableSize);
            // For example, a computed interval of 0.2 becomes 1, while 2.5 stays unchanged.
            return res < 1 ? 1 : res;
        }
    }
}
