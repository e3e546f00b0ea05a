/*
 * Handles a WPF picker window's recipient list, keyboard and button events, a license check, and
 * attachment-name conditions. LoadExistingRecipients rebuilds the list rows and marks each one
 * checked from one of two sources: the recipient picker dialog's static UsersFromUI list, or
 * Valuestore.RecipientCollection. It also refills UserCollection with the checked entries. The
 * refresh button picks a cache table name and starts a background worker for the chosen user
 * category. Attachment conditions are kept in step across the grid,
 * Valuestore.lstAttachmentfileDetails and lstSelectedAttchFiles. Most handlers write exceptions to
 * the error log instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Windows.Forms;
using System.Xml.Linq;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;
using MailSuite;
using MailSuite.Support;
using System.Timers;
using System.Management.Automation;
using SPOnlineReporter;
using Microsoft.Online.Administration.Automation;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Search.Portable;
using System.ServiceProcess;
using System.Management;
using System.DirectoryServices;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Graph;
using ManagerbyRules;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : System.Windows.Window
    {
        #region Methods
        /// <summary>
        /// This method is used to load existing values for selected users
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                // The local list collects rebuilt rows and is later counted for the progress
                // label; if neither branch below runs, it stays empty and the label reports 0
                // selected.
                List<ListviewCol> ListviewCol = new List<ListviewCol>();
                // UserCollection is rebuilt from scratch on every call, so it only holds rows
                // found checked during this pass, keyed by email address.
                UserCollection = new Dictionary<string, string[]>();
                // Users picked earlier in the dialog take priority; the global Valuestore
                // collection is used only when that list is empty.
                if (RecipientPickerDialog.UsersFromUI.Count > 0)
                {
                    //set to UI values
                    if (SecurityImpactfromUI == false)
                    {
                        // The current rows are copied into a list before looping, because each one
                        // is replaced by a fresh ListviewCol and the whole set is reassigned as
                        // ItemsSource afterwards.
                        foreach (ListviewCol itemchecked in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                        {
                            // The copy keeps every identity field of the existing row, sets Tag to
                            // the email address and resets MBColor to "No". Only MBItem, the
                            // checked state, differs between the two branches.
                            ListviewCol _RecipientsCompositeVeiw = new ListviewCol()
                            {
                                Tag = itemchecked.MBEmailAddress,
                                MBName = itemchecked.MBName,
                                MBEmailAddress = itemchecked.MBEmailAddress,
                                MBDistingName = itemchecked.MBDistingName,
                                MBAlias = itemchecked.MBAlias,
                                MBIdentity = itemchecked.MBIdentity,
                                MBType = itemchecked.MBType,
                                MBColor = "No"
                            };
                            // In this branch a row counts as checked when its email address
                            // appears in UsersFromUI.
                            if (RecipientPickerDialog.UsersFromUI.Cast<string>().Where(UserName => UserName == itemchecked.MBEmailAddress).ToList().Count > 0)
                            {
                                // The value array order is name, distinguished name, alias,
                                // identity. Add throws if the same email address is met twice, and
                                // the outer catch then logs the error.
                                UserCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                                _RecipientsCompositeVeiw.MBItem = true;
                            }
                            else
                            {
                                _RecipientsCompositeVeiw.MBItem = false;
                            }
                            ListviewCol.Add(_RecipientsCompositeVeiw);
                        }
                        // Rows are shown sorted by MBName, whatever order they arrived in.
                        lvwSelectedUsers.ItemsSource = ListviewCol.OrderBy(User => User.MBName);
                    }
                }
                else
                {
                    //       set to Global values
                    if ((SecurityImpactfromUI == false) && (Valuestore.RecipientCollection != null))
                    {
                        foreach (ListviewCol itemchecked in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                        {
                            ListviewCol _RecipientsCompositeVeiw = new ListviewCol()
                            {
                                Tag = itemchecked.MBEmailAddress,
                                MBName = itemchecked.MBName,
                                MBEmailAddress = itemchecked.MBEmailAddress,
                                MBDistingName = itemchecked.MBDistingName,
                                MBAlias = itemchecked.MBAlias,
                                MBIdentity = itemchecked.MBIdentity,
                                MBType = itemchecked.MBType,
                                MBColor = "No"
                            };
                            // Here the match is made on the dictionary key against the row's
                            // MBName, not its email address, although UserCollection is still
                            // keyed by email below.
                            if (Valuestore.RecipientCollection.Cast<KeyValuePair<string, string[]>>().Where(recep => recep.Key == itemchecked.MBName).ToList().Count > 0)
                            {
                                UserCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                                _RecipientsCompositeVeiw.MBItem = true;
                            }
                            else
                            {
                                _RecipientsCompositeVeiw.MBItem = false;
                            }
                            ListviewCol.Add(_RecipientsCompositeVeiw);
                        }
                        // Same alphabetical ordering by name as in the first branch.
                        lvwSelectedUsers.ItemsSource = ListviewCol.OrderBy(User => User.MBName);
                    }
                }

                // The checkbox mirrors the shared UseSameMailbox setting on every load, whichever
                // branch ran.
                chkUseUsers.IsChecked = Valuestore.UseSameMailbox;
                int CountRecords = 0;
                // Counts only the rows rebuilt above whose MBItem is true.
                CountRecords = ListviewCol.Cast<ListviewCol>().Where(lvItem => lvItem.MBItem).ToList().Count;

                lblProgress.Visibility = System.Windows.Visibility.Visible;
                // For example, 3 checked rows out of 10 list items gives "3 selected of 10.".
                lblProgress.Content = string.Format("{0} selected of {1}.", CountRecords, lvwSelectedUsers.Items.Count);
            }
            catch (Exception exc)
            {
                // The module name is passed as a fixed string here, unlike the other handlers,
                // which use ModuleName.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", exc.Message);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Lets the space bar toggle the checkbox of the selected row when focus is on the row
        /// rather than on the checkbox itself.
        /// </summary>
        private void lvwSelectedUsers_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    // When the checkbox already has focus, its own space handling toggles it, so
                    // toggling here as well would undo the change.
                    if (!(e.OriginalSource is System.Windows.Controls.CheckBox))
                    {
                        int index = lvwSelectedUsers.SelectedIndex;
                        // The container is looked up by index because the list holds ListviewCol
                        // data objects, not ListViewItem controls. If nothing is selected, the
                        // lookup fails and the catch logs the exception.
                        System.Windows.Controls.ListViewItem item = (System.Windows.Controls.ListViewItem)lvwSelectedUsers.ItemContainerGenerator.ContainerFromIndex(index);
                        System.Windows.Controls.CheckBox cb = FindVisualChild<System.Windows.Controls.CheckBox>(item, "chkGridBox");
                        // A null or false IsChecked both become true, so a three-state box leaves
                        // the indeterminate state on the first press.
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
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", ex.Message);
            }
        }
        /// <summary>
        /// This method is used to find controls added to ListView's Items Template
        /// </summary>
        /// <typeparam name="childItem"></typeparam>
        /// <param name="obj"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public childItem FindVisualChild<childItem>(System.Windows.DependencyObject obj, string name) where childItem : DependencyObject
        {
            try
            {
                // The child count is re-read on each pass. The tree is only read, so the count
                // does not change during the loop.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = (System.Windows.DependencyObject)VisualTreeHelper.GetChild(obj, i);
                    // A child that has the right type but another name is still searched below,
                    // through the else branch.
                    if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                        return (childItem)child;
                    else
                    {
                        // Recursion descends into every child, so a match deep in one row template
                        // is found before a shallower match under a later sibling.
                        childItem childOfChild = FindVisualChild<childItem>(child, name);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FindVisualChild", ex.Message);
            }
            // Reached both when no descendant matches and after a logged exception, so callers
            // cannot tell the two apart.
            return null;
        }
        /// <summary>
        /// Clears the cached records and disables refresh, OK and the category list while a
        /// background worker reloads the selected category. Re-enabling them is left to the worker
        /// completion handlers.
        /// </summary>
        private void btnRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetUIProperties();
                // Rows are cleared before any worker starts, so the table is empty while the
                // reload runs.
                recordsTable.Rows.Clear();
                btnRefreshUser.IsEnabled = false;
                btnOk.IsEnabled = false;
                UserSelection.IsEnabled = false;

                // The category is matched by its exact display text. Any other value starts no
                // worker, so the controls disabled above stay disabled.
                if (SelectedListBoxItem == "All Users")
                {
                    // The mailbox-report flag chooses both the Reports value and the cache table
                    // the worker uses.
                    if (MailboxReport == true)
                    {
                        Reports = 0;
                        tableName = "Cache_Mailbox";
                    }
                    else
                    {
                        Reports = 5;
                        tableName = "Cache_User_Mailbox";
                    }
                    // A new worker is created on each click, and its handlers are attached before
                    // RunWorkerAsync.
                    backGroundworker = new BackgroundWorker();
                    backGroundworker.DoWork += new DoWorkEventHandler(backgroundworker_DoWork);
                    backGroundworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);
                    backGroundworker.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Admin Role Users")
                {
                    // Admin role users and mobile devices each have their own worker and
                    // completion handler, and set only tableName, not Reports.
                    tableName = "Cache_Admin1_RoleMembers";
                    backGroundworkerAdmin = new BackgroundWorker();
                    backGroundworkerAdmin.DoWork += new DoWorkEventHandler(backgroundworkerAdmin_DoWork);
                    backGroundworkerAdmin.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerAdmin_RunWorkerCompleted);
                    backGroundworkerAdmin.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Mobile Devices")
                {
                    tableName = "Cache_MobileDevices";
                    backGroundworkerMobile = new BackgroundWorker();
                    backGroundworkerMobile.DoWork += new DoWorkEventHandler(backgroundworkerMobile_DoWork);
                    backGroundworkerMobile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundworkerMobile_RunWorkerCompleted);
                    backGroundworkerMobile.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", ex.Message);
            }
        }
        /// <summary>
        /// Escape closes the window from anywhere in it, because the preview event reaches the
        /// window before any child control. Exceptions are silently ignored.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Configures a license evaluator and copies its results into Valuestore. It returns false
        /// when the evaluation period has expired, the type is Expired, or setup throws; otherwise
        /// it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            var objVSS_Eval = new ZalvaVik.Vss_LicEvaluation();
            // The evaluator's data folder is built from the common application data folder plus
            // fixed product sub-folders.
            string str_AppData_Path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x";
            short iReturn, g_iEvalType;
            var flag = true;
            try
            {
                if (objVSS_Eval != null)
                {
                    objVSS_Eval.SetAppPath(str_AppData_Path);
                    objVSS_Eval.ProductLongName = "Pelvera Office 365 Management Suite";
                    objVSS_Eval.ProductShortName = "Office 365 Suite";
                    objVSS_Eval.ProductVersion = "6.3";
                    objVSS_Eval.ModuleName = strModuleName;
                    objVSS_Eval.ModuleVersion = strModuleVersion;
                    objVSS_Eval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool bLanguageSupport = false;
                    objVSS_Eval.SetProductTitle("Pelvera Office 365 Management Suite", ref bLanguageSupport);

                    // Registering stores the evaluator's return value as the evaluation type only
                    // when it is non-zero. A zero leaves gVssEvalType as it was before the call.
                    if (blnRegisterProduct)
                    {
                        iReturn = (short)objVSS_Eval.RegisterProduct();
                        if (iReturn != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iReturn;
                        }
                    }
                    else
                    {
                        g_iEvalType = 1;
                        // Without registration, the evaluation type comes directly from
                        // Evaluation, called with fixed product and version strings and type 1.
                        Valuestore.gVssEvalType = objVSS_Eval.Evaluation("Office 365 Suite", "6.3", g_iEvalType);
                    }
                    try
                    {
                        // Each known module name reads its own keys from LicenseLimit. A missing
                        // key or unparsable value drops every limit of that module to 1, and other
                        // module names set no limits.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(objVSS_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 1;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(objVSS_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 1;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(objVSS_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 1;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(objVSS_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 1;
                            }
                        }

                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // For Export, all three limits fall back to 1 together if any
                                // single key fails, because they share one try block.
                                Valuestore.ExportMailBoxLimit = int.Parse(objVSS_Eval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(objVSS_Eval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(objVSS_Eval.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 1;
                                Valuestore.ExportPublicFolderLimit = 1;
                                Valuestore.ExportSubFolderLimit = 1;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // For the Manager module, the five limits likewise fall back to 1
                                // together when any one parse fails.
                                Valuestore.MgrMailboxLimit = int.Parse(objVSS_Eval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(objVSS_Eval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(objVSS_Eval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(objVSS_Eval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(objVSS_Eval.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 1;
                                Valuestore.MgrAdminRolesLimit = 1;
                                Valuestore.MgrGroupLimit = 1;
                                Valuestore.MgrRecordsLimit = 1;
                                Valuestore.MgrUserAccountLimit = 1;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // License type, display name, description and customer name are copied
                    // regardless of which module branch ran.
                    Valuestore.gstrLicenseType = objVSS_Eval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objVSS_Eval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objVSS_Eval.LicenseDescription;
                    Valuestore.gstrCustomerName = objVSS_Eval.CustomerName;

                    // Expiry reported by the evaluator forces a false result on its own, whatever
                    // the evaluation type is.
                    Valuestore.gblnEvalExpired = objVSS_Eval.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        flag = false;
                    }

                    // Only the Evaluation and GeneralUser types read the current day number, and
                    // only while not expired. Expired sets the total period and forces the expired
                    // flag and a false result.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.Expired:
                            Valuestore.giMaxEvalDays = objVSS_Eval.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            flag = false;
                            break;

                        case Valuestore.VSSEvalType.Evaluation:
                            Valuestore.giMaxEvalDays = objVSS_Eval.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = objVSS_Eval.GetNthDay();
                            }
                            // With a total period of 30, the message begins "This is a 30-day
                            // evaluation version of" followed by the product name. The expiry
                            // message is the same text plus a trailing space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;

                        case Valuestore.VSSEvalType.GeneralUser:
                            Valuestore.giMaxEvalDays = objVSS_Eval.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = objVSS_Eval.GetNthDay();
                            }
                            break;

                        case Valuestore.VSSEvalType.CorporateUser:
                            Valuestore.GB_IsCorporate = true;
                            break;

                        case Valuestore.VSSEvalType.FullVersion:
                            Valuestore.GB_FullVersion = true;
                            break;

                    }

                    objVSS_Eval = null;
                    // This check overrides any GB_FullVersion value set in the switch. Corporate,
                    // educational, general and full-version types count as full; every other type,
                    // including Evaluation and Expired, clears the flag.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.CorporateUser) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EducationalUser) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.GeneralUser) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.FullVersion))
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception during setup is reported to the user in a message box and makes
                // the method return false.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                if (objVSS_Eval != null)
                {
                    objVSS_Eval = null;
                }
                flag = false;
            }
            return flag;
        }
        /// <summary>
        /// Returns the wizard to the user-selection page: it restores the title and description,
        /// hides the date query panel, shows the user and refresh panels, and relabels OK as
        /// "_Next".
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lblTitle.Content = "Select users:";
                lblDescription.Content = "Select users. You may query and select users based on their roles, groups, devices and attributes.";
                pnlDateQuery.Visibility = System.Windows.Visibility.Collapsed;
                pnlNousers.Visibility = System.Windows.Visibility.Visible;
                pnlRefresh.Visibility = System.Windows.Visibility.Visible;
                // The label change depends on the button content being a StackPanel whose first
                // child is an AccessText. If that shape differs, only this step fails and is
                // logged, and the panels still switch.
                try
                {
                    ((btnOk.Content as System.Windows.Controls.StackPanel).Children[0] as System.Windows.Controls.AccessText).Text = "_Next";
                }
                catch (Exception oexc)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", oexc.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnBack_Click", ex.Message);
            }
        }
        private void btnSearchNow_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Enables the date inputs that the chosen range needs: indexes 8 to 10 take one value,
        /// index 11 takes a from/to range, and every other index leaves all four disabled.
        /// </summary>
        private void cmbDateRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged can fire while the window is still being built, before the
                // pickers exist, so nothing is touched until they do.
                if (dtFromPicker != null)
                {
                    // Everything is disabled first, so each case only has to enable what it uses.
                    dtFromPicker.IsEnabled = false;
                    dtToPicker.IsEnabled = false;
                    txtFromDate.IsEnabled = false;
                    txtToDate.IsEnabled = false;
                    switch (this.cmbDateRange.SelectedIndex)
                    {
                        case 8:
                        case 9:
                        case 10:
                            dtFromPicker.IsEnabled = true;
                            txtFromDate.IsEnabled = true;
                            // The from-label doubles as "Value:" for single-value ranges and reads
                            // "From:" for the two-date range.
                            txtFromDate.Text = "Value:";
                            break;
                        case 11:
                            dtFromPicker.IsEnabled = true;
                            dtToPicker.IsEnabled = true;
                            txtFromDate.IsEnabled = true;
                            txtToDate.IsEnabled = true;
                            txtFromDate.Text = "From:";
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Adds a condition/file-name pair to the attachment grid, the shared Valuestore list and
        /// the local key list, keeping all three in step.
        /// </summary>
        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFileName = txtAtchFileName.Text.Trim();
                string strBytes = cboAttchFileName.Text.Trim();
                string deleteimagefetch = ("..\\Images\\Delete.png");
                // The key joins the condition text and the file name with no separator, so
                // condition "Contains" with file "report" gives "Containsreport".
                string strItem = string.Format("{0}{1}", new object[]
                {
                    strBytes,strFileName
                });

                // A condition is required first, then a file name, and each missing value shows
                // its own prompt.
                if (!string.IsNullOrEmpty(strBytes))
                {
                    if (!string.IsNullOrEmpty(strFileName))
                    {
                        AttachmentFileName attch = new AttachmentFileName() { Tag = strItem, AtchCondition = strBytes, AtchFileName = strFileName, AtchDeleteImage = deleteimagefetch };
                        // A pair whose key is already present is skipped without any message.
                        if (!lstSelectedAttchFiles.Contains(strItem))
                        {
                            grdAttachmentFileName.Items.Add(attch);
                            Valuestore.lstAttachmentfileDetails.Add(attch);
                            lstSelectedAttchFiles.Add(strItem);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Enter File name to proceed", "File name", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    // The file name box is cleared and refocused whenever a condition was chosen,
                    // even when the name was empty or the pair was a duplicate.
                    txtAtchFileName.Clear();
                    txtAtchFileName.Focus();
                }
                else
                {
                    System.Windows.MessageBox.Show("Select attachment condition to proceed", "condition", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddFile_Click", ex.Message);
            }
        }
        /// <summary>
        /// Removes an attachment pair when its delete image is clicked. The image's Tag carries the
        /// same joined key that btnAddFile_Click stored.
        /// </summary>
        private void btnRemoveAttch_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var img = (sender as System.Windows.Controls.Image);
                string SelectedFile = img.Tag.ToString();
                // Matches are found by Tag in the shared list and then removed from the grid, the
                // shared list and the local key list, mirroring the three adds.
                var fetchfileitems = Valuestore.lstAttachmentfileDetails.Cast<AttachmentFileName>().Where(filename => filename.Tag == SelectedFile);

                if (fetchfileitems.ToList().Count > 0)
                {
                    foreach (var items in fetchfileitems)
                    {
                        grdAttachmentFileName.Items.Remove(items);
                        Valuestore.lstAttachmentfileDetails.Remove(items);
                        lstSelectedAttchFiles.Remove(items.Tag);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRemoveAttch_Click", ex.Message);
            }
        }
        #endregion

       
    }
}
