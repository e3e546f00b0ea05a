/*
 * XmlSerializer root for a Recipients element whose Mappings list holds User entries of
 * RecipientDetails; the constructor starts it empty.
 */
namespace MailArchiver
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class DistributionMappingList
    {
        public DistributionMappingList()
		{
            mappingDetails = new List<RecipientDetails>();
		}
        [XmlArray("Mappings"), XmlArrayItem("User", typeof(RecipientDetails))]
        public List<RecipientDetails> mappingDetails;
    }
}
