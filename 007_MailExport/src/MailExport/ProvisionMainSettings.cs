namespace MailExport
{
    /// <summary>
    /// To store the provisioning settings
    /// </summary>
    public class ProvisionMainSettings
    {
        /// <summary>
        /// Gets or sets ChkConditionalAccess.
        /// </summary>
        /// <value>
        /// The ChkConditionalAccess.
        /// </value>
        public bool ChkConditionalAccess { get; set; }

        /// <summary>
        /// Gets or sets DisableExchangeSync.
        /// </summary>
        /// <value>
        /// The DisableExchangeSync.
        /// </value>
        public bool DisableExchangeSync { get; set; }

        /// <summary>
        /// Gets or sets DisableOWADevice.
        /// </summary>
        /// <value>
        /// The DisableOWADevice.
        /// </value>
        public bool DisableOWADevice { get; set; }

        /// <summary>
        /// Gets or sets DisableOWA.
        /// </summary>
        /// <value>
        /// The DisableOWA.
        /// </value>
        public bool DisableOWA { get; set; }

        /// <summary>
        /// Gets or sets ChkLicenses.
        /// </summary>
        /// <value>
        /// The ChkLicenses.
        /// </value>
        public bool ChkLicenses { get; set; }

        /// <summary>
        /// Gets or sets ChkCopyLicense.
        /// </summary>
        /// <value>
        /// The ChkCopyLicense.
        /// </value>
        public bool ChkCopyLicense { get; set; }

        /// <summary>
        /// Gets or sets CopyLicenseFrom.
        /// </summary>
        /// <value>
        /// The CopyLicenseFrom.
        /// </value>
        public string CopyLicenseFrom { get; set; }

        /// <summary>
        /// Gets or sets UsageLocation.
        /// </summary>
        /// <value>
        /// The UsageLocation.
        /// </value>
        public string UsageLocation { get; set; }

        /// <summary>
        /// Gets or sets ChkMailboxPermissions.
        /// </summary>
        /// <value>
        /// The ChkMailboxPermissions.
        /// </value>
        public bool ChkMailboxPermissions { get; set; }

        /// <summary>
        /// Gets or sets ChkCopyMailboxPermissions.
        /// </summary>
        /// <value>
        /// The ChkCopyMailboxPermissions.
        /// </value>
        public bool ChkCopyMailboxPermissions { get; set; }

        /// <summary>
        /// Gets or sets CopyPermissionsFrom.
        /// </summary>
        /// <value>
        /// The CopyPermissionsFrom.
        /// </value>
        public string CopyPermissionsFrom { get; set; }

        /// <summary>
        /// Gets or sets ChkGroupMembership.
        /// </summary>
        /// <value>
        /// The ChkGroupMembership.
        /// </value>
        public bool ChkGroupMembership { get; set; }

        /// <summary>
        /// Gets or sets ChkCopyGroupMembership.
        /// </summary>
        /// <value>
        /// The ChkCopyGroupMembership.
        /// </value>
        public bool ChkCopyGroupMembership { get; set; }
        /// <summary>
        /// Gets or sets CopyGroupsFrom.
        /// </summary>
        /// <value>
        /// The CopyGroupsFrom.
        /// </value>
        public string CopyGroupsFrom { get; set; }

        /// <summary>
        /// Gets or sets ChkAdminRoles.
        /// </summary>
        /// <value>
        /// The ChkAdminRoles.
        /// </value>
        public bool ChkAdminRoles { get; set; }

        /// <summary>
        /// Gets or sets ChkCopyAdminRoles.
        /// </summary>
        /// <value>
        /// The ChkCopyAdminRoles.
        /// </value>
        public bool ChkCopyAdminRoles { get; set; }
        /// <summary>
        /// Gets or sets CopyAdminRolesFrom.
        /// </summary>
        /// <value>
        /// The CopyAdminRolesFrom.
        /// </value>
        public string CopyAdminRolesFrom { get; set; }

        /// <summary>
        /// Gets or sets ChkExchangeRoles.
        /// </summary>
        /// <value>
        /// The ChkExchangeRoles.
        /// </value>
        public bool ChkExchangeRoles { get; set; }

        /// <summary>
        /// Gets or sets ChkCopyExchangeRoles.
        /// </summary>
        /// <value>
        /// The ChkCopyExchangeRoles.
        /// </value>
        public bool ChkCopyExchangeRoles { get; set; }

        /// <summary>
        /// Gets or sets CopyExchangeRolesFrom.
        /// </summary>
        /// <value>
        /// The CopyExchangeRolesFrom.
        /// </value>
        public string CopyExchangeRolesFrom { get; set; }
    }
}
