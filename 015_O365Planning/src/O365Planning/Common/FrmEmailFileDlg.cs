/*
 * Shows a fixed-size dialog that collects the SMTP server, sender, recipients, subject, body,
 * attachment format and a compress choice, then passes a report DataTable to
 * ReportExport.ReportEmailer to be mailed. On Load, the stored SMTP settings are read into the
 * fields. On Send, three required fields are checked in order, CheckEval refreshes the licence
 * state in the shared Valuestore globals, and the resulting evaluation flag goes to the emailer
 * with the field values. CheckEval and getLogFOlder also work on their own: one writes licence
 * type, customer, expiry and per-module limits into Valuestore, and the other resolves the log
 * folder from settings.xml.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using ZalvaVik;

#endregion

namespace O365Planning.Common
{
    /// <summary>
    /// Modal-style dialog that owns the report data it was given and closes itself only after the
    /// emailer reports success; validation, sending and licence checks all run on the UI thread.
    /// </summary>
    public class FrmEmailFileDlg : Form
    {
        #region Constructor
        /// <summary>
        /// The header dictionary and the optional ManagerReport string are not used here. They are
        /// only stored and forwarded to the emailer when Send is pressed.
        /// </summary>
        public FrmEmailFileDlg(DataTable recordsTable, string reportHeader, 
            Dictionary<string, string> Header, string ManagerReport = "")
        {
            // This must run before the lines below, because every control is null until it is
            // created here. The format items are also added here, which makes SelectedIndex 0
            // (".html") valid.
            InitializeComponent();
            reportTable = recordsTable;
            reportTitle = reportHeader;
            formatComboBox.SelectedIndex = 0;
            // The subject starts out as the report header, so an untouched dialog mails with that
            // title as subject.
            subjectTextBox.Text = reportHeader;
            UserReport = ManagerReport;
            reportHeaders = Header;
        }
        #endregion
        #region Controls

        /// <summary>
        /// Container that owns imageList and toolTip, which are created with it in
        /// InitializeComponent; Dispose releases them through it.
        /// </summary>
        private IContainer components;
        internal Button sendButton;
        private Label toLabel;
        internal Label attachmentLabel;
        internal ComboBox formatComboBox;
        internal GroupBox separatorLine;
        internal ImageList imageList;
        internal PictureBox logoPictureBox;
        internal Label infoLabel;
        internal RichTextBox emailBodyTextBox;
        internal ToolStripMenuItem toolsMenuItem;
        internal ToolStripMenuItem checkNamesMenuItem;
        internal MenuStrip menuStrip;
        internal TextBox smtpServerTextBox;
        internal RichTextBox toAddressTextBox;
        internal TextBox fromAddressTextBox;
        internal TextBox subjectTextBox;
        internal Label fromLabel;
        internal Label subjectLabel;
        internal Label serverLabel;
        internal RichTextBox footerTextBox;
        internal ToolTip toolTip;
        internal Panel headerPanel;
        internal CheckBox compressCheckBox;

        /// <summary>
        /// The empty default table is replaced by the constructor argument. This is the same
        /// DataTable reference the caller passed, so changes the caller makes before Send are what
        /// gets exported.
        /// </summary>
        private DataTable reportTable = new DataTable();
        private string reportTitle = string.Empty;
        private Dictionary<string, string> reportHeaders = new Dictionary<string, string>();
        /// <summary>
        /// Used as the source name in every error log entry this form writes.
        /// </summary>
        private readonly string formName = "FrmEmailFileDlg";
        /// <summary>
        /// Public so a caller can set it after construction; it is passed unchanged as the last
        /// argument of the export call.
        /// </summary>
        public string UserReport = string.Empty;
        #endregion

        #region Other Function

        /// <summary>
        /// Returns false at the first empty required field and shows a balloon on that field.
        /// Subject and body are not checked, so they may be sent empty.
        /// </summary>
        private bool ValidateSendMail()
        {
            // The check order is SMTP server, then From, then To. With all three empty, only the
            // server balloon appears.
            if (string.IsNullOrEmpty(smtpServerTextBox.Text))
            {
                ShowBalloon("Enter SMTP server name.", smtpServerTextBox, "Office 365 Suite", ToolTipIcon.Info);
                ShowBalloon("Enter SMTP server name.", smtpServerTextBox, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            if (string.IsNullOrEmpty(fromAddressTextBox.Text))
            {
                ShowBalloon("Enter a value for From address.", fromAddressTextBox, "Office 365 Suite", ToolTipIcon.Info);
                ShowBalloon("Enter a value for From address.", fromAddressTextBox, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            if (string.IsNullOrEmpty(toAddressTextBox.Text))
            {
                ShowBalloon("Enter a value for To address.", toAddressTextBox, "Office 365 Suite", ToolTipIcon.Info);
                ShowBalloon("Enter a value for To address.", toAddressTextBox, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reuses the single shared ToolTip, so each call replaces the title and icon left by the
        /// previous balloon.
        /// </summary>
        private void ShowBalloon(string s, IWin32Window control, string titile = "", ToolTipIcon ico = ToolTipIcon.None)
        {
            toolTip.ToolTipTitle = titile;
            toolTip.ToolTipIcon = ico;
            toolTip.ShowAlways = false;
            toolTip.BackColor = Color.AliceBlue;
            // Shows the balloon anchored to the given control. ShowAlways false means it is not
            // shown while the form is inactive.
            toolTip.Show(s, control);
        }

        /// <summary>
        /// Handles the Click event of the cmdSend control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void cmdSend_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless validation passes. The wait cursor brackets the whole send,
            // and SendMail catches its own exceptions, so the cursor is reset afterwards.
            if (ValidateSendMail())
            {
                Cursor = Cursors.WaitCursor;
                SendMail(reportTable);
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sends the mail.
        /// </summary>
        /// <param name="recordsTable">The records to export.</param>
        private void SendMail(DataTable recordsTable)
        {
            // Every failure, including one from the licence check or the emailer, is logged and
            // swallowed. The dialog then stays open with the user's input intact.
            try
            {
                ReportExport.ReportEmailer dlgUtil = new ReportExport.ReportEmailer();

                // The checkbox is checked by default in the designer, so attachments are
                // compressed unless the user clears it.
                bool blnZipToAttach = compressCheckBox.Checked;
                bool blnEvaluation = false;
                // CheckEval is called only for its side effect on the Valuestore globals; its
                // return value is ignored. The module name picks which per-module limit it
                // refreshes: "Migration Planning" for that module, otherwise "Exchange Reports".
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Office 365 Migration Planning")
                {
                    CheckEval(false, "Migration Planning", "1.2");
                }
                else
                {
                    CheckEval(false, "Exchange Reports", "6.3");
                }
                // The evaluation flag is true only for the CE_EvaLimit type just set by CheckEval;
                // every other type, expired or not, sends false.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.CE_EvaLimit)
                {
                    blnEvaluation = true;
                }
                else
                {
                    blnEvaluation = false;
                }
                // formatComboBox.Text is passed in two argument positions. A true return means the
                // report was exported and mailed, and only then does the dialog close.
                if (dlgUtil.ExporttoLocal(recordsTable, formatComboBox.Text, fromAddressTextBox.Text, toAddressTextBox.Text, subjectTextBox.Text, emailBodyTextBox.Text, formatComboBox.Text, smtpServerTextBox.Text, blnZipToAttach, reportTitle, blnEvaluation, reportHeaders, UserReport))
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(formName, "sendmail", ex.Message);
            }
        }
        /// <summary>
        /// Fills the From and server fields from the stored SMTP settings. The format box is also
        /// reset to its first entry on every call, overriding any earlier choice.
        /// </summary>
        private void LoadMailSettings()
        {
            try
            {
                string In_ServerName = "";
                string In_UserName = "";
                string In_Password = "";
                // The call fills the three ref strings. When it returns false, the text boxes keep
                // whatever they already held.
                if (MailSuite.Support.Common.GetSMTPServerSettingsFromXML("", ref In_UserName, ref In_ServerName, ref In_Password))
                {
                    // An empty stored value clears the From field instead of leaving earlier text
                    // in it.
                    if (!string.IsNullOrEmpty(In_ServerName))
                    {
                        fromAddressTextBox.Text = In_ServerName;
                    }
                    else
                    {
                        fromAddressTextBox.Text = "";
                    }
                    smtpServerTextBox.Text = In_UserName;
                }
                if (formatComboBox.Items.Count > 0)
                {
                    formatComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the handler's name rather than this method's name.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(formName, "FrmE_Mail_Activated", ex.Message);
            }
        }

        /// <summary>
        /// Wired to the form's Load event in InitializeComponent, so despite its name it runs once
        /// when the dialog first loads, not on every activation.
        /// </summary>
        private void FrmE_Mail_Activated(object sender, EventArgs e)
        {
            LoadMailSettings();
        }

        /// <summary>
        /// Builds a licence object for the product path, then either registers the product or
        /// queries its evaluation state, and copies the results into Valuestore globals. It returns
        /// false when the evaluation has expired, when the type is CE_EvaPeriod, or on any
        /// exception; otherwise it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // when called from Main module startup with flag field, this function tries to register the product
            // and returns the current evaluation mode, if called normally, then this function checks whether
            // the evaluation period expired or not

            Vss_LicEvaluation VssEval = new Vss_LicEvaluation();
            // Product data path under the machine-wide CommonApplicationData folder. It is the
            // same base as the Config folder that getLogFOlder builds.
            string strVssProductAppPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\{"Pelvera"}\{"Pelvera Office 365 Management Suite"}\{"6x"}";
            short am;
            short an;
            bool blnResult = true;
            try
            {
                // use Pelvera Licensing library to register this product
                if (VssEval != null)
                {
                    // Resolving the log folder may create directories as a side effect, and it can
                    // return an empty string, giving a log path that starts with "\Log\".
                    var LogFOlder = getLogFOlder();
                    VssEval.SetAppPath(strVssProductAppPath);
                    VssEval.ProductLongName = "Pelvera Office 365 Management Suite";
                    VssEval.ProductShortName = "Office 365 Suite";
                    VssEval.ProductVersion = "6.3";

                    VssEval.ModuleName = strModuleName;
                    VssEval.ModuleVersion = strModuleVersion;

                    VssEval.ProductLogFilePath = $"{LogFOlder}\\Log\\{"Pelvera Office 365 Management Suite ErrorLog.txt"}";
                    VssEval.SetCopyrightString($"Copyright © {"2015-2021"} {"Pelvera Software Systems Private Limited"}. All Rights Reserved.");
                    bool blnDisplay = false;
                    // blnDisplay is passed by reference; its value after the call is not read.
                    VssEval.SetProductTitle("Pelvera Office 365 Management Suite", ref blnDisplay);

                    // Registration only changes the global evaluation type when the result is
                    // non-zero, so a zero result keeps whatever type was set before.
                    if (blnRegisterProduct)
                    {
                        am = (short)VssEval.RegisterProduct();
                        if (am != 0)
                        {
                            MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)am;
                        }
                    }
                    else
                    {
                        // The normal path always overwrites the global evaluation type with the
                        // result for the fixed product short name and version, passing 1 as the
                        // third argument.
                        an = Convert.ToInt16(1);
                        MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)VssEval.Evaluation("Office 365 Suite", "6.3", an);
                    }

                    // Read license type , customer name and check if expired
                    try
                    {
                        // Only the block matching strModuleName runs, and other names leave every
                        // limit untouched. In a block, any missing key or non-numeric value sets
                        // all of that block's limits to 0. For example, with "mailboxes"="50" and
                        // no "subfolders", the Export mailbox limit is first set to 50 and then
                        // reset to 0 with the other two.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(VssEval.LicenseLimit["records"]);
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
                                MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(VssEval.LicenseLimit["records"]);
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
                                MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(VssEval.LicenseLimit["records"]);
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
                                MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(VssEval.LicenseLimit["records"]);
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
                                MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(VssEval.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(VssEval.LicenseLimit["public folders"]);
                                MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(VssEval.LicenseLimit["subfolders"]);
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
                                MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(VssEval.LicenseLimit["mailboxes"]);
                                MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(VssEval.LicenseLimit["admin roles"]);
                                MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(VssEval.LicenseLimit["groups"]);
                                MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(VssEval.LicenseLimit["records"]);
                                MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(VssEval.LicenseLimit["user accounts"]);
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
                                MailSuite.Support.Valuestore.MigrationPlanningRecordsLimit = int.Parse(VssEval.LicenseLimit["records"]);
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

                    // These are copied for every mode, including registration, before the mode
                    // switch below reads them.
                    MailSuite.Support.Valuestore.gstrLicenseType = VssEval.LicenseType;
                    MailSuite.Support.Valuestore.gstrLicenseDisplayName = VssEval.LicenseDisplayName;
                    MailSuite.Support.Valuestore.gstrLicenseDescription = VssEval.LicenseDescription;
                    MailSuite.Support.Valuestore.gstrCustomerName = VssEval.CustomerName;
                    MailSuite.Support.Valuestore.gblnEvalExpired = VssEval.IsEvalPeriodExpired;

                    // Expiry alone makes the result false, whatever the evaluation type.
                    if (MailSuite.Support.Valuestore.gblnEvalExpired)
                    {
                        blnResult = false;
                    }

                    // depending on evaluation mode, take appropriate step
                    switch (MailSuite.Support.Valuestore.gVssEvalType)
                    {
                        // Period-type evaluation is treated as expired: the flag is forced on and
                        // the result is false even if the licence object reported not expired.
                        case MailSuite.Support.Valuestore.VSSEvalType.CE_EvaPeriod:
                            {
                                MailSuite.Support.Valuestore.giMaxEvalDays = VssEval.GetTotalPeriod();
                                MailSuite.Support.Valuestore.gblnEvalExpired = true;
                                blnResult = false;
                                break;
                            }

                        // A limit-type evaluation builds its message from the total period. A
                        // period of 30 gives text that starts "This is a 30-day evaluation
                        // version". The expiry message is the same text plus a trailing space.
                        case MailSuite.Support.Valuestore.VSSEvalType.CE_EvaLimit:
                            {
                                MailSuite.Support.Valuestore.giMaxEvalDays = VssEval.GetTotalPeriod();
                                // The current evaluation day is read only while the evaluation is
                                // still running; after expiry the previous global value is kept.
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired) 
                                {
                                    MailSuite.Support.Valuestore.giNthEvalDay = VssEval.GetNthDay();
                                }
                                MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                                break;
                            }

                        case MailSuite.Support.Valuestore.VSSEvalType.CE_FullPeroid:
                            {
                                MailSuite.Support.Valuestore.giMaxEvalDays = VssEval.GetTotalPeriod();
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired) 
                                {
                                    MailSuite.Support.Valuestore.giNthEvalDay = VssEval.GetNthDay();
                                }
                                break;
                            }
                        // The corporate flag is only ever set to true here and is never cleared in
                        // this method.
                        case MailSuite.Support.Valuestore.VSSEvalType.CE_Corporate:
                            {
                                MailSuite.Support.Valuestore.GB_IsCorporate = true;
                                break;
                            }
                        case MailSuite.Support.Valuestore.VSSEvalType.CE_FullMode:
                            {
                                MailSuite.Support.Valuestore.GB_FullVersion = true;
                                break;
                            }
                    }
                    VssEval = null;
                    // This runs after the switch and decides the full-version flag: it is true for
                    // Corporate, NFR1, FullPeroid and FullMode, and false for every other type. A
                    // false set here replaces any earlier value.
                    if ((MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.CE_Corporate || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.CE_NFR1 || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.CE_FullPeroid || MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.CE_FullMode))
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                // Globals already written before the exception keep their new values; only the
                // return value signals the failure.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                if (VssEval != null)
                {
                    VssEval = null;
                }
                return false;
            }
            return blnResult;
        }
        /// <summary>
        /// Returns the folder that holds the product log, creating it if needed, and returns an
        /// empty string when it cannot be resolved. The Config folder is also created as a side
        /// effect.
        /// </summary>
        public static string getLogFOlder()
        {
            var LogFOlder = string.Empty;
            try
            {
                string strVssProdConfigPath = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\{"Pelvera"}\{"Pelvera Office 365 Management Suite"}\{"6x"}\{"Config"}";
                // check config path exists
                if (!Directory.Exists(strVssProdConfigPath))
                {
                    Directory.CreateDirectory(strVssProdConfigPath);
                }

                string strSettingsFilename = $@"{strVssProdConfigPath}\settings.xml";
                // With no settings.xml, the log folder defaults to a product folder under the
                // shared CommonDocuments folder.
                if (!File.Exists(strSettingsFilename))
                {
                    LogFOlder = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments)}\{"Pelvera Office 365 Management Suite"}";
                }
                else
                {
                    // Every AppdataFolder element is visited and the last one with a Location
                    // child wins. With no such element, the result stays empty.
                    foreach (XElement appdataFolder in XDocument.Load(strSettingsFilename).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // A missing Location child makes Element return null, so reading Value
                            // throws. That is logged and the earlier value is kept.
                            LogFOlder = appdataFolder.Element("Location").Value;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }

                    }
                }
                // An empty result makes CreateDirectory throw; the outer catch logs it and the
                // empty string is still returned.
                if (!Directory.Exists(LogFOlder))
                {
                    Directory.CreateDirectory(LogFOlder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return LogFOlder;
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Releases the container-owned components (image list and tooltip) before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control and sets its layout inside suspended layout so the placement is
        /// applied once at the end. It also adds the three attachment formats, defaults compression
        /// to checked, wires Send to cmdSend_Click and Load to FrmE_Mail_Activated, and keeps the
        /// menu strip hidden with its check-names item unwired.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmEmailFileDlg));
            this.sendButton = new Button();
            this.toLabel = new Label();
            this.attachmentLabel = new Label();
            this.formatComboBox = new ComboBox();
            this.separatorLine = new GroupBox();
            this.imageList = new ImageList(this.components);
            this.logoPictureBox = new PictureBox();
            this.infoLabel = new Label();
            this.emailBodyTextBox = new RichTextBox();
            this.toolsMenuItem = new ToolStripMenuItem();
            this.checkNamesMenuItem = new ToolStripMenuItem();
            this.menuStrip = new MenuStrip();
            this.smtpServerTextBox = new TextBox();
            this.toAddressTextBox = new RichTextBox();
            this.fromAddressTextBox = new TextBox();
            this.subjectTextBox = new TextBox();
            this.fromLabel = new Label();
            this.subjectLabel = new Label();
            this.serverLabel = new Label();
            this.footerTextBox = new RichTextBox();
            this.toolTip = new ToolTip(this.components);
            this.headerPanel = new Panel();
            this.compressCheckBox = new CheckBox();
            ((ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.menuStrip.SuspendLayout();
            this.headerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // sendButton
            // 
            this.sendButton.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.sendButton.Image = ((Image)(resources.GetObject("cmdSend.Image")));
            this.sendButton.Location = new Point(12, 83);
            this.sendButton.Name = "cmdSend";
            this.sendButton.Size = new Size(48, 82);
            this.sendButton.TabIndex = 63;
            this.sendButton.Text = "\r\n\r\n\r\n&Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new EventHandler(this.cmdSend_Click);
            // 
            // toLabel
            // 
            this.toLabel.AutoSize = true;
            this.toLabel.Location = new Point(94, 120);
            this.toLabel.Name = "label2";
            this.toLabel.Size = new Size(23, 13);
            this.toLabel.TabIndex = 62;
            this.toLabel.Text = "&To:";
            // 
            // attachmentLabel
            // 
            this.attachmentLabel.AutoSize = true;
            this.attachmentLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.attachmentLabel.Location = new Point(18, 180);
            this.attachmentLabel.Name = "AttachmentLabel";
            this.attachmentLabel.Size = new Size(104, 13);
            this.attachmentLabel.TabIndex = 57;
            this.attachmentLabel.Text = "Attachment Format:";
            // 
            // formatComboBox
            // 
            this.formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.formatComboBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.formatComboBox.FormattingEnabled = true;
            this.formatComboBox.Items.AddRange(new object[] {
            ".html",
            ".xlsx",
            ".csv"});
            this.formatComboBox.Location = new Point(128, 177);
            this.formatComboBox.Name = "cboExportFormat";
            this.formatComboBox.Size = new Size(80, 21);
            this.formatComboBox.TabIndex = 58;
            // 
            // separatorLine
            // 
            this.separatorLine.Dock = DockStyle.Top;
            this.separatorLine.Location = new Point(0, 0);
            this.separatorLine.Name = "Sep1";
            this.separatorLine.Size = new Size(539, 2);
            this.separatorLine.TabIndex = 48;
            this.separatorLine.TabStop = false;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
            this.imageList.TransparentColor = Color.Transparent;
            this.imageList.Images.SetKeyName(0, "UtilityText.ico");
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.BackColor = Color.Transparent;
            this.logoPictureBox.Image = ((Image)(resources.GetObject("PictureBox2.Image")));
            this.logoPictureBox.Location = new Point(12, 3);
            this.logoPictureBox.Name = "PictureBox2";
            this.logoPictureBox.Size = new Size(48, 48);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.logoPictureBox.TabIndex = 25;
            this.logoPictureBox.TabStop = false;
            // 
            // infoLabel
            // 
            this.infoLabel.BackColor = Color.Transparent;
            this.infoLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.infoLabel.Location = new Point(77, 9);
            this.infoLabel.Name = "Label1";
            this.infoLabel.Size = new Size(450, 40);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = "Specify SMTP Server name, From Address, To address, Subject, Body of the e-mail message, attachment format and option to attach the report as zip file format.";
            // 
            // emailBodyTextBox
            // 
            this.emailBodyTextBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.emailBodyTextBox.Location = new Point(5, 203);
            this.emailBodyTextBox.Name = "txtEmailBodyText";
            this.emailBodyTextBox.Size = new Size(527, 141);
            this.emailBodyTextBox.TabIndex = 60;
            this.emailBodyTextBox.Text = "";
            // 
            // toolsMenuItem
            // 
            this.toolsMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.checkNamesMenuItem});
            this.toolsMenuItem.Name = "ToolsToolStripMenuItem";
            this.toolsMenuItem.Size = new Size(47, 20);
            this.toolsMenuItem.Text = "Tools";
            // 
            // checkNamesMenuItem
            // 
            this.checkNamesMenuItem.Name = "CheckNamesToolStripMenuItem";
            this.checkNamesMenuItem.ShortcutKeys = Keys.Control | Keys.K;
            this.checkNamesMenuItem.Size = new Size(188, 22);
            this.checkNamesMenuItem.Text = "Check Names";
            // 
            // menuStrip
            // 
            this.menuStrip.Dock = DockStyle.None;
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
            this.toolsMenuItem});
            this.menuStrip.Location = new Point(202, 399);
            this.menuStrip.Name = "MenuStrip1";
            this.menuStrip.Size = new Size(55, 24);
            this.menuStrip.TabIndex = 61;
            this.menuStrip.Text = "MenuStrip1";
            this.menuStrip.Visible = false;
            // 
            // smtpServerTextBox
            // 
            this.smtpServerTextBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.smtpServerTextBox.Location = new Point(128, 61);
            this.smtpServerTextBox.Name = "txtSMTPServerName";
            this.smtpServerTextBox.Size = new Size(407, 21);
            this.smtpServerTextBox.TabIndex = 51;
            // 
            // toAddressTextBox
            // 
            this.toAddressTextBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.toAddressTextBox.Location = new Point(128, 117);
            this.toAddressTextBox.Name = "txtToAddress";
            this.toAddressTextBox.Size = new Size(407, 22);
            this.toAddressTextBox.TabIndex = 54;
            this.toAddressTextBox.Text = "";
            // 
            // fromAddressTextBox
            // 
            this.fromAddressTextBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.fromAddressTextBox.Location = new Point(128, 88);
            this.fromAddressTextBox.Name = "txtFromAddress";
            this.fromAddressTextBox.Size = new Size(407, 21);
            this.fromAddressTextBox.TabIndex = 53;
            // 
            // subjectTextBox
            // 
            this.subjectTextBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.subjectTextBox.Location = new Point(128, 149);
            this.subjectTextBox.Name = "txtEmailSubject";
            this.subjectTextBox.Size = new Size(407, 21);
            this.subjectTextBox.TabIndex = 56;
            // 
            // fromLabel
            // 
            this.fromLabel.AutoSize = true;
            this.fromLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.fromLabel.ImageAlign = ContentAlignment.MiddleLeft;
            this.fromLabel.Location = new Point(75, 91);
            this.fromLabel.Name = "FromLabel";
            this.fromLabel.Size = new Size(47, 13);
            this.fromLabel.TabIndex = 52;
            this.fromLabel.Text = "    &From:";
            this.fromLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // subjectLabel
            // 
            this.subjectLabel.AutoSize = true;
            this.subjectLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.subjectLabel.Location = new Point(75, 152);
            this.subjectLabel.Name = "SubjectLabel";
            this.subjectLabel.Size = new Size(47, 13);
            this.subjectLabel.TabIndex = 55;
            this.subjectLabel.Text = "S&ubject:";
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.serverLabel.Location = new Point(50, 64);
            this.serverLabel.Name = "ServerLabel";
            this.serverLabel.Size = new Size(72, 13);
            this.serverLabel.TabIndex = 50;
            this.serverLabel.Text = "S&MTP Server:";
            // 
            // footerTextBox
            // 
            this.footerTextBox.Location = new Point(769, 608);
            this.footerTextBox.Name = "RichTextBox1";
            this.footerTextBox.Size = new Size(563, 25);
            this.footerTextBox.TabIndex = 49;
            this.footerTextBox.Text = "";
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = SystemColors.Window;
            this.headerPanel.BackgroundImageLayout = ImageLayout.Stretch;
            this.headerPanel.Controls.Add(this.logoPictureBox);
            this.headerPanel.Controls.Add(this.infoLabel);
            this.headerPanel.Location = new Point(0, 1);
            this.headerPanel.Name = "Panel1";
            this.headerPanel.Size = new Size(539, 56);
            this.headerPanel.TabIndex = 47;
            // 
            // compressCheckBox
            // 
            this.compressCheckBox.AutoSize = true;
            this.compressCheckBox.Checked = true;
            this.compressCheckBox.CheckState = CheckState.Checked;
            this.compressCheckBox.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.compressCheckBox.Location = new Point(214, 180);
            this.compressCheckBox.Name = "chkZip";
            this.compressCheckBox.Size = new Size(150, 17);
            this.compressCheckBox.TabIndex = 59;
            this.compressCheckBox.Text = "&Compress the attachment";
            this.compressCheckBox.UseVisualStyleBackColor = true;
            // 
            // FrmEmailFileDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(539, 347);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.toLabel);
            this.Controls.Add(this.attachmentLabel);
            this.Controls.Add(this.formatComboBox);
            this.Controls.Add(this.separatorLine);
            this.Controls.Add(this.emailBodyTextBox);
            this.Controls.Add(this.smtpServerTextBox);
            this.Controls.Add(this.toAddressTextBox);
            this.Controls.Add(this.fromAddressTextBox);
            this.Controls.Add(this.subjectTextBox);
            this.Controls.Add(this.fromLabel);
            this.Controls.Add(this.subjectLabel);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.footerTextBox);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.compressCheckBox);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmEmailFileDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "E-Mail Report";
            this.Load += new EventHandler(this.FrmE_Mail_Activated);
            ((ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
