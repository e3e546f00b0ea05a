using System.Windows.Forms;

namespace SPOnlineReporter
{
    /// <summary>
    /// Screen to collect the site level to go deep when we perform propagating
    /// </summary>
    public partial class SiteLevel : Form
    {
        public SiteLevel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// To Dissable the delete key when we try to perform any operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iterationLevel_KeyDown(object sender, KeyEventArgs e)
        {
            // The box is read-only with a 1–10 range, so the Delete key is swallowed to keep a
            // value always present.
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
            }
        }
    }
}
