/*
 * Plain record of a tenant's name, user name, description and identifier, all held as strings.
 */
namespace IxneVio.Settings
{
    public class TenantSettings
    {
        public string TenantName { get; set; }
        public string TenantUserName { get; set; }
        public string Description { get; set; }
        public string TenantId { get; set; }
       
    }
}
