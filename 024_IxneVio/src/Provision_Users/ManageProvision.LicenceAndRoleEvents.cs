/*
 * Handles the check and uncheck events of the provisioning control's license, admin-role and
 * Exchange-role lists, rates the typed password, and builds and sends the new directory user. In
 * the license list, items that share a Tag form one group: the item with margin (3,0,0,0) is the
 * group's parent, the others are its children, and each item's checkbox is child 2 of its
 * StackPanel. The license handlers keep three stores in step. lstItems holds selected entries and
 * lstAllLicense holds cleared ones, written as "name$tag" for a child and "name||parent" for a
 * parent, and LicenseCollection holds ProvisionLicense objects. CreateOffice365User reads row 0 of
 * GenTabl and AddlnTabl, plus strPWD from the password handler, and GetCountryFullName fills the
 * location combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailExport;
using System.Threading.Tasks;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using System.Data;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Management.Automation.Runspaces;
using System.Globalization;
using mba = MailSuite.Support.MessageBoxAssistant;

namespace IxneVio.Provision_Users
{
    public partial class ManageProvision : UserControl
    {
        #region Licence Events

        /// <summary>
        /// Clears a license selection for the group keyed by the clicked item's Tag. A checkbox
        /// whose Tag contains "parent" clears every child in the group. Any other checkbox clears
        /// only itself, and it also clears the parent when the count test below is met.
        /// </summary>
        private void LicenseUncheckedEvent(CheckBox chkBox)
        {
            try
            {
                // The checkbox sits in a StackPanel whose parent is the ListBoxItem carrying the
                // group Tag; a null anywhere in this chain throws and is logged by the outer
                // catch.
                StackPanel sp = chkBox.Parent as StackPanel;
                ListBoxItem selectedItem = sp.Parent as ListBoxItem;
                string tagValue = selectedItem.Tag.ToString();

                string strService = string.Empty;
                string strSKUName = string.Empty;
                if (chkBox.Tag.ToString().Contains("parent"))
                {
                    // Collects every item in the same group, the parent included, before any
                    // checkbox is changed.
                    var taggedItems = (from object cbItem in lstboxLicense.Items.Cast<ListBoxItem>()
                                 where ((ListBoxItem)cbItem).Tag.ToString() == tagValue
                                 select cbItem).ToList();

                    // Removes each selected entry whose text contains the tag; this is a substring
                    // match, so a tag "G1" also matches entries of a group tagged "G10".
                    lstItems.RemoveAll(item => item.Contains(tagValue));

                    foreach (ListBoxItem expr in taggedItems.ToList())
                    {
                        // Each item has its own try, so a failure on one item is logged and the
                        // loop moves on to the next.
                        try
                        {
                            // A child goes back to lstAllLicense as "name$tag". Its Unchecked
                            // handler is detached while IsChecked is set to false, so clearing
                            // each child does not run License_NotChecked again for that child.
                            if (expr.Margin != new Thickness(3, 0, 0, 0))
                            {
                                CheckBox chkbox = (expr.Content as StackPanel).Children[2] as CheckBox;
                                lstAllLicense.Add(chkbox.Content.ToString() + "$" + tagValue);
                                chkbox.Unchecked -= License_NotChecked;
                                chkbox.IsChecked = false;
                                chkbox.Unchecked += License_NotChecked;
                                strSKUName = chkbox.Content.ToString();
                            }
                            else
                            {
                                // The parent goes to lstAllLicense as "name||parent", and its name
                                // becomes the service name for the children that follow it.
                                CheckBox cb = (expr.Content as StackPanel).Children[2] as CheckBox;
                                
                                lstAllLicense.Add(cb.Content.ToString() + "||parent");
                                strService = cb.Content.ToString();
                            }
                            // strSKUName stays empty until a child has been handled. For items [P,
                            // C1, C2], P only sets strService, then C1 and C2 each build a
                            // ProvisionLicense with SKU C1 or C2 and service P.
                            if (strSKUName != string.Empty)
                            {
                                ProvisionLicense pl = new ProvisionLicense()
                                {
                                    ServiceName = strService,
                                    SKUName = strSKUName,
                                };
                                // Walks LicenseCollection and calls Remove with the newly built pl
                                // for each entry whose SKUName equals the child's name.
                                foreach(ProvisionLicense p in LicenseCollection)
                                {
                                    if(( strSKUName == p.SKUName))
                                    {
                                        LicenseCollection.Remove(pl);
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "License_NotChecked - I", ex.Message);
                        }
                    }
                }
                else
                {
                    // Finds the group's parent item (same Tag and parent margin) and takes its
                    // checkbox; if none exists, FirstOrDefault gives null, the cast chain throws,
                    // and the outer catch logs it.
                    CheckBox cb1 = (((ListBoxItem)(from object cbItem in lstboxLicense.Items.Cast<ListBoxItem>()
                                    where ((ListBoxItem)cbItem).Tag.ToString() == tagValue && ((ListBoxItem)cbItem).Margin == new Thickness(3, 0, 0, 0)
                                    select cbItem).FirstOrDefault()).Content as StackPanel).Children[2] as CheckBox;

                    // When exactly two lstItems entries contain the tag, the parent's "||parent"
                    // entry is removed and its checkbox is cleared without raising the handler;
                    // with any other count the parent stays checked and strService stays empty.
                    if (lstItems.Where(x => x.Contains(tagValue)).Count() == 2)
                    {
                        lstItems.Remove(cb1.Content.ToString() + "||parent");
                        cb1.Unchecked -= License_NotChecked;
                        cb1.IsChecked = false;
                        cb1.Unchecked += License_NotChecked;
                        strService = cb1.Content.ToString();
                    }

                    // Moves this child's "name$tag" entry from the selected list to the cleared
                    // list.
                    lstItems.Remove(chkBox.Content + "$" + selectedItem.Tag.ToString());
                    lstAllLicense.Add(chkBox.Content.ToString() + "$" + selectedItem.Tag.ToString());
                    strSKUName = chkBox.Content.ToString();

                    // When this child's entry is the only one in lstAllLicense that contains the
                    // tag, the parent name is added too. For example, if lstAllLicense had no "G1"
                    // entries, adding "X$G1" makes the count 1, and "P||parent" is appended.
                    if (lstAllLicense.Where(x => x.Contains(selectedItem.Tag.ToString())).Count() == 1)
                    {
                        lstAllLicense.Add(cb1.Content.ToString() + "||parent");
                    }

                    // strSKUName was just set from the checkbox content, so the test fails only
                    // for empty content.
                    if (strSKUName != string.Empty)
                    {
                        ProvisionLicense pl = new ProvisionLicense()
                        {
                            ServiceName = strService,
                            SKUName = strSKUName
                        };

                        LicenseCollection.Remove(pl);
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "License_NotChecked - II", ex.Message);
            }
        }

        /// <summary>
        /// Routed Checked handler that passes the sender on to LicenseCheckedEvent. The code below
        /// detaches this handler before it sets IsChecked, so changes it makes itself do not come
        /// back here.
        /// </summary>
        void License_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chkBox = sender as CheckBox;
                LicenseCheckedEvent(chkBox);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "License_Checked", ex.Message);
            }
        }
        /// <summary>
        /// Selects licenses for the group keyed by the clicked item's Tag. A parent click selects
        /// every child; a child click selects itself and also the parent when the parent was
        /// unchecked. Entries go into lstItems, and a ProvisionLicense goes into LicenseCollection
        /// for each selected child.
        /// </summary>
        private void LicenseCheckedEvent(CheckBox chkBox)
        {
            try
            {
                StackPanel sp = chkBox.Parent as StackPanel;
                CheckBox cb = sp.Children[0] as CheckBox;
                ListBoxItem selectedItem = sp.Parent as ListBoxItem;

                var tagValue = selectedItem.Tag.ToString();

                string strService = string.Empty;
                string strSKUName = string.Empty;
                if (chkBox.Tag.ToString().Contains("parent"))
                {
                    // Loops over a ToList copy of the group's items, so checking boxes inside the
                    // loop does not change the sequence being walked.
                    foreach (ListBoxItem expr in lstboxLicense.Items.Cast<ListBoxItem>().
                        Where(item => item.Tag.ToString() == tagValue).ToList())
                    {
                        try
                        {
                            // A child is recorded as "name$tag" and checked with its Checked
                            // handler detached, so License_Checked does not run again for each
                            // child.
                            if (expr.Margin != new Thickness(3, 0, 0, 0))
                            {
                                CheckBox chkbox = (expr.Content as StackPanel).Children[2] as CheckBox;
                                lstItems.Add(chkbox.Content.ToString() + "$" + tagValue);
                                chkbox.Checked -= License_Checked;
                                chkbox.IsChecked = true;
                                chkbox.Checked += License_Checked;
                                strSKUName = chkbox.Content.ToString();
                            }
                            else
                            {
                                // The parent is recorded as "name||parent", and its name is kept
                                // in strService for the children handled after it.
                                CheckBox cb1 = (expr.Content as StackPanel).Children[2] as CheckBox;
                                lstItems.Add(cb1.Content.ToString() + "||parent");
                                strService = cb1.Content.ToString();
                            }

                            // A ProvisionLicense is added only once a child has been seen. With
                            // the parent listed first, each child adds one object built from the
                            // parent name and that child's name.
                            if (strSKUName != string.Empty)
                            {
                                ProvisionLicense pl = new ProvisionLicense()
                                {
                                    SKUName = strService,
                                    ServiceName = strSKUName,
                                };
                                LicenseCollection.Add(pl);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "License_Checked - I", ex.Message);
                        }

                    }//End of FOREACH
                }
                else
                {
                    // Same lookup for the parent as in the uncheck path; a missing parent throws
                    // and is logged.
                    CheckBox cb1 = (((ListBoxItem)(from object cbItem in lstboxLicense.Items.Cast<ListBoxItem>()
                                    where ((ListBoxItem)cbItem).Tag.ToString() == tagValue && ((ListBoxItem)cbItem).Margin == new Thickness(3, 0, 0, 0)
                                    select cbItem).FirstOrDefault()).Content as StackPanel).Children[2] as CheckBox;

                    // Only an unchecked parent is checked here and has its "||parent" entry added,
                    // so a parent that is already selected is not recorded twice. IsChecked null
                    // fails this test and is left alone.
                    if (cb1.IsChecked == false)
                    {
                        lstItems.Add(cb1.Content.ToString() + "||parent");
                        cb1.Checked -= License_Checked;
                        cb1.IsChecked = true;
                        cb1.Checked += License_Checked;
                        strService = cb1.Content.ToString();
                    }

                    // Records the clicked child itself.
                    lstItems.Add(chkBox.Content + "$" + selectedItem.Tag.ToString());
                    strSKUName = chkBox.Content.ToString();

                    if (strSKUName != string.Empty)
                    {
                        // Pairs the parent checkbox's name with the child's name.
                        ProvisionLicense pl = new ProvisionLicense()
                        {
                            SKUName = cb1.Content.ToString(),
                            ServiceName = strSKUName
                        };

                        LicenseCollection.Add(pl);
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "License_Checked - II", ex.Message);
            }
        }
        #endregion

        #region Admin Role Events
        /// <summary>
        /// Reads the checkbox's DetailNotion DataContext, puts its TaggieVal into
        /// lstAdminRoleSelection, and puts an "AdminRole" entry named by ItemVal into Adminroles. A
        /// sender that is not a CheckBox, or a DataContext that is not a DetailNotion, throws and
        /// is logged.
        /// </summary>
        private void Admin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                DetailNotion detailnotion = ((System.Windows.Controls.CheckBox)sender).DataContext as DetailNotion;
                lstAdminRoleSelection.Add(detailnotion.TaggieVal);

                ProvisionAdminRoles ProvisionModel = new ProvisionAdminRoles()
                {
                    RoleType = "AdminRole",
                    RoleName = detailnotion.ItemVal
                };

                Adminroles.Add(ProvisionModel);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Admin_Checked - I", ex.Message);
            }
        }

        /// <summary>
        /// Removes the DataContext's TaggieVal from lstAdminRoleSelection, then passes a newly
        /// built ProvisionAdminRoles to Adminroles.Remove.
        /// </summary>
        private void Admin_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                DetailNotion detailnotion = ((System.Windows.Controls.CheckBox)sender).DataContext as DetailNotion;

                lstAdminRoleSelection.Remove(detailnotion.TaggieVal);

                ProvisionAdminRoles ProvisionModel = new ProvisionAdminRoles()
                {
                    RoleName = "AdminRole",
                    RoleType = detailnotion.TaggieVal
                };

                Adminroles.Remove(ProvisionModel);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Admin_UnChecked - I", ex.Message);
            }
        }
        #endregion

        #region Exchange Roles Events
        /// <summary>
        /// The checkbox's Content text serves as both the selection key and the role name; null
        /// Content makes ToString throw, and the catch logs it.
        /// </summary>
        private void ExchangeRole_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chkBox = (CheckBox)sender;
                lstExchgRoleSelection.Add(chkBox.Content.ToString());

                ProvisionAdminRoles ProvisionModel = new ProvisionAdminRoles()
                {
                    RoleType = "ExchangeRole",
                    RoleName = chkBox.Content.ToString()
                };

                Adminroles.Add(ProvisionModel);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ExchangeRole_Checked - I", ex.Message);
            }
        }

        /// <summary>
        /// Removes the Content text from lstExchgRoleSelection and passes a newly built
        /// ProvisionAdminRoles to Adminroles.Remove.
        /// </summary>
        private void ExchangeRole_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chkBox = (CheckBox)sender;
                lstExchgRoleSelection.Remove(chkBox.Content.ToString());

                ProvisionAdminRoles ProvisionModel = new ProvisionAdminRoles()
                {
                    RoleName = "ExchangeRole",
                    RoleType = chkBox.Content.ToString()
                };

                Adminroles.Remove(ProvisionModel);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ExchangeRole_Unchecked - I", ex.Message);
            }
        }
        #endregion


        #region Password
        /// <summary>
        /// Stores the typed password in strPWD for CreateOffice365User and rates it. Each of four
        /// character classes found adds one point, and "Strong" needs at least 3 points and at
        /// least 8 characters.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                strPWD = txtPasswordBox.Password;
                int intCounter = 0;
                Regex regex = new Regex("[0-9]+");
                Regex regex2 = new Regex("[A-Z]+");
                Regex regex3 = new Regex("[a-z]+");
                // \W matches any non-word character, space included; underscore is a word
                // character, so "_" earns no point.
                Regex regex4 = new Regex("[\\W]");

                if (regex.IsMatch(strPWD))
                    intCounter += 1;
                if (regex2.IsMatch(strPWD))
                    intCounter += 1;
                if (regex3.IsMatch(strPWD))
                    intCounter += 1;
                if (regex4.IsMatch(strPWD))
                    intCounter += 1;

                // "Passw0rd" has upper, lower and digit, so it scores 3 with length 8 and is
                // Strong; "password1" scores 2 and is Weak. If the template has no lblSplMsg
                // label, the null access throws before strongPWD is set, so strongPWD keeps its
                // previous value.
                if (intCounter >= 3 && strPWD.Length >= 8)
                {
                    (txtPasswordBox.Template.FindName("lblSplMsg", txtPasswordBox) as Label).Content = "Strong";
                    strongPWD = true;
                }
                else
                {
                    (txtPasswordBox.Template.FindName("lblSplMsg", txtPasswordBox) as Label).Content = "Weak";
                    strongPWD = false;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "PasswordBox_PasswordChanged - I", ex.Message);
            }
        }
        #endregion

        #region Common 
        /// <summary>
        /// Sets the shared fields isOK and strElasped; it does not use its sender or arguments.
        /// </summary>
        private void HandleTick(object sender, EventArgs e)
        {
            isOK = true;
            strElasped = "Elapsed";
        }


        /// <summary>
        /// Returns false when any ticked category already has a RawTabl row whose State names that
        /// category, and stops at the first match. For example, chkLicense ticked plus a row with
        /// State "License" gives false without checking the rest. Unticked or indeterminate boxes
        /// are skipped, and any exception, such as a missing State column, also gives false.
        /// </summary>
        private bool CheckProvisionObject()
        {
            bool isOk = true;
            try
            {
                if (chkLicense.IsChecked == true)
                {
                    if (RawTabl.AsEnumerable()
                    .Where(x => x.Field<string>("State") == "License").Any())
                    {
                        isOk = false;
                        return isOk;
                    }
                }
                if (chkPermission.IsChecked == true)
                {
                    if (RawTabl.AsEnumerable()
                    .Where(x => x.Field<string>("State") == "Permission").Any())
                    {
                        isOk = false;
                        return isOk;
                    }
                }
                if (chkGroupMembership.IsChecked == true)
                {
                    if (RawTabl.AsEnumerable()
                    .Where(x => x.Field<string>("State") == "Group Membership").Any())
                    {
                        isOk = false;
                        return isOk;
                    }
                }
                if (chkAdminRoles.IsChecked == true)
                {
                    if (RawTabl.AsEnumerable()
                        .Where(x => x.Field<string>("State") == "Admin Role").Any())
                    {
                        isOk = false;
                        return isOk;
                    }
                }
                // The last check has no early return and falls through to the final return.
                if (chkExchgRoles.IsChecked == true)
                {
                    if (RawTabl.AsEnumerable()
                        .Where(x => x.Field<string>("State") == "Exchange Role").Any())
                    {
                        isOk = false;
                    }
                }
            }
            catch(Exception ex)
            {
                isOk = false;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckProvisionObject", ex.Message);
            }
            return isOk;
        }
      
        #endregion

        #region Provision
        /// <summary>
        /// Builds the directory user from row 0 of GenTabl and AddlnTabl and the typed password
        /// (strPWD; GenTabl, which goes to the report database, keeps none). An empty table throws,
        /// and the catch turns that into a false result. Returns true only when the add call
        /// completes.
        /// </summary>
        private bool CreateOffice365User(ActiveDirectoryClient graphAzureClient)
        {
            string UserCountrycode=string.Empty;
            bool bReturn=true;
            try
            {
                // A usage location is derived from strLicenseLocation only when isLicenseTick is
                // true; otherwise it stays empty and is not set on the user.
                if (isLicenseTick == true)
                {
                    UserCountrycode = RevertCountryCode(strLicenseLocation);
                }
                User newUser = new User();
                newUser.GivenName = GenTabl.Rows[0]["First Name"].ToString();
                newUser.Surname = GenTabl.Rows[0]["Last Name"].ToString();
                newUser.UserPrincipalName = GenTabl.Rows[0]["Mail Address"].ToString();
                newUser.DisplayName = GenTabl.Rows[0]["Display Name"].ToString();
                newUser.MailNickname = newUser.UserPrincipalName.Split('@').FirstOrDefault();

                // isForceChange decides whether the new user must change this password at the next
                // sign-in.
                newUser.PasswordProfile = new PasswordProfile
                {
                    Password = strPWD,
                    ForceChangePasswordNextLogin = isForceChange
                };
                // Optional fields are set only when non-empty. DataRow ToString gives "" for
                // DBNull, so the != "" tests here match the IsNullOrEmpty tests below, and a
                // missing column throws and makes the result false.
                if (AddlnTabl.Rows[0]["Job Title"].ToString() != "")
                {
                    newUser.JobTitle = AddlnTabl.Rows[0]["Job Title"].ToString();
                }
                if (AddlnTabl.Rows[0]["Department"].ToString() != "")
                {
                    newUser.Department = AddlnTabl.Rows[0]["Department"].ToString();
                }
                if (AddlnTabl.Rows[0]["Office"].ToString() != "")
                {
                    newUser.PhysicalDeliveryOfficeName = AddlnTabl.Rows[0]["Office"].ToString();
                }
                if (AddlnTabl.Rows[0]["Mobile Phone"].ToString() != "")
                {
                    newUser.Mobile = AddlnTabl.Rows[0]["Mobile Phone"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["Office Phone"].ToString()))
                {
                    newUser.TelephoneNumber = AddlnTabl.Rows[0]["Office Phone"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["Street address"].ToString()))
                {
                    newUser.StreetAddress = AddlnTabl.Rows[0]["Street address"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["City"].ToString()))
                {
                    newUser.City = AddlnTabl.Rows[0]["City"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["Zip or postal"].ToString()))
                {
                    newUser.PostalCode = AddlnTabl.Rows[0]["Zip or postal"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["State or province"].ToString()))
                {
                    newUser.State = AddlnTabl.Rows[0]["State or province"].ToString();
                }
                if (!string.IsNullOrEmpty(AddlnTabl.Rows[0]["Country or region"].ToString()))
                {
                    newUser.Country = AddlnTabl.Rows[0]["Country or region"].ToString();
                }
                if (!string.IsNullOrEmpty(UserCountrycode))
                {
                    newUser.UsageLocation = UserCountrycode;
                }
                // The account is enabled unless Sign-In is exactly "Blocked"; the comparison is
                // case-sensitive.
                newUser.AccountEnabled = true;
                if (GenTabl.Rows[0]["Sign-In"].ToString() == "Blocked")
                {
                    newUser.AccountEnabled = false;
                }

                // Wait blocks the calling thread until the add finishes. A failure arrives as an
                // AggregateException, so the second log line also records the inner exception's
                // message.
                graphAzureClient.Users.AddUserAsync(newUser).Wait();
            }
            catch (Exception ex)
            {
                bReturn = false;
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateOffice365User - II", ex.Message);
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateOffice365User - II", new Object[]{ex.Message,ex.InnerException!=null?ex.InnerException.Message:""});
            }
            return bReturn;
        }

        /// <summary>
        /// Collects the distinct English region names of the specific and installed Win32 cultures
        /// into CountryNames. It then binds the names, sorted, to cboxLocation on the UI dispatcher
        /// and preselects the current region.
        /// </summary>
        private async Task GetCountryFullName()
        {
            try
            {
                foreach (CultureInfo cul in CultureInfo.GetCultures(CultureTypes.SpecificCultures
                    | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        // A culture whose LCID has no region makes RegionInfo throw; the inner
                        // catch logs it and the loop goes on to the next culture.
                        RegionInfo rn = new RegionInfo(cul.LCID);
                        // Names already in CountryNames are skipped, so cultures that share a
                        // region add it only once.
                        if (!CountryNames.AsEnumerable()
                           .Any(x => x.ItemVal == rn.EnglishName))
                        {
                            CountryNames.Add(new DetailNotion
                            {
                                ItemVal = rn.EnglishName
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryFullName 1", ex.Message);
                    }
                }

                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    cboxLocation.ItemsSource = CountryNames.AsEnumerable()
                    .OrderBy(x => x.ItemVal)
                    .Select(y => y.ItemVal)
                    .ToList();

                    // The index is taken over the same ordering used for ItemsSource, so the two
                    // positions agree. The first sorted name containing the current region's
                    // DisplayName wins; with no match, FindIndex gives -1 and the box has no
                    // selection.
                    var idx = CountryNames.AsEnumerable().OrderBy(x => x.ItemVal).ToList()
                    .FindIndex(x => x.ItemVal.Contains(RegionInfo.CurrentRegion.DisplayName));
                    cboxLocation.SelectedIndex = idx;
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetCountryFullName", ex.Message);
            }
        }
        #endregion
    }
}
