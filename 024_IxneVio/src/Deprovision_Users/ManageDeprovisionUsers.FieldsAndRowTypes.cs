/*
 * Holds static state on the partial ManageDeprovisionUsers control and declares several nested
 * types that only carry data. The static fields belong to the class, not to an instance, so a
 * value set through one instance or by any other code is seen everywhere in the process until it
 * is overwritten. The nested types are plain settable property holders. All but the details type
 * have an empty constructor for object initializers and a positional constructor that copies its
 * arguments into properties in order.
 */
using System.Windows.Controls;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : UserControl
    {        
        /// <summary>
        /// Public, static and neither const nor readonly, so any code can reassign it and the new
        /// value applies process-wide.
        /// </summary>
        public static string ModuleName = "ManageDeprovisionUsers";
        /// <summary>
        /// Private but static, so every file of this partial class shares one value, and it starts
        /// as an empty string rather than null.
        /// </summary>
        static string tableName = string.Empty;
        public static string TenantName = string.Empty;

        /// <summary>
        /// These three static values start as empty, zero and false, and keep whatever was last
        /// written until something resets them.
        /// </summary>
        public static string SelectedUser = string.Empty;
        public static int SelectedForwardIndex = 0;
        public static bool isEditMode = false;

        /// <summary>
        /// Takes no arguments and returns nothing, so a handler must get any data it needs from
        /// elsewhere, such as the static fields above.
        /// </summary>
        public delegate void UpdateCallback();

        public class ArchiveUserMailboxListviewCol
        {
            public ArchiveUserMailboxListviewCol()
            {

            }


            /// <summary>
            /// Maps lstName to MBName and lstEmailAddress to MBEmailAddress.
            /// </summary>
            public ArchiveUserMailboxListviewCol(string lstName, string lstEmailAddress)
            {
                MBName = lstName;
                MBEmailAddress = lstEmailAddress;
            }
            public string MBName { get; set; }

            public string MBEmailAddress { get; set; }
        }

        public class ForwardEmailListviewCol
        {
            public ForwardEmailListviewCol()
            {
            }

            public ForwardEmailListviewCol(string lstName, string lstEmailAddress)
            {
                MBForwardName = lstName;
                MBForwardAddress = lstEmailAddress;
            }

            public string MBForwardName { get; set; }

            public string MBForwardAddress { get; set; }
        }

        /// <summary>
        /// Every property is typed object, so it can hold null or a non-string value, and a reader
        /// must cast or convert it. With no constructor, all properties start as null.
        /// </summary>
        public class UserDeprovisionReplaceDetails
        {
            public object SelectedUserName { get; set; }
            public object FirstName { get; set; }
            public object LastName { get; set; }
            public object DisplayName { get; set; }
            public object AliasUser { get; set; }
            public object UserName { get; set; }
            public object JobTitle { get; set; }
            public object Department { get; set; }
            public object Office { get; set; }
            public object OfficePhone { get; set; }
            public object MobilePhone { get; set; }
            public object FaxNumber { get; set; }
            public object StreetAddress { get; set; }
            public object City { get; set; }
            public object State { get; set; }
            public object ZipCode { get; set; }
            public object Country { get; set; }
        }

        public class ForwardAddressListviewCol
        {
            public ForwardAddressListviewCol()
            {
            }

            /// <summary>
            /// The first argument, UserName, goes to UserForwardName, and the rest map in order to
            /// the MB-prefixed properties. Tag is not set here.
            /// </summary>
            public ForwardAddressListviewCol(string UserName,bool lstItem, string lstName, string lstEmailAddress,string lstDistname,string lstAlias,string lstIdentity,string lstType,string lstColor)
            {

                UserForwardName = UserName;
                MBItem = lstItem;
                MBName = lstName;
                MBEmailAddress = lstEmailAddress;
                MBDistingName = lstDistname;
                MBAlias = lstAlias;
                MBIdentity = lstIdentity;
                MBType = lstType;
                MBColor = lstColor;
            }

            public string UserForwardName { get; set; }

            /// <summary>
            /// Neither constructor assigns this property, so it stays null unless it is set
            /// directly.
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
        }

        public class SelectedListColl
        {
            public SelectedListColl()
            {
            }

            /// <summary>
            /// The parameter names differ from the properties: Title sets WebTitle, URL sets
            /// SiteURL and ListTitle sets ListName.
            /// </summary>
            public SelectedListColl(string Title, string URL, string ListTitle)
            {
                WebTitle = Title;
                SiteURL = URL;
                ListName = ListTitle;
            }

            public string WebTitle { get; set; }

            public string SiteURL { get; set; }

            public string ListName { get; set; }
        }
    }
}
