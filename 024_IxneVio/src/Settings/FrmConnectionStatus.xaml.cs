using System.Windows;

namespace IxneVio.Settings
{
    /// <summary>
    /// Shows the steps of a directory or Exchange server connection check as WndAddExchg writes
    /// them into the window's ConnectionStatusValue.
    /// </summary>
    public partial class FrmConnectionStatus : Window
    {
        public FrmConnectionStatus()
        {
            InitializeComponent();
        }

        public string ConnectionLabel
        {
            get { return lblConnection.Content as string; }
            set { lblConnection.Content = value; }
        }
    }
}
