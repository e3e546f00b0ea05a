namespace MailExport
{
    /// <summary>
    /// To store the license details
    /// </summary>
    public class ProvisionLicense
    {
        /// <summary>
        /// Gets or sets Service Name
        /// </summary>
        /// <value>
        /// Gets or sets Service Name.
        /// </value>
        public string ServiceName { get; set; }
        /// <summary>
        /// Gets or sets SKU Name
        /// </summary>
        /// <value>
        /// Gets or sets SKU Name.
        /// </value>
        public string SKUName { get; set; }
    }
}
