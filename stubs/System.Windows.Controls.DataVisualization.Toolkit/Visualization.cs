// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization namespace (a chart's title and
// legend items, styled by the parts' XAML): WPF doesn't run here, so these only compile.
namespace System.Windows.Controls.DataVisualization
{
    public class Title : ContentControl
    {
    }

    public class LegendItem : ContentControl
    {
    }
}
