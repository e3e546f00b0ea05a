using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Graph;
using Microsoft.Online.SharePoint.TenantAdministration;
using Pelvera.Office.Application.Logging;
using SP = Microsoft.SharePoint.Client;

namespace DeprovisionTaskRunner
{
    /// <summary>
    /// The offboarding steps that bgWorker_DoWork and ArchiveOneDriveContent call, one method a
    /// step, each on the account in DeprovisionUserEmailAddress. A failing step is logged and the
    /// run goes on.
    /// </summary>
    public partial class DeprovisionTaskRunner : Form
    {
        /// <summary>Messages of the mailbox exports.</summary>
        private List<string> resultsMessage = new List<string>();

        private ExchangeExportManager _exchangeManager = new ExchangeExportManager();

        /// <summary>
        /// One row per user member of each directory role: role name, role id, member id, then the
        /// member's address under DeprovisionedUser and CopytoAnotherUser, the columns the copy
        /// and remove steps select by.
        /// </summary>
        private DataTable _GetAdministrationRoles()
        {
            DataTable dtRoles = new DataTable();
            dtRoles.Columns.Add("RoleName");
            dtRoles.Columns.Add("RoleObjectId");
            dtRoles.Columns.Add("UserObjectId");
            dtRoles.Columns.Add("DeprovisionedUser");
            dtRoles.Columns.Add("CopytoAnotherUser");
            var graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
            foreach (DirectoryRole role in graphClient.DirectoryRoles.Request().GetAsync().Result.CurrentPage)
            {
                foreach (Microsoft.Graph.User member in graphClient.DirectoryRoles[role.Id].Members.Request().GetAsync().Result.CurrentPage.OfType<Microsoft.Graph.User>())
                {
                    dtRoles.Rows.Add(role.DisplayName, role.Id, member.Id, member.UserPrincipalName, member.UserPrincipalName);
                }
            }
            return dtRoles;
        }

        private List<IGroup> _GetDistributionGroups()
        {
            List<IGroup> lstGroups = new List<IGroup>();
            var groups = Common.GetActiveDirectoryClient().Groups.ExecuteAsync().Result;
            bool morepages;
            do
            {
                lstGroups.AddRange(groups.CurrentPage);
                morepages = groups.MorePagesAvailable;
                if (morepages)
                {
                    groups = groups.GetNextPageAsync().Result;
                }
            } while (morepages);
            return lstGroups;
        }

        private Collection<PSObject> RunCommand(string command, Dictionary<string, object> parameters)
        {
            PowerShell invokule = PowerShell.Create().AddCommand(command);
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                invokule.AddParameter(parameter.Key, parameter.Value);
            }
            invokule.Runspace = powerShellRunspace;
            return invokule.Invoke();
        }

        private void LogStepError(string step, Exception ex)
        {
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, step, new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
        }

        private void _wipeMobiles()
        {
            try
            {
                foreach (PSObject device in RunCommand("Get-MobileDevice", new Dictionary<string, object> { { "Mailbox", DeprovisionUserEmailAddress } }))
                {
                    RunCommand("Clear-MobileDevice", new Dictionary<string, object> { { "Identity", device.Properties["Identity"].Value.ToString() }, { "Confirm", false } });
                }
            }
            catch (Exception ex) { LogStepError("WipeMobiles", ex); }
        }

