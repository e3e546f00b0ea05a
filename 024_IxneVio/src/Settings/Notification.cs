using System.ComponentModel;

namespace IxneVio.Settings
{
    /// <summary>
    /// Base of the settings windows' bindable values: a setter calls OnPropertyChanged with its
    /// property name (or "" for all) and the bound controls re-read.
    /// </summary>
    public class Notification : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The name the configuration values class derives from; the same change notification.
    /// </summary>
    public class Notificate : Notification
    {
    }
}
