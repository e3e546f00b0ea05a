/*
 * Declares two data-only types: a row that holds a bool flag plus name, address and colour
 * strings, and an internal class whose sixteen option properties are strings rather than bools.
 */
namespace IxneVio.Deprovision_Users
{
    public class ListviewCol
    {
        public ListviewCol()
        {

        }


        /// <summary>
        /// Arguments fill MBItem, MBName, MBEmailAddress and MBColor in that order. Tag is left
        /// null.
        /// </summary>
        public ListviewCol (bool lstItem, string lstName, string lstEmailAddress,string lstColor)
        {
            MBItem = lstItem;
            MBName = lstName;
            MBEmailAddress = lstEmailAddress;
            MBColor = lstColor;
        }

        /// <summary>
        /// No constructor sets this property, so it reads null until it is assigned.
        /// </summary>
        public string Tag { get; set; }

        public bool MBItem { get; set; }

        public string MBName { get; set; }

        public string MBEmailAddress { get; set; }

        public string MBColor { get; set; }
    }

    /// <summary>
    /// Internal, so it is visible only inside its own assembly. Because each property is a string,
    /// an option that was never assigned reads as null rather than false, and code that tests these
    /// values has to handle null as well as whatever text it stores.
    /// </summary>
    internal class TemplateProperties
    {
        public string ResetPasswordChecked { get; set; }

        public string RemoveMobileChecked { get; set; }

        public string RemoveLicenseChecked { get; set; }

        public string ReplaceUserChecked { get; set; }

        public string ArchiveOneDriveChecked { get; set; }

        public string CopyExchangeChecked { get; set; }

        public string CopyAdminChecked { get; set; }

        public string CopyGroupChecked { get; set; }

        public string RemoveMailForwardingChecked { get; set; }

        public string ForwardMailsChecked { get; set; }

        public string ConvertSharedChecked { get; set; }

        public string RemoveFromGroupsChecked { get; set; }

        public string RemoveFromExchangeRolesChecked { get; set; }

        public string RemoveFromAdminRolesChecked { get; set; }

        public string RestrictLoginChecked { get; set; }

        public string DeleteUserChecked { get; set; }

    }
}