        /// <summary>Gives the user the replacement's names and details, from the task's replace list.</summary>
        private void _ReplaceUserAccount(UserReplaceDeprovsionDetails details, List<IUser> lstAllUsers, ActiveDirectoryClient groupClient)
        {
            try
            {
                foreach (IUser user in lstAllUsers.Where(u => string.Equals(u.UserPrincipalName, details.SelectedUserName.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    user.GivenName = Convert.ToString(details.FirstName);
                    user.Surname = Convert.ToString(details.LastName);
                    user.DisplayName = Convert.ToString(details.DisplayName);
                    user.JobTitle = Convert.ToString(details.JobTitle);
                    user.Department = Convert.ToString(details.Department);
                    user.City = Convert.ToString(details.City);
                    user.State = Convert.ToString(details.State);
                    user.Country = Convert.ToString(details.Country);
                    user.UpdateAsync().Wait();
                }
            }
            catch (Exception ex) { LogStepError("ReplaceUserAccount", ex); }
        }

        private void _GrantAccessToUserMailboxForAdmin(string adminAccount)
        {
            try
            {
                RunCommand("Add-MailboxPermission", new Dictionary<string, object> { { "Identity", DeprovisionUserEmailAddress }, { "User", adminAccount }, { "AccessRights", "FullAccess" } });
            }
            catch (Exception ex) { LogStepError("GrantAccessToUserMailboxForAdmin", ex); }
        }

        /// <summary>Exports the mailbox, or its online archive, to PST.</summary>
        private void _ArchiveUserMailbox(string smtpAddress, string displayName, bool onlineArchive)
        {
            if (onlineArchive)
            {
                _ExportOnlineArchivePST(smtpAddress);
            }
            else
            {
                _ExportPst(smtpAddress);
            }
        }

        /// <summary>Makes the account the task names (GrantOneDriveAccess) an admin of the user's OneDrive.</summary>
        private void _GrantAccessToUserOneDrive()
        {
            try
            {
                SP.ClientContext cc = new SP.ClientContext(taskDetails.ArchiveOneDriveURL);
                SecureString passWord = new SecureString();
                Array.ForEach(LogonPassword.ToCharArray(), passWord.AppendChar);
                cc.Credentials = new SP.SharePointOnlineCredentials(LogonUsername, passWord);
                var personProperties = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(cc).GetPropertiesFor(string.Format(@"i:0#.f|membership|{0}", DeprovisionUserEmailAddress));
                cc.Load(personProperties, p => p.PersonalUrl);
                cc.ExecuteQuery();
                SiteCollectionAdmin(personProperties.PersonalUrl, true, taskDetails.GrantOneDriveAccess, cc);
            }
            catch (Exception ex) { LogStepError("GrantAccessToUserOneDrive", ex); }
        }

        private Task _ArchiveUserOneDrive(string userName)
        {
            return ArchiveOneDriveContent(userName);
        }

        /// <summary>Adds the other user to each Exchange role group the deprovisioned user is a member of.</summary>
        private void _CopyUserPermissions(Collection<PSObject> roleGroups, string copyToUser)
        {
            if (roleGroups == null)
            {
                return;
            }
            foreach (PSObject roleGroup in roleGroups)
            {
                try
                {
                    string identity = roleGroup.Properties["Name"].Value.ToString();
                    bool isMember = RunCommand("Get-RoleGroupMember", new Dictionary<string, object> { { "Identity", identity } })
                        .Any(m => string.Equals(Convert.ToString(m.Properties["PrimarySmtpAddress"]?.Value), DeprovisionUserEmailAddress, StringComparison.InvariantCultureIgnoreCase));
                    if (isMember)
                    {
                        RunCommand("Add-RoleGroupMember", new Dictionary<string, object> { { "Identity", identity }, { "Member", copyToUser } });
                    }
                }
                catch (Exception ex) { LogStepError("CopyUserPermissions", ex); }
            }
        }

        /// <summary>Adds the other user (copyToUser) to the directory role roleObjectId.</summary>
        private void _CopyUserAdministrationRoles(string roleName, string roleObjectId, string userObjectId, string copyToUser, string deprovisionedUser, List<Microsoft.Graph.User> allGraphUsers, GraphServiceClient graphClient)
        {
            try
            {
                Microsoft.Graph.User target = allGraphUsers.FirstOrDefault(u => string.Equals(u.UserPrincipalName, copyToUser, StringComparison.InvariantCultureIgnoreCase));
                if (target != null)
                {
                    graphClient.DirectoryRoles[roleObjectId].Members.References.Request().AddAsync(target).Wait();
                }
            }
            catch (Exception ex) { LogStepError("CopyUserAdministrationRoles", ex); }
        }

        private void _stopForwardAddress()
        {
            try
            {
                RunCommand("Set-Mailbox", new Dictionary<string, object> { { "Identity", DeprovisionUserEmailAddress }, { "ForwardingSmtpAddress", null }, { "ForwardingAddress", null }, { "DeliverToMailboxAndForward", false } });
            }
            catch (Exception ex) { LogStepError("StopForwardAddress", ex); }
        }

        private void _ConfigureExchangeForward(string forwardTo)
        {
            try
            {
                RunCommand("Set-Mailbox", new Dictionary<string, object> { { "Identity", DeprovisionUserEmailAddress }, { "ForwardingSmtpAddress", forwardTo } });
            }
            catch (Exception ex) { LogStepError("ConfigureExchangeForward", ex); }
        }

        private void _ConvertMailboxType()
        {
            try
            {
                RunCommand("Set-Mailbox", new Dictionary<string, object> { { "Identity", DeprovisionUserEmailAddress }, { "Type", "Shared" } });
            }
            catch (Exception ex) { LogStepError("ConvertMailboxType", ex); }
        }

        /// <summary>Adds or removes the login as site collection admin of the site, through the tenant of cc.</summary>
        private void SiteCollectionAdmin(string siteUrl, bool isSiteAdmin, string loginName, SP.ClientContext cc)
        {
            try
            {
                new Tenant(cc).SetSiteAdmin(siteUrl, loginName, isSiteAdmin);
                cc.ExecuteQuery();
            }
            catch (Exception ex) { LogStepError("SiteCollectionAdmin", ex); }
        }

        /// <summary>
        /// Copies the files of the OneDrive's Documents library into the folder of the archive
        /// site (ArchiveOneDriveURL) folder ArchiveOneDriveLocation, each name prefixed with the
        /// user's.
        /// </summary>
        private void ManagerOneDriveUserArchive(SP.ClientContext ccOneDrive, string userDisplayName)
        {
            SP.ClientContext archive = new SP.ClientContext(taskDetails.ArchiveOneDriveURL);
            archive.Credentials = ccOneDrive.Credentials;
            SP.Folder target = archive.Web.GetFolderByServerRelativeUrl(taskDetails.ArchiveOneDriveLocation);
            SP.FileCollection files = ccOneDrive.Web.Lists.GetByTitle("Documents").RootFolder.Files;
            ccOneDrive.Load(files);
            ccOneDrive.ExecuteQuery();
            foreach (SP.File file in files)
            {
                using (var content = SP.File.OpenBinaryDirect(ccOneDrive, file.ServerRelativeUrl).Stream)
                {
                    var data = new System.IO.MemoryStream();
                    content.CopyTo(data);
                    target.Files.Add(new SP.FileCreationInformation { Url = userDisplayName + " - " + file.Name, Content = data.ToArray(), Overwrite = true });
                }
            }
            archive.ExecuteQuery();
        }

        /// <summary>Mails the user's new password to the task's addresses (separated by ';').</summary>
        private void SendEmail(string userName, string password)
        {
            try
            {
                MailMessage mailMessage = new MailMessage();
                mailMessage.From = new MailAddress(LogonUsername);
                foreach (string address in taskDetails.SendEmailAddressCollection.Split(';').Where(a => !string.IsNullOrEmpty(a.Trim())))
                {
                    mailMessage.To.Add(address.Trim());
                }
                mailMessage.Subject = "User account information";
                mailMessage.Body = "User Name:" + userName + Environment.NewLine + "Temporary Password:" + password;
                SmtpClient smtpClient = new SmtpClient("smtp.office365.com", 587);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential(LogonUsername, LogonPassword);
                smtpClient.EnableSsl = true;
                smtpClient.Send(mailMessage);
            }
            catch (Exception ex) { LogStepError("SendEmail", ex); }
        }
    }

    /// <summary>
    /// Starts mailbox exports to PST in Exchange Online (New-MailboxExportRequest) under the
    /// account given, and records each outcome in the messages list.
    /// </summary>
    public class ExchangeExportManager
    {
        public void BeginExportSessionForSpecificUserMailbox(string userName, string password, string exportUri, string smtpAddress, List<string> messages)
        {
            BeginExport(userName, password, exportUri, smtpAddress, false, messages);
        }

        public void BeginExportSessionForSpecificUserOnlineArchive(string userName, string password, string exportUri, string smtpAddress, List<string> messages)
        {
            BeginExport(userName, password, exportUri, smtpAddress, true, messages);
        }

        private void BeginExport(string userName, string password, string exportUri, string smtpAddress, bool isArchive, List<string> messages)
        {
            try
            {
                System.Management.Automation.Runspaces.Runspace runspace;
                Common.OpenRunspace(userName, password, "https://outlook.office365.com/powershell-liveid/", out runspace, null, "");
                PowerShell command = PowerShell.Create().AddCommand("New-MailboxExportRequest");
                command.AddParameter("Mailbox", smtpAddress);
                command.AddParameter("FilePath", exportUri);
                if (isArchive)
                {
                    command.AddParameter("IsArchive", true);
                }
                command.Runspace = runspace;
                command.Invoke();
                messages.Add(smtpAddress + ": export started");
            }
            catch (Exception ex)
            {
                messages.Add(smtpAddress + ": " + ex.Message);
            }
        }
    }
}
