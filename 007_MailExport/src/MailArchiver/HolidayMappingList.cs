/*
 * XmlSerializer root for a Recipients element whose Mappings list holds Selection entries of
 * HolidayDetails; the constructor starts it empty.
 */
namespace MailArchiver
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MailExport;

    [XmlRoot("Recipients")]
    public class HolidayMappingList
    {
        public HolidayMappingList()
        {
            HolidayList = new List<HolidayDetails>();
        }
        [XmlArray("Mappings"), XmlArrayItem("Selection", typeof(HolidayDetails))]
        public List<HolidayDetails> HolidayList;
    }
}
