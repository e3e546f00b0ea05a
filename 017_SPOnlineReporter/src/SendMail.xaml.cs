/*
 * Collects mail settings for a report table and hands the export and sending to
 * EmailFile.ExporttoLocal. The constructor keeps the table, report name, scope and site URL, puts
 * the report name in txtSmtp and, when GetSMTPServerSettingsFromXML succeeds, prefills login with
 * the stored server and txtContent with the stored address. Send_Click checks the required fields
 * through Validatefields, works out the evaluation limit flag, passes the form values to the
 * export and closes the window only when that call reports success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Net.Mail;
using ZalvaVik;
using Microsoft.SharePoint.Client;

namespace SPOnlineReporter
{
    /// <summary>
    ///  This is used to Email the Report
    /// </summary>
    public partial class SendMail : Window
    {
        #region private variables

        /// <summary>
        /// Records passed on unchanged to the export when Send is clicked.
        /// </summary>
        private DataTable recordsTable = new DataTable();
        /// <summary>
        /// Report name, scope and site URL are kept only to be passed to ExporttoLocal along with
        /// the records.
        /// </summary>
        private string reportName = string.Empty;
        private string scope = string.Empty;
        private string siteUrl = string.Empty;

        #endregion private variables

        #region primary methods

        /// <summary>
        /// Method which displays the Send Mail form
        /// </summary>
        public SendMail(DataTable recordsTable, string reportName, string scope, string siteUrl)
        {
            InitializeComponent();
            this.recordsTable = recordsTable;
            this.reportName = reportName;
            this.txtSmtp.Text = reportName;

            string smtpServer = "";
            string smtpAddress = "";
            string smtpPort = "";
            this.scope = scope;
            this.siteUrl = siteUrl;
            // The settings are read into the locals by ref; when the call returns false, login and
            // txtContent keep their designer defaults.
            if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref smtpAddress, ref smtpServer, ref smtpPort) == true)
            {
                if (!String.IsNullOrEmpty(smtpServer))
                {
                    login.Text = smtpServer;
                }
                else
                {
                    login.Text = "";
                }
                txtContent.Text = smtpAddress;
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            if (Validatefields())
            {
                // The wait cursor covers the whole export and send and is reset as soon as the
                // call returns.
                Mouse.OverrideCursor = Cursors.Wait;
                EmailFile mailResult = new EmailFile();
                bool isMailGrouped = (bool)chkGrouped.IsChecked;
                // Evaluation type with a non-zero SPEvalLimit shows the message and passes true;
                // evaluation type with a zero limit passes true without a message; any other type
                // with a non-zero limit shows the message but passes false; otherwise false with
                // no message.
                bool limt = false;
                // Added for Evaluation licensing
                if (SPProduct.gFennodexEvalType == SPProduct.FENNODEXEvalType.FennodexEvalTypeEval)
                {
                    limt = true;
                    if (MailSuite.Support.Valuestore.SPEvalLimit != 0)
                    {
                        MessageBox.Show((string.Format("During {0} period, only the first {1} records will be e-mailed", MailSuite.Support.Valuestore.gstrLicenseType, MailSuite.Support.Valuestore.SPEvalLimit)), "Evaluation Limit", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else if (MailSuite.Support.Valuestore.SPEvalLimit != 0)
                {
                    limt = false;
                    MessageBox.Show((string.Format("During {0} period, only the first {1} records will be e-mailed", MailSuite.Support.Valuestore.gstrLicenseType, MailSuite.Support.Valuestore.SPEvalLimit)), "Evaluation Limit", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    limt = false;
                }
                //email the file to selected user
                bool exportStatus = mailResult.ExporttoLocal(this.recordsTable, cmbFileFormat.Text, login.Text.Trim(),
                                                                subj.Text.Trim(), txtSmtp.Text.Trim(), txtPassword.Text.Trim(), cmbFileFormat.Text, txtContent.Text.Trim(),
                                                                    isMailGrouped, this.reportName, this.siteUrl, this.scope, limt, false);                                                             
                Mouse.OverrideCursor = null;
                // On failure the window stays open with its fields intact so the user can correct
                // them and send again.
                if (exportStatus)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Validates the form fields.If it is not specified gives a message box
        /// Summary:
        ///     true,If all the valid;otherwise, false
        /// </summary>
        bool Validatefields()
        {
            // Fields are checked in a fixed order, SMTP address, sender, then recipient, and only
            // the first empty one is reported; whitespace-only text counts as empty.
            bool isValid = true;
            try
            {

                if (txtContent.Text.Trim() == "")
                {
                    MessageBox.Show("SMTP Address cannot be empty", "Send Mail", MessageBoxButton.OK, MessageBoxImage.Warning);
                    isValid = false;
                }
                else if (login.Text.Trim() == "")
                {
                    MessageBox.Show("From Recipient field cannot be empty", "Send Mail", MessageBoxButton.OK, MessageBoxImage.Warning);
                    isValid = false;
                }
                else if (subj.Text.Trim() == "")
                {
                    MessageBox.Show("To recipient field cannot be empty", "Send Mail", MessageBoxButton.OK, MessageBoxImage.Warning);
                    isValid = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("sendmail", "validate()", ex.Message);
            }
            return isValid;
        }


        /// <summary>
        /// Cancel handler
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtSmtp_TextChanged(object sender, RoutedEventArgs e)
        {

        }
        #endregion Menu and Control Events
    }
}
