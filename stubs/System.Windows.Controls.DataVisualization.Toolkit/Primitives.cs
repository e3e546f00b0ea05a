// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Charting.Primitives (the
// panel a chart lays out its parts in): WPF doesn't run here, so it only compiles.
namespace System.Windows.Controls.DataVisualization.Charting.Primitives
{
    public class EdgePanel : Panel
    {
    }
}
