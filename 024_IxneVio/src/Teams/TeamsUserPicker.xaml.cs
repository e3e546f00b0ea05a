using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Teams
{
    /// <summary>
    /// Lists the tenant's teams (Graph groups provisioned as a team) to tick. OK leaves the ticked
    /// teams in Valuestore.SelectedTeamsList, which the Teams reports read; the list is emptied when
    /// the picker opens, so a cancel leaves no team chosen.
    /// </summary>
    public partial class TeamsUserPicker : Window
    {
        private const string ModuleName = "TeamsUserPicker";

        public string UserName { get; set; }
        public string Password { get; set; }
        public string ReportName { get; set; }
        public string ReportType { get; set; }

        public TeamsUserPicker()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Valuestore.SelectedTeamsList.Clear();
                foreach (GroupPropertyBag team in SPOnlineSupport.GetGroups().Where(g => g.resourceProvisioningOptions != null && g.resourceProvisioningOptions.Any(o => Convert.ToString(o) == "Team")))
                {
                    lstTeams.Items.Add(new CheckBox { Content = team.displayName, Tag = team });
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox item in lstTeams.Items.OfType<CheckBox>().Where(c => c.IsChecked == true))
            {
                GroupPropertyBag team = (GroupPropertyBag)item.Tag;
                Valuestore.SelectedTeamsList.Add(new TeamsReceipentCollection { Tag = team.id, lstName = team.displayName, lstEmailAddress = team.mail });
            }
            DialogResult = true;
        }
    }
}
