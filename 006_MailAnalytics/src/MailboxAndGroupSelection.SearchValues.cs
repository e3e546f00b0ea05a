/*
 * Collects the search criteria typed into this window and validates them. The results go into
 * shared fields of Valuestore, which other code reads later: subject and body-keyword lists, and
 * mail and attachment size strings. The two size methods show a warning, focus the offending box
 * and return false when input does not parse, so a caller can stop the search. The same partial
 * class also handles Space and Escape keys, refreshes the recipient cache on a BackgroundWorker,
 * and runs the license check that fills the shared license and limit fields. It returns to the
 * first page, and rebuilds date pickers and summary options when the date range changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Management.Automation;
using System.Net.Http;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Newtonsoft.Json;
using ZalvaVik;
using static MailSuite.Support.Valuestore;
using static System.Net.Mime.MediaTypeNames;


namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {
        #region EventHandlers


        /// <summary>
        /// To get selected subject values during Search
        /// </summary>
        private void GetSelectedSubjectValues()
        {
            // Any exception is logged rather than thrown, so a failure leaves the list as it was
            // at that point: already replaced and possibly empty.
            try
            {
                // The list is replaced on every call, so criteria from an earlier search never
                // carry over; blank input leaves it empty rather than null.
                MailSuite.Support.Valuestore.lstAnalyticsSubject = new List<String>();
                // Whitespace-only input counts as empty because of the Trim, so no "option: "
                // entry with a blank value is ever added.
                if (!String.IsNullOrEmpty(txtSubject.Text.Trim()))
                {
                    string strSubject = String.Empty;
                    string strSubjectOption = cmbSubject.Text.Trim();
                    string strSubjectValue = txtSubject.Text.Trim();
                    // The condition and value are joined as "condition: value"; for example, a
                    // condition of "contains" with text "report" becomes "contains: report".
                    strSubject = String.Format("{0}: {1}", strSubjectOption, strSubjectValue);
                    MailSuite.Support.Valuestore.lstAnalyticsSubject.Add(strSubject);
                }
            }
            catch (Exception err)
            {
                // Errors are only written to the log under the module name; the user sees nothing.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedSubjectValues()", err.Message);
            }
        }

        /// <summary>
        /// To get selected body keyword values during Search
        /// </summary>
        private void GetSelectedBodyKeywordValues()
        {
            try
            {
                // As with the subject list, a fresh list is assigned first, so each search starts
                // from zero or one body-keyword entry.
                MailSuite.Support.Valuestore.lstAnalyticsBodykeyword = new List<string>();
                if (!String.IsNullOrEmpty(txtBodyKeyword.Text.Trim()))
                {
                    string strBodyKeyword = String.Empty;
                    string strBodyKeywordOption = cmbBodyKeyword.Text.Trim();
                    string strBodyKeywordValue = txtBodyKeyword.Text.Trim();
                    // The same "condition: value" format is used as for subjects, so both lists
                    // can be read the same way.
                    strBodyKeyword = String.Format("{0}: {1}", strBodyKeywordOption, strBodyKeywordValue);
                    MailSuite.Support.Valuestore.lstAnalyticsBodykeyword.Add(strBodyKeyword);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedBodyKeywordValues()", ex.Message);
            }
        }

        /// <summary>
        /// To get size filter values during Search
        /// </summary>
        private bool GetMailItemSelectedSizeRangeandValues()
        {
            // The method starts as true and only a failed check sets it false. An exception caught
            // below therefore returns whatever value it held at that moment.
            bool success = true;
            try
            {
                int intSizeStartValue = 0;
                int intSizeEndValue = 0;
                bool convSuccess = true;
                // When the size-range section is not shown, no check happens and true is returned
                // without touching strAnalyticsSize.
                if (blnShowWithSizeRange)
                {
                    // At least one of the two boxes must hold text; which ones are then required
                    // depends on the condition chosen below.
                    if (!String.IsNullOrEmpty(txtSizeStartValue.Text.Trim()) || !String.IsNullOrEmpty(txtSizeEndValue.Text.Trim()))
                    {
                        // Only the literal condition text "between" uses both the start and end
                        // boxes; every other condition reads the start box alone.
                        if (cmbSize.Text.Trim() == "between")
                        {
                            // Both boxes are parsed before either result is tested. A bad start
                            // value is reported first, so the focus goes to the earlier box when
                            // both are bad.
                            bool StartValue = int.TryParse(txtSizeStartValue.Text.Trim(), out intSizeStartValue);
                            convSuccess = int.TryParse(txtSizeEndValue.Text.Trim(), out intSizeEndValue);
                            // int.TryParse rejects decimals such as "1.5" and numbers outside the
                            // int range, so those count as not valid.
                            if (!StartValue)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtSizeStartValue.Focus();
                                success = false;
                            }
                            else if (!convSuccess)
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtSizeEndValue.Focus();
                                success = false;
                            }
                            else
                            {
                                // The stored text uses the trimmed box contents, not the parsed
                                // integers. For example, "between", 10, MB, 20, KB gives "between:
                                // 10 MB to 20 KB", with each unit taken from its own combo box.
                                MailSuite.Support.Valuestore.strAnalyticsSize = string.Format("{0}: {1} {2} to {3} {4}", cmbSize.Text.Trim(), txtSizeStartValue.Text.Trim(), cmbDataSize.Text.Trim(), txtSizeEndValue.Text.Trim(), cmbDataSize2.Text.Trim());

                            }
                        }
                        else
                        {

                            // Under a single-value condition the end box is ignored, even if it
                            // holds text that would not parse.
                            if (!int.TryParse(txtSizeStartValue.Text.Trim(), out intSizeStartValue))
                            {
                                MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                                txtSizeStartValue.Focus();
                                success = false;
                            }
                            else
                            {
                                // For example, a condition of "greater than" with 5 and MB gives
                                // "greater than: 5 MB".
                                MailSuite.Support.Valuestore.strAnalyticsSize = string.Format("{0}: {1} {2}", cmbSize.Text.Trim(), txtSizeStartValue.Text.Trim(), cmbDataSize.Text.Trim());
                            }
                        }
                        if (!success)
                        {

                            cmbAttachmentFileType.SelectedIndex = 1;
                        }
                    }
                    else
                    {
                        // Unlike the attachment size filter, an enabled mail size filter cannot be
                        // left empty: both boxes blank shows this message and returns false.
                        MessageBox.Show("Please enter size value to proceed", "Size Criteria", MessageBoxButton.OK, MessageBoxImage.Information);
                        success = false;
                    }
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailItemSelectedSizeRangeandValues()", err.Message);
            }
            // A false result tells the caller that a message has already been shown and that the
            // search should not go on.
            return success;
        }

        /// <summary>
        /// To get attachment size filter values during Search
        /// </summary>
        private bool GetAttachmentFileSizeRangeandValues()
        {
            // This follows the same pattern as the mail size check: it stays true unless a parse
            // fails, and exceptions are logged without changing it.
            bool success = true;
            try
            {
                int intSizeStartValue = 0;
                int intSizeEndValue = 0;
                bool convSuccess = true;
                // There is no flag guarding this check, so it always runs; the blank case below
                // makes the attachment size filter optional.
                if (!String.IsNullOrEmpty(txtHasAttachmentSizeStartValue.Text.Trim()) || !String.IsNullOrEmpty(txtHasAttachmentSizeEndValue.Text.Trim()))
                {
                    // "between" needs both attachment boxes to parse; any other condition uses
                    // only the start box and the first unit combo box.
                    if (cmbSizeofAttachementCondition.Text.Trim() == "between")
                    {
                        bool StartValue = int.TryParse(txtHasAttachmentSizeStartValue.Text.Trim(), out intSizeStartValue);
                        convSuccess = int.TryParse(txtHasAttachmentSizeEndValue.Text.Trim(), out intSizeEndValue);
                        if (!StartValue)
                        {
                            MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtHasAttachmentSizeStartValue.Focus();
                            success = false;
                        }
                        else if (!convSuccess)
                        {
                            MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtHasAttachmentSizeEndValue.Focus();
                            success = false;
                        }
                        else
                        {
                            // The format matches the mail size string, "condition: start unit to
                            // end unit", built from the trimmed text of each control.
                            MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Format("{0}: {1} {2} to {3} {4}", cmbSizeofAttachementCondition.Text.Trim(), txtHasAttachmentSizeStartValue.Text.Trim(), cmbhasAttachmentsdataSize.Text.Trim(),
                                                                                                   txtHasAttachmentSizeEndValue.Text.Trim(), cmbhasAttachmentsdataSize2.Text.Trim());
                        }

                    }
                    else
                    {

                        if (!int.TryParse(txtHasAttachmentSizeStartValue.Text.Trim(), out intSizeStartValue))
                        {
                            MessageBox.Show("Entered value is not valid", "Size Filter", MessageBoxButton.OK, MessageBoxImage.Warning);
                            txtHasAttachmentSizeStartValue.Focus();
                            success = false;
                        }
                        else
                        {
                            MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = string.Format("{0}: {1} {2}", cmbSizeofAttachementCondition.Text.Trim(), txtHasAttachmentSizeStartValue.Text.Trim(), cmbhasAttachmentsdataSize.Text.Trim());
                        }
                    }
                    if (!success)
                    {
                        cmbAttachmentFileType.SelectedIndex = 1;
                    }
                }
                else
                {
                    // With both boxes blank the filter is cleared to an empty string and the
                    // method returns true, so a size left over from an earlier search does not
                    // apply.
                    MailSuite.Support.Valuestore.strAnalyticsAttachmentSize = "";
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAttachmentFileSizeRangeandValues()", err.Message);
            }
            // Returns false only after a warning was shown for a value that did not parse.
            return success;
        }
        /// <summary>
        /// When pressed on space key we need to select the checkbox in list view item.
        /// </summary>
        private void lvwSelectedUsers_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Only Space is handled; all other keys pass through untouched.
                if (e.Key == Key.Space)
                {
                    // A focused CheckBox already toggles itself on Space, so acting here as well
                    // would flip it twice; this branch handles Space pressed while the row itself
                    // has focus.
                    if (!(e.OriginalSource is CheckBox))
                    {
                        int index = lvwSelectedUsers.SelectedIndex;
                        // The row container is fetched from the generator for the selected index;
                        // the CheckBox named "chkGridBox" is then found inside that row's visual
                        // tree.
                        ListViewItem item = (ListViewItem)lvwSelectedUsers.ItemContainerGenerator.ContainerFromIndex(index);
                        CheckBox cb = FindVisualChild<CheckBox>(item, "chkGridBox");
                        // A null (indeterminate) state counts as not checked, so a null or false
                        // box becomes true and only a true box becomes false.
                        if (cb.IsChecked == true)
                        {
                            cb.IsChecked = false;
                        }
                        else
                        {
                            cb.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", err.Message);
            }
        }
        /// <summary>
        /// To get visual child element
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)where childItem : DependencyObject
        {
            try
            {
                // The visual tree is searched depth first. Each child is tested, then its whole
                // subtree is searched before the next sibling, so the first match in that order is
                // returned.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    // A match needs both the requested type and the exact, case-sensitive Name; a
                    // type match with another name keeps the search going into its children.
                    if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                    {
                        return (childItem)child;
                    }
                    else
                    {
                        // Each recursive call has its own try/catch, so an exception deep in one
                        // branch is logged there and returns null, and the search of later
                        // siblings goes on.
                        childItem childOfChild = FindVisualChild<childItem>(child, name);
                        if (childOfChild != null)
                        {
                            return childOfChild;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // When nothing matches, or an exception ends the loop at this level, null is
                // returned, so callers must handle a missing element.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FindVisualChild", err.Message);
            }
            return null;
        }


        /// <summary>
        /// To refresh the user list
        /// </summary>
        private void btnRefreshUser_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The view and the cached rows are cleared before any new load starts, so stale
                // recipients are not shown while the worker runs.
                ResetRecipientView();

                dtgetcache.Rows.Clear();

                // The refresh button, Next and the list selector are disabled so that no second
                // refresh or page change can start during the load; this method never turns them
                // back on.
                btnRefreshUser.IsEnabled = false;

                btnNext.IsEnabled = false;

                lbUsersAndGroups.IsEnabled = false;

                // The category chosen in the list box decides the report code and cache table:
                // "Distribution Groups" gives 2, "Public Folders" gives 4, and any other choice
                // falls back to mailboxes with 0.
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
                // The cache name must be set before the worker starts, since it is passed to
                // ClearTemporaryCache first.
                ClearTemporaryCache(cacheTableName);

                // A new BackgroundWorker is created and wired on each click, so the handlers
                // attached to an earlier worker do not run again for this refresh.
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                // RunWorkerAsync returns at once; the load runs in backgroundWorker_DoWork and
                // finishes in backgroundWorker_RunWorkerCompleted.
                backgroundWorker.RunWorkerAsync();

            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", err.Message);
            }
        }

        /// <summary>
        /// When the Escape key is pressed, close the window
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Escape is checked in the preview phase, so it closes the window whichever child
                // control has focus; any exception from Close is silently ignored.
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// To Check the License
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "",
            string strModuleVersion = "")
        {
            // License evaluation: the fixed product data is set on the evaluator, then the product
            // is either registered or evaluated. The per-module limits are read next, and the
            // results are copied into shared fields. The return value says whether loading may
            // continue.
            Vss_LicEvaluation objVss_LicEvaluation = new Vss_LicEvaluation();
            // The registration data folder is the common application data folder followed by three
            // fixed subfolders.
            String strProductRegAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" +
                                                "Fabrikam" + @"\" +
                                                "Fabrikam Office 365 Management Suite" + @"\" + "6x";
            short strZalvaVikResult;
            short actionType;
            bool blnContinueLoading = true;
            try
            {
                if (objVss_LicEvaluation != null)
                {
                    objVss_LicEvaluation.SetAppPath(strProductRegAppPath);
                    objVss_LicEvaluation.ProductLongName = "Fabrikam Office 365 Management Suite";
                    objVss_LicEvaluation.ProductShortName = "Office 365 Suite";
                    objVss_LicEvaluation.ProductVersion = "6.3";
                    objVss_LicEvaluation.ModuleName = strModuleName;
                    objVss_LicEvaluation.ModuleVersion = strModuleVersion;
                    objVss_LicEvaluation.SetCopyrightString("Copyright © 2015-2021 Fabrikam Corporation. All Rights Reserved.");
                    bool blnFreeware = false;
                    objVss_LicEvaluation.SetProductTitle(@"Fabrikam Office 365 Management Suite", ref blnFreeware);

                    // Registering stores the returned code as the evaluation type only when it is
                    // nonzero; a zero result leaves gVssEvalType as it was before the call.
                    if (blnRegisterProduct)
                    {
                        strZalvaVikResult = (short)(objVss_LicEvaluation.RegisterProduct());
                        if (strZalvaVikResult != 0)
                        {
                            gVssEvalType = (VSSEvalType)strZalvaVikResult;
                        }
                    }
                    else
                    {
                        // Without registration, Evaluation is called with action type 1 and its
                        // result becomes the evaluation type directly.
                        actionType = 1;
                        gVssEvalType = objVss_LicEvaluation.Evaluation("Office 365 Suite", "6.3", actionType);
                    }
                    try
                    {
                        // Only these five module names read limits. For any other name every limit
                        // field keeps its previous value, and the enclosing empty catch hides any
                        // failure in this block.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing "records" key or a value that is not an integer sets
                                // this limit to 0 instead of throwing.
                                ExchgEvalLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                SPEvalLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                TeamsRecordsLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // All three export limits share one catch. If a later key fails,
                                // limits already parsed are reset to 0 too, so the group is either
                                // fully read or all zero.
                                ExportMailBoxLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["mailboxes"]);
                                ExportPublicFolderLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["public folders"]);
                                ExportSubFolderLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                ExportMailBoxLimit = 0;
                                ExportPublicFolderLimit = 0;
                                ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // The five manager limits work the same way: one failing key or
                                // value sets all five to 0.
                                MgrMailboxLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["mailboxes"]);
                                MgrAdminRolesLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["admin roles"]);
                                MgrGroupLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["groups"]);
                                MgrRecordsLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["records"]);
                                MgrUserAccountLimit = int.Parse(objVss_LicEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                MgrMailboxLimit = 0;
                                MgrAdminRolesLimit = 0;
                                MgrGroupLimit = 0;
                                MgrRecordsLimit = 0;
                                MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {
                    }

                    // These license details are copied out before the evaluator reference is
                    // dropped, so other code reads them from the shared fields.
                    gstrLicenseType = objVss_LicEvaluation.LicenseType;
                    gstrLicenseDisplayName = objVss_LicEvaluation.LicenseDisplayName;
                    gstrLicenseDescription = objVss_LicEvaluation.LicenseDescription;
                    gstrCustomerName = objVss_LicEvaluation.CustomerName;
                    // An expired evaluation stops loading whatever the evaluation type is; the
                    // switch below can only add further reasons to stop.
                    gblnEvalExpired = objVss_LicEvaluation.IsEvalPeriodExpired;
                    if (gblnEvalExpired)
                    {
                        blnContinueLoading = false;
                    }

                    // Only the listed evaluation types are handled here; any other value falls
                    // through with no change beyond the full-version decision below.
                    switch (gVssEvalType)
                    {
                        // A time-limited type is always treated as expired and stops loading,
                        // whatever the expiry flag said before.
                        case VSSEvalType.TimeLimited:
                            {
                                // this is an evaluation version

                                giMaxEvalDays = objVss_LicEvaluation.GetTotalPeriod();
                                gblnEvalExpired = true;
                                blnContinueLoading = false;

                                break;
                            }
                        // The day counter is read only while the evaluation is still running; once
                        // expired, giNthEvalDay keeps its earlier value.
                        case VSSEvalType.NDays:
                            {
                                // this is an evaluation version

                                giMaxEvalDays = objVss_LicEvaluation.GetTotalPeriod();
                                if (!gblnEvalExpired)
                                {
                                    giNthEvalDay = objVss_LicEvaluation.GetNthDay();
                                }

                                // The message shows the total period; for a total of 30 it reads
                                // "This is a 30-day evaluation version of …", and the expiry
                                // message is the same text with a trailing space.
                                gStr_EvalMesg = "This is a " + giMaxEvalDays + "-day evaluation version of Fabrikam Office 365 Management Suite.";
                                GStr_EvalExpMesg = gStr_EvalMesg + " ";

                                break;
                            }
                        // This type reads the period and current day like NDays but sets no
                        // evaluation message.
                        case VSSEvalType.Fully_NDays:
                            {
                                giMaxEvalDays = objVss_LicEvaluation.GetTotalPeriod();
                                if (!gblnEvalExpired)
                                {
                                    giNthEvalDay = objVss_LicEvaluation.GetNthDay();
                                }

                                break;
                            }
                        // Forever marks a corporate license and Standard sets the full-version
                        // flag; the check below then sets Valuestore.GB_FullVersion for all four
                        // full types.
                        case VSSEvalType.Forever:
                            { GB_IsCorporate = true; break; }
                        case VSSEvalType.Standard:
                            { GB_FullVersion = true; break; }
                    }

                    objVss_LicEvaluation = null;

                    // Full version means Forever, NoLimits, Fully_NDays or Standard; NDays,
                    // TimeLimited and any other type give false.
                    if (gVssEvalType == VSSEvalType.Forever ||
                        gVssEvalType == VSSEvalType.NoLimits ||
                        gVssEvalType == VSSEvalType.Fully_NDays ||
                        gVssEvalType == VSSEvalType.Standard)
                    {
                        // this is a fully licensed version
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception outside the inner blocks shows a configuration warning and returns
                // false, so the caller does not continue loading.
                MessageBox.Show("System has not been configured properly.", "Fabrikam Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (objVss_LicEvaluation != null)
                {
                    objVss_LicEvaluation = null;
                }
                blnContinueLoading = false;
            }

            // True unless the evaluation expired, the type was time-limited, or an exception
            // occurred.
            return blnContinueLoading;
        }


        /// <summary>
        /// To move to First page
        /// </summary>
        private void btnBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The page counter is decremented before the layout changes, so it already names
                // the first page by the time ClearSelection runs.
                CurrentPage--;
                // The layout changes run in their own try, so a failure there is logged and
                // ClearSelection below still runs.
                try
                {
                    grdReportCriteria.Visibility = System.Windows.Visibility.Collapsed;
                    cmbAttachmentFileType.Visibility = System.Windows.Visibility.Collapsed;
                    lblAttachmentSize.Visibility = System.Windows.Visibility.Visible;
                    grdMailboxSelection.Visibility = System.Windows.Visibility.Visible;
                    cmbAttachmentSize.Visibility = System.Windows.Visibility.Visible;
                    pnlSearch.Visibility = System.Windows.Visibility.Collapsed;
                    btnBack.IsEnabled = false;
                    lblSelectionCount.Visibility = System.Windows.Visibility.Visible;
                    // The Next button is expected to hold a StackPanel whose first child is an
                    // AccessText; the underscore in "_Next" makes N its access key. Any other
                    // content is logged here without stopping the page switch.
                    try
                    {
                        (((btnNext.Content as StackPanel).Children[0]) as AccessText).Text = "_Next";
                    }
                    catch (Exception err)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", err.Message);
                    }
                }
                catch (Exception err)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", err.Message);
                }
                // Selections are cleared only after the first page is shown again, so the user
                // returns to an empty criteria state.
                ClearSelection();
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", err.Message);
            }
        }

        /// <summary>
        /// To Add summarized by item
        /// </summary>
        private void AddSummarizedbyValue(int tag)
        {
            try
            {
                // The list is cleared first, so each call rebuilds the options instead of adding
                // to them.
                cmbSummarizedBy.Items.Clear();
                // The tags add options in steps: 1 gives only "Hour of day", 2 adds "Day of week"
                // and "Day", and 3 adds "Week". Any other tag leaves the list empty.
                if (tag == 1)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                }
                else if (tag == 2)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                    cmbSummarizedBy.Items.Add("Day of week");
                    cmbSummarizedBy.Items.Add("Day");
                }
                else if (tag == 3)
                {
                    cmbSummarizedBy.Items.Add("Hour of day");
                    cmbSummarizedBy.Items.Add("Day of week");
                    cmbSummarizedBy.Items.Add("Day");
                    cmbSummarizedBy.Items.Add("Week");
                }
                // The first option, "Hour of day" for every valid tag, is always selected after a
                // rebuild.
                cmbSummarizedBy.SelectedIndex = 0;
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddSummarizedbyValue", err.Message);
            }
        }

        private void cmbDateRange_SeletionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // All three optional panels are hidden first; the switch below shows gridDates
                // again for every listed range.
                gridDates.Visibility = System.Windows.Visibility.Collapsed;
                gridfolders.Visibility = System.Windows.Visibility.Collapsed;
                gridMonthsAndYear.Visibility = System.Windows.Visibility.Collapsed;
                cmbDateRange.SelectedItem = cmbDateRange.SelectedIndex;
                DateTime now = DateTime.Today;
                // For example, on the 15th of a month, AddDays(-14) gives the 1st. Adding one
                // month and subtracting one second then gives 23:59:59 on the last day of the
                // month, and that value is used only by case 6.
                DateTime start = now.AddDays(1 - now.Day);
                DateTime end = start.AddMonths(1).AddSeconds(-1);
                // The selected item's content text is passed to GetRequiredDate, which returns
                // date pairs as a key string and a string array, with the end date at index 0.
                Dictionary<string, string[]> collection = AnalyticsDataCollection.GetRequiredDate(((ComboBoxItem)cmbDateRange.SelectedItem).Content.ToString());
                DateTime fromDate = DateTime.Now;
                DateTime toDate = DateTime.Now;
                // Only the last pair in the loop is kept. An empty result leaves both dates as the
                // current time.
                if (collection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> item in collection)
                    {
                        fromDate = Convert.ToDateTime(item.Key.ToString());
                        toDate = Convert.ToDateTime(item.Value[0].ToString()); ;
                    }
                }

                // The summary options are cleared here and rebuilt by AddSummarizedbyValue in each
                // case; an index outside 0–10 leaves the list empty.
                cmbSummarizedBy.Items.Clear();
                lblDate.Visibility = System.Windows.Visibility.Visible;
                lblValue.Visibility = System.Windows.Visibility.Visible;
                dpFromDate.Visibility = System.Windows.Visibility.Visible;
                dpToDate.Visibility = System.Windows.Visibility.Visible;
                lblDate.Text = "From:";
                // Formatting to a short date string and parsing it back drops the time of day, so
                // the pickers get midnight of each date.
                dpFromDate.SelectedDate = DateTime.Parse(fromDate.ToShortDateString());
                dpToDate.SelectedDate = DateTime.Parse(toDate.ToShortDateString());
                // The displayed text of the chosen range is stored in Valuestore before the cases
                // run, so later code sees the new range even though the pickers are still being
                // set.
                MailSuite.Support.Valuestore.SelectedComboBoxTimeRange = cmbDateRange.Text;
                // The holiday checkbox is re-enabled for every range first; only cases 1, 2 and 7
                // disable it again.
                HolidaysCheckboxEnable();
                switch (cmbDateRange.SelectedIndex)
                {
                    // Case 0 fixes the range pickers, allows picking a single day limited to the
                    // computed range, and offers the hour, weekday and day summaries.
                    case 0:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.IsEnabled = true;
                        dtForDate.SelectedDate = null;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        dtForDate.DisplayDateEnd = new DateTime(toDate.Year, toDate.Month, toDate.Day);
                        LoadDropdownvalues(2);
                        break;
                    // Case 1 fixes both pickers and turns off the single-day picker without
                    // clearing or bounding it, leaving only "Hour of day".
                    case 1:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(1);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.IsEnabled = false;
                        HolidaysCheckBoxDisable();
                        LoadDropdownvalues(1);
                        break;
                    // Case 2 is like case 1 but also clears the single-day picker and limits it to
                    // the computed range, even though it stays disabled.
                    case 2:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(1);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.IsEnabled = false;
                        dtForDate.SelectedDate = null;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        dtForDate.DisplayDateEnd = new DateTime(toDate.Year, toDate.Month, toDate.Day);
                        HolidaysCheckBoxDisable();
                        LoadDropdownvalues(1);
                        break;
                    // Cases 3 and 4 set the same controls as case 0: locked range, single-day
                    // picker limited to the computed dates, and summary tag 2.
                    case 3:
                        gridDates.Visibility = System.Windows.Visibility.Visible;

                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.IsEnabled = true;
                        dtForDate.SelectedDate = null;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        dtForDate.DisplayDateEnd = new DateTime(toDate.Year, toDate.Month, toDate.Day);
                        LoadDropdownvalues(2);

                        break;
                    case 4:
                        gridDates.Visibility = System.Windows.Visibility.Visible;

                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(2);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.IsEnabled = true;
                        dtForDate.SelectedDate = null;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        dtForDate.DisplayDateEnd = new DateTime(toDate.Year, toDate.Month, toDate.Day);
                        LoadDropdownvalues(2);
                        break;
                    // Case 5 adds the "Week" summary and uses tag 3 for the dropdown values; the
                    // single-day picker is limited to the computed range.
                    case 5:
                        gridDates.Visibility = System.Windows.Visibility.Visible;

                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(3);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.SelectedDate = null;
                        dtForDate.IsEnabled = true;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        dtForDate.DisplayDateEnd = new DateTime(toDate.Year, toDate.Month, toDate.Day);
                        LoadDropdownvalues(3);
                        break;
                    // Case 6 matches case 5 except for where the single-day picker ends.
                    case 6:
                        gridDates.Visibility = System.Windows.Visibility.Visible;

                        dpFromDate.IsEnabled = false;
                        dpToDate.IsEnabled = false;
                        AddSummarizedbyValue(3);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.SelectedDate = null;
                        dtForDate.IsEnabled = true;
                        dtForDate.DisplayDateStart = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
                        // The end here is the last day of the current month from the start/end
                        // computed above, not the date returned by GetRequiredDate.
                        dtForDate.DisplayDateEnd = new DateTime(end.Year, end.Month, end.Day);
                        LoadDropdownvalues(3);
                        break;
                    // Cases 7 to 9 turn the From picker into one editable "Value:" date and hide
                    // the To picker and its label; case 7 then keeps only the hour summary and
                    // turns off the single-day picker.
                    case 7:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        lblDate.Text = "Value:";
                        dpFromDate.IsEnabled = true;
                        dpToDate.IsEnabled = false;
                        dpToDate.Visibility = System.Windows.Visibility.Collapsed;
                        lblValue.Visibility = System.Windows.Visibility.Collapsed;
                        AddSummarizedbyValue(1);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.SelectedDate = null;
                        dtForDate.IsEnabled = false;
                        HolidaysCheckBoxDisable();
                        LoadDropdownvalues(1);
                        break;
                    // Cases 8 and 9 are identical: one editable value date, all four summaries,
                    // the single-day picker enabled with no bounds set here, and dropdown tag 2.
                    case 8:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        lblDate.Text = "Value:";
                        dpFromDate.IsEnabled = true;
                        dpToDate.IsEnabled = false;
                        dpToDate.Visibility = System.Windows.Visibility.Collapsed;
                        lblValue.Visibility = System.Windows.Visibility.Collapsed;
                        AddSummarizedbyValue(3);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.SelectedDate = null;
                        dtForDate.IsEnabled = true;
                        LoadDropdownvalues(2);
                        break;
                    case 9:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        lblDate.Text = "Value:";
                        dpFromDate.IsEnabled = true;
                        dpToDate.IsEnabled = false;
                        dpToDate.Visibility = System.Windows.Visibility.Collapsed;
                        lblValue.Visibility = System.Windows.Visibility.Collapsed;
                        AddSummarizedbyValue(3);
                        dtPickerFromDate.Items.Clear();
                        dtForDate.SelectedDate = null;
                        dtForDate.IsEnabled = true;
                        LoadDropdownvalues(2);
                        break;
                    // Case 10 enables both range pickers for a free range, keeps the single-day
                    // picker on, and offers all four summaries.
                    case 10:
                        gridDates.Visibility = System.Windows.Visibility.Visible;
                        dpFromDate.IsEnabled = true;
                        dpToDate.IsEnabled = true;
                        AddSummarizedbyValue(3);
                        dtForDate.IsEnabled = true;
                        dtForDate.SelectedDate = null;
                        dtPickerFromDate.Items.Clear();
                        LoadDropdownvalues(3);
                        break;
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SeletionChanged", err.Message);
            }
        }


        #endregion
    }
}
