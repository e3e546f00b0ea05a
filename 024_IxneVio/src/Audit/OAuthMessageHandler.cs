using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace IxneVio.Audit
{
    /// <summary>
    /// Signs every request to the Office 365 Management Activity API (manage.office.com) with an
    /// Azure AD bearer token of the admin. The token comes from the stored user name and password
    /// when there is one (not with MFA: the password is empty), else from an interactive sign-in.
    /// A token is kept and used again while it is still valid at the time limit the caller gives.
    /// </summary>
    public class OAuthMessageHandler : DelegatingHandler
    {
        private static string Resource { get { return MailSuite.Support.Valuestore.ManagementResourceUrl; } }
        private static AuthenticationResult cachedResult;
        private static readonly object sync = new object();

        private readonly string tenantId;
        private readonly string applicationId;
        private readonly string redirectUrl;
        private readonly string userName;
        private readonly SecureString password;
        private readonly DateTime accessTokenTimeLimit;

        public OAuthMessageHandler(string tenantId, string applicationId, string redirectUrl, string userName, SecureString password, DateTime accessTokenTimeLimit, HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            this.tenantId = tenantId;
            this.applicationId = applicationId;
            this.redirectUrl = redirectUrl;
            this.userName = userName;
            this.password = password;
            this.accessTokenTimeLimit = accessTokenTimeLimit;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            AuthenticationResult result = await GetTokenAsync().ConfigureAwait(false);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private async Task<AuthenticationResult> GetTokenAsync()
        {
            lock (sync)
            {
                if (cachedResult != null && cachedResult.ExpiresOn > accessTokenTimeLimit.ToUniversalTime())
                    return cachedResult;
            }
            AuthenticationContext context = new AuthenticationContext("https://login.microsoftonline.com/" + tenantId);
            AuthenticationResult result;
            if (password != null && password.Length > 0)
                result = await context.AcquireTokenAsync(Resource, applicationId, new UserPasswordCredential(userName, password)).ConfigureAwait(false);
            else
                result = await context.AcquireTokenAsync(Resource, applicationId, new Uri(redirectUrl), new PlatformParameters(PromptBehavior.Auto)).ConfigureAwait(false);
            lock (sync)
            {
                cachedResult = result;
            }
            return result;
        }
    }
}
