namespace MailExport
{
    using System.Collections.Generic;

    /// <summary>
    /// To store the selected mailbox permissions
    /// </summary>
    public class ProvisionMailPermissionsDetails
    {
        /// <summary>
        /// Gets or sets the mail permission details.
        /// </summary>
        /// <value>
        /// The mail permission details.
        /// </value>
        public List<ProvisionMailPermissions> detailMailPermissions { get; set; }
    }
}
