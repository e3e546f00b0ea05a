namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for UserControlBlock.xaml
    /// </summary>
    public partial class UserControlBlock : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One 10x25 rounded block; UserControlLoading rings eighteen copies, 20 degrees apart.
        /// </summary>
        public UserControlBlock()
        {
            InitializeComponent();
        }
    }
}
