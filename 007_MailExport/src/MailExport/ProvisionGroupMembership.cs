namespace MailExport
{
    /// <summary>
    /// To store the group membership details
    /// </summary>
    public class ProvisionGroupMembership
    {
        /// <summary>
        /// Gets or sets Group Name
        /// </summary>
        /// <value>
        /// Gets or sets Group Name.
        /// </value>
        public string GroupName { get; set; }
        /// <summary>
        /// Gets or sets Group Address
        /// </summary>
        /// <value>
        /// Gets or sets Group Address.
        /// </value>
        public string GroupAddress { get; set; }
    }
}
