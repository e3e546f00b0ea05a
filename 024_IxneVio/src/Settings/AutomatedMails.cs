using System.Collections.Generic;
using System.Xml.Serialization;

namespace IxneVio.Settings
{
    /// <summary>
    /// One address that gets the automatic mails of a tenant, as kept in AutoMails.xml.
    /// </summary>
    public class AutomatedMails
    {
        public string AutoTenantName { get; set; }
        public string AutoMailId { get; set; }
    }

    /// <summary>
    /// The whole of AutoMails.xml: every tenant's addresses, one MailId element each.
    /// </summary>
    public class AutomatedMailsList
    {
        [XmlElement("MailId")]
        public List<AutomatedMails> mailDetails = new List<AutomatedMails>();
    }
}
