/*
 * Collects SMTP server, sender, recipients, subject, body and attachment format, then hands a
 * report's data table to an export-and-mail routine. The constructor stores the table and report
 * header in fields and seeds the subject, and the Load handler fills the server and From boxes
 * from stored SMTP settings. Send validates the three required boxes, then SendMail calls
 * CheckEval, which writes license results into the shared static state in
 * MailSuite.Support.Valuestore. SendMail reads the evaluation type back from that state and passes
 * it with the form's values to ExchgEmailFile.ExporttoLocal. getLogFOlder resolves the folder
 * CheckEval uses for its log file path.
 */
using System;
using System.Windows.Forms;
namespace IxneVio
{
    public partial class FrmE_Mail : System.Windows.Forms.Form
    {
        /// <summary>
        /// ManagerReport defaults to an empty string and is kept in UserReport, which SendMail
        /// passes as the last argument of ExporttoLocal.
        /// </summary>
        public FrmE_Mail(System.Data.DataTable recordsTable, string reportHeader, string ManagerReport = "")
        {
            // Must run first, because the lines below touch controls that InitializeComponent
            // creates; before it runs cboExportFormat and txtEmailSubject are null.
            InitializeComponent();
            // Only the reference is stored, so SendMail later exports this same table instance,
            // including any rows the caller changes in the meantime.
            collectionTable = recordsTable;
            UIReportHeader = reportHeader;
            // Index 0 is ".html", the first of the three items the designer adds, so a new form
            // always starts on that format.
            cboExportFormat.SelectedIndex = 0;
            txtEmailSubject.Text = reportHeader;
            UserReport = ManagerReport;
        }
        // <summary>
        // Validates user input before sending E-mail.
        // </summary>

