/*
 * A window that takes a dashboard report table and mails it through an SMTP server the user
 * confirms. The constructor takes the table, a chart and two report names. It splits a trailing
 * '@' part off each name into noOfDays1 and noOfDays2, picks the subject from the second name, and
 * pre-fills the server and sender from stored SMTP settings. On Send, Validate checks the three
 * required fields, CheckEval refreshes the shared Valuestore licence state, and the day counts are
 * joined back onto the report names. DashboardEmailFile.ExporttoLocal then does the export and
 * mailing, and the window closes only when that call returns true.
 */
using MailSuite.Support;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using ZalvaVik;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DashboardSendMail.xaml
    /// </summary>
    public partial class DashboardSendMail : Window
    {
        /// <summary>
        /// The report rows to send. The constructor replaces this with its table argument, so the
        /// empty table created here is not the one that gets sent.
        /// </summary>
        DataTable dsSendMail = new DataTable();
        Chart getChart = new Chart();
        /// <summary>
        /// Holds the first report name with its '@' suffix removed. btnSend_Click adds '@' and
        /// noOfDays1 back before passing the name to ExporttoLocal.
        /// </summary>
        string generatedReport = string.Empty;
        /// <summary>
        /// Holds the second report name, which the constructor uses to choose the subject. It also
        /// gets noOfDays2 appended on Send, but only generatedReport is passed to the export.
        /// </summary>
        string generatedReport1 = string.Empty;
        /// <summary>
        /// Holds the text after the last '@' of reportName, for example "Active Users@30" gives
        /// "30". It stays null when the name has no '@'.
        /// </summary>
        private string noOfDays1;
        private string noOfDays2;


        /// <summary>
        /// Module name written with each error-log entry from this window.
        /// </summary>
        string ModuleName = "DashboardSendMail";

        public DashboardSendMail(DataTable dsGroupTable, Chart chartName, string reportName,string reportName1)
        {
            InitializeComponent();
            if (reportName != null && reportName.Contains('@'))
            {
                // This reads the original name before the next line shortens it, so the two lines
                // must stay in this order. For "A@B@7", noOfDays1 becomes "7" and reportName
                // becomes "A", and the middle part is dropped.
                noOfDays1 = reportName.Split('@').Last();
                reportName = reportName.Split('@').First();
            }

            if (reportName1 != null && reportName1.Contains('@'))
            {
                noOfDays2 = reportName1.Split('@').Last();
                reportName1 = reportName1.Split('@').First();
            }

            this.dsSendMail = dsGroupTable;
            generatedReport = reportName;
            generatedReport1 = reportName1;
            getChart = chartName;
            // Three known values of the second report name map to fixed subjects. Any other value,
            // including null, falls back to the first report name, which by now has its '@' part
            // removed.
            if (reportName1 == "List of Mailboxes")
            {
                txtSubject.Text = "List of Users/Mailboxes";
            }
            else if (reportName1 == "Recently added Groups")
            {
                txtSubject.Text = "Recently added Users/Groups";
            }
            else if (reportName1 == "List of Groups")
            {
                txtSubject.Text = "List of Groups";
            }
            else
            {
                txtSubject.Text = reportName;
            }

            // These are filled through ref by GetSMTPServerSettingsFromXML. If that call returns
            // false, the SMTP and From boxes keep their XAML text.
            string strSmtpServer = "";
            string strFrom = "";
            string strSmtpPort = "";
            if (Common.GetSMTPServerSettingsFromXML("", ref strSmtpServer, ref strFrom, ref strSmtpPort))
            {
                if (!string.IsNullOrEmpty(strFrom))
                {
                    // A null or empty stored sender is shown as an empty From box.
                    txtFromName.Text = strFrom;
                }
                else
                {
                    txtFromName.Text = "";
                }
                txtSmtpName.Text = strSmtpServer;

            }

        }

        /// <summary>
        /// The wait cursor is set only after validation passes, and every path that follows,
        /// success, failure or exception, resets it.
        /// </summary>
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Validate())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    DashboardEmailFile obj = new DashboardEmailFile();
                    // IsChecked is bool?, so .Value throws InvalidOperationException when the box
                    // is in its null state, and the catch below reports it.
                    bool attchmt = chkZip.IsChecked.Value;
                    bool Evaluation = false;

                    //Evaluation Version checking
                    CheckEval(false, "Exchange Reports", "6.3");
                    // The evaluation flag comes from the Valuestore.gVssEvalType that CheckEval
                    // has just set, so CheckEval must run first. Only EVALUATION counts; EXPIRED
                    // and EXTENDED both give false.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVALUATION)
                    {
                        Evaluation = true;
                    }
                    else
                    {
                        Evaluation = false;
                    }



                    // This rejoins the day count split off in the constructor, for example "Active
                    // Users" and "30" give "Active Users@30". That joined form is what
                    // ExporttoLocal receives.
                    if (!string.IsNullOrEmpty(noOfDays1))
                    {
                        generatedReport = generatedReport + "@" + noOfDays1;
                    }

                    if (!string.IsNullOrEmpty(noOfDays2))
                    {
                        generatedReport1 = generatedReport1 + "@" + noOfDays2;
                    }

                    // attachType.Text is passed in two argument positions. The from, to, subject,
                    // body and SMTP values are trimmed before the call. A true result closes the
                    // window, and false leaves it open with the user's input intact.
                    bool isAttached = obj.ExporttoLocal(dsSendMail, attachType.Text, txtFromName.Text.Trim(), txtToName.Text.Trim(),
                    txtSubject.Text.Trim(), txtBody.Text.Trim(), attachType.Text, txtSmtpName.Text.Trim(), attchmt, generatedReport, Evaluation);
                    if (isAttached)
                    {
                        Mouse.OverrideCursor = null;
                        this.Close();
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The wait cursor is reset and the user is told the
                // mail was not sent.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSend_Click", ex.Message);
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message, "Send Mail", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Checks the SMTP server, then From, then To. It stops at the first field that is empty
        /// after trimming and shows one message for that field only.
        /// </summary>
        private bool Validate()
        {
            bool valid = true;
            try
            {
                if (txtSmtpName.Text.Trim() == "")
                {
                    MessageBox.Show("SMTP Address cannot be empty", "Send Mail",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    valid = false;
                }

                else if (txtFromName.Text.Trim() == "")
                {
                    MessageBox.Show("From Recipient field cannot be empty", "Send Mail",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    valid = false;
                }
                else if (txtToName.Text.Trim() == "")
                {
                    MessageBox.Show("To recipient field cannot be empty", "Send Mail",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    valid = false;
                }
            }

            catch (Exception ex)
            {
                // On an exception the error is logged, and valid keeps whatever value it had
                // reached.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "validate()", ex.Message);
            }
            return valid;
        }
        #region CheckEval()
        /// <summary>
        /// Sets up a ZalvaVik.Vss_LicEvaluation object for the suite and the named module and reads
        /// the licence type into Valuestore.gVssEvalType. It also stores module limits and licence
        /// details in Valuestore. It returns false when the evaluation has expired or anything
        /// throws. btnSend_Click leaves blnRegisterProduct at false, so the Evaluation branch runs.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation zalvaVik = new ZalvaVik.Vss_LicEvaluation();
            // Builds the licence data folder as the common application data folder plus three
            // fixed subfolders, ending in \6x.
            string strAppPath = String.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Pelvera", @"Pelvera Office 365 Management Suite", @"6x");

            short iRet;
            short isCorporate;
            bool blnRetVal = true;
            try
            {
                if (zalvaVik != null)
                {
                    zalvaVik.SetAppPath(strAppPath);
                    zalvaVik.ProductLongName = "Pelvera Office 365 Management Suite";
                    zalvaVik.ProductShortName = "Office 365 Suite";
                    zalvaVik.ProductVersion = "6.3";
                    zalvaVik.ModuleName = strModuleName;
                    zalvaVik.ModuleVersion = strModuleVersion;
                    zalvaVik.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool Corporate = false;
                    zalvaVik.SetProductTitle("Pelvera Office 365 Management Suite", ref Corporate);
                    if (blnRegisterProduct)
                    {
                        // The RegisterProduct result is cast to the eval-type enum. A result of
                        // zero leaves gVssEvalType as it was.
                        iRet = (short)zalvaVik.RegisterProduct();
                        if (iRet != 0)
                        {
                            Valuestore.gVssEvalType = ((Valuestore.VSSEvalType)iRet);
                        }
                    }
                    else
                    {
                        isCorporate = 1;
                        // isCorporate is always 1 on this path.
                        Valuestore.gVssEvalType = zalvaVik.Evaluation("Office 365 Suite", "6.3", isCorporate);
                    } // Evaluation 

                    #region ELicmanager Modules Check

                    try
                    {
                        // Only the module whose name matches strModuleName gets its limits
                        // updated. The call from btnSend_Click passes "Exchange Reports", so it
                        // sets ExchgEvalLimit only.
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                // A missing "records" entry or a non-numeric value throws, and the
                                // limit falls back to 0.
                                Valuestore.ExchgEvalLimit = int.Parse(zalvaVik.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0; ;
                            }

                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(zalvaVik.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0; ;
                            }


                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try
                            {
                                Valuestore.AuditEvalLimit = int.Parse(zalvaVik.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.AuditEvalLimit = 0; ;

                            }


                        }

                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(zalvaVik.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0; ;

                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                // The three limits share one catch, so a single failure resets all
                                // three to 0, including any already parsed.
                                Valuestore.ExportMailBoxLimit = int.Parse(zalvaVik.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(zalvaVik.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(zalvaVik.LicenseLimit["subfolders"]);

                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0; ;
                                Valuestore.ExportSubFolderLimit = 0;

                            }
                        }

                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                // The five limits share one catch, so one missing or non-numeric
                                // entry sets all five to 0.
                                Valuestore.MgrMailboxLimit = int.Parse(zalvaVik.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(zalvaVik.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(zalvaVik.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(zalvaVik.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(zalvaVik.LicenseLimit["user accounts"]);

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
                    catch
                    {

                    }
                    #endregion ELicManager Modules Check

                    // Licence details are copied into the shared Valuestore for every module name,
                    // matched or not.
                    Valuestore.gstrLicenseType = zalvaVik.LicenseType;
                    Valuestore.gstrLicenseDisplayName = zalvaVik.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = zalvaVik.LicenseDescription;
                    Valuestore.gstrCustomerName = zalvaVik.CustomerName;

                    // An expired evaluation period makes the method return false even when the
                    // eval type is not EXPIRED.
                    Valuestore.gblnEvalExpired = zalvaVik.IsEvalPeriodExpired;
                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnRetVal = false;
                    }

                    // EXPIRED always returns false. EVALUATION and EXTENDED record the total
                    // period, and record the current day only while not expired. EVALUATION also
                    // builds the banner text, for example a total of 30 gives "This is a 30-day
                    // evaluation version of" followed by the suite name.
                    switch (Valuestore.gVssEvalType)
                    {
                        case Valuestore.VSSEvalType.EXPIRED:
                            Valuestore.giMaxEvalDays = zalvaVik.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnRetVal = false;
                            break;

                        case Valuestore.VSSEvalType.EVALUATION:
                            Valuestore.giMaxEvalDays = zalvaVik.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = zalvaVik.GetNthDay();
                            }
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;

                        case Valuestore.VSSEvalType.EXTENDED:
                            Valuestore.giMaxEvalDays = zalvaVik.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = zalvaVik.GetNthDay();
                            }


                            break;
                        case Valuestore.VSSEvalType.CORPORATE:
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.FULLVERSION:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }

                    zalvaVik = null;

                    // This overrides the FULLVERSION flag set in the switch. CORPORATE, RENEWAL,
                    // EXTENDED and FULLVERSION count as full version, and every other type,
                    // including EVALUATION and EXPIRED, clears it.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.CORPORATE
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.RENEWAL
                        || Valuestore.gVssEvalType == Valuestore.VSSEvalType.EXTENDED || Valuestore.gVssEvalType == Valuestore.VSSEvalType.FULLVERSION)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }

                }
            }
            catch (Exception)
            {
                // Any exception in the block above shows this warning and returns false.
                // Valuestore may already be partly updated by the time the exception is caught.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (zalvaVik != null)
                {
                    zalvaVik = null;
                }
                blnRetVal = false;
            }
            return blnRetVal;
        }

        #endregion
    }

}
