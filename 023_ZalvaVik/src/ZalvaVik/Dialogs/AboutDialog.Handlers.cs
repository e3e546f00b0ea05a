using System;
using System.Windows.Forms;
using App.CheckNames;

namespace ZalvaVik.Dialogs
{
    public partial class AboutDialog : Form
    {
        /// <summary>
        /// Registers the product with the licence evaluator. Only an accepted registration tells
        /// the caller through the activation handler and reloads the licence details.
        /// </summary>
        private void ActivateLicense(object sender, EventArgs e)
        {
            Vss_LicEvaluation.CReturn activated = this.evaluation.RegisterProduct();
            if ((short)activated != 0)
            {
                if (ActivationInfo.gobjLicenseActivationHandler != null)
                {
                    ActivationInfo.gobjLicenseActivationHandler(activated, true);
                }

                this.LoadDetails();
                this.RefreshModuleTabs(this, EventArgs.Empty);
            }
        }

        private void OpenRegisterDialog(object sender, EventArgs e)
        {
            using (frmRegister register = new frmRegister())
            {
                register.ShowDialog(this);
            }
        }

        /// <summary>Lets the user pick another application data folder and tells the caller.</summary>
        private void ChangeAppDataFolder(object sender, EventArgs e)
        {
            this.AppDataFolderBrowserDialog.SelectedPath = this.appDataFolder;
            if (this.AppDataFolderBrowserDialog.ShowDialog(this) == DialogResult.OK && !string.Equals(this.AppDataFolderBrowserDialog.SelectedPath, this.appDataFolder, StringComparison.OrdinalIgnoreCase))
            {
                string oldFolder = this.appDataFolder;
                this.appDataFolder = this.AppDataFolderBrowserDialog.SelectedPath;
                this.ProgramDataTextBox.Text = this.appDataFolder;
                if (this.appDataFolderChanged != null)
                {
                    this.appDataFolderChanged(oldFolder, this.appDataFolder);
                }
            }
        }

        private void ShowChangeFolderTip(object sender, EventArgs e)
        {
            if (this.showFolderTip)
            {
                this.AppDataChangeFolderBaloonTip.Show("Click here to change the " + this.appDataFolderName + " data folder.", this.cmdChangeAppDataFolder, 5000);
            }
        }

        /// <summary>
        /// Module-based products get one tab per module (the licence panels follow the selected
        /// tab); other products show the single licence panels.
        /// </summary>
        private void RefreshModuleTabs(object sender, EventArgs e)
        {
            bool moduleBased = this.evaluation.IsModuleBased();
            this.pnlModules.Visible = moduleBased;
            this.pnlNonModules.Visible = !moduleBased;
            if (moduleBased)
            {
                this.tabModules.TabPages.Clear();
                foreach (string moduleName in ActivationInfo.lstModules)
                {
                    this.tabModules.TabPages.Add(moduleName, moduleName + " v" + this.evaluation.GetModuleVersion(moduleName));
                }

                if (this.tabModules.TabPages.Count != 0)
                {
                    this.ShowLicenseInfo(this.tabModules, EventArgs.Empty);
                }
            }
        }
    }
}
