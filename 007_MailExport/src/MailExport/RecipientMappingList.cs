/*
 * XmlSerializer root for a Recipients element with a Mappings list of User entries. Its XML shape
 * matches DistributionMappingList, so either class can read the other's output.
 */
namespace MailExport
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

    /// <summary>
    /// Class for mapping source and destination recipients
    /// </summary>
    [XmlRoot("Recipients")]
    public class RecipientMappingList
    {
        public RecipientMappingList()
		{
            mappingDetails = new List<RecipientDetails>();
		}
        [XmlArray("Mappings"), XmlArrayItem("User", typeof(RecipientDetails))]
        public List<RecipientDetails> mappingDetails;
    }
}
