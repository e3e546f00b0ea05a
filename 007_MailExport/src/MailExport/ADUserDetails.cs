/*
 * Lists the mailboxes of an Exchange Online tenant over remote PowerShell and keeps each one's
 * display name and primary SMTP address in an ADUserDetails object. EnumerateOnlineRecipients
 * picks a runspace according to Valuestore.UseMFA. Without MFA it opens one through
 * Common.OpenRunspace and closes it afterwards. With MFA it reuses or recreates the runspace
 * cached in Valuestore.RegularRunspace and leaves it open for later calls. It then runs
 * Get-Mailbox and builds one object per result, logging every failure instead of throwing it.
 */
namespace MailExport
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Security;
    using static Pelvera.Office.Application.Logging.ErrorLog;
    using System.Net.NetworkInformation;
    using System.Net.Mail;
    using System.Security.Principal;
    using MailSuite.Support;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using Pelvera.Office.Application.Text;

    /// <summary>
    /// To enumerate the mailboxes available online.
    /// </summary>
    public class ADUserDetails
    {
        /// <summary>
        /// Store the name of the user 
        /// </summary>
        public string _name = string.Empty;

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        public string Name
        {
            // Returns _name, which EnumerateOnlineRecipients fills from DisplayName. A freshly
            // created instance gives an empty string, not null.
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Store the email of the user.
        /// </summary>
        public string _email = string.Empty;

        /// <summary>
        /// Gets the email address of the user.
        /// </summary>
        public string Email
        {
            // Returns _email, which EnumerateOnlineRecipients fills from PrimarySmtpAddress. It is
            // an empty string until then.
            get
            {
                return _email;
            }
        }

        /// <summary>
        /// Store the department of the user.
        /// </summary>
        private string _department = string.Empty;
        /// <summary>
        /// Gets the department.
        /// </summary>
        public string Department
        {
            // Nothing in this class assigns _department after its initializer, so objects built by
            // EnumerateOnlineRecipients return an empty string here.
            get
            {
                return _department;
            }
        }

        /// <summary>
        /// Store the description of the user 
        /// </summary>
        private string _description = string.Empty;
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            // Like Department, this is never assigned in the class and returns an empty string.
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Store the homeserver of the user 
        /// </summary>
        private string _homeserver = string.Empty;
        /// <summary>
        /// Gets the home server.
        /// </summary>
        public string HomeServer
        {
            // Like Department, this is never assigned in the class and returns an empty string.
            get
            {
                return _homeserver;
            }
        }

        /// <summary>
        /// Enumerates the Exchange Online recipients.
        /// </summary>
        public List<ADUserDetails> EnumerateOnlineRecipients(SecureString securePassword, string UserName)
        {
            // Created before any connection work, so the method can return it even when every
            // later step fails.
            List<ADUserDetails> Users = new List<ADUserDetails>();
            try
            {
                // Built from the parameters. It reaches the session only through connectionInfo,
                // while the non-MFA path also passes Valuestore's user name, password and URL to
                // Common.OpenRunspace.
                PSCredential credential = new PSCredential(UserName, securePassword);
                // Targets the Exchange Online remote PowerShell endpoint with the
                // Microsoft.Exchange configuration. Only the non-MFA branch hands this object on.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                // Declared outside the inner try so that its finally block can reach and release
                // both objects.
                PowerShell PwrShell = null;
                Runspace Runspace = null;


                // Without MFA each call gets a fresh runspace that the finally block closes. With
                // MFA the runspace lives on in Valuestore.RegularRunspace across calls.
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out Runspace, connectionInfo);

                    // Opened here only if it comes back Closed; a runspace in any other state is
                    // used as returned.
                    if (Runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        Runspace.Open();
                    }
                }
                else
                {
                    string PowershellURL = string.Empty;
                    // First MFA call: there is no cached runspace, so the method connects and
                    // caches it for later calls.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref PowershellURL, out Runspace);
                        Valuestore.RegularRunspace = Runspace;
                    }
                    else
                    {
                        Runspace = Valuestore.RegularRunspace;
                        // A cached runspace that has been closed is replaced by a new connection
                        // and the cache is updated; any other state is reused as is.
                        if (Runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref PowershellURL, out Runspace);
                            Valuestore.RegularRunspace = Runspace;
                        }
                    }


                }
                try
                {
                    PwrShell = PowerShell.Create();
                    // With an unlimited result size, Invoke returns every mailbox at once as an
                    // in-memory collection, so memory use grows with the size of the tenant.
                    PwrShell = PwrShell.AddCommand("Get-Mailbox");
                    PwrShell.AddParameter("-ResultSize", "unlimited");
                    // Binds the command to the runspace chosen above, so Get-Mailbox runs in that
                    // Exchange session.
                    PwrShell.Runspace = Runspace;

                    foreach (PSObject pS in PwrShell.Invoke())
                    {
                        ADUserDetails user = new ADUserDetails();
                        // If a result lacks a DisplayName or PrimarySmtpAddress value, the lookup
                        // or ToString throws, the loop stops, and the catch below leaves only the
                        // users added so far.
                        user._name = pS.Properties["DisplayName"].Value.ToString();
                        user._email = pS.Properties["PrimarySmtpAddress"].Value.ToString();

                        Users.Add(user);
                    }

                }
                catch (Exception Ex)
                {
                    // Logging here instead of rethrowing lets the finally block still release the
                    // PowerShell object and, without MFA, the runspace.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", Ex.Message);
                }
                finally
                {
                    try
                    {
                        // Only the non-MFA runspace is closed; the MFA one stays open in
                        // Valuestore.RegularRunspace for the next call.
                        if (!Valuestore.UseMFA)
                        {
                            Runspace.Close();
                            Runspace.Dispose();
                            Runspace = null;
                        }
                        PwrShell.Dispose();
                        PwrShell = null;
                        credential = null;
                    }
                    catch (Exception Ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", Ex.Message);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Catches failures while setting up the connection, such as from OpenRunspace or
                // ConnectToMFA; these are logged and the empty list is returned.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ActiveDirectoryDetail", "EnumerateRecipients", Ex.Message);
            }
            // Never null: the list is empty when the connection or the command fails, and partial
            // when reading a result fails midway.
            return Users;
        }

        /// <summary>
        /// Check the proxy connectivity.
        /// </summary>
        /// <returns></returns>
        private static bool IsProxyConnected()
        {
            // True only when the system default proxy reports a non-empty address URI.
            bool retValue = false;
            try
            {
                // When no proxy is configured, Address can be null and reading AbsoluteUri then
                // throws; the catch turns that into false.
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    retValue = true;
                }
                else
                {
                    retValue = false;
                }
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }
    }
}
