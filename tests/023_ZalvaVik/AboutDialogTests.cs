using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using ZalvaVik;
using ZalvaVik.Dialogs;

namespace Tests.ZalvaVik
{
    // The main program opens the About dialog at start; its Register button asks the evaluator to
    // register the product, and only an accepted registration reaches the program's handler.
    public class AboutDialogTests
    {
        [Fact]
        public void RegisterAcceptsNothing()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var evaluation = new Fennodex_LicEvaluation();
                evaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                evaluation.ProductShortName = "Office 365 Suite";
                evaluation.ProductVersion = "6.4";
                int activations = 0;
                Vss_LicEvaluation.LicenseActivatedCallback activated = (type, reset) => activations++;
                using (var dialog = new AboutDialog(evaluation, true, null, folder, folder, folder, "Office 365 Suite", false, (o, n) => { }, activated, valid => { }))
                {
                    dialog.Show();
                    var register = (Button)dialog.Controls.Find("cmdRegister", true)[0];
                    register.PerformClick();
                    Application.DoEvents();
                    Assert.Equal(0, activations);
                    // The evaluation has run out, so the close button does not turn into Start.
                    Assert.NotEqual("&Start", ((Button)dialog.Controls.Find("cmdClose", true)[0]).Text);
                    dialog.Close();
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
