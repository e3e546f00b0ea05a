namespace MailExport
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

    /// <summary>
    ///  Store the details of the recipients.
    /// </summary>
    public class RecipientListDetails
    {
        /// <summary>
        /// Gets or sets the recipient details.
        /// </summary>
        /// <value>
        /// The recipient details.
        /// </value>
        public List<RecipientDetails> recipientDetails { get; set; }
    }
}
