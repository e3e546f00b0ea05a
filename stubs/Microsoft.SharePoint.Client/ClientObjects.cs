// Stand-in for the SharePoint Online client object model (CSOM): the client objects (Site, Web, List,
// ListItem, Folder, File, User, Group, role assignments and definitions) and their collections, each a view
// of one node of the tenant folder's sites.json (stubs/README.md), found again by its key on every read so
// that it sees what ExecuteQuery last read. Changes (Update, DeleteObject, EnsureUser, Files.Add, …) are
// queued and done by the next ExecuteQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Microsoft.SharePoint.Client.UserProfiles")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Microsoft.Online.SharePoint.Client.Tenant")]

namespace Microsoft.SharePoint.Client
{
    public abstract class ClientObject
    {
        private readonly Func<JObject> locate;

        internal ClientObject(ClientRuntimeContext context, Func<JObject> locate)
        {
            Context = context;
            this.locate = locate;
        }

        public ClientRuntimeContext Context { get; private set; }
        internal ClientContext Ctx { get { return Context as ClientContext; } }

        /// <summary>The node this object stands for in the sites as last read; fails when it isn't there.</summary>
        internal JObject Node { get { return locate(); } }

        /// <summary>Done by ExecuteQuery for a loaded object: a collection takes its members, an object checks that it is there.</summary>
        internal virtual void Fill() { locate(); }

        public void Retrieve() { Context.Load(this); }
        public bool IsPropertyAvailable(string propertyName) { return true; }
        public bool IsObjectPropertyInstantiated(string propertyName) { return true; }

        public bool? ServerObjectIsNull
        {
            get
            {
                try { return locate() == null; }
                catch (ServerException) { return true; }
            }
        }

        internal string Str(string key) { JToken t = Node[key]; return t == null || t.Type == JTokenType.Null ? null : (t.Type == JTokenType.Date ? ((DateTime)t).ToString("o") : (string)t); }
        internal bool Bool(string key) { return (bool?)Node[key] ?? false; }
        internal int Int(string key) { return (int?)Node[key] ?? 0; }
        internal long Long(string key) { return (long?)Node[key] ?? 0; }
        internal DateTime Date(string key) { return (DateTime?)Node[key] ?? DateTime.MinValue; }
        internal Guid GuidOf(string key) { string s = Str(key); Guid g; return Guid.TryParse(s, out g) ? g : Guid.Empty; }

        internal static ServerException Missing(string what)
        {
            return new ServerException(what);
        }
    }

    public class ClientObjectCollection<T> : ClientObject, IQueryable<T> where T : ClientObject
    {
        private Func<IEnumerable<T>> source;
        private List<T> filled;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<JObject> locate, Func<IEnumerable<T>> source)
            : base(context, locate)
        {
            this.source = source;
        }

        internal void SetSource(Func<IEnumerable<T>> source) { this.source = source; }
        internal override void Fill() { filled = source().ToList(); }

