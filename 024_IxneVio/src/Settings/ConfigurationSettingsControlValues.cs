/*
 * Bindable holder of settings-form values: the database type, SQL connection details, mail sender
 * details and a list of tenant names. Each setter stores its value and then calls the inherited
 * OnPropertyChanged so that bound controls refresh. No setter compares the old and new values, so
 * assigning the same value still sends a notification. The two database-type setters pass an empty
 * name instead of their own property name.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace IxneVio.Settings
{
    public class ConfigurationSettingsControlValues : Notificate
    {
        private string _DatabaseType;
        public string DatabaseType
        {
            get
            {
                return _DatabaseType;
            }
            set
            {
                _DatabaseType = value;
                // Passes an empty name rather than "DatabaseType". Under the
                // INotifyPropertyChanged convention, an empty name means that all properties
                // changed, so every binding on this object reads its value again.
                OnPropertyChanged("");
            }
        }
        private string _DatabaseSqlType;
        public string DatabaseSqlType
        {
            get
            {
                return _DatabaseSqlType;
            }
            set
            {
                _DatabaseSqlType = value;
                // Uses the same empty-name notification as DatabaseType, so changing the SQL type
                // refreshes all bindings, not just this one.
                OnPropertyChanged("");
            }
        }

        private string _DatabaseSqlServerName;
        public string DatabaseSqlServerName
        {
            get
            {
                return _DatabaseSqlServerName;
            }
            set
            {
                _DatabaseSqlServerName = value;
                OnPropertyChanged("DatabaseSqlServerName");
            }
        }
        private string _DatabaseSqlUsername;
        public string DatabaseSqlUsername
        {
            get
            {
                return _DatabaseSqlUsername;
            }
            set
            {
                _DatabaseSqlUsername = value;
                OnPropertyChanged("DatabaseSqlUsername");
            }
        }
        private DataTable _Resultedable = new DataTable();
        
        private string _SMTPAddress;
        public string SMTPAddress
        {
            get
            {
                return _SMTPAddress;
            }
            set
            {
                _SMTPAddress = value;
                OnPropertyChanged("SMTPAddress");
            }
        }

        private string _EmailfromAddress;
        public string EmailfromAddress
        {
            get
            {
                return _EmailfromAddress;
            }
            set
            {
                _EmailfromAddress = value;
                OnPropertyChanged("EmailfromAddress");
            }
        }
        private string _EmailUserName;
        public string EmailUserName
        {
            get
            {
                return _EmailUserName;
            }
            set
            {
                _EmailUserName = value;
                OnPropertyChanged("EmailUserName");
            }
        }
        private IList<string> _TenantName;
        public IList<string> TenantName
        {
            get
            {
                return _TenantName;
            }
            set
            {
                // Only replacing the whole list raises TenantName. Adding items to or removing
                // items from the current list sends no notification from this class.
                _TenantName = value;
                OnPropertyChanged("TenantName");
            }
        }

    }
}
