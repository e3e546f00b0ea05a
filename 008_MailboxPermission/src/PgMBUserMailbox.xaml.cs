/*
 * Lets the user pick users and groups in one list and target mailboxes in another, and checks the
 * licence state that caps how many mailboxes may be kept. Each Add handler opens a picker as a
 * modal dialog with credentials from the shared value store and reads the picker's result after it
 * closes. Users and groups share ListView_UserSelected and the static MailboxUsers dictionary,
 * whose one-element value tags each name as "Users" or "Group", so picking again replaces only the
 * entries of that kind. A new mailbox pick replaces ListView_MailboxSelected and MailboxCollection
 * entirely, after CheckEval has refreshed the licence globals that decide the limit. Every add and
 * remove handler enables the matching next-step button only while its list holds at least one
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using ZalvaVik;
using Pelvera.Office.Application.Logging;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgMBUserMailbox.xaml
    /// </summary>
    public partial class PgMBUserMailbox : Page
    {
        /// <summary>
        /// THIS METHOD IS USED TO LOAD INITIALIZE COMPONENTS
        /// </summary>
        public PgMBUserMailbox()
        {
            // Builds the named list views and buttons from the XAML; the handlers below use them,
            // so they cannot run before this call.
            this.InitializeComponent();
        }

        #region DECLARATION

        /// <summary>
        /// This hides the inherited element Name, so inside this class this.Name is only a scratch
        /// value: each picker loop writes the current entry's key here, and after a loop it holds
        /// the last name added.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Written from the first string of each picked entry in the same loops; it ends up holding
        /// the address of the last entry processed.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Set to the most recent user or group picker result; the user removal handler deletes
        /// entries from it by display name.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection { get; set; }

        /// <summary>
        /// Maps a mailbox name to the first four strings of its picker entry; it is rebuilt on each
        /// non-empty mailbox pick and passed back to the picker as its starting selection.
        /// </summary>
        public Dictionary<string, string[]> MailboxCollection { get; set; }

        /// <summary>
        /// Tag written into MailboxUsers values, "Users" or "Group"; it is set right after the
        /// picker closes and decides which existing entries a new pick replaces.
        /// </summary>
        public string AccountType { get; set; }

        // Holds Mailbox Users 
        public static Dictionary<string, string[]> MailboxUsers = new Dictionary<string, string[]>();

        #endregion

        /// <summary>
        /// THIS METHOD IS USED TO ADD THE USERS
        /// </summary>
        private void Button_Add_Users_Click(object sender, RoutedEventArgs e)
        {
            // Caches display names from the bound user table into UserPickerWindow.UsersFromUI
            // before the picker opens.
            LoadUsersFromUI();

            UserPickerWindow objpicker = new UserPickerWindow();
            // Passed to the picker as is; its meaning is not set in this class.
            objpicker.Reports = 5;
            System.Windows.Forms.Application.EnableVisualStyles();
            // Makes the main application window the owner, so the dialog stays in front of it.
            objpicker.Owner = System.Windows.Application.Current.MainWindow;
            objpicker.UserName = MailSuite.Support.Valuestore.UserName;
            objpicker.Password = MailSuite.Support.Valuestore.Password;
            // Hands the current user and group selection to the picker as its starting selection.
            objpicker.UserSelectionColl = MailboxUsers;
            
            // Blocks until the picker closes; everything after this reads the choices it made.
            objpicker.ShowDialog();
            this.AccountType = "Users";
            // A null or empty result leaves both the list and MailboxUsers unchanged, so a
            // cancelled picker keeps the earlier selection.
            if (objpicker.Recipientcollection != null && objpicker.Recipientcollection.Count > 0)
            {
                RecipientCollection = objpicker.Recipientcollection;
                List<listItem> listcolluser = new List<listItem>();
                List<string> users = new List<string>();
                // Collects every listed name tagged "Users" so the new pick can replace them;
                // entries tagged "Group" are not collected and stay in the list.
                if (MailboxUsers.Count > 0)
                {
                    foreach (var user in MailboxUsers)
                    {
                        if (user.Value[0] == this.AccountType)
                        {
                            if (ListView_UserSelected.Items.Contains(user.Key))
                            {
                                users.Add(user.Key);
                            }
                        }
                    }
                }

                // Removal happens in a second loop because removing from MailboxUsers while
                // enumerating it would throw.
                foreach (var user in users)
                {
                    ListView_UserSelected.Items.Remove(user);
                    MailboxUsers.Remove(user);
                }

                // Adds each picked name not already listed and tags it; for example, if "Ann" was
                // a listed group and is now picked as a user, she stays listed with her "Group"
                // tag, because the Contains check skips her.
                foreach (var user in objpicker.Recipientcollection)
                {
                    string[] arr = user.Value;
                    // Entries with an empty value array are skipped, since the first string is
                    // read as the address.
                    if (arr.Length != 0)
                    {
                        this.Name = user.Key;
                        this.EmailAddress = arr[0];
                        if (!(ListView_UserSelected.Items.Contains(this.Name)))
                        {
                            ListView_UserSelected.Items.Add(this.Name);
                            MailboxUsers[this.Name] = new string[] { this.AccountType };
                        }
                    }
                }
            }
            //activate and deactivate "Remove" button
            if (ListView_UserSelected.Items.Count > 0)
            {
                Button_NextPermission.IsEnabled = true;

            }
            else
            {
                Button_NextPermission.IsEnabled = false;
            }

            objpicker = null;
        }

        /// <summary>
        /// THIS METHOD IS USED TO REMOVE THE USERS FROM USER LIST
        /// </summary>
        private void Button_RemoveUser_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing to the list unless it has items and at least one is selected; the
            // button state below is still refreshed.
            if (ListView_UserSelected.Items.Count > 0 && ListView_UserSelected.SelectedItems.Count > 0)
            {
                int select = 0;
                if (ListView_UserSelected.SelectedItems.Count > 0)
                {
                    // The count is taken first because SelectedItems shrinks as items are removed.
                    int count = ListView_UserSelected.SelectedItems.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // Each pass removes the first still-selected item; for example, with five
                        // items and indices 1 and 3 selected, the first pass removes index 1, the
                        // other item moves to index 2, and the second pass removes index 2,
                        // leaving select at 2.
                        select = ListView_UserSelected.SelectedIndex;
                        // The name is removed from MailboxUsers and RecipientCollection before the
                        // list item, because SelectedItem still points at it only until RemoveAt
                        // runs.
                        MailboxUsers.Remove(ListView_UserSelected.SelectedItem.ToString());
                        RecipientCollection.Remove(ListView_UserSelected.SelectedItem.ToString());
                        ListView_UserSelected.Items.RemoveAt(select);
                    }
                }
                else
                {
                    select = ListView_UserSelected.SelectedIndex + 1;
                    ListView_UserSelected.SelectedItem = ListView_UserSelected.SelectedIndex.ToString();
                    string selecteduser = ListView_UserSelected.Items[select].ToString();
                    MailboxUsers.Remove(selecteduser);
                    RecipientCollection.Remove(selecteduser);
                    ListView_UserSelected.Items.RemoveAt(select);
                }

                // Selects the item that moved into the last removed position, or the one before it
                // when the removal was at the end; in the five-item example, three items remain
                // and index 2 is selected.
                if (ListView_UserSelected.Items.Count > select)
                {
                    ListView_UserSelected.SelectedIndex = select;

                }
                else
                {
                    ListView_UserSelected.SelectedIndex = select - 1;
                }

            }
            //activate and deactivate "Remove" button
            if (ListView_UserSelected.Items.Count > 0)
            {
                Button_NextPermission.IsEnabled = true;

            }
            else
            {
                Button_NextPermission.IsEnabled = false;
            }
        }

        /// <summary>
        /// THIS METHOD IS USED TO ADD THE MAILBOX
        /// </summary>
        private void Button_Add_Mailbox_Click(object sender, RoutedEventArgs e)
        {
            // Opens the mailbox picker with the current MailboxCollection as its starting
            // selection.
            RecipientPicker objpicker = new RecipientPicker();
            // Passed to the picker as is; its meaning is not set in this class.
            objpicker.Reports = 0;
            System.Windows.Forms.Application.EnableVisualStyles();
            objpicker.Description = "Select the desired mailbox(s) for which action has to be performed.";
            objpicker.Text = "Mailbox Picker";
            objpicker.Type = " mailbox(s)";
            objpicker.UserName = MailSuite.Support.Valuestore.UserName;
            objpicker.Password = MailSuite.Support.Valuestore.Password;
            objpicker.Reciptcoll = this.MailboxCollection;
            
            objpicker.ShowDialog();
            bool isLimitexceeded = false;
            // Refreshes licence type and limits in the shared value store before they are read
            // below; the limit check depends on this order.
            CheckEval(false, "Office 365 Manager", "6.2");
            // An evaluation licence always enforces the mailbox limit; other licence types enforce
            // it only when MgrMailboxLimit is non-zero.
            if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.EvaluationVersion)
            {
                isLimitexceeded = true;
            }
            else { isLimitexceeded = false; }
            // A null or empty result keeps the current mailbox list; any other result replaces it
            // completely, unlike the user list, which is merged.
            if (objpicker.Recipientcollection != null && objpicker.Recipientcollection.Count > 0)
            {
                //we need to clear the mailbox items that already present in the selected mailbox list (not in temporary mailbox ui list)
                ListView_MailboxSelected.Items.Clear();
                MailboxCollection = new Dictionary<string, string[]>();
                List<listItem> listcolluser = new List<listItem>();
                int count = 0;
                // The count holds only mailboxes actually added: a duplicate name is skipped with
                // continue and does not use up the limit.
                foreach (var user in objpicker.Recipientcollection)
                {
                    string[] arr = user.Value;
                    if (arr.Length != 0)
                    {
                        this.Name = user.Key;
                        this.EmailAddress = arr[0];
                        if (isLimitexceeded || MailSuite.Support.Valuestore.MgrMailboxLimit != 0)
                        {
                            // With a limit of 3 and five picked mailboxes, three are added, the
                            // fourth shows the limit message, and the loop stops. With an
                            // evaluation licence and a limit of 0, the message appears on the
                            // first mailbox and none are added.
                            if (count < MailSuite.Support.Valuestore.MgrMailboxLimit)
                            {
                                if (ListView_MailboxSelected.Items.Contains(this.Name))
                                { continue; }

                                ListView_MailboxSelected.Items.Add(this.Name);
                                // Copies the first four strings of the picker entry; the non-empty
                                // check above guarantees only the first, so the picker must supply
                                // four.
                                MailboxCollection.Add(user.Key, new string[4]
                                                                    {
                                                                      user.Value[0],
                                                                      user.Value[1],
                                                                      user.Value[2],
                                                                      user.Value[3]
                                                                    });
                                count++;
                            }
                            else
                            {
                                MessageBox.Show(
                                    string.Format("The {0} version allows you to manage {1} mailboxes.",
                                         MailSuite.Support.Valuestore.gstrLicenseType,
                                         MailSuite.Support.Valuestore.MgrMailboxLimit),
                                    "Pelvera Office 365 Management Suite",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                                // Stops the loop so the message appears at most once per pick.
                                break;
                            }
                        }
                        else
                        {
                            // No limit applies on this path; only duplicate names are skipped.
                            if (!(ListView_MailboxSelected.Items.Contains(this.Name)))
                            {
                                ListView_MailboxSelected.Items.Add(this.Name);
                                MailboxCollection.Add(user.Key, new string[4]
                                                                    {
                                                                      user.Value[0],
                                                                      user.Value[1],
                                                                      user.Value[2],
                                                                      user.Value[3]
                                                                    });
                                count++;
                            }
                        }
                    }
                }
            }
            // The confirm step is enabled only while at least one mailbox is listed, including
            // after a cancelled pick.
            if (ListView_MailboxSelected.Items.Count == 0)
            {
                Button_NextConfirm.IsEnabled = false;
            }
            else
            {
                Button_NextConfirm.IsEnabled = true;
            }

            objpicker = null;
        }

        /// <summary>
        /// THIS METHOD IS USED TO REMOVE THE MAILBOX FROM MAILBOX LIST
        /// </summary>
        private void Button_RemoveMailbox_Click(object sender, RoutedEventArgs e)
        {
            // Same removal scheme as the user list: each pass removes the first still-selected
            // mailbox from MailboxCollection and the list, then the neighbour of the last removed
            // position is selected.
            if (ListView_MailboxSelected.Items.Count > 0 && ListView_MailboxSelected.SelectedItems.Count > 0)
            {
                int select = 0;
                if (ListView_MailboxSelected.SelectedItems.Count > 0)
                {
                    // Taken before the loop, since each removal shrinks SelectedItems.
                    int count = ListView_MailboxSelected.SelectedItems.Count;
                    for (int i = 0; i < count; i++)
                    {
                        select = ListView_MailboxSelected.SelectedIndex;
                        MailboxCollection.Remove(ListView_MailboxSelected.SelectedItem.ToString());
                        ListView_MailboxSelected.Items.RemoveAt(select);
                    }
                }
                else
                {
                    select = ListView_MailboxSelected.SelectedIndex + 1;
                    ListView_MailboxSelected.SelectedItem = ListView_MailboxSelected.SelectedIndex.ToString();
                    string selecteduser = ListView_MailboxSelected.Items[select].ToString();
                    MailboxCollection.Remove(selecteduser);
                    ListView_MailboxSelected.Items.RemoveAt(select);
                }

                // Keeps a selection after removal: the item now at the last removed index, or the
                // previous one when the end of the list was removed.
                if (ListView_MailboxSelected.Items.Count > select)
                {
                    ListView_MailboxSelected.SelectedIndex = select;
                }
                else
                {
                    ListView_MailboxSelected.SelectedIndex = select - 1;
                }
            }
            //Deactivate and activate "Remove" button
            if (ListView_MailboxSelected.Items.Count > 0)
            {
                Button_NextConfirm.IsEnabled = true;
            }
            else
            {
                Button_NextConfirm.IsEnabled = false;
            }
        }

        /// <summary>
        /// THIS METHOD IS USED TO ADD THE GROUPS
        /// </summary>
        private void Button_Add_Groups_Click(object sender, RoutedEventArgs e)
        {
            // Opens the group picker over the same MailboxUsers dictionary used for users, so
            // groups and users are kept in one selection.
            RecipientPicker objpicker = new RecipientPicker();
            // Passed to the picker as is; its meaning is not set in this class.
            objpicker.Reports = 1;
            System.Windows.Forms.Application.EnableVisualStyles();
            objpicker.Description = "Select the desired group(s) for which action has to be performed.";
            objpicker.Text = "Group Picker";
            objpicker.Type = " group(s)";
            objpicker.UserName = MailSuite.Support.Valuestore.UserName;
            objpicker.Password = MailSuite.Support.Valuestore.Password;
            objpicker.Reciptcoll = MailboxUsers;
            
            objpicker.ShowDialog();
            // Group entries are tagged "Group", so a new group pick replaces only earlier groups
            // and leaves "Users" entries in place.
            this.AccountType = "Group";
            if (objpicker.Recipientcollection != null && objpicker.Recipientcollection.Count > 0)
            {
                RecipientCollection = objpicker.Recipientcollection;
                List<listItem> listcolluser = new List<listItem>();
                List<string> users = new List<string>();
                // Collects listed names tagged "Group" for removal in the second loop, for the
                // same enumeration reason as in the user handler.
                if (MailboxUsers.Count > 0)
                {
                    foreach (var user in MailboxUsers)
                    {
                        if (user.Value[0] == this.AccountType)
                        {
                            if (ListView_UserSelected.Items.Contains(user.Key))
                            {
                                users.Add(user.Key);
                            }
                        }
                    }
                }

                foreach (var user in users)
                {
                    ListView_UserSelected.Items.Remove(user);
                    MailboxUsers.Remove(user);
                }

                // Adds each picked group that is not listed yet; a name already present under
                // either tag keeps its old tag.
                foreach (var user in objpicker.Recipientcollection)
                {
                    string[] arr = user.Value;
                    if (arr.Length != 0)
                    {
                        this.Name = user.Key;
                        this.EmailAddress = arr[0];
                        if (!(ListView_UserSelected.Items.Contains(this.Name)))
                        {
                            ListView_UserSelected.Items.Add(this.Name);
                            MailboxUsers[this.Name] = new string[] { this.AccountType };
                        }
                    }
                }
            }
            //activate and deactivate "Remove" button
            if (ListView_UserSelected.Items.Count == 0)
            {
                Button_NextPermission.IsEnabled = false;

            }
            else
            {
                Button_NextPermission.IsEnabled = true;
            }

            objpicker = null;

        }

        /// <summary>
        /// THIS METHOD IS USED TO CHECK EVALUATION
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            //variable
            bool IsEvalValid = false;
            // The licence object is created here and released by setting it to null after the
            // globals are copied.
            ZalvaVik.Vss_LicEvaluation objLic;
            string strPath;
            short Result;

            //Initialize Pelvera Licensing
            objLic = new ZalvaVik.Vss_LicEvaluation();
            // Path of the licence data under the machine-wide application data folder, passed to
            // SetAppPath before any other licence call.
            strPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera\\Pelvera Office 365 Management Suite\\6x";
            // Starts true; only the expired flag, the EvaluationExpired type or an exception turn
            // it false.
            IsEvalValid = true;
            try
            {
                if (objLic != null)
                {
                    objLic.SetAppPath(strPath);
                    objLic.ProductLongName = "Pelvera Office 365 Management Suite";
                    objLic.ProductShortName = "Office 365 Suite";
                    objLic.ProductVersion = "6.3";
                    objLic.ModuleName = strModuleName;
                    objLic.ModuleVersion = strModuleVersion;
                    objLic.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool expire = false;
                    // The expire value returned here is not read later; the expired state comes
                    // from IsEvalPeriodExpired below.
                    objLic.SetProductTitle("Pelvera Office 365 Management Suite", ref expire);
                    if (blnRegisterProduct)
                    {
                        // A registration result equal to EvaluationExpired is not stored, so
                        // gVssEvalType keeps its earlier value and the switch below works on that
                        // value.
                        Result = (short)objLic.RegisterProduct();
                        if (Result != (short)MailSuite.Support.Valuestore.VSSEvalType.EvaluationExpired)
                        { MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)(Result); }
                    }
                    else
                    {
                        // With no registration, the evaluation call's result becomes the licence
                        // type; the Add Mailbox handler always takes this path.
                        short decrement = 1;
                        MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)(objLic.Evaluation("Office 365 Suite", "6.3", decrement));
                    }

                    //based on product module wise get License Type and Limit
                    try
                    {
                        // Only the limits of the named module are refreshed; the limits of other
                        // modules keep their earlier values in the shared store.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing "records" key or a value that is not a whole number
                                // drops to the catch and sets the limit to 0.
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(objLic.LicenseLimit["records"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // All three export limits share one try block, so one missing or
                                // unreadable key sets all three to 0, including any already
                                // parsed.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(objLic.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(objLic.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(objLic.LicenseLimit["subfolders"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // The mailbox limit used by the Add Mailbox handler; as with the
                                // export module, one failed key among these five sets all five to
                                // 0.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(objLic.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(objLic.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(objLic.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(objLic.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(objLic.LicenseLimit["user accounts"]);
                            }
                            catch (Exception)
                            {
                                MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }
                    //variable settings
                    MailSuite.Support.Valuestore.gstrLicenseType = objLic.LicenseType;
                    // These license strings are copied for any licence type; gstrLicenseType is
                    // later shown in the mailbox limit message.
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = objLic.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = objLic.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = objLic.CustomerName;
                    // An expired evaluation period makes the method return false whatever the
                    // licence type is.
                    MailSuite.Support.Valuestore.gblnEvalExpired = objLic.IsEvalPeriodExpired;
                    if (MailSuite.Support.Valuestore.gblnEvalExpired)
                    {
                        IsEvalValid = false;
                    }
                    //initialize variable as per license type
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        // Stores the total period and forces the expired flag on, so the method
                        // returns false.
                        case MailSuite.Support.Valuestore.VSSEvalType.EvaluationExpired:
                            {
                                //Evaluation detail
                                MailSuite.Support.Valuestore.giMaxEvalDays = objLic.GetTotalPeriod();
                                MailSuite.Support.Valuestore.gblnEvalExpired = true;
                                IsEvalValid = false;
                                break;
                            }
                        case MailSuite.Support.Valuestore.VSSEvalType.EvaluationVersion:
                            {
                                //Evaluation detail
                                MailSuite.Support.Valuestore.giMaxEvalDays = objLic.GetTotalPeriod();
                                // The current day is read only while the period is not expired, so
                                // giNthEvalDay keeps its earlier value otherwise.
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                                {
                                    MailSuite.Support.Valuestore.giNthEvalDay = objLic.GetNthDay();
                                }
                                //Evaluation period message
                                MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                // The expiry message is the evaluation message with a trailing
                                // space, ready for more text to be appended.
                                MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                                break;
                            }
                        case MailSuite.Support.Valuestore.VSSEvalType.FullVersionExpired:
                            {
                                //Evaluation detail
                                MailSuite.Support.Valuestore.giMaxEvalDays = objLic.GetTotalPeriod();
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                                {
                                    MailSuite.Support.Valuestore.giNthEvalDay = objLic.GetNthDay();
                                }
                                break;
                            }
                        case MailSuite.Support.Valuestore.VSSEvalType.Corporate:
                            {
                                // GB_IsCorporate is only ever set to true here; another licence
                                // type leaves an earlier true value in place.
                                MailSuite.Support.Valuestore.GB_IsCorporate = true;
                                break;
                            }
                        case MailSuite.Support.Valuestore.VSSEvalType.FullVersionActivated:
                            {
                                MailSuite.Support.Valuestore.GB_FullVersion = true;
                                break;
                            }
                    }
                    //destroy object
                    objLic = null;
                    //FULL VERSION: Corporate, Full Ver Activated, Full Ver Renewed, Full Ver Expired
                    if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Corporate ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.FullVersionActivated ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.FullVersionRenewed ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.FullVersionExpired)
                    {
                        // This final check overrides GB_FullVersion for every licence type,
                        // including the value set in the switch: for example, FullVersionRenewed
                        // gives true, while EvaluationVersion gives false.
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
                // Any exception outside the per-module limit blocks, such as one from a licence
                // call, shows this warning, and the method returns false.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (objLic != null)
                { objLic = null; }

                IsEvalValid = false;
            }

            // True only when no exception occurred, the evaluation period is not expired, and the
            // type is not EvaluationExpired; the Add Mailbox handler ignores it and reads the
            // globals instead.
            return IsEvalValid;
        }

        //Method to cache users from UI
        private void LoadUsersFromUI()
        {
            // Any failure is logged and not rethrown, so the user picker still opens.
            try
            {
                // UsersFromUI is reset only when the list has items; with an empty list, the
                // cached names from the last call remain.
                if (ListView_UserSelected.Items.Count > 0)
                {
                    UserPickerWindow.UsersFromUI = new List<string>();
                    // Reads the table behind the list's DataView source; if the source is not a
                    // DataView, the as-cast yields null, and the resulting exception is logged
                    // with UsersFromUI left empty.
                    DataTable itemSource = (ListView_UserSelected.ItemsSource as DataView).Table;
                    int maxSessionIndex = 0;
                    if (itemSource.Columns.Contains("Display Name"))
                    {
                        if (itemSource.Columns.Contains("SessionIndex"))
                        {
                            // Keeps only rows from the highest session index: with rows of
                            // sessions 1, 2 and 2, the max is 2, so the filter keeps the two rows
                            // from session 2.
                            maxSessionIndex = itemSource.AsEnumerable().Max(row => row.Field<int>("SessionIndex"));
                            // A maximum of 0 means no row has a later session, so no filter is set
                            // and every row is kept.
                            if (maxSessionIndex != 0)
                            {
                                itemSource.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maxSessionIndex);
                            }
                        }
                        else
                        {
                            // The same filter for a table whose session column carries the T0
                            // prefix.
                            maxSessionIndex = itemSource.AsEnumerable().Max(row => row.Field<int>("T0.SessionIndex"));
                            if (maxSessionIndex != 0)
                            {
                                itemSource.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maxSessionIndex);
                            }
                        }
                        // Copies only the rows that pass the filter into a new table, so the name
                        // list holds only the latest session's users.
                        itemSource = itemSource.DefaultView.ToTable();
                        UserPickerWindow.UsersFromUI = itemSource.AsEnumerable().Select(row => row.Field<string>("Display Name")).ToList<string>();
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged under this page's module name with the method name and the exception
                // message.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(LogModuleName, "LoadUsersFromUI", ex.Message);
            }
        }
        /// <summary>
        /// Module name written with each logged error from this page.
        /// </summary>
        private const string LogModuleName = "MailboxPermissions";
        private const string NoMailboxMessage = "No mailbox object added. Click 'Add...' to select mailbox objects to set the permissions to the Mailbox.";
    }
}
