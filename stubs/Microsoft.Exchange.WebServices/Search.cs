// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): property definitions, property sets,
// search filters, views (paging and order) and find results, evaluated on the tenant folder's items
// (stubs/README.md). Written from the project's callers, with only what they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        public abstract string Name { get; }
        public override string ToString() { return Name; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        private readonly string name;
        internal PropertyDefinition(string name) { this.name = name; }
        public override string Name { get { return name; } }
    }

    public enum MapiPropertyType { Boolean, Integer, Long, String, StringArray }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; }
        internal int Tag { get; private set; }
        public override string Name { get { return "0x" + Tag.ToString("X4"); } }
        public override bool Equals(object obj) { var o = obj as ExtendedPropertyDefinition; return o != null && o.Tag == Tag; }
        public override int GetHashCode() { return Tag; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition TextBody = new PropertyDefinition("TextBody");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("HasAttachments");
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories");
        public static readonly PropertyDefinition ConversationId = new PropertyDefinition("ConversationId");
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent");
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("DisplayCc");
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("DisplayTo");
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance");
        public static readonly PropertyDefinition InReplyTo = new PropertyDefinition("InReplyTo");
        public static readonly PropertyDefinition IsFromMe = new PropertyDefinition("IsFromMe");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size");
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition From = new PropertyDefinition("From");
        public static readonly PropertyDefinition Sender = new PropertyDefinition("Sender");
        public static readonly PropertyDefinition ToRecipients = new PropertyDefinition("ToRecipients");
        public static readonly PropertyDefinition CcRecipients = new PropertyDefinition("CcRecipients");
        public static readonly PropertyDefinition BccRecipients = new PropertyDefinition("BccRecipients");
        public static readonly PropertyDefinition DateTimeReceived = ItemSchema.DateTimeReceived;
        public static readonly PropertyDefinition Importance = ItemSchema.Importance;
        public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("InternetMessageId");
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead");
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start");
        public static readonly PropertyDefinition End = new PropertyDefinition("End");
    }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> list = new List<PropertyDefinitionBase>();
        public PropertySet() { }
        public PropertySet(BasePropertySet basePropertySet) { }
        public PropertySet(params PropertyDefinitionBase[] additionalProperties) { list.AddRange(additionalProperties); }
        public PropertySet(IEnumerable<PropertyDefinitionBase> additionalProperties) { list.AddRange(additionalProperties); }
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) { list.AddRange(additionalProperties); }
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);
        public BodyType? RequestedBodyType { get; set; }
        public void Add(PropertyDefinitionBase property) { list.Add(property); }
        public IEnumerator<PropertyDefinitionBase> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum LogicalOperator { And, Or }
    public enum ContainmentMode { Substring, ExactPhrase }
    public enum ComparisonMode { IgnoreCase }

    /// <summary>A restriction, evaluated on each folder or item that a find reads.</summary>
    public abstract class SearchFilter
    {
        internal abstract bool Matches(ServiceObject o);

        /// <summary>Compares a property's value with a filter value: numbers, dates and booleans as such, the rest as text.</summary>
        internal static int Compare(object value, object with)
        {
            if (value == null) return with == null ? 0 : -1;
            if (with is DateTime || value is DateTime) return Convert.ToDateTime(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDateTime(with, CultureInfo.InvariantCulture));
            if (value is bool) return ((bool)value).CompareTo(Convert.ToBoolean(with, CultureInfo.InvariantCulture));
            if (value is int || value is long || value is double || value is Enum && !(with is string))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(with, CultureInfo.InvariantCulture));
            return string.Compare(Text(value), Text(with), StringComparison.OrdinalIgnoreCase);
        }

        internal static string Text(object v) { return v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture); }

        /// <summary>Equal to the value, or for a list (categories) to one of its entries.</summary>
        internal static bool Equal(object value, object with)
        {
            var list = value as StringList;
            return list != null ? list.Any(v => Compare(v, with) == 0) : Compare(value, with) == 0;
        }

        public abstract class PropertyBasedFilter : SearchFilter
        {
            internal PropertyDefinitionBase Property;
            internal object Value;
        }

        public sealed class IsEqualTo : PropertyBasedFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return Equal(o.GetValue(Property), Value); }
        }

        public sealed class IsNotEqualTo : PropertyBasedFilter
        {
            public IsNotEqualTo(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return !Equal(o.GetValue(Property), Value); }
        }

        public sealed class IsGreaterThan : PropertyBasedFilter
        {
            public IsGreaterThan(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return o.GetValue(Property) != null && Compare(o.GetValue(Property), Value) > 0; }
        }

        public sealed class IsGreaterThanOrEqualTo : PropertyBasedFilter
        {
            public IsGreaterThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return o.GetValue(Property) != null && Compare(o.GetValue(Property), Value) >= 0; }
        }

        public sealed class IsLessThan : PropertyBasedFilter
        {
            public IsLessThan(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return o.GetValue(Property) != null && Compare(o.GetValue(Property), Value) < 0; }
        }

        public sealed class IsLessThanOrEqualTo : PropertyBasedFilter
        {
            public IsLessThanOrEqualTo(PropertyDefinitionBase propertyDefinition, object value) { Property = propertyDefinition; Value = value; }
            internal override bool Matches(ServiceObject o) { return o.GetValue(Property) != null && Compare(o.GetValue(Property), Value) <= 0; }
        }

        /// <summary>The text (a substring or a phrase) stands in the property's value, in any case.</summary>
        public sealed class ContainsSubstring : PropertyBasedFilter
        {
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value) { Property = propertyDefinition; Value = value; }
            public ContainsSubstring(PropertyDefinitionBase propertyDefinition, string value, ContainmentMode containmentMode, ComparisonMode comparisonMode) : this(propertyDefinition, value) { }
            internal override bool Matches(ServiceObject o) { return Text(o.GetValue(Property)).IndexOf(Text(Value), StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public sealed class Not : SearchFilter
        {
            private readonly SearchFilter filter;
            public Not(SearchFilter searchFilter) { filter = searchFilter; }
            internal override bool Matches(ServiceObject o) { return !filter.Matches(o); }
        }

        public sealed class SearchFilterCollection : SearchFilter, IEnumerable<SearchFilter>
        {
            private readonly List<SearchFilter> filters = new List<SearchFilter>();
            private readonly LogicalOperator logicalOperator;
            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters) : this(logicalOperator, (IEnumerable<SearchFilter>)searchFilters) { }
            public SearchFilterCollection(LogicalOperator logicalOperator, IEnumerable<SearchFilter> searchFilters) { this.logicalOperator = logicalOperator; filters.AddRange(searchFilters); }
            public void Add(SearchFilter searchFilter) { filters.Add(searchFilter); }
            internal override bool Matches(ServiceObject o)
            {
                return logicalOperator == LogicalOperator.And ? filters.All(f => f.Matches(o)) : filters.Count == 0 || filters.Any(f => f.Matches(o));
            }
            public IEnumerator<SearchFilter> GetEnumerator() { return filters.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }

    public enum FolderTraversal { Shallow, Deep }
    public enum OffsetBasePoint { Beginning }
    public enum SortDirection { Ascending, Descending }

    public class OrderByCollection
    {
        internal readonly List<KeyValuePair<PropertyDefinitionBase, SortDirection>> List = new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>();
        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection) { List.Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(propertyDefinition, sortDirection)); }
    }

    /// <summary>A page of a find: page size, offset from the beginning, the properties to load.</summary>
    public abstract class PagedView
    {
        internal PagedView(int pageSize, int offset) { PageSize = pageSize; Offset = offset; }
        internal int PageSize { get; private set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }

        internal List<T> Page<T>(List<T> all) where T : ServiceObject
        {
            var page = all.Skip(Offset).Take(PageSize).ToList();
            foreach (T o in page) o.Loaded = PropertySet ?? PropertySet.FirstClassProperties;
            return page;
        }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize, 0) { }
        public ItemView(int pageSize, int offset) : base(pageSize, offset) { }
        public OrderByCollection OrderBy { get; } = new OrderByCollection();

        /// <summary>The items in the view's order; with none, newest received first, as Exchange returns them.</summary>
        internal List<Item> Sort(List<Item> items)
        {
            if (OrderBy.List.Count == 0) return items.OrderByDescending(i => i.DateTimeReceived).ToList();
            IOrderedEnumerable<Item> o = null;
            foreach (var k in OrderBy.List)
            {
                var key = k.Key;
                Comparer<object> cmp = Comparer<object>.Create((a, b) => SearchFilter.Compare(a, b));
                if (o == null) o = k.Value == SortDirection.Ascending ? items.OrderBy(i => i.GetValue(key), cmp) : items.OrderByDescending(i => i.GetValue(key), cmp);
                else o = k.Value == SortDirection.Ascending ? o.ThenBy(i => i.GetValue(key), cmp) : o.ThenByDescending(i => i.GetValue(key), cmp);
            }
            return o.ToList();
        }
    }

    public class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize, 0) { }
        public FolderView(int pageSize, int offset) : base(pageSize, offset) { }
        public FolderTraversal Traversal { get; set; }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(List<TItem> items, int totalCount, int? nextPageOffset)
        { Items = new System.Collections.ObjectModel.Collection<TItem>(items); TotalCount = totalCount; NextPageOffset = nextPageOffset; }
        public System.Collections.ObjectModel.Collection<TItem> Items { get; private set; }
        public int TotalCount { get; private set; }
        internal int? NextPageOffset { get; private set; }
        public bool MoreAvailable { get { return NextPageOffset.HasValue; } }
        public IEnumerator<TItem> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(List<Folder> folders, int totalCount, int? nextPageOffset)
        { Folders = new System.Collections.ObjectModel.Collection<Folder>(folders); TotalCount = totalCount; NextPageOffset = nextPageOffset; }
        public System.Collections.ObjectModel.Collection<Folder> Folders { get; private set; }
        public int TotalCount { get; private set; }
        public int? NextPageOffset { get; private set; }
        public bool MoreAvailable { get { return NextPageOffset.HasValue; } }
        public IEnumerator<Folder> GetEnumerator() { return Folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
