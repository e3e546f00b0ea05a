// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): conversations, name resolution and
// contact-group expansion over the tenant folder (stubs/README.md). A conversation is the items of a
// mailbox that share a Thread-Index, or else a subject without reply prefixes. Written from the
// project's callers, with only what they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TenantStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ConversationSortOrder { TreeOrderAscending, TreeOrderDescending }

    public enum MailboxType { OneOff, Mailbox, PublicGroup, ContactGroup }

    public class ConversationIndexedItemView
    {
        public ConversationIndexedItemView(int pageSize) : this(pageSize, 0, OffsetBasePoint.Beginning) { }
        public ConversationIndexedItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint) { PageSize = pageSize; Offset = offset; }
        internal int PageSize { get; private set; }
        internal int Offset { get; private set; }
    }

    public class Conversation
    {
        internal Conversation(string id, List<Item> inFolder, List<Item> all)
        {
            Id = new ConversationId(id);
            Topic = inFolder[0].ConversationTopic;
            Func<Item, string> sender = i => { var a = i.Address("Sender") ?? i.Address("From"); return a == null ? null : a.Name; };
            UniqueSenders = new StringList(inFolder.Select(sender).Where(s => s != null).Distinct());
            GlobalUniqueSenders = new StringList(all.Select(sender).Where(s => s != null).Distinct());
            UniqueRecipients = new StringList(inFolder.SelectMany(i => i.To.Concat(i.Cc)).Select(a => a.Name).Distinct());
            GlobalMessageCount = all.Count;
            LastDeliveryTime = inFolder.Max(i => i.DateTimeReceived);
            ItemIds = inFolder.Select(i => i.Id).ToList();
            ItemClasses = new StringList(inFolder.Select(i => i.ItemClass).Distinct());
        }
        public ConversationId Id { get; private set; }
        public string Topic { get; private set; }
        public StringList UniqueSenders { get; private set; }
        public StringList GlobalUniqueSenders { get; private set; }
        public StringList UniqueRecipients { get; private set; }
        public int GlobalMessageCount { get; private set; }
        public DateTime LastDeliveryTime { get; private set; }
        public IList<ItemId> ItemIds { get; private set; }
        public StringList ItemClasses { get; private set; }
    }

    public class ConversationRequest
    {
        public ConversationId ConversationId { get; set; }
    }

    public class ConversationNode
    {
        internal ConversationNode(Item item) { Items = new List<Item> { item }; }
        public List<Item> Items { get; private set; }
    }

    public class ConversationResponse
    {
        internal ConversationResponse(ConversationId id, List<ConversationNode> nodes) { ConversationId = id; ConversationNodes = new ConversationNodeCollection(nodes); }
        public ConversationId ConversationId { get; private set; }
        public ConversationNodeCollection ConversationNodes { get; private set; }
    }

    /// <summary>The nodes of a conversation, enumerable only, as the real collection is.</summary>
    public class ConversationNodeCollection : System.Collections.ObjectModel.ReadOnlyCollection<ConversationNode>
    {
        internal ConversationNodeCollection(List<ConversationNode> nodes) : base(nodes) { }
    }

    public class GetConversationItemsResponse
    {
        internal GetConversationItemsResponse(ConversationResponse conversation) { Conversation = conversation; }
        public ConversationResponse Conversation { get; private set; }
    }

    public class ServiceResponseCollection<TResponse> : IEnumerable<TResponse>
    {
        internal readonly List<TResponse> List = new List<TResponse>();
        public IEnumerator<TResponse> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The names a resolve found (a tenant name resolves to one).</summary>
    public class NameResolutionCollection
    {
        internal NameResolutionCollection(int count) { Count = count; }
        public int Count { get; private set; }
    }

    public class ExpandGroupResults
    {
        internal ExpandGroupResults(List<EmailAddress> members) { Members = members.AsReadOnly(); }
        public System.Collections.ObjectModel.ReadOnlyCollection<EmailAddress> Members { get; private set; }
    }

    public partial class ExchangeService
    {
        /// <summary>The items of every mail folder of a mailbox, but those in the folders to ignore.</summary>
        private List<Item> MailboxItems(string mailboxDir, IEnumerable<FolderId> foldersToIgnore)
        {
            var ignore = new HashSet<string>((foldersToIgnore ?? Enumerable.Empty<FolderId>())
                .Select(f => Path.GetFullPath(Store.FolderPath(this, f.UniqueId != null || f.Mailbox != null ? f : new FolderId(f.FolderName.Value, Store.IdOf(mailboxDir).Split('/')[1])))));
            var dirs = new List<string> { mailboxDir };
            Store.Walk(mailboxDir, true, dirs.Add);
            return dirs.Where(d => !ignore.Contains(Path.GetFullPath(d)))
                .SelectMany(d => Directory.GetFiles(d, "*.eml")).Select(f => Item.Open(this, f)).ToList();
        }

        private string MailboxDirOf(FolderId folderId)
        {
            string dir = Store.FolderPath(this, folderId);
            string[] id = Store.IdOf(dir).Split('/');
            return Store.PathOf(id[0] + "/" + id[1]);
        }

        public ICollection<Conversation> FindConversation(ConversationIndexedItemView view, FolderId folderId)
        {
            string dir = Store.FolderPath(this, folderId);
            var all = MailboxItems(MailboxDirOf(folderId), null).ToLookup(i => i.ConversationId.UniqueId);
            var found = Directory.GetFiles(dir, "*.eml").Select(f => Item.Open(this, f)).GroupBy(i => i.ConversationId.UniqueId)
                .Select(g => new Conversation(g.Key, g.ToList(), all[g.Key].ToList()))
                .OrderByDescending(c => c.LastDeliveryTime).ToList();
            return found.Skip(view.Offset).Take(view.PageSize).ToList();
        }

        private ConversationResponse Conversation(string mailboxDir, ConversationId id, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder)
        {
            var items = MailboxItems(mailboxDir, foldersToIgnore).Where(i => i.ConversationId.UniqueId == id.UniqueId).OrderBy(i => i.DateTimeReceived).ToList();
            if (sortOrder == ConversationSortOrder.TreeOrderDescending) items.Reverse();
            foreach (Item i in items) i.Loaded = propertySet;
            return new ConversationResponse(id, items.Select(i => new ConversationNode(i)).ToList());
        }

        public ServiceResponseCollection<GetConversationItemsResponse> GetConversationItems(IEnumerable<ConversationRequest> conversations, PropertySet propertySet, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder)
        {
            string root = Store.MailboxRoot(DefaultMailbox);
            var r = new ServiceResponseCollection<GetConversationItemsResponse>();
            foreach (ConversationRequest c in conversations)
                r.List.Add(new GetConversationItemsResponse(Conversation(root, c.ConversationId, propertySet, foldersToIgnore, sortOrder)));
            return r;
        }

        public ConversationResponse GetConversationItems(ConversationId conversationId, PropertySet propertySet, string syncState, IEnumerable<FolderId> foldersToIgnore, ConversationSortOrder? sortOrder)
        {
            return Conversation(Store.MailboxRoot(DefaultMailbox), conversationId, propertySet, foldersToIgnore, sortOrder);
        }

        /// <summary>Names that the tenant knows: a user's, a mailbox's or a group's address, name or alias.</summary>
        public NameResolutionCollection ResolveName(string nameToResolve)
        {
            string key = (nameToResolve ?? "").Replace("SMTP:", "").Replace("smtp:", "").Trim();
            bool found = new[] { "mailboxes", "users", "groups" }.Any(kind =>
                TenantFolder.Find(TenantFolder.Load(kind), key, "PrimarySmtpAddress", "UserPrincipalName", "WindowsEmailAddress", "DisplayName", "Alias", "Name") != null);
            return new NameResolutionCollection(found ? 1 : 0);
        }

        /// <summary>The members of a contact group of a mailbox.</summary>
        public ExpandGroupResults ExpandGroup(ItemId groupId)
        {
            ContactGroup g = ContactGroup.Bind(this, groupId);
            return new ExpandGroupResults(g.Members.Select(m => m.AddressInformation).ToList());
        }
    }

    public partial class EmailAddress
    {
        /// <summary>The item of a contact group address; none for the addresses a message carries.</summary>
        public ItemId Id { get; set; }

        /// <summary>What the tenant says the address is: a group, a mailbox, or else a one-off address.</summary>
        public MailboxType? MailboxType
        {
            get
            {
                if (Id != null) return Data.MailboxType.ContactGroup;
                if (string.IsNullOrEmpty(Address)) return null;
                if (TenantFolder.Find(TenantFolder.Load("groups"), Address, "PrimarySmtpAddress", "WindowsEmailAddress") != null) return Data.MailboxType.PublicGroup;
                if (Directory.Exists(TenantFolder.MailboxPath(Address)) || TenantFolder.Find(TenantFolder.Load("mailboxes"), Address, "PrimarySmtpAddress", "UserPrincipalName") != null)
                    return Data.MailboxType.Mailbox;
                return Data.MailboxType.OneOff;
            }
        }
    }

    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Appointment"; }
    }

    public class ContactsFolder : Folder
    {
        public ContactsFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Contact"; }
    }

    public class TasksFolder : Folder
    {
        public TasksFolder(ExchangeService service) : base(service) { FolderClass = "IPF.Task"; }
    }
}

// The namespaces that callers name in a using but take no type from.
namespace Microsoft.Exchange.WebServices.Autodiscover { internal static class NamespaceMarker { } }
namespace Microsoft.Exchange.WebServices.Auth.Validation { internal static class NamespaceMarker { } }
