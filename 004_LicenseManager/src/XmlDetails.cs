/*
 * Holds task settings as public read-write properties with no logic, a shape XmlSerializer can
 * handle, though no serialization attributes are applied here.
 */
using System.Xml.Serialization;

namespace LicenseManager
{
    public class XmlDetails
    {
        public string OnlineUserName { get; set; }

        public string SearchRule { get; set; }

        public string LicenseAssignmentRule { get; set; }

        public string TemplateName { get; set; }

        public string UsageLocation { get; set; }

        public bool UsageLocationChecked { get; set; }

        public string TenantName { get; set; }

        public bool isAdvancedFeature { get; set; }

        public string TaskDescription { get; set; }
    }
}
