/*
 * Rebuilds the selected-users list of a recipient-picker window and reports a "n selected of m."
 * count. The check states come from RecipientPickerDialog.UsersFromUI or, when that is empty, from
 * Valuestore.RecipientCollection. Space toggles a row's chkGridBox check box, which is found
 * through the recursive FindVisualChild, and Escape closes the window. The refresh button picks a
 * cache table name from the selected list-box entry and hands the load to one of three
 * BackgroundWorker instances. CheckEval queries the ZalvaVik evaluation object, copies its license
 * type, limits and expiry flags into static Valuestore fields, and returns whether work may
 * continue.
 */
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Online.Administration.Automation;
using Microsoft.Online.SharePoint.TenantAdministration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Valuestore = MailSuite.Support.Valuestore;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio
{
    public partial class AdvancedUserPicker : Window
    {
        /// <summary>
        /// Copies every row of lvwSelectedUsers and sets MBItem on each copy to mark it checked,
        /// then refills UserCollection with the checked rows, keyed by email address. UsersFromUI
        /// takes precedence, and Valuestore.RecipientCollection is consulted only when UsersFromUI
        /// is empty. Example: 5 rows, 2 of whose email addresses appear in UsersFromUI, give two
        /// UserCollection entries and the label "2 selected of 5.".
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                // Stays empty when neither rebuild branch runs, so the count reported at the end
                // is then 0.
                List<ListviewCol> lstfinalitems = new List<ListviewCol>();
                // UserCollection is replaced on every call, so entries from an earlier load never
                // survive.
                UserCollection = new Dictionary<string, string[]>();
                if (RecipientPickerDialog.UsersFromUI.Count > 0)
                {
                    // When SecurityImpactfromUI is true the list is left untouched even though
                    // UsersFromUI has entries, and the else-if branch below is not tried either.
                    if (SecurityImpactfromUI == false)
                    {
                        // ToList takes a snapshot of the rows before ItemsSource is reassigned
                        // after the loop.
                        foreach (var itemchecked in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                        {
                            // Each row is copied into a new ListviewCol, with Tag set to the email
                            // address and MBColor reset, so the original row objects are not
                            // modified.
                            ListviewCol Listcolitem = new ListviewCol
                            {
                                Tag = itemchecked.MBEmailAddress,
                                MBName = itemchecked.MBName,
                                MBEmailAddress = itemchecked.MBEmailAddress,
                                MBDistingName = itemchecked.MBDistingName,
                                MBAlias = itemchecked.MBAlias,
                                MBIdentity = itemchecked.MBIdentity,
                                MBType = itemchecked.MBType,
                                MBColor = "No",
                            };

                            // Matching is an exact, case-sensitive string comparison of each
                            // UsersFromUI entry against the row's email address.
                            if (RecipientPickerDialog.UsersFromUI.Cast<string>().Where(UserName => UserName == itemchecked.MBEmailAddress).ToList().Count > 0)
                            {
                                // The array order is name, distinguished name, alias, identity. If
                                // two rows share an email address, Dictionary.Add throws
                                // ArgumentException; the outer catch then logs it, and the list
                                // and label keep their previous state.
                                UserCollection.Add(itemchecked.MBEmailAddress, new string[4] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity});
                                Listcolitem.MBItem = true;
                            }
                            else
                            {
                                Listcolitem.MBItem = false;
                            }
                            lstfinalitems.Add(Listcolitem);
                        }

                        // Rows are shown sorted by MBName. OrderBy is lazy and is enumerated when
                        // the list view binds to it.
                        lvwSelectedUsers.ItemsSource = lstfinalitems.OrderBy(User => User.MBName);
                    }
                }
                else if (SecurityImpactfromUI == false && Valuestore.RecipientCollection != null)
                {
                    // Same rebuild as above, but a row counts as checked when some entry's key in
                    // Valuestore.RecipientCollection equals its email address exactly.
                    foreach (var itemchecked in lvwSelectedUsers.Items.Cast<ListviewCol>().Select(listcol => listcol).ToList())
                    {
                        ListviewCol Listcolitem = new ListviewCol
                        {
                            Tag = itemchecked.MBEmailAddress,
                            MBName = itemchecked.MBName,
                            MBEmailAddress = itemchecked.MBEmailAddress,
                            MBDistingName = itemchecked.MBDistingName,
                            MBAlias = itemchecked.MBAlias,
                            MBIdentity = itemchecked.MBIdentity,
                            MBType = itemchecked.MBType,
                            MBColor = "No",
                        };

                        if (Valuestore.RecipientCollection.Cast<KeyValuePair<string, string[]>>().Where(recep => recep.Key==itemchecked.MBEmailAddress).ToList().Count > 0)
                        {
                            UserCollection.Add(itemchecked.MBEmailAddress, new string[4] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                            Listcolitem.MBItem = true;
                        }
                        else
                            Listcolitem.MBItem = false;

                        lstfinalitems.Add(Listcolitem);
                    }

                    lvwSelectedUsers.ItemsSource = lstfinalitems.OrderBy(User => User.MBName);
                }
                // chkUseUsers mirrors Valuestore.UseSameMailbox on every load, whichever branch
                // ran.
                chkUseUsers.IsChecked = Valuestore.UseSameMailbox;
                int GetCount=0;
                // The selected count comes from lstfinalitems, while the total comes from
                // lvwSelectedUsers.Items. When neither branch ran, the label therefore reads 0
                // selected of the existing row count.
                var getCheckedItems = from lvItem in lstfinalitems.Cast<ListviewCol>()
                                      where lvItem.MBItem == true
                                      select lvItem;

                GetCount = getCheckedItems.ToList().Count;
               
                lblProgress.Visibility = System.Windows.Visibility.Visible;
                lblProgress.Content = string.Format("{0} selected of {1}.", GetCount, lvwSelectedUsers.Items.Count);
            }
            catch (Exception ex)
            {
                // Any failure, including a duplicate email key, is only logged, so the label may
                // be left hidden or showing its old text.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Lets Space toggle the chkGridBox check box of the selected row. Presses that originate
        /// on a check box are skipped, because the check box handles Space itself and the press
        /// would otherwise be applied twice.
        /// </summary>
        private void lvwSelectedUsers_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    if (!(e.OriginalSource is CheckBox))
                    {
                        // With no selection SelectedIndex is -1 and ContainerFromIndex returns
                        // null, so FindVisualChild finds nothing and chk is null. The exception
                        // from reading chk.IsChecked is then only logged.
                        int GetIndex = lvwSelectedUsers.SelectedIndex;
                        ListViewItem item = (ListViewItem)lvwSelectedUsers.ItemContainerGenerator.ContainerFromIndex(GetIndex);
                        CheckBox chk = FindVisualChild<System.Windows.Controls.CheckBox>(item, "chkGridBox");
                        // Null counts as unchecked, so an indeterminate box becomes checked.
                        if (chk.IsChecked == true)
                        { chk.IsChecked = false; }
                        else
                            chk.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", ex.Message);
            }
        }
        /// <summary>
        /// Depth-first search of the visual tree under obj for the first element of type childItem
        /// whose Name equals name, compared case-sensitively. Children are tested in index order,
        /// and each subtree is searched fully before the next sibling. Every recursion level has
        /// its own catch, so an exception ends the search at that level only; that call returns
        /// null and its caller goes on with the next sibling.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name)
            where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    // The cast to FrameworkElement gives null for a childItem that is not a
                    // FrameworkElement, and reading Name then throws into this level's catch.
                    if (child != null && child is childItem && ((childItem)child as FrameworkElement).Name.Equals(name))
                        return (childItem)child;
                    else
                    {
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
            return null;
        }
        /// <summary>
        /// Clears recordsTable and disables the refresh, OK and selection controls, then starts a
        /// background load chosen by SelectedListBoxItem. Only "All Users", "Admin Role Users" and
        /// "Mobile Devices" start a worker. For any other value the table is still cleared and the
        /// controls are still disabled, but no worker runs.
        /// </summary>
        private void btnRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetUIProperties();
                recordsTable.Rows.Clear();
                btnRefreshUser.IsEnabled = false;
                btnOk.IsEnabled = false;
                UserSelection.IsEnabled = false;

                if (SelectedListBoxItem == "All Users")
                {
                    // MailboxReport chooses between two cache tables and sets Reports to 0 or 5 to
                    // match.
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
                    // A new worker with fresh handler subscriptions is created on each click,
                    // replacing the reference to any earlier worker.
                    backGroundworker = new System.ComponentModel.BackgroundWorker();
                    backGroundworker.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworker_DoWork);
                    backGroundworker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworker_RunWorkerCompleted);

                    backGroundworker.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Admin Role Users")
                {
                    tableName = "Cache_Admin1_RoleMembers";
                    backGroundworkerAdmin = new System.ComponentModel.BackgroundWorker();
                    backGroundworkerAdmin.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerAdmin_DoWork);
                    backGroundworkerAdmin.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerAdmin_RunWorkerCompleted);

                    backGroundworkerAdmin.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Mobile Devices")
                {
                    tableName = "Cache_MobileDevices";
                    backGroundworkerMobile = new System.ComponentModel.BackgroundWorker();
                    backGroundworkerMobile.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundworkerMobile_DoWork);
                    backGroundworkerMobile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundworkerMobile_RunWorkerCompleted);

                    backGroundworkerMobile.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", ex.Message);
            }
        }
        /// <summary>
        /// Escape closes the window, and any exception from Close is swallowed without logging.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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
        /// These fields are static, so their values are shared by every AdvancedUserPicker window
        /// and outlive any one of them.
        /// </summary>
        public static bool isUsrEnumerate = false;
        public static string ModuleName = "UserPickerMain";
        /// <summary>
        /// While false, LoadExistingRecipients rebuilds the check states; while true, it leaves the
        /// list as it is.
        /// </summary>
        private static bool SecurityImpactfromUI = false;
        /// <summary>
        /// Set by btnRefreshUser_Click to the cache table of the chosen category, and kept until
        /// the next refresh.
        /// </summary>
        private static string tableName = string.Empty;
        public static List<ListBoxItem> lstItemUserCollection = new List<ListBoxItem>();
        public static string TenantName = string.Empty;
        /// <summary>
        /// Runs the ZalvaVik license evaluation and publishes its results into static Valuestore
        /// fields: eval type, per-module limits, license text, customer name and expiry flags. It
        /// returns false when the evaluation period has expired, when the eval type is
        /// VSS_EVALEXPIRED, or when the outer block throws, which also shows a warning box;
        /// otherwise it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation gZalvaVik = new ZalvaVik.Vss_LicEvaluation();
            string strUserAppDataFolderPath;
            short siVssEvalResult, siEvalInDays;
            bool blnContinue = true;

            string lAppdatapath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string lOfficeDataFolderPath = "Pelvera";
            // The path is built under CommonApplicationData, for example
            // C:\ProgramData\Pelvera\Pelvera Office 365 Management Suite\6x.
            strUserAppDataFolderPath = string.Format("{0}\\{1}\\{2}\\{3}", lAppdatapath, lOfficeDataFolderPath, "Pelvera Office 365 Management Suite", "6x");
            try
            {
                if (gZalvaVik != null)
                {
                    gZalvaVik.SetAppPath(strUserAppDataFolderPath);
                    gZalvaVik.ProductLongName = "Pelvera Office 365 Management Suite";
                    gZalvaVik.ProductShortName = "Office 365 Suite";
                    gZalvaVik.ProductVersion = "6.3";
                    gZalvaVik.ModuleName = strModuleName;
                    gZalvaVik.ModuleVersion = strModuleVersion;
                    gZalvaVik.SetCopyrightString(@"Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool blnSetProdTitle = false;
                    gZalvaVik.SetProductTitle("Pelvera Office 365 Management Suite", ref blnSetProdTitle);

                    // When blnRegisterProduct is set, the result of RegisterProduct replaces
                    // gVssEvalType only if it is non-zero, so a zero result keeps the type stored
                    // earlier. Otherwise Evaluation is called with siEvalInDays set to 1, and its
                    // result is always stored.
                    if (blnRegisterProduct)
                    {
                        siVssEvalResult = (short)(int)gZalvaVik.RegisterProduct();
                        if (siVssEvalResult != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)siVssEvalResult;
                        }
                    }
                    else
                    {
                        siEvalInDays = 1;
                        Valuestore.gVssEvalType = gZalvaVik.Evaluation("Office 365 Suite", "6.3", siEvalInDays);
                    }

                    // Each module reads its own LicenseLimit keys and parses them with int.Parse,
                    // and any exception sets all of that module's limits to 0. Example: for
                    // "Office 365 Export" with mailboxes "500" and public folders "abc",
                    // ExportMailBoxLimit is first set to 500, then the FormatException reaches the
                    // catch, which resets all three limits to 0. A module name not listed here
                    // leaves every limit unchanged.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(gZalvaVik.LicenseLimit["records"]);
                            }
                            catch { Valuestore.ExchgEvalLimit = 0; }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(gZalvaVik.LicenseLimit["records"]);
                            }
                            catch { Valuestore.SPEvalLimit = 0; }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(gZalvaVik.LicenseLimit["records"]);
                            }
                            catch { Valuestore.AuditEvalLimit = 0; }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(gZalvaVik.LicenseLimit["records"]);
                            }
                            catch { Valuestore.TeamsRecordsLimit = 0; }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(gZalvaVik.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(gZalvaVik.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(gZalvaVik.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(gZalvaVik.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(gZalvaVik.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(gZalvaVik.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(gZalvaVik.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(gZalvaVik.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {
                    }

                    // These values are copied whatever the eval type turns out to be.
                    Valuestore.gstrLicenseType = gZalvaVik.LicenseType;
                    Valuestore.gstrLicenseDisplayName = gZalvaVik.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = gZalvaVik.LicenseDescription;
                    Valuestore.gstrCustomerName = gZalvaVik.CustomerName;
                    // An expired evaluation stops the caller even when the eval type itself is not
                    // VSS_EVALEXPIRED.
                    Valuestore.gblnEvalExpired = gZalvaVik.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnContinue = false;
                    }
                    // Only the listed types change extra state here. Any other type,
                    // VSS_FULLVERSION included, passes through the switch without effect.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.VSS_EVALEXPIRED:
                            Valuestore.giMaxEvalDays = gZalvaVik.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnContinue = false;
                            break;
                        case Valuestore.VSSEvalType.VSS_EVALTRIAL:
                            Valuestore.giMaxEvalDays = gZalvaVik.GetTotalPeriod();
                            // giNthEvalDay is updated only while the period is still running, so
                            // after expiry it keeps its previous value.
                            if (Valuestore.gblnEvalExpired == false)
                                Valuestore.giNthEvalDay = gZalvaVik.GetNthDay();
                            // Example: a total period of 30 days puts "This is a 30-day evaluation
                            // version of ..." in gStr_EvalMesg, and GStr_EvalExpMesg holds the
                            // same text with a trailing space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.VSS_EVALDEMO:
                            Valuestore.giMaxEvalDays = gZalvaVik.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                                Valuestore.giNthEvalDay = gZalvaVik.GetNthDay();
                            break;
                        case Valuestore.VSSEvalType.VSS_CORPLICENSE:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.VSS_LICENSED:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    gZalvaVik = null;
                    // GB_FullVersion is recomputed here for every type. VSS_CORPLICENSE,
                    // VSS_FULLVERSION, VSS_EVALDEMO and VSS_LICENSED count as full, and every
                    // other type, trial and expired included, resets it to false.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_CORPLICENSE
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_FULLVERSION
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_EVALDEMO
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_LICENSED)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception in the outer block the warning is shown and false is returned.
                // Valuestore fields written before the failure keep their new values.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (gZalvaVik != null)
                {
                    gZalvaVik = null;
                }
                blnContinue = false;
            }

            return blnContinue;
        }
        /// <summary>
        /// Returns the dialog from the date-query panel to the user-selection view: the panels
        /// change first, then the titles and the OK button caption.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                pnlDateQuery.Visibility = Visibility.Collapsed;
                pnlNousers.Visibility = Visibility.Visible;
                pnlRefresh.Visibility = Visibility.Visible;

                try
                {
                    // The caption change that follows assumes btnOk.Content is a StackPanel whose
                    // first child is an AccessText; the underscore in "_Next" makes N its access
                    // key. If those casts fail, the inner catch logs the error, and the panel
                    // changes above still stand.
                    lblTitle.Content = "Select users";
                    lblDescription.Content = "Select users. You may query and select users based on their roles, groups, devices and attributes.";
                    ((AccessText)((StackPanel)btnOk.Content).Children[0]).Text = "_Next";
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
        }
        private void btnSearchNow_Click(object sender, RoutedEventArgs e)
        {        
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Any change of date range disables both date pickers, and this handler never enables them
        /// again.
        /// </summary>
        private void cmbDateRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {                
                dtFromPicker.IsEnabled = false; 
                dtToPicker.IsEnabled = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "cmbDateRange_SelectionChanged", ex.Message);
            }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
        }
        private void txtHourValue_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
