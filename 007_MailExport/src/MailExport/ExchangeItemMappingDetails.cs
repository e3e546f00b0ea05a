/*
 * Wraps a list of ExchangeItemMapping conditions. The list has no initializer, so it is null until
 * assigned.
 */
namespace MailExport
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ExchangeItemMappingDetails
    {
        /// <summary>
        /// Gets or sets the join details.
        /// </summary>
        /// <value>
        /// The join details.
        /// </value>
        public List<ExchangeItemMapping> joinDetails { get; set; }
    }
}
