/*
 * Keeps static state shared by every scheduler form instance, plus a nested handler for client
 * web-request events. Before each request goes out, the handler swaps in a new cookie container
 * filled from its collection and gives the proxy the default network credentials.
 */
using System.Windows.Forms;
using System.Net;
using Microsoft.SharePoint.Client;
using cmbx = System.Windows.Forms.ComboBox;
using System.Data.SQLite;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace IxneVio
{
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        #region Declaration
        static string tableName = string.Empty;
        static bool isEditMode = false;
        /// <summary>
        /// Variable to hold the authentication cookie
        /// </summary>
        static CookieCollection _authCookie = null;
        /// <summary>
        /// Variable to hold auth cookie
        /// </summary>
        static string _cookieString = string.Empty;
        #endregion Declaration

        #region Events

        void ResetCursor()
        {
            this.Cursor = Cursors.Default;
        }
        #endregion Events

        /// <summary>
        /// Attaches the held cookies to each outgoing client request.
        /// </summary>
        private sealed class CookieRequestHandler
        {
            /// <summary>
            /// Must be assigned before the first request runs, because a null collection makes the
            /// loop below throw.
            /// </summary>
            public CookieCollection coll;

            internal void OnExecutingWebRequest(object sender, WebRequestEventArgs e)
            {
                // A new container per request means it carries only the held cookies.
                e.WebRequestExecutor.WebRequest.CookieContainer = new CookieContainer();
                e.WebRequestExecutor.WebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                foreach (Cookie cookie in coll)
                {
                    // Each cookie needs a domain, or the add throws.
                    e.WebRequestExecutor.WebRequest.CookieContainer.Add(cookie);
                }
            }
        }
    }
}
