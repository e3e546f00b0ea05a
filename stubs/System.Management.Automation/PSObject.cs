// Stand-in for PowerShell's System.Management.Automation (see stubs/README.md): the objects that cmdlets
// return (PSObject with its property members) and the credential they take. Objects read from the tenant
// folder come back as a remote session deserializes them: their values plain .NET values, a list a
// PSObject over an ArrayList, a nested object a PSObject over a Hashtable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using Newtonsoft.Json.Linq;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly object baseObject;
        private readonly PSMemberInfoCollection<PSMemberInfo> members = new PSMemberInfoCollection<PSMemberInfo>();

        public PSObject() : this(new object()) { }

        public PSObject(object obj)
        {
            baseObject = obj is PSObject ps ? ps.baseObject : obj ?? throw new ArgumentNullException(nameof(obj));
            if (obj is PSObject other)
                foreach (PSMemberInfo m in other.members) members.Add(m);
            else if (obj is Hashtable table)
                foreach (DictionaryEntry e in table) members.Add(new PSNoteProperty(e.Key.ToString(), e.Value));
        }

        public object BaseObject => baseObject;
        public object ImmediateBaseObject => baseObject;
        public PSMemberInfoCollection<PSPropertyInfo> Properties => new PSMemberInfoCollection<PSPropertyInfo>(members.OfType<PSPropertyInfo>());
        public PSMemberInfoCollection<PSMemberInfo> Members => members;
        public Collection<string> TypeNames { get; } = new Collection<string>();

        public override string ToString()
        {
            if (baseObject is IEnumerable list && !(baseObject is string) && !(baseObject is Hashtable))
                return string.Join(" ", list.Cast<object>().Select(o => o?.ToString()));
            if (baseObject is Hashtable || baseObject.GetType() == typeof(object))
            {
                foreach (string name in new[] { "Identity", "Name", "DisplayName" })
                    if (members[name]?.Value != null) return members[name].Value.ToString();
                return "@{" + string.Join("; ", members.Select(m => m.Name + "=" + m.Value)) + "}";
            }
            return baseObject.ToString();
        }

        /// <summary>A tenant-folder object as a remote session hands it over.</summary>
        internal static PSObject FromJson(JObject item)
        {
            var ps = new PSObject();
            foreach (var p in item.Properties())
                ps.members.Add(new PSNoteProperty(p.Name, FromToken(p.Value)));
            return ps;
        }

        internal static object FromToken(JToken token)
        {
            switch (token?.Type)
            {
                case null:
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                case JTokenType.String: return (string)token;
                case JTokenType.Integer:
                    long l = (long)token;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Float: return (double)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Date: return (DateTime)token;
                case JTokenType.Array: return new PSObject(new ArrayList(token.Select(FromToken).ToList()));
                case JTokenType.Object:
                    var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in ((JObject)token).Properties()) table[p.Name] = FromToken(p.Value);
                    return new PSObject(table);
                default: return token.ToString();
            }
        }

        /// <summary>A value that a cmdlet parameter or pipeline carries, back to JSON for the tenant folder.</summary>
        internal static JToken ToToken(object value)
        {
            if (value is PSObject ps)
            {
                if (ps.baseObject is Hashtable || ps.baseObject.GetType() == typeof(object))
                {
                    var obj = new JObject();
                    foreach (PSMemberInfo m in ps.members) obj[m.Name] = ToToken(m.Value);
                    return obj;
                }
                value = ps.baseObject;
            }
            switch (value)
            {
                case null: return JValue.CreateNull();
                case string s: return new JValue(s);
                case PSCredential c: return new JValue(c.UserName);
                case IDictionary d:
                    var obj = new JObject();
                    foreach (DictionaryEntry e in d) obj[e.Key.ToString()] = ToToken(e.Value);
                    return obj;
                case IEnumerable e: return new JArray(e.Cast<object>().Select(ToToken));
                case DateTime dt: return new JValue(dt);
                case bool b: return new JValue(b);
                case int i: return new JValue(i);
                case long n: return new JValue(n);
                case double f: return new JValue(f);
                default: return new JValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }
        public abstract object Value { get; set; }
        public override string ToString() => Name + "=" + Value;
    }

    public abstract class PSPropertyInfo : PSMemberInfo { }

    public class PSNoteProperty : PSPropertyInfo
    {
        private object value;
        public PSNoteProperty(string name, object value) { Name = name; this.value = value; }
        public override object Value { get => value; set => this.value = value; }
        public string TypeNameOfValue => value == null ? "System.Object" : value.GetType().FullName;
    }

    /// <summary>The members of a PSObject, by name (case-insensitive; null where there is none).</summary>
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly List<T> items;
        public PSMemberInfoCollection() { items = new List<T>(); }
        internal PSMemberInfoCollection(IEnumerable<T> from) { items = from.ToList(); }

        public T this[string name] => items.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(T member)
        {
            items.RemoveAll(m => string.Equals(m.Name, member.Name, StringComparison.OrdinalIgnoreCase));
            items.Add(member);
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public SecureString Password { get; }
        public NetworkCredential GetNetworkCredential() => new NetworkCredential(UserName, Password);
    }
}
