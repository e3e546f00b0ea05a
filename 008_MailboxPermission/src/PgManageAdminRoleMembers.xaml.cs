/*
 * Lets the user build a list of admin roles and a list of users through modal picker dialogs, and
 * choose with two radio buttons whether those users are to be assigned to or removed from those
 * roles. Each list box is kept in step with a dictionary keyed by the displayed name: picking
 * replaces both the box and the dictionary, and removing deletes the same name from both. Before
 * roles are accepted, CheckEval reads the license state into the shared static Valuestore. The
 * admin-role limit it stores can cap how many picked roles are kept. The selections and the
 * add/remove flags are public members of the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailSuite.Support;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgManageAdminRoleMembers.xaml
    /// </summary>
    public partial class PgManageAdminRoleMembers : System.Windows.Controls.Page
    {
        private const string SHELL_REFERENCE = "ManageAdminRoleMembers";
        /// <summary>
        /// Selected roles keyed by role display name; each value holds the first four strings the
        /// picker returned for that role. It is handed to the role picker as the current selection
        /// and rebuilt from the picker's result on every pick.
        /// </summary>
        public Dictionary<string, string[]> RoleCollection { get; set; }
        /// <summary>
        /// Selected users keyed by display name; passed to the user picker as the current selection
        /// and replaced by the picker's result dictionary after each non-empty pick.
        /// </summary>
        public Dictionary<string, string[]> UserCollection = new Dictionary<string, string[]>();

        public string EmailAddress { get; set; }
        public string strAddImage { get; set; }
        public string strRemoveImage { get; set; }
        /// <summary>
        /// Declared with new-free syntax, so it hides the inherited element Name; here it only
        /// holds the key of the entry last processed by a picker loop.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Set by the radio-button handlers, which always set one flag true and the other false;
        /// both stay false until a radio button is checked.
        /// </summary>
        public bool AssignUsersSelectedRoles = false;
        public bool RemoveUsersSelectedRoles = false;

        public List<string> RemoveUsersList = new List<string>();
        public List<string> AddUsersList = new List<string>();

        public List<listItem> UserColl = new List<listItem>();

        // Handle all your initializations here.
        public PgManageAdminRoleMembers()
        {
            InitializeComponent();
        }

        Runspace _runspaceO365 = null;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the role picker modally, refreshes the license limits through CheckEval, then
        /// rebuilds the role list and RoleCollection from the picker's result, applying the
        /// admin-role cap where it is in force.
        /// </summary>
        private void btn_activeusers_Click(object sender, RoutedEventArgs e)
        {
            RecipientPicker myrecipientpicker = new RecipientPicker();
            myrecipientpicker.Reports = 2;
            System.Windows.Forms.Application.EnableVisualStyles();
            myrecipientpicker.Description = "Select the desired role(s) for which action has to be performed.";
            myrecipientpicker.Text = "Admin Role Picker";
            myrecipientpicker.Type = " role(s)";
            myrecipientpicker.UserName = Valuestore.UserName;
            myrecipientpicker.Password = Valuestore.Password;
            // The previous selection goes to the picker so it can start from it; on return only
            // Recipientcollection is read.
            myrecipientpicker.Reciptcoll = RoleCollection;
            myrecipientpicker.ShowDialog();
            bool blnRegisterProduct = false;

            // Evaluation Registration
            CheckEval(false, "Office 365 Manager", "6.2");
            // Only the trial type that asks for the registration window is treated as requiring
            // the cap; every other type leaves the cap to the numeric limit alone.
            if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSE_TRIAL_SHOW_REG_WIN)
            {
                blnRegisterProduct = true;
            }
            else
            {
                blnRegisterProduct = false;
            }
            int iCount = 0;
            // A null or empty result leaves the existing list and RoleCollection untouched, so
            // cancelling the picker keeps the previous selection.
            if ((myrecipientpicker.Recipientcollection != null) && (myrecipientpicker.Recipientcollection.Count > 0))
            {
                // The list box is cleared and RoleCollection recreated, so a pick replaces the
                // previous selection rather than merging with it.
                this.LB_SelectedAdminRoles.Items.Clear();
                List<listItem> userlist = new List<listItem>();
                List<string> lstEmailAddr = new List<string>();
                RoleCollection = new Dictionary<string, string[]>();

                foreach (KeyValuePair<string, string[]> item1 in myrecipientpicker.Recipientcollection)
                {
                    string[] att = item1.Value;
                    // Entries whose value array is empty are skipped and not counted toward the
                    // limit.
                    if (att.Length > 0)
                    {
                        Name = item1.Key;
                        EmailAddress = att[0];
                        // The cap applies when registration is required or a nonzero limit was
                        // read. iCount counts only roles actually added.
                        if (blnRegisterProduct || Valuestore.MgrAdminRolesLimit != 0)
                        {
                            // Example with a limit of 3 and five picked roles: the first three are
                            // added (iCount becomes 3), the fourth meets iCount >= 3, the message
                            // is shown and the loop stops, so the fifth is never looked at.
                            if (iCount >= Valuestore.MgrAdminRolesLimit)
                            {
                                if (Valuestore.MgrAdminRolesLimit != 0)
                                {
                                      System.Windows.MessageBox.Show("This " + Valuestore.gstrLicenseType + " version allows you to manage " +
                                 Valuestore.MgrAdminRolesLimit + " Role" + "s.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                }
                            }
                            else if (!this.LB_SelectedAdminRoles.Items.Contains(Name))
                            {
                                // The Contains check keeps names unique in the box; since the box
                                // and RoleCollection hold the same names, it also keeps
                                // Dictionary.Add from throwing on a duplicate key.
                                this.LB_SelectedAdminRoles.Items.Add(Name);
                                // Indexes 0 to 3 are read, so every picked value reaching this
                                // point must have at least four elements or an
                                // IndexOutOfRangeException is thrown.
                                RoleCollection.Add(item1.Key, new string[] { item1.Value[0] , item1.Value[1], item1.Value[2], item1.Value[3]});
                                iCount++;
                            }
                        }
                        else
                        {
                            if (!this.LB_SelectedAdminRoles.Items.Contains(Name))
                            {
                                this.LB_SelectedAdminRoles.Items.Add(Name);
                                RoleCollection.Add(item1.Key, new string[] { item1.Value[0], item1.Value[1], item1.Value[2], item1.Value[3] });
                            }
                        }
                    }
                }
            }

            // The remove button is usable only while at least one role is listed.
            if (this.LB_SelectedAdminRoles.Items.Count > 0)
            {
                this.btn_removeConnectorScope.IsEnabled = true;
            }
            else
            {
                this.btn_removeConnectorScope.IsEnabled = false;
            }
            myrecipientpicker = null;
        }



        /// <summary>
        /// Removes every selected role from both the list box and RoleCollection, then moves the
        /// selection to a neighbouring item.
        /// </summary>
        private void btn_removeConnectorScope_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = 0;
                    if (this.LB_SelectedAdminRoles.Items.Count > 0 && this.LB_SelectedAdminRoles.SelectedItems.Count > 0)
                    {
                        if (this.LB_SelectedAdminRoles.SelectedItems.Count > 0)
                        {
                            // The count is captured before the loop so it runs once per originally
                            // selected item. Each pass removes the item at SelectedIndex, which
                            // drops it from the selection, so the next pass finds the next
                            // selected item.
                            for (int i = 0, itemCount = this.LB_SelectedAdminRoles.SelectedItems.Count; i < itemCount; i++)
                            {
                                selectedIndex = this.LB_SelectedAdminRoles.SelectedIndex;

                                    // Removal is by display text, which is also the dictionary
                                    // key; the dictionary entry goes first while SelectedItem
                                    // still refers to the item.
                                    RoleCollection.Remove(LB_SelectedAdminRoles.SelectedItem.ToString());
                                    this.LB_SelectedAdminRoles.Items.RemoveAt(selectedIndex);
                            }
                        }
                        else
                        {
                            selectedIndex = this.LB_SelectedAdminRoles.SelectedIndex + 1;
                            this.LB_SelectedAdminRoles.SelectedItem = this.LB_SelectedAdminRoles.SelectedIndex.ToString();
                            string NameCollection = this.LB_SelectedAdminRoles.Items[selectedIndex].ToString();
                            RoleCollection.Remove(NameCollection);
                            this.LB_SelectedAdminRoles.Items.RemoveAt(selectedIndex);
                        }
                        // selectedIndex is where the last item was removed. Example: from A, B, C
                        // removing B at 1 leaves C at 1, which is selected. Removing C at 2 leaves
                        // two items, so index 1 is selected. Removing the only item gives index
                        // -1, which clears the selection.
                        if (this.LB_SelectedAdminRoles.Items.Count > selectedIndex)
                            this.LB_SelectedAdminRoles.SelectedIndex = selectedIndex;
                        else
                            this.LB_SelectedAdminRoles.SelectedIndex = selectedIndex - 1;
                    }
            if (this.LB_SelectedAdminRoles.Items.Count > 0)
            {
                this.btn_removeConnectorScope.IsEnabled = true;
            }
            else
            {
                this.btn_removeConnectorScope.IsEnabled = false;
            }
        }


        /// <summary>
        /// Shows the user picker modally and rebuilds the user list from its result; unlike the
        /// role picker, no license cap is applied to users.
        /// </summary>
        private void btn_addUsers_Click(object sender, RoutedEventArgs e)
        {
            UserPickerWindow addUser = new UserPickerWindow();
            addUser.Reports = 5;
            System.Windows.Forms.Application.EnableVisualStyles();
            // Making the main window the owner keeps the dialog above it and tied to it while it
            // is open.
            addUser.Owner = System.Windows.Application.Current.MainWindow;
            addUser.UserName = Valuestore.UserName;
            addUser.Password = Valuestore.Password;
            addUser.UserSelectionColl = UserCollection;
            addUser.ShowDialog();

            // A null or empty result keeps the previous users, so cancelling changes nothing.
            if ((addUser.Recipientcollection != null) && (addUser.Recipientcollection.Count > 0))
            {
                this.LB_SelectedMailBoxCollection.Items.Clear();
                // The picker's dictionary becomes UserCollection as a whole. Its entries are not
                // filtered by the value-length check below, so UserCollection can hold keys that
                // never reach the list box.
                UserCollection = addUser.Recipientcollection;
                List<listItem> userlist = new List<listItem>();
                List<string> lstEmailAddr = new List<string>();
                foreach (KeyValuePair<string, string[]> item1 in addUser.Recipientcollection)
                {
                    string[] att = item1.Value;
                    if (att.Length > 0)
                    {
                        Name = item1.Key;
                        EmailAddress = att[0];
                        // Skips a name already present, so each display name is listed once.
                        if (!this.LB_SelectedMailBoxCollection.Items.Contains(Name))
                        {
                            this.LB_SelectedMailBoxCollection.Items.Add(Name);
                        }
                    }
                }
            }

            if (this.LB_SelectedMailBoxCollection.Items.Count > 0)
            {
                this.btn_removeUser.IsEnabled = true;
            }
            else
            {
                this.btn_removeUser.IsEnabled = false;
            }
            addUser = null;
        }



        /// <summary>
        /// Removes the selected users from the list box and UserCollection. It follows the same
        /// loop and reselection rule as the role removal: one pass per originally selected item,
        /// removal by display name, then the item at the last removed position or the one before it
        /// is selected.
        /// </summary>
        private void btn_removeUser_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = 0;

                    if (this.LB_SelectedMailBoxCollection.Items.Count > 0 && this.LB_SelectedMailBoxCollection.SelectedItems.Count > 0)
                    {
                        if (this.LB_SelectedMailBoxCollection.SelectedItems.Count > 0)
                        {
                            for (int i = 0, itemCount = this.LB_SelectedMailBoxCollection.SelectedItems.Count; i < itemCount; i++)
                            {
                                 selectedIndex = this.LB_SelectedMailBoxCollection.SelectedIndex;

                                    UserCollection.Remove(LB_SelectedMailBoxCollection.SelectedItem.ToString());
                                    this.LB_SelectedMailBoxCollection.Items.RemoveAt(selectedIndex);
                            }
                        }
                        else
                        {
                            selectedIndex = this.LB_SelectedMailBoxCollection.SelectedIndex + 1;
                            this.LB_SelectedMailBoxCollection.SelectedItem = this.LB_SelectedMailBoxCollection.SelectedIndex.ToString();
                            string NameCollection = this.LB_SelectedMailBoxCollection.Items[selectedIndex].ToString();

                            UserCollection.Remove(NameCollection);
                            this.LB_SelectedMailBoxCollection.Items.RemoveAt(selectedIndex);
                        }
                        if (this.LB_SelectedMailBoxCollection.Items.Count > selectedIndex)
                            this.LB_SelectedMailBoxCollection.SelectedIndex = selectedIndex;
                        else
                            this.LB_SelectedMailBoxCollection.SelectedIndex = selectedIndex - 1;
                    }
            if (this.LB_SelectedMailBoxCollection.Items.Count > 0)
            {
                this.btn_removeUser.IsEnabled = true;
            }
            else
            {
                this.btn_removeUser.IsEnabled = false;
            }
        }

        /// <summary>
        /// Checking "add" means assign the selected users to the selected roles; the opposite flag
        /// is cleared so only one action is pending.
        /// </summary>
        private void rdbtn_Add_Checked(object sender, RoutedEventArgs e)
        {
            AssignUsersSelectedRoles = true;
            RemoveUsersSelectedRoles = false;
        }

        /// <summary>
        /// Checking "remove" sets the removal flag and clears the assign flag.
        /// </summary>
        private void rdbtn_Remove_Checked(object sender, RoutedEventArgs e)
        {
            AssignUsersSelectedRoles = false;
            RemoveUsersSelectedRoles = true;
        }

        /// <summary>
        /// Method to check the evaluation period and register the product
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Configures the license evaluation object with the shared data folder and product
            // details, then either registers the product or runs the evaluation. It reads the
            // limits for the named module into Valuestore and copies the license details there. It
            // returns false when the evaluation has expired, when the type is VSE_EXPIRED, or when
            // an exception occurs, and true otherwise.
            ZalvaVik.Vss_LicEvaluation VSS_EVAL = new ZalvaVik.Vss_LicEvaluation();
            // CommonApplicationData is the machine-wide data folder shared by all users, not a
            // per-user profile folder.
            string strAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
            + @"\Pelvera\Pelvera Office 365 Management Suite\6x";
            short resultError;
            bool blnResult = true;
            try
            {
                if (VSS_EVAL != null)
                {
                    VSS_EVAL.SetAppPath(strAppPath);
                    VSS_EVAL.ProductLongName = "Pelvera Office 365 Management Suite";
                    VSS_EVAL.ProductShortName = "Office 365 Suite";
                    VSS_EVAL.ProductVersion = "6.3";
                    VSS_EVAL.ModuleName = strModuleName;
                    VSS_EVAL.ModuleVersion = strModuleVersion;
                    VSS_EVAL.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool setProductStatus = false;
                    VSS_EVAL.SetProductTitle("Pelvera Office 365 Management Suite", ref setProductStatus);
                    // Do Product Registration
                    if (blnRegisterProduct)
                    {
                        // A zero result from RegisterProduct leaves gVssEvalType unchanged; any
                        // other value is cast straight to the evaluation-type enum.
                        resultError = (short)VSS_EVAL.RegisterProduct();
                        if (resultError != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)resultError;
                        }
                    }
                    else
                    {
                        short NthEvalDay = 1;
                        // In the non-registration path the evaluation call returns the type
                        // directly, overwriting whatever type was stored before.
                        Valuestore.gVssEvalType = VSS_EVAL.Evaluation("Office 365 Suite", "6.3", NthEvalDay);
                    }

                    try
                    {
                        // Only the module named by the caller has its limits refreshed; limits for
                        // other modules keep their earlier values. For an unrecognised name no
                        // limit is read.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing "records" key or unparsable text throws, and the catch
                                // sets this limit to 0.
                                Valuestore.ExchgEvalLimit = int.Parse(VSS_EVAL.LicenseLimit["records"]);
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
                                Valuestore.SPEvalLimit = int.Parse(VSS_EVAL.LicenseLimit["records"]);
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
                                Valuestore.AuditEvalLimit = int.Parse(VSS_EVAL.LicenseLimit["records"]);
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
                                Valuestore.TeamsRecordsLimit = int.Parse(VSS_EVAL.LicenseLimit["records"]);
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
                                // The three export limits are parsed in turn, and any failure
                                // zeroes all three, including those parsed successfully before it.
                                Valuestore.ExportMailBoxLimit = int.Parse(VSS_EVAL.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(VSS_EVAL.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(VSS_EVAL.LicenseLimit["subfolders"]);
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
                                // Same all-or-nothing rule as the export limits: if "admin roles"
                                // is missing, the mailbox limit already read is reset to 0 along
                                // with the rest. The role picker then applies no cap unless
                                // registration is required.
                                Valuestore.MgrMailboxLimit = int.Parse(VSS_EVAL.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(VSS_EVAL.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(VSS_EVAL.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(VSS_EVAL.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(VSS_EVAL.LicenseLimit["user accounts"]);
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

                    // Getting Information from Vss

                    Valuestore.gstrLicenseType = VSS_EVAL.LicenseType;

                    // The license details are kept in Valuestore for display; the role-cap
                    // message, for instance, quotes gstrLicenseType.
                    Valuestore.gstrLicenseDisplayName = VSS_EVAL.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = VSS_EVAL.LicenseDescription;
                    Valuestore.gstrCustomerName = VSS_EVAL.CustomerName;
                    // The result starts from the expiry flag; the switch below can still force it
                    // to false.
                    Valuestore.gblnEvalExpired = VSS_EVAL.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired)
                        blnResult = false;
                    else
                        blnResult = true;
                    // Only these five types get special handling; any other type keeps the result
                    // from the expiry flag.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.VSE_EXPIRED:
                            Valuestore.giMaxEvalDays = VSS_EVAL.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnResult = false;
                            break;

                        case Valuestore.VSSEvalType.VSE_TRIAL_SHOW_REG_WIN:
                            // The current evaluation day is read only while the period has not
                            // expired, so an expired trial keeps the previous giNthEvalDay.
                            Valuestore.giMaxEvalDays = VSS_EVAL.GetTotalPeriod();

                            if (!Valuestore.gblnEvalExpired)
                                Valuestore.giNthEvalDay = VSS_EVAL.GetNthDay();

                            // With GetTotalPeriod() returning 30, the message starts "This is a
                            // 30-day evaluation version of". The expiry message is the same text
                            // plus a trailing space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";

                            break;
                        case Valuestore.VSSEvalType.VSE_COMPLETED:
                            Valuestore.giMaxEvalDays = VSS_EVAL.GetTotalPeriod();

                            if (!Valuestore.gblnEvalExpired)
                                Valuestore.giNthEvalDay = VSS_EVAL.GetNthDay();
                            break;
                        case Valuestore.VSSEvalType.VSS_Corporate:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.VSS_FULL_V:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    VSS_EVAL = null;

                    // GB_FullVersion is recomputed after the switch. It is true only for
                    // corporate, not-expired, completed and full types, so every trial or expired
                    // type ends with it false whatever an earlier run set.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_Corporate) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSE_NOT_EXPIRED) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSE_COMPLETED) || (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_FULL_V))
                    {

                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception objEx)
            {
                // Values already written to Valuestore before the exception stay in place; the
                // caller sees only the false result and this message.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (VSS_EVAL != null)
                {
                    VSS_EVAL = null;
                }
                blnResult = false;
            }
            // btn_activeusers_Click ignores this return value and reads gVssEvalType and
            // MgrAdminRolesLimit from Valuestore instead.
            return blnResult;
        }
    }
}
