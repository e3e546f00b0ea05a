namespace MailExport
{
    using System.Collections.Generic;

    /// <summary>
    /// To store the selected group memberships
    /// </summary>
    public class ProvisionGroupMembershipDetails
    {
        /// <summary>
        /// Gets or sets the group membership details.
        /// </summary>
        /// <value>
        /// The group membership details.
        /// </value>
        public List<ProvisionGroupMembership> detailGrupMembership { get; set; }
    }
}
