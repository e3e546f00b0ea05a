namespace Mail_Analytics
{
    /// <summary>
    /// A recipient condition of the report's filter (To, Cc or From, its condition and the
    /// name), shown in the recipients list with its delete image; Tag tells the rows apart.
    /// The report windows, the status window and the filter dialog share it.
    /// </summary>
    public class RecipientsName
    {
        public string Tag { get; set; }
        public string RecipientType { get; set; }
        public string Condition { get; set; }
        public string RecipientName { get; set; }
        public string AtchDelImage { get; set; }
    }
}
