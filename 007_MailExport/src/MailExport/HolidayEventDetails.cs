namespace MailExport
{
    using System.Collections.Generic;

    /// <summary>
    /// To store the selected conversation details
    /// </summary>
    public class HolidayEventDetails
    {
        /// <summary>
        /// Gets or sets the conEvt details.
        /// </summary>
        /// <value>
        /// The conEvt details.
        /// </value>
        public List<ConversationDetails> conEvtDetails { get; set; }
    }
}
