/*
 * Lets the user build a list of search criteria and license choices on a WPF page, and in edit
 * mode restores saved choices from MainWindow. Each added criterion becomes a SearchCondition row
 * in conditionsList. The row's Tag joins its attribute, condition and value, and btnAdd_Click
 * never adds a row whose Tag is already listed. Two checkbox combos are filled per organisation:
 * first a bold row tagged "AccountId|parent", then indented service rows tagged with the bare
 * AccountId. The check handlers use that tag pair to tick or clear a whole group. Failures are
 * logged to the shared error log and the page carries on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;
using PelveraTaskScheduler;
using System.Xml.Linq;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for pgSearchAdvanced.xaml
    /// </summary>
    public partial class PgSearchAdvanced : Page
    {
        #region global variables
        /// <summary>
        /// Timer tied to this page's Dispatcher at ContextIdle priority, so its ticks wait behind
        /// input, layout and render work. The constructor only sets its 75 ms interval. A
        /// DispatcherTimer raises Tick only after Start is called.
        /// </summary>
        private readonly DispatcherTimer searchEmptyRecordTimer;
        /// <summary>
        /// Static, so the flag is shared by every PgSearchAdvanced instance and outlives any one
        /// page. LoadExistingProperties sets it to true when a schedule properties file exists, and
        /// nothing here sets it back to false.
        /// </summary>
        public static bool IsScheduleMode = false;
        /// <summary>
        /// Static schedule settings shared across page instances. It starts as a default
        /// ScheduleTaskSettings and is replaced by the settings loaded for
        /// MainWindow.scheduleTaskName when an edited task has a schedule file.
        /// </summary>
        public static ScheduleTaskSettings scheduleDetails = new ScheduleTaskSettings();

        /// <summary>
        /// Source name most handlers pass to the error log. Several handlers pass the literal
        /// "pgsearchattributes" or "managerbyrule" instead, so entries from this page appear under
        /// three source names.
        /// </summary>
        private static string ClassName = "PgSearchAdvanced";
        #endregion

        #region constructors
        public PgSearchAdvanced()
        {
            // InitializeComponent creates the named controls declared in XAML, and every other
            // member touches them, so it has to run before anything else in the constructor.
            this.InitializeComponent();
            searchEmptyRecordTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            searchEmptyRecordTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Order matters here. GetcountryName writes the current region into usageLocationCombo,
        /// and in edit mode LoadExistingProperties then overwrites that text with the saved usage
        /// location; swapping the two calls would let the region default win. Loaded can fire more
        /// than once, which is why GetcountryName skips countries that are already listed.
        /// </summary>
        private void pgSearchAdvanced_Loaded(object sender, RoutedEventArgs e)
        {
            GetcountryName();
            if (MainWindow.isEditMode)
            {
                LoadExistingProperties();
            }
        }

        /// <summary>
        /// Restores a saved task into the controls, but only when MainWindow.isAdvancedFeature is
        /// set; otherwise every control is left as it is. An exception at any step, such as a null
        /// xmlDetails, is logged and ends the restore, so the controls after the failing step keep
        /// their defaults.
        /// </summary>
        private void LoadExistingProperties()
        {
            try
            {
                if (MainWindow.isAdvancedFeature)
                {
                    // Only the exact lowercase "and" selects the AND radio. Any other value,
                    // including null or "AND", falls through to OR.
                    if (MainWindow.xmlDetails.SearchRule == "and")
                        andRadio.IsChecked = true;
                    else
                        orRadio.IsChecked = true;
                    // Three-way mapping: "add" and "replace" pick their own radios, and every
                    // other value, including null, selects keep.
                    if (MainWindow.xmlDetails.LicenseAssignmentRule == "add")
                        addRadio.IsChecked = true;
                    else if (MainWindow.xmlDetails.LicenseAssignmentRule == "replace")
                        replaceRadio.IsChecked = true;
                    else
                        keepRadio.IsChecked = true;
                    usageLocationCheck.IsChecked = MainWindow.xmlDetails.UsageLocationChecked;
                    usageLocationCombo.Text = MainWindow.xmlDetails.UsageLocation;
                    // LoadLicenses only finds ComboBoxItems already present in licensePackCombo.
                    // LoadOrgLicenseInCombo has to have filled that combo before this point, or no
                    // license gets ticked.
                    LoadSearchAttributes(MainWindow.selectedAttributes);
                    LoadLicenses(MainWindow.selectedLicenses);
                    // Whether the schedule file exists is the only thing that decides schedule
                    // mode. The settings are then loaded by task name, not read from that path.
                    if (System.IO.File.Exists(MainWindow.schedulePropertiesPath))
                    {
                        // Both values are static, so setting them here affects every
                        // PgSearchAdvanced instance. When the file is absent, neither is touched
                        // and earlier values remain.
                        IsScheduleMode = true;
                        scheduleDetails = new ScheduleTaskSettings().LoadScheduleSettings(MainWindow.scheduleTaskName);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "EditTaskLoadProperties", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds conditionsList from saved mappings, clearing it first so a second call doesn't
        /// double the rows. Each row gets the same Tag format btnAdd_Click builds, so a later Add
        /// of the same criterion is seen as a duplicate. For example, property "Department",
        /// condition "is equal to" and value "Sales" give "Departmentis equal toSales". Saved rows
        /// are not checked against each other and get no ComboBoxData. A bad mapping is logged and
        /// skipped, and a null list is logged by the outer catch.
        /// </summary>
        private void LoadSearchAttributes(List<SearchAttributeMapping> selectedAttributes)
        {
            try
            {
                conditionsList.Items.Clear();
                foreach (SearchAttributeMapping criteria in selectedAttributes)
                {
                    try
                    {
                        SearchCondition searchItem = new SearchCondition();
                        searchItem.property = criteria.property;
                        searchItem.condition = criteria.condition;
                        searchItem.value = criteria.value;
                        searchItem.Tag = string.Format("{0}{1}{2}", searchItem.property, searchItem.condition, searchItem.value);
                        conditionsList.Items.Add(searchItem);// add new criteria in listview
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadSearchAttributes_foreach", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadSearchAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Ticks licensePackCombo entries to match saved license mappings in two passes. In the
        /// first pass, a mapping with Checked true ticks only the service named by its
        /// DisableOption. Any other mapping ticks every service of its pack and keeps those items
        /// in acQueue. Either way the pack's header row is ticked next, and since header checkboxes
        /// carry cb_Checked1, ticking an unticked header also ticks all its services. The second
        /// pass then clears each acQueue item whose label equals any mapping's DisableOption.
        /// </summary>
        private void LoadLicenses(List<LicenseItemMapping> selectedLicenses)
        {
            try
            {
                // acQueue is reassigned rather than appended. After the first pass it holds only
                // the services of the last pack whose mapping had Checked other than true, so the
                // second pass can only clear items from that pack.
                List<ComboBoxItem> acQueue = new List<ComboBoxItem>();
                foreach (LicenseItemMapping license in selectedLicenses)
                {
                    try
                    {
                        // Matches both the pack tag and the checkbox label. For example,
                        // LicensePack "org1" with DisableOption "SVC_A" ticks only the child
                        // tagged "org1" whose label is "SVC_A".
                        if (license.Checked == true)
                        {
                            IEnumerable<ComboBoxItem> myquery = licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == license.LicensePack && ((CheckBox)h.Content).Content.ToString() == license.DisableOption);
                            if (myquery.ToList().Count > 0)
                            {
                                foreach (ComboBoxItem item in myquery.ToList())
                                {
                                    ((CheckBox)item.Content).IsChecked = true;
                                }
                            }
                        }
                        else
                        {
                            // A mapping not marked Checked selects the whole pack. For example,
                            // pack "org1" with services "SVC_A" and "SVC_B" ticks both and keeps
                            // them in acQueue, so the second pass can clear the one named as
                            // disabled.
                            IEnumerable<ComboBoxItem> myquery = licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == license.LicensePack);
                            if (myquery.ToList().Count > 0)
                            {
                                acQueue = myquery.ToList();
                                foreach (ComboBoxItem item in myquery.ToList())
                                {
                                    ((CheckBox)item.Content).IsChecked = true;
                                }
                            }
                        }
                        // Header rows carry the pack name plus "|parent", so this finds the
                        // organisation header, and only the first match is ticked. Ticking it
                        // raises Checked, which runs cb_Checked1 for the header.
                        var myquery1 = licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == license.LicensePack + "|parent");
                        if (myquery1.ToList().Count > 0)
                        {
                            ((CheckBox)myquery1.ToList()[0].Content).IsChecked = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadLicenses_foreach", ex.Message);
                    }
                }

                //to uncheck the pack which is enabled for other users in an organization
                foreach (LicenseItemMapping license in selectedLicenses)
                {
                    try
                    {
                        // Runs only after every pack is ticked, so a header's cb_Checked1 cascade
                        // can't tick these items again. Clearing a service raises Unchecked, but
                        // cb_Unchecked1 acts only on header rows, so the header stays ticked.
                        var myquery = acQueue.Where(h => ((CheckBox)h.Content).Content.ToString() == license.DisableOption);
                        if (myquery.ToList().Count > 0)
                        {
                            foreach (ComboBoxItem item in myquery.ToList())
                            {
                                ((CheckBox)item.Content).IsChecked = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadLicenses", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadLicenses", ex.Message);
            }
        }
        //to load organization and its license info in combobox
        public void LoadOrgLicenseInCombo(List<MailSuite.Support.FetchLicense.OrganizationInformation> newOrgInfoColl)
        {
            try
            {
                // For each organisation, appends one bold header row and its qualifying services
                // to both licensePackCombo and licensesCombo, in the same order. Neither combo is
                // cleared first, so a second call adds another copy of every organisation. An
                // exception in one organisation or one service is logged and the loop moves on to
                // the next.
                foreach (MailSuite.Support.FetchLicense.OrganizationInformation orgInfo in newOrgInfoColl)
                {
                    try
                    {
                        ComboBoxItem cmbItem = new ComboBoxItem();
                        CheckBox cb = new CheckBox();
                        // Rows in licensePackCombo get the cb_Checked1/cb_Unchecked1 pair and rows
                        // in licensesCombo get cb_Checked/cb_Unchecked, so each handler pair only
                        // searches its own combo.
                        cb.Checked += new RoutedEventHandler(cb_Checked1);
                        cb.Unchecked += new RoutedEventHandler(cb_Unchecked1);
                        cb.Content = orgInfo.AccountId;
                        cb.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        cb.Background = Brushes.Transparent;
                        cb.FontWeight = FontWeights.Bold;
                        // The "|parent" suffix marks the organisation header, and services get the
                        // bare AccountId. The handlers move between the two forms by splitting on
                        // '|' or by appending the suffix.
                        cmbItem.Tag = string.Format("{0}|parent", orgInfo.AccountId);
                        cmbItem.Content = cb;
                        licensePackCombo.Items.Add(cmbItem);//get organization name and add in combobox


                        ComboBoxItem cmbItem1 = new ComboBoxItem();
                        CheckBox cb1 = new CheckBox();
                        cb1.Content = orgInfo.AccountId;
                        cb1.Checked += new RoutedEventHandler(cb_Checked);
                        cb1.Unchecked += new RoutedEventHandler(cb_Unchecked);
                        cb1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                        cb1.Background = Brushes.Transparent;
                        cmbItem1.Tag = string.Format("{0}|parent", orgInfo.AccountId);
                        cb1.FontWeight = FontWeights.Bold;
                        cmbItem1.Content = cb1;
                        // licensesCombo holds the same tree, but it is used to pick values for the
                        // "Assigned License Name" criterion rather than the license packs to
                        // assign.
                        licensesCombo.Items.Add(cmbItem1);
                        if (orgInfo.ServiceInformation.Count > 0)
                        {
                            foreach (MailSuite.Support.ServiceDetails ser in orgInfo.ServiceInformation)
                            {
                                try
                                {
                                    // A service gets a row only when its status is "success" in
                                    // any letter case and its TargetClass is not "tenant". A null
                                    // status or class throws on ToLower, which the inner catch
                                    // logs before moving to the next service.
                                    if (ser.ServiceStatus.ToLower() == "success" && ser.TargetClass.ToLower() != "tenant")
                                    {
                                        ComboBoxItem childcmbItem = new ComboBoxItem();
                                        // The 10-pixel left margin indents services under their
                                        // bold organisation row. Child entries in the attribute
                                        // list use the same indent.
                                        childcmbItem.Margin = new Thickness(10, 0, 0, 0);
                                        CheckBox childCb = new CheckBox();
                                        childCb.Content = ser.ServiceName;
                                        childCb.Checked += new RoutedEventHandler(cb_Checked1);
                                        childCb.Unchecked += new RoutedEventHandler(cb_Unchecked1);
                                        childcmbItem.Tag = string.Format("{0}", orgInfo.AccountId);
                                        childCb.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        childCb.Background = Brushes.Transparent;
                                        childcmbItem.Content = childCb;
                                        licensePackCombo.Items.Add(childcmbItem);//add child nodes in combobox
                                        //add child node in add user combobox
                                        ComboBoxItem childcmbItem1 = new ComboBoxItem();
                                        childcmbItem1.Margin = new Thickness(10, 0, 0, 0);
                                        CheckBox childCb1 = new CheckBox();
                                        childCb1.Content = ser.ServiceName;
                                        childCb1.Checked += new RoutedEventHandler(cb_Checked);
                                        childCb1.Unchecked += new RoutedEventHandler(cb_Unchecked);
                                        childcmbItem1.Tag = string.Format("{0}", orgInfo.AccountId);
                                        childCb1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        childCb1.Background = Brushes.Transparent;
                                        childcmbItem1.Content = childCb1;
                                        licensesCombo.Items.Add(childcmbItem1);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
            }
        }

        #region country code
        //load country names in combo
        private void GetcountryName()
        {
            try
            {

                // Adds each name from FetchLicense.CountryNames once, skipping names already in
                // the combo, so repeated Loaded events don't build duplicates. A failure on one
                // name is swallowed without logging and the loop continues.
                foreach (string country in MailSuite.Support.FetchLicense.CountryNames)
                {
                    try
                    {

                        if(!usageLocationCombo.Items.Contains(country))
                            usageLocationCombo.Items.Add(country);

                    }
                    catch (Exception)
                    {

                    }
                }
                // Defaults the text to the display name of the machine's current region. In edit
                // mode, LoadExistingProperties replaces it with the saved value afterwards.
                usageLocationCombo.Text = System.Globalization.RegionInfo.CurrentRegion.DisplayName.ToString();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "getcountryfullname", ex.Message);
            }
        }
        #endregion

        #region search item tick methods
        //to check whole program pack(will ticka admin enabled pack)
        void cb_Checked1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps a licensePackCombo organisation and its services in step. The sender's
                // ComboBoxItem is its logical parent because each CheckBox is set as the item's
                // Content. That item's Tag tells a header ("org1|parent") from a service ("org1").
                CheckBox cb = sender as CheckBox;
                ComboBoxItem cmb = cb.Parent as ComboBoxItem;
                // A header was ticked: split "org1|parent" on '|' and tick every item whose Tag is
                // exactly "org1", which is all of that organisation's services.
                if (cmb.Tag.ToString().Contains("parent"))
                {

                    string[] tagValue = cmb.Tag.ToString().Split(new char[] { '|' });

                    foreach (ComboBoxItem Item in licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == tagValue[0]).ToList())
                    {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                // The service's own cb_Checked1 is detached while it is ticked and
                                // reattached afterwards. Without that, ticking each service would
                                // run this handler for the service and reach back to the header.
                                c.Checked -= cb_Checked1;
                                c.IsChecked = true;
                                c.Checked += cb_Checked1;
                            }
                            else
                            {
                                c.Unchecked -= cb_Unchecked1;
                                c.IsChecked = false;
                                c.Unchecked += cb_Unchecked1;
                            }

                    }
                }
                else
                {
                    // A service was ticked: rebuild the header tag ("org1" becomes "org1|parent")
                    // and tick that header, so one ticked service also marks its organisation. If
                    // no header has that tag, nothing changes.
                    string opsoftTag = string.Format("{0}|parent", cmb.Tag.ToString());
                    foreach (ComboBoxItem Item in licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == opsoftTag).ToList())
                    {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                // Detaching cb_Checked1 from the header matters most here. If it
                                // ran, ticking the header would also tick every sibling service,
                                // not just the one the user chose.
                                c.Checked -= cb_Checked1;
                                c.IsChecked = true;
                                c.Checked += cb_Checked1;
                            }
                            else
                            {
                                c.Unchecked -= cb_Unchecked1;
                                c.IsChecked = false;
                                c.Unchecked += cb_Unchecked1;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked", ex.Message);
            }
        }

        //to check whole add user pack(will ticka admin enabled pack)
        void cb_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same grouping as cb_Checked1, but over licensesCombo. Ticking a header ticks all
                // its services and ticking a service ticks its header. This handler is detached
                // from each item during the change so it doesn't run again for that item.
                CheckBox cb = sender as CheckBox;
                ComboBoxItem cmb = cb.Parent as ComboBoxItem;
                if (cmb.Tag.ToString().Contains("parent"))
                {
                    string[] tagValue = cmb.Tag.ToString().Split(new char[] { '|' });
                    foreach (ComboBoxItem Item in licensesCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == tagValue[0]).ToList())
                    {
                        // Each item is handled in its own try, so a failing row is logged and the
                        // rest of the group is still updated.
                        try
                        {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                c.Checked -= cb_Checked;
                                c.IsChecked = true;
                                c.Checked += cb_Checked;
                            }
                            else
                            {
                                c.Unchecked -= cb_Unchecked;
                                c.IsChecked = false;
                                c.Unchecked += cb_Unchecked;
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
                        }
                    }
                }
                else
                {
                    // Service to header, e.g. Tag "org1" looks up "org1|parent". Detaching
                    // cb_Checked on the header keeps its siblings from being ticked along with it.
                    string opsoftTag = string.Format("{0}|parent", cmb.Tag.ToString());

                    foreach (ComboBoxItem Item in licensesCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == opsoftTag).ToList())
                    {
                        try
                        {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                c.Checked -= cb_Checked;
                                c.IsChecked = true;
                                c.Checked += cb_Checked;
                            }
                            else
                            {
                                c.Unchecked -= cb_Unchecked;
                                c.IsChecked = false;
                                c.Unchecked += cb_Unchecked;
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemChecked1", ex.Message);
            }
        }

        //to uncheck whole program pack when the organization is unchecked
        void cb_Unchecked1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing a header clears every service of that organisation in licensePackCombo.
                // Clearing a single service has no branch here, so its header stays ticked even
                // when none of its services remain ticked.
                CheckBox cb = sender as CheckBox;
                ComboBoxItem cmb = cb.Parent as ComboBoxItem;
                if (cmb.Tag.ToString().Contains("parent"))
                {
                    string[] tagValue = cmb.Tag.ToString().Split(new char[] { '|' });

                    foreach (ComboBoxItem Item in licensePackCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == tagValue[0]).ToList())
                    {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                c.Checked -= cb_Checked1;
                                c.IsChecked = true;
                                c.Checked -= cb_Checked1;
                            }
                            else
                            {
                                // cb_Unchecked1 is taken off the service before it is cleared, so
                                // the change doesn't run this handler for the service.
                                c.Unchecked -= cb_Unchecked1;
                                c.IsChecked = false;
                                c.Unchecked -= cb_Unchecked1;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked", ex.Message);
            }
        }

        //to uncheck whole add user pack.if an admin enabled pack is unchecked then corresponding pack name in add user tag also we have to uncheck it
        void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Counterpart of cb_Unchecked1 for licensesCombo. Clearing an organisation header
                // clears all its services there; clearing one service leaves the header as it is.
                CheckBox cb = sender as CheckBox;
                ComboBoxItem cmb = cb.Parent as ComboBoxItem;
                if (cmb.Tag.ToString().Contains("parent"))
                {
                    string[] tagValue = cmb.Tag.ToString().Split(new char[] { '|' });

                    foreach (ComboBoxItem Item in licensesCombo.Items.Cast<ComboBoxItem>().Where(h => h.Tag.ToString() == tagValue[0]).ToList())
                    {
                        try
                        {
                            CheckBox c = Item.Content as CheckBox;
                            if (cb.IsChecked == true)
                            {
                                c.Checked -= cb_Checked;
                                c.IsChecked = true;
                                c.Checked -= cb_Checked;
                            }
                            else
                            {
                                // The service's cb_Unchecked is detached before clearing, so this
                                // handler isn't entered again for every service in the group.
                                c.Unchecked -= cb_Unchecked;
                                c.IsChecked = false;
                                c.Unchecked -= cb_Unchecked;
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked1", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "ItemNotChecked", ex.Message);
            }
        }
#endregion

        //load all attributes in combobox
        public void LoadAttributes(bool isAdvanced)
        {
            // The order of these calls fixes the indices drpAttName_SelectionChanged relies on.
            // Bold headers sit at 0 (License), 3 (Personal Information), 10 (Location), 15 (Date),
            // 18 (Member Of) and 20 (Custom). The attributes sit between them, and Custom
            // Attribute 1 to 15 occupy 21 to 35. Inserting or moving an entry shifts every later
            // index and changes which conditions each attribute gets. Items are appended, so a
            // second call doubles the list, and the index ranges then fit only the first copy.
            try
            {
                // load attributes
                LoadComboboxItem("License", true);
                LoadComboboxItem("Is Licensed", false);
                LoadComboboxItem("Assigned License Name", false);
                LoadComboboxItem("Personal Information", true);
                LoadComboboxItem("Display Name", false);
                LoadComboboxItem("First Name", false);
                LoadComboboxItem("Last Name", false);
                LoadComboboxItem("E-mail Address", false);
                LoadComboboxItem("Department", false);
                LoadComboboxItem("Title", false);
                LoadComboboxItem("Location", true);
                LoadComboboxItem("Usage Location", false);
                LoadComboboxItem("Country", false);
                LoadComboboxItem("State", false);
                LoadComboboxItem("City", false);
                LoadComboboxItem("Date", true);
                LoadComboboxItem("Created Date", false);
                LoadComboboxItem("Last Password Change", false);
                LoadComboboxItem("Member Of", true);
                LoadComboboxItem("Group Name", false);
                LoadComboboxItem("Custom", true);

                LoadComboboxItem("Custom Attribute 1", false);
                LoadComboboxItem("Custom Attribute 2", false);
                LoadComboboxItem("Custom Attribute 3", false);
                LoadComboboxItem("Custom Attribute 4", false);
                LoadComboboxItem("Custom Attribute 5", false);
                LoadComboboxItem("Custom Attribute 6", false);
                LoadComboboxItem("Custom Attribute 7", false);
                LoadComboboxItem("Custom Attribute 8", false);
                LoadComboboxItem("Custom Attribute 9", false);
                LoadComboboxItem("Custom Attribute 10", false);
                LoadComboboxItem("Custom Attribute 11", false);
                LoadComboboxItem("Custom Attribute 12", false);
                LoadComboboxItem("Custom Attribute 13", false);
                LoadComboboxItem("Custom Attribute 14", false);
                LoadComboboxItem("Custom Attribute 15", false);
                // Selects index 0, the License header, before the placeholder text is written.
                // valueHint stays hidden until an attribute that takes a typed value is chosen.
                attributeNameCombo.SelectedIndex = 0;
                attributeNameCombo.Text = "Select attribute name";
                valueHint.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "loadattributes", ex.Message);
            }

        }

        //to load combobox item with tag
        private void LoadComboboxItem(string comboItem, bool isbold)
        {
            try
            {
                // Bold items are group headers and get no margin. Normal items get a 10-pixel left
                // indent so they read as members of the header above them.
                if (isbold)
                {
                    ComboBoxItem cmbItem = new ComboBoxItem();
                    cmbItem.Content = comboItem;
                    cmbItem.FontWeight = FontWeights.Bold;

                    attributeNameCombo.Items.Add(cmbItem);
                }
                else
                {
                    ComboBoxItem cmbItem = new ComboBoxItem();
                    cmbItem.Content = comboItem;
                    cmbItem.Margin = new Thickness(10, 0, 0, 0);
                    attributeNameCombo.Items.Add(cmbItem);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "LoadComboboxItem", ex.Message);
            }
        }
        #region drpAttribute_selectionchanged
        //load condition based on attribute name and change in value text box tag for other attributes
        private void drpAttName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Resets the value inputs first: the date picker is hidden and disabled,
                // valueCombo and conditionCombo are emptied, and the yes/no panel and license list
                // are hidden. Each branch below then shows only the input its attribute needs.
                datePicker.Visibility = Visibility.Collapsed;//to set hidden datepicker
                valueCombo.Items.Clear();
                datePicker.IsEnabled = false;//to set enable false of date picker
                equalsPanel.Visibility = Visibility.Collapsed;
                licensesCombo.Visibility = Visibility.Collapsed;
                conditionCombo.Items.Clear();
                // There are three condition sets: equal and not equal for text attributes, equal
                // only for license names, and ten date phrases. Date positions 0 to 6 are relative
                // ranges and 7 to 9 take a picked date. drpDateConditions_SelectedIndexChanged and
                // btnAdd_Click both depend on that split.
                string[] stingCondition = new string[] { "is equal to", "is not equal to" };
                string[] stingCondition1 = new string[] { "is equal to" };
                string[] stingCondition2 = new string[] { "is yesterday", "is today", "is in the last 7 days", "is in last Week", "is in this Week", "is in last Month", "is in this Month", "is on", "is on or after", "is on or before" };
                //Personal information and location
                if (attributeNameCombo.SelectedIndex >= 3 && attributeNameCombo.SelectedIndex <= 14)
                {
                    // Indices 3 to 14 span the Personal Information and Location groups, headers
                    // included, and all of them are compared as free text.
                    LoadConditionsinCombo(stingCondition);//load conditions based on attributes
                    valueCombo.Visibility = Visibility.Visible;
                    valueHint.Visibility = Visibility.Visible;
                }
                //Date - created, last password change
                else if (attributeNameCombo.SelectedIndex >= 15 && attributeNameCombo.SelectedIndex <= 17)
                {
                    // Indices 15 to 17 are the Date header, Created Date and Last Password Change.
                    // The picker starts at today's date and stays disabled until a condition that
                    // takes a date is chosen.
                    LoadConditionsinCombo(stingCondition2);
                    datePicker.SelectedDate = DateTime.Now;// this is used to get current date
                    datePicker.Visibility = Visibility.Visible;
                    valueCombo.Visibility = Visibility.Collapsed;
                    valueHint.Visibility = Visibility.Collapsed;
                }
                //Member of - group name
                else if (attributeNameCombo.SelectedIndex >= 18 && attributeNameCombo.SelectedIndex <= 20)
                {
                    // Indices 18 to 20 cover the Member Of header, Group Name and the Custom
                    // header, all of which get the text conditions.
                    LoadConditionsinCombo(stingCondition);
                    valueCombo.Visibility = Visibility.Visible;
                    valueHint.Visibility = Visibility.Visible;
                }
                //License - is licensed
                else if (attributeNameCombo.SelectedIndex >= 0 && attributeNameCombo.SelectedIndex <= 1)
                {
                    // Is Licensed (index 1) gets the single condition "equals" and the yes/no
                    // radios instead of a typed value. Index 0 is the License header, which is
                    // moved past below.
                    if (attributeNameCombo.SelectedIndex == 1)
                    {
                        conditionCombo.Items.Add("equals");
                        //yes / no options visible
                        equalsPanel.Visibility = Visibility.Visible;
                        valueCombo.Visibility = Visibility.Collapsed;
                        valueHint.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        LoadConditionsinCombo(stingCondition);
                        valueCombo.Visibility = Visibility.Visible;
                        valueHint.Visibility = Visibility.Visible;
                    }
                }
                //assigned license name
                else if (attributeNameCombo.SelectedIndex == 2)
                {
                    // Assigned License Name shows licensesCombo instead of a value box, so its
                    // value comes from the ticked services rather than from typed text.
                    LoadConditionsinCombo(stingCondition1);
                    licensesCombo.Visibility = Visibility.Visible;
                    valueCombo.Visibility = Visibility.Collapsed;
                    valueHint.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Everything past index 20, which is Custom Attribute 1 to 15, uses the text
                    // conditions.
                    LoadConditionsinCombo(stingCondition);
                    valueCombo.Visibility = Visibility.Visible;
                    valueHint.Visibility = Visibility.Visible;
                }
                // Preselects the first condition so Add has a condition even if the user never
                // opens the condition list.
                if (conditionCombo.Items.Count > 0)
                {
                    conditionCombo.SelectedIndex = 0;
                }
                try
                {
                    // Header indices 0, 3, 10, 15, 18 and 20 can't stay selected; the selection
                    // moves one down to the first attribute under that header. For example,
                    // choosing Date (15) lands on Created Date (16). Setting SelectedIndex raises
                    // SelectionChanged again, so the conditions and inputs are rebuilt for that
                    // attribute rather than left as set for the header.
                    if (attributeNameCombo.SelectedIndex == 0 || attributeNameCombo.SelectedIndex == 3 || attributeNameCombo.SelectedIndex == 10 || attributeNameCombo.SelectedIndex == 15 || attributeNameCombo.SelectedIndex == 18 || attributeNameCombo.SelectedIndex == 20)
                    {
                        attributeNameCombo.SelectedIndex = attributeNameCombo.SelectedIndex + 1;
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "drpAttName_SelectedIndexChanged", ex.Message);
                }
                //to avoid empty criteria add
                attributeNameCombo.Text = attributeNameCombo.Text.Trim();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "drpAttName_SelectionChanged", ex.Message);
            }
        }

        //load condition based on attribute selection
        private void LoadConditionsinCombo(string[] stingCondition)
        {
            try
            {
                // Appends without clearing. drpAttName_SelectionChanged clears conditionCombo
                // before each call, so two calls in one pass would list every condition twice.
                foreach (string condition in stingCondition)
                {
                    conditionCombo.Items.Add(condition);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "loadConditionsinCombo", ex.Message);
            }
        }
        #endregion

        //to enable datepicker dt.Value
        private void drpDateConditions_SelectedIndexChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // An index above 6 means "is on", "is on or after" or "is on or before", the only
                // date conditions that need a picked date. The relative ones at 0 to 6 leave the
                // picker disabled. Text attributes have at most two conditions, so their indices
                // never pass 6.
                datePicker.IsEnabled = false;
                if (conditionCombo.SelectedIndex > 6)
                {
                    datePicker.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpDateConditions_SelectedIndexChanged", ex.Message);
            }
        }

        private void drpAttName_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Clears the attribute placeholder on click so the user starts typing into an empty box.
        /// Any other text, including a real attribute name, is left as it is.
        /// </summary>
        private void drpAttName_MouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (attributeNameCombo.Text == "Select attribute name")
                {
                    attributeNameCombo.Text = "";
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpAttName_MouseClick", ex.Message);
            }
        }
        #region add btn
        //working for mapping items when we click add button - tag will be used to avoid duplicate entry
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Turns the current attribute, condition and value inputs into one or more
            // SearchCondition rows. The branch is chosen by the condition text and by which value
            // input is visible: a typed value, ticked license services, the yes/no radios, or a
            // date phrase. Each new row's Tag is compared with every listed row first, and a
            // matching Tag means the row is silently not added.
            try
            {
                if (attributeNameCombo.Text.Trim() != "Select attribute name" || attributeNameCombo.Text.Trim() == "")// to avoid empty data in grid
                {
                    SearchCondition searchCriteria = new SearchCondition();//to add item in list view - these items will be used in main window to map criteria in xml
                    searchCriteria.property = attributeNameCombo.Text.Trim();
                    // Each row gets its own fresh ComboBoxObjects list built from
                    // FetchLicense.orgInfoColl, so changes to one row's license data don't reach
                    // another row's list.
                    searchCriteria.ComboBoxData = LoadLicenses();

                    //these properties only work with condition - is equals and is not equal to
                    if (conditionCombo.Text == "is equal to" || conditionCombo.Text == "is not equal to")
                    {
                        searchCriteria.condition = conditionCombo.Text;
                        // A typed value is expected only when neither the yes/no panel nor the
                        // license list is shown. The two branches after this one handle those
                        // inputs.
                        if (equalsPanel.Visibility == Visibility.Collapsed && licensesCombo.Visibility != Visibility.Visible)
                        {
                            // Rejects an empty value and the value placeholder text. Either one
                            // shows a warning and adds nothing.
                            if (valueCombo.Text.Trim() != "" && valueCombo.Text.Trim() != "Select or enter value")
                            {
                                searchCriteria.value = valueCombo.Text.Trim();
                                //tag will be used to avoid duplicate entry in xml and search results if user adds duplicate entry in main window
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, valueCombo.Text.Trim());
                                // Tag comparison is exact and case-sensitive, so "Sales" and
                                // "sales" under the same attribute and condition become two
                                // separate rows.
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag == (searchCriteria.Tag)).ToList().Count == 0)
                                {
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Value cannot be empty", "Search Value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        else if (licensesCombo.Visibility == Visibility.Visible)
                        {
                            // Adds one row per ticked service. Headers are skipped even when
                            // ticked, so ticking an organisation adds its services through the
                            // cb_Checked cascade rather than one row for the organisation. A new
                            // SearchCondition is built on each pass so every row is its own
                            // object.
                            foreach (ComboBoxItem item in licensesCombo.Items)
                            {
                                searchCriteria = new SearchCondition();
                                searchCriteria.property = attributeNameCombo.Text.Trim();
                                searchCriteria.condition = conditionCombo.Text;
                                searchCriteria.ComboBoxData = LoadLicenses();
                                CheckBox childCb1 = item.Content as CheckBox;
                                if ((childCb1.IsChecked == true) && (!item.Tag.ToString().Contains("parent")))
                                {
                                    // The value joins account and service with '-', so Tag "org1"
                                    // and service "SVC_A" give "org1-SVC_A".
                                    searchCriteria.value = string.Format("{0}-{1}", item.Tag.ToString(), childCb1.Content.ToString());
                                    // This Tag uses the same value, so the same service name under
                                    // two organisations gives two separate rows.
                                    searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, searchCriteria.value);
                                    if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag == (searchCriteria.Tag)).ToList().Count == 0)
                                    {
                                        conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                    }
                                }
                            }
                        }
                        //this part of the code is used t set add user value as yes / no
                        else
                        {
                            // The radios map to the literal values "Yes" and "No". Anything other
                            // than a ticked yes radio, including neither radio ticked, stores
                            // "No".
                            if (yesRadio.IsChecked == true)
                            {
                                searchCriteria.value = "Yes";
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, "Yes");
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag == (searchCriteria.Tag)).ToList().Count == 0)
                                {
                                    ListViewItem d = new ListViewItem();
                                    d.DataContext = searchCriteria;
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                            }
                            else
                            {
                                searchCriteria.value = "No";
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, "No");
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag == (searchCriteria.Tag)).ToList().Count == 0)
                                {
                                    ListViewItem d = new ListViewItem();
                                    d.DataContext = searchCriteria;
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other condition text comes from the date list, so the position in
                        // conditionCombo decides the shape of the stored value.
                        switch (conditionCombo.SelectedIndex)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                // Relative ranges are stored as the condition "is" plus the phrase
                                // with "is " removed, and the picker's date is ignored. For
                                // example, "is in last Month" on Created Date gives value "in last
                                // Month" and Tag "Created Dateisin last Month".
                                searchCriteria.condition = "is";
                                searchCriteria.value = conditionCombo.Text.Replace("is ", "");
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), "is", conditionCombo.Text.Replace("is ", ""));
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag.ToString() == (searchCriteria.Tag.ToString())).ToList().Count == 0)
                                {
                                    ListViewItem d = new ListViewItem();
                                    d.DataContext = searchCriteria;
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                                break;
                            case 7:
                            case 8:
                                searchCriteria.condition = conditionCombo.Text;
                                // "Is on" and "is on or after" store the picked date as text in
                                // the current culture's format. The same text goes into the Tag,
                                // so picking the same day twice is caught as a duplicate.
                                searchCriteria.value = datePicker.SelectedDate.ToString();
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, datePicker.SelectedDate.ToString());
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag.ToString() == (searchCriteria.Tag.ToString())).ToList().Count == 0)
                                {
                                    ListViewItem d = new ListViewItem();
                                    d.DataContext = searchCriteria;
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                                break;
                            case 9:
                                searchCriteria.condition = conditionCombo.Text;
                                DateTime dt;
                                // "Is on or before" extends the picked day to its last second so
                                // the whole day counts: a picked 00:00:00 becomes 23:59:59 on the
                                // same day. The Tag keeps the unshifted date, so it still matches
                                // the day the user picked. With no date picked, the nullable
                                // converts to an empty string, Parse throws, and the outer catch
                                // logs it without adding a row.
                                dt = DateTime.Parse(datePicker.SelectedDate.ToString()).AddHours(23).AddMinutes(59).AddSeconds(59);
                                searchCriteria.value = dt.ToString();
                                searchCriteria.Tag = string.Format("{0}{1}{2}", attributeNameCombo.Text.Trim(), conditionCombo.Text, datePicker.SelectedDate.ToString());
                                if (conditionsList.Items.Cast<SearchCondition>().Where(h => h.Tag.ToString() == (searchCriteria.Tag.ToString())).ToList().Count == 0)
                                {
                                    ListViewItem d = new ListViewItem();
                                    d.DataContext = searchCriteria;
                                    conditionsList.Items.Add(searchCriteria);// add new criteria in listview
                                }
                                break;
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Select or enter an attribute name", "Search Value", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "btnAdd_Click", ex.Message);
            }
        }

        //to load  license and its sub items - organization and its pack details
        List<ComboBoxObjects> LoadLicenses()
        {
            // Builds a data-only copy of the license tree rather than controls. Each organisation
            // in FetchLicense.orgInfoColl gives an unselected, bold, unindented header tagged
            // "AccountId|parent". It is followed by each successful non-tenant service as a
            // normal-weight entry with margin "10,0,0,0", tagged with the AccountId. Any failure
            // is logged, and the list built so far is still returned, never null.
            List<ComboBoxObjects> customChkCmbItems = new List<ComboBoxObjects>();
            try
            {
                try
                {
                    foreach (MailSuite.Support.FetchLicense.OrganizationInformation orgInfo in MailSuite.Support.FetchLicense.orgInfoColl)
                    {
                        try
                        {
                            ComboBoxObjects ChkCmbtem1 = new ComboBoxObjects();
                            ChkCmbtem1.IsSelected = false;
                            ChkCmbtem1.font = "Bold";
                            ChkCmbtem1.margin = "0,0,0,0";
                            ChkCmbtem1.CheckText = orgInfo.AccountId;
                            ChkCmbtem1.Tag = string.Format("{0}|parent", orgInfo.AccountId) ;
                            customChkCmbItems.Add(ChkCmbtem1);
                            if (orgInfo.ServiceInformation.Count > 0)
                            {
                                foreach (MailSuite.Support.ServiceDetails ser in orgInfo.ServiceInformation)
                                {
                                    try
                                    {
                                        // Uses the same status and target-class filter as
                                        // LoadOrgLicenseInCombo, so both trees list the same
                                        // services for a given organisation.
                                        if (ser.ServiceStatus.ToLower() == "success" && ser.TargetClass.ToLower() != "tenant")
                                        {
                                            ComboBoxObjects ChkCmbtem2 = new ComboBoxObjects();
                                            ChkCmbtem2.IsSelected = false;
                                            ChkCmbtem2.font = "Normal";
                                            ChkCmbtem2.margin = "10,0,0,0";
                                            ChkCmbtem2.CheckText = ser.ServiceName;
                                            ChkCmbtem2.Tag = string.Format("{0}", orgInfo.AccountId);
                                            customChkCmbItems.Add(ChkCmbtem2);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadOrgLicenseInCombo", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "LoadLicenses", ex.Message);
            }
            return customChkCmbItems;
        }

        /// <summary>
        /// One row of conditionsList. property, condition and value hold the criterion as shown in
        /// the grid. Tag is the attribute, condition and value joined without separators and is
        /// used for duplicate checks. ComboBoxData carries that row's license tree and stays null
        /// for rows restored by LoadSearchAttributes.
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
        /// An entry of the license tree returned by the parameterless LoadLicenses. IsSelected is
        /// the tick state and CheckText the label. margin and font give the indent and weight as
        /// text. Tag is either "AccountId|parent" or "AccountId", the same grouping key the combos
        /// use.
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
        #region remove btn

        //to remove selected item in grid
        private void btnRemove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // SelectedItems is copied to a list first, because removing an item from Items
                // also removes it from SelectedItems, and changing that collection while looping
                // over it would throw. A selected row that isn't a SearchCondition makes Cast
                // throw, which is logged and removes nothing.
                foreach (SearchCondition searchCriteria in conditionsList.SelectedItems.Cast<SearchCondition>().ToList())
                {
                    conditionsList.Items.Remove(searchCriteria);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "btnRemove_Click", ex.Message);
            }
        }
        #endregion
        #region control enable / disable
        //to enable controls so that user can proceed in main window
        public void EnableControls()
        {
            try
            {
                // Disables the whole page, then shows controlsPanel and enableLabel and marks them
                // enabled. DisbleControls hides both again and re-enables the page.
                this.IsEnabled = false;
                controlsPanel.IsEnabled = true;
                enableLabel.IsEnabled = true;
                controlsPanel.Visibility = Visibility.Visible;
                enableLabel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "EnableControls", ex.Message);
            }
        }

        //to disbale main window controls
        public void DisbleControls()
        {
            try
            {
                controlsPanel.Visibility = Visibility.Collapsed;
                enableLabel.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "DisbleControls", ex.Message);
            }
        }
        #endregion
        #region chkAdvanced
        //to enable advanced option only
        private void chkAdvanced_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // When ticked, drops the column at position 3 of conditionsGridView and shows the
                // AND/OR rule radios, their labels and licensePackCombo. When cleared, appends a
                // 230-wide "Licenses" column built from the comboBoxTemplate resource and hides
                // those controls. The ticked branch removes by position, so it relies on the
                // Licenses column being fourth; with fewer than four columns, RemoveAt throws and
                // the catch logs it.
                if (advancedCheck.IsChecked == true)
                {
                    conditionsGridView.Columns.RemoveAt(3);
                    ruleLabel.Visibility = Visibility.Visible;
                    licensesLabel.Visibility = Visibility.Visible;

                    andRadio.Visibility = Visibility.Visible;
                    orRadio.Visibility = Visibility.Visible;
                    licensePackCombo.Visibility = Visibility.Visible;
                }
                else
                {
                    // FindResource searches this page and then up the resource tree, and throws if
                    // comboBoxTemplate isn't found. The catch logs that before any column is added
                    // or any control is hidden.
                    DataTemplate adquecolumn = this.FindResource("comboBoxTemplate") as DataTemplate;
                    GridViewColumn cmbLic = new GridViewColumn();
                    cmbLic.Header = "Licenses";
                    cmbLic.Width = 230;
                    cmbLic.CellTemplate = adquecolumn;
                    conditionsGridView.Columns.Add(cmbLic);
                    ruleLabel.Visibility = Visibility.Collapsed;
                    licensesLabel.Visibility = Visibility.Collapsed;

                    andRadio.Visibility = Visibility.Collapsed;
                    orRadio.Visibility = Visibility.Collapsed;
                    licensePackCombo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "chkAdvanced_Checked", ex.Message);
            }
        }

        private void chkAdvanced_Checked1(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        #endregion

        #region dtpDate keypress
        /// <summary>
        /// Clears the value placeholder on click so typed text doesn't end up appended to it.
        /// btnAdd_Click also rejects the placeholder if it is still there.
        /// </summary>
        private void drpAttValue_MouseDownup(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (valueCombo.Text == "Select or enter value")
                {
                    valueCombo.Text = "";
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managerbyrule", "drpAttName_MouseClick", ex.Message);
            }
        }
        #endregion

        #region comment function
        //this function is used to load license,exisiting values in combobox
        private void hyp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A FetchUsers dialog is created on every click but shown only when the shared
                // cache FetchUsers.userInfoColl is empty. ShowDialog blocks until the dialog
                // closes, so any filling of the cache happens before loadExistingPropNames reads
                // it. If the cache is still empty, valueCombo just ends up cleared.
                MailSuite.Support.FetchUsers frmUsers = new MailSuite.Support.FetchUsers();
                if (MailSuite.Support.FetchUsers.userInfoColl.Count == 0)
                {
                    frmUsers.ShowDialog();
                }
                loadExistingPropNames();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "HypLink_Click", ex.Message);
            }

        }
        //to load existing values in attribute value based on attribute name
        void loadExistingPropNames()
        {
            try
            {
                // Fills valueCombo with the distinct, non-empty values the cached users hold for
                // the attribute named in attributeNameCombo. A user whose field is null throws on
                // ToString; that is logged and the user is skipped.
                List<string> drpSource = new List<string>();
                valueCombo.Items.Clear();
                // Matches the displayed text exactly, not the index, so renaming an entry in
                // LoadAttributes needs the same change here. Headers, the date attributes, Is
                // Licensed and Assigned License Name have no case and leave valueCombo empty.
                switch (attributeNameCombo.Text)
                {
                    case "Display Name":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                // Empty strings are filtered out so the drop-down gets no blank
                                // entries. The same check repeats in every case below.
                                if (userInfo.DisplayName.ToString() != "")
                                {
                                    drpSource.Add(userInfo.DisplayName.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "First Name":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.FirstName.ToString() != "")
                                {
                                    drpSource.Add(userInfo.FirstName.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Last Name":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.LastName.ToString() != "")
                                {
                                    drpSource.Add(userInfo.LastName.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "E-mail Address":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.EmailAddress.ToString() != "")
                                {
                                    drpSource.Add(userInfo.EmailAddress.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Department":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.Department.ToString() != "")
                                {
                                    drpSource.Add(userInfo.Department.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Title":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.Title.ToString() != "")
                                {
                                    drpSource.Add(userInfo.Title.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Usage Location":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.UsageLocation.ToString() != "")
                                {
                                    drpSource.Add(userInfo.UsageLocation.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Country":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.Country.ToString() != "")
                                {
                                    drpSource.Add(userInfo.Country.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "State":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.State.ToString() != "")
                                {
                                    drpSource.Add(userInfo.State.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "City":
                        foreach (MailSuite.Support.UsersInformation userInfo in MailSuite.Support.FetchUsers.userInfoColl)
                        {
                            try
                            {
                                if (userInfo.City.ToString() != "")
                                {
                                    drpSource.Add(userInfo.City.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Group Name":
                        // Group names come from a flat string list, FetchUsers.GroupNames, rather
                        // than from the per-user records.
                        foreach (string userInfo in MailSuite.Support.FetchUsers.GroupNames)
                        {
                            try
                            {
                                if (userInfo != "")
                                {
                                    drpSource.Add(userInfo);

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 1":
                        // Custom attributes come from FetchUsers.customAttColl, a separate
                        // collection from userInfoColl, whose entries expose CustomAttributes1 to
                        // CustomAttributes15.
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes1.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes1.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 2":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes2.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes2.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 3":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes3.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes3.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 4":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes4.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes4.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 5":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes5.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes5.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 6":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes6.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes6.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 7":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes7.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes7.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 8":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes8.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes8.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 9":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes9.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes9.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 10":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes10.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes10.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 11":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes11.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes11.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 12":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes12.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes12.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 13":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes13.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes13.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 14":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes14.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes14.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                    case "Custom Attribute 15":
                        foreach (MailSuite.Support.CustomAttributeInformation userInfo in MailSuite.Support.FetchUsers.customAttColl)
                        {
                            try
                            {
                                if (userInfo.CustomAttributes15.ToString() != "")
                                {
                                    drpSource.Add(userInfo.CustomAttributes15.ToString());

                                }
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                            }
                        }
                        break;
                }
                try
                {
                    // Distinct removes exact duplicates, keeping the first occurrence of each
                    // value in the order the users were read. Values that differ only in case stay
                    // separate: Department values "Sales", "sales", "Sales" give two entries,
                    // "Sales" then "sales".
                    drpSource = drpSource.Distinct().ToList();
                    foreach (string collection in drpSource)
                    {
                        try
                        {
                            valueCombo.Items.Add(collection);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "LoadExistingProperties", ex.Message);
            }
        }
        #endregion
    }
}
#endregion
