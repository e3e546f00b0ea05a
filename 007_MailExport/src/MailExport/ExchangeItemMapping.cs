/*
 * Holds one item filter condition as property, condition and value strings plus an exclude flag.
 * ItemMappingList serializes each one as a Join element.
 */
namespace MailExport
{
    using System.Xml.Serialization;

    /// <summary>
    /// With no XML attributes, each property becomes a child element of the same name. The strings
    /// start null and exclude starts false.
    /// </summary>
    public class ExchangeItemMapping
    {
        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        /// <value>
        /// The property.
        /// </value>
        public string property { get; set; }

        /// <summary>
        /// Gets or sets the condition.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public string condition { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string value { get; set; }

        /// <summary>
        /// Gets or sets the exclude.
        /// </summary>
        /// <value>
        /// The exclude.
        /// </value>
        public bool exclude { get; set; }
    }
}
