/*
 * Holds one row of mailbox or group data for checkbox list views. The MB-prefixed properties and a
 * few others store the values. The alias properties below read and write those same stores, so
 * views that bind under different names share one object. No property validates or reacts to
 * changes.
 */
namespace IxneVio
{
    /// <summary>
    /// One row of a checkbox list of mailboxes; every property is a plain property with no
    /// validation, so any may be null.
    /// </summary>
    public class ListviewCol
    {
        /// <summary>
        /// Lets object initializers and bindings set only the properties they need. Unset strings
        /// stay null, MBItem stays false and MemberCount stays 0.
        /// </summary>
        public ListviewCol()
        {

        }
        /// <summary>
        /// Sets only five stores. For example, new ListviewCol(true, "N", "E", "I", "C") leaves
        /// MBDistingName, MBAlias, MBType, RecipientType and the group fields at their defaults.
        /// </summary>
        public ListviewCol(bool lstItem, string lstName, string lstEmailAddress, string lstIdentity, string lstColor)
        {
            this.MBItem = lstItem;
            this.MBName = lstName;
            this.MBEmailAddress = lstEmailAddress;
            this.MBIdentity = lstIdentity;
            this.MBColor = lstColor;
        }

        /// <summary>
        /// Tag is its own store, unrelated to MBTag, which forwards to MBEmailAddress.
        /// </summary>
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
        public string RecipientType { get; set; }
        public string GroupObjectId { get; set; }
        /// <summary>
        /// A plain int, so a row built without a count reads 0.
        /// </summary>
        public int MemberCount { get; set; }
        /// <summary>
        /// AccessRight and IsInherited are both kept as strings, so IsInherited holds text rather
        /// than a bool.
        /// </summary>
        public string AccessRight { get; set; }
        public string IsInherited { get; set; }

        // The other names that the mailbox permission pickers (UserPickerWindow, GroupSelectionDialog, GroupPickerDialog) give the same values.
        public bool lstItem { get { return MBItem; } set { MBItem = value; } }
        /// <summary>
        /// Every alias shares its target's store, so setting colItem to true makes MBItem and
        /// lstItem read true as well.
        /// </summary>
        public bool colItem { get { return MBItem; } set { MBItem = value; } }
        public string lstName { get { return MBName; } set { MBName = value; } }
        public string Names { get { return MBName; } set { MBName = value; } }
        public string CHName { get { return MBName; } set { MBName = value; } }
        public string GroupName { get { return MBName; } set { MBName = value; } }
        public string lstEmailAddr { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        public string EmailAddress { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        public string primarySMTPAddress { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        /// <summary>
        /// lstAccount and MBTag also map to MBEmailAddress, so writing either one replaces the
        /// email address.
        /// </summary>
        public string lstAccount { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        public string GroupEmailAddress { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        public string MBTag { get { return MBEmailAddress; } set { MBEmailAddress = value; } }
        public string lstDistName { get { return MBDistingName; } set { MBDistingName = value; } }
        public string DistinguishedName { get { return MBDistingName; } set { MBDistingName = value; } }
        public string lstAlias { get { return MBAlias; } set { MBAlias = value; } }
        public string Alias { get { return MBAlias; } set { MBAlias = value; } }
        public string lstIdentity { get { return MBIdentity; } set { MBIdentity = value; } }
        public string Identity { get { return MBIdentity; } set { MBIdentity = value; } }
        public string ObjectType { get { return MBType; } set { MBType = value; } }
        /// <summary>
        /// lstAccountType forwards to RecipientType, while ObjectType forwards to MBType; the two
        /// type values are kept apart.
        /// </summary>
        public string lstAccountType { get { return RecipientType; } set { RecipientType = value; } }
        public string MBRecipientType { get { return RecipientType; } set { RecipientType = value; } }
        public string lstColor { get { return MBColor; } set { MBColor = value; } }
        public string MBColorstatus { get { return MBColor; } set { MBColor = value; } }
    }
}
