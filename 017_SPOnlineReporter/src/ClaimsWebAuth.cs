using System;
using System.Net;
using System.Windows.Forms;

namespace SPOnlineReporter
{
    /// <summary>
    /// The sign-in window for claims-based SharePoint sites: it opens the login page in a browser and, once the
    /// browser is back on the target site, keeps that site's cookies (CookieString, the returned collection).
    /// The cookies of every sign-in stay in one store, from which ExtractAuthCookiesFromUrl reads a site's.
    /// </summary>
    public class ClaimsWebAuth : Form
    {
        private static readonly CookieContainer signedIn = new CookieContainer();
        private readonly WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill };
        private readonly Uri targetSite;
        private readonly string loginPage;

        public string CookieString { get; private set; }

        public ClaimsWebAuth() { }

        public ClaimsWebAuth(string targetSiteUrl, string loginPageUrl)
        {
            targetSite = new Uri(targetSiteUrl);
            loginPage = loginPageUrl;
            Text = targetSiteUrl;
            Width = 800;
            Height = 600;
            Controls.Add(browser);
            browser.DocumentCompleted += (s, e) =>
            {
                if (e.Url.Host != targetSite.Host || browser.Document == null) return;
                CookieString = browser.Document.Cookie ?? string.Empty;
                foreach (string pair in CookieString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = pair.Split(new[] { '=' }, 2);
                    signedIn.Add(new Cookie(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "", "/", targetSite.Host));
                }
                DialogResult = DialogResult.OK;
            };
        }

        public CookieCollection Show(bool isSecondAttempt)
        {
            return Show(null, isSecondAttempt);
        }

        public CookieCollection Show(IWin32Window owner, bool isSecondAttempt)
        {
            browser.Navigate(string.IsNullOrEmpty(loginPage) ? targetSite.AbsoluteUri : loginPage);
            return ShowDialog(owner) == DialogResult.OK ? signedIn.GetCookies(targetSite) : null;
        }

        public CookieCollection ExtractAuthCookiesFromUrl(string url)
        {
            CookieCollection cookies = signedIn.GetCookies(new Uri(url));
            CookieString = cookies.Count == 0 ? null : signedIn.GetCookieHeader(new Uri(url));
            return cookies;
        }
    }
}
