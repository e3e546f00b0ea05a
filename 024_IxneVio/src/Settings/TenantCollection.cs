/*
 * Plain record of one tenant: its name, user name and authentication string.
 */
namespace IxneVio.Settings
{
    public class TenantCollection
    {
        public string TenantName { get; set; }
        public string UserName { get; set; }
        public string Authentication { get; set; }
    }
}
