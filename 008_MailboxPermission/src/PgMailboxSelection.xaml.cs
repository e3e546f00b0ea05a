using System.Windows.Controls;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgMailboxSelection.xaml
    /// </summary>
    public partial class PgMailboxSelection : Page
    {
        public PgMailboxSelection()
        {
            this.InitializeComponent();
        }
    }
}
