/*
 * Reads the analytics criteria chosen in the window's controls and writes them into shared
 * MailSuite.Support.Valuestore lists and strings, where later report steps read them. The folder,
 * file-type, subject and body-keyword readers create a fresh list on every call, so calling them
 * again replaces earlier values instead of adding to them. The bool-returning readers show a
 * warning and usually move tabFilterOptions to index 1 when input fails, so the caller can stop.
 * Other members refresh the user list on a BackgroundWorker, toggle row check boxes from the
 * keyboard, step back from the criteria page and fill the summarize-by choices. CheckEval runs a
 * license evaluation and stores its type, limits and full-version flags in Valuestore. Most
 * exceptions are caught and written to ErrorLog under ModuleName rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace Mail_Analytics
{
    public partial class MainWindow : Window
    {
        #region Get User Prompt Conditions

        /// <summary>
        /// Builds lstAnalyticsMailboxFolder from SelectedListBoxItem, strReportId and the check
        /// boxes. For example, a mailbox selection with strReportId "mailoutbound" and both
        /// chkIncludeDeletedItems and chkAllMessageFolders checked gives ["sentitems",
        /// deleted-items Tag, all-folders Tag], in that order. A report id that matches none of the
        /// named ones falls to the last else and gets both inbox and sentitems.
        /// </summary>
        private void GetSelectedFoldersforAnalytics()
        {
            // A new list is assigned on every call, so folders from an earlier run are never
            // carried into this one.
            MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder = new List<string>();

            // Public Folders uses only the "publicfolders" entry, so the report-specific folders
            // and the chkIncludeDeletedItems option are skipped. chkAllMessageFolders is still added below.
            if (SelectedListBoxItem == "Public Folders")
            {
                MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("publicfolders");
            }
            else
            {
                // "MA5" gets the same inbox-only list as "mailinbound". The comparisons are exact
                // and case-sensitive, so "MailInbound" would fall to the inbox-plus-sentitems
                // branch.
                if (strReportId == "mailinbound" || strReportId == "MA5")
                {
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                }
                else if (strReportId == "mailoutbound")
                {
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                }
                else if (strReportId == "Mails_ON_Nw_Hours")
                {
                    // For this report, if neither rdoInbox nor rdoSentItems is checked, no base folder is
                    // added. The list may then be empty, or hold only the optional Tag entries.
                    if (rdoInbox.IsChecked == true)
                    {
                        MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                    }
                    else if (rdoSentItems.IsChecked == true)
                    {
                        // Only one folder is added here because rdoInbox is tested first;
                        // rdoSentItems counts only when rdoInbox is not checked.
                        MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                    }
                }
                else
                {
                    // Every other report id analyses both folders together.
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("inbox");
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add("sentitems");
                }

                // chkIncludeDeletedItems is added only for mailbox-type selections. Its Tag text is used directly as
                // a folder name.
                if (chkIncludeDeletedItems.IsChecked == true)
                {
                    // IsChecked is a nullable bool, so comparing with true treats an indeterminate
                    // (null) state the same as unchecked.
                    MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add(chkIncludeDeletedItems.Tag.ToString());
                }
            }

            // This runs for every selection type, Public Folders included. It comes after any
            // report-specific entries, so when present this Tag is always the last item in the
            // list.
            if (chkAllMessageFolders.IsChecked == true)
            {
                MailSuite.Support.Valuestore.lstAnalyticsMailboxFolder.Add(chkAllMessageFolders.Tag.ToString());
            }
        }

        /// <summary>
        /// Rebuilds lstAnalyticsFileExtension from check box Tags and returns false only when
        /// nothing was added. intChkState counts the additions. For example, with chkBadgeAll
        /// unchecked and chkBadge2 and chkBadge4 checked, the count is 2 and the list holds those
        /// two Tags in check box order. With chkBadgeAll checked, the count is 1 no matter what
        /// else is ticked.
        /// </summary>
        private bool GetSelectedFileFormatforAnalytics()
        {
            bool blnResult = true;
            int intChkState = 0;
            MailSuite.Support.Valuestore.lstAnalyticsFileExtension = new List<string>();

            if (chkBadgeAll.IsChecked == true)
            {
                intChkState++;
                // extract the extension of xls format alone
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadgeAll.Tag.ToString());
            }

            // Each of the remaining types is added only when chkBadgeAll is unchecked. With chkBadgeAll
            // checked, the list always holds just its one Tag.
            if (chkBadge1.IsChecked == true && (chkBadgeAll.IsChecked == false))
            {
                intChkState++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadge1.Tag.ToString());
            }

            if (chkBadge2.IsChecked == true && (chkBadgeAll.IsChecked == false))
            {
                intChkState++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadge2.Tag.ToString());
            }

            if (chkBadge3.IsChecked == true && (chkBadgeAll.IsChecked == false))
            {
                intChkState++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadge3.Tag.ToString());
            }

            if (chkBadge4.IsChecked == true && (chkBadgeAll.IsChecked == false))
            {
                intChkState++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadge4.Tag.ToString());
            }

            if (chkBadge5.IsChecked == true && (chkBadgeAll.IsChecked == false))
            {
                intChkState++;
                MailSuite.Support.Valuestore.lstAnalyticsFileExtension.Add(chkBadge5.Tag.ToString());
            }

            // A count of zero means the list is empty. The warning is shown, the filter tab (index
            // 1) is brought forward, and the caller gets false while the empty list stays in
            // Valuestore.
            if (intChkState == 0)
            {
                System.Windows.MessageBox.Show("Select atleast one file type to proceed", "File Type", MessageBoxButton.OK, MessageBoxImage.Warning);
                tabFilterOptions.SelectedIndex = 1;
                blnResult = false;
            }

            return blnResult;
        }

        /// <summary>
        /// Stores at most one entry of the form "condition: keyword", built from the trimmed combo
        /// text and the trimmed subject text. For example, cmbSubject "contains" with txtSubject "
        /// invoice " gives "contains: invoice". Blank or whitespace-only text leaves the list
        /// empty, which means no subject filter.
        /// </summary>
        private void GetSelectedSubjectValues()
        {
            try
            {
                // The list is reset before the text check, so emptying the text box also drops a
                // subject filter set on an earlier run.
                MailSuite.Support.Valuestore.lstAnalyticsSubject = new List<string>();

                if (!string.IsNullOrEmpty(txtSubject.Text.Trim()))
                {
                    string strGetSubject = string.Empty;

                    string strFilterName = cmbSubject.Text.Trim();
                    string strKeyword = txtSubject.Text.Trim();

                    // The combo text is used as typed or selected. An empty combo still gives ":
                    // keyword", with a leading colon.
                    strGetSubject = string.Format("{0}: {1}", strFilterName, strKeyword);

                    MailSuite.Support.Valuestore.lstAnalyticsSubject.Add(strGetSubject);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The list stays as far as it was built:
                // reset, but possibly without the entry.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedSubjectValues()", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the subject reader, for the body text. For example, cmbBodyKeyword "does
        /// not contain" with txtBodyKeyword "draft" stores "does not contain: draft" as the only
        /// entry.
        /// </summary>
        private void GetSelectedBodyKeywordValues()
        {
            try
            {
                // Reset first so that an emptied keyword box clears the previous body filter.
                MailSuite.Support.Valuestore.lstAnalyticsBodykeyword = new List<string>();

                if (!string.IsNullOrEmpty(txtBodyKeyword.Text.Trim()))
                {
                    string strGetBody = string.Empty;

                    string strFilterName = cmbBodyKeyword.Text.Trim();
                    string strKeyword = txtBodyKeyword.Text.Trim();

                    strGetBody = string.Format("{0}: {1}", strFilterName, strKeyword);

                    MailSuite.Support.Valuestore.lstAnalyticsBodykeyword.Add(strGetBody);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedBodyKeywordValues()", ex.Message);
            }
        }

        /// <summary>
        /// When blnShowWithSizeRange is false, nothing is checked: true is returned and
        /// strAnalyticsSize is left as it was. When it is true, a size is required, and both boxes
        /// blank shows an information message and returns false. Otherwise the text is checked with
        /// int.TryParse and, if valid, formatted into strAnalyticsSize. A failed check leaves any
        /// earlier strAnalyticsSize in place.
        /// </summary>
        private bool GetMailItemSelectedSizeRangeandValues()
        {
            bool blnReturnResult = true;

            try
            {
                bool blnSecondValidation = true;

                if (blnShowWithSizeRange)
                {
                    // This passes if either box has text. With "between" both boxes must parse.
                    // With any other condition only the From box is parsed and the To box is
                    // ignored, even if it alone was filled, which then fails on the empty From
                    // box.
                    if (!string.IsNullOrEmpty(txtSizeFromValue.Text.Trim()) || !string.IsNullOrEmpty(txtMailSizeToValue.Text.Trim()))
                    {
                        if (cmbMailSizeCondition.Text.Trim() == "between")
                        {
                            int intTest = 0, intTest1 = 0;

                            // int.TryParse rejects decimals such as "1.5", thousands separators
                            // and values outside the Int32 range, so all of these count as
                            // invalid.
                            bool blnFirstValidation = int.TryParse(txtSizeFromValue.Text.Trim(), out intTest);
                            blnSecondValidation = int.TryParse(txtMailSizeToValue.Text.Trim(), out intTest1);

                            // The From box is reported first. If both fail, only one message is
                            // shown and focus goes to the From box.
                            if (!blnFirstValidation)
                            {
                                System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtSizeFromValue.Focus();
                                blnReturnResult = false;
                            }
                            else if (!blnSecondValidation)
                            {
                                System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtMailSizeToValue.Focus();
                                blnReturnResult = false;
                            }
                            else
                            {
                                // Example: "between", "10", "KB", "2", "MB" gives "between: 10 KB
                                // to 2 MB". The string is built from the trimmed text rather than
                                // the parsed numbers, so "010" is stored as "010". The order of
                                // From and To is not checked.
                                MailSuite.Support.Valuestore.strAnalyticsSize = string.Format("{0}: {1} {2} to {3} {4}", cmbMailSizeCondition.Text.Trim(), txtSizeFromValue.Text.Trim(), cmbMailSizeFromUnit.Text.Trim(), txtMailSizeToValue.Text.Trim(), cmbSizeToUnit.Text.Trim());
                            }
                        }
                        else
                        {
                            int intTest = 0;

                            if (!int.TryParse(txtSizeFromValue.Text.Trim(), out intTest))
                            {
                                System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtSizeFromValue.Focus();
                                blnReturnResult = false;
                            }
                            else
                            {
                                // Example: condition "greater than" with "5" and "MB" gives
                                // "greater than: 5 MB". The To value and unit are left out.
                                MailSuite.Support.Valuestore.strAnalyticsSize = string.Format("{0}: {1} {2}", cmbMailSizeCondition.Text.Trim(), txtSizeFromValue.Text.Trim(), cmbMailSizeFromUnit.Text.Trim());
                            }
                        }

                        // switch to the filter tab when a value is invalid
                        if (!blnReturnResult)
                        {
                            tabFilterOptions.SelectedIndex = 1;
                        }
                    }
                    else
                    {
                        // Unlike the invalid-value branches, this path neither switches the tab
                        // nor moves focus.
                        System.Windows.MessageBox.Show("Please enter size value to proceed", "Size Criteria", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        blnReturnResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemSelectedSizeRangeandValues()", ex.Message);
            }

            return blnReturnResult;
        }

        /// <summary>
        /// Checks the attachment size the same way as the mail size, but the filter is optional.
        /// Both boxes blank resets strAnalyticsAttachmentSize to "" and returns true. Invalid
        /// numbers show a warning, focus the box, switch to tab 1 and return false.
        /// </summary>
        private bool GetAttachmentFileSizeRangeandValues()
        {
            bool blnReturnResult = true;

            try
            {
                bool blnSecondValidation = true;


                // No blnShowWithSizeRange gate applies here, so this check runs on every call.
                if (!string.IsNullOrEmpty(txtAttachSizeFromValue.Text.Trim()) || !string.IsNullOrEmpty(txtAttachSizeToValue.Text.Trim()))
                {
                    if (cmbAttachSizeCondition.Text.Trim() == "between")
                    {
                        int intTest = 0, intTest1 = 0;

                        bool blnFirstValidation = int.TryParse(txtAttachSizeFromValue.Text.Trim(), out intTest);
                        blnSecondValidation = int.TryParse(txtAttachSizeToValue.Text.Trim(), out intTest1);

                        if (!blnFirstValidation)
                        {
                            System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtAttachSizeFromValue.Focus();
                            blnReturnResult = false;
                        }
                        else if (!blnSecondValidation)
                        {
                            System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtAttachSizeToValue.Focus();
                            blnReturnResult = false;
                        }
                        else
                        {
                            MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Format("{0}: {1} {2} to {3} {4}", cmbAttachSizeCondition.Text.Trim(), txtAttachSizeFromValue.Text.Trim(), cmbAttachSizeFromUnit.Text.Trim(), txtAttachSizeToValue.Text.Trim(), cmbAttachSizeToUnit.Text.Trim());
                        }
                    }
                    else
                    {
                        int intTest = 0;

                        if (!int.TryParse(txtAttachSizeFromValue.Text.Trim(), out intTest))
                        {
                            System.Windows.MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtAttachSizeFromValue.Focus();
                            blnReturnResult = false;
                        }
                        else
                        {
                            MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Format("{0}: {1} {2}", cmbAttachSizeCondition.Text.Trim(), txtAttachSizeFromValue.Text.Trim(), cmbAttachSizeFromUnit.Text.Trim());
                        }
                    }

                    // switch to the filter tab when a value is invalid
                    if (!blnReturnResult)
                    {
                        tabFilterOptions.SelectedIndex = 1;
                    }
                }
                else
                {
                    // Unlike the mail-size reader, a blank entry resets the stored value, so an
                    // attachment filter from an earlier run is not reused.
                    MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = "";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAttachmentFileSizeRangeandValues()", ex.Message);
            }

            return blnReturnResult;
        }

        #endregion

        #region General Events

        /// <summary>
        /// Space on a selected row flips the chkGridBox check box inside that row's generated
        /// container. When the key event comes from a check box itself, it is left to that check
        /// box, so the state is not toggled twice. With no selected row (SelectedIndex -1) no
        /// container is found and the resulting exception is logged by the catch.
        /// </summary>
        private void lvwSelectedUsers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Toggle the row's check box on Space when the focus is not on a check box
                if (e.Key == Key.Space && !(e.OriginalSource is CheckBox))
                {
                    int intCurrentItem = lvwSelectedUsers.SelectedIndex;
                    // ContainerFromIndex returns the ListViewItem generated for the data item at
                    // that index. Only its visual tree holds the per-row check box, which is why
                    // the search starts from it.
                    var item = (ListViewItem)lvwSelectedUsers.ItemContainerGenerator.ContainerFromIndex(intCurrentItem);
                    var chkBox = this.FindVisualChild<CheckBox>(item, "chkGridBox");

                    if (chkBox.IsChecked == true)
                    {
                        chkBox.IsChecked = false;
                    }
                    else
                    {
                        chkBox.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", ex.Message);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below obj. It returns the first element that is of
        /// type childItem and whose Name equals name (ordinal, case-sensitive). Each child is
        /// tested before its own descendants, and an earlier sibling's whole subtree is searched
        /// before the next sibling. It returns null when nothing matches or when an exception is
        /// caught and logged.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
           where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is childItem && ((child as System.Windows.FrameworkElement).Name.Equals(name)))
                        return (childItem)child;
                    // Recursing into the child means the whole subtree is searched, not just
                    // direct children, so the named element can sit at any depth in the row
                    // template.
                    childItem childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FindVisualChild", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Refreshes the user list. It clears DT's rows, disables refresh, generate and the user
        /// pickers, and picks a Reports code and cache table from SelectedListBoxItem. It then
        /// clears that cache and starts a BackgroundWorker wired to Worker_DoWork and
        /// Worker_RunWorkerCompleted. The controls are disabled before the worker starts, so these
        /// buttons cannot start a second refresh while this one runs.
        /// </summary>
        private void btnRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadingInitial();

                DT.Rows.Clear();

                btnRefreshUser.IsEnabled = false;
                generatebutton.IsEnabled = false;
                spUserPickers.IsEnabled = false;

                // Mapping: "Distribution Groups" gives 2 with the groups cache, "Public Folders"
                // gives 4 with the public-folder cache, and anything else, mailboxes included,
                // gives 0 with the mailbox cache.
                if (SelectedListBoxItem == "Distribution Groups")
                {
                    Reports = 2;
                    cacheTableName = "Cache_Analytics_Groups";
                }
                else if (SelectedListBoxItem == "Public Folders")
                {
                    Reports = 4;
                    cacheTableName = "Cache_Analytics_PublicFolders";
                }
                else
                {
                    Reports = 0;
                    cacheTableName = "Cache_Analytics_Mailbox";
                }

                // The cache table is cleared on the UI thread before RunWorkerAsync, so the
                // clearing is finished before DoWork begins.
                ClearTemporaryCache(cacheTableName);

                // A new worker is created on each click, and its handlers are attached to that
                // instance only.
                backgroundworker_getusers = new BackgroundWorker();
                backgroundworker_getusers.DoWork += Worker_DoWork;
                backgroundworker_getusers.RunWorkerCompleted += Worker_RunWorkerCompleted;
                backgroundworker_getusers.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", ex.Message);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    // Escape closes the window from any focused control that lets the key bubble
                    // up. Exceptions from Close are ignored.
                    this.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Other Functions

        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation oZalvaVikEvaluation = new ZalvaVik.Vss_LicEvaluation();
            // Built under CommonApplicationData, the machine-wide data folder, with literal
            // backslash separators, so the same path is used for every user on the machine.
            string strAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Fabrikam" + "\\" + "Fabrikam Office 365 Management Suite" + "\\" + "6x";
            bool blnResult = true;
            short shValue;

            try
            {
                if (oZalvaVikEvaluation != null)
                {
                    oZalvaVikEvaluation.SetAppPath(strAppPath);
                    oZalvaVikEvaluation.ProductLongName = "Fabrikam Office 365 Management Suite";
                    oZalvaVikEvaluation.ProductShortName = "Office 365 Suite";
                    oZalvaVikEvaluation.ProductVersion = "6.3";
                    oZalvaVikEvaluation.ModuleName = strModuleName;
                    oZalvaVikEvaluation.ModuleVersion = strModuleVersion;

                    // set the copyright string
                    oZalvaVikEvaluation.SetCopyrightString("Copyright © 2015-2021 Fabrikam Labs. All Rights Reserved.");
                    // set the product title
                    bool blnTest = false;
                    oZalvaVikEvaluation.SetProductTitle("Fabrikam Office 365 Management Suite", ref blnTest);

                    if (blnRegisterProduct)
                    {
                        // A result of zero from RegisterProduct leaves gVssEvalType at its
                        // previous value. Any other value is cast straight to VSSEvalType.
                        shValue = (short)oZalvaVikEvaluation.RegisterProduct();
                        if (shValue != 0)
                        {
                            MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)shValue;
                        }
                    }
                    else
                    {
                        short shOption;
                        shOption = 1;

                        MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)oZalvaVikEvaluation.Evaluation("Office 365 Suite", "6.3", shOption);
                    }

                    try
                    {
                        // Only one module's limits are read, chosen by an exact match on
                        // strModuleName. Other names leave every limit unchanged. A missing key or
                        // a non-numeric value sets that module's limits to 0 instead of failing
                        // the whole call.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                //Export limit
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                // A failure on any of the three keys sets all three limits to 0,
                                // including ones that had already parsed.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                //Manager limit
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(oZalvaVikEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                // As with the export limits, one bad key resets all five manager
                                // limits to 0.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {
                    }

                    MailSuite.Support.Valuestore.gstrLicenseType = oZalvaVikEvaluation.LicenseType;
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = oZalvaVikEvaluation.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = oZalvaVikEvaluation.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = oZalvaVikEvaluation.CustomerName;

                    // The expiry flag is read after the limits, so limits are stored even when the
                    // evaluation has expired and false is returned.
                    MailSuite.Support.Valuestore.gblnEvalExpired = oZalvaVikEvaluation.IsEvalPeriodExpired;
                    if (MailSuite.Support.Valuestore.gblnEvalExpired == true)
                    { blnResult = false; }

                    // NotRegistered forces the expired flag and a false result. Watermarked and
                    // VssEvalTypeFullFeature record the total period and, while not expired, the
                    // current day number. Watermarked also builds the message text; for example, a
                    // total period of 30 gives "This is a 30-day evaluation version of ...".
                    // Corporate sets GB_IsCorporate. Other types change nothing here.
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        case MailSuite.Support.Valuestore.VSSEvalType.NotRegistered:
                            MailSuite.Support.Valuestore.giMaxEvalDays = oZalvaVikEvaluation.GetTotalPeriod();
                            MailSuite.Support.Valuestore.gblnEvalExpired = true;
                            blnResult = false;
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.Watermarked:
                            MailSuite.Support.Valuestore.giMaxEvalDays = oZalvaVikEvaluation.GetTotalPeriod();
                            if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                            { MailSuite.Support.Valuestore.giNthEvalDay = oZalvaVikEvaluation.GetNthDay(); }
                            MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Fabrikam Office 365 Management Suite.";
                            MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.VssEvalTypeFullFeature:
                            MailSuite.Support.Valuestore.giMaxEvalDays = oZalvaVikEvaluation.GetTotalPeriod();
                            if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                            { MailSuite.Support.Valuestore.giNthEvalDay = oZalvaVikEvaluation.GetNthDay(); }
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.Corporate:
                            MailSuite.Support.Valuestore.GB_IsCorporate = true;
                            break;
                        case MailSuite.Support.Valuestore.VSSEvalType.FullVersion:
                            MailSuite.Support.Valuestore.GB_FullVersion = true;
                            break;
                    }

                    // kill the object reference
                    oZalvaVikEvaluation = null;
                    // GB_FullVersion is worked out again after the switch, so this test decides
                    // its final value. Individual counts as full although it has no case above.
                    // Watermarked or NotRegistered sets it to false even if an earlier call had
                    // set it to true.
                    if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Corporate || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Individual || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VssEvalTypeFullFeature || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.FullVersion)
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during setup, evaluation or the property reads ends here;
                // exceptions from the limit reads are swallowed above and do not reach this point.
                // The message is shown and false is returned.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Fabrikam Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (oZalvaVikEvaluation != null)
                {
                    oZalvaVikEvaluation = null;
                }

                blnResult = false;
            }

            return blnResult;
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Decrements iCurrentIndex and returns the view to mailbox selection. It hides the
        /// criteria grid and filter tabs, shows the pickers and mailbox list, disables Back,
        /// relabels the generate button to "_Next" and then calls ClearSelection. The nested try
        /// blocks let ClearSelection still run when a visibility or relabel step throws.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                iCurrentIndex = iCurrentIndex - 1;

                try
                {
                    grdReportCriteria.Visibility = Visibility.Collapsed;
                    tabFilterOptions.Visibility = Visibility.Collapsed;
                    spRecipientPickers.Visibility = Visibility.Visible;
                    grdMailboxSelection.Visibility = Visibility.Visible;
                    dockMailboxList.Visibility = Visibility.Visible;
                    spFolderSelection.Visibility = Visibility.Collapsed;
                    backbutton.IsEnabled = false;
                    lblRowCount.Visibility = Visibility.Visible;

                    // The label is taken as the first child of the StackPanel in generatebutton's
                    // content, and the underscore makes N the access key. A different content
                    // layout throws here and is only logged.
                    try
                    {
                        ((generatebutton.Content as StackPanel).Children[0] as AccessText).Text = "_Next";
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", ex.Message);
                }

                ClearSelection();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", ex.Message);
            }

        }

        /// <summary>
        /// Fills cmbSummarizedBy with choices that build on each other: 1 gives hour of day only, 2
        /// adds day of week and day, and 3 adds week as well. Any other value leaves the combo
        /// empty. The items are cleared first, so repeated calls do not pile up entries.
        /// </summary>
        private void AddSummarizedbyValue(int strValue)
        {
            try
            {
                cmbSummarizedBy.Items.Clear();

                if (strValue == 1)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                }
                else if (strValue == 2)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                    cmbSummarizedBy.Items.Add("Day of week");
                    cmbSummarizedBy.Items.Add("Day");
                }
                else if (strValue == 3)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                    cmbSummarizedBy.Items.Add("Day of week");
                    cmbSummarizedBy.Items.Add("Day");
                    cmbSummarizedBy.Items.Add("Week");
                }

                // Selecting index 0 makes "Hour of day" the default whenever items were added,
                // because it is always added first.
                cmbSummarizedBy.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddSummarizedbyValue", ex.Message);
            }
        }

        #endregion
    }
}
