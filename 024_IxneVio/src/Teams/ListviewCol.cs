namespace IxneVio
{
    /// <summary>
    /// One row of a checkbox list of mailboxes; every property is a plain auto-property with no
    /// validation, so any may be null.
    /// </summary>
    public class ListviewCol
    {
        /// <summary>
        /// Leaves every string null and MBItem false.
        /// </summary>
        public ListviewCol()
        {

        }
        /// <summary>
        /// Tag is not set here and stays null until assigned separately.
        /// </summary>
        public ListviewCol(bool lstItem, string lstName, string lstEmailAddress, string lstIdentity, string lstColor)
        {
            this.MBItem = lstItem;
            this.MBName = lstName;
            this.MBEmailAddress = lstEmailAddress;
            this.MBIdentity = lstIdentity;
            this.MBColor = lstColor;
        }

        public string Tag { get; set; }
        public bool MBItem { get; set; }
        public string MBName { get; set; }
        public string MBEmailAddress { get; set; }
        public string MBDistingName { get; set; }
        public string MBAlias { get; set; }
        public string MBIdentity { get; set; }
        public string MBType { get; set; }
        public string MBColor { get; set; }
        public string GroupType { get; set; }
    }
}
