namespace MailExport
{
	using System.Collections.Generic;

    /// <summary>
    /// To store the selected holiday details
    /// </summary>
	public class ConversationEventDetails
	{
        /// <summary>
        /// Gets or sets the holiday details.
        /// </summary>
        /// <value>
        /// The holiday details.
        /// </value>
		public List<HolidayDetails> detailHoliday { get; set; }
	}
}
