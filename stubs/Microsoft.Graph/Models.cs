// Stand-in for the Microsoft Graph SDK (v4 style): the directory objects the project reads and writes.
// They are filled from, and written back to, the local tenant folder by TenantDirectory.
using System;
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class DirectoryObject : Entity
    {
        public DateTimeOffset? DeletedDateTime { get; set; }
    }

    public class User : DirectoryObject
    {
        public bool? AccountEnabled { get; set; }
        public IEnumerable<AssignedLicense> AssignedLicenses { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string Department { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public string MobilePhone { get; set; }
        public string OfficeLocation { get; set; }
        public PasswordProfile PasswordProfile { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string StreetAddress { get; set; }
        public string Surname { get; set; }
        public string UsageLocation { get; set; }
        public string UserPrincipalName { get; set; }
        public string UserType { get; set; }
    }

    public class Group : DirectoryObject
    {
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<string> GroupTypes { get; set; }
        public string Mail { get; set; }
        public bool? MailEnabled { get; set; }
        public string MailNickname { get; set; }
        public IEnumerable<string> ProxyAddresses { get; set; }
        public DateTimeOffset? RenewedDateTime { get; set; }
        public bool? SecurityEnabled { get; set; }
        public string Visibility { get; set; }
        /// <summary>Null unless expanded, as in the service.</summary>
        public IGroupMembersCollectionWithReferencesPage Members { get; set; }
    }

    public class DirectoryRole : DirectoryObject
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string RoleTemplateId { get; set; }
        /// <summary>Null unless expanded, as in the service.</summary>
        public IDirectoryRoleMembersCollectionWithReferencesPage Members { get; set; }
    }

    public class AssignedLicense
    {
        public IEnumerable<Guid> DisabledPlans { get; set; }
        public Guid? SkuId { get; set; }
    }

    public class PasswordProfile
    {
        public bool? ForceChangePasswordNextSignIn { get; set; }
        public string Password { get; set; }
    }
}
