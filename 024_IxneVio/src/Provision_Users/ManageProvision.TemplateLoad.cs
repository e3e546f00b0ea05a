/*
 * Fills the ManageProvision provisioning screen from saved template XML files, and resets that
 * screen back to its defaults. Each Load method reads one file with XDocument and copies its
 * elements into MailExport model objects held in shared collections (AdminrolesFromTemplate,
 * MBpermissionsFromTemplate, LicenseCollectionFromTemplate, GbMembershipFromTemplate). It then
 * pushes those values into the WPF checkboxes, radio buttons, text boxes and list sources. Errors
 * are written to ErrorLog instead of being thrown, and a catch around each XML element skips a
 * malformed entry while later ones still load. The role and license lists are rebuilt with items
 * ticked when a matching template entry exists, so availableLicenses and lstExchgColl must already
 * be filled before those loads run. ResetOldTemplateValues undoes these settings and depends on
 * the checkbox layout that LoadLicenseDetails builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Online.Administration.Automation;
using Microsoft.Online.Administration;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Media;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MailExport;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using System.Data.Common;
using System.Globalization;
using Pelvera.Office.Application.DBConnection.Provision;
using Pelvera.Office.Application.DBConnection.PowershellCmdlets;
using System.Windows.Markup;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;
using System.Net.Http;

namespace IxneVio.Provision_Users
{
    /// <summary>
    /// Interaction logic for ManageProvision.xaml
    /// </summary>
    public partial class ManageProvision : UserControl
    {
        /// <summary>
        /// Reads the MainSettings element of a template file into a ProvisionMainSettings object,
        /// then copies every field onto the matching control in the General section.
        /// </summary>
        private void LoadMainSettings(string mainSettingsPath)
        {
            // The outer catch covers a missing or unreadable file and failures while assigning to
            // controls; either way the screen is left partly updated and nothing is rethrown.
            try
            {
                // Descendants finds MainSettings at any depth, so the element need not be the
                // document root.
                IEnumerable<XElement> MainSettingsEle = XDocument.Load(mainSettingsPath).Descendants("MainSettings");
                // If the file has no MainSettings element, this object is copied to the controls
                // unchanged, so the UI gets whatever ProvisionMainSettings holds after
                // construction.
                MailExport.ProvisionMainSettings mainSettingsFromTemplate = new MailExport.ProvisionMainSettings();
                // With several MainSettings elements, each one overwrites the same object, so the
                // last element in document order wins.
                foreach (XElement item in MainSettingsEle)
                {
                    // A missing child element makes Element return null and the .Value access
                    // throw; the remaining fields of that element are skipped and keep their
                    // earlier values.
                    try
                    {
                        // bool.Parse accepts "True" or "false" in any case, with surrounding
                        // whitespace, and throws FormatException on anything else, such as "1" or
                        // an empty string.
                        mainSettingsFromTemplate.ChkConditionalAccess = bool.Parse(item.Element("ChkConditionalAccess").Value);
                        mainSettingsFromTemplate.DisableExchangeSync = bool.Parse(item.Element("DisableExchangeSync").Value);
                        mainSettingsFromTemplate.DisableOWADevice = bool.Parse(item.Element("DisableOWADevice").Value);
                        mainSettingsFromTemplate.DisableOWA = bool.Parse(item.Element("DisableOWA").Value);
                        mainSettingsFromTemplate.ChkLicenses = bool.Parse(item.Element("ChkLicenses").Value);
                        mainSettingsFromTemplate.ChkCopyLicense = bool.Parse(item.Element("ChkCopyLicense").Value);
                        // The Copy...From strings are taken as stored, with no parsing, and become
                        // the contents of the matching txtAdd... text boxes below.
                        mainSettingsFromTemplate.CopyLicenseFrom = item.Element("CopyLicenseFrom").Value;
                        mainSettingsFromTemplate.UsageLocation = item.Element("UsageLocation").Value;
                        mainSettingsFromTemplate.ChkMailboxPermissions = bool.Parse(item.Element("ChkMailboxPermissions").Value);
                        mainSettingsFromTemplate.ChkCopyMailboxPermissions = bool.Parse(item.Element("ChkCopyMailboxPermissions").Value);
                        mainSettingsFromTemplate.CopyPermissionsFrom = item.Element("CopyPermissionsFrom").Value;
                        mainSettingsFromTemplate.ChkGroupMembership = bool.Parse(item.Element("ChkGroupMembership").Value);
                        mainSettingsFromTemplate.ChkCopyGroupMembership = bool.Parse(item.Element("ChkCopyGroupMembership").Value);
                        mainSettingsFromTemplate.CopyGroupsFrom = item.Element("CopyGroupsFrom").Value;
                        mainSettingsFromTemplate.ChkAdminRoles = bool.Parse(item.Element("ChkAdminRoles").Value);
                        mainSettingsFromTemplate.ChkCopyAdminRoles = bool.Parse(item.Element("ChkCopyAdminRoles").Value);
                        mainSettingsFromTemplate.CopyAdminRolesFrom = item.Element("CopyAdminRolesFrom").Value;
                        mainSettingsFromTemplate.ChkExchangeRoles = bool.Parse(item.Element("ChkExchangeRoles").Value);
                        mainSettingsFromTemplate.ChkCopyExchangeRoles = bool.Parse(item.Element("ChkCopyExchangeRoles").Value);
                        mainSettingsFromTemplate.CopyExchangeRolesFrom = item.Element("CopyExchangeRolesFrom").Value;
                    }
                    catch (Exception ex)
                    {
                        // Logged per element so a bad entry does not stop the loop from reading
                        // the next MainSettings element.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadMainSettings - foreach", ex.Message);
                    }
                }
                // Runs after the loop even if every element failed, so the controls always reflect
                // the assembled object.
                chkConditionalAccess.IsChecked = mainSettingsFromTemplate.ChkConditionalAccess;
                chkExchgSync.IsChecked = mainSettingsFromTemplate.DisableExchangeSync;
                chkOWADevice.IsChecked = mainSettingsFromTemplate.DisableOWADevice;
                chkOWADisable.IsChecked = mainSettingsFromTemplate.DisableOWA;
                chkLicense.IsChecked = mainSettingsFromTemplate.ChkLicenses;
                // Each rdCopy... radio button comes from its ChkCopy... flag; the paired
                // rdNewer... button is only set by ResetOldTemplateValues.
                rdCopyLicense.IsChecked = mainSettingsFromTemplate.ChkCopyLicense;
                txtAddLicense.Text = mainSettingsFromTemplate.CopyLicenseFrom;
                // The location is set through the combo box text rather than an index, so the
                // stored UsageLocation string has to match an entry's text to pick that entry.
                cboxLocation.Text = mainSettingsFromTemplate.UsageLocation;
                chkPermission.IsChecked = mainSettingsFromTemplate.ChkMailboxPermissions;
                rdCopyPermission.IsChecked = mainSettingsFromTemplate.ChkCopyMailboxPermissions;
                txtAddPermission.Text = mainSettingsFromTemplate.CopyPermissionsFrom;
                chkGroupMembership.IsChecked = mainSettingsFromTemplate.ChkGroupMembership;
                rdCopyGroup.IsChecked = mainSettingsFromTemplate.ChkCopyGroupMembership;
                txtAddGroupMembership.Text = mainSettingsFromTemplate.CopyGroupsFrom;
                chkAdminRoles.IsChecked = mainSettingsFromTemplate.ChkAdminRoles;
                rdCopyAdminRoles.IsChecked = mainSettingsFromTemplate.ChkCopyAdminRoles;
                txtAddAdminRole.Text = mainSettingsFromTemplate.CopyAdminRolesFrom;
                chkExchgRoles.IsChecked = mainSettingsFromTemplate.ChkExchangeRoles;
                rdCopyExchgRoles.IsChecked = mainSettingsFromTemplate.ChkCopyExchangeRoles;
                txtAddExchgRole.Text = mainSettingsFromTemplate.CopyExchangeRolesFrom;
            }
            catch (Exception ex)
            {
                // Reached when the file cannot be loaded or parsed, or when a control assignment
                // throws.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadMainSettings", ex.Message);
            }
        }

        #region AdminRole Details Load
        /// <summary>
        /// Reads RoleName/RoleType pairs from a template's Selection elements, then sets the
        /// admin-role radio buttons and rebuilds the admin and Exchange role lists with the
        /// template's roles ticked.
        /// </summary>
        private void LoadAdminRoles(string adminRolesPath)
        {
            try
            {
                // The document is loaded before the selection lists are cleared, so a file that
                // fails to load leaves the previous selections in place.
                XDocument adminRolesDetails = XDocument.Load(adminRolesPath);
                // Both selection lists are rebuilt from scratch below, while
                // AdminrolesFromTemplate is only appended to here.
                lstAdminRoleSelection.Clear();
                lstExchgRoleSelection.Clear();
                // These flags record whether any custom admin role or any Exchange role was seen,
                // and they decide which of the two checkbox lists gets rebuilt.
                bool IsNeedToLoad = false;
                bool IsExchgNeedToLoad = false;

                // Every Selection element is read; one lacking RoleName or RoleType throws inside
                // the inner try and is skipped.
                IEnumerable<XElement> MailboxPermissionsEle = adminRolesDetails.Descendants("Selection");
                foreach (XElement item in MailboxPermissionsEle)
                {
                    try
                    {
                        // A fresh model object per element, so entries in AdminrolesFromTemplate
                        // do not share state.
                        MailExport.ProvisionAdminRoles colPermissions = new MailExport.ProvisionAdminRoles();
                        colPermissions.RoleName = item.Element("RoleName").Value;
                        colPermissions.RoleType = item.Element("RoleType").Value;
                        AdminrolesFromTemplate.Add(colPermissions);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadAdminRoles", ex.Message);
                    }
                }

                // Iterates the whole collection, including entries appended by earlier calls, and
                // sorts each entry by its type.
                foreach (MailExport.ProvisionAdminRoles item in AdminrolesFromTemplate)
                {
                    // The comparison lowercases the stored type, so "AdminRole" and "adminrole"
                    // both count as admin roles; every other type is treated as an Exchange role.
                    if (item.RoleType.ToLower() == "adminrole")
                    {
                        // The display name is stored after mapping through GetTagValue, e.g.
                        // "Exchange administrator" is added as "Exchange Service Administrator";
                        // names outside the table are added unchanged.
                        lstAdminRoleSelection.Add(GetTagValue(item.RoleName));
                        // The radio buttons are mutually exclusive and each admin role sets one of
                        // them, so with several admin roles the last one processed decides the
                        // radio button and adminTag.
                        if (item.RoleName.ToLower() == "user")
                        {
                            rdNoUser.IsChecked = true;
                            adminTag = "R1";
                            lstAdminRoleItem.IsEnabled = false;
                        }
                        else if (item.RoleName.ToLower() == "globaladmin")
                        {
                            rdGlobalAdmin.IsChecked = true;
                            lstAdminRoleItem.IsEnabled = false;
                            adminTag = "R2";
                        }
                        else
                        {
                            // Any role name other than "user" or "globaladmin" counts as custom,
                            // which enables the checkbox list and asks for it to be rebuilt.
                            rdCustomAdmin.IsChecked = true;
                            IsNeedToLoad = true;
                            // The source is detached here and replaced below only when
                            // IsNeedToLoad is true.
                            lstAdminRoleItem.ItemsSource = null;
                            lstAdminRoleItem.IsEnabled = true;
                            adminTag = "R3";
                        }
                    }

                    else
                    {
                        // Exchange role names are kept as written in the template, with no tag
                        // mapping.
                        lstExchgRoleSelection.Add(item.RoleName);
                        IsExchgNeedToLoad = true;
                    }
                }


                // The nine admin roles are rebuilt only when a custom role is present; otherwise
                // lstAdminRoleItem stays disabled with its source as it was.
                if (IsNeedToLoad)
                {
                    // The two arrays are parallel: index i holds a display name and its tag, the
                    // same pairs GetTagValue maps and ResetOldTemplateValues lists.
                    string[] displayNamesOnly = new string[] { "Billing Administrator", "Dynamics 365 service administrator", "Exchange administrator", "Password administrator", "Skype for Business administrator", "Power BI service administrator", "Service administrator", "SharePoint administrator", "User management administrator" };
                    string[] rolesNames = new string[] { "Billing Administrator", "CRM Service Administrator", "Exchange Service Administrator", "Helpdesk Administrator", "Lync Service Administrator", "Power BI Service Administrator", "Service Support Administrator", "SharePoint Service Administrator", "User Account Administrator" };

                    List<DetailNotion> lstItemsSource = new List<DetailNotion>();
                    // The bound 8 matches the nine entries of both arrays; changing either array
                    // means changing this limit too.
                    for (int listItems = 0; listItems <= 8; listItems++)
                    {
                        // The display name is passed as itemVal, so a role is ticked only when the
                        // template stored the display name, e.g. "Exchange administrator" rather
                        // than "Exchange Service Administrator".
                        DetailNotion colTemp = CheckAndAddAdminRoles(displayNamesOnly[listItems], rolesNames[listItems], "adminrole");
                        lstItemsSource.Add(colTemp);
                    }
                    lstAdminRoleItem.ItemsSource = lstItemsSource;
                }

                // Exchange roles are offered from lstExchgColl, so it must be filled before this
                // method runs or the list comes out empty.
                if (IsExchgNeedToLoad)
                {
                    List<DetailNotion> lstExchgItemsSource = new List<DetailNotion>();

                    for (int listItems = 0; listItems <= lstExchgColl.Count - 1; listItems++)
                    {
                        // Each entry keeps its ItemVal and TaggieVal and is ticked when a template
                        // entry of type "exchangerole" has a RoleName equal to ItemVal.
                        DetailNotion colTemp = CheckAndAddAdminRoles(lstExchgColl[listItems].ItemVal, lstExchgColl[listItems].TaggieVal, "exchangerole");
                        lstExchgItemsSource.Add(colTemp);
                    }

                    // OrderBy is lazy, so the list is sorted by display name when the control
                    // enumerates it, not at this assignment.
                    lstExchangeItem.ItemsSource = lstExchgItemsSource.OrderBy(x => x.ItemVal);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadAdminRoles", ex.Message);
            }
        }

        /// <summary>
        /// Maps an admin-role display name to its tag name by exact, case-sensitive match; any
        /// other string is returned unchanged, so a value that is already a tag passes through.
        /// </summary>
        private string GetTagValue(string itemVal)
        {
            switch (itemVal)
            {
                case "Billing Administrator":
                    return "Billing Administrator";
                case "Dynamics 365 service administrator":
                    return "CRM Service Administrator";
                case "Exchange administrator":
                    return "Exchange Service Administrator";
                case "Password administrator":
                    return "Helpdesk Administrator";
                case "Skype for Business administrator":
                    return "Lync Service Administrator";
                case "Power BI service administrator":
                    return "Power BI Service Administrator";
                case "Service administrator":
                    return "Service Support Administrator";
                case "SharePoint administrator":
                    return "SharePoint Service Administrator";
                case "User management administrator":
                    return "User Account Administrator";
                default:
                    return itemVal;
            }
        }

        /// <summary>
        /// Builds one DetailNotion for a role list and ticks it when AdminrolesFromTemplate holds
        /// an entry whose RoleName equals itemVal and whose lowercased RoleType equals roleType.
        /// </summary>
        private DetailNotion CheckAndAddAdminRoles(string itemVal, string tagVal, string roleType)
        {
            DetailNotion colTemp = new DetailNotion();
            try
            {
                colTemp.ItemVal = itemVal;
                colTemp.TaggieVal = tagVal;
                // roleType is compared with a lowercased value, so callers must pass it in lower
                // case ("adminrole", "exchangerole"); RoleName must match itemVal exactly,
                // including case.
                List<MailExport.ProvisionAdminRoles> AdminrolesFromTemplateV = this.AdminrolesFromTemplate.Cast<MailExport.ProvisionAdminRoles>().Where(item => item.RoleName == itemVal && item.RoleType.ToLower() == roleType).ToList();
                // Any number of matches, including duplicates, gives the same ticked result.
                if (AdminrolesFromTemplateV.ToList().Count > 0)
                {
                    colTemp.IsChecked = true;
                }
                else
                {
                    colTemp.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                // If the Cast or the filter throws, the item is still returned with ItemVal and
                // TaggieVal set and IsChecked left as it was before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckAndAddAdminRoles", ex.Message);
            }
            return colTemp;
        }
        #endregion

        #region MailboxPermissions Details Load
        /// <summary>
        /// Reads mailbox permission entries from a template and splits them into the Send As, Send
        /// On Behalf and Full Access list views according to the permission name.
        /// </summary>
        private void LoadMailboxPermissions(string mailboxPermPath)
        {
            try
            {
                // Each Selection element needs MailAddress, PermissionName and UserName; one
                // lacking any of them is logged and skipped.
                IEnumerable<XElement> MailboxPermissionsEle = XDocument.Load(mailboxPermPath).Descendants("Selection");

                List<ListviewCol> lstSendAs = new List<ListviewCol>();
                List<ListviewCol> lstSendOn = new List<ListviewCol>();
                List<ListviewCol> lstFull = new List<ListviewCol>();
                // Makes sure the permissions section is ticked only once, by the first entry that
                // loads successfully.
                bool isFirst = true;

                foreach (XElement item in MailboxPermissionsEle)
                {
                    try
                    {
                        MailExport.ProvisionMailPermissions colPermissions = new MailExport.ProvisionMailPermissions();
                        // The model object is filled before being appended, so a failed element is
                        // never added to MBpermissionsFromTemplate.
                        colPermissions.MailAddress = item.Element("MailAddress").Value;
                        colPermissions.PermissionName = item.Element("PermissionName").Value;
                        colPermissions.UserName = item.Element("UserName").Value;
                        MBpermissionsFromTemplate.Add(colPermissions);
                        // Once an entry has been added the count is above zero, so this ticks
                        // chkPermission on the first good element; a file with no valid entries
                        // leaves the box as it was.
                        if (isFirst && MBpermissionsFromTemplate.Count > 0)
                        {
                            chkPermission.IsChecked = true;
                            isFirst = false;
                        }
                        // Only name and mail address come from the template; the distinguished
                        // name, alias and identity stay empty, and the mail address also serves as
                        // the row tag.
                        ListviewCol listviewItem = new ListviewCol() { Tag = colPermissions.MailAddress, MBItem = true, MBName = colPermissions.UserName, MBEmailAddress = colPermissions.MailAddress, MBDistingName = string.Empty, MBAlias = string.Empty, MBIdentity = string.Empty };
                        // PermissionName holds the name of the add button the entry came from; an
                        // entry with any other value is kept in MBpermissionsFromTemplate but
                        // shown in none of the three lists.
                        if (colPermissions.PermissionName == "btnSendAsAdd")
                            lstSendAs.Add(listviewItem);
                        else if (colPermissions.PermissionName == "btnSendOnAdd")
                            lstSendOn.Add(listviewItem);
                        else if (colPermissions.PermissionName == "btnFullAdd")
                            lstFull.Add(listviewItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadMailboxPermissions", ex.Message);
                    }
                }
                // The three sources are replaced entirely, so rows shown before this call are
                // dropped even when the file adds none.
                lvwSendAs.ItemsSource = lstSendAs;
                lvwSendOn.ItemsSource = lstSendOn;
                lvwFull.ItemsSource = lstFull;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadMailboxPermissions", ex.Message);
            }
        }
        #endregion

        #region License Details Load

        /// <summary>
        /// Reads SKU and service selections from a template, then rebuilds the license list box
        /// from availableLicenses: one parent checkbox per license and one indented child per
        /// service plan, each ticked when the template names it.
        /// </summary>
        private void LoadLicenseDetails(string licenseDetailsPath)
        {
            try
            {
                // Each Selection element supplies a ServiceName and an SKUName; both are compared
                // by exact string equality below.
                IEnumerable<XElement> LicenseDetailsEle = XDocument.Load(licenseDetailsPath).Descendants("Selection");
                string licSkuName = string.Empty, licServiceName = string.Empty;
                // licSkuName holds the parent SKU while its children are built, because child
                // matching needs both the SKU and the service name.
                lstItems.Clear();
                foreach (XElement item in LicenseDetailsEle)
                {
                    try
                    {
                        MailExport.ProvisionLicense objProvisionLicense = new MailExport.ProvisionLicense();
                        objProvisionLicense.ServiceName = item.Element("ServiceName").Value;
                        objProvisionLicense.SKUName = item.Element("SKUName").Value;
                        LicenseCollectionFromTemplate.Add(objProvisionLicense);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadLicenseDetails", ex.Message);
                    }
                }
                // The list box is emptied even if availableLicenses is null or empty, in which
                // case it stays empty.
                lstboxLicense.Items.Clear();
                if (availableLicenses != null && availableLicenses.Count > 0)
                {
                    foreach (PSObject resultObj in availableLicenses)
                    {
                        try
                        {
                            // The ServiceStatus property must hold a List<ServiceStatus>; any
                            // other type throws, and that one license is logged and skipped.
                            List<ServiceStatus> serviceStatus = (List<ServiceStatus>)resultObj.Properties["ServiceStatus"].Value;
                            // A license with no service status entries gets neither a parent row
                            // nor children.
                            if (serviceStatus.Count > 0)
                            {
                                #region ParentNode
                                // Parent rows use a left margin of 3 and children a margin of 20;
                                // ResetOldTemplateValues tells parents from children by checking
                                // for exactly this 3-unit margin.
                                ListBoxItem lbiParentNode = new ListBoxItem();
                                lbiParentNode.Margin = new Thickness(3, 0, 0, 0);
                                lbiParentNode.Focusable = false;
                                lbiParentNode.Padding = new Thickness(2);
                                // The row tag is the SkuPartNumber, while the checkbox text is the
                                // AccountSkuId; the two identifiers are used in different places
                                // below.
                                lbiParentNode.Tag = string.Format("{0}", resultObj.Properties["SkuPartNumber"].Value.ToString());

                                // The panel's children are a spacer TextBlock, a Separator and
                                // then the CheckBox, so the CheckBox is always at index 2, which
                                // ResetOldTemplateValues relies on.
                                StackPanel spanelParentNode = new StackPanel();
                                spanelParentNode.Orientation = Orientation.Horizontal;
                                TextBlock txtblkParentNode = new TextBlock();
                                txtblkParentNode.Margin = new Thickness(0, 0, 0, 0);
                                txtblkParentNode.Background = new SolidColorBrush(Colors.Transparent);
                                txtblkParentNode.Width = 6;
                                txtblkParentNode.Height = 11;
                                spanelParentNode.Children.Add(txtblkParentNode);
                                Separator sepParentNode = new Separator();
                                sepParentNode.Background = new SolidColorBrush(Colors.Transparent);
                                sepParentNode.Width = 3;
                                spanelParentNode.Children.Add(sepParentNode);

                                CheckBox chkParentNode = new CheckBox();
                                chkParentNode.Tag = "parent";
                                chkParentNode.Content = string.Format("{0}", resultObj.Properties["AccountSkuId"].Value.ToString());
                                // Template SKUName values are matched against AccountSkuId, not
                                // SkuPartNumber.
                                licSkuName = resultObj.Properties["AccountSkuId"].Value.ToString();

                                // The filter runs at once through ToList, so the lambda sees the
                                // current licSkuName.
                                if (this.LicenseCollectionFromTemplate.Cast<MailExport.ProvisionLicense>().Where(currentLicense => currentLicense.SKUName == licSkuName).ToList().Count > 0)
                                {
                                    chkParentNode.IsChecked = true;
                                }
                                else
                                {
                                    chkParentNode.IsChecked = false;
                                }
                                // The handlers are attached after IsChecked is set, so setting the
                                // initial state does not raise them; the matching event method is
                                // called directly below instead.
                                chkParentNode.Checked += License_Checked;
                                chkParentNode.Unchecked += License_NotChecked;
                                spanelParentNode.Children.Add(chkParentNode);

                                lbiParentNode.Content = spanelParentNode;
                                lstboxLicense.Items.Add(lbiParentNode);
                                // The parent key has the form "AccountSkuId||parent", the same
                                // form ResetOldTemplateValues rebuilds.
                                lstAllLicense.Add(string.Format("{0}||parent", resultObj.Properties["AccountSkuId"].Value.ToString()));
                                // Replays the checked or unchecked handling for the parent's
                                // initial state, since the event did not fire during setup.
                                if (chkParentNode.IsChecked == true)
                                {
                                    LicenseCheckedEvent(chkParentNode);
                                }
                                else
                                {
                                    LicenseUncheckedEvent(chkParentNode);
                                }
                                #endregion
                                // Children are added right after their parent, so the list box
                                // order stays parent, its plans, next parent.
                                foreach (ServiceStatus planStatus in serviceStatus)
                                {
                                    // Only plans whose provisioning status reads "success" in any
                                    // case are offered.
                                    if (planStatus.ProvisioningStatus.ToString().ToLower() == "success")
                                    {
                                        #region ChildNodes
                                        // Plans whose target class is "tenant" are left out, so
                                        // only the remaining plans can be ticked per user.
                                        if (planStatus.ServicePlan.TargetClass.ToString().ToLower() != "tenant")
                                        {
                                            ListBoxItem lbiChild = new ListBoxItem();
                                            // The 20-unit margin indents the child under its
                                            // parent and marks it as a child for
                                            // ResetOldTemplateValues.
                                            lbiChild.Margin = new Thickness(20, 0, 0, 0);
                                            lbiChild.Focusable = false;
                                            lbiChild.Padding = new Thickness(2);
                                            lbiChild.Tag = string.Format("{0}", resultObj.Properties["SkuPartNumber"].Value.ToString());

                                            StackPanel spanel = new StackPanel();
                                            spanel.Orientation = Orientation.Horizontal;
                                            TextBlock txtblk = new TextBlock();
                                            txtblk.Margin = new Thickness(0, 0, 0, 0);
                                            txtblk.Background = new SolidColorBrush(Colors.Transparent);
                                            txtblk.Width = 6;
                                            txtblk.Height = 11;
                                            spanel.Children.Add(txtblk);
                                            Separator sep = new Separator();
                                            sep.Background = new SolidColorBrush(Colors.Transparent);
                                            sep.Width = 3;
                                            spanel.Children.Add(sep);
                                            CheckBox chk = new CheckBox();
                                            chk.Tag = "child";
                                            chk.Content = string.Format("{0}", planStatus.ServicePlan.ServiceName);
                                            // Captured for the query below together with the
                                            // licSkuName of the current parent.
                                            licServiceName = planStatus.ServicePlan.ServiceName;
                                            // A child is ticked only when a template entry names
                                            // both this parent's AccountSkuId and this plan's
                                            // service name, e.g. SKUName equal to the AccountSkuId
                                            // and ServiceName equal to the plan name.
                                            if (this.LicenseCollectionFromTemplate.Cast<MailExport.ProvisionLicense>().Where(currentLicense => currentLicense.SKUName == licSkuName && currentLicense.ServiceName == licServiceName).ToList().Count > 0)
                                            {
                                                chk.IsChecked = true;
                                            }
                                            else
                                            {
                                                chk.IsChecked = false;
                                            }
                                            // As with the parent, the handlers are attached after
                                            // the initial state so that state is handled by the
                                            // direct calls below.
                                            chk.Checked += License_Checked;
                                            chk.Unchecked += License_NotChecked;
                                            spanel.Children.Add(chk);

                                            lbiChild.Content = spanel;
                                            lstboxLicense.Items.Add(lbiChild);
                                            // Child keys have the form
                                            // "ServiceName$SkuPartNumber", matching the checkbox
                                            // text plus the row tag that ResetOldTemplateValues
                                            // joins the same way.
                                            lstAllLicense.Add(string.Format("{0}${1}", planStatus.ServicePlan.ServiceName, resultObj.Properties["SkuPartNumber"].Value.ToString()));
                                            // Child state is replayed after the parent's, so the
                                            // parent's handling has already run when the child's
                                            // runs.
                                            if (chk.IsChecked == true)
                                            {
                                                LicenseCheckedEvent(chk);
                                            }
                                            else
                                            {
                                                LicenseUncheckedEvent(chk);
                                            }
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // One failing license is logged and the loop goes on to the next
                            // PSObject.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization - I", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadLicenseDetails", ex.Message);
            }
        }
        #endregion

        #region GroupMembership Details Load
        /// <summary>
        /// Reads group address/name pairs from a template, shows every collected group in the
        /// membership list view, and passes the group names to the recipient picker.
        /// </summary>
        private void LoadGroupMembership(string grupMembershipPath)
        {
            try
            {
                IEnumerable<XElement> GroupMembershipEle = XDocument.Load(grupMembershipPath).Descendants("Selection");

                List<ListviewCol> lstGrpMembership = new List<ListviewCol>();
                // Collects group names for RecipientPickerDialog, whose static UsersFromUI is
                // assigned below.
                List<string> UsersFromUI = new List<string>();
                foreach (XElement item in GroupMembershipEle)
                {
                    try
                    {
                        MailExport.ProvisionGroupMembership colMembership = new MailExport.ProvisionGroupMembership();
                        colMembership.GroupAddress = item.Element("GroupAddress").Value;
                        colMembership.GroupName = item.Element("GroupName").Value;
                        GbMembershipFromTemplate.Add(colMembership);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadGroupMembership", ex.Message);
                    }
                }
                // Builds rows from the whole GbMembershipFromTemplate collection, so entries
                // appended by earlier calls are shown as well.
                foreach (MailExport.ProvisionGroupMembership objMembershipDetails in GbMembershipFromTemplate)
                {
                    ListviewCol listviewItem = new ListviewCol() { Tag = objMembershipDetails.GroupAddress, MBItem = true, MBName = objMembershipDetails.GroupName, MBEmailAddress = objMembershipDetails.GroupAddress, MBDistingName = string.Empty, MBAlias = string.Empty, MBIdentity = string.Empty };
                    lstGrpMembership.Add(listviewItem);
                    UsersFromUI.Add(objMembershipDetails.GroupName);
                }
                // The membership section is ticked whenever the collection holds any entry; when
                // empty the checkbox is left as it was.
                if (GbMembershipFromTemplate.Count != 0)
                {
                    chkGroupMembership.IsChecked = true;
                }
                // Assigns a static property, so the list is shared with every
                // RecipientPickerDialog rather than with one instance.
                RecipientPickerDialog.UsersFromUI = UsersFromUI;
                // Replaces the view's source, dropping any rows added by hand before this call.
                lvwAddNewerGroup.ItemsSource = lstGrpMembership;

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadGroupMembership", ex.Message);
            }
        }
        #endregion

        #region ResetTemplate
        /// <summary>
        /// To reset the template values.
        /// </summary>
        private void ResetOldTemplateValues()
        {
            // Any step that throws ends the reset at that point and leaves the later sections
            // unreset; the failure is only logged.
            try
            {
                // Clearing the shared recipient collection keeps recipients chosen for a previous
                // template from carrying over.
                Valuestore.RecipientCollection = null;
                #region Personal Attr
                // A new dictionary replaces the old one, so other holders of the previous instance
                // keep its contents.
                dctReplaceadditional = new Dictionary<string, string[]>();
                #endregion

                #region License Attr
                chkLicense.IsChecked = false;
                rdNewerLicense.IsChecked = true;
                cboDomainAddress.SelectedIndex = 0;
                txtAddLicense.Text = string.Empty;
                txtAddLicense.Tag = string.Empty;
                // lstItems is replaced by a new list here, whereas LoadLicenseDetails clears the
                // existing list.
                lstItems = new List<string>();
                // lstAllLicense is rebuilt below from the list box rows, so it ends with exactly
                // one key per row.
                lstAllLicense.Clear();

                // Each row is expected to be a ListBoxItem with a StackPanel whose third child is
                // the CheckBox, as LoadLicenseDetails builds them; any other row throws a cast or
                // index error, is logged, and the loop moves on.
                foreach (ListBoxItem item_ in lstboxLicense.Items)
                {
                    try
                    {
                        CheckBox chk = (item_.Content as StackPanel).Children[2] as CheckBox;
                        // The Unchecked handler is detached while the box is cleared, so
                        // License_NotChecked does not run for each row, then attached again so
                        // later user clicks still reach it.
                        chk.Unchecked -= License_NotChecked;
                        chk.IsChecked = false;
                        chk.Unchecked += License_NotChecked;

                        // A left margin of exactly 3 marks a parent row; any other margin is
                        // treated as a child.
                        if (item_.Margin != new Thickness(3, 0, 0, 0))
                        {
                            // Child keys are rebuilt as "ServiceName$SkuPartNumber" from the
                            // checkbox text and row tag, the same form LoadLicenseDetails uses.
                            lstAllLicense.Add(chk.Content.ToString() + "$" + item_.Tag.ToString());
                        }
                        else
                        {
                            lstAllLicense.Add(chk.Content.ToString() + "||parent");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReset_Click - I", ex.Message);
                    }
                }
                //Location
                int count1 = (from c in CountryNames
                              orderby c.ItemVal
                              select c).ToList().FindIndex(x => x.ItemVal.Contains(System.Globalization.RegionInfo.CurrentRegion.DisplayName));
                // The index comes from CountryNames sorted by ItemVal and is the first name
                // containing the current region's display name; it selects the intended country
                // only if the combo box lists items in that same order, and -1 (no match) leaves
                // nothing selected.
                cboxLocation.SelectedIndex = count1;
                #endregion

                #region Permission Attr
                txtAddPermission.Text = string.Empty;
                txtAddPermission.Tag = string.Empty;
                chkPermission.IsChecked = false;
                rdNewerPermission.IsChecked = true;
                // Each source is set to null before a new empty list is assigned, so the old
                // collection is detached before the new one is bound.
                lvwSendAs.ItemsSource = null;
                lvwSendAs.ItemsSource = (new List<ListviewCol>());
                lvwSendOn.ItemsSource = null;
                lvwSendOn.ItemsSource = (new List<ListviewCol>());
                lvwFull.ItemsSource = null;
                lvwFull.ItemsSource = (new List<ListviewCol>());
                #endregion

                #region Group Attr
                txtAddGroupMembership.Text = string.Empty;
                txtAddGroupMembership.Tag = string.Empty;
                chkGroupMembership.IsChecked = false;
                rdNewerGroup.IsChecked = true;
                lvwAddNewerGroup.ItemsSource = null;
                lvwAddNewerGroup.ItemsSource = (new List<ListviewCol>());
                #endregion

                #region Admin Roles Attr
                txtAddAdminRole.Text = string.Empty;
                txtAddAdminRole.Tag = string.Empty;
                chkAdminRoles.IsChecked = false;
                rdNewerAdminRoles.IsChecked = true;
                rdNoUser.IsChecked = true;
                lstAdminRoleItem.ItemsSource = null;

                // The same nine display-name and tag pairs used by LoadAdminRoles and GetTagValue,
                // all with IsChecked left at its default.
                List<DetailNotion> lstItemsSource = new List<DetailNotion>() {
                new DetailNotion(){ItemVal="Billing Administrator",TaggieVal="Billing Administrator"},
                new DetailNotion(){ItemVal="Dynamics 365 service administrator",TaggieVal="CRM Service Administrator"},
                new DetailNotion(){ItemVal="Exchange administrator",TaggieVal="Exchange Service Administrator"},
                new DetailNotion(){ItemVal="Password administrator",TaggieVal="Helpdesk Administrator"},
                new DetailNotion(){ItemVal="Skype for Business administrator",TaggieVal="Lync Service Administrator"},
                new DetailNotion(){ItemVal="Power BI service administrator",TaggieVal="Power BI Service Administrator"},
                new DetailNotion(){ItemVal="Service administrator",TaggieVal="Service Support Administrator"},
                new DetailNotion(){ItemVal="SharePoint administrator",TaggieVal="SharePoint Service Administrator"},
                new DetailNotion(){ItemVal="User management administrator",TaggieVal="User Account Administrator"}
                };

                // Unlike LoadAdminRoles, this list is bound even though the "user" radio button is
                // selected.
                lstAdminRoleItem.ItemsSource = lstItemsSource;
                #endregion

                #region Exchange Roles Attr
                txtAddExchgRole.Text = string.Empty;
                txtAddExchgRole.Tag = string.Empty;
                chkExchgRoles.IsChecked = false;
                rdNewerExchgRoles.IsChecked = true;
                lstExchangeItem.ItemsSource = null;
                // The Exchange list is bound to lstExchgColl itself, in its stored order, whereas
                // LoadAdminRoles binds a sorted copy.
                lstExchangeItem.ItemsSource = lstExchgColl;
                #endregion

                // adminTag is cleared here and set again only when LoadAdminRoles finds an admin
                // role.
                adminTag = string.Empty;

                // Clears the rows of the three tables but keeps their columns.
                GenTabl.Rows.Clear();
                AddlnTabl.Rows.Clear();
                RawTabl.Rows.Clear();
                // Clears the role selections that LoadAdminRoles fills, so they start empty for
                // the next template.
                lstAdminRoleSelection.Clear();
                lstExchgRoleSelection.Clear();

                #region New setting
                // Only the General section is left expanded, and the four access options are
                // unticked.
                ExpGeneral.IsExpanded = true;
                ExpLicense.IsExpanded = false;
                ExpPermission.IsExpanded = false;
                ExpGroupMembership.IsExpanded = false;
                ExpAdminRoles.IsExpanded = false;
                ExpExchgRoles.IsExpanded = false;
                chkConditionalAccess.IsChecked = false;
                chkExchgSync.IsChecked = false;
                chkOWADevice.IsChecked = false;
                chkOWADisable.IsChecked = false;
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetOldTemplateValues", ex.Message);
            }
        }

        #endregion
    }
}
