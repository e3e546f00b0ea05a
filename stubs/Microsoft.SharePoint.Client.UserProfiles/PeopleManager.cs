// Stand-in for the SharePoint Online user profiles of CSOM (Microsoft.SharePoint.Client.UserProfiles): a
// person's profile is the tenant's user (users.json of the tenant folder, stubs/README.md), and the personal
// site (OneDrive) is the site of sites.json whose Template begins with "SPSPERS" and whose Owner is that user.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context, () => new JObject()) { }

        /// <summary>The profile of an account (a claims login name, a user principal name or a mail address); all empty for someone the tenant lacks.</summary>
        public PersonProperties GetPropertiesFor(string accountName)
        {
            ClientRuntimeContext context = Context;
            return new PersonProperties(context, () => Profile(context, accountName));
        }

        public PersonProperties GetMyProperties()
        {
            SharePointOnlineCredentials credentials = Context.Credentials as SharePointOnlineCredentials;
            return GetPropertiesFor(credentials == null ? null : credentials.UserName);
        }

        internal static JObject Profile(ClientRuntimeContext context, string accountName)
        {
            JObject user = SiteStore.TenantUser(accountName);
            if (user == null) return new JObject();
            string upn = (string)user["UserPrincipalName"];
            JObject profile = new JObject();
            foreach (JProperty p in user.Properties())
                if (p.Value.Type != JTokenType.Array && p.Value.Type != JTokenType.Object)
                    profile[p.Name] = p.Value;
            profile["AccountName"] = "i:0#.f|membership|" + upn.ToLowerInvariant();
            profile["Email"] = user["WindowsEmailAddress"] ?? user["PrimarySmtpAddress"] ?? upn;
            JObject personal = TenantFolder.Load("sites").OfType<JObject>().FirstOrDefault(s =>
                ((string)s["Template"] ?? "").StartsWith("SPSPERS", StringComparison.OrdinalIgnoreCase)
                && string.Equals(SiteStore.Account((string)s["Owner"]), upn, StringComparison.OrdinalIgnoreCase));
            profile["PersonalUrl"] = personal == null ? "" : ((string)personal["Url"]).TrimEnd('/') + "/";
            return profile;
        }
    }

    public class PersonProperties : ClientObject
    {
        internal PersonProperties(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        public string AccountName { get { return Str("AccountName"); } }
        public string DisplayName { get { return Str("DisplayName"); } }
        public string Email { get { return Str("Email"); } }
        public string PersonalUrl { get { return Str("PersonalUrl"); } }
        public string PictureUrl { get { return Str("PictureUrl"); } }
        public string Title { get { return Str("Title"); } }
        public string UserUrl { get { return Str("UserUrl"); } }

        public Dictionary<string, string> UserProfileProperties
        {
            get
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (JProperty p in Node.Properties())
                    values[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
                return values;
            }
        }
    }
}
