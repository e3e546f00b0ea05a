/*
 * Defines plain data holders for organization license details, service details and checkable
 * tagged items, and gives the ManageProvision control its template list and section toggles.
 * LoadTemplates resets the template dropdown to "None", then adds one entry for each subfolder of
 * a ProvisionTemplates folder. Each checkbox handler expands its matching expander only when that
 * box is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IxneVio.Provision_Users
{
    public class OrganizationInformation
    {
        /// <summary>
        /// Unit counts are kept as strings, so callers must parse them before doing arithmetic.
        /// </summary>
        public string AccountName { get; set; }
        public string AccountId { get; set; }
        public string ActiveUnits { get; set; }
        public string ConsumedUnits { get; set; }
        public string LockedOutUnits { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ServiceDetails> ServiceInformation { get; set; }
        public string PartNumber { get; set; }
        public string SuspendedUnits { get; set; }
        public string WarningUnits { get; set; }
    }
    public class ServiceDetails
    {
        public string AccountSKUId { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string ServiceStatus { get; set; }
        public string TargetClass { get; set; }
    }
    public class DetailNotion
    {
        public bool IsChecked { get; set; }
        public string ItemVal { get; set; }
        public string TaggieVal { get; set; }
    }
    public partial class ManageProvision : UserControl
    {
        /// <summary>
        /// Static, so one list is shared by every ManageProvision instance.
        /// </summary>
        public static List<DetailNotion> CountryNames = new List<DetailNotion>();

        void LoadTemplates()
        {
            string functionName = "LoadTemplates";
            try
            {
                // "None" is always added first, so it stays at index 0 ahead of any template
                // folder names.
                drpSelectTemplate.Items.Clear();
                drpSelectTemplate.Items.Add("None");
                // The handler is detached while the index is reset, so choosing "None" here does
                // not run drpSelectTemplate_SelectionChanged; it is then attached again for user
                // choices.
                drpSelectTemplate.SelectionChanged -= drpSelectTemplate_SelectionChanged;
                drpSelectTemplate.SelectedIndex = 0;
                drpSelectTemplate.SelectionChanged += drpSelectTemplate_SelectionChanged;
                string folder = MailSuite.Support.Common.getLogFOlder();
                DirectoryInfo filedirectory = new DirectoryInfo(string.Format("{0}\\{1}", folder, "ProvisionTemplates"));
                // If the ProvisionTemplates folder does not exist, GetDirectories throws, the
                // catch logs it, and the list keeps only "None".
                foreach (DirectoryInfo info in filedirectory.GetDirectories())
                {
                    drpSelectTemplate.Items.Add(info.Name);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method returns without rethrowing.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, functionName, ex.Message);
            }
        }

        private void chkLicense_Checked(object sender, RoutedEventArgs e)
        {
            // Collapses first and expands only when IsChecked is exactly true, so an unchecked or
            // null state leaves the section closed.
            ExpLicense.IsExpanded = false;
            if (chkLicense.IsChecked == true)
            {
                ExpLicense.IsExpanded = true;
            }
        }
        private void chkPermission_Checked(object sender, RoutedEventArgs e)
        {
            ExpPermission.IsExpanded = false;
            if (chkPermission.IsChecked == true)
            {
                ExpPermission.IsExpanded = true;
            }
        }
        private void chkGroupMembership_Checked(object sender, RoutedEventArgs e)
        {
            ExpGroupMembership.IsExpanded = false;
            if (chkGroupMembership.IsChecked == true)
            {
                ExpGroupMembership.IsExpanded = true;
            }
        }
        private void chkAdminRoles_Checked(object sender, RoutedEventArgs e)
        {
            ExpAdminRoles.IsExpanded = false;
            if (chkAdminRoles.IsChecked == true)
            {
                ExpAdminRoles.IsExpanded = true;
            }
        }
        /// <summary>
        /// Follows the same collapse-then-expand pattern as chkLicense_Checked.
        /// </summary>
        private void chkExchgRoles_Checked(object sender, RoutedEventArgs e)
        {
            ExpExchgRoles.IsExpanded = false;
            if (chkExchgRoles.IsChecked == true)
            {
                ExpExchgRoles.IsExpanded = true;
            }
        }
    }
}
