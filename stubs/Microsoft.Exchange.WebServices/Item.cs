// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): items, each one .eml file of the
// tenant folder (stubs/README.md), read with the plain MIME reader in Mime.cs. Written from the project's
// callers, with only what they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data
{
    public partial class Item : ServiceObject
    {
        internal string File;
        internal MimePart Msg = new MimePart();
        private byte[] raw;
        private string body;
        private bool html;
        private AttachmentCollection attachments;

        public Item(ExchangeService service) { Service = service; }

        /// <summary>An item of a file, as the class its item class names.</summary>
        internal static Item Open(ExchangeService service, string file)
        {
            Item i = FromBytes(service, System.IO.File.ReadAllBytes(file));
            i.File = file;
            return i;
        }

        private static Item FromBytes(ExchangeService service, byte[] raw)
        {
            MimePart m = Mime.Parse(raw);
            string cls = m.Header("X-Item-Class") ?? "IPM.Note";
            Item i;
            if (cls.StartsWith("IPM.Appointment")) i = new Appointment(service);
            else if (cls.StartsWith("IPM.Contact")) i = new Contact(service);
            else if (cls.StartsWith("IPM.Task")) i = new Task(service);
            else if (cls.StartsWith("IPM.Schedule.Meeting.Request")) i = new MeetingRequest(service);
            else if (cls.StartsWith("IPM.Schedule.Meeting.Resp")) i = new MeetingResponse(service);
            else if (cls.StartsWith("IPM.Post")) i = new PostItem(service);
            else i = new EmailMessage(service);
            i.raw = raw;
            i.Read(m);
            return i;
        }

        private void Read(MimePart m)
        {
            Msg = m;
            var leaves = m.Leaves().ToList();
            MimePart h = leaves.FirstOrDefault(l => l.Text != null && l.ContentType == "text/html");
            MimePart t = leaves.FirstOrDefault(l => l.Text != null && l.ContentType == "text/plain");
            html = h != null;
            body = h != null ? h.Text : t != null ? t.Text : "";
            textBody = t != null ? t.Text : null;
            attachments = new AttachmentCollection(this);
            foreach (MimePart a in leaves.Where(l => l.IsAttachment))
            {
                byte[] content = a.Content ?? Encoding.UTF8.GetBytes(a.Text ?? "");
                if (a.ContentType == "message/rfc822")
                {
                    Item inner = FromBytes(Service, content);
                    attachments.List.Add(new ItemAttachment { Owner = this, Item = inner, Name = a.FileName ?? inner.Subject, ContentType = a.ContentType, Size = content.Length });
                }
                else
                    attachments.List.Add(new FileAttachment(this, a.FileName ?? "attachment", content) { ContentType = a.ContentType });
            }
        }

        internal override void Reload()
        {
            if (File != null) Read(Mime.Parse(System.IO.File.ReadAllBytes(File)));
        }

        public static Item Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            string f = Store.PathOf(id.UniqueId);
            if (!System.IO.File.Exists(f))
                throw new ServiceResponseException("The specified object was not found in the store.");
            Item i = Open(service, f);
            i.Loaded = propertySet;
            return i;
        }

        internal static T Bind<T>(ExchangeService service, ItemId id, PropertySet propertySet) where T : Item
        {
            Item i = Bind(service, id, propertySet);
            var t = i as T;
            if (t == null)
                throw new ServiceLocalException("The item type returned by the service (" + i.GetType().Name + ") isn't compatible with the requested item type (" + typeof(T).Name + ").");
            return t;
        }

        internal string H(string name) { return Msg.Header(name); }
        internal void H(string name, string value) { Msg.SetHeader(name, value); }
        internal DateTime D(string name) { return Mime.ParseDate(H(name)); }
        internal void D(string name, DateTime value) { H(name, Mime.FormatDate(value)); }

        public ItemId Id { get { return File == null ? null : new ItemId(Store.IdOf(File)); } }
        public FolderId ParentFolderId { get { return File == null ? null : new FolderId(Store.IdOf(Path.GetDirectoryName(File))); } }

        public string Subject { get { return H("Subject"); } set { H("Subject", value); } }
        public MessageBody Body { get { return new MessageBody(html ? BodyType.HTML : BodyType.Text, body); } set { html = value == null || value.BodyType == BodyType.HTML; body = value == null ? null : value.Text; } }
        private string textBody;
        public TextBody TextBody { get { return new TextBody(textBody ?? (html ? TextBody.StripTags(body) : body)); } }
        public string ItemClass { get { return H("X-Item-Class") ?? DefaultClass; } set { H("X-Item-Class", value); } }
        internal virtual string DefaultClass { get { return "IPM.Note"; } }
        public DateTime DateTimeSent { get { return D("Date"); } }
        public DateTime DateTimeReceived { get { return H("X-Received-Date") != null ? D("X-Received-Date") : D("Date"); } }
        public DateTime DateTimeCreated { get { return DateTimeReceived; } }
        public DateTime LastModifiedTime { get { return File == null ? DateTime.Now : System.IO.File.GetLastWriteTime(File); } }
        public int Size { get { return File == null ? 0 : (int)new FileInfo(File).Length; } }
        public bool HasAttachments { get { return attachments != null && attachments.Count > 0; } }
        public AttachmentCollection Attachments { get { return attachments ?? (attachments = new AttachmentCollection(this)); } }
        public Importance Importance
        {
            get { Importance i; return Enum.TryParse(H("Importance"), true, out i) ? i : Importance.Normal; }
            set { H("Importance", value.ToString()); }
        }
        public Sensitivity Sensitivity
        {
            get { Sensitivity s; return Enum.TryParse((H("Sensitivity") ?? "").Replace("Company-", ""), true, out s) ? s : Sensitivity.Normal; }
            set { H("Sensitivity", value.ToString()); }
        }
        public StringList Categories
        {
            get { return new StringList((H("Keywords") ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)); }
            set { H("Keywords", value == null ? null : string.Join(", ", value)); }
        }
        public string DisplayTo { get { return string.Join("; ", To.Select(a => a.Name ?? a.Address)); } }
        public string DisplayCc { get { return string.Join("; ", Cc.Select(a => a.Name ?? a.Address)); } }
        public string InReplyTo { get { return H("In-Reply-To"); } }
        public bool IsFromMe { get { var f = Mime.Addresses(H("From")).FirstOrDefault(); return f != null && File != null && string.Equals(f.Address, Store.IdOf(File).Split('/')[1], StringComparison.OrdinalIgnoreCase); } }
        /// <summary>The file itself; set, the item takes the given message's headers, body and attachments.</summary>
        public MimeContent MimeContent
        {
            get { return new MimeContent("UTF-8", File != null ? System.IO.File.ReadAllBytes(File) : raw ?? new byte[0]); }
            set { raw = value.Content; Read(Mime.Parse(value.Content)); }
        }
        public string LastModifiedName { get { return H("X-Last-Modified-Name") ?? (Address("From") ?? new EmailAddress()).Name; } }

        /// <summary>The conversation: its Thread-Index when the message has one, else its subject without reply prefixes.</summary>
        public ConversationId ConversationId
        {
            get
            {
                using (var sha = System.Security.Cryptography.SHA1.Create())
                    return new ConversationId(Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(ConversationKey))));
            }
        }
        internal string ConversationTopic { get { return H("Thread-Topic") ?? Topic(Subject); } }
        internal string ConversationKey
        {
            get
            {
                string ti = H("Thread-Index");
                return ti != null && ti.Length >= 30 ? ti.Substring(0, 30) : Topic(Subject).ToLowerInvariant();
            }
        }
        internal static string Topic(string subject)
        {
            string s = (subject ?? "").Trim();
            while (true)
            {
                int c = s.IndexOf(':');
                if (c > 0 && c <= 4 && s.Substring(0, c).All(char.IsLetter)) s = s.Substring(c + 1).Trim(); else return s;
            }
        }

        internal EmailAddressCollection To { get { return new EmailAddressCollection(Mime.Addresses(H("To"))); } }
        internal EmailAddressCollection Cc { get { return new EmailAddressCollection(Mime.Addresses(H("Cc"))); } }
        internal EmailAddressCollection Bcc { get { return new EmailAddressCollection(Mime.Addresses(H("Bcc"))); } }
        internal bool IsRead { get { return string.Equals(H("X-Is-Read"), "true", StringComparison.OrdinalIgnoreCase); } set { H("X-Is-Read", value ? "true" : "false"); } }

        internal override object Get(string name)
        {
            switch (name)
            {
                case "Id": return Id;
                case "Subject": return Subject;
                case "Body": return body;
                case "TextBody": return TextBody.Text;
                case "ItemClass": return ItemClass;
                case "DateTimeSent": return DateTimeSent;
                case "DateTimeReceived": return DateTimeReceived;
                case "DateTimeCreated": return DateTimeCreated;
                case "LastModifiedTime": return LastModifiedTime;
                case "Size": return Size;
                case "HasAttachments": return HasAttachments;
                case "Attachments": return Attachments;
                case "Importance": return Importance;
                case "Sensitivity": return Sensitivity;
                case "Categories": return Categories;
                case "DisplayTo": return DisplayTo;
                case "DisplayCc": return DisplayCc;
                case "InReplyTo": return InReplyTo;
                case "IsFromMe": return IsFromMe;
                case "ConversationId": return ConversationId.UniqueId;
                case "ConversationTopic": return ConversationTopic;
                case "IsRead": return IsRead;
                case "InternetMessageId": return H("Message-ID");
                case "From": return H("From");
                case "Sender": return H("Sender") ?? H("From");
                case "ToRecipients": return H("To");
                case "CcRecipients": return H("Cc");
                case "BccRecipients": return H("Bcc");
                case "MimeContent": return MimeContent;
                default: return H("X-" + name);
            }
        }

        internal override object GetExtended(ExtendedPropertyDefinition d)
        {
            switch (d.Tag)
            {
                case 0x0C1A: return (Mime.Addresses(H("Sender") ?? H("From")).FirstOrDefault() ?? new EmailAddress()).Name; // sender name
                case 0x0C1E: return "SMTP"; // sender address type
                case 0x0E07: return IsRead ? 1 : 0; // message flags: read
                case 0x0E08: return (long)Size;
                case 0x1000: return TextBody.Text;
                case 0x10F4: return false;
                case 0x1081: // last verb executed: 102 reply, 103 reply all, 104 forward
                    int v; return int.TryParse(H("X-Last-Verb-Executed"), out v) ? (object)v : null;
                default: return H("X-Tag-" + d.Tag.ToString("X4"));
            }
        }

        private byte[] Serialize()
        {
            if (H("Date") == null) D("Date", DateTime.Now);
            if (H("Message-ID") == null) H("Message-ID", "<" + Guid.NewGuid().ToString("N") + "@tenant.local>");
            if (recurrence != null) X("Recurrence", recurrence.Format());
            if (H("X-Item-Class") == null && DefaultClass != "IPM.Note") H("X-Item-Class", DefaultClass);
            return Mime.Write(Msg, html, body, Attachments.Select(a => Tuple.Create(a.Name, a.ContentType,
                a is FileAttachment ? ((FileAttachment)a).Content : ((ItemAttachment)a).Item.MimeContent.Content)).ToList());
        }

        /// <summary>Saves a new item in a folder as a new .eml.</summary>
        public void Save(FolderId parentFolderId)
        {
            string dir = Store.FolderPath(Service, parentFolderId);
            byte[] data = Serialize();
            File = Store.NewFile(dir);
            System.IO.File.WriteAllBytes(File, data);
        }

        internal EmailAddress Address(string header)
        {
            return Mime.Addresses(H(header)).FirstOrDefault();
        }
    }

    public class TextBody : MessageBody
    {
        public TextBody(string text) : base(BodyType.Text, text) { }

        internal static string StripTags(string html)
        {
            if (html == null) return null;
            string s = System.Text.RegularExpressions.Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", "", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            s = System.Text.RegularExpressions.Regex.Replace(s, "<br\\s*/?>|</p>|</div>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]+>", "");
            return System.Net.WebUtility.HtmlDecode(s).Trim();
        }
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content) { Content = content; }
        public byte[] Content { get; private set; }
        public override string ToString() { return Encoding.UTF8.GetString(Content); }
    }

    public class ConversationId : ServiceId
    {
        public ConversationId(string uniqueId) { UniqueId = uniqueId; }
        public static implicit operator ConversationId(string uniqueId) { return new ConversationId(uniqueId); }
        public static implicit operator string(ConversationId conversationId) { return conversationId == null ? null : conversationId.UniqueId; }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        public static new EmailMessage Bind(ExchangeService service, ItemId id) { return Bind<EmailMessage>(service, id, PropertySet.FirstClassProperties); }
        public static new EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<EmailMessage>(service, id, propertySet); }

        public EmailAddress From { get { return Address("From"); } set { H("From", value == null ? null : Mime.FormatAddresses(new[] { value })); } }
        public EmailAddress Sender { get { return Address("Sender") ?? Address("From"); } set { H("Sender", value == null ? null : Mime.FormatAddresses(new[] { value })); } }
        public EmailAddressCollection ToRecipients { get { return To; } }
        public EmailAddressCollection CcRecipients { get { return Cc; } }
        public EmailAddressCollection BccRecipients { get { return Bcc; } }
        public string InternetMessageId { get { return H("Message-ID"); } }
        public EmailAddress ReceivedRepresenting { get { return Address("X-Received-Representing") ?? (File == null ? null : new EmailAddress(Store.IdOf(File).Split('/')[1])); } }
        public InternetMessageHeaderCollection InternetMessageHeaders
        {
            get { var c = new InternetMessageHeaderCollection(); c.AddRange(Msg.Headers.Where(h => !h.Key.StartsWith("X-", StringComparison.Ordinal) || h.Key.StartsWith("X-MS-", StringComparison.Ordinal)).Select(h => new InternetMessageHeader(h.Key, h.Value))); return c; }
        }
        public new bool IsRead { get { return base.IsRead; } set { base.IsRead = value; } }
    }

    public class PostItem : Item
    {
        internal PostItem(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Post"; } }
        public static new PostItem Bind(ExchangeService service, ItemId id) { return Bind<PostItem>(service, id, PropertySet.FirstClassProperties); }
        public static new PostItem Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<PostItem>(service, id, propertySet); }
        public EmailAddress From { get { return Address("From"); } }
        public EmailAddress Sender { get { return Address("Sender") ?? Address("From"); } }
        public DateTime PostedTime { get { return DateTimeSent; } }
        public new bool IsRead { get { return base.IsRead; } set { base.IsRead = value; } }
    }

    public class InternetMessageHeader
    {
        internal InternetMessageHeader(string name, string value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class InternetMessageHeaderCollection : List<InternetMessageHeader> { }

    public abstract class Attachment
    {
        internal Item Owner;
        public string Name { get; set; }
        public string ContentType { get; set; }
        public int Size { get; internal set; }
        public string ContentLocation { get; set; }
        public DateTime LastModifiedTime { get { return Owner.LastModifiedTime; } }
        public string Id { get { return Owner.Id + "#" + Name; } }
        public void Load() { }
    }

    public class FileAttachment : Attachment
    {
        internal FileAttachment(Item owner, string name, byte[] content) { Owner = owner; Name = name; Content = content; Size = content.Length; }
        public byte[] Content { get; private set; }
        public bool IsContactPhoto { get { return Name == "ContactPicture.jpg"; } }
        public void Load(string fileName) { System.IO.File.WriteAllBytes(fileName, Content); }
        public void Load(Stream stream) { stream.Write(Content, 0, Content.Length); }
    }

    /// <summary>A message attached to a message (a message/rfc822 part).</summary>
    public class ItemAttachment : Attachment
    {
        public Item Item { get; internal set; }
        public void Load(IEnumerable<PropertyDefinitionBase> additionalProperties) { }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly Item owner;
        internal readonly List<Attachment> List = new List<Attachment>();
        internal AttachmentCollection(Item owner) { this.owner = owner; }
        public int Count { get { return List.Count; } }
        public IEnumerator<Attachment> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }
}
