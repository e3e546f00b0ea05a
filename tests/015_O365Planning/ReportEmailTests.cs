using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using O365Planning.Common;
using Xunit;

using static Tests.Private;
namespace Tests.O365Planning
{
    // A report is e-mailed from its viewer (FrmEmailFileDlg, Send): the report's table is exported in
    // the chosen format under the data folder's Export folder, sent over SMTP with that file attached,
    // and the export is deleted once sent. The SMTP server is a listener this test starts on this
    // machine (SmtpListener): the host is the dialog's field, the port the test program's mail setting.
    [Collection("ErrorLog")]
    public class ReportEmailTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "reportmail-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public ReportEmailTests()
        {
            settingsXml = new SettingsXml(dir);
            MailSuite.Support.Valuestore.EmailUserName = "";
        }

        public void Dispose()
        {
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheReportIsSentWithItsFileAttached()
        {
            DataTable report = new DataTable("Mailbox Sizes");
            report.Columns.Add("Display Name");
            report.Columns.Add("Total Item Size (KB)");
            report.Rows.Add("Alex Wilber", "2048");
            report.Rows.Add("Megan Bowen", "512");

            SmtpListener smtp = new SmtpListener();
            smtp.Receive(() =>
            {
                using (FrmEmailFileDlg dialog = new FrmEmailFileDlg(report, "Mailbox Sizes", new Dictionary<string, string> { { "Tenant", "contoso" } }))
                {
                    Field<TextBox>(dialog, "smtpServerTextBox").Text = "localhost";
                    Field<TextBox>(dialog, "fromAddressTextBox").Text = "reports@contoso.example";
                    Field<RichTextBox>(dialog, "toAddressTextBox").Text = "alexw@contoso.example;meganb@contoso.example";
                    Field<ComboBox>(dialog, "formatComboBox").SelectedItem = ".csv";
                    Field<CheckBox>(dialog, "compressCheckBox").Checked = false;
                    typeof(FrmEmailFileDlg).GetMethod("cmdSend_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                }
            });

            Assert.Contains("STARTTLS", smtp.Commands);
            Assert.Contains("RCPT TO:<alexw@contoso.example>", smtp.Commands);
            Assert.Contains("RCPT TO:<meganb@contoso.example>", smtp.Commands);
            Assert.Contains("Subject: Mailbox Sizes", smtp.Message);
            // The attachment is the CSV export of the table.
            string csv = smtp.Attachment("Mailbox Sizes_");
            Assert.Contains("Alex Wilber", csv);
            Assert.Contains("Megan Bowen", csv);
            // The export is deleted once it is sent.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Export")));
        }
    }
}
