/*
 * Collects the SMTP server, sender, recipients, subject, body, attachment format, chart image
 * format and a compress option, then hands them, with a data table and an optional chart, to
 * AnalyticsEmail.ExporttoLocal. The constructor stores the table, title, chart and UserReport.
 * Load lays out the format controls according to blnchart and whether a chart was given, then
 * fills the server and sender from saved settings. Send checks three required fields, runs
 * CheckEval to refresh license state in the shared Valuestore, derives an evaluation flag from it
 * and calls the export. The form closes only when the export reports success, and errors are
 * logged rather than shown.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

using DataVisual = System.Windows.Controls.DataVisualization.Charting;


namespace Mail_Analytics
{
    public partial class FrmAnalyticsEmail : Form
    {
        /// <summary>
        /// The chart passed in by the caller, which may be null; Load uses null to hide the chart
        /// format controls, and sendMail passes it on to ExporttoLocal as given.
        /// </summary>
        private DataVisual.Chart chtMailAnalyticsSummary;
        /// <summary>
        /// InitializeComponent must run first, because the combo boxes and subject box set below
        /// don't exist until it does. ManagerReport defaults to empty and ends up as the last
        /// argument to ExporttoLocal.
        /// </summary>
        public FrmAnalyticsEmail(DataTable recordsTable, DataVisual.Chart SummaryChart, string reportHeader, string ManagerReport="")
        {
            InitializeComponent();
            m_dtRecordedTable = recordsTable;
            m_strReportTitle = reportHeader;
            this.chtMailAnalyticsSummary = SummaryChart;
            // Index 0 selects the first designer item, so the attachment format starts at ".html"
            // and the chart format at ".jpeg". DropDownList style keeps Text equal to one of the
            // listed items.
            cboExportFormat.SelectedIndex = 0;
            cboChartType.SelectedIndex = 0;
            // The report header is the default subject; the user can still edit it before sending.
            txtEmailSubject.Text = reportHeader;
            UserReport = ManagerReport;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this empty table is always
        /// replaced by recordsTable, which may itself be null.
        /// </summary>
        DataTable m_dtRecordedTable = new DataTable();
        private string m_strReportTitle = string.Empty;        
        /// <summary>
        /// Source name written with every error this form logs.
        /// </summary>
        private string m_strFromName = "frmE-Mail";
        
        
        private void cmdSend_Click(object sender, EventArgs e)
        {
          
            // Sending goes ahead only after validation; validation shows a tooltip on the first
            // empty field and stops there.
            if (validateEmailfields())
            {
                // The wait cursor covers the blocking export. sendMail catches its own exceptions,
                // so the cursor returns to default after both success and failure.
                Cursor = Cursors.WaitCursor;
                sendMail(m_dtRecordedTable);
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Checks the server, From and To boxes in that order and returns false at the first empty
        /// one. Only null or empty text fails: text made of spaces passes, and address format is
        /// not checked.
        /// </summary>
        private bool validateEmailfields()
        {
            if(string.IsNullOrEmpty(txtSMTPServerName.Text))
            {
                ShowToolTip("Enter SMTP server name.", txtSMTPServerName, "Office 365 Suite", ToolTipIcon.Info);
                ShowToolTip("Enter SMTP server name.", txtSMTPServerName, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            if(string.IsNullOrEmpty(txtFromAddress.Text))
            {
                ShowToolTip("Enter a value for From address.", txtFromAddress, "Office 365 Suite", ToolTipIcon.Info);
                ShowToolTip("Enter a value for From address.", txtFromAddress, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            if(string.IsNullOrEmpty(txtToAddress.Text))
            {
                ShowToolTip("Enter a value for To address.", txtToAddress, "Office 365 Suite", ToolTipIcon.Info);
                ShowToolTip("Enter a value for To address.", txtToAddress, "Office 365 Suite", ToolTipIcon.Info);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Title, icon and colour are set on the one shared tltpEMail, so each call overwrites the
        /// settings left by the previous call before showing its message next to ShowWindow.
        /// </summary>
        private void ShowToolTip(string strToolTipMsg, IWin32Window ShowWindow, string strTitle = "", ToolTipIcon icon = ToolTipIcon.None)
        {
            tltpEMail.ToolTipTitle = strTitle;
            tltpEMail.ToolTipIcon = icon;

            tltpEMail.ShowAlways = false;
            tltpEMail.BackColor = System.Drawing.Color.AliceBlue;
            tltpEMail.Show(strToolTipMsg, ShowWindow);
        }

       

        /// <summary>
        /// Reads the form controls, refreshes license state and hands everything to ExporttoLocal.
        /// A false result leaves the form open so the user can change fields and retry; an
        /// exception is logged under "sendmail" and also leaves the form open.
        /// </summary>
        private void sendMail(DataTable dtMail)
        {
            try
            {
                AnalyticsEmail objAnalyticsEmail = new AnalyticsEmail();
               
                // chkZip starts checked in the designer, so attachments are compressed unless the
                // user clears it.
                bool isCompressed = chkZip.Checked;
                bool blnStatus = false;
                // CheckEval is called for what it writes into Valuestore, and its return value is
                // not used. The module name "Exchange Reports" means that, of the limits, only
                // ExchgEvalLimit is refreshed. Valuestore.gFennodexEvalType must be set by this
                // call before the test below reads it.
                CheckEval(false, "Exchange Reports", "6.3");
                // blnStatus is true only for EVAL_VERSION; every other type, including
                // EVAL_INHOUSE and LAB_USE, gives false. It is the twelfth argument to
                // ExporttoLocal.
                if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.EVAL_VERSION)
                {
                    blnStatus = true;
                }
                else 
                {
                    blnStatus = false;
                }
                // The chart items are already lowercase with no spaces, so ".png" stays ".png".
                // The value goes into the static strCharttype rather than into the export call's
                // arguments.
                strCharttype = cboChartType.Text.Trim().ToLower();
                // The chart-only flag is copied onto the export object before the call so that it
                // applies to this export.
                objAnalyticsEmail.blnChartReport = blnchart;
                // The attachment format text is passed as both the third and the eighth argument;
                // the thirteenth is UserReport.
                if (objAnalyticsEmail.ExporttoLocal(dtMail, chtMailAnalyticsSummary, cboExportFormat.Text, txtFromAddress.Text, txtToAddress.Text,
                    txtEmailSubject.Text, txtEmailBodyText.Text, this.cboExportFormat.Text, 
                    txtSMTPServerName.Text, isCompressed, m_strReportTitle, blnStatus,UserReport))
                {
                    // Closing only on a true result keeps the user's input when the export or send
                    // fails.
                    Close();
                }
               
            }
            
            catch (System.Exception ex)
            {
                // Only the exception message is recorded; the stack trace and inner exceptions are
                // not.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(m_strFromName, "sendmail", ex.Message);
            }
        }

       
        /// <summary>
        /// Fills the server and From boxes from saved settings; the three ref strings receive the
        /// values read. When the load reports failure, both boxes keep their current text, which is
        /// empty on first load.
        /// </summary>
        private void LoadConfiguredSettings()
        {
            try
            {
                string strFromAddress = "";
                string strsmtpServer = "";
                string strFromName = "";
                bool isLoaded = Common.GetSMTPServerSettingsFromXML("", ref strsmtpServer, ref strFromAddress, ref strFromName);
                if (isLoaded)
                {
                    // A null or empty saved address clears the From box.
                    if (!string.IsNullOrEmpty(strFromAddress))
                    {
                        txtFromAddress.Text = strFromAddress;
                    }
                    else
                    {
                        txtFromAddress.Text = "";
                    }
                    // The server name is copied even when empty, so an empty saved value leaves
                    // validation to catch it on Send.
                    txtSMTPServerName.Text = strsmtpServer;
                }
                // Resets the attachment format to the first item, ".html"; the count check keeps
                // SelectedIndex = 0 from throwing on an empty list.
                if (cboExportFormat.Items.Count > 0)
                {
                    cboExportFormat.SelectedIndex = 0;
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(m_strFromName, "FrmE_Mail_Activated", ex.Message);
            }
        }

       
        /// <summary>
        /// Load reads blnchart, so a caller must set it between construction and showing the form.
        /// There are three layouts: chart-only hides the attachment format, moves the chart format
        /// to x=128 and puts zip at x=223; table without a chart hides the chart format and puts
        /// zip at x=223; table with a chart shows both and puts zip at x=382. Saved settings are
        /// loaded last.
        /// </summary>
        private void FrmE_Mail_Load(object sender, EventArgs e)
        {
            if (blnchart)
            {
                lblAttachment.Visible = false;
                cboExportFormat.Visible = false;

                lblChartType.Visible = true;
                lblChartType.Location = new Point(47, 179);
                cboChartType.Visible = true;
                cboChartType.Location = new Point(128, 176);
                chkZip.Location = new Point(223, 179);
            }
            else
            {
                lblAttachment.Visible = true;
                lblAttachment.Location = new Point(18, 179);
                cboExportFormat.Visible = true;
                cboExportFormat.Location = new Point(128, 176);

                // With no chart there is nothing to render, so the chart image format is hidden
                // and zip moves left into its place.
                if (chtMailAnalyticsSummary == null)
                {
                    lblChartType.Visible = false;
                    cboChartType.Visible = false;
                    chkZip.Location = new Point(223, 179);
                }
                else
                {
                    lblChartType.Visible = true;
                    lblChartType.Location = new Point(212, 179);
                    cboChartType.Visible = true;
                    cboChartType.Location = new Point(293, 176);
                    chkZip.Location = new Point(382, 179);
                }
            }
            
            LoadConfiguredSettings();
        }
        /// <summary>
        /// Public and false by default; set it to true for a chart-only email before the form
        /// loads.
        /// </summary>
        public bool blnchart = false;
        /// <summary>
        /// Static, so it holds the chart type last chosen by any instance of this form.
        /// </summary>
        public static string strCharttype=string.Empty;

        /// <summary>
        /// Builds a license evaluation object, sets its paths and product details, then either
        /// registers or evaluates, and writes the type, limits, license strings and flags into
        /// Valuestore. Returns false when the evaluation period has expired, when the type is
        /// LAB_USE, or when any exception reaches the outer catch; otherwise it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Fennodex_LicEvaluation objLicEvaluation = new ZalvaVik.Fennodex_LicEvaluation();
            string strPelveraPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short flag;
            // flag2 is the fixed third argument to Evaluation.
            short flag2 = 1;
            bool evalProceed = true;
            try
            {
                if (objLicEvaluation != null)
                {
                    // getLogFOlder may create folders as a side effect and returns "" on failure,
                    // which makes the log path below start with "\Log\".
                    string logFolder = getLogFOlder();
                    objLicEvaluation.SetAppPath(strPelveraPath);
                    objLicEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                    objLicEvaluation.ProductShortName = "Office 365 Suite";
                    objLicEvaluation.ProductVersion = "6.3";
                    objLicEvaluation.ModuleName = strModuleName;
                    objLicEvaluation.ModuleVersion = strModuleVersion;
                    objLicEvaluation.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", logFolder);
                    objLicEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool gblnNFR = false;
                    objLicEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref gblnNFR);


                    if (blnRegisterProduct)
                    {
                        flag = Convert.ToInt16(objLicEvaluation.RegisterProduct());
                        // A RegisterProduct result of 0 leaves the previous gFennodexEvalType in
                        // place. Any other value is cast straight to the enum.
                        if (flag != 0)
                        {
                            Valuestore.gFennodexEvalType = (Valuestore.FENNODEXEvalType)flag;
                        }
                    }
                    else
                    {
                        Valuestore.gFennodexEvalType = objLicEvaluation.Evaluation("Office 365 Suite", "6.3", flag2);
                    }
                    try
                    {
                        // A module name that matches no branch leaves every limit unchanged. Each
                        // branch falls back to 0 when a key is missing or not an integer; for
                        // example, a "records" value of "abc" makes int.Parse throw, so the limit
                        // becomes 0. In the branches with several limits, one bad value zeroes all
                        // of them, including ones already parsed.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(objLicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {

                                Valuestore.SPEvalLimit = int.Parse(objLicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {

                                Valuestore.TeamsRecordsLimit = int.Parse(objLicEvaluation.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {

                                Valuestore.ExportMailBoxLimit = int.Parse(objLicEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(objLicEvaluation.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(objLicEvaluation.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(objLicEvaluation.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(objLicEvaluation.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(objLicEvaluation.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(objLicEvaluation.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(objLicEvaluation.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch { }
                    // License strings are copied for every type, whichever branch ran above.
                    Valuestore.gstrLicenseType = objLicEvaluation.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objLicEvaluation.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objLicEvaluation.LicenseDescription;
                    Valuestore.gstrCustomerName = objLicEvaluation.CustomerName;

                    // An expired period makes the method return false, but Valuestore is still
                    // fully updated below.
                    Valuestore.gblnEvalExpired = objLicEvaluation.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired)
                    {
                        evalProceed = false;
                    }
                    // Types not listed here leave the day counts and messages in Valuestore as
                    // they were.
                    switch (Valuestore.gFennodexEvalType)
                    {
                        case Valuestore.FENNODEXEvalType.LAB_USE:
                            Valuestore.giMaxEvalDays = objLicEvaluation.GetTotalPeriod();
                            // LAB_USE is always treated as expired, whatever IsEvalPeriodExpired
                            // said.
                            Valuestore.gblnEvalExpired = true;
                            evalProceed = false;
                            break;
                        case Valuestore.FENNODEXEvalType.EVAL_VERSION:
                             Valuestore.giMaxEvalDays = objLicEvaluation.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                // The current day is refreshed only while the period is unexpired,
                                // so after expiry giNthEvalDay keeps its last value.
                                Valuestore.giNthEvalDay = objLicEvaluation.GetNthDay();
                            }
                            // For example, a total period of 30 gives a message starting "This is
                            // a 30-day evaluation version of", followed by the product name.
                            // GStr_EvalExpMesg is the same text with a trailing space.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.FENNODEXEvalType.EVAL_INHOUSE:
                           Valuestore.giMaxEvalDays = objLicEvaluation.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objLicEvaluation.GetNthDay();
                            }
                            break;
                        case Valuestore.FENNODEXEvalType.NFR_COPY:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.FENNODEXEvalType.FULL_VERSION:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                   
                    objLicEvaluation = null;

                    // This sets GB_FullVersion for every type and replaces what the switch set:
                    // EVAL_VERSION ends false, and NFR_COPY ends true with GB_IsCorporate also
                    // true.
                    if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.FULL_VERSION || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.EVAL_INHOUSE || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.LAB_USE || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.NFR_COPY)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }

                }
            }
            catch (System.Exception)
            {
                // Any exception shows this message and returns false; Valuestore fields written
                // before the failure keep their new values.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                if (objLicEvaluation != null)
                {
                    objLicEvaluation = null;
                }
                evalProceed = false;

            }
            return evalProceed;
        }

        /// <summary>
        /// Ensures the Config folder exists under common application data, then reads settings.xml.
        /// Without that file the log folder is a subfolder of the common documents folder; with it,
        /// the Location of the AppdataFolder elements is used. The chosen folder is created if it
        /// is missing. Returns "" when nothing is found or any step throws.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                string strVspFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!System.IO.Directory.Exists(strVspFolder))
                {
                    System.IO.Directory.CreateDirectory(strVspFolder);
                }

                string logConfigFile = string.Format("{0}\\settings.xml", strVspFolder);

                if (!System.IO.File.Exists(logConfigFile))
                {
                    logFolder = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(logConfigFile);
                    // When there are several AppdataFolder elements, the last one wins. An element
                    // without Location throws inside the inner try; the error is logged and the
                    // previous value is kept.
                    foreach (var element in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logFolder = element.Element("Location").Value;

                        }
                        catch (System.Exception ex)
                        { ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message); }

                    }
                }
                // If no Location was found, logFolder is still "", and CreateDirectory("") throws
                // an ArgumentException, which the outer catch logs before the method returns "".
                if (!System.IO.Directory.Exists(logFolder))
                {
                    System.IO.Directory.CreateDirectory(logFolder);

                }
            }
            catch (System.Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message); }
            return logFolder;
        }
        /// <summary>
        /// Set from the constructor's ManagerReport and sent as the last argument to ExporttoLocal.
        /// </summary>
        public string UserReport = string.Empty;

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
