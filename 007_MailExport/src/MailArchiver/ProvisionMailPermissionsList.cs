/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * ProvisionMailPermissions, kept in the field ConversationList and started empty by the
 * constructor.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class ProvisionMailPermissionsList
    {
        public ProvisionMailPermissionsList()
        {
            ConversationList = new List<ProvisionMailPermissions>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(ProvisionMailPermissions))]
        public List<ProvisionMailPermissions> ConversationList;
    }
}
