/*
 * Turns a DataTable of report rows into a CSV, XLSX or HTML file at a path chosen by the user.
 * Each of the two entry points first resolves a working export folder from settings.xml or a
 * default location. It then picks one of the three writers by the target file's extension. Each
 * writer fills in report headers and record-limit globals, has its exporter object write a
 * time-stamped temporary file, then copies that file to the target under the overwrite-or-rename
 * rule and deletes the temporary copy. Response-time reports take a separate header path that
 * reads date range, time limit and extension from instance fields, so ResponseTimeExporttoLocal
 * must store those fields before any writer runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Management;
using Microsoft.VisualBasic.MyServices;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using MailSuite.Support;
using System.Data.SQLite;
using System.IO;
using Pelvera.Office.Application;
using Pelvera.ReportServices;
using System.Windows.Controls.DataVisualization.Charting;
using Pelvera.Office.Application.Logging;
using Chart = System.Windows.Controls.DataVisualization.Charting.Chart;
using Title = System.Windows.Controls.DataVisualization.Title;

namespace Mail_Analytics
{
    /// <summary>
    /// Holds one exporter object per format plus the response-time header values, so a single
    /// instance carries state from the entry point into the writers and ResponseTimeHeaderValueSet.
    /// Exporter objects live for the whole instance and are reused across exports.
    /// </summary>
    public class ExportAnalyitcsExch
    {
        #region Variables and Declaration
        public string ResponseTimeSummaryTableName = string.Empty;
        /// <summary>
        /// Filled by ResponseTimeExporttoLocal from the caller's date-range object via ToString,
        /// and written as the "Selected Date Range" header by ResponseTimeHeaderValueSet.
        /// </summary>
        public string selectedDateRange = string.Empty;
        /// <summary>
        /// Filled by ResponseTimeExporttoLocal from the caller's limit object via ToString, and
        /// written as the "Response Time Limit" header by ResponseTimeHeaderValueSet.
        /// </summary>
        public string TimeLimit = string.Empty;
        #endregion

        #region Local variables
        /// <summary>
        /// The three exporters are instance fields, not locals, because ResponseTimeHeaderValueSet
        /// receives these same fields by ref and adds headers to them between the writer's own
        /// header calls and StartReportProcessing.
        /// </summary>
        private CustomExcelExport objExcel = new CustomExcelExport();
        private CustomCSVExport objCSV = new CustomCSVExport();
        private CustomHTMLExport objHtml = new CustomHTMLExport();
        /// <summary>
        /// When true, both entry points skip every format branch, so no file is written and nothing
        /// is logged.
        /// </summary>
        public bool blnChartReport;
        #endregion

        #region Local filepath
        /// <summary>
        /// Resolves the working export folder, then sends the table to the writer matching the
        /// target extension, compared case-insensitively. Only .csv, .xlsx and .html produce
        /// output; any other extension, or a path with none, returns quietly. Example: localPath
        /// "D:\out\mail.XLSX" gives ".XLSX", which lowers to ".xlsx" and calls WritetoXlsx.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, System.Windows.Controls.DataVisualization.Charting.Chart GetSummaryChart, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            try
            {
                // data retrieval and export to local code.

                var AppDatafolder = string.Empty;
                // The config folder lies under the machine-wide common application data folder and
                // is created if absent, so the settings.xml check below always runs against an
                // existing directory.
                string sContentFile = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!System.IO.Directory.Exists(sContentFile))
                {
                    System.IO.Directory.CreateDirectory(sContentFile);
                }

                var SettingsXML = sContentFile + "\\settings.xml";

                // With no settings.xml, the working folder falls back to an Export folder under
                // the common documents directory.
                if (!System.IO.File.Exists(SettingsXML))
                {
                    AppDatafolder = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    // Every AppdataFolder element is visited and each one overwrites
                    // AppDatafolder, so the last element that has a Location child decides the
                    // folder.
                    foreach (XElement location in XDocument.Load(SettingsXML).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder element with no Location child makes Element return
                            // null and .Value throw. That is caught per element and logged, and
                            // AppDatafolder keeps whatever an earlier element set.
                            AppDatafolder = string.Format("{0}\\{1}", location.Element("Location").Value, "Export");
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", exp.Message);
                        }
                    }
                }

                // If settings.xml has no usable AppdataFolder element, AppDatafolder is still
                // empty. Directory.Exists("") is false and CreateDirectory("") throws
                // ArgumentException, so the outer catch logs it and no export is attempted.
                if (!System.IO.Directory.Exists(AppDatafolder))
                {
                    System.IO.Directory.CreateDirectory(AppDatafolder);
                }


                // function of converting data to  .csv and  .xlsx

                string localUserpath = String.Empty;

                string fileExtension = Path.GetExtension(localPath);

                // The extension checks are separate ifs, not else-ifs, but an extension can match
                // only one of them, so at most one writer runs per call.
                if (!blnChartReport)
                {
                    // Export to csv format

                    if (fileExtension.ToLower() == ".csv")
                    {
                        // The temporary name carries a stamp in the form yyyy-MM-dd-hh-mm-ss. Here
                        // hh is a 12-hour clock with no AM/PM marker, so two exports twelve hours
                        // apart get the same stamp text.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.csv", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoCsv(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }


                    // Export to Excel format

                    if (fileExtension.ToLower() == ".xlsx")
                    {
                        // The XLSX temp file also uses the exportcsv_ prefix; only the extension
                        // tells the formats apart.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.xlsx", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoXlsx(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }


                    // Export to Html format

                    if (fileExtension.ToLower() == ".html")
                    {
                        // Same temp-name pattern as the other formats, with .html appended.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.html", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoHtml(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and nothing is rethrown, so the caller
                // cannot tell a failed export from a successful one.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", ex.Message);
            }
        }
        #endregion
        #region HTML
        /// <summary>
        /// Builds the HTML report in the temp file localUserpath, then moves it to localPath. The
        /// steps are: split off any record-limit suffix, map internal report IDs to display titles,
        /// add headers, set record-limit globals, run the exporter's Start/Append/End sequence, and
        /// copy under the overwrite rule. Any exception at any step is logged and swallowed; if it
        /// happens before the final delete, the temp file is left in the working folder.
        /// </summary>
        private void WritetoHtml(DataTable recordsTable, string localUserpath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            // method for exporting data to HTML
            string recordlimit = string.Empty;

            try
            {
                // A name like "Mailbox@30" carries a day count. Here recordlimit becomes "30 Days"
                // and reportName becomes "Mailbox". With several '@' signs, as in "a@b@c", the
                // first piece is the name and the last piece is the count.
                if (reportName.Contains('@'))
                {
                    recordlimit = reportName.Split('@').Last();
                    recordlimit += " Days";
                    reportName = reportName.Split('@').First();
                }

                // The shared mGlob globals are set before StartReportProcessing: the error-log
                // path here, then EvalCounter, LicenseType and EVAL_RECORD_COUNT below.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                #region write the data to html format

                // EvalCounter is shared and reset to zero at the start of every export, so counts
                // from an earlier export do not carry over.
                mGlob.EvalCounter = 0;
                objHtml.Productname = "Pelvera Office 365 Management Suite";
                objHtml.ProductVersion = "6.3";
                // The exporter writes to the temp path. The user's localPath is touched only by
                // the copy step after EndReportProcessing.
                objHtml.InputFileName = localUserpath;
                // Four internal response-time IDs are turned into display titles. After this chain
                // the raw IDs no longer appear in reportName, and the comparisons below match on
                // the display titles.
                if (reportName == "Response_Time_Shared_Mailbox_Summary")
                {
                    reportName = "Response Time Summary for Shared Mailbox";
                }
                else if (reportName == "Resp_Time_Summary")
                {
                    reportName = "Response Time Summary for Mailbox";
                }
                else if (reportName == "ResponseTimeSummaryDistributionGroup")
                {
                    reportName = "Response Time Summary for Distribution Group";
                }
                else if (reportName == "ResponseTimeformailsfromExternalusers")
                {
                    reportName = "Response Time for mails from External users";
                }



                // An empty report name skips every header, including the response-time headers,
                // and leaves the table as passed in.
                if (reportName != "")
                {
                    objHtml.AddReportHeader("Report Name", reportName);
                    // Reports that are not response-time reports get their extra headers from the
                    // shared Valuestore.responsetimesummaryexportHeader dictionary.
                    if (reportName != "Resp_Time_Summary" && reportName != "ResponseTimeSummaryDistributionGroup" && reportName != "Response_Time_Shared_Mailbox_Summary" && reportName != "Response Time Summary for Mailbox" && reportName != "Response Time Summary for Distribution Group" && reportName != "Response Time Summary for Shared Mailbox" && reportName != "ResponseTimeformailsfromExternalusers" && reportName != "Response Time for mails from External users")
                    {
                        foreach (KeyValuePair<string, string> _keyvalue in Valuestore.responsetimesummaryexportHeader)
                        {
                            // For the three traffic-log report IDs, each dictionary pair is
                            // written as its own header label and value.
                            if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Total") { objHtml.AddReportHeader(_keyvalue.Key, _keyvalue.Value); }
                            else
                            {
                                // For any other report, each pair becomes two headers. Example:
                                // the pair ("Last 7 days", "All") yields "Selected Date Range " =
                                // "Last 7 days" and "Selected Time value " = "All". The labels
                                // keep their trailing spaces.
                                objHtml.AddReportHeader("Selected Date Range ", _keyvalue.Key);
                                objHtml.AddReportHeader("Selected Time value ", _keyvalue.Value);
                            }
                        }
                    }

                    // For response-time reports the rows passed in are replaced by
                    // Valuestore.ReponseTimeReportrecordstable, so the recordsTable argument is
                    // ignored for them.
                    if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeSummaryDistributionGroup" || reportName == "Response_Time_Shared_Mailbox_Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox" || reportName == "ResponseTimeformailsfromExternalusers" || reportName == "Response Time for mails from External users")
                    {
                        // ResponseTimeHeaderValueSet picks the exporter by the extensionFiletype
                        // field, not by this method's format, so that field must hold ".html" for
                        // these headers to reach objHtml.
                        ResponseTimeHeaderValueSet(ref objCSV, ref objExcel, ref objHtml, reportName);
                        recordsTable = Valuestore.ReponseTimeReportrecordstable;
                    }
                    // The "Past N Days" header is added after any response-time headers, so it
                    // appears last among the headers.
                    if (!string.IsNullOrEmpty(recordlimit))
                    {
                        objHtml.AddReportHeader("Showing Records for the Past", recordlimit);
                    }
                }

                // Worked cases for the limit logic, using the limit for the current module: with
                // limit 0 and EvalRestriction false, IsEval is false and EVAL_RECORD_COUNT is -1;
                // with limit 0 and EvalRestriction true, IsEval is false and the count becomes 0;
                // with limit 500, IsEval keeps EvalRestriction and the count is 500.
                objHtml.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // Valuestore.CurrentModuleName picks the limit: ExchgEvalLimit for the first
                // module name, TeamsRecordsLimit for the second, and MgrRecordsLimit for any
                // other.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        objHtml.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    // This runs after the zero check, so when EvalRestriction is true it
                    // overwrites the -1 set just above with the limit value.
                    if ((EvalRestriction == true) || (Valuestore.ExchgEvalLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        objHtml.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.TeamsRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        objHtml.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.MgrRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
                // The exporter calls must stay in the order Start, Append, End; the file at
                // localUserpath is expected to be complete only after EndReportProcessing.
                objHtml.StartReportProcessing();

                // A non-empty UserReport sends the rows through the user-report append, which also
                // receives the UserReport string. Both calls take the table by ref.
                if (string.IsNullOrEmpty(UserReport))
                {
                    objHtml.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    objHtml.AppendUserReportDataFromDataTable(ref recordsTable, ref UserReport);
                }


                objHtml.EndReportProcessing("");

                // Overwrite for HTML
                #region Copy to Local Machine
                // Copy to local machine

                if (!System.IO.File.Exists(localPath))
                {
                    // When the target does not exist, the temp file is copied there and then
                    // deleted, with no overwrite rule involved.
                    System.IO.File.Copy(localUserpath, localPath);
                    System.IO.File.Delete(localUserpath);
                }
                else
                {
                    string directory = System.IO.Path.GetDirectoryName(localPath);
                    string filename = System.IO.Path.GetFileNameWithoutExtension(localPath);
                    string extension = System.IO.Path.GetExtension(localPath);

                    // Example: if "D:\out\mail.html" exists and rename is chosen, the copy goes to
                    // "D:\out\mail_<stamp>.html", where the stamp is the same yyyy-MM-dd-hh-mm-ss
                    // form used for the temp name.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newFilename = string.Format("{0}\\{1}_{2}{3}", directory, filename, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), extension);

                        // This copy does not overwrite, so if a file with the same stamped name
                        // already exists, for example from a second export within the same second,
                        // File.Copy throws and the outer catch logs it.
                        System.IO.File.Copy(localUserpath, newFilename);
                    }
                    else
                    {
                        // Any other OverwriteCondition rebuilds the original path from its
                        // directory, name and extension, and the copy below replaces the existing
                        // file.
                        string newFilename = string.Format("{0}\\{1}{2}", directory, filename, extension);

                        System.IO.File.Copy(localUserpath, newFilename, true);
                    }



                    // The temp file is deleted only after a successful copy; if the copy throws,
                    // execution jumps to the catch and the temp file remains.
                    System.IO.File.Delete(localUserpath);
                }

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
            }
        }
        #endregion
        #region Xlsx
        /// <summary>
        /// Same flow as WritetoHtml, aimed at objExcel. In addition it records the column count in
        /// mGlob.ExcelColumnCount and passes the table and UserReport by value rather than by ref.
        /// </summary>
        private void WritetoXlsx(DataTable recordsTable, string localUserpath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            // method for exporting data to .xlsx
            string recordlimit = string.Empty;

            try
            {
                // Same '@' split as in WritetoHtml: "Name@7" gives the header value "7 Days" and
                // the report name "Name".
                if (reportName.Contains('@'))
                {
                    recordlimit = reportName.Split('@').Last();
                    recordlimit += " Days";
                    reportName = reportName.Split('@').First();
                }

                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                #region write the data to Xlsx format

                // The shared eval counter is reset before this export, just as in the other
                // writers.
                mGlob.EvalCounter = 0;
                objExcel.Productname = "Pelvera Office 365 Management Suite";
                objExcel.productVersion = "6.3";
                // The Excel exporter writes to the temp path; the user's file is produced later by
                // the copy step.
                objExcel.InputFileName = localUserpath;
                // The same four ID-to-title mappings as in WritetoHtml, so all three writers show
                // the same titles.
                if (reportName == "Response_Time_Shared_Mailbox_Summary")
                {
                    reportName = "Response Time Summary for Shared Mailbox";
                }
                else if (reportName == "Resp_Time_Summary")
                {
                    reportName = "Response Time Summary for Mailbox";
                }
                else if (reportName == "ResponseTimeSummaryDistributionGroup")
                {
                    reportName = "Response Time Summary for Distribution Group";
                }
                else if (reportName == "ResponseTimeformailsfromExternalusers")
                {
                    reportName = "Response Time for mails from External users";
                }
                // The column count is taken from the table as passed in, before any response-time
                // swap.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                if (reportName != "")
                {
                    objExcel.AddReportHeader("Report Name", reportName);
                    if (reportName != "Resp_Time_Summary" && reportName != "ResponseTimeSummaryDistributionGroup" && reportName != "Response_Time_Shared_Mailbox_Summary" && reportName != "Response Time Summary for Mailbox" && reportName != "Response Time Summary for Distribution Group" && reportName != "Response Time Summary for Shared Mailbox" && reportName != "ResponseTimeformailsfromExternalusers" && reportName != "Response Time for mails from External users")
                    {
                        foreach (KeyValuePair<string, string> _keyvalue in Valuestore.responsetimesummaryexportHeader)
                        {
                            // Traffic-log report IDs write the dictionary pairs as-is; all other
                            // reports split each pair into date-range and time-value headers.
                            if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Total") { objExcel.AddReportHeader(_keyvalue.Key, _keyvalue.Value); }
                            else
                            {
                                objExcel.AddReportHeader("Selected Date Range ", _keyvalue.Key);
                                objExcel.AddReportHeader("Selected Time value ", _keyvalue.Value);
                            }
                        }
                    }
                    // Response-time titles route to ResponseTimeHeaderValueSet, which adds Excel
                    // headers only when extensionFiletype is ".xlsx".
                    if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeSummaryDistributionGroup" || reportName == "Response_Time_Shared_Mailbox_Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox" || reportName == "ResponseTimeformailsfromExternalusers" || reportName == "Response Time for mails from External users")
                    {
                        ResponseTimeHeaderValueSet(ref objCSV, ref objExcel, ref objHtml, reportName);
                        recordsTable = Valuestore.ReponseTimeReportrecordstable;
                        // The column count is recomputed because the table has just been replaced,
                        // and the replacement can have a different number of columns.
                        mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                    }
                    if (!string.IsNullOrEmpty(recordlimit))
                    {
                        objExcel.AddReportHeader("Showing Records for the Past", recordlimit);
                    }
                }

                // The same module-based limit logic as in WritetoHtml. With a zero limit IsEval is
                // forced false, and a nonzero limit always becomes EVAL_RECORD_COUNT.
                objExcel.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The module name chooses among ExchgEvalLimit, TeamsRecordsLimit and
                // MgrRecordsLimit; an unknown or empty module name falls to MgrRecordsLimit.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        objExcel.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.ExchgEvalLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        objExcel.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.TeamsRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        objExcel.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.MgrRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
                // Start, Append, End must run in this order on objExcel, as in the other writers.
                objExcel.StartReportProcessing();

                // The Excel append calls take the table and UserReport by value, unlike the HTML
                // and CSV exporters.
                if (string.IsNullOrEmpty(UserReport))
                {
                    objExcel.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    objExcel.AppendUserReportDataFromDataTable(recordsTable, UserReport);
                }


                objExcel.EndReportProcessing("");

                // Overwrite for XLSX

                #region Copy to Local Machine

                // Copy to local machine

                if (!System.IO.File.Exists(localPath))
                {
                    // When the target is absent, the temp file is copied straight to it and then
                    // removed.
                    System.IO.File.Copy(localUserpath, localPath);
                    System.IO.File.Delete(localUserpath);
                }
                else
                {
                    string directory = System.IO.Path.GetDirectoryName(localPath);
                    string filename = System.IO.Path.GetFileNameWithoutExtension(localPath);
                    string extension = System.IO.Path.GetExtension(localPath);

                    // The rename rule keeps the existing file and adds a time stamp to the new
                    // file's name. Any other condition overwrites the existing file.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newFilename = string.Format("{0}\\{1}_{2}{3}", directory, filename, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), extension);

                        // Copy without overwrite: an existing file with the same stamped name
                        // makes this throw, and the temp file is left behind.
                        System.IO.File.Copy(localUserpath, newFilename);
                    }
                    else
                    {
                        // The rebuilt name equals the original localPath, so this branch replaces
                        // the existing file in place.
                        string newFilename = string.Format("{0}\\{1}{2}", directory, filename, extension);

                        System.IO.File.Copy(localUserpath, newFilename, true);
                    }



                    // Reached only after a successful copy, so the temp file goes away only when
                    // the user's file has been written.
                    System.IO.File.Delete(localUserpath);
                }

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Logged under the XLSX writer's tag; the exception is not rethrown.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Adds response-time headers to exactly one exporter, chosen by the extensionFiletype
        /// field, with content chosen by Valuestore.ResponseTimeSummarySelectedMailType. The
        /// parameters are this instance's own exporter fields passed by ref. The header values come
        /// from the selectedDateRange and TimeLimit fields.
        /// </summary>
        private void ResponseTimeHeaderValueSet(ref CustomCSVExport objCSV, ref CustomExcelExport objExcel, ref CustomHTMLExport objHtml, string reportName)
        {
            // Only the CSV headers are cleared. This drops the "Report Name:" header WritetoCsv
            // added earlier; the HTML and Excel exporters keep the headers their writers already
            // added.
            objCSV.ReportHeaders.Clear();
            // objCSV gets this header whatever the extension, but for HTML and XLSX exports objCSV
            // is not processed afterward.
            objCSV.AddReportHeader("Report Name", reportName);
            // An empty filter adds only the date range and time limit. A null filter would throw
            // on ToLower, and that exception is caught and logged by the calling writer.
            if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "")
            {
                // Only ".csv", ".html" and ".xlsx", compared case-insensitively, add headers. Any
                // other value, including an empty extensionFiletype, adds nothing here.
                if (extensionFiletype.ToLower() == ".csv")
                {

                    objCSV.ReportName =reportName;
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if(extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType== "Responded Mails")
            {
                // "Responded Mails" is matched case-sensitively; the filter value itself becomes
                // the "Filtered by" header.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType== "Unresponded Automatic Mails")
            {
                // "Unresponded Automatic Mails" is also matched case-sensitively, so a value
                // differing only in case falls through to the later branches.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded Mails")
            {
                // Case-sensitive match for "Unresponded Mails"; the filter text is copied as-is
                // into "Filtered by".
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "none")
            {
                // The "none" filter is matched case-insensitively, and a fixed description is
                // written instead of the raw filter value.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by","Mails and their responses(None)");
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", "Mails and their responses(None)");
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", "Mails and their responses(None)");
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType == "Unresponded User Mails")
            {
                // Case-sensitive match for "Unresponded User Mails"; the headers are the same as
                // in the other filtered branches.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "responses within response time limit")
            {
                // This branch and the two after it compare lower-cased text, so any letter case of
                // these filter names matches. The original casing is still written to the header.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "responses exceeding response time limit")
            {
                // Case-insensitive match for the exceeding-limit filter; the same three headers as
                // the within-limit branch.
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }
            else if (Valuestore.ResponseTimeSummarySelectedMailType.ToLower() == "average response time")
            {
                // Last recognized filter. Any filter value not matched by any branch adds no
                // headers beyond the CSV "Report Name".
                if (extensionFiletype.ToLower() == ".csv")
                {
                    objCSV.ReportName = reportName;
                    objCSV.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objCSV.AddReportHeader("Selected Date Range", selectedDateRange);
                    objCSV.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".html")
                {
                    objHtml.ReportName = reportName;
                    objHtml.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objHtml.AddReportHeader("Selected Date Range", selectedDateRange);
                    objHtml.AddReportHeader("Response Time Limit", TimeLimit);
                }
                else if (extensionFiletype.ToLower() == ".xlsx")
                {
                    objExcel.Reportname = reportName;
                    objExcel.AddReportHeader("Filtered by", Valuestore.ResponseTimeSummarySelectedMailType);
                    objExcel.AddReportHeader("Selected Date Range", selectedDateRange);
                    objExcel.AddReportHeader("Response Time Limit", TimeLimit);
                }
            }

        }
        /// <summary>
        /// Set by ResponseTimeExporttoLocal from the target path's extension and read by
        /// ResponseTimeHeaderValueSet to choose which exporter receives the response-time headers.
        /// </summary>
        public string extensionFiletype = string.Empty;
        #region CSV
        /// <summary>
        /// Same flow as WritetoHtml, aimed at objCSV. The table and UserReport are passed by ref,
        /// and the first header label includes a trailing colon.
        /// </summary>
        private void WritetoCsv(DataTable recordsTable, string localUserpath, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport = "")
        {
            // method for exporting data to csv
            string recordlimit = string.Empty;

            try
            {
                // A trailing "@N" is moved out of the report name into a "Past N Days" header
                // added after the other headers.
                if (reportName.Contains('@'))
                {
                    recordlimit = reportName.Split('@').Last();
                    recordlimit += " Days";
                    reportName = reportName.Split('@').First();
                }

                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;

                #region write the data to csv format

                // Resets the shared counter before writing, as in the other two writers.
                mGlob.EvalCounter = 0;
                objCSV.Productname = "Pelvera Office 365 Management Suite";
                objCSV.ProductVersion = "6.3";
                // The CSV exporter writes to the temp path, which is copied to localPath after
                // EndReportProcessing.
                objCSV.InputFileName = localUserpath;
                // The same ID-to-title mapping as the other writers; the comparisons below rely on
                // the mapped titles.
                if (reportName == "Response_Time_Shared_Mailbox_Summary")
                {
                    reportName = "Response Time Summary for Shared Mailbox";
                }
                else if (reportName == "Resp_Time_Summary")
                {
                    reportName = "Response Time Summary for Mailbox";
                }
                else if (reportName == "ResponseTimeSummaryDistributionGroup")
                {
                    reportName = "Response Time Summary for Distribution Group";
                }
                else if (reportName == "ResponseTimeformailsfromExternalusers")
                {
                    reportName = "Response Time for mails from External users";
                }
                if (reportName != "")
                {
                    // For response-time reports this "Report Name:" header is removed by the clear
                    // in ResponseTimeHeaderValueSet and replaced by "Report Name" without a colon.
                    objCSV.AddReportHeader("Report Name:", reportName);
                    if (reportName != "Resp_Time_Summary" && reportName != "ResponseTimeSummaryDistributionGroup" && reportName != "Response_Time_Shared_Mailbox_Summary" && reportName != "Response Time Summary for Mailbox" && reportName != "Response Time Summary for Distribution Group" && reportName != "Response Time Summary for Shared Mailbox" && reportName != "ResponseTimeformailsfromExternalusers" && reportName != "Response Time for mails from External users")
                    {
                        foreach (KeyValuePair<string, string> _keyvalue in Valuestore.responsetimesummaryexportHeader)
                        {
                            // The three traffic-log IDs keep each pair as label and value; other
                            // reports get the "Selected Date Range " and "Selected Time value "
                            // pair of headers.
                            if (Valuestore.ReportId == "TrafficLogs_Inbound" || Valuestore.ReportId == "TrafficLogs_Outbound" || Valuestore.ReportId == "TrafficLogs_Total") { objCSV.AddReportHeader(_keyvalue.Key, _keyvalue.Value); }
                            else
                            {
                                objCSV.AddReportHeader("Selected Date Range ", _keyvalue.Key);
                                objCSV.AddReportHeader("Selected Time value ", _keyvalue.Value);
                            }
                        }
                    }

                    // Response-time reports take their headers from ResponseTimeHeaderValueSet,
                    // and their rows from Valuestore instead of the argument.
                    if (reportName == "Resp_Time_Summary" || reportName == "ResponseTimeSummaryDistributionGroup" || reportName == "Response_Time_Shared_Mailbox_Summary" || reportName == "Response Time Summary for Mailbox" || reportName == "Response Time Summary for Distribution Group" || reportName == "Response Time Summary for Shared Mailbox" || reportName == "ResponseTimeformailsfromExternalusers" || reportName == "Response Time for mails from External users")
                    {
                        ResponseTimeHeaderValueSet(ref objCSV, ref objExcel, ref objHtml, reportName);
                        recordsTable = Valuestore.ReponseTimeReportrecordstable;
                    }
                    if (!string.IsNullOrEmpty(recordlimit))
                    {
                        objCSV.AddReportHeader("Showing Records for the Past", recordlimit);
                    }
                }

                // IsEval starts from the caller's flag and can only be forced false, when the
                // chosen module limit is zero.
                objCSV.IsEval = EvalRestriction;
                mGlob.LicenseType = Valuestore.gstrLicenseType;
                // The module name picks the limit exactly as in WritetoHtml and WritetoXlsx, so
                // the three writers agree on record caps.
                if (Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (Valuestore.ExchgEvalLimit == 0)
                    {
                        objCSV.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.ExchgEvalLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.ExchgEvalLimit;
                    }
                }
                else if (Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (Valuestore.TeamsRecordsLimit == 0)
                    {
                        objCSV.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.TeamsRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.TeamsRecordsLimit;
                    }
                }
                else
                {
                    if (Valuestore.MgrRecordsLimit == 0)
                    {
                        objCSV.IsEval = false;
                        mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if ((EvalRestriction == true) || (Valuestore.MgrRecordsLimit != 0))
                    {
                        mGlob.EVAL_RECORD_COUNT = Valuestore.MgrRecordsLimit;
                    }
                }
                // objCSV runs Start, Append and End in this fixed order, with all headers and
                // globals already set.
                objCSV.StartReportProcessing();

                // An empty UserReport uses the plain append; otherwise the user-report append gets
                // both the table and UserReport by ref.
                if (string.IsNullOrEmpty(UserReport))
                {
                    objCSV.AppendDataFromDatatable(ref recordsTable);
                }
                else
                {
                    objCSV.AppendUserReportDataFromDatatable(ref recordsTable, ref UserReport);
                }


                objCSV.EndReportProcessing("");

                // Overwrite for CSV

                #region Copy to Local Machine

                // Copy to local machine

                if (!System.IO.File.Exists(localPath))
                {
                    // No existing target: copy the temp file into place and delete it.
                    System.IO.File.Copy(localUserpath, localPath);
                    System.IO.File.Delete(localUserpath);
                }
                else
                {
                    string directory = System.IO.Path.GetDirectoryName(localPath);
                    string filename = System.IO.Path.GetFileNameWithoutExtension(localPath);
                    string extension = System.IO.Path.GetExtension(localPath);

                    // With rename, an existing target is kept and the new file gets a stamped
                    // name. Example: "out.csv" becomes "out_<stamp>.csv" in the same directory.
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newFilename = string.Format("{0}\\{1}_{2}{3}", directory, filename, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"), extension);

                        System.IO.File.Copy(localUserpath, newFilename);
                    }
                    else
                    {
                        string newFilename = string.Format("{0}\\{1}{2}", directory, filename, extension);

                        // The overwrite branch copies onto the original path, replacing the
                        // existing file.
                        System.IO.File.Copy(localUserpath, newFilename, true);
                    }



                    // The temp file is deleted only when the copy above succeeded; a failed copy
                    // leaves it in the working folder.
                    System.IO.File.Delete(localUserpath);
                }

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Errors in any CSV step are logged with the message only, and the call returns
                // normally.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Entry point for response-time reports. It stores the date range, limit and target
        /// extension in instance fields, then runs the same folder resolution and extension
        /// dispatch as ExporttoLocal. The writers reach ResponseTimeHeaderValueSet, which reads
        /// those fields, so they must be set before dispatch. A null selecteddaterange or Limit
        /// throws on ToString and is logged by the catch.
        /// </summary>
        internal void ResponseTimeExporttoLocal(DataTable recordsTable, string localPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, string UserReport, string ReportType, object selecteddaterange, object Limit)
        {
            try
            {
                // data retrieval and export to local code.
                selectedDateRange = selecteddaterange.ToString();
                TimeLimit = Limit.ToString();
                var AppDatafolder = string.Empty;
                // Builds the same config folder path as ExporttoLocal and creates it when missing.
                string sContentFile = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(sContentFile))
                {
                    System.IO.Directory.CreateDirectory(sContentFile);
                }

                var SettingsXML = sContentFile + "\\settings.xml";

                if (!System.IO.File.Exists(SettingsXML))
                {
                    AppDatafolder = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    // As in ExporttoLocal, the last AppdataFolder element that has a Location
                    // child sets the working folder.
                    foreach (XElement location in XDocument.Load(SettingsXML).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            AppDatafolder = string.Format("{0}\\{1}", location.Element("Location").Value, "Export");
                        }
                        catch (Exception exp)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", exp.Message);
                        }
                    }
                }

                // An empty AppDatafolder, left when settings.xml has no usable element, makes
                // CreateDirectory throw, and the export stops in the catch.
                if (!System.IO.Directory.Exists(AppDatafolder))
                {
                    System.IO.Directory.CreateDirectory(AppDatafolder);
                }


                // function of converting data to  .csv and  .xlsx

                string localUserpath = String.Empty;

                // The extension is stored in the field, not a local, so ResponseTimeHeaderValueSet
                // can choose the matching exporter during the writer call.
                extensionFiletype = Path.GetExtension(localPath);

                // A chart report skips every writer here as well, while the date-range and limit
                // fields above are already updated.
                if (!blnChartReport)
                {
                    // Export to csv format

                    if (extensionFiletype.ToLower() == ".csv")
                    {
                        // Same temp-file naming as ExporttoLocal, with the 12-hour stamp and the
                        // exportcsv_ prefix.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.csv", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoCsv(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }


                    // Export to Excel format

                    if (extensionFiletype.ToLower() == ".xlsx")
                    {
                        // The XLSX temp file uses the same exportcsv_ prefix.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.xlsx", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoXlsx(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }


                    // Export to Html format

                    if (extensionFiletype.ToLower() == ".html")
                    {
                        // The HTML temp file follows the same naming pattern.
                        localUserpath = string.Format("{0}\\exportcsv_{1}.html", AppDatafolder, DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));

                        WritetoHtml(recordsTable, localUserpath, localPath, overwriteConditon, reportName, EvalRestriction, UserReport);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under this class and method name. Like the other catches, it does not
                // rethrow.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportAnalyticsExch", "ResponseTimeExporttoLocal", ex.Message);
            }
        }
    }
}
