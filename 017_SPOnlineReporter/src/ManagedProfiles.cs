/*
 * Dialog that lists the profile names returned by ProfileManager.GetProfiles and lets the user add
 * one through the NewUserProfile dialog or remove the selected one. After each change the list box
 * is cleared and refilled from a fresh ProfileManager, so it shows what GetProfiles returns after
 * the change instead of being edited in place. Every handler catches all exceptions and writes
 * only their message to ErrorLog with the class and method name, so a failure shows nothing to the
 * user.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class ManagedProfiles : Form
    {
        #region Constructor

        public ManagedProfiles()
        {
            try
            {
                InitializeComponent();
                // The list is filled once at construction; if InitializeComponent or GetProfiles
                // throws, the message is logged and the form is still created.
                ProfileManager manager = new ProfileManager();
                string[] profileList = manager.GetProfiles();
                if (profileList.Length > 0)
                {
                    foreach (var profile in profileList.ToList())
                    {
                        this.lstProfiles.Items.Add(profile);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagedProfile", "ManagedProfiles()", ex.Message);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// On adding the new user profile to the credential manager.
        /// </summary>
        /// <param name="sender">Add button</param>
        /// <param name="e">Click event</param>
        void btnProfileAdd_Click(object sender, EventArgs e)
        {
            try
            {
                NewUserProfile userProfile = new NewUserProfile();
                // ShowDialog blocks until NewUserProfile closes, so the reload below sees any
                // profile it added; the list is reloaded even when the dialog was closed without
                // adding anything.
                userProfile.ShowDialog();
                // Clearing first keeps the reloaded names from being appended after the old ones
                // as duplicates.
                this.lstProfiles.Items.Clear();
                ProfileManager manager = new ProfileManager();
                string[] profileList = manager.GetProfiles();
                if (profileList.Length > 0)
                {
                    foreach (var profile in profileList.ToList())
                    {
                        this.lstProfiles.Items.Add(profile);
                    }
                }
                this.Refresh();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagedProfile", "btnProfileAdd_Click()", ex.Message);
            }
        }

        /// <summary>
        /// On removal of the user profile from the credential manager.
        /// </summary>
        /// <param name="sender">Remove button</param>
        /// <param name="e">Click event</param>
        void btnProfileRemove_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.lstProfiles.SelectedItem != null)
                {
                    if (MessageBox.Show("Are you sure you want to delete the selected profile from credential manager?", "Remove Profile", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        ProfileManager manager = new ProfileManager();
                        // The displayed name itself is the key passed to Remove.
                        manager.Remove(this.lstProfiles.SelectedItem.ToString());
                    }
                    // This runs whether the user answered Yes or No, and only after the selection
                    // was read above, since Clear drops the selection.
                    this.lstProfiles.Items.Clear();
                    ProfileManager myManager = new ProfileManager();
                    string[] profileList = myManager.GetProfiles();
                    if (profileList.Length > 0)
                    {
                        foreach (var profile in profileList.ToList())
                        {
                            this.lstProfiles.Items.Add(profile);
                        }
                    }
                    this.Refresh(); 
                }
                else
                {
                    MessageBox.Show("Select an user profile to remove", "User Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // If Remove or GetProfiles throws after Clear, the message is logged and the list
                // box can be left empty.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagedProfile", "btnProfileRemove_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Close button click event
        /// </summary>
        /// <param name="sender">On close</param>
        /// <param name="e">Close of form</param>
        void btnProfileClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
      
        #endregion
    }
}
