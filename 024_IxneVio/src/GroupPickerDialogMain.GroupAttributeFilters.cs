/*
 * Filters directory groups by attribute rows and shows the matches in the dialog's list view, and
 * handles the controls that switch between distribution, security and attribute-based group
 * exclusion. GetAdvancedGroupAttributes runs each row of
 * GroupAttributesDialog.GroupitemmappingList against the full group list and joins the per-row
 * results with the shared ANDCondition and ORCondition flags. It then hands the result to
 * AddFilteredGroupstoListview, which removes duplicates by e-mail address and binds a list sorted
 * by name on the UI thread. The attribute button opens UserAttributeMain, copies its AND/OR choice
 * into this window's flags, and then loads users either from a cached table or through a
 * background worker. getLogFOlder separately resolves a log folder from a settings file.
 */
namespace IxneVio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Selects Groups for Group Manager Purpose
    /// </summary>
    public partial class GroupPickerDialogMain : System.Windows.Window
    {
        /// <summary>
        /// This method used to filter groups according to the attributes.
        /// </summary>
        /// <param name="GroupInfoColl">GroupInfoColl collection</param>
        private void GetAdvancedGroupAttributes(List<GroupsInformation> GroupInfoColl)
        {
            // The outer try covers only setup and the final hand-off. Each row has its own try, so
            // one failing row does not stop the rows after it.
            try
            {
                // The result starts as the whole input list. With no attribute rows, the loop
                // never runs and every group goes to the list view unfiltered.
                List<GroupsInformation> filteredGroupsColl = GroupInfoColl;
                // Each row recomputes grpColl from the full GroupInfoColl, never from the running
                // result. On the first row it starts empty, so an unknown property there leaves no
                // groups.
                List<GroupsInformation> grpColl = new List<GroupsInformation>();
                int conditionCheck = 0;

                // Each mapping row carries a property name, a condition and a value. The property
                // and condition strings must match the case labels exactly, because they are
                // compared with ordinal equality.
                foreach (var searchAtt in GroupAttributesDialog.GroupitemmappingList.mappingDetails)
                {
                    try
                    {
                        // The counter goes up before the switch, so a row with an unknown
                        // property, or one that throws, still counts as a row. A row that throws
                        // matches no groups.
                        conditionCheck = conditionCheck + 1;
                        // Each text case compares both sides lower-cased with the current culture,
                        // so matching ignores case. Any condition other than "equals" is treated
                        // as not-equals.
                        switch (searchAtt.property)
                        {
                            // For example, a value of "sales" with "equals" matches a group whose
                            // DisplayName is "Sales" or "SALES". With any other condition, it
                            // matches every other group.
                            case "Display Name":
                                if (searchAtt.condition == "equals")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.DisplayName.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.DisplayName.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                break;
                            case "Alias":
                                if (searchAtt.condition == "equals")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.Alias.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.Alias.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                break;
                            case "Identity":
                                if (searchAtt.condition == "equals")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.Identity.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.Identity.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                break;
                            case "E-mail Address":
                                if (searchAtt.condition == "equals")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.EmailAddress.ToString().ToLower() == searchAtt.value.ToString().ToLower()).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.EmailAddress.ToString().ToLower() != searchAtt.value.ToString().ToLower()).ToList();
                                break;
                            // GetDateRange turns the stored value into either one date or a range
                            // written with "to". The bounds it yields cover whole days.
                            case "Created Date":
                                string createdLabel = GetDateRange(searchAtt.value.ToString());
                                DateTime startDate, endDate;
                                // The check lower-cases the label, but the split below uses a
                                // lowercase "to" only. The first two pieces are taken as the start
                                // and end.
                                if (createdLabel.ToLower().Contains("to"))
                                {
                                    var createdRecords = createdLabel.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    // Range parts, like a single date, are parsed with the
                                    // current culture, in which GetDateRange produces them.
                                    startDate = DateTime.Parse(createdRecords[0], System.Globalization.CultureInfo.CurrentCulture);
                                    endDate = DateTime.Parse(createdRecords[1], System.Globalization.CultureInfo.CurrentCulture);
                                    // The end is pushed from midnight to 23:59:59 of the same day,
                                    // so groups created at any time on the last day still match.
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                else
                                {
                                    // A single date gives a one-day window. For example, a label
                                    // parsed as midnight becomes a start of 00:00:00 and an end of
                                    // 23:59:59 of that day.
                                    startDate = Convert.ToDateTime(createdLabel, CultureInfo.CurrentCulture);
                                    endDate = Convert.ToDateTime(createdLabel, CultureInfo.CurrentCulture);
                                    endDate = endDate.AddHours(23);
                                    endDate = endDate.AddMinutes(59);
                                    endDate = endDate.AddSeconds(59);
                                }
                                // "is" keeps groups inside the window. "On or after" uses only the
                                // start, and "On or before" only the extended end. Any other
                                // condition falls back to the same window as "is".
                                if (searchAtt.condition == "is")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.CreatedDate >= startDate && groupInfo.CreatedDate <= endDate).ToList();
                                else if (searchAtt.condition == "On or after")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.CreatedDate >= startDate).ToList();
                                else if (searchAtt.condition == "On or before")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.CreatedDate <= endDate).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.CreatedDate >= startDate && groupInfo.CreatedDate <= endDate).ToList();
                                break;
                            // Modified Date follows the same parsing, window and condition rules
                            // as Created Date, but tests ModifiedDate.
                            case "Modified Date":
                                string modifiedLabel = GetDateRange(searchAtt.value.ToString());
                                DateTime ModifiedstartDate, ModifiedendDate;
                                // The range label is split on the lowercase "to" exactly as in the
                                // created-date case. The end of the window is then extended to
                                // 23:59:59.
                                if (modifiedLabel.ToLower().Contains("to"))
                                {
                                    var modifiedRecords = modifiedLabel.Split(new[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                                    ModifiedstartDate = DateTime.Parse(modifiedRecords[0], System.Globalization.CultureInfo.CurrentCulture);
                                    ModifiedendDate = DateTime.Parse(modifiedRecords[1], System.Globalization.CultureInfo.CurrentCulture);
                                    ModifiedendDate = ModifiedendDate.AddHours(23);
                                    ModifiedendDate = ModifiedendDate.AddMinutes(59);
                                    ModifiedendDate = ModifiedendDate.AddSeconds(59);
                                }
                                else
                                {
                                    ModifiedstartDate = Convert.ToDateTime(modifiedLabel, CultureInfo.CurrentCulture);
                                    ModifiedendDate = Convert.ToDateTime(modifiedLabel, CultureInfo.CurrentCulture);
                                    ModifiedendDate = ModifiedendDate.AddHours(23);
                                    ModifiedendDate = ModifiedendDate.AddMinutes(59);
                                    ModifiedendDate = ModifiedendDate.AddSeconds(59);
                                }
                                if (searchAtt.condition == "is")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.ModifiedDate >= ModifiedstartDate && groupInfo.ModifiedDate <= ModifiedendDate).ToList();
                                else if (searchAtt.condition == "On or after")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.ModifiedDate >= ModifiedstartDate).ToList();
                                else if (searchAtt.condition == "On or before")
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.ModifiedDate <= ModifiedendDate).ToList();
                                else
                                    grpColl = GroupInfoColl.Cast<GroupsInformation>().Where(groupInfo => groupInfo.ModifiedDate >= ModifiedstartDate && groupInfo.ModifiedDate <= ModifiedendDate).ToList();
                                break;
                        }

                        // From the second row on, the row's matches are merged into the running
                        // result. Intersect and Union use GroupsInformation's default equality.
                        // For example, rows matching {g1,g2} and {g2,g3} give {g2} under AND and
                        // {g1,g2,g3} under OR.
                        if (conditionCheck > 1)
                        {
                            // If neither flag is true, the running result stays as it was and this
                            // row has no effect.
                            if (ANDCondition == true)
                                filteredGroupsColl = filteredGroupsColl.Intersect(grpColl).ToList();
                            else if (ORCondition == true)
                                filteredGroupsColl = filteredGroupsColl.Union(grpColl).ToList();
                        }
                        else
                        {
                            // The first row sets the starting result directly, without merging.
                            filteredGroupsColl = grpColl;
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "GetAdvancedGroupAttributes", ex.Message);
                        // A failure on the first row, or under AND, empties the result. Under OR,
                        // a failed later row leaves the union built so far in place.
                        if (conditionCheck == 1 || ANDCondition == true)
                        {
                            filteredGroupsColl = new List<GroupsInformation>();
                        }
                    }
                }
                // This is reached after all rows are processed. Exceptions raised while filling
                // the list are caught and logged inside AddFilteredGroupstoListview itself.
                AddFilteredGroupstoListview(filteredGroupsColl);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "GetAdvancedGroupAttributes", ex.Message);
            }
        }
        /// <summary>
        /// Add filtered groups to list view
        /// </summary>
        /// <param name="filteredGroupsColl">Filtered groups</param>
        private void AddFilteredGroupstoListview(List<GroupsInformation> filteredGroupsColl)
        {
            // This may run off the UI thread, so every touch of a control or of the bound list
            // goes through Dispatcher.Invoke.
            try
            {
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                // An empty result shows only the "no object" label. The OK, select-all and search
                // buttons are not changed on that path.
                if (filteredGroupsColl.Count > 0)
                {
                    // The e-mail strings already added are tracked here. The first group seen for
                    // each address wins. For example, three groups where two share an address give
                    // two rows and "2 group(s) found."
                    List<string> uniqueGroups = new List<string>();
                    foreach (GroupsInformation grpInfo in filteredGroupsColl)
                    {
                        // Every property is converted with ToString, so a group with a null
                        // DisplayName, EmailAddress, GroupsType or Alias throws here. The
                        // exception is then logged by the catch below.
                        string DisplayName = grpInfo.DisplayName.ToString();
                        string EmailAddr = grpInfo.EmailAddress.ToString();
                        string GpType = grpInfo.GroupsType.ToString();
                        string AilasName = grpInfo.Alias.ToString();
                        // Every new row starts unchecked.
                        bool lstItem = false;
                        // Duplicate objects are removed in case of AND/OR Condition
                        if (!uniqueGroups.Contains(EmailAddr))
                        {
                            uniqueGroups.Add(EmailAddr);
                            // Invoke is synchronous, so each row is added before the loop moves
                            // on. The list is complete when it is bound below.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ListviewCol ltvCol = new ListviewCol() { Tag = EmailAddr, MBItem = lstItem, MBName = DisplayName, MBEmailAddress = EmailAddr, GroupType = GpType, MBAlias = AilasName };
                                Listviewcollection.Add(ltvCol);
                            }));
                        }
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                   {
                       btnOk.IsEnabled = true;
                       ChkSelectAll.IsEnabled = true;
                       btnSearchGroup.IsEnabled = true;
                       // The source is a lazily ordered sequence by MBName. The found count on the
                       // next lines is read back from the control's Items after binding.
                       lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                       lblstatus.Visibility = Visibility.Visible;
                       lblProgress.Visibility = Visibility.Visible;
                       Groupprogressbar.Visibility = Visibility.Hidden;
                       // The selected count comes from GroupSelectionCollection, not from the rows
                       // just bound. It is therefore zero right after a radio handler has cleared
                       // that collection.
                       lblProgress.Content = string.Format("{0} group(s) selected.",GroupSelectionCollection.Count);
                       lblstatus.Content = "" + lvwSelectedGroups.Items.Count + " group(s) found.";
                   }));
                }
                else
                {
                    // This path only shows the "no object" label. Any list bound earlier stays as
                    // it was.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "AddFilteredGroupstoListview", ex.Message);
            }
        }

        /// <summary>
        /// Enable distribution group recipient type
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Routed event arguments</param>
        private void rbtnExclDistGroups_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing a group type drops the current list and any selection before new groups are
            // loaded, so entries from the previous type cannot stay selected.
            try
            {
                lvwSelectedGroups.ItemsSource = null;
                GroupSelectionCollection.Clear();
                lblstatus.Visibility = Visibility.Visible;
                // Unchecked is detached before IsChecked is cleared, so unchecking does not run
                // the handler and wipe state a second time. The same ChkSelectAll_Unchecked
                // handler is then attached to Unchecked again.
                ChkSelectAll.Unchecked -= new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                // The attribute button applies only to the attribute option, so it is turned off
                // here.
                btnExclGroupAttributes.IsEnabled = false;
                // Get distribution groups
                GetGroupsRecipientType("distributiongroups");
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "rbtnExclDistGroups_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Enable security group recipient type
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Routed event arguments</param>
        private void rbtnExclSecGroups_Checked(object sender, RoutedEventArgs e)
        {
            // This follows the same reset sequence as the distribution handler, including
            // detaching and reattaching the select-all Unchecked handler, and then loads security
            // groups.
            try
            {
                lvwSelectedGroups.ItemsSource = null;
                GroupSelectionCollection.Clear();
                lblstatus.Visibility = Visibility.Visible;
                ChkSelectAll.Unchecked -= new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                btnExclGroupAttributes.IsEnabled = false;
                // Get security groups
                GetGroupsRecipientType("securitygroup");
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "rbtnExclSecGroups_Checked", ex.Message);
            }

        }
        /// <summary>
        /// Enable group attributes recipient type
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Routed event arguments</param>
        private void rbtnExclAttrGroups_Checked(object sender, RoutedEventArgs e)
        {
            // This option only prepares the dialog. No groups load until the attribute button is
            // used, which is why the status label is hidden here.
            try
            {
                lvwSelectedGroups.ItemsSource = null;
                GroupSelectionCollection.Clear();
                lblstatus.Visibility = Visibility.Hidden;
                // Detaching and reattaching around the reset works the same way as in the other
                // two radio handlers, so clearing the check box does not fire the Unchecked logic.
                ChkSelectAll.Unchecked -= new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new System.Windows.RoutedEventHandler(ChkSelectAll_Unchecked);
                // The button follows the radio button's current checked state, not the fact that
                // this handler ran.
                if (rbtnExclAttrGroups.IsChecked == true)
                {
                    btnExclGroupAttributes.IsEnabled = true;
                }
                else
                {
                    btnExclGroupAttributes.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "rbtnExclAttrGroups_Checked", ex.Message);
            }
        }
        /// <summary>
        /// Event to call advanced search dialog
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Routed event arguments</param>
        private void btnExclGroupAttributes_Click(object sender, RoutedEventArgs e)
        {
            // The sequence is: make sure license data exists, show the attribute dialog modally,
            // copy its AND/OR choice, then load users from the cache or in the background.
            try
            {
                lblstatus.Visibility = Visibility.Hidden;
                UserAttributeMain objUserSearchcriteria = new UserAttributeMain();
                // When no organisation license data is held yet, the fetch-license dialog is shown
                // first, so the combo filled on the next line has entries.
                if (MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
                {
                    fetchLic.featurename = "Fetch License";
                    fetchLic.ShowDialog();
                }
                objUserSearchcriteria.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);
                System.Windows.Forms.Application.EnableVisualStyles();
                objUserSearchcriteria.Owner = System.Windows.Application.Current.MainWindow;
                objUserSearchcriteria.ExcludeGroups = true;
                // ShowDialog blocks until the attribute dialog closes. Only after that are its
                // static condition flags and mapping list read.
                objUserSearchcriteria.ShowDialog();

                // If the dialog set neither flag, this window keeps whatever AND/OR values it had
                // before.
                if (UserAttributeMain.ANDCondition == true)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributeMain.ORCondition == true)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }

                // These flags mark the next load as excluding groups by attribute, not including
                // them.
                IncludeGroupAttributes = false;
                ExcludeGroupAttributes = true;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    lvwSelectedGroups.ItemsSource = null;
                }));

                // The rows are read from UserAttributeMain.itemmappingList. When it is null or has
                // no rows, only the "no object" label is shown.
                if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                {
                    bool load = false;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Hidden;
                    }));
                    // The shared tableName field selects the cache table that EnumerateUsersfromDB
                    // reads. It must be set before that call, which fills recordsTable for the
                    // checks below.
                    tableName = "Cache_UserAttributeMailbox";
                    EnumerateUsersfromDB();
                    // An empty cache means data must be fetched. The radio buttons and the
                    // attribute button are disabled so the user cannot start a second load while
                    // the worker runs.
                    if (recordsTable.Rows.Count == 0)
                    {
                        InvalidateControls();
                        lblstatus.Visibility = Visibility.Hidden;
                        rbtnExclDistGroups.IsEnabled = false;
                        rbtnExclSecGroups.IsEnabled = false;
                        rbtnExclAttrGroups.IsEnabled = false;
                        btnExclGroupAttributes.IsEnabled = false;
                        // The load flag records that the background path was taken, so the
                        // synchronous path below is skipped for this click.
                        load = true;
                        backGroundworkerAttributes = new BackgroundWorker();
                        backGroundworkerAttributes.DoWork += new DoWorkEventHandler(backgroundworkerAttributes_DoWork);
                        backGroundworkerAttributes.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAttributes_RunWorkerCompleted);
                        backGroundworkerAttributes.RunWorkerAsync();
                    }
                    if (!load && recordsTable.Rows.Count > 0)
                    {
                        // When cached rows exist, they are processed on the calling thread, with a
                        // wait cursor shown for the duration.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        GetUsersForAttributes(recordsTable);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "btnExclGroupAttributes_Click", ex.Message);
            }
        }

        /// <summary>
        /// This event is used to implement group selection.
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">Selection changed event arguments</param>
        private void GroupSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        ///  This method is used to check number of users in selected groups.
        /// </summary>
        private void CheckUsersinGroups()
        {
            // The shared tableName is set to the same cache table that TableCreate is then given.
            tableName = "Cache_GroupUsers";
            TableCreate("Cache_GroupUsers");
        }

        /// <summary>
        /// Hides progress bar.
        /// </summary>
        private void HideProgressEx()
        {
            // This restores the controls a load had disabled or hidden and turns off the
            // indeterminate progress bar.
            Groupprogressbar.Visibility = Visibility.Hidden;
            btnRefreshUser.IsEnabled = true;
            lblstatus.Visibility = Visibility.Visible;
            // The found count is rewritten only when lstitem is set, and lstitem is then cleared.
            // A later call therefore leaves the status text as it is.
            if (lstitem != null)
            {
                lblstatus.Content = "" + lvwSelectedGroups.Items.Count + " group(s) found.";
                lstitem = null;
            }
            lblLoadingText.Visibility = Visibility.Hidden;
            btnSearchGroup.IsEnabled = true;
            btnOk.IsEnabled = true;
            GroupSelection.IsEnabled = true;
            ChkSelectAll.IsEnabled = true;
            Groupprogressbar.IsIndeterminate = false;
            lblstatus.Visibility = Visibility.Visible;
            rbtnExclDistGroups.IsEnabled = true;
            rbtnExclSecGroups.IsEnabled = true;
            rbtnExclAttrGroups.IsEnabled = true;
        }

        /// <summary>
        /// get log folder.
        /// </summary>
        /// <returns>return the log folder value</returns>
        public static string getLogFOlder()
        {
            // This is static, so it can be called without a dialog instance. It returns the path
            // read or derived so far, even when a later step fails.
            string logfolderpath = string.Empty;
            try
            {
                // The settings file lives in a fixed Config folder under the common
                // application-data folder. That folder is created if it is missing.
                string XMLPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(XMLPath))
                {
                    Directory.CreateDirectory(XMLPath);
                }
                string settingsFile = XMLPath + "\\settings.xml";
                // Without a settings file, the default is a folder under the common Documents
                // folder.
                if (!File.Exists(settingsFile))
                {
                    logfolderpath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument doc;
                    // The file is read with DTD processing ignored and no XML resolver, so no
                    // external entities or documents are fetched while loading.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(settingsFile, readerSettings))
                    {
                        doc = XDocument.Load(reader);
                    }
                    // Every AppdataFolder element is visited in document order. When several have
                    // a Location, the last one read wins.
                    foreach (XElement op in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder element with no Location child throws here. That is
                            // logged and the loop continues with the next element.
                            logfolderpath = op.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // The chosen folder is created if it does not exist. If this fails, the error is
                // logged and the path is still returned.
                if (!Directory.Exists(logfolderpath))
                {
                    Directory.CreateDirectory(logfolderpath);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(GroupPickerDialogMain.ModuleName, "getlogfolder()", ex.Message);
            }
            return logfolderpath;
        }
    }
}
