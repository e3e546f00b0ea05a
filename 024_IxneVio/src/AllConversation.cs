/*
 * A bindable node in a tree of conversations: each instance holds an ID, a sub-ID, a title, a list
 * of items and a collection of child conversations, and every property setter raises a change
 * notification under its own name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace IxneVio
{
    public class AllConversation : ViewModelBase
    {        private string _conID = string.Empty;
        public string conID
        {
            get { return _conID; }
            set { _conID = value; RaisePropertyChanged("conID"); }
        }

        private string _conSubID = string.Empty;
        public string conSubID
        {
            get { return _conSubID; }
            set { _conSubID = value; RaisePropertyChanged("conSubID"); }
        }

        public string _conTitle = string.Empty;
        public string conTitle
        {
            get { return _conTitle; }
            set { _conTitle = value; RaisePropertyChanged("conTitle"); }
        }

        public List<ConItem> _items = null;
        /// <summary>
        /// Items is a plain List, so adding or removing items raises no notification; bindings see
        /// changes only when the whole list is replaced.
        /// </summary>
        public List<ConItem> Items
        {
            get { return _items; }
            set { _items = value; RaisePropertyChanged("Items"); }
        }

        private ObservableCollection<AllConversation> _subConversation = null;
        public ObservableCollection<AllConversation> SubConversation
        {
            get { return _subConversation; }
            set { _subConversation = value; RaisePropertyChanged("SubConversation"); }
        }

        private object objLockVal = new object();

        public AllConversation()
        {
            _items = new List<ConItem>();

            _subConversation = new ObservableCollection<AllConversation>();
            // Registering the lock lets WPF bindings follow changes to this collection even when
            // they are made off the UI thread.
            BindingOperations.EnableCollectionSynchronization(_subConversation, objLockVal);
        }
    }
}
