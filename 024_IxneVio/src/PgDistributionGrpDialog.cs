using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// The distribution group activity's page of ConversationDialogWindow: first the groups to report on (dicGroupSelection, name to name: the groups whose
    /// members the pickers cached in Cache_GroupUsers, its newest session, which is what
    /// DistributionGrpActivity reads), then, after Next, the date range (the pickers enabled say
    /// which: one date, a range or none for a preset).
    /// </summary>
    public class PgDistributionGrpDialog : Page
    {
        private const string ModuleName = "PgDistributionGrpDialog";
        public Dictionary<string, string> dicGroupSelection = new Dictionary<string, string>();
        public string strShowMe = string.Empty;
        public ProgressBar Userprogrssbar = new ProgressBar();
        public Label lblProgress = new Label();
        public Label lblUserCount = new Label();
        internal ListView lvwSelectedGroups = new ListView { SelectionMode = SelectionMode.Multiple, Height = 220 };
        internal CheckBox ChkSelectAll = new CheckBox { Content = "Select all" };
        internal StackPanel stckUpperRefresh = new StackPanel { Orientation = Orientation.Horizontal };
        internal StackPanel stckDateOption = new StackPanel { Visibility = Visibility.Collapsed };
        internal ComboBox cbStart = PgConversationInitial.DateChoices();
        internal DatePicker StopTimeText = new DatePicker { IsEnabled = false };
        internal DatePicker StopTillText = new DatePicker { IsEnabled = false };
        private readonly Label lblCollected = new Label();

        public PgDistributionGrpDialog()
        {
            cbStart.SelectionChanged += (s, e) =>
            {
                string range = ((ComboBoxItem)cbStart.SelectedItem).Content.ToString();
                StopTimeText.IsEnabled = range.StartsWith("On") || range == "Custom";
                StopTillText.IsEnabled = range == "Custom";
            };
            lvwSelectedGroups.SelectionChanged += (s, e) =>
            {
                dicGroupSelection.Clear();
                foreach (string group in lvwSelectedGroups.SelectedItems)
                    dicGroupSelection[group] = group;
            };
            ChkSelectAll.Click += (s, e) =>
            {
                if (ChkSelectAll.IsChecked == true)
                    lvwSelectedGroups.SelectAll();
                else
                    lvwSelectedGroups.UnselectAll();
            };
            stckUpperRefresh.Children.Add(new Label { Content = "Groups collected on:" });
            stckUpperRefresh.Children.Add(lblCollected);
            stckDateOption.Children.Add(PgConversationInitial.Row(new Label { Content = "Date range:" }, cbStart, StopTimeText, StopTillText));
            StackPanel root = new StackPanel { Margin = new Thickness(5) };
            root.Children.Add(stckUpperRefresh);
            root.Children.Add(ChkSelectAll);
            root.Children.Add(lvwSelectedGroups);
            root.Children.Add(stckDateOption);
            Content = root;
            Loaded += (s, e) => LoadGroups();
        }

        private void LoadGroups()
        {
            if (lvwSelectedGroups.Items.Count > 0)
                return;
            try
            {
                short dbType;
                DataTable groups = DashboardCollector.Read(DashboardCollector.OpenReportDatabase(out dbType), "select [ObjectType], [Current Date] from [Cache_GroupUsers] where [Session Index] IN (select MAX([Session Index]) from [Cache_GroupUsers])");
                foreach (string group in groups.AsEnumerable().Select(r => Convert.ToString(r[0])).Where(g => g.Length > 0).Distinct())
                    lvwSelectedGroups.Items.Add(group);
                if (groups.Rows.Count > 0)
                    lblCollected.Content = Convert.ToString(groups.Rows[0][1]);
                lblUserCount.Content = string.Format("{0} group(s)", lvwSelectedGroups.Items.Count);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadGroups", ex.Message);
            }
        }
    }

    /// <summary>The top distribution groups' page of ConversationDialogWindow: the same choice of groups and dates.</summary>
    public class PgTopDistributionGrp : PgDistributionGrpDialog
    {
    }
}
