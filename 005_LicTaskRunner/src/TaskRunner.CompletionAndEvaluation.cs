/*
 * Finishes a background license-assignment run and supports it with the helpers it needs. When the
 * worker ends, OnWorkerCompleted freezes the elapsed-time display, records the outcome through
 * SaveTaskHistory and then closes the form. CheckEval runs a license evaluation and copies the
 * license type, limits and evaluation state into static fields of SPOnlineReporter.SPProduct and
 * MailSuite.Support.Valuestore, where other code reads them. getLogFOlder and SaveTaskHistory both
 * resolve their data folder from the AppdataFolder/Location entries of a shared settings.xml.
 * FindUser and FindUserRecursive walk the directory's paged user list, and
 * SetUsageLocationIfMissing uses them to fill in a user's usage location.
 */
using LicenseManager;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

using System.Xml.Linq;

using Pelvera.Office.Application.Logging;

namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        /// <summary>
        /// Handles the end of the background run. It stops the stopwatch and refresh timer before
        /// anything else, so the elapsed label keeps the final time. Either branch sets a status
        /// text and a result string and logs the outcome. The end time is then stamped, the history
        /// row is saved and the form is closed. Any exception is logged and swallowed, so in that
        /// case the form stays open.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.runStopwatch.Stop();
            refreshTimer.Stop();
            string strResult = string.Empty;
            try
            {
                // The cancel flag is set elsewhere during the run. Only this flag, not e.Cancelled
                // or e.Error, decides which outcome is recorded.
                if (taskCancelled)
                {
                    // Invoke marshals the label update onto the UI thread when this handler is
                    // raised on another thread. Otherwise the label is set directly.
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke(new MethodInvoker(delegate
                        {
                            statusLabel.Text = "Copy terminated.";
                        }));
                    }
                    else
                    {
                        statusLabel.Text = "License assignment terminated.";
                    }
                    strResult = "License assignment terminated";
                    // The log path is set again before every write because
                    // ErrorLog.ActiveErrorLogWriter is a shared writer and its path may have been
                    // changed since.
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Canceled");
                }
                else
                {
                    if (statusLabel.InvokeRequired)
                    {
                        statusLabel.Invoke(new MethodInvoker(delegate
                        {
                            statusLabel.Text = "Completed...";
                        }));
                    }
                    else
                    {
                        statusLabel.Text = "License assignment Complete...";
                    }
                    strResult = "License assignment Complete";
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Completed");
                }

                // endTime must be set before SaveTaskHistory, which reads the startTime and
                // endTime fields. The invariant culture keeps the date separators fixed, for
                // example "03/07/2024 14:05:09", whatever the regional settings are.
                endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                SaveTaskHistory(strResult);

                // The flag is cleared before closing so that a later run on this instance does not
                // start out marked as cancelled.
                taskCancelled = false;
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate
                    {
                        base.Close();
                         
                    }));
                }
                else
                {
                    base.Close();
                    
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "bgWork_RunWorkerCompleted", ex.Message);
            }
        }

        /// <summary>
        /// Builds a one-row TaskHistory table with task name, start time, end time and result, and
        /// writes it as TaskHistory.xml under Task History\License Manager\&lt;task
        /// name&gt;\&lt;historyTimestamp&gt;. The root folder is the Location of each AppdataFolder
        /// entry in settings.xml, or the common documents folder when that file is missing.
        /// Failures are logged and never thrown.
        /// </summary>
        private void SaveTaskHistory(string strResult)
        {
            try
            {
                DataTable dt = new DataTable("TaskHistory");

                DataRow dr = dt.NewRow();

                dt.Columns.Add("TaskName");
                dt.Columns.Add("StartTime");
                dt.Columns.Add("EndTime");
                dt.Columns.Add("TaskResult");

                dr["TaskName"] = this._TaskName;
                dr["StartTime"] = this.startTime;
                dr["EndTime"] = this.endTime;
                dr["TaskResult"] = strResult;

                dt.Rows.Add(dr);

                // AcceptChanges marks the row as unchanged, so the XML holds plain current values
                // and no pending-change state.
                dt.AcceptChanges();

                string PROGRAMDATAFOLDER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";

                // The Config folder is created up front so that later reads and writes of
                // settings.xml have a parent folder.
                if (!System.IO.Directory.Exists(PROGRAMDATAFOLDER))
                {
                    System.IO.Directory.CreateDirectory(PROGRAMDATAFOLDER);
                }

                string strSettingsFile = PROGRAMDATAFOLDER + "\\settings.xml";
                if (!System.IO.File.Exists(strSettingsFile))
                {
                    // WriteXml does not create missing folders. The task-name and timestamp
                    // folders must already exist, or the write throws and the outer catch logs it.
                    dt.WriteXml(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "Task History" + "\\" + "License Manager" + "\\" + _TaskName + "\\" + historyTimestamp + "\\" + "TaskHistory.xml");
                }
                else
                {
                    // A copy is written for every AppdataFolder element. If there are none,
                    // nothing is written and nothing is logged.
                    foreach (XElement xElem in XDocument.Load(strSettingsFile).Descendants("AppdataFolder"))
                    {
                        // Each destination has its own try block, so one bad or missing Location
                        // is logged and the remaining folders are still written.
                        try
                        {
                            dt.WriteXml(xElem.Element("Location").Value + "\\" + "Task History" + "\\" + "License Manager" + "\\" + _TaskName + "\\" + historyTimestamp + "\\" + "TaskHistory.xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerForm", "WriteTaskSettings", ex.Message);
            }

        }

        /// <summary>
        /// Refresh-timer tick handler. It shows the stopwatch time only while the stopwatch runs,
        /// so ticks that arrive after OnWorkerCompleted has stopped it leave the final value in
        /// place.
        /// </summary>
        private void UpdateElapsedTime(object sender, EventArgs e)
        {
            try
            {
                if(this.runStopwatch.IsRunning)
                { 
                    TimeSpan ts = this.runStopwatch.Elapsed;
                    // The format is days.hours:minutes:seconds with two digits each. For example,
                    // 90061 seconds, that is 1 day, 1 hour, 1 minute and 1 second, shows as
                    // "01.01:01:01".
                    elapsedLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
            }
            catch (Exception ex)
            {
                elapsedLabel.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log";
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }



        /// <summary>
        /// Runs either a product registration or an evaluation through the license object. It
        /// publishes the outcome in static fields, and the mode is chosen by blnRegisterProduct.
        /// The module name decides which per-module usage limits are read. The result starts as
        /// true and becomes false only when the evaluation period has expired, when the type is
        /// VSSEvalExpired, or when the inner block throws.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName="", string strModuleVersion="")
        {
            bool isLicenseEffective = true;
            try
            {
                ZalvaVik.Vss_LicEvaluation objLM = new ZalvaVik.Vss_LicEvaluation();

                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x";

                string strLogFolder = TaskRunner.getLogFOlder();
                try
                {
                    if (objLM != null)
                    {
                        // The app path and product properties are set before RegisterProduct or
                        // Evaluation is called, so that those calls see them.
                        objLM.SetAppPath(appDataPath);

                        objLM.ProductLongName = "Pelvera Office 365 Management Suite";
                        objLM.ProductShortName = "Office 365 Suite";
                        objLM.ProductVersion = "6.3";
                        objLM.ModuleName = strModuleName;
                        objLM.ModuleVersion = strModuleVersion;

                        short resultValue = -1;
                        string eventLogSettingsFolder = TaskRunner.getLogFOlder();

                        objLM.ProductLogFilePath = eventLogSettingsFolder + "\\Log\\" + "Pelvera Office 365 Management Suite ErrorLog.txt";

                        objLM.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool bMayNag = false;
                        objLM.SetProductTitle("Pelvera Office 365 Management Suite", ref bMayNag);

                        // In registration mode a zero result leaves both eval-type fields
                        // unchanged. Any other result is cast directly into both enum types, so
                        // the numbers must match their members.
                        if (blnRegisterProduct)
                        {
                            resultValue = (short)objLM.RegisterProduct();
                            if (resultValue != 0)
                            {
                                SPOnlineReporter.SPProduct.gVssEvalType = (SPOnlineReporter.SPProduct.VSSEvalType)resultValue;
                                MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)resultValue;
                            }
                        }
                        else
                        {
                            // In evaluation mode both static eval-type fields are overwritten,
                            // each by its own Evaluation call with the same pass-message status of
                            // 1.
                            short shtPassMessageStatus = 1;
                            SPOnlineReporter.SPProduct.gVssEvalType = objLM.Evaluation("Office 365 Suite", "6.1", shtPassMessageStatus);
                            MailSuite.Support.Valuestore.gVssEvalType = objLM.Evaluation("Office 365 Suite", "6.3", shtPassMessageStatus);
                        }

                        #region Limitation
                        try
                        {

                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(objLM.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(objLM.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(objLM.LicenseLimit["records"]);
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
                                    
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(objLM.LicenseLimit["records"]);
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
                                   
                                    // The three export limits share one try block. If any one
                                    // fails, all three are set to 0, even ones that were already
                                    // parsed.
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(objLM.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(objLM.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(objLM.LicenseLimit["subfolders"]);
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
                                    
                                    // The same rule holds here: one bad value among the five
                                    // manager limits resets all five to 0.
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(objLM.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(objLM.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(objLM.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(objLM.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(objLM.LicenseLimit["user accounts"]);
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
                        catch
                        {
                        }
                        #endregion

                        SPOnlineReporter.SPProduct.gstrLicenseType = objLM.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType = objLM.LicenseType;

                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = objLM.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = objLM.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = objLM.CustomerName;

                        // The expiry flag is read before the switch. The VSSEvalExpired case then
                        // sets it to true regardless.
                        SPOnlineReporter.SPProduct.gblnEvalExpired = objLM.IsEvalPeriodExpired;
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                        {
                            isLicenseEffective = false;
                        }

                        // The switch is driven by the SPProduct eval type only, not by the
                        // Valuestore one. Types that match no case leave these fields as they
                        // were.
                        switch (SPOnlineReporter.SPProduct.gVssEvalType)
                        {
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSSEvalExpired:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLM.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                isLicenseEffective = false;
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSSTrial:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLM.GetTotalPeriod();
                                if (SPOnlineReporter.SPProduct.gblnEvalExpired == false)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = objLM.GetNthDay();
                                }
                                // The message includes the period length. For example, a total
                                // period of 30 gives "This is a 30-day evaluation version of ..."
                                // and the expiry message is that text plus a trailing space.
                                SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + ' ';
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSSTrialTrend:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = objLM.GetTotalPeriod();
                                if (SPOnlineReporter.SPProduct.gblnEvalExpired == false)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = objLM.GetNthDay();
                                }
                                break;
                            // GB_IsCorporate is only ever set to true here and never reset, so a
                            // value from an earlier call remains.
                            case SPOnlineReporter.SPProduct.VSSEvalType.CorporateLicense:
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSSFullVersionNumericKey:
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                        }
                        objLM = null;
                        // This decides GB_FullVersion from the final eval type and overrides
                        // anything the switch set. It is true for Corporate, FullVersion,
                        // TrialTrend and FullVersionNumericKey, and false for every other type,
                        // including Trial and expired.
                        if ((SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.CorporateLicense) || (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSSFullVersion) || (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSSTrialTrend) || (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSSFullVersionNumericKey))
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (Exception exError)
                {
                    // The message box is modal, so CheckEval blocks until the user dismisses it.
                    // It then reports the license as not effective.
                    System.Windows.Forms.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                    if (objLM != null)
                    {
                        objLM = null;
                    }
                    isLicenseEffective = false;
                }
            }
            catch (Exception exe)
            {
                // Failures outside the inner block, such as constructing the license object, are
                // only logged and leave the result at its current value.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", exe.Message);
            }

            return isLicenseEffective;
        }

        /// <summary>
        /// Returns the root folder used for logs and task data. That is the Location of the
        /// AppdataFolder entry in settings.xml, or the common documents folder when the file is
        /// missing. The folder is created if it does not exist. Every exception is logged and the
        /// method still returns the value it had reached.
        /// </summary>
        public static string getLogFOlder()
        {
            string strLogFolder = string.Empty;
            try
            {
                string PROGRAMDATAFOLDER = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\" + "Config";

                if (!System.IO.Directory.Exists(PROGRAMDATAFOLDER))
                {
                    System.IO.Directory.CreateDirectory(PROGRAMDATAFOLDER);
                }

                string strSettingsFile = PROGRAMDATAFOLDER + "\\settings.xml";
                if (!System.IO.File.Exists(strSettingsFile))
                {
                    strLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite";
                }
                else
                {
                    // When there are several AppdataFolder elements, each one overwrites
                    // strLogFolder, so the last readable Location wins.
                    foreach (XElement xElem in XDocument.Load(strSettingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            strLogFolder = xElem.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // If settings.xml has no usable Location, strLogFolder is still empty.
                // Directory.CreateDirectory then throws on the empty path, the exception is
                // logged, and an empty string is returned.
                if (!System.IO.Directory.Exists(strLogFolder))
                {
                    System.IO.Directory.CreateDirectory(strLogFolder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return strLogFolder;
        }


        /// <summary>
        /// Looks up the spreadsheet row whose EmailAddress equals the item's UPN, using
        /// case-sensitive string equality. Only when the "set usage location" option is on and that
        /// row has no usage location does it change the directory user. The configured country name
        /// is converted to a code and the update is saved. Failures are logged to both sources and
        /// never thrown.
        /// </summary>
        private void SetUsageLocationIfMissing(ActiveDirectoryClient client, BulkUsersInformation item, string ALdomain, string strLogFilePath, List<UsersInformation> usersdata)
        {
            object UsageLocationFromExcel = string.Empty;

            try
            {
                IEnumerable<UsersInformation> _users = from UsersInformation in usersdata.Cast<UsersInformation>()
                                                       where UsersInformation.EmailAddress == item.UserPrincipalName
                                                       select UsersInformation;

                if (_users.ToList().Count > 0)
                {
                    // Only the first matching row is used. If there is no matching row, nothing is
                    // changed.
                    UsageLocationFromExcel = _users.ToList()[0].UsageLocation;
                    if ((licenseSettings.UsageLocationChecked == true) && (UsageLocationFromExcel == null))
                    {
                        User objUser = FindUser(item.UserPrincipalName, client);
                        objUser.UsageLocation = GetCountryCodeByName(licenseSettings.UsageLocation);
                        // Wait blocks until the directory update finishes. An update failure
                        // arrives here as an AggregateException and is logged by the catch.
                        objUser.UpdateAsync().Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "CheckforLocationSet", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "CheckforLocationSet", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }


        /// <summary>
        /// Finds a directory user by UPN, compared case-insensitively. It checks the first page of
        /// users and then, only if nothing matched, walks later pages through FindUserRecursive.
        /// The user is returned only when exactly one match was found. Otherwise the method logs
        /// "not found" and returns a new, empty User object rather than null.
        /// </summary>
        public User FindUser(string upn, ActiveDirectoryClient activeDirectoryClient)
        {
            User results = new User();
            List<IUser> users = null;
            try
            {
                // Result blocks on the asynchronous query. Any exception is caught below, which
                // leaves users null, or as the recursion left it, and the not-found path runs.
                users = activeDirectoryClient.Users.ExecuteAsync().Result.CurrentPage.Where(x => x.UserPrincipalName.ToLower() == upn.ToLower()).ToList();
                if (users.Count == 0)
                {
                    if (activeDirectoryClient.Users.ExecuteAsync().Result.MorePagesAvailable)
                        FindUserRecursive(ref users, activeDirectoryClient.Users.ExecuteAsync().Result, upn);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "FindUser", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FindUser", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
            results = new User();
            // A count of zero, a count of two or more, and null all fall to the not-found branch.
            if (users != null && users.Count == 1)
            {
                results = (User)users.First();
            }
            else
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Lictaskrunner", "FindUser", string.Format("User {0} not found in AD", upn));
            }
            return results;
        }

        /// <summary>
        /// Fetches the page after results and replaces users with that page's case-insensitive UPN
        /// matches. It recurses while that page has none and more pages exist, so it stops at the
        /// first page with a match or at the last page. Each extra page adds one level of
        /// recursion.
        /// </summary>
        private void FindUserRecursive(ref List<IUser> users, IPagedCollection<IUser> results, string UserPrincipalName)
        {
            try
            {
                IPagedCollection<IUser> nextPage = results.GetNextPageAsync().Result;
                users = nextPage.CurrentPage.Where(x => x.UserPrincipalName.ToLower() == UserPrincipalName.ToLower()).ToList();
                if (users.Count == 0)
                {
                    if (nextPage.MorePagesAvailable)
                        FindUserRecursive(ref users, nextPage, UserPrincipalName);
                }
            }
            catch (Exception ex)
            {
                // If fetching a page fails, users keeps its last assigned value, which is the
                // matches from the previous page or the caller's empty list.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Lictaskrunner", "GetRecursiveUser", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetRecursiveUser", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Standard form disposal. It releases the designer's components container only on explicit
        /// disposal, then lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
