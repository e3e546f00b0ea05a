namespace MailExport
{
    using System.Collections.Generic;

    /// <summary>
    /// To store the selected licenses
    /// </summary>
    public class ProvisionLicenseDetails
    {
        /// <summary>
        /// Gets or sets the license details.
        /// </summary>
        /// <value>
        /// The license details.
        /// </value>
        public List<ProvisionLicense> detailLicense { get; set; }
    }
}
