namespace MailExport
{
    using System.Collections.Generic;

    /// <summary>
    /// To store the selected admin roles
    /// </summary>
    public class ProvisionAdminRolesDetails
    {
        /// <summary>
        /// Gets or sets the role details.
        /// </summary>
        /// <value>
        /// The role details.
        /// </value>
        public List<ProvisionAdminRoles> detailRoles { get; set; }
    }
}
