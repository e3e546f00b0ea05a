// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): the item kinds beside mail messages
// (appointments, meeting requests and responses, contacts, contact groups, tasks, posts), each one .eml
// of the tenant folder whose fields stand in X-<Property> headers (stubs/README.md). Written from the
// project's callers, with only what they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF }
    public enum AppointmentType { Single, Occurrence, Exception, RecurringMaster }
    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }
    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Day, Weekday, WeekendDay }
    public enum DayOfTheWeekIndex { First, Second, Third, Fourth, Last }
    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }
    public enum PhoneNumberKey { AssistantPhone, BusinessFax, BusinessPhone, CarPhone, HomeFax, HomePhone, HomePhone2, MobilePhone, OtherTelephone, PrimaryPhone }
    public enum PhysicalAddressKey { Business, Home }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKey { ImAddress1, ImAddress2 }
    public enum FileAsMapping { None, SurnameCommaGivenName, GivenNameSpaceSurname, Company, SurnameCommaGivenNameCompany, CompanySurnameGivenName }

    /// <summary>The typed X-&lt;Property&gt; headers that hold the fields of the item kinds.</summary>
    public partial class Item
    {
        internal string X(string name) { return H("X-" + name); }
        internal void X(string name, object value)
        {
            H("X-" + name, value == null ? null : value is DateTime ? Mime.FormatDate((DateTime)value) : Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        internal DateTime? XDate(string name) { string v = X(name); return v == null ? (DateTime?)null : Mime.ParseDate(v); }
        internal int? XInt(string name) { int i; return int.TryParse(X(name), out i) ? i : (int?)null; }
        internal bool XBool(string name) { return string.Equals(X(name), "true", StringComparison.OrdinalIgnoreCase); }
        internal T XEnum<T>(string name, T none) where T : struct { T v; return Enum.TryParse(X(name), true, out v) ? v : none; }
        internal StringList XList(string name) { return new StringList((X(name) ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)); }
        internal AttendeeCollection Attendees(string name) { return new AttendeeCollection(this, name); }
        private Recurrence recurrence;
        internal Recurrence XRecurrence
        {
            get { return recurrence ?? (recurrence = Recurrence.Parse(X("Recurrence"))); }
            set { recurrence = value; X("Recurrence", value == null ? null : value.Format()); }
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            if (extendedPropertyDefinition.Tag == 0x0E07) IsRead = (Convert.ToInt32(value) & 1) != 0; // message flags: read
            else H("X-Tag-" + extendedPropertyDefinition.Tag.ToString("X4"), Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

    public class Attendee : EmailAddress
    {
        internal Attendee(EmailAddress a) : base(a.Name, a.Address) { }
    }

    public class AttendeeCollection : IEnumerable<Attendee>
    {
        private readonly Item owner; private readonly string header;
        internal AttendeeCollection(Item owner, string header) { this.owner = owner; this.header = header; }
        private List<Attendee> List { get { return Mime.Addresses(owner.X(header)).Select(a => new Attendee(a)).ToList(); } }
        public int Count { get { return List.Count; } }
        public IEnumerator<Attendee> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A recurrence pattern, kept as "Pattern;Key=Value;…" in the X-Recurrence header
    /// (Interval, Days, DayOfMonth, DayOfTheWeek, Index, Month, Start, End, Count).</summary>
    public abstract class Recurrence
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
        public bool HasEnd { get { return EndDate.HasValue || NumberOfOccurrences.HasValue; } }

        internal string Format()
        {
            string name = GetType().Name.Replace("Pattern", "");
            var p = new List<string> { name };
            var i = this as IntervalPattern; if (i != null) p.Add("Interval=" + i.Interval);
            var w = this as WeeklyPattern; if (w != null) p.Add("Days=" + string.Join(",", w.DaysOfTheWeek));
            var m = this as MonthlyPattern; if (m != null) p.Add("DayOfMonth=" + m.DayOfMonth);
            var rm = this as RelativeMonthlyPattern; if (rm != null) { p.Add("DayOfTheWeek=" + rm.DayOfTheWeek); p.Add("Index=" + rm.DayOfTheWeekIndex); }
            var y = this as YearlyPattern; if (y != null) { p.Add("Month=" + (int)y.Month); p.Add("DayOfMonth=" + y.DayOfMonth); }
            var ry = this as RelativeYearlyPattern; if (ry != null) { p.Add("Month=" + (int)ry.Month); p.Add("DayOfTheWeek=" + ry.DayOfTheWeek); p.Add("Index=" + ry.DayOfTheWeekIndex); }
            p.Add("Start=" + StartDate.ToString("s", CultureInfo.InvariantCulture));
            if (EndDate.HasValue) p.Add("End=" + EndDate.Value.ToString("s", CultureInfo.InvariantCulture));
            if (NumberOfOccurrences.HasValue) p.Add("Count=" + NumberOfOccurrences.Value);
            return string.Join(";", p);
        }

        internal static Recurrence Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] parts = text.Split(';');
            var kv = parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            Func<string, string> v = k => kv.ContainsKey(k) ? kv[k] : null;
            Func<string, int> n = k => v(k) == null ? 1 : int.Parse(v(k), CultureInfo.InvariantCulture);
            Func<string, DayOfTheWeek> day = k => (DayOfTheWeek)Enum.Parse(typeof(DayOfTheWeek), v(k), true);
            Recurrence r;
            switch (parts[0].Trim())
            {
                case "Daily": r = new DailyPattern { Interval = n("Interval") }; break;
                case "Weekly":
                    var w = new WeeklyPattern { Interval = n("Interval") };
                    foreach (string d in (v("Days") ?? "").Split(',').Where(d => d.Trim().Length > 0)) w.DaysOfTheWeek.Add((DayOfTheWeek)Enum.Parse(typeof(DayOfTheWeek), d.Trim(), true));
                    r = w; break;
                case "Monthly": r = new MonthlyPattern { Interval = n("Interval"), DayOfMonth = n("DayOfMonth") }; break;
                case "RelativeMonthly":
                    r = new RelativeMonthlyPattern { Interval = n("Interval"), DayOfTheWeek = day("DayOfTheWeek"), DayOfTheWeekIndex = (DayOfTheWeekIndex)Enum.Parse(typeof(DayOfTheWeekIndex), v("Index"), true) }; break;
                case "Yearly": r = new YearlyPattern { Month = (Month)n("Month"), DayOfMonth = n("DayOfMonth") }; break;
                case "RelativeYearly":
                    r = new RelativeYearlyPattern { Month = (Month)n("Month"), DayOfTheWeek = day("DayOfTheWeek"), DayOfTheWeekIndex = (DayOfTheWeekIndex)Enum.Parse(typeof(DayOfTheWeekIndex), v("Index"), true) }; break;
                default: return null;
            }
            if (v("Start") != null) r.StartDate = DateTime.Parse(v("Start"), CultureInfo.InvariantCulture);
            if (v("End") != null) r.EndDate = DateTime.Parse(v("End"), CultureInfo.InvariantCulture);
            if (v("Count") != null) r.NumberOfOccurrences = n("Count");
            return r;
        }

        public abstract class IntervalPattern : Recurrence
        {
            public int Interval { get; set; }
        }

        public sealed class DailyPattern : IntervalPattern { }

        public sealed class WeeklyPattern : IntervalPattern
        {
            public DayOfTheWeekCollection DaysOfTheWeek { get; } = new DayOfTheWeekCollection();
        }

        public sealed class MonthlyPattern : IntervalPattern
        {
            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeMonthlyPattern : IntervalPattern
        {
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }

        public sealed class YearlyPattern : Recurrence
        {
            public Month Month { get; set; }
            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeYearlyPattern : Recurrence
        {
            public Month Month { get; set; }
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }
    }

    public class DayOfTheWeekCollection : IEnumerable<DayOfTheWeek>
    {
        private readonly List<DayOfTheWeek> list = new List<DayOfTheWeek>();
        public int Count { get { return list.Count; } }
        public DayOfTheWeek this[int index] { get { return list[index]; } }
        internal void Add(DayOfTheWeek day) { list.Add(day); }
        public IEnumerator<DayOfTheWeek> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Appointment"; } }
        public static new Appointment Bind(ExchangeService service, ItemId id) { return Bind<Appointment>(service, id, PropertySet.FirstClassProperties); }
        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<Appointment>(service, id, propertySet); }

        public DateTime Start { get { return XDate("Start") ?? DateTime.MinValue; } set { X("Start", value); } }
        public DateTime End { get { return XDate("End") ?? DateTime.MinValue; } set { X("End", value); } }
        public TimeSpan Duration { get { return End - Start; } }
        public string Location { get { return X("Location"); } set { X("Location", value); } }
        public EmailAddress Organizer { get { return Mime.Addresses(X("Organizer") ?? H("From")).FirstOrDefault(); } }
        public AttendeeCollection RequiredAttendees { get { return Attendees("RequiredAttendees"); } }
        public AttendeeCollection OptionalAttendees { get { return Attendees("OptionalAttendees"); } }
        public bool IsAllDayEvent { get { return XBool("IsAllDayEvent"); } set { X("IsAllDayEvent", value); } }
        public bool IsRecurring { get { return X("Recurrence") != null; } }
        public bool IsReminderSet { get { return XBool("IsReminderSet"); } set { X("IsReminderSet", value); } }
        public DateTime ReminderDueBy { get { return XDate("ReminderDueBy") ?? Start.AddMinutes(-ReminderMinutesBeforeStart); } }
        public int ReminderMinutesBeforeStart { get { return XInt("ReminderMinutesBeforeStart") ?? 15; } set { X("ReminderMinutesBeforeStart", value); } }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get { return XEnum("LegacyFreeBusyStatus", LegacyFreeBusyStatus.Busy); } set { X("LegacyFreeBusyStatus", value); } }
        public AppointmentType AppointmentType { get { return XEnum("AppointmentType", IsRecurring ? AppointmentType.RecurringMaster : AppointmentType.Single); } }
        public int AppointmentState { get { return XInt("AppointmentState") ?? (RequiredAttendees.Count + OptionalAttendees.Count > 0 ? 1 : 0); } }
        public int AppointmentSequenceNumber { get { return XInt("AppointmentSequenceNumber") ?? 0; } }
        public bool MeetingRequestWasSent { get { return XBool("MeetingRequestWasSent"); } }
        public Recurrence Recurrence { get { return XRecurrence; } }

        internal override object Get(string name)
        {
            if (name == "Start") return Start;
            if (name == "End") return End;
            return base.Get(name);
        }
    }

    public class MeetingRequest : EmailMessage
    {
        internal MeetingRequest(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Schedule.Meeting.Request"; } }
        public static new MeetingRequest Bind(ExchangeService service, ItemId id) { return Bind<MeetingRequest>(service, id, PropertySet.FirstClassProperties); }
        public static new MeetingRequest Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<MeetingRequest>(service, id, propertySet); }

        public DateTime Start { get { return XDate("Start") ?? DateTime.MinValue; } }
        public DateTime End { get { return XDate("End") ?? DateTime.MinValue; } }
        public TimeSpan Duration { get { return End - Start; } }
        public string Location { get { return X("Location"); } }
        public EmailAddress Organizer { get { return Mime.Addresses(X("Organizer") ?? H("From")).FirstOrDefault(); } }
        public AttendeeCollection RequiredAttendees { get { return Attendees("RequiredAttendees"); } }
        public AttendeeCollection OptionalAttendees { get { return Attendees("OptionalAttendees"); } }
        public bool IsAllDayEvent { get { return XBool("IsAllDayEvent"); } }
        public bool IsRecurring { get { return X("Recurrence") != null; } }
        public DateTime ReminderDueBy { get { return XDate("ReminderDueBy") ?? Start.AddMinutes(-ReminderMinutesBeforeStart); } }
        public int ReminderMinutesBeforeStart { get { return XInt("ReminderMinutesBeforeStart") ?? 15; } }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get { return XEnum("LegacyFreeBusyStatus", LegacyFreeBusyStatus.Busy); } }
        public AppointmentType AppointmentType { get { return XEnum("AppointmentType", IsRecurring ? AppointmentType.RecurringMaster : AppointmentType.Single); } }
        public int AppointmentState { get { return XInt("AppointmentState") ?? 3; } }
        public int AppointmentSequenceNumber { get { return XInt("AppointmentSequenceNumber") ?? 0; } }
        public bool MeetingRequestWasSent { get { return !string.Equals(X("MeetingRequestWasSent"), "false", StringComparison.OrdinalIgnoreCase); } }
        public Recurrence Recurrence { get { return XRecurrence; } }
    }

    public class MeetingResponse : EmailMessage
    {
        internal MeetingResponse(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Schedule.Meeting.Resp.Pos"; } }
        public static new MeetingResponse Bind(ExchangeService service, ItemId id) { return Bind<MeetingResponse>(service, id, PropertySet.FirstClassProperties); }
        public static new MeetingResponse Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<MeetingResponse>(service, id, propertySet); }

        public DateTime Start { get { return XDate("Start") ?? DateTime.MinValue; } }
        public DateTime End { get { return XDate("End") ?? DateTime.MinValue; } }
        public string Location { get { return X("Location"); } }
        public DateTime ReminderDueBy { get { return XDate("ReminderDueBy") ?? Start.AddMinutes(-ReminderMinutesBeforeStart); } }
        public int ReminderMinutesBeforeStart { get { return XInt("ReminderMinutesBeforeStart") ?? 15; } }
    }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
    }

    /// <summary>The indexed fields of a contact, as X-&lt;Field&gt;-&lt;Key&gt; headers; a key with no entry throws, as the real indexer does.</summary>
    public class IndexedField<TKey, TValue>
    {
        private readonly Item owner; private readonly string field;
        private readonly Func<string, TValue> read; private readonly Func<TValue, string> write;
        internal IndexedField(Item owner, string field, Func<string, TValue> read, Func<TValue, string> write)
        { this.owner = owner; this.field = field; this.read = read; this.write = write; }
        public TValue this[TKey key]
        {
            get
            {
                string v = owner.X(field + "-" + key);
                if (v == null) throw new KeyNotFoundException("The key " + key + " has no entry.");
                return read(v);
            }
            set { owner.X(field + "-" + key, value == null ? null : write(value)); }
        }
        public bool Contains(TKey key) { return owner.X(field + "-" + key) != null; }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Contact"; } }
        public static new Contact Bind(ExchangeService service, ItemId id) { return Bind<Contact>(service, id, PropertySet.FirstClassProperties); }
        public static new Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<Contact>(service, id, propertySet); }

        public string GivenName { get { return X("GivenName"); } set { X("GivenName", value); } }
        public string MiddleName { get { return X("MiddleName"); } set { X("MiddleName", value); } }
        public string Surname { get { return X("Surname"); } set { X("Surname", value); } }
        public string DisplayName { get { return X("DisplayName") ?? string.Join(" ", new[] { GivenName, Surname }.Where(s => !string.IsNullOrEmpty(s))); } set { X("DisplayName", value); } }
        public string NickName { get { return X("NickName"); } set { X("NickName", value); } }
        public string Alias { get { return X("Alias"); } set { X("Alias", value); } }
        public string AssistantName { get { return X("AssistantName"); } set { X("AssistantName", value); } }
        public string CompanyName { get { return X("CompanyName"); } set { X("CompanyName", value); } }
        public string Department { get { return X("Department"); } set { X("Department", value); } }
        public string JobTitle { get { return X("JobTitle"); } set { X("JobTitle", value); } }
        public string Manager { get { return X("Manager"); } set { X("Manager", value); } }
        public string Mileage { get { return X("Mileage"); } set { X("Mileage", value); } }
        public string Notes { get { return X("Notes") ?? TextBody.Text; } set { X("Notes", value); } }
        public string OfficeLocation { get { return X("OfficeLocation"); } set { X("OfficeLocation", value); } }
        public string PhoneticFullName { get { return X("PhoneticFullName"); } }
        public string Profession { get { return X("Profession"); } set { X("Profession", value); } }
        public string SpouseName { get { return X("SpouseName"); } set { X("SpouseName", value); } }
        public FileAsMapping FileAsMapping { get { return XEnum("FileAsMapping", FileAsMapping.None); } set { X("FileAsMapping", value); } }

        public IndexedField<PhoneNumberKey, string> PhoneNumbers { get { return new IndexedField<PhoneNumberKey, string>(this, "PhoneNumbers", s => s, s => s); } }
        public IndexedField<ImAddressKey, string> ImAddresses { get { return new IndexedField<ImAddressKey, string>(this, "ImAddresses", s => s, s => s); } }
        public IndexedField<EmailAddressKey, EmailAddress> EmailAddresses
        {
            get { return new IndexedField<EmailAddressKey, EmailAddress>(this, "EmailAddresses", s => Mime.Addresses(s).FirstOrDefault(), a => Mime.FormatAddresses(new[] { a })); }
        }
        public IndexedField<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses
        {
            get
            {
                return new IndexedField<PhysicalAddressKey, PhysicalAddressEntry>(this, "PhysicalAddresses", s =>
                {
                    string[] p = (s + "||||").Split('|');
                    return new PhysicalAddressEntry { Street = p[0], City = p[1], State = p[2], PostalCode = p[3], CountryOrRegion = p[4] };
                }, a => string.Join("|", a.Street, a.City, a.State, a.PostalCode, a.CountryOrRegion));
            }
        }

        /// <summary>The contact's photo: the attachment named ContactPicture.jpg, or null.</summary>
        public FileAttachment GetContactPictureAttachment()
        {
            return Attachments.OfType<FileAttachment>().FirstOrDefault(a => a.IsContactPhoto);
        }
    }

    public class GroupMember
    {
        internal GroupMember(EmailAddress addressInformation) { AddressInformation = addressInformation; }
        internal EmailAddress AddressInformation { get; private set; }
    }

    public class GroupMemberCollection : IEnumerable<GroupMember>
    {
        private readonly Item owner;
        internal GroupMemberCollection(Item owner) { this.owner = owner; }
        private List<GroupMember> List { get { return Mime.Addresses(owner.X("Members")).Select(a => new GroupMember(a)).ToList(); } }
        public void Add(GroupMember member)
        {
            var l = List.Select(m => m.AddressInformation).ToList();
            l.Add(member.AddressInformation);
            owner.X("Members", Mime.FormatAddresses(l));
        }
        public IEnumerator<GroupMember> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A personal distribution list of a contacts folder; its members stand in X-Members.</summary>
    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.DistList"; } }
        public static new ContactGroup Bind(ExchangeService service, ItemId id) { return Bind<ContactGroup>(service, id, PropertySet.FirstClassProperties); }
        public string DisplayName { get { return X("DisplayName") ?? Subject; } set { X("DisplayName", value); } }
        public GroupMemberCollection Members { get { return new GroupMemberCollection(this); } }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service) { }
        internal override string DefaultClass { get { return "IPM.Task"; } }
        public static new Task Bind(ExchangeService service, ItemId id) { return Bind<Task>(service, id, PropertySet.FirstClassProperties); }
        public static new Task Bind(ExchangeService service, ItemId id, PropertySet propertySet) { return Bind<Task>(service, id, propertySet); }

        public int? ActualWork { get { return XInt("ActualWork"); } set { X("ActualWork", value); } }
        public int? TotalWork { get { return XInt("TotalWork"); } set { X("TotalWork", value); } }
        public string BillingInformation { get { return X("BillingInformation"); } set { X("BillingInformation", value); } }
        public int ChangeCount { get { return XInt("ChangeCount") ?? 0; } }
        public StringList Companies { get { return XList("Companies"); } }
        public StringList Contacts { get { return XList("Contacts"); } }
        public DateTime? StartDate { get { return XDate("StartDate"); } set { X("StartDate", value); } }
        public DateTime? DueDate { get { return XDate("DueDate"); } set { X("DueDate", value); } }
        public DateTime? CompleteDate { get { return XDate("CompleteDate"); } set { X("CompleteDate", value); } }
        public bool IsComplete { get { return Status == TaskStatus.Completed; } }
        public bool IsRecurring { get { return X("Recurrence") != null; } }
        public bool IsReminderSet { get { return XBool("IsReminderSet"); } set { X("IsReminderSet", value); } }
        public DateTime ReminderDueBy { get { return XDate("ReminderDueBy") ?? (DueDate ?? DateTime.MinValue); } set { X("ReminderDueBy", value); } }
        public int ReminderMinutesBeforeStart { get { return XInt("ReminderMinutesBeforeStart") ?? 0; } set { X("ReminderMinutesBeforeStart", value); } }
        public string Mileage { get { return X("Mileage"); } set { X("Mileage", value); } }
        public string Owner { get { return X("Owner"); } }
        public Recurrence Recurrence { get { return XRecurrence; } set { XRecurrence = value; } }
        public double PercentComplete { get { return double.Parse(X("PercentComplete") ?? (IsComplete ? "100" : "0"), CultureInfo.InvariantCulture); } set { X("PercentComplete", value); } }
        public TaskStatus Status { get { return XEnum("Status", TaskStatus.NotStarted); } set { X("Status", value); } }
        public string StatusDescription { get { return X("StatusDescription") ?? Status.ToString(); } }
    }
}
