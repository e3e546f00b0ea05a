namespace MailExport
{
    /// <summary>
    /// To store the mailbox permission details
    /// </summary>
    public class ProvisionMailPermissions
    {
        /// <summary>
        /// Gets or sets Permission Name
        /// </summary>
        /// <value>
        /// Gets or sets Permission Name.
        /// </value>
        public string PermissionName { get; set; }
        /// <summary>
        /// Gets or sets the UserName
        /// </summary>
        /// <value>
        /// Gets or sets the UserName.
        /// </value>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets Mail Address
        /// </summary>
        /// <value>
        /// Gets or sets Mail Address.
        /// </value>
        public string MailAddress { get; set; }
    }
}
