using System;
using System.Windows.Forms;

namespace MailExport
{
    /// <summary>
    /// Asks for the name under which the wizard keeps its item conditions as a filter template (the
    /// wizard reads SearchQueryName once the dialog closes): a plain dialog, a name and OK.
    /// </summary>
    public class NewQueryName : Form
    {
        private readonly TextBox name = new TextBox { Width = 260 };

        public string SearchQueryName { get; private set; } = string.Empty;

        public NewQueryName()
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            ok.Click += (sender, e) => SearchQueryName = name.Text.Trim();
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            FlowLayoutPanel page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            page.Controls.AddRange(new Control[] { new Label { Text = "Filter template name:", AutoSize = true }, name, ok, cancel });
            Controls.Add(page);
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "New Filter Template";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(300, 130);
        }
    }
}
