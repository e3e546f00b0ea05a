// Stand-in for the Microsoft Graph SDK (v4 style): the directory objects the project reads and writes.
// They are filled from, and written back to, the local tenant folder by TenantDirectory.
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }
    }

    public class DirectoryObject : Entity
    {
    }

    public class User : DirectoryObject
    {
        public bool? AccountEnabled { get; set; }
        public IEnumerable<AssignedLicense> AssignedLicenses { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }
        public string MobilePhone { get; set; }
        public string OfficeLocation { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string StreetAddress { get; set; }
        public string Surname { get; set; }
        public string UsageLocation { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class Group : DirectoryObject
    {
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
        public string Mail { get; set; }
        public bool? MailEnabled { get; set; }
        public string MailNickname { get; set; }
        public DateTimeOffset? RenewedDateTime { get; set; }
        public bool? SecurityEnabled { get; set; }
        public string Visibility { get; set; }
        /// <summary>Null unless expanded, as in the service.</summary>
        public IGroupMembersCollectionWithReferencesPage Members { get; set; }
    }

    public class DirectoryRole : DirectoryObject
    {
        public string DisplayName { get; set; }
        /// <summary>Null unless expanded, as in the service.</summary>
        public IDirectoryRoleMembersCollectionWithReferencesPage Members { get; set; }
    }

    /// <summary>One licence of a user: the project reads only how many a user has.</summary>
    public class AssignedLicense
    {
        public Guid? SkuId { get; set; }
    }
}
