/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * ProvisionAdminRoles, kept in ConversationList and started empty.
 */
namespace MailArchiver
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class ProvisionAdminRolesList
    {
        public ProvisionAdminRolesList()
		{
            ConversationList = new List<ProvisionAdminRoles>();
		}
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(ProvisionAdminRoles))]
        public List<ProvisionAdminRoles> ConversationList;
    }
}
