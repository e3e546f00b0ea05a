/*
 * Backs a recipient-picker window whose list view FptNH holds ListviewCol rows, each with a check
 * state (MBItem), a highlight flag (MBColor) and the user's name, email and identity fields.
 * Search and the external-only filter rebuild the rows into a new list and rebind it sorted by
 * MBName. On open, LoadExistingRecipients marks rows already chosen elsewhere and fills
 * UserCollection. OK merges UserCollection with the checked rows, after an optional license limit
 * enforced through CheckEval, and publishes the result to Valuestore. Refresh clears cached data
 * and starts one of three background loaders, depending on SelectedListBoxItem.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Pelvera.Office.Application.Logging;
using ZalvaVik;
using ListviewCol = IxneVio.ListviewCol;

namespace SPOnlineReporter.RecipientPickers
{
    public partial class UserPickerMain : Window, IComponentConnector, IStyleConnector
    {
        #region Button Events

        /// <summary>
        /// Highlights matches rather than filtering: every row is copied into a new list, and only
        /// the match flag differs, so non-matching rows stay visible. Each copy carries MBItem
        /// over, so check marks survive a search.
        /// </summary>
        private void btnSearchUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set only when some row matched, so the "No object found" box also appears when
                // the search text is empty.
                bool isfound = false;
                List<ListviewCol> lstexcelData = new List<ListviewCol>();
                // Trimmed once here; each row lowercases both sides, so the match is
                // case-insensitive, e.g. "ANN" matches the name "Joanne".
                string usersearchvalue = H39LjZ.Text.Trim();

                // The rows are copied rather than edited in place; the list is rebound to the new
                // copies after the loop.
                foreach (ListviewCol item1 in FptNH.Items)
                {
                    try
                    {
                        // With empty search text the else branch copies every row unmarked, which
                        // clears any highlight left by an earlier search.
                        if (usersearchvalue != "")
                        {
                            // The name is tested first and the email only when the name fails, so
                            // a row is added once even if both contain the text.
                            if (item1.MBName.ToLower().Contains(usersearchvalue.ToLower()))
                            {
                                ListviewCol l1 = new ListviewCol
                                {
                                    Tag = item1.MBEmailAddress,
                                    MBItem = item1.MBItem,
                                    MBName = item1.MBName,
                                    MBEmailAddress = item1.MBEmailAddress,
                                    MBDistingName = item1.MBDistingName,
                                    MBAlias = item1.MBAlias,
                                    MBIdentity = item1.MBIdentity,
                                    MBType = item1.MBType,
                                    MBColor = "Yes"
                                };
                                lstexcelData.Add(l1);
                                isfound = true;
                                continue;
                            }
                            else if (item1.MBEmailAddress.ToLower().Contains(usersearchvalue.ToLower()))
                            {
                                // Email match: same copy as the name match, also flagged "Yes".
                                ListviewCol l1 = new ListviewCol
                                {
                                    Tag = item1.MBEmailAddress,
                                    MBItem = item1.MBItem,
                                    MBName = item1.MBName,
                                    MBEmailAddress = item1.MBEmailAddress,
                                    MBDistingName = item1.MBDistingName,
                                    MBAlias = item1.MBAlias,
                                    MBIdentity = item1.MBIdentity,
                                    MBType = item1.MBType,
                                    MBColor = "Yes"
                                };
                                lstexcelData.Add(l1);
                                isfound = true;
                                continue;
                            }
                            else
                            {
                                // Non-matching rows are kept and flagged "No".
                                ListviewCol l1 = new ListviewCol
                                {
                                    Tag = item1.MBEmailAddress,
                                    MBItem = item1.MBItem,
                                    MBName = item1.MBName,
                                    MBEmailAddress = item1.MBEmailAddress,
                                    MBDistingName = item1.MBDistingName,
                                    MBAlias = item1.MBAlias,
                                    MBIdentity = item1.MBIdentity,
                                    MBType = item1.MBType,
                                    MBColor = "No"
                                };
                                lstexcelData.Add(l1);
                                continue;
                            }
                        }
                        else
                        {
                            ListviewCol l1 = new ListviewCol
                            {
                                Tag = item1.MBEmailAddress,
                                MBItem = item1.MBItem,
                                MBName = item1.MBName,
                                MBEmailAddress = item1.MBEmailAddress,
                                MBDistingName = item1.MBDistingName,
                                MBAlias = item1.MBAlias,
                                MBIdentity = item1.MBIdentity,
                                MBType = item1.MBType,
                                MBColor = "No"
                            };
                            lstexcelData.Add(l1);
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws here, for example one whose MBName or MBEmailAddress
                        // is null, is logged and left out of the rebuilt list, because its Add is
                        // never reached.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
                    }
                }
                // The deferred LINQ query becomes the ItemsSource and is evaluated by the list
                // view, so rows appear sorted by name after every search.
                FptNH.ItemsSource = from lst1 in lstexcelData orderby lst1.MBName select lst1;
                if (isfound == false)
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
        /// Settings are written to Valuestore before any validation, so they persist even when the
        /// dialog stays open because of the license limit or an empty selection. The recipients are
        /// UserCollection, possibly trimmed, plus any checked rows it lacks.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilt on each click, so pressing OK again after a warning does not carry over
                // entries from the earlier attempt.
                Recipientcollection = new Dictionary<string, string[]>();
                bool flag = true;
                if ((bool)peLjMZ.IsChecked == true)
                {
                    Valuestore.UseSameMailbox = true;
                }
                else
                {
                    Valuestore.UseSameMailbox = false;
                }
                // This picker always reports a specific-mailbox choice, never all mailboxes.
                Valuestore.SpecificMailbox = true;
                Valuestore.AllMailbox = false;
                if ((bool)US8fpZ.IsChecked == true)
                {
                    Valuestore.Onedrivefiles = true;
                    IncludeOneDriveFiles = true;
                }
                else
                {
                    Valuestore.Onedrivefiles = false;
                    IncludeOneDriveFiles = false;
                }

                flag = true;
                // The license check runs only when featurename is set; otherwise UserCollection
                // passes through untrimmed.
                if (featurename)
                {
                    bool isEvaluation = false;
                    // The boolean return is ignored; only the side effects are used here, namely
                    // gVssEvalType and the Manager limits such as MgrMailboxLimit.
                    CheckEval(false, "Office 365 Manager", "6.2");
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.e_Evaluation)
                    {
                        isEvaluation = true;
                    }
                    else
                    {
                        isEvaluation = false;
                    }
                    // Counts the users copied so far against MgrMailboxLimit.
                    int count = 0;
                    Dictionary<string, string[]> lstexcelData = new Dictionary<string, string[]>();
                    foreach (KeyValuePair<string, string[]> item1 in UserCollection)
                    {
                        // The limit applies to evaluations, or whenever a nonzero limit is set. A
                        // non-evaluation license with a limit of 0 takes the else branch and
                        // copies everyone.
                        if (isEvaluation || Valuestore.MgrMailboxLimit != 0)
                        {
                            // Example: with a limit of 3 and five users, the first three are
                            // copied, and the fourth triggers the message and the break.
                            if (count < Valuestore.MgrMailboxLimit)
                            {
                                lstexcelData.Add(item1.Key, new string[] { item1.Value[0], item1.Value[1], item1.Value[2], item1.Value[3] });
                                count = count + 1;
                            }
                            else
                            {
                                // Reached with a zero limit only during evaluation: count < 0 is
                                // never true, so every user is skipped and UserCollection becomes
                                // empty, with no message.
                                if (Valuestore.MgrMailboxLimit == 0)
                                    continue;
                                // Marks the selection as over the limit, so UserCollection is left
                                // unchanged, nothing is published and the dialog stays open.
                                flag = false;
                                MessageBox.Show(string.Format("This {0} version allows you to manage {1} users.", Valuestore.gstrLicenseType, Valuestore.MgrMailboxLimit), "Northwind Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                break;
                            }
                        }
                        else
                        {
                            // Each value array must hold at least four elements; a shorter array
                            // throws to the outer catch, and the click then does nothing beyond
                            // logging.
                            lstexcelData.Add(item1.Key, new string[] { item1.Value[0], item1.Value[1], item1.Value[2], item1.Value[3] });
                        }
                    }
                    // UserCollection is replaced only when the limit was not exceeded, and then
                    // holds just the copied users.
                    if (flag)
                    {
                        UserCollection = new Dictionary<string, string[]>();
                        UserCollection = lstexcelData;
                    }
                    
                }
                if (flag)
                {
                    foreach (KeyValuePair<string, string[]> item1 in UserCollection)
                    {
                        try
                        {
                            // Keys come from a dictionary, so they are unique; a value array with
                            // fewer than four items is logged and that one user is skipped.
                            Recipientcollection.Add(item1.Key, new string[] { item1.Value[0], item1.Value[1], item1.Value[2], item1.Value[3] });
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
                        }
                    }
                    // The same dictionary object is stored, so the checked rows added below also
                    // show up in Valuestore.RecipientCollection.
                    Valuestore.RecipientCollection = Recipientcollection;

                    // When auo is false, checked rows in the list view are added as recipients
                    // too.
                    if (auo == false)
                    {
                        var coll = (from listItem in FptNH.Items.Cast<ListviewCol>() where (listItem.MBItem == true) select listItem).ToList();
                        foreach (ListviewCol itemchecked in coll)

                        {
                            // Checks whether the email is already a key, so a user present in both
                            // UserCollection and the checked rows is added once, with the
                            // UserCollection values winning.
                            var holdingdatausers = (from item in Recipientcollection.Cast<KeyValuePair<string, string[]>>() where item.Key == itemchecked.MBEmailAddress select item).ToList();
                            if (holdingdatausers.Count == 0)
                            {
                                Recipientcollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                            }
                        }
                    }
                    // Valuestore.RecipientCollection already points to this empty dictionary when
                    // the warning shows.
                    if (Recipientcollection.Count == 0)
                    {
                        MessageBox.Show("Select atleast one user to proceed", "User Picker", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        // Setting DialogResult to true ends ShowDialog with true;
                        // Recipientcollection is then the caller's result.
                        DialogResult = true;
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
            }

        }

        /// <summary>
        /// Reports a cancelled dialog, leaving Recipientcollection and Valuestore as they were.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Restores earlier choices onto the current list. RecipientPickerDialog.UsersFromUI is
        /// used when it has entries; otherwise Valuestore.RecipientCollection is used. Matching
        /// rows are checked and copied into UserCollection. When auo is true, no rows are rebuilt
        /// and the label reports 0 selected.
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                List<ListviewCol> lstexcelData = new List<ListviewCol>();
                // Reset before matching, so only users found in the current list survive; a
                // remembered email with no row is dropped.
                UserCollection = new Dictionary<string, string[]>();
                if (RecipientPickerDialog.UsersFromUI.Count > 0)
                {
                    // Rows are re-created with MBColor "No", so any search highlight is cleared,
                    // and MBItem is recomputed from the source rather than kept.
                    if (auo == false)
                    {
                        var coll = FptNH.Items.Cast<ListviewCol>().Select(x => new { x.MBItem, x.MBName, x.MBEmailAddress, x.MBDistingName, x.MBAlias, x.MBIdentity, x.MBType }).ToList();
                        foreach (var itemchecked in coll)
                        {
                            ListviewCol l2 = new ListviewCol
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
                            // Exact, case-sensitive comparison between the stored email strings
                            // and each row's MBEmailAddress.
                            var result3 = from user in RecipientPickerDialog.UsersFromUI.Cast<string>() where user == itemchecked.MBEmailAddress select user;
                            if (result3.ToList().Count > 0)
                            {
                                // Two rows sharing an email make this Add throw; the outer catch
                                // then logs it, and the list rebind and the count label are
                                // skipped.
                                UserCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });

                                l2.MBItem = true;
                            }
                            else
                            {
                                l2.MBItem = false;
                            }

                            lstexcelData.Add(l2);
                        }
                        // Rebinding happens after the loop, because the loop enumerates a snapshot
                        // taken from the current FptNH.Items.
                        FptNH.ItemsSource = from lst1 in lstexcelData orderby lst1.MBName select lst1;

                    }
                }

                else
                {
                    if (auo == false)
                    {
                        // With no stored collection the list is left as is and UserCollection
                        // stays empty.
                        if (Valuestore.RecipientCollection != null)
                        {
                            var coll = FptNH.Items.Cast<ListviewCol>().Select(x => new { x.MBItem, x.MBName, x.MBEmailAddress, x.MBDistingName, x.MBAlias, x.MBIdentity, x.MBType }).ToList();
                            foreach (var itemchecked in coll)
                            {
                                ListviewCol l2 = new ListviewCol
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
                                // Same marking as above, keyed on the stored dictionary's keys
                                // instead of the UI list.
                                var result3 = from user in Valuestore.RecipientCollection.Cast<KeyValuePair<string, string[]>>() where user.Key == itemchecked.MBEmailAddress select user;
                                if (result3.ToList().Count > 0)
                                {
                                    // The row's own values are copied, not the stored array, so
                                    // UserCollection reflects the current list data.
                                    UserCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });

                                    l2.MBItem = true;
                                }
                                else
                                {
                                    l2.MBItem = false;
                                }

                                lstexcelData.Add(l2);
                            }
                            FptNH.ItemsSource = from lst1 in lstexcelData orderby lst1.MBName select lst1;
                        }

                    }
                }
                // Restores the checkbox from the value btnOk_Click last wrote.
                peLjMZ.IsChecked = Valuestore.UseSameMailbox;
                // Counts checked rows in the rebuilt list, while the total comes from the bound
                // list view. Example: 2 of 40 rows matched gives "2 selected of 40.".
                var checkedcoll = (from listItem in lstexcelData.Cast<ListviewCol>() where (listItem.MBItem == true) select listItem);
                int itemscount = 0;
                itemscount = checkedcoll.ToList().Count;
                ZGlIo.Visibility = Visibility.Visible;
                ZGlIo.Content = string.Format("{0} selected of {1}.", itemscount, FptNH.Items.Count);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }

        /// <summary>
        /// Space toggles the check box named "chkGridBox" in the selected row; the handler does
        /// nothing when it is invoked with a CheckBox as sender.
        /// </summary>
        private void lvwSelectedUsers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space && !(sender is CheckBox))
                {
                    // SelectedIndex is -1 with no selection, and ContainerFromIndex then yields
                    // null.
                    int index = FptNH.SelectedIndex;
                    ListViewItem lstitem = (ListViewItem)FptNH.ItemContainerGenerator.ContainerFromIndex(index);
                    // A null container makes FindVisualChild log an error and return null; the
                    // next line then throws, and the exception is logged by this handler's catch.
                    CheckBox chk1 = this.FindVisualChild<CheckBox>(lstitem, "chkGridBox");
                    // IsChecked is compared to true, so both false and null become checked.
                    if (chk1.IsChecked == true)
                    {
                        chk1.IsChecked = false;
                    }
                    else
                    {
                        chk1.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lvwSelectedUsers_PreviewKeyDown", ex.Message);
            }
        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree below obj; returns the first descendant
        /// that is of type childItem and has the given Name, or null. Because of the "as
        /// FrameworkElement" cast, a match of a non-FrameworkElement type throws, and the exception
        /// is logged with a null return.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            try
            {
                // The child count is read from obj on each pass; a null obj throws into the catch
                // and the method returns null.
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is childItem && (child as FrameworkElement).Name.Equals(name))
                        return (childItem)child;
                    // Recursion returns as soon as a deeper match is found, so earlier siblings'
                    // subtrees take priority over later siblings.
                    var childOfChild = FindVisualChild<childItem>(child, name);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FindVisualChild", ex.Message);
            }
            // Reached when nothing matched or an exception was logged.
            return null;
        }
        /// <summary>
        /// Discards cached data and clears the aus table, disables vywucZ, ff2ZC and avf, then
        /// starts a fresh BackgroundWorker for the selected category. Each category gets its own
        /// cache name in owp0eZ and its own DoWork and completed handlers.
        /// </summary>
        private void btnRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                    // The cache is cleared before owp0eZ is set to the new cache name.
                    RemoveCachedData();
                aus.Rows.Clear();
                vywucZ.IsEnabled = false;
                ff2ZC.IsEnabled = false;
                // Any other SelectedListBoxItem value starts no worker, and this method leaves
                // these three controls disabled.
                avf.IsEnabled = false;

                if (SelectedListBoxItem == "All Users")
                {
                    // Mailbox reports use report 0 and the mailbox cache; otherwise report 5 and
                    // the user-mailbox cache are used.
                    if (MailboxReport == true)
                    {
                        Reports = 0;
                        owp0eZ = "Cache_Mailbox";
                    }
                    else
                    {
                        Reports = 5;
                        owp0eZ = "Cache_User_Mailbox";
                    }

                    // A new worker is created on each refresh, and its handlers are attached
                    // before RunWorkerAsync.
                    auu = new BackgroundWorker();
                    auu.DoWork += new System.ComponentModel.DoWorkEventHandler(bnkRepDataload_DoWork);
                    auu.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bnkRepDataload_RunWorkerCompleted);
                    auu.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Admin Role Users")
                {
                    // Admin-role users have their own cache name and loader pair.
                    owp0eZ = "Cache_Admin1_RoleMembers";
                    auw = new BackgroundWorker();
                    auw.DoWork += new System.ComponentModel.DoWorkEventHandler(bnkRepDataload2_DoWork);
                    auw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bnkRepDataload2_RunWorkerCompleted);
                    auw.RunWorkerAsync();
                }
                else if (SelectedListBoxItem == "Mobile Devices")
                {
                    // Mobile devices use the third loader pair.
                    owp0eZ = "Cache_MobileDevices";
                    aux = new BackgroundWorker();
                    aux.DoWork += new System.ComponentModel.DoWorkEventHandler(bnkRepDataload3_DoWork);
                    aux.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bnkRepDataload3_RunWorkerCompleted);
                    aux.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", ex.Message);
            }
        }

        /// <summary>
        /// Escape closes the window without setting DialogResult.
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
        /// Runs the license evaluator and copies the license type, limits and expiry into
        /// Valuestore statics, which callers read afterwards. It returns false when the evaluation
        /// has expired, the product is unregistered or any step throws; otherwise it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            Vss_LicEvaluation iVss_Eval = new Vss_LicEvaluation();
            // Builds the evaluator's storage folder from nested folder names under the common
            // application data folder.
            string strAppStoragePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x";
            bool flag = true;
            try
            {
                if (iVss_Eval != null)
                {
                    // The product details are set before registering or evaluating.
                    iVss_Eval.SetAppPath(strAppStoragePath);
                    iVss_Eval.ProductLongName = "Pelvera Office 365 Management Suite";
                    iVss_Eval.ProductShortName = "Office 365 Suite";
                    iVss_Eval.ProductVersion = "6.3";
                    iVss_Eval.ModuleName = strModuleName;
                    iVss_Eval.ModuleVersion = strModuleVersion;
                    iVss_Eval.SetCopyrightString("Copyright © 2015-2021 Northwind Labs. All Rights Reserved.");
                    bool blnDesktop = false;
                    iVss_Eval.SetProductTitle("Pelvera Office 365 Management Suite", ref blnDesktop);
                    short iEvalType = 0;
                    // When registering, a result of 0 leaves gVssEvalType at its previous value.
                    if (blnRegisterProduct)
                    {
                        iEvalType = 0;
                        iEvalType = Convert.ToInt16(iVss_Eval.RegisterProduct());
                        if (iEvalType != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iEvalType;
                        }
                    }
                    else
                    {
                        // Evaluation mode sets gVssEvalType directly from the evaluator's result.
                        short blnEmailReport = 1;
                        Valuestore.gVssEvalType = iVss_Eval.Evaluation("Office 365 Suite", "6.3", blnEmailReport);
                    }
                    try
                    {
                        // Only the limits of the module named by strModuleName are refreshed;
                        // other modules' limits keep their old values.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing "records" key or unparsable text sets the limit to 0.
                                Valuestore.ExchgEvalLimit = int.Parse(iVss_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }

                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(iVss_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(iVss_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(iVss_Eval.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // Parsed in order; if any one fails, all three are reset to 0,
                                // even those already parsed.
                                Valuestore.ExportMailBoxLimit = int.Parse(iVss_Eval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(iVss_Eval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(iVss_Eval.LicenseLimit["subfolders"]);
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
                                // Example: if "groups" is absent, the mailbox and admin-role
                                // limits are parsed first, and then the catch zeroes all five
                                // values.
                                Valuestore.MgrMailboxLimit = int.Parse(iVss_Eval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(iVss_Eval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(iVss_Eval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(iVss_Eval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(iVss_Eval.LicenseLimit["user accounts"]);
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
                    catch { }
                    // License information is copied for every license type, before the switch
                    // reads gVssEvalType.
                    Valuestore.gstrLicenseType = iVss_Eval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = iVss_Eval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = iVss_Eval.LicenseDescription;
                    Valuestore.gstrCustomerName = iVss_Eval.CustomerName;
                    // An expired evaluation makes the method return false; the switch below still
                    // runs.
                    Valuestore.gblnEvalExpired = iVss_Eval.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired)
                    {
                        flag = false;
                    }

                    // Evaluation types not listed here only pass through the full-version test
                    // below.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.e_NonRegistered:
                            {
                                // Unregistered copies are always treated as expired and make the
                                // method return false.
                                Valuestore.giMaxEvalDays = iVss_Eval.GetTotalPeriod();
                                Valuestore.gblnEvalExpired = true;
                                flag = false;
                                break;
                            }
                        case Valuestore.VSSEvalType.e_Evaluation:
                            {
                                Valuestore.giMaxEvalDays = iVss_Eval.GetTotalPeriod();
                                // The current evaluation day is refreshed only while not expired;
                                // otherwise giNthEvalDay keeps its previous value.
                                if (!Valuestore.gblnEvalExpired)
                                {
                                    Valuestore.giNthEvalDay = iVss_Eval.GetNthDay();
                                }
                                // Builds the notice from giMaxEvalDays; for example, 30 gives a
                                // sentence beginning "This is a 30-day evaluation version".
                                Valuestore.gStr_EvalMesg = ("This is a " + Valuestore.giMaxEvalDays) + "-day evaluation version of Northwind Office 365 Management Suite.";
                                Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                                break;
                            }
                        case Valuestore.VSSEvalType.e_Trial: // trial
                            {
                                Valuestore.giMaxEvalDays = iVss_Eval.GetTotalPeriod();
                                if (!Valuestore.gblnEvalExpired)
                                {
                                    Valuestore.giNthEvalDay = iVss_Eval.GetNthDay();
                                }
                                break;
                            }
                        case Valuestore.VSSEvalType.e_Corporate: // corp
                            {
                                // GB_IsCorporate is only ever set to true here, never reset.
                                Valuestore.GB_IsCorporate = true;
                                break;
                            }
                        case Valuestore.VSSEvalType.e_FullUnlimited: // lic
                            {
                                Valuestore.GB_FullVersion = true;
                                break;
                            }
                    }
                    // The evaluator is released once all values have been copied out.
                    iVss_Eval = null;
                    // GB_FullVersion is decided here for every type, overriding the value set in
                    // the switch: corporate, super-corporate, trial and full unlimited give true,
                    // and anything else gives false.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.e_Corporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.e_SuperCorporate || Valuestore.gVssEvalType == Valuestore.VSSEvalType.e_Trial || Valuestore.gVssEvalType == Valuestore.VSSEvalType.e_FullUnlimited))
                    {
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
                // Any failure shows a configuration message and returns false; Valuestore may hold
                // values set partway through.
                MessageBox.Show("System has not been configured properly.", "Northwind Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (iVss_Eval != null)
                {
                    iVss_Eval = null;
                }
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Filters the list to rows whose lowercased name or email contains "#ext#". Rows that do
        /// not match are dropped from the list itself, not hidden. Copies keep MBItem and reset
        /// MBColor to "No".
        /// </summary>
        private void CheckBox_Checked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ListviewCol> lstexcelData = new List<ListviewCol>();
                foreach (ListviewCol item1 in FptNH.Items)
                {
                    try
                    {
                        // The marker is lowercase and each field is lowercased, so "#EXT#" in a
                        // value also matches.
                        string strexternal = "#ext#";

                        if (strexternal != "")
                        {
                            // The name is tested first, so a row matching on both fields is added
                            // once.
                            if (item1.MBName.ToLower().Contains(strexternal))
                            {
                                ListviewCol l1 = new ListviewCol
                                {
                                    Tag = item1.MBEmailAddress,
                                    MBItem = item1.MBItem,
                                    MBName = item1.MBName,
                                    MBEmailAddress = item1.MBEmailAddress,
                                    MBDistingName = item1.MBDistingName,
                                    MBAlias = item1.MBAlias,
                                    MBIdentity = item1.MBIdentity,
                                    MBType = item1.MBType,
                                    MBColor = "No"
                                };
                                lstexcelData.Add(l1);
                            }
                            else if (item1.MBEmailAddress.ToLower().Contains(strexternal))
                            {
                                ListviewCol l1 = new ListviewCol
                                {
                                    Tag = item1.MBEmailAddress,
                                    MBItem = item1.MBItem,
                                    MBName = item1.MBName,
                                    MBEmailAddress = item1.MBEmailAddress,
                                    MBDistingName = item1.MBDistingName,
                                    MBAlias = item1.MBAlias,
                                    MBIdentity = item1.MBIdentity,
                                    MBType = item1.MBType,
                                    MBColor = "No"
                                };
                                lstexcelData.Add(l1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A row that throws, such as one with a null MBName, is logged and omitted
                        // from the filtered list.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchUser_Click", ex.Message);
                    }
                }
                // ItemsSource must be detached before Items.Clear, because the Items collection
                // cannot be cleared while a source is bound.
                FptNH.ItemsSource = null;
                 FptNH.Items.Clear();
                // The filtered rows are rebound sorted by name, as the search does.
                FptNH.ItemsSource = from lst1 in lstexcelData orderby lst1.MBName select lst1;
                // The selection-count label is blanked, and the found-user count goes to k3hrq
                // instead.
                ZGlIo.Content = "";
                k3hrq.Content = string.Format("{0} user(s) found.", FptNH.Items.Count);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkExternalUsersOnly_Checked", ex.Message);
            }
        }

        /// <summary>
        /// Filtered-out rows are no longer in FptNH, so undoing the filter is left to ReloadUsers.
        /// </summary>
        private void CheckBox_Unchecked_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both arguments are passed as null.
                ReloadUsers(null, null);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkExternalUsersOnly_UnChecked", ex.Message);
            }
        }

        #endregion
    }
}
