// Stand-in for the SharePoint Online client object model (CSOM, Microsoft.SharePoint.Client): the context,
// Load/ExecuteQuery, credentials and the request event. SharePoint Online can't be had here, so a context
// works on the sites of the local tenant folder (sites.json and sites/<host>/<path> for file content, see
// stubs/README.md): ExecuteQuery reads the folder afresh, applies the writes queued since the last call,
// writes the folder back when something changed, and fills the loaded collections. A site URL that isn't
// in the folder fails as the service does, with a WebException (404).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<ClientObject> loaded = new List<ClientObject>();
        private readonly List<Func<JArray, bool>> writes = new List<Func<JArray, bool>>();
        private JArray sites;

        public ClientRuntimeContext(string webFullUrl)
        {
            if (webFullUrl == null) throw new ArgumentNullException(nameof(webFullUrl));
            Url = webFullUrl.TrimEnd('/');
        }

        public string Url { get; private set; }
        public ICredentials Credentials { get; set; }
        public int RequestTimeout { get; set; } = 180000;
        public string ApplicationName { get; set; }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>The sites of the tenant folder as last read (by the first use or the last ExecuteQuery).</summary>
        internal JArray Sites
        {
            get { return sites ?? (sites = TenantFolder.Load("sites")); }
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null) throw new ArgumentNullException(nameof(clientObject));
            if (!loaded.Contains(clientObject)) loaded.Add(clientObject);
        }

        /// <summary>Queues a change of the tenant folder's sites; it returns whether it changed something. Runs at ExecuteQuery.</summary>
        internal void Queue(Func<JArray, bool> write)
        {
            writes.Add(write);
        }

        public virtual void ExecuteQuery()
        {
            EventHandler<WebRequestEventArgs> handler = ExecutingWebRequest;
            if (handler != null)
                handler(this, new WebRequestEventArgs(new WebRequestExecutor(Url)));
            List<Func<JArray, bool>> pending = new List<Func<JArray, bool>>(writes);
            List<ClientObject> toFill = new List<ClientObject>(loaded);
            writes.Clear();
            loaded.Clear();
            sites = TenantFolder.Load("sites");
            if (!SiteStore.IsAdminUrl(Url))
                SiteStore.WebOf(sites, Url);
            bool changed = false;
            foreach (Func<JArray, bool> write in pending)
                changed |= write(sites);
            if (changed) TenantFolder.Save("sites", sites);
            foreach (ClientObject o in toFill)
                o.Fill();
        }

        public Task ExecuteQueryAsync()
        {
            return Task.Run(() => ExecuteQuery());
        }

        public void Dispose()
        {
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Web web;
        private Site site;

        public ClientContext(string webFullUrl) : base(webFullUrl) { }
        public ClientContext(Uri webFullUrl) : base(webFullUrl.AbsoluteUri) { }

        public Web Web
        {
            get { return web ?? (web = WebAt(Url)); }
        }

        /// <summary>The web that holds the URL, with the web above it as the parent it inherits role assignments from.</summary>
        private Web WebAt(string url)
        {
            return new Web(this, () => SiteStore.WebOf(Sites, url), () =>
            {
                JObject site = SiteStore.SiteOf(Sites, url), parent = null;
                for (JObject w = site; w != null; )
                {
                    JObject sub = SiteStore.Children(w, "Webs").FirstOrDefault(x => SiteStore.Under(url, (string)x["Url"]));
                    if (sub == null) break;
                    parent = w;
                    w = sub;
                }
                return parent == null ? null : WebAt((string)parent["Url"]);
            });
        }

        public Site Site
        {
            get { return site ?? (site = new Site(this, () => SiteStore.SiteOf(Sites, Url))); }
        }
    }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(WebRequestExecutor executor) { WebRequestExecutor = executor; }
        public WebRequestExecutor WebRequestExecutor { get; private set; }
    }

    /// <summary>The request ExecuteQuery would send; callers set cookies, headers and proxy credentials on it. It is never sent.</summary>
    public class WebRequestExecutor
    {
        internal WebRequestExecutor(string url)
        {
            WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery");
            if (WebRequest.Proxy == null) WebRequest.Proxy = new WebProxy();
        }

        public HttpWebRequest WebRequest { get; private set; }
        public WebHeaderCollection RequestHeaders { get { return WebRequest.Headers; } }
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, System.Security.SecureString password)
        {
            UserName = username;
            Password = password;
        }

        public string UserName { get; private set; }
        internal System.Security.SecureString Password { get; private set; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(UserName, Password);
        }
    }

    /// <summary>An error the service reports for a request (an object that isn't there, a user that can't be resolved, …).</summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
        public string ServerErrorTypeName { get; internal set; } = "Microsoft.SharePoint.Client.ServerException";
        public int ServerErrorCode { get; internal set; } = -2146232832;
    }

    /// <summary>The sites of the tenant folder: site collections with their webs (sub sites), users, groups, role definitions, lists and items.</summary>
    internal static class SiteStore
    {
        public static string Norm(string url)
        {
            if (url == null) return "";
            int q = url.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) url = url.Substring(0, q);
            return Uri.UnescapeDataString(url).TrimEnd('/').ToLowerInvariant();
        }

        public static bool IsAdminUrl(string url)
        {
            Uri u;
            return Uri.TryCreate(url, UriKind.Absolute, out u) && u.Host.ToLowerInvariant().Contains("-admin.");
        }

        public static bool Under(string url, string baseUrl)
        {
            string a = Norm(url), b = Norm(baseUrl);
            return a == b || a.StartsWith(b + "/", StringComparison.Ordinal);
        }

        public static WebException NotFound(string url)
        {
            return new WebException("The remote server returned an error: (404) Not Found.", null, WebExceptionStatus.ProtocolError, null);
        }

        /// <summary>The site collection that holds the URL (the longest site URL it starts with).</summary>
        public static JObject FindSite(JArray sites, string url)
        {
            JObject best = null;
            foreach (JObject s in sites)
                if (Under(url, (string)s["Url"]) && (best == null || ((string)s["Url"]).Length > ((string)best["Url"]).Length))
                    best = s;
            return best;
        }

        public static JObject SiteOf(JArray sites, string url)
        {
            JObject s = FindSite(sites, url);
            if (s == null) throw NotFound(url);
            return s;
        }

        /// <summary>The web (the site collection's root web or one of its sub sites, "Webs") that holds the URL.</summary>
        public static JObject WebOf(JArray sites, string url)
        {
            JObject web = SiteOf(sites, url);
            for (bool deeper = true; deeper; )
            {
                deeper = false;
                foreach (JObject sub in Children(web, "Webs"))
                    if (Under(url, (string)sub["Url"])) { web = sub; deeper = true; break; }
            }
            return web;
        }

        public static IEnumerable<JObject> Children(JObject node, string key)
        {
            JArray a = node[key] as JArray;
            return a == null ? Enumerable.Empty<JObject>() : a.OfType<JObject>();
        }

        public static JArray Array(JObject node, string key)
        {
            JArray a = node[key] as JArray;
            if (a == null) node[key] = a = new JArray();
            return a;
        }

        /// <summary>The server-relative path of an absolute URL ("/sites/hr").</summary>
        public static string ServerRelative(string url)
        {
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return url;
            string p = Uri.UnescapeDataString(u.AbsolutePath).TrimEnd('/');
            return p.Length == 0 ? "/" : p;
        }

        public static string Host(string url)
        {
            Uri u;
            return Uri.TryCreate(url, UriKind.Absolute, out u) ? u.GetLeftPart(UriPartial.Authority) : "";
        }

        /// <summary>Where a file's content lies: sites/&lt;host&gt;/&lt;server-relative path&gt; in the tenant folder.</summary>
        public static string ContentPath(string anyUrlOfTheSite, string serverRelativeUrl)
        {
            string host = new Uri(anyUrlOfTheSite).Host.ToLowerInvariant();
            string rel = serverRelativeUrl.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(TenantFolder.Root, "sites", host, rel);
        }

        public static int NextId(IEnumerable<JObject> items)
        {
            int max = 0;
            foreach (JObject i in items) max = Math.Max(max, (int?)i["Id"] ?? 0);
            return max + 1;
        }

        /// <summary>The user part of a claims login name ("i:0#.f|membership|a@b.com" gives "a@b.com").</summary>
        public static string Account(string loginName)
        {
            if (loginName == null) return null;
            int bar = loginName.LastIndexOf('|');
            return bar >= 0 ? loginName.Substring(bar + 1) : loginName;
        }

        /// <summary>The tenant's user (users.json) whose UserPrincipalName or mail address is the account, or null.</summary>
        public static JObject TenantUser(string loginOrEmail)
        {
            string account = Account(loginOrEmail);
            return TenantFolder.Find(TenantFolder.Load("users"), account, "UserPrincipalName", "WindowsEmailAddress", "PrimarySmtpAddress", "Mail");
        }
    }
}
