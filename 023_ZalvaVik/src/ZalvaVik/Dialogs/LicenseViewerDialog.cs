// Part of the licence evaluator's STAND-IN (ZalvaVik/Vss_LicEvaluation.cs): the licence
// agreement viewer of the maker's licence library. It shows the agreement file that lies
// beside the program, if there is one.
using System;
using System.IO;
using System.Windows.Forms;

namespace ZalvaVik.Dialogs
{
    public class LicenseViewerDialog : Form
    {
        private readonly RichTextBox txtAgreement;

        public LicenseViewerDialog()
        {
            this.txtAgreement = new RichTextBox();
            this.txtAgreement.Dock = DockStyle.Fill;
            this.txtAgreement.ReadOnly = true;
            this.Controls.Add(this.txtAgreement);
            this.ClientSize = new System.Drawing.Size(560, 420);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "License Agreement";
        }

        /// <summary>Loads the licence agreement (LicenseAgreement.rtf beside the program).</summary>
        public void ut()
        {
            string agreement = Path.Combine(Application.StartupPath, "LicenseAgreement.rtf");
            if (File.Exists(agreement))
            {
                this.txtAgreement.LoadFile(agreement);
            }
        }
    }
}
