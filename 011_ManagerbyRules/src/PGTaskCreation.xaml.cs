/*
 * Embeds a ManagerbyRule panel in a WPF page, turns on its scheduling, and copies schedule details
 * from the search page that the main window's advanced-feature flag selects.
 */
using LicenseManager;
using System.Windows.Controls;

namespace ManagerbyRules
{
    public partial class PgTaskCreation : Page
    {
        /// <summary>
        /// The field initializer reads MainWindow's static task name and edit mode when the page is
        /// constructed.
        /// </summary>
        public ManagerbyRule ruleManager = new ManagerbyRule(MainWindow.scheduleTaskName, MainWindow.isEditMode);
        public PgTaskCreation()
        {
            InitializeComponent();
            pageHost.Child = ruleManager.panel5;
            ruleManager.EnableSchedule();
            if (MainWindow.isAdvancedFeature)
                ruleManager.SetScheduleProperties(PgSearchAdvanced.scheduleDetails, PgSearchAdvanced.IsScheduleMode);
            else
                ruleManager.SetScheduleProperties(PgSearchAttributes.scheduleDetails, PgSearchAttributes.IsScheduleMode);
        }
    }
}
