/*
 * Helper routines for the task runner. They build export folder paths and attachment file names
 * from mask settings, map each overwrite setting to one of three actions, and turn a named
 * date-filter choice into a start/end string. They also test Exchange impersonation, evaluate the
 * license and publish its limits into shared static stores, and load a list of entries from a
 * .csv, .txt or .xlsx file. Most methods catch their own exceptions, write them to the error log
 * and return an empty, null, false or partial value instead of throwing, so callers must check
 * what they get back. ReadCsvData depends on ConvertExcelToDataTable, which depends on
 * GetExcelSheetNames2 to choose the sheet to read.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using MailArchiver;
using ExchangeMailExtractor;
using Pelvera.PSTWriter;
using Microsoft.Exchange.WebServices.Data;
using System.Runtime.CompilerServices;
using System.Linq;
using Pelvera.Office.Application.Logging;
using ZalvaVik;
using System.Management.Automation;


namespace PSTTaskRunner
{
    public partial class PSTRunner : Form
    {
        #region Functions
        /// <summary>
        /// Gets the export folder with Folder Mask in the Filter option
        /// </summary>
        /// <param name="path"></param>
        /// <param name="foldername"></param>
        /// <param name="objExportFileDetail"></param>
        /// <param name="MailFolderFullPath"></param>
        /// <returns></returns>
        private string BuildFolderPath(string path, string foldername, XmlDetails objExportFileDetail, string MailFolderFullPath)
        {
            // Stays empty if anything below throws, so callers get an empty string rather than an
            // exception, for example when MailFolderFullPath is null.
            string fullPath = string.Empty;
            try
            {
                // Splits the mailbox folder path on backslashes and drops empty parts, so a
                // leading or doubled backslash adds no empty segment.
                string[] itemValues = MailFolderFullPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

                // A single-segment path skips the descent, and the folder name goes straight under
                // the root path.
                if (itemValues.Length > 1)
                {
                    for (int i = 0; i <= itemValues.Length - 1; i++)
                    {
                        // Descends one level for each segment that already exists as a directory
                        // under the current path. A missing segment is skipped and the next one is
                        // tried at the same level. Example: root C:\Out, segments Inbox, Projects,
                        // Alpha, with only C:\Out\Inbox and C:\Out\Inbox\Alpha on disk, gives
                        // C:\Out\Inbox\Alpha.
                        if (Directory.Exists(string.Format(@"{0}\{1}", path, itemValues[i])))
                        {
                            path = string.Format(@"{0}\{1}", path, itemValues[i]);
                        }
                    }
                }

                // The target folder name is always appended last, after the deepest existing
                // directory that was found.
                fullPath = string.Format(@"{0}\{1}", path, foldername);
            }
            catch (Exception ex)
            {
                // The log path is set before each write, so the entry goes under logFolder\Log.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getfoldernamemask", ex.Message);
            }
            return fullPath;
        }

        /// <summary>
        /// Gets the attachment with name mask in the filter options
        /// </summary>
        /// <param name="pathRuleValue"></param>
        /// <param name="folderName"></param>
        /// <param name="subjRuleValue"></param>
        /// <param name="objExpPstFileDetail"></param>
        /// <param name="item"></param>
        /// <param name="service"></param>
        /// <param name="rptItemId"></param>
        /// <returns></returns>
        private string BuildAttachmentFileName(string pathRuleValue, string folderName, string subjRuleValue, XmlDetails objExpPstFileDetail, Microsoft.Exchange.WebServices.Data.Item item, Microsoft.Exchange.WebServices.Data.ExchangeService service, object rptItemId)
        {
            // Starts from the root path so that, on an exception, the caller still gets the path
            // built so far.
            string fullPath = pathRuleValue;

            try
            {
                // Invalid file-name and invalid path characters are joined into one set. The
                // escaped set becomes a regex character class that strips any of them from values
                // taken from the item.
                string invalidFilenameChars = string.Format("{0}{1}", new string(System.IO.Path.GetInvalidFileNameChars()), new string(System.IO.Path.GetInvalidPathChars()));
                Regex fileNameCleanerPattern = new Regex(string.Format("[{0}]", Regex.Escape(invalidFilenameChars)));

                // An empty folder name adds no separator, so the mask parts attach directly to the
                // root path.
                if (folderName != "")
                {
                    fullPath = string.Format(@"{0}\{1}", pathRuleValue, folderName);
                }

                // The attachment name mask is a list of underscore-separated tokens. Each
                // recognised token appends one underscore-prefixed part, in mask order, and
                // unknown tokens add nothing. No file extension is added here.
                string[] atthName = objExpPstFileDetail.AttachmentName.Split('_');

                for (int k = 0; k <= atthName.Length - 1; k++)
                {
                    // Tokens are matched case-insensitively by substring, in this fixed order, so
                    // a token takes the first keyword it contains. Example: mask Subject_Current
                    // Time Stamp, folder Inbox and subject Re: plan? give root\Inbox_Re plan_
                    // followed by the local time as yyyyMMdd-hhmmss.
                    if (atthName[k].ToLower().Contains("current time stamp"))
                    {
                        fullPath = string.Format("{0}_{1}", fullPath, DateTime.Now.ToString("yyyyMMdd-hhmmss", CultureInfo.InvariantCulture));
                    }
                    else if (atthName[k].ToLower().Contains("subject"))
                    {
                        // The subject is the value passed in, not one read from the item. A null
                        // subject throws here, and the partial path built so far is returned.
                        subjRuleValue = fileNameCleanerPattern.Replace(subjRuleValue, "");
                        fullPath = string.Format("{0}_{1}", fullPath, subjRuleValue);
                    }
                    else if (atthName[k].ToLower().Contains("unique id"))
                    {
                        // A new GUID is made on each call, so the same mask gives a different name
                        // every time.
                        string guid = System.Guid.NewGuid().ToString();
                        fullPath = string.Format("{0}_{1}", fullPath, guid);
                    }
                    else if (atthName[k].ToLower().Contains("item id"))
                    {
                        // Item fields come through GetItemFieldValue with the report item id. They
                        // are converted to text and stripped of invalid characters before being
                        // appended.
                        string itemId = GetItemFieldValue(item, "ItemId", service, false, rptItemId).ToString();
                        itemId = fileNameCleanerPattern.Replace(itemId, "");
                        fullPath = string.Format("{0}_{1}", fullPath, itemId);
                    }
                    else if (atthName[k].ToLower().Contains("to"))
                    {
                        string To = GetItemFieldValue(item, "To", service, false, rptItemId).ToString();
                        To = fileNameCleanerPattern.Replace(To, "");
                        fullPath = string.Format("{0}_{1}", fullPath, To);
                    }
                    else if (atthName[k].ToLower().Contains("from"))
                    {
                        string from = GetItemFieldValue(item, "From", service, false, rptItemId).ToString();
                        from = fileNameCleanerPattern.Replace(from, "");
                        fullPath = string.Format("{0}_{1}", fullPath, from);
                    }
                    else if (atthName[k].ToLower().Contains("sent"))
                    {
                        string sentTime = GetItemFieldValue(item, "DateTimeSent", service, false, rptItemId).ToString();
                        DateTime result = new DateTime();

                        // When the sent time parses as a date, it is reformatted to the
                        // yyyyMMdd-hhmmss pattern. Otherwise the raw text is kept and only cleaned
                        // of invalid characters.
                        if (DateTime.TryParse(sentTime, out result))
                        {
                            sentTime = result.ToString("yyyyMMdd-hhmmss");
                        }
                        sentTime = fileNameCleanerPattern.Replace(sentTime, "");
                        fullPath = string.Format("{0}_{1}", fullPath, sentTime);
                    }
                    else if (atthName[k].ToLower().Contains("received"))
                    {
                        string rcvdTime = GetItemFieldValue(item, "DateTimeReceived", service, false, rptItemId).ToString();
                        DateTime result = new DateTime();

                        // Handled the same way as the sent time: parse and reformat when possible,
                        // otherwise keep the cleaned raw text.
                        if (DateTime.TryParse(rcvdTime, out result))
                        {
                            rcvdTime = result.ToString("yyyyMMdd-hhmmss");
                        }
                        rcvdTime = fileNameCleanerPattern.Replace(rcvdTime, "");
                        fullPath = string.Format("{0}_{1}", fullPath, rcvdTime);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "getattachmentfilemask", ex.Message);
            }
            return fullPath;
        }


        /// <summary>
        /// Maps the file overwrite setting to skip, overwrite or rename by case-insensitive
        /// substring, with skip tested first. A setting containing both words gives skip, and
        /// anything else, including an empty setting, gives rename. A null setting throws to the
        /// caller, since nothing here catches it.
        /// </summary>
        private string GetFileOverwriteAction(XmlDetails objExportFileDetail)
        {
            if (objExportFileDetail.FileOverwriteCondition.ToLower().Contains("skip"))
            {
                return "skip";
            }
            else if (objExportFileDetail.FileOverwriteCondition.ToLower().Contains("overwrite"))
            {
                return "overwrite";
            }
            else
            {
                return "rename";
            }
        }


        /// <summary>
        /// Same mapping as GetFileOverwriteAction, applied to the contact overwrite setting.
        /// </summary>
        private string GetContactOverwriteAction(XmlDetails objExportFileDetail)
        {
            if (objExportFileDetail.ContactOverwriteCondition.ToLower().Contains("skip"))
            {
                return "skip";
            }
            else if (objExportFileDetail.ContactOverwriteCondition.ToLower().Contains("overwrite"))
            {
                return "overwrite";
            }
            else
            {
                return "rename";
            }
        }

        /// <summary>
        /// Same mapping as GetFileOverwriteAction, applied to the task overwrite setting.
        /// </summary>
        private string GetTaskOverwriteAction(XmlDetails objExportFileDetail)
        {
            if (objExportFileDetail.TaskOverwriteCondition.ToLower().Contains("skip"))
            {
                return "skip";
            }
            else if (objExportFileDetail.TaskOverwriteCondition.ToLower().Contains("overwrite"))
            {
                return "overwrite";
            }
            else
            {
                return "rename";
            }
        }

        /// <summary>
        /// Same mapping as GetFileOverwriteAction, applied to the calendar event overwrite setting.
        /// </summary>
        private string GetEventOverwriteAction(XmlDetails objExportFileDetail)
        {
            if (objExportFileDetail.EventOverwriteCondition.ToLower().Contains("skip"))
            {
                return "skip";
            }
            else if (objExportFileDetail.EventOverwriteCondition.ToLower().Contains("overwrite"))
            {
                return "overwrite";
            }
            else
            {
                return "rename";
            }
        }

        /// <summary>
        /// Same mapping as GetFileOverwriteAction, applied to the attachment overwrite setting.
        /// </summary>
        private string GetAttachmentOverwriteAction(XmlDetails objExportFileDetail)
        {
            if (objExportFileDetail.AttachmentOverwriteCondition.ToLower().Contains("skip"))
            {
                return "skip";
            }
            else if (objExportFileDetail.AttachmentOverwriteCondition.ToLower().Contains("overwrite"))
            {
                return "overwrite";
            }
            else
            {
                return "rename";
            }
        }

        /// <summary>
        /// Gets the Date Filter Value based on the date filter options Selected 
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="condition"></param>
        /// <param name="value"></param>
        /// <param name="historyPath"></param>
        /// <returns></returns>
        public string GetDateRange(string recipientSmtp, FolderId folderId, string condition, string value, string historyPath)
        {
            // Stays empty when the incremental lookup finds nothing or any step throws. The
            // caller's own value comes back only through the default case.
            string filterValue = string.Empty;

            try
            {
                // The condition is compared in lower case, so a null condition throws here and an
                // empty string is returned. Every named range is built from the local clock in the
                // MM/dd/yyyy HH:mm:ss pattern, and two-date ranges are joined by the word to.
                switch (condition.ToLower())
                {
                    case "yesterday":
                        // Yesterday at midnight, returned as a single date rather than a range.
                        DateTime yesterday = DateTime.Now.AddDays(-1);
                        yesterday = yesterday.Date;
                        // The invariant culture keeps the slashes literal, whatever the regional
                        // settings of the machine.
                        filterValue = yesterday.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case "today":
                        filterValue = DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case "in the last 7 days":
                        // Both ends are taken at midnight, so the range runs from seven days ago
                        // to the start of today. For example, on the 17th it is the 10th 00:00:00
                        // to the 17th 00:00:00.
                        DateTime LastWeek = DateTime.Now.AddDays(-7);
                        filterValue = string.Format("{0} to {1}", LastWeek.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), DateTime.Now.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        break;
                    case "last week":
                        DayOfWeek enddayOfWeek = DayOfWeek.Sunday;
                        DateTime endWeek = DateTime.Today;//Last Sunday

                        // Walks back from today to the most recent Sunday. If today is Sunday, the
                        // loop does not run and today is used.
                        while (endWeek.DayOfWeek != enddayOfWeek)
                            endWeek = endWeek.AddDays(-1);

                        // Last week runs from the Sunday seven days before that Sunday to the
                        // Saturday just before it. Example: on Wednesday the 17th, the loop stops
                        // on Sunday the 14th, giving Sunday the 7th to Saturday the 13th.
                        DateTime ebeginWeek = endWeek.AddDays(-7);
                        DateTime eaendWeek = endWeek.AddDays(-1);    //Last Saturday
                        filterValue = string.Format("{0} to {1}", ebeginWeek.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), eaendWeek.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        break;
                    case "this week":
                        DayOfWeek dayOfWeek = DayOfWeek.Sunday;
                        DateTime beginWeek = DateTime.Today;  //Last Sunday

                        // Finds the Sunday that starts the current week, which is today itself
                        // when today is Sunday.
                        while (beginWeek.DayOfWeek != dayOfWeek)
                            beginWeek = beginWeek.AddDays(-1);

                        // The week ends six days after its Sunday, so the range is always Sunday
                        // to Saturday, even when some of those days are still ahead.
                        DateTime endWeek1 = beginWeek.AddDays(6);
                        filterValue = string.Format("{0} to {1}", beginWeek.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), endWeek1.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        break;

                    case "incremental":
                        try
                        {
                            // QueryTime.xml is read from queryTimeFolder on every call. A missing
                            // file or bad XML throws, is logged in this inner catch, and leaves
                            // the filter empty.
                            XPathDocument XPathDocument = new XPathDocument(queryTimeFolder + "\\QueryTime.xml");
                            XPathNavigator XPathNavigator = XPathDocument.CreateNavigator();
                            // Entries are keyed by the recipient address and the folder id's text
                            // joined with an underscore. Only the StartTime of a matching entry is
                            // used. With no match the filter stays empty; it does not fall back to
                            // the passed value.
                            if (XPathNavigator.Select("//QueryTime[FolderId = '" + String.Format("{0}_{1}", recipientSmtp, folderId) + "' ]/StartTime", CreateNamespaceManager()).Count > 0)
                            {
                                // The stored time is read with the invariant culture and written
                                // back out with the invariant culture, so the slashes are literal
                                // here, as in the other cases.
                                filterValue = Convert.ToDateTime(XPathNavigator.SelectSingleNode("//QueryTime[FolderId = '" + String.Format("{0}_{1}", recipientSmtp, folderId) + "' ]/StartTime", CreateNamespaceManager()).Value, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("SPToDataSOurce", "fetchitemcollection()_historyPath", ex.Message);
                        }
                        break;
                    case "last month":
                        // Counts back from the first of this month: one month back is the start of
                        // last month, and one day back is its last day. For example, from the
                        // first of March the range is 1 February to 28 or 29 February.
                        DateTime firstOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime startDate = firstOfMonth.AddMonths(-1);
                        DateTime endDate = firstOfMonth.AddDays(-1);
                        filterValue = string.Format("{0} to {1}", startDate.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), endDate.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        break;
                    case "this month":
                        DateTime startDate1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // DaysInMonth gives the last day, so the range covers the whole calendar
                        // month, including days not yet reached.
                        DateTime endDate1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        filterValue = string.Format("{0} to {1}", startDate1.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), endDate1.Date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                        break;
                    default:
                        // Any other condition passes the caller's value through unchanged.
                        filterValue = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDateRange", ex.Message);
            }
            return filterValue;
        }

        private XmlNamespaceManager CreateNamespaceManager()
        {
            // A new name table and manager are built on each call. The prefixes atom and a map to
            // the same Atom namespace, so either one can be used in a query.
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
            namespaceManager.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            namespaceManager.AddNamespace("d", "http://schemas.microsoft.com/ado/2007/08/dataservices");
            namespaceManager.AddNamespace("m", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            namespaceManager.AddNamespace("a", "http://www.w3.org/2005/Atom");
            namespaceManager.AddNamespace("georss", "http://www.georss.org/georss");
            namespaceManager.AddNamespace("gml", "http://www.opengis.net/gml");
            return namespaceManager;
        }

        /// <summary>
        /// Checks the ppermission for the current account
        /// </summary>
        /// <param name="service"></param>
        /// <param name="primaryEmailAddress"></param>
        /// <returns></returns>
        private bool TryImpersonateUser(ExchangeService service, string primaryEmailAddress)
        {
            try
            {
                // A list of addresses joined by || is reduced to its first entry before
                // impersonating.
                if (primaryEmailAddress.Contains("||"))
                    primaryEmailAddress = primaryEmailAddress.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries)[0];

                // Impersonation is set on the caller's service object before the probe and is not
                // cleared on failure, so later calls on this service keep it.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, primaryEmailAddress);
                try
                {
                    // Removing then adding replaces any anchor header already present. Any error
                    // here is ignored so that the probe still runs.
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", primaryEmailAddress);
                }
                catch { }
                // Binding the Junk Email folder of the impersonated mailbox is the actual test.
                // Success means the account can reach that mailbox; any exception means it cannot,
                // and false is returned.
                Folder workFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                // The same message is written under two module names.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "checkimpersonation", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Button handler that ends the export only after the user confirms. Answering No leaves
        /// the export running.
        /// </summary>
        private void ConfirmEndExport(object sender, EventArgs e)
        {

            if (MessageBox.Show("Are you sure you want to end this export?", "End Export", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                OnExportCompleted();
            }


        }
        /// <summary>
        /// Checks the evaluation status of the product
        /// </summary>
        /// <param name="blnRegisterProduct"></param>
        /// <returns></returns>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Starts true and becomes false only on an expired period, an Expired type, or a
            // failure inside the inner try. An exception reaching the outer handler leaves it as
            // it was.
            bool functionReturnValue = true;

            try
            {

                Fennodex_LicEvaluation objLicenseEvaluation = new Fennodex_LicEvaluation();
              
                // The evaluation object is pointed at a folder under the common application-data
                // folder.
                string appPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x";
                // This local variable shadows the class's logFolder, so the log path built below
                // does not change the field.
                string logFolder = getLogFOlder();

                try
                {
                    if ((objLicenseEvaluation != null))
                    {
                        objLicenseEvaluation.SetAppPath(appPath);
                        objLicenseEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                        objLicenseEvaluation.ProductShortName = "Office 365 Suite";
                        objLicenseEvaluation.ProductVersion = "6.3";
                        objLicenseEvaluation.ModuleName = strModuleName;
                        objLicenseEvaluation.ModuleVersion = strModuleVersion;

                        logFolder = getLogFOlder();
                        objLicenseEvaluation.ProductLogFilePath = string.Format(@"{0}\Log\Pelvera Office 365 Management Suite ErrorLog.txt", logFolder);

                        objLicenseEvaluation.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool customerreload = false;
                        objLicenseEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref customerreload);
                        short rc = 0;
                        // Registration path: a non-zero result is stored as the evaluation type in
                        // both static stores. A zero result leaves whatever type was stored
                        // earlier.
                        if (blnRegisterProduct)
                        {
                            rc = (short)objLicenseEvaluation.RegisterProduct();
                            if (rc != 0)
                            {
                                SPOnlineReporter.SPProduct.gFennodexEvalType = (SPOnlineReporter.SPProduct.FENNODEXEvalType)rc;
                                MailSuite.Support.Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)rc;
                            }
                        }
                        else
                        {
                            // Otherwise the evaluation is run once for each store with a flag of
                            // 1, and each store takes the result of its own call.
                            rc = 1;
                            SPOnlineReporter.SPProduct.gFennodexEvalType = (SPOnlineReporter.SPProduct.FENNODEXEvalType)objLicenseEvaluation.Evaluation("Office 365 Suite", "6.3", rc);
                            MailSuite.Support.Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)objLicenseEvaluation.Evaluation("Office 365 Suite", "6.3", rc);
                        }


                        try
                        {
                            // Only the named modules read limits, and other module names leave all
                            // limits untouched. Each limit is looked up by name in LicenseLimit
                            // and parsed as an integer, and a missing or non-numeric value sets
                            // that module's limit to 0.
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(objLicenseEvaluation.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(objLicenseEvaluation.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(objLicenseEvaluation.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(objLicenseEvaluation.LicenseLimit["records"]);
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
                                    // Export needs all three keys. If any lookup or parse fails,
                                    // all three limits are reset to 0, including those already
                                    // parsed.
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(objLicenseEvaluation.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(objLicenseEvaluation.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(objLicenseEvaluation.LicenseLimit["subfolders"]);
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
                                    // Manager reads five limits. One failure resets all five to 0,
                                    // as in the export case.
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(objLicenseEvaluation.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(objLicenseEvaluation.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(objLicenseEvaluation.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(objLicenseEvaluation.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(objLicenseEvaluation.LicenseLimit["user accounts"]);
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
                        }
                        catch { }


                        // License type, names and customer are copied whatever the evaluation type
                        // turned out to be.
                        SPOnlineReporter.SPProduct.gstrLicenseType = objLicenseEvaluation.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType = objLicenseEvaluation.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = objLicenseEvaluation.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = objLicenseEvaluation.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = objLicenseEvaluation.CustomerName;
                        // The expiry flag is read before the switch, so the FENNODEX_Expired case
                        // can still force it true afterwards.
                        SPOnlineReporter.SPProduct.gblnEvalExpired = objLicenseEvaluation.IsEvalPeriodExpired;

                        // An expired evaluation period alone makes the result false, whatever the
                        // type.
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                        {
                            functionReturnValue = false;
                        }
                        // The type decides the period fields. Expired forces the expired flag.
                        // EvalAvailable and Standard fill in the total period, and the current day
                        // only when not expired. EvalAvailable also builds the evaluation
                        // messages; for example, a total of 30 gives a message starting This is a
                        // 30-day evaluation version.
                        switch (SPOnlineReporter.SPProduct.gFennodexEvalType)
                        {
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Expired:
                                //User cannot access the product - Even during the configuration
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLicenseEvaluation.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;

                                functionReturnValue = false;
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_EvalAvailable:
                                //User can access the product - Even during the configuration
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLicenseEvaluation.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = objLicenseEvaluation.GetNthDay();
                                }
                                SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Standard:
                                //User can access the product - Even during the configuration
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLicenseEvaluation.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = objLicenseEvaluation.GetNthDay();
                                }
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Corporate:
                                //User can access the product - Even during the execution
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_NotEvalVersion:
                                //User can access the product - Even during the execution
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                        }


                        objLicenseEvaluation = null;
                        // Full-version status is recomputed from the type after the switch.
                        // Corporate, Standard, Standard_GovtUs and NotEvalVersion give true; every
                        // other type, including EvalAvailable and Expired, gives false.
                        if (SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Corporate | SPOnlineReporter.SPProduct.gFennodexEvalType ==SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Standard | SPOnlineReporter.SPProduct.gFennodexEvalType ==SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_Standard_GovtUs | SPOnlineReporter.SPProduct.gFennodexEvalType ==SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_NotEvalVersion)
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }


                    }
                }
                catch (Exception)
                {
                    // Any failure while setting up or querying the evaluation shows a
                    // configuration warning and makes the result false.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    if ((objLicenseEvaluation != null))
                    {
                        objLicenseEvaluation = null;
                    }
                    functionReturnValue = false;
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Reads the CSV Data from the CSV file
        /// </summary>
        /// <param name="csvpath"></param>
        /// <param name="logpath"></param>
        /// <returns></returns>
        private string[] ReadCsvData(string csvpath, string logpath)
        {
            string contents = null;
            string[] csvData = null;
            // This timestamp, to the second, names the temporary file written below.
            string dt = DateTime.Now.ToString("yyyyMMdd-hhmmss", CultureInfo.InvariantCulture);
            string tempcsvpath = string.Empty;

            try
            {
                // The extension chooses the reader, case-insensitively. Any other extension
                // returns null.
                if (Path.GetExtension(csvpath).ToLower() == ".csv")
                {
                    // FileShare.ReadWrite lets the file be read while another process has it open
                    // for writing.
                    using (FileStream fs = new FileStream(csvpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader read = new StreamReader(fs))
                        {
                            read.DiscardBufferedData();
                            contents = "";
                            contents = read.ReadToEnd();

                            // Quoted files are rewritten so that commas inside quotes become ^^
                            // and only field separators stay commas. Example: "a,b","c" becomes
                            // "a,b"|"c", then "a^^b"|"c", then "a^^b,"c", then "a^^b,c", and
                            // finally a^^b,c.
                            if (contents.StartsWith("\""))
                            {
                                contents = contents.Replace("\"" + ",", "\"" + "|");
                                contents = contents.Replace(",", "^^");
                                contents = contents.Replace("\"" + "|", ",");
                                contents = contents.Replace("," + "\"", ",");
                                contents = contents.Replace("\"", "");

                                read.DiscardBufferedData();
                                read.Close();
                            }
                        }

                        fs.Dispose();
                    }

                    // The text is written to a timestamped file in the log folder and read back
                    // only to split it into lines. Blank lines are kept here, unlike the .txt
                    // case.
                    tempcsvpath = string.Format(@"{0}\{1}_{2}.csv", logpath, "tempcsv", dt);
                    File.WriteAllText(tempcsvpath, contents);
                    csvData = File.ReadAllLines(tempcsvpath);

                    if (System.IO.File.Exists(tempcsvpath))
                    {
                        File.Delete(tempcsvpath);
                    }
                }
                else if (Path.GetExtension(csvpath).ToLower() == ".txt")
                {
                    csvData = File.ReadAllLines(csvpath);
                    // Empty lines are dropped, but lines holding only spaces are kept.
                    csvData = csvData.Where(item => !string.IsNullOrEmpty(item)).ToArray();
                }
                else if (Path.GetExtension(csvpath).ToLower() == ".xlsx")
                {
                    // Only the first column of the first sheet is used. Values are kept once each,
                    // in the order first seen. A null table throws in the loop, and null is
                    // returned.
                    DataTable contentTable = ConvertExcelToDataTable(csvpath);

                    List<String> l = new List<String>();

                    foreach (DataRow dataRow in contentTable.Rows)
                    {
                        try
                        {
                            // An empty cell gives an empty string, which is added once like any
                            // other value. A row that throws is skipped.
                            if (dataRow[0] != null && !l.Contains(dataRow[0].ToString()))
                            {
                                l.Add(dataRow[0].ToString());
                            }
                        }
                        catch { }
                    }

                    csvData = l.ToArray();
                }

                return csvData;
            }
            catch (Exception ex)
            {
                // On an exception this returns whatever csvData held, which is null unless the
                // failure came after the lines were read.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ReadCSVData", ex.Message);
            }
            return csvData;
        }

        public System.Data.DataTable ConvertExcelToDataTable(string FilePath)
        {
            System.Data.DataTable dtexcel = new System.Data.DataTable();
            string strConn = string.Empty;

            try
            {
                // Sheet names are read first. A null result throws at Length, and the outer catch
                // returns null.
                string[] sheetNames = GetExcelSheetNames2(FilePath);
                if (sheetNames.Length > 0)
                {
                    // Only a path ending in .xlsx, checked case-sensitively after trimming, gets a
                    // connection string, and the provider is chosen by operating system bitness.
                    // HDR=No reads the first row as data, and IMEX=1 reads mixed columns as text.
                    if (FilePath.Trim().EndsWith(".xlsx"))
                        if (System.Environment.Is64BitOperatingSystem)
                        {
                            strConn = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml;HDR=No;IMEX=1\";", FilePath);
                        }
                        else
                        {
                            strConn = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=No;IMEX=1\";", FilePath);
                        }

                    System.Data.OleDb.OleDbConnection con = null;
                    System.Data.OleDb.OleDbCommand cmd = null;
                    System.Data.OleDb.OleDbDataAdapter oleda = null;
                    try
                    {
                        con = new System.Data.OleDb.OleDbConnection(strConn);
                        con.Open();
                        // Reads the sheet named in the first row of the schema table.
                        cmd = new System.Data.OleDb.OleDbCommand(string.Format("SELECT * FROM [{0}]", sheetNames[0]), con);
                        cmd.CommandType = System.Data.CommandType.Text;
                        oleda = new System.Data.OleDb.OleDbDataAdapter(cmd);
                        oleda.Fill(dtexcel);
                    }
                    catch (Exception exc)
                    {
                        // Errors while opening or filling are written to the console, and the
                        // table is returned as far as it was filled, possibly empty.
                        Console.WriteLine(exc.ToString());
                        Console.ReadLine();
                    }
                    finally
                    {
                        // Cleanup closes and disposes the connection, command and adapter,
                        // whatever happened above.
                        if (con.State == ConnectionState.Open)
                            con.Close();

                        con.Dispose();
                        cmd.Dispose();
                        oleda.Dispose();

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("XlsxToTable", "GetExcelSheetNames()", ex.Message);
                return null;
            }
            return dtexcel;
        }

        private string[] GetExcelSheetNames2(string fileName)
        {
            System.Data.OleDb.OleDbConnection objConn = null;
            System.Data.DataTable dt = null;
            string strConn = string.Empty;
            try
            {
                // Same provider choice as ConvertExcelToDataTable, but without the .xlsx check on
                // the path.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    strConn = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml;HDR=No;IMEX=1\";", fileName);
                }
                else
                {
                    strConn = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=No;IMEX=1\";", fileName);
                }

                objConn = new System.Data.OleDb.OleDbConnection(strConn);
                objConn.Open();
                // Get the data table containing the schema
                dt = objConn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);
                // A missing schema table gives null, and the caller then fails on Length.
                if (dt == null)
                {
                    return null;
                }
                // Add the sheet name to the string array.
                string[] excelSheets = new string[dt.Rows.Count];
                int i = 0;
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    try
                    {
                        // Names are stored in schema-table order. Any row that throws makes the
                        // whole result null.
                        excelSheets[i] = row["TABLE_NAME"].ToString();
                        i++;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("XlsxToTable", "GetExcelSheetNames()", ex.Message);
                        return null;
                    }

                }
                return excelSheets;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("XlsxToTable", "GetExcelSheetNames()", ex.Message);
                return null;
            }
            finally
            {
                // Clean up.
                if (objConn != null)
                {
                    // Runs on every exit, including the early null returns, so the workbook
                    // connection is always released.
                    objConn.Close();
                    objConn.Dispose();
                }
                if (dt != null)
                {
                    dt.Dispose();
                }
            }
        }

        private bool IsProxyConfigured()
        {
            bool status = false;

            try
            {
                // True only when the default proxy has an address. A missing address throws and is
                // reported as false.
                if (System.Net.WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    status = true;
                }
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        [AsyncStateMachine(typeof(RunStateMachine))]
        private System.Threading.Tasks.Task RunAsync()
        {
            // RunStateMachine holds the method's state. The value -1 marks it as not yet started,
            // and owner gives it access to this form.
            RunStateMachine stateMachine = default(RunStateMachine);
            stateMachine.owner = this;
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder builder = stateMachine.builder;
            // Start runs the first step on the calling thread until it first waits. The returned
            // task completes when the state machine finishes.
            builder.Start<RunStateMachine>(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>
        /// Runs ExportItemToPst for one item and discards any exception, so one failing item does
        /// not stop the caller. The return value is always null.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Task ExecuteTaskSafely(RequiredProperties calItem)
        {
            try
            {
                ExportItemToPst(calItem);
            }
            catch (Exception)
            { }

            return (null);
        }

        public  bool ContainsUnicodeCharacter(string input)
        {
            // Stays false when input is null, because the exception is swallowed.
            bool status = false;

            try
            {
            // True when any character lies strictly between the two bounds; a character equal to
            // either bound does not count.
            status = input.Any(c => (char)65280 < c && c < (char)65520); // full-width latin, etc.

            }
            catch
            {}
            return status;
        }

        #endregion

    }

}
