namespace MailExport
{
	using System;

    /// <summary>
    /// To store the conversation details
    /// </summary>
	public class ConversationDetails
	{
        /// <summary>
        /// Gets or sets Attribute
        /// </summary>
        /// <value>
        /// Gets or sets Attribute.
        /// </value>
        public string Attribute { get; set; }

        /// <summary>
        /// Gets or sets ObjectName
        /// </summary>
        /// <value>
        /// Gets or sets ObjectName.
        /// </value>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets or sets MailAddress
        /// </summary>
        /// <value>
        /// Gets or sets MailAddress.
        /// </value>
        public string MailAddress { get; set; }

	}
}
