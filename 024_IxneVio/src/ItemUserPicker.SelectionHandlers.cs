/*
 * Keeps the user-picker window's selection in step. The row and select-all checkboxes add or
 * remove entries in UserCollection, keyed by email address, and refresh the "user(s) selected"
 * label. A search marks matching rows without filtering them, and any change to the rows rebinds
 * the list view to new ListviewCol copies sorted by MBName. btnOk_Click runs in two passes: one
 * made while pnlNousers still shows moves the window to the date-range page, and a later one
 * copies the selection into Recipientcollection and closes with a true result once GetDateValue
 * accepts the date. Results go to MailSuite.Support.Valuestore, and errors are logged through
 * ErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.UI;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
 
namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : Window
    {
 
        #region Properties
 
        /// <summary>
        /// Returns true when WebProxy.GetDefaultProxy gives an address whose AbsoluteUri is not
        /// empty. Any exception on the way, including one from a null Address, is swallowed and
        /// gives false.
        /// </summary>
        bool getproxy()
        {
            bool blnproxy = false;
            try
            {
                string proxyuri =  WebProxy.GetDefaultProxy().Address.AbsoluteUri;
                if(proxyuri!= string.Empty)
                {
                    blnproxy = true;
                }
            }
            catch (Exception)
            {
                blnproxy = false;
            }
            return blnproxy;
        }

        #endregion

        #region Process status related

        /// <summary>
        /// Runs when the status updater starts a process. It enables cancelling and the marquee
        /// progress style, and calls GenerateData only for the process named "Last Logon". Any
        /// exception from GenerateData is swallowed, so this handler writes no log entry for it.
        /// </summary>
        void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            try
            {
                string Processname = e.ProcessName;
                if (Processname == "Last Logon")
                {
                    this.GenerateData();
                }
            }
            catch (Exception)
            {
            }
        }

        void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
        }

        #endregion

        #region Mouse Event

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so the hand cursor stays until
        /// TextBlock_MouseLeave clears it.
        /// </summary>
        private void TextBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void TextBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Null removes the override, so each element shows its own cursor again.
            Mouse.OverrideCursor = null;
        }

        #endregion

        #region User selection / Removal

        private void drpGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Adds every row whose Tag equals the clicked checkbox's Tag to UserCollection, keyed by
        /// MBEmailAddress. The values are stored as name, distinguished name, alias and identity in
        /// that order, and btnOk_Click later reads them by index 0 to 3. There is no try block
        /// here, so a sender that is not a CheckBox, or a null Tag, throws out of the handler.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            CheckBox lstcheckbox = sender as CheckBox;
            string Tagval = lstcheckbox.Tag.ToString();

            var checkeditems = lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);
            if (checkeditems.ToList().Count > 0)
            {
                foreach (var item in checkeditems.ToList())
                {
                    this.UserCollection.Add(item.MBEmailAddress, new string[] { item.MBName, item.MBDistingName, item.MBAlias, item.MBIdentity });
                }
            }
            // When every row is selected, the header box is ticked with its Checked handler
            // detached, so ChkSelectAll_Checked does not clear and rebuild the list. Example: with
            // 3 rows and 2 already selected, checking the third makes both counts 3, and the
            // header turns on silently.
            if (lvwSelectedUsers.Items.Count == UserCollection.ToList().Count)
            {
                ChkSelectAll.Checked -= new RoutedEventHandler(ChkSelectAll_Checked);
                ChkSelectAll.IsChecked = true;
                ChkSelectAll.Checked += new RoutedEventHandler(ChkSelectAll_Checked);
            }
            // The label shows UserCollection.Count, which counts entries, not rows.
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        /// <summary>
        /// Removes the email keys of the matching rows from UserCollection, the reverse of
        /// CheckBox_Checked.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

            CheckBox lstcheckbox = sender as CheckBox;
            string Tagval = lstcheckbox.Tag.ToString();
            var checkeditems = lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);
            if (checkeditems.ToList().Count > 0)
            {
                foreach (var item in checkeditems.ToList())
                {
                    this.UserCollection.Remove(item.MBEmailAddress);
                }
            }
            // Once any row is unselected, the header box is cleared with its Unchecked handler
            // detached. Without the detach, ChkSelectAll_Unchecked would run, empty UserCollection
            // and untick every row.
            if (lvwSelectedUsers.Items.Count != UserCollection.ToList().Count)
            {
                ChkSelectAll.Unchecked -= new RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new RoutedEventHandler(ChkSelectAll_Unchecked);
            }
            lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
        }

        /// <summary>
        /// Selects every row. It empties UserCollection, rebuilds the rows as copies with MBItem
        /// true, and adds each one back to UserCollection, so the collection ends with one entry
        /// per row.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so a null state does nothing.
                if (ChkSelectAll.IsChecked == true)
                {
                    UserCollection.Clear();
                    List<ListviewCol> Users = new List<ListviewCol>();
                    foreach (var item in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                    {

                        // Tag takes the email address, the same key that CheckBox_Checked and
                        // CheckBox_Unchecked match against. MBColor "No" clears any "Yes" mark
                        // left by a search.
                        ListviewCol tmp = new ListviewCol
                        {
                            Tag = item.MBEmailAddress,
                            MBItem = true,
                            MBName = item.MBName,
                            MBEmailAddress = item.MBEmailAddress,
                            MBDistingName = item.MBDistingName,
                            MBAlias = item.MBAlias,
                            MBIdentity = item.MBIdentity,
                            MBType = item.MBType,
                            MBColor = "No"

                        };
                        Users.Add(tmp);
                        this.UserCollection.Add(item.MBEmailAddress, new string[] { item.MBName, item.MBDistingName, item.MBAlias, item.MBIdentity });
                    }
                    // Binding a new, name-sorted sequence replaces every row object, so the view
                    // shows the copies with their new MBItem values.
                    lvwSelectedUsers.ItemsSource = Users.OrderBy(User => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and the header box stays checked even if the rebuild
                // stopped part way.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Clears the selection. It empties UserCollection and rebuilds every row with MBItem
        /// false, so the label reads "0 user(s) selected.".
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a false state acts; null is ignored, as in ChkSelectAll_Checked.
                if (ChkSelectAll.IsChecked == false)
                {
                    UserCollection.Clear();
                    List<ListviewCol> Users = new List<ListviewCol>();
                    foreach (var item in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                    {
                        ListviewCol tmp = new ListviewCol
                        {
                            Tag = item.MBEmailAddress,
                            MBItem = false,
                            MBName = item.MBName,
                            MBEmailAddress = item.MBEmailAddress,
                            MBDistingName = item.MBDistingName,
                            MBAlias = item.MBAlias,
                            MBIdentity = item.MBIdentity,
                            MBType = item.MBType,
                            MBColor = "No"
                        };
                        Users.Add(tmp);
                    }
                    lvwSelectedUsers.ItemsSource = Users.OrderBy(User => User.MBName);
                    lblProgress.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// Compares the trimmed search text, ignoring case, against MBName first and then
        /// MBEmailAddress, and marks rows that contain it with MBColor "Yes" and all others with
        /// "No". Every row is kept with its MBItem, and the list is rebound sorted by MBName.
        /// Example: searching "ann" marks a row named "Joanne" as well as one named "Anna".
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool found = false;
                List<ListviewCol> Users = new List<ListviewCol>();
                string user = txtFindUser.Text.Trim();
                foreach (ListviewCol item in lvwSelectedUsers.Items)
                {
                    // A row that throws here, for example on a null MBName, is logged and left out
                    // of the rebuilt list, because its copy is never added.
                    try
                    {
                        #region "Search"
                        // With empty search text every row gets "No" and found stays false, so the
                        // "No object found" message also appears.
                        if (user != "")
                        {
                            if (item.MBName.ToLower().Contains(user.ToLower()))
                            {
                                ListviewCol tmp = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
 
                                Users.Add(tmp);
 
                                found = true;
                            }
                            else if (item.MBEmailAddress.ToLower().Contains(user.ToLower()))
                            {
                                ListviewCol tmp = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "Yes"
                                };
 
                                Users.Add(tmp);
 
                                found = true;
                            }
                            else
                            {
                                ListviewCol tmp = new ListviewCol
                                {
                                    Tag = item.MBEmailAddress,
                                    MBItem = item.MBItem,
                                    MBName = item.MBName,
                                    MBEmailAddress = item.MBEmailAddress,
                                    MBDistingName = item.MBDistingName,
                                    MBAlias = item.MBAlias,
                                    MBIdentity = item.MBIdentity,
                                    MBType = item.MBType,
                                    MBColor = "No"
                                };
                                Users.Add(tmp);
                            }
                        }
                        else
                        {
                            ListviewCol tmp = new ListviewCol
                            {
                                Tag = item.MBEmailAddress,
                                MBItem = item.MBItem,
                                MBName = item.MBName,
                                MBEmailAddress = item.MBEmailAddress,
                                MBDistingName = item.MBDistingName,
                                MBAlias = item.MBAlias,
                                MBIdentity = item.MBIdentity,
                                MBType = item.MBType,
                                MBColor = "No"
                            };
                            Users.Add(tmp);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
                    }
                }
                // The list is rebound before the message box, so the cleared marks are already
                // visible behind it.
                lvwSelectedUsers.ItemsSource = Users.OrderBy(User => User.MBName);
                if (!found)
                {
                    System.Windows.MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
            }
        }

        #endregion

        #region OK / Finish click

        /// <summary>
        /// Handles both passes of the OK/Finish button. Each click starts a new Recipientcollection
        /// and rewrites the mailbox flags in Valuestore before any validation, so a click that
        /// stops at a warning still leaves those flags changed.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Recipientcollection = new Dictionary<string, string[]>();
 
                // chkUseUsers maps to UseSameMailbox. Picking users here always sets
                // SpecificMailbox to true and AllMailbox to false.
                if (chkUseUsers.IsChecked == true)
                {
                    MailSuite.Support.Valuestore.UseSameMailbox = true;
                }
                else
                {
                    MailSuite.Support.Valuestore.UseSameMailbox = false;
                }
 
                MailSuite.Support.Valuestore.SpecificMailbox = true;
                MailSuite.Support.Valuestore.AllMailbox = false;
                // The OneDrive choice is kept both in Valuestore and in this window's
                // IncludeOneDriveFiles.
                if (ChkincludeODfiles.IsChecked == true)
                {
                    MailSuite.Support.Valuestore.Onedrivefiles = true;
                    IncludeOneDriveFiles = true;
                }
                else
                {
                    MailSuite.Support.Valuestore.Onedrivefiles = false;
                    IncludeOneDriveFiles = false;
                }
                #region "Validate Selection"
 
                // With nothing selected, the warning is the only further effect, and the window
                // stays on its current page.
                if (UserCollection.Count == 0)
                {
                   System.Windows.MessageBox.Show("Select atleast one user to proceed", "User Picker", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
 
                    #endregion
                    bool newplanner = false;
                    #region "Proceed for fist time logic"
 
                    // pnlNousers is collapsed further down in this method, so this branch runs on
                    // a click after the one that switches to the date page. The first pass, made
                    // while pnlNousers still shows, leaves newplanner false and cannot close the
                    // dialog.
                    if (pnlNousers.Visibility == Visibility.Collapsed)
                    {
                        newplanner = true;
                        foreach (KeyValuePair<string, string[]> item in UserCollection)
                        {
                            try
                            {
                                // Values are copied by index, so an entry with fewer than four
                                // values throws, is logged and skipped, while the others are still
                                // copied.
                                this.Recipientcollection.Add(item.Key, new string[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected mailbox: {0}", item.Value[0]));
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", Ex.Message);
                            }
                        }
						// Valuestore.RecipientCollection is given the dictionary before the rows
						// below are added to it.
						MailSuite.Support.Valuestore.RecipientCollection = this.Recipientcollection;
                        if (!SecurityImpactfromUI)
                        {
                            // Unless SecurityImpactfromUI is set, every row with MBItem true whose
                            // address is not yet a key is added as well. Rows marked by
                            // ChkSelectAll_Checked are therefore included even when they are
                            // absent from UserCollection.
                            var itemcheckedlist = lvwSelectedUsers.Items.Cast<ListviewCol>().Where(listcol => listcol.MBItem).ToList();
                            foreach (var itemchecked in itemcheckedlist.ToList())
                            {
                                // The key test scans all pairs and counts matches; zero means the
                                // address is new.
                                if (Recipientcollection.Cast<KeyValuePair<string, string[]>>().Where(pairVal => pairVal.Key == itemchecked.MBEmailAddress).ToList().Count == 0)
                                {
                                    this.Recipientcollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                                }
                            }
                        }
 
                    }
                    #endregion
                    // The page switch runs on every accepted click, so repeating it on the later
                    // pass changes nothing.
                    pnlRefresh.Visibility = System.Windows.Visibility.Collapsed;
                    pnlDateQuery.Visibility = System.Windows.Visibility.Visible;
 
                    #region "Folder Selection"
 
                    // Only the report ids "MI12" and "MI13" use folder selection, and "MI13" also
                    // shows the attachment file name panel. For other ids the panels are Hidden,
                    // which, unlike Collapsed, keeps their layout space.
                    if (MailSuite.Support.Valuestore.ReportId == "MI12" || MailSuite.Support.Valuestore.ReportId == "MI13")
                    {
                        pnlFolderSelection.Visibility = System.Windows.Visibility.Visible;
                        pnlSubFolderSelection.Visibility = System.Windows.Visibility.Visible;
                        if(MailSuite.Support.Valuestore.ReportId == "MI13")
                        {
                            this.PnlAttachmentFileName.Visibility = System.Windows.Visibility.Visible;
                        }
                        // The folder list is rebuilt from the checkboxes on each click, in the
                        // fixed order inbox, sentitems, deleteditems, messagefoldersrecursive,
                        // custom. With no box checked it stays empty.
                        MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Clear();

                        if (chkInbox.IsChecked == true)
                        {
                            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                        }
                        if(chkSentItems.IsChecked == true)
                        {
                            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                        }
                        if (chkDeletedItems.IsChecked == true)
                        {
                            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("deleteditems");
                        }
                        if (chkSubFolders.IsChecked == true)
                        {
                            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("messagefoldersrecursive");
                        }
                        if (chkCustomFolders.IsChecked == true)
                        {
                            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("custom");
                        }
                    }
                    else
                    {
                        pnlFolderSelection.Visibility = System.Windows.Visibility.Hidden;
                        pnlSubFolderSelection.Visibility = System.Windows.Visibility.Hidden;
                        this.PnlAttachmentFileName.Visibility = System.Windows.Visibility.Hidden;
                    }
                    #endregion
 
                    pnlNousers.Visibility = System.Windows.Visibility.Collapsed;
                    sepNoUser.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblTitle.Content = "Date range settings:";
                    this.lblDescription.Content = "Select date range to filter mail items based on the mail Sent date";
                    // The combo text is stored as shown, and GetDateValue below reads the same
                    // text.
                    MailSuite.Support.Valuestore.MailItemDateOption = cmbDateRange.Text;
                    // The from-date is stored for combo indexes 8 and up, and the to-date only for
                    // index 11. When no date is picked, the picker's DisplayDate is used instead,
                    // while GetDateValue rejects a missing SelectedDate for its picker options.
                    if (cmbDateRange.SelectedIndex >= 8)
                    {
                        MailSuite.Support.Valuestore.MailItemFromDate = dtFromPicker.SelectedDate ?? dtFromPicker.DisplayDate;

                        if (cmbDateRange.SelectedIndex == 11)
                        {
                            MailSuite.Support.Valuestore.MailItemToDate = dtToPicker.SelectedDate ?? dtToPicker.DisplayDate;
                        }
                    }
                    // GetDateValue also sets isDateValid for the options that need picked dates
                    // and shows its own warning. For other options isDateValid keeps whatever
                    // value it had.
                    MailSuite.Support.Valuestore.MailItemDateValue = GetDateValue();
 
                    // The button's content must be a StackPanel whose first child is an
                    // AccessText; the underscore in "_Finish" makes F its access key. If the
                    // layout differs, the failed cast is logged and the rest of the click goes on.
                    try
                    {
                        (((btnOk.Content as StackPanel).Children[0] as AccessText)).Text = "_Finish";
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", Ex.Message);
                    }
                    // Only the later pass with an accepted date closes the dialog. An invalid date
                    // leaves it open, and the next click rebuilds Recipientcollection from the
                    // start.
                    if (newplanner && isDateValid)
                    {
                        #region "Log Method Activity"
                        try
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected date range option: {0}", this.cmbDateRange.Text));
 
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected from date value: {0}", MailSuite.Support.Valuestore.MailItemFromDate));
 
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected to date value: {0}", MailSuite.Support.Valuestore.MailItemToDate));
 
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected mailbox count: {0}", MailSuite.Support.Valuestore.RecipientCollection.Count));
 
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("selected mail item date value: {0}", MailSuite.Support.Valuestore.MailItemDateValue));
 
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", string.Format("configured user name: {0}", MailSuite.Support.Valuestore.UserName));
                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", Ex.Message);
                        }
                        #endregion
                        // Setting DialogResult closes a window shown with ShowDialog and hands
                        // true to the caller.
                        this.DialogResult = true;
 
                    }
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", Ex.Message);
            }
        }
        #endregion

        #region Date range
        
        /// <summary>
        /// Matches the trimmed date-range combo text, ignoring case, and turns it into dates
        /// formatted "MM/dd/yyyy HH:mm:ss" with the time always 00:00:00. Ranges are written as
        /// "from to to", and the "/" in the format becomes the current culture's date separator.
        /// Unknown or empty text returns an empty string, and so does any exception, which is
        /// logged.
        /// </summary>
        private string GetDateValue()
        {
            string strDateValue = string.Empty;
            try
            {
                string dateRangeOption = cmbDateRange.Text.Trim();
 
                if (dateRangeOption != string.Empty)
                {
                    #region Anytime is Options 
                    // "anytime" yields the same value as "today": the start of the current day.
                    if (dateRangeOption.ToLower() == "anytime")
                    {
                        strDateValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    #endregion
 
                    #region Yesterday is Options 
                    else if (dateRangeOption.ToLower() == "yesterday")
                    {
                        strDateValue = DateTime.Now.AddDays(-1).Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    #endregion
 
                    #region Today is Options 
                    else if (dateRangeOption.ToLower() == "today")
                    {
                        strDateValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    #endregion
 
                    #region last 7 days Options 
                    else if (dateRangeOption.ToLower() == "in the last 7 days")
                    {
                        // Spans eight calendar days counting today: from midnight seven days back
                        // to midnight today.
                        strDateValue = string.Format("{0} to {1}", DateTime.Now.AddDays(-7).Date.ToString("MM/dd/yyyy HH:mm:ss"), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    #endregion
 
                    #region last week Options 
                    else if (dateRangeOption.ToLower() == "last week")
                    {
                        DayOfWeek day = DayOfWeek.Sunday;
                        System.DateTime Monday;
                        // Walks back from today until a Sunday, so the variable Monday ends up
                        // holding the latest Sunday on or before today; the loop body is empty.
                        for (Monday = System.DateTime.Today; Monday.DayOfWeek != day; Monday = Monday.AddDays(-1))
                        {

                        }
                        // Gives the previous Sunday-to-Saturday week. Example: on a Wednesday,
                        // Monday is the Sunday three days ago, so the range runs from the Sunday
                        // ten days ago to the Saturday four days ago.
                        DateTime LastWeekMonday = Monday.AddDays(-7);
                        DateTime LastWeekSunday = Monday.AddDays(-1);
                        strDateValue = string.Format("{0} to {1}", LastWeekMonday.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastWeekSunday.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    #endregion
 
                    #region this week Options 
                    else if (dateRangeOption.ToLower() == "this week")
                    {
                        DayOfWeek day = DayOfWeek.Sunday;
                        System.DateTime Monday;
                        for (Monday = System.DateTime.Today; Monday.DayOfWeek != day; Monday = Monday.AddDays(-1))
                        {

                        }
                        // Runs from that Sunday to the following Saturday; on a Wednesday, that is
                        // three days back to three days ahead.
                        DateTime ThisWeeksunday = Monday.AddDays(6);
                        strDateValue = string.Format("{0} to {1}", Monday.Date.ToString("MM/dd/yyyy HH:mm:ss"), ThisWeeksunday.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    #endregion
 
                    #region last month Options 
                    else if (dateRangeOption.ToLower() == "last month")
                    {
                        DateTime thismonth = System.DateTime.Today;
                        DateTime month = new DateTime(thismonth.Year, thismonth.Month, 1);
                        // AddMonths handles the change of year, so in January the range covers
                        // December of the previous year. The last date is the day before the first
                        // of this month, which follows month length and leap years.
                        DateTime temp = month.AddMonths(-1);
                        DateTime LastMonthfirstdate = new DateTime(temp.Year, temp.Month, 1);
                        DateTime LastMonthlastdate = new DateTime(month.Year, month.Month, 1).AddDays(-1);
                        strDateValue = string.Format("{0} to {1}", LastMonthfirstdate.Date.ToString("MM/dd/yyyy HH:mm:ss"), LastMonthlastdate.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    #endregion
 
                    #region this month Options 
                    else if (dateRangeOption.ToLower() == "this month")
                    {
                        // DaysInMonth gives the final day, for example 28 or 29 for February
                        // depending on the year.
                        DateTime first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime last = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        strDateValue = string.Format("{0} to {1}", first.Date.ToString("MM/dd/yyyy HH:mm:ss"), last.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    #endregion
 
                    #region On or Before option
 
                    else if (dateRangeOption.ToLower() == "on" || dateRangeOption.ToLower() == "on or before" || dateRangeOption.Trim().ToLower() == "on or after")
                    {
                        // "on", "on or before" and "on or after" all store only the picked day.
                        // The value does not record which of the three was chosen; that is kept
                        // only in MailItemDateOption.
                        if (dtFromPicker.SelectedDate == null)
                        {
                            isDateValid = false;
                            System.Windows.MessageBox.Show("Selected date is not valid", "Date selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            isDateValid = true;
                            // Presence is checked on SelectedDate, and the stored value comes from
                            // SelectedDate as well.
                            strDateValue = dtFromPicker.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss");
                        }
                    }
                    #endregion
 
                    #region Between Option
 
                    else if (dateRangeOption.ToLower() == "between")
                    {
                        // The From date is checked first, so with both dates missing only the
                        // 'From' warning appears. On either failure isDateValid is false and the
                        // result is empty.
                        if (dtFromPicker.SelectedDate == null)
                        {
                            isDateValid = false;
                            System.Windows.MessageBox.Show("Selected 'From' date is not valid", "Date selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if (dtToPicker.SelectedDate == null)
                        {
                            isDateValid = false;
                            System.Windows.MessageBox.Show("Selected 'To' date is not valid", "Date selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else
                        {
                            isDateValid = true;
                            strDateValue = string.Format("{0} to {1}", dtFromPicker.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"), dtToPicker.SelectedDate.Value.Date.ToString("MM/dd/yyyy HH:mm:ss"));
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Logged under the fixed module name "daterangefilter" rather than ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("daterangefilter", "GetDateValue()", ex.Message);
            }
            return strDateValue;
        } 
        #endregion

        /// <summary>
        /// Sets a false DialogResult, which the caller of ShowDialog receives, then closes the
        /// window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
