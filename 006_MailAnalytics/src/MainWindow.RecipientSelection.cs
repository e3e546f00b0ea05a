/*
 * Runs the first two pages of a report wizard: picking recipient mailboxes, then checking report
 * criteria and storing them. UserCollection holds the chosen mailboxes keyed by email address,
 * with name, distinguished name, alias and identity as the value. The list's rows are ListviewCol
 * objects whose MBItem drives the check box and whose MBColor marks search hits. The row and
 * select-all check box handlers keep UserCollection, the rows and the "x selected of y" label in
 * step, and IsEval caps selection at ExchMailboxLimit. The OK button calls IsPanelInitialized for
 * the current page, moves iCurrentIndex forward only when it passes, and fills Valuestore, which
 * later code reads.
 */
using ListviewCol = IxneVio.ListviewCol;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region "Functions"

        /// <summary>
        /// Handles a row check box being checked. Every row whose Tag equals the check box's Tag is
        /// added to UserCollection under its email address. When every row is selected, the
        /// select-all box is checked to match, and the count label is refreshed.
        /// </summary>
        private void ListviewUserCheckBox(object sender, RoutedEventArgs e)
        {
            string tagval = ((CheckBox)sender).Tag.ToString();
            // The query is lazy, and each ToList below runs it again over the current Items.
            IEnumerable<ListviewCol> filteredUserlist = from p in lvwSelectedUsers.Items.Cast<ListviewCol>() where p.Tag == tagval select p;
            if (IsEval)
            {
                // With no matching row nothing is added, and control falls through to the
                // select-all sync and label update.
                if (filteredUserlist.ToList().Count > 0)
                {
                    foreach (ListviewCol mailboxitem in filteredUserlist.ToList())
                    {
                        // The licence cap applies only when IsEval is set. Otherwise, in the branch
                        // below, any number of mailboxes can be added.
                        if (UserCollection.Count < ExchMailboxLimit)
                        {
                            UserCollection.Add(mailboxitem.MBEmailAddress, new[] { mailboxitem.MBName, mailboxitem.MBDistingName, mailboxitem.MBAlias, mailboxitem.MBIdentity });
                        }
                        else
                        {
                            var defaltrow = new List<ListviewCol>();

                            // Once the cap is reached, every row is rebuilt from UserCollection. A
                            // row is checked only if its email is already a key, so the box just
                            // clicked shows unchecked again. MBColor "No" clears any search
                            // highlight.
                            foreach (var item in lvwSelectedUsers.Items.Cast<ListviewCol>().ToList().Select(p => new ListviewCol() { Tag = p.Tag, MBItem = p.MBItem, MBName = p.MBName, MBEmailAddress = p.MBEmailAddress, MBDistingName = p.MBDistingName, MBAlias = p.MBAlias, MBIdentity = p.MBIdentity, MBType = p.MBType, MBColor = "No" }))
                            {
                                if (UserCollection.Keys.Contains(item.MBEmailAddress))
                                {
                                    var addcrow = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = true, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "No" };
                                    defaltrow.Add(addcrow);
                                }
                                else
                                {
                                    var addnewrow = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = false, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "No" };
                                    defaltrow.Add(addnewrow);
                                }
                            }
                            // The rows are replaced, not edited, and sorted by MBName. Every
                            // handler in this file that rebuilds the list sorts it the same way.
                            lvwSelectedUsers.ItemsSource = defaltrow.OrderBy(p => p.MBName);
                            MessageBox.Show(string.Format("The {0} allows you to generate report for {1} mailboxes only.", Valuestore.gstrLicenseType, ExchMailboxLimit), "Pelvera Office 365 Management Suite",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                            // Returning here skips the select-all sync and the label update, so
                            // the label keeps its count from the last change.
                            return;
                        }
                    }


                }

            }
            else
            {
                if (filteredUserlist.ToList().Count > 0)
                {
                    foreach (ListviewCol mailboxitem in filteredUserlist.ToList())
                    {
                        // Without a licence cap, every match is added at once.
                        UserCollection.Add(mailboxitem.MBEmailAddress,
                            new[]
                            {
                                mailboxitem.MBName, mailboxitem.MBDistingName, mailboxitem.MBAlias,
                                mailboxitem.MBIdentity
                            });


                    }

                }
            }
            // Counts equal means every row is selected, for example 12 rows and 12 keys. The
            // Checked handler is detached around the assignment so that ChkSelectAll_Checked does
            // not run and clear and rebuild the whole list.
            if (lvwSelectedUsers.Items.Count == UserCollection.ToList().Count)
            {
                ChkSelectAll.Checked -= ChkSelectAll_Checked;
                ChkSelectAll.IsChecked = true;
                ChkSelectAll.Checked += ChkSelectAll_Checked;
            }
            lblRowCount.Visibility = Visibility.Visible;
            lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);

        }
        /// <summary>
        /// Handles a row check box being cleared. The matching rows' email addresses are removed
        /// from UserCollection, select-all is unchecked if any row is now unselected, and the count
        /// label is updated.
        /// </summary>
        private void ListviewUserCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            {
                var tagval = ((CheckBox)sender).Tag.ToString();
                IEnumerable<ListviewCol> filteredUserlist = from p in lvwSelectedUsers.Items.Cast<ListviewCol>() where p.Tag == tagval select p;
                if (filteredUserlist.ToList().Count > 0)
                {
                    foreach (ListviewCol mailboxitem in filteredUserlist.ToList())
                    {
                        UserCollection.Remove(mailboxitem.MBEmailAddress);
                    }
                }
                // The Unchecked handler is detached while IsChecked is set to false. Otherwise
                // ChkSelectAll_Unchecked would clear UserCollection and untick every remaining
                // row.
                if (lvwSelectedUsers.Items.Count != UserCollection.ToList().Count)
                {
                    ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                    ChkSelectAll.IsChecked = false;
                    ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                }

                lblRowCount.Visibility = Visibility.Visible;
                lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);

            }
        }

        /// <summary>
        /// Selects all rows by clearing UserCollection and rebuilding it, with the rows, from the
        /// list's current items. In eval mode only the first ExchMailboxLimit rows, in current list
        /// order, are checked and added. Errors are logged and not rethrown.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guards against the event arriving when the box is not in fact checked.
                if (ChkSelectAll.IsChecked == true)
                {
                    UserCollection.Clear();
                    var defaltrow = new List<ListviewCol>();
                    // This is a lazy projection into fresh copies. Each ToList below builds new
                    // copies from whatever Items holds at that moment.
                    var users = lvwSelectedUsers.Items.Cast<ListviewCol>().ToList().Select(p => new ListviewCol() { Tag = p.Tag, MBItem = p.MBItem, MBName = p.MBName, MBEmailAddress = p.MBEmailAddress, MBDistingName = p.MBDistingName, MBAlias = p.MBAlias, MBIdentity = p.MBIdentity, MBType = p.MBType, MBColor = "No" });
                    if (IsEval)
                    {
                        foreach (var mailbox in users.ToList())
                        {
                            // Example with a limit of 5 and 8 rows: rows 1 to 5 are added and
                            // checked, and rows 6 to 8 stay unchecked.
                            if (UserCollection.Count < ExchMailboxLimit)
                            {
                                var addcrow = new ListviewCol() { Tag = mailbox.MBEmailAddress, MBItem = true, MBName = mailbox.MBName, MBEmailAddress = mailbox.MBEmailAddress, MBDistingName = mailbox.MBDistingName, MBAlias = mailbox.MBAlias, MBIdentity = mailbox.MBIdentity, MBType = mailbox.MBType, MBColor = "No" };
                                defaltrow.Add(addcrow);
                                UserCollection.Add(mailbox.MBEmailAddress, new[] { mailbox.MBName, mailbox.MBDistingName, mailbox.MBAlias, mailbox.MBIdentity });

                            }

                            else
                            {
                                var addnewrow = new ListviewCol() { Tag = mailbox.MBEmailAddress, MBItem = false, MBName = mailbox.MBName, MBEmailAddress = mailbox.MBEmailAddress, MBDistingName = mailbox.MBDistingName, MBAlias = mailbox.MBAlias, MBIdentity = mailbox.MBIdentity, MBType = mailbox.MBType, MBColor = "No" };
                                defaltrow.Add(addnewrow);
                            }
                        }
                        lvwSelectedUsers.ItemsSource = defaltrow.OrderBy(p => p.MBName);
                        lblRowCount.Visibility = Visibility.Visible;
                        lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);
                        // Past five rows, the select-all box is unticked again without firing the
                        // Unchecked handler, so the partial selection just made is kept. The
                        // licence message is then shown.
                        if (users.ToList().Count > 5)
                        {
                            ChkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                            ChkSelectAll.IsChecked = false;
                            ChkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                            MessageBox.Show(string.Format("The {0} allows you to generate report for {1} mailboxes only.",Valuestore.gstrLicenseType, ExchMailboxLimit), "Pelvera Office 365 Management Suite",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }


                    }
                    else
                    {

                        // Without a cap, every row is checked and added under its email address.
                        foreach (var mailbox in users.ToList())
                        {
                            var addnewrow = new ListviewCol() { Tag = mailbox.MBEmailAddress, MBItem = true, MBName = mailbox.MBName, MBEmailAddress = mailbox.MBEmailAddress, MBDistingName = mailbox.MBDistingName, MBAlias = mailbox.MBAlias, MBIdentity = mailbox.MBIdentity, MBType = mailbox.MBType, MBColor = "No" };
                            defaltrow.Add(addnewrow);
                            UserCollection.Add(mailbox.MBEmailAddress, new[] { mailbox.MBName, mailbox.MBDistingName, mailbox.MBAlias, mailbox.MBIdentity });
                        }
                        lvwSelectedUsers.ItemsSource = defaltrow.OrderBy(p => p.MBName);
                        lblRowCount.Visibility = Visibility.Visible;
                        lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);

                    }


                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Clears the whole selection. UserCollection is emptied and every row is rebuilt
        /// unchecked, then the label shows zero selected. Errors are logged and swallowed.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs only when the box is actually unchecked. Programmatic unchecks elsewhere
                // detach this handler first, so they never reach it.
                if (ChkSelectAll.IsChecked == false)
                {
                    UserCollection.Clear();


                    var defaltrow = new List<ListviewCol>();
                    var users = lvwSelectedUsers.Items.Cast<ListviewCol>().ToList().Select(p => new ListviewCol() { Tag = p.Tag, MBItem = p.MBItem, MBName = p.MBName, MBEmailAddress = p.MBEmailAddress, MBDistingName = p.MBDistingName, MBAlias = p.MBAlias, MBIdentity = p.MBIdentity, MBType = p.MBType, MBColor = "No" });
                    foreach (var mailbox in users.ToList())
                    {
                        var addnewrow = new ListviewCol() { Tag = mailbox.MBEmailAddress, MBItem = false, MBName = mailbox.MBName, MBEmailAddress = mailbox.MBEmailAddress, MBDistingName = mailbox.MBDistingName, MBAlias = mailbox.MBAlias, MBIdentity = mailbox.MBIdentity, MBType = mailbox.MBType, MBColor = "No" };
                        defaltrow.Add(addnewrow);
                    }
                    lvwSelectedUsers.ItemsSource = defaltrow.OrderBy(p => p.MBName);
                    lblRowCount.Visibility = Visibility.Visible;
                    lblRowCount.Content = string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// Finds mailboxes by text without filtering the list. Every row is kept, and rows whose
        /// name or email address contains the trimmed search text, ignoring case, get MBColor
        /// "Yes". All other rows get "No". Check states are copied across unchanged.
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var foundrecord = false;
                var defaltrow = new List<ListviewCol>();
                var find = txtSearchUser.Text.Trim();
                // Reads the current Items before ItemsSource is replaced below. A row whose check
                // throws is logged and left out of the rebuilt list.
                foreach (var user in lvwSelectedUsers.Items)
                {
                    try
                    {
                        // An empty search clears every highlight. Because foundrecord stays false,
                        // it also shows "No object found".
                        if (find != "")
                        {
                            // The name is tested first, and the email only if the name misses. A
                            // row matching both is still added only once.
                            if (((ListviewCol)user).MBName.ToLower().Contains(find.ToLower()))
                            {
                                var addnewrow = new ListviewCol()
                                {
                                    Tag = ((ListviewCol)user).MBEmailAddress,
                                    MBItem = ((ListviewCol)user).MBItem,
                                    MBName = ((ListviewCol)user).MBName,
                                    MBEmailAddress = ((ListviewCol)user).MBEmailAddress,
                                    MBDistingName = ((ListviewCol)user).MBDistingName,
                                    MBAlias = ((ListviewCol)user).MBAlias,
                                    MBIdentity = ((ListviewCol)user).MBIdentity,
                                    MBType = ((ListviewCol)user).MBType,
                                    MBColor = "Yes"
                                };


                                defaltrow.Add(addnewrow);
                                foundrecord = true;
                            }
                            else if (((ListviewCol)user).MBEmailAddress.ToLower().Contains(find.ToLower()))
                            {
                                var addnewrow = new ListviewCol() { Tag = ((ListviewCol)user).MBEmailAddress, MBItem = ((ListviewCol)user).MBItem, MBName = ((ListviewCol)user).MBName, MBEmailAddress = ((ListviewCol)user).MBEmailAddress, MBDistingName = ((ListviewCol)user).MBDistingName, MBAlias = ((ListviewCol)user).MBAlias, MBIdentity = ((ListviewCol)user).MBIdentity, MBType = ((ListviewCol)user).MBType, MBColor = "Yes" };
                                defaltrow.Add(addnewrow);
                                foundrecord = true;
                            }
                            else
                            {
                                var addnewrow = new ListviewCol() { Tag = ((ListviewCol)user).MBEmailAddress, MBItem = ((ListviewCol)user).MBItem, MBName = ((ListviewCol)user).MBName, MBEmailAddress = ((ListviewCol)user).MBEmailAddress, MBDistingName = ((ListviewCol)user).MBDistingName, MBAlias = ((ListviewCol)user).MBAlias, MBIdentity = ((ListviewCol)user).MBIdentity, MBType = ((ListviewCol)user).MBType, MBColor = "No" };
                                defaltrow.Add(addnewrow);
                            }


                        }
                        else
                        {
                            var addnewrow = new ListviewCol() { Tag = ((ListviewCol)user).MBEmailAddress, MBItem = ((ListviewCol)user).MBItem, MBName = ((ListviewCol)user).MBName, MBEmailAddress = ((ListviewCol)user).MBEmailAddress, MBDistingName = ((ListviewCol)user).MBDistingName, MBAlias = ((ListviewCol)user).MBAlias, MBIdentity = ((ListviewCol)user).MBIdentity, MBType = ((ListviewCol)user).MBType, MBColor = "No" };
                            defaltrow.Add(addnewrow);
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
                    }
                }
                lvwSelectedUsers.ItemsSource = defaltrow.OrderBy(p => p.MBName);
                // Shown only when no row matched. The list has already been rebuilt with all
                // highlights cleared.
                if (!foundrecord)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
            }
        }

        /// <summary>
        /// Advances the wizard. The current page must pass IsPanelInitialized before iCurrentIndex
        /// moves. Moving to page 1 swaps the mailbox panels for the criteria panel, and reaching 2
        /// sets DialogResult to true. The header text is refreshed in either case.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Fromvariable = false;
                var IsInitialized = false;

                // The non-working-hours report first needs the From date to be no later than the
                // To date. If either picker has no date, the nullable comparison is false and the
                // warning is shown, so the page is not validated.
                if (MailSuite.Support.Valuestore.ReportId == "Mails_ON_Nw_Hours")
                {

                    if (dtpFrom.SelectedDate <= dtpTo.SelectedDate)
                    {
                        Fromvariable = true;
                    }
                    if (Fromvariable)
                    {

                        // Runs page validation, which on page 1 also writes the criteria into
                        // Valuestore.
                        IsInitialized = IsPanelInitialized(iCurrentIndex);
                    }
                    else
                    {
                        MessageBox.Show("Please select a Valid Date Range", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
                else
                {
                    IsInitialized = IsPanelInitialized(iCurrentIndex);
                }


                // iCurrentIndex is the wizard page index. It moves forward only when the current page
                // passes its checks: 0 is mailboxes, 1 is criteria, and 2 closes the dialog.
                if (IsInitialized)
                {
                    iCurrentIndex++;
                    backbutton.IsEnabled = false;
                }

                // Page 1 setup hides the mailbox list, pickers, filter tabs, folder selection and
                // count label, then shows the criteria grid. It enables Back and Generate.
                if (iCurrentIndex == 1)
                {
                    lblRowCount.Visibility = Visibility.Collapsed;
                    grdMailboxSelection.Visibility = Visibility.Collapsed;
                    grdReportCriteria.Visibility = Visibility.Collapsed;

                    spRecipientPickers.Visibility = Visibility.Collapsed;
                    dockMailboxList.Visibility = Visibility.Collapsed;
                    tabFilterOptions.Visibility = Visibility.Collapsed;
                    spFolderSelection.Visibility = Visibility.Collapsed;


                    grdReportCriteria.Visibility = Visibility.Visible;
                    backbutton.IsEnabled = true;
                    generatebutton.IsEnabled = true;

                    spSubjectFilter.Visibility = Visibility.Visible;
                    spBodyFilter.Visibility = Visibility.Visible;
                    // Subject and body keyword filters are hidden for the non-working-hours
                    // report. For every other report they stay visible.
                    if (strReportId == "Mails_ON_Nw_Hours")
                    {
                        spSubjectFilter.Visibility = Visibility.Collapsed;
                        spBodyFilter.Visibility = Visibility.Collapsed;

                    }

                    // This cast assumes the generate button's content is a StackPanel whose first
                    // child is an AccessText. If the layout differs, the error is logged and the
                    // button keeps its old caption. The underscore makes F the access key.
                    try
                    {
                        ((AccessText)((StackPanel)generatebutton.Content).Children[0]).Text = "_Finish";
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
                    }
                }
                else if (iCurrentIndex == 2)
                {
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    DialogResult = true;

                }

                ShowItems();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
            }
        }

        /// <summary>
        /// Cancels the wizard: the dialog closes with a false result.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Sets the header title and description for pages 0 and 1. For any other index the header
        /// is left as it is.
        /// </summary>
        private void ShowItems()
        {
            if (iCurrentIndex == 0)
            {
                lblWizardTitle.Content = "Recipient Mailboxes";
                lblWizardDescription.Content = "Select the recipient mailboxes to fetch mail items";
            }
            else if (iCurrentIndex == 1)
            {
                lblWizardTitle.Content = "Report Criteria";
                lblWizardDescription.Content = "Select report criteria for which you want to view mail items";

            }

        }
        /// <summary>
        /// Validates the page given by index and reports whether the wizard may move on. Page 0
        /// requires at least one selected mailbox. Page 1 gathers the criteria in a fixed order and
        /// stops at the first check that fails. Any other index returns true without checks.
        /// </summary>
        private bool IsPanelInitialized(int numvalue)
        {
            var returnresult = true;
            if (numvalue == 0)
            {
                if (UserCollection.Count == 0)
                {
                    MessageBox.Show("Select atleast one Mailbox to proceed.", "Mailbox Selection", MessageBoxButton.OK, MessageBoxImage.Information);
                    returnresult = false;
                }

            }
            else if (numvalue == 1)
            {
                // A fresh recipient dictionary is made on every attempt, so a retry after a failed
                // check does not carry earlier entries.
                Recipientcollection = new Dictionary<string, string[]>();
                GetSelectedFoldersforAnalytics();
                MailSuite.Support.Valuestore.strAnalyticsDateRange = cmbDateRange.Text.Trim();
                // Runs before the date check, because GetSelectedDateValueRange reads the
                // non-working-hours collections this step may fill.
                checkboxMailsOnNonWorkingHours();
                returnresult = GetSelectedDateValueRange();
                if (returnresult)
                {
                    GetSelectedTimeRangeValues();
                    GetSelectedSubjectValues();
                    GetSelectedBodyKeywordValues();
                    // Each size check runs only if the one before it passed. The chain is mail
                    // item size, then attachment size, then file formats.
                    returnresult = GetMailItemSelectedSizeRangeandValues();
                    if (returnresult)
                    {
                        returnresult = GetAttachmentFileSizeRangeandValues();

                    }
                    if (returnresult)
                    {
                        // The extension list is reset for every report but filled only for MAA4,
                        // so other reports always see it empty.
                        MailSuite.Support.Valuestore.lstAnalyticsFileExtension = new List<string>();
                        if (strReportId == "MAA4")
                        {
                            returnresult = GetSelectedFileFormatforAnalytics();
                        }
                    }
                    if (returnresult)
                    {
                        // Recipients are saved only after every criterion has passed.
                        SaveSelectedRecipientCollections();
                    }
                }

            }
            return returnresult;

        }


        /// <summary>
        /// Publishes the selection to Valuestore. The report is marked as covering specific
        /// mailboxes, not all of them. Each UserCollection entry is copied with its four values
        /// into Recipientcollection, which is then handed to Valuestore.RecipientCollection as the
        /// same object. A failure on one entry is logged and the loop goes on.
        /// </summary>
        private void SaveSelectedRecipientCollections()
        {

            try
            {

                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                foreach (var item in UserCollection)
                {
                    try
                    {
                        Recipientcollection.Add(item.Key, new[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
                    }

                }

                Valuestore.RecipientCollection = Recipientcollection;

                // When amr is false, rows still checked in the list are also added under their
                // email address, if the lookup by MBName finds no key. Because this is the
                // dictionary already given to Valuestore, these additions appear there too.
                if (!amr)
                {
                    foreach (var itemchecked in lvwSelectedUsers.Items.Cast<ListviewCol>().ToList().Where(p => p.MBItem))
                    {
                        if ((Recipientcollection.Cast<KeyValuePair<string, string[]>>().Where(item => item.Key == itemchecked.MBName)).ToList().Count == 0)
                        {
                            Recipientcollection.Add(itemchecked.MBEmailAddress, new[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveSelectedRecipientCollections()", ex.Message);
            }
        }

        /// <summary>
        /// Turns the date-range combo text into Valuestore.strAnalyticsDateValue, either as one
        /// date or as "from to to". Dates use the MM/dd/yyyy pattern, and .NET swaps the "/" for
        /// the current culture's date separator. Returns false when a needed date picker is empty.
        /// It also returns false for the non-working-hours report when no time or date condition
        /// has been collected. Text that matches no option leaves the value unchanged and returns
        /// true.
        /// </summary>
        private bool GetSelectedDateValueRange()
        {
            var rangeselection = true;
            try
            {
                MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Empty;
                var strSelRange = cmbDateRange.Text.Trim();
                if (strSelRange.ToLower() == "yesterday")
                {
                    DateTime strFormat = DateTime.Now;
                    DateTime yesterday = strFormat.AddDays(-1);
                    strFormat = yesterday.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = strFormat.ToString("MM/dd/yyyy");
                }
                else if (strSelRange.ToLower() == "today")
                {
                    DateTime strFormat = DateTime.Now;
                    strFormat = strFormat.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = strFormat.ToString("MM/dd/yyyy");
                }
                else if (strSelRange.ToLower() == "last 7 days")
                {
                    var strFormat = DateTime.Now;
                    // Going back six days, not seven, gives seven days counting today: Monday to
                    // Sunday when today is Sunday.
                    DateTime minus7 = strFormat.AddDays(-6);
                    strFormat = minus7.Date;
                    var from = strFormat.ToString("MM/dd/yyyy");
                    strFormat = DateTime.Now;
                    strFormat = strFormat.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                }
                else if (strSelRange.ToLower() == "last week")
                {
                    // The loop walks back to the most recent Sunday, which is today when today is
                    // Sunday. Despite the variable names, last week runs from the Sunday before
                    // that back seven days to the Saturday just gone. For example, on a Wednesday
                    // it covers Sunday ten days ago through Saturday four days ago.
                    var lastWeek = DayOfWeek.Sunday;
                    DateTime thisWeeksMonday = DateTime.Today;
                    while (thisWeeksMonday.DayOfWeek != lastWeek)
                        thisWeeksMonday = thisWeeksMonday.AddDays(-1);

                    DateTime lastWeeksMonday = thisWeeksMonday.AddDays(-7);
                    var lastWeeksSunday = thisWeeksMonday.AddDays(-1);
                    var strFormat = lastWeeksMonday.Date;
                    var from = strFormat.ToString("MM/dd/yyyy");
                    strFormat = lastWeeksSunday.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                }
                else if (strSelRange.ToLower() == "this week")
                {
                    var thisweek = DayOfWeek.Sunday;
                    DateTime startWeek = DateTime.Today;
                    // This week runs from the most recent Sunday up to today, so on a Sunday both
                    // ends are today.
                    while (startWeek.DayOfWeek != thisweek)
                        startWeek = startWeek.AddDays(-1);
                    DateTime thisWeekend = DateTime.Today;
                    var strFormat = startWeek.Date;
                    var from = strFormat.ToString("MM/dd/yyyy");
                    strFormat = thisWeekend.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                }
                else if (strSelRange.ToLower() == "last month")
                {
                    var lastmonth = DateTime.Today;
                    // The range runs from one month before the first of this month to the day
                    // before the first of this month. That covers the whole previous month,
                    // whatever its length, including across a year boundary.
                    var firstDayOfLastMonth = new DateTime(lastmonth.Year, lastmonth.Month, 1);
                    var firstday = firstDayOfLastMonth.AddMonths(-1);
                    var endday = firstDayOfLastMonth.AddDays(-1);
                    var strFormat = firstday.Date;
                    var from = strFormat.ToString("MM/dd/yyyy");
                    strFormat = endday.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                }
                else if (strSelRange.ToLower() == "this month")
                {
                    DateTime thismonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    var strFormat = thismonth.Date;
                    var from = strFormat.ToString("MM/dd/yyyy");
                    DateTime morndate = DateTime.Today;
                    strFormat = morndate.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                }
                else if (strSelRange.ToLower() == "on" || strSelRange.ToLower() == "on or before" || strSelRange.Trim().ToLower() == "on or after")
                {
                    if (dtpFrom.SelectedDate != null)
                    {
                        var strFormat = dtpFrom.SelectedDate.Value;
                        MailSuite.Support.Valuestore.strAnalyticsDateValue = strFormat.ToString("MM/dd/yyyy");
                    }
                    else
                    {
                        MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                        rangeselection = false;
                    }
                }
                else if (strSelRange.ToLower() == "between")
                {
                    if (dtpFrom.SelectedDate != null)
                    {
                        if (dtpTo.SelectedDate != null)
                        {
                            var strFormat = dtpFrom.SelectedDate.Value;
                            var from = strFormat.ToString("MM/dd/yyyy");
                            strFormat = dtpTo.SelectedDate.Value;
                            MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format("{0} to {1}", from, strFormat.ToString("MM/dd/yyyy"));
                        }
                        else
                        {
                            MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                            rangeselection = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                        rangeselection = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedDateValueRange()", ex.Message);
            }

            // The non-working-hours report needs at least one entry in either of its two
            // collections. The message asks only for a time range when a single-day option is
            // chosen, and for any of the conditions otherwise.
            if (strReportId == "Mails_ON_Nw_Hours" && MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection.Count == 0 && MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours.Count == 0)
            {
                rangeselection = false;
                if (cmbDateRange.Text == "Today" || cmbDateRange.Text == "Yesterday" || cmbDateRange.Text == "On")
                {
                    MessageBox.Show("Please select the time range for Non-Working Hours ", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    MessageBox.Show("Please specify atleast one search condition to proceed, a Holiday or Non-Working Hours or Weekly Holiday", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }



            return rangeselection;
        }

        #endregion
        /// <summary>
        /// Stores the summarize-by choice in Valuestore.strAnalyticsTimeValue when summarizing is
        /// checked, and an empty string otherwise, so a value from an earlier run is cleared.
        /// </summary>
        private void GetSelectedTimeRangeValues()
        {
            try
            {
                if (chkSummarize.IsChecked == true)
                {
                    MailSuite.Support.Valuestore.strAnalyticsTimeValue = cmbSummarizedBy.Text.Trim();
                }
                else
                {
                    MailSuite.Support.Valuestore.strAnalyticsTimeValue = "";
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedTimeRangeValues", ex.Message);
            }
        }
    }
}
