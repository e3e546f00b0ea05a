// Stand-in for the cmdlets of the Exchange Online / on-premises Exchange, MSOnline and Group Policy sessions
// that the project's code sends (see stubs/README.md for the tenant-folder files and keys they use). Only
// the cmdlets the code sends are here; any other fails as an unknown command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Online.Administration;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace System.Management.Automation
{
    internal sealed partial class TenantSession
    {
        /// <summary>Keys by which an Identity (or Member, User, Trustee, …) names an object.</summary>
        private static readonly string[] IdKeys = { "Identity", "Name", "Alias", "DisplayName", "PrimarySmtpAddress", "UserPrincipalName", "WindowsEmailAddress", "DistinguishedName", "ExternalDirectoryObjectId", "Guid", "ObjectId", "SamAccountName", "Id" };

        /// <summary>Parameters that steer a Get- rather than filter by a property of the same name.</summary>
        private static readonly HashSet<string> Steering = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Identity", "ResultSize", "ErrorAction", "WarningAction", "Confirm", "Credential", "Force", "All", "Domain",
            "DomainController", "MaxResults", "ReadFromDomainController", "IncludeInactiveMailbox", "InactiveMailboxOnly",
            "StartDate", "EndDate", "PageSize", "Page", "Mailbox", "LinkType", "Archive", "IncludeSoftDeletedRecipients", "Recurse", "Owner", "ResetDefault"
        };

        private static readonly string[] RecipientKinds = { "mailboxes", "mailusers", "mailcontacts", "groups", "publicfolders" };

        /// <summary>Cmdlets of every session; the others are an Exchange session's, but for the modules' ones.</summary>
        private static readonly HashSet<string> Everywhere = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Select-Object", "ForEach-Object", "Import-Csv", "Export-Csv", "Get-PSSession" };

        private static readonly HashSet<string> Modules = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Connect-MsolService", "Get-MsolUser", "Set-MsolUser", "New-MsolUser", "New-MsolLicenseOptions", "Get-MsolRole", "Get-MsolRoleMember", "Add-MsolRoleMember", "Get-MsolDomain", "Get-GPO", "Get-GPPermission"
        };

        private Dictionary<string, Func<Call, IEnumerable<PSObject>>> table;

        private Dictionary<string, Func<Call, IEnumerable<PSObject>>> Cmdlets => table ?? (table = new Dictionary<string, Func<Call, IEnumerable<PSObject>>>(StringComparer.OrdinalIgnoreCase)
        {
            // pipeline cmdlets of the script texts
            ["Select-Object"] = SelectObject,
            ["ForEach-Object"] = c => ForEachObject(c, c.Errors),
            ["Import-Csv"] = ImportCsv,
            ["Export-Csv"] = ExportCsv,
            ["Get-PSSession"] = c => new[] { Note(("ComputerName", TenantName()), ("State", "Opened"), ("Availability", "Available"), ("ConfigurationName", "Microsoft.Exchange")) },

            // Exchange recipients
            ["Get-Mailbox"] = c => Get(c, "mailboxes", c.Switch("InactiveMailboxOnly") ? (Func<JObject, bool>)(m => (bool?)m["IsInactiveMailbox"] == true) : null),
            ["Get-User"] = c => Get(c, "users"),
            ["Get-MailUser"] = c => Get(c, "mailusers"),
            ["Get-MailContact"] = c => Get(c, "mailcontacts"),
            ["Get-Group"] = c => Get(c, "groups"),
            ["Get-DistributionGroup"] = c => Get(c, "groups", g => !IsType(g, "GroupMailbox", "RoleGroup")),
            ["Get-UnifiedGroup"] = c => Get(c, "groups", g => IsType(g, "GroupMailbox")),
            ["Get-RoleGroup"] = c => Get(c, "groups", g => IsType(g, "RoleGroup")),
            ["Get-MailPublicFolder"] = c => Get(c, "publicfolders", f => (bool?)f["MailEnabled"] != false),
            ["Get-PublicFolder"] = c => Get(c, "publicfolders"),
            ["Set-Mailbox"] = c => Set(c, "mailboxes"),
            ["Set-DistributionGroup"] = c => Set(c, "groups"),
            ["Set-CASMailbox"] = c => Set(c, "mailboxes"),
            ["New-Mailbox"] = NewMailbox,

            // members of groups
            ["Get-DistributionGroupMember"] = c => Members(c, "Members"),
            ["Get-RoleGroupMember"] = c => Members(c, "Members"),
            ["Get-UnifiedGroupLinks"] = c => Members(c, LinkKey(c)),
            ["Add-DistributionGroupMember"] = c => ChangeMembers(c, "Members", c.List("Member"), true),
            ["Remove-DistributionGroupMember"] = c => ChangeMembers(c, "Members", c.List("Member"), false),
            ["Add-RoleGroupMember"] = c => ChangeMembers(c, "Members", c.List("Member"), true),
            ["Remove-RoleGroupMember"] = c => ChangeMembers(c, "Members", c.List("Member"), false),
            ["Add-UnifiedGroupLinks"] = c => ChangeMembers(c, LinkKey(c), c.List("Links"), true),
            ["Remove-UnifiedGroupLinks"] = c => ChangeMembers(c, LinkKey(c), c.List("Links"), false),
            ["Update-DistributionGroupMember"] = c => ChangeMembers(c, "Members", c.List("Members"), null),

            // mailbox content and permissions
            ["Get-MailboxStatistics"] = c => Part(c, "mailboxes", "Statistics"),
            ["Get-PublicFolderStatistics"] = c => Part(c, "publicfolders", "Statistics"),
            ["Get-MailboxJunkEmailConfiguration"] = c => Part(c, "mailboxes", "JunkEmailConfiguration"),
            ["Get-MailboxFolderStatistics"] = MailboxFolderStatistics,
            ["Get-MailboxPermission"] = c => c.Switch("Owner") ? MailboxOwner(c) : Entries(c, "mailboxes", "MailboxPermissions", "User"),
            ["Add-MailboxPermission"] = c => Grant(c, "mailboxes", "MailboxPermissions", "User", true),
            ["Remove-MailboxPermission"] = c => Grant(c, "mailboxes", "MailboxPermissions", "User", false),
            ["Get-RecipientPermission"] = c => Entries(c, "mailboxes", "RecipientPermissions", "Trustee"),
            ["Add-RecipientPermission"] = c => Grant(c, "mailboxes", "RecipientPermissions", "Trustee", true),
            ["Remove-RecipientPermission"] = c => Grant(c, "mailboxes", "RecipientPermissions", "Trustee", false),
            ["Get-ADPermission"] = c => Entries(c, "mailboxes", "ADPermissions", "User"),
            ["Get-PublicFolderClientPermission"] = c => Entries(c, "publicfolders", "ClientPermissions", "User"),
            ["Add-PublicFolderClientPermission"] = c => Grant(c, "publicfolders", "ClientPermissions", "User", true),
            ["Remove-PublicFolderClientPermission"] = c => Grant(c, "publicfolders", "ClientPermissions", "User", false),
            ["Get-MailboxFolderPermission"] = c => FolderEntries(c),
            ["Add-MailboxFolderPermission"] = c => FolderGrant(c, true),
            ["Set-MailboxFolderPermission"] = c => FolderGrant(c, null),
            ["Remove-MailboxFolderPermission"] = c => FolderGrant(c, false),

            // other Exchange objects, reports and settings
            ["Get-MobileDevice"] = MobileDevices,
            ["Get-MessageTrace"] = MessageTrace,
            ["Get-ExchangeServer"] = c => Get(c, "exchangeservers"),
            ["Get-OrganizationConfig"] = c => new[] { PSObject.FromJson((JObject)TenantFolder.Tenant()["OrganizationConfig"] ?? new JObject { ["Name"] = TenantName() }) },
            ["Get-TransportRule"] = c => Get(c, "transportrules"),
            ["Get-JournalRule"] = c => Get(c, "journalrules"),
            ["Get-RetentionPolicy"] = c => Get(c, "retentionpolicies"),
            ["Get-RetentionPolicyTag"] = c => Get(c, "retentionpolicytags"),
            ["Get-ManagementRole"] = c => Get(c, "managementroles"),
            ["Get-ManagementRoleAssignment"] = c => Get(c, "managementroleassignments"),
            ["Get-MalwareFilterPolicy"] = c => Get(c, "malwarefilterpolicies"),
            ["Get-MalwareFilterRule"] = c => Get(c, "malwarefilterrules"),
            ["Get-DlpComplianceRule"] = c => Get(c, "dlpcompliancerules"),
            ["Get-ExchangeCertificate"] = c => Get(c, "exchangecertificates"),
            ["Get-MailTrafficReport"] = c => Report(c, "mailtrafficreport"),
            ["Get-MailTrafficTopReport"] = c => Report(c, "mailtraffictopreport"),
            ["Get-MailboxUsageReport"] = c => Report(c, "mailboxusagereport"),
            ["Get-MailboxUsageDetailReport"] = c => Report(c, "mailboxusagedetailreport"),
            ["Get-MailboxActivityReport"] = c => Report(c, "mailboxactivityreport"),
            ["Get-GroupActivityReport"] = c => Report(c, "groupactivityreport"),
            ["Get-DLPDetailReport"] = c => Report(c, "dlpdetailreport"),

            // MSOnline
            ["Connect-MsolService"] = ConnectMsol,
            ["Get-MsolUser"] = c => Msol(c, () => Get(c, "users", null, "UserPrincipalName", "ObjectId").Select(MsolUser).ToList()),
            ["Set-MsolUser"] = c => Msol(c, () => Set(c, "users", "UserPrincipalName", "ObjectId")),
            ["New-MsolUser"] = c => Msol(c, () => NewMsolUser(c)),
            ["New-MsolLicenseOptions"] = c => Msol(c, () => new[] { Note(("AccountSkuId", c.Str("AccountSkuId")), ("DisabledServicePlans", new PSObject(new ArrayList(c.List("DisabledPlans"))))) }),
            ["Get-MsolRole"] = c => Msol(c, () => Get(c, "roles", null, "RoleName", "ObjectId")),
            ["Get-MsolRoleMember"] = c => Msol(c, () => MsolRoleMembers(c)),
            ["Add-MsolRoleMember"] = c => Msol(c, () => AddMsolRoleMember(c)),
            ["Get-MsolDomain"] = c => Msol(c, () => (TenantFolder.Tenant()["Domains"] as JArray ?? new JArray()).Select((d, i) => Note(("Name", (string)d), ("Status", "Verified"), ("IsDefault", i == 0))).ToList()),

            // Group Policy
            ["Get-GPO"] = c => Get(c, "gpos", null, "Name", "Guid"),
            ["Get-GPPermission"] = GpoPermission,
        });

        // ---- shared reading and filtering ----

        private static bool IsType(JObject o, params string[] types) => types.Contains((string)o["RecipientTypeDetails"], StringComparer.OrdinalIgnoreCase);

        private static JObject FindIn(IEnumerable<JObject> items, string identity) =>
            identity == null ? null : items.FirstOrDefault(o => IdKeys.Any(k => string.Equals((string)o[k], identity, StringComparison.OrdinalIgnoreCase)));

        /// <summary>A Get-: the objects of a kind, narrowed by Identity (or the given parameter), by parameters named as a property, and by ResultSize.</summary>
        private static IEnumerable<PSObject> Get(Call c, string kind, Func<JObject, bool> only = null, params string[] identityParameters)
        {
            var items = TenantFolder.Load(kind).OfType<JObject>().Where(only ?? (_ => true)).ToList();
            var ids = identityParameters.Length == 0 ? new[] { "Identity" } : identityParameters;
            string idParam = ids.FirstOrDefault(c.Has);
            if (idParam != null)
            {
                var hit = FindIn(items, c.Str(idParam));
                if (hit == null) { c.NotFound(c.Str(idParam)); return new PSObject[0]; }
                items = new List<JObject> { hit };
            }
            return Limit(c, ByProperties(c, items, ids)).Select(PSObject.FromJson).ToList();
        }

        private static IEnumerable<JObject> ByProperties(Call c, IEnumerable<JObject> items, IEnumerable<string> handled)
        {
            foreach (var p in c.Parameters.Where(p => !Steering.Contains(p.Key) && !handled.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                // A parameter that no object has as a property (a switch such as -Shared) doesn't filter.
                var wanted = Values(p.Value, true).ToList();
                var list = items.ToList();
                if (list.Any(o => o[p.Key] != null))
                    list = list.Where(o => o[p.Key] != null && Texts(o[p.Key]).Any(v => wanted.Contains(v, StringComparer.OrdinalIgnoreCase))).ToList();
                items = list;
            }
            return items;
        }

        /// <summary>ResultSize (Exchange: 1000 unless Unlimited) or MaxResults/-All (MSOnline: 500 unless -All).</summary>
        private static IEnumerable<JObject> Limit(Call c, IEnumerable<JObject> items)
        {
            string size = c.Str("ResultSize") ?? c.Str("MaxResults");
            if (string.Equals(size, "Unlimited", StringComparison.OrdinalIgnoreCase) || c.Switch("All")) return items;
            if (size != null && !int.TryParse(size, out _))
                throw c.Session.Terminating(new ErrorRecord(new ParameterBindingException("Cannot bind parameter 'ResultSize'. Cannot convert value \"" + size + "\" to type \"Unlimited\"."), "CannotConvertArgument", ErrorCategory.InvalidArgument, size));
            int limit = size != null ? int.Parse(size) : c.Name.IndexOf("Msol", StringComparison.OrdinalIgnoreCase) >= 0 ? 500 : 1000;
            return items.Take(limit);
        }

        private static IEnumerable<string> Texts(JToken t) =>
            t is JArray a ? a.Select(x => x.Type == JTokenType.Object ? (string)x["Name"] : (string)x) : new[] { t.Type == JTokenType.Date ? ((DateTime)t).ToString("o") : (string)t };

        private static PSObject Note(params (string Name, object Value)[] members)
        {
            var o = new PSObject();
            foreach (var m in members) o.Members.Add(new PSNoteProperty(m.Name, m.Value));
            return o;
        }

        /// <summary>The object of a kind that an identity parameter names, with the array it sits in; null (and an error) when there is none.</summary>
        private static JObject Target(Call c, JArray items, string parameter = "Identity")
        {
            c.Required(parameter);
            string id = c.Str(parameter);
            var hit = FindIn(items.OfType<JObject>(), id);
            if (hit == null) c.NotFound(id);
            return hit;
        }

        private static JObject Resolve(string identity)
        {
            foreach (string kind in RecipientKinds.Concat(new[] { "users" }))
            {
                var hit = FindIn(TenantFolder.Load(kind).OfType<JObject>(), identity);
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>How a recipient is written into a member or permission list: by its PrimarySmtpAddress, else UserPrincipalName, else Name.</summary>
        private static string Reference(Call c, string identity)
        {
            var r = Resolve(identity);
            if (r == null) { c.NotFound(identity); return null; }
            return (string)r["PrimarySmtpAddress"] ?? (string)r["UserPrincipalName"] ?? (string)r["Name"] ?? identity;
        }

        // ---- changes ----

        private static IEnumerable<PSObject> Set(Call c, string kind, params string[] identityParameters)
        {
            var items = TenantFolder.Load(kind);
            var ids = identityParameters.Length == 0 ? new[] { "Identity" } : identityParameters;
            if (ids.Count(c.Has) > 1)
                throw c.Session.Terminating(new ErrorRecord(new ParameterBindingException("Parameter set cannot be resolved using the specified named parameters."), "AmbiguousParameterSet," + c.Name, ErrorCategory.InvalidArgument, null, c.Name));
            var target = Target(c, items, ids.FirstOrDefault(c.Has) ?? ids[0]);
            if (target == null) return new PSObject[0];
            foreach (var p in c.Parameters.Where(p => !Steering.Contains(p.Key) && !ids.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
            {
                if (p.Value is IDictionary change && (change.Contains("Add") || change.Contains("Remove")))
                {
                    var list = target[p.Key] as JArray ?? new JArray();
                    foreach (string v in change.Contains("Add") ? Values(change["Add"]) : new string[0])
                        if (!Texts(list).Contains(v, StringComparer.OrdinalIgnoreCase)) list.Add(v);
                    foreach (string v in change.Contains("Remove") ? Values(change["Remove"]) : new string[0])
                        foreach (var t in list.Where(x => string.Equals((string)x, v, StringComparison.OrdinalIgnoreCase)).ToList()) t.Remove();
                    target[p.Key] = list;
                }
                else target[p.Key] = target[p.Key] is JArray ? new JArray(Values(p.Value)) : PSObject.ToToken(p.Value);
            }
            TenantFolder.Save(kind, items);
            return new PSObject[0];
        }

        private static IEnumerable<PSObject> NewMailbox(Call c)
        {
            c.Required("Name");
            var items = TenantFolder.Load("mailboxes");
            string name = c.Str("Name");
            if (FindIn(items.OfType<JObject>(), name) != null)
                throw c.Session.Terminating(new ErrorRecord(new InvalidOperationException("The name \"" + name + "\" is being used by another recipient object."), "New-Mailbox", ErrorCategory.ResourceExists, name));
            var mailbox = new JObject();
            foreach (var p in c.Parameters.Where(p => !Steering.Contains(p.Key) && p.Key != "Shared" && p.Key != "Password")) mailbox[p.Key] = PSObject.ToToken(p.Value);
            string domain = ((string)(TenantFolder.Tenant()["Domains"] as JArray)?.FirstOrDefault()) ?? "onmicrosoft.com";
            string alias = (string)mailbox["Alias"] ?? new string(name.Where(char.IsLetterOrDigit).ToArray());
            mailbox["Identity"] = name;
            mailbox["Alias"] = alias;
            mailbox["DisplayName"] = (string)mailbox["DisplayName"] ?? name;
            mailbox["PrimarySmtpAddress"] = (string)mailbox["PrimarySmtpAddress"] ?? alias + "@" + domain;
            mailbox["UserPrincipalName"] = (string)mailbox["MicrosoftOnlineServicesID"] ?? (string)mailbox["PrimarySmtpAddress"];
            mailbox["RecipientTypeDetails"] = c.Switch("Shared") ? "SharedMailbox" : "UserMailbox";
            mailbox["WhenCreated"] = DateTime.Now;
            items.Add(mailbox);
            TenantFolder.Save("mailboxes", items);
            Directory.CreateDirectory(TenantFolder.MailboxPath((string)mailbox["PrimarySmtpAddress"]));
            return new[] { PSObject.FromJson(mailbox) };
        }

        // ---- members ----

        private static string LinkKey(Call c)
        {
            c.Required("LinkType");
            string type = c.Str("LinkType");
            return type.EndsWith("s", StringComparison.OrdinalIgnoreCase) ? type : type + "s";
        }

        private static IEnumerable<PSObject> Members(Call c, string key, string kind = "groups", string identityParameter = "Identity")
        {
            var group = Target(c, TenantFolder.Load(kind), identityParameter);
            if (group == null) return new PSObject[0];
            var members = (group[key] as JArray ?? new JArray()).Select(m => (string)m).ToList();
            return Limit(c, members.Select(m => Resolve(m) ?? new JObject { ["Identity"] = m, ["Name"] = m, ["PrimarySmtpAddress"] = m }))
                .Select(PSObject.FromJson).ToList();
        }

        /// <summary>Adds (true), removes (false) or replaces (null) the members listed in a group's key.</summary>
        private static IEnumerable<PSObject> ChangeMembers(Call c, string key, List<string> who, bool? add)
        {
            var groups = TenantFolder.Load("groups");
            var group = Target(c, groups);
            if (group == null) return new PSObject[0];
            var list = group[key] as JArray ?? new JArray();
            if (add == null) list = new JArray();
            foreach (string identity in who)
            {
                string reference = Reference(c, identity);
                if (reference == null) continue;
                var present = list.Where(x => string.Equals((string)x, reference, StringComparison.OrdinalIgnoreCase)).ToList();
                if (add == false)
                {
                    if (present.Count == 0) c.Fail("The recipient \"" + identity + "\" isn't a member of the group \"" + c.Str("Identity") + "\".", ErrorCategory.InvalidOperation, identity);
                    present.ForEach(x => x.Remove());
                }
                else if (present.Count == 0) list.Add(reference);
                else c.Fail("The recipient \"" + identity + "\" is already a member of the group \"" + c.Str("Identity") + "\".", ErrorCategory.ResourceExists, identity);
            }
            group[key] = list;
            TenantFolder.Save("groups", groups);
            return new PSObject[0];
        }

        // ---- parts of an object: statistics, permission entries ----

        private static IEnumerable<PSObject> Part(Call c, string kind, string key)
        {
            var items = TenantFolder.Load(kind).OfType<JObject>().ToList();
            if (c.Has("Identity"))
            {
                var hit = FindIn(items, c.Str("Identity"));
                if (hit == null) { c.NotFound(c.Str("Identity")); return new PSObject[0]; }
                items = new List<JObject> { hit };
            }
            return items.Where(o => o[key] is JObject).Select(o =>
            {
                var part = (JObject)o[key].DeepClone();
                foreach (string k in new[] { "Identity", "DisplayName", "Name" })
                    if (part[k] == null && o[k] != null) part[k] = o[k];
                return PSObject.FromJson(part);
            }).ToList();
        }

        private static IEnumerable<PSObject> Entries(Call c, string kind, string key, string principal)
        {
            var owners = TenantFolder.Load(kind).OfType<JObject>().ToList();
            if (c.Has("Identity"))
            {
                var hit = FindIn(owners, c.Str("Identity"));
                if (hit == null) { c.NotFound(c.Str("Identity")); return new PSObject[0]; }
                owners = new List<JObject> { hit };
            }
            string who = c.Str(principal);
            var reference = who == null ? null : Resolve(who);
            return Limit(c, owners.SelectMany(o => (o[key] as JArray ?? new JArray()).OfType<JObject>().Select(e =>
            {
                var entry = (JObject)e.DeepClone();
                entry["Identity"] = entry["Identity"] ?? o["Identity"] ?? o["Name"];
                return entry;
            }))
            .Where(e => who == null || Same((string)e[principal], who, reference)))
            .Select(PSObject.FromJson).ToList();
        }

        /// <summary>Get-MailboxPermission -Owner: the mailbox's Owner key.</summary>
        private static IEnumerable<PSObject> MailboxOwner(Call c)
        {
            var mailbox = Target(c, TenantFolder.Load("mailboxes"));
            return mailbox == null ? new PSObject[0] : new[] { Note(("Identity", (string)mailbox["Identity"] ?? (string)mailbox["Name"]), ("Owner", (string)mailbox["Owner"])) };
        }

        private static bool Same(string value, string identity, JObject resolved) =>
            string.Equals(value, identity, StringComparison.OrdinalIgnoreCase)
            || (resolved != null && IdKeys.Any(k => string.Equals((string)resolved[k], value, StringComparison.OrdinalIgnoreCase)));

        /// <summary>Add-/Remove- of a permission entry {principal, AccessRights[]} in an object's list.</summary>
        private static IEnumerable<PSObject> Grant(Call c, string kind, string key, string principal, bool add)
        {
            var items = TenantFolder.Load(kind);
            var owner = Target(c, items);
            if (owner == null) return new PSObject[0];
            if (!add && c.Switch("ResetDefault"))
            {
                // Back to the default security descriptor: the inherited entries and SELF's stay.
                foreach (var e in (owner[key] as JArray ?? new JArray()).OfType<JObject>()
                    .Where(e => (bool?)e["IsInherited"] != true && (string)e[principal] != "NT AUTHORITY\\SELF").ToList()) e.Remove();
                TenantFolder.Save(kind, items);
                return new PSObject[0];
            }
            c.Required(principal);
            string who = c.Str(principal);
            string reference = Reference(c, who);
            if (reference == null) return new PSObject[0];
            var list = owner[key] as JArray ?? new JArray();
            var rights = c.List("AccessRights", true);
            var entry = list.OfType<JObject>().FirstOrDefault(e => Same((string)e[principal], reference, Resolve(reference)));
            if (add)
            {
                if (entry == null)
                {
                    entry = new JObject { [principal] = reference, ["AccessRights"] = new JArray(), ["IsInherited"] = false, ["Deny"] = false };
                    foreach (var p in c.Parameters.Where(p => !Steering.Contains(p.Key) && p.Key != principal && p.Key != "AccessRights")) entry[p.Key] = PSObject.ToToken(p.Value);
                    list.Add(entry);
                }
                var have = (JArray)entry["AccessRights"];
                foreach (string r in rights.Where(r => !Texts(have).Contains(r, StringComparer.OrdinalIgnoreCase))) have.Add(r);
            }
            else if (entry == null)
                c.Fail("Can't remove the access control entry on the object \"" + c.Str("Identity") + "\" for account \"" + who + "\" because the ACE doesn't exist on the object.", ErrorCategory.InvalidOperation, who);
            else
            {
                var have = (JArray)entry["AccessRights"];
                foreach (var r in have.Where(r => rights.Count == 0 || rights.Contains((string)r, StringComparer.OrdinalIgnoreCase)).ToList()) r.Remove();
                if (have.Count == 0) entry.Remove();
            }
            owner[key] = list;
            TenantFolder.Save(kind, items);
            return add ? new[] { PSObject.FromJson(entry) } : new PSObject[0];
        }

        /// <summary>Identity "mailbox:\folder" of the folder-permission cmdlets: the folder's directory in the
        /// mailbox content (mail/&lt;smtp&gt;/&lt;folder&gt;, shared with the EWS stand-in) and its .folder.json.</summary>
        private static (string File, string Folder) FolderTarget(Call c)
        {
            c.Required("Identity");
            string id = c.Str("Identity");
            int colon = id.IndexOf(':');
            string folder = colon < 0 ? string.Empty : id.Substring(colon + 1).Trim('\\', '/');
            var mailbox = Resolve(colon < 0 ? id : id.Substring(0, colon));
            string smtp = (string)mailbox?["PrimarySmtpAddress"] ?? (string)mailbox?["UserPrincipalName"];
            string dir = smtp == null ? null : Path.Combine(TenantFolder.MailboxPath(smtp), folder.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            if (dir == null || !Directory.Exists(dir)) { c.NotFound(id); return (null, folder); }
            return (Path.Combine(dir, ".folder.json"), folder.Length == 0 ? "Top of Information Store" : folder);
        }

        private static JObject FolderSettings(string file) =>
            File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject
            {
                ["Permissions"] = new JArray(new JObject { ["UserId"] = "Default", ["PermissionLevel"] = "None" }, new JObject { ["UserId"] = "Anonymous", ["PermissionLevel"] = "None" })
            };

        private static IEnumerable<PSObject> FolderEntries(Call c)
        {
            var (file, folder) = FolderTarget(c);
            if (file == null) return new PSObject[0];
            string who = c.Str("User");
            var reference = who == null ? null : Resolve(who);
            return (FolderSettings(file)["Permissions"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(e => who == null || Same((string)e["UserId"], who, reference))
                .Select(e => Note(("Identity", c.Str("Identity")), ("FolderName", Path.GetFileName(folder)), ("User", (string)e["UserId"]),
                    ("AccessRights", new PSObject(new ArrayList { (string)e["PermissionLevel"] })))).ToList();
        }

        /// <summary>Add- (true), Set- (null) or Remove- (false) of a user's rights on a mailbox folder.</summary>
        private static IEnumerable<PSObject> FolderGrant(Call c, bool? add)
        {
            var (file, _) = FolderTarget(c);
            if (file == null) return new PSObject[0];
            c.Required("User");
            string who = c.Str("User");
            var settings = FolderSettings(file);
            var entries = settings["Permissions"] as JArray ?? new JArray();
            var reference = Resolve(who);
            var entry = entries.OfType<JObject>().FirstOrDefault(e => Same((string)e["UserId"], who, reference));
            if (add == true && entry != null)
                c.Fail("An existing permission entry was found for user: " + who + ".", ErrorCategory.ResourceExists, who);
            else if (add != true && entry == null)
                c.Fail("There is no existing permission entry found for user: " + who + ".", ErrorCategory.ObjectNotFound, who);
            else if (add == false) entry.Remove();
            else
            {
                if (entry == null)
                {
                    if (reference == null) { c.NotFound(who); return new PSObject[0]; }
                    entry = new JObject { ["UserId"] = (string)reference["PrimarySmtpAddress"] ?? (string)reference["UserPrincipalName"] ?? who };
                    entries.Add(entry);
                }
                entry["PermissionLevel"] = c.List("AccessRights", true).FirstOrDefault() ?? "None";
            }
            settings["Permissions"] = entries;
            File.WriteAllText(file, settings.ToString());
            return new PSObject[0];
        }

        /// <summary>The folders of a mailbox's content in the tenant folder (mail/&lt;smtp&gt;/…), with their item counts and sizes.</summary>
        private static IEnumerable<PSObject> MailboxFolderStatistics(Call c)
        {
            var mailbox = Target(c, TenantFolder.Load("mailboxes"));
            if (mailbox == null) return new PSObject[0];
            string root = TenantFolder.MailboxPath((string)mailbox["PrimarySmtpAddress"] ?? (string)mailbox["UserPrincipalName"] ?? c.Str("Identity"));
            if (!Directory.Exists(root)) return new PSObject[0];
            return Directory.GetDirectories(root, "*", SearchOption.AllDirectories).Where(d => !d.Substring(root.Length).Split(Path.DirectorySeparatorChar).Any(n => n.StartsWith("."))).OrderBy(d => d, StringComparer.Ordinal).Select(dir =>
            {
                var own = Directory.GetFiles(dir, "*.eml");
                var all = Directory.GetFiles(dir, "*.eml", SearchOption.AllDirectories);
                long size = own.Sum(f => new FileInfo(f).Length), total = all.Sum(f => new FileInfo(f).Length);
                string path = "/" + dir.Substring(root.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                return Note(("Identity", c.Str("Identity") + path.Replace('/', '\\')), ("Name", Path.GetFileName(dir)), ("FolderPath", path),
                    ("ItemsInFolder", own.Length), ("ItemsInFolderAndSubfolders", all.Length),
                    ("FolderSize", Size(size)), ("FolderAndSubfolderSize", Size(total)));
            }).ToList();
        }

        private static string Size(long bytes) =>
            (bytes >= 1 << 20 ? (bytes / 1048576.0).ToString("0.###", CultureInfo.InvariantCulture) + " MB" : bytes >= 1024 ? (bytes / 1024.0).ToString("0.###", CultureInfo.InvariantCulture) + " KB" : bytes + " B")
            + " (" + bytes.ToString("N0", CultureInfo.InvariantCulture) + " bytes)";

        // ---- devices, message trace, reports ----

        private static IEnumerable<PSObject> MobileDevices(Call c)
        {
            var devices = TenantFolder.Load("mobiledevices").OfType<JObject>();
            if (c.Has("Mailbox"))
            {
                var mailbox = Resolve(c.Str("Mailbox"));
                if (mailbox == null) { c.NotFound(c.Str("Mailbox")); return new PSObject[0]; }
                devices = devices.Where(d => IdKeys.Any(k => mailbox[k] != null && (string.Equals((string)d["UserDisplayName"], (string)mailbox[k], StringComparison.OrdinalIgnoreCase)
                    || ((string)d["Identity"] ?? "").StartsWith((string)mailbox[k] + "\\", StringComparison.OrdinalIgnoreCase))));
            }
            if (c.Has("Identity"))
            {
                var hit = FindIn(devices, c.Str("Identity"));
                if (hit == null) { c.NotFound(c.Str("Identity")); return new PSObject[0]; }
                devices = new[] { hit };
            }
            return Limit(c, ByProperties(c, devices, new string[0])).Select(PSObject.FromJson).ToList();
        }

        private static IEnumerable<PSObject> MessageTrace(Call c)
        {
            DateTime end = Date(c, "EndDate") ?? DateTime.Now, start = Date(c, "StartDate") ?? end.AddDays(-2);
            if (start > end)
                throw c.Session.Terminating(new ErrorRecord(new InvalidOperationException("The StartDate value must be earlier than the EndDate value."), "Get-MessageTrace", ErrorCategory.InvalidArgument, null));
            var traces = TenantFolder.Load("messagetrace").OfType<JObject>()
                .Where(t => t["Received"] != null && (DateTime)t["Received"] >= start && (DateTime)t["Received"] <= end)
                .OrderByDescending(t => (DateTime)t["Received"]);
            var picked = ByProperties(c, traces, new string[0]);
            int pageSize = c.Int("PageSize") ?? 1000, page = c.Int("Page") ?? 1;
            return picked.Skip((page - 1) * pageSize).Take(pageSize).Select(PSObject.FromJson).ToList();
        }

        private static DateTime? Date(Call c, string name)
        {
            if (!c.Parameters.TryGetValue(name, out object v) || v == null) return null;
            if (v is DateTime d) return d;
            if (DateTime.TryParse(v.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out d) || DateTime.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            throw c.Session.Terminating(new ErrorRecord(new ParameterBindingException("Cannot bind parameter '" + name + "'. Cannot convert value \"" + v + "\" to type \"System.DateTime\"."), "CannotConvertArgumentNoMessage", ErrorCategory.InvalidArgument, v));
        }

        /// <summary>A service report: its rows in the report's file, narrowed by StartDate/EndDate on their Date.</summary>
        private static IEnumerable<PSObject> Report(Call c, string kind)
        {
            DateTime? start = Date(c, "StartDate"), end = Date(c, "EndDate");
            var rows = TenantFolder.Load(kind).OfType<JObject>().Where(r => r["Date"] == null
                || ((start == null || (DateTime)r["Date"] >= start) && (end == null || (DateTime)r["Date"] <= end)));
            return Limit(c, ByProperties(c, rows, new string[0])).Select(PSObject.FromJson).ToList();
        }

        // ---- MSOnline ----

        private IEnumerable<PSObject> ConnectMsol(Call c)
        {
            var credential = c.Parameters.TryGetValue("Credential", out object v) ? v as PSCredential : null;
            var admins = TenantFolder.Tenant()["Admins"] as JArray;
            if (credential == null || (admins != null && !Texts(admins).Contains(credential.UserName, StringComparer.OrdinalIgnoreCase)))
            {
                c.Fail("Authentication Error: Bad username or password.", ErrorCategory.AuthenticationError, credential?.UserName);
                return new PSObject[0];
            }
            msolConnected = true;
            return new PSObject[0];
        }

        private IEnumerable<PSObject> Msol(Call c, Func<IEnumerable<PSObject>> run)
        {
            if (!msolConnected)
                throw Terminating(new ErrorRecord(new InvalidOperationException("You must call the Connect-MsolService cmdlet before calling any other cmdlets."), "Microsoft.Online.Administration.Automation.MicrosoftOnlineException," + c.Name, ErrorCategory.OperationStopped, null, c.Name));
            return run();
        }

        private static IEnumerable<PSObject> NewMsolUser(Call c)
        {
            c.Required("UserPrincipalName");
            c.Required("DisplayName");
            var users = TenantFolder.Load("users");
            string upn = c.Str("UserPrincipalName");
            if (FindIn(users.OfType<JObject>(), upn) != null)
            {
                c.Fail("User Principal Name " + upn + " already exists.", ErrorCategory.ResourceExists, upn);
                return new PSObject[0];
            }
            var user = new JObject { ["ObjectId"] = Guid.NewGuid().ToString(), ["UserPrincipalName"] = upn };
            foreach (var p in c.Parameters.Where(p => !Steering.Contains(p.Key) && p.Key != "LicenseAssignment" && p.Key != "LicenseOptions" && p.Key != "Password"))
                user[p.Key] = PSObject.ToToken(p.Value);
            var licenses = new JArray();
            var skus = TenantFolder.Tenant()["AccountSkus"] as JArray ?? new JArray();
            foreach (string skuId in c.List("LicenseAssignment"))
            {
                var sku = skus.OfType<JObject>().FirstOrDefault(s => string.Equals((string)s["AccountSkuId"], skuId, StringComparison.OrdinalIgnoreCase));
                int used = users.OfType<JObject>().Count(u => Texts(new JArray((u["Licenses"] as JArray ?? new JArray()).Select(l => l["AccountSkuId"]))).Contains(skuId, StringComparer.OrdinalIgnoreCase));
                string refusal = sku == null ? "Unable to assign this license because it is invalid. Use the Get-MsolAccountSku cmdlet to retrieve a list of valid licenses."
                    : sku["ActiveUnits"] != null && used >= (int)sku["ActiveUnits"] ? "Unable to assign this license because the number of allowed licenses has been exceeded." : null;
                if (refusal != null) { c.Fail(refusal, ErrorCategory.OperationStopped, upn); return new PSObject[0]; }
                var options = c.Parameters.TryGetValue("LicenseOptions", out object o) ? o as PSObject : null;
                var disabled = options == null ? new List<string>() : Values(options.Properties["DisabledServicePlans"]?.Value).ToList();
                licenses.Add(new JObject
                {
                    ["AccountSkuId"] = (string)sku["AccountSkuId"],
                    ["ServiceStatus"] = new JArray((sku["ServiceStatus"] as JArray ?? new JArray()).Select(plan => new JObject
                    {
                        ["ServicePlan"] = plan["ServicePlan"]?.DeepClone(),
                        ["ProvisioningStatus"] = disabled.Contains((string)plan.SelectToken("ServicePlan.ServiceName"), StringComparer.OrdinalIgnoreCase) ? "Disabled" : "PendingInput"
                    }))
                });
            }
            user["Licenses"] = licenses;
            user["IsLicensed"] = licenses.Count > 0;
            user["WhenCreated"] = DateTime.Now;
            users.Add(user);
            TenantFolder.Save("users", users);
            return new[] { MsolUser(PSObject.FromJson(user)) };
        }

        /// <summary>A user as the MSOnline module hands it over: its Licenses typed.</summary>
        private static PSObject MsolUser(PSObject user)
        {
            user.TypeNames.Add("Microsoft.Online.Administration.User");
            var licenses = new List<UserLicense>();
            foreach (var l in ((user.Properties["Licenses"]?.Value as PSObject)?.BaseObject as IList ?? new ArrayList()).OfType<PSObject>())
            {
                string id = l.Properties["AccountSkuId"]?.Value?.ToString() ?? string.Empty;
                var license = new UserLicense { AccountSkuId = id, AccountSku = new AccountSkuIdentifier { AccountName = id.Contains(':') ? id.Split(':')[0] : null, SkuPartNumber = id.Split(':').Last() } };
                foreach (var s in ((l.Properties["ServiceStatus"]?.Value as PSObject)?.BaseObject as IList ?? new ArrayList()).OfType<PSObject>())
                {
                    var plan = s.Properties["ServicePlan"]?.Value as PSObject;
                    Enum.TryParse(s.Properties["ProvisioningStatus"]?.Value?.ToString(), true, out ProvisioningStatus status);
                    Enum.TryParse(plan?.Properties["TargetClass"]?.Value?.ToString(), true, out ServiceAccountType target);
                    license.ServiceStatus.Add(new ServiceStatus { ProvisioningStatus = status, ServicePlan = new ServicePlan { ServiceName = plan?.Properties["ServiceName"]?.Value?.ToString(), TargetClass = target } });
                }
                licenses.Add(license);
            }
            user.Members.Add(new PSNoteProperty("Licenses", licenses));
            return user;
        }

        /// <summary>A role's Members (roles.json): users and groups by their entries; an entry that is neither is a service principal.</summary>
        private static IEnumerable<PSObject> MsolRoleMembers(Call c)
        {
            var role = Target(c, TenantFolder.Load("roles"), "RoleObjectId");
            if (role == null) return new PSObject[0];
            var users = TenantFolder.Load("users").OfType<JObject>().ToList();
            var groups = TenantFolder.Load("groups").OfType<JObject>().ToList();
            return Limit(c, (role["Members"] as JArray ?? new JArray()).Select(m => (string)m).Select(m =>
            {
                var user = FindIn(users, m);
                var group = user == null ? FindIn(groups, m) : null;
                var o = user ?? group;
                return new JObject
                {
                    ["ObjectId"] = o?["ObjectId"] ?? o?["ExternalDirectoryObjectId"],
                    ["DisplayName"] = (string)o?["DisplayName"] ?? m,
                    ["EmailAddress"] = (string)o?["UserPrincipalName"] ?? (string)o?["PrimarySmtpAddress"],
                    ["IsLicensed"] = o?["IsLicensed"],
                    ["RoleMemberType"] = user != null ? "User" : group != null ? "Group" : "ServicePrincipal"
                };
            })).Select(PSObject.FromJson).ToList();
        }

        /// <summary>Adds a user (RoleMemberEmailAddress) to the Members of the role that RoleName names (roles.json).</summary>
        private static IEnumerable<PSObject> AddMsolRoleMember(Call c)
        {
            c.Required("RoleMemberEmailAddress");
            var roles = TenantFolder.Load("roles");
            var role = Target(c, roles, "RoleName");
            string member = c.Str("RoleMemberEmailAddress");
            if (role == null) return new PSObject[0];
            if (FindIn(TenantFolder.Load("users").OfType<JObject>(), member) == null) { c.NotFound(member); return new PSObject[0]; }
            var members = role["Members"] as JArray ?? new JArray();
            if (Texts(members).Contains(member, StringComparer.OrdinalIgnoreCase))
                c.Fail("The role member you are trying to add is already a member of this role.", ErrorCategory.ResourceExists, member);
            else members.Add(member);
            role["Members"] = members;
            TenantFolder.Save("roles", roles);
            return new PSObject[0];
        }

        // ---- Group Policy ----

        private static IEnumerable<PSObject> GpoPermission(Call c)
        {
            var gpo = Target(c, TenantFolder.Load("gpos"), c.Has("Guid") ? "Guid" : "Name");
            if (gpo == null) return new PSObject[0];
            var entries = (gpo["Permissions"] as JArray ?? new JArray()).OfType<JObject>();
            string target = c.Str("TargetName"), type = c.Str("TargetType");
            if (target != null)
                entries = entries.Where(e => string.Equals((string)e["Trustee"], target, StringComparison.OrdinalIgnoreCase)
                    && (type == null || string.Equals((string)e["TrusteeType"], type, StringComparison.OrdinalIgnoreCase))).ToList();
            if (target != null && !entries.Any())
                c.Fail("The permissions for the GPO \"" + c.Str("Name") + "\" for the trustee \"" + target + "\" could not be found.", ErrorCategory.ObjectNotFound, target);
            return entries.Select(PSObject.FromJson).ToList();
        }
    }
}
