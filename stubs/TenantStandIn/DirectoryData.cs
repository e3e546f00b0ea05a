// Stand-in support: the directory view of the tenant folder that the Graph and Azure AD Graph stand-ins
// share: object ids, members of groups and roles, and licences as SKU ids (stubs/README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TenantStandIn
{
    public static class DirectoryData
    {
        /// <summary>Keys that name a user in users.json (and a member in a Members list).</summary>
        public static readonly string[] UserKeys = { "ExternalDirectoryObjectId", "UserPrincipalName", "WindowsEmailAddress", "PrimarySmtpAddress", "Name" };
        public static readonly string[] GroupKeys = { "ExternalDirectoryObjectId", "PrimarySmtpAddress", "Name", "DisplayName" };
        public static readonly string[] RoleKeys = { "ObjectId", "Name" };

        /// <summary>A user's object id: ExternalDirectoryObjectId, else its UserPrincipalName.</summary>
        public static string UserId(JObject user)
        {
            return (string)user["ExternalDirectoryObjectId"] ?? (string)user["UserPrincipalName"];
        }

        public static string GroupId(JObject group)
        {
            return (string)group["ExternalDirectoryObjectId"] ?? (string)group["PrimarySmtpAddress"] ?? (string)group["Name"];
        }

        public static string RoleId(JObject role)
        {
            return (string)role["ObjectId"] ?? (string)role["Name"];
        }

        /// <summary>A Microsoft 365 group: RecipientTypeDetails GroupMailbox.</summary>
        public static bool IsUnified(JObject group)
        {
            return (string)group["RecipientTypeDetails"] == "GroupMailbox";
        }

        /// <summary>Mail-enabled: a Mail… RecipientTypeDetails (distribution, mail-enabled security) or a Microsoft 365 group.</summary>
        public static bool IsMailEnabled(JObject group)
        {
            return ((string)group["RecipientTypeDetails"] ?? "").StartsWith("Mail") || IsUnified(group);
        }

        /// <summary>Security-enabled: a …SecurityGroup RecipientTypeDetails or a role group.</summary>
        public static bool IsSecurityEnabled(JObject group)
        {
            string type = (string)group["RecipientTypeDetails"] ?? "";
            return type.Contains("Security") || type == "RoleGroup";
        }

        /// <summary>The members of a group or role: each entry of its Members list found in users.json or groups.json.</summary>
        public static List<JObject> Members(JObject container, JArray users, JArray groups)
        {
            var found = new List<JObject>();
            foreach (JToken member in (container["Members"] as JArray) ?? new JArray())
            {
                JObject item = TenantFolder.Find(users, (string)member, UserKeys) ?? TenantFolder.Find(groups, (string)member, GroupKeys);
                if (item != null) found.Add(item);
            }
            return found;
        }

        /// <summary>Whether an object of users.json or groups.json is a user.</summary>
        public static bool IsUser(JObject item, JArray users)
        {
            return users.Any(u => ReferenceEquals(u, item));
        }

        /// <summary>The Members entry that names an object: its UserPrincipalName, PrimarySmtpAddress or Name.</summary>
        public static string MemberName(JObject item)
        {
            return (string)item["UserPrincipalName"] ?? (string)item["PrimarySmtpAddress"] ?? (string)item["Name"];
        }

        public static bool HasMember(JObject container, JObject item, JArray users, JArray groups)
        {
            return Members(container, users, groups).Any(m => ReferenceEquals(m, item));
        }

        /// <summary>Takes an object out of a Members list, whichever of its names the list holds; false when it isn't there.</summary>
        public static bool RemoveMember(JObject container, JObject item, string[] keys)
        {
            JArray members = container["Members"] as JArray;
            if (members == null) return false;
            JToken entry = members.FirstOrDefault(m => keys.Any(k => item[k] != null && string.Equals((string)item[k], (string)m, StringComparison.OrdinalIgnoreCase)));
            if (entry == null) return false;
            entry.Remove();
            return true;
        }

        public static void AddMember(JObject container, JObject item)
        {
            JArray members = container["Members"] as JArray;
            if (members == null) container["Members"] = members = new JArray();
            members.Add(MemberName(item));
        }

        /// <summary>The groups an object is a member of, directly or through other groups.</summary>
        public static List<JObject> MemberGroups(JObject item, JArray users, JArray groups)
        {
            var result = new List<JObject>();
            var next = new Queue<JObject>();
            next.Enqueue(item);
            while (next.Count > 0)
            {
                JObject current = next.Dequeue();
                foreach (JObject group in groups)
                    if (!result.Contains(group) && HasMember(group, current, users, groups))
                    {
                        result.Add(group);
                        next.Enqueue(group);
                    }
            }
            return result;
        }

        /// <summary>The licence SKUs of tenant.json (AccountSkus).</summary>
        public static JArray Skus()
        {
            return (TenantFolder.Tenant()["AccountSkus"] as JArray) ?? new JArray();
        }

        public static JObject SkuById(Guid skuId)
        {
            return Skus().Cast<JObject>().FirstOrDefault(s => Guid.TryParse((string)s["SkuId"], out Guid id) && id == skuId);
        }

        /// <summary>The SKU that a user's licence entry (AccountSkuId "tenant:PART" or a plain SkuPartNumber) names.</summary>
        public static JObject SkuOf(JObject license)
        {
            string accountSkuId = (string)license["AccountSkuId"] ?? "";
            string part = accountSkuId.Substring(accountSkuId.IndexOf(':') + 1);
            return Skus().Cast<JObject>().FirstOrDefault(s => string.Equals((string)s["AccountSkuId"], accountSkuId, StringComparison.OrdinalIgnoreCase)
                                                              || string.Equals((string)s["SkuPartNumber"], part, StringComparison.OrdinalIgnoreCase));
        }

        static Guid PlanId(JToken status)
        {
            Guid.TryParse((string)status.SelectToken("ServicePlan.ServicePlanId"), out Guid id);
            return id;
        }

        /// <summary>A user's licences as (SKU id, ids of the disabled service plans), from its Licenses list.</summary>
        public static List<KeyValuePair<Guid, List<Guid>>> Licenses(JObject user)
        {
            var result = new List<KeyValuePair<Guid, List<Guid>>>();
            foreach (JObject license in (user["Licenses"] as JArray) ?? new JArray())
            {
                JObject sku = SkuOf(license);
                if (sku == null || !Guid.TryParse((string)sku["SkuId"], out Guid skuId)) continue;
                var disabled = new List<Guid>();
                foreach (JToken status in (license["ServiceStatus"] as JArray) ?? new JArray())
                    if ((string)status["ProvisioningStatus"] == "Disabled")
                    {
                        string name = (string)status.SelectToken("ServicePlan.ServiceName");
                        JToken plan = ((sku["ServiceStatus"] as JArray) ?? new JArray()).FirstOrDefault(p => (string)p.SelectToken("ServicePlan.ServiceName") == name);
                        if (plan != null) disabled.Add(PlanId(plan));
                    }
                result.Add(new KeyValuePair<Guid, List<Guid>>(skuId, disabled));
            }
            return result;
        }

        static bool SameSku(JToken license, JObject sku)
        {
            JObject of = SkuOf((JObject)license);
            return of != null && (string)of["SkuId"] == (string)sku["SkuId"];
        }

        /// <summary>
        /// Adds (or replaces) licences and removes others in a user's Licenses list, as the licence service
        /// does: an unknown SKU, or a SKU with no unit left (ActiveUnits against the users holding it),
        /// fails and changes nothing.
        /// </summary>
        public static void AssignLicenses(JObject user, JArray users, IEnumerable<KeyValuePair<Guid, IEnumerable<Guid>>> add, IEnumerable<Guid> remove)
        {
            JArray licenses = (user["Licenses"] as JArray) ?? new JArray();
            var changed = new JArray(licenses.Select(l => l.DeepClone()));
            foreach (Guid skuId in remove ?? new Guid[0])
            {
                JObject sku = SkuById(skuId);
                JToken entry = sku == null ? null : changed.FirstOrDefault(l => SameSku(l, sku));
                if (entry == null)
                    throw new InvalidOperationException("User does not have a corresponding license: " + skuId);
                entry.Remove();
            }
            foreach (var pair in add ?? new KeyValuePair<Guid, IEnumerable<Guid>>[0])
            {
                JObject sku = SkuById(pair.Key);
                if (sku == null)
                    throw new InvalidOperationException("License " + pair.Key + " does not correspond to a valid company License.");
                JToken old = changed.FirstOrDefault(l => SameSku(l, sku));
                if (old == null && sku["ActiveUnits"] != null)
                {
                    int consumed = users.Count(u => !ReferenceEquals(u, user) && Licenses((JObject)u).Any(l => l.Key == pair.Key));
                    if (consumed >= (int)sku["ActiveUnits"])
                        throw new InvalidOperationException("License assignment failed because there are no available licenses of " + sku["SkuPartNumber"] + ".");
                }
                var disabled = new HashSet<Guid>(pair.Value ?? new Guid[0]);
                var status = new JArray();
                foreach (JToken plan in (sku["ServiceStatus"] as JArray) ?? new JArray())
                    status.Add(new JObject
                    {
                        ["ServicePlan"] = plan["ServicePlan"].DeepClone(),
                        ["ProvisioningStatus"] = disabled.Contains(PlanId(plan)) ? "Disabled" : "Success"
                    });
                var entry = new JObject { ["AccountSkuId"] = sku["AccountSkuId"] ?? sku["SkuPartNumber"], ["ServiceStatus"] = status };
                if (old != null) old.Replace(entry); else changed.Add(entry);
            }
            user["Licenses"] = changed;
            user["IsLicensed"] = changed.Count > 0;
        }
    }
}