        private List<T> Items { get { return filled ?? source().ToList(); } }

        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public bool AreItemsAvailable { get { return true; } }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        Type IQueryable.ElementType { get { return typeof(T); } }
        Expression IQueryable.Expression { get { return Items.AsQueryable().Expression; } }
        IQueryProvider IQueryable.Provider { get { return Items.AsQueryable().Provider; } }
    }

    public static class ClientObjectQueryableExtension
    {
        public static IEnumerable<T> Include<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }

        public static IEnumerable<T> IncludeWithDefaultProperties<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }
    }

    public enum PrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }
    public enum RoleType { None = 0, Guest = 1, Reader = 2, Contributor = 3, WebDesigner = 4, Administrator = 5, Editor = 6 }
    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum BaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }
    public enum ListTemplateType { InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109, DataSources = 110, WebTemplateCatalog = 111, UserInformation = 112, WebPartCatalog = 113, ListTemplateCatalog = 114, XMLForm = 115, MasterPageCatalog = 116, WebPageLibrary = 119, IssueTracking = 1100 }

    /// <summary>An object that can carry its own role assignments or take its parent's ("HasUniqueRoleAssignments").</summary>
    public abstract class SecurableObject : ClientObject
    {
        private readonly Func<SecurableObject> parent;

        internal SecurableObject(ClientRuntimeContext context, Func<JObject> locate, Func<SecurableObject> parent)
            : base(context, locate)
        {
            this.parent = parent ?? (() => null);
        }

        /// <summary>The web, list or (for an item) list whose role assignments this one takes when it has none of its own; null for a site collection.</summary>
        internal SecurableObject Parent { get { return parent(); } }

        /// <summary>The site collection whose users and groups the role assignments name.</summary>
        internal JObject SiteNode { get { return SiteStore.SiteOf(Ctx.Sites, Ctx.Url); } }

        public bool HasUniqueRoleAssignments
        {
            get { return Parent == null || Bool("HasUniqueRoleAssignments"); }
        }

        /// <summary>Unique or inherited: the node whose RoleAssignments hold.</summary>
        internal JObject RoleNode { get { return HasUniqueRoleAssignments ? Node : Parent.RoleNode; } }

        public RoleAssignmentCollection RoleAssignments
        {
            get
            {
                return new RoleAssignmentCollection(Context, () => RoleNode,
                    () => SiteStore.Children(RoleNode, "RoleAssignments").Select(a => (int?)a["PrincipalId"] ?? 0)
                        .Select(id => new RoleAssignment(this, id)));
            }
        }

        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            SecurableObject self = this;
            Context.Queue(sites =>
            {
                JObject node = self.Node;
                if ((bool?)node["HasUniqueRoleAssignments"] == true && self.Parent != null) return false;
                JArray copy = copyRoleAssignments && self.Parent != null ? (JArray)SiteStore.Array(self.Parent.RoleNode, "RoleAssignments").DeepClone() : new JArray();
                node["RoleAssignments"] = copy;
                node["HasUniqueRoleAssignments"] = true;
                return true;
            });
        }

        public void ResetRoleInheritance()
        {
            SecurableObject self = this;
            Context.Queue(sites =>
            {
                if (self.Parent == null) return false;
                JObject node = self.Node;
                node["HasUniqueRoleAssignments"] = false;
                node.Remove("RoleAssignments");
                return true;
            });
        }
    }

    public class Site : ClientObject
    {
        internal Site(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        public string Url { get { return Str("Url"); } }
        public string ServerRelativeUrl { get { return SiteStore.ServerRelative(Url); } }
        public Web RootWeb { get { return new Web(Context, () => Node, null); } }

        /// <summary>Storage from the site's StorageUsageCurrent and StorageQuota (megabytes, as Get-SPOSite gives them).</summary>
        public UsageInfo Usage
        {
            get
            {
                long used = Long("StorageUsageCurrent"), quota = Long("StorageQuota");
                return new UsageInfo { Storage = used * 1024 * 1024, StoragePercentageUsed = quota > 0 ? (double)used / quota : 0 };
            }
        }

        /// <summary>The owner (Owner: a login name or address of one of the site's users, else of the tenant).</summary>
        public User Owner
        {
            get
            {
                string owner = Str("Owner");
                JObject site = Node;
                return new User(Context, () =>
                {
                    JObject u = SiteStore.Children(site, "Users").FirstOrDefault(x => User.Matches(x, owner));
                    if (u != null) return u;
                    JObject t = SiteStore.TenantUser(owner) ?? new JObject();
                    return new JObject { ["LoginName"] = owner, ["Title"] = t["DisplayName"] ?? owner, ["Email"] = t["UserPrincipalName"] ?? owner };
                });
            }
        }
    }

    public class Web : SecurableObject
    {
        internal Web(ClientRuntimeContext context, Func<JObject> locate, Func<SecurableObject> parent = null) : base(context, locate, parent) { }

        public Guid Id { get { return GuidOf("Id"); } }
        public string Title { get { return Str("Title"); } set { Set("Title", value); } }
        public string Description { get { return Str("Description"); } set { Set("Description", value); } }
        public string Url { get { return Str("Url"); } }
        public string ServerRelativeUrl { get { return SiteStore.ServerRelative(Url); } }
        public DateTime Created { get { return Date("Created"); } }
        public DateTime LastItemModifiedDate
        {
            get
            {
                DateTime own = Date("LastItemModifiedDate");
                foreach (List l in Lists) if (l.LastItemModifiedDate > own) own = l.LastItemModifiedDate;
                return own;
            }
        }

        private readonly Dictionary<string, JToken> sets = new Dictionary<string, JToken>();
        private void Set(string key, string value) { sets[key] = value; }

        public void Update()
        {
            Dictionary<string, JToken> changes = new Dictionary<string, JToken>(sets);
            sets.Clear();
            Context.Queue(sites => { foreach (var c in changes) Node[c.Key] = c.Value; return changes.Count > 0; });
        }

        public ListCollection Lists
        {
            get
            {
                return new ListCollection(this, () => Node,
                    () => SiteStore.Children(Node, "Lists").Select(l => (string)l["Title"]).Select(t => ListByTitle(t)).ToList());
            }
        }

        internal List ListByTitle(string title)
        {
            return new List(this, () =>
            {
                JObject l = SiteStore.Children(Node, "Lists").FirstOrDefault(x => string.Equals((string)x["Title"], title, StringComparison.OrdinalIgnoreCase));
                if (l == null) throw Missing("List '" + title + "' does not exist at site with URL '" + Url + "'.");
                return l;
            });
        }

        public WebCollection Webs
        {
            get
            {
                return new WebCollection(Context, () => Node,
                    () => SiteStore.Children(Node, "Webs").Select(w => (string)w["Url"]).Select(u => new Web(Context, () =>
                    {
                        JObject w = SiteStore.Children(Node, "Webs").FirstOrDefault(x => SiteStore.Norm((string)x["Url"]) == SiteStore.Norm(u));
                        if (w == null) throw Missing("The web " + u + " does not exist.");
                        return w;
                    }, () => this)).ToList());
            }
        }

        public UserCollection SiteUsers
        {
            get { return new UserCollection(Context, () => SiteNode, () => SiteStore.Children(SiteNode, "Users").Select(u => (int?)u["Id"] ?? 0).Select(id => UserById(id)).ToList()); }
        }

        public GroupCollection SiteGroups
        {
            get { return new GroupCollection(Context, () => SiteNode, () => SiteStore.Children(SiteNode, "Groups").Select(g => (int?)g["Id"] ?? 0).Select(id => GroupById(id)).ToList()); }
        }

        public RoleDefinitionCollection RoleDefinitions
        {
            get { return new RoleDefinitionCollection(Context, () => SiteNode, () => SiteStore.Children(SiteNode, "RoleDefinitions").Select(d => RoleDefinition.ByName(this, (string)d["Name"])).ToList()); }
        }

        /// <summary>The hidden list of the site's users: one item per user of the site collection.</summary>
        public List SiteUserInfoList
        {
            get { return new List(this, () => UserInfoList(SiteNode)); }
        }

        internal static JObject UserInfoList(JObject site)
        {
            JArray items = new JArray();
            foreach (JObject u in SiteStore.Children(site, "Users"))
            {
                JObject item = (JObject)u.DeepClone();
                item["Name"] = u["LoginName"];
                item["EMail"] = u["Email"];
                items.Add(item);
            }
            return new JObject { ["Title"] = "User Information List", ["BaseTemplate"] = (int)ListTemplateType.UserInformation, ["Hidden"] = true, ["Items"] = items, ["RootFolder"] = SiteStore.ServerRelative((string)site["Url"]) + "/_catalogs/users" };
        }

        internal User UserById(int id)
        {
            return new User(Context, () =>
            {
                JObject u = SiteStore.Children(SiteNode, "Users").FirstOrDefault(x => (int?)x["Id"] == id);
                if (u == null) throw Missing("User cannot be found.");
                return u;
            });
        }

        internal Group GroupById(int id)
        {
            return new Group(this, () =>
            {
                JObject g = SiteStore.Children(SiteNode, "Groups").FirstOrDefault(x => (int?)x["Id"] == id);
                if (g == null) throw Missing("Group cannot be found.");
                return g;
            });
        }

        /// <summary>Adds a user of the tenant (users.json) to the site's users where it isn't one yet; fails at ExecuteQuery for an unknown name.</summary>
        public User EnsureUser(string logonName)
        {
            Web self = this;
            Context.Queue(sites =>
            {
                JObject site = self.SiteNode;
                if (SiteStore.Children(site, "Users").Any(x => User.Matches(x, logonName))) return false;
                JObject t = SiteStore.TenantUser(logonName);
                if (t == null) throw Missing("The specified user " + logonName + " could not be found.");
                string upn = (string)t["UserPrincipalName"];
                JArray users = SiteStore.Array(site, "Users");
                users.Add(new JObject
                {
                    ["Id"] = SiteStore.NextId(users.OfType<JObject>().Concat(SiteStore.Children(site, "Groups"))),
                    ["LoginName"] = "i:0#.f|membership|" + upn.ToLowerInvariant(),
                    ["Title"] = t["DisplayName"] ?? upn,
                    ["Email"] = t["WindowsEmailAddress"] ?? t["PrimarySmtpAddress"] ?? upn,
                    ["IsSiteAdmin"] = false,
                    ["PrincipalType"] = "User"
                });
                return true;
            });
            return new User(Context, () =>
            {
                JObject u = SiteStore.Children(self.SiteNode, "Users").FirstOrDefault(x => User.Matches(x, logonName));
                if (u == null) throw Missing("The specified user " + logonName + " could not be found.");
                return u;
            });
        }

        /// <summary>The library marked "IsDefaultDocumentLibrary", else the first document library that isn't hidden.</summary>
        public List DefaultDocumentLibrary()
        {
            Web self = this;
            return new List(this, () =>
            {
                List<JObject> libraries = SiteStore.Children(self.Node, "Lists").Where(l => ((int?)l["BaseTemplate"] ?? 0) == (int)ListTemplateType.DocumentLibrary && (bool?)l["Hidden"] != true).ToList();
                JObject found = libraries.FirstOrDefault(l => (bool?)l["IsDefaultDocumentLibrary"] == true) ?? libraries.FirstOrDefault();
                if (found == null) throw Missing("The site " + self.Url + " has no document library.");
                return found;
            });
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(this, serverRelativeUrl);
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(this, serverRelativeUrl);
        }

        /// <summary>The list whose root folder holds the server-relative URL.</summary>
        internal List ListOf(string serverRelativeUrl)
        {
            foreach (JObject l in SiteStore.Children(Node, "Lists"))
            {
                string root = List.RootOf(Node, l);
                if (SiteStore.Under("x:" + serverRelativeUrl, "x:" + root)) return ListByTitle((string)l["Title"]);
            }
            throw new System.Net.WebException("The remote server returned an error: (404) Not Found.", null, System.Net.WebExceptionStatus.ProtocolError, null);
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Node, () => SiteStore.Children(Node, "Fields").Select((f, i) => new Field(Context, Node, "Fields", i)).ToList()); }
        }

        public ContentTypeCollection ContentTypes
        {
            get { return new ContentTypeCollection(Context, () => Node, () => SiteStore.Children(Node, "ContentTypes").Select((f, i) => new ContentType(Context, Node, i)).ToList()); }
        }

        /// <summary>The web's template ("WebTemplate", e.g. "STS#0"; a site collection's own web falls back to its "Template").</summary>
        public string WebTemplate { get { return Str("WebTemplate") ?? Str("Template"); } }

        /// <summary>A gallery of the web: its list of that template (113 web parts, 111 site templates, …).</summary>
        public List GetCatalog(int typeCatalog)
        {
            Web self = this;
            return new List(this, () =>
            {
                JObject l = SiteStore.Children(self.Node, "Lists").FirstOrDefault(x => ((int?)x["BaseTemplate"] ?? 0) == typeCatalog);
                if (l == null) throw Missing("The catalog " + typeCatalog + " does not exist at site with URL '" + self.Url + "'.");
                return l;
            });
        }

        public Workflow.WorkflowAssociationCollection WorkflowAssociations { get { return Workflow.WorkflowAssociationCollection.Of(Context, () => Node); } }

        public Workflow.WorkflowTemplateCollection WorkflowTemplates
        {
            get { return new Workflow.WorkflowTemplateCollection(Context, () => Node, () => SiteStore.Children(Node, "WorkflowTemplates").Select((t, i) => new Workflow.WorkflowTemplate(Context, Node, i)).ToList()); }
        }
    }

    public class UsageInfo
    {
        public long Storage { get; internal set; }
        public double StoragePercentageUsed { get; internal set; }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<Web>> s) : base(c, l, s) { }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web web;
        internal ListCollection(Web web, Func<JObject> l, Func<IEnumerable<List>> s) : base(web.Context, l, s) { this.web = web; }

        public List GetByTitle(string title) { return web.ListByTitle(title); }

        public List GetById(Guid id)
        {
            JObject l = SiteStore.Children(web.Node, "Lists").FirstOrDefault(x => Guid.TryParse((string)x["Id"], out Guid g) && g == id);
            if (l == null) throw Missing("List does not exist.");
            return web.ListByTitle((string)l["Title"]);
        }
    }

    public class List : SecurableObject
    {
        private readonly Func<JObject> locate;

        internal List(Web web, Func<JObject> locate) : base(web.Context, locate, () => web)
        {
            ParentWeb = web;
            this.locate = locate;
        }

        public Web ParentWeb { get; private set; }
        public Guid Id { get { return GuidOf("Id"); } }
        public string Title { get { return Str("Title"); } }
        public string Description { get { return Str("Description"); } }
        public int BaseTemplate { get { return Int("BaseTemplate"); } }
        public BaseType BaseType
        {
            get
            {
                BaseType b;
                string s = Str("BaseType");
                if (s != null && Enum.TryParse(s, out b)) return b;
                return BaseTemplate == (int)ListTemplateType.DocumentLibrary || BaseTemplate == (int)ListTemplateType.PictureLibrary || BaseTemplate == (int)ListTemplateType.WebPageLibrary ? BaseType.DocumentLibrary : BaseType.GenericList;
            }
        }
        public bool Hidden { get { return Bool("Hidden"); } }
        public DateTime Created { get { return Date("Created"); } }
        public DateTime LastItemModifiedDate
        {
            get
            {
                DateTime d = Date("LastItemModifiedDate");
                foreach (JObject i in SiteStore.Children(Node, "Items")) { DateTime m = (DateTime?)i["Modified"] ?? DateTime.MinValue; if (m > d) d = m; }
                return d;
            }
        }
        public int ItemCount { get { return SiteStore.Children(Node, "Items").Count(); } }
        public string DefaultViewUrl { get { return Str("DefaultViewUrl") ?? RootFolder.ServerRelativeUrl + (BaseType == BaseType.DocumentLibrary ? "/Forms/AllItems.aspx" : "/AllItems.aspx"); } }

        internal static string RootOf(JObject web, JObject list)
        {
            string root = (string)list["RootFolder"];
            if (!string.IsNullOrEmpty(root)) return root.TrimEnd('/');
            string w = SiteStore.ServerRelative((string)web["Url"]).TrimEnd('/');
            return w + "/" + (((int?)list["BaseTemplate"] ?? 100) == 100 ? "Lists/" : "") + (string)list["Title"];
        }

        internal string RootUrl { get { return RootOf(ParentWeb.Node, Node); } }

        public Folder RootFolder { get { return new Folder(ParentWeb, RootUrl, this); } }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Node, () => SiteStore.Children(Node, "Fields").Select((f, i) => new Field(Context, Node, "Fields", i)).ToList()); }
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(this, query ?? new CamlQuery());
        }

        public ListItem GetItemById(int id)
        {
            return ItemById(id);
        }

        public ListItem GetItemById(string id)
        {
            return ItemById(int.Parse(id));
        }

        internal ListItem ItemById(int id)
        {
            return new ListItem(this, () =>
            {
                JObject i = SiteStore.Children(Node, "Items").FirstOrDefault(x => (int?)x["Id"] == id);
                if (i == null) throw Missing("Item does not exist. It may have been deleted by another user.");
                return i;
            });
        }

        public void Update() { }

        public Workflow.WorkflowAssociationCollection WorkflowAssociations { get { return Workflow.WorkflowAssociationCollection.Of(Context, () => Node); } }
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private readonly List list;
        private readonly CamlQuery query;

        internal ListItemCollection(List list, CamlQuery query)
            : base(list.Context, () => list.Node, null)
        {
            this.list = list;
            this.query = query;
            SetSource(Page);
        }

        /// <summary>Where the next page starts, or null after the last page; set when the collection is filled.</summary>
        public ListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        private IEnumerable<ListItem> Page()
        {
            int next;
            List<JObject> found = query.Run(list, out next);
            ListItemCollectionPosition = next < 0 ? null : new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_Offset=" + next };
            return found.Select(i => list.ItemById((int?)i["Id"] ?? 0)).ToList();
        }
    }

    public class ListItem : SecurableObject
    {
        private readonly Dictionary<string, object> sets = new Dictionary<string, object>();

        internal ListItem(List list, Func<JObject> locate) : base(list.Context, locate, () => list)
        {
            ParentList = list;
        }

        public List ParentList { get; private set; }
        public int Id { get { return Int("Id"); } }
        public string DisplayName { get { return Str("Title") ?? Str("FileLeafRef") ?? Str("Name"); } }

        public FileSystemObjectType FileSystemObjectType
        {
            get { return ParentList.Node != null && IsFolder(Node) ? FileSystemObjectType.Folder : FileSystemObjectType.File; }
        }

        internal static bool IsFolder(JObject item)
        {
            string t = (string)item["FileSystemObjectType"];
            return string.Equals(t, "Folder", StringComparison.OrdinalIgnoreCase) || t == "1";
        }

        public object this[string fieldName]
        {
            get { return CamlQuery.Value(Node, fieldName); }
            set { sets[fieldName] = value; }
        }

        public Dictionary<string, object> FieldValues
        {
            get
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (JProperty p in Node.Properties())
                    if (p.Name != "RoleAssignments" && p.Name != "HasUniqueRoleAssignments")
                        values[p.Name] = CamlQuery.Value(Node, p.Name);
                foreach (string derived in new[] { "ID", "FSObjType", "FileDirRef" })
                    values[derived] = CamlQuery.Value(Node, derived);
                return values;
            }
        }

        public FieldStringValues FieldValuesAsText
        {
            get { return new FieldStringValues(FieldValues.ToDictionary(v => v.Key, v => v.Value == null ? "" : Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture))); }
        }

        public File File { get { return new File(ParentList.ParentWeb, Str("FileRef")); } }
        public Folder Folder { get { return new Folder(ParentList.ParentWeb, Str("FileRef"), ParentList); } }

        public void Update()
        {
            Dictionary<string, object> changes = new Dictionary<string, object>(sets);
            sets.Clear();
            ListItem self = this;
            Context.Queue(sites =>
            {
                JObject node = self.Node;
                foreach (var c in changes) node[c.Key] = c.Value == null ? JValue.CreateNull() : JToken.FromObject(c.Value);
                return changes.Count > 0;
            });
        }

        /// <summary>Removes the item (with what a folder holds, and the files' content) at ExecuteQuery.</summary>
        public void DeleteObject()
        {
            ListItem self = this;
            Context.Queue(sites =>
            {
                JObject node = self.Node;
                string fileRef = (string)node["FileRef"];
                JArray all = SiteStore.Array(self.ParentList.Node, "Items");
                foreach (JObject i in all.OfType<JObject>().ToList())
                {
                    string r = (string)i["FileRef"];
                    if (i == node || (fileRef != null && r != null && SiteStore.Under("x:" + r, "x:" + fileRef)))
                    {
                        if (r != null && !IsFolder(i))
                        {
                            string path = SiteStore.ContentPath(self.Context.Url, r);
                            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                        }
                        i.Remove();
                    }
                }
                return true;
            });
        }
    }

    public class FieldStringValues
    {
        internal FieldStringValues(Dictionary<string, string> values) { FieldValues = values; }
        public Dictionary<string, string> FieldValues { get; private set; }
        public string this[string fieldName] { get { string v; return FieldValues.TryGetValue(fieldName, out v) ? v : null; } }
    }

    public class Folder : ClientObject
    {
        private readonly Web web;
        private readonly string url;
        private readonly List list;

        internal Folder(Web web, string serverRelativeUrl, List list = null)
            : base(web.Context, null)
        {
            this.web = web;
            url = (serverRelativeUrl ?? "").TrimEnd('/');
            this.list = list;
        }

        internal List List { get { return list ?? web.ListOf(url); } }

        /// <summary>The folder's item, or null for a list's root folder.</summary>
        internal JObject ItemNode
        {
            get
            {
                List l = List;
                if (SiteStore.Norm("x:" + l.RootUrl) == SiteStore.Norm("x:" + url)) return null;
                JObject i = SiteStore.Children(l.Node, "Items").FirstOrDefault(x => ListItem.IsFolder(x) && SiteStore.Norm("x:" + (string)x["FileRef"]) == SiteStore.Norm("x:" + url));
                if (i == null) throw new System.IO.FileNotFoundException("File Not Found.", url);
                return i;
            }
        }

        internal override void Fill() { JObject ignored = ItemNode; }

        public string ServerRelativeUrl { get { return url; } }
        public string Name { get { int s = url.LastIndexOf('/'); return s >= 0 ? url.Substring(s + 1) : url; } }
        public int ItemCount { get { return Children().Count(); } }

        internal IEnumerable<JObject> Children()
        {
            JObject check = ItemNode;
            return SiteStore.Children(List.Node, "Items").Where(x => SiteStore.Norm("x:" + CamlQuery.DirOf((string)x["FileRef"])) == SiteStore.Norm("x:" + url));
        }

        public ListItem ListItemAllFields
        {
            get
            {
                List l = List;
                return new ListItem(l, () => ItemNode ?? new JObject { ["FileRef"] = url, ["FileLeafRef"] = Name, ["FileSystemObjectType"] = "Folder" });
            }
        }

        public FileCollection Files
        {
            get { return new FileCollection(this, () => Children().Where(x => !ListItem.IsFolder(x)).Select(x => new File(web, (string)x["FileRef"])).ToList()); }
        }

        public FolderCollection Folders
        {
            get { return new FolderCollection(Context, () => List.Node, () => Children().Where(ListItem.IsFolder).Select(x => new Folder(web, (string)x["FileRef"], list)).ToList()); }
        }

        /// <summary>Adds a file under this folder at ExecuteQuery: an item of the list and its content in the tenant folder.</summary>
        internal File AddFile(FileCreationInformation info)
        {
            string name = info.Url ?? "";
            string fileRef = name.StartsWith("/") ? name : (name.Contains("://") ? SiteStore.ServerRelative(name) : url + "/" + name);
            byte[] content = info.Content ?? (info.ContentStream != null ? ReadAll(info.ContentStream) : new byte[0]);
            bool overwrite = info.Overwrite;
            Folder self = this;
            Context.Queue(sites =>
            {
                List l = self.List;
                JArray items = SiteStore.Array(l.Node, "Items");
                JObject existing = items.OfType<JObject>().FirstOrDefault(x => SiteStore.Norm("x:" + (string)x["FileRef"]) == SiteStore.Norm("x:" + fileRef));
                if (existing != null && !overwrite)
                    throw Missing("A file with the name " + fileRef.TrimStart('/') + " already exists.");
                DateTime now = DateTime.Now;
                string account = (self.Context.Credentials as SharePointOnlineCredentials)?.UserName;
                if (existing == null)
                {
                    existing = new JObject { ["Id"] = SiteStore.NextId(items.OfType<JObject>()), ["FileSystemObjectType"] = "File", ["Created"] = now, ["Author"] = account };
                    items.Add(existing);
                }
                existing["FileRef"] = fileRef;
                existing["FileLeafRef"] = fileRef.Substring(fileRef.LastIndexOf('/') + 1);
                existing["Modified"] = now;
                existing["Editor"] = account;
                existing["File_x0020_Size"] = content.Length;
                string path = SiteStore.ContentPath(self.Context.Url, fileRef);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, content);
                return true;
            });
            return new File(web, fileRef);
        }

        private static byte[] ReadAll(Stream s)
        {
            using (MemoryStream m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<Folder>> s) : base(c, l, s) { }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        private readonly Folder folder;
        internal FileCollection(Folder folder, Func<IEnumerable<File>> s) : base(folder.Context, () => folder.List.Node, s) { this.folder = folder; }

        public File Add(FileCreationInformation parameters) { return folder.AddFile(parameters); }
    }

    public class FileCreationInformation
    {
        public string Url { get; set; }
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
        public bool Overwrite { get; set; }
    }

    public class FileInformation : IDisposable
    {
        internal FileInformation(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
        public void Dispose() { Stream.Dispose(); }
    }

    public class File : ClientObject
    {
        private readonly Web web;
        private readonly string url;

        internal File(Web web, string serverRelativeUrl)
            : base(web.Context, null)
        {
            this.web = web;
            url = serverRelativeUrl;
        }

        internal JObject ItemNode
        {
            get
            {
                JObject i = SiteStore.Children(web.ListOf(url).Node, "Items").FirstOrDefault(x => !ListItem.IsFolder(x) && SiteStore.Norm("x:" + (string)x["FileRef"]) == SiteStore.Norm("x:" + url));
                if (i == null) throw new System.IO.FileNotFoundException("File Not Found.", url);
                return i;
            }
        }

        internal override void Fill() { JObject ignored = ItemNode; }

        public string ServerRelativeUrl { get { return url; } }
        public string Name { get { return url.Substring(url.LastIndexOf('/') + 1); } }
        public long Length { get { string p = SiteStore.ContentPath(Context.Url, url); return System.IO.File.Exists(p) ? new FileInfo(p).Length : ((long?)ItemNode["File_x0020_Size"] ?? 0); } }
        public DateTime TimeCreated { get { return (DateTime?)ItemNode["Created"] ?? DateTime.MinValue; } }
        public DateTime TimeLastModified { get { return (DateTime?)ItemNode["Modified"] ?? DateTime.MinValue; } }

        public ListItem ListItemAllFields
        {
            get { List l = web.ListOf(url); return new ListItem(l, () => ItemNode); }
        }

        /// <summary>The file's content, from sites/&lt;host&gt;/&lt;server-relative path&gt; in the tenant folder.</summary>
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            string path = SiteStore.ContentPath(context.Url, serverRelativeUrl);
            if (!System.IO.File.Exists(path))
                throw new System.Net.WebException("The remote server returned an error: (404) Not Found.", null, System.Net.WebExceptionStatus.ProtocolError, null);
            return new FileInformation(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }
    }

    public abstract class Principal : ClientObject
    {
        internal Principal(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        public int Id { get { return Int("Id"); } }
        public string Title { get { return Str("Title"); } }
        public string LoginName { get { return Str("LoginName") ?? Title; } }
        public bool IsHiddenInUI { get { return Bool("IsHiddenInUI"); } }
        public PrincipalType PrincipalType
        {
            get
            {
                PrincipalType t;
                return Enum.TryParse(Str("PrincipalType") ?? "", true, out t) ? t : (this is Group ? PrincipalType.SharePointGroup : PrincipalType.User);
            }
        }
    }

    public class User : Principal
    {
        internal User(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        public string Email { get { return Str("Email") ?? ""; } }
        public bool IsSiteAdmin { get { return Bool("IsSiteAdmin"); } set { } }

        internal static bool Matches(JObject user, string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string account = SiteStore.Account(name);
            foreach (string key in new[] { "LoginName", "Email", "Title" })
            {
                string v = (string)user[key];
                if (v != null && (string.Equals(v, name, StringComparison.OrdinalIgnoreCase) || string.Equals(SiteStore.Account(v), account, StringComparison.OrdinalIgnoreCase)))
                    return true;
            }
            return false;
        }
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        internal UserCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<User>> s) : base(c, l, s) { }

        public User GetById(int id) { return this.FirstOrDefault(u => u.Id == id) ?? throw Missing("User cannot be found."); }
        public User GetByLoginName(string loginName) { return this.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)) ?? throw Missing("User cannot be found."); }
        public User GetByEmail(string emailAddress) { return this.FirstOrDefault(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase)) ?? throw Missing("User cannot be found."); }
    }

    public class Group : Principal
    {
        private readonly Web web;

        internal Group(Web web, Func<JObject> locate) : base(web.Context, locate) { this.web = web; }

        public string Description { get { return Str("Description"); } }
        public string OwnerTitle { get { return Str("OwnerTitle"); } }
        public bool AllowMembersEditMembership { get { return Bool("AllowMembersEditMembership"); } }
        public bool AllowRequestToJoinLeave { get { return Bool("AllowRequestToJoinLeave"); } }
        public bool AutoAcceptRequestToJoinLeave { get { return Bool("AutoAcceptRequestToJoinLeave"); } }
        public bool OnlyAllowMembersViewMembership { get { return Bool("OnlyAllowMembersViewMembership"); } }
        public bool CanCurrentUserEditMembership { get { return Bool("CanCurrentUserEditMembership"); } }
        public bool CanCurrentUserManageGroup { get { return Bool("CanCurrentUserManageGroup"); } }
        public bool CanCurrentUserViewMembership { get { return Node["CanCurrentUserViewMembership"] == null || Bool("CanCurrentUserViewMembership"); } }

        /// <summary>The members: the site users whose ids the group's "Members" lists.</summary>
        public UserCollection Users
        {
            get
            {
                return new UserCollection(Context, () => Node, () => (Node["Members"] as JArray ?? new JArray()).Select(m => (int?)m ?? 0).Select(id => web.UserById(id)).ToList());
            }
        }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<Group>> s) : base(c, l, s) { }

        public Group GetById(int id) { return this.FirstOrDefault(g => g.Id == id) ?? throw Missing("Group cannot be found."); }
        public Group GetByName(string name) { return this.FirstOrDefault(g => string.Equals(g.Title, name, StringComparison.OrdinalIgnoreCase)) ?? throw Missing("Group cannot be found."); }
    }

    public class RoleDefinition : ClientObject
    {
        internal RoleDefinition(ClientRuntimeContext context, Func<JObject> locate) : base(context, locate) { }

        /// <summary>The site's role definition of that name ("RoleDefinitions"); a name the site doesn't define stands alone.</summary>
        internal static RoleDefinition ByName(SecurableObject scope, string name)
        {
            return new RoleDefinition(scope.Context, () =>
                SiteStore.Children(scope.SiteNode, "RoleDefinitions").FirstOrDefault(d => string.Equals((string)d["Name"], name, StringComparison.OrdinalIgnoreCase))
                ?? new JObject { ["Name"] = name });
        }

        public int Id { get { return Int("Id"); } }
        public string Name { get { return Str("Name"); } }
        public string Description { get { return Str("Description") ?? ""; } }
        public bool Hidden { get { return Bool("Hidden"); } }
        public int Order { get { return Int("Order"); } }
        public RoleType RoleTypeKind { get { RoleType t; return Enum.TryParse(Str("RoleTypeKind") ?? "", true, out t) ? t : RoleType.None; } }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<RoleDefinition>> s) : base(c, l, s) { }

        public RoleDefinition GetByName(string name) { return this.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw Missing("Role definition cannot be found."); }
    }

    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionBindingCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<RoleDefinition>> s) : base(c, l, s) { }
    }

    /// <summary>One entry of a securable node's "RoleAssignments": a principal (PrincipalId: a site user or group) and the names of its role definitions.</summary>
    public class RoleAssignment : ClientObject
    {
        private readonly SecurableObject scope;

        internal RoleAssignment(SecurableObject scope, int principalId)
            : base(scope.Context, () =>
            {
                JObject a = SiteStore.Children(scope.RoleNode, "RoleAssignments").FirstOrDefault(x => (int?)x["PrincipalId"] == principalId);
                if (a == null) throw Missing("Can not find the principal with id: " + principalId + ".");
                return a;
            })
        {
            this.scope = scope;
            PrincipalId = principalId;
        }

        public int PrincipalId { get; private set; }

        public Principal Member
        {
            get
            {
                JObject site = scope.SiteNode;
                Web web = scope as Web ?? (scope as List)?.ParentWeb ?? (scope as ListItem)?.ParentList.ParentWeb;
                if (SiteStore.Children(site, "Groups").Any(g => (int?)g["Id"] == PrincipalId)) return web.GroupById(PrincipalId);
                return web.UserById(PrincipalId);
            }
        }

        public RoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get
            {
                return new RoleDefinitionBindingCollection(Context, () => Node,
                    () => (Node["RoleDefinitions"] as JArray ?? new JArray()).Select(n => RoleDefinition.ByName(scope, (string)n)).ToList());
            }
        }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        internal RoleAssignmentCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<RoleAssignment>> s) : base(c, l, s) { }
    }

    /// <summary>A column ("Fields" of a list or web: InternalName, Title, TypeAsString, Hidden, ReadOnlyField, Group).</summary>
    public class Field : ClientObject
    {
        internal Field(ClientRuntimeContext context, JObject owner, string key, int index)
            : base(context, () => (JObject)((JArray)owner[key])[index]) { }

        public string InternalName { get { return Str("InternalName"); } }
        public string StaticName { get { return Str("StaticName") ?? InternalName; } }
        public string Title { get { return Str("Title") ?? InternalName; } }
        public string TypeAsString { get { return Str("TypeAsString") ?? "Text"; } }
        public bool Hidden { get { return Bool("Hidden"); } }
        public bool ReadOnlyField { get { return Bool("ReadOnlyField"); } }
        public string Group { get { return Str("Group"); } }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<Field>> s) : base(c, l, s) { }
    }

    /// <summary>A content type ("ContentTypes" of a web: Name, Group, Description).</summary>
    public class ContentType : ClientObject
    {
        internal ContentType(ClientRuntimeContext context, JObject web, int index)
            : base(context, () => (JObject)((JArray)web["ContentTypes"])[index]) { }

        public string Name { get { return Str("Name"); } }
        public string Group { get { return Str("Group"); } }
        public string Description { get { return Str("Description"); } }
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        internal ContentTypeCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<ContentType>> s) : base(c, l, s) { }
    }
}

