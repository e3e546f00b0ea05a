// Stand-in for Outlook's items (Microsoft.Office.Interop.Outlook): contacts, appointments and tasks that
// Items.Add makes in a folder. Save writes the item as "<EntryID>.xml" in the folder's directory, one
// element per property set, with its recipients, recurrence and attachments; attached files are copied to
// "<EntryID> attachments".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Items
    {
        internal const string AttachmentsSuffix = " attachments";

        private readonly Folder folder;

        internal Items(Folder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// A new, unsaved item of the type given (an OlItemType).
        /// </summary>
        public object Add(object type)
        {
            switch ((OlItemType)type)
            {
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem(folder);
                case OlItemType.olContactItem:
                    return new ContactItem(folder);
                default:
                    return new TaskItem(folder);
            }
        }
    }

    /// <summary>
    /// What all items share: the properties set, attachments and saving.
    /// </summary>
    public abstract class OutlookItem
    {
        private readonly Folder folder;
        private readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();

        internal OutlookItem(Folder folder)
        {
            this.folder = folder;
            Attachments = new Attachments();
        }

        internal string EntryID { get; private set; }

        public Attachments Attachments { get; private set; }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            int index = values.FindIndex(v => v.Key == name);
            return index < 0 ? default(T) : (T)values[index].Value;
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            values.RemoveAll(v => v.Key == name);
            values.Add(new KeyValuePair<string, object>(name, value));
        }

        protected virtual IEnumerable<XElement> Parts()
        {
            return Enumerable.Empty<XElement>();
        }

        /// <summary>
        /// Writes the item to its folder (again, in place, after the first time).
        /// </summary>
        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N");
            }
            XElement item = new XElement(GetType().Name, values.Where(v => v.Value != null).Select(v => new XElement(v.Key, Text(v.Value))));
            item.Add(Parts());
            if (Attachments.Files.Count > 0)
            {
                string attachmentFolder = Path.Combine(folder.Directory, EntryID + Items.AttachmentsSuffix);
                Directory.CreateDirectory(attachmentFolder);
                XElement attachments = new XElement("Attachments");
                foreach (string file in Attachments.Files)
                {
                    File.Copy(file, Path.Combine(attachmentFolder, Path.GetFileName(file)), true);
                    attachments.Add(new XElement("Attachment", Path.GetFileName(file)));
                }
                item.Add(attachments);
            }
            Directory.CreateDirectory(folder.Directory);
            new XDocument(item).Save(Path.Combine(folder.Directory, EntryID + ".xml"));
        }

        private static string Text(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("s", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(Folder folder) : base(folder)
        {
        }

        public string FirstName { get { return Get<string>(); } set { Set(value); } }
        public string LastName { get { return Get<string>(); } set { Set(value); } }
        public string MiddleName { get { return Get<string>(); } set { Set(value); } }
        public string FullName { get { return Get<string>(); } set { Set(value); } }
        public string NickName { get { return Get<string>(); } set { Set(value); } }
        public string Subject { get { return Get<string>(); } set { Set(value); } }
        public string Spouse { get { return Get<string>(); } set { Set(value); } }
        public string JobTitle { get { return Get<string>(); } set { Set(value); } }
        public string CompanyName { get { return Get<string>(); } set { Set(value); } }
        public string OfficeLocation { get { return Get<string>(); } set { Set(value); } }
        public string Department { get { return Get<string>(); } set { Set(value); } }
        public string ManagerName { get { return Get<string>(); } set { Set(value); } }
        public string BusinessTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string MobileTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string AssistantTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string HomeTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string Home2TelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string OtherTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string PrimaryTelephoneNumber { get { return Get<string>(); } set { Set(value); } }
        public string BusinessFaxNumber { get { return Get<string>(); } set { Set(value); } }
        public string HomeFaxNumber { get { return Get<string>(); } set { Set(value); } }
        public string BusinessAddressStreet { get { return Get<string>(); } set { Set(value); } }
        public string BusinessAddressCity { get { return Get<string>(); } set { Set(value); } }
        public string BusinessAddressState { get { return Get<string>(); } set { Set(value); } }
        public string BusinessAddressPostalCode { get { return Get<string>(); } set { Set(value); } }
        public string BusinessAddressCountry { get { return Get<string>(); } set { Set(value); } }
        public string HomeAddressStreet { get { return Get<string>(); } set { Set(value); } }
        public string HomeAddressCity { get { return Get<string>(); } set { Set(value); } }
        public string HomeAddressState { get { return Get<string>(); } set { Set(value); } }
        public string HomeAddressPostalCode { get { return Get<string>(); } set { Set(value); } }
        public string HomeAddressCountry { get { return Get<string>(); } set { Set(value); } }
        public string Email1Address { get { return Get<string>(); } set { Set(value); } }
        public string Email1AddressType { get { return Get<string>(); } set { Set(value); } }
        public string Email1DisplayName { get { return Get<string>(); } set { Set(value); } }
        public string Email2Address { get { return Get<string>(); } set { Set(value); } }
        public string Email2AddressType { get { return Get<string>(); } set { Set(value); } }
        public string Email2DisplayName { get { return Get<string>(); } set { Set(value); } }
        public string Email3Address { get { return Get<string>(); } set { Set(value); } }
        public string Email3AddressType { get { return Get<string>(); } set { Set(value); } }
        public string Email3DisplayName { get { return Get<string>(); } set { Set(value); } }

        /// <summary>
        /// The contact's photo, kept as its attachment.
        /// </summary>
        public void AddPicture(string path)
        {
            Attachments.Add(path);
        }
    }

    public class AppointmentItem : OutlookItem
    {
        private RecurrencePattern recurrencePattern;

        internal AppointmentItem(Folder folder) : base(folder)
        {
            Recipients = new Recipients();
        }

        public string Subject { get { return Get<string>(); } set { Set(value); } }
        public DateTime Start { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime End { get { return Get<DateTime>(); } set { Set(value); } }
        public int Duration { get { return Get<int>(); } set { Set(value); } }
        public bool AllDayEvent { get { return Get<bool>(); } set { Set(value); } }
        public string Body { get { return Get<string>(); } set { Set(value); } }
        public string Location { get { return Get<string>(); } set { Set(value); } }
        public OlImportance Importance { get { return Get<OlImportance>(); } set { Set(value); } }
        public OlMeetingStatus MeetingStatus { get { return Get<OlMeetingStatus>(); } set { Set(value); } }

        public Recipients Recipients { get; private set; }

        /// <summary>
        /// The appointment's recurrence, made on first use.
        /// </summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (recurrencePattern == null)
            {
                recurrencePattern = new RecurrencePattern();
            }
            return recurrencePattern;
        }

        protected override IEnumerable<XElement> Parts()
        {
            if (Recipients.Addresses.Count > 0)
            {
                yield return new XElement("Recipients", Recipients.Addresses.Select(a => new XElement("Recipient", a)));
            }
            if (recurrencePattern != null)
            {
                yield return new XElement("RecurrencePattern",
                    new XElement("RecurrenceType", recurrencePattern.RecurrenceType),
                    new XElement("PatternStartDate", recurrencePattern.PatternStartDate.ToString("s", CultureInfo.InvariantCulture)),
                    new XElement("PatternEndDate", recurrencePattern.PatternEndDate.ToString("s", CultureInfo.InvariantCulture)));
            }
        }
    }

    public class TaskItem : OutlookItem
    {
        internal TaskItem(Folder folder) : base(folder)
        {
        }

        public string Subject { get { return Get<string>(); } set { Set(value); } }
        public string Body { get { return Get<string>(); } set { Set(value); } }
        public DateTime StartDate { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime DueDate { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime DateCompleted { get { return Get<DateTime>(); } set { Set(value); } }
        public bool Complete { get { return Get<bool>(); } set { Set(value); } }
        public OlTaskStatus Status { get { return Get<OlTaskStatus>(); } set { Set(value); } }
        public OlImportance Importance { get { return Get<OlImportance>(); } set { Set(value); } }
        public int PercentComplete { get { return Get<int>(); } set { Set(value); } }
        public int ActualWork { get { return Get<int>(); } set { Set(value); } }
        public int TotalWork { get { return Get<int>(); } set { Set(value); } }
        public string BillingInformation { get { return Get<string>(); } set { Set(value); } }
        public string Mileage { get { return Get<string>(); } set { Set(value); } }
        public bool ReminderSet { get { return Get<bool>(); } set { Set(value); } }
        public DateTime ReminderTime { get { return Get<DateTime>(); } set { Set(value); } }
    }

    public class RecurrencePattern
    {
        public OlRecurrenceType RecurrenceType { get; set; }

        public DateTime PatternStartDate { get; set; }

        public DateTime PatternEndDate { get; set; }

        public bool NoEndDate { get; set; }
    }

    public class Recipients
    {
        internal List<string> Addresses { get; } = new List<string>();

        public Recipient Add(string name)
        {
            Addresses.Add(name);
            return new Recipient();
        }
    }

    public class Recipient
    {
    }

    public class Attachments
    {
        internal List<string> Files { get; } = new List<string>();

        /// <summary>
        /// Attaches the file at source (a path); the other arguments are Outlook's options.
        /// </summary>
        public Attachment Add(object source, object type, object position, object displayName)
        {
            Files.Add((string)source);
            return new Attachment();
        }

        internal void Add(string source)
        {
            Files.Add(source);
        }
    }

    public class Attachment
    {
    }
}
