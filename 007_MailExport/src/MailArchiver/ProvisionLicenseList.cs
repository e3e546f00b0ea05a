/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * ProvisionLicense, kept in ConversationList and started empty.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class ProvisionLicenseList
    {
        public ProvisionLicenseList()
        {
            ConversationList = new List<ProvisionLicense>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(ProvisionLicense))]
        public List<ProvisionLicense> ConversationList;
    }
}
