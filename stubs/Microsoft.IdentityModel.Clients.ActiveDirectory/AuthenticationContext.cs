// Stand-in for the Azure AD sign-in client (ADAL, Microsoft.IdentityModel.Clients.ActiveDirectory):
// the sign-in service (login.microsoftonline.com) is the local tenant folder (TenantStandIn,
// stubs/README.md). A user name and password sign in an account of users.json (by UserPrincipalName;
// the password isn't kept there, so it isn't checked); any other account is refused with an
// AdalServiceException (invalid_grant), as the service refuses it. An interactive sign-in has no one
// to answer it here and fails at once (AdalException, authentication_ui_failed). The token names the
// account: an unsigned JWT whose claims are the account (upn), the resource (aud), the tenant of the
// authority (tid) and the client (appid), valid for an hour.
using System;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class AuthenticationContext
    {
        private readonly string authority;

        public AuthenticationContext(string authority) : this(authority, true)
        {
        }

        public AuthenticationContext(string authority, bool validateAuthority)
        {
            this.authority = authority;
        }

        /// <summary>Signs in the account of the credential, as the resource's client.</summary>
        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, UserPasswordCredential userCredential)
        {
            return Task.Run(() =>
            {
                JObject user = TenantFolder.Find(TenantFolder.Load("users"), userCredential.UserName, "UserPrincipalName");
                if (user == null)
                    throw new AdalServiceException("invalid_grant", "AADSTS50034: The user account " + userCredential.UserName + " does not exist in the directory. To sign into this application, the account must be added to the directory.");
                DateTimeOffset expiresOn = DateTimeOffset.UtcNow.AddHours(1);
                return new AuthenticationResult(Token(resource, clientId, (string)user["UserPrincipalName"], expiresOn), expiresOn);
            });
        }

        /// <summary>An interactive sign-in: no one can answer its prompt here.</summary>
        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, PlatformParameters parameters)
        {
            return Task.FromException<AuthenticationResult>(new AdalException("authentication_ui_failed",
                "The browser based authentication dialog failed to complete: no one can sign in interactively here (PromptBehavior " + parameters.PromptBehavior + ")."));
        }

        private string Token(string resource, string clientId, string account, DateTimeOffset expiresOn)
        {
            string tenant = new Uri(authority).Segments.Length > 1 ? new Uri(authority).Segments[1].TrimEnd('/') : string.Empty;
            JObject claims = new JObject { ["aud"] = resource, ["tid"] = tenant, ["appid"] = clientId, ["upn"] = account, ["exp"] = expiresOn.ToUnixTimeSeconds() };
            return Encode("{\"typ\":\"JWT\",\"alg\":\"none\"}") + "." + Encode(claims.ToString(Newtonsoft.Json.Formatting.None)) + ".";
        }

        private static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, DateTimeOffset expiresOn)
        {
            AccessToken = accessToken;
            ExpiresOn = expiresOn;
        }

        public string AccessToken { get; private set; }
        public DateTimeOffset ExpiresOn { get; private set; }
    }

    public class UserPasswordCredential
    {
        public UserPasswordCredential(string userName, string password)
        {
            UserName = userName;
        }

        public UserPasswordCredential(string userName, SecureString securePassword)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
    }

    public enum PromptBehavior
    {
        Auto,
        RefreshSession
    }

    public class PlatformParameters
    {
        public PlatformParameters(PromptBehavior promptBehavior)
        {
            PromptBehavior = promptBehavior;
        }

        public PromptBehavior PromptBehavior { get; private set; }
    }

    /// <summary>A sign-in that failed, with the error code.</summary>
    public class AdalException : Exception
    {
        public AdalException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }

    /// <summary>A sign-in that the service refused.</summary>
    public class AdalServiceException : AdalException
    {
        public AdalServiceException(string errorCode, string message) : base(errorCode, message)
        {
        }
    }
}
