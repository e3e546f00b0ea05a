/*
 * Describes one licence checkbox row; LicencePicker reads margin to choose child or parent, and
 * IsFound for its opening check.
 */
namespace IxneVio
{
    public class CheckBoxLicences
    {
        public string cbItemValue { get; set; }
        public string font { get; set; }
        public string margin { get; set; }
        public string tagVal { get; set; }
        public string planID { get; set; }
        public bool IsFound { get; set; }
    }
}
