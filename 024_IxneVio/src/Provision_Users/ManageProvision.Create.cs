using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MailSuite.Support;
using Microsoft.Graph;
using SPOnlineReporter;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Provision_Users
{
    /// <summary>
    /// What the provisioning view's handlers call: the lookups that fill the form (domains,
    /// licences, Exchange role groups), the form's choices gathered into RawTabl, and the steps
    /// after the new user is added (CreateUserFromUI).
    /// </summary>
    public partial class ManageProvision
    {
        #region Lookups

        /// <summary>The report database that ServerSettings.xml names; dbType: 0 Access, 1 SQL Server, 2 SQLite.</summary>
        private object GetDBConnection(ref short dbType)
        {
            string xmlPath = string.Format(@"{0}\{1}\{2}.XML", Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            short authentication = 0;
            string serverName = string.Empty, userName = string.Empty, password = string.Empty;
            return new DatabaseSettings().GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
        }

        /// <summary>The two-letter code of a country that GetCountryFullName listed by its English name; empty if none.</summary>
        private string RevertCountryCode(string countryName)
        {
            foreach (CultureInfo cul in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    RegionInfo rn = new RegionInfo(cul.LCID);
                    if (rn.EnglishName == countryName)
                    {
                        return rn.TwoLetterISORegionName;
                    }
                }
                catch { }
            }
            return string.Empty;
        }

        /// <summary>The tenant's domains (MSOnline), the default first, for the user name's domain list.</summary>
        private async Task AllAvailableDomain()
        {
            List<DetailNotion> domains = new List<DetailNotion>();
            Runspace runspace = null;
            try
            {
                runspace = ConnectMsolRunspace();
                foreach (PSObject domain in RunCommand(runspace, "Get-MsolDomain").OrderByDescending(d => Convert.ToBoolean(d.Properties["IsDefault"]?.Value)))
                {
                    domains.Add(new DetailNotion { ItemVal = domain.Properties["Name"].Value.ToString() });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AllAvailableDomain", ex.Message);
            }
            finally
            {
                runspace?.Dispose();
            }
            await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                cboDomainAddress.ItemsSource = domains;
                cboDomainAddress.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// The tenant's subscribed SKUs with their service plans (orgInfoCOll), and the licence
        /// list: a parent row per SKU and a row per plan beneath it, both tagged with the SKU id,
        /// in the row layout the licence handlers read.
        /// </summary>
        private async Task GetLicenseInfoOrganization()
        {
            try
            {
                orgInfoCOll = new FetchLicense().GetLicenseInfoOrganization().Select(sku => new OrganizationInformation
                {
                    AccountName = sku.AccountName,
                    AccountId = sku.AccountId,
                    PartNumber = sku.PartNumber,
                    ServiceInformation = sku.ServiceInformation.Select(plan => new ServiceDetails { AccountSKUId = plan.AccountSKUId, ServiceName = plan.ServiceName, ServiceStatus = plan.ServiceStatus, ServiceType = plan.ServiceType, TargetClass = plan.TargetClass }).ToList()
                }).ToList();
                await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    lstboxLicense.Items.Clear();
                    lstAllLicense.Clear();
                    foreach (OrganizationInformation sku in orgInfoCOll)
                    {
                        AddLicenseRow(sku.AccountName, sku.AccountName, true);
                        // Plans that apply to the whole company can't be set for one user.
                        foreach (ServiceDetails plan in sku.ServiceInformation.Where(p => !string.Equals(p.TargetClass, "Company", StringComparison.OrdinalIgnoreCase)))
                        {
                            AddLicenseRow(sku.AccountName, plan.ServiceName, false);
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoOrganization", ex.Message);
            }
        }

        private void AddLicenseRow(string skuId, string content, bool parent)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new TextBlock { Width = 6, Height = 11, Background = new SolidColorBrush(Colors.Transparent) });
            row.Children.Add(new Separator { Width = 3, Background = new SolidColorBrush(Colors.Transparent) });
            CheckBox chk = new CheckBox { Tag = parent ? "parent" : "child", Content = content };
            chk.Checked += License_Checked;
            chk.Unchecked += License_NotChecked;
            row.Children.Add(chk);
            lstboxLicense.Items.Add(new ListBoxItem { Margin = new Thickness(parent ? 3 : 20, 0, 0, 0), Focusable = false, Padding = new Thickness(2), Tag = skuId, Content = row });
            lstAllLicense.Add(parent ? content + "||parent" : content + "$" + skuId);
        }

        /// <summary>The Exchange role groups (lstExchgColl) for the Exchange role list.</summary>
        private async Task Office365ExchangeRoles()
        {
            lstExchgColl = new List<DetailNotion>();
            Runspace runspace = null;
            try
            {
                runspace = OpenExchangeRunspace();
                foreach (PSObject role in RunCommand(runspace, "Get-RoleGroup"))
                {
                    string name = role.Properties["Name"].Value.ToString();
                    lstExchgColl.Add(new DetailNotion { ItemVal = name, TaggieVal = name });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365ExchangeRoles", ex.Message);
            }
            finally
            {
                CloseExchangeRunspace(runspace);
            }
            await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                lstExchangeItem.ItemsSource = lstExchgColl;
            }));
        }

        #endregion

        #region Form state

        private void FreezeAllControl()
        {
            SetControlsEnabled(false);
        }

        private void ReleaseAllControl()
        {
            SetControlsEnabled(true);
            lblProgress.Content = string.Empty;
        }

        private void SetControlsEnabled(bool enabled)
        {
            foreach (UIElement control in new UIElement[] { TemplatePanel, ExpGeneral, chkLicense, ExpLicense, chkPermission, ExpPermission, chkGroupMembership, ExpGroupMembership, chkAdminRoles, ExpAdminRoles, chkExchgRoles, ExpExchgRoles, chkConditionalAccess, ExpConditionalAccess, btnCreate })
            {
                control.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// The form's choices, one RawTabl row each: State is the section, Activity "New" for a
        /// chosen item (Selection: a licence plan, mailbox, group, role or mailbox setting) or
        /// "Old" for the user whose section is copied (Selection: that user).
        /// </summary>
        private void AllControlDatabaseStorage()
        {
            RawTabl.Rows.Clear();
            if (chkLicense.IsChecked == true)
            {
                StoreSelection("License", rdCopyLicense, txtAddLicense, lstItems.Where(x => !x.Contains("parent")));
            }
            if (chkPermission.IsChecked == true)
            {
                StoreSelection("Permission", rdCopyPermission, txtAddPermission, MBpermissions.Select(p => p.MailAddress));
            }
            if (chkGroupMembership.IsChecked == true)
            {
                StoreSelection("Group Membership", rdCopyGroup, txtAddGroupMembership, GbMembership.Select(g => g.GroupAddress));
            }
            if (chkAdminRoles.IsChecked == true)
            {
                // R1 is a user without admin roles, R2 a global administrator, R3 the roles ticked.
                IEnumerable<string> roles = adminTag == "R2" ? new List<string> { "Company Administrator" } : adminTag == "R3" ? lstAdminRoleSelection : new List<string>();
                StoreSelection("Admin Role", rdCopyAdminRoles, txtAddAdminRole, roles);
            }
            if (chkExchgRoles.IsChecked == true)
            {
                StoreSelection("Exchange Role", rdCopyExchgRoles, txtAddExchgRole, lstExchgRoleSelection);
            }
            if (chkConditionalAccess.IsChecked == true)
            {
                List<string> disabled = new List<string>();
                if (chkExchgSync.IsChecked == true) disabled.Add("ActiveSyncEnabled");
                if (chkOWADevice.IsChecked == true) disabled.Add("OWAforDevicesEnabled");
                if (chkOWADisable.IsChecked == true) disabled.Add("OWAEnabled");
                disabled.ForEach(setting => AddSelectionRow("Conditional Access", "New", setting));
            }
        }

        private void StoreSelection(string state, RadioButton copy, TextBox copyFrom, IEnumerable<string> selections)
        {
            if (copy.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(copyFrom.Tag as string))
                {
                    AddSelectionRow(state, "Old", (string)copyFrom.Tag);
                }
            }
            else
            {
                foreach (string selection in selections.ToList())
                {
                    AddSelectionRow(state, "New", selection);
                }
            }
        }

        private void AddSelectionRow(string state, string activity, string selection)
        {
            DataRow row = RawTabl.NewRow();
            row["State"] = state;
            row["Domain"] = (cboDomainAddress.SelectedItem as DetailNotion)?.ItemVal;
            row["Activity"] = activity;
            row["Selection"] = selection;
            row["SessID"] = sesID;
            row["Refreshed On"] = dtNowString;
            RawTabl.Rows.Add(row);
        }

        private List<string> Selections(string state, string activity)
        {
            return RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == state && x.Field<string>("Activity") == activity).Select(x => x.Field<string>("Selection")).ToList();
        }

        #endregion

        #region Create

        /// <summary>
        /// After the user is added: waits until the directory shows it, then gives it its
        /// licences, group memberships and admin roles and, once its mailbox is there, its
        /// mailbox permissions, Exchange roles and mailbox settings, as RawTabl holds them.
        /// </summary>
        private async Task CreateUserFromUI(GraphServiceClient graphAzureClient)
        {
            for (int attempt = 0; attempt < 5 && !IsProgressCancel && !CheckUserCreation(strUserMailAddr, graphAzureClient); attempt++) { }
            if (IsProgressCancel)
            {
                return;
            }
            if (isLicenseTick == true)
            {
                await Office365License();
            }
            await Office365GroupMembership();
            await ShowProgress("Assigning admin roles..");
            Office365AdminRoles();

            if (!new[] { "Permission", "Exchange Role", "Conditional Access" }.Any(state => RawTabl.AsEnumerable().Any(x => x.Field<string>("State") == state)))
            {
                return;
            }
            Runspace runspace = null;
            try
            {
                runspace = OpenExchangeRunspace();
                bool mailboxCreated = false;
                for (int attempt = 0; attempt < 5 && !IsProgressCancel && !(mailboxCreated = CheckMailboxCreation(strUserMailAddr, runspace)); attempt++) { }
                if (!mailboxCreated)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateUserFromUI", "No mailbox for " + strUserMailAddr + ": mailbox permissions, Exchange roles and mailbox settings are skipped.");
                    return;
                }
                await ShowProgress("Assigning mailbox permissions..");
                MailboxPermissions(runspace);
                await ShowProgress("Assigning Exchange roles..");
                ExchangeRoles(runspace);
                List<string> disabled = Selections("Conditional Access", "New");
                if (disabled.Count > 0)
                {
                    Dictionary<string, object> settings = new Dictionary<string, object> { { "Identity", strUserMailAddr } };
                    disabled.ForEach(setting => settings.Add(setting, false));
                    RunCommand(runspace, "Set-CASMailbox", settings);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateUserFromUI", ex.Message);
            }
            finally
            {
                CloseExchangeRunspace(runspace);
            }
        }

        private async Task ShowProgress(string text)
        {
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsProgressCancel == false)
                {
                    lblProgress.Content = text;
                }
            }));
        }

        /// <summary>The admin roles chosen, or those of the user copied from (MSOnline role names).</summary>
        private void Office365AdminRoles()
        {
            List<string> roles = Selections("Admin Role", "New");
            string copyFrom = Selections("Admin Role", "Old").FirstOrDefault();
            if (roles.Count == 0 && copyFrom == null)
            {
                return;
            }
            Runspace runspace = null;
            try
            {
                runspace = ConnectMsolRunspace();
                if (copyFrom != null)
                {
                    foreach (PSObject role in RunCommand(runspace, "Get-MsolRole"))
                    {
                        if (RunCommand(runspace, "Get-MsolRoleMember", new Dictionary<string, object> { { "RoleObjectId", role.Properties["ObjectId"].Value } })
                            .Any(member => string.Equals(Convert.ToString(member.Properties["EmailAddress"]?.Value), copyFrom, StringComparison.OrdinalIgnoreCase)))
                        {
                            roles.Add(role.Properties["Name"].Value.ToString());
                        }
                    }
                }
                foreach (string role in roles)
                {
                    RunCommand(runspace, "Add-MsolRoleMember", new Dictionary<string, object> { { "RoleName", role }, { "RoleMemberEmailAddress", strUserMailAddr } });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365AdminRoles", ex.Message);
            }
            finally
            {
                runspace?.Dispose();
            }
        }

        /// <summary>
        /// Full access, send as and send on behalf on the mailboxes chosen for each, or on those
        /// where the user copied from holds them.
        /// </summary>
        private void MailboxPermissions(Runspace runspace)
        {
            List<Tuple<string, string>> grants = new List<Tuple<string, string>>();
            if (Selections("Permission", "New").Count > 0)
            {
                grants.AddRange(MBpermissions.Select(p => Tuple.Create(p.PermissionName, p.MailAddress)));
            }
            string copyFrom = Selections("Permission", "Old").FirstOrDefault();
            if (copyFrom != null)
            {
                foreach (PSObject mailbox in RunCommand(runspace, "Get-Mailbox", new Dictionary<string, object> { { "ResultSize", "Unlimited" } }))
                {
                    string identity = mailbox.Properties["PrimarySmtpAddress"].Value.ToString();
                    if (RunCommand(runspace, "Get-MailboxPermission", new Dictionary<string, object> { { "Identity", identity } })
                        .Any(p => IsUser(p.Properties["User"]?.Value, copyFrom) && Convert.ToString(p.Properties["AccessRights"]?.Value).Contains("FullAccess")))
                        grants.Add(Tuple.Create("btnFullAdd", identity));
                    if (RunCommand(runspace, "Get-RecipientPermission", new Dictionary<string, object> { { "Identity", identity } })
                        .Any(p => IsUser(p.Properties["Trustee"]?.Value, copyFrom)))
                        grants.Add(Tuple.Create("btnSendAsAdd", identity));
                    if ((mailbox.Properties["GrantSendOnBehalfTo"]?.Value as PSObject)?.BaseObject is IEnumerable delegates && delegates.Cast<object>().Any(d => IsUser(d, copyFrom)))
                        grants.Add(Tuple.Create("btnSendOnAdd", identity));
                }
            }
            foreach (Tuple<string, string> grant in grants)
            {
                if (grant.Item1 == "btnFullAdd")
                    RunCommand(runspace, "Add-MailboxPermission", new Dictionary<string, object> { { "Identity", grant.Item2 }, { "User", strUserMailAddr }, { "AccessRights", "FullAccess" } });
                else if (grant.Item1 == "btnSendAsAdd")
                    RunCommand(runspace, "Add-RecipientPermission", new Dictionary<string, object> { { "Identity", grant.Item2 }, { "Trustee", strUserMailAddr }, { "AccessRights", "SendAs" }, { "Confirm", false } });
                else if (grant.Item1 == "btnSendOnAdd")
                    RunCommand(runspace, "Set-Mailbox", new Dictionary<string, object> { { "Identity", grant.Item2 }, { "GrantSendOnBehalfTo", new Hashtable { { "Add", strUserMailAddr } } } });
            }
        }

        /// <summary>The Exchange role groups chosen, or those the user copied from is a member of.</summary>
        private void ExchangeRoles(Runspace runspace)
        {
            List<string> roles = Selections("Exchange Role", "New");
            string copyFrom = Selections("Exchange Role", "Old").FirstOrDefault();
            if (copyFrom != null)
            {
                foreach (PSObject role in RunCommand(runspace, "Get-RoleGroup"))
                {
                    string name = role.Properties["Name"].Value.ToString();
                    if (RunCommand(runspace, "Get-RoleGroupMember", new Dictionary<string, object> { { "Identity", name } })
                        .Any(member => new[] { "PrimarySmtpAddress", "WindowsEmailAddress", "UserPrincipalName" }.Any(key => IsUser(member.Properties[key]?.Value, copyFrom))))
                        roles.Add(name);
                }
            }
            foreach (string role in roles)
            {
                RunCommand(runspace, "Add-RoleGroupMember", new Dictionary<string, object> { { "Identity", role }, { "Member", strUserMailAddr } });
            }
        }

        private static bool IsUser(object value, string user)
        {
            return string.Equals(Convert.ToString(value), user, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Sessions

        /// <summary>The Exchange Online session, as Office365GroupMembership opens it (with MFA, the shared one).</summary>
        internal static Runspace OpenExchangeRunspace()
        {
            Runspace runspace = null;
            if (!Valuestore.UseMFA)
            {
                Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, null);
            }
            else
            {
                if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                {
                    string exceptionMsg = string.Empty;
                    Common.ConnectToMFA(ref exceptionMsg, out runspace);
                    Valuestore.RegularRunspace = runspace;
                }
                runspace = Valuestore.RegularRunspace;
            }
            return runspace;
        }

        internal static void CloseExchangeRunspace(Runspace runspace)
        {
            if (!Valuestore.UseMFA && runspace != null)
            {
                runspace.Dispose();
            }
        }

        /// <summary>The MSOnline session (GetMSOnlineServiceRunspace), signed in as the connected admin.</summary>
        private Runspace ConnectMsolRunspace()
        {
            Runspace runspace = GetMSOnlineServiceRunspace();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!Valuestore.UseMFA)
            {
                parameters.Add("Credential", new PSCredential(Valuestore.UserName, Common.ToSecureString(Valuestore.Password)));
            }
            RunCommand(runspace, "Connect-MsolService", parameters);
            return runspace;
        }

        /// <summary>Runs one cmdlet; its errors are logged and what it returned is handed back.</summary>
        internal static Collection<PSObject> RunCommand(Runspace runspace, string command, Dictionary<string, object> parameters = null)
        {
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = runspace;
                shell.AddCommand(command);
                foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                {
                    shell.AddParameter(parameter.Key, parameter.Value);
                }
                Collection<PSObject> results = shell.Invoke();
                foreach (ErrorRecord error in shell.Streams.Error)
                {
                    ActiveErrorLogWriter.WriteToLog("IxneVio.Provision_User_ManageProvision", command, error.ToString());
                }
                return results;
            }
        }

        #endregion
    }
}
