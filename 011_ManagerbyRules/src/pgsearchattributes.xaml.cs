/*
 * Builds a rule's list of search conditions from user choices. The user picks an attribute, a
 * condition and a value, which can be text, Yes/No, a date or licensed services, and each added
 * SearchCondition keeps its own snapshot of license checkboxes. Accounts and services come from
 * the static FetchLicense.orgInfoColl, value suggestions from the static FetchUsers collections,
 * and saved rules from MainWindow's static fields in edit mode. Three check-combos get the same
 * account and service rows, each with its own handler pair that keeps an account and its services
 * in step. The attribute combo's item positions choose the condition list and value editor, so
 * LoadAttributes must fill that combo first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management.Automation.Runspaces;
using System.Globalization;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for PgSearchAttributes.xaml
    /// </summary>
    public partial class PgSearchAttributes : Page
    {
        #region variables
        public static bool IsScheduleMode = false;
      
        #endregion
        #region General
        readonly DispatcherTimer updateDateTimer;
        WSManConnectionInfo connectionInfo;
        private static NetworkCredential networkCredential = null;
        /// <summary>
        /// Static, so every instance of this page shares one settings object.
        /// EditTaskLoadProperties replaces it with the task's saved schedule only when the schedule
        /// file exists; otherwise it keeps whatever an earlier load or the initializer put there.
        /// </summary>
        public static PelveraTaskScheduler.ScheduleTaskSettings scheduleDetails = new PelveraTaskScheduler.ScheduleTaskSettings();

        #endregion


        #region Page Load
        /// <summary>
        /// Initializes the search attributes page
        /// </summary>
        public PgSearchAttributes()
        {
            InitializeComponent();
            // The timer is created here but not started. ContextIdle priority lets its ticks run
            // only after layout, rendering and input work queued on this page's dispatcher, and
            // the interval is 75 milliseconds.
            updateDateTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, Dispatcher) { Interval = new TimeSpan(0, 0, 0, 0, 75) };
        }
      
        /// <summary>
        /// Event occurs when the page loads
        /// </summary>
        private void PgSearchAttributesLoaded(object sender, RoutedEventArgs e)
        {
            // The country list is filled and set to the machine's region before edit-mode loading.
            // That order lets the saved usage location that EditTaskLoadProperties writes override
            // the default, rather than the default overwriting the saved value.
            LoadRegionInCombo();
            if (MainWindow.isEditMode)
            {
              
                    EditTaskLoadProperties();
               

            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// Restores a saved rule into the controls from MainWindow's static xmlDetails,
        /// selectedAttributes, selectedLicenses and schedule fields. Nothing is restored when
        /// MainWindow.isAdvancedFeature is set. The steps share one try block, so an exception in
        /// an early step skips all later ones: the conditions list and schedule then keep their
        /// previous state, and the error is logged under this method's name.
        /// </summary>
        private void EditTaskLoadProperties()
        {
            try
            {
               

                if (!MainWindow.isAdvancedFeature)
                {
                   

                    // The comparison is exact and case-sensitive. Only the string "and" selects
                    // AND; any other value, including null or "And", selects OR.
                    if (MainWindow.xmlDetails.SearchRule == "and")
                    {
                        AndRadio.IsChecked = true;

                    }
                    else
                    {
                        OrRadio.IsChecked = true;

                    }


                    // This is a three-way choice: "add" and "replace" select their own radios, and
                    // every other value, null included, selects Remove.
                    if (MainWindow.xmlDetails.LicenseAssignmentRule == "add")
                    {
                        AddLicenseRadio.IsChecked = true;

                    }
                    else if (MainWindow.xmlDetails.LicenseAssignmentRule == "replace")
                    {
                        ReplaceLicenseRadio.IsChecked = true;

                    }
                    else
                    {
                        RemoveLicenseRadio.IsChecked = true;

                    }
                    // This runs after LoadRegionInCombo set the current region, so the saved text
                    // replaces that default. The checkbox is restored separately and does not
                    // depend on whether the saved text is in the list.
                    UsageLocationCheck.IsChecked = MainWindow.xmlDetails.UsageLocationChecked;
                    UsageLocationCombo.Text = MainWindow.xmlDetails.UsageLocation;
                    // Rebuilds every condition row together with its license selections.
                    // LoadSearchAttributes explains how saved license items become selected
                    // entries.
                    LoadSearchAttributes(MainWindow.selectedAttributes, MainWindow.selectedLicenses);
                    // Schedule settings are loaded by task name, but only when the file at
                    // schedulePropertiesPath exists. Otherwise the shared scheduleDetails is left
                    // as it was.
                    if (File.Exists(MainWindow.schedulePropertiesPath))
                    {
                         scheduleDetails =new PelveraTaskScheduler.ScheduleTaskSettings().LoadScheduleSettings(MainWindow.scheduleTaskName);
                      
                    }
                   
                }

            }
            catch (Exception ex)
            {
                // The log source is the class name read by reflection at run time, so renaming the
                // class also renames the log source.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "EditTaskLoadProperties", ex.Message);
            }
            }
        /// <summary>
        /// Assining Selected AttributeValues in Listview in Editmode
        /// </summary>
        /// <param name="mySearchAttributes"></param>
        private void LoadSearchAttributes(List<SearchAttributeMapping> mySearchAttributes, List<LicenseItemMapping> SelectedLicenseItems)
        {
            // Clears the conditions list, then adds one SearchCondition per saved attribute in
            // list order, so calling this again replaces the rows instead of appending to them.
            // For each attribute it builds a fresh license list from FetchLicense.orgInfoColl in
            // the same shape LoadORGInfoMembers uses, then applies the saved license items. A
            // failure inside one account, service or license item is logged and the loop goes on.
            // A failure outside those inner blocks stops the rebuild and keeps only the rows added
            // so far.
            try
            {
                SearchConditionsList.Items.Clear();
                foreach (SearchAttributeMapping searchAttribute in mySearchAttributes)
                {
                    SearchCondition searchCondition = new SearchCondition();
                    searchCondition.property = searchAttribute.property;
                    searchCondition.condition = searchAttribute.condition;
                    searchCondition.value = searchAttribute.value;

                    List<ComboBoxObjects> comboBoxObjectsColl = new List<ComboBoxObjects>();

                    // ServiceInfo filters saved license items on the account alone, with no guid
                    // check, so it gathers the account's items from every saved attribute. Any hit
                    // marks the account entry and all of its listed services as selected before
                    // the per-attribute pass below.
                    foreach (FetchLicense.OrganizationInformation orgInfo in FetchLicense.orgInfoColl)
                    {
                        try
                        {
                            var ServiceInfo = (from LicenseItemMapping checkedComboItem in SelectedLicenseItems
                                               where orgInfo.AccountId == checkedComboItem.LicensePack
                                               select checkedComboItem).ToList();

                            // The account entry is bold, not indented, shows the account id and
                            // uses Tag "<account>|parent". This is the same convention the combo
                            // items use, so later lookups tell accounts from services by that
                            // suffix.
                            ComboBoxObjects comboBoxObjects = new ComboBoxObjects();
                            comboBoxObjects.font = "Bold";
                            comboBoxObjects.margin = "0,0,0,0";
                            comboBoxObjects.CheckText = orgInfo.AccountId;
                            comboBoxObjects.Tag = string.Format("{0}|parent", orgInfo.AccountId);
                            if (ServiceInfo.Count > 0)
                            {
                                comboBoxObjects.IsSelected = true;
                            }
                            comboBoxObjectsColl.Add(comboBoxObjects);

                            if (orgInfo.ServiceInformation.Count > 0)
                            {
                                foreach (ServiceDetails serviceDetails in orgInfo.ServiceInformation)
                                {
                                    try
                                    {
                                        // Only services whose status is "success" and whose target
                                        // class is not "tenant" are listed, both compared in lower
                                        // case. A null status or class makes ToLower throw; the
                                        // catch below logs it and drops just that service.
                                        if (serviceDetails.ServiceStatus.ToLower() == "success" && serviceDetails.TargetClass.ToLower() != "tenant")
                                        {
                                            // A service entry uses normal weight, a 10-pixel left
                                            // indent and the bare account id as its Tag, which
                                            // ties it to its account entry.
                                            ComboBoxObjects comboBoxObject = new ComboBoxObjects();
                                            comboBoxObject.font = "Normal";
                                            comboBoxObject.margin = "10,0,0,0";
                                            comboBoxObject.CheckText = serviceDetails.ServiceName;
                                            comboBoxObject.Tag = string.Format("{0}", orgInfo.AccountId);
                                            if (ServiceInfo.Count > 0)
                                            {
                                                comboBoxObject.IsSelected = true;
                                            }
                                            comboBoxObjectsColl.Add(comboBoxObject);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                        }
                    }
                    // This second pass applies the saved checked state. An entry matches when the
                    // saved item's guid equals this attribute's guid and the entry text equals the
                    // item's DisableOption or LicensePack. Example: account acct1 has services A
                    // and B, plus one saved item {LicensePack acct1, DisableOption A, Checked
                    // false}. The first pass selects acct1, A and B, this pass clears acct1 and A,
                    // and the parent lookup below reselects acct1. The result is acct1 and B
                    // selected, with A cleared.
                    foreach (LicenseItemMapping checkedComboItem in SelectedLicenseItems)
                    {
                        try
                        {
                            var Item = (from ComboBoxObjects comboBoxObject in comboBoxObjectsColl
                                        where (comboBoxObject.CheckText == checkedComboItem.DisableOption || comboBoxObject.CheckText == checkedComboItem.LicensePack) && checkedComboItem.guid == searchAttribute.guid
                                        select comboBoxObject).ToList();
                            if (Item.ToList().Count > 0)
                            {
                                foreach (ComboBoxObjects comboBoxObject in Item.ToList())
                                {
                                    if (checkedComboItem.Checked)
                                    {
                                        comboBoxObject.IsSelected = true;
                                    }
                                    else
                                    {
                                        comboBoxObject.IsSelected = false;
                                    }
                                }
                            }
                            // The account entry of every saved license item is selected with no
                            // guid check. So an account stays selected whenever any attribute
                            // saved a license under it, even after the pass above cleared it.
                            var ParentItem = (from ComboBoxObjects comboBoxObject in comboBoxObjectsColl
                                              where comboBoxObject.Tag.ToString() == checkedComboItem.LicensePack + "|parent"
                                              select comboBoxObject).ToList();

                            if (ParentItem.ToList().Count > 0)
                            {
                                ParentItem.ToList()[0].IsSelected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                        }
                    }


                    // The row is added only after its license list is complete, so the row carries
                    // the final selections when it enters the list.
                    searchCondition.ComboBoxData = comboBoxObjectsColl;
                    SearchConditionsList.Items.Add(searchCondition);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadSearchAttributes", ex.Message);
            }
        }
   #endregion

        /// <summary>
        /// Appends each account and its listed services to LicenseListCombo, SecondLicenseCombo and
        /// ThirdLicenseCombo. The combos are not cleared first, so a second call adds a second copy
        /// of every row. Each combo's checkboxes use their own handler pair (no suffix, 1 or 2),
        /// and each pair searches only its own combo, so a tick in one combo never changes another.
        /// Errors in one service or one account are logged and the loop moves on.
        /// </summary>
        public void LoadOrgLicenseInCombo(List<FetchLicense.OrganizationInformation> newOrgInfoColl)
        {
            try
            {
                foreach (FetchLicense.OrganizationInformation info in newOrgInfoColl)
                {
                    try
                    {
                        // Each row is a ComboBoxItem whose Content is a CheckBox. The handlers
                        // depend on this shape: they reach the item through CheckBox.Parent and
                        // read the Tag from the item, not from the checkbox.
                        System.Windows.Controls.ComboBoxItem combobox = new System.Windows.Controls.ComboBoxItem();
                        System.Windows.Controls.CheckBox chkContent = new System.Windows.Controls.CheckBox();
                        chkContent.Checked += new RoutedEventHandler(Parent_Checked);
                        chkContent.Unchecked += new RoutedEventHandler(Parent_Unchecked);
                        chkContent.Content = info.AccountId;
                        chkContent.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        chkContent.Background = Brushes.Transparent;
                        chkContent.FontWeight = FontWeights.Bold;
                        // The handlers split the tag "<account>|parent" on '|' to get the account
                        // id. They then look for service rows whose Tag is exactly that id.
                        combobox.Tag = string.Format("{0}|parent", info.AccountId);
                        combobox.Content = chkContent;
                        LicenseListCombo.Items.Add(combobox);
                        // The second and third combos get the same account row; only the attached
                        // handlers differ.
                        System.Windows.Controls.ComboBoxItem combobox2 = new System.Windows.Controls.ComboBoxItem();
                        System.Windows.Controls.CheckBox chkContent1 = new System.Windows.Controls.CheckBox();
                        chkContent1.Content = info.AccountId;
                        chkContent1.Checked += new RoutedEventHandler(Parent_Checked1);
                        chkContent1.Unchecked +=new RoutedEventHandler(Parent_Unchecked1);
                        chkContent1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        chkContent1.Background = Brushes.Transparent;
                        combobox2.Tag = string.Format("{0}|parent", info.AccountId);
                        chkContent1.FontWeight = FontWeights.Bold;
                        combobox2.Content = chkContent1;
                        SecondLicenseCombo.Items.Add(combobox2);
                        System.Windows.Controls.ComboBoxItem combobox1 = new System.Windows.Controls.ComboBoxItem();
                        System.Windows.Controls.CheckBox chkContent2 = new System.Windows.Controls.CheckBox();
                        chkContent2.Content = info.AccountId;
                        chkContent2.Checked += new RoutedEventHandler(Parent_Checked2);
                        chkContent2.Unchecked += new RoutedEventHandler(Parent_Unchecked2);
                        chkContent2.FontWeight = FontWeights.Bold;
                        chkContent2.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        chkContent2.Background = Brushes.Transparent;
                        combobox1.Tag = string.Format("{0}|parent", info.AccountId);
                        chkContent2.FontWeight = FontWeights.Bold;
                        combobox1.Content = chkContent2;
                        ThirdLicenseCombo.Items.Add(combobox1);

                        if (info.ServiceInformation.Count > 0)
                        {
                            foreach (ServiceDetails details in info.ServiceInformation)
                            {
                                try
                                {
                                    // This is the same filter used in LoadSearchAttributes and
                                    // LoadORGInfoMembers, so the rows here line up with the
                                    // ComboBoxObjects lists built there. LoadORGInfoMembers
                                    // matches those lists by Tag and text.
                                    if (details.ServiceStatus.ToLower() == "success" && details.TargetClass.ToLower() != "tenant")
                                    {
                                        System.Windows.Controls.ComboBoxItem comboBoxItemService = new System.Windows.Controls.ComboBoxItem();
                                        // Service rows are indented by a 10-pixel left margin on
                                        // the ComboBoxItem and tagged with the bare account id,
                                        // which is how the handlers find them from their account
                                        // row.
                                        comboBoxItemService.Margin = new Thickness(10, 0, 0, 0);
                                        System.Windows.Controls.CheckBox chkContentService = new System.Windows.Controls.CheckBox();
                                        chkContentService.Content = details.ServiceName;
                                        chkContentService.Checked += new RoutedEventHandler(Parent_Checked);
                                        chkContentService.Unchecked += new RoutedEventHandler(Parent_Unchecked);
                                        comboBoxItemService.Tag = string.Format("{0}", info.AccountId);
                                        chkContentService.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        chkContentService.Background = Brushes.Transparent;
                                        comboBoxItemService.Content = chkContentService;
                                        LicenseListCombo.Items.Add(comboBoxItemService);

                                        System.Windows.Controls.ComboBoxItem comboBoxItemService1 = new System.Windows.Controls.ComboBoxItem();
                                        comboBoxItemService1.Margin = new Thickness(10, 0, 0, 0);
                                        System.Windows.Controls.CheckBox chkContentService1 = new System.Windows.Controls.CheckBox();
                                        chkContentService1.Content = details.ServiceName;
                                        chkContentService1.Checked += new RoutedEventHandler(Parent_Checked1);
                                        chkContentService1.Unchecked += new RoutedEventHandler(Parent_Unchecked1);
                                        comboBoxItemService1.Tag = string.Format("{0}", info.AccountId);
                                        chkContentService1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        chkContentService1.Background = Brushes.Transparent;
                                        comboBoxItemService1.Content = chkContentService1;
                                        SecondLicenseCombo.Items.Add(comboBoxItemService1);

                                        System.Windows.Controls.ComboBoxItem comboBoxItemService2 = new System.Windows.Controls.ComboBoxItem();
                                        comboBoxItemService2.Margin = new Thickness(10, 0, 0, 0);
                                        System.Windows.Controls.CheckBox chkContentService2 = new System.Windows.Controls.CheckBox();
                                        chkContentService2.Content = details.ServiceName;
                                        chkContentService2.Checked += new RoutedEventHandler(Parent_Checked2);
                                        chkContentService2.Unchecked += new RoutedEventHandler(Parent_Unchecked2);
                                        comboBoxItemService2.Tag = string.Format("{0}", info.AccountId);
                                        chkContentService2.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        chkContentService2.Background = Brushes.Transparent;
                                        comboBoxItemService2.Content = chkContentService2;
                                        ThirdLicenseCombo.Items.Add(comboBoxItemService2);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", exp.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
            }
        }
        /// <summary>
        /// Finds the two-letter ISO 3166 code for an English country name, for example "Germany"
        /// gives "DE". It walks the specific and installed Win32 cultures and builds a RegionInfo
        /// from each LCID. The match against RegionInfo.EnglishName is exact and case-sensitive,
        /// and the first match ends the search. Cultures whose LCID cannot build a RegionInfo throw
        /// and are skipped silently. When nothing matches, the initial empty string is returned.
        /// </summary>
        private string GetTwoLetterISORegionName(string countryName)
        {
            string twoLetterISORegionName = string.Empty;
            try
            {
                foreach (var item in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        RegionInfo myRI1 = new RegionInfo(item.LCID);
                        if (myRI1.EnglishName == countryName)
                        {
                            twoLetterISORegionName = (myRI1.TwoLetterISORegionName);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return twoLetterISORegionName;
        }

        /// <summary>
        /// Fills the usage-location combo from FetchLicense.CountryNames, skipping names already
        /// present, so repeated names or repeated calls add nothing new. It then sets the combo
        /// text to the current Windows region's display name as a default. A failing add is skipped
        /// silently; a failure outside the loop is logged.
        /// </summary>
        private void LoadRegionInCombo()
        {
            try
            {
                foreach (var item in FetchLicense.CountryNames)
                {
                    try
                    {
                        if (!UsageLocationCombo.Items.Contains(item))
                        {
                            UsageLocationCombo.Items.Add(item);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // The text is set even when this region name is not one of the added items. In
                // edit mode EditTaskLoadProperties overwrites it afterwards.
                UsageLocationCombo.Text = RegionInfo.CurrentRegion.DisplayName;
            }
            catch (Exception exp)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "getcountryfullname", exp.Message);
            }
        }

        /// <summary>
        /// Keeps an account and its services in step inside LicenseListCombo. The sender must be a
        /// CheckBox placed directly in a ComboBoxItem; otherwise cb is null, reading its Tag
        /// throws, and the catch logs it. An account row copies its checked state to every service
        /// row tagged with its account id. A service row checks the row tagged
        /// "&lt;account&gt;|parent", so ticking one service also ticks its account.
        /// </summary>
        private void Parent_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                // Account rows are recognised by the substring "parent" in their tag, service rows
                // by its absence.
                if (cb.Tag.ToString().Contains("parent"))
                {
                    // Splitting "acct1|parent" on '|' gives "acct1" at index 0, the tag every
                    // service row of that account carries.
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' });
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in LicenseListCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        var isChecked = item.Content as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            // The handler is removed before the change and attached again after
                            // it, so setting this row's IsChecked does not run the handler again
                            // for that row and echo back through the combo.
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked);
                            isChecked.IsChecked = true;
                            isChecked.Checked += new RoutedEventHandler(Parent_Checked);
                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked);
                        }
                    }
                }
                else
                {
                    // A service tag is the bare account id, and appending "|parent" gives its
                    // account row's tag; for example "acct1" becomes "acct1|parent".
                    string TagValue = string.Format("{0}|parent", cb.Tag.ToString());
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in LicenseListCombo.Items
                                          where i.Tag.ToString() == TagValue
                                          select i).ToList())
                    {
                        var isChecked = item.Content as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked);
                            isChecked.IsChecked = true;
                            isChecked.Checked += new RoutedEventHandler(Parent_Checked);
                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked", ex.Message);
            }
        }

        /// <summary>
        /// Does the same account and service syncing as Parent_Checked, but over ThirdLicenseCombo.
        /// That combo's checked rows feed btnAdd_Click's license count and the snapshot taken by
        /// LoadORGInfoMembers.
        /// </summary>
        private void Parent_Checked2(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                if (cb.Tag.ToString().Contains("parent"))
                {
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' }); ;
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in ThirdLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        var isChecked = item.Content as CheckBox;

                        if (chk.IsChecked == true)
                        {
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked2);
                            isChecked.IsChecked = true;
                            isChecked.Checked += new RoutedEventHandler(Parent_Checked2);
                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked2);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked2);
                        }
                    }
                }
                else
                {
                    string TagValue = string.Format("{0}|parent", cb.Tag.ToString());
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in ThirdLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue
                                          select i).ToList())
                    {

                        var isChecked = item.Content as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked2);
                            isChecked.IsChecked = true;
                            isChecked.Checked += new RoutedEventHandler(Parent_Checked2);
                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked2);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked", ex.Message);
            }
        }
        /// <summary>
        /// Handles unchecking in LicenseListCombo. Only an account row acts here: it clears every
        /// service row tagged with its account id. A service row has no branch, so clearing a
        /// service leaves its account checked even when all of its services are cleared.
        /// </summary>
        private void Parent_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                if (cb.Tag.ToString().Contains("parent"))
                {
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' }); ;
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in LicenseListCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        var isChecked = item.Content as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked);
                            isChecked.IsChecked = true;
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked);

                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked", ex.Message);
            }
        }

        /// <summary>
        /// Unchecking counterpart for ThirdLicenseCombo. Clearing an account clears its service
        /// rows, while clearing a service leaves the account as it is.
        /// </summary>
        private void Parent_Unchecked2(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                if (cb.Tag.ToString().Contains("parent"))
                {
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' }); ;
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in ThirdLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        var isChecked = item.Content as CheckBox;
                        if (chk.IsChecked == true)
                        {
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked2);
                            isChecked.IsChecked = true;
                            isChecked.Checked -= new RoutedEventHandler(Parent_Checked2);

                        }
                        else
                        {
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked2);
                            isChecked.IsChecked = false;
                            isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked2);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked", ex.Message);
            }
        }

        /// <summary>
        /// Unchecking counterpart for SecondLicenseCombo. Each service row is handled in its own
        /// try, so one failing row is logged under "ItemNotChecked1" and the other rows are still
        /// cleared.
        /// </summary>
        private void Parent_Unchecked1(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                if (cb.Tag.ToString().Contains("parent"))
                {
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' }); ;
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in SecondLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        try
                        {
                            var isChecked = item.Content as CheckBox;
                            if (chk.IsChecked == true)
                            {
                                isChecked.Checked -= new RoutedEventHandler(Parent_Checked1);
                                isChecked.IsChecked = true;
                                isChecked.Checked -= new RoutedEventHandler(Parent_Checked1);

                            }
                            else
                            {
                                isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked1);
                                isChecked.IsChecked = false;
                                isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked1);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked1", ex.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked", ex.Message);
            }
        }

        /// <summary>
        /// Checking counterpart for SecondLicenseCombo, the list btnAdd_Click reads for "Assigned
        /// License Name" values. Each row change has its own try, so one failing row is logged and
        /// the other rows still update.
        /// </summary>
        private void Parent_Checked1(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;
                System.Windows.Controls.ComboBoxItem cb = chk.Parent as System.Windows.Controls.ComboBoxItem;
                if (cb.Tag.ToString().Contains("parent"))
                {
                    string[] TagValue = cb.Tag.ToString().Split(new char[] { '|' }); ;
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in SecondLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue[0]
                                          select i).ToList())
                    {
                        try
                        {


                            var isChecked = item.Content as CheckBox;
                            if (chk.IsChecked == true)
                            {
                                isChecked.Checked -= new RoutedEventHandler(Parent_Checked1);
                                isChecked.IsChecked = true;
                                isChecked.Checked += new RoutedEventHandler(Parent_Checked1);
                            }
                            else
                            {
                                isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked1);
                                isChecked.IsChecked = false;
                                isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked1);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
                        }
                    }
                }
                else
                {
                    string TagValue = string.Format("{0}|parent", cb.Tag.ToString());
                    foreach (var item in (from System.Windows.Controls.ComboBoxItem i in SecondLicenseCombo.Items
                                          where i.Tag.ToString() == TagValue
                                          select i).ToList())
                    {
                        try
                        {
                            var isChecked = item.Content as CheckBox;
                            if (chk.IsChecked == true)
                            {
                                isChecked.Checked -= new RoutedEventHandler(Parent_Checked1);
                                isChecked.IsChecked = true;
                                isChecked.Checked += new RoutedEventHandler(Parent_Checked1);
                            }
                            else
                            {
                                isChecked.Unchecked -= new RoutedEventHandler(Parent_Unchecked1);
                                isChecked.IsChecked = false;
                                isChecked.Unchecked += new RoutedEventHandler(Parent_Unchecked1);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
            }
        }
        /// <summary>
        /// To load the attribute names in search criteria
        /// </summary>
        #region LoadAttributes
        public void LoadAttributes(bool isAdvanced)
        {
            // Appends the attribute list to AttributeNameCombo: rows passed false are bold group
            // headers and rows passed true are indented attributes. Starting from an empty combo,
            // headers land at 0, 3, 10, 15, 18 and 20; Is Licensed at 1; Assigned License Name at
            // 2; Display Name to Title at 4–9; Usage Location to City at 11–14; the two dates at
            // 16–17; Group Name at 19; Custom Attribute 1–15 at 21–35. AddAttributeNameChanged
            // depends on these indices, so adding, removing or reordering a row here shifts its
            // branches.
            try
            {
                LoadComboboxItem("License", false);
                LoadComboboxItem("Is Licensed", true);
                LoadComboboxItem("Assigned License Name", true);
                LoadComboboxItem("Personal Information", false);
                LoadComboboxItem("Display Name", true);
                LoadComboboxItem("First Name", true);
                LoadComboboxItem("Last Name", true);
                LoadComboboxItem("E-mail Address", true);
                LoadComboboxItem("Department", true);
                LoadComboboxItem("Title", true);
                LoadComboboxItem("Location", false);
                LoadComboboxItem("Usage Location", true);
                LoadComboboxItem("Country", true);
                LoadComboboxItem("State", true);
                LoadComboboxItem("City", true);
                LoadComboboxItem("Date", false);
                LoadComboboxItem("Created Date", true);
                LoadComboboxItem("Last Password Change", true);
                LoadComboboxItem("Member Of", false);
                LoadComboboxItem("Group Name", true);
                LoadComboboxItem("Custom", false);
                LoadComboboxItem("Custom Attribute 1", true);
                LoadComboboxItem("Custom Attribute 2", true);
                LoadComboboxItem("Custom Attribute 3", true);
                LoadComboboxItem("Custom Attribute 4", true);
                LoadComboboxItem("Custom Attribute 5", true);
                LoadComboboxItem("Custom Attribute 6", true);
                LoadComboboxItem("Custom Attribute 7", true);
                LoadComboboxItem("Custom Attribute 8", true);
                LoadComboboxItem("Custom Attribute 9", true);
                LoadComboboxItem("Custom Attribute 10", true);
                LoadComboboxItem("Custom Attribute 11", true);
                LoadComboboxItem("Custom Attribute 12", true);
                LoadComboboxItem("Custom Attribute 13", true);
                LoadComboboxItem("Custom Attribute 14", true);
                LoadComboboxItem("Custom Attribute 15", true);
                // Index 0 is the License header. The placeholder is then written over the combo's
                // text, and the value hint stays hidden until an attribute is chosen.
                AttributeNameCombo.SelectedIndex = 0;
                AttributeNameCombo.Text = "Select attribute name";
                ValueHintLabel.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "loadattributes", ex.Message);
            }
        }

        #endregion

        #region LoadComboboxItem
        /// <summary>
        /// Appends one row to AttributeNameCombo. A header (childItem false) is bold with no
        /// indent; an attribute (childItem true) is indented by 10 pixels. The row's Content is the
        /// plain name, which btnAdd_Click and LoadDropDownValues read back through the combo's
        /// Text.
        /// </summary>
        private void LoadComboboxItem(string name, bool childItem)
        {
            try
            {
                if (!childItem)
                {
                    System.Windows.Controls.ComboBoxItem combobox = new System.Windows.Controls.ComboBoxItem();
                    combobox.Content = name;
                    combobox.FontWeight = FontWeights.Bold;
                    AttributeNameCombo.Items.Add(combobox);

                }
                else
                {
                    System.Windows.Controls.ComboBoxItem combobox = new System.Windows.Controls.ComboBoxItem();
                    combobox.Content = name;
                    combobox.Margin = new Thickness(10, 0, 0, 0);
                    AttributeNameCombo.Items.Add(combobox);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "LoadComboboxItem", ex.Message);
            }
        }




        #endregion

        #region cmbAttName_OnSelectionChange
        /// <summary>
        /// Resets the value editors and conditions, then chooses them by selected index, using the
        /// positions set in LoadAttributes. Indices 4–14 and 19 get equal/not-equal with a text
        /// value, 16–17 get the ten date conditions with a picker, 1 gets Yes/No, 2 gets equal-only
        /// with SecondLicenseCombo, and 21 and above use the last branch. Header indices also land
        /// in a branch, and the selection is then moved one row down.
        /// </summary>
        private void AddAttributeNameChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Every editor is hidden and both lists are cleared first, so each branch only has
                // to show what it uses. The date picker also starts disabled until a fixed-date
                // condition is chosen.
                DateValuePicker.Visibility = Visibility.Collapsed;
                ValueCombo.Items.Clear();
                DateValuePicker.IsEnabled = false;
                YesNoPanel.Visibility = Visibility.Collapsed;
                SecondLicenseCombo.Visibility = Visibility.Collapsed;
                ConditionCombo.Items.Clear();
                string[] EnableCmbCondValues = {"is equal to",
                                           "is not equal to" };
                string[] DisableCmbCondValues = {"is equal to"};
                string[] EnableCmbDateCondValue = {"is yesterday","is today","is in the last 7 days",
                                               "is in last Week",
                                               "is in this Week",
                                               "is in last Month",
                                               "is in this Month",
                                               "is on",
                                               "is on or after",
                                               "is on or before"};

                // Indices 3–14 cover the Personal Information and Location groups, their header
                // rows included.
                if (AttributeNameCombo.SelectedIndex >= 3 && AttributeNameCombo.SelectedIndex <= 14)
                {
                    LoadConditionsInCombo(EnableCmbCondValues);
                    ValueCombo.Visibility = Visibility.Visible;
                    ValueHintLabel.Visibility = Visibility.Visible;
                }
                else if (AttributeNameCombo.SelectedIndex >= 15 && AttributeNameCombo.SelectedIndex <=17)
                {
                    // Indices 15–17 are the Date header, Created Date and Last Password Change.
                    // The picker starts at the current date and time, so a fixed-date condition
                    // always has a value to store.
                    LoadConditionsInCombo(EnableCmbDateCondValue);
                    DateValuePicker.SelectedDate = DateTime.Now;
                    DateValuePicker.Visibility = Visibility.Visible;
                    ValueCombo.Visibility = Visibility.Collapsed;
                    ValueHintLabel.Visibility = Visibility.Collapsed;
                }
                else if (AttributeNameCombo.SelectedIndex >= 18 && AttributeNameCombo.SelectedIndex <= 20)
                {
                    // Indices 18–20 are the Member Of header, Group Name and the Custom header.
                    LoadConditionsInCombo(EnableCmbCondValues);
                    ValueCombo.Visibility = Visibility.Visible;
                    ValueHintLabel.Visibility = Visibility.Visible;
                }
                else if (AttributeNameCombo.SelectedIndex >= 0 && AttributeNameCombo.SelectedIndex <= 1)
                {
                    // Index 1, Is Licensed, allows only "is equal to" with the Yes/No radios.
                    // Index 0, the License header, takes the text conditions until it is moved to
                    // index 1 below.
                    if (AttributeNameCombo.SelectedIndex == 1)
                    {
                        ConditionCombo.Items.Add("is equal to");
                        YesNoPanel.Visibility = Visibility.Visible;
                        ValueCombo.Visibility = Visibility.Collapsed;
                        ValueHintLabel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        LoadConditionsInCombo(EnableCmbCondValues);
                        ValueCombo.Visibility = Visibility.Visible;
                        ValueHintLabel.Visibility = Visibility.Visible;
                    }
                }


                else if (AttributeNameCombo.SelectedIndex == 2)
                {
                    // Index 2 is Assigned License Name. Its values come from the services checked
                    // in SecondLicenseCombo, so the free-text value and hint are hidden.
                    LoadConditionsInCombo(DisableCmbCondValues);
                    SecondLicenseCombo.Visibility = Visibility.Visible;
                    ValueCombo.Visibility = Visibility.Collapsed;
                    ValueHintLabel.Visibility = Visibility.Collapsed;

                }
                else
                {
                    // This branch handles index 21 and above, the custom attributes, and -1 when
                    // the selection is cleared.
                    LoadConditionsInCombo(EnableCmbCondValues);
                    ValueCombo.Visibility = Visibility.Visible;
                    ValueHintLabel.Visibility = Visibility.Visible;
                }

                //Capturing Selected Attribute Value
                if (ConditionCombo.Items.Count > 0)
                {
                    // Selects the first condition. For date attributes that is "is yesterday", a
                    // relative condition that needs no picked date.
                    ConditionCombo.SelectedIndex = 0;
                }

                try
                {
                    // Header rows cannot stay selected. Moving to the next index selects the
                    // group's first attribute and raises the combo's SelectionChanged again for
                    // that row. Example: picking "Date" (15) moves to 16, Created Date, which gets
                    // the same date conditions.
                    if (AttributeNameCombo.SelectedIndex == 0 || AttributeNameCombo.SelectedIndex == 3 || AttributeNameCombo.SelectedIndex == 10 || AttributeNameCombo.SelectedIndex == 15 || AttributeNameCombo.SelectedIndex == 18 || AttributeNameCombo.SelectedIndex == 20)
                    {
                        AttributeNameCombo.SelectedIndex = AttributeNameCombo.SelectedIndex + 1;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpAttName_SelectedIndexChanged", ex.Message);
                }

                // The displayed text is trimmed because btnAdd_Click stores the trimmed attribute
                // name as the row's property and as the start of its Tag.
                AttributeNameCombo.Text = AttributeNameCombo.Text.Trim();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "drpAttName_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Appends the given conditions in order without clearing; callers clear ConditionCombo
        /// first. The order matters because btnAdd_Click and cmbConditions_SelectionChanged read
        /// the chosen condition by index.
        /// </summary>
        private void LoadConditionsInCombo(string[] EnableCmbCondValues)
        {
            try
            {
                foreach (string name in EnableCmbCondValues)
                {
                    ConditionCombo.Items.Add(name);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "loadConditionsinCombo", ex.Message);
            }
        }

        #endregion


        /// <summary>
        /// Enables the date picker only for indices 7–9: "is on", "is on or after" and "is on or
        /// before" in the date list. The relative conditions 0–6 need no date. Text attributes have
        /// at most two conditions, so the picker stays disabled for them, and a cleared list (index
        /// -1) disables it too.
        /// </summary>
        private void cmbConditions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DateValuePicker.IsEnabled = false;
                if (ConditionCombo.SelectedIndex > 6)
                {
                    DateValuePicker.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpDateConditions_SelectedIndexChanged", ex.Message);
            }
        }

        private void cmbAttName_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Clears the "Select attribute name" placeholder on click, so typing starts from an empty
        /// box. Any other text is kept.
        /// </summary>
        private void cmbAttName_MouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (AttributeNameCombo.Text == "Select attribute name")
                {
                    AttributeNameCombo.Text = "";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpAttName_MouseClick", ex.Message);
            }
        }

        #region Add/Remove Attributes in SearchCriteria field
        #region btnAdd_Click
        /// <summary>
        /// Adds one or more SearchCondition rows from the current selections. Each row's Tag is the
        /// attribute, condition and value joined with no separator. A row is added only when no
        /// existing row has the same Tag, so pressing Add twice with the same choices adds it once.
        /// Equal/not-equal conditions take a text, license or Yes/No value; every other condition
        /// is treated as a date condition and read by its index.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int LicensCount=0;
                foreach (var item in ThirdLicenseCombo.Items)
                {
                    // Any checked row counts, account or service, so ticking only an account is
                    // enough to pass.
                    if (((item as System.Windows.Controls.ComboBoxItem).Content as System.Windows.Controls.CheckBox).IsChecked==true)
                    {
                        LicensCount++;

                    }
                }
                if (LicensCount==0)
                {
                    // The license check runs before the attribute check, so with no license ticked
                    // this message appears even when no attribute is chosen.
                    MessageBox.Show("Select atleast one license to add", "License", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                   
                }
                else
                {
           
                
                // The placeholder and blank text both count as no attribute, which leads to the
                // message at the end.
                if (AttributeNameCombo.Text.Trim() != "Select attribute name" && AttributeNameCombo.Text.Trim() != "")
                {
                    SearchCondition searchCriteria = new SearchCondition();
                    searchCriteria.property = AttributeNameCombo.Text.Trim();
                    // LoadORGInfoMembers builds new objects on every call. Each row therefore
                    // keeps its own copy of the ThirdLicenseCombo ticks from the moment it was
                    // added, and later changes in the combo do not alter rows already in the list.
                    searchCriteria.ComboBoxData = LoadORGInfoMembers();
                    if (ConditionCombo.Text == "is equal to" || ConditionCombo.Text == "is not equal to")
                    { 
                        searchCriteria.condition = ConditionCombo.Text;
                       // The text-value path runs only when neither the Yes/No panel nor
                       // SecondLicenseCombo is showing. AddAttributeNameChanged sets things up
                       // this way for every attribute except Is Licensed and Assigned License
                       // Name.
                       if (YesNoPanel.Visibility == System.Windows.Visibility.Collapsed && SecondLicenseCombo.Visibility!= System.Windows.Visibility.Visible)
                        {
                            // Blank or placeholder values are rejected with a message, and nothing
                            // is added.
                            if (ValueCombo.Text.Trim() != "" && ValueCombo.Text.Trim() != "Select or enter value")
                            {
                                searchCriteria.value = ValueCombo.Text.Trim();
                                // Example: Department, "is equal to" and Sales give the Tag
                                // "Departmentis equal toSales". The same three choices entered
                                // again match that Tag, so no second row is added.
                                searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, ValueCombo.Text.Trim());
                                if ((from SearchCondition i in SearchConditionsList.Items
                                     where i.Tag == searchCriteria.Tag
                                     select i).ToList().Count == 0)
                                {
                                    SearchConditionsList.Items.Add(searchCriteria);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Value cannot be empty", "Search Value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        else if (SecondLicenseCombo.Visibility == Visibility.Visible)
                        {
                            // Creates one row per checked service in SecondLicenseCombo, skipping
                            // account rows by their tag. Each row is created fresh with its own
                            // license snapshot. If no service is checked, nothing is added and no
                            // message is shown.
                            foreach (System.Windows.Controls.ComboBoxItem item in SecondLicenseCombo.Items)
                            {
                                searchCriteria = new SearchCondition();
                                searchCriteria.property = AttributeNameCombo.Text.Trim();
                                searchCriteria.condition = ConditionCombo.Text;
                                searchCriteria.ComboBoxData = LoadORGInfoMembers();
                                var chkContent = item.Content as CheckBox;
                                if (chkContent.IsChecked == true && !item.Tag.ToString().Contains("parent"))
                                {
                                    // The stored value is "account-service", built from the item's
                                    // Tag (the account id) and the service name. The duplicate Tag
                                    // uses that same value, so the same service name under two
                                    // accounts gives two separate rows.
                                    searchCriteria.value = string.Format("{0}-{1}", item.Tag.ToString(), chkContent.Content.ToString());
                                    searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, searchCriteria.value);
                                    if ((from SearchCondition i in SearchConditionsList.Items
                                         where i.Tag == searchCriteria.Tag
                                         select i).ToList().Count == 0)
                                    {
                                        SearchConditionsList.Items.Add(searchCriteria);
                                    }
                                }
                               
                              
                            }
                        }

                        else 
                        {
                            // Any state other than Yes checked, including neither radio checked,
                            // stores "No".
                            if (YesRadio.IsChecked == true)
                            {
                                searchCriteria.value = "Yes";
                                searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, "Yes");
                                if ((from SearchCondition i in SearchConditionsList.Items
                                     where i.Tag == searchCriteria.Tag
                                     select i).ToList().Count == 0)
                                {
                                    ListViewItem lvi = new ListViewItem();
                                    lvi.DataContext = searchCriteria;
                                    SearchConditionsList.Items.Add(searchCriteria);
                                }
                            }
                            else
                            {
                                searchCriteria.value = "No";
                                searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, "No");
                                if ((from SearchCondition i in SearchConditionsList.Items
                                     where i.Tag == searchCriteria.Tag
                                     select i).ToList().Count == 0)
                                {
                                    ListViewItem lvi = new ListViewItem();
                                    lvi.DataContext = searchCriteria;
                                    SearchConditionsList.Items.Add(searchCriteria);
                                }
                            } 
                        }


                    }
                    else
                    {

                        // Condition indices follow the date list from AddAttributeNameChanged, and
                        // the empty labels 0 and 1 fall through to the block for 2–6. Any other
                        // index, such as -1 when no condition is chosen, adds nothing and shows no
                        // message.
                        switch (ConditionCombo.SelectedIndex)
                        {
                            case 0:
                            case 1:

                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                // Relative dates are stored with condition "is" and the rest of
                                // the text as the value. For example, "is in the last 7 days" on
                                // Created Date gives value "in the last 7 days" and Tag "Created
                                // Dateisin the last 7 days".
                                searchCriteria.condition = "is";
                                searchCriteria.value = ConditionCombo.Text.Replace("is ", "");
                                searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), "is", ConditionCombo.Text.Replace("is ", ""));
                                if ((from SearchCondition i in SearchConditionsList.Items
                                     where i.Tag == searchCriteria.Tag
                                     select i).ToList().Count == 0)
                                {
                                    ListViewItem lvi = new ListViewItem();
                                    lvi.DataContext = searchCriteria;
                                    SearchConditionsList.Items.Add(searchCriteria);
                                }

                                break;
                            case 7:
                            case 8:

                                searchCriteria.condition = ConditionCombo.Text;
                                // For "is on" and "is on or after", the value is the picked
                                // DateTime as written by ToString under the current culture, time
                                // of day included.
                                searchCriteria.value = DateValuePicker.SelectedDate.ToString();
                                searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, DateValuePicker.SelectedDate.ToString());
                                if ((from SearchCondition i in SearchConditionsList.Items
                                     where i.Tag == searchCriteria.Tag
                                     select i).ToList().Count == 0)
                                {
                                    ListViewItem lvi = new ListViewItem();
                                    lvi.DataContext = searchCriteria;
                                    SearchConditionsList.Items.Add(searchCriteria);
                                }

                                break;
                            case 9:
                                {
                                    searchCriteria.condition = ConditionCombo.Text;
                                    // For "is on or before", 23 h 59 min 59 s is added to the
                                    // picked date; a picked 5 March 00:00 becomes 5 March
                                    // 23:59:59, the last second of that day. The Tag keeps the
                                    // unadjusted picker text. With no date picked, ToString gives
                                    // empty text, Parse throws, and the outer catch logs it.
                                    DateTime endOfDay = DateTime.Parse(DateValuePicker.SelectedDate.ToString());
                                    endOfDay = endOfDay.AddHours(23);
                                    endOfDay = endOfDay.AddMinutes(59);
                                    var date = endOfDay.AddSeconds(59);
                                    searchCriteria.value = date.ToString();
                                    searchCriteria.Tag = string.Format("{0}{1}{2}", AttributeNameCombo.Text.Trim(), ConditionCombo.Text, DateValuePicker.SelectedDate.ToString());
                                    if ((from SearchCondition i in SearchConditionsList.Items
                                         where i.Tag == searchCriteria.Tag
                                         select i).ToList().Count == 0)
                                    {
                                        ListViewItem lvi = new ListViewItem();
                                        lvi.DataContext = searchCriteria;
                                        SearchConditionsList.Items.Add(searchCriteria);
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Select or enter an attribute name", "Search Value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
              }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "btnAdd_Click", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Returns a new license list for one row: an entry per account in FetchLicense.orgInfoColl
        /// and an entry per listed service, all unselected at first. It then copies the ticks from
        /// ThirdLicenseCombo. An entry matches a combo row only when both Tag and text agree, so
        /// account entries match account rows ("acct1|parent", "acct1") and service entries match
        /// services of the same account. If an exception escapes the loops, the list built so far
        /// is still returned.
        /// </summary>
        private List<ComboBoxObjects> LoadORGInfoMembers()
        {
            List<ComboBoxObjects> comboBoxObjectsColl = new List<ComboBoxObjects>();
            try
            {

                foreach (FetchLicense.OrganizationInformation orgInfo in FetchLicense.orgInfoColl)
                {
                    try
                    {

                        ComboBoxObjects comboBoxObjects = new ComboBoxObjects();
                        comboBoxObjects.font = "Bold";
                        comboBoxObjects.margin = "0,0,0,0";
                        comboBoxObjects.CheckText = orgInfo.AccountId;
                        comboBoxObjects.Tag = string.Format("{0}|parent", orgInfo.AccountId);
                        comboBoxObjects.IsSelected = false;
                        comboBoxObjectsColl.Add(comboBoxObjects);
                        if (orgInfo.ServiceInformation.Count > 0)
                        {
                            foreach (ServiceDetails serviceDetails in orgInfo.ServiceInformation)
                            {
                                try
                                {
                                    if (serviceDetails.ServiceStatus.ToLower() == "success" && serviceDetails.TargetClass.ToLower() != "tenant")
                                    {
                                        ComboBoxObjects comboBoxObject = new ComboBoxObjects();
                                        comboBoxObject.font = "Normal";
                                        comboBoxObject.margin = "10,0,0,0";
                                        comboBoxObject.CheckText = serviceDetails.ServiceName;
                                        comboBoxObject.Tag = string.Format("{0}", orgInfo.AccountId);
                                        comboBoxObject.IsSelected = false;
                                        comboBoxObjectsColl.Add(comboBoxObject);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
                    }
                }



                // Combo rows with no matching entry are ignored. Entries with no matching combo
                // row stay unselected.
                foreach (System.Windows.Controls.ComboBoxItem checkedComboItem in ThirdLicenseCombo.Items)
                {
                    var chkContent = checkedComboItem.Content as CheckBox;
                    var Item = (from ComboBoxObjects lstComboObject in comboBoxObjectsColl
                                where lstComboObject.Tag == checkedComboItem.Tag.ToString() && lstComboObject.CheckText == chkContent.Content.ToString()
                                select lstComboObject).ToList();
                    if (Item.Count > 0)
                    {
                        foreach (ComboBoxObjects comboBoxObject in Item)
                        {
                            if (chkContent.IsChecked == true)
                            {
                                comboBoxObject.IsSelected = true;
                            }
                            else
                            {
                                comboBoxObject.IsSelected = false;
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadOrgLicenseInCombo", ex.Message);
            }
            return comboBoxObjectsColl;
        }

        #region btnRemove_Click
        /// <summary>
        /// Removes every selected condition row. The selection is copied with ToList first, because
        /// removing an item from Items also removes it from SelectedItems, and looping over that
        /// live collection while it changes would fail.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (SearchCondition searchCriteria in SearchConditionsList.SelectedItems.Cast<SearchCondition>().ToList())
                {
                    SearchConditionsList.Items.Remove(searchCriteria);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "btnRemove_Click", ex.Message);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Enable() - To enable the controls while scheduling is in progress.
        /// dissable() - To enable back the controls after scheduling as been completed.
        /// </summary>
        #region Enable/Disable
        public void EnableControls()
        {
            // Despite its name, this locks the page: it disables the whole page, then enables and
            // shows ControlsPanel and ControlsLabel. DisbleControls undoes both steps.
            try
            {
                
                this.IsEnabled = false;
                ControlsPanel.IsEnabled = true;
                ControlsLabel.IsEnabled = true;
                ControlsPanel.Visibility = Visibility.Visible;
                ControlsLabel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "EnableControls", ex.Message);
            }
        }
        /// <summary>
        /// Hides ControlsPanel and ControlsLabel and enables the page again. Called without a prior
        /// EnableControls, it only hides the two controls.
        /// </summary>
        public void DisbleControls()
        {
            try
            {
                ControlsPanel.Visibility = Visibility.Collapsed;
                ControlsLabel.Visibility = Visibility.Collapsed;
                 this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "DisbleControls", ex.Message);
            }
        }
        #endregion


        #region ChkAdvanced
        /// <summary>
        /// Branches on AdvancedCheck's current state rather than on which event fired. When
        /// checked, the grid column at index 3 is removed and the AND/OR radios, labels and
        /// LicenseListCombo are shown. When unchecked, a 230-wide "Licenses" column using the
        /// comboBoxTemplate resource is appended and those controls are hidden. The two branches
        /// stay balanced only while three columns come before the appended one. With fewer than
        /// four columns, RemoveAt throws and the error is logged.
        /// </summary>
        private void ChkAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AdvancedCheck.IsChecked == true)
                {
                    ConditionsGridView.Columns.RemoveAt(3);
                    AdvancedLabel.Visibility = Visibility.Visible;
                    LicenseLabel.Visibility = Visibility.Visible;

                    AndRadio.Visibility = Visibility.Visible;
                    OrRadio.Visibility = Visibility.Visible;
                    LicenseListCombo.Visibility = Visibility.Visible;
                }
                else
                {
                    // FindResource throws when comboBoxTemplate is not found in this page's
                    // resources or above; the catch logs that.
                    DataTemplate item = this.FindResource("comboBoxTemplate") as DataTemplate;
                    GridViewColumn column1 = new GridViewColumn();
                    column1.Header = "Licenses"; column1.Width = 230;
                    column1.CellTemplate = item;
                    ConditionsGridView.Columns.Add(column1);
                    AdvancedLabel.Visibility = Visibility.Collapsed;
                    LicenseLabel.Visibility = Visibility.Collapsed;
                    AndRadio.Visibility = Visibility.Collapsed;
                    OrRadio.Visibility = Visibility.Collapsed;
                    LicenseListCombo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "chkAdvanced_Checked", ex.Message);
            }


        }

        #endregion
        #region ChkSelect
        private void ChkSelect_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void ChkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region ChkLicense_Checked
        /// <summary>
        /// Makes sure user data is loaded before values are offered. When FetchUsers.userInfoColl
        /// is empty, ShowDialog shows the FetchUsers window and blocks until it closes; only then
        /// is the value list filled. The window object is created on every call, even when it is
        /// not shown.
        /// </summary>
        private void ChkLicense_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                MailSuite.Support.FetchUsers UserInfo = new MailSuite.Support.FetchUsers();
                if (FetchUsers.userInfoColl.Count == 0)
                {
              
                    UserInfo.ShowDialog();
                }
                LoadDropDownValues();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "HypLink_Click", ex.Message);
            }
        }
        #endregion
            
          #region LoadingPropertiesInDrpdwns

        /// <summary>
        /// Refills ValueCombo with the distinct non-empty values the chosen attribute has across
        /// loaded users. The attribute is read from AttributeNameCombo's text and matched exactly
        /// against names added in LoadAttributes. Group Name reads FetchUsers.GroupNames, and the
        /// custom cases read FetchUsers.customAttColl. Any other text, such as Is Licensed or a
        /// header, leaves the combo empty. Example: departments "Sales", "HR", "Sales" and "" give
        /// Sales and HR.
        /// </summary>
        private void LoadDropDownValues()
        {
            try
            {
                List<string> UserInfoList = new List<string>();
                // The list is cleared first, so values from the previously chosen attribute never
                // carry over, even when the new attribute has no case below.
                ValueCombo.Items.Clear();
                string AttributeValue = AttributeNameCombo.Text;
                switch (AttributeValue)
                {
                    case "Display Name":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    // A null value makes ToString throw; the catch logs it and
                                    // skips only that user. So both null and empty values stay out
                                    // of the list.
                                    string val = (UserInfo.DisplayName);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "First Name":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.FirstName);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Last Name":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.LastName);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "E-mail Address":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.EmailAddress);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Department":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.Department);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Title":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.Title);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Usage Location":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.UsageLocation);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Country":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.Country);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "State":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.State);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "City":
                        {
                            foreach (UsersInformation UserInfo in FetchUsers.userInfoColl)
                            {
                                try
                                {
                                    string val = (UserInfo.City);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Group Name":
                        {

                            foreach (string val in FetchUsers.GroupNames)
                            {
                                try
                                {
                                    if (val != "")
                                    {
                                        UserInfoList.Add(val);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 1":
                        {
                            // Custom attributes come from customAttColl instead of userInfoColl,
                            // and each case reads the property with the same number as the
                            // attribute.
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes1);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 2":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes2);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 3":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes3);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 4":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes4);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 5":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes5);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 6":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes6);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 7":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes7);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 8":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes8);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 9":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes9);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 10":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes10);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 11":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes11);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 12":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes12);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 13":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes13);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 14":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes14);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
                    case "Custom Attribute 15":
                        {
                            foreach (CustomAttributeInformation UserInfo in FetchUsers.customAttColl)
                            {
                                try
                                {
                                    string val = (UserInfo.CustomAttributes15);
                                    if (val.ToString() != "")
                                    {
                                        UserInfoList.Add(val.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                                }
                            }
                        }
                        break;
               }
                try
                {
                    // Distinct uses the default case-sensitive string equality, so "Sales" and
                    // "sales" both appear.
                    UserInfoList = UserInfoList.Distinct().ToList();
                    foreach (string newString in UserInfoList)
                    {
                        try
                        {
                            ValueCombo.Items.Add(newString);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(MethodBase.GetCurrentMethod().DeclaringType.Name, "LoadExistingProperties", ex.Message);
            }
        }
        #endregion
        #region cmbAttributeValue_MouseClick
        /// <summary>
        /// Clears the "Select or enter value" placeholder on click. btnAdd_Click also rejects that
        /// text as a value, so the placeholder is never stored.
        /// </summary>
        private void cmbAttributeValue_MouseClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ValueCombo.Text == "Select or enter value")
                {
                    ValueCombo.Text = "";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpAttName_MouseClick", ex.Message);
            }
        }
        #endregion

        #region Data classes
        /// <summary>
        /// One row of the conditions list. property is the attribute name as shown, and condition
        /// is the chosen or derived condition text ("is" for relative dates). value is the text,
        /// Yes/No, license or date string, Tag is the joined key used to detect duplicates, and
        /// ComboBoxData is this row's own set of license entries.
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
        /// One license entry in a row's checklist. CheckText is the account id or service name. Tag
        /// follows the combo convention: "&lt;account&gt;|parent" for accounts and the bare account
        /// id for services. font ("Bold" or "Normal") and margin ("0,0,0,0" or "10,0,0,0") are
        /// stored as text, not as WPF font or thickness values.
        /// </summary>
        public class ComboBoxObjects
        {
            public bool IsSelected { get; set; }
            public string CheckText { get; set; }
            public string margin { get; set; }
            public string font { get; set; }
            public string Tag { get; set; }
        }
        #endregion
    }
        
}
