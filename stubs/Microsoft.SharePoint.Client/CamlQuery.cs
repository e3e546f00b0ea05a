// Stand-in for the SharePoint Online client object model (CSOM): CamlQuery, run over the items of a list
// of the tenant folder's sites.json (stubs/README.md). It reads the View's Scope, the Where (Eq, Neq, Gt, Geq,
// Lt, Leq, Contains, BeginsWith, IsNull, IsNotNull, In, And, Or), OrderBy, RowLimit, and pages with
// ListItemCollectionPosition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }
        public bool DatesInUtc { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
        }

        public static CamlQuery CreateAllItemsQuery(int rowLimit, params string[] viewFields)
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query><RowLimit>" + rowLimit + "</RowLimit></View>" };
        }

        public static CamlQuery CreateAllFoldersQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query></View>" };
        }

        public static CamlQuery CreateAllFilesQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"Recursive\"><Query></Query></View>" };
        }

        /// <summary>The parent folder of a server-relative URL.</summary>
        internal static string DirOf(string fileRef)
        {
            if (fileRef == null) return null;
            int s = fileRef.TrimEnd('/').LastIndexOf('/');
            return s > 0 ? fileRef.Substring(0, s) : "/";
        }

        /// <summary>A field's value as the service gives it: ID, FSObjType and FileDirRef are derived from the item.</summary>
        internal static object Value(JObject item, string field)
        {
            switch (field)
            {
                case "ID": return (int?)item["Id"] ?? 0;
                case "FSObjType": return ListItem.IsFolder(item) ? 1 : 0;
                case "FileDirRef": return (string)item["FileDirRef"] ?? DirOf((string)item["FileRef"]);
            }
            JToken t = item[field];
            if (t == null || t.Type == JTokenType.Null) return null;
            switch (t.Type)
            {
                case JTokenType.Integer:
                    long l = (long)t;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Array:
                    return t.Select(x => (string)x).ToArray();
                case JTokenType.Object:
                    return t.ToString();
                default:
                    return ((JValue)t).Value;
            }
        }

        private static string Text(object value)
        {
            if (value == null) return null;
            string[] many = value as string[];
            if (many != null) return string.Join(";#", many);
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int Compare(object value, string operand)
        {
            double a, b;
            string text = Text(value);
            if (value is DateTime)
            {
                DateTime d;
                if (DateTime.TryParse(operand, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
                    return ((DateTime)value).ToUniversalTime().CompareTo(d);
            }
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && double.TryParse(operand, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
                return a.CompareTo(b);
            return string.Compare(text, operand, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Matches(JObject item, XElement cond)
        {
            string op = cond.Name.LocalName;
            if (op == "And") return cond.Elements().All(c => Matches(item, c));
            if (op == "Or") return cond.Elements().Any(c => Matches(item, c));
            XElement fieldRef = cond.Element("FieldRef");
            string field = fieldRef == null ? null : (string)fieldRef.Attribute("Name");
            object value = field == null ? null : Value(item, field);
            string operand = (string)cond.Element("Value");
            switch (op)
            {
                case "IsNull": return value == null || Text(value) == "";
                case "IsNotNull": return value != null && Text(value) != "";
                case "Eq": return value != null && Compare(value, operand) == 0;
                case "Neq": return value == null || Compare(value, operand) != 0;
                case "Gt": return value != null && Compare(value, operand) > 0;
                case "Geq": return value != null && Compare(value, operand) >= 0;
                case "Lt": return value != null && Compare(value, operand) < 0;
                case "Leq": return value != null && Compare(value, operand) <= 0;
                case "Contains": return value != null && operand != null && Text(value).IndexOf(operand, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return value != null && operand != null && Text(value).StartsWith(operand, StringComparison.OrdinalIgnoreCase);
                case "In":
                    XElement values = cond.Element("Values");
                    return value != null && values != null && values.Elements("Value").Any(v => Compare(value, (string)v) == 0);
                default:
                    throw new ServerException("Cannot complete this action. Please try again. (CAML " + op + ")");
            }
        }

        /// <summary>The list's items this query selects, one page; next is where the next page starts, -1 after the last.</summary>
        internal List<JObject> Run(List list, out int next)
        {
            XElement view = string.IsNullOrWhiteSpace(ViewXml) ? new XElement("View") : XElement.Parse(ViewXml);
            XElement query = view.Element("Query");
            string scope = (string)view.Attribute("Scope") ?? "";
            string folder = (FolderServerRelativeUrl ?? list.RootUrl).TrimEnd('/');
            IEnumerable<JObject> items = SiteStore.Children(list.Node, "Items");
            Func<JObject, bool> under = i => SiteStore.Under("x:" + DirOf((string)i["FileRef"] ?? folder + "/"), "x:" + folder);
            Func<JObject, bool> inFolder = i => SiteStore.Norm("x:" + (DirOf((string)i["FileRef"]) ?? folder)) == SiteStore.Norm("x:" + folder);
            switch (scope.ToLowerInvariant())
            {
                case "recursiveall": items = items.Where(under); break;
                case "recursive": items = items.Where(i => under(i) && !ListItem.IsFolder(i)); break;
                case "filesonly": items = items.Where(i => inFolder(i) && !ListItem.IsFolder(i)); break;
                default: items = items.Where(inFolder); break;
            }
            XElement where = query == null ? null : query.Element("Where");
            if (where != null && where.Elements().Any())
                items = items.Where(i => Matches(i, where.Elements().First()));
            XElement orderBy = query == null ? null : query.Element("OrderBy");
            List<JObject> found = items.ToList();
            if (orderBy != null)
            {
                IOrderedEnumerable<JObject> sorted = null;
                foreach (XElement f in orderBy.Elements("FieldRef"))
                {
                    string name = (string)f.Attribute("Name");
                    bool desc = string.Equals((string)f.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<JObject, object> key = i => Value(i, name);
                    Comparer<object> cmp = Comparer<object>.Create((x, y) => x == null ? (y == null ? 0 : -1) : y == null ? 1 : Compare(x, Text(y)));
                    sorted = sorted == null ? (desc ? found.OrderByDescending(key, cmp) : found.OrderBy(key, cmp)) : (desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp));
                }
                if (sorted != null) found = sorted.ToList();
            }
            else
                found = found.OrderBy(i => (int?)i["Id"] ?? 0).ToList();
            int start = 0;
            string paging = ListItemCollectionPosition == null ? null : ListItemCollectionPosition.PagingInfo;
            if (!string.IsNullOrEmpty(paging))
            {
                int at = paging.IndexOf("p_Offset=", StringComparison.Ordinal);
                if (at >= 0) int.TryParse(paging.Substring(at + 9).Split('&')[0], out start);
            }
            int limit;
            XElement rowLimit = view.Element("RowLimit");
            if (rowLimit == null || !int.TryParse(rowLimit.Value.Trim(), out limit) || limit <= 0) limit = int.MaxValue;
            List<JObject> page = found.Skip(start).Take(limit).ToList();
            next = start + page.Count < found.Count ? start + page.Count : -1;
            return page;
        }
    }
}
