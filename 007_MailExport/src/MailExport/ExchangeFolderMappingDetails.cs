/*
 * Wraps a list of ExchangeFolderMapping conditions. The list has no initializer, so it is null
 * until assigned.
 */
namespace MailExport
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ExchangeFolderMappingDetails
    {
        /// <summary>
        /// Gets or sets the join details.
        /// </summary>
        /// <value>
        /// The join details.
        /// </value>
        public List<ExchangeFolderMapping> joinDetails { get; set; }
    }
}
