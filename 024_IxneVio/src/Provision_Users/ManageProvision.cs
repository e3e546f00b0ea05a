/*
 * Code-behind for a WPF UserControl that provisions a user. It saves the chosen licenses and group
 * memberships as XML under a folder named after the template. It resets the form. It keeps the
 * SendAs, SendOn and Full mailbox permission views in step with MBpermissions, and the group view
 * in step with GbMembership. It records admin role choices in Adminroles and fills the "copy from
 * user" boxes from a selection dialog. Pickers learn the already chosen addresses through the
 * static RecipientPickerDialog.UsersFromUI, which several handlers overwrite. Each handler catches
 * its own exceptions and logs them under ModuleName with the method's name.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Management;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Management.Automation;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using System.DirectoryServices;
using System.Threading.Tasks.Dataflow;

using MailSuite.Support;
using Pelvera.Office.Application.IO;
using Pelvera.Office.Application;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Newtonsoft.Json;
using SPOnlineReporter;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;
using MailArchiver;
using MailExport;
using IxneVio.Provision_Users;
using IxneVio.Deprovision_Users;
using ExchangeMailExtractor;
using O365Planning.Collection;
using ManagerbyRules;
using Pelvera.Office.Application.Email;
using Pelvera.Office.Application.EntityHandler;
using Pelvera.Office.Application.IO.SerializationWrapper;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.WindowsManagement;


namespace IxneVio.Provision_Users
{
    /// <summary>
    /// Interaction logic for ManageProvision.xaml
    /// </summary>
    public partial class ManageProvision : UserControl
    {
        #region Save_TemplateData
        /// <summary>
        /// Writes the licenses in LicenseCollection to SelectedLicenses.xml inside the template
        /// folder, which sits under the log folder's ProvisionTemplates directory and is named
        /// after the trimmed template name. Example: template name " Sales " becomes
        /// {logfolder}\ProvisionTemplates\Sales\SelectedLicenses.xml.
        /// </summary>
        private void SaveLicenseChecked()
        {
            try
            {
                // The folder path and the file path are built from the same trimmed name, so the
                // file always lands in the folder checked below.
                string strDataFolder = string.Format("{0}\\ProvisionTemplates\\{1}", MailSuite.Support.Common.getLogFOlder(), txtTemplateName.Text.Trim());
                string pvfile = string.Format("{0}\\ProvisionTemplates\\{1}\\SelectedLicenses.xml", MailSuite.Support.Common.getLogFOlder(), txtTemplateName.Text.Trim());

                // The folder has to exist before StreamWriter opens the file, because StreamWriter
                // does not create missing directories; Directory.CreateDirectory also creates
                // ProvisionTemplates if it is missing.
                if (!Directory.Exists(strDataFolder))
                {
                    Directory.CreateDirectory(strDataFolder);
                }

                // When LicenseCollection is null the folder is still created but nothing is
                // written, so any SelectedLicenses.xml from an earlier save stays as it was.
                if (LicenseCollection != null)
                {
                    try
                    {
                        // The wrapper list is what gets serialized, so the XML root is a
                        // ProvisionLicenseList and each license is written as an element of its
                        // ConversationList.
                        XmlSerializer serializer = new XmlSerializer(typeof(ProvisionLicenseList));
                        ProvisionLicenseList store = new ProvisionLicenseList();

                        foreach (ProvisionLicense lic in LicenseCollection)
                        {
                            store.ConversationList.Add(lic);
                        }

                        // StreamWriter opened on a path creates the file or overwrites an existing
                        // one, so each save replaces the whole previous license list for this
                        // template.
                        StreamWriter writer = new StreamWriter(pvfile);
                        serializer.Serialize(writer, store);
                        writer.Close();
                    }
                    catch (Exception ex1)
                    {
                        // This inner handler logs under the same method name as the outer one, so
                        // the log entry alone does not show which stage failed.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveLicenseChecked", ex1.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveLicenseChecked", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as SaveLicenseChecked, applied to GbMembership and written to
        /// GroupMembership.xml in the same template folder, so one template folder holds both
        /// files.
        /// </summary>
        private void SaveGroupMembership()
        {
            try
            {
                string strDataFolder = string.Format("{0}\\ProvisionTemplates\\{1}", MailSuite.Support.Common.getLogFOlder(), txtTemplateName.Text.Trim());
                string pvfile = string.Format("{0}\\ProvisionTemplates\\{1}\\GroupMembership.xml", MailSuite.Support.Common.getLogFOlder(), txtTemplateName.Text.Trim());

                if (!Directory.Exists(strDataFolder))
                {
                    Directory.CreateDirectory(strDataFolder);
                }

                // A null GbMembership still leaves the folder created, with no file written.
                if (GbMembership != null)
                {
                    // Errors from serializing or writing end in the empty catch below and are not
                    // logged; only failures in building the paths or creating the folder reach the
                    // outer handler.
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ProvisionGroupMembershipList));
                        ProvisionGroupMembershipList store = new ProvisionGroupMembershipList();

                        foreach (ProvisionGroupMembership gmp in GbMembership)
                        {
                            store.ConversationList.Add(gmp);
                        }

                        // The file is overwritten on each save, so it holds exactly the
                        // memberships in GbMembership at that moment.
                        StreamWriter writer = new StreamWriter(pvfile);
                        serializer.Serialize(writer, store);
                        writer.Close();
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveGroupMembership", ex.Message);
            }
        }
        #endregion Save_TemplateData

        #region AddProperties
        /// <summary>
        /// Returns every section of the form to its starting state, in this order: general fields,
        /// licenses, permissions, group membership, admin roles and Exchange roles, then the
        /// working tables and lists, and finally the expanders and the remaining check boxes. A
        /// failure inside the license loop is logged per item; any other failure ends the reset
        /// early and is logged as "btnReset_Click - II".
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Genral

                this.txtFirst.Clear();
                this.txtLast.Clear();
                this.txtMail.Clear();
                this.txtDisplay.Clear();
                this.TxtEmailAddress.Clear();

                try
                {
                    // This assignment has its own try with an empty catch, so a template list that
                    // rejects index 0 does not stop the rest of the reset.
                    this.drpSelectTemplate.SelectedIndex = 0;
                }
                catch { }
                // The password box, the held password text and the strength flag are cleared
                // together so they stay consistent.
                this.txtPasswordBox.Password = string.Empty;
                this.strPWD = string.Empty;
                this.strongPWD = false;

                this.ChkForceChangePassword.IsChecked = true;
                this.chkSendMail.IsChecked = false;
                this.rdSignAllowed.IsChecked = true;
                this.TxtEmailAddress.IsEnabled = false;

                // Valuestore.RecipientCollection is static, so setting it to null drops recipients
                // chosen earlier anywhere that reads it, not only in this control.
                MailSuite.Support.Valuestore.RecipientCollection = null;
                // A new empty dictionary replaces the field instead of clearing the old one, so a
                // dictionary already handed to the additional details window keeps its contents.
                dctReplaceadditional = new Dictionary<string, string[]>();
                #endregion Genral

                #region license

                this.chkLicense.IsChecked = false;
                this.rdNewerLicense.IsChecked = true;
                cboDomainAddress.SelectedIndex = 0;
                this.txtAddLicense.Text = string.Empty;
                this.txtAddLicense.Tag = string.Empty;

                // lstAllLicense is cleared here and rebuilt from the license list box in the loop
                // below.
                lstItems = new List<string>();
                this.lstAllLicense.Clear();

                // Each license row is expected to hold a StackPanel whose third child is the
                // CheckBox; a row of another shape throws, is logged as "btnReset_Click - I", and
                // the loop goes on to the next row.
                foreach (ListBoxItem litem in lstboxLicense.Items)
                {
                    try
                    {
                        CheckBox chkBox = (litem.Content as StackPanel).Children[2] as CheckBox;

                        // The Unchecked handler is removed while the box is cleared and added back
                        // afterwards, so a reset does not run License_NotChecked and
                        // LicenseUncheckedEvent for every box.
                        chkBox.Unchecked -= License_NotChecked;
                        chkBox.IsChecked = false;
                        chkBox.Unchecked += License_NotChecked;

                        // Rows whose margin is exactly (3,0,0,0) are recorded as
                        // "content||parent", and any other row as "content$tag". Example: a row
                        // with content "Plan" and Tag "p1" and another margin gives "Plan$p1".
                        if (litem.Margin != new Thickness(3, 0, 0, 0))
                        {
                            lstAllLicense.Add(chkBox.Content.ToString() + "$" + litem.Tag.ToString());
                        }
                        else
                        {
                            lstAllLicense.Add(chkBox.Content.ToString() + "||parent");
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReset_Click - I", ex.Message);
                    }
                }

                // Finds the first country whose ItemVal contains the current region's display
                // name, counting positions in CountryNames sorted by ItemVal. When no name
                // matches, FindIndex returns -1, and in WPF a SelectedIndex of -1 leaves the
                // location box with no selection.
                int defLoc = CountryNames.AsEnumerable().OrderBy(x => x.ItemVal).ToList().FindIndex(x => x.ItemVal.Contains(System.Globalization.RegionInfo.CurrentRegion.DisplayName));

                cboxLocation.SelectedIndex = defLoc;

                #endregion license

                #region permission

                this.txtAddPermission.Text = string.Empty;
                this.txtAddPermission.Tag = string.Empty;
                this.chkPermission.IsChecked = false;
                this.rdNewerPermission.IsChecked = true;

                // Each permission view gets a fresh empty List<ListviewCol>, because the add and
                // delete handlers cast ItemsSource back to that type; a null source would make a
                // later delete fail.
                lvwSendAs.ItemsSource = null;
                lvwSendAs.ItemsSource = new List<ListviewCol>();
                lvwSendOn.ItemsSource = null;
                lvwSendOn.ItemsSource = new List<ListviewCol>();
                lvwFull.ItemsSource = null;
                lvwFull.ItemsSource = new List<ListviewCol>();

                #endregion permission

                #region group

                this.txtAddGroupMembership.Text = string.Empty;
                this.txtAddGroupMembership.Tag = string.Empty;
                this.chkGroupMembership.IsChecked = false;
                this.rdNewerGroup.IsChecked = true;

                // The group view also gets an empty List<ListviewCol>, which
                // btnDeleteNewerGroup_Click expects when it casts ItemsSource.
                lvwAddNewerGroup.ItemsSource = null;
                lvwAddNewerGroup.ItemsSource = new List<ListviewCol>();

                #endregion group

                #region adminroles

                this.txtAddAdminRole.Text = string.Empty;
                this.txtAddAdminRole.Tag = string.Empty;
                this.chkAdminRoles.IsChecked = false;
                this.rdNewerAdminRoles.IsChecked = true;
                this.rdNoUser.IsChecked = true;
                // The admin role list is rebuilt from the fixed list below, with new DetailNotion
                // objects on each reset.
                this.lstAdminRoleItem.ItemsSource = null;
                // Nine fixed entries, each pairing the text in ItemVal with a second name in
                // TaggieVal.
                List<DetailNotion> compAdminRoleNotion = new List<DetailNotion>()
                {
                    new DetailNotion(){ItemVal ="Billing Administrator",TaggieVal = "Billing Administrator" },
                    new DetailNotion(){ItemVal ="Dynamics 365 service administrator",TaggieVal = "CRM Service Administrator" },
                    new DetailNotion(){ItemVal ="Exchange administrator",TaggieVal = "Exchange Service Administrator" },
                    new DetailNotion(){ItemVal ="Password administrator",TaggieVal = "Helpdesk Administrator" },
                    new DetailNotion(){ItemVal ="Skype for Business administrator",TaggieVal = "Lync Service Administrator" },
                    new DetailNotion(){ItemVal ="Power BI service administrator",TaggieVal = "Power BI Service Administrator" },
                    new DetailNotion(){ItemVal ="Service administrator",TaggieVal = "Service Support Administrator" },
                    new DetailNotion(){ItemVal ="SharePoint administrator",TaggieVal = "SharePoint Service Administrator" },
                    new DetailNotion(){ItemVal ="User management administrator",TaggieVal = "User Account Administrator" }
                };

                lstAdminRoleItem.ItemsSource = compAdminRoleNotion;

                #endregion adminroles

                #region exchangeroles

                this.txtAddExchgRole.Text = string.Empty;
                this.txtAddExchgRole.Tag = string.Empty;
                this.chkExchgRoles.IsChecked = false;
                this.rdNewerExchgRoles.IsChecked = true;
                // Clearing ItemsSource first makes the ListBox regenerate its items, even though
                // the same lstExchgColl instance is assigned again; assigning the same reference
                // alone raises no property change.
                this.lstExchangeItem.ItemsSource = null;
                this.lstExchangeItem.ItemsSource = lstExchgColl;

                #endregion exchangeroles

                // adminTag is cleared so that no earlier R1, R2 or R3 choice survives the reset.
                adminTag = string.Empty;
                // The working tables, the role selection lists and the permission, group and admin
                // role lists are emptied so that nothing chosen before the reset carries into the
                // next user.
                this.GenTabl.Rows.Clear();
                this.AddlnTabl.Rows.Clear();
                this.RawTabl.Rows.Clear();
                this.lstAdminRoleSelection.Clear();
                this.lstExchgRoleSelection.Clear();
                this.MBpermissions.Clear();
                this.GbMembership.Clear();
                this.Adminroles.Clear();

                // After a reset only the General expander is open.
                this.ExpGeneral.IsExpanded = true;
                this.ExpLicense.IsExpanded = false;
                this.ExpPermission.IsExpanded = false;
                this.ExpGroupMembership.IsExpanded = false;
                this.ExpAdminRoles.IsExpanded = false;
                this.ExpExchgRoles.IsExpanded = false;
                this.chkConditionalAccess.IsChecked = false;
                this.chkExchgSync.IsChecked = false;
                this.chkOWADevice.IsChecked = false;
                this.chkOWADisable.IsChecked = false;
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReset_Click - II", ex.Message);
            }
        }

        /// <summary>
        /// Shared click handler for the SendAs, SendOn and Full add buttons. The sender's Name
        /// picks the view and is stored as PermissionName. It opens the user picker, then replaces
        /// that view's rows and this permission's MBpermissions entries with the recipients the
        /// picker returns.
        /// </summary>
        private void btnUserAddition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the sender is not a Button, the as cast yields null and reading Name throws;
                // the exception is caught and logged.
                string name = (sender as Button).Name;

                UserPickerMain wdmain = new UserPickerMain(false);
                wdmain.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                // The picker is owned by the main window and uses the user name and password held
                // in Valuestore.
                wdmain.Owner = Application.Current.MainWindow;
                wdmain.UserName = MailSuite.Support.Valuestore.UserName;
                wdmain.Password = MailSuite.Support.Valuestore.Password;
                // UsersFromUI is static and also written by the delete and group handlers.
                // Clearing it first keeps a list left by another view from reaching this picker
                // when the matching view has no list.
                RecipientPickerDialog.UsersFromUI = null;

                // Names are tested with Contains in the order SendAs, SendOn, Full, so the first
                // match wins.
                if (name.Contains("btnSendAs"))
                {
                    List<ListviewCol> checkuser = this.lvwSendAs.ItemsSource as List<ListviewCol>;

                    if (checkuser != null)
                    {
                        RecipientPickerDialog.UsersFromUI = checkuser.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
                    }
                }
                else if (name.Contains("btnSendOn"))
                {
                    List<ListviewCol> checkuser = this.lvwSendOn.ItemsSource as List<ListviewCol>;

                    if (checkuser != null)
                    {
                        RecipientPickerDialog.UsersFromUI = checkuser.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
                    }
                }
                else if (name.Contains("btnFull"))
                {
                    List<ListviewCol> checkuser = this.lvwFull.ItemsSource as List<ListviewCol>;

                    if (checkuser != null)
                    {
                        RecipientPickerDialog.UsersFromUI = checkuser.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
                    }
                }


                // ShowDialog blocks until the picker closes and returns a nullable bool.
                bool? result = wdmain.ShowDialog();

                // When the picker is cancelled, or returns no recipients, the view and
                // MBpermissions are left unchanged.
                if (result == true && wdmain.Recipientcollection.Count > 0)
                {
                    List<ListviewCol> lstUsers = new List<ListviewCol>();
                    // The view's rows are replaced below, so this permission's earlier entries go
                    // too and MBpermissions holds what the view shows.
                    MBpermissions.RemoveAll(p => p.PermissionName == name);

                    // Each recipient's Key is used as both Tag and address, and Value[0] as the
                    // name. Example: Key K with Value [N] gives a row with MBName N,
                    // MBEmailAddress K, and a permission entry (name, K, N). A Value with no
                    // elements throws after the old entries were already removed, and the
                    // exception is logged.
                    foreach (var unlist in wdmain.Recipientcollection)
                    {
                        ListviewCol userData = new ListviewCol()
                        {
                            Tag = unlist.Key,
                            MBItem = true,
                            MBName = unlist.Value[0],
                            MBEmailAddress = unlist.Key,
                            MBDistingName = string.Empty,
                            MBAlias = string.Empty,
                            MBIdentity = string.Empty,
                        };

                        lstUsers.Add(userData);


                        // PermissionName stores the full button name, which tells apart the
                        // SendAs, SendOn and Full entries held in the same MBpermissions list.
                        ProvisionMailPermissions MBpermlist = new ProvisionMailPermissions()
                        {
                            PermissionName = name,
                            MailAddress = unlist.Key,
                            UserName = unlist.Value[0]
                        };

                        MBpermissions.Add(MBpermlist);

                    }

                    // The view's rows are replaced with the recipients returned by the dialog,
                    // as this permission's MBpermissions entries were above.
                    if (name.Contains("btnSendAs"))
                    {
                        lvwSendAs.ItemsSource = lstUsers;
                    }
                    else if (name.Contains("btnSendOn"))
                    {
                        lvwSendOn.ItemsSource = lstUsers;
                    }
                    else if (name.Contains("btnFull"))
                    {
                        lvwFull.ItemsSource = lstUsers;
                    }
                }


            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnUserAddition_Click", ex.Message);
            }
        }

        /// <summary>
        /// Shared click handler for the SendAs, SendOn and Full delete buttons. For each selected
        /// row it removes the row from the view's list and this address's entries for the view's
        /// permission type from MBpermissions. It then rebinds the view and rebuilds UsersFromUI
        /// from the rows that remain.
        /// </summary>
        private void btnUserDeletion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string name = (sender as Button).Name;
                if (name.Contains("btnSendAs"))
                {

                    // If ItemsSource is not a List<ListviewCol>, lstComplexUsers is null and
                    // Remove throws; the exception is caught and logged. After btnReset_Click the
                    // source is always such a list.
                    List<ListviewCol> lstComplexUsers = this.lvwSendAs.ItemsSource as List<ListviewCol>;

                    foreach (ListviewCol lv in this.lvwSendAs.SelectedItems)
                    {
                        lstComplexUsers.Remove(lv);

                        ProvisionMailPermissions permData = new ProvisionMailPermissions();

                        permData.PermissionName = name;
                        permData.MailAddress = lv.MBEmailAddress;
                        permData.UserName = lv.MBName;

                        // The match is made on MailAddress and on the permission type this view
                        // lists (PermissionName holds the add button's name), so the address's
                        // entries for the other permission types stay. The loop walks a ToList
                        // snapshot so that removing from MBpermissions is allowed while iterating.
                        foreach (ProvisionMailPermissions item in MBpermissions.ToList())
                        {
                            if (item.MailAddress == lv.MBEmailAddress && item.PermissionName == "btnSendAsAdd")
                            {
                                MBpermissions.Remove(item);
                            }
                        }
                    }

                    // List<T> raises no change notifications, so the view is set to null and back
                    // to the same list to make the removed rows disappear.
                    this.lvwSendAs.ItemsSource = null;
                    this.lvwSendAs.ItemsSource = lstComplexUsers;
                    // UsersFromUI now holds only the addresses still listed in the SendAs view.
                    RecipientPickerDialog.UsersFromUI = lstComplexUsers.AsEnumerable().Select(x => x.MBEmailAddress).ToList();

                }
                else if (name.Contains("btnSendOn"))
                {
                    List<ListviewCol> lstComplexUsers = this.lvwSendOn.ItemsSource as List<ListviewCol>;

                    foreach (ListviewCol lv in this.lvwSendOn.SelectedItems)
                    {
                        lstComplexUsers.Remove(lv);

                        ProvisionMailPermissions permData = new ProvisionMailPermissions();
                        permData.PermissionName = name;
                        permData.MailAddress = lv.MBEmailAddress;
                        permData.UserName = lv.MBName;

                        // Same match as for SendAs, here on the permission type stored by the
                        // SendOn add button.
                        foreach (ProvisionMailPermissions item in MBpermissions.ToList())
                        {
                            if (item.MailAddress == lv.MBEmailAddress && item.PermissionName == "btnSendOnAdd")
                            {
                                MBpermissions.Remove(item);
                            }
                        }
                    }

                    // Rebinding makes the SendOn view show the list without the removed rows, and
                    // UsersFromUI follows it.
                    this.lvwSendOn.ItemsSource = null;
                    this.lvwSendOn.ItemsSource = lstComplexUsers;
                    RecipientPickerDialog.UsersFromUI = lstComplexUsers.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
                }
                else if (name.Contains("btnFull"))
                {
                    List<ListviewCol> lstComplexUsers = this.lvwFull.ItemsSource as List<ListviewCol>;

                    foreach (ListviewCol lv in this.lvwFull.SelectedItems)
                    {
                        lstComplexUsers.Remove(lv);

                        ProvisionMailPermissions permData = new ProvisionMailPermissions();
                        permData.PermissionName = name;
                        permData.MailAddress = lv.MBEmailAddress;
                        permData.UserName = lv.MBName;

                        // Same match, on the permission type stored by the Full add button.
                        foreach (ProvisionMailPermissions item in MBpermissions.ToList())
                        {
                            if (item.MailAddress == lv.MBEmailAddress && item.PermissionName == "btnFullAdd")
                            {
                                MBpermissions.Remove(item);
                            }
                        }
                    }

                    // Rebinding makes the Full view show the list without the removed rows, and
                    // UsersFromUI follows it.
                    this.lvwFull.ItemsSource = null;
                    this.lvwFull.ItemsSource = lstComplexUsers;
                    RecipientPickerDialog.UsersFromUI = lstComplexUsers.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnUserDeletion_Click", ex.Message);
            }
        }

        //Add Admin Roles, Exchg Roles, Groupmembership, license and permission copy items

        private void btnAddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag picks the section: it is tested with Contains in the order
                // perm, grp, admin, exchg, lic, and the first match wins. A Tag matching none
                // leaves the title and text empty and fills no box after the dialog.
                string strTitle = string.Empty;
                string strContent = string.Empty;
                // A button without a Tag throws on ToString, and the exception is caught and
                // logged.
                string strtag = (sender as Button).Tag.ToString();

                if (strtag.Contains("perm"))
                {
                    strTitle = "Mailbox Permissions";
                    strContent = "Select a user to copy their mailbox permissions to the new user";
                }
                else if (strtag.Contains("grp"))
                {
                    strTitle = "Group Membership";
                    strContent = "Select a user to copy their group membership to the new user";
                }
                else if (strtag.Contains("admin"))
                {
                    strTitle = "Admin Roles";
                    strContent = "Select a user to copy their admin roles to the new user";
                }
                else if (strtag.Contains("exchg"))
                {
                    strTitle = "Exchange Roles";
                    strContent = "Select a user to copy their exchange roles to the new user";
                }
                else if (strtag.Contains("lic"))
                {
                    strTitle = "Product Licenses";
                    strContent = "Select a user to copy their product licenses to the new user";
                }

                // The title is passed to the dialog's constructor and also written to its header
                // label, with the explanatory text below it.
                ProvisionUserSelection pvselection = new ProvisionUserSelection(strTitle);

                pvselection.lblContent.Content = strTitle;
                pvselection.lblContentText.Content = strContent;

                System.Windows.Forms.Application.EnableVisualStyles();
                pvselection.Owner = Application.Current.MainWindow;

                // Nothing is filled unless the dialog returns true with a non-empty selection.
                bool? result = pvselection.ShowDialog();

                if (result == true)
                {
                    if (!string.IsNullOrEmpty(pvselection.strUserSelection))
                    {
                        if (strtag.Contains("perm"))
                        {
                            // The selection holds two parts joined by '%': the first goes to the
                            // box's Text and the second to its Tag. Example: "Name%Key" gives Text
                            // "Name" and Tag "Key". Without a '%', Text is set and then reading
                            // index 1 throws, so the Tag keeps its old value and the exception is
                            // logged.
                            string[] selectionParts = pvselection.strUserSelection.Split('%');
                            this.txtAddPermission.Text = selectionParts[0];
                            this.txtAddPermission.Tag = selectionParts[1];
                        }
                        else if (strtag.Contains("grp"))
                        {
                            string[] selectionParts = pvselection.strUserSelection.Split('%');
                            this.txtAddGroupMembership.Text = selectionParts[0];
                            this.txtAddGroupMembership.Tag = selectionParts[1];
                        }
                        else if (strtag.Contains("admin"))
                        {
                            string[] selectionParts = pvselection.strUserSelection.Split('%');
                            this.txtAddAdminRole.Text = selectionParts[0];
                            this.txtAddAdminRole.Tag = selectionParts[1];
                        }
                        else if (strtag.Contains("exchg"))
                        {
                            string[] selectionParts = pvselection.strUserSelection.Split('%');
                            this.txtAddExchgRole.Text = selectionParts[0];
                            this.txtAddExchgRole.Tag = selectionParts[1];
                        }
                        else if (strtag.Contains("lic"))
                        {
                            string[] selectionParts = pvselection.strUserSelection.Split('%');
                            this.txtAddLicense.Text = selectionParts[0];
                            this.txtAddLicense.Tag = selectionParts[1];
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddItem_Click", ex.Message);
            }
        }

        private void rdAdminRoles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The radio button's Tag drives the result. R1 appends a "User" AdminRole entry
                // and R2 appends a "GlobalAdmin" one. Each click appends again and leaves earlier
                // entries in Adminroles. R3 appends nothing and only enables the role list.
                RadioButton radioButton = (RadioButton)sender;
                // adminTag keeps the last choice for the rest of the control, and btnReset_Click
                // clears it to empty.
                adminTag = radioButton.Tag.ToString();

                if (adminTag == "R1")
                {
                    ProvisionAdminRoles strowList = new ProvisionAdminRoles();

                    strowList.RoleName = "User";
                    strowList.RoleType = "AdminRole";
                    Adminroles.Add(strowList);
                }
                else if (adminTag == "R2")
                {
                    ProvisionAdminRoles strowList = new ProvisionAdminRoles();

                    strowList.RoleName = "GlobalAdmin";
                    strowList.RoleType = "AdminRole";
                    Adminroles.Add(strowList);

                }


                // This check is separate from the adding chain above, so choosing R1 or R2 also
                // disables the role list.
                if (adminTag == "R3")
                {
                    lstAdminRoleItem.IsEnabled = true;
                }
                else
                {
                    lstAdminRoleItem.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "rdAdminRoles_Click", ex.Message);
            }
        }

        #region AddDateSection
        private void btnAdditionalDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the current details to the window and, once it closes whatever its result,
                // takes the window's dctAdditionalDetails if it has entries, or a new empty
                // dictionary if it has none. If that property is null, Count throws, the field
                // keeps its old value, and the error is logged.
                IxneVio.Deprovision_Users.WindowReplaceAdditionalDetails wrAdDetails = new IxneVio.Deprovision_Users.WindowReplaceAdditionalDetails();
                wrAdDetails.Owner = Application.Current.MainWindow;
                wrAdDetails.dctReplaceadditional = dctReplaceadditional;
                wrAdDetails.ShowDialog();

                if (wrAdDetails.dctAdditionalDetails.Count > 0)
                {
                    dctReplaceadditional = new Dictionary<string, string[]>();

                    // The field now refers to the window's own dictionary instance.
                    dctReplaceadditional = wrAdDetails.dctAdditionalDetails;
                }
                else if (wrAdDetails.dctAdditionalDetails.Count == 0)
                {
                    // An empty result clears any details gathered before.
                    dctReplaceadditional = new Dictionary<string, string[]>();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAdditionalDetails_Click", ex.Message);
            }
        }
        #endregion AddDateSection

        #region GroupSection
        private void chkSendMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The email address box is enabled only while the box is checked. For a null
                // IsChecked, Value throws and the empty catch leaves the box as it was.
                CheckBox chkSend = (CheckBox)sender;

                if (chkSend.IsChecked.Value)
                {
                    this.TxtEmailAddress.IsEnabled = true;
                }
                else
                {
                    this.TxtEmailAddress.IsEnabled = false;
                }

            }
            catch { }
        }

        private void btnAddNewerGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the group picker with the credentials held in Valuestore. On a confirmed,
                // non-empty pick, each group becomes a view row and a ProvisionGroupMembership
                // entry. UsersFromUI is then set to the picked group keys.
                GroupPickerDialogMain wdmain = new GroupPickerDialogMain();
                wdmain.Reports = 0;

                System.Windows.Forms.Application.EnableVisualStyles();
                wdmain.Owner = Application.Current.MainWindow;
                wdmain.UserName = MailSuite.Support.Valuestore.UserName;
                wdmain.Password = MailSuite.Support.Valuestore.Password;
                bool? result = wdmain.ShowDialog();

                if (result == true && wdmain.GroupSelectionCollection.Count > 0)
                {
                    List<string> lstkeys = new List<string>();
                    List<ListviewCol> lstUsers = new List<ListviewCol>();

                    // Each group's Key is used as Tag and address, and Value[0] as the name, as in
                    // the user picker handler.
                    foreach (var selectedGroup in wdmain.GroupSelectionCollection)
                    {
                        ListviewCol userData = new ListviewCol()
                        {
                            Tag = selectedGroup.Key,
                            MBItem = true,
                            MBName = selectedGroup.Value[0],
                            MBEmailAddress = selectedGroup.Key,
                            MBDistingName = string.Empty,
                            MBAlias = string.Empty,
                            MBIdentity = string.Empty,
                        };

                        lstUsers.Add(userData);
                        lstkeys.Add(selectedGroup.Key);

                        ProvisionGroupMembership GMlist = new ProvisionGroupMembership()
                        {
                            GroupAddress = selectedGroup.Key,
                            GroupName = selectedGroup.Value[0]
                        };

                        // GbMembership is appended to and never cleared here, so entries from
                        // earlier picks stay and SaveGroupMembership writes them too, while the
                        // view shows only this pick.
                        GbMembership.Add(GMlist);
                    }

                    RecipientPickerDialog.UsersFromUI = lstkeys;
                    // The view's rows are replaced by this pick alone.
                    lvwAddNewerGroup.ItemsSource = lstUsers;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddNewerGroup_Click - I", ex.Message);
            }
        }

        private void btnDeleteNewerGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the selected rows from the group view and every GbMembership entry with
                // the same GroupAddress, including duplicates left by repeated picks. It then
                // rebinds the view and rebuilds UsersFromUI.
                List<ListviewCol> lstComplexUsers = this.lvwAddNewerGroup.ItemsSource as List<ListviewCol>;

                foreach (ListviewCol lv in this.lvwAddNewerGroup.SelectedItems)
                {
                    lstComplexUsers.Remove(lv);

                    ProvisionGroupMembership GMlist = new ProvisionGroupMembership();
                    GMlist.GroupAddress = lv.MBEmailAddress;
                    GMlist.GroupName = lv.MBName;

                    // A ToList snapshot is walked so that entries can be removed from GbMembership
                    // inside the loop.
                    foreach (ProvisionGroupMembership items in GbMembership.ToList())
                    {
                        if (items.GroupAddress == lv.MBEmailAddress)
                        {
                            GbMembership.Remove(items);
                        }
                    }
                }

                // Setting the source to null and back forces the view to drop the removed rows,
                // since List<T> raises no change notifications.
                this.lvwAddNewerGroup.ItemsSource = null;
                this.lvwAddNewerGroup.ItemsSource = lstComplexUsers;
                RecipientPickerDialog.UsersFromUI = lstComplexUsers.AsEnumerable().Select(x => x.MBEmailAddress).ToList();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteNewerGroup_Click - I", ex.Message);
            }
        }

        private void NewItem_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is toggled while lblNote has no content. Otherwise the Tag, compared
                // exactly and case-sensitively, names the section whose new-item panel is shown
                // and whose copy panel is hidden.
                if (lblNote.Content != null)
                {
                    string strTag = (sender as RadioButton).Tag.ToString();

                    if (strTag == "permNewer")
                    {
                        stckNewerPermission.Visibility = System.Windows.Visibility.Visible;
                        stckCopyPermission.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (strTag == "LicNewer")
                    {
                        stckNewerLicense.Visibility = System.Windows.Visibility.Visible;
                        stckCopyLicense.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (strTag == "grpNewer")
                    {
                        stckNewerGroup.Visibility = System.Windows.Visibility.Visible;
                        stckCopyGroup.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (strTag == "adminNewerRole")
                    {
                        stckNewerAdminRoles.Visibility = System.Windows.Visibility.Visible;
                        stckCopyAdminRoles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (strTag == "exchgNewerRole")
                    {
                        // The Exchange roles section uses a Grid rather than a StackPanel for its
                        // new-item panel.
                        grdNewerExchgRoles.Visibility = System.Windows.Visibility.Visible;
                        stckCopyExchgRoles.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "NewItem_Checked", ex.Message);
            }
        }

        private void CopyItem_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirror of NewItem_Checked: the same lblNote guard, then the copy panel of the
                // tagged section is shown and its new-item panel is hidden.
                if (lblNote.Content != null)
                {
                    string strTag = (sender as RadioButton).Tag.ToString();

                    if (strTag == "permCopy")
                    {
                        stckNewerPermission.Visibility = System.Windows.Visibility.Collapsed;
                        stckCopyPermission.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (strTag == "LicCopy")
                    {
                        stckNewerLicense.Visibility = System.Windows.Visibility.Collapsed;
                        stckCopyLicense.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (strTag == "grpCopy")
                    {
                        stckNewerGroup.Visibility = System.Windows.Visibility.Collapsed;
                        stckCopyGroup.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (strTag == "adminCopyRole")
                    {
                        stckNewerAdminRoles.Visibility = System.Windows.Visibility.Collapsed;
                        stckCopyAdminRoles.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (strTag == "exchgCopyRole")
                    {
                        grdNewerExchgRoles.Visibility = System.Windows.Visibility.Collapsed;
                        stckCopyExchgRoles.Visibility = System.Windows.Visibility.Visible;
                    }

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CopyItem_Checked", ex.Message);
            }
        }
        #endregion GroupSection

        #region LicenseSection

        private void License_NotChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The work is handed to LicenseUncheckedEvent. A sender that is not a CheckBox
                // reaches it as null. btnReset_Click detaches this handler while it clears the
                // boxes.
                CheckBox cb = sender as CheckBox;

                LicenseUncheckedEvent(cb);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "License_NotChecked", ex.Message);
            }
        }
        #endregion LicenseSection
        #endregion AddProperties

    }
}
