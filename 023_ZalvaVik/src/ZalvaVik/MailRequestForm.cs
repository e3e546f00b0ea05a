using System;
using System.Net.Mail;
using System.Windows.Forms;

namespace ZalvaVik
{
    /// <summary>
    /// Sends the licence key request by SMTP when no mail client takes the mailto link: the user
    /// confirms the server and the addresses, the request fields make the body.
    /// </summary>
    public class MailRequestForm : Form
    {
        private readonly TextBox txtSMTPServer = new TextBox();
        private readonly TextBox txtFrom = new TextBox();
        private readonly TextBox txtTo = new TextBox();
        private readonly TextBox txtBody = new TextBox();
        private readonly Button cmdSend = new Button();
        private readonly Button cmdCancel = new Button();

        public string ProductLongName { get; set; }
        public string ProductShortName { get; set; }
        public string ProductShortVersion { get; set; }
        public string SMTPServerName { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string Transaction { get; set; }
        public string ContactName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string UserCompanyName { get; set; }
        public string LicenseType { get; set; }
        public string FullComputerName { get; set; }

        public MailRequestForm()
        {
            string[] captions = { "SMTP Server:", "From:", "To:" };
            TextBox[] boxes = { this.txtSMTPServer, this.txtFrom, this.txtTo };
            for (int i = 0; i < boxes.Length; i++)
            {
                this.Controls.Add(new Label { Text = captions[i], Left = 8, Top = 12 + i * 28, Width = 90 });
                boxes[i].SetBounds(100, 8 + i * 28, 330, 22);
                this.Controls.Add(boxes[i]);
            }

            this.txtBody.Multiline = true;
            this.txtBody.ReadOnly = true;
            this.txtBody.ScrollBars = ScrollBars.Vertical;
            this.txtBody.SetBounds(8, 92, 422, 160);
            this.Controls.Add(this.txtBody);
            this.cmdSend.Text = "&Send";
            this.cmdSend.SetBounds(274, 262, 75, 25);
            this.cmdSend.Click += this.cmdSend_Click;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.SetBounds(355, 262, 75, 25);
            this.Controls.Add(this.cmdSend);
            this.Controls.Add(this.cmdCancel);
            this.AcceptButton = this.cmdSend;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(438, 295);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += this.MailRequestForm_Load;
        }

        private string RequestBody()
        {
            string body = "Product Name: " + this.ProductLongName + " v" + this.ProductShortVersion + Environment.NewLine
                + "Contact Name: " + this.ContactName + Environment.NewLine
                + "Company: " + this.UserCompanyName + Environment.NewLine
                + "Email: " + this.Email + Environment.NewLine
                + "Phone Number: " + this.PhoneNumber + Environment.NewLine
                + "Order ID: " + this.Transaction + Environment.NewLine
                + "Full Computer Name: " + this.FullComputerName;
            if (!string.IsNullOrEmpty(this.LicenseType))
            {
                body += Environment.NewLine + "License Type: " + this.LicenseType;
            }

            return body;
        }

        private void MailRequestForm_Load(object sender, EventArgs e)
        {
            this.Text = this.ProductShortName + " - License Key Request";
            this.txtSMTPServer.Text = this.SMTPServerName;
            this.txtFrom.Text = string.IsNullOrEmpty(this.FromAddress) ? this.Email : this.FromAddress;
            this.txtTo.Text = this.ToAddress;
            this.txtBody.Text = this.RequestBody();
        }

        private void cmdSend_Click(object sender, EventArgs e)
        {
            try
            {
                this.SMTPServerName = this.txtSMTPServer.Text.Trim();
                this.FromAddress = this.txtFrom.Text.Trim();
                this.ToAddress = this.txtTo.Text.Trim();
                using (MailMessage message = new MailMessage(this.FromAddress, this.ToAddress, "License Key Request", this.RequestBody()))
                using (SmtpClient client = new SmtpClient(this.SMTPServerName))
                {
                    client.Send(message);
                }

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.ProductLongName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
