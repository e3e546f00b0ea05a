namespace MailExport
{
    /// <summary>
    /// To store the admin role details
    /// </summary>
    public class ProvisionAdminRoles
    {
        /// <summary>
        /// Gets or sets RoleType Name
        /// </summary>
        /// <value>
        /// Gets or sets RoleType Name.
        /// </value>
        public string RoleType { get; set; }
        /// <summary>
        /// Gets or sets Role Name
        /// </summary>
        /// <value>
        /// Gets or sets Role Name.
        /// </value>
        public string RoleName { get; set; }
    }
}
