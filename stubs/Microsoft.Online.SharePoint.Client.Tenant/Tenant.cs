// Stand-in for the SharePoint Online tenant administration of CSOM (Microsoft.Online.SharePoint.Client.Tenant:
// Tenant, SiteProperties, SetSiteAdmin, …), over the site collections of the tenant folder's sites.json
// (stubs/README.md), whose keys are named as Get-SPOSite names them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context, () => TenantFolder.Tenant()) { }

        /// <summary>The tenant's site collections without the personal sites (OneDrive), from startIndex on.</summary>
        public SPOSitePropertiesEnumerable GetSiteProperties(int startIndex, bool includeDetail)
        {
            ClientRuntimeContext context = Context;
            return new SPOSitePropertiesEnumerable(context, () =>
                TenantFolder.Load("sites").OfType<JObject>()
                    .Where(s => !((string)s["Template"] ?? "").StartsWith("SPSPERS", StringComparison.OrdinalIgnoreCase))
                    .Skip(Math.Max(0, startIndex))
                    .Select(s => (string)s["Url"])
                    .Select(u => SiteProperties.Of(context, u)).ToList());
        }

        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail)
        {
            return SiteProperties.Of(Context, url);
        }

        public Site GetSiteByUrl(string siteUrl)
        {
            return new Site(Context, () => SiteProperties.Find(siteUrl));
        }

        /// <summary>Makes a user (of the tenant, users.json) a site collection administrator of the site, or no longer one, at ExecuteQuery.</summary>
        public void SetSiteAdmin(string siteUrl, string loginName, bool isSiteAdmin)
        {
            Context.Queue(sites =>
            {
                JObject site = sites.OfType<JObject>().FirstOrDefault(s => SiteStore.Norm((string)s["Url"]) == SiteStore.Norm(siteUrl));
                if (site == null) throw new ServerException("Cannot get site " + siteUrl + ".");
                JArray users = SiteStore.Array(site, "Users");
                JObject user = users.OfType<JObject>().FirstOrDefault(u => User.Matches(u, loginName));
                if (user == null)
                {
                    JObject t = SiteStore.TenantUser(loginName);
                    if (t == null) throw new ServerException("The user " + loginName + " does not exist or is not unique.");
                    if (!isSiteAdmin) return false;
                    string upn = (string)t["UserPrincipalName"];
                    user = new JObject
                    {
                        ["Id"] = SiteStore.NextId(users.OfType<JObject>().Concat(SiteStore.Children(site, "Groups"))),
                        ["LoginName"] = "i:0#.f|membership|" + upn.ToLowerInvariant(),
                        ["Title"] = t["DisplayName"] ?? upn,
                        ["Email"] = t["WindowsEmailAddress"] ?? t["PrimarySmtpAddress"] ?? upn,
                        ["PrincipalType"] = "User"
                    };
                    users.Add(user);
                }
                user["IsSiteAdmin"] = isSiteAdmin;
                return true;
            });
        }
    }

    public class SiteProperties : ClientObject
    {
        private SiteProperties(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        internal static JObject Find(string url)
        {
            JObject site = TenantFolder.Load("sites").OfType<JObject>().FirstOrDefault(s => SiteStore.Norm((string)s["Url"]) == SiteStore.Norm(url));
            if (site == null) throw new ServerException("Cannot get site " + url + ".");
            return site;
        }

        internal static SiteProperties Of(ClientRuntimeContext context, string url)
        {
            return new SiteProperties(context, () => Find(url));
        }

        public string Url { get { return Str("Url"); } }
        public string Title { get { return Str("Title"); } }
        public string Owner { get { return Str("Owner"); } }
        public string Template { get { return Str("Template") ?? ""; } }
        public string Status { get { return Str("Status") ?? "Active"; } }
        public string LockState { get { return Str("LockState") ?? "Unlock"; } }
        public long StorageUsage { get { return Long("StorageUsageCurrent"); } }
        public long StorageMaximumLevel { get { return Long("StorageQuota"); } }
        public long StorageWarningLevel { get { return Long("StorageQuotaWarningLevel"); } }
        public DateTime LastContentModifiedDate { get { return Date("LastContentModifiedDate"); } }
        public int WebsCount { get { return Node["WebsCount"] != null ? Int("WebsCount") : 1 + SiteStore.Children(Node, "Webs").Count(); } }

        public Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities SharingCapability
        {
            get
            {
                Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities c;
                return Enum.TryParse(Str("SharingCapability") ?? "", true, out c) ? c : Microsoft.Online.SharePoint.TenantManagement.SharingCapabilities.Disabled;
            }
        }
    }

    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        internal SPOSitePropertiesEnumerable(ClientRuntimeContext context, Func<IEnumerable<SiteProperties>> source)
            : base(context, () => new JObject(), source) { }

        /// <summary>Where the next page would start: -1, as one call returns every site.</summary>
        public int NextStartIndex { get { return -1; } }
    }
}

namespace Microsoft.Online.SharePoint.TenantManagement
{
    public enum SharingCapabilities { Disabled = 0, ExternalUserSharingOnly = 1, ExternalUserAndGuestSharing = 2, ExistingExternalUserSharingOnly = 3 }
}

namespace Microsoft.Online.SharePoint.Portal { internal static class NamespaceMarker { } }
namespace Microsoft.Online.SharePoint.Client.Tenant { internal static class NamespaceMarker { } }
