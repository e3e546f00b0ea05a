using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// The attribute search dialog of the user and group pickers: the admin adds conditions
    /// (property, condition, value) and chooses whether all or any must hold. On OK the conditions
    /// are left in the static itemmappingList and ANDCondition/ORCondition, which the picker that
    /// opened the dialog reads and applies to its user or group list; on Cancel itemmappingList
    /// stays as the picker set it (null). IncludeGroups offers the group properties instead of the
    /// user properties; with IncludeAllUsers, OK with no condition selects every user.
    /// </summary>
    public class UserAttributeMain : Window
    {
        public class SearchAttributeMapping
        {
            public string property { get; set; }
            public string condition { get; set; }
            public string value { get; set; }
        }

        public class SearchAttributeMappingList
        {
            public List<SearchAttributeMapping> mappingDetails = new List<SearchAttributeMapping>();
        }

        public static SearchAttributeMappingList itemmappingList;
        public static bool ANDCondition;
        public static bool ORCondition;

        public bool IncludeAllUsers { get; set; }
        public bool IncludeGroups { get; set; }
        /// <summary>
        /// Set by the group picker's exclusion: the conditions (on the user properties) pick the
        /// users whose groups are left out of its list.
        /// </summary>
        public bool ExcludeGroups { get; set; }

        private static readonly string[] UserProperties = { "Display Name", "First Name", "Last Name", "E-mail Address", "Department", "Title", "State", "Country", "Usage Location", "Is Licensed", "Assigned License Name", "Created Date", "Last Password Change", "Last Logon" };
        private static readonly string[] GroupProperties = { "Display Name", "E-mail Address", "Alias", "Identity", "Created Date", "Modified Date" };
        private static readonly string[] DateValues = { "Today", "Yesterday", "In the last 7 days", "This week", "Last week", "This month", "Last month" };

        private List<string> licenseNames = new List<string>();
        private List<SearchAttributeMapping> conditions = new List<SearchAttributeMapping>();

        private ComboBox cmbProperty = new ComboBox();
        private ComboBox cmbCondition = new ComboBox();
        private ComboBox cmbValue = new ComboBox { IsEditable = true };
        private ListBox lstConditions = new ListBox { Height = 150 };
        private RadioButton rdbAnd = new RadioButton { Content = "All conditions must match", IsChecked = true };
        private RadioButton rdbOr = new RadioButton { Content = "Any condition may match" };

        public UserAttributeMain()
        {
            Title = "Search by attributes";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            cmbProperty.Width = 160;
            cmbCondition.Width = 110;
            cmbValue.Width = 150;
            cmbCondition.Margin = cmbValue.Margin = new Thickness(6, 0, 0, 0);
            Button btnAdd = new Button { Content = "Add", Width = 60, Margin = new Thickness(6, 0, 0, 0) };
            row.Children.Add(cmbProperty);
            row.Children.Add(cmbCondition);
            row.Children.Add(cmbValue);
            row.Children.Add(btnAdd);

            Button btnRemove = new Button { Content = "Remove", Width = 75, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 6, 0, 6) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            Button btnOK = new Button { Content = "OK", Width = 75, IsDefault = true };
            Button btnCancel = new Button { Content = "Cancel", Width = 75, IsCancel = true, Margin = new Thickness(6, 0, 0, 0) };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(row);
            panel.Children.Add(lstConditions);
            panel.Children.Add(btnRemove);
            panel.Children.Add(rdbAnd);
            panel.Children.Add(rdbOr);
            panel.Children.Add(buttons);
            Content = panel;

            cmbProperty.SelectionChanged += (s, e) => LoadConditionsAndValues();
            btnAdd.Click += (s, e) => AddCondition();
            btnRemove.Click += (s, e) => RemoveCondition();
            btnOK.Click += (s, e) => SaveConditions();
            Loaded += (s, e) =>
            {
                cmbProperty.ItemsSource = IncludeGroups ? GroupProperties : UserProperties;
                cmbProperty.SelectedIndex = 0;
            };
        }

        /// <summary>
        /// Offers the licence packs (SKU part numbers) and their service plans ("SKU-plan") as
        /// values of "Assigned License Name".
        /// </summary>
        public void LoadOrgLicenseInCombo(List<FetchLicense.OrganizationInformation> orgInfoColl)
        {
            licenseNames.Clear();
            if (orgInfoColl == null)
            {
                return;
            }
            foreach (FetchLicense.OrganizationInformation org in orgInfoColl)
            {
                licenseNames.Add(org.PartNumber);
                if (org.ServiceInformation != null)
                {
                    licenseNames.AddRange(org.ServiceInformation.Select(plan => org.PartNumber + "-" + plan.ServiceName));
                }
            }
        }

        private void LoadConditionsAndValues()
        {
            string property = cmbProperty.SelectedItem as string;
            bool isDate = property != null && property.EndsWith("Date") || property == "Last Password Change" || property == "Last Logon";
            if (isDate)
            {
                cmbCondition.ItemsSource = new[] { "is", "On or after", "On or before" };
                cmbValue.ItemsSource = DateValues;
            }
            else if (property == "Is Licensed")
            {
                cmbCondition.ItemsSource = new[] { "equals" };
                cmbValue.ItemsSource = new[] { "Yes", "No" };
            }
            else if (property == "Assigned License Name")
            {
                cmbCondition.ItemsSource = new[] { "equals" };
                cmbValue.ItemsSource = licenseNames.ToList();
            }
            else
            {
                cmbCondition.ItemsSource = new[] { "equals", "not equals" };
                cmbValue.ItemsSource = null;
            }
            cmbCondition.SelectedIndex = 0;
            cmbValue.Text = string.Empty;
        }

        private void AddCondition()
        {
            if (cmbProperty.SelectedItem == null || cmbCondition.SelectedItem == null || string.IsNullOrWhiteSpace(cmbValue.Text))
            {
                MessageBox.Show("Choose a property and a condition and enter a value.", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            SearchAttributeMapping mapping = new SearchAttributeMapping { property = (string)cmbProperty.SelectedItem, condition = (string)cmbCondition.SelectedItem, value = cmbValue.Text.Trim() };
            conditions.Add(mapping);
            lstConditions.Items.Add(string.Format("{0} {1} {2}", mapping.property, mapping.condition, mapping.value));
        }

        private void RemoveCondition()
        {
            int index = lstConditions.SelectedIndex;
            if (index >= 0)
            {
                conditions.RemoveAt(index);
                lstConditions.Items.RemoveAt(index);
            }
        }

        private void SaveConditions()
        {
            if (conditions.Count == 0 && !IncludeAllUsers)
            {
                MessageBox.Show("Add at least one condition.", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            itemmappingList = new SearchAttributeMappingList();
            itemmappingList.mappingDetails.AddRange(conditions);
            ANDCondition = rdbAnd.IsChecked == true;
            ORCondition = rdbOr.IsChecked == true;
            DialogResult = true;
        }
    }
}
