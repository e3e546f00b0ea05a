/*
 * Shows a saved rule read-only: its search conditions as rows of a list view and its license
 * choices as disabled checkboxes in a combo box. The constructor stores its inputs and fills the
 * list, then LoadLicenses builds the combo from FetchLicense.orgInfoColl through
 * LoadOrgLicenseInCombo and ticks boxes from the license entries in two passes. Combo rows are
 * linked by Tag strings: an account header carries "<AccountId>|parent" and each of its service
 * rows carries the bare AccountId. Failures are logged, not thrown, and each loop item has its own
 * try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using LicenseManager;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for WndAdvancedLicense.xaml
    /// </summary>
    public partial class WndAdvancedLicense : Window
    {
        private LicenseManager.XmlDetails taskDetails;
        private List<SearchAttributeMapping> selectedAttributes;
        private List<LicenseItemMapping> selectedLicenses;
        /// <summary>
        /// Identifies this window as the first argument of every error log entry it writes.
        /// </summary>
        private string logMessage = "ManagerbyRules_WndAdvancedLicense";
        /// <summary>
        /// InitializeComponent must run first because it creates AttributeListView and
        /// AccountComboBox; if loading fails, the exception is logged and the window still opens
        /// with whatever rows were added.
        /// </summary>
        public WndAdvancedLicense(LicenseManager.XmlDetails taskDetails, List<SearchAttributeMapping> selectedAttributes, List<LicenseItemMapping> selectedLicenses)
        {
            InitializeComponent();
            try
            {
                this.taskDetails = taskDetails;
                this.selectedAttributes = selectedAttributes;
                this.selectedLicenses = selectedLicenses;
                LoadSearchAttributes(selectedAttributes);
                LoadLicenses(selectedLicenses);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "WndAdvancedLicense", ex.Message);
            }
        }

        /// <summary>
        /// Each mapping becomes one SearchCondition row carrying only property, condition and
        /// value; a null list throws in the foreach and ends up in the outer catch.
        /// </summary>
        private void LoadSearchAttributes(List<SearchAttributeMapping> selectedAttributes)
        {
            try
            {
                foreach (var item in selectedAttributes)
                {
                    try
                    {
                        SearchCondition cond = new SearchCondition();
                        cond.property = item.property;
                        cond.condition = item.condition;
                        cond.value = item.value;
                        AttributeListView.Items.Add(cond);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadSearchAttributes_foreach", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadSearchAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Pass one ticks rows per entry: a Checked entry ticks only the service row whose Tag
        /// equals its LicensePack and whose text equals its DisableOption, while an unchecked entry
        /// ticks every service row of that account and records them. Pass two unticks recorded rows
        /// that match an entry. Example: account A with services X, Y, Z and one unchecked entry
        /// (A, X) leaves X, Y, Z ticked and recorded after pass one, then X is unticked, leaving Y
        /// and Z ticked.
        /// </summary>
        private void LoadLicenses(List<LicenseItemMapping> selectedLicenses)
        {
            try
            {
                // Rows must exist before they can be found by Tag below; this call appends to the
                // combo without clearing it.
                LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);

                List<ComboBoxItem> checkedItems = new List<ComboBoxItem>();
                foreach (var license in selectedLicenses)
                {
                    try
                    {
                        if (license.Checked)
                        {
                            // Header tags end in "|parent", so comparing Tag to the bare account
                            // ID selects only service rows.
                            var checkedcomboItem = AccountComboBox.Items.Cast<ComboBoxItem>().Where(T => T.Tag.ToString() == license.LicensePack && ((CheckBox)T.Content).Content.ToString() == license.DisableOption);
                            if (checkedcomboItem.ToList().Count > 0)
                            {
                                foreach (var item in checkedcomboItem.ToList())
                                {
                                    ((CheckBox)item.Content).IsChecked = true;
                                }
                            }
                        }
                        else
                        {
                            // Same Tag match without the name test, so every service row of the
                            // account is selected.
                            var checkedcomboItem = AccountComboBox.Items.Cast<ComboBoxItem>().Where(T => T.Tag.ToString() == license.LicensePack);
                            if (checkedcomboItem.ToList().Count > 0)
                            {
                                // Appended, so the services of every unchecked account are kept
                                // for the second pass.
                                checkedItems.AddRange(checkedcomboItem.ToList());
                                foreach (var item in checkedcomboItem.ToList())
                                {
                                    ((CheckBox)item.Content).IsChecked = true;
                                }
                            }
                        }
                        // The account header is ticked for every entry, Checked or not, whenever
                        // its header row exists.
                        var checkComboItem = AccountComboBox.Items.Cast<ComboBoxItem>().Where(T => T.Tag.ToString() == license.LicensePack + "|parent");
                        if (checkComboItem.ToList().Count > 0)
                        {
                            ((CheckBox)checkComboItem.ToList()[0].Content).IsChecked = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadLicenses_foreach", ex.Message);
                    }
                }
                // Kept separate from pass one so that a later entry ticking a whole account cannot
                // re-tick a row already unticked here.
                foreach (var license in selectedLicenses)
                {
                    try
                    {
                        // Matches the entry's account and service name across the recorded rows.
                        var uncheckedcomboItem = checkedItems.Where(T => T.Tag.ToString() == license.LicensePack && ((CheckBox)T.Content).Content.ToString() == license.DisableOption);
                        if (uncheckedcomboItem.ToList().Count > 0)
                        {
                            foreach (var item in uncheckedcomboItem.ToList())
                            {
                                ((CheckBox)item.Content).IsChecked = false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadLicenses", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadLicenses", ex.Message);
            }
        }

        private void loadallcomboview(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Appends, for each account, a bold header row followed by one row indented by 10 pixels
        /// per usable service; nothing is cleared first, so a second call duplicates the rows. All
        /// checkboxes are disabled, which makes the combo display-only.
        /// </summary>
        public void LoadOrgLicenseInCombo(List<FetchLicense.OrganizationInformation> newOrgInfoColl)
        {
            try
            {
                foreach (var infor in newOrgInfoColl)
                {
                    try
                    {
                        ComboBoxItem parent = new ComboBoxItem();

                        CheckBox cbox = new CheckBox();
                        cbox.IsEnabled = false;
                        cbox.Content = infor.AccountId;
                        cbox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                        cbox.Background = System.Windows.Media.Brushes.Transparent;
                        cbox.FontWeight = FontWeights.Bold;
                        // The "|parent" suffix keeps header tags distinct from service tags, which
                        // LoadLicenses relies on when matching.
                        parent.Tag = string.Format("{0}|parent", infor.AccountId);
                        parent.Content = cbox;
                        AccountComboBox.Items.Add(parent);

                        // A null ServiceInformation throws here; the per-account catch logs it,
                        // and the header row already added stays.
                        if (infor.ServiceInformation.Count > 0)
                        {
                            foreach (var child in infor.ServiceInformation)
                            {
                                try
                                {
                                    // Only services with status "success" and a target class other
                                    // than "tenant", both compared case-insensitively, get a row;
                                    // a null status or class throws and is logged, which skips
                                    // just that service.
                                    if (child.ServiceStatus.ToLower() == "success" && child.TargetClass.ToLower() != "tenant")
                                    {
                                        ComboBoxItem cb = new ComboBoxItem();
                                        cb.Margin = new Thickness(10, 0, 0, 0);
                                        CheckBox cboxa = new CheckBox();
                                        cboxa.Content = child.ServiceName;
                                        // The bare account ID ties the service row to its header
                                        // and to LicensePack values in LoadLicenses.
                                        cb.Tag = string.Format("{0}", infor.AccountId);
                                        cboxa.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        cboxa.Background = System.Windows.Media.Brushes.Transparent;
                                        cboxa.IsEnabled = false;
                                        cb.Content = cboxa;
                                        AccountComboBox.Items.Add(cb);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadOrgLicenseInCombo", ex.Message);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadOrgLicenseInCombo", ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadOrgLicenseInCombo", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Row object added to AttributeListView; LoadSearchAttributes sets only property,
        /// condition and value.
        /// </summary>
        public class SearchCondition
        {
            public string property { get; set; }
            public string condition { get; set; }
            public string value { get; set; }
            public string Tag { get; set; }
            public List<ComboBoxObjects> ComboBoxData { get; set; }
        }

        /// <summary>
        /// Data for one checkbox entry: selection state, text, and margin and font kept as strings.
        /// </summary>
        public class ComboBoxObjects
        {
            public bool IsSelected {get;set;}
            public string CheckText { get; set; }
            public string margin { get; set; }
            public string font { get; set; }
            public string Tag { get; set; }
        }

    }
}
