namespace IxneVio
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The kind of mail export task to create, as the export task manager's New Task asks it:
    /// taskSelector holds the chosen kind's code when the dialog closes with OK.
    /// </summary>
    public class TaskOptions : Form
    {
        private readonly FlowLayoutPanel options = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };

        public string taskSelector { get; set; }

        public TaskOptions()
        {
            Text = "New Task";
            Size = new Size(420, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            foreach (string[] option in new[]
            {
                new[] { "msgtosp", "Export Mail Items to File System" },
                new[] { "extosp", "Export Public folders to File System" },
                new[] { "importmsgfolders", "Export Mail Items to another mailbox" },
                new[] { "importpublicfolders", "Export Public folders to another mailbox" },
                new[] { "exportonedrive", "OneDrive Export" },
                new[] { "msgtopst", "Export Message Folders and Online Archive to PST" },
                new[] { "publictopst", "Export Public Folders to PST" }
            })
            {
                options.Controls.Add(new RadioButton { Tag = option[0], Text = option[1], AutoSize = true, Checked = options.Controls.Count == 0 });
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += btnOk_Click;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(options);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            taskSelector = (string)options.Controls.OfType<RadioButton>().First(r => r.Checked).Tag;
        }
    }
}
