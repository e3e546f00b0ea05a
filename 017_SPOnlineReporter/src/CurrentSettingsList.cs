namespace SPOnlineReporter
{
    using MailSuite.Support;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized as a "CurrentSettings" root holding a "Mappings" element, with one "Settings"
    /// element per entry.
    /// </summary>
    [XmlRoot("CurrentSettings")]
    public class CurrentSettingsList
    {
        /// <summary>
        /// Gets or sets the mapping data        
        /// </summary>
        [XmlArray("Mappings")]
        [XmlArrayItem("Settings", typeof(CurrentSettings))]
        public List<CurrentSettings> settingDetails;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentSettingsList" /> class
        /// </summary>        
        public CurrentSettingsList()
        {
            // Starts empty rather than null, so code that adds or iterates works when the file has
            // no mappings.
            settingDetails = new List<CurrentSettings>();
        }
    }

    /// <summary>
    /// Holds one tenant's names and site addresses; every property is a plain string and may be
    /// null when missing from the XML.
    /// </summary>
    public class CurrentSettings
    {
        /// <summary>
        /// Gets or sets the TenantName name        
        /// </summary>
        public string TenantName { get; set; }

        /// <summary>
        /// Gets or sets the SPTenantName name        
        /// </summary>
        public string SPTenantName { get; set; }

        /// <summary>
        /// Gets or sets the ODTenantName name        
        /// </summary>
        public string ODTenantName { get; set; }

        /// <summary>
        /// Gets or sets the SPUrl name        
        /// </summary>
        public string SPUrl { get; set; }

        /// <summary>
        /// Gets or sets the ODUrl name        
        /// </summary>
        public string ODUrl { get; set; }
    }
}
