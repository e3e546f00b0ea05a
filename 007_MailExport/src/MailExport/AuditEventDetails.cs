namespace MailExport
{
	using System.Collections.Generic;

    /// <summary>
    /// To store the selected audit events
    /// </summary>
	public class AuditEventDetails
	{
        /// <summary>
        /// Gets or sets the event details.
        /// </summary>
        /// <value>
        /// The event details.
        /// </value>
		public List<AuditEvents> eventDetails { get; set; }
	}
}
