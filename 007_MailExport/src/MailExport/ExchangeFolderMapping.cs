/*
 * Holds one folder filter condition as four strings: property, condition, value and logical.
 * FolderMappingList serializes each one as a Join element.
 */
namespace MailExport
{
    using System.Xml.Serialization;

    /// <summary>
    /// No XML attributes are applied, so XmlSerializer writes each property as a child element
    /// named exactly as the property, lowercase included. All four values start null.
    /// </summary>
    public class ExchangeFolderMapping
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
        /// Gets or sets the logical.
        /// </summary>
        /// <value>
        /// The logical.
        /// </value>
        public string logical { get; set; }
    }
}
