/*
 * Shows a saved rule with one row per search condition, and each row carries its own list of
 * license checkbox data instead of live controls. For every condition, LoadSearchAttributes
 * rebuilds the full account and service list from FetchLicense.orgInfoColl with every entry
 * selected. It then applies the license entries whose guid equals the condition's guid to set
 * IsSelected on each matching entry. Header entries are bold with no margin, and service entries
 * are normal with a 10-pixel left margin, both stored as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using LicenseManager;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for WndSimpleLicense.xaml
    /// </summary>
    public partial class WndSimpleLicense : Window
    {
        private LicenseManager.XmlDetails taskDetails;
        private List<SearchAttributeMapping> selectedAttributes;
        private List<LicenseItemMapping> selectedLicenses;
        private string logMessage = "WndSimpleLicense";
        public WndSimpleLicense(LicenseManager.XmlDetails taskDetails, List<SearchAttributeMapping> selectedAttributes, List<LicenseItemMapping> selectedLicenses)
        {
            InitializeComponent();
            this.taskDetails = taskDetails;
            this.selectedAttributes = selectedAttributes;
            this.selectedLicenses = selectedLicenses;
            // Unlike the advanced window, the constructor has no try of its own; errors during
            // loading are caught inside LoadSearchAttributes.
            LoadSearchAttributes(selectedAttributes,selectedLicenses);
        }

        private void LoadSearchAttributes(List<SearchAttributeMapping> selectedAttributes,List<LicenseItemMapping> selectedLicenses)
        {
            // One try wraps all conditions, so an exception outside the inner per-account blocks,
            // such as in the license matching loop, stops every remaining condition from being
            // added.
            try
            {
                foreach (var item in selectedAttributes)
                {

                    SearchCondition cond = new SearchCondition();
                    cond.property = item.property;
                    cond.condition = item.condition;
                    cond.value = item.value;
                    // A new list per condition, so selections applied for one condition do not
                    // affect another.
                    List<ComboBoxObjects> objs = new List<ComboBoxObjects>();
                    foreach (var infor in FetchLicense.orgInfoColl)
                    {
                        try
                        {
                            ComboBoxObjects obj = new ComboBoxObjects();
                            obj.font = "Bold";
                            obj.margin = "0,0,0,0";
                            obj.CheckText = infor.AccountId;
                            // Tag follows the same scheme as the advanced window's combo rows:
                            // "<AccountId>|parent" for a header, the bare AccountId for a service.
                            obj.Tag = string.Format("{0}|parent", infor.AccountId);
                            // Everything starts selected; only entries matched below can be turned
                            // off.
                            obj.IsSelected = true;
                            objs.Add(obj);


                            if (infor.ServiceInformation.Count > 0)
                            {
                                foreach (var child in infor.ServiceInformation)
                                {
                                    try
                                    {
                                        // Same service filter as the advanced window: status
                                        // "success" and target class not "tenant", compared
                                        // case-insensitively.
                                        if (child.ServiceStatus.ToLower() == "success" && child.TargetClass.ToLower() != "tenant")
                                        {
                                            ComboBoxObjects cbobj = new ComboBoxObjects();
                                            cbobj.font = "Normal";
                                            cbobj.margin = "10,0,0,0";
                                            cbobj.CheckText = child.ServiceName;
                                            cbobj.Tag = string.Format("{0}", infor.AccountId);
                                            cbobj.IsSelected = true;
                                            objs.Add(cbobj);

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

                    // Entries are applied in list order, so when two entries match the same object
                    // the later one decides its IsSelected.
                    foreach (var checkedComboItem in selectedLicenses)
                    {
                        // The guid test does not depend on T, so an entry belonging to another
                        // condition matches nothing. Otherwise an object matches when its text
                        // equals the entry's DisableOption, a service name, or its LicensePack, an
                        // account ID that matches the header. Example: entry (A, X, Checked false)
                        // with the condition's guid deselects header A and service X.
                        var checkedcomboItem = objs.Cast<ComboBoxObjects>().Where(T =>( T.CheckText == checkedComboItem.DisableOption || T.CheckText == checkedComboItem.LicensePack) && checkedComboItem.guid == item.guid);
                       
                        if (checkedcomboItem.ToList().Count > 0)
                        {
                            foreach (var childItem in checkedcomboItem.ToList())
                            {
                                // Equivalent to copying the entry's Checked flag into IsSelected.
                                if (checkedComboItem.Checked)
                                {
                                    childItem.IsSelected = true;
                                }
                                else
                                {
                                    childItem.IsSelected = false;
                                }
                            }
                        }
                       
                    }
                    // The list is attached before the row is added, so the row already has its
                    // data when it enters the list view.
                    cond.ComboBoxData = objs;
                    AttributeListView.Items.Add(cond);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logMessage, "LoadSearchAttributes", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LicenseControls_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Row object for AttributeListView, filled with the condition's fields and its license
        /// list.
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
        /// One license entry: CheckText is an account ID or service name, IsSelected is the tick
        /// state, and margin and font hold the styling strings set in LoadSearchAttributes.
        /// </summary>
        public class ComboBoxObjects
        {
            public bool IsSelected { get; set; }
            public string CheckText { get; set; }
            public string margin { get; set; }
            public string font { get; set; }
            public string Tag { get; set; }
        }
    }
}
