/*
 * XmlSerializer root for an ExchangeItemMapping element whose Mappings list holds Join entries.
 * The constructor starts the list empty, so it is never null after deserialization.
 */
namespace MailExport
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Class for filter conditions of items 
    /// </summary>
    [XmlRoot("ExchangeItemMapping")]
    public class ItemMappingList
    {
        public ItemMappingList()
        {
            mappingDetails = new List<ExchangeItemMapping>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Join", typeof(ExchangeItemMapping))]
        public List<ExchangeItemMapping> mappingDetails;
    }
}
