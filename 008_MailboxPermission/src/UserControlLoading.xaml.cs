namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for UserControlLoading.xaml
    /// </summary>
    public partial class UserControlLoading : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The ring spins once Loaded fires; each block pivots at 2.2 × 25 = 55px, the canvas
        /// centre.
        /// </summary>
        public UserControlLoading()
        {
            InitializeComponent();
        }
    }
}
