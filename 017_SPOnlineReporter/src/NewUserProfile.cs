/*
 * Dialog that collects a user name and a password typed twice, checks them, and passes the trimmed
 * name and password to ProfileManager.AddProfile before closing; Reset empties all three boxes.
 * The form closes itself only after a successful add, so a caller blocked in ShowDialog resumes
 * once the profile is stored or the user dismisses the window.
 */
using System;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class NewUserProfile : Form
    {
        #region Constructor

        public NewUserProfile()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// On click of OK button in adding the new user profile
        /// </summary>
        /// <param name="sender">OK button</param>
        /// <param name="e">OK click</param>
        void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Each field is trimmed before the test, so a box holding only spaces counts as
                // empty.
                if (txtTaskUsername.Text.Trim() != string.Empty && txtTaskPass.Text.Trim() != string.Empty && txtConfirmPass.Text.Trim() != string.Empty)
                {
                    // The comparison is on trimmed text, so "abc " and "abc" match and "abc" is
                    // what gets stored.
                    if (txtTaskPass.Text.Trim() != txtConfirmPass.Text.Trim())
                    {
                        MessageBox.Show("Passwords do not match", "Add Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        ProfileManager manager = new ProfileManager();
                        manager.AddProfile(txtTaskUsername.Text.Trim(), txtConfirmPass.Text.Trim());
                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show("User name and Password fields cannot be empty", "Add Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // If AddProfile throws, only the message is logged and the dialog stays open.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("NewUserProfile", "btnOk_Click()", ex.Message);
            }
        }

        /// <summary>
        /// On click of reset button clears the entire fields
        /// </summary>
        /// <param name="sender">Reset button</param>
        /// <param name="e">Reset button click</param>
        void btnReset_Click(object sender, EventArgs e)
        {          
            this.txtTaskUsername.Text = string.Empty;
            this.txtTaskPass.Text = string.Empty;
            this.txtConfirmPass.Text = string.Empty;
        }
        #endregion
       
    }
}
