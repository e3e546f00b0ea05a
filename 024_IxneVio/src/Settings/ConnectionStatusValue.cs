/*
 * Bindable pair of status strings for the directory and Exchange connections, built on the
 * Notification base rather than on Notificate. Each setter stores the text and raises
 * OnPropertyChanged with its own property name, so only bindings to that property refresh.
 */
namespace IxneVio.Settings
{
    public class ConnectionStatusValue : Notification
    {
        private string _DirectoryConnectionStatus;
        public string DirectoryConnectionStatus
        {
            get
            {
                return _DirectoryConnectionStatus;
            }
            set
            {
                _DirectoryConnectionStatus = value;
                OnPropertyChanged("DirectoryConnectionStatus");
            }
        }
        private string _ExchangeConnectionStatus;
        public string ExchangeConnectionStatus
        {
            get
            {
                return _ExchangeConnectionStatus;
            }
            set
            {
                _ExchangeConnectionStatus = value;
                OnPropertyChanged("ExchangeConnectionStatus");
            }
        }
    }

}
