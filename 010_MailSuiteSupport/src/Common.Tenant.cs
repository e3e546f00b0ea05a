using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Graph;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace MailSuite.Support
{
    /// <summary>
    /// The connections to the tenant: Exchange Online remote PowerShell, SharePoint Online (CSOM),
    /// Microsoft Graph and the Azure AD Graph, and the tokens they use.
    /// </summary>
    public static partial class Common
    {
        private const string ExchangeShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";

        public static SecureString ToSecureString(string Value)
        {
            SecureString secure = new SecureString();
            foreach (char c in Value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        #region Exchange Online remote PowerShell

        /// <summary>
        /// Opens a remote PowerShell runspace on the Exchange Online endpoint Url with basic
        /// authentication; the caller's connection info is used when it gives one. On failure the
        /// runspace is left closed (or null) and the error is logged.
        /// </summary>
        public static void OpenRunspace(string UserName, string Password, string Url, out Runspace runspace, WSManConnectionInfo connectionInfo, string Option = "")
        {
            runspace = null;
            try
            {
                if (connectionInfo == null)
                {
                    connectionInfo = new WSManConnectionInfo(new Uri(Url), ExchangeShellUri, new PSCredential(UserName, ToSecureString(Password)));
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    connectionInfo.MaximumConnectionRedirectionCount = 5;
                }
                runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                runspace.Open();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "OpenRunspace-" + Option, ex.Message);
            }
        }

        /// <summary>
        /// Connects to Exchange Online with modern (multi-factor) authentication: a local runspace
        /// in which Connect-ExchangeOnline signs the user in. On failure the message is returned in
        /// Message and false.
        /// </summary>
        public static bool ConnectToMFA(ref string Message, out Runspace runspace, string Option = "")
        {
            runspace = null;
            try
            {
                runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                using (PowerShell shell = PowerShell.Create())
                {
                    shell.Runspace = runspace;
                    shell.AddCommand("Connect-ExchangeOnline");
                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                    {
                        shell.AddParameter("UserPrincipalName", Valuestore.UserName);
                    }
                    shell.Invoke();
                    if (shell.HadErrors)
                    {
                        Message = shell.Streams.Error[0].ToString();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ConnectToMFA-" + Option, ex.Message);
                return false;
            }
        }

        /// <summary>Whether a stored profile (credential) exists for the user.</summary>
        public static bool CheckNetworkCredential(string UserName)
        {
            return !string.IsNullOrEmpty(UserName) && ProfileManagerBase.IsProfileExist(UserName);
        }

        #endregion

        #region SharePoint Online

        /// <summary>
        /// A client context on the site: AuthenticationType 0 signs in with the user name and
        /// password, any other value with a bearer token of the signed-in user.
        /// </summary>
        public static Task<ClientContext> GetClientContext(int AuthenticationType, string SiteUrl, string UserName, string Password, int Option = 0)
        {
            return Task.Run(() =>
            {
                ClientContext context = new ClientContext(SiteUrl);
                if (AuthenticationType == 0 || Valuestore.UseMFA == false)
                {
                    context.Credentials = new SharePointOnlineCredentials(UserName, ToSecureString(Password));
                }
                else
                {
                    string token = GetAuthResult();
                    context.ExecutingWebRequest += (sender, e) => e.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + token;
                }
                return context;
            });
        }

        /// <summary>The tenant name of a SharePoint site (contoso for https://contoso.sharepoint.com), else of the user's domain.</summary>
        public static string GetTenantEnumForReporter(string SiteUrl, string UserName)
        {
            Uri uri;
            if (Uri.TryCreate(SiteUrl, UriKind.Absolute, out uri))
            {
                return uri.Host.Split('.')[0].Replace("-admin", "").Replace("-my", "");
            }
            int at = (UserName ?? string.Empty).IndexOf('@');
            return at >= 0 ? UserName.Substring(at + 1).Split('.')[0] : string.Empty;
        }

        /// <summary>
        /// Runs the pending queries, retrying a throttled request (HTTP 429 or 503) up to
        /// RetryCount times, each wait one DelayMilliseconds longer than the last.
        /// </summary>
        public static void ExecuteQueryWithIncrementalRetry(this ClientContext context, int RetryCount, int DelayMilliseconds, string ProcedureName)
        {
            int attempts = 0;
            int backoff = DelayMilliseconds;
            while (true)
            {
                try
                {
                    context.ExecuteQuery();
                    return;
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response == null || ((int)response.StatusCode != 429 && (int)response.StatusCode != 503) || attempts >= RetryCount)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ExecuteQueryWithIncrementalRetry-" + ProcedureName, ex.Message);
                        throw;
                    }
                    attempts++;
                    Thread.Sleep(backoff);
                    backoff += DelayMilliseconds;
                }
            }
        }

        public static Task ExecuteQueryWithIncrementalRetryAsync(this ClientContext context, int RetryCount, int DelayMilliseconds, string ProcedureName)
        {
            return Task.Run(() => ExecuteQueryWithIncrementalRetry(context, RetryCount, DelayMilliseconds, ProcedureName));
        }

        #endregion

        #region Microsoft Graph and Azure AD Graph

        /// <summary>Whether the token cache folder is set and there (it is created when missing).</summary>
        public static bool CheckTokenCachepath()
        {
            try
            {
                if (string.IsNullOrEmpty(Valuestore.TokenCachePath))
                {
                    return false;
                }
                System.IO.Directory.CreateDirectory(Valuestore.TokenCachePath);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "CheckTokenCachepath", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A Graph access token for the signed-in user (the user name and password of the session),
        /// kept in Valuestore until it expires; empty when sign-in fails.
        /// </summary>
        public static string GetAuthResult()
        {
            return GetToken(Valuestore.AzureResourceUrl);
        }

        private static string GetToken(string Resource)
        {
            try
            {
                if (Resource == Valuestore.AzureResourceUrl && !string.IsNullOrEmpty(Valuestore.AzureAccessToken) && Valuestore.AccessTokenExpiresOn > DateTimeOffset.Now.AddMinutes(5))
                {
                    return Valuestore.AzureAccessToken;
                }
                AuthenticationContext context = new AuthenticationContext(string.Format("https://login.microsoftonline.com/{0}", Valuestore.TenantId));
                AuthenticationResult result = context.AcquireTokenAsync(Resource, Valuestore.ApplicationId, new UserPasswordCredential(Valuestore.UserName, Valuestore.Password)).Result;
                if (Resource == Valuestore.AzureResourceUrl)
                {
                    Valuestore.AzureAuthResult = result;
                    Valuestore.AzureAccessToken = result.AccessToken;
                    Valuestore.AccessTokenExpiresOn = result.ExpiresOn;
                }
                return result.AccessToken;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetAuthResult", ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                return string.Empty;
            }
        }

        /// <summary>An EWS access token for the scope, from the user's token cache or a sign-in; empty when it fails.</summary>
        public static async Task<string> GetAccessTokenforEWS(string Scope)
        {
            try
            {
                if (!string.IsNullOrEmpty(Valuestore.EWSAccessToken) && Valuestore.EWSScope == Scope && Valuestore.EWSExpiresOn > DateTimeOffset.Now.AddMinutes(5))
                {
                    return Valuestore.EWSAccessToken;
                }
                string cacheFile = CheckTokenCachepath() ? Valuestore.TokenCachePath + "\\" + Valuestore.TenantName + ".cache" : string.Empty;
                Microsoft.Identity.Client.AuthenticationResult result = await MsalAuthentication.MsalAuthHelper.Create(Valuestore.ApplicationId, cacheFile).AuthenticateAsync(new[] { Scope }, new string[0]);
                if (result == null)
                {
                    return string.Empty;
                }
                Valuestore.EWSAccessToken = result.AccessToken;
                Valuestore.EWSExpiresOn = result.ExpiresOn;
                Valuestore.EWSScope = Scope;
                return result.AccessToken;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetAccessTokenforEWS", ex.Message);
                return string.Empty;
            }
        }

        /// <summary>A Graph client of the application registration, authenticated per request.</summary>
        public static GraphServiceClient GetActiveDirectoryClientAsApplication(string TenantId, string ApplicationId)
        {
            Valuestore.TenantId = TenantId;
            Valuestore.ApplicationId = ApplicationId;
            return new GraphServiceClient(new AzureAuthenticationProvider());
        }

        /// <summary>An Azure AD Graph client of the tenant, authenticated with the session's token.</summary>
        public static ActiveDirectoryClient GetActiveDirectoryClient()
        {
            Uri service = new Uri(Valuestore.AzureResourceClientUrl + "/" + Valuestore.TenantId);
            return new ActiveDirectoryClient(service, () => Task.FromResult(GetToken(Valuestore.AzureResourceClientUrl)));
        }

        #endregion
    }
}
