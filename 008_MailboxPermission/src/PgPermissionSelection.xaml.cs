using System.Windows;
using System.Windows.Controls;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgPermissionSelection.xaml: the mailbox permissions (Full Access,
    /// Send As, Send on Behalf) to grant or remove, read by MainWindow.
    /// </summary>
    public partial class PgPermissionSelection : Page
    {
        public bool GrantPermissions = false;
        public bool RemovePermissions = false;

        public PgPermissionSelection()
        {
            this.InitializeComponent();
        }

        void grantPermissionsChecked(object sender, RoutedEventArgs e)
        {
            GrantPermissions = true;
            RemovePermissions = false;
        }

        void removePermissionsChecked(object sender, RoutedEventArgs e)
        {
            RemovePermissions = true;
            GrantPermissions = false;
        }
    }
}
