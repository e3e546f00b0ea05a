using System.Windows;
using System.Windows.Controls;

namespace IxneVio
{
    /// <summary>
    /// The page of ChangeNotification: the report to compare
    /// (ReportNameSelection, its id as DisplayRecords switches on it) and the first and last of its
    /// collection dates to compare.
    /// </summary>
    public class PgComparisonReport : Page
    {
        internal ComboBox cboReports = new ComboBox { Width = 320 };
        internal ComboBox cboStart = new ComboBox { Width = 200 };
        internal ComboBox cboEnd = new ComboBox { Width = 200 };

        public PgComparisonReport(string[,] reports)
        {
            for (int i = 0; i < reports.GetLength(0); i++)
                cboReports.Items.Add(new ComboBoxItem { Tag = reports[i, 0], Content = reports[i, 1] });
            StackPanel root = new StackPanel();
            root.Children.Add(PgConversationInitial.Row(new Label { Content = "Report:", Width = 80 }, cboReports));
            root.Children.Add(PgConversationInitial.Row(new Label { Content = "From:", Width = 80 }, cboStart));
            root.Children.Add(PgConversationInitial.Row(new Label { Content = "To:", Width = 80 }, cboEnd));
            Content = root;
        }

        public string ReportNameSelection
        {
            get { return cboReports.SelectedItem == null ? string.Empty : (string)((ComboBoxItem)cboReports.SelectedItem).Tag; }
        }
    }
}
