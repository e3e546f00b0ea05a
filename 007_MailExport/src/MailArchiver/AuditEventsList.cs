/*
 * XmlSerializer root for an Events element whose Mappings list holds Event entries; the
 * constructor starts that list empty, never null.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Events")]
    public class AuditEventsList
    {
        public AuditEventsList()
        {
            eventDetails = new List<AuditEvents>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Event", typeof(AuditEvents))]
        public List<AuditEvents> eventDetails;
    }
}
