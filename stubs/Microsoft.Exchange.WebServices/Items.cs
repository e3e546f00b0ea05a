// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): folders and items over the tenant
// folder's mail/<smtp>/<folder>/…/<item>.eml (stubs/README.md). An item is one .eml; what a mail
// message's headers don't carry (read flag, item class, calendar, contact and task fields) stands in
// X- headers of the same file. Written from the project's callers, with only what they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName
    {
        Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks, MsgFolderRoot,
        PublicFoldersRoot, Root, JunkEmail, SearchFolders, SyncIssues, ArchiveMsgFolderRoot, ArchiveInbox,
        RecoverableItemsDeletions, RecoverableItemsPurges
    }

    public enum BodyType { HTML, Text }
    public enum Importance { Low, Normal, High }
    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public abstract class ServiceId
    {
        public string UniqueId { get; protected set; }
        public override string ToString() { return UniqueId; }
    }

    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        internal FolderId(WellKnownFolderName folderName, string mailbox) { FolderName = folderName; Mailbox = mailbox; }
        internal WellKnownFolderName? FolderName { get; private set; }
        internal string Mailbox { get; private set; }
        public static implicit operator FolderId(WellKnownFolderName folderName) { return new FolderId(folderName); }
        public static implicit operator FolderId(string uniqueId) { return new FolderId(uniqueId); }
        public override string ToString() { return UniqueId ?? FolderName.ToString(); }
    }

    public class ItemId : ServiceId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public static implicit operator ItemId(string uniqueId) { return new ItemId(uniqueId); }
    }

    public partial class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; Name = smtpAddress; }
        public EmailAddress(string name, string smtpAddress) { Name = name; Address = smtpAddress; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; } = "SMTP";
        public override string ToString() { return string.IsNullOrEmpty(Name) || Name == Address ? Address : Name + " <" + Address + ">"; }
        public static implicit operator EmailAddress(string smtpAddress) { return new EmailAddress(smtpAddress); }
    }

    public class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        private readonly List<EmailAddress> List = new List<EmailAddress>();
        internal EmailAddressCollection(IEnumerable<EmailAddress> items) { List.AddRange(items); }
        public int Count { get { return List.Count; } }
        public IEnumerator<EmailAddress> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public override string ToString() { return string.Join("; ", List.Select(a => a.Address)); }
    }

    public class MessageBody
    {
        public MessageBody() { }
        internal MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }
        public BodyType BodyType { get; set; }
        public string Text { get; set; }
        public override string ToString() { return Text; }
        public static implicit operator string(MessageBody body) { return body == null ? null : body.Text; }
        public static implicit operator MessageBody(string text) { return new MessageBody(BodyType.HTML, text); }
    }

    public class StringList : IEnumerable<string>
    {
        private readonly List<string> list = new List<string>();
        internal StringList(IEnumerable<string> strings) { list.AddRange(strings); }
        public int Count { get { return list.Count; } }
        public IEnumerator<string> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public override string ToString() { return string.Join(",", list); }
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(object value) { Value = value; }
        public object Value { get; private set; }
    }

    public class ExtendedPropertyCollection : List<ExtendedProperty> { }

    /// <summary>A folder or an item, with the property reads that search filters, sorting and TryGetProperty share.</summary>
    public abstract class ServiceObject
    {
        internal ExchangeService Service;
        internal PropertySet Loaded;

        /// <summary>The value of a schema property, by its name.</summary>
        internal abstract object Get(string name);
        internal abstract object GetExtended(ExtendedPropertyDefinition definition);

        internal object GetValue(PropertyDefinitionBase property)
        {
            var e = property as ExtendedPropertyDefinition;
            return e != null ? GetExtended(e) : Get(((PropertyDefinition)property).Name);
        }

        public ExtendedPropertyCollection ExtendedProperties
        {
            get
            {
                var c = new ExtendedPropertyCollection();
                if (Loaded != null)
                    foreach (var e in Loaded.OfType<ExtendedPropertyDefinition>())
                    {
                        object v = GetExtended(e);
                        if (v != null) c.Add(new ExtendedProperty(v));
                    }
                return c;
            }
        }

        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T propertyValue)
        {
            object v = GetValue(propertyDefinition);
            if (v == null) { propertyValue = default(T); return false; }
            propertyValue = v is T ? (T)v : (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }

        public void Load() { Load(PropertySet.FirstClassProperties); }
        public void Load(PropertySet propertySet) { Loaded = propertySet; Reload(); }
        internal abstract void Reload();
    }

    public class Folder : ServiceObject
    {
        internal string Dir;
        private JObject meta;

        internal Folder(ExchangeService service, string dir) { Service = service; Dir = dir; }

        public Folder(ExchangeService service) { Service = service; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name) { return Bind(service, new FolderId(name)); }
        public static Folder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet) { return Bind(service, new FolderId(name), propertySet); }
        public static Folder Bind(ExchangeService service, FolderId id) { return Bind(service, id, PropertySet.FirstClassProperties); }
        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return new Folder(service, Store.FolderPath(service, id)) { Loaded = propertySet };
        }

        internal override void Reload() { meta = null; }

        /// <summary>The folder's own small file .folder.json (its class); empty when missing.</summary>
        internal JObject Meta
        {
            get
            {
                if (meta == null)
                {
                    string f = Path.Combine(Dir, ".folder.json");
                    meta = File.Exists(f) ? JObject.Parse(File.ReadAllText(f)) : new JObject();
                }
                return meta;
            }
        }

        private string displayName;
        public string DisplayName
        {
            get { return displayName ?? (Dir == null ? null : IsMailboxRoot ? "Top of Information Store" : Path.GetFileName(Dir)); }
            set { displayName = value; }
        }

        private bool IsMailboxRoot { get { return Path.GetFileName(Path.GetDirectoryName(Dir)) == "mail"; } }

        public FolderId Id { get { return Dir == null ? null : new FolderId(Store.IdOf(Dir)); } }
        /// <summary>The host of the service that holds the folder (the PST runner names its public folders' paths by it).</summary>
        public string Server { get { return Service.Url == null ? string.Empty : Service.Url.Host; } }
        public FolderId ParentFolderId { get { return IsMailboxRoot ? Id : new FolderId(Store.IdOf(Path.GetDirectoryName(Dir))); } }

        private string folderClass;
        public string FolderClass
        {
            get
            {
                if (folderClass != null) return folderClass;
                string c = (string)Meta["FolderClass"];
                if (c != null) return c;
                switch (Path.GetFileName(Dir))
                {
                    case "Calendar": return "IPF.Appointment";
                    case "Contacts": return "IPF.Contact";
                    case "Tasks": return "IPF.Task";
                    case "Notes": return "IPF.StickyNote";
                    case "Journal": return "IPF.Journal";
                    default: return "IPF.Note";
                }
            }
            set { folderClass = value; }
        }

        private IEnumerable<string> Files { get { return Directory.GetFiles(Dir, "*.eml"); } }
        public int TotalCount { get { return Files.Count(); } }
        public int ChildFolderCount { get { int n = 0; Store.Walk(Dir, false, d => n++); return n; } }
        public int UnreadCount { get { return Files.Count(f => !Item.Open(Service, f).IsRead); } }

        internal override object Get(string name)
        {
            switch (name)
            {
                case "DisplayName": return DisplayName;
                case "FolderClass": return FolderClass;
                case "TotalCount": return TotalCount;
                case "ChildFolderCount": return ChildFolderCount;
                case "UnreadCount": return UnreadCount;
                default: return null;
            }
        }

        internal override object GetExtended(ExtendedPropertyDefinition d)
        {
            switch (d.Tag)
            {
                case 0x66B5: // the folder's path under the mailbox
                    string path = "\\" + Store.IdOf(Dir).Split(new[] { '/' }, 3).Skip(2).FirstOrDefault();
                    return path == "\\" ? "" : path.Replace('/', '\\');
                case 0x0E08: // the size of the folder's items
                    return Files.Sum(f => new FileInfo(f).Length);
                case 0x10F4: // hidden
                    return Path.GetFileName(Dir).StartsWith(".");
                default: return null;
            }
        }

        public FindFoldersResults FindFolders(FolderView view) { return Service.FindFolders(Id, view); }
        public FindFoldersResults FindFolders(SearchFilter searchFilter, FolderView view) { return Service.FindFolders(Id, searchFilter, view); }
        public FindItemsResults<Item> FindItems(ItemView view) { return Service.FindItems(Id, view); }
        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view) { return Service.FindItems(Id, searchFilter, view); }

        /// <summary>Creates the folder under a parent: a new directory.</summary>
        public void Save(FolderId parentFolderId) { Save(Store.FolderPath(Service, parentFolderId)); }
        public void Save(WellKnownFolderName parentFolderName) { Save(new FolderId(parentFolderName)); }

        private void Save(string parent)
        {
            string dir = Path.Combine(parent, displayName);
            if (Directory.Exists(dir))
                throw new ServiceResponseException("A folder with the specified name already exists.");
            Directory.CreateDirectory(dir);
            Dir = dir; displayName = null;
            WriteMeta();
        }

        /// <summary>The folder's class, in .folder.json.</summary>
        private void WriteMeta()
        {
            if (folderClass == null) return;
            Meta["FolderClass"] = folderClass;
            File.WriteAllText(Path.Combine(Dir, ".folder.json"), Meta.ToString());
        }
    }
}
