using System.Collections.Generic;

namespace ManagerbyRules
{
    /// <summary>
    /// One service option of a licence pack in a licence task, and whether it is checked; guid
    /// ties it to the search rule it goes with. Saved as a License element of SelectedLicenses.xml.
    /// </summary>
    public class LicenseItemMapping
    {
        public string LicensePack { get; set; }
        public string DisableOption { get; set; }
        public bool Checked { get; set; }
        public string guid { get; set; }
    }

    [System.Xml.Serialization.XmlRoot("LicenseItemMapping")]
    public class LicenseMappingList
    {
        [System.Xml.Serialization.XmlArray("Mappings"), System.Xml.Serialization.XmlArrayItem("License", typeof(LicenseItemMapping))]
        public List<LicenseItemMapping> mappingDetails;

        public LicenseMappingList()
        {
            mappingDetails = new List<LicenseItemMapping>();
        }
    }
}
