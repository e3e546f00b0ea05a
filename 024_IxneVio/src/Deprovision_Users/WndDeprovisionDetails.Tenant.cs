namespace IxneVio.Deprovision_Users
{
    public partial class WndDeprovisionDetails
    {
        /// <summary>
        /// The tenant constants of the window that opens this one: the names its Exchange Online
        /// runspace requests go under.
        /// </summary>
        internal static class ParentWindowCopy
        {
            internal static class TenantConstants
            {
                internal static class ExchangeAdminApi
                {
                    internal const string Resource = "https://outlook.office365.com";
                    internal const string OfficeO365 = "Office365";
                }
            }
        }
    }
}
