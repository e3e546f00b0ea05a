using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;

namespace IxneVio
{
    /// <summary>
    /// The tab MainUI opens for "Compare Report Snapshots": the rows that differ between the two
    /// collections the comparison wizard chose (DisplayComparisonWizard), under the two snapshots
    /// compared: a heading and a read-only grid; no rows when the wizard gave none.
    /// </summary>
    public class ComparisonViewer : UserControl
    {
        public ComparisonViewer(DataTable comparedRows, List<string> comparedDates, string endSnapshot, string startSnapshot)
        {
            DockPanel panel = new DockPanel();
            TextBlock heading = new TextBlock { Margin = new System.Windows.Thickness(5) };
            if (!string.IsNullOrEmpty(startSnapshot))
                heading.Text = startSnapshot + "  compared with  " + endSnapshot;
            if (comparedDates != null && comparedDates.Count > 0)
                heading.Text += "  (" + string.Join(", ", comparedDates) + ")";
            DockPanel.SetDock(heading, Dock.Top);
            panel.Children.Add(heading);
            panel.Children.Add(new DataGrid { ItemsSource = comparedRows == null ? null : comparedRows.DefaultView, IsReadOnly = true });
            Content = panel;
        }
    }
}