namespace Microsoft.SharePoint.Client.Workflow
{
    /// <summary>A workflow added to a web or list ("WorkflowAssociations": Name, Enabled, Created, Modified, TaskListTitle, HistoryListTitle).</summary>
    public class WorkflowAssociation : ClientObject
    {
        internal WorkflowAssociation(ClientRuntimeContext context, JObject owner, int index)
            : base(context, () => (JObject)((JArray)owner["WorkflowAssociations"])[index]) { }

        public string Name { get { return Str("Name"); } }
        public bool Enabled { get { return Bool("Enabled"); } }
        public DateTime Created { get { return Date("Created"); } }
        public DateTime Modified { get { return Date("Modified"); } }
        public string TaskListTitle { get { return Str("TaskListTitle") ?? ""; } }
        public string HistoryListTitle { get { return Str("HistoryListTitle") ?? ""; } }
    }

    public class WorkflowAssociationCollection : ClientObjectCollection<WorkflowAssociation>
    {
        internal WorkflowAssociationCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<WorkflowAssociation>> s) : base(c, l, s) { }

        internal static WorkflowAssociationCollection Of(ClientRuntimeContext context, Func<JObject> owner)
        {
            return new WorkflowAssociationCollection(context, owner, () => { JObject o = owner(); return SiteStore.Children(o, "WorkflowAssociations").Select((a, i) => new WorkflowAssociation(context, o, i)).ToList(); });
        }
    }

    /// <summary>A workflow that can be added to the web's lists ("WorkflowTemplates": Name, Description, IsDeclarative).</summary>
    public class WorkflowTemplate : ClientObject
    {
        internal WorkflowTemplate(ClientRuntimeContext context, JObject web, int index)
            : base(context, () => (JObject)((JArray)web["WorkflowTemplates"])[index]) { }

        public string Name { get { return Str("Name"); } }
        public string Description { get { return Str("Description") ?? ""; } }
        public bool IsDeclarative { get { return Bool("IsDeclarative"); } }
    }

    public class WorkflowTemplateCollection : ClientObjectCollection<WorkflowTemplate>
    {
        internal WorkflowTemplateCollection(ClientRuntimeContext c, Func<JObject> l, Func<IEnumerable<WorkflowTemplate>> s) : base(c, l, s) { }
    }
}
