/*
 * Drives a two-page WPF selection dialog: on page 0 the user picks mailboxes (select all, clear
 * all, search highlighting), and on page 1 the user sets report criteria before finishing. The
 * chosen mailboxes live in TrafficUserCollection. The list view mirrors them by rebuilding fresh
 * ListviewCol copies, whose MBItem flag marks each row, and rebinding lvwSelectedUsers sorted by
 * MBAlias. btnOk_Click asks PageNav to validate the current page and, on success, advances
 * CurrentPage from 0 to 1 and then to 2, where DialogResult is set. On page 1, PageNav runs a
 * chain of readers that write criteria into static MailSuite.Support.Valuestore fields, stops at
 * the first one that returns false, and ends by publishing the recipient dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using System.Runtime.CompilerServices;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        #region ChkSelectAll_Checked
        /// <summary>
        /// Selects every listed mailbox by rebuilding both TrafficUserCollection and the bound
        /// rows. In trial mode only the first ExchMailboxLimit rows, in the order the list shows
        /// them now, are marked selected and recorded. The Checked event fires only on a change to
        /// true, yet the IsChecked test still guards against other callers.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (chkSelectAll.IsChecked == true)
                {
                    // Starts from an empty selection so that checking the box twice does not add
                    // duplicate TrafficLogUserSelection entries.
                    TrafficUserCollection.Clear();
                    List<ListviewCol> SourceItems = new List<ListviewCol>();
                    // This query is deferred and reads lvwSelectedUsers.Items each time it is
                    // enumerated, so each ToList call below takes a fresh snapshot of whatever the
                    // list holds at that moment.
                    IEnumerable<ListviewCol> ListItems = lvwSelectedUsers.Items.Cast<ListviewCol>().Select((ListviewCol Item) => Item);
                    if (_isTrial)
                    {
                        // ToList copies the rows before ItemsSource is replaced further down, so
                        // the loop never enumerates a collection that is being swapped out.
                        foreach (ListviewCol item in ListItems.ToList<ListviewCol>())
                        {
                            // TrafficUserCollection grows by one per selected row, so its Count
                            // doubles as the running tally. With a limit of 3 and 8 rows, rows 1
                            // to 3 get MBItem true and an entry each, and rows 4 to 8 take the
                            // else branch.
                            if (TrafficUserCollection.Count < ExchMailboxLimit)
                            {
                                ListviewCol SourceItem = new ListviewCol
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
                                SourceItems.Add(SourceItem);
                                MailSuite.Support.Valuestore.TrafficLogUserSelection mailboxData_Value = new MailSuite.Support.Valuestore.TrafficLogUserSelection
                                {
                                    EmailAddress = item.MBEmailAddress,
                                    Username = item.MBName,
                                    ObjectType = UserObjectType
                                };
                                TrafficUserCollection.Add(mailboxData_Value);

                            }
                            else
                            {
                                // Rows past the trial limit are still copied into the list so they
                                // stay visible, but with MBItem false and no entry in
                                // TrafficUserCollection.
                                ListviewCol SourceItem = new ListviewCol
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
                                SourceItems.Add(SourceItem);
                            }
                        }
                        // Binds a deferred ordered query, so the rows appear sorted by MBAlias
                        // whatever order SourceItems was built in.
                        lvwSelectedUsers.ItemsSource = (from k in SourceItems
                                             orderby k.MBAlias
                                             select k);
                        lblSelectionCount.Visibility = Visibility.Visible;
                        // Reports the capped count against the full row count. With the example
                        // above it reads "3 selected of 8."
                        lblSelectionCount.Content = string.Format("{0} selected of {1}.", TrafficUserCollection.Count, lvwSelectedUsers.Items.Count);
                        // The threshold here is the literal 5, not ExchMailboxLimit. When it is
                        // exceeded, the box is reset and the user is told about the limit, while
                        // the capped selection already made is kept.
                        if (ListItems.ToList<ListviewCol>().Count > 5)
                        {
                            // Detaching the Unchecked handler while IsChecked is forced to false
                            // stops ChkSelectAll_Unchecked from running and wiping the capped
                            // selection just built. Reattaching restores normal behaviour for
                            // later clicks.
                            chkSelectAll.Unchecked -= ChkSelectAll_Unchecked;
                            chkSelectAll.IsChecked = new bool?(false);
                            chkSelectAll.Unchecked += ChkSelectAll_Unchecked;
                            MessageBox.Show(string.Format("The {0} allows you to generate report for {1} mailboxes only.", MailSuite.Support.Valuestore.gstrLicenseType, ExchMailboxLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        // Without the trial cap, every row is marked selected and recorded, so the
                        // label shows N selected of N.
                        foreach (ListviewCol item2 in ListItems.ToList<ListviewCol>())
                        {
                            ListviewCol SourceItem2 = new ListviewCol
                            {
                                Tag = item2.MBEmailAddress,
                                MBItem = true,
                                MBName = item2.MBName,
                                MBEmailAddress = item2.MBEmailAddress,
                                MBDistingName = item2.MBDistingName,
                                MBAlias = item2.MBAlias,
                                MBIdentity = item2.MBIdentity,
                                MBType = item2.MBType,
                                MBColor = "No"
                            };
                            SourceItems.Add(SourceItem2);
                            MailSuite.Support.Valuestore.TrafficLogUserSelection mailboxData_Value2 = new MailSuite.Support.Valuestore.TrafficLogUserSelection
                            {
                                EmailAddress = item2.MBEmailAddress,
                                Username = item2.MBName,
                                ObjectType = UserObjectType
                            };
                            TrafficUserCollection.Add(mailboxData_Value2);
                        }
                        lvwSelectedUsers.ItemsSource = (from k in SourceItems
                                             orderby k.MBAlias
                                             select k);
                        lblSelectionCount.Visibility = Visibility.Visible;
                        lblSelectionCount.Content = string.Format("{0} selected of {1}.", TrafficUserCollection.Count, lvwSelectedUsers.Items.Count);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", exception.Message);
            }
        }
        #endregion
        #region ChkSelectAll_Unchecked
        /// <summary>
        /// Clears the whole selection. TrafficUserCollection is emptied and every row is rebuilt
        /// with MBItem false. Row data other than MBItem and MBColor is carried over unchanged.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (chkSelectAll.IsChecked == false)
                {
                    // This handler has no trial branch, so clearing always empties the selection
                    // entirely.
                    TrafficUserCollection.Clear();
                    List<ListviewCol> SourceItems = new List<ListviewCol>();
                    foreach (ListviewCol item in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(ListviewCol=> ListviewCol).ToList<ListviewCol>())
                    {
                        ListviewCol SourceItem = new ListviewCol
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
                        SourceItems.Add(SourceItem);
                    }
                    lvwSelectedUsers.ItemsSource = (from k in SourceItems
                                         orderby k.MBAlias
                                         select k);
                    lblSelectionCount.Visibility = Visibility.Visible;
                    // Because the collection was just cleared, the label always reads "0 selected
                    // of N." here.
                    lblSelectionCount.Content = string.Format("{0} selected of {1}.", TrafficUserCollection.Count, lvwSelectedUsers.Items.Count);
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", exception.Message);
            }
        }
        #endregion
        #region btnSearchUser_Click
        /// <summary>
        /// Highlights the rows that match the search text without filtering any out. Every row is
        /// rebuilt, keeping its MBItem selection, and MBColor is set to "Yes" for a match and "No"
        /// otherwise. The list is then rebound sorted by MBAlias.
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool SearchObject = false;
                List<ListviewCol> SourceItems = new List<ListviewCol>();
                // The search text is trimmed, so text made only of spaces counts as empty and
                // clears every highlight.
                string SearchCriteria = txtSearch.Text.Trim();
                foreach (ListviewCol SourceObject in lvwSelectedUsers.Items)
                {
                    try
                    {
                        // Matching is a case-insensitive substring test on the name first, then on
                        // the email address. A row matching both is added once, through the name
                        // branch.
                        if (SearchCriteria != string.Empty)
                        {
                            // For example, the search text "ANN" matches a row named "Joanne",
                            // because both sides are lower-cased before Contains is called.
                            if (SourceObject.MBName.ToLower().Contains(SearchCriteria.ToLower()))
                            {
                                ListviewCol SourceItem = new ListviewCol
                                {
                                    Tag = SourceObject.MBEmailAddress,
                                    MBItem = SourceObject.MBItem,
                                    MBName = SourceObject.MBName,
                                    MBEmailAddress = SourceObject.MBEmailAddress,
                                    MBDistingName = SourceObject.MBDistingName,
                                    MBAlias = SourceObject.MBAlias,
                                    MBIdentity = SourceObject.MBIdentity,
                                    MBType = SourceObject.MBType,
                                    MBColor = "Yes"
                                };
                                SourceItems.Add(SourceItem);
                                SearchObject = true;
                            }
                            else if (SourceObject.MBEmailAddress.ToLower().Contains(SearchCriteria.ToLower()))
                            {
                                // Rows whose name does not match can still match on the email
                                // address. For example, "sales" matches an address that contains
                                // that word even when the display name does not.
                                ListviewCol SourceItem = new ListviewCol
                                {
                                    Tag = SourceObject.MBEmailAddress,
                                    MBItem = SourceObject.MBItem,
                                    MBName = SourceObject.MBName,
                                    MBEmailAddress = SourceObject.MBEmailAddress,
                                    MBDistingName = SourceObject.MBDistingName,
                                    MBAlias = SourceObject.MBAlias,
                                    MBIdentity = SourceObject.MBIdentity,
                                    MBType = SourceObject.MBType,
                                    MBColor = "Yes"
                                };
                                SourceItems.Add(SourceItem);
                                SearchObject = true;
                            }
                            else
                            {
                                // A row with no match keeps its selection state and loses any
                                // highlight from an earlier search.
                                ListviewCol SourceItem = new ListviewCol
                                {
                                    Tag = SourceObject.MBEmailAddress,
                                    MBItem = SourceObject.MBItem,
                                    MBName = SourceObject.MBName,
                                    MBEmailAddress = SourceObject.MBEmailAddress,
                                    MBDistingName = SourceObject.MBDistingName,
                                    MBAlias = SourceObject.MBAlias,
                                    MBIdentity = SourceObject.MBIdentity,
                                    MBType = SourceObject.MBType,
                                    MBColor = "No"
                                };
                                SourceItems.Add(SourceItem);
                            }
                        }
                        else
                        {
                            // With empty search text, every row is reset to "No" and SearchObject
                            // stays false, so the "No object found" box still appears.
                            ListviewCol SourceItem = new ListviewCol
                            {
                                Tag = SourceObject.MBEmailAddress,
                                MBItem = SourceObject.MBItem,
                                MBName = SourceObject.MBName,
                                MBEmailAddress = SourceObject.MBEmailAddress,
                                MBDistingName = SourceObject.MBDistingName,
                                MBAlias = SourceObject.MBAlias,
                                MBIdentity = SourceObject.MBIdentity,
                                MBType = SourceObject.MBType,
                                MBColor = "No"
                            };
                            SourceItems.Add(SourceItem);
                        }
                    }
                    catch (Exception exception)
                    {
                        // This catch is per row. A row that throws, for example on a null name or
                        // address, is logged and left out of the rebuilt list, while the remaining
                        // rows are still processed.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", exception.Message);
                    }
                }
                // Rebinding replaces the row objects, so later handlers read the MBColor and
                // MBItem values written here.
                lvwSelectedUsers.ItemsSource = (from k in SourceItems
                                     orderby k.MBAlias
                                     select k);
                // SearchObject is set only in the two match branches, so this box appears whenever
                // no row matched.
                if (!SearchObject)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exception2)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", exception2.Message);
            }
        }
        #endregion
        #region btnOk_Click
        /// <summary>
        /// Handles both Next and Finish. It validates the current page through PageNav, moves
        /// CurrentPage forward on success, lays out the page now shown, and restores the date-range
        /// controls afterwards.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool CanValidate = false;
                bool ValidatePage = false;
                // This report checks the date pickers before the page validation runs. The check
                // runs on page 0 as well as page 1, so an invalid range blocks both steps.
                if (MailSuite.Support.Valuestore.ReportId == "Mails_ON_Nw_Hours")
                {
                    // This is a lifted comparison on DateTime?. If either picker has no date, it
                    // evaluates to false, so an empty picker takes the invalid-range path.
                    if (dpFromDate.SelectedDate <= dpToDate.SelectedDate)
                    {
                        CanValidate = true;
                    }
                    if (CanValidate)
                    {
                        // PageNav shows its own messages, so a false result here needs no further
                        // message.
                        ValidatePage = PageNav(CurrentPage);
                    }
                    else
                    {
                        MessageBox.Show("Please select a Valid Date Range", "Date Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    ValidatePage = PageNav(CurrentPage);
                }
                // Only a successful validation advances the page. On failure CurrentPage keeps its
                // value, and the layout block below for that page runs again without visible
                // change.
                if (ValidatePage)
                {
                    CurrentPage++;
                    // Back is disabled after every advance, and page 1 turns it on again a few
                    // lines below.
                    btnBack.IsEnabled = false;
                }

                // Page 1 is the criteria page. The mailbox grid, search panel and attachment
                // controls are hidden and the criteria grid is shown.
                if (CurrentPage == 1)
                {
                    lblSelectionCount.Visibility = Visibility.Hidden;
                    grdMailboxSelection.Visibility = Visibility.Hidden;
                    grdReportCriteria.Visibility = Visibility.Hidden;
                    lblAttachmentSize.Visibility = Visibility.Hidden;
                    cmbAttachmentSize.Visibility = Visibility.Hidden;
                    cmbAttachmentFileType.Visibility = Visibility.Hidden;
                    pnlSearch.Visibility = Visibility.Hidden;
                    grdReportCriteria.Visibility = Visibility.Visible;
                    btnBack.IsEnabled = true;
                    btnNext.IsEnabled = true;
                    lblSummarize.Visibility = Visibility.Visible;
                    pnlSummarize.Visibility = Visibility.Visible;
                    // This report does not show the summarize option, so the controls made visible
                    // just above are hidden again.
                    if (reoprId == "Mails_ON_Nw_Hours")
                    { 
                    lblSummarize.Visibility = Visibility.Hidden;
                    pnlSummarize.Visibility = Visibility.Hidden;
                    }
                    // Assumes btnNext's content is a StackPanel whose first child is an
                    // AccessText. If the layout differs, the failed cast or index is logged here
                    // and the rest of the page setup still runs.
                    try
                    {
                        (((btnNext.Content as StackPanel).Children[0]) as AccessText).Text = "_Finish";
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", exception.Message);
                    }
                }
                else if (CurrentPage == 2)
                {
                    // On Finish, the summarize state is copied into fields for the caller to read
                    // after the dialog closes. The cast throws if IsChecked is null, and the outer
                    // catch logs it.
                    SummarizeChecked = (bool)chkSummarize.IsChecked;
                    SummarizeOption = cmbSummarizedBy.Text;
                    // Setting DialogResult on a window opened with ShowDialog closes it, and the
                    // caller receives true.
                    DialogResult = new bool?(true);
                }
                // Updates the page title and description for the page that is now current.
                PageSettings();
                // Puts back the remembered date-range choice, so the combobox keeps its value
                // after the page layout changes.
                if (!string.IsNullOrEmpty(selectedComboboxItem))
                {
                    cmbDateRange.Text = selectedComboboxItem;
                }
                // For the single-date choices, the remembered from-date text is parsed with the
                // invariant culture and placed back in the from picker. The three branches do the
                // same thing and differ only in which choice triggers them.
                if (frompickerdaterangeRefresh != null && !string.IsNullOrEmpty(frompickerdaterangeRefresh))
                {
                    // Any failure here, such as text that cannot be parsed or a null
                    // selectedComboboxItem, is ignored, and the picker keeps its current value.
                    try
                    {
                        if (selectedComboboxItem.ToLower() == "on")
                        {
                            dpFromDate.SelectedDate = new DateTime?(Convert.ToDateTime(frompickerdaterangeRefresh, CultureInfo.InvariantCulture));
                        }
                        else if (selectedComboboxItem.ToLower() == "on or after")
                        {
                            dpFromDate.SelectedDate = new DateTime?(Convert.ToDateTime(frompickerdaterangeRefresh, CultureInfo.InvariantCulture));
                        }
                        else if (selectedComboboxItem.ToLower() == "on or before")
                        {
                            dpFromDate.SelectedDate = new DateTime?(Convert.ToDateTime(frompickerdaterangeRefresh, CultureInfo.InvariantCulture));
                        }
                    }
                    catch
                    {
                  }
                }
            }
            catch (Exception exception2)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", exception2.Message);
            }
        }
        #endregion
        #region btnClose_Click
        /// <summary>
        /// Reports a cancelled result to the caller and closes the dialog without writing any
        /// criteria.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = new bool?(false);
            Close();
        }
        #endregion
        #region PageSettings
        /// <summary>
        /// Sets the heading text for pages 0 and 1 only. Page 2 leaves the last heading in place,
        /// since the dialog is closing by then.
        /// </summary>
        private void PageSettings()
        {
            if (CurrentPage == 0)
            {
                lblPageTitle.Content = "Recipient Mailboxes";
                lblPageDescription.Content = "Select the recipient mailboxes to fetch mail items";
                return;
            }
            if (CurrentPage == 1)
            {
                lblPageTitle.Content = "Report Criteria";
                lblPageDescription.Content = "Select report criteria for which you want to view mail items";
            }
        }
        #endregion
        #region PageNav
        /// <summary>
        /// Validates the page named by PageNavi and returns whether the wizard may move on. Page 0
        /// only requires a selection. Page 1 reads every criterion into Valuestore in a fixed order
        /// and stops at the first reader that returns false. Any other page number returns true.
        /// </summary>
        private bool PageNav(int PageNavi)
        {
            bool CanVal = true;
            if (PageNavi == 0)
            {
                // Relies on TrafficUserCollection, which the select-all handlers fill. With
                // nothing selected, the user is told and the page stays at 0.
                if (TrafficUserCollection.Count == 0)
                {
                    MessageBox.Show("Select atleast one Mailbox to proceed.", "Mailbox Selection", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    CanVal = false;
                }
            }
            else if (PageNavi == 1)
            {
                // A new dictionary on each attempt means that a retry after a failed validation
                // does not add duplicate email keys left over from the earlier attempt.
                Recipientcollection = new Dictionary<string, string[]>();
                GetSelectedFolderValues();
                MailSuite.Support.Valuestore.strAnalyticsDateRange = cmbDateRange.Text.Trim();
                checkboxMailsOnNonWorkingHours();
                // The date reader goes first among the validators. If it fails, none of the later
                // readers run, and the Valuestore fields written earlier in this call keep their
                // new values.
                CanVal = GetSelectedDateValueRange();
                if (CanVal)
                {
                    GetSelectedTimeRangeValues();
                    GetSelectedSubjectValues();
                    GetSelectedBodyKeywordValues();
                    // The size readers are chained, so the attachment size is read only after the
                    // mail size passes.
                    CanVal = GetMailItemSelectedSizeRangeandValues();
                    if (CanVal)
                    {
                        CanVal = GetAttachmentFileSizeRangeandValues();
                    }
                    if (CanVal)
                    {
                        // The extension list is reset for every report, so reports other than MAA4
                        // see an empty list instead of one left over from an earlier run.
                        MailSuite.Support.Valuestore.lstAnalyticsFileExtension = new List<string>();
                        if (reoprId == "MAA4")
                        {
                            CanVal = GetSelectedFileExtension();
                        }
                    }
                    if (CanVal)
                    {
                        // Recipients are published only after every criterion has passed, so
                        // Valuestore.RecipientCollection is replaced only on a successful Finish.
                        SaveSelectedRecipientCollections();
                    }
                }
            }
            // Reaches here with true for any page other than 0 and 1.
            return CanVal;
        }
        #endregion
        #region SaveSelectedRecipientCollections
        /// <summary>
        /// Turns the selection into the recipient dictionary keyed by email address. Selected
        /// mailboxes come first as two-element arrays holding the user name and object type. Unless
        /// IsSelectedMailboxesOnly is set, every other listed row is then added as a four-element
        /// array holding the name, distinguished name, alias and identity.
        /// </summary>
        private void SaveSelectedRecipientCollections()
        {
            try
            {
                // Flags the run as covering chosen mailboxes instead of all mailboxes. This
                // happens before any entry is added, so the flags are set even if adding fails.
                MailSuite.Support.Valuestore.SpecificMailbox = true;
                MailSuite.Support.Valuestore.AllMailbox = false;
                foreach (MailSuite.Support.Valuestore.TrafficLogUserSelection mailboxData_Value in TrafficUserCollection)
                {
                    try
                    {
                        // Dictionary.Add throws on a repeated key. A duplicate address is logged
                        // by the catch below, and its first entry is kept.
                        Recipientcollection.Add(mailboxData_Value.EmailAddress, new string[]
                        {
                        mailboxData_Value.Username,
                        mailboxData_Value.ObjectType
                        });
                    }
                    catch (Exception exception)
                    {
                        // The error is logged under the name btnOk_Click, not this method's name,
                        // so search the log for that name when tracing these failures.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", exception.Message);
                    }
                }
                // This assigns a reference, so the unselected rows added below also appear in
                // Valuestore.RecipientCollection.
                MailSuite.Support.Valuestore.RecipientCollection = Recipientcollection;
                // For example, with a@x selected and rows a@x and b@x listed, the result holds a@x
                // mapped to [name, type] and b@x mapped to [name, dn, alias, identity].
                if (!IsSelectedMailboxesOnly)
                {
                    foreach (ListviewCol o in lvwSelectedUsers.Items.Cast<ListviewCol>().Where(ListviewCol => ListviewCol != null).ToList<ListviewCol>())
                    {
                        ListviewCol itemchecked = o;
                        // Skips addresses that are already present, so a selected mailbox keeps
                        // its two-element entry and Add does not throw for it.
                        if(Recipientcollection.Cast<KeyValuePair<string, string[]>>().Where(Recipient => Recipient.Key == itemchecked.MBEmailAddress).ToList<KeyValuePair<string, string[]>>().Count == 0)
                        {
                            // Callers can tell the two entry shapes apart only by array length, 2
                            // for selected and 4 for unselected, so changing either array changes
                            // what consumers receive.
                            Recipientcollection.Add(itemchecked.MBEmailAddress, new string[]
                            {
                                    itemchecked.MBName,
                                    itemchecked.MBDistingName,
                                    itemchecked.MBAlias,
                                    itemchecked.MBIdentity
                            });
                        }
                    }
                }
            }
            catch (Exception exception2)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveSelectedRecipientCollections()", exception2.Message);
            }
        }
        #endregion
    
        #region GetSelectedDateValueRange
        /// <summary>
        /// Turns the date-range choice into Valuestore.strAnalyticsDateValue, either one MM/dd/yyyy
        /// date or "start to end". It returns false when a required picker is empty, or when the
        /// non-working-hours report has neither time slots nor dates. Text that matches no choice
        /// leaves the stored value unchanged and returns true.
        /// </summary>
        private bool GetSelectedDateValueRange()
        {
            bool Retvalue = true;
            try
            {
                // This clears the attachment size value. GetSelectedSubjectValues runs after
                // this method in PageNav.
                MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Empty;
                // Choices are compared after trimming and lower-casing, so a change in the
                // combobox's capitalisation does not break matching here.
                string SelectedRange = cmbDateRange.Text.Trim();
                // Stores a single date. Run at any time on some day, it stores the day before that
                // day.
                if (SelectedRange.ToLower() == "yesterday")
                {
                    DateTime DateRange3 = DateTime.Now;
                    DateRange3 = DateRange3.AddDays(-1.0);
                    DateRange3 = DateRange3.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = DateRange3.ToString("MM/dd/yyyy");
                }
                else if (SelectedRange.ToLower() == "today")
                {
                    DateTime DateRange3 = DateTime.Now.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = DateRange3.ToString("MM/dd/yyyy");
                }
                else if (SelectedRange.ToLower() == "last 7 days")
                {
                    DateTime DateRange = DateTime.Now;
                    // Subtracting 6 days gives seven calendar days including today. Run on a
                    // Friday, the range runs from the previous Saturday to this Friday.
                    DateTime DateRange2 = DateRange.AddDays(-6.0);
                    string RangeFormat = "{0} to {1}";
                    object StartDate = DateRange2.Date.ToString("MM/dd/yyyy");
                    DateRange = DateTime.Now;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, DateRange.Date.ToString("MM/dd/yyyy"));
                }
                else if (SelectedRange.ToLower() == "last week")
                {
                    DayOfWeek Mydate = DayOfWeek.Sunday;
                    DateTime i;
                    // Steps back a day at a time until reaching a Sunday. If today is Sunday, the
                    // loop does not run and i is today.
                    for (i = DateTime.Today; i.DayOfWeek != Mydate; i = i.AddDays(-1.0))
                    {
                    }
                    // The previous week runs from Sunday to Saturday. Run on a Wednesday, i is the
                    // Sunday three days back, so the range runs from the Sunday ten days ago to
                    // the Saturday four days ago.
                    DateTime DateRange = i.AddDays(-7.0);
                    DateTime DateRange2 = i.AddDays(-1.0);
                    string RangeFormat = "{0} to {1}";
                    object StartDate = DateRange.Date.ToString("MM/dd/yyyy");
                    DateRange = DateRange2.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, DateRange.ToString("MM/dd/yyyy"));
                }
                else if (SelectedRange.ToLower() == "this week")
                {
                    DayOfWeek Mydate = DayOfWeek.Sunday;
                    DateTime i;
                    // The week so far. On a Sunday it becomes a one-day range that starts and ends
                    // today.
                    for (i = DateTime.Today; i.DayOfWeek != Mydate; i = i.AddDays(-1.0))
                    {
                    }

                    DateTime DateRange2 = DateTime.Today;
                    string RangeFormat = "{0} to {1}";
                    object StartDate = i.Date.ToString("MM/dd/yyyy");
                    DateTime date = DateRange2.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, date.ToString("MM/dd/yyyy"));
                }
                else if (SelectedRange.ToLower() == "last month")
                {
                    DateTime DateRange = DateTime.Today;
                    // The first of the current month is the anchor for both ends of last month's
                    // range.
                    DateTime DateRange2 = new DateTime(DateRange.Year, DateRange.Month, 1);
                    // AddMonths(-1) on the first of the month crosses year boundaries, so a run in
                    // January gives the first of December of the previous year. The end date, the
                    // day before the anchor, is always the last day of the previous month, whether
                    // it has 28, 29, 30 or 31 days.
                    DateTime DateRange3 = DateRange2.AddMonths(-1);
                    DateTime DateRange4 = DateRange2.AddDays(-1.0);
                    string RangeFormat = "{0} to {1}";
                    object StartDate = DateRange3.Date.ToString("MM/dd/yyyy");
                    DateRange = DateRange4.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, DateRange.ToString("MM/dd/yyyy"));

                }
                else if (SelectedRange.ToLower() == "this month")
                {
                    // The month so far. On the first of the month, start and end are the same day.
                    DateTime DateRange = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    DateTime DateRange2 = DateTime.Today;
                    string RangeFormat = "{0} to {1}";
                    DateTime date = DateRange.Date;
                    object StartDate = date.ToString("MM/dd/yyyy");
                    date = DateRange2.Date;
                    MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, date.ToString("MM/dd/yyyy"));
                }
                else if (SelectedRange.ToLower() == "on" || SelectedRange.ToLower() == "on or before" || SelectedRange.Trim().ToLower() == "on or after")
                {
                    // All three single-date choices store only the from picker's date. The
                    // difference between on, on or before and on or after is carried by
                    // strAnalyticsDateRange, which PageNav sets.
                    DateTime? SelectedDate = dpFromDate.SelectedDate;
                    if (SelectedDate.HasValue)
                    {
                        MailSuite.Support.Valuestore.strAnalyticsDateValue = dpFromDate.SelectedDate.Value.ToString("MM/dd/yyyy");
                    }
                    else
                    {
                        MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Retvalue = false;
                    }
                }
                else if (SelectedRange.ToLower() == "between")
                {
                    // Both pickers are required. The values are written in picker order without
                    // being compared here.
                    if (dpFromDate.SelectedDate != null &&  dpToDate.SelectedDate != null)
                    {
                        string RangeFormat = "{0} to {1}";
                        object StartDate = dpFromDate.SelectedDate.Value.ToString("MM/dd/yyyy");
                        DateTime dateTime1 = dpToDate.SelectedDate.Value;
                        MailSuite.Support.Valuestore.strAnalyticsDateValue = string.Format(RangeFormat, StartDate, dateTime1.ToString("MM/dd/yyyy"));
                    }
                    else
                    {
                        MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Retvalue = false;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception is logged and Retvalue stays true, so a failure inside the try does
                // not by itself stop the wizard.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedDateValueRange()", exception.Message);
            }
            // Runs after the date checks and whatever their outcome, so this report can show a
            // second message after a date message. PageNav calls checkboxMailsOnNonWorkingHours
            // just before this method.
            if (reoprId == "Mails_ON_Nw_Hours" && MailSuite.Support.Valuestore.ListofMailsOnNonWorkingHourscollection.Count == 0 && MailSuite.Support.Valuestore.DateListMailsOnNonWorkingHours.Count == 0)
            {
                Retvalue = false;
                // These are exact, case-sensitive comparisons against the raw combobox text. For
                // the single-day choices the user is asked only for a time range, because the
                // message names no holiday options.
                if (cmbDateRange.Text == "Today" || cmbDateRange.Text == "Yesterday" || cmbDateRange.Text == "On")
                {
                    MessageBox.Show("Please select the time range for Non-Working Hours ", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
                else
                {
                    MessageBox.Show("Please specify atleast one search condition to proceed, a Holiday or Non-Working Hours or Weekly Holiday", "Time Selection", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }                   
          
            }
            return Retvalue;
        }
        #endregion
        #region GetSelectedTimeRangeValues
        /// <summary>
        /// Stores the summarize-by choice when summarizing is on, and an empty string otherwise. An
        /// indeterminate checkbox counts as off because of the == true test.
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
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedTimeRangeValues", exception.Message);
            }
        }
        #endregion
        #region GetSelectedFileExtension
        /// <summary>
        /// Builds the attachment file-type list for the MAA4 report from the checkbox Tags. This
        /// method has no catch, so an exception here passes through PageNav to btnOk_Click, which
        /// logs it without advancing the page.
        /// </summary>
        private bool GetSelectedFileExtension()
        {
            bool Retvalue = true;
            int chkCount = 0;
            MailSuite.Support.Valuestore.lstAnalyticsFileExtension = new List<string>();
            // "All file types" is stored as its own Tag, and the individual boxes are ignored
            // while it is checked.
            if (chkAllFileTypes.IsChecked == true)
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkAllFileTypes.Tag.ToString());
            }
            // Individual types count only when the all-types box is explicitly false. For example,
            // with type 2 and type 4 checked, the list becomes [Tag2, Tag4] and chkCount is 2.
            if (chkFileType1.IsChecked == true && (chkAllFileTypes.IsChecked == false))
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkFileType1.Tag.ToString());
            }
            if (chkFileType2.IsChecked == true && (chkAllFileTypes.IsChecked == false))
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkFileType2.Tag.ToString());
            }
            if (chkFileType3.IsChecked == true && (chkAllFileTypes.IsChecked == false))
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkFileType3.Tag.ToString());
            }
            if (chkFileType4.IsChecked == true && (chkAllFileTypes.IsChecked == false))
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkFileType4.Tag.ToString());
            }
            if (chkFileType5.IsChecked == true && (chkAllFileTypes.IsChecked == false))
            {
                chkCount++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkFileType5.Tag.ToString());
            }
            // No type was chosen, which includes the case where the all-types box is
            // indeterminate, since that matches neither test above.
            if (chkCount == 0)
            {
                MessageBox.Show("Select atleast one file type to proceed", "File Type", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Changes the file-type combobox to index 1 while reporting the error, so the
                // user's choice there is replaced.
                cmbAttachmentFileType.SelectedIndex = 1;
                Retvalue = false;
            }
            return Retvalue;
        }
        #endregion
        #region GetSelectedFolderValues
        /// <summary>
        /// Rebuilds the list of mailbox folders to search from the list-box choice, the report id
        /// and the folder checkboxes. The archive folder's Tag is appended last whenever its box is
        /// checked, including for public folders.
        /// </summary>
        private void GetSelectedFolderValues()
        {
            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder = new List<string>();
            // Public folders replace the normal mailbox folders, and the additional-folder
            // checkbox is not read in this case.
            if (SelectedListBoxItem == "Public Folders")
            {
                MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("publicfolders");
            }
            else
            {
                // For example, the report "mailoutbound" with both extra boxes checked gives
                // [sentitems, additional folder Tag, archive folder Tag].
                if (reoprId == "mailinbound"  || reoprId == "MA5")
                {
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                }
                else if (reoprId == "mailoutbound")
                {
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                }
                else if (reoprId == "Mails_ON_Nw_Hours")
                {
                    // The radio buttons choose one folder. If neither is checked, no base folder
                    // is added and only the optional extras can appear.
                    if (rdoInbox.IsChecked == true)
                    {
                        MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                    }
                    
                    else if (rdoSentItems.IsChecked == true)
                    {
                        MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                    }
                }
                else
                {
                    // Reports not named above search both the inbox and sent items.
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                }
                // The additional folder's Tag is appended after the base folders for every
                // non-public-folder choice.
                if (chkAdditionalFolder.IsChecked == true)
                {
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add(chkAdditionalFolder.Tag.ToString());
                }
            }
            // The archive folder applies to both branches above, so it can be the only entry when
            // public folders are chosen.
            if (chkArchiveFolder.IsChecked == true)
            {
                MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add(chkArchiveFolder.Tag.ToString());
            }
        }
        #endregion

    }
}
