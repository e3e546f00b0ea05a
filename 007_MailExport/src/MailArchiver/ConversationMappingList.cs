/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * ConversationDetails, started empty by the constructor.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class ConversationMappingList
    {
        public ConversationMappingList()
        {
            ConversationList = new List<ConversationDetails>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(ConversationDetails))]
        public List<ConversationDetails> ConversationList;
    }
}
