/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * ProvisionGroupMembership, kept in the field ConversationList and started empty by the
 * constructor.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class ProvisionGroupMembershipList
    {
        public ProvisionGroupMembershipList()
        {
            ConversationList = new List<ProvisionGroupMembership>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(ProvisionGroupMembership))]
        public List<ProvisionGroupMembership> ConversationList;
    }
}
