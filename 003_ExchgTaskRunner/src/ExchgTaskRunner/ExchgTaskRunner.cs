/*
 * Reads the licence state and a scheduled task's saved report settings for this report-running
 * form, and stores the results in shared static stores and in the form's own fields. CheckEval
 * sets up a Vss_LicEvaluation object, then either registers the product or evaluates it. It copies
 * the evaluation type, per-module record limits and licence strings into both SPProduct and
 * Valuestore, and returns false once the evaluation has expired. LoadTaskSettings finds the task's
 * XML files, fills reportDetails, loads recipients, and for conversation and distribution reports
 * also builds filter entries, working-hour settings and extra filters. Both methods log exceptions
 * instead of raising them, so callers see a failure only through the return value or through
 * partly filled state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Threading.Tasks;
using IxneVio;
using ExchangeMailExtractor;
using ZalvaVik;
using SPOnlineReporter;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner:Form
    {
        /// <summary>
        /// Runs the licence check and publishes its outcome as static state that other code reads.
        /// blnRegisterProduct picks registration over a plain evaluation. strModuleName picks which
        /// limit fields are filled, and strModuleVersion is passed through to the evaluator. The
        /// result is true unless the evaluation is expired, the type is TimeBombExpired, or the
        /// inner block throws. An exception outside the inner block is only logged, and the method
        /// then returns whatever bSuccess held at that point.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Starts as true, so only the expiry checks or the inner catch can turn the result
            // into false.
            bool bSuccess = true;
            // Declared outside both try blocks so the inner catch can still reach it and clear the
            // reference.
            Vss_LicEvaluation objZalvaVik = null;
            try
            {
                objZalvaVik = new Vss_LicEvaluation();
                // Builds a four-level folder under the common application data folder, which is
                // handed to the evaluator as its application path. LoadTaskSettings uses the same
                // base path with a Config folder added.
                string strKeyPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
                try
                {
                    if (objZalvaVik != null)
                    {
                        objZalvaVik.SetAppPath(strKeyPath);
                        objZalvaVik.ProductLongName = "Pelvera Office 365 Management Suite";
                        objZalvaVik.ProductShortName = "Office 365 Suite";
                        objZalvaVik.ProductVersion = "6.3";
                        objZalvaVik.ModuleName = strModuleName;
                        objZalvaVik.ModuleVersion = strModuleVersion;
                        string sLogPath = getLogFOlder();
                        // The error log file goes in a Log subfolder of whatever folder
                        // getLogFOlder returns.
                        objZalvaVik.ProductLogFilePath = $"{sLogPath}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
                        objZalvaVik.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool bSuccess1 = false;
                        objZalvaVik.SetProductTitle("Pelvera Office 365 Management Suite", ref bSuccess1);
                        // Registration and evaluation both produce a numeric code that is stored
                        // as the evaluation type. All later checks in this method read that type.
                        if (blnRegisterProduct)
                        {
                            // The return value is narrowed to short and treated as an error or
                            // type code. Zero means the stored evaluation types are left as they
                            // were.
                            short shError = (short)objZalvaVik.RegisterProduct();
                            if (shError != 0)
                            {
                                // The same numeric code is cast into two separate enums. Both
                                // enums must therefore give each value the same meaning, or
                                // SPProduct and Valuestore will disagree about the licence type.
                                SPProduct.gVssEvalType = (SPProduct.VSSEvalType)shError;
                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType)shError;
                            }
                        }
                        else
                        {
                            ushort s = 1;
                            // Without registration, the evaluator's answer for this product name
                            // and version is stored in both stores. The result is cast the same
                            // way as in the registration branch.
                            SPProduct.gVssEvalType = (SPProduct.VSSEvalType)objZalvaVik.Evaluation("Office 365 Suite", "6.3", s);
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)objZalvaVik.Evaluation("Office 365 Suite", "6.3", s);
                        }

                        // Only the limits of the named module are refreshed, and limits of other
                        // modules keep their earlier values. If the name matches none of the
                        // branches, no limit is touched.
                        try
                        {
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    // The "records" entry must hold integer text. If the lookup or
                                    // int.Parse throws, the catch sets the limit to 0 instead of
                                    // leaving a stale value.
                                    Valuestore.ExchgEvalLimit = int.Parse(objZalvaVik.LicenseLimit["records"]);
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
                                    Valuestore.SPEvalLimit = int.Parse(objZalvaVik.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    Valuestore.AuditEvalLimit = int.Parse(objZalvaVik.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    Valuestore.TeamsRecordsLimit = int.Parse(objZalvaVik.LicenseLimit["records"]);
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
                                    // Three limits are read together. If any one lookup or parse
                                    // fails, the catch resets all three to 0, including any that
                                    // had already parsed.
                                    Valuestore.ExportMailBoxLimit = int.Parse(objZalvaVik.LicenseLimit["mailboxes"]);
                                    Valuestore.ExportPublicFolderLimit = int.Parse(objZalvaVik.LicenseLimit["public folders"]);
                                    Valuestore.ExportSubFolderLimit = int.Parse(objZalvaVik.LicenseLimit["subfolders"]);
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
                                    // Five limits are read in this order. A failure on any of
                                    // them, such as a non-numeric "groups" value, sends control to
                                    // the catch, which zeroes all five at once.
                                    Valuestore.MgrMailboxLimit = int.Parse(objZalvaVik.LicenseLimit["mailboxes"]);
                                    Valuestore.MgrAdminRolesLimit = int.Parse(objZalvaVik.LicenseLimit["admin roles"]);
                                    Valuestore.MgrGroupLimit= int.Parse(objZalvaVik.LicenseLimit["groups"]);
                                    Valuestore.MgrRecordsLimit = int.Parse(objZalvaVik.LicenseLimit["records"]);
                                    Valuestore.MgrUserAccountLimit = int.Parse(objZalvaVik.LicenseLimit["user accounts"]);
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

                        // The licence type goes to both stores, while the display name,
                        // description, customer name and expiry flag are kept only on SPProduct.
                        SPProduct.gstrLicenseType = objZalvaVik.LicenseType;
                        Valuestore.gstrLicenseType = objZalvaVik.LicenseType;
                        SPProduct.gstrLicenseDisplayName = objZalvaVik.LicenseDisplayName;
                        SPProduct.gstrLicenseDescription = objZalvaVik.LicenseDescription;
                        SPProduct.gstrCustomerName = objZalvaVik.CustomerName;
                        SPProduct.gblnEvalExpired = objZalvaVik.IsEvalPeriodExpired;

                        // An expired evaluation makes the method return false, whatever the
                        // evaluation type turns out to be in the switch below.
                        if (SPProduct.gblnEvalExpired == true)
                        {
                            bSuccess = false;
                        }

                        // The switch fills the day counters and flags that the evaluation type
                        // needs. Types without a case, such as EnhancedNFR, change nothing here.
                        switch (SPProduct.gVssEvalType)
                        {
                            // A time-bomb expiry counts as expired even if IsEvalPeriodExpired was
                            // false, so the flag is forced on and the result becomes false.
                            case SPProduct.VSSEvalType.TimeBombExpired:
                                SPProduct.giMaxEvalDays = objZalvaVik.GetTotalPeriod();
                                SPProduct.gblnEvalExpired = true;
                                bSuccess = false;
                                break;
                            case SPProduct.VSSEvalType.TimeBomb:
                                SPProduct.giMaxEvalDays = objZalvaVik.GetTotalPeriod();
                                // The current day number is read only while the evaluation is
                                // still running, so an expired evaluation keeps the previous
                                // giNthEvalDay.
                                if (SPProduct.gblnEvalExpired == false)
                                {
                                    SPProduct.giNthEvalDay = objZalvaVik.GetNthDay();
                                }
                                // The message embeds the total period. For example, GetTotalPeriod
                                // returning 30 gives text beginning "This is a 30-day evaluation
                                // version of". The expiry message is the same text with one
                                // trailing space added.
                                SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
                                break;

                            case SPProduct.VSSEvalType.EnhancedEval:
                                // Reads the period and current day the same way as the TimeBomb
                                // case, but sets no evaluation message.
                                SPProduct.giMaxEvalDays = objZalvaVik.GetTotalPeriod();
                                if (SPProduct.gblnEvalExpired == false)
                                {
                                    SPProduct.giNthEvalDay = objZalvaVik.GetNthDay();
                                }
                                break;

                            case SPProduct.VSSEvalType.Corporate:
                                SPProduct.GB_IsCorporate = true;
                                break;

                            case SPProduct.VSSEvalType.FullVersion:
                                SPProduct.GB_FullVersion = true;
                                break;

                            default:
                                break;
                        }
                        objZalvaVik = null;

                        // This recomputes GB_FullVersion after the switch, so the value decided
                        // here is the one that stays. Corporate, EnhancedEval, EnhancedNFR and
                        // FullVersion give true, and every other type, including TimeBomb, gives
                        // false.
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.Corporate ||
                                           SPProduct.gVssEvalType == SPProduct.VSSEvalType.EnhancedEval ||
                                           SPProduct.gVssEvalType == SPProduct.VSSEvalType.EnhancedNFR ||
                                           SPProduct.gVssEvalType == SPProduct.VSSEvalType.FullVersion)
                        {
                            SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from configuring or querying the evaluator shows a message
                    // box, which blocks until the user closes it, and then makes the method return
                    // false.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (objZalvaVik != null)
                    {
                        objZalvaVik = null;
                    }
                    bSuccess = false;
                }
            }
            catch (Exception objException)
            {
                // Reached only for exceptions outside the inner try, such as the evaluator's
                // constructor or the path build failing. bSuccess is not changed here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", objException.Message);
            }
            return bSuccess;
        }

        /// <summary>
        /// Loads the task named by _TaskName into the reportDetails field and returns that same
        /// field. It also fills form fields and shared statics used when the report runs, and it
        /// adds to existing lists rather than replacing them. Both parameters are overwritten with
        /// paths built inside the method, so the values passed in are never read. On any failure
        /// the method still returns reportDetails, filled as far as parsing got.
        /// </summary>
        private XmlDetails LoadTaskSettings(string strTaskSettingsPath, string strAppSettingsFilePath)
        {
            try
            {
                string strResourcceSettingsPath = string.Empty;
                string strResourceSettingsFilePath = string.Empty;
                // Records the run's start time on the form before any file is read.
                dateTimeLabel.Text = "Start Time : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                // The Config folder is created when missing, so checking for settings.xml below
                // does not depend on the folder already existing.
                strTaskSettingsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(strTaskSettingsPath))
                {
                    Directory.CreateDirectory(strTaskSettingsPath);
                }
                strAppSettingsFilePath = string.Format("{0}\\settings.xml", strTaskSettingsPath);
                // Without settings.xml, the task file and the recipients file are looked up under
                // the common documents folder. With it, they are looked up under the Location of
                // each AppdataFolder element.
                if (!File.Exists(strAppSettingsFilePath))
                {
                    // The task file is named after the task and sits in a folder also named after
                    // the task. The recipients file sits in that same folder as Recipients.xml.
                    strResourcceSettingsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, _TaskName, ".xml");
					strResourceSettingsFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "Recipients", ".xml");
				}
				else
                {
                    // When several AppdataFolder elements exist, the last one with a readable
                    // Location sets the paths. An element without Location is logged and skipped.
                    foreach (XElement xeleMachine in XDocument.Load(strAppSettingsFilePath).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strResourcceSettingsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xeleMachine.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, _TaskName, ".xml");
							strResourceSettingsFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}{5}", xeleMachine.Element("Location").Value, "Task Settings", "ExchgOnlineReporter", _TaskName, "Recipients", ".xml");
						}
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }

                // If no path was set above, the path is still empty here. Load then throws, and
                // the outer catch returns reportDetails unchanged.
                foreach (XElement xeleMachine in XDocument.Load(strResourcceSettingsPath).Descendants("TaskProperties"))
                {
                    try
                    {
                        // These elements are required. A missing element makes .Value throw a
                        // NullReferenceException, which ends processing of this TaskProperties
                        // element at the catch below, while fields already assigned keep their new
                        // values.
                        reportDetails.ReportName = xeleMachine.Element("ReportName").Value;
                        reportDetails.ReportCategory = xeleMachine.Element("ReportCategory").Value;
                        reportDetails.ReportHeader = xeleMachine.Element("ReportHeader").Value;
                        reportDetails.ReportCategoryHeader = xeleMachine.Element("ReportCategoryHeader").Value;
                        reportDetails.StatisticsType = xeleMachine.Element("StatisticsType").Value;
                        // InactiveDays, ExportChecked and the other bool fields use Parse, so text
                        // such as "yes" or an empty value throws and ends processing of the
                        // element.
                        reportDetails.InactiveDays = int.Parse(xeleMachine.Element("InactiveDays").Value);
                        reportDetails.ExportChecked = bool.Parse(xeleMachine.Element("ExportChecked").Value);
                        reportDetails.ExportPath = xeleMachine.Element("ExportPath").Value;
                        reportDetails.OverwriteConditions = xeleMachine.Element("OverwriteConditions").Value;
                        reportDetails.EmailChecked = bool.Parse(xeleMachine.Element("EmailChecked").Value);
                        
                        //Emailtoowner/Manual//New group/attachmentformat
                        try
                        {
                            // The owner-email settings are optional as a group. The first missing
                            // or bad element skips the rest of this block, but later required
                            // fields are still read.
                            reportDetails.EmailtoOwnerChecked = bool.Parse(xeleMachine.Element("EmailtoOwnerChecked").Value);
                            reportDetails.EmailOwnerAttachmentFormat = xeleMachine.Element("EmailOwnerAttachmentFormat").Value;
                            reportDetails.EmailOwnerCompressChecked = bool.Parse(xeleMachine.Element("EmailOwnerCompressChecked").Value);
                            reportDetails.EmailtoManualChecked = bool.Parse(xeleMachine.Element("EmailtoManualChecked").Value);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails", ex.Message);
                        }

                        reportDetails.SmtpServer = xeleMachine.Element("SmtpServer").Value;
                        reportDetails.EmailFrom = xeleMachine.Element("EmailFrom").Value;
                        reportDetails.EmailTo = xeleMachine.Element("EmailTo").Value;
                        reportDetails.EmailSubject = xeleMachine.Element("EmailSubject").Value;
                        reportDetails.EmailAttachmentFormat = xeleMachine.Element("EmailAttachmentFormat").Value;
                        reportDetails.EmailCompressChecked = bool.Parse(xeleMachine.Element("EmailCompressChecked").Value);
                        reportDetails.EmailBodyText = xeleMachine.Element("EmailBodyText").Value;
                        try
                        {
                            // The custom column lists are optional. When absent they keep their
                            // previous values, and the column lists built later use those values.
                            reportDetails.strCustomFields1 = xeleMachine.Element("strCustomFields1").Value;
                            reportDetails.strCustomFields2 = xeleMachine.Element("strCustomFields2").Value;
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails", ex.Message);
                        }

                        reportDetails.Description = xeleMachine.Element("Description").Value;
                        reportDetails.TenantName = xeleMachine.Element("TenantName").Value;
                        reportDetails.UserName = xeleMachine.Element("UserName").Value;

                        // Dates are parsed with the current culture. A file written under a
                        // different culture's date format may fail to parse or give a different
                        // date.
                        reportDetails.StartDate = DateTime.Parse(xeleMachine.Element("StartDate").Value, CultureInfo.CurrentCulture);
                        reportDetails.EndDate = DateTime.Parse(xeleMachine.Element("EndDate").Value, CultureInfo.CurrentCulture);

                        try
                        {
                            reportDetails.DateSeries = xeleMachine.Element("DateSeries").Value;
                            reportDetails.Exceed = xeleMachine.Element("Exceed").Value;
                            reportDetails.InternalSignal = xeleMachine.Element("InternalSignal").Value;
                            reportDetails.RecipientSelection = xeleMachine.Element("RecipientSelection").Value;

                            // An empty AllOrOne leaves the previous value. Non-numeric text
                            // throws, which skips only the rest of this optional block.
                            if (xeleMachine.Element("AllOrOne").Value != String.Empty)
                                reportDetails.AllOrOne = int.Parse(xeleMachine.Element("AllOrOne").Value);

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails", ex.Message);
                        }

                        // Defaults are set before the optional block. If CurrentView is present
                        // but a flag is missing, CurrentView is kept and the failing flag and any
                        // flags after it stay false.
                        reportDetails.CurrentView = string.Empty;
                        reportDetails.IncludeSubFolders = false;
                        reportDetails.IncludeCustomFolders = false;
                        try
                        {
                            reportDetails.CurrentView = xeleMachine.Element("CurrentView").Value;
                            reportDetails.IncludeSubFolders = bool.Parse(xeleMachine.Element("IncludeSubFolders").Value);
                            reportDetails.IncludeCustomFolders = bool.Parse(xeleMachine.Element("IncludeCustomFolders").Value);

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails", ex.Message);
                        }

                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails", ex.Message);
                    }
                }

                // Copied after the loop, so when the file has several TaskProperties elements the
                // values of the last one parsed end up in these fields.
                reportCategory = reportDetails.ReportCategory;
                reportIdKey = reportDetails.ReportName;
                reportHeader = reportDetails.ReportHeader;
                try
                {
                    if (!string.IsNullOrEmpty(reportDetails.strCustomFields1))
                    {
                        // Splits the comma list and trims each entry. For example, " Name , Size"
                        // adds "Name" and "Size". Doubled commas add empty strings, because empty
                        // entries are not removed.
                        foreach (string str in reportDetails.strCustomFields1.Split(new char[] { ',' }))
                        {
                            string strField = str.Trim();
                            strField = strField.TrimStart(new char[] { ' ' });
                            strField = strField.TrimEnd(new char[] { ' ' });
                            lstSelectedColumns1.Add(strField);
                        }
                    }
                    if (!string.IsNullOrEmpty(reportDetails.strCustomFields2))
                    {
                        foreach (string str in reportDetails.strCustomFields2.Split(new char[] { ',' }))
                        {
                            string strField = str.Trim();
                            strField = strField.TrimStart(new char[] { ' ' });
                            strField = strField.TrimEnd(new char[] { ' ' });
                            lstSelectedColumns2.Add(strField);
                        }
                    }
                }
                catch
                {
                }
                // The recipients file is optional. When it is missing, both recipient collections
                // are left unchanged.
                if (File.Exists(strResourceSettingsFilePath))
                {
                    // Each User element becomes one RecipientDetails. An element missing any of
                    // the five child elements is logged and skipped, and the rest are still read.
                    foreach (XElement xeleMachine in XDocument.Load(strResourceSettingsFilePath).Descendants("User"))
                    {
                        try
                        {
                            RecipientDetails details = new RecipientDetails();
                            details.displayName = xeleMachine.Element("displayName").Value;
                            details.smtpAddress = xeleMachine.Element("smtpAddress").Value;
                            details.distinguishedname = xeleMachine.Element("distinguishedname").Value;
                            details.alias = xeleMachine.Element("alias").Value;
                            details.identity = xeleMachine.Element("identity").Value;

                            recipients.Add(details);
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "scheduletaskrunner()", ex1.Message);
                        }

                    }

                    if (recipients.Count > 0)
                    {
                        // Keyed by SMTP address, with the value array ordered as display name,
                        // SMTP address, distinguished name, alias and identity. A repeated address
                        // makes Add throw, and the outer catch then skips everything after this
                        // point.
                        Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                        foreach (RecipientDetails details2 in recipients)
                        {
                            Valuestore.RecipientCollection.Add(details2.smtpAddress, new string[] { details2.displayName, details2.smtpAddress, details2.distinguishedname, details2.alias, details2.identity });
                        }
                    }
                    else
                    {
                        // With an existing but empty recipients file, both the form's collection
                        // and the shared one are cleared to null.
                        RecipientCollection = null;
                        Valuestore.RecipientCollection = null;
                    }
                }

                try
                {
                    // Re-reads the task file and takes the first TaskProperties element. If there
                    // is none, the null result throws on the next line and the catch below logs
                    // it.
                    XElement xeleMachine = XDocument.Load(strResourcceSettingsPath).Descendants("TaskProperties").FirstOrDefault();

                    // For ConR1 and ConR2, the exceed, internal-signal, selection and how-many
                    // settings go into shared statics. Convert.ToBoolean accepts only "True" or
                    // "False" text, ignoring case, and other text skips the rest of this block.
                    if (xeleMachine.Element("ReportName").Value == "ConR2" || xeleMachine.Element("ReportName").Value == "ConR1")
                    {
                        exceedSetting = xeleMachine.Element("Exceed").Value;
                        internalSignal = Convert.ToBoolean(xeleMachine.Element("InternalSignal").Value);
                        PgConversationInitial.strUserSelection = xeleMachine.Element("RecipientSelection").Value;
                        ConversationSettings.howMany = int.Parse(xeleMachine.Element("AllOrOne").Value);
                    }
                    else if (xeleMachine.Element("ReportName").Value == "ConR3")
                    {
                        exceedSetting = xeleMachine.Element("Exceed").Value;
                        if (recipients.Count > 0)
                        {
                            foreach (RecipientDetails details2 in recipients)
                            {
                                // For ConR3, each recipient becomes a filter entry, with its
                                // identity in FieldDate, display name in FieldName and SMTP
                                // address in FieldValue.
                                ConversationFilterValue fltr = new ConversationFilterValue();
                                fltr.FieldDate = details2.identity;
                                fltr.FieldName = details2.displayName;
                                fltr.FieldValue = details2.smtpAddress;
                                lstProp.Add(fltr);
                            }
                        }
                    }
                    else if (xeleMachine.Element("ReportName").Value == "DIG3")
                    {
                        PgConversationInitial.strUserSelection = xeleMachine.Element("RecipientSelection").Value;
                    }

                    // These five reports get one summary filter entry that describes the date
                    // range.
                    if (xeleMachine.Element("ReportName").Value == "ConR2" || xeleMachine.Element("ReportName").Value == "ConR1" || xeleMachine.Element("ReportName").Value == "DIG1" || xeleMachine.Element("ReportName").Value == "DIG2" || xeleMachine.Element("ReportName").Value == "DIG3")
                    {
                        ConversationFilterValue eSummaryFltrObj = new ConversationFilterValue();
                        // The check is a case-insensitive substring match for "or". When it is
                        // absent, FieldDate joins start and end, so "A" and "B" give "A & B". When
                        // it is present, only the start date is used.
                        if(!xeleMachine.Element("DateSeries").Value.ToLower().Contains("or"))
                            eSummaryFltrObj.FieldDate = xeleMachine.Element("StartDate").Value + " & " + xeleMachine.Element("EndDate").Value;
                        else
                            eSummaryFltrObj.FieldDate = xeleMachine.Element("StartDate").Value;
                        eSummaryFltrObj.FieldName = xeleMachine.Element("ReportHeader").Value;
                        eSummaryFltrObj.FieldValue = xeleMachine.Element("DateSeries").Value;
                        lstProp.Add(eSummaryFltrObj);
                    }

                    if(xeleMachine.Element("ReportName").Value == "DIG1" || xeleMachine.Element("ReportName").Value == "DIG2")
                    {
                        foreach (RecipientDetails details2 in recipients)
                        {
                            // For DIG1 and DIG2, recipients are mapped from SMTP address to
                            // display name. A duplicate address throws here and ends the block at
                            // the catch below.
                            dicGrpUsrVal.Add(details2.smtpAddress, details2.displayName);
                        }
                    }
                    else if(xeleMachine.Element("ReportName").Value == "ResMBReports")
                    {
                        string strConfigFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "Conversation", ".xml");
                    }

                    if (xeleMachine.Element("ReportName").Value == "ConR2" || xeleMachine.Element("ReportName").Value == "ConR1")
                    {
                        // ConR1 and ConR2 also read a Holiday file and a Conversation file from
                        // the task folder. A missing Holiday file throws before the extra filters
                        // are read.
                        string strConvSettingsFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "Conversation", ".xml");

                        //Holiday
                        XElement xeleConv = XDocument.Load(string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "ExchgOnlineReporter", _TaskName, "Holiday", ".xml")).Descendants("Selection").FirstOrDefault();
                        // Only the first Selection element of the Holiday file is used, and the
                        // method continues without a holiday entry when there is none.
                        if (xeleConv!=null)
                        {
                            Holiday holiday = new Holiday();

                            //Weekoff
                            if (!string.IsNullOrEmpty(xeleConv.Element("WeekOff").Value))
                            {
                                // The trailing separator is trimmed before splitting, so
                                // "Saturday;Sunday;" gives two days. A name that Enum.Parse does
                                // not recognise throws and ends the block.
                                foreach (string str in xeleConv.Element("WeekOff").Value.TrimEnd(';').Split(';').ToArray())
                                {
                                    DayOfWeek day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), str);
                                    holiday.WeekOff.Add(day);
                                }
                            }
                            else
                            {
                                holiday.WeekOff = null;
                            }

                            //Hours
                            if (!string.IsNullOrEmpty(xeleConv.Element("StartHours").Value))
                            {
                                // When StartHours has a value, EndHours must parse too. The pair
                                // is stored as a two-element array with the start first and the
                                // end second.
                                holiday.WorkHours = new TimeSpan[] { TimeSpan.Parse(xeleConv.Element("StartHours").Value), TimeSpan.Parse(xeleConv.Element("EndHours").Value) };
                            }
                            else
                            {
                                holiday.WorkHours = null;
                            }

                            //ExceptionDates
                            if (true)
                            {
                                // ExceptionDates may be empty. Empty entries are skipped, so an
                                // empty value gives an empty list and the holiday is still added.
                                List<DateTime> dates = new List<DateTime>();
                                foreach (string str in xeleConv.Element("ExceptionDates").Value.TrimEnd(';').Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    // Each date is converted with the current culture, so the same
                                    // text can give different dates on machines with different
                                    // settings.
                                    dates.Add(Convert.ToDateTime(str));
                                }
                                holiday.DatesPack = dates;
                                // One Holiday entry is added for each call on a ConR1 or ConR2
                                // task that has a Selection element.
                                lstHollDays.Add(holiday);
                            }

                        }

                        //AdditionalFilter
                        foreach (XElement xeleFilters in XDocument.Load(strConvSettingsFile).Descendants("Selection"))
                        {
                            try
                            {
                                // Each Selection in the Conversation file becomes one extra filter
                                // built from its attribute, object name and mail address.
                                // Incomplete entries are logged under logSource and skipped.
                                AllRecordAccord acc = new AllRecordAccord();
                                acc.ObjAttribute = xeleFilters.Element("Attribute").Value;
                                acc.ObjName = xeleFilters.Element("ObjectName").Value;
                                acc.ObjValue = xeleFilters.Element("MailAddress").Value;
                                addnlFilter.Add(acc);
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "checkrecipients", ex1.Message);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the report-specific part are logged to the Log folder. Settings
                    // loaded before this point stay in place, and the ReportId fallback below
                    // still runs.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "getxmldetails_summarise()", ex.Message);
                }

                // Added the below condition because in simple email if we select the email attachment format as "None" the report id and report name is empty       
                if (string.IsNullOrEmpty(ReportId))
                    ReportId = reportDetails.ReportName;

            }
            catch (Exception ex3)
            {
                // Catches failures in locating or reading the task file, sets the log path, and
                // logs the error. The partly filled reportDetails is still returned.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TempTaskRunner", "TempTaskRunner()", ex3.Message);
            }

            return reportDetails;
        }

        private void ResetState()
        {
        }

        void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
    }
}
