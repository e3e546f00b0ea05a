/*
 * XmlSerializer root for an ExchangeFolderMapping element whose Mappings list holds Join entries.
 * Because the constructor creates the list, a file without a Mappings element still deserializes
 * to a usable empty list.
 */
namespace MailExport
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Class for filter conditions of folders
    /// </summary>
    [XmlRoot("ExchangeFolderMapping")]
    public class FolderMappingList
    {
        public FolderMappingList()
        {
            mappingDetails = new List<ExchangeFolderMapping>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Join", typeof(ExchangeFolderMapping))]
        public List<ExchangeFolderMapping> mappingDetails;
    }
}
