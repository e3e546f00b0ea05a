/*
 * Archives a departing user's OneDrive content through the SharePoint client object model. It
 * resolves the user's login name with EnsureUser, falling back to a claims-format name, then reads
 * the profile's PersonalUrl via PeopleManager. Only when that URL points at a provisioned site
 * does it open a second context on it. The logon account is made site collection admin if it isn't
 * one already, ManagerOneDriveUserArchive runs on that context, and a right granted here is
 * removed afterwards. Each failure is written to the error log and swallowed, so callers never see
 * an exception.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using Pelvera.Office.Application.Logging;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

namespace DeprovisionTaskRunner
{
    public partial class DeprovisionTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// A null or empty UserDisplayName is replaced by DeprovisionUserEmailAddress, and the task
        /// completes normally even when archiving fails.
        /// </summary>
        public async Task ArchiveOneDriveContent(string UserDisplayName)
        {
            string UserOneDrive = string.Empty;
            bool IsOneDriveProvisioned = false;
            ClientContext cc = null;
            try
            {
                string Url = taskDetails.ArchiveOneDriveURL;
                cc = new ClientContext(Url);

                SecureString passWord = new SecureString();
                // SharePointOnlineCredentials needs a SecureString, so the plain LogonPassword is
                // copied into one character by character.
                Array.ForEach(LogonPassword.ToCharArray(), passWord.AppendChar);
                cc.Credentials = new SharePointOnlineCredentials(LogonUsername, passWord);

                if (string.IsNullOrEmpty(UserDisplayName))
                {
                    UserDisplayName = DeprovisionUserEmailAddress;
                }

                try
                {
                    String RawEmailAddress = DeprovisionUserEmailAddress;
                    string loginName = string.Empty;
                    try
                    {
                        if (string.IsNullOrEmpty(loginName))
                        {
                            // EnsureUser resolves the address to a site user; if this throws,
                            // loginName stays empty and the block below builds it.
                            Microsoft.SharePoint.Client.User sharePointUser = cc.Web.EnsureUser(RawEmailAddress);
                            cc.Load(sharePointUser);
                            cc.ExecuteQuery();
                            loginName = sharePointUser.LoginName;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ArchiveOneDriveContent - not found", ex.Message);
                    }
                    try
                    {
                        if (string.IsNullOrEmpty(loginName))
                        {
                            // Builds the claims-encoded login from the raw address when EnsureUser
                            // gave no login name.
                            loginName = string.Format(@"i:0#.f|membership|{0}", RawEmailAddress);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ArchiveOneDriveContent - login framed", loginName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ArchiveOneDriveContent - login framed", ex.Message);
                    }
                    PersonProperties personProperties = new PeopleManager(cc).GetPropertiesFor(loginName);
                    cc.Load(personProperties, userName => userName.Email, userName => userName.DisplayName, userName => userName.PersonalUrl);
                    // Loads only Email, DisplayName and PersonalUrl, through the retry helper with
                    // arguments 5 and 500.
                    MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(cc, 5, 500, "Deprovision-ArchiveOneDriveContent");
                    UserOneDrive = personProperties.PersonalUrl;

                    // A PersonalUrl containing person.aspx, compared in lower case, marks the
                    // OneDrive as not provisioned, so nothing is archived.
                    if (UserOneDrive.ToLower().Contains("person.aspx"))
                    {
                        IsOneDriveProvisioned = false;
                    }
                    else
                    {
                        IsOneDriveProvisioned = true;
                    }

                    if (IsOneDriveProvisioned)
                    {
                        ClientContext ccOneDrive = null;
                        bool isSiteAdmin = false;

                        try
                        {
                            ccOneDrive = await MailSuite.Support.Common.GetClientContext(0, UserOneDrive, LogonUsername, LogonPassword, 1);
                            Microsoft.SharePoint.Client.User checkAdmin = ccOneDrive.Web.EnsureUser(LogonUsername);
                            ccOneDrive.Load(checkAdmin, u => u.IsSiteAdmin);
                            MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(ccOneDrive, 5, 500, "Deprovision-ArchiveOneDriveContent1");
                            ccOneDrive.ExecuteQuery();
                            // Records whether the logon account already administers this OneDrive,
                            // so admin is granted only when needed and removed only in that case.
                            if (checkAdmin.IsSiteAdmin)
                            {
                                isSiteAdmin = true;
                            }
                            else
                            {
                                isSiteAdmin = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On any failure in this block isSiteAdmin keeps its false value,
                            // which leads to admin being granted below.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GrantAccesstoAdmintoUsersOnedrive", ex.Message);
                        }

                        if (!isSiteAdmin)
                        {
                            // Grants admin through the original context cc so the archive step can
                            // work on the OneDrive.
                            SiteCollectionAdmin(UserOneDrive, true, LogonUsername, cc);
                        }
                        try
                        {
                            ManagerOneDriveUserArchive(ccOneDrive, UserDisplayName);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GrantAccesstoAdmintoUsersOnedrive", ex.Message);
                        }

                        // Admin is revoked only when the login name doesn't contain the logon
                        // username and the right was granted in this call; otherwise it is left in
                        // place.
                        if (!loginName.ToLower().Contains(LogonUsername.ToLower()))
                        {
                            if (!isSiteAdmin)
                            {
                                SiteCollectionAdmin(UserOneDrive, false, LogonUsername, cc);
                            }
                        }
                        ccOneDrive = null;
                    }
                    loginName = null;
                    UserOneDrive = null;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GrantAccesstoAdmintoUsersOnedrive", ex.Message);
                }
                cc = null;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GrantAccesstoAdmintoUsersOnedrive", ex.Message);
            }
        }
    }
}
