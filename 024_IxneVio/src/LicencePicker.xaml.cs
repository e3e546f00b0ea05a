/*
 * Dialog for one user's licences and location. The constructor fills the country list and selects
 * the user's country, then builds one checkbox row per licence entry, with child rows grouped
 * under a parent row by plan id. After construction, checking or unchecking a parent cascades to
 * every row of its plan, while a child can switch its parent on or off depending on how many keys
 * lstItems holds. Each change colours a marker beside the affected rows green, red or clear by
 * comparing them with the state at open, and keeps lstItems as the current selection. OK turns the
 * chosen country into a two-letter region code in strLocation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for LicencePicker.xaml
    /// </summary>
    public partial class LicencePicker : Window
    {
        /// <summary>
        /// Starts false and becomes true on the first check or uncheck after construction; nothing
        /// here sets it back.
        /// </summary>
        public bool isLicenceChange = false;
        private string ClassName = "LicencePicker";
        /// <summary>
        /// Two-letter region code written only by OnOk; it stays empty on Cancel or when the lookup
        /// throws.
        /// </summary>
        public string strLocation = string.Empty;
        /// <summary>
        /// False while the constructor runs; both handlers do nothing until it is set at the end of
        /// the constructor.
        /// </summary>
        private bool isInitializingLicences;
        /// <summary>
        /// Opening state: each row's tagVal paired with its IsFound. The handlers look up a child
        /// by the key 'content$planID' and a parent by 'content||parent'; First() throws when no
        /// key matches, and that exception is caught and logged.
        /// </summary>
        public List<KeyValuePair<string, bool>> lstDataItem = new List<KeyValuePair<string, bool>>();
        /// <summary>
        /// Current selection keys, seeded with the tagVal of each row found at open. As a list it
        /// can hold the same key more than once, and both handlers branch on its Count.
        /// </summary>
        public List<string> lstItems = new List<string>();

        /// <summary>
        /// Countries and rows are built first, and only then is the flag set, so nothing done while
        /// building counts as a user change.
        /// </summary>
        public LicencePicker(DataRowValues dNewRow)
        {
            InitializeComponent();
            fun_countrydetails(dNewRow);
            Licence(dNewRow);
            isInitializingLicences = true;
        }

        /// <summary>
        /// Fills the country list, then picks the user's country. Any Location other than the
        /// literal text 'Null' is read as a region name and shown by its English name; otherwise
        /// the current region is shown and two hint labels appear. A name that RegionInfo rejects
        /// throws, which is logged and leaves the text unset.
        /// </summary>
        private void fun_countrydetails(DataRowValues dRow)
        {
            try
            {
                foreach (string countryname in EditUserTenant.CountryNames)
                {
                    CountryComboBox.Items.Add(countryname);
                }
                if (dRow.Location != "Null")
                {
                    RegionInfo ri = new RegionInfo(dRow.Location);
                    CountryComboBox.Text = ri.EnglishName;
                }
                else
                {
                    // DisplayName can differ from EnglishName, the form OnOk searches; if no
                    // English name contains it, strLocation stays empty.
                    CountryComboBox.Text = RegionInfo.CurrentRegion.DisplayName;
                    NoLocationLabel.Visibility = Visibility.Visible;
                    DefaultLocationHintLabel.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "GetCountryFullName", e.Message);
            }

        }
        /// <summary>
        /// Each row is a ListBoxItem tagged with the plan id. It holds a horizontal panel whose
        /// children are the marker TextBlock at index 0, a spacer at 1 and the checkbox at 2. Both
        /// handlers read those indexes, so the order must stay. A null CheckBoxVal leaves the list
        /// empty.
        /// </summary>
        public void Licence(DataRowValues dRow)
        {
            HeaderLabel.Content = "Showing License for " + dRow.DisplayName;
            if (dRow.CheckBoxVal != null)
            {
                foreach (CheckBoxLicences cbloop in dRow.CheckBoxVal)
                {
                    try
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Focusable = false;
                        item.Padding = new Thickness(2);
                        // Parent and child rows of one plan share this tag, and the handlers group
                        // rows by comparing it.
                        item.Tag = string.Format("{0}", cbloop.planID);
                        StackPanel myStackPanel = new StackPanel();
                        myStackPanel.Orientation = Orientation.Horizontal;
                        lstDataItem.Add(new KeyValuePair<string, bool>(cbloop.tagVal, cbloop.IsFound));
                        TextBlock tb = new TextBlock { Margin = new Thickness(0, 0, 0, 0), Background = new SolidColorBrush(Colors.Transparent), Width = 6, Height = 11 };
                        myStackPanel.Children.Add(tb);
                        Separator sp = new Separator { Background = new SolidColorBrush(Colors.Transparent), Width = 3 };
                        myStackPanel.Children.Add(sp);
                        CheckBox myCheckBox = new CheckBox();
                        // Only the exact string '14,0,0,0' makes a child row; any other margin,
                        // including null, makes a parent. The handlers recognise parents both by
                        // an item margin of 3,0,0,0 and by the checkbox tag 'parent'.
                        if (cbloop.margin == "14,0,0,0")
                        {
                            item.Margin = new Thickness(14, 0, 0, 0);
                            myCheckBox.Tag = "child";
                        }
                        else
                        {
                            item.Margin = new Thickness(3, 0, 0, 0);
                            myCheckBox.Tag = "parent";
                        }
                        if (cbloop.IsFound)
                        {
                            lstItems.Add(cbloop.tagVal);
                        }
                        myCheckBox.Content = cbloop.cbItemValue;
                        // The state is set before the handlers are attached, so the opening check
                        // raises no handler.
                        myCheckBox.IsChecked = cbloop.IsFound;
                        myCheckBox.Checked += new RoutedEventHandler(CheckBox_Checked);
                        myCheckBox.Unchecked += new RoutedEventHandler(CheckBox_NotChecked);
                        myStackPanel.Children.Add(myCheckBox);
                        item.Content = myStackPanel;
                        LicenceListBox.Items.Add(item);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "Licence - First", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// For a parent, each row sharing its plan tag is walked: children are forced on with their
        /// Checked handler detached, so they do not run the child branch, and each row's key is
        /// added to lstItems. For a child, an empty selection first switches the plan's parent on
        /// silently; then the child's marker is set and its key added.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isInitializingLicences)
                {
                    CheckBox chkBox = sender as CheckBox;
                    if (!isLicenceChange)
                    {
                        isLicenceChange = true;
                    }
                    StackPanel sPanel = chkBox.Parent as StackPanel;
                    TextBlock tB = sPanel.Children[0] as TextBlock;
                    ListBoxItem licenceBox = sPanel.Parent as ListBoxItem;
                    String tagValue = licenceBox.Tag.ToString();
                    // 'child' does not contain 'parent', so only parent rows take this branch.
                    if (chkBox.Tag.ToString().Contains("parent"))
                    {
                        var licenceitems = LicenceListBox.Items.Cast<ListBoxItem>().Where(cbItem => cbItem.Tag.ToString() == tagValue);
                        foreach (ListBoxItem listItem in licenceitems.ToList())
                        {
                            try
                            {
                                if (listItem.Margin != new Thickness(3, 0, 0, 0))
                                {
                                    StackPanel sPanel1 = listItem.Content as StackPanel;
                                    CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                    TextBlock tb = sPanel1.Children[0] as TextBlock;
                                    // The comparison runs before the child is forced on. A child
                                    // that is off now and was off at open compares equal and turns
                                    // green.
                                    var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "$" + tagValue).First().Value;
                                    if (sPanelCB.IsChecked == isChecked)
                                    {
                                        tb.Background = new SolidColorBrush(Colors.ForestGreen);
                                    }
                                    else
                                    {
                                        tb.Background = new SolidColorBrush(Colors.Transparent);
                                    }
                                    lstItems.Add(sPanelCB.Content.ToString() + "$" + tagValue);
                                    // Detaching first stops this forced check from re-entering the
                                    // handler as a child click. Delegates with the same target and
                                    // method compare equal, so the new handler instance removes
                                    // the one attached.
                                    sPanelCB.Checked -= new RoutedEventHandler(CheckBox_Checked);
                                    sPanelCB.IsChecked = true;
                                    sPanelCB.Checked += new RoutedEventHandler(CheckBox_Checked);
                                }
                                else
                                {
                                    // The parent row itself matches the plan tag too. It is
                                    // already checked here, so it turns green only if it was
                                    // unchecked at open.
                                    StackPanel sPanel1 = listItem.Content as StackPanel;
                                    CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                    TextBlock tb = sPanel1.Children[0] as TextBlock;
                                    var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "||parent").First().Value;
                                    if (sPanelCB.IsChecked != isChecked)
                                    {
                                        tb.Background = new SolidColorBrush(Colors.ForestGreen);
                                    }
                                    else
                                    {
                                        tb.Background = new SolidColorBrush(Colors.Transparent);
                                    }
                                    lstItems.Add(sPanelCB.Content.ToString() + "||parent");
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CheckBox_Checked - First", ex.Message);
                            }
                        }


                    }
                    else
                    {
                        // The count covers all plans, so a child also checks its parent only when
                        // nothing at all is selected. Example: with an empty selection, checking
                        // child a1 of plan P checks parent A silently and adds 'A||parent', then
                        // 'a1$P'.
                        if (lstItems.Count == 0)
                        {
                            var licenceitems = LicenceListBox.Items.Cast<ListBoxItem>().Where(cbItem => cbItem.Tag.ToString() == tagValue);
                            foreach (ListBoxItem listItem in licenceitems.ToList())
                            {
                                try
                                {
                                    if (listItem.Margin == new Thickness(3, 0, 0, 0))
                                    {
                                        StackPanel sPanel1 = listItem.Content as StackPanel;
                                        CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                        TextBlock tb = sPanel1.Children[0] as TextBlock;
                                        var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "||parent").First().Value;
                                        if (sPanelCB.IsChecked == isChecked)
                                        {
                                            tb.Background = new SolidColorBrush(Colors.ForestGreen);
                                        }
                                        else
                                        {
                                            tb.Background = new SolidColorBrush(Colors.Transparent);
                                        }
                                        lstItems.Add(sPanelCB.Content.ToString() + "||parent");
                                        // Detached so that the parent's forced check does not
                                        // cascade to every child of the plan; the break then stops
                                        // at the first parent row.
                                        sPanelCB.Checked -= new RoutedEventHandler(CheckBox_Checked);
                                        sPanelCB.IsChecked = true;
                                        sPanelCB.Checked += new RoutedEventHandler(CheckBox_Checked);
                                        break;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        var item1 = lstDataItem.Where(r => r.Key == chkBox.Content + "$" + tagValue).First();
                        var isChecked1 = item1.Value;
                        // Runs after the check, so a child that was off at open turns green and
                        // one that was on stays clear.
                        if (chkBox.IsChecked != isChecked1)
                        {
                            tB.Background = new SolidColorBrush(Colors.ForestGreen);
                        }
                        else
                        {
                            tB.Background = new SolidColorBrush(Colors.Transparent);
                        }
                        lstItems.Add(chkBox.Content + "$" + licenceBox.Tag.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CheckBox_Checked - Second", ex.Message);
            }
        }

        /// <summary>
        /// Mirror of CheckBox_Checked for unchecks, using red. A parent clears its plan's keys and
        /// forces its children off with their Unchecked handler detached; a child switches its
        /// parent off only when exactly two keys remain.
        /// </summary>
        private void CheckBox_NotChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isInitializingLicences)
                {
                    CheckBox chkBox = sender as CheckBox;
                    if (!isLicenceChange)
                    {
                        isLicenceChange = true;
                    }
                    StackPanel sPanel = chkBox.Parent as StackPanel;
                    TextBlock tB = sPanel.Children[0] as TextBlock;
                    ListBoxItem licenceBox = sPanel.Parent as ListBoxItem;
                    String tagValue = licenceBox.Tag.ToString();
                    if (chkBox.Tag.ToString().Contains("parent"))
                    {

                        var licenceitems = LicenceListBox.Items.Cast<ListBoxItem>().Where(cbItem => cbItem.Tag.ToString() == tagValue);
                        // Removes every key whose text contains the plan id, which child keys of
                        // the form 'content$planID' end with; a parent key 'content||parent' goes
                        // only if its content holds that id.
                        lstItems.RemoveAll(item => item.Contains(tagValue));
                        foreach (ListBoxItem listItem in licenceitems.ToList())
                        {
                            try
                            {
                                if (listItem.Margin != new Thickness(3, 0, 0, 0))
                                {
                                    StackPanel sPanel1 = listItem.Content as StackPanel;
                                    CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                    TextBlock tb = sPanel1.Children[0] as TextBlock;
                                    var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "$" + tagValue).First().Value;
                                    // Here the marker depends only on the opening state: a child
                                    // that was on at open turns red, since it is about to be
                                    // forced off.
                                    if (isChecked)
                                    {
                                        tb.Background = new SolidColorBrush(Colors.IndianRed);
                                    }
                                    else
                                    {
                                        tb.Background = new SolidColorBrush(Colors.Transparent);
                                    }
                                    sPanelCB.Unchecked -= new RoutedEventHandler(CheckBox_NotChecked);
                                    sPanelCB.IsChecked = false;
                                    sPanelCB.Unchecked += new RoutedEventHandler(CheckBox_NotChecked);
                                }
                                else
                                {
                                    StackPanel sPanel1 = listItem.Content as StackPanel;
                                    CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                    TextBlock tb = sPanel1.Children[0] as TextBlock;
                                    var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "||parent").First().Value;
                                    // The parent is already unchecked here, so it turns red only
                                    // if it was checked at open.
                                    if (sPanelCB.IsChecked != isChecked)
                                    {
                                        tb.Background = new SolidColorBrush(Colors.IndianRed);
                                    }
                                    else
                                    {
                                        tb.Background = new SolidColorBrush(Colors.Transparent);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ChecBox_NotChecked - First", ex.Message);
                            }
                        }


                    }
                    else
                    {
                        // Counted across all plans. Example: with selection {'A||parent', 'a1$P'},
                        // unchecking a1 switches A off silently and removes both keys, leaving the
                        // selection empty.
                        if (lstItems.Count == 2)
                        {
                            var licenceitems = LicenceListBox.Items.Cast<ListBoxItem>().Where(cbItem => cbItem.Tag.ToString() == tagValue);
                            foreach (ListBoxItem listItem in licenceitems.ToList())
                            {
                                try
                                {
                                    if (listItem.Margin == new Thickness(3, 0, 0, 0))
                                    {
                                        StackPanel sPanel1 = listItem.Content as StackPanel;
                                        CheckBox sPanelCB = sPanel1.Children[2] as CheckBox;
                                        TextBlock tb = sPanel1.Children[0] as TextBlock;
                                        var isChecked = lstDataItem.Where(r => r.Key == sPanelCB.Content + "||parent").First().Value;
                                        // Compared before the parent is forced off, so it turns
                                        // red when its current state matches the state at open.
                                        if (sPanelCB.IsChecked == isChecked)
                                        {
                                            tb.Background = new SolidColorBrush(Colors.IndianRed);
                                        }
                                        else
                                        {
                                            tb.Background = new SolidColorBrush(Colors.Transparent);
                                        }
                                        lstItems.Remove(sPanelCB.Content.ToString() + "||parent");
                                        sPanelCB.Unchecked -= new RoutedEventHandler(CheckBox_NotChecked);
                                        sPanelCB.IsChecked = false;
                                        sPanelCB.Unchecked += new RoutedEventHandler(CheckBox_NotChecked);
                                        break;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        var item1 = lstDataItem.Where(r => r.Key == chkBox.Content + "$" + tagValue).First();
                        var isChecked1 = item1.Value;
                        // Runs after the uncheck, so a child that was on at open turns red and one
                        // that was off stays clear.
                        if (chkBox.IsChecked != isChecked1)
                        {
                            tB.Background = new SolidColorBrush(Colors.IndianRed);
                        }
                        else
                        {
                            tB.Background = new SolidColorBrush(Colors.Transparent);
                        }
                        lstItems.Remove(chkBox.Content + "$" + licenceBox.Tag.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ChecBox_NotChecked - Second", ex.Message);
            }
        }

        /// <summary>
        /// If the lookup throws, the exception is dropped and strLocation keeps its earlier value,
        /// yet the dialog still closes with true.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                strLocation = fun_GetCountryINITwoLtrs(CountryComboBox.Text);
            }
            catch (Exception) { }
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Returns the code of the first region, in culture enumeration order, whose English name
        /// contains the text, using case-sensitive ordinal matching. Example: 'France' gives 'FR',
        /// but 'Niger' is also contained in 'Nigeria', so whichever comes first wins. Empty text
        /// matches the first region. Text that matches nothing leaves location null, so reading its
        /// code throws.
        /// </summary>
        private string fun_GetCountryINITwoLtrs(string CountryFullName)
        {
            string CountryName = CountryFullName;
            var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                         .Select(x => new RegionInfo(x.LCID));
            var location = regions.FirstOrDefault(region => region.EnglishName.Contains(CountryName));
            return location.TwoLetterISORegionName;
        }

        /// <summary>
        /// Closes with false and leaves strLocation and isLicenceChange as they are;
        /// isLicenceChange may already be true from earlier clicks.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
