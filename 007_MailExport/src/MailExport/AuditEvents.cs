namespace MailExport
{
    /// <summary>
    /// To store an audit event
    /// </summary>
	public class AuditEvents
	{
        /// <summary>
        /// Gets or sets the event ID.
        /// </summary>
        /// <value>
        /// The event ID.
        /// </value>
        public string Event { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the name of the event display.
        /// </summary>
        /// <value>
        /// The name of the event display.
        /// </value>
        public string EventDisplayName { get; set; }
	}
}
