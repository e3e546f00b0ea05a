using Microsoft.SharePoint.Client;
using System.Net;


namespace SPOnlineReporter
{
    public class GetSPContext
    {
        /// <summary>
        /// Shared by every caller in the process: the last sign-in, by either overload, decides
        /// which cookies all later contexts send.
        /// </summary>
        static CookieCollection confirmAuthCookies = null;
        static string cookieString = string.Empty;

        #region Authenticated Cookies Support

        /// <summary>
        /// Returns authenticated cookies in network cookie collection format.
        /// This is used to call SharePoint client object model from non SharePoint apps.
        /// Currently this solution is tested on the shrepoint team sites with AD credentials, Office365 tenants with Office365 authentication and forms based authentication.
        /// </summary>
        /// <param name="targetSiteUrl">Url of the target site</param>
        /// <param name="parentWindow">Parent form</param>
        /// <returns>CookieCollection</returns>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl,string loginPageUrl, System.Windows.Forms.Form parentWindow, bool isSecondAttempt)
        {
            using (var webAuth = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                if (parentWindow == null)
                {
                    // With no owner window the sign-in dialog is shown unparented; isSecondAttempt
                    // is passed through unchanged in both branches.
                    confirmAuthCookies = webAuth.Show(isSecondAttempt);
                }
                else
                {
                    confirmAuthCookies = webAuth.Show(parentWindow, isSecondAttempt);
                }
                // Read before the using block ends, since webAuth is disposed right after.
                cookieString = webAuth.CookieString;
            }
            return confirmAuthCookies;
        }

        /// <summary>
        ///  Used to set authentication cookie in webrequest
        /// </summary>
        public static ClientContext GetAuthenticatedContext(string targetSiteUrl)
        {
            // No context can be built until one of the GetAuthenticatedCookies overloads has
            // stored cookies.
            if (confirmAuthCookies == null)
                return null;

            var context = new ClientContext(targetSiteUrl); // TargetURL            

            // enable pre-authentication for our request
            try
            {
                // The handler runs on every request the context sends, so each request gets a
                // fresh container filled from the static field as it stands at that moment, not as
                // it stood when the context was made.
                context.ExecutingWebRequest += (sndr, args) =>
                {
                    args.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                    args.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    // Reads the shared field, not a copy, so a later sign-in changes the cookies
                    // of contexts already handed out.
                    foreach (Cookie c in GetSPContext.confirmAuthCookies)
                    {
                        args.WebRequestExecutor.WebRequest.CookieContainer.Add(c);
                    }
                };
            }
            catch
            {
                if (context != null)
                    context.Dispose();

                throw;
            }

            return context;
        }

        /// <summary>
        /// Builds cookies from a URL instead of showing the login window, and overwrites the same
        /// shared fields as the dialog overload.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {
            using (var webAuth = new ClaimsWebAuth())
            {
                confirmAuthCookies = webAuth.ExtractAuthCookiesFromUrl(url);
                cookieString = webAuth.CookieString;
            }

            return confirmAuthCookies;
        }

        #endregion
    }
}
