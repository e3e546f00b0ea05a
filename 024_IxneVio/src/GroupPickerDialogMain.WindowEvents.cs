/*
 * Handles the group picker window's events: toggling select-all, restoring earlier recipient
 * choices, loading groups from a cached table or a background refresh, closing on Escape,
 * evaluating the license, and switching the list to one recipient type. The list view
 * lvwSelectedGroups is the hub: most handlers read its current Items as ListviewCol rows, copy
 * them into new rows with an updated MBItem checked flag, and assign a new ItemsSource sorted by
 * MBName. GroupSelectionCollection, keyed by email address, holds the chosen groups and is kept in
 * step with those MBItem flags. CheckEval works apart from the list and writes license state and
 * limits into shared Valuestore fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MailSuite.Support;
using System.Data;
using System.ComponentModel;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using System.Windows.Threading;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio
{
    public partial class GroupPickerDialogMain
    {
        /// <summary>
        /// Marks every group in the list as selected and rebuilds GroupSelectionCollection from
        /// scratch, so the selection always matches what the list shows.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                lblProgress.Visibility = Visibility.Visible;
                // Runs only when the box is really checked, so a stray Checked event with a null
                // or false state changes nothing.
                if (ChkSelectAll.IsChecked == true)
                {
                    // The collection is cleared before refilling, so items selected earlier are
                    // not added a second time by the loop below.
                    GroupSelectionCollection.Clear();
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Copies Items into a list first, because the loop's result replaces
                    // ItemsSource, and Items cannot be enumerated while its source is being
                    // swapped.
                    var groups = (from listcol in lvwSelectedGroups.Items.Cast<ListviewCol>() select listcol).ToList();
                    
                    foreach (var itemchecked in groups)
                    {
                        // Each row has its own try/catch, so one bad row, such as a repeated email
                        // key, is logged and skipped while the rest are still selected.
                        try
                        {
                            ListviewCol NewListItem = new ListviewCol
                            {
                                Tag = itemchecked.MBEmailAddress,
                                MBItem = true,
                                MBName = itemchecked.MBName,
                                MBEmailAddress = itemchecked.MBEmailAddress,
                                MBDistingName = itemchecked.MBDistingName,
                                MBAlias = itemchecked.MBAlias,
                                MBIdentity = itemchecked.MBIdentity,
                                MBType = itemchecked.MBType,
                                MBColor = "No",
                                GroupType=itemchecked.GroupType
                            };
                            // The row is added before the selection entry, so a row whose Add
                            // throws still shows as checked in the rebuilt list.
                            Listviewcollection.Add(NewListItem);
                            GroupSelectionCollection.Add(itemchecked.MBEmailAddress, new[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity, itemchecked.GroupType });

                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", ex.Message); }

                    }
                    // OrderBy is lazy, but Listviewcollection is not changed after this line, so
                    // the sorted view stays stable.
                    lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                    // For example, 12 rows that all succeed give "12 group(s) selected."
                    lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
                }


            }
            catch (Exception exception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Checked", exception.Message); }
        }

        /// <summary>
        /// Reverses select-all: every row is rebuilt with MBItem false and the selection is
        /// emptied.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                lblProgress.Visibility = Visibility.Visible;
                // Guards against an indeterminate or true state, so only a real uncheck clears the
                // selection.
                if (ChkSelectAll.IsChecked == false)
                {
                    GroupSelectionCollection.Clear();
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    var groups = (from listcol in lvwSelectedGroups.Items.Cast<ListviewCol>() select listcol).ToList();
                    foreach (var itemchecked in groups)
                    {
                        ListviewCol NewListItem = new ListviewCol
                        {
                            Tag = itemchecked.MBEmailAddress,
                            MBItem = false,
                            MBName = itemchecked.MBName,
                            MBEmailAddress = itemchecked.MBEmailAddress,
                            MBDistingName = itemchecked.MBDistingName,
                            MBAlias = itemchecked.MBAlias,
                            MBIdentity = itemchecked.MBIdentity,
                            MBType = itemchecked.MBType,
                            MBColor = "No",
                            GroupType=itemchecked.GroupType
                        };
                        Listviewcollection.Add(NewListItem);
                    }
                    lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                    // The collection was cleared above, so this always reads "0 group(s)
                    // selected."
                    lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
                }

            }
            catch (Exception exception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChkSelectAll_Unchecked", exception.Message); }

        }

        /// <summary>
        /// Restores checkmarks for groups that were already chosen before the dialog opened, and
        /// fills GroupSelectionCollection to match.
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                List<ListviewCol> Listviewcollection = new List<ListviewCol>();

                // UsersFromUI, the picker's live list of addresses, takes priority;
                // Valuestore.RecipientCollection is used only when that list is empty.
                if (RecipientPickerDialog.UsersFromUI.Count > 0)
                {
                    var groups = (from listcol in lvwSelectedGroups.Items.Cast<ListviewCol>() select listcol).ToList();
                    foreach (var itemchecked in groups)
                    {

                        ListviewCol NewListItem = new ListviewCol
                        {
                            Tag = itemchecked.MBEmailAddress,                           
                            MBName = itemchecked.MBName,
                            MBEmailAddress = itemchecked.MBEmailAddress,
                            MBDistingName = itemchecked.MBDistingName,
                            MBAlias = itemchecked.MBAlias,
                            MBIdentity = itemchecked.MBIdentity,
                            MBType = itemchecked.MBType,
                            MBColor = "No",
                            GroupType=itemchecked.GroupType
                        };

                        // Matches on exact, case-sensitive string equality of the email address,
                        // so a difference in letter case leaves the group unchecked.
                        var contentExits = (from UserName in RecipientPickerDialog.UsersFromUI.Cast<String>() where UserName == itemchecked.MBEmailAddress select UserName).ToList();
                      

                         if (contentExits.Count > 0)
                        {
                            // This branch stores five values, including GroupType; the
                            // RecipientCollection branch below stores only four.
                            GroupSelectionCollection.Add(itemchecked.MBEmailAddress, new[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity, itemchecked.GroupType });
                            NewListItem.MBItem = true;
                        }
                        else
                        {
                            NewListItem.MBItem = false;
                        }
                        Listviewcollection.Add(NewListItem);
                    }
                    lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                }
                else if (Valuestore.RecipientCollection != null)
                {
                    var groups = (from listcol in lvwSelectedGroups.Items.Cast<ListviewCol>()
                                  select listcol).ToList();

                    foreach (var itemchecked in groups)
                    {

                        ListviewCol NewListItem = new ListviewCol
                        {
                            Tag = itemchecked.MBEmailAddress,                          
                            MBName = itemchecked.MBName,
                            MBEmailAddress = itemchecked.MBEmailAddress,
                            MBDistingName = itemchecked.MBDistingName,
                            MBAlias = itemchecked.MBAlias,
                            MBIdentity = itemchecked.MBIdentity,
                            MBType = itemchecked.MBType,
                            MBColor = "No",
                            GroupType=itemchecked.GroupType
                        };
                        // RecipientCollection is enumerated as key/value pairs, and a row counts
                        // as chosen when its email equals a key.
                        var contentExits = (from recep in Valuestore.RecipientCollection.Cast<KeyValuePair<string, string[]>>() where recep.Key == itemchecked.MBEmailAddress select recep).ToList();
                       
                        if (contentExits.Count > 0)
                        {
                            
                            GroupSelectionCollection.Add(itemchecked.MBEmailAddress, new[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                            NewListItem.MBItem = true;
                        }
                        else
                        {
                            NewListItem.MBItem = false;
                        }
                        Listviewcollection.Add(NewListItem);
                    }
                    lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(Name => Name.MBName);
                   
                }
                // Restores the shared-groups option from Valuestore whichever source was used,
                // even when neither branch ran.
                chkUseUsers.IsChecked = Valuestore.UseSameGroups;
                // Counts the checked rows that were just built; when neither branch ran,
                // Listviewcollection is empty and the count is 0.
                var selectedlist = from lvItem in Listviewcollection.Cast<ListviewCol>() where lvItem.MBItem == true select lvItem;
                int count = 0;
               count = selectedlist.ToList().Count;

                lblProgress.Visibility = Visibility.Visible;
                // For example, 3 matches among 20 rows give "3 selected of 20."
                lblProgress.Content = string.Format("{0} selected of {1}.", count, lvwSelectedGroups.Items.Count);
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message); }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Asks whether to reuse the groups already cached in recordsTable; the question is asked
        /// only when the table has rows.
        /// </summary>
        void GetMessage()
        {
            if (recordsTable.Rows.Count > 0)
            {
                if (MessageBox.Show("Do you want to load groups from local database?", "Groups",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    
                    // On No, the cache is emptied and a fresh load starts on a background worker,
                    // whose handlers then refill the list.
                    recordsTable.Clear();
                    RefreshAllGroups = false;
                    backGroundworker = new BackgroundWorker();
                    backGroundworker.DoWork += backgroundworker_DoWork;
                    backGroundworker.RunWorkerCompleted += backgroundworker_RunWorkerCompleted;
                    backGroundworker.RunWorkerAsync();
                }
                else
                {
                    if (recordsTable.Rows.Count > 0)
                    {
                        List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                        AllGroupColl = new Dictionary<String, String[]>();

                        // Dispatcher.Invoke blocks until the delegate has run on the UI thread, so
                        // the list controls can be touched and Listviewcollection is complete
                        // before ItemsSource is set.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (DataRow dr in recordsTable.Rows)
                            {
                               
                                // Columns are read by position: name, email, distinguished name,
                                // alias, identity and recipient type details, so the table layout
                                // must keep this order.
                                String GroupName = dr[0].ToString();
                                String EmailAddr = dr[1].ToString();
                                String DistName = dr[2].ToString();
                                String Alias = dr[3].ToString();
                                String Identity = dr[4].ToString();
                                String RecipientTypeDetails = dr[5].ToString();
                                bool lstItem = false;

                                // Room lists are left out of both AllGroupColl and the list;
                                // ToUpper makes the comparison ignore case, so "RoomList" is
                                // skipped as well.
                                if (RecipientTypeDetails.ToUpper()!="ROOMLIST")
                                {
                                    // AllGroupColl is a Dictionary, so a repeated email address in
                                    // the table makes Add throw ArgumentException.
                                    AllGroupColl.Add(EmailAddr, new[] { GroupName, DistName, Alias, Identity });

                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Cached rows always start unchecked, and MBType and
                                        // MBColor are left at their defaults.
                                        ListviewCol NewListItem = new ListviewCol
                                        {
                                            Tag = EmailAddr,
                                            MBItem = lstItem,
                                            MBName = GroupName,
                                            MBEmailAddress = EmailAddr,
                                            MBDistingName = DistName,
                                            MBAlias = Alias,
                                            MBIdentity = Identity,
                                            GroupType = RecipientTypeDetails
                                        };

                                        Listviewcollection.Add(NewListItem);
                                    }));
                                }

                            }
                            // For example, 10 cached rows with 2 room lists give "8 group(s)
                            // found."
                            lvwSelectedGroups.ItemsSource = Listviewcollection.OrderBy(x => x.MBName);
                            lblstatus.Content = string.Format("{0} group(s) found.", lvwSelectedGroups.Items.Count);
                            // Selection controls are turned on only after the list has been filled
                            // from the cache.
                            GroupSelection.IsEnabled = true;
                        }));
                    }

                }
            }

        }
        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void chkUseUsers_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes whichever view SelectedListBoxItem names; the three exact strings are tested
        /// by separate ifs, so at most one branch runs.
        /// </summary>
        private void btnRefreshUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the cache rows and disables OK and selection first, so the user cannot
                // act on stale data while the reload runs.
                recordsTable.Rows.Clear();
                btnOk.IsEnabled = false;
                GroupSelection.IsEnabled = false;
				lblstatus.Visibility = Visibility.Hidden;
                if (SelectedListBoxItem == "All Groups")
                {
                    RefreshAllGroups = false;
                    // Names the cache table used by TableCreate and by the background load for the
                    // full group list.
                    tableName = "Cache_AllGroups";
                    TableCreate(tableName);
                    lvwSelectedGroups.Height = 265;
                    ExcludeGroups.Visibility = Visibility.Visible;
                    SetUIProperties();
                    // The refresh button stays disabled while the worker runs, so a second reload
                    // cannot start on top of the first.
                    btnRefreshUser.IsEnabled = false;
                    backGroundworker = new BackgroundWorker();
                    backGroundworker.DoWork += backgroundworker_DoWork;
                    backGroundworker.RunWorkerCompleted += backgroundworker_RunWorkerCompleted;
                    backGroundworker.RunWorkerAsync();
                    
                }

                if (SelectedListBoxItem == "Group Membership")
                {
                    
                    
                    btnRefreshUser.IsEnabled = true;
                    // Opens a modal attribute dialog with IncludeGroups set; ShowDialog blocks
                    // until it closes.
                    UserAttributeMain user = new UserAttributeMain();
                 user.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);
                    System.Windows.Forms.Application.EnableVisualStyles();
                    user.Owner = Application.Current.MainWindow;
                    user.IncludeGroups = true;
                    user.ShowDialog();
                }

                if (SelectedListBoxItem == "Group Attributes")
                {
                    // Shows the group attributes dialog modally, owned by the application's main
                    // window.
                    GroupAttributesDialog groupAttributes = new GroupAttributesDialog();
                    System.Windows.Forms.Application.EnableVisualStyles();
                    groupAttributes.Owner = Application.Current.MainWindow;
                    groupAttributes.ShowDialog();
                }

            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshUser_Click", ex.Message); }
        }

        /// <summary>
        /// PreviewKeyDown tunnels down from the window, so Escape closes the dialog before any
        /// focused child control can handle the key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    Close();
            }
            catch (Exception exception) { }
        }

        /// <summary>
        /// Runs the license evaluation, copies its results into shared Valuestore fields, and
        /// returns false when the evaluation has expired or setup fails.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation clsVssEvaluation = new ZalvaVik.Vss_LicEvaluation();
            // Builds the evaluation data folder under the common application data directory from
            // four fixed path segments.
            string strAppPath = String.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Pelvera", @"Pelvera Office 365 Management Suite", @"6x");
            short i;
            bool funCheckEval = true;

            try
            {
                if (!(clsVssEvaluation == null))
                {
                    clsVssEvaluation.SetAppPath(strAppPath);
                    clsVssEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                    clsVssEvaluation.ProductShortName = "Office 365 Suite";
                    clsVssEvaluation.ProductVersion = "6.3";
                    clsVssEvaluation.ModuleName = strModuleName;
                    clsVssEvaluation.ModuleVersion = strModuleVersion;

                    clsVssEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");

                    bool g_ExitStatus = false;
                    clsVssEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref g_ExitStatus);


                    // With blnRegisterProduct set, a trial-expired result from RegisterProduct is
                    // ignored and gVssEvalType keeps its earlier value; otherwise Evaluation
                    // always overwrites it.
                    if (blnRegisterProduct)
                    {
                        i = (short)clsVssEvaluation.RegisterProduct();
                        if (i != (short)Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIAL_EXPIRED)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)i;
                        }
                    }
                    else
                    {
                        short iExitStatus = 1;
                        Valuestore.gVssEvalType = (Valuestore.VSSEvalType)clsVssEvaluation.Evaluation("Office 365 Suite", "6.3", iExitStatus);
                    }
                    // Only the module named in strModuleName gets its record limits read; the
                    // limits of other modules are left as they were.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing key or a value that is not a number throws, and the
                                // catch sets the limit to 0.
                                Valuestore.ExchgEvalLimit = int.Parse(clsVssEvaluation.LicenseLimit["records"]);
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
                                Valuestore.SPEvalLimit = int.Parse(clsVssEvaluation.LicenseLimit["records"]);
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
                                Valuestore.AuditEvalLimit = int.Parse(clsVssEvaluation.LicenseLimit["records"]);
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
                                Valuestore.TeamsRecordsLimit = int.Parse(clsVssEvaluation.LicenseLimit["records"]);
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
                                // One try covers all three parses, so if any of them fails, all
                                // three limits become 0, including any already parsed.
                                Valuestore.ExportMailBoxLimit = int.Parse(clsVssEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(clsVssEvaluation.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(clsVssEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit =0;
                                Valuestore.ExportSubFolderLimit =0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // As with the export limits, a single failed parse resets all five
                                // manager limits to 0.
                                Valuestore.MgrMailboxLimit = int.Parse(clsVssEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(clsVssEvaluation.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(clsVssEvaluation.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(clsVssEvaluation.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(clsVssEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit =0 ;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }

                        }
                    }
                    catch { }

                    // License details are copied whatever the module, so later code reads them
                    // from Valuestore rather than from the evaluation object.
                    Valuestore.gstrLicenseType = clsVssEvaluation.LicenseType;
                    Valuestore.gstrLicenseDisplayName = clsVssEvaluation.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = clsVssEvaluation.LicenseDescription;
                    Valuestore.gstrCustomerName = clsVssEvaluation.CustomerName;
                    Valuestore.gblnEvalExpired = clsVssEvaluation.IsEvalPeriodExpired;

                    // An expired evaluation makes the method return false, whatever the evaluation
                    // type turns out to be below.
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        funCheckEval = false;
                    }
                    switch (Valuestore.gVssEvalType)
                    {
                        // An expired trial always forces gblnEvalExpired to true and a false
                        // result.
                        case Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIAL_EXPIRED:
                            Valuestore.giMaxEvalDays = clsVssEvaluation.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            funCheckEval = false;

                            break;
                        case Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIAL:
                            Valuestore.giMaxEvalDays = clsVssEvaluation.GetTotalPeriod();
                            // The current trial day is read only while the trial is still running.
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = clsVssEvaluation.GetNthDay();
                            }
                            // Example: a total period of 30 gives "This is a 30-day evaluation
                            // version of Pelvera Office 365 Management Suite.".
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            // The expiry message is the evaluation message plus one trailing
                            // space.
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIALPRO:
                            Valuestore.giMaxEvalDays = clsVssEvaluation.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = clsVssEvaluation.GetNthDay();
                            }
                            break;
                        case Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIALCORP:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.VSSEVAL_TYPE_FULL:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    clsVssEvaluation = null;

					// This test runs after the switch and overrides it: the corporate, standard,
					// pro and full types all set GB_FullVersion to true, and every other type,
					// including plain trial, sets it to false.
					if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIALCORP || 
						Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIALSTD ||
						Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEVAL_TYPE_TRIALPRO ||
						Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSSEVAL_TYPE_FULL)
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
               // Any exception during evaluation shows a configuration warning and makes the
               // method return false.
               MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (!(clsVssEvaluation == null))
                    clsVssEvaluation = null;
                funCheckEval = false;
            }
            return funCheckEval;
        }


        /// <summary>
        /// Switches the list to one recipient type: it empties the list and the selection, then
        /// asks GetGroupsRecipientType to reload.
        /// </summary>
        private void rbtnExclOffice365Groups_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                lvwSelectedGroups.ItemsSource = null;
                this.GroupSelectionCollection.Clear();
                lblstatus.Visibility = Visibility.Visible;
                // Detaching the Unchecked handler keeps ChkSelectAll_Unchecked from running when
                // IsChecked is set to false; otherwise it would rebuild the now empty list and
                // overwrite the progress label. The handler is attached again straight after.
                this.ChkSelectAll.Unchecked -= this.ChkSelectAll_Unchecked;
                ChkSelectAll.IsChecked = false;
                this.ChkSelectAll.Unchecked += this.ChkSelectAll_Unchecked;
                btnExclGroupAttributes.IsEnabled = false;
                // Loading is handed to GetGroupsRecipientType with the "office365groups" key once
                // the old state has been cleared.
                GetGroupsRecipientType("office365groups");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rbtnExclSecGroups_Checked",ex.Message);
            }
        }
        
    }
}
