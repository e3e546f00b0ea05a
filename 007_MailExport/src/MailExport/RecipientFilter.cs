using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MailExport
{
    /// <summary>
    /// The recipient conditions of a mail report: rows of a field (To, Cc or From), a condition
    /// (Contains, Equals, Not equal) and a recipient (one of the tenant's recipients it is given, or
    /// typed). After OK the rows are in dgRowCollection.
    /// </summary>
    public class RecipientFilter : Form
    {
        /// <summary>One condition: field, condition and recipient.</summary>
        public class RowMapping
        {
            public string itemFieldValue { get; set; }
            public string itemoperatorValue { get; set; }
            public string advValue { get; set; }
        }

        public static List<RowMapping> dgRowCollection = new List<RowMapping>();

        private readonly DataGridView grid = new DataGridView();

        public RecipientFilter(List<ADUserDetails> recipients)
        {
            Text = "Recipient Filter";
            Width = 560;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = true;
            DataGridViewComboBoxColumn field = new DataGridViewComboBoxColumn { HeaderText = "Field", Width = 100 };
            field.Items.AddRange("To", "Cc", "From");
            DataGridViewComboBoxColumn condition = new DataGridViewComboBoxColumn { HeaderText = "Condition", Width = 100 };
            condition.Items.AddRange("Contains", "Equals", "!");
            DataGridViewComboBoxColumn recipient = new DataGridViewComboBoxColumn { HeaderText = "Recipient", Width = 300 };
            foreach (string address in (recipients ?? new List<ADUserDetails>()).Select(r => r.Email).Where(a => !string.IsNullOrEmpty(a)).Distinct())
                recipient.Items.Add(address);
            grid.Columns.AddRange(field, condition, recipient);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (sender, e) =>
            {
                dgRowCollection = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && r.Cells[0].Value != null && r.Cells[1].Value != null && r.Cells[2].Value != null)
                    .Select(r => new RowMapping { itemFieldValue = r.Cells[0].Value.ToString(), itemoperatorValue = r.Cells[1].Value.ToString(), advValue = r.Cells[2].Value.ToString() }).ToList();
            };
        }
    }
}
