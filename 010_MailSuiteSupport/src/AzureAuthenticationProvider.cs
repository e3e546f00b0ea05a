/*
 * Attaches a bearer token to each outgoing Graph HTTP request by implementing
 * IAuthenticationProvider. All settings come from the static Valuestore. When Valuestore.UseMFA is
 * false, an ADAL authentication context for the configured tenant tries a username and password
 * grant first. It then tries an interactive Auto prompt and finally a RefreshSession prompt, each
 * only when the earlier attempt left no token. Otherwise MsalAuthHelper supplies the token for
 * mail and calendar scopes plus an activity feed scope, optionally backed by a per-tenant cache
 * file. Errors are written to the error log instead of being thrown to the caller.
 */
using Microsoft.Graph;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AppAuthentication = MsalAuthentication.MsalAuthHelper;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace MailSuite.Support
{
    /// <summary>
    /// Used this class , to authenticate for o365 services through provided service credentials
    /// </summary>

    public class AzureAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Authenticate send of http request
        /// </summary>
        /// <param name="request">Request of http</param>
        /// <returns>Authenticated the http request.</returns>
        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            // Any exception escaping either branch is caught below, so the request then proceeds
            // without an Authorization header.
            try
            {
                string AceessToken = string.Empty;
                if (!Valuestore.UseMFA)
                {
                    var autheticationContext = new Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext(string.Format("https://login.microsoftonline.com/{0}", Valuestore.TenantId));

                    AuthenticationResult Result = null;
                    // A failed password grant is logged but not rethrown, leaving Result null so
                    // that the prompted attempts below run.
                    try
                    {
                        Result = autheticationContext.AcquireTokenAsync(Valuestore.AzureResourceUrl, Valuestore.ApplicationId, new UserPasswordCredential(Valuestore.UserName, Valuestore.Password)).Result;
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - userloginfails", ex.Message);
                        ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - userloginfails", ex.InnerException != null ? ex.InnerException.Message : "");
                    }

                    try
                    {
                        // The Auto prompt is attempted only when the password grant produced no
                        // token.
                        if (Result == null || string.IsNullOrEmpty((Result.AccessToken)))
                        {
                            Result = autheticationContext.AcquireTokenAsync(Valuestore.AzureResourceUrl, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl),
                                new PlatformParameters(PromptBehavior.Auto)).Result;
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - autofails", ex.Message);
                        ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - autofails", ex.InnerException != null ? ex.InnerException.Message : "");
                    }

                    // This last attempt has no try of its own, so if it throws, the outer catch
                    // logs it and no header is added.
                    if (Result == null || string.IsNullOrEmpty((Result.AccessToken)))
                    {
                        Result = autheticationContext.AcquireTokenAsync(Valuestore.AzureResourceUrl, Valuestore.ApplicationId, new Uri(Valuestore.RedirectUrl),
                                new PlatformParameters(PromptBehavior.RefreshSession)).Result;
                    }

                    if (Result != null)
                    {
                        AceessToken = Result.AccessToken;
                    }
                }
                else
                {
                    // The delegated Graph permissions are requested together, while the Management
                    // resource's ActivityFeed.Read scope is passed separately as the second
                    // argument of AuthenticateAsync.
                    string[] scopes = new string[] { "mail.send","Calendars.Read","Calendars.ReadWrite", "mail.read" };
                    string[] externalscope= new string[] { Valuestore.ManagementResourceUrl + "/ActivityFeed.Read" };
                    string CacheFilePath = string.Empty;
                    // With no usable cache folder the path stays empty and it is passed to
                    // MsalAuthHelper.Create as it is.
                    if (Common.CheckTokenCachepath())
                    {
                        // For example, a TokenCachePath of C:\Tokens and a TenantName of tenantA
                        // give C:\Tokens\tenantA.cache.
                        CacheFilePath = Valuestore.TokenCachePath + "\\" + Valuestore.TenantName + ".cache";
                    }                    
                    var AuthToken = await MsalAuthentication.MsalAuthHelper.Create(Valuestore.ApplicationId, CacheFilePath).AuthenticateAsync(scopes, externalscope);
                    AceessToken = AuthToken.AccessToken;
                }               
                 request.Headers.Add("Authorization", "Bearer " + AceessToken);
            }
            catch (Exception ex)
            {
                // This uses the same log label as the password grant failure, so entries from the
                // two catches look alike in the log.
                ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - userloginfails", ex.Message);
                ActiveErrorLogWriter.WriteToLog("Common", "Authenticaterequestasync - userloginfails", ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }
    }
}
