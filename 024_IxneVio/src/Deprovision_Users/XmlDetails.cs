/*
 * Holds the settings for a user deprovisioning task as plain auto-properties, with no logic,
 * validation or links between members. Boolean switches enable individual steps, and string fields
 * carry the targets and options for those steps. A nested class holds per-user replacement profile
 * data. Every value stays at its default until a caller assigns it, so readers must handle false,
 * null and an empty list themselves.
 */
#region Namespaces 

using System.Collections.Generic;

#endregion Namespaces 

#region NameSpace

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// All members are public get/set auto-properties, so an instance is only a container. Any rule
    /// about which flags go with which strings is enforced by whatever code fills or reads it, not
    /// here.
    /// </summary>
    public class XmlDetails
    {
        #region 0. SETTING

        public string FeatureName { get; set; }

        #region 0.1 GENERAL INFO REPORT DETAILES
        public string OnlineUserName { get; set; }

        #endregion 0.1 GENERAL INFO REPORT DETAILES

        /// <summary>
        /// The user and address selections are single strings even though the names are plural.
        /// This class does not define how several entries would be separated within one string.
        /// </summary>
        public string SelectedDeprovisionUsers { get; set; }

        public string SelectedDeprovisionEmailAddress { get; set; }


        /// <summary>
        /// Each bool property defaults to false on a new instance, so every step it controls is off
        /// unless a caller sets it to true.
        /// </summary>
        public bool ResetUserPasswordChecked { get; set; }

        public bool SendEmailResetPassword { get; set; }

        public string SendEmailAddressCollection { get; set; }


        public bool ForceUserPasswordChange { get; set; }

        public bool WipeMobileDevicesChecked { get; set; }

        public bool RemoveLicenseChecked { get; set; }


        public bool ReplaceAccountChecked { get; set; }

        /// <summary>
        /// Replacement data exists in two forms: this list and the flat Replace fields below.
        /// Nothing here keeps them in sync, and the list is null until it is assigned, not empty.
        /// </summary>
        public List<UserDeprovisionReplaceDetails> ReplacedetailsCollection { get; set; }

        public string ReplaceFirstName { get; set; }
        public string ReplaceLastName { get; set; }
        public string ReplaceDisplayName { get; set; }
        public string ReplaceUserName { get; set; }

        public string ReplaceJobTitle { get; set; }
        public string ReplaceDepartment { get; set; }
        public string Replaceoffice { get; set; }

        public string ReplaceOfficePhone { get; set; }
        public string ReplaceMobilePhone { get; set; }
        public string ReplaceFaxnumber { get; set; }


        public string ReplaceStreetAddress { get; set; }
        public string ReplaceCity { get; set; }
        public string ReplaceStateorProvince { get; set; }
        public string ReplaceZIPorPostal { get; set; }
        public string ReplaceCountryorRegion { get; set; }

        /// <summary>
        /// The flag and the account name that follows it are independent properties. Setting the
        /// flag does not require or fill in the account name.
        /// </summary>
        public bool GrantFullAccessToUserForAdminChecked { get; set; }
        public string GrantFullAccesstoRunAsAccount { get; set; }

        public bool ArchiveUserMailboxChecked { get; set; }
        public string ArchiveUserRunAsAccountName { get; set; }
        public string ArchiveUserExportLocation { get; set; }
        public string ArchiveUserOverwriteCondition { get; set; }
        /// <summary>
        /// The value is stored as an ordinary string, so it is exposed through its getter like
        /// every other property in this class.
        /// </summary>
        public string AzurePwd { get; set; }
        public string ExportUriLink { get; set; }
        /// <summary>The task's settings document, and the node under which exports are recorded.</summary>
        public System.Xml.XmlDocument DeprovisionDoc { get; set; }
        public System.Xml.XmlNode DeleteNode { get; set; }

        public bool GrantAccessToUserOneDriveChecked { get; set; }
        public string GrantOneDriveAccess { get; set; }

        public bool ArchiveUserOneDriveChecked { get; set; }
        public string ArchiveOneDriveURL { get; set; }
        public string ArchiveOneDriveLocation { get; set; }

        public bool CopyPermissionsChecked { get; set; }
        public bool CopyAdministrationRolesChecked { get; set; }
        public bool CopyGroupMembershipChecked { get; set; }


        public bool ForwardEmailAddressChecked { get; set; }
        public string ForwardingType { get; set; }
        public string ForwardEmailAddressName { get; set; }
        public bool StopEmailForwardAddress { get; set; }


        public bool ConvertUsertoSharedMailboxChecked { get; set; }
        public bool RemoveUserFromDistributionGroupChecked { get; set; }
        public bool RemoveUserFromAdministrationRolesChecked { get; set; }
        /// <summary>
        /// This flag and the one above it are separate properties with nothing linking their
        /// values. Each one must be set on its own.
        /// </summary>
        public bool RemoveUserFromAdminRoleChecked { get; set; }
        public bool DeleteUserAccountChecked { get; set; }
        public bool DeleteUserfromRecyclebin { get; set; }
        public bool RestrictUser { get; set; }

        public string TaskName { get; set; }
        public string Description { get; set; }
        public string TenantName { get; set; }

        #endregion 0. SETTING

        #region 1.2. Feature Define Separate Class
        #region UserDeprovisionReplaceDetails
        /// <summary>
        /// Every field is typed object, so any value can be stored and each starts as null. Readers
        /// have to cast the value or convert it to text before using it.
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
        #endregion UserDeprovisionReplaceDetails
        #endregion 1.2. Feature Define Separate Class

    }
}

#endregion NameSpace
