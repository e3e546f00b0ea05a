/*
 * Holds site connection entries (URL, authentication, user name, tenant) that XmlSerializer writes
 * as a SiteMapping root with Site elements under Mappings. The constructor starts the list empty,
 * never null.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace SPOnlineReporter
{
    public class RecentSitesMapping
    {
        public string Url { get; set; }
        public string Authentication { get; set; }
        public string Username { get; set; }
        public string TenantName { get; set; }
    }

    [XmlRootAttribute("SiteMapping")]
    public class RecentSitesMappingList
    {
        [XmlArray("Mappings"), XmlArrayItem("Site", typeof(RecentSitesMapping))]
        public List<RecentSitesMapping> mappingDetails;

        public RecentSitesMappingList()
        {
            this.mappingDetails = new List<RecentSitesMapping>();
        }
    }
}
