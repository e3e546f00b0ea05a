using System.ComponentModel;

namespace IxneVio
{
    /// <summary>
    /// The base of the conversation views' bound objects (AllConvCollection, AllConversation): a
    /// property set tells the bound views through PropertyChanged.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
