/*
 * Plain record of the Exchange and directory server names and user names, with no change
 * notification.
 */
namespace IxneVio.Settings
{
    public class ExchangeandDirectoryServer
    {
        public string Exchange_ServerNameFQDN { get; set; }
        public string Exchange_UserName { get; set; }
        public string Directory_ServerName { get; set; }
        public string Directory_UserName { get; set; }
    }
}
