/*
 * Checks the product license before a run and copies its type, record limits and messages into the
 * static SPOnlineReporter.SPProduct and Valuestore settings, and holds the timer, Stop-button,
 * task-history and designer code of the audit report form. getLogFOlder resolves the data folder
 * from a settings.xml file, or falls back to a shared-documents folder, and CheckEval builds its
 * log path from it. WriteTaskHistory reads the same settings file for its output path.
 * LoadCollectedMaxDates fills collectedDates with the newest Creation Date of each audit table,
 * from SQL Server or a per-tenant SQLite file, and TryGetMaxDate reads those entries to pick a
 * start date. The Stop button asks reportWorker to cancel, stamps completionTime and writes a
 * cancel row to the history file, while refreshTimer shows reportStopwatch's elapsed time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data;
using System.Xml.Linq;
using System.Threading;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.VisualBasic;

using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {
        #region "Variables"

        /// <summary>
        /// Static, so a single dictionary is shared by every instance of this form for the life of
        /// the process.
        /// </summary>
        public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Static flag that starts false and is shared by all instances of the form.
        /// </summary>
        private static bool isEvaluationLimited = false;
        #endregion
        #region "Check evaluation for the product"

        /// <summary>
        ///  Funtion to check the evaluation for the product. 
        /// </summary>
        /// <returns></returns>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Starts true and becomes false only when the evaluation has expired or the inner
            // block throws.
            bool blnResult = true;
            try
            {
                ZalvaVik.Vss_LicEvaluation objLic = new ZalvaVik.Vss_LicEvaluation();
                // A machine-wide folder under the common application data folder, not a per-user
                // one, handed to the license object through SetAppPath.
                string strEvaluationPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Pelvera\\" + "Pelvera Office 365 Management Suite" + "\\6x";
                try
                {
                    if (objLic != null)
                    {
                        objLic.SetAppPath(strEvaluationPath);

                        objLic.ProductLongName = "Pelvera Office 365 Management Suite";
                        objLic.ProductShortName = "Office 365 Suite";
                        objLic.ProductVersion = "6.3";
                        objLic.ModuleName = strModuleName;
                        objLic.ModuleVersion = strModuleVersion;

                        // The license object's log file sits in a Log subfolder of the data folder
                        // that getLogFOlder resolves.
                        string logFolder = getLogFOlder();
                        objLic.ProductLogFilePath = logFolder + @"\Log\Pelvera Office 365 Management Suite ErrorLog.txt";

                        objLic.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");

                        bool blnRetVal = false;
                        objLic.SetProductTitle("Pelvera Office 365 Management Suite", ref blnRetVal);

                        short intEvalType;
                        // Registration path: RegisterProduct's integer result is cast straight
                        // onto both VSSEvalType enums, so the two enums must keep matching numeric
                        // values.
                        if (blnRegisterProduct)
                        {
                            intEvalType = (short)objLic.RegisterProduct();

                            // A zero result leaves both global eval types as they were before this
                            // call.
                            if (!(intEvalType == 0))
                            {
                                SPOnlineReporter.SPProduct.gVssEvalType = (SPOnlineReporter.SPProduct.VSSEvalType)intEvalType;
                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType)intEvalType;
                            }
                        }
                        else
                        {
                            // Normal path: Evaluation is called twice with type 1, once for each
                            // global store, and each store takes the result of its own call.
                            intEvalType = 1;
                            SPOnlineReporter.SPProduct.gVssEvalType = objLic.Evaluation("Office 365 Suite", "6.3", intEvalType);
                            Valuestore.gVssEvalType = objLic.Evaluation("Office 365 Suite", "6.3", intEvalType);
                        }

                        // set the licence limits of the module
                        try
                        {
                            // The limits come from the license's LicenseLimit entries under the
                            // module name passed in. For example, "Exchange Reports" with a
                            // "records" entry of "500" sets ExchgEvalLimit to 500, and a missing
                            // or non-numeric entry sets it to 0. Any other module name leaves
                            // every limit unchanged.
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    Valuestore.ExchgEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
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
                                    Valuestore.SPEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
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
                                    Valuestore.AuditEvalLimit = int.Parse(objLic.LicenseLimit["records"]);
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
                                    Valuestore.TeamsRecordsLimit = int.Parse(objLic.LicenseLimit["records"]);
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
                                    // All three limits share one try block, so if "mailboxes"
                                    // parses to 50 but "public folders" fails, the catch resets
                                    // mailboxes to 0 as well.
                                    Valuestore.ExportMailBoxLimit = int.Parse(objLic.LicenseLimit["mailboxes"]);
                                    Valuestore.ExportPublicFolderLimit = int.Parse(objLic.LicenseLimit["public folders"]);
                                    Valuestore.ExportSubFolderLimit = int.Parse(objLic.LicenseLimit["subfolders"]);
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
                                    // As with the export limits, a failure on any one of these
                                    // five entries resets all five to 0, including those already
                                    // parsed.
                                    Valuestore.MgrMailboxLimit = int.Parse(objLic.LicenseLimit["mailboxes"]);
                                    Valuestore.MgrAdminRolesLimit = int.Parse(objLic.LicenseLimit["admin roles"]);
                                    Valuestore.MgrGroupLimit = int.Parse(objLic.LicenseLimit["groups"]);
                                    Valuestore.MgrRecordsLimit = int.Parse(objLic.LicenseLimit["records"]);
                                    Valuestore.MgrUserAccountLimit = int.Parse(objLic.LicenseLimit["user accounts"]);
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

                        // License type, names and the expired flag are copied whichever branch set
                        // the eval type, and whichever module limits were applied.
                        SPOnlineReporter.SPProduct.gstrLicenseType = objLic.LicenseType;
                        Valuestore.gstrLicenseType = objLic.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = objLic.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = objLic.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = objLic.CustomerName;
                        SPOnlineReporter.SPProduct.gblnEvalExpired = objLic.IsEvalPeriodExpired;

                        // An expired evaluation makes CheckEval return false even if the eval type
                        // below is not VSS_EXPIRED.
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                        {
                            blnResult = false;
                        }

                        // Eval types with no case here, such as VSS_FULL, only affect
                        // GB_FullVersion below.
                        switch (SPOnlineReporter.SPProduct.gVssEvalType)
                        {
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_EXPIRED:
                                {
                                    SPOnlineReporter.SPProduct.giMaxEvalDays = objLic.GetTotalPeriod();
                                    SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                    blnResult = false;
                                    break;
                                }

                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_EVALUATION:
                                {
                                    SPOnlineReporter.SPProduct.giMaxEvalDays = objLic.GetTotalPeriod();
                                    if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                    {
                                        // The current day of the evaluation is read only while it
                                        // has not expired.
                                        SPOnlineReporter.SPProduct.giNthEvalDay = objLic.GetNthDay();
                                    }

                                    // With a 30-day total period the message reads "This is a
                                    // 30-day evaluation version of ..." and the expiry message is
                                    // the same text plus a trailing space.
                                    SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                    SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                    break;
                                }

                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_FULL_OEM:
                                {
                                    SPOnlineReporter.SPProduct.giMaxEvalDays = objLic.GetTotalPeriod();
                                    if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                    {
                                        SPOnlineReporter.SPProduct.giNthEvalDay = objLic.GetNthDay();
                                    }
                                    break;
                                }

                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_CORPORATE:
                                {
                                    SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                    break;
                                }

                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_TRIAL:
                                {
                                    SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                    break;
                                }
                        }

                        objLic = null;
                        // This final test sets GB_FullVersion for every eval type, so it takes
                        // precedence over the value set in the VSS_TRIAL case. Corporate, full,
                        // full OEM and trial count as full versions. Evaluation, expired and any
                        // other type do not.
                        if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_CORPORATE || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_FULL || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_FULL_OEM || SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_TRIAL)
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Any failure while setting up or querying the license shows this dialog and
                    // returns false. Limits and globals already assigned before the failure keep
                    // their values.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    if (objLic != null)
                    {
                        objLic = null;
                    }
                    blnResult = false;
                }
            }
            catch (Exception ex)
            {
                // Reached only when code outside the inner try throws; the error is logged and
                // blnResult is returned as it stands.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }
            return blnResult;
        }
        #endregion

        #region "On Timer Tick"
        /// <summary>
        /// function to those duties which is tough to accomplish with the BackGround Worker's "DoWork" and "ReportProgress" events
        /// it is triggered with the interval and displays the elapsed time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void OnElapsedTimerTick(object sender, EventArgs e)
        {
            //Display Elapsed time
            try
            {
                // The label is refreshed only while the stopwatch runs, so after it stops the last
                // elapsed time stays on screen.
                if (reportStopwatch.IsRunning)
                {
                    TimeSpan ts = reportStopwatch.Elapsed;
                    // Days, hours, minutes and seconds are each padded to two digits, so 1 day 2 h
                    // 3 min 4 s shows as "01.02:03:04", which matches the designer's default
                    // "00.00:00:00".
                    subtitleLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
                }
            }
            catch (Exception ex)
            {
                // On any failure the label is blanked rather than left showing a stale time.
                subtitleLabel.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "ElapsedTimer_Tick", ex.Message);
            }
        }

        #endregion
        #region "get App Data Folderr"
        /// <summary>
        /// Returns the data folder and makes sure it exists. When Config\settings.xml is absent the
        /// folder is a subfolder of the common Documents folder. Otherwise it is the Location of
        /// the AppdataFolder elements in that file.
        /// </summary>
        public static string getLogFOlder()
        {
            string logfolder = string.Empty;
            try
            {
                string AppSettingsFolder;
                //Fetch the DB file path details from "Settings.xml" file which is available on "ApplicationSettings" folder. 
                AppSettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite","6x", "Config");
                // The Config folder is created even though this method only reads from it.
                if (!Directory.Exists(AppSettingsFolder))
                {
                    Directory.CreateDirectory(AppSettingsFolder);
                }

                string SettingsFile = AppSettingsFolder + "\\settings.xml";

                if (!File.Exists(SettingsFile))
                {
                    //document setttings
                    logfolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is read in turn, so the last one wins. An
                    // element without a Location child throws inside the inner try, is logged, and
                    // the previous value is kept.
                    foreach (XElement rs in XDocument.Load(SettingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            logfolder = rs.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("audittaskrunner", "getlogfolder", ex.Message);
                        }
                    }
                }
                // If the settings file has no usable AppdataFolder entry, logfolder is still empty
                // here. CreateDirectory then throws on the empty path, the outer catch logs it,
                // and an empty string is returned.
                if (!Directory.Exists(logfolder))
                {
                    Directory.CreateDirectory(logfolder);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("audittaskrunner", "getlogfolder()", ex.Message);
            }
            return logfolder;
        }
        #endregion
        #region "Copy Operations"
        /// <summary>
        /// Funtion to call when the button "End Task" clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void OnStopClick(object sender, EventArgs e)
        {
            try
            {
                // CancelAsync only raises CancellationPending; the worker's DoWork code must check
                // it and stop on its own, so the run may continue briefly.
                reportWorker.CancelAsync();
                RunOnce = true;

                // End time uses a fixed month/day/year 24-hour pattern with the invariant culture,
                // so the history file's format does not depend on the machine's regional settings.
                completionTime = System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                // The cancel entry is written before the UI changes, using completionTime set just
                // above as its end time.
                WriteTaskHistory("Report Canceled");
                // A click normally arrives on the UI thread and takes the else branch. The Invoke
                // branch covers calls made from another thread, where touching the controls
                // directly would throw.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        StatusLabel.Text = "Cancelling, Please wait...";
                        cancelButton.Enabled = false;
                    }));
                }
                else
                {
                    StatusLabel.Text = "Cancelling, Please wait...";
                    // Disabling the button prevents a second click from writing another cancel
                    // entry.
                    cancelButton.Enabled = false;
                }
            }
            catch (Exception ex1)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "btnEndTask_Click", ex1.Message);
            }
        }
        #endregion

        // Form Closing Event
        void OnFormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
        }



        /// <summary>
        /// Attached to FormClosed in InitializeComponent and left empty, so closing the form runs
        /// no cleanup here.
        /// </summary>
        private void OnFormClosed(System.Object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
        }


        #region TaskHistory
        /// <summary>
        /// Writes a one-row TaskHistory table with task name, start time (formattedNow), end time
        /// (completionTime) and the given result. WriteXml replaces any existing file, so the file
        /// holds only the latest result.
        /// </summary>
        private void WriteTaskHistory(string strResult)
        {
            try
            {
                System.Data.DataTable dtTaskDetails = new System.Data.DataTable("TaskHistory");
                System.Data.DataRow drTask = dtTaskDetails.NewRow();

                dtTaskDetails.Columns.Add("TaskName");
                dtTaskDetails.Columns.Add("StartTime");
                dtTaskDetails.Columns.Add("EndTime");
                dtTaskDetails.Columns.Add("TaskResult");

                drTask["TaskName"] = taskName;
                drTask["StartTime"] = formattedNow;
                drTask["EndTime"] = completionTime;
                drTask["TaskResult"] = strResult;

                dtTaskDetails.Rows.Add(drTask);
                dtTaskDetails.AcceptChanges();

                // Same Config\settings.xml lookup as getLogFOlder, repeated here so the history
                // goes to whatever data folder the settings name.
                string strAppSettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite","6x", "Config");
                if (!Directory.Exists(strAppSettingsFolder))
                {
                    Directory.CreateDirectory(strAppSettingsFolder);
                }
                string strSettingsFile = strAppSettingsFolder + "\\settings.xml";

                if (!File.Exists(strSettingsFile))
                {
                    // Without a settings file the history goes under the common Documents folder,
                    // in Task History\reportFolderName\taskName\logSubfolder. This method does not
                    // create that folder, so if it is missing WriteXml throws and the outer catch
                    // logs the error.
                    dtTaskDetails.WriteXml(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "Task History" + "\\" + reportFolderName + "\\" + taskName + "\\" + logSubfolder + "\\" + "TaskHistory.xml");
                }
                else
                {
                    // One file is written per AppdataFolder element, and a failure for one element
                    // is logged without stopping the others.
                    foreach (XElement rs in XDocument.Load(strSettingsFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            dtTaskDetails.WriteXml(rs.Element("Location").Value + "\\" + "Task History" + "\\" + reportFolderName + "\\" + taskName + "\\" + logSubfolder + "\\" + "TaskHistory.xml");
                        }
                        catch (Exception ex)
                        {
                            // The error log is pointed at the logFolder field's Log subfolder
                            // before each write to the log.
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder+"\\Log";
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
        #endregion
        #region getMaxAndFixDate

        /// <summary>
        /// Function to get Maximum and fix date
        /// </summary>
        /// <param name="datetable"></param>
        /// <param name="maxdate"></param>
        /// <returns></returns>
        private bool TryGetMaxDate(string datetable, ref DateTime maxdate)
        {
            bool parsed = false;
            try
            {
                string collecteddate = string.Empty;

                DateTime dtmax = fromDate.Value;

                // Each audit content type maps to the table key that LoadCollectedMaxDates stores.
                // An unknown type leaves collecteddate empty, so the method returns false and
                // maxdate is left untouched.
                switch (datetable)
                {
                    case "Audit.SharePoint":
                        collectedDates.TryGetValue("SharePointtbl", out collecteddate);
                        break;
                    case "Audit.AzureActiveDirectory":
                        collectedDates.TryGetValue("AzureActiveDirectorytbl", out collecteddate);
                        break;
                    case "Audit.Exchange":
                        collectedDates.TryGetValue("Exchangetbl", out collecteddate);
                        break;
                    case "Audit.General":
                        collectedDates.TryGetValue("Generaltbl", out collecteddate);
                        break;
                    case "DLP.All":
                        collectedDates.TryGetValue("DlpAlltbl", out collecteddate);
                        break;
                }
                // A missing key sets collecteddate to null and a database NULL is stored as an
                // empty string; both skip parsing and return false.
                if (!string.IsNullOrEmpty(collecteddate))
                {
                    parsed = DateTime.TryParse(collecteddate, out dtmax);

                    // A parsed date later than endDate leaves maxdate unchanged but still returns
                    // true. If the stored maximum is 20 days before now and endDate is today, the
                    // date is more than 7 days old, so maxdate becomes today minus 7 days. A
                    // maximum 2 days old is kept as its own date.
                    if (parsed && dtmax <= endDate.Value)
                    {
                        maxdate = dtmax.Date;
                        if (maxdate <= DateTime.Now.AddDays(-7.0))
                        {
                            maxdate = endDate.Value.Date.AddDays(-7.0);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getmaxdate", ex.Message);
            }

            // True means only that a stored date was parsed, not that maxdate was changed.
            return parsed;
        }
        #endregion
        /// <summary>
        /// Fills collectedDates with the newest Creation Date of each table, keyed by table name;
        /// TryGetMaxDate relies on these keys. The settings XML decides the source: SQL Server, or
        /// a per-tenant SQLite file. Each table is handled in its own try, so one bad table is
        /// logged and skipped.
        /// </summary>
        private void LoadCollectedMaxDates()
        {
            try
            {
                SPOnlineReporter.DatabaseSettings objDBSettings = new SPOnlineReporter.DatabaseSettings();
                string AppSettingsFolder = Common.getLogFOlder();
                string strItemsfileName = string.Format(@"{0}\{1}\{2}.XML", AppSettingsFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string strServerName = string.Empty;
                string strDBName = string.Empty;
                string strMode = string.Empty;
                short intAuth = 0;
                short intRetVal = 0;

                // Reads ServerSettings.XML for the tenant. intRetVal of 1 selects the SQL Server
                // path, and objConn then carries the connection.
                object objConn = objDBSettings.GetSqlServerSettingsFromXML(strItemsfileName, ref intAuth, ref strServerName, ref strMode, ref strDBName, ref intRetVal, taskDetails.TenantName);

                if (intRetVal == 1)
                {
                    SqlConnection objSqlcon = new SqlConnection();
                    objSqlcon = (SqlConnection)objConn;

                    List<string> lstTables = new List<string>();

                    SqlDataReader objsqldr = null;
                    // The connection must already be open; a closed one skips the queries and
                    // falls through to the close check.
                    if (objConn != null && objSqlcon.State == ConnectionState.Open)
                    {
                        // Only tables with a Workload column are treated as audit tables on SQL
                        // Server.
                        SqlCommand objtcmd = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", objSqlcon);
                        objsqldr = objtcmd.ExecuteReader();
                        objtcmd.Dispose();
                        while (objsqldr.Read())
                        {
                            lstTables.Add(objsqldr[0].ToString());
                        }

                        if (objsqldr.HasRows && lstTables.Count >= 1)
                        {
                            // The first reader is closed before the loop because the next command
                            // reuses the same connection, which cannot run a second command while
                            // a reader is still open on it.
                            objsqldr.Close();
                            foreach (string tables in lstTables)
                            {
                                try
                                {
                                    string strTable = tables;
                                    // Any ']' inside the name is doubled, so the name stays one
                                    // bracketed identifier in the query.
                                    SqlCommand objsqlcmd = new SqlCommand("select max([Creation Date]) from [" + strTable.Replace("]", "]]") + "]", objSqlcon);
                                    objsqldr = objsqlcmd.ExecuteReader();
                                    objsqlcmd.Dispose();
                                    while (objsqldr.Read())
                                    {
                                        // A NULL maximum, for an empty table, is stored as an
                                        // empty string. A table name already in collectedDates
                                        // makes Add throw, and the catch logs it and moves to the
                                        // next table.
                                        collectedDates.Add(strTable, objsqldr[0].ToString());
                                    }
                                    objsqldr.Close();
                                }
                                catch (Exception ex)
                                {
                                    // The reader is closed on failure as well, so the following
                                    // table's command can run on the same connection.
                                    if (objsqldr != null)
                                    {
                                        objsqldr.Close();
                                    }
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCollectedMaxDates", ex.Message);
                                }
                            }
                        }
                    }

                    if (objSqlcon.State == ConnectionState.Open)
                    {
                        objSqlcon.Close();
                    }
                }
                else
                {
                    // Without SQL Server settings, the per-tenant SQLite audit database is used
                    // instead.
                    string strQuery = string.Empty;

                    SqlConnection objSqlcon = null;
                    OleDbConnection objOleDbcon = null;
                    SQLiteConnection objSQLitecon = null;

                    SQLiteDataReader objsqldr = null;

                    strQuery = "GetAllValues2";

                    // The file is DB\AuditDB\GetAllValues2_<tenant>.sqlite under the data folder,
                    // so each tenant has its own database.
                    string dbPath = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", AppSettingsFolder, "DB", "AuditDB", strQuery, taskDetails.TenantName);

                    // Provider type 2 asks the helper for a SQLite connection, which comes back in
                    // objSQLitecon.
                    if (Common.OpenSQLConnection("", "", "", 0, "", out objSqlcon, out objOleDbcon, out objSQLitecon, 2, "CreateAuditReportTables", dbPath))
                    {
                        if (objSQLitecon != null && objSQLitecon.State == ConnectionState.Open)
                        {
                            List<string> lstTables = new List<string>();
                            // Unlike the SQL Server path, every table in the file is listed with
                            // no Workload filter. A table without a Creation Date column fails its
                            // query, and the error is logged.
                            lstTables = Common.GetAllTableNamesinDB(objSqlcon, objOleDbcon, objSQLitecon, 2);

                            if (lstTables.Count >= 1)
                            {
                                foreach (string tables in lstTables)
                                {
                                    try
                                    {
                                        string strTable = tables;
                                        // The name is quoted with single quotes, and any quote
                                        // inside it is doubled to stay part of the name.
                                        SQLiteCommand objSQLiteCmd = new SQLiteCommand("select max([Creation Date]) from '" + strTable.Replace("'", "''") + "'", objSQLitecon);
                                        objsqldr = objSQLiteCmd.ExecuteReader();
                                        objSQLiteCmd.Dispose();
                                        while (objsqldr.Read())
                                        {
                                            collectedDates.Add(strTable, objsqldr[0].ToString());
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCollectedMaxDates", ex.Message);
                                    }
                                }
                            }
                        }
                        // The connection is closed after all tables have been read.
                        if (objSQLitecon.State == ConnectionState.Open)
                        {
                            objSQLitecon.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetCollectedMaxDates", ex.Message);
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which owns refreshTimer, before the base
        /// form releases its controls.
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
        /// Builds the form's controls and wires its events. The Stop button calls OnStopClick,
        /// refreshTimer's Tick calls OnElapsedTimerTick, and reportWorker's DoWork, ProgressChanged
        /// and RunWorkerCompleted go to the worker handlers. The form's Load, FormClosing and
        /// FormClosed go to their handlers. reportWorker is created with cancellation support,
        /// which CancelAsync in OnStopClick needs. The progress bar uses marquee style, so it shows
        /// activity rather than a percentage.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditTaskRunner));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.headerPanel2 = new System.Windows.Forms.Panel();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.taskNameLabel = new System.Windows.Forms.Label();
            this.dateTimeLabel = new System.Windows.Forms.Label();
            this.elapsedLabel = new System.Windows.Forms.Label();
            this.dateLabel = new System.Windows.Forms.Label();
            this.categoryValueLabel = new System.Windows.Forms.Label();
            this.categoryLabel = new System.Windows.Forms.Label();
            this.copyProgressLabel = new System.Windows.Forms.Label();
            this.elapsedTimeLabel = new System.Windows.Forms.Label();
            this.subtitleLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.reportWorker = new System.ComponentModel.BackgroundWorker();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.headerPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.headerPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.headerPanel.Controls.Add(this.contentPanel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "panel2";
            this.headerPanel.Size = new System.Drawing.Size(503, 176);
            this.headerPanel.TabIndex = 5;
            // 
            // contentPanel
            // 
            this.contentPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.contentPanel.Controls.Add(this.headerPanel2);
            this.contentPanel.Controls.Add(this.elapsedLabel);
            this.contentPanel.Controls.Add(this.dateLabel);
            this.contentPanel.Controls.Add(this.categoryValueLabel);
            this.contentPanel.Controls.Add(this.categoryLabel);
            this.contentPanel.Controls.Add(this.copyProgressLabel);
            this.contentPanel.Controls.Add(this.elapsedTimeLabel);
            this.contentPanel.Controls.Add(this.subtitleLabel);
            this.contentPanel.Controls.Add(this.cancelButton);
            this.contentPanel.Controls.Add(this.progressBar);
            this.contentPanel.Controls.Add(this.StatusLabel);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Name = "panel3";
            this.contentPanel.Size = new System.Drawing.Size(501, 174);
            this.contentPanel.TabIndex = 10;
            // 
            // headerPanel2
            // 
            this.headerPanel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.headerPanel2.Controls.Add(this.pathTextBox);
            this.headerPanel2.Controls.Add(this.taskNameLabel);
            this.headerPanel2.Controls.Add(this.dateTimeLabel);
            this.headerPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel2.Location = new System.Drawing.Point(0, 0);
            this.headerPanel2.Name = "panel1";
            this.headerPanel2.Size = new System.Drawing.Size(499, 28);
            this.headerPanel2.TabIndex = 30;
            // 
            // pathTextBox
            // 
            this.pathTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pathTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pathTextBox.Location = new System.Drawing.Point(391, 7);
            this.pathTextBox.Name = "txtTaskValue";
            this.pathTextBox.ReadOnly = true;
            this.pathTextBox.Size = new System.Drawing.Size(100, 14);
            this.pathTextBox.TabIndex = 5;
            // 
            // taskNameLabel
            // 
            this.taskNameLabel.AutoSize = true;
            this.taskNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.taskNameLabel.Location = new System.Drawing.Point(310, 7);
            this.taskNameLabel.Name = "lblTaskName";
            this.taskNameLabel.Size = new System.Drawing.Size(72, 13);
            this.taskNameLabel.TabIndex = 4;
            this.taskNameLabel.Text = "Task Name:";
            // 
            // dateTimeLabel
            // 
            this.dateTimeLabel.AutoSize = true;
            this.dateTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dateTimeLabel.Location = new System.Drawing.Point(7, 7);
            this.dateTimeLabel.Name = "lblDateTime";
            this.dateTimeLabel.Size = new System.Drawing.Size(89, 13);
            this.dateTimeLabel.TabIndex = 1;
            this.dateTimeLabel.Text = "Date and Time";
            // 
            // elapsedLabel
            // 
            this.elapsedLabel.AutoSize = true;
            this.elapsedLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedLabel.Location = new System.Drawing.Point(81, 62);
            this.elapsedLabel.Name = "lblDestProvider";
            this.elapsedLabel.Size = new System.Drawing.Size(70, 13);
            this.elapsedLabel.TabIndex = 29;
            this.elapsedLabel.Text = "Processing...";
            // 
            // dateLabel
            // 
            this.dateLabel.AutoSize = true;
            this.dateLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dateLabel.Location = new System.Drawing.Point(7, 62);
            this.dateLabel.Name = "lblTaskDestination";
            this.dateLabel.Size = new System.Drawing.Size(53, 13);
            this.dateLabel.TabIndex = 28;
            this.dateLabel.Text = "Status:  ";
            // 
            // categoryValueLabel
            // 
            this.categoryValueLabel.AutoSize = true;
            this.categoryValueLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryValueLabel.Location = new System.Drawing.Point(81, 37);
            this.categoryValueLabel.Name = "lblSrcProvider";
            this.categoryValueLabel.Size = new System.Drawing.Size(113, 13);
            this.categoryValueLabel.TabIndex = 27;
            this.categoryValueLabel.Text = "Fetching categories...";
            // 
            // categoryLabel
            // 
            this.categoryLabel.AutoSize = true;
            this.categoryLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryLabel.Location = new System.Drawing.Point(7, 37);
            this.categoryLabel.Name = "lblTaskSrc";
            this.categoryLabel.Size = new System.Drawing.Size(68, 13);
            this.categoryLabel.TabIndex = 26;
            this.categoryLabel.Text = "Category:  ";
            // 
            // copyProgressLabel
            // 
            this.copyProgressLabel.AutoSize = true;
            this.copyProgressLabel.Location = new System.Drawing.Point(95, 87);
            this.copyProgressLabel.Name = "lblCOpyCurrentProgress";
            this.copyProgressLabel.Size = new System.Drawing.Size(0, 13);
            this.copyProgressLabel.TabIndex = 25;
            // 
            // elapsedTimeLabel
            // 
            this.elapsedTimeLabel.AutoSize = true;
            this.elapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedTimeLabel.Location = new System.Drawing.Point(7, 140);
            this.elapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.elapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.elapsedTimeLabel.TabIndex = 22;
            this.elapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // subtitleLabel
            // 
            this.subtitleLabel.AutoSize = true;
            this.subtitleLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subtitleLabel.Location = new System.Drawing.Point(95, 140);
            this.subtitleLabel.Name = "TimeLabel";
            this.subtitleLabel.Size = new System.Drawing.Size(67, 13);
            this.subtitleLabel.TabIndex = 21;
            this.subtitleLabel.Text = "00.00:00:00";
            // 
            // cancelButton
            // 
            this.cancelButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cancelButton.Location = new System.Drawing.Point(416, 135);
            this.cancelButton.Name = "btnEndTask";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "&Stop";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnStopClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(10, 106);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar1";
            this.progressBar.Size = new System.Drawing.Size(481, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StatusLabel.Location = new System.Drawing.Point(7, 87);
            this.StatusLabel.Name = "lblOverallProgress";
            this.StatusLabel.Size = new System.Drawing.Size(146, 13);
            this.StatusLabel.TabIndex = 0;
            this.StatusLabel.Text = "Collecting event traces...";
            // 
            // reportWorker
            // 
            this.reportWorker.WorkerReportsProgress = true;
            this.reportWorker.WorkerSupportsCancellation = true;
            this.reportWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BackgroundWorkerDoWork);
            this.reportWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OnReportProgressChanged);
            this.reportWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnReportWorkerCompleted);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Tick += new System.EventHandler(this.OnElapsedTimerTick);
            // 
            // AuditTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(503, 176);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "AuditTaskRunner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Audit Reports";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnFormClosed);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.headerPanel.ResumeLayout(false);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.headerPanel2.ResumeLayout(false);
            this.headerPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
