/*
 * Filters mail groups by attribute conditions and drives the exclude-groups controls of the group
 * picker window, alongside a few PowerShell lookups and a settings-file lookup.
 * GetGroupsForAttributes copies rows of a DataTable into the shared attributeGroups list.
 * GetAdvancedGroupAttributes then filters that list with each condition from
 * GroupAttributes.GroupitemmappingList and joins the results by the ANDCondition or ORCondition
 * fields, and AddFilteredGroupstoListview pushes what is left to the list view through the
 * Dispatcher. GetDateRange turns date phrases into a "start to end" string that the date
 * conditions parse back in the current culture. The exclusion radio buttons and
 * btnExclGroupAttributes_Click reset the list, set the AND/OR flags and start loading, and
 * GroupsLoaded re-enables the controls at the end of a load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.Logging;
using System.Linq;
using MailSuite.Support;
using System.Xml.Linq;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using GroupsInformation = IxneVio.GroupsInformation;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupPickerDialog.xaml
    /// </summary>
    public partial class GroupPickerDialog : Window
    {
        #region PowershellCommands
        /// <summary>
        /// Runs Get-User for one identity on the caller's runspace and reads WhenCreated from the
        /// results. If several objects come back, the last one wins. When nothing comes back or the
        /// call throws, the method returns the DateTime.Now taken at its start, so callers cannot
        /// tell a real date from a failed lookup.
        /// </summary>
        private DateTime GetUserCreationDate(object userPrincipal, Runspace runspace)
        {
            DateTime userCreatedDate = DateTime.Now;
            try
            {
                Command command = new Command("Get-User");
                command.Parameters.Add("Identity", userPrincipal);
                command.Parameters.Add("-ResultSize", "unlimited");
                Pipeline pipeLine = runspace.CreatePipeline();
                pipeLine.Commands.Add(command);
                foreach (PSObject psObject in pipeLine.Invoke())
                {
                    userCreatedDate = Convert.ToDateTime(psObject.Properties["WhenCreated"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return userCreatedDate;
        }

        /// <summary>
        /// Follows the same pattern as GetUserCreationDate, using Get-MailboxStatistics and its
        /// LastLogOnTime property: the last result wins, and the DateTime.Now from the start of the
        /// call is returned when there is no result or the pipeline throws. Convert.ToDateTime
        /// turns a null property value into DateTime.MinValue rather than throwing.
        /// </summary>
        private DateTime GetMailboxLastActivity(object userPrincipal, Runspace runspace)
        {
            DateTime lastLogonTime = DateTime.Now;
            try
            {
                Command command = new Command("Get-MailboxStatistics");
                command.Parameters.Add("Identity", userPrincipal);
                Pipeline pipeLine = runspace.CreatePipeline();
                pipeLine.Commands.Add(command);
                foreach (PSObject psObject in pipeLine.Invoke())
                {
                    lastLogonTime = Convert.ToDateTime(psObject.Properties["LastLogOnTime"].Value, CultureInfo.CurrentCulture);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
            }
            return lastLogonTime;
        }

        /// <summary>
        /// Finds the two-letter ISO region code whose RegionInfo.EnglishName equals countryName
        /// exactly, case sensitive. It scans specific and installed cultures and stops at the first
        /// match, and returns string.Empty when no culture matches.
        /// </summary>
        private string GetCountryCode(string countryName)
        {
            string countryCode = string.Empty;
            try
            {
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // RegionInfo can throw for some LCIDs, so each culture has its own try
                        // block. A failure is logged and the scan moves on to the next culture
                        // instead of ending.
                        RegionInfo ri = new RegionInfo(culture.LCID);
                        if (ri.EnglishName == countryName)
                        {
                            countryCode = ri.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryCode", ex.Message);
            }
            return countryCode;
        }
        #endregion

        #region Group Filter
        /// <summary>
        /// Turns a date phrase into either one date string or a "start to end" string, with each
        /// date written by DateTime.ToString() in the current culture; GetAdvancedGroupAttributes
        /// parses these strings back the same way. Matching ignores case through ToLower. Any other
        /// text, such as a date typed by the user, is returned unchanged.
        /// </summary>
        public string GetDateRange(string value)
        {
            string dateRange = string.Empty;
            switch (value.ToLower())
            {
                case "yesterday":
                    {
                        DateTime yesterday = DateTime.Now.AddDays(-1).Date;
                        dateRange = yesterday.ToString();
                        break;
                    }
                case "today":
                    {
                        DateTime today = DateTime.Now.Date;
                        dateRange = today.ToString();
                        break;
                    }
                case "in the last 7 days":
                    {
                        // AddDays(-6) plus today gives seven calendar days in all. Only the dates
                        // are written, so the time of day is dropped from both ends.
                        DateTime startDate = DateTime.Now.AddDays(-6);

                        dateRange = string.Format("{0} to {1}", startDate.Date.ToString(), DateTime.Now.Date.ToString());
                        break;
                    }
                case "last week":
                    {
                        DayOfWeek firstDayOfWeek = DayOfWeek.Sunday; // Set this to another value if you use a different first day of the week.
                        DateTime today = DateTime.Today;
                        DateTime position = today;

                        // Steps back one day at a time to the most recent Sunday, which is today
                        // itself on a Sunday. Example: on a Wednesday it moves back three days,
                        // and last week then runs from the Sunday seven days before that Sunday to
                        // the Saturday just before it.
                        while (position.DayOfWeek != firstDayOfWeek)
                        {
                            position = position.AddDays(-1);
                        }
                        DateTime lastweekStartdate = position.AddDays(-7);
                        DateTime lastweekEnddate = position.AddDays(-1);
                        dateRange = string.Format("{0} to {1}", lastweekStartdate.ToString(), lastweekEnddate.ToString());
                        break;
                    }
                case "this week":
                    {
                        DayOfWeek firstDayOfWeek = DayOfWeek.Sunday; // Set this to another value if you use a different first day of the week.
                        DateTime today = DateTime.Today;
                        DateTime position = today;
                        // Uses the same walk back to Sunday. This week runs from that Sunday to
                        // the Saturday six days later, which can lie in the future.
                        while (position.DayOfWeek != firstDayOfWeek)
                        {
                            position = position.AddDays(-1);
                        }
                        DateTime thisweekStartdate = position;
                        DateTime thisweekEnddate = thisweekStartdate.AddDays(6);
                        dateRange = string.Format("{0} to {1}", thisweekStartdate.ToString(), thisweekEnddate.ToString());
                        break;
                    }
                case "last month":
                    {
                        // AddMonths(-1) handles the change of year: in January it yields December
                        // of the previous year. DaysInMonth gives a last day of 28 to 31, leap
                        // years included.
                        DateTime lastMonth = DateTime.Now.AddMonths(-1);
                        DateTime FirstDayOflastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                        DateTime LastDayOflastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                        dateRange = string.Format("{0} to {1}", FirstDayOflastMonth.Date.ToString(), LastDayOflastMonth.Date.ToString());
                        break;
                    }
                case "this month":
                    {
                        DateTime FirstDayOflastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime LastDayOflastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        dateRange = string.Format("{0} to {1}", FirstDayOflastMonth.Date.ToString(), LastDayOflastMonth.Date.ToString());
                        break;
                    }
                default:
                    dateRange = value;
                    break;
            }

            return dateRange;
        }

        /// <summary>
        /// Builds GroupsInformation objects from the table by column position: 0 display name, 1
        /// e-mail address, 3 alias, 4 identity, 7 created date and 8 modified date. The incoming
        /// table must keep that column order. A row whose dates fail to convert is logged and
        /// skipped. Filtering runs only if at least one row was read; with none, nothing is shown
        /// and txtNoGroupsFound is not touched here.
        /// </summary>
        private void GetGroupsForAttributes(DataTable GroupsCollection)
        {
            try
            {
                GroupsInformation details = new GroupsInformation();
                // attributeGroups is cleared first, so each run filters only the rows from this table.
                attributeGroups.Clear();
                foreach (DataRow r in GroupsCollection.Rows)
                {
                    try
                    {
                        // A new object is created for each row because the list holds references;
                        // reusing one instance would leave every entry pointing at the last row's
                        // values.
                        details = new GroupsInformation();
                        details.DisplayName = r[0].ToString();
                        details.EmailAddress = r[1].ToString();
                        details.Alias = r[3].ToString();                         
                        details.Identity = r[4].ToString();
                        details.CreatedDate = Convert.ToDateTime(r[7]);
                        details.ModifiedDate = Convert.ToDateTime(r[8]);
                        attributeGroups.Add(details);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsForAttributes", ex.Message);
                    }
                }

                if (attributeGroups.Count > 0)
                {
                    this.GetAdvancedGroupAttributes(attributeGroups);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupsForAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Applies each condition from GroupAttributes.GroupitemmappingList in turn. Each condition
        /// filters the full input list, not the running result. The first result becomes
        /// TotalCollection, and later results are intersected with it when ANDCondition is set or
        /// unioned with it when ORCondition is set. Intersect and Union use the default equality
        /// for GroupsInformation, and both sides hold instances taken from the input list. If
        /// neither flag is set, later conditions leave the total unchanged.
        /// </summary>
        private void GetAdvancedGroupAttributes(List<GroupsInformation> mdlircpropvalues)
        {
            try
            {
                List<GroupsInformation> TotalCollection = mdlircpropvalues;
                List<GroupsInformation> ConditionCollection = new List<GroupsInformation>();
                // i counts the conditions read so far, including any that fail, so the first
                // condition is recognised by i being 1.
                var i = 0;
                var itemCond = GroupAttributes.GroupitemmappingList.mappingDetails;
                foreach (var searchAtt in itemCond)
                {
                    try
                    {
                        i++;
                        switch (searchAtt.property)
                        {
                            case "Display Name":
                                // Text properties test only for "equals"; any other condition text
                                // means not equal. Comparison is exact and case sensitive.
                                if (searchAtt.condition == "equals")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.DisplayName == searchAtt.value.ToString()).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.DisplayName != searchAtt.value.ToString()).ToList();
                                break;
                            case "Alias":
                                if (searchAtt.condition == "equals")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.Alias == searchAtt.value.ToString()).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.Alias != searchAtt.value.ToString()).ToList();
                                break;
                            case "Identity":
                                if (searchAtt.condition == "equals")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.Identity == searchAtt.value.ToString()).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.Identity != searchAtt.value.ToString()).ToList();
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.EmailAddress == searchAtt.value.ToString()).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.EmailAddress != searchAtt.value.ToString()).ToList();
                                break;
                            case "Created Date":
                                // Date values go through GetDateRange first. A result containing
                                // "to" is split into a start and an end; otherwise the single date
                                // serves as both. The end is moved to 23:59:59 so that a whole day
                                // counts. Example: a single-date value under "is" matches anything
                                // created from midnight to 23:59:59 of that day.
                                string createddate = GetDateRange(searchAtt.value.ToString());
                                DateTime createdstartdate;
                                DateTime createdendDate;
                                if (createddate.ToLower().Contains("to"))
                                {
                                    // Splits on the text "to". The pieces keep their surrounding
                                    // spaces, which DateTime.Parse skips.
                                    var createdate = createddate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    createdstartdate = DateTime.Parse(createdate[0], CultureInfo.CurrentCulture);
                                    createdendDate = DateTime.Parse(createdate[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    createdstartdate = Convert.ToDateTime(createddate, CultureInfo.CurrentCulture);
                                    createdendDate = Convert.ToDateTime(createddate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // There are four date conditions. "is" keeps dates inside the
                                // range, "On or after" uses only the start, "On or before" uses
                                // only the end of day, and any other text keeps dates outside the
                                // range. Example: a "last week" value with "On or before" keeps
                                // groups created up to 23:59:59 on that week's Saturday.
                                if (searchAtt.condition == "is")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.CreatedDate >= createdstartdate && p.CreatedDate <= createdendDate).ToList();
                                else if (searchAtt.condition == "On or after")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.CreatedDate >= createdstartdate).ToList();
                                else if (searchAtt.condition == "On or before")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.CreatedDate <= createdendDate).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.CreatedDate < createdstartdate || p.CreatedDate > createdendDate).ToList();
                                break;
                            case "Modified Date":
                                string modifieddate = GetDateRange(searchAtt.value.ToString());
                                DateTime ModifiedstartDate;
                                DateTime ModifiedendDate;
                                if (modifieddate.ToLower().Contains("to"))
                                {
                                    var modifieddates = modifieddate.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    ModifiedstartDate = DateTime.Parse(modifieddates[0], CultureInfo.CurrentCulture);
                                    ModifiedendDate = DateTime.Parse(modifieddates[1], CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                else
                                {
                                    ModifiedstartDate = Convert.ToDateTime(modifieddate, CultureInfo.CurrentCulture);
                                    ModifiedendDate = Convert.ToDateTime(modifieddate, CultureInfo.CurrentCulture).AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                                // Applies the same range rules as the created date, here to
                                // ModifiedDate.
                                if (searchAtt.condition == "is")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.ModifiedDate >= ModifiedstartDate && p.ModifiedDate <= ModifiedendDate).ToList();
                                else if (searchAtt.condition == "On or after")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.ModifiedDate >= ModifiedstartDate).ToList();
                                else if (searchAtt.condition == "On or before")
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.ModifiedDate <= ModifiedendDate).ToList();
                                else
                                    ConditionCollection = mdlircpropvalues.Cast<GroupsInformation>().Where(p => p.ModifiedDate < ModifiedstartDate || p.ModifiedDate > ModifiedendDate).ToList();
                                break;
                            default:
                                break;
                        }

                        // Example with three conditions under ORCondition: the first sets the
                        // total, and the second and third add the groups that match them, so a
                        // group that matches any one of them stays.
                        if (i > 1)
                        {
                            if (ANDCondition)
                                TotalCollection = TotalCollection.Intersect(ConditionCollection).ToList();
                            else if (ORCondition)
                                TotalCollection = TotalCollection.Union(ConditionCollection).ToList();
                        }
                        else
                            TotalCollection = ConditionCollection;
                    }
                    catch (Exception ex)
                    {
                        // A failing condition empties the result when it is the first one or when
                        // conditions are ANDed, because no group can then meet all of them. Under
                        // OR, the groups gathered so far are kept and the failed condition adds
                        // nothing.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedGroupAttributes", ex.Message);
                        if (i == 1 || ANDCondition)
                            TotalCollection = new List<GroupsInformation>();
                    }
                }
                // Called even when the result is empty; that empty case is what makes
                // txtNoGroupsFound appear.
                AddFilteredGroupstoListview(TotalCollection);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdvancedGroupAttributes", ex.Message);
            }
        }

        /// <summary>
        /// Wraps each group in a ProcessItem owned by a new Listviewcollection1 and adds it through
        /// Dispatcher.Invoke, which runs the call on the window's thread and waits for it to
        /// finish, so this method can be called from a worker thread. UpdateGroupList is invoked
        /// once, after all items are added.
        /// </summary>
        private void AddFilteredGroupstoListview(List<GroupsInformation> mdlircpropvalues)
        {
            try
            {
                Listviewcollection1 listviewcoll = new Listviewcollection1();
                listviewcoll.owner = this;
                listviewcoll.Listviewcollection = new List<ListviewCol>();
                if (mdlircpropvalues.Count > 0)
                {
                    List<string> emaillst = new List<string>();
                    foreach (GroupsInformation gri in mdlircpropvalues)
                    {
                        ProcessItem item = new ProcessItem();
                        item.owner = listviewcoll;
                        item.DisplayName = gri.DisplayName.ToString();
                        item.EmailAddr = gri.EmailAddress.ToString();
                        item.lstItem = false;
                        // Groups stay unique by e-mail address. The first group with a given
                        // address is added and later ones with the same address are dropped;
                        // matching is exact and case sensitive.
                        if (!emaillst.Contains(item.EmailAddr))
                        {
                            emaillst.Add(item.EmailAddr);
                            this.Dispatcher.Invoke((Action)item.AddGroupstoListview);
                        }
                    }
                    this.Dispatcher.Invoke((Action)listviewcoll.UpdateGroupList);
                }
                else
                {
                    // An empty result shows txtNoGroupsFound instead of a list.
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        txtNoGroupsFound.Visibility = Visibility.Visible;
                    }));
                }                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddFilteredGroupstoListview", ex.Message);
            }
        }
        #endregion

        #region Eve        
        /// <summary>
        /// Switching to distribution groups discards the current list and its selection, disables
        /// the attribute button and asks GetAllActiveUsers for the "distributiongroups" set.
        /// </summary>
        private void rbtnExclDistGroups_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                gbExclude.IsEnabled = true;
                lvwGroupNames.ItemsSource = null;
                GroupCollection.Clear();
                // ChkGroups_Checked is detached while the box is cleared and attached again once,
                // so selecting an option several times leaves it attached only once.
                chkSelectAll.Checked -= new RoutedEventHandler(ChkGroups_Checked);
                chkSelectAll.IsChecked = false;
                chkSelectAll.Checked += new RoutedEventHandler(ChkGroups_Checked);
                btnExclGroupAttributes.IsEnabled = false;
                GetAllActiveUsers("distributiongroups");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rbtnExclDistGroups_Checked", ex.Message);
            }
        }
        /// <summary>
        /// Performs the same reset as the distribution option, passing "securitygroup" to
        /// GetAllActiveUsers.
        /// </summary>
        private void rbtnExclSecGroups_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                gbExclude.IsEnabled = true;
                lvwGroupNames.ItemsSource = null;
                GroupCollection.Clear();
                chkSelectAll.Checked -= new RoutedEventHandler(ChkGroups_Checked);
                chkSelectAll.IsChecked = false;
                chkSelectAll.Checked += new RoutedEventHandler(ChkGroups_Checked);
                btnExclGroupAttributes.IsEnabled = false;
                GetAllActiveUsers("securitygroup");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rbtnExclSecGroups_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Performs the same reset as the other options but loads nothing; for this option the
        /// groups come from btnExclGroupAttributes_Click.
        /// </summary>
        private void rbtnExclAttrGroups_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                gbExclude.IsEnabled = true;
                lvwGroupNames.ItemsSource = null;
                GroupCollection.Clear();
                chkSelectAll.Checked -= new RoutedEventHandler(ChkGroups_Checked);
                chkSelectAll.IsChecked = false;
                chkSelectAll.Checked += new RoutedEventHandler(ChkGroups_Checked);
                // btnExclGroupAttributes follows rbtnExclAttrGroups only for the attribute option. The other group options always
                // disable it.
                if (rbtnExclAttrGroups.IsChecked == true)
                    btnExclGroupAttributes.IsEnabled = true;
                else
                    btnExclGroupAttributes.IsEnabled = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rbtnExclAttrGroups_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Opens the attribute dialog in exclude mode and then loads groups, first running the
        /// licence step when FetchLicense.orgInfoColl is empty. After the dialog closes, its static
        /// ANDCondition and ORCondition flags are copied here. If neither flag is set, this
        /// window's flags keep their previous values.
        /// </summary>
        private void btnExclGroupAttributes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lblFoundCount.Visibility = Visibility.Collapsed;
                UserAttributesDialog groupdialog = new UserAttributesDialog();
                if(FetchLicense.orgInfoColl.Count==0)
                {
                    fu.featurename = "Fetch License";
                    fu.ShowDialog();
                }
                groupdialog.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);
                System.Windows.Forms.Application.EnableVisualStyles();
                groupdialog.Owner = Application.Current.MainWindow;
                groupdialog.ExcludeGroups = true;
                groupdialog.ShowDialog();
                if (UserAttributesDialog.ANDCondition)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributesDialog.ORCondition)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }
                // These two flags mark the run as an exclusion. Both are set together, so they
                // never both read true.
                IncludeGroupAttributes = false;
                ExcludeGroupAttributes = true;
                this.Dispatcher.Invoke((Action)(() =>
                {
                    lvwGroupNames.ItemsSource = null;
                }));
                // Nothing is loaded when the dialog returned no conditions; txtNoGroupsFound is
                // shown instead.
                if (UserAttributesDialog.itemmappingList != null && UserAttributesDialog.itemmappingList.mappingDetails.Count > 0)
                {
                    bool isLoading = false;
                    txtNoGroupsFound.Visibility = Visibility.Collapsed;
                    // cacheTableName is set before GetCacheData, and the result is read from
                    // sourceRows straight afterwards.
                    cacheTableName = "Cache_UserAttributeMailbox";
                    GetCacheData();
                    // With no cached rows, the group options are disabled and groupLoadWorker
                    // starts; GroupsLoaded re-enables the options. isLoading then keeps the
                    // synchronous filter below from running on the same click.
                    if (sourceRows.Rows.Count == 0)
                    {
                        GroupsLoading();
                        lblFoundCount.Visibility = Visibility.Collapsed;
                        rbtnExclDistGroups.IsEnabled = false;
                        rbtnExclSecGroups.IsEnabled = false;
                        rbtnExclAttrGroups.IsEnabled = false;
                        btnExclGroupAttributes.IsEnabled = false;
                        isLoading = true;
                        groupLoadWorker = new BackgroundWorker();
                        groupLoadWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
                        groupLoadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
                        groupLoadWorker.RunWorkerAsync();
                    }
                    if (!isLoading && sourceRows.Rows.Count > 0)
                    {
                        // Cached rows are filtered on the UI thread, so the wait cursor shows for
                        // the duration of the filter.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        GetUserForAttributes(sourceRows);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        txtNoGroupsFound.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExclGroupAttributes_Click", ex.Message);
            }
        }
        #endregion

        #region Functions        
        /// <summary>
        /// Sets cacheTableName to the group-users cache before calling GetCacheData, in the same
        /// order btnExclGroupAttributes_Click uses.
        /// </summary>
        private void FetchSelection()
        {
            cacheTableName = "Cache_GroupUsers";
            GetCacheData();
        }       
       

        /// <summary>
        /// Ends a load: hides the progress bar and status label and re-enables the controls that
        /// were disabled while loading, including the three exclusion options. The found-count text
        /// is rewritten only while fn is set. fn is cleared afterwards, so a later load without fn
        /// keeps the old count text.
        /// </summary>
        private void GroupsLoaded()
        {            
            pbLoading.Visibility = Visibility.Collapsed;
            lblFoundCount.Visibility = Visibility.Visible;
            if (fn != null)
            {
                lblFoundCount.Content = lvwGroupNames.Items.Count + " group(s) found.";
                fn = null;
            }
            listGroup.IsEnabled = true;
            lblLoadingStatus.Visibility = Visibility.Collapsed;
            btnRefreshGrp.IsEnabled = true;
            LbtnAdd.IsEnabled = true;
            btnSearch.IsEnabled = true;
            chkSelectAll.IsEnabled = true;
            pbLoading.IsIndeterminate = false;
            lblFoundCount.Visibility = Visibility.Visible;
            rbtnExclDistGroups.IsEnabled = true;
            rbtnExclSecGroups.IsEnabled = true;
            rbtnExclAttrGroups.IsEnabled = true;
        }
        #endregion


        private void lbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region functions
        /// <summary>
        /// Reads the data folder from settings.xml in a Config folder under the common application
        /// data folder, creating that Config folder first. Without the file, a folder under the
        /// common documents folder is used. With the file, the Location child of each AppdataFolder
        /// element is read, so the last one wins; an element without Location throws, and the error
        /// is logged and the element skipped. The chosen folder is created if missing, and any
        /// failure is logged.
        /// </summary>
        public static string getLogFOlder()
        {
            string applicationDataFolder = string.Empty;
            try
            {
                string settingspath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "SampleVendor", "SampleVendor Toolkit", "6x", "Config");
                if (!Directory.Exists(settingspath))
                    System.IO.Directory.CreateDirectory(settingspath);
                string settingsfilePath = string.Format(@"{0}\{1}", settingspath, "settings.xml");
                if (!File.Exists(settingsfilePath))
                    applicationDataFolder = string.Format(@"{0}\{1}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "SampleVendor Toolkit");
                else
                {
                    var xml = XDocument.Load(settingsfilePath);

                    var skillsFromXML = from s in xml.Descendants("AppdataFolder")                                        
                                        select s;

                    foreach (var travel in skillsFromXML)
                    {
                        try
                        {
                            applicationDataFolder = travel.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }
                if (!Directory.Exists(applicationDataFolder))
                    Directory.CreateDirectory(applicationDataFolder);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return applicationDataFolder;
        }
        #endregion        
    }
}
