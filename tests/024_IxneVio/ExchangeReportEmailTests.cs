using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IxneVio;
using Xunit;

using static Tests.Private;
namespace Tests.IxneVio
{
    // An Exchange report is e-mailed from its e-mail dialog (FrmE_Mail, Send, as the report windows
    // open it with their table): behind the licence check (it refuses: the export is not marked as
    // an evaluation), ExchgEmailFile writes the table in the chosen format under the data folder's
    // Export folder, sends it over SMTP to the listener this test starts on this machine, and
    // deletes the export once sent.
    [Collection("ErrorLog")]
    public class ExchangeReportEmailTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "exchgmail-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public ExchangeReportEmailTests()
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
        public void TheReportIsSentAsCsvAndItsExportDeleted()
        {
            DataTable report = new DataTable("Mailboxes");
            report.Columns.Add("Display Name");
            report.Columns.Add("Item Count");
            report.Rows.Add("Alex Wilber", "12");
            report.Rows.Add("Megan Bowen", "7");

            SmtpListener smtp = new SmtpListener();
            smtp.Receive(() =>
            {
                using (FrmE_Mail dialog = new FrmE_Mail(report, "Mailbox Statistics"))
                {
                    Field<TextBox>(dialog, "txtSMTPServerName").Text = "localhost";
                    Field<TextBox>(dialog, "txtFromAddress").Text = "reports@contoso.example";
                    Field<RichTextBox>(dialog, "txtToAddress").Text = "alexw@contoso.example;meganb@contoso.example";
                    Field<ComboBox>(dialog, "cboExportFormat").SelectedItem = ".csv";
                    Field<CheckBox>(dialog, "chkZip").Checked = false;
                    typeof(FrmE_Mail).GetMethod("cmdSend_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                }
            });

            Assert.Contains("RCPT TO:<alexw@contoso.example>", smtp.Commands);
            Assert.Contains("RCPT TO:<meganb@contoso.example>", smtp.Commands);
            Assert.Contains("Subject: Mailbox Statistics", smtp.Message);
            string csv = smtp.Attachment("Mailbox Statistics_");
            Assert.Contains("Alex Wilber", csv);
            Assert.Contains("Megan Bowen", csv);
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Export")));
        }
    }
}
