/*
 * Exports a DataTable report to a local file as CSV, XLSX or HTML. ExporttoLocal resolves a
 * staging folder from settings.xml or a default, picks the format from the target path's extension
 * and hands off to one writer. Each writer splits an optional '@' day suffix off the report name,
 * adds header rows, sets record limits in static mGlob fields, runs the exporter's start, append
 * and end calls in that order, then moves the staged file to the target path. Every method catches
 * and logs its own exceptions, so callers get no exception and no result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MailSuite.Support;
using System.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.ReportServices;
using System.Windows.Threading;
using ZalvaVik;

namespace IxneVio
{
    public class ExportExchg
    {
        /// <summary>
        /// Routes an export to the writer that matches the target's extension. localPath is the
        /// final destination; the data is first built in a timestamped staging file under the
        /// export folder and moved there afterwards. Any exception thrown in this method ends in
        /// the outer catch and is only logged.
        /// </summary>
        public void ExporttoLocal(DataTable recordsTable, string localPath,OverwriteCondition overwriteConditon,string reportName,bool EvalRestriction,Dictionary<string,string> reportHeaders,string UserReport = "")
        {
            try
            {
                // Only this exact repeated string is shortened; any other name passes through
                // unchanged.
                if (reportName == "Recent Password Changes and Recent Password Changes and Recent Password Changes")
                {
                    reportName = "Recent Password Changes";
                }
                string location = string.Empty;
                // The config folder is built from CommonApplicationData plus fixed segments and is
                // created if missing; only settings.xml inside it is read below.
                string appFilePath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x","Config");

                if (!Directory.Exists(appFilePath))
                {
                    Directory.CreateDirectory(appFilePath);
                }

                string file = string.Format("{0}\\settings.xml", appFilePath);
                // Without settings.xml, the staging folder defaults to an Export folder under the
                // shared documents folder.
                if (!File.Exists(file))
                {
                    location = string.Format("{0}\\{1}\\{2}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Export");
                }
                else
                {
                    XDocument xdoc = XDocument.Load(file);
                    // Every AppdataFolder element is visited, and each one overwrites location, so
                    // the last one with a Location child wins. An element without Location throws
                    // inside the inner try, is logged, and leaves location at its previous value.
                    // If no element yields a value, location stays empty and the CreateDirectory
                    // call below throws, which the outer catch logs, so nothing is exported.
                    foreach (XElement element in xdoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            location = string.Format("{0}\\{1}", element.Element("Location").Value, "Export");

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("PublishFile", "AppDataFolderRead", ex.Message);
                        }
                    }

                }

                // Creates the staging folder whether the path came from the default or from
                // settings.xml.
                if (!System.IO.Directory.Exists(location))
                {
                    System.IO.Directory.CreateDirectory(location);
                }

                string expCsvFilePath = string.Empty;

                // The extension test is case-insensitive through ToLower: .csv and .xlsx pick
                // their own writers, and any other extension, or none at all, falls through to
                // HTML.
                string actualExtension = Path.GetExtension(localPath);

                if (actualExtension.ToLower() == ".csv")
                {
                    // Staging names use the 12-hour hh format with no AM/PM marker, so exports at
                    // 14:05:09 and 02:05:09 both end in -02-05-09. The writers' rename suffix uses
                    // 24-hour HH instead.
                    expCsvFilePath = string.Format("{0}\\exportcsv_{1}.csv", location, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToCsvFile(recordsTable, expCsvFilePath, localPath, overwriteConditon, reportName, EvalRestriction, reportHeaders, UserReport);

                }
                else if (actualExtension.ToLower() == ".xlsx")
                {
                    expCsvFilePath = string.Format("{0}\\exportcsv_{1}.xlsx", location, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToXlsxFile(recordsTable, expCsvFilePath, localPath, overwriteConditon, reportName, EvalRestriction, reportHeaders, UserReport);

                }
                else
                {
                    expCsvFilePath = string.Format("{0}\\exportcsv_{1}.html", location, System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss"));
                    WriteToHtmlFile(recordsTable, expCsvFilePath, localPath, overwriteConditon, reportName, EvalRestriction, reportHeaders, UserReport);

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "exporttolocal", ex.Message);
            }



        }

        /// <summary>
        /// Builds an HTML report in the staging file exportFilePath and then places it at
        /// exportPath. The XLSX and CSV writers below repeat these steps with their own exporter
        /// types, so a change here to the header, limit or file-placement rules usually needs the
        /// same change there.
        /// </summary>
        private void WriteToHtmlFile(DataTable recordsTable, string exportFilePath, string exportPath, OverwriteCondition overwriteConditon, string reportName, bool EvalRestriction, Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            string _Reportrepositorybeginwith = string.Empty;

            try
            {
                // A name like "Mailbox Size@30" becomes "Mailbox Size", with an extra header value
                // of "30 Days". With more than one '@', only the first and last parts are kept:
                // "A@B@C" gives the name "A" and the suffix "C Days".
                if (reportName.Contains('@'))
                {
                    _Reportrepositorybeginwith = reportName.Split('@').Last();
                    _Reportrepositorybeginwith += " Days";
                    reportName = reportName.Split('@').First();
                }
                CustomHTMLExport xmlExp = new CustomHTMLExport();
                // mGlob is static state, and this method sets it before StartReportProcessing
                // runs; EvalCounter is reset to 0 on every call.
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                xmlExp.Productname = "Pelvera Office 365 Management Suite";
                xmlExp.ProductVersion = "6.3";
                xmlExp.InputFileName = exportFilePath;
                xmlExp.ReportName = reportName;
                // Header order is Report Name, then the day-range header, then the caller's
                // headers in dictionary order. An input of "@30" leaves an empty name, so neither
                // of the first two headers is added.
                if (reportName != "")
                {
                    xmlExp.AddReportHeader("Report Name", reportName);

                    if (!string.IsNullOrEmpty(_Reportrepositorybeginwith))
                    {
                        xmlExp.AddReportHeader("Showing Records for the Past", _Reportrepositorybeginwith);
                    }
                }
                // A null reportHeaders throws here and is only logged by the inner catch, so the
                // export continues without the extra headers.
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> headerKeyvalue in reportHeaders)
                        {
                            xmlExp.AddReportHeader(headerKeyvalue.Key, headerKeyvalue.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "writetohtml", ex.Message);
                }
                // The record-limit rules, traced with the module's limit L. L = 0 without
                // EvalRestriction gives IsEval false and EVAL_RECORD_COUNT -1. L = 0 with
                // EvalRestriction gives IsEval false and a count of 0, because the second test
                // overwrites the -1. L = 100 gives a count of 100, with IsEval true only when
                // EvalRestriction is true. CurrentModuleName picks which limit applies, and any
                // unmatched module uses AuditEvalLimit.
                xmlExp.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                    }
                }

                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                    }
                }
                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Office 365 Manager")
                {
                    if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                    }
                }
                else
                {
                    if (MailSuite.Support.Valuestore.AuditEvalLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.AuditEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.AuditEvalLimit;
                    }
                }

                // Start, append and end are called in this order on the same exporter, and the
                // staged file is only moved after EndReportProcessing returns.
                xmlExp.StartReportProcessing();
                // An empty UserReport takes the plain append. Otherwise the helper overwrites
                // UserReport and fills the expander and column names that the grouped append
                // receives.
                if (string.IsNullOrEmpty(UserReport))
                {
                    xmlExp.AppendDataFromDataTable(ref recordsTable);
                }
                else
                {
                    string ParentExpander = string.Empty;
                    string ChildExpander = string.Empty;
                    string ParentColumn = string.Empty;
                    string ChildColumn = string.Empty;
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref ParentExpander, ref ChildExpander, ref ParentColumn, ref ChildColumn);
                    xmlExp.AppendUserReportDataFromDataTable(ref recordsTable, ref UserReport, ParentExpander, ChildExpander, ParentColumn, ChildColumn);
                }
                xmlExp.EndReportProcessing("");
                // A new target is copied into place and the staging file is deleted. An existing
                // target is kept and a timestamped copy is written when overwriteConditon is
                // rename; any other condition overwrites it.
                if (!File.Exists(exportPath))
                {
                    File.Copy(exportFilePath, exportPath);
                    File.Delete(exportFilePath);
                    
                }
                else
                {
                    string fileName = Path.GetDirectoryName(exportPath);
                    string justFileName = Path.GetFileNameWithoutExtension(exportPath);
                    string extension = Path.GetExtension(exportPath);
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        // With 24-hour HH, a target "C:\Out\r.html" exported at 14:05:09 becomes
                        // "C:\Out\r_yyyy-MM-dd-14-05-09.html". This copy does not overwrite, so if
                        // that name already exists the copy throws, the outer catch logs it, and
                        // the staging file stays on disk.
                        string newFileName = string.Format("{0}\\{1}_{2}{3}", fileName, justFileName, System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), extension);
                        File.Copy(exportFilePath, newFileName);
                       
                    }
                    else
                    {
                        // fileName holds the directory part returned by GetDirectoryName, so this
                        // rebuilds the target from directory, base name and extension and
                        // overwrites it.
                        string newfilepath = string.Format("{0}\\{1}{2}", fileName, justFileName, extension);
                        File.Copy(exportFilePath, newfilepath, true);
                       
                    }
                    // The delete runs only when the copy above succeeded, because a throw jumps
                    // straight to the catch.
                    File.Delete(exportFilePath);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetohtml", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as WriteToHtmlFile, but uses CustomExcelExport, which receives the
        /// DataTable and UserReport without ref. It also stores the table's column count in
        /// mGlob.ExcelColumnCount before any headers are added.
        /// </summary>
        private void WriteToXlsxFile(DataTable recordsTable, string exportFilePath, string exportPath, OverwriteCondition overwriteConditon, string reportName,bool EvalRestriction, Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            string _Reportrepositorybeginwith = string.Empty;

            try
            {
                if (reportName.Contains('@'))
                {
                    _Reportrepositorybeginwith = reportName.Split('@').Last();
                    _Reportrepositorybeginwith += " Days";
                    reportName = reportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomExcelExport xmlExcel = new CustomExcelExport();
                xmlExcel.Productname = "Pelvera Office 365 Management Suite";
                xmlExcel.productVersion = "6.3";
                xmlExcel.InputFileName = exportFilePath;
                xmlExcel.Reportname = reportName;
                // Read from recordsTable before any rows are appended. A null table throws here
                // and the outer catch logs it, so no file is written.
                mGlob.ExcelColumnCount = recordsTable.Columns.Count;
                if (reportName != "")
                {
                    xmlExcel.AddReportHeader("Report Name", reportName);
                   
                    if (!string.IsNullOrEmpty(_Reportrepositorybeginwith))
                    {
                        xmlExcel.AddReportHeader("Showing Records for the Past", _Reportrepositorybeginwith);
                    }
                }
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> headerKeyvalue in reportHeaders)
                        {
                            xmlExcel.AddReportHeader(headerKeyvalue.Key, headerKeyvalue.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToXlsxFile", ex.Message);
                }
                xmlExcel.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // The same per-module limit rules traced in WriteToHtmlFile apply here to
                // xmlExcel.IsEval and mGlob.EVAL_RECORD_COUNT.
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                    {
                        xmlExcel.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                    }
                }

                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                    {
                        xmlExcel.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                    }
                }
                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Office 365 Manager")
                {
                    if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                    {
                        xmlExcel.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                    }
                }
                else
                {
                    if (MailSuite.Support.Valuestore.AuditEvalLimit == 0)
                    {
                        xmlExcel.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.AuditEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.AuditEvalLimit;
                    }
                }

                xmlExcel.StartReportProcessing();
                if (string.IsNullOrEmpty(UserReport))
                {
                    xmlExcel.AppendDataFromDataTable(recordsTable);
                }
                else
                {
                    string ParentExpander = string.Empty;
                    string ChildExpander = string.Empty;
                    string ParentColumn = string.Empty;
                    string ChildColumn = string.Empty;

                    // By this point reportName has any '@' suffix stripped, so the helper's
                    // exact-name matches see the bare report name.
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref ParentExpander, ref ChildExpander, ref ParentColumn, ref ChildColumn);
                    xmlExcel.AppendUserReportDataFromDataTable(recordsTable, UserReport, ParentExpander, ChildExpander, ParentColumn, ChildColumn);

                }
                xmlExcel.EndReportProcessing("");
                // File placement matches WriteToHtmlFile: a copy to a new target, a timestamped
                // copy under rename, or an overwrite otherwise, followed by deletion of the
                // staging file.
                if (!File.Exists(exportPath))
                {
                    File.Copy(exportFilePath, exportPath);
                    File.Delete(exportFilePath);
                    
                }
                else
                {
                    string fileName = Path.GetDirectoryName(exportPath);
                    string justFileName = Path.GetFileNameWithoutExtension(exportPath);
                    string extension = Path.GetExtension(exportPath);
                    if (overwriteConditon == OverwriteCondition.rename)
                    {
                        string newFileName = string.Format("{0}\\{1}_{2}{3}", fileName, justFileName, System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), extension);
                        File.Copy(exportFilePath, newFileName);
                    }
                    else
                    {
                        string newfilepath = string.Format("{0}\\{1}{2}", fileName, justFileName, extension);
                        File.Copy(exportFilePath, newfilepath, true);
                    }
                    File.Delete(exportFilePath);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetoxlsx", ex.Message);
            }
        }

        /// <summary>
        /// CSV counterpart of WriteToHtmlFile, using CustomCSVExport. Its append methods are
        /// spelled with "Datatable" and take the table and UserReport by ref, like the HTML
        /// exporter's.
        /// </summary>
        private void WriteToCsvFile(DataTable exportTable, string exportFilePath, string exportPath, OverwriteCondition overwriteCondition, string reportName, bool EvalRestriction, Dictionary<string, string> reportHeaders, string UserReport = "")
        {
            string _Reportrepositorybeginwith = string.Empty;

            try
            {
                if (reportName.Contains('@'))
                {
                    _Reportrepositorybeginwith = reportName.Split('@').Last();
                    _Reportrepositorybeginwith += " Days";
                    reportName = reportName.Split('@').First();
                }
                mGlob.ErrLogFilePath = ErrorLog.ActiveErrorLogWriter.ErrorLogFile;
                mGlob.EvalCounter = 0;
                CustomCSVExport xmlExp = new CustomCSVExport();
                xmlExp.Productname = "Pelvera Office 365 Management Suite";
                xmlExp.ProductVersion = "6.3";
                xmlExp.InputFileName = exportFilePath;
                xmlExp.ReportName = reportName;
                if (reportName != "")
                {
                    xmlExp.AddReportHeader("Report Name", reportName);
                  
                    if (!string.IsNullOrEmpty(_Reportrepositorybeginwith))
                    {
                        xmlExp.AddReportHeader("Showing Records for the Past", _Reportrepositorybeginwith);
                    }
                }
                try
                {
                    if (reportHeaders.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> headerKeyvalue in reportHeaders)
                        {
                            xmlExp.AddReportHeader(headerKeyvalue.Key, headerKeyvalue.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("exortexchg", "WriteToCsvFile", ex.Message);
                }
                xmlExp.IsEval = EvalRestriction;
                mGlob.LicenseType = MailSuite.Support.Valuestore.gstrLicenseType;
                // Module limits follow the same rules traced in WriteToHtmlFile, and the
                // unmatched-module case again falls back to AuditEvalLimit.
                if (MailSuite.Support.Valuestore.CurrentModuleName == "Exchange Reports")
                {
                    if (MailSuite.Support.Valuestore.ExchgEvalLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.ExchgEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.ExchgEvalLimit;
                    }
                }

                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Microsoft Teams Reports")
                {
                    if (MailSuite.Support.Valuestore.TeamsRecordsLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.TeamsRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.TeamsRecordsLimit;
                    }
                }
                else if (MailSuite.Support.Valuestore.CurrentModuleName == "Office 365 Manager")
                {
                    if (MailSuite.Support.Valuestore.MgrRecordsLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.MgrRecordsLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.MgrRecordsLimit;
                    }
                }
                else
                {
                    if (MailSuite.Support.Valuestore.AuditEvalLimit == 0)
                    {
                        xmlExp.IsEval = false; mGlob.EVAL_RECORD_COUNT = -1;
                    }
                    if (EvalRestriction || MailSuite.Support.Valuestore.AuditEvalLimit != 0)
                    {
                        mGlob.EVAL_RECORD_COUNT = MailSuite.Support.Valuestore.AuditEvalLimit;
                    }
                }
                xmlExp.StartReportProcessing();
                if (string.IsNullOrEmpty(UserReport))
                {
                    xmlExp.AppendDataFromDatatable(ref exportTable);
                }
                else
                {
                    string ParentExpander = string.Empty;
                    string ChildExpander = string.Empty;
                    string ParentColumn = string.Empty;
                    string ChildColumn = string.Empty;

                    // The helper resets UserReport, so the value the caller passed only decides
                    // which branch runs and is not what the exporter receives.
                    GetReportExpanderandChildNamesReport(reportName, ref UserReport, ref ParentExpander, ref ChildExpander, ref ParentColumn, ref ChildColumn);
                    xmlExp.AppendUserReportDataFromDatatable(ref exportTable, ref UserReport, ParentExpander, ChildExpander, ParentColumn, ChildColumn);

                }
                xmlExp.EndReportProcessing("");
                if (!File.Exists(exportPath))
                {
                    File.Copy(exportFilePath, exportPath);
                    File.Delete(exportFilePath);
                }
                else
                {
                    string fileName = Path.GetDirectoryName(exportPath);
                    string justFileName = Path.GetFileNameWithoutExtension(exportPath);
                    string extension = Path.GetExtension(exportPath);
                    // This parameter is spelled overwriteCondition here; the rename and overwrite
                    // branches otherwise behave as in the other two writers.
                    if (overwriteCondition == OverwriteCondition.rename)
                    {
                        string newFileName = string.Format("{0}\\{1}_{2}{3}", fileName, justFileName, System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), extension);
                        File.Copy(exportFilePath, newFileName);
                    }
                    else
                    {
                        string newfilepath = string.Format("{0}\\{1}{2}", fileName, justFileName, extension);
                        File.Copy(exportFilePath, newfilepath, true);
                    }
                    File.Delete(exportFilePath);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("publishfile", "writetocsv", ex.Message);
            }
        }

        /// <summary>
        /// Fills in the grouping names for the user-report append. The expander names are always
        /// Header1 and Header2, and UserReport is reset to "User Report", then replaced with "True"
        /// for the two OneDrive reports. Names must match exactly, including case; an unlisted
        /// report leaves ParentColumn and ChildColumn as the caller passed them, which is empty
        /// from every caller here.
        /// </summary>
        private void GetReportExpanderandChildNamesReport(string ReportName, ref string Userreport, ref string ParentExpander, ref string ChildExpander, ref string ParentColumn, ref string ChildColumn)
        {
            try
            {
                ParentExpander = "Header1";
                ChildExpander = "Header2";
                Userreport = "User Report";
                if (ReportName == "Security Impact Report for Users")
                {
                    ParentColumn = "Account Name";
                    ChildColumn = "Group Membership";
                }
                else if (ReportName == "OneDrive User Permissions")
                {
                    ParentColumn = "Account Name";
                    ChildColumn = "OneDrive Access";
                    Userreport = "True";
                }
                else if (ReportName == "OneDrive Non-Owner Permissions")
                {
                    ParentColumn = "Folder or File Name";
                    ChildColumn = "OneDrive Access";
                    Userreport = "True";
                }
                else if (ReportName == "Response Time Report for Mailbox")
                {
                    // Both Response Time reports group on the first sender only and set no child
                    // column.
                    ParentColumn = "Sender of the first mail";
                    ChildColumn = "";
                }

                else if (ReportName == "Response Time Report for Distribution Group")
                {
                    ParentColumn = "Sender of the first mail";
                    ChildColumn = "";
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportExchg", "GetReportExpanderandChildNamesReport", ex.Message);
            }
        }
    }
}
