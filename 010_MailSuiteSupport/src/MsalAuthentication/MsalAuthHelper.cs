using Microsoft.Identity.Client;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace MsalAuthentication
{
    /// <summary>
    /// Class providing a convenient shim over the MSAL PublicClientApplication object.
    /// </summary>
    internal class MsalAuthHelper
    {
        /// <summary>
        /// Serializes the before and after cache callbacks so one callback never reads the cache
        /// file while another is writing it.
        /// </summary>
        private readonly object cacheLock = new object();

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="clientApp">Client application object to use for authentication</param>
        /// <param name="clientId">Client ID (the guid obtained from the Entra dashboard when the application is registered)</param>
        /// <param name="cacheFilePath">File path and name where the auth cache would be written</param>
        private MsalAuthHelper(IPublicClientApplication clientApp, string clientId, string cacheFilePath)
        {
            ClientApp = clientApp;
            ClientID = clientId;
            CacheFilePath = cacheFilePath;
            // The callbacks must be attached here, before any token call, so the first silent
            // attempt can already load the cache from disk.
            TokenCache = clientApp.UserTokenCache;
            TokenCache.SetBeforeAccess(BeforeAccessNotification);
            TokenCache.SetAfterAccess(AfterAccessNotification);
        }

        /// <summary>
        /// Client ID (the guid obtained from the Entra dashboard when the application is registered)
        /// </summary>
        internal string ClientID { get; }

        /// <summary>
        /// Token cache interface
        /// </summary>
        internal ITokenCache TokenCache { get; }

        /// <summary>
        /// File path used for the cache
        /// </summary>
        internal string CacheFilePath { get; }

        /// <summary>
        /// Returns the Authentication Result
        /// </summary>
        internal AuthenticationResult AuthResult { get; }

        /// <summary>
        /// Client app
        /// </summary>
        internal IPublicClientApplication ClientApp { get; }

        /// <summary>
        /// Public object allowing the caller application to specify the parent window
        /// Use this if your application is a WinForms application.
        /// If you do not specify the parent window, the authentication window that pops up
        /// will not be in focus.
        /// </summary>
        public static Form ParentWindow { get; set; }

        /// <summary>
        /// Public object allowing the caller application to specify the parent window
        /// Use this if your application is a WPF application.
        /// If you do not specify the parent window, the authentication window that pops up
        /// will not be in focus.
        /// </summary>
        public static Window ParentWindowXaml { get; set; }

        /// <summary>
        /// Function called by the token cache to deserialize the cache.
        /// Replace this with your own implementation if you would like to use something other than the default file based
        /// implementation.
        /// </summary>
        /// <param name="args">Token cache notification arguments</param>
        private void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            // The file is protected with DPAPI under CurrentUser, so only the same Windows user
            // can unprotect it; for any other user, Unprotect throws.
            lock (cacheLock)
            {
                // let's see if the file exists.
                byte[] fileBytes = File.Exists(CacheFilePath)
                    ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
                    : null;

                // Deserializing will deserialize the file bytes sent to it. If empty, the token cache
                // will be effectively cleared.
                args.TokenCache.DeserializeMsalV3(fileBytes);
            }
        }

        /// <summary>
        /// Function called by the token cache to serialize the cache.
        /// Replace this with your own implementation if you would like to use something other than the default file based
        /// implementation.
        /// </summary>
        /// <param name="args">Token cache notification arguments</param>
        private void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // The file is written only when MSAL reports a change, so plain reads of the cache
            // cost no disk write.
            if (args.HasStateChanged)
            {
                lock (cacheLock)
                {
                    // The whole serialized cache is protected again and overwrites the file; what
                    // is written must use the same scope that BeforeAccessNotification unprotects
                    // with.
                    File.WriteAllBytes(
                        CacheFilePath,
                        ProtectedData.Protect(
                            args.TokenCache.SerializeMsalV3(),
                            null,
                            DataProtectionScope.CurrentUser));
                }
            }
        }

        /// <summary>
        /// Factory method that creates an instance of the authentication helper.
        /// </summary>
        /// <param name="clientId">Client ID (the guid obtained from the Entra dashboard when the application is registered)</param>
        /// <param name="cacheFilePath">File path for the cache file</param>
        public static MsalAuthHelper Create(string clientId, string cacheFilePath)
        {
            // The "organizations" authority limits sign-in to work or school accounts in the
            // public cloud.
            return new MsalAuthHelper(
                PublicClientApplicationBuilder
                    .Create(clientId)
                    .WithAuthority(AzureCloudInstance.AzurePublic, "organizations")
                    .Build(),
                clientId,
                cacheFilePath);
        }

        /// <summary>
        /// Authenticates the user either interactively or non-interactively (if there is a valid cached token).
        /// </summary>
        /// <param name="scopes">Scopes to be requested</param>
        /// <param name="extraScopes">(Additional) scopes to be consented to</param>
        /// <returns></returns>
        public async Task<AuthenticationResult> AuthenticateAsync(string[] scopes, string[] extraScopes)
        {
            AuthenticationResult authResult = null;
            // With an empty cache, firstAccount is null, the silent call raises
            // MsalUiRequiredException, and the flow falls through to the interactive prompt.
            var accounts = await ClientApp.GetAccountsAsync();
            var firstAccount = accounts.FirstOrDefault();

            try
            {
                authResult = await ClientApp.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                try
                {
                    // The interactive call asks only for scopes; extraScopes are consented in the
                    // same prompt, so one sign-in covers both sets.
                    var res = ClientApp.AcquireTokenInteractive(scopes)
                        .WithAccount(accounts.FirstOrDefault())
                        .WithPrompt(Prompt.SelectAccount)
                        .WithExtraScopesToConsent(extraScopes);

                    // The WPF parent is checked before the WinForms parent, so it wins when both
                    // are set; with neither set, MSAL opens the prompt without an owner window.
                    if (ParentWindowXaml != null)
                    {
                        res = res.WithParentActivityOrWindow(new WindowInteropHelper(ParentWindowXaml).Handle);
                    }
                    else if (ParentWindow != null)
                    {
                        res = res.WithParentActivityOrWindow(ParentWindow.Handle);
                    }

                    authResult = await res.ExecuteAsync();
                }
                catch (MsalException)
                {
                    // Acquiring a token interactively failed
                }
            }
            catch (Exception)
            {
                // An unknown error happened
            }

            // Null whenever both the silent and the interactive attempts fail, including a
            // cancelled prompt, so callers must check for null.
            return authResult;
        }
    }
}
