/*
 * Defines an empty fixed-size Windows Forms dialog titled "Federated Authentication", 525 by 443
 * pixels, with no control box or minimize and maximize buttons, and an icon from resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SPOnlineReporter
{
  public class FedAuthWindow : Form
  {
    private IContainer components;
    public FedAuthWindow()
    {
      this.InitializeComponent();
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FedAuthWindow));
      base.SuspendLayout();
      base.AutoScaleDimensions = new SizeF(6f, 13f);
      base.AutoScaleMode = AutoScaleMode.Font;
      base.ClientSize = new Size(525, 443);
      base.ControlBox = false;
      base.FormBorderStyle = FormBorderStyle.FixedDialog;
      base.Icon = (Icon)resources.GetObject("$this.Icon");
      base.MaximizeBox = false;
      base.MinimizeBox = false;
      base.Name = "FedAuthWindow";
      this.Text = "Federated Authentication";
      base.ResumeLayout(false);
    }
  }
}
