// Stand-in support: the one local folder that stands for the Microsoft 365 tenant in every service
// stand-in of stubs/ (EWS, PowerShell, CSOM, Graph, Azure AD Graph), so that what one changes the others
// see. The folder is named by the environment variable TENANT_STANDIN_DIR; its format is in stubs/README.md.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TenantStandIn
{
    public static class TenantFolder
    {
        public const string Variable = "TENANT_STANDIN_DIR";
        private static readonly object Gate = new object();

        /// <summary>The tenant folder; fails as a service that can't be reached when it isn't set or isn't there.</summary>
        public static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(Variable);
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    throw new InvalidOperationException("The tenant can't be reached: " + Variable + " names no folder.");
                return dir;
            }
        }

        /// <summary>The folder of one mailbox's content: mail/&lt;smtp address&gt;.</summary>
        public static string MailboxPath(string smtpAddress)
        {
            return Path.Combine(Root, "mail", smtpAddress.ToLowerInvariant());
        }

        /// <summary>One kind of object (users, groups, mailboxes, …): the JSON array in &lt;kind&gt;.json, empty when the file is missing.</summary>
        public static JArray Load(string kind)
        {
            lock (Gate)
            {
                string file = Path.Combine(Root, kind + ".json");
                return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            }
        }

        public static void Save(string kind, JArray items)
        {
            lock (Gate)
            {
                File.WriteAllText(Path.Combine(Root, kind + ".json"), items.ToString(Formatting.Indented));
            }
        }

        /// <summary>tenant.json: one object (name, domains, licence SKUs with counts).</summary>
        public static JObject Tenant()
        {
            lock (Gate)
            {
                string file = Path.Combine(Root, "tenant.json");
                return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            }
        }

        /// <summary>The object of a kind whose key (Identity, UserPrincipalName, PrimarySmtpAddress, Name, …) matches, case-insensitively.</summary>
        public static JObject Find(JArray items, string identity, params string[] keys)
        {
            if (identity == null) return null;
            foreach (JObject item in items)
                foreach (string key in keys)
                    if (string.Equals((string)item[key], identity, StringComparison.OrdinalIgnoreCase))
                        return item;
            return null;
        }
    }
}
