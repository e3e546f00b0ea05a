/*
 * Lets the user pick the users and the groups for a group-membership change, and choose whether
 * the users are to be added to or removed from those groups. Each Add button opens a picker dialog
 * seeded with the current selection, then rebuilds its list box and backing dictionary from what
 * the picker returns. Each Remove button deletes the selected rows from both the list box and the
 * dictionary. Before groups are accepted, CheckEval refreshes the shared license state in
 * Valuestore, and the group handler reads the evaluation type and group limit from it to cap how
 * many groups are taken.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailSuite.Support;
using ZalvaVik;
using static MailSuite.Support.Valuestore;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgManageGroupMembers.xaml
    /// </summary>
    public partial class PgManageGroupMembers : Page
    {
        #region Variables

        /// <summary>
        /// Static, so the chosen groups outlive this page instance and are handed back to the group
        /// picker as its starting selection the next time it opens; keyed by group name, each value
        /// holds four strings copied from the picker.
        /// </summary>
        public static Dictionary<string, string[]> GroupCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Set by the two radio-button handlers, which keep these flags mutually exclusive; both
        /// stay false until either button is checked.
        /// </summary>
        public bool AssignUserstoGroups = false;
        public bool RemoveUsersfromGroups = false;

        #endregion

        public PgManageGroupMembers()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Declared here, this hides the inherited element Name, so setting it does not rename the
        /// page; the Add handlers overwrite it for each picked entry, so it ends up holding the
        /// last entry read.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public string EmailAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null and is replaced wholesale by the user picker's result; the Remove handler
        /// deletes keys from it to keep it matching the list box.
        /// </summary>
        public Dictionary<string, string[]> UserCollection
        {
            get;
            set;
        }

        public string AccountType
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Shows the user picker modally, then rebuilds lvUser from its result and syncs the Remove
        /// button's enabled state with whether any rows remain.
        /// </summary>
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            UserPickerWindow objPicker = new UserPickerWindow();
            objPicker.Reports = 5;
            System.Windows.Forms.Application.EnableVisualStyles();
            objPicker.Owner = System.Windows.Application.Current.MainWindow;
            objPicker.UserName = Valuestore.UserName;
            objPicker.Password = Valuestore.Password;
            // Passing the current dictionary lets the picker open with the previously chosen users
            // already selected.
            objPicker.UserSelectionColl = UserCollection;
            objPicker.ShowDialog();
            // Set whether or not the picker returned anything.
            AccountType = "Users";

            // A cancelled or empty pick leaves both the list box and UserCollection unchanged.
            if (objPicker.Recipientcollection != null && objPicker.Recipientcollection.Count > 0)
            {
                lvUser.Items.Clear();
                // The picker's dictionary becomes the backing store directly, so later removals
                // edit that same object.
                UserCollection = objPicker.Recipientcollection;
                List<listItem> collItems = new List<listItem>();
                List<string> collOrgID = new List<string>();
                foreach (KeyValuePair<string, string[]> item in objPicker.Recipientcollection)
                {
                    string[] varManager = item.Value;
                    // Entries whose value array is empty are skipped and never shown, although
                    // they remain in UserCollection.
                    if (varManager.Length > 0)
                    {
                        Name = item.Key;
                        EmailAddress = varManager[0];
                        if (!lvUser.Items.Contains(Name))
                        {
                            lvUser.Items.Add(Name);
                        }
                    }
                }
            }
            // Kept in step with the row count so Remove is only clickable when there is something
            // to delete.
            if (lvUser.Items.Count > 0)
            {
                btnRemoveUser.IsEnabled = true;
            }
            else
            {
                btnRemoveUser.IsEnabled = false;
            }
            objPicker = null;
        }

        /// <summary>
        /// Deletes every selected user from lvUser and from UserCollection, then moves the
        /// selection to a neighbouring row so repeated clicks keep working.
        /// </summary>
        private void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            if (lvUser.Items.Count > 0 && lvUser.SelectedItems.Count > 0)
            {
                int varIndex = 0;
                if (lvUser.SelectedItems.Count > 0)
                {
                    int SelectedCount = lvUser.SelectedItems.Count;
                    // The selected count is captured once because each pass removes the row at
                    // SelectedIndex, which drops it from the selection so the next pass takes the
                    // next selected row.
                    for (int i = 0; i < SelectedCount; i++)
                    {
                        varIndex = lvUser.SelectedIndex;
                        UserCollection.Remove(lvUser.SelectedItem.ToString());
                        lvUser.Items.RemoveAt(varIndex);
                    }
                }
                else
                {
                    varIndex = lvUser.SelectedIndex + 1;
                    lvUser.SelectedItem = lvUser.SelectedIndex.ToString();
                    String varUserName = lvUser.Items[varIndex].ToString();
                    UserCollection.Remove(varUserName);
                    lvUser.Items.RemoveAt(varIndex);
                }
                // varIndex is the index of the last removed row; the row that slid into that slot
                // is selected, or the previous one if it was the end, e.g. removing row 2 of 3
                // leaves 2 rows, so row 1 is selected.
                if (lvUser.Items.Count > varIndex)
                {
                    lvUser.SelectedIndex = varIndex;
                }
                else
                {
                    lvUser.SelectedIndex = varIndex - 1;
                }
            }
            if (lvUser.Items.Count > 0)
            {
                btnRemoveUser.IsEnabled = true;
            }
            else
            {
                btnRemoveUser.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the group picker, refreshes license state, then rebuilds lvGroup and
        /// GroupCollection from the picked groups, capped by the group limit when one applies.
        /// </summary>
        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            GroupPickerDialog objPicker = new GroupPickerDialog();
            objPicker.Reports = 0;
            System.Windows.Forms.Application.EnableVisualStyles();
            objPicker.Owner = System.Windows.Application.Current.MainWindow;
            objPicker.UserName = Valuestore.UserName;
            objPicker.Password = Valuestore.Password;
            // The static GroupCollection seeds the picker with the groups chosen earlier.
            objPicker.GroupSelectionColl = GroupCollection;
            objPicker.ShowDialog();
            AccountType = "Group";

            bool isModuleEval = false;

            // Called for its side effects on Valuestore.gVssEvalType and Valuestore.MgrGroupLimit,
            // which the code below reads; its return value is not used.
            CheckEval(false, "Office 365 Manager", "6.2"); 
            if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_EVAL_PEROID_STARTED)
            {
                isModuleEval = true;
            }
            else
            {
                isModuleEval = false;
            }

            // Counts groups actually added, so the cap is checked against accepted groups rather
            // than against entries read.
            int limitcount = 0;
            if (objPicker.RecipientCollection != null && objPicker.RecipientCollection.Count > 0)
            {
                // A fresh dictionary is built only when the picker returned groups, so cancelling
                // keeps the previous selection.
                GroupCollection = new Dictionary<string, string[]>();

                lvGroup.Items.Clear();

                List<listItem> collItems = new List<listItem>();
                List<string> collOrgID = new List<string>();
                foreach (KeyValuePair<string, string[]> item in objPicker.RecipientCollection)
                {
                    string[] varGroups = item.Value;
                    if (varGroups.Length > 0)
                    {
                        Name = item.Key;
                        EmailAddress = varGroups[0];

                        // A cap applies during an evaluation period or whenever a nonzero group
                        // limit was parsed; with limit 3 and five picked groups, three are added
                        // and the fourth triggers the message and stops the loop.
                        if (isModuleEval || MgrGroupLimit != 0)
                        {
                            if (limitcount < MgrGroupLimit)
                            {
                                if (!lvGroup.Items.Contains(Name))
                                {
                                    lvGroup.Items.Add(Name);
                                    // Each picked value array must hold at least four strings,
                                    // since four are copied.
                                    GroupCollection.Add(item.Key, new string[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });
                                    limitcount++;
                                }
                            }
                            else
                            {
                                // When the evaluation limit is zero, no group passes the count
                                // test and no message is shown, so the loop adds nothing and runs
                                // to the end.
                                if (MgrGroupLimit != 0)
                                {
                                    System.Windows.MessageBox.Show(String.Format("This {0} version allows you to manage {1} groups.", Valuestore.gstrLicenseType, Valuestore.MgrGroupLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                }
                            }
                        }
                        else if (!lvGroup.Items.Contains(Name))
                        {
                            // With no evaluation period and a zero limit there is no cap, and
                            // every picked group with values is added.
                            lvGroup.Items.Add(Name);
                            GroupCollection.Add(item.Key, new string[] { item.Value[0], item.Value[1], item.Value[2], item.Value[3] });

                        }
                    }
                }
            }
            // Enables Remove only when at least one group is listed.
            if (lvGroup.Items.Count == 0)
            {
                btnRemoveGroup.IsEnabled = false;
            }
            else
            {
                btnRemoveGroup.IsEnabled = true;
            }
            objPicker = null;
        }

        /// <summary>
        /// Mirrors the user removal for groups: deletes each selected row from lvGroup and
        /// GroupCollection, then selects the neighbouring row.
        /// </summary>
        private void btnRemoveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (lvGroup.Items.Count > 0 && lvGroup.SelectedItems.Count > 0)
            {
                int varIndex = 0;
                if (lvGroup.SelectedItems.Count > 0)
                {
                    int SelectedCount = lvGroup.SelectedItems.Count;
                    // As with users, each pass removes the row at SelectedIndex, which moves the
                    // selection on to the next selected row.
                    for (int i = 0; i < SelectedCount; i++)
                    {
                        varIndex = lvGroup.SelectedIndex;
                        GroupCollection.Remove(lvGroup.SelectedItem.ToString());
                        lvGroup.Items.RemoveAt(varIndex);
                    }
                }
                else
                {
                    varIndex = lvGroup.SelectedIndex + 1;
                    lvGroup.SelectedItem = lvGroup.SelectedIndex.ToString();
                    String varGroupName = lvGroup.Items[varIndex].ToString();
                    GroupCollection.Remove(varGroupName);
                    lvGroup.Items.RemoveAt(varIndex);
                }
                // Selects the row now at the last removed index, or the one before it when the
                // removal emptied the tail.
                if (lvGroup.Items.Count > varIndex)
                {
                    lvGroup.SelectedIndex = varIndex;
                }
                else
                {
                    lvGroup.SelectedIndex = varIndex - 1;
                }
            }
            if (lvGroup.Items.Count > 0)
            {
                btnRemoveGroup.IsEnabled = true;
            }
            else
            {
                btnRemoveGroup.IsEnabled = false;
            }
        }

        /// <summary>
        /// The two radio handlers set the mode flags in opposite ways, so at most one of them is
        /// true after either fires.
        /// </summary>
        private void rbtnAssignUserstoGrp_Checked(object sender, RoutedEventArgs e)
        {
            AssignUserstoGroups = true;
            RemoveUsersfromGroups = false;
        }

        private void rbtnRemoveUserstoGrp_Checked(object sender, RoutedEventArgs e)
        {
            AssignUserstoGroups = false;
            RemoveUsersfromGroups = true;
        }


        #region Make Valuestore Public

        /// <summary>
        /// Runs the license evaluator, either registering the product or evaluating it depending on
        /// blnRegisterProduct, and writes the resulting evaluation type, per-module limits, license
        /// details and version flags into Valuestore; returns false when the evaluation period has
        /// expired or ended, or when any exception is thrown, otherwise true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            Vss_LicEvaluation varEv = new Vss_LicEvaluation();
            // The evaluator's working folder sits under the machine-wide common application data
            // folder.
            string varAppPath = String.Format(@"{0}\{1}\{2}\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short varLicResult;
            short varVEvalType;
            bool blnEvalVersion = true;
            try
            {
                if (varEv != null)
                {
                    varEv.SetAppPath(varAppPath);
                    varEv.ProductLongName = "Pelvera Office 365 Management Suite";
                    varEv.ProductShortName = "Office 365 Suite";
                    varEv.ProductVersion = "6.3";
                    varEv.ModuleName = strModuleName;
                    varEv.ModuleVersion = strModuleVersion;
                    varEv.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");

                    bool varHack = false;
                    varEv.SetProductTitle("Pelvera Office 365 Management Suite", ref varHack);

                    // Registration stores its result only when nonzero; otherwise gVssEvalType
                    // keeps its earlier value.
                    if (blnRegisterProduct)
                    {
                        varLicResult = (short)varEv.RegisterProduct();
                        if (varLicResult != 0)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)varLicResult;
                        }
                    }
                    else
                    {
                        varVEvalType = 1;
                        // The evaluator's numeric result is cast straight to VSSEvalType, so its
                        // codes must match that enum's values.
                        Valuestore.gVssEvalType = (Valuestore.VSSEvalType)varEv.Evaluation("Office 365 Suite", "6.3", varVEvalType);
                    }

                    try
                    {
                        // Only the branch matching strModuleName runs; in each, a missing key or
                        // non-numeric value lands in the catch and sets that module's limits to 0,
                        // which callers such as the group handler treat as no cap outside
                        // evaluation.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = Int32.Parse(varEv.LicenseLimit["records"]);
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
                                Valuestore.SPEvalLimit = Int32.Parse(varEv.LicenseLimit["records"]);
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
                                Valuestore.AuditEvalLimit = Int32.Parse(varEv.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == Valuestore.KSP_ODTRADE)
                        {
                            try
                            {
                                Valuestore.SPODEvalLimit = Int32.Parse(varEv.LicenseLimit[Valuestore.EKRecords]);
                            }
                            catch
                            {
                                Valuestore.SPODEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = Int32.Parse(varEv.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == Valuestore.KSMS_VTRADE)
                        {
                            try
                            {
                                Valuestore.SMSRecordsLimit = Int32.Parse(varEv.LicenseLimit[Valuestore.EKRecords]);
                            }
                            catch
                            {
                                Valuestore.SMSRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // If a later key fails, limits already assigned are reset to 0
                                // too, so the three export limits are either all parsed or all
                                // zero.
                                Valuestore.ExportMailBoxLimit = Int32.Parse(varEv.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = Int32.Parse(varEv.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = Int32.Parse(varEv.LicenseLimit["subfolders"]);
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
                                // The same all-or-nothing rule covers these seven limits; the
                                // group handler depends on MgrGroupLimit from this branch, so it
                                // must be called with this module name first.
                                Valuestore.MgrMailboxLimit = Int32.Parse(varEv.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = Int32.Parse(varEv.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = Int32.Parse(varEv.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = Int32.Parse(varEv.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = Int32.Parse(varEv.LicenseLimit["user accounts"]);
                                Valuestore.MgrSharedMailboxLimit = Int32.Parse(varEv.LicenseLimit[Valuestore.EKSharedMailboxes]);
                                Valuestore.MgrActiveUserAccountLimit = Int32.Parse(varEv.LicenseLimit[Valuestore.EKActiveUsers]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                                Valuestore.MgrSharedMailboxLimit = 0;
                                Valuestore.MgrActiveUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {

                    }

                    // License details are copied for every module, whatever the branch above did.
                    Valuestore.gstrLicenseType = varEv.LicenseType;
                    Valuestore.gstrLicenseDisplayName = varEv.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = varEv.LicenseDescription;
                    Valuestore.gstrCustomerName = varEv.CustomerName;
                    Valuestore.gblnEvalExpired = varEv.IsEvalPeriodExpired;

                    // An expired evaluation makes the method return false even if the switch below
                    // does not change the flag.
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnEvalVersion = false;
                    }


                    // Sets evaluation day counts and flags for each known type; other types leave
                    // them as they were.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.VSS_EVALUATION_PEROID_ENDED:
                            Valuestore.giMaxEvalDays = varEv.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnEvalVersion = false;
                            break;
                        case Valuestore.VSSEvalType.VSS_EVAL_PEROID_STARTED:
                            Valuestore.giMaxEvalDays = varEv.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = varEv.GetNthDay();
                            }
                            // The message embeds the total period, so a 30-day period produces
                            // text starting "This is a 30-day evaluation version".
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.VSS_LICENSE_EVAL_EXP:
                            Valuestore.giMaxEvalDays = varEv.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = varEv.GetNthDay();
                            }
                            break;
                        case Valuestore.VSSEvalType.VSS_EVALUATION_INVALID_KEY:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.VSS_LICENSE_VALID_LICENSE:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    varEv = null;

                    // This final check overrides the GB_FullVersion values set in the switch: the
                    // invalid-key, valid-key, license-eval-expired and valid-license types count
                    // as full, and all other types clear the flag.
                    if ((Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_EVALUATION_INVALID_KEY || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_EVALUATION_VALID_KEY || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_LICENSE_EVAL_EXP || Valuestore.gVssEvalType == Valuestore.VSSEvalType.VSS_LICENSE_VALID_LICENSE))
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
                // Any failure while configuring or querying the evaluator shows a warning and
                // makes the method return false; Valuestore fields set before the failure keep
                // their new values.
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (varEv != null)
                {
                    varEv = null;
                }
                blnEvalVersion = false;
            }
            // True unless the expired flag, the ended-period case or the catch block cleared it.
            return blnEvalVersion;
        }

        #endregion
    }
}