        private bool ValidateInputs()
        {
            // IsNullOrEmpty treats a value of only spaces as filled in, so such text passes this
            // check.
            if (string.IsNullOrEmpty(txtSMTPServerName.Text))
            {
                ShowBaloonTooltip("Enter SMTP server name.", txtSMTPServerName, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                ShowBaloonTooltip("Enter SMTP server name.", txtSMTPServerName, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                // Checks stop at the first empty box in the order server, From, To, so only one
                // tip is shown per click.
                return false;
            }

            if (string.IsNullOrEmpty(txtFromAddress.Text))
            {
                ShowBaloonTooltip("Enter a value for From address.", txtFromAddress, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                ShowBaloonTooltip("Enter a value for From address.", txtFromAddress, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                return false;
            }

            // The To box is a RichTextBox; its raw text is only tested for being non-empty here,
            // with no check of the addresses themselves.
            if (string.IsNullOrEmpty(txtToAddress.Text))
            {
                ShowBaloonTooltip("Enter a value for To address.", txtToAddress, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                ShowBaloonTooltip("Enter a value for To address.", txtToAddress, "Office 365 Suite", System.Windows.Forms.ToolTipIcon.Info);
                return false;
            }

            // Subject and body are not checked, so either may be empty when true is returned.
            return true;
        }

        // <summary>
        // Display tool top in the control.
        // </summary>
        private void ShowBaloonTooltip(string TipString, System.Windows.Forms.IWin32Window Parent, string TipCaption = "", ToolTipIcon Tipicon = ToolTipIcon.None)
        {
            // ToolTip1 is one shared component, so title and icon set here stay in effect until
            // the next call resets them.
            ToolTip1.ToolTipTitle = TipCaption;
            ToolTip1.ToolTipIcon = Tipicon;
            ToolTip1.ShowAlways = false;
            ToolTip1.BackColor = System.Drawing.Color.AliceBlue;
            // Parent is the control the tip is anchored to; text boxes can be passed because every
            // control implements IWin32Window.
            ToolTip1.Show(TipString, Parent);
        }

        private void cmdSend_Click(object sender, EventArgs e)
        {
            // On failed validation the only feedback is the tooltip; no send is attempted.
            if (ValidateInputs())
            {
                // SendMail catches its own exceptions, so the cursor reset on the next lines is
                // reached after a failed send too.
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                SendMail(collectionTable);
                Cursor = System.Windows.Forms.Cursors.Default;
            }

        }

        // <summary>
        // Mail the report in local disk as a zip file .
        // </summary>
        private void SendMail(System.Data.DataTable dbTable)
        {
            try
            {
                ExchgEmailFile ExchgMlFle = new ExchgEmailFile();
                // The box is checked by default in the designer, so attachments are compressed
                // unless the user clears it.
                bool blnCompressed = chkZip.Checked;
                bool blnEval = false;

                // The module name passed decides which limit fields CheckEval fills; every current
                // module other than the migration planning one is reported as the Exchange reports
                // module.
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Office 365 Migration Planning")
                    CheckEval(false, "Migration Planning", "1.2");
                else
                    CheckEval(false, "Exchange Reports", "6.3");

                // Only the Eval type marks the export as an evaluation; Corp, Registered,
                // Government and the other types all give false.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Eval)
                    blnEval = true;
                else
                    blnEval = false;

                // The selected format is passed both as the second and as the seventh argument;
                // only a true result closes the form, so a false result leaves it open for another
                // try.
                if (ExchgMlFle.ExporttoLocal(dbTable, cboExportFormat.Text, txtFromAddress.Text, txtToAddress.Text, txtEmailSubject.Text, txtEmailBodyText.Text, cboExportFormat.Text, txtSMTPServerName.Text, blnCompressed, UIReportHeader, blnEval, null, UserReport) == true)
                    Close();
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged, under the "frmE-Mail" module name; no
                // message is shown, so the form simply stays open.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "sendmail", ex.Message.ToString());
            }
        }

        // <summary>
        // Read SMTP server settings from the config file and displays In UI.
        // </summary>
        private void FrmE_Mail_Activated()
        {
            try
            {
                // readsmtp setting from the confg file

                string ReplyTo = string.Empty;
                // The three strings start empty, so if the settings call fails before filling them
                // they stay empty.
                string SMTPserver = string.Empty;
                string port = string.Empty;

                // The values are only applied to the boxes when the call returns true; otherwise
                // whatever the boxes already hold is kept.
                bool blnSMTP = MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref SMTPserver, ref ReplyTo, ref port);
                if (blnSMTP == true)
                {
                    // An empty reply-to value clears the From box, replacing anything typed there
                    // before.
                    if (string.IsNullOrEmpty(ReplyTo) == false)
                        txtFromAddress.Text = ReplyTo;
                    else
                        txtFromAddress.Text = string.Empty;

                    // The server name is written even when it came back empty.
                    txtSMTPServerName.Text = SMTPserver;
                }

                // The count guard avoids an out-of-range error if the list were empty; with the
                // three designer items it reselects the first format.
                if (cboExportFormat.Items.Count > 0)
                    cboExportFormat.SelectedIndex = 0;
            }

            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FrmE_Mail_Activated", ex.Message.ToString());
            }
        }

        private void FrmE_Mail_Load(object sender, EventArgs e)
        {
            // Runs once when the form loads, not on each activation, despite the method name.
            FrmE_Mail_Activated();
        }

        /// <summary>
        /// Configures the license component, obtains the evaluation type by registration or by
        /// evaluation, parses the record limits for the named module, copies license details into
        /// Valuestore, and sets the version flags. Returns false when the evaluation is expired, on
        /// ProductVersionError, or when any exception reaches the outer catch; otherwise true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // connect eval license component
            var Evallic = new ZalvaVik.Vss_LicEvaluation();

            // Typically "C:\ProgramData\Pelvera\Pelvera Office 365 Management Suite\6x".
            string AppPath = string.Format("{0}\\{1}\\{2}\\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");

            short status;

            short EvalType;

            // Starts true; only the expired flag, the ProductVersionError case or the outer catch
            // turn it false.
            bool blnEvalLicStatus = true;

            try
            {
                if (Evallic != null)
                {
                    // getLogFOlder returns an empty string when it fails, which makes the log path
                    // below start with "\Log\".
                    string logFolderPath = getLogFOlder();

                    // set eval component configuration

                    Evallic.SetAppPath(AppPath);
                    Evallic.ProductLongName = "Pelvera Office 365 Management Suite";
                    Evallic.ProductShortName = "Office 365 Suite";
                    Evallic.ProductVersion = "6.3";
                    Evallic.ModuleName = strModuleName;
                    Evallic.ModuleVersion = strModuleVersion;
                    // For example, a folder of "D:\Data" gives "D:\Data\Log\" followed by the
                    // error log file name.
                    Evallic.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", logFolderPath);
                    Evallic.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");

                    bool blnVSSCheck = false;

                    Evallic.SetProductTitle("Pelvera Office 365 Management Suite", ref blnVSSCheck);

                    // check for evaluation execution status

                    // requesting to check product eval license
                    if (blnRegisterProduct)
                    {
                        // A status of 0 leaves gVssEvalType untouched, so the value from an
                        // earlier call stays in effect.
                        status = (short)Evallic.RegisterProduct();
                        if (status != 0)
                            MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)status;
                    }

                    // requesting to check without product eval license
                    else
                    {
                        EvalType = 1;
                        // On this path gVssEvalType is always overwritten with the component's
                        // result cast to the enum.
                        MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)Evallic.Evaluation("Office 365 Suite", "6.3", EvalType);
                    }

                    // Evalution limit check results

                    try
                    {
                        // Names are matched exactly; a name not listed here sets no limit, leaving
                        // values from earlier calls as they were.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // Any exception from the lookup or from int.Parse sets the limit
                                // to 0 instead of failing the whole check.
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(Evallic.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                            }
                        }

                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(Evallic.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(Evallic.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(Evallic.LicenseLimit["records"]);
                            }

                            catch
                            {
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // The three values share one try, so one bad value sets all three
                                // to 0, including ones already parsed.
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(Evallic.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(Evallic.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(Evallic.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // As with the export limits, one failed lookup or parse zeroes all
                                // five manager limits together.
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(Evallic.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(Evallic.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(Evallic.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(Evallic.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(Evallic.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                        else if (strModuleName == "Migration Planning")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.MigrationPlanningRecordsLimit = int.Parse(Evallic.LicenseLimit["records"]);
                            }
                            catch
                            {
                                MailSuite.Support.Valuestore.MigrationPlanningRecordsLimit = 0;
                            }
                        }
                    }

                    catch
                    {
                    }

                    // These details are copied whatever the evaluation type is.
                    MailSuite.Support.Valuestore.gstrLicenseType = Evallic.LicenseType;
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = Evallic.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = Evallic.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = Evallic.CustomerName;
                    MailSuite.Support.Valuestore.gblnEvalExpired = Evallic.IsEvalPeriodExpired;

                    if (MailSuite.Support.Valuestore.gblnEvalExpired == true)
                        blnEvalLicStatus = false;


                    // Types with no case here, such as Registered, leave the day counts and
                    // message strings unchanged.
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        case MailSuite.Support.Valuestore.VSSEvalType.ProductVersionError:
                            {
                                // Forces the expired flag to true even if the component reported
                                // the period as running, and makes the method return false.
                                MailSuite.Support.Valuestore.giMaxEvalDays = Evallic.GetTotalPeriod();
                                MailSuite.Support.Valuestore.gblnEvalExpired = true;

                                blnEvalLicStatus = false;
                                break;
                            }

                        case MailSuite.Support.Valuestore.VSSEvalType.Eval:
                            {
                                MailSuite.Support.Valuestore.giMaxEvalDays = Evallic.GetTotalPeriod();

                                // The day number is only refreshed while the period runs, so after
                                // expiry the last stored day remains.
                                if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                                    MailSuite.Support.Valuestore.giNthEvalDay = Evallic.GetNthDay();
                                // For example, 30 total days gives "This is a 30-day evaluation
                                // version of Pelvera Office 365 Management Suite."
                                MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                // The expiry message is the evaluation message with one trailing
                                // space.
                                MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";

                                break;
                            }

                        case MailSuite.Support.Valuestore.VSSEvalType.Corp:
                            {
                                MailSuite.Support.Valuestore.giMaxEvalDays = Evallic.GetTotalPeriod();

                                if (MailSuite.Support.Valuestore.gblnEvalExpired == false)
                                {
                                    MailSuite.Support.Valuestore.giNthEvalDay = Evallic.GetNthDay();
                                }

                                break;
                            }

                        case MailSuite.Support.Valuestore.VSSEvalType.Full_Version:
                            {
                                MailSuite.Support.Valuestore.GB_IsCorporate = true;
                                break;
                            }

                        case MailSuite.Support.Valuestore.VSSEvalType.Government:
                            {
                                MailSuite.Support.Valuestore.GB_FullVersion = true;

                                break;
                            }
                    }

                    // Only this local reference is cleared.
                    Evallic = null;

                    // GB_FullVersion is recomputed here from the type, so for Government it ends
                    // true and for Eval or ProductVersionError false, whatever the switch set.
                    if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Full_Version || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Registered || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Corp || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.Government)
                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    else
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                }
            }
            catch (Exception)
            {
                // Exceptions from the limit parsing are swallowed by the inner catches and never
                // reach this handler; any other exception in the setup or calls above does.
                System.Windows.Forms.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                if (Evallic != null)
                    Evallic = null;

                blnEvalLicStatus = false;
            }

            return blnEvalLicStatus;
        }

        // <summary>
        // Returns the folder that holds the application data, creating it when missing.
        // </summary>
        public static string getLogFOlder()
        {
            // Stays empty and is returned as such if anything below throws before it is set.
            string logFolder = string.Empty;

            try
            {
                // The config folder is created as a side effect even though this method only reads
                // from it.
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(configFolder))
                    System.IO.Directory.CreateDirectory(configFolder);

                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                // Without a settings file the log folder falls back to a folder under the shared
                // Documents folder.
                if (!System.IO.File.Exists(settingsFile))
                {
                    logFolder = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited and the last one with a Location
                    // wins; an element lacking Location throws on .Value, which is logged and the
                    // loop goes on.
                    foreach (System.Xml.Linq.XElement appdataFolder in System.Xml.Linq.XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logFolder = appdataFolder.Element("Location").Value;
                        }
                        catch (System.Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }

                // If logFolder is still empty, CreateDirectory throws on the empty path, the catch
                // below logs it and the empty string is returned.
                if (!System.IO.Directory.Exists(logFolder))
                    System.IO.Directory.CreateDirectory(logFolder);
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }

            return logFolder;
        }
    }
}
