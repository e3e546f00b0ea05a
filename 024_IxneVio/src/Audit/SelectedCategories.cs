namespace IxneVio.Audit
{
    /// <summary>
    /// Pairs an audit event with its category and the name shown for it.
    /// </summary>
    public class SelectedCategories
    {
        public string Event { get; set; }
        public string Category { get; set; }
        public string EventDisplayName { get; set; }
    }
}
